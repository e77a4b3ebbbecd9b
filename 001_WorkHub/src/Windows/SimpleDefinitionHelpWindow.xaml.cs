/*
 * Shows a help dialog for a simple definition screen, themed with an icon and header color and
 * written in Arabic or English. Both constructors end in the parameterised one, which stores the
 * settings and then applies them. SetupHeader turns the color string into a two-stop gradient and
 * a button color. ApplyLanguage sets the text direction and fills every label with fixed text that
 * includes the page title.
 */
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
        /// <summary>
        /// A value of 0 selects Arabic with right-to-left layout; any other value selects English.
        /// </summary>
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
            // This must run first, because SetupHeader and ApplyLanguage write to elements that it
            // creates from the markup.
            InitializeComponent();

            // The fields are set before the two setup calls because both methods read them.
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
                // The string is parsed before anything is assigned, so a value that can't be
                // parsed throws here and the empty catch keeps all colors from the markup.
                var baseColor = (Color)ColorConverter.ConvertFromString(_headerColor);
                // A factor of 0.2 keeps 80% of each channel, so the default #3B82F6 (59,130,246)
                // becomes (47,104,196).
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
        /// نصوص الشرح حسب اللغة، معبأة باسم الشاشة
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Right-to-left mirrors the whole window so the Arabic text reads in its natural
                // order.
                FlowDirection = FlowDirection.RightToLeft;
                // The title is put after the Arabic word for help, but before "Help" in the
                // English branch, to follow each language's word order.
                txtHelpTitle.Text = "مساعدة " + _pageTitle;
                txtHelpSubtitle.Text = "شاشة تعريف بسيطة";
                txtC1Title.Text = "الإضافة والتعديل";
                txtC1Body.Text = "• زر «جديد» ينقلك إلى السطر الفارغ في آخر الجدول\n• اكتب الاسم بالعربي والإنجليزي مباشرة في الجدول\n• Enter ينقلك للخانة التالية، ويُحفظ السطر تلقائياً عند الانتهاء منه\n• إذا تُرك الاسم الإنجليزي فارغاً يُنسخ من العربي";
                txtC2Title.Text = "الحذف والطباعة";
                txtC2Body.Text = "• Shift + Delete يحذف السطر المحدد بعد التأكيد (لمدير النظام فقط)\n• زر «طباعة» يعرض القائمة في معاينة الطباعة";
                txtC3Title.Text = "ملاحظات";
                txtC3Body.Text = "• التعديل متاح لمن لديه صلاحية التعديل على الشاشة\n• القيم المعرّفة هنا تظهر في القوائم المنسدلة بالشاشات الأخرى";
                btnOK.Content = "فهمت ✓";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHelpTitle.Text = _pageTitle + " Help";
                txtHelpSubtitle.Text = "Simple definition screen";
                txtC1Title.Text = "Adding and Editing";
                txtC1Body.Text = "• «New» takes you to the empty row at the end of the grid\n• Type the Arabic and English names directly in the grid\n• Enter moves to the next cell; the row is saved automatically when you leave it\n• An empty English name is copied from the Arabic one";
                txtC2Title.Text = "Deleting and Printing";
                txtC2Body.Text = "• Shift + Delete deletes the selected row after confirmation (system administrator only)\n• «Print» shows the list in the print preview";
                txtC3Title.Text = "Notes";
                txtC3Body.Text = "• Editing needs the edit permission on the screen\n• Values defined here appear in the drop-down lists of other screens";
                btnOK.Content = "Got it ✓";
            }
        }

        /// <summary>
        /// ทำให้สีเข้มขึ้น
        /// </summary>
        private Color DarkenColor(Color color, double factor)
        {
            // The byte casts truncate rather than round, and FromRgb returns an opaque color, so
            // any alpha in the input is dropped.
            return Color.FromRgb(
                (byte)(color.R * (1 - factor)),
                (byte)(color.G * (1 - factor)),
                (byte)(color.B * (1 - factor))
            );
        }
    }
}
