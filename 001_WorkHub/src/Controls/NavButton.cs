using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Work_Hub.Controls
{
    /// <summary>زر رجوع في رأس الصفحة: يعيد النافذة الرئيسية إلى لوحة التحكم (كزر 🏠)؛
    /// TargetPage اسم الصفحة التي يرجع إليها (للتلميح فقط).</summary>
    public class NavButton : Button
    {
        public static readonly DependencyProperty TargetPageProperty =
            DependencyProperty.Register(nameof(TargetPage), typeof(string), typeof(NavButton), new PropertyMetadata(""));

        public string TargetPage
        {
            get => (string)GetValue(TargetPageProperty);
            set => SetValue(TargetPageProperty, value);
        }

        public NavButton()
        {
            Content = App.Language == 0 ? "→" : "←";
            Width = 36; Height = 36; FontSize = 16;
            Cursor = System.Windows.Input.Cursors.Hand;
            ToolTip = App.Language == 0 ? "رجوع إلى لوحة التحكم" : "Back to the dashboard";
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (Window.GetWindow(this) is desktop d)
                d.btnHome.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }
    }
}
