/*
 * Builds a support page hosted as a user control, showing contact details, a message form and
 * system information taken from the assembly, the environment and App. The constructor copies the
 * language and dark-mode flag from App and then runs ApplyLanguage, ApplyTheme and LoadSystemInfo
 * in that order. LoadSystemInfo has to fill the system-info text blocks before a send, because
 * BtnSend_Click reads those blocks back into the email body. ApplyTheme replaces brushes in the
 * control's own resource dictionary and can be called again through IThemeable. The quick-link
 * buttons open pages in borderless modal windows, and ClosePage removes the control from whichever
 * host holds it.
 */
using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Interfaces;
using Work_Hub.Tools;

namespace Work_Hub.Windows
{
    public partial class ContactSupportWindow : UserControl, IThemeable
    {
        /// <summary>
        /// Language code read once from App in the constructor. 0 selects right-to-left flow and
        /// the Arabic strings, and 1 selects English. A later change to App.Language does not
        /// re-translate this instance.
        /// </summary>
        private int _language;
        /// <summary>
        /// The theme last applied. It starts as App.IsDarkMode, and ApplyTheme overwrites it on
        /// every call.
        /// </summary>
        private bool _isDarkMode;

        public ContactSupportWindow()
        {
            // Must run before the three calls below, because they all write to named XAML elements
            // that do not exist until the component is initialised.
            InitializeComponent();
            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadSystemInfo();
        }

