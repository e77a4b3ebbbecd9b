/*
 * Drives start-up from connection to main window. The constructor restores the language from the
 * registry and the server settings from the settings file. Once the window is loaded, ConnectAsync
 * creates the database if needed, loads the company row and then decides the license. Only a full
 * successful pass enables the sign-in button. Sign-in goes either through the password path
 * (LoginRules.Check plus failure counters in pass) or through Microsoft sign-in, and both end in
 * StartSession. StartSession fills the static App fields, loads permissions, opens the main window
 * and closes this one. Most of the state flows through static App fields and ReadOnlyGate, which
 * later windows read.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Models;
using Work_Hub.Services;

namespace Work_Hub
{
    /// <summary>
    /// نافذة الدخول: إعدادات الخادم (Bin\setting.dat)، إنشاء/ترقية قاعدة البيانات، بيانات الشركة،
    /// الاشتراك والترخيص، ثم الدخول من جدول pass وفتح النافذة الرئيسية.
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// The "lang" value under this key is read in the constructor and written back only by
        /// StartSession, so a language switched here is kept only after a successful sign-in.
        /// </summary>
        private const string RegSetting = "HKEY_CURRENT_USER\\Software\\Jalnetor\\Work_Hub_HR.13\\setting";
        private int _language;
        private Lics _lics;
        /// <summary>
        /// Created for each Microsoft sign-in attempt and cancelled when the window closes, so a
        /// pending browser sign-in does not outlive the window.
        /// </summary>
        private CancellationTokenSource? _ssoCts;

        /// <summary>
        /// Picks the Arabic text when _language is 0 and the English text otherwise.
        /// </summary>
        private string T(string ar, string en) => _language == 0 ? ar : en;

        public LoginWindow()
        {
            InitializeComponent();
            // A missing value or one that cannot be converted falls back to 1, which is English.
            try { _language = Convert.ToInt32(Registry.GetValue(RegSetting, "lang", 1) ?? 1); } catch { _language = 1; }
            App.Language = _language;
            App.paths = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
            // The four text boxes are filled from _lics. When no settings file exists, these
            // defaults only prefill the boxes, and Loaded opens the settings panel instead of
            // connecting.
            _lics = SettingsFile.Exists() ? SettingsFile.Read() : SettingsFile.CreateDefault(".", "sa", "", "Work_Hub");
            txtServer.Text = _lics.P1;
            txtDbUser.Text = _lics.P2;
            txtDbPass.Password = _lics.P3;
            txtDatabase.Text = _lics.P4;
            ApplyLanguage();
            // Connecting waits for Loaded, so the window is on screen before status text, errors
            // or the company setup dialog appear.
            Loaded += async (s, e) =>
            {
                if (SettingsFile.Exists()) await ConnectAsync();
                else ShowSettings(true);
            };
            Closed += (s, e) => _ssoCts?.Cancel();
        }

        // ─── الاتصال وقاعدة البيانات ───

        internal static string BuildConnectionString(string server, string user, string password, string database)
        {
            // A blank server becomes ".", and a null database name becomes empty. Callers pass
            // "master" to reach the server before the target database exists.
            var b = new SqlConnectionStringBuilder { DataSource = string.IsNullOrWhiteSpace(server) ? "." : server.Trim(), InitialCatalog = database?.Trim() ?? "", ConnectTimeout = 15 };
            // An empty user switches to Windows integrated security, and the password is then not
            // used.
            if (string.IsNullOrWhiteSpace(user)) b.IntegratedSecurity = true;
            else { b.UserID = user.Trim(); b.Password = password ?? ""; }
            return b.ConnectionString;
        }

        private async Task ConnectAsync()
        {
            // Both buttons are disabled while connecting. btnConnect is re-enabled in finally, but
            // btnLogin only after every step has succeeded.
            btnLogin.IsEnabled = false;
            btnConnect.IsEnabled = false;
            txtError.Text = "";
            SetStatus(T("جارٍ الاتصال بقاعدة البيانات وتجهيزها...", "Connecting to the database and preparing it..."));
            try
            {
                App.Settings = _lics;
                // These App fields are the shared connection settings. They are set before any
                // query, because DatabaseHelper and later windows read them.
                App.ServerName = App.SqlInstance = _lics.P1 ?? ".";
                App.DatabaseUser = _lics.P2 ?? "";
                App.DatabasePass = _lics.P3 ?? "";
                App.DatabaseName = string.IsNullOrWhiteSpace(_lics.P4) ? "Work_Hub" : _lics.P4.Trim();
                string cs = BuildConnectionString(App.ServerName, App.DatabaseUser, App.DatabasePass, App.DatabaseName);
                App.dbConns = App.ConnectionString = cs;
                DatabaseHelper.Initialize(cs);
                // Clears any read-only verdict from an earlier connect in the same window, so a
                // reconnect starts writable until CheckSubscriptionAsync decides again.
                ReadOnlyGate.Disable(); // يُعاد القرار عند كل دخول

                // The database and table creation runs off the UI thread, so the window stays
                // responsive during a slow server.
                await Task.Run(() =>
                {
                    // القاعدة نفسها تُنشأ إن لم تكن موجودة، ثم الجداول (CreateAllTables يضيف الناقص فقط)
                    using (var master = new SqlConnection(BuildConnectionString(App.ServerName, App.DatabaseUser, App.DatabasePass, "master")))
                    {
                        master.Open();
                        // CREATE DATABASE cannot take a parameter for the name, so the name is
                        // placed inside brackets with any ']' doubled. DB_ID gets the name as @n.
                        using var cmd = new SqlCommand($"IF DB_ID(@n) IS NULL EXEC(N'CREATE DATABASE [{App.DatabaseName.Replace("]", "]]")}]')", master);
                        cmd.Parameters.AddWithValue("@n", App.DatabaseName);
                        cmd.ExecuteNonQuery();
                    }
                    using var conn = new SqlConnection(cs);
                    conn.Open();
                    DatabaseCreator.CreateAllTables(conn);
                });

                // False means the company setup was cancelled or still left no row, and the window
                // has already been closed.
                if (!await LoadCompanyAsync()) return;
                await CheckSubscriptionAsync();
                ShowSettings(false);
                btnLogin.IsEnabled = true;
                txtUserName.Focus();
                // Started without waiting. ShowMicrosoftSignInAsync catches its own errors, so a
                // failure only hides the button.
                _ = ShowMicrosoftSignInAsync();
            }
            catch (Exception ex)
            {
                SetStatus("");
                txtError.Text = T("تعذّر الاتصال بقاعدة البيانات: ", "Could not connect to the database: ") + ex.Message;
                ShowSettings(true);
            }
            finally { btnConnect.IsEnabled = true; }
        }

        /// <summary>بيانات الشركة من company_info؛ أول تشغيل يفتح إعداد الشركة</summary>
        private async Task<bool> LoadCompanyAsync()
        {
            const string sql = "SELECT TOP 1 company_code, company_name_ar, ISNULL(company_name_en, '') AS company_name_en, " +
                               "ISNULL(subscription_plan, 'Free') AS subscription_plan, ISNULL(server_url, '') AS server_url, " +
                               "ISNULL(storage_url, '') AS storage_url FROM company_info";
            var dt = await DatabaseHelper.ExecuteQueryBg(sql);
            // With no company row, the setup dialog is shown. Cancelling it, or a table that is
            // still empty afterwards, closes the login window.
            if (dt.Rows.Count == 0)
            {
                SetStatus("");
                var setup = new Work_Hub.Windows.CompanySetupWindow();
                if (setup.ShowDialog() != true) { Close(); return false; }
                dt = await DatabaseHelper.ExecuteQueryBg(sql);
                if (dt.Rows.Count == 0) { Close(); return false; }
            }
            var r = dt.Rows[0];
            // The first company_code is stored as both the id and the code.
            App.CompanyId = App.CompanyCode = Convert.ToInt32(r["company_code"]);
            App.CompanyNameAr = r["company_name_ar"]?.ToString()?.Trim() ?? "";
            App.CompanyNameEn = r["company_name_en"]?.ToString()?.Trim() ?? "";
            // The Arabic name is used when the language is Arabic or when no English name exists.
            App.CurrentCompany = _language == 0 || App.CompanyNameEn.Length == 0 ? App.CompanyNameAr : App.CompanyNameEn;
            App.CurrentYear = DateTime.Today.Year.ToString();
            // This plan from the local table is provisional. CheckSubscriptionAsync replaces
            // App.SubscriptionPlan with the plan from the verdict.
            App.SubscriptionPlan = SubscriptionHelper.ParsePlan(r["subscription_plan"]?.ToString());
            ServerSyncHelper.SetServerUrls(r["server_url"]?.ToString(), r["storage_url"]?.ToString());
            lblCompany.Text = "🏢 " + App.CurrentCompany;
            return true;
        }

        /// <summary>
        /// الخطة والترخيص: من خادم الاشتراكات إن أجاب (ويُحفظ إطار الترخيص للعمل دون اتصال)،
        /// وإلا من الإطار المحفوظ مع عدّاد التشغيل دون اتصال. الاشتراك المنتهي بعد مهلة السماح = وضع الاستعلام فقط.
        /// </summary>
        private async Task CheckSubscriptionAsync()
        {
            SetStatus(T("جارٍ التحقق من الاشتراك...", "Checking the subscription..."));
            int co = App.CompanyId;
            // The columns come back in select order as f1 to f5: plan, end date, server date,
            // addons and employee limit. The text is PostgreSQL, and company_code is the int
            // company id placed directly into it.
            var query = MasterDb.QueryAsync(
                "SELECT COALESCE(subscription_plan,'Free'), COALESCE(TO_CHAR(subscription_end,'YYYY-MM-DD'),''), " +
                $"TO_CHAR(CURRENT_DATE,'YYYY-MM-DD'), COALESCE(addons,''), COALESCE(max_employees::text,'') FROM companies WHERE company_code = {co}", 5);
            // The query races a 10-second delay. If the delay finishes first, the result is
            // treated the same as a failed query and the offline path runs.
            bool answered = await Task.WhenAny(query, Task.Delay(TimeSpan.FromSeconds(10))) == query;
            var (ok, rows, _) = answered ? await query : (false, null, "");

            LoginRules.LicenseVerdict verdict;
            if (ok && rows != null && rows.Count > 0)
            {
                var row = rows[0];
                string plan = row.GetValueOrDefault("f1") ?? "Free";
                // An empty or unparsable end date becomes null, which DecideLicense treats as no
                // end.
                DateTime? end = DateTime.TryParse(row.GetValueOrDefault("f2"), System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var e) ? e.Date : null;
                // The server's date is preferred over the local clock, which is used only if the
                // server's date text cannot be parsed.
                DateTime today = DateTime.TryParse(row.GetValueOrDefault("f3"), System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var t) ? t.Date : DateTime.Today;
                // A missing end date is stored as DateTime.MaxValue.Date, which the offline path
                // turns back into null.
                LicenseCache.Write(co, plan, end ?? DateTime.MaxValue.Date, LicenseCache.DefaultGraceDays, today);
                // Reaching the server resets the offline start counter that limits later offline
                // runs.
                OfflineTracker.ResetCounter();
                AddonGate.SetFromServer(co, await AddonGate.ResolveActiveAsync(co, row.GetValueOrDefault("f4")));
                SubscriptionHelper.ApplyServerEmployeeLimit(row.GetValueOrDefault("f5"));
                App.AnnualOnly = false;
                // An answer from the server counts as verified, and offline use is allowed by
                // definition.
                verdict = LoginRules.DecideLicense(true, plan, end, LicenseCache.DefaultGraceDays, today, true);
            }
            else
            {
                var snap = LicenseCache.Read(co);
                // Each offline start is registered, and offline.Allowed says whether the counter
                // is still within its limit.
                var offline = OfflineTracker.RegisterOfflineStart();
                AddonGate.LoadCached(co);
                SubscriptionHelper.LoadEmployeeLimitFromLocal();
                App.AnnualOnly = snap.Valid && snap.AnnualOnly;
                // A valid snapshot is treated as verified, using its own plan, grace days and
                // EffectiveToday date. Without one the verdict is unverified, which always means
                // read-only.
                verdict = snap.Valid
                    ? LoginRules.DecideLicense(true, snap.Plan, snap.SubscriptionEnd == DateTime.MaxValue.Date ? null : snap.SubscriptionEnd,
                                               snap.GraceDays, LicenseCache.EffectiveToday(snap), offline.Allowed)
                    : LoginRules.DecideLicense(false, App.SubscriptionPlan.ToString(), null, 0, DateTime.Today, offline.Allowed);
            }

            // The verdict's plan replaces the provisional plan from company_info in both paths.
            App.SubscriptionPlan = verdict.Plan;
            if (verdict.ReadOnly)
            {
                // ReadOnlyGate is switched on with the reason in the current language. The message
                // stays in the status line, and sign-in is still allowed.
                ReadOnlyGate.Enable(T(verdict.ReasonAr, verdict.ReasonEn));
                SetStatus("⚠ " + T(verdict.ReasonAr + " — سيعمل البرنامج بوضع الاستعلام فقط", verdict.ReasonEn + " — the program will run in query-only mode"));
            }
            else if (verdict.DaysLeft < 0)
                SetStatus("⚠ " + T("انتهى الاشتراك، والبرنامج في مهلة السماح — جدّد الاشتراك", "The subscription has ended and the program is in its grace period — please renew"));
            else SetStatus("");
        }

        private async Task ShowMicrosoftSignInAsync()
        {
            // The button appears only when EntraSso reports that it is enabled. Any error hides
            // it.
            try { btnMicrosoft.Visibility = await EntraSso.IsEnabledAsync() ? Visibility.Visible : Visibility.Collapsed; }
            catch { btnMicrosoft.Visibility = Visibility.Collapsed; }
        }

        // ─── الدخول ───

        private static LoginRules.UserRow? LoadUser(string where, SqlParameter p)
        {
            // The caller supplies the WHERE text together with its single parameter: by name for a
            // password sign-in, or by code for a Microsoft sign-in.
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT TOP 1 code, name, ISNULL(lev, '') AS lev, pass, password_hash, password_salt, is_active, is_deleted, " +
                "locked_until, ISNULL(failed_login_count, 0) AS failed_login_count FROM pass WHERE " + where, p);
            if (dt.Rows.Count == 0) return null;
            var r = dt.Rows[0];
            return new LoginRules.UserRow
            {
                Code = Convert.ToInt32(r["code"]),
                Name = r["name"]?.ToString()?.Trim() ?? "",
                Lev = r["lev"]?.ToString()?.Trim() ?? "",
                LegacyPass = r["pass"] == DBNull.Value ? "" : r["pass"].ToString(),
                PasswordHash = r["password_hash"] == DBNull.Value ? null : r["password_hash"].ToString(),
                PasswordSalt = r["password_salt"] == DBNull.Value ? null : r["password_salt"].ToString(),
                IsActive = DatabaseHelper.ToBool(r["is_active"], true),
                IsDeleted = DatabaseHelper.ToBool(r["is_deleted"], false),
                LockedUntil = r["locked_until"] == DBNull.Value ? null : Convert.ToDateTime(r["locked_until"]),
                FailedCount = Convert.ToInt32(r["failed_login_count"])
            };
        }

        /// <summary>
        /// This is an async void handler, so every failure, including database errors, is caught
        /// here and shown in txtError.
        /// </summary>
        private async void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            txtError.Text = "";
            string name = txtUserName.Text.Trim();
            try
            {
                // An empty name skips the lookup. Check then returns EmptyUserName before it looks
                // at the null user.
                var user = name.Length == 0 ? null : LoadUser("name = @n", new SqlParameter("@n", name));
                var now = DateTime.Now;
                var result = LoginRules.Check(name, txtPassword.Password, user, now);
                // Only a wrong password updates the counters. An unknown, inactive or locked
                // account writes nothing, so a lock is not extended by further attempts.
                if (result == LoginRules.SignInResult.WrongPassword)
                {
                    // The user is not null here, because Check returns WrongPassword only after a
                    // user row was found.
                    var (failed, lockedUntil) = LoginRules.AfterFailure(user!.FailedCount, now);
                    using (ReadOnlyGate.SystemWrite())
                        DatabaseHelper.ExecuteNonQuery("UPDATE pass SET failed_login_count = @f, locked_until = @l WHERE code = @c",
                            new SqlParameter("@f", failed), new SqlParameter("@l", (object?)lockedUntil ?? DBNull.Value), new SqlParameter("@c", user.Code));
                }
                // The password box is cleared on every refusal, and the user name is kept.
                if (result != LoginRules.SignInResult.Ok)
                {
                    txtError.Text = LoginRules.Message(result, _language);
                    txtPassword.Clear();
                    return;
                }
                btnLogin.IsEnabled = false;
                // Even after a correct password, EntraSso may require Microsoft sign-in for this
                // account. It receives the user code and whether Lev is "0".
                if (await EntraSso.PasswordBlockedAsync(user!.Code.ToString(), user.Lev == "0"))
                {
                    txtError.Text = T("هذا الحساب يدخل بحساب Microsoft فقط", "This account signs in with Microsoft only");
                    btnLogin.IsEnabled = true;
                    return;
                }
                StartSession(user);
            }
            catch (Exception ex)
            {
                txtError.Text = ex.Message;
                btnLogin.IsEnabled = true;
            }
        }

        private async void BtnMicrosoft_Click(object sender, RoutedEventArgs e)
        {
            txtError.Text = "";
            btnMicrosoft.IsEnabled = false;
            SetStatus(T("أكمل الدخول بحساب Microsoft في المتصفح...", "Complete the Microsoft sign-in in your browser..."));
            try
            {
                _ssoCts = new CancellationTokenSource();
                var r = await EntraSso.SignInAsync(_ssoCts.Token);
                SetStatus("");
                if (!r.Ok) { txtError.Text = r.Error; return; }
                // The user is found by the code returned from the sign-in. A code that is not an
                // integer is reported as an unknown user.
                var user = int.TryParse(r.UserCode, out int code) ? LoadUser("code = @c", new SqlParameter("@c", code)) : null;
                // On this path only IsActive and IsDeleted are tested.
                if (user == null || !user.IsActive || user.IsDeleted)
                {
                    txtError.Text = LoginRules.Message(user == null ? LoginRules.SignInResult.UnknownUser : LoginRules.SignInResult.Inactive, _language);
                    return;
                }
                StartSession(user);
            }
            catch (Exception ex) { txtError.Text = ex.Message; }
            finally { btnMicrosoft.IsEnabled = true; }
        }

        /// <summary>الجلسة: المستخدم والصلاحيات واللغة والمزامنة، ثم النافذة الرئيسية</summary>
        private void StartSession(LoginRules.UserRow u)
        {
            // Any successful sign-in records the time and clears the failure count and the lock,
            // so a later wrong password starts counting from zero again.
            using (ReadOnlyGate.SystemWrite())
                DatabaseHelper.ExecuteNonQuery("UPDATE pass SET last_login_at = GETDATE(), failed_login_count = 0, locked_until = NULL WHERE code = @c",
                    new SqlParameter("@c", u.Code));
            App.UserCode = u.Code;
            App.UserName = u.Name;
            // The code is cast to short for the Pass model.
            App.CurrentUser = new Pass { Code = (short)u.Code, Name = u.Name, Lev = u.Lev };
            PermissionGate.Load(u.Code, App.CompanyId, u.Lev == "0");
            // The language is saved only here. A registry failure is ignored so that sign-in
            // continues.
            try { Registry.SetValue(RegSetting, "lang", _language, RegistryValueKind.DWord); } catch { }
            // A failure to start sync does not block the session.
            try { SyncEngine.Instance.Start(30, 5); } catch { }

            // The new window becomes Application.MainWindow and is shown before this one closes,
            // so the application keeps an open main window when the login window goes.
            var main = new desktop();
            Application.Current.MainWindow = main;
            main.Show();
            SessionManager.Initialize(main);
            Close();
        }

        // ─── إعدادات الخادم ───

        private void BtnSettings_Click(object sender, RoutedEventArgs e) => ShowSettings(panelSettings.Visibility != Visibility.Visible);

        /// <summary>
        /// The settings panel and the login panel are never visible at the same time.
        /// </summary>
        private void ShowSettings(bool show)
        {
            panelSettings.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            panelLogin.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The four boxes are copied into _lics and saved before connecting. If the save fails, the
        /// connection is not attempted.
        /// </summary>
        private async void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            _lics.P1 = txtServer.Text.Trim();
            _lics.P2 = txtDbUser.Text.Trim();
            _lics.P3 = txtDbPass.Password;
            _lics.P4 = txtDatabase.Text.Trim();
            // A failure to create the Bin folder is ignored here and shows up instead as a failed
            // SettingsFile.Write.
            try { Directory.CreateDirectory(Path.Combine(App.paths, "Bin")); } catch { }
            if (!SettingsFile.Write(_lics))
            {
                txtError.Text = T("تعذّر حفظ ملف الإعدادات", "Could not save the settings file");
                return;
            }
            await ConnectAsync();
        }

        // ─── الواجهة ───

        private void SetStatus(string text) => txtStatus.Text = text;

        private void ApplyLanguage()
        {
            // Arabic lays the window out right to left.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // The button shows the language it will switch to.
            txtLangBtn.Text = _language == 0 ? "EN" : "ع";
            txtHeaderTitle.Text = T("ورك هب", "Work Hub");
            txtHeaderSub.Text = T("تسجيل الدخول", "Sign in");
            lblUserName.Text = T("اسم المستخدم", "User name");
            lblPassword.Text = T("كلمة المرور", "Password");
            btnLogin.Content = T("دخول", "Sign in");
            btnMicrosoft.Content = T("الدخول بحساب Microsoft", "Sign in with Microsoft");
            btnSettings.ToolTip = T("إعدادات الخادم", "Server settings");
            lblSettingsTitle.Text = T("إعدادات خادم قاعدة البيانات", "Database server settings");
            lblServer.Text = T("الخادم", "Server");
            lblDatabase.Text = T("قاعدة البيانات", "Database");
            lblDbUser.Text = T("المستخدم (فارغ = دخول ويندوز)", "User (empty = Windows sign-in)");
            lblDbPass.Text = T("كلمة المرور", "Password");
            btnConnect.Content = T("حفظ واتصال", "Save and connect");
        }

        private void BtnLanguage_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between 0 (Arabic) and 1 (English). The company label is refreshed only once
            // a company has been loaded, which is when CompanyId is above 0.
            _language = _language == 0 ? 1 : 0;
            App.Language = _language;
            App.CurrentCompany = _language == 0 || App.CompanyNameEn.Length == 0 ? App.CompanyNameAr : App.CompanyNameEn;
            if (App.CompanyId > 0) lblCompany.Text = "🏢 " + App.CurrentCompany;
            ApplyLanguage();
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only while the left button is down, because WPF throws if it is
            // called otherwise.
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
    }
}
