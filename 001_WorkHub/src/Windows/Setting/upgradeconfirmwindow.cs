/*
 * Runs a WPF dialog where a company chooses how to move to a new plan or renew it: spend only the
 * credit left on the current plan, or add that credit to a paid month or a paid year. The
 * constructor picks an initial currency and fills the form, and the Loaded handler later replaces
 * the currency with one found from the machine's IP country and recomputes. Picking an option goes
 * through SetOption, which restyles the cards and rebuilds the price text. A paid option asks the
 * payment gateway for an invoice link, opens it, and then polls its status on a timer. Once credit
 * alone is chosen or payment is confirmed, the company row on the sync server gets the new plan
 * and end date.
 */
#pragma warning disable CS1591

namespace Work_Hub.Windows.Setting {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Text.Json;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using Tools;

    /// <summary>
    /// UpgradeConfirmWindow
    /// </summary>
    public partial class UpgradeConfirmWindow : Window {
        /// <summary>
        /// Gateway endpoints for creating an invoice link and for reading its status. Both calls
        /// send ApiToken as a Bearer token and ask for a JSON reply.
        /// </summary>
        internal const string ApiUrl = "https://api-qa.myfatoorah.com/v2/SendPayment";
        internal const string StatusApiUrl = "https://api-qa.myfatoorah.com/v2/GetPaymentStatus";
        internal const string ApiToken = "YOUR_MYFATOORAH_API_TOKEN";
        private readonly string _companyName;
        private readonly string _companyPhone;
        private readonly string _currentPlan;
        private readonly string _newPlan;
        private readonly int _newPriceQar;
        private readonly DateTime _subStart;
        private readonly DateTime _subEnd;
        private readonly int _companyCode;
        private readonly int _language;
        private readonly bool _isDarkMode;
        private string _currencySymbol;
        private string _currencyCode;
        private double _currencyRate;
        private int _curDec;
        /// <summary>
        /// Number of monthly prices charged for a year. _monthsSaved derives the free months from
        /// it, so the default of 10 gives 2.
        /// </summary>
        private readonly int _annualMonths;
        private readonly bool _annualOnly;
        private int _monthsSaved {
            get {
                return 12 - _annualMonths;
            }
        }
        /// <summary>
        /// Chosen option: 0 = credit only, 1 = credit plus 30 paid days, 2 = credit plus 365 paid
        /// days. BtnPay_Click and OnPaymentSuccessAsync branch on it.
        /// </summary>
        private int _selectedOption;
        /// <summary>
        /// Amount charged in the display currency, set by UpdatePriceBreakdown and passed to
        /// SendPaymentLinkAsync. It is 0 for credit only.
        /// </summary>
        private decimal _finalAmount;
        /// <summary>
        /// Value of the days left on the current plan, in the same units as the plan prices (before
        /// the currency rate is applied).
        /// </summary>
        private decimal _creditAmount;
        /// <summary>
        /// Days of the new plan that _creditAmount buys. It is added to every option's end date,
        /// and 0 disables the credit-only card.
        /// </summary>
        private int _creditDays;
        /// <summary>
        /// Set as a side effect of SendPaymentLinkAsync. Polling looks the status up by this id, so
        /// it has to be filled before StartPaymentPolling runs.
        /// </summary>
        private string _invoiceId = "";
        private string _invoiceUrl = "";
        /// <summary>
        /// Created again on each successful payment-link request. BtnClose_Click stops it, so no
        /// poll fires after the window closes.
        /// </summary>
        private DispatcherTimer _pollTimer;

        /// <summary>
        /// The currency values passed in are replaced at once by what CurrencyService returns for
        /// currencyCode. The other three parameters only feed that lookup.
        /// </summary>
        public UpgradeConfirmWindow(
            string companyName, string companyPhone,
            string currentPlan, string newPlan, int newPriceQar,
            DateTime subStart, DateTime subEnd,
            int companyCode, int language, bool isDarkMode,
            string currencyCode = "QAR", string currencySymbol = "ر.ق", double currencyRate = 1.0,
            int annualMonths = 10, bool annualOnly = false)
        {
            InitializeComponent();
            _companyName = companyName; _companyPhone = companyPhone;
            _currentPlan = currentPlan; _newPlan = newPlan; _newPriceQar = newPriceQar;
            _subStart = subStart; _subEnd = subEnd;
            _companyCode = companyCode; _language = language; _isDarkMode = isDarkMode;
            _currencyCode = currencyCode; _currencySymbol = currencySymbol;
            _currencyRate = currencyRate;
            _annualMonths = annualMonths;
            _annualOnly = annualOnly;
            // Only the ISO code taken from the arguments reaches this lookup. The symbol, rate and
            // decimal count all come from the service's entry.
            var cur = Services.CurrencyService.ForCurrency(_currencyCode);
            _currencyCode = cur.Iso; _currencySymbol = cur.Symbol; _currencyRate = cur.Rate;
            _curDec = cur.Decimals;
            // ApplyLanguage runs before InitData, so InitData's renewal title and the button text
            // set by UpdatePriceBreakdown replace the defaults ApplyLanguage sets.
            ApplyTheme(); ApplyLanguage(); InitData();
            // After the window loads, the currency data is loaded and the currency may change to
            // match the IP country. Credit and breakdown are then recomputed so all amounts use
            // the final rate and symbol.
            Loaded += async (_, _) => { await Services.CurrencyService.EnsureAndLoadAsync(); await DetectCurrencyAsync(); CalculateCredit(); UpdatePriceBreakdown(); };
        }

