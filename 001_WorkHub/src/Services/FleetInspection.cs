/*
 * Reads and writes the vehicle inspection checklist and its results directly on the server through
 * ServerSyncHelper. Every query is SQL text built here, with values quoted by Q and scoped to the
 * current company by Co. Checklist items can be listed, upserted, tombstoned and seeded from
 * Defaults. DayAsync builds a per-vehicle board for one date, LogAsync lists inspections in a date
 * range, and LinesAsync expands one inspection by the log code those lists return. Result rows are
 * read by position through keys "f1", "f2" and so on, then mapped into the plain row classes. If a
 * call fails, its list comes back empty alongside the helper's message.
 */
using System.Text;
using Work_Hub.Helpers;

namespace Work_Hub.Services;

/// <summary>
/// Vehicle pre-use inspection — the checklist that employees fill in and this desk reviews.
/// Line data lives in fleet_insp_lines/fleet_insp_items; the parent reading lives in fleet_logs.
/// Desk writes/reads go straight to the server — there is no local inspection table to keep in sync.
/// </summary>
public static class FleetInspection
{
    /// <summary>
    /// Used for every number and date written into SQL, so the text does not depend on the
    /// machine's locale; "yyyy-MM-dd" always produces ASCII Gregorian digits.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
    /// <summary>
    /// Every query and write here filters or stamps on this value, so rows of other companies are
    /// never touched.
    /// </summary>
    private static string Co => App.CompanyId.ToString(Inv);
    /// <summary>
    /// Wraps a value in single quotes and doubles any embedded quote; null becomes an empty
    /// literal. For example, O'Neil becomes 'O''Neil'.
    /// </summary>
    private static string Q(string? s) => "'" + (s ?? "").Replace("'", "''") + "'";
    /// <summary>
    /// Casting to text lets one test cover boolean and text columns. A null flag counts as not
    /// deleted, and '1', 'true' or 't' count as deleted.
    /// </summary>
    private const string Live = "COALESCE(is_deleted::text,'false') NOT IN ('1','true','t')";
    /// <summary>
    /// The same test as Live, but qualified with a table alias, for queries where several joined
    /// tables carry an is_deleted column.
    /// </summary>
    private static string LiveOf(string a) => "COALESCE(" + a + ".is_deleted::text,'false') NOT IN ('1','true','t')";
    /// <summary>
    /// Columns are 1-based: i = 3 reads key "f3". A missing key or a null value gives "", and any
    /// other value is trimmed.
    /// </summary>
    private static string F(Dictionary<string, string> r, int i) => r.TryGetValue("f" + i, out var v) ? (v ?? "").Trim() : "";
    /// <summary>
    /// Accepts the spellings a boolean may take once rendered as text. Anything else, including "",
    /// is false.
    /// </summary>
    private static bool B(string s) => s == "true" || s == "t" || s == "1" || s == "True";
    /// <summary>
    /// Parses with the invariant culture. Unparsable text such as "" or "3.5" becomes 0, so missing
    /// counts read as zero.
    /// </summary>
    private static int I(string s) => int.TryParse(s, System.Globalization.NumberStyles.Integer, Inv, out var v) ? v : 0;
    /// <summary>
    /// Supplies the last two VALUES of an insert: modified_at and the device tag. It must stay last
    /// in the column list of each insert that uses it.
    /// </summary>
    private static string Meta => "NOW(), " + Q("desktop-" + Environment.MachineName);

    /// <summary>
    /// One checklist item. An empty Code marks an item that SaveItemAsync has not yet saved.
    /// </summary>
    public sealed class Item
    {
        public string Code = "", NameAr = "", NameEn = "";
        public int Sort;
        public bool Critical, Active = true;
    }

