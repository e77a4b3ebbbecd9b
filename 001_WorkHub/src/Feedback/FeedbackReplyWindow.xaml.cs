using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using FeedbackAgentClient = Work_Hub.Services.FeedbackAgentClient;

namespace Work_Hub.Feedback;

/// <summary>
/// Reply window for a feedback ticket: the user's request stays visible at the top,
/// a waiting state is shown while the agent works on it, then the answer is shown in full.
/// Only after a real answer does the user get to rate it or reply to a clarifying question.
/// </summary>
public partial class FeedbackReplyWindow : Window
{
    private readonly string _ticket;
    private readonly CancellationTokenSource _cts = new();
    private bool _rated;
    private bool _closedByUser;
    private bool _en;
    private bool _answered;
    private readonly string _userText = "";
    private readonly FeedbackAgentClient.TriageResult _preset;

    public FeedbackReplyWindow(string ticket, bool startNow = true, FeedbackAgentClient.TriageResult preset = null, string userText = "")
    {
        InitializeComponent();
        _ticket = ticket ?? "";
        _preset = preset;
        _userText = userText ?? "";
        ApplyTheme(App.IsDarkMode);
        if (_userText.Length > 0)
        {
            _en = IsEnglish(_userText);
            ApplyLang();
        }
        Loaded += async (_, _) => await RunAsync(startNow);
    }

    public void ApplyTheme(bool isDarkMode)
    {
        Resources["FbBg"] = FbBrush(isDarkMode ? "#0F172A" : "#F1F5F9");
        Resources["FbCard"] = FbBrush(isDarkMode ? "#1E293B" : "#FFFFFF");
        Resources["FbBorder"] = FbBrush(isDarkMode ? "#475569" : "#CBD5E1");
        Resources["FbText"] = FbBrush(isDarkMode ? "#E2E8F0" : "#1E293B");
        Resources["FbMuted"] = FbBrush(isDarkMode ? "#94A3B8" : "#64748B");
        Resources["FbField"] = FbBrush(isDarkMode ? "#334155" : "#F8FAFC");
        Background = (System.Windows.Media.Brush)Resources["FbBg"];
    }

    /// <summary>
    /// Whether the visitor's own text is English. A sentence counts as English only when
    /// Latin letters clearly outnumber Arabic ones — a single English word inside an
    /// otherwise Arabic sentence keeps the sentence Arabic.
    /// </summary>
    internal static bool IsEnglish(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
        {
            return false;
        }
        int ar = 0, lat = 0;
        foreach (char c in s)
        {
            if (c >= '\u0621' && c <= '\u064A')
            {
                ar++;
            }
            else if (c is >= 'A' and <= 'Z' or >= 'a' and <= 'z')
            {
                lat++;
            }
        }
        return lat > ar * 2;
    }

    /// <summary>
    /// Shows a *stored* ticket's answer from the Settings window — the solution is already
    /// saved, so the agent is not asked again.
    /// </summary>
    public static void ShowStored(Window owner, string ticket, string request, string meta, string reply)
    {
        bool answered = !string.IsNullOrWhiteSpace(reply);
        string sample = !string.IsNullOrWhiteSpace(request) ? request : (reply ?? "");
        bool en = IsEnglish(sample);
        var preset = new FeedbackAgentClient.TriageResult
        {
            Ok = true,
            State = answered ? "answered" : "escalated",
            Trial = false,
            Solution = answered ? reply.Trim()
                : en ? "No written reply has reached this request yet."
                : "لم يصل ردٌّ مكتوب على هذا الطلب بعد.",
        };
        var w = new FeedbackReplyWindow(ticket ?? "", false, preset, request ?? "");
        w.SetRequest(meta ?? "", request ?? "");
        if (owner != null && owner.IsLoaded)
        {
            w.Owner = owner;
        }
        w.Show();
    }

    /// <summary>Shows the author's own words in the same sectioned view as the solution.</summary>
    private void SetRequest(string meta, string request)
    {
        if (string.IsNullOrWhiteSpace(request))
        {
            return;
        }
        txtRequestLbl.Text = L("📝 طلبك", "📝 Your request") + (meta.Length > 0 ? "  ·  " + meta : "");
        txtRequest.Text = request.Trim();
        // The visitor's own words keep their own direction.
        txtRequest.FlowDirection = IsEnglish(request) ? System.Windows.FlowDirection.LeftToRight
                                                      : System.Windows.FlowDirection.RightToLeft;
        boxRequest.Visibility = Visibility.Visible;
    }

    // ----- localisation -----

