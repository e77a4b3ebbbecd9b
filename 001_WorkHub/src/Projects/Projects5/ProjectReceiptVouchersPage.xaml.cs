/*
 * Records, edits, cancels, previews and prints receipt vouchers for project payments, stored in
 * the project_receipt_vouchers table and shown in a grid bound to _items. The constructor checks
 * access, fills the combo boxes, applies language and theme, loads the grid and resets the form to
 * a new voucher. Picking a grid row copies it into the form and sets _editId, and BtnSave_Click
 * uses _editId to choose between an UPDATE and an INSERT; an insert first reserves its number
 * through VoucherNumbers.ReserveAsync. After each write, TrackVoucher queues the stored row for
 * sync and RecomputeReceivable rewrites collected, remaining and status on the linked receivable.
 * The _loadingForm flag stops the selection-changed handlers from reacting while code fills the
 * form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Controls;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects5
{
    /// <summary>
    /// سندات القبض — سند قبض إلكتروني لكل دفعة مستلمة من عميل، يُطبع ويُصدَّر PDF ويُشارك برابط،
    /// برقم ترتيبي مستقل يكمّل الدفتر الورقي.
    /// السند المربوط بمستخلص يعيد حساب المحصَّل والمتبقي للمستخلص تلقائياً. ثنائي اللغة.
    /// </summary>
    public partial class ProjectReceiptVouchersPage : UserControl, IThemeable
    {
        /// <summary>
        /// Every voucher query on this page uses this table name, and TrackVoucher sends it as the
        /// sync table name.
        /// </summary>
        private const string TABLE_NAME = "project_receipt_vouchers";
        /// <summary>
        /// Feature key passed to PermissionGate and FeatureGate for every access, add, edit and
        /// delete check on this page.
        /// </summary>
        private const string FEATURE = "project_finance";

        /// <summary>
        /// Read once in the constructor; 0 picks Arabic text and the aname columns, any other value
        /// picks English, so the page must be rebuilt to follow a later language change.
        /// </summary>
        private int _language;   // 0=عربي 1=English
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or the SyncService constructor throws; TrackVoucher
        /// and RecomputeReceivable then write locally and skip sync tracking.
        /// </summary>
        private SyncService? _syncService;

        /// <summary>
        /// Bound to dgData; LoadData clears and refills it, and UpdateDashboard, printing,
        /// cancelling and the preview all read from it by voucher code.
        /// </summary>
        private readonly ObservableCollection<VoucherItem> _items = new();
        /// <summary>
        /// Master currency list; cmbCurrency gets a ToList copy, so anything added here appears in
        /// the combo only after ItemsSource is assigned again.
        /// </summary>
        private readonly List<CurrencyOption> _currencies = new();

        /// <summary>
        /// True while BtnNew_Click or DgData_SelectionChanged fill controls from code; the project
        /// and receivable handlers then return early, and the currency handler keeps the rate text
        /// as set.
        /// </summary>
        private bool _loadingForm;
        /// <summary>
        /// Empty means the form holds a new, unsaved voucher; otherwise it is the code of the
        /// voucher being edited, and it is also set right after an insert so the next save becomes
        /// an update.
        /// </summary>
        private string _editId = "";
        private string _editReceivable = "";   // المستخلص المرتبط عند التحميل (لإعادة حساب الطرفين)
        /// <summary>
        /// BtnSave_Click compares the entered number with this value to tell ReserveAsync whether
        /// the user typed a number of their own.
        /// </summary>
        private int _suggestedNo;               // الرقم المقترح من الآلة — يُرسَل للسيرفر للتحقق
        /// <summary>
        /// Used for all number parsing and formatting that ends up in SQL, so decimals always use a
        /// dot whatever the machine culture is.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// The order of steps matters: the language must be set before LoadCombos builds its
        /// captions, the grid is bound before LoadData fills _items, and BtnNew_Click runs last so
        /// the form starts with a suggested number.
        /// </summary>
        public ProjectReceiptVouchersPage()
        {
            InitializeComponent();
            // When access is refused the constructor stops here, so no data is loaded and
            // _syncService stays null.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // Button permissions are applied on Loaded, once the buttons exist in the visual tree,
            // and again on every later Loaded.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // VoucherItem gets the language before any item is created from LoadData.
            VoucherItem.SetLanguage(_language);
            // Any failure to build the sync service is ignored; the page still works against the
            // local database.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
            LoadData();
            // Called with null arguments only to put the form into the new-voucher state.
            BtnNew_Click(null, null);
        }

        // ===============================================================
        #region تحميل القوائم
        // ===============================================================
        private void LoadCombos()
        {
            // Project names come from the column for the current language and fall back to ename
            // through ISNULL when it is NULL.
            string nameCol = _language == 0 ? "aname" : "ename";
            try
            {
                var projects = new List<KeyValuePair<string, string>>();
                // Each project becomes a pair whose key is the trimmed code and whose value is
                // "code - name", newest codes first.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC").Rows)
                    projects.Add(new KeyValuePair<string, string>((r["code"]?.ToString() ?? "").Trim(),
                        (r["code"]?.ToString() ?? "").Trim() + " - " + (r["pname"]?.ToString() ?? "").Trim()));
                // The form combo gets its own copy without an "All" entry, so a voucher cannot be
                // saved against the empty key.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(projects);
                cmbProject.DisplayMemberPath = "Value";
                cmbProject.SelectedValuePath = "Key";

                // تصفية الجدول — يضاف "الكل"
                var filt = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— الكل —" : "— All —") };
                // The filter list starts with an empty key meaning "all"; LoadData adds no project
                // condition when the key is empty.
                filt.AddRange(projects);
                cmbFilterProject.ItemsSource = filt;
                cmbFilterProject.DisplayMemberPath = "Value";
                cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            // Built outside the try block so the status, method and currency lists are filled even
            // when the project query fails. The keys match the values stored in the status column,
            // and the empty key means no status filter.
            var statuses = new List<KeyValuePair<string, string>>
            {
                new("",          _language == 0 ? "— الكل —" : "— All —"),
                new("Active",    _language == 0 ? "ساري"   : "Active"),
                new("Cancelled", _language == 0 ? "ملغى"   : "Cancelled"),
            };
            cmbFilterStatus.ItemsSource = statuses;
            cmbFilterStatus.DisplayMemberPath = "Value";
            cmbFilterStatus.SelectedValuePath = "Key";
            cmbFilterStatus.SelectedIndex = 0;

            // These keys are stored in pay_method and compared by CmbMethod_SelectionChanged,
            // UpdateDashboard and BtnSave_Click; index 0 makes Cash the default.
            var methods = new List<KeyValuePair<string, string>>
            {
                new("Cash",     _language == 0 ? "نقداً"     : "Cash"),
                new("Cheque",   _language == 0 ? "شيك"       : "Cheque"),
                new("Transfer", _language == 0 ? "تحويل بنكي" : "Bank transfer"),
            };
            cmbMethod.ItemsSource = methods;
            cmbMethod.DisplayMemberPath = "Value";
            cmbMethod.SelectedValuePath = "Key";
            cmbMethod.SelectedIndex = 0;

            LoadCurrencies();
        }

        /// <summary>
        /// قراءة عملات "إعدادات العملات" مع أسعار الصرف للعملة الأساسية.
        /// المبلغ بالعملة المختارة × السعر = المبلغ بالعملة الأساسية (المستخدم في المحاسبة).
        /// </summary>
        private void LoadCurrencies()
        {
            // Cleared first so a repeated call does not duplicate entries.
            _currencies.Clear();
            try
            {
                // Inactive currencies are skipped, and a NULL is_active counts as active. Ordering
                // by is_default descending puts the default currency first, so _currencies[0] is
                // the default whenever one exists.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    @"SELECT currency_code, ISNULL(aname,'') AS aname, ISNULL(ename,'') AS ename,
                    ISNULL(exchange_rate,1) AS rate, ISNULL(decimal_places,2) AS dp, ISNULL(is_default,0) AS isdef
                    FROM currencies WHERE ISNULL(is_active,1)=1 ORDER BY is_default DESC, Id").Rows)
                {
                    var code = (r["currency_code"]?.ToString() ?? "").Trim();
                    // Rows with a blank currency code are skipped.
                    if (code.Length == 0) continue;
                    // A rate of zero or less is stored as 1, so amount × rate can never wipe out
                    // the base amount; for example, a stored rate of 0 becomes 1.
                    var c = new CurrencyOption
                    {
                        Code = code,
                        NameAr = r["aname"]?.ToString() ?? "",
                        NameEn = r["ename"]?.ToString() ?? "",
                        Rate = Convert.ToDecimal(r["rate"]) <= 0 ? 1 : Convert.ToDecimal(r["rate"]),
                        Decimals = Convert.ToInt32(r["dp"]),
                        IsBase = Convert.ToBoolean(r["isdef"])
                    };
                    _currencies.Add(c);
                }
            }
            catch { }

            // Reached when the query failed or returned no usable row: a single base currency is
            // built from company_info, or from the fixed code when that lookup fails or comes back
            // blank.
            if (_currencies.Count == 0)
            {
                string baseCode = "QAR";
                try { baseCode = (DatabaseHelper.ExecuteScalar("SELECT TOP 1 currency_code FROM company_info")?.ToString() ?? "QAR").Trim(); } catch { }
                if (string.IsNullOrEmpty(baseCode)) baseCode = "QAR";
                _currencies.Add(new CurrencyOption { Code = baseCode, Rate = 1, Decimals = 2, IsBase = true });
            }
            // Guarantees at least one base currency; the list is never empty at this point, so
            // index 0 always exists.
            if (!_currencies.Any(c => c.IsBase)) _currencies[0].IsBase = true;

            foreach (var c in _currencies)
            {
                // The combo caption is the code plus the main currency name that AmountInWords
                // returns for the current language.
                var nm = AmountInWords.NamesFor(c.Code, c.NameAr, c.NameEn);
                c.Display = c.Code + " - " + (_language == 0 ? nm.MainAr : nm.MainEn);
            }
            // The combo gets a copy; DgData_SelectionChanged reassigns it when it adds an unknown
            // currency.
            cmbCurrency.ItemsSource = _currencies.ToList();
            cmbCurrency.DisplayMemberPath = "Display";
            cmbCurrency.SelectedValuePath = "Code";
        }

        /// <summary>
        /// Relies on LoadCurrencies leaving at least one entry; the fallback to index 0 only
        /// applies if no entry is marked as base.
        /// </summary>
        private CurrencyOption BaseCurrency => _currencies.FirstOrDefault(c => c.IsBase) ?? _currencies[0];

        /// <summary>
        /// With nothing selected, reads fall back to the base currency, so callers always get a
        /// currency.
        /// </summary>
        private CurrencyOption CurrentCurrency => cmbCurrency.SelectedItem as CurrencyOption ?? BaseCurrency;

        /// <summary>
        /// المستخلصات المربوطة بالمشروع — يُعرض المتبقي في التسمية لتسهل المطابقة.
        /// </summary>
        private void LoadReceivables(string projectCode, string keepCode = "")
        {
            // The list always begins with a "None" entry whose key is empty, so a voucher can be
            // saved with no receivable; with no project, that entry is all the list holds.
            var list = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— بدون —" : "— None —") };
            try
            {
                if (!string.IsNullOrEmpty(projectCode))
                {
                    // Only receivables of this project that are not deleted are listed, newest
                    // code first. The caption rounds the remaining amount with N0, so 12500.4
                    // shows as 12,500 in a culture that groups with commas.
                    foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                        $@"SELECT code, ISNULL(net_due,0) AS net_due, ISNULL(remaining,0) AS remaining
                        FROM project_receivables WHERE is_deleted=0 AND LTRIM(RTRIM(project_code)) = N'{DatabaseHelper.SafeString(projectCode)}'
                        ORDER BY code DESC").Rows)
                    {
                        var code = r["code"]?.ToString()?.Trim() ?? "";
                        var rem = Convert.ToDecimal(r["remaining"]);
                        list.Add(new KeyValuePair<string, string>(code,
                            _language == 0 ? $"{code} — المتبقي {rem:N0}" : $"{code} — remaining {rem:N0}"));
                    }
                }
            }
            catch { }
            cmbReceivable.ItemsSource = list;
            cmbReceivable.DisplayMemberPath = "Value";
            cmbReceivable.SelectedValuePath = "Key";
            // Restores keepCode when it is still in the list, otherwise selects None. Setting
            // SelectedValue raises CmbReceivable_SelectionChanged, which does nothing while
            // _loadingForm is set or the key is empty.
            cmbReceivable.SelectedValue = list.Any(i => i.Key == keepCode) ? keepCode : "";
        }

        // ===============================================================
        #endregion

        // ===============================================================
        #region تحميل البيانات
        // ===============================================================
        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        private void LoadData()
        {
            // Cleared before the query; if the query throws, the grid stays empty or part-filled
            // and only the status bar shows the error.
            _items.Clear();
            try
            {
                // The current filter selections; an empty value means that filter is off.
                string proj = ((cmbFilterProject.SelectedValue ?? "").ToString() ?? "").Trim();
                string st = ((cmbFilterStatus.SelectedValue ?? "").ToString() ?? "").Trim();
                string prjCol = _language == 0 ? "aname" : "ename";
                // Soft-deleted rows are left out, and a NULL is_deleted counts as not deleted.
                string whereF = "WHERE ISNULL(v.is_deleted,0)=0";
                if (!string.IsNullOrEmpty(proj)) whereF += $" AND LTRIM(RTRIM(v.project_code)) = N'{DatabaseHelper.SafeString(proj)}'";
                // A NULL status counts as Active, so such rows also match the Active filter.
                if (!string.IsNullOrEmpty(st)) whereF += $" AND ISNULL(v.status, N'Active') = N'{DatabaseHelper.SafeString(st)}'";

                // The joins add the project name in the page language and the currency's decimal
                // places, which default to 2 when the currency row is missing; rows come newest
                // number first, then by Id.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $@"
SELECT v.*, ISNULL(p.{prjCol}, p.ename) AS prj_name, ISNULL(c.decimal_places, 2) AS dp
FROM {TABLE_NAME} v
LEFT JOIN projects p ON LTRIM(RTRIM(v.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN currencies c ON c.currency_code = v.currency_code
{whereF} ORDER BY v.voucher_no DESC, v.Id DESC").Rows)
                {
                    // Missing values get defaults: voucher number 0, rate 1, method Cash, status
                    // Active; Str, Dec and Dte also tolerate a column that is absent from the
                    // result.
                    _items.Add(new VoucherItem
                    {
                        Code = Str(r, "code"), VoucherNo = r["voucher_no"] != DBNull.Value ? Convert.ToInt32(r["voucher_no"]) : 0,
                        Date = Dte(r, "voucher_date"), ProjectCode = Str(r, "project_code"), ProjectName = Str(r, "prj_name"),
                        ReceivableCode = Str(r, "receivable_code"), ReceivedFrom = Str(r, "received_from"),
                        Amount = Dec(r, "amount"), Currency = Str(r, "currency_code"),
                        Rate = r["exchange_rate"] != DBNull.Value ? Convert.ToDecimal(r["exchange_rate"]) : 1,
                        AmountBase = Dec(r, "amount_base"),
                        Method = Or(Str(r, "pay_method"), "Cash"),
                        ChequeNo = Str(r, "cheque_no"), ChequeDate = Dte(r, "cheque_date"), Bank = Str(r, "bank_name"),
                        BeingFor = Str(r, "being_for"),
                        WordsAr = Str(r, "amount_words_ar"), WordsEn = Str(r, "amount_words_en"),
                        Status = Or(Str(r, "status"), "Active"), CancelReason = Str(r, "cancel_reason"),
                        ShareUrl = Str(r, "share_url"), Decimals = Convert.ToInt32(r["dp"])
                    });
                }
                // The dashboard is built from the filtered list, so its totals cover only the rows
                // currently shown.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} سند" : $"{_items.Count} vouchers";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Returns the fallback only for null or empty text.
        /// </summary>
        private static string Or(string v, string d) => string.IsNullOrEmpty(v) ? d : v;
        /// <summary>
        /// Gives "" for a missing column or a DBNull, and trims every other value.
        /// </summary>
        private static string Str(DataRow r, string c) => r.Table.Columns.Contains(c) && r[c] != DBNull.Value ? (r[c]?.ToString() ?? "").Trim() : "";
        /// <summary>
        /// Gives 0 for a missing column or a DBNull.
        /// </summary>
        private static decimal Dec(DataRow r, string c) => r.Table.Columns.Contains(c) && r[c] != DBNull.Value ? Convert.ToDecimal(r[c]) : 0;
        /// <summary>
        /// Gives null for a missing column or a DBNull, so optional dates stay empty.
        /// </summary>
        private static DateTime? Dte(DataRow r, string c) => r.Table.Columns.Contains(c) && r[c] != DBNull.Value ? Convert.ToDateTime(r[c]) : (DateTime?)null;

        /// <summary>
        /// Cancelled vouchers count only toward txtCancelled. Every method other than Cash, meaning
        /// cheques and transfers, goes into the cheque total. Example: active Cash 100 and Transfer
        /// 50 plus one cancelled Cheque of 30 give count 2, total 150, cash 100, cheque 50,
        /// cancelled 1.
        /// </summary>
        private void UpdateDashboard()
        {
            var active = _items.Where(x => !x.IsCancelled).ToList();
            txtCount.Text = active.Count.ToString();
            // Totals add amount_base, which was fixed with the exchange rate in force when each
            // voucher was saved.
            txtTotal.Text = $"{active.Sum(x => x.AmountBase):N2} {BaseCurrency.Code}";
            txtCash.Text = active.Where(x => x.Method == "Cash").Sum(x => x.AmountBase).ToString("N2");
            txtCheque.Text = active.Where(x => x.Method != "Cash").Sum(x => x.AmountBase).ToString("N2");
            txtCancelled.Text = _items.Count(x => x.IsCancelled).ToString();
        }

        /// <summary>قراءة قيمة رقمية من نص بثقافة ثابتة — صفر إن تعذّرت القراءة.</summary>
        private static decimal Num(string t) => decimal.TryParse((t ?? "").Trim().Replace(",", ""), NumberStyles.Any, Inv, out var d) ? d : 0;
        #endregion

        // ===============================================================
        #region العرض
        // ===============================================================
        private void CmbProject_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Skipped during programmatic fills because DgData_SelectionChanged reloads the
            // receivables itself with the voucher's own receivable kept.
            if (_loadingForm) return;
            var pc = (cmbProject.SelectedValue ?? "").ToString()?.Trim() ?? "";
            // Changing the project drops any receivable picked for the previous project.
            LoadReceivables(pc, "");
            // The project's client name fills "received from" only when that box is empty, so
            // typed text is never overwritten.
            if (string.IsNullOrWhiteSpace(txtReceivedFrom.Text) && pc.Length > 0)
            {
                try
                {
                    txtReceivedFrom.Text = DatabaseHelper.ExecuteScalar(
                        $"SELECT TOP 1 ISNULL(client_name,'') FROM projects WHERE LTRIM(RTRIM(code)) = N'{DatabaseHelper.SafeString(pc)}'")?.ToString()?.Trim() ?? "";
                }
                catch { }
            }
        }

        /// <summary>اختيار المستخلص يقترح المبلغ المتبقي والجهة والبيان — اقتراحات قابلة للتعديل.</summary>
        private void CmbReceivable_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Skipped during programmatic fills so a loaded voucher's stored values are not
            // replaced by suggestions.
            if (_loadingForm) return;
            var rc = (cmbReceivable.SelectedValue ?? "").ToString()?.Trim() ?? "";
            // Choosing None leaves the current field values as they are.
            if (rc.Length == 0) return;
            try
            {
                var t = DatabaseHelper.ExecuteQuery(
                    $"SELECT TOP 1 ISNULL(client_name,'') AS cn, ISNULL(remaining,0) AS rem, ISNULL(invoice_no,'') AS inv FROM project_receivables WHERE code = N'{DatabaseHelper.SafeString(rc)}'");
                if (t.Rows.Count == 0) return;
                var cn = t.Rows[0]["cn"]?.ToString()?.Trim() ?? "";
                // Each suggestion fills only an empty field, and the amount is filled only when it
                // is 0 or unreadable: after BtnNew_Click sets "0", a remaining amount of 3400.50
                // becomes "3400.5".
                if (cn.Length > 0 && string.IsNullOrWhiteSpace(txtReceivedFrom.Text)) txtReceivedFrom.Text = cn;
                if (Num(txtAmount.Text) <= 0) txtAmount.Text = Convert.ToDecimal(t.Rows[0]["rem"]).ToString("0.##", Inv);
                // The description names the receivable and adds the invoice number only when one
                // exists.
                if (string.IsNullOrWhiteSpace(txtBeingFor.Text))
                {
                    var inv = t.Rows[0]["inv"]?.ToString()?.Trim() ?? "";
                    txtBeingFor.Text = _language == 0
                        ? "دفعة من المستخلص " + rc + (inv.Length > 0 ? " — فاتورة " + inv : "")
                        : "Payment against certificate " + rc + (inv.Length > 0 ? " — invoice " + inv : "");
                }
            }
            catch { }
        }

        /// <summary>
        /// Also called directly with null arguments by BtnNew_Click. When the user changes the
        /// currency, the rate box takes that currency's configured rate (always 1 for the base
        /// currency); during a programmatic fill the stored rate stays. Words are redone because
        /// the currency names and decimals change them.
        /// </summary>
        private void CmbCurrency_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            var c = CurrentCurrency;
            // The format keeps up to six decimals, so a rate of 3.64 shows as "3.64".
            if (!_loadingForm) txtRate.Text = c.IsBase ? "1" : c.Rate.ToString("0.######", Inv);
            txtRate.IsEnabled = !c.IsBase;
            RefreshWords();
        }

        /// <summary>
        /// Cheque number and date are enabled only for Cheque, the bank for Cheque and Transfer.
        /// Values are not cleared here; BtnSave_Click drops those that do not apply to the chosen
        /// method.
        /// </summary>
        private void CmbMethod_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            var m = (cmbMethod.SelectedValue ?? "Cash").ToString() ?? "Cash";
            bool cheque = m == "Cheque";
            txtChequeNo.IsEnabled = cheque; dpChequeDate.IsEnabled = cheque;
            txtBank.IsEnabled = m != "Cash";
        }

        /// <summary>المبلغ كتابةً يتحدّث مع كل تغيير في المبلغ.</summary>
        private void Amount_TextChanged(object s, TextChangedEventArgs e) => RefreshWords();

        /// <summary>
        /// Returns an empty pair for a zero or unreadable amount; otherwise both texts use the
        /// selected currency's names and decimal places. BtnSave_Click stores these results, not
        /// the text shown in the boxes.
        /// </summary>
        private (string ar, string en) Words()
        {
            var c = CurrentCurrency;
            var nm = AmountInWords.NamesFor(c.Code, c.NameAr, c.NameEn);
            decimal a = Num(txtAmount.Text);
            if (a <= 0) return ("", "");
            return (AmountInWords.Arabic(a, c.Decimals, nm), AmountInWords.English(a, c.Decimals, nm));
        }

        private void RefreshWords()
        {
            // Guards against calls made before both word boxes exist, such as a TextChanged raised
            // while the XAML is still loading.
            if (txtWordsAr == null || txtWordsEn == null) return;
            var (ar, en) = Words();
            txtWordsAr.Text = ar; txtWordsEn.Text = en;
        }
        #endregion

        // ===============================================================
        #region حفظ وحذف
        // ===============================================================
        private int NextVoucherNo()
        {
            // MAX covers every row, cancelled and deleted ones included, so their numbers are
            // never suggested again. Example: highest number 57 gives 58; an empty table gives 0 +
            // 1 = 1; a query error also gives 1.
            try
            {
                var max = DatabaseHelper.ExecuteScalar($"SELECT ISNULL(MAX(voucher_no),0) + 1 FROM {TABLE_NAME}");
                return max == null || max == DBNull.Value ? 1 : Convert.ToInt32(max);
            }
            catch { return 1; }
        }

        private async void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // An edit needs edit permission and a new voucher needs add permission; only new
            // vouchers go through FeatureGate, whose message is shown as given.
            bool isEdit = !string.IsNullOrEmpty(_editId);
            if (isEdit ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!isEdit && !FeatureGate.CanPerformAction(FEATURE, _language, out string capErr)) { msgs.Show(capErr); return; }
            // السند الملغى لا يُعدَّل.
            if (isEdit && _items.FirstOrDefault(x => x.Code == _editId)?.IsCancelled == true)
            { msgs.Show(_language == 0 ? "السند ملغى ولا يمكن تعديله" : "This voucher is cancelled and cannot be edited"); return; }
            try
            {
                // Checks run in this order — project, payer, amount above zero, positive whole
                // voucher number — and each failure returns before anything is written.
                var prj = (cmbProject.SelectedValue ?? "").ToString()?.Trim() ?? "";
                if (string.IsNullOrEmpty(prj)) { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }
                var from = (txtReceivedFrom.Text ?? "").Trim();
                if (from.Length == 0) { msgs.Show(_language == 0 ? "يرجى إدخال اسم من استُلم منه المبلغ" : "Enter who the amount was received from"); return; }
                decimal amount = Num(txtAmount.Text);
                if (amount <= 0) { msgs.Show(_language == 0 ? "يرجى إدخال مبلغ أكبر من صفر" : "Enter an amount greater than zero"); return; }
                // The duplicate check right after this excludes the voucher's own code, so
                // re-saving an edit with its unchanged number passes; for a new voucher _editId is
                // empty and every row counts.
                if (!int.TryParse((txtNo.Text ?? "").Trim(), out int no) || no <= 0) { msgs.Show(_language == 0 ? "رقم السند غير صحيح" : "Invalid voucher number"); return; }

                // منع تكرار رقم السند في الجدول.
                if (Convert.ToInt32(DatabaseHelper.ExecuteScalar(
                    $"SELECT COUNT(*) FROM {TABLE_NAME} WHERE voucher_no = {no} AND code <> N'{DatabaseHelper.SafeString(_editId)}'") ?? 0) > 0)
                { msgs.Show(_language == 0 ? $"رقم السند {no} مستخدم من قبل" : $"Voucher number {no} is already used"); return; }

                // With no method selected the voucher is treated as Cash.
                var method = (cmbMethod.SelectedValue ?? "Cash").ToString() ?? "Cash";
                // The cheque number is kept only for Cheque and is then required; for other
                // methods it is saved as empty text.
                string chequeNo = method == "Cheque" ? (txtChequeNo.Text ?? "").Trim() : "";
                if (method == "Cheque" && chequeNo.Length == 0) { msgs.Show(_language == 0 ? "يرجى إدخال رقم الشيك" : "Enter the cheque number"); return; }

                // The base currency always uses rate 1 whatever the rate box shows; any other
                // currency must have a rate above zero.
                var cur = CurrentCurrency!;
                decimal rate = cur.IsBase ? 1 : Num(txtRate.Text);
                if (rate <= 0) { msgs.Show(_language == 0 ? "سعر الصرف غير صحيح" : "Invalid exchange rate"); return; }
                // Base amount rounded to 3 decimals: 250.5 × 3.6415 = 912.19575, stored as
                // 912.196.
                decimal amountBase = Math.Round(amount * rate, 3);
                var (wAr, wEn) = Words();
                // Empty when None is selected; RecomputeReceivable then does nothing for this
                // voucher.
                string rcv = (cmbReceivable.SelectedValue ?? "").ToString()?.Trim() ?? "";
                // Cash vouchers never keep a bank name.
                string bank = method == "Cash" ? "" : (txtBank.Text ?? "").Trim();
                string being = (txtBeingFor.Text ?? "").Trim();
                // The voucher date falls back to today when the picker text cannot be parsed;
                // dates go into SQL as quoted yyyy-MM-dd literals, and the cheque date is NULL
                // unless the method is Cheque.
                string vDate = DateTime.TryParse(dpDate.Text, out var vd) ? $"'{vd:yyyy-MM-dd}'" : $"'{DateTime.Today:yyyy-MM-dd}'";
                string cDate = (method == "Cheque" && DateTime.TryParse(dpChequeDate.Text, out var cd2)) ? $"'{cd2:yyyy-MM-dd}'" : "NULL";
                // Invariant strings so the SQL literals always use a dot as the decimal separator.
                string amt = amount.ToString(Inv), rt = rate.ToString(Inv), ab = amountBase.ToString(Inv);

                string code;
                // The UPDATE also sets share_url to NULL, so a link made for the earlier content
                // is dropped and the preview opens without one.
                if (isEdit)
                {
                    DatabaseHelper.ExecuteNonQuery(
                        $@"UPDATE {TABLE_NAME} SET voucher_no={no}, voucher_date={vDate}, project_code=N'{Safe(prj)}',
                        receivable_code=N'{Safe(rcv)}', received_from=N'{Safe(from)}', amount={amt}, currency_code=N'{Safe(cur.Code)}', exchange_rate={rt},
                        amount_base={ab}, pay_method=N'{Safe(method)}', cheque_no=N'{Safe(chequeNo)}', cheque_date={cDate}, bank_name=N'{Safe(bank)}',
                        being_for=N'{Safe(being)}', amount_words_ar=N'{Safe(wAr)}', amount_words_en=N'{Safe(wEn)}', share_url=NULL,
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{Safe(_editId)}'");
                    // TrackVoucher reads the row back after the update, so the sync payload holds
                    // what was stored.
                    code = _editId;
                    TrackVoucher(code, false);
                    // إعادة الحساب للمستخلص القديم، ثم للجديد إن تغيّر الربط.
                    RecomputeReceivable(_editReceivable);
                    // The receivable linked when the form was loaded is recomputed first, which
                    // takes this voucher out of it if the link changed; the new one is recomputed
                    // only when it differs, ignoring case. Example: moving from R1 to R2
                    // recomputes R1 without the voucher and R2 with it.
                    if (!string.Equals(_editReceivable, rcv, StringComparison.OrdinalIgnoreCase)) RecomputeReceivable(rcv);
                    UpdateStatus(_language == 0 ? $"✅ تم تحديث السند {no}" : $"✅ Voucher {no} updated", true);
                }
                else
                {
                    // قبل الحفظ: حجز الرقم من السيرفر حتى لا يصدر جهازان الرقم ذاته
                    bool changed = no != _suggestedNo;
                    // The insert path first asks the server for the number before writing anything
                    // locally.
                    UpdateStatus(_language == 0 ? "⏳ حجز رقم السند من السيرفر..." : "⏳ Reserving the voucher number on the server...", true);
                    // Save is disabled during the await so a second click cannot start another
                    // reservation; finally re-enables it even when ReserveAsync throws, and that
                    // exception reaches the outer catch.
                    this.btnSave.IsEnabled = false;
                    (VoucherNumbers.Result res, int assigned, string conn) r;
                    // Passes the entered number, whether it differs from the suggested one, and
                    // the local highest number, which is NextVoucherNo() - 1: with 57 stored, that
                    // is 57.
                    try { r = await VoucherNumbers.ReserveAsync(no, changed, NextVoucherNo() - 1); }
                    finally { this.btnSave.IsEnabled = true; }
                    // A taken number stops the save with nothing written and the status text
                    // cleared.
                    if (r.res == VoucherNumbers.Result.Taken)
                    { msgs.Show(_language == 0 ? $"رقم السند {no} محجوز على جهاز آخر — اختر رقماً غيره أو اترك المقترح." : $"Voucher number {no} is already taken on another device — choose another or keep the suggested one."); UpdateStatus("", true); return; }
                    // When offline, the user decides whether to save with the local number;
                    // declining stops the save. Otherwise, if the server returned a different
                    // number, that number replaces the typed one and is shown in the form.
                    if (r.res == VoucherNumbers.Result.Offline)
                    {
                        if (!msk_ask.Show(_language == 0 ? $"تعذّر الاتصال بالسيرفر لحجز رقم السند.\n\nهل تريد الحفظ بالرقم {no} من هذا الجهاز؟ قد يتكرر الرقم إن أصدر جهاز آخر سنداً في الوقت نفسه." : $"Couldn't reach the server to reserve the voucher number.\n\nSave with number {no} from this device? The number may repeat if another device issues a voucher at the same time."))
                        { UpdateStatus(_language == 0 ? "لم يُحفظ السند" : "Voucher not saved", false); return; }
                    }
                    else if (r.assigned != no)
                    { no = r.assigned; txtNo.Text = no.ToString(Inv); }
                    // إعادة فحص التكرار بعد الحجز — قد يكون الرقم قد تغيّر.
                    if (Convert.ToInt32(DatabaseHelper.ExecuteScalar($"SELECT COUNT(*) FROM {TABLE_NAME} WHERE voucher_no = {no}") ?? 0) > 0)
                    { msgs.Show(_language == 0 ? $"رقم السند {no} مستخدم من قبل على هذا الجهاز" : $"Voucher number {no} is already used on this device"); return; }
                    // The INSERT text holds an @code placeholder and is passed with the "RV-"
                    // prefix and 5 to GenerateSequentialCode; the value it returns becomes the
                    // voucher code. New rows always start Active and not deleted, store the user
                    // code in both created_by and Iding, and store the machine name in pc_nm.
                    code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "RV-", 5,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, voucher_no, voucher_date, project_code, receivable_code, received_from, amount, currency_code, exchange_rate, amount_base,
                         pay_method, cheque_no, cheque_date, bank_name, being_for, amount_words_ar, amount_words_en, status, is_deleted,
                         company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {no}, {vDate}, N'{Safe(prj)}', N'{Safe(rcv)}', N'{Safe(from)}', {amt}, N'{Safe(cur.Code)}', {rt}, {ab},
                         N'{Safe(method)}', N'{Safe(chequeNo)}', {cDate}, N'{Safe(bank)}', N'{Safe(being)}', N'{Safe(wAr)}', N'{Safe(wEn)}', N'Active', 0,
                         {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Safe(Environment.MachineName)}')");
                    // The insert is tracked for sync, the linked receivable is recomputed, and
                    // _editId now points at the new row, so a further save becomes an update.
                    TrackVoucher(code, true);
                    RecomputeReceivable(rcv);
                    UpdateStatus(_language == 0 ? $"✅ تم حفظ السند رقم {no}" : $"✅ Voucher No. {no} saved", true);
                    _editId = code;
                }
                // Reloads the grid and reselects the saved row, which refills and locks the form
                // through DgData_SelectionChanged; when the current filters hide the row, the form
                // resets to a new voucher instead.
                string keep = _editId;
                LoadData();
                var back = _items.FirstOrDefault(x => x.Code == keep);
                if (back != null) dgData.SelectedItem = back; else BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>تتبع للمزامنة — الترحيل الدوري يرسل السند إلى السيرفر.</summary>
        private void TrackVoucher(string code, bool insert)
        {
            // Without a sync service or a code nothing is tracked. The row is read back from the
            // database, so the payload has stored values such as a server-assigned number,
            // cancellation fields and share_url.
            if (_syncService == null || string.IsNullOrEmpty(code)) return;
            try
            {
                var loc = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM {TABLE_NAME} WHERE code = N'{DatabaseHelper.SafeString(code)}'");
                if (loc.Rows.Count == 0) return;
                var r = loc.Rows[0];
                var j = new
                {
                    code = code,
                    voucher_no = r["voucher_no"] != DBNull.Value ? Convert.ToInt32(r["voucher_no"]): 0,
                    voucher_date = Dte(r, "voucher_date"),
                    project_code = Str(r, "project_code"),
                    receivable_code = Str(r, "receivable_code"),
                    received_from = Str(r, "received_from"),
                    amount = Dec(r, "amount"),
                    currency_code = Str(r, "currency_code"),
                    exchange_rate = r["exchange_rate"] != DBNull.Value ? Convert.ToDecimal(r["exchange_rate"]): 1,
                    amount_base = Dec(r, "amount_base"),
                    pay_method = Str(r, "pay_method"),
                    cheque_no = Str(r, "cheque_no"),
                    cheque_date = Dte(r, "cheque_date"),
                    bank_name = Str(r, "bank_name"),
                    being_for = Str(r, "being_for"),
                    amount_words_ar = Str(r, "amount_words_ar"),
                    amount_words_en = Str(r, "amount_words_en"),
                    status = Str(r, "status"),
                    cancel_reason = Str(r, "cancel_reason"),
                    cancelled_date = Dte(r, "cancelled_date"),
                    share_url = Str(r, "share_url"),
                    is_deleted = false,
                };
                // The payload always sends is_deleted as false; inserts use TrackInsert and every
                // other change uses TrackUpdate with the same object passed twice. Errors are
                // ignored, and the local write stays.
                if (insert) _syncService.TrackInsert(TABLE_NAME, 0, j); else _syncService.TrackUpdate(TABLE_NAME, 0, j, j);
            }
            catch { }
        }

        /// <summary>
        /// إعادة حساب المحصَّل والمتبقي من السندات السارية وتحديد حالة التحصيل وتاريخه،
        /// ثم تتبّع التحديث للمزامنة مع السيرفر.
        /// </summary>
        private void RecomputeReceivable(string rcv)
        {
            // A blank code means the voucher has no receivable, so there is nothing to recompute.
            if (string.IsNullOrWhiteSpace(rcv)) return;
            try
            {
                string code = DatabaseHelper.SafeString(rcv.Trim());
                var rows = DatabaseHelper.ExecuteQuery(
                    $"SELECT TOP 1 ISNULL(net_due,0) AS net_due, due_date FROM project_receivables WHERE code = N'{code}'");
                // An unknown receivable code is ignored without any message.
                if (rows.Rows.Count == 0) return;
                decimal net = Convert.ToDecimal(rows.Rows[0]["net_due"]);
                DateTime? due = rows.Rows[0]["due_date"] != DBNull.Value ? Convert.ToDateTime(rows.Rows[0]["due_date"]) : (DateTime?)null;

                // Sums amount_base over active, non-deleted vouchers linked to the receivable.
                // Callers run this after their own write, so the saved or cancelled voucher is
                // already counted or excluded. The latest voucher date becomes the collection
                // date.
                var t = DatabaseHelper.ExecuteQuery(
                    $@"SELECT ISNULL(SUM(amount_base),0) AS col, MAX(voucher_date) AS last_date
                    FROM {TABLE_NAME} WHERE receivable_code = N'{code}' AND ISNULL(is_deleted,0)=0 AND ISNULL(status, N'Active') = N'Active'");
                decimal collected = Convert.ToDecimal(t.Rows[0]["col"]);
                DateTime? collDate = t.Rows[0]["last_date"] != DBNull.Value ? Convert.ToDateTime(t.Rows[0]["last_date"]) : (DateTime?)null;

                // Collected is a sum of base-currency amounts, and remaining is not clamped at
                // zero. Example with net 10000: nothing collected and due yesterday gives Overdue,
                // while due today or no due date gives Pending; 4000 collected leaves 6000 and
                // gives Partial; 10500 collected leaves -500 and gives Collected.
                decimal remaining = net - collected;
                string status = collected <= 0 ? (due.HasValue && due.Value.Date < DateTime.Today ? "Overdue" : "Pending")
                              : (remaining <= 0 ? "Collected" : "Partial");
                // NULL collection date when no active voucher remains, for example after the only
                // one is cancelled.
                string sql = collDate.HasValue ? $"'{collDate.Value:yyyy-MM-dd}'" : "NULL";
                DatabaseHelper.ExecuteNonQuery(
                    $@"UPDATE project_receivables SET collected={collected.ToString(Inv)}, remaining={remaining.ToString(Inv)},
                    collection_status=N'{status}', collection_date={sql}, modified_by={App.UserCode}, modified_date=GETDATE()
                    WHERE code = N'{code}'");

                // Only the recomputed fields are sent for sync, keyed by the trimmed receivable
                // code.
                if (_syncService != null)
                {
                    var j = new { code = rcv.Trim(), collected, remaining, collection_status = status, collection_date = (DateTime?)collDate };
                    _syncService.TrackUpdate("project_receivables", 0, j, j);
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // The flag stops the project and receivable handlers from running lookups while fields
            // are reset; finally clears it even if a reset step throws.
            _loadingForm = true;
            try
            {
                _editId = ""; _editReceivable = "";
                // Recorded so BtnSave_Click can tell whether the user replaced the suggested
                // number.
                _suggestedNo = NextVoucherNo();
                txtNo.Text = _suggestedNo.ToString(Inv);
                // رقم السند قد يكمّل رقماً من الدفتر الورقي، فيسمح بتعديله قبل أول حفظ فقط.
                txtNo.IsReadOnly = false;
                dpDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
                // Clearing the project and loading receivables for "" leaves only the None entry.
                cmbProject.SelectedIndex = -1;
                LoadReceivables("", "");
                // Amount starts at "0" so that picking a receivable can fill in its remaining
                // amount.
                txtReceivedFrom.Text = ""; txtAmount.Text = "0";
                txtBeingFor.Text = "";
                cmbCurrency.SelectedItem = BaseCurrency;
                txtRate.Text = "1";
                cmbMethod.SelectedIndex = 0;
                txtChequeNo.Text = ""; dpChequeDate.Text = ""; txtBank.Text = "";
                // Unlocks fields that a cancelled voucher may have locked; the cancel button stays
                // off because no saved voucher is open.
                SetEditable(true);
                btnCancelVoucher.IsEnabled = false;
            }
            finally { _loadingForm = false; }
            // Run after the flag is cleared so they set the enabled state of the rate, cheque and
            // bank fields; the currency handler also resets the rate to 1 for the base currency.
            CmbCurrency_SelectionChanged(null, null);
            CmbMethod_SelectionChanged(null, null);
            RefreshWords();
            cmbProject.Focus();
        }

        private void SetEditable(bool on)
        {
            // Enabling does not touch the rate, cheque and bank fields, because their state
            // depends on the currency and method handlers.
            foreach (var c in new Control[] { txtNo, cmbProject, cmbReceivable, txtReceivedFrom, txtAmount, cmbCurrency, cmbMethod, txtBeingFor })
                c.IsEnabled = on;
            dpDate.IsEnabled = on; btnSave.IsEnabled = on;
            // عند القفل تُغلق الحقول التابعة لحقول أخرى أيضاً.
            if (!on) { txtRate.IsEnabled = false; txtChequeNo.IsEnabled = false; dpChequeDate.IsEnabled = false; txtBank.IsEnabled = false; }
        }

        /// <summary>
        /// Copies the selected voucher into the form, keeps _editId and the original receivable for
        /// the next save, then locks fields according to the voucher's status.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // A selection that is not a voucher, for example after the grid is cleared, leaves the
            // form as it was.
            if (dgData.SelectedItem is not VoucherItem v) return;
            _loadingForm = true;
            try
            {
                _editId = v.Code;
                _editReceivable = v.ReceivableCode;
                txtNo.Text = v.VoucherNo.ToString(Inv);
                dpDate.Text = v.Date?.ToString("yyyy-MM-dd") ?? "";
                // Setting the project raises its handler, which returns early under the flag, so
                // receivables are loaded here with the voucher's own receivable kept selected.
                cmbProject.SelectedValue = v.ProjectCode;
                LoadReceivables(v.ProjectCode, v.ReceivableCode);
                txtReceivedFrom.Text = v.ReceivedFrom;
                // The currency match ignores case. A code that is no longer in the list is added
                // with the voucher's stored rate and decimals so it can display, and stays in the
                // list until LoadCurrencies runs again.
                var cur = _currencies.FirstOrDefault(c => string.Equals(c.Code, v.Currency, StringComparison.OrdinalIgnoreCase));
                if (cur == null && v.Currency.Length > 0)
                {
                    cur = new CurrencyOption { Code = v.Currency, Rate = v.Rate, Decimals = v.Decimals, Display = v.Currency };
                    _currencies.Add(cur);
                    cmbCurrency.ItemsSource = _currencies.ToList();
                }
                cmbCurrency.SelectedItem = cur ?? BaseCurrency;
                // The stored rate is shown, not the currency's current rate, because the flag
                // stops the currency handler from overwriting it.
                txtRate.Text = v.Rate.ToString("0.######", Inv);
                // Up to three decimals, matching the rounding used for base amounts.
                txtAmount.Text = v.Amount.ToString("0.###", Inv);
                cmbMethod.SelectedValue = v.Method;
                txtChequeNo.Text = v.ChequeNo;
                dpChequeDate.Text = v.ChequeDate?.ToString("yyyy-MM-dd") ?? "";
                txtBank.Text = v.Bank;
                txtBeingFor.Text = v.BeingFor;
            }
            finally { _loadingForm = false; }
            // After the flag is cleared, the method handler sets the cheque and bank fields, the
            // rate box opens only for a non-base currency, and the words are rebuilt.
            CmbMethod_SelectionChanged(null, null);
            txtRate.IsEnabled = !CurrentCurrency!.IsBase;
            RefreshWords();
            // Cancelled vouchers are fully locked, and a saved voucher's number is always locked,
            // so it can only be changed before the first save.
            SetEditable(!v.IsCancelled);
            txtNo.IsEnabled = false;
            // Only a saved, active voucher can be cancelled.
            btnCancelVoucher.IsEnabled = !v.IsCancelled;
            if (v.IsCancelled)
                UpdateStatus((_language == 0 ? "⛔ سند ملغى" : "⛔ Cancelled voucher") + (v.CancelReason.Length > 0 ? " — " + v.CancelReason : ""), false);
        }
        #endregion

        // ===============================================================
        #region الإلغاء والأزرار
        // ===============================================================
        private void DgData_MouseDoubleClick(object s, MouseButtonEventArgs e) => BtnVoucher_Click(s, e);

        /// <summary>
        /// إلغاء السند: يُعلَّم ملغى بدل حذفه مع سبب الإلغاء، ويبقى رقمه محجوزاً،
        /// ويُعاد حساب المستخلص المرتبط به.
        /// </summary>
        private void BtnCancelVoucher_Click(object s, RoutedEventArgs e)
        {
            // Works on the voucher held in _editId and does nothing when none is open or it is
            // already cancelled; it needs delete permission, and a null reason means the user
            // backed out.
            var cur = _items.FirstOrDefault(x => x.Code == _editId);
            if (cur == null || cur.IsCancelled) return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            string reason = AskReason();
            if (reason == null) return;
            try
            {
                // The row is only marked Cancelled with its reason and date. It stays in the
                // table, so NextVoucherNo still counts its number.
                DatabaseHelper.ExecuteNonQuery(
                    $@"UPDATE {TABLE_NAME} SET status=N'Cancelled', cancel_reason=N'{DatabaseHelper.SafeString(reason)}',
                    cancelled_date=GETDATE(), modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{DatabaseHelper.SafeString(cur.Code)}'");
                TrackVoucher(cur.Code, false);
                // Recomputing after the status change takes this voucher's amount out of the
                // receivable's collected total.
                RecomputeReceivable(cur.ReceivableCode);
                UpdateStatus(_language == 0 ? $"⛔ أُلغي السند رقم {cur.VoucherNo} — يبقى رقمه محجوزاً" : $"⛔ Voucher No. {cur.VoucherNo} cancelled — its number stays reserved", true);
                // Reloading and reselecting the row locks the form, since the voucher now reads as
                // cancelled.
                string keep = cur.Code;
                LoadData();
                var back = _items.FirstOrDefault(x => x.Code == keep);
                if (back != null) dgData.SelectedItem = back;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>نافذة صغيرة لسبب الإلغاء — الحقل إلزامي.</summary>
        private string AskReason()
        {
            // Builds a modal dialog in code, right-to-left for Arabic. OK does nothing while the
            // box is blank; otherwise it stores the trimmed text and closes with true. Back or
            // closing the window returns null.
            bool ar = _language == 0;
            var box = new TextBox { Height = 60, FontSize = 14, Margin = new Thickness(0, 6, 0, 10), TextWrapping = TextWrapping.Wrap, AcceptsReturn = true, VerticalContentAlignment = VerticalAlignment.Top };
            var w = new Window { Title = ar ? "إلغاء سند القبض" : "Cancel receipt voucher", Width = 420, SizeToContent = SizeToContent.Height, ResizeMode = ResizeMode.NoResize, Owner = Window.GetWindow(this), WindowStartupLocation = WindowStartupLocation.CenterOwner, FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight };
            string? result = null;
            var ok = new Button { Content = ar ? "إلغاء السند" : "Cancel voucher", Width = 110, Height = 32, IsDefault = true };
            var no = new Button { Content = ar ? "تراجع" : "Back", Width = 90, Height = 32, Margin = new Thickness(8, 0, 8, 0), IsCancel = true };
            ok.Click += (_, __) => { if (string.IsNullOrWhiteSpace(box.Text)) { box.Focus(); return; } result = box.Text.Trim(); w.DialogResult = true; };
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = ar ? "سبب الإلغاء (إلزامي). السند لا يُحذف ويبقى رقمه محجوزاً، ويُعاد حساب المستخلص المرتبط به." : "Reason (required). The voucher is not deleted, its number stays reserved, and the linked certificate is recalculated.", TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(box);
            var btns = new StackPanel { Orientation = Orientation.Horizontal };
            btns.Children.Add(ok); btns.Children.Add(no);
            panel.Children.Add(btns);
            w.Content = panel;
            w.Loaded += (_, __) => box.Focus();
            // Null means cancelled by the user; a confirmed dialog always returns the reason text.
            return w.ShowDialog() == true ? (result ?? "") : null;
        }

        /// <summary>معاينة السند وPDF ورابط المشاركة.</summary>
        private void BtnVoucher_Click(object s, RoutedEventArgs e)
        {
            // Requires a saved voucher that is in the loaded list. The preview is built from the
            // stored item, so unsaved edits in the form do not appear in it.
            var cur = _items.FirstOrDefault(x => x.Code == _editId);
            if (cur == null) { UpdateStatus(_language == 0 ? "احفظ السند أولاً أو اختره من الجدول" : "Save the voucher first or pick it from the list", false); return; }
            var vd = new VoucherData
            {
                Code = cur.Code, VoucherNo = cur.VoucherNo, Date = cur.Date ?? DateTime.Today,
                ReceivedFrom = cur.ReceivedFrom, Amount = cur.Amount, CurrencyCode = cur.Currency, Decimals = cur.Decimals,
                PayMethod = cur.Method, ChequeNo = cur.ChequeNo, ChequeDate = cur.ChequeDate, BankName = cur.Bank, BeingFor = cur.BeingFor,
                ProjectName = cur.ProjectName, ReceivableCode = cur.ReceivableCode,
                WordsAr = cur.WordsAr, WordsEn = cur.WordsEn, Cancelled = cur.IsCancelled, CancelReason = cur.CancelReason
            };
            string code = cur.Code;
            // The callback stores a new share link on the row, queues it for sync and updates the
            // in-memory item; errors there are ignored. It finishes synchronously, and the awaited
            // completed task only satisfies the async signature.
            new VoucherPreviewWindow(vd, cur.ShareUrl, async url =>
            {
                try
                {
                    DatabaseHelper.ExecuteNonQuery(
                        $@"UPDATE {TABLE_NAME} SET share_url=N'{DatabaseHelper.SafeString(url)}', modified_date=GETDATE() WHERE code=N'{DatabaseHelper.SafeString(code)}'");
                    TrackVoucher(code, false);
                    var loc = _items.FirstOrDefault(x => x.Code == code);
                    if (loc != null) loc.ShareUrl = url;
                }
                catch { }
                await System.Threading.Tasks.Task.CompletedTask;
            }) { Owner = Window.GetWindow(this) }.ShowDialog();
            // Refreshes the grid so the link column shows a link made in the preview.
            dgData.Items.Refresh();
        }
        #endregion

        // ===============================================================
        #region طباعة الجدول الكامل
        // ===============================================================
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            // Prints the currently loaded and filtered list, not the whole table.
            try
            {
                // An empty list stops with a status message and opens no preview.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle repeats the record count and the dashboard totals with their
                // labels.
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblTotal.Text}: {txtTotal.Text} | {lblCash.Text}: {txtCash.Text} | {lblCheque.Text}: {txtCheque.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // The shared report layout arrays on App are reset before this report's values are
                // set, so settings left by another report are not reused.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0; for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                // Widths and headers for the eight printed columns; the ninth column is left with
                // an empty header.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 2.5; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 5; App.rep_cols_w[5] = 3.5; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 2.5; App.rep_cols_w[8] = 2;
                App.rep_cols[1] = colNo.Header?.ToString() ?? ""; App.rep_cols[2] = colDate.Header?.ToString() ?? ""; App.rep_cols[3] = colProject.Header?.ToString() ?? "";
                App.rep_cols[4] = colFrom.Header?.ToString() ?? ""; App.rep_cols[5] = colAmount.Header?.ToString() ?? ""; App.rep_cols[6] = colMethod.Header?.ToString() ?? "";
                App.rep_cols[7] = colReceivable.Header?.ToString() ?? ""; App.rep_cols[8] = colStatus.Header?.ToString() ?? ""; App.rep_cols[9] = "";
                // Every data, signature and last-row array is replaced with a new array of length
                // Count + 1; only data1 to data9 get values below.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n];
                App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n]; App.data10 = new string[n];
                App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
                App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n]; App.datasignature5 = new string[n];
                App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n]; App.datasignature10 = new string[n];
                App.datasignature11 = new string[n]; App.datasignature12 = new string[n]; App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n];
                App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n]; App.datalast10 = new string[n];
                App.datalast11 = new string[n]; App.datalast12 = new string[n]; App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];
                for (int i = 0; i < _items.Count; i++)
                {
                    var x = _items[i];
                    // Rows use the grid's display strings in list order, with amounts, methods and
                    // status already formatted.
                    App.data1[i] = x.VoucherNo.ToString(Inv); App.data2[i] = x.DateDisplay; App.data3[i] = x.ProjectName;
                    App.data4[i] = x.ReceivedFrom; App.data5[i] = x.AmountDisplay; App.data6[i] = x.MethodDisplay;
                    App.data7[i] = x.ReceivableCode; App.data8[i] = x.StatusDisplay; App.data9[i] = "";
                }

                App.ReportName = txtPageTitle.Text;
                var wnd = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                wnd.ApplyTheme(_isDarkMode);
                wnd.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        #endregion

        // ===============================================================
        #region أدوات التحكم بالشريط
        // ===============================================================
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        /// <summary>
        /// Opens the help for this page in the page's language.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e) => Work_Hub.Windows.ProjectsHelp.Show(this, "ProjectReceiptVouchersPage", _language);

        /// <summary>
        /// Inside the desktop window the page is closed through it; otherwise it is removed from
        /// its content host.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop dt) { dt.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Toast failures are ignored so the status text and the indicator (green for success, red
        /// otherwise) are still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }
        #endregion

        // ===============================================================
        #region الثيم واللغة
        // ===============================================================
        public void ApplyTheme(bool isDarkMode)
        {
            // Replaces the page's brush resources by key for the chosen theme, then sets the form
            // card and refreshes the grid so its rows pick up the new brushes.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Each call builds a new brush from a hex colour string.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the flow direction and every caption for the language; the grid column headers set
        /// here also become the printed column titles.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "سندات القبض";
                txtPageSubtitle.Text = "سند قبض إلكتروني لكل دفعة مستلمة — طباعة وPDF ورابط";
                lblGridTitle.Text = "قائمة سندات القبض";
                txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFilterStatus.Text = "🚦 الحالة:"; txtGenerateBtn.Text = "تحميل";
                lblNo.Text = "🔢 رقم السند:"; lblDate.Text = "📅 التاريخ:";
                lblProject.Text = "📁 المشروع *:"; lblReceivable.Text = "📑 المستخلص:"; lblReceivedFrom.Text = "👤 استلمت من *:";
                lblAmount.Text = "💰 المبلغ *:"; lblCurrency.Text = "💱 العملة:"; lblRate.Text = "⚖️ سعر الصرف:";
                lblMethod.Text = "💳 طريقة الدفع:"; lblChequeNo.Text = "🔖 رقم الشيك:"; lblChequeDate.Text = "📅 تاريخ الشيك:"; lblBank.Text = "🏦 على بنك:";
                lblBeingFor.Text = "📝 وذلك عن:"; txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtVoucherBtn.Text = "السند / PDF / رابط"; txtCancelBtn.Text = "إلغاء السند";
                lblCount.Text = "سندات سارية"; lblTotal.Text = "الإجمالي بالعملة الأساسية"; lblCash.Text = "نقداً"; lblCheque.Text = "شيكات وتحويلات"; lblCancelled.Text = "ملغاة";
                colNo.Header = "رقم السند"; colDate.Header = "التاريخ"; colProject.Header = "المشروع"; colFrom.Header = "استلمت من";
                colAmount.Header = "المبلغ"; colMethod.Header = "طريقة الدفع"; colReceivable.Header = "المستخلص"; colLink.Header = "الرابط"; colStatus.Header = "الحالة";
                txtHint.Text = "💡 رقم السند يكمل الدفتر الورقي ويمكن تعديله قبل أول حفظ | السند المربوط بمستخلص يحدّث المحصَّل والمتبقي تلقائياً | دبل كليك لفتح السند";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Receipt Vouchers";
                txtPageSubtitle.Text = "Electronic receipt voucher for every payment received — print, PDF and link";
                lblGridTitle.Text = "Receipt Vouchers";
                txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFilterStatus.Text = "🚦 Status:"; txtGenerateBtn.Text = "Load";
                lblNo.Text = "🔢 Voucher No.:"; lblDate.Text = "📅 Date:";
                lblProject.Text = "📁 Project *:"; lblReceivable.Text = "📑 Certificate:"; lblReceivedFrom.Text = "👤 Received from *:";
                lblAmount.Text = "💰 Amount *:"; lblCurrency.Text = "💱 Currency:"; lblRate.Text = "⚖️ Exchange rate:";
                lblMethod.Text = "💳 Payment:"; lblChequeNo.Text = "🔖 Cheque No.:"; lblChequeDate.Text = "📅 Cheque date:"; lblBank.Text = "🏦 Drawn on:";
                lblBeingFor.Text = "📝 Being for:"; txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtVoucherBtn.Text = "Voucher / PDF / Link"; txtCancelBtn.Text = "Cancel voucher";
                lblCount.Text = "Active vouchers"; lblTotal.Text = "Total in base currency"; lblCash.Text = "Cash"; lblCheque.Text = "Cheques & transfers"; lblCancelled.Text = "Cancelled";
                colNo.Header = "No."; colDate.Header = "Date"; colProject.Header = "Project"; colFrom.Header = "Received from";
                colAmount.Header = "Amount"; colMethod.Header = "Payment"; colReceivable.Header = "Certificate"; colLink.Header = "Link"; colStatus.Header = "Status";
                txtHint.Text = "💡 The voucher number continues your paper book and can be changed before the first save | Linked vouchers update the certificate's collected and remaining | Double-click to open the voucher";
            }
        }
        #endregion

        /// <summary>
        /// Shorthand for DatabaseHelper.SafeString, used around every text value placed in the save
        /// statements.
        /// </summary>
        internal static string Safe(string v) => DatabaseHelper.SafeString(v);
    }
}
