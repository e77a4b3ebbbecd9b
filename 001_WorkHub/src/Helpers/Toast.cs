using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Work_Hub.Helpers;

/// <summary>
/// Self-contained notification popup — no Application.Resources keys, no StaticResources.
/// Success messages raise a GREEN toast, errors a RED one. Click dismisses; auto-hides
/// after a few seconds.
/// </summary>
public static class Toast
{
    /// <summary>
    /// Raises a GREEN toast for action-success messages and a RED toast for errors.
    /// Progress and info text is ignored.
    /// </summary>
    public static void Status(FrameworkElement? anchor, string msg, bool ok)
    {
        // A null message counts as empty. Text starting with ⏳ marks progress and never raises a
        // toast.
        var m = (msg ?? "").Trim();
        if (m.Length == 0 || m.StartsWith("⏳")) return;
        // The message is recorded even when it is later dropped as info or unmatched text, so the
        // same text repeated within 1.5s is suppressed too.
        if (anchor != null && IsRecent(anchor, m)) return;

        // Error text → RED notification.
        if (!ok) { Show(anchor, m, ok: false); return; }

        // Result/INFO text must never raise a green toast.
        var t = m.TrimStart('✅', '✔', '✓', ' ', '\uFE0F').ToLowerInvariant();
        string[] info =
        {
            "تم التحميل","تم تحميل","تم العثور","تم عرض","تم تحديث القائمة","جاهز","جارٍ","جاري",
            "عدد","تم فتح","فتح معاينة","معاينة",
            "loaded","ready","loading","found","showing","records","total","print preview","preview"
        };
        // Info words match only as a prefix of the stripped, lower-cased text.
        if (info.Any(k => t.StartsWith(k))) return;

        // Green — success roots (saved/deleted/added/updated/posted/sent/approved/
        // cancelled/copied/imported/generated ...).
        string[] greenStrict =
        {
            "حفظ","حُفظ","حذف","حُذف","إضافة","أُضيف","اضيف","تعديل","عُدّل","تحديث",
            "ترحيل","رُحّل","إرسال","أُرسل","اعتماد","اعتُمد","إلغاء","أُلغي","نسخ",
            "استيراد","تصدير","إنشاء","تم ",
            "✔","✅",
            "saved","deleted","added","updated","posted","sent","approved",
            "cancelled","copied","imported","exported","generated","created","done","success"
        };
        // Green words match anywhere in the whole message, and the check marks are tested here
        // against the unstripped text. Text matching neither list shows nothing.
        if (greenStrict.Any(k => m.ToLowerInvariant().Contains(k))) Show(anchor, m, ok: true);
    }

    // Same message within ~1.5s on the same host → skip, so a page that calls Status() AND a
    // TextBlock hook doesn't stack two identical toasts. Keyed WEAKLY by host so the table
    // never keeps a host page alive.
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<FrameworkElement, Tuple<string, DateTime>> _last
        = new System.Runtime.CompilerServices.ConditionalWeakTable<FrameworkElement, Tuple<string, DateTime>>();

    private static bool IsRecent(FrameworkElement anchor, string m)
    {
        // The timestamp is refreshed on every call, duplicates included. A message repeated every
        // second therefore stays suppressed for as long as it keeps repeating.
        bool dup = _last.TryGetValue(anchor, out var prev)
            && prev.Item1 == m && (DateTime.Now - prev.Item2).TotalSeconds < 1.5;
        _last.AddOrUpdate(anchor, Tuple.Create(m, DateTime.Now));
        return dup;
    }

