/*
 * Imports employees from an Excel file into the local database, with an option to first wipe all
 * employee data and lookup tables. The import button handler runs a fixed sequence: company-scope,
 * plan and file checks, pausing periodic sync, schema preparation, an optional AI connection test,
 * the optional wipe, file processing and contract derivation. When a SyncService exists, deletions
 * are recorded as tracked changes, and FlushSyncPushAsync pushes pending local changes to the
 * server both after the wipe and before periodic sync restarts. The counters and caches held in
 * fields are shared by the steps of one import run and reported in its final summary.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Interfaces;

namespace Work_Hub.Employee.Employee2
{
    public partial class ImportEmployeesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Selects the message language: 0 picks the Arabic text in every bilingual message below,
        /// any other value picks English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws; in that case deletions are
        /// not tracked and FlushSyncPushAsync returns at once.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// Run counters are reset at the start of each import click and printed in the final
        /// summary line.
        /// </summary>
        private int _totalRows;
        private int _skippedRows;
        private int _importedRows;
        private int _newLookups;
        private int _errors;
        private bool _siteSchemaChecked = false;
        /// <summary>
        /// Cleared at the start of every import run, unlike the site-schema flag above, which is
        /// not reset here.
        /// </summary>
        private bool _limitLogged = false;
        private const int RemarksMaxLen = 25;

        /// <summary>
        /// Empty until a file is picked; the import handler refuses to run while it is empty or
        /// points to a missing file.
        /// </summary>
        private string _filePath = "";
        /// <summary>
        /// Keys are compared ignoring case, so differently cased spellings of one value share a
        /// single entry.
        /// </summary>
        private readonly Dictionary<string, (string code, string en)> _bilingualCache
            = new Dictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase);

        private readonly List<Dictionary<string, string>> _failedRawBatches = new List<Dictionary<string, string>>();

        private readonly List<Dictionary<string, string>> _routeRows = new List<Dictionary<string, string>>();
        private readonly System.Globalization.CultureInfo _inv = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Filled from the background delete task with per-table failure messages, then written to
        /// the log on the UI thread and cleared.
        /// </summary>
        private readonly List<string> _deleteAllWarnings = new List<string>();
        private readonly HashSet<string> _empCols = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Cleared at the start of each import run.
        /// </summary>
        private readonly List<Dictionary<string, string>> _verifyRows = new List<Dictionary<string, string>>();
        private readonly HashSet<string> _dedupeKeys = new HashSet<string>();
        /// <summary>
        /// Case-insensitive keys, like the other lookup caches here.
        /// </summary>
        private readonly Dictionary<string, int> _siteCache = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, HashSet<string>> _lookupCols = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        public ImportEmployeesPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // On denial the page is closed and the constructor returns early, so language, theme,
            // plan checks and button gating never run.
            if (!PermissionGate.CanAdd("employees")) { PermissionGate.DenyAndClose(this); return; }
            // Any failure while creating the sync service is swallowed, leaving _syncService null
            // and making delete-all a local-only operation.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Runs after ApplyLanguage so that its lock message and status use the chosen
            // language.
            CheckPlanAccess();
            // تقييد أزرار الصفحة بحسب الصلاحية
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "employees", "ImportEmployeesForm");
        }

        /// <summary>
        /// Sends a batch to the AI processor up to four times: twice as a whole with a one-second
        /// pause between, then once per half. A null or empty result counts as a failure. Whatever
        /// the halves return is merged, so if only one half succeeds, its rows alone come back and
        /// the other half's rows are absent. Null is returned only when every attempt produced
        /// nothing. A single-row batch skips the split.
        /// </summary>
        private async Task<List<ProcessedEmployee>> ProcessBatchWithRetryAsync(
            List<string> headers, List<Dictionary<string, string>> batch)
        {
            // محاولة 1
            var result = await EmployeeImportAI.ProcessEmployeesBatchAsync(headers, batch);
            // An empty list is treated the same as null, so it triggers the retry rather than
            // being returned.
            if (result != null && result.Count > 0) return result;

            // محاولة 2 بعد انتظار ثانية
            await Task.Delay(1000);
            result = await EmployeeImportAI.ProcessEmployeesBatchAsync(headers, batch);
            if (result != null && result.Count > 0) return result;

            // محاولة 3: تقسيم الـ batch لنصفين وإعادة المحاولة
            if (batch.Count > 1)
            {
                AppendLog(_language == 0
                    ? $"      ↳ تقسيم الـ batch لنصف وإعادة المحاولة..."
                    : $"      ↳ Splitting batch in half and retrying...");

                // Integer division puts the extra row of an odd batch in the second half. For
                // example, 5 rows split into 2 and 3.
                int mid = batch.Count / 2;
                var firstHalf = batch.Take(mid).ToList();
                var secondHalf = batch.Skip(mid).ToList();

                var combined = new List<ProcessedEmployee>();
                // The halves are awaited one after the other, not in parallel.
                var r1 = await EmployeeImportAI.ProcessEmployeesBatchAsync(headers, firstHalf);
                var r2 = await EmployeeImportAI.ProcessEmployeesBatchAsync(headers, secondHalf);

                if (r1 != null) combined.AddRange(r1);
                if (r2 != null) combined.AddRange(r2);
                if (combined.Count > 0) return combined;
            }

            return null; // فشل نهائي
        }

        // ✅ دالة مركزية للتحقق من الباقة
        internal static bool IsImportAllowed() =>
            App.SubscriptionPlan == Models.SubscriptionPlan.Business ||
            App.SubscriptionPlan == Models.SubscriptionPlan.Professional ||
            App.SubscriptionPlan == Models.SubscriptionPlan.Enterprise ||
            App.SubscriptionPlan == Models.SubscriptionPlan.Corporate;

        // ✅ التحقق من الباقة عند الفتح
        private void CheckPlanAccess()
        {
            // When the plan is below the allowed tiers, all three action buttons are disabled, so
            // no template, file selection or import is possible from this page.
            if (!IsImportAllowed())
            {
                btnDownloadTemplate.IsEnabled = false;
                btnSelectFile.IsEnabled = false;
                btnImport.IsEnabled = false;

                string msg = _language == 0
                    ? "🔒 ميزة استيراد الموظفين متاحة فقط لباقة Business فما فوق.\n\n" +
                      $"باقتك الحالية: {App.SubscriptionPlan}\n\n" +
                      "يرجى الترقية للاستفادة من:\n" +
                      "• استيراد دفعة من الموظفين دفعة واحدة من Excel\n" +
                      "• مطابقة الأقسام/المسميات بالذكاء الاصطناعي\n" +
                      "• ترجمة الأسماء وتوحيد التواريخ تلقائياً\n" +
                      "• تكويد البيانات الأساسية المفقودة تلقائياً"
                    : "🔒 Employee Import is available from Business plan and above.\n\n" +
                      $"Your current plan: {App.SubscriptionPlan}\n\n" +
                      "Upgrade to unlock:\n" +
                      "• Bulk import employees from Excel\n" +
                      "• AI-powered department/title matching\n" +
                      "• Auto name translation & date normalization\n" +
                      "• Auto-coding of missing lookups";

                AppendLog(msg);
                UpdateStatus(_language == 0
                    ? "🔒 الميزة محصورة على باقة Business فما فوق"
                    : "🔒 Business+ plan required", false);

                // The message box is queued at Background priority, so it runs after
                // higher-priority dispatcher work; any exception it throws is swallowed.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        Work_Hub.Tools.msgs.Show(msg, _language == 0 ? "ترقية الباقة مطلوبة" : "Upgrade Required");
                    }
                    catch { }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void BtnDownloadTemplate_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var dlg = new SaveFileDialog
                {
                    Filter = "Excel Files (*.xlsx)|*.xlsx",
                    FileName = "WorkHub_Employees_Template.xlsx",
                    Title = _language == 0 ? "حفظ القالب" : "Save Template"
                };
                // Cancelling the dialog returns silently, without changing the status.
                if (dlg.ShowDialog() != true) return;
                var path = dlg.FileName;
                CreateTemplateFile(path);
                UpdateStatus(_language == 0 ? "✅ تم حفظ القالب: " + path : "✅ Template saved: " + path, true);
                AppendLog(_language == 0
                    ? "📋 تم تحميل القالب — افتحه واملأ صفوف الموظفين ثم ارجع وارفعه."
                    : "📋 Template downloaded — fill employee rows and upload it back.");
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnSelectFile_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var dlg = new OpenFileDialog
                {
                    Filter = "Excel Files (*.xlsx)|*.xlsx",
                    Title = _language == 0 ? "اختر ملف Excel" : "Select Excel File"
                };
                if (dlg.ShowDialog() != true) return;
                _filePath = dlg.FileName;
                lblSelectedFile.Text = Path.GetFileName(_filePath);
                // The import button is enabled only here, once a file has been chosen.
                btnImport.IsEnabled = true;
                UpdateStatus(_language == 0 ? "✅ ملف جاهز للاستيراد" : "✅ File ready to import", true);
                AppendLog(_language == 0 ? "📁 الملف المختار: " + _filePath : "📁 Selected: " + _filePath);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Guards run first and return without touching any state. Only then are the buttons locked
        /// and sync paused, and the finally block always undoes both, even on cancellation or an
        /// exception.
        /// </summary>
        private async void BtnImport_Click(object s, RoutedEventArgs e)
        {
            if (Work_Hub.Services.UserProjectScope.BlockCompanyWide(App.Language)) return;

            // ✅ تحقق من الباقة أولاً
            if (!IsImportAllowed())
            {
                UpdateStatus(_language == 0
                    ? "🔒 الميزة محصورة على Business"
                    : "🔒 Business+ only", false);
                return;
            }

            if (string.IsNullOrEmpty(_filePath) || !File.Exists(_filePath))
            {
                UpdateStatus(_language == 0 ? "اختر ملف أولاً" : "Select a file first", false); return;
            }

            // Both options are read once, before any await, so toggling them mid-run has no effect
            // on this run.
            bool deleteAll = chkDeleteAll.IsChecked == true;
            bool preparedFile = chkPreparedFile.IsChecked == true;

            if (deleteAll)
            {
                var res = MessageBox.Show(
                    _language == 0
                        ? "⚠️ تحذير خطير!\n\nسيتم حذف كل البيانات نهائياً قبل الاستيراد:\n• جميع الموظفين والبدلات والعلاوات وبيانات الإجازات\n• البيانات الأساسية: الكفلاء، شركات التأمين، الأقسام، الشركات التابعة، المسميات الوظيفية، الدرجات، المؤهلات، الجنسيات، الحالات الاجتماعية، فصائل الدم، الدول، المدن\n\nهذا الإجراء لا يمكن التراجع عنه. هل أنت متأكد؟"
                        : "⚠️ Critical warning!\n\nALL data will be permanently deleted before import:\n• All employees, allowances, increments and leave info\n• Lookups: sponsors, insurance companies, departments, subsidiaries, job titles, grades, qualifications, nationalities, marital statuses, blood types, countries, cities\n\nThis cannot be undone. Are you sure?",
                    _language == 0 ? "تأكيد حذف كل البيانات" : "Confirm Delete All",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                // The dialog defaults to No, so anything other than an explicit Yes aborts before
                // any state changes.
                if (res != MessageBoxResult.Yes) return;
            }

            bool syncStopped = false;
            try
            {
                btnImport.IsEnabled = false; btnSelectFile.IsEnabled = false; btnDownloadTemplate.IsEnabled = false;
                // Counters and verification rows from a previous run are cleared so the summary
                // reflects only this file.
                _totalRows = 0; _importedRows = 0; _newLookups = 0; _errors = 0;
                _skippedRows = 0; _limitLogged = false; _verifyRows.Clear();
                txtLog.Text = "";

                // If stopping the engine throws, syncStopped stays false, and the finally block
                // then skips both the final flush and the restart.
                try { Work_Hub.Helpers.SyncEngine.Instance.Stop(); syncStopped = true; } catch { }
                if (syncStopped)
                    AppendLog(_language == 0 ? "⏸️ إيقاف المزامنة الدورية مؤقتاً أثناء الاستيراد" : "⏸️ Auto-sync paused during import");

                EnsureEmployeesSchema();

                string aiProvider = _language == 0 ? "الذكاء الاصطناعي" : "AI";
                // A prepared file turns AI off even when a key is configured.
                bool hasAiKey = !preparedFile && EmployeeImportAI.HasApiKey;

                AppendLog(_language == 0 ? "🚀 بدء عملية الاستيراد..." : "🚀 Starting import...");
                AppendLog(preparedFile
                    ? (_language == 0 ? "📋 ملف مُجهَّز — معالجة مباشرة بدون ذكاء اصطناعي" : "📋 Prepared file — direct processing, no AI")
                    : hasAiKey ? (_language == 0 ? $"🤖 AI مفعّل ({aiProvider})  " : $"🤖 AI enabled ({aiProvider})  ")
                    : (_language == 0 ? $"⚠️ مفتاح {aiProvider} غير مضبوط — سيتم الاستيراد بدون AI" : $"⚠️ {aiProvider} API key not set — proceeding without AI"));

                // The AI component's log callback is routed through the Dispatcher so that
                // messages raised off the UI thread can update the log; it is reset to null in
                // finally.
                EmployeeImportAI.OnLog = (msg) =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        AppendLog(msg);
                    }));
                };

                if (hasAiKey)
                {
                    AppendLog(_language == 0 ? $"🔌 اختبار الاتصال بـ {aiProvider}..." : $"🔌 Testing {aiProvider} connection...");
                    // On a failed test, the user chooses between continuing without AI and
                    // cancelling. Cancelling returns from inside the try, so the finally block
                    // still restores sync and buttons.
                    if (!await EmployeeImportAI.TestConnectionAsync())
                    {
                        var choice = MessageBox.Show(
                            _language == 0
                                ? $"⚠️ {aiProvider} لا يرد.\n\nالسبب:\n{EmployeeImportAI.LastError}\n\nأتكمل الاستيراد بالمعالجة المباشرة (بدون AI)؟"
                                : $"⚠️ {aiProvider} is not responding.\n\nReason:\n{EmployeeImportAI.LastError}\n\nContinue with direct processing (no AI)?",
                            _language == 0 ? "الـ AI غير متاح" : "AI unavailable",
                            MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        if (choice != MessageBoxResult.Yes)
                        {
                            AppendLog(_language == 0 ? "⛔ تم إلغاء الاستيراد" : "⛔ Import cancelled");
                            return;
                        }
                        // From here on the run behaves exactly as if no key were configured.
                        hasAiKey = false;
                        AppendLog(_language == 0 ? "↪️ متابعة بدون AI (معالجة مباشرة)" : "↪️ Continuing without AI (direct processing)");
                    }
                    else
                    {
                        AppendLog(_language == 0 ? $"   ✓ {aiProvider} متصل وبيرد" : $"   ✓ {aiProvider} connected");
                    }
                }

                if (deleteAll)
                {
                    await DeleteAllEmployeeDataAsync();
                    // ارفع الحذف للسيرفر قبل إعادة الإدراج
                    await FlushSyncPushAsync();
                }

                await ProcessFileAsync(_filePath, hasAiKey);

                // العقود تُشتق من بيانات الموظفين المستوردة (إنشاء + تحديث)
                try
                {
                    // Runs on a worker thread to keep the UI responsive. A failure here is only
                    // logged and is not added to _errors, so the import is still reported as
                    // complete.
                    var (cCreated, cUpdated) = await System.Threading.Tasks.Task.Run(() => ContractsFromEmployees.CreateAndRefresh(_syncService));
                    if (cCreated + cUpdated > 0)
                        AppendLog(_language == 0
                            ? $"📄 العقود من بيانات الملف: أُنشئ {cCreated}، وحُدّث {cUpdated}"
                            : $"📄 Contracts from the file data: {cCreated} created, {cUpdated} updated");
                }
                catch (Exception cex) { AppendLog("⚠️ " + cex.Message); }

                AppendLog(_language == 0
                    ? $"\n🏁 اكتمل الاستيراد — تم: {_importedRows} | متخطَّى (موجود مسبقاً): {_skippedRows} | أخطاء: {_errors} | بيانات أساسية: {_newLookups}"
                    : $"\n🏁 Import done — imported: {_importedRows} | skipped (already exist): {_skippedRows} | errors: {_errors} | new lookups: {_newLookups}");

                UpdateStats();
                UpdateStatus(_language == 0 ? $"✅ تم {_importedRows} موظف" : $"✅ {_importedRows} employees imported", true);
            }
            catch (Exception ex) { AppendLog("❌ " + ex.Message); UpdateStatus(ex.Message, false); }
            finally
            {
                EmployeeImportAI.OnLog = null;
                // تأكد إن التغييرات المعلّقة اترفعت للسيرفر قبل ما نشغّل المزامنة الدورية تاني
                if (syncStopped) { await FlushSyncPushAsync(); }
                if (syncStopped)
                {
                    try { Work_Hub.Helpers.SyncEngine.Instance.Start(30, 5); } catch { }
                    AppendLog(_language == 0 ? "▶️ إعادة تشغيل المزامنة الدورية" : "▶️ Auto-sync resumed");
                }
                // The buttons are re-enabled regardless of plan; the plan check inside the handler
                // still blocks a disallowed import.
                btnImport.IsEnabled = true; btnSelectFile.IsEnabled = true; btnDownloadTemplate.IsEnabled = true;
            }
        }

        /// <summary>رفع التغييرات المعلّقة للسيرفر لحد ما تخلص أو تقف عن التقدّم.</summary>
        private async System.Threading.Tasks.Task FlushSyncPushAsync(int maxLoops = 600)
        {
            if (_syncService == null) return;
            try
            {
                int pendingNow = Work_Hub.Data.DatabaseHelper.ExecuteScalar<int>(
                    "SELECT COUNT(*) FROM local_change WHERE is_synced = '0' AND retry_count < 5");
                // Nothing pending means no log entry and no push at all.
                if (pendingNow <= 0) return;
                AppendLog(_language == 0
                    ? $"📤 رفع {pendingNow} تغيير للسيرفر قبل المتابعة..."
                    : $"📤 Pushing {pendingNow} pending changes to server...");
                int lastPending = pendingNow;
                int stuck = 0;
                for (int i = 0; i < maxLoops; i++)
                {
                    await Work_Hub.Helpers.SyncEngine.Instance.PushNow();
                    pendingNow = Work_Hub.Data.DatabaseHelper.ExecuteScalar<int>(
                        "SELECT COUNT(*) FROM local_change WHERE is_synced = '0' AND retry_count < 5");
                    if (pendingNow <= 0) break;
                    // A drop in the count resets the stall counter; an equal or higher count adds
                    // one, and the fifth stall in a row ends the loop.
                    if (pendingNow >= lastPending) { if (++stuck >= 5) break; } else { stuck = 0; }
                    lastPending = pendingNow;
                    // A progress line is logged every 20 iterations (i = 19, 39, ...).
                    if (i % 20 == 19) AppendLog(_language == 0 ? $"   📤 متبقى {pendingNow} تغيير..." : $"   📤 {pendingNow} changes left...");
                }
                AppendLog(pendingNow <= 0
                    ? (_language == 0 ? "   ✓ السيرفر متطابق مع المحلى" : "   ✓ Server in sync")
                    : (_language == 0 ? $"   ⚠️ متبقٍّ {pendingNow} تغيير — وستتزامن تلقائياً لاحقاً" : $"   ⚠️ {pendingNow} changes remain — will sync later"));
            }
            catch { }
        }

        /// <summary>
        /// Deletes all employees and their dependent rows, then the lookup tables, on a worker
        /// thread. When sync is active, each row's key is recorded with TrackDelete before the rows
        /// are removed, because the keys can only be read while the rows still exist.
        /// </summary>
        private async Task DeleteAllEmployeeDataAsync()
        {
            AppendLog(_language == 0
                ? "🗑️ جارى حذف كل بيانات الموظفين والبيانات الأساسية قبل الاستيراد..."
                : "🗑️ Deleting all employee data and lookups before import...");
            int empCount = 0;
            await Task.Run(() =>
            {
                try
                {
                    // مع مزامنة مفعّلة: نسجّل الحذفات في سجل التغييرات ليتزامن مع السيرفر.
                    if (_syncService != null)
                    {
                        // Employees are tracked by Id plus emp_code; the dependent tables below
                        // are tracked with Id 0 and their own code column.
                        DataTable emps = DatabaseHelper.ExecuteQuery("SELECT Id, emp_code FROM employees");
                        empCount = emps.Rows.Count;
                        foreach (DataRow d in emps.Rows)
                        {
                            _syncService.TrackDelete("employees", Convert.ToInt32(d["Id"]),
                                new { emp_code = d["emp_code"]?.ToString() ?? "" });
                        }

                        DataTable alw = DatabaseHelper.ExecuteQuery("SELECT code FROM employee_allowances");
                        foreach (DataRow d in alw.Rows)
                        {
                            _syncService.TrackDelete("employee_allowances", 0,
                                new { code = Convert.ToInt32(d["code"]) });
                        }

                        try
                        {
                            // Increment tracking has its own try, so a failure here does not stop
                            // the allowance and employee deletions that follow.
                            DataTable incs = DatabaseHelper.ExecuteQuery("SELECT increment_code FROM salary_increments");
                            foreach (DataRow d in incs.Rows)
                            {
                                _syncService.TrackDelete("salary_increments", 0,
                                    new { increment_code = d["increment_code"]?.ToString() ?? "" });
                            }
                        }
                        catch { }
                    }
                    else
                    {
                        // المزامنة مقفولة: بس نعدّ (للسجل) بدون تتبّع، والمسح يكون من المحلي فقط
                        empCount = DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM employees");
                    }
                }
                catch (Exception) { throw; }

                // امسح جداول الموظفين مباشرة
                //    allowances/leaves/increments → employees → sponsors/lookups (لازم بعد الموظفين)
                DatabaseHelper.ExecuteNonQuery("DELETE FROM employee_allowances");
                // Failures deleting leave info or increments are ignored silently, unlike lookup
                // tables, whose failures are collected as warnings.
                try { DatabaseHelper.ExecuteNonQuery("DELETE FROM employee_leave_info"); } catch { }
                try { DatabaseHelper.ExecuteNonQuery("DELETE FROM salary_increments"); } catch { }
                // Employees are deleted after their allowances, leave info and increments, and
                // before the lookup tables they reference.
                DatabaseHelper.ExecuteNonQuery("DELETE FROM employees");

                // احذف البيانات الأساسية (كفلاء/تأمين/أقسام/شركات/مسميات/درجات/مؤهلات/جنسيات/حالة اجتماعية/فصيلة/دول/مدن)
                var lookupTables = new[] { "sponsors", "insurance_companies", "departments", "subsidiaries",
                                           "job_titles", "job_grades", "qualifications", "nationalities", "marital_status", "blood_types" };
                // These two tables are deleted locally only; no TrackDelete entries are recorded
                // for them.
                var lookupTablesNoCode = new[] { "countries", "cities" };
                foreach (var table in lookupTables)
                {
                    try
                    {
                        if (_syncService != null)
                        {
                            DataTable dt = DatabaseHelper.ExecuteQuery($"SELECT code FROM {table}");
                            foreach (DataRow d in dt.Rows)
                            {
                                _syncService.TrackDelete(table, 0, new { code = d["code"]?.ToString() ?? "" });
                            }
                        }
                        // Each lookup table has its own try, so one failing table is logged as a
                        // warning and the remaining tables are still cleared.
                        DatabaseHelper.ExecuteNonQuery($"DELETE FROM {table}");
                    }
                    catch (Exception ex) { _deleteAllWarnings.Add($"{table}: {ex.Message}"); }
                }
                foreach (var table in lookupTablesNoCode)
                {
                    try { DatabaseHelper.ExecuteNonQuery($"DELETE FROM {table}"); }
                    catch (Exception ex) { _deleteAllWarnings.Add($"{table}: {ex.Message}"); }
                }
            });
            // Read after the await, back on the UI thread, then cleared so warnings do not carry
            // over to the next run.
            foreach (var w in _deleteAllWarnings) AppendLog(_language == 0 ? $"   ⚠️ تعذّر حذف {w}" : $"   ⚠️ Could not delete {w}");
            _deleteAllWarnings.Clear();
            AppendLog(_language == 0
                ? $"   ✓ تم حذف {empCount} موظف وكل البيانات المرتبطة + البيانات الأساسية (كفلاء/تأمين/أقسام/مسميات/جنسيات...)"
                : $"   ✓ Deleted {empCount} employees, all related data + lookups (sponsors/insurance/departments/titles/nationalities...)");
        }
    }
}
