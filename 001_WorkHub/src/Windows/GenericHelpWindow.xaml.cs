/*
 * Shows a help dialog with a header and a card for each given section. The header gradient, OK
 * button and section icon badges are coloured from one hex colour string; an unparsable string
 * leaves the XAML colours and drops the badges. The cards take their background and text colours
 * through resource references to keys that ApplyTheme fills for dark or light mode, so the
 * constructor can call ApplyTheme before adding the cards, and a later call recolours cards that
 * already exist. Language 0 gives right-to-left layout and Arabic defaults.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub;

namespace Work_Hub.Windows
{
    /// <summary>
    /// مساعد عام يمكن استخدامه في أي نافذة
    /// </summary>
    public partial class GenericHelpWindow : Window
    {
        /// <summary>
        /// One card's data; an empty Icon falls back to the same default glyph when the card is
        /// built.
        /// </summary>
        public class HelpSection
        {
            public string Title { get; set; } = "";
            public string Content { get; set; } = "";
            public string Icon { get; set; } = "📝";
        }

        public GenericHelpWindow(
            int language,
            string title,
            string subtitle = "",
            string icon = "📘",
            string headerColor = "#3B82F6",
            IEnumerable<HelpSection>? sections = null)
        {
            InitializeComponent();
            
            // Language 0 mirrors the whole window right-to-left; any other value gives
            // left-to-right English text.
            FlowDirection = language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            
            txtTitle.Text = title;
            txtSubtitle.Text = string.IsNullOrEmpty(subtitle) 
                ? (language == 0 ? "دليل الاستخدام" : "User Guide") 
                : subtitle;
            txtIcon.Text = string.IsNullOrEmpty(icon) ? "📘" : icon;
            btnOK.Content = language == 0 ? "✓ موافق" : "✓ OK";

            // A colour string that cannot be parsed throws and is swallowed, so the header and OK
            // button keep their XAML colours.
            try
            {
                var color = (Color)ColorConverter.ConvertFromString(headerColor);
                gradientStart.Color = color;
                gradientEnd.Color = DarkenColor(color, 0.2);
                btnOK.Background = new SolidColorBrush(color);
            }
            catch { }

            // Filling the resource keys here, before any card exists, works because cards bind to
            // them by reference rather than copying values.
            ApplyTheme(App.IsDarkMode);

            // إضافة الأقسام
            if (sections != null)
            {
                foreach (var section in sections)
                {
                    AddSection(section, headerColor);
                }
            }
        }

        /// <summary>
        /// Builds a card with a header row (tinted icon badge plus bold title) above wrapped body
        /// text and appends it to pnlSections in call order.
        /// </summary>
        private void AddSection(HelpSection section, string accentColor)
        {
            var card = new Border
            {
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(20),
                Margin = new Thickness(0, 0, 0, 15),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    ShadowDepth = 1,
                    BlurRadius = 5,
                    Opacity = 0.1
                }
            };
            // A resource reference, not a fixed brush, so a later ApplyTheme call updates this
            // card.
            card.SetResourceReference(Border.BackgroundProperty, "CardBackgroundBrush");

            var content = new StackPanel();

            // الترويسة
            var header = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 12)
            };

            // The badge uses the accent colour at alpha 40 of 255 as a light tint; if the colour
            // does not parse, the badge is left out and only the title remains.
            try
            {
                var color = (Color)ColorConverter.ConvertFromString(accentColor);
                var iconBorder = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(40, color.R, color.G, color.B)),
                    CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(8),
                    Margin = new Thickness(0, 0, 10, 0),
                    Child = new TextBlock
                    {
                        Text = string.IsNullOrEmpty(section.Icon) ? "📝" : section.Icon,
                        FontSize = 16
                    }
                };
                header.Children.Add(iconBorder);
            }
            catch { }

            var titleText = new TextBlock
            {
                Text = section.Title,
                FontSize = 15,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
            titleText.SetResourceReference(TextBlock.ForegroundProperty, "TitleForegroundBrush");
            header.Children.Add(titleText);
            content.Children.Add(header);

            // المحتوى
            var contentText = new TextBlock
            {
                Text = section.Content,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 13,
                LineHeight = 22
            };
            contentText.SetResourceReference(TextBlock.ForegroundProperty, "TextForegroundBrush");
            content.Children.Add(contentText);

            card.Child = content;
            pnlSections.Children.Add(card);
        }

        /// <summary>
        /// Replaces the five brush resources that cards and window parts look up, so calling it
        /// again switches themes in place.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1"));
            }
            else
            {
                Resources["WindowBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F8FAFC"));
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["FooterBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TitleForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E293B"));
                Resources["TextForegroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#475569"));
            }
        }

        /// <summary>
        /// Scales each channel down by the factor and truncates, so with 0.2 a red of 200 becomes
        /// 160; alpha is reset to opaque.
        /// </summary>
        private static Color DarkenColor(Color color, double factor)
        {
            return Color.FromRgb(
                (byte)(color.R * (1 - factor)),
                (byte)(color.G * (1 - factor)),
                (byte)(color.B * (1 - factor)));
        }

        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove is called only while the button is still down, because WPF throws if it is
            // called otherwise.
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
                DragMove();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => Close();
    }
}
