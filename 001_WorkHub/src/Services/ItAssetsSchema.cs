/*
 * Keeps an IT hardware and system-access register in the local database: it creates four tables on
 * demand, then records asset edits, custody movements, system access grants and revocations, and
 * new-joiner provisioning requests. Each write builds SQL text from caller values passed through
 * S, fills the shared audit columns from MetaCols and MetaVals, and hands the row's key to Push
 * for sync. Asset custody is tied to the employees module: Assign inserts an employee_assets row
 * under a generated custody code, and Return and SetState later close or mark that same row.
 * Onboarding rows feed GenerateFromOnboarding, and FulfilDevice and FulfilAccess close those
 * requests by going through Assign and Grant. ExitPending, ExitRecover and NotifyExitDaily find
 * and reverse what departed staff still hold.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services;

/// <summary>IT asset and access register — a hardware and system-access register, not an
/// accounting fixed-asset ledger, so nothing here posts to the GL.</summary>
public static class ItAssetsSchema
{
    /// <summary>
    /// Invariant culture keeps dates, decimals and code suffixes in the same format whatever the
    /// machine's regional settings are, so the SQL literals and generated codes stay parseable.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// These keys are what asset_type stores. TypeLabel turns each one into display text, and any
    /// key it does not know shows with the "Other" label.
    /// </summary>
    public static readonly string[] Types =
    {
        "Laptop", "Desktop", "Monitor", "Phone", "SIM", "Tablet", "Printer", "AccessCard", "Network", "License", "Other"
    };

    /// <summary>
    /// These keys are what it_assets.status stores. Save creates assets as InStock, and Assign,
    /// Return and SetState are the only methods here that move an asset between these values.
    /// </summary>
    public static readonly string[] Statuses = { "InStock", "Assigned", "Repair", "Retired", "Lost" };

    /// <summary>
    /// This is a pick list of system names. Grant accepts any non-blank name, so this list is not
    /// enforced when writing it_access.
    /// </summary>
    public static readonly string[] Systems =
    {
        "Email", "WorkHub", "ERP", "VPN", "Shared folders", "Wi-Fi", "Microsoft 365", "Other"
    };

    /// <summary>Devices + accounts every new hire expects — auto-raised from onboarding.
    /// Kind · item; anything not listed is added on the request screen.</summary>
    public static readonly (string Kind, string Item)[] DefaultRequests =
    {
        ("System", "Email"), ("System", "WorkHub"), ("Device", "Laptop"), ("Device", "Phone"), ("Device", "AccessCard")
    };

    /// <summary>
    /// This flag is set only after the whole schema batch succeeds, so a failed attempt is tried
    /// again on the next EnsureLocal call. It is static, so it holds per process.
    /// </summary>
    private static bool _done;

    /// <summary>Company setting holding the recipient of this module's notifications.</summary>
    public const string OwnerKey = "onboarding_it_owner";

    /// <summary>
    /// Each CREATE TABLE is guarded by an OBJECT_ID check, so running the batch against a database
    /// that already has the tables changes nothing. Existing tables are not altered. All three
    /// tables end with the same audit columns that MetaCols and MetaVals fill.
    /// </summary>
    public const string SqlBase = @"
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
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);";

    /// <summary>
    /// onboard_code links a request back to its onboarding row. GenerateFromOnboarding uses it to
    /// skip hires that already have any live request.
    /// </summary>
    public const string SqlOps = @"
IF OBJECT_ID(N'it_requests') IS NULL
    CREATE TABLE it_requests (
        code NVARCHAR(30) NOT NULL, emp_code NVARCHAR(20) NULL, onboard_code NVARCHAR(20) NULL, kind NVARCHAR(12) NULL, item NVARCHAR(30) NULL,
        description NVARCHAR(300) NULL, status NVARCHAR(10) NULL, due_date DATE NULL, done_date DATE NULL, done_by NVARCHAR(100) NULL, ref_code NVARCHAR(30) NULL, notes NVARCHAR(500) NULL,
        is_deleted BIT DEFAULT 0, company_id INT NULL, created_by INT NULL, created_date DATETIME DEFAULT GETDATE(),
        modified_by INT NULL, modified_date DATETIME NULL, Iding INT NULL, pc_nm NVARCHAR(35) NULL,
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);";

    /// <summary>
    /// The two batches are joined so that one EnsureLocal call creates all four tables.
    /// </summary>
    public const string Sql = SqlBase + SqlOps;

    /// <summary>Self-contained local-DB bootstrap — creates the module's tables when missing.</summary>
    public static void EnsureLocal()
    {
        if (_done) return;
        // Any exception is swallowed and _done stays false, so callers carry on and the next call
        // retries the batch.
        try { DatabaseHelper.ExecuteNonQuery(Sql); _done = true; }
        catch { /* retried next call */ }
    }

    /// <summary>
    /// Turns null into an empty string before calling SafeString. Caller-supplied text is routed
    /// through this before it is placed inside N'...' literals.
    /// </summary>
    public static string S(string? v) => DatabaseHelper.SafeString(v ?? "");
    /// <summary>
    /// Reads DataRow cells. Null and DBNull become an empty string, and other values are trimmed,
    /// so status comparisons such as "InStock" are not thrown off by padding.
    /// </summary>
    public static string T(object? o) => o == null || o == DBNull.Value ? "" : (o.ToString() ?? "").Trim();
    public static decimal D(object? o)
    {
        // Null and DBNull count as zero.
        if (o == null || o == DBNull.Value) return 0;
        // Unconvertible values also give 0, so a bad value cannot be told apart from a real zero.
        try { return Convert.ToDecimal(o, Inv); } catch { return 0; }
    }
    public static DateTime? Dt(object? o)
    {
        if (o == null || o == DBNull.Value) return null;
        // Converts using the current culture and gives null on failure. GenerateFromOnboarding
        // then falls back to today's date.
        try { return Convert.ToDateTime(o); } catch { return null; }
    }

    /// <summary>Date literal for a SQL statement, or NULL.</summary>
    public static string DS(DateTime? d) => d.HasValue ? $"'{d.Value.ToString("yyyy-MM-dd", Inv)}'" : "NULL";

    /// <summary>A row is live when is_deleted is not a true/1 value — none, '0', 0, false… all count.</summary>
    public static string NotDel(string a = "") => $"ISNULL(LOWER(CONVERT(VARCHAR(10), {a}is_deleted)), '0') NOT IN ('1','true')";

    /// <summary>
    /// This name is recorded in done_by, granted_by and revoked_by. A blank user name falls back to
    /// "U" plus the user code, so code 7 gives "U7".
    /// </summary>
    private static string Who => !string.IsNullOrWhiteSpace(App.UserName) ? App.UserName : "U" + App.UserCode;
    /// <summary>
    /// Trims text to a column width, and null becomes an empty string. For example, Cut("abcdef",
    /// 4) gives "abcd", while a 3-character input is returned unchanged.
    /// </summary>
    private static string Cut(string s, int n) => (s ?? "").Length <= n ? s ?? "" : s![..n];

    /// <summary>Custody code linking an asset to the employee_assets row it creates; the
    /// employees module keys custody on this, so it is the natural join column.</summary>
    public static string CustodyCode() => "IT" + DateTime.Now.ToString("yyMMddHHmmssfff", Inv)
        + (Interlocked.Increment(ref _seq) % 1000).ToString("D3", Inv);
    /// <summary>
    /// CustodyCode and NewCode share this counter. Interlocked makes each increment atomic across
    /// threads. Taking it modulo 1000 gives a 000–999 suffix, so codes created in the same
    /// millisecond still differ until the counter wraps.
    /// </summary>
    private static int _seq;

    /// <summary>
    /// A prefix such as "ITR" becomes "ITRD", then 15 timestamp digits (two-digit year down to
    /// milliseconds), then the 3-digit counter. That is 22 characters, which fits the 30-character
    /// code columns.
    /// </summary>
    public static string NewCode(string p) => p + "D" + DateTime.Now.ToString("yyMMddHHmmssfff", Inv)
        + (Interlocked.Increment(ref _seq) % 1000).ToString("D3", Inv);

    /// <summary>
    /// This column order must line up position by position with MetaVals.
    /// </summary>
    private static string MetaCols => "is_deleted, company_id, created_by, created_date, Iding, pc_nm";
    /// <summary>
    /// Sets is_deleted to 0, then company, creator, server time, and Iding (also the user code).
    /// The machine name is cut to 35 characters to fit pc_nm.
    /// </summary>
    private static string MetaVals =>
        $"0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Cut(Environment.MachineName, 35))}'";

    /// <summary>Queue a row for sync — the table names are ours, never typed by users.</summary>
    public static void Push(SyncService? sync, string table, string keyCol, string code, bool isNew)
    {
        // With no sync service or an empty key nothing is queued, so callers working locally can
        // pass null.
        if (sync == null || string.IsNullOrEmpty(code)) return;
        // Passes a WHERE filter on the key column, plus a one-entry dictionary holding the key
        // value, and forwards isNew unchanged.
        ExcelImportHelper.PushRow(sync, table, $"{keyCol} = N'{S(code)}'", isNew,
            new Dictionary<string, object?> { [keyCol] = code });
    }

    /// <summary>
    /// The ar flag picks the alternative-language text. Unknown keys, including "Other", fall to
    /// the last arm.
    /// </summary>
    public static string TypeLabel(string t, bool ar) => t switch
    {
        "Laptop" => ar ? "حاسوب محمول" : "Laptop",
        "Desktop" => ar ? "حاسوب مكتبى" : "Desktop",
        "Monitor" => ar ? "شاشة" : "Monitor",
        "Phone" => ar ? "هاتف" : "Phone",
        "SIM" => ar ? "شريحة اتصال" : "SIM card",
        "Tablet" => ar ? "جهاز لوحى" : "Tablet",
        "Printer" => ar ? "طابعة" : "Printer",
        "AccessCard" => ar ? "بطاقة دخول" : "Access card",
        "Network" => ar ? "جهاز شبكة" : "Network device",
        "License" => ar ? "رخصة برنامج" : "Software licence",
        _ => ar ? "أخرى" : "Other"
    };

    /// <summary>
    /// Unknown statuses are shown as their raw value.
    /// </summary>
    public static string StatusLabel(string s, bool ar) => s switch
    {
        "InStock" => ar ? "📦 فى المخزن" : "📦 In stock",
        "Assigned" => ar ? "👤 مُسلَّم" : "👤 Assigned",
        "Repair" => ar ? "🔧 فى الصيانة" : "🔧 In repair",
        "Retired" => ar ? "🗑 مستبعد" : "🗑 Retired",
        "Lost" => ar ? "❓ مفقود" : "❓ Lost",
        _ => s
    };

    /// <summary>
    /// These keys match the action values written to it_asset_moves: Save writes "Add", Assign
    /// writes "Assign", Return writes "Return", and SetState writes its action name.
    /// </summary>
    public static string ActionLabel(string a, bool ar) => a switch
    {
        "Add" => ar ? "تسجيل" : "Registered",
        "Assign" => ar ? "تسليم" : "Assigned",
        "Return" => ar ? "استلام" : "Returned",
        "Repair" => ar ? "إرسال للصيانة" : "Sent to repair",
        "Repaired" => ar ? "عودة من الصيانة" : "Back from repair",
        "Retire" => ar ? "استبعاد" : "Retired",
        "Lost" => ar ? "فقد" : "Lost",
        _ => a
    };

    /// <summary>Assets counted against the licence — retired ones are dead and free the seat.</summary>
    public static int CountedAssets()
    {
        // Any failure, including a missing table, yields 0 rather than an exception.
        try
        {
            EnsureLocal();
            // Deleted and Retired assets are left out. Assets marked Lost or in Repair still
            // count.
            return DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM it_assets WHERE {NotDel()} AND ISNULL(status,'') NOT IN ('Retired')");
        }
        catch { return 0; }
    }

    /// <summary>
    /// Form payload for Save. It carries no status or assignment fields, so Save cannot change
    /// custody; only Assign, Return and SetState do.
    /// </summary>
    public sealed class Asset
    {
        public string Code = "", Type = "Laptop", Name = "", Brand = "", Model = "", Serial = "", Tag = "";
        public DateTime? Purchase, Warranty, LicenseExpiry;
        public decimal Cost;
        public string Supplier = "", Project = "", Notes = "";
        /// <summary>
        /// A value of 0 or below is stored as NULL in license_seats.
        /// </summary>
        public int Seats;
    }

    /// <summary>Create (empty code) or update an asset. Returns (code, error).</summary>
    public static (string Code, string Error) Save(SyncService? sync, Asset a, bool ar)
    {
        EnsureLocal();
        // The name is checked after trimming, so a name of only spaces is rejected.
        if (a.Name.Trim().Length == 0) return ("", ar ? "اكتب اسم الأصل." : "Enter the asset name.");
        // A blank serial skips the uniqueness check, so any number of assets may have no serial.
        if (a.Serial.Trim().Length > 0)
        {
            // The match is against live assets other than this one. For a new asset the code is
            // empty, so no real row is excluded.
            int dup = DatabaseHelper.ExecuteScalar<int>(
                $"SELECT COUNT(*) FROM it_assets WHERE {NotDel()} AND serial_no = N'{S(a.Serial.Trim())}' AND code <> N'{S(a.Code)}'");
            if (dup > 0) return ("", ar ? "الرقم التسلسلى مسجَّل لأصل آخر." : "The serial number is already registered for another asset.");
        }
        // An empty Code is the caller's signal to create a new asset; any other value names the
        // asset to update.
        bool isNew = a.Code.Length == 0;
        string code = isNew ? NewCode("ITA") : a.Code;
        // The same SET list serves both create and edit. Text is cut to each column's width, apart
        // from Type and Project. Cost uses the invariant format, so 1250.5 is written as 1250.5
        // and not with a comma.
        string body =
            $"asset_type = N'{S(a.Type)}', name = N'{S(Cut(a.Name.Trim(), 150))}', brand = N'{S(Cut(a.Brand, 80))}', model = N'{S(Cut(a.Model, 100))}',\n" +
            $"                serial_no = N'{S(Cut(a.Serial.Trim(), 100))}', tag_no = N'{S(Cut(a.Tag, 60))}', purchase_date = {DS(a.Purchase)}, cost = {a.Cost.ToString(Inv)},\n" +
            $"                supplier = N'{S(Cut(a.Supplier, 150))}', warranty_end = {DS(a.Warranty)}, license_seats = {(a.Seats > 0 ? a.Seats.ToString(Inv) : "NULL")},\n" +
            $"                license_expiry = {DS(a.LicenseExpiry)}, project_code = N'{S(a.Project)}', notes = N'{S(Cut(a.Notes, 500))}'";
        // A new asset is first inserted as a skeleton row (code, InStock, audit columns), and the
        // UPDATE below then fills it in. The "Add" move is written in between.
        if (isNew)
        {
            DatabaseHelper.ExecuteNonQuery($"INSERT INTO it_assets (code, status, {MetaCols}) VALUES (N'{code}', N'InStock', {MetaVals})");
            Move(sync, code, "Add", "", DateTime.Today, "", "");
        }
        DatabaseHelper.ExecuteNonQuery(
            $"UPDATE it_assets SET {body}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        // The push comes after the UPDATE, so the synced row carries the full data. isNew tells
        // sync whether this is an insertion.
        Push(sync, "it_assets", "code", code, isNew);
        return (code, "");
    }

    /// <summary>Record one custody movement — every assign/return/repair/retire leaves a trail.</summary>
    private static void Move(SyncService? sync, string asset, string action, string emp, DateTime date, string condition, string notes)
    {
        // Each movement gets its own ITM-prefixed code and is pushed as a new row.
        string code = NewCode("ITM");
        // done_by comes from Who, and condition and notes are cut to their column widths.
        DatabaseHelper.ExecuteNonQuery(
            $"INSERT INTO it_asset_moves (code, asset_code, action, emp_code, move_date, condition, notes, done_by, {MetaCols})\n" +
            $"                VALUES (N'{code}', N'{S(asset)}', N'{S(action)}', N'{S(emp)}', {DS(date)}, N'{S(Cut(condition, 100))}', N'{S(Cut(notes, 500))}', N'{S(Cut(Who, 100))}', {MetaVals})");
        Push(sync, "it_asset_moves", "code", code, true);
    }

    private static DataRow? Row(string code)
    {
        // Only live assets are returned, so a deleted asset reads as "not found" in Assign, Return
        // and SetState.
        var dt = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM it_assets WHERE code = N'{S(code)}' AND {NotDel()}");
        return dt.Rows.Count > 0 ? dt.Rows[0] : null;
    }

    /// <summary>Assign an in-stock asset to an employee — writes an employee_assets custody row.</summary>
    public static (string Msg, bool Ok) Assign(SyncService? sync, string code, string emp, DateTime date, string condition, string notes, bool ar)
    {
        var r = Row(code);
        // The checks run in order: the asset exists, then it is in stock, then an employee was
        // chosen.
        if (r == null) return (ar ? "الأصل غير موجود." : "Asset not found.", false);
        if (T(r["status"]) != "InStock") return (ar ? "يُسلَّم الأصل وهو فى المخزن فقط." : "Only an in-stock asset can be assigned.", false);
        if (emp.Length == 0) return (ar ? "اختر الموظف." : "Choose the employee.", false);

        // This code becomes both employee_assets.asset_code and it_assets.custody_code. Return and
        // SetState use it to find the custody row again.
        string custody = CustodyCode();
        // Name and model are joined and trimmed, so a name of "Laptop 14" with an empty model
        // gives "Laptop 14". The result is capped at 200 characters.
        string item = Cut((T(r["name"]) + " " + T(r["model"])).Trim(), 200);
        // The custody row stores the asset type as display text in the chosen language, not as the
        // key. It starts with status InCustody, and its notes begin with the IT asset code
        // followed by any user notes after a dash.
        DatabaseHelper.ExecuteNonQuery(
            $"INSERT INTO employee_assets (asset_code, emp_id, asset_name, asset_type, serial_no, assigned_date, status, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)\n" +
            $"                VALUES (N'{custody}', N'{S(emp)}', N'{S(item)}', N'{S(TypeLabel(T(r["asset_type"]), ar))}', N'{S(T(r["serial_no"]))}', {DS(date)}, N'InCustody',\n" +
            $"                        N'{S(Cut((ar ? "أصل تقنية معلومات " : "IT asset ") + code + (notes.Length > 0 ? " — " + notes : ""), 500))}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Cut(Environment.MachineName, 35))}')");
        // The custody row is pushed before the asset row changes, and the move is written last.
        Push(sync, "employee_assets", "asset_code", custody, true);
        DatabaseHelper.ExecuteNonQuery(
            $"UPDATE it_assets SET status = N'Assigned', assigned_to = N'{S(emp)}', assigned_date = {DS(date)}, custody_code = N'{custody}',\n                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        Push(sync, "it_assets", "code", code, false);
        Move(sync, code, "Assign", emp, date, condition, notes);
        return (ar ? "✅ سُلِّم الأصل وأُضيف إلى عهدة الموظف" : "✅ Assigned and added to the employee's custody", true);
    }

    /// <summary>Check an assigned asset back in — closes the linked custody record.</summary>
    public static (string Msg, bool Ok) Return(SyncService? sync, string code, DateTime date, string condition, string notes, bool ar)
    {
        // Only an Assigned asset can be returned.
        var r = Row(code);
        if (r == null) return (ar ? "الأصل غير موجود." : "Asset not found.", false);
        if (T(r["status"]) != "Assigned") return (ar ? "الأصل ليس مُسلَّماً لموظف." : "The asset is not assigned.", false);
        // The holder and custody code are read before the UPDATE clears them, so the move row can
        // still record who handed the asset back.
        string emp = T(r["assigned_to"]), custody = T(r["custody_code"]);
        // When custody_code is empty, no employee_assets row is touched.
        if (custody.Length > 0)
        {
            DatabaseHelper.ExecuteNonQuery(
                $"UPDATE employee_assets SET returned_date = {DS(date)}, status = N'Returned', modified_by = {App.UserCode}, modified_date = GETDATE() WHERE asset_code = N'{S(custody)}'");
            Push(sync, "employee_assets", "asset_code", custody, false);
        }
        // The asset goes back to InStock with all assignment columns cleared.
        DatabaseHelper.ExecuteNonQuery(
            $"UPDATE it_assets SET status = N'InStock', assigned_to = NULL, assigned_date = NULL, custody_code = NULL,\n                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        Push(sync, "it_assets", "code", code, false);
        Move(sync, code, "Return", emp, date, condition, notes);
        return (ar ? "✅ استُلم الأصل وأُغلقت العهدة" : "✅ Returned and custody closed", true);
    }

    /// <summary>Repair / retire / mark lost — the status only moves along these lines.</summary>
    public static (string Msg, bool Ok) SetState(SyncService? sync, string code, string action, string notes, bool ar)
    {
        var r = Row(code);
        if (r == null) return (ar ? "الأصل غير موجود." : "Asset not found.", false);
        string status = T(r["status"]);
        // While an asset is assigned, the only action accepted is Lost; anything else needs a
        // Return first.
        if (status == "Assigned" && action != "Lost")
            return (ar ? "استلم الأصل من الموظف أولاً." : "Return the asset from the employee first.", false);

        // Allowed moves are: Repair from InStock; Repaired from Repair; Retire from InStock,
        // Repair or Lost; Lost from InStock or Assigned. No action accepts a Retired asset, and
        // unknown actions are refused. For example, status Repair with action Retire gives ok
        // true.
        bool ok = action switch
        {
            "Repair" => status == "InStock",
            "Repaired" => status == "Repair",
            "Retire" => status == "InStock" || status == "Repair" || status == "Lost",
            "Lost" => status == "InStock" || status == "Assigned",
            _ => false
        };
        // Maps the action to its target status: Repaired goes back to InStock, Retire becomes
        // Retired. The value is only used once ok has passed.
        string to = action switch
        {
            "Repair" => "Repair", "Repaired" => "InStock", "Retire" => "Retired", "Lost" => "Lost", _ => status
        };
        if (!ok) return (ar ? "الإجراء غير متاح لحالة الأصل الحالية." : "This action is not available for the asset's current status.", false);

        // A Lost asset keeps its assigned_to, so retiring it later still records the last holder
        // in the move row.
        string emp = T(r["assigned_to"]);
        // Only the Assigned-to-Lost path marks the employee's custody row Lost, appending a marker
        // to its notes capped at 500 characters.
        if (status == "Assigned" && action == "Lost")
        {
            string custody = T(r["custody_code"]);
            if (custody.Length > 0)
            {
                DatabaseHelper.ExecuteNonQuery(
                    $"UPDATE employee_assets SET status = N'Lost', notes = LEFT(ISNULL(notes,'') + N' — {S(ar ? "مفقود" : "Lost")}', 500), modified_date = GETDATE() WHERE asset_code = N'{S(custody)}'");
                Push(sync, "employee_assets", "asset_code", custody, false);
            }
        }
        // For Lost, the assignment columns are kept so the holder stays known. Every other target
        // clears them.
        DatabaseHelper.ExecuteNonQuery(
            $"UPDATE it_assets SET status = N'{to}'{(to != "Lost" ? ", assigned_to = NULL, assigned_date = NULL, custody_code = NULL" : "")},\n                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        Push(sync, "it_assets", "code", code, false);
        // State changes are always dated today, and condition is left empty.
        Move(sync, code, action, emp, DateTime.Today, "", notes);
        return (ar ? "✅ تم" : "✅ Done", true);
    }

    /// <summary>
    /// Lists the asset's moves newest first. Id breaks ties between moves that share the same
    /// created_date.
    /// </summary>
    public static DataTable History(string code) => DatabaseHelper.ExecuteQuery(
        $"SELECT action, emp_code, move_date, condition, notes, done_by FROM it_asset_moves WHERE asset_code = N'{S(code)}' AND {NotDel()} ORDER BY created_date DESC, Id DESC");

    /// <summary>Grant an employee a named system/account (email, ERP, VPN…).</summary>
    public static (string Msg, bool Ok) Grant(SyncService? sync, string emp, string system, string account, string level, DateTime date, string notes, bool ar)
    {
        EnsureLocal();
        // Both an employee and a non-blank system name are required.
        if (emp.Length == 0 || system.Trim().Length == 0)
            return (ar ? "اختر الموظف والنظام." : "Choose the employee and the system.", false);
        // An employee can have only one Active access per system name. Revoked rows do not block a
        // new grant.
        int dup = DatabaseHelper.ExecuteScalar<int>(
            $"SELECT COUNT(*) FROM it_access WHERE {NotDel()} AND emp_code = N'{S(emp)}' AND system_name = N'{S(system.Trim())}' AND status = 'Active'");
        if (dup > 0) return (ar ? "للموظف صلاحية نشطة على هذا النظام بالفعل." : "The employee already has active access to this system.", false);

        string code = NewCode("ITX");
        // The system name is stored trimmed, the grantor comes from Who, and the status starts as
        // Active.
        DatabaseHelper.ExecuteNonQuery(
            $"INSERT INTO it_access (code, emp_code, system_name, account_name, access_level, granted_date, granted_by, status, notes, {MetaCols})\n" +
            $"                VALUES (N'{code}', N'{S(emp)}', N'{S(Cut(system.Trim(), 100))}', N'{S(Cut(account, 150))}', N'{S(Cut(level, 60))}', {DS(date)}, N'{S(Cut(Who, 100))}', N'Active', N'{S(Cut(notes, 500))}', {MetaVals})");
        Push(sync, "it_access", "code", code, true);
        return (ar ? "✅ مُنحت الصلاحية" : "✅ Access granted", true);
    }

    public static (string Msg, bool Ok) Revoke(SyncService? sync, string code, DateTime date, string notes, bool ar)
    {
        // Unlike the asset reads, this lookup has no deletion filter. When no row matches, the
        // status becomes an empty string and the request is refused.
        string status = DatabaseHelper.ExecuteScalar<string>($"SELECT TOP 1 status FROM it_access WHERE code = N'{S(code)}'") ?? "";
        if (status != "Active") return (ar ? "الصلاحية ليست نشطة." : "The access is not active.", false);
        // The note is appended with a " | " separator only when one is given, and the total is
        // capped at 500. For example, existing "x" plus "left" gives "x | left".
        DatabaseHelper.ExecuteNonQuery(
            $"UPDATE it_access SET status = N'Revoked', revoked_date = {DS(date)}, revoked_by = N'{S(Cut(Who, 100))}',\n" +
            $"                notes = LEFT(ISNULL(notes,'') + CASE WHEN N'{S(notes)}' = '' THEN '' ELSE N' | {S(notes)}' END, 500), modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        Push(sync, "it_access", "code", code, false);
        return (ar ? "✅ سُحبت الصلاحية" : "✅ Access revoked", true);
    }

    /// <summary>Ended employment: administrative (Terminated/Resigned/Inactive) OR termination date reached.</summary>
    public static string EndedSql(string a = "e.") =>
        $@"(ISNULL(LOWER(CONVERT(VARCHAR(10), {a}is_active)),'1') IN ('0','false') OR ISNULL({a}emp_status,'') IN ('Terminated','Resigned','Inactive')
                OR EXISTS (SELECT 1 FROM terminations tt WHERE tt.emp_id = {a}emp_code AND tt.termination_date <= CAST(GETDATE() AS DATE)))";

    /// <summary>Employees who have left but still appear to hold an asset or an active account.</summary>
    public static DataTable ExitPending(bool ar)
    {
        // The name column follows the language flag and falls back to the other language when
        // blank.
        EnsureLocal();
        string n = ar ? "e.full_name_ar" : "e.full_name_en";
        // hasTerm is true only when the probe query on terminations runs without throwing.
        bool hasTerm;
        try { DatabaseHelper.ExecuteScalar<int>("SELECT TOP 1 1 FROM terminations"); hasTerm = true; }
        catch { hasTerm = false; }
        // Without the terminations check, only is_active and emp_status decide whether employment
        // has ended. A missing is_active counts as active.
        string ended = hasTerm
            ? EndedSql("e.")
            : "(ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_active)),'1') IN ('0','false') OR ISNULL(e.emp_status,'') IN ('Terminated','Resigned','Inactive'))";
        // Returns one row per departed employee who still has at least one Assigned asset or
        // Active access, with both counts as columns. ORDER BY 2 sorts by the employee-number
        // column.
        return DatabaseHelper.ExecuteQuery(
            $@"SELECT e.emp_code, ISNULL(NULLIF(e.ee_no,''), e.emp_code) AS ee_no, ISNULL(NULLIF({n},''), ISNULL(e.full_name_en, e.full_name_ar)) AS ename,
                    ISNULL(e.emp_status,'') AS emp_status,
                    (SELECT COUNT(*) FROM it_assets a WHERE a.assigned_to = e.emp_code AND a.status = 'Assigned' AND {NotDel("a.")}) AS devices,
                    (SELECT COUNT(*) FROM it_access x WHERE x.emp_code = e.emp_code AND x.status = 'Active' AND {NotDel("x.")}) AS accesses
                FROM employees e
                WHERE {ended}
                  AND (EXISTS (SELECT 1 FROM it_assets a WHERE a.assigned_to = e.emp_code AND a.status = 'Assigned' AND {NotDel("a.")})
                    OR EXISTS (SELECT 1 FROM it_access x WHERE x.emp_code = e.emp_code AND x.status = 'Active' AND {NotDel("x.")}))
                ORDER BY 2");
    }

    /// <summary>End-of-service settlement: every device comes back to stock and every active
    /// account is revoked, each with its own audit trail. Returns a count of what was closed.</summary>
    public static (string Msg, bool Ok) ExitRecover(SyncService? sync, string emp, bool ar)
    {
        // Only calls that report Ok are counted, so the message reflects what was actually closed.
        // The result is Ok even when both counts are 0.
        int devices = 0, accesses = 0;
        string note = ar ? "عند انتهاء الخدمة" : "On end of service";
        // Each asset goes through Return, so custody closure, the move trail and sync happen per
        // item. The same note is passed as both condition and notes.
        foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                     $"SELECT code FROM it_assets WHERE assigned_to = N'{S(emp)}' AND status = 'Assigned' AND {NotDel()}").Rows)
        {
            if (Return(sync, T(r["code"]), DateTime.Today, note, note, ar).Ok) devices++;
        }
        // Each active access goes through Revoke, which appends the note and stamps today's date.
        foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                     $"SELECT code FROM it_access WHERE emp_code = N'{S(emp)}' AND status = 'Active' AND {NotDel()}").Rows)
        {
            if (Revoke(sync, T(r["code"]), DateTime.Today, note, ar).Ok) accesses++;
        }
        return (ar ? $"✅ استُلم {devices} جهاز وسُحبت {accesses} صلاحية" : $"✅ {devices} devices returned and {accesses} accesses revoked", true);
    }

    /// <summary>Daily safety net — if a resignation slipped past HR's hand-off, IT still
    /// hears about it. Fires once per company per day, only while a recipient is configured.</summary>
    public static void NotifyExitDaily()
    {
        try
        {
            // Nothing happens unless the it_assets add-on is active.
            if (!AddonGate.IsActive("it_assets")) return;
            // The key combines company and date, so for example company 3 gives "3|" followed by
            // today's yyyyMMdd.
            string key = $"{App.CompanyId}|{DateTime.Today:yyyyMMdd}";
            // The marker is stored under the current Windows user's registry hive, so the
            // once-a-day limit holds per user profile.
            using (var rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\WorkHub\ItExitNotify"))
            {
                if ((rk?.GetValue("last", "")?.ToString() ?? "") == key) return;
                // The day is marked done before the owner and row checks, so a day with no
                // recipient or nothing pending does not fire again later that day.
                rk?.SetValue("last", key);
            }
            // The recipient is the company setting named by OwnerKey. If it is blank, no
            // notification is sent.
            var owner = (GridColumnLayout.GetCompany(OwnerKey) ?? "").Trim();
            if (owner.Length == 0) return;
            // The report is always built with the alternative-language names, and the notification
            // text is fixed to that language.
            var dt = ExitPending(true);
            if (dt.Rows.Count == 0) return;
            // At most 15 employees are listed, one bullet line each, showing the employee number,
            // name, device count and access count.
            var lines = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(
                System.Linq.Enumerable.Take(System.Linq.Enumerable.Cast<DataRow>(dt.Rows), 15),
                r => $"• {T(r["ee_no"])} {T(r["ename"])}: {T(r["devices"])} جهاز · {T(r["accesses"])} صلاحية"));
            // Extra rows are summarised as a count. For example, 20 pending rows give 15 lines
            // plus a suffix counting the other 5.
            string body = string.Join("\n", lines) + (dt.Rows.Count > 15 ? $"\n… و{dt.Rows.Count - 15} آخرون" : "");
            // The body is cut to 480 characters.
            if (body.Length > 480) body = body[..480];
            // The title carries the total employee count, and the notification is tagged with the
            // ItAssets module name.
            WorkflowEngine.InsertNotification(owner, $"تسوية انتهاء الخدمة — {dt.Rows.Count} موظف", body, "ItAssets", "");
        }
        catch { /* notification is best-effort */ }
    }

    /// <summary>Display text for a request. Kind="Device" stored item=type; Kind="System" item=name.</summary>
    public static string RequestLabel(string kind, string item, bool ar) =>
        kind == "Device" ? (ar ? "جهاز: " : "Device: ") + TypeLabel(item, ar) : (ar ? "حساب/صلاحية: " : "Account/access: ") + item;

    /// <summary>
    /// Open, Done and Cancelled are the only request statuses the methods below write.
    /// </summary>
    public static string ReqStatusLabel(string s, bool ar) => s switch
    {
        "Open" => ar ? "🟠 مفتوح" : "🟠 Open",
        "Done" => ar ? "✅ مُنفَّذ" : "✅ Done",
        "Cancelled" => ar ? "✗ ملغى" : "✗ Cancelled",
        _ => s
    };

    /// <summary>
    /// Raises the DefaultRequests set for each hire still in onboarding and returns how many rows
    /// were created. For example, 2 hires times 5 defaults gives 10.
    /// </summary>
    public static int GenerateFromOnboarding(SyncService? sync)
    {
        // The join matches on employee code or on trimmed candidate code, and skips onboarding
        // rows that are Completed or Cancelled or have no emp_id. Any live request already tied to
        // an onboard_code, even a cancelled one, keeps that hire from being raised again.
        EnsureLocal();
        // The onboarding row may carry either the employee code or the candidate code.
        var hireRows = DatabaseHelper.ExecuteQuery(
            $@"SELECT o.onboard_code, e.emp_code AS emp_id, o.start_date FROM onboarding o
                JOIN employees e ON (e.emp_code = o.emp_id OR LTRIM(RTRIM(ISNULL(e.candidate_code,''))) = LTRIM(RTRIM(o.emp_id)))
                     AND ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_deleted)),'0') NOT IN ('1','true')
                WHERE ISNULL(o.emp_id,'') <> '' AND ISNULL(o.status,'') NOT IN ('Completed','Cancelled')
                  AND NOT EXISTS (SELECT 1 FROM it_requests r WHERE r.onboard_code = o.onboard_code AND {NotDel("r.")})");
        int made = 0;
        foreach (DataRow h in hireRows.Rows)
        {
            // The due date is the onboarding start date, or today when it is missing or
            // unreadable.
            var due = Dt(h["start_date"]) ?? DateTime.Today;
            foreach (var (kind, item) in DefaultRequests)
            {
                string code = NewCode("ITR");
                // The description is always built with the alternative-language label.
                DatabaseHelper.ExecuteNonQuery(
                    $"INSERT INTO it_requests (code, emp_code, onboard_code, kind, item, description, status, due_date, {MetaCols})\n" +
                    $"                        VALUES (N'{code}', N'{S(T(h["emp_id"]))}', N'{S(T(h["onboard_code"]))}', N'{kind}', N'{S(item)}', N'{S(RequestLabel(kind, item, true))}', N'Open', {DS(due)}, {MetaVals})");
                Push(sync, "it_requests", "code", code, true);
                made++;
            }
        }
        return made;
    }

    /// <summary>Add any request manually (a one-off device, a named system not in the defaults).</summary>
    public static (string Msg, bool Ok) AddRequest(SyncService? sync, string emp, string kind, string item, DateTime due, string notes, bool ar)
    {
        // Both an employee and a non-blank item are required.
        EnsureLocal();
        if (emp.Length == 0) return (ar ? "اختر الموظف." : "Choose the employee.", false);
        if (item.Trim().Length == 0) return (ar ? "اختر البند." : "Choose the item.", false);
        // Refuses a second Open request for the same employee, kind and item.
        int dup = DatabaseHelper.ExecuteScalar<int>(
            $"SELECT COUNT(*) FROM it_requests WHERE {NotDel()} AND emp_code = N'{S(emp)}' AND kind = N'{S(kind)}' AND item = N'{S(item)}' AND status = 'Open'");
        if (dup > 0) return (ar ? "يوجد طلب مفتوح بنفس البند لهذا الموظف." : "An open request for the same item already exists.", false);
        string code = NewCode("ITR");
        // onboard_code is left empty, so manual requests never stop GenerateFromOnboarding from
        // raising the defaults for that hire. The item is trimmed and cut to 30 characters.
        DatabaseHelper.ExecuteNonQuery(
            $"INSERT INTO it_requests (code, emp_code, onboard_code, kind, item, description, status, due_date, notes, {MetaCols})\n                VALUES (N'{code}', N'{S(emp)}', N'', N'{S(kind)}', N'{S(Cut(item.Trim(), 30))}', N'{S(RequestLabel(kind, item.Trim(), true))}', N'Open', {DS(due)}, N'{S(Cut(notes, 500))}', {MetaVals})");
        Push(sync, "it_requests", "code", code, true);
        return (ar ? "✅ أُضيف الطلب" : "✅ Request added", true);
    }

    /// <summary>Provisioning requests, optionally filtered by status — open ones first.</summary>
    public static DataTable Requests(string status, bool ar)
    {
        // An empty status returns every live request.
        EnsureLocal();
        string n = ar ? "e.full_name_ar" : "e.full_name_en";
        // Open requests come first, then by due date and employee number. kind DESC puts "System"
        // ahead of "Device" for the same employee and date. Employee names fall back across
        // languages as in ExitPending.
        return DatabaseHelper.ExecuteQuery(
            $@"SELECT r.*, ISNULL(NULLIF(e.ee_no,''), r.emp_code) AS ee, ISNULL(NULLIF({n},''), ISNULL(e.full_name_en, e.full_name_ar)) AS ename
                FROM it_requests r LEFT JOIN employees e ON e.emp_code = r.emp_code
                WHERE {NotDel("r.")}{(status.Length > 0 ? " AND r.status = N'" + S(status) + "'" : "")}
                ORDER BY CASE r.status WHEN 'Open' THEN 0 ELSE 1 END, r.due_date, ee, r.kind DESC");
    }

    private static DataRow? RequestRow(string code)
    {
        // Returns a live request or null. Callers treat null the same as a request that is not
        // Open.
        var dt = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM it_requests WHERE code = N'{S(code)}' AND {NotDel()}");
        return dt.Rows.Count > 0 ? dt.Rows[0] : null;
    }

    private static void CloseRequest(SyncService? sync, string code, string status, string refCode, string notes)
    {
        // done_date is the server's date, and ref_code is capped at 30 characters. The note is cut
        // to 300 and appended after " | " only when given, with the total capped at 500.
        DatabaseHelper.ExecuteNonQuery(
            $"UPDATE it_requests SET status = N'{status}', done_date = CAST(GETDATE() AS DATE), done_by = N'{S(Cut(Who, 100))}', ref_code = N'{S(Cut(refCode, 30))}',\n" +
            $"                notes = LEFT(ISNULL(notes,'') + CASE WHEN N'{S(notes)}' = '' THEN '' ELSE N' | {S(Cut(notes, 300))}' END, 500), modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        Push(sync, "it_requests", "code", code, false);
    }

    /// <summary>Assign a device straight from the new-joiner request — in one step. Kind
    /// "Device" carries the asset type here; the IT person only picks the item and which
    /// free unit to give. Everything writes through Assign() so custody, the move trail
    /// and the status all stay consistent, and the request is closed with a reference.</summary>
    public static (string Msg, bool Ok) FulfilDevice(SyncService? sync, string request, string assetCode, string condition, bool ar)
    {
        // The request must exist, be Open and be of kind Device, and an asset must be chosen.
        // Assign then enforces that the asset is in stock.
        var r = RequestRow(request);
        if (r == null || T(r["status"]) != "Open") return (ar ? "الطلب غير مفتوح." : "The request is not open.", false);
        if (T(r["kind"]) != "Device") return (ar ? "الطلب ليس طلب جهاز." : "This is not a device request.", false);
        if (assetCode.Length == 0) return (ar ? "اختر الأصل من المخزن." : "Choose an in-stock asset.", false);
        var res = Assign(sync, assetCode, T(r["emp_code"]), DateTime.Today, condition, ar ? "طلب تجهيز موظف جديد" : "New-joiner provisioning", ar);
        // If Assign fails, its message is passed on and the request stays Open.
        if (!res.Ok) return res;
        // The request is closed only after the custody writes, with the asset code as its
        // reference.
        CloseRequest(sync, request, "Done", assetCode, "");
        return (ar ? "✅ سُلِّم الجهاز وأُقفل الطلب" : "✅ Device assigned — request closed", true);
    }

    /// <summary>Grant a named account/system directly from the request. If the employee
    /// already holds an active access to that system the request is closed as already done,
    /// so no duplicate access record is ever created.</summary>
    public static (string Msg, bool Ok) FulfilAccess(SyncService? sync, string request, string account, string level, bool ar)
    {
        // The request must exist, be Open and be of kind System. Its item is used as the system
        // name.
        var r = RequestRow(request);
        if (r == null || T(r["status"]) != "Open") return (ar ? "الطلب غير مفتوح." : "The request is not open.", false);
        if (T(r["kind"]) != "System") return (ar ? "الطلب ليس طلب حساب." : "This is not an account request.", false);
        string emp = T(r["emp_code"]), sys = T(r["item"]);
        int has = DatabaseHelper.ExecuteScalar<int>(
            $"SELECT COUNT(*) FROM it_access WHERE {NotDel()} AND emp_code = N'{S(emp)}' AND system_name = N'{S(sys)}' AND status = 'Active'");
        // Grant runs only when no active access exists. An existing one closes the request with a
        // note instead of failing on Grant's duplicate check.
        if (has == 0)
        {
            var res = Grant(sync, emp, sys, account, level, DateTime.Today, ar ? "طلب تجهيز موظف جديد" : "New-joiner provisioning", ar);
            if (!res.Ok) return res;
        }
        // The system name is stored as the reference, and the note is added only when the access
        // already existed.
        CloseRequest(sync, request, "Done", sys, has > 0 ? (ar ? "الصلاحية كانت ممنوحة" : "Access already existed") : "");
        return (ar ? "✅ مُنحت الصلاحية وأُقفل الطلب" : "✅ Access granted — request closed", true);
    }

    public static (string Msg, bool Ok) CancelRequest(SyncService? sync, string request, string reason, bool ar)
    {
        var r = RequestRow(request);
        // Only an Open request can be cancelled.
        if (r == null || T(r["status"]) != "Open") return (ar ? "الطلب غير مفتوح." : "The request is not open.", false);
        // A reason is required; it is trimmed and stored in the request notes.
        if (reason.Trim().Length == 0) return (ar ? "اكتب سبب الإلغاء." : "Enter the reason.", false);
        CloseRequest(sync, request, "Cancelled", "", reason.Trim());
        return (ar ? "أُلغى الطلب" : "Request cancelled", true);
    }

    /// <summary>Payroll readiness for new joiners — salary, bank, IBAN and national id at a
    /// glance, with the count of open provisioning requests.</summary>
    public static DataTable PayrollReadiness(int days, bool ar)
    {
        // Names follow the language flag with the same cross-language fallback as the other
        // reports.
        EnsureLocal();
        string n = ar ? "e.full_name_ar" : "e.full_name_en";
        // Math.Abs makes a negative day count behave like a positive one, so 30 or -30 both look
        // back 30 days from today.
        DateTime since = DateTime.Today.AddDays(-Math.Abs(days));
        // Lists active, non-deleted employees hired on or after the cutoff, or with an onboarding
        // start on or after it. Salary, bank and IBAN come from the latest employee_salaries row
        // by effective_date when the employee record lacks them. The bank falls back to the
        // numeric bank_id as text, and open_req counts Open provisioning requests.
        return DatabaseHelper.ExecuteQuery(
            $@"SELECT e.emp_code, ISNULL(NULLIF(e.ee_no,''), e.emp_code) AS ee, ISNULL(NULLIF({n},''), ISNULL(e.full_name_en, e.full_name_ar)) AS ename,
                    e.hire_date,
                    (SELECT TOP 1 ISNULL(s.basic_salary,0) FROM employee_salaries s WHERE s.emp_id = e.emp_code
                       ORDER BY s.effective_date DESC) AS basic,
                    COALESCE(NULLIF(e.emp_bank_name,''),
                        (SELECT TOP 1 CONVERT(NVARCHAR(20), s.bank_id) FROM employee_salaries s WHERE s.emp_id = e.emp_code AND ISNULL(s.bank_id,0) > 0 ORDER BY s.effective_date DESC), '') AS bank,
                    COALESCE(NULLIF(e.iban,''), (SELECT TOP 1 s.iban FROM employee_salaries s WHERE s.emp_id = e.emp_code AND ISNULL(s.iban,'') <> '' ORDER BY s.effective_date DESC), '') AS iban,
                    ISNULL(e.national_id,'') AS qid,
                    (SELECT COUNT(*) FROM it_requests r WHERE r.emp_code = e.emp_code AND r.status = 'Open' AND {NotDel("r.")}) AS open_req
                FROM employees e
                WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_deleted)),'0') NOT IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_active)),'1') IN ('1','true')
                  AND (e.hire_date >= {DS(since)}
                       OR EXISTS (SELECT 1 FROM onboarding o WHERE o.emp_id = e.emp_code AND o.start_date >= {DS(since)}))
                ORDER BY e.hire_date DESC, ee");
    }
}
