/*
 * Builds the map settings and the Leaflet HTML and JavaScript snippets from rows in the
 * system_settings table. Every public property calls Load, which fills the static fields once and
 * then normalises them: the engine becomes raster or pmtiles, max zoom stays within 1–24, and a
 * tile URL without {z} is replaced by the default template. LeafletCss, LeafletJs and TileLayerJs
 * turn these values into markup. For pmtiles, TileLayerJs emits a script that checks the archive
 * with a HEAD request before it adds a protomaps layer. Reload clears the loaded flag, so the next
 * property access reads the database again.
 */
using System;
using Work_Hub.Data;

namespace Work_Hub.Helpers;

public static class MapTileHelper
{
    /// <summary>
    /// These are the only engine values left after Load; any other configured value becomes
    /// ENGINE_RASTER.
    /// </summary>
    public const string ENGINE_RASTER = "raster";
    public const string ENGINE_PMTILES = "pmtiles";

    private const string DEF_ENGINE = "raster";
    private const string DEF_TILE_URL = "https://{s}.basemaps.cartocdn.com/rastertiles/voyager/{z}/{x}/{y}.png";
    private const string DEF_SUBDOMAINS = "abcd";
    private const string DEF_ATTRIBUTION = "&copy; OpenStreetMap contributors &copy; CARTO";
    private const int DEF_MAX_ZOOM = 20;
    private const string DEF_ASSETS_BASE = "https://unpkg.com";
    private const string DEF_PM_FLAVOR = "light";
    private const string DEF_PM_LANG = "ar";
    /// <summary>
    /// Minimum zoom of the extra POI text label rule that LayerOptionsJs adds for the whisper
    /// flavour.
    /// </summary>
    private const int POI_LABEL_MINZOOM = 16;

    /// <summary>
    /// A JavaScript object literal inserted verbatim as F in the generated script, which supplies
    /// colours to protomapsL.paintRules and labelRules when the flavour is whisper.
    /// </summary>
    private const string FLAVOR_WHISPER = "{\n" +
        "  background:'#dcd7cb', earth:'#f7f3ea',\n" +
        "  park_a:'#dcf0c8', park_b:'#c8e5a8',\n" +
        "  hospital:'#fde5e4', industrial:'#e7e0d8', school:'#f0e8d8',\n" +
        "  wood_a:'#d6ecc4', wood_b:'#add19e',\n" +
        "  pedestrian:'#ece7dc', scrub_a:'#dfe8cf', scrub_b:'#c8d8ac',\n" +
        "  glacier:'#ffffff', sand:'#f5e9c6', beach:'#f7e9b8',\n" +
        "  aerodrome:'#e6e6e6', runway:'#bcbcc8',\n" +
        "  water:'#aad3df', zoo:'#e5f0d8', military:'#e0dcd0',\n" +
        "  tunnel_other_casing:'#e0d8cc', tunnel_minor_casing:'#e0d8cc',\n" +
        "  tunnel_link_casing:'#e0d8cc', tunnel_major_casing:'#e0d8cc',\n" +
        "  tunnel_highway_casing:'#e0d8cc',\n" +
        "  tunnel_other:'#f0ebe2', tunnel_minor:'#f0ebe2', tunnel_link:'#f7e0b8',\n" +
        "  tunnel_major:'#f7e0b8', tunnel_highway:'#f2c4ce',\n" +
        "  pier:'#f7f3ea', buildings:'#c2b4a4',\n" +
        "  minor_service_casing:'#ccc7bf', minor_casing:'#bdb7ad',\n" +
        "  link_casing:'#e0a066', major_casing_late:'#e0a066',\n" +
        "  highway_casing_late:'#dc2a67',\n" +
        "  other:'#ece8df', minor_service:'#ffffff',\n" +
        "  minor_a:'#ffffff', minor_b:'#ffffff', link:'#fcd6a4',\n" +
        "  major_casing_early:'#e0a066', major:'#fcd6a4',\n" +
        "  highway_casing_early:'#dc2a67', highway:'#e892a2',\n" +
        "  railway:'#8b8b8b', boundaries:'#9e9cab',\n" +
        "  bridges_other_casing:'#bdb7ad', bridges_minor_casing:'#bdb7ad',\n" +
        "  bridges_link_casing:'#e0a066', bridges_major_casing:'#e0a066',\n" +
        "  bridges_highway_casing:'#dc2a67',\n" +
        "  bridges_other:'#ece8df', bridges_minor:'#ffffff', bridges_link:'#fcd6a4',\n" +
        "  bridges_major:'#fcd6a4', bridges_highway:'#e892a2',\n" +
        "  roads_label_minor:'#6b6255', roads_label_minor_halo:'#ffffff',\n" +
        "  roads_label_major:'#4a4238', roads_label_major_halo:'#ffffff',\n" +
        "  ocean_label:'#4a7ba7',\n" +
        "  subplace_label:'#5f5a52', subplace_label_halo:'#f7f3ea',\n" +
        "  city_label:'#333333', city_label_halo:'#ffffff',\n" +
        "  state_label:'#8a8a8a', state_label_halo:'#f7f3ea',\n" +
        "  country_label:'#7a7a7a',\n" +
        "  address_label:'#8a8078', address_label_halo:'#ffffff',\n" +
        "  pois:{ blue:'#1A8CBD', green:'#20834D', lapis:'#315BCF', pink:'#EF56BA',\n" +
        "         red:'#F2567A', slategray:'#6A5B8F', tangerine:'#CB6704', turquoise:'#00C3D4' },\n" +
        "  landcover:{ grassland:'#d6efc8', barren:'#f5ecd2', urban_area:'#e7e1d5',\n" +
        "              farmland:'#e8f0c8', glacier:'#ffffff', scrub:'#e4ead0',\n" +
        "              forest:'#c6e3b0' }\n" +
        "}";