        /// <summary>
        /// Asks an IP geolocation service for a country code, giving up after 5 seconds. Any
        /// network or parse error is swallowed and leaves the code empty.
        /// </summary>
        private async System.Threading.Tasks.Task DetectCurrencyAsync()
        {
            string cc = "";
            try
            {
                using var http = new HttpClient(); http.Timeout = TimeSpan.FromSeconds(5);
                var ipResp = await http.GetStringAsync("https://ipapi.co/json/");
                using var ipDoc = System.Text.Json.JsonDocument.Parse(ipResp);
                if (ipDoc.RootElement.TryGetProperty("country_code", out var ccEl)) cc = ccEl.GetString()?.ToUpperInvariant() ?? "";
            }
            catch { }
            // An empty country code falls back to the currency already chosen, so a failed lookup
            // keeps the constructor's currency.
            var cur = !string.IsNullOrEmpty(cc) ? Services.CurrencyService.ForCountry(cc) : Services.CurrencyService.ForCurrency(_currencyCode);
            _currencyCode = cur.Iso; _currencySymbol = cur.Symbol; _currencyRate = cur.Rate; _curDec = cur.Decimals;
        }
        /// <summary>
        /// Fills the plan labels, computes the credit and picks the starting option. Credit-only is
        /// preselected when there are credit days, otherwise monthly or, for annual-only, yearly.
        /// </summary>
        private void InitData()
        {
            txtCurrentPlan.Text = _currentPlan;
            txtNewPlan.Text = _newPlan;

            // A case-insensitive match of current and new plan names means a renewal. The title
            // and the current-plan label change to renewal wording.
            if (_currentPlan.ToLower() == _newPlan.ToLower())
            {
                txtTitle.Text = _language == 0 ? "تجديد الاشتراك" : "Renew Subscription";
                txtCurrentPlan.Text = _language == 0 ? "تمديد خطة" : "Extend plan";
                txtNewPlan.Foreground = ToBrush("#16A34A");
            }

            CalculateCredit();
            if (_annualOnly) cardCreditMonthly.Visibility = Visibility.Collapsed;

            // With no credit days the credit-only card is greyed out and gets a plain cursor. It
            // cannot be preselected here, but its click handler is still wired.
            if (_creditDays == 0)
            {
                cardCreditOnly.IsEnabled = false;
                cardCreditOnly.Opacity = 0.4;
                cardCreditOnly.Cursor = System.Windows.Input.Cursors.Arrow;
                // SetOption also maps 1 to 2 when annual-only, so the ternary and that remap
                // agree.
                SetOption(_annualOnly ? 2 : 1); // select annual or monthly
            }
            else
            {
                SetOption(0);
            }
        }

