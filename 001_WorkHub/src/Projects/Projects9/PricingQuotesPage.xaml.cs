/*
 * Lists saved price-quote headers from pricing_header and lets the user create, edit, soft-delete,
 * attach files to and print one quote at a time. Direct and indirect cost come either from sums
 * over pricing_boq and pricing_indirect_costs for the quote's code, or, in manual mode, from what
 * the user types. Recompute derives the admin, risk, total, bid, profit, margin and per-m² figures
 * from them, and BtnSave_Click repeats the same formula before writing. Form state is shared
 * through _editId (empty means a new quote), _directCost, _indirectCost, _manualCost and
 * _loadingRow, which holds off the cost handlers while code fills the form. After a save, the grid
 * is reloaded and the quote is reselected, which refills the form through DgData_SelectionChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects9
{
    /// <summary>
    /// Pricing_Quotes — تسعير العروض
    /// ======================================================================
    /// يلتقط رأس عرض السعر: الهامش والنسب والتكاليف غير المباشرة وسعر التقديم.
    /// التكلفة المباشرة والغير مباشرة بتتجمع اوتوماتيك من بنود الكميات والتكاليف
    /// العامة المغلفة، أو تُكتب يدوياً.
    /// </summary>
    public partial class PricingQuotesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Backing list for the grid. LoadData clears and refills it, and the dashboard, the print
        /// routine and SelectByCode all read from it.
        /// </summary>
        private readonly ObservableCollection<QuoteRow> _items = new ObservableCollection<QuoteRow>();
        private int _language;
        private bool _isDarkMode;
        private SyncService? _syncService;

        private const string TABLE_NAME = "pricing_header";
        private const string FEATURE = "pricing";

        /// <summary>
        /// Code of the quote shown in the form. An empty string means a new, unsaved quote, and it
        /// decides whether Save runs an UPDATE or an INSERT, whether Delete does anything, and
        /// which rows the cost sums are taken from.
        /// </summary>
        private string _editId = "";
        // التكاليف: بنود الكميات + التكاليف العامة، أو رقم يدوي
        private decimal _directCost;
        private decimal _indirectCost;
        private bool _manualCost;       // true = المستخدم يكتب التكاليف بنفسه
        /// <summary>
        /// Set only while BtnNew_Click and DgData_SelectionChanged fill the form from code.
        /// ManualCost_Changed and ChkManualCost_Changed see it and skip recomputing or querying, so
        /// setting the checkbox or the cost boxes mid-fill does not trigger a pull from the tables.
        /// </summary>
        private bool _loadingRow;        // منع إعادة الحساب أثناء تعبئة الحقول

        public PricingQuotesPage()
        {
            InitializeComponent();
            // Runs before the permission check, so the local schema work happens even when access
            // is then refused.
            ContractSchema.EnsureLocal();
            // If access is refused the constructor stops here, and no combos, data, theme or
            // visibility handler are set up.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // QuoteRow gets the language through a static call before any rows are created by
            // LoadData.
            QuoteRow.SetLanguage(_language);

            // The sync service exists only when a connection string is set and its construction
            // does not throw. Otherwise it stays null, and every later sync call is skipped
            // through the null checks.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Order matters here. LoadData reads cmbFilterStatus, so the combos must be built
            // first, and ApplyLanguage sets the column headers that printing later copies.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;

            // The default filter window is the last six months up to today, written as yyyy-MM-dd
            // so DateTime.TryParse in LoadData reads it back.
            dpFrom.Text = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");

            // LoadData fills the grid first, and then BtnNew_Click puts the form into new-quote
            // mode with zero costs and today's date.
            LoadData();
            BtnNew_Click(null, null);

            // إعادة تحميل التكاليف لما تظهر الصفحة
            IsVisibleChanged += (s, e) =>
            {
                // Runs only when the page turns visible, a quote is loaded and the costs come from
                // the tables. Manual figures are never overwritten here. Any query failure is
                // swallowed and the previous costs stay.
                if (!(bool)e.NewValue || string.IsNullOrEmpty(_editId) || _manualCost) return;
                try
                {
                    _directCost = GetDirectFromBoq(_editId);
                    _indirectCost = GetIndirectFromCosts(_editId);
                    Recompute();
                }
                catch { }
            };
        }

        private void LoadCombos()
        {
            // Language 0 picks the aname column. The query below falls back to ename when that
            // column is null.
            string nameCol = _language == 0 ? "aname" : "ename";
            try
            {
                var projs = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>
                {
                    new System.Collections.Generic.KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —")
                };
                // Newest project codes come first. The empty-key entry added above stays at index
                // 0 and stands for a quote linked to no project.
                DataTable d = DatabaseHelper.ExecuteQuery(
                    "SELECT code, ISNULL(" + nameCol + ", ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                foreach (DataRow r in d.Rows)
                    projs.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                        r["code"]?.ToString()?.Trim() ?? "",
                        r["code"]?.ToString()?.Trim() + " - " + r["pname"]?.ToString()?.Trim()));
                cmbProject.ItemsSource = projs;
                cmbProject.DisplayMemberPath = "Value";
                cmbProject.SelectedValuePath = "Key";
                // On any failure the catch leaves the project combo unfilled, which is why
                // BtnNew_Click checks Items.Count before selecting.
                cmbProject.SelectedIndex = 0;
            }
            catch { }

            // Runs outside the try, so the status combos are built even if the project query
            // fails.
            BuildStatusCombo();
        }

        private void BuildStatusCombo()
        {
            // The keys are fixed English words. They are what gets written to quote_status and
            // compared in the filter and in UpdateDashboard's "Won" count, while only the display
            // text follows the language.
            var sts = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>
            {
                new System.Collections.Generic.KeyValuePair<string, string>("Draft", _language == 0 ? "مسودة" : "Draft"),
                new System.Collections.Generic.KeyValuePair<string, string>("Submitted", _language == 0 ? "مقدّم" : "Submitted"),
                new System.Collections.Generic.KeyValuePair<string, string>("Won", _language == 0 ? "فائز" : "Won"),
                new System.Collections.Generic.KeyValuePair<string, string>("Lost", _language == 0 ? "خاسر" : "Lost")
            };
            cmbStatus.ItemsSource = sts;
            cmbStatus.DisplayMemberPath = "Value";
            cmbStatus.SelectedValuePath = "Key";
            cmbStatus.SelectedIndex = 0;

            // Filter list equals the status list plus an empty key at the top. LoadData treats the
            // empty key as no status filter.
            var all = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>
            {
                new System.Collections.Generic.KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —")
            };
            all.AddRange(sts);
            cmbFilterStatus.ItemsSource = all;
            cmbFilterStatus.DisplayMemberPath = "Value";
            cmbFilterStatus.SelectedValuePath = "Key";
            cmbFilterStatus.SelectedIndex = 0;
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        private void LoadData()
        {
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // Soft-deleted rows are hidden, and so are rows whose pricing_mode is 'direct'. A
                // null pricing_mode counts as an empty string and so is kept.
                string where = "WHERE h.is_deleted=0 AND ISNULL(h.pricing_mode, N'') <> N'direct'";
                string fs = cmbFilterStatus.SelectedValue?.ToString()?.Trim() ?? "";
                // Stored status values are trimmed before comparison, so a status saved with
                // padding still matches the filter key.
                if (!string.IsNullOrEmpty(fs)) where += " AND LTRIM(RTRIM(h.quote_status)) = N'" + DatabaseHelper.SafeString(fs) + "'";
                // Each bound is applied only if its text parses as a date. An empty or unparseable
                // box leaves that side of the range open.
                if (DateTime.TryParse(dpFrom.Text, out DateTime df)) where += $" AND h.quote_date >= '{df:yyyy-MM-dd}'";
                if (DateTime.TryParse(dpTo.Text, out DateTime dt)) where += $" AND h.quote_date <= '{dt:yyyy-MM-dd}'";

                // The project join compares trimmed codes on both sides. With the LEFT JOIN,
                // quotes with no project or an unknown code still appear, with prj_name null and
                // so shown as empty.
                string q = $@"
SELECT h.*, ISNULL(p.{nameCol}, p.ename) AS prj_name
FROM {TABLE_NAME} h
LEFT JOIN projects p ON LTRIM(RTRIM(h.project_code)) = LTRIM(RTRIM(p.code))
{where} ORDER BY h.quote_date DESC, h.Id DESC";
                DataTable d = DatabaseHelper.ExecuteQuery(q);
                foreach (DataRow r in d.Rows)
                {
                    // Percentages are stored as fractions (admin_pct 0.1 for 10%). Null numeric
                    // columns become 0 and a null status becomes "Draft".
                    _items.Add(new QuoteRow
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        ProjectCode = r["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = r["prj_name"]?.ToString()?.Trim() ?? "",
                        QuoteName = r["quote_name"]?.ToString()?.Trim() ?? "",
                        ClientName = r["client_name"]?.ToString()?.Trim() ?? "",
                        AreaSqm = r["area_sqm"] != DBNull.Value ? Convert.ToDecimal(r["area_sqm"]) : 0m,
                        DurationMonths = r["duration_months"] != DBNull.Value ? Convert.ToDecimal(r["duration_months"]) : 0m,
                        FinishLevel = r["finish_level"]?.ToString()?.Trim() ?? "",
                        QuoteDate = r["quote_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["quote_date"]),
                        AdminPct = r["admin_pct"] != DBNull.Value ? Convert.ToDecimal(r["admin_pct"]) : 0m,
                        RiskPct = r["risk_pct"] != DBNull.Value ? Convert.ToDecimal(r["risk_pct"]) : 0m,
                        ProfitPct = r["profit_pct"] != DBNull.Value ? Convert.ToDecimal(r["profit_pct"]) : 0m,
                        DirectCost = r["direct_cost"] != DBNull.Value ? Convert.ToDecimal(r["direct_cost"]) : 0m,
                        IndirectCost = r["indirect_cost"] != DBNull.Value ? Convert.ToDecimal(r["indirect_cost"]) : 0m,
                        AdminCost = r["admin_cost"] != DBNull.Value ? Convert.ToDecimal(r["admin_cost"]) : 0m,
                        RiskCost = r["risk_cost"] != DBNull.Value ? Convert.ToDecimal(r["risk_cost"]) : 0m,
                        TotalCost = r["total_cost"] != DBNull.Value ? Convert.ToDecimal(r["total_cost"]) : 0m,
                        BidPrice = r["bid_price"] != DBNull.Value ? Convert.ToDecimal(r["bid_price"]) : 0m,
                        ExpectedProfit = r["expected_profit"] != DBNull.Value ? Convert.ToDecimal(r["expected_profit"]) : 0m,
                        ProfitMargin = r["profit_margin"] != DBNull.Value ? Convert.ToDecimal(r["profit_margin"]) : 0m,
                        CostPerSqm = r["cost_per_sqm"] != DBNull.Value ? Convert.ToDecimal(r["cost_per_sqm"]) : 0m,
                        PricePerSqm = r["price_per_sqm"] != DBNull.Value ? Convert.ToDecimal(r["price_per_sqm"]) : 0m,
                        Status = r["quote_status"]?.ToString()?.Trim() ?? "Draft",
                        Notes = r["notes"]?.ToString()?.Trim() ?? "",
                        IsManualCost = d.Columns.Contains("is_manual_cost") && DatabaseHelper.ToBool(r["is_manual_cost"], false)
                    });
                }
                // The dashboard and the record count are refreshed only when the query succeeds.
                // On an exception the status bar shows the message and the grid stays empty from
                // the Clear above.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} عرض" : $"{_items.Count} quotes";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            // Counts rows by exact match on the stored key "Won", not on the translated text.
            txtWon.Text = _items.Count(x => x.Status == "Won").ToString();
            // Decimals are cast to double for Sum and Average and printed with invariant
            // formatting, so the separators do not follow the user's culture.
            txtTotalBid.Text = _items.Sum(x => (double)x.BidPrice).ToString("N2", CultureInfo.InvariantCulture);
            // ProfitMargin is a fraction, so the average is multiplied by 100 for display. For
            // margins 0.10 and 0.20 this shows "15.0%". An empty list shows "0.0%" instead of
            // dividing by zero.
            txtAvgMargin.Text = (_items.Count > 0 ? _items.Average(x => (double)x.ProfitMargin) * 100 : 0).ToString("N1", CultureInfo.InvariantCulture) + "%";
            txtAvgPriceSqm.Text = _items.Count > 0 ? _items.Average(x => (double)x.PricePerSqm).ToString("N2", CultureInfo.InvariantCulture) : "0";
        }

        #region حسابات

        /// <summary>
        /// Parses a text box leniently. It tries invariant float first, then the current culture,
        /// then invariant with all number styles, which also accepts thousands separators. This
        /// matters because boxes are filled with "N2" text such as "1,234.50", which the first
        /// attempt rejects and the third reads as 1234.5. Null, empty or unparseable text gives 0.
        /// </summary>
        private static decimal Num(string? t)
        {
            string v = (t ?? "").Trim();
            if (decimal.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d)) return d;
            if (decimal.TryParse(v, out decimal d2)) return d2;
            return decimal.TryParse(v, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d3) ? d3 : 0m;
        }
        /// <summary>
        /// Writes decimals with a '.' separator and no grouping, so the numbers placed into the SQL
        /// text read the same whatever the UI culture is.
        /// </summary>
        private static string Inv(decimal d) => d.ToString(CultureInfo.InvariantCulture);

        /// <summary>التكلفة المباشرة = إجمالي بنود الكميات بتاعة العرض</summary>
        private decimal GetDirectFromBoq(string quoteCode)
        {
            try
            {
                // An empty code returns 0 without a query, which covers a new quote. Query
                // exceptions are rethrown to the caller, which either turns them into 0 or shows
                // them in the status bar.
                if (string.IsNullOrEmpty(quoteCode)) return 0m;
                // Sums direct_cost over the quote's non-deleted BOQ rows, with codes trimmed on
                // both sides. ISNULL makes a quote with no rows return 0 rather than null.
                return DatabaseHelper.ExecuteScalar<decimal>(
                    "SELECT ISNULL(SUM(direct_cost),0) FROM pricing_boq " +
                    "WHERE LTRIM(RTRIM(quote_code)) = LTRIM(RTRIM(N'" + DatabaseHelper.SafeString(quoteCode) + "')) AND is_deleted=0");
            }
            catch { throw; }
        }

        /// <summary>التكلفة الغير مباشرة = إجمالي التكاليف العامة المغلفة بتاعة العرض</summary>
        private decimal GetIndirectFromCosts(string quoteCode)
        {
            try
            {
                // Same contract as GetDirectFromBoq, but it sums total_amount over non-deleted
                // rows of pricing_indirect_costs.
                if (string.IsNullOrEmpty(quoteCode)) return 0m;
                return DatabaseHelper.ExecuteScalar<decimal>(
                    "SELECT ISNULL(SUM(total_amount),0) FROM pricing_indirect_costs " +
                    "WHERE LTRIM(RTRIM(quote_code)) = LTRIM(RTRIM(N'" + DatabaseHelper.SafeString(quoteCode) + "')) AND is_deleted=0");
            }
            catch { throw; }
        }

        private void Recompute()
        {
            // If any of these controls is still null, as when a change handler fires before every
            // named element is assigned, Recompute does nothing.
            if (txtDirect == null || txtIndirect == null || txtAdminPct == null || txtRiskPct == null || txtProfitPct == null) return;
            if (txtAdminCost == null || txtRiskCost == null || txtTotalCost == null || txtBidPrice == null) return;
            if (txtExpProfit == null || txtMargin == null || txtCostSqm == null || txtPriceSqm == null || txtArea == null) return;

            // في وضع التكلفة اليدوية القراءة من الخانات هي اللي تتحسب
            if (_manualCost)
            {
                _directCost = Num(txtDirect.Text);
                _indirectCost = Num(txtIndirect.Text);
            }

            // Percent boxes hold whole percentages, so typing 10 means a rate of 0.10.
            decimal ap = Num(txtAdminPct.Text) / 100m;
            decimal rp = Num(txtRiskPct.Text) / 100m;
            decimal pp = Num(txtProfitPct.Text) / 100m;
            decimal area = Num(txtArea.Text);

            // Admin applies to direct cost only. Risk applies to costs plus admin, and profit is a
            // mark-up on the total. With direct 1000, indirect 200, admin 10%, risk 5%, profit 20%
            // and area 50: a = 100, r = 1300 × 0.05 = 65, total = 1365, bid = 1638, gp = 273.
            decimal costs = _directCost + _indirectCost;
            decimal a = _directCost * ap;
            decimal r = (costs + a) * rp;
            decimal total = costs + a + r;
            decimal bid = total * (1 + pp);
            decimal gp = bid - total;
            // Margin is profit over bid, not over cost. In the example that is 273 / 1638 ≈
            // 0.1667, shown as 16.7%. Per-m² figures are 1365 / 50 = 27.30 and 1638 / 50 = 32.76.
            // A zero bid or zero area gives 0 instead of dividing by zero.
            decimal margin = bid != 0 ? gp / bid : 0;
            decimal cSqm = area != 0 ? total / area : 0;
            decimal pSqm = area != 0 ? bid / area : 0;

            // In automatic mode the pulled sums are written into the read-only boxes. In manual
            // mode the boxes are left as typed, so the user's text is not reformatted while
            // typing.
            if (!_manualCost)
            {
                txtDirect.Text = _directCost.ToString("N2", CultureInfo.InvariantCulture);
                txtIndirect.Text = _indirectCost.ToString("N2", CultureInfo.InvariantCulture);
            }
            txtAdminCost.Text = a.ToString("N2", CultureInfo.InvariantCulture);
            txtRiskCost.Text = r.ToString("N2", CultureInfo.InvariantCulture);
            txtTotalCost.Text = total.ToString("N2", CultureInfo.InvariantCulture);
            txtBidPrice.Text = bid.ToString("N2", CultureInfo.InvariantCulture);
            txtExpProfit.Text = gp.ToString("N2", CultureInfo.InvariantCulture);
            txtMargin.Text = (margin * 100).ToString("N1", CultureInfo.InvariantCulture) + "%";
            txtCostSqm.Text = cSqm.ToString("N2", CultureInfo.InvariantCulture);
            txtPriceSqm.Text = pSqm.ToString("N2", CultureInfo.InvariantCulture);
            // The hint is updated last, since it depends on the cost figures just settled.
            UpdateCostSourceHint();
        }

        /// <summary>
        /// Recomputes on every change with no _loadingRow check. Filling several boxes in a row
        /// therefore recomputes once per box, and each pass reads whatever is in the boxes so far.
        /// </summary>
        private void Calc_Changed(object s, TextChangedEventArgs e) => Recompute();

        /// <summary>تغيير خانات الإدخال اليدوي للتكاليف</summary>
        private void ManualCost_Changed(object s, TextChangedEventArgs e)
        {
            // Typing in the cost boxes counts only in manual mode. In automatic mode those boxes
            // are set by Recompute itself, and reacting here would only loop back into it.
            if (_loadingRow || !_manualCost) return;
            Recompute();
        }

        private void ChkManualCost_Changed(object s, RoutedEventArgs e)
        {
            // The flag and the read-only state are updated even during a form fill, so the boxes
            // always match the checkbox. Only the table pull and the recompute wait until
            // _loadingRow is cleared.
            _manualCost = chkManualCost.IsChecked == true;
            ApplyManualCostMode();
            if (_loadingRow) return;
            // الرجوع للوضع التلقائي = نسحب التكاليف من الجداول تاني
            if (!_manualCost)
            {
                // Each sum is fetched separately, and a failure sets only that one cost to 0. For
                // a new quote both are 0, because the empty code skips the query.
                try { _directCost = GetDirectFromBoq(_editId); } catch { _directCost = 0m; }
                try { _indirectCost = GetIndirectFromCosts(_editId); } catch { _indirectCost = 0m; }
            }
            Recompute();
        }

        private void ApplyManualCostMode()
        {
            if (txtDirect == null || txtIndirect == null) return;
            // Cost boxes are editable only in manual mode. In automatic mode the Recalculate
            // button is on, and in manual mode it is off.
            txtDirect.IsReadOnly = !_manualCost;
            txtIndirect.IsReadOnly = !_manualCost;
            if (btnRecalc != null) btnRecalc.IsEnabled = !_manualCost;
            // لون مختلف يدل إن الخانات قابلة للكتابة
            try
            {
                // The manual tint depends on _isDarkMode. The automatic background is the page's
                // InputBackgroundBrush resource, which ApplyTheme replaces, so this must run again
                // after a theme change. Any failure leaves the current background.
                var bg = _manualCost
                    ? new SolidColorBrush((Color)ColorConverter.ConvertFromString(_isDarkMode ? "#334155" : "#FFFBEB"))
                    : (SolidColorBrush)FindResource("InputBackgroundBrush");
                txtDirect.Background = bg;
                txtIndirect.Background = bg;
            }
            catch { }
        }

        /// <summary>إعادة حساب التكلفة المباشرة والغير مباشرة للعرض من الجداول</summary>
        private void BtnRecalc_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Recalculate needs a saved quote, because the sums are looked up by its code.
                if (string.IsNullOrEmpty(_editId))
                {
                    msgs.Show(_language == 0 ? "يرجى اختيار عرض من الجدول أولاً" : "Select a quote from the grid first");
                    return;
                }
                // Refuses to overwrite typed costs. The user must leave manual mode first, which
                // itself pulls the sums.
                if (_manualCost) { msgs.Show(_language == 0 ? "وضع التكلفة اليدوية مفعّل — ألغِ التحديد أولاً" : "Manual cost mode is on — uncheck it first"); return; }

                _directCost = GetDirectFromBoq(_editId);
                _indirectCost = GetIndirectFromCosts(_editId);
                Recompute();
                // A result of zero for both sums is reported as a warning instead of success,
                // since it usually means the quote has nothing to sum yet.
                if (_directCost == 0 && _indirectCost == 0)
                    UpdateStatus(_language == 0 ? "⚠️ لا توجد بنود كميات لهذا العرض — أضف البنود أولاً"
                                                : "⚠️ This quote has no BOQ items — add the items first", false);
                else
                    UpdateStatus(_language == 0 ? "✅ تمت إعادة الحساب" : "✅ Recalculated", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Edit versus add is decided by _editId, and that choice also picks which permission
            // is checked. The feature gate is checked for new quotes only.
            bool isEdit = !string.IsNullOrEmpty(_editId);
            if (isEdit ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!isEdit && !FeatureGate.CanPerformAction(FEATURE, _language, out string why)) { msgs.Show(why); return; }
            try
            {
                string qname = (txtQuoteName.Text ?? "").Trim();
                if (string.IsNullOrEmpty(qname))
                { msgs.Show(_language == 0 ? "يرجى إدخال اسم العرض" : "Enter quote name"); return; }

                // التكاليف نسحبها من الجداول وقت الحفظ — إلا إذا كان المستخدم مفعّل الوضع اليدوي
                if (isEdit && !_manualCost)
                {
                    _directCost = GetDirectFromBoq(_editId);
                    _indirectCost = GetIndirectFromCosts(_editId);
                }
                // For an edit in automatic mode the sums were just pulled above. For a new quote
                // the in-memory costs are kept, because no code exists yet to query. In manual
                // mode Recompute reloads _directCost and _indirectCost from the boxes, so the
                // values written below match what is typed.
                Recompute();

                string pCode = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                string status = cmbStatus.SelectedValue?.ToString()?.Trim() ?? "Draft";
                string safeName = DatabaseHelper.SafeString(qname);
                string safeClient = DatabaseHelper.SafeString((txtClient.Text ?? "").Trim());
                string safeFinish = DatabaseHelper.SafeString((txtFinish.Text ?? "").Trim());
                string safeNotes = DatabaseHelper.SafeString((txtNotes.Text ?? "").Trim());

                // Repeats Recompute's formula from the raw inputs instead of reading the formatted
                // result boxes. Both places must be changed together or the saved figures will
                // differ from the ones shown.
                decimal area = Num(txtArea.Text);
                decimal dur = Num(txtDuration.Text);
                // Rates are kept as fractions (10 typed becomes 0.10), which is the form LoadData
                // reads back and DgData_SelectionChanged multiplies by 100 again.
                decimal adminR = Num(txtAdminPct.Text) / 100m;
                decimal riskR = Num(txtRiskPct.Text) / 100m;
                decimal profR = Num(txtProfitPct.Text) / 100m;
                decimal adminCost = _directCost * adminR;
                decimal riskCost = (_directCost + _indirectCost + adminCost) * riskR;
                decimal total = _directCost + _indirectCost + adminCost + riskCost;
                decimal bid = total * (1 + profR);
                decimal profit = bid - total;
                decimal margin = bid != 0 ? profit / bid : 0;
                decimal costSqm = area != 0 ? total / area : 0;
                decimal priceSqm = area != 0 ? bid / area : 0;
                // The date is put into the SQL as a quoted literal, or as NULL when the box does
                // not parse.
                string qDate = DateTime.TryParse(dpQuoteDate.Text, out DateTime dq) ? $"'{dq:yyyy-MM-dd}'" : "NULL";

                if (isEdit)
                {
                    // Updates the row matched by code, with every column taken from the form. It
                    // also records the manual-cost flag, so the next load knows whether to trust
                    // the stored costs or re-pull them.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET project_code=N'{DatabaseHelper.SafeString(pCode)}', quote_name=N'{safeName}',
                        client_name=N'{safeClient}', area_sqm={Inv(area)}, duration_months={Inv(dur)}, finish_level=N'{safeFinish}',
                        quote_date={qDate}, admin_pct={Inv(adminR)}, risk_pct={Inv(riskR)}, profit_pct={Inv(profR)},
                        direct_cost={Inv(_directCost)}, indirect_cost={Inv(_indirectCost)}, admin_cost={Inv(adminCost)}, risk_cost={Inv(riskCost)},
                        total_cost={Inv(total)}, bid_price={Inv(bid)}, expected_profit={Inv(profit)}, profit_margin={Inv(margin)},
                        cost_per_sqm={Inv(costSqm)}, price_per_sqm={Inv(priceSqm)}, quote_status=N'{status}', notes=N'{safeNotes}', is_manual_cost={(_manualCost ? 1 : 0)},
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    if (_syncService != null)
                    {
                        var changes = new { Code = _editId, ProjectCode = pCode, QuoteName = qname, ClientName = (txtClient.Text ?? "").Trim(), Area = area, DurationMonths = dur, FinishLevel = (txtFinish.Text ?? "").Trim(),
                              AdminPct = adminR, RiskPct = riskR, ProfitPct = profR, DirectCost = _directCost, IndirectCost = _indirectCost, AdminCost = adminCost, RiskCost = riskCost,
                              TotalCost = total, BidPrice = bid, ExpectedProfit = profit, ProfitMargin = margin, CostPerSqm = costSqm, PricePerSqm = priceSqm,
                              Status = status, Notes = (txtNotes.Text ?? "").Trim(), IsManualCost = _manualCost };
                        // The same anonymous object is passed as both arguments. It carries the
                        // quote code and every saved field, including the manual-cost flag.
                        _syncService.TrackUpdate(TABLE_NAME, 0, changes, changes);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // GenerateSequentialCode is given the table, the code column, the "PRC-"
                    // prefix, 4 and an INSERT whose code is the @code parameter. The code it
                    // returns is what gets reported, synced and reselected.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "PRC-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, project_code, quote_name, client_name, area_sqm, duration_months, finish_level, quote_date,
                         admin_pct, risk_pct, profit_pct, direct_cost, indirect_cost, admin_cost, risk_cost, total_cost,
                         bid_price, expected_profit, profit_margin, cost_per_sqm, price_per_sqm, quote_status, notes, is_manual_cost,
                         is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{DatabaseHelper.SafeString(pCode)}', N'{safeName}', N'{safeClient}', {Inv(area)}, {Inv(dur)}, N'{safeFinish}', {qDate},
                         {Inv(adminR)}, {Inv(riskR)}, {Inv(profR)}, {Inv(_directCost)}, {Inv(_indirectCost)}, {Inv(adminCost)}, {Inv(riskCost)}, {Inv(total)},
                         {Inv(bid)}, {Inv(profit)}, {Inv(margin)}, {Inv(costSqm)}, {Inv(priceSqm)}, N'{status}', N'{safeNotes}', {(_manualCost ? 1 : 0)},
                         0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    if (_syncService != null) _syncService.TrackInsert(TABLE_NAME, 0,
                        new { Code = newCode, ProjectCode = pCode, QuoteName = qname, ClientName = (txtClient.Text ?? "").Trim(), Area = area, DurationMonths = dur, FinishLevel = (txtFinish.Text ?? "").Trim(),
                              AdminPct = adminR, RiskPct = riskR, ProfitPct = profR, DirectCost = _directCost, IndirectCost = _indirectCost, AdminCost = adminCost, RiskCost = riskCost,
                              TotalCost = total, BidPrice = bid, ExpectedProfit = profit, ProfitMargin = margin, CostPerSqm = costSqm, PricePerSqm = priceSqm,
                              Status = status, Notes = (txtNotes.Text ?? "").Trim(), IsManualCost = _manualCost, IsDeleted = false });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                    // After this the form is in edit mode for the new quote, so a second Save
                    // updates it instead of inserting a copy.
                    _editId = newCode;
                }
                // The code is captured before LoadData clears the list. SelectByCode then sets the
                // grid selection, and DgData_SelectionChanged refills the form from the freshly
                // loaded row.
                string? selectCode = _editId;
                LoadData();
                SelectByCode(selectCode);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void SelectByCode(string? code)
        {
            // No code means a new-quote state, so the form is cleared.
            if (string.IsNullOrEmpty(code))
            {
                BtnNew_Click(null, null);
                return;
            }
            // Matches codes trimmed and case-insensitively. If the saved quote falls outside the
            // current status or date filter it is not in the list, and the form resets through
            // BtnNew_Click.
            QuoteRow? row = _items.FirstOrDefault(x => string.Equals((x.Code ?? "").Trim(), code.Trim(), StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                BtnNew_Click(null, null);
                return;
            }
            // Setting SelectedItem fires DgData_SelectionChanged, which reloads every field and
            // the costs for this row.
            dgData.SelectedItem = row;
            try { dgData.ScrollIntoView(row); } catch { }
        }

        /// <summary>توضيح مصدر التكاليف — وليه لسه الصفر، ووين نضيف البنود</summary>
        private void UpdateCostSourceHint()
        {
            if (txtHint == null) return;
            // Checks are done in priority order: no saved quote first, then manual mode, then both
            // sums zero, then the normal explanation.
            if (string.IsNullOrEmpty(_editId))
            {
                txtHint.Text = _language == 0
                    ? "💡 احفظ العرض أولاً، ثم أضف بنود جدول الكميات — فمنها تُحسب التكلفة المباشرة وسعر التقديم"
                    : "💡 Save the quote first, then add BOQ items — direct cost and bid price are calculated from them";
                return;
            }
            if (_manualCost)
            {
                txtHint.Text = _language == 0
                    ? "✏️ وضع التكلفة اليدوية — اكتب التكلفة المباشرة وغير المباشرة بنفسك، والبرنامج لن يسحبها من بنود الكميات"
                    : "✏️ Manual cost mode — type direct and indirect cost yourself; they will not be pulled from BOQ items";
                return;
            }
            // Both costs being exactly zero is taken as a sign that the quote has neither BOQ
            // items nor indirect costs.
            if (_directCost == 0 && _indirectCost == 0)
                txtHint.Text = _language == 0
                    ? "⚠️ العرض " + _editId + " لا توجد له بنود كميات ولا تكاليف عامة — لذلك كل الحقول المحسوبة أصفار. افتح شاشة (بنود جدول الكميات) وأضف البنود ثم ارجع هنا"
                    : "⚠️ Quote " + _editId + " has no BOQ items and no indirect costs — that is why all calculated fields are zero. Open the BOQ Items screen, add the items, then come back";
            else
                txtHint.Text = _language == 0
                    ? "💡 التكلفة المباشرة تأتي من بنود الكميات، وغير المباشرة من التكاليف العامة — وتُعاد حسابها تلقائياً عند الحفظ"
                    : "💡 Direct cost comes from BOQ items and indirect from general costs — recalculated automatically on save";
        }

        private void BtnNew_Click(object? s, RoutedEventArgs? e)
        {
            // Clearing _editId switches Save to insert mode and makes the cost queries return 0.
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // Each combo is reset only when it has entries, so a failed project load does not
            // throw here.
            if (cmbProject.Items.Count > 0) cmbProject.SelectedIndex = 0;
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            txtQuoteName.Text = "";
            txtClient.Text = "";
            txtFinish.Text = "";
            txtNotes.Text = "";
            txtArea.Text = "0";
            txtDuration.Text = "0";
            txtAdminPct.Text = "0";
            txtRiskPct.Text = "0";
            txtProfitPct.Text = "0";
            _directCost = 0; _indirectCost = 0;
            // _loadingRow brackets the checkbox and cost-box changes, so ChkManualCost_Changed and
            // ManualCost_Changed do not pull sums or recompute halfway through. Read-only state
            // and background are applied directly instead.
            _loadingRow = true; _manualCost = false; chkManualCost.IsChecked = false; ApplyManualCostMode();
            txtDirect.Text = "0"; txtIndirect.Text = "0";
            _loadingRow = false;
            dpQuoteDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // A single recompute at the end, with zero costs and rates, sets every derived box to
            // 0.00 and shows the "save first" hint.
            Recompute();
            txtQuoteName.Focus();
        }

        private void BtnAttach_Click(object s, RoutedEventArgs e)
        {
            // For a new quote _editId is empty and is passed as is.
            AttachmentsWindow.ShowFor(this, "Quote", _editId, "", _language, _isDarkMode, "projects", FEATURE);
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // With no quote loaded, Delete does nothing and shows no message.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا العرض؟" : "Delete this quote?")) return;
            try
            {
                // Soft delete: the row gets is_deleted = 1, so LoadData and the cost sums no
                // longer see it. The sync record marks it as deleted.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null)
                {
                    var changes = new { Code = _editId, IsDeleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, 0, changes, changes);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                // The list is reloaded and the form reset, so nothing still points at the deleted
                // code.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // A cleared selection, such as during LoadData's Clear, is ignored, and the form keeps
            // its values.
            if (dgData.SelectedItem is QuoteRow item)
            {
                _editId = item.Code;
                txtCode.Text = item.Code;
                cmbProject.SelectedValue = item.ProjectCode;
                cmbStatus.SelectedValue = item.Status;
                txtQuoteName.Text = item.QuoteName;
                txtClient.Text = item.ClientName;
                txtFinish.Text = item.FinishLevel;
                txtNotes.Text = item.Notes;
                // Rates are stored as fractions and shown as percentages, so 0.1 appears as
                // "10.00". Duration is shown rounded to a whole number, and a later save stores
                // what the box holds.
                txtArea.Text = item.AreaSqm.ToString("F2", CultureInfo.InvariantCulture);
                txtDuration.Text = item.DurationMonths.ToString("F0", CultureInfo.InvariantCulture);
                txtAdminPct.Text = (item.AdminPct * 100).ToString("F2", CultureInfo.InvariantCulture);
                txtRiskPct.Text = (item.RiskPct * 100).ToString("F2", CultureInfo.InvariantCulture);
                txtProfitPct.Text = (item.ProfitPct * 100).ToString("F2", CultureInfo.InvariantCulture);
                // A null quote date leaves the date box empty, and Save then writes NULL.
                dpQuoteDate.Text = item.QuoteDate?.ToString("yyyy-MM-dd") ?? "";

                // في الوضع التلقائي التكاليف تتحسب من الجداول، وفي الوضع اليدوي من الرقم المحفوظ
                _loadingRow = true;
                // The stored flag decides where costs come from. Manual rows use the saved direct
                // and indirect amounts, while automatic rows are re-queried so they reflect the
                // current BOQ and indirect-cost rows rather than the figures saved last time.
                _manualCost = item.IsManualCost;
                chkManualCost.IsChecked = _manualCost;
                ApplyManualCostMode();
                if (_manualCost)
                {
                    _directCost = item.DirectCost;
                    _indirectCost = item.IndirectCost;
                    txtDirect.Text = _directCost.ToString("N2", CultureInfo.InvariantCulture);
                    txtIndirect.Text = _indirectCost.ToString("N2", CultureInfo.InvariantCulture);
                }
                else
                {
                    // Each failed query falls back to 0 on its own, so one bad sum does not block
                    // loading the quote.
                    try { _directCost = GetDirectFromBoq(item.Code); } catch { _directCost = 0m; }
                    try { _indirectCost = GetIndirectFromCosts(item.Code); } catch { _indirectCost = 0m; }
                }
                // The flag is cleared before the final Recompute, so later edits to the cost boxes
                // are handled normally.
                _loadingRow = false;
                Recompute();
            }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // An empty list stops printing with a status message instead of opening an empty
                // preview.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The report reads its title, headers, columns and rows from static fields on App,
                // so each one is set here before the preview opens.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblWon.Text}: {txtWon.Text} | {lblTotalBid.Text}: {txtTotalBid.Text}";
                // Resets column and heading settings on App left over from an earlier report, so
                // only the nine columns set below are used.
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int j = 1; j <= 9; j++) { App.rep_cols_w[j] = 0; }
                for (int j = 0; j <= 20; j++) { App.ssrep_cols_w[j] = 0; App.ssrep_cols_h[j] = -30; App.srep_cols[j] = ""; }
                for (int j = 0; j <= 2; j++) { App.rep_cols_l[j] = 0; App.rep_cols_wl[j] = 0; App.rep_cols_l2[j] = 0; App.rep_cols_wl2[j] = 0; }
                for (int j = 1; j <= 9; j++) App.rep_cols_h[j] = 0;
                for (int j = 10; j <= 26; j++) { App.rep_cols_h[j] = -10; App.rep_cols_w[j] = 0; }
                // The values below are taken as they stand, and their meaning is fixed by the
                // report window.
                App.doc_orin = "2";
                // Relative widths for the nine printed columns, in the order of rep_cols 1 to 9.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 4;
                App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 2;
                // Column titles are copied from the grid headers, so the printout uses the
                // language ApplyLanguage set.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colName.Header?.ToString() ?? "";
                App.rep_cols[3] = colClient.Header?.ToString() ?? "";
                App.rep_cols[4] = colProject.Header?.ToString() ?? "";
                App.rep_cols[5] = colTotalCost.Header?.ToString() ?? "";
                App.rep_cols[6] = colBidPrice.Header?.ToString() ?? "";
                App.rep_cols[7] = colMargin.Header?.ToString() ?? "";
                App.rep_cols[8] = colPriceSqm.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";
                // Every row array is sized to the item count plus one. Only data1 to data9 are
                // filled, and the rest are allocated so the report finds non-null arrays of the
                // same length.
                int cnt = _items.Count + 1;
                App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt]; App.data4 = new string[cnt];
                App.data5 = new string[cnt]; App.data6 = new string[cnt]; App.data7 = new string[cnt]; App.data8 = new string[cnt];
                App.data9 = new string[cnt]; App.data10 = new string[cnt]; App.data11 = new string[cnt]; App.data12 = new string[cnt];
                App.data13 = new string[cnt]; App.data14 = new string[cnt]; App.data15 = new string[cnt]; App.data16 = new string[cnt];
                App.data17 = new string[cnt]; App.data18 = new string[cnt]; App.data19 = new string[cnt]; App.data20 = new string[cnt];
                App.data21 = new string[cnt]; App.data22 = new string[cnt]; App.data23 = new string[cnt]; App.data24 = new string[cnt];
                App.data25 = new string[cnt]; App.data26 = new string[cnt];
                App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt]; App.datasignature3 = new string[cnt];
                App.datasignature4 = new string[cnt]; App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt];
                App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt]; App.datasignature9 = new string[cnt];
                App.datasignature10 = new string[cnt]; App.datasignature11 = new string[cnt]; App.datasignature12 = new string[cnt];
                App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
                App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt];
                App.datalast4 = new string[cnt]; App.datalast5 = new string[cnt]; App.datalast6 = new string[cnt];
                App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt]; App.datalast9 = new string[cnt];
                App.datalast10 = new string[cnt]; App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt];
                App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
                App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];
                // Rows are printed in list order, which is the query's order: newest quote date
                // first, then highest Id. The display properties supply the formatted values.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code;
                    App.data2[i] = _items[i].QuoteName;
                    App.data3[i] = _items[i].ClientName;
                    App.data4[i] = _items[i].ProjectName;
                    App.data5[i] = _items[i].TotalCostDisplay;
                    App.data6[i] = _items[i].BidPriceDisplay;
                    App.data7[i] = _items[i].MarginDisplay;
                    App.data8[i] = _items[i].PricePerSqmDisplay;
                    App.data9[i] = _items[i].StatusDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview closes.
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Hiding raises IsVisibleChanged. The visibility handler ignores the hide and re-pulls the
        /// costs when the page is shown again.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e) => ProjectsHelp.Show(this, "PricingQuotesPage", _language);
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window the page is closed through that window. Otherwise it is
            // detached from its ContentControl parent.
            if (Window.GetWindow(this) is desktop dw) dw.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failure in the toast is swallowed, so the status text and indicator are still
            // updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator colour comes from the ok flag, one hex value for success and another
            // for failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Replacing the page-level resource entries makes elements that look them up pick up
            // the new brushes. FindResource in ApplyManualCostMode reads the same entries.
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
            // Re-renders the rows so they pick up the replaced row and text brushes.
            dgData.Items.Refresh();
            // Called last, so an automatic-mode cost box gets the new InputBackgroundBrush and a
            // manual-mode box gets the tint for the new theme.
            ApplyManualCostMode();
        }

        /// <summary>
        /// Builds a fresh brush from a hex string. An invalid string makes ColorConverter throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Language 0 switches the whole page to right-to-left and Arabic text. Any other value
            // gives left-to-right English.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "عروض الأسعار";
                txtPageSubtitle.Text = "رأس عرض السعر — التكاليف والنسب وسعر التقديم وهامش الربح";
                lblGridTitle.Text = "عروض الأسعار";
                txtStatus.Text = "جاهز";
                lblFilterStatus.Text = "🚦 الحالة:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 الكود:"; lblQuoteName.Text = "📄 اسم العرض *:"; lblProject.Text = "📁 المشروع:";
                lblClient.Text = "🤝 العميل:"; lblArea.Text = "📐 المساحة (م²):"; lblDuration.Text = "🗓️ المدة (شهر):";
                lblFinish.Text = "🏗️ مستوى التشطيب:"; lblQuoteDate.Text = "📅 تاريخ العرض:"; lblStatus.Text = "🚦 الحالة:";
                lblAdminPct.Text = "🏢 إدارية %:"; lblRiskPct.Text = "⚠️ مخاطر %:"; lblProfitPct.Text = "📈 ربح %:";
                lblDirect.Text = "🧱 تكلفة مباشرة:"; lblIndirect.Text = "🏢 تكلفة غير مباشرة:"; txtRecalcBtn.Text = "إعادة الحساب";
                lblAdminCost.Text = "🏢 مصاريف إدارية:"; lblRiskCost.Text = "⚠️ مخاطر:"; lblTotalCost.Text = "💰 إجمالي التكلفة:";
                lblBidPrice.Text = "🏷️ سعر التقديم:"; lblExpProfit.Text = "📈 الربح المتوقع:"; lblMargin.Text = "📊 هامش الربح:";
                lblCostSqm.Text = "📐 تكلفة/م²:"; lblPriceSqm.Text = "📐 سعر/م²:"; lblNotes.Text = "📝 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtAttachBtn.Text = "مرفقات";
                lblCount.Text = "عدد العروض"; lblWon.Text = "عروض فائزة"; lblTotalBid.Text = "إجمالي قيمة العروض";
                lblAvgMargin.Text = "متوسط هامش الربح"; lblAvgPriceSqm.Text = "متوسط سعر المتر";
                // These headers are also the printed column titles, since BtnPrint_Click copies
                // them.
                colCode.Header = "الكود"; colName.Header = "اسم العرض"; colClient.Header = "العميل"; colProject.Header = "المشروع";
                colArea.Header = "المساحة (م²)"; colTotalCost.Header = "إجمالي التكلفة"; colBidPrice.Header = "سعر التقديم";
                colMargin.Header = "هامش الربح"; colPriceSqm.Header = "سعر/م²"; colStatus.Header = "الحالة";
                chkManualCost.Content = "✏️ تكلفة يدوية";
                chkManualCost.ToolTip = "اكتب التكلفة المباشرة وغير المباشرة بنفسك بدل سحبها من بنود الكميات";
                // Called again so the hint, whose text depends on language and cost state, matches
                // the newly set language.
                UpdateCostSourceHint();
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Price Quotes";
                txtPageSubtitle.Text = "Quote header — costs, mark-ups, bid price and profit margin";
                lblGridTitle.Text = "Price Quotes";
                txtStatus.Text = "Ready";
                lblFilterStatus.Text = "🚦 Status:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Code:"; lblQuoteName.Text = "📄 Quote Name *:"; lblProject.Text = "📁 Project:";
                lblClient.Text = "🤝 Client:"; lblArea.Text = "📐 Area (m²):"; lblDuration.Text = "🗓️ Duration (mo):";
                lblFinish.Text = "🏗️ Finish Level:"; lblQuoteDate.Text = "📅 Quote Date:"; lblStatus.Text = "🚦 Status:";
                lblAdminPct.Text = "🏢 Admin %:"; lblRiskPct.Text = "⚠️ Risk %:"; lblProfitPct.Text = "📈 Profit %:";
                lblDirect.Text = "🧱 Direct Cost:"; lblIndirect.Text = "🏢 Indirect Cost:"; txtRecalcBtn.Text = "Recalculate";
                lblAdminCost.Text = "🏢 Admin Cost:"; lblRiskCost.Text = "⚠️ Risk Cost:"; lblTotalCost.Text = "💰 Total Cost:";
                lblBidPrice.Text = "🏷️ Bid Price:"; lblExpProfit.Text = "📈 Expected Profit:"; lblMargin.Text = "📊 Profit Margin:";
                lblCostSqm.Text = "📐 Cost/m²:"; lblPriceSqm.Text = "📐 Price/m²:"; lblNotes.Text = "📝 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtAttachBtn.Text = "Attachments";
                lblCount.Text = "Quotes"; lblWon.Text = "Won"; lblTotalBid.Text = "Total Bid Value";
                lblAvgMargin.Text = "Avg Profit Margin"; lblAvgPriceSqm.Text = "Avg Price/m²";
                colCode.Header = "Code"; colName.Header = "Quote Name"; colClient.Header = "Client"; colProject.Header = "Project";
                colArea.Header = "Area (m²)"; colTotalCost.Header = "Total Cost"; colBidPrice.Header = "Bid Price";
                colMargin.Header = "Margin"; colPriceSqm.Header = "Price/m²"; colStatus.Header = "Status";
                chkManualCost.Content = "✏️ Manual cost";
                chkManualCost.ToolTip = "Type direct and indirect cost yourself instead of pulling them from BOQ items";
                UpdateCostSourceHint();
            }
        }
    }
}
