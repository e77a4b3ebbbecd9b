/*
 * Builds the navigation menu of the desktop class as a tree in code: categories, each holding
 * sub-categories, each holding menu items. Every node carries a numeric Code, an emoji Icon, and
 * an English and an Arabic name. Categories also carry a hex Color and a lowercase ModuleCode.
 * Items carry a Form string naming the screen the item stands for. The single method here only
 * returns this data and shares no state, so nothing in this file needs calls made in a set order.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Models;

namespace Work_Hub;

public partial class desktop
{
    /// <summary>
    /// Returns the base menu tree, built fresh on each call: every new expression and collection
    /// expression runs again, so each caller gets its own List&lt;NavCategory&gt; and its own node
    /// objects and can change them without touching what another call returned. Code values repeat
    /// in this data. Category Code 7 tags both Projects &amp; Tasks and Performance. Sub-category
    /// Codes 80 to 83 appear under both Sales Reps and Projects &amp; Tasks. Item Code 431 tags
    /// seven Payroll reports. So within this tree a Code does not on its own point to one node,
    /// while the Form strings differ from item to item.
    /// </summary>
    private List<NavCategory> GetBaseMenuData()
    {
        // The collection expression builds the result as a List<NavCategory> to match the declared
        // return type, and keeps entries in the order written here, not in Code order. The
        // categories come out as 1, 2, 3, 8, 7, 4, 5, 6, 7, 9 and 11. The Leaves sub-categories
        // come out as 30, 32, 31 and 33. Anything that shows this list as returned shows it in
        // that written order.
        return
        [
            new NavCategory { Code = 1, Icon = "👥", Image = "employees.png", NameEn = "Employees", NameAr = "الموظفين", Color = "#3B82F6", ModuleCode = "employees",
                SubCategories =
                [
                    new NavSubCategory { Code = 10, Icon = "⚙️", Image = "settings.png", NameEn = "Settings", NameAr = "الإعدادات", Items =
                    [
                        new NavMenuItem { Code = 101, Icon = "🏢", NameEn = "Departments", NameAr = "الأقسام", Form = "DepartmentsForm" },
                        new NavMenuItem { Code = 101, Icon = "🏢", NameEn = "Subsidiaries", NameAr = "الشركات الفرعية", Form = "SubsidiariesForm" },
                        new NavMenuItem { Code = 102, Icon = "💼", NameEn = "Job Titles", NameAr = "المسميات الوظيفية", Form = "JobTitlesForm" },
                        new NavMenuItem { Code = 103, Icon = "📊", NameEn = "Job Grades", NameAr = "الدرجات الوظيفية", Form = "JobGradesForm" },
                        new NavMenuItem { Code = 104, Icon = "🎓", NameEn = "Qualifications", NameAr = "المؤهلات العلمية", Form = "QualificationsForm" },
                        new NavMenuItem { Code = 105, Icon = "🛠️", NameEn = "Skills", NameAr = "المهارات", Form = "SkillsForm" },
                        new NavMenuItem { Code = 106, Icon = "📜", NameEn = "Certifications", NameAr = "الشهادات المهنية", Form = "CertificationsForm" },
                        new NavMenuItem { Code = 107, Icon = "🌍", NameEn = "Nationalities", NameAr = "الجنسيات", Form = "NationalitiesForm" },
                        new NavMenuItem { Code = 104, Icon = "🌍", NameEn = "Countries", NameAr = "الدول", Form = "CountriesForm" },
                        new NavMenuItem { Code = 105, Icon = "🏙️", NameEn = "Cities", NameAr = "المدن", Form = "CitiesForm" },
                        new NavMenuItem { Code = 120, Icon = "🤝", NameEn = "Sponsors", NameAr = "الكفلاء", Form = "SponsorsForm" },
                        new NavMenuItem { Code = 121, Icon = "🛡️", NameEn = "Insurance Companies", NameAr = "شركات التأمين", Form = "InsuranceCompaniesForm" },
                        new NavMenuItem { Code = 122, Icon = "🏥", NameEn = "Health Insurance", NameAr = "شركات التأمين الصحى", Form = "HealthInsuranceCompaniesForm" },
                        new NavMenuItem { Code = 108, Icon = "💍", NameEn = "Marital Status", NameAr = "الحالة الاجتماعية", Form = "MaritalStatusForm" },
                        new NavMenuItem { Code = 109, Icon = "🩸", NameEn = "Blood Types", NameAr = "فصائل الدم", Form = "BloodTypesForm" },
                        new NavMenuItem { Code = 110, Icon = "📥", NameEn = "Import Employees", NameAr = "استيراد بيانات الموظفين", Form = "ImportEmployeesForm" },
                        new NavMenuItem { Code = 145, Icon = "✏️", NameEn = "Update Employees (Import)", NameAr = "تحديث بيانات الموظفين", Form = "UpdateEmployeesForm" },
                        new NavMenuItem { Code = 146, Icon = "➕", NameEn = "Add Employees (Import)", NameAr = "إضافة بيانات الموظفين", Form = "AddEmployeesForm" },
                        new NavMenuItem { Code = 147, Icon = "🏠", NameEn = "Import Accommodation & Job Title", NameAr = "استيراد السكن والمسمى الوظيفي", Form = "ImportHousingTitleForm" },
                    ]},
                    new NavSubCategory { Code = 11, Icon = "👤", Image = "manage.png", NameEn = "Management", NameAr = "الإدارة", Items =
                    [
                        new NavMenuItem { Code = 111, Icon = "➕", NameEn = "Add Employee", NameAr = "إضافة موظف", Form = "AddEmployeeForm" },
                        new NavMenuItem { Code = 112, Icon = "📋", NameEn = "Employees List", NameAr = "قائمة الموظفين", Form = "EmployeesListForm" },
                        new NavMenuItem { Code = 113, Icon = "📁", NameEn = "Employee Profile", NameAr = "ملف الموظف", Form = "EmployeeProfileForm" },
                        new NavMenuItem { Code = 114, Icon = "👔", NameEn = "Managers", NameAr = "إدارة المديرين", Form = "ManagersForm" },
                        new NavMenuItem { Code = 114, Icon = "📄", NameEn = "Contracts", NameAr = "عقود العمل", Form = "EmploymentContractsForm" },
                        new NavMenuItem { Code = 115, Icon = "📜", NameEn = "Documents", NameAr = "المستندات", Form = "EmployeeDocumentsForm" },
                        new NavMenuItem { Code = 1151, Icon = "🛂", NameEn = "Exit Permits", NameAr = "تصاريح الخروج", Form = "ExitPermitListForm" },
                        new NavMenuItem { Code = 115, Icon = "📝", NameEn = "Declaration Templates", NameAr = "قوالب الإقرارات", Form = "DocumentTemplatesForm" },
                        new NavMenuItem { Code = 118, Icon = "💼", NameEn = "Asset Custody", NameAr = "عهدة الأصول", Form = "EmployeeAssetsForm" },
                        new NavMenuItem { Code = 116, Icon = "👨‍👩‍👧", NameEn = "Dependents", NameAr = "المعالين", Form = "DependentsForm" },
                        new NavMenuItem { Code = 117, Icon = "📞", NameEn = "Emergency Contacts", NameAr = "جهات الطوارئ", Form = "EmergencyContactsForm" },
                        new NavMenuItem { Code = 118, Icon = "🔔", NameEn = "Send Notification", NameAr = "إرسال إشعار", Form = "SendNotificationForm" },
                        new NavMenuItem { Code = 119, Icon = "📋", NameEn = "Sent Notifications", NameAr = "الإشعارات المرسلة", Form = "NotificationsListForm" },
                    ]},
                    // Government Relations (PRO)
                    new NavSubCategory { Code = 16, Icon = "🛂", Image = "manage.png", NameEn = "Government Relations (PRO)", NameAr = "العلاقات الحكومية", Items =
                    [
                        new NavMenuItem { Code = 161, Icon = "🛂", NameEn = "PRO Transactions", NameAr = "معاملات العلاقات الحكومية", Form = "ProTransactionsForm" },
                        new NavMenuItem { Code = 163, Icon = "📊", NameEn = "PRO Follow-up & Cost", NameAr = "متابعة المعاملات الحكومية وتكلفتها", Form = "ProFollowUpForm" },
                        new NavMenuItem { Code = 164, Icon = "➖", NameEn = "PRO Deductions (HR approval)", NameAr = "خصومات العلاقات الحكومية (اعتماد الموارد البشرية)", Form = "ProDeductionsForm" },
                        new NavMenuItem { Code = 162, Icon = "⚙️", NameEn = "PRO Transaction Types", NameAr = "أنواع المعاملات الحكومية", Form = "ProTypesForm" },
                    ]},
                    // Employee Voice
                    new NavSubCategory { Code = 17, Icon = "🗣", Image = "requests.png", NameEn = "Employee Voice", NameAr = "صوت الموظف", Items =
                    [
                        new NavMenuItem { Code = 171, Icon = "📋", NameEn = "Surveys", NameAr = "الاستبيانات", Form = "VoiceSurveysForm" },
                        new NavMenuItem { Code = 172, Icon = "📊", NameEn = "Survey Results", NameAr = "نتائج الاستبيانات", Form = "VoiceResultsForm" },
                        new NavMenuItem { Code = 173, Icon = "💬", NameEn = "Suggestions & Complaints", NameAr = "الاقتراحات والشكاوى", Form = "VoiceCasesForm" },
                    ]},
                    new NavSubCategory { Code = 12, Icon = "📈", Image = "career.png", NameEn = "Career", NameAr = "المسار الوظيفي", Items =
                    [
                        new NavMenuItem { Code = 121, Icon = "📈", NameEn = "Promotions", NameAr = "الترقيات", Form = "PromotionsForm" },
                        new NavMenuItem { Code = 122, Icon = "🔄", NameEn = "Transfers", NameAr = "التنقلات", Form = "TransfersForm" },
                        new NavMenuItem { Code = 123, Icon = "🏆", NameEn = "Awards", NameAr = "المكافآت", Form = "AwardsForm" },
                        new NavMenuItem { Code = 124, Icon = "⚠️", NameEn = "Warnings", NameAr = "الإنذارات", Form = "WarningsForm" },
                        new NavMenuItem { Code = 125, Icon = "📉", NameEn = "Penalties", NameAr = "الجزاءات", Form = "PenaltiesForm" },
                        new NavMenuItem { Code = 126, Icon = "🚪", NameEn = "Terminations", NameAr = "إنهاء الخدمة", Form = "TerminationsForm" },
                        new NavMenuItem { Code = 129, Icon = "✉️", NameEn = "Resignation Requests", NameAr = "طلبات الاستقالة", Form = "ResignationRequestsForm" },
                        new NavMenuItem { Code = 127, Icon = "🎓", NameEn = "Training History", NameAr = "سجل التدريب", Form = "TrainingHistoryForm" },
                        new NavMenuItem { Code = 128, Icon = "📥", NameEn = "Employee Requests", NameAr = "طلبات الموظفين", Form = "EmployeeRequestsInboxForm" },
                    ]},
                    new NavSubCategory { Code = 13, Icon = "📊", Image = "reports.png", NameEn = "Reports", NameAr = "التقارير", Items =
                    [
                        new NavMenuItem { Code = 131, Icon = "📋", NameEn = "Employee Directory", NameAr = "دليل الموظفين", Form = "EmployeeDirectoryForm" },
                        new NavMenuItem { Code = 132, Icon = "🏢", NameEn = "By Department", NameAr = "حسب القسم", Form = "EmployeesByDeptForm" },
                        new NavMenuItem { Code = 133, Icon = "📊", NameEn = "Headcount Report", NameAr = "تقرير القوى العاملة", Form = "HeadcountReportForm" },
                        new NavMenuItem { Code = 134, Icon = "📅", NameEn = "Contract Expiry", NameAr = "انتهاء العقود", Form = "ContractExpiryForm" },
                        new NavMenuItem { Code = 135, Icon = "🎂", NameEn = "Birthdays", NameAr = "أعياد الميلاد", Form = "BirthdaysForm" },
                        new NavMenuItem { Code = 136, Icon = "📈", NameEn = "Turnover Report", NameAr = "تقرير دوران الموظفين", Form = "TurnoverReportForm" },
                        new NavMenuItem { Code = 137, Icon = "📊", NameEn = "Employee Requests Report", NameAr = "تقرير طلبات الموظفين", Form = "EmployeeRequestsReportForm" },
                        new NavMenuItem { Code = 138, Icon = "📈", NameEn = "Monthly HR Dashboard", NameAr = "لوحة الموارد البشرية الشهرية", Form = "HrMonthlyDashboardForm" },
                        new NavMenuItem { Code = 139, Icon = "🏠", NameEn = "Accommodation & Employment Type", NameAr = "السكن ونوع التوظيف", Form = "HousingReportForm" },
                        new NavMenuItem { Code = 140, Icon = "📱", NameEn = "App Activation", NameAr = "تفعيل التطبيق", Form = "AppActivationReportForm" },
                        new NavMenuItem { Code = 141, Icon = "🗂️", NameEn = "Employee List Detail", NameAr = "بيانات الموظفين التفصيلية", Form = "EmployeeDetailReportForm" },
                        new NavMenuItem { Code = 142, Icon = "🆕", NameEn = "New Joiners", NameAr = "الموظفون الجدد", Form = "JoinersReportForm" },
                        new NavMenuItem { Code = 143, Icon = "🖼️", NameEn = "Employee List with Photos", NameAr = "قائمة الموظفين بالصور", Form = "EmployeePhotoListForm" },
                        new NavMenuItem { Code = 144, Icon = "📈", NameEn = "Promotion Comparison", NameAr = "مقارنة الترقيات", Form = "PromotionCompareReportForm" },
                    ]},
                ]},
            new NavCategory { Code = 2, Icon = "⏰", Image = "attendance.png", NameEn = "Attendance", NameAr = "الحضور والانصراف", Color = "#22C55E", ModuleCode = "attendance",
                SubCategories =
                [
                    new NavSubCategory { Code = 20, Icon = "⚙️", Image = "settings.png", NameEn = "Settings", NameAr = "الإعدادات", Items =
                    [
                        new NavMenuItem { Code = 201, Icon = "⏰", NameEn = "Work Shifts", NameAr = "الورديات", Form = "WorkShiftsForm" },
                        new NavMenuItem { Code = 202, Icon = "📅", NameEn = "Work Schedules", NameAr = "جداول العمل", Form = "WorkSchedulesForm" },
                        new NavMenuItem { Code = 202, Icon = "👥", NameEn = "Employee Schedule Assignment", NameAr = "تخصيص الجداول للموظفين", Form = "EmployeeScheduleForm" },
                        new NavMenuItem { Code = 203, Icon = "🗓️", NameEn = "Public Holidays", NameAr = "العطلات الرسمية", Form = "PublicHolidaysForm" },
                        new NavMenuItem { Code = 204, Icon = "⏱️", NameEn = "Overtime Rules", NameAr = "قواعد العمل الإضافي", Form = "OvertimeRulesForm" },
                        new NavMenuItem { Code = 205, Icon = "📍", NameEn = "Locations", NameAr = "مواقع العمل", Form = "WorkLocationsForm" },
                        new NavMenuItem { Code = 210, Icon = "🧭", NameEn = "Extra Check-in Projects", NameAr = "مشاريع بصمة إضافية", Form = "ExtraSitesForm" },
                        new NavMenuItem { Code = 210, Icon = "📌", NameEn = "Employee Check-in Sites", NameAr = "مواقع بصمة الموظف", Form = "EmployeeSitesForm" },
                        new NavMenuItem { Code = 211, Icon = "🆔", NameEn = "Biometric Exemption", NameAr = "استثناء البصمة", Form = "BiometricExemptForm" },
                        new NavMenuItem { Code = 206, Icon = "🔌", NameEn = "Devices", NameAr = "أجهزة البصمة", Form = "AttendanceDevicesForm" },
                        new NavMenuItem { Code = 206, Icon = "👆", NameEn = "Employee Fingerprint Registration", NameAr = "تسجيل بصمات الموظفين", Form = "FingerprintRegistration" },
                        new NavMenuItem { Code = 208, Icon = "🛡️", NameEn = "Presence Verification Settings", NameAr = "إعدادات التحقق من التواجد", Form = "PresenceSettingsForm" },
                        new NavMenuItem { Code = 209, Icon = "🧰", NameEn = "Presence Verification by Job", NameAr = "تفعيل التحقق حسب الوظيفة", Form = "PresenceJobsForm" },
                    ]},
                    new NavSubCategory { Code = 21, Icon = "✅", Image = "daily.png", NameEn = "Daily Operations", NameAr = "العمليات اليومية", Items =
                    [
                        new NavMenuItem { Code = 211, Icon = "✅", NameEn = "Daily Attendance", NameAr = "الحضور اليومي", Form = "DailyAttendanceForm" },
                        new NavMenuItem { Code = 207, Icon = "🛰️", NameEn = "Geofence Monitor", NameAr = "رصد نطاق الحضور", Form = "AttendanceGeofenceForm" },
                        new NavMenuItem { Code = 220, Icon = "🔍", NameEn = "Presence Gap Review", NameAr = "مراجعة فجوات التواجد", Form = "PresenceGapsForm" },
                        new NavMenuItem { Code = 230, Icon = "🛡️", NameEn = "Punch Attendance Integrity", NameAr = "مطابقة حضور البصمة", Form = "AttendanceIntegrityForm" },
                        new NavMenuItem { Code = 212, Icon = "➕", NameEn = "Manual Entry", NameAr = "إدخال يدوي", Form = "ManualAttendanceForm" },
                        new NavMenuItem { Code = 213, Icon = "📤", NameEn = "Import from Device", NameAr = "استيراد من الجهاز", Form = "ImportAttendanceForm" },
                        new NavMenuItem { Code = 214, Icon = "📅", NameEn = "Attendance Calendar", NameAr = "تقويم الحضور", Form = "AttendanceCalendarForm" },
                        new NavMenuItem { Code = 215, Icon = "⏱️", NameEn = "Overtime Entry", NameAr = "العمل الإضافي", Form = "OvertimeEntryForm" },
                        new NavMenuItem { Code = 231, Icon = "📨", NameEn = "Overtime Batches", NameAr = "كشوف الإضافي للاعتماد", Form = "OvertimeBatchesForm" },
                        new NavMenuItem { Code = 217, Icon = "⏰", NameEn = "Late Arrivals", NameAr = "التأخير", Form = "LateArrivalsForm" },
                        new NavMenuItem { Code = 218, Icon = "🏃", NameEn = "Early Departures", NameAr = "الانصراف المبكر", Form = "EarlyDeparturesForm" },
                        new NavMenuItem { Code = 219, Icon = "⏰", NameEn = "Permissions", NameAr = "الأذونات", Form = "AttendancePermissionsForm" },
                        new NavMenuItem { Code = 217, Icon = "🧮", NameEn = "Attendance Processing", NameAr = "معالجة بيانات الحضور", Form = "AttendanceProcessing" },
                    ]},
                    new NavSubCategory { Code = 22, Icon = "📊", Image = "reports.png", NameEn = "Reports", NameAr = "التقارير", Items =
                    [
                        new NavMenuItem { Code = 221, Icon = "📋", NameEn = "Daily Report", NameAr = "التقرير اليومي", Form = "DailyAttendanceReportForm" },
                        new NavMenuItem { Code = 222, Icon = "📅", NameEn = "Monthly Report", NameAr = "التقرير الشهري", Form = "MonthlyAttendanceReportForm" },
                        new NavMenuItem { Code = 223, Icon = "👤", NameEn = "Employee Report", NameAr = "تقرير الموظف", Form = "EmployeeAttendanceReportForm" },
                        new NavMenuItem { Code = 224, Icon = "🏢", NameEn = "Department Report", NameAr = "تقرير القسم", Form = "DeptAttendanceReportForm" },
                        new NavMenuItem { Code = 225, Icon = "⏱️", NameEn = "Overtime Report", NameAr = "تقرير العمل الإضافي", Form = "OvertimeReportForm" },
                        new NavMenuItem { Code = 226, Icon = "🚫", NameEn = "Absence Report", NameAr = "تقرير الغياب", Form = "AbsenceReportForm" },
                        new NavMenuItem { Code = 227, Icon = "📊", NameEn = "Summary Report", NameAr = "التقرير الإجمالي", Form = "AttendanceSummaryForm" },
                        new NavMenuItem { Code = 228, Icon = "🗓️", NameEn = "Monthly Time Sheet", NameAr = "كشف الدوام الشهري (Time Sheet)", Form = "TimesheetReportForm" },
                    ]},
                ]},
            new NavCategory { Code = 3, Icon = "🏖️", Image = "leaves.png", NameEn = "Leaves", NameAr = "الإجازات", Color = "#F59E0B", ModuleCode = "leaves",
                SubCategories =
                [
                    new NavSubCategory { Code = 30, Icon = "⚙️", Image = "settings.png", NameEn = "Settings", NameAr = "الإعدادات", Items =
                    [
                        new NavMenuItem { Code = 301, Icon = "📁", NameEn = "Leave Types", NameAr = "أنواع الإجازات", Form = "LeaveTypesForm" },
                        new NavMenuItem { Code = 302, Icon = "📊", NameEn = "Leave Policies", NameAr = "سياسات الإجازات", Form = "LeavePoliciesForm" },
                        new NavMenuItem { Code = 303, Icon = "📅", NameEn = "Accrual Rules", NameAr = "قواعد الاستحقاق", Form = "AccrualRulesForm" },
                        new NavMenuItem { Code = 304, Icon = "🔄", NameEn = "Carryover Rules", NameAr = "قواعد الترحيل", Form = "CarryoverRulesForm" },
                        new NavMenuItem { Code = 306, Icon = "📥", NameEn = "Import Leave History", NameAr = "استيراد تاريخ الإجازات", Form = "ImportLeaveHistoryForm" },
                        new NavMenuItem { Code = 307, Icon = "📥", NameEn = "Import Leave Records (one row per leave)", NameAr = "استيراد سجل الإجازات (صف لكل إجازة)", Form = "ImportLeaveRecordsForm" },
                    ]},
                    new NavSubCategory { Code = 32, Icon = "💰", Image = "balance.png", NameEn = "Balances", NameAr = "الأرصدة", Items =
                    [
                        new NavMenuItem { Code = 324, Icon = "📅", NameEn = "Annual Allocation", NameAr = "التخصيص السنوي", Form = "AnnualLeaveAllocationForm" },
                        new NavMenuItem { Code = 321, Icon = "📊", NameEn = "Leave Balances", NameAr = "أرصدة الإجازات", Form = "LeaveBalancesForm" },
                        new NavMenuItem { Code = 322, Icon = "➕", NameEn = "Adjust Balance", NameAr = "تعديل الرصيد", Form = "AdjustLeaveBalanceForm" },
                        new NavMenuItem { Code = 323, Icon = "🔄", NameEn = "Encashment", NameAr = "صرف الرصيد", Form = "LeaveEncashmentForm" },
                    ]},
                    new NavSubCategory { Code = 31, Icon = "📝", Image = "requests.png", NameEn = "Requests", NameAr = "الطلبات", Items =
                    [
                        new NavMenuItem { Code = 311, Icon = "➕", NameEn = "New Request", NameAr = "طلب جديد", Form = "NewLeaveRequestForm" },
                        new NavMenuItem { Code = 313, Icon = "✅", NameEn = "Pending Approval", NameAr = "بانتظار الاعتماد", Form = "PendingLeaveApprovalsForm" },
                        new NavMenuItem { Code = 314, Icon = "📊", NameEn = "All Requests", NameAr = "جميع الطلبات", Form = "AllLeaveRequestsForm" },
                        new NavMenuItem { Code = 315, Icon = "📅", NameEn = "Leave Calendar", NameAr = "تقويم الإجازات", Form = "LeaveCalendarForm" },
                        new NavMenuItem { Code = 316, Icon = "🔄", NameEn = "Return from Leave", NameAr = "العودة من الإجازة", Form = "ReturnFromLeaveForm" },
                    ]},
                    new NavSubCategory { Code = 33, Icon = "📊", Image = "reports.png", NameEn = "Reports", NameAr = "التقارير", Items =
                    [
                        new NavMenuItem { Code = 331, Icon = "📋", NameEn = "Leave Summary", NameAr = "ملخص الإجازات", Form = "LeaveSummaryForm" },
                        new NavMenuItem { Code = 332, Icon = "📊", NameEn = "Balance Report", NameAr = "تقرير الأرصدة", Form = "LeaveBalanceReportForm" },
                        new NavMenuItem { Code = 333, Icon = "👤", NameEn = "Employee Leave", NameAr = "إجازات الموظف", Form = "EmployeeLeaveReportForm" },
                        new NavMenuItem { Code = 334, Icon = "🏢", NameEn = "Department Leave", NameAr = "إجازات القسم", Form = "DeptLeaveReportForm" },
                        new NavMenuItem { Code = 335, Icon = "📈", NameEn = "Trend Analysis", NameAr = "تحليل الاتجاهات", Form = "LeaveTrendAnalysisForm" },
                        new NavMenuItem { Code = 336, Icon = "📋", NameEn = "Leave Detail Report", NameAr = "تقرير الإجازات التفصيلي", Form = "LeaveDetailReportForm" },
                        new NavMenuItem { Code = 337, Icon = "🏖️", NameEn = "Employees on Leave", NameAr = "الموظفون في إجازة", Form = "EmployeesOnLeaveReportForm" },
                    ]},
                ]},
            new NavCategory { Code = 8, Icon = "🚗", Image = "salesreps.png", NameEn = "Sales Reps", NameAr = "المندوبين", Color = "#F59E0B", ModuleCode = "salesreps",
                SubCategories =
                [
                    new NavSubCategory { Code = 80, Icon = "⚙️", Image = "settings.png", NameEn = "Settings", NameAr = "الإعدادات", Items =
                    [
                        new NavMenuItem { Code = 801, Icon = "🗺️", NameEn = "Territories", NameAr = "المناطق", Form = "TerritoriesPage" },
                        new NavMenuItem { Code = 802, Icon = "🏷️", NameEn = "Visit Types", NameAr = "أنواع الزيارات", Form = "VisitTypesPage" },
                        new NavMenuItem { Code = 803, Icon = "📋", NameEn = "Task Types", NameAr = "أنواع مهام المندوب", Form = "RepTaskTypesPage" },
                    ]},
                    new NavSubCategory { Code = 81, Icon = "👤", Image = "rep.png", NameEn = "Representatives", NameAr = "المندوبين", Items =
                    [
                        new NavMenuItem { Code = 811, Icon = "👤", NameEn = "Sales Reps", NameAr = "المندوبين", Form = "SalesRepsPage" },
                        new NavMenuItem { Code = 812, Icon = "🏢", NameEn = "Rep Clients", NameAr = "عملاء المندوب", Form = "RepClientsPage" },
                        new NavMenuItem { Code = 813, Icon = "🎯", NameEn = "Sales Targets", NameAr = "أهداف المبيعات", Form = "SalesTargetsPage" },
                        new NavMenuItem { Code = 814, Icon = "📥", NameEn = "Import Sales Reps", NameAr = "استيراد المندوبين", Form = "ImportSalesRepsForm" },
                        new NavMenuItem { Code = 815, Icon = "📥", NameEn = "Import Rep Clients", NameAr = "استيراد عملاء المندوب", Form = "ImportRepClientsForm" },
                    ]},
                    new NavSubCategory { Code = 82, Icon = "📍", Image = "visits.png", NameEn = "Visits & Tracking", NameAr = "الزيارات والتتبع", Items =
                    [
                        new NavMenuItem { Code = 821, Icon = "📍", NameEn = "Client Visits", NameAr = "زيارات العملاء", Form = "ClientVisitsPage" },
                        new NavMenuItem { Code = 822, Icon = "✅", NameEn = "Visit Tasks", NameAr = "مهام الزيارة", Form = "VisitTasksPage" },
                        new NavMenuItem { Code = 823, Icon = "⭐", NameEn = "Rep Evaluation", NameAr = "تقييم المندوبين", Form = "RepEvaluationPage" },
                        new NavMenuItem { Code = 824, Icon = "🔁", NameEn = "Recurring Tasks", NameAr = "التاسكات المتكررة", Form = "RecurringTaskTemplatesPage" },
                    ]},
                    new NavSubCategory { Code = 83, Icon = "📊", Image = "reports.png", NameEn = "Reports", NameAr = "التقارير", Items =
                    [
                        new NavMenuItem { Code = 831, Icon = "👤", NameEn = "Reps Report", NameAr = "تقرير المندوبين", Form = "RepsReport" },
                        new NavMenuItem { Code = 831, Icon = "🗺️", NameEn = "Visits Map", NameAr = "خريطة زيارات المندوبين", Form = "VisitsMap" },
                        new NavMenuItem { Code = 831, Icon = "🛣️", NameEn = "Route Tracking Report", NameAr = "تقرير تتبع خط السير", Form = "RouteTracking" },
                        new NavMenuItem { Code = 832, Icon = "📍", NameEn = "Visits Report", NameAr = "تقرير الزيارات", Form = "VisitsReport" },
                        new NavMenuItem { Code = 833, Icon = "⏱️", NameEn = "Visit Duration", NameAr = "وقت البقاء عند العميل", Form = "VisitDurationReport" },
                        new NavMenuItem { Code = 834, Icon = "✅", NameEn = "Visit Achievement", NameAr = "إنجاز المندوب عند العميل", Form = "VisitAchievementReport" },
                        new NavMenuItem { Code = 835, Icon = "🎯", NameEn = "Target vs Achievement", NameAr = "الأهداف vs الإنجاز", Form = "TargetVsAchievementReport" },
                        new NavMenuItem { Code = 836, Icon = "🗺️", NameEn = "Territory Performance", NameAr = "أداء المناطق", Form = "TerritoryPerformanceReport" },
                        new NavMenuItem { Code = 837, Icon = "⭐", NameEn = "Evaluation Report", NameAr = "تقرير التقييم", Form = "RepEvaluationReport" },
                    ]},
                ]},
            // ==================== PROJECTS & TASKS ====================
            new NavCategory { Code = 7, Icon = "📁", Image = "projects.png", NameEn = "Projects & Tasks", NameAr = "المشاريع والمهام", Color = "#0EA5E9", ModuleCode = "projects",
                SubCategories =
                [
                    new NavSubCategory { Code = 70, Icon = "⚙️", Image = "settings.png", NameEn = "Settings", NameAr = "الإعدادات", Items =
                    [
                        new NavMenuItem { Code = 780, Icon = "👷‍♂️", NameEn = "Project Engineers", NameAr = "مهندسو المشاريع", Form = "ProjectEngineersPage" },
                        new NavMenuItem { Code = 787, Icon = "🎖️", NameEn = "Engineer Roles", NameAr = "أدوار المهندسين", Form = "EngineerRolesPage" },
                        new NavMenuItem { Code = 701, Icon = "🏷️", NameEn = "Project Categories", NameAr = "تصنيفات المشاريع", Form = "ProjectCategoriesPage" },
                        new NavMenuItem { Code = 702, Icon = "🔖", NameEn = "Task Priorities", NameAr = "أولويات المهام", Form = "TaskPrioritiesPage" },
                        new NavMenuItem { Code = 703, Icon = "📊", NameEn = "Project Statuses", NameAr = "حالات المشاريع", Form = "ProjectStatusesPage" },
                    ]},
                    new NavSubCategory { Code = 71, Icon = "📁", Image = "project.png", NameEn = "Projects", NameAr = "المشاريع", Items =
                    [
                        new NavMenuItem { Code = 711, Icon = "📁", NameEn = "Projects", NameAr = "المشاريع", Form = "ProjectsPage" },
                        new NavMenuItem { Code = 712, Icon = "📋", NameEn = "Project Phases", NameAr = "مراحل المشروع", Form = "ProjectPhasesPage" },
                        new NavMenuItem { Code = 713, Icon = "👥", NameEn = "Project Team", NameAr = "فريق المشروع", Form = "ProjectTeamPage" },
                    ]},
                    new NavSubCategory { Code = 72, Icon = "✅", Image = "tasks.png", NameEn = "Tasks", NameAr = "المهام", Items =
                    [
                        new NavMenuItem { Code = 721, Icon = "✅", NameEn = "Tasks", NameAr = "المهام", Form = "TasksPage" },
                        new NavMenuItem { Code = 722, Icon = "📈", NameEn = "Progress Update", NameAr = "تحديث الإنجاز", Form = "TaskProgressPage" },
                        new NavMenuItem { Code = 721, Icon = "📋", NameEn = "Manpower Planning", NameAr = "تخطيط العمالة", Form = "ManpowerPlanning" },
                        new NavMenuItem { Code = 722, Icon = "👷", NameEn = "Manpower Assignment", NameAr = "تعيين العمالة", Form = "ManpowerAssignment" },
                        new NavMenuItem { Code = 736, Icon = "🔁", NameEn = "Transfer Requests", NameAr = "طلبات النقل بين المشاريع", Form = "TransferRequestsForm" },
                        new NavMenuItem { Code = 729, Icon = "📥", NameEn = "Import Projects & Budget", NameAr = "استيراد المشاريع والبدجيت", Form = "ImportProjectsForm" },
                    ]},
                    // ==================== PROJECT MANAGEMENT ====================
                    new NavSubCategory { Code = 80, Icon = "📊", Image = "reports.png", NameEn = "Executive", NameAr = "الإدارة التنفيذية", Items =
                    [
                        new NavMenuItem { Code = 801, Icon = "📈", NameEn = "Executive Dashboard", NameAr = "اللوحة التنفيذية", Form = "ExecutiveDashboardPage" },
                        new NavMenuItem { Code = 802, Icon = "🚨", NameEn = "Executive Alerts", NameAr = "التنبيهات التنفيذية", Form = "ExecAlertsPage" },
                        new NavMenuItem { Code = 803, Icon = "⭐", NameEn = "Engineer Evaluation", NameAr = "تقييم المهندسين", Form = "EngineerEvaluationPage" },
                    ]},
                    new NavSubCategory { Code = 81, Icon = "💰", Image = "reports.png", NameEn = "Cost Control", NameAr = "مراقبة التكاليف", Items =
                    [
                        new NavMenuItem { Code = 811, Icon = "💰", NameEn = "Budget", NameAr = "الميزانية", Form = "CostBudgetPage" },
                        new NavMenuItem { Code = 812, Icon = "🧾", NameEn = "Actual Costs", NameAr = "التكاليف الفعلية", Form = "CostActualsPage" },
                        new NavMenuItem { Code = 813, Icon = "📦", NameEn = "Commitments", NameAr = "الالتزامات", Form = "CostCommitmentsPage" },
                        new NavMenuItem { Code = 814, Icon = "🔄", NameEn = "Variation Orders", NameAr = "أوامر التغيير", Form = "VariationOrdersPage" },
                        new NavMenuItem { Code = 815, Icon = "💹", NameEn = "Cash Flow", NameAr = "التدفق النقدي", Form = "CashFlowPage" },
                        new NavMenuItem { Code = 816, Icon = "🏷️", NameEn = "Cost Categories", NameAr = "فئات التكلفة", Form = "CostCategoriesPage" },
                    ]},
                    new NavSubCategory { Code = 82, Icon = "📄", Image = "reports.png", NameEn = "Pricing / BOQ", NameAr = "التسعير وجدول الكميات", Items =
                    [
                        new NavMenuItem { Code = 821, Icon = "📄", NameEn = "Quotes", NameAr = "عروض الأسعار", Form = "PricingQuotesPage" },
                        new NavMenuItem { Code = 822, Icon = "📊", NameEn = "BOQ Items", NameAr = "بنود جدول الكميات", Form = "PricingBoqPage" },
                        new NavMenuItem { Code = 823, Icon = "🏢", NameEn = "Indirect Costs", NameAr = "المصاريف غير المباشرة", Form = "PricingIndirectCostsPage" },
                        new NavMenuItem { Code = 824, Icon = "🧱", NameEn = "Materials Database", NameAr = "قاعدة المواد", Form = "PricingMaterialsPage" },
                        new NavMenuItem { Code = 825, Icon = "👷", NameEn = "Labor Database", NameAr = "قاعدة العمالة", Form = "PricingLaborPage" },
                        new NavMenuItem { Code = 826, Icon = "🏷️", NameEn = "Pricing Categories", NameAr = "فئات التسعير", Form = "PricingCategoriesPage" },
                        new NavMenuItem { Code = 827, Icon = "🧮", NameEn = "Tender Price Analysis", NameAr = "تحليل سعر المناقصة", Form = "TenderPricingPage" },
                    ]},
                    new NavSubCategory { Code = 83, Icon = "📜", Image = "reports.png", NameEn = "Contracts & Claims", NameAr = "العقود والمستخلصات", Items =
                    [
                        new NavMenuItem { Code = 831, Icon = "📜", NameEn = "Contracts & Variations", NameAr = "العقود وأوامر التغيير", Form = "ContractsPage" },
                        new NavMenuItem { Code = 832, Icon = "🧾", NameEn = "Progress Claims", NameAr = "المستخلصات", Form = "ProgressClaimsPage" },
                    ]},
                    new NavSubCategory { Code = 79, Icon = "📅", Image = "project.png", NameEn = "Planning & Schedule", NameAr = "التخطيط والبرنامج الزمني", Items =
                    [
                        new NavMenuItem { Code = 791, Icon = "📅", NameEn = "Schedule (WBS)", NameAr = "البرنامج الزمني", Form = "SchedulePage" },
                        new NavMenuItem { Code = 792, Icon = "📊", NameEn = "Gantt Chart", NameAr = "مخطط جانت", Form = "ScheduleGanttPage" },
                        new NavMenuItem { Code = 793, Icon = "🎯", NameEn = "Milestones", NameAr = "المعالم الرئيسية", Form = "ScheduleMilestonesPage" },
                        new NavMenuItem { Code = 794, Icon = "🗓️", NameEn = "Weekly Update", NameAr = "التحديث الأسبوعي", Form = "ScheduleWeeklyUpdatePage" },
                        new NavMenuItem { Code = 795, Icon = "🏷️", NameEn = "Activity Types", NameAr = "أنواع الأنشطة", Form = "ScheduleActivityTypesPage" },
                    ]},
                    new NavSubCategory { Code = 75, Icon = "🏗️", Image = "project.png", NameEn = "Site Management", NameAr = "إدارة الموقع", Items =
                    [
                        new NavMenuItem { Code = 751, Icon = "📋", NameEn = "Daily Report", NameAr = "التقرير اليومي", Form = "SiteDailyReportPage" },
                        new NavMenuItem { Code = 752, Icon = "👷", NameEn = "Daily Labor", NameAr = "العمالة اليومية", Form = "SiteDailyLaborPage" },
                        new NavMenuItem { Code = 753, Icon = "🚜", NameEn = "Daily Equipment", NameAr = "المعدات اليومية", Form = "SiteDailyEquipmentPage" },
                        new NavMenuItem { Code = 754, Icon = "📈", NameEn = "Work Progress", NameAr = "تقدم الأعمال", Form = "SiteWorkProgressPage" },
                    ]},
                    new NavSubCategory { Code = 76, Icon = "🦺", Image = "quality.png", NameEn = "Quality & Safety", NameAr = "الجودة والسلامة", Items =
                    [
                        new NavMenuItem { Code = 761, Icon = "🔍", NameEn = "Inspection Requests", NameAr = "طلبات الفحص", Form = "SiteInspectionRequestsPage" },
                        new NavMenuItem { Code = 762, Icon = "⚠️", NameEn = "NCR", NameAr = "الجودة NCR", Form = "SiteNcrPage" },
                        new NavMenuItem { Code = 763, Icon = "🦺", NameEn = "Safety", NameAr = "السلامة", Form = "SiteSafetyPage" },
                        new NavMenuItem { Code = 764, Icon = "⛔", NameEn = "Obstacles & Delays", NameAr = "العوائق والتأخيرات", Form = "SiteObstaclesPage" },
                    ]},
                    new NavSubCategory { Code = 77, Icon = "📷", Image = "documents.png", NameEn = "Site Documentation", NameAr = "توثيق الموقع", Items =
                    [
                        new NavMenuItem { Code = 771, Icon = "📷", NameEn = "Site Photos", NameAr = "سجل الصور", Form = "SitePhotosPage" },
                        new NavMenuItem { Code = 772, Icon = "🗒️", NameEn = "Site Meetings", NameAr = "محاضر الموقع", Form = "SiteMeetingsPage" },
                        new NavMenuItem { Code = 773, Icon = "🏢", NameEn = "Consultant Visits", NameAr = "زيارات الاستشاري", Form = "SiteConsultantVisitsPage" },
                        new NavMenuItem { Code = 774, Icon = "🤝", NameEn = "Works Handover", NameAr = "استلام الأعمال", Form = "SiteHandoversPage" },
                    ]},
                    new NavSubCategory { Code = 78, Icon = "⚙️", Image = "settings.png", NameEn = "Site Settings", NameAr = "إعدادات الموقع", Items =
                    [
                        new NavMenuItem { Code = 781, Icon = "📐", NameEn = "Measurement Units", NameAr = "وحدات القياس", Form = "MeasurementUnitsPage" },
                        new NavMenuItem { Code = 782, Icon = "🔍", NameEn = "Inspection Types", NameAr = "أنواع الفحص", Form = "SiteInspectionTypesPage" },
                        new NavMenuItem { Code = 783, Icon = "⛔", NameEn = "Obstacle Categories", NameAr = "فئات العوائق", Form = "SiteObstacleCategoriesPage" },
                        new NavMenuItem { Code = 784, Icon = "🗒️", NameEn = "Meeting Types", NameAr = "أنواع الاجتماعات", Form = "SiteMeetingTypesPage" },
                        new NavMenuItem { Code = 785, Icon = "🌤️", NameEn = "Weather Types", NameAr = "حالات الطقس", Form = "SiteWeatherTypesPage" },
                        new NavMenuItem { Code = 786, Icon = "🚜", NameEn = "Equipment Statuses", NameAr = "حالات المعدات", Form = "SiteEquipmentStatusesPage" },
                    ]},
                    new NavSubCategory { Code = 74, Icon = "💵", Image = "reports.png", NameEn = "Finance", NameAr = "المالية", Items =
                    [
                        new NavMenuItem { Code = 741, Icon = "💵", NameEn = "Receivables & Collection", NameAr = "المستخلصات والتحصيل", Form = "ProjectReceivablesPage" },
                        new NavMenuItem { Code = 742, Icon = "🧾", NameEn = "Funding Requests", NameAr = "طلبات الدعم المالي", Form = "ProjectFundingRequestsPage" },
                        new NavMenuItem { Code = 743, Icon = "🧾", NameEn = "Receipt Vouchers", NameAr = "سندات القبض", Form = "ProjectReceiptVouchersPage" },
                    ]},
                    new NavSubCategory { Code = 73, Icon = "📊", Image = "reports.png", NameEn = "Reports", NameAr = "التقارير", Items =
                    [
                        new NavMenuItem { Code = 731, Icon = "📁", NameEn = "Projects Summary", NameAr = "ملخص المشاريع", Form = "ProjectsSummaryReport" },
                        new NavMenuItem { Code = 732, Icon = "✅", NameEn = "Tasks Report", NameAr = "تقرير المهام", Form = "TasksReport" },
                        new NavMenuItem { Code = 734, Icon = "📊", NameEn = "Manpower Cost Report", NameAr = "تقرير تكاليف العمالة", Form = "ManpowerCostReport" },
                        new NavMenuItem { Code = 735, Icon = "🏛️", NameEn = "Executive Report", NameAr = "تقرير الإدارة العليا", Form = "ExecutiveReportForm" },
                        new NavMenuItem { Code = 737, Icon = "📊", NameEn = "Budget vs Gross vs Net", NameAr = "البدجيت مقابل الإجمالي والصافي", Form = "BudgetCompareReportForm" },
                        new NavMenuItem { Code = 738, Icon = "🧮", NameEn = "Costing Sheet", NameAr = "تكلفة المشاريع (Costing)", Form = "CostingReportForm" },
                        new NavMenuItem { Code = 733, Icon = "⚠️", NameEn = "Overdue Tasks", NameAr = "المهام المتأخرة", Form = "OverdueTasksReport" },
                        new NavMenuItem { Code = 734, Icon = "👤", NameEn = "Employee Performance", NameAr = "أداء الموظفين", Form = "EmpTasksPerformanceReport" },
                    ]},
                ]},
            // ==================== PAYROLL ====================
            new NavCategory { Code = 4, Icon = "💰", Image = "payroll.png", NameEn = "Payroll", NameAr = "الرواتب", Color = "#8B5CF6", ModuleCode = "payroll",
                SubCategories =
                [
                    new NavSubCategory { Code = 40, Icon = "⚙️", Image = "settings.png", NameEn = "Settings", NameAr = "الإعدادات", Items =
                    [
                        new NavMenuItem { Code = 401, Icon = "📊", NameEn = "Salary Structure", NameAr = "هيكل الراتب", Form = "SalaryStructureForm" },
                        new NavMenuItem { Code = 402, Icon = "➕", NameEn = "Allowance Types", NameAr = "أنواع البدلات", Form = "AllowanceTypesForm" },
                        new NavMenuItem { Code = 403, Icon = "➖", NameEn = "Deduction Types", NameAr = "أنواع الخصومات", Form = "DeductionTypesForm" },
                        new NavMenuItem { Code = 404, Icon = "📊", NameEn = "Tax Tables", NameAr = "جداول الضرائب", Form = "TaxTablesForm" },
                        new NavMenuItem { Code = 405, Icon = "🏦", NameEn = "Bank Accounts", NameAr = "الحسابات البنكية", Form = "BankAccountsForm" },
                        new NavMenuItem { Code = 406, Icon = "💱", NameEn = "Currencies", NameAr = "العملات", Form = "CurrenciesForm" },
                        new NavMenuItem { Code = 407, Icon = "📅", NameEn = "Pay Periods", NameAr = "فترات الدفع", Form = "PayPeriodsForm" },
                        new NavMenuItem { Code = 428, Icon = "⚖️", NameEn = "Country Law Rules", NameAr = "قواعد القانون لكل دولة", Form = "CountryLawRulesForm" },
                    ]},
                    new NavSubCategory { Code = 41, Icon = "💵", Image = "salary.png", NameEn = "Salary Management", NameAr = "إدارة الرواتب", Items =
                    [
                        new NavMenuItem { Code = 411, Icon = "💵", NameEn = "Employee Salaries", NameAr = "رواتب الموظفين", Form = "EmployeeSalariesForm" },
                        new NavMenuItem { Code = 412, Icon = "➕", NameEn = "Allowances", NameAr = "البدلات", Form = "AllowancesForm" },
                        new NavMenuItem { Code = 413, Icon = "➖", NameEn = "Deductions", NameAr = "الخصومات", Form = "DeductionsForm" },
                        new NavMenuItem { Code = 414, Icon = "💸", NameEn = "Salary Advances", NameAr = "السلف", Form = "SalaryAdvancesForm" },
                        new NavMenuItem { Code = 4141, Icon = "💼", NameEn = "EOS Advances", NameAr = "سلف نهاية الخدمة", Form = "EosAdvancesForm" },
                        new NavMenuItem { Code = 415, Icon = "💳", NameEn = "Loans", NameAr = "القروض", Form = "LoansForm" },
                        new NavMenuItem { Code = 416, Icon = "🏆", NameEn = "Bonuses", NameAr = "المكافآت", Form = "BonusesForm" },
                        new NavMenuItem { Code = 417, Icon = "📈", NameEn = "Salary Increments", NameAr = "زيادات الرواتب", Form = "SalaryIncrementsForm" },
                        new NavMenuItem { Code = 418, Icon = "📥", NameEn = "Import Increments", NameAr = "استيراد الزيادات", Form = "ImportSalaryIncrementsForm" },
                    ]},
                    new NavSubCategory { Code = 42, Icon = "📝", Image = "process.png", NameEn = "Payroll Processing", NameAr = "معالجة الرواتب", Items =
                    [
                        new NavMenuItem { Code = 421, Icon = "📝", NameEn = "Process Payroll", NameAr = "معالجة الرواتب", Form = "ProcessPayrollForm" },
                        new NavMenuItem { Code = 422, Icon = "📄", NameEn = "Payslips", NameAr = "قسائم الراتب", Form = "PayslipsForm" },
                        new NavMenuItem { Code = 423, Icon = "🏦", NameEn = "Bank Transfers", NameAr = "التحويلات البنكية", Form = "BankTransfersForm" },
                        new NavMenuItem { Code = 426, Icon = "💼", NameEn = "End of Service", NameAr = "نهاية الخدمة", Form = "EndOfServiceForm" },
                        new NavMenuItem { Code = 427, Icon = "🏖️", NameEn = "Leave Settlement", NameAr = "تسوية الإجازة", Form = "LeaveSettlementForm" },
                        new NavMenuItem { Code = 429, Icon = "🔍", NameEn = "Payroll Comparison", NameAr = "مطابقة كشف الرواتب", Form = "PayrollCompareForm" },
                    ]},
                    new NavSubCategory { Code = 44, Icon = "🧾", Image = "payroll.png", NameEn = "Provisions & Air Tickets", NameAr = "المخصصات وتذاكر الطيران", Items =
                    [
                        new NavMenuItem { Code = 441, Icon = "🧾", NameEn = "Monthly Provisions", NameAr = "احتساب المخصصات الشهرية", Form = "ProvisionCalcForm" },
                        new NavMenuItem { Code = 442, Icon = "📊", NameEn = "Provision Report", NameAr = "تقرير المخصصات", Form = "ProvisionReportForm" },
                        new NavMenuItem { Code = 443, Icon = "✈️", NameEn = "Air Ticket Fares", NameAr = "أسعار تذاكر الطيران", Form = "AirTicketFaresForm" },
                        new NavMenuItem { Code = 444, Icon = "🗓️", NameEn = "Air Ticket Eligibility", NameAr = "استحقاق تذاكر الطيران", Form = "TicketEligibilityForm" },
                        new NavMenuItem { Code = 445, Icon = "🎫", NameEn = "Air Ticket Reimbursement", NameAr = "تعويض تذاكر الطيران", Form = "TicketClaimsForm" },
                    ]},
                    new NavSubCategory { Code = 43, Icon = "📊", Image = "reports.png", NameEn = "Reports", NameAr = "التقارير", Items =
                    [
                        new NavMenuItem { Code = 431, Icon = "📋", NameEn = "Payroll History", NameAr = "سجل الرواتب", Form = "PayrollHistoryForm" },
                        new NavMenuItem { Code = 431, Icon = "📜", NameEn = "Salary Report", NameAr = "تقرير الرواتب", Form = "SalaryReport" },
                        new NavMenuItem { Code = 431, Icon = "💚", NameEn = "Allowances Report", NameAr = "تقرير البدلات", Form = "AllowancesReport" },
                        new NavMenuItem { Code = 431, Icon = "💚", NameEn = "OverTime Report", NameAr = "تقرير الوقت الاضافى", Form = "OvertimeReportPage" },
                        new NavMenuItem { Code = 431, Icon = "📉", NameEn = "Deductions Report", NameAr = "تقرير الخصومات", Form = "DeductionsReport" },
                        new NavMenuItem { Code = 431, Icon = "🏦", NameEn = "Loans Report", NameAr = "تقرير القروض", Form = "LoansReportReport" },
                        new NavMenuItem { Code = 431, Icon = "📋", NameEn = "Payroll Summary", NameAr = "ملخص الرواتب", Form = "PayrollSummaryForm" },
                        new NavMenuItem { Code = 432, Icon = "👤", NameEn = "Employee Payroll", NameAr = "راتب الموظف", Form = "EmployeePayrollReportForm" },
                        new NavMenuItem { Code = 433, Icon = "🏢", NameEn = "Department Payroll", NameAr = "رواتب القسم", Form = "DeptPayrollReportForm" },
                        new NavMenuItem { Code = 434, Icon = "🏦", NameEn = "Bank Report", NameAr = "تقرير البنك", Form = "BankReportForm" },
                        new NavMenuItem { Code = 435, Icon = "📊", NameEn = "Tax Report", NameAr = "تقرير الضرائب", Form = "TaxReportForm" },
                        new NavMenuItem { Code = 436, Icon = "📈", NameEn = "Salary Analysis", NameAr = "تحليل الرواتب", Form = "SalaryAnalysisForm" },
                        new NavMenuItem { Code = 437, Icon = "💰", NameEn = "Salary Master", NameAr = "كشف الرواتب الشامل (Salary Master)", Form = "SalaryMasterForm" },
                        new NavMenuItem { Code = 438, Icon = "💼", NameEn = "EOS Settled Employees", NameAr = "تقرير تسويات نهاية الخدمة", Form = "EosSettledReportForm" },
                        new NavMenuItem { Code = 439, Icon = "🏖️", NameEn = "Leave Settled Employees", NameAr = "تقرير تسويات الإجازات", Form = "LeaveSettledReportForm" },
                        new NavMenuItem { Code = 4312, Icon = "🏷️", NameEn = "Payroll by Pay Category", NameAr = "الرواتب حسب فئة الدفع", Form = "PayCategorySummaryForm" },
                        new NavMenuItem { Code = 4313, Icon = "🧾", NameEn = "Periodic Salary Statement", NameAr = "كشف الراتب الدوري", Form = "SalaryStatementReportForm" },
                    ]},
                ]},
            // ==================== RECRUITMENT ====================
            new NavCategory { Code = 5, Icon = "🎯", Image = "recruitment.png", NameEn = "Recruitment", NameAr = "التوظيف", Color = "#EC4899", ModuleCode = "recruitment",
                SubCategories =
                [
                    new NavSubCategory { Code = 50, Icon = "⚙️", Image = "settings.png", NameEn = "Settings", NameAr = "الإعدادات", Items =
                    [
                        new NavMenuItem { Code = 501, Icon = "📁", NameEn = "Job Categories", NameAr = "تصنيفات الوظائف", Form = "JobCategoriesForm" },
                        new NavMenuItem { Code = 502, Icon = "🏷️", NameEn = "Employment Types", NameAr = "أنواع التوظيف", Form = "EmploymentTypesForm" },
                        new NavMenuItem { Code = 503, Icon = "📝", NameEn = "Interview Templates", NameAr = "قوالب المقابلات", Form = "InterviewTemplatesForm" },
                        new NavMenuItem { Code = 504, Icon = "📊", NameEn = "Evaluation Criteria", NameAr = "معايير التقييم", Form = "EvaluationCriteriaForm" },
                        new NavMenuItem { Code = 505, Icon = "📧", NameEn = "Email Templates", NameAr = "قوالب البريد", Form = "RecruitmentEmailTemplatesForm" },
                    ]},
                    new NavSubCategory { Code = 51, Icon = "📋", Image = "jobs.png", NameEn = "Job Postings", NameAr = "إعلانات الوظائف", Items =
                    [
                        new NavMenuItem { Code = 515, Icon = "🧑‍💼", NameEn = "Job Requisitions (budget check)", NameAr = "طلبات التوظيف (مع التحقق من الميزانية)", Form = "JobRequisitionsForm" },
                        new NavMenuItem { Code = 511, Icon = "➕", NameEn = "Create Job Posting", NameAr = "إنشاء إعلان", Form = "CreateJobPostingForm" },
                        new NavMenuItem { Code = 512, Icon = "📋", NameEn = "Active Postings", NameAr = "الإعلانات النشطة", Form = "ActivePostingsForm" },
                        new NavMenuItem { Code = 514, Icon = "📊", NameEn = "Posting Analytics", NameAr = "تحليلات الإعلانات", Form = "PostingAnalyticsForm" },
                    ]},
                    new NavSubCategory { Code = 52, Icon = "👥", Image = "candidates.png", NameEn = "Candidates", NameAr = "المرشحين", Items =
                    [
                        new NavMenuItem { Code = 521, Icon = "➕", NameEn = "Add Candidate", NameAr = "إضافة مرشح", Form = "AddCandidateForm" },
                        new NavMenuItem { Code = 522, Icon = "📋", NameEn = "Candidates List", NameAr = "قائمة المرشحين", Form = "CandidatesListForm" },
                        new NavMenuItem { Code = 523, Icon = "📤", NameEn = "Import CVs", NameAr = "استيراد السير الذاتية", Form = "ImportCVsForm" },
                        new NavMenuItem { Code = 526, Icon = "🎯", NameEn = "AI Job Matching", NameAr = "مطابقة المرشحين بالوظيفة", Form = "CVJobMatchForm" },
                        new NavMenuItem { Code = 524, Icon = "🔍", NameEn = "Search Candidates", NameAr = "بحث المرشحين", Form = "SearchCandidatesForm" },
                        new NavMenuItem { Code = 525, Icon = "📊", NameEn = "Talent Pool", NameAr = "مجموعة المواهب", Form = "TalentPoolForm" },
                    ]},
                    new NavSubCategory { Code = 53, Icon = "🗣️", Image = "interviews.png", NameEn = "Interviews", NameAr = "المقابلات", Items =
                    [
                        new NavMenuItem { Code = 531, Icon = "➕", NameEn = "Schedule Interview", NameAr = "جدولة مقابلة", Form = "ScheduleInterviewForm" },
                        new NavMenuItem { Code = 532, Icon = "📅", NameEn = "Interview Calendar", NameAr = "تقويم المقابلات", Form = "InterviewCalendarForm" },
                        new NavMenuItem { Code = 533, Icon = "📝", NameEn = "Evaluation Forms", NameAr = "نماذج التقييم", Form = "EvaluationFormsForm" },
                        new NavMenuItem { Code = 534, Icon = "📊", NameEn = "Interview Feedback", NameAr = "تقييمات المقابلات", Form = "InterviewFeedbackForm" },
                    ]},
                    new NavSubCategory { Code = 54, Icon = "✅", Image = "hiring.png", NameEn = "Hiring", NameAr = "التعيين", Items =
                    [
                        new NavMenuItem { Code = 541, Icon = "📄", NameEn = "Job Offers", NameAr = "عروض العمل", Form = "JobOffersForm" },
                        new NavMenuItem { Code = 542, Icon = "✅", NameEn = "Onboarding", NameAr = "استقبال الموظفين", Form = "OnboardingForm" },
                        new NavMenuItem { Code = 544, Icon = "📊", NameEn = "Hiring Pipeline", NameAr = "مسار التوظيف", Form = "HiringPipelineForm" },
                    ]},
                    // Recruitment workflow
                    new NavSubCategory { Code = 56, Icon = "🎯", Image = "process.png", NameEn = "Recruitment Workflow", NameAr = "مسار التوظيف", Items =
                    [
                        new NavMenuItem { Code = 560, Icon = "🧭", NameEn = "Workflow Board", NameAr = "لوحة مسار التوظيف", Form = "RecFlowBoardForm" },
                        new NavMenuItem { Code = 561, Icon = "📄", NameEn = "Offer Approvals", NameAr = "اعتماد العروض", Form = "RecOfferApprovalForm" },
                        new NavMenuItem { Code = 562, Icon = "🗂", NameEn = "Candidate Documents", NameAr = "مستندات المرشحين", Form = "RecDocsForm" },
                        new NavMenuItem { Code = 563, Icon = "📢", NameEn = "Posting Channels (LinkedIn / Indeed / Agencies)", NameAr = "قنوات الإعلان (LinkedIn / Indeed / المكاتب)", Form = "RecChannelsForm" },
                        new NavMenuItem { Code = 564, Icon = "🏢", NameEn = "Recruitment Agencies", NameAr = "مكاتب التوظيف", Form = "RecAgenciesForm" },
                    ]},
                    new NavSubCategory { Code = 55, Icon = "📊", Image = "reports.png", NameEn = "Reports", NameAr = "التقارير", Items =
                    [
                        new NavMenuItem { Code = 551, Icon = "📋", NameEn = "Recruitment Summary", NameAr = "ملخص التوظيف", Form = "RecruitmentSummaryForm" },
                        new NavMenuItem { Code = 552, Icon = "📈", NameEn = "Source Analysis", NameAr = "تحليل المصادر", Form = "SourceAnalysisForm" },
                        new NavMenuItem { Code = 553, Icon = "⏱️", NameEn = "Time to Hire", NameAr = "وقت التوظيف", Form = "TimeToHireForm" },
                        new NavMenuItem { Code = 554, Icon = "💰", NameEn = "Cost per Hire", NameAr = "تكلفة التوظيف", Form = "CostPerHireForm" },
                    ]},
                ]},
            // ==================== TRAINING ====================
            new NavCategory { Code = 6, Icon = "🎓", Image = "training.png", NameEn = "Training", NameAr = "التدريب", Color = "#14B8A6", ModuleCode = "training",
                SubCategories =
                [
                    new NavSubCategory { Code = 60, Icon = "⚙️", Image = "settings.png", NameEn = "Settings", NameAr = "الإعدادات", Items =
                    [
                        new NavMenuItem { Code = 601, Icon = "📁", NameEn = "Training Categories", NameAr = "تصنيفات التدريب", Form = "TrainingCategoriesForm" },
                        new NavMenuItem { Code = 602, Icon = "🏷️", NameEn = "Training Types", NameAr = "أنواع التدريب", Form = "TrainingTypesForm" },
                        new NavMenuItem { Code = 603, Icon = "🏢", NameEn = "Training Providers", NameAr = "مزودي التدريب", Form = "TrainingProvidersForm" },
                        new NavMenuItem { Code = 604, Icon = "📍", NameEn = "Training Venues", NameAr = "أماكن التدريب", Form = "TrainingVenuesForm" },
                    ]},
                    new NavSubCategory { Code = 61, Icon = "📚", Image = "courses.png", NameEn = "Courses", NameAr = "الدورات", Items =
                    [
                        new NavMenuItem { Code = 611, Icon = "➕", NameEn = "Create Course", NameAr = "إنشاء دورة", Form = "CreateCourseForm" },
                        new NavMenuItem { Code = 612, Icon = "📋", NameEn = "Courses List", NameAr = "قائمة الدورات", Form = "CoursesListForm" },
                        new NavMenuItem { Code = 613, Icon = "📅", NameEn = "Training Calendar", NameAr = "تقويم التدريب", Form = "TrainingCalendarForm" },
                        new NavMenuItem { Code = 614, Icon = "👥", NameEn = "Enroll Employees", NameAr = "تسجيل الموظفين", Form = "EnrollEmployeesForm" },
                        new NavMenuItem { Code = 615, Icon = "📊", NameEn = "Attendance", NameAr = "حضور التدريب", Form = "TrainingAttendanceForm" },
                    ]},
                    new NavSubCategory { Code = 62, Icon = "📝", Image = "requests.png", NameEn = "Requests", NameAr = "الطلبات", Items =
                    [
                        new NavMenuItem { Code = 621, Icon = "➕", NameEn = "Training Request", NameAr = "طلب تدريب", Form = "TrainingRequestForm" },
                        new NavMenuItem { Code = 622, Icon = "📋", NameEn = "Training Approvals", NameAr = "اعتماد تدريب", Form = "TrainingApprovalsForm" },
                        new NavMenuItem { Code = 623, Icon = "✅", NameEn = "Pending Approvals", NameAr = "بانتظار الاعتماد", Form = "PendingTrainingApprovalsForm" },
                        new NavMenuItem { Code = 624, Icon = "📊", NameEn = "Training Budget", NameAr = "ميزانية التدريب", Form = "TrainingBudgetForm" },
                    ]},
                    new NavSubCategory { Code = 63, Icon = "📊", Image = "reports.png", NameEn = "Reports", NameAr = "التقارير", Items =
                    [
                        new NavMenuItem { Code = 631, Icon = "📋", NameEn = "Training Summary", NameAr = "ملخص التدريب", Form = "TrainingSummaryForm" },
                        new NavMenuItem { Code = 632, Icon = "👤", NameEn = "Employee Training", NameAr = "تدريب الموظف", Form = "EmployeeTrainingReportForm" },
                        new NavMenuItem { Code = 633, Icon = "💰", NameEn = "Cost Analysis", NameAr = "تحليل التكاليف", Form = "TrainingCostAnalysisForm" },
                        new NavMenuItem { Code = 634, Icon = "📈", NameEn = "Effectiveness", NameAr = "فعالية التدريب", Form = "TrainingEffectivenessForm" },
                    ]},
                ]},
            // ==================== PERFORMANCE ====================
            new NavCategory { Code = 7, Icon = "📈", Image = "performance.png", NameEn = "Performance", NameAr = "الأداء", Color = "#EF4444", ModuleCode = "performance",
                SubCategories =
                [
                    new NavSubCategory { Code = 70, Icon = "⚙️", Image = "settings.png", NameEn = "Settings", NameAr = "الإعدادات", Items =
                    [
                        new NavMenuItem { Code = 701, Icon = "📊", NameEn = "KPI Categories", NameAr = "تصنيفات مؤشرات الأداء", Form = "KPICategoriesForm" },
                        new NavMenuItem { Code = 702, Icon = "🎯", NameEn = "KPI Library", NameAr = "مكتبة مؤشرات الأداء", Form = "KPILibraryForm" },
                        new NavMenuItem { Code = 703, Icon = "📝", NameEn = "Review Templates", NameAr = "قوالب التقييم", Form = "ReviewTemplatesForm" },
                        new NavMenuItem { Code = 704, Icon = "📅", NameEn = "Review Cycles", NameAr = "دورات التقييم", Form = "ReviewCyclesForm" },
                        new NavMenuItem { Code = 705, Icon = "⭐", NameEn = "Rating Scales", NameAr = "مقاييس التقييم", Form = "RatingScalesForm" },
                    ]},
                    new NavSubCategory { Code = 71, Icon = "🎯", Image = "goals.png", NameEn = "Goals", NameAr = "الأهداف", Items =
                    [
                        new NavMenuItem { Code = 711, Icon = "➕", NameEn = "Set Goals", NameAr = "تحديد الأهداف", Form = "SetGoalsForm" },
                        new NavMenuItem { Code = 712, Icon = "📋", NameEn = "Employee Goals", NameAr = "أهداف موظف", Form = "MyGoalsForm" },
                        new NavMenuItem { Code = 712, Icon = "📋", NameEn = " Team Management", NameAr = "إدارة فِرَق العمل", Form = "TeamManagement" },
                        new NavMenuItem { Code = 713, Icon = "👥", NameEn = "Team Goals", NameAr = "أهداف الفريق", Form = "TeamGoalsForm" },
                        new NavMenuItem { Code = 715, Icon = "🏢", NameEn = "Department Goals", NameAr = "أهداف القسم", Form = "DepartmentGoalsForm" },
                        new NavMenuItem { Code = 714, Icon = "📊", NameEn = "Goal Tracking", NameAr = "تتبع الأهداف", Form = "GoalTrackingForm" },
                    ]},
                    new NavSubCategory { Code = 72, Icon = "📝", Image = "reviews.png", NameEn = "Reviews", NameAr = "التقييمات", Items =
                    [
                        new NavMenuItem { Code = 721, Icon = "➕", NameEn = "Create Review", NameAr = "إنشاء تقييم", Form = "CreateReviewForm" },
                        new NavMenuItem { Code = 725, Icon = "✅", NameEn = "Pending Reviews", NameAr = "التقييمات المعلقة", Form = "PendingReviewsForm" },
                    ]},
                    new NavSubCategory { Code = 73, Icon = "📊", Image = "reports.png", NameEn = "Reports", NameAr = "التقارير", Items =
                    [
                        new NavMenuItem { Code = 731, Icon = "📋", NameEn = "Performance Summary", NameAr = "ملخص الأداء", Form = "PerformanceSummaryForm" },
                        new NavMenuItem { Code = 732, Icon = "👤", NameEn = "Individual Report", NameAr = "تقرير الفرد", Form = "IndividualPerformanceForm" },
                        new NavMenuItem { Code = 733, Icon = "🏢", NameEn = "Department Report", NameAr = "تقرير القسم", Form = "DeptPerformanceForm" },
                        new NavMenuItem { Code = 723, Icon = "👥", NameEn = "Team Report", NameAr = "تقرير الفريق", Form = "TeamReviewsForm" },
                        new NavMenuItem { Code = 734, Icon = "📈", NameEn = "Trend Analysis", NameAr = "تحليل الاتجاهات", Form = "PerformanceTrendForm" },
                        new NavMenuItem { Code = 735, Icon = "⭐", NameEn = "Top Performers", NameAr = "أفضل الموظفين", Form = "TopPerformersForm" },
                    ]},
                ]},
            // ORGANIZATION — org chart + approval workflows + policies
            new NavCategory { Code = 9, Icon = "🏢", Image = "organization.png", NameEn = "Organization", NameAr = "الهيكل التنظيمي", Color = "#F97316", ModuleCode = "organization",
                SubCategories =
                [
                    new NavSubCategory { Code = 90, Icon = "🏗️", Image = "structure.png", NameEn = "Structure", NameAr = "الهيكل", Items =
                    [
                        new NavMenuItem { Code = 901, Icon = "🏢", NameEn = "Organization Chart", NameAr = "الهيكل التنظيمي", Form = "OrgChartForm" },
                        new NavMenuItem { Code = 906, Icon = "🔀", NameEn = "Approval Workflows", NameAr = "مسارات الموافقات", Form = "WorkflowsForm" },
                        new NavMenuItem { Code = 907, Icon = "📨", NameEn = "Request Types", NameAr = "أنواع الطلبات", Form = "RequestTypesForm" },
                        new NavMenuItem { Code = 908, Icon = "📝", NameEn = "My Requests", NameAr = "طلباتي", Form = "MyRequestsForm" },
                        new NavMenuItem { Code = 911, Icon = "📜", NameEn = "My Policies", NameAr = "سياساتي", Form = "MyPoliciesForm" },
                        new NavMenuItem { Code = 909, Icon = "✅", NameEn = "Approvals Inbox", NameAr = "صندوق الموافقات", Form = "ApprovalsInboxForm" },
                        new NavMenuItem { Code = 910, Icon = "📊", NameEn = "Approval Path Report", NameAr = "تقرير مسار الموافقات", Form = "ApprovalPathReportForm" },
                    ]},
                    new NavSubCategory { Code = 91, Icon = "📊", Image = "reports.png", NameEn = "Reports", NameAr = "التقارير", Items =
                    [
                        new NavMenuItem { Code = 912, Icon = "👥", NameEn = "Workforce Report", NameAr = "تقرير القوى العاملة", Form = "StaffingReportForm" },
                        new NavMenuItem { Code = 913, Icon = "📊", NameEn = "Vacancy Report", NameAr = "تقرير الشواغر", Form = "VacancyReportForm" },
                    ]},
                ]},
            new NavCategory { Code = 11, Icon = "⚙️", Image = "settings.png", NameEn = "Settings", NameAr = "الإعدادات", Color = "#78716C", ModuleCode = "settings",
                SubCategories =
                [
                    new NavSubCategory { Code = 110, Icon = "🏢", Image = "company.png", NameEn = "Company", NameAr = "الشركة", Items =
                    [
                        new NavMenuItem { Code = 1101, Icon = "🏢", NameEn = "Company Profile", NameAr = "ملف الشركة", Form = "CompanyProfileForm" },
                        new NavMenuItem { Code = 1102, Icon = "🖼️", NameEn = "Logo & Branding", NameAr = "الشعار والهوية", Form = "LogoBrandingForm" },
                        new NavMenuItem { Code = 1105, Icon = "📋", NameEn = "Company Documents", NameAr = "مستندات الشركة", Form = "CompanyDocumentsForm" },
                        new NavMenuItem { Code = 1106, Icon = "📜", NameEn = "Company Policies", NameAr = "سياسات الشركة", Form = "CompanyPoliciesForm" },
                    ]},
                    new NavSubCategory { Code = 111, Icon = "🔧", Image = "system.png", NameEn = "System", NameAr = "النظام", Items =
                    [
                        new NavMenuItem { Code = 1001, Icon = "👥", NameEn = "Users Management", NameAr = "إدارة المستخدمين", Form = "AddUserForm" },
                        new NavMenuItem { Code = 1002, Icon = "📋", NameEn = "Activity Log", NameAr = "سجل النشاط", Form = "ActivityLogForm" },
                        new NavMenuItem { Code = 1111, Icon = "🌐", NameEn = "Regional Settings", NameAr = "الإعدادات الإقليمية", Form = "RegionalSettingsForm" },
                        new NavMenuItem { Code = 1112, Icon = "📧", NameEn = "Email Settings", NameAr = "إعدادات البريد", Form = "EmailSettingsForm" },
                        new NavMenuItem { Code = 1113, Icon = "🔔", NameEn = "Notifications", NameAr = "الإشعارات", Form = "NotificationSettingsForm" },
                        new NavMenuItem { Code = 1115, Icon = "🔄", NameEn = "Manual Sync", NameAr = "تزامن يدوي", Form = "ManualSyncForm" },
                        new NavMenuItem { Code = 1117, Icon = "📱", NameEn = "Mobile App Screens", NameAr = "شاشات تطبيق الجوال", Form = "MobileScreensForm" },
                        new NavMenuItem { Code = 1118, Icon = "🪟", NameEn = "Microsoft Sign-in (Entra ID)", NameAr = "الدخول بحساب Microsoft", Form = "SsoSettingsForm" },
                        new NavMenuItem { Code = 1116, Icon = "🧰", NameEn = "Maintenance & Health", NameAr = "الصيانة والفحص", Form = "MaintenanceForm" },
                    ]},
                    new NavSubCategory { Code = 112, Icon = "💾", Image = "backup.png", NameEn = "Backup", NameAr = "النسخ الاحتياطي", Items =
                    [
                        new NavMenuItem { Code = 1121, Icon = "💾", NameEn = "Backup Now", NameAr = "نسخ احتياطي", Form = "BackupNowForm" },
                        new NavMenuItem { Code = 1122, Icon = "🔄", NameEn = "Restore Data", NameAr = "استعادة البيانات", Form = "RestoreDataForm" },
                    ]},
                    new NavSubCategory { Code = 113, Icon = "❓", Image = "help.png", NameEn = "Help", NameAr = "المساعدة", Items =
                    [
                        new NavMenuItem { Code = 1131, Icon = "📖", NameEn = "User Guide", NameAr = "دليل المستخدم", Form = "UserGuideForm" },
                        new NavMenuItem { Code = 1132, Icon = "❓", NameEn = "FAQ", NameAr = "الأسئلة الشائعة", Form = "FAQForm" },
                        new NavMenuItem { Code = 1133, Icon = "📞", NameEn = "Contact Support", NameAr = "الاتصال بالدعم", Form = "ContactSupportForm" },
                        new NavMenuItem { Code = 1134, Icon = "ℹ️", NameEn = "About", NameAr = "عن البرنامج", Form = "AboutForm" },
                    ]},
                ]},
        ];
    }
}