    // ── Auto-route every status label across the whole app ──────────
    // When a status-named TextBlock loads, we subscribe to its Text property; any text change
    // then raises a toast, regardless of who wrote the text. Empty/blank updates are ignored.
    private static readonly HashSet<string> _statusNames = new HashSet<string>(new[]
    {
        "txtStatus", "txtStatusBar", "txtStatusText", "tbStatus", "statusText", "txtStatusMsg"
    }, StringComparer.Ordinal);

    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<TextBlock, EventHandler> _hooks
        = new System.Runtime.CompilerServices.ConditionalWeakTable<TextBlock, EventHandler>();
    private static bool _hooked;
    private static readonly System.ComponentModel.DependencyPropertyDescriptor? _textDpd =
        System.ComponentModel.DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));

    public static void HookStatusBars()
    {
        // Class handlers cannot be unregistered, so a second registration would run every handler
        // twice. If the descriptor is null, no hook is ever installed.
        if (_hooked || _textDpd == null) return;   // call ONCE at startup
        _hooked = true;
        EventManager.RegisterClassHandler(typeof(TextBlock), FrameworkElement.LoadedEvent,
            new RoutedEventHandler(OnStatusLoaded));
        EventManager.RegisterClassHandler(typeof(TextBlock), FrameworkElement.UnloadedEvent,
            new RoutedEventHandler(OnStatusUnloaded));
    }

    private static void OnStatusLoaded(object sender, RoutedEventArgs e)
    {
        // Names match exactly and case-sensitively. The _hooks check stops a second subscription
        // when Loaded fires again on the same element.
        if (sender is not TextBlock tb || !_statusNames.Contains(tb.Name) || _hooks.TryGetValue(tb, out _)) return;
        // Runs inside the Text change notification, so any exception is swallowed there.
        EventHandler h = (_, __) => { try { Auto(tb); } catch { } };
        _hooks.Add(tb, h);
        // AddValueChanged keeps a strong reference to the TextBlock until RemoveValueChanged on
        // Unloaded releases it.
        _textDpd!.AddValueChanged(tb, h);
    }

    private static void OnStatusUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is not TextBlock tb || !_hooks.TryGetValue(tb, out var h)) return;
        _textDpd!.RemoveValueChanged(tb, h);
        _hooks.Remove(tb);
    }

    private static void Auto(TextBlock tb)
    {
        var m = (tb.Text ?? "").Trim();
        if (m.Length == 0) return;
        // Anchoring to the host lets this hook and a host's own Status() call share one dedupe
        // entry.
        Status(HostOf(tb), m, !LooksLikeError(m));
    }

    /// <summary>Error vs success classification. A leading ❌/⚠/✖/⛔/🚫 always counts as an
    /// error; otherwise the text is searched for error words.</summary>
    public static bool LooksLikeError(string m)
    {
        var t = m.TrimStart();
        if (t.StartsWith("❌") || t.StartsWith("⚠") || t.StartsWith("✖") || t.StartsWith("⛔") || t.StartsWith("🚫"))
            return true;
        var l = t.ToLowerInvariant();
        // Matching is by substring, so "0 errors" counts as an error. "يجب " keeps its trailing
        // space.
        string[] err = { "خطأ", "فشل", "تعذر", "تعذّر", "لا يمكن", "غير صالح", "يجب ", "error", "failed", "fail:", "invalid", "cannot", "can't", "exception" };
        return err.Any(k => l.Contains(k));
    }

    // Resolve the page/window/user-control hosting an element (the hook passes the bare
    // TextBlock). Walks the VISUAL tree, falling back to the LOGICAL tree.
    private static FrameworkElement? HostOf(DependencyObject d)
    {
        // Visual and Visual3D nodes climb the visual tree, falling back to the logical parent.
        // Other nodes use only the logical tree.
        for (var o = d; o != null; o = (o is System.Windows.Media.Visual || o is System.Windows.Media.Media3D.Visual3D)
             // UserControl.Content is a logical child (not a visual child), hence the
             // LogicalTreeHelper fallback.
             ? (System.Windows.Media.VisualTreeHelper.GetParent(o) ?? System.Windows.LogicalTreeHelper.GetParent(o))
             : System.Windows.LogicalTreeHelper.GetParent(o))
        {
            // The nearest Page, UserControl or Window wins, so a status label inside a nested
            // UserControl anchors to that control, not the page.
            if (o is System.Windows.Controls.Page or System.Windows.Controls.UserControl or Window)
                return (FrameworkElement)o;
        }
        // With no host found, the element itself is the anchor.
        return d as FrameworkElement;
    }

    // ========================= Toast popup =========================
    public static void Show(FrameworkElement? anchor, string msg, bool ok, double seconds = 4.5)
    {
        // A null, unloaded or hidden anchor shows nothing. A Status() call with a null anchor
        // never produces a popup.
        if (anchor == null || string.IsNullOrWhiteSpace(msg) || !anchor.IsLoaded || !anchor.IsVisible) return;
        try
        {
            // Only one popup stays open per anchor; the older one is closed before the new one is
            // built.
            if (_open.TryGetValue(anchor, out var openPop))
            {
                try { openPop.IsOpen = false; } catch { }
                _open.Remove(anchor);
            }
            var tb = new TextBlock { Text = msg.Trim(), Foreground = Brushes.White, FontSize = 14, FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap, MaxWidth = 560, TextAlignment = TextAlignment.Center };
            var card = new Border { Child = tb, Padding = new Thickness(18, 10, 18, 10), CornerRadius = new CornerRadius(10),
                Background = new SolidColorBrush(ok ? Color.FromRgb(0x16, 0xA3, 0x4A) : Color.FromRgb(0xDC, 0x26, 0x26)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x55, 0xFF, 0xFF, 0xFF)), BorderThickness = new Thickness(1),
                FlowDirection = anchor.FlowDirection, Cursor = System.Windows.Input.Cursors.Hand };
            // Measuring first gives DesiredSize for centring. An anchor 1000 wide with a card 400
            // wide gives offset (1000-400)/2 = 300. A card wider than the anchor clamps to 0.
            card.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var pop = new System.Windows.Controls.Primitives.Popup
            {
                Child = card, AllowsTransparency = true, StaysOpen = true, PlacementTarget = anchor,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Relative,
                PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Fade,
                HorizontalOffset = Math.Max(0, (anchor.ActualWidth - card.DesiredSize.Width) / 2.0),
                VerticalOffset = 70
            };
            card.MouseLeftButtonUp += (_, __) => { try { pop.IsOpen = false; } catch { } };
            pop.IsOpen = true;
            _open.AddOrUpdate(anchor, pop);

            // Auto-hide after the requested seconds (error toasts hold a moment longer).
            var t = new DispatcherTimer { Interval = TimeSpan.FromSeconds(ok ? seconds : seconds + 2.5) };
            // Stopping inside Tick makes the timer fire once.
            t.Tick += (_, __) => { t.Stop(); try { pop.IsOpen = false; } catch { } };
            t.Start();

            // Auto-dismiss the instant the page leaves view so a hidden toast never covers
            // other controls (Unloaded / IsVisible false / owning window deactivated).
            void Dismiss() { try { pop.IsOpen = false; } catch { } }
            RoutedEventHandler onUnloaded = (o, __) => Dismiss();
            DependencyPropertyChangedEventHandler onVis = (o, e) => { if (e.NewValue is bool b && !b) Dismiss(); };
            EventHandler onDeact = (s, __) => Dismiss();
            // The window is captured once; switching to another window hides the toast.
            var win = Window.GetWindow(anchor);
            anchor.Unloaded += onUnloaded;
            anchor.IsVisibleChanged += onVis;
            if (win != null) win.Deactivated += onDeact;
            // Closed detaches every handler so the anchor's events stop holding this popup.
            // ReferenceEquals keeps an older popup's close from removing a newer popup's entry.
            pop.Closed += (s, __) =>
            {
                t.Stop();
                anchor.Unloaded -= onUnloaded;
                anchor.IsVisibleChanged -= onVis;
                if (win != null) win.Deactivated -= onDeact;
                if (_open.TryGetValue(anchor, out var q) && ReferenceEquals(q, pop)) _open.Remove(anchor);
            };
        }
        catch { /* toast must never break the host page */ }
    }

    /// <summary>One open popup per anchor; replaced by a newer one. Keyed weakly so a removed
    /// host never pins its popup; the Closed handler drops the entry.</summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<FrameworkElement, System.Windows.Controls.Primitives.Popup> _open
        = new System.Runtime.CompilerServices.ConditionalWeakTable<FrameworkElement, System.Windows.Controls.Primitives.Popup>();
}
