/*
 * Runs a feedback dialog where the user marks up a screenshot, writes a note and sends both to the
 * server. The screenshot sits in canvasHost under two layers: an InkCanvas (ink) for freehand
 * strokes and a Canvas (shapes) for arrows, rectangles, redaction boxes and text notes. Every
 * added stroke or element is appended to one shared _history list, so Undo removes items in
 * reverse order of creation across both layers. On Send, the whole canvasHost is rendered to a PNG
 * and uploaded, and then the note is posted with the upload path. If posting fails, the PNG is
 * written to a local folder instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace Work_Hub.Feedback
{
    /// <summary>
    /// ملاحظة وصورة مُعلَّقة عليها — فريق التطوير يفهم المشكلة فوراً.
    /// أدوات: قلم، سهم، مستطيل، حجب (مربع مملوء يغطي شيء خاص)، نص.
    /// الصورة وكل التعليقات تتحول PNG من Canvas واحد وترفع على مجلد Feedback.
    /// </summary>
    public partial class FeedbackWindow : Window
    {
        /// <summary>
        /// Hide draws an opaque filled rectangle over the image, while Rect draws only an outline.
        /// </summary>
        private enum Tool { Pen, Arrow, Rect, Text, Hide }

        private Tool _tool = Tool.Pen;
        private Color _color = Colors.Red;
        private readonly string _screenName;
        /// <summary>
        /// Holds Stroke objects from the ink layer and UIElements from the shapes layer, in
        /// creation order; BtnUndo_Click tells them apart by type.
        /// </summary>
        private readonly List<object> _history = new();

        /// <summary>
        /// Drag state: _start is the press point and _live is the shape being resized until
        /// mouse-up; _dragging is only set for arrow and rectangle tools.
        /// </summary>
        private Point _start;
        private UIElement? _live;
        private bool _dragging;
        private bool _sending;

        public FeedbackWindow(BitmapSource shot, string screenName = "")
        {
            InitializeComponent();
            _screenName = screenName;
            imgShot.Source = shot;
            // The host takes the bitmap's pixel size, so ExportPng at 96 DPI produces an image
            // with the same pixel dimensions as the screenshot.
            canvasHost.Width = shot.PixelWidth;
            canvasHost.Height = shot.PixelHeight;
            ApplyTheme(App.IsDarkMode);
            BuildColors();
            ApplyPen();
            ApplyLanguage();
            // Pen strokes come from the InkCanvas rather than the mouse handlers, so they enter
            // the undo history here.
            ink.StrokeCollected += (_, e) => _history.Add(e.Stroke);
            txtNote.Focus();
        }

        public void ApplyTheme(bool dark)
        {
            // Each key is replaced with a new brush. XAML that uses these keys through
            // DynamicResource picks up the theme change without rebuilding the window.
            Resources["FbBg"] = BrushFromHex(dark ? "#0F172A" : "#F1F5F9");
            Resources["FbCard"] = BrushFromHex(dark ? "#1E293B" : "#FFFFFF");
            Resources["FbBorder"] = BrushFromHex(dark ? "#475569" : "#CBD5E1");
            Resources["FbText"] = BrushFromHex(dark ? "#E2E8F0" : "#1E293B");
            Resources["FbMuted"] = BrushFromHex(dark ? "#94A3B8" : "#64748B");
            Resources["FbField"] = BrushFromHex(dark ? "#334155" : "#F8FAFC");
            // Background is assigned directly because it is set from code rather than through a
            // resource reference.
            Background = (SolidColorBrush)Resources["FbBg"];
        }

        private void ApplyLanguage()
        {
            // Language 0 selects Arabic and right-to-left layout; any other value selects English.
            var ar = App.Language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            Title = ar ? "إرسال ملاحظة" : "Send feedback";
            lblTools.Text = ar ? "الأدوات:" : "Tools:";
            lblColor.Text = ar ? "اللون:" : "Color:";
            lblKind.Text = ar ? "النوع" : "Type";
            lblNote.Text = ar ? "اشرح المشكلة أو الاقتراح" : "Describe the issue or suggestion";
            btnUndo.Content = ar ? "↶ تراجع" : "↶ Undo";
            btnClear.Content = ar ? "🗑 مسح الكل" : "🗑 Clear";
            btnRecapture.Content = ar ? "📷 إعادة الالتقاط" : "📷 Recapture";
            btnCancel.Content = ar ? "إلغاء" : "Cancel";
            btnSend.Content = ar ? "📤 إرسال" : "📤 Send";
            tPen.ToolTip = ar ? "قلم حر" : "Freehand pen";
            tArrow.ToolTip = ar ? "سهم" : "Arrow";
            tRect.ToolTip = ar ? "مستطيل" : "Rectangle";
            tText.ToolTip = ar ? "تعليق على الصورة" : "Comment on image";
            tHide.ToolTip = ar ? "حجب بيانات حساسة" : "Redact sensitive data";
            // The order of these three items matters: BtnSend_Click maps SelectedIndex 1 to
            // "suggestion", 2 to "question" and anything else to "bug".
            cboKind.Items.Clear();
            cboKind.Items.Add(ar ? "🐞 مشكلة / خطأ" : "🐞 Bug / problem");
            cboKind.Items.Add(ar ? "💡 اقتراح تحسين" : "💡 Suggestion");
            cboKind.Items.Add(ar ? "❓ استفسار" : "❓ Question");
            cboKind.SelectedIndex = 0;
        }

        private void BuildColors()
        {
            // Each swatch stores its Color in Tag. The click handler reads it back and compares it
            // to mark the selected swatch.
            foreach (var c in new[] { Colors.Red, Colors.Orange, Color.FromRgb(251, 191, 36), Colors.LimeGreen,
                Colors.DodgerBlue, Colors.Black, Colors.White })
            {
                var b = new Button
                {
                    Width = 24, Height = 24, Margin = new Thickness(2, 0, 2, 0),
                    Background = new SolidColorBrush(c),
                    Cursor = Cursors.Hand,
                    Tag = c,
                    BorderBrush = new SolidColorBrush(Color.FromRgb(216, 211, 196)),
                    BorderThickness = new Thickness(c == Colors.White ? 2 : 1)
                };
                b.Click += (s, _) =>
                {
                    _color = (Color)((Button)s).Tag;
                    ApplyPen();
                    // Only the swatch whose Tag equals the new _color gets a 3-unit border; the
                    // others go back to 1, which also resets White from 2 to 1.
                    foreach (var child in pnlColors.Children)
                        if (child is Button cb) cb.BorderThickness = new Thickness((Color)cb.Tag == _color ? 3 : 1);
                };
                pnlColors.Children.Add(b);
            }
            ((Button)pnlColors.Children[0]).BorderThickness = new Thickness(3);
        }

        private void ApplyPen()
        {
            // Replaced on every color change so that the next pen stroke uses the chosen color at
            // a fixed width of 3.
            ink.DefaultDrawingAttributes = new DrawingAttributes
            {
                Color = _color,
                Width = 3,
                Height = 3,
                FitToCurve = true
            };
        }

        private void Tool_Click(object sender, RoutedEventArgs e)
        {
            var btn = (System.Windows.Controls.Primitives.ToggleButton)sender;
            foreach (var b in new[] { tPen, tArrow, tRect, tText, tHide })
                b.IsChecked = b == btn;
            // Clicking an already-checked ToggleButton unchecks it, so the button is checked again
            // here to keep one tool always selected.
            btn.IsChecked = true;
            _tool = btn == tPen ? Tool.Pen : btn == tArrow ? Tool.Arrow : btn == tRect ? Tool.Rect :
                    btn == tText ? Tool.Text : Tool.Hide;

            bool penMode = _tool == Tool.Pen;
            // In pen mode only the ink layer receives the mouse. For every other tool, ink stops
            // hit-testing so that clicks reach the shapes layer and its mouse handlers.
            ink.EditingMode = penMode ? InkCanvasEditingMode.Ink : InkCanvasEditingMode.None;
            ink.IsHitTestVisible = penMode;
            shapes.IsHitTestVisible = !penMode;
            shapes.Cursor = _tool == Tool.Text ? Cursors.IBeam : Cursors.Cross;
        }

        // ===== رسم الأشكال =====

        private void Shapes_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _start = e.GetPosition(shapes);

            // The text tool adds a note on click and does not start a drag, so the move and up
            // handlers ignore it.
            if (_tool == Tool.Text)
            {
                // نقر فوق مربع نص موجود ⇒ دعه يأخذ المؤشر ليكتب، لا تنشئ غيره.
                if (e.OriginalSource is TextBox) return;
                // Marking the event handled stops other handlers from also processing the click
                // that created the note.
                e.Handled = true;
                AddTextNote(_start);
                return;
            }

            _dragging = true;
            // Capturing the mouse keeps move and up events coming to shapes even when the pointer
            // leaves it, so the drag always ends in Shapes_MouseUp.
            shapes.CaptureMouse();

            if (_tool == Tool.Arrow)
            {
                _live = new Path { Stroke = new SolidColorBrush(_color), Fill = new SolidColorBrush(_color), StrokeThickness = 3, StrokeEndLineCap = PenLineCap.Round };
            }
            else
            {
                // One Rectangle serves both tools. Rect has a colored stroke and a transparent
                // fill, and Hide has a colored fill and a transparent stroke.
                var r = new Rectangle
                {
                    Stroke = _tool == Tool.Rect ? new SolidColorBrush(_color) : Brushes.Transparent,
                    StrokeThickness = 3,
                    Fill = _tool == Tool.Hide ? new SolidColorBrush(_color) : Brushes.Transparent
                };
                Canvas.SetLeft(r, _start.X);
                Canvas.SetTop(r, _start.Y);
                _live = r;
            }
            shapes.Children.Add(_live);
        }

        private void Shapes_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_dragging || _live == null) return;
            var cur = e.GetPosition(shapes);

            if (_live is Path p)
                p.Data = ArrowGeometry(_start, cur);
            else if (_live is Rectangle r)
            {
                // Dragging in any direction gives a positive size. For example, a press at
                // (100,50) and a move to (60,80) give left 60, top 50, width 40 and height 30.
                Canvas.SetLeft(r, Math.Min(_start.X, cur.X));
                Canvas.SetTop(r, Math.Min(_start.Y, cur.Y));
                r.Width = Math.Abs(cur.X - _start.X);
                r.Height = Math.Abs(cur.Y - _start.Y);
            }
        }

        private void Shapes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!_dragging) return;
            _dragging = false;
            shapes.ReleaseMouseCapture();
            // حركة قصيرة جداً = نقرة طائشة ⇒ احذف الشكل.
            bool tiny = _live is Rectangle r && (r.Width < 4 || r.Height < 4);
            if (_live != null && !tiny)
                _history.Add(_live);
            else if (_live != null)
                shapes.Children.Remove(_live);
            _live = null;
        }

        /// <summary>خط + رأس سهم من نقطة لأخرى.</summary>
        private static Geometry ArrowGeometry(Point from, Point to)
        {
            // The line and the arrowhead are combined into one geometry so the Path's stroke and
            // fill cover both.
            var g = new GeometryGroup();
            g.Children.Add(new LineGeometry(from, to));

            double dx = to.X - from.X, dy = to.Y - from.Y;
            double len = Math.Sqrt(dx * dx + dy * dy);
            // Below 1 unit the direction cannot be normalized without dividing by nearly zero, so
            // only the line is returned.
            if (len < 1) return g;
            double ux = dx / len, uy = dy / len;
            double size = 16;
            // The head base is 16 units back from the tip, with wings 7 units on each side of the
            // line. For example, from (0,0) to (100,0) gives base (84,0) and wings (84,7) and
            // (84,-7).
            var p1 = new Point(to.X - ux * size, to.Y - uy * size);
            var left = new Point(p1.X - uy * 7, p1.Y + ux * 7);
            var right = new Point(p1.X + uy * 7, p1.Y - ux * 7);

            // A closed, filled triangle running from the tip to the left wing to the right wing.
            var fig = new PathFigure { StartPoint = to, IsClosed = true, IsFilled = true };
            fig.Segments.Add(new LineSegment(left, true));
            fig.Segments.Add(new LineSegment(right, true));
            var head = new PathGeometry();
            head.Figures.Add(fig);
            g.Children.Add(head);
            return g;
        }

        /// <summary>تعليق نصي على الصورة (يُكتب ويبقى بمكانه). شفاف ليلاحظ الضغط ضمنه.</summary>
        private void AddTextNote(Point at)
        {
            // Text and border use the current color, and the background is white with alpha 210 so
            // the note stays readable over any screenshot.
            var box = new TextBox
            {
                MinWidth = 140,
                FontSize = 16,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(_color),
                Background = new SolidColorBrush(Color.FromArgb(210, 255, 255, 255)),
                BorderBrush = new SolidColorBrush(_color),
                BorderThickness = new Thickness(1.5),
                Padding = new Thickness(6, 3, 6, 3),
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = true,
                FlowDirection = App.Language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight
            };
            Canvas.SetLeft(box, at.X);
            Canvas.SetTop(box, at.Y);

            // تعليق فاضي يُحذف تلقائياً عند فقدان التركيز
            box.LostFocus += (s, e) =>
            {
                // A note left blank is removed from both the canvas and the history, so Undo never
                // targets an empty box.
                if (string.IsNullOrWhiteSpace(box.Text))
                {
                    shapes.Children.Remove(box);
                    _history.Remove(box);
                }
            };

            // نقرة مزدوجة على تعليق موجود ⇒ يعيد فتحه للتعديل
            box.MouseDoubleClick += (s, e) =>
            {
                // Marking the double-click handled keeps it from also being treated as a new
                // click.
                box.Focus();
                box.SelectAll();
                e.Handled = true;
            };

            shapes.Children.Add(box);
            _history.Add(box);
            // تركيز بعد الإضافة ⇒ تقدر بالحال تكتب
            Dispatcher.BeginInvoke(new Action(() =>
            {
                box.Focus();
                Keyboard.Focus(box);
                box.CaretIndex = 0;
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void BtnUndo_Click(object sender, RoutedEventArgs e)
        {
            // Undo on an empty history does nothing.
            if (_history.Count == 0) return;
            var last = _history[^1];
            _history.RemoveAt(_history.Count - 1);
            // Strokes live in ink.Strokes and every other item is a child of shapes, so the item's
            // type decides which collection to remove it from.
            switch (last)
            {
                case Stroke st:
                    ink.Strokes.Remove(st);
                    break;
                case UIElement ui:
                    shapes.Children.Remove(ui);
                    break;
            }
        }

        /// <summary>
        /// Clears both layers and the history together so that no history entry points at a removed
        /// item.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            ink.Strokes.Clear();
            shapes.Children.Clear();
            _history.Clear();
        }

        private void BtnRecapture_Click(object sender, RoutedEventArgs e)
        {
            // The window is made fully transparent so the new capture does not include it.
            Opacity = 0;
            Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    // The short delay gives the window time to repaint as transparent before the
                    // screen is captured.
                    await System.Threading.Tasks.Task.Delay(300);
                    var owner = Owner;
                    // Tries the owner window first and then falls back to the main window; if both
                    // return null, the old image and markup are kept.
                    var shot = Work_Hub.Services.ScreenCapture.Capture(owner)
                               ?? Work_Hub.Services.ScreenCapture.CaptureMainWindow();
                    if (shot != null)
                    {
                        imgShot.Source = shot;
                        canvasHost.Width = shot.PixelWidth;
                        canvasHost.Height = shot.PixelHeight;
                        // The old markup is cleared because its positions refer to the previous
                        // image.
                        BtnClear_Click(this, new RoutedEventArgs());
                    }
                }
                finally
                {
                    // Runs even if the capture throws, so the window never stays invisible.
                    Opacity = 1;
                    Activate();
                }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        // ===== الإرسال =====

        private async void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            // Blocks a second send while the first is still awaiting; the finally block resets it.
            if (_sending) return;
            var ar = App.Language == 0;
            // A note is required, but the drawing is not.
            if (string.IsNullOrWhiteSpace(txtNote.Text))
            {
                MessageBox.Show(ar ? "اكتب وصف قصير للمشكلة أو الاقتراح." : "Please write a short description.",
                    ar ? "ناقص" : "Missing", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNote.Focus();
                return;
            }

            _sending = true;
            btnSend.IsEnabled = false;
            txtStatus.Text = ar ? "جاري الإرسال..." : "Sending...";

            try
            {
                // إفلات من أي عنصر مأخوذ عليه المؤشر
                Keyboard.ClearFocus();
                // Focus moves off any text note before export, so an empty note's LostFocus
                // handler removes it and no caret is drawn into the PNG.
                FocusManager.SetFocusedElement(this, this);

                var png = ExportPng();
                // The name combines the company id and the local time to the second, and the same
                // name is used for the upload and for the local fallback copy.
                var fileName = $"fb_{App.CompanyId}_{DateTime.Now:yyyyMMdd_HHmmss}.png";

                // 1) الصورة المعلَّقة
                var imagePath = "";
                try
                {
                    // Runs inside its own try: if the upload throws, the status shows the error
                    // and the note is still sent with an empty imagePath.
                    var up = await new Work_Hub.Services.FileStorageService().UploadBytesAsync(png, fileName, "feedback", App.CompanyId);
                    imagePath = up?.Path ?? "";
                }
                catch (Exception imgEx)
                {
                    // الملاحظة أهم من الصورة ⇒ نكمل بدون صورة
                    txtStatus.Text = (ar ? "تعذّر رفع الصورة: " : "Image upload failed: ") + imgEx.Message;
                }

                // 2) الملاحظة في السيرفر
                var kind = cboKind.SelectedIndex switch { 1 => "suggestion", 2 => "question", _ => "bug" };
                // The version stays empty if it cannot be read, and a failure here does not stop
                // the send.
                string ver = "";
                try { ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? ""; }
                catch { }

                // الرقم يتولد هنا ⇒ يطلع للمكتشف فوراً (الصف يدخل بوضع «جديد»)
                var ticket = Work_Hub.Services.FeedbackService.NewTicket();
                var (feedbackOk, feedbackErr) =
                    await Work_Hub.Services.FeedbackService.SendFeedbackAsync(kind, txtNote.Text.Trim(), imagePath, _screenName, ver, ticket);

                // The success message, activity log entry and archive entry are only written when
                // the server accepts the note. The log and archive calls swallow their own
                // exceptions so that they cannot block closing.
                if (feedbackOk)
                {
                    MessageBox.Show(
                        (ar ? "تم إرسال البلاغ إلى فريق التطوير.\nرقم التذكرة: " : "Your report was sent to the development team.\nTicket number: ") + ticket,
                        ar ? "تم الإرسال" : "Sent", MessageBoxButton.OK, MessageBoxImage.Information);
                    // يظهر ضمن ملاحظاتي داخل البرنامج
                    try { Work_Hub.Services.ActivityLog.Add("FEEDBACK", "feedback", kind, txtNote.Text.Trim()); } catch { }
                    // تذكرة مرقمة عندي محلياً (عند المصمّم)
                    try { FeedbackArchive.AddSent(ticket, App.UserName ?? "", kind, _screenName, txtNote.Text.Trim(), ver, imagePath); } catch { }
                    // Set before CloseSafely so that it becomes the DialogResult value.
                    Sent = true;
                    CloseSafely();
                }
                else
                {
                    // ما ينحفظ شي بالسيرفر ⇒ ما نقول «تم»
                    var local = SaveLocalCopy(png, fileName);
                    MessageBox.Show(
                        (ar ? "تعذّر الإرسال للسيرفر:\n" : "Could not send to the server:\n") + feedbackErr +
                        (string.IsNullOrEmpty(local) ? "" : (ar ? "\n\nاتحفظت نسخة من الصورة هنا:\n" : "\n\nA copy was saved at:\n") + local),
                        ar ? "فشل الإرسال" : "Send failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtStatus.Text = "";
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the image upload, such as ExportPng or the send call
                // throwing.
                MessageBox.Show(ex.Message, ar ? "خطأ" : "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                txtStatus.Text = "";
            }
            finally
            {
                // Re-enables Send after every outcome, including the early failure paths.
                _sending = false;
                btnSend.IsEnabled = true;
            }
        }

        /// <summary>تحويل الـ Canvas كله (صورة + تعليقات) إلى PNG.</summary>
        private byte[] ExportPng()
        {
            // Forces a layout pass so the Actual sizes reflect the current image before rendering.
            canvasHost.UpdateLayout();
            int w = (int)Math.Ceiling(canvasHost.ActualWidth), h = (int)Math.Ceiling(canvasHost.ActualHeight);
            // If the host has not been measured yet, the explicit Width and Height set from the
            // image's pixel size are used instead.
            if (w < 1 || h < 1) { w = (int)canvasHost.Width; h = (int)canvasHost.Height; }

            // At 96 DPI one layout unit is one pixel, so the output matches the host size in
            // units.
            var rtb = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
            // Rendering canvasHost captures the image together with both markup layers in one
            // bitmap.
            rtb.Render(canvasHost);

            var enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(rtb));
            using var ms = new MemoryStream();
            enc.Save(ms);
            return ms.ToArray();
        }

        /// <summary>نسخة محلية كاحتياط إذا فشل الرفع للسيرفر.</summary>
        private static string SaveLocalCopy(byte[] png, string fileName)
        {
            try
            {
                // Writes to WorkHub\Feedback under the user's Documents folder and creates the
                // folder if it is missing.
                var dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "WorkHub", "Feedback");
                Directory.CreateDirectory(dir);
                var full = System.IO.Path.Combine(dir, fileName);
                File.WriteAllBytes(full, png);
                return full;
            }
            catch { return ""; }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => CloseSafely();

        /// <summary>تم إرسال ملاحظة فعلاً (لتحديث قائمة ملاحظاته).</summary>
        public bool Sent { get; private set; }

        /// <summary>يغلق بشكل آمن — مع أن الشاشة ممكن تكون مفتوحة بدون المالك (قائمة Settings).</summary>
        private void CloseSafely()
        {
            // Setting DialogResult throws when the window was opened with Show rather than
            // ShowDialog; the catch lets that case fall through to Close.
            try { DialogResult = Sent; }
            catch { /* النافذة بدون ملكية ⇒ مو Dialog ⇒ Show() بس */ }
            Close();
        }

        /// <summary>
        /// Parses a hex string such as "#0F172A" into a brush; a string that cannot be parsed
        /// throws.
        /// </summary>
        internal static SolidColorBrush BrushFromHex(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
    }
}
