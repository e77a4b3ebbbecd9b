/*
 * Shows one project's computed figures and, on request, AI advice about them, as a WPF page. The
 * constructor first checks for an AI seat and then for form permission; if either fails it returns
 * before the core, the layout and the Loaded handler exist. Otherwise the project list loads once
 * the page is loaded. «Calculate» asks ProjectIntelCore for a report, keeps it in _rep and renders
 * it. The AI button sends that report out, parses the reply into _adv and renders again. The
 * shared _busy flag keeps a calculation and an analysis from overlapping, and each new calculation
 * drops the previous advice.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.AI;

/// <summary>مساعد مشاريع الذكاء الاصطناعى (AISVC-13): تحليل مشروع واحد؛ الأرقام محسوبة فى الكود (لا استدعاء ذكاء)،
/// والذكاء الاصطناعى يحلّلها ويوصى بالتعيين/التخفيض/الإبقاء/إعادة التوزيع.</summary>
public class ProjectIntelPage : UserControl, IThemeable
{
    /// <summary>
    /// Module and Form together are the key passed to PermissionGate.RequireAccess in the
    /// constructor.
    /// </summary>
    internal const string Module = "ai";
    private const string Form = "AiProjectIntelForm";

    /// <summary>
    /// Invariant culture keeps number formatting and the company id string the same whichever UI
    /// language is active.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly int _language;
    private readonly Grid _root = new();
    /// <summary>
    /// Editable with text search so the user can type to jump to a project; Calc still needs a real
    /// selected item, not just typed text.
    /// </summary>
    private readonly ComboBox _cmbProject = new() { Width = 320, Height = 32, Margin = new Thickness(0, 0, 6, 0), IsEditable = true, IsTextSearchEnabled = true };
    private readonly ComboBox _cmbMonths = new() { Width = 120, Height = 32, Margin = new Thickness(0, 0, 6, 0) };
    private readonly StackPanel _body = new();
    private readonly TextBlock _status = new() { Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap, Foreground = Brushes.SlateGray };
    /// <summary>
    /// Stays null when the seat or permission check fails; every later use dereferences it with !,
    /// which relies on those paths never running without it.
    /// </summary>
    private ProjectIntelCore? _core;
    /// <summary>
    /// The last successfully built report; only Calc assigns it, and RunAi and the copy button do
    /// nothing while it is null.
    /// </summary>
    private ProjectIntelCore.Report? _rep;
    /// <summary>
    /// Advice for the current _rep; Calc resets it to null so advice is never rendered beside a
    /// different report.
    /// </summary>
    private ProjectIntelCore.Advice? _adv;
    private Button? _btnAi;
    /// <summary>
    /// Set while Calc or RunAi awaits, so repeated clicks during a request are ignored.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// Language 0 selects the Arabic texts and right-to-left layout everywhere on the page.
    /// </summary>
    private bool Ar => _language == 0;

    public ProjectIntelPage()
    {
        _language = App.Language;
        FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        // Without a seat the page shows only the no-seat message; no core or layout is built.
        if (!AiSeat.Has)
        {
            Content = new TextBlock { Text = AiSeat.NoSeatText(Ar), Margin = new Thickness(30), FontSize = 15, TextWrapping = TextWrapping.Wrap };
            return;
        }
        if (!PermissionGate.RequireAccess(this, Module, Form)) return;

        // Adapts the server helper for the core: a failed query gives null, while a successful
        // query with no rows gives an empty list, so the core can tell an error from an empty
        // result.
        async Task<List<Dictionary<string, string>>?> SqlQuery(string sql, int n)
        {
            var r = await Helpers.ServerSyncHelper.QueryFromServerAsync(sql, n);
            return !r.ok ? null : r.rows ?? new List<Dictionary<string, string>>();
        }
        // The company id is passed as an invariant-culture string together with the language flag.
        _core = new ProjectIntelCore(SqlQuery, App.CompanyId.ToString(Inv), Ar);

        Build();
        ApplyTheme(App.IsDarkMode);
        // Projects are fetched asynchronously after the control is loaded, not during
        // construction.
        Loaded += async (_, _) => await LoadProjects();
    }

    /// <summary>
    /// Builds a flat coloured button; the colour is a hex string parsed by BrushConverter, and the
    /// ! assumes it always parses.
    /// </summary>
    private static Button Btn(string text, string color, RoutedEventHandler click)
    {
        var b = new Button
        {
            Content = text,
            Height = 32,
            MinWidth = 90,
            Margin = new Thickness(3, 2, 3, 2),
            Padding = new Thickness(10, 0, 10, 0),
            Foreground = Brushes.White,
            Background = (Brush)new BrushConverter().ConvertFrom(color)!,
            BorderThickness = new Thickness(0),
            FontWeight = FontWeights.SemiBold,
            Cursor = Cursors.Hand
        };
        b.Click += click;
        return b;
    }

    /// <summary>
    /// Thousands separators and at most two decimals, e.g. 1234.567 gives "1,234.57", 1234.5 gives
    /// "1,234.5" and 0 gives "0".
    /// </summary>
    private static string N(decimal d) => d.ToString("#,0.##", Inv);

    private void Build()
    {
        // Each item carries its month count in Tag, which Calc reads back; the first item (6
        // months) is selected by default.
        foreach (var m in new[] { 6, 12, 18, 24 })
            _cmbMonths.Items.Add(new ComboBoxItem { Content = Ar ? $"آخر {m} شهراً" : $"Last {m} months", Tag = m });
        _cmbMonths.SelectedIndex = 0;

        var card = new Border { Background = Brushes.White, CornerRadius = new CornerRadius(12), Padding = new Thickness(16), Margin = new Thickness(15) };
        var dock = new DockPanel();

        var header = new DockPanel();
        // Closing works only when the hosting window is a desktop; under any other window the
        // click does nothing.
        var close = Btn("✕", "#EF4444", (_, _) => (Window.GetWindow(this) as desktop)?.CloseCurrentPage());
        close.MinWidth = 36;
        DockPanel.SetDock(close, Dock.Right);
        header.Children.Add(close);
        var help = Btn(Ar ? "❓ مساعدة" : "❓ Help", "#0EA5E9", (_, _) => ShowHelp());
        DockPanel.SetDock(help, Dock.Right);
        header.Children.Add(help);
        header.Children.Add(new TextBlock { Text = Ar ? "🤖 ذكاء المشاريع" : "🤖 Project intelligence", FontSize = 20, FontWeight = FontWeights.Bold, Foreground = (Brush)new BrushConverter().ConvertFrom("#1E293B")!, Margin = new Thickness(0, 0, 0, 8) });
        DockPanel.SetDock(header, Dock.Top);
        dock.Children.Add(header);

        var controls = new WrapPanel();
        controls.Children.Add(_cmbProject);
        controls.Children.Add(_cmbMonths);
        controls.Children.Add(Btn(Ar ? "📊 احسب" : "📊 Calculate", "#2563EB", async (_, _) => await Calc()));
        _btnAi = Btn(Ar ? "🤖 التحليل والتوصيات" : "🤖 Analysis & recommendations", "#7C3AED", async (_, _) => await RunAi());
        // Stays disabled until a calculation produces something worth analysing.
        _btnAi.IsEnabled = false;
        controls.Children.Add(_btnAi);
        // Copies the report text, with advice when present, only once a report exists; any
        // clipboard exception is swallowed so a failed copy changes nothing.
        controls.Children.Add(Btn(Ar ? "📋 نسخ التقرير" : "📋 Copy report", "#475569", (_, _) => { if (_rep != null) try { Clipboard.SetText(_core!.ToText(_rep, _adv)); } catch { } }));
        DockPanel.SetDock(controls, Dock.Top);
        dock.Children.Add(controls);

        // The status is docked before the ScrollViewer is added last, so the scrolling body fills
        // whatever space is left in the DockPanel.
        DockPanel.SetDock(_status, Dock.Bottom);
        dock.Children.Add(_status);
        dock.Children.Add(new ScrollViewer { Content = _body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });

        card.Child = dock;
        _root.Children.Add(card);
        Content = _root;

        _status.Text = Ar
            ? "اختر المشروع ثم «احسب». الأرقام يحسبها البرنامج من الخطة والتعيينات والإضافى والمستخلصات؛ «التحليل والتوصيات» يرسلها للذكاء الاصطناعى ليشرحها ويقترح الإجراءات."
            : "Pick a project, then «Calculate». The program computes the numbers from the plan, assignments, overtime and claims; «Analysis & recommendations» sends them to the AI to explain and suggest actions.";
    }

    private async Task LoadProjects()
    {
        var list = await _core!.ProjectsAsync();
        // A null list means the query failed; the error is shown and the project combo stays
        // empty.
        if (list == null) { _status.Text = "⚠ " + _core.LastError; return; }
        _cmbProject.ItemsSource = list;
    }

    private async Task Calc()
    {
        if (_busy) return;
        // Fails when nothing is selected or the typed text matches no item, since only ProjectItem
        // instances pass.
        if (_cmbProject.SelectedItem is not ProjectIntelCore.ProjectItem proj)
        { msgs.Show(Ar ? "اختر المشروع" : "Select a project"); return; }
        // Falls back to 6 months if no item or tag is available.
        int months = (_cmbMonths.SelectedItem as ComboBoxItem)?.Tag is int m ? m : 6;
        _busy = true;
        _status.Text = Ar ? "⏳ جارٍ الحساب…" : "⏳ Calculating…";
        // Advice and the AI button are cleared before awaiting, so the button cannot send an
        // outdated report while the new one is being built.
        _adv = null;
        _btnAi!.IsEnabled = false;
        try
        {
            var rep = await _core!.BuildAsync(proj.Code, months);
            // On failure _rep keeps its earlier value and the body is not re-rendered; the finally
            // block still clears _busy.
            if (rep == null) { _status.Text = "⚠ " + _core.LastError; return; }
            _rep = rep;
            Render();
            // Analysis is offered only if there is something to analyse: at least one plan
            // position, or a month whose cost is above zero.
            _btnAi.IsEnabled = rep.Positions.Count > 0 || rep.Months.Any(x => x.Cost > 0);
            // The status explains the star marking and then appends the forecast method text
            // supplied by the report.
            _status.Text = (Ar ? "الأشهر المعلَّمة بنجمة جزئية (حتى اليوم). " : "Months marked with a star are partial (to date). ") + rep.Method;
        }
        finally { _busy = false; }
    }

    private async Task RunAi()
    {
        // Needs a report; the button is only enabled after one, but the guard also covers a report
        // that was never built.
        if (_busy || _rep == null) return;
        _busy = true;
        _btnAi!.IsEnabled = false;
        _status.Text = Ar ? "⏳ جارٍ التحليل…" : "⏳ Analysing…";
        try
        {
            // The report is turned into the AI input by the core and sent under the
            // "workhub.project_intel" task name; a non-Ok result shows its message.
            var r = await WorkHubAi.RunAsync("workhub.project_intel", _core!.AiInput(_rep));
            if (!r.Ok) { _status.Text = "⚠ " + r.Message; return; }
            // The reply text is parsed together with the current report; a null result is treated
            // as an invalid response and leaves the old advice in place.
            var adv = _core.ParseAdvice(r.Text, _rep);
            if (adv == null) { _status.Text = Ar ? "⚠ ردّ غير صالح من خدمة الذكاء الاصطناعى." : "⚠ Invalid response from the AI service."; return; }
            _adv = adv;
            Render();
            _status.Text = Ar
                ? "✓ التحليل جاهز. التوصيات تستند إلى الأرقام المعروضة أعلاه؛ راجعها قبل التنفيذ."
                : "✓ Analysis ready. The recommendations rest on the numbers shown above; review them before acting.";
        }
        finally { _busy = false; _btnAi.IsEnabled = true; }
    }

    /// <summary>
    /// Columns are generated from the DataTable, whose cells are already formatted strings, so the
    /// grid only displays them.
    /// </summary>
    private static DataGrid MakeGrid(DataTable t) => new()
    {
        ItemsSource = t.DefaultView,
        AutoGenerateColumns = true,
        IsReadOnly = true,
        CanUserAddRows = false,
        HeadersVisibility = DataGridHeadersVisibility.Column,
        RowHeight = 26,
        FontSize = 12.5,
        GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
        Margin = new Thickness(0, 4, 0, 10),
        MaxHeight = 380
    };

    /// <summary>
    /// Section heading in a fixed purple, used between the report's tables and lists.
    /// </summary>
    private TextBlock H(string t) => new()
    {
        Text = t,
        FontSize = 15,
        FontWeight = FontWeights.Bold,
        Foreground = (Brush)new BrushConverter().ConvertFrom("#6D28D9")!,
        Margin = new Thickness(0, 8, 0, 2)
    };

    /// <summary>
    /// Rebuilds the whole body from _rep and then _adv, so it is called again after every
    /// calculation and after every analysis.
    /// </summary>
    private void Render()
    {
        _body.Children.Clear();
        if (_rep == null) return;
        var r = _rep;

        // The gap is actual minus planned, so planned 10 and actual 8 show a gap of -2; the client
        // part is added only when the client is non-empty.
        _body.Children.Add(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 13.5,
            Margin = new Thickness(0, 4, 0, 6),
            Text = Ar
                ? $"{r.Code} — {r.Name}{(r.Client.Length > 0 ? " · " + r.Client : "")}\nالميزانية: {N(r.Budget)} · قيمة العقد: {N(r.ContractValue)} · الميزانية الشهرية للعمالة (المخطط × الميزانية للفرد): {N(r.BudgetMonthly)}\nالعمالة: المخطط {N(r.Planned)} · الفعلى {N(r.Actual)} · الفجوة {N(r.Actual - r.Planned)} — خلال الفترة: التكلفة {N(r.CostTotal)} · الإيراد {N(r.RevenueTotal)} · التحصيل {N(r.CollectedTotal)}"
                : $"{r.Code} — {r.Name}{(r.Client.Length > 0 ? " · " + r.Client : "")}\nBudget: {N(r.Budget)} · Contract value: {N(r.ContractValue)} · Monthly manpower budget (planned × budget per head): {N(r.BudgetMonthly)}\nManpower: planned {N(r.Planned)} · actual {N(r.Actual)} · gap {N(r.Actual - r.Planned)} — in the window: cost {N(r.CostTotal)} · revenue {N(r.RevenueTotal)} · collected {N(r.CollectedTotal)}"
        });

        _body.Children.Add(H(Ar ? "👷 خطة العمالة" : "👷 Manpower plan"));
        var t1 = new DataTable();
        // The overtime column title includes the last full month, because the overtime figures in
        // that column belong to that month.
        foreach (var c in Ar
            ? new[] { "الوظيفة", "المخطط", "الفعلى", "الفجوة", "إضافى " + r.LastFullMonth + " (ساعة)", "الإضافى كعمال", "الغياب % (30 يوماً)", "الميزانية للفرد", "متوسط الفعلى" }
            : new[] { "Position", "Planned", "Actual", "Gap", "OT " + r.LastFullMonth + " (h)", "OT as FTE", "Absence % (30 days)", "Budget per head", "Actual average" })
            t1.Columns.Add(c);
        foreach (var p in r.Positions)
            t1.Rows.Add(p.Name, N(p.Planned), N(p.Actual), N(p.Gap), N(p.OtHours), N(p.OtFte), N(p.AbsencePct), N(p.BudgetPerHead), N(p.ActualAvg));
        // With no plan positions a note replaces the table; the empty DataTable is built but never
        // shown.
        if (r.Positions.Count == 0)
            _body.Children.Add(new TextBlock { Text = Ar ? "لا توجد خطة عمالة لهذا المشروع." : "This project has no manpower plan.", Foreground = Brushes.SlateGray });
        else
            _body.Children.Add(MakeGrid(t1));

        _body.Children.Add(H(Ar ? "💰 التكلفة والعائد والتوقّع" : "💰 Cost, revenue and forecast"));
        var t2 = new DataTable();
        foreach (var c in Ar
            ? new[] { "الشهر", "الرواتب", "الإضافى", "التكلفة", "الإيراد (مستخلصات)", "الهامش", "التحصيل", "ساعات الإضافى", "الغياب %", "العمالة" }
            : new[] { "Month", "Salaries", "Overtime", "Cost", "Revenue (claims)", "Margin", "Collected", "OT hours", "Absence %", "Headcount" })
            t2.Columns.Add(c);
        // Partial months get a " *" suffix, matching the status note set by Calc.
        foreach (var m in r.Months)
            t2.Rows.Add(m.Ym + (m.Partial ? " *" : ""), N(m.Salary), N(m.OtAmount), N(m.Cost), N(m.Revenue), N(m.Margin), N(m.Collected), N(m.OtHours), N(m.AbsencePct), N(m.Headcount));
        // Forecast rows follow the actual months and fill only cost, revenue and margin, leaving
        // the other columns blank.
        foreach (var f in r.Forecasts)
            t2.Rows.Add(f.Ym + (Ar ? " (توقّع)" : " (forecast)"), "", "", N(f.Cost), N(f.Revenue), N(f.Margin), "", "", "", "");
        _body.Children.Add(MakeGrid(t2));
        _body.Children.Add(new TextBlock
        {
            Text = (Ar ? "طريقة التوقّع: " : "Forecast method: ") + r.Method + (Ar ? ". التكلفة = رواتب التعيينات حسب أيامها فى الشهر + الإضافى المعتمد؛ الإيراد = المستخلصات المعتمدة." : ". Cost = assignment salaries pro-rated by days in the month + approved overtime; revenue = approved claims."),
            Foreground = Brushes.SlateGray,
            FontSize = 11.5,
            TextWrapping = TextWrapping.Wrap
        });

        // Without advice the page ends with the figures; the sections below appear only after a
        // successful analysis.
        if (_adv == null) return;
        var a = _adv;
        _body.Children.Add(H(Ar ? "🧠 التحليل والتوصيات" : "🧠 Analysis and recommendations"));
        if (a.Summary.Length > 0)
            _body.Children.Add(new TextBlock { Text = a.Summary, TextWrapping = TextWrapping.Wrap, FontSize = 13.5, Margin = new Thickness(0, 2, 0, 6) });
        if (a.Manpower.Count > 0)
        {
            var t3 = new DataTable();
            foreach (var c in Ar ? new[] { "الوظيفة", "الإجراء", "العدد", "السبب" } : new[] { "Position", "Action", "Count", "Reason" })
                t3.Columns.Add(c);
            foreach (var x in a.Manpower)
                t3.Rows.Add(x.position, _core!.ActionName(x.action), x.count > 0 ? N(x.count) : "", x.reason);
            _body.Children.Add(MakeGrid(t3));
        }
        // Cost, risk and action notes are each shown as a titled bullet list; empty lists are
        // skipped, title included.
        foreach (var (title, list) in new[] {
            (Ar ? "التكلفة" : "Cost", a.Cost),
            (Ar ? "المخاطر" : "Risks", a.Risks),
            (Ar ? "الإجراءات المقترحة" : "Suggested actions", a.Actions) })
        {
            if (list.Count == 0) continue;
            _body.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 2) });
            foreach (var item in list)
                _body.Children.Add(new TextBlock { Text = "• " + item, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8, 1, 0, 1) });
        }
    }

    /// <summary>
    /// Shows the help texts as question-and-answer rows in a modal InfoHelpWindow.
    /// </summary>
    private void ShowHelp()
    {
        var rows = Ar
            ? new List<(string, string)>
            {
                ("ما هذه الشاشة؟", "تحليل مشروع واحد: هل العمالة مطابقة للخطة، وكم يكلّف الإضافى من عمال، وكيف تسير التكلفة مقابل الإيراد، وما المتوقع للأشهر الثلاثة القادمة، ثم توصيات الذكاء الاصطناعى."),
                ("كيف تُحسب الأرقام؟", "التكلفة الشهرية = إجمالى راتب كل تعيين على المشروع مضروباً فى نسبة أيامه فى الشهر + مبالغ الإضافى المعتمد. الإيراد = المستخلصات المعتمدة بتاريخها. الإضافى كعدد عمال = ساعات الإضافى فى آخر شهر كامل مقسومة على ساعات الشهر التعاقدية للوظيفة. التوقّع اتجاه خطى على الأشهر الكاملة."),
                ("التوصيات", "يقرأ الذكاء الاصطناعى الأرقام المحسوبة فقط ولا يحسب شيئاً، ويقترح لكل وظيفة: تعيين أو تخفيض أو إعادة توزيع أو إبقاء. العدد المقترح لا يُقبل إلا إذا طابق الفجوة أو الإضافى كعدد عمال للوظيفة نفسها. اسم المشروع لا يُرسل."),
                ("الاشتراك", "الشاشة ضمن إضافة الذكاء الاصطناعى لمن له مقعد.")
            }
            : new List<(string, string)>
            {
                ("What is this screen?", "Analysis of one project: is manpower in line with the plan, how many workers the overtime is worth, how cost runs against revenue, what to expect in the next three months, and AI recommendations."),
                ("How are the numbers calculated?", "Monthly cost = each assignment's total salary times its share of days in the month + approved overtime amounts. Revenue = approved claims by claim date. Overtime as workers = overtime hours in the last complete month divided by the position's contract hours per month. The forecast is a linear trend over complete months."),
                ("Recommendations", "The AI reads only the computed numbers and does not calculate. For each position it suggests hire, reduce, rebalance or keep. A suggested count is accepted only if it matches the position's gap or overtime-as-workers. The project name is not sent."),
                ("Subscription", "This screen is part of the AI add-on for users with a seat.")
            };
        InfoHelpWindow win = new(_language, Ar ? "ذكاء المشاريع" : "Project intelligence", "🤖", "#7C3AED", rows);
        // If setting the owner throws, the exception is swallowed and the dialog still opens
        // without an owner.
        try { win.Owner = Window.GetWindow(this); } catch { }
        win.ShowDialog();
    }

    /// <summary>
    /// Only the root background follows the theme; the card, the headings and the body text keep
    /// their fixed colours.
    /// </summary>
    public void ApplyTheme(bool isDarkMode) => _root.Background =
        (Brush)new BrushConverter().ConvertFrom(isDarkMode ? "#0F172A" : "#F1F5F9")!;
}
