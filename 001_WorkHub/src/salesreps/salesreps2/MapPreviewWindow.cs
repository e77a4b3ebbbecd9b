/*
 * Shows one client's coordinates on an interactive Leaflet map hosted in a WebView2 control. The
 * constructor stores the coordinates and labels, points WebView2 at a per-user data folder and
 * fills the header texts in Arabic or English. The Loaded handler then creates the browser core,
 * hooks navigation completion and loads an in-memory HTML page built by BuildHtml. Client name and
 * address pass through JsStr before they are spliced into that page's script. If the browser core
 * cannot start, the exception is written to a text file in the same data folder and the loading
 * label shows that file's path.
 */
using Work_Hub.Helpers;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace Work_Hub.salesreps.salesreps2
{
    /// <summary>
    /// نافذة عرض موقع العميل على خريطة تفاعلية (Leaflet + OpenStreetMap)
    /// </summary>
    public partial class MapPreviewWindow : Window
    {
        /// <summary>
        /// Coordinates stay decimal and are formatted with the invariant culture wherever they
        /// leave the class, so the separator is always a dot.
        /// </summary>
        private readonly decimal _lat;
        private readonly decimal _lng;
        private readonly string _clientName;
        private readonly string _address;
        /// <summary>
        /// Any value other than 0 selects the English texts.
        /// </summary>
        private readonly int _language; // 0 = Arabic, 1 = English

        public MapPreviewWindow(decimal lat, decimal lng, string clientName = "", string address = "", int language = 0)
        {
            InitializeComponent();

            _lat = lat;
            _lng = lng;
            // Null name or address become empty strings, so the subtitle, the IsNullOrEmpty checks
            // and JsStr never receive null.
            _clientName = clientName ?? "";
            _address = address ?? "";
            _language = language;

            // ✅ تحسين التحميل: مجلد يوزر-داتا مستقل لـ WebView2 + معالجة الأخطاء
            var userDataFolder = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "WorkHub", "WebView2");

            // A failure to create the folder is swallowed so the window still opens.
            try { System.IO.Directory.CreateDirectory(userDataFolder); } catch { /* ignore */ }

            // CreationProperties only take effect if assigned before the CoreWebView2 is created,
            // which is why this is done in the constructor rather than in Window_Loaded.
            webView.CreationProperties = new CoreWebView2CreationProperties
            {
                UserDataFolder = userDataFolder
            };

            ApplyLanguage();

            // Shows the client name, or the address when no name was given.
            txtSubtitle.Text = string.IsNullOrEmpty(_clientName) ? _address : _clientName;
            // Shows at most six decimals and drops trailing zeros, e.g. 29.500000 appears as 29.5;
            // the copy button uses the unrounded values.
            txtCoords.Text = $"📍 {_lat.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture)}, {_lng.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture)}";
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The try covers both core creation and navigation, so a missing or broken WebView2
            // runtime ends in the catch instead of escaping this async void handler;
            // ConfigureAwait(true) keeps the continuation on the UI thread that owns the controls.
            try
            {
                // ✅ مهم: إنشاء CoreWebView2 بشكل صريح ومعالجة أي استثناء
                await webView.EnsureCoreWebView2Async().ConfigureAwait(true);

                // Subscribed before NavigateToString so the completion of that navigation cannot
                // be missed; on failure the overlay stays visible and shows the WebErrorStatus.
                webView.CoreWebView2.NavigationCompleted += (s, ev) =>
                {
                    if (ev.IsSuccess)
                    {
                        // ✅ إخفاء الـ overlay عند نجاح التحميل
                        loadingOverlay.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        txtLoading.Text = _language == 0
                            ? $"❌ فشل تحميل الخريطة: {ev.WebErrorStatus}"
                            : $"❌ Map failed to load: {ev.WebErrorStatus}";
                    }
                };

                webView.CoreWebView2.NavigateToString(BuildHtml());
            }
            catch (Exception ex)
            {
                // ✅ حفظ الاستثناء في ملف لتشخيصه بعد الإغلاق
                SaveErrorLog(ex);

                // Same folder and file name that SaveErrorLog writes, so the message points at the
                // log just saved.
                var errPath = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "WorkHub", "WebView2", "webview2-error.txt");

                txtLoading.Text = _language == 0
                    ? $"❌ تعذر تحميل WebView2 — راجع: {errPath}"
                    : $"❌ Failed to load WebView2 — see: {errPath}";
            }
        }

        /// <summary>
        /// Writes the time, process bitness, OS, base directory, data folder and full exception to
        /// webview2-error.txt, overwriting any earlier log; any failure while logging is swallowed
        /// so the error path itself cannot throw.
        /// </summary>
        private static void SaveErrorLog(Exception ex)
        {
            try
            {
                var dir = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "WorkHub", "WebView2");
                System.IO.Directory.CreateDirectory(dir);

                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                sb.AppendLine($"Is64BitProcess: {Environment.Is64BitProcess}");
                sb.AppendLine($"OSVersion: {Environment.OSVersion}");
                sb.AppendLine($"BaseDirectory: {AppContext.BaseDirectory}");
                sb.AppendLine($"UserDataFolder: {dir}");
                sb.AppendLine("---");
                sb.Append(ex.ToString());

                System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "webview2-error.txt"), sb.ToString());
            }
            catch { /* ignore */ }
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copies full-precision "lat,lng" with no space, e.g. 29.54,31.07, and replaces
                // the coordinate label with a confirmation; if the clipboard call throws, nothing
                // changes.
                var coords = _lat.ToString(System.Globalization.CultureInfo.InvariantCulture)
                          + ","
                          + _lng.ToString(System.Globalization.CultureInfo.InvariantCulture);
                Clipboard.SetText(coords);
                txtCoords.Text = _language == 0 ? $"✅ تم النسخ: {coords}" : $"✅ Copied: {coords}";
            }
            catch { /* ignore */ }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sets window direction and every fixed UI text from _language; it runs after
        /// InitializeComponent, because the named controls exist only after that call.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                Title = "موقع العميل";
                txtTitle.Text = "موقع العميل";
                txtLoading.Text = "جارٍ تحميل الخريطة...";
                txtHint.Text = "💡 يمكنك التكبير/التصغير بعجلة الفأرة";
                btnCopy.Content = "📋 نسخ";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                Title = "Client Location";
                txtTitle.Text = "Client Location";
                txtLoading.Text = "Loading map...";
                txtHint.Text = "💡 Use mouse wheel to zoom in/out";
                btnCopy.Content = "📋 Copy";
            }
        }

        /// <summary>
        /// يبني صفحة HTML كاملة مع Leaflet.js + OpenStreetMap
        /// مع marker على موقع العميل وpopup يعرض اسم العميل والعنوان
        /// </summary>
        private string BuildHtml()
        {
            // Invariant formatting keeps these valid JavaScript number literals, e.g. 29.54 rather
            // than 29,54 under a comma-decimal culture.
            var latStr = _lat.ToString(System.Globalization.CultureInfo.InvariantCulture);
            var lngStr = _lng.ToString(System.Globalization.CultureInfo.InvariantCulture);
            var clientLabel = _language == 0 ? "العميل" : "Client";
            var addressLabel = _language == 0 ? "العنوان" : "Address";

            // نبني الـ HTML خطوة بخطوة مع escaping يدوي
            var clientNameJs = JsStr(_clientName);
            // The labels are fixed strings and go in unescaped; name and address go through JsStr
            // because they land inside single-quoted JavaScript strings that are themselves HTML.
            var addressJs = JsStr(_address);

            // Head markup and the tile layer script come from MapTileHelper; the map opens at zoom
            // 16 with one marker whose popup opens immediately, and iconAnchor [9,9] is half the
            // 18-pixel iconSize so the pin's centre sits on the coordinate.
            return ""
              + "<!DOCTYPE html>\n"
              + "<html dir=\"ltr\">\n"
              + "<head>\n"
              + "<meta charset=\"utf-8\" />\n"
              + "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" />\n"
              + MapTileHelper.LeafletHead(false) + "\n"
              + "<style>\n"
              + "  html, body { margin:0; padding:0; height:100%; font-family: 'Segoe UI', Tahoma, Arial, sans-serif; }\n"
              + "  #map { height: 100vh; width: 100%; }\n"
              + "  .marker-pin { background:#22C55E; width:18px; height:18px; border-radius:50%; border:3px solid white; box-shadow:0 2px 6px rgba(0,0,0,.5); }\n"
              + "  .popup { font-size: 13px; line-height: 1.6; min-width: 180px; }\n"
              + "  .popup .title { font-weight: bold; font-size: 14px; color:#1E293B; margin-bottom:4px; }\n"
              + "  .popup .row { color:#475569; }\n"
              + "</style>\n"
              + "</head>\n"
              + "<body>\n"
              + "<div id=\"map\"></div>\n"
              + "<script>\n"
              + "  var lat = " + latStr + ";\n"
              + "  var lng = " + lngStr + ";\n"
              + "  var map = L.map('map', { zoomControl: true }).setView([lat, lng], 16);\n"
              + "  " + MapTileHelper.TileLayerJs("map") + "\n"
              + "\n"
              + "  var icon = L.divIcon({ className:'', html:'<div class=\"marker-pin\"></div>', iconSize:[18,18], iconAnchor:[9,9] });\n"
              + "  var m = L.marker([lat, lng], { icon: icon }).addTo(map);\n"
              + "  var popupHtml = '<div class=\"popup\">' +\n"
              + "    '<div class=\"title\">📍 " + clientLabel + ": " + clientNameJs + "</div>' +\n"
              + "    '<div class=\"row\">" + addressLabel + ": " + addressJs + "</div>' +\n"
              + "    '</div>';\n"
              + "  m.bindPopup(popupHtml).openPopup();\n"
              + "</script>\n"
              + "</body>\n"
              + "</html>";
        }

        /// <summary>
        /// Escape لسلاسل JavaScript بحيث تكون آمنة داخل string literal مع single quotes
        /// يعالج: backslash، single quote، double quote، newline، carriage return، &lt;, &gt;، &amp;
        /// </summary>
        private static string JsStr(string? s)
        {
            // Null or empty input yields an empty string, so the popup shows only the label.
            if (string.IsNullOrEmpty(s)) return "";

            var sb = new System.Text.StringBuilder(s.Length + 8);
            foreach (var ch in s)
            {
                switch (ch)
                {
                    // Quotes and backslashes get a backslash so the value cannot end the
                    // surrounding single-quoted literal; line breaks become spaces because a raw
                    // newline is invalid inside such a literal.
                    case '\\': sb.Append("\\\\"); break;
                    case '\'': sb.Append("\\'"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append(' '); break;
                    case '\r': sb.Append(' '); break;
                    // Angle brackets and ampersand become HTML entities, so the text shows
                    // literally in the popup and cannot form a closing script tag inside the
                    // script block; e.g. O'Neil <A&B> becomes O\'Neil &lt;A&amp;B&gt;.
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '&': sb.Append("&amp;"); break;
                    default:
                        // Remaining control characters below code 32, such as tab, also become a
                        // space.
                        if (ch < 32) sb.Append(' ');
                        else sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }

    }
}