        /// <summary>
        /// Converts the days left on the current subscription into days of the new plan. For
        /// example, "basic" (189) with 45 days left gives 45/30 = 1.5 months, so the credit is
        /// 283.5. At a new price of 389 that is 283.5/389 × 30 ≈ 21.86, floored to 21 days.
        /// </summary>
        private void CalculateCredit()
        {
            int currentPrice = GetPlanPrice(_currentPlan);
            // Days already past are clamped to 0, so an expired subscription yields no credit.
            // Every month counts as 30 days.
            decimal remainingMonths = Math.Max(0, (_subEnd.Date - DateTime.Now.Date).Days) / 30.0m;
            _creditAmount = Math.Round(remainingMonths * currentPrice, 2);

            // A new price of 0 is guarded here, giving 0 credit days instead of dividing by zero.
            // An unknown current plan name prices at 0 in GetPlanPrice and also gives 0 credit.
            decimal newMonthlyPrice = _newPriceQar > 0 ? _creditAmount / _newPriceQar : 0;
            _creditDays = (int)Math.Floor(newMonthlyPrice * 30);

            // The credit panel shows only when the credit buys at least one whole day. A small
            // credit that floors to 0 days stays hidden.
            if (_creditAmount > 0 && _creditDays > 0)
            {
                panelCredit.Visibility = Visibility.Visible;
                // The credit is computed in base price units and converted with the current rate
                // only for display.
                decimal creditLocal = Math.Round(_creditAmount * (decimal)_currencyRate, 2);
                txtCreditAmount.Text = FormatAmount(creditLocal, _currencySymbol);
                txtCreditEquiv.Text = _language == 0
                    ? $"يعادل {_creditDays} يوم من خطة {_newPlan}"
                    : $"Equals {_creditDays} days of {_newPlan} plan";
            }
            else
            {
                panelCredit.Visibility = Visibility.Collapsed;
            }
        }

        // ==================== SELECTION & CARD CLICKS ====================

        private void SetOption(int option)
        {
            // Annual-only windows never select the monthly card, even when a caller asks for it.
            // Option 1 is redirected to the yearly card.
            if (_annualOnly && option == 1) option = 2; // skip monthly, go annual
            _selectedOption = option;
            ResetCard(cardCreditOnly, radioCreditOnly);
            ResetCard(cardCreditMonthly, radioCreditMonthly);
            ResetCard(cardCreditYearly, radioCreditYearly);

            switch (option)
            {
                case 0: SelectCard(cardCreditOnly, radioCreditOnly); break;
                case 1: SelectCard(cardCreditMonthly, radioCreditMonthly); break;
                case 2: SelectCard(cardCreditYearly, radioCreditYearly); break;
            }
            UpdatePriceBreakdown();
        }

        /// <summary>
        /// Unselected card style. Colours follow the dark or light theme fixed at construction.
        /// </summary>
        private void ResetCard(Border card, Ellipse radio)
        {
            card.BorderThickness = new Thickness(1);
            card.BorderBrush = ToBrush(_isDarkMode ? "#334155" : "#E2E8F0");
            card.Background = ToBrush(_isDarkMode ? "#1E293B" : "#F8FAFC");
            radio.Stroke = ToBrush(_isDarkMode ? "#475569" : "#CBD5E1");
            radio.Fill = Brushes.Transparent;
        }

        /// <summary>
        /// Selected card style: thicker border, and the radio ellipse is filled so it reads as
        /// checked.
        /// </summary>
        private void SelectCard(Border card, Ellipse radio)
        {
            card.BorderThickness = new Thickness(2);
            card.BorderBrush = ToBrush("#3B82F6");
            card.Background = ToBrush(_isDarkMode ? "#1E3A5F" : "#EFF6FF");
            radio.Stroke = ToBrush("#3B82F6");
            radio.Fill = ToBrush("#3B82F6");
        }

        // ==================== PRICE BREAKDOWN ====================

