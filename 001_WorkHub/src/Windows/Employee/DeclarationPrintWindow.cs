/*
 * Builds a printable declaration page in code. The constructor turns the title and body into a
 * FlowDocument through BuildDocument, shows it in a scroll viewer above a toolbar, and keeps it in
 * _doc so that Print paginates the same instance the user previewed. A language of 0 selects
 * right-to-left layout and Arabic labels, and any other value gives left-to-right English. The
 * header takes the company names, the second header line and the logo bytes from static App
 * members, and the footer stamps the date on which the window was built.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Work_Hub;

namespace Work_Hub.Windows.Employee
{
    /// <summary>
    /// نافذة طباعة الإقرارات/الخطابات الجاهزة — تعرض وثيقة بترويسة الشركة
    /// (الشعار والعنوان) ثم نص الإقرار، مع توقيع الموظف وتاريخه، ثم تطبع.
    /// </summary>
    public class DeclarationPrintWindow : Window
    {
        /// <summary>
        /// Built once in the constructor and reused by Print, so the printed pages come from the
        /// previewed document object.
        /// </summary>
        private readonly FlowDocument _doc;
        /// <summary>
        /// A null title becomes empty. It serves as the window caption, the centred heading and the
        /// print job description.
        /// </summary>
        private readonly string _title;

        public DeclarationPrintWindow(string title, string body, int language)
        {
            _title = title ?? "";
            Title = _title;
            Width = 820;
            Height = 900;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Only 0 gives right-to-left; any other value, such as 1 or 2, is laid out as English.
            FlowDirection = language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // A null body becomes empty, which still yields one empty Run in the body paragraph.
            _doc = BuildDocument(_title, body ?? "", language);

            var viewer = new FlowDocumentScrollViewer
            {
                Document = _doc
            };

            var btnPrint = new Button
            {
                Content = language == 0 ? "🖨 طباعة" : "🖨 Print",
                Width = 130,
                Height = 36,
                Margin = new Thickness(6, 0, 6, 0),
                Background = new SolidColorBrush(Color.FromRgb(22, 163, 74)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                Cursor = System.Windows.Input.Cursors.Hand,
                BorderThickness = new Thickness(0)
            };
            btnPrint.Click += (s, e) => Print();

            var btnClose = new Button
            {
                Content = language == 0 ? "إغلاق" : "Close",
                Width = 100,
                Height = 36,
                Margin = new Thickness(6, 0, 6, 0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            btnClose.Click += (s, e) => Close();

            var toolbar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(8),
                Background = new SolidColorBrush(Color.FromRgb(241, 245, 249))
            };
            toolbar.Children.Add(btnPrint);
            toolbar.Children.Add(btnClose);

            var root = new DockPanel();
            // The toolbar must be added before the viewer: the DockPanel's last child fills the
            // space left over, so the viewer takes everything above the bottom bar.
            DockPanel.SetDock(toolbar, Dock.Bottom);
            root.Children.Add(toolbar);
            root.Children.Add(viewer);

            Content = root;
        }

        private FlowDocument BuildDocument(string title, string body, int lang)
        {
            var doc = new FlowDocument
            {
                PagePadding = new Thickness(60),
                ColumnWidth = double.PositiveInfinity,
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 15,
                FlowDirection = lang == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight
            };

            // ---------- ترويسة الشركة ----------
            string company = lang == 0
                ? (App.CompanyNameAr ?? "")
                : (App.CompanyNameEn ?? "");
            // A blank or whitespace-only name for the chosen language falls back to App.comp1. If
            // that is also null, the company line is skipped.
            if (string.IsNullOrWhiteSpace(company)) company = App.comp1 ?? "";

            var header = new Paragraph { TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 0, 4) };
            // Null when there are no logo bytes or they fail to decode; the header then starts
            // with the company name.
            var logo = TryLoadLogo();
            if (logo != null)
            {
                var img = new Image { Source = logo, Height = 70, Stretch = Stretch.Uniform };
                header.Inlines.Add(new InlineUIContainer(img));
                header.Inlines.Add(new LineBreak());
            }
            if (!string.IsNullOrWhiteSpace(company))
                header.Inlines.Add(new Run(company) { FontSize = 20, FontWeight = FontWeights.Bold });
            if (!string.IsNullOrWhiteSpace(App.comp2))
            {
                header.Inlines.Add(new LineBreak());
                header.Inlines.Add(new Run(App.comp2) { FontSize = 12, Foreground = Brushes.Gray });
            }
            // The header is added only if it received a logo, a name or comp2. The divider below
            // is added regardless.
            if (header.Inlines.Count > 0) doc.Blocks.Add(header);

            // A border with only a 1-unit top edge draws as a horizontal rule under the header.
            doc.Blocks.Add(new BlockUIContainer(new Border
            {
                BorderBrush = Brushes.LightGray,
                BorderThickness = new Thickness(0, 1, 0, 0),
                Margin = new Thickness(0, 4, 0, 12)
            }));

            // ---------- العنوان ----------
            doc.Blocks.Add(new Paragraph(new Run(title))
            {
                TextAlignment = TextAlignment.Center,
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 18)
            });

            // ---------- النص ----------
            var bodyParagraph = new Paragraph
            {
                FontSize = 15,
                LineHeight = 30,
                TextAlignment = lang == 0 ? TextAlignment.Right : TextAlignment.Left
            };
            // CRLF is normalised before a lone CR. "a\r\nb\rc" therefore splits into three lines
            // a, b, c; replacing "\r" first would turn each CRLF into two breaks.
            var lines = body.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                bodyParagraph.Inlines.Add(new Run(lines[i]));
                // Breaks go between lines only, so a body ending in a newline leaves a final empty
                // Run rather than an extra break.
                if (i < lines.Length - 1)
                    bodyParagraph.Inlines.Add(new LineBreak());
            }
            doc.Blocks.Add(bodyParagraph);

            // ---------- التوقيع والتاريخ ----------
            string sigLabel = lang == 0 ? "توقيع الموظف" : "Employee Signature";
            string authLabel = lang == 0 ? "المسؤول المختص" : "Authorized Signature";
            string dateLabel = lang == 0 ? "التاريخ" : "Date";

            var footer = new Paragraph { Margin = new Thickness(0, 60, 0, 0), FontSize = 14 };
            // Plain spaces place the two signature blanks on one line; nothing aligns them to
            // columns.
            footer.Inlines.Add(new Run(
                $"{sigLabel}: ____________________            {authLabel}: ____________________"));
            footer.Inlines.Add(new LineBreak());
            footer.Inlines.Add(new LineBreak());
            // Today's date is formatted as four-digit year, month and day. It is fixed when the
            // document is built, not when it is printed.
            footer.Inlines.Add(new Run($"{dateLabel}: {DateTime.Today:yyyy-MM-dd}"));
            doc.Blocks.Add(footer);

            return doc;
        }

        private BitmapImage? TryLoadLogo()
        {
            try
            {
                byte[]? data = App.logofile;
                if (data == null || data.Length == 0) return null;
                using var ms = new MemoryStream(data);
                var bmp = new BitmapImage();
                bmp.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the bitmap no longer needs the
                // MemoryStream that the using disposes on return.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = ms;
                bmp.EndInit();
                // Freezing makes the bitmap read-only and usable from any thread.
                bmp.Freeze();
                return bmp;
            }
            catch { return null; }
        }

        private void Print()
        {
            try
            {
                var dlg = new PrintDialog();
                // ShowDialog returns bool?; only an explicit true prints, and cancelling leaves
                // the document untouched.
                if (dlg.ShowDialog() == true)
                {
                    // Sizing pages to the printer's printable area lets the paginator break pages
                    // at the real paper size. The infinite column width keeps one column instead
                    // of splitting the width into several.
                    _doc.PageHeight = dlg.PrintableAreaHeight;
                    _doc.PageWidth = dlg.PrintableAreaWidth;
                    _doc.PagePadding = new Thickness(50);
                    _doc.ColumnWidth = double.PositiveInfinity;
                    // FlowDocument exposes DocumentPaginator through the interface, hence the
                    // cast.
                    IDocumentPaginatorSource source = _doc;
                    dlg.PrintDocument(source.DocumentPaginator, _title);
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown as its raw message and the window stays open.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
