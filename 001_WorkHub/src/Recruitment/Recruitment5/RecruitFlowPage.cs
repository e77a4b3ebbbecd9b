/*
 * Builds a WPF page that runs the recruitment workflow in five views: a board with stage counts
 * per posting, offer approvals, candidate document checklists, posting channels and recruitment
 * agencies. The constructor picks the screen form from the tab index and checks access. It then
 * prepares the local schema, reconciles through an optional sync service, builds the controls and
 * loads every grid. Each Load method fetches a source DataTable from RecruitFlowSchema, keeps it
 * in a field and binds a separate display table whose hidden first column "_code" carries the row
 * key; the Sel helpers map the selected display row back to its source row by that key. Dialogs
 * save through RecruitFlowSchema or AgencyPortalLinks, then reload the affected grids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Employee.EmployeePro;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Recruitment.Recruitment5;

/// <summary>The recruitment workflow as tabs: the posting board, offer approvals, candidate
/// documents, posting channels and recruitment agencies.</summary>
public class RecruitFlowPage : UserControl, IThemeable
{
    /// <summary>
    /// Form names indexed by tab position. The constructor's tab index picks one, and that name is
    /// what the permission checks and the attachment window receive. The order must match the order
    /// in which Build adds the tabs, because PlacePanel uses the same index to pick the TabItem.
    /// </summary>
    internal static readonly string[] TabForms =
    {
        "RecFlowBoardForm", "RecOfferApprovalForm", "RecDocsForm", "RecChannelsForm", "RecAgenciesForm"
    };

    internal const string Module = "recruitment";
    private readonly string Form;
    /// <summary>
    /// -1 means no single tab was requested, so the whole TabControl is shown. A value from 0 to 4
    /// shows only that tab's content.
    /// </summary>
    private readonly int _tabSel = -1;
    private readonly int _language;
    private SyncService? _sync;

    /// <summary>
    /// True when the app language is 0. It selects the Arabic texts and the right-to-left flow set
    /// in the constructor.
    /// </summary>
    private bool Ar => _language == 0;
    /// <summary>
    /// These are evaluated on every access rather than cached, so each call asks PermissionGate
    /// again for the current form.
    /// </summary>
    private bool CanAdd => PermissionGate.CanAddScreen(Module, Form);
    private bool CanEdit => PermissionGate.CanEditScreen(Module, Form);

    private readonly Grid _root = new();
    /// <summary>
    /// One grid per view: board, offers, offers that have documents (upper grid of the documents
    /// view), documents of the selected offer (lower grid), postings for the channels view, and
    /// agencies.
    /// </summary>
    private readonly DataGrid _dgB = G(), _dgO = G(), _dgDo = G(), _dgD = G(), _dgC = G(), _dgA = G();
    private readonly TextBlock _lblB = L(), _lblO = L(), _lblD = L(), _lblC = L(), _lblA = L();
    private readonly ComboBox _cmbOShow = new() { Width = 200, Height = 32, Margin = new Thickness(0, 0, 6, 0) };
    /// <summary>
    /// Source tables from the last load. The Sel helpers search these rather than the bound views,
    /// so a selection can only be resolved against the data from the most recent reload.
    /// </summary>
    private DataTable _offers = new(), _docOffers = new(), _docs = new(), _posts = new(), _agencies = new();

    private static DataGrid G() => new()
    {
        AutoGenerateColumns = true, IsReadOnly = true, CanUserAddRows = false,
        SelectionMode = DataGridSelectionMode.Single, SelectionUnit = DataGridSelectionUnit.FullRow,
        HeadersVisibility = DataGridHeadersVisibility.Column, RowHeight = 30, FontSize = 12.5,
        GridLinesVisibility = DataGridGridLinesVisibility.All
    };
    private static TextBlock L() => new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };

    /// <summary>
    /// The tab argument defaults to -1, which shows every view under the first form's permissions.
    /// </summary>
    public RecruitFlowPage(int tab = -1)
    {
        // Default for -1 or an out-of-range index, in which case _tabSel stays -1. Example: tab 3
        // sets Form to "RecChannelsForm" and later shows only the channels view.
        Form = TabForms[0];
        if (tab >= 0 && tab < TabForms.Length) { _tabSel = tab; Form = TabForms[tab]; }
        _language = App.Language;
        FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        // Without access the constructor stops here, so no schema work, controls or data loads
        // happen.
        if (!PermissionGate.RequireAccess(this, Module, Form, true)) return;
        // Sync is optional. With no connection string, or if the SyncService constructor throws,
        // _sync stays null, and that null is what every later save call receives.
        try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns!); } catch { }
        // Schema preparation and reconciliation run before Build and before the loads, since every
        // Load queries through RecruitFlowSchema.
        RecruitFlowSchema.EnsureLocal();
        RecruitFlowSchema.Reconcile(_sync);
        Build();
        // Initial fill of every view. LoadDocOffers also refreshes the lower document grid.
        LoadBoard(); LoadOffers(); LoadDocOffers(); LoadPostings(); LoadAgencies();
        ApplyTheme(App.IsDarkMode);
    }

    /// <summary>
    /// The colour is a hex string parsed by BrushConverter. The click handler is attached once,
    /// when the button is created.
    /// </summary>
    private static Button Btn(string text, string color, RoutedEventHandler click)
    {
        var b = new Button
        {
            Content = text, Height = 32, MinWidth = 90, Margin = new Thickness(3, 2, 3, 2), Padding = new Thickness(10, 0, 10, 0),
            Foreground = Brushes.White, Background = (SolidColorBrush)new BrushConverter().ConvertFrom(color)!,
            BorderThickness = new Thickness(0), FontWeight = FontWeights.SemiBold, Cursor = Cursors.Hand
        };
        b.Click += click;
        return b;
    }
    private static string T(object? o) => RecruitFlowSchema.T(o);
    /// <summary>
    /// Returns empty text for DBNull or null. Any other value is converted to a date and formatted
    /// as year-month-day.
    /// </summary>
    private static string Dd(object o) => o is DBNull or null ? "" : Convert.ToDateTime(o).ToString("yyyy-MM-dd");
    /// <summary>
    /// A status line for every view: a dot in green for success, or a warning sign in red for
    /// failure.
    /// </summary>
    private static void Msg(TextBlock l, string m, bool ok) { l.Text = (ok ? "● " : "⚠ ") + m; l.Foreground = ok ? Brushes.SeaGreen : Brushes.IndianRed; }
    private static TextBox Tb(string v = "") => new() { Height = 30, VerticalContentAlignment = VerticalAlignment.Center, Text = v };
    /// <summary>
    /// Dialogs size their height to the content, keep the given width and inherit the page's flow
    /// direction. Any failure while setting Owner is ignored, and the dialog then opens without an
    /// owner.
    /// </summary>
    private Window Dlg(string title, int width = 560)
    {
        var w = new Window { Title = title, Width = width, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize, FlowDirection = FlowDirection };
        try { w.Owner = Window.GetWindow(this); } catch { }
        return w;
    }

    /// <summary>
    /// Returns a two-column form grid and an add delegate. Each add call places a label in the
    /// fixed 150-pixel column and the element in the star column, on a new auto-height row.
    /// </summary>
    private static (Grid Grid, Action<string, UIElement> Add) FormGrid()
    {
        var g = new Grid { Margin = new Thickness(16) };
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // Row counter captured by the returned delegate. The first add uses row 0, the next row 1,
        // and so on.
        int row = 0;
        return (g, (label, el) =>
        {
            g.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
            var tb = new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 3, 8, 3) };
            Grid.SetRow(tb, row); g.Children.Add(tb);
            // Overwrites any margin the element had, giving every row the same vertical spacing.
            if (el is FrameworkElement fe) fe.Margin = new Thickness(0, 3, 0, 3);
            Grid.SetRow(el, row); Grid.SetColumn(el, 1); g.Children.Add(el);
            row++;
        });
    }
    /// <summary>
    /// Builds a combo box whose items show the label and carry the value in Tag. The item whose Tag
    /// equals sel is preselected.
    /// </summary>
    private static ComboBox Opts(IEnumerable<(string Val, string Lbl)> items, string sel)
    {
        var c = new ComboBox { Height = 30 };
        foreach (var (v, l) in items) c.Items.Add(new ComboBoxItem { Content = l, Tag = v });
        // Falls back to the first item when no Tag matches, and to no selection when the list is
        // empty. Example: sel "Overseas" selects that item, while sel "Both" against the two
        // agency scopes selects "Local".
        c.SelectedItem = c.Items.Cast<ComboBoxItem>().FirstOrDefault(i => (string)i.Tag! == sel) ?? (object)(c.Items.Count > 0 ? c.Items[0] : null);
        return c;
    }
    /// <summary>
    /// Empty string when nothing is selected. Callers pass that on unchecked.
    /// </summary>
    private static string TagOf(ComboBox c) => (c.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
    private StackPanel Buttons(params Button[] b)
    {
        var p = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(16, 0, 16, 16) };
        foreach (var x in b) p.Children.Add(x);
        return p;
    }
    /// <summary>
    /// Lays out one view: the bar docked at the top, the status label docked at the bottom, and the
    /// body in between.
    /// </summary>
    private DockPanel Tab(UIElement bar, UIElement body, TextBlock lbl)
    {
        var p = new DockPanel();
        DockPanel.SetDock(bar, Dock.Top); p.Children.Add(bar);
        DockPanel.SetDock(lbl, Dock.Bottom); p.Children.Add(lbl);
        // Added last so that, as the DockPanel's last child, it fills the space left between bar
        // and label.
        p.Children.Add(body);
        return p;
    }

    /// <summary>
    /// Creates all controls and wires their events, then places either the tab strip or a single
    /// view into the card. Data is not loaded here.
    /// </summary>
    private void Build()
    {
        foreach (var dg in new[] { _dgB, _dgO, _dgDo, _dgD, _dgC, _dgA })
        {
            // Hides the key column from view. It stays in the bound table, where the Sel helpers
            // read it.
            dg.AutoGeneratingColumn += (_, e) => { if (e.PropertyName == "_code") e.Cancel = true; };
            ProHelp.Widen(dg);
        }
        foreach (var (v, ar, en) in new[] { ("todo", "تحتاج إجراء", "Needs action"), ("Pending", "⏳ قيد الاعتماد", "⏳ Pending"),
            ("Approved", "✅ المعتمدة", "✅ Approved"), ("", "الكل", "All") })
            _cmbOShow.Items.Add(new ComboBoxItem { Content = Ar ? ar : en, Tag = v });
        // The index is set before the handler is attached, so this does not trigger LoadOffers
        // during Build. The constructor loads the offers afterwards.
        _cmbOShow.SelectedIndex = 0;
        _cmbOShow.SelectionChanged += (_, __) => LoadOffers();
        // Choosing an offer in the upper documents grid reloads the lower grid for that offer.
        _dgDo.SelectionChanged += (_, __) => LoadDocs();
        _dgC.MouseDoubleClick += (_, __) => { if (CanEdit) ChannelsDlg(); };
        // Double-click opens the agency dialog without a permission check here. The dialog itself
        // only adds a Save button when the user is allowed.
        _dgA.MouseDoubleClick += (_, __) => AgencyDlg(false);

        var card = new Border
        {
            Background = Brushes.White, CornerRadius = new CornerRadius(12), Padding = new Thickness(16), Margin = new Thickness(15)
        };
        var panel = new DockPanel();
        var top = new DockPanel();
        // Only acts when the hosting window is a desktop window. Otherwise the click does nothing.
        var home = Btn("✕", "#EF4444", (_, __) => { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); });
        home.MinWidth = 36;
        DockPanel.SetDock(home, Dock.Right);
        top.Children.Add(home);
        var helpBtn = Btn(Ar ? "❓ مساعدة" : "❓ Help", "#0EA5E9", (_, __) => ShowHelp());
        DockPanel.SetDock(helpBtn, Dock.Right);
        top.Children.Add(helpBtn);
        top.Children.Add(new TextBlock { Text = Ar ? "🎯 مسار التوظيف" : "🎯 Recruitment workflow", FontSize = 20, FontWeight = FontWeights.Bold, Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#1E293B")!, Margin = new Thickness(0, 0, 0, 8) });
        DockPanel.SetDock(top, Dock.Top);
        panel.Children.Add(top);

        var tabs = new TabControl();
        // 1 — board
        var note = new TextBlock
        {
            Text = Ar
                ? "طلب التوظيف ← الإعلان ← المتقدمون ← الفرز ← المقابلات ← القائمة المختصرة ← العرض ← المستندات ← Onboarding ← تجهيز IT ← التعيين"
                : "Requisition → Posting → Applied → Screening → Interviews → Shortlist → Offer → Documents → Onboarding → IT → Hired",
            VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0), Foreground = Brushes.SlateGray
        };
        var boardBar = new WrapPanel();
        boardBar.Children.Add(note);
        boardBar.Children.Add(Btn(Ar ? "🔄 تحديث" : "🔄 Refresh", "#64748B", (_, __) => LoadBoard()));
        tabs.Items.Add(new TabItem { Header = Ar ? "🧭 لوحة المسار" : "🧭 Workflow board", Content = Tab(boardBar, _dgB, _lblB) });

        // 2 — offer approvals
        var offBar = new WrapPanel();
        offBar.Children.Add(_cmbOShow);
        // The offer actions exist only with edit rights. DecideOffer also receives CanEdit later.
        if (CanEdit)
        {
            offBar.Children.Add(Btn(Ar ? "📤 تقديم للاعتماد" : "📤 Submit for approval", "#2563EB", (_, __) => SubmitDlg()));
            offBar.Children.Add(Btn(Ar ? "✓ اعتماد" : "✓ Approve", "#16A34A", (_, __) => Decide("Approve")));
            offBar.Children.Add(Btn(Ar ? "↩ إعادة" : "↩ Return", "#B45309", (_, __) => Decide("Return")));
            offBar.Children.Add(Btn(Ar ? "✗ رفض" : "✗ Reject", "#DC2626", (_, __) => Decide("Reject")));
        }
        tabs.Items.Add(new TabItem { Header = Ar ? "📄 اعتماد العروض" : "📄 Offer approvals", Content = Tab(offBar, _dgO, _lblO) });

        // 3 — candidate documents
        var docBar = new WrapPanel();
        docBar.Children.Add(new TextBlock { Text = Ar ? "العروض المقبولة أو المعتمدة — اختر عرضاً لعرض مستنداته:" : "Accepted or approved offers — select one to see its documents:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) });
        if (CanEdit)
        {
            docBar.Children.Add(Btn(Ar ? "📋 إنشاء قائمة المستندات" : "📋 Create document list", "#0F766E", (_, __) => CreateDocs()));
            docBar.Children.Add(Btn(Ar ? "✏️ حالة المستند" : "✏️ Document status", "#2563EB", (_, __) => DocDlg()));
        }
        // Attachments are reachable without edit rights. Permissions are passed on to the
        // attachment window through Module and Form.
        docBar.Children.Add(Btn(Ar ? "📎 مرفق المستند" : "📎 Attachment", "#475569", (_, __) => DocAttach()));
        // Three rows: the offers grid, a caption, and the documents grid. The two grids share the
        // remaining height equally.
        var split = new Grid();
        split.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        split.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
        split.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        Grid.SetRow(_dgDo, 0); split.Children.Add(_dgDo);
        var dl = new TextBlock { Text = Ar ? "مستندات العرض المختار:" : "Documents of the selected offer:", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 4) };
        Grid.SetRow(dl, 1); split.Children.Add(dl);
        Grid.SetRow(_dgD, 2); split.Children.Add(_dgD);
        tabs.Items.Add(new TabItem { Header = Ar ? "🗂 مستندات المرشحين" : "🗂 Candidate documents", Content = Tab(docBar, split, _lblD) });

        // 4 — channels
        var chBar = new WrapPanel();
        if (CanEdit) chBar.Children.Add(Btn(Ar ? "📢 القنوات والمكاتب" : "📢 Channels & agencies", "#2563EB", (_, __) => ChannelsDlg()));
        chBar.Children.Add(Btn(Ar ? "📋 نص LinkedIn" : "📋 LinkedIn text", "#0A66C2", (_, __) => ShareDlg()));
        chBar.Children.Add(Btn(Ar ? "💾 فيد Indeed (XML)" : "💾 Indeed feed (XML)", "#2164F3", (_, __) => SaveIndeed()));
        tabs.Items.Add(new TabItem { Header = Ar ? "📢 قنوات الإعلان" : "📢 Posting channels", Content = Tab(chBar, _dgC, _lblC) });

        // 5 — agencies
        var agBar = new WrapPanel();
        if (CanAdd) agBar.Children.Add(Btn(Ar ? "➕ مكتب" : "➕ Agency", "#16A34A", (_, __) => AgencyDlg(true)));
        agBar.Children.Add(Btn(Ar ? "✏️ تعديل" : "✏️ Edit", "#475569", (_, __) => AgencyDlg(false)));
        agBar.Children.Add(Btn(Ar ? "🗓 جدول مقابلات المكتب (CSV)" : "🗓 Agency interview schedule (CSV)", "#0F766E", (_, __) => ExportSchedule()));
        agBar.Children.Add(Btn(Ar ? "🌍 بوابة المكتب" : "🌍 Agency portal", "#1D4ED8", async (_, __) => await PortalDlg()));
        agBar.Children.Add(Btn(Ar ? "📜 نشاط المكاتب على البوابة" : "📜 Agency portal activity", "#475569", async (_, __) => await PortalLog()));
        tabs.Items.Add(new TabItem { Header = Ar ? "🏢 مكاتب التوظيف" : "🏢 Agencies", Content = Tab(agBar, _dgA, _lblA) });

        // With a valid _tabSel, the chosen tab's content is moved straight into the panel and the
        // TabControl itself is never shown. Otherwise the whole TabControl is added.
        void PlacePanel(TabControl tc)
        {
            if (_tabSel >= 0 && _tabSel < tc.Items.Count && tc.Items[_tabSel] is TabItem ti && ti.Content is UIElement ui)
            {
                // The content is detached first because a WPF element can have only one logical
                // parent. Adding it to the panel while the TabItem still holds it would throw.
                ti.Content = null;
                panel.Children.Add(ui);
            }
            else panel.Children.Add(tc);
        }
        PlacePanel(tabs);
        card.Child = panel;
        // Clears any earlier content so the root holds exactly one card.
        _root.Children.Clear();
        _root.Children.Add(card);
        Content = _root;
    }

    // ===== Tab 1 — board ============================================
    private void LoadBoard()
    {
        // Fills the board with one row per posting from RecruitFlowSchema.Board. Channel codes are
        // turned into labels, and any error is shown in the board's status line.
        try
        {
            var t = RecruitFlowSchema.Board(Ar);
            var dt = new DataTable();
            // The key column comes first. Rows.Add is positional, so the header list and the value
            // list below must stay in the same order and length.
            dt.Columns.Add("_code");
            foreach (var h in Ar
                ? new[] { "الإعلان", "الوظيفة", "الحالة", "الشواغر", "النطاق", "القنوات", "طلب التوظيف", "المتقدمون", "الفرز",
                    "المقابلات", "المختصرة", "عروض قيد الاعتماد", "عروض مرسلة", "عروض مقبولة", "مستندات ناقصة", "Onboarding",
                    "طلبات IT مفتوحة", "تم التعيين" }
                : new[] { "Posting", "Position", "Status", "Vacancies", "Scope", "Channels", "Requisition", "Applied",
                    "Screening", "Interviewed", "Shortlisted", "Offers pending", "Offers sent", "Offers accepted",
                    "Docs missing", "Onboarding", "Open IT requests", "Hired" })
                dt.Columns.Add(h);
            foreach (DataRow r in t.Rows)
            {
                // posting_code is passed twice: once as the hidden key and once as the visible
                // "Posting" column. Channel codes are split on commas, empty parts are dropped,
                // and the labels are joined with the Arabic comma.
                dt.Rows.Add(r["posting_code"], r["posting_code"], r["title"], r["status"], r["vacancies"],
                    RecruitFlowSchema.ScopeLabel(T(r["scope"]), Ar),
                    string.Join("، ", T(r["channels"]).Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(c => RecruitFlowSchema.ChannelLabel(c, Ar))),
                    r["requisition"], r["applied"], r["screening"], r["interviewed"], r["shortlisted"],
                    r["offers_pending"], r["offers_sent"], r["offers_accepted"], r["docs_open"], r["onboarding"], r["it_open"], r["hired"]);
            }
            _dgB.ItemsSource = dt.DefaultView;
            // The Arabic status also sums the hired and missing-document counts over all rows. The
            // English status shows only the posting count.
            Msg(_lblB, Ar
                ? $"الإعلانات: {t.Rows.Count:N0} · المُعيَّنون: {t.Rows.Cast<DataRow>().Sum(r => RecruitFlowSchema.I(r["hired"])):N0} · مستندات ناقصة: {t.Rows.Cast<DataRow>().Sum(r => RecruitFlowSchema.I(r["docs_open"])):N0}"
                : $"Postings: {t.Rows.Count:N0}", true);
        }
        catch (Exception ex) { Msg(_lblB, ex.Message, false); }
    }

    // ===== Tab 2 — offer approvals ==================================
    private void LoadOffers()
    {
        try
        {
            // Rebuilds the offers view from the filter chosen in the combo box and shows whether
            // approval is mandatory.
            string tag = TagOf(_cmbOShow);
            string where = tag switch
            {
                "todo" => "AND (ISNULL(a.status,'') IN ('Pending','Returned','') AND ISNULL(o.status,'') IN ('Draft','Negotiating',''))",
                "" => "",
                _ => "AND a.status = N'" + RecruitFlowSchema.S(tag) + "'"
            };
            _offers = RecruitFlowSchema.Offers(where, Ar);
            var dt = new DataTable();
            dt.Columns.Add("_code");
            foreach (var h in Ar
                ? new[] { "العرض", "المرشح", "الوظيفة", "الإعلان", "تاريخ العرض", "الإجمالى", "سقف الإعلان", "حالة العرض", "الاعتماد", "المسار", "قرار", "ملاحظة" }
                : new[] { "Offer", "Candidate", "Position", "Posting", "Offer date", "Total", "Posting cap", "Offer status", "Approval", "Route", "Decided by", "Comment" })
                dt.Columns.Add(h);
            foreach (DataRow r in _offers.Rows)
            {
                // The posting cap is left blank when salary_to is zero or less. Route "OverBudget"
                // shows the above-cap warning and "InBudget" shows within cap; any other value
                // shows nothing.
                dt.Rows.Add(r["offer_code"], r["offer_code"], r["cand"], r["job_title"], r["posting_id"], Dd(r["offer_date"]),
                    RecruitFlowSchema.D(r["total_package"]).ToString("N2"),
                    RecruitFlowSchema.D(r["salary_to"]) > 0 ? RecruitFlowSchema.D(r["salary_to"]).ToString("N2") : "",
                    r["offer_status"], RecruitFlowSchema.ApprovalLabel(T(r["appr"]), Ar),
                    T(r["route"]) == "OverBudget" ? (Ar ? "⚠ فوق السقف" : "⚠ Above cap") : T(r["route"]) == "InBudget" ? (Ar ? "ضمن السقف" : "Within cap") : "",
                    r["decided_by"], r["comment"]);
            }
            _dgO.ItemsSource = dt.DefaultView;
            // Decides which note follows the count: approval is mandatory, or how to define the
            // approval workflow.
            bool req = RecruitFlowSchema.ApprovalRequired();
            string note = req
                ? (Ar ? "سير اعتماد العروض مُعرَّف — لا يُرسَل العرض قبل اعتماده." : "An offer approval workflow is defined — offers cannot be sent before approval.")
                : (Ar ? "لا يوجد سير لاعتماد العروض؛ عرّفه من «مسارات الموافقات» ← «مسارات جاهزة» ← «اعتماد عرض العمل» ليصبح الاعتماد إلزامياً." : "No offer approval workflow is defined; define one in «Approval Workflows» ← «Ready workflows» ← «Job offer approval» to make approval mandatory.");
            Msg(_lblO, (Ar ? $"المعروض: {_offers.Rows.Count:N0} — " : $"Shown: {_offers.Rows.Count:N0} — ") + note, true);
        }
        catch (Exception ex) { Msg(_lblO, ex.Message, false); }
    }
    /// <summary>
    /// Resolves the selected display row to the source offer row. With no selection it writes a
    /// prompt to the given label and returns null.
    /// </summary>
    private DataRow? SelOffer(DataGrid g, DataTable t, TextBlock l)
    {
        if (g.SelectedItem is not DataRowView rv) { Msg(l, Ar ? "اختر عرضاً" : "Select an offer", false); return null; }
        // Also returns null, without a message, when the key is no longer in the source table.
        return t.Rows.Cast<DataRow>().FirstOrDefault(x => T(x["offer_code"]) == (rv["_code"]?.ToString() ?? ""));
    }

    /// <summary>
    /// Opens the submit dialog for the selected offer and reloads the offers and the board when it
    /// closes, however it closes.
    /// </summary>
    private void SubmitDlg()
    {
        var r = SelOffer(_dgO, _offers, _lblO); if (r == null) return;
        var w = Dlg((Ar ? "تقديم العرض للاعتماد — " : "Submit offer — ") + T(r["cand"]));
        var (g, add) = FormGrid();
        // Prefilled from the offer's stored technician flag, which is passed to SubmitOffer as the
        // user leaves it.
        var chk = new CheckBox { IsChecked = RecruitFlowSchema.I(r["is_technician"]) == 1, Content = Ar ? "وظيفة فنية (تُطلب شهادة المهنة واختبار المهارة)" : "Technician role (trade certificate and trade test required)" };
        add("", chk);
        var p = new StackPanel();
        p.Children.Add(g);
        p.Children.Add(new TextBlock { Text = Ar ? "إجمالى العرض فوق «الراتب إلى» فى الإعلان ⇒ يمر على خطوات «فوق السقف» (المالية/المدير العام) إن عُرِّفت." : "An offer total above the posting «salary to» goes through the «above cap» steps (finance/GM) if defined.", Foreground = Brushes.SlateGray, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(16, 0, 16, 6) });
        p.Children.Add(Buttons(Btn(Ar ? "📤 تقديم" : "📤 Submit", "#2563EB", (_, __) =>
        {
            // SubmitOffer returns a message and a success flag. On failure the message box appears
            // and the dialog stays open for another try.
            var (m, ok) = RecruitFlowSchema.SubmitOffer(_sync, T(r["offer_code"]), chk.IsChecked == true, Ar);
            if (!ok) { msgs.Show(m); return; }
            // Setting DialogResult closes the modal dialog.
            Msg(_lblO, m, true); w.DialogResult = true;
        }), Btn(Ar ? "إغلاق" : "Close", "#9CA3AF", (_, __) => w.Close())));
        w.Content = p;
        w.ShowDialog();
        LoadOffers(); LoadBoard();
    }
    /// <summary>
    /// Applies Approve, Return or Reject to the selected offer. Return and Reject require a written
    /// reason; Approve only asks for confirmation.
    /// </summary>
    private void Decide(string action)
    {
        var r = SelOffer(_dgO, _offers, _lblO); if (r == null) return;
        string comment = "";
        if (action != "Approve")
        {
            var w = Dlg(action == "Reject" ? (Ar ? "رفض العرض" : "Reject offer") : (Ar ? "إعادة العرض للتعديل" : "Return offer"), 560);
            var (g, add) = FormGrid();
            var tc = Tb();
            add(Ar ? "السبب" : "Reason", tc);
            var p = new StackPanel();
            p.Children.Add(g);
            // Set only by Confirm with a non-empty reason. Closing the window any other way leaves
            // it false and cancels the action.
            bool go = false;
            p.Children.Add(Buttons(Btn(Ar ? "تأكيد" : "Confirm", "#DC2626", (_, __) =>
            {
                // Whitespace-only text counts as empty. Example: "   " shows the prompt and keeps
                // the dialog open.
                if ((tc.Text ?? "").Trim().Length == 0) { msgs.Show(Ar ? "اكتب السبب." : "Enter the reason."); return; }
                go = true; w.Close();
            })));
            w.Content = p;
            w.ShowDialog();
            if (!go) return;
            comment = tc.Text.Trim();
        }
        else if (!msk_ask.Show(Ar ? "اعتماد هذا العرض؟" : "Approve this offer?")) return;
        // CanEdit is passed along with the action. Any failure is shown both in the status line
        // and in a message box, and both views reload either way.
        var (msg, ok) = RecruitFlowSchema.DecideOffer(_sync, T(r["offer_code"]), action, comment, CanEdit, Ar);
        Msg(_lblO, msg, ok);
        if (!ok) msgs.Show(msg);
        LoadOffers(); LoadBoard();
    }

    // ===== Tab 3 — candidate documents ==============================
    private void LoadDocOffers()
    {
        try
        {
            // Lists offers that are accepted, approved, or already have at least one row in
            // rec_offer_docs, so an offer keeps its checklist visible after its status changes.
            _docOffers = RecruitFlowSchema.Offers("AND (o.status = 'Accepted' OR a.status = 'Approved' OR EXISTS (SELECT 1 FROM rec_offer_docs d WHERE d.offer_code = o.offer_code))", Ar);
            var dt = new DataTable();
            dt.Columns.Add("_code");
            foreach (var h in Ar ? new[] { "العرض", "المرشح", "الوظيفة", "حالة العرض", "فنى", "المستندات", "الناقص", "الجاهزية" }
                : new[] { "Offer", "Candidate", "Position", "Offer status", "Technician", "Documents", "Missing", "Readiness" })
                dt.Columns.Add(h);
            foreach (DataRow r in _docOffers.Rows)
            {
                // Readiness follows from the two counts. Example: 6 documents with 0 open gives
                // "complete", 6 with 2 open gives "incomplete", and 0 documents gives "list not
                // created".
                int n = RecruitFlowSchema.I(r["docs_total"]), miss = RecruitFlowSchema.I(r["docs_open"]);
                dt.Rows.Add(r["offer_code"], r["offer_code"], r["cand"], r["job_title"], r["offer_status"],
                    RecruitFlowSchema.I(r["is_technician"]) == 1 ? "✓" : "",
                    n, miss, n == 0 ? (Ar ? "لم تُنشأ القائمة" : "List not created") : miss == 0 ? (Ar ? "✅ مكتملة — جاهز للـ Onboarding" : "✅ Complete — ready for onboarding") : (Ar ? "⏳ ناقصة" : "⏳ Incomplete"));
            }
            _dgDo.ItemsSource = dt.DefaultView;
            // Rebinding the upper grid can change its selection, so the lower grid is reloaded to
            // match.
            LoadDocs();
        }
        catch (Exception ex) { Msg(_lblD, ex.Message, false); }
    }
    private void LoadDocs()
    {
        try
        {
            // The key of the selected upper-grid offer, or empty text when none is selected.
            string code = (_dgDo.SelectedItem as DataRowView)?["_code"]?.ToString() ?? "";
            // With no offer selected an empty table is used, so the lower grid shows headers only
            // and the status line asks for a selection.
            _docs = code.Length > 0 ? RecruitFlowSchema.Docs(code) : new DataTable();
            var dt = new DataTable();
            dt.Columns.Add("_code");
            foreach (var h in Ar ? new[] { "المستند", "مطلوب", "الحالة", "تاريخ الاستلام", "تحقَّق منه", "الانتهاء", "ملاحظات" }
                : new[] { "Document", "Required", "Status", "Received", "Verified by", "Expiry", "Notes" })
                dt.Columns.Add(h);
            foreach (DataRow r in _docs.Rows)
                dt.Rows.Add(r["code"], RecruitFlowSchema.DocLabel(T(r["doc_type"]), Ar), RecruitFlowSchema.I(r["required"]) == 1 ? "✓" : "",
                    RecruitFlowSchema.DocStatusLabel(T(r["status"]), Ar), Dd(r["received_date"]), r["verified_by"], Dd(r["expiry_date"]), r["notes"]);
            _dgD.ItemsSource = dt.DefaultView;
            Msg(_lblD, code.Length == 0 ? (Ar ? "اختر عرضاً من الجدول العلوى" : "Select an offer above") : (Ar ? $"المستندات: {_docs.Rows.Count:N0}" : $"Documents: {_docs.Rows.Count:N0}"), true);
        }
        catch (Exception ex) { Msg(_lblD, ex.Message, false); }
    }
    /// <summary>
    /// Creates the document checklist for the selected offer and reports how many documents
    /// EnsureDocs added.
    /// </summary>
    private void CreateDocs()
    {
        var r = SelOffer(_dgDo, _docOffers, _lblD); if (r == null) return;
        // The question is asked only when the stored flag is not 1, because || short-circuits.
        // Offers already marked as technician skip it.
        bool tech = RecruitFlowSchema.I(r["is_technician"]) == 1 || msk_ask.Show(Ar ? "هل الوظيفة فنية؟ (تُضاف شهادة المهنة واختبار المهارة)" : "Is it a technician role? (adds trade certificate and trade test)");
        // The count comes back from EnsureDocs. The status line shows whatever number it returns.
        int added = RecruitFlowSchema.EnsureDocs(_sync, T(r["offer_code"]), T(r["candidate_id"]), tech);
        Msg(_lblD, Ar ? $"أُضيف {added} مستند إلى القائمة" : $"{added} documents added", true);
        LoadDocOffers();
    }
    /// <summary>
    /// Resolves the selected lower-grid row to its source document row by the document "code".
    /// </summary>
    private DataRow? SelDoc()
    {
        if (_dgD.SelectedItem is not DataRowView rv) { Msg(_lblD, Ar ? "اختر مستنداً من الجدول السفلى" : "Select a document in the lower grid", false); return null; }
        return _docs.Rows.Cast<DataRow>().FirstOrDefault(x => T(x["code"]) == (rv["_code"]?.ToString() ?? ""));
    }
    /// <summary>
    /// Edits a document's status, expiry date and notes. Afterwards it reloads the offers and
    /// restores the upper-grid selection.
    /// </summary>
    private void DocDlg()
    {
        var r = SelDoc(); if (r == null) return;
        var w = Dlg(RecruitFlowSchema.DocLabel(T(r["doc_type"]), Ar));
        var (g, add) = FormGrid();
        // The four document statuses. The stored status is preselected, or the first one if it
        // does not match.
        var cSt = Opts(new[] { "Pending", "Received", "Verified", "Waived" }.Select(s => (s, RecruitFlowSchema.DocStatusLabel(s, Ar))), T(r["status"]));
        var dpExp = new DatePicker { Height = 30, SelectedDate = RecruitFlowSchema.Dt(r["expiry_date"]) };
        var tn = Tb(T(r["notes"]));
        add(Ar ? "الحالة" : "Status", cSt);
        add(Ar ? "تاريخ الانتهاء" : "Expiry date", dpExp);
        add(Ar ? "ملاحظات / سبب الإعفاء" : "Notes / waiver reason", tn);
        var p = new StackPanel();
        p.Children.Add(g);
        p.Children.Add(Buttons(Btn(Ar ? "💾 حفظ" : "💾 Save", "#16A34A", (_, __) =>
        {
            // SetDoc receives the tag of the chosen status and a nullable expiry date. On failure
            // the dialog stays open.
            var (m, ok) = RecruitFlowSchema.SetDoc(_sync, T(r["code"]), TagOf(cSt), dpExp.SelectedDate, tn.Text ?? "", Ar);
            if (!ok) { msgs.Show(m); return; }
            Msg(_lblD, m, true); w.DialogResult = true;
        }), Btn(Ar ? "إغلاق" : "Close", "#9CA3AF", (_, __) => w.Close())));
        w.Content = p;
        w.ShowDialog();
        // The selected offer key is kept before the reload, because LoadDocOffers rebinds the
        // grid.
        var sel = _dgDo.SelectedItem as DataRowView;
        string keep = sel?["_code"]?.ToString() ?? "";
        LoadDocOffers();
        // Reselecting fires SelectionChanged, which reloads the lower grid for the same offer. If
        // the offer dropped out of the list, nothing is selected.
        _dgDo.SelectedItem = (_dgDo.ItemsSource as DataView)?.Cast<DataRowView>().FirstOrDefault(x => (x["_code"]?.ToString() ?? "") == keep);
    }
    /// <summary>
    /// Opens attachments for the selected document under the "OfferDoc" type, keyed by the document
    /// code.
    /// </summary>
    private void DocAttach()
    {
        var r = SelDoc(); if (r == null) return;
        AttachmentsWindow.ShowFor(this, "OfferDoc", T(r["code"]), RecruitFlowSchema.DocLabel(T(r["doc_type"]), Ar), App.Language, App.IsDarkMode, Module, Form);
    }

    // ===== Tab 4 — channels =========================================
    private void LoadPostings()
    {
        try
        {
            // Loads postings for the channels view and maps stored agency codes to agency names.
            _posts = RecruitFlowSchema.Postings(Ar);
            // Built from Agencies(false). ToDictionary throws on a duplicate code, and that
            // exception would end in the catch and show its message in the status line.
            var ag = RecruitFlowSchema.Agencies(false).Rows.Cast<DataRow>().ToDictionary(x => T(x["code"]), x => T(x["name"]));
            var dt = new DataTable();
            dt.Columns.Add("_code");
            foreach (var h in Ar ? new[] { "الإعلان", "الوظيفة", "الحالة", "النطاق", "القنوات", "المكاتب", "المتقدمون", "طلب التوظيف", "آخر موعد" }
                : new[] { "Posting", "Position", "Status", "Scope", "Channels", "Agencies", "Applicants", "Requisition", "Closing" })
                dt.Columns.Add(h);
            // Agency codes without a matching name are shown as the raw code.
            foreach (DataRow r in _posts.Rows)
                dt.Rows.Add(r["posting_code"], r["posting_code"], r["title"], r["status"],
                    RecruitFlowSchema.ScopeLabel(T(r["scope"]), Ar),
                    string.Join("، ", T(r["channels"]).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(c => RecruitFlowSchema.ChannelLabel(c, Ar))),
                    string.Join("، ", T(r["agencies"]).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(c => ag.TryGetValue(c, out var n) ? n : c)),
                    r["apps"], r["requisition"], Dd(r["closing_date"]));
            _dgC.ItemsSource = dt.DefaultView;
            Msg(_lblC, Ar ? $"الإعلانات: {_posts.Rows.Count:N0}" : $"Postings: {_posts.Rows.Count:N0}", true);
        }
        catch (Exception ex) { Msg(_lblC, ex.Message, false); }
    }
    /// <summary>
    /// Resolves the selected posting by posting_code, prompting in the channels status line when
    /// nothing is selected.
    /// </summary>
    private DataRow? SelPost()
    {
        if (_dgC.SelectedItem is not DataRowView rv) { Msg(_lblC, Ar ? "اختر إعلاناً" : "Select a posting", false); return null; }
        return _posts.Rows.Cast<DataRow>().FirstOrDefault(x => T(x["posting_code"]) == (rv["_code"]?.ToString() ?? ""));
    }
    /// <summary>
    /// Edits a posting's scope, channels and assigned agencies, then reloads postings and the
    /// board, which also shows channels.
    /// </summary>
    private void ChannelsDlg()
    {
        var r = SelPost(); if (r == null) return;
        var w = Dlg((Ar ? "قنوات الإعلان — " : "Channels — ") + T(r["title"]), 620);
        var (g, add) = FormGrid();
        // Postings offer three scopes including "Both". The agency dialog offers only Local and
        // Overseas.
        var cScope = Opts(new[] { ("Local", RecruitFlowSchema.ScopeLabel("Local", Ar)), ("Overseas", RecruitFlowSchema.ScopeLabel("Overseas", Ar)), ("Both", RecruitFlowSchema.ScopeLabel("Both", Ar)) }, T(r["scope"]));
        // Current channel codes from the comma-separated field. They decide which checkboxes start
        // checked.
        var cur = T(r["channels"]).Split(',', StringSplitOptions.RemoveEmptyEntries).ToHashSet();
        var chPanel = new WrapPanel();
        // ToList runs the Select at once, so every checkbox is created and added to the panel here
        // rather than on first use later.
        var chks = RecruitFlowSchema.Channels.Select(c =>
        {
            var cb = new CheckBox { Content = RecruitFlowSchema.ChannelLabel(c, Ar), Tag = c, IsChecked = cur.Contains(c), Margin = new Thickness(0, 2, 12, 2) };
            chPanel.Children.Add(cb);
            return cb;
        }).ToList();
        var curAg = T(r["agencies"]).Split(',', StringSplitOptions.RemoveEmptyEntries).ToHashSet();
        var agPanel = new WrapPanel();
        // The agency checkboxes use Agencies(true), and each Tag carries the agency code that is
        // saved.
        var agChks = RecruitFlowSchema.Agencies(true).Rows.Cast<DataRow>().Select(a =>
        {
            var cb = new CheckBox { Content = T(a["name"]) + " (" + T(a["country"]) + ")", Tag = T(a["code"]), IsChecked = curAg.Contains(T(a["code"])), Margin = new Thickness(0, 2, 12, 2) };
            agPanel.Children.Add(cb);
            return cb;
        }).ToList();
        add(Ar ? "النطاق" : "Scope", cScope);
        add(Ar ? "القنوات" : "Channels", chPanel);
        // With no agencies to list, a hint replaces the checkbox panel.
        add(Ar ? "المكاتب" : "Agencies", agChks.Count > 0 ? agPanel : new TextBlock { Text = Ar ? "لا توجد مكاتب — أضفها من «مكاتب التوظيف»." : "No agencies — add them in «Agencies».", Foreground = Brushes.SlateGray });
        var p = new StackPanel();
        p.Children.Add(g);
        p.Children.Add(Buttons(Btn(Ar ? "💾 حفظ" : "💾 Save", "#16A34A", (_, __) =>
        {
            // Only checked items are passed, as code sequences, together with the chosen scope
            // tag.
            var (m, ok) = RecruitFlowSchema.SaveChannels(_sync, T(r["posting_code"]), TagOf(cScope),
                chks.Where(k => k.IsChecked == true).Select(k => (string)k.Tag!),
                agChks.Where(k => k.IsChecked == true).Select(k => (string)k.Tag!), Ar);
            if (!ok) { msgs.Show(m); return; }
            Msg(_lblC, m, true); w.DialogResult = true;
        }), Btn(Ar ? "إغلاق" : "Close", "#9CA3AF", (_, __) => w.Close())));
        w.Content = p;
        w.ShowDialog();
        LoadPostings(); LoadBoard();
    }
    /// <summary>
    /// Shows the share text generated from the selected posting row.
    /// </summary>
    private void ShareDlg()
    {
        var r = SelPost(); if (r == null) return;
        string text = RecruitFlowSchema.ShareText(r, Ar);
        var w = Dlg(Ar ? "نص النشر على LinkedIn" : "LinkedIn post text", 640);
        // The text box is editable, so the copied text is whatever the user leaves in it.
        var tb = new TextBox { Text = text, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 340, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Margin = new Thickness(16) };
        var p = new StackPanel();
        p.Children.Add(tb);
        p.Children.Add(new TextBlock { Text = Ar ? "انسخ النص والصقه فى منشور أو إعلان وظيفة على LinkedIn. النشر الآلى المباشر يتطلب اعتماد شريك من LinkedIn." : "Copy the text and paste it into a LinkedIn post or job. Direct automatic posting requires LinkedIn partner approval.", Foreground = Brushes.SlateGray, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(16, 0, 16, 6) });
        // Clipboard errors are ignored. In that case the status line is not updated.
        p.Children.Add(Buttons(Btn(Ar ? "📋 نسخ" : "📋 Copy", "#0A66C2", (_, __) => { try { System.Windows.Clipboard.SetText(tb.Text); Msg(_lblC, Ar ? "نُسخ النص" : "Copied", true); } catch { } }),
            Btn(Ar ? "إغلاق" : "Close", "#9CA3AF", (_, __) => w.Close())));
        w.Content = p;
        w.ShowDialog();
    }
    /// <summary>
    /// Writes an XML feed of the currently loaded postings to a file the user chooses.
    /// </summary>
    private void SaveIndeed()
    {
        try
        {
            // Uses the English company name unless it is empty, then the Arabic name. "Company" is
            // used when the query returns null.
            string company = DatabaseHelper.ExecuteScalar<string>("SELECT TOP 1 ISNULL(NULLIF(company_name_en,''), company_name_ar) FROM company_info") ?? "Company";
            // Built from _posts as last loaded, so the feed reflects the grid and not a fresh
            // query.
            string xml = RecruitFlowSchema.IndeedXml(_posts, company);
            // The job count is the number of "<job>" tags in the generated text. With zero,
            // nothing is saved.
            int jobs = System.Text.RegularExpressions.Regex.Matches(xml, "<job>").Count;
            if (jobs == 0) { msgs.Show(Ar ? "لا توجد إعلانات مفتوحة مختارة لها قناة Indeed." : "No open postings have the Indeed channel."); return; }
            var d = new SaveFileDialog { FileName = "indeed-jobs.xml", Filter = "XML|*.xml" };
            if (d.ShowDialog() != true) return;
            // UTF-8 without a byte-order mark, unlike the CSV export below.
            File.WriteAllText(d.FileName, xml, new UTF8Encoding(false));
            Msg(_lblC, Ar ? $"حُفظ الفيد ({jobs} إعلان). ارفعه على موقع الشركة وسجّل رابطه لدى Indeed." : $"Feed saved ({jobs} jobs). Upload it to the company website and register the URL with Indeed.", true);
        }
        catch (Exception ex) { msgs.Show(ex.Message); }
    }

    // ===== Tab 5 — agencies =========================================
    private void LoadAgencies()
    {
        try
        {
            // Loads the agency register. The display table shows a tick for active agencies.
            _agencies = RecruitFlowSchema.Agencies(false);
            var dt = new DataTable();
            dt.Columns.Add("_code");
            foreach (var h in Ar ? new[] { "المكتب", "الدولة", "النطاق", "المسؤول", "البريد", "الهاتف", "فعّال", "ملاحظات" }
                : new[] { "Agency", "Country", "Scope", "Contact", "Email", "Phone", "Active", "Notes" })
                dt.Columns.Add(h);
            foreach (DataRow r in _agencies.Rows)
                dt.Rows.Add(r["code"], r["name"], r["country"], RecruitFlowSchema.ScopeLabel(T(r["scope"]), Ar),
                    r["contact"], r["email"], r["phone"], RecruitFlowSchema.I(r["is_active"]) == 1 ? "✓" : "", r["notes"]);
            _dgA.ItemsSource = dt.DefaultView;
            Msg(_lblA, Ar ? $"المكاتب: {_agencies.Rows.Count:N0}" : $"Agencies: {_agencies.Rows.Count:N0}", true);
        }
        catch (Exception ex) { Msg(_lblA, ex.Message, false); }
    }
    /// <summary>
    /// Resolves the selected agency by code, prompting in the agencies status line when nothing is
    /// selected.
    /// </summary>
    private DataRow? SelAgency()
    {
        if (_dgA.SelectedItem is not DataRowView rv) { Msg(_lblA, Ar ? "اختر مكتباً" : "Select an agency", false); return null; }
        return _agencies.Rows.Cast<DataRow>().FirstOrDefault(x => T(x["code"]) == (rv["_code"]?.ToString() ?? ""));
    }
    /// <summary>
    /// Shows the agency form for a new agency (isNew) or for the selected one. Saving is allowed
    /// only with the matching permission.
    /// </summary>
    private void AgencyDlg(bool isNew)
    {
        // A new agency has no source row, so A returns empty text for every field.
        var r = isNew ? null : SelAgency();
        if (!isNew && r == null) return;
        var w = Dlg(isNew ? (Ar ? "مكتب توظيف جديد" : "New agency") : A("name"), 560);
        var (g, add) = FormGrid();
        var tName = Tb(A("name"));
        var tCountry = Tb(A("country"));
        // A new agency defaults to scope "Overseas". An existing one preselects its stored scope.
        var cScope = Opts(new[] { ("Local", RecruitFlowSchema.ScopeLabel("Local", Ar)), ("Overseas", RecruitFlowSchema.ScopeLabel("Overseas", Ar)) }, r == null ? "Overseas" : A("scope"));
        var tContact = Tb(A("contact"));
        var tEmail = Tb(A("email"));
        var tPhone = Tb(A("phone"));
        var tNotes = Tb(A("notes"));
        // A new agency starts as active. An existing one shows its stored flag.
        var chk = new CheckBox { IsChecked = r == null || RecruitFlowSchema.I(r["is_active"]) == 1, Content = Ar ? "فعّال" : "Active" };
        add(Ar ? "اسم المكتب" : "Name", tName);
        add(Ar ? "الدولة" : "Country", tCountry);
        add(Ar ? "النطاق" : "Scope", cScope);
        add(Ar ? "المسؤول" : "Contact", tContact);
        add(Ar ? "البريد" : "Email", tEmail);
        add(Ar ? "الهاتف" : "Phone", tPhone);
        add("", chk);
        add(Ar ? "ملاحظات" : "Notes", tNotes);
        // Local function, callable above its declaration. It reads the captured row, which is null
        // for a new agency.
        string A(string c) => r == null ? "" : T(r[c]);
        var p = new StackPanel();
        p.Children.Add(g);
        // Without the permission the form opens with no buttons at all, so only the window's own
        // close remains.
        if (isNew ? CanAdd : CanEdit)
            p.Children.Add(Buttons(Btn(Ar ? "💾 حفظ" : "💾 Save", "#16A34A", (_, __) =>
            {
                // An empty code asks SaveAgency for a new record. The first returned value is
                // discarded.
                var (_, msg) = RecruitFlowSchema.SaveAgency(_sync, r == null ? "" : T(r["code"]), tName.Text ?? "", tCountry.Text ?? "",
                    TagOf(cScope), tContact.Text ?? "", tEmail.Text ?? "", tPhone.Text ?? "", chk.IsChecked == true, tNotes.Text ?? "", Ar);
                // A non-empty message is treated as a failure and keeps the dialog open. Empty
                // means saved.
                if (msg.Length > 0) { msgs.Show(msg); return; }
                w.DialogResult = true;
            }), Btn(Ar ? "إغلاق" : "Close", "#9CA3AF", (_, __) => w.Close())));
        w.Content = p;
        w.ShowDialog();
        // Postings are reloaded too, because they show agency names.
        LoadAgencies(); LoadPostings();
    }
    /// <summary>
    /// Shows the agency's portal link, and with edit rights lets the user create or replace the
    /// link, issue a new code or disable the portal.
    /// </summary>
    private async System.Threading.Tasks.Task PortalDlg()
    {
        var r = SelAgency(); if (r == null) return;
        string code = T(r["code"]), name = T(r["name"]);
        // ok false means the lookup failed and err explains why. ok true with a null info means
        // the agency has no active link.
        var (ok, info, err) = await AgencyPortalLinks.GetAsync(code);
        if (!ok) { msgs.Show((Ar ? "تعذّر القراءة: " : "Could not load: ") + err); return; }
        var w = Dlg((Ar ? "🌍 بوابة المكتب — " : "🌍 Agency portal — ") + name, 640);
        TextBlock? pinBox = null;
        var p = new StackPanel { Margin = new Thickness(16) };
        p.Children.Add(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8),
            Text = Ar
                ? "صفحة ويب للمكتب يدخلها برمز من 6 أرقام: يرى الإعلانات المخصّصة له فى «القنوات والمكاتب»، ويقدّم مرشحين مع السيرة الذاتية، ويحدّد مواعيد مقابلات مرشحيه ويعدّلها ويغيّر وظيفة المرشح قبل المقابلات. كل ذلك يصل هنا بالمزامنة ويُسجَّل فى «نشاط المكاتب»."
                : "A web page the agency opens with a 6-digit code: it sees the postings assigned to it under «Channels & agencies», submits candidates with CVs, schedules and changes its candidates' interviews and changes a candidate's position before interviews. Everything arrives here through sync and is logged under «Agency portal activity»."
        });
        // Read-only text box that the copy button reads. With no link it holds a placeholder text.
        var tb = new TextBox { IsReadOnly = true, FontFamily = new FontFamily("Consolas"), FontSize = 13, Height = 32, VerticalContentAlignment = VerticalAlignment.Center, FlowDirection = FlowDirection.LeftToRight, Text = info != null ? info.Url : (Ar ? "لا يوجد رابط فعّال" : "No active link") };
        p.Children.Add(tb);
        // An empty LastLogin is shown as not used yet.
        if (info != null)
            p.Children.Add(new TextBlock { Foreground = Brushes.SlateGray, Margin = new Thickness(0, 6, 0, 0),
                Text = (Ar ? "أُنشئ: " : "Created: ") + info.Created + (info.LastLogin.Length > 0 ? (Ar ? " · آخر دخول: " : " · Last sign-in: ") + info.LastLogin : (Ar ? " · لم يدخل بعد" : " · Not used yet")) });
        pinBox = new TextBlock { FontSize = 22, FontWeight = FontWeights.Bold, Foreground = Brushes.DarkGreen, Margin = new Thickness(0, 10, 0, 0), FlowDirection = FlowDirection.LeftToRight, HorizontalAlignment = HorizontalAlignment.Left };
        p.Children.Add(pinBox);
        // Shows the new URL and code. The code appears only in this dialog, so the message box
        // asks the user to send it now.
        void ShowCreated(string url, string pin)
        {
            tb.Text = url;
            pinBox!.Text = (Ar ? "رمز الدخول: " : "Access code: ") + pin;
            msgs.Show(Ar ? "انسخ الرابط والرمز " + pin + " وأرسلهما للمكتب الآن — الرمز لا يُعرض مرة أخرى." : "Copy the link and the code " + pin + " and send them to the agency now — the code is not shown again.");
        }
        var b = Buttons(
            Btn(Ar ? "📋 نسخ الرابط والرمز" : "📋 Copy link and code", "#2563EB", (_, __) =>
            {
                // Copies the URL and the code line. Before a code is issued the second line is
                // empty, and clipboard errors are ignored.
                try { System.Windows.Clipboard.SetText(tb.Text + Environment.NewLine + pinBox!.Text); } catch { }
            }));
        if (CanEdit)
        {
            b.Children.Add(Btn(info != null ? (Ar ? "🔁 رابط جديد" : "🔁 New link") : (Ar ? "➕ إنشاء رابط" : "➕ Create link"), "#B45309", async (_, __) =>
            {
                // Replacing an existing link needs confirmation. A first link is created without
                // asking.
                if (info != null && !msk_ask.Show(Ar ? "الرابط الجديد يوقف الرابط الحالى ورمزه. متابعة؟" : "A new link stops the current link and its code. Continue?")) return;
                var (k, url, pin, m) = await AgencyPortalLinks.CreateAsync(code);
                if (!k) { msgs.Show(m); return; }
                ShowCreated(url, pin);
            }));
            // New code and Disable are offered only when a link exists.
            if (info != null)
            {
                b.Children.Add(Btn(Ar ? "🔑 رمز جديد" : "🔑 New code", "#0F766E", async (_, __) =>
                {
                    if (!msk_ask.Show(Ar ? "إصدار رمز جديد يوقف الرمز الحالى ويُخرج المكتب من البوابة. متابعة؟" : "A new code stops the current code and signs the agency out. Continue?")) return;
                    var (k, pin, m) = await AgencyPortalLinks.NewPinAsync(code);
                    if (!k) { msgs.Show(m); return; }
                    // The new code belongs to the existing link, so the URL shown is the one
                    // loaded when the dialog opened.
                    ShowCreated(info!.Url, pin);
                }));
                b.Children.Add(Btn(Ar ? "⛔ إيقاف" : "⛔ Disable", "#DC2626", async (_, __) =>
                {
                    if (!msk_ask.Show(Ar ? "إيقاف بوابة هذا المكتب؟" : "Disable this agency's portal?")) return;
                    var (k, m) = await AgencyPortalLinks.DisableAsync(code);
                    if (!k) { msgs.Show(m); return; }
                    // After the portal is disabled the dialog closes, since its link is no longer
                    // valid.
                    w.Close();
                }));
            }
        }
        b.Children.Add(Btn(Ar ? "إغلاق" : "Close", "#64748B", (_, __) => w.Close()));
        var pnl = new StackPanel { Children = { p, b } };
        w.Content = pnl;
        w.ShowDialog();
    }

    /// <summary>
    /// Shows 90 days of portal activity. It does not require a selection.
    /// </summary>
    private async System.Threading.Tasks.Task PortalLog()
    {
        // An empty key, when no agency is selected, asks LogAsync for every agency. The note above
        // the grid states which case applies.
        string code = (_dgA.SelectedItem as DataRowView)?["_code"]?.ToString() ?? "";
        var (ok, rows, err) = await AgencyPortalLinks.LogAsync(code, 90);
        if (!ok) { msgs.Show((Ar ? "تعذّر القراءة: " : "Could not load: ") + err); return; }
        var w = Dlg(Ar ? "📜 نشاط المكاتب على البوابة (آخر 90 يوماً)" : "📜 Agency portal activity (last 90 days)", 900);
        var dg = new DataGrid { AutoGenerateColumns = true, IsReadOnly = true, Height = 460, Margin = new Thickness(16), HeadersVisibility = DataGridHeadersVisibility.Column };
        var t = new DataTable();
        foreach (var h in Ar ? new[] { "الوقت", "المكتب", "الإجراء", "المرجع", "التفاصيل" } : new[] { "Time", "Agency", "Action", "Reference", "Details" })
            t.Columns.Add(h);
        foreach (var r in rows)
            t.Rows.Add(r.At, r.Agency, AgencyPortalLinks.ActionLabel(r.Action, Ar), r.Ref, r.Details);
        dg.ItemsSource = t.DefaultView;
        var p = new StackPanel();
        p.Children.Add(new TextBlock { Margin = new Thickness(16, 12, 16, 0), Foreground = Brushes.SlateGray,
            Text = code.Length > 0 ? (Ar ? "المكتب المحدد فقط — ألغِ التحديد لعرض كل المكاتب." : "Selected agency only — clear the selection to see all agencies.")
                : (Ar ? "كل المكاتب." : "All agencies.") });
        p.Children.Add(dg);
        p.Children.Add(Buttons(Btn(Ar ? "إغلاق" : "Close", "#64748B", (_, __) => w.Close())));
        w.Content = p;
        w.ShowDialog();
    }

    /// <summary>
    /// Exports upcoming interviews for the selected agency's postings as CSV, with every field
    /// quoted.
    /// </summary>
    private void ExportSchedule()
    {
        // Wraps a value in quotes and doubles inner quotes. Example: a"b becomes "a""b", and null
        // becomes "".
        string Q(string? h) => "\"" + (h ?? "").Replace("\"", "\"\"") + "\"";
        var r = SelAgency(); if (r == null) return;
        try
        {
        var t = RecruitFlowSchema.AgencySchedule(T(r["code"]), Ar);
        // With no rows, a message box appears and no file dialog opens.
        if (t.Rows.Count == 0) { msgs.Show(Ar ? "لا توجد مقابلات قادمة لمرشحى الإعلانات المخصّصة لهذا المكتب." : "There are no upcoming interviews for this agency's postings."); return; }
        // The agency name goes into the default file name unchanged.
        var d = new SaveFileDialog { FileName = "interviews-" + T(r["name"]) + ".csv", Filter = "CSV|*.csv" };
        if (d.ShowDialog() != true) return;
        var sb = new StringBuilder();
        sb.AppendLine(string.Join(",", (Ar
            ? new[] { "المقابلة", "التاريخ", "من", "إلى", "المرشح", "الجنسية", "الوظيفة", "النوع", "المكان", "الرابط", "المقابِل", "الحالة" }
            : new[] { "Interview", "Date", "From", "To", "Candidate", "Nationality", "Position", "Type", "Location", "Link", "Interviewer", "Status" }).Select(Q)));
        foreach (DataRow x in t.Rows)
            sb.AppendLine(string.Join(",", new[] { T(x["interview_code"]), Dd(x["interview_date"]), T(x["start_time"]), T(x["end_time"]), T(x["cand"]), T(x["nationality"]), T(x["position"]), T(x["interview_type"]), T(x["location"]), T(x["meeting_link"]), T(x["interviewer"]), T(x["status"]) }.Select(Q)));
        // UTF-8 with a byte-order mark, which lets spreadsheet programs detect the encoding of the
        // Arabic headers.
        File.WriteAllText(d.FileName, sb.ToString(), new UTF8Encoding(true));
        Msg(_lblA, Ar ? $"صُدِّر جدول {t.Rows.Count:N0} مقابلة للمكتب" : $"{t.Rows.Count:N0} interviews exported", true);
        }
        catch (Exception ex) { msgs.Show(ex.Message); }
    }

    // ===== help =====================================================
    private void ShowHelp()
    {
        // Help entries as title and body pairs in the current language, shown by InfoHelpWindow.
        var r = Ar
            ? new List<(string, string)>
            {
                ("ما هذه الشاشة؟", "مسار التوظيف كاملاً من طلب القسم حتى التعيين: لوحة لكل إعلان بأعداد كل مرحلة، واعتماد العروض قبل إرسالها، وتجميع مستندات المرشح بعد القبول، وقنوات الإعلان، ومكاتب التوظيف."),
                ("اعتماد العروض", "احفظ العرض مسودة من «عروض العمل» ثم قدّمه هنا. إجمالى العرض فوق «الراتب إلى» فى الإعلان يمر على خطوات «فوق السقف». إن عُرِّف سير «اعتماد عرض العمل» فى «مسارات الموافقات» لا يُرسَل أى عرض قبل اعتماده؛ وبلا سير يعتمده من له صلاحية التعديل على هذه الشاشة."),
                ("مستندات المرشحين", "بعد قبول العرض أو اعتماده أنشئ قائمة المستندات: البطاقة الشخصية، وجواز السفر، والشهادات، والصورة؛ وللفنى شهادة المهنة واختبار المهارة. حدِّث حالة كل مستند (مطلوب/مُستلَم/مُتحقَّق/معفى بسبب) وأرفق نسخته. القائمة المكتملة تعنى الجاهزية للـ Onboarding."),
                ("قنوات الإعلان", "حدِّد لكل إعلان النطاق (محلى/خارجى) والقنوات (LinkedIn، Indeed، المكاتب، موقع الشركة، الترشيح، الصحف) والمكاتب المخصّصة. «نص LinkedIn» يجهّز نصاً للنسخ واللصق، و«فيد Indeed» يحفظ ملف XML للإعلانات المفتوحة يُرفع على موقع الشركة ويُسجَّل رابطه لدى Indeed."),
                ("مكاتب التوظيف", "سجل المكاتب المحلية والخارجية. «جدول مقابلات المكتب» يصدّر مقابلات مرشحى الإعلانات المخصّصة للمكتب (الموعد، المقابِل، الوظيفة) لإرسالها إليه."),
                ("بوابة المكتب", "«بوابة المكتب» تنشئ للمكتب رابطاً ورمز دخول من 6 أرقام (يظهر مرة واحدة). يرى المكتب الإعلانات المخصّصة له فقط، ويقدّم مرشحين مع السيرة الذاتية (يمنع تكرار رقم الجواز)، ويحدّد مواعيد مقابلات مرشحيه ويعدّلها، ويغيّر وظيفة المرشح قبل المقابلات. «رمز جديد» يُخرج المكتب، و«إيقاف» يغلق البوابة. «نشاط المكاتب» يعرض كل ما فعله المكتب.")
            }
            : new List<(string, string)>
            {
                ("What is this screen?", "The full recruitment workflow from department request to hiring: a board per posting with the count at each stage, offer approval before sending, candidate document collection after acceptance, posting channels and recruitment agencies."),
                ("Offer approvals", "Save the offer as a draft in «Job Offers», then submit it here. An offer total above the posting «salary to» goes through the «above cap» steps. If a «Job offer approval» workflow is defined in «Approval Workflows», no offer can be sent before approval; without one, anyone with edit permission here approves."),
                ("Candidate documents", "After the offer is accepted or approved, create the document list: QID, passport, certificates and photo; for technicians the trade certificate and trade test. Update each document's status (pending/received/verified/waived with a reason) and attach its copy. A complete list means ready for onboarding."),
                ("Posting channels", "Set each posting's scope (local/overseas), channels (LinkedIn, Indeed, agencies, website, referral, newspaper) and assigned agencies. «LinkedIn text» prepares text to copy and paste; «Indeed feed» saves an XML file of open postings to upload to the company website and register with Indeed."),
                ("Agencies", "The register of local and overseas agencies. «Agency interview schedule» exports the interviews of candidates for the agency's postings (time, interviewer, position) to send to the agency."),
                ("Agency portal", "«Agency portal» creates a link and a 6-digit access code for the agency (shown once). The agency sees only its assigned postings, submits candidates with CVs (duplicate passport numbers are refused), schedules and changes its candidates' interviews, and changes a candidate's position before interviews. «New code» signs the agency out and «Disable» closes the portal. «Agency portal activity» lists everything the agency did.")
            };
        var w = new InfoHelpWindow(_language, Ar ? "مسار التوظيف" : "Recruitment workflow", "🎯", "#EC4899", r, false);
        // Owner errors are ignored, as in Dlg.
        try { w.Owner = Window.GetWindow(this); } catch { }
        w.ShowDialog();
    }

    /// <summary>
    /// Changes only the root background. The card keeps its fixed white background in both themes.
    /// </summary>
    public void ApplyTheme(bool isDarkMode) => _root.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(isDarkMode ? "#0F172A" : "#F1F5F9")!;
}