        private void UpdatePriceBreakdown()
        {
            // Returns early if txtAmount isn't yet assigned, which guards calls made before the
            // named elements exist.
            if (txtAmount == null) return;

            string sym = _currencySymbol;
            // Monthly price in the display currency, rounded to 2 decimals. It is the base for all
            // three options' amounts.
            decimal localPrice = Math.Round((decimal)_newPriceQar * (decimal)_currencyRate, 2);
            int totalDays = 0;
            DateTime newEnd;

            // Each case sets the amount charged, the total days and the new end date from today.
            // The credit days are always added on top of the paid period.
            switch (_selectedOption)
            {
                // ===== CREDIT ONLY =====
                case 0:
                    _finalAmount = 0;
                    totalDays = _creditDays;
                    newEnd = DateTime.Now.AddDays(_creditDays);
                    txtAmount.Text = _language == 0 ? $"استخدام الرصيد فقط: {_creditDays} يوم" : $"Credit only: {_creditDays} days";
                    txtDiscount.Visibility = Visibility.Visible;
                    txtDiscount.Text = _language == 0 ? $"🎁 {_creditDays} يوم مجاناً من رصيد خطة {_currentPlan}" : $"🎁 {_creditDays} free days from {_currentPlan} credit";
                    SetStatus(_language == 0 ? $"✅ لا يوجد مبلغ للدفع — ينتهي في {newEnd:yyyy/MM/dd}" : $"✅ No payment required — ends {newEnd:yyyy/MM/dd}", "#16A34A");
                    btnPay.Content = _language == 0 ? "✅ تفعيل بالرصيد" : "✅ Activate with Credit";
                    break;

                // ===== CREDIT + MONTHLY =====
                case 1:
                    _finalAmount = localPrice;
                    totalDays = _creditDays + 30;
                    newEnd = DateTime.Now.AddDays(totalDays);
                    txtAmount.Text = _language == 0 ? "السعر الشهري: " + FormatAmount(localPrice, sym) + "  (30 يوم)" : "Monthly: " + FormatAmount(localPrice, sym) + "  (30 days)";
                    var msb = new System.Text.StringBuilder();
                    msb.Append(_language == 0 ? $"🎁 + {_creditDays} يوم مجاناً من رصيدك" : $"🎁 + {_creditDays} bonus days from credit");
                    msb.AppendLine();
                    msb.Append(_language == 0 ? $"📅 إجمالي المدة: {totalDays} يوم (حتى {newEnd:yyyy/MM/dd})" : $"📅 Total: {totalDays} days (until {newEnd:yyyy/MM/dd})");
                    txtDiscount.Text = msb.ToString();
                    txtDiscount.Visibility = Visibility.Visible;
                    if (txtStatus != null) txtStatus.Visibility = Visibility.Collapsed;
                    btnPay.Content = _language == 0 ? "💳 إتمام الدفع" : "💳 Proceed to Payment";
                    break;

                // ===== CREDIT + YEARLY =====
                case 2:
                    // The yearly card shows 12 monthly prices and charges only _annualMonths of
                    // them. At 389 with the default 10 months that is 4668 shown, 778 off and 3890
                    // charged.
                    decimal basePrice = localPrice * 12;
                    decimal monthsSavings = localPrice * _monthsSaved;
                    decimal yearlyPrice = localPrice * _annualMonths;
                    _finalAmount = yearlyPrice;
                    totalDays = _creditDays + 365;
                    newEnd = DateTime.Now.AddDays(totalDays);
                    txtAmount.Text = (_language == 0
                        ? $"السعر السنوي: {FormatAmount(basePrice, sym)}  (12 شهر × {FormatAmount(localPrice, sym)})"
                        : $"Yearly: {FormatAmount(basePrice, sym)}  (12 × {FormatAmount(localPrice, sym)})");
                    var ysb = new System.Text.StringBuilder();
                    ysb.Append(_language == 0 ? $"خصم {_monthsSaved} {(_monthsSaved == 1 ? "شهر" : "أشهر")}: − {FormatAmount(monthsSavings, sym)}" : $"{_monthsSaved} month{(_monthsSaved == 1 ? "" : "s")} free: − {FormatAmount(monthsSavings, sym)}");
                    ysb.AppendLine();
                    ysb.Append(_language == 0 ? $"🎁 + {_creditDays} يوم مجاناً من رصيدك" : $"🎁 + {_creditDays} bonus days from credit");
                    ysb.AppendLine();
                    ysb.Append(_language == 0 ? $"📅 إجمالي المدة: {totalDays} يوم (حتى {newEnd:yyyy/MM/dd})" : $"📅 Total: {totalDays} days (until {newEnd:yyyy/MM/dd})");
                    txtDiscount.Text = ysb.ToString();
                    txtDiscount.Visibility = Visibility.Visible;
                    if (txtStatus != null) txtStatus.Visibility = Visibility.Collapsed;
                    btnPay.Content = _language == 0 ? "💳 إتمام الدفع" : "💳 Proceed to Payment";
                    break;
            }

            // Credit-only shows "Free" instead of a number, since _finalAmount is 0 there.
            txtTotal.Text = _selectedOption == 0
                ? (_language == 0 ? "الإجمالي: مجاناً 🎉" : "Total: Free 🎉")
                : (_language == 0 ? "الإجمالي: " + FormatAmount(_finalAmount, sym) : "Total: " + FormatAmount(_finalAmount, sym));

            // Update card descriptions with local currency
            UpdateCardDescriptions();
        }

