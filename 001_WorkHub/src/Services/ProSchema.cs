/*
 * Keeps the tables, rules and arithmetic of government-relations transactions in one static class.
 * EnsureLocal builds the schema once per process. Create, FinishStep, ReopenStep, AddCost, Hold,
 * Close and Complete change transactions, steps, costs and the log, and most writes end with Push
 * so the sync service republishes the row by its code. Recalc is the settling step run after most
 * changes: it rebuilds the fee total, the delay figures and step lateness from the cost lines and
 * the type's fine rules. Delay is the one fine formula, reused by DelayOf, CostReport and Kpis.
 * Employee-borne cost lines move through ApproveDeduction, RejectDeduction and ReverseDeduction
 * into employee_deductions, and DueRenewals with OpenRenewals, driven by AutoOpenDue, opens
 * renewals under codes that repeat for the same type, employee and expiry.
 */
using System.Data;
using System.Globalization;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services;

/// <summary>
/// Government-relations (PRO) transactions: types with their stage templates, transactions with
/// steps, costs and a log, plus salary deductions for the costs an employee bears. Every row
/// written here is pushed through the sync service.
///
/// Delay fines come from the TYPE: counted from the old expiry (or the due date) past the grace
/// days, per day or per month, up to the cap. When a transaction is completed the fine is frozen
/// on it and booked as a DelayFine cost line.
/// </summary>
public static class ProSchema
{
    /// <summary>
    /// Numbers and dates built into SQL text are formatted with this culture, so 12.5 is written as
    /// 12.5 whatever the user's regional settings are.
    /// </summary>
    public static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// Stored category codes. Label turns them into display text, and the seed types use only these
    /// values.
    /// </summary>
    public static readonly string[] Categories = { "Visa", "QID", "Medical", "Health", "Family", "Labour", "Contract", "Exit", "Company", "Other" };
    /// <summary>
    /// Only the Employee scope is considered by DueRenewals, so Dependent and Company types are
    /// never opened automatically.
    /// </summary>
    public static readonly string[] Scopes = { "Employee", "Dependent", "Company" };
    /// <summary>
    /// The empty entry means the type tracks no document. Every other entry is resolved to employee
    /// columns by DocColumns.
    /// </summary>
    public static readonly string[] DocFields = { "", "QID", "PASSPORT", "HEALTH", "CONTRACT", "LICENSE", "VISA" };
    /// <summary>
    /// A cost line whose bearer is Employee is created by AddCost with ded_status Pending, which
    /// puts it on the deduction lists.
    /// </summary>
    public static readonly string[] Bearers = { "Company", "Employee" };
    /// <summary>
    /// Delay produces a fine only for Day and Month. None, or any other text, yields zero.
    /// </summary>
    public static readonly string[] DelayBases = { "None", "Day", "Month" };
    /// <summary>
    /// DueDate makes the fine count from the transaction's due_date. Any other value, including an
    /// empty one, counts from old_expiry.
    /// </summary>
    public static readonly string[] DelayStarts = { "Expiry", "DueDate" };
    /// <summary>
    /// A step whose responsible is Employee is the only kind NotifyCurrentStep sends a notification
    /// for.
    /// </summary>
    public static readonly string[] Responsibles = { "PRO", "HR", "Employee" };
    /// <summary>
    /// DelayFine lines are kept apart from the other cost lines by FineLines, Recalc and Complete.
    /// FinishStep adds GovFee lines on its own.
    /// </summary>
    public static readonly string[] CostTypes = { "GovFee", "ServiceFee", "Medical", "Typing", "Transport", "DelayFine", "Other" };
    /// <summary>
    /// The first three values are the open states tested by OpenDuplicate, Recalc, DueRenewals and
    /// Kpis. Close and Complete write the closing ones.
    /// </summary>
    public static readonly string[] Statuses = { "Open", "InProgress", "OnHold", "Completed", "Cancelled", "Rejected" };

    /// <summary>
    /// Set only after the schema script runs without an exception. A failed run leaves it false, so
    /// the next EnsureLocal tries again. It is static, so it holds for the whole process.
    /// </summary>
    private static bool _done;

    /// <summary>
    /// A ready-made, lower-case, quoted list pasted inside an SQL IN clause in EmpFlags. There it
    /// is compared with the trimmed, lower-cased emp_status.
    /// </summary>
    private const string ExitStatuses = "'terminated','resigned','resignation','dismissal','endcontract','retirement','mutual','deceased','death','cancelled','canceled','dismissed','retired'";

    /// <summary>
    /// The script can run any number of times. Each CREATE TABLE is guarded by OBJECT_ID, each
    /// index by a sys.indexes lookup, and each added column by COL_LENGTH. The ded_* columns are
    /// added with ALTER, so an existing pro_transaction_costs table without them gets them too.
    /// regional_settings is altered only if that table exists. Rows are soft-deleted through
    /// is_deleted and addressed by their code, not by Id.
    /// </summary>
    public const string Sql = @"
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
IF OBJECT_ID(N'pro_transaction_costs') IS NOT NULL AND COL_LENGTH(N'pro_transaction_costs', N'ded_note') IS NULL ALTER TABLE pro_transaction_costs ADD ded_note NVARCHAR(300) NULL;";

    /// <summary>
    /// Called at the start of most public entry points, so callers never need to create the schema
    /// first.
    /// </summary>
    public static void EnsureLocal()
    {
        // After the first success this is a cheap field check.
        if (_done) return;
        // Errors are swallowed. The tables may then be missing, and later queries fail on their
        // own.
        try { DatabaseHelper.ExecuteNonQuery(Sql); _done = true; } catch { }
    }

    // ---------- formatting ----------

    public static string Dec(decimal d) => d.ToString(Inv);
    /// <summary>
    /// Null becomes an empty string before DatabaseHelper.SafeString is applied. The result is
    /// always placed inside N'...' literals in this class.
    /// </summary>
    public static string S(string v) => DatabaseHelper.SafeString(v ?? "");

    /// <summary>
    /// Both null and DBNull read as an empty string, and other values are trimmed. A missing column
    /// value can therefore be compared to "" directly.
    /// </summary>
    public static string T(object? o) => o is null || o == DBNull.Value ? "" : (o.ToString() ?? "").Trim();
    /// <summary>
    /// Null, DBNull or a value that cannot be converted reads as 0. A bad amount simply adds
    /// nothing to a sum.
    /// </summary>
    public static decimal D(object? o)
    {
        if (o is null || o == DBNull.Value) return 0m;
        try { return Convert.ToDecimal(o, Inv); } catch { return 0m; }
    }
    /// <summary>
    /// Same rule as D, for whole numbers. Null, DBNull or a failed conversion gives 0.
    /// </summary>
    public static int I(object? o)
    {
        if (o is null || o == DBNull.Value) return 0;
        try { return Convert.ToInt32(o, Inv); } catch { return 0; }
    }
    /// <summary>
    /// Null, DBNull or a failed conversion gives null. Strings are parsed with the current culture,
    /// because no provider is passed.
    /// </summary>
    public static DateTime? Dt(object? o)
    {
        if (o is null || o == DBNull.Value) return null;
        try { return Convert.ToDateTime(o); } catch { return null; }
    }
    /// <summary>
    /// Returns either the bare NULL keyword or a quoted year-month-day literal. Callers insert the
    /// result without adding quotes of their own.
    /// </summary>
    public static string DateSql(DateTime? d) => d is null ? "NULL" : $"'{d.Value.ToString("yyyy-MM-dd", Inv)}'";
    /// <summary>
    /// The optional prefix qualifies the column, so NotDel("e.") tests e.is_deleted. A NULL flag
    /// counts as not deleted. Converting to lower-case text lets both a bit 1 and a stored 'true'
    /// count as deleted.
    /// </summary>
    public static string NotDel(string a = "") => "ISNULL(LOWER(CONVERT(VARCHAR(10), " + a + "is_deleted)), '0') NOT IN ('1','true')";
    /// <summary>
    /// Falls back to "U" plus the numeric user code when no user name is set. This value fills
    /// created_by_name, by_user, done_by and ded_by.
    /// </summary>
    private static string Who => !string.IsNullOrWhiteSpace(App.UserName) ? App.UserName : "U" + App.UserCode;

    /// <summary>
    /// The prefix is followed by "D" and the local time down to milliseconds. NewCode("T") gives
    /// "TD" plus 15 digits, and NewCode("PRO-") gives "PRO-D" plus 15 digits.
    /// </summary>
    public static string NewCode(string prefix) => prefix + "D" + DateTime.Now.ToString("yyMMddHHmmssfff", Inv);

    // ---------- sync ----------

    public static void Push(SyncService? sync, string table, string code, bool isNew)
    {
        // With no sync service, or no code, the row is written locally only and nothing is
        // published. This lets every method run offline.
        if (sync is null || string.IsNullOrEmpty(code)) return;
        // The row is located by its code, and only the code is passed as the key value.
        ExcelImportHelper.PushRow(sync, table, "code = N'" + S(code) + "'", isNew, new Dictionary<string, object?> { ["code"] = code }, 0);
    }

    /// <summary>
    /// Column list for the audit fields. Its order must match MetaVals, because the two are pasted
    /// side by side into INSERT statements.
    /// </summary>
    private static string MetaCols => "is_deleted, company_id, created_by, created_date, Iding, pc_nm";
    /// <summary>
    /// Values for MetaCols in the same order: not deleted, the company, the user as creator, the
    /// server time, the user again for Iding, and the machine name cut to the 35 characters pc_nm
    /// can hold.
    /// </summary>
    private static string MetaVals => $"0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Cut(Environment.MachineName, 35))}'";
    /// <summary>
    /// Truncates only when the string is longer than n, so shorter strings pass through unchanged.
    /// </summary>
    private static string Cut(string s, int n) => s.Length <= n ? s : s.Substring(0, n);

    // ---------- labels ----------

    /// <summary>
    /// Shared bilingual display for the category, type and stage codes. Unknown values (a code a
    /// user typed that is not in the list) are shown as they are.
    /// </summary>
    public static string Label(string v, bool ar) => v switch
    {
        "Visa" => ar ? "تأشيرات" : "Visa",
        "QID" => ar ? "البطاقة الشخصية" : "QID",
        "Medical" => ar ? "الفحص الطبي" : "Medical",
        "Health" => ar ? "البطاقة الصحية" : "Health card",
        "Family" => ar ? "المرافقون" : "Family",
        "Labour" => ar ? "وزارة العمل" : "Labour",
        "Contract" => ar ? "عقود العمل" : "Contract",
        "Exit" => ar ? "الإلغاء والمغادرة" : "Cancellation & exit",
        "Company" => ar ? "الشركة" : "Company",
        "Other" => ar ? "أخرى" : "Other",
        "Employee" => ar ? "موظف" : "Employee",
        "Dependent" => ar ? "مرافق" : "Dependent",
        "PASSPORT" => ar ? "جواز السفر" : "Passport",
        "HEALTH" => ar ? "البطاقة الصحية" : "Health card",
        "CONTRACT" => ar ? "عقد العمل" : "Contract",
        "LICENSE" => ar ? "الرخصة المهنية" : "Professional licence",
        "VISA" => ar ? "رقم التأشيرة" : "Visa no.",
        "" => ar ? "— لا شيء —" : "— none —",
        "None" => ar ? "بلا غرامة" : "No fine",
        "Day" => ar ? "باليوم" : "Per day",
        "Month" => ar ? "بالشهر" : "Per month",
        "Expiry" => ar ? "من تاريخ الانتهاء" : "From expiry",
        "DueDate" => ar ? "من تاريخ الاستحقاق" : "From due date",
        "PRO" => ar ? "مندوب العلاقات الحكومية" : "PRO",
        "HR" => ar ? "الموارد البشرية" : "HR",
        "GovFee" => ar ? "رسوم حكومية" : "Government fee",
        "ServiceFee" => ar ? "رسوم خدمة" : "Service fee",
        "Typing" => ar ? "طباعة وتجهيز" : "Typing",
        "Transport" => ar ? "مواصلات" : "Transport",
        "DelayFine" => ar ? "غرامة تأخير" : "Delay fine",
        "Open" => ar ? "مفتوحة" : "Open",
        "InProgress" => ar ? "قيد التنفيذ" : "In progress",
        "OnHold" => ar ? "معلّقة" : "On hold",
        "Completed" => ar ? "مكتملة" : "Completed",
        "Cancelled" => ar ? "ملغاة" : "Cancelled",
        "Rejected" => ar ? "مرفوضة" : "Rejected",
        "Pending" => ar ? "بالانتظار" : "Pending",
        "Done" => ar ? "منجزة" : "Done",
        "Skipped" => ar ? "متخطّاة" : "Skipped",
        _ => v
    };

