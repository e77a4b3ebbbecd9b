/*
 * Fills a trend-analysis help window with Arabic or English text chosen once in the constructor.
 * ApplyTheme lets callers switch its brushes to a dark palette. The constructor applies no theme
 * itself, so the window keeps its XAML brushes until a caller invokes ApplyTheme. Both buttons
 * simply close the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Work_Hub.Windows
{
    public partial class TrendHelpWindow : Window
    {
        /// <summary>
        /// A language value of 0 selects Arabic with right-to-left layout, and any other value
        /// gives English. Text is set only here, so it cannot be changed after construction.
        /// </summary>
        public TrendHelpWindow(int language = 0)
        {
            // Must come before the assignments below, which write to named elements that do not
            // exist until the XAML is loaded.
            InitializeComponent();
            if (language == 0) // Arabic
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "مساعدة - تحليل الاتجاهات";
                txtSubtitle.Text = "Trend Analysis";
                btnOK.Content = "✓ موافق";
                lblS1.Text = "نظرة عامة";
                // Sections in one string are separated by \n and blank lines (\n\n), giving each
                // TextBlock its own paragraphs.
                txtS1.Text = "تحليل متقدم للاتجاهات متعدد السنوات.\n\n5 مؤشرات:\n📨 هذه السنة | 📊 السنة السابقة | % التغيير\n🔥 أكثر شهر | ❄️ أقل شهر\n\nيحلل آخر 5 سنوات تلقائياً.";
                lblS2.Text = "التحليلات الثلاث";
                txtS2.Text = "📊 مقارنة سنوية شهرية:\n12 شهر × سنتين مع نسبة التغيير لكل شهر\n↑ أحمر = زيادة | ↓ أخضر = انخفاض\n\n🌡️ الأنماط الموسمية:\nمعدل 3 سنوات لكل ربع سنوي\n🌸 Q1 | ☀️ Q2 | 🍂 Q3 | ❄️ Q4\nيكشف أوقات الذروة والهدوء\n\n📈 النمو السنوي:\n5 سنوات مع طلبات + أيام + نسبة نمو\n🏷️ الأنواع الأكثر طلباً هذه السنة مع ميداليات";
                lblS3.Text = "نصائح";
                txtS3.Text = "💡 ↑ أحمر يعني زيادة (قد تحتاج متابعة)\n💡 ↓ أخضر يعني انخفاض (تحسن)\n💡 الأنماط الموسمية تساعد التخطيط المسبق\n💡 🔥 أكثر شهر = يحتاج تغطية إضافية\n💡 التصدير يشمل الجداول الثلاثة\n💡 مفيد لتقارير HR الاستراتيجية";
            }
            else // English
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Help - Trend Analysis";
                txtSubtitle.Text = "Trend Analysis Guide";
                btnOK.Content = "✓ OK";
                lblS1.Text = "Overview";
                txtS1.Text = "Advanced multi-year trend analysis.\n\n5 KPIs:\n📨 This Year | 📊 Last Year | % Change\n🔥 Peak Month | ❄️ Low Month\n\nAutomatically analyzes last 5 years.";
                lblS2.Text = "Three Analytics";
                txtS2.Text = "📊 Year-over-Year Monthly:\n12 months × 2 years with change % per month\n↑ Red = increase | ↓ Green = decrease\n\n🌡️ Seasonal Patterns:\n3-year average per quarter\n🌸 Q1 | ☀️ Q2 | 🍂 Q3 | ❄️ Q4\nReveals peak and quiet periods\n\n📈 Annual Growth:\n5 years with requests + days + growth rate\n🏷️ Most requested types this year with medals";
                lblS3.Text = "Tips";
                txtS3.Text = "💡 ↑ Red means increase (may need attention)\n💡 ↓ Green means decrease (improvement)\n💡 Seasonal patterns help advance planning\n💡 🔥 Peak month = needs extra coverage\n💡 Export includes all 3 tables\n💡 Useful for strategic HR reports";
            }
        }

        /// <summary>
        /// Only the dark case assigns brushes, so passing false changes nothing, and a window
        /// switched to dark keeps those five brushes from then on. Each call builds fresh brushes
        /// from hex strings, and ConvertFromString throws on text it cannot parse.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
                Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#334155"));
                Resources["FooterBackgroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0F172A"));
                Resources["TitleForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F1F5F9"));
                Resources["TextForegroundBrush"] = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#CBD5E1"));
            }
        }

        /// <summary>
        /// The title-bar close button and the OK button end the window the same way, and neither
        /// sets a result value.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { Close(); }
        private void BtnOK_Click(object s, RoutedEventArgs e) { Close(); }
    }
}
