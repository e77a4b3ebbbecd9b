using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Controls
{
    /// <summary>طبقة انتظار فوق النافذة: أيقونة ورسالة ورسالة فرعية، مخفية إلى أن تُستدعى Show</summary>
    public class LoadingOverlay : UserControl
    {
        private readonly TextBlock _icon = new TextBlock { FontSize = 38, HorizontalAlignment = HorizontalAlignment.Center };
        private readonly TextBlock _message = new TextBlock { FontSize = 18, FontWeight = FontWeights.SemiBold, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 10, 0, 4) };
        private readonly TextBlock _sub = new TextBlock { FontSize = 13, HorizontalAlignment = HorizontalAlignment.Center, Foreground = new SolidColorBrush(Color.FromRgb(0x94, 0xA3, 0xB8)) };

        public LoadingOverlay()
        {
            Visibility = Visibility.Collapsed;
            var panel = new StackPanel();
            panel.Children.Add(_icon);
            panel.Children.Add(_message);
            panel.Children.Add(_sub);
            Content = new Grid
            {
                Background = new SolidColorBrush(Color.FromArgb(0xB0, 0x0F, 0x17, 0x2A)),
                Children =
                {
                    new Border
                    {
                        Background = new SolidColorBrush(Color.FromRgb(0x1E, 0x29, 0x3B)),
                        CornerRadius = new CornerRadius(14), Padding = new Thickness(36, 24, 36, 24),
                        HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                        Child = panel
                    }
                }
            };
        }

        public void Show(string message, string subMessage = "", string icon = "⏳")
        {
            _icon.Text = icon;
            _message.Text = message;
            _sub.Text = subMessage;
            Visibility = Visibility.Visible;
        }

        public void Hide() => Visibility = Visibility.Collapsed;
    }
}
