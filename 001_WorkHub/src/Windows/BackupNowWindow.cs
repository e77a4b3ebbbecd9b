using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Services;

namespace Work_Hub.Windows
{
    /// <summary>
    /// نسخ احتياطى فورى لقاعدة البيانات (BACKUP DATABASE) إلى مجلد النسخ، مع التحقق والضغط ZIP اختيارياً.
    /// الملف الناتج تقرؤه شاشة «استعادة البيانات» (.bak أو .zip).
    /// </summary>
    public class BackupNowWindow : ToolPageBase
    {
        private readonly TextBox _txtFolder = new TextBox { Height = 30, VerticalContentAlignment = VerticalAlignment.Center, FlowDirection = FlowDirection.LeftToRight };
        private readonly CheckBox _chkVerify = new CheckBox { IsChecked = true, Margin = new Thickness(0, 6, 0, 0) };
        private readonly CheckBox _chkZip = new CheckBox { IsChecked = true, Margin = new Thickness(0, 6, 0, 0) };
        private readonly ProgressBar _progress = new ProgressBar { Height = 8, Margin = new Thickness(0, 10, 0, 0), IsIndeterminate = false };
        private readonly DataGrid _dg = MakeGrid(200);
        private readonly Button _btnBackup;
        private bool _running;

        public BackupNowWindow()
            : base("💾", "#2563EB", "نسخ احتياطي", "Backup Now", "حفظ نسخة كاملة من قاعدة البيانات الآن", "Save a full copy of the database now")
        {
            // Without access the constructor stops here, leaving the body empty.
            if (!PermissionGate.RequireAccess(this, "settings", "BackupNowForm")) return;

            Body.Children.Add(Label((Ar ? "قاعدة البيانات: " : "Database: ") + App.DatabaseName + "   ·   " + (Ar ? "الخادم: " : "Server: ") + App.ServerName));
            Body.Children.Add(Label(Ar ? "مجلد النسخ (على جهاز خادم SQL Server)" : "Backup folder (on the SQL Server machine)"));
            var folderRow = new DockPanel();
            var browse = Btn(Ar ? "📂 اختيار" : "📂 Browse", "#64748B", (s, e) => Browse());
            DockPanel.SetDock(browse, Dock.Right); folderRow.Children.Add(browse);
            folderRow.Children.Add(_txtFolder);
            Body.Children.Add(folderRow);
            // Uses the same default folder as the restore screen, so new backups appear there.
            _txtFolder.Text = RestoreDataWindow.GetWorkHubBackupFolder();

            _chkVerify.Content = Ar ? "✅ التحقق من سلامة النسخة بعد الحفظ" : "✅ Verify the backup after saving";
            _chkZip.Content = Ar ? "🗜 ضغط النسخة في ملف ZIP" : "🗜 Compress the backup into a ZIP file";
            Body.Children.Add(_chkVerify);
            Body.Children.Add(_chkZip);

            var row = new WrapPanel { Margin = new Thickness(0, 10, 0, 0) };
            _btnBackup = Btn(Ar ? "💾 نسخ احتياطي الآن" : "💾 Back up now", "#16A34A", async (s, e) => await RunBackup());
            row.Children.Add(_btnBackup);
            row.Children.Add(Btn(Ar ? "📁 فتح المجلد" : "📁 Open folder", "#475569", (s, e) => OpenFolder()));
            Body.Children.Add(row);
            Body.Children.Add(_progress);

            Body.Children.Add(Section(Ar ? "النسخ الموجودة في المجلد" : "Backups in the folder"));
            Body.Children.Add(_dg);
            Msg(Ar ? "جاهز" : "Ready", true);
            ListBackups();
        }

        private void Browse()
        {
            var dlg = new Microsoft.Win32.OpenFolderDialog { InitialDirectory = Directory.Exists(_txtFolder.Text) ? _txtFolder.Text : "" };
            if (dlg.ShowDialog(Window.GetWindow(this)) == true) { _txtFolder.Text = dlg.FolderName; ListBackups(); }
        }

