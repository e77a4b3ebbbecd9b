/*
 * Shows the current company's feedback requests in a WPF grid. They are read from the server or,
 * if that query fails, from the copy kept on this device. LoadAsync rebuilds the master list _all
 * and the summary line. ApplyFilter copies matching rows into _view, the grid's source, so search
 * and filter changes never query the server. Every write (mark done, reopen, hide, restore) ends
 * with a full LoadAsync. StateOf maps status text to states 0–3, the office's own done mark is
 * stored as ans_result = office, and hiding goes through FeedbackArchive with no server write.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Feedback;

/// <summary>نافذة «طلباتى وردودها»: كل بلاغات وملاحظات هذه الشركة (مرتب من الأحدث) مع
/// ردّ فريق التطوير لكل بلاغ. النقر المزدوج على طلب يفتح نافذة الرد.</summary>
public class MyRequestsWindow : Window
{
    /// <summary>
    /// Set once from App.Language, where 0 means Arabic. T reads it to pick one text from each
    /// Arabic/English pair, and it also sets the window's flow direction.
    /// </summary>
    private readonly bool _ar;
    /// <summary>
    /// Every loaded request, hidden ones included, in display order. Each LoadAsync rebuilds it
    /// from scratch, and ApplyFilter and the summary counts both work from it.
    /// </summary>
    private readonly List<Req> _all = new();
    /// <summary>
    /// The subset of _all that passes the current filter and search. It is the grid's ItemsSource,
    /// so clearing and refilling it changes the rows shown.
    /// </summary>
    private readonly ObservableCollection<Req> _view = new();
    private readonly DataGrid _dg = new();
    private readonly TextBox _search = new();
    private readonly ComboBox _filter = new();               // 0 متبقية (غير منجزة) · 1 منجزة · 2 الكل · 3 المحذوفة من القائمة
    private readonly TextBlock _summary = new();
    private readonly TextBlock _status = new();
    /// <summary>
    /// Visible only while the filter is on index 3. It is assigned later in the constructor than
    /// the filter's handler is wired, so that handler checks it for null.
    /// </summary>
    private Button _restore;

    private string T(string ar, string en) => _ar ? ar : en;

    /// <summary>
    /// Builds the whole layout in code: a four-row grid holding the title and summary, the
    /// filter/search/button bar, the request table and a status line. No data is loaded here; the
    /// Loaded handler at the end starts LoadAsync.
    /// </summary>
    public MyRequestsWindow()
    {
        _ar = App.Language == 0;
        Title = T("📋 بلاغاتى وردودها", "📋 My requests & replies");
        Width = 1150; Height = 720; MinWidth = 800; MinHeight = 480;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        FlowDirection = _ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        var dark = App.IsDarkMode;
        var page = Brush(dark ? "#0F172A" : "#F1F5F9");
        var cardBg = dark ? Brush("#1E293B") : Brushes.White;
        var fg = Brush(dark ? "#E2E8F0" : "#1E293B");
        var muted = Brush(dark ? "#94A3B8" : "#64748B");
        Background = page;

        var root = new Grid { Margin = new Thickness(14) };
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });  // عنوان
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });  // بحث/فلتر/أزرار
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // جدول
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });  // حالة

        // ── رأس ──
        var head = new StackPanel { Margin = new Thickness(4, 0, 4, 10) };
        head.Children.Add(new TextBlock { Text = T("📋 كل بلاغات وملاحظات الشركة وردود فريق التطوير", "📋 All company requests, notes and replies"), FontSize = 20, FontWeight = FontWeights.Bold, Foreground = fg });
        _summary.FontSize = 13; _summary.Margin = new Thickness(0, 4, 0, 0); _summary.Foreground = muted;
        head.Children.Add(_summary);
        Grid.SetRow(head, 0); root.Children.Add(head);

        // ── بحث/فلتر/أزرار ──
        var bar = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
        // The order of the items added below defines indexes 0 to 3. ApplyFilter, the Delete-key
        // handler and the restore button's visibility all test those indexes, so reordering items
        // means updating them.
        _filter.Width = 200; _filter.Height = 34; _filter.VerticalContentAlignment = VerticalAlignment.Center; _filter.Margin = new Thickness(0, 0, 10, 0);
        _filter.Items.Add(T("المتبقية (لم تُنجز)", "Remaining (open)"));
        _filter.Items.Add(T("المنجزة", "Done"));
        _filter.Items.Add(T("الكل", "All"));
        _filter.Items.Add(T("🗑️ المحذوفة من القائمة", "🗑️ Removed from list"));
        // Set before the SelectionChanged handler is attached, so this initial choice does not run
        // ApplyFilter against the still-empty list.
        _filter.SelectedIndex = 0;
        // Each filter change re-runs ApplyFilter over the rows already loaded, without a server
        // call.
        _filter.SelectionChanged += (_, __) => { if (_restore != null) _restore.Visibility = _filter.SelectedIndex == 3 ? Visibility.Visible : Visibility.Collapsed; ApplyFilter(); };
        bar.Children.Add(_filter);
        _search.Width = 300; _search.Height = 34; _search.VerticalContentAlignment = VerticalAlignment.Center; _search.Padding = new Thickness(8, 0, 8, 0);
        _search.ToolTip = T("بحث في رقم الطلب أو الشاشة أو النص أو المستخدم", "Search number, screen, text or user");
        _search.TextChanged += (_, __) => ApplyFilter();
        bar.Children.Add(_search);
        var btnRefresh = Btn(T("🔄 تحديث", "🔄 Refresh"), "#64748B");
        btnRefresh.Margin = new Thickness(10, 0, 0, 0);
        // Refresh reloads from the server (or the local copy) rather than re-filtering, so replies
        // added since the window opened appear.
        btnRefresh.Click += async (_, __) => await LoadAsync();
        bar.Children.Add(btnRefresh);
        var btnImage = Btn(T("🖼️ صورة الطلب", "🖼️ Request image"), "#7C3AED");
        btnImage.Margin = new Thickness(8, 0, 0, 0);
        btnImage.Click += async (_, __) => await ShowImageAsync();
        bar.Children.Add(btnImage);
        var btnDone = Btn(T("✅ تم الإنجاز", "✅ Mark done"), "#16A34A");
        btnDone.Margin = new Thickness(18, 0, 0, 0);
        btnDone.Click += async (_, __) => await SetOfficeDoneAsync(true);
        bar.Children.Add(btnDone);
        var btnReopen = Btn(T("↩️ إعادة فتح", "↩️ Reopen"), "#D97706");
        btnReopen.Margin = new Thickness(8, 0, 0, 0);
        btnReopen.Click += async (_, __) => await SetOfficeDoneAsync(false);
        bar.Children.Add(btnReopen);
        var btnHide = Btn(T("🗑️ حذف من القائمة", "🗑️ Remove from list"), "#DC2626");
        btnHide.Margin = new Thickness(18, 0, 0, 0);
        btnHide.ToolTip = T("يحذف الطلبات المحددة من هذه القائمة على هذا الجهاز فقط، ولا يلغيها لدى فريق التطوير. لتحديد أكثر من طلب استخدم Ctrl أو Shift.",
            "Removes the selected requests from this list on this device only. Use Ctrl/Shift to select several.");
        btnHide.Click += async (_, __) => await HideSelectedAsync(true);
        bar.Children.Add(btnHide);
        _restore = Btn(T("♻️ استرجاع", "♻️ Restore"), "#0D9488");
        _restore.Margin = new Thickness(8, 0, 0, 0);
        _restore.Visibility = Visibility.Collapsed;
        _restore.Click += async (_, __) => await HideSelectedAsync(false);
        bar.Children.Add(_restore);
        Grid.SetRow(bar, 1); root.Children.Add(bar);

        // ── الجدول ──
        _dg.AutoGenerateColumns = false; _dg.IsReadOnly = true; _dg.CanUserAddRows = false;
        _dg.HeadersVisibility = DataGridHeadersVisibility.Column; _dg.GridLinesVisibility = DataGridGridLinesVisibility.Horizontal;
        // Extended selection lets Ctrl/Shift pick several rows, and HideSelectedAsync acts on all
        // of them. The mark-done, reopen, image and details actions use SelectedItem, a single
        // row.
        _dg.RowHeight = 34; _dg.SelectionMode = DataGridSelectionMode.Extended;
        _dg.PreviewKeyDown += async (_, e) =>
        {
            // In the removed-from-list view the key is left unhandled. Delete therefore does
            // nothing there instead of re-hiding rows that are already hidden.
            if (e.Key != Key.Delete || _filter.SelectedIndex == 3) return;   // في عرض «المحذوفة» الحذف لا معنى له
            e.Handled = true;
            await HideSelectedAsync(true);
        };
        _dg.Background = cardBg; _dg.RowBackground = cardBg; _dg.Foreground = fg; _dg.BorderThickness = new Thickness(0);
        _dg.AlternatingRowBackground = Brush(dark ? "#273548" : "#F8FAFC");
        // عمود صغير يبيّن وجود صورة في البلاغ (يُفتح بزر «🖼️ صورة الطلب»)
        _dg.Columns.Add(Col("🖼️", "ImageIcon", 40));
        _dg.Columns.Add(Col(T("رقم", "No."), "No", 70));
        _dg.Columns.Add(Col(T("التاريخ", "Date"), "Date", 130));
        _dg.Columns.Add(Col(T("المستخدم", "User"), "User", 120));
        _dg.Columns.Add(Col(T("الشاشة", "Screen"), "Screen", 150));
        // A width of 0 makes Col use one star, so this column takes whatever width the fixed
        // columns leave.
        _dg.Columns.Add(Col(T("الطلب", "Request"), "Brief", 0));                       // يأخذ الباقي
        // A template column is used so the cell can bind both its text (StateText) and its
        // foreground colour (StateBrush) to the row.
        var stateCol = new DataGridTemplateColumn { Header = T("الحالة", "Status"), Width = new DataGridLength(130) };
        var tbFactory = new FrameworkElementFactory(typeof(TextBlock));
        tbFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("StateText"));
        tbFactory.SetBinding(TextBlock.ForegroundProperty, new System.Windows.Data.Binding("StateBrush"));
        tbFactory.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
        tbFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        stateCol.CellTemplate = new DataTemplate { VisualTree = tbFactory };
        _dg.Columns.Add(stateCol);
        _dg.ItemsSource = _view;
        // Opens the stored message and reply for the selected row. ShowDetails returns quietly
        // when nothing is selected.
        _dg.MouseDoubleClick += (_, __) => ShowDetails();

        var gridCard = new Border { Background = cardBg, CornerRadius = new CornerRadius(10), Padding = new Thickness(6), Child = _dg };
        Grid.SetRow(gridCard, 2); root.Children.Add(gridCard);

        _status.Margin = new Thickness(4, 8, 4, 0); _status.FontSize = 12; _status.Foreground = muted; _status.TextWrapping = TextWrapping.Wrap;
        _status.Text = T("انقر مرتين على أي طلب لعرض نصه كاملاً والرد عليه. لحذف طلبات من القائمة حدّدها ثم اضغط «🗑️ حذف من القائمة» أو مفتاح Delete.",
            "Double-click a request to see its full text and the reply. To remove requests, select them and press «Remove from list» or Delete.");
        Grid.SetRow(_status, 3); root.Children.Add(_status);

        Content = root;
        // Loading on Loaded lets the window appear first and show the loading summary while the
        // query runs.
        Loaded += async (_, __) => await LoadAsync();
    }

    /// <summary>كل بلاغات هذه الشركة (بما فيها المساعدة من الشاشات) مرتبة من الأحدث.
    /// النسخة الدائمة على الخادم أولاً؛ إن تعذّر الاتصال تُعرض النسخة المحفوظة على هذا الجهاز
    /// مع تنبيه بأنها نسخة محلية أو لم تُزامَن بعد.</summary>
    private async Task LoadAsync()
    {
        _summary.Text = T("⏳ جارٍ التحميل…", "⏳ Loading…");
        // The company id is placed directly into the SQL text, so any single quote is doubled to
        // keep it inside a string literal.
        var c = App.CompanyId.ToString().Replace("'", "''");
        // The SELECT packs app_version, ticket and image_path into one '~'-joined column, so each
        // row has ten fields read back as f1 to f10 in column order. Ordering by id descending
        // with LIMIT 2000 keeps the newest 2000 rows.
        var (ok, rows, err) = await FeedbackService.QueryMasterAsync(
            $@"SELECT id, COALESCE(user_name,''), to_char(created_at,'YYYY-MM-DD HH24:MI'),
                COALESCE(kind,''), COALESCE(screen_name,''), COALESCE(message,''), COALESCE(status,'new'),
                COALESCE(reply,''), COALESCE(ans_result,''), CONCAT(COALESCE(app_version,''), '~', COALESCE(ticket,''), '~', COALESCE(image_path,''))
                FROM feedback WHERE program = 'workhub' AND company_code = '{c}'
                ORDER BY id DESC LIMIT 2000", 10);
        string note = "";
        List<FeedbackArchive.Item> items;
        if (ok && rows != null)
        {
            var fromServer = new List<FeedbackArchive.Item>();
            foreach (var r in rows)
            {
                // Looks up column i under the key "f" + i; a missing key or null value becomes "".
                // For example, F(1) is id, F(7) status, F(9) ans_result.
                string F(int i) => r.TryGetValue($"f{i}", out var v) ? v ?? "" : "";
                // Example: "v~t~a~b.png" splits into ["v","t","a","b.png"], giving version "v",
                // ticket "t" and image path "a~b.png" after the rejoin below. An empty column
                // splits into [""], so all three parts end up "".
                var p = F(10).Split('~');                       // app_version~ticket~image_path
                string ver = p.Length > 0 ? p[0] : "";
                string tk = p.Length > 1 ? p[1] : "";
                string img = p.Length > 2 ? string.Join("~", p.Skip(2)) : "";   // احتياط: مسار فيه ~
                // An id that does not parse becomes 0, which the rest of the window treats as not
                // synced and local only.
                fromServer.Add(new FeedbackArchive.Item
                {
                    Id = long.TryParse(F(1), out var rid) ? rid : 0, User = F(2), Date = F(3), Kind = F(4), Screen = F(5), Message = F(6),
                    Status = F(7), Reply = F(8), AnsResult = F(9), Version = ver, Ticket = tk, ImagePath = img
                });
            }
            // The second argument is true only when fewer than 2000 rows came back, meaning the
            // LIMIT did not cut the list short. The merged result, not the raw server rows, is
            // what gets displayed.
            items = FeedbackArchive.MergeFromServer(fromServer, rows.Count < 2000);
        }
        else
        {
            // Reached when the query failed or returned no row set. If the local copy is empty
            // too, _all and the grid are left as they were and only the error is shown.
            items = FeedbackArchive.Load();              // احتياطي: نسخة هذا الجهاز
            note = T("⚠️ تعذّر الاتصال بالخادم — المعروض من النسخة المحفوظة على هذا الجهاز. ",
                     "⚠️ Server unreachable — showing the copy saved on this device. ");
            if (items.Count == 0)
            {
                _summary.Text = T("⚠️ تعذّر الاتصال بالسيرفر: ", "⚠️ Could not reach the server: ") + err;
                return;
            }
        }
        _all.Clear();
        // Unsynced items (Id 0) sort as long.MaxValue so they come first, then the rest by id,
        // newest first. Date, compared as text, only breaks ties.
        foreach (var x in items.OrderByDescending(x => x.Id == 0 ? long.MaxValue : x.Id).ThenByDescending(x => x.Date))
        {
            var r = new Req
            {
                Id = x.Id, User = x.User, Date = x.Date, Kind = x.Kind, Screen = x.Screen, Message = x.Message,
                RawStatus = x.Status, Reply = x.Reply, Version = x.Version, Ticket = x.Ticket,
                Deleted = x.DeletedOnServer, Hidden = x.Hidden, ImagePath = x.ImagePath ?? "", LocalImage = x.LocalImage ?? ""
            };
            r.State = StateOf(r.RawStatus, x.AnsResult);
            // «أنجزه المكتب»: الطلب مُعلَّم منجزاً من هنا فقط (يمكن إعادة فتحه).
            // إن كانت حالة الخادم نفسها «تم» فهي تتقدّم على هذا العلم.
            r.OfficeDone = r.State == 2 && string.Equals(x.AnsResult, OfficeDone, StringComparison.OrdinalIgnoreCase)
                           && StateOf(r.RawStatus, "") != 2;
            (r.StateText, r.StateBrush) = r.State switch
            {
                2 when string.Equals(x.AnsResult, OfficeDone, StringComparison.OrdinalIgnoreCase) => (T("✅ أنجزه المكتب", "✅ Done (office)"), Brush("#16A34A")),
                2 => (T("✅ تم", "✅ Done"), Brush("#16A34A")),
                3 => (T("⛔ مغلق دون تنفيذ", "⛔ Closed"), Brush("#64748B")),
                1 => (T("🟡 قيد التنفيذ", "🟡 In progress"), Brush("#D97706")),
                _ => (T("🔴 جديد", "🔴 New"), Brush("#DC2626")),
            };
            // Only one suffix is added: a row that is both deleted and has Id 0 shows only the
            // kept-locally suffix.
            if (r.Deleted) r.StateText += T(" · 🗄️ محفوظ محلياً", " · 🗄️ kept locally");
            else if (r.Id <= 0) r.StateText += T(" · ⏳ لم يُزامَن", " · ⏳ not synced");
            _all.Add(r);
        }
        // Hidden rows are left out of every count except the removed number. Example: 10 shown
        // with 4 done and 1 closed gives 5 remaining. The closed, local and removed parts appear
        // only when their count is above zero.
        var shown = _all.Where(x => !x.Hidden).ToList();
        int done = shown.Count(x => x.State == 2), closed = shown.Count(x => x.State == 3), remaining = shown.Count - done - closed;
        int localOnly = shown.Count(x => x.Deleted), hidden = _all.Count - shown.Count;
        _summary.Text = note + T($"{shown.Count} طلب — ✅ تم إنجاز {done} — ⏳ متبقٍ {remaining}" + (closed > 0 ? $" — ⛔ مغلق {closed}" : "") + (localOnly > 0 ? $" — 🗄️ {localOnly} محفوظ محلياً" : "") + (hidden > 0 ? $" — 🗑️ {hidden} محذوف من القائمة" : ""),
                          $"{shown.Count} requests — ✅ {done} done — ⏳ {remaining} remaining" + (closed > 0 ? $" — ⛔ {closed} closed" : "") + (localOnly > 0 ? $" — 🗄️ {localOnly} kept locally" : "") + (hidden > 0 ? $" — 🗑️ {hidden} removed" : ""));
        // The summary counts all non-hidden rows whatever the filter; ApplyFilter then narrows
        // only what the grid shows.
        ApplyFilter();
    }

    /// <summary>
    /// Marker this window writes to ans_result. StateOf counts it as done, and reopening only
    /// clears rows whose ans_result is exactly this value.
    /// </summary>
    private const string OfficeDone = "office";   // ans_result: النسخة التي وَسَمَها المكتب «تم الإنجاز»

    /// <summary>تعليم/إلغاء تعليم «تم الإنجاز»: تكتب ans_result = office على الخادم مع بقاء status
    /// كما هي. الطلبات المحفوظة على هذا الجهاز فقط تُعلَّم في السجل المحلي.</summary>
    private async Task SetOfficeDoneAsync(bool done)
    {
        // Only this one row is acted on, even when several rows are selected.
        if (_dg.SelectedItem is not Req r)
        {
            _status.Text = T("اختر طلباً من القائمة أولاً.", "Select a request first.");
            return;
        }
        // Closed rows (state 3) also pass the >= 2 test, so they cannot be marked done either.
        if (done && r.State >= 2) { _status.Text = T("هذا الطلب منجز بالفعل.", "Already done."); return; }
        // Reopening is allowed only when the done state comes from the office mark alone; see how
        // OfficeDone is computed in LoadAsync.
        if (!done && !r.OfficeDone) { _status.Text = T("إعادة الفتح متاحة للطلبات التي علّمها المكتب منجزة فقط.", "Only requests marked done by the office can be reopened."); return; }
        // msk_ask.Show returning false cancels with nothing changed.
        if (!msk_ask.Show(done ? T($"تعليم الطلب {r.No} «تم الإنجاز»؟ سيختفي من «المتبقية».", $"Mark {r.No} as done?")
                               : T($"إعادة فتح الطلب {r.No}؟", $"Reopen {r.No}?"))) return;
        // Rows with no server row, because they were deleted there or never synced, are updated
        // through FeedbackArchive instead of SQL. A false result stops before any reload.
        if (r.LocalOnly)
        {
            if (!FeedbackArchive.SetLocalDone(r.Id, r.Ticket, r.Date, r.Message, done, OfficeDone))
            { _status.Text = T("⚠️ تعذّر حفظ الحالة على هذا الجهاز.", "⚠️ Could not save the status on this device."); return; }
            // Reloading rebuilds every row from stored data instead of editing r in place, so
            // state, colour and counts stay consistent.
            await LoadAsync();
            _status.Text = done ? T($"✔ {r.No} تم تعليمه منجزاً.", $"✔ {r.No} marked done.") : T($"✔ أُعيد فتح {r.No}.", $"✔ {r.No} reopened.");
            return;
        }
        var c = App.CompanyId.ToString().Replace("'", "''");
        // Marking done writes 'office' and reopening writes an empty ans_result; status is never
        // touched. The company_code condition confines the update to this company's row.
        var (ok, err) = await FeedbackService.ExecMasterAsync(
            $"UPDATE feedback SET ans_result = '{(done ? OfficeDone : "")}' WHERE id = {r.Id} AND company_code = '{c}'" +
            (done ? "" : " AND ans_result = 'office'"));    // لا يُلغي علامة فريق التطوير «تم»
        // On failure nothing is reloaded, so the grid keeps the old state and _status shows the
        // error.
        if (!ok) { _status.Text = T("⚠️ تعذّر الحفظ على السيرفر: ", "⚠️ Server error: ") + err; return; }
        // The result message is set after LoadAsync, which only writes _summary, so the message
        // stays visible.
        await LoadAsync();
        _status.Text = done ? T($"✔ {r.No} تم تعليمه منجزاً.", $"✔ {r.No} marked done.") : T($"✔ أُعيد فتح {r.No}.", $"✔ {r.No} reopened.");
    }

    /// <summary>حذف الطلبات المحدّدة من هذه القائمة فقط (لا يلغيها لدى فريق التطوير) أو استرجاعها
    /// من عرض «المحذوفة من القائمة».</summary>
    private async Task HideSelectedAsync(bool hide)
    {
        // Acts on every selected row, unlike the mark-done and reopen actions.
        var selected = _dg.SelectedItems.OfType<Req>().ToList();
        if (selected.Count == 0)
        {
            _status.Text = T("حدّد طلباً أو أكثر من القائمة أولاً (Ctrl أو Shift لتحديد أكثر من طلب).", "Select one or more requests first (Ctrl/Shift for several).");
            return;
        }
        if (!msk_ask.Show(hide
            ? T($"حذف {selected.Count} طلب من هذه القائمة؟\n\nيُحذف من القائمة على هذا الجهاز فقط ولا يُلغى لدى فريق التطوير، ويمكن استرجاعه من «🗑️ المحذوفة من القائمة».",
                $"Remove {selected.Count} request(s) from this list?\n\nThis affects this device only and can be restored from «Removed from list».")
            : T($"استرجاع {selected.Count} طلب إلى القائمة؟", $"Restore {selected.Count} request(s)?")))
            return;
        // Each row is passed as (Id, Ticket, Date, Message) with the hide flag. The message below
        // reports the count SetHidden returns, not selected.Count.
        int n = FeedbackArchive.SetHidden(selected.Select(r => (r.Id, r.Ticket, r.Date, r.Message)), hide);
        // Reloading re-reads Hidden for every row, so hidden rows leave the current view and
        // restored rows leave the removed-from-list view.
        await LoadAsync();
        _status.Text = hide ? T($"✔ حُذف {n} طلب من القائمة.", $"✔ {n} removed.") : T($"✔ استُرجع {n} طلب.", $"✔ {n} restored.");
    }

    /// <summary>
    /// Rebuilds _view from _all in its existing order, with no server call. Each row is tested
    /// first for hidden versus visible, then for state, then against the search text.
    /// </summary>
    private void ApplyFilter()
    {
        var q = (_search.Text ?? "").Trim();
        var qk = SearchKey(q);
        int f = _filter.SelectedIndex;   // 0 متبقية · 1 منجزة · 2 الكل · 3 المحذوفة من القائمة
        _view.Clear();
        foreach (var x in _all)
        {
            // Example: in the All view (index 2) a hidden row gives false != true and is skipped.
            // In view 3 only hidden rows pass, whatever their state.
            if ((f == 3) != x.Hidden) continue;      // في «الكل/المتبقية/المنجزة» المحذوف لا يظهر، وفي عرض «المحذوفة» يظهر هو فقط
            // Remaining drops states 2 and 3 and Done keeps only 2, so closed-without-action rows
            // appear only under All.
            if (f == 0 && x.State >= 2) continue;
            if (f == 1 && x.State != 2) continue;
            if (q.Length > 0)
            {
                // Covers the "#"-prefixed number, the raw id, screen, user, full message and
                // reply; kind and date are not searched.
                string hay = $"{x.No} {x.Id} {x.Screen} {x.User} {x.Message} {x.Reply}";
                // A plain case-insensitive match is tried first, then both sides are normalised by
                // SearchKey, so a typed "إختبار" still finds "اختبار". The length check skips the
                // normalised match when the query is only diacritics, because an empty key would
                // match every row.
                if (hay.IndexOf(q, StringComparison.OrdinalIgnoreCase) < 0
                    && !(qk.Length > 0 && SearchKey(hay).Contains(qk))) continue;
            }
            _view.Add(x);
        }
    }

    /// <summary>فتح صورة مرفقة بالطلب: النسخة المحلية إن وُجدت، وإلا تُنزَّل من الخادم
    /// إلى مجلد مؤقت ثم تُفتح ببرنامج النظام.</summary>
    private async Task ShowImageAsync()
    {
        // These errors go to a message box, while the write actions report in the _status line.
        if (_dg.SelectedItem is not Req r) { msgs.Show(T("اختر طلباً من القائمة أولاً.", "Select a request first.")); return; }
        if (!r.HasImage) { msgs.Show(T("لا توجد صورة مرفقة بهذا الطلب.", "This request has no image.")); return; }
        try
        {
            // The local copy is used only when its path is set and the file still exists;
            // otherwise the image is fetched by its server path.
            string path = r.LocalImage;
            if (path.Length == 0 || !File.Exists(path))
            {
                _summary.Text = T("⏳ جارٍ تحميل الصورة…", "⏳ Loading image…");
                // A download failure, or bytes that fail to decode in ImageFileName, ends in the
                // catch below.
                var bytes = await new FileCacheService().GetOrDownloadAsync(r.ImagePath);
                string dir = Path.Combine(Path.GetTempPath(), "WorkHubFeedback");
                Directory.CreateDirectory(dir);
                // Replacing '/' with '\' lets Path.GetFileName take the last segment of a path
                // like "a/b/c.jpg". A later download with the same resulting name overwrites the
                // same temp file.
                path = Path.Combine(dir, ImageFileName(Path.GetFileName(r.ImagePath.Replace('/', '\\')), bytes, r.Id));
                await File.WriteAllBytesAsync(path, bytes);
            }
            // يُفتح ببرنامج النظام الافتراضي
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            _summary.Text = "";
        }
        catch (Exception ex)
        {
            msgs.Show(T("تعذّر فتح الصورة: ", "Couldn't open the image: ") + ex.Message);
        }
    }

    /// <summary>اسم ملف الصورة المؤقت: امتداده دائماً من امتدادات ترميز الصورة الفعلي.</summary>
    private static string ImageFileName(string name, byte[] bytes, long id)
    {
        using var ms = new MemoryStream(bytes);
        var codec = BitmapDecoder.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).CodecInfo;
        var exts = (codec.FileExtensions ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        string ext = Path.GetExtension(name);
        if (name.Length > 0 && exts.Any(e => e.Equals(ext, StringComparison.OrdinalIgnoreCase))) return name;
        string stem = name.Length > 0 ? Path.GetFileNameWithoutExtension(name) : "";
        return (stem.Length > 0 ? stem : $"fb_{id}") + (exts.Length > 0 ? exts[0] : ".png");
    }

    private void ShowDetails()
    {
        // Nothing happens when no row is selected.
        if (_dg.SelectedItem is not Req r) return;
        // Builds "number · ticket · date · screen · state text", dropping the ticket and screen
        // parts when they are empty.
        string meta = r.No + (r.Ticket.Length > 0 ? " · " + r.Ticket : "") + " · " + r.Date + (r.Screen.Length > 0 ? " · " + r.Screen : "") + " · " + r.StateText;
        // Passes the stored message and reply; nothing is fetched from the server here.
        FeedbackReplyWindow.ShowStored(this, r.Ticket, r.Message, meta, r.Reply);
    }

    /// <summary>تحويل الحالة النصية إلى رقم: 0 جديد · 1 قيد التنفيذ · 2 تم · 3 مغلق دون تنفيذ.
    /// · تم: done / منجز / closed / solved / resolved / fixed / completed / تم، أو ans_result = solved / office
    /// · مغلق دون تنفيذ: rejected / wontfix / cancelled / canceled / duplicate / مرفوض
    /// · جديد: فارغة / new / جديد؛ وأي حالة أخرى تُعدّ «قيد التنفيذ».</summary>
    private static int StateOf(string status, string ansResult)
    {
        // Status is trimmed and lower-cased before matching, so " Resolved " counts as done;
        // ans_result is compared case-insensitively but not trimmed. The checks run in order, so a
        // done status or done ans_result wins over a rejected status. For example, "rejected" with
        // ans_result "office" gives 2.
        string s = (status ?? "").Trim().ToLowerInvariant();
        if (s is "done" or "منجز" or "closed" or "solved" or "resolved" or "fixed" or "completed" or "تم") return 2;
        if (string.Equals(ansResult, "solved", StringComparison.OrdinalIgnoreCase)) return 2;
        if (string.Equals(ansResult, OfficeDone, StringComparison.OrdinalIgnoreCase)) return 2;   // مكتب: تم الإنجاز
        if (s is "rejected" or "wontfix" or "cancelled" or "canceled" or "duplicate" or "مرفوض") return 3;
        if (s is "" or "new" or "جديد") return 0;
        // Any other non-empty status, such as "in review", counts as in progress.
        return 1;
    }

    /// <summary>تطبيع خفيف للبحث: إزالة التشكيل والتطويل + توحيد أشكال الألف والتاء المربوطة/الهاء
    /// والألف المقصورة/الياء ليطابق «اختبار» «أختبار» «إختبار» على حد سواء.</summary>
    private static string SearchKey(string s)
    {
        // Null and empty both give "", which ApplyFilter treats as no normalised key.
        if (string.IsNullOrEmpty(s)) return "";
        var sb = new StringBuilder(s.Length);
        foreach (char raw in s.ToLowerInvariant())
        {
            // Characters U+064B to U+0652 (Arabic short-vowel and related marks) and U+0640
            // (tatweel) are dropped.
            if (raw is >= '\u064B' and <= '\u0652' or '\u0640') continue;   // تشكيل + تطويل
            // Example: "مدرسةٌ" loses the final mark and its "ة" becomes "ه", giving "مدرسه";
            // other characters pass through lower-cased.
            sb.Append(raw switch { 'أ' or 'إ' or 'آ' => 'ا', 'ة' => 'ه', 'ى' => 'ي', char c => c });
        }
        return sb.ToString();
    }

    // ═════════════════ عناصر مساعدة ═════════════════
    private static SolidColorBrush Brush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// A positive width is fixed pixels, and 0 or less means one star share. MinWidth 60 keeps the
    /// star column from collapsing on narrow windows.
    /// </summary>
    private static DataGridTextColumn Col(string header, string path, double width) => new()
    {
        Header = header, Binding = new System.Windows.Data.Binding(path),
        Width = width > 0 ? new DataGridLength(width) : new DataGridLength(1, DataGridLengthUnitType.Star),
        MinWidth = 60
    };

    /// <summary>
    /// Shared look for the bar buttons; each caller sets its own margin and Click handler.
    /// </summary>
    private static Button Btn(string text, string color) => new()
    {
        Content = text, Height = 34, MinWidth = 90, Padding = new Thickness(12, 2, 12, 2),
        FontSize = 13, FontWeight = FontWeights.SemiBold, Foreground = Brushes.White,
        Background = Brush(color), BorderThickness = new Thickness(0), Cursor = Cursors.Hand
    };

    /// <summary>صف طلب في الجدول.</summary>
    public sealed class Req
    {
        /// <summary>
        /// An Id of 0 or below means no server id: No shows "—" and LocalOnly is true.
        /// </summary>
        public long Id { get; set; }
        public string No => Id > 0 ? "#" + Id : "—";
        public string Date { get; set; } = "";
        public string User { get; set; } = "";
        public string Screen { get; set; } = "";
        public string Kind { get; set; } = "";
        public string Message { get; set; } = "";
        /// <summary>
        /// Line breaks become spaces so each grid row stays on one line. Text over 140 characters
        /// is cut to 140 plus "…", so a 200-character message shows 141.
        /// </summary>
        public string Brief { get { var m = Message.Replace("\r", " ").Replace("\n", " ").Trim(); return m.Length <= 140 ? m : m[..140] + "…"; } }
        public string RawStatus { get; set; } = "";
        public string Reply { get; set; } = "";
        public string Version { get; set; } = "";
        public string StateText { get; set; } = "";
        /// <summary>
        /// Gray until LoadAsync assigns the colour for the row's state.
        /// </summary>
        public Brush StateBrush { get; set; } = Brushes.Gray;
        public int State { get; set; }                 // 0 جديد · 1 قيد العمل · 2 تم · 3 مغلق

        /// <summary>رقم تذكرة الدعم، أو فارغ.</summary>
        public string Ticket { get; set; } = "";

        /// <summary>مسار الصورة المرفقة على الخادم؛ فارغ إن لم توجد.
        /// تُنزَّل من الخادم عند الطلب (FileCacheService).</summary>
        public string ImagePath { get; set; } = "";

        /// <summary>نسخة الصورة المحفوظة على هذا الجهاز، أو فارغ.</summary>
        public string LocalImage { get; set; } = "";

        /// <summary>محذوفة من الخادم لكن محفوظة على هذا الجهاز.</summary>
        public bool Deleted { get; set; }

        /// <summary>أزالها المستخدم من هذه القائمة على جهازه — لا تختفي لدى فريق التطوير
        /// وتُعاد عند الاسترجاع من عرض «المحذوفة من القائمة».</summary>
        public bool Hidden { get; set; }

        /// <summary>
        /// A server path counts even if the image was never downloaded. A local path counts only
        /// while the file exists, which is checked on every read.
        /// </summary>
        public bool HasImage => ImagePath.Length > 0 || (LocalImage.Length > 0 && File.Exists(LocalImage));
        public string ImageIcon => HasImage ? "🖼️" : "";

        /// <summary>علّمها المكتب «تم الإنجاز»: تختفي من «المتبقية» وتظهر في «المنجزة».</summary>
        public bool OfficeDone { get; set; }

        /// <summary>محفوظة على هذا الجهاز فقط (لا صف لها على الخادم): تعليمها منجزة أو إعادة فتحها
        /// يُحفظ في السجل المحلي.</summary>
        public bool LocalOnly => Deleted || Id <= 0;
    }
}
