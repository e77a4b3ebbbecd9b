/*
 * A WPF page that restores a SQL Server database from a user-chosen .bak or .zip file, with
 * right-to-left Arabic or English text and dark or light colors. The browse handler fills the file
 * path and size and date details. The restore handler then runs a fixed sequence: prepare a
 * server-readable copy, optionally verify it, optionally back up the current database, optionally
 * force single-user mode, restore with replace, and return to multi-user mode. The `_isRestoring`
 * flag links the restore handler and `ClosePage`: it blocks a second restore and keeps the page
 * open until the sequence finishes. Status colors read brushes that `ApplyTheme` stores in the
 * control's resources.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Interfaces;
using Microsoft.Win32;
using Work_Hub.Tools;

namespace Work_Hub.Windows
{
    public partial class RestoreDataWindow : UserControl, IThemeable
    {
        /// <summary>
        /// Language code copied from `App.Language`; 1 selects English strings, any other value
        /// selects Arabic.
        /// </summary>
        private int _language;
        /// <summary>
        /// Tracks the theme last applied, so it always matches the brushes currently in
        /// `Resources`.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// True from confirmation until the `finally` block of the restore, so it guards against
        /// re-entry and against closing mid-restore.
        /// </summary>
        private bool _isRestoring;

        /// <summary>
        /// The order matters: `InitializeComponent` must create the named controls before the
        /// language, theme and database steps write to them.
        /// </summary>
        public RestoreDataWindow()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadTargetDatabases();
        }

        /// <summary>
        /// Replaces the same set of resource keys in both branches, so elements bound to these keys
        /// restyle without reloading. `ShowStatus` casts several of these entries to
        /// `SolidColorBrush`, so it depends on this method having run first.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            // Each branch assigns the full key set, so switching theme never leaves a brush from
            // the other palette behind.
            if (isDarkMode)
            {
                this.Resources["WindowBackgroundBrush"] = Brush("#0F172A");
                this.Resources["CardBackgroundBrush"] = Brush("#1E293B");
                this.Resources["FooterBackgroundBrush"] = Brush("#162032");
                this.Resources["CardBorderBrush"] = Brush("#334155");
                this.Resources["BorderMainBrush"] = Brush("#334155");
                this.Resources["TitleForegroundBrush"] = Brush("#E2E8F0");
                this.Resources["TextForegroundBrush"] = Brush("#94A3B8");
                this.Resources["MutedForegroundBrush"] = Brush("#64748B");
                this.Resources["AccentBrush"] = Brush("#60A5FA");

                this.Resources["IconBg1"] = Brush("#1E3A5F");
                this.Resources["IconBg2"] = Brush("#422006");
                this.Resources["IconBg3"] = Brush("#14532D");
                this.Resources["IconBg4"] = Brush("#312E81");

                this.Resources["InputBackgroundBrush"] = Brush("#0F172A");
                this.Resources["InputBorderBrush"] = Brush("#475569");
                this.Resources["InputForegroundBrush"] = Brush("#E2E8F0");

                this.Resources["SuccessBg"] = Brush("#14532D");
                this.Resources["SuccessBorder"] = Brush("#166534");
                this.Resources["SuccessFg"] = Brush("#86EFAC");
                this.Resources["WarningBg"] = Brush("#422006");
                this.Resources["WarningBorder"] = Brush("#92400E");
                this.Resources["WarningFg"] = Brush("#FDE68A");
                this.Resources["DangerBg"] = Brush("#450A0A");
                this.Resources["DangerBorder"] = Brush("#991B1B");
                this.Resources["DangerFg"] = Brush("#FCA5A5");

                this.Resources["ProgressBg"] = Brush("#334155");
                this.Resources["ProgressFg"] = Brush("#60A5FA");

                // The header gradient is set directly on the element rather than through a
                // resource; angle 0 runs it horizontally from the first color to the second.
                headerBorder.Background = new System.Windows.Media.LinearGradientBrush(Color("#1E40AF"), Color("#1E3A8A"), 0);
            }
            else
            {
                this.Resources["WindowBackgroundBrush"] = Brush("#F8FAFC");
                this.Resources["CardBackgroundBrush"] = Brush("#FFFFFF");
                this.Resources["FooterBackgroundBrush"] = Brush("#F1F5F9");
                this.Resources["CardBorderBrush"] = Brush("#E2E8F0");
                this.Resources["BorderMainBrush"] = Brush("#CBD5E1");
                this.Resources["TitleForegroundBrush"] = Brush("#1E293B");
                this.Resources["TextForegroundBrush"] = Brush("#475569");
                this.Resources["MutedForegroundBrush"] = Brush("#94A3B8");
                this.Resources["AccentBrush"] = Brush("#3B82F6");

                this.Resources["IconBg1"] = Brush("#DBEAFE");
                this.Resources["IconBg2"] = Brush("#FEF3C7");
                this.Resources["IconBg3"] = Brush("#D1FAE5");
                this.Resources["IconBg4"] = Brush("#E0E7FF");

                this.Resources["InputBackgroundBrush"] = Brush("#FFFFFF");
                this.Resources["InputBorderBrush"] = Brush("#CBD5E1");
                this.Resources["InputForegroundBrush"] = Brush("#1E293B");

                this.Resources["SuccessBg"] = Brush("#F0FDF4");
                this.Resources["SuccessBorder"] = Brush("#86EFAC");
                this.Resources["SuccessFg"] = Brush("#166534");
                this.Resources["WarningBg"] = Brush("#FFFBEB");
                this.Resources["WarningBorder"] = Brush("#FDE68A");
                this.Resources["WarningFg"] = Brush("#92400E");
                this.Resources["DangerBg"] = Brush("#FEF2F2");
                this.Resources["DangerBorder"] = Brush("#FCA5A5");
                this.Resources["DangerFg"] = Brush("#991B1B");

                this.Resources["ProgressBg"] = Brush("#E2E8F0");
                this.Resources["ProgressFg"] = Brush("#3B82F6");

                headerBorder.Background = new System.Windows.Media.LinearGradientBrush(Color("#3B82F6"), Color("#1D4ED8"), 0);
            }
        }

        // ===== Language =====
        private void ApplyLanguage()
        {
            // Only code 0 flips the layout to right-to-left. The English branch is taken only for
            // code 1, so the check below tests for English rather than Arabic.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (_language == 1)
            {
                txtHeaderTitle.Text = "Restore Data";
                txtHeaderSubtitle.Text = "Restore database from a backup file";
                txtWarning.Text = "Warning: Restoring will replace the current database entirely. Make sure to backup before proceeding!";
                txtCard1Title.Text = "Backup File";
                lblFilePath.Text = "Select backup file (.bak or .zip):";
                lblFileSize.Text = "File Size:";
                lblFileDate.Text = "File Date:";
                lblFileValid.Text = "File Status:";
                txtCard2Title.Text = "Target Database";
                lblTargetDb.Text = "Restore to:";
                lblTargetServer.Text = "Server:";
                txtCard3Title.Text = "Restore Options";
                txtChkVerify.Text = "✅ Verify backup file before restoring";
                txtChkBackupFirst.Text = "💾 Backup current database first";
                txtChkCloseConn.Text = "🔌 Close all active connections before restoring";
                txtCard4Title.Text = "Restore Status";
                txtProgress.Text = "Ready to restore";
                btnRestore.Content = "🔄 Start Restore";
                btnOK.Content = "✓ Close";
            }
            else
            {
                txtHeaderTitle.Text = "استعادة البيانات";
                txtHeaderSubtitle.Text = "استعادة قاعدة البيانات من نسخة احتياطية";
                txtWarning.Text = "تنبيه: استعادة البيانات ستستبدل قاعدة البيانات الحالية بالكامل. تأكد من أخذ نسخة احتياطية قبل المتابعة!";
                btnRestore.Content = "🔄 بدء الاستعادة";
                txtCard1Title.Text = "ملف النسخة الاحتياطية";
                lblFilePath.Text = "اختر ملف النسخة (.bak أو .zip):";
                lblFileSize.Text = "حجم الملف:";
                lblFileDate.Text = "تاريخ الملف:";
                lblFileValid.Text = "سلامة الملف:";
                txtCard2Title.Text = "قاعدة البيانات الهدف";
                lblTargetDb.Text = "استعادة إلى:";
                lblTargetServer.Text = "السيرفر:";
                txtCard3Title.Text = "خيارات الاستعادة";
                txtChkVerify.Text = "✅ التحقق من سلامة النسخة قبل الاستعادة";
                txtChkBackupFirst.Text = "💾 أخذ نسخة احتياطية من القاعدة الحالية أولاً";
                txtChkCloseConn.Text = "🔌 قطع جميع الاتصالات النشطة قبل الاستعادة";
                txtCard4Title.Text = "حالة الاستعادة";
                txtProgress.Text = "جاهز للاستعادة";
                btnOK.Content = "✓ إغلاق";
            }
        }

        /// <summary>
        /// Offers exactly one target: the configured database name, or a fixed default when that is
        /// empty. Index 0 is selected so the restore handler always finds a selected item. Any
        /// exception is swallowed, which leaves the combo box as far as it was filled.
        /// </summary>
        private void LoadTargetDatabases()
        {
            try
            {
                cmbTargetDb.Items.Clear();
                if (!string.IsNullOrEmpty(App.DatabaseName))
                {
                    cmbTargetDb.Items.Add(App.DatabaseName);
                    cmbTargetDb.SelectedIndex = 0;
                }
                else
                {
                    cmbTargetDb.Items.Add("Work_Hub_HR");
                    cmbTargetDb.SelectedIndex = 0;
                }
                // An empty or null server name shows "localhost"; this text is for display only,
                // because the restore connects with `App.ConnectionString`.
                txtTargetServer.Text = !string.IsNullOrEmpty(App.ServerName) ? App.ServerName : "localhost";
            }
            catch { }
        }

        // ===== Backup Folder =====
        internal static string GetWorkHubBackupFolder()
        {
            // The first choice is a Backup subfolder under an install path read from the registry,
            // used only when that directory really exists. `CreateDirectory` does nothing when the
            // folder is already there.
            try
            {
                // `Registry.GetValue` returns null when the key or value is absent, and the `as
                // string` cast also yields null for a non-string value, so both cases fall through
                // to the next option.
                string installPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\JalneTor\WorkHub", "InstallPath", null) as string;
                if (!string.IsNullOrEmpty(installPath) && System.IO.Directory.Exists(installPath))
                {
                    string backupFolder = System.IO.Path.Combine(installPath, "Backup");
                    System.IO.Directory.CreateDirectory(backupFolder);
                    return backupFolder;
                }
            }
            catch { }

            try
            {
                string baseDir = AppContext.BaseDirectory;
                // The second choice is the parent of the executable's directory. For example,
                // "D:\App\bin\" trims to "D:\App\bin", its parent is "D:\App", and the result is
                // "D:\App\Backup". If there is no parent, the base directory itself is used.
                string backupFolder = System.IO.Path.Combine(System.IO.Directory.GetParent(baseDir.TrimEnd('\\'))?.FullName ?? baseDir, "Backup");
                System.IO.Directory.CreateDirectory(backupFolder);
                return backupFolder;
            }
            catch
            {
                // The last resort is a fixed folder. Its creation error is ignored and the path is
                // still returned, so callers must check that the folder exists, as the browse
                // handler does.
                string fallbackFolder = @"C:\WorkHub_Backups";
                try { System.IO.Directory.CreateDirectory(fallbackFolder); } catch { }
                return fallbackFolder;
            }
        }

        // ===== Browse Backup File =====
        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The dialog's title and filter labels follow the language, but the patterns stay the
            // same. The first filter combines .bak and .zip, and that is the default selection.
            var openDlg = new OpenFileDialog
            {
                Title = _language == 1 ? "Select backup file" : "اختر ملف النسخة الاحتياطية",
                Filter = _language == 1
                    ? "Backup Files (*.bak;*.zip)|*.bak;*.zip|Backup (*.bak)|*.bak|Compressed (*.zip)|*.zip|All Files (*.*)|*.*"
                    : "ملفات النسخ (*.bak;*.zip)|*.bak;*.zip|نسخة (*.bak)|*.bak|مضغوط (*.zip)|*.zip|جميع الملفات (*.*)|*.*",
                DefaultExt = ".bak"
            };

            // The dialog opens in the backup folder only when that folder exists, so the fixed
            // fallback path is never forced on the dialog.
            string workHubBackupFolder = GetWorkHubBackupFolder();
            if (System.IO.Directory.Exists(workHubBackupFolder))
                openDlg.InitialDirectory = workHubBackupFolder;

            // `ShowDialog` returns a nullable bool, so the comparison with `true` treats both
            // cancel (false) and null as no selection.
            if (openDlg.ShowDialog() == true)
            {
                txtFilePath.Text = openDlg.FileName;
                LoadFileInfo(openDlg.FileName);
            }
        }

        /// <summary>
        /// Shows size and last-write time and resets the validity text to pending. Any failure
        /// reading the file hides the whole details grid rather than showing stale values.
        /// </summary>
        private void LoadFileInfo(string filePath)
        {
            try
            {
                var fi = new FileInfo(filePath);
                // The threshold is 1 MiB. For example, 5,242,880 bytes shows "5.00 MB", while
                // 1,048,576 bytes exactly is not greater than the threshold and shows "1024.00
                // KB".
                if (fi.Length > 1048576)
                    txtFileSize.Text = $"{fi.Length / 1024.0 / 1024.0:F2} MB";
                else
                    txtFileSize.Text = $"{fi.Length / 1024.0:F2} KB";

                txtFileDate.Text = fi.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
                txtFileValid.Text = _language == 1 ? "Pending verification..." : "بانتظار التحقق...";
                fileInfoGrid.Visibility = Visibility.Visible;
            }
            catch
            {
                // This covers a file deleted or made unreadable between selection and this call.
                fileInfoGrid.Visibility = Visibility.Collapsed;
            }
        }

        // ===== Restore =====
        private async void BtnRestore_Click(object sender, RoutedEventArgs e)
        {
            // Because `async void` handlers can be clicked again while awaiting, this flag is the
            // only barrier against two restores running at once.
            if (_isRestoring) return;

            // The file is checked again at click time because the text box may have been edited or
            // the file removed since browsing.
            if (string.IsNullOrWhiteSpace(txtFilePath.Text) || !System.IO.File.Exists(txtFilePath.Text))
            {
                ShowStatus(_language == 1 ? "Please select a valid backup file" : "يرجى اختيار ملف نسخة احتياطية صالح", "danger");
                return;
            }

            var confirm = MessageBox.Show(
                _language == 1 ? "Are you sure you want to restore the database?\nThis will replace ALL current data!" :
                "هل أنت متأكد من استعادة قاعدة البيانات؟\nسيتم استبدال جميع البيانات الحالية!",
                _language == 1 ? "Confirm Restore" : "تأكيد الاستعادة",
                MessageBoxButton.YesNo, MessageBoxImage.Warning);

            // Any answer other than Yes, including closing the dialog, aborts before any state
            // changes, so the `finally` block never runs for a cancelled request.
            if (confirm != MessageBoxResult.Yes) return;

            // The flag and the button are reset only in `finally`, so every exit after this point
            // re-enables the page.
            _isRestoring = true;
            btnRestore.IsEnabled = false;

            // All control values are read here on the UI thread, because the `Task.Run` lambdas
            // below run on worker threads and cannot touch WPF controls. This also fixes the
            // options for the whole run.
            string dbName = cmbTargetDb.SelectedItem?.ToString() ?? "Work_Hub_HR";
            string userBackupPath = txtFilePath.Text;
            bool doVerify = chkVerify.IsChecked == true;
            bool doBackupFirst = chkBackupFirst.IsChecked == true;
            bool doCloseConnections = chkCloseConnections.IsChecked == true;

            string connStr = App.ConnectionString;
            // Restore and single-user commands go through a connection to `master`, because SQL
            // Server cannot restore or take exclusive hold of a database that the issuing session
            // is using. Verify and pre-backup use the original connection.
            string masterConnStr = BuildMasterConnString(connStr);

            // Set only when this method creates a temporary .bak. The `finally` block deletes only
            // that file and never the user's own backup.
            string copiedTempBak = "";

            try
            {
                // ════════════════════════════════════════════════════════
                // الخطوة 0: تحضير الملف القابل للقراءة من قبل SQL Server
                // ════════════════════════════════════════════════════════
                await AnimateProgress(5, _language == 1 ? "Preparing backup file..." : "جاري تجهيز الملف...");

                // By default the server reads the user's file directly. This is the case for a
                // .bak already inside the backup folder.
                string sqlReadablePath = userBackupPath;
                string workHubBackupFolder = GetWorkHubBackupFolder();

                // A ZIP is extracted into the backup folder, and the copy branch below handles a
                // .bak located elsewhere. Both give the server a path inside the backup folder.
                if (userBackupPath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    await AnimateProgress(8, _language == 1 ? "Extracting backup from ZIP..." : "جاري استخراج الملف من ZIP...");
                    // The name carries a timestamp to the second, and `overwrite: true` handles a
                    // repeat within the same second.
                    string tempBakName = $"_restore_temp_{DateTime.Now:yyyyMMdd_HHmmss}.bak";
                    sqlReadablePath = System.IO.Path.Combine(workHubBackupFolder, tempBakName);

                    await Task.Run(() =>
                    {
                        using (var zip = ZipFile.OpenRead(userBackupPath))
                        {
                            // Only the first entry ending in .bak is used, so other .bak entries
                            // in the archive are ignored. An archive with none fails with a
                            // message in the user's language, which the `catch` block shows.
                            var entry = zip.Entries.FirstOrDefault(x => x.FullName.EndsWith(".bak", StringComparison.OrdinalIgnoreCase));
                            if (entry == null)
                                throw new InvalidDataException(_language == 1 ? "No .bak file found inside the ZIP." : "لم يتم العثور على ملف .bak داخل الـ ZIP.");
                            entry.ExtractToFile(sqlReadablePath, overwrite: true);
                        }
                    });
                    // This is recorded only after extraction succeeds. If extraction fails, a
                    // partially written file stays in the folder, because the `finally` block sees
                    // an empty value.
                    copiedTempBak = sqlReadablePath;
                }
                else if (!IsInsideFolder(userBackupPath, workHubBackupFolder))
                {
                    // A .bak outside the backup folder is copied in under the same temporary
                    // naming scheme as an extracted ZIP entry.
                    string tempBakName = $"_restore_temp_{DateTime.Now:yyyyMMdd_HHmmss}.bak";
                    sqlReadablePath = System.IO.Path.Combine(workHubBackupFolder, tempBakName);

                    await Task.Run(() =>
                    {
                        System.IO.File.Copy(userBackupPath, sqlReadablePath, overwrite: true);
                    });
                    // The copy is marked for deletion in `finally`, whether the restore succeeds
                    // or fails.
                    copiedTempBak = sqlReadablePath;
                }

                // ════════════════════════════════════════════════════════
                // الخطوة 1: التحقق من الملف
                // ════════════════════════════════════════════════════════
                if (doVerify)
                {
                    await AnimateProgress(15, _language == 1 ? "Verifying backup file..." : "جاري التحقق من الملف...");
                    await Task.Run(() =>
                    {
                        using (var conn = new SqlConnection(connStr))
                        {
                            conn.Open();
                            // `RESTORE VERIFYONLY` checks that the backup set is readable without
                            // restoring it. A bad file throws here, before the current database is
                            // touched. The path is embedded as an N'' literal, with quotes doubled
                            // by `EscapeSql`.
                            using (var cmd = new SqlCommand($"RESTORE VERIFYONLY FROM DISK = N'{EscapeSql(sqlReadablePath)}'", conn))
                            {
                                cmd.CommandTimeout = 300;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    });
                    // This runs after the await, back on the UI thread, so updating the control is
                    // allowed here. It is reached only when verification did not throw.
                    txtFileValid.Text = _language == 1 ? "✅ Valid" : "✅ سليم";
                    txtFileValid.Foreground = Brush("#16A34A");
                }

                // ════════════════════════════════════════════════════════
                // الخطوة 2: نسخ احتياطي للحالية
                // ════════════════════════════════════════════════════════
                if (doBackupFirst)
                {
                    await AnimateProgress(30, _language == 1 ? "Backing up current database..." : "جاري نسخ القاعدة الحالية...");

                    // The safety backup is named after the target database with a timestamp, for
                    // example "Work_Hub_HR_BeforeRestore_20240101_120000.bak". This file is not
                    // removed afterward.
                    string safeFile = System.IO.Path.Combine(workHubBackupFolder, $"{dbName}_BeforeRestore_{DateTime.Now:yyyyMMdd_HHmmss}.bak");

                    await Task.Run(() =>
                    {
                        using (var conn = new SqlConnection(connStr))
                        {
                            conn.Open();
                            // `WITH FORMAT, INIT` overwrites any existing media at that path
                            // instead of appending. If this backup fails, the exception stops the
                            // sequence before the restore.
                            using (var cmd = new SqlCommand($"BACKUP DATABASE {QuoteName(dbName)} TO DISK = N'{EscapeSql(safeFile)}' WITH FORMAT, INIT", conn))
                            {
                                cmd.CommandTimeout = 600;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    });
                }

                // ════════════════════════════════════════════════════════
                // الخطوة 3: قطع الاتصالات
                // ════════════════════════════════════════════════════════
                if (doCloseConnections)
                {
                    await AnimateProgress(50, _language == 1 ? "Closing active connections..." : "جاري قطع الاتصالات...");

                    await Task.Run(() =>
                    {
                        using (var conn = new SqlConnection(masterConnStr))
                        {
                            conn.Open();
                            // `ROLLBACK IMMEDIATE` rolls back other sessions' open transactions
                            // and disconnects them, so the restore below can get exclusive access.
                            using (var cmd = new SqlCommand(
                                $"ALTER DATABASE {QuoteName(dbName)} SET SINGLE_USER WITH ROLLBACK IMMEDIATE", conn))
                            {
                                cmd.CommandTimeout = 60;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    });
                }

                // ════════════════════════════════════════════════════════
                // الخطوة 4: الاستعادة
                // ════════════════════════════════════════════════════════
                await AnimateProgress(65, _language == 1 ? "Restoring database..." : "جاري استعادة قاعدة البيانات...");

                await Task.Run(() =>
                {
                    // When single-user mode was skipped, this restore can fail if other sessions
                    // still use the database.
                    using (var conn = new SqlConnection(masterConnStr))
                    {
                        conn.Open();
                        // `WITH REPLACE` lets the restore overwrite the existing database even
                        // when the backup came from a different database name. The 600-second
                        // timeout matches the pre-backup step.
                        using (var cmd = new SqlCommand($"RESTORE DATABASE {QuoteName(dbName)} FROM DISK = N'{EscapeSql(sqlReadablePath)}' WITH REPLACE", conn))
                        {
                            cmd.CommandTimeout = 600;
                            cmd.ExecuteNonQuery();
                        }
                    }
                });

                // ════════════════════════════════════════════════════════
                // الخطوة 5: تنشيط المستخدمين
                // ════════════════════════════════════════════════════════
                await AnimateProgress(90, _language == 1 ? "Finalizing..." : "جاري الإنهاء...");

                // This returns the database to multi-user mode even when single-user mode was
                // never set, which leaves the database unchanged in that case.
                await Task.Run(() =>
                {
                    using (var conn = new SqlConnection(masterConnStr))
                    {
                        conn.Open();
                        using (var cmd = new SqlCommand(
                            $"ALTER DATABASE {QuoteName(dbName)} SET MULTI_USER", conn))
                        {
                            cmd.CommandTimeout = 60;
                            cmd.ExecuteNonQuery();
                        }
                    }
                });

                await AnimateProgress(100, _language == 1 ? "Restore completed successfully! ✅" : "تمت الاستعادة بنجاح! ✅");

                ShowStatus(_language == 1 ?
                    "✅ Database restored successfully!\nPlease restart the application." :
                    "✅ تمت استعادة قاعدة البيانات بنجاح!\nيرجى إعادة تشغيل البرنامج.", "success");
            }
            catch (Exception ex)
            {
                // This cleanup runs synchronously on the UI thread with a 30-second timeout. Its
                // own errors are swallowed, so the original exception's message is the one shown.
                try
                {
                    // نضمن إن الـ DB يرجع MULTI_USER حتى في حالة الفشل
                    using (var cleanConn = new SqlConnection(masterConnStr))
                    {
                        cleanConn.Open();
                        using (var cleanCmd = new SqlCommand(
                            $"ALTER DATABASE {QuoteName(dbName)} SET MULTI_USER", cleanConn))
                        {
                            cleanCmd.CommandTimeout = 30;
                            cleanCmd.ExecuteNonQuery();
                        }
                    }
                }
                catch { }

                // The bar resets to 0%, and the database error text is shown unchanged after a
                // localized prefix.
                await AnimateProgress(0, _language == 1 ? "Restore failed ❌" : "فشلت الاستعادة ❌");
                ShowStatus((_language == 1 ? "❌ Error:\n" : "❌ خطأ:\n") + ex.Message, "danger");
            }
            finally
            {
                // Deletion errors are ignored. For example, a file still locked by the server
                // stays in the backup folder.
                if (!string.IsNullOrEmpty(copiedTempBak))
                {
                    try { System.IO.File.Delete(copiedTempBak); } catch { }
                }

                // This runs on the UI thread after the awaits, so re-enabling the button here is
                // safe for the control's thread affinity.
                _isRestoring = false;
                btnRestore.IsEnabled = true;
            }
        }

        // ===== Helpers =====
        private static string BuildMasterConnString(string original)
        {
            try
            {
                // Only Initial Catalog is changed; server, credentials and other settings carry
                // over unchanged.
                var builder = new SqlConnectionStringBuilder(original);
                builder.InitialCatalog = "master";
                return builder.ConnectionString;
            }
            catch
            {
                // If the connection string cannot be parsed, the original is returned, so the
                // master-bound commands then run against whatever catalog the original names.
                return original;
            }
        }

        /// <summary>
        /// Doubles single quotes so that a path can sit inside an N'...' literal. For example,
        /// "C:\O'Neil\a.bak" becomes "C:\O''Neil\a.bak", and null becomes an empty string.
        /// </summary>
        internal static string EscapeSql(string s)
        {
            return s?.Replace("'", "''") ?? "";
        }

        /// <summary>
        /// Wraps a name in brackets and doubles closing brackets. For example, "a]b" becomes
        /// "[a]]b]", and null yields "[]".
        /// </summary>
        internal static string QuoteName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        private static bool IsInsideFolder(string filePath, string folderPath)
        {
            try
            {
                string fileFull = System.IO.Path.GetFullPath(filePath);
                // The trailing backslash stops a sibling folder with a longer name from matching.
                // For example, "C:\Backup2\x.bak" does not start with "C:\Backup\". Both paths are
                // normalized first, and the comparison ignores case.
                string folderFull = System.IO.Path.GetFullPath(folderPath).TrimEnd('\\') + "\\";
                return fileFull.StartsWith(folderFull, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the bar width and label, then pauses 200 ms so each step is visible. The pause is
        /// added to every step's duration.
        /// </summary>
        private async Task AnimateProgress(double targetPercent, string message)
        {
            await Dispatcher.InvokeAsync(() =>
            {
                // 36 pixels are reserved for the card's padding. For example, a 536-pixel card at
                // 65% gives 500 × 0.65 = 325 pixels. Before layout, when the width is 36 or less,
                // a nominal 500 is used.
                double barTotalWidth = cardStatus.ActualWidth > 36 ? cardStatus.ActualWidth - 36 : 500;
                progressBar.Width = barTotalWidth * (targetPercent / 100.0);
                txtProgress.Text = $"{targetPercent:0}% - {message}";
            });
            // The delay runs after the dispatcher work, so the UI has a chance to render the new
            // width before the next step starts.
            await Task.Delay(200);
        }

        /// <summary>
        /// Shows the message in the status border using brushes from the current theme's resources.
        /// The type string selects the palette.
        /// </summary>
        private void ShowStatus(string message, string type)
        {
            statusBorder.Visibility = Visibility.Visible;
            txtStatus.Text = message;

            // Only the exact strings "success" and "danger" are recognized; the match is
            // case-sensitive.
            switch (type)
            {
                case "success":
                    statusBorder.Background = (SolidColorBrush)this.Resources["SuccessBg"];
                    statusBorder.BorderBrush = (SolidColorBrush)this.Resources["SuccessBorder"];
                    txtStatus.Foreground = (SolidColorBrush)this.Resources["SuccessFg"];
                    break;
                case "danger":
                    statusBorder.Background = (SolidColorBrush)this.Resources["DangerBg"];
                    statusBorder.BorderBrush = (SolidColorBrush)this.Resources["DangerBorder"];
                    txtStatus.Foreground = (SolidColorBrush)this.Resources["DangerFg"];
                    break;
                // Any other type string, including null, uses the warning palette.
                default:
                    statusBorder.Background = (SolidColorBrush)this.Resources["WarningBg"];
                    statusBorder.BorderBrush = (SolidColorBrush)this.Resources["WarningBorder"];
                    txtStatus.Foreground = (SolidColorBrush)this.Resources["WarningFg"];
                    break;
            }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e) => ScreenHelp.Show(this);
        private void BtnClose_Click(object sender, RoutedEventArgs e) => ClosePage();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => ClosePage();

        /// <summary>
        /// While a restore is running, closing is refused with a message, so the `finally` block
        /// always runs against a page that is still live.
        /// </summary>
        private void ClosePage()
        {
            if (_isRestoring)
            {
                msgs.Show(_language == 1 ? "Restore is in progress. Please wait." :
                    "الاستعادة جارية. يرجى الانتظار.");
                return;
            }

            // When hosted in a window of type `desktop`, the page asks that window to close it.
            // Otherwise, it detaches itself from a parent `ContentControl` if there is one. If
            // neither applies, nothing happens.
            var hostWindow = Window.GetWindow(this) as desktop;
            if (hostWindow != null)
                hostWindow.CloseCurrentPage();
            else
            {
                // Setting `Content` to null removes this control from the visual tree of that
                // host.
                var cc = this.Parent as ContentControl;
                if (cc != null)
                    cc.Content = null;
            }
        }

        /// <summary>
        /// `ConvertFromString` throws on a malformed color string, so every literal passed here
        /// must be a valid color.
        /// </summary>
        private static SolidColorBrush Brush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private static Color Color(string hex)
            => (Color)ColorConverter.ConvertFromString(hex);
    }
}
