/*
 * Draws a guided walkthrough on top of a window's content panel. It dims the window except for a
 * rounded cutout around the current step's target, adds a pulsing highlight ring, and shows an
 * explanation card with an arrow pointing at the target. Start gets pending steps from TourService
 * and drops those whose targets cannot be resolved now. It then builds one overlay, stores it in
 * the static Current and attaches it, and the Loaded event focuses it and shows step 0. ShowStep
 * fills the card and queues Reposition, which builds the mask and picks the card's side. Close is
 * the single exit: it undoes hiding, optionally marks the tour seen, detaches the overlay and
 * clears Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Work_Hub.Services;

namespace Work_Hub.Controls
{
    /// <summary>جولة إرشادية (Walkthrough) فوق الواجهة الحقيقية:
    /// تعتيم مع فتحة حول العنصر المقصود، وبطاقة شرح بجانبه.
    /// </summary>
    public sealed class TourOverlay : Grid
    {
        private const double Pad = 6d;     // هامش الاقتصاص حول الهدف (DIP)
        private const double Gap = 14d;    // المسافة بين الهدف والبطاقة (DIP)
        private const double CardW = 360d; // عرض البطاقة (DIP)
        private const double Edge = 12d;   // هامش الأمان من حواف النافذة (DIP)
        /// <summary>
        /// Half the base width of the arrow triangle, and also how far its tip sticks out past the
        /// card edge.
        /// </summary>
        private const double ArrowHalf = 9d;

        /// <summary>
        /// The window's content panel: the overlay is added to and removed from its children, and
        /// it is searched for native hosts to hide.
        /// </summary>
        private readonly Panel _host;
        /// <summary>
        /// Subtree that Resolve searches for targets; when it is not the Window itself, its
        /// Unloaded event closes the tour.
        /// </summary>
        private readonly FrameworkElement _root;
        private readonly string _tourId;
        /// <summary>
        /// Mutable: ShowStep removes steps whose target cannot be resolved, so the counter,
        /// progress bar and indices reflect the shrunken list.
        /// </summary>
        private readonly List<TourStepDef> _steps;
        private readonly Action _onClosed;

        /// <summary>
        /// Index into _steps of the step on screen; Next and Back move relative to it.
        /// </summary>
        private int _index;
        /// <summary>
        /// Element being highlighted, or null for a general step with no target.
        /// </summary>
        private FrameworkElement _target;
        /// <summary>
        /// Set once by Close; it makes Close run only once and stops ShowStep and Reposition from
        /// touching a detached overlay.
        /// </summary>
        private bool _closed;

        // العناصر المستضافة أصلياً (مثل WebView2) تُرسم فوق عناصر WPF كلها،
        // لذلك نخفيها طوال الجولة حتى تبقى التعتيمة والبطاقة فوقها.
        private readonly List<UIElement> _hiddenHosts = new List<UIElement>();

        /// <summary>الجولة المعروضة الآن (كائن واحد في البرنامج كله).</summary>
        public static TourOverlay Current { get; private set; }

        /// <summary>هل تعمل جولة الآن؟</summary>
        public static bool IsRunning => Current != null;

        /// <summary>يبدأ الجولة فوق محتوى النافذة إن بقيت لها خطوات يظهر هدفها؛ ويرجع false إن لم تبدأ.</summary>
        public static bool Start(Window window, FrameworkElement root, string tourId, bool replay = false, Action onClosed = null)
        {
            // Any exception during setup leaves Current null and reports false, so a failed start
            // never blocks later tours.
            try
            {
                // Only one tour runs at a time; a second Start while Current is set returns false.
                if (Current != null || window == null || root == null) return false;

                // The overlay must be added as a child, so a window whose Content is not a Panel
                // cannot show it.
                var host = window.Content as Panel;
                if (host == null) return false;   // بدون طبقة تظهر فوق النافذة لا معنى للجولة

                var pending = TourService.Pending(tourId, replay);
                if (pending.Count == 0) return false;
                // نُسقط الخطوات التي لا يظهر هدفها الآن؛ وإن كانت للجولة خطوات موجّهة ولم يظهر أيّ منها
                // فلا تبدأ، حتى لا تتحول الجولة إلى شاشة تعتيم مجردة.
                var steps = pending.Where(s => string.IsNullOrWhiteSpace(s.target) || Resolve(root, s.target) != null).ToList();
                // Example: three pending steps, two with targets that do not resolve and one
                // general step. Steps then holds only the general step, hadGuided is true and
                // hasGuided is false, so the tour does not start. A tour made only of general
                // steps starts normally.
                bool hadGuided = pending.Any(s => !string.IsNullOrWhiteSpace(s.target));
                bool hasGuided = steps.Any(s => !string.IsNullOrWhiteSpace(s.target));
                if (steps.Count == 0 || (hadGuided && !hasGuided)) return false;

                // Current is set before Attach, so the catch below must reset it if attaching
                // throws.
                var o = new TourOverlay(host, root, tourId, steps, onClosed);
                Current = o;
                o.Attach();
                return true;
            }
            catch
            {
                // Clears a Current that was assigned before the failure.
                Current = null;
                return false;
            }
        }

        /// <summary>يوقف الجولة من دون اعتبارها اكتملت.</summary>
        public static void Cancel() => Current?.Close(false);

        // ---------------- البناء ----------------
        private readonly Canvas _canvas = new Canvas();
        /// <summary>
        /// Full-window dimming shape whose geometry Reposition replaces; it ignores hit testing, so
        /// clicks reach the overlay grid, which swallows them.
        /// </summary>
        private readonly Path _dim = new Path();
        /// <summary>
        /// Highlight ring, sized and placed over the cutout by Reposition.
        /// </summary>
        private readonly Border _ring = new Border();
        private readonly Border _card = new Border();
        /// <summary>
        /// Triangle filled with the card background, so it reads as part of the card.
        /// </summary>
        private readonly Polygon _arrow = new Polygon();

        private readonly TextBlock _title = new TextBlock();
        private readonly TextBlock _body = new TextBlock();
        private readonly TextBlock _counter = new TextBlock();
        private readonly Border _progressTrack = new Border();
        /// <summary>
        /// Its Width is set per step in ShowStep; the track is the full-width background.
        /// </summary>
        private readonly Border _progressFill = new Border();
        /// <summary>
        /// Buttons are plain Borders with mouse handlers built by MakeButton, not Button controls.
        /// </summary>
        private readonly Border _btnSkip, _btnBack, _btnNext;
        private readonly TextBlock _txtSkip = new TextBlock(), _txtBack = new TextBlock(), _txtNext = new TextBlock();

        private TourOverlay(Panel host, FrameworkElement root, string tourId, List<TourStepDef> steps, Action onClosed)
        {
            _host = host;
            _root = root;
            _tourId = tourId;
            _steps = steps;
            _onClosed = onClosed;

            // Keeps the overlay's own layout left to right, so Canvas positions match the
            // coordinates from TransformToVisual whatever the window's direction; the card sets
            // its own direction below.
            FlowDirection = FlowDirection.LeftToRight;
            // A non-null background makes every point of the overlay hit-testable, so the
            // MouseDown handler catches clicks anywhere, including over the dim area.
            Background = Brushes.Transparent;
            // Focusable so Keyboard.Focus can take focus and key presses reach OnPreviewKeyDown.
            Focusable = true;
            FocusVisualStyle = null;

            // ألوان البطاقة تتبع الثيم، أما التعتيمة فواحدة في النمطين.
            bool dark = App.IsDarkMode;
            Brush cardBg = dark ? B("#2A1E12") : Brushes.White;
            Brush fg = dark ? Brushes.White : B("#1F2937");
            Brush fgMuted = dark ? B("#CBD5E1") : B("#6B7280");
            Brush brand = B("#F59E0B");
            Brush trackBg = dark ? B("#33FFFFFF") : B("#E5E7EB");

            // Alpha 0xB8 is 184 of 255, roughly 72 percent black.
            _dim.Fill = new SolidColorBrush(Color.FromArgb(0xB8, 0, 0, 0));
            _dim.IsHitTestVisible = false;

            _ring.BorderBrush = B("#FBBF24");
            _ring.BorderThickness = new Thickness(2.5);
            _ring.CornerRadius = new CornerRadius(10);
            _ring.IsHitTestVisible = false;
            // The glow uses the same amber as the brand color; the opacity pulse runs from 1 to
            // 0.45 over 0.9 s, reverses and repeats until Close stops it.
            _ring.Effect = new DropShadowEffect { Color = Color.FromRgb(245, 158, 11), BlurRadius = 18, ShadowDepth = 0, Opacity = 0.9 };
            _ring.BeginAnimation(OpacityProperty, new DoubleAnimation(1, 0.45, TimeSpan.FromSeconds(0.9))
                { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever });

            _arrow.Fill = cardBg;
            _arrow.IsHitTestVisible = false;

            _card.Width = CardW;
            // Corner radius reuses Edge (12), and the bottom padding below reuses Gap (14).
            _card.CornerRadius = new CornerRadius(Edge);
            _card.Padding = new Thickness(18, 16, 18, Gap);
            _card.Background = cardBg;
            _card.BorderBrush = B("#80F59E0B");
            _card.BorderThickness = new Thickness(1);
            _card.Effect = new DropShadowEffect { BlurRadius = 24, ShadowDepth = 4, Opacity = 0.45, Color = Colors.Black };
            // Language 0 lays the card out right to left; any other value lays it out left to
            // right.
            _card.FlowDirection = App.Language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            var panel = new StackPanel();

            // العداد + العنوان في صف واحد: العداد على الجانب، والعنوان يملأ ما بقي من العرض.
            var headRow = new DockPanel { LastChildFill = true, Margin = new Thickness(0, 0, 0, 8) };
            _counter.FontSize = 11.5;
            _counter.Foreground = fgMuted;
            _counter.VerticalAlignment = VerticalAlignment.Top;
            _counter.Margin = new Thickness(10, 3, 0, 0);
            // The counter is added before the title because LastChildFill stretches only the last
            // child, which must be the title.
            DockPanel.SetDock(_counter, Dock.Right);
            _title.FontSize = 16.5;
            _title.FontWeight = FontWeights.Bold;
            _title.Foreground = fg;
            _title.TextWrapping = TextWrapping.Wrap;
            headRow.Children.Add(_counter);
            headRow.Children.Add(_title);
            panel.Children.Add(headRow);

            _body.FontSize = 13.5;
            _body.Foreground = fg;
            _body.Opacity = 0.92;
            _body.TextWrapping = TextWrapping.Wrap;
            // A fixed line height keeps the wrapped body text evenly spaced, so the measured card
            // height grows predictably with the line count.
            _body.LineHeight = 21;
            _body.Margin = new Thickness(0, 0, 0, Edge);
            panel.Children.Add(_body);

            // شريط التقدم
            _progressTrack.Height = 4;
            _progressTrack.CornerRadius = new CornerRadius(2);
            _progressTrack.Background = trackBg;
            _progressTrack.Margin = new Thickness(0, 0, 0, Edge);
            _progressFill.CornerRadius = new CornerRadius(2);
            _progressFill.Background = brand;
            // Left alignment lets the explicit Width set in ShowStep grow from the start edge
            // instead of centering.
            _progressFill.HorizontalAlignment = HorizontalAlignment.Left;
            _progressTrack.Child = _progressFill;
            panel.Children.Add(_progressTrack);

            // الأزرار: تجاهل الكل في العمود الأول، والسابق والتالي في الثاني
            var btnRow = new Grid();
            // The star column pushes Skip to one side; the auto column holds Back and Next at
            // their natural width.
            btnRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            btnRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            _btnSkip = MakeButton(_txtSkip, Brushes.Transparent, fgMuted, Brushes.Transparent, Skip);
            _btnSkip.HorizontalAlignment = HorizontalAlignment.Left;
            _btnSkip.Padding = new Thickness(2, 6, 2, 6);
            // Underlined text with a transparent background makes Skip look like a link rather
            // than a button.
            _txtSkip.TextDecorations = TextDecorations.Underline;
            Grid.SetColumn(_btnSkip, 0);
            btnRow.Children.Add(_btnSkip);

            var rightRow = new StackPanel { Orientation = Orientation.Horizontal };
            _btnBack = MakeButton(_txtBack, Brushes.Transparent, fg, B("#66F59E0B"), Back);
            _btnBack.Margin = new Thickness(0, 0, 8, 0);
            // Next is the filled, branded button; its text is set per step because it becomes
            // Finish on the last step.
            _btnNext = MakeButton(_txtNext, brand, Brushes.White, brand, Next);
            _txtNext.FontWeight = FontWeights.SemiBold;
            rightRow.Children.Add(_btnBack);
            rightRow.Children.Add(_btnNext);
            Grid.SetColumn(rightRow, 1);
            btnRow.Children.Add(rightRow);

            panel.Children.Add(btnRow);
            _card.Child = panel;

            // Skip and Back labels never change, so they are set once here.
            _txtSkip.Text = TourService.Ui("skip", "تجاهل الكل", "Skip all");
            _txtBack.Text = TourService.Ui("back", "السابق", "Back");

            // Child order is the z-order: dim at the bottom, then ring, arrow, and the card on
            // top, which covers the arrow base that overlaps its edge by 1 DIP.
            _canvas.Children.Add(_dim);
            _canvas.Children.Add(_ring);
            _canvas.Children.Add(_arrow);
            _canvas.Children.Add(_card);
            Children.Add(_canvas);

            // ابتلاع النقرات: البرنامج خلف الجولة غير متاح طوال عرضها
            MouseDown += (_, e) => { Keyboard.Focus(this); e.Handled = true; };
            // Swallowing the wheel stops content behind the overlay from scrolling while the
            // cutout stays fixed.
            MouseWheel += (_, e) => e.Handled = true;
            // A resize moves the target, so the mask and card are recomputed.
            SizeChanged += (_, __) => Reposition();
        }

        private static Border MakeButton(TextBlock txt, Brush bg, Brush fg, Brush border, Action click)
        {
            txt.Foreground = fg;
            txt.FontSize = 13;
            txt.VerticalAlignment = VerticalAlignment.Center;
            txt.HorizontalAlignment = HorizontalAlignment.Center;

            var b = new Border
            {
                Background = bg,
                BorderBrush = border,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(14, 7, 14, 7),
                Cursor = Cursors.Hand,
                Child = txt
            };
            // Hover feedback only changes opacity; the brushes stay the same.
            b.MouseEnter += (_, __) => b.Opacity = 0.85;
            b.MouseLeave += (_, __) => b.Opacity = 1;
            // نعلّم الحدث مُعالَجاً ثم ننفّذ الفعل، حتى لا يصل النقر إلى ما خلف الطبقة
            b.MouseLeftButtonUp += (_, e) => { e.Handled = true; click(); };
            return b;
        }

        /// <summary>
        /// Makes the overlay cover the whole host, puts it on top, hooks the root's unload, and
        /// adds it so Loaded can start the first step.
        /// </summary>
        private void Attach()
        {
            if (_host is Grid hostGrid)
            {
                // Spans all rows and columns so the overlay covers the whole grid; Math.Max(1,
                // ...) handles a grid with no definitions, whose count is 0 while a span must be
                // at least 1.
                Grid.SetRowSpan(this, Math.Max(1, hostGrid.RowDefinitions.Count));
                Grid.SetColumnSpan(this, Math.Max(1, hostGrid.ColumnDefinitions.Count));
                Grid.SetRow(this, 0);
                Grid.SetColumn(this, 0);
            }
            Panel.SetZIndex(this, 1000);   // فوق كل شيء في النافذة مهما ترتبت عناصرها
            // إن كان الجذر عنصراً داخل النافذة (لا النافذة نفسها) تُغلق الجولة عند تفريغه.
            if (!(_root is Window))
                _root.Unloaded += Root_Unloaded;
            // Deferred to Loaded because focus and sizes only work once the overlay is in the
            // visual tree.
            Loaded += (_, __) =>
            {
                Keyboard.Focus(this);
                ShowStep(0);
            };
            // Adding the overlay to the host is what eventually raises Loaded.
            _host.Children.Add(this);
        }

        /// <summary>
        /// Unloading the root content ends the tour without recording it as seen.
        /// </summary>
        private void Root_Unloaded(object sender, RoutedEventArgs e) => Close(false);

        /// <summary>يخفي العناصر الأصلية الظاهرة (HwndHost مثل WebView2) ويحفظها لإعادتها عند الإغلاق.</summary>
        private void HideNativeHosts()
        {
            // Called on every ShowStep, so hosts that became visible since the last step are
            // hidden too; Contains avoids recording a host twice.
            try
            {
                foreach (var hh in FindNativeHosts(_host).ToList())
                {
                    if (hh.Visibility == Visibility.Visible && !_hiddenHosts.Contains(hh))
                    {
                        // Hidden rather than Collapsed keeps the host's layout space, so other
                        // elements and the target's position do not shift.
                        hh.Visibility = Visibility.Hidden;
                        _hiddenHosts.Add(hh);
                    }
                }
            }
            catch { }
        }

        private void RestoreNativeHosts()
        {
            // Each host is restored in its own try, so one failure does not stop the rest; the
            // list is then emptied.
            foreach (var hh in _hiddenHosts)
                try { hh.Visibility = Visibility.Visible; } catch { }
            _hiddenHosts.Clear();
        }

        /// <summary>
        /// Depth-first search of the visual tree that yields each HwndHost and does not descend
        /// into one.
        /// </summary>
        private static IEnumerable<System.Windows.Interop.HwndHost> FindNativeHosts(DependencyObject parent)
        {
            int n = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < n; i++)
            {
                var c = VisualTreeHelper.GetChild(parent, i);
                if (c is System.Windows.Interop.HwndHost hh) yield return hh;
                else foreach (var d in FindNativeHosts(c)) yield return d;
            }
        }

        private void ShowStep(int i)
        {
            // A queued step change after Close does nothing.
            if (_closed) return;
            HideNativeHosts();
            if (i < 0) i = 0;

            // خطوة تعذّر تحديد هدفها الآن تُحذف وننتقل إلى ما بعدها
            while (i < _steps.Count)
            {
                var s = _steps[i];
                if (string.IsNullOrWhiteSpace(s.target)) { _target = null; break; }

                var found = Resolve(_root, s.target);
                if (found != null) { _target = found; break; }
                _steps.RemoveAt(i);
            }

            // When every remaining step has been dropped, the tour closes as completed, and
            // MarkSeen receives the reduced list.
            if (i >= _steps.Count) { Close(true); return; }
            _index = i;
            var cur = _steps[i];

            _title.Text = TourService.Pick(cur.title);
            _body.Text = TourService.Pick(cur.body);
            // Example: i = 0 with three steps gives the counter text 1 of 3 (or its Arabic form);
            // the total is taken after removals.
            _counter.Text = string.Format(TourService.Ui("of", "{0} من {1}", "{0} of {1}"), i + 1, _steps.Count);

            bool last = i == _steps.Count - 1;
            _txtNext.Text = last ? TourService.Ui("finish", "إنهاء", "Finish") : TourService.Ui("next", "فهمت، أرني التالي", "Got it, show me next");
            _btnBack.Visibility = i > 0 ? Visibility.Visible : Visibility.Collapsed;
            // Hidden rather than Collapsed on the last step keeps the button row's height and
            // layout unchanged.
            _btnSkip.Visibility = last ? Visibility.Hidden : Visibility.Visible;
            // 324 is CardW 360 minus the card's 18 + 18 horizontal padding, the full track width.
            // Example: step 2 of 4 gives 162; the minimum of 4 keeps a visible sliver.
            _progressFill.Width = Math.Max(4, 324.0 * (i + 1) / Math.Max(1, _steps.Count));

            // الهدف قد يكون خارج الجزء المرئي: ننزل إليه أولاً حتى تضبط المواقع قبل التعتيم
            try { _target?.BringIntoView(); } catch { }

            // Fades the card in on every step change.
            _card.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(220)));
            // Queued at Loaded priority, which the dispatcher runs after pending layout and
            // rendering, so positions reflect the new text and BringIntoView.
            Dispatcher.BeginInvoke(new Action(Reposition), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void Next()
        {
            // On the last step, Next finishes and marks the tour seen instead of advancing.
            if (_index >= _steps.Count - 1) Close(true);
            else ShowStep(_index + 1);
        }

        private void Back()
        {
            // Does nothing on the first step. ShowStep re-resolves, so if the previous step's
            // target is gone it is removed and the current step slides back into its place.
            if (_index > 0) ShowStep(_index - 1);
        }

        /// <summary>تجاهل الجولة كلها: يعطّل الجولات للمستخدم ثم يغلقها.</summary>
        private void Skip()
        {
            // A failure to disable tours is ignored so the overlay still closes.
            try { TourService.DisableAll(); }
            catch { }
            // Skipping still records the tour as seen.
            Close(true);
        }

        private void Close(bool markSeen)
        {
            // Guards against repeated calls, for example a key press and an unload arriving
            // together.
            if (_closed) return;
            _closed = true;

            // Native hosts come back first so the window looks normal even if a later step throws.
            RestoreNativeHosts();

            if (markSeen)
                try { TourService.MarkSeen(_tourId, _steps); } catch { }

            // Unhooked before the overlay is removed, so Root_Unloaded cannot call back into
            // Close.
            try { if (!(_root is Window)) _root.Unloaded -= Root_Unloaded; } catch { }
            try { _ring.BeginAnimation(OpacityProperty, null); } catch { }
            try { _host.Children.Remove(this); } catch { }
            // Only clears Current if this overlay still owns it.
            if (ReferenceEquals(Current, this)) Current = null;
            // Runs last, after Current is cleared, so the callback can start another tour.
            try { _onClosed?.Invoke(); } catch { }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Escape behaves like Skip All: it disables tours and marks this one seen, unlike
                // the static Cancel.
                case Key.Escape:
                    Skip();
                    e.Handled = true;
                    break;
                case Key.Enter:
                case Key.Space:
                    Next();
                    e.Handled = true;
                    break;
                // Backspace goes to the previous step.
                case Key.Back:
                    Back();
                    e.Handled = true;
                    break;
                default:
                    // Other keys fall through to normal handling.
                    base.OnPreviewKeyDown(e);
                    break;
            }
        }

        // ---------------- التموضع ----------------
        private void Reposition()
        {
            // Lays out the mask, ring, card and arrow for the current target; it runs after every
            // step change and every resize.
            if (_closed) return;
            double W = ActualWidth, H = ActualHeight;
            // Before the first layout the size is 0; the SizeChanged event will call this again.
            if (W <= 0 || H <= 0) return;

            // الهدف قد يختفي بعد البدء (تبويب آخر، أو زر يظهر حسب الحالة):
            // نعيد تحديده كلما أعيد حساب التموضع بدلاً من الثبات على عنصر لم يعد ظاهراً
            if (_target != null && !_target.IsVisible && _index < _steps.Count && !string.IsNullOrWhiteSpace(_steps[_index].target))
                _target = Resolve(_root, _steps[_index].target);

            // The full-window rectangle used as the dim shape or as the base the cutout is removed
            // from.
            var fullRect = new RectangleGeometry(new Rect(0, 0, W, H));
            // The card is measured at its fixed width and unlimited height to learn its height
            // before placing it.
            _card.Measure(new Size(CardW, double.PositiveInfinity));
            double cw = CardW, ch = _card.DesiredSize.Height;

            // مستطيل الهدف بإحداثيات الطبقة؛ الهدف غير الظاهر لا يُبرز
            Rect? dest = null;
            if (_target != null && _target.IsVisible)
            {
                try
                {
                    // Converts the target's bounds into overlay coordinates, the same space the
                    // Canvas uses.
                    var r = _target.TransformToVisual(this).TransformBounds(
                        new Rect(0, 0, _target.ActualWidth, _target.ActualHeight));
                    // Example: a 100x30 target at (50,40) becomes (44,34) sized 112x42 after
                    // inflating by Pad 6 on each side.
                    r.Inflate(Pad, Pad);
                    r.Intersect(new Rect(0, 0, W, H));   // اقتصاص ما خرج عن النافذة
                    // A clipped sliver of 4 DIP or less counts as not visible and falls back to
                    // the centered card.
                    if (!r.IsEmpty && r.Width > 4 && r.Height > 4)
                        dest = r;
                }
                catch { }
            }

            // Centered layout: Math.Max(Edge, ...) pins a card taller or wider than the window at
            // 12 DIP from the top-left instead of going negative.
            if (dest == null)
            {
                // خطوة عامة أو هدف غير ظاهر: شاشة تعتيم مع البطاقة في المنتصف
                _dim.Data = fullRect;
                _ring.Visibility = Visibility.Collapsed;
                _arrow.Visibility = Visibility.Collapsed;
                Canvas.SetLeft(_card, Math.Max(Edge, (W - cw) / 2));
                Canvas.SetTop(_card, Math.Max(Edge, (H - ch) / 2));
                return;
            }

            var hole = dest.Value;
            // التعتيمة: النافذة كلها مطروحاً منها فتحة الهدف
            var holeGeom = new RectangleGeometry(hole, 10, 10);
            // Exclude subtracts the hole from the full rectangle, leaving a darkened frame with a
            // clear window over the target.
            var mask = new CombinedGeometry(GeometryCombineMode.Exclude, fullRect, holeGeom);
            _dim.Data = mask;

            _ring.Visibility = Visibility.Visible;
            Canvas.SetLeft(_ring, hole.X);
            Canvas.SetTop(_ring, hole.Y);
            _ring.Width = hole.Width;
            _ring.Height = hole.Height;

            // ---- موقع البطاقة: أول جانب يتسع لها بحسب ترتيب الأفضلية ----
            double tx = hole.X + hole.Width / 2;
            double ty = hole.Y + hole.Height / 2;

            // Example: H = 800, hole bottom 500, card height 200 gives 500 + 14 + 200 = 714,
            // within 788, so there is room below.
            bool roomBelow = hole.Bottom + Gap + ch <= H - Edge;
            bool roomAbove = hole.Top - Gap - ch >= Edge;
            bool roomRight = hole.Right + Gap + cw <= W - Edge;
            bool roomLeft = hole.Left - Gap - cw >= Edge;

            // هدف ضيق على طرف النافذة (كالشريط الجانبي): تُفضَّل البطاقة بجانبه لا تحته
            bool sideTarget = hole.Width < W * 0.35 && (hole.Right < W * 0.35 || hole.Left > W * 0.65);
            string[] order = sideTarget
                ? new[] { "right", "left", "below", "above" }
                : new[] { "below", "above", "right", "left" };

            // Stays none when no side has room, which selects the overlapping placement in the
            // default branch.
            string side = "none";
            foreach (var candidate in order)
            {
                if ((candidate == "below" && roomBelow) || (candidate == "above" && roomAbove)
                    || (candidate == "right" && roomRight) || (candidate == "left" && roomLeft))
                {
                    side = candidate;
                    break;
                }
            }

            double cx, cy;
            switch (side)
            {
                case "below":
                    cy = hole.Bottom + Gap;
                    // Centered on the target horizontally but kept inside the window edges.
                    cx = Clamp(tx - cw / 2, Edge, W - cw - Edge);
                    break;
                case "above":
                    cy = hole.Top - Gap - ch;
                    cx = Clamp(tx - cw / 2, Edge, W - cw - Edge);
                    break;
                case "right":
                    cx = hole.Right + Gap;
                    cy = Clamp(ty - ch / 2, Edge, H - ch - Edge);
                    break;
                case "left":
                    cx = hole.Left - Gap - cw;
                    cy = Clamp(ty - ch / 2, Edge, H - ch - Edge);
                    break;
                default:
                    // لا جانب يتسع: البطاقة فوق الهدف نفسه قرب أسفله
                    cx = Clamp(tx - cw / 2, Edge, W - cw - Edge);
                    // Overlaps the target, with the card's bottom 24 DIP above the hole's bottom
                    // edge, clamped into the window.
                    cy = Clamp(hole.Bottom - ch - 24, Edge, H - ch - Edge);
                    break;
            }

            Canvas.SetLeft(_card, cx);
            Canvas.SetTop(_card, cy);

            // ---- سهم يشير من البطاقة إلى الهدف ----
            var pts = new PointCollection();
            if (side == "below" || side == "above")
            {
                // Kept 20 DIP from the card's ends so the arrow never sits on the rounded corners
                // (radius 12).
                double ax = Clamp(tx, cx + 20, cx + cw - 20);
                if (side == "below")
                {
                    // Base 1 DIP inside the card's top edge so no seam shows; the tip is 9 DIP
                    // above, pointing up at the target.
                    pts.Add(new Point(ax - ArrowHalf, cy + 1)); pts.Add(new Point(ax + ArrowHalf, cy + 1));
                    pts.Add(new Point(ax, cy - ArrowHalf));
                }
                else
                {
                    // Base on the card's bottom edge and tip below it, pointing down at the target
                    // above.
                    pts.Add(new Point(ax - ArrowHalf, cy + ch - 1)); pts.Add(new Point(ax + ArrowHalf, cy + ch - 1));
                    pts.Add(new Point(ax, cy + ch + ArrowHalf));
                }
            }
            else if (side == "right" || side == "left")
            {
                double ay = Clamp(ty, cy + 20, cy + ch - 20);
                if (side == "right")
                {
                    // Tip to the left of the card, toward the target on its left.
                    pts.Add(new Point(cx + 1, ay - ArrowHalf)); pts.Add(new Point(cx + 1, ay + ArrowHalf));
                    pts.Add(new Point(cx - ArrowHalf, ay));
                }
                else
                {
                    // Tip to the right of the card, toward the target on its right.
                    pts.Add(new Point(cx + cw - 1, ay - ArrowHalf)); pts.Add(new Point(cx + cw - 1, ay + ArrowHalf));
                    pts.Add(new Point(cx + cw + ArrowHalf, ay));
                }
            }
            _arrow.Points = pts;
            // With side none no points are added, so the arrow is hidden.
            _arrow.Visibility = pts.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// When max &lt; min it returns min. Example: W = 300 gives max = 300 - 360 - 12 = -72, so
        /// the card pins at 12 on the left.
        /// </summary>
        private static double Clamp(double v, double min, double max) => max < min ? min : Math.Max(min, Math.Min(max, v));

        private static Brush B(string hex)
        {
            // Parses a hex color, with or without alpha, into a brush; freezing makes it read-only
            // and cheaper to use.
            var b = (Brush)new BrushConverter().ConvertFromString(hex);
            b.Freeze();
            return b;
        }

        // ---------------- تحديد العناصر المعروضة فقط ----------------

        /// <summary>يحدد العنصر المعروض الآن لمواصفة خطوة: اسم x:Name في النافذة، أو <c>nav:&lt;رمز القائمة&gt;</c>،
        /// أو <c>navm:&lt;رمز الوحدة&gt;</c>، أو <c>text:&lt;نص&gt;</c>.</summary>
        internal static FrameworkElement Resolve(FrameworkElement root, string spec)
        {
            // Any exception while walking the tree or parsing yields null, which callers treat as
            // no target.
            try
            {
                spec = spec.Trim();

                // عنصر شريط التنقل: نبرز الإطار المرسوم في قالبه (Bd) إن ظهر، وإلا العنصر نفسه
                if (spec.StartsWith("navm:", StringComparison.OrdinalIgnoreCase))
                {
                    string app = spec.Substring(5).Trim();
                    foreach (var node in Descendants<TreeViewItem>(root))
                    {
                        if (node.Tag is NavCategory c && string.Equals(c.ModuleCode, app, StringComparison.OrdinalIgnoreCase))
                        {
                            if (!Usable(node)) return null;
                            // Applying the template first makes sure the Bd part exists for
                            // FindName.
                            node.ApplyTemplate();
                            var bd = node.Template?.FindName("Bd", node) as FrameworkElement;
                            return bd != null && Usable(bd) ? bd : (FrameworkElement)node;
                        }
                    }
                    return null;
                }

                if (spec.StartsWith("nav:", StringComparison.OrdinalIgnoreCase))
                {
                    // A non-numeric code yields null; otherwise the same first-match and Bd rules
                    // as navm apply.
                    if (!int.TryParse(spec.Substring(4), out int code)) return null;
                    foreach (var node in Descendants<TreeViewItem>(root))
                    {
                        if (node.Tag is NavCategory c && c.Code == code)
                        {
                            if (!Usable(node)) return null;
                            node.ApplyTemplate();
                            var bd = node.Template?.FindName("Bd", node) as FrameworkElement;
                            return bd != null && Usable(bd) ? bd : (FrameworkElement)node;
                        }
                    }
                    return null;
                }

                // إحالة بالنص: "text:نص|بديل" — أول عنصر ظاهر يحوي أحد البدائل.
                // البادئة = تعني مطابقة النص كاملاً لا جزءاً منه، وكل بديل يُقص ويُجرد من = في أوله.
                if (spec.StartsWith("text:", StringComparison.OrdinalIgnoreCase))
                {
                    // Example: text:=Save|Save all gives exact = true and alternatives Save and
                    // Save all. A leading = on a later alternative is stripped but does not turn
                    // on exact matching.
                    string t = spec.Substring(5).Trim();
                    bool exact = t.StartsWith("=");
                    if (exact) t = t.Substring(1);
                    var alts = new List<string>();
                    foreach (var seg in t.Split('|'))
                    {
                        string a = seg.Trim().TrimStart('=');
                        if (a.Length > 0) alts.Add(a);
                    }
                    if (alts.Count == 0) return null;

                    // Breadth-first order means the shallowest usable element whose text matches
                    // wins.
                    foreach (var fe in Descendants<FrameworkElement>(root))
                    {
                        if (fe is TourOverlay || !Usable(fe)) continue;
                        string txt = TextOf(fe);
                        if (string.IsNullOrWhiteSpace(txt)) continue;
                        txt = txt.Trim();
                        foreach (var a in alts)
                        {
                            if (exact
                                ? string.Equals(txt, a, StringComparison.OrdinalIgnoreCase)
                                : txt.IndexOf(a, StringComparison.OrdinalIgnoreCase) >= 0)
                                return Promote(fe);
                        }
                    }
                    return null;
                }

                // A plain spec matches Name exactly, case-sensitive; a hidden element with the
                // name is skipped and later ones are still considered.
                foreach (var fe in Descendants<FrameworkElement>(root))
                {
                    if (fe is TourOverlay) continue;   // طبقة الجولة نفسها ليست هدفاً
                    if (fe.Name == spec && Usable(fe)) return Promote(fe);
                }
            }
            catch { }
            return null;
        }

        /// <summary>النص المرئي للعنصر: نص TextBlock، أو عنوان/محتوى نصي، وإلا تلميحه.
        /// حقول الإدخال لا تُطابق.</summary>
        private static string TextOf(FrameworkElement fe)
        {
            // HeaderedContentControl is checked before ContentControl because it is one. When a
            // when-clause fails the next case is tried, so a non-string header still allows a
            // string content to match.
            switch (fe)
            {
                case TextBlock tb:
                    return tb.Text;
                case HeaderedContentControl hcc when hcc.Header is string s:
                    return s;
                case ContentControl cc when cc.Content is string cs:
                    return cs;
                // Input fields never match, and they do not fall back to their tooltip either.
                case TextBox _:
                case ComboBox _:
                    return null;
            }
            return fe.ToolTip as string;
        }

        /// <summary>
        /// Visible and larger than 2 DIP in both directions; collapsed or zero-size elements are
        /// rejected.
        /// </summary>
        private static bool Usable(FrameworkElement fe)
            => fe.IsVisible && fe.ActualWidth > 2 && fe.ActualHeight > 2;

        /// <summary>نص داخل زر: نبرز الزر نفسه إن كان ظاهراً، وإلا النص.</summary>
        private static FrameworkElement Promote(FrameworkElement fe)
        {
            // Climbs up to five visual parents; the first ButtonBase found decides, returned if
            // usable, else the TextBlock itself.
            if (fe is TextBlock)
            {
                DependencyObject p = fe;
                for (int i = 0; i < 5 && p != null; i++)
                {
                    p = VisualTreeHelper.GetParent(p);
                    if (p is System.Windows.Controls.Primitives.ButtonBase b)
                        return Usable(b) ? (FrameworkElement)b : fe;
                }
            }
            return fe;
        }

        /// <summary>الأبناء في الشجرة المرئية عرضاً أولاً. النوافذ المنبثقة خارجها فلا تصل إليها الخطوات.</summary>
        private static IEnumerable<T> Descendants<T>(DependencyObject root) where T : DependencyObject
        {
            // Breadth-first walk that yields the root itself if it matches T, and yields a
            // TourOverlay without entering it, which is why callers skip it.
            var q = new Queue<DependencyObject>();
            q.Enqueue(root);
            while (q.Count > 0)
            {
                var d = q.Dequeue();
                if (d is T t) yield return t;
                if (d is TourOverlay) continue;   // طبقة الجولة نفسها: لا نغوص فيها
                int n = 0;
                // A failing node or child is treated as having no children, so one bad element
                // does not end the walk.
                try { n = VisualTreeHelper.GetChildrenCount(d); } catch { }
                for (int i = 0; i < n; i++)
                {
                    DependencyObject c = null;
                    try { c = VisualTreeHelper.GetChild(d, i); } catch { }
                    if (c != null) q.Enqueue(c);
                }
            }
        }
    }
}
