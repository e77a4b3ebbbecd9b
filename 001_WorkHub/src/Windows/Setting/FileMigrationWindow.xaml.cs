/*
 * Runs a one-time migration of locally stored files to the server through FileMigrationService,
 * showing live progress and a final summary. The window text is set once, in Arabic or English,
 * from App.Language. Start checks edit permission on "settings", creates a cancellation source and
 * awaits MigrateAllAsync with a Progress<T> that feeds UpdateProgress. The shared _running flag
 * makes the second button act as Stop during a run and as Close afterwards.
 */
using System;
using System.Threading;
using System.Windows;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Windows.Setting
{
    /// <summary>
    /// نافذة نقل الملفات المحلية للسيرفر (مؤقت للإصدارات اللي كانت تخزن محلياً)
    /// </summary>
    public partial class FileMigrationWindow : Window
    {
        /// <summary>
        /// Created anew for each run and cancelled only through the Stop button while a run is
        /// active.
        /// </summary>
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Set for the duration of the awaited migration; blocks re-entry and decides what the
        /// cancel button does.
        /// </summary>
        private bool _running;

        public FileMigrationWindow()
        {
            InitializeComponent();
            ApplyLanguage();
        }

        /// <summary>
        /// Language 0 selects Arabic with right-to-left flow; any other value falls back to
        /// English.
        /// </summary>
        private void ApplyLanguage()
        {
            if (App.Language == 0) // عربي
            {
                Title = "نقل الملفات للسيرفر";
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "📤 نقل الملفات للسيرفر";
                txtSubtitle.Text = "رفع كل الملفات المحلية القديمة للسيرفر مرة واحدة";
                txtInfo.Text = "هذه العملية تقرأ كل الملفات المخزنة محلياً (صور موظفين، عقود، CVs...) وترفعها للسيرفر، ثم تحدث المسارات في قاعدة البيانات. الملفات المحلية لن تُحذف.";
                txtProgressLabel.Text = "التقدم";
                txtUploadedLabel.Text = "تم الرفع";
                txtSkippedLabel.Text = "متخطى";
                txtFailedLabel.Text = "فشل";
                txtFooterStatus.Text = "جاهز للبدء";
                btnStart.Content = "▶ بدء النقل";
                btnCancel.Content = "إلغاء";
                expErrors.Header = "الأخطاء (انقر للعرض)";
            }
            else // English
            {
                Title = "Migrate Files to Server";
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "📤 Migrate Files to Server";
                txtSubtitle.Text = "Upload all legacy local files to the server (one-time)";
                txtInfo.Text = "This operation reads all locally-stored files (employee photos, contracts, CVs...) and uploads them to the server, then updates DB paths. Local files won't be deleted.";
                txtProgressLabel.Text = "Progress";
                txtUploadedLabel.Text = "Uploaded";
                txtSkippedLabel.Text = "Skipped";
                txtFailedLabel.Text = "Failed";
                txtFooterStatus.Text = "Ready to start";
                btnStart.Content = "▶ Start Migration";
                btnCancel.Content = "Cancel";
                expErrors.Header = "Errors (click to expand)";
            }
        }

        private async void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            // The handler is async void, so a second click during the await would otherwise start
            // a parallel migration.
            if (_running) return;

            // Checked before any state changes, so a denied user leaves the window idle with Start
            // still enabled.
            if (!Work_Hub.Services.PermissionGate.CanEdit("settings"))
            {
                msgs.Show(App.Language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }

            _running = true;
            _cts = new CancellationTokenSource();
            btnStart.IsEnabled = false;
            btnCancel.Content = App.Language == 0 ? "⏹ إيقاف" : "⏹ Stop";
            txtFooterStatus.Text = App.Language == 0 ? "جاري النقل..." : "Migrating...";

            // Progress<T> created here on the UI thread posts each report back to it, so
            // UpdateProgress can set controls directly.
            var progress = new Progress<FileMigrationService.MigrationProgress>(UpdateProgress);
            var svc = new FileMigrationService();

            try
            {
                // If the service throws OperationCanceledException after Stop, the first catch
                // reports cancellation; any other exception puts its message in the footer.
                var result = await svc.MigrateAllAsync(progress, _cts.Token);

                txtFooterStatus.Text = App.Language == 0
                    ? $"✅ تمّ — رُفع {result.Uploaded}، تخطى {result.Skipped}، فشل {result.Failed}"
                    : $"✅ Done — Uploaded {result.Uploaded}, Skipped {result.Skipped}, Failed {result.Failed}";

                // The errors expander stays hidden unless at least one error was returned.
                if (result.Errors.Count > 0)
                {
                    expErrors.Visibility = Visibility.Visible;
                    lstErrors.ItemsSource = result.Errors;
                }

                msgs.Show(App.Language == 0
                    ? $"تم نقل {result.Uploaded} ملف بنجاح"
                    : $"Migrated {result.Uploaded} files successfully");
            }
            catch (OperationCanceledException)
            {
                txtFooterStatus.Text = App.Language == 0 ? "❌ تم الإلغاء" : "❌ Cancelled";
            }
            catch (Exception ex)
            {
                txtFooterStatus.Text = (App.Language == 0 ? "❌ خطأ: " : "❌ Error: ") + ex.Message;
            }
            finally
            {
                // Runs after success, cancellation or error alike, so the window always ends in
                // the finished state.
                _running = false;
                btnStart.IsEnabled = false; // لمرة واحدة فقط، لا يجوز تشغيلها مرتين
                // With _running now false, this button closes the window instead of cancelling.
                btnCancel.Content = App.Language == 0 ? "إغلاق" : "Close";
            }
        }

        private void UpdateProgress(FileMigrationService.MigrationProgress p)
        {
            txtProgressCount.Text = $"{p.ProcessedRows} / {p.TotalRows}";
            // Percentage for the bar, e.g. 30 of 120 rows gives 25; a zero total shows 0 instead
            // of dividing by zero.
            pbProgress.Value = p.TotalRows == 0 ? 0 : (double)p.ProcessedRows / p.TotalRows * 100;
            // Shows a dash when the service reports no current item.
            txtCurrent.Text = string.IsNullOrEmpty(p.CurrentItem) ? "—" : p.CurrentItem;
            txtUploaded.Text = p.Uploaded.ToString();
            txtSkipped.Text = p.Skipped.ToString();
            txtFailed.Text = p.Failed.ToString();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // While a run is active the button only requests cancellation and keeps the window
            // open; the run's finally block then switches it to Close.
            if (_running)
            {
                _cts?.Cancel();
                return;
            }
            Close();
        }
    }
}
