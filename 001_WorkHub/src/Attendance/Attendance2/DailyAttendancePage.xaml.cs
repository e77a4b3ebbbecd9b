/*
 * Loads daily_attendance rows for a date range of up to MaxRangeDays and shows them in an editable
 * WPF grid, joined with employee, department, subsidiary and shift data. Filter combos and date
 * pickers write private _filter fields and call LoadData, while _isLoaded and _suppressDataLoad
 * stop reloads during programmatic changes. Each loaded row gets its check-in and check-out
 * locations resolved from coordinates against cached geofenced work locations, and the project and
 * location filters are then applied in memory. Committed cell edits recalculate lateness and
 * overtime, then update or insert the row and report it to SyncService. Printing fills App's
 * shared report arrays.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using System.Collections.ObjectModel;
using System.Data;

namespace Work_Hub.Attendance.Attendance2;

public partial class DailyAttendancePage : UserControl, IThemeable
{
    /// <summary>
    /// Every read and write SQL statement here uses this table name, and it is also the table name
    /// passed to the SyncService Track calls, so both must match the database table.
    /// </summary>
    private const string TABLE_NAME = "daily_attendance";
    /// <summary>
    /// A value of 0 selects Arabic labels, the aname name columns and full_name_ar. Any other value
    /// selects English text and ename columns.
    /// </summary>
    private int _language;
    private bool _isDarkMode;
    /// <summary>
    /// Stays false until the constructor's last line. Every selection and date handler checks it,
    /// so the combo and picker assignments made during construction never start a load of their
    /// own.
    /// </summary>
    private bool _isLoaded = false;
    /// <summary>
    /// Set to true around programmatic combo and picker updates so their SelectionChanged or
    /// DateChanged handlers skip LoadData. Some callers save and restore the previous value (prev)
    /// so a nested suppression does not clear an outer one.
    /// </summary>
    private bool _suppressDataLoad = false;
    /// <summary>
    /// Null when App.dbConns is empty or construction throws. Every Track call uses ?., so saves
    /// and deletes still succeed without sync tracking.
    /// </summary>
    private SyncService? _syncService;

    /// <summary>
    /// With a null date the range stays at today. The empty status selects the "All" status option.
    /// </summary>
    public DailyAttendancePage() : this(null, "") { }

    /// <summary>
    /// Bound to dgItems and rebuilt by LoadDataCore on each load. When editing is allowed, the last
    /// element is the blank entry row added by AddEmptyRow.
    /// </summary>
    private ObservableCollection<DailyAttendanceItem> _items = new();
    /// <summary>
    /// Inclusive start of the loaded range. It holds only the date part, and ClampRange keeps it on
    /// or before _filterDateTo.
    /// </summary>
    private DateTime _filterDate = DateTime.Today;

    // ═══ فلتر من/إلى: نطاق من/إلى بدل يوم واحد ═══
    private DateTime _filterDateTo = DateTime.Today;
    private const int MaxRangeDays = 7;   // نطاق التحميل — الفترات الأطول من شاشات التقارير والكشف الشهرى/الأسبوعى

    // ═══ صلاحيات الشاشة: من permissions بدل كل-شيء-مسموح ═══
    private const string SCREEN_KEY = "DailyAttendanceForm";
    /// <summary>
    /// Both flags start true and are replaced in the constructor from PermissionGate. They decide
    /// grid read-only mode, the delete column, the blank entry row and the guard in CellEditEnding.
    /// </summary>
    private bool _canEdit = true;
    private bool _canDelete = true;

    // فلتر الشركة
    private string _filterSubsidiaryId = "";
    /// <summary>
    /// True only when at least two active subsidiaries exist. It controls the subsidiary filter,
    /// the grid column and whether the print header names the selected subsidiary.
    /// </summary>
    private bool _hasMultipleSubs = false;

    // فلتر الحالة
    private string _filterStatus = "";   // "" = كل الحالات | "Present" | "Late" | "OnLeave" | "Absent"

    // فلتر القسم
    private int _filterDeptId      = 0;  // 0 = الكل
    // فلتر الموقع
    private short _filterLocationId  = 0;  // 0 = الكل

    // تحميل البيانات: طلب واحد جارٍ + علامة لإعادة التحميل بعده
    private Task? _bgRunLoadData;
    /// <summary>
    /// Set by LoadDataAsync when a load is already running; LoadDataLoop then runs one more pass
    /// with the current filters once the running pass ends.
    /// </summary>
    private bool _bgAgainLoadData;

    // ═══ الموقع والمشروع للحضور ═══
    // مواقع العمل بالإحداثيات — يُعرض اسم الموقع بدل الـ Code عند LoadData
    private List<WorkLocationInfo> _workLocations = new();

    // إسناد مشاريع لكل موظف على التاريخ — يتملأ فى LoadEmpProjects(). emp_id → project_code
    private readonly Dictionary<string, string> _empProjOnDate =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Fills _workLocations with active locations that have coordinates. It is used by
    /// ResolveLocation for geofence tests and by LocationProject for the project filter. The radius
    /// defaults to 200 m both in SQL and in SafeInt. On any error the list stays empty, and
    /// resolution then reports every coordinate as unknown.
    /// </summary>
    private void LoadWorkLocationsForGeo()
    {
        _workLocations.Clear();
        try
        {
            // ISNULL falls back to the Arabic name when the English column is NULL, so a location
            // always gets some name where aname is set.
            string nameCol = _language == 0 ? "aname" : "ename";
            var dt = DatabaseHelper.ExecuteQuery(
                $@"SELECT code, ISNULL({nameCol}, aname) AS name, latitude, longitude,
                              ISNULL(geofence_radius, 200) AS geofence_radius, ISNULL(project_code, N'') AS proj
                       FROM work_locations WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')
                         AND latitude IS NOT NULL AND longitude IS NOT NULL");
            foreach (DataRow row in dt.Rows)
            {
                // SQL IS NOT NULL does not catch coordinates stored as blank or "NULL" text.
                // IsNullish filters those out here before they are converted to 0.
                if (IsNullish(row["latitude"]) || IsNullish(row["longitude"])) continue;
                _workLocations.Add(new WorkLocationInfo
                {
                    Code = SafeShort(row["code"]),
                    Name = CleanText(row["name"]),
                    Latitude = SafeDouble(row["latitude"]),
                    Longitude = SafeDouble(row["longitude"]),
                    GeofenceRadius = SafeInt(row["geofence_radius"], 200),
                    Project = CleanText(row["proj"])
                });
            }
        }
        catch { }
    }

    // ١) Null/Cast helpers — منعاً لأخطاء التحويل لما الـ DB فيه قيم نصية

    private static bool IsNullish(object? val)
    {
        // Besides null and DBNull, a string that is empty, whitespace or the text "NULL" in any
        // case counts as missing. For example, "  null " returns true, while 0 or "0" return
        // false.
        if (val == null || val == DBNull.Value) return true;
        if (val is string s)
        {
            string t = s.Trim();
            return t.Length == 0 || t.Equals("NULL", StringComparison.OrdinalIgnoreCase)
                                 || t.Equals("null", StringComparison.OrdinalIgnoreCase);
        }
        return false;
    }

    /// <summary>
    /// Tries Convert first, then int.TryParse on the trimmed string, then the default. For example,
    /// a decimal 7.5 converts to 8, because Convert rounds half to even, while the string "7.5"
    /// fails both attempts and returns defaultValue.
    /// </summary>
    private static int SafeInt(object? val, int defaultValue = 0)
    {
        if (IsNullish(val)) return defaultValue;
        try { return Convert.ToInt32(val); }
        catch
        {
            if (val is string s && int.TryParse(s.Trim(), out int i)) return i;
            return defaultValue;
        }
    }

    /// <summary>
    /// Same conversion as SafeInt but returns null instead of a default, so a missing subsidiary_id
    /// stays distinct from code 0.
    /// </summary>
    private static int? SafeIntNullable(object? val)
    {
        if (IsNullish(val)) return null;
        try { return Convert.ToInt32(val); }
        catch
        {
            if (val is string s && int.TryParse(s.Trim(), out int i)) return i;
            return null;
        }
    }

    /// <summary>
    /// Used for work location codes. A value outside the short range throws in Convert.ToInt16 and
    /// also fails short.TryParse, so it comes back as defaultValue (0).
    /// </summary>
    private static short SafeShort(object? val, short defaultValue = 0)
    {
        if (IsNullish(val)) return defaultValue;
        try { return Convert.ToInt16(val); }
        catch
        {
            if (val is string s && short.TryParse(s.Trim(), out short v)) return v;
            return defaultValue;
        }
    }

    /// <summary>
    /// The invariant-culture parse runs only when Convert.ToDecimal throws, so a string that the
    /// current culture reads without error is taken as that culture reads it.
    /// </summary>
    private static decimal SafeDecimal(object? val, decimal defaultValue = 0m)
    {
        if (IsNullish(val)) return defaultValue;
        try { return Convert.ToDecimal(val); }
        catch
        {
            if (val is string s && decimal.TryParse(s.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d)) return d;
            return defaultValue;
        }
    }

    /// <summary>
    /// Same pattern as SafeDecimal for coordinates that feed CalcDistance. An unreadable value
    /// becomes 0, which ResolveLocation treats as "no coordinate".
    /// </summary>
    private static double SafeDouble(object? val, double defaultValue = 0)
    {
        if (IsNullish(val)) return defaultValue;
        try { return Convert.ToDouble(val); }
        catch
        {
            if (val is string s && double.TryParse(s.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out double d)) return d;
            return defaultValue;
        }
    }

    /// <summary>
    /// Returns null for missing or unparseable values. LoadDataCore substitutes DateTime.Today only
    /// for attendance_date, while check-in and check-out stay null.
    /// </summary>
    private static DateTime? SafeDate(object? val)
    {
        if (IsNullish(val)) return null;
        try { return Convert.ToDateTime(val); }
        catch
        {
            if (val is string s && DateTime.TryParse(s.Trim(), out DateTime d)) return d;
            return null;
        }
    }

    /// <summary>
    /// Trims the text. Missing values, including the literal "NULL" text, give defaultText, so a
    /// NULL status column is read as "Present" in LoadDataCore.
    /// </summary>
    private static string CleanText(object? val, string defaultText = "")
    {
        if (IsNullish(val)) return defaultText;
        return val?.ToString()?.Trim() ?? defaultText;
    }

    /// <summary>
    /// Convert.ToBoolean accepts bools, numbers and the strings "True"/"False" but throws on "1" or
    /// "t". The fallback maps "true", "1" and "t" to true and "false", "0" and "f" to false, and
    /// anything else to the default.
    /// </summary>
    private static bool SafeBool(object? val, bool defaultValue = false)
    {
        if (IsNullish(val)) return defaultValue;
        try { return Convert.ToBoolean(val); }
        catch
        {
            if (val is string s)
            {
                string t = s.Trim().ToLower();
                if (t == "true" || t == "1" || t == "t") return true;
                if (t == "false" || t == "0" || t == "f") return false;
            }
            return defaultValue;
        }
    }

    // ٢) تحديد موقع الموظف ضمن geofence + طباعة اسم الموقع بدل الـ Code
    private double CalcDistance(double lat1, double lng1, double lat2, double lng2)
    {
        // Haversine great-circle distance in metres on a sphere of radius 6,371,000 m. Degree
        // differences are converted to radians first. For example, two points 0.001° of latitude
        // apart give about 111 m.
        double dLat = (lat2 - lat1) * Math.PI / 180.0;
        double dLng = (lng2 - lng1) * Math.PI / 180.0;
        double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                   Math.Cos(lat1 * Math.PI / 180.0) * Math.Cos(lat2 * Math.PI / 180.0) *
                   Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
        // c is the central angle in radians between the two points. Multiplying by the radius on
        // the next line turns it into metres.
        double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        return 6371000 * c;
    }

    // إسناد المشاريع: كل موظف موزع على التاريخ → emp_id → project_code (الفترة النشطة)
    private void LoadEmpProjects()
    {
        // Rebuilt on every load. It maps each employee code to one project code whose assignment
        // overlaps the loaded range. Because rows are ordered by start_date and written into the
        // dictionary in turn, the assignment that starts latest wins for an employee with several.
        _empProjOnDate.Clear();
        try
        {
            // Overlap test: an assignment counts if it starts on or before the range end and ends
            // on or after the range start, and NULL dates are open-ended. For example, an
            // assignment from the 3rd to the 5th overlaps a range from the 5th to the 11th.
            string s0 = _filterDate.ToString("yyyy-MM-dd"), s1 = _filterDateTo.ToString("yyyy-MM-dd");
            var dt = DatabaseHelper.ExecuteQuery(
                $@"SELECT emp_code, project_code FROM project_manpower_assign
                         WHERE ISNULL(is_deleted, 0) = 0 AND ISNULL(status, N'') IN (N'Active', N'Transferred', N'Ended')
                           AND (start_date IS NULL OR start_date <= '{s1}') AND (end_date IS NULL OR end_date >= '{s0}')
                         ORDER BY start_date");
            foreach (DataRow r in dt.Rows) _empProjOnDate[CleanText(r["emp_code"])] = CleanText(r["project_code"]);
        }
        catch { }
    }

    // الموقع من الإحداثيات؛ لو الموظف على مشروع معين نفضّل نقاط المشروع. الأقرب ضمن نطاق
    // geofence تجنّباً لتسجيل خروج الجميع تحت موقع واحد كبير/مركزى.
    private (short? Code, string DisplayText, bool InRange) ResolveLocation(decimal lat, decimal lng, int recordedCode = 0, string? empProject = null)
    {
        // 1) موقع مُسجَّل على السجل — الأدق، حتى للبصمة اليدوية بإحداثيات قديمة
        if (recordedCode > 0)
        {
            // The lookup only searches _workLocations, so it finds a recorded code only when that
            // location is active and has coordinates.
            var known = _workLocations.FirstOrDefault(x => x.Code == recordedCode);
            if (known != null)
            {
                // A zero latitude or longitude means no coordinates were captured. The recorded
                // location is then trusted and reported as in range.
                if (lat == 0 || lng == 0) return (known.Code, known.Label, true);
                double d0 = CalcDistance((double)lat, (double)lng, known.Latitude, known.Longitude);
                // Inside the radius the plain label is used. Outside it, the code is kept but the
                // text becomes a warning with the distance in whole metres, e.g. "⚠ Outside Site A
                // (350m)", and InRange is false.
                if (d0 <= known.GeofenceRadius) return (known.Code, known.Label, true);
                return (known.Code, _language == 0 ? $"⚠ خارج {known.Label} ({d0:F0}م)" : $"⚠ Outside {known.Label} ({d0:F0}m)", false);
            }
            // The recorded code has no geofence entry, for example because the location has no
            // coordinates. It is looked up in the full active list instead, which loads once on
            // first use.
            EnsureAllLocs();
            var recordedLoc = _allLocs.FirstOrDefault(x => x.Code == recordedCode);
            // FirstOrDefault on a tuple list returns (0, null, null) when nothing matches, so Code
            // > 0 is the found test. The project code is appended as " · proj" unless the name
            // already contains it. When not found, control falls through to the coordinate search
            // below.
            if (recordedLoc.Code > 0) return (recordedLoc.Code, recordedLoc.Proj.Length > 0 && recordedLoc.Name.IndexOf(recordedLoc.Proj, StringComparison.OrdinalIgnoreCase) < 0 ? recordedLoc.Name + " · " + recordedLoc.Proj : recordedLoc.Name, true);
        }
        // 2) تحديد بالأقرب ضمن النطاق
        if (lat == 0 || lng == 0) return (null, "", false);
        // The coordinate search needs geofence data. With no coordinates on the record the result
        // is empty text, and with no loaded locations it is "Unknown"; both are out of range.
        if (_workLocations.Count == 0) return (null, _language == 0 ? "غير محدد" : "Unknown", false);

        double uLat = (double)lat, uLng = (double)lng;
        WorkLocationInfo? best = null; double bestDist = double.MaxValue;
        WorkLocationInfo? nearest = null; double nearestDist = double.MaxValue;
        // Locations on the employee's assigned project rank 0 and all others rank 1. Within the
        // radius, a lower rank beats a shorter distance.
        string wantProj = (empProject ?? "").Trim();
        int bestRank = int.MaxValue;
        foreach (var w in _workLocations)
        {
            double d = CalcDistance(uLat, uLng, w.Latitude, w.Longitude);
            int rank = wantProj.Length > 0 && string.Equals(w.Project, wantProj, StringComparison.OrdinalIgnoreCase) ? 0 : 1;
            // Example with both radii at 200 m: location A at 50 m on the employee's project and
            // location B at 20 m on another project. A is chosen because its rank is 0. Without a
            // project match, B would win as the nearer one.
            if (d <= w.GeofenceRadius && (rank < bestRank || (rank == bestRank && d < bestDist))) { best = w; bestDist = d; bestRank = rank; }
            // The overall nearest location is tracked regardless of radius or project, so an
            // out-of-range punch can still name the closest site.
            if (d < nearestDist) { nearestDist = d; nearest = w; }
        }

        // An in-range match returns its label with InRange true.
        if (best != null) return (best.Code, best.Label, true);

        // No geofence contains the point, so the nearest site is reported with a warning and its
        // distance, and InRange is false. This still counts toward the summary's out-of-range
        // total.
        if (nearest != null)
        {
            string nameWithDist = _language == 0
                ? $"⚠ خارج {nearest.Label} ({nearestDist:F0}م)"
                : $"⚠ Outside {nearest.Label} ({nearestDist:F0}m)";
            return (nearest.Code, nameWithDist, false);
        }

        return (null, _language == 0 ? "خارج النطاق" : "Out of range", false);
    }

    // فلتر المشروع + فلتر الموقع مرتبط به
    private string _filterProject = "";
    // كل مواقع العمل (مشروع+اسم) — يُحمَّل مرة واحدة من الـ DB ويُفلتر فى إعادة تحميل الفلتر (يلغى الـ DB trips)
    private List<(short Code, string Name, string Proj)> _allLocs = new();
    /// <summary>
    /// Employee codes assigned to the selected project during the loaded range, compared
    /// case-insensitively. It is empty when no project is selected.
    /// </summary>
    private HashSet<string> _projEmps = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Builds the project combo with an "All" option whose Id is "" followed by "code — name"
    /// entries for projects that are not deleted. Codes that clean to empty text are skipped. Any
    /// error leaves the combo as it was.
    /// </summary>
    private void LoadProjectsFilter()
    {
        try
        {
            string nameCol = _language == 0 ? "aname" : "ename";
            var opts = new List<LookupOption> { new() { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" } };
            var dt = DatabaseHelper.ExecuteQuery(
                $@"SELECT code, ISNULL(NULLIF({nameCol}, N''), aname) AS n FROM projects
                         WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') ORDER BY code");
            foreach (DataRow r in dt.Rows)
            {
                string code = CleanText(r["code"]);
                if (code.Length > 0) opts.Add(new LookupOption { Id = code, Name = code + " — " + CleanText(r["n"]) });
            }
            // Setting SelectedIndex raises CmbProjectF_SelectionChanged. Suppressing loads here
            // keeps that handler from reloading locations and data while the list is still being
            // built.
            bool prev = _suppressDataLoad; _suppressDataLoad = true;
            cmbProjectF.DisplayMemberPath = "Name"; cmbProjectF.SelectedValuePath = "Id";
            cmbProjectF.ItemsSource = opts; cmbProjectF.SelectedIndex = 0;
            _suppressDataLoad = prev;
            try { Work_Hub.Helpers.ComboSearch.Attach(cmbProjectF); } catch { }
            lblFilterProject.Text = _language == 0 ? "🏗\uFE0F المشروع:" : "🏗\uFE0F Project:";
        }
        catch { }
    }

    /// <summary>
    /// A project change rebuilds the location combo for that project and resets the location filter
    /// to All, then reloads once. The location list is rebuilt under suppression so its own
    /// SelectionChanged does not trigger a second load.
    /// </summary>
    private void CmbProjectF_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cmbProjectF.SelectedItem is not LookupOption o) return;
        _filterProject = o.Id?.ToString() ?? "";
        bool prev = _suppressDataLoad; _suppressDataLoad = true;
        LoadLocationsFilter(); _filterLocationId = 0;  // المواقع تختلف والحالية قد لا توجد
        _suppressDataLoad = prev;
        // ItemsSource is set to null and back to _items to force the grid to rebind after the
        // reload starts.
        if (_isLoaded && !_suppressDataLoad) { LoadData(); dgItems.ItemsSource = null; dgItems.ItemsSource = _items; }
    }

    // موظفو المشروع المختار على التاريخ (عبر project_manpower_assign)
    private void LoadProjectEmps()
    {
        // With no project selected the set stays empty and the in-memory project filter in
        // LoadDataCore is skipped. Apostrophes in the code are doubled before the code is placed
        // in the SQL string literal.
        _projEmps.Clear();
        if (_filterProject.Length == 0) return;
        try
        {
            string s0 = _filterDate.ToString("yyyy-MM-dd"), s1 = _filterDateTo.ToString("yyyy-MM-dd");
            string p = _filterProject.Replace("'", "''");
            var dt = DatabaseHelper.ExecuteQuery(
                $@"SELECT emp_code FROM project_manpower_assign WHERE project_code = N'{p}' AND ISNULL(is_deleted, 0) = 0
                         AND ISNULL(status, N'') IN (N'Active', N'Transferred', N'Ended') AND (start_date IS NULL OR start_date <= '{s1}') AND (end_date IS NULL OR end_date >= '{s0}')");
            foreach (DataRow r in dt.Rows) _projEmps.Add(CleanText(r["emp_code"]));
        }
        catch { }
    }

    /// <summary>
    /// Loads the full active location list only when it is empty, so later calls reuse it. The
    /// constructor and refresh clear it to force a reload, and a failed query leaves it empty so
    /// the next call tries again.
    /// </summary>
    private void EnsureAllLocs()
    {
        if (_allLocs.Count > 0) return;
        try
        {
            string nameCol = _language == 0 ? "aname" : "ename";
            var dt = DatabaseHelper.ExecuteQuery(
                $@"SELECT code, ISNULL(NULLIF({nameCol}, N''), aname) AS n, ISNULL(project_code, N'') AS p FROM work_locations
                         WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') ORDER BY code");
            foreach (DataRow r in dt.Rows) _allLocs.Add((SafeShort(r["code"]), CleanText(r["n"]), CleanText(r["p"])));
        }
        catch { }
    }

    /// <summary>
    /// Lists the active locations, limited to the selected project's locations when a project
    /// filter is set. Labels read "name  [code]", plus "  · project" only when no project is
    /// selected. The "All" Id is a boxed short 0 because CmbLocation_SelectionChanged only accepts
    /// short values.
    /// </summary>
    private void LoadLocationsFilter()
    {
        try
        {
            if (_allLocs.Count == 0)
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt0 = DatabaseHelper.ExecuteQuery(
                    $@"SELECT code, ISNULL(NULLIF({nameCol}, N''), aname) AS n, ISNULL(project_code, N'') AS p FROM work_locations
                         WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') ORDER BY code");
                foreach (DataRow r in dt0.Rows) _allLocs.Add((SafeShort(r["code"]), CleanText(r["n"]), CleanText(r["p"])));
            }
            var opts = new List<LookupOption> { new() { Id = (short)0, Name = _language == 0 ? "— الكل —" : "— All —" } };
            foreach (var l in _allLocs.Where(x => _filterProject.Length == 0 || string.Equals(x.Proj, _filterProject, StringComparison.OrdinalIgnoreCase)))
                opts.Add(new LookupOption { Id = l.Code, Name = l.Name + "  [" + l.Code + "]" + (_filterProject.Length == 0 && l.Proj.Length > 0 ? "  · " + l.Proj : "") });
            cmbLocation.DisplayMemberPath = "Name"; cmbLocation.SelectedValuePath = "Id";
            cmbLocation.ItemsSource = opts; cmbLocation.SelectedIndex = 0;
        }
        catch { }
    }
    // ==========================================================
    // Filters
    private string _quickSearch = "";

    /// <summary>
    /// Builds the page for an optional day and status key. If access is denied it returns right
    /// after the permission check, before any filters, handlers or data are set up, and _isLoaded
    /// stays false.
    /// </summary>
    public DailyAttendancePage(DateTime? date, string status)
    {
        InitializeComponent();
        // The hint text is set on Loaded rather than here.
        Loaded += (_, __) => SetQuickSearchHint();

        // ضبط الفلاتر اللي هتروح لقاعدة البيانات
        if (date.HasValue) _filterDate = date.Value.Date;
        // A single day is expressed as a range whose start and end are the same date.
        _filterDateTo = _filterDate;   // اليوم الواحد = من/إلى نفس اليوم

        _language = App.Language;
        _isDarkMode = App.IsDarkMode;

        // مفتاح صلاحيات نصى (جدول permissions لا يستخدم screen_id)
        if (!PermissionGate.RequireAccess(this, "attendance", SCREEN_KEY, true)) return;
        _canEdit = PermissionGate.CanEditScreen("attendance", SCREEN_KEY);
        _canDelete = PermissionGate.CanDeleteScreen("attendance", SCREEN_KEY);

        Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "attendance", SCREEN_KEY);

        // Without edit rights the grid is read-only. AddEmptyRow and CellEditEnding also check
        // _canEdit.
        if (!_canEdit) dgItems.IsReadOnly = true;
        if (!_canDelete) colDelete.Visibility = Visibility.Collapsed;

        try
        {
            // The connection string is checked first so an empty setting skips SyncService
            // creation without an exception.
            if (!string.IsNullOrEmpty(App.dbConns))
                _syncService = new SyncService(App.dbConns);
        }
        catch { }

        // The item type is given the language before any rows are created, presumably so that its
        // display text matches the page.
        DailyAttendanceItem.SetLanguage(_language);
        ApplyLanguage();
        ApplyTheme(_isDarkMode);

        // Everything up to _suppressDataLoad = false fills combos and pickers whose change
        // handlers would otherwise reload. With _isLoaded still false they would return anyway,
        // but the flag covers both.
        _suppressDataLoad = true;

        LoadSubsidiariesFilter();
        LoadDepartments();
        LoadStatusFilter();
        // Sets the status combo and _filterStatus directly, so the first load already uses the
        // requested status.
        SelectStatus(status);

        // ضبط الفلتر فقط — لا يتفعل LoadDataAsync
        dpFilterDate.SelectedDate = _filterDate;
        dpFilterDateTo.SelectedDate = _filterDateTo;
        // Geofence data must be loaded before the first LoadData, because ResolveLocation reads
        // _workLocations for every row.
        LoadWorkLocationsForGeo();
        // Clearing the location cache and project filter makes LoadLocationsFilter query the
        // locations again, with names in the current language.
        _allLocs.Clear(); _filterProject = "";
        LoadProjectsFilter();
        LoadLocationsFilter();       // فلتر الموقع

        _suppressDataLoad = false;

        // تحميل البيانات مرة واحدة بعد ضبط كل الفلاتر
        LoadData();

        // ربط الـ DataGrid
        dgItems.ItemsSource = null;
        // The grid is bound after LoadData has been started. _items is an ObservableCollection, so
        // rows added later still appear.
        dgItems.ItemsSource = _items;

        // The editing hooks are attached after the initial load, so the first bind never triggers
        // a save.
        Loaded += Page_Loaded;
        dgItems.BeginningEdit += DgItems_BeginningEdit;
        dgItems.PreparingCellForEdit += DgItems_PreparingCellForEdit;
        dgItems.CellEditEnding += DgItems_CellEditEnding;

        // From this point on, filter handlers reload data.
        _isLoaded = true;
    }

    /// <summary>
    /// Builds the subsidiary combo only when a subsidiaries table exists; otherwise it holds just
    /// "All". Ids are code strings so CmbSubsidiary_SelectionChanged can read them with "is
    /// string".
    /// </summary>
    private void LoadSubsidiariesFilter()
    {
        try
        {
            var subs = new List<LookupOption>
            {
                new() { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" }
            };

            var chk = DatabaseHelper.ExecuteQuery(
                "SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'subsidiaries'");

            if (chk.Rows.Count > 0)
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT code, ISNULL({nameCol}, aname) AS sub_name 
                           FROM subsidiaries 
                           WHERE (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')) 
                           ORDER BY {nameCol}");

                foreach (DataRow row in dt.Rows)
                    subs.Add(new LookupOption
                    {
                        Id = row["code"]?.ToString()?.Trim() ?? "",
                        Name = row["sub_name"]?.ToString()?.Trim() ?? ""
                    });

                // subs holds "All" plus the real entries. For example, "All" plus 2 subsidiaries
                // gives 3 - 1 = 2 > 1, so the filter shows, while a single subsidiary keeps it
                // hidden.
                _hasMultipleSubs = subs.Count - 1 > 1;
            }

            cmbSubsidiary.ItemsSource = subs;
            cmbSubsidiary.DisplayMemberPath = "Name";
            cmbSubsidiary.SelectedValuePath = "Id";
            cmbSubsidiary.SelectedIndex = 0;

            // The label, combo, spacer and grid column share one visibility. The catch block below
            // hides all four on any error.
            var vis = _hasMultipleSubs ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis;
            cmbSubsidiary.Visibility = vis;
            subSpacer.Visibility = vis;
            colSubsidiary.Visibility = vis;
        }
        catch
        {
            _hasMultipleSubs = false;
            lblFilterSubsidiary.Visibility = Visibility.Collapsed;
            cmbSubsidiary.Visibility = Visibility.Collapsed;
            subSpacer.Visibility = Visibility.Collapsed;
            colSubsidiary.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// The selected code is stored even during suppression, but a reload happens only after
    /// construction. Departments are rebuilt for the new subsidiary under suppression, which resets
    /// the department filter to All, so only one load follows.
    /// </summary>
    private void CmbSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cmbSubsidiary.SelectedValue is string v) _filterSubsidiaryId = v;
        if (!_isLoaded || _suppressDataLoad) return;
        _suppressDataLoad = true;
        LoadDepartments();
        _suppressDataLoad = false;
        LoadData();
        dgItems.ItemsSource = null; dgItems.ItemsSource = _items;
    }

    /// <summary>
    /// Lists active departments, adding "OR subsidiary_id IS NULL" so shared departments stay
    /// visible when a subsidiary filter is set. Ids are ints, matching the "is int" test in
    /// CmbDepartment_SelectionChanged, and the department filter is reset to All.
    /// </summary>
    private void LoadDepartments()
    {
        try
        {
            var opts = new List<LookupOption>
            {
                new() { Id = 0, Name = _language == 0 ? "— الكل —" : "— All —" }
            };

            string nameCol = _language == 0 ? "aname" : "ename";
            string sql = $"SELECT code, {nameCol} AS dname FROM departments WHERE is_active = 1";

            // The subsidiary clause is added only when the departments table actually has a
            // subsidiary_id column, so the query still runs against databases without it.
            if (_filterSubsidiaryId != "")
            {
                var deptSubCheck = DatabaseHelper.ExecuteQuery(
                    "SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='departments' AND COLUMN_NAME='subsidiary_id'");

                if (deptSubCheck.Rows.Count > 0)
                    sql += $" AND (subsidiary_id = '{DatabaseHelper.SafeString(_filterSubsidiaryId)}' OR subsidiary_id IS NULL)";
            }

            sql += $" ORDER BY {nameCol}";

            var dt = DatabaseHelper.ExecuteQuery(sql);
            // Rows with a missing code are skipped, so every option except "All" has a real
            // department code.
            foreach (DataRow row in dt.Rows)
                if (!IsNullish(row["code"]))
                    opts.Add(new LookupOption
                    {
                        Id = SafeInt(row["code"]),
                        Name = CleanText(row["dname"])
                    });

            cmbDepartment.ItemsSource = opts;
            cmbDepartment.DisplayMemberPath = "Name";
            cmbDepartment.SelectedValuePath = "Id";
            cmbDepartment.SelectedIndex = 0;
            try { Work_Hub.Helpers.ComboSearch.Attach(cmbDepartment); } catch { }
            _filterDeptId = 0;
        }
        catch { }
    }

    /// <summary>
    /// The status options are fixed, not loaded from the database. Their Ids are the keys that
    /// LoadDataCore compares with da.status. "AnyPresent" and "AnyLate" are not stored statuses:
    /// LoadDataCore expands them into broader conditions.
    /// </summary>
    private void LoadStatusFilter()
    {
        var opts = new List<LookupOption>
        {
            new() { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" }
        };
        if (_language == 0)
        {
            opts.Add(new() { Id = "Present", Name = "حاضر" });
            opts.Add(new() { Id = "Absent", Name = "غائب" });
            opts.Add(new() { Id = "Late", Name = "متأخر" });
            opts.Add(new() { Id = "OnLeave", Name = "إجازة" });
            opts.Add(new() { Id = "Holiday", Name = "عطلة" });
            opts.Add(new() { Id = "HalfDay", Name = "نصف يوم" });
            opts.Add(new() { Id = "AnyPresent", Name = "كل الحاضرين (مع المتأخرين)" });
            opts.Add(new() { Id = "AnyLate", Name = "كل من لديه تأخير" });
        }
        else
        {
            opts.Add(new() { Id = "Present", Name = "Present" });
            opts.Add(new() { Id = "Absent", Name = "Absent" });
            opts.Add(new() { Id = "Late", Name = "Late" });
            opts.Add(new() { Id = "OnLeave", Name = "On Leave" });
            opts.Add(new() { Id = "Holiday", Name = "Holiday" });
            opts.Add(new() { Id = "HalfDay", Name = "Half Day" });
            opts.Add(new() { Id = "AnyPresent", Name = "All present (incl. late)" });
            opts.Add(new() { Id = "AnyLate", Name = "Everyone with lateness" });
        }
        cmbStatus.ItemsSource = opts;
        cmbStatus.DisplayMemberPath = "Name";
        cmbStatus.SelectedValuePath = "Id";
        cmbStatus.SelectedIndex = 0;
    }

    /// <summary>
    /// Fire-and-forget entry point for the handlers. Exceptions from the load are swallowed here,
    /// while LoadDataCore reports its own errors on the status bar.
    /// </summary>
    private async void LoadData()
    {
        try
        {
            await LoadDataAsync();
        }
        catch (Exception)
        {
        }
    }

    // ═══ تحميل غير متزامن ═══
    // جلب الـ SQL على خيط خلفى، والعودة للـ UI لبناء الصفوف.
    private Task LoadDataAsync()
    {
        // لا تحميلان متوازيان — لو الفلتر تغير والطلب القديم لسه رايح، نعلّم لإعادة التحميل بعده
        // بدل تحميلين يعملوا _items.Clear()+Add متزامن
        if (_bgRunLoadData != null && !_bgRunLoadData.IsCompleted)
        {
            _bgAgainLoadData = true;
            return _bgRunLoadData;
        }
        // The new task is stored so that calls arriving before it completes are merged into it.
        return _bgRunLoadData = LoadDataLoop();
    }

    /// <summary>
    /// Shows the busy cursor for the whole loop and always restores it. For example, three filter
    /// changes during one pass set the flag each time but cause only one extra pass, which reads
    /// the latest filter fields.
    /// </summary>
    private async Task LoadDataLoop()
    {
        Mouse.OverrideCursor = Cursors.AppStarting;
        try
        {
            do
            {
                // The flag is cleared before each pass, so only calls made while that pass runs
                // schedule another.
                _bgAgainLoadData = false;
                await LoadDataCore();
            } while (_bgAgainLoadData);
        }
        finally { Mouse.OverrideCursor = null; }
    }

    private async Task LoadDataCore()
    {
        // The list is cleared before querying, so the grid empties right away. If the query fails,
        // it stays without the blank entry row.
        _items.Clear();
        try
        {
            string nameCol = _language == 0 ? "aname" : "ename";
            // BETWEEN includes both ends and the values carry only the date. For example, a range
            // from the 1st to the 3rd returns the rows of all three days.
            string dateFilter = $"'{_filterDate:yyyy-MM-dd}' AND '{_filterDateTo:yyyy-MM-dd}'";

            // Runs before the main query so _projEmps is ready for the in-memory project filter
            // below.
            LoadProjectEmps();   // موظفو المشروع المختار على التاريخ

            bool hasSubCol = false;
            try
            {
                var chk = await DatabaseHelper.ExecuteQueryBg(
                    "SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='subsidiary_id'");
                var chkSub = await DatabaseHelper.ExecuteQueryBg(
                    "SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='subsidiaries'");
                // Subsidiary columns are selected only when both the employees column and the
                // subsidiaries table exist. Otherwise NULL and '' placeholders keep the column
                // names that the row mapping reads.
                hasSubCol = chk.Rows.Count > 0 && chkSub.Rows.Count > 0;
            }
            catch { }

            string subSelect = hasSubCol ? $", e.subsidiary_id, ISNULL(sub.{nameCol}, ISNULL(sub.aname, '')) AS subsidiary_name" : ", NULL AS subsidiary_id, '' AS subsidiary_name";
            string subJoin = hasSubCol ? "LEFT JOIN subsidiaries sub ON e.subsidiary_id = sub.code" : "";

            bool hasSched = false;
            try
            {
                bool b1 = (await DatabaseHelper.ExecuteQueryBg("SELECT TOP 1 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='schedule_id'")).Rows.Count > 0;
                if (b1) b1 = (await DatabaseHelper.ExecuteQueryBg("SELECT TOP 1 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='work_schedules'")).Rows.Count > 0;
                hasSched = b1;
            }
            catch { }
            // 1900-01-07 was a Sunday, so the day difference mod 7 gives 0 for Sunday through 6
            // for Saturday. For example, 1900-01-15 is 8 days later, 8 % 7 = 1, so Monday's shift
            // is picked. Without schedule support the expression is NULL.
            string dayShiftExpr = hasSched
                ? @"CASE DATEDIFF(day, '19000107', da.attendance_date) % 7
                            WHEN 0 THEN sc.sunday_shift_id WHEN 1 THEN sc.monday_shift_id WHEN 2 THEN sc.tuesday_shift_id
                            WHEN 3 THEN sc.wednesday_shift_id WHEN 4 THEN sc.thursday_shift_id WHEN 5 THEN sc.friday_shift_id
                            ELSE sc.saturday_shift_id END"
                : "NULL";
            // The break allowance comes from the first non-zero shift among the row's own shift,
            // the schedule's shift for that weekday and the employee's default shift; NULLIF turns
            // 0 into "none". For example, shift_id 0 with a Tuesday schedule shift 4 uses shift 4.
            string wsJoin = (hasSched ? "LEFT JOIN work_schedules sc ON sc.code = e.schedule_id\n                " : "")
                            + $"LEFT JOIN work_shifts wsb ON wsb.code = COALESCE(NULLIF(da.shift_id, 0), NULLIF({dayShiftExpr}, 0), NULLIF(e.shift_id, 0))";
            // Shift start, end and grace come from ws, which is joined only on the row's own
            // shift_id, while the break allowance comes from wsb. A row with no shift_id therefore
            // has no start/end times, and RecalcLateEarly skips those calculations.
            string sql = $@"SELECT da.emp_id, da.attendance_date, da.shift_id,
                    da.check_in, da.check_out, da.punch1, da.punch2, da.punch3, da.punch4, da.punch5, da.punch6, da.check_in_method, da.check_out_method,
                    da.check_in_location_id, da.check_out_location_id,
                    da.check_in_lat, da.check_in_lng, da.check_out_lat, da.check_out_lng,
                    da.check_in_photo, da.check_out_photo,
                    da.face_match_score_in, da.face_match_score_out,
                    da.work_hours, da.overtime_hours, da.late_minutes, da.early_leave_minutes,
                    da.status, da.is_manual, da.manual_reason, da.approved_by, da.notes,
                    da.company_id, da.Id,
                    e.emp_code, 
                    ISNULL(e.full_name_{(_language == 0 ? "ar" : "en")}, e.full_name_en) AS emp_name,
                    ISNULL(d.{nameCol}, '') AS dept_name
                    {subSelect},
                    ws.start_time AS shift_start, ws.end_time AS shift_end,
                    ISNULL(ws.grace_in_min, 0) AS grace_in,
                    ISNULL(ws.grace_out_min, 0) AS grace_out,
                    ISNULL(wsb.break_duration_min, 0) AS brk_allow
                FROM daily_attendance da
                LEFT JOIN employees e ON da.emp_id = e.emp_code
                LEFT JOIN departments d ON e.dept_id = d.code
                {subJoin}
                LEFT JOIN work_shifts ws ON da.shift_id = ws.code
                {wsJoin}
                WHERE da.attendance_date BETWEEN {dateFilter}";

            // The subsidiary filter is applied only when the schema supports it, so a stored
            // subsidiary selection is ignored on databases without the column.
            if (_filterSubsidiaryId != "" && hasSubCol)
                sql += " AND e.subsidiary_id = '" + DatabaseHelper.SafeString(_filterSubsidiaryId) + "'";
            if (_filterDeptId > 0) sql += $" AND e.dept_id = {_filterDeptId}";
            // "AnyPresent" matches any row with a check-in or a Present, Late or EarlyLeave
            // status. "AnyLate" matches any row with positive late minutes whatever its status.
            // Any other non-empty key must equal da.status exactly.
            if (_filterStatus == "AnyPresent")
                sql += " AND (da.check_in IS NOT NULL OR da.status IN (N'Present', N'Late', N'EarlyLeave'))";
            else if (_filterStatus == "AnyLate")
                sql += " AND da.late_minutes > 0";
            else if (!string.IsNullOrEmpty(_filterStatus))
                sql += " AND da.status = N'" + DatabaseHelper.SafeString(_filterStatus) + "'";

            // Ordering by employee and then date groups each employee's days together when a range
            // spans several days.
            sql += " ORDER BY e.emp_code, da.attendance_date";

            var dt = await DatabaseHelper.ExecuteQueryBg(sql);
            // Site moves are loaded once for the whole range and looked up per row. Employee
            // projects are loaded after the main query; ResolveLocation needs them for ranking.
            var smMoves = SiteMoves.Load(_filterDate, _filterDateTo);
            LoadEmpProjects();

            foreach (DataRow row in dt.Rows)
            {
                var item = new DailyAttendanceItem
                {
                    EmpId = row["emp_id"]?.ToString()?.Trim() ?? "",
                    EmpCode = row["emp_code"]?.ToString()?.Trim() ?? "",
                    EmpName = row["emp_name"]?.ToString()?.Trim() ?? "",
                    DeptName = row["dept_name"]?.ToString()?.Trim() ?? "",
                    SubsidiaryId = SafeIntNullable(row["subsidiary_id"]),
                    SubsidiaryName = row["subsidiary_name"]?.ToString()?.Trim() ?? "",
                    ShiftId = SafeInt(row["shift_id"]),
                    AttendanceDate = SafeDate(row["attendance_date"]) ?? DateTime.Today,
                    CheckInTime = SafeDate(row["check_in"]),
                    CheckOutTime = SafeDate(row["check_out"]),
                    Punch2 = SafeDate(row["punch2"]),
                    Punch3 = SafeDate(row["punch3"]),
                    Punch4 = SafeDate(row["punch4"]),
                    Punch5 = SafeDate(row["punch5"]),
                    BreakAllowMin = SafeInt(row["brk_allow"]),
                    CheckInMethod = CleanText(row["check_in_method"]),
                    CheckOutMethod = CleanText(row["check_out_method"]),
                    CheckInLocationId = SafeInt(row["check_in_location_id"]),
                    CheckOutLocationId = SafeInt(row["check_out_location_id"]),
                    CheckInLat = SafeDecimal(row["check_in_lat"]),
                    CheckInLng = SafeDecimal(row["check_in_lng"]),
                    CheckOutLat = SafeDecimal(row["check_out_lat"]),
                    CheckOutLng = SafeDecimal(row["check_out_lng"]),
                    CheckInPhoto = CleanText(row["check_in_photo"]),
                    CheckOutPhoto = CleanText(row["check_out_photo"]),
                    FaceMatchScoreIn = SafeDecimal(row["face_match_score_in"]),
                    FaceMatchScoreOut = SafeDecimal(row["face_match_score_out"]),
                    WorkHours = SafeDecimal(row["work_hours"]),
                    OvertimeHours = SafeDecimal(row["overtime_hours"]),
                    LateMinutes = SafeInt(row["late_minutes"]),
                    EarlyLeaveMinutes = SafeInt(row["early_leave_minutes"]),
                    StatusKey = CleanText(row["status"], "Present"),
                    IsManual = SafeBool(row["is_manual"]),
                    ManualReason = CleanText(row["manual_reason"]),
                    ApprovedBy = SafeInt(row["approved_by"]),
                    Notes = CleanText(row["notes"]),
                    CompanyId = SafeInt(row["company_id"]),
                    DbId = SafeInt(row["Id"]),
                    ShiftStart = ParseTime(row["shift_start"]),
                    ShiftEnd = ParseTime(row["shift_end"]),
                    GraceIn = SafeInt(row["grace_in"]),
                    GraceOut = SafeInt(row["grace_out"]),
                };
                // الموقع من الإحداثيات (الاسم + داخل/خارج النطاق)
                string? empProj; _empProjOnDate.TryGetValue(item.EmpId ?? "", out empProj);
                // Check-in and check-out are resolved independently, each preferring the location
                // recorded on the row, then geofence matches on the employee's project, then any
                // nearest site.
                var rci = ResolveLocation(item.CheckInLat, item.CheckInLng, item.CheckInLocationId, empProj);
                item.CheckInLocationResolvedId = rci.Code;
                item.CheckInLocationName = rci.DisplayText;
                item.CheckInInRange = rci.InRange;
                var rco = ResolveLocation(item.CheckOutLat, item.CheckOutLng, item.CheckOutLocationId, empProj);
                item.CheckOutLocationResolvedId = rco.Code;
                item.CheckOutLocationName = rco.DisplayText;
                item.CheckOutInRange = rco.InRange;
                // تنقّلات الموظف خلال اليوم بين الوحدات من سجل الأجهزة (حركات الموقع)
                if (smMoves.TryGetValue(SiteMoves.Key(item.EmpId, item.AttendanceDate), out var smList))
                {
                    // Segments are built from check-in, check-out and the resolved check-in
                    // location name plus the device moves for that employee and day; only their
                    // summary text is kept on the item.
                    List<SiteMoves.Segment> segs = SiteMoves.BuildSegments(item.CheckInTime, item.CheckOutTime, null, item.CheckInLocationName, smList);
                    item.SiteMovesText = SiteMoves.Summary(segs, _language);
                }

                // فلتر المشروع: الموظف موزع على هذا المشروع (عبر الإسناد) أو أحد أيامه فى موقع مرتبط به
                if (_filterProject.Length > 0
                    && !_projEmps.Contains(item.EmpId ?? "") && !_projEmps.Contains(item.EmpCode ?? "")
                    && !string.Equals(LocationProject(item.CheckInLocationResolvedId), _filterProject, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(LocationProject(item.CheckOutLocationResolvedId), _filterProject, StringComparison.OrdinalIgnoreCase))
                    continue;

                // فلتر الموقع (الدخول أو الخروج)
                if (_filterLocationId > 0 && item.CheckInLocationResolvedId != _filterLocationId && item.CheckOutLocationResolvedId != _filterLocationId)
                    continue;

                // A row reaches this point only if no project filter is set or the employee is
                // assigned to the project (by EmpId or EmpCode) or either resolved location
                // belongs to it, and if no location filter is set or either resolved location
                // matches it.
                _items.Add(item);
            }

            // The blank entry row is appended after the data rows, so UpdateRecordsCount treats
            // the last item as that row when counting.
            AddEmptyRow();
            UpdateRecordsCount();
            UpdateSummary();
            // The success status is shown only after the row list, count and summary have all been
            // rebuilt.
            UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
        }
        catch (Exception ex)
        {
            // Any failure in the query or the row mapping is shown on the status bar instead of
            // being thrown to LoadData.
            UpdateStatus(ex.Message, false);
        }
    }

    /// <summary>
    /// Accepts the SQL time type as TimeSpan, a DateTime by taking its time of day, or text such as
    /// "08:30:00". Anything else, or a parse error, gives null.
    /// </summary>
    private TimeSpan? ParseTime(object? val)
    {
        if (val == null || val == DBNull.Value) return null;
        try
        {
            if (val is TimeSpan ts) return ts;
            if (val is DateTime dt) return dt.TimeOfDay;
            if (TimeSpan.TryParse(val.ToString(), out TimeSpan parsed)) return parsed;
        }
        catch { }
        return null;
    }

    /// <summary>
    /// The blank row is dated at the range start and defaults to Present. Because its EmpId is
    /// empty, saves, deletes, summary counts and printing skip it, while the quick search always
    /// keeps it visible.
    /// </summary>
    private void AddEmptyRow()
    {
        if (!_canEdit) return;
        _items.Add(new DailyAttendanceItem { AttendanceDate = _filterDate, StatusKey = "Present" });
    }

    private string FmtTime(DateTime dt) => dt.ToString("HH:mm:ss");

    /// <summary>
    /// Late minutes, early-leave minutes and overtime are recomputed from zero each time, so
    /// repeated edits do not add up. Each value uses only the time of day of the punch.
    /// </summary>
    private void RecalcLateEarly(DailyAttendanceItem item)
    {
        item.LateMinutes = 0;
        item.EarlyLeaveMinutes = 0;
        item.OvertimeHours = 0;   // يُعاد الحساب — لن يتراكم

        if (item.ShiftStart.HasValue && item.CheckInTime.HasValue)
        {
            // Late counts only the minutes beyond the grace period. For example, a shift starting
            // 08:00 with 10 grace minutes and a check-in at 08:25 gives 25 − 10 = 15 late minutes,
            // while 08:09 gives none.
            double diffIn = (item.CheckInTime.Value.TimeOfDay - item.ShiftStart.Value).TotalMinutes;
            if (diffIn > item.GraceIn)
                item.LateMinutes = (int)(diffIn - item.GraceIn);
        }

        if (item.ShiftEnd.HasValue && item.CheckOutTime.HasValue)
        {
            TimeSpan outT = item.CheckOutTime.Value.TimeOfDay;
            // Early leave works the same way from the shift end. For example, an end time of 17:00
            // with 5 grace minutes and a check-out at 16:30 gives 30 − 5 = 25 minutes.
            double diffOut = (item.ShiftEnd.Value - outT).TotalMinutes;
            if (diffOut > item.GraceOut)
                item.EarlyLeaveMinutes = (int)(diffOut - item.GraceOut);

            // Overtime is the time after the shift end, with no grace. For example, a check-out at
            // 17:45 for a 17:00 end gives 0.75 hours, rounded to two decimals.
            double overH = (outT - item.ShiftEnd.Value).TotalHours;
            if (overH > 0) item.OvertimeHours = Math.Round((decimal)overH, 2);
        }

        // Only Present and Late switch between each other based on the recalculated lateness.
        // Absent, OnLeave and other statuses are left as set.
        if (item.StatusKey == "Present" || item.StatusKey == "Late")
            item.StatusKey = item.LateMinutes > 0 ? "Late" : "Present";
    }

    /// <summary>
    /// Builds the anonymous snapshot passed to SyncService as the new state. Times are the
    /// attendance date plus the punch's time of day, both methods are "Manual" and IsManual is
    /// true, matching what UpsertItem writes.
    /// </summary>
    private object BuildAttData(DailyAttendanceItem item)
    {
        string date = item.AttendanceDate.ToString("yyyy-MM-dd");
        return new
        {
            item.EmpId,
            AttendanceDate = date,
            item.ShiftId,
            CheckIn = item.CheckInTime.HasValue ? date + " " + FmtTime(item.CheckInTime.Value) : "",
            CheckOut = item.CheckOutTime.HasValue ? date + " " + FmtTime(item.CheckOutTime.Value) : "",
            CheckInMethod = "Manual",
            CheckOutMethod = "Manual",
            item.WorkHours,
            item.OvertimeHours,
            item.LateMinutes,
            item.EarlyLeaveMinutes,
            item.StatusKey,
            IsManual = true,
            ManualReason = item.ManualReason ?? "",
            Notes = item.Notes ?? ""
        };
    }

    /// <summary>
    /// Saves only the notes when a row exists for that employee and date. With no row yet it falls
    /// back to a full UpsertItem, so a note typed on an unsaved day creates the record.
    /// </summary>
    private bool SaveNotesOnly(DailyAttendanceItem item)
    {
        try
        {
            string date = item.AttendanceDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

            int dbId = DatabaseHelper.ExecuteScalar<int>(
                $"SELECT TOP 1 Id FROM {TABLE_NAME} WHERE emp_id=N'{DatabaseHelper.SafeString(item.EmpId)}' AND attendance_date='{date}'");

            // ExecuteScalar<int> gives an Id of 0 or less here when no row matches, which sends
            // the item down the insert path.
            if (dbId <= 0)
                return UpsertItem(item);

            item.DbId = dbId;
            string notes = DatabaseHelper.SafeString(item.Notes ?? "");

            DatabaseHelper.ExecuteNonQuery(
                $@"UPDATE {TABLE_NAME} SET notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE()
                    WHERE Id={dbId}");

            var oldNotes = new { EmpId = item.EmpId, Date = date };
            var newNotes = new { EmpId = item.EmpId, Date = date, Notes = item.Notes ?? "" };
            // The old snapshot holds only employee and date, and the new one adds Notes, so the
            // sync record describes a notes-only change.
            _syncService?.TrackUpdate(TABLE_NAME, dbId, oldNotes, newNotes);

            return true;
        }
        catch (Exception ex)
        {
            UpdateStatus(ex.Message, false);
            return false;
        }
    }

    /// <summary>
    /// Returns false without saving when the employee is empty or PayrollLock refuses the date. An
    /// existing row for the same employee and date is updated, otherwise a new one is inserted. In
    /// both cases the change is reported to SyncService.
    /// </summary>
    private bool UpsertItem(DailyAttendanceItem item)
    {
        if (string.IsNullOrEmpty(item.EmpId)) return false;
        // PayrollLock.Allow decides whether the date can still be changed; a refusal here leaves
        // the grid edit in place but nothing is written.
        if (!Work_Hub.Services.PayrollLock.Allow(item.AttendanceDate)) return false;   // مقفول

        try
        {
            string checkIn = item.CheckInTime.HasValue ? $"'{item.CheckInTime:yyyy-MM-dd HH:mm:ss}'" : "NULL";
            string checkOut = item.CheckOutTime.HasValue ? $"'{item.CheckOutTime:yyyy-MM-dd HH:mm:ss}'" : "NULL";
            string reason = DatabaseHelper.SafeString(item.ManualReason ?? "");
            string notes = DatabaseHelper.SafeString(item.Notes ?? "");
            // Decimals are formatted with the invariant culture so the SQL literal always uses a
            // dot, e.g. 7.5 rather than "7,5".
            string workHours = item.WorkHours.ToString(CultureInfo.InvariantCulture);
            string overtime = item.OvertimeHours.ToString(CultureInfo.InvariantCulture);
            string empId = DatabaseHelper.SafeString(item.EmpId);
            string statusKey = DatabaseHelper.SafeString(item.StatusKey ?? "");

            // This snapshot does two jobs: it chooses update or insert, and it becomes the "old"
            // state sent with TrackUpdate.
            object? oldRec = GetExistingRecord(item);

            if (oldRec != null)
            {
                // The Id is looked up again because the snapshot does not carry it, and the UPDATE
                // and sync entry are keyed by that Id.
                int dbId = DatabaseHelper.ExecuteScalar<int>(
                    $"SELECT TOP 1 Id FROM {TABLE_NAME} WHERE emp_id='{empId}' AND attendance_date='{item.AttendanceDate:yyyy-MM-dd}'");
                item.DbId = dbId;
                DatabaseHelper.ExecuteNonQuery(
                    $@"UPDATE {TABLE_NAME} SET
                        check_in={checkIn}, check_out={checkOut},
                        check_in_method=N'Manual', check_out_method=N'Manual',
                        work_hours={workHours}, overtime_hours={overtime},
                        late_minutes={item.LateMinutes}, early_leave_minutes={item.EarlyLeaveMinutes},
                        status=N'{statusKey}',
                        is_manual=1, manual_reason=N'{reason}', notes=N'{notes}',
                        approved_by={App.UserCode}, modified_by={App.UserCode}, modified_date=GETDATE()
                        WHERE Id={dbId}");

                var newRec = BuildAttData(item);
                _syncService?.TrackUpdate(TABLE_NAME, dbId, oldRec, newRec);
            }
            else
            {
                // The INSERT and SELECT SCOPE_IDENTITY run as one batch, so the new row's Id comes
                // back as the scalar and is stored on the item for later deletes and sync.
                int dbId = DatabaseHelper.ExecuteScalar<int>(
                    $@"INSERT INTO {TABLE_NAME}
                        (emp_id, attendance_date, shift_id, check_in, check_out,
                         check_in_method, check_out_method,
                         work_hours, overtime_hours, late_minutes, early_leave_minutes,
                         status, is_manual, manual_reason, notes, approved_by,
                         company_id, created_by, created_date, Iding, pc_nm)
                        VALUES
                        ('{empId}', '{item.AttendanceDate:yyyy-MM-dd}', {item.ShiftId}, {checkIn}, {checkOut},
                         N'Manual', N'Manual',
                         {workHours}, {overtime}, {item.LateMinutes}, {item.EarlyLeaveMinutes},
                         N'{statusKey}', 1, N'{reason}', N'{notes}', {App.UserCode},
                         {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}');
                        SELECT CAST(SCOPE_IDENTITY() AS INT)");

                item.DbId = dbId;
                item.IsManual = true;
                var newRec = BuildAttData(item);
                _syncService?.TrackInsert(TABLE_NAME, item.DbId, newRec);
            }

            return true;
        }
        catch (Exception ex)
        {
            UpdateStatus(ex.Message, false);
            return false;
        }
    }

    /// <summary>
    /// Reads the stored row for the item's employee and date into an anonymous snapshot with the
    /// same shape as BuildAttData. It returns null both when no row exists and when the query
    /// throws.
    /// </summary>
    private object? GetExistingRecord(DailyAttendanceItem item)
    {
        try
        {
            var dt = DatabaseHelper.ExecuteQuery($@"SELECT emp_id, attendance_date, shift_id,
                    check_in, check_out, check_in_method, check_out_method,
                    work_hours, overtime_hours, late_minutes, early_leave_minutes,
                    status, is_manual, manual_reason, notes
                    FROM {TABLE_NAME} WHERE emp_id = '{DatabaseHelper.SafeString(item.EmpId)}' AND attendance_date = '{item.AttendanceDate:yyyy-MM-dd}'");

            if (dt.Rows.Count > 0)
            {
                var r = dt.Rows[0];
                return new
                {
                    EmpId = CleanText(r["emp_id"]),
                    AttendanceDate = SafeDate(r["attendance_date"])?.ToString("yyyy-MM-dd") ?? "",
                    ShiftId = SafeInt(r["shift_id"]),
                    CheckIn = SafeDate(r["check_in"])?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
                    CheckOut = SafeDate(r["check_out"])?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
                    CheckInMethod = CleanText(r["check_in_method"]),
                    CheckOutMethod = CleanText(r["check_out_method"]),
                    WorkHours = SafeDecimal(r["work_hours"]),
                    OvertimeHours = SafeDecimal(r["overtime_hours"]),
                    LateMinutes = SafeInt(r["late_minutes"]),
                    EarlyLeaveMinutes = SafeInt(r["early_leave_minutes"]),
                    StatusKey = CleanText(r["status"]),
                    IsManual = SafeBool(r["is_manual"]),
                    ManualReason = CleanText(r["manual_reason"]),
                    Notes = CleanText(r["notes"])
                };
            }
        }
        catch { }
        return null;
    }

    /// <summary>
    /// The row is taken from the button's Tag, so the delete column's template must bind Tag to the
    /// row item. Users without delete rights only get a status message.
    /// </summary>
    private void BtnDeleteRow_Click(object sender, RoutedEventArgs e)
    {
        if (!_canDelete)
        {
            UpdateStatus(_language == 0
                ? "لا تملك صلاحية حذف سجلات الحضور"
                : "You do not have permission to delete attendance records", false);
            return;
        }
        if (sender is FrameworkElement fe && fe.Tag is DailyAttendanceItem item)
            DeleteItem(item);
    }

    /// <summary>
    /// Asks for confirmation, snapshots the stored row for sync and writes an activity entry with
    /// employee, date and status. It then deletes the row by employee and date and reloads the
    /// grid.
    /// </summary>
    private void DeleteItem(DailyAttendanceItem item)
    {
        if (string.IsNullOrEmpty(item.EmpId)) return;
        if (!Work_Hub.Services.PayrollLock.Allow(item.AttendanceDate)) return;   // مقفول

        if (Work_Hub.Tools.msk_ask.Show(_language == 0
            ? "هل تريد حذف سجل الحضور هذا؟"
            : "Do you want to delete this attendance record?"))
        {
            try
            {
                // The snapshot is taken before deletion so TrackDelete can carry the removed
                // values.
                object? oldRec = GetExistingRecord(item);

                // نسجّل الصف فى سجل النشاط قبل حذفه
                try { Work_Hub.Services.ActivityLog.Add("DELETE", TABLE_NAME, item.EmpId, item.EmpId + " | " + item.AttendanceDate.ToString("yyyy-MM-dd") + " | " + item.Status, ""); } catch { }

                // If no stored row exists, for example for a day that was never saved, nothing is
                // deleted and a "not found" message is shown.
                if (oldRec == null)
                {
                    Work_Hub.Tools.msgs.Show(_language == 0 ? "السجل غير موجود" : "Record not found");
                    return;
                }

                // The delete matches on employee and date, while the sync entry uses item.DbId,
                // which holds the Id loaded or saved for this row.
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM {TABLE_NAME} WHERE emp_id = '{DatabaseHelper.SafeString(item.EmpId)}' AND attendance_date = '{item.AttendanceDate:yyyy-MM-dd}'");
                _syncService?.TrackDelete(TABLE_NAME, item.DbId, oldRec);

                // A full reload rebuilds the list, the blank row, the count and the summary after
                // the deletion.
                LoadData();
                UpdateStatus(_language == 0 ? "تم الحذف بنجاح" : "Deleted successfully", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }
    }

    /// <summary>
    /// Without edit rights the edit is cancelled. Only committed edits on rows with an employee are
    /// saved; cancelled edits and the blank entry row are ignored.
    /// </summary>
    private void DgItems_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        if (!_canEdit) { e.Cancel = true; return; }
        if (e.EditAction != DataGridEditAction.Commit) return;
        object rowItem = e.Row.Item;
        if (!(rowItem is DailyAttendanceItem item)) return;
        if (string.IsNullOrEmpty(item.EmpId)) return;

        // A notes edit saves just the notes column. It is deferred with BeginInvoke because
        // CellEditEnding fires before the edited value reaches the item.
        if (e.Column == colNotes)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (SaveNotesOnly(item))
                    UpdateStatus(_language == 0 ? "تم حفظ الملاحظة — " + item.EmpName : "Note saved — " + item.EmpName, true);
            }), System.Windows.Threading.DispatcherPriority.Background);
            return;
        }

        // Other columns trigger a full recalculation and save at Background priority, after the
        // binding has written the new value into the item.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            RecalcLateEarly(item);
            bool ok = UpsertItem(item);
            if (ok)
            {
                UpdateSummary();
                UpdateStatus(_language == 0 ? "تم حفظ " + item.EmpName : "Saved " + item.EmpName, true);
            }
        }), System.Windows.Threading.DispatcherPriority.Background);
    }

    /// <summary>
    /// After the editing template is built, focus moves to the first TextBox in the current cell
    /// and its text is selected, so typing replaces the old value.
    /// </summary>
    private void DgItems_BeginningEdit(object? s, DataGridBeginningEditEventArgs e)
    {
        Dispatcher.BeginInvoke(new Action(() =>
        {
            var cell = dgItems.CurrentCell;
            if (cell.Column != null && cell.Item != null)
            {
                var cellContent = cell.Column.GetCellContent(cell.Item);
                if (cellContent != null)
                {
                    var tb = FVC<TextBox>(cellContent.Parent!);
                    if (tb != null) { tb.Focus(); tb.SelectAll(); }
                }
            }
        }), DispatcherPriority.Input);
    }

    /// <summary>
    /// Covers cells whose editing element is itself a TextBox; the focus and selection are deferred
    /// to Input priority so they run after WPF finishes preparing the cell.
    /// </summary>
    private void DgItems_PreparingCellForEdit(object? s, DataGridPreparingCellForEditEventArgs e)
    {
        Dispatcher.BeginInvoke(new Action(() =>
        {
            if (e.EditingElement is TextBox tb) { tb.Focus(); tb.SelectAll(); }
        }), DispatcherPriority.Input);
    }

    /// <summary>
    /// Depth-first search of the visual tree that returns the first descendant of type T, not p
    /// itself, or null when none exists.
    /// </summary>
    private T? FVC<T>(DependencyObject p) where T : DependencyObject
    {
        if (p == null) return null;
        for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(p); i++)
        {
            var ch = System.Windows.Media.VisualTreeHelper.GetChild(p, i);
            if (ch is T r) return r;
            var x = FVC<T>(ch);
            if (x != null) return x;
        }
        return null;
    }

    /// <summary>
    /// Once the page is shown, the last item is selected and scrolled into view; when editing is
    /// allowed, this is the blank entry row.
    /// </summary>
    private void Page_Loaded(object s, RoutedEventArgs e)
    {
        Dispatcher.BeginInvoke(new Action(() =>
        {
            if (_items.Count > 0)
            {
                dgItems.SelectedItem = _items[_items.Count - 1];
                dgItems.ScrollIntoView(dgItems.SelectedItem);
            }
        }), System.Windows.Threading.DispatcherPriority.Background);
    }

    /// <summary>
    /// Sets the combo value and the filter field together, so the filter holds even if the
    /// handler's reload is suppressed. A status key with no matching option leaves the combo
    /// without a match while the filter still uses the key.
    /// </summary>
    private void SelectStatus(string status)
    {
        cmbStatus.SelectedValue = status ?? "";
        _filterStatus = status ?? "";
    }

    /// <summary>
    /// Public entry point that switches an existing page to a single day and status key, then
    /// reloads once. Suppression stops the picker and status handlers from each starting their own
    /// load.
    /// </summary>
    public void ShowFor(DateTime date, string status)
    {
        _suppressDataLoad = true;
        _filterDate = date.Date;
        _filterDateTo = _filterDate;
        dpFilterDate.SelectedDate = _filterDate;
        dpFilterDateTo.SelectedDate = _filterDateTo;
        SelectStatus(status);
        _suppressDataLoad = false;
        LoadData();
        dgItems.ItemsSource = null;
        dgItems.ItemsSource = _items;
    }

    /// <summary>
    /// SelectedValue is an int because LoadDepartments uses int Ids. A value of 0 means All and
    /// adds no SQL condition.
    /// </summary>
    private void CmbDepartment_SelectionChanged(object s, SelectionChangedEventArgs e)
    {
        if (cmbDepartment.SelectedValue is int v) _filterDeptId = v;
        if (_isLoaded && !_suppressDataLoad)
        {
            LoadData();
            dgItems.ItemsSource = null;
            dgItems.ItemsSource = _items;
        }
    }

    /// <summary>
    /// The selected key is one of LoadStatusFilter's Ids; "" clears the status condition.
    /// </summary>
    private void CmbStatus_SelectionChanged(object s, SelectionChangedEventArgs e)
    {
        if (cmbStatus.SelectedValue is string v) _filterStatus = v;
        if (_isLoaded && !_suppressDataLoad)
        {
            LoadData();
            dgItems.ItemsSource = null;
            dgItems.ItemsSource = _items;
        }
    }

    /// <summary>
    /// Location Ids are shorts, and 0 means All. The filter is applied in memory against both
    /// resolved locations.
    /// </summary>
    private void CmbLocation_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cmbLocation.SelectedValue is short v) _filterLocationId = v;
        if (_isLoaded && !_suppressDataLoad) { LoadData(); dgItems.ItemsSource = null; dgItems.ItemsSource = _items; }
    }

    // فلتر بحث سريع ذكى: يفلتر الصفوف فى الذاكرة (العرض على كل التحميل)
    private void TxtQuickSearch_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Typing filters the current view only, with no database query. The hint shows only while
        // the box is empty.
        _quickSearch = txtQuickSearch.Text?.Trim() ?? "";
        txtQuickSearchHint.Visibility = _quickSearch.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        ApplyQuickSearch();
    }

    /// <summary>
    /// Case-insensitive substring test under the current culture; empty values never match.
    /// </summary>
    private static bool QsHas(string? v, string q)
        => !string.IsNullOrEmpty(v) && v.IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0;

    private void ApplyQuickSearch()
    {
        try
        {
            // Pending cell and row edits are committed first, because WPF does not allow changing
            // a view's Filter while an edit is open.
            try { dgItems.CommitEdit(DataGridEditingUnit.Cell, true); dgItems.CommitEdit(DataGridEditingUnit.Row, true); } catch { }
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(_items);
            if (view == null) return;
            string q = _quickSearch;
            view.Filter = q.Length == 0 ? null : o =>
            {
                if (!(o is DailyAttendanceItem x)) return false;
                // Rows with neither EmpId nor EmpCode, such as the blank entry row, always pass,
                // so new entries stay reachable while searching.
                if (string.IsNullOrEmpty(x.EmpId) && string.IsNullOrEmpty(x.EmpCode)) return true; // صف الإضافة
                return QsHas(x.EmpCode, q) || QsHas(x.EmpId, q) || QsHas(x.EmpName, q) || QsHas(x.DeptName, q)
                    || QsHas(x.CheckInLocationName, q) || QsHas(x.CheckOutLocationName, q) || QsHas(x.Status, q)
                    || Helpers.EmployeeNoCache.Matches(x.EmpId, q) || Helpers.EmployeeNoCache.Matches(x.EmpCode, q);
            };
        }
        catch { }
    }

    private void SetQuickSearchHint()
    {
        if (txtQuickSearchHint != null)
            txtQuickSearchHint.Text = _language == 0
                ? "بحث بالاسم أو الكود أو الرقم الوظيفى أو الموقع"
                : "Search name, code, employee no. or location";
    }

    /// <summary>
    /// Reloads with the current filters without rebinding the grid.
    /// </summary>
    private void BtnSearch_Click(object s, RoutedEventArgs e) => LoadData();

    /// <summary>
    /// Reloads the subsidiary, department, geofence, project and location lists and then the data.
    /// It resets the project filter to All and, through the rebuilt combos, the subsidiary,
    /// department and location filters too; status and dates are kept.
    /// </summary>
    private void BtnRefresh_Click(object s, RoutedEventArgs e)
    {
        _suppressDataLoad = true;
        LoadSubsidiariesFilter();
        LoadDepartments();
        LoadWorkLocationsForGeo();
        _allLocs.Clear(); _filterProject = "";
        LoadProjectsFilter();
        LoadLocationsFilter();
        _suppressDataLoad = false;
        LoadData();
        dgItems.ItemsSource = null;
        dgItems.ItemsSource = _items;
    }

    // ═══ فلتر الفترة: من + إلى — النطاق يتحمّل بنداء واحد ═══
    private void dpFilterDate_DateChanged(object sender, DateTime e)
    {
        if (!_isLoaded || _suppressDataLoad) return;
        // The old start is kept so the end date can follow it. For example, with a range from the
        // 5th to the 5th, picking the 8th as the start moves the end to the 8th. With a range from
        // the 5th to the 7th, picking the 6th keeps the 7th.
        DateTime oldF = _filterDate;
        try { _filterDate = Convert.ToDateTime(dpFilterDate.Text).Date; }
        catch { _filterDate = DateTime.Today; }
        // لو "إلى" ما تحركتش يدوياً نخليها مع "من" (يوم واحد زى الأول)
        if (_filterDateTo == oldF || _filterDateTo < _filterDate) _filterDateTo = _filterDate;
        // ClampRange may still swap or shorten the range and will update the pickers without
        // triggering another load.
        ClampRange();
        LoadData();
        dgItems.ItemsSource = null;
        dgItems.ItemsSource = _items;
    }

    /// <summary>
    /// An unreadable end date falls back to a single-day range at the current start.
    /// </summary>
    private void dpFilterDateTo_DateChanged(object sender, DateTime e)
    {
        if (!_isLoaded || _suppressDataLoad) return;
        try { _filterDateTo = Convert.ToDateTime(dpFilterDateTo.Text).Date; }
        catch { _filterDateTo = _filterDate; }
        ClampRange();
        LoadData();
        dgItems.ItemsSource = null;
        dgItems.ItemsSource = _items;
    }

    // إلى قبل من → نعكسها؛ ونطاق أطول من MaxRangeDays → نقصّه (مع إعلام)
    private void ClampRange()
    {
        // An end date before the start swaps the two, so picking an earlier end turns it into the
        // new start.
        if (_filterDateTo < _filterDate)
        { var t = _filterDateTo; _filterDateTo = _filterDate; _filterDate = t; }

        string? note = null;
        // The range counts both ends. For example, the 1st to the 10th is 10 days, more than 7, so
        // the end becomes the 7th and the user sees a message pointing to the monthly reports.
        if ((_filterDateTo - _filterDate).TotalDays + 1 > MaxRangeDays)
        {
            _filterDateTo = _filterDate.AddDays(MaxRangeDays - 1);
            note = _language == 0
                ? $"أقصى فترة {MaxRangeDays} أيام — للفترات الأطول استخدم التقرير الشهرى أو كشف الدوام الشهرى"
                : $"Maximum range is {MaxRangeDays} days — use the Monthly Report or Monthly Time Sheet for longer periods";
        }

        // مزامنة العرض بدون إطلاق LoadData
        _suppressDataLoad = true;
        try
        {
            // The pickers are rewritten only when they differ from the clamped values. Suppression
            // keeps these writes from calling the date handlers and reloading again.
            DateTime cf = dpFilterDate.SelectedDate;
            if (cf.Date != _filterDate) dpFilterDate.SelectedDate = _filterDate;
            DateTime ct = dpFilterDateTo.SelectedDate;
            if (ct.Date != _filterDateTo) dpFilterDateTo.SelectedDate = _filterDateTo;
        }
        finally { _suppressDataLoad = false; }

        // The message is shown after suppression is lifted, so a dialog does not leave reloads
        // blocked.
        if (note != null) Work_Hub.Tools.msgs.Show(note);
    }

    /// <summary>
    /// Prints the rows that the grid currently shows, minus the blank entry row. It writes the
    /// header, column widths, captions and 11 data columns into App's shared report fields, then
    /// opens a modal print preview.
    /// </summary>
    private void BtnPrint_Click(object s, RoutedEventArgs e)
    {
        try
        {
            // الصفوف المعروضة = view.Filter + إزالة صف الإضافة الفاضى (بدون EmpId)
            var rows = new List<DailyAttendanceItem>();
            try
            {
                foreach (var o in System.Windows.Data.CollectionViewSource.GetDefaultView(_items))
                    if (o is DailyAttendanceItem d && !string.IsNullOrEmpty(d.EmpId)) rows.Add(d);
            }
            catch
            {
                // If reading the filtered view fails, printing falls back to every loaded row with
                // an employee, ignoring the quick search.
                rows = _items.Where(x => !string.IsNullOrEmpty(x.EmpId)).ToList();
            }
            if (rows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

            // رأس الطباعة (مؤرَّخ — ومن/إلى لو الفترة أطول من يوم)
            bool ranged = _filterDateTo > _filterDate;
            // The header shows the start date, plus "to" and the end date when the range spans
            // more than one day.
            App.rep_hed1 = txtPageTitle.Text + " - " + _filterDate.ToString("yyyy-MM-dd")
                         + (ranged ? (_language == 0 ? " إلى " : " to ") + _filterDateTo.ToString("yyyy-MM-dd") : "");
            App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

            // فلتر الشركة فقط لو ظاهر للمستخدم
            if (_filterSubsidiaryId != "" && _hasMultipleSubs)
            {
                string subName = (cmbSubsidiary.SelectedItem as LookupOption)?.Name ?? "";
                App.rep_sub_hed1 = (_language == 0 ? "الشركة: " : "Subsidiary: ") + subName;
            }

            // صفر كل البيانات القديمة فوراً
            for (int i = 1; i <= 11; i++) App.rep_cols_w[i] = 0;
            // The shared report settings are reset before filling, so values left by an earlier
            // report do not carry over.
            for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
            for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
            for (int i = 1; i <= 11; i++) App.rep_cols_h[i] = 0;

            // الأعمدة الظاهرة فقط
            App.doc_orin = "2";
            // Only columns 1 to 11 get widths and captions. Their order here must match the data1
            // to data11 arrays filled below.
            App.rep_cols_w[1] = 2.0;         // كود
            App.rep_cols_w[2] = 5.5;         // الاسم
            App.rep_cols_w[3] = 2.0;         // حضور
            App.rep_cols_w[4] = 2.0;         // انصراف
            App.rep_cols_w[5] = 3.0;         // موقع الحضور
            App.rep_cols_w[6] = 3.0;         // موقع الانصراف
            App.rep_cols_w[7] = 2.0;         // ساعات العمل
            App.rep_cols_w[8] = 2.0;         // ساعات إضافية
            App.rep_cols_w[9] = 2.0;         // تأخير
            App.rep_cols_w[10] = 2.0;        // خروج مبكر
            App.rep_cols_w[11] = 2.0;        // الحالة

            App.rep_cols[1] = colEmpCode.Header?.ToString() ?? "";
            App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
            App.rep_cols[3] = colCheckIn.Header?.ToString() ?? "";
            App.rep_cols[4] = colCheckOut.Header?.ToString() ?? "";
            App.rep_cols[5] = colCheckInLocation.Header?.ToString() ?? "";
            App.rep_cols[6] = colCheckOutLocation.Header?.ToString() ?? "";
            App.rep_cols[7] = colWorkHours.Header?.ToString() ?? "";
            App.rep_cols[8] = colOvertimeHours.Header?.ToString() ?? "";
            App.rep_cols[9] = colLateMin.Header?.ToString() ?? "";
            App.rep_cols[10] = colEarlyLeaveMin.Header?.ToString() ?? "";
            App.rep_cols[11] = colStatus.Header?.ToString() ?? "";

            // ───── تعطيل الأعمدة غير المطبوعة: عرض 0 + ارتفاع -10 ─────
            for (int col = 12; col <= 26; col++)
            {
                // Columns 12 to 26 are turned off with width 0 and height -10, as the section
                // comment above states.
                App.rep_cols_h[col] = -10;
                App.rep_cols_w[col] = 0;
            }

            int n = rows.Count;
            // Every shared array gets one slot more than the row count; only the first n slots are
            // filled, and arrays for unused columns stay null.
            int arraySize = n + 1;

            // إنشاء كل الأعمدة
            App.data1 = new string[arraySize];
            App.data2 = new string[arraySize];
            App.data3 = new string[arraySize];
            App.data4 = new string[arraySize];
            App.data5 = new string[arraySize];
            App.data6 = new string[arraySize];
            App.data7 = new string[arraySize];
            App.data8 = new string[arraySize];
            App.data9 = new string[arraySize];
            App.data10 = new string[arraySize];
            App.data11 = new string[arraySize];
            App.data12 = new string[arraySize];
            App.data13 = new string[arraySize];
            App.data14 = new string[arraySize];
            App.data15 = new string[arraySize];
            App.data16 = new string[arraySize];
            App.data17 = new string[arraySize];
            App.data18 = new string[arraySize];
            App.data19 = new string[arraySize];
            App.data20 = new string[arraySize];
            App.data21 = new string[arraySize];
            App.data22 = new string[arraySize];
            App.data23 = new string[arraySize];
            App.data24 = new string[arraySize];
            App.data25 = new string[arraySize];
            App.data26 = new string[arraySize];

            // الأعمدة التوقيع
            App.datasignature1 = new string[arraySize];
            App.datasignature2 = new string[arraySize];
            App.datasignature3 = new string[arraySize];
            App.datasignature4 = new string[arraySize];
            App.datasignature5 = new string[arraySize];
            App.datasignature6 = new string[arraySize];
            App.datasignature7 = new string[arraySize];
            App.datasignature8 = new string[arraySize];
            App.datasignature9 = new string[arraySize];
            App.datasignature10 = new string[arraySize];
            App.datasignature11 = new string[arraySize];
            App.datasignature12 = new string[arraySize];
            App.datasignature13 = new string[arraySize];
            App.datasignature14 = new string[arraySize];

            // الأعمدة الإضافية
            App.datalast1 = new string[arraySize];
            App.datalast2 = new string[arraySize];
            App.datalast3 = new string[arraySize];
            App.datalast4 = new string[arraySize];
            App.datalast5 = new string[arraySize];
            App.datalast6 = new string[arraySize];
            App.datalast7 = new string[arraySize];
            App.datalast8 = new string[arraySize];
            App.datalast9 = new string[arraySize];
            App.datalast10 = new string[arraySize];
            App.datalast11 = new string[arraySize];
            App.datalast12 = new string[arraySize];
            App.datalast13 = new string[arraySize];
            App.datalast14 = new string[arraySize];

            // الألوان
            App.data_back_color = new System.Drawing.Color[arraySize];
            App.data_Fore_color = new System.Drawing.Color[arraySize];

            // rows[i] goes into slot i of each column array. Missing times print as empty strings,
            // hours with two decimals and minutes as whole numbers.
            for (int i = 0; i < n; i++)
            {
                var it = rows[i];
                App.data1[i] = Helpers.EmpNoDisplay.Display(it.EmpCode);
                // With a multi-day range the same employee can appear once per day, so the month
                // and day are added to the name to tell the lines apart.
                App.data2[i] = ranged ? $"{it.EmpName}  ({it.AttendanceDate:MM/dd})" : it.EmpName; // اسم الموظف (مع تاريخ لو الفترة أطول من يوم)
                App.data3[i] = it.CheckInTime.HasValue ? it.CheckInTime.Value.ToString("HH:mm") : "";
                App.data4[i] = it.CheckOutTime.HasValue ? it.CheckOutTime.Value.ToString("HH:mm") : "";
                App.data5[i] = it.CheckInLocationName;
                App.data6[i] = it.CheckOutLocationName;
                App.data7[i] = it.WorkHours.ToString("F2");
                App.data8[i] = it.OvertimeHours.ToString("F2");
                App.data9[i] = it.LateMinutes.ToString();
                App.data10[i] = it.EarlyLeaveMinutes.ToString();
                App.data11[i] = it.Status;
            }

            App.ReportName = txtPageTitle.Text;

            // Print settings are read from App's static fields set above, so they must all be
            // assigned before the preview is built.
            var preview = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
            preview.ApplyTheme(_isDarkMode);
            preview.ShowDialog();
        }
        catch (Exception ex)
        {
            UpdateStatus(ex.Message, false);
        }
    }

    /// <summary>
    /// The help window is owned by this page's window, so it stays above it while shown modally.
    /// </summary>
    private void BtnHelp_Click(object sender, RoutedEventArgs e)
    {
        var helpWindow = new Work_Hub.Windows.DailyAttendanceHelpWindow(_language);
        helpWindow.ApplyTheme(_isDarkMode);
        helpWindow.Owner = Window.GetWindow(this);
        helpWindow.ShowDialog();
    }

    /// <summary>
    /// Minimizing only hides the control; its filters and loaded rows stay as they were.
    /// </summary>
    private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
    private void BtnClose_Click(object s, RoutedEventArgs e)
    {
        // Inside a desktop window the page is closed through that window. Otherwise it is detached
        // from its parent content control.
        if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
        if (this.Parent is ContentControl cc) cc.Content = null;
    }

    private void UpdateRecordsCount()
    {
        // The last item is not counted. For example, 12 items show "11 records".
        int count = _items.Count > 0 ? _items.Count - 1 : 0;
        txtRecordsCount.Text = _language == 0 ? $"{count} سجل" : $"{count} records";
    }

    private void UpdateSummary()
    {
        // Only rows with an employee are counted. Present includes Late. The final count is rows
        // with a check-in whose check-in location was not resolved as in range, which is labelled
        // "Out of range".
        var rows = _items.Where(x => !string.IsNullOrEmpty(x.EmpId)).ToList();
        int present = rows.Count(x => x.StatusKey == "Present" || x.StatusKey == "Late");
        int absent = rows.Count(x => x.StatusKey == "Absent");
        int leave = rows.Count(x => x.StatusKey == "OnLeave");
        int late = rows.Count(x => x.CheckInTime.HasValue && !x.CheckInInRange);
        txtSummary.Text = _language == 0
            ? $"✅ حاضر: {present} | ❌ غائب: {absent} | 📋 إجازة: {leave} | ⚠ خارج النطاق: {late}"
            : $"✅ Present: {present} | ❌ Absent: {absent} | 📋 Leave: {leave} | ⚠ Out of range: {late}";
    }

    // الرسالة فى شريط الحالة أسفل الشاشة (مع الأنيميشن)، والمربع الأخضر/الأحمر لنتيجة العملية
    private void UpdateStatus(string msg, bool ok)
    {
        // Shows a toast, ignoring any toast error, and also sets the status bar text and a green
        // or red indicator.
        try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
        txtStatus.Text = msg;
        statusIndicator.Fill = new SolidColorBrush(
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
    }

    /// <summary>
    /// Replaces the page's named brush resources for dark or light mode. Items.Refresh redraws
    /// existing rows so they pick up the new brushes.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        if (isDarkMode)
        {
            mainGrid.Background = TB("#0F172A");
            Resources["PageBackgroundBrush"] = TB("#0F172A");
            Resources["CardBackgroundBrush"] = TB("#1E293B");
            Resources["GridHeaderBrush"] = TB("#334155");
            Resources["LabelForegroundBrush"] = TB("#94A3B8");
            Resources["ValueForegroundBrush"] = TB("#E2E8F0");
            Resources["GridRowBrush"] = TB("#1E293B");
            Resources["GridAltRowBrush"] = TB("#273548");
            Resources["GridTextBrush"] = TB("#E2E8F0");
            Resources["GridEditBrush"] = TB("#FFFFFF");
        }
        else
        {
            mainGrid.Background = TB("#F1F5F9");
            Resources["PageBackgroundBrush"] = TB("#F1F5F9");
            Resources["CardBackgroundBrush"] = Brushes.White;
            Resources["GridHeaderBrush"] = TB("#475569");
            Resources["LabelForegroundBrush"] = TB("#64748B");
            Resources["ValueForegroundBrush"] = TB("#1E293B");
            Resources["GridRowBrush"] = Brushes.White;
            Resources["GridAltRowBrush"] = TB("#F8FAFC");
            Resources["GridTextBrush"] = TB("#1E293B");
            Resources["GridEditBrush"] = TB("#1E293B");
        }
        dgItems.Items.Refresh();
    }

    /// <summary>
    /// Parses a hex colour string such as "#0F172A" into a new brush each time it is called.
    /// </summary>
    private SolidColorBrush TB(string hex) =>
        new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// Language 0 switches the page to right-to-left with Arabic texts; other values use
    /// left-to-right English. Grid column headers set here are also the captions that printing
    /// copies into the report.
    /// </summary>
    private void ApplyLanguage()
    {
        if (_language == 0)
        {
            FlowDirection = FlowDirection.RightToLeft;
            txtPageTitle.Text = "الحضور اليومي";
            txtPageSubtitle.Text = "تسجيل ومتابعة حضور وانصراف الموظفين";
            lblGridTitle.Text = "سجل الحضور اليومي";
            txtRefreshBtn.Text = "تحديث";
            txtPrintBtn.Text = "طباعة";
            txtSearchBtn.Text = "بحث";
            txtStatus.Text = "جاهز";
            lblFilterDate.Text = "📅 من:";
            lblFilterDateTo.Text = "إلى:";
            lblFilterDept.Text = "🏷️ القسم:";
            lblFilterStatus.Text = "📊 الحالة:";
            lblFilterLocation.Text = "📍 الموقع:";
            lblFilterSubsidiary.Text = "🏢 الشركة:";
            colEmpCode.Header = "كود الموظف";
            colEmpName.Header = "اسم الموظف";
            colDeptName.Header = "القسم";
            colSubsidiary.Header = "الشركة";
            colAttDate.Header = "التاريخ";
            colCheckIn.Header = "وقت الحضور";
            colCheckOut.Header = "وقت الانصراف";
            colBreaks.Header = "بصمات البريك";
            colCheckInLocation.Header = "موقع الحضور";
            colCheckOutLocation.Header = "موقع الانصراف";
            colSiteMoves.Header = "تنقّلات اليوم";
            colCheckInMethod.Header = "طريقة الحضور";
            colCheckOutMethod.Header = "طريقة الانصراف";
            colWorkHours.Header = "ساعات العمل";
            colOvertimeHours.Header = "ساعات إضافية";
            colLateMin.Header = "تأخير (دقيقة)";
            colEarlyLeaveMin.Header = "خروج مبكر (د)";
            colStatus.Header = "الحالة";
            colIsManual.Header = "يدوي 📝";
            colManualReason.Header = "سبب التعديل اليدوي";
            colNotes.Header = "ملاحظات";
        }
        else
        {
            FlowDirection = FlowDirection.LeftToRight;
            txtPageTitle.Text = "Daily Attendance";
            txtPageSubtitle.Text = "Track employee check-in and check-out";
            lblGridTitle.Text = "Daily Attendance Records";
            txtRefreshBtn.Text = "Refresh";
            txtPrintBtn.Text = "Print";
            txtSearchBtn.Text = "Search";
            txtStatus.Text = "Ready";
            lblFilterDate.Text = "📅 From:";
            lblFilterDateTo.Text = "To:";
            lblFilterDept.Text = "🏷️ Department:";
            lblFilterStatus.Text = "📊 Status:";
            lblFilterLocation.Text = "📍 Location:";
            lblFilterSubsidiary.Text = "🏢 Subsidiary:";
            colEmpCode.Header = "Emp Code";
            colEmpName.Header = "Employee Name";
            colDeptName.Header = "Department";
            colSubsidiary.Header = "Subsidiary";
            colAttDate.Header = "Date";
            colCheckIn.Header = "Check In";
            colCheckOut.Header = "Check Out";
            colBreaks.Header = "Break Punches";
            colCheckInLocation.Header = "Check-In Location";
            colCheckOutLocation.Header = "Check-Out Location";
            colSiteMoves.Header = "Site Moves";
            colCheckInMethod.Header = "In Method";
            colCheckOutMethod.Header = "Out Method";
            colWorkHours.Header = "Work Hours";
            colOvertimeHours.Header = "Overtime";
            colLateMin.Header = "Late (min)";
            colEarlyLeaveMin.Header = "Early Leave (m)";
            colStatus.Header = "Status";
            colIsManual.Header = "Manual 📝";
            colManualReason.Header = "Manual Reason";
            colNotes.Header = "Notes";
        }
    }

    // مشروع الموقع المحسوب (لفلتر المشروع)
    private string LocationProject(short? id)
        => id.HasValue ? (_workLocations.FirstOrDefault(w => w.Code == id.Value)?.Project ?? "") : "";

}
