/*
 * Sends a typed question, together with the screen name given at construction, to
 * FeedbackAgentClient.AskAsync and shows the returned answer. It then lets the user rate that
 * answer through AskRateAsync, using the log id the answer came back with. The _busy flag stops
 * the Enter key and the button from starting overlapping requests. _cts lets a pending request be
 * cancelled when the window closes. The result's State picks one of three displays: "answered",
 * "none", or anything else treated as a failure.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Services;

namespace Work_Hub.Feedback;

/// <summary>
/// نافذة الاستفسار: سؤال عن أي شاشة أو خطوة تُجاب من دليل الاستخدام، مع تقييم الإجابة.
/// </summary>
public partial class AskWindow : Window
{
    private readonly string _screen;
    private CancellationTokenSource? _cts;
    private bool _busy;
    private long _logId;

    public AskWindow(string screenName = "")
    {
        InitializeComponent();
        // A null screen name becomes an empty string, so AskAsync never receives null for it.
        _screen = screenName ?? "";
        ApplyTheme(App.IsDarkMode);
        ApplyLang();
        Loaded += (_, _) => txtQ.Focus();
        Closed += (_, _) =>
        {
            // Closing cancels any request still in flight, and any error from Cancel is ignored.
            try { _cts?.Cancel(); } catch { }
        };
    }

    /// <summary>
    /// Only language 0 gets the Arabic strings; every other value falls through to English.
    /// </summary>
    private static bool Ar => App.Language == 0;

    public void ApplyTheme(bool dark)
    {
        Resources["FbBg"] = BrushFromHex(dark ? "#0F172A" : "#F1F5F9");
        Resources["FbCard"] = BrushFromHex(dark ? "#1E293B" : "#FFFFFF");
        Resources["FbBorder"] = BrushFromHex(dark ? "#475569" : "#CBD5E1");
        Resources["FbText"] = BrushFromHex(dark ? "#E2E8F0" : "#1E293B");
        Resources["FbMuted"] = BrushFromHex(dark ? "#94A3B8" : "#64748B");
        Resources["FbField"] = BrushFromHex(dark ? "#334155" : "#F8FAFC");
        Background = (SolidColorBrush)Resources["FbBg"];
    }

    private void ApplyLang()
    {
        var ar = Ar;
        FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        Title = ar ? "Whisper Eye — استفسار" : "Whisper Eye — Ask";
        txtTitle.Text = ar ? "اسأل عن أي شاشة أو خطوة" : "Ask about any screen or step";
        txtSub.Text = ar ? "الإجابة من دليل الاستخدام — بلا تذكرة وبلا انتظار." : "Answers come from the user guide — no ticket, no waiting.";
        lblQ.Text = ar ? "سؤالك" : "Your question";
        btnAsk.Content = ar ? "🔎 ابحث" : "🔎 Ask";
        btnSolved.Content = ar ? "✔ إجابة مفيدة" : "✔ Helpful";
        btnFailed.Content = ar ? "✖ غير مفيدة" : "✖ Not helpful";
        btnClose.Content = ar ? "إغلاق" : "Close";
    }

    private async void BtnAsk_Click(object sender, RoutedEventArgs e) => await AskAsync();

    private async void TxtQ_KeyDown(object sender, KeyEventArgs e)
    {
        // Only Enter without Shift submits the question, so Shift+Enter still reaches the text
        // box; marking the event handled keeps it from being processed further.
        if (e.Key == Key.Enter && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
        {
            e.Handled = true;
            await AskAsync();
        }
    }

    private async Task AskAsync()
    {
        // Set while awaiting the service, so a second Enter or click during a search is dropped.
        if (_busy) return;
        var ar = Ar;
        var q = (txtQ.Text ?? "").Trim();
        // Fewer than three characters after trimming is rejected, so "hi" (length 2) only shows a
        // prompt.
        if (q.Length < 3)
        {
            txtSub.Text = ar ? "اكتب سؤالك أولاً." : "Type your question first.";
            txtQ.Focus();
            return;
        }

        _busy = true;
        // Cleared so a rating can never be sent against the previous answer's log entry.
        _logId = 0;
        btnAsk.IsEnabled = false;
        pnlRate.Visibility = Visibility.Collapsed;
        boxBody.Visibility = Visibility.Collapsed;
        barWait.Visibility = Visibility.Visible;
        txtSub.Text = ar ? "جارٍ البحث…" : "Searching…";

        try { _cts?.Cancel(); } catch { }
        _cts = new CancellationTokenSource();

        FeedbackAgentClient.AskResult res;
        // Any exception, cancellation included, becomes an "error" result carrying its message, so
        // the controls below are always re-enabled.
        try { res = await FeedbackAgentClient.AskAsync("workhub", _screen, q, _cts.Token); }
        catch (Exception ex) { res = new() { State = "error", Reason = ex.Message }; }

        barWait.Visibility = Visibility.Collapsed;
        btnAsk.IsEnabled = true;
        _busy = false;

        // An "answered" state with an empty Answer is not "none", so it falls into the failure
        // branch.
        if (res.State == "answered" && res.Answer.Length > 0)
        {
            ShowBody(res.Answer);
            _logId = res.LogId;
            txtSub.Text = ar ? $"من دليل الاستخدام · درجة التطابق {res.Confidence}%"
                             : $"From the user guide · match {res.Confidence}%";
            // Rating is offered only when the service returned a positive log id to rate against.
            if (_logId > 0) { btnSolved.IsEnabled = btnFailed.IsEnabled = true; pnlRate.Visibility = Visibility.Visible; }
        }
        else if (res.State == "none")
        {
            ShowBody(res.Answer.Length > 0 ? res.Answer
                : (ar ? "لم يُعثر على إجابة لهذا الاستفسار." : "No answer was found."));
            // The log id is kept, but the rating panel stays hidden for "none" results.
            _logId = res.LogId;
            txtSub.Text = ar ? "جرّب صياغة أخرى — وإن كانت مشكلة فعلية أرسلها من 📝." : "Try different wording — if it is a real problem, send it with 📝.";
        }
        else
        {
            ShowBody(ar ? "تعذّر الوصول إلى خدمة الاستفسارات." : "Could not reach the answers service.");
            // The failure text comes from Reason, which can be an exception message.
            txtSub.Text = res.Reason;
        }
    }

    private void ShowBody(string text)
    {
        // Text direction follows the answer's own letters rather than the interface language.
        var en = IsEnglish(text);
        txtBody.Text = text ?? "";
        txtBody.FlowDirection = en ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;
        txtBody.TextAlignment = en ? TextAlignment.Left : TextAlignment.Right;
        boxBody.Visibility = Visibility.Visible;
    }

    /// <summary>الإجابة إنجليزية إذا كانت حروفها الإنجليزية أكثر من ضعف العربية.</summary>
    private static bool IsEnglish(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return false;
        int ar = 0, en = 0;
        foreach (var ch in s)
        {
            // Letters in U+0621 to U+064A count as Arabic and ASCII letters count as English;
            // digits, spaces and punctuation count as neither. For example, 10 Arabic letters and
            // 15 English letters give 15 > 20, which is false, so the text is shown right to left.
            if (ch >= '\u0621' && ch <= '\u064A') ar++;
            else if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z')) en++;
        }
        return en > ar * 2;
    }

    private async void BtnSolved_Click(object sender, RoutedEventArgs e) => await RateAsync(true);
    private async void BtnFailed_Click(object sender, RoutedEventArgs e) => await RateAsync(false);

    private async Task RateAsync(bool helpful)
    {
        var ar = Ar;
        btnSolved.IsEnabled = btnFailed.IsEnabled = false;
        // A failed rating call is ignored and the thank-you text is shown anyway.
        try { await FeedbackAgentClient.AskRateAsync(_logId, helpful); } catch { }
        txtSub.Text = helpful
            ? (ar ? "شكراً — اتسجّل إن الإجابة أفادت." : "Thanks — recorded as helpful.")
            : (ar ? "شكراً — الإجابة اتسجّلت للمراجعة والتصحيح." : "Thanks — the answer was logged for review.");
        pnlRate.Visibility = Visibility.Collapsed;
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// ColorConverter throws if the string is not a colour it can parse.
    /// </summary>
    internal static SolidColorBrush BrushFromHex(string hex) =>
        new((Color)ColorConverter.ConvertFromString(hex));
}