    /// <summary>
    /// Fields start at the defaults. _pmUrl has no default, so pmtiles falls back to raster until a
    /// URL is configured.
    /// </summary>
    private static string _engine = DEF_ENGINE;
    private static string _tileUrl = DEF_TILE_URL;
    private static string _subdomains = DEF_SUBDOMAINS;
    private static string _attribution = DEF_ATTRIBUTION;
    private static int _maxZoom = DEF_MAX_ZOOM;
    private static string _assetsBase = DEF_ASSETS_BASE;
    private static string _pmUrl = "";
    private static string _pmFlavor = DEF_PM_FLAVOR;
    private static string _pmLang = DEF_PM_LANG;

    /// <summary>
    /// Set at the start of Load, so settings are read once until Reload clears it.
    /// </summary>
    private static bool _loaded;

    public static string Engine { get { Load(); return _engine; } }
    public static string TileUrl { get { Load(); return _tileUrl; } }
    public static string Subdomains { get { Load(); return _subdomains; } }
    public static string Attribution { get { Load(); return _attribution; } }
    public static int MaxZoom { get { Load(); return _maxZoom; } }
    public static string AssetsBase { get { Load(); return _assetsBase; } }
    /// <summary>
    /// Compares the normalised _engine, so this is true only when a URL containing ".pmtiles" was
    /// configured.
    /// </summary>
    public static bool IsPmTiles { get { Load(); return _engine == ENGINE_PMTILES; } }

    /// <summary>
    /// Only clears the flag; the fields keep their old values until a property access runs Load
    /// again.
    /// </summary>
    public static void Reload() => _loaded = false;

    private static void Load()
    {
        if (_loaded) return;
        _loaded = true;

        _assetsBase = Read("map_assets_base", DEF_ASSETS_BASE).TrimEnd('/');
        _attribution = Read("map_tile_attribution", DEF_ATTRIBUTION);
        _tileUrl = Read("map_tile_url", DEF_TILE_URL);
        _pmUrl = Read("map_pmtiles_url", "");
        _pmFlavor = Read("map_pmtiles_flavor", DEF_PM_FLAVOR);
        _pmLang = Read("map_pmtiles_lang", DEF_PM_LANG);
        // Lower-cased so a value such as "PMTiles" matches ENGINE_PMTILES.
        _engine = Read("map_engine", DEF_ENGINE).ToLowerInvariant();

        // Uses ReadRaw rather than Read, because Read would turn an empty value into the default.
        var subRaw = ReadRaw("map_tile_subdomains");
        _subdomains = subRaw == null ? DEF_SUBDOMAINS : subRaw;   // null => الافتراضي، "" => لا تستخدم {s}

        var z = Read("map_tile_maxzoom", "");
        // Missing, non-numeric or out-of-range values give 20. For example, "22" is kept, while
        // "30" or "abc" gives 20.
        _maxZoom = int.TryParse(z, out var zz) && zz >= 1 && zz <= 24 ? zz : DEF_MAX_ZOOM;

        // Example: engine "pmtiles" with an empty map_pmtiles_url, or a URL without ".pmtiles",
        // becomes raster here.
        if (_engine == ENGINE_PMTILES && (string.IsNullOrWhiteSpace(_pmUrl) || !_pmUrl.Contains(".pmtiles")))
            _engine = ENGINE_RASTER; // رابط غير صالح — نعود للقالب الآمن

        if (_engine != ENGINE_PMTILES) _engine = ENGINE_RASTER;  // أي قيمة غير معروفة — القالب الآمن

        // صمام أمان: نضمن وجود قالب صالح دائمًا
        if (_engine == ENGINE_RASTER && (string.IsNullOrWhiteSpace(_tileUrl) || !_tileUrl.Contains("{z}")))
        {
            // Subdomains and attribution are reset together with the URL, so all three describe
            // the default template.
            _tileUrl = DEF_TILE_URL;
            _subdomains = DEF_SUBDOMAINS;
            _attribution = DEF_ATTRIBUTION;
        }
        // A template without {s} gets empty subdomains, which makes TileLayerJs leave out the
        // subdomains option.
        if (_engine == ENGINE_RASTER && !_tileUrl.Contains("{s}")) _subdomains = "";
    }

