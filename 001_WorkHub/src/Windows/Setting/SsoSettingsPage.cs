/*
 * Builds the administration page for Microsoft Entra ID sign-in. It has a form for the tenant,
 * client, secret, redirect URI, allowed domains and three switches, and below it a grid of Work
 * Hub users with their Microsoft account links. The constructor checks access, builds every
 * control once in code, and on Loaded reads the settings and then the user list through EntraSso.
 * Saving, testing, linking and unlinking each call EntraSso and then reload, so the form and grid
 * show what the server returned. _cfg keeps the last loaded settings for its HasSecret flag, and
 * _users backs the grid so a selected row maps back to its UserLink through a hidden code column.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Employee.EmployeePro;
using Work_Hub.Services;
using Work_Hub.Tools;
using static Work_Hub.Services.EntraSso;

namespace Work_Hub.Windows.Setting
{
    // إعداد الدخول عبر Microsoft Entra ID.
    public class SsoSettingsPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Module and Form identify this screen to PermissionGate, both for the access check in the
        /// constructor and for every CanEdit read.
        /// </summary>
        internal const string Module = "settings";
        private const string Form = "SsoSettingsForm";

        /// <summary>
        /// Read once from App.Language in the constructor; 0 selects Arabic text and a
        /// right-to-left layout, and any other value selects English.
        /// </summary>
        private readonly int _language;   // ثابت دائماً
        private bool Ar => _language == 0;

        private readonly Grid _root = new Grid();
        /// <summary>
        /// All four boxes come from Tb, so they stay left-to-right even when the page itself is
        /// right-to-left.
        /// </summary>
        private readonly TextBox _tTenant = Tb(), _tClient = Tb(), _tRedirect = Tb(), _tDomains = Tb();
        /// <summary>
        /// Cleared on every LoadCfg and read only by SaveCfg, so a blank box sends an empty secret
        /// alongside the HasSecret flag.
        /// </summary>
        private readonly PasswordBox _pSecret = new PasswordBox { Height = 30, VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
        private readonly CheckBox _cEnabled = new CheckBox(), _cAuto = new CheckBox(), _cEnforce = new CheckBox();
        private readonly TextBlock _lblSecret = new TextBlock { Foreground = Brushes.SlateGray, Margin = new Thickness(0, 2, 0, 0), TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock _lblCfg = L(), _lblUsers = L();
        /// <summary>
        /// Columns are generated from the DataTable that LoadUsers builds; the hidden "_code"
        /// column is dropped in Build.
        /// </summary>
        private readonly DataGrid _dg = new DataGrid { AutoGenerateColumns = true, IsReadOnly = true, CanUserAddRows = false, SelectionMode = DataGridSelectionMode.Single, SelectionUnit = DataGridSelectionUnit.FullRow, HeadersVisibility = DataGridHeadersVisibility.Column, RowHeight = 30, FontSize = 12.5, GridLinesVisibility = DataGridGridLinesVisibility.Horizontal, MinHeight = 260 };
        /// <summary>
        /// Holds the last successfully loaded settings; SaveCfg takes HasSecret from here rather
        /// than from the form.
        /// </summary>
        private Config _cfg = new Config();
        /// <summary>
        /// Replaced on each successful LoadUsers and searched by Sel to turn the selected grid row
        /// back into a UserLink.
        /// </summary>
        private List<UserLink> _users = new List<UserLink>();

        public SsoSettingsPage()
        {
            _language = App.Language;
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // If access is refused, construction stops here: nothing is built, no theme is applied
            // and no Loaded handler is attached, so the page stays empty.
            if (!PermissionGate.RequireAccess(this, Module, Form, autoClose: true)) return;
            Build();
            ApplyTheme(App.IsDarkMode);
            // Settings load before users. LoadCfg reports its failures in the label instead of
            // throwing, so the user list still loads when the settings read fails.
            Loaded += async (s, e) => { await LoadCfg(); await LoadUsers(); };
        }

        /// <summary>
        /// Evaluated on every access. Build reads it while creating buttons, and the grid's
        /// double-click handler reads it again at click time.
        /// </summary>
        private bool CanEdit => PermissionGate.CanEditScreen(Module, Form);

        /// <summary>
        /// Fixed size plus forced left-to-right; also reused for the UPN box in the link dialog.
        /// </summary>
        private static TextBox Tb() { var t = new TextBox { Height = 30, VerticalContentAlignment = System.Windows.VerticalAlignment.Center }; t.FlowDirection = FlowDirection.LeftToRight; return t; }
        private static TextBlock L() => new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
        /// <summary>
        /// The colour is a hex string parsed by BrushConverter, and the click handler is attached
        /// before the button is returned.
        /// </summary>
        private static Button Btn(string text, string color, RoutedEventHandler click)
        {
            var b = new Button { Content = text, Height = 32, MinWidth = 90, Margin = new Thickness(3, 2, 3, 2), Padding = new Thickness(10, 0, 10, 0),
                Foreground = Brushes.White, Background = (SolidColorBrush)new BrushConverter().ConvertFrom(color)!, BorderThickness = new Thickness(0),
                FontWeight = FontWeights.SemiBold, Cursor = Cursors.Hand };
            b.Click += click;
            return b;
        }
        /// <summary>
        /// Every status line goes through this: ok gives a dot in green, failure a warning sign in
        /// red, replacing any earlier text.
        /// </summary>
        private static void Msg(TextBlock l, string m, bool ok) { l.Text = (ok ? "● " : "⚠ ") + m; l.Foreground = ok ? Brushes.SeaGreen : Brushes.IndianRed; }

        private void Build()
        {
            // لا توسعة عمياء — عرض التمرير الأفقى تُديره Widen (مرة واحدة)
            _dg.AutoGeneratingColumn += (s, e) => { if (e.PropertyName.StartsWith("_")) e.Cancel = true; };
            // The handler above cancels any generated column whose property starts with an
            // underscore, which hides "_code"; any exception from Widen is swallowed so the page
            // still builds.
            try { ProHelp.Widen(_dg); } catch { }
            _cEnabled.Content  = Ar ? "تفعيل الدخول بحساب Microsoft" : "Enable Microsoft sign-in";
            _cAuto.Content     = Ar ? "ربط تلقائى عند تطابق البريد مع بريد المستخدم فى Work Hub (بريد واحد لمستخدم واحد فقط)" : "Link automatically when the email matches the Work Hub user's email (only if one user has it)";
            _cEnforce.Content  = Ar ? "إلزام: المستخدم المربوط لا يدخل بكلمة المرور (عدا مديرى النظام كمنفذ طوارئ)" : "Enforce: linked users cannot sign in with a password (except system admins, as a fallback)";

            var outer = new Border { Background = Brushes.White, CornerRadius = new CornerRadius(12), Padding = new Thickness(16), Margin = new Thickness(15) };
            var sv = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            var sp = new StackPanel();

            var head = new DockPanel();
            // The close button acts only when the hosting window is a desktop; in any other window
            // it does nothing.
            var close = Btn("✕", "#EF4444", (s, e) => { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); });
            close.MinWidth = 36; DockPanel.SetDock(close, Dock.Right); head.Children.Add(close);
            var help = Btn(Ar ? "❓ مساعدة" : "❓ Help", "#0EA5E9", (s, e) => ShowHelp());
            DockPanel.SetDock(help, Dock.Right); head.Children.Add(help);
            head.Children.Add(new TextBlock { Text = Ar ? "🪟 الدخول بحساب Microsoft (Entra ID)" : "🪟 Microsoft sign-in (Entra ID)", FontSize = 20, FontWeight = FontWeights.Bold, Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#1E293B")!, Margin = new Thickness(0, 0, 0, 8) });
            sp.Children.Add(head);

            // ===== إعداد التطبيق على Entra =====
            var grid = new Grid { Margin = new Thickness(0, 4, 0, 0) };
            // A fixed 210-pixel label column and a star column that gives editors the rest of the
            // width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(210) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            int row = 0;
            // Adds one auto-height row with the label in column 0 and the element in column 1,
            // then advances row, so the call order is the on-screen order.
            void Add(string label, UIElement el)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var lb = new TextBlock { Text = label, Margin = new Thickness(0, 7, 8, 3), TextWrapping = TextWrapping.Wrap };
                Grid.SetRow(lb, row); grid.Children.Add(lb);
                if (el is FrameworkElement fe) fe.Margin = new Thickness(0, 3, 0, 3);
                Grid.SetRow(el, row); Grid.SetColumn(el, 1); grid.Children.Add(el);
                row++;
            }
            Add(Ar ? "معرّف المستأجر (Directory / Tenant ID)" : "Directory (tenant) ID", _tTenant);
            Add(Ar ? "معرّف التطبيق (Application / Client ID)" : "Application (client) ID", _tClient);
            var secretPanel = new StackPanel();
            secretPanel.Children.Add(_pSecret);
            secretPanel.Children.Add(_lblSecret);
            Add(Ar ? "سر التطبيق (Client secret — Value)" : "Client secret (Value)", secretPanel);
            var redirectRow = new DockPanel();
            // Copies whatever the redirect box holds, edited or not; clipboard errors are ignored.
            var copyR = Btn(Ar ? "📋 نسخ" : "📋 Copy", "#2563EB", (s, e) => { try { Clipboard.SetText(_tRedirect.Text); } catch { } });
            DockPanel.SetDock(copyR, Dock.Right); redirectRow.Children.Add(copyR);
            redirectRow.Children.Add(_tRedirect);
            Add(Ar ? "عنوان العودة (Redirect URI — Web)" : "Redirect URI (Web)", redirectRow);
            Add(Ar ? "النطاقات المسموحة (اختيارى، مفصولة بفاصلة)" : "Allowed domains (optional, comma-separated)", _tDomains);
            // The three switches get empty labels because their text is their own Content.
            Add("", _cEnabled); Add("", _cAuto); Add("", _cEnforce);
            sp.Children.Add(grid);

            var row1 = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
            // Save is created only for editors; Test sign-in is always shown, even to read-only
            // users.
            if (CanEdit) row1.Children.Add(Btn(Ar ? "💾 حفظ الإعداد" : "💾 Save settings", "#16A34A", async (s, e) => await SaveCfg()));
            row1.Children.Add(Btn(Ar ? "🧪 تجربة الدخول" : "🧪 Test sign-in", "#7C3AED", async (s, e) => await TestSignIn()));
            sp.Children.Add(row1);
            sp.Children.Add(_lblCfg);

            // ===== المستخدمون المربوطون =====
            sp.Children.Add(new TextBlock { Text = Ar ? "ربط المستخدمين" : "User links", FontSize = 16, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 18, 0, 4) });
            sp.Children.Add(new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = Brushes.SlateGray, Text = Ar ? "اكتب حساب Microsoft لكل مستخدم (name@company.com). يكتمل الربط عند أول دخول ناجح بهذا الحساب، ولا يدخل بالحساب إلا المستخدم المربوط به." : "Enter each user's Microsoft account (name@company.com). The link is confirmed on the first successful sign-in with that account; only the linked user can sign in with it." });
            var row2 = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
            // The link and unlink buttons exist only for editors, while Refresh is always
            // available.
            if (CanEdit) row2.Children.Add(Btn(Ar ? "🔗 ربط بحساب Microsoft" : "🔗 Link a Microsoft account", "#2563EB", async (s, e) => await LinkDlg()));
            if (CanEdit) row2.Children.Add(Btn(Ar ? "✂️ إلغاء الربط" : "✂️ Unlink", "#DC2626", async (s, e) => await Unlink()));
            row2.Children.Add(Btn(Ar ? "🔄 تحديث" : "🔄 Refresh", "#64748B", async (s, e) => await LoadUsers()));
            sp.Children.Add(row2);
            sp.Children.Add(_dg);
            sp.Children.Add(_lblUsers);
            // A double-click opens the link dialog for the selected row, but only while the user
            // can still edit.
            _dg.MouseDoubleClick += async (s, e) => { if (CanEdit) await LinkDlg(); };

            sv.Content = sp;
            outer.Child = sv;
            _root.Children.Clear(); _root.Children.Add(outer);
            Content = _root;
            // For read-only users every form input is disabled after the layout is built.
            if (!CanEdit) foreach (var c in new Control[] { _tTenant, _tClient, _tRedirect, _tDomains, _pSecret, _cEnabled, _cAuto, _cEnforce }) c.IsEnabled = false;
        }

        // ===================== تحميل / حفظ الإعداد =====================
        private async Task LoadCfg()
        {
            // On failure the form, _cfg and the secret note keep their previous values.
            var (ok, c, err) = await EntraSso.LoadAsync();
            if (!ok) { Msg(_lblCfg, (Ar ? "تعذّر القراءة من السيرفر: " : "Could not read from the server: ") + err, false); return; }
            _cfg = c;
            _tTenant.Text = c.Tenant; _tClient.Text = c.Client; _tRedirect.Text = c.Redirect; _tDomains.Text = c.Domains;
            _cEnabled.IsChecked = c.Enabled; _cAuto.IsChecked = c.AutoEmail; _cEnforce.IsChecked = c.Enforce;
            // The secret box is emptied on every load, including the reload after a save, so an
            // entered secret never stays on screen.
            _pSecret.Password = "";
            _lblSecret.Text = c.HasSecret
                ? (Ar ? "✓ السر محفوظ على السيرفر ولا يُعرض. اتركه فارغاً للإبقاء عليه، أو اكتب سراً جديداً لاستبداله."
                       : "✓ The secret is stored on the server and never shown. Leave empty to keep it, or type a new one to replace it.")
                : (Ar ? "لم يُحفظ سر بعد." : "No secret saved yet.");
            // An empty UpdatedAt means "not configured yet"; otherwise the label shows the
            // timestamp and UpdatedBy, e.g. "Last changed: <time> — <user>".
            Msg(_lblCfg, c.UpdatedAt.Length > 0
                ? (Ar ? "آخر تعديل: " + c.UpdatedAt + " — " + c.UpdatedBy : "Last changed: " + c.UpdatedAt + " — " + c.UpdatedBy)
                : (Ar ? "لم يُعَدّ بعد." : "Not configured yet."), true);
        }
        private async Task SaveCfg()
        {
            // Builds the settings from the form; null text becomes "", and a checkbox counts only
            // when explicitly checked.
            var c = new Config
            {
                Tenant = _tTenant.Text ?? "", Client = _tClient.Text ?? "", Redirect = _tRedirect.Text ?? "", Domains = _tDomains.Text ?? "",
                Enabled = _cEnabled.IsChecked == true, AutoEmail = _cAuto.IsChecked == true, Enforce = _cEnforce.IsChecked == true,
                HasSecret = _cfg.HasSecret,
            };
            // Asks for confirmation only when Enforce is ticked; declining returns without saving
            // anything.
            if (c.Enforce && !msk_ask.Show(Ar
                    ? "مع الإلزام لن يدخل المستخدمون المربوطون بكلمة المرور. تأكد أن الدخول بحساب Microsoft يعمل (زر التجربة) قبل التفعيل. متابعة؟"
                    : "With enforcement, linked users cannot sign in with a password. Make sure Microsoft sign-in works (Test button) first. Continue?"))
                return;
            // The secret travels as a separate argument, not inside Config.
            var (ok, err) = await EntraSso.SaveAsync(c, _pSecret.Password);
            if (!ok) { Msg(_lblCfg, err, false); return; }
            // The reload writes its own status to _lblCfg, so the "saved" message must come after
            // it or it would be overwritten.
            await LoadCfg();
            Msg(_lblCfg, Ar ? "✅ حُفظ الإعداد" : "✅ Settings saved", true);
        }

        private async Task TestSignIn()
        {
            // The waiting message is shown before the call, which lasts as long as the browser
            // sign-in; CancellationToken.None means this page cannot cancel it.
            Msg(_lblCfg, Ar ? "⏳ أكمل الدخول فى المتصفح… (احفظ الإعداد أولاً)" : "⏳ Complete the sign-in in the browser… (save the settings first)", true);
            var r = await EntraSso.SignInAsync(System.Threading.CancellationToken.None);
            if (r.Ok) Msg(_lblCfg, Ar ? $"✅ نجح الدخول: {r.Upn} ⇐ مستخدم Work Hub «{r.UserName}»" : $"✅ Sign-in worked: {r.Upn} ⇒ Work Hub user «{r.UserName}»", true);
            else Msg(_lblCfg, r.Error, false);
            // Users are reloaded whether or not the test succeeded, so a link confirmed by this
            // sign-in shows up in the grid.
            await LoadUsers();
        }

        // ===================== المستخدمون =====================
        private async Task LoadUsers()
        {
            // On failure the grid and _users keep their previous contents.
            var (ok, list, err) = await EntraSso.UsersAsync();
            if (!ok) { Msg(_lblUsers, (Ar ? "تعذّر التحميل: " : "Could not load: ") + err, false); return; }
            _users = list;
            var dt = new System.Data.DataTable();
            // Visible headers change with the language, so the code is also stored under the fixed
            // name "_code", which Sel reads; the Code column shows the same value.
            dt.Columns.Add("_code");
            foreach (var h in Ar ? new[] { "الكود", "المستخدم", "البريد فى Work Hub", "حساب Microsoft", "حالة الربط", "آخر دخول بـ Microsoft", "ملاحظات" }
                                 : new[] { "Code", "User", "Work Hub email", "Microsoft account", "Link status", "Last Microsoft sign-in", "Notes" })
                dt.Columns.Add(h);
            // Link status is "—" when Upn is empty, otherwise Confirmed or Awaiting. Notes joins
            // only the non-empty flags with " · ", e.g. an inactive admin gives "Disabled ·
            // Admin", and an active non-admin linked by hand gives an empty cell.
            foreach (var u in list)
                dt.Rows.Add(u.Code, u.Code, u.Name, u.Email, u.Upn, u.Upn.Length == 0 ? (Ar ? "—" : "—") : (u.Confirmed ? (Ar ? "✅ مؤكَّد" : "✅ Confirmed") : (Ar ? "⏳ بانتظار أول دخول" : "⏳ Awaiting first sign-in")), u.LastLogin,
                    string.Join(" · ", new[] { u.Active ? "" : (Ar ? "معطّل" : "Disabled"), u.Admin ? (Ar ? "مدير نظام" : "Admin") : "", u.LinkedBy == "auto-email" ? (Ar ? "ربط تلقائى" : "Auto-linked") : "" }.Where(x => x.Length > 0)));
            _dg.ItemsSource = dt.DefaultView;
            // linked counts users with a non-empty Upn; conf counts the Confirmed flag on its own.
            int linked = list.Count(x => x.Upn.Length > 0), conf = list.Count(x => x.Confirmed);
            Msg(_lblUsers, Ar ? $"{list.Count} مستخدم · مربوط {linked} · مؤكَّد {conf}" : $"{list.Count} user(s) · linked {linked} · confirmed {conf}", true);
        }

        private UserLink? Sel()
        {
            // Returns null when no row is selected, or when no user in _users has that row's code.
            if (_dg.SelectedItem is not System.Data.DataRowView r) return null;
            return _users.FirstOrDefault(x => x.Code == r["_code"]?.ToString());
        }

        private async Task LinkDlg()
        {
            var u = Sel(); if (u == null) { Msg(_lblUsers, Ar ? "اختر مستخدماً" : "Select a user", false); return; }
            // The dialog copies this page's FlowDirection so Arabic runs right-to-left there too.
            var win = new Window { Title = (Ar ? "🔗 ربط " : "🔗 Link ") + u.Name, Width = 480, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize, FlowDirection = FlowDirection };
            try { win.Owner = Window.GetWindow(this); } catch { }
            var sp = new StackPanel { Margin = new Thickness(16) };
            sp.Children.Add(new TextBlock { Text = Ar ? "حساب Microsoft (UPN)" : "Microsoft account (UPN)", Margin = new Thickness(0, 0, 0, 4) });
            // Prefilled with the existing UPN, or with the Work Hub email when the user has no
            // link yet.
            var tb = Tb(); tb.Text = u.Upn.Length > 0 ? u.Upn : u.Email; sp.Children.Add(tb);
            var msg = L(); sp.Children.Add(msg);
            var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            // On a failed save the error is shown inside the dialog and it stays open; only
            // success closes it.
            row.Children.Add(Btn(Ar ? "💾 حفظ" : "💾 Save", "#16A34A", async (s, e) => { var (ok, err) = await EntraSso.LinkAsync(u.Code, tb.Text ?? ""); if (!ok) { Msg(msg, err, false); return; } win.Close(); }));
            row.Children.Add(Btn(Ar ? "إلغاء" : "Cancel", "#64748B", (s, e) => win.Close()));
            sp.Children.Add(row);
            win.Content = sp;
            // ShowDialog blocks until the dialog closes, and the list is reloaded afterwards
            // whether the user saved or cancelled.
            win.ShowDialog();
            await LoadUsers();
        }

        private async Task Unlink()
        {
            // Requires a selected user who actually has a Microsoft account; an unlinked row gets
            // the same prompt as no selection.
            var u = Sel(); if (u == null || u.Upn.Length == 0) { Msg(_lblUsers, Ar ? "اختر مستخدماً مربوطاً" : "Select a linked user", false); return; }
            // Declining the confirmation returns without calling the server.
            if (!msk_ask.Show(Ar ? $"إلغاء ربط «{u.Name}» بحساب {u.Upn}؟" : $"Unlink «{u.Name}» from {u.Upn}?")) return;
            // On failure the error is shown and the list is not reloaded.
            var (ok, err) = await EntraSso.UnlinkAsync(u.Code);
            if (!ok) { Msg(_lblUsers, err, false); return; }
            await LoadUsers();
        }

        private void ShowHelp()
        {
            // Each pair is a section title and its body text, in the page's language.
            var rows = Ar
                ? new List<(string, string)> {
                    ("ما هذه الشاشة؟", "تتيح لمستخدمى Work Hub الدخول بحساب Microsoft الخاص بالشركة (Entra ID) من الديسكتوب والنسخة الويب، بدل كلمة مرور Work Hub أو بجانبها."),
                    ("تسجيل التطبيق فى Entra", "فى بوابة Azure: App registrations ← New registration ← حسابات هذه المؤسسة فقط ← Redirect URI من نوع Web = «عنوان العودة» الظاهر هنا. ثم Certificates & secrets ← New client secret وانسخ قيمة Value. الصلاحيات المطلوبة: openid و profile و email (الافتراضية)."),
                    ("السر", "يُحفظ سر التطبيق على سيرفر الشركة فقط ولا يُعرض أو يُنزَّل على الأجهزة. عند انتهاء صلاحيته فى Azure اكتب سراً جديداً واحفظ."),
                    ("الربط", "اكتب حساب Microsoft لكل مستخدم؛ يكتمل الربط عند أول دخول ناجح. أو فعّل «الربط التلقائى بالبريد» ليُربط المستخدم الذى بريده فى Work Hub يطابق حسابه. الحساب غير المربوط لا يدخل."),
                    ("الإلزام", "عند التفعيل لا يدخل المستخدم المربوط بكلمة المرور؛ يبقى مديرو النظام قادرين على الدخول بكلمة المرور كمنفذ طوارئ. يُفحص الإلزام من السيرفر عند الدخول؛ إن لم يتوفر اتصال تُقبل كلمة المرور على الديسكتوب."),
                    ("الأمان", "البوابة هى التى تكلّم Microsoft (Authorization Code + PKCE)، وتتحقق من المستأجر والتطبيق والـ nonce والصلاحية، وتُستهلك كل محاولة دخول مرة واحدة خلال 10 دقائق."),
                  }
                : new List<(string, string)> {
                    ("What is this screen?", "Lets Work Hub users sign in with their company Microsoft account (Entra ID) on the desktop and the web app, instead of or alongside the Work Hub password."),
                    ("Register the app in Entra", "In the Azure portal: App registrations → New registration → accounts in this organisation only → Redirect URI of type Web = the «Redirect URI» shown here. Then Certificates & secrets → New client secret and copy its Value. Permissions: openid, profile and email (the defaults)."),
                    ("Secret", "The client secret is stored on the company server only and is never shown or downloaded to devices. When it expires in Azure, type a new one and save."),
                    ("Links", "Enter each user's Microsoft account; the link is confirmed on the first successful sign-in. Or enable «link automatically by email» so a user whose Work Hub email matches the account is linked. Unlinked accounts cannot sign in."),
                    ("Enforcement", "When on, linked users cannot sign in with a password; system admins still can, as a fallback. Enforcement is checked on the server at sign-in; without a connection the desktop accepts the password."),
                    ("Security", "The gateway talks to Microsoft (Authorization Code + PKCE), checks the tenant, application, nonce and expiry, and each sign-in attempt can be used once within 10 minutes."),
                  };
            // Receives the language, a localized title, an icon, an accent colour and the rows.
            var w = new InfoHelpWindow(_language, Ar ? "الدخول بحساب Microsoft" : "Microsoft sign-in", "🪟", "#2563EB", rows, false);
            // Owner is set when the host window can be found; errors are ignored and the dialog
            // still opens.
            try { w.Owner = Window.GetWindow(this); } catch { }
            w.ShowDialog();
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Only the root background follows the theme; the inner border keeps its white
            // background in both modes.
            _root.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(isDarkMode ? "#0F172A" : "#F1F5F9")!;
        }
    }
}