        /// <summary>
        /// Refreshes the three cards' subtitles and prices with the current credit days and
        /// currency. UpdatePriceBreakdown calls it, so it tracks every option change and currency
        /// change.
        /// </summary>
        private void UpdateCardDescriptions()
        {
            // Like the txtAmount guard above, skips the update if the card labels aren't assigned.
            if (lblCreditOnly == null) return;

            string sym = _currencySymbol;
            decimal localPrice = Math.Round((decimal)_newPriceQar * (decimal)_currencyRate, 2);
            // Same yearly charge as case 2 of UpdatePriceBreakdown, so the card price and the
            // total agree.
            decimal yearly = localPrice * _annualMonths;

            lblCreditOnlyDesc.Text = _language == 0 ? $"{_creditDays} يوم — بدون دفع" : $"{_creditDays} days — no payment";
            lblCreditMonthlyDesc.Text = _language == 0 ? $"{_creditDays} + 30 = {_creditDays + 30} يوم" : $"{_creditDays} + 30 = {_creditDays + 30} days";
            txtPriceMonthly.Text = FormatAmount(localPrice, sym);
            lblCreditYearlyDesc.Text = _language == 0 ? $"{_creditDays} + 365 = {_creditDays + 365} يوم" : $"{_creditDays} + 365 = {_creditDays + 365} days";
            txtPriceYearly.Text = FormatAmount(yearly, sym);
            txtPriceYearlyDiscount.Text = _language == 0 ? $"خصم {_monthsSaved} {(_monthsSaved == 1 ? "شهر" : "أشهر")}" : $"{_monthsSaved} month{(_monthsSaved == 1 ? "" : "s")} free";
        }

        // ==================== CARD CLICK HANDLERS ====================

        private void CardCreditOnly_Click(object sender, MouseButtonEventArgs e) => SetOption(0);
        /// <summary>
        /// Each card click just selects its option. SetOption applies the annual-only redirect.
        /// </summary>
        private void CardCreditMonthly_Click(object sender, MouseButtonEventArgs e) => SetOption(1);
        private void CardCreditYearly_Click(object sender, MouseButtonEventArgs e) => SetOption(2);

        // ==================== PAY ====================

        private async void BtnPay_Click(object sender, RoutedEventArgs e)
        {
            // Option 0 = Credit Only → activate directly, no payment
            if (_selectedOption == 0)
            {
                // Credit-only skips the gateway and writes the new end date straight to the
                // server.
                await ActivateWithCreditOnlyAsync();
                return;
            }

            await ProcessPaymentAsync();
        }

        /// <summary>
        /// Disables the pay button while the update runs and re-enables it only on failure. On
        /// success the dialog closes with DialogResult true.
        /// </summary>
        private async System.Threading.Tasks.Task ActivateWithCreditOnlyAsync()
        {
            btnPay.IsEnabled = false;
            SetStatus(_language == 0 ? "⏳ جاري تفعيل الاشتراك..." : "⏳ Activating...", "#B45309");

            // The end date counts from today, not from the old end date. The remaining days are
            // already in _creditDays.
            DateTime newEnd = DateTime.Now.AddDays(_creditDays);
            bool updated = await UpdateSubscriptionOnServerAsync(_newPlan, newEnd);

            if (updated)
            {
                Tools.msgs.Show(
                    _language == 0
                        ? $"🎉 تمت الترقية إلى {_newPlan}!\n🎁 {_creditDays} يوم من رصيدك\nصالح حتى: {newEnd:yyyy/MM/dd}"
                        : $"🎉 Upgraded to {_newPlan}!\n🎁 {_creditDays} days from credit\nValid until: {newEnd:yyyy/MM/dd}");
                DialogResult = true;
                Close();
            }
            else
            {
                SetStatus(_language == 0 ? "❌ فشل التفعيل" : "❌ Activation failed", "#DC2626");
                btnPay.IsEnabled = true;
            }
        }

        /// <summary>
        /// Requests an invoice link for _finalAmount. On success it shows and opens the link and
        /// starts polling, and on failure the returned error text goes to the status line.
        /// </summary>
        private async System.Threading.Tasks.Task ProcessPaymentAsync()
        {
            btnPay.IsEnabled = false;
            SetStatus(_language == 0 ? "⏳ جاري إنشاء رابط الدفع..." : "⏳ Creating payment link...", "#B45309");

            string result = await SendPaymentLinkAsync(_companyName, _companyPhone, _finalAmount);

            // SendPaymentLinkAsync returns either the invoice URL or an error message in the same
            // string, so a value starting with "http" is taken as the link.
            if (result.StartsWith("http"))
            {
                _invoiceUrl = result;
                txtPayLink.Text = result;
                panelPaymentLink.Visibility = Visibility.Visible;
                txtExpiryNote.Visibility = Visibility.Visible;
                SetStatus(_language == 0 ? "✅ تم إنشاء رابط الدفع — انقر على الرابط للدفع" : "✅ Payment link created — click to pay", "#16A34A");
                // Opens the link in the default browser through the shell. The button stays
                // disabled while polling runs.
                Process.Start(new ProcessStartInfo { FileName = result, UseShellExecute = true });
                StartPaymentPolling();
            }
            else
            {
                SetStatus(result, "#DC2626");
                btnPay.IsEnabled = true;
            }
        }

