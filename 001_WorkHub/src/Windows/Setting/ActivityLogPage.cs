/*
 * Lists what users added, changed or deleted, filtered by user, date range, action and table name.
 * LoadAsync runs when the page loads and whenever Show is pressed. It reads the filters and first
 * asks ActivityLog.PullAsync for the company-wide log. When that returns null, it falls back to a
 * query on the local user_activity_log table with the same filters. Both paths fill the same seven
 * positional columns, so the grid binds either result. The user list is read once in the
 * constructor from the pass table, leaving out rows marked deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Windows.Setting
{
    /// <summary>
    /// سجل النشاط: عمليات المستخدمين (إضافة/تعديل/حذف/اعتماد...) من ActivityLog — سجل الشركة من السيرفر،
    /// وعند تعذّر الاتصال سجل هذا الجهاز (user_activity_log المحلى).
    /// </summary>
    public class ActivityLogPage : ToolPageBase
    {
        /// <summary>
        /// Items are KeyValuePair&lt;int,string&gt;, so the combo shows Value and SelectedValue
        /// yields the integer user code, with 0 meaning all users.
        /// </summary>
        private readonly ComboBox _cmbUser = new ComboBox { Height = 30, MinWidth = 170, DisplayMemberPath = "Value", SelectedValuePath = "Key" };
        /// <summary>
        /// Index 0 is the "all actions" entry; LoadAsync turns it into an empty filter and the
        /// other entries into their literal INSERT, UPDATE or DELETE text.
        /// </summary>
        private readonly ComboBox _cmbAction = new ComboBox { Height = 30, MinWidth = 120 };
        /// <summary>
        /// By default the range runs from seven days ago to today.
        /// </summary>
        private readonly DatePicker _dpFrom = new DatePicker { Width = 130, SelectedDate = DateTime.Today.AddDays(-7) };
        private readonly DatePicker _dpTo = new DatePicker { Width = 130, SelectedDate = DateTime.Today };
        /// <summary>
        /// Stays left-to-right whatever the page language, since the value is matched against table
        /// names in the log.
        /// </summary>
        private readonly TextBox _txtEntity = new TextBox { Height = 30, Width = 150, VerticalContentAlignment = VerticalAlignment.Center, FlowDirection = FlowDirection.LeftToRight };
        private readonly DataGrid _dg = MakeGrid(380);

        public ActivityLogPage()
            : base("📋", "#0EA5E9", "سجل النشاط", "Activity Log", "من أضاف أو عدّل أو حذف ومتى", "Who added, changed or deleted what, and when")
        {
            // When access is refused the constructor stops here, so no filters, grid or Loaded
            // handler are added and nothing is ever loaded.
            if (!PermissionGate.RequireAccess(this, "settings", "ActivityLogForm")) return;

            // The first entry, with key 0, is the "all users" choice that both the server call and
            // the local SQL treat as no user filter.
            var users = new List<KeyValuePair<int, string>> { new(0, Ar ? "كل المستخدمين" : "All users") };
            try
            {
                // The is_deleted value is turned into lower-case text, so both a 1 and 'true'
                // exclude a row while NULL counts as '0' and keeps it; rows whose code is not an
                // integer are skipped.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    "SELECT code, name FROM pass WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') ORDER BY name").Rows)
                    if (int.TryParse(r["code"]?.ToString(), out int c)) users.Add(new(c, r["name"]?.ToString() ?? ""));
            }
            catch { }
            _cmbUser.ItemsSource = users; _cmbUser.SelectedIndex = 0;
            _cmbAction.Items.Add(Ar ? "كل العمليات" : "All actions");
            foreach (var a in new[] { "INSERT", "UPDATE", "DELETE" }) _cmbAction.Items.Add(a);
            _cmbAction.SelectedIndex = 0;

            var filters = new WrapPanel();
            void Add(string label, FrameworkElement el)
            {
                filters.Children.Add(Themed(new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 4, 0) }, "LabelForegroundBrush"));
                el.Margin = new Thickness(0, 3, 8, 3); filters.Children.Add(el);
            }
            Add(Ar ? "المستخدم" : "User", _cmbUser);
            Add(Ar ? "من" : "From", _dpFrom);
            Add(Ar ? "إلى" : "To", _dpTo);
            Add(Ar ? "العملية" : "Action", _cmbAction);
            Add(Ar ? "الجدول" : "Table", _txtEntity);
            filters.Children.Add(Btn(Ar ? "🔍 عرض" : "🔍 Show", "#2563EB", async (s, e) => await LoadAsync()));
            Body.Children.Add(filters);
            Body.Children.Add(_dg);
            // Loaded can fire again each time the page re-enters the visual tree, and each time
            // the log reloads with the current filters.
            Loaded += async (s, e) => await LoadAsync();
        }

        private async Task LoadAsync()
        {
            // SelectedValue is null when nothing is selected, which falls back to 0, meaning all
            // users.
            int user = _cmbUser.SelectedValue is int u ? u : 0;
            string action = _cmbAction.SelectedIndex > 0 ? _cmbAction.SelectedItem?.ToString() ?? "" : "";
            string entity = (_txtEntity.Text ?? "").Trim();
            // Either picker may be cleared by the user; the server call receives the nulls as they
            // are, while the local query substitutes defaults.
            DateTime? from = _dpFrom.SelectedDate, to = _dpTo.SelectedDate;
            Msg(Ar ? "⏳ جاري التحميل..." : "⏳ Loading...", true);

            var dt = new DataTable();
            // Both data paths add values by position in this order: date, action, table, record,
            // details, user, computer.
            foreach (var h in Ar ? new[] { "التاريخ", "العملية", "الجدول", "السجل", "التفاصيل", "المستخدم", "الجهاز" }
                                 : new[] { "Date", "Action", "Table", "Record", "Details", "User", "Computer" })
                dt.Columns.Add(h);

            // A user of 0 is sent as null to mean everyone; a null result is the only thing that
            // triggers the local fallback, so an empty but non-null list just shows "0 actions".
            var list = await ActivityLog.PullAsync(user > 0 ? user : null, from, to, action, entity);
            if (list != null)
            {
                foreach (var x in list) dt.Rows.Add(x.Date, x.Action, x.Entity, x.EntityCode, x.Details, x.User, x.Pc);
                _dg.ItemsSource = dt.DefaultView;
                Msg(Ar ? $"{list.Count} عملية (سجل الشركة)" : $"{list.Count} action(s) (company log)", true);
                return;
            }

            // لا اتصال بالسيرفر: سجل هذا الجهاز
            string err = ActivityLog.LastPullError;
            try
            {
                // The end bound is the day after the "to" date, so with "to" on the 10th @t is
                // midnight on the 11th and everything logged during the 10th passes "log_date <
                // @t"; empty action or table strings disable those filters.
                var p = new Dictionary<string, object>
                {
                    ["@u"] = user, ["@a"] = action, ["@e"] = entity,
                    ["@f"] = (from ?? new DateTime(2000, 1, 1)).Date, ["@t"] = (to ?? DateTime.Today).Date.AddDays(1)
                };
                // The SELECT runs only when the table exists; style 120 cut to 16 characters gives
                // the time to the minute, and only the newest 500 matching rows are returned.
                var local = DatabaseHelper.ExecuteQuery(@"
                    IF OBJECT_ID('user_activity_log','U') IS NOT NULL
                    SELECT TOP 500 CONVERT(VARCHAR(16), log_date, 120) AS d, action, entity, entity_code, ISNULL(details,'') AS details, user_name, pc_nm
                    FROM user_activity_log
                    WHERE log_date >= @f AND log_date < @t AND (@u = 0 OR user_code = @u)
                      AND (@a = '' OR action = @a) AND (@e = '' OR entity = @e)
                    ORDER BY log_date DESC", p);
                // ItemArray holds the seven selected columns in the same order as the grid's
                // columns.
                foreach (DataRow r in local.Rows) dt.Rows.Add(r.ItemArray);
            }
            catch { }
            _dg.ItemsSource = dt.DefaultView;
            Msg((Ar ? $"تعذّر جلب سجل الشركة ({err}) — يُعرض سجل هذا الجهاز: {dt.Rows.Count}"
                    : $"Could not load the company log ({err}) — showing this computer's log: {dt.Rows.Count}"), false);
        }

        /// <summary>
        /// Each tuple is a heading and its text, chosen by page language like every other label
        /// here.
        /// </summary>
        protected override List<(string, string)> HelpSections() => Ar
            ? new List<(string, string)>
            {
                ("ما هذه الشاشة؟", "تعرض ما قام به المستخدمون: كل إضافة وتعديل وحذف يُسجَّل تلقائياً، ومعه عمليات الاعتماد والرفض والإلغاء والنسخ الاحتياطى."),
                ("المصدر", "يُنسخ كل سجل إلى سيرفر الشركة، فتظهر هنا عمليات كل الأجهزة. إذا تعذّر الاتصال يُعرض سجل هذا الجهاز فقط."),
                ("التصفية", "اختر المستخدم والفترة، والعملية (INSERT / UPDATE / DELETE)، أو اكتب اسم الجدول (مثل employees) ثم اضغط «عرض». يُعرض آخر 500 عملية.")
            }
            : new List<(string, string)>
            {
                ("What is this screen?", "Shows what users did: every add, change and delete is logged automatically, along with approvals, rejections, cancellations and backups."),
                ("Source", "Each entry is copied to the company server, so actions from all computers show here. Without a connection, only this computer's log is shown."),
                ("Filtering", "Choose the user and period, the action (INSERT / UPDATE / DELETE), or type a table name (such as employees), then press «Show». The latest 500 actions are shown.")
            };
    }
}
