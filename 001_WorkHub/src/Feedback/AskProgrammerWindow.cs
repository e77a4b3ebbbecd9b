/*
 * Shows a borderless, transparent speech-bubble window where the user types a question that is
 * sent as feedback, next to an animated character chosen at random from five sprite sheets. The
 * constructor builds the whole visual tree in code and wires the events. On Loaded, PlaceAndShow
 * positions the window and slides it in, then LoadFramesAsync fetches or reuses a cached sheet,
 * cuts it into frames and starts the timer that cycles them. SendAsync posts the question once,
 * records the ticket and switches the bubble into a confirmation state. The text is Arabic or
 * English depending on the app language.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Work_Hub.Services;

namespace Work_Hub.Feedback
{
    /// <summary>
    /// "Ask the programmer" mini-window shown as a speech bubble next to an animated
    /// programmer character. The character frame sheets (8x8 grid) are downloaded on
    /// demand from the update server, then played from a local cache.
    /// </summary>
    public class AskProgrammerWindow : Window
    {
        /// <summary>
        /// Candidate folders tried in order. The sheet file name is appended to each until one
        /// returns an acceptable image.
        /// </summary>
        private static readonly string[] BaseUrls = new[]
        {
            "https://updates.example/app/programmers/",
            "https://updates.example/app/updates/programmers/",
        };
        /// <summary>
        /// The sheet is a Cols x Rows grid, but only the first Frames cells in row-major order are
        /// used, so the last three cells of the 64 are never shown. ShowH is the on-screen height
        /// used to work out the image width and matches the Height set on _img.
        /// </summary>
        private const int Frames = 61, Cols = 8, Rows = 8, FrameMs = 165, ShowH = 170;
        /// <summary>
        /// These are device-independent offsets. BottomGap and SideGap keep the window off the
        /// edges of the placement area, and Rise is how far below its final spot the slide-in
        /// animation starts.
        /// </summary>
        private const double BottomGap = 52, SideGap = 6, Rise = 60;
        /// <summary>
        /// True when App.Language is 0. This value drives the text choice in T, the RTL flow
        /// direction and which side of the area the window is placed on.
        /// </summary>
        private readonly bool _ar;
        private readonly string _screen;

        private readonly Image _img;
        private readonly TextBlock _say, _note;
        private readonly TextBox _text;
        private readonly Button _send, _close, _x;
        private readonly System.Windows.Shapes.Path _tail;
        /// <summary>
        /// Stays empty if loading fails. The timer handler checks for this, so an empty list is
        /// safe.
        /// </summary>
        private readonly List<ImageSource> _frames = new();
        private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromMilliseconds(FrameMs) };
        /// <summary>
        /// Index into _frames of the frame currently shown. It wraps back to zero after the last
        /// frame.
        /// </summary>
        private int _frame;
        /// <summary>
        /// Set only after a successful send, so a second click or activation cannot submit the same
        /// question again.
        /// </summary>
        private bool _sent;

        /// <summary>
        /// Returns the Arabic text when _ar is set, otherwise the English one.
        /// </summary>
        private string T(string ar, string en) => _ar ? ar : en;

        public AskProgrammerWindow(string screen = "")
        {
            // This must be set first, because every T call and the layout direction below depend
            // on it.
            _ar = App.Language == 0;
            _img = new Image { Height = 170, Width = 150, Stretch = Stretch.Uniform, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
            _screen = screen ?? "";
            Title = T("💬 اسأل المبرمج", "💬 Ask the programmer");
            WindowStyle = WindowStyle.None; AllowsTransparency = true; Background = Brushes.Transparent;
            Width = 680; SizeToContent = SizeToContent.Height; ResizeMode = ResizeMode.NoResize;
            // The window starts fully transparent and is made visible only in PlaceAndShow, once
            // it has its real size and position, so it never flashes at a default location.
            WindowStartupLocation = WindowStartupLocation.Manual; Opacity = 0;
            ShowInTaskbar = false;
            FlowDirection = _ar ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI");

            // Theme-aware colours.
            bool dark = App.IsDarkMode;
            var panelBg = B(dark ? "#1E293B" : "#FFFFFF");
            var textFg = B(dark ? "#E2E8F0" : "#1E293B");
            var mutedFg = B(dark ? "#94A3B8" : "#64748B");
            var inputBg = B(dark ? "#334155" : "#F1F5F9");
            var inputBorder = B(dark ? "#475569" : "#E2E8F0");

            _say = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 15, Margin = new Thickness(0, 0, 0, 10), Foreground = textFg };
            _note = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12, Margin = new Thickness(0, 8, 0, 0), Foreground = mutedFg };

            _text = new TextBox
            {
                AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 90, MaxHeight = 170,
                FontSize = 14, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Padding = new Thickness(8, 6, 8, 6),
                Background = inputBg, Foreground = textFg, BorderBrush = inputBorder, CaretBrush = textFg
            };

            _send = new Button(); _close = new Button();
            _x = new Button();

            // Next(1, 6) returns 1 to 5, which selects one of the sheet files programmer_1.png to
            // programmer_5.png.
            var rand = new Random(); int who = rand.Next(1, 6);

            _timer.Tick += (_, _) =>
            {
                if (_frames.Count == 0) return;
                // Advances with wraparound. With 61 frames, index 60 goes to (60+1) % 61 = 0.
                _frame = (_frame + 1) % _frames.Count;
                _img.Source = _frames[_frame];
            };

            // Headline + screen line
            _say.Text = T("أهلًا بك! اكتب استفسارك هنا، وسأوصله إلى فريق التطوير، ويصلك الردّ داخل البرنامج.",
                          "Hello! Type your question here. I will pass it to the development team, and the reply will reach you inside the program.");
            // The note line shows the current screen only when a non-empty screen name was passed.
            // Otherwise it stays collapsed until SendAsync reuses it.
            _note.Text = _screen.Length > 0 ? (T("الشاشة الحالية: ", "Current screen: ") + _screen) : "";
            _note.Visibility = _screen.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

            StyleBtn(_send, T("📨 إرسال الاستفسار", "📨 Send question"), "#2563EB");
            StyleBtn(_close, T("إغلاق", "Close"), "#64748B");

            // The async lambda awaits SendAsync, so any exception not caught inside it would
            // surface on the dispatcher.
            _send.Click += async (_, _) => await SendAsync();
            _close.Click += (_, _) => Close();

            _x.Content = "✕"; _x.Width = 28; _x.Height = 28; _x.FontSize = 13;
            _x.Foreground = mutedFg; _x.Background = Brushes.Transparent;
            _x.BorderThickness = new Thickness(0); _x.Cursor = System.Windows.Input.Cursors.Hand;
            _x.ToolTip = T("إغلاق", "Close");
            _x.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            _x.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            // The negative top and right margins pull the close glyph into the bubble's padded
            // corner.
            _x.Margin = new Thickness(0, -6, -8, 0);
            _x.Template = Rounded(14);
            _x.Click += (_, _) => Close();

            // Buttons row and bubble content.
            var btns = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 0) };
            btns.Children.Add(_send); btns.Children.Add(_close);

            _text.BorderThickness = new Thickness(0);
            var inputBox = new Border { Background = inputBg, CornerRadius = new CornerRadius(10), Padding = new Thickness(2), Child = _text };
            var bubbleContent = new Grid();
            var stack = new StackPanel();
            stack.Children.Add(_say); stack.Children.Add(inputBox); stack.Children.Add(_note); stack.Children.Add(btns);
            bubbleContent.Children.Add(stack);
            bubbleContent.Children.Add(_x);

            // Shadow layer behind the body only, so the tail has no shadow band.
            var shadowLayer = new Border
            {
                Background = panelBg, CornerRadius = new CornerRadius(22),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    BlurRadius = 28, ShadowDepth = 0, Opacity = dark ? 0.55 : 0.22, Color = Colors.Black
                }
            };
            // This border draws on top of shadowLayer in the same Grid cell. The shadow is
            // therefore visible only around the body's outline.
            var bubbleBody = new Border
            {
                Background = panelBg,
                BorderThickness = new Thickness(0), CornerRadius = new CornerRadius(22),
                Padding = new Thickness(20, 16, 20, 16), Child = bubbleContent
            };
            var bubbleStack = new Grid();
            bubbleStack.Children.Add(shadowLayer);
            bubbleStack.Children.Add(bubbleBody);

            // Little tail (speech-bubble pointer) on the inner edge, near the bottom.
            _tail = new System.Windows.Shapes.Path { Data = System.Windows.Media.Geometry.Parse("M 16,0 L 0,12 L 16,24 Z"), Fill = panelBg };
            _tail.Width = 16; _tail.Height = 24; _tail.Stretch = Stretch.None;
            _tail.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            // The -1 margin makes the tail overlap the bubble body by one unit, so no seam shows
            // between them. The bottom margin of 44 lifts it up from the character's feet.
            _tail.Margin = new Thickness(0, 0, -1, 44);

            // Character (left) + tail + bubble (right). The Grid is RTL for Arabic, so
            // columns mirror automatically (character ends on the right, bubble on the left).
            var imgExtended = new Grid { Margin = new Thickness(24) };
            imgExtended.ColumnDefinitions.Add(new ColumnDefinition { Width = System.Windows.GridLength.Auto });
            imgExtended.ColumnDefinitions.Add(new ColumnDefinition { Width = System.Windows.GridLength.Auto });
            // The first two columns size to the image and the tail. The bubble takes the remaining
            // width of the fixed 680-unit window.
            imgExtended.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            System.Windows.Controls.Grid.SetColumn(_img, 0);
            System.Windows.Controls.Grid.SetColumn(_tail, 1);
            System.Windows.Controls.Grid.SetColumn(bubbleStack, 2);
            imgExtended.Children.Add(_img);
            imgExtended.Children.Add(_tail);
            imgExtended.Children.Add(bubbleStack);
            Content = imgExtended;

            // Clicks on the text box or a button are left to those controls. Any other click drags
            // the window, and exceptions from DragMove are swallowed.
            MouseLeftButtonDown += (_, e) => { if (e.OriginalSource is System.Windows.Controls.TextBox || e.OriginalSource is System.Windows.Controls.Button) return; try { DragMove(); } catch { } };
            KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Escape) Close(); };
            // Placement runs here rather than in the constructor because it needs ActualHeight,
            // which only exists after SizeToContent has measured the content. Frame loading starts
            // after the window is shown, so the bubble appears before any download.
            Loaded += async (_, _) => { PlaceAndShow(); _text.Focus(); await LoadFramesAsync(who); };
            // Stops frame ticks once the window is gone.
            Closed += (_, _) => _timer.Stop();
        }

        /// <summary>
        /// The window is anchored at the bottom corner of the owner's content area, or of the
        /// desktop work area if the owner's bounds can't be read. It uses the right corner for
        /// Arabic and the left corner otherwise, then fades and slides up into place.
        /// </summary>
        private void PlaceAndShow()
        {
            // Work area in WPF device-independent units (DPI-aware).
            var area = System.Windows.SystemParameters.WorkArea;
            try
            {
                if (Owner is { Content: System.Windows.FrameworkElement fe } && fe.IsLoaded)
                {
                    var src = System.Windows.PresentationSource.FromVisual(fe);
                    if (src is not null)
                    {
                        // PointToScreen returns physical pixels. TransformFromDevice converts them
                        // back to device-independent units so they match Width, Left and Top.
                        var from = src.CompositionTarget.TransformFromDevice;
                        var p1 = from.Transform(fe.PointToScreen(new System.Windows.Point(0, 0)));
                        var p2 = from.Transform(fe.PointToScreen(new System.Windows.Point(fe.ActualWidth, fe.ActualHeight)));
                        // Taking the min and max of both corners gives a proper rectangle even if
                        // the transform flips an axis.
                        area = new System.Windows.Rect(new System.Windows.Point(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y)),
                                                       new System.Windows.Point(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y)));
                    }
                }
            }
            catch { }
            double w = ActualWidth > 0 ? ActualWidth : Width;
            double h = ActualHeight;
            // For example, with area.Right of 1920 and w of 680 in Arabic, left is 1920 - 680 - 6
            // = 1234.
            double left = _ar ? area.Right - w - SideGap : area.Left + SideGap;
            double top  = area.Bottom - h - BottomGap;

            // Keep within the virtual screen bounds.
            var virt = System.Windows.SystemParameters.VirtualScreenWidth > 0
                ? new System.Windows.Rect(System.Windows.SystemParameters.VirtualScreenLeft, System.Windows.SystemParameters.VirtualScreenTop,
                                          System.Windows.SystemParameters.VirtualScreenWidth, System.Windows.SystemParameters.VirtualScreenHeight)
                : area;
            // Clamps left so the whole width fits inside the virtual screen. Top is only kept from
            // going above it.
            left = Math.Max(virt.Left, Math.Min(left, virt.Right - w));
            top = Math.Max(virt.Top, top);

            Left = left;
            var ease = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut };
            var dur = TimeSpan.FromMilliseconds(280);
            // The animation runs from Rise units below toward the final top. With
            // FillBehavior.Stop the animated value is released at the end, and the local Top set
            // just after is what remains, so the window stays put.
            BeginAnimation(Window.TopProperty, new System.Windows.Media.Animation.DoubleAnimation(top + Rise, top, dur)
            { EasingFunction = ease, FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop });
            Top = top;
            BeginAnimation(Window.OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation(0, 1, dur)
            { FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop });
            // This local value takes over when the fade animation stops. Without it, the window
            // would drop back to the initial 0 opacity.
            Opacity = 1;
        }

        /// <summary>
        /// Failures here never reach the user as an error. Any exception during download, decoding
        /// or slicing leaves the bubble on its own, with the character and tail collapsed.
        /// </summary>
        private async Task LoadFramesAsync(int who)
        {
            try
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Work_Hub", "programmers");
                string file = Path.Combine(dir, "programmer_" + who + ".png");
                // A cached sheet is reused without any check. Only a missing file triggers a
                // download.
                if (!File.Exists(file))
                {
                    using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(25) };
                    byte[]? data = null;
                    foreach (string u in BaseUrls)
                    {
                        // A response is accepted only if it is over 1000 bytes and starts with the
                        // expected four header bytes. Errors and rejected responses fall through
                        // to the next URL.
                        try { var b = await http.GetByteArrayAsync(u + "programmer_" + who + ".png"); if (b.Length > 1000 && b[0] == 0x89 && b[1] == 0x50 && b[2] == 0x4E && b[3] == 0x47) { data = b; break; } } catch { }
                    }
                    if (data == null) throw new Exception("image not found");
                    Directory.CreateDirectory(dir);
                    // Writing to a temporary file and then moving it means a partial download is
                    // never left under the final name that the cache check looks for.
                    string tmp = file + ".tmp";
                    await File.WriteAllBytesAsync(tmp, data);
                    File.Move(tmp, file, overwrite: true);
                }

                var full = new BitmapImage();
                // OnLoad reads the whole file into memory at EndInit, so the file is not kept
                // open. Freeze makes the bitmap and its crops read-only and shareable.
                full.BeginInit(); full.UriSource = new Uri(file, UriKind.Absolute); full.CacheOption = BitmapCacheOption.OnLoad; full.EndInit(); full.Freeze();
                // Integer division drops any remainder. For example, a 1600x2000 sheet gives
                // 200x250 cells.
                int fw = full.PixelWidth / Cols, fh = full.PixelHeight / Rows;
                if (fw < 10 || fh < 10) throw new Exception("bad sheet");

                for (int i = 0; i < Frames; i++)
                {
                    // Cell positions are in row-major order. For example, i = 9 gives column 1,
                    // row 1, and i = 60 gives column 4, row 7.
                    int c = i % Cols, rIdx = i / Cols;
                    var fb = new CroppedBitmap(full, new Int32Rect(c * fw, rIdx * fh, fw, fh));
                    fb.Freeze(); _frames.Add(fb);
                }
                // Keeps the cell's aspect ratio at the fixed display height. For example, for
                // 200x250 cells the width is 170 * 200 / 250 = 136.
                _img.Width = (double)(ShowH * fw) / fh;
                _img.Source = _frames[0];
                // The timer starts only if the window is still loaded when the await finishes.
                if (IsLoaded) _timer.Start();
            }
            catch
            {
                _img.Visibility = Visibility.Collapsed;
                _tail.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sends the question once. A failure is shown in the bubble and leaves the form editable
        /// for another try.
        /// </summary>
        private async Task SendAsync()
        {
            if (_sent) return;
            string text = (_text.Text ?? "").Trim();
            // Anything under three characters after trimming is ignored, and focus goes back to
            // the input.
            if (text.Length < 3) { _text.Focus(); return; }
            _send.IsEnabled = false; _text.IsReadOnly = true;
            _say.Text = T("⏳ جارٍ الإرسال…", "⏳ Sending…");

            // If the version can't be read, an empty string is sent instead.
            string ver = ""; try { ver = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? ""; } catch { }
            // The ticket is generated here, not by the server. It is the key used both for the
            // archive entry and for reply tracking.
            string ticket = FeedbackService.NewTicket();
            (bool ok, string info) res;
            // Exceptions are converted into a failed result, so both outcomes go through the same
            // branch below.
            try { res = await FeedbackService.SendFeedbackAsync("question", text, "", _screen, ver, ticket, ""); }
            catch (Exception ex) { res = (false, ex.Message); }

            if (res.ok)
            {
                _sent = true;
                // The archive and pending-reply calls are each wrapped separately. A failure in
                // either still shows the confirmation, because the question was already delivered.
                try { FeedbackArchive.AddSent(ticket, App.UserName ?? "", "question", _screen, text, ver, "", ""); } catch { }
                try { PendingReplies.Add(ticket); } catch { }
                _say.Text = T("وصلني استفسارك ✔ سيعمل عليه فريق التطوير، ويصلك الردّ داخل البرنامج فور جاهزيته.",
                              "Got your question ✔ The development team will work on it, and the reply will reach you inside the program as soon as it is ready.");
                _text.Visibility = Visibility.Collapsed; _send.Visibility = Visibility.Collapsed;
                _note.Visibility = Visibility.Visible;
                _note.Text = T("رقم التذكرة: ", "Ticket number: ") + ticket;
                _close.Focus();
            }
            else
            {
                _send.IsEnabled = true; _text.IsReadOnly = false;
                _say.Text = T("تعذّر إرسال الاستفسار. تحقّق من الاتصال ثم حاول مرة أخرى.",
                              "Could not send the question. Check the connection and try again.");
                // The raw info text from the failed result, or the exception message, is shown as
                // the detail line.
                _note.Visibility = Visibility.Visible; _note.Text = res.info;
            }
        }

        // ===== Helpers =====
        private static System.Windows.Media.SolidColorBrush B(string hex) => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Builds a button template: a rounded Border that takes the button's own Background, with
        /// centred content. The button fades to 0.5 opacity when disabled and to 0.88 on hover.
        /// </summary>
        private static ControlTemplate Rounded(double radius)
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(radius));
            border.SetBinding(Border.BackgroundProperty, new Binding("Background") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
            presenter.SetValue(VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            border.AppendChild(presenter);
            var t = new ControlTemplate(typeof(Button)) { VisualTree = border };
            var dis = new Trigger { Property = IsEnabledProperty, Value = false };
            dis.Setters.Add(new Setter(OpacityProperty, 0.5));
            var hover = new Trigger { Property = IsMouseOverProperty, Value = true };
            hover.Setters.Add(new Setter(OpacityProperty, 0.88));
            t.Triggers.Add(dis);
            t.Triggers.Add(hover);
            return t;
        }

        /// <summary>
        /// Applies the shared look of the two action buttons. Each call creates its own template
        /// and background brush.
        /// </summary>
        private static void StyleBtn(Button b, string text, string color)
        {
            b.Template = Rounded(12);
            b.Content = text;
            b.Height = 36; b.MinWidth = 110; b.Padding = new Thickness(14, 2, 14, 2); b.Margin = new Thickness(0, 0, 8, 0);
            b.FontSize = 13; b.FontWeight = FontWeights.SemiBold; b.Foreground = Brushes.White;
            b.Background = B(color); b.BorderThickness = new Thickness(0);
            b.Cursor = System.Windows.Input.Cursors.Hand;
        }
    }
}