        // ==================== POLLING ====================

        private void StartPaymentPolling()
        {
            // The attempt counter lives in the closure of this timer, so each new call starts
            // counting from zero.
            btnPay.Content = _language == 0 ? "⏳ في انتظار الدفع..." : "⏳ Waiting for payment...";
            int attempts = 0;

            // Polls every 5 seconds on the UI thread, so the handler can update controls directly.
            _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            _pollTimer.Tick += async (s, ev) =>
            {
                // Gives up on the 1081st tick, about 90 minutes after polling started (1080 × 5
                // s). The button then becomes a manual retry.
                if (++attempts > 1080)
                {
                    _pollTimer.Stop();
                    SetStatus(_language == 0 ? "⏱ انتهت مدة الانتظار — يمكنك إعادة المحاولة" : "⏱ Polling stopped — retry if paid", "#B45309");
                    btnPay.IsEnabled = true;
                    btnPay.Content = _language == 0 ? "🔄 تحقق من الدفع" : "🔄 Check Payment";
                    return;
                }

                // Any status other than Paid, Failed or Expired keeps polling. That includes the
                // "Pending" returned for exceptions and unknown replies.
                string status = await CheckPaymentStatusAsync(_invoiceId);
                if (status == "Paid")
                {
                    // The timer is stopped before the awaited update, so later ticks cannot start
                    // a second subscription update.
                    _pollTimer.Stop();
                    await OnPaymentSuccessAsync();
                }
                else if (status == "Failed" || status == "Expired")
                {
                    // A non-success HTTP reply from the status call also arrives here as "Failed"
                    // and ends polling.
                    _pollTimer.Stop();
                    SetStatus(_language == 0 ? "❌ فشل الدفع أو انتهت صلاحية الرابط" : "❌ Payment failed or link expired", "#DC2626");
                    btnPay.IsEnabled = true;
                    btnPay.Content = _language == 0 ? "💳 إعادة المحاولة" : "💳 Retry";
                }
            };
            _pollTimer.Start();
        }

        /// <summary>
        /// Writes the paid plan to the server with an end date of today + credit days + 30 or 365.
        /// Option 1 means monthly, and anything else is treated as yearly.
        /// </summary>
        private async System.Threading.Tasks.Task OnPaymentSuccessAsync()
        {
            SetStatus(_language == 0 ? "✅ تم الدفع! جاري تحديث الاشتراك..." : "✅ Paid! Updating...", "#16A34A");

            int addDays = _selectedOption == 1 ? 30 : 365;
            DateTime newEnd = DateTime.Now.AddDays(_creditDays + addDays);
            bool updated = await UpdateSubscriptionOnServerAsync(_newPlan, newEnd);

            if (updated)
            {
                Tools.msgs.Show(
                    _language == 0
                        ? $"🎉 تمت الترقية إلى {_newPlan}!\n🎁 {_creditDays} يوم رصيد + {addDays} يوم مدفوع\nصالح حتى: {newEnd:yyyy/MM/dd}"
                        : $"🎉 Upgraded to {_newPlan}!\n🎁 {_creditDays} credit days + {addDays} paid days\nValid until: {newEnd:yyyy/MM/dd}");
                DialogResult = true;
                Close();
            }
            else
            {
                SetStatus(_language == 0 ? "❌ فشل تحديث الاشتراك" : "❌ Update failed", "#DC2626");
                btnPay.IsEnabled = true;
            }
        }

        // ==================== API CALLS ====================

