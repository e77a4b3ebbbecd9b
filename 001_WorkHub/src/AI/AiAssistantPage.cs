/*
 * Hosts the assistant page. It checks the seat and the permission gate, then builds a card with a
 * header, a row of ready-question chips, a free-text box with an Ask button, a scrolling answer
 * list and a status line. Once the control loads, the chips are fetched asynchronously, which also
 * decides whether free text is enabled and what balance to show. Chip clicks go through Run and
 * typed questions through AskFree. Both share the _busy flag and end in Execute, which picks an
 * advise, analysis or lookup path. Execute streams progress and results into the card that AddCard
 * placed at the top, and Fill re-renders that card's body at each stage.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.AI;

/// <summary>The AI assistant window — chips over the whole app + free text when enabled.</summary>
public class AiAssistantPage : UserControl, IThemeable
{
    /// <summary>
    /// Module and Form are the pair passed to PermissionGate.RequireAccess in the constructor.
    /// </summary>
    internal const string Module = "ai";
    private const string Form = "AiAssistantForm";
    private readonly int _language;
    /// <summary>
    /// Ar is true only when _language is 0. It picks the first string of every text pair on the
    /// page and the right-to-left flow direction.
    /// </summary>
    private bool Ar => _language == 0;

    private readonly Grid _root = new();
    private readonly WrapPanel _chips = new() { Margin = new Thickness(0, 0, 0, 8) };
    private readonly TextBox _txt = new()
    {
        Height = 36,
        FontSize = 14,
        VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
        Padding = new Thickness(8, 0, 8, 0)
    };
    private readonly StackPanel _answers = new();
    private readonly ScrollViewer _scroll = new() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    private readonly TextBlock _status = new()
    {
        Margin = new Thickness(0, 6, 0, 0),
        Foreground = Brushes.SlateGray,
        TextWrapping = TextWrapping.Wrap
    };
    /// <summary>
    /// Nullable because it is created only in Build. When the page exits early in the constructor,
    /// it stays null and is never touched.
    /// </summary>
    private System.Windows.Controls.Button? _ask;
    /// <summary>
    /// Shared guard for Run and AskFree, so only one request writes into the answers at a time.
    /// Enter presses and Ask or chip clicks made while a request is running are dropped, not
    /// queued.
    /// </summary>
    private bool _busy;

    public AiAssistantPage()
    {
        // The language is read once here, so a later change to App.Language does not affect an
        // open page.
        _language = App.Language;
        FlowDirection = Ar ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
        // With no seat, the page only shows a message and returns before Build. No chips load, and
        // _ask is never created.
        if (!AiSeat.Has)
        {
            Content = new TextBlock
            {
                Text = AiSeat.NoSeatText(Ar), Margin = new Thickness(30), FontSize = 15, TextWrapping = TextWrapping.Wrap
            };
            return;
        }

        // When access is denied, the constructor stops here too, so Build, the theme and the chip
        // loader are all skipped.
        if (!PermissionGate.RequireAccess(this, Module, Form, true))
            return;
        Build();
        ApplyTheme(App.IsDarkMode);
        // Loaded can fire again whenever the control is re-added to a visual tree. LoadChips
        // clears the old chips first, so repeated loads do not duplicate them.
        Loaded += async (_, _) => await LoadChips();
    }

    /// <summary>
    /// Builds a flat, white-text button. The color is a hex string parsed by BrushConverter, for
    /// example "#EF4444".
    /// </summary>
    private static System.Windows.Controls.Button Btn(string text, string color, RoutedEventHandler click)
    {
        var b = new System.Windows.Controls.Button
        {
            Content = text,
            Height = 34,
            MinWidth = 90,
            Margin = new Thickness(3, 2, 3, 2),
            Padding = new Thickness(12, 0, 12, 0),
            Foreground = Brushes.White,
            Background = (SolidColorBrush)new BrushConverter().ConvertFrom(color)!,
            BorderThickness = new Thickness(0),
            FontWeight = FontWeights.SemiBold,
            Cursor = System.Windows.Input.Cursors.Hand
        };
        b.Click += click;
        return b;
    }

    private void Build()
    {
        Border card = new()
        {
            Background = Brushes.White,
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(16),
            Margin = new Thickness(15)
        };
        DockPanel body = new();

        DockPanel header = new();
        // Closing goes through the hosting window only when it is a desktop. In any other window,
        // the null-conditional call makes the button do nothing.
        System.Windows.Controls.Button close = Btn("✕", "#EF4444",
            (_, _) => (System.Windows.Window.GetWindow(this) as desktop)?.CloseCurrentPage());
        close.MinWidth = 36;
        DockPanel.SetDock(close, System.Windows.Controls.Dock.Right);
        // All three header buttons dock right in the order they are added, so close ends up
        // outermost, then help, then clear. Under a right-to-left flow direction WPF mirrors this,
        // so they sit on the left.
        header.Children.Add(close);
        var help = ScreenHelp.HelpButton(this, null);
        DockPanel.SetDock(help, System.Windows.Controls.Dock.Right);
        header.Children.Add(help);
        // Clear only empties the answer list. A request still running keeps writing into its card,
        // which is now detached from the list.
        var clear = Btn(Ar ? "🧹 مسح" : "🧹 Clear", "#64748B", (_, _) => _answers.Children.Clear());
        DockPanel.SetDock(clear, System.Windows.Controls.Dock.Right);
        header.Children.Add(clear);
        // Added last and undocked, so the title fills whatever header width remains.
        header.Children.Add(new TextBlock
        {
            Text = Ar ? "🤖 المساعد الذكى" : "🤖 AI assistant",
            FontSize = 20,
            FontWeight = FontWeights.Bold,
            Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#1E293B")!,
            Margin = new Thickness(0, 0, 0, 8)
        });
        DockPanel.SetDock(header, System.Windows.Controls.Dock.Top);
        body.Children.Add(header);

        DockPanel.SetDock(_chips, System.Windows.Controls.Dock.Top);
        body.Children.Add(_chips);

        DockPanel ask = new() { Margin = new Thickness(0, 0, 0, 8) };
        _ask = Btn(Ar ? "اسأل" : "Ask", "#7C3AED", async (_, _) => await AskFree());
        DockPanel.SetDock(_ask, System.Windows.Controls.Dock.Right);
        ask.Children.Add(_ask);
        // Enter in the text box goes through the same path as the Ask button.
        _txt.KeyDown += async (_, e) =>
        {
            if (e.Key == System.Windows.Input.Key.Enter) await AskFree();
        };
        ask.Children.Add(_txt);
        DockPanel.SetDock(ask, System.Windows.Controls.Dock.Top);
        body.Children.Add(ask);

        // The status line docks to the bottom before the scroll viewer is added, so the undocked
        // scroll viewer fills the space between the ask row and the status line.
        DockPanel.SetDock(_status, System.Windows.Controls.Dock.Bottom);
        body.Children.Add(_status);

        _scroll.Content = _answers;
        body.Children.Add(_scroll);

        card.Child = body;
        _root.Children.Add(card);
        Content = _root;
    }

    /// <summary>
    /// Rebuilds the status line from the fixed prompt plus the balance. A negative value means no
    /// balance is known. For example, Quota(5) appends "Remaining balance: 5", while Quota(-1)
    /// shows the prompt alone.
    /// </summary>
    private void Quota(int remaining)
    {
        _status.Text = (Ar
            ? "اكتب سؤالك عن الموظفين أو الحضور أو الإجازات أو الرواتب أو المشاريع، أو اختر سؤالاً جاهزاً (الأسئلة الجاهزة لا تُخصم من الرصيد)."
            : "Ask about employees, attendance, leave, payroll or projects, or pick a ready question (ready questions do not use the balance).") +
            (remaining >= 0 ? Ar ? $"   ·   الرصيد المتبقى: {remaining}" : $"   ·   Remaining balance: {remaining}" : "");
    }

    private async Task LoadChips()
    {
        // One call returns the chips, whether free text is allowed, and the balance.
        var (chips, allowFree, remaining) = await WorkHubAsk.ChipsAsync(Ar);
        _chips.Children.Clear();
        foreach (var chip in chips)
        {
            // The chip's own value is captured so each click handler uses the chip it was built
            // for.
            var cap = chip;
            var b = new System.Windows.Controls.Button
            {
                Content = chip.Text, Margin = new Thickness(3), Padding = new Thickness(10, 4, 10, 4), Cursor = System.Windows.Input.Cursors.Hand,
                BorderThickness = new Thickness(1),
                Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#F5F3FF")!,
                BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#C4B5FD")!,
            };
            // Chips pass logId 0 and derive the kind from their Q prefix. "analyze." maps to
            // "pack", "advise." maps to "advise", and anything else maps to "lookup".
            b.Click += async (_, _) =>
                await Run(cap.Text, cap.Q, cap.Params, 0, cap.Q.StartsWith("analyze.") ? "pack" : cap.Q.StartsWith("advise.") ? "advise" : "lookup");
            _chips.Children.Add(b);
        }
        // The text box and the Ask button are enabled or disabled together. When disabled, the box
        // holds an explanatory message rather than a question.
        _txt.IsEnabled = _ask!.IsEnabled = allowFree;
        if (!allowFree)
            _txt.Text = Ar ? "الكتابة الحرّة غير مفعّلة على الخادم بعد — استخدم الأسئلة الجاهزة." : "Free text is not enabled on the server yet — use the ready questions.";
        Quota(remaining);
    }

    /// <summary>
    /// Handles typed questions. The server first resolves the free text into a Q, parameters, a log
    /// id and a kind. Only then does Execute run the same paths the chips use.
    /// </summary>
    private async Task AskFree()
    {
        var q = (_txt.Text ?? "").Trim();
        // Empty or whitespace-only input, or an active request, returns before a card is added.
        if (q.Length == 0 || _busy) return;
        _busy = true;
        _ask!.IsEnabled = false;
        var holder = AddCard(q);
        try
        {
            Fill(holder, null, Ar ? "⏳ جارٍ فهم السؤال…" : "⏳ Understanding the question…");
            var r = await WorkHubAsk.AskAsync(q, Ar);
            // The balance is refreshed only when the server reports a non-negative value.
            if (r.Remaining >= 0) Quota(r.Remaining);
            if (!r.Ok || r.State != "resolved")
            {
                // For the states "none" and "general", an empty reason falls back to the state
                // name itself, so ReasonText always gets a key. Every other unresolved or failed
                // state passes r.Reason unchanged.
                Fill(holder, null, "⚠ " + WorkHubAsk.ReasonText(r.State is "none" or "general" ? (r.Reason.Length > 0 ? r.Reason : r.State) : r.Reason, Ar));
                return;
            }
            // The box is cleared only after successful resolution, so a rejected question stays
            // there to be edited.
            _txt.Text = "";
            await Execute(holder, q, r.Q, r.Params, r.LogId, r.Kind);
        }
        finally
        {
            _busy = false;
            // The finally block releases the busy flag and re-enables Ask even when the request
            // throws.
            _ask.IsEnabled = true;
        }
    }

    /// <summary>
    /// Runs a chip question without calling the server's resolver. Unlike AskFree, it does not
    /// disable the Ask button while busy.
    /// </summary>
    private async Task Run(string question, string q, string prm, long logId, string kind)
    {
        if (_busy) return;
        _busy = true;
        var holder = AddCard(question);
        try
        {
            await Execute(holder, question, q, prm, logId, kind);
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// The checks run in a fixed order, advise first, then analysis, then lookup. Either the kind
    /// or the Q prefix selects a branch, so a prefix still wins when the kind disagrees.
    /// </summary>
    private async Task Execute(StackPanel holder, string question, string q, string prm, long logId, string kind)
    {
        var core = WorkHubAsk.Core(Ar);
        if (kind == "advise" || q.StartsWith("advise."))
        {
            Fill(holder, null, Ar ? "⏳ جارٍ البحث عن فرص التحسين…" : "⏳ Looking for improvement opportunities…");
            // A null pack means the facts could not be built. In that case scope carries the
            // message shown to the user.
            var (pack, scope, note, opps) = await core.BuildAdviseAsync(q, prm);
            if (pack == null)
            {
                Fill(holder, null, "⚠ " + scope);
                return;
            }
            Fill(holder, null, Ar ? "⏳ جارٍ صياغة الاقتراحات…" : "⏳ Writing the suggestions…");
            var (okA, text, reason, remaining) =
                await WorkHubAsk.AnalyzeAsync(q, question, pack, logId, Ar);
            if (remaining >= 0) Quota(remaining);
            if (!okA)
            {
                Fill(holder, null, "⚠ " + WorkHubAsk.ReasonText(reason, Ar));
                return;
            }
            // The final card combines the analysed text with the opportunities and the note
            // returned from BuildAdviseAsync.
            Fill(holder, core.AdviseAnswer(text, opps, note), null);
            return;
        }

        if (kind == "pack" || q.StartsWith("analyze."))
        {
            Fill(holder, null, Ar ? "⏳ جارٍ تجهيز البيانات…" : "⏳ Preparing the data…");
            var (pack, scope, note) = await core.BuildFactsAsync(q, prm);
            if (pack == null)
            {
                Fill(holder, null, "⚠ " + scope);
                return;
            }
            Fill(holder, null, Ar ? "⏳ جارٍ التحليل…" : "⏳ Analysing…");
            var (okA, text, reason, remaining) =
                await WorkHubAsk.AnalyzeAsync(q, question, pack, logId, Ar);
            if (remaining >= 0) Quota(remaining);
            if (!okA)
            {
                Fill(holder, null, "⚠ " + WorkHubAsk.ReasonText(reason, Ar));
                return;
            }
            Fill(holder, new WorkHubAskCore.Answer
            {
                Title = Ar ? "🧠 التحليل" : "🧠 Analysis",
                Text = core.Decode(text),
                Note = note
            }, null);
            return;
        }

        Fill(holder, null, Ar ? "⏳ جارٍ جلب البيانات…" : "⏳ Fetching the data…");
        var a = await core.RunLookupAsync(q, prm);
        // A failed lookup shows its Text as a warning. A successful one renders the full answer.
        Fill(holder, a, a.Ok ? null : "⚠ " + a.Text);
    }

    // ---- results inside a card (the window is reused — no Show dialogs) ----
    private StackPanel AddCard(string question)
    {
        // Each question gets its own card. It is inserted at index 0 so the newest appears first,
        // and the view scrolls to the top to show it.
        Border card = new()
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12),
            Margin = new Thickness(0, 0, 0, 10),
            BorderThickness = new Thickness(1),
            BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#E2E8F0")!,
            Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FAFAFF")!
        };
        StackPanel inner = new();
        inner.Children.Add(new TextBlock
        {
            Text = "🙋 " + question,
            FontWeight = FontWeights.SemiBold,
            FontSize = 14,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 6)
        });
        var body = new StackPanel();
        inner.Children.Add(body);
        card.Child = inner;
        _answers.Children.Insert(0, card);
        _scroll.ScrollToTop();
        // Only the inner body panel is returned. Later Fill calls replace its contents while the
        // question line above stays fixed.
        return body;
    }

    /// <summary>
    /// Clears the body, then renders either a single message or the answer's parts. A message takes
    /// priority over any answer. Messages starting with "⚠" are red and the rest gray, so progress
    /// lines and warnings differ only in that prefix.
    /// </summary>
    private void Fill(StackPanel body, WorkHubAskCore.Answer? a, string? message)
    {
        body.Children.Clear();
        if (message != null)
        {
            body.Children.Add(new TextBlock
            {
                Text = message,
                TextWrapping = TextWrapping.Wrap,
                Foreground = message.StartsWith("⚠") ? Brushes.IndianRed : Brushes.SlateGray
            });
            return;
        }
        // A null answer with no message leaves the body empty.
        if (a == null) return;
        if (a.Title.Length > 0)
            body.Children.Add(new TextBlock
            {
                Text = a.Title,
                FontWeight = FontWeights.Bold,
                Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#6D28D9")!
            });
        if (a.Text.Length > 0)
            body.Children.Add(new TextBlock
            {
                Text = a.Text,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 13.5,
                Margin = new Thickness(0, 4, 0, 4)
            });
        // A table is shown only when there are both columns and rows.
        if (a.Columns.Count > 0 && a.Rows.Count > 0)
        {
            System.Data.DataTable dt = new();
            for (var c = 0; c < a.Columns.Count; c++)
                dt.Columns.Add(a.Columns[c] + (dt.Columns.Contains(a.Columns[c]) ? " " + c : ""));
            foreach (var r in a.Rows)
                dt.Rows.Add(r.Take(a.Columns.Count).Cast<object>().ToArray());
            var grid = new System.Windows.Controls.DataGrid
            {
                ItemsSource = dt.DefaultView,
                AutoGenerateColumns = true,
                IsReadOnly = true,
                CanUserAddRows = false,
                HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.Column,
                RowHeight = 26,
                MaxHeight = 360,
                FontSize = 12.5,
                GridLinesVisibility = System.Windows.Controls.DataGridGridLinesVisibility.Horizontal,
                Margin = new Thickness(0, 4, 0, 4)
            };
            body.Children.Add(grid);
            var copy = new System.Windows.Controls.Button
            {
                Content = Ar ? "📋 نسخ الجدول" : "📋 Copy table",
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Padding = new Thickness(8, 2, 8, 2),
                Margin = new Thickness(0, 2, 0, 0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            copy.Click += (_, _) =>
            {
                // The copy uses the answer's original column names and all row values,
                // tab-separated with one line per row, for pasting into a spreadsheet.
                System.Text.StringBuilder sb = new(string.Join("\t", a.Columns) + "\n");
                foreach (var r in a.Rows) sb.Append(string.Join("\t", r)).Append('\n');
                // Clipboard failures are swallowed, so a clipboard that is busy or locked by
                // another process simply leaves nothing copied.
                try { System.Windows.Clipboard.SetText(sb.ToString()); } catch { }
            };
            body.Children.Add(copy);
        }
        if (a.Note.Length > 0)
            body.Children.Add(new TextBlock
            {
                Text = a.Note,
                Foreground = Brushes.SlateGray,
                FontSize = 11.5,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 4, 0, 0)
            });
    }

    /// <summary>
    /// Only the outer grid's background follows the theme. The cards keep their fixed light colors.
    /// </summary>
    public void ApplyTheme(bool isDarkMode) =>
        _root.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(isDarkMode ? "#0F172A" : "#F1F5F9")!;
}
