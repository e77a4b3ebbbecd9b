/*
 * Shared ground for every FleetSchema part: the stored value lists, the schema scripts, the code
 * generator, the converters that read DataRow values without throwing, the SQL literal helpers,
 * the data carriers, the audit columns and Push. Each public entry calls EnsureLocal first, and
 * that creates any missing table or column once per process. Writes build their SQL text with S,
 * DS, Cut and Inv, new rows take their key from NewCode, and each write is handed to Push.
 */
using System.Globalization;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services;

/// <summary>Transport & Fleet — the vehicles, what was run on each, and when it
/// is due. This part holds the local store's schema, the shared readers and the
/// push of each written row.</summary>
public static partial class FleetSchema
{
    /// <summary>
    /// Numbers written into SQL text use the invariant format, such as a '.' decimal separator,
    /// whatever the user's culture.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// These are the exact strings stored in the type, ownership, status and log columns and
    /// matched by the label switches and by SQL filters such as status = 'Active'.
    /// </summary>
    public static readonly string[] Types = { "Bus", "Minibus", "Van", "Pickup", "Car", "Truck", "Equipment", "Other" };
    public static readonly string[] Ownerships = { "Owned", "Leased", "Rented" };
    public static readonly string[] Statuses = { "Active", "Workshop", "OutOfService", "Disposed" };
    public static readonly string[] LogTypes = { "Fuel", "Maintenance", "Accident", "Fine", "Inspection", "Trip" };
    public static readonly string[] DriverStatuses = { "Active", "Suspended" };

    /// <summary>
    /// Set only after the schema script has run without error. A failure is swallowed and leaves it
    /// false, so the next EnsureLocal call tries again.
    /// </summary>
    static bool _done;

    // ── schema ───────────────────────────────────────────────────────────

