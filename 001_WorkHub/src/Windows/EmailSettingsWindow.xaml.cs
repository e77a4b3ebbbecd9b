/*
 * Edits the SMTP configuration stored in the email_settings table, working on the row with the
 * highest Id. The constructor checks access, sets language and theme, and then loads that row into
 * the form. Saving updates the row when _recordId is known; otherwise it inserts a row and takes
 * its new Id. It then passes the same values to the sync tracker if one was created. Passwords are
 * stored as Base64 AES ciphertext and decrypted on load with several fallbacks, and the test
 * button sends a message to the sender address using the current, unsaved field values.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Helpers;

namespace Work_Hub.Windows
{
    public partial class EmailSettingsWindow : UserControl, IThemeable
    {
        /// <summary>
        /// EncryptPassword and DecryptPassword share this key and IV. Aes accepts only 16, 24 or 32
        /// key bytes and a 16-byte IV, so a string with another UTF-8 length makes the assignment
        /// throw and sends encryption to its Base64 fallback. Changing either value also stops
        /// existing stored passwords from decrypting through AES.
        /// </summary>
        private static readonly byte[] _aesKey = Encoding.UTF8.GetBytes("REPLACE_KEY_16B!");
        private static readonly byte[] _aesIV = Encoding.UTF8.GetBytes("REPLACE_IV_16BYT");

        /// <summary>
        /// A value of 1 selects English. Any other value selects the Arabic strings, and only 0
        /// also switches the layout to right-to-left.
        /// </summary>
        private int _language = 0;
        private bool _isDarkMode = false;
        /// <summary>
        /// Id of the row that was loaded or last inserted. A value of 0 means no row is known yet,
        /// so BtnSave_Click inserts instead of updating.
        /// </summary>
        private int _recordId = 0;
        /// <summary>
        /// Tells which of the two password inputs is current. Save and test read txtPasswordVisible
        /// when this is true and txtPassword otherwise, because the two are only copied into each
        /// other when toggled.
        /// </summary>
        private bool _showPassword = false;
        /// <summary>
        /// Stays null when App.dbConns is empty or the SyncService constructor throws, and saves
        /// then skip change tracking.
        /// </summary>
        private Services.SyncService? _syncService;

        public EmailSettingsWindow()
        {
            InitializeComponent();

            // If access is refused, the constructor stops here, so no language, theme or data is
            // applied or loaded.
            if (!Services.PermissionGate.RequireAccess(this, "settings", autoClose: true)) return;
            // Button permissions are reapplied each time the control raises Loaded, after
            // construction has finished.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "settings");

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }

            // Theme brushes must exist before any status is shown, because ShowStatus casts the
            // Success and Danger entries that ApplyTheme writes into Resources.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadSettings();
        }

        // ============================================================
        // THEME
        // ============================================================
        public void ApplyTheme(bool isDarkMode)
        {
            // Both branches assign the same set of resource keys, so each call fully replaces the
            // previous theme's brushes. The header gradient is assigned directly to headerBorder.
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = Brush("#0F172A");
                Resources["CardBackgroundBrush"] = Brush("#1E293B");
                Resources["FooterBackgroundBrush"] = Brush("#162032");
                Resources["CardBorderBrush"] = Brush("#334155");
                Resources["BorderMainBrush"] = Brush("#334155");
                Resources["TitleForegroundBrush"] = Brush("#E2E8F0");
                Resources["TextForegroundBrush"] = Brush("#94A3B8");
                Resources["MutedForegroundBrush"] = Brush("#64748B");
                Resources["AccentBrush"] = Brush("#818CF8");
                Resources["IconBg1"] = Brush("#312E81");
                Resources["IconBg2"] = Brush("#1E3A5F");
                Resources["IconBg3"] = Brush("#14532D");
                Resources["InputBackgroundBrush"] = Brush("#0F172A");
                Resources["InputBorderBrush"] = Brush("#475569");
                Resources["InputForegroundBrush"] = Brush("#E2E8F0");
                Resources["SuccessBg"] = Brush("#14532D");
                Resources["SuccessBorder"] = Brush("#166534");
                Resources["SuccessFg"] = Brush("#86EFAC");
                Resources["DangerBg"] = Brush("#450A0A");
                Resources["DangerBorder"] = Brush("#991B1B");
                Resources["DangerFg"] = Brush("#FCA5A5");
                // A gradient angle of 0 runs the colours horizontally, from the first colour on
                // the left to the second on the right.
                headerBorder.Background = new LinearGradientBrush(Color("#4338CA"), Color("#3730A3"), 0);
            }
            else
            {
                Resources["WindowBackgroundBrush"] = Brush("#F8FAFC");
                Resources["CardBackgroundBrush"] = Brush("#FFFFFF");
                Resources["FooterBackgroundBrush"] = Brush("#F1F5F9");
                Resources["CardBorderBrush"] = Brush("#E2E8F0");
                Resources["BorderMainBrush"] = Brush("#CBD5E1");
                Resources["TitleForegroundBrush"] = Brush("#1E293B");
                Resources["TextForegroundBrush"] = Brush("#475569");
                Resources["MutedForegroundBrush"] = Brush("#94A3B8");
                Resources["AccentBrush"] = Brush("#6366F1");
                Resources["IconBg1"] = Brush("#E0E7FF");
                Resources["IconBg2"] = Brush("#DBEAFE");
                Resources["IconBg3"] = Brush("#D1FAE5");
                Resources["InputBackgroundBrush"] = Brush("#FFFFFF");
                Resources["InputBorderBrush"] = Brush("#CBD5E1");
                Resources["InputForegroundBrush"] = Brush("#1E293B");
                Resources["SuccessBg"] = Brush("#F0FDF4");
                Resources["SuccessBorder"] = Brush("#86EFAC");
                Resources["SuccessFg"] = Brush("#166534");
                Resources["DangerBg"] = Brush("#FEF2F2");
                Resources["DangerBorder"] = Brush("#FCA5A5");
                Resources["DangerFg"] = Brush("#991B1B");
                headerBorder.Background = new LinearGradientBrush(Color("#6366F1"), Color("#4F46E5"), 0);
            }
        }

        // ============================================================
        // LANGUAGE
        // ============================================================
        private void ApplyLanguage()
        {
            // Only 0 gives right-to-left. A value such as 2 would show the Arabic strings below in
            // a left-to-right layout.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            if (_language == 1)
            {
                btnSave.Content = "💾 Save";
                btnTestEmail.Content = "📨 Test Email";
                txtHeaderTitle.Text = "Email Settings";
                txtHeaderSubtitle.Text = "Configure SMTP server for sending email notifications";
                txtCard1Title.Text = "SMTP Server Settings";
                lblHost.Text = "Server Host:";
                lblPort.Text = "Port:";
                txtChkSSL.Text = "🔒 Use secure connection (SSL/TLS)";
                txtCard2Title.Text = "Sender Information";
                lblSenderEmail.Text = "Sender Email:";
                lblSenderName.Text = "Sender Name:";
                txtCard3Title.Text = "Authentication";
                lblUsername.Text = "Username:";
                lblPassword.Text = "Password:";
                txtChkActive.Text = "✅ Enable email sending";
                txtPresetsTitle.Text = "⚡ Quick Presets:";
                btnOK.Content = "✓ Close";
            }
            else
            {
                btnSave.Content = "💾 حفظ";
                btnTestEmail.Content = "📨 إرسال تجريبي";
                txtHeaderTitle.Text = "إعدادات البريد الإلكتروني";
                txtHeaderSubtitle.Text = "إعداد خادم SMTP لإرسال الإشعارات بالبريد";
                txtCard1Title.Text = "إعدادات خادم SMTP";
                lblHost.Text = "عنوان الخادم (Host):";
                lblPort.Text = "المنفذ (Port):";
                txtChkSSL.Text = "🔒 استخدام اتصال آمن (SSL/TLS)";
                txtCard2Title.Text = "بيانات المرسل";
                lblSenderEmail.Text = "بريد المرسل:";
                lblSenderName.Text = "اسم المرسل:";
                txtCard3Title.Text = "بيانات الدخول";
                lblUsername.Text = "اسم المستخدم:";
                lblPassword.Text = "كلمة المرور:";
                txtChkActive.Text = "✅ تفعيل إرسال البريد الإلكتروني";
                txtPresetsTitle.Text = "⚡ إعدادات سريعة:";
                btnOK.Content = "✓ إغلاق";
            }
        }

        // ============================================================
        // LOAD / SAVE
        // ============================================================
        private void LoadSettings()
        {
            // Reads the newest row. If the table is empty, nothing is set, _recordId stays 0 and
            // the first save inserts. Any exception is swallowed, so fields assigned before the
            // failure keep their values and the rest keep their defaults.
            try
            {
                using var conn = new SqlConnection(App.ConnectionString);
                conn.Open();
                using var cmd = new SqlCommand(
                    "SELECT TOP 1 Id, smtp_host, smtp_port, use_ssl, sender_email, sender_name, username, password_encrypted, is_active FROM email_settings " +
                    "  ORDER BY Id DESC", conn);
                using var dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    _recordId = dr.GetInt32(0);
                    txtHost.Text = dr.IsDBNull(1) ? "" : dr.GetString(1);
                    // The port is read as a 16-bit integer and shown as 587 when NULL. A column of
                    // another type makes GetInt16 throw, which abandons the remaining fields.
                    txtPort.Text = dr.IsDBNull(2) ? "587" : dr.GetInt16(2).ToString();
                    // A NULL flag is treated as unchecked, as is done for is_active below.
                    chkSSL.IsChecked = !dr.IsDBNull(3) && dr.GetBoolean(3);
                    txtSenderEmail.Text = dr.IsDBNull(4) ? "" : dr.GetString(4);
                    txtSenderName.Text = dr.IsDBNull(5) ? "" : dr.GetString(5);
                    txtUsername.Text = dr.IsDBNull(6) ? "" : dr.GetString(6);

                    // An empty or NULL stored password leaves the password box as it is.
                    string encPass = dr.IsDBNull(7) ? "" : dr.GetString(7);
                    if (!string.IsNullOrEmpty(encPass))
                        txtPassword.Password = DecryptPassword(encPass);

                    chkActive.IsChecked = !dr.IsDBNull(8) && dr.GetBoolean(8);
                }
            }
            catch { }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Returns without saving or any message when the read-only helper blocks this control.
            if (Helpers.ReadOnlyUi.Blocked(this)) return;
            if (string.IsNullOrWhiteSpace(txtHost.Text) || string.IsNullOrWhiteSpace(txtSenderEmail.Text))
            {
                ShowStatus(_language == 1 ? "Please fill in Host and Sender Email" : "يرجى ملء عنوان الخادم وبريد المرسل", false);
                return;
            }

            try
            {
                using var conn = new SqlConnection(App.ConnectionString);
                conn.Open();

                // Reads whichever password input is currently shown, since the hidden one may hold
                // an older value.
                var pass = _showPassword ? txtPasswordVisible.Text : txtPassword.Password;
                // An empty password is stored as an empty string instead of being encrypted.
                string encPass = !string.IsNullOrEmpty(pass) ? EncryptPassword(pass) : "";

                // Captured before the insert changes _recordId, so the sync step below still knows
                // whether this save created the row.
                bool isNew = _recordId <= 0;
                if (_recordId > 0)
                {
                    // The update stamps modified_by and the server's current time. company_id,
                    // Iding and pc_nm are written only on insert.
                    using var cmd = new SqlCommand(
                        "UPDATE email_settings SET smtp_host=@host, smtp_port=@port, use_ssl=@ssl, sender_email=@semail, sender_name=@sname, username=@user, password_encrypted=@pass, is_active=@active, modified_by=@mby, modified_date=GETDATE() WHERE Id=@id", conn);
                    AddParams(cmd, encPass);
                    cmd.Parameters.AddWithValue("@mby", App.UserCode);
                    cmd.Parameters.AddWithValue("@id", _recordId);
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // The batch returns SCOPE_IDENTITY(), the Id created by this insert, as a
                    // numeric value that Convert.ToInt32 stores in _recordId. Later saves in the
                    // same session then update that row instead of inserting again.
                    using var cmd = new SqlCommand(
                        "INSERT INTO email_settings (smtp_host, smtp_port, use_ssl, sender_email, sender_name, username, password_encrypted, is_active, company_id, modified_by, modified_date, Iding, pc_nm) " +
                        "VALUES (@host, @port, @ssl, @semail, @sname, @user, @pass, @active, @cid, @mby, GETDATE(), @iding, @pcnm); SELECT SCOPE_IDENTITY()", conn);
                    AddParams(cmd, encPass);
                    cmd.Parameters.AddWithValue("@mby", App.UserCode);
                    cmd.Parameters.AddWithValue("@cid", App.CompanyId);
                    cmd.Parameters.AddWithValue("@iding", App.UserCode);
                    cmd.Parameters.AddWithValue("@pcnm", Environment.MachineName);
                    var result = cmd.ExecuteScalar();
                    if (result != null) _recordId = Convert.ToInt32(result);
                }

                // Success is reported before sync tracking runs. If tracking throws, the catch
                // below replaces this message with the error.
                ShowStatus(_language == 1 ? "✅ Settings saved successfully!" : "✅ تم حفظ الإعدادات بنجاح!", true);

                // Sync tracking
                if (_syncService != null)
                {
                    // Rebuilds the values from the controls rather than from the command
                    // parameters, using the same fallbacks. For port text "abc", both the database
                    // and this record get 587, here as an int.
                    var data = new
                    {
                        company_id = App.CompanyId,
                        smtp_host = txtHost.Text.Trim(),
                        smtp_port = short.TryParse(txtPort.Text, out var p) ? p : 587,
                        use_ssl = chkSSL.IsChecked ?? false,
                        sender_email = txtSenderEmail.Text.Trim(),
                        sender_name = txtSenderName.Text.Trim(),
                        username = txtUsername.Text.Trim(),
                        password_encrypted = encPass,
                        is_active = chkActive.IsChecked ?? false
                    };
                    // Existing rows are tracked as updates and new rows as inserts, both keyed by
                    // the Id resolved above.
                    if (!isNew)
                        _syncService.TrackUpdate("email_settings", _recordId, data, data);
                    else
                        _syncService.TrackInsert("email_settings", _recordId, data);
                }
            }
            catch (Exception ex)
            {
                // Database, encryption-fallback and sync failures all arrive here and are shown as
                // the exception message.
                ShowStatus((_language == 1 ? "❌ Error: " : "❌ خطأ: ") + ex.Message, false);
            }
        }

        /// <summary>
        /// Binds the eight parameters shared by the update and the insert, and each caller adds its
        /// own extras. Port text that does not parse as a short, such as "" or "70000" (above
        /// 32767), becomes 587, and a null checkbox state counts as false.
        /// </summary>
        private void AddParams(SqlCommand cmd, string encPass)
        {
            cmd.Parameters.AddWithValue("@host", txtHost.Text.Trim());
            cmd.Parameters.AddWithValue("@port", short.TryParse(txtPort.Text, out var p) ? p : (short)587);
            cmd.Parameters.AddWithValue("@ssl", chkSSL.IsChecked ?? false);
            cmd.Parameters.AddWithValue("@semail", txtSenderEmail.Text.Trim());
            cmd.Parameters.AddWithValue("@sname", txtSenderName.Text.Trim());
            cmd.Parameters.AddWithValue("@user", txtUsername.Text.Trim());
            cmd.Parameters.AddWithValue("@pass", encPass);
            cmd.Parameters.AddWithValue("@active", chkActive.IsChecked ?? false);
        }

        private async void BtnTestEmail_Click(object sender, RoutedEventArgs e)
        {
            // Only the host and the sender are required. An empty username and password are passed
            // to NetworkCredential as empty strings.
            if (string.IsNullOrWhiteSpace(txtHost.Text) || string.IsNullOrWhiteSpace(txtSenderEmail.Text))
            {
                ShowStatus(_language == 1 ? "Please fill in SMTP settings first" : "يرجى ملء إعدادات SMTP أولاً", false);
                return;
            }

            // The progress message uses the success styling.
            ShowStatus(_language == 1 ? "📨 Sending test email..." : "📨 جاري إرسال بريد تجريبي...", true);

            try
            {
                // All control values are read here on the UI thread, before Task.Run, because WPF
                // controls cannot be read from the worker thread.
                var pass = _showPassword ? txtPasswordVisible.Text : txtPassword.Password;
                var port = short.TryParse(txtPort.Text, out var p) ? p : 587;
                var host = txtHost.Text.Trim();
                var user = txtUsername.Text.Trim();
                var ssl = chkSSL.IsChecked ?? false;
                var senderEmail = txtSenderEmail.Text.Trim();
                var senderName = txtSenderName.Text.Trim();

                // SmtpClient.Send blocks, so it runs on a pool thread. The await resumes on the UI
                // thread, which lets ShowStatus update controls afterwards.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    // Timeout is in milliseconds, so the send gives up after 15 seconds. EnableSsl
                    // asks SmtpClient to secure the connection it opens on the given port.
                    using var client = new SmtpClient(host, port)
                    {
                        Credentials = new NetworkCredential(user, pass),
                        EnableSsl = ssl,
                        Timeout = 15000
                    };

                    var subject = "Work_Hub HR - Test Email";
                    var body = _language == 1
                        ? "This is a test email from Work_Hub HR. Email settings are working correctly! ✅"
                        : "هذه رسالة تجريبية من نظام Work_Hub HR. إعدادات البريد تعمل بشكل صحيح! ✅";

                    // The sender address is also the recipient, so a successful test lands in the
                    // sender's own mailbox, shown under the sender name.
                    var mailMessage = new MailMessage(
                        new MailAddress(senderEmail, senderName),
                        new MailAddress(senderEmail))
                    {
                        Subject = subject,
                        Body = body,
                        IsBodyHtml = false
                    };
                    client.Send(mailMessage);
                });

                // Reached only if Send returned without throwing. SMTP, authentication, timeout
                // and address-format errors all go to the catch.
                ShowStatus(_language == 1 ? "✅ Test email sent successfully! Check your inbox." : "✅ تم إرسال البريد التجريبي بنجاح! تحقق من صندوق الوارد.", true);
            }
            catch (Exception ex)
            {
                ShowStatus((_language == 1 ? "❌ Failed: " : "❌ فشل الإرسال: ") + ex.Message, false);
            }
        }

        // ============================================================
        // PRESETS
        // ============================================================
        private void BtnPresetGmail_Click(object sender, RoutedEventArgs e)
        {
            // Fills in Gmail's host with port 587 and SSL. Sender, username and password are left
            // as typed, and nothing is stored until Save is pressed.
            txtHost.Text = "smtp.gmail.com";
            txtPort.Text = "587";
            chkSSL.IsChecked = true;
        }

        private void BtnPresetOutlook_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern for Office 365: only the host, port and SSL are changed.
            txtHost.Text = "smtp.office365.com";
            txtPort.Text = "587";
            chkSSL.IsChecked = true;
        }

        private void BtnPresetYahoo_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern for Yahoo Mail: only the host, port and SSL are changed.
            txtHost.Text = "smtp.mail.yahoo.com";
            txtPort.Text = "587";
            chkSSL.IsChecked = true;
        }

        private void BtnPresetCustom_Click(object sender, RoutedEventArgs e)
        {
            // Clears the host and moves focus to it so a custom server can be typed. Port and SSL
            // are reset to the same 587 with SSL used by the other presets.
            txtHost.Text = "";
            txtPort.Text = "587";
            chkSSL.IsChecked = true;
            txtHost.Focus();
        }

        // ============================================================
        // PASSWORD TOGGLE
        // ============================================================
        private void BtnShowPass_Click(object sender, RoutedEventArgs e)
        {
            // Each switch copies the text from the input being hidden into the one being shown, so
            // both match at that moment. Later edits go only to the visible control until the next
            // toggle.
            _showPassword = !_showPassword;
            if (_showPassword)
            {
                txtPasswordVisible.Text = txtPassword.Password;
                txtPasswordVisible.Visibility = Visibility.Visible;
                txtPassword.Visibility = Visibility.Collapsed;
                // The button icon shows the action the next click will take.
                btnShowPass.Content = "🔒";
            }
            else
            {
                txtPassword.Password = txtPasswordVisible.Text;
                txtPassword.Visibility = Visibility.Visible;
                txtPasswordVisible.Visibility = Visibility.Collapsed;
                btnShowPass.Content = "👁️";
            }
        }

        // ============================================================
        // ENCRYPTION (AES - Sync-safe, works across machines)
        // ============================================================
        private static string EncryptPassword(string plainText)
        {
            try
            {
                // Produces Base64 of AES-CBC ciphertext with PKCS7 padding. Because the key and IV
                // are fixed, the same password always gives the same string. For example, a 5-byte
                // UTF-8 password pads to one 16-byte block, which is 24 Base64 characters.
                if (string.IsNullOrEmpty(plainText)) return "";
                using var aes = Aes.Create();
                aes.Key = _aesKey;
                aes.IV = _aesIV;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using var encryptor = aes.CreateEncryptor();
                var plainBytes = Encoding.UTF8.GetBytes(plainText);
                var cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                return Convert.ToBase64String(cipherBytes);
            }
            catch
            {
                // Fallback: Base64 only (portable, no key dependency)
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
            }
        }

        private static string DecryptPassword(string encrypted)
        {
            try
            {
                // Tries AES with the shared key, then machine-scoped DPAPI, then a plain Base64
                // decode, and returns the first that does not throw. If all three fail, the result
                // is an empty string.
                if (string.IsNullOrEmpty(encrypted)) return "";
                using var aes = Aes.Create();
                aes.Key = _aesKey;
                aes.IV = _aesIV;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using var decryptor = aes.CreateDecryptor();
                // Text that is not valid Base64 throws here. The same conversion then throws in
                // both fallbacks too, so such input ends as an empty string.
                var cipherBytes = Convert.FromBase64String(encrypted);
                var plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                return Encoding.UTF8.GetString(plainBytes);
            }
            catch
            {
                // Fallback 1: Try DPAPI (for passwords encrypted on same machine)
                try
                {
                    // No extra entropy is supplied. With LocalMachine scope, any account on the
                    // machine that protected the value can unprotect it.
                    var bytes = ProtectedData.Unprotect(Convert.FromBase64String(encrypted), null, DataProtectionScope.LocalMachine);
                    return Encoding.UTF8.GetString(bytes);
                }
                catch
                {
                    // Fallback 2: Plain Base64 decode
                    try { return Encoding.UTF8.GetString(Convert.FromBase64String(encrypted)); }
                    catch { return ""; }
                }
            }
        }

        // ============================================================
        // HELPERS
        // ============================================================
        private void ShowStatus(string message, bool success)
        {
            // A failure in the toast is ignored, so the inline status bar below is still updated.
            try { Toast.Status(this, message, success); } catch { /* best-effort */ }
            statusBorder.Visibility = Visibility.Visible;
            txtStatus.Text = message;
            if (success)
            {
                // These casts rely on ApplyTheme having stored SolidColorBrush values under these
                // keys. The constructor calls ApplyTheme before any button can be clicked.
                statusBorder.Background = (SolidColorBrush)Resources["SuccessBg"];
                statusBorder.BorderBrush = (SolidColorBrush)Resources["SuccessBorder"];
                txtStatus.Foreground = (SolidColorBrush)Resources["SuccessFg"];
            }
            else
            {
                statusBorder.Background = (SolidColorBrush)Resources["DangerBg"];
                statusBorder.BorderBrush = (SolidColorBrush)Resources["DangerBorder"];
                txtStatus.Foreground = (SolidColorBrush)Resources["DangerFg"];
            }
        }

        /// <summary>
        /// Passes null as the second argument, alongside this control, to the shared help display.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e) => ScreenHelp.Show(this, null);

        /// <summary>
        /// The header close button and the OK button close the page in the same way.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => ClosePage();
        private void BtnOK_Click(object sender, RoutedEventArgs e) => ClosePage();

        /// <summary>
        /// Inside a desktop window, this asks the window to close its current page. Otherwise, if
        /// the parent is a ContentControl, clearing its Content removes this control. In any other
        /// host, nothing happens.
        /// </summary>
        private void ClosePage()
        {
            if (Window.GetWindow(this) is desktop hostWindow)
            {
                hostWindow.CloseCurrentPage();
                return;
            }

            if (Parent is ContentControl contentControl)
                contentControl.Content = null;
        }

        /// <summary>
        /// Both helpers parse strings such as "#0F172A" through ColorConverter, and an unparsable
        /// string throws. Brush creates a new brush on every call.
        /// </summary>
        private static SolidColorBrush Brush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
        private static Color Color(string hex) => (Color)ColorConverter.ConvertFromString(hex);
    }
}
