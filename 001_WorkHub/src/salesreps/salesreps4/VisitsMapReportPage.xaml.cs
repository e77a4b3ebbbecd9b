/*
 * Shows sales reps' client visits and registered client locations as two clustered marker layers
 * on a Leaflet map hosted in WebView2. The constructor checks report access, sets language and
 * theme, gives WebView2 a per-user data folder, fills default dates and loads the rep and
 * subsidiary filters. Page_Loaded then creates the browser core and navigates to HTML built by
 * BuildMapHtml. After a successful navigation sets _isMapReady, BtnGenerate_Click runs two SQL
 * queries, converts the rows to JSON with BuildVisitsJson and BuildClientsJson, and passes them to
 * the page's setMarkers function. Before that point, generate requests are only recorded in
 * _pendingGenerate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Windows;

namespace Work_Hub.salesreps.salesreps4
{
    public partial class VisitsMapReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once from App.Language; every label, SQL name column and map caption compares it
        /// with 0, so 0 picks the Arabic text and any other value picks English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Kept current by ApplyTheme and handed to the help window so the dialog opens in the same
        /// theme as the page.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Becomes true only in CoreWebView2_NavigationCompleted after a successful navigation. The
        /// generate and fit buttons check it because CoreWebView2 and the page's setMarkers and
        /// fitAll functions do not exist before then.
        /// </summary>
        private bool _isMapReady = false;
        /// <summary>
        /// Records a generate request that arrived before the map was ready, so the completion
        /// handler can replay it.
        /// </summary>
        private bool _pendingGenerate = false;

        // مركز خريطة قطر الافتراضي
        private const double DEFAULT_LAT = 25.2854;
        /// <summary>
        /// Used by the initial setView in the generated HTML and again by fitAll when there are no
        /// markers. Formatted with the invariant culture so the decimal separator in the JavaScript
        /// is always a dot.
        /// </summary>
        private const double DEFAULT_LNG = 51.5310;
        /// <summary>
        /// Leaflet zoom level for the default view, used in the same two places as the centre
        /// coordinates.
        /// </summary>
        private const int DEFAULT_ZOOM = 11;

        public VisitsMapReportPage()
        {
            InitializeComponent();

            // When the gate returns false, the rest of the constructor is skipped, so no language,
            // theme, WebView2 folder, dates or filters are set up.
            if (!Services.PermissionGate.RequireReportAccess(this, "salesreps")) return;
            // Button permissions are applied each time the control raises Loaded, not just once
            // here.
            Loaded += (_, __) => Services.PermissionGate.ApplyToButtons(this, "salesreps");

            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;

            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // ✅ WebView2 User Data Folder في AppData - عشان ما يحاولش يكتب في Program Files
            string webViewFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "WorkHub", "WebView2");
            // A failure to create the folder is ignored here; if it matters, it shows up later
            // when Page_Loaded creates the WebView2 core.
            try { Directory.CreateDirectory(webViewFolder); } catch { }

            // CreationProperties only take effect if they are set before the core is created.
            // Setting them in the constructor guarantees they are in place before
            // EnsureCoreWebView2Async runs in Page_Loaded.
            webView.CreationProperties = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties
            {
                UserDataFolder = webViewFolder
            };

            // التواريخ الافتراضية — اليوم الأول من الشهر إلى اليوم
            dpDateFrom.Text = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("yyyy-MM-dd");
            // Both boxes hold yyyy-MM-dd text that BtnGenerate_Click parses again. For example, on
            // the 17th of a month the range is the 1st through the 17th of that month.
            dpDateTo.Text   = DateTime.Today.ToString("yyyy-MM-dd");

            LoadCombos();
            // Setting SelectedIndex in LoadSubsidiaries raises SelectionChanged, but the handler
            // ignores it because IsLoaded is still false, so no query runs during construction.
            LoadSubsidiaries();
        }

        // ══════════════════════════════════════════════════════════════
        //  INIT — تحميل الخريطة
        // ══════════════════════════════════════════════════════════════
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Creates the core with the CreationProperties set in the constructor. The await
                // ensures the event subscription and navigation below attach to a core that
                // already exists.
                await webView.EnsureCoreWebView2Async();
                // Subscribed before navigating so the completion of the first navigation cannot be
                // missed.
                webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                // The whole page, including the Leaflet head and tile-layer script from
                // MapTileHelper, is passed as a string; nothing is written to disk.
                webView.NavigateToString(BuildMapHtml());
            }
            catch (Exception ex)
            {
                SaveErrorLog(ex);
                // Rebuilds the same path that SaveErrorLog writes to, so the message tells the
                // user where the details are.
                string logPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "WorkHub", "WebView2", "webview2-error.txt");
                txtLoading.Text = _language == 0
                    ? "❌ تعذر تحميل WebView2 — راجع: " + logPath
                    : "❌ Failed to load WebView2 — see: " + logPath;
                // The status bar shows the raw exception message, while the loading overlay keeps
                // the localized text with the log path.
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>Saves exception details to a file so we can diagnose why WebView2 fails to load on a target machine.</summary>
        private static void SaveErrorLog(Exception ex)
        {
            // Everything is inside a try with an empty catch, so a failure while logging cannot
            // throw out of Page_Loaded's own catch block.
            try
            {
                var folder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "WorkHub", "WebView2");
                Directory.CreateDirectory(folder);
                var lines = new[]
                {
                    $"Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss}",
                    $"Is64BitProcess: {Environment.Is64BitProcess}",
                    $"OSVersion: {Environment.OSVersion}",
                    $"BaseDirectory: {AppContext.BaseDirectory}",
                    $"UserDataFolder: {folder}",
                    "---",
                    $"{ex}"
                };
                // WriteAllText replaces the file, so only the most recent failure is kept.
                File.WriteAllText(Path.Combine(folder, "webview2-error.txt"), string.Join(Environment.NewLine, lines));
            }
            catch { }
        }

        private void CoreWebView2_NavigationCompleted(object sender,
            Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            // On failure _isMapReady stays false, so later generate requests only set
            // _pendingGenerate and Fit All does nothing.
            if (e.IsSuccess)
            {
                _isMapReady = true;
                loadingOverlay.Visibility = Visibility.Collapsed;
                UpdateStatus(_language == 0 ? "✅ الخريطة جاهزة" : "✅ Map ready", true);

                // The queued flag is cleared before the call, so the replayed request is not
                // queued again.
                if (_pendingGenerate)
                {
                    _pendingGenerate = false;
                    BtnGenerate_Click(null, null);
                }
                else
                {
                    // With no queued request the report still runs, so the map shows markers for
                    // the default filters as soon as it loads.
                    BtnGenerate_Click(null, null);
                }
            }
            else
            {
                // The overlay stays visible and now shows the failure text instead of the loading
                // message.
                txtLoading.Text = _language == 0 ? "❌ فشل تحميل الخريطة" : "❌ Map failed to load";
                UpdateStatus(_language == 0 ? "خطأ في WebView2" : "WebView2 error", false);
            }
        }

        // ══════════════════════════════════════════════════════════════
        //  LOAD COMBOS
        // ══════════════════════════════════════════════════════════════
        private void LoadCombos()
        {
            try
            {
                // The first entry has an empty key. BtnGenerate_Click reads an empty rep id as "no
                // rep filter", so this entry means all reps.
                var repItems = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("",
                        _language == 0 ? "— كل المندوبين —" : "— All reps —")
                };

                // One of two fixed column names chosen by language. ISNULL in the query falls back
                // to the English name when the localized one is null.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var dtReps = DatabaseHelper.ExecuteQuery($@"
                    SELECT sr.emp_code, ISNULL(e.{nameCol}, e.full_name_en) AS ename
                    FROM sales_reps sr
                    LEFT JOIN employees e ON sr.emp_code = e.emp_code
                    WHERE sr.is_active=1 AND sr.is_deleted=0
                    ORDER BY sr.emp_code");

                foreach (DataRow row in dtReps.Rows)
                {
                    // For example, emp_code " 105 " with a null name gives the key "105" and the
                    // text "105 - ", because a DBNull value turns into an empty string.
                    string key  = row["emp_code"]?.ToString()?.Trim() ?? "";
                    string disp = row["emp_code"]?.ToString()?.Trim() + " - " + row["ename"]?.ToString()?.Trim();
                    repItems.Add(new KeyValuePair<string, string>(key, disp));
                }

                cmbFilterRep.ItemsSource       = repItems;
                cmbFilterRep.DisplayMemberPath = "Value";
                cmbFilterRep.SelectedValuePath = "Key";
                // Index 0 is the all-reps entry, so the first report is unfiltered by rep. If the
                // query throws, the catch shows the message and the combo keeps no items.
                cmbFilterRep.SelectedIndex     = 0;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ══════════════════════════════════════════════════════════════
        //  LOAD SUBSIDIARIES
        //  Hides the subsidiary filter entirely at tenants that have no
        //  siblings — single-company view should stay clean.
        // ══════════════════════════════════════════════════════════════
        private bool _hasSub = false;

        private void LoadSubsidiaries()
        {
            var (items, anyOther, hasSub) = Services.SubsidiaryFilter.Load(_language);
            // hasSub decides whether BtnGenerate_Click adds the SQL subsidiary condition. anyOther
            // only decides whether the label and combo are shown, so the two flags are kept
            // separately.
            _hasSub = hasSub;
            cmbFilterSubsidiary.ItemsSource       = items;
            cmbFilterSubsidiary.DisplayMemberPath = "Name";
            // Each item must expose Name and Id properties, because the combo binds to them by
            // path and BtnGenerate_Click reads SelectedValue as a string Id.
            cmbFilterSubsidiary.SelectedValuePath = "Id";
            cmbFilterSubsidiary.SelectedIndex     = 0;

            var subVis = anyOther ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = subVis;
            cmbFilterSubsidiary.Visibility = subVis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        private void CmbFilterSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // After load, every company change reruns the report. If the map is not ready yet,
            // that call only sets _pendingGenerate.
            if (IsLoaded) BtnGenerate_Click(null, null);
        }

        // ══════════════════════════════════════════════════════════════
        //  GENERATE
        // ══════════════════════════════════════════════════════════════
        private async void BtnGenerate_Click(object s, RoutedEventArgs e)
        {
            // Returns without a result; the request is replayed by
            // CoreWebView2_NavigationCompleted once navigation succeeds.
            if (!_isMapReady) { _pendingGenerate = true; return; }

            try
            {
                string repId = (cmbFilterRep.SelectedValue)?.ToString()?.Trim() ?? "";
                // Dates are parsed with the current culture and then rewritten as yyyy-MM-dd, so
                // only that fixed format reaches the SQL text. Unparseable From text, such as an
                // empty box, falls back to one month before today, and unparseable To text falls
                // back to today.
                string dateFrom = dpDateFrom.Text is { } dfText && DateTime.TryParse(dfText, out var dfVal)
                    ? dfVal.ToString("yyyy-MM-dd")
                    : DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd");
                string dateTo = dpDateTo.Text is { } dtText && DateTime.TryParse(dtText, out var dtVal)
                    ? dtVal.ToString("yyyy-MM-dd")
                    : DateTime.Today.ToString("yyyy-MM-dd");

                // الزيارات من client_visits
                var visitWhere = new List<string>
                {
                    "cv.is_deleted = 0",
                    "ISNULL(cv.latitude, cv.check_in_lat) IS NOT NULL",
                    "ISNULL(cv.longitude, cv.check_in_lng) IS NOT NULL",
                    "ISNULL(cv.latitude, cv.check_in_lat) <> 0",
                    "ISNULL(cv.longitude, cv.check_in_lng) <> 0",
                    $"cv.visit_date BETWEEN '{dateFrom}' AND '{dateTo}'"
                };
                // The fixed conditions keep undeleted visits whose effective position (latitude
                // and longitude, else the check-in pair) is present and non-zero, within the
                // BETWEEN range. The rep code has its single quotes doubled so it stays one N''
                // literal.
                if (!string.IsNullOrEmpty(repId))
                    visitWhere.Add($"cv.rep_id = N'{repId.Replace("'", "''")}'");

                // subsidiary_id lives on employees, not the *_with_coordinates
                // view. Subsidiary dropdown is hidden at tenants with only one
                // company, so the filter is applied only when a company is
                // selected there.
                string subId = cmbFilterSubsidiary.SelectedValue as string ?? "";
                // Requires both the hasSub flag and a non-empty selected Id. The e alias is the
                // employees join in both queries, so the same condition text fits each.
                bool applySub = _hasSub && !string.IsNullOrEmpty(subId);
                if (applySub)
                    visitWhere.Add($"e.subsidiary_id = N'{subId.Replace("'", "''")}'");

                // Both columns come from fixed pairs chosen by language, never from user input,
                // before they are interpolated into the SQL.
                string nameCol = _language == 0 ? "full_name_ar"    : "full_name_en";
                string clNameCol = _language == 0 ? "client_name_ar" : "client_name_en";

                // The LEFT JOINs keep visits without a matching rep or client, which then get
                // empty names. When the subsidiary condition is present, though, visits with no
                // matching employee drop out because e.subsidiary_id is null for them. Rows come
                // newest first.
                var dtVisits = DatabaseHelper.ExecuteQuery($@"
                    SELECT cv.code, cv.rep_id, cv.client_id, cv.visit_date,
                           ISNULL(cv.latitude, cv.check_in_lat) AS lat,
                           ISNULL(cv.longitude, cv.check_in_lng) AS lng,
                           cv.visit_status,
                           ISNULL(e.{nameCol}, e.full_name_en) AS rep_name,
                           ISNULL(rc.{clNameCol}, rc.client_name_en) AS client_name
                    FROM client_visits cv
                    LEFT JOIN employees e   ON cv.rep_id    = e.emp_code
                    LEFT JOIN rep_clients rc ON cv.client_id = rc.code
                    WHERE {string.Join(" AND ", visitWhere)}
                    ORDER BY cv.visit_date DESC");

                // العملاء المسجلين من rep_clients
                var clientWhere = new List<string>
                {
                    "rc.is_deleted = 0",
                    "rc.latitude IS NOT NULL",
                    "rc.longitude IS NOT NULL",
                    "rc.latitude <> 0",
                    "rc.longitude <> 0"
                };
                // Clients are filtered by rep and company only, not by date, so registered
                // locations appear whatever range is chosen. Their coordinates come only from
                // rc.latitude and rc.longitude, with no check-in fallback.
                if (!string.IsNullOrEmpty(repId))
                    clientWhere.Add($"rc.rep_id = N'{repId.Replace("'", "''")}'");
                if (applySub)
                    clientWhere.Add($"e.subsidiary_id = N'{subId.Replace("'", "''")}'");

                var dtClients = DatabaseHelper.ExecuteQuery($@"
                    SELECT rc.code, rc.rep_id, rc.latitude AS lat, rc.longitude AS lng,
                           rc.priority, rc.client_status,
                           ISNULL(rc.{clNameCol}, rc.client_name_en) AS client_name,
                           ISNULL(e.{nameCol}, e.full_name_en) AS rep_name
                    FROM rep_clients rc
                    LEFT JOIN employees e ON rc.rep_id = e.emp_code
                    WHERE {string.Join(" AND ", clientWhere)}
                    ORDER BY rc.code");

                // بناء JSON للـ Markers
                string visitsJson  = BuildVisitsJson(dtVisits);
                string clientsJson = BuildClientsJson(dtClients);

                // تحديث العدادات
                txtVisitsCount.Text  = _language == 0
                    ? $"{dtVisits.Rows.Count} زيارة"
                    : $"{dtVisits.Rows.Count} visits";
                // The counters count the rows each query returned, the same rows that were
                // serialized for the map.
                txtClientsCount.Text = _language == 0
                    ? $"{dtClients.Rows.Count} عميل"
                    : $"{dtClients.Rows.Count} clients";

                // The two JSON arrays are pasted into the script text as JavaScript literals,
                // which is why every string field goes through JsStr first.
                string js = $"setMarkers({visitsJson}, {clientsJson});";
                // setMarkers clears both layers before adding markers, so an empty result removes
                // the previous markers rather than leaving them on the map.
                await webView.CoreWebView2.ExecuteScriptAsync(js);

                // An empty result for both queries is reported with the red indicator, even though
                // the query itself succeeded.
                if (dtVisits.Rows.Count == 0 && dtClients.Rows.Count == 0)
                    UpdateStatus(_language == 0 ? "⚠️ لا توجد بيانات للفلتر المحدد" : "⚠️ No data for selected filter", false);
                else
                    UpdateStatus(_language == 0
                        ? $"✅ تم عرض {dtVisits.Rows.Count} زيارة و {dtClients.Rows.Count} عميل"
                        : $"✅ Showing {dtVisits.Rows.Count} visits and {dtClients.Rows.Count} clients", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private async void BtnFitAll_Click(object s, RoutedEventArgs e)
        {
            // Does nothing before the map is ready, because fitAll does not exist on the page yet.
            if (!_isMapReady) return;
            // fitAll reuses the bounds collected by the last setMarkers call, or returns to the
            // default centre and zoom when there were no markers.
            try { await webView.CoreWebView2.ExecuteScriptAsync("fitAll();"); }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ══════════════════════════════════════════════════════════════
        //  BUILD JSON
        // ══════════════════════════════════════════════════════════════
        private static string BuildVisitsJson(DataTable dt)
        {
            // Builds the JSON by hand: numbers use the invariant culture and strings are escaped
            // by JsStr. For example, one row at 25.3, 51.5 with code V1 produces
            // [{"lat":25.3,"lng":51.5,"code":"V1",...}].
            var sb = new StringBuilder();
            sb.Append('[');
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // A comma goes before every element except the first, so zero rows produce "[]",
                // which setMarkers handles.
                if (i > 0) sb.Append(',');
                var r     = dt.Rows[i];
                double lat    = ToDouble(r["lat"]);
                double lng    = ToDouble(r["lng"]);
                string code   = JsStr(r["code"]?.ToString() ?? "");
                string rep    = JsStr(r["rep_name"]?.ToString() ?? "");
                string client = JsStr(r["client_name"]?.ToString() ?? "");
                // The date is either empty or a digits-and-dashes string in a fixed format, so it
                // is appended without JsStr.
                string date   = r["visit_date"] != DBNull.Value
                    ? Convert.ToDateTime(r["visit_date"]).ToString("yyyy-MM-dd") : "";
                string status = JsStr(r["visit_status"]?.ToString() ?? "");

                // The property names lat, lng, code, rep, client, date and status must match what
                // the visits loop in setMarkers reads.
                sb.Append("{\"lat\":").Append(lat.ToString(CultureInfo.InvariantCulture))
                  .Append(",\"lng\":").Append(lng.ToString(CultureInfo.InvariantCulture))
                  .Append(",\"code\":\"").Append(code).Append('"')
                  .Append(",\"rep\":\"").Append(rep).Append('"')
                  .Append(",\"client\":\"").Append(client).Append('"')
                  .Append(",\"date\":\"").Append(date).Append('"')
                  .Append(",\"status\":\"").Append(status).Append('"')
                  .Append('}');
            }
            sb.Append(']');
            return sb.ToString();
        }

        /// <summary>
        /// Same shape as BuildVisitsJson, but with priority in place of date. The property names
        /// must match the clients loop in setMarkers.
        /// </summary>
        private static string BuildClientsJson(DataTable dt)
        {
            var sb = new StringBuilder();
            sb.Append('[');
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (i > 0) sb.Append(',');
                var r      = dt.Rows[i];
                double lat    = ToDouble(r["lat"]);
                double lng    = ToDouble(r["lng"]);
                string code   = JsStr(r["code"]?.ToString() ?? "");
                string rep    = JsStr(r["rep_name"]?.ToString() ?? "");
                string client = JsStr(r["client_name"]?.ToString() ?? "");
                string prio   = JsStr(r["priority"]?.ToString() ?? "");
                string status = JsStr(r["client_status"]?.ToString() ?? "");

                sb.Append("{\"lat\":").Append(lat.ToString(CultureInfo.InvariantCulture))
                  .Append(",\"lng\":").Append(lng.ToString(CultureInfo.InvariantCulture))
                  .Append(",\"code\":\"").Append(code).Append('"')
                  .Append(",\"rep\":\"").Append(rep).Append('"')
                  .Append(",\"client\":\"").Append(client).Append('"')
                  .Append(",\"priority\":\"").Append(prio).Append('"')
                  .Append(",\"status\":\"").Append(status).Append('"')
                  .Append('}');
            }
            sb.Append(']');
            return sb.ToString();
        }

        /// <summary>
        /// DBNull becomes 0, but both queries already exclude null coordinates, so their rows never
        /// take that branch. The invariant culture matters when the value arrives as a string.
        /// </summary>
        private static double ToDouble(object v)
            => v != DBNull.Value ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : 0;

        /// <summary>
        /// Escapes a value for safe embedding inside a JavaScript double-quoted string,
        /// so a quote in a name cannot end the string early and break the map.
        /// </summary>
        private static string JsStr(string s)
        {
            // Works one character at a time. For example, A"B\C becomes A\"B\\C.
            var sb = new StringBuilder(s.Length + 8);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    // `<` and `>` would let \"</script>\" inside a name close the script tag.
                    case '<': sb.Append("\\u003c"); break;
                    case '>': sb.Append("\\u003e"); break;
                    case '&': sb.Append("\\u0026"); break;
                    case '\'': sb.Append("\\u0027"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        // ══════════════════════════════════════════════════════════════
        //  BUILD MAP HTML
        // ══════════════════════════════════════════════════════════════
        private string BuildMapHtml()
        {
            // These fixed labels are inserted unescaped into HTML and single-quoted JavaScript
            // strings, so they must not contain single quotes or markup.
            string lblVisits  = _language == 0 ? "زيارات" : "Visits";
            string lblClients = _language == 0 ? "عملاء"  : "Clients";
            string lblRep     = _language == 0 ? "المندوب" : "Rep";
            string lblClient  = _language == 0 ? "العميل"  : "Client";
            string lblDate    = _language == 0 ? "التاريخ"  : "Date";
            string lblStatus  = _language == 0 ? "الحالة"   : "Status";
            string lblPrio    = _language == 0 ? "الأولوية" : "Priority";

            // In this verbatim interpolated string, doubled braces become literal braces and
            // doubled quotes become one quote, so every CSS and JS brace must stay doubled. The
            // page exposes window.setMarkers and window.fitAll, the only functions the C# code
            // calls. Cluster icons grow with the child count: under 10 gives 36px, under 100 gives
            // 42px, otherwise 48px, so a cluster of 150 visits is 48px. Visit markers use
            // zIndexOffset 1000 so they draw above client markers. fitBounds is capped at zoom 15,
            // so a single point does not zoom all the way in.
            return $@"<!DOCTYPE html>
<html dir=""ltr"">
<head>
<meta charset=""utf-8"" />
<meta name=""viewport"" content=""width=device-width, initial-scale=1.0"" />
{Helpers.MapTileHelper.LeafletHead(markerCluster: true)}
<style>
  html, body {{ margin:0; padding:0; height:100%; font-family: 'Segoe UI', Tahoma, Arial, sans-serif; }}
  #map {{ height: 100vh; width: 100%; }}
  .legend {{ background: white; padding: 10px 12px; border-radius: 8px; box-shadow: 0 2px 6px rgba(0,0,0,.2); font-size: 12px; line-height: 1.6; }}
  .legend .row {{ display:flex; align-items:center; }}
  .legend .dot {{ width:12px; height:12px; border-radius:50%; margin-right:8px; box-shadow:0 0 0 2px white; }}
  .popup {{ font-size: 13px; min-width: 180px; line-height: 1.6; }}
  .popup .title {{ font-weight: bold; font-size: 14px; margin-bottom: 4px; color: #1E293B; }}
  .popup .row {{ display:flex; justify-content: space-between; gap:10px; }}
  .popup .lbl {{ color: #64748B; }}
  .popup .val {{ color: #1E293B; font-weight: 600; }}
  .cluster-v {{ background:#22C55E; color:white; border-radius:50%; display:flex; align-items:center; justify-content:center; font-weight:bold; border:3px solid white; box-shadow:0 1px 4px rgba(0,0,0,.4); }}
  .cluster-c {{ background:#3B82F6; color:white; border-radius:50%; display:flex; align-items:center; justify-content:center; font-weight:bold; border:3px solid white; box-shadow:0 1px 4px rgba(0,0,0,.4); }}
  .marker-v {{ background:#22C55E; width:14px; height:14px; border-radius:50%; border:2px solid white; box-shadow:0 1px 3px rgba(0,0,0,.5); }}
  /* العميل أكبر من الزيارة عمداً: الزيارة تقع غالباً على موقع العميل نفسه،
     فيظهر العميل حلقةً زرقاء حول نقطة الزيارة الخضراء بدل أن يحجب أحدهما الآخر. */
  .marker-c {{ background:#3B82F6; width:22px; height:22px; border-radius:50%; border:2px solid white; box-shadow:0 1px 3px rgba(0,0,0,.5); }}
</style>
</head>
<body>
<div id=""map""></div>
<script>
  var map = L.map('map', {{ zoomControl: true }}).setView([{DEFAULT_LAT.ToString(CultureInfo.InvariantCulture)}, {DEFAULT_LNG.ToString(CultureInfo.InvariantCulture)}], {DEFAULT_ZOOM});

  {Helpers.MapTileHelper.TileLayerJs("map")}

  // أيقونات النقاط
  var visitIcon  = L.divIcon({{ className:'', html:'<div class=""marker-v""></div>', iconSize:[14,14], iconAnchor:[7,7] }});
  var clientIcon = L.divIcon({{ className:'', html:'<div class=""marker-c""></div>', iconSize:[22,22], iconAnchor:[11,11] }});

  // Cluster groups
  var visitsCluster = L.markerClusterGroup({{
    maxClusterRadius: 45,
    iconCreateFunction: function(c) {{
      var n = c.getChildCount();
      var size = n < 10 ? 36 : n < 100 ? 42 : 48;
      return L.divIcon({{ html:'<div class=""cluster-v"" style=""width:'+size+'px;height:'+size+'px"">'+n+'</div>', className:'', iconSize:[size,size] }});
    }}
  }});
  var clientsCluster = L.markerClusterGroup({{
    maxClusterRadius: 45,
    iconCreateFunction: function(c) {{
      var n = c.getChildCount();
      var size = n < 10 ? 36 : n < 100 ? 42 : 48;
      return L.divIcon({{ html:'<div class=""cluster-c"" style=""width:'+size+'px;height:'+size+'px"">'+n+'</div>', className:'', iconSize:[size,size] }});
    }}
  }});
  map.addLayer(visitsCluster);
  map.addLayer(clientsCluster);

  // Layer control عشان نخفي/نظهر طبقة من الاتنين
  var overlays = {{}};
  overlays['🟢 {lblVisits}'] = visitsCluster;
  overlays['🔵 {lblClients}'] = clientsCluster;
  L.control.layers(null, overlays, {{ position:'topleft', collapsed:false }}).addTo(map);

  // Legend
  var legend = L.control({{ position:'topright' }});
  legend.onAdd = function() {{
    var div = L.DomUtil.create('div', 'legend');
    div.innerHTML =
      '<div class=""row""><span class=""dot"" style=""background:#22C55E""></span>{lblVisits}</div>' +
      '<div class=""row""><span class=""dot"" style=""background:#3B82F6""></span>{lblClients}</div>';
    return div;
  }};
  legend.addTo(map);

  var allBounds = [];

  function esc(s) {{
    return String(s == null ? '' : s).replace(/[&<>""']/g, function(ch) {{
      return {{ '&':'&amp;', '<':'&lt;', '>':'&gt;', '""':'&quot;', ""'"":'&#39;' }}[ch];
    }});
  }}

  window.setMarkers = function(visits, clients) {{
    visitsCluster.clearLayers();
    clientsCluster.clearLayers();
    allBounds = [];

    visits.forEach(function(v) {{
      if (!isFinite(v.lat) || !isFinite(v.lng)) return;
      // الزيارة تُرسَم فوق العميل عمداً: الزيارة تقع غالباً **على** موقع العميل
      // نفسه (المندوب يبصم عنده)، فالإحداثيَّان متطابقان إلى الرقم الرابع وتغطّى
      // العلامةُ الزرقاء الخضراءَ تماماً — فيبدو أن الزيارة لم تُرسَم أصلاً، بينما
      // العدّاد يقول «١ زيارة» لأنه يعدّ نفس الصفوف المرسومة.
      var m = L.marker([v.lat, v.lng], {{ icon: visitIcon, zIndexOffset: 1000 }});
      m.bindPopup(
        '<div class=""popup"">' +
          '<div class=""title"">📍 '+esc(v.code)+'</div>' +
          '<div class=""row""><span class=""lbl"">{lblRep}:</span><span class=""val"">'+esc(v.rep)+'</span></div>' +
          '<div class=""row""><span class=""lbl"">{lblClient}:</span><span class=""val"">'+esc(v.client)+'</span></div>' +
          '<div class=""row""><span class=""lbl"">{lblDate}:</span><span class=""val"">'+esc(v.date)+'</span></div>' +
          '<div class=""row""><span class=""lbl"">{lblStatus}:</span><span class=""val"">'+esc(v.status)+'</span></div>' +
        '</div>'
      );
      visitsCluster.addLayer(m);
      allBounds.push([v.lat, v.lng]);
    }});

    clients.forEach(function(c) {{
      if (!isFinite(c.lat) || !isFinite(c.lng)) return;
      var m = L.marker([c.lat, c.lng], {{ icon: clientIcon, zIndexOffset: 0 }});
      m.bindPopup(
        '<div class=""popup"">' +
          '<div class=""title"">🏢 '+esc(c.code)+'</div>' +
          '<div class=""row""><span class=""lbl"">{lblClient}:</span><span class=""val"">'+esc(c.client)+'</span></div>' +
          '<div class=""row""><span class=""lbl"">{lblRep}:</span><span class=""val"">'+esc(c.rep)+'</span></div>' +
          '<div class=""row""><span class=""lbl"">{lblPrio}:</span><span class=""val"">'+esc(c.priority)+'</span></div>' +
          '<div class=""row""><span class=""lbl"">{lblStatus}:</span><span class=""val"">'+esc(c.status)+'</span></div>' +
        '</div>'
      );
      clientsCluster.addLayer(m);
      allBounds.push([c.lat, c.lng]);
    }});

    if (allBounds.length > 0) {{
      map.fitBounds(allBounds, {{ padding:[40,40], maxZoom: 15 }});
    }}
  }};

  window.fitAll = function() {{
    if (allBounds.length > 0) map.fitBounds(allBounds, {{ padding:[40,40], maxZoom: 15 }});
    else map.setView([{DEFAULT_LAT.ToString(CultureInfo.InvariantCulture)}, {DEFAULT_LNG.ToString(CultureInfo.InvariantCulture)}], {DEFAULT_ZOOM});
  }};
</script>
</body>
</html>";
        }

        // ══════════════════════════════════════════════════════════════
        //  BUTTON HANDLERS
        // ══════════════════════════════════════════════════════════════
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window is themed before it is shown, owned by the host window, and shown
            // modally, so this handler blocks until the window closes.
            var helpWindow = new VisitsMapReportHelpWindow(_language);
            helpWindow.ApplyTheme(_isDarkMode);
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }

        /// <summary>
        /// Only hides the control; the WebView2, its markers and the filter values stay as they
        /// were.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop host window, the page is closed through CloseCurrentPage.
            // Otherwise it is removed from a ContentControl parent; with neither kind of host,
            // nothing happens.
            var page = Window.GetWindow(this) as desktop;
            if (page != null) page.CloseCurrentPage();
            else if (Parent is ContentControl c) c.Content = null;
        }

        // ══════════════════════════════════════════════════════════════
        //  UTILITIES
        // ══════════════════════════════════════════════════════════════
        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are swallowed so the status text and indicator below are still
            // updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator uses one colour for ok and another for failure, and a new brush is
            // made on every call.
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Only the WPF chrome is rethemed. The map HTML has fixed colours and is not regenerated
        /// here.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Each mode sets the grid background and replaces six brush entries by key in this
                // control's own Resources.
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"]  = TB("#0F172A");
                Resources["CardBackgroundBrush"]  = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"]     = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"]  = TB("#F1F5F9");
                Resources["CardBackgroundBrush"]  = Brushes.White;
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"]     = TB("#CBD5E1");
            }
        }

        /// <summary>
        /// Parses a hex string into a new brush on every call; a malformed string would make
        /// ColorConverter throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush(
            (Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic flips the whole control to right-to-left; the generated map page declares
                // dir="ltr" for itself.
                FlowDirection      = FlowDirection.RightToLeft;
                txtPageTitle.Text    = "خريطة زيارات المندوبين";
                txtPageSubtitle.Text = "عرض مواقع زيارات المندوبين والعملاء على خريطة تفاعلية";
                lblFilterRep.Text        = "👤 المندوب:";
                lblDateFrom.Text         = "📅 من:";
                lblDateTo.Text           = "📅 إلى:";
                txtGenerateBtn.Text  = "عرض";
                txtFitAllBtn.Text    = "عرض الكل";
                lblMapTitle.Text     = "خريطة الزيارات والعملاء";
                txtLoading.Text      = "جارٍ تحميل الخريطة...";
                txtStatus.Text       = "جاهز";
                txtHint.Text         = "💡 الأخضر = نقاط الزيارة | الأزرق = مواقع العملاء | اضغط على أي نقطة للتفاصيل";
            }
            else
            {
                FlowDirection      = FlowDirection.LeftToRight;
                txtPageTitle.Text    = "Visits Map";
                txtPageSubtitle.Text = "View rep visits and client locations on an interactive map";
                lblFilterRep.Text        = "👤 Rep:";
                lblDateFrom.Text         = "📅 From:";
                lblDateTo.Text           = "📅 To:";
                txtGenerateBtn.Text  = "Show";
                txtFitAllBtn.Text    = "Fit All";
                lblMapTitle.Text     = "Visits & Clients Map";
                txtLoading.Text      = "Loading map...";
                txtStatus.Text       = "Ready";
                txtHint.Text         = "💡 Green = visit points | Blue = client locations | Click any point for details";
            }
        }
    }
}