        // ==================== IThemeable ====================

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                // Each key is replaced with a new brush rather than modified in place. Both
                // branches assign the same set of keys, so switching themes leaves no entry from
                // the other palette behind.
                this.Resources["WindowBackgroundBrush"]  = Brush("#0F172A");
                this.Resources["CardBackgroundBrush"]    = Brush("#1E293B");
                this.Resources["FooterBackgroundBrush"]  = Brush("#162032");
                this.Resources["CardBorderBrush"]        = Brush("#334155");
                this.Resources["BorderMainBrush"]        = Brush("#334155");
                this.Resources["TitleForegroundBrush"]   = Brush("#E2E8F0");
                this.Resources["TextForegroundBrush"]    = Brush("#94A3B8");
                this.Resources["MutedForegroundBrush"]   = Brush("#64748B");
                this.Resources["AccentBrush"]            = Brush("#60A5FA");
                this.Resources["IconBg1"] = Brush("#1E3A5F");
                this.Resources["IconBg2"] = Brush("#14532D");
                this.Resources["IconBg3"] = Brush("#422006");
                this.Resources["IconBg4"] = Brush("#312E81");
                this.Resources["IconBg5"] = Brush("#500724");
                this.Resources["InputBackgroundBrush"]   = Brush("#0F172A");
                this.Resources["InputBorderBrush"]       = Brush("#475569");
                this.Resources["InputForegroundBrush"]   = Brush("#E2E8F0");
                this.Resources["PlaceholderBrush"]       = Brush("#64748B");
                // The header is set on the element directly, not through a resource key. The
                // constructor with angle 0 runs the gradient horizontally, from the first colour
                // on the left to the second on the right.
                headerBorder.Background = new System.Windows.Media.LinearGradientBrush(
                    Color("#047857"), Color("#065F46"), 0);
            }
            else
            {
                this.Resources["WindowBackgroundBrush"]  = Brush("#F8FAFC");
                this.Resources["CardBackgroundBrush"]    = Brush("#FFFFFF");
                this.Resources["FooterBackgroundBrush"]  = Brush("#F1F5F9");
                this.Resources["CardBorderBrush"]        = Brush("#E2E8F0");
                this.Resources["BorderMainBrush"]        = Brush("#CBD5E1");
                this.Resources["TitleForegroundBrush"]   = Brush("#1E293B");
                this.Resources["TextForegroundBrush"]    = Brush("#475569");
                this.Resources["MutedForegroundBrush"]   = Brush("#94A3B8");
                this.Resources["AccentBrush"]            = Brush("#3B82F6");
                this.Resources["IconBg1"] = Brush("#DBEAFE");
                this.Resources["IconBg2"] = Brush("#D1FAE5");
                this.Resources["IconBg3"] = Brush("#FEF3C7");
                this.Resources["IconBg4"] = Brush("#E0E7FF");
                this.Resources["IconBg5"] = Brush("#FCE7F3");
                this.Resources["InputBackgroundBrush"]   = Brush("#FFFFFF");
                this.Resources["InputBorderBrush"]       = Brush("#CBD5E1");
                this.Resources["InputForegroundBrush"]   = Brush("#1E293B");
                this.Resources["PlaceholderBrush"]       = Brush("#94A3B8");
                headerBorder.Background = new System.Windows.Media.LinearGradientBrush(
                    Color("#10B981"), Color("#059669"), 0);
            }
        }

        // ==================== Language ====================

        private void ApplyLanguage()
        {
            // Flow direction and text are chosen by separate tests. Only 0 flips to right-to-left,
            // while any value other than 1 falls into the Arabic branch below. For example, a
            // value of 2 would show Arabic text with left-to-right flow.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            if (_language == 1)
            {
                txtHeaderTitle.Text    = "Contact Support";
                txtHeaderSubtitle.Text = "We're here to help - reach out anytime";
                txtCard1Title.Text     = "Contact Information";
                // The escaped pairs are UTF-16 surrogate pairs, and each pair forms a single emoji
                // character prefixed to the label.
                lblPhone.Text          = "\uD83D\uDCDE Phone:";
                lblWhatsApp.Text       = "\uD83D\uDCAC WhatsApp:";
                lblEmail.Text          = "\uD83D\uDCE7 Email:";
                lblWebsite.Text        = "\uD83C\uDF10 Website:";
                lblHours.Text          = "\uD83D\uDD50 Working Hours:";
                txtHours.Text          = "Sun - Thu | 8:00 AM - 5:00 PM";
                txtCard2Title.Text     = "Send a Message";
                lblSubject.Text        = "Subject:";
                lblDescription.Text    = "Description:";
                // These item contents are also the email subject, since BtnSend_Click reads the
                // selected item's Content. The subject therefore goes out in the current UI
                // language.
                cmbItem1.Content = "Technical Issue";
                cmbItem2.Content = "General Inquiry";
                cmbItem3.Content = "Feature Request";
                cmbItem4.Content = "Printing Issue";
                cmbItem5.Content = "Database Issue";
                cmbItem6.Content = "Other";
                btnSend.Content        = "\uD83D\uDCE4 Send Message";
                txtCard3Title.Text     = "System Info (sent automatically)";
                lblSysVersion.Text     = "App Version:";
                lblSysOS.Text          = "Operating System:";
                lblSysUser.Text        = "User:";
                lblSysCompany.Text     = "Company:";
                txtCard4Title.Text     = "Quick Links";
                btnRemoteSupport.Content = "\uD83D\uDDA5\uFE0F Remote Support";
                btnUserGuide.Content     = "\uD83D\uDCD6 User Guide";
                btnFAQ.Content       = "\u2753 FAQ";
                btnOK.Content        = "\u2713 OK";
            }
            else
            {
                txtHeaderTitle.Text    = "الاتصال بالدعم الفني";
                txtHeaderSubtitle.Text = "نحن هنا لمساعدتك - تواصل معنا في أي وقت";
                txtCard1Title.Text     = "معلومات الاتصال";
                lblPhone.Text          = "\uD83D\uDCDE الهاتف:";
                lblWhatsApp.Text       = "\uD83D\uDCAC واتساب:";
                lblEmail.Text          = "\uD83D\uDCE7 البريد:";
                lblWebsite.Text        = "\uD83C\uDF10 الموقع:";
                lblHours.Text          = "\uD83D\uDD50 أوقات العمل:";
                txtHours.Text          = "الأحد - الخميس | 8:00 ص - 5:00 م";
                txtCard2Title.Text     = "إرسال رسالة للدعم";
                lblSubject.Text        = "الموضوع:";
                lblDescription.Text    = "وصف المشكلة:";
                cmbItem1.Content = "مشكلة تقنية";
                cmbItem2.Content = "استفسار عام";
                cmbItem3.Content = "طلب ميزة جديدة";
                cmbItem4.Content = "مشكلة في الطباعة";
                cmbItem5.Content = "مشكلة في قاعدة البيانات";
                cmbItem6.Content = "أخرى";
                btnSend.Content        = "\uD83D\uDCE4 إرسال الرسالة";
                txtCard3Title.Text     = "معلومات النظام (ترسل تلقائياً)";
                lblSysVersion.Text     = "إصدار البرنامج:";
                lblSysOS.Text          = "نظام التشغيل:";
                lblSysUser.Text        = "المستخدم:";
                lblSysCompany.Text     = "الشركة:";
                txtCard4Title.Text     = "روابط سريعة";
                btnRemoteSupport.Content = "\uD83D\uDDA5\uFE0F الدعم عن بُعد";
                btnUserGuide.Content     = "\uD83D\uDCD6 دليل المستخدم";
                btnFAQ.Content       = "\u2753 الأسئلة الشائعة";
                btnOK.Content        = "\u2713 موافق";
            }
        }

        private void LoadSystemInfo()
        {
            try
            {
                var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                txtSysVersion.Text = ver != null ? $"{ver.Major}.{ver.Minor}.{ver.Build}" : "13.0.0";
                // Produces text such as "Win32NT 10.0.19045.0", made from the platform enum name
                // and the full OS version.
                txtSysOS.Text      = $"{Environment.OSVersion.Platform} {Environment.OSVersion.Version}";
                txtSysUser.Text    = Environment.UserName;
                // An empty or null company shows a dash, so the email body never carries a blank
                // Company line.
                txtSysCompany.Text = !string.IsNullOrEmpty(App.CurrentCompany) ? App.CurrentCompany : "—";
            }
            catch { txtSysVersion.Text = txtSysOS.Text = txtSysUser.Text = txtSysCompany.Text = "—"; }
        }

        // ==================== Event Handlers ====================

        private void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            // Empty or whitespace-only text is rejected before anything is launched. Focus goes
            // back to the box so the user can type straight away.
            if (string.IsNullOrWhiteSpace(txtDescription.Text))
            {
                msgs.Show(_language == 0
                    ? "يرجى كتابة وصف المشكلة"
                    : "Please describe the issue");
                txtDescription.Focus();
                return;
            }

            try
            {
                // With no item selected, or an item without content, the subject becomes an empty
                // string instead of null.
                string subject = (cmbSubject.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
                // The system info is taken from the displayed text blocks rather than recomputed,
                // so any dash fallbacks from LoadSystemInfo are sent as they appear on screen.
                string body    = $"{txtDescription.Text}\n\n---\nVersion: {txtSysVersion.Text}" +
                                 $"\nOS: {txtSysOS.Text}\nUser: {txtSysUser.Text}\nCompany: {txtSysCompany.Text}";

                // فتح خدمة البريد الافتراضية
                var mailto = $"mailto:support@helpdesk.example?subject={Uri.EscapeDataString(subject)}" +
                             $"&body={Uri.EscapeDataString(body)}";
                // The subject and body are each passed through Uri.EscapeDataString, so newlines,
                // ampersands and non-ASCII text survive as percent-encoding inside the mailto
                // query. UseShellExecute is needed so the URI goes to the system's registered mail
                // handler rather than being treated as an executable path.
                Process.Start(new ProcessStartInfo(mailto) { UseShellExecute = true });

                msgs.Show(_language == 0
                    ? "تم فتح برنامج البريد. يرجى إرسال الرسالة."
                    : "Email client opened. Please send the message.");

                // The description is cleared only after the launch succeeded. If Process.Start
                // throws, the text is kept so the user can retry.
                txtDescription.Text = "";
            }
            catch (Exception ex)
            {
                // The exception message is appended after a newline, so the user sees why the mail
                // client could not be opened.
                msgs.Show(_language == 0
                    ? "تعذر فتح برنامج البريد:\n" + ex.Message
                    : "Could not open email client:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Opens a download page in the default browser.
        /// </summary>
        private void BtnRemoteSupport_Click(object sender, RoutedEventArgs e)
        {
            // Any failure to launch is swallowed, and no message is shown to the user.
            try { Process.Start(new ProcessStartInfo("https://anydesk.com/download") { UseShellExecute = true }); }
            catch { }
        }

        private void BtnUserGuide_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new page instance is created on every click, so no state carries over between
                // openings.
                var page = new UserGuideWindow();
                // The window has no chrome, a transparent background and a fixed 1100 by 750 size,
                // so the page itself has to draw any frame and controls.
                Window window = new Window
                {
                    Title = _language == 0 ? "إضافة عقد جديد" : "Add New Contract",
                    Content = page,
                    Width = 1100,
                    Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize
                };
                // The owner is set only when this control sits inside a window. The inner catch
                // keeps an owner failure from stopping the dialog from opening.
                try { if (Window.GetWindow(this) is Window p) window.Owner = p; } catch { }
                // The page is given its hosting window through Tag before ShowDialog, so the
                // reference is already available while the dialog runs.
                page.Tag = window;
                // ShowDialog blocks until the window closes, so this handler does not return while
                // the guide is open.
                window.ShowDialog();
            }
            catch (Exception ex) { msgs.Show(_language == 0 ? "خطأ في فتح الإعدادات: " + ex.Message : "Error opening settings: " + ex.Message); }
        }

        private void BtnFAQ_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Follows the same pattern as BtnUserGuide_Click, with the FAQ page as content: a
                // fresh page, the same window settings, an owner if one is found, and the window
                // stored in Tag.
                var page = new FAQWindow();

                Window window = new Window
                {
                    Title = _language == 0 ? "إضافة عقد جديد" : "Add New Contract",
                    Content = page,
                    Width = 1100,
                    Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize
                };
                try { if (Window.GetWindow(this) is Window p) window.Owner = p; } catch { }
                page.Tag = window;
                window.ShowDialog();
            }
            catch (Exception ex) { msgs.Show(_language == 0 ? "خطأ في فتح الإعدادات: " + ex.Message : "Error opening settings: " + ex.Message); }

        }

        /// <summary>
        /// The close and OK buttons share ClosePage, so both leave the page the same way.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => ClosePage();
        private void BtnOK_Click(object sender, RoutedEventArgs e)    => ClosePage();

        /// <summary>
        /// Picks the exit path by host type. A desktop host is asked to close its current page, any
        /// other window is closed outright, and with no window the content of a ContentControl
        /// parent is set to null. Any other kind of parent is left untouched.
        /// </summary>
        private void ClosePage()
        {
            var host = Window.GetWindow(this);
            if (host != null)
            {
                if (host is desktop d) d.CloseCurrentPage();
                else host.Close();
            }
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        // ==================== Helpers ====================
        private static System.Windows.Media.SolidColorBrush Brush(string hex)
            => new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Used for the gradient stops, which need Color values rather than brushes.
        /// ConvertFromString throws on text it cannot parse.
        /// </summary>
        private static System.Windows.Media.Color Color(string hex)
            => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex);
    }
}