    /// <summary>Arabic or English according to the language the visitor writes in.</summary>
    private string L(string ar, string en) => _en ? en : ar;

    private void ApplyLang()
    {
        FlowDirection = _en ? System.Windows.FlowDirection.LeftToRight : System.Windows.FlowDirection.RightToLeft;
        Title = L("نتيجة الملاحظة", "Feedback result");
        txtTitle.Text = L("جارٍ البحث عن حلّ لملاحظتك…", "Looking for a solution…");
        txtSub.Text = L("قد يستغرق ذلك بضع ثوانٍ.", "This may take a few seconds.");
        btnSolved.Content = L("✔ حلَّت المشكلة", "✔ It solved my problem");
        btnFailed.Content = L("✖ لم تُحلّ", "✖ It did not");
        btnClose.Content = L("إغلاق وسيصلك الردّ", "Close — the reply will reach you");
        txtAnswerLbl.Text = L("إجابتك:", "Your answer:");
        btnAnswer.Content = L("📨 إرسال الإجابة", "📨 Send answer");
    }

    private async Task RunAsync(bool startNow)
    {
        FeedbackAgentClient.TriageResult r;
        if (_preset != null)
        {
            // The same full agent result the solution window already showed — opening it from
            // the Settings panel must not trigger another agent pass or a second reply.
            r = _preset;
        }
        else
        {
            try
            {
                r = startNow
                    ? await FeedbackAgentClient.TriageAsync(_ticket, _cts.Token)
                    : await FeedbackAgentClient.ReplyAsync(_ticket, _cts.Token);
            }
            catch (OperationCanceledException)
            {
                return;                      // user closed the window
            }
            catch (Exception ex)
            {
                Show("⚠️", L("تعذّر الاتصال بالخادم", "Could not reach the server"),
                    L("لم نتمكّن من جلب الردّ الآن. ملاحظتك محفوظة، وسيصلك الردّ عند توفّر الاتصال.",
                      "We could not fetch the reply now. Your feedback is saved and the reply will reach you once the connection is back."),
                    ex.Message, false);
                return;
            }
        }

        if (_closedByUser)
        {
            return;                          // never repaint a window the user closed
        }
        if (_userText.Length == 0)
        {
            _en = IsEnglish(r.Solution);
        }
        ApplyLang();                         // labels + direction now, before anything is shown

        bool liveTicket = !string.IsNullOrWhiteSpace(_ticket);
        if (r.HasAnswer && liveTicket && IsQuestion(r))
        {
            PendingReplies.Remove(_ticket);
            Show("❓", L("نحتاج إلى توضيح منك", "We need a clarification from you"),
                r.Solution,
                L("اكتب إجابتك في الخانة بالأسفل ثم اضغط «إرسال الإجابة»؛ ستصل إلى فريق الدعم ويُستكمل العمل على ملاحظتك، ثم يصلك الردّ داخل البرنامج.",
                  "Type your answer below and press “Send answer”. It goes to the support team, work on your feedback continues, and the reply will appear inside the program."), false);
            pnlAnswer.Visibility = Visibility.Visible;
            txtAnswer.Focus();
        }
        else if (r.HasAnswer)
        {
            PendingReplies.Remove(_ticket);
            Show("💡", L("إليك الحلّ", "Here is the solution"), r.Solution,
                r.Trial && liveTicket ? L("ردٌّ تجريبى — من فضلك أخبرنا إن كان قد حلّ المشكلة.",
                                           "Trial answer — please tell us whether it solved the problem.") : "",
                r.Trial && liveTicket);
        }
        else if (r.IsEscalated)
        {
            PendingReplies.Remove(_ticket);
            Show("📨", L("وصلت ملاحظتك", "We received your feedback"),
                string.IsNullOrWhiteSpace(r.Solution)
                    ? L("شكرًا لملاحظتك. تمّ إبلاغ الإدارة بالمشكلة، وسيتمّ حلّها قريبًا وموافاتك بالنتيجة.",
                        "Thank you. The team has been notified and you will be informed once it is resolved.")
                    : r.Solution, "", false);
        }
        else
        {
            PendingReplies.Add(_ticket);
            Show("⏳", L("ملاحظتك قيد المراجعة", "Your feedback is under review"),
                L("تمّ استلام ملاحظتك ويجرى فحصها. سيصلك الردّ داخل البرنامج فور جاهزيته.",
                  "Your feedback was received and is being checked. The reply will appear inside the program as soon as it is ready."), "", false);
        }
    }