    /// <summary>
    /// Gives the employees column that holds the document's expiry and the one that holds its
    /// number. An empty string means there is no such column. CONTRACT has an expiry but no number,
    /// and VISA has a number but no expiry. DueRenewals and CurrentExpiry need the expiry column,
    /// while Complete updates whichever columns exist.
    /// </summary>
    public static (string Expiry, string DocNo) DocColumns(string docField) => docField switch
    {
        "QID" => ("national_id_expiry", "national_id"),
        "PASSPORT" => ("passport_expiry", "passport_no"),
        "HEALTH" => ("health_card_expiry", "health_card_no"),
        "CONTRACT" => ("contract_end", ""),
        "LICENSE" => ("prof_license_expiry", "prof_license_no"),
        "VISA" => ("", "visa_no"),
        _ => ("", "")
    };

    // ---------- pure calculations ----------

    /// <summary>
    /// Days (or whole months) the work stayed late past the grace days. Returns zeros while the
    /// expiry is still ahead.
    /// </summary>
    public static (int Days, int Months, decimal Cost) Delay(string basis, decimal rate, int grace, decimal cap, DateTime? start, DateTime end)
    {
        // Without a start date, or with a basis other than Day or Month, there is nothing to
        // price.
        if (start is null || (basis != "Day" && basis != "Month")) return (0, 0, 0);
        // The grace days push the counting start forward. A negative grace is treated as zero.
        var from = start.Value.Date.AddDays(Math.Max(0, grace));
        var to = end.Date;
        // This also covers a transaction still inside its grace days. For example, with 15 grace
        // days and an end 10 days after the start, the result is zero.
        if (to <= from) return (0, 0, 0);
        // Whole days from the end of grace to the end date. With a start on the 1st, 5 grace days
        // and an end on the 20th, the count runs from the 6th and gives 14.
        var days = (to - from).Days;
        // The loop counts how many month steps from the end of grace are needed to reach or pass
        // the end date. From the 10th to the 11th of the next month the steps are 0 and then 1,
        // both earlier, so months becomes 2. From the 10th to the 10th of the next month, months
        // is 1.
        int months = 0;
        while (from.AddMonths(months) < to) months++;   // ceiling: a day late counts as a month
        // The rate multiplies either the days or the months, depending on the basis, and a
        // negative rate counts as zero. Day at 50 for 14 days gives 700, and Month at 200 for 2
        // months gives 400.
        decimal cost = Math.Round((basis == "Day" ? days : months) * Math.Max(0, rate), 2);
        // A cap of zero or less means no cap. With a cap of 500, a 700 fine becomes 500. Only the
        // cost is capped: the days and months returned stay as counted.
        if (cap > 0 && cost > cap) cost = cap;
        return (days, months, cost);
    }

    // ---------- seed data ----------

    private sealed record Seed(string Code, string Cat, string Scope, string Doc, int Auto, int Validity, string Ar, string En,
        (string Ar, string En, int Sla, string Resp)[] Stages);

    /// <summary>
    /// Default types written by SeedDefaults. Each stage list becomes stage codes TYPE-1, TYPE-2
    /// and so on, in order. Auto is the number of days before expiry at which the type is due for
    /// renewal, and 0 means it is never opened automatically. Validity is written to
    /// validity_months. An empty Doc means no tracked document.
    /// </summary>
    private static readonly Seed[] Seeds = {
        new("WORK_VISA", "Visa", "Employee", "QID", 0, 12, "تأشيرة عمل جديدة وإصدار البطاقة", "New work visa & QID",
            new[] { ("موافقة الحصة من وزارة العمل", "Quota approval (MOL)", 10, "PRO"), ("إصدار التأشيرة", "Visa issued", 7, "PRO"),
                    ("وصول الموظف", "Employee arrival", 30, "HR"), ("الفحص الطبي", "Medical examination", 5, "PRO"), ("البصمة", "Biometrics", 5, "PRO"),
                    ("استلام البطاقة الشخصية", "QID received", 10, "PRO") }),
        new("SPONSOR_TRANSFER", "Visa", "Employee", "QID", 0, 12, "نقل الكفالة", "Sponsorship transfer",
            new[] { ("عدم الممانعة", "NOC", 5, "PRO"), ("موافقة وزارة العمل", "Labour approval", 7, "PRO"),
                    ("النقل في وزارة الداخلية", "MOI transfer", 7, "PRO"), ("استلام البطاقة الجديدة", "New QID received", 7, "PRO") }),
        new("QID_RENEW", "QID", "Employee", "QID", 30, 12, "تجديد البطاقة الشخصية", "QID renewal",
            new[] { ("تجهيز المستندات", "Documents collected", 3, "HR"), ("التحقق من البطاقة الصحية", "Health card check", 3, "PRO"),
                    ("سداد الرسوم", "Fees paid", 2, "PRO"), ("التجديد", "Renewal submitted", 3, "PRO"), ("استلام البطاقة الجديدة", "New QID received", 5, "PRO") }),
        new("PASSPORT_RENEW", "Other", "Employee", "PASSPORT", 60, 120, "تجديد جواز السفر", "Passport renewal",
            new[] { ("تقديم الطلب في السفارة", "Applied at embassy", 5, "Employee"), ("استلام الجواز", "Passport received", 30, "Employee"), ("تحديث البيانات", "Data updated", 3, "PRO") }),
        new("HEALTH_CARD", "Health", "Employee", "HEALTH", 30, 12, "إصدار وتجديد البطاقة الصحية", "Health card issue / renewal",
            new[] { ("تقديم الطلب", "Application", 2, "PRO"), ("سداد الرسوم", "Fees paid", 1, "PRO"), ("استلام البطاقة", "Card issued", 5, "PRO") }),
        new("MEDICAL", "Medical", "Employee", "", 0, 0, "الفحص الطبي", "Medical examination",
            new[] { ("حجز الموعد", "Appointment booked", 3, "PRO"), ("إجراء الفحص", "Examination done", 2, "Employee"), ("النتيجة", "Result received", 5, "PRO"), ("شهادة اللياقة", "Fitness certificate", 3, "PRO") }),
        new("FAMILY_VISA", "Family", "Dependent", "", 0, 12, "تأشيرة المرافقين وإصدار بطاقاتهم", "Family visa & QID",
            new[] { ("شهادة الراتب", "Salary certificate", 3, "HR"), ("تقديم الطلب", "Application", 5, "PRO"), ("الموافقة", "Approval", 15, "PRO"), ("إصدار التأشيرة", "Visa issued", 5, "PRO"), ("وصول المرافقين", "Family arrival", 30, "Employee"), ("الفحص الطبي", "Medical examination", 5, "PRO"), ("استلام البطاقات", "QIDs received", 10, "PRO") }),
        new("LABOUR_CONTRACT", "Contract", "Employee", "CONTRACT", 30, 24, "إصدار وتجديد عقد العمل", "Labour contract issue / renewal",
            new[] { ("إعداد العقد", "Contract prepared", 3, "HR"), ("توقيع الموظف", "Signed by employee", 3, "Employee"), ("التوثيق في وزارة العمل", "Attested (MOL)", 7, "PRO") }),
        new("PROF_LICENSE", "Other", "Employee", "LICENSE", 30, 12, "تجديد الرخصة المهنية", "Professional licence renewal",
            new[] { ("تجهيز المستندات", "Documents collected", 5, "HR"), ("التقديم", "Submitted", 5, "PRO"), ("استلام الرخصة", "Licence received", 10, "PRO") }),
        new("VISA_CANCEL", "Exit", "Employee", "", 0, 0, "إلغاء التأشيرة والمغادرة النهائية", "Visa cancellation & final exit",
            new[] { ("إخلاء الطرف", "Clearance", 3, "HR"), ("إلغاء الإقامة", "Residence cancelled", 5, "PRO"), ("المغادرة", "Exit confirmed", 7, "PRO") }),
        new("COMPANY_CR", "Company", "Company", "", 30, 12, "تجديد السجل التجاري", "Commercial registration renewal",
            new[] { ("تجهيز المستندات", "Documents collected", 3, "PRO"), ("سداد الرسوم", "Fees paid", 2, "PRO"), ("استلام السجل", "CR renewed", 5, "PRO") }),
        new("TRADE_LICENSE", "Company", "Company", "", 30, 12, "تجديد الرخصة التجارية", "Trade licence renewal",
            new[] { ("تجهيز المستندات", "Documents collected", 3, "PRO"), ("سداد الرسوم", "Fees paid", 2, "PRO"), ("استلام الرخصة", "Licence renewed", 5, "PRO") }),
        new("EST_CARD", "Company", "Company", "", 30, 12, "تجديد بطاقة المنشأة", "Establishment card renewal",
            new[] { ("تجهيز المستندات", "Documents collected", 3, "PRO"), ("سداد الرسوم", "Fees paid", 2, "PRO"), ("استلام البطاقة", "Card renewed", 5, "PRO") }),
        new("ESTEMARA", "Company", "Company", "", 30, 12, "تجديد استمارة المركبة", "Vehicle registration (Estemara) renewal",
            new[] { ("الفحص الفني", "Technical inspection", 3, "PRO"), ("التأمين", "Insurance", 2, "PRO"), ("التجديد", "Renewed", 2, "PRO") })
    };