        private void OpenFolder()
        {
            try { if (Directory.Exists(_txtFolder.Text)) System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = _txtFolder.Text, UseShellExecute = true }); }
            catch (Exception ex) { Msg(ex.Message, false); }
        }

        private async Task RunBackup()
        {
            // Prevents a second backup from starting while one is running. The button is also
            // disabled below.
            if (_running) return;
            string folder = (_txtFolder.Text ?? "").Trim();
            if (folder.Length == 0) { Msg(Ar ? "اختر مجلد النسخ" : "Choose the backup folder", false); return; }
            string db = string.IsNullOrWhiteSpace(App.DatabaseName) ? "Work_Hub" : App.DatabaseName;
            // The file name is the database name plus a local timestamp, e.g.
            // Work_Hub_yyyyMMdd_HHmmss.bak.
            string bak = Path.Combine(folder, $"{db}_{DateTime.Now:yyyyMMdd_HHmmss}.bak");
            bool verify = _chkVerify.IsChecked == true, zip = _chkZip.IsChecked == true;
            // All control values are read here on the UI thread, because the background task
            // cannot touch WPF controls.
            string connStr = App.ConnectionString;

            _running = true; _btnBackup.IsEnabled = false; _progress.IsIndeterminate = true;
            Msg(Ar ? "⏳ جاري النسخ الاحتياطي..." : "⏳ Backing up...", true);
            try
            {
                string result = await Task.Run(() =>
                {
                    // The folder is created from this machine, and a failure is ignored. The .bak
                    // itself is written by SQL Server on its own machine, so the folder must exist
                    // there.
                    try { Directory.CreateDirectory(folder); } catch { }
                    using (var conn = new SqlConnection(connStr))
                    {
                        conn.Open();
                        // FORMAT and INIT overwrite any media set already in the file. The
                        // timestamped name normally makes the file new anyway. The 1800-second
                        // timeout allows 30 minutes for large databases.
                        using (var cmd = new SqlCommand($"BACKUP DATABASE {RestoreDataWindow.QuoteName(db)} TO DISK = N'{RestoreDataWindow.EscapeSql(bak)}' WITH FORMAT, INIT", conn) { CommandTimeout = 1800 })
                            cmd.ExecuteNonQuery();
                        if (verify)
                            using (var cmd = new SqlCommand($"RESTORE VERIFYONLY FROM DISK = N'{RestoreDataWindow.EscapeSql(bak)}'", conn) { CommandTimeout = 1800 })
                                cmd.ExecuteNonQuery();
                    }
                    // The existence check runs from this machine. If the server path is not
                    // visible here, zipping is skipped and the .bak path is returned.
                    if (!zip || !File.Exists(bak)) return bak;
                    string zipPath = Path.ChangeExtension(bak, ".zip");
                    using (var z = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                        z.CreateEntryFromFile(bak, Path.GetFileName(bak), CompressionLevel.Optimal);
                    // The .bak is deleted only after the archive has been disposed and fully
                    // written.
                    File.Delete(bak);
                    return zipPath;
                });
                // A logging failure does not turn a successful backup into an error.
                try { ActivityLog.Add("BACKUP", "database", db, Path.GetFileName(result), "settings"); } catch { }
                Msg((Ar ? "✅ تم حفظ النسخة: " : "✅ Backup saved: ") + result, true);
            }
            catch (Exception ex)
            {
                Msg((Ar ? "❌ فشل النسخ الاحتياطي: " : "❌ Backup failed: ") + ex.Message, false);
            }
            finally
            {
                // Runs after success or failure alike, so the button comes back and the list shows
                // whatever file was produced.
                _running = false; _btnBackup.IsEnabled = true; _progress.IsIndeterminate = false;
                ListBackups();
            }
        }

        private void ListBackups()
        {
            try
            {
                var dir = new DirectoryInfo(_txtFolder.Text ?? "");
                // A missing folder clears the grid instead of showing an error.
                if (!dir.Exists) { _dg.ItemsSource = null; return; }
                var dt = new System.Data.DataTable();
                foreach (var h in Ar ? new[] { "الملف", "الحجم (ميغابايت)", "التاريخ" } : new[] { "File", "Size (MB)", "Date" }) dt.Columns.Add(h);
                // Size is shown in mebibytes, e.g. 52,428,800 bytes / 1,048,576 = "50.0". Newest
                // files are listed first.
                foreach (var f in dir.GetFiles().Where(f => f.Extension.Equals(".bak", StringComparison.OrdinalIgnoreCase) || f.Extension.Equals(".zip", StringComparison.OrdinalIgnoreCase))
                                                .OrderByDescending(f => f.LastWriteTime))
                    dt.Rows.Add(f.Name, (f.Length / 1048576.0).ToString("N1"), f.LastWriteTime.ToString("yyyy-MM-dd HH:mm"));
                _dg.ItemsSource = dt.DefaultView;
            }
            catch { }
        }

        protected override List<(string, string)> HelpSections() => Ar
            ? new List<(string, string)>
            {
                ("ما هذه الشاشة؟", "تأخذ نسخة كاملة من قاعدة بيانات البرنامج الآن (BACKUP DATABASE) وتحفظها في مجلد النسخ باسم القاعدة وتاريخ ووقت النسخ."),
                ("المجلد", "يكتب SQL Server الملف بنفسه، لذلك يجب أن يكون المجلد على جهاز الخادم ومتاحاً لخدمة SQL Server. الافتراضى مجلد Backup بجانب البرنامج."),
                ("التحقق والضغط", "التحقق يقرأ النسخة بعد حفظها (RESTORE VERIFYONLY) للتأكد من سلامتها. الضغط يضع ملف .bak داخل ملف .zip ويحذف الأصل."),
                ("الاستعادة", "تُستعاد النسخة (.bak أو .zip) من شاشة «استعادة البيانات». احتفظ بنسخة خارج الجهاز أيضاً.")
            }
            : new List<(string, string)>
            {
                ("What is this screen?", "Takes a full copy of the program's database now (BACKUP DATABASE) and saves it in the backup folder, named by database, date and time."),
                ("Folder", "SQL Server writes the file itself, so the folder must be on the server machine and reachable by the SQL Server service. The default is the Backup folder beside the program."),
                ("Verify and compress", "Verify reads the backup after saving it (RESTORE VERIFYONLY) to make sure it is sound. Compress puts the .bak file into a .zip file and deletes the original."),
                ("Restore", "Restore a backup (.bak or .zip) from the «Restore Data» screen. Keep a copy off this machine too.")
            };
    }
}
