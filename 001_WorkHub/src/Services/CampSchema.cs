/*
 * Stores housing records for sites, rooms, bed allocations, tickets, damage deductions and
 * inspections in SQL Server tables that it creates on first use. Static operations check their
 * input, write rows with SQL text through DatabaseHelper, then push each changed row by its code
 * through Push; check failures come back as a message or error string. Allocation is the centre:
 * Allocate ends the employee's active allocation before inserting the new one, Transfer checks its
 * input and then calls Allocate, and CheckOut and Vacate end an allocation. A charged CheckOut
 * starts the Pending, Approved or Rejected deduction flow. Inspections score the rated lines, open
 * a ticket for each failure, and Compliance reads the results back per site.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services
{
    /// <summary>
    /// نظام الكامبات (السكن الجماعى للعمال/الموظفين فى المواقع). كل كيان له كود string (CMS/CMR/CMA/CMT)
    /// ويُدفع للمزامنة بعد كل حفظ.
    /// </summary>
    public static class CampSchema
    {
        /// <summary>
        /// Numbers and dates formatted with this culture always use ASCII digits and a '.' decimal
        /// separator, so the SQL literals built below do not change with the user's regional
        /// settings.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Stored values of camp_sites.site_type, which is NVARCHAR(12). SiteTypeLabel turns them
        /// into display text.
        /// </summary>
        public static readonly string[] SiteTypes = { "Camp", "Building", "Villa", "Hotel" };
        /// <summary>
        /// Stored values of camp_rooms.category. CatLabel maps them and shows any other value
        /// unchanged.
        /// </summary>
        public static readonly string[] Categories = { "Workers", "Staff", "Supervisors", "Female", "Family" };
        /// <summary>
        /// Only "Active" rooms accept allocations. AddTicket moves a room from Active to
        /// Maintenance, and UpdateTicket moves it back when its tickets close.
        /// </summary>
        public static readonly string[] RoomStatuses = { "Active", "Maintenance", "Closed" };
        /// <summary>
        /// Only "Maintenance" tickets change room status, in AddTicket and in UpdateTicket.
        /// </summary>
        public static readonly string[] TicketKinds = { "Maintenance", "Inspection", "Complaint" };
        /// <summary>
        /// RecordInspection checks an item's category against this list and uses "Other" when it is
        /// missing, so tickets opened from inspections always carry a value from this list.
        /// </summary>
        public static readonly string[] TicketCats = { "Electrical", "Plumbing", "AC", "Furniture", "Cleaning", "Pest", "Safety", "Other" };
        /// <summary>
        /// Seed checklist that SeedItems inserts only into an empty items table. The codes are
        /// stored exactly as written rather than made by NewCode, and every Cat value appears in
        /// TicketCats, so failed seeded items keep their category on the tickets they open.
        /// </summary>
        public static readonly (string Code, string Ar, string En, string Cat)[] DefaultItems =
        {
            ("CII01", "نظافة الغرف والممرات", "Rooms and corridors clean", "Cleaning"),
            ("CII02", "نظافة دورات المياه وسلامة التمديدات", "Toilets clean, plumbing intact", "Plumbing"),
            ("CII03", "عمل أجهزة التكييف", "Air-conditioning working", "AC"),
            ("CII04", "طفايات الحريق صالحة وغير منتهية", "Fire extinguishers valid", "Safety"),
            ("CII05", "كاشفات الدخان تعمل", "Smoke detectors working", "Safety"),
            ("CII06", "مخارج الطوارئ واضحة وغير مسدودة", "Emergency exits clear", "Safety"),
            ("CII07", "الإنارة الداخلية والخارجية", "Indoor and outdoor lighting", "Electrical"),
            ("CII08", "التمديدات الكهربائية آمنة", "Electrical wiring safe", "Electrical"),
            ("CII09", "مياه الشرب متوفرة وصالحة", "Drinking water available", "Plumbing"),
            ("CII10", "خلوّ السكن من الحشرات والقوارض", "Free of pests", "Pest"),
            ("CII11", "الأسرّة والمراتب بحالة جيدة", "Beds and mattresses in good condition", "Furniture"),
            ("CII12", "المطبخ وأماكن الطعام نظيفة", "Kitchen and dining areas clean", "Cleaning"),
        };

        /// <summary>
        /// Becomes true only after the schema script runs without an exception, so a failed attempt
        /// is tried again on the next EnsureLocal call.
        /// </summary>
        private static bool _done;
        /// <summary>
        /// Allowed values for Checkout.Condition. "Damaged" requires a damage description and makes
        /// CheckOut open a Furniture maintenance ticket for the room.
        /// </summary>
        public static readonly string[] Conditions = { "Good", "Cleaning", "Damaged" };

        /// <summary>
        /// Creates the four core tables, each only if it is missing. Every table has a text code
        /// that the methods use to find rows, an identity Id as the clustered key, and the same
        /// audit columns that MetaCols and MetaVals fill.
        /// </summary>
        public const string SqlBase = @"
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
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);";

        /// <summary>
        /// A single COL_LENGTH check on from_alloc guards the whole group of move, checkout and
        /// deduction columns, so the group is added all at once and running the script again adds
        /// nothing. The three inspection tables follow. Line codes get 40 characters because they
        /// are an inspection code plus a "-NN" suffix.
        /// </summary>
        public const string SqlOps = @"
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
        Id INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);";

        /// <summary>
        /// The base script comes first because the ALTER statements in SqlOps change
        /// camp_allocations and camp_sites, which SqlBase creates.
        /// </summary>
        public const string Sql = SqlBase + SqlOps;

        /// <summary>
        /// Any exception from the script is swallowed and _done stays false. The caller carries on,
        /// and the next call runs the whole script again.
        /// </summary>
        public static void EnsureLocal() { if (_done) return; try { DatabaseHelper.ExecuteNonQuery(Sql); _done = true; } catch { } }

        /// <summary>
        /// A null becomes an empty string before DatabaseHelper.SafeString. Text is passed through
        /// this helper before it is placed between the N'...' quotes in the SQL below.
        /// </summary>
        public static string S(string v) => DatabaseHelper.SafeString(v ?? "");
        /// <summary>
        /// Reads a DataRow cell as trimmed text. Null and DBNull become "", so checks such as
        /// T(row["status"]) != "Active" work on empty cells.
        /// </summary>
        public static string T(object o) => o == null || o == DBNull.Value ? "" : (o.ToString() ?? "").Trim();
        /// <summary>
        /// Null, DBNull, or a value that cannot be converted gives 0 instead of an exception. The
        /// invariant culture means text such as "12.5" reads as twelve and a half under any user
        /// culture.
        /// </summary>
        public static decimal D(object o) { if (o == null || o == DBNull.Value) return 0; try { return Convert.ToDecimal(o, Inv); } catch { return 0; } }
        /// <summary>
        /// Same rule as D for integers: null, DBNull, non-numeric text or a value outside the int
        /// range gives 0.
        /// </summary>
        public static int I(object o) { if (o == null || o == DBNull.Value) return 0; try { return Convert.ToInt32(o, Inv); } catch { return 0; } }

        /// <summary>
        /// Compares is_deleted as lowercase text, so a row is treated as deleted only when the
        /// value reads '1' or 'true', and a NULL counts as '0'. The prefix, for example "r.",
        /// qualifies the column in joins; the empty default suits single-table queries.
        /// </summary>
        public static string NotDel(string a = "") => $"ISNULL(LOWER(CONVERT(VARCHAR(10), {a}is_deleted)), '0') NOT IN ('1','true')";

        /// <summary>
        /// The user name, or "U" followed by the user code when the name is blank. It fills
        /// done_by, reported_by, closed_by, ded_by and the inspector fallback, always cut to 100
        /// characters.
        /// </summary>
        private static string Who => !string.IsNullOrWhiteSpace(App.UserName) ? App.UserName : "U" + App.UserCode;
        /// <summary>
        /// Treats null as "" and keeps the first n characters so the value fits its column;
        /// Cut("abcdef", 4) gives "abcd". Substring is reached only when s is not null, because a
        /// null has length 0, which is at most n.
        /// </summary>
        private static string Cut(string s, int n) => (s ?? "").Length <= n ? s ?? "" : s.Substring(0, n);

        /// <summary>
        /// Builds the prefix, "D", a 15-digit timestamp down to milliseconds, and a three-digit
        /// counter. For "CMS" that makes 22 characters, which fits NVARCHAR(30). The Interlocked
        /// counter keeps codes made in the same millisecond apart unless a thousand are made in it.
        /// </summary>
        public static string NewCode(string p) => p + "D" + DateTime.Now.ToString("yyMMddHHmmssfff", Inv) + (System.Threading.Interlocked.Increment(ref _seq) % 1000).ToString("D3", Inv);
        /// <summary>
        /// Counter shared across the process by every NewCode call. It starts at 0, so the first
        /// suffix is 001.
        /// </summary>
        private static int _seq;

        /// <summary>
        /// Listed in the same order as MetaVals. New rows get is_deleted 0, so NotDel includes them
        /// at once.
        /// </summary>
        private static string MetaCols => "is_deleted, company_id, created_by, created_date, Iding, pc_nm";
        /// <summary>
        /// Read again on every use, so it takes the current App company and user. The user code
        /// goes into both created_by and Iding, and the machine name is cut to pc_nm's 35
        /// characters.
        /// </summary>
        private static string MetaVals => $"0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Cut(Environment.MachineName, 35))}'";

        /// <summary>
        /// Does nothing without a sync service or a code. Otherwise it hands
        /// ExcelImportHelper.PushRow a filter on code and the key value; isNew separates a newly
        /// inserted row from an update.
        /// </summary>
        public static void Push(SyncService sync, string table, string code, bool isNew)
        {
            if (sync == null || string.IsNullOrEmpty(code)) return;
            ExcelImportHelper.PushRow(sync, table, $"code = N'{S(code)}'", isNew, new() { ["code"] = code }, 0);
        }

        /// <summary>
        /// A value not in the switch is shown as it is stored.
        /// </summary>
        public static string SiteTypeLabel(string t, bool ar) => t switch { "Camp" => ar ? "كامب" : "Camp", "Building" => ar ? "مبنى" : "Building", "Villa" => ar ? "فيلا" : "Villa", "Hotel" => ar ? "فندق" : "Hotel", _ => t };
        public static string CatLabel(string c, bool ar) => c switch { "Workers" => ar ? "عمال" : "Workers", "Staff" => ar ? "موظفون" : "Staff", "Supervisors" => ar ? "مشرفون" : "Supervisors", "Female" => ar ? "نسائى" : "Female", "Family" => ar ? "عائلى" : "Family", _ => c };
        public static string RoomStatusLabel(string s, bool ar) => s switch { "Active" => ar ? "✅ متاحة" : "✅ Active", "Maintenance" => ar ? "🔧 صيانة" : "🔧 Maintenance", "Closed" => ar ? "⛔ مغلقة" : "⛔ Closed", _ => s };
        public static string KindLabel(string k, bool ar) => k switch { "Maintenance" => ar ? "🔧 صيانة" : "🔧 Maintenance", "Inspection" => ar ? "📋 تفتيش" : "📋 Inspection", "Complaint" => ar ? "📣 شكوى" : "📣 Complaint", _ => k };
        /// <summary>
        /// Unlike the other label methods, any value not listed here, including an empty one, is
        /// shown as Other.
        /// </summary>
        public static string TicketCatLabel(string c, bool ar) => c switch { "Electrical" => ar ? "كهرباء" : "Electrical", "Plumbing" => ar ? "سباكة" : "Plumbing", "AC" => ar ? "تكييف" : "AC", "Furniture" => ar ? "أثاث" : "Furniture", "Cleaning" => ar ? "نظافة" : "Cleaning", "Pest" => ar ? "مكافحة حشرات" : "Pest control", "Safety" => ar ? "سلامة" : "Safety", _ => ar ? "أخرى" : "Other" };
        public static string TicketStatusLabel(string s, bool ar) => s switch { "Open" => ar ? "🟠 مفتوح" : "🟠 Open", "InProgress" => ar ? "🔵 قيد التنفيذ" : "🔵 In progress", "Closed" => ar ? "✅ مغلق" : "✅ Closed", _ => s };
        public static string ConditionLabel(string c, bool ar) => c switch { "Good" => ar ? "✅ سليمة" : "✅ Good", "Cleaning" => ar ? "🧹 تحتاج تنظيفاً" : "🧹 Needs cleaning", "Damaged" => ar ? "💥 بها تلفيات" : "💥 Damaged", _ => c };
        /// <summary>
        /// Any other status, including the NULL stored for charge-free checkouts once T has read
        /// it, shows as blank. Rejected means the company bears the damage.
        /// </summary>
        public static string DedLabel(string s, bool ar) => s switch
        {
            "Pending" => ar ? "⏳ بانتظار الاعتماد" : "⏳ Awaiting approval",
            "Approved" => ar ? "✅ معتمد" : "✅ Approved",
            "Rejected" => ar ? "❌ مرفوض (على الشركة)" : "❌ Rejected (company)",
            _ => ""
        };

        /// <summary>
        /// Null, DBNull, or a value that cannot be read as a date gives null. This conversion uses
        /// the current culture, not Inv.
        /// </summary>
        public static DateTime? Dt(object o)
        {
            if (o == null || o == DBNull.Value) return null;
            try { return Convert.ToDateTime(o); } catch { return null; }
        }

        /// <summary>
        /// Returns a quoted yyyy-MM-dd literal, or an unquoted NULL, ready to drop into SQL;
        /// DS(null) gives NULL.
        /// </summary>
        private static string DS(DateTime? d) => d.HasValue ? $"'{d.Value.ToString("yyyy-MM-dd", Inv)}'" : "NULL";

        /// <summary>
        /// Sums beds in non-deleted rooms that are not Closed, on non-deleted sites that are active
        /// or have a NULL flag. Rooms under Maintenance still count, a NULL bed count adds 0, and
        /// any failure returns 0.
        /// </summary>
        public static int CountedBeds() // السعة المتاحة للإسكان (مواقع/غرف نشطة)
        {
            try
            {
                EnsureLocal();
                return DatabaseHelper.ExecuteScalar<int>($@"SELECT ISNULL(SUM(ISNULL(r.beds,0)),0) FROM camp_rooms r JOIN camp_sites s ON s.code = r.site_code
                    WHERE {NotDel("r.")} AND {NotDel("s.")} AND ISNULL(r.status,'') <> 'Closed' AND ISNULL(s.is_active,1) = 1");
            }
            catch { return 0; }
        }

        public static (string Code, string Error) SaveSite(SyncService sync, string code, string name, string type, string location, string project, string manager, bool active, string notes, bool ar)
        {
            EnsureLocal();
            if (name.Trim().Length == 0) return ("", ar ? "اكتب اسم الموقع." : "Enter the site name.");
            // The name must be unique among non-deleted sites, apart from this site's own code, so
            // saving an existing site under its current name passes.
            if (DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM camp_sites WHERE {NotDel()} AND name = N'{S(name.Trim())}' AND code <> N'{S(code)}'") > 0)
                return ("", ar ? "اسم الموقع مستخدم." : "The site name is already used.");
            // isNew is decided only after the checks, so a rejected save inserts nothing.
            bool isNew = code.Length == 0;
            if (isNew)
            {
                code = NewCode("CMS");
                // Inserts a row holding only the code and the audit columns. The single UPDATE
                // that follows then fills the fields for both new and existing sites.
                DatabaseHelper.ExecuteNonQuery($"INSERT INTO camp_sites (code, {MetaCols}) VALUES (N'{code}', {MetaVals})");
            }
            // Text is cut to the column widths. The modified stamp is written even on a newly
            // inserted row.
            DatabaseHelper.ExecuteNonQuery($@"UPDATE camp_sites SET name = N'{S(Cut(name.Trim(), 150))}', site_type = N'{S(type)}', location = N'{S(Cut(location, 200))}', project_code = N'{S(project.Trim())}',
                manager_emp = N'{S(manager)}', is_active = {(active ? 1 : 0)}, notes = N'{S(Cut(notes, 500))}', modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
            // Pushed after the UPDATE, so the synced row carries its final values.
            Push(sync, "camp_sites", code, isNew);
            return (code, "");
        }

        public static (string Code, string Error) SaveRoom(SyncService sync, string code, string site, string roomNo, string block, string floor, int beds, string category, string status, string notes, bool ar)
        {
            EnsureLocal();
            // A room needs a site and a non-blank room number; the number is saved trimmed.
            if (site.Length == 0 || roomNo.Trim().Length == 0) return ("", ar ? "اختر الموقع واكتب رقم الغرفة." : "Choose the site and enter the room number.");
            if (beds < 1) return ("", ar ? "عدد الأسرّة 1 على الأقل." : "A room needs at least 1 bed.");
            // Room numbers are unique per site and block, and a NULL block counts as empty. So
            // "101" in block A and "101" in block B can both exist, but not "101" twice in the
            // same block.
            if (DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM camp_rooms WHERE {NotDel()} AND site_code = N'{S(site)}' AND room_no = N'{S(roomNo.Trim())}' AND ISNULL(block,'') = N'{S(block.Trim())}' AND code <> N'{S(code)}'") > 0)
                return ("", ar ? "رقم الغرفة مكرر فى الموقع نفسه." : "The room number is already used in this site.");
            if (code.Length > 0)
            {
                // Takes the highest active bed number rather than the count. With beds 1 and 3
                // occupied, the room can shrink to 3 beds but not to 2, because bed 3 would then
                // lie outside the room.
                int maxBed = DatabaseHelper.ExecuteScalar<int>($"SELECT ISNULL(MAX(bed_no),0) FROM camp_allocations WHERE room_code = N'{S(code)}' AND status = 'Active' AND {NotDel()}");
                if (maxBed > beds) return ("", ar ? $"السرير رقم {maxBed} مشغول — لا يمكن تقليل الأسرّة عن {maxBed}." : $"Bed {maxBed} is occupied — beds cannot be fewer than {maxBed}.");
            }
            bool isNew = code.Length == 0;
            if (isNew)
            {
                // Only reached after every check has passed, so a failed save creates no room.
                code = NewCode("CMR");
                DatabaseHelper.ExecuteNonQuery($"INSERT INTO camp_rooms (code, {MetaCols}) VALUES (N'{code}', {MetaVals})");
            }
            DatabaseHelper.ExecuteNonQuery($@"UPDATE camp_rooms SET site_code = N'{S(site)}', room_no = N'{S(Cut(roomNo.Trim(), 30))}', block = N'{S(Cut(block.Trim(), 60))}', floor_no = N'{S(Cut(floor, 20))}',
                beds = {beds}, category = N'{S(category)}', status = N'{S(status)}', notes = N'{S(Cut(notes, 500))}', modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
            Push(sync, "camp_rooms", code, isNew);
            return (code, "");
        }

        // إضافة غرف دفعة واحدة (نطاق أرقام)
        public static (int Count, string Error) AddRoomsBulk(SyncService sync, string site, string block, string floor, int from, int to, int beds, string category, bool ar)
        {
            // The range starts at 1 and covers at most 500 numbers: 101 to 600 is accepted, and
            // 101 to 601 is rejected.
            if (site.Length == 0 || from < 1 || to < from || to - from > 499) return (0, ar ? "تحقق من الموقع ومدى الأرقام (حتى 500 غرفة)." : "Check the site and number range (up to 500 rooms).");
            int n = 0;
            // Each number is saved through SaveRoom as an Active room with no notes. Numbers that
            // fail, for example because they already exist, are skipped without a message, so the
            // count can be smaller than the range while the error stays empty.
            for (int no = from; no <= to; no++)
                if (SaveRoom(sync, "", site, no.ToString(Inv), block, floor, beds, category, "Active", "", ar).Error.Length == 0) n++;
            return (n, "");
        }

        public static DataTable Rooms(string site)
        {
            EnsureLocal();
            // occupied counts the room's active, non-deleted allocations. The order is block, then
            // the room number as an integer so "2" comes before "10", then as text. Non-numeric
            // numbers cast to NULL, and SQL Server sorts NULLs first in ascending order.
            return DatabaseHelper.ExecuteQuery($@"SELECT r.*, (SELECT COUNT(*) FROM camp_allocations a WHERE a.room_code = r.code AND a.status = 'Active' AND {NotDel("a.")}) AS occupied
                FROM camp_rooms r WHERE {NotDel("r.")} AND r.site_code = N'{S(site)}' ORDER BY r.block, TRY_CAST(r.room_no AS INT), r.room_no");
        }

        // أول سرير فارغ فى الغرفة (0 إن امتلأت)
        public static int FreeBed(string room)
        {
            // The bed count bounds the search; bed numbers above it in active allocations are
            // ignored.
            int beds = DatabaseHelper.ExecuteScalar<int>($"SELECT TOP 1 ISNULL(beds,0) FROM camp_rooms WHERE code = N'{S(room)}'");
            var taken = DatabaseHelper.ExecuteQuery($"SELECT bed_no FROM camp_allocations WHERE room_code = N'{S(room)}' AND status = 'Active' AND {NotDel()}").Rows.Cast<DataRow>().Select(r => I(r["bed_no"])).ToHashSet();
            // Returns the lowest number from 1 to beds that no active allocation holds. With 4
            // beds and beds 1 and 3 taken, it returns 2; with all four taken, it returns 0.
            for (int b = 1; b <= beds; b++) if (!taken.Contains(b)) return b;
            return 0;
        }

        // يحدّث موقع السكن فى ملف الموظف ويدفعه للمزامنة
        private static void SetEmployeeHousing(SyncService sync, string emp, string location)
        {
            try
            {
                // A non-empty location sets accommodation_type to "Company" and stores the site
                // name cut to 100 characters. An empty location clears both fields. Errors are
                // swallowed, so a failure here leaves the allocation change that was already
                // written in place.
                DatabaseHelper.ExecuteNonQuery($"UPDATE employees SET accommodation_type = N'{(location.Length > 0 ? "Company" : "")}', accommodation_location = N'{S(Cut(location, 100))}' WHERE emp_code = N'{S(emp)}'");
                ExcelImportHelper.PushRow(sync, "employees", $"emp_code = N'{S(emp)}'", false, new() { ["emp_code"] = emp }, 0);
            }
            catch { }
        }

        public static (string Message, bool Ok) Allocate(SyncService sync, string emp, string room, int bed, DateTime checkIn, string notes, bool ar, string reason = "")
        {
            EnsureLocal();
            if (emp.Length == 0) return (ar ? "اختر الموظف." : "Choose the employee.", false);
            // The room must not be deleted and must join to its site. The site's deleted flag is
            // not checked here, and a NULL is_active counts as active.
            var r = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 r.*, s.name AS site_name, ISNULL(s.is_active,1) AS site_active FROM camp_rooms r JOIN camp_sites s ON s.code = r.site_code WHERE r.code = N'{S(room)}' AND {NotDel("r.")}");
            if (r.Rows.Count == 0) return (ar ? "اختر الغرفة." : "Choose the room.", false);
            var row = r.Rows[0];
            // Rooms in Maintenance or Closed status, or on an inactive site, refuse new occupants.
            if (T(row["status"]) != "Active" || I(row["site_active"]) == 0) return (ar ? "الغرفة غير متاحة (صيانة/مغلقة) أو الموقع غير فعّال." : "The room is not available (maintenance/closed) or the site is inactive.", false);
            // A bed of 0 or less asks for automatic choice of the lowest free bed.
            if (bed <= 0) bed = FreeBed(room);
            // Rejects an automatic choice in a full room, and any explicit bed beyond the room's
            // capacity: with 4 beds, bed 5 fails.
            if (bed <= 0 || bed > I(row["beds"])) return (ar ? "لا يوجد سرير فارغ فى هذه الغرفة." : "There is no free bed in this room.", false);
            // An explicit bed already held by another active allocation is refused. This includes
            // the employee's own current bed, which Transfer blocks earlier with a clearer
            // message.
            if (DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM camp_allocations WHERE room_code = N'{S(room)}' AND bed_no = {bed} AND status = 'Active' AND {NotDel()}") > 0)
                return (ar ? $"السرير {bed} مشغول." : $"Bed {bed} is occupied.", false);
            string prev = "";
            // Every active allocation of the employee ends on the new check-in date with a "moved"
            // note added, the notes capped at 500 characters. So an employee holds at most one
            // active bed after this method.
            foreach (DataRow a in DatabaseHelper.ExecuteQuery($"SELECT code FROM camp_allocations WHERE emp_code = N'{S(emp)}' AND status = 'Active' AND {NotDel()}").Rows)
            {
                // When several allocations end here, prev keeps the last one read, and only that
                // one is linked as the source of the move.
                prev = T(a["code"]);
                DatabaseHelper.ExecuteNonQuery($@"UPDATE camp_allocations SET status = N'Ended', check_out = '{checkIn:yyyy-MM-dd}', notes = LEFT(ISNULL(notes,'') + N' — {S(ar ? "نُقل" : "Moved")}', 500),
                    modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(T(a["code"]))}'");
                Push(sync, "camp_allocations", T(a["code"]), false);
            }
            string code = NewCode("CMA");
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO camp_allocations (code, site_code, room_code, bed_no, emp_code, check_in, status, notes, done_by, {MetaCols})
                VALUES (N'{code}', N'{S(T(row["site_code"]))}', N'{S(room)}', {bed}, N'{S(emp)}', '{checkIn:yyyy-MM-dd}', N'Active', N'{S(Cut(notes, 500))}', N'{S(Cut(Who, 100))}', {MetaVals})");
            // from_alloc and move_reason are written only when an earlier allocation was ended.
            // This link is what the Transfers report joins on. A plain Allocate call passes an
            // empty reason.
            if (prev.Length > 0) DatabaseHelper.ExecuteNonQuery($"UPDATE camp_allocations SET from_alloc = N'{S(prev)}', move_reason = N'{S(Cut(reason, 200))}' WHERE code = N'{code}'");
            Push(sync, "camp_allocations", code, true);
            // The employee's housing location becomes the site name, not the room.
            SetEmployeeHousing(sync, emp, T(row["site_name"]));
            return (ar ? $"✅ أُسكن الموظف — الغرفة {T(row["room_no"])} السرير {bed}" : $"✅ Allocated — room {T(row["room_no"])} bed {bed}", true);
        }

        public static (string Message, bool Ok) Vacate(SyncService sync, string allocation, DateTime checkOut, string notes, bool ar)
        {
            var r = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM camp_allocations WHERE code = N'{S(allocation)}' AND {NotDel()}");
            // Only an active, non-deleted allocation can be vacated; an unknown code and an ended
            // allocation get the same message.
            if (r.Rows.Count == 0 || T(r.Rows[0]["status"]) != "Active") return (ar ? "الإسكان غير نشط." : "The allocation is not active.", false);
            // Ends the allocation without recording condition, keys or damage. The note is added
            // after " | " only when it is non-empty, and the notes are capped at 500 characters.
            DatabaseHelper.ExecuteNonQuery($@"UPDATE camp_allocations SET status = N'Ended', check_out = '{checkOut:yyyy-MM-dd}', notes = LEFT(ISNULL(notes,'') + CASE WHEN N'{S(notes)}' = '' THEN '' ELSE N' | {S(notes)}' END, 500),
                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(allocation)}'");
            Push(sync, "camp_allocations", allocation, false);
            SetEmployeeHousing(sync, T(r.Rows[0]["emp_code"]), "");
            return (ar ? "✅ أُخلى السرير" : "✅ Bed vacated", true);
        }

        public static DataTable Occupants(string site, bool ar)
        {
            string nameCol = ar ? "e.full_name_ar" : "e.full_name_en";
            // The name comes from the chosen language column, then English, then Arabic when
            // blank; ee falls back from ee_no to emp_code. LEFT JOINs keep allocations whose room
            // or employee row is missing.
            return DatabaseHelper.ExecuteQuery($@"SELECT a.code, a.room_code, r.room_no, r.block, a.bed_no, a.emp_code, ISNULL(NULLIF(e.ee_no,''), a.emp_code) AS ee,
                    ISNULL(NULLIF({nameCol},''), ISNULL(e.full_name_en, e.full_name_ar)) AS ename, a.check_in, ISNULL(e.emp_status,'') AS emp_status
                FROM camp_allocations a LEFT JOIN camp_rooms r ON r.code = a.room_code LEFT JOIN employees e ON e.emp_code = a.emp_code
                WHERE a.site_code = N'{S(site)}' AND a.status = 'Active' AND {NotDel("a.")} ORDER BY r.block, TRY_CAST(r.room_no AS INT), r.room_no, a.bed_no");
        }

        // موظفون انتهت خدمتهم وما زالوا يشغلون سريراً — ليتم إخلاؤهم
        public static DataTable EndedStillHoused(bool ar)
        {
            string nameCol = ar ? "e.full_name_ar" : "e.full_name_en";
            string ended;
            try
            {
                // Checks whether a terminations table can be queried. If it can, the ended test
                // comes from ItAssetsSchema.EndedSql. If either call throws, the built-in test
                // treats is_active false, or a Terminated, Resigned or Inactive status, as ended.
                DatabaseHelper.ExecuteScalar<int>("SELECT TOP 1 1 FROM terminations");
                ended = ItAssetsSchema.EndedSql("e.");
            }
            catch { ended = "(ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_active)),'1') IN ('0','false') OR ISNULL(e.emp_status,'') IN ('Terminated','Resigned','Inactive'))"; }
            // The inner JOIN to employees leaves out allocations with no matching employee row.
            return DatabaseHelper.ExecuteQuery($@"SELECT a.code, s.name AS site_name, r.room_no, a.bed_no, ISNULL(NULLIF(e.ee_no,''), a.emp_code) AS ee,
                    ISNULL(NULLIF({nameCol},''), ISNULL(e.full_name_en, e.full_name_ar)) AS ename, ISNULL(e.emp_status,'') AS emp_status, a.check_in
                FROM camp_allocations a JOIN employees e ON e.emp_code = a.emp_code LEFT JOIN camp_sites s ON s.code = a.site_code LEFT JOIN camp_rooms r ON r.code = a.room_code
                WHERE a.status = 'Active' AND {NotDel("a.")} AND {ended} ORDER BY s.name, r.room_no");
        }

        public static DataTable Summary()
        {
            EnsureLocal();
            // Deleted sites are left out and inactive ones are kept with their flag. beds leaves
            // out Closed rooms but counts Maintenance rooms. open_tickets counts tickets whose
            // status is anything but Closed.
            return DatabaseHelper.ExecuteQuery($@"SELECT s.code, s.name, s.site_type, s.project_code, ISNULL(s.is_active,1) AS is_active,
                    (SELECT COUNT(*) FROM camp_rooms r WHERE r.site_code = s.code AND {NotDel("r.")}) AS rooms,
                    (SELECT ISNULL(SUM(ISNULL(r.beds,0)),0) FROM camp_rooms r WHERE r.site_code = s.code AND {NotDel("r.")} AND ISNULL(r.status,'') <> 'Closed') AS beds,
                    (SELECT COUNT(*) FROM camp_allocations a WHERE a.site_code = s.code AND a.status = 'Active' AND {NotDel("a.")}) AS occupied,
                    (SELECT COUNT(*) FROM camp_tickets t WHERE t.site_code = s.code AND t.status <> 'Closed' AND {NotDel("t.")}) AS open_tickets
                FROM camp_sites s WHERE {NotDel("s.")} ORDER BY s.name");
        }

        // ========================= الصيانة / التفتيش =========================

        public static (string Message, bool Ok) AddTicket(SyncService sync, string site, string room, string kind, string category, string description, string priority, DateTime date, bool ar)
        {
            EnsureLocal();
            // The room is optional, so a ticket can concern a whole site.
            if (site.Length == 0 || description.Trim().Length == 0) return (ar ? "اختر الموقع واكتب الوصف." : "Choose the site and enter the description.", false);
            string code = NewCode("CMT");
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO camp_tickets (code, site_code, room_code, kind, category, description, priority, status, reported_date, reported_by, {MetaCols})
                VALUES (N'{code}', N'{S(site)}', N'{S(room)}', N'{S(kind)}', N'{S(category)}', N'{S(Cut(description.Trim(), 1000))}', N'{S(priority)}', N'Open', '{date:yyyy-MM-dd}', N'{S(Cut(Who, 100))}', {MetaVals})");
            Push(sync, "camp_tickets", code, true);
            // Only a High-priority Maintenance ticket tied to a room changes its status. The WHERE
            // clause limits the change to rooms that are Active, so rooms already in Maintenance
            // or Closed keep their status, although the room row is still pushed.
            if (kind == "Maintenance" && room.Length > 0 && priority == "High")
            { // طلب صيانة عالى الأولوية يحوّل الغرفة المتاحة إلى الصيانة
                DatabaseHelper.ExecuteNonQuery($"UPDATE camp_rooms SET status = N'Maintenance', modified_date = GETDATE() WHERE code = N'{S(room)}' AND status = 'Active'");
                Push(sync, "camp_rooms", room, false);
            }
            return (ar ? "✅ سُجِّل الطلب" : "✅ Ticket recorded", true);
        }

        public static (string Message, bool Ok) UpdateTicket(SyncService sync, string code, string status, decimal cost, string result, string action, bool ar)
        {
            // The current row is read before the UPDATE so that its old status and kind can be
            // compared afterwards.
            var ex = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM camp_tickets WHERE code = N'{S(code)}' AND {NotDel()}");
            if (ex.Rows.Count == 0) return (ar ? "الطلب غير موجود." : "Ticket not found.", false);
            // closing is true only on the change into Closed. closed_date and closed_by are
            // therefore stamped once, and saving an already Closed ticket again keeps the first
            // stamp.
            bool closing = status == "Closed" && T(ex.Rows[0]["status"]) != "Closed";
            // cost, result and action_taken are overwritten on every save, whatever the status.
            DatabaseHelper.ExecuteNonQuery($@"UPDATE camp_tickets SET status = N'{S(status)}', cost = {cost.ToString(Inv)}, result = N'{S(result)}', action_taken = N'{S(Cut(action, 1000))}'
                {(closing ? ", closed_date = CAST(GETDATE() AS DATE), closed_by = N'" + S(Cut(Who, 100)) + "'" : "")}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
            Push(sync, "camp_tickets", code, false);
            // The notification goes out only when the status actually changes.
            if (status != T(ex.Rows[0]["status"])) CampMobileReports.NotifyAsync(code, status, action);
            string room = T(ex.Rows[0]["room_code"]); // إن لم تبق طلبات صيانة عالية مفتوحة فى الغرفة تعود متاحة
            // Runs when a room's Maintenance ticket closes, whatever that ticket's priority. The
            // room returns to Active only if no other open High-priority Maintenance ticket
            // remains and the room is still in Maintenance; Closed rooms stay closed.
            if (closing && room.Length > 0 && T(ex.Rows[0]["kind"]) == "Maintenance" && DatabaseHelper.ExecuteScalar<int>(
                $"SELECT COUNT(*) FROM camp_tickets WHERE room_code = N'{S(room)}' AND kind = 'Maintenance' AND priority = 'High' AND status <> 'Closed' AND code <> N'{S(code)}' AND {NotDel()}") == 0)
            {
                DatabaseHelper.ExecuteNonQuery($"UPDATE camp_rooms SET status = N'Active', modified_date = GETDATE() WHERE code = N'{S(room)}' AND status = 'Maintenance'");
                Push(sync, "camp_rooms", room, false);
            }
            return (ar ? "✅ حُدِّث الطلب" : "✅ Ticket updated", true);
        }

        /// <summary>
        /// Holds the check-out details for CheckOut. The defaults are today, keys returned, Good
        /// condition and no charge to the employee.
        /// </summary>
        public sealed class Checkout
        {
            public string Allocation = "";
            public DateTime Date = DateTime.Today;
            public bool KeysReturned = true;
            public string Condition = "Good";
            public string DamageDesc = "";
            /// <summary>
            /// Must not be negative, and must be above zero when ChargeEmployee is set.
            /// </summary>
            public decimal DamageAmount;
            /// <summary>
            /// When set, CheckOut stores ded_status Pending, which puts the line in HR's approve,
            /// reject and reverse flow. When it is not set, ded_status is NULL.
            /// </summary>
            public bool ChargeEmployee;
            public string Notes = "";
        }

        // نقل الموظف من غرفة/سرير لآخر مع حفظ السبب والإسكان السابق
        public static (string Message, bool Ok) Transfer(SyncService sync, string emp, string room, int bed, DateTime date, string reason, bool ar)
        {
            EnsureLocal();
            if (emp.Length == 0) return (ar ? "اختر الموظف." : "Choose the employee.", false);
            // A reason is required here, unlike in Allocate, because it is saved as move_reason on
            // the new allocation.
            if (reason.Trim().Length == 0) return (ar ? "اكتب سبب النقل." : "Enter the transfer reason.", false);
            // Only one active allocation is read, and Allocate ends every active one.
            var cur = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 code, room_code, bed_no, check_in FROM camp_allocations WHERE emp_code = N'{S(emp)}' AND status = 'Active' AND {NotDel()}");
            if (cur.Rows.Count == 0) return (ar ? "الموظف غير مُسكَن. استخدم «إسكان موظف»." : "The employee is not housed. Use «Allocate».", false);
            // Refuses a move to the same place: with the current bed being room R bed 2, asking
            // for room R with bed 0 or bed 2 is rejected, while room R bed 3 is accepted.
            if (T(cur.Rows[0]["room_code"]) == room && (bed <= 0 || bed == I(cur.Rows[0]["bed_no"]))) return (ar ? "اختر غرفة أو سريراً غير الحالى." : "Choose a different room or bed.", false);
            // The move date must not come before the current check-in, because Allocate writes it
            // as that allocation's check-out.
            if (Dt(cur.Rows[0]["check_in"]) is DateTime ci && date.Date < ci.Date) return (ar ? $"تاريخ النقل قبل تاريخ الدخول الحالى ({ci:yyyy-MM-dd})." : $"The transfer date is before the current check-in ({ci:yyyy-MM-dd}).", false);
            // Allocate ends the current allocation on this date, inserts the new one, and links it
            // through from_alloc.
            return Allocate(sync, emp, room, bed, date, "", ar, reason.Trim());
        }

        public static DataTable Transfers(DateTime from, DateTime to, bool ar)
        {
            EnsureLocal();
            string nameCol = ar ? "e.full_name_ar" : "e.full_name_en";
            // The inner JOIN on from_alloc keeps only allocations that replaced an earlier one.
            // BETWEEN on the DATE check_in includes both ends of the range.
            return DatabaseHelper.ExecuteQuery($@"SELECT a.code, a.check_in, ISNULL(NULLIF(e.ee_no,''), a.emp_code) AS ee, ISNULL(NULLIF({nameCol},''), ISNULL(e.full_name_en, e.full_name_ar)) AS ename,
                    ps.name AS from_site, pr.room_no AS from_room, p.bed_no AS from_bed, s.name AS to_site, r.room_no AS to_room, a.bed_no AS to_bed, a.move_reason, a.done_by
                FROM camp_allocations a
                JOIN camp_allocations p ON p.code = a.from_alloc
                LEFT JOIN camp_sites s ON s.code = a.site_code LEFT JOIN camp_rooms r ON r.code = a.room_code
                LEFT JOIN camp_sites ps ON ps.code = p.site_code LEFT JOIN camp_rooms pr ON pr.code = p.room_code
                LEFT JOIN employees e ON e.emp_code = a.emp_code
                WHERE {NotDel("a.")} AND ISNULL(a.from_alloc,'') <> '' AND a.check_in BETWEEN {DS(from)} AND {DS(to)}
                ORDER BY a.check_in DESC, a.created_date DESC");
        }

        public static (string Message, bool Ok) CheckOut(SyncService sync, Checkout c, bool ar)
        {
            EnsureLocal();
            // The room number is joined in for the damage notification text.
            var r = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 a.*, r.room_no FROM camp_allocations a LEFT JOIN camp_rooms r ON r.code = a.room_code WHERE a.code = N'{S(c.Allocation)}' AND {NotDel("a.")}");
            if (r.Rows.Count == 0 || T(r.Rows[0]["status"]) != "Active") return (ar ? "الإسكان غير نشط." : "The allocation is not active.", false);
            var row = r.Rows[0];
            // A check-out before check-in is refused; a missing check-in skips this test.
            if (Dt(row["check_in"]) is DateTime ci && c.Date.Date < ci.Date) return (ar ? $"تاريخ الإخلاء قبل تاريخ الدخول ({ci:yyyy-MM-dd})." : $"The check-out date is before check-in ({ci:yyyy-MM-dd}).", false);
            // The checks run in this order: non-negative amount, a positive amount when charging,
            // then a description when Damaged.
            if (c.DamageAmount < 0) return (ar ? "مبلغ التلفيات لا يكون سالباً." : "The damage amount cannot be negative.", false);
            if (c.ChargeEmployee && c.DamageAmount <= 0) return (ar ? "أدخل مبلغ التلفيات الذى يتحمّله الموظف." : "Enter the damage amount the employee bears.", false);
            if (c.Condition == "Damaged" && c.DamageDesc.Trim().Length == 0) return (ar ? "اكتب وصف التلفيات." : "Describe the damage.", false);
            var emp = T(row["emp_code"]); var room = T(row["room_code"]);
            // One UPDATE ends the allocation and records keys, condition and damage together.
            // ded_status becomes Pending only when the employee is charged, so uncharged damage
            // never shows in the Pending list. The new note is cut to 200 characters and the total
            // to 500.
            DatabaseHelper.ExecuteNonQuery($@"UPDATE camp_allocations SET status = N'Ended', check_out = {DS(c.Date)}, keys_returned = {(c.KeysReturned ? 1 : 0)}, room_condition = N'{S(c.Condition)}',
                damage_desc = N'{S(Cut(c.DamageDesc.Trim(), 300))}', damage_amount = {c.DamageAmount.ToString(Inv)}, ded_status = {(c.ChargeEmployee ? "N'Pending'" : "NULL")},
                notes = LEFT(ISNULL(notes,'') + CASE WHEN N'{S(c.Notes)}' = '' THEN '' ELSE N' | {S(Cut(c.Notes, 200))}' END, 500),
                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(c.Allocation)}'");
            Push(sync, "camp_allocations", c.Allocation, false);
            SetEmployeeHousing(sync, emp, "");
            string extra = "";
            // Damage opens a Normal-priority Furniture ticket through CreateTicket, which does not
            // change room status. So the room stays available unless someone raises a High ticket
            // later.
            if (c.Condition == "Damaged" && room.Length > 0)
            {
                CreateTicket(sync, T(row["site_code"]), room, "Maintenance", "Furniture", (ar ? "تلفيات عند الإخلاء: " : "Damage at check-out: ") + c.DamageDesc.Trim(), "Normal", c.Date);
                extra = ar ? " — فُتح طلب صيانة للغرفة" : " — a maintenance ticket was opened";
            }
            if (!c.KeysReturned) extra += ar ? " — المفاتيح لم تُسلَّم" : " — keys not returned";
            // The employee receives an Arabic notification giving the room, the amount and the
            // date, tagged "Camp" with the allocation code. The text states that nothing comes off
            // the salary before HR approval.
            if (c.ChargeEmployee && emp.Length > 0)
                WorkflowEngine.InsertNotification(emp, "تلفيات مسجَّلة عليك عند الإخلاء", $"الغرفة {T(row["room_no"])} — {c.DamageAmount:N2} بتاريخ {c.Date:yyyy-MM-dd}. لا يُخصم من الراتب إلا بعد اعتماد الموارد البشرية.", "Camp", c.Allocation);
            return ((c.ChargeEmployee ? (ar ? "✅ أُخلى السرير — التلفيات بانتظار اعتماد الموارد البشرية" : "✅ Checked out — damages await HR approval") : (ar ? "✅ أُخلى السرير" : "✅ Checked out")) + extra, true);
        }

        /// <summary>
        /// Inserts an Open ticket without checks or room-status changes and returns its code, which
        /// RecordInspection stores on the failed line.
        /// </summary>
        private static string CreateTicket(SyncService sync, string site, string room, string kind, string category, string description, string priority, DateTime date)
        {
            string code = NewCode("CMT");
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO camp_tickets (code, site_code, room_code, kind, category, description, priority, status, reported_date, reported_by, {MetaCols})
                VALUES (N'{code}', N'{S(site)}', N'{S(room)}', N'{S(kind)}', N'{S(category)}', N'{S(Cut(description, 1000))}', N'{S(priority)}', N'Open', {DS(date)}, N'{S(Cut(Who, 100))}', {MetaVals})");
            Push(sync, "camp_tickets", code, true);
            return code;
        }

        /// <summary>
        /// Returns null for an unknown or deleted allocation. The room number and site name are
        /// joined in for the deduction notes.
        /// </summary>
        private static DataRow DamageRow(string code)
        {
            var r = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 a.*, r.room_no, s.name AS site_name FROM camp_allocations a LEFT JOIN camp_rooms r ON r.code = a.room_code LEFT JOIN camp_sites s ON s.code = a.site_code WHERE a.code = N'{S(code)}' AND {NotDel("a.")}");
            return r.Rows.Count > 0 ? r.Rows[0] : null;
        }

        public static DataTable Damages(string status, bool ar)
        {
            EnsureLocal();
            string nameCol = ar ? "e.full_name_ar" : "e.full_name_en";
            return DatabaseHelper.ExecuteQuery($@"SELECT a.code, a.check_out, a.emp_code, ISNULL(NULLIF(e.ee_no,''), a.emp_code) AS ee, ISNULL(NULLIF({nameCol},''), ISNULL(e.full_name_en, e.full_name_ar)) AS ename,
                    s.name AS site_name, r.room_no, a.damage_desc, a.damage_amount, a.ded_status, a.ded_month, a.deduction_code, a.keys_returned
                FROM camp_allocations a LEFT JOIN camp_rooms r ON r.code = a.room_code LEFT JOIN camp_sites s ON s.code = a.site_code LEFT JOIN employees e ON e.emp_code = a.emp_code
                WHERE {NotDel("a.")} AND ISNULL(a.ded_status,'') = N'{S(status)}' ORDER BY a.check_out DESC");
        }

        // اعتماد الموارد البشرية: يحوّل التلفيات إلى خصم على الراتب عبر خط الخصومات القائم (Employee_Deduction)
        public static (string Message, bool Ok) ApproveDamage(SyncService sync, string code, int dedTypeId, DateTime month, bool ar)
        {
            var row = DamageRow(code);
            // Only Pending lines can be approved, so approving twice or approving a rejected line
            // is refused.
            if (row == null || T(row["ded_status"]) != "Pending") return (ar ? "البند ليس بانتظار الاعتماد." : "The line is not pending approval.", false);
            if (dedTypeId <= 0) return (ar ? "اختر نوع الخصم." : "Choose the deduction type.", false);
            // Any day of the chosen month becomes that month's first and last days; in a leap-year
            // February, the last day is the 29th. The deduction applies to that one month only.
            var first = new DateTime(month.Year, month.Month, 1); var last = first.AddMonths(1).AddDays(-1);
            // The next deduction code is the largest numeric code plus one. Non-numeric codes are
            // ignored by TRY_CAST, and an empty table gives 1.
            int id = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(TRY_CAST(code AS INT)), 0) + 1 FROM employee_deductions");
            string ddCode = id.ToString(Inv);
            string notes = Cut($"Camp {T(row["site_name"])} {T(row["room_no"])} — {T(row["damage_desc"])}", 200);
            // Writes a single active deduction with is_recurring 0 and percentage 0 for the damage
            // amount, dated to the chosen month. The employee code goes into emp_id exactly as
            // stored.
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO employee_deductions
                (code, emp_id, deduction_type_id, amount, percentage, effective_from, effective_to, is_recurring, is_active, notes, company_id, created_by, created_date, Iding, pc_nm)
                VALUES (N'{ddCode}', N'{S(T(row["emp_code"]))}', {dedTypeId}, {D(row["damage_amount"]).ToString(Inv)}, 0, {DS(first)}, {DS(last)}, 0, 1, N'{S(notes)}',
                 {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Cut(Environment.MachineName, 35))}')");
            ExcelImportHelper.PushRow(sync, "employee_deductions", $"code = N'{ddCode}'", true, new() { ["code"] = ddCode }, 0);
            // Saves the deduction code and month so that ReverseDamage can find and check the
            // deduction later.
            DatabaseHelper.ExecuteNonQuery($@"UPDATE camp_allocations SET ded_status = N'Approved', deduction_code = N'{ddCode}', ded_month = {DS(first)}, ded_by = N'{S(Cut(Who, 100))}',
                ded_date = CAST(GETDATE() AS DATE), modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
            Push(sync, "camp_allocations", code, false);
            return ((ar ? "✅ اعتُمد الخصم لشهر " : "✅ Deduction approved for ") + first.ToString("yyyy-MM"), true);
        }

        public static (string Message, bool Ok) RejectDamage(SyncService sync, string code, bool ar)
        {
            var row = DamageRow(code);
            // Rejecting also requires Pending. It creates no deduction and only records who made
            // the decision and when.
            if (row == null || T(row["ded_status"]) != "Pending") return (ar ? "البند ليس بانتظار الاعتماد." : "The line is not pending approval.", false);
            DatabaseHelper.ExecuteNonQuery($"UPDATE camp_allocations SET ded_status = N'Rejected', ded_by = N'{S(Cut(Who, 100))}', ded_date = CAST(GETDATE() AS DATE), modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
            Push(sync, "camp_allocations", code, false);
            return (ar ? "رُفض الخصم — التلفيات على الشركة" : "Rejected — the damage goes to the company", true);
        }

        // التراجع عن اعتماد خصم لم يصدر بشأنه مسير رواتب بعد
        public static (string Message, bool Ok) ReverseDamage(SyncService sync, string code, bool ar)
        {
            var row = DamageRow(code);
            if (row == null || T(row["ded_status"]) != "Approved") return (ar ? "البند غير معتمد." : "The line is not approved.", false);
            // Refused once a payslip exists for the employee in the deduction month. With no
            // ded_month, this check is skipped.
            if (Dt(row["ded_month"]) is DateTime dm && ProSchema.PayslipExists(T(row["emp_code"]), dm)) return (ar ? $"صدر راتب الموظف لشهر {dm:yyyy-MM} والخصم داخل فيه. عالج الفرق فى مسير لاحق." : $"The employee's {dm:yyyy-MM} salary was already issued with this deduction. Settle it in a later payroll.", false);
            string ddCode = T(row["deduction_code"]);
            // The linked deduction is deactivated and flagged as deleted, not removed, and then
            // pushed. Without a stored code, this step is skipped.
            if (ddCode.Length > 0) { DatabaseHelper.ExecuteNonQuery($"UPDATE employee_deductions SET is_active = 0, is_deleted = 1 WHERE code = N'{S(ddCode)}'"); ExcelImportHelper.PushRow(sync, "employee_deductions", $"code = N'{S(ddCode)}'", false, new() { ["code"] = ddCode }, 0); }
            // Returns the line to Pending with the link and month cleared, so it can be approved
            // again for another month or rejected. ded_by and ded_date now record the reversal.
            DatabaseHelper.ExecuteNonQuery($@"UPDATE camp_allocations SET ded_status = N'Pending', deduction_code = N'', ded_month = NULL, ded_by = N'{S(Cut(Who, 100))}', ded_date = CAST(GETDATE() AS DATE),
                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
            Push(sync, "camp_allocations", code, false);
            return (ar ? "أُلغي الاعتماد — عاد البند بانتظار الاعتماد" : "Approval reversed — back to pending", true);
        }

        // ========================= تفتيش الموقع =========================

        // بنود افتراضية تُضاف مرة واحدة إن كانت قائمة البنود فارغة
        public static void SeedItems(SyncService sync)
        {
            EnsureLocal();
            // Seeds only when the table has no rows at all, deleted ones included. Once any item
            // has existed, the defaults are never inserted again.
            if (DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM camp_inspection_items") > 0) return;
            int n = 0;
            foreach (var item in DefaultItems)
            {
                // Sort orders run 10, 20, up to 120, leaving gaps for items added between them.
                var (code, a, e, cat) = item; n++;
                DatabaseHelper.ExecuteNonQuery($@"INSERT INTO camp_inspection_items (code, name_ar, name_en, category, sort_order, is_active, {MetaCols})
                    VALUES (N'{code}', N'{S(a)}', N'{S(e)}', N'{cat}', {n * 10}, 1, {MetaVals})");
                Push(sync, "camp_inspection_items", code, true);
            }
        }

        public static DataTable Items(bool activeOnly)
        {
            EnsureLocal();
            // A NULL is_active counts as active. Items are sorted by sort_order and then by Arabic
            // name.
            return DatabaseHelper.ExecuteQuery($"SELECT * FROM camp_inspection_items WHERE {NotDel()}" + (activeOnly ? " AND ISNULL(is_active,1) = 1" : "") + " ORDER BY sort_order, name_ar");
        }

        public static (string Code, string Error) SaveItem(SyncService sync, string code, string nameAr, string nameEn, string category, int sort, bool active, bool ar)
        {
            EnsureLocal();
            // Either name is enough. Unlike sites and rooms, item names are not checked for
            // duplicates.
            if (nameAr.Trim().Length == 0 && nameEn.Trim().Length == 0) return ("", ar ? "اكتب اسم البند." : "Enter the item name.");
            bool isNew = code.Length == 0;
            if (isNew)
            {
                // Generated item codes start "CIID", so they do not collide with the fixed CII01
                // to CII12 seed codes.
                code = NewCode("CII");
                DatabaseHelper.ExecuteNonQuery($"INSERT INTO camp_inspection_items (code, {MetaCols}) VALUES (N'{code}', {MetaVals})");
            }
            DatabaseHelper.ExecuteNonQuery($@"UPDATE camp_inspection_items SET name_ar = N'{S(Cut(nameAr.Trim(), 150))}', name_en = N'{S(Cut(nameEn.Trim(), 150))}', category = N'{S(category)}',
                sort_order = {sort}, is_active = {(active ? 1 : 0)}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
            Push(sync, "camp_inspection_items", code, isNew);
            return (code, "");
        }

        /// <summary>
        /// One checklist answer. A Result other than Pass, Fail or NA is dropped entirely by
        /// RecordInspection. Category decides the ticket category when the item fails.
        /// </summary>
        public sealed class InspLine
        {
            public string Item = "";
            public string Name = "";
            public string Category = "";
            public string Result = "Pass"; // Pass / Fail / NA
            public string Remark = "";
        }

        public static (string Message, bool Ok) RecordInspection(SyncService sync, string site, string room, DateTime date, string inspector, string notes, List<InspLine> lines, bool ar)
        {
            EnsureLocal();
            if (site.Length == 0) return (ar ? "اختر الموقع." : "Choose the site.", false);
            // NA lines are left out of the score and the counts but are still saved as lines
            // below.
            var rated = lines.Where(l => l.Result is "Pass" or "Fail").ToList();
            if (rated.Count == 0) return (ar ? "قيّم بنداً واحداً على الأقل." : "Rate at least one item.", false);
            var fail = rated.Where(l => l.Result == "Fail").ToList();
            // Every failure needs a remark, because the remark becomes part of the maintenance
            // ticket's description.
            if (fail.Any(l => l.Remark.Trim().Length == 0)) return (ar ? "اكتب ملاحظة لكل بند غير مطابق." : "Add a remark to every failed item.", false);
            int passed = rated.Count - fail.Count;
            // The score is the percentage passed, rounded to one decimal with banker's rounding.
            // With 10 rated lines and 3 failures it is 70.0; with 2 of 3 passed, 66.7; with 1 of
            // 16 passed, 6.25 becomes 6.2.
            decimal score = Math.Round(passed * 100m / rated.Count, 1);
            string code = NewCode("CMI");
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO camp_inspections (code, site_code, room_code, insp_date, inspector, total_items, passed, failed, score, result, notes, {MetaCols})
                VALUES (N'{code}', N'{S(site)}', N'{S(room)}', {DS(date)}, N'{S(Cut(inspector.Trim().Length > 0 ? inspector.Trim() : Who, 100))}', {rated.Count}, {passed}, {fail.Count},
                        {score.ToString(Inv)}, N'{(fail.Count == 0 ? "Pass" : "Fail")}', N'{S(Cut(notes, 500))}', {MetaVals})");
            Push(sync, "camp_inspections", code, true);
            int seq = 0;
            // seq counts only the saved lines, so line codes run code-01, code-02 and so on. D2
            // widens to three digits after 99 lines, and Cut keeps the code within 40 characters.
            foreach (var l in lines.Where(x => x.Result is "Pass" or "Fail" or "NA"))
            {
                seq++;
                string ticketCode = "";
                if (l.Result == "Fail")
                {
                    // Ticket categories come from TicketCats; any other item category becomes
                    // "Other".
                    string cat = TicketCats.Contains(l.Category) ? l.Category : "Other";
                    // The ticket is created before its line so that its code can be stored on the
                    // line. Each failure gets its own Normal-priority ticket, and an empty room
                    // makes it a site-level ticket.
                    ticketCode = CreateTicket(sync, site, room, "Maintenance", cat, (ar ? "بند تفتيش غير مطابق: " : "Failed inspection item: ") + l.Name
                        + " — " + l.Remark.Trim(), "Normal", date);
                }
                string lc = Cut(code + "-" + seq.ToString("D2", Inv), 40);
                DatabaseHelper.ExecuteNonQuery($@"INSERT INTO camp_inspection_lines (code, insp_code, item_code, item_name, result, remark, ticket_code, {MetaCols})
                    VALUES (N'{lc}', N'{code}', N'{S(l.Item)}', N'{S(Cut(l.Name, 150))}', N'{S(l.Result)}', N'{S(Cut(l.Remark.Trim(), 300))}', N'{S(ticketCode)}', {MetaVals})");
                Push(sync, "camp_inspection_lines", lc, true);
            }
            string msgAr = fail.Count == 0 ? $"✅ سُجِّل التفتيش — مطابق ({score}%)" : $"⚠ سُجِّل التفتيش — {fail.Count} بند غير مطابق ({score}%) وفُتح لكل منها طلب صيانة";
            string msgEn = fail.Count == 0 ? $"✅ Inspection recorded — passed ({score}%)" : $"⚠ Inspection recorded — {fail.Count} failed item(s) ({score}%), a maintenance ticket opened for each";
            return (ar ? msgAr : msgEn, true);
        }

        public static DataTable Inspections(DateTime from, DateTime to, string site)
        {
            EnsureLocal();
            return DatabaseHelper.ExecuteQuery($@"SELECT i.*, s.name AS site_name, r.room_no,
                    (SELECT COUNT(*) FROM camp_inspection_lines l JOIN camp_tickets t ON t.code = l.ticket_code WHERE l.insp_code = i.code AND t.status <> 'Closed' AND {NotDel("t.")}) AS open_tickets
                FROM camp_inspections i LEFT JOIN camp_sites s ON s.code = i.site_code LEFT JOIN camp_rooms r ON r.code = i.room_code
                WHERE {NotDel("i.")} AND i.insp_date BETWEEN {DS(from)} AND {DS(to)}{(site.Length > 0 ? " AND i.site_code = N'" + S(site) + "'" : "")}
                ORDER BY i.insp_date DESC, i.created_date DESC");
        }

        /// <summary>
        /// The LEFT JOIN keeps lines without a ticket, whose ticket_status is NULL. Ordering by
        /// code follows the -NN sequence.
        /// </summary>
        public static DataTable InspectionLines(string insp) => DatabaseHelper.ExecuteQuery($@"SELECT l.*, t.status AS ticket_status FROM camp_inspection_lines l LEFT JOIN camp_tickets t ON t.code = l.ticket_code
                WHERE l.insp_code = N'{S(insp)}' AND {NotDel("l.")} ORDER BY l.code");

        // ========================= الالتزام والقياس =========================

        public static (string Message, bool Ok) SetInspectionDays(SyncService sync, string site, int days, bool ar)
        {
            if (site.Length == 0) return (ar ? "اختر الموقع." : "Choose the site.", false);
            // Accepts 0 to 365. Zero is stored as NULL, meaning the site has no inspection
            // schedule.
            if (days < 0 || days > 365) return (ar ? "الدورية من 1 إلى 365 يوماً (0 = بلا جدول)." : "Frequency is 1–365 days (0 = not scheduled).", false);
            DatabaseHelper.ExecuteNonQuery($"UPDATE camp_sites SET inspection_days = {(days > 0 ? days.ToString(Inv) : "NULL")}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(site)}'");
            Push(sync, "camp_sites", site, false);
            return (ar ? "✅ حُفظت دورية التفتيش" : "✅ Inspection frequency saved", true);
        }

        // حالة الالتزام لكل موقع نشط: «آخر تفتيش + الدورية ⇒ الموعد» و«نسبة المطابقة فى آخر 90 يوماً»
        public static DataTable Compliance()
        {
            EnsureLocal();
            var dt = new DataTable();
            // Every column is added without a type, so it holds text, and each cell below is
            // formatted as a string before it is added.
            foreach (var c in new[] { "code", "name", "days", "last", "last_score", "last_result", "next", "left", "pct90", "open", "state" }) dt.Columns.Add(c);
            // Covers active, non-deleted sites. The latest score and result break ties on
            // insp_date by created_date. The 90-day sums and the open-ticket count come only from
            // non-deleted inspections.
            foreach (DataRow s in DatabaseHelper.ExecuteQuery($@"SELECT s.code, s.name, ISNULL(s.inspection_days,0) AS freq,
                    (SELECT MAX(i.insp_date) FROM camp_inspections i WHERE i.site_code = s.code AND {NotDel("i.")}) AS last_date,
                    (SELECT TOP 1 i.score FROM camp_inspections i WHERE i.site_code = s.code AND {NotDel("i.")} ORDER BY i.insp_date DESC, i.created_date DESC) AS last_score,
                    (SELECT TOP 1 i.result FROM camp_inspections i WHERE i.site_code = s.code AND {NotDel("i.")} ORDER BY i.insp_date DESC, i.created_date DESC) AS last_result,
                    (SELECT ISNULL(SUM(i.passed),0) FROM camp_inspections i WHERE i.site_code = s.code AND {NotDel("i.")} AND i.insp_date >= DATEADD(DAY, -90, CAST(GETDATE() AS DATE))) AS p90,
                    (SELECT ISNULL(SUM(i.passed + i.failed),0) FROM camp_inspections i WHERE i.site_code = s.code AND {NotDel("i.")} AND i.insp_date >= DATEADD(DAY, -90, CAST(GETDATE() AS DATE))) AS t90,
                    (SELECT COUNT(*) FROM camp_inspection_lines l JOIN camp_inspections i ON i.code = l.insp_code JOIN camp_tickets t ON t.code = l.ticket_code
                       WHERE i.site_code = s.code AND t.status <> 'Closed' AND {NotDel("t.")} AND {NotDel("i.")}) AS open_t
                FROM camp_sites s WHERE {NotDel("s.")} AND ISNULL(s.is_active,1) = 1 ORDER BY s.name").Rows)
            {
                int freq = I(s["freq"]);
                DateTime? last = Dt(s["last_date"]);
                // The next due date is the last inspection plus the frequency. With no inspection
                // yet, today minus freq plus freq gives today.
                DateTime? next = freq > 0 ? (last ?? DateTime.Today.AddDays(-freq)).AddDays(freq) : null;
                // With freq 30 and the last inspection 25 days ago, left is 5; 40 days ago gives
                // -10.
                int? left = next.HasValue ? (next.Value.Date - DateTime.Today).Days : null;
                // Holds the total of rated lines (passed plus failed) over the last 90 days and
                // serves as the divisor for pct90.
                int alloc = I(s["t90"]);
                // The state checks run in order. No schedule gives None, then never inspected
                // gives Never even though next is today, then negative days give Overdue, 0 to 7
                // days give Soon, and anything else gives OK.
                string state = freq == 0 ? "None" : last == null ? "Never" : left < 0 ? "Overdue" : left <= 7 ? "Soon" : "OK";
                // pct90 is passed times 100 divided by rated lines, rounded to one decimal, so 2
                // of 3 gives 66.7. With no rated lines it is blank, and the last score uses "0.#".
                dt.Rows.Add(T(s["code"]), T(s["name"]), freq > 0 ? freq.ToString(Inv) : "", last == null ? "" : last.Value.ToString("yyyy-MM-dd"),
                    s["last_score"] == DBNull.Value ? "" : D(s["last_score"]).ToString("0.#", Inv), T(s["last_result"]), next == null ? "" : next.Value.ToString("yyyy-MM-dd"),
                    left == null ? "" : left.Value.ToString(Inv), alloc > 0 ? Math.Round(I(s["p90"]) * 100m / alloc, 1).ToString(Inv) : "", I(s["open_t"]).ToString(Inv), state);
            }
            return dt;
        }

        /// <summary>
        /// Any state not listed here, including "None", is shown as not scheduled.
        /// </summary>
        public static string ComplianceLabel(string s, bool ar) => s switch { "Overdue" => ar ? "🔴 متأخر" : "🔴 Overdue", "Never" => ar ? "🔴 لم يُفتَّش" : "🔴 Never inspected", "Soon" => ar ? "🟡 مستحق قريباً" : "🟡 Due soon", "OK" => ar ? "✅ ملتزم" : "✅ On schedule", _ => ar ? "— بلا دورية" : "— Not scheduled" };
    }
}
