/*
 * A modal WPF window that lists, uploads, opens, exports and soft-deletes the attachments of one
 * record, identified by an entity kind and an entity code in the project_attachments table.
 * ShowFor refuses a blank code and otherwise builds the window. The constructor stores the record
 * identity, tries to create a SyncService, binds the grid to an observable collection, localises
 * and themes the window, and then loads the rows. Adding and deleting write SQL through
 * DatabaseHelper, mirror the change to the sync service when one exists, and reload through
 * LoadData. Opening and saving a copy go through FileCacheService over FileStorageService, and
 * UpdateStatus reports every outcome.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Windows
{
    /// <summary>
    /// نافذة مرفقات سجل واحد.
    /// `entity_kind` مفتوح النوع، فلا يحتاج كل جدول جدولاً ملحقاً به.
    /// </summary>
    public partial class AttachmentsWindow : Window
    {
        /// <summary>
        /// Every query and insert here uses this table. It is also the table name passed to the
        /// upload helper and to the sequential code generator.
        /// </summary>
        private const string TABLE_NAME = "project_attachments";

        /// <summary>
        /// A null kind or code becomes an empty string in the constructor, so the SQL filters and
        /// KindName always receive a string.
        /// </summary>
        private readonly string _kind;
        private readonly string _entityCode;
        private readonly int _language;
        private readonly bool _isDarkMode;
        /// <summary>
        /// This stays null when App.dbConns is empty or construction throws. Each sync call checks
        /// for null, so local database writes still happen without change tracking.
        /// </summary>
        private Services.SyncService _syncService;

        /// <summary>
        /// This is the grid's ItemsSource. LoadData clears and refills it, so the grid always
        /// mirrors the most recent query.
        /// </summary>
        private readonly ObservableCollection<AttachmentRow> _items = new ObservableCollection<AttachmentRow>();

        public AttachmentsWindow(string entityKind, string entityCode, string entityTitle,
            int language, bool isDarkMode, string module = "projects", string screenKey = null)
        {
            // InitializeComponent must run before the named controls (dgData, txtTitle and the
            // others) are touched below.
            InitializeComponent();
            // A blank module falls back to "projects", the same as the parameter default. The
            // module and screen key are what the PermissionGate checks receive.
            _module = string.IsNullOrWhiteSpace(module) ? "projects" : module;
            _screenKey = screenKey;

            _kind = entityKind ?? "";
            _entityCode = entityCode ?? "";
            _language = language;
            _isDarkMode = isDarkMode;

            // Any failure while building the sync service is swallowed, so the window still opens
            // and works, just without sync tracking.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            dgData.ItemsSource = _items;
            // ApplyLanguage reads _kind, _entityCode and _language, so it must come after they are
            // assigned. LoadData comes last, so the grid is already bound when rows arrive.
            ApplyLanguage(entityTitle);
            ApplyTheme(_isDarkMode);
            LoadData();
        }

        /// <summary>فتح مرفقات سجل معيّن (نقطة الدخول من أى شاشة).</summary>
        public static void ShowFor(DependencyObject owner, string entityKind, string entityCode,
            string entityTitle, int language, bool isDarkMode, string module = "projects",
            string screenKey = null)
        {
            // Attachments are keyed by entity_code, so a record with no code yet cannot own any
            // attachments. A warning is shown instead of opening the window.
            if (string.IsNullOrWhiteSpace(entityCode))
            {
                msgs.Show(language == 0
                    ? "⚠️ احفظ السجل أولاً، وبعدها يمكنك إرفاق ملفات عليه"
                    : "⚠️ Save the record first, then you can attach files to it");
                return;
            }

            var win = new AttachmentsWindow(entityKind, entityCode, entityTitle,
                                            language, isDarkMode, module, screenKey);
            // Any failure while resolving or assigning the owner is ignored, so the dialog still
            // opens, just without an owner.
            try { win.Owner = Window.GetWindow(owner); } catch { }
            // ShowDialog blocks, so ShowFor returns only after the user closes the window.
            win.ShowDialog();
        }

        // =====================================================
        // تحميل البيانات
        // =====================================================
        private void LoadData()
        {
            try
            {
                // The list is cleared first, so reloading after an add or delete does not
                // duplicate rows.
                _items.Clear();

                // The query skips soft-deleted rows, with a NULL is_deleted treated as not
                // deleted. It matches the kind and the code, and lets rows with a NULL company_id
                // through for any company, because ISNULL substitutes the current CompanyId. Rows
                // come newest first, and Id breaks ties between equal timestamps.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
SELECT code, file_name, file_path, description, file_size, created_date
FROM {TABLE_NAME}
WHERE ISNULL(is_deleted,0) = 0
  AND entity_kind = N'{DatabaseHelper.SafeString(_kind)}'
  AND entity_code = N'{DatabaseHelper.SafeString(_entityCode)}'
  AND ISNULL(company_id, {App.CompanyId}) = {App.CompanyId}
ORDER BY created_date DESC, Id DESC");

                foreach (DataRow row in dt.Rows)
                {
                    // Text columns are trimmed and null becomes an empty string. A NULL
                    // created_date becomes a null CreatedDate, which DateDisplay shows as a dash.
                    _items.Add(new AttachmentRow
                    {
                        Code        = row["code"]?.ToString()?.Trim() ?? "",
                        FileName    = row["file_name"]?.ToString()?.Trim() ?? "",
                        FilePath    = row["file_path"]?.ToString()?.Trim() ?? "",
                        Description = row["description"]?.ToString()?.Trim() ?? "",
                        FileSize    = LongOf(row["file_size"]),
                        CreatedDate = row["created_date"] != DBNull.Value
                                      ? Convert.ToDateTime(row["created_date"])
                                      : (DateTime?)null
                    });
                }

                txtCount.Text = _language == 0
                    ? $"{_items.Count} مرفق"
                    : $"{_items.Count} attachment(s)";

                UpdateStatus(_language == 0 ? "جاهز" : "Ready", true);
            }
            catch (Exception ex)
            {
                // If an exception occurs midway, the grid keeps whatever rows were added before
                // it, and the message appears in red in the status bar.
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Returns 0 for null or DBNull, otherwise an invariant-culture Int64 conversion, with any
        /// conversion failure also giving 0. For example, 2048 stays 2048, and an unparsable value
        /// gives 0, which SizeDisplay shows as a dash.
        /// </summary>
        private static long LongOf(object o)
        {
            if (o == null || o == DBNull.Value) return 0;
            try { return Convert.ToInt64(o, CultureInfo.InvariantCulture); } catch { return 0; }
        }

        private readonly string _module;
        private readonly string _screenKey;

        /// <summary>
        /// رسالة منع موحّدة للإضافة والحذف؛ الفتح وحفظ النسخة للقراءة فلا يمرّان بها.
        /// </summary>
        private bool Allowed(bool permitted, string actionAr, string actionEn)
        {
            // Returns the permission flag unchanged. Only when it is false does it show a
            // localised refusal that names the action, then return false so the caller stops.
            if (permitted) return true;

            msgs.Show(_language == 0
                ? $"🔒 ليس لديك صلاحية {actionAr} المرفقات فى هذه الشاشة."
                : $"🔒 You don't have permission to {actionEn} attachments on this screen.");
            return false;
        }

        // =====================================================
        // رفع ملف جديد
        // =====================================================
        private async void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The permission check runs first and the read-only check second. Both leave the
            // status untouched when they stop the click.
            if (!Allowed(PermissionGate.CanAddScreen(_module, _screenKey), "إضافة", "add")) return;
            if (ReadOnlyUi.Blocked(this)) return;
            try
            {
                // The button is disabled for the whole await, so a second click cannot start a
                // parallel upload. The finally block re-enables it on every path, including
                // cancel, failure and exceptions.
                btnAdd.IsEnabled = false;
                UpdateStatus(_language == 0 ? "جارٍ الرفع…" : "Uploading…", true);

                string filter = _language == 0
                    ? "ملفات PDF|*.pdf|صور|*.jpg;*.jpeg;*.png;*.bmp|مستندات|*.doc;*.docx;*.xls;*.xlsx|كل الملفات|*.*"
                    : "PDF files|*.pdf|Images|*.jpg;*.jpeg;*.png;*.bmp|Documents|*.doc;*.docx;*.xls;*.xlsx|All files|*.*";
                string title = _language == 0 ? "اختر الملف المراد إرفاقه" : "Choose a file to attach";

                // The helper shows the file picker with this filter and title, then uploads the
                // chosen file. Its result carries the Cancelled flag, the Success flag, the error
                // text, the original name, the server path, the content type and the size.
                var up = await FileUploadHelper.PickAndUploadAsync(filter, title,
                    TABLE_NAME, _entityCode, 0);

                // Cancelling the picker is not an error, so the status goes back to a green Ready.
                if (up.Cancelled)
                {
                    UpdateStatus(_language == 0 ? "جاهز" : "Ready", true);
                    return;
                }
                if (!up.Success)
                {
                    UpdateStatus(up.ErrorMessage ?? (_language == 0 ? "فشل الرفع" : "Upload failed"), false);
                    return;
                }

                // Text values are escaped with SafeString before they are embedded in the SQL
                // text. The size uses invariant culture, so the numeric literal never carries
                // culture-specific separators.
                string orig = DatabaseHelper.SafeString(up.OriginalFileName);
                string path = DatabaseHelper.SafeString(up.ServerPath);
                string ct   = DatabaseHelper.SafeString(up.ContentType ?? "");
                string size = up.SizeBytes.ToString(CultureInfo.InvariantCulture);

                // The generator receives the table, the column, the "ATT-" prefix, a width of 4
                // and an INSERT that contains @code, and it returns the code it produced. The sync
                // record below uses that code. Both created_by and Iding take the current user
                // code, and pc_nm takes the machine name.
                string generatedCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "ATT-", 4, $@"
INSERT INTO {TABLE_NAME}
    (code, entity_kind, entity_code, file_name, file_path, blob_url, file_size, content_type, description,
     is_deleted, company_id, created_by, created_date, Iding, pc_nm)
VALUES
    (@code, N'{DatabaseHelper.SafeString(_kind)}', N'{DatabaseHelper.SafeString(_entityCode)}',
     N'{orig}', N'{path}', N'', {size}, N'{ct}', N'',
     0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

                // The sync record uses the raw, unescaped values, because it is an object and not
                // SQL text. Its fields match the columns just inserted.
                if (_syncService != null)
                    _syncService.TrackInsert(TABLE_NAME, 0, new
                    {
                        code = generatedCode,
                        entity_kind = _kind,
                        entity_code = _entityCode,
                        file_name = up.OriginalFileName,
                        file_path = up.ServerPath,
                        blob_url = "",
                        file_size = up.SizeBytes,
                        content_type = up.ContentType ?? "",
                        description = "",
                        is_deleted = false
                    });

                // The list is reloaded, so the new row appears with its generated code and its
                // server-side created_date.
                LoadData();
                UpdateStatus(_language == 0 ? "✅ تم إرفاق الملف" : "✅ File attached", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
            finally
            {
                btnAdd.IsEnabled = true;
            }
        }

        // =====================================================
        // فتح ملف
        // =====================================================
        private async void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            // The button and the grid double-click share OpenSelectedAsync, so both follow the
            // same selection check and error handling.
            await OpenSelectedAsync();
        }

        private async void DgData_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            await OpenSelectedAsync();
        }

        /// <summary>
        /// Requires a selected row. The cache resolves the stored server path to a local decrypted
        /// temporary file, and the shell opens that file with its associated application. A blank
        /// or missing path produces a message, and the status returns to Ready.
        /// </summary>
        private async Task OpenSelectedAsync()
        {
            if (!(dgData.SelectedItem is AttachmentRow row))
            {
                msgs.Show(_language == 0 ? "❌ اختر مرفقاً أولاً" : "❌ Select an attachment first");
                return;
            }

            try
            {
                UpdateStatus(_language == 0 ? "جارٍ فتح الملف…" : "Opening…", true);

                // New service instances are created on every call, so the window holds no storage
                // or cache state between opens.
                var store = new FileStorageService();
                var cache = new Services.FileCacheService(store);

                string tempPath = await cache.GetTempDecryptedPathAsync(row.FilePath);
                if (string.IsNullOrWhiteSpace(tempPath) || !File.Exists(tempPath))
                {
                    msgs.Show(_language == 0 ? "❌ تعذّر تحميل الملف" : "❌ Could not download the file");
                    UpdateStatus(_language == 0 ? "جاهز" : "Ready", true);
                    return;
                }

                // UseShellExecute must be true so that a document path, not just an executable, is
                // opened through the application associated with its file type.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(tempPath)
                {
                    UseShellExecute = true
                });
                UpdateStatus(_language == 0 ? "✅ تم الفتح" : "✅ Opened", true);
            }
            catch (Exception ex)
            {
                // Errors are shown both as a message box and as red status text.
                msgs.Show(ex.Message);
                UpdateStatus(ex.Message, false);
            }
        }

        // =====================================================
        // حفظ نسخة
        // =====================================================
        private async void BtnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            if (!(dgData.SelectedItem is AttachmentRow row))
            {
                msgs.Show(_language == 0 ? "❌ اختر مرفقاً أولاً" : "❌ Select an attachment first");
                return;
            }

            try
            {
                // The dialog suggests the stored original file name as the default target.
                var dlg = new SaveFileDialog
                {
                    FileName = row.FileName,
                    Title = _language == 0 ? "حفظ نسخة من المرفق" : "Save a copy of the attachment"
                };
                // If the user cancels the dialog, the method returns silently and the status stays
                // unchanged.
                if (dlg.ShowDialog() != true) return;

                UpdateStatus(_language == 0 ? "جارٍ الحفظ…" : "Saving…", true);

                var store = new FileStorageService();
                var cache = new Services.FileCacheService(store);
                // ExportAsync writes the attachment to the chosen path and returns success as a
                // bool. That bool selects both the message and the green or red indicator.
                bool ok = await cache.ExportAsync(row.FilePath, dlg.FileName);

                UpdateStatus(ok
                    ? (_language == 0 ? "✅ تم حفظ النسخة" : "✅ Copy saved")
                    : (_language == 0 ? "❌ تعذّر حفظ النسخة" : "❌ Could not save the copy"), ok);
            }
            catch (Exception ex)
            {
                msgs.Show(ex.Message);
                UpdateStatus(ex.Message, false);
            }
        }

        // =====================================================
        // حذف (ناعم)
        // =====================================================
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Selection is checked first, so no permission refusal appears when nothing is
            // selected.
            if (!(dgData.SelectedItem is AttachmentRow row))
            {
                msgs.Show(_language == 0 ? "❌ اختر مرفقاً أولاً" : "❌ Select an attachment first");
                return;
            }

            // فحص الصلاحية قبل سؤال التأكيد
            if (!Allowed(PermissionGate.CanDeleteScreen(_module, _screenKey), "حذف", "delete")) return;

            if (ReadOnlyUi.Blocked(this)) return;

            // If the user declines the confirmation, nothing changes.
            if (!msk_ask.Show(_language == 0
                ? $"هل تريد حذف المرفق «{row.FileName}»؟"
                : $"Delete the attachment \"{row.FileName}\"?"))
                return;

            try
            {
                // This is a soft delete: the row stays in the table with is_deleted set and the
                // modifier and time recorded. The method does not touch the stored file. The row
                // is matched by its code alone.
                DatabaseHelper.ExecuteNonQuery($@"
UPDATE {TABLE_NAME} SET is_deleted = 1, modified_by = {App.UserCode}, modified_date = GETDATE()
WHERE code = N'{DatabaseHelper.SafeString(row.Code)}'");

                if (_syncService != null)
                {
                    // The same two-field object, holding the code and is_deleted, is passed as
                    // both arguments of TrackUpdate.
                    var change = new { code = row.Code, is_deleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, 0, change, change);
                }

                // After the reload, the row no longer appears, because LoadData filters out rows
                // with is_deleted set.
                LoadData();
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        // =====================================================
        // عناصر الواجهة المشتركة
        // =====================================================
        private void Header_Drag(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts a drag. Any exception from DragMove is swallowed so that
            // the header click has no other effect.
            try { if (e.ChangedButton == MouseButton.Left) DragMove(); } catch { }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Shows a toast, whose failures are ignored, then updates the footer text and sets the
        /// indicator to green when ok is true or red when it is false.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // =====================================================
        // اللغة
        // =====================================================
        private void ApplyLanguage(string entityTitle)
        {
            // Language 0 is Arabic and switches the whole window to right-to-left. Any other value
            // uses the English left-to-right texts.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            string kindLabel = KindName(_kind, _language);

            if (_language == 0)
            {
                Title = "المرفقات";
                txtTitle.Text = "المرفقات";
                // For example, kind "Quote", code "X" and an empty title give "عرض سعر — X".
                // Adding the title "Roof" gives "عرض سعر — X · Roof".
                txtSubtitle.Text = string.IsNullOrWhiteSpace(entityTitle)
                    ? $"{kindLabel} — {_entityCode}"
                    : $"{kindLabel} — {_entityCode} · {entityTitle}";
                btnAdd.Content = "➕ إرفاق ملف";
                btnOpen.Content = "📂 فتح";
                btnSaveAs.Content = "💾 حفظ نسخة";
                btnDelete.Content = "🗑 حذف";
                colFile.Header = "الملف";
                colDesc.Header = "الوصف";
                colSize.Header = "الحجم";
                colDate.Header = "التاريخ";
                txtStatus.Text = "جاهز";
                txtHint.Text = "الملفات تُرفع للسيرفر وتُحفظ نسخة مشفّرة على الجهاز للفتح السريع";
            }
            else
            {
                Title = "Attachments";
                txtTitle.Text = "Attachments";
                txtSubtitle.Text = string.IsNullOrWhiteSpace(entityTitle)
                    ? $"{kindLabel} — {_entityCode}"
                    : $"{kindLabel} — {_entityCode} · {entityTitle}";
                btnAdd.Content = "➕ Attach file";
                btnOpen.Content = "📂 Open";
                btnSaveAs.Content = "💾 Save a copy";
                btnDelete.Content = "🗑 Delete";
                colFile.Header = "File";
                colDesc.Header = "Description";
                colSize.Header = "Size";
                colDate.Header = "Date";
                txtStatus.Text = "Ready";
                txtHint.Text = "Files are uploaded to the server and cached encrypted locally for fast opening";
            }
        }

        /// <summary>
        /// Unrecognised kinds, including an empty one, fall through to the generic "Record" label.
        /// Matching is exact and case-sensitive.
        /// </summary>
        private static string KindName(string kind, int lang)
        {
            // تسمية نوع الكيان للعرض فقط — والـkind نفسه ثابت فى قاعدة البيانات.
            return kind switch
            {
                "Quote"           => lang == 0 ? "عرض سعر" : "Quote",
                "Receivable"      => lang == 0 ? "مستخلص" : "Receivable",
                "Inspection"      => lang == 0 ? "طلب فحص" : "Inspection request",
                "Variation"       => lang == 0 ? "أمر تغيير" : "Variation order",
                "ConsultantVisit" => lang == 0 ? "زيارة استشاري" : "Consultant visit",
                "Handover"        => lang == 0 ? "استلام أعمال" : "Works handover",
                "Commitment"      => lang == 0 ? "أمر شراء" : "Purchase order",
                "CostActual"      => lang == 0 ? "تكلفة فعلية" : "Actual cost",
                "Ncr"             => lang == 0 ? "تقرير عدم مطابقة" : "NCR",
                "Safety"          => lang == 0 ? "واقعة سلامة" : "Safety record",
                "Meeting"         => lang == 0 ? "محضر اجتماع" : "Meeting minutes",
                "Obstacle"        => lang == 0 ? "عائق / تأخير" : "Obstacle / delay",
                "DailyReport"     => lang == 0 ? "تقرير يومي" : "Daily report",
                "ProTransaction"  => lang == 0 ? "معاملة حكومية" : "PRO transaction",
                "Onboarding"      => lang == 0 ? "تهيئة موظف" : "Onboarding",
                "CompanyBrochure" => lang == 0 ? "بروشور الشركة" : "Company brochure",
                "OfferDoc"        => lang == 0 ? "مستند مرشح" : "Candidate document",
                _                 => lang == 0 ? "سجل" : "Record"
            };
        }

        // =====================================================
        // الثيم
        // =====================================================
        public void ApplyTheme(bool isDarkMode)
        {
            // Brushes are replaced by key in the window's own resource dictionary. Elements that
            // reference these keys as dynamic resources repaint, while the grid's text and row
            // colours are set directly.
            var res = Resources;

            if (isDarkMode)
            {
                res["WindowBackgroundBrush"] = TB("#0F172A");
                res["CardBackgroundBrush"]   = TB("#1E293B");
                res["FooterBackgroundBrush"] = TB("#111C31");
                res["TitleForegroundBrush"]  = TB("#F1F5F9");
                res["LabelForegroundBrush"]  = TB("#94A3B8");
                res["ValueForegroundBrush"]  = TB("#E2E8F0");
                res["InputBackgroundBrush"]  = TB("#0F172A");
                res["InputBorderBrush"]      = TB("#334155");
                res["GridHeaderBrush"]       = TB("#0B1220");
                dgData.Foreground      = TB("#E2E8F0");
                dgData.RowBackground   = TB("#1E293B");
            }
            else
            {
                res["WindowBackgroundBrush"] = TB("#F8FAFC");
                res["CardBackgroundBrush"]   = TB("#FFFFFF");
                res["FooterBackgroundBrush"] = TB("#F1F5F9");
                res["TitleForegroundBrush"]  = TB("#1E293B");
                res["LabelForegroundBrush"]  = TB("#64748B");
                res["ValueForegroundBrush"]  = TB("#1E293B");
                res["InputBackgroundBrush"]  = TB("#F8FAFC");
                res["InputBorderBrush"]      = TB("#CBD5E1");
                res["GridHeaderBrush"]       = TB("#334155");
                dgData.Foreground      = TB("#1E293B");
                dgData.RowBackground   = TB("#FFFFFF");
            }
        }

        /// <summary>
        /// Parses a hex colour string into a new brush. An invalid string would make ColorConverter
        /// throw.
        /// </summary>
        private SolidColorBrush TB(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        // =====================================================
        // صف الجدول
        // =====================================================
        public class AttachmentRow
        {
            /// <summary>
            /// This is the grid's row model. It has plain auto-properties without change
            /// notification, so every change to the list comes from LoadData rebuilding all of its
            /// rows.
            /// </summary>
            public string Code { get; set; } = "";
            public string FileName { get; set; } = "";
            public string FilePath { get; set; } = "";
            public string Description { get; set; } = "";
            public long FileSize { get; set; }
            public DateTime? CreatedDate { get; set; }

            /// <summary>
            /// Uses binary units. A size of 0 or less shows a dash. For example, 500 gives "500 B",
            /// 2048 gives "2 KB" with no decimals, and 5242880 gives "5.0 MB" with one decimal.
            /// </summary>
            public string SizeDisplay
            {
                get
                {
                    if (FileSize <= 0) return "—";
                    if (FileSize < 1024) return FileSize.ToString(CultureInfo.InvariantCulture) + " B";
                    if (FileSize < 1024 * 1024)
                        return (FileSize / 1024.0).ToString("N0", CultureInfo.InvariantCulture) + " KB";
                    return (FileSize / (1024.0 * 1024.0)).ToString("N1", CultureInfo.InvariantCulture) + " MB";
                }
            }

            /// <summary>
            /// Formats the date with invariant culture as year-month-day and 24-hour time, or shows
            /// a dash when the date is missing.
            /// </summary>
            public string DateDisplay =>
                CreatedDate?.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) ?? "—";
        }
    }
}
