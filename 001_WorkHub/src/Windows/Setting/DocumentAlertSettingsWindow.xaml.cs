/*
 * Lets the user set how many days before a document's expiry the alert appears, in Arabic with
 * right-to-left layout when the language value is 0 and in English otherwise. The constructor
 * loads the current threshold from DocumentExpiryService into the text box and selects it for
 * overtyping. Save parses the number and checks its range, then hands it to the service. The
 * window closes with a true result only when the service reports success. Cancel closes with a
 * false result.
 */
using System.Windows;
using Work_Hub.Services;

namespace Work_Hub.Windows.Setting
{
    public partial class DocumentAlertSettingsWindow : Window
    {
        /// <summary>
        /// Copied from App.Language once, at construction, so the texts don't follow later language
        /// changes while the window is open.
        /// </summary>
        private int _language = 0;

        /// <summary>
        /// Becomes true only after the service accepts the value, so callers can read it after the
        /// dialog closes.
        /// </summary>
        public bool Saved { get; private set; }

        public DocumentAlertSettingsWindow()
        {
            InitializeComponent();
            _language = App.Language;
            ApplyLanguage();

            txtDays.Text = DocumentExpiryService.GetAlertDaysThreshold().ToString();
            txtDays.Focus();
            txtDays.SelectAll();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Trimming lets input such as " 30 " parse; non-numeric text keeps the window open
            // with a message.
            if (!int.TryParse(txtDays.Text.Trim(), out int days))
            {
                lblStatus.Text = _language == 0
                    ? "⚠️ أدخل رقم صحيح"
                    : "⚠️ Enter a valid number";
                return;
            }

            // For example, 0 or 400 is rejected here before the service is called, while 365
            // passes.
            if (days < 1 || days > 365)
            {
                lblStatus.Text = _language == 0
                    ? "⚠️ من 1 إلى 365 يوم"
                    : "⚠️ Must be 1-365 days";
                return;
            }

            if (DocumentExpiryService.SetAlertDaysThreshold(days))
            {
                Saved = true;
                DialogResult = true;
                Close();
            }
            else
            {
                // The window stays open so the user can retry or cancel.
                lblStatus.Text = _language == 0
                    ? "❌ فشل الحفظ"
                    : "❌ Save failed";
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                Title = "إعدادات تنبيه المستندات";
                lblTitle.Text = "إعدادات تنبيه المستندات";
                lblSubtitle.Text = "حدد قبل كم يوم يظهر التنبيه";
                lblHelp.Text = "عدد الأيام قبل انتهاء المستند لإظهار التنبيه عند فتح البرنامج";
                lblUnit.Text = "يوم";
                lblRange.Text = "القيمة المسموح بها: من 1 إلى 365 يوم";
                lblTip.Text = "مثال: إذا أدخلت 30 يوماً، فأي مستند ينتهي خلال الـ 30 يوماً القادمة سيظهر في التنبيه";
                txtCancelBtn.Text = "إلغاء";
                txtSaveBtn.Text = "حفظ";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                Title = "Document Alert Settings";
                lblTitle.Text = "Document Alert Settings";
                lblSubtitle.Text = "Set how many days in advance to show alerts";
                lblHelp.Text = "Days before document expiry to show the alert at app startup";
                lblUnit.Text = "days";
                lblRange.Text = "Allowed range: 1 to 365 days";
                lblTip.Text = "Example: with 30 days, any document expiring within 30 days will appear in alerts";
                txtCancelBtn.Text = "Cancel";
                txtSaveBtn.Text = "Save";
            }
        }
    }
}
