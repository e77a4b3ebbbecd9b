using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Work_Hub.Tools;

namespace Work_Hub.Windows
{
    /// <summary>
    /// หน้าต่างช่วยเหลือสำหรับหน้าต่าง Define ง่ายๆ
    /// </summary>
    public partial class SimpleDefinitionHelpWindow : Window
    {
        private int _language;
        private string _pageTitle;
        private string _icon;
        private string _headerColor;

        /// <summary>
        /// สร้าง instance จาก SimplePageConfig (แนะนำ)
        /// </summary>
        public SimpleDefinitionHelpWindow(SimplePageConfig config, int language = 0)
            : this(language, config.GetTitle(language), config.Icon, config.HeaderColor)
        {
        }

        /// <summary>
        /// สร้าง instance พร้อมระบุ theme
        /// </summary>
        public SimpleDefinitionHelpWindow(int language = 0, string pageTitle = "", string icon = "📋", string headerColor = "#3B82F6")
        {
            InitializeComponent();

            _language = language;
            _pageTitle = pageTitle;
            _icon = icon;
            _headerColor = headerColor;

            SetupHeader();
            ApplyLanguage();
        }

        /// <summary>
        /// ตั้งค่า Header ตาม theme
        /// </summary>
        private void SetupHeader()
        {
            // ใส่ Icon
            txtHeaderIcon.Text = _icon;

            // สี Gradient
            try
            {
                var baseColor = (Color)ColorConverter.ConvertFromString(_headerColor);
                var darkerColor = DarkenColor(baseColor, 0.2);

                gradientStart.Color = baseColor;
                gradientEnd.Color = darkerColor;

                // สีปุ่ม OK
                btnOK.Background = new SolidColorBrush(baseColor);
            }
            catch
            {
                // ใช้สีเริ่มต้น
            }
        }

        /// <summary>
        /// ทำให้สีเข้มขึ้น
        /// </summary>
        private Color DarkenColor(Color color, double factor)
        {
            return Color.FromRgb(
                (byte)(color.R * (1 - factor)),
                (byte)(color.G * (1 - factor)),
                (byte)(color.B * (1 - factor))
            );
        }
    }
}
