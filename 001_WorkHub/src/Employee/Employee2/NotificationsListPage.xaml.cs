/*
 * A page that lists notifications sent to employees and lets the user recall them. Rows come from
 * the local notifications table. Replies to those notifications come from the server, are matched
 * to rows afterwards, and are shown in the grid. `_all` holds every loaded row. `ApplyFilter`
 * builds the grid's collection from `_all` using the type filter, the search text and the
 * replied-only toggle, and `UpdateStats` counts over the full `_all`. The constructor must load
 * employee names before `LoadData`, and `LoadData` starts `LoadRepliesAsync` without awaiting it.
 * The table is therefore usable before replies arrive, and `_repliesLoaded` decides whether reply
 * counts and details can be shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee2
{
    public partial class NotificationsListPage : System.Windows.Controls.UserControl, IThemeable
    {
        /// <summary>
        /// Value 0 selects Arabic text and right-to-left layout, and any other value selects
        /// English. It is read once here, so an open page keeps its language even if `App.Language`
        /// changes later.
        /// </summary>
        private readonly int    _language;
        /// <summary>
        /// Every non-deleted notification from the last `LoadData`, newest first. Filtering,
        /// statistics, reply matching and recall all read from this list.
        /// </summary>
        private List<NotifRow>                 _all = new();
        /// <summary>
        /// Replaced by a new collection on every `ApplyFilter` rather than edited in place.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<NotifRow> _filtered = new();
        /// <summary>
        /// Maps a trimmed employee code to the employee's name in the current language, for example
        /// "E12" to its full name.
        /// </summary>
        private Dictionary<string, string>     _empNames = new();
        /// <summary>
        /// Kept in sync by `ApplyTheme`.
        /// </summary>
        private bool _isDarkMode;
        public NotificationsListPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            ApplyTheme(_isDarkMode);
            // The theme is applied before this check. If read permission is denied, the
            // constructor returns before any text, names or rows are loaded.
            if (!Work_Hub.Services.PermissionGate.CanRead("employees")) { Work_Hub.Services.PermissionGate.DenyAndClose(this); return; }
            ApplyLanguage();
            // Must run before `LoadData`, because each row's recipient text is built once from
            // `_empNames` when the row is created.
            LoadEmployeeNames();
            LoadFilterTypes();
            LoadData();
        }

        /// <summary>
        /// Sets layout direction and every fixed caption. Per-row text such as type and status is
        /// localized separately when rows are built.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection    = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text    = "الإشعارات المرسلة";
                txtPageSubtitle.Text = "عرض كل الإشعارات الى تم إرسالها للموظفين";
                btnNew.Content       = "+ جديد";
                btnRecall.Content    = "↩ استرجاع";
                btnRecall.ToolTip    = "حدد إشعاراً أو أكثر ثم اضغط للاسترجاع";
                lblStatTotal.Text    = "الإجمالى";
                lblStatRead.Text     = "مقروءة";
                lblStatUnread.Text   = "غير مقروءة";
                lblStatReplied.Text  = "تم الرد";
                bdStatReplied.ToolTip= "اضغط لعرض الإشعارات التى ردّ عليها الموظفون فقط — دبل كليك على الصف يعرض الرسالة والرد كاملين";
                colReply.Header      = "الرد";
                colReplyDate.Header  = "تاريخ الرد";
                lblFilterType.Text   = "النوع:";
                lblSearch.Text       = "بحث:";
                colId.Header         = "رقم";
                colTitle.Header      = "العنوان";
                colMessage.Header    = "الرسالة";
                colType.Header       = "النوع";
                colRecipient.Header  = "المستلم";
                colDate.Header       = "تاريخ الإرسال";
                colStatus.Header     = "الحالة";
                lblEmpty.Text        = "لا توجد إشعارات مرسلة";
                lblEmptySub.Text     = "ابدأ بإرسال إشعار للموظفين من الزرار أعلى";
                txtStatus.Text       = "جاهز";
            }
            else
            {
                FlowDirection    = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text    = "Sent Notifications";
                txtPageSubtitle.Text = "View all notifications sent to employees";
                btnNew.Content       = "+ New";
                btnRecall.Content    = "↩ Recall";
                btnRecall.ToolTip    = "Select one or more notifications, then click to recall";
                lblStatTotal.Text    = "Total";
                lblStatRead.Text     = "Read";
                lblStatUnread.Text   = "Unread";
                lblStatReplied.Text  = "Replied";
                bdStatReplied.ToolTip= "Click to show only notifications the employees replied to — double-click a row to see the full message and reply";
                colReply.Header      = "Reply";
                colReplyDate.Header  = "Reply Date";
                lblFilterType.Text   = "Type:";
                lblSearch.Text       = "Search:";
                colId.Header         = "ID";
                colTitle.Header      = "Title";
                colMessage.Header    = "Message";
                colType.Header       = "Type";
                colRecipient.Header  = "Recipient";
                colDate.Header       = "Sent Date";
                colStatus.Header     = "Status";
                lblEmpty.Text        = "No notifications sent";
                lblEmptySub.Text     = "Start by sending a notification from the button above";
                txtStatus.Text       = "Ready";
            }
        }

        private void LoadEmployeeNames()
        {
            // Any error is swallowed and the map is left as it was. Recipients then show only
            // their code.
            try
            {
                // Only one of these two fixed column names is placed into the query text.
                string nameField = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, {nameField} AS nm FROM employees  ");
                // Cleared so the map reflects only this query's result.
                _empNames.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    var code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    var nm   = r["nm"]?.ToString() ?? "";
                    // Blank codes are skipped. A duplicate code keeps the name from the last row
                    // read.
                    if (!string.IsNullOrEmpty(code)) _empNames[code] = nm;
                }
            }
            catch { }
        }

        /// <summary>
        /// An empty `Code` means "All", which applies no type filter. The other codes are compared
        /// exactly to `NotificationType` in `ApplyFilter`, so types missing from this list, such as
        /// "TaskAssigned", are visible only under "All".
        /// </summary>
        private void LoadFilterTypes()
        {
            var items = _language == 0
                ? new[]
                {
                    new FilterItem { Code = "",         Name = "الكل" },
                    new FilterItem { Code = "Info",     Name = "ℹ️ معلومة" },
                    new FilterItem { Code = "Reminder", Name = "🔔 تذكير" },
                    new FilterItem { Code = "Warning",  Name = "⚠️ تحذير" },
                    new FilterItem { Code = "Alert",    Name = "🚨 تنبيه عاجل" }
                }
                : new[]
                {
                    new FilterItem { Code = "",         Name = "All" },
                    new FilterItem { Code = "Info",     Name = "ℹ️ Info" },
                    new FilterItem { Code = "Reminder", Name = "🔔 Reminder" },
                    new FilterItem { Code = "Warning",  Name = "⚠️ Warning" },
                    new FilterItem { Code = "Alert",    Name = "🚨 Alert" }
                };
            cmbFilterType.ItemsSource  = items.ToList();
            cmbFilterType.SelectedIndex = 0;
        }

        private void LoadData()
        {
            try
            {
                // `is_deleted` is converted to lowercase text, and null counts as '0'. A row is
                // hidden only when the value reads '1' or 'true'. Rows come back newest first,
                // with `Id` as the tie-breaker for equal timestamps.
                var dt = DatabaseHelper.ExecuteQuery(
                    @"SELECT Id, emp_code, title, message, notification_type, module,
                              is_read, created_date
                       FROM notifications
                       WHERE   ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                       ORDER BY created_date DESC, Id DESC");

                // Rebuilt from scratch, so rows recalled or deleted since the last load disappear.
                _all.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    string empCode = r["emp_code"]?.ToString()?.Trim() ?? "";
                    string type    = r["notification_type"]?.ToString() ?? "";
                    // A null `is_read` counts as unread.
                    bool   isRead  = r["is_read"] != DBNull.Value && Convert.ToBoolean(r["is_read"]);
                    // A missing creation date falls back to the current time. Reply matching and
                    // the recall time window both use this value.
                    DateTime created = r["created_date"] != DBNull.Value
                        ? Convert.ToDateTime(r["created_date"]) : DateTime.Now;

                    // An empty `emp_code` means a broadcast to all employees. A code found in
                    // `_empNames` shows as "E12 - name", and an unknown code shows alone, for
                    // example "E12".
                    var row = new NotifRow
                    {
                        Id           = Convert.ToInt32(r["Id"]),
                        EmpCode      = empCode,
                        Title        = r["title"]?.ToString() ?? "",
                        Message      = r["message"]?.ToString() ?? "",
                        NotificationType = type,
                        TypeDisplay  = GetTypeDisplay(type),
                        RecipientDisplay = string.IsNullOrEmpty(empCode)
                            ? (_language == 0 ? "كل الموظفين" : "All Employees")
                            : (_empNames.TryGetValue(empCode, out var nm) ? $"{empCode} - {nm}" : empCode),
                        CreatedDate  = created,
                        CreatedDateDisplay = created.ToString("yyyy-MM-dd HH:mm"),
                        IsRead       = isRead
                    };
                    // Status text and colours depend on `IsRead` and the language, so they are set
                    // per row here.
                    SetStatusVisuals(row);
                    _all.Add(row);
                }

                // The grid and tiles are shown at once. The replied tile shows "—" until replies
                // load.
                ApplyFilter();
                UpdateStats();
                Status(_language == 0 ? $"تم تحميل {_all.Count} إشعار" : $"Loaded {_all.Count} notifications", true);
                // The task is discarded on purpose and handles its own errors. When it finishes,
                // it reruns `ApplyFilter` and `UpdateStats` so reply data appears.
                _ = LoadRepliesAsync(); // الردود من السيرفر — غير متزامن، لا يبطّئ فتح الشاشة
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        // ═══ الردود على الإشعارات ═══
        // جدول notifications المحلي لا يحوي الردود، فنقرأها من السيرفر
        // (جدول notification_replies) ونطابق كل رد بإشعاره (نفس الموظف ونفس العنوان
        // وقريب بالوقت) ونربطها بالصف. تُعرض آخر إجابة في عمود «الرد».

        private async System.Threading.Tasks.Task LoadRepliesAsync()
        {
            // Matching works like this: each server reply row carries the notification's
            // recipient, title and send time. It is attached to the local row with the same
            // recipient and title whose creation time is within two seconds. The code reads the
            // result keys f1 to f6 as the six selected columns, in order.
            try
            {
                // The company id is passed through `SafePg` before being placed inside the quoted
                // literal below.
                string cc = ServerSyncHelper.SafePg(App.CompanyId.ToString());
                var (ok, data, _) = await ServerSyncHelper.QueryFromServerAsync(
                    $@"SELECT COALESCE(n.emp_code,''), COALESCE(n.title,''), to_char(n.created_date,'YYYY-MM-DD HH24:MI:SS'),
       COALESCE(r.emp_code,''), COALESCE(r.reply_text,''), to_char(r.reply_date,'YYYY-MM-DD HH24:MI')
  FROM notification_replies r
  JOIN notifications n ON n.id = r.notif_id
 WHERE r.company_code::text = '{cc}' AND NOT COALESCE(r.is_deleted,false)
 ORDER BY r.reply_date", 6);

                // On failure it returns early. The freshly loaded rows keep no replies, and
                // `_repliesLoaded` keeps its previous value.
                if (!ok) { Status(_language == 0 ? $"تم تحميل {_all.Count} إشعار — تعذّرت قراءة الردود من السيرفر" : $"Loaded {_all.Count} notifications — could not read replies from the server", false); return; }

                // الردود: مجمّعة حسب (موظف + عنوان)
                foreach (var r in _all) { r.Replies.Clear(); r.ReplyText = ""; r.ReplyDateDisplay = ""; }
                // Replies are cleared first, so running again does not add duplicates. The key is
                // the trimmed recipient and title, lowercased and joined by "|": " E12 " and "Pay
                // Day" give "e12|pay day", and a broadcast gives "|pay day". Rows sharing a key
                // are told apart by time below.
                var byKey = _all.GroupBy(r => (r.EmpCode.Trim() + "|" + r.Title.Trim()).ToLowerInvariant())
                                .ToDictionary(g => g.Key, g => g.ToList());
                int matched = 0;
                foreach (var d in data ?? new List<System.Collections.Generic.Dictionary<string, string>>())
                {
                    // The key is built the same way from the server's recipient and title, so case
                    // and outer spaces do not block a match.
                    string key = ((d.GetValueOrDefault("f1") ?? "").Trim() + "|" + (d.GetValueOrDefault("f2") ?? "").Trim()).ToLowerInvariant();
                    if (!byKey.TryGetValue(key, out var cands)) continue;
                    // The server send time is formatted to whole seconds and parsed invariantly. A
                    // reply whose time cannot be parsed is skipped.
                    if (!DateTime.TryParse(d.GetValueOrDefault("f3") ?? "", System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.None, out var sent)) continue;
                    // Only candidates within two seconds are kept, and the nearest wins. For
                    // example, a local time of 10:00:00.700 against a server time of 10:00:01
                    // gives 0.3, while a resend at 10:00:05 gives 4 and is excluded. On a tie, the
                    // stable sort keeps list order, which is newest first.
                    var best = cands.Select(c => (c, diff: Math.Abs((c.CreatedDate - sent).TotalSeconds)))
                                    .Where(x => x.diff <= 2).OrderBy(x => x.diff).Select(x => x.c).FirstOrDefault();
                    // A reply with no matching row is dropped and not counted.
                    if (best == null) continue;
                    best.Replies.Add(new ReplyItem
                    {
                        EmpCode = d.GetValueOrDefault("f4") ?? "",
                        Text    = d.GetValueOrDefault("f5") ?? "",
                        Date    = d.GetValueOrDefault("f6") ?? ""
                    });
                    // Counts replies, not notifications, so one notification with three replies
                    // adds 3.
                    matched++;
                }

                // عمود «الرد» يعرض نص آخر إجابة فقط (كاملة في حوار التفاصيل)
                foreach (var r in _all.Where(x => x.HasReply))
                {
                    // The server returns replies ordered by reply date, so the last one added is
                    // the latest for this row.
                    var last = r.Replies[^1];
                    // Line breaks are flattened so the reply fits a single grid cell.
                    string disp = last.Text.Replace("\r", " ").Replace("\n", " ");
                    // إشعار جماعي (بلا emp_code): تُسبق الإجابة برقم الموظف الذي ردّ
                    if (string.IsNullOrEmpty(r.EmpCode)) disp = Work_Hub.Helpers.EmpNoDisplay.Display(last.EmpCode) + ": " + disp;
                    // Several replies are prefixed with their count, for example "(3) latest
                    // text".
                    if (r.Replies.Count > 1) disp = $"({r.Replies.Count}) {disp}";
                    r.ReplyText = disp;
                    r.ReplyDateDisplay = last.Date;
                }
                // Set only after a successful read. `UpdateStats` and the details dialog check it.
                _repliesLoaded = true;
                ApplyFilter(); UpdateStats();
                Status(_language == 0 ? $"تم تحميل {_all.Count} إشعار · {matched} رد" : $"Loaded {_all.Count} notifications · {matched} repl(ies)", true);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// Toggled by clicking the replied tile. When on, `ApplyFilter` keeps only rows with
        /// replies.
        /// </summary>
        private bool _repliedOnly;
        /// <summary>
        /// Stays false until replies are read successfully. Until then, the replied tile shows "—"
        /// and the details dialog reports that replies could not be read.
        /// </summary>
        private bool _repliesLoaded;
        private void StatReplied_Click(object sender, MouseButtonEventArgs e)
        {
            _repliedOnly = !_repliedOnly;
            // A border of 2 marks the replied-only filter as active, and 0 clears the mark.
            bdStatReplied.BorderThickness = new Thickness(_repliedOnly ? 2 : 0);
            ApplyFilter();
        }

        /// <summary>
        /// دبل كليك على صف إشعار: نعرض الرسالة والرد (أو ردود) الموظفين كاملة.
        /// الردود مأخوذة مما حُمّل من السيرفر.
        /// </summary>
        private void DgNotifications_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when no row is selected.
            if (dgNotifications.SelectedItem is not NotifRow row) return;

            var sb = new System.Text.StringBuilder();
            sb.AppendLine(row.Title);
            sb.AppendLine(row.Message);
            sb.AppendLine();
            sb.AppendLine($"{(_language == 0 ? "المستلم" : "Recipient")}: {row.RecipientDisplay}");
            sb.AppendLine($"{(_language == 0 ? "تاريخ الإرسال" : "Sent")}: {row.CreatedDateDisplay}   ·   {row.StatusDisplay}");
            sb.AppendLine("────────────");

            // The dialog has three cases: replies unavailable, no reply for this row, or every
            // matched reply in arrival order.
            if (!_repliesLoaded)
            {
                sb.AppendLine(_language == 0
                    ? "تعذّرت قراءة الردود من السيرفر — اضغط تحديث بعد التأكد من الاتصال."
                    : "Replies could not be read from the server — refresh once you are online.");
            }
            else if (!row.HasReply)
            {
                sb.AppendLine(_language == 0 ? "لا يوجد رد بعد." : "No reply yet.");
            }
            else
            {
                foreach (var rp in row.Replies)
                {
                    // The lookup uses the reply's code exactly as the server sent it. With a known
                    // name it shows the formatted code and the name, otherwise the raw code.
                    string who = _empNames.TryGetValue(rp.EmpCode, out string nm)
                        ? Work_Hub.Helpers.EmpNoDisplay.Display(rp.EmpCode) + " - " + nm
                        : rp.EmpCode;
                    sb.AppendLine($"↩ {who}   [{rp.Date}]");
                    sb.AppendLine(rp.Text);
                    sb.AppendLine();
                }
            }

            // `TrimEnd` drops the blank line left after the last reply.
            Tools.msgs.Show(sb.ToString().TrimEnd());
        }

        /// <summary>
        /// Unknown types are shown as stored, and an empty type shows "—". "TaskAssigned" has a
        /// label here but no entry in the filter list.
        /// </summary>
        private string GetTypeDisplay(string type) => type switch
        {
            "Info"         => _language == 0 ? "ℹ️ معلومة"  : "ℹ️ Info",
            "Reminder"     => _language == 0 ? "🔔 تذكير"   : "🔔 Reminder",
            "Warning"      => _language == 0 ? "⚠️ تحذير"  : "⚠️ Warning",
            "Alert"        => _language == 0 ? "🚨 عاجل"   : "🚨 Alert",
            "TaskAssigned" => _language == 0 ? "📋 مهمة"    : "📋 Task",
            _              => string.IsNullOrEmpty(type) ? "—" : type
        };

        /// <summary>
        /// Creates new brushes for every row on each load by parsing the hex colours.
        /// </summary>
        private void SetStatusVisuals(NotifRow row)
        {
            if (row.IsRead)
            {
                row.StatusDisplay = _language == 0 ? "مقروءة ✓" : "Read ✓";
                row.StatusBg = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#DCFCE7"));
                row.StatusFg = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#15803D"));
            }
            else
            {
                row.StatusDisplay = _language == 0 ? "غير مقروءة" : "Unread";
                row.StatusBg = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FEF3C7"));
                row.StatusFg = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#A16207"));
            }
        }

        /// <summary>
        /// Changing the type selection reruns the full filter from `_all`.
        /// </summary>
        private void Filter_Changed(object sender, SelectionChangedEventArgs e) => ApplyFilter();
        /// <summary>
        /// Every keystroke reruns the full filter from `_all`.
        /// </summary>
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) => ApplyFilter();

        /// <summary>
        /// Filters apply in this order: replied-only, exact case-sensitive type, then a
        /// case-insensitive substring search over title, message, recipient and latest reply. The
        /// null-conditional reads let it run even if a control is not yet available.
        /// </summary>
        private void ApplyFilter()
        {
            string typeFilter = (cmbFilterType?.SelectedValue as string) ?? "";
            string search     = (txtSearch?.Text ?? "").Trim();

            IEnumerable<NotifRow> q = _all;
            if (_repliedOnly)
                q = q.Where(r => r.HasReply);
            if (!string.IsNullOrEmpty(typeFilter))
                q = q.Where(r => r.NotificationType == typeFilter);
            if (!string.IsNullOrEmpty(search))
                q = q.Where(r => r.Title.Contains(search, StringComparison.OrdinalIgnoreCase)
                              || r.Message.Contains(search, StringComparison.OrdinalIgnoreCase)
                              || r.RecipientDisplay.Contains(search, StringComparison.OrdinalIgnoreCase)
                              || r.ReplyText.Contains(search, StringComparison.OrdinalIgnoreCase));

            // A new collection is created each time, so the grid picks up reply changes on rows
            // whose properties do not raise change events.
            _filtered = new System.Collections.ObjectModel.ObservableCollection<NotifRow>(q);
            dgNotifications.ItemsSource = _filtered;
            // The empty panel also shows when rows exist but the filters exclude all of them.
            pnlEmpty.Visibility = _filtered.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            txtRowCount.Text    = _language == 0
                ? $"{_filtered.Count} إشعار"
                : $"{_filtered.Count} notification(s)";
        }

        /// <summary>
        /// Counts over `_all`, so the tiles ignore the active filters.
        /// </summary>
        private void UpdateStats()
        {
            int total   = _all.Count;
            int read    = _all.Count(r => r.IsRead);
            int unread  = total - read;

            txtStatTotal.Text    = total.ToString();
            txtStatRead.Text     = read.ToString();
            txtStatUnread.Text   = unread.ToString();
            txtStatReplied.Text  = _repliesLoaded ? _all.Count(r => r.HasReply).ToString() : "—";
        }

        private void Status(string msg, bool ok) => txtStatus.Text = msg;
        /// <summary>
        /// Reloads rows and starts a new reply read. Employee names and filter types are not
        /// reloaded.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// The server copy is marked deleted first, then the local row. Each notification is
        /// handled on its own, so some can succeed while others fail.
        /// </summary>
        private async void BtnRecall_Click(object sender, RoutedEventArgs e)
        {
            if (!Work_Hub.Services.PermissionGate.CanDelete("employees"))
            { Work_Hub.Tools.msgs.Show(_language == 0 ? "ليست لديك صلاحية استرجاع الإشعارات" : "You do not have permission to recall notifications"); return; }

            // The selection is copied before any await, so the reload below does not change the
            // list being processed.
            var sel = dgNotifications.SelectedItems.Cast<NotifRow>().ToList();
            if (sel.Count == 0)
            {
                Work_Hub.Tools.msgs.Show(_language == 0 ? "حدد إشعاراً أو أكثر من الجدول أولاً" : "Select one or more notifications first");
                return;
            }
            // Read notifications get an extra warning line in the confirmation with their count.
            int readCount = sel.Count(r => r.IsRead);
            bool confirm = Work_Hub.Tools.msk_ask.Show(_language == 0
                ? $"استرجاع {sel.Count} إشعار؟ ستختفى من تطبيق الموظف." + (readCount > 0 ? $"\n\n⚠ {readCount} منها قرأها الموظف بالفعل." : "")
                : $"Recall {sel.Count} notification(s)? They will be removed from the employee's app." + (readCount > 0 ? $"\n\n⚠ The employee has already read {readCount} of them." : ""));
            if (!confirm) return;

            // Disabled while the loop awaits the server, and re-enabled in `finally`.
            btnRecall.IsEnabled = false;
            Status(_language == 0 ? "جارٍ الاسترجاع..." : "Recalling...", true);
            int ok = 0; string lastErr = "";
            // An exception stops the loop. The rows not yet processed count as failures in the
            // totals below.
            try
            {
                int cid = App.CompanyId;
                string cc = cid.ToString();
                foreach (var r in sel)
                {
                    // Single quotes are doubled so the values can sit inside SQL string literals.
                    string empP  = (r.EmpCode ?? "").Replace("'", "''");
                    string titP  = (r.Title   ?? "").Replace("'", "''");
                    // نافذة ±1 ثانية حول وقت الإنشاء (بدقة الثانية) مع المطابقة بالعنوان والموظف
                    var cd  = r.CreatedDate;
                    // Creation time is cut to whole seconds, giving a window of [sec−1, sec+1).
                    // For example, 10:00:00.700 becomes 10:00:00, so the window runs from 09:59:59
                    // up to, but not including, 10:00:01. The server row is found by company,
                    // recipient, title and this window, not by the local `Id`.
                    var sec = new DateTime(cd.Year, cd.Month, cd.Day, cd.Hour, cd.Minute, cd.Second);
                    string fromP = sec.AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    string toP   = sec.AddSeconds(1).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    // A broadcast, with an empty code, matches server rows whose `emp_code` is
                    // null or empty.
                    string empClause = empP.Length == 0 ? "(emp_code IS NULL OR emp_code = '')" : $"emp_code = '{empP}'";
                    var (okS, errS) = await ServerSyncHelper.ExecuteOnServerAsync(
                        $@"UPDATE notifications SET is_deleted = TRUE, modified_at = NOW()
                                     WHERE company_code::text = '{cc}' AND {empClause} AND COALESCE(title,'') = '{titP}'
                                       AND created_date >= '{fromP}' AND created_date < '{toP}'");
                    // On server failure the local row is left untouched and stays listed. Only the
                    // last error message is kept.
                    if (!okS) { lastErr = errS; continue; }
                    // The local row is marked deleted only after the server update succeeds. The
                    // filter in `LoadData` then hides it.
                    DatabaseHelper.ExecuteNonQuery($"UPDATE notifications SET is_deleted = 1 WHERE Id = {r.Id}");
                    ok++;
                }
            }
            catch (Exception ex) { lastErr = ex.Message; }
            finally { btnRecall.IsEnabled = true; }

            // Reloads after `finally`, so the list reflects both successful and failed recalls.
            LoadData();
            // Reports success only when every selected notification was recalled, and otherwise
            // shows the failure count and the last error.
            if (ok == sel.Count)
                Status(_language == 0 ? $"تم استرجاع {ok} إشعار ✓" : $"{ok} notification(s) recalled ✓", true);
            else
            {
                Status(_language == 0 ? $"تم استرجاع {ok} من {sel.Count}" : $"Recalled {ok} of {sel.Count}", false);
                Work_Hub.Tools.msgs.Show(_language == 0
                    ? $"تعذّر استرجاع {sel.Count - ok} إشعار. تأكد من الاتصال بالإنترنت ثم أعد المحاولة.\n\n{lastErr}"
                    : $"Could not recall {sel.Count - ok} notification(s). Check the internet connection and try again.\n\n{lastErr}");
            }
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Also called by the constructor before the grid has rows. Refreshing the items
            // re-renders them under the new theme, and any error is ignored.
            _isDarkMode = isDarkMode;
            ThemeHelper.Apply(this, isDarkMode);
            try { dgNotifications?.Items.Refresh(); } catch { }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            bool ar = _language == 0;
            // Each tuple pairs a heading with its body text for the help window.
            var items = new List<(string, string)>
            {
                (ar ? "الغرض" : "Purpose", ar ? "عرض كل الإشعارات التي أُرسلت للموظفين، مع حالتها (مقروءة / غير مقروءة)." : "View all notifications sent to employees with their read/unread status."),
                (ar ? "البحث والفلترة" : "Search & Filter", ar ? "استخدم البحث بالعنوان/الرسالة، وفلتر النوع لعرض إشعارات نوع معيّن." : "Search by title/message, and use the type filter to show a specific type."),
                (ar ? "إرسال جديد" : "Send New", ar ? "زر '+ جديد' يفتح شاشة إرسال إشعار لموظف أو مجموعة." : "The '+ New' button opens the Send Notification screen for an employee or group.")
            };
            new Work_Hub.Windows.InfoHelpWindow(_language, ar ? "الإشعارات المرسلة" : "Sent Notifications", "📋", "#10B981", items)
            { Owner = System.Windows.Window.GetWindow(this) }.ShowDialog();
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            // Switches pages only when the host window is a `desktop`, and otherwise does nothing.
            if (Window.GetWindow(this) is desktop main)
                main.SwitchPage(new SendNotificationPage(), null);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // A `desktop` host closes only the current page, any other window closes itself, and
            // with no window the page is removed from its parent `ContentControl`.
            var window = Window.GetWindow(this);
            if (window != null)
            {
                if (window is desktop main) main.CloseCurrentPage();
                else window.Close();
                return;
            }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        // ═══════ Class ═══════
        /// <summary>صف في جدول الإشعارات المرسلة.</summary>
        public class NotifRow
        {
            /// <summary>
            /// The local database `Id`, used only for the local recall update. None of these
            /// properties raise change events, so updates appear when `ApplyFilter` rebinds the
            /// grid or the items are refreshed.
            /// </summary>
            public int      Id                 { get; set; }
            public string   Title              { get; set; } = "";
            public string   Message            { get; set; } = "";
            public string   NotificationType   { get; set; } = "";
            public string   TypeDisplay        { get; set; } = "";
            public string   EmpCode            { get; set; } = "";
            public string   RecipientDisplay   { get; set; } = "";
            /// <summary>
            /// The local creation time, used for reply matching and the recall time window.
            /// `CreatedDateDisplay` is only its formatted text.
            /// </summary>
            public DateTime CreatedDate        { get; set; }
            public string   CreatedDateDisplay { get; set; } = "";
            public string   StatusDisplay      { get; set; } = "";
            public bool     IsRead             { get; set; }
            /// <summary>
            /// Defaults apply until `SetStatusVisuals` sets the status colours.
            /// </summary>
            public System.Windows.Media.Brush StatusBg { get; set; } = System.Windows.Media.Brushes.Transparent;
            public System.Windows.Media.Brush StatusFg { get; set; } = System.Windows.Media.Brushes.Black;

            // الردود: قائمة الإجابات (كل رد = رسالة) + آخر رد مختصر لعمود «الرد»
            public System.Collections.Generic.List<ReplyItem> Replies { get; set; } = new();
            /// <summary>
            /// Holds the flattened latest reply, with a count prefix when there are several. It is
            /// empty until replies load.
            /// </summary>
            public string   ReplyText          { get; set; } = "";
            public string   ReplyDateDisplay   { get; set; } = "";
            /// <summary>
            /// Derived from `Replies`, so it becomes true only after matching attaches at least one
            /// reply.
            /// </summary>
            public bool     HasReply           => Replies.Count > 0;
        }

        public class ReplyItem
        {
            /// <summary>
            /// The code of the employee who replied. For a broadcast it differs between replies,
            /// and the grid prefixes it to the text.
            /// </summary>
            public string EmpCode { get; set; } = "";
            public string Text    { get; set; } = "";
            /// <summary>
            /// Kept as the server's formatted text and never parsed.
            /// </summary>
            public string Date    { get; set; } = "";
        }

        private class FilterItem
        {
            /// <summary>
            /// Compared exactly with `NotifRow.NotificationType`, and an empty value means no type
            /// filter.
            /// </summary>
            public string Code { get; set; } = "";
            public string Name { get; set; } = "";
        }
    }
}
