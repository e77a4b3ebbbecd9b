using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Work_Hub.Controls
{
    /// <summary>لون الحالة/الأيام: نص لون (#RRGGBB) أو فرشاة كما هي، أو عدد أيام (سالب أحمر، حتى 7 برتقالي، غير ذلك أخضر)</summary>
    public class ColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case Brush b: return b;
                case string s when s.Trim().Length > 0:
                    try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(s.Trim())); }
                    catch { return Br("#64748B"); }
                case int or long or decimal or double:
                    double d = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    return Br(d < 0 ? "#EF4444" : d <= 7 ? "#F59E0B" : "#22C55E");
                default: return Br("#64748B");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;

        private static SolidColorBrush Br(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
    }
}
