/*
 * Adds a feedback path to every window by registering class handlers for the Loaded and
 * PreviewKeyDown events of all Window instances. When a window that is not excluded loads while
 * the main desktop window's native handle is disabled, a small floating CameraButtonWindow owned
 * by that window is shown at its top centre. Ctrl+F12 in a window that is not excluded calls the
 * main window's OpenFeedback for it directly. The button window follows its owner's moves, resizes
 * and state changes, and unhooks those handlers when it closes. The handlers and placement code
 * swallow their errors.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace Work_Hub.Feedback;

/// <summary>
/// إرسال ملاحظة من أي نافذة: زر عائم على كل حوار، واختصار Ctrl+F12.
/// </summary>
public static class FeedbackAnywhere
{
    public static void Register()
    {
        // Class handlers fire for every Window, including ones created later, with no per-window
        // subscription.
        EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler(OnWindowLoaded));
        EventManager.RegisterClassHandler(typeof(Window), Keyboard.PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKey));
    }

    // ------------------------------------------------------------------
    //  Main — النافذة الرئيسية التي تفتح نافذة الملاحظة.
    // ------------------------------------------------------------------
    private static desktop? Main()
    {
        var app = Application.Current;
        // خيط الواجهة فقط.
        if (app is null || !app.Dispatcher.CheckAccess()) return null;
        // Takes the first loaded desktop window, or null when none is loaded yet.
        return app.Windows.OfType<desktop>().FirstOrDefault(d => d.IsLoaded);
    }

    /// <summary>نوافذ لا يُضاف إليها الزر ولا يعمل فيها الاختصار.</summary>
    private static bool Excluded(Window w) => w is desktop
                                              or FeedbackWindow
                                              or CameraButtonWindow
                                              or AskProgrammerWindow;

    /// <summary>Ctrl+F12 — ملاحظة من أي نافذة.</summary>
    private static void OnPreviewKey(object sender, KeyEventArgs e)
    {
        try
        {
            // Modifiers are compared for equality, so Ctrl+Shift+F12 does not match.
            if (e.Key != Key.F12 || Keyboard.Modifiers != ModifierKeys.Control
                || sender is not Window w || Excluded(w)) return;
            var main = Main();
            if (main is null) return;
            // The key is consumed only when a main window exists; otherwise it passes through
            // unchanged.
            e.Handled = true;
            main.OpenFeedback(w);
        }
        catch { }
    }

    /// <summary>يضيف زر الملاحظة إلى النافذة المحمّلة ما دامت النافذة الرئيسية معطّلة.</summary>
    private static void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // Skips a window that already owns a camera button, so a repeated Loaded event adds no
            // second button.
            if (sender is not Window w || Excluded(w) || w.OwnedWindows.OfType<CameraButtonWindow>().Any()) return;
            // Windows smaller than 120×60 DIP get no button.
            if (w.ActualWidth < 120 || w.ActualHeight < 60) return;

            var main = Main();
            if (main is null) return;
            var hwnd = new WindowInteropHelper(main).Handle;
            // If the main window is still enabled, it is usable and no button is added; the button
            // appears only while main is disabled, such as behind a modal dialog.
            if (hwnd == IntPtr.Zero || IsWindowEnabled(hwnd)) return;

            new CameraButtonWindow(w, main).Show();                          // مملوك للنافذة — يزول بها
        }
        catch { }
    }

    [DllImport("user32.dll")]
    private static extern bool IsWindowEnabled(nint hWnd);
}

/// <summary>زر عائم صغير تملكه النافذة التي يظهر عليها، يفتح نافذة الملاحظة لها.</summary>
internal sealed class CameraButtonWindow : Window
{
    private const int GWL_EXSTYLE = -20;
    /// <summary>
    /// Extended window style bit that keeps the button window from being activated when clicked.
    /// </summary>
    private const int WS_EX_NOACTIVATE = 0x08000000;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(nint hWnd, int index);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(nint hWnd, int index, int value);

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(nint hWnd, out Rc rect);

    public CameraButtonWindow(Window dialog, desktop main)
    {
        Owner = dialog;
        Width = 28;
        Height = 28;
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        // Together with WS_EX_NOACTIVATE, this keeps focus on the dialog when the button is shown
        // or clicked.
        ShowActivated = false;
        WindowStartupLocation = WindowStartupLocation.Manual;
        Background = new SolidColorBrush(Color.FromRgb(0x1E, 0x29, 0x3B));

        bool ar = App.Language == 0;

        var btn = new System.Windows.Controls.Button
        {
            Content = "📷",
            FontSize = 14,
            Padding = new Thickness(0),
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent, Foreground = Brushes.White,
            Cursor = Cursors.Hand, Focusable = false,
            ToolTip = ar ? "إرسال ملاحظة بلقطة شاشة (Ctrl+F12)" : "Send feedback with a screenshot (Ctrl+F12)"
        };
        // The click opens feedback for the owning dialog, not for this button window.
        btn.Click += (_, _) => main.OpenFeedback(dialog);
        Content = btn;

        // The native handle exists only from SourceInitialized onwards, so the no-activate style
        // is OR-ed into the existing style here.
        SourceInitialized += (_, _) =>
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
        };

        // Placed before Show from the owner's current native rectangle, then re-placed on every
        // owner move, resize or state change.
        Place();
        dialog.LocationChanged += OnOwnerMoved;
        dialog.SizeChanged += OnOwnerMoved;
        dialog.StateChanged += OnOwnerMoved;
        // Removing these handlers on close stops the dialog's events from keeping this window
        // referenced.
        Closed += (_, _) =>
        {
            dialog.LocationChanged -= OnOwnerMoved;
            dialog.SizeChanged -= OnOwnerMoved;
            dialog.StateChanged -= OnOwnerMoved;
        };
    }

    private void OnOwnerMoved(object? sender, System.EventArgs e) => Place();

    /// <summary>في أعلى وسط النافذة المالكة.</summary>
    private void Place()
    {
        try
        {
            var o = Owner;
            if (o is null) return;
            var hwnd = new WindowInteropHelper(o).Handle;
            var src = PresentationSource.FromVisual(o);
            // Bails out if the owner has no native handle yet or is not yet presented.
            if (hwnd == IntPtr.Zero || src?.CompositionTarget is null || !GetWindowRect(hwnd, out var rc)) return;
            var m = src.CompositionTarget.TransformFromDevice;   // بكسل الجهاز ← DIP
            // GetWindowRect returns device pixels; at 150% scaling, a rect from 300 to 900 px
            // becomes 200 to 600 DIP, so Left = 200 + (400 − 28) / 2 = 386.
            Point tl = m.Transform(new Point(rc.Left, rc.Top));
            Point br = m.Transform(new Point(rc.Right, rc.Bottom));
            Left = tl.X + ((br.X - tl.X) - Width) / 2;
            // Sits 10 DIP below the top edge when the owner is maximized, and 2 DIP otherwise.
            Top = tl.Y + (o.WindowState == WindowState.Maximized ? 10 : 2);
        }
        catch { }
    }

    /// <summary>
    /// Four sequential ints, laid out in the left, top, right, bottom order GetWindowRect fills.
    /// </summary>
    private struct Rc { public int Left, Top, Right, Bottom; }
}
