using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Tools
{
    /// <summary>
    /// الصيانة والفحص: أحجام الجداول، الفهارس المجزّأة وإصلاحها مع الإحصائيات (PerfMaintenance)،
    /// الفهارس الناقصة (PerfAdvisor)، سجل المعاملات (LogSizeGuard)، وسجل المزامنة local_change (LocalChangeCompactor).
    /// </summary>
    public class MaintenancePage : ToolPageBase
    {
        private const string Module = "settings", Form = "MaintenanceForm";
        private readonly DataGrid _dg = MakeGrid(260);
        private readonly TextBox _log = new TextBox { IsReadOnly = true, TextWrapping = TextWrapping.Wrap, Height = 150, FlowDirection = FlowDirection.LeftToRight,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto, FontFamily = new System.Windows.Media.FontFamily("Consolas") };
        private readonly TextBlock _lblLastRun = Label("");
        private readonly List<Button> _actions = new List<Button>();
        private bool _busy;

        public MaintenancePage()
            : base("🧰", "#0F766E", "الصيانة والفحص", "Maintenance & Health", "سرعة قاعدة البيانات وحجمها", "Database speed and size")
        {
            // Without access the constructor stops here. No buttons are built and the Loaded
            // handler is never attached.
            if (!PermissionGate.RequireAccess(this, Module, Form)) return;
            bool canEdit = PermissionGate.CanEditScreen(Module, Form);

            var check = new WrapPanel();
            check.Children.Add(Btn(Ar ? "📊 أحجام الجداول" : "📊 Table sizes", "#2563EB", async (s, e) => await Run(ShowTableSizes)));
            check.Children.Add(Btn(Ar ? "🧩 الفهارس المجزّأة" : "🧩 Fragmented indexes", "#2563EB", async (s, e) => await Run(ShowFragmented)));
            check.Children.Add(Btn(Ar ? "💡 الفهارس الناقصة" : "💡 Missing indexes", "#2563EB", async (s, e) => await Run(ShowMissing)));
            Body.Children.Add(Section(Ar ? "الفحص" : "Check"));
            Body.Children.Add(check);

            var fix = new WrapPanel();
            fix.Children.Add(Btn(Ar ? "🛠 إصلاح الفهارس والإحصائيات" : "🛠 Fix indexes and statistics", "#16A34A", async (s, e) => await Run(FixIndexes)));
            fix.Children.Add(Btn(Ar ? "➕ إنشاء الفهارس المقترحة" : "➕ Build suggested indexes", "#16A34A", async (s, e) => await Run(BuildMissing)));
            fix.Children.Add(Btn(Ar ? "📉 ضبط سجل المعاملات" : "📉 Limit the transaction log", "#D97706", async (s, e) => await Run(LimitLog)));
            fix.Children.Add(Btn(Ar ? "🧹 تنظيف سجل المزامنة" : "🧹 Compact the sync log", "#D97706", async (s, e) => await Run(CompactSyncLog)));
            // The repair buttons appear only with edit rights, but they are still collected below.
            // Run toggles them either way.
            if (canEdit) { Body.Children.Add(Section(Ar ? "الصيانة" : "Maintenance")); Body.Children.Add(fix); }
            // Buttons from both panels are collected so Run can disable every action during an
            // operation.
            foreach (var p in new[] { check, fix }) _actions.AddRange(p.Children.OfType<Button>());

            Body.Children.Add(_lblLastRun);
            Body.Children.Add(_dg);
            Body.Children.Add(Label(Ar ? "السجل" : "Log"));
            Body.Children.Add(_log);
            Loaded += async (s, e) => await Run(ShowLastRun);
        }

        /// <summary>
        /// Falls back to "Work_Hub" when App.DatabaseName is null, empty or whitespace.
        /// </summary>
        private static string Db => string.IsNullOrWhiteSpace(App.DatabaseName) ? "Work_Hub" : App.DatabaseName;

        /// <summary>
        /// Same server and credentials, but the master catalog. LimitLog passes this plus the
        /// database name, and the connection opened by Run goes unused there.
        /// </summary>
        private static string MasterConn()
        {
            var b = new SqlConnectionStringBuilder(App.ConnectionString) { InitialCatalog = "master" };
            return b.ConnectionString;
        }

        /// <summary>ينفّذ العملية فى الخلفية على اتصال مفتوح، زر واحد فى كل مرة.</summary>
        private async Task Run(Func<SqlConnection, DataTable> work)
        {
            // Guards against a second click while work is running. _busy is set on the UI thread
            // before the await, so the buttons need not be disabled yet for this to hold.
            if (_busy) return;
            _busy = true; _actions.ForEach(b => b.IsEnabled = false);
            Msg(Ar ? "⏳ جاري التنفيذ..." : "⏳ Working...", true);
            try
            {
                // The work runs on a thread-pool thread with its own connection, opened and
                // disposed per call. Anything it does to controls must go through Dispatcher, as
                // Log and ShowLastRun do.
                var table = await Task.Run(() =>
                {
                    using var conn = new SqlConnection(App.ConnectionString);
                    conn.Open();
                    return work(conn);
                });
                // A null result leaves the grid showing its previous table. ShowLastRun, LimitLog
                // and CompactSyncLog return null.
                if (table != null) _dg.ItemsSource = table.DefaultView;
                Msg(Ar ? "✅ تم" : "✅ Done", true);
            }
            catch (Exception ex) { Log("⚠️ " + ex.Message); Msg(ex.Message, false); }
            finally { _busy = false; _actions.ForEach(b => b.IsEnabled = true); }
        }

        /// <summary>
        /// Callable from the background worker. Invoke blocks the worker until the line is appended
        /// on the UI thread.
        /// </summary>
        private void Log(string line) => Dispatcher.Invoke(() => { _log.AppendText($"[{DateTime.Now:HH:mm:ss}] {line}\n"); _log.ScrollToEnd(); });

        /// <summary>
        /// Every column keeps DataTable's default string type. Values are passed preformatted, e.g.
        /// 1234 as "1,234" with N0.
        /// </summary>
        private DataTable Table(params string[] headers)
        {
            var t = new DataTable();
            foreach (var h in headers) t.Columns.Add(h);
            return t;
        }

        private DataTable ShowLastRun(SqlConnection conn)
        {
            var last = PerfMaintenance.LastRun(conn);
            // LastRun returning DateTime.MinValue means no run has been recorded.
            string txt = last == DateTime.MinValue ? (Ar ? "لم تُشغَّل بعد" : "never") : last.ToString("yyyy-MM-dd HH:mm");
            Dispatcher.Invoke(() => _lblLastRun.Text = (Ar ? "آخر صيانة: " : "Last maintenance: ") + txt);
            return null;
        }

        private DataTable ShowTableSizes(SqlConnection conn)
        {
            var t = Ar ? Table("الجدول", "الصفوف", "الحجم (ميغابايت)") : Table("Table", "Rows", "Size (MB)");
            foreach (var x in PerfMaintenance.TopTables(conn, 30)) t.Rows.Add(x.Name, x.Rows.ToString("N0"), x.Mb.ToString("N1"));
            Log((Ar ? "أحجام الجداول: " : "Table sizes: ") + t.Rows.Count);
            return t;
        }

        private DataTable ShowFragmented(SqlConnection conn)
        {
            var t = Ar ? Table("الجدول", "الفهرس", "التجزئة ٪", "الصفحات", "الإجراء") : Table("Table", "Index", "Fragmentation %", "Pages", "Action");
            // Heavy rows are labelled REBUILD and the rest REORGANIZE, matching what FixIndexes is
            // described as doing.
            foreach (var f in PerfMaintenance.Fragmented(conn))
                t.Rows.Add(f.Table, f.Index, f.Percent.ToString("F0"), f.Pages.ToString("N0"), f.Heavy ? "REBUILD" : "REORGANIZE");
            Log((Ar ? "فهارس تحتاج صيانة: " : "Indexes needing maintenance: ") + t.Rows.Count);
            return t;
        }

        private DataTable ShowMissing(SqlConnection conn)
        {
            var t = Ar ? Table("الجدول", "الفهرس المقترح", "مرات البحث", "التحسين ٪", "ملاحظة") : Table("Table", "Suggested index", "Seeks", "Impact %", "Note");
            foreach (var c in PerfAdvisor.Scan(conn))
                t.Rows.Add(c.Table, c.IndexName, c.Seeks.ToString("N0"), c.Impact.ToString("F0"), c.Big ? (Ar ? "جدول ضخم — يدوياً" : "large table — manual") : c.Reason);
            Log((Ar ? "فهارس مقترحة: " : "Suggested indexes: ") + t.Rows.Count);
            return t;
        }

        /// <summary>
        /// The order matters: defragment, update statistics, stamp the run time, refresh the label,
        /// then rescan. The grid therefore shows what is still fragmented after the fix.
        /// </summary>
        private DataTable FixIndexes(SqlConnection conn)
        {
            int n = PerfMaintenance.FixFragmentation(conn, Log);
            PerfMaintenance.UpdateStats(conn, Log);
            PerfMaintenance.StampNow(conn);
            Log((Ar ? "فهارس تم إصلاحها: " : "Indexes fixed: ") + n);
            ShowLastRun(conn);
            // Returning the fresh scan replaces the grid contents.
            return ShowFragmented(conn);
        }

        private DataTable BuildMissing(SqlConnection conn)
        {
            int n = PerfAdvisor.AutoRound(conn, Log);
            Log((Ar ? "فهارس أُنشئت: " : "Indexes built: ") + n);
            return ShowMissing(conn);
        }

        private DataTable LimitLog(SqlConnection conn)
        {
            // The outcome text comes back from LogSizeGuard and is only logged. An exception
            // reaches Run's catch instead.
            string outcome = LogSizeGuard.Ensure(MasterConn(), Db);
            Log((Ar ? "سجل المعاملات: " : "Transaction log: ") + outcome);
            return null;
        }

        private DataTable CompactSyncLog(SqlConnection conn)
        {
            // Uses its own connection string rather than the connection Run opened.
            string outcome = LocalChangeCompactor.Run(App.ConnectionString);
            Log((Ar ? "سجل المزامنة: " : "Sync log: ") + outcome);
            return null;
        }

        protected override List<(string, string)> HelpSections() => Ar
            ? new List<(string, string)>
            {
                ("ما هذه الشاشة؟", "فحص قاعدة البيانات وصيانتها عند بطء البرنامج أو كبر حجمه. الصيانة تعمل أيضاً تلقائياً مرة أسبوعياً."),
                ("الفحص", "أحجام الجداول: أكبر الجداول بالصفوف والمساحة. الفهارس المجزّأة: ما زادت تجزئته عن 10٪. الفهارس الناقصة: ما سجّله SQL Server من فهارس كانت ستسرّع الاستعلامات."),
                ("الإصلاح", "إصلاح الفهارس: REORGANIZE للمتوسط وREBUILD لما فوق 30٪ ثم تحديث الإحصائيات. إنشاء الفهارس المقترحة يستثنى الجداول الضخمة."),
                ("السجلات", "ضبط سجل المعاملات يحوّل القاعدة إلى نموذج SIMPLE ويقلّص السجل ما لم تكن هناك نسخ احتياطية للسجل. تنظيف سجل المزامنة يحذف ما تمت مزامنته منذ أكثر من 3 أيام."),
                ("متى؟", "يُفضّل التشغيل خارج أوقات العمل؛ بعض العمليات قد تستغرق دقائق على القواعد الكبيرة.")
            }
            : new List<(string, string)>
            {
                ("What is this screen?", "Checks and maintains the database when the program gets slow or large. Maintenance also runs automatically once a week."),
                ("Check", "Table sizes: the largest tables by rows and space. Fragmented indexes: those over 10% fragmented. Missing indexes: indexes SQL Server recorded that would speed up queries."),
                ("Fix", "Fix indexes: REORGANIZE for medium, REBUILD above 30%, then update statistics. Building suggested indexes skips large tables."),
                ("Logs", "Limiting the transaction log switches the database to the SIMPLE model and shrinks the log unless log backups exist. Compacting the sync log deletes what was synced more than 3 days ago."),
                ("When?", "Best run outside working hours; some operations can take minutes on large databases.")
            };
    }
}