    public const string SqlBase = @"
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
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);";

    // The additive columns on fleet_vehicles, and the driver register and allocation tables.
    public const string SqlOps = @"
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
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);";

    // The base shape + the additive ops columns, for the local store.
    public const string Sql = SqlBase + SqlOps;

    public static void EnsureLocal()
    {
        if (_done) return;
        // Every statement in Sql is guarded by OBJECT_ID or COL_LENGTH, so running it on an
        // existing store adds only what is missing.
        try { DatabaseHelper.ExecuteNonQuery(Sql); _done = true; } catch { }
    }

    // ── series ───────────────────────────────────────────────────────────
    public static string NewCode(string p) =>
        p + "D" + DateTime.Now.ToString("yyMMddHHmmssfff", Inv)
          + (System.Threading.Interlocked.Increment(ref _seq) % 1000).ToString("D3", Inv);
    /// <summary>
    /// Incremented atomically. The last three digits keep two codes made in the same millisecond
    /// apart. A code is the prefix, "D", 15 timestamp digits and 3 sequence digits, which is 22
    /// characters for "FLV" and fits the NVARCHAR(30) code columns.
    /// </summary>
    static int _seq;

    // ── small readers ────────────────────────────────────────────────────
    public static string S(string v) => DatabaseHelper.SafeString(v ?? "");
    /// <summary>
    /// Null and DBNull both read as "", and other values are trimmed, so callers can compare with
    /// == and test Length directly.
    /// </summary>
    public static string T(object? o) => o != null && o != DBNull.Value ? (o.ToString() ?? "").Trim() : "";
    /// <summary>
    /// A value that won't convert reads as 0 instead of throwing. Callers treat 0 as "not given",
    /// for example writing NULL in place of a zero odometer.
    /// </summary>
    public static decimal D(object? o) { if (o == null || o == DBNull.Value) return 0m; try { return Convert.ToDecimal(o, Inv); } catch { return 0m; } }
    public static int I(object? o) { if (o == null || o == DBNull.Value) return 0; try { return Convert.ToInt32(o, Inv); } catch { return 0; } }
    /// <summary>
    /// Null, DBNull or an unparsable value gives null, which the date checks treat as no date.
    /// </summary>
    public static DateTime? Dt(object? o) { if (o == null || o == DBNull.Value) return null; try { return Convert.ToDateTime(o); } catch { return null; } }
    /// <summary>
    /// Returns either a quoted yyyy-MM-dd literal or a bare NULL, so callers insert it into SQL
    /// without adding quotes.
    /// </summary>
    public static string DS(DateTime? d) => d.HasValue ? "'" + d.Value.ToString("yyyy-MM-dd", Inv) + "'" : "NULL";
    /// <summary>
    /// NULL counts as not deleted. Comparing lowercase text accepts both bit 1 and the text "true".
    /// The argument is a table alias with its dot, so NotDel("l.") tests l.is_deleted.
    /// </summary>
    public static string NotDel(string a = "") => "ISNULL(LOWER(CONVERT(VARCHAR(10), " + a + "is_deleted)), '0') NOT IN ('1','true')";

    /// <summary>
    /// An empty Code makes Save insert a new vehicle. A zero year, capacity, odometer, mark or
    /// interval is written as NULL.
    /// </summary>
    public sealed class Vehicle
    {
        public string Code = "", Plate = "", Type = "Bus", Make = "", Model = "", Ownership = "Owned", Lessor = "",
                      Insurer = "", Status = "Active", Project = "", Driver = "", Notes = "";
        public int Year, Capacity, Odometer, NextKm, IntervalKm, IntervalMonths;
        public decimal Rent;
        public DateTime? RegExpiry, InsExpiry, NextDate;
    }

    /// <summary>
    /// Bearer "Employee" with type Fine, Accident or Maintenance creates a line that waits for
    /// deduction approval. A zero odometer is stored as NULL.
    /// </summary>
    public sealed class Log
    {
        public string Code = "", Vehicle = "", Type = "Fuel", Description = "", Emp = "", Project = "", Ref = "",
                      Bearer = "Company", Result = "";
        public DateTime Date = DateTime.Today;
        public int Odometer, NextKm;
        public decimal Liters, Amount;
        public DateTime? NextDate;
    }

    public sealed class Driver
    {
        public string Code = "", Emp = "", LicenseNo = "", LicenseClass = "", Status = "Active", Notes = "";
        public DateTime? LicenseExpiry;
    }

    /// <summary>
    /// Date is both the new row's from_date and the return date of the allocation it replaces. An
    /// Odometer of 0 means no reading.
    /// </summary>
    public sealed class Allocation
    {
        public string Vehicle = "", Project = "", Driver = "", Condition = "", Purpose = "";
        public DateTime Date = DateTime.Today;
        public int Odometer;
    }

    /// <summary>
    /// Used as the name in entered_by, done_by and ded_by, falling back to "U" plus the user code
    /// when there is no user name.
    /// </summary>
    private static string Who => !string.IsNullOrWhiteSpace(App.UserName) ? App.UserName : "U" + App.UserCode;

    /// <summary>
    /// Truncates to a column width, so an over-long input is cut rather than failing the statement.
    /// Null becomes "".
    /// </summary>
    static string Cut(string s, int n) => (s ?? "").Length <= n ? s ?? "" : s.Substring(0, n);

    static string MetaCols => "is_deleted, company_id, created_by, created_date, Iding, pc_nm";
    /// <summary>
    /// The machine name is cut to 35 characters to fit pc_nm, and Iding takes the user code too.
    /// </summary>
    static string MetaVals => $"0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Cut(Environment.MachineName, 35))}'";

    /// <summary>
    /// Does nothing without a sync service or a code. Otherwise it passes the row, found by its
    /// code, to PushRow along with isNew.
    /// </summary>
    public static void Push(SyncService? sync, string table, string code, bool isNew)
    {
        if (sync == null || string.IsNullOrEmpty(code)) return;
        Work_Hub.Helpers.ExcelImportHelper.PushRow(sync, table, "code = N'" + S(code) + "'", isNew, new Dictionary<string, object?> { ["code"] = code }, 0);
    }
}
