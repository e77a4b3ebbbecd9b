/*
 * Shows a receipt voucher as HTML in an embedded WebView2 and offers print, save-to-PDF and share
 * actions from a toolbar. The constructor builds the toolbar and an empty host, and the browser
 * control is created only when the window loads. Because of that, print and save first check that
 * the browser core exists. Sharing uploads the voucher once, keeps the link in _shareUrl and
 * passes a new link to the optional callback; later shares reuse it. Errors inside the actions are
 * shown in the status text.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects5
{
    /// <summary>
    /// Embedded print preview for a receipt voucher.
    /// Shows the ReceiptVoucherPrint.BuildHtml output in WebView2; toolbar
    /// buttons print, save as PDF, or upload + share.
    /// </summary>
    public class VoucherPreviewWindow : Window
    {
        private readonly VoucherData _v;
        private readonly Func<string, Task>? _onLink;
        private readonly ContentControl _host;
        private readonly TextBlock _status;
        private Microsoft.Web.WebView2.Wpf.WebView2? _wv;
        /// <summary>
        /// True when App.Language is 0, which selects Arabic labels and right-to-left layout.
        /// </summary>
        private readonly bool _ar;
        /// <summary>
        /// Empty means no link exists yet; ShareAsync fills it after the first successful upload.
        /// </summary>
        private string _shareUrl;

        /// <param name="existingUrl">Already-shared link (skip re-upload).</param>
        /// <param name="onLink">Called once with a link created from this window.</param>
        public VoucherPreviewWindow(VoucherData v, string? existingUrl, Func<string, Task>? onLink)
        {
            _v = v;
            _onLink = onLink;
            _shareUrl = existingUrl ?? "";
            _ar = App.Language == 0;
            Title = _ar ? $"سند قبض رقم {v.VoucherNo}" : $"Receipt Voucher No. {v.VoucherNo}";
            Width = 900; Height = 720;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            FlowDirection = _ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            _host = new ContentControl();
            _status = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0, 10, 0), Foreground = Brushes.DimGray };

            var bar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(10) };
            bar.Children.Add(Btn(_ar ? "🖨️ طباعة" : "🖨️ Print", "#475569", PrintAsync));
            bar.Children.Add(Btn(_ar ? "📄 حفظ PDF" : "📄 Save PDF", "#2563EB", SavePdfAsync));
            bar.Children.Add(Btn(_ar ? "🔗 رابط + واتساب" : "🔗 Link + WhatsApp", "#16A34A", ShareAsync));
            bar.Children.Add(_status);
            // The bar is docked to the top and added before _host, so the host, as the DockPanel's
            // last child, fills the remaining space.
            DockPanel.SetDock(bar, Dock.Top);

            var root = new DockPanel();
            root.Children.Add(bar);
            root.Children.Add(_host);
            Content = root;
            // Browser setup waits for Loaded so that the window exists before WebView2 starts.
            Loaded += async (_, __) => await InitAsync();
        }

        private Button Btn(string text, string color, Func<Task> click)
        {
            var b = new Button
            {
                Content = text, Height = 34, MinWidth = 120, Margin = new Thickness(0, 0, 8, 0),
                Padding = new Thickness(12, 0, 12, 0), Foreground = Brushes.White, FontWeight = FontWeights.SemiBold,
                BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color)!)
            };
            // Disabling the button while its action runs stops a second click from starting an
            // overlapping print, save or upload. The finally block turns it back on even if the
            // action throws.
            b.Click += async (_, __) => { try { b.IsEnabled = false; await click(); } finally { b.IsEnabled = true; } };
            return b;
        }

        private async Task InitAsync()
        {
            try
            {
                var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WorkHub", "WebView2");
                // A failure to create the folder is ignored here; a real problem shows up during
                // WebView2 initialization and reaches the catch below.
                try { Directory.CreateDirectory(dataDir); } catch { }
                var wv = new Microsoft.Web.WebView2.Wpf.WebView2 { CreationProperties = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties { UserDataFolder = dataDir } };
                _wv = wv; _host.Content = wv;
                var init = wv.EnsureCoreWebView2Async();
                // Races initialization against a 20-second delay. If the delay wins, the timeout
                // message goes to the status text.
                if (await Task.WhenAny(init, Task.Delay(20000)) != init) throw new TimeoutException("WebView2");
                await init;
                // The HTML is loaded only after the core is ready.
                wv.NavigateToString(ReceiptVoucherPrint.BuildHtml(_v));
                // loaded-state hint; no link is ever created on open
                if (_shareUrl.Length > 0) _status.Text = _shareUrl;
            }
            catch (Exception ex) { _status.Text = (_ar ? "تعذّر فتح المعاينة: " : "Preview failed: ") + ex.Message; }
        }

        private async Task PrintAsync()
        {
            // Before initialization finishes, or if it failed, this button does nothing.
            if (_wv?.CoreWebView2 == null) return;
            try { await _wv.CoreWebView2.ExecuteScriptAsync("window.print();"); }
            catch (Exception ex) { _status.Text = ex.Message; }
        }

        private async Task SavePdfAsync()
        {
            if (_wv?.CoreWebView2 == null) return;
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "PDF (*.pdf)|*.pdf",
                FileName = $"ReceiptVoucher_{_v.VoucherNo}.pdf"
            };
            // Cancelling the dialog ends the action without changing the status.
            if (dlg.ShowDialog(this) != true) return;
            try
            {
                var settings = _wv.CoreWebView2.Environment.CreatePrintSettings();
                settings.Orientation = Microsoft.Web.WebView2.Core.CoreWebView2PrintOrientation.Landscape;
                settings.PageWidth = 5.83;   // A5 page size in inches
                settings.PageHeight = 8.27;
                settings.MarginTop = 0.2;
                settings.MarginBottom = 0.2;
                settings.MarginLeft = 0.2;
                settings.MarginRight = 0.2;
                settings.ShouldPrintBackgrounds = true;
                settings.ShouldPrintHeaderAndFooter = false;
                // A false result is shown as a failure message; only on success is the file opened
                // with its default program.
                var ok = await _wv.CoreWebView2.PrintToPdfAsync(dlg.FileName, settings);
                _status.Text = ok ? (_ar ? "✅ حُفظ: " : "✅ Saved: ") + dlg.FileName : (_ar ? "❌ تعذّر إنشاء PDF" : "❌ PDF failed");
                // Opening the saved PDF is best effort, and an error here leaves the saved-file
                // message in place.
                if (ok) { try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true }); } catch { } }
            }
            catch (Exception ex) { _status.Text = ex.Message; }
        }

        private async Task ShareAsync()
        {
            try
            {
                // The upload happens only when no link exists yet, whether that link came from
                // existingUrl or from an earlier share.
                if (_shareUrl.Length == 0)
                {
                    _status.Text = _ar ? "⏳ جارٍ إنشاء الرابط..." : "⏳ Creating link...";
                    var (ok, url, err) = await ReceiptVoucherPrint.UploadAsync(_v);
                    // On failure _shareUrl stays empty, so the next click tries the upload again.
                    if (!ok) { _status.Text = (_ar ? "❌ تعذّر إنشاء الرابط: " : "❌ Couldn't create the link: ") + err; return; }
                    _shareUrl = url;
                    // The callback runs only on the branch that created a new link, so it fires at
                    // most once per window even if sharing is repeated.
                    if (_onLink != null) await _onLink(url);
                }
                // Clipboard errors are ignored so that WhatsApp still opens with the link.
                try { Clipboard.SetText(_shareUrl); } catch { }
                _status.Text = (_ar ? "🔗 الرابط منسوخ: " : "🔗 Link copied: ") + _shareUrl;
                ReceiptVoucherPrint.OpenWhatsApp(_v, _shareUrl);
            }
            catch (Exception ex) { _status.Text = ex.Message; }
        }
    }
}
