/*
 * Shows a report of reps' location-tracking sessions. It fills rep and company filters, queries
 * the sessions in a date range into a grid with totals, and draws the selected session's route and
 * client visits on a Leaflet map hosted in WebView2. The constructor checks report access, applies
 * theme and language, and binds the grid to _items. The Loaded handler then sets default dates,
 * loads the filters before the sessions because LoadSessions reads their selections, and starts
 * the map. Selecting a row parses that session's route_data with ParseRouteData, fetches visits
 * with GetVisitsForSession and calls the page's JavaScript showRoute; the same points feed the KML
 * export, while printing copies _items and the totals into App's shared static report fields
 * before opening the preview.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Microsoft.Web.WebView2.Wpf;

namespace Work_Hub.salesreps.salesreps4
{
    public partial class LocationTrackingReportPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Selected UI language, copied from App.Language; 0 means Arabic with right-to-left
        /// layout, and any other value means English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Backing collection the grid is bound to. LoadSessions clears and refills it, and
        /// printing and the totals read it, so it holds the rows of the last query.
        /// </summary>
        private ObservableCollection<TrackingReportItem> _items = new();
        /// <summary>
        /// Set only after WebView2 is created and the map page has been navigated to.
        /// RenderRouteOnMapAsync does nothing while it is false, which includes the case where map
        /// setup failed.
        /// </summary>
        private bool _mapInitialized;

        /// <summary>
        /// Third value returned by SubsidiaryFilter.Load, handed back to SubsidiaryFilter.Where
        /// when LoadSessions builds its company clause.
        /// </summary>
        private bool _hasSub;

        public LocationTrackingReportPage()
        {
            InitializeComponent();

            // When access is refused the constructor stops here, so neither Loaded handler is
            // attached, the grid is not bound and no data is ever loaded.
            if (!Services.PermissionGate.RequireReportAccess(this, "salesreps", true))
                return;

            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "salesreps");

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // SetLanguage is static, so the display language is set once for every
            // TrackingReportItem before any rows are created.
            TrackingReportItem.SetLanguage(_language);

            ApplyTheme(_isDarkMode);
            ApplyLanguage();
            // Binding once to the same collection lets LoadSessions refresh the grid by clearing
            // and adding items, without reassigning ItemsSource.
            dgData.ItemsSource = _items;
            Loaded += LocationTrackingReportPage_Loaded;
        }

        private async void LocationTrackingReportPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Default range is the last seven days including today, so a load on day 10 of a
                // month covers day 3 to day 10; BtnReset_Click applies the same range.
                dpDateFrom.SelectedDate = DateTime.Today.AddDays(-7);
                dpDateTo.SelectedDate = DateTime.Today;
                // Reps and companies are loaded before sessions because LoadSessions reads the
                // selected rep's Tag and the selected company value. The map is set up last, so a
                // slow WebView2 start does not hold back the grid.
                LoadReps();
                LoadSubsidiaries();
                LoadSessions();

                await InitializeMapAsync();
            }
            catch (Exception ex)
            {
                UpdateStatus(_language == 0 ? $"خطأ: {ex.Message}" : $"Error: {ex.Message}", false);
            }
        }

        private void LoadSubsidiaries()
        {
            // Load returns the company options, a flag that decides whether the company filter is
            // shown, and the flag kept in _hasSub; only the second value controls visibility.
            var (opts, has, wide) = Services.SubsidiaryFilter.Load(_language);
            _hasSub = wide;

            cmbFilterSubsidiary.ItemsSource = opts;
            cmbFilterSubsidiary.DisplayMemberPath = "Name";
            cmbFilterSubsidiary.SelectedValuePath = "Id";
            // Selecting the first option gives LoadSessions a starting company value. Once the
            // page is loaded, this selection change also reloads the sessions.
            cmbFilterSubsidiary.SelectedIndex = 0;

            var v = has ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = v;
            cmbFilterSubsidiary.Visibility = v;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        private void CmbFilterSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        { if (IsLoaded) LoadSessions(); }

        private void LoadReps()
        {
            try
            {
                // The list is rebuilt from scratch. The first entry has an empty Tag, which
                // LoadSessions treats as no rep filter.
                cmbFilterRep.Items.Clear();
                cmbFilterRep.Items.Add(new ComboBoxItem
                {
                    Content = _language == 0 ? "— الكل —" : "— All —",
                    Tag = ""
                });

                // The name column is picked from two fixed names by language. COALESCE falls back
                // to the other language and then to the rep id itself, so reps with no matching
                // employees row still get a label.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // Reps are taken from location_tracking rather than from employees, so only reps
                // with at least one recorded session appear in the filter.
                string sql = $@"
                    SELECT DISTINCT lt.rep_id,
                           COALESCE(e.{nameCol}, e.full_name_ar, e.full_name_en, lt.rep_id) AS rep_name
                    FROM location_tracking lt
                    LEFT JOIN employees e
                        ON e.emp_code = lt.rep_id  
                    
                    ORDER BY rep_name";

                using var conn = new SqlConnection(App.ConnectionString);
                conn.Open();
                using var cmd = new SqlCommand(sql, conn);
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    cmbFilterRep.Items.Add(new ComboBoxItem
                    {
                        Content = reader["rep_name"].ToString() ?? "",
                        Tag = reader["rep_id"].ToString() ?? ""
                    });
                }
                // Selecting the All entry after every rebuild leaves the rep filter empty until
                // the user picks a rep.
                if (cmbFilterRep.Items.Count > 0) cmbFilterRep.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                UpdateStatus(_language == 0 ? $"خطأ تحميل المندوبين: {ex.Message}" : $"Reps error: {ex.Message}", false);
            }
        }

        private void LoadSessions()
        {
            try
            {
                // Clearing comes first, so a query that fails partway leaves only the rows read
                // before the failure. The total tiles keep their earlier values because they are
                // written only after the loop.
                _items.Clear();

                // A null date falls back to the same seven-day default used on load.
                DateTime dFrom = dpDateFrom.SelectedDate ?? DateTime.Today.AddDays(-7);
                DateTime dTo = dpDateTo.SelectedDate ?? DateTime.Today;
                // Tag holds the rep id. The All entry's empty Tag gives an empty string, which
                // drops both the rep condition and its parameter below.
                string repId = (cmbFilterRep.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";

                // BETWEEN includes both ends of the range. The company clause text comes from
                // SubsidiaryFilter.Where against the employees alias e, and the rep condition is
                // added only when a rep is chosen. Newest sessions come first, by date and then by
                // start time.
                string sql = $@"
                    SELECT lt.session_code, lt.rep_id,
                           COALESCE(e.{nameCol}, e.full_name_ar, e.full_name_en, lt.rep_id) AS rep_name,
                           lt.session_date, lt.start_time, lt.end_time,
                           lt.points_count, lt.distance_km, lt.is_active, lt.end_reason,
                           lt.route_data
                    FROM location_tracking lt
                    LEFT JOIN employees e
                        ON e.emp_code = lt.rep_id
                    WHERE  lt.session_date BETWEEN @df AND @dt {Services.SubsidiaryFilter.Where(cmbFilterSubsidiary.SelectedValue as string ?? "", _hasSub, "e")}
                      {(!string.IsNullOrEmpty(repId) ? "AND lt.rep_id = @rep" : "")}
                    ORDER BY lt.session_date DESC, lt.start_time DESC";

                using var conn = new SqlConnection(App.ConnectionString);
                conn.Open();
                using var cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@df", dFrom);
                cmd.Parameters.AddWithValue("@dt", dTo);
                // The parameter is added under the same test as the AND clause above, so the query
                // text and its parameters stay in step.
                if (!string.IsNullOrEmpty(repId)) cmd.Parameters.AddWithValue("@rep", repId);

                using var reader = cmd.ExecuteReader();
                int totalPoints = 0, activeCount = 0;
                decimal totalKm = 0;
                double totalHours = 0;
                while (reader.Read())
                {
                    // NULL counts and distances become 0, a NULL is_active reads as inactive, and
                    // a missing route_data becomes an empty string. RenderRouteOnMapAsync later
                    // reports that empty string as a route that never arrived.
                    var item = new TrackingReportItem
                    {
                        SessionCode = reader["session_code"].ToString() ?? "",
                        RepId = reader["rep_id"].ToString() ?? "",
                        RepName = reader["rep_name"].ToString() ?? "",
                        SessionDate = Convert.ToDateTime(reader["session_date"]),
                        StartTime = Convert.ToDateTime(reader["start_time"]),
                        EndTime = reader["end_time"] != DBNull.Value ? (DateTime?)Convert.ToDateTime(reader["end_time"]) : null,
                        PointsCount = reader["points_count"] != DBNull.Value ? Convert.ToInt32(reader["points_count"]) : 0,
                        DistanceKm = reader["distance_km"] != DBNull.Value ? Convert.ToDecimal(reader["distance_km"]) : 0,
                        IsActive = reader["is_active"] != DBNull.Value && Convert.ToBoolean(reader["is_active"]),
                        EndReason = reader["end_reason"] != DBNull.Value ? reader["end_reason"].ToString() : null,
                        RouteData = reader["route_data"] != DBNull.Value ? reader["route_data"].ToString() ?? "" : ""
                    };
                    _items.Add(item);

                    // Stats (computed from filtered results)
                    totalPoints += item.PointsCount;
                    if (item.IsActive) activeCount++;
                    totalKm += item.DistanceKm;
                    // Open sessions are counted up to the current time. A session started at 08:00
                    // with no end, loaded at 10:30, adds 2.5 hours, so the hours total grows on
                    // each reload while sessions stay active.
                    var end = item.EndTime ?? DateTime.Now;
                    var dur = end - item.StartTime;
                    totalHours += dur.TotalHours;
                }

                // Both tiles show the same row count.
                txtRecordsCount.Text = _items.Count.ToString();
                txtTotalSessions.Text = _items.Count.ToString();
                txtActiveSessions.Text = activeCount.ToString();
                txtTotalPoints.Text = totalPoints.ToString();
                // Invariant culture keeps a dot as the decimal separator, and F1 rounds to one
                // place, so 12.46 km shows as 12.5.
                txtTotalKm.Text = totalKm.ToString("F1", CultureInfo.InvariantCulture);
                txtTotalHours.Text = totalHours.ToString("F1", CultureInfo.InvariantCulture);

                UpdateStatus(_language == 0
                    ? $"تم تحميل {_items.Count} جلسة"
                    : $"Loaded {_items.Count} sessions", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(_language == 0
                    ? $"خطأ التحميل: {ex.Message}"
                    : $"Load error: {ex.Message}", false);
            }
        }

        private async void DgData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty selection, or an item that is not a session, ends here. Otherwise the map
            // is redrawn for the newly selected session.
            if (dgData.SelectedItem is not TrackingReportItem item) return;
            await RenderRouteOnMapAsync(item);
        }

        // 🔧 parse route data
        private List<(double lat, double lng, int sec)> ParseRouteData(string routeData)
        {
            // route_data is a '#'-separated list of points, each 'lat$lng' with an optional third
            // field of seconds. For example, '25.1$51.2$120#25.2$51.3' gives two points, the
            // second with 0 seconds.
            var result = new List<(double lat, double lng, int sec)>();
            if (string.IsNullOrWhiteSpace(routeData)) return result;

            // Empty entries from doubled or trailing '#' are dropped. A point whose latitude or
            // longitude does not parse under invariant culture is skipped rather than failing the
            // whole route.
            foreach (var part in routeData.Split('#', StringSplitOptions.RemoveEmptyEntries))
            {
                var f = part.Split('$');
                if (f.Length >= 2 &&
                    double.TryParse(f[0], NumberStyles.Any, CultureInfo.InvariantCulture, out var lat) &&
                    double.TryParse(f[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var lng))
                {
                    int sec = 0;
                    // The seconds field uses int.TryParse with the current culture. If that field
                    // is not a whole number, sec is left at 0 and the point is still added.
                    if (f.Length >= 3) int.TryParse(f[2], out sec);
                    result.Add((lat, lng, sec));
                }
            }

            // Returns an empty list for blank input or when no point parses; both callers treat
            // that as having no route.
            return result;
        }

        private List<(double lat, double lng, string name, string time)> GetVisitsForSession(TrackingReportItem session)
        {
            // Visits are extras on the map, so any failure returns the list built so far, possibly
            // empty, instead of raising an error.
            var result = new List<(double, double, string, string)>();
            try
            {
                // Client names follow the same language choice as rep names, falling back to the
                // Arabic name and then to the client id.
                string nameCol = _language == 0 ? "client_name_ar" : "client_name_en";
                // Each visit's position prefers latitude/longitude and falls back to the check-in
                // coordinates. Rows whose chosen coordinates are NULL or 0, and rows flagged
                // deleted, are left out. Visits are matched by rep and visit date, not by time, so
                // every visit of that rep on the session's day is shown.
                string sql = $@"
                    -- ✅ (2026-11-02) موقع الزيارة زى خريطة الزيارات: latitude/longitude من الجوال، وإلا موقع تسجيل الوصول
                    SELECT ISNULL(cv.latitude, cv.check_in_lat) AS check_in_lat, ISNULL(cv.longitude, cv.check_in_lng) AS check_in_lng,
                           COALESCE(rc.{nameCol}, rc.client_name_ar, cv.client_id) AS client_name,
                           cv.check_in_time
                    FROM client_visits cv
                    LEFT JOIN rep_clients rc
                        ON rc.code = cv.client_id  
                    WHERE   cv.rep_id = @rep AND cv.visit_date = @date
                      AND ISNULL(cv.latitude, cv.check_in_lat) IS NOT NULL AND ISNULL(cv.longitude, cv.check_in_lng) IS NOT NULL
                      AND ISNULL(cv.latitude, cv.check_in_lat) <> 0 AND ISNULL(cv.longitude, cv.check_in_lng) <> 0
                      AND ISNULL(cv.is_deleted, 0) = 0";

                using var conn = new SqlConnection(App.ConnectionString);
                conn.Open();
                using var cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@rep", session.RepId);
                cmd.Parameters.AddWithValue("@date", session.SessionDate);

                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    double lat = Convert.ToDouble(reader["check_in_lat"]);
                    double lng = Convert.ToDouble(reader["check_in_lng"]);
                    string name = reader["client_name"].ToString() ?? "";
                    // check_in_time is read as a TimeSpan and formatted as hours and minutes, such
                    // as 09:05; a NULL gives an empty string, which the map shows as a dash. If
                    // the value is not a TimeSpan, the cast throws and the catch returns the
                    // visits read so far.
                    string time = reader["check_in_time"] == DBNull.Value
                        ? "" : ((TimeSpan)reader["check_in_time"]).ToString(@"hh\:mm");
                    result.Add((lat, lng, name, time));
                }
            }
            catch
            {
                // ignore - visits optional
            }
            return result;
        }

        private async Task InitializeMapAsync()
        {
            try
            {
                // ✅ تحديد user data folder قابل للكتابة
                var userDataFolder = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "WorkHub", "WebView2");

                var cep = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties
                {
                    UserDataFolder = userDataFolder
                };
                // Creation properties only take effect if they are set before
                // EnsureCoreWebView2Async creates the core, so this assignment must stay ahead of
                // the await.
                mapWebView.CreationProperties = cep;

                await mapWebView.EnsureCoreWebView2Async();
                // Settings are applied after the await because CoreWebView2 is null until creation
                // completes.
                mapWebView.CoreWebView2.Settings.IsScriptEnabled = true;
                mapWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                mapWebView.CoreWebView2.Settings.AreDevToolsEnabled = true;
                // The map page is loaded from an in-memory string, so its only external resources
                // are those pulled in by MapTileHelper.
                mapWebView.CoreWebView2.NavigateToString(GetMapHtml());
                _mapInitialized = true;
            }
            catch (Exception ex)
            {
                // On failure the message is shown in the empty-map placeholder. _mapInitialized
                // stays false, so later row selections leave the map untouched.
                lblMapEmpty.Text = (_language == 0
                    ? "تعذر تحميل الخريطة:\n"
                    : "Map load error:\n") + ex.Message;
            }
        }

        private async Task RenderRouteOnMapAsync(TrackingReportItem session)
        {
            if (!_mapInitialized) return;

            try
            {
                var points = ParseRouteData(session.RouteData);

                if (points.Count == 0)
                {
                    // سبب واقعى لخلو الجلسة من النقاط:
                    //    A: route_data فارغة وpoints_count>0 — بيانات المسار لم تصل
                    //       من جهاز المندوب.
                    //    B: route_data موجودة وغير قابلة للقراءة — صيغة غير متوقعة.
                    string reason;
                    // The message tells three cases apart: no route text but a recorded point
                    // count (for example "records 40 point(s)"), no route text and no points, and
                    // route text present that yielded no parsable point, reported with its length.
                    var raw = (session.RouteData ?? "").Trim();
                    if (raw.Length == 0)
                    {
                        reason = session.PointsCount > 0
                            ? (_language == 0
                                ? $"الجلسة مسجَّل بها {session.PointsCount} نقطة لكن بيانات المسار فارغة — لم تصل من جهاز المندوب"
                                : $"Session records {session.PointsCount} point(s) but the route data is empty — it never arrived from the rep's device")
                            : (_language == 0 ? "لا توجد نقاط فى هذه الجلسة" : "No points in this session");
                    }
                    else
                    {
                        reason = _language == 0
                            ? $"بيانات المسار موجودة ({raw.Length} حرفاً) لكن تعذّرت قراءتها — الصيغة غير متوقَّعة"
                            : $"Route data present ({raw.Length} chars) but unreadable — unexpected format";
                    }
                    UpdateStatus(reason, false);
                    // The map is not redrawn here, so the previously shown route stays visible.
                    return;
                }

                // Visits are read only once the route has points, since nothing is drawn without a
                // route.
                var visits = GetVisitsForSession(session);

                // Build JS data
                var pointsJson = JsonSerializer.Serialize(points.Select(p =>
                    new { lat = p.lat, lng = p.lng, sec = p.sec, time = session.StartTime.AddSeconds(p.sec).ToString("HH:mm:ss") }));
                var visitsJson = JsonSerializer.Serialize(visits.Select(v =>
                    new { lat = v.lat, lng = v.lng, name = v.name, time = v.time }));

                brdMapEmpty.Visibility = Visibility.Collapsed;

                string startTimeStr = $"{session.StartTime:HH:mm}";
                string endTimeStr = session.EndTime.HasValue ? $"{session.EndTime.Value:HH:mm}" : "—";
                // Serializing the rep name yields a quoted, escaped JavaScript string literal, so
                // quotes or backslashes in a name cannot break the script. The start and end
                // strings are only HH:mm or a dash, so plain single quotes are enough for them.
                string repNameSafe = JsonSerializer.Serialize(session.RepName ?? "");

                // JSON arrays are valid JavaScript literals, so the serialized points and visits
                // are passed straight to showRoute, which the map page defines on window.
                string script = $"showRoute({pointsJson}, {visitsJson}, '{startTimeStr}', '{endTimeStr}', {repNameSafe});";
                await mapWebView.CoreWebView2.ExecuteScriptAsync(script);

                UpdateStatus(_language == 0
                    ? $"عرض {points.Count} نقطة + {visits.Count} زيارة"
                    : $"Showing {points.Count} points + {visits.Count} visits", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(_language == 0 ? $"خطأ الخريطة: {ex.Message}" : $"Map error: {ex.Message}", false);
            }
        }

        private static string GetMapHtml()
        {
            // The page loads Leaflet and tiles through MapTileHelper. It installs an error handler
            // that replaces the map div with the first script error, and it stops early if Leaflet
            // is missing. It re-measures the map after 300 ms and on container resizes, then
            // defines window.showRoute. showRoute removes the previous route, markers and info
            // box, draws the polyline, start and end markers, visit markers and a summary box, and
            // fits the view to the route. Names in popups and in the box pass through escapeHtml.
            return @"
<!DOCTYPE html>
<html lang='ar'>
<head>
    <meta charset='UTF-8'>
    <meta name='viewport' content='width=device-width, initial-scale=1.0'>
    <title>Route Map</title>
    " + Helpers.MapTileHelper.LeafletCss(false) + @"
    <style>
        html, body, #map { margin: 0; padding: 0; width: 100%; height: 100%; font-family: 'Segoe UI', Tahoma, sans-serif; }
        .info-box { background: rgba(255,255,255,0.95); padding: 8px 12px; border-radius: 8px; box-shadow: 0 2px 8px rgba(0,0,0,0.15); font-size: 12px; line-height: 1.6; min-width: 200px; }
        .info-box b { color: #1E293B; }
        .leaflet-popup-content { font-size: 13px; line-height: 1.5; }
    </style>
</head>
<body>
    <div id='map'></div>

    <!-- ═══ سطح إظهار الأخطاء ═══
         الـ div الأبيض الفارغ لا يقول شيئاً: أهى المكتبة لم تُحمَّل؟ أم البلاطات؟
         أم خطأ فى السكربت؟ فيُلتقط الخطأ ويُكتب مكان الخريطة. الفارق بين بلاغٍ
         يقول «الخريطة مش ظاهرة» وبلاغٍ يقول سطر الخطأ هو يومُ عمل. -->
    <script>
      window.addEventListener('error', function (e) {
        try {
          var d = document.getElementById('map');
          if (!d || d.getAttribute('data-err')) return;
          d.setAttribute('data-err', '1');
          d.style.cssText = 'padding:14px;font:12px/1.7 Tahoma,Arial;color:#7f1d1d;background:#fef2f2;direction:rtl;text-align:right;overflow:auto';
          d.textContent = 'تعذّر تحميل الخريطة: ' + (e && e.message ? e.message : 'خطأ غير معروف') +
                          (e && e.filename ? ' — ' + e.filename : '');
        } catch (x) { }
      }, true);
    </script>

    " + Helpers.MapTileHelper.LeafletJs(false) + @"
    <script>
      // لو لم تُحمَّل Leaflet أصلاً فلا معنى لما بعدها، والرسالة أوضح من استثناء.
      if (typeof L === 'undefined') {
        var _d = document.getElementById('map');
        _d.setAttribute('data-err', '1');
        _d.style.cssText = 'padding:14px;font:12px/1.7 Tahoma,Arial;color:#7f1d1d;background:#fef2f2;direction:rtl;text-align:right';
        _d.textContent = 'تعذّر تحميل مكتبة الخريطة (Leaflet). راجع إعداد map_assets_base واتصال الجهاز بالإنترنت.';
        throw new Error('Leaflet not loaded');
      }
    </script>
    <script>
        var map = L.map('map', { zoomControl: true }).setView([25.286, 51.534], 12);
        " + Helpers.MapTileHelper.TileLayerJs("map") + @"

        // ═══ فرضية لخريطة تبقى بيضاء، لا إصلاحٌ مؤكَّد ═══
        // Leaflet يقيس الحاوية مرّةً عند L.map. فإن أُنشئت الخريطة والحاوية
        // مساحتُها صفر — شاشة داخل تبويبٍ لم يُعرَض بعد — تبقى بيضاء حتى بعد
        // أن تكبر، لأن الخريطة لا تعلم. وinvalidateSize يُعيد القياس.
        //
        // ولم يُثبَت أن هذا سبب البياض؛ لكنه عطلٌ معروف فى Leaflet وعلاجُه بلا
        // ثمن، فيُطبَّق سواء كان هو السبب أم لا.
        try {
          setTimeout(function () { try { map.invalidateSize(); } catch (e) { } }, 300);
          if (window.ResizeObserver) {
            new ResizeObserver(function () {
              try { map.invalidateSize(); } catch (e) { }
            }).observe(document.getElementById('map'));
          } else {
            window.addEventListener('resize', function () {
              try { map.invalidateSize(); } catch (e) { }
            });
          }
        } catch (e) { }

        var routeLayer = null, startMarker = null, endMarker = null, visitMarkers = [], infoControl = null;

        function makeIcon(color, emoji) {
            return L.divIcon({
                className: '',
                html: '<div style=""background:'+color+'; width:32px; height:32px; border-radius:50%; border:3px solid white; box-shadow:0 2px 6px rgba(0,0,0,0.4); display:flex; align-items:center; justify-content:center; font-size:14px;"">'+emoji+'</div>',
                iconSize: [32, 32], iconAnchor: [16, 16]
            });
        }
        var startIcon = makeIcon('#10B981', '▶');
        var endIcon   = makeIcon('#EF4444', '■');
        var visitIcon = makeIcon('#3B82F6', '📍');

        function escapeHtml(s) {
            return String(s == null ? '' : s)
                .replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;')
                .replace(/""/g, '&quot;').replace(/'/g, '&#39;');
        }

        window.showRoute = function(routePoints, visits, startInfo, endInfo, repName) {
            if (routeLayer)  { map.removeLayer(routeLayer);  routeLayer  = null; }
            if (startMarker) { map.removeLayer(startMarker); startMarker = null; }
            if (endMarker)   { map.removeLayer(endMarker);   endMarker   = null; }
            visitMarkers.forEach(function(m) { map.removeLayer(m); });
            visitMarkers = [];
            if (infoControl) { map.removeControl(infoControl); infoControl = null; }

            if (!routePoints || routePoints.length === 0) return;

            var latlngs = routePoints.map(function(p) { return [p.lat, p.lng]; });
            routeLayer = L.polyline(latlngs, { color: '#6366F1', weight: 5, opacity: 0.85, lineJoin: 'round', lineCap: 'round' }).addTo(map);

            var first = routePoints[0];
            startMarker = L.marker([first.lat, first.lng], { icon: startIcon })
                .bindPopup('<b>بداية التتبع</b><br>الوقت: ' + (first.time || startInfo)).addTo(map);

            var last = routePoints[routePoints.length - 1];
            endMarker = L.marker([last.lat, last.lng], { icon: endIcon })
                .bindPopup('<b>آخر نقطة</b><br>الوقت: ' + (last.time || endInfo)).addTo(map);

            if (visits && visits.length > 0) {
                visits.forEach(function(v) {
                    var m = L.marker([v.lat, v.lng], { icon: visitIcon })
                        .bindPopup('<b>زيارة عميل</b><br>' + escapeHtml(v.name) + '<br>الوقت: ' + escapeHtml(v.time || '—')).addTo(map);
                    visitMarkers.push(m);
                });
            }

            map.fitBounds(routeLayer.getBounds(), { padding: [50, 50], maxZoom: 16 });

            infoControl = L.control({ position: 'topright' });
            infoControl.onAdd = function() {
                var div = L.DomUtil.create('div', 'info-box');
                div.innerHTML = '<b>المندوب:</b> ' + escapeHtml(repName) + '<br>' +
                                '<b>البداية:</b> ' + escapeHtml(startInfo) + '<br>' +
                                '<b>النهاية:</b> ' + escapeHtml(endInfo) + '<br>' +
                                '<b>عدد النقاط:</b> ' + routePoints.length +
                                (visits && visits.length > 0 ? '<br><b>الزيارات:</b> ' + visits.length : '');
                return div;
            };
            infoControl.addTo(map);
        };
    </script>
</body>
</html>";
        }

        /// <summary>
        /// Reads the current filter controls each time; date changes take effect only through this
        /// button or through another filter change.
        /// </summary>
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadSessions();

        /// <summary>
        /// Dates and rep return to the load-time defaults, while the company filter is left as it
        /// is. The explicit LoadSessions call covers the case where the rep was already on All and
        /// no selection event fires.
        /// </summary>
        private void BtnReset_Click(object s, RoutedEventArgs e)
        {
            dpDateFrom.SelectedDate = DateTime.Today.AddDays(-7);
            dpDateTo.SelectedDate = DateTime.Today;
            if (cmbFilterRep.Items.Count > 0) cmbFilterRep.SelectedIndex = 0;
            LoadSessions();
        }

        private void CmbFilterRep_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same guard as the company filter: selection changes made before the page is loaded
            // do not trigger a query.
            if (IsLoaded) LoadSessions();
        }

        // ════════════════════════════════════════════════════════════
        // ✅ PRINT - بناء الجسم وفتح المعاينة مباشرة
        // ════════════════════════════════════════════════════════════
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_items.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                // إعداد العناوين (معلومات ثابتة من الشاشة - لا SQL)
                App.rep_hed1 = $"{txtPageTitle.Text} — {dpDateFrom.SelectedDate:yyyy-MM-dd} → {dpDateTo.SelectedDate:yyyy-MM-dd}";
                string repName = (cmbFilterRep.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
                App.rep_sub_hed1 = _language == 0 ? $"{lblFilterRep.Text} {repName}" : $"{lblFilterRep.Text} {repName}";
                App.rep_sub_hed2 = $"{lblTotalSessions.Text}: {txtTotalSessions.Text} | {lblActiveSessions.Text}: {txtActiveSessions.Text} | {lblTotalPoints.Text}: {txtTotalPoints.Text} | {lblTotalKm.Text}: {txtTotalKm.Text} | {lblTotalHours.Text}: {txtTotalHours.Text}";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // تصفير مصفوفات الطباعة
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // تعويض أعمدة الجدول
                App.doc_orin = "1";
                // Eight printed columns get relative widths, with the rep column three times as
                // wide as the others; column 9 gets width 0 and an empty header.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 2;
                App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2;
                App.rep_cols_w[9] = 0;
                // Headers come from the grid columns, which ApplyLanguage has already set in the
                // current language.
                App.rep_cols[1] = colDate.Header?.ToString() ?? "";
                App.rep_cols[2] = colRep.Header?.ToString() ?? "";
                App.rep_cols[3] = colStart.Header?.ToString() ?? "";
                App.rep_cols[4] = colEnd.Header?.ToString() ?? "";
                App.rep_cols[5] = colDuration.Header?.ToString() ?? "";
                App.rep_cols[6] = colPoints.Header?.ToString() ?? "";
                App.rep_cols[7] = colDistance.Header?.ToString() ?? "";
                App.rep_cols[8] = colStatus.Header?.ToString() ?? "";
                App.rep_cols[9] = "";

                // Arrays get one slot more than the number of items. The loop fills only the item
                // rows, so the last slot of each array stays null.
                const int extra = 1;
                int rows = _items.Count + extra;
                // Every data, signature and last-row array is replaced with a new one of this
                // length, so nothing from an earlier report remains in them.
                App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows];
                App.data4 = new string[rows]; App.data5 = new string[rows]; App.data6 = new string[rows];
                App.data7 = new string[rows]; App.data8 = new string[rows]; App.data9 = new string[rows];
                App.data10 = new string[rows]; App.data11 = new string[rows]; App.data12 = new string[rows];
                App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows];
                App.data16 = new string[rows]; App.data17 = new string[rows]; App.data18 = new string[rows];
                App.data19 = new string[rows]; App.data20 = new string[rows]; App.data21 = new string[rows];
                App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows];
                App.data25 = new string[rows]; App.data26 = new string[rows];
                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows];
                App.datasignature3 = new string[rows]; App.datasignature4 = new string[rows];
                App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows];
                App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows];
                App.datasignature9 = new string[rows]; App.datasignature10 = new string[rows];
                App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
                App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows];
                App.datalast3 = new string[rows]; App.datalast4 = new string[rows];
                App.datalast5 = new string[rows]; App.datalast6 = new string[rows];
                App.datalast7 = new string[rows]; App.datalast8 = new string[rows];
                App.datalast9 = new string[rows]; App.datalast10 = new string[rows];
                App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                App.data_back_color = new System.Drawing.Color[rows];
                App.data_Fore_color = new System.Drawing.Color[rows];

                // ملء الصفوف
                for (int i = 0; i < _items.Count; i++)
                {
                    // Only data1 to data8 are filled, one for each printed column, using the
                    // items' display-formatting properties.
                    App.data1[i] = _items[i].SessionDateDisplay;
                    App.data2[i] = _items[i].RepName;
                    App.data3[i] = _items[i].StartTimeStr;
                    App.data4[i] = _items[i].EndTimeStr;
                    App.data5[i] = _items[i].DurationStr;
                    App.data6[i] = _items[i].PointsCount.ToString();
                    App.data7[i] = _items[i].DistanceDisplay;
                    App.data8[i] = _items[i].StatusDisplay;

                    // تلوين الصفوف حسب الحالة
                    if (_items[i].IsActive)
                    {
                        App.data_back_color[i] = System.Drawing.ColorTranslator.FromHtml("#DCFCE7"); // أخضر فاتح
                        App.data_Fore_color[i] = System.Drawing.ColorTranslator.FromHtml("#166534"); // أخضر داكن
                    }
                    else if (_items[i].EndReason == "app_closed")
                    {
                        App.data_back_color[i] = System.Drawing.ColorTranslator.FromHtml("#FEE2E2"); // أحمر فاتح
                        App.data_Fore_color[i] = System.Drawing.ColorTranslator.FromHtml("#991B1B"); // أحمر داكن
                    }
                    else
                    {
                        App.data_back_color[i] = System.Drawing.Color.White;
                        App.data_Fore_color[i] = System.Drawing.ColorTranslator.FromHtml("#1E293B");
                    }
                }

                App.ReportName = txtPageTitle.Text;

                // ✅ معاينة الطباعة مباشرة
                var preview = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        // Export to KML (Google Earth compatible)
        private void BtnExportKml_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Export works on the selected grid row only, not on every loaded session.
                if (dgData.SelectedItem is not TrackingReportItem session)
                {
                    UpdateStatus(_language == 0 ? "اختر جلسة أولاً" : "Select a session first", false);
                    return;
                }

                // Uses the same parser as the map, so only points that parse are exported.
                var points = ParseRouteData(session.RouteData);
                if (points.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد نقاط للتصدير" : "No points to export", false);
                    return;
                }

                var sfd = new SaveFileDialog
                {
                    Filter = "KML files (*.kml)|*.kml",
                    FileName = $"route_{session.SessionCode}.kml"
                };

                // Cancelling the dialog returns silently, with no status message.
                if (sfd.ShowDialog() != true) return;

                var sb = new StringBuilder();
                sb.AppendLine(@"<?xml version='1.0' encoding='UTF-8'?>");
                sb.AppendLine(@"<kml xmlns='http://www.opengis.net/kml/2.2'>");
                sb.AppendLine(@"<Document>");
                // SecurityElement.Escape turns XML special characters in the rep name into
                // entities, so the name element stays well-formed.
                sb.AppendLine($"<name>Route — {System.Security.SecurityElement.Escape(session.RepName ?? "")} — {session.SessionDate:yyyy-MM-dd}</name>");
                sb.AppendLine(@"<Style id='routeStyle'><LineStyle><color>ffe57063</color><width>4</width></LineStyle></Style>");
                sb.AppendLine(@"<Placemark><name>Route</name><styleUrl>#routeStyle</styleUrl><LineString><coordinates>");
                foreach (var p in points)
                {
                    // KML coordinates are longitude first, then latitude and altitude. Invariant
                    // culture with six decimals keeps dots as separators, so lat 24.5 and lng
                    // 54.25 become 54.250000,24.500000,0.
                    sb.AppendLine($"{p.lng.ToString("F6", CultureInfo.InvariantCulture)},{p.lat.ToString("F6", CultureInfo.InvariantCulture)},0");
                }
                sb.AppendLine(@"</coordinates></LineString></Placemark>");
                sb.AppendLine(@"</Document></kml>");

                File.WriteAllText(sfd.FileName, sb.ToString(), Encoding.UTF8);
                UpdateStatus(_language == 0
                    ? $"تم التصدير: {Path.GetFileName(sfd.FileName)}"
                    : $"Exported: {Path.GetFileName(sfd.FileName)}", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(_language == 0 ? $"خطأ التصدير: {ex.Message}" : $"Export error: {ex.Message}", false);
            }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Setting Owner ties the help dialog to the window hosting this page.
                var w = new Windows.LocationTrackingReportHelpWindow { Owner = Window.GetWindow(this) };
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                UpdateStatus(_language == 0 ? $"خطأ المساعدة: {ex.Message}" : $"Help error: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Only hides the page; it stays in memory with its loaded rows and map.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        // ✅ X: يغلق الصفحة الفعلية فى النافذة الرئيسية
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window the page is closed through CloseCurrentPage. Otherwise it is
            // removed by clearing a ContentControl parent's content, and with any other parent
            // nothing happens.
            if (Window.GetWindow(this) is desktop dw)
            {
                dw.CloseCurrentPage();   // يغلق الـHTML (المنسدل) أو المحتوى
                return;
            }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // تنبيه احترافي (لون حسب نوع الرسالة) + بقاء تحديث شريط الحالة الداخلي.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            // The toast is best effort: any exception it throws is ignored, so this status bar
            // update always runs.
            txtStatus.Text = msg;
            // Green marks success and red marks failure, following the ok flag.
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // The flag is kept so that the print preview opened later uses the same theme.
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                mainGrid.Background = B("#0F172A");
                // Brushes are written into the page's resources under fixed keys, so elements that
                // look up these keys dynamically take on the new colours.
                Resources["PageBackgroundBrush"] = B("#0F172A");
                Resources["CardBackgroundBrush"] = B("#1E293B");
                Resources["GridHeaderBrush"] = B("#334155");
                Resources["LabelForegroundBrush"] = B("#94A3B8");
                Resources["ValueForegroundBrush"] = B("#E2E8F0");
                Resources["GridRowBrush"] = B("#1E293B");
                Resources["GridAltRowBrush"] = B("#273548");
                Resources["GridTextBrush"] = B("#E2E8F0");
                Resources["InputBackgroundBrush"] = B("#334155");
                Resources["InputBorderBrush"] = B("#475569");
            }
            else
            {
                mainGrid.Background = B("#F1F5F9");
                Resources["PageBackgroundBrush"] = B("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = B("#475569");
                Resources["LabelForegroundBrush"] = B("#64748B");
                Resources["ValueForegroundBrush"] = B("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = B("#F8FAFC");
                Resources["GridTextBrush"] = B("#1E293B");
                Resources["InputBackgroundBrush"] = B("#F8FAFC");
                Resources["InputBorderBrush"] = B("#CBD5E1");
            }

            // Refresh makes the grid regenerate its rows so that row styles pick up the new
            // brushes.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a hex string on each call; ColorConverter throws on a string it
        /// cannot parse.
        /// </summary>
        private SolidColorBrush B(string hex) => new(
            (Color)ColorConverter.ConvertFromString(hex));
        private void ApplyLanguage()
        {
            // Language 0 switches the page to right-to-left with Arabic labels, and any other
            // value uses English left-to-right. The grid headers set here are later copied into
            // the printed report.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير تتبع خط السير";
                txtPageSubtitle.Text = "متابعة المندوبين الميدانيين وحركتهم اليومية";
                lblFilterRep.Text = "👤 المندوب:";
                lblDateFrom.Text = "📅 من:";
                lblDateTo.Text = "📅 إلى:";
                txtGenerateBtn.Text = "بحث";
                txtResetBtn.Text = "إعادة";
                lblTotalSessions.Text = "جلسات";
                lblActiveSessions.Text = "نشط الآن";
                lblTotalPoints.Text = "إجمالي النقاط";
                lblTotalKm.Text = "إجمالي كم";
                lblTotalHours.Text = "إجمالي ساعات";
                lblGridTitle.Text = "جلسات التتبع";
                lblMapTitle.Text = "الخريطة";
                lblMapHint.Text = "اختر جلسة لعرض المسار";
                lblMapEmpty.Text = "اختر جلسة من القائمة لعرض خط السير";
                colDate.Header = "التاريخ";
                colRep.Header = "المندوب";
                colStart.Header = "البدء";
                colEnd.Header = "النهاية";
                colDuration.Header = "المدة";
                colPoints.Header = "نقاط";
                colDistance.Header = "كم";
                colStatus.Header = "الحالة";
                txtStatus.Text = "جاهز";
                txtHint.Text = "💡 نقطة كل دقيقتين | حد أقصى 8 ساعات | تتبع اختياري";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Route Tracking Report";
                txtPageSubtitle.Text = "Field reps movement monitoring";
                lblFilterRep.Text = "👤 Rep:";
                lblDateFrom.Text = "📅 From:";
                lblDateTo.Text = "📅 To:";
                txtGenerateBtn.Text = "Search";
                txtResetBtn.Text = "Reset";
                lblTotalSessions.Text = "Sessions";
                lblActiveSessions.Text = "Active Now";
                lblTotalPoints.Text = "Total Points";
                lblTotalKm.Text = "Total Km";
                lblTotalHours.Text = "Total Hours";
                lblGridTitle.Text = "Tracking Sessions";
                lblMapTitle.Text = "Map";
                lblMapHint.Text = "Select a session to view route";
                lblMapEmpty.Text = "Select a session from the list to display the route";
                colDate.Header = "Date";
                colRep.Header = "Rep";
                colStart.Header = "Start";
                colEnd.Header = "End";
                colDuration.Header = "Duration";
                colPoints.Header = "Points";
                colDistance.Header = "Km";
                colStatus.Header = "Status";
                txtStatus.Text = "Ready";
                txtHint.Text = "💡 One point every 2 min | Max 8 hours | Opt-in tracking";
            }
        }
    }
}
