/*
 * Runs a WPF window that sets up a company on this device, either by registering a new company or
 * by linking to an existing one. Both paths post to a master server and require a company code and
 * token in the reply. They then store the company in the local company_info table and pass the
 * server URLs to the sync helpers. The linking path also verifies the company server and pulls
 * users, permissions and then all company data before it shows the success page. Plan prices,
 * trial terms and discounts come from the master server's "terms" call and are shown in a currency
 * chosen by IP-based country detection. Pricing state (selected plan index, discount, rate, annual
 * months) lives in fields that the plan rows and the summary read each time they are rebuilt.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Windows
{
    public partial class CompanySetupWindow : Window
    {
        /// <summary>
        /// Read by BuildPlanSelectionRows to pick row colours; ApplyTheme sets it, and rows built
        /// later pick it up.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Value 0 shows Arabic text with right-to-left flow, and any other value shows English; it
        /// starts from App.Language and is written back there when toggled.
        /// </summary>
        private int _language;

        /// <summary>
        /// Every master-server call (terms, link, register) goes to this URL, built from the bare
        /// host in _pgServer.
        /// </summary>
        private string MasterUrl => "https://" + _pgServer;

        /// <summary>
        /// Numeric company id returned by the master server, used as the local company_code and
        /// passed to SyncCompanyInfoAsync when the user starts the app.
        /// </summary>
        private int _actualCompanyCode;
        /// <summary>
        /// Company server URL from the link or register reply. SaveCompanyToLocalDb writes it into
        /// company_info and App.ServerUrl, so it must be set before that call.
        /// </summary>
        private string _serverBaseUrl = "";
        /// <summary>
        /// Sent as the "app" and "product" fields in every master request so the server can tell
        /// which product's plans and accounts apply.
        /// </summary>
        private const string REG_APP     = "workhub";
        private const string REG_PRODUCT = "workhub";
        /// <summary>
        /// Public company code shown on the success page and cached in the registry; it is either
        /// taken from the server reply or generated locally.
        /// </summary>
        private string _generatedCompanyCode = "";

        /// <summary>server بدون https://</summary>
        private string _pgServer = "www.master-server.example";

        // ====================== Company Registration ======================
        private string _selectedPlan = "Free";
        /// <summary>
        /// Index into the plan arrays below; kept in step with _selectedPlan by the row click
        /// handler, and used to look up prices and labels.
        /// </summary>
        private int _selectedPlanIndex = 0;
        /// <summary>
        /// True only after the server accepts a discount code; the summary uses it to reduce
        /// non-free prices, and registration uses it to send the code.
        /// </summary>
        private bool _discountApplied = false;
        /// <summary>
        /// Monthly base prices in plan-index order, passed to FormatPrice and multiplied by the
        /// currency rate; LoadPlansFromServerAsync overwrites entries whose plan code the server
        /// returns. A price of 0 marks a plan as free.
        /// </summary>
        private int[] _planPrices = { 0, 99, 179, 349, 789, 1299, 2599 };
        /// <summary>
        /// Trial length shown in the plan section and summary; replaced by the server's trial_days
        /// when present.
        /// </summary>
        private int _trialDays = 15;
        /// <summary>
        /// Multiplier for the annual price, e.g. 99 × 11 = 1089 in base units; replaced by the
        /// server's annual_months when present.
        /// </summary>
        private int _annualMonths = 11;

        /// <summary>
        /// Keyed by two-letter country code; each entry holds the ISO currency code, display
        /// symbol, multiplier applied to base prices, and flag emoji.
        /// </summary>
        private static readonly Dictionary<string, (string Iso, string Symbol, double Rate, string Flag)> _currencies = new() {
            ["QA"] = ("QAR", "ر.ق", 1.00, "🇶🇦"),
            ["AE"] = ("AED", "د.إ", 1.001, "🇦🇪"),
            ["SA"] = ("SAR", "ر.س", 1.00, "🇸🇦"),
            ["KW"] = ("KWD", "د.ك", 0.083, "🇰🇼"),
            ["BH"] = ("BHD", "د.ب", 0.103, "🇧🇭"),
            ["OM"] = ("OMR", "ر.ع", 0.100, "🇴🇲"),
            ["EG"] = ("EGP", "ج.م", 13.00, "🇪🇬"),
        };

        /// <summary>
        /// Active currency fields, defaulting to the base currency at rate 1.0; ApplyCurrency
        /// replaces them from CurrencyService.ForCountry.
        /// </summary>
        private string _currencyCode = "QAR";
        private string _currencySymbol = "ر.ق";
        private double _currencyRate = 1.0;
        private string _currencyFlag = "🇶🇦";
        /// <summary>
        /// Default percentage until the server returns a positive discount_percent for an accepted
        /// code; e.g. 5 turns 349 into 332 per month.
        /// </summary>
        private double _discountPercent = 5.0;
        /// <summary>
        /// The exact code the server accepted, sent as discount_code on registration; cleared
        /// together with _discountApplied.
        /// </summary>
        private string _appliedDiscountCode = "";

        /// <summary>
        /// Plan names in price order; their position is the plan index shared by all the parallel
        /// arrays below, and each name is matched case-insensitively against the server's plan
        /// codes.
        /// </summary>
        private static readonly string[] _planNames = { "Free", "Starter", "Basic", "Business", "Professional", "Enterprise", "Corporate" };

        /// <summary>
        /// Per-plan description lines in Arabic and English, index-aligned with _planNames; all
        /// arrays must stay the same length as _planNames or row building will go out of range.
        /// </summary>
        private static readonly string[] _planLabelsAr = { "حتى 4 موظفين • 100 ميجا تخزين", "حتى 15 موظف • 500 ميجا تخزين", "حتى 35 موظف • 2 جيجا تخزين", "حتى 75 موظف • 10 جيجا تخزين", "حتى 199 موظف • 20 جيجا تخزين", "حتى 499 موظف • 50 جيجا تخزين", "حتى 1000 موظف • 100 جيجا تخزين" };
        private static readonly string[] _planLabelsEn = { "Up to 4 employees • 100 MB storage", "Up to 15 employees • 500 MB storage", "Up to 35 employees • 2 GB storage", "Up to 75 employees • 10 GB storage", "Up to 199 employees • 20 GB storage", "Up to 499 employees • 50 GB storage", "Up to 1000 employees • 100 GB storage" };
        private static readonly string[] _planIcons = { "🆓", "🌱", "💼", "🏢", "⭐", "👑", "🏆" };
        /// <summary>
        /// Accent colour per plan, used for the selected row's border, name and radio mark.
        /// </summary>
        private static readonly string[] _planColors = { "#64748B", "#10B981", "#3B82F6", "#0EA5E9", "#7C3AED", "#B45309", "#DC2626" };

        /// <summary>
        /// Named controls exist only after InitializeComponent, so language and theme are applied
        /// after it. The two async loads then start without being awaited, and each updates the UI
        /// through Dispatcher.Invoke when it finishes.
        /// </summary>
        public CompanySetupWindow()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = false;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Currency and plan loading run at the same time; each rebuilds the plan rows when
            // done, so whichever finishes last decides the final display.
            DetectCountryAndCurrencyAsync();
            LoadPlansFromServerAsync();
        }

        /// <summary>
        /// Loads currency data first, then asks an IP geolocation service for the country and
        /// applies that country's currency. A failed lookup leaves "QA", and a failure elsewhere
        /// falls back to ApplyCurrency("QA").
        /// </summary>
        private async Task DetectCountryAndCurrencyAsync()
        {
            try
            {
                // prices from CurrencyService, default Qatar
                await CurrencyService.EnsureAndLoadAsync();
                // Default used when geolocation fails, times out or returns no country_code.
                string countryCode = "QA";
                try
                {
                    // A five-second timeout keeps a slow geolocation service from delaying the
                    // currency switch for long; its exceptions are swallowed by the empty catch
                    // below.
                    using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                    string json = await http.GetStringAsync("https://ipapi.co/json/");
                    using var doc = JsonDocument.Parse(json);
                    // A JSON null country_code yields a null string, which the ?? turns back into
                    // "QA".
                    if (doc.RootElement.TryGetProperty("country_code", out var cc))
                        countryCode = cc.GetString()?.ToUpperInvariant() ?? "QA";
                }
                catch { }

                // Runs only after CurrencyService.EnsureAndLoadAsync has completed, so ForCountry
                // works on loaded data.
                ApplyCurrency(countryCode);
            }
            catch { ApplyCurrency("QA"); }
        }

        /// <summary>
        /// Copies the country's currency into the fields that FormatPrice reads, then redraws the
        /// plan rows and summary so every displayed price uses the new rate.
        /// </summary>
        private void ApplyCurrency(string countryCode)
        {
            var c = CurrencyService.ForCountry(countryCode);
            _currencyCode = c.Iso;
            _currencySymbol = c.Symbol;
            _currencyRate = c.Rate;
            _currencyFlag = c.Flag;

            // Dispatcher.Invoke runs the redraw on the UI thread whichever thread this is called
            // from.
            Dispatcher.Invoke(() =>
            {
                BuildPlanSelectionRows();
                UpdateSelectedPlanSummary();
            });
        }

        /// <summary>
        /// Converts a base price with _currencyRate and formats it. Three-decimal currencies keep
        /// three places, e.g. 99 × 0.083 = 8.217 gives "8.217". Others round to a whole number with
        /// group separators, e.g. 1299 × 13.0 = 16887 gives "16,887" under a culture that uses
        /// commas.
        /// </summary>
        private string FormatPrice(int priceQar)
        {
            double converted = priceQar * _currencyRate;
            // Only the three listed ISO codes get three decimals; any other currency code falls to
            // the whole-number branch.
            string formatted = _currencyCode switch
            {
                "KWD" or "BHD" or "OMR" => Math.Round(converted, 3).ToString("F3"),
                _ => ((int)Math.Round(converted)).ToString("N0")
            };
            // In Arabic the symbol follows the amount, and in English it precedes it.
            return _language == 0 ? $"{formatted} {_currencySymbol}" : $"{_currencySymbol} {formatted}";
        }


        // ====================== Cache public code locally ======================
        private static void CachePublicCodeLocally(string code)
        {
            // Writes the trimmed public code to a per-user registry value named public_code; blank
            // codes are ignored and any registry error is swallowed, so a failure here never stops
            // setup.
            try
            {
                if (string.IsNullOrWhiteSpace(code)) return;
                using var k = Registry.CurrentUser.CreateSubKey(@"Software\Whisper solution\Work_Hub_HR.13\setting");
                k?.SetValue("public_code", code.Trim());
            }
            catch { }
        }

        // ====================== Generate Code ======================
        private static string GeneratePublicCode(int actualCode)
        {
            // Derives a five-character code from the SHA-256 hash of the company number. The same
            // number always gives the same code, prefixed with "WH-". It is used only when the
            // register reply has no public_code.
            string input = $"WORKHUB_{actualCode}_SALT2025";
            using var sha = SHA256.Create();
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
            // 32 symbols that leave out I, O, 0 and 1; because 256 is divisible by 32, each hash
            // byte modulo 32 picks every symbol with equal chance.
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var code = new char[5];
            // Uses the first five hash bytes, one symbol per byte.
            for (int i = 0; i < 5; i++)
                code[i] = chars[hash[i] % chars.Length];
            return "WH-" + new string(code);
        }

        /// <summary>
        /// Appends a fixed suffix to the password, hashes it with SHA-256, and returns Base64,
        /// which is always 44 characters for a 32-byte hash.
        /// </summary>
        private static string HashPassword(string password)
        {
            using var sha = SHA256.Create();
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(password + "_WH_SALT"));
            return Convert.ToBase64String(hash);
        }

        #region Page Navigation
        /// <summary>
        /// Exactly one of the four page panels is visible at a time; an unknown page name hides all
        /// four.
        /// </summary>
        private void ShowPage(string page)
        {
            pageChoose.Visibility = page == "choose" ? Visibility.Visible : Visibility.Collapsed;
            pageExisting.Visibility = page == "existing" ? Visibility.Visible : Visibility.Collapsed;
            pageNew.Visibility = page == "new" ? Visibility.Visible : Visibility.Collapsed;
            pageSuccess.Visibility = page == "success" ? Visibility.Visible : Visibility.Collapsed;
        }

        private void CardNew_Click(object sender, MouseButtonEventArgs e) => ShowPage("new");
        private void CardExisting_Click(object sender, MouseButtonEventArgs e) => ShowPage("existing");
        /// <summary>
        /// Clears any applied discount before returning, so a code accepted for one visit to the
        /// new-company page is not silently carried into the next.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            ResetDiscount();
            ShowPage("choose");
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        /// <summary>
        /// DragMove needs the left button to be down, so other buttons are ignored.
        /// </summary>
        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }
        /// <summary>
        /// Flips between the two languages, stores the choice in App.Language, and rebuilds the
        /// plan rows because their labels and price suffixes are language-specific text built in
        /// code.
        /// </summary>
        private void BtnLanguage_Click(object sender, RoutedEventArgs e)
        {
            _language = _language == 0 ? 1 : 0;
            App.Language = _language;
            ApplyLanguage();
            BuildPlanSelectionRows();
        }
        #endregion

        #region Load Plans & Discount
        /// <summary>
        /// Fetches plan prices and trial terms from the master "terms" endpoint and merges them
        /// into the defaults. Either way it rebuilds the rows on the UI thread; on failure the
        /// defaults stay and the loading text changes to a fallback notice.
        /// </summary>
        private async Task LoadPlansFromServerAsync()
        {
            try
            {
                (bool Ok, JsonElement Data, string Code, string Error) r = await Helpers.WhisperClient.PostPublicAsync(MasterUrl, "terms",
                    new Dictionary<string, object?> { ["app"] = REG_APP, ["product"] = REG_PRODUCT });
                // A non-Ok reply is turned into an exception so the catch block shows the
                // default-price notice.
                if (!r.Ok) throw new Exception(r.Error);
                // A missing or non-array "plans" value leaves all prices at their defaults.
                if (r.Data.TryGetProperty("plans", out var plans) && plans.ValueKind == JsonValueKind.Array)
                    foreach (var p in plans.EnumerateArray())
                    {
                        string pc = JStr(p, "code");
                        // Server plan codes not found in _planNames are skipped, and plans the
                        // server omits keep their default price.
                        int ix = Array.FindIndex(_planNames,
                            n => string.Equals(n, pc, StringComparison.OrdinalIgnoreCase));
                        decimal? pr = JDec(p, "price");
                        // Prices are rounded to whole units with Math.Round, e.g. 179.4 becomes
                        // 179.
                        if (ix >= 0 && pr.HasValue) _planPrices[ix] = (int)Math.Round(pr.Value);
                    }
                if (r.Data.TryGetProperty("terms", out var terms) && terms.ValueKind == JsonValueKind.Object)
                {
                    // Terms values are truncated to int, e.g. 15.9 trial days becomes 15.
                    decimal? t1 = JDec(terms, "trial_days"); if (t1.HasValue) _trialDays = (int)t1.Value;
                    decimal? t2 = JDec(terms, "annual_months"); if (t2.HasValue) _annualMonths = (int)t2.Value;
                }
                // On success the loading text is hidden and the trial description is rebuilt,
                // since it contains _trialDays, which may just have changed.
                Dispatcher.Invoke(() =>
                {
                    txtPlanLoading.Visibility = Visibility.Collapsed;
                    lblPlanSectionDesc.Text = _language == 0
                        ? $"ستحصل على {_trialDays} يوم تجربة مجانية"
                        : $"You'll get {_trialDays} days free trial";
                    BuildPlanSelectionRows();
                });
            }
            catch
            {
                // On failure the loading line stays visible but now explains that default prices
                // are in use.
                Dispatcher.Invoke(() =>
                {
                    txtPlanLoading.Text = _language == 0
                        ? "تعذر تحميل الخطط — سيتم استخدام الأسعار الافتراضية"
                        : "Could not load plans — using default prices";
                    BuildPlanSelectionRows();
                });
            }
        }

        /// <summary>
        /// Discards and recreates every plan row from the current fields, so any change to
        /// selection, prices, currency, language or theme needs another call. It ends by refreshing
        /// the summary.
        /// </summary>
        private void BuildPlanSelectionRows()
        {
            planSelectionRows.Children.Clear();
            for (int i = 0; i < _planNames.Length; i++)
            {
                bool isSelected = i == _selectedPlanIndex;
                bool isFree = _planPrices[i] == 0;
                // A C# for loop has one shared variable i, so the click handler captures this
                // per-iteration copy; capturing i would make every row select index 7.
                int capturedIndex = i;

                string label = _language == 0 ? _planLabelsAr[i] : _planLabelsEn[i];
                // A plan is treated as free purely by its price being 0, so any plan the server
                // prices at 0 shows "Free" and no annual line.
                string priceStr = isFree
                    ? (_language == 0 ? "مجاني" : "Free")
                    : (_language == 0 ? $"{FormatPrice(_planPrices[i])} / شهر" : $"{FormatPrice(_planPrices[i])} / month");

                // The selected row gets a thicker border in the plan's accent colour and a
                // highlighted background chosen by theme.
                var row = new Border
                {
                    CornerRadius = new CornerRadius(8), Padding = new Thickness(12, 10, 12, 10),
                    Margin = new Thickness(0, 0, 0, 4), Cursor = Cursors.Hand,
                    BorderThickness = new Thickness(isSelected ? 2 : 1),
                    Background = ToBrush(isSelected ? (_isDarkMode ? "#1E3A5F" : "#EFF6FF") : (_isDarkMode ? "#1E293B" : "#FAFBFC")),
                    BorderBrush = ToBrush(isSelected ? _planColors[i] : (_isDarkMode ? "#334155" : "#E2E8F0")),
                };

                // Four columns: icon (40), name and description (star), price (160) and the radio
                // mark (30).
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

                var icon = new TextBlock { Text = _planIcons[i], FontSize = 18, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
                Grid.SetColumn(icon, 0); grid.Children.Add(icon);

                var info = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                info.Children.Add(new TextBlock { Text = _planNames[i], FontSize = 13, FontWeight = isSelected ? FontWeights.Bold : FontWeights.SemiBold, Foreground = ToBrush(isSelected ? _planColors[i] : (_isDarkMode ? "#E2E8F0" : "#1E293B")) });
                info.Children.Add(new TextBlock { Text = label, FontSize = 11, Foreground = ToBrush(_isDarkMode ? "#94A3B8" : "#64748B") });

                // The annual line shows the monthly price times _annualMonths, undiscounted here;
                // e.g. 179 × 11 = 1969 base units.
                if (!isFree)
                {
                    int annual = _planPrices[i] * _annualMonths;
                    info.Children.Add(new TextBlock
                    {
                        Text = _language == 0
                            ? $"سنوي: {FormatPrice(annual)} ({_annualMonths} شهر)"
                            : $"Annual: {FormatPrice(annual)} ({_annualMonths} mo)",
                        FontSize = 10, Foreground = ToBrush("#16A34A"), Margin = new Thickness(0, 1, 0, 0)
                    });
                }
                Grid.SetColumn(info, 1); grid.Children.Add(info);

                var priceText = new TextBlock { Text = priceStr, FontSize = 12, FontWeight = FontWeights.Bold, Foreground = ToBrush(isFree ? "#16A34A" : (_isDarkMode ? "#60A5FA" : "#1E40AF")), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
                Grid.SetColumn(priceText, 2); grid.Children.Add(priceText);

                var radio = new TextBlock { Text = isSelected ? "●" : "○", FontSize = 16, Foreground = ToBrush(isSelected ? _planColors[i] : "#CBD5E1"), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
                Grid.SetColumn(radio, 3); grid.Children.Add(radio);

                row.Child = grid;
                // Clicking a row updates both selection fields and rebuilds all rows, which
                // replaces this row and its handler.
                row.MouseLeftButtonUp += (s, e) =>
                {
                    _selectedPlanIndex = capturedIndex;
                    _selectedPlan = _planNames[capturedIndex];
                    BuildPlanSelectionRows();
                    UpdateSelectedPlanSummary();
                };
                planSelectionRows.Children.Add(row);
            }
            // Keeps the summary in step with the rows on every rebuild, including those caused by
            // currency or language changes.
            UpdateSelectedPlanSummary();
        }

        /// <summary>
        /// Builds the one-line summary for the selected plan, applying the discount only when one
        /// is accepted and the plan is not free. The annual figure is calculated from the
        /// discounted monthly price.
        /// </summary>
        private void UpdateSelectedPlanSummary()
        {
            selectedPlanBorder.Visibility = Visibility.Visible;
            bool isFree = _planPrices[_selectedPlanIndex] == 0;
            int displayPrice = _planPrices[_selectedPlanIndex];
            // Rounds after the discount, e.g. 349 × (1 − 5/100) = 331.55 becomes 332, and the
            // annual figure is then 332 × 11 = 3652.
            if (_discountApplied && !isFree)
                displayPrice = (int)Math.Round(displayPrice * (1 - _discountPercent / 100.0));
            string priceStr = isFree
                ? (_language == 0 ? "مجاني" : "Free")
                : (_language == 0 ? $"{FormatPrice(displayPrice)} / شهر" : $"{FormatPrice(displayPrice)} / month");
            string discountNote = _discountApplied && !isFree
                ? (_language == 0 ? $" (خصم {_discountPercent}%)" : $" ({_discountPercent}% off)") : "";
            // For a free plan annual stays 0 and annualStr is empty, so only the name and "Free"
            // are shown.
            int annual = displayPrice * _annualMonths;
            string annualStr = isFree ? "" : (_language == 0 ? $" — سنوي: {FormatPrice(annual)} ({_annualMonths} شهر)" : $" — Annual: {FormatPrice(annual)} ({_annualMonths} mo)");
            txtSelectedPlan.Text = _language == 0
                ? $"✅ الخطة: {_planNames[_selectedPlanIndex]} — {priceStr}{discountNote}{annualStr}\n🎁 تجربة مجانية: {_trialDays} يوم"
                : $"✅ Plan: {_planNames[_selectedPlanIndex]} — {priceStr}{discountNote}{annualStr}\n🎁 Free trial: {_trialDays} days";
        }

        /// <summary>
        /// Checks a discount code by calling "terms" with the selected plan and the code. An
        /// "invalid_discount" reply is treated as a normal rejection, while any other failure is
        /// shown as a connection error with the button re-enabled.
        /// </summary>
        private async void BtnApplyDiscount_Click(object sender, RoutedEventArgs e)
        {
            string code = txtDiscountCode.Text.Trim();
            // An empty code is rejected locally without calling the server.
            if (string.IsNullOrEmpty(code)) { txtDiscountResult.Foreground = new SolidColorBrush(Colors.Red); txtDiscountResult.Text = _language == 0 ? "أدخل كود الخصم" : "Enter discount code"; return; }
            try
            {
                btnApplyDiscount.IsEnabled = false;
                txtDiscountResult.Foreground = ToBrush("#64748B");
                txtDiscountResult.Text = _language == 0 ? "جاري التحقق..." : "Verifying...";
                (bool Ok, JsonElement Data, string Code, string Error) r = await Helpers.WhisperClient.PostPublicAsync(MasterUrl, "terms",
                    new Dictionary<string, object?> { ["app"] = REG_APP, ["product"] = REG_PRODUCT, ["plan"] = _selectedPlan, ["discount_code"] = code });
                // Only failures other than invalid_discount reach this branch; an invalid_discount
                // reply falls through to the rejection branch below.
                if (!r.Ok && r.Code != "invalid_discount")
                {
                    txtDiscountResult.Foreground = new SolidColorBrush(Colors.Red);
                    txtDiscountResult.Text = _language == 0 ? "⚠️ " + r.Error : "⚠️ Connection error (" + r.Code + ")";
                    btnApplyDiscount.IsEnabled = true; return;
                }
                bool valid = r.Ok;
                // A missing, zero or negative discount_percent leaves the previous
                // _discountPercent in place.
                if (r.Ok)
                {
                    decimal? dp = JDec(r.Data, "discount_percent");
                    if (dp.HasValue && dp.Value > 0) _discountPercent = (double)dp.Value;
                }
                // A rejected code clears any earlier accepted discount and refreshes the summary,
                // so the displayed price goes back to full.
                if (!valid)
                {
                    txtDiscountResult.Foreground = new SolidColorBrush(Colors.Red);
                    txtDiscountResult.Text = _language == 0 ? "❌ كود الخصم غير صحيح" : "❌ Invalid discount code";
                    _discountApplied = false; _appliedDiscountCode = "";
                    btnApplyDiscount.IsEnabled = true; UpdateSelectedPlanSummary(); return;
                }
                // Acceptance locks the code box and button; only ResetDiscount (Back, or an
                // invalid_discount reply during registration) unlocks them.
                _discountApplied = true; _appliedDiscountCode = code;
                txtDiscountResult.Foreground = ToBrush("#16A34A");
                txtDiscountResult.Text = _language == 0 ? $"✅ تم تطبيق خصم {_discountPercent}% — مرة واحدة فقط" : $"✅ {_discountPercent}% discount applied — one-time only";
                txtDiscountCode.IsEnabled = false; btnApplyDiscount.IsEnabled = false; UpdateSelectedPlanSummary();
            }
            catch (Exception ex) { txtDiscountResult.Foreground = new SolidColorBrush(Colors.Red); txtDiscountResult.Text = "⚠️ " + ex.Message; btnApplyDiscount.IsEnabled = true; }
        }
        /// <summary>
        /// Clears discount state and restores the discount controls; the null checks guard the
        /// named controls.
        /// </summary>
        private void ResetDiscount()
        {
            _discountApplied = false; _appliedDiscountCode = "";
            if (txtDiscountCode != null) { txtDiscountCode.Text = ""; txtDiscountCode.IsEnabled = true; }
            if (btnApplyDiscount != null) btnApplyDiscount.IsEnabled = true;
            if (txtDiscountResult != null) txtDiscountResult.Text = "";
        }

        // JSON helpers
        private static string JStr(JsonElement e, string name)
        {
            // Returns "" for a non-object parent, a missing property, or a JSON null; strings come
            // back as-is and other kinds as raw JSON text, e.g. the number 42 becomes "42".
            if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(name, out var p)) return "";
            if (p.ValueKind == JsonValueKind.String) return p.GetString() ?? "";
            if (p.ValueKind == JsonValueKind.Null || p.ValueKind == JsonValueKind.Undefined) return "";
            // Numbers and booleans end up here, so a numeric public_code or plan still reads as
            // text.
            return p.ToString();
        }
        private static decimal? JDec(JsonElement e, string name)
        {
            // Accepts a JSON number, or a string parsed with invariant culture, e.g. "99.5" gives
            // 99.5; anything else, or an out-of-range number, gives null.
            if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(name, out var p)) return null;
            if (p.ValueKind == JsonValueKind.Number && p.TryGetDecimal(out decimal d)) return d;
            // NumberStyles.Any also allows currency symbols, thousands separators and surrounding
            // spaces in string values.
            if (p.ValueKind == JsonValueKind.String && decimal.TryParse(p.GetString(), System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out decimal d2)) return d2;
            return null;
        }
        /// <summary>
        /// Returns the default JsonElement (ValueKind Undefined) when the child is missing or not
        /// an object, so chained JStr or JDec calls on it return "" or null instead of throwing.
        /// </summary>
        private static JsonElement JObj(JsonElement e, string name)
        {
            if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(name, out var p) || p.ValueKind != JsonValueKind.Object)
                return default;
            return p;
        }

        /// <summary>خطأ بسيط المستوى — يوحّد رسائل الخادم</summary>
        private string RegError(string code, string error)
        {
            // In Arabic mode the server's own error text is shown, or a generic retry message when
            // it is blank; the code table below applies only to English.
            if (_language == 0)
                return string.IsNullOrWhiteSpace(error) ? "تعذّر الاتصال بالخادم — حاول لاحقاً" : error;
            // A null code is treated as "", which lands in the default branch as "Server error
            // ()".
            switch (code ?? "")
            {
                case "invalid_credentials": return "Invalid company code or password";
                case "inactive":            return "Account not active";
                case "suspended":           return "Account suspended";
                case "device_limit":        return "Maximum licensed devices reached";
                case "code_required":       return "Enter company code";
                case "password_required":   return "Enter password";
                case "weak_password":       return "Password min 6 chars";
                case "name_required":       return "Enter Arabic company name";
                case "invalid_discount":    return "Invalid discount code";
                case "plan_unknown":        return "Unknown subscription plan";
                case "license_required":    return "The license agreement must be accepted";
                case "rate_limited":
                case "blocked":             return "Too many attempts — please try again later";
                case "no_server":           return "No available server — please try again later";
                case "timeout":             return "Server timed out — the company may already be registered. Try \"Existing Company\" before registering again";
                case "network":             return "Cannot reach the server — check your internet connection";
                default:                    return "Server error (" + code + ")";
            }
        }

        #endregion

        #region Existing Company
        /// <summary>
        /// Links this device to an existing company: checks the inputs, posts to "link", stores the
        /// token and company, verifies the company server, pulls users and permissions, then pulls
        /// all company data with progress shown. Early returns inside the try still pass through
        /// the finally block, which re-enables the button and hides the overlay.
        /// </summary>
        private async void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            txtExistError.Text = "";
            // The code and password are checked locally first so an empty field never causes a
            // server call.
            if (string.IsNullOrWhiteSpace(txtCompanyCode.Text)) { txtExistError.Text = _language == 0 ? "أدخل كود الشركة" : "Enter company code"; return; }
            if (string.IsNullOrEmpty(txtCompanyPass.Password)) { txtExistError.Text = _language == 0 ? "أدخل كلمة المرور" : "Enter password"; return; }

            ShowLoading(true, _language == 0 ? "جاري الاتصال بالسيرفر..." : "Connecting to server...");
            try
            {
                btnConnect.IsEnabled = false;
                // Public codes are sent upper-cased so entries in any case match; the server may
                // return a canonical form later.
                string publicCode = txtCompanyCode.Text.Trim().ToUpper();
                (bool Ok, JsonElement Data, string Code, string Error) r = await Helpers.WhisperClient.PostPublicAsync(MasterUrl, "link",
                    new Dictionary<string, object?>
                    {
                        ["app"] = REG_APP, ["product"] = REG_PRODUCT,
                        ["public_code"] = publicCode, ["password"] = txtCompanyPass.Password,
                        ["device_id"] = GetDeviceId(), ["device_name"] = Environment.MachineName,
                        ["local_ip"] = GetLocalIP()
                    });
                // Link failures are turned into messages by RegError, for example invalid
                // credentials or device limit.
                if (!r.Ok) { txtExistError.Text = RegError(r.Code, r.Error); return; }

                // A missing or non-numeric company_code becomes 0 and is rejected below together
                // with a blank token.
                int companyCode = (int)(JDec(r.Data, "company_code") ?? 0);
                string token = JStr(r.Data, "token");
                if (companyCode <= 0 || string.IsNullOrWhiteSpace(token))
                { txtExistError.Text = _language == 0 ? "رد غير متوقع من الخادم — حاول لاحقاً" : "Unexpected server response — try again later"; return; }
                // The token is stored before any later call that may need an authenticated
                // session.
                Helpers.WhisperClient.SetToken(MasterUrl, token, companyCode);

                // A public_code in the reply replaces what the user typed, so the cached and
                // displayed code follows the server's form.
                string resolvedCode = JStr(r.Data, "public_code");
                if (!string.IsNullOrWhiteSpace(resolvedCode)) publicCode = resolvedCode;
                string serverUrl    = JStr(r.Data, "server_url");
                string storageUrl   = JStr(r.Data, "storage_url");
                // An empty server_url keeps the previous _serverBaseUrl, which is then written to
                // company_info by the save below.
                if (!string.IsNullOrWhiteSpace(serverUrl)) _serverBaseUrl = serverUrl;
                JsonElement company = JObj(r.Data, "company");
                JsonElement sub     = JObj(r.Data, "subscription");

                ShowLoading(true, _language == 0 ? "جاري حفظ البيانات..." : "Saving data...");
                _actualCompanyCode = companyCode;
                // Company details come from the reply's company and subscription objects; if
                // either is missing, JObj makes the fields empty strings rather than throwing.
                SaveCompanyToLocalDb(companyCode, JStr(company, "name_ar"), JStr(company, "name_en"),
                                     JStr(company, "country"), JStr(company, "city"), JStr(company, "phone"),
                                     JStr(company, "email"), JStr(company, "cr_number"), JStr(company, "industry"),
                                     JStr(sub, "plan"));

                // The sync helper gets the server URLs only when the reply contains a server URL;
                // the storage URL is passed as received, possibly empty.
                if (!string.IsNullOrWhiteSpace(serverUrl))
                {
                    Helpers.ServerSyncHelper.SetServerUrls(serverUrl, storageUrl);
                }

                // التأكد من الخادم الحقيقي من الماستر قبل أي سحب
                ShowLoading(true, _language == 0 ? "جاري التأكد من خادم الشركة..." : "Verifying the company server...");
                // The note is appended to the success text; every outcome sets it, including an
                // exception from verification.
                string serverNote;
                try
                {
                    (bool ok, string serverUrl, string previousUrl, bool repaired, string error) vsm = await Helpers.ServerSyncHelper.VerifyServerFromMasterAsync();
                    if (vsm.ok)
                    {
                        _serverBaseUrl = vsm.serverUrl;
                        App.ServerUrl  = vsm.serverUrl;
                        // On a verified server, today's date is recorded under a per-company
                        // registry value, and the verified URL replaces _serverBaseUrl and
                        // App.ServerUrl after company_info has already been written.
                        try { Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\WorkHub", $"ServerVerified_{companyCode}", DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)); } catch { }
                        serverNote = vsm.repaired
                            ? (_language == 0 ? "✓ تم التأكد من خادم الشركة وتصحيحه" : "✓ Company server verified and corrected")
                            : (_language == 0 ? "✓ تم التأكد من خادم الشركة" : "✓ Company server verified");
                    }
                    else serverNote = _language == 0 ? "⚠ تعذّر التأكد من خادم الشركة الآن — يمكن التأكد لاحقاً من «ملف الشركة»" : "⚠ Could not verify the company server now — verify later from \"Company Profile\"";
                }
                catch { serverNote = _language == 0 ? "⚠ تعذّر التأكد من خادم الشركة الآن — يمكن التأكد لاحقاً من «ملف الشركة»" : "⚠ Could not verify the company server now — verify later from \"Company Profile\"";}

                // أول مزامنة للربط: آخر المستخدمين + الصلاحيات بالتسلسل قبل الدخول
                Helpers.SyncEngine.MarkInitialPullPending();
                // Removes a code '0' user whose plain and hashed passwords are both empty before
                // the pull, so the downloaded users are not mixed with that row.
                try { DatabaseHelper.ExecuteNonQuery("DELETE FROM pass WHERE code = '0' AND ISNULL(pass,'') = '' AND ISNULL(CAST(password_hash AS NVARCHAR(200)),'') = ''"); } catch { }
                ShowLoading(true, _language == 0 ? "جاري تنزيل المستخدمين والصلاحيات..." : "Downloading users & permissions...");
                // Users and permissions are pulled first, in the order given, on a worker thread
                // so the UI stays responsive.
                bool usersOk = await Task.Run(() => Helpers.SyncEngine.Instance.PullTablesAsync(new[] { "pass", "user_permissions" }));
                // Puts back a default code '0' Administrator row only when the pass table is empty
                // after the pull, so the table is never left with no users.
                try { DatabaseHelper.ExecuteNonQuery("IF NOT EXISTS (SELECT 1 FROM pass)\r\n                        INSERT INTO pass (code, name, pass, gendr, photo, lev)\r\n                        VALUES ('0', N'Administrator', N'', '0', 'men1.png', '0')"); } catch { }
                // Failing to get users stops the link before the full pull and leaves the
                // initial-pull-pending mark set.
                if (!usersOk)
                {
                    txtExistError.Text = _language == 0
                        ? "تعذر تنزيل بيانات المستخدمين من السيرفر — تأكد من الإنترنت وأعد المحاولة"
                        : "Failed to download users from server — check internet and retry";
                    return;
                }
                // Pull أول مرة يجلب كل الجداول مرة واحدة — نظهر تقدّمها على اللودر
                Action<string, int, int> pullProgress = (t, i, n) =>
                    Dispatcher.Invoke(() => ShowLoading(true,
                        _language == 0 ? $"جاري تنزيل بيانات الشركة... ({i}/{n})"
                                       : $"Downloading company data... ({i}/{n})"));
                // The progress handler is attached only for this pull and removed in finally, so
                // later pulls elsewhere do not update this window; it uses Dispatcher.Invoke
                // because the event can fire from the Task.Run thread.
                Helpers.SyncEngine.Instance.OnPullTableStart += pullProgress;
                bool pullOk;
                try { pullOk = await Task.Run(() => Helpers.SyncEngine.Instance.ForcePullAsync()); }
                finally { Helpers.SyncEngine.Instance.OnPullTableStart -= pullProgress; }
                // The pending mark is cleared only when the full pull succeeds; otherwise it stays
                // set while the success page is still shown.
                if (pullOk) Helpers.SyncEngine.ClearInitialPullPending();

                // The success page shows the public code but hides the keep-this-code warning,
                // since the user already had the code.
                _generatedCompanyCode = publicCode;
                CachePublicCodeLocally(_generatedCompanyCode);
                txtGeneratedCode.Text = _generatedCompanyCode;
                lblSuccessTitle.Text = _language == 0 ? "تم الربط بنجاح!" : "Connected Successfully!";
                lblSuccessDesc.Text = (_language == 0 ? "تم ربط هذا الجهاز بشركتك" : "This device is now connected")
                    + "\n" + serverNote;
                lblCodeWarning.Visibility = Visibility.Collapsed;
                ShowPage("success");
            }
            catch (Exception ex) { txtExistError.Text = "Error: " + ex.Message; }
            finally { btnConnect.IsEnabled = true; ShowLoading(false); }
        }
        #endregion

        #region New Company
        /// <summary>
        /// Registers a new company after the license agreement is accepted and local checks pass.
        /// It posts the form to "register", stores the token and public code, saves company_info
        /// and sets the server URLs. Unlike linking, it does no data pull here; the sync starts
        /// when the user clicks Start.
        /// </summary>
        private async void BtnRegister_Click(object sender, RoutedEventArgs e)
        {
            // اتفاقية الترخيص — قبل أي تحقق آخر
            if (!LicenseAgreementWindow.RequireAcceptance(this)) return;

            txtNewError.Text = "";
            if (string.IsNullOrWhiteSpace(txtNameAr.Text)) { txtNewError.Text = _language == 0 ? "أدخل اسم الشركة بالعربي" : "Enter Arabic company name"; txtNameAr.Focus(); return; }
            // Passwords shorter than six characters or differing from the confirmation are
            // rejected before contacting the server.
            if (string.IsNullOrEmpty(txtNewPass.Password) || txtNewPass.Password.Length < 6) { txtNewError.Text = _language == 0 ? "كلمة المرور 6 أحرف على الأقل" : "Password min 6 chars"; txtNewPass.Focus(); return; }
            if (txtNewPass.Password != txtConfirmPass.Password) { txtNewError.Text = _language == 0 ? "كلمة المرور غير متطابقة" : "Passwords don't match"; txtConfirmPass.Focus(); return; }

            ShowLoading(true, _language == 0 ? "جاري التسجيل..." : "Registering...");
            try
            {
                btnRegister.IsEnabled = false;

                var countryItem = cmbCountry.SelectedItem as ComboBoxItem;
                var industryItem = cmbIndustry.SelectedItem as ComboBoxItem;
                string countryTag  = countryItem?.Tag?.ToString() ?? "QA";
                string industryTag = industryItem?.Tag?.ToString() ?? "Other";

                var options = new List<string>();
                // The sales add-on trial is requested only when the box is ticked and the plan is
                // not the first (Free) one.
                if (chkSalesTrial.IsChecked == true && _selectedPlanIndex >= 1)
                    options.Add("sales_trial");

                // Text fields are trimmed for the request; an unselected country or industry falls
                // back to "QA" and "Other".
                var body = new Dictionary<string, object?>
                {
                    ["app"]             = REG_APP,
                    ["product"]         = REG_PRODUCT,
                    ["plan"]            = _selectedPlan,
                    ["name_ar"]         = txtNameAr.Text.Trim(),
                    ["name_en"]         = txtNameEn.Text.Trim(),
                    ["country"]         = countryTag,
                    ["city"]            = txtCity.Text.Trim(),
                    ["phone"]           = txtPhone.Text.Trim(),
                    ["email"]           = txtEmail.Text.Trim(),
                    ["cr_number"]       = txtCrNumber.Text.Trim(),
                    ["industry"]        = industryTag,
                    ["password"]        = txtNewPass.Password,
                    ["device_id"]       = GetDeviceId(),
                    ["device_name"]     = Environment.MachineName,
                    ["local_ip"]        = GetLocalIP(),
                    ["license_accepted"]= true,
                    ["license_version"] = "1.0",
                    ["options"]         = options,
                };
                // The discount code is attached only when the server has accepted it earlier in
                // this visit.
                if (_discountApplied && !string.IsNullOrWhiteSpace(_appliedDiscountCode))
                    body["discount_code"] = _appliedDiscountCode;

                (bool Ok, JsonElement Data, string Code, string Error) rr = await Helpers.WhisperClient.PostPublicAsync(MasterUrl, "register", body);
                if (!rr.Ok)
                {
                    // If the server rejects the discount at registration, the discount UI is reset
                    // so the user can re-enter or drop the code.
                    if (rr.Code == "invalid_discount") ResetDiscount();
                    txtNewError.Text = RegError(rr.Code, rr.Error);
                    return;
                }

                JsonElement root = rr.Data;
                _actualCompanyCode = (int)(JDec(root, "company_code") ?? 0);
                string token       = JStr(root, "token");
                // Same check as linking: a positive company code and a token are both required
                // before anything is saved.
                if (_actualCompanyCode <= 0 || string.IsNullOrWhiteSpace(token))
                { txtNewError.Text = _language == 0 ? "رد غير متوقع من الخادم — حاول لاحقاً" : "Unexpected server response — try again later"; return; }
                Helpers.WhisperClient.SetToken(MasterUrl, token, _actualCompanyCode);

                _serverBaseUrl = JStr(root, "server_url");
                string storageUrl = JStr(root, "storage_url");
                _generatedCompanyCode = JStr(root, "public_code");
                // When the reply has no public_code, one is derived locally from the company
                // number, e.g. "WH-" plus five symbols.
                if (string.IsNullOrWhiteSpace(_generatedCompanyCode))
                    _generatedCompanyCode = GeneratePublicCode(_actualCompanyCode);
                CachePublicCodeLocally(_generatedCompanyCode);
                // The plan confirmed by the server's subscription object is stored; if it is
                // absent, the locally selected plan is stored instead.
                string confirmedPlan = JStr(JObj(root, "subscription"), "plan");
                if (string.IsNullOrWhiteSpace(confirmedPlan)) confirmedPlan = _selectedPlan;

                ShowLoading(true, _language == 0 ? "جاري حفظ البيانات..." : "Saving data...");
                // _serverBaseUrl is assigned above before this call because SaveCompanyToLocalDb
                // reads it for server_url.
                SaveCompanyToLocalDb(_actualCompanyCode,
                    txtNameAr.Text, txtNameEn.Text, countryTag,
                    txtCity.Text, txtPhone.Text, txtEmail.Text,
                    txtCrNumber.Text, industryTag, confirmedPlan);

                // Only a non-empty server URL is handed to the sync helper.
                if (!string.IsNullOrWhiteSpace(_serverBaseUrl))
                    Helpers.ServerSyncHelper.SetServerUrls(_serverBaseUrl, storageUrl);

                txtGeneratedCode.Text = _generatedCompanyCode;
                lblSuccessTitle.Text = _language == 0 ? "تم التسجيل بنجاح!" : "Registration Successful!";
                lblSuccessDesc.Text = _language == 0 ? "احتفظ بكود الشركة التالي" : "Keep the following company code";
                lblCodeWarning.Visibility = Visibility.Visible;
                ShowPage("success");
            }
            catch (Exception ex) { txtNewError.Text = "Error: " + ex.Message; }
            finally { btnRegister.IsEnabled = true; ShowLoading(false); }
        }
        #endregion

        #region Save to local
        /// <summary>
        /// Keeps one company row: inserts when company_info is empty, otherwise updates the
        /// existing row or rows with the new details and marks them Connected. It then copies the
        /// id, names and server URL into App. Any failure is rethrown with a localized prefix,
        /// which callers show after "Error: ".
        /// </summary>
        private void SaveCompanyToLocalDb(int companyCode, string nameAr, string nameEn,
            string country, string city, string phone, string email,
            string crNumber, string industry, string subscriptionPlan = "Free")
        {
            try
            {
                // Each text value passes through Safe before being placed inside N'...' literals;
                // created_date, Iding and pc_nm are set only on insert and left unchanged on
                // update.
                DatabaseHelper.ExecuteNonQuery($@"
                    IF NOT EXISTS (SELECT 1 FROM company_info)
                        INSERT INTO company_info (
                            company_code, company_name_ar, company_name_en,
                            country, city, phone, email, cr_number, industry,
                            server_url, last_sync_date, sync_status, is_active,
                            subscription_plan, created_date, Iding, pc_nm
                        ) VALUES (
                            {companyCode}, N'{Safe(nameAr)}', N'{Safe(nameEn)}',
                            N'{Safe(country)}', N'{Safe(city)}', N'{Safe(phone)}', N'{Safe(email)}',
                            N'{Safe(crNumber)}', N'{Safe(industry)}', N'{Safe(_serverBaseUrl)}',
                            GETDATE(), 'Connected', 1, N'{Safe(subscriptionPlan)}',
                            GETDATE(), 0, N'{Environment.MachineName}')
                    ELSE
                        UPDATE company_info SET
                            company_code = {companyCode},
                            company_name_ar = N'{Safe(nameAr)}', company_name_en = N'{Safe(nameEn)}',
                            country = N'{Safe(country)}', city = N'{Safe(city)}',
                            phone = N'{Safe(phone)}', email = N'{Safe(email)}',
                            cr_number = N'{Safe(crNumber)}', industry = N'{Safe(industry)}',
                            server_url = N'{Safe(_serverBaseUrl)}',
                            subscription_plan = N'{Safe(subscriptionPlan)}',
                            last_sync_date = GETDATE(), sync_status = 'Connected'");

                // The App fields are updated only after the SQL succeeds, so a failed save leaves
                // them unchanged.
                App.CompanyId      = companyCode;
                App.CompanyNameAr  = nameAr;
                App.CompanyNameEn  = nameEn;
                App.ServerUrl      = _serverBaseUrl;
            }
            catch (Exception ex)
            {
                // The original message is kept in the text, but the original exception is not
                // attached as an inner exception.
                throw new Exception(_language == 0 ? "خطأ في حفظ البيانات محلياً: " + ex.Message
                                                    : "Error saving locally: " + ex.Message);
            }
        }

        /// <summary>
        /// Null becomes "" before DatabaseHelper.SafeString, so callers may pass null fields from
        /// JStr or text boxes.
        /// </summary>
        private string Safe(string t) => DatabaseHelper.SafeString(t ?? "");
        /// <summary>
        /// Removes every single quote and trims; null or empty input gives "".
        /// </summary>
        private string SafeSql(string t)
        {
            return !string.IsNullOrEmpty(t) ? t.Replace("'", "").Trim() : "";
        }

        /// <summary>
        /// Builds a stable 16-hex-character id from machine name, user name and OS version, so the
        /// same account on the same machine always sends the same device_id.
        /// </summary>
        private string GetDeviceId()
        {
            try
            {
                // Changing the user name or OS version changes the id.
                string info = $"{Environment.MachineName}_{Environment.UserName}_{Environment.OSVersion}";
                using var sha = SHA256.Create();
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(info));
                // Keeps the first 16 of 64 uppercase hex digits, i.e. the first 8 hash bytes.
                return BitConverter.ToString(hash).Replace("-", "").Substring(0, 16);
            }
            catch { return Guid.NewGuid().ToString("N").Substring(0, 16); }
        }

        private string GetLocalIP()
        {
            try
            {
                var host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                foreach (var ip in host.AddressList)
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        return ip.ToString();
            }
            catch { }
            return "0.0.0.0";
        }
        #endregion

        /// <summary>
        /// An empty message keeps the overlay's previous text, so ShowLoading(false) does not clear
        /// it.
        /// </summary>
        private void ShowLoading(bool show, string msg = "")
        {
            loadingOverlay.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            if (!string.IsNullOrEmpty(msg)) txtLoading.Text = msg;
        }

        /// <summary>
        /// Starts a company-info sync for _actualCompanyCode in the background without waiting,
        /// then closes the window with DialogResult true to show that setup completed.
        /// </summary>
        private async void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            // The discard means sync errors are not seen here.
            _ = Task.Run(async () => await Helpers.ServerSyncHelper.SyncCompanyInfoAsync(_actualCompanyCode));
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Sets every visible label, button and combo item for the current language, including flow
        /// direction. It also resets the loading, success and plan-section texts to their defaults.
        /// </summary>
        private void ApplyLanguage()
        {
            txtLangBtn.Text = _language == 0 ? "EN" : "ع";
            // Language 0 switches the whole window to right-to-left.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtHeaderTitle.Text = "إعداد الشركة"; txtHeaderSub.Text = "مرحباً بك في Work Hub";
                lblChooseTitle.Text = "كيف تريد البدء؟";
                lblNewTitle.Text = "شركة جديدة"; lblNewDesc.Text = "تسجيل شركتك لأول مرة";
                lblExistTitle.Text = "شركة قائمة"; lblExistDesc.Text = "لديك كود شركة وتريد ربط هذا الجهاز";
                lblExistPageTitle.Text = "ربط بشركة قائمة"; lblExistPageDesc.Text = "أدخل كود الشركة وكلمة المرور للربط";
                lblCompanyCode.Text = "كود الشركة";
                lblCompanyPass.Text = "كلمة مرور الشركة";
                lblServerUrl.Text = "عنوان السيرفر";
                btnConnect.Content = "🔗 ربط الجهاز";
                lblNewPageTitle.Text = "تسجيل شركة جديدة"; lblNewPageDesc.Text = "أدخل البيانات الأساسية لشركتك";
                lblNameAr.Text = "اسم الشركة (عربي)"; lblNameEn.Text = "اسم الشركة (إنجليزي)";
                lblCountry.Text = "الدولة"; lblCity.Text = "المدينة";
                lblPhone.Text = "الهاتف"; lblEmail.Text = "البريد الإلكتروني";
                lblCrNumber.Text = "السجل التجاري"; lblIndustry.Text = "القطاع";
                lblPassSection.Text = "🔐 كلمة مرور الشركة (مهمة جداً — احتفظ بها)";
                lblNewPass.Text = "كلمة المرور"; lblConfirmPass.Text = "تأكيد كلمة المرور";
                // The add-on trial length is fixed at 14 days in both languages, unlike the plan
                // trial, which comes from _trialDays.
                txtChkSalesTrial.Text = $"🎁 تجربة مجانية لإضافة «المبيعات والتوزيع» لمدة {14} يوماً";
                lblNewServerUrl.Text = "عنوان السيرفر";
                btnRegister.Content = "🚀 تسجيل الشركة";
                btnBackFromExist.Content = "⬅ رجوع"; btnBackFromNew.Content = "⬅ رجوع";
                lblSuccessTitle.Text = "تم التسجيل بنجاح!";
                lblSuccessDesc.Text = "احتفظ بكود الشركة التالي";
                lblCodeLabel.Text = "كود الشركة";
                lblCodeWarning.Text = "⚠️ هذا الكود مطلوب لربط أجهزة أخرى — احتفظ به في مكان آمن";
                btnStart.Content = "🚀 بدء استخدام Work Hub";
                txtLoading.Text = "جاري الاتصال...";
                itemQA.Content = "قطر"; itemAE.Content = "الإمارات"; itemSA.Content = "السعودية";
                itemKW.Content = "الكويت"; itemBH.Content = "البحرين"; itemOM.Content = "عمان";
                itemEG.Content = "مصر";
                itemTech.Content = "تقنية"; itemTrade.Content = "تجارة"; itemService.Content = "خدمات";
                itemConst.Content = "مقاولات"; itemHealth.Content = "صحة"; itemEdu.Content = "تعليم";
                itemFood.Content = "أغذية"; itemOther.Content = "أخرى";
                lblPlanSection.Text = "اختر خطة الاشتراك";
                lblPlanSectionDesc.Text = $"ستحصل على {_trialDays} يوم تجربة مجانية"; txtPlanLoading.Text = "جاري تحميل الخطط...";
                lblDiscountSection.Text = "كود خصم (اختياري)"; lblDiscountSectionDesc.Text = "أدخل كود الخصم للحصول على تخفيض";
                btnApplyDiscount.Content = "✓ تطبيق";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtHeaderTitle.Text = "Company Setup"; txtHeaderSub.Text = "Welcome to Work Hub";
                lblChooseTitle.Text = "How would you like to start?";
                lblNewTitle.Text = "New Company"; lblNewDesc.Text = "Register your company for the first time";
                lblExistTitle.Text = "Existing Company"; lblExistDesc.Text = "You have a company code and want to link this device";
                lblExistPageTitle.Text = "Connect to Existing Company"; lblExistPageDesc.Text = "Enter your company code and password";
                lblCompanyCode.Text = "Company Code"; lblCompanyPass.Text = "Company Password";
                lblServerUrl.Text = "Server URL"; btnConnect.Content = "🔗 Connect Device";
                lblNewPageTitle.Text = "Register New Company"; lblNewPageDesc.Text = "Enter your company's basic info";
                lblNameAr.Text = "Company Name (Arabic)"; lblNameEn.Text = "Company Name (English)";
                lblCountry.Text = "Country"; lblCity.Text = "City";
                lblPhone.Text = "Phone"; lblEmail.Text = "Email";
                lblCrNumber.Text = "CR Number"; lblIndustry.Text = "Industry";
                lblPassSection.Text = "🔐 Company Password (Very Important — Keep it safe)";
                lblNewPass.Text = "Password"; lblConfirmPass.Text = "Confirm Password";
                txtChkSalesTrial.Text = $"🎁 {14}-day free trial of the \"Sales & Distribution\" add-on";
                lblNewServerUrl.Text = "Server URL";
                btnRegister.Content = "🚀 Register Company";
                btnBackFromExist.Content = "⬅ Back"; btnBackFromNew.Content = "⬅ Back";
                lblSuccessTitle.Text = "Registration Successful!";
                lblSuccessDesc.Text = "Keep the following company code";
                lblCodeLabel.Text = "Company Code";
                lblCodeWarning.Text = "⚠️ This code is needed to connect other devices — keep it safe";
                btnStart.Content = "🚀 Start using Work Hub";
                txtLoading.Text = "Connecting...";
                itemQA.Content = "Qatar"; itemAE.Content = "UAE"; itemSA.Content = "Saudi Arabia";
                itemKW.Content = "Kuwait"; itemBH.Content = "Bahrain"; itemOM.Content = "Oman";
                itemEG.Content = "Egypt";
                itemTech.Content = "Technology"; itemTrade.Content = "Trading"; itemService.Content = "Services";
                itemConst.Content = "Construction"; itemHealth.Content = "Healthcare"; itemEdu.Content = "Education";
                itemFood.Content = "Food & Beverage"; itemOther.Content = "Other";
                lblPlanSection.Text = "Choose Subscription Plan";
                lblPlanSectionDesc.Text = $"You'll get {_trialDays} days free trial"; txtPlanLoading.Text = "Loading plans...";
                lblDiscountSection.Text = "Discount Code (optional)"; lblDiscountSectionDesc.Text = "Enter a discount code for a special offer";
                btnApplyDiscount.Content = "✓ Apply";
            }
        }

        /// <summary>
        /// Sets the two border backgrounds directly and replaces the window-level brush resources
        /// for the chosen theme. Plan rows are built in code and use _isDarkMode only on their next
        /// rebuild.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            // Stored first so BuildPlanSelectionRows, which reads it, sees the new theme.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                windowBorder.Background = ToBrush("#1E293B");
                mainBorder.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
                Resources["InputBackgroundBrush"] = ToBrush("#0F172A");
                Resources["InputForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["OverlayBrush"] = ToBrush("#CC0F172A");
                Resources["ChoiceCardBrush"] = ToBrush("#273548");
                Resources["PasswordSectionBrush"] = ToBrush("#1C2A3A");
                Resources["PasswordLabelBrush"] = ToBrush("#F59E0B");
                Resources["SuccessBoxBrush"] = ToBrush("#1A2E25");
            }
            else
            {
                windowBorder.Background = new SolidColorBrush(Colors.White);
                mainBorder.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
                Resources["InputBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["InputForegroundBrush"] = ToBrush("#1E293B");
                Resources["OverlayBrush"] = ToBrush("#80FFFFFF");
                Resources["ChoiceCardBrush"] = ToBrush("#F8FAFC");
                Resources["PasswordSectionBrush"] = ToBrush("#FFF7ED");
                Resources["PasswordLabelBrush"] = ToBrush("#92400E");
                Resources["SuccessBoxBrush"] = ToBrush("#F0FDF4");
            }
        }

        /// <summary>
        /// Parses a colour string such as "#1E293B" or the eight-digit "#CC0F172A" form with alpha
        /// into a new brush on each call.
        /// </summary>
        private SolidColorBrush ToBrush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
    }
}
