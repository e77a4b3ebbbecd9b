/*
 * Shows a preview of a file that is fetched from the server through FileCacheService, choosing the
 * view by the file's lowercase extension. Images are decoded from bytes in memory. PDF, HTML and
 * text files are written to a temporary decrypted file and shown in a WebView2 control, and if
 * WebView2 fails they open in the default app. Other types show an unsupported panel with an
 * Export button. While loading, a one-second DispatcherTimer refreshes a stage text with elapsed
 * seconds. On close, the window cancels pending downloads through the shared
 * CancellationTokenSource, disposes the WebView2 and deletes the temporary file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Work_Hub;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Windows
{
    /// <summary>
    /// نافذة معاينة الملفات المشفرة بدون فك التشفير على القرص
    /// </summary>
    public partial class FilePreviewWindow : Window
    {
        /// <summary>
        /// Server-side path of the file; it is passed to every cache call and supplies the
        /// extension that picks the preview mode and the export filter.
        /// </summary>
        private readonly string _serverPath;
        private readonly string _displayName;
        private readonly FileCacheService _cache;
        /// <summary>
        /// Set only on the WebView2 route; Closing deletes it unless the file was handed to an
        /// external viewer.
        /// </summary>
        private string? _tempFile;                 // ملف مفكّك (نحذفه عند الإغلاق)
        /// <summary>
        /// Holds the WebView2 control so Closing can dispose it; it stays null for images and
        /// unsupported types.
        /// </summary>
        private IDisposable? _web;

        // ─── تشخيص طبقات المعاينة: عدّاد مراحل حي + مهلة بدء WebView2 ───
        private readonly System.Diagnostics.Stopwatch _sw = new();
        /// <summary>
        /// Last stage text, kept so the timer can redraw it each second with a fresh seconds count.
        /// </summary>
        private string _stage = "";
        private System.Windows.Threading.DispatcherTimer? _tick;
        /// <summary>
        /// Set once the temporary file is opened by the default app, which then has that path, so
        /// Closing must not delete it.
        /// </summary>
        private bool _openedExternally;
        /// <summary>
        /// The timeout messages in CreateAndNavigateWebViewAsync state "20 seconds" as literal
        /// text, so changing this value means changing them too.
        /// </summary>
        private const int WebViewStartTimeoutMs = 20000;

        private void SetStage(string stage)
        {
            _stage = stage;
            txtLoading.Text = $"{_stage}  ({_sw.Elapsed.TotalSeconds:0}s)";
        }

        /// <summary>
        /// Rounds down to whole KB below 1 MiB with a floor of 1, so 500 bytes shows "1 KB"; larger
        /// sizes get one decimal, so 3,670,016 bytes shows "3.5 MB".
        /// </summary>
        private static string Mb(long b)
        {
            if (b < 1024 * 1024) return $"{Math.Max(1, b / 1024)} KB";
            return $"{b / (1024.0 * 1024.0):0.0} MB";
        }

        // تقدّم التحميل من السيرفر إلى نص مرئي (d/t = بايت: تم التحميل / الإجمالي)
        private IProgress<(long d, long? t)> DownloadProgress()
        {
            // Progress<T> posts each report to the context it was created on, here the UI thread,
            // so SetStage can touch controls; when the total is unknown or 0, only the downloaded
            // amount is shown.
            return new Progress<(long d, long? t)>(p =>
            {
                bool ar = App.Language == 0;
                string size = p.t.HasValue && p.t.Value > 0
                    ? Mb(p.d) + " / " + Mb(p.t.Value) : Mb(p.d);
                SetStage((ar ? "جاري التحميل من السيرفر… " : "Downloading from server… ") + size);
            });
        }

        /// <summary>
        /// Loading waits for the Loaded event so the window is on screen before the async download
        /// starts; a null serverPath throws at once.
        /// </summary>
        public FilePreviewWindow(string serverPath, string? displayName = null)
        {
            InitializeComponent();
            
            _serverPath = serverPath ?? throw new ArgumentNullException(nameof(serverPath));
            _displayName = string.IsNullOrEmpty(displayName) ? Path.GetFileName(serverPath) : displayName;
            _cache = new FileCacheService(null);
            ApplyLanguage();
            
            txtFileName.Text = _displayName;
            
            // LoadAndPreviewAsync catches its own exceptions, so this async handler does not let
            // errors escape to the dispatcher.
            Loaded += async (s, e) => await LoadAndPreviewAsync();
            Closing += FilePreviewWindow_Closing;
        }

        private void ApplyLanguage()
        {
            if (App.Language == 0) // Arabic
            {
                Title = "معاينة الملف";
                FlowDirection = FlowDirection.RightToLeft;
                btnExport.Content = "📥 تصدير";
                txtLoading.Text = "جاري التحميل...";
                txtUnsupportedTitle.Text = "هذا النوع لا يدعم المعاينة المباشرة";
                txtUnsupportedHint.Text = "اضغط تصدير لفتح الملف بالبرنامج الافتراضي";
                txtFooterStatus.Text = "🔒 الملف مشفر في الجهاز";
                btnCloseBottom.Content = "إغلاق";
            }
            else // English
            {
                Title = "File Preview";
                FlowDirection = FlowDirection.LeftToRight;
                btnExport.Content = "📥 Export";
                txtLoading.Text = "Loading...";
                txtUnsupportedTitle.Text = "This file type can't be previewed inline";
                txtUnsupportedHint.Text = "Click Export to open in the default app";
                txtFooterStatus.Text = "🔒 File is encrypted on device";
                btnCloseBottom.Content = "Close";
            }
        }

        private async Task LoadAndPreviewAsync()
        {
            try
            {
                var ext = Path.GetExtension(_serverPath).ToLowerInvariant();

                bool ar = App.Language == 0;
                _sw.Start();
                _tick = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                // While the loading panel is visible, the timer redraws the current stage so the
                // seconds keep counting; once a result or error panel replaces it, the timer stops
                // itself.
                _tick.Tick += (s, e) => { if (pnlLoading.Visibility == Visibility.Visible) SetStage(_stage); else _tick?.Stop(); };
                _tick.Start();

                // The first stage depends on whether the cache already holds the file, so the user
                // sees whether a local open or a server download is in progress.
                SetStage(_cache.ExistsInCache(_serverPath)
                    ? (ar ? "فتح الملف من الجهاز…" : "Opening from this device…")
                    : (ar ? "الاتصال بالسيرفر…" : "Connecting to server…"));

                if (IsImage(ext))
                {
                    var bytes = await _cache.GetOrDownloadAsync(_serverPath, DownloadProgress(), _cts.Token);
                    ShowImage(bytes);
                }
                else if (ext == ".pdf" || ext == ".htm" || ext == ".html" || ext == ".txt")
                {
                    // نستخدم ملفاً مفكّكاً مؤقتاً للعرض في WebView2
                    _tempFile = await _cache.GetTempDecryptedPathAsync(_serverPath, DownloadProgress(), _cts.Token);
                    SetStage(ar ? "تجهيز المعاينة…" : "Preparing preview…");
                    await ShowWebViewAsync(_tempFile);
                }
                else
                {
                    // Unsupported types are not downloaded at all; only the icon and the server
                    // path are shown until the user exports.
                    pnlLoading.Visibility = Visibility.Collapsed;
                    pnlUnsupported.Visibility = Visibility.Visible;
                    txtUnsupportedIcon.Text = GetIconForExtension(ext);
                    UpdateFileInfo();
                }
            }
            catch (Exception ex)
            {
                pnlLoading.Visibility = Visibility.Collapsed;
                pnlError.Visibility = Visibility.Visible;
                txtError.Text = (App.Language == 0 ? "فشل التحميل: " : "Load failed: ") + ex.Message;
            }
        }

        /// <summary>
        /// OnLoad makes EndInit read the whole stream, so disposing the MemoryStream when the
        /// method ends is fine; Freeze makes the bitmap read-only. Decode errors show the error
        /// panel instead of an image.
        /// </summary>
        private void ShowImage(byte[] data)
        {
            try
            {
                var bmp = new BitmapImage();
                using var ms = new MemoryStream(data);
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = ms;
                bmp.EndInit();
                bmp.Freeze();
                imgPreview.Source = bmp;

                pnlLoading.Visibility = Visibility.Collapsed;
                scrollImage.Visibility = Visibility.Visible;
                UpdateFileInfo(data.Length);
            }
            catch (Exception ex)
            {
                pnlLoading.Visibility = Visibility.Collapsed;
                pnlError.Visibility = Visibility.Visible;
                txtError.Text = ex.Message;
            }
        }

        /// <summary>
        /// المعاينة عبر WebView2، مع رجوع للفتح بالبرنامج الافتراضي عند تعذّر تشغيله.
        /// </summary>
        private async Task ShowWebViewAsync(string filePath)
        {
            try
            {
                await CreateAndNavigateWebViewAsync(filePath);
                pnlLoading.Visibility = Visibility.Collapsed;
                webHost.Visibility = Visibility.Visible;
                UpdateFileInfo(new FileInfo(filePath).Length);
            }
            catch (Exception ex)
            {
                // WebView2 غير متاح (عميل بلا Runtime أو محجوب): افتح خارجياً تلقائياً بدل شاشة خطأ
                var reason = ex.GetBaseException().Message;
                // Removes the failed control from the host before falling back; errors during this
                // cleanup are ignored so the fallback still runs.
                try { webHost.Visibility = Visibility.Collapsed; webHost.Content = null; } catch { }

                try
                {
                    // UseShellExecute is required for the OS to open the file with its associated
                    // app rather than start it as a program.
                    Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
                    _openedExternally = true;
                    pnlLoading.Visibility = Visibility.Collapsed;
                    pnlUnsupported.Visibility = Visibility.Visible;
                    txtUnsupportedIcon.Text = "📄";
                    txtUnsupportedTitle.Text = App.Language == 0
                        ? "تم فتح الملف بالبرنامج الافتراضي" : "Opened in the default viewer";
                    txtUnsupportedHint.Text = (App.Language == 0
                        ? "المعاينة داخل البرنامج غير متاحة على هذا الجهاز: "
                        : "In-app preview isn't available on this PC: ") + reason;
                    txtUnsupportedHint.TextWrapping = TextWrapping.Wrap;
                    txtUnsupportedHint.MaxWidth = 520;
                    // If the external open also fails, the error panel shows both the WebView2
                    // reason and the launch error.
                    UpdateFileInfo(new FileInfo(filePath).Length);
                }
                catch (Exception ex2)
                {
                    pnlLoading.Visibility = Visibility.Collapsed;
                    pnlError.Visibility = Visibility.Visible;
                    txtError.Text = (App.Language == 0 ? "تعذر عرض الملف: " : "Cannot display the file: ")
                        + reason + " / " + ex2.GetBaseException().Message;
                }
            }
        }

        /// <summary>
        /// إنشاء WebView2 + تهيئته + التنقل إلى الملف، مع مهلة قصوى:
        /// إن تعذّر بدء المحرّك خلال <see cref="WebViewStartTimeoutMs"/> يُلقى استثناء
        /// يلتقطه المسار الخارجي بدل التعليق اللانهائي. NoInlining كي لا تُحمَّل
        /// تجميعة WebView2 وقت دخول ShowWebViewAsync.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private async Task CreateAndNavigateWebViewAsync(string filePath)
        {
            // WebView2 keeps its profile in a per-user folder under LocalApplicationData; failures
            // to create it are swallowed here.
            var userData = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                "WorkHub", "WebView2");
            try { Directory.CreateDirectory(userData); } catch { }

            var wv = new Microsoft.Web.WebView2.Wpf.WebView2
            {
                CreationProperties = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties { UserDataFolder = userData },
            };
            webHost.Content = wv;
            // Stored before initialisation so Closing can dispose the control even when start-up
            // times out or throws.
            _web = wv;
            webHost.Visibility = Visibility.Visible;

            // مهلة لبدء المحرّك
            var init = wv.EnsureCoreWebView2Async();
            // Races engine start-up against a 20-second delay; if the delay finishes first, the
            // TimeoutException reaches ShowWebViewAsync, which falls back to the default app.
            if (await Task.WhenAny(init, Task.Delay(WebViewStartTimeoutMs))
                != init)
                throw new System.TimeoutException(App.Language == 0
                    ? "محرّك المعاينة (WebView2) لم يبدأ خلال 20 ثانية"
                    : "The preview engine (WebView2) did not start within 20 seconds");
            // Awaiting the completed task again rethrows any start-up failure instead of going on
            // to navigate.
            await init;

            wv.CoreWebView2.Navigate(filePath);
        }

        /// <summary>
        /// With a positive size it shows, for example, "1.5 KB  •  PDF"; with 0 (the default, as on
        /// the unsupported path) it shows the server path instead.
        /// </summary>
        private void UpdateFileInfo(long sizeBytes = 0)
        {
            try
            {
                var ext = Path.GetExtension(_serverPath).TrimStart('.').ToUpper();
                string sizeText = sizeBytes > 0 ? FormatSize(sizeBytes) : "";
                txtFileInfo.Text = string.IsNullOrEmpty(sizeText) ? _serverPath : $"{sizeText}  •  {ext}";
            }
            catch { }
        }

        /// <summary>
        /// Binary thresholds with one decimal up to MB and two for GB, so 1536 bytes gives "1.5
        /// KB".
        /// </summary>
        private static string FormatSize(long bytes)
        {
            if (bytes < 1024) return $"{bytes} B";
            if (bytes < 1048576) return $"{bytes / 1024.0:F1} KB";
            if (bytes < 1073741824) return $"{bytes / 1048576.0:F1} MB";
            return $"{bytes / 1073741824.0:F2} GB";
        }

        private static bool IsImage(string ext) => 
            ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".gif" || ext == ".bmp" || ext == ".webp";

        private static string GetIconForExtension(string ext)
        {
            return ext switch
            {
                ".pdf" => "📕",
                ".doc" or ".docx" => "📘",
                ".xls" or ".xlsx" => "📗",
                ".ppt" or ".pptx" => "📙",
                ".zip" or ".rar" or ".7z" => "🗜️",
                ".txt" => "📄",
                _ => "📎"
            };
        }

        /// <summary>
        /// Builds a filter from the server file's extension, so ".pdf" gives "PDF files
        /// (*.pdf)|*.pdf|All files (*.*)|*.*"; then the cache writes the file to the chosen path
        /// and its boolean result picks the message shown.
        /// </summary>
        private async void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var fileName = Path.GetFileName(_serverPath);
                var ext = Path.GetExtension(fileName);
                
                var dlg = new SaveFileDialog
                {
                    FileName = fileName,
                    Filter = string.IsNullOrEmpty(ext) ? "All files (*.*)|*.*" : $"{ext.TrimStart('.').ToUpper()} files (*{ext})|*{ext}|All files (*.*)|*.*",
                    Title = App.Language == 0 ? "حفظ الملف باسم" : "Save file as"
                };

                if (dlg.ShowDialog() != true)
                    return;

                var ok = await _cache.ExportAsync(_serverPath, dlg.FileName);
                if (ok)
                {
                    msgs.Show(App.Language == 0
                        ? $"✅ تم تصدير الملف بنجاح\n{dlg.FileName}"
                        : $"✅ File exported successfully\n{dlg.FileName}");
                }
                else
                {
                    msgs.Show(App.Language == 0 ? "❌ فشل التصدير" : "❌ Export failed");
                }
            }
            catch (Exception ex)
            {
                msgs.Show((App.Language == 0 ? "خطأ: " : "Error: ") + ex.Message);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Each cleanup step has its own try so that one failure does not skip the rest; cancelling
        /// the token stops any download still passed to the cache.
        /// </summary>
        private void FilePreviewWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                try { _cts.Cancel(); } catch { }    // أوقف أي تحميل غير مكتمل
                try { _tick?.Stop(); } catch { }
                try { _web?.Dispose(); } catch { }
                if (!_openedExternally && !string.IsNullOrEmpty(_tempFile) && File.Exists(_tempFile))
                    File.Delete(_tempFile);
            }
            catch { }
        }
        /// <summary>
        /// Shared by every cache call in this window and cancelled in Closing.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource _cts = new();
    }
}