        private async System.Threading.Tasks.Task<string> SendPaymentLinkAsync(string name, string mobile, decimal amount)
        {
            // Every failure, including exceptions, is returned as a message string rather than
            // thrown, so the caller only checks the prefix.
            try
            {
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ApiToken);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // The company code is appended to the customer name, and NotificationOption "LNK"
                // asks for a link rather than a sent message. The phone value is sent as
                // MobileCountryCode.
                var body = new
                {
                    CustomerName = name + " " + _companyCode.ToString(),
                    NotificationOption = "LNK",
                    InvoiceValue = amount,
                    DisplayCurrencyIso = _currencyCode,
                    CallBackUrl = "https://payments.example/payment/success",
                    ErrorUrl = "https://payments.example/payment/error",
                    ExpiryDate = DateTime.Now.AddHours(24).ToString("yyyy-MM-ddTHH:mm:ss"),
                    Language = _language == 0 ? "ar" : "en",
                    MobileCountryCode = mobile
                };

                // Anonymous-type property names are serialized as written, so they must match the
                // field names the gateway expects.
                var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(ApiUrl, content);
                string resultStr = await response.Content.ReadAsStringAsync();

                // The status code and raw body are returned together, and ProcessPaymentAsync
                // shows them in red.
                if (!response.IsSuccessStatusCode) return $"HTTP {response.StatusCode}: {resultStr}";

                var result = JsonSerializer.Deserialize<JsonElement>(resultStr);
                if (result.TryGetProperty("Data", out var data))
                {
                    // GetRawText keeps numeric or string ids alike, and the quote trim removes the
                    // JSON quotes from a string id.
                    if (data.TryGetProperty("InvoiceId", out var inv)) _invoiceId = inv.GetRawText().Trim('"');
                    // A present but null InvoiceURL returns an empty string, which the caller
                    // treats as an error.
                    if (data.TryGetProperty("InvoiceURL", out var url)) return url.GetString() ?? "";
                }
                // Reached when the reply has no Data or no InvoiceURL. The raw body is shown so
                // the reply can be inspected.
                return "Parse error: " + resultStr;
            }
            catch (Exception ex) { return "خطأ: " + ex.Message; }
        }

        /// <summary>
        /// Looks up an invoice by id and returns its status text. A failed HTTP status counts as
        /// "Failed", while a missing field or any exception counts as "Pending" so polling carries
        /// on.
        /// </summary>
        private async System.Threading.Tasks.Task<string> CheckPaymentStatusAsync(string invoiceId)
        {
            try
            {
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ApiToken);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var body = new { Key = invoiceId, KeyType = "InvoiceId" };
                var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

                var response = await client.PostAsync(StatusApiUrl, content);
                string resultStr = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode) return "Failed";

                var result = JsonSerializer.Deserialize<JsonElement>(resultStr);
                if (result.TryGetProperty("Data", out var data) && data.TryGetProperty("InvoiceStatus", out var status))
                    return status.GetString() ?? "Pending";