    /// <summary>Seeds any missing transaction type. Existing rows are never overwritten.</summary>
    public static int SeedDefaults(SyncService? sync)
    {
        // Makes sure the tables exist before checking for seeds.
        EnsureLocal();
        // added counts the types inserted in this call. order produces sort positions 10, 20, 30
        // and so on.
        int added = 0, order = 0;
        foreach (var s in Seeds)
        {
            // The position is advanced before the existence check, so each seed keeps its own slot
            // even when earlier seeds already exist.
            order += 10;
            // The check ignores is_deleted. A default type that was soft-deleted is therefore not
            // brought back.
            if (DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM pro_transaction_types WHERE code = N'" + S(s.Code) + "'") > 0) continue;
            // Seeds carry no fee and no fine: fee 0 borne by the Company and delay basis None. No
            // seeded type charges anything until it is edited through SaveType.
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO pro_transaction_types
                    (code, aname, ename, category, scope, doc_field, auto_open_days, validity_months, default_fee, fee_bearer,
                     delay_basis, delay_rate, delay_grace_days, delay_cap, delay_start, delay_bearer, sort_order, is_active, {MetaCols})
                    VALUES (N'{S(s.Code)}', N'{S(s.Ar)}', N'{S(s.En)}', N'{s.Cat}', N'{s.Scope}', N'{s.Doc}', {s.Auto}, {s.Validity}, 0, N'Company',
                     N'None', 0, 0, 0, N'Expiry', N'Company', {order}, 1, {MetaVals})");
            // Published as a new row, since it was just inserted.
            Push(sync, "pro_transaction_types", s.Code, true);
            // Stages are numbered from 1 in the order of the seed list.
            int sno = 0;
            foreach (var st in s.Stages)
            {
                sno++;
                // The stage code follows the same TYPE-n pattern that SaveType matches, so later
                // edits update these rows instead of duplicating them.
                string code = s.Code + "-" + sno;
                DatabaseHelper.ExecuteNonQuery($@"INSERT INTO pro_type_stages
                        (code, type_code, stage_no, aname, ename, sla_days, responsible, required_docs, requires_attachment, default_cost, {MetaCols})
                        VALUES (N'{S(code)}', N'{S(s.Code)}', {sno}, N'{S(st.Ar)}', N'{S(st.En)}', {st.Sla}, N'{st.Resp}', N'', 0, 0, {MetaVals})");
                // Published as a new row, right after its insert.
                Push(sync, "pro_type_stages", code, true);
            }
            // Counts types only. Their stages are not included in the returned number.
            added++;
        }
        // Zero when every seed type already existed.
        return added;
    }

    // ---------- read ----------

    public static DataTable Types(bool activeOnly)
    {
        // The tables may not exist yet on first use.
        EnsureLocal();
        // A NULL is_active counts as active.
        string w = activeOnly ? " AND ISNULL(is_active,1) = 1" : "";
        // Types with no sort_order go last (as 9999), and code breaks ties.
        return DatabaseHelper.ExecuteQuery("SELECT * FROM pro_transaction_types WHERE " + NotDel() + w + " ORDER BY ISNULL(sort_order, 9999), code");
    }

    /// <summary>
    /// Soft-deleted stages are left out. The stage_no order is the order in which Create lays out
    /// steps and chains their due dates.
    /// </summary>
    public static DataTable Stages(string typeCode) => DatabaseHelper.ExecuteQuery(
        $"SELECT * FROM pro_type_stages WHERE type_code = N'{S(typeCode)}' AND {NotDel()} ORDER BY stage_no");

    public static DataRow? TypeRow(string typeCode)
    {
        // A soft-deleted type is not found, so Create throws for it and DelayOf returns zero.
        var t = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM pro_transaction_types WHERE code = N'" + S(typeCode) + "' AND " + NotDel());
        // Null when no live type has this code.
        return t.Rows.Count > 0 ? t.Rows[0] : null;
    }

    // ---------- type maintenance ----------

    public sealed class TypeEdit
    {
        /// <summary>
        /// An empty Code tells SaveType to create a new type under a fresh code. Cat, Scope and Doc
        /// take their values from Categories, Scopes and DocFields.
        /// </summary>
        public string Code = "", Ar = "", En = "", Cat = "Other", Scope = "Employee", Doc = "";
        /// <summary>
        /// Auto, Validity, Grace and Sort map to auto_open_days, validity_months, delay_grace_days
        /// and sort_order.
        /// </summary>
        public int Auto, Validity, Grace, Sort;
        public string FeeBearer = "Company";
        /// <summary>
        /// Fee is default_fee, Rate is delay_rate and Cap is delay_cap. A zero cap means no cap in
        /// Delay.
        /// </summary>
        public decimal Fee, Rate, Cap;
        /// <summary>
        /// The defaults give a type with no fine, counted from expiry and borne by the company.
        /// </summary>
        public string DelayBasis = "None", DelayStart = "Expiry", DelayBearer = "Company";
        public string Notes = "";
        /// <summary>
        /// Written to is_active. An inactive type is left out of Types(true), DueRenewals and Kpis'
        /// HasTypes check.
        /// </summary>
        public bool Active = true;
    }
    /// <summary>
    /// One stage as edited in the type editor. SaveType numbers stages by their position in the
    /// list.
    /// </summary>
    public sealed class StageEdit
    {
        public int No;
        public string Ar = "", En = "", Resp = "PRO", Docs = "";
        public int Sla;
        public decimal Cost;
        public bool NeedFile;
    }

    /// <summary>
    /// Writes the type's fields and its stage template, then returns the type's code. For a new
    /// type this is the generated one.
    /// </summary>
    public static string SaveType(SyncService? sync, TypeEdit t, List<StageEdit> stages)
    {
        EnsureLocal();
        // A blank code means a new type.
        bool isNew = string.IsNullOrWhiteSpace(t.Code);
        // A new type gets a "TD"-prefixed timestamp code. An existing code is trimmed so it
        // matches the stored row.
        string code = isNew ? NewCode("T") : t.Code.Trim();
        // One SET clause serves both new and existing types.
        string set = $@"aname = N'{S(t.Ar)}', ename = N'{S(t.En)}', category = N'{S(t.Cat)}', scope = N'{S(t.Scope)}', doc_field = N'{S(t.Doc)}',
                auto_open_days = {t.Auto}, validity_months = {t.Validity}, default_fee = {Dec(t.Fee)}, fee_bearer = N'{S(t.FeeBearer)}',
                delay_basis = N'{S(t.DelayBasis)}', delay_rate = {Dec(t.Rate)}, delay_grace_days = {t.Grace}, delay_cap = {Dec(t.Cap)},
                delay_start = N'{S(t.DelayStart)}', delay_bearer = N'{S(t.DelayBearer)}', sort_order = {t.Sort}, is_active = {(t.Active ? 1 : 0)},
                notes = N'{S(t.Notes)}'";
        // A new type is first inserted with only its code and audit fields. The UPDATE below then
        // fills everything, so both cases share one write.
        if (isNew) DatabaseHelper.ExecuteNonQuery($"INSERT INTO pro_transaction_types (code, {MetaCols}) VALUES (N'{S(code)}', {MetaVals})");
        // modified_by and modified_date are stamped even on a brand-new row.
        DatabaseHelper.ExecuteNonQuery($"UPDATE pro_transaction_types SET {set}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        // isNew tells the sync service whether to publish the row as an insert or an update.
        Push(sync, "pro_transaction_types", code, isNew);

        // Stages are matched by position: existing rows are updated, new ones inserted, and those
        // past the end of the new list are soft-deleted. Open transactions keep their own steps.
        var existing = DatabaseHelper.ExecuteQuery("SELECT code FROM pro_type_stages WHERE type_code = N'" + S(code) + "'")
                       .Rows.Cast<DataRow>().Select(r => T(r["code"])).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Codes still in use after this save. Whatever exists but is not kept gets soft-deleted.
        var keep = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Running position among the non-blank stages.
        int no = 0;
        // Stages with both names blank are dropped before numbering, so they take no position.
        // Three rows with the middle one blank become stages 1 and 2.
        foreach (var st in stages.Where(x => (x.Ar + x.En).Trim().Length > 0))
        {
            no++;
            // The position decides the code. Moving a stage in the list rewrites the row at that
            // position instead of moving the row.
            string sc = code + "-" + no;
            keep.Add(sc);
            // True only when no row, deleted or not, has this code.
            bool fresh = !existing.Contains(sc);
            // Inserts a bare row that the UPDATE below fills.
            if (fresh) DatabaseHelper.ExecuteNonQuery($"INSERT INTO pro_type_stages (code, type_code, {MetaCols}) VALUES (N'{S(sc)}', N'{S(code)}', {MetaVals})");
            // is_deleted = 0 revives a stage previously removed at this position. A negative SLA
            // is stored as 0.
            DatabaseHelper.ExecuteNonQuery($@"UPDATE pro_type_stages SET stage_no = {no}, aname = N'{S(st.Ar)}', ename = N'{S(st.En)}', sla_days = {Math.Max(0, st.Sla)},
                    responsible = N'{S(st.Resp)}', required_docs = N'{S(st.Docs)}', requires_attachment = {(st.NeedFile ? 1 : 0)}, default_cost = {Dec(st.Cost)},
                    is_deleted = 0, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(sc)}'");
            // Published as an insert only for rows created in this save.
            Push(sync, "pro_type_stages", sc, fresh);
        }
        // Stages beyond the new list's length, for example stage 5 when the type now has four
        // stages.
        foreach (var gone in existing.Where(x => !keep.Contains(x)))
        {
            // The NotDel condition leaves rows that are already deleted untouched.
            DatabaseHelper.ExecuteNonQuery($"UPDATE pro_type_stages SET is_deleted = 1, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(gone)}' AND {NotDel()}");
            Push(sync, "pro_type_stages", gone, false);
        }
        // The caller receives the code, which is new for a new type.
        return code;
    }

    /// <summary>
    /// Counts transactions of any status, open or closed, that are not soft-deleted.
    /// </summary>
    public static bool TypeInUse(string code) => DatabaseHelper.ExecuteScalar<int>(
        "SELECT COUNT(*) FROM pro_transactions WHERE type_code = N'" + S(code) + "' AND " + NotDel()) > 0;

    /// <summary>
    /// Soft-deletes the type's live stages and then the type. Transactions that reference the type
    /// keep their own copied steps.
    /// </summary>
    public static void DeleteType(SyncService? sync, string code)
    {
        // Stages returns only non-deleted rows, so already-removed stages are not touched again.
        foreach (DataRow st in Stages(code).Rows)
        {
            string c = T(st["code"]);
            DatabaseHelper.ExecuteNonQuery($"UPDATE pro_type_stages SET is_deleted = 1, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(c)}'");
            Push(sync, "pro_type_stages", c, false);
        }
        // The type row is soft-deleted after its stages.
        DatabaseHelper.ExecuteNonQuery($"UPDATE pro_transaction_types SET is_deleted = 1, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        Push(sync, "pro_transaction_types", code, false);
    }

    // ---------- opening ----------

    /// <summary>
    /// An employee (or family member, or the company) cannot carry two open transactions of the
    /// same type, or the same visa would be opened twice. Returns the existing open code.
    /// </summary>
    public static string OpenDuplicate(string type, string emp, string dep, string subject)
    {
        // The key is chosen by precedence. A dependant code matches that dependant. Otherwise an
        // employee code matches only the employee's own transactions, those with no dependant.
        // Otherwise the subject is used, which is how company-scope transactions are told apart.
        string filter = !string.IsNullOrEmpty(dep) ? "dep_code = N'" + S(dep) + "'"
            : !string.IsNullOrEmpty(emp) ? "emp_code = N'" + S(emp) + "' AND ISNULL(dep_code,'') = ''"
            : "subject = N'" + S(subject) + "'";
        // Only Open, InProgress and OnHold count. With no match, T turns the missing result into
        // an empty string, so callers test Length > 0.
        return T(DatabaseHelper.ExecuteScalar("SELECT TOP 1 code FROM pro_transactions WHERE type_code = N'" + S(type) + "' AND " + filter +
            @" AND status IN ('Open','InProgress','OnHold') AND " + NotDel()));
    }

    /// <summary>The expiry the transaction renews, straight from the employee's card or passport.</summary>
    public static DateTime? CurrentExpiry(string emp, string docField)
    {
        // The document number column is not needed here.
        var (col, _) = DocColumns(docField);
        // A type that tracks no expiry, or a missing employee, gives null.
        if (col.Length == 0 || string.IsNullOrEmpty(emp)) return null;
        // A failed query also gives null instead of an exception.
        try { return Dt(DatabaseHelper.ExecuteScalar($"SELECT TOP 1 {col} FROM employees WHERE emp_code = N'" + S(emp) + "'")); }
        catch { return null; }
    }

    /// <summary>
    /// Inserts the header, lays out one Pending step per live stage of the type, logs the creation,
    /// runs Recalc, and notifies the employee if the first step is theirs. Returns the transaction
    /// code. fixedCode lets OpenRenewals use its repeatable code.
    /// </summary>
    public static string Create(SyncService? sync, string type, string emp, string dep, string subject, string sponsor,
        DateTime? oldExpiry, DateTime? due, string govRef, string priority, string assigned, string notes,
        string source = "Manual", string? fixedCode = null)
    {
        // Creates the schema first if needed.
        EnsureLocal();
        // A missing or soft-deleted type aborts before anything is written.
        var tr = TypeRow(type) ?? throw new InvalidOperationException("type");
        // Read before the insert, because the starting current_stage depends on whether any stages
        // exist.
        var stages = Stages(type);
        // A manual transaction gets a "PRO-D" timestamp code. An automatic one keeps the code it
        // was given.
        string code = string.IsNullOrEmpty(fixedCode) ? NewCode("PRO-") : fixedCode!;
        // Opening date, first step's start and the base of the SLA chain.
        var today = DateTime.Today;
        // Status starts as Open, and current_stage is 1 when the type has stages, otherwise 0.
        // Every money and delay figure starts at 0 until Recalc fills them in.
        DatabaseHelper.ExecuteNonQuery($@"INSERT INTO pro_transactions
                (code, type_code, emp_code, dep_code, subject, sponsor_code, gov_ref_no, status, current_stage, source, priority, assigned_to,
                 opened_date, due_date, old_expiry, fees_total, delay_days, delay_months, delay_cost, delay_frozen, total_cost, notes, created_by_name, {MetaCols})
                VALUES (N'{S(code)}', N'{S(type)}', N'{S(emp)}', N'{S(dep)}', N'{S(subject)}', N'{S(sponsor)}', N'{S(govRef)}', N'Open', {(stages.Rows.Count > 0 ? 1 : 0)},
                 N'{S(source)}', N'{S(priority)}', N'{S(assigned)}', {DateSql(today)}, {DateSql(due)}, {DateSql(oldExpiry)}, 0, 0, 0, 0, 0, 0,
                 N'{S(notes)}', N'{S(Who)}', {MetaVals})");
        // Published before the steps, so the header exists wherever the steps arrive.
        Push(sync, "pro_transactions", code, true);

        // Steps take the type's SLA as a chain off the opening date; the first one starts now.
        var cursor = today;
        // Steps copy the stage names and responsibles at this moment. Later edits to the type do
        // not change existing steps.
        foreach (DataRow st in stages.Rows)
        {
            // The step number is the template's stage_no, not a local counter.
            int no = I(st["stage_no"]);
            // Due dates accumulate. SLAs of 10, 7 and 30 days give due dates 10, 17 and 47 days
            // after opening. A negative SLA adds nothing.
            cursor = cursor.AddDays(Math.Max(0, I(st["sla_days"])));
            // The step code is the transaction code, "-" and the stage number. FinishStep and
            // ReopenStep rebuild it the same way.
            string sc = code + "-" + no;
            // Only stage 1 gets a start date now. FinishStep stamps the next one when the previous
            // step closes.
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO pro_transaction_steps
                    (code, txn_code, stage_no, aname, ename, responsible, status, started_date, due_date, late_days, done_by, remarks, {MetaCols})
                    VALUES (N'{S(sc)}', N'{S(code)}', {no}, N'{S(T(st["aname"]))}', N'{S(T(st["ename"]))}', N'{S(T(st["responsible"]))}', N'Pending',
                     {(no == 1 ? DateSql(today) : "NULL")}, {DateSql(cursor)}, 0, N'', N'', {MetaVals})");
            // Each step is published as a new row.
            Push(sync, "pro_transaction_steps", sc, true);
        }
        // Stage 0 marks a header-level entry. The type's Arabic name is stored as the note.
        Log(sync, code, "Create", "", "Open", 0, T(tr["aname"]));
        // Fills in the delay if the old expiry, or the due date, has already passed the grace
        // days.
        Recalc(sync, code);
        // Any failure in the notification is swallowed inside NotifyCurrentStep.
        NotifyCurrentStep(code);
        return code;
    }

    /// <summary>
    /// Appends one history row and publishes it. Stage 0 is used for actions on the whole
    /// transaction.
    /// </summary>
    public static void Log(SyncService? sync, string txn, string action, string from, string to, int stage, string notes)
    {
        // The log code is the transaction code, "-L" and a millisecond timestamp.
        string code = txn + "-L" + DateTime.Now.ToString("yyMMddHHmmssfff", Inv);
        DatabaseHelper.ExecuteNonQuery($@"INSERT INTO pro_transaction_log (code, txn_code, log_at, action, from_status, to_status, stage_no, by_user, notes, {MetaCols})
                VALUES (N'{S(code)}', N'{S(txn)}', GETDATE(), N'{S(action)}', N'{S(from)}', N'{S(to)}', {stage}, N'{S(Who)}', N'{S(notes)}', {MetaVals})");
        Push(sync, "pro_transaction_log", code, true);
    }

    // ---------- read one transaction ----------

    public static DataRow? Txn(string code)
    {
        // Soft-deleted transactions read as null.
        var t = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM pro_transactions WHERE code = N'" + S(code) + "' AND " + NotDel());
        return t.Rows.Count > 0 ? t.Rows[0] : null;
    }
    /// <summary>
    /// Ordered by stage_no. FinishStep relies on this to pick the first Pending step.
    /// </summary>
    public static DataTable Steps(string txn) => DatabaseHelper.ExecuteQuery(
        $"SELECT * FROM pro_transaction_steps WHERE txn_code = N'{S(txn)}' AND {NotDel()} ORDER BY stage_no");
    /// <summary>
    /// Ordered by creation time, with the code as tie-break.
    /// </summary>
    public static DataTable Costs(string txn) => DatabaseHelper.ExecuteQuery(
        $"SELECT * FROM pro_transaction_costs WHERE txn_code = N'{S(txn)}' AND {NotDel()} ORDER BY created_date, code");
    /// <summary>
    /// Newest entries first.
    /// </summary>
    public static DataTable LogRows(string txn) => DatabaseHelper.ExecuteQuery(
        $"SELECT * FROM pro_transaction_log WHERE txn_code = N'{S(txn)}' AND {NotDel()} ORDER BY log_at DESC");

    /// <summary>The delay as it stands at the close (or today while still running).</summary>
    public static (int Days, int Months, decimal Cost) DelayOf(DataRow txn, DataRow? type)
    {
        // Without a type there are no fine rules, so no fine.
        if (type is null) return (0, 0, 0);
        // Picks the counting start as DelayStarts describes. A missing date makes Delay return
        // zero.
        DateTime? start = T(type["delay_start"]) == "DueDate" ? Dt(txn["due_date"]) : Dt(txn["old_expiry"]);
        // While the transaction is open, the end is today, so the fine keeps growing each day
        // until completion.
        DateTime to = Dt(txn["completed_date"]) ?? DateTime.Today;
        // The type supplies the basis, rate, grace and cap.
        return Delay(T(type["delay_basis"]), D(type["delay_rate"]), I(type["delay_grace_days"]), D(type["delay_cap"]), start, to);
    }

    /// <summary>
    /// Count and sum of the DelayFine cost lines. While the transaction is open, such lines win
    /// over the computed fine; once it is closed, the frozen figures on the header stand.
    /// </summary>
    private static (int N, decimal A) FineLines(string txn)
    {
        // COUNT and SUM are computed in one query. The ISNULL gives 0 when there are no lines.
        var t = DatabaseHelper.ExecuteQuery($"SELECT COUNT(*) AS n, ISNULL(SUM(amount),0) AS a FROM pro_transaction_costs WHERE txn_code = N'{S(txn)}' AND {NotDel()} AND cost_type = 'DelayFine'");
        // An aggregate query returns one row, so the fallback applies only to an empty result
        // table.
        return t.Rows.Count > 0 ? (I(t.Rows[0]["n"]), D(t.Rows[0]["a"])) : (0, 0m);
    }

    /// <summary>
    /// Brings the header's fees_total, delay figures and total_cost, and each step's late_days,
    /// into line with the cost lines and the type's fine rules. It writes and publishes only what
    /// differs, so calling it repeatedly is cheap.
    /// </summary>
    public static void Recalc(SyncService? sync, string txn)
    {
        var t = Txn(txn);
        // Silently does nothing for an unknown or deleted code.
        if (t is null) return;
        // A missing value reads as not frozen.
        bool frozen = DatabaseHelper.ToBool(t["delay_frozen"], false);
        // The three open states. Completed, Cancelled and Rejected are closed.
        bool open = T(t["status"]) == "Open" || T(t["status"]) == "InProgress" || T(t["status"]) == "OnHold";
        var fines = FineLines(txn);
        // An open transaction uses stored figures only when at least one DelayFine line exists. A
        // closed one uses them only when frozen.
        bool useStored = open ? fines.N > 0 : frozen;
        // Start from the header's own figures. They stand unless replaced below.
        int days = I(t["delay_days"]), months = I(t["delay_months"]);
        decimal delayCost = D(t["delay_cost"]);
        // When nothing is stored, the fine is priced live from the type's rules.
        if (!useStored)
        {
            var type = TypeRow(T(t["type_code"]));
            var d = DelayOf(t, type);
            // The live figures replace the header's.
            days = d.Days; months = d.Months; delayCost = d.Cost;
        }
        else if (open) delayCost = fines.A;
        // Every line that is not a fine, including lines with a NULL cost type, counts as a fee.
        decimal lines = D(DatabaseHelper.ExecuteScalar($"SELECT ISNULL(SUM(amount),0) FROM pro_transaction_costs WHERE txn_code = N'{S(txn)}' AND {NotDel()} AND ISNULL(cost_type,'') <> 'DelayFine'"));
        // Hand-priced or booked fine lines. These are part of the total whether or not stored
        // figures are used.
        decimal stored = D(DatabaseHelper.ExecuteScalar($"SELECT ISNULL(SUM(amount),0) FROM pro_transaction_costs WHERE txn_code = N'{S(txn)}' AND {NotDel()} AND cost_type = 'DelayFine'"));
        // With fees of 300 and no fine lines, a live fine of 150 gives 450. With a DelayFine line
        // of 200, the stored path gives 300 + 200 + 0 = 500. The live fine is never added on top
        // of fine lines.
        decimal total = lines + stored + (useStored ? 0 : delayCost);
        // Compares every column this method writes, so an unchanged transaction causes no UPDATE
        // and no sync traffic.
        bool same = frozen == useStored && D(t["fees_total"]) == lines && I(t["delay_days"]) == days && I(t["delay_months"]) == months && D(t["delay_cost"]) == delayCost && D(t["total_cost"]) == total;
        if (!same)
        {
            // delay_frozen receives useStored. An open transaction with fine lines is therefore
            // marked frozen too, and CostReport and Kpis then read its stored figures.
            DatabaseHelper.ExecuteNonQuery($@"UPDATE pro_transactions SET fees_total = {Dec(lines)}, delay_days = {days}, delay_months = {months}, delay_cost = {Dec(delayCost)}, delay_frozen = {(useStored ? 1 : 0)},
                total_cost = {Dec(total)}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(txn)}'");
        }
        // Sync only when the row really changed, so an identical row is not republished.
        if (!same) Push(sync, "pro_transactions", txn, false);

        // Step lateness is refreshed on every call, whether or not the header changed.
        foreach (DataRow st in Steps(txn).Rows)
        {
            var due = Dt(st["due_date"]);
            // A step with no due date is never late.
            if (due is null) continue;
            // An unfinished step is measured against today, so its lateness grows daily.
            var done = Dt(st["done_date"]) ?? DateTime.Today;
            // A skipped step is never late. A step due on the 10th and done on the 14th is 4 days
            // late, and one done early counts 0.
            int late = T(st["status"]) == "Skipped" ? 0 : Math.Max(0, (done.Date - due.Value.Date).Days);
            // Only changed steps are written and published.
            if (late != I(st["late_days"]))
            {
                DatabaseHelper.ExecuteNonQuery($"UPDATE pro_transaction_steps SET late_days = {late}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(T(st["code"]))}'");
                Push(sync, "pro_transaction_steps", T(st["code"]), false);
            }
        }
    }

    /// <summary>
    /// Writes status and current stage in one statement and publishes the header. Callers log the
    /// change themselves.
    /// </summary>
    private static void SetStatus(SyncService? sync, string txn, string status, int stage)
    {
        // The stage is passed in, and 0 means no step is current.
        DatabaseHelper.ExecuteNonQuery($"UPDATE pro_transactions SET status = N'{S(status)}', current_stage = {stage}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(txn)}'");
        Push(sync, "pro_transactions", txn, false);
    }

    // ---------- steps ----------

    public static void FinishStep(SyncService? sync, string txn, int stageNo, bool skip, string remarks, DateTime? doneDate)
    {
        // A missing or deleted transaction aborts before the step is touched.
        var t = Txn(txn) ?? throw new InvalidOperationException("txn");
        // Rebuilds the step code that Create used.
        string sc = txn + "-" + stageNo;
        // With no date given, the step counts as done today. The same date becomes the fee's paid
        // date and the next step's start.
        DateTime done = doneDate ?? DateTime.Today;
        // Marks the step Done or Skipped, stamping the date, the current user and the remarks.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE pro_transaction_steps SET status = N'{(skip ? "Skipped" : "Done")}', done_date = {DateSql(done)}, done_by = N'{S(Who)}',
                remarks = N'{S(remarks)}', modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(sc)}'");
        // The step is published before the fee and status changes that follow.
        Push(sync, "pro_transaction_steps", sc, false);

        // A step that was really worked on adds its stage's default cost as a government fee line,
        // borne by whoever the type names as fee bearer.
        if (!skip)
        {
            // The fee comes from the type's live stage template, so a default cost changed after
            // opening still applies.
            var c = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 default_cost, aname, ename FROM pro_type_stages WHERE type_code = N'{S(T(t["type_code"]))}' AND stage_no = {stageNo} AND {NotDel()}");
            // The fee is added only when the stage has a positive default cost and the transaction
            // has no GovFee line for this stage yet. Finishing a step again after ReopenStep
            // therefore does not charge twice.
            if (c.Rows.Count > 0 && D(c.Rows[0]["default_cost"]) > 0
                && DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM pro_transaction_costs WHERE txn_code = N'{S(txn)}' AND stage_no = {stageNo} AND cost_type = 'GovFee' AND {NotDel()}") == 0)
            {
                // Read for the fee bearer. When the type is gone, the company bears the fee.
                var tr = TypeRow(T(t["type_code"]));
                // The description is the stage name in the current UI language, and the paid date
                // is the done date. logIt is false because this method logs and recalculates at
                // its end.
                AddCost(sync, txn, "GovFee", T(c.Rows[0][App.Language == 0 ? "aname" : "ename"]), D(c.Rows[0]["default_cost"]),
                    done, "", tr != null ? T(tr["fee_bearer"]) : "Company", stageNo, false);
            }
        }

        // The lowest-numbered Pending step, since Steps is ordered by stage_no. This may be an
        // earlier step that was reopened.
        var next = Steps(txn).Rows.Cast<DataRow>().FirstOrDefault(r => T(r["status"]) == "Pending");
        // 0 when no Pending step remains. The transaction then has no current stage, though it
        // stays open until Complete or Close.
        int cur = next != null ? I(next["stage_no"]) : 0;
        // The start date is stamped only once, so a step that already started keeps its original
        // date.
        if (next != null && Dt(next["started_date"]) is null)
        {
            // The next step starts on the previous step's done date, not on today.
            DatabaseHelper.ExecuteNonQuery($"UPDATE pro_transaction_steps SET started_date = {DateSql(done)}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(T(next["code"]))}'");
            Push(sync, "pro_transaction_steps", T(next["code"]), false);
        }
        // The status read before this step was finished.
        string status = T(t["status"]);
        // The first finished step moves Open to InProgress. Other statuses, such as OnHold, are
        // kept.
        string to = status == "Open" ? "InProgress" : status;
        // Also moves current_stage to the next Pending step.
        SetStatus(sync, txn, to, cur);
        // The log records whether the step was skipped or done, the status change and the remarks.
        Log(sync, txn, skip ? "SkipStep" : "DoneStep", status, to, stageNo, remarks);
        // Refreshes fees after a possible GovFee line, and lateness after the new done date.
        Recalc(sync, txn);
        // Tells the employee if the new current step is theirs.
        NotifyCurrentStep(txn);
    }

    /// <summary>
    /// Puts a finished or skipped step back to Pending and makes the lowest Pending stage current
    /// again. The status is unchanged, and any GovFee line already booked stays.
    /// </summary>
    public static void ReopenStep(SyncService? sync, string txn, int stageNo)
    {
        string sc = txn + "-" + stageNo;
        // The done date and done-by are cleared, but the remarks are kept.
        DatabaseHelper.ExecuteNonQuery($"UPDATE pro_transaction_steps SET status = N'Pending', done_date = NULL, done_by = N'', modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(sc)}'");
        Push(sync, "pro_transaction_steps", sc, false);
        // Read only for its status. It may be null if the code is unknown.
        var t = Txn(txn);
        // The lowest Pending stage number. Reopening stage 2 while stage 4 is current makes 2
        // current. An empty list gives 0.
        int cur = Steps(txn).Rows.Cast<DataRow>().Where(r => T(r["status"]) == "Pending").Select(r => I(r["stage_no"])).DefaultIfEmpty(0).Min();
        // The status is rewritten unchanged. T turns a missing transaction into an empty status.
        SetStatus(sync, txn, T(t?["status"]), cur);
        // From and to are the same, because only the step changed.
        Log(sync, txn, "ReopenStep", T(t?["status"]), T(t?["status"]), stageNo, "");
        // With no done date, the reopened step's lateness is measured against today again.
        Recalc(sync, txn);
    }

    // ---------- costs ----------

    public static void AddCost(SyncService? sync, string txn, string type, string desc, decimal amount, DateTime? paid, string receipt, string bearer, int stage, bool logIt = true)
    {
        // The cost code is the transaction code, "-C" and a millisecond timestamp.
        string code = txn + "-C" + DateTime.Now.ToString("yyMMddHHmmssfff", Inv);
        // An employee-borne line enters the deduction workflow as Pending. A company-borne line
        // gets an empty status and never appears in DeductionLines.
        string ded = bearer == "Employee" ? "Pending" : "";
        // deduction_code starts empty. ApproveDeduction fills it.
        DatabaseHelper.ExecuteNonQuery($@"INSERT INTO pro_transaction_costs (code, txn_code, cost_type, description, amount, paid_date, receipt_no, bearer, stage_no, deduction_code, ded_status, {MetaCols})
                VALUES (N'{S(code)}', N'{S(txn)}', N'{S(type)}', N'{S(desc)}', {Dec(amount)}, {DateSql(paid)}, N'{S(receipt)}', N'{S(bearer)}', {stage}, N'', N'{ded}', {MetaVals})");
        // Published as a new row.
        Push(sync, "pro_transaction_costs", code, true);
        // With logIt false, neither the log entry nor Recalc runs. FinishStep and Complete pass
        // false and recalculate afterwards. The log note is the label in the UI language plus the
        // amount with two decimals.
        if (logIt) { Log(sync, txn, "AddCost", "", "", stage, Label(type, App.Language == 0) + ": " + amount.ToString("N2")); Recalc(sync, txn); }
    }

    /// <summary>
    /// Soft-deletes a cost line, logs it and recalculates. A line already turned into an approved
    /// salary deduction cannot be removed.
    /// </summary>
    public static void RemoveCost(SyncService? sync, string txn, string costCode)
    {
        // Only an Approved line is blocked. Pending, Rejected and company lines can be removed.
        if (T(DatabaseHelper.ExecuteScalar("SELECT TOP 1 ded_status FROM pro_transaction_costs WHERE code = N'" + S(costCode) + "'")) == "Approved")
            throw new InvalidOperationException(App.Language == 0 ? "هذا البند اعتُمد خصماً من الراتب. ألغِ اعتماد الخصم أولاً من «خصومات العلاقات الحكومية»." : "This line was approved as a salary deduction. Reverse the deduction first in «PRO Deductions».");
        // A soft delete, so Costs, FineLines and the Recalc sums stop counting the line.
        DatabaseHelper.ExecuteNonQuery($"UPDATE pro_transaction_costs SET is_deleted = 1, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(costCode)}'");
        Push(sync, "pro_transaction_costs", costCode, false);
        // The log note is the removed line's code.
        Log(sync, txn, "RemoveCost", "", "", 0, costCode);
        // Totals drop by the removed amount. Removing the last DelayFine line of an open
        // transaction switches it back to the live fine.
        Recalc(sync, txn);
    }

    // ---------- header actions ----------

    public static void UpdateHeader(SyncService? sync, string txn, string govRef, string assigned, DateTime? due, string notes)
    {
        // The due date is overwritten too. With NULL, a type that counts from DueDate prices no
        // fine.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE pro_transactions SET gov_ref_no = N'{S(govRef)}', assigned_to = N'{S(assigned)}', due_date = {DateSql(due)},
                notes = N'{S(notes)}', modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(txn)}'");
        // Published before the log entry.
        Push(sync, "pro_transactions", txn, false);
        // The government reference is stored as the log note.
        Log(sync, txn, "Edit", "", "", 0, govRef);
        // A changed due date can change the fine for types that count from DueDate.
        Recalc(sync, txn);
    }

    /// <summary>
    /// Puts a transaction on hold, or resumes it, without touching its steps.
    /// </summary>
    public static void Hold(SyncService? sync, string txn, bool hold, string reason)
    {
        // Read for the current status and stage.
        var t = Txn(txn);
        // Nothing happens for an unknown or deleted code.
        if (t is null) return;
        string from = T(t["status"]);
        // Resuming gives InProgress if any step is Done or Skipped, otherwise Open, the state it
        // would have had without the hold.
        string to = hold ? "OnHold" : (Steps(txn).Rows.Cast<DataRow>().Any(r => T(r["status"]) != "Pending") ? "InProgress" : "Open");
        // The current stage is kept as it is.
        SetStatus(sync, txn, to, I(t["current_stage"]));
        // The reason is kept as the log note.
        Log(sync, txn, hold ? "Hold" : "Resume", from, to, 0, reason);
    }

    /// <summary>
    /// Ends a transaction with the given status, for example Cancelled or Rejected. Unlike
    /// Complete, it books no DelayFine line and updates no employee record.
    /// </summary>
    public static void Close(SyncService? sync, string txn, string status, string reason)
    {
        // Read for the status before closing.
        var t = Txn(txn);
        // Does nothing for an unknown or deleted code.
        if (t is null) return;
        string from = T(t["status"]);
        // Recalc runs while the status is still open, so the delay is settled as of today before
        // it is frozen.
        Recalc(sync, txn);
        // Today becomes completed_date, and delay_frozen = 1 makes later Recalc calls keep the
        // stored figures now that the status is closed.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE pro_transactions SET status = N'{S(status)}', completed_date = {DateSql(DateTime.Today)}, delay_frozen = 1, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(txn)}'");
        Push(sync, "pro_transactions", txn, false);
        // The closing status doubles as the log action.
        Log(sync, txn, status, from, status, 0, reason);
    }

    /// <summary>
    /// Completing renews the document being tracked: the new expiry and document number go back
    /// onto the employee's record. The delay is priced by the type from the OLD expiry (or the due
    /// date) and frozen on the transaction.
    /// </summary>
    public static void Complete(SyncService? sync, string txn, DateTime doneDate, DateTime? newExpiry, string newDocNo)
    {
        // A missing or deleted transaction aborts before anything is written.
        var t = Txn(txn) ?? throw new InvalidOperationException("txn");
        // The type supplies fine rules, the fine bearer, the name for the fine line and the
        // tracked document field. It may be null if the type was deleted.
        var tr = TypeRow(T(t["type_code"]));
        // Kept for the log entry written at the end.
        string fromStatus = T(t["status"]);
        // The status and completed_date are written first, so the row read back below ends its
        // delay at the done date.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE pro_transactions SET status = N'Completed', completed_date = {DateSql(doneDate)}, new_expiry = {DateSql(newExpiry)},
                new_doc_no = N'{S(newDocNo)}', current_stage = 0, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(txn)}'");
        // Re-read so DelayOf sees the new completed_date.
        var fresh = Txn(txn)!;
        // Priced from the old expiry, or the due date, up to doneDate.
        var d = DelayOf(fresh, tr);
        var fines = FineLines(txn);
        // A hand-priced DelayFine line wins over the computed fine.
        decimal delayCost = fines.N > 0 ? fines.A : d.Cost;
        // The fine is booked only when no fine line exists, the computed fine is positive and the
        // type is still known.
        if (fines.N == 0 && delayCost > 0 && tr != null)
        {
            // Without a hand-priced fine line, the computed fine is booked as one.
            AddCost(sync, txn, "DelayFine", T(tr[App.Language == 0 ? "aname" : "ename"]), delayCost, doneDate, "",
                T(tr["delay_bearer"]).Length > 0 ? T(tr["delay_bearer"]) : "Company", 0, false);
        }
        // The computed days and months are frozen together with whichever cost was chosen above.
        DatabaseHelper.ExecuteNonQuery($"UPDATE pro_transactions SET delay_days = {d.Days}, delay_months = {d.Months}, delay_cost = {Dec(delayCost)}, delay_frozen = 1 WHERE code = N'{S(txn)}'");
        // Published once after both header writes.
        Push(sync, "pro_transactions", txn, false);

        // Renew the tracked document on the employee's record.
        string emp = T(fresh["emp_code"]);
        // A dependant's transaction is not applied to the employee's own documents.
        string dep = T(fresh["dep_code"]);
        // An empty doc_field, or a missing type, gives no columns.
        var (expCol, docCol) = DocColumns(T(tr?["doc_field"]));
        // Only the employee's own transaction of a type that tracks a document updates the
        // employee record.
        if (emp.Length > 0 && dep.Length == 0 && (expCol.Length > 0 || docCol.Length > 0))
        {
            var sets = new List<string>();
            // The expiry is written only when a new one was given.
            if (expCol.Length > 0 && newExpiry != null) sets.Add(expCol + " = " + DateSql(newExpiry));
            // A blank document number leaves the stored number alone.
            if (docCol.Length > 0 && newDocNo.Trim().Length > 0) sets.Add(docCol + " = N'" + S(newDocNo.Trim()) + "'");
            // With nothing to change, the employee row is neither written nor published.
            if (sets.Count > 0)
            {
                // Only the columns listed in DocColumns are set.
                DatabaseHelper.ExecuteNonQuery($"UPDATE employees SET {string.Join(", ", sets)} WHERE emp_code = N'{S(emp)}'");
                // The employee row is published by emp_code.
                ExcelImportHelper.PushRow(sync, "employees", "emp_code = N'" + S(emp) + "'", false, new Dictionary<string, object?> { ["emp_code"] = emp }, 0);
            }
        }
        // The note shows the new expiry when one was given.
        Log(sync, txn, "Complete", fromStatus, "Completed", 0, newExpiry is null ? "" : "→ " + newExpiry.Value.ToString("yyyy-MM-dd"));
        // The status is now closed and delay_frozen is 1, so the total becomes the fees plus the
        // DelayFine lines, including the one booked above.
        Recalc(sync, txn);
    }

    // ---------- auto renewal ----------

    public static string Fnv(string s)
    {
        // Starts from a fixed 64-bit seed.
        ulong h = 14695981039346656037UL;
        // Each UTF-8 byte is XORed in and the value multiplied by a fixed constant. The ulong
        // multiplication wraps on overflow in the default unchecked context.
        foreach (byte b in System.Text.Encoding.UTF8.GetBytes(s)) { h ^= b; h *= 1099511628211UL; }
        // Always 16 lower-case hex digits, zero-padded.
        return h.ToString("x16");
    }

    /// <summary>
    /// Deterministic code for an automatically opened renewal: the same type, employee and expiry
    /// always produce the same code, so a second run cannot open the transaction twice.
    /// </summary>
    public static string AutoCode(string type, string emp, DateTime expiry) => "PRO-A" + Fnv($"{type}|{emp}|{expiry:yyyyMMdd}");

    /// <summary>
    /// One employee document found within its type's renewal window. DaysLeft is negative when the
    /// document has already expired: 5 days past expiry gives -5.
    /// </summary>
    public sealed class DueRow
    {
        public string Type = "", TypeName = "", Emp = "", EeNo = "", Name = "", Sponsor = "", Doc = "";
        public DateTime Expiry;
        public int DaysLeft;
    }

    /// <summary>Employee renewals that are due (within the type's window), have no open transaction.</summary>
    public static List<DueRow> DueRenewals()
    {
        // The tables may not exist yet.
        EnsureLocal();
        var list = new List<DueRow>();
        // The employee name follows the UI language, with a fallback in the query.
        string nameCol = App.Language == 0 ? "e.full_name_ar" : "e.full_name_en";
        // Only active types are scanned.
        foreach (DataRow ty in Types(true).Rows)
        {
            if (T(ty["scope"]) != "Employee") continue;       // company/family renewals stay manual
            // Days before expiry at which the renewal becomes due.
            int days = I(ty["auto_open_days"]);
            // Zero or less means this type is never due automatically.
            if (days <= 0) continue;
            // Only the expiry column matters here.
            var (col, _) = DocColumns(T(ty["doc_field"]));
            // A type that tracks no expiry, such as VISA, cannot be due.
            if (col.Length == 0) continue;
            // The type's display name follows the UI language.
            string type = T(ty["code"]), name = T(ty[App.Language == 0 ? "aname" : "ename"]);
            // Falls back to the Arabic name when the chosen one is blank.
            if (name.Length == 0) name = T(ty["aname"]);
            // Matches live, active employees not marked Terminated or Resigned whose expiry falls
            // on or before today plus the window. Already expired documents are included. With a
            // window of 30, anything expiring within 30 days qualifies. Employees who already have
            // an open transaction of this type for themselves are excluded.
            var rows = DatabaseHelper.ExecuteQuery($@"
                    SELECT e.emp_code, ISNULL(NULLIF(e.ee_no,''), e.emp_code) AS no, ISNULL(NULLIF({nameCol},''), ISNULL(e.full_name_en, e.full_name_ar)) AS nm,
                           CAST(e.{col} AS DATE) AS exp, ISNULL(CONVERT(NVARCHAR(50), e.sponsor_id),'') AS sp
                      FROM employees e
                     WHERE {NotDel("e.")} AND ISNULL(e.is_active,1) = 1 AND ISNULL(e.emp_status,'') NOT IN ('Terminated','Resigned')
                       AND e.{col} IS NOT NULL AND CAST(e.{col} AS DATE) <= DATEADD(DAY, {days}, CAST(GETDATE() AS DATE))
                       AND NOT EXISTS (SELECT 1 FROM pro_transactions x WHERE x.type_code = N'{S(type)}' AND x.emp_code = e.emp_code
                                         AND ISNULL(x.dep_code,'') = '' AND x.status IN ('Open','InProgress','OnHold') AND {NotDel("x.")})");
            // Each employee found becomes one row.
            foreach (DataRow r in rows.Rows)
            {
                var exp = Dt(r["exp"]);
                // Rows whose expiry cannot be read are skipped.
                if (exp is null) continue;
                // The Doc column carries the tracked document's label, and DaysLeft is counted
                // from today.
                list.Add(new DueRow { Type = type, TypeName = name, Emp = T(r["emp_code"]), EeNo = T(r["no"]), Name = T(r["nm"]),
                    Sponsor = T(r["sp"]), Doc = Label(T(ty["doc_field"]), App.Language == 0), Expiry = exp.Value, DaysLeft = (exp.Value - DateTime.Today).Days });
            }
        }
        // Soonest expiry first, then by name.
        return list.OrderBy(x => x.Expiry).ThenBy(x => x.Name).ToList();
    }

    /// <summary>Opens every due renewal that does not already have an open transaction. Idempotent.</summary>
    public static int OpenRenewals(SyncService? sync, IEnumerable<DueRow> rows)
    {
        // Counts only the transactions actually opened.
        int n = 0;
        foreach (var d in rows)
        {
            // The same type, employee and expiry always give the same code.
            string code = AutoCode(d.Type, d.Emp, d.Expiry);
            // Any existing row with this code blocks a new one, whatever its status or deleted
            // flag. A renewal cancelled for one expiry is not reopened automatically until the
            // expiry changes.
            if (DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM pro_transactions WHERE code = N'" + S(code) + "'") > 0) continue;
            if (OpenDuplicate(d.Type, d.Emp, "", "").Length > 0) continue;   // a differently-coded one for the same renewal
            // The document's expiry serves as both old expiry and due date, so the fine counts
            // from it. The source is Auto, and the repeatable code is passed in.
            Create(sync, d.Type, d.Emp, "", "", d.Sponsor, d.Expiry, d.Expiry, "", "Normal", "",
                App.Language == 0 ? "فُتحت من قائمة التجديدات المستحقة" : "Opened from the due renewals list", "Auto", code);
            // Counted after Create returns. An exception from Create stops the loop.
            n++;
        }
        // Zero when every row was skipped.
        return n;
    }

    /// <summary>
    /// Reads the termination type or employee status without regard to case or surrounding spaces.
    /// Anything unlisted, for example "terminated", shows as End of service.
    /// </summary>
    private static string ExitLabel(string v, bool ar) => v.Trim().ToLowerInvariant() switch
    {
        "resignation" or "resigned" => ar ? "استقالة" : "Resignation",
        "dismissal" or "dismissed" => ar ? "فصل" : "Dismissal",
        "endcontract" => ar ? "انتهاء عقد" : "End of contract",
        "retirement" or "retired" => ar ? "تقاعد" : "Retirement",
        "mutual" => ar ? "اتفاق متبادل" : "Mutual agreement",
        "deceased" or "death" => ar ? "وفاة" : "Deceased",
        "cancelled" or "canceled" => ar ? "ملغى" : "Cancelled",
        _ => ar ? "إنهاء خدمة" : "End of service"
    };

    /// <summary>What it says on the card of an employee who has left or is on leave: «استقالة (2026-05-20)».</summary>
    public sealed class EmpFlag
    {
        /// <summary>
        /// True for people who have left. Leave flags leave it false.
        /// </summary>
        public bool Exit;
        /// <summary>
        /// Display text, for example the exit reason with its date, or the leave period.
        /// </summary>
        public string Text = "";
    }

    /// <summary>
    /// One pass over the terminations, employees and leave tables: who has left (with the reason
    /// and date), who is on an approved leave now, and whose approved leave starts later.
    /// Employee keys are emp_code.
    /// </summary>
    public static Dictionary<string, EmpFlag> EmpFlags()
    {
        // Language 0 selects Arabic text.
        var ar = App.Language == 0;
        // Keys match emp_code regardless of case.
        var map = new Dictionary<string, EmpFlag>(StringComparer.OrdinalIgnoreCase);

        // Who has LEFT (not who is away): the reason and the date recorded against them. The last
        // termination row wins when there is more than one.
        var leftDate = new Dictionary<string, (string Reason, DateTime? When)>(StringComparer.OrdinalIgnoreCase);
        // Rows are read newest date first and only the first row per employee is kept. SQL Server
        // puts NULL dates last in descending order, so a dated row beats an undated one.
        foreach (DataRow r in DatabaseHelper.ExecuteQuery("SELECT emp_id, termination_type, last_working_day, termination_date FROM terminations ORDER BY termination_date DESC").Rows)
        {
            // The terminations table's emp_id is used as the key and later looked up by emp_code.
            string id = T(r["emp_id"]);
            if (id.Length > 0 && !leftDate.ContainsKey(id))
                leftDate[id] = (T(r["termination_type"]), Dt(r["last_working_day"]) ?? Dt(r["termination_date"]));
        }
        // Only employees who are inactive or whose status is one of the exit words. A NULL
        // is_active counts as active.
        foreach (DataRow r in DatabaseHelper.ExecuteQuery(
            $@"SELECT e.emp_code, e.emp_status, e.termination_date FROM employees e
                WHERE {NotDel("e.")} AND (ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_active)), '1') IN ('0','false')
                   OR LOWER(LTRIM(RTRIM(ISNULL(e.emp_status,'')))) IN ({ExitStatuses}))").Rows)
        {
            string emp = T(r["emp_code"]);
            // Rows without an employee code are skipped.
            if (emp.Length == 0) continue;
            // Without a termination row, the reason and date come from the employee record itself.
            var info = leftDate.TryGetValue(emp, out var li) ? li : (Reason: T(r["emp_status"]), When: Dt(r["termination_date"]));
            // If the termination row has no dates, the employee's termination_date is tried.
            DateTime? left = info.When ?? Dt(r["termination_date"]);
            // An empty reason falls back to the employee status. A termination type of "Resigned"
            // gives Resignation, or its Arabic word.
            string why = ExitLabel(info.Reason.Length > 0 ? info.Reason : T(r["emp_status"]), ar);
            // The date is added in parentheses only when one is known.
            map[emp] = new EmpFlag { Exit = true, Text = left != null ? $"{why} ({left.Value:yyyy-MM-dd})" : why };
        }

        // Leave is classed as current or upcoming against this date.
        var today = DateTime.Today;
        // Per employee, the leave that has started, kept with its end date.
        var current = new Dictionary<string, (DateTime From, DateTime? To)>(StringComparer.OrdinalIgnoreCase);
        // Per employee, the leave that has not started yet.
        var next = new Dictionary<string, (DateTime From, DateTime? To)>(StringComparer.OrdinalIgnoreCase);
        // An approved leave counts until an actual return date is recorded, whatever its end_date
        // says.
        foreach (DataRow r in DatabaseHelper.ExecuteQuery(
            "SELECT emp_id, start_date, end_date FROM leave_requests WHERE status = N'Approved' AND actual_return_date IS NULL AND start_date IS NOT NULL").Rows)
        {
            // Also keyed by emp_id matched against emp_code.
            string emp = T(r["emp_id"]);
            var from = Dt(r["start_date"]);
            // People already flagged as having left are skipped, so an exit outranks any leave.
            if (emp.Length == 0 || from is null || map.ContainsKey(emp)) continue;
            // May be null. The text then shows no end.
            var to = Dt(r["end_date"]);
            // Only the start date's day is compared with today.
            var f = from.Value.Date;
            // A leave starting today or earlier is current. If several are, the latest start is
            // kept.
            if (f <= today)
            {
                if (!current.TryGetValue(emp, out var c) || f > c.From) current[emp] = (f, to);
            }
            else if (!next.TryGetValue(emp, out var n) || f < n.From) next[emp] = (f, to);
        }
        // Current leave: "On leave", plus "until" and the end date when known.
        foreach (var kv in current)
            map[kv.Key] = new EmpFlag { Text = (ar ? "في إجازة" : "On leave") + (kv.Value.To is null ? "" : (ar ? " حتى " : " until ") + kv.Value.To.Value.ToString("yyyy-MM-dd")) };
        // An upcoming leave is shown only for people not already on leave.
        foreach (var kv in next.Where(x => !current.ContainsKey(x.Key)))
            map[kv.Key] = new EmpFlag { Text = (ar ? "إجازة معتمدة من " : "Approved leave from ") + kv.Value.From.ToString("yyyy-MM-dd") + (kv.Value.To is null ? "" : (ar ? " إلى " : " to ") + kv.Value.To.Value.ToString("yyyy-MM-dd")) };
        // People with no exit and no approved leave are absent from the map.
        return map;
    }

    // ---------- salary deductions ----------

    /// <summary>
    /// One row per employee-borne cost line, with the employee's name. A status (Pending, Approved
    /// or Rejected) filters on ded_status; an empty status shows every line that has one.
    /// </summary>
    public static DataTable DeductionLines(string status)
    {
        // The added ded_* columns may not exist yet.
        EnsureLocal();
        // Employee and type names follow the UI language, with fallbacks in the query.
        string nm = App.Language == 0 ? "e.full_name_ar" : "e.full_name_en";
        string tn = App.Language == 0 ? "ty.aname" : "ty.ename";
        // A given status is matched exactly. An empty one shows every line that has any deduction
        // status.
        string filter = status.Length > 0 ? " AND ISNULL(c.ded_status,'') = N'" + S(status) + "'" : " AND ISNULL(c.ded_status,'') <> ''";
        // Only employee-borne lines on live transactions that belong to an employee are listed.
        // Pending lines come first, each group in creation order.
        return DatabaseHelper.ExecuteQuery($@"
                SELECT c.code, c.txn_code, c.cost_type, c.description, c.amount, c.paid_date, c.ded_status, c.ded_month, c.ded_by, c.ded_date, c.ded_note, c.deduction_code,
                       t.emp_code, ISNULL(NULLIF(e.ee_no,''), t.emp_code) AS ee_no, ISNULL(NULLIF({nm},''), ISNULL(e.full_name_en, e.full_name_ar)) AS emp_name,
                       ISNULL(NULLIF({tn},''), ty.aname) AS type_name
                  FROM pro_transaction_costs c
                  JOIN pro_transactions t ON t.code = c.txn_code
                  LEFT JOIN employees e ON e.emp_code = t.emp_code
                  LEFT JOIN pro_transaction_types ty ON ty.code = t.type_code
                 WHERE {NotDel("c.")} AND {NotDel("t.")} AND c.bearer = N'Employee' AND ISNULL(t.emp_code,'') <> ''{filter}
                 ORDER BY CASE WHEN c.ded_status = 'Pending' THEN 0 ELSE 1 END, c.created_date");
    }

    /// <summary>
    /// Reads a live cost line together with its transaction's employee. A deleted line gives null,
    /// so the deduction methods throw.
    /// </summary>
    private static DataRow? CostRow(string code)
    {
        // The inner join means a line whose transaction row is gone is not found.
        var t = DatabaseHelper.ExecuteQuery("SELECT TOP 1 c.*, t.emp_code FROM pro_transaction_costs c JOIN pro_transactions t ON t.code = c.txn_code " +
            "WHERE c.code = N'" + S(code) + "' AND " + NotDel("c."));
        return t.Rows.Count > 0 ? t.Rows[0] : null;
    }

    /// <summary>
    /// Has the month's salary already been worked out and would the new deduction miss it?
    /// </summary>
    public static bool PayslipExists(string emp, DateTime month)
    {
        // Any error, for example missing payroll tables, reads as no payslip. ReverseDeduction
        // then proceeds.
        try
        {
            // Pay period codes and ids are compared as text, so numeric and string keys still
            // match. Only non-deleted payslips count.
            return DatabaseHelper.ExecuteScalar<int>(
                "SELECT COUNT(*) FROM payslips p " +
                "JOIN pay_periods pp ON CONVERT(NVARCHAR(30), pp.code) = CONVERT(NVARCHAR(30), p.pay_period_id) " +
                $"WHERE p.emp_id = N'{S(emp)}' AND ISNULL(p.is_deleted,0) = 0 AND pp.pay_year = {month.Year} AND pp.pay_month = {month.Month}") > 0;
        }
        catch { return false; }
    }

    /// <summary>
    /// Writes one employee_deductions row for the chosen month, stamps the cost line, syncs both,
    /// and returns the new deduction code.
    /// </summary>
    public static string ApproveDeduction(SyncService? sync, string costCode, int dedTypeId, DateTime month, string note)
    {
        // An unknown or deleted cost line aborts.
        var c = CostRow(costCode) ?? throw new InvalidOperationException("cost");
        // Only Pending lines can be approved, so approving twice is refused.
        if (T(c["ded_status"]) != "Pending") throw new InvalidOperationException(App.Language == 0 ? "البند ليس بانتظار الاعتماد." : "The line is not pending approval.");
        // Any day of the chosen month maps to that month.
        var first = new DateTime(month.Year, month.Month, 1);
        // The month's last day. For a February in a leap year this is the 29th.
        var last = first.AddMonths(1).AddDays(-1);
        // The deduction is charged to the transaction's employee.
        string emp = T(c["emp_code"]);
        string txn = T(c["txn_code"]);

        // The next code is the highest code that converts to an integer, plus one. Non-numeric
        // codes are ignored, and an empty table gives 1.
        int newCode = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(TRY_CAST(code AS INT)), 0) + 1 FROM employee_deductions");
        string code = newCode.ToString(Inv);
        // The reason names the transaction and the cost description.
        string reason = "PRO " + txn + " — " + T(c["description"]);
        // Cut to 200 characters.
        if (reason.Length > 200) reason = reason.Substring(0, 200);
        // A one-off fixed-amount deduction: percentage 0, not recurring, active, and effective
        // only within the chosen month.
        DatabaseHelper.ExecuteNonQuery($@"INSERT INTO employee_deductions
                (code, emp_id, deduction_type_id, amount, percentage, effective_from, effective_to, is_recurring, is_active, notes, company_id, created_by, created_date, Iding, pc_nm)
                VALUES (N'{code}', N'{S(emp)}', {dedTypeId}, {Dec(D(c["amount"]))}, 0, {DateSql(first)}, {DateSql(last)}, 0, 1, N'{S(reason)}',
                 {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Cut(Environment.MachineName, 35))}')");
        // The new deduction row is published by its code.
        ExcelImportHelper.PushRow(sync, "employee_deductions", "code = N'" + code + "'", true, new Dictionary<string, object?> { ["code"] = code });

        // The cost line records the deduction's code and month, who approved it and when, and the
        // approval note.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE pro_transaction_costs SET ded_status = N'Approved', deduction_code = N'{code}', ded_month = {DateSql(first)},
                ded_by = N'{S(Who)}', ded_date = {DateSql(DateTime.Today)}, ded_note = N'{S(note)}', modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(costCode)}'");
        // The cost line is published after the deduction row it points to.
        Push(sync, "pro_transaction_costs", costCode, false);
        // The log note shows the amount and the payroll month.
        Log(sync, txn, "DedApprove", "", "", 0, D(c["amount"]).ToString("N2") + " → " + first.ToString("yyyy-MM"));
        // The caller receives the new deduction code.
        return code;
    }

    /// <summary>
    /// Refuses a Pending deduction, moves the cost to the company and records who decided and why.
    /// </summary>
    public static void RejectDeduction(SyncService? sync, string costCode, string note)
    {
        // An unknown or deleted cost line aborts.
        var c = CostRow(costCode) ?? throw new InvalidOperationException("cost");
        // Only Pending lines can be rejected.
        if (T(c["ded_status"]) != "Pending") throw new InvalidOperationException(App.Language == 0 ? "البند ليس بانتظار الاعتماد." : "The line is not pending approval.");
        // The bearer becomes Company, so the line stops counting as employee-borne in
        // DeductionLines and CostReport.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE pro_transaction_costs SET ded_status = N'Rejected', bearer = N'Company', ded_by = N'{S(Who)}', ded_date = {DateSql(DateTime.Today)},
                ded_note = N'{S(note)}', modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(costCode)}'");
        // Published after the status change.
        Push(sync, "pro_transaction_costs", costCode, false);
        // The rejection note is logged against the transaction.
        Log(sync, T(c["txn_code"]), "DedReject", "", "", 0, note);
    }

    /// <summary>
    /// Reverses an approval. Allowed only if the salary of the deducted month has not been issued:
    /// once the payslip exists, the correction belongs on a later payroll, and silently editing an
    /// employee_deductions row would make the issued slip disagree with the register.
    /// </summary>
    public static void ReverseDeduction(SyncService? sync, string costCode)
    {
        // An unknown or deleted cost line aborts.
        var c = CostRow(costCode) ?? throw new InvalidOperationException("cost");
        // Only Approved lines can be reversed.
        if (T(c["ded_status"]) != "Approved") throw new InvalidOperationException(App.Language == 0 ? "البند غير معتمد." : "The line is not approved.");
        // A line with no stored month skips the payslip check.
        var month = Dt(c["ded_month"]);
        // An existing payslip for that employee and month blocks the reversal.
        if (month != null && PayslipExists(T(c["emp_code"]), month.Value))
            throw new InvalidOperationException(App.Language == 0
                ? "صدر راتب الموظف لشهر " + month.Value.ToString("yyyy-MM") + " والخصم داخل فيه. عالج الفرق في مسير لاحق."
                : "The employee's " + month.Value.ToString("yyyy-MM") + " salary was already issued with this deduction. Settle it in a later payroll.");

        // The deduction row written on approval.
        string ded = T(c["deduction_code"]);
        // A missing deduction code skips straight to resetting the cost line.
        if (ded.Length > 0)
        {
            // The deduction row is both deactivated and soft-deleted.
            DatabaseHelper.ExecuteNonQuery("UPDATE employee_deductions SET is_active = 0, is_deleted = 1 WHERE code = N'" + S(ded) + "'");
            // The changed deduction row is published.
            ExcelImportHelper.PushRow(sync, "employee_deductions", "code = N'" + S(ded) + "'", false, new Dictionary<string, object?> { ["code"] = ded });
        }
        // The line returns to Pending with no deduction code or month. ded_by and ded_date now
        // record the reversal, and the approval note is kept.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE pro_transaction_costs SET ded_status = N'Pending', deduction_code = N'', ded_month = NULL, ded_by = N'{S(Who)}', ded_date = {DateSql(DateTime.Today)},
                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(costCode)}'");
        // The cost line is published after the reset.
        Push(sync, "pro_transaction_costs", costCode, false);
        // The log note is the cancelled deduction's code.
        Log(sync, T(c["txn_code"]), "DedReverse", "", "", 0, ded);
    }

    // ---------- reports ----------

    /// <summary>
    /// Costs and fines per type, sponsor, month or status for the transactions opened in the range,
    /// split into what employees bear and what the company bears.
    /// </summary>
    public static DataTable CostReport(DateTime from, DateTime to, string groupBy)
    {
        // The tables may not exist yet.
        EnsureLocal();
        // Language 0 selects Arabic headings and names.
        bool ar = App.Language == 0;
        // The type name follows the UI language.
        string tname = ar ? "ty.aname" : "ty.ename";
        // The sponsor name follows the UI language.
        string sname = ar ? "sp.aname" : "sp.ename";
        // Includes transactions opened within the range, both ends inclusive. The sponsor comes
        // from the transaction, or else from the employee. emp_amt adds up employee-borne lines
        // not rejected.
        var rows = DatabaseHelper.ExecuteQuery($@"
                SELECT t.code, t.type_code, t.status, t.opened_date, t.due_date, t.old_expiry, t.completed_date, t.fees_total, t.delay_cost, t.delay_frozen, t.total_cost,
                       ISNULL(NULLIF({tname},''), ty.aname) AS type_name, ty.delay_basis, ty.delay_rate, ty.delay_grace_days, ty.delay_cap, ty.delay_start,
                       ISNULL(NULLIF({sname},''), sp.aname) AS sponsor_name,
                       (SELECT ISNULL(SUM(c.amount),0) FROM pro_transaction_costs c WHERE c.txn_code = t.code AND {NotDel("c.")} AND c.bearer = 'Employee' AND ISNULL(c.ded_status,'') <> 'Rejected') AS emp_amt
                  FROM pro_transactions t
                  LEFT JOIN pro_transaction_types ty ON ty.code = t.type_code
                  LEFT JOIN employees e ON e.emp_code = t.emp_code
                  LEFT JOIN sponsors sp ON CONVERT(NVARCHAR(50), sp.code) = CONVERT(NVARCHAR(50), ISNULL(NULLIF(t.sponsor_code,''), e.sponsor_id))
                 WHERE {NotDel("t.")} AND CAST(t.opened_date AS DATE) BETWEEN {DateSql(from)} AND {DateSql(to)}");

        var agg = new Dictionary<string, (int N, decimal Fees, decimal Fines, decimal Total, decimal EmpAmt)>();
        foreach (DataRow r in rows.Rows)
        {
            // Closed transactions are frozen, and so are open ones whose fine comes from DelayFine
            // lines.
            bool frozen = DatabaseHelper.ToBool(r["delay_frozen"], false);
            // The stored fine, used as it is when frozen.
            decimal delayCost = D(r["delay_cost"]);
            // Otherwise the fine is re-priced as of today, the same way DelayOf does.
            if (!frozen)
            {
                // The fine runs up to today.
                var basis = DateTime.Today;
                delayCost = Delay(T(r["delay_basis"]), D(r["delay_rate"]), I(r["delay_grace_days"]), D(r["delay_cap"]),
                                  T(r["delay_start"]) == "DueDate" ? Dt(r["due_date"]) : Dt(r["old_expiry"]), basis).Cost;
            }
            // fees_total is as last settled by Recalc.
            decimal fees = D(r["fees_total"]);
            // For live fines, the stale delay_cost is swapped for today's. A stored total of 450
            // with 150 of fine becomes 500 when today's fine is 200.
            decimal total = frozen ? D(r["total_cost"]) : (D(r["total_cost"]) - D(r["delay_cost"]) + delayCost);
            // The grouping key. Any value other than sponsor, month or status groups by type name.
            string key = groupBy switch
            {
                "sponsor" => T(r["sponsor_name"]).Length > 0 ? T(r["sponsor_name"]) : (ar ? "— بلا كفيل —" : "— no sponsor —"),
                "month" => Dt(r["opened_date"])?.ToString("yyyy-MM") ?? "",
                "status" => Label(T(r["status"]), ar),
                _ => T(r["type_name"])
            };
            // A missing key leaves a zeroed tuple, so the first row of a group starts from
            // nothing.
            agg.TryGetValue(key, out var prev);
            // Fines are everything beyond the fees: the DelayFine lines plus any live fine.
            agg[key] = (prev.N + 1, prev.Fees + fees, prev.Fines + (total - fees), prev.Total + total, prev.EmpAmt + D(r["emp_amt"]));
        }

        var t = new DataTable();
        // The first column's heading follows the grouping and language.
        t.Columns.Add(groupBy == "sponsor" ? (ar ? "الكفيل" : "Sponsor") : groupBy == "month" ? (ar ? "الشهر" : "Month") : groupBy == "status" ? (ar ? "الحالة" : "Status") : (ar ? "النوع" : "Type"));
        t.Columns.Add(ar ? "عدد المعاملات" : "Transactions", typeof(int));
        t.Columns.Add(ar ? "الرسوم والمصاريف" : "Fees and expenses", typeof(decimal));
        t.Columns.Add(ar ? "الغرامات" : "Fines", typeof(decimal));
        t.Columns.Add(ar ? "الإجمالي" : "Total", typeof(decimal));
        t.Columns.Add(ar ? "على الموظفين" : "Borne by employees", typeof(decimal));
        t.Columns.Add(ar ? "على الشركة" : "Borne by company", typeof(decimal));
        // Groups are sorted by key. The company share is the total minus what employees bear.
        foreach (var kv in agg.OrderBy(x => x.Key)) t.Rows.Add(kv.Key, kv.Value.N, kv.Value.Fees, kv.Value.Fines, kv.Value.Total, kv.Value.EmpAmt, kv.Value.Total - kv.Value.EmpAmt);
        // A TOTAL row is appended only when there is at least one group.
        if (agg.Count > 0) t.Rows.Add(ar ? "الإجمالي" : "TOTAL", agg.Values.Sum(x => x.N), agg.Values.Sum(x => x.Fees), agg.Values.Sum(x => x.Fines), agg.Values.Sum(x => x.Total), agg.Values.Sum(x => x.EmpAmt), agg.Values.Sum(x => x.Total - x.EmpAmt));
        // An empty range gives a table with columns and no rows.
        return t;
    }

    // ---------- tasks, notifications and the automatic run ----------

    /// <summary>
    /// Notifies the employee when the step now being worked on is theirs. Called when a transaction
    /// opens and after every step closes. Wrapped whole: not being able to notify must never undo
    /// a transaction.
    /// </summary>
    public static void NotifyCurrentStep(string txn)
    {
        // Any error inside is swallowed.
        try
        {
            // Reads the stored current_stage.
            var t = Txn(txn);
            // Nothing to notify for an unknown or deleted code.
            if (t is null) return;
            string emp = T(t["emp_code"]);
            int cur = I(t["current_stage"]);
            // Transactions with no employee, such as company ones, and those with no current stage
            // send nothing.
            if (emp.Length == 0 || cur <= 0) return;
            // The step matching the current stage number.
            var step = Steps(txn).Rows.Cast<DataRow>().FirstOrDefault(r => I(r["stage_no"]) == cur);
            // Only a Pending step whose responsible is Employee triggers a notice.
            if (step is null || T(step["responsible"]) != "Employee" || T(step["status"]) != "Pending") return;
            var tr = TypeRow(T(t["type_code"]));
            // The message always uses the Arabic type and stage names, whatever the UI language.
            string typeName = tr != null ? T(tr["aname"]) : "";
            string stageName = T(step["aname"]);
            // The due date is shown only when set.
            string due = Dt(step["due_date"])?.ToString("yyyy-MM-dd") ?? "";
            // The notice names the step, the transaction code and, when known, the deadline.
            WorkflowEngine.InsertNotification(emp, "مطلوب منك: " + stageName,
                $"معاملة {typeName} ({txn}) — المرحلة الحالية «{stageName}» من مسؤوليتك" + (due.Length > 0 ? "، والمهلة حتى " + due + "." : ".") + " يُرجى مراجعة قسم العلاقات الحكومية.",
                "PRO", txn);
        }
        catch { }
    }

    /// <summary>
    /// Defaults to off: a transaction opened in the company's name costs money and creates duties,
    /// so it must not start itself until the setting is turned on. The column sits on
    /// regional_settings, which EnsureLocal adds; 1 or 'true' means on, and any failure reads as off.
    /// </summary>
    public static bool AutoOpenEnabled()
    {
        // The pro_auto_open column may not exist yet.
        EnsureLocal();
        // The newest settings row, by Id, decides. A NULL value reads as off.
        try { return DatabaseHelper.ExecuteScalar<int>("SELECT TOP 1 CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), pro_auto_open)), '0') IN ('1','true') THEN 1 ELSE 0 END FROM regional_settings ORDER BY Id DESC") == 1; }
        catch { return false; }
    }

    /// <summary>
    /// Opens the due renewals — at most once per company per day — and reports back how many were
    /// opened.
    /// </summary>
    public static int AutoOpenDue()
    {
        // Nothing runs while the setting is off.
        if (!AutoOpenEnabled()) return 0;
        // Holds the company and today's date.
        string stamp = App.CompanyId + "|" + DateTime.Today.ToString("yyyyMMdd");
        try
        {
            // The stamp lives in the current Windows user's registry. Another user or machine runs
            // again the same day, and OpenRenewals' repeatable codes keep that from opening
            // anything twice.
            using var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\WorkHub\ProAutoOpen");
            // Already run today for this company, so nothing is opened.
            if ((k?.GetValue("Last", "")?.ToString() ?? "") == stamp) return 0;
        }
        catch { }
        // Without a connection string or a working sync service, the transactions are created
        // locally only.
        SyncService? sync = null;
        try { if (!string.IsNullOrEmpty(App.dbConns)) sync = new SyncService(App.dbConns); } catch { }
        // Scans and opens in one go.
        int opened = OpenRenewals(sync, DueRenewals());
        // The stamp is written only after OpenRenewals returns, even when nothing was opened. An
        // exception there leaves it unwritten, so the run is tried again.
        try { using var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\WorkHub\ProAutoOpen"); k?.SetValue("Last", stamp); } catch { }
        // The activity log gets an entry only when something was opened.
        try { if (opened > 0) ActivityLog.Add("INSERT", "pro_transactions", "", "Auto renewals " + opened, ""); } catch { }
        // The count opened in this call.
        return opened;
    }

    /// <summary>
    /// Dashboard figures produced by Kpis. Accrued and DedAmt are money amounts, the other numbers
    /// are counts.
    /// </summary>
    public sealed class KpiSet
    {
        /// <summary>
        /// False when no active type exists. All other figures then stay zero.
        /// </summary>
        public bool HasTypes;
        /// <summary>
        /// Active counts open transactions, Late those overdue, Due the renewals due, and DedN the
        /// Pending deduction lines.
        /// </summary>
        public int Active, Late, Due, DedN;
        /// <summary>
        /// Accrued is the total of live fines, and DedAmt the total of Pending deductions.
        /// </summary>
        public decimal Accrued, DedAmt;
    }

    /// <summary>
    /// Open transactions right now, how many have already slipped, the fines still accruing, the
    /// due renewals and what is waiting for payroll. Safe before anything is set up (HasTypes false).
    /// </summary>
    public static KpiSet Kpis()
    {
        // The tables may not exist yet.
        EnsureLocal();
        // Counts live, active types. NULL is_active counts as active.
        var k = new KpiSet { HasTypes = DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM pro_transaction_types WHERE " + NotDel() + " AND ISNULL(is_active,1) = 1") > 0 };
        // Without any active type, the remaining queries are skipped.
        if (!k.HasTypes) return k;
        // One row per open transaction. late_steps counts its Pending steps whose due date is
        // before today.
        foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"
                SELECT t.due_date, t.old_expiry, t.delay_cost, t.delay_frozen, ty.delay_basis, ty.delay_rate, ty.delay_grace_days, ty.delay_cap, ty.delay_start,
                       (SELECT COUNT(*) FROM pro_transaction_steps s WHERE s.txn_code = t.code AND s.status = 'Pending' AND s.due_date < CAST(GETDATE() AS DATE) AND {NotDel("s.")}) AS late_steps
                  FROM pro_transactions t LEFT JOIN pro_transaction_types ty ON ty.code = t.type_code
                 WHERE {NotDel("t.")} AND t.status IN ('Open','InProgress','OnHold')").Rows)
        {
            // Every open transaction counts as active.
            k.Active++;
            // Picks the counting start the same way as DelayOf.
            DateTime? start = T(r["delay_start"]) == "DueDate" ? Dt(r["due_date"]) : Dt(r["old_expiry"]);
            // Frozen here also covers open transactions priced through DelayFine lines.
            bool frozen = DatabaseHelper.ToBool(r["delay_frozen"], false);
            // A frozen transaction uses its stored fine, and others are priced live to today.
            decimal fine = frozen ? D(r["delay_cost"]) : Delay(T(r["delay_basis"]), D(r["delay_rate"]), I(r["delay_grace_days"]), D(r["delay_cap"]), start, DateTime.Today).Cost;
            // Only live fines count as still accruing.
            if (!frozen) k.Accrued += fine;
            // A transaction is late when it has any fine or an overdue Pending step.
            if (fine > 0 || I(r["late_steps"]) > 0) k.Late++;
        }
        // Runs the full due-renewal scan.
        k.Due = DueRenewals().Count;
        // Only lines awaiting approval.
        var ded = DeductionLines("Pending");
        // The number of Pending deduction lines.
        k.DedN = ded.Rows.Count;
        // The sum of their amounts.
        k.DedAmt = ded.Rows.Cast<DataRow>().Sum(r => D(r["amount"]));
        // The filled figures are returned.
        return k;
    }
}