    /// <summary>The inspection checklist (master data).</summary>
    public static async Task<(bool ok, List<Item> items, string err)> ItemsAsync()
    {
        // The trailing number equals the count of selected columns, as in every query here.
        // Inactive items are returned too, since only tombstoned rows are filtered out.
        var (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync(
            $@"SELECT code, COALESCE(name_ar,''), COALESCE(name_en,''), COALESCE(sort_order,0)::text, COALESCE(critical,false)::text, COALESCE(is_active,true)::text
                FROM fleet_insp_items WHERE company_code = {Q(Co)} AND {Live} ORDER BY sort_order, code", 6);
        var list = new List<Item>();
        if (ok && rows != null)
            foreach (var r in rows)
                list.Add(new Item { Code = F(r, 1), NameAr = F(r, 2), NameEn = F(r, 3), Sort = I(F(r, 4)), Critical = B(F(r, 5)), Active = B(F(r, 6)) });
        return (ok, list, err);
    }

    /// <summary>Add or edit one checklist item (empty Code = new).</summary>
    public static async Task<(bool ok, string msg)> SaveItemAsync(Item it, bool ar)
    {
        // At least one of the two names is required. The ar flag only chooses the language of the
        // message.
        if (string.IsNullOrWhiteSpace(it.NameAr) && string.IsNullOrWhiteSpace(it.NameEn))
            return (false, ar ? "اكتب اسم البند" : "Enter the item name");
        // A new code comes from the local clock to the millisecond. A save at 14:05:09.123 yields
        // "FI", then the yyMMdd date, then "140509123".
        var code = it.Code.Length > 0 ? it.Code : "FI" + DateTime.Now.ToString("yyMMddHHmmssfff", Inv);
        // Upserts on (company_code, code). Saving a code that was tombstoned also clears
        // is_deleted, so the item comes back.
        var (ok, msg) = await ServerSyncHelper.ExecuteOnServerAsync(
            $@"INSERT INTO fleet_insp_items (company_code, code, name_ar, name_en, sort_order, critical, is_active, is_deleted, modified_at, modified_by_device)
                VALUES ({Q(Co)}, {Q(code)}, {Q(it.NameAr.Trim())}, {Q(it.NameEn.Trim())}, {it.Sort.ToString(Inv)}, {(it.Critical ? "TRUE" : "FALSE")}, {(it.Active ? "TRUE" : "FALSE")}, FALSE, {Meta})
                ON CONFLICT (company_code, code) DO UPDATE SET name_ar = EXCLUDED.name_ar, name_en = EXCLUDED.name_en, sort_order = EXCLUDED.sort_order, critical = EXCLUDED.critical,
                    is_active = EXCLUDED.is_active, is_deleted = FALSE, modified_at = NOW(), modified_by_device = EXCLUDED.modified_by_device");
        return (ok, msg);
    }

    /// <summary>Remove one checklist item (tombstone).</summary>
    public static async Task<(bool ok, string msg)> DeleteItemAsync(string code)
    {
        // Only marks the item deleted. Existing inspection lines keep their own stored item_name,
        // so LinesAsync still shows them.
        var (ok, msg) = await ServerSyncHelper.ExecuteOnServerAsync(
            $"UPDATE fleet_insp_items SET is_deleted = TRUE, modified_at = NOW() WHERE company_code = {Q(Co)} AND code = {Q(code)}");
        return (ok, msg);
    }

    /// <summary>
    /// Each entry holds a code, an Arabic name, an English name and a critical flag. An entry's
    /// position sets its sort order in SeedDefaultsAsync.
    /// </summary>
    public static readonly (string code, string ar, string en, bool critical)[] Defaults =
    {
        ("D01", "الإطارات وضغط الهواء", "Tyres and tyre pressure", true),
        ("D02", "الفرامل", "Brakes", true),
        ("D03", "الأنوار والإشارات", "Lights and indicators", true),
        ("D04", "مستوى الزيت وسائل التبريد", "Oil and coolant levels", false),
        ("D05", "المرايا والزجاج والمساحات", "Mirrors, glass and wipers", false),
        ("D06", "أحزمة الأمان", "Seat belts", true),
        ("D07", "طفاية الحريق", "Fire extinguisher", true),
        ("D08", "حقيبة الإسعافات الأولية", "First-aid kit", false),
        ("D09", "مثلث التحذير والإطار الاحتياطى", "Warning triangle and spare tyre", false),
        ("D10", "هيكل المركبة (خدوش أو أضرار)", "Body (scratches or damage)", false),
        ("D11", "نظافة المركبة من الداخل", "Interior cleanliness", false),
        ("D12", "وثائق المركبة (الاستمارة والتأمين)", "Vehicle documents (registration and insurance)", true),
    };

    /// <summary>Loads the default checklist, restoring any default item that was deleted.</summary>
    public static async Task<(bool ok, string msg)> SeedDefaultsAsync()
    {
        // Defaults are numbered in steps of ten (10, 20, … 120 for the twelve entries), leaving
        // gaps for items added in between.
        var sb = new StringBuilder(); var sort = 0;
        foreach (var d in Defaults)
        {
            sort++;
            if (sb.Length > 0) sb.Append(',');
            sb.Append($"({Q(Co)}, {Q(d.code)}, {Q(d.ar)}, {Q(d.en)}, {(sort * 10).ToString(Inv)}, {(d.critical ? "TRUE" : "FALSE")}, TRUE, FALSE, {Meta})");
        }
        // Sends one multi-row insert. On conflict, the WHERE clause updates only rows currently
        // tombstoned, and only their deleted flag and time. Live items keep any edited names,
        // order or criticality.
        var (ok, msg) = await ServerSyncHelper.ExecuteOnServerAsync(
            $@"INSERT INTO fleet_insp_items (company_code, code, name_ar, name_en, sort_order, critical, is_active, is_deleted, modified_at, modified_by_device)
                VALUES {sb} ON CONFLICT (company_code, code) DO UPDATE SET is_deleted = FALSE, modified_at = NOW() WHERE fleet_insp_items.is_deleted::text IN ('1','true','t')");
        return (ok, msg);
    }

    /// <summary>
    /// One vehicle on the day board. An empty LogCode means no inspection exists for that date.
    /// </summary>
    public sealed class TodayRow
    {
        public int Failed, CriticalFailed;
        public string Vehicle = "", Plate = "", Type = "", Driver = "", DriverNo = "", DriverAr = "", DriverEn = "", Project = "", LogCode = "", Result = "", Time = "", Odometer = "", By = "";
    }

    /// <summary>
    /// The day's board — every active vehicle with its driver (active assignment, else vehicle default)
    /// and whether that day's inspection was done. Vehicles with no inspection that day and failed
    /// inspections come first.
    /// </summary>
    public static async Task<(bool ok, List<TodayRow> rows, string err)> DayAsync(DateTime day)
    {
        // Compared against log_date as a date literal.
        var d = Q(day.ToString("yyyy-MM-dd", Inv));
        // asg takes the newest active assignment (by from_date, nulls last, then id). drv falls
        // back to the vehicle's own driver and project when the assignment is missing or blank,
        // since NULLIF turns '' into null. l is the day's latest inspection, with counts of failed
        // and critical failed lines. Ordering by (l.code IS NULL) DESC puts uninspected vehicles
        // first, then failures, then plate.
        var (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync(
            $@"SELECT v.code, COALESCE(v.plate_no,''), COALESCE(v.vehicle_type,''), COALESCE(drv.emp,''),
                    COALESCE(e.ee_no::text,''), COALESCE(e.full_name_ar,''), COALESCE(e.full_name_en,''), COALESCE(drv.project,''),
                    COALESCE(l.code,''), COALESCE(l.result,''), COALESCE(to_char(l.modified_at,'HH24:MI'),''), COALESCE(l.odometer::text,''), COALESCE(l.entered_by,''),
                    COALESCE(l.nfail,0)::text, COALESCE(l.ncrit,0)::text
                FROM fleet_vehicles v
                LEFT JOIN LATERAL (SELECT a.driver_emp, a.project_code FROM fleet_assignments a WHERE a.company_code = v.company_code AND a.vehicle_code = v.code AND a.status = 'Active' AND {LiveOf("a")}
                                   ORDER BY a.from_date DESC NULLS LAST, a.id DESC LIMIT 1) asg ON TRUE
                CROSS JOIN LATERAL (SELECT COALESCE(NULLIF(asg.driver_emp,''), v.driver_emp) AS emp, COALESCE(NULLIF(asg.project_code,''), v.project_code) AS project) drv
                LEFT JOIN employees e ON e.company_code::text = v.company_code AND e.emp_code::text = drv.emp
                LEFT JOIN LATERAL (SELECT x.code, x.result, x.modified_at, x.odometer, x.entered_by,
                                          (SELECT COUNT(*) FROM fleet_insp_lines li WHERE li.company_code = x.company_code AND li.log_code = x.code AND li.ok = FALSE) AS nfail,
                                          (SELECT COUNT(*) FROM fleet_insp_lines li WHERE li.company_code = x.company_code AND li.log_code = x.code AND li.ok = FALSE AND li.critical) AS ncrit
                                   FROM fleet_logs x WHERE x.company_code = v.company_code AND x.vehicle_code = v.code AND x.log_type = 'Inspection' AND x.log_date = {d} AND {LiveOf("x")}
                                   ORDER BY x.id DESC LIMIT 1) l ON TRUE
                WHERE v.company_code = {Q(Co)} AND {LiveOf("v")} AND COALESCE(v.status,'Active') = 'Active'
                ORDER BY (l.code IS NULL) DESC, (l.result = 'Fail') DESC, v.plate_no", 15);
        var list = new List<TodayRow>();
        if (ok && rows != null)
            foreach (var r in rows)
                list.Add(new TodayRow { Vehicle = F(r, 1), Plate = F(r, 2), Type = F(r, 3), Driver = F(r, 4), DriverNo = F(r, 5), DriverAr = F(r, 6), DriverEn = F(r, 7),
                    Project = F(r, 8), LogCode = F(r, 9), Result = F(r, 10), Time = F(r, 11), Odometer = F(r, 12), By = F(r, 13), Failed = I(F(r, 14)), CriticalFailed = I(F(r, 15)) });
        return (ok, list, err);
    }

    /// <summary>
    /// One inspection from fleet_logs. Notes comes from description and Source from ref_no.
    /// </summary>
    public sealed class LogRow
    {
        public int Lines, Failed, CriticalFailed;
        public string Code = "", Date = "", Time = "", Vehicle = "", Plate = "", Emp = "", EmpNo = "", EmpAr = "", EmpEn = "", Project = "", Result = "", Odometer = "", Notes = "", By = "", Source = "";
    }

    /// <summary>Inspection history — one row per inspection with its line and critical-failure counts.</summary>
    public static async Task<(bool ok, List<LogRow> rows, string err)> LogAsync(DateTime from, DateTime to, bool failedOnly)
    {
        // With failedOnly, a log is kept when its result is Fail or when any of its lines failed,
        // so a log marked as passed with a failed line still appears. BETWEEN includes both end
        // dates, and results are capped at the 2000 newest rows.
        var (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync(
            $@"SELECT l.code, COALESCE(l.log_date::text,''), COALESCE(to_char(l.modified_at,'HH24:MI'),''), COALESCE(l.vehicle_code,''), COALESCE(v.plate_no,''),
                    COALESCE(l.emp_code,''), COALESCE(e.ee_no::text,''), COALESCE(e.full_name_ar,''), COALESCE(e.full_name_en,''), COALESCE(l.project_code,''),
                    COALESCE(l.result,''), COALESCE(l.odometer::text,''), COALESCE(l.description,''), COALESCE(l.entered_by,''), COALESCE(l.ref_no,''),
                    (SELECT COUNT(*) FROM fleet_insp_lines li WHERE li.company_code = l.company_code AND li.log_code = l.code)::text,
                    (SELECT COUNT(*) FROM fleet_insp_lines li WHERE li.company_code = l.company_code AND li.log_code = l.code AND li.ok = FALSE)::text,
                    (SELECT COUNT(*) FROM fleet_insp_lines li WHERE li.company_code = l.company_code AND li.log_code = l.code AND li.ok = FALSE AND li.critical)::text
                FROM fleet_logs l
                LEFT JOIN fleet_vehicles v ON v.company_code = l.company_code AND v.code = l.vehicle_code
                LEFT JOIN employees e ON e.company_code::text = l.company_code AND e.emp_code::text = l.emp_code
                WHERE l.company_code = {Q(Co)} AND l.log_type = 'Inspection' AND {LiveOf("l")}
                  AND l.log_date BETWEEN {Q(from.ToString("yyyy-MM-dd", Inv))} AND {Q(to.ToString("yyyy-MM-dd", Inv))}{(failedOnly ? @" AND (l.result = 'Fail' OR EXISTS (SELECT 1 FROM fleet_insp_lines li WHERE li.company_code = l.company_code AND li.log_code = l.code AND li.ok = FALSE))" : "")}
                ORDER BY l.log_date DESC, l.id DESC LIMIT 2000", 18);
        var list = new List<LogRow>();
        if (ok && rows != null)
            foreach (var r in rows)
                list.Add(new LogRow { Code = F(r, 1), Date = F(r, 2).Length >= 10 ? F(r, 2)[..10] : F(r, 2), Time = F(r, 3), Vehicle = F(r, 4), Plate = F(r, 5), Emp = F(r, 6), EmpNo = F(r, 7), EmpAr = F(r, 8), EmpEn = F(r, 9),
                    Project = F(r, 10), Result = F(r, 11), Odometer = F(r, 12), Notes = F(r, 13), By = F(r, 14), Source = F(r, 15), Lines = I(F(r, 16)), Failed = I(F(r, 17)), CriticalFailed = I(F(r, 18)) });
        return (ok, list, err);
    }

    /// <summary>
    /// One checked item. Item is the name stored on the line itself, not looked up from the
    /// checklist.
    /// </summary>
    public sealed class Line
    {
        public string Item = "", Note = "", Photo = "";
        public bool Critical, Ok;
    }

    /// <summary>The checklist lines of one inspection (failed items first).</summary>
    public static async Task<(bool ok, List<Line> lines, string err)> LinesAsync(string logCode)
    {
        // A null ok counts as passed. Failed lines sort first because false orders before true,
        // then by checklist sort_order. Lines whose item no longer exists in the checklist fall
        // back to 9999, then order by code. The join does not skip deleted items, so those keep
        // their order.
        var (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync(
            $@"SELECT COALESCE(li.item_name,''), COALESCE(li.critical,false)::text, COALESCE(li.ok,true)::text, COALESCE(li.note,''), COALESCE(li.photo_path,'')
                FROM fleet_insp_lines li LEFT JOIN fleet_insp_items it ON it.company_code = li.company_code AND it.code = li.item_code
                WHERE li.company_code = {Q(Co)} AND li.log_code = {Q(logCode)} ORDER BY COALESCE(li.ok,true), COALESCE(it.sort_order, 9999), li.item_code", 5);
        // Stays empty when the query fails or returns no rows; err carries the reason.
        var list = new List<Line>();
        if (ok && rows != null)
            foreach (var r in rows)
                list.Add(new Line { Item = F(r, 1), Critical = B(F(r, 2)), Ok = B(F(r, 3)), Note = F(r, 4), Photo = F(r, 5) });
        return (ok, list, err);
    }
}