                return "Pending";
            }
            catch { return "Pending"; }
        }

        /// <summary>
        /// Returns true only when the server confirms the update. Exceptions and a disabled
        /// fallback both give false, which the callers show as a failure.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> UpdateSubscriptionOnServerAsync(string plan, DateTime end)
        {
            try
            {
                using var client = new HttpClient() { Timeout = TimeSpan.FromSeconds(15) };
                // Single quotes in the plan name are doubled before it goes into the SQL literal.
                // The start becomes the server's NOW() and the end keeps only the date.
                var query = $"UPDATE companies SET subscription_plan = '{plan?.Replace("'", "''")}', subscription_start = NOW(), subscription_end = '{end:yyyy-MM-dd}' WHERE company_code = {_companyCode}";
                // WhisperClient is tried first. If it reports the request as handled, its result
                // is final and the HTTP path is skipped.
                var (handled, ok, _) = await Helpers.WhisperClient.ExecuteAsync("https://sync.example", query, "", "", "");
                if (handled) return ok;
                // The HTTP fallback runs only when WhisperClient.LegacyFallback is set.
                if (!Helpers.WhisperClient.LegacyFallback) return false;
                // The fallback sends the query base64-encoded in action1 with the other action
                // slots empty. Success is judged only by the HTTP status.
                var content = new StringContent(JsonSerializer.Serialize(new Dictionary<string, string> { { "database", "Work_Hub" }, { "user", "user" }, { "password", "<password>" }, { "server", "sync.example" }, { "action1", Convert.ToBase64String(Encoding.UTF8.GetBytes(query)) }, { "action2", "" }, { "action3", "" }, { "action4", "" } }), Encoding.UTF8, "application/json");
                var response = await client.PostAsync("https://sync.example/Mobile/api/sync/execute", content);
                return response.IsSuccessStatusCode;
            }
            catch { return false; }
        }

        // ==================== OTHER EVENTS ====================

        private void BtnClose_Click(object sender, RoutedEventArgs e) { _pollTimer?.Stop(); Close(); }
        /// <summary>
        /// Reopens the last invoice link. Nothing happens before a link exists.
        /// </summary>
        private void TxtPayLink_Click(object sender, MouseButtonEventArgs e) { if (!string.IsNullOrEmpty(_invoiceUrl)) Process.Start(new ProcessStartInfo { FileName = _invoiceUrl, UseShellExecute = true }); }
        /// <summary>
        /// Copies the invoice link. With no link yet, the clipboard is left alone.
        /// </summary>
        private void BtnCopyLink_Click(object sender, RoutedEventArgs e) { if (!string.IsNullOrEmpty(_invoiceUrl)) Clipboard.SetText(_invoiceUrl); }

        // ==================== HELPERS ====================

        private string FormatAmount(decimal amount, string symbol)
        {
            // Currencies with 3 decimals show 3 places. All others are rounded to a whole number
            // with group separators, so 1234.6 becomes "1,235" under a culture that groups with
            // commas.
            string num = _curDec == 3 ? amount.ToString("F3") : ((int)Math.Round(amount)).ToString("N0");
            // Language 0 puts the symbol after the number to suit right-to-left text. Other
            // languages put it first.
            if (_language != 0) return symbol + " " + num;
            return num + " " + symbol;
        }

        /// <summary>
        /// Monthly price by plan name, matched case-insensitively. Null or unknown names give 0,
        /// which makes the credit 0.
        /// </summary>
        private int GetPlanPrice(string plan) => plan?.ToLower() switch
        {
            "starter" => 99, "basic" => 189, "business" => 389,
            "professional" => 789, "enterprise" => 989, "corporate" => 1289,
            _ => 0
        };

        /// <summary>
        /// Stores theme brushes under fixed keys in the window's resource dictionary. It also
        /// colours the credit panel and its two texts directly.
        /// </summary>
        private void ApplyTheme()
        {
            if (_isDarkMode)
            {
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["BorderBrush"] = ToBrush("#334155");
                Resources["CloseBtnBrush"] = ToBrush("#334155");
                panelCredit.Background = ToBrush("#0F2A1A");
                txtCreditLabel.Foreground = ToBrush("#4ADE80");
                txtCreditEquiv.Foreground = ToBrush("#94A3B8");
            }
            else
            {
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["PageBackgroundBrush"] = ToBrush("#F8FAFC");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
                Resources["CloseBtnBrush"] = ToBrush("#F1F5F9");
                panelCredit.Background = ToBrush("#F0FDF4");
                txtCreditLabel.Foreground = ToBrush("#16A34A");
                txtCreditEquiv.Foreground = ToBrush("#64748B");
            }
        }

        /// <summary>
        /// Language 0 switches the window to right-to-left with Arabic labels, and any other value
        /// uses English left-to-right.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtTitle.Text = "ترقية الاشتراك";
                lblCurrentTitle.Text = "الخطة الحالية"; lblNewTitle.Text = "الخطة الجديدة";
                txtCreditLabel.Text = "💰 رصيدك المتبقي";
                lblBillingPeriod.Text = "اختر طريقة الاشتراك";
                lblCreditOnly.Text = "استخدام الرصيد فقط"; lblCreditMonthly.Text = "رصيد + شهر"; lblCreditYearly.Text = "رصيد + سنة";
                // Uses _monthsSaved, so the default of 10 annual months shows 2 free months. A
                // value of 1 takes the singular form.
                txtPriceYearlyDiscount.Text = $"خصم {_monthsSaved} {(_monthsSaved == 1 ? "شهر" : "أشهر")}";
                btnPay.Content = "💳 إتمام الدفع"; btnCopyLink.Content = "📋 نسخ الرابط";
                txtExpiryNote.Text = "⏱ رابط الدفع صالح لمدة 24 ساعة";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtTitle.Text = "Upgrade Subscription";
                lblCurrentTitle.Text = "Current Plan"; lblNewTitle.Text = "New Plan";
                txtCreditLabel.Text = "💰 Your Remaining Credit";
                lblBillingPeriod.Text = "Choose subscription type";
                lblCreditOnly.Text = "Use credit only"; lblCreditMonthly.Text = "Credit + Monthly"; lblCreditYearly.Text = "Credit + Yearly";
                txtPriceYearlyDiscount.Text = $"{_monthsSaved} month{(_monthsSaved == 1 ? "" : "s")} free";
                btnPay.Content = "💳 Proceed to Payment"; btnCopyLink.Content = "📋 Copy Link";
                txtExpiryNote.Text = "⏱ Payment link valid for 24 hours";
            }
        }

        /// <summary>
        /// Showing a message also makes the status line visible again after the paid options
        /// collapsed it.
        /// </summary>
        private void SetStatus(string msg, string color) { txtStatus.Text = msg; txtStatus.Foreground = ToBrush(color); txtStatus.Visibility = Visibility.Visible; }
        /// <summary>
        /// Parses a "#RRGGBB" hex string into a new brush on each call.
        /// </summary>
        private SolidColorBrush ToBrush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

    }
}
