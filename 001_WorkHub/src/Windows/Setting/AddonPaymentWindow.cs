/*
 * Sells an add-on subscription through a modal window: the customer picks monthly or annual
 * billing, sees the price breakdown, pays through a MyFatoorah payment link, and the add-on is
 * then recorded as active in the master database. The constructor builds the UI and computes the
 * first total. The pay button then moves through three states held in the invoice and paid fields:
 * create the link, check payment, and activate. A five-second timer polls the gateway until the
 * invoice is reported paid, failed or expired. Activation writes the subscription, a payment log
 * row and the company's add-on list, then refreshes AddonGate and closes with DialogResult true.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Windows.Setting
{
    /// <summary>
    /// شاشة الاشتراك فى إضافة (شهرى / سنوى) ودفع الفرق فقط.
    /// بعد الدفع (verify واقعى من MyFatoorah) تُفتح/تُمدّد company_addons فورًا عبر AddonGate.
    /// </summary>
    internal class AddonPaymentWindow : Window
    {
        /// <summary>
        /// Source of the add-on's names, key, tier number, monthly price and setup fee, all in QAR.
        /// </summary>
        private readonly CompanyProfilePage.AddonTier _tier;
        private readonly int _companyCode;
        private readonly string _companyName, _companyPhone;
        private readonly DateTime? _currentEnd;       // نهاية الاشتراك الحالية إن وُجد
        private readonly bool _setupPaid;             // هل سبق دفع رسوم التأسيس
        private readonly int _language;               // 0 AR / 1 EN
        private readonly bool _dark;
        private readonly string _currencyCode, _currencySymbol;
        private readonly double _currencyRate;        // معامل تحويل من QAR
        /// <summary>
        /// Accepted only in the range 1 to 12; any other value falls back to 11.
        /// </summary>
        private readonly int _annualMonths;           // الشهور المطلوبة للدفع (افتراضى 11)
        private readonly bool _annualOnly;            // هل الباقة لا تدعم الشهرى نهائيًا

        /// <summary>
        /// Starts true only for annual-only tiers, and the radio buttons' Checked handlers change
        /// it after that. It drives Months, NewEnd and the period code sent to the gateway and the
        /// database.
        /// </summary>
        private bool _annual;                         // وضع الفوترة المختار

        /// <summary>
        /// A non-empty value means a payment link already exists for this window, so the pay button
        /// checks its status instead of creating a new link.
        /// </summary>
        private string _invoiceId = "";
        private string _invoiceUrl = "";
        /// <summary>
        /// Once set, payment is treated as confirmed, and later clicks only retry activation
        /// instead of returning to the gateway.
        /// </summary>
        private bool _paid;
        /// <summary>
        /// Polls the gateway. It is stopped on paid, failed or expired status, after the attempt
        /// limit, and when the window closes.
        /// </summary>
        private DispatcherTimer? _pollTimer;

        // عناصر الـ UI
        private RadioButton _rbMonthly, _rbAnnual;
        private TextBlock _txtBreakdown, _txtTotal, _txtStatus, _txtLink;
        private Button _btnPay;

        private bool Ar => _language == 0;

        public AddonPaymentWindow(CompanyProfilePage.AddonTier tier, int companyCode,
                                  string companyName, string companyPhone,
                                  DateTime? currentEnd, bool setupPaid, int language, bool isDarkMode,
                                  string currencyCode, string currencySymbol, double currencyRate,
                                  int annualMonths, bool annualOnly)
        {
            _tier = tier;
            _companyCode = companyCode;
            _companyName = companyName ?? "";
            _companyPhone = companyPhone ?? "";
            _currentEnd = currentEnd;
            _setupPaid = setupPaid;
            _language = language;
            _dark = isDarkMode;
            // An empty currency code falls back to QAR, and a rate of zero or less becomes 1, so
            // prices are then shown unconverted.
            _currencyCode = string.IsNullOrWhiteSpace(currencyCode) ? "QAR" : currencyCode;
            _currencySymbol = currencySymbol ?? "";
            _currencyRate = currencyRate <= 0 ? 1.0 : currencyRate;
            _annualMonths = (annualMonths > 0 && annualMonths <= 12) ? annualMonths : 11;
            _annualOnly = annualOnly;

            // Annual-only tiers start in annual mode, because their monthly option is hidden and
            // can never be checked.
            _annual = annualOnly; // الباقة السنوية تُختار تلقائيًا

            Title = Ar ? "الاشتراك فى إضافة" : "Add-on subscription";
            Width = 480; SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            Background = B(_dark ? "#0F172A" : "#FFFFFF");
            FontFamily = new FontFamily("Segoe UI");

            Content = BuildUi();
            // Fills the breakdown for the initial billing mode, because the radio buttons' initial
            // IsChecked values are set before their handlers are attached.
            Recalc();

            // Stops the timer so that no further status checks or UI updates run after the window
            // has closed.
            Closed += (_, _) => _pollTimer?.Stop();
        }

        private UIElement BuildUi()
        {
            var root = new StackPanel { Margin = new Thickness(24, 20, 24, 20) };
            var fg = _dark ? "#E2E8F0" : "#0F172A";
            var mt = _dark ? "#94A3B8" : "#64748B";

            root.Children.Add(new TextBlock
            {
                Text = "📦 " + (Ar ? _tier.NameAr : _tier.NameEn),
                FontSize = 17, FontWeight = FontWeights.Bold, Foreground = B(fg)
            });
            root.Children.Add(new TextBlock
            {
                Text = Ar ? _tier.TierAr : _tier.TierEn,
                FontSize = 13, Foreground = B(mt), Margin = new Thickness(0, 2, 0, 14)
            });

            // The hint appears only when a current subscription end exists. NewEnd extends from
            // that end only while it is today or later.
            if (_currentEnd.HasValue)
            {
                root.Children.Add(new TextBlock
                {
                    Text = Ar ? $"المدة الجديدة تبدأ بعد انتهاء الحالية ({_currentEnd:yyyy/MM/dd})"
                              : $"The new period starts after the current one ends ({_currentEnd:yyyy/MM/dd})",
                    FontSize = 11.5, Foreground = B("#0369A1"), TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 0, 0, 10)
                });
            }

            // اختيار الشهرى / السنوى
            var perPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 12) };
            // IsChecked is set in the initializer before the Checked handlers are added, so no
            // Recalc runs during construction.
            _rbMonthly = new RadioButton { Content = Ar ? "شهرى" : "Monthly", GroupName = "per", IsChecked = !_annual,
                Foreground = B(fg), Margin = new Thickness(0, 0, 24, 0), FontSize = 13 };
            // With 12 billed months the label says plainly "12 months"; with fewer, for example
            // 11, it shows "pay 11 months for 12".
            _rbAnnual = new RadioButton { Content = _annualMonths >= 12 ? (Ar ? "سنوى (12 شهراً)" : "Annual (12 months)") : (Ar ? $"سنوى (ادفع {_annualMonths} أشهر عن 12)" : $"Annual (pay {_annualMonths} months for 12)"), GroupName = "per", IsChecked = _annual,
                Foreground = B(fg), FontSize = 13 };
            // Each choice rewrites the breakdown, the total and the validity date at once.
            _rbMonthly.Checked += (_, _) => { _annual = false; Recalc(); };
            _rbAnnual.Checked += (_, _) => { _annual = true; Recalc(); };
            if (_annualOnly) _rbMonthly.Visibility = System.Windows.Visibility.Collapsed;
            perPanel.Children.Add(_rbMonthly);
            perPanel.Children.Add(_rbAnnual);
            root.Children.Add(perPanel);

            // بطاقة الحساب
            var card = new Border
            {
                Background = B(_dark ? "#1E293B" : "#F8FAFC"), CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14, 10, 14, 10), Margin = new Thickness(0, 0, 0, 12)
            };
            var sp = new StackPanel();
            _txtBreakdown = new TextBlock { FontSize = 12.5, Foreground = B(mt), TextWrapping = TextWrapping.Wrap, LineHeight = 20 };
            _txtTotal = new TextBlock { FontSize = 18, FontWeight = FontWeights.Bold, Foreground = B(_dark ? "#60A5FA" : "#1E40AF"), Margin = new Thickness(0, 6, 0, 0) };
            sp.Children.Add(_txtBreakdown);
            sp.Children.Add(_txtTotal);
            card.Child = sp;
            root.Children.Add(card);

            _btnPay = new Button
            {
                Content = Ar ? "💳 ادفع الآن" : "💳 Pay now", Height = 38, FontSize = 14, FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.White, Background = B("#16A34A"), BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand
            };
            // The async handler lets the gateway and database calls run without blocking the UI
            // thread.
            _btnPay.Click += async (_, _) => await OnPayClickAsync();
            root.Children.Add(_btnPay);

            _txtStatus = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0), Foreground = B(mt) };
            root.Children.Add(_txtStatus);

            _txtLink = new TextBlock { FontSize = 11, TextWrapping = TextWrapping.Wrap, Foreground = B("#2563EB"), Cursor = Cursors.Hand, Visibility = System.Windows.Visibility.Collapsed, Margin = new Thickness(0, 6, 0, 0), TextDecorations = System.Windows.TextDecorations.Underline };
            // Lets the user reopen the payment page if the browser tab was closed. OpenUrl ignores
            // the call while no URL is stored.
            _txtLink.MouseLeftButtonDown += (_, _) => OpenUrl(_invoiceUrl);
            root.Children.Add(_txtLink);

            return root;
        }

        // ===== الحساب =====
        /// <summary>الشهور المدفوعة: الشهرى = 1، السنوى = الشهور المطلوبة (افتراضى 11 = تخفيض).</summary>
        private int Months => _annual ? _annualMonths : 1;

        /// <summary>رسوم التأسيس تُدفع مرة واحدة عند أول اشتراك.</summary>
        private int SetupQar => _setupPaid ? 0 : Math.Max(0, _tier.SetupQar);

        /// <summary>
        /// For example, a price of 100, annual mode with 11 months and an unpaid setup fee of 500
        /// gives 100 × 11 + 500 = 1600 QAR.
        /// </summary>
        private int TotalQar => _tier.PriceQar * Months + SetupQar;

        /// <summary>
        /// This converted amount is sent to the gateway and stored as the amount paid. It is
        /// rounded to 3 decimals for KWD, BHD and OMR and to 2 decimals otherwise.
        /// </summary>
        private decimal TotalConverted => Math.Round((decimal)TotalQar * (decimal)_currencyRate, ThreeDec ? 3 : 2);

        private bool ThreeDec => _currencyCode is "KWD" or "BHD" or "OMR";

        /// <summary>
        /// Annual mode always adds 12 months, even when fewer are billed. If the current end is 10
        /// days away, the new end is that day plus 12 months; if it has already passed, the new end
        /// is today plus 12 months.
        /// </summary>
        private DateTime NewEnd
        {
            get
            {
                var start = _currentEnd.HasValue && _currentEnd.Value.Date >= DateTime.Today
                    ? _currentEnd.Value.Date : DateTime.Today;
                return start.AddMonths(_annual ? 12 : 1);
            }
        }

        private string Money(decimal qar)
        {
            // Breakdown lines are rounded to whole units for two-decimal currencies, unlike
            // TotalConverted. With a rate of 0.274, a price of 100 shows as 27 here while the
            // total shows 27.40.
            decimal v = Math.Round(qar * (decimal)_currencyRate, ThreeDec ? 3 : 0);
            string num = ThreeDec ? v.ToString("F3", CultureInfo.InvariantCulture) : v.ToString("N0", CultureInfo.InvariantCulture);
            // In Arabic the symbol follows the number; in English it comes before it.
            return Ar ? num + " " + _currencySymbol : _currencySymbol + " " + num;
        }

        private void Recalc()
        {
            // Guards calls made before BuildUi has assigned the text blocks.
            if (_txtBreakdown == null) return;
            var sb = new StringBuilder();
            sb.AppendLine(Ar
                ? $"الاشتراك: {Money(_tier.PriceQar)} × {Months} {(Months == 1 ? "شهر" : "أشهر")} = {Money(_tier.PriceQar * Months)}"
                : $"Subscription: {Money(_tier.PriceQar)} × {Months} month{(Months == 1 ? "" : "s")} = {Money(_tier.PriceQar * Months)}");
            if (SetupQar > 0)
                sb.AppendLine(Ar ? "رسوم التأسيس والتدريب (مرة واحدة): " + Money(SetupQar)
                                 : "Setup & training (one time): " + Money(SetupQar));
            sb.Append(Ar ? $"صالح حتى: {NewEnd:yyyy/MM/dd}" : $"Valid until: {NewEnd:yyyy/MM/dd}");
            _txtBreakdown.Text = sb.ToString();

            decimal t = TotalConverted;
            // A whole total such as 1600 prints as "1,600". A fractional total prints with two
            // decimals. Three-decimal currencies always print three.
            string tn = ThreeDec ? t.ToString("F3", CultureInfo.InvariantCulture)
                      : (t == Math.Floor(t) ? t.ToString("N0", CultureInfo.InvariantCulture) : t.ToString("N2", CultureInfo.InvariantCulture));
            _txtTotal.Text = (Ar ? "الإجمالى: " : "Total: ") + (Ar ? tn + " " + _currencySymbol : _currencySymbol + " " + tn);
        }

        // ===== الدفع =====
        private async Task OnPayClickAsync()
        {
            // After a confirmed payment, the button only retries activation, so the customer is
            // never sent to pay twice.
            if (_paid) { await ActivateAsync(); return; }

            if (!string.IsNullOrEmpty(_invoiceId))
            {
                // An invoice already exists, so the button checks it once now instead of waiting
                // for the next timer tick.
                var s0 = await CheckPaymentStatusAsync(_invoiceId);
                if (s0 == "Paid") { _pollTimer?.Stop(); await OnPaidAsync(); return; }
                // Any status other than Paid simply reopens the payment page for the existing
                // invoice.
                OpenUrl(_invoiceUrl);
                return;
            }

            _btnPay.IsEnabled = false;
            // Billing choice is locked while a link is being created or is pending, so the amount
            // and period cannot drift from the invoice.
            _rbMonthly.IsEnabled = _rbAnnual.IsEnabled = false;
            SetStatus(Ar ? "⏳ جاري إنشاء رابط الدفع..." : "⏳ Creating payment link...", "#B45309");

            // The result is either the payment URL or an error message. The invoice id is stored
            // as a side effect of a successful call.
            var url = await SendPaymentLinkAsync(TotalConverted);
            // Text that does not start with http is treated as an error message and shown. The
            // controls are then unlocked for another attempt.
            if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                SetStatus(url, "#DC2626");
                _btnPay.IsEnabled = true;
                _rbMonthly.IsEnabled = _rbAnnual.IsEnabled = true;
                return;
            }

            _invoiceUrl = url;
            _txtLink.Text = url;
            _txtLink.Visibility = System.Windows.Visibility.Visible;
            SetStatus(Ar ? "✅ تم فتح صفحة الدفع — بعد الدفع سيتم التفعيل تلقائياً"
                         : "✅ Payment page opened — activation is automatic after payment", "#16A34A");
            OpenUrl(url);
            // Polling starts only after the invoice id and URL are both set.
            StartPolling();
        }

        private void StartPolling()
        {
            _btnPay.IsEnabled = true;
            _btnPay.Content = Ar ? "🔄 تحقق من الدفع" : "🔄 Check payment";

            int attempts = 0;
            _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            _pollTimer.Tick += async (_, _) =>
            {
                // After 1080 ticks at 5 seconds each, about 90 minutes, polling stops silently.
                // The button can still check the status by hand.
                if (++attempts > 1080) { _pollTimer.Stop(); return; }
                var s = await CheckPaymentStatusAsync(_invoiceId);
                // A status that is neither Paid, Failed nor Expired leaves the timer running. This
                // includes the Pending value returned on any request error.
                if (s == "Paid")
                {
                    _pollTimer.Stop();
                    await OnPaidAsync();
                }
                else if (s == "Failed" || s == "Expired")
                {
                    _pollTimer.Stop();
                    // Clearing the invoice makes the next click create a fresh link, and the
                    // billing choice is unlocked for it.
                    _invoiceId = ""; _invoiceUrl = "";
                    _txtLink.Visibility = System.Windows.Visibility.Collapsed;
                    SetStatus(Ar ? "❌ فشل الدفع أو انتهت صلاحية الرابط" : "❌ Payment failed or link expired", "#DC2626");
                    _btnPay.Content = Ar ? "💳 إعادة المحاولة" : "💳 Retry";
                    _rbMonthly.IsEnabled = _rbAnnual.IsEnabled = true;
                }
            };
            _pollTimer.Start();
        }

        private async Task OnPaidAsync()
        {
            // Stops a manual check and a timer tick that both see Paid from activating twice.
            if (_paid) return;
            _paid = true;
            await ActivateAsync();
        }

        /// <summary>
        /// التفعيل بعد الدفع المؤكد: UPSERT فى company_addons (تمديد من نهاية الحالى إن وُجد)
        /// + سجل دفع. يُحدَّث companies.addons من الخادم ثم تُحدَّث AddonGate فورًا.
        /// آمن لإعادة التشغيل (idempotent بالفاتورة).
        /// </summary>
        private async Task ActivateAsync()
        {
            _btnPay.IsEnabled = false;
            SetStatus(Ar ? "✅ تم الدفع — جاري تفعيل الإضافة..." : "✅ Paid — activating add-on...", "#16A34A");

            // Text values are escaped through Q because they are placed directly inside SQL string
            // literals.
            string key = Q(_tier.Key);
            string inv = Q(_invoiceId);
            string period = _annual ? "Y" : "M";
            string end = NewEnd.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            string paid = TotalConverted.ToString(CultureInfo.InvariantCulture);
            string cur = Q(_currencyCode);

            // The upsert relies on a unique key over company_code and addon_key. On renewal it
            // keeps the old start_date unless the previous end is missing or already past.
            string upsert = $@"INSERT INTO company_addons (company_code, addon_key, tier_no, status, period, start_date, end_date, price_qar, setup_paid, invoice_id, created_at, updated_at)
                VALUES ({_companyCode}, '{key}', {_tier.TierNo}, 'Active', '{period}', CURRENT_DATE, '{end}', {_tier.PriceQar}, TRUE, '{inv}', NOW(), NOW())
                ON CONFLICT (company_code, addon_key) DO UPDATE SET
                    tier_no = EXCLUDED.tier_no, status = 'Active', period = EXCLUDED.period,
                    start_date = CASE WHEN company_addons.end_date IS NULL OR company_addons.end_date < CURRENT_DATE THEN CURRENT_DATE ELSE company_addons.start_date END,
                    end_date = EXCLUDED.end_date, price_qar = EXCLUDED.price_qar, setup_paid = TRUE,
                    invoice_id = EXCLUDED.invoice_id, updated_at = NOW()";

            // NOT EXISTS on a non-empty invoice id keeps activation retries from logging the same
            // payment more than once.
            string payLog = $@"INSERT INTO addon_payments (company_code, addon_key, tier_no, period, months, amount_qar, setup_fee_qar, currency_code, amount_paid, invoice_id, paid_at)
                SELECT {_companyCode}, '{key}', {_tier.TierNo}, '{period}', {Months}, {_tier.PriceQar * Months}, {SetupQar}, '{cur}', {paid}, '{inv}', NOW()
                WHERE NOT EXISTS (SELECT 1 FROM addon_payments WHERE invoice_id = '{inv}' AND '{inv}' <> '')";

            // مرآة companies.addons
            string mirror = $@"UPDATE companies SET addons = (
                    SELECT COALESCE(string_agg(k, ',' ORDER BY k), '') FROM (
                        SELECT DISTINCT lower(trim(x)) AS k FROM unnest(string_to_array(COALESCE(companies.addons, ''), ',')) AS x
                        UNION SELECT '{key}') u
                    WHERE k <> '')
                WHERE company_code = {_companyCode}";

            // The three statements are handed over in a single call. Only its success flag and
            // error text are used here.
            var (ok, err) = await MasterDb.ExecuteAsync(upsert, payLog, mirror, "");
            if (!ok)
            {
                // الدفع خُصم فعلًا بفاتورة — التفعيل هو ما فشل.
                SetStatus(Ar ? $"⚠️ تم الدفع (فاتورة {_invoiceId}) لكن تعذّر تسجيل التفعيل: {err}\nاضغط «إعادة تسجيل التفعيل» — لن يُطلب دفع مرة أخرى."
                             : $"⚠️ Paid (invoice {_invoiceId}) but activation could not be saved: {err}\nPress \"Retry activation\" — you will not be charged again.", "#B45309");
                _btnPay.Content = Ar ? "🔁 إعادة تسجيل التفعيل" : "🔁 Retry activation";
                _btnPay.IsEnabled = true;  // الزر يصبح «إعادة تسجيل التفعيل» → ActivateAsync (لا يعيد بوابة الدفع لأن _paid=true)
                return;
            }

            // أعد قراءة الإضافات من الخادم ثم حدّث البوابة فورًا
            var (ls, lr, _) = await MasterDb.QueryAsync($"SELECT COALESCE(addons,'') FROM companies WHERE company_code = {_companyCode}", 1);
            // The value is read from column f1 of the first row. If the query fails or returns no
            // row, only this tier's key is passed to the gate.
            string serverVal = ls && lr != null && lr.Count > 0 && lr[0].TryGetValue("f1", out var v) ? (v ?? "") : _tier.Key;
            AddonGate.SetFromServer(_companyCode, serverVal);

            msgs.Show(Ar
                ? $"🎉 تم تفعيل «{_tier.NameAr}» حتى {NewEnd:yyyy/MM/dd}.\nأعد فتح البرنامج لتظهر قائمة الإضافة، وسجّل الخروج والدخول على الجوال لتظهر شاشاتها."
                : $"🎉 \"{_tier.NameEn}\" is active until {NewEnd:yyyy/MM/dd}.\nReopen the program to load its menu, and sign out/in on mobile to see its screens.");
            // Setting DialogResult lets the caller that opened the window know that activation
            // succeeded.
            DialogResult = true;
            Close();
        }

        // ===== MyFatoorah =====
        private async Task<string> SendPaymentLinkAsync(decimal amount)
        {
            try
            {
                // The same bearer token is used by the status check below.
                const string token = "YOUR_MYFATOORAH_API_TOKEN";

                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // The company code is appended to the name so the invoice can be matched to a
                // company on the gateway side.
                string customer = _companyName + " " + _companyCode;

                // InvoiceValue is already converted, and DisplayCurrencyIso gives the currency it
                // is in. The payment link expires 24 hours after creation.
                var payload = new
                {
                    CustomerName = customer,
                    NotificationOption = "LNK",
                    InvoiceValue = amount,
                    DisplayCurrencyIso = _currencyCode,
                    CallBackUrl = "https://payments.example/payment/success",
                    ErrorUrl = "https://payments.example/payment/error",
                    ExpiryDate = DateTime.Now.AddHours(24).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                    Language = Ar ? "ar" : "en",
                    MobileCountryCode = "+974",
                    CustomerMobile = _companyPhone,
                    CustomerReference = $"ADDON-{_tier.Key}-{_tier.TierNo}-{(_annual ? "Y" : "M")}"
                };

                var content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
                var response = await client.PostAsync("https://api-qa.myfatoorah.com/v2/SendPayment", content);
                var respJson = await response.Content.ReadAsStringAsync();

                // A non-success status returns the code and body as error text. The caller shows
                // that text because it does not start with http.
                if (!response.IsSuccessStatusCode)
                    return $"HTTP {(int)response.StatusCode}: {respJson}";

                var result = JsonSerializer.Deserialize<JsonElement>(respJson);

                if (result.TryGetProperty("Data", out var data))
                {
                    if (data.TryGetProperty("InvoiceId", out var invEl))
                        _invoiceId = invEl.GetRawText().Trim('"');

                    if (data.TryGetProperty("InvoiceURL", out var urlEl))
                        return urlEl.GetString() ?? "";
                }

                return (Ar ? "تعذّر قراءة رد بوابة الدفع: " : "Could not parse gateway response: ") + respJson;
            }
            catch (Exception ex)
            {
                // Exceptions, including timeouts, come back as ordinary error text instead of
                // propagating to the click handler.
                return (Ar ? "خطأ: " : "Error: ") + ex.Message;
            }
        }

        private static async Task<string> CheckPaymentStatusAsync(string invoiceId)
        {
            // Without an invoice id there is nothing to query, so the status is treated as still
            // pending.
            if (string.IsNullOrEmpty(invoiceId)) return "Pending";
            try
            {
                const string token = "YOUR_MYFATOORAH_API_TOKEN";

                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var body = new StringContent(
                    JsonSerializer.Serialize(new { Key = invoiceId, KeyType = "InvoiceId" }),
                    Encoding.UTF8, "application/json");

                var response = await client.PostAsync("https://api-qa.myfatoorah.com/v2/GetPaymentStatus", body);
                // HTTP errors, missing fields and exceptions all map to Pending. A failed check
                // therefore never resets the invoice; only an explicit Failed or Expired status
                // does.
                if (!response.IsSuccessStatusCode) return "Pending";

                var json = await response.Content.ReadAsStringAsync();
                var doc = JsonSerializer.Deserialize<JsonElement>(json);

                if (doc.TryGetProperty("Data", out var data) &&
                    data.TryGetProperty("InvoiceStatus", out var statusEl))
                    return statusEl.GetString() ?? "Pending";

                return "Pending";
            }
            catch { return "Pending"; }
        }

        // ===== مساعدات =====
        private static string Q(string s) => (s ?? "").Replace("'", "''");

        private static SolidColorBrush B(string hex) =>
            new((Color)ColorConverter.ConvertFromString(hex));

        private void SetStatus(string text, string color)
        {
            _txtStatus.Text = text;
            _txtStatus.Foreground = B(color);
        }

        private static void OpenUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return;
            // UseShellExecute hands the URL to the system's default handler. Failures are
            // swallowed, so a URL that cannot be opened leaves the window unchanged.
            try { Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true }); }
            catch { }
        }
    }
}