    /// <summary>نفس Read لكن بدون تحويل null/فارغ إلى قيمة افتراضية — ليعرف المستدعي هل المفتاح موجود فعلاً.</summary>
    private static string? ReadRaw(string key)
    {
        // Any exception from the query is caught and returned as null, the same as a missing key,
        // so Load falls back to defaults.
        try
        {
            // Single quotes in the key are doubled so the SQL literal stays intact; only the first
            // matching row is used.
            var v = DatabaseHelper.ExecuteScalar<object>(
                $"SELECT TOP 1 setting_value FROM system_settings WHERE setting_key = N'{key.Replace("'", "''")}'");
            // A NULL column value (DBNull) is treated like a missing row.
            if (v == null || v is DBNull) return null;
            return v.ToString();
        }
        catch { return null; }
    }

    private static string Read(string key, string fallback)
    {
        var v = ReadRaw(key);
        // A whitespace-only value counts as missing; a present value is trimmed, so "  light "
        // becomes "light".
        return string.IsNullOrWhiteSpace(v) ? fallback : v.Trim();
    }

    // ============================================================
    // CSS / JS الخاصّ بـ Leaflet (و markercluster اختياريًا)
    // ============================================================

    public static string LeafletCss(bool markerCluster = false)
    {
        // Reading AssetsBase runs Load, so the links use the configured base.
        var b = AssetsBase;
        var s = "<link rel=\"stylesheet\" href=\"" + b + "/leaflet@1.9.4/dist/leaflet.css\" />\n";
        if (markerCluster)
            s += "<link rel=\"stylesheet\" href=\"" + b + "/leaflet.markercluster@1.5.3/dist/MarkerCluster.css\" />\n" +
                 "<link rel=\"stylesheet\" href=\"" + b + "/leaflet.markercluster@1.5.3/dist/MarkerCluster.Default.css\" />\n";
        return s;
    }

    public static string LeafletJs(bool markerCluster = false)
    {
        var b = AssetsBase;
        var s = "<script src=\"" + b + "/leaflet@1.9.4/dist/leaflet.js\"></script>\n";
        if (markerCluster)
            s += "<script src=\"" + b + "/leaflet.markercluster@1.5.3/dist/leaflet.markercluster.js\"></script>\n";
        // The protomaps-leaflet script is included only for pmtiles. The script from TileLayerJs
        // shows its failure box if protomapsL is undefined, so it must run after this output.
        if (IsPmTiles)
            s += "<script src=\"" + b + "/protomaps-leaflet@5.0.0/dist/protomaps-leaflet.js\"></script>\n";
        return s;
    }

    /// <summary>
    /// Outputs the CSS links before the scripts; both use the same markerCluster flag.
    /// </summary>
    public static string LeafletHead(bool markerCluster = false) => LeafletCss(markerCluster) + LeafletJs(markerCluster);

    /// <summary>
    /// سطر إضافة طبقة الخرائط على متغير الخريطة. مع pmtiles يتحقق أولاً من أن الملف موجود (طلب HEAD)،
    /// وعند الفشل أو انقضاء المهلة تظهر رسالة واحدة وسط الخريطة.
    /// </summary>
    public static string TileLayerJs(string mapVar = "map")
    {
        if (IsPmTiles)
        {
            // App.Language 0 selects the Arabic text and any other value English. The text is
            // escaped because it sits inside a single-quoted JS string.
            var msg = JsEscape(App.Language == 0 ? "تعذّر تحميل الخريطة" : "Unable to load the map");
            // The script sets max zoom, starts a 4-second timer that calls fail, and sends a HEAD
            // request for the archive. A successful response cancels the timer and calls pm, which
            // adds the layer and removes any box that fail already showed. The ok and box flags
            // make fail show at most one box and do nothing once the layer is added.
            return
                $"try {{ {mapVar}.setMaxZoom({MaxZoom}); }} catch (e) {{}} " +
                "(function(){ var ok = false, box = null; " +
                "function fail(){ if (ok || box) return; try { " +
                $"  box = document.createElement('div'); box.textContent = '{msg}'; " +
                $"  box.style.cssText = 'position:absolute;top:50%;left:50%;transform:translate(-50%,-50%);z-index:1000;" +
                $"background:#FFFFFF;color:#B91C1C;border:1px solid #FCA5A5;border-radius:8px;padding:10px 18px;" +
                $"font:600 14px Tahoma,Arial,sans-serif;pointer-events:none;box-shadow:0 2px 8px rgba(0,0,0,.15);'; " +
                $"  {mapVar}.getContainer().appendChild(box); }} catch (e) {{}} }} " +
                "function pm(){ if (ok) return; " +
                "  if (typeof protomapsL === 'undefined') { fail(); return; } " +
                "  try { " +
                "        " + LayerOptionsJs() + " " +
                "        protomapsL.leafletLayer(o).addTo(" + mapVar + "); ok = true; " +
                "        if (box) { box.parentNode && box.parentNode.removeChild(box); box = null; } } " +
                "  catch (e) { fail(); } } " +
                "var t = setTimeout(fail, 4000); " +
                "try { " +
                $"  fetch('{JsEscape(_pmUrl)}', {{ method: 'HEAD', cache: 'no-store' }}) " +
                "    .then(function(r){ clearTimeout(t); if (r && r.ok) pm(); else fail(); }) " +
                "    .catch(function(){ clearTimeout(t); fail(); }); " +
                "} catch (e) { clearTimeout(t); fail(); } " +
                "})();";
        }

        // Raster path: every value is passed through JsEscape because each one lands inside a
        // single-quoted JS string.
        var opts = $"maxZoom: {MaxZoom}, attribution: '{JsEscape(Attribution)}'";
        if (!string.IsNullOrEmpty(Subdomains)) opts += $", subdomains: '{JsEscape(Subdomains)}'";
        // Example: with default settings this emits L.tileLayer on the voyager template with
        // maxZoom 20 and subdomains 'abcd', added to map.
        return $"L.tileLayer('{JsEscape(TileUrl)}', {{ {opts} }}).addTo({mapVar});";
    }

    /// <summary>
    /// خيارات طبقة pmtiles (المتغير o)، مع قواعد رسم وتسميات خاصة بأسلوب whisper.
    /// </summary>
    private static string LayerOptionsJs()
    {
        var pm = JsEscape(_pmUrl);
        var ln = JsEscape(_pmLang);
        // Any flavour other than whisper (case-insensitive) is handed to protomaps as-is, together
        // with the language.
        if (!string.Equals(_pmFlavor, "whisper", StringComparison.OrdinalIgnoreCase))
            return $"var o = {{ url: '{pm}', flavor: '{JsEscape(_pmFlavor)}', lang: '{ln}' }};";

        // When the library exposes paintRules and labelRules, builds them from F. It then adds a
        // buildings outline rule from zoom 15 and a POI label rule that prefers the name in the
        // chosen language. Each addition has its own try block, so a missing symbolizer skips only
        // that rule. Otherwise the layer uses the light flavour.
        return
            $"var F = {FLAVOR_WHISPER}; " +
            $"var o = {{ url: '{pm}' }}; " +
            "if (protomapsL.paintRules && protomapsL.labelRules) { " +
            "  var PR = protomapsL.paintRules(F); " +
            $"  var LR = protomapsL.labelRules(F, '{ln}'); " +
            "  try { if (protomapsL.LineSymbolizer) PR.push({ " +
            "    dataLayer: 'buildings', minzoom: 15, " +
            "    symbolizer: new protomapsL.LineSymbolizer({ color: '#a89a89', width: 0.6 }) }); } catch (e) {} " +
            "  try { if (protomapsL.CenteredTextSymbolizer) LR.push({ " +
            $"    dataLayer: 'pois', minzoom: {POI_LABEL_MINZOOM}, " +
            "    symbolizer: new protomapsL.CenteredTextSymbolizer({ " +
            "      fill: '#3f3a33', stroke: '#ffffff', width: 2, " +
            "      font: '500 11px \\'Segoe UI\\', Tahoma, sans-serif', " +
            "      text: function (z, f) { " +
            "        if (!f || !f.props) return ''; " +
            // نعرض الاسم باللغة المطلوبة أولًا، وإلا الاسم العام
            $"        return f.props['name:{ln}'] || f.props['name'] || ''; }} " +
            "    }) }); } catch (e) {} " +
            "  o.paintRules = PR; o.labelRules = LR; " +
            "} else { " +
            "  o.flavor = 'light'; o.lang = '" + ln + "'; " +
            "}";
    }

    /// <summary>
    /// Backslashes are escaped before quotes, so the backslash added for a quote is not doubled.
    /// For example, a'b becomes a\'b. Carriage returns are removed and newlines become spaces, so
    /// the string stays on one JS line.
    /// </summary>
    private static string JsEscape(string s)
    {
        // Both null and empty give "", so unset values such as an empty _pmUrl can be passed in.
        if (string.IsNullOrEmpty(s)) return "";
        return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "").Replace("\n", " ");
    }
}
