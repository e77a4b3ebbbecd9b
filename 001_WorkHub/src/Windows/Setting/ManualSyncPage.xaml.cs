/*
 * Builds a grouped checkbox list of sync-engine tables, filtered to those the shared SyncEngine
 * reports as syncable, and runs one of two foreground jobs on the checked tables: a per-table
 * force push, or a watermark reset followed by a full pull. Both jobs share the _running flag, so
 * only one runs at a time. Each stops the background engine first and restarts it in a finally
 * block whatever happens. Engine progress arrives through callbacks or an event, and Dispatch
 * moves it onto the UI thread before it touches the log, progress bar or status text. Labels
 * follow App.Language, read once in the constructor, with 0 choosing Arabic and a right-to-left
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Interfaces;

namespace Work_Hub.Windows.Setting
{
    /// <summary>
    /// Lets the user manually push the local data of any chosen screen to the
    /// server and shows the line-by-line result in a log. It can also reset the
    /// pull watermark of the chosen screens and re-pull them from the server.
    /// </summary>
    public partial class ManualSyncPage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once from App.Language in the constructor. A value of 0 selects the Arabic labels
        /// and right-to-left layout across the page, and any other value selects English. Changing
        /// App.Language later does not rebuild the checkboxes or texts already created.
        /// </summary>
        readonly int _language;
        /// <summary>
        /// Holds the theme flag last passed to ApplyTheme. Every brush this page builds comes from
        /// a fixed hex string, so the flag does not change any colour drawn here.
        /// </summary>
        bool _isDarkMode;

        // The screens = sync-engine tables a user authors. (Cat, AR, EN, Table).
        // Checkboxes are built from it but only SHOWN for tables the engine has
        // registered for this install (see BuildScreens).
        static readonly (string Cat, string Ar, string En, string Table)[] Screens =
        {
            // ── الموظفون / Employees ──
            ("الموظفون", "الموظفون", "Employees", "employees"),
            ("الموظفون", "مستندات الموظفين", "Employee Documents", "employee_documents"),
            ("الموظفون", "أصول الموظفين", "Employee Assets", "employee_assets"),
            ("الموظفون", "المعالون", "Dependents", "dependents"),
            ("الموظفون", "جهات الطوارئ", "Emergency Contacts", "emergency_contacts"),
            ("الموظفون", "عقود العمل", "Employment Contracts", "employment_contracts"),
            // ── الرواتب / Payroll ──
            ("الرواتب", "بدلات الموظفين", "Employee Allowances", "employee_allowances"),
            ("الرواتب", "المخصصات الشهرية", "Monthly Provisions", "employee_provisions"),
            ("الرواتب", "أسعار تذاكر الطيران", "Air Ticket Fares", "air_ticket_fares"),
            ("الرواتب", "تعويض تذاكر الطيران", "Air Ticket Reimbursements", "air_ticket_claims"),
            ("الرواتب", "لقطات تصدير المسير", "Payroll Export Snapshots", "payroll_exports"),
            // ── الحضور / Attendance ──
            ("الحضور", "سجل البصمات الأصلية", "Original Punch Log", "attendance_punch_log"),
            ("الحضور", "مراجعات سلامة الحضور", "Attendance Integrity Reviews", "attendance_reviews"),
            ("الحضور", "كشوف الحضور (اعتماد/لقطة)", "Attendance Sheet Batches", "attendance_sheet_batches"),
            ("الحضور", "صفوف كشوف الحضور", "Attendance Sheet Rows", "attendance_sheet_rows"),
            ("الرواتب", "صفوف لقطات تصدير المسير", "Payroll Export Snapshot Rows", "payroll_export_rows"),
            ("الرواتب", "لقطات تسليم المسير إلى نكست ERP", "Next ERP Payroll Hand-off", "erp_payroll_handoff"),
            ("الرواتب", "سطور لقطات تسليم المسير", "Next ERP Payroll Hand-off Lines", "erp_payroll_handoff_line"),
            ("الرواتب", "خصومات الموظفين", "Employee Deductions", "employee_deductions"),
            // ── الرواتب / Payroll ──
            ("الرواتب", "رواتب الموظفين", "Employee Salaries", "employee_salaries"),
            ("الرواتب", "السلف", "Loans", "loans"),
            ("الرواتب", "السلف على الراتب", "Salary Advances", "salary_advances"),
            ("الرواتب", "العلاوات", "Salary Increments", "salary_increments"),
            ("الرواتب", "المكافآت", "Bonuses", "bonuses"),
            // ── الإجازات / Leaves ──
            ("الإجازات", "طلبات الإجازات", "Leave Requests", "leave_requests"),
            ("الإجازات", "أرصدة الإجازات", "Leave Balances", "leave_balances"),
            ("الإجازات", "تعديلات الأرصدة", "Balance Adjustments", "leave_balance_adjustments"),
            ("الإجازات", "أنواع الإجازات", "Leave Types", "leave_types"),
            ("الإجازات", "تسويات الإجازات", "Leave Settlements", "leave_settlements"),
            ("الإجازات", "سياسات الإجازات", "Leave Policies", "leave_policies"),
            ("الإجازات", "قواعد الاستحقاق", "Leave Accrual Rules", "leave_accrual_rules"),
            ("الإجازات", "قواعد الترحيل", "Leave Carryover Rules", "leave_carryover_rules"),
            ("الإجازات", "تاريخ الإجازات", "Leave History", "leave_history"),
            ("الإجازات", "بيانات إجازات الموظف", "Employee Leave Info", "employee_leave_info"),
            // ── الموظفون / Employees ──
            ("الموظفون", "سجل تجديد المستندات", "Document Renewals Log", "employee_doc_renewals"),
            ("الموظفون", "أنواع معاملات PRO", "PRO Transaction Types", "pro_transaction_types"),
            ("الموظفون", "مراحل أنواع PRO", "PRO Type Stages", "pro_type_stages"),
            ("الموظفون", "معاملات PRO", "PRO Transactions", "pro_transactions"),
            ("الموظفون", "مراحل معاملات PRO", "PRO Transaction Steps", "pro_transaction_steps"),
            ("الموظفون", "تكلفة معاملات PRO", "PRO Transaction Costs", "pro_transaction_costs"),
            ("الموظفون", "سجل معاملات PRO", "PRO Transaction Log", "pro_transaction_log"),
            // ── الحضور / Attendance ──
            ("الحضور", "الحضور اليومي", "Daily Attendance", "daily_attendance"),
            ("الحضور", "أذونات الحضور", "Attendance Permissions", "attendance_permissions"),
            ("الحضور", "الوقت الإضافي", "Overtime", "overtime_entries"),
            ("الحضور", "أجهزة البصمة", "Attendance Devices", "attendance_devices"),
            ("الحضور", "قواعد الإضافي", "Overtime Rules", "overtime_rules"),
            // ── البيانات الأساسية / Master Data ──
            ("البيانات الأساسية", "الأقسام", "Departments", "departments"),
            ("البيانات الأساسية", "المسميات الوظيفية", "Job Titles", "job_titles"),
            ("البيانات الأساسية", "الفئات الوظيفية", "Job Categories", "job_categories"),
            ("البيانات الأساسية", "الدرجات الوظيفية", "Job Grades", "job_grades"),
            ("البيانات الأساسية", "المؤهلات", "Qualifications", "qualifications"),
            ("البيانات الأساسية", "الجنسيات", "Nationalities", "nationalities"),
            ("البيانات الأساسية", "الدول", "Countries", "countries"),
            ("البيانات الأساسية", "المدن", "Cities", "cities"),
            ("البيانات الأساسية", "الكفلاء", "Sponsors", "sponsors"),
            ("البيانات الأساسية", "شركات التأمين", "Insurance Companies", "insurance_companies"),
            ("البيانات الأساسية", "شركات التأمين الصحي", "Health Insurance", "health_insurance_companies"),
            ("البيانات الأساسية", "الشركات التابعة", "Subsidiaries", "subsidiaries"),
            ("البيانات الأساسية", "مواقع العمل", "Work Locations", "work_locations"),
            ("البيانات الأساسية", "الورديات", "Work Shifts", "work_shifts"),
            ("البيانات الأساسية", "جداول العمل", "Work Schedules", "work_schedules"),
            ("البيانات الأساسية", "المديرون", "Managers", "managers"),
            ("البيانات الأساسية", "فصائل الدم", "Blood Types", "blood_types"),
            ("البيانات الأساسية", "الحالة الاجتماعية", "Marital Status", "marital_status"),
            ("البيانات الأساسية", "العملات", "Currencies", "currencies"),
            ("البيانات الأساسية", "المهارات", "Skills", "skills"),
            ("البيانات الأساسية", "الشهادات", "Certifications", "certifications"),
            ("البيانات الأساسية", "العطلات الرسمية", "Public Holidays", "public_holidays"),
            ("البيانات الأساسية", "أنواع البدلات", "Allowance Types", "allowance_types"),
            ("البيانات الأساسية", "أنواع الخصومات", "Deduction Types", "deduction_types"),
            ("البيانات الأساسية", "جداول الضرائب", "Tax Tables", "tax_tables"),
            // ── المستندات والموافقات / Documents & Approvals ──
            ("المستندات والموافقات", "مستندات الشركة", "Company Documents", "company_documents"),
            ("المستندات والموافقات", "قوالب المستندات", "Document Templates", "document_templates"),
            ("المستندات والموافقات", "مسارات الموافقات", "Workflows", "workflows"),
            ("المستندات والموافقات", "خطوات المسارات", "Workflow Steps", "workflow_steps"),
            ("المستندات والموافقات", "أنواع الطلبات", "Request Types", "request_types"),
            ("المستندات والموافقات", "الطلبات", "Requests", "request_instances"),
            ("المستندات والموافقات", "كشوف الإضافى الشهرية", "Overtime Batches", "overtime_batches"),
            ("المستندات والموافقات", "طلبات النقل بين المشاريع", "Project Transfer Requests", "project_transfer_requests"),
            ("المستندات والموافقات", "طلبات الاستقالة", "Resignation Requests", "resignation_requests"),
            ("المستندات والموافقات", "طلبات التوظيف", "Job Requisitions", "job_requisitions"),
            ("المستندات والموافقات", "قنوات الإعلانات", "Posting Channels", "rec_postings"),
            ("المستندات والموافقات", "مكاتب التوظيف", "Recruitment Agencies", "rec_agencies"),
            ("المستندات والموافقات", "اعتماد العروض", "Offer Approvals", "rec_offer_approvals"),
            ("المستندات والموافقات", "مستندات المرشحين", "Candidate Documents", "rec_offer_docs"),
            // ── أصول تقنية المعلومات / IT Assets ──
            ("أصول تقنية المعلومات", "سجل الأصول", "IT Assets", "it_assets"),
            ("أصول تقنية المعلومات", "حركات الأصول", "IT Asset Moves", "it_asset_moves"),
            ("أصول تقنية المعلومات", "صلاحيات الأنظمة", "IT Access", "it_access"),
            ("أصول تقنية المعلومات", "طلبات التجهيز", "IT Provisioning Requests", "it_requests"),
            // ── الأسطول والنقل / Fleet ──
            ("الأسطول والنقل", "المركبات", "Fleet Vehicles", "fleet_vehicles"),
            ("الأسطول والنقل", "سجل المركبات", "Fleet Log", "fleet_logs"),
            ("الأسطول والنقل", "السائقون", "Fleet Drivers", "fleet_drivers"),
            ("الأسطول والنقل", "تخصيص المركبات", "Fleet Allocations", "fleet_assignments"),
            // ── السكن والكامبات / Camps ──
            ("السكن والكامبات", "مواقع السكن", "Camp Sites", "camp_sites"),
            ("السكن والكامبات", "الغرف", "Camp Rooms", "camp_rooms"),
            ("السكن والكامبات", "الإسكان", "Camp Allocations", "camp_allocations"),
            ("السكن والكامبات", "الصيانة والتفتيش", "Camp Tickets", "camp_tickets"),
            ("السكن والكامبات", "بنود التفتيش", "Camp Inspection Items", "camp_inspection_items"),
            ("السكن والكامبات", "محاضر التفتيش", "Camp Inspections", "camp_inspections"),
            ("السكن والكامبات", "بنود المحاضر", "Camp Inspection Lines", "camp_inspection_lines"),
            // ── المستندات والموافقات / Documents & Approvals ──
            ("المستندات والموافقات", "موافقات الطلبات", "Request Approvals", "request_approvals"),
            // ── المشاريع / Projects ──
            ("المشاريع", "المشاريع", "Projects", "projects"),
            ("المشاريع", "مراحل المشاريع", "Project Phases", "project_phases"),
            ("المشاريع", "فريق المشروع", "Project Team", "project_team"),
            ("المشاريع", "مهام المشروع", "Project Tasks", "project_tasks"),
            ("المشاريع", "تصنيفات المشاريع", "Project Categories", "project_categories"),
            ("المشاريع", "حالات المشاريع", "Project Statuses", "project_statuses"),
            ("المشاريع", "أولويات المهام", "Task Priorities", "task_priorities"),
            // ── الأداء والتدريب / Performance & Training ──
            ("الأداء والتدريب", "أهداف الموظفين", "Employee Goals", "employee_goals"),
            ("الأداء والتدريب", "طلبات التدريب", "Training Requests", "training_requests"),
            ("الأداء والتدريب", "معايير التقييم", "Evaluation Criteria", "evaluation_criteria"),
            ("الأداء والتدريب", "مقاييس التقييم", "Rating Scales", "rating_scales"),
            ("الأداء والتدريب", "مكتبة المؤشرات", "KPI Library", "kpi_library"),
            ("الأداء والتدريب", "قوالب التقييم", "Review Templates", "review_templates"),
            ("الأداء والتدريب", "دورات التقييم", "Review Cycles", "review_cycles"),
            ("الأداء والتدريب", "مزودو التدريب", "Training Providers", "training_providers"),
            ("الأداء والتدريب", "أماكن التدريب", "Training Venues", "training_venues"),
            ("الأداء والتدريب", "قوالب المقابلات", "Interview Templates", "interview_templates"),
            // ── التوظيف / Recruitment ──
            ("التوظيف", "الوظائف الشاغرة", "Job Postings", "job_postings"),
            ("التوظيف", "المرشحون", "Candidates", "candidates"),
            // ── المبيعات / Sales ──
            ("المبيعات", "مندوبو المبيعات", "Sales Reps", "sales_reps"),
            ("المبيعات", "عملاء المندوبين", "Rep Clients", "rep_clients"),
            ("المبيعات", "زيارات العملاء", "Client Visits", "client_visits"),
            ("المبيعات", "المناطق", "Territories", "territories"),
            ("المبيعات", "أنواع الزيارات", "Visit Types", "visit_types"),
            ("المبيعات", "أنواع مهام المندوب", "Rep Task Types", "rep_task_types"),
            ("المبيعات", "مستهدفات المبيعات", "Sales Targets", "sales_targets"),
            // ── النظام / System ──
            ("النظام", "المستخدمون", "Users", "pass"),
            ("النظام", "صلاحيات المستخدمين", "User Permissions", "user_permissions"),
            ("النظام", "وحدات الصلاحيات", "Permission Modules", "permission_modules"),
            ("النظام", "الإشعارات", "Notifications", "notifications"),
            ("الموظفون", "الترقيات", "Promotions", "promotions"),
            ("الموظفون", "النقل", "Transfers", "transfers"),
            ("الموظفون", "إنهاء الخدمة", "Terminations", "terminations"),
            ("الموظفون", "الإنذارات", "Warnings", "warnings"),
            ("الموظفون", "طلبات الموظفين", "Employee Requests", "employee_requests"),
            ("الموظفون", "أيام راحة الموظفين", "Employee Off Days", "employee_off_days"),
            ("الموظفون", "التهيئة", "Onboarding", "onboarding"),
            ("الموظفون", "قائمة التهيئة", "Onboarding Checklist", "onboarding_checklist"),
            ("الموظفون", "طلبات السفر", "Travel Requests", "travel_requests"),
            ("الموظفون", "الهيكل التنظيمي", "Org Chart", "org_chart"),
            ("الرواتب", "فترات الدفع", "Pay Periods", "pay_periods"),
            ("الرواتب", "تشغيلات المسير", "Payroll Runs", "payroll_runs"),
            ("الرواتب", "قسائم الرواتب", "Payslips", "payslips"),
            ("الرواتب", "هيكل الرواتب", "Salary Structure", "salary_structure"),
            ("الرواتب", "الحسابات البنكية", "Bank Accounts", "bank_accounts"),
            ("الرواتب", "حسابات نهاية الخدمة", "End of Service Calculations", "eos_calculations"),
            ("الرواتب", "سلف نهاية الخدمة", "End of Service Advances", "eos_advances"),
            ("الرواتب", "الجوائز", "Awards", "awards"),
            ("الرواتب", "الجزاءات", "Penalties", "penalties"),
            ("الإجازات", "صرف رصيد الإجازات", "Leave Encashment", "leave_encashment"),
            ("الحضور", "الغياب", "Absences", "absences"),
            ("الحضور", "التأخير", "Late Arrivals", "late_arrivals"),
            ("الحضور", "الانصراف المبكر", "Early Departures", "early_departures"),
            ("الحضور", "ملاحظات الحضور", "Attendance Remarks", "attendance_remarks"),
            ("الحضور", "تنقّلات مواقع العمل", "Site Moves", "attendance_location_moves"),
            ("الحضور", "أحداث النطاق الجغرافي", "Geofence Events", "attendance_geofence_events"),
            ("الحضور", "فترات الابتعاد عن الموقع", "Presence Gaps", "attendance_presence_gap"),
            ("الحضور", "إعدادات التحقق من الحضور", "Liveness Settings", "attendance_liveness_settings"),
            ("الحضور", "مهام التحقق من الحضور", "Liveness Checks", "attendance_liveness_job"),
            ("الحضور", "حالة تواجد الموظفين", "Presence State", "emp_presence_state"),
            ("الحضور", "تتبّع المواقع", "Location Tracking", "location_tracking"),
            ("البيانات الأساسية", "سياسات الشركة", "Company Policies", "company_policies"),
            ("البيانات الأساسية", "إقرارات السياسات", "Policy Acknowledgements", "policy_acknowledgements"),
            ("البيانات الأساسية", "قواعد قانون العمل", "Labor Law Rules", "country_law_rules"),
            ("البيانات الأساسية", "الإعدادات الإقليمية", "Regional Settings", "regional_settings"),
            ("البيانات الأساسية", "وحدات القياس", "Measurement Units", "measurement_units"),
            ("البيانات الأساسية", "هوية الشركة", "Company Branding", "company_branding"),
            ("المستندات والموافقات", "تنبيهات المستندات المُغلقة", "Dismissed Document Alerts", "document_dismissals"),
            ("المستندات والموافقات", "الملفات المرفوعة", "Uploaded Files", "file_storage"),
            ("المشاريع", "تقدّم المهام", "Task Progress", "task_progress"),
            ("المشاريع", "مرفقات المشاريع", "Project Attachments", "project_attachments"),
            ("المشاريع", "مهندسو المشاريع", "Project Engineers", "project_engineers"),
            ("المشاريع", "أدوار المهندسين", "Engineer Roles", "engineer_roles"),
            ("المشاريع", "تقييمات المهندسين", "Engineer Evaluations", "engineer_evaluations"),
            ("المشاريع", "طلبات تمويل المشاريع", "Funding Requests", "project_funding_requests"),
            ("المشاريع", "توزيع العمالة", "Manpower Assignment", "project_manpower_assign"),
            ("المشاريع", "خطة العمالة", "Manpower Plan", "project_manpower_plan"),
            ("المشاريع", "مستحقات المشاريع", "Project Receivables", "project_receivables"),
            ("المشاريع", "سندات القبض", "Receipt Vouchers", "project_receipt_vouchers"),
            ("المشاريع", "قوالب المهام المتكررة", "Recurring Task Templates", "recurring_task_templates"),
            ("المشاريع", "المهام المتكررة", "Recurring Tasks", "recurring_task_instances"),
            ("التكاليف والتسعير", "التكاليف الفعلية", "Actual Costs", "cost_actuals"),
            ("التكاليف والتسعير", "بنود الميزانية", "Budget Items", "cost_budget_items"),
            ("التكاليف والتسعير", "التدفق النقدي", "Cash Flow", "cost_cashflow"),
            ("التكاليف والتسعير", "تصنيفات التكاليف", "Cost Categories", "cost_categories"),
            ("التكاليف والتسعير", "الالتزامات", "Commitments", "cost_commitments"),
            ("التكاليف والتسعير", "أوامر التغيير", "Variation Orders", "cost_variation_orders"),
            ("التكاليف والتسعير", "عروض التسعير", "Pricing Sheets", "pricing_header"),
            ("التكاليف والتسعير", "جداول الكميات", "Bills of Quantities", "pricing_boq"),
            ("التكاليف والتسعير", "العقود", "Contracts", "project_contracts"),
            ("التكاليف والتسعير", "بنود العقود", "Contract BOQ Items", "contract_boq_items"),
            ("التكاليف والتسعير", "بنود أوامر التغيير", "Variation Lines", "contract_vo_lines"),
            ("التكاليف والتسعير", "المستخلصات", "Progress Claims", "project_claims"),
            ("التكاليف والتسعير", "بنود المستخلصات", "Claim Lines", "project_claim_lines"),
            ("التكاليف والتسعير", "تصنيفات التسعير", "Pricing Categories", "pricing_categories"),
            ("التكاليف والتسعير", "تسعير العمالة", "Labor Pricing", "pricing_labor"),
            ("التكاليف والتسعير", "تسعير المواد", "Material Pricing", "pricing_materials"),
            ("التكاليف والتسعير", "التكاليف غير المباشرة", "Indirect Costs", "pricing_indirect_costs"),
            ("الجدول الزمني", "أنشطة الجدول الزمني", "Schedule Activities", "schedule_activities"),
            ("الجدول الزمني", "أنواع الأنشطة", "Activity Types", "schedule_activity_types"),
            ("الجدول الزمني", "المراحل الرئيسية", "Milestones", "schedule_milestones"),
            ("الجدول الزمني", "التحديثات الأسبوعية", "Weekly Updates", "schedule_weekly_updates"),
            ("إدارة الموقع", "التقارير اليومية للموقع", "Site Daily Reports", "site_daily_reports"),
            ("إدارة الموقع", "عمالة الموقع اليومية", "Daily Site Labor", "site_daily_labor"),
            ("إدارة الموقع", "معدات الموقع اليومية", "Daily Site Equipment", "site_daily_equipment"),
            ("إدارة الموقع", "حالات المعدات", "Equipment Statuses", "site_equipment_statuses"),
            ("إدارة الموقع", "تقدّم الأعمال", "Work Progress", "site_work_progress"),
            ("إدارة الموقع", "صور الموقع", "Site Photos", "site_photos"),
            ("إدارة الموقع", "السلامة", "Safety", "site_safety"),
            ("إدارة الموقع", "تقارير عدم المطابقة", "Non-Conformance Reports", "site_ncr"),
            ("إدارة الموقع", "طلبات الفحص", "Inspection Requests", "site_inspection_requests"),
            ("إدارة الموقع", "أنواع الفحص", "Inspection Types", "site_inspection_types"),
            ("إدارة الموقع", "اجتماعات الموقع", "Site Meetings", "site_meetings"),
            ("إدارة الموقع", "أنواع الاجتماعات", "Meeting Types", "site_meeting_types"),
            ("إدارة الموقع", "زيارات الاستشاري", "Consultant Visits", "site_consultant_visits"),
            ("إدارة الموقع", "معوّقات الموقع", "Site Obstacles", "site_obstacles"),
            ("إدارة الموقع", "تصنيفات المعوّقات", "Obstacle Categories", "site_obstacle_categories"),
            ("إدارة الموقع", "حالات الطقس", "Weather Types", "site_weather_types"),
            ("إدارة الموقع", "التسليمات", "Handovers", "site_handovers"),
            ("الأداء والتدريب", "تقييمات الأداء", "Performance Reviews", "performance_reviews"),
            ("الأداء والتدريب", "أهداف الأداء", "Performance Goals", "performance_goals"),
            ("الأداء والتدريب", "أهداف الأقسام", "Department Goals", "department_goals"),
            ("الأداء والتدريب", "سجل تقدّم الأهداف", "Goal Progress Log", "goal_progress_log"),
            ("الأداء والتدريب", "بنود قوالب التقييم", "Review Template Items", "review_template_items"),
            ("الأداء والتدريب", "الدورات التدريبية", "Training Courses", "training_courses"),
            ("الأداء والتدريب", "تصنيفات التدريب", "Training Categories", "training_categories"),
            ("الأداء والتدريب", "أنواع التدريب", "Training Types", "training_types"),
            ("الأداء والتدريب", "التسجيل في الدورات", "Training Enrollments", "training_enrollments"),
            ("الأداء والتدريب", "حضور التدريب", "Training Attendance", "training_attendance"),
            ("التوظيف", "طلبات التوظيف", "Job Applications", "job_applications"),
            ("التوظيف", "المقابلات", "Interviews", "interviews"),
            ("التوظيف", "تقييمات المقابلات", "Interview Evaluations", "interview_evaluations"),
            ("التوظيف", "درجات المقابلات", "Interview Scores", "interview_scores"),
            ("التوظيف", "عروض العمل", "Job Offers", "job_offers"),
            ("التوظيف", "تكاليف التوظيف", "Recruitment Costs", "recruitment_costs"),
            ("التوظيف", "قوالب رسائل التوظيف", "Recruitment Email Templates", "recruitment_email_templates"),
            ("المبيعات", "مهام الزيارات", "Visit Tasks", "visit_tasks"),
            ("المبيعات", "متابعات الزيارات", "Visit Follow-ups", "visit_followups"),
            ("المبيعات", "تقييمات المندوبين", "Rep Evaluations", "rep_evaluations"),
            ("المبيعات", "قوالب خطوط السير", "Route Templates", "route_templates"),
            // ── المبيعات والتوزيع / Sales & Distribution ──
            ("المبيعات والتوزيع", "المنتجات", "Products", "sd_products"),
            ("المبيعات والتوزيع", "الطلبيات", "Orders", "sd_orders"),
            ("المبيعات والتوزيع", "بنود الطلبيات", "Order Lines", "sd_order_lines"),
            ("المبيعات والتوزيع", "المرتجعات", "Returns", "sd_returns"),
            ("المبيعات والتوزيع", "التحصيلات", "Collections", "sd_collections"),
            ("المبيعات والتوزيع", "الأرصدة الافتتاحية", "Opening Balances", "sd_opening_balances"),
            ("المبيعات والتوزيع", "مديرو المناطق", "Area Managers", "sd_area_managers"),
            ("المبيعات والتوزيع", "إعدادات المبيعات والتوزيع", "Sales & Distribution Settings", "sd_settings"),
            ("النظام", "مجموعات المستخدمين", "User Groups", "user_groups"),
            ("النظام", "أدوار المستخدمين", "User Roles", "user_roles"),
            ("النظام", "شاشات الصلاحيات", "Permission Screens", "permission_screens"),
            ("النظام", "إعدادات الإشعارات", "Notification Settings", "notification_settings"),
            ("النظام", "إعدادات البريد", "Email Settings", "email_settings"),
            ("النظام", "شاشات الجوال", "Mobile Screens", "mobile_screen_settings"),
            ("النظام", "تنبيهات الإدارة", "Executive Alerts", "exec_alerts"),
        };

        /// <summary>
        /// Maps each Arabic category key used in Screens to its English header. BuildScreens falls
        /// back to the Arabic key when a category is missing here, so a category added to Screens
        /// without an entry shows its Arabic name even in English mode.
        /// </summary>
        static readonly Dictionary<string, string> CatEn = new Dictionary<string, string>
        {
            ["الموظفون"] = "Employees", ["الرواتب"] = "Payroll", ["الإجازات"] = "Leaves",
            ["الحضور"] = "Attendance", ["البيانات الأساسية"] = "Master Data",
            ["المستندات والموافقات"] = "Documents & Approvals", ["المشاريع"] = "Projects",
            ["الأداء والتدريب"] = "Performance & Training", ["التوظيف"] = "Recruitment",
            ["المبيعات"] = "Sales", ["النظام"] = "System",
            ["التكاليف والتسعير"] = "Cost & Pricing",
            ["الجدول الزمني"] = "Schedule", ["إدارة الموقع"] = "Site Management",
            ["المبيعات والتوزيع"] = "Sales & Distribution",
            ["أصول تقنية المعلومات"] = "IT Assets & Access",
            ["الأسطول والنقل"] = "Fleet & Logistics",
            ["السكن والكامبات"] = "Camp & Accommodation",
        };

        /// <summary>
        /// Holds the checkbox for each displayed table, keyed by table name. This map is the only
        /// link from the UI back to the tables, because SelectedScreens looks tables up here rather
        /// than reading CheckBox.Tag. Tables the engine did not register have no entry and so can
        /// never be selected.
        /// </summary>
        readonly Dictionary<string, CheckBox> _checks = new Dictionary<string, CheckBox>();
        /// <summary>
        /// Set for the whole length of either job and checked first by both click handlers. A
        /// second press of either button while a job is awaiting is therefore ignored, even though
        /// the push job disables only its own button.
        /// </summary>
        bool _running;

        /// <summary>
        /// InitializeComponent must run before BuildScreens and ApplyLanguage, because both write
        /// to named XAML elements (pnlScreens, txtTitle, the buttons) that exist only once it has
        /// loaded them. FlowDirection is set before the checkboxes are built so the whole tree
        /// inherits the chosen direction.
        /// </summary>
        public ManualSyncPage()
        {
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            InitializeComponent();
            FlowDirection = _language == 0
                ? System.Windows.FlowDirection.RightToLeft
                : System.Windows.FlowDirection.LeftToRight;
            // BuildScreens queries SyncEngine.Instance during construction, so the list reflects
            // the tables registered at the moment this page is created.
            BuildScreens();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Only records the flag; nothing already drawn is repainted.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) { _isDarkMode = isDarkMode; }

        /// <summary>
        /// Fills the fixed texts once, from the constructor. Because _language is readonly, showing
        /// another language needs a new page instance.
        /// </summary>
        void ApplyLanguage()
        {
            txtTitle.Text = _language == 0 ? "تزامن يدوي" : "Manual Sync";
            txtSubtitle.Text = _language == 0
                ? "اختر الشاشة (أو الشاشات) التي تريد رفع بياناتها للسيرفر ليصلها باقي المستخدمين، ثم اضغط تزامن الآن. ستظهر الحالة وأي أخطاء بالتفصيل في السجل بالأسفل."
                : "Select the screen(s) whose data you want to push to the server so other users receive it, then press Sync now. Status and any errors appear in the log below.";
            btnSelectAll.Content = _language == 0 ? "تحديد الكل" : "Select all";
            btnSelectNone.Content = _language == 0 ? "إلغاء الكل" : "Clear all";
            btnSync.Content = _language == 0 ? "🔄 تزامن المحدد الآن" : "🔄 Sync selected now";
            btnRePull.Content = _language == 0 ? "⬇ إعادة سحب كامل" : "⬇ Full re-pull";
        }

        /// <summary>
        /// Rebuilds the checkbox area from scratch. pnlScreens and _checks are cleared together
        /// first, so the map never points at checkboxes that are no longer displayed. Each category
        /// gets a bold header followed by a WrapPanel of 230-wide checkboxes.
        /// </summary>
        void BuildScreens()
        {
            pnlScreens.Children.Clear();
            _checks.Clear();

            // Show ONLY the screens this install's sync engine has registered.
            // If the registered list can't be read, every screen is shown.
            HashSet<string> syncable;
            // Names are compared with OrdinalIgnoreCase, so a registered name that differs from a
            // Screens entry only in letter case still matches. Any exception leaves the set empty.
            try { syncable = new HashSet<string>(Work_Hub.Helpers.SyncEngine.Instance.GetSyncableTableNames(), StringComparer.OrdinalIgnoreCase); }
            catch { syncable = new HashSet<string>(StringComparer.OrdinalIgnoreCase); }

            // An empty set disables the filter and shows every entry, whether it comes from the
            // catch above or from an engine that registers no tables. GroupBy keeps categories in
            // the order their first member appears in Screens, and keeps members in array order.
            // The Employees header therefore comes first and collects every Employees row,
            // including Promotions and Transfers, which sit far down the array. A category's rows
            // need not be adjacent in the array.
            var groups = Screens.Where(s => syncable.Count == 0 || syncable.Contains(s.Table)).GroupBy(s => s.Cat);
            foreach (var g in groups)
            {
                // In English mode the header text comes from CatEn, falling back to the Arabic key
                // when no translation exists.
                var header = new TextBlock
                {
                    Text = _language == 0 ? g.Key : (CatEn.TryGetValue(g.Key, out var en) ? en : g.Key),
                    FontSize = 14, FontWeight = FontWeights.Bold,
                    Foreground = ToBrush("#2563EB"),
                    Margin = new Thickness(2, 12, 2, 6)
                };
                pnlScreens.Children.Add(header);
                var wrap = new WrapPanel();
                foreach (var s in g)
                {
                    // Tag carries the table name on the control itself, but the selection logic
                    // reads _checks rather than Tag.
                    var cb = new CheckBox
                    {
                        Content = _language == 0 ? s.Ar : s.En,
                        Tag = s.Table,
                        Margin = new Thickness(6, 5, 18, 5),
                        FontSize = 13,
                        Width = 230,
                        Foreground = ToBrush("#1E293B"),
                        ToolTip = _language == 0 ? s.En : s.Ar      // tooltip shows the other language
                    };
                    // Uses indexer assignment rather than Add, so a repeated table name replaces
                    // the earlier checkbox in the map instead of throwing. The earlier box stays
                    // on screen but is no longer reachable from _checks.
                    _checks[s.Table] = cb;
                    wrap.Children.Add(cb);
                }
                pnlScreens.Children.Add(wrap);
            }
        }

        /// <summary>
        /// Walks Screens rather than _checks, so the result follows array order, not display order.
        /// A checked Promotions box is processed after every table listed before it in Screens,
        /// even though it is displayed under the first header. IsChecked == true excludes both
        /// false and the null indeterminate state. The list is empty when nothing is checked, and
        /// both click handlers stop on that case.
        /// </summary>
        List<(string Table, string Label)> SelectedScreens()
        {
            return Screens.Where(s => _checks.TryGetValue(s.Table, out var cb) && cb.IsChecked == true)
                          .Select(s => (s.Table, _language == 0 ? s.Ar : s.En))
                          .ToList();
        }

        void BtnHelp_Click(object sender, RoutedEventArgs e) => ScreenHelp.Show(this, null);

        /// <summary>
        /// Affects only the displayed checkboxes, since hidden tables have none.
        /// </summary>
        void BtnSelectAll_Click(object s, RoutedEventArgs e)
        {
            foreach (var cb in _checks.Values) cb.IsChecked = true;
        }

        /// <summary>
        /// Like select-all, this touches only checkboxes that exist in _checks.
        /// </summary>
        void BtnSelectNone_Click(object s, RoutedEventArgs e)
        {
            foreach (var cb in _checks.Values) cb.IsChecked = false;
        }

        /// <summary>
        /// Runs the push job. It flushes the engine's pending queue once, then force-pushes each
        /// selected table in turn, summing the per-table success and failure counts. As an async
        /// void event handler, everything after the guard is wrapped in try/catch so exceptions do
        /// not escape to the dispatcher.
        /// </summary>
        async void BtnSync_Click(object sender, RoutedEventArgs e)
        {
            // Returns silently while either job is running.
            if (_running) return;
            var selected = SelectedScreens();
            // With nothing checked, the engine is never stopped. The status shows the reason in
            // the failure colour and the page stays idle.
            if (selected.Count == 0)
            {
                Status(_language == 0 ? "اختر شاشة واحدة على الأقل." : "Select at least one screen.", false);
                return;
            }

            // _running is set before the first await, so a click that lands during the awaits is
            // rejected. From here on, the finally block is responsible for clearing _running and
            // re-enabling the button.
            _running = true;
            btnSync.IsEnabled = false;
            // The log and the progress bar start empty for each run, so the log only ever shows
            // the latest job.
            txtLog.Clear();
            pb.Value = 0;
            // Running totals across all selected tables, reported in the closing summary.
            int grandOk = 0, grandFail = 0;

            try
            {
                // Pause background sync for a clean, foreground force-push per table.
                try { Work_Hub.Helpers.SyncEngine.Instance.Stop(); } catch { }

                Log(_language == 0 ? "▶ دفع التغييرات المعلّقة..." : "▶ Pushing pending changes...");
                // A failure of the pending-changes push is logged and the per-table loop still
                // runs, so one bad queue entry does not block the forced pushes.
                try { await Work_Hub.Helpers.SyncEngine.Instance.PushNow(); }
                catch (Exception ex) { Log("⚠️ " + ex.Message); }

                // Tables are pushed one after another, each awaited before the next begins. An
                // exception from ForcePushTableAsync jumps to the catch below and skips the
                // remaining tables, and the totals gathered so far are not shown.
                foreach (var (table, label) in selected)
                {
                    Log("");
                    Log($"━━━ {label} ━━━");
                    Status((_language == 0 ? "جارٍ تزامن: " : "Syncing: ") + label, true);
                    // The bar is reset for each table and then driven by that table's progress
                    // callback.
                    pb.Value = 0;

                    // Both callbacks may be raised off the UI thread, so each is routed through
                    // Dispatch before touching txtLog or pb. Math.Max(total, 1) keeps the maximum
                    // positive: a table with no rows gives total 0, so Maximum becomes 1 and Value
                    // 0. With 40 of 120 rows done, Maximum is 120 and Value is 40.
                    var result = await Work_Hub.Helpers.SyncEngine.Instance.ForcePushTableAsync(table,
                        line => Dispatch(() => Log(line)),
                        (done, total) => Dispatch(() => { pb.Maximum = Math.Max(total, 1); pb.Value = done; }));

                    // Item1 counts rows pushed successfully and Item2 counts failed rows. For
                    // example, tables returning (120, 0) and (30, 2) give grandOk 150 and
                    // grandFail 2.
                    grandOk += result.Item1; grandFail += result.Item2;
                }

                // The totals are formatted into the chosen language. The 150/2 example produces
                // "Sync complete: ✅ 150 rows, ❌ 2 errors."
                var summary = _language == 0
                    ? $"اكتمل التزامن: ✅ {grandOk} صف، ❌ {grandFail} خطأ."
                    : $"Sync complete: ✅ {grandOk} rows, ❌ {grandFail} errors.";
                Log(""); Log("═════════════"); Log(summary);
                // The summary appears in the success colour only when no row failed across all
                // tables, so the 150/2 example shows in the failure colour.
                Status(summary, grandFail == 0);
            }
            catch (Exception ex)
            {
                // Reached only by an exception outside the guarded Stop and PushNow calls, such as
                // one from ForcePushTableAsync. The message goes to the log and the status shows
                // the generic error text.
                Log("❌ " + ex.Message);
                Status(_language == 0 ? "حدث خطأ — راجع السجل." : "An error occurred — see log.", false);
            }
            finally
            {
                // Runs on every exit path after the guard, including exceptions, so background
                // sync restarts with the same arguments the re-pull job uses. A failure to restart
                // is swallowed so the button and _running are still reset.
                try { Work_Hub.Helpers.SyncEngine.Instance.Start(30, 5); } catch { }
                btnSync.IsEnabled = true;
                _running = false;
            }
        }

        // Clears the pull watermark for the selected screens and re-pulls
        // from the server, logging each table's pulled row count.
        async void BtnRePull_Click(object sender, RoutedEventArgs e)
        {
            // Same guard as the push job. Because _running is shared, a re-pull cannot start while
            // a push is in progress, and the reverse also holds.
            if (_running) return;
            var selected = SelectedScreens();
            if (selected.Count == 0)
            {
                Status(_language == 0 ? "اختر شاشة واحدة على الأقل." : "Select at least one screen.", false);
                return;
            }

            _running = true;
            btnSync.IsEnabled = false;
            // Unlike the push job, this job disables both buttons.
            btnRePull.IsEnabled = false;
            txtLog.Clear();
            pb.Value = 0;

            try
            {
                // The engine is stopped before any watermark is reset. A failure to stop is
                // ignored and the job continues.
                try { Work_Hub.Helpers.SyncEngine.Instance.Stop(); } catch { }

                Log(_language == 0 ? "▶ تصفير علامة آخر سحب للشاشات المحددة..." : "▶ Resetting pull watermark for selected screens...");
                // Watermarks are reset synchronously for every selected table before any pull
                // starts. An exception on one table skips the pull entirely and lands in the
                // catch, and tables already reset stay reset.
                foreach (var (table, label) in selected)
                {
                    Work_Hub.Helpers.SyncEngine.Instance.ResetPullWatermark(table);
                    Log($"  ✓ {label} ({table})");
                }

                Log("");
                Log(_language == 0 ? "▶ إعادة السحب من السيرفر..." : "▶ Re-pulling from server...");
                Status(_language == 0 ? "جارٍ إعادة السحب..." : "Re-pulling...", true);

                // Defined as a local function so the same delegate can be both added to and
                // removed from OnDataUpdated. It logs the raw table name and count, not the screen
                // label. ForcePullAsync is given no table list, so the logged lines are whatever
                // tables the engine reports through the event.
                void pulled(string table, int count) => Dispatch(() => Log($"  ⬇ {table}: {count}"));

                Work_Hub.Helpers.SyncEngine.Instance.OnDataUpdated += pulled;
                // The unsubscribe sits in an inner finally, so the handler is detached even when
                // the pull throws. The exception still reaches the outer catch afterwards.
                try { await Work_Hub.Helpers.SyncEngine.Instance.ForcePullAsync(); }
                finally { Work_Hub.Helpers.SyncEngine.Instance.OnDataUpdated -= pulled; }

                // The summary is shown in the success colour whenever the pull returns without
                // throwing; no per-table count is checked.
                var summary = _language == 0
                    ? "اكتملت إعادة السحب. راجع القائمة بالأعلى — فإن ظهرت تعديلات الباقين فالأمر سليم."
                    : "Re-pull complete. Check the data above — if other users' changes now appear, it's fixed.";
                Log(""); Log("═════════════"); Log(summary);
                Status(summary, true);
            }
            catch (Exception ex)
            {
                Log("❌ " + ex.Message);
                Status(_language == 0 ? "حدث خطأ — راجع السجل." : "An error occurred — see log.", false);
            }
            finally
            {
                // Restarts the engine and re-enables both buttons on every exit path, as the push
                // job does.
                try { Work_Hub.Helpers.SyncEngine.Instance.Start(30, 5); } catch { }
                btnSync.IsEnabled = true;
                btnRePull.IsEnabled = true;
                _running = false;
            }
        }

        void Dispatch(Action a)
        {
            // Runs the action inline when already on the UI thread. Otherwise it hands the action
            // to Dispatcher.Invoke, which blocks the calling thread until the UI thread has run
            // it, so engine callbacks wait for each log line or progress update to be applied.
            if (Dispatcher.CheckAccess()) a(); else Dispatcher.Invoke(a);
        }

        void Status(string msg, bool ok)
        {
            txtStatus.Text = msg;
            // ok picks the success brush and anything else the failure brush. There is a single
            // status line, so each call replaces the previous message.
            txtStatus.Foreground = ToBrush(ok ? "#16A34A" : "#DC2626");
        }

        void Log(string line)
        {
            // Each call adds exactly one line, so Log("") produces the blank separator lines
            // between tables. ScrollToEnd keeps the newest line visible. This must run on the UI
            // thread, so off-thread callers go through Dispatch.
            txtLog.AppendText(line + Environment.NewLine);
            txtLog.ScrollToEnd();
        }

        /// <summary>
        /// ConvertFromString returns object, hence the cast to Color. Each call creates a new
        /// brush, and a string it cannot parse makes it throw.
        /// </summary>
        static SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
    }
}