    private void Show(string icon, string title, string body, string sub, bool rate)
    {
        txtIcon.Text = icon;
        txtTitle.Text = title;
        txtBody.Text = body ?? "";
        // The agent writes the visitor's language, so the body follows its own reading
        // order: an English solution must not read right-to-left in a window that opened
        // on the (Arabic) chrome default.
        bool bodyEn = IsEnglish(body ?? "");
        txtBody.FlowDirection = bodyEn ? System.Windows.FlowDirection.LeftToRight
                                       : System.Windows.FlowDirection.RightToLeft;
        txtBody.TextAlignment = bodyEn ? System.Windows.TextAlignment.Left
                                       : System.Windows.TextAlignment.Right;
        txtSub.Text = sub ?? "";
        txtSub.Visibility = string.IsNullOrWhiteSpace(sub) ? Visibility.Collapsed : Visibility.Visible;
        barWait.Visibility = Visibility.Collapsed;
        barWait.IsIndeterminate = false;
        boxBody.Visibility = Visibility.Visible;
        pnlRate.Visibility = rate ? Visibility.Visible : Visibility.Collapsed;
        btnClose.Content = L("إغلاق", "Close");
    }

    /// <summary>Whether the agent's answer is a question back to the user.</summary>
    private static bool IsQuestion(FeedbackAgentClient.TriageResult r)
        => string.Equals(r.Verdict, "question", StringComparison.OrdinalIgnoreCase)
            || (r.Solution ?? "").TrimStart().StartsWith("❓", StringComparison.Ordinal);

    private async void BtnAnswer_Click(object sender, RoutedEventArgs e)
    {
        if (_answered)
        {
            return;
        }
        string text = (txtAnswer.Text ?? "").Trim();
        if (text.Length == 0)
        {
            txtAnswer.Focus();
            return;
        }
        btnAnswer.IsEnabled = false;
        txtAnswer.IsReadOnly = true;

        string ver = "";
        try { ver = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? ""; } catch { }

        (bool ok, string err) = (false, "");
        try
        {
            (ok, err) = await Services.FeedbackService.SendFeedbackAsync(
                kind: "answer", message: text, screen: "", user: "",
                version: ver, imagePath: "", linkedTicket: _ticket);
        }
        catch (Exception ex)
        {
            (ok, err) = (false, ex.Message);
        }
        txtSub.Visibility = Visibility.Visible;
        if (ok)
        {
            _answered = true;
            pnlAnswer.Visibility = Visibility.Collapsed;
            txtSub.Text = L("شكرًا لك، وصلت إجابتك. سيُستكمل العمل على ملاحظتك ويصلك الردّ داخل البرنامج.",
                            "Thank you, your answer was received. Work on your feedback continues and the reply will appear inside the program.");
        }
        else
        {
            btnAnswer.IsEnabled = true;
            txtAnswer.IsReadOnly = false;
            txtSub.Text = L("تعذّر إرسال الإجابة. تحقّق من الاتصال ثم حاول مرة أخرى.",
                            "Could not send the answer. Check the connection and try again.") + " (" + err + ")";
        }
    }

    private async void BtnSolved_Click(object sender, RoutedEventArgs e) => await RateAsync(true);

    private async void BtnFailed_Click(object sender, RoutedEventArgs e) => await RateAsync(false);

    private async Task RateAsync(bool solved)
    {
        if (_rated)
        {
            return;
        }
        _rated = true;
        btnSolved.IsEnabled = btnFailed.IsEnabled = false;
        try { await FeedbackAgentClient.ResultAsync(_ticket, solved); } catch { }
        txtSub.Visibility = Visibility.Visible;
        txtSub.Text = solved
            ? L("شكرًا لك. سعدنا بأنّ المشكلة انتهت.", "Thank you. Glad the problem is over.")
            : L("شكرًا لك. تمّ إبلاغ الإدارة بأنّ الردّ لم يحلّ مشكلتك.",
                "Thank you. The team has been told the answer did not solve it.");
        pnlRate.Visibility = Visibility.Collapsed;
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        _closedByUser = true;
        // If the answer has not arrived yet, queue a deferred watch so whoever opens the
        // program later can still fetch it — closing must never silently lose a request.
        if (barWait.Visibility == Visibility.Visible)
        {
            PendingReplies.Add(_ticket);
        }
        try { _cts.Cancel(); } catch { }
        Close();
    }

    protected override void OnClosed(EventArgs e)
    {
        try { _cts.Cancel(); _cts.Dispose(); } catch { }
        base.OnClosed(e);
    }

    internal static System.Windows.Media.SolidColorBrush FbBrush(string hex)
        => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
}
