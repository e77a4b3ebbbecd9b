/*
 * Prices a tender directly on a WPF page: rows grouped by section hold a quantity, a unit rate and
 * an optional estimated unit cost, and the page totals them, applies an amount or percent
 * discount, and shows net, expected profit and the net in words. Rows live in _rows and reach the
 * grid through a sorted, grouped view; each row's PropertyChanged feeds the totals and the _dirty
 * flag, and _loading silences those handlers while code itself fills controls. Quotes are read
 * from and written to pricing_header and pricing_boq as SQL text. Saved items removed from the
 * grid are collected in _deleted and soft-deleted on the next save, and each written record is
 * handed to ContractSchema.Push with the sync service. A revision copies the open quote under a
 * new code, and an award creates a contract with copied items, after which the quote is locked.
 * Excel import and export and the print preview all work from the same ordered rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects11
{
    /// <summary>
    /// شاشة تسعير المناقصة المباشر (بديل Price Analysis في Excel):
    /// استيراد BOQ مسعّر (أبواب + بنود + كمية + سعر قاسي) → تسعير مباشر مع خصم (مبلغ/نسبة)
    /// للعميل → صافٍ → ترسية تنشئ عقداً (عقود ومستخلصات) بارتباط كامل.
    /// أو يدوي: كتابة البنود مباشرة مع تكلفة تقديرية لكل بند.
    /// </summary>
    public partial class TenderPricingPage : UserControl, Work_Hub.Interfaces.IThemeable, Work_Hub.Interfaces.IHasUnsavedChanges
    {
        public const string FORM = "TenderPricingPage";
        /// <summary>
        /// Feature key passed with the "projects" module to each PermissionGate check, and to
        /// FeatureGate when a new quote is saved.
        /// </summary>
        private const string FEATURE = "pricing";
        /// <summary>
        /// Invariant culture for the numbers this page formats, so decimals use a dot whatever the
        /// user's regional settings are.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Returns the Arabic text when _language is 0 and the English text for any other value.
        /// </summary>
        private string L(string ar, string en) => _language == 0 ? ar : en;

        private int _language;
        private bool _isDarkMode;
        private SyncService _syncService;

        /// <summary>
        /// Rows of the open quote; the grid binds to _view, which sorts and groups this collection,
        /// not to the collection itself.
        /// </summary>
        private readonly ObservableCollection<TenderRow> _rows = new();
        /// <summary>
        /// Codes of saved items removed from the grid by delete or import; Save soft-deletes them
        /// in its batch and then empties the list.
        /// </summary>
        private readonly List<string> _deleted = new();
        private System.ComponentModel.ICollectionView _view;
        private readonly ObservableCollection<SectionSum> _sections = new();
        /// <summary>
        /// Revision number of the open quote; 0 is the original and shows as "—" rather than R0.
        /// </summary>
        private int _revision;
        private string _quoteCode = "";     // الكود الحقيقي في pricing_header (واحد لكل مراجعة)
        /// <summary>
        /// Non-empty once the quote is awarded; ApplyLock, Save, quote delete and award all use it
        /// as the lock flag.
        /// </summary>
        private string _contractCode = "";
        /// <summary>
        /// Code of the quote this revision was copied from; it reaches parent_quote_code only when
        /// a new header is inserted.
        /// </summary>
        private string _parentCode = "";
        /// <summary>
        /// Currency code cached by Words after its first query, so later recalculations don't query
        /// again.
        /// </summary>
        private string _cur = "";
        /// <summary>
        /// Set while code changes controls or rows, so the change handlers neither mark the page
        /// dirty nor open another quote or recalculate.
        /// </summary>
        private bool _loading;
        private bool _dirty;
        public bool HasUnsavedChanges => _dirty;

        public TenderPricingPage()
        {
            // Raised around InitializeComponent so events fired while the markup sets initial
            // values don't count as user edits.
            _loading = true;
            InitializeComponent();
            _loading = false;
            // Without access the constructor stops here, leaving the page with no data, no sync
            // service and no event wiring.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE)) return;
            Loaded += (_, _) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            ContractSchema.EnsureLocal();
            // The sync service exists only when a connection string is set; if its construction
            // throws it stays null and every later Push receives null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // رتبة افتراضية: الباب ثم الترتيب
            _view = CollectionViewSource.GetDefaultView(_rows);
            // Rows show by section number, then by sort order, grouped under SectionKey, so a new
            // row lands in place once _view is refreshed.
            _view.SortDescriptions.Add(new System.ComponentModel.SortDescription(nameof(TenderRow.SectionNo), System.ComponentModel.ListSortDirection.Ascending));
            _view.SortDescriptions.Add(new System.ComponentModel.SortDescription(nameof(TenderRow.SortOrder), System.ComponentModel.ListSortDirection.Ascending));
            _view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(TenderRow.SectionKey)));
            dgItems.ItemsSource = _view;

            _rows.CollectionChanged += (_, e) =>
            {
                // Added rows get their PropertyChanged wired so grid edits reach the dirty flag
                // and the totals; removed rows are unhooked.
                if (e.NewItems != null) foreach (TenderRow r in e.NewItems) r.PropertyChanged += Row_PropertyChanged;
                if (e.OldItems != null) foreach (TenderRow r in e.OldItems) r.PropertyChanged -= Row_PropertyChanged;
            };

            // The combos get their item sources before NewQuote assigns SelectedValue on them.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            NewQuote();
            LoadQuotes("");
        }

        #region تحميل الشاشة

        private void LoadCombos()
        {
            // Status codes are what quote_status stores; award sets Won directly in SQL.
            cmbStatus.ItemsSource = new List<LookupOption>
            {
                new LookupOption{Code="Draft", Name=L("مسودة","Draft")},
                new LookupOption{Code="Submitted", Name=L("مقدّم","Submitted")},
                new LookupOption{Code="Won", Name=L("فائز","Won")},
                new LookupOption{Code="Lost", Name=L("خاسر","Lost")}
            };
            cmbDiscType.ItemsSource = new List<LookupOption>
            {
                new LookupOption{Code="amount", Name=L("مبلغ","Amount")},
                new LookupOption{Code="pct", Name=L("نسبة %","Percent %")}
            };
            cmbDiscType.SelectedIndex = 0;

            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // Project names come from aname or ename by language, falling back to ename when
                // the chosen column is null; the leading empty option saves as a NULL
                // project_code.
                DataTable pt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                var list = new List<LookupOption> { new LookupOption { Code = "", Name = L("— بدون —", "— None —") } };
                foreach (DataRow r in pt.Rows) list.Add(new LookupOption { Code = ContractSchema.T(r["code"]), Name = ContractSchema.T(r["code"]) + " - " + ContractSchema.T(r["pname"]) });
                cmbProject.ItemsSource = list;
                ComboSearch.Attach(cmbProject);
            }
            catch { }
        }

        /// <summary>
        /// Refills the quote picker with every non-deleted direct-mode header, newest Id first, and
        /// can reselect one; _loading keeps that selection from opening the quote.
        /// </summary>
        private void LoadQuotes(string select)
        {
            _loading = true;
            try
            {
                // كل مراجعة = سطر منفصل قابل للترسية
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    @"SELECT code, ISNULL(quote_name, N'') AS qn, ISNULL(tender_no, N'') AS tn, ISNULL(revision_no, 0) AS rv
                    FROM pricing_header WHERE ISNULL(is_deleted,0)=0 AND pricing_mode = N'direct' ORDER BY Id DESC");
                var list = new List<LookupOption>();
                foreach (DataRow r in dt.Rows)
                {
                    int rev = Convert.ToInt32(r["rv"]);
                    string tn = ContractSchema.T(r["tn"]);
                    // Label example: code PRC-0007, name Tower, tender T-12, revision 2 gives
                    // "PRC-0007 - Tower (T-12) R2"; the tender part drops out when empty and the R
                    // suffix when the revision is 0.
                    list.Add(new LookupOption { Code = ContractSchema.T(r["code"]), Name = $"{ContractSchema.T(r["code"])} - {ContractSchema.T(r["qn"])}" + (tn.Length > 0 ? $" ({tn})" : "") + (rev > 0 ? $" R{rev}" : "") });
                }
                cmbQuote.ItemsSource = list;
                ComboSearch.Attach(cmbQuote);
                if (!string.IsNullOrEmpty(select)) cmbQuote.SelectedValue = select;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            finally { _loading = false; }
        }

        private void CmbQuote_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_loading) return;
            string code = cmbQuote.SelectedValue?.ToString() ?? "";
            // An empty selection and re-selecting the quote already open are both ignored.
            if (code.Length == 0 || code == _quoteCode) return;
            if (_dirty && !msk_ask.Show(L("توجد تعديلات غير محفوظة — تجاهلها وفتح العرض الآخر؟", "There are unsaved changes — discard them and open the other quote?")))
            {
                // Declining puts the picker back on the open quote under _loading, so this handler
                // doesn't run again for that reset.
                _loading = true; cmbQuote.SelectedValue = _quoteCode; _loading = false;
                return;
            }
            LoadQuote(code);
        }

        /// <summary>تحميل عرض محفوظ: الهيدر + بنوده.</summary>
        private void LoadQuote(string code)
        {
            // The whole load runs under _loading so filling controls and rows raises no dirty
            // flag; an unknown code returns before anything on screen changes.
            _loading = true;
            try
            {
                DataTable h = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM pricing_header WHERE code = N'" + ContractSchema.S(code) + "'");
                if (h.Rows.Count == 0) return;
                DataRow r = h.Rows[0];
                _quoteCode = code;
                txtQuoteName.Text = ContractSchema.T(r["quote_name"]);
                txtTenderNo.Text = ContractSchema.T(r["tender_no"]);
                txtClient.Text = ContractSchema.T(r["client_name"]);
                dpDate.SelectedDate = ContractSchema.Dt(r["quote_date"]);
                cmbProject.SelectedValue = ContractSchema.T(r["project_code"]);
                // An empty stored status shows as Draft.
                cmbStatus.SelectedValue = ContractSchema.T(r["quote_status"]).Length > 0 ? ContractSchema.T(r["quote_status"]) : "Draft";
                _revision = r["revision_no"] == DBNull.Value ? 0 : Convert.ToInt32(r["revision_no"]);
                _parentCode = ContractSchema.T(r["parent_quote_code"]);
                _contractCode = ContractSchema.T(r["contract_code"]);
                txtRev.Text = _revision > 0 ? $"R{_revision}" : "—";
                // Any stored discount type other than pct is treated as amount.
                cmbDiscType.SelectedValue = ContractSchema.T(r["discount_type"]) == "pct" ? "pct" : "amount";
                decimal dv = ContractSchema.D(r["discount_value"]);
                // A percent quote shows its stored percentage, an amount quote its stored discount
                // amount: 5% on 10000 shows 5, while the same discount as an amount shows 500.
                txtDiscValue.Text = (ContractSchema.T(r["discount_type"]) == "pct" ? dv : ContractSchema.D(r["discount_amount"]))
                    .ToString("0.##", Inv);

                _rows.Clear(); _deleted.Clear();
                // Items come in section, sort order, then Id order, with null section and sort
                // values ordered as 0.
                DataTable b = DatabaseHelper.ExecuteQuery($@"SELECT * FROM pricing_boq WHERE ISNULL(is_deleted,0)=0 AND quote_code = N'" + ContractSchema.S(code) + @"'
                    ORDER BY ISNULL(section_no, 0), ISNULL(sort_order, 0), Id");
                // Fallback sort order for rows stored without one; it counts only those rows, so
                // its values can coincide with sort orders held by other rows.
                int seq = 0;
                foreach (DataRow d in b.Rows)
                {
                    string formula = ContractSchema.T(d["sell_formula"]);
                    decimal est = ContractSchema.D(d["est_cost_rate"]);
                    // Loaded rows start clean: a stored sell_formula returns with a leading "=" so
                    // the rate cell shows the formula, a null section becomes 1, and an estimated
                    // rate of 0 or less leaves EstText empty.
                    var row = new TenderRow
                    {
                        Code = ContractSchema.T(d["code"]),
                        SortOrder = d["sort_order"] != DBNull.Value ? Convert.ToInt32(d["sort_order"]) : ++seq,
                        SectionNo = d["section_no"] == DBNull.Value ? 1 : Convert.ToInt32(d["section_no"]),
                        Section = ContractSchema.T(d["section_name"]),
                        LineRef = ContractSchema.T(d["line_ref"]),
                        Drawing = ContractSchema.T(d["drawing_ref"]),
                        Desc = ContractSchema.T(d["item_desc"]),
                        Unit = ContractSchema.T(d["unit_text"]),
                        QtyText = ContractSchema.D(d["quantity"]).ToString("0.###", Inv),
                        RateText = formula.Length > 0 ? "=" + formula : ContractSchema.D(d["sell_rate"]).ToString("0.####", Inv),
                        EstText = est > 0 ? est.ToString("0.####", Inv) : "",
                        Spec = ContractSchema.T(d["spec_text"]),
                        LumpSum = ContractSchema.B(d["is_lump_sum"]),
                        Dirty = false
                    };
                    _rows.Add(row);
                }
                // The view refreshes once after all rows are in; the dirty flag is then reset and
                // the lock and totals follow the loaded contract code.
                _view.Refresh();
                _dirty = false;
                ApplyLock();
                RecalcTotals();
                UpdateStatus(L($"✅ تم تحميل العرض {code} — {_rows.Count} بند", $"✅ Loaded quote {code} — {_rows.Count} items"), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            finally { _loading = false; }
        }

        /// <summary>
        /// Resets the page to an unsaved quote dated today with Draft status and a zero amount
        /// discount; clearing _quoteCode and _contractCode also unlocks it through ApplyLock.
        /// </summary>
        private void NewQuote()
        {
            _loading = true;
            _quoteCode = ""; _contractCode = ""; _parentCode = ""; _revision = 0;
            txtQuoteName.Text = ""; txtTenderNo.Text = ""; txtClient.Text = "";
            dpDate.SelectedDate = DateTime.Today; cmbProject.SelectedValue = ""; cmbStatus.SelectedValue = "Draft";
            txtRev.Text = "—"; cmbDiscType.SelectedValue = "amount"; txtDiscValue.Text = "0";
            _rows.Clear(); _deleted.Clear();
            // Clearing the picker under _loading doesn't open anything, and the selection handler
            // would ignore the empty code anyway.
            cmbQuote.SelectedIndex = -1;
            _view.Refresh();
            _loading = false;
            _dirty = false;
            ApplyLock();
            RecalcTotals();
        }

        /// <summary>العرض المرسّى يُقفل — التعديل يتم بأمر تغيير على العقد.</summary>
        private void ApplyLock()
        {
            // An awarded quote makes the grid read-only and disables import, section and item
            // editing, award, delete and save.
            bool locked = _contractCode.Length > 0;
            dgItems.IsReadOnly = locked;
            foreach (UIElement u in new UIElement[] { btnImport, btnAddSection, btnAddRow, btnDeleteRow, btnAward, btnDeleteQuote, btnSave })
                u.IsEnabled = !locked;
            // Revision stays enabled for any saved quote, awarded or not, so a locked quote can
            // still be copied into an editable one.
            btnRevision.IsEnabled = _quoteCode.Length > 0;
            txtLockInfo.Text = locked ? L("🔒 تمت الترسية على العقد " + _contractCode + " — أي تعديل يتم بأمر تغيير من شاشة العقود",
                "🔒 Awarded as contract " + _contractCode + " — changes go through a variation order") : "";
        }

        #endregion

        #region تحديث الإجماليات

        private void Row_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_loading) return;
            _dirty = true;
            // Only the value columns change the totals; edits to text columns such as description
            // just mark the page dirty.
            if (e.PropertyName is nameof(TenderRow.QtyText) or nameof(TenderRow.RateText) or nameof(TenderRow.EstText) or nameof(TenderRow.LumpSum))
                RecalcTotals();
        }

        /// <summary>
        /// Header edits only raise the dirty flag; none of them affect the totals.
        /// </summary>
        private void Header_Changed(object sender, RoutedEventArgs e) { if (!_loading) _dirty = true; }

        private void Discount_Changed(object sender, RoutedEventArgs e)
        {
            if (_loading) return;
            _dirty = true;
            RecalcTotals();
        }

        /// <summary>صف النتائج: (الإجمالي، مبلغ الخصم، الصافي، التكلفة التقديرية، هل مقدّرة).</summary>
        private (decimal gross, decimal discount, decimal net, decimal est, bool hasEst) Totals()
        {
            // Gross is the sum of row totals. A pct discount is gross × value / 100, anything else
            // is the value itself, rounded to 2 places: gross 10000 at 5% gives 500 and net 9500,
            // while an amount of 750 gives net 9250. Estimated cost counts only when at least one
            // row has an estimate.
            decimal gross = _rows.Sum(r => r.Total);
            decimal d = ContractSchema.Num(txtDiscValue.Text);
            // The null-conditional chain treats a missing combo or selection as an amount
            // discount.
            decimal discAmt = Math.Round(((cmbDiscType?.SelectedValue?.ToString() ?? "amount") == "pct")
                ? gross * d / 100m : d, 2);
            decimal net = gross - discAmt;
            bool hasEst = _rows.Any(r => r.HasEst);
            decimal est = _rows.Sum(r => r.EstTotal);
            return (gross, discAmt, net, est, hasEst);
        }

        private void RecalcTotals()
        {
            // Returns when the summary controls don't exist yet, which is the case if a handler
            // fires during InitializeComponent.
            if (txtGross == null) return;
            var t = Totals();
            txtGross.Text = t.gross.ToString("N2", Inv);
            txtDiscAmount.Text = t.discount.ToString("N2", Inv);
            txtNet.Text = t.net.ToString("N2", Inv);
            txtEst.Text = t.hasEst ? t.est.ToString("N2", Inv) : "—";
            // Profit needs an estimate and a nonzero net: net 9500 with estimated cost 8000 shows
            // 1,500.00 (15.8%), and a negative profit is drawn in red.
            if (t.hasEst && t.net != 0)
            {
                decimal profit = t.net - t.est;
                txtProfit.Text = profit.ToString("N2", Inv) + "  (" + (profit / t.net * 100).ToString("N1", Inv) + "%)";
                txtProfit.Foreground = profit >= 0 ? new SolidColorBrush(Color.FromRgb(76, 29, 149)) : Brushes.Red;
            }
            else txtProfit.Text = "—";
            // Sections are counted by distinct SectionKey, the same key the grid groups on.
            int sec = _rows.Select(r => r.SectionKey).Distinct().Count();
            txtItemsCount.Text = $"{_rows.Count} / {sec}";
            txtRecordsCount.Text = L($"{_rows.Count} بند في {sec} باب", $"{_rows.Count} items in {sec} sections");
            // The amount in words appears only for a nonzero net.
            txtWords.Text = t.net != 0 ? (L("الصافي كتابةً: ", "Net in words: ") + Words(t.net)) : "";
        }

        private string Words(decimal amount)
        {
            try
            {
                // Currency comes from the newest regional_settings row, with QAR used when the
                // query returns null, and stays cached in _cur.
                if (_cur.Length == 0) _cur = DatabaseHelper.ExecuteScalar<string>("SELECT TOP 1 ISNULL(currency_code, N'QAR') FROM regional_settings ORDER BY Id DESC") ?? "QAR";
                var names = Work_Hub.Projects.Projects5.AmountInWords.NamesFor(_cur, "", "");
                // Words are built to 2 decimals in the active language; any failure returns an
                // empty string, so the words line just goes blank.
                return _language == 0
                    ? Work_Hub.Projects.Projects5.AmountInWords.Arabic(amount, 2, names)
                    : Work_Hub.Projects.Projects5.AmountInWords.English(amount, 2, names);
            }
            catch { return ""; }
        }

        /// <summary>بعد إنهاء تحرير خلية نؤجل الحساب للدورة التالية حتى تكون القيمة
        /// المُدخلة قد وصلت إلى مصدرها قبل إعادة الحساب.</summary>
        private void DgItems_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Cancelled edits change nothing.
            if (e.EditAction != DataGridEditAction.Commit) return;
            _dirty = true;
            // Only the section number and section name columns can move a row to another group.
            bool regroup = e.Column == colSecNo || e.Column == colSection;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try { dgItems.CommitEdit(DataGridEditingUnit.Cell, true); } catch { }
                // إعادة التجميع فقط عند تغيير رقم الباب أو اسمه، وبعد انتهاء التحرير
                if (regroup && _view is System.ComponentModel.IEditableCollectionView ev
                    && !ev.IsEditingItem && !ev.IsAddingNew)
                    _view.Refresh();
                RecalcTotals();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        #endregion

        #region بنود العرض

        private TenderRow Selected => dgItems.SelectedItem as TenderRow;
        /// <summary>
        /// Sort orders run across all sections, not within one: with rows at 1..5 the next is 6,
        /// whichever section it joins.
        /// </summary>
        private int NextSort() => _rows.Count == 0 ? 1 : _rows.Max(r => r.SortOrder) + 1;

        private void BtnAddRow_Click(object s, RoutedEventArgs e)
        {
            // البند الجديد يدخل تحت الباب المختار (أو آخر باب)
            TenderRow template = Selected ?? _rows.OrderBy(r => r.SectionNo).ThenBy(r => r.SortOrder).LastOrDefault();
            // The new row copies the section number and name of the selected row, or of the last
            // row in display order; on an empty quote it starts section 1 as general works.
            var row = new TenderRow
            {
                SectionNo = template?.SectionNo ?? 1,
                Section = template?.Section ?? L("أعمال عامة", "General works"),
                SortOrder = NextSort(),
                QtyText = "0",
                RateText = "0",
                Dirty = true
            };
            _rows.Add(row);
            _dirty = true;
            _view.Refresh();
            dgItems.SelectedItem = row;
            dgItems.ScrollIntoView(row);
            // التركيز على خانة الوصف وفتح تحريرها
            dgItems.CurrentCell = new DataGridCellInfo(row, colDesc);
            // The description cell opens for editing at once, so the user can type the item text
            // without another click.
            dgItems.BeginEdit();
            RecalcTotals();
        }

        private void BtnAddSection_Click(object s, RoutedEventArgs e)
        {
            string name = ContractUi.Ask(Window.GetWindow(this), L("باب جديد", "New section"), L("اسم الباب:", "Section name:"), "", _language, _isDarkMode);
            if (string.IsNullOrWhiteSpace(name)) return;
            // A new section number is one above the highest in use: sections 1, 2 and 4 give 5.
            int no = _rows.Count == 0 ? 1 : _rows.Max(r => r.SectionNo) + 1;
            // A section exists only through its rows, so it is created with a placeholder item at
            // zero quantity and rate.
            var row = new TenderRow { SectionNo = no, Section = name.Trim(), SortOrder = NextSort(), QtyText = "0", RateText = "0", Dirty = true };
            _rows.Add(row);
            _dirty = true;
            _view.Refresh();
            dgItems.SelectedItem = row;
            dgItems.ScrollIntoView(row);
            RecalcTotals();
        }

        private void BtnDeleteRow_Click(object s, RoutedEventArgs e)
        {
            TenderRow r = Selected;
            if (r == null) { UpdateStatus(L("اختر البند أولاً", "Select an item first"), false); return; }
            if (!msk_ask.Show(L($"حذف البند «{r.Desc}»؟", $"Delete item \"{r.Desc}\"?"))) return;
            // Only a saved row (non-empty Code) is queued for soft-delete; a row that was never
            // saved simply leaves the list.
            if (r.Code.Length > 0) _deleted.Add(r.Code);
            _rows.Remove(r);
            _dirty = true;
            RecalcTotals();
        }

        #endregion

        #region استيراد/تصدير Excel

        private void BtnImport_Click(object s, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx", Title = L("اختر شيت المناقصة", "Choose the tender sheet") };
            if (dlg.ShowDialog() != true) return;
            TenderSheet sheet;
            try
            {
                // The parser gets the file bytes and whether Arabic is active; a read or parse
                // error stops before the grid is touched.
                sheet = TenderSheetParser.Parse(File.ReadAllBytes(dlg.FileName), _language == 0);
            }
            catch (Exception ex)
            {
                msgs.Show(L("❌ تعذّر قراءة الملف:\n", "❌ Could not read the file:\n") + ex.Message);
                return;
            }
            // Replacement asks for confirmation only when rows already exist.
            if (_rows.Count > 0 && !msk_ask.Show(L($"سيتم استبدال البنود الحالية ({_rows.Count}) ببنود الملف ({sheet.Lines.Count}). متابعة؟",
                $"The current {_rows.Count} items will be replaced by the file's {sheet.Lines.Count} items. Continue?"),
                L("استبدال", "Replace"), L("إلغاء", "Cancel")))
                return;

            // Import runs under _loading so adding rows neither flags dirty nor recalculates per
            // row; both happen once at the end.
            _loading = true;
            // Every saved row is queued for soft-delete, because the imported rows are all new and
            // get fresh codes on Save.
            foreach (var r in _rows.Where(r => r.Code.Length > 0)) _deleted.Add(r.Code);
            _rows.Clear();
            int seq = 0;
            foreach (var ln in sheet.Lines)
            {
                // Section numbers below 1 become 1, sort orders run 1, 2, 3 in file order, and a
                // rate formula keeps a leading "=" as loaded rows do.
                var row = new TenderRow
                {
                    SectionNo = Math.Max(1, ln.SectionNo),
                    Section = ln.Section,
                    LineRef = ln.LineRef,
                    Drawing = ln.Drawing,
                    Desc = ln.Desc,
                    Unit = ln.Unit,
                    QtyText = ln.Qty.ToString("0.###", Inv),
                    RateText = ln.RateFormula.Length > 0 ? "=" + ln.RateFormula : ln.Rate.ToString("0.####", Inv),
                    EstText = ln.EstCost > 0 ? ln.EstCost.ToString("0.####", Inv) : "",
                    Spec = ln.Spec,
                    SortOrder = ++seq,
                    Dirty = true
                };
                row.LumpSum = ln.LumpSum;
                row.Dirty = true;
                _rows.Add(row);
            }
            // عنوان المناقصة ورقمها والخصم من الملف عند خلو الحقول
            if (txtQuoteName.Text.Trim().Length == 0) txtQuoteName.Text = sheet.Title.Length > 0 ? sheet.Title : Path.GetFileNameWithoutExtension(dlg.FileName);
            if (txtTenderNo.Text.Trim().Length == 0) txtTenderNo.Text = sheet.TenderNo;
            // A positive sheet discount is applied as an amount and replaces any discount already
            // typed.
            if (sheet.Discount > 0) { cmbDiscType.SelectedValue = "amount"; txtDiscValue.Text = sheet.Discount.ToString("0.##", Inv); }
            _loading = false;
            _dirty = true;
            _view.Refresh();
            RecalcTotals();

            var msg = new StringBuilder();
            msg.AppendLine(L($"📥 تم استيراد {sheet.Lines.Count} بند في {sheet.Lines.Select(x => x.Section).Distinct().Count()} باب — الإجمالي {sheet.ItemsTotal.ToString("N2", Inv)}",
                $"📥 Imported {sheet.Lines.Count} items in {sheet.Lines.Select(x => x.Section).Distinct().Count()} sections — total {sheet.ItemsTotal.ToString("N2", Inv)}"));
            foreach (string w in sheet.Warnings) msg.AppendLine().AppendLine(w);
            msg.AppendLine().Append(L("اضغط «حفظ» لتسجيل العرض.", "Press \"Save\" to store the quote."));
            msgs.Show(msg.ToString());
            // The status shows success only when the sheet reports no missing rows, even if other
            // warnings were listed.
            UpdateStatus(sheet.Warnings.Count > 0 ? L("⚠️ تم الاستيراد مع ملاحظات — راجعها ثم احفظ", "⚠️ Imported with notes — review then save")
                : L("✅ تم الاستيراد — اضغط حفظ", "✅ Imported — press Save"), sheet.MissingRows.Count == 0);
        }

        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            if (_rows.Count == 0) { UpdateStatus(L("لا توجد بنود", "No items"), false); return; }
            var dlg = new SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx", FileName = (_quoteCode.Length > 0 ? _quoteCode : "Tender") + ".xlsx" };
            if (dlg.ShowDialog() != true) return;
            try
            {
                string[] headers = _language == 0
                    ? new[] { "م", "الباب", "رقم البند", "الرسم", "الوصف", "الوحدة", "الكمية", "سعر الوحدة", "الإجمالي", "مقطوعية", "تكلفة تقديرية/وحدة", "المواصفات" }
                    : new[] { "No", "Section", "Item No", "Drawing", "Description", "Unit", "Quantity", "Unit Rate", "Total", "Lump Sum", "Est Cost/Unit", "Specification" };
                // Export follows Ordered(), so the sheet lists items by section number and then
                // sort order, whatever order the grid currently shows.
                var rows = Ordered().Select(r => new[]
                {
                    r.SectionNo.ToString(Inv), r.Section, r.LineRef, r.Drawing, r.Desc, r.Unit,
                    r.Qty.ToString("0.###", Inv), r.Rate.ToString("0.####", Inv), r.Total.ToString("0.00", Inv),
                    r.LumpSum ? "1" : "", r.HasEst ? r.Est.ToString("0.####", Inv) : "", r.Spec
                }).ToList();
                var t = Totals();
                // The three footer rows put their label in the Unit Rate column and the amount in
                // the Total column.
                rows.Add(new[] { "", "", "", "", "", "", "", L("الإجمالي", "Total"), t.gross.ToString("0.00", Inv), "", "", "" });
                rows.Add(new[] { "", "", "", "", "", "", "", L("الخصم", "Discount"), t.discount.ToString("0.00", Inv), "", "", "" });
                rows.Add(new[] { "", "", "", "", "", "", "", L("الصافي", "Net"), t.net.ToString("0.00", Inv), "", "", "" });
                // WriteTemplate receives one sheet as a tuple of sheet name, headers and rows.
                Work_Hub.Helpers.ExcelImportHelper.WriteTemplate(dlg.FileName, new[] { (L("تحليل السعر", "Price Analysis"), headers, rows) });
                UpdateStatus(L("✅ تم التصدير: ", "✅ Exported: ") + dlg.FileName, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Display order shared by export, save, award and print: section number first, then sort
        /// order.
        /// </summary>
        private IEnumerable<TenderRow> Ordered() =>
            _rows.OrderBy(r => r.SectionNo).ThenBy(r => r.SortOrder);

        #endregion

        #region عروض العمل

        private void BtnNewQuote_Click(object s, RoutedEventArgs e)
        {
            if (_dirty && !msk_ask.Show(L("توجد تعديلات غير محفوظة — تجاهلها؟", "Discard unsaved changes?"))) return;
            NewQuote();
            UpdateStatus(L("عرض جديد — استورد شيت المناقصة أو أضف الأبواب والبنود", "New quote — import the tender sheet or add sections and items"), true);
            txtQuoteName.Focus();
        }

        /// <summary>
        /// Saves with reload, so the picker and the rows are refreshed from the database
        /// afterwards.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e) => Save(true);

        /// <summary>يحفظ الهيدر والبنود — reload=false عند الخروج.</summary>
        private bool Save(bool reload)
        {
            // A blank _quoteCode means insert: a new quote needs add permission and passes
            // FeatureGate, an existing one needs edit permission only.
            bool isNew = _quoteCode.Length == 0;
            if (isNew ? !PermissionGate.CanAddScreen("projects", FEATURE) : !PermissionGate.CanEditScreen("projects", FEATURE))
            {
                msgs.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return false;
            }
            if (isNew && !FeatureGate.CanPerformAction(FEATURE, _language, out string gateMsg))
            {
                msgs.Show(gateMsg); return false;
            }
            // Awarded quotes are refused here as well, for callers other than the Save button such
            // as award.
            if (_contractCode.Length > 0)
            {
                msgs.Show(L("🔒 العرض تمت ترسيته — التعديل بأمر تغيير على العقد", "🔒 The quote is awarded — use a variation order"));
                return false;
            }
            string name = (txtQuoteName.Text ?? "").Trim();
            if (name.Length == 0) { msgs.Show(L("يرجى إدخال اسم العرض", "Enter the quote name")); txtQuoteName.Focus(); return false; }
            // Each non-empty quantity, rate or estimate must evaluate through
            // TenderFormula.TryEval, as a number like 12.5 or a formula like =5.6*650; the first
            // row that fails is named and nothing is written.
            TenderRow bad = _rows.FirstOrDefault(r =>
                (r.QtyText.Length > 0 && TenderFormula.TryEval(r.QtyText) == null) ||
                (r.RateText.Length > 0 && TenderFormula.TryEval(r.RateText) == null) ||
                (r.EstText.Length > 0 && TenderFormula.TryEval(r.EstText) == null));
            if (bad != null)
            {
                msgs.Show(L($"قيمة غير صحيحة في البند «{bad.Desc}» — الكمية والسعر رقم أو معادلة مثل ‎=5.6*650",
                    $"Invalid value in \"{bad.Desc}\" — quantity/rate must be a number or a formula like =5.6*650"));
                return false;
            }
            try
            {
                // ننهي أي تحرير جاري في الشبكة قبل ما نأخذ القيم
                try { dgItems.CommitEdit(DataGridEditingUnit.Cell, true); } catch { }
                ContractSchema.EnsureLocal();
                var t = Totals();
                string projCode = cmbProject.SelectedValue?.ToString() ?? "";
                string status = cmbStatus.SelectedValue?.ToString() ?? "Draft";
                string discType = (cmbDiscType.SelectedValue?.ToString() == "pct") ? "pct" : "amount";
                decimal dv = ContractSchema.Num(txtDiscValue.Text);
                decimal profit = t.net - t.est;
                // Margin is profit as a fraction of net, stored to 4 places: profit 1500 on net
                // 9500 stores 0.1579; with no estimates or a zero net it is 0.
                decimal margin = t.net != 0 && t.hasEst ? profit / t.net : 0;

                // The header stores the summed estimate as direct_cost and total_cost, net as
                // bid_price, and zeros in the indirect, admin, risk and per-sqm fields; hdrSet
                // serves updates, while the insert below writes the same values.
                string date = ContractSchema.DateSql(dpDate.SelectedDate);
                // تكلفة مباشرة يدوياً = مجموع التكلفة التقديرية
                string hdrSet = $@"project_code={(projCode.Length > 0 ? "N'" + Esc(projCode) + "'" : "NULL")}, quote_name=N'{Esc(name)}', client_name=N'{Esc(txtClient.Text.Trim())}', quote_date={date},
                    tender_no=N'{Esc(txtTenderNo.Text.Trim())}', pricing_mode=N'direct', is_manual_cost=1, quote_status=N'{Esc(status)}',
                    discount_type=N'{discType}', discount_value={Dec(dv)}, discount_amount={Dec(t.discount)}, gross_price={Dec(t.gross)}, net_price={Dec(t.net)},
                    direct_cost={Dec(t.hasEst ? t.est : 0)}, indirect_cost=0, admin_pct=0, risk_pct=0, profit_pct=0, admin_cost=0, risk_cost=0,
                    total_cost={Dec(t.hasEst ? t.est : 0)}, bid_price={Dec(t.net)}, expected_profit={Dec(t.hasEst ? profit : 0)}, profit_margin={Dec(Math.Round(margin, 4))},
                    cost_per_sqm=0, price_per_sqm=0";

                if (isNew)
                {
                    // GenerateSequentialCode gets the PRC- prefix, width 4 and an INSERT that uses
                    // @code for the key, and its return value becomes the quote code. Only this
                    // insert writes revision_no and parent_quote_code, so both are fixed when a
                    // quote or revision is first saved.
                    _quoteCode = DatabaseHelper.GenerateSequentialCode("pricing_header", "code", "PRC-", 4, $@"INSERT INTO pricing_header
                        (code, project_code, quote_name, client_name, quote_date, tender_no, pricing_mode, is_manual_cost, quote_status,
                         discount_type, discount_value, discount_amount, gross_price, net_price, direct_cost, indirect_cost, admin_pct, risk_pct, profit_pct,
                         admin_cost, risk_cost, total_cost, bid_price, expected_profit, profit_margin, cost_per_sqm, price_per_sqm, area_sqm, duration_months,
                         revision_no, parent_quote_code, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {(projCode.Length > 0 ? "N'" + Esc(projCode) + "'" : "NULL")}, N'{Esc(name)}', N'{Esc(txtClient.Text.Trim())}', {date}, N'{Esc(txtTenderNo.Text.Trim())}', N'direct', 1, N'{Esc(status)}',
                         N'{discType}', {Dec(dv)}, {Dec(t.discount)}, {Dec(t.gross)}, {Dec(t.net)}, {Dec(t.hasEst ? t.est : 0)}, 0, 0, 0, 0,
                         0, 0, {Dec(t.hasEst ? t.est : 0)}, {Dec(t.net)}, {Dec(t.hasEst ? profit : 0)}, {Dec(Math.Round(margin, 4))}, 0, 0, 0, 0,
                         {_revision}, {(_parentCode.Length > 0 ? "N'" + Esc(_parentCode) + "'" : "NULL")}, N'', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Esc(Environment.MachineName)}')");
                }
                else
                {
                    // An existing header is updated by its code and stamped with the modifying
                    // user.
                    DatabaseHelper.ExecuteNonQuery($"UPDATE pricing_header SET {hdrSet}, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code = N'{Esc(_quoteCode)}'");
                }
                // The header is pushed to sync before the item batch runs.
                ContractSchema.Push(_syncService, "pricing_header", _quoteCode, isNew);

                // البنود: ترقيم متسلسل يحفظ الترتيب المعروض
                var ordered = Ordered().ToList();
                // bseq starts at the highest existing BOQ- number and rises once per new row, so
                // item codes are assigned here before any SQL runs.
                int pos = 0, bseq = ContractSchema.MaxNo("pricing_boq", "BOQ-", null);
                // All item statements go into one batch; with XACT_ABORT ON, an error in any
                // statement rolls back the whole transaction.
                var sql = new StringBuilder("SET XACT_ABORT ON; BEGIN TRAN;\n");
                var push = new List<(string code, bool isNew)>();
                foreach (var row in ordered)
                {
                    pos++;
                    // A row is written when edited, when its position changed, or when it was
                    // never saved. Deleting the second of five rows moves rows 3–5 to positions
                    // 2–4, so those three get updates even if untouched.
                    bool changed = row.Dirty || row.SortOrder != pos || row.Code.Length == 0;
                    // Sort order is renumbered to the display position, which closes the gaps left
                    // by deletes and imports.
                    row.SortOrder = pos;
                    if (!changed) continue;
                    decimal qty = row.Qty, rate = row.Rate, total = row.Total, est = row.HasEst ? row.Est : 0;
                    // The description falls back to the drawing reference and then to "Item", and
                    // is cut to 500 characters to match its column limit.
                    string desc = Cut(row.Desc.Trim().Length > 0 ? row.Desc.Trim() : (row.Drawing.Length > 0 ? row.Drawing : L("بند", "Item")), 500);
                    string formula = Cut(row.FormulaText, 200);
                    // Rows with a positive total are marked Priced, the rest Pending.
                    string status2 = total > 0 ? "Priced" : "Pending";
                    // wbs is section then position, e.g. "2.7"; direct_cost and subcontract_cost
                    // both hold quantity × estimated rate rounded to 2 places, e.g. 12.5 × 40 =
                    // 500.00, and the estimate is also stored as subcontract_rate.
                    string set = $@"quote_code=N'{Esc(_quoteCode)}', section_no={row.SectionNo}, section_name=N'{Esc(Cut(row.Section, 200))}', sort_order={pos},
                        line_ref=N'{Esc(Cut(row.LineRef, 30))}', drawing_ref=N'{Esc(Cut(row.Drawing, 60))}', item_desc=N'{Esc(desc)}', spec_text=N'{Esc(Cut(row.Spec, 2000))}',
                        unit_text=N'{Esc(Cut(row.Unit, 30))}', quantity={Dec(qty)}, sell_rate={Dec(rate)}, sell_formula=N'{Esc(formula)}', est_cost_rate={Dec(est)},
                        is_lump_sum={(row.LumpSum ? 1 : 0)}, unit_price={Dec(rate)}, total_price={Dec(total)}, direct_cost={Dec(Math.Round(qty * est, 2))},
                        material_rate=0, labor_rate=0, equipment_rate=0, subcontract_rate={Dec(est)}, waste_pct=0,
                        material_cost=0, labor_cost=0, equipment_cost=0, subcontract_cost={Dec(Math.Round(qty * est, 2))}, item_status=N'{status2}', wbs=N'{Esc(Cut($"{row.SectionNo}.{pos}", 30))}'";
                    if (row.Code.Length == 0)
                    {
                        row.Code = ContractSchema.Code("BOQ-", ++bseq, 4);
                        sql.AppendLine($@"INSERT INTO pricing_boq (code, quote_code, section_no, section_name, sort_order, line_ref, drawing_ref, item_desc, spec_text, unit_text,
                            quantity, sell_rate, sell_formula, est_cost_rate, is_lump_sum, unit_price, total_price, direct_cost, material_rate, labor_rate, equipment_rate,
                            subcontract_rate, waste_pct, material_cost, labor_cost, equipment_cost, subcontract_cost, item_status, wbs, item_code, category_code, unit_code, notes,
                            is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                            VALUES (N'{row.Code}', N'{Esc(_quoteCode)}', {row.SectionNo}, N'{Esc(Cut(row.Section, 200))}', {pos}, N'{Esc(Cut(row.LineRef, 30))}', N'{Esc(Cut(row.Drawing, 60))}', N'{Esc(desc)}',
                            N'{Esc(Cut(row.Spec, 2000))}', N'{Esc(Cut(row.Unit, 30))}', {Dec(qty)}, {Dec(rate)}, N'{Esc(formula)}', {Dec(est)}, {(row.LumpSum ? 1 : 0)}, {Dec(rate)}, {Dec(total)},
                            {Dec(Math.Round(qty * est, 2))}, 0, 0, 0, {Dec(est)}, 0, 0, 0, 0, {Dec(Math.Round(qty * est, 2))}, N'{status2}', N'{Esc(Cut($"{row.SectionNo}.{pos}", 30))}', N'', N'', N'', N'',
                            0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Esc(Environment.MachineName)}');");
                        push.Add((row.Code, true));
                    }
                    else
                    {
                        sql.AppendLine($"UPDATE pricing_boq SET {set}, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code = N'{Esc(row.Code)}';");
                        push.Add((row.Code, false));
                    }
                }
                // Distinct keeps a code queued twice from being updated twice; soft-deleted codes
                // are pushed as updates, not inserts.
                foreach (string c in _deleted.Distinct())
                {
                    sql.AppendLine($"UPDATE pricing_boq SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code = N'{Esc(c)}';");
                    push.Add((c, false));
                }
                sql.AppendLine("COMMIT;");
                // When nothing changed and nothing was deleted, the batch is not run at all.
                if (push.Count > 0)
                {
                    // If the batch fails, rows that got a new code in this pass have it cleared,
                    // so the next Save inserts them again instead of updating rows that were
                    // rolled back; the exception then reaches the outer catch.
                    try { DatabaseHelper.ExecuteNonQuery(sql.ToString()); }
                    catch { foreach (var r in _rows) if (push.Contains((r.Code, true))) r.Code = ""; throw; }
                }
                // Sync pushes for items happen only after the batch committed.
                foreach (var x in push) ContractSchema.Push(_syncService, "pricing_boq", x.code, x.isNew);
                _deleted.Clear();
                // Row and page dirty flags are cleared only after the write succeeded.
                foreach (var r in _rows) r.Dirty = false;
                _dirty = false;
                UpdateStatus(L("✅ تم حفظ العرض " + _quoteCode + " — الصافي " + t.net.ToString("N2", Inv),
                    "✅ Quote " + _quoteCode + " saved — net " + t.net.ToString("N2", Inv)), true);
                // LoadQuotes reselects the quote under _loading, so LoadQuote is called explicitly
                // to reload the rows with their stored values and codes.
                if (reload) { string keep = _quoteCode; LoadQuotes(keep); LoadQuote(keep); }
                return true;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); msgs.Show("❌ " + ex.Message); return false; }
        }

        /// <summary>
        /// Cuts to max characters and turns null into an empty string; it is applied before Esc, so
        /// the limits count the raw text.
        /// </summary>
        private static string Cut(string v, int max) => v == null ? "" : (v.Length > max ? v[..max] : v);

        private static string Esc(string v) => ContractSchema.S(v);

        private static string Dec(decimal v) => ContractSchema.Dec(v);

        private void BtnDeleteQuote_Click(object s, RoutedEventArgs e)
        {
            if (_quoteCode.Length == 0) return;
            // Deleting needs delete permission, and an awarded quote can't be deleted.
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            if (_contractCode.Length > 0) { msgs.Show(L("لا يمكن حذف عرض تمت ترسيته", "An awarded quote cannot be deleted")); return; }
            if (!msk_ask.Show(L("حذف العرض " + _quoteCode + " وكل بنوده؟", "Delete quote " + _quoteCode + " and all its items?"))) return;
            try
            {
                // Sync المحذوفات: نقرأ أكواد البنود قبل الـsoft-delete (وإلا الدفع يقرأ
                // rows is_deleted=1 ويطلع كود فاضي → لا يتم الترحيل)
                var delBoq = DatabaseHelper.ExecuteQuery($"SELECT code FROM pricing_boq WHERE ISNULL(is_deleted,0)=0 AND quote_code = N'{ContractSchema.S(_quoteCode)}'")
                    .Rows.Cast<DataRow>().Select(r => ContractSchema.T(r["code"])).ToList();
                // Items and header are soft-deleted in one call; the item codes read above are
                // then pushed one by one, and the header last.
                DatabaseHelper.ExecuteNonQuery($@"UPDATE pricing_boq SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE quote_code = N'{ContractSchema.S(_quoteCode)}';
                    UPDATE pricing_header SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code = N'{ContractSchema.S(_quoteCode)}';");
                foreach (string c in delBoq) ContractSchema.Push(_syncService, "pricing_boq", c, false);
                ContractSchema.Push(_syncService, "pricing_header", _quoteCode, false);
                // The page resets to a blank quote and the picker reloads without the deleted one.
                NewQuote();
                LoadQuotes("");
                UpdateStatus(L("✅ تم حذف العرض", "✅ Quote deleted"), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>مراجعة جديدة من العرض الحالي (نسخة) — المراجعات تُؤرشف ولا تُحذف.</summary>
        private void BtnRevision_Click(object s, RoutedEventArgs e)
        {
            // Only a saved quote can be revised.
            if (_quoteCode.Length == 0) return;
            // Unsaved edits are saved first unless the quote is awarded, where Save would refuse;
            // an awarded quote is copied as it stands.
            if (_dirty && _contractCode.Length == 0 && !Save(false)) return;
            if (!msk_ask.Show(L($"إنشاء مراجعة جديدة R{_revision + 1} من العرض {_quoteCode}؟",
                $"Create revision R{_revision + 1} of quote {_quoteCode}?"))) return;
            // A trailing revision suffix is stripped before the new one is added: "Tower Works R2"
            // at revision 2 becomes "Tower Works R3".
            string baseName = Regex.Replace(txtQuoteName.Text.Trim(), @"\s+R\d+$", "");
            string parent = _quoteCode;
            _parentCode = parent;
            _revision++;
            // Clearing both codes makes Save insert an unlocked new header that records the old
            // code as its parent and the raised revision number.
            _quoteCode = ""; _contractCode = "";
            txtQuoteName.Text = baseName + " R" + _revision;
            cmbStatus.SelectedValue = "Draft";
            foreach (var r in _rows) { r.Code = ""; r.Dirty = true; }   // كل البنود تُنشأ جديدة
            // Clearing _deleted keeps this save from soft-deleting any of the parent's items.
            _deleted.Clear();
            if (Save(true))
                UpdateStatus(L($"✅ تم إنشاء المراجعة R{_revision}: {_quoteCode} (الأصل {parent} محفوظ)",
                    $"✅ Revision R{_revision} created: {_quoteCode} (original {parent} kept)"), true);
        }

        #endregion

        #region الترسية

        private void BtnAward_Click(object s, RoutedEventArgs e)
        {
            // Awarding needs add permission and at least one row.
            if (!PermissionGate.CanAddScreen("projects", FEATURE)) { msgs.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            if (_rows.Count == 0) { msgs.Show(L("لا توجد بنود للترسية", "No items to award")); return; }
            // The quote is saved first when dirty or new, so the contract links to a stored code
            // holding current values; a failed save stops the award.
            if (_dirty || _quoteCode.Length == 0) { if (!Save(false)) return; }
            // This check runs after the save, so it also catches a quote that was already awarded
            // when loaded.
            if (_contractCode.Length > 0) { msgs.Show(L("العرض مرسّى بالفعل على العقد " + _contractCode, "Already awarded as " + _contractCode)); return; }

            var t = Totals();
            // The dialog starts from the current project, tender number and net value, and returns
            // contract number, project, dates, advance and retention.
            var dlg = new AwardDialog(_language, _isDarkMode, cmbProject.ItemsSource as IEnumerable<LookupOption>,
                cmbProject.SelectedValue?.ToString() ?? "", txtTenderNo.Text.Trim(), t.net)
            { Owner = Window.GetWindow(this) };
            if (dlg.ShowDialog() != true) return;

            try
            {
                string discMode = ContractSchema.DiscountMode();
                string client = txtClient.Text.Trim();
                // The contract gets a CTR- code of width 4 from the same generator; gross and net
                // fill both the original and the revised values, and retention is stored as a
                // fraction, so 10 entered becomes 0.10.
                string contractCode = DatabaseHelper.GenerateSequentialCode("project_contracts", "code", "CTR-", 4, $@"INSERT INTO project_contracts
                    (code, contract_no, project_code, quote_code, client_name, contract_date, start_date, end_date, gross_value, discount_amount, contract_value,
                     revised_gross, revised_value, advance_amount, retention_pct, discount_mode, contract_status, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (@code, N'{Esc(dlg.ContractNo)}', N'{Esc(dlg.Project)}', N'{Esc(_quoteCode)}', N'{Esc(client)}', {ContractSchema.DateSql(dlg.ContractDate)},
                     {ContractSchema.DateSql(dlg.StartDate)}, {ContractSchema.DateSql(dlg.EndDate)}, {Dec(t.gross)}, {Dec(t.discount)}, {Dec(t.net)}, {Dec(t.gross)}, {Dec(t.net)},
                     {Dec(dlg.Advance)}, {Dec(dlg.RetentionPct / 100m)}, N'{discMode}', N'Active', N'{Esc(txtQuoteName.Text.Trim())}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Esc(Environment.MachineName)}')");
                // An empty code from the generator stops the award before any items are written.
                if (string.IsNullOrEmpty(contractCode)) throw new Exception(L("تعذّر إنشاء العقد", "Could not create the contract"));
                ContractSchema.Push(_syncService, "project_contracts", contractCode, true);

                // بنود العقد: نسخة بالكميات الأصلية (التغييرات لاحقاً عبر أوامر التغيير)
                int seq = ContractSchema.MaxNo("contract_boq_items", "CBI-", null);
                // Item inserts and the quote's award update run in one transaction, so the quote
                // becomes Won only if every contract item was written.
                var sql = new StringBuilder("SET XACT_ABORT ON; BEGIN TRAN;\n");
                var push = new List<string>();
                int pos = 0;
                foreach (var row in Ordered())
                {
                    pos++;
                    // Contract item codes use the CBI- prefix with width 5, counting on from the
                    // highest existing number.
                    string code = ContractSchema.Code("CBI-", ++seq, 5);
                    push.Add(code);
                    // Each item copies quantity and total into both the original and the revised
                    // fields, with source award and no variation order; here the description falls
                    // back only to the drawing reference.
                    sql.AppendLine($@"INSERT INTO contract_boq_items (code, contract_code, section_no, section_name, sort_order, line_ref, drawing_ref, item_desc, spec_text, unit_text,
                        is_lump_sum, orig_qty, revised_qty, unit_rate, orig_amount, revised_amount, est_cost_rate, source, vo_code, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (N'{code}', N'{Esc(contractCode)}', {row.SectionNo}, N'{Esc(Cut(row.Section, 200))}', {pos}, N'{Esc(Cut(row.LineRef, 30))}', N'{Esc(Cut(row.Drawing, 60))}',
                        N'{Esc(Cut(row.Desc.Trim().Length > 0 ? row.Desc.Trim() : row.Drawing, 500))}', N'{Esc(Cut(row.Spec, 2000))}', N'{Esc(Cut(row.Unit, 30))}', {(row.LumpSum ? 1 : 0)},
                        {Dec(row.Qty)}, {Dec(row.Qty)}, {Dec(row.Rate)}, {Dec(row.Total)}, {Dec(row.Total)}, {Dec(row.HasEst ? row.Est : 0)}, N'award', NULL, N'',
                        0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Esc(Environment.MachineName)}');");
                }
                // Marks the quote Won, stores the contract code that locks it from now on, and
                // moves it to the project chosen in the dialog.
                sql.AppendLine($@"UPDATE pricing_header SET contract_code=N'{Esc(contractCode)}', quote_status=N'Won', project_code=N'{Esc(dlg.Project)}', modified_by={App.UserCode}, modified_date=GETDATE()
                    WHERE code = N'{Esc(_quoteCode)}';");
                sql.AppendLine("COMMIT;");
                // The contract header was committed on its own before this batch, so if the batch
                // fails it is soft-deleted and pushed again before the exception is rethrown.
                try { DatabaseHelper.ExecuteNonQuery(sql.ToString()); }
                catch
                {
                    DatabaseHelper.ExecuteNonQuery($"UPDATE project_contracts SET is_deleted=1 WHERE code=N'{Esc(contractCode)}'");
                    ContractSchema.Push(_syncService, "project_contracts", contractCode, false);
                    throw;
                }
                foreach (string c in push) ContractSchema.Push(_syncService, "contract_boq_items", c, true);
                ContractSchema.Push(_syncService, "pricing_header", _quoteCode, false);

                // مستحق الدفعة المقدمة
                string advNote = "";
                // A positive advance creates a receivable dated on the contract date, or today
                // when none was given, and its code is written back to the contract and pushed.
                if (dlg.Advance > 0)
                {
                    string rcv = ContractSchema.CreateReceivable(_syncService, dlg.Project, client, dlg.ContractDate ?? DateTime.Today, dlg.Advance, 0, 0, dlg.Advance,
                        L("دفعة مقدمة - " + contractCode, "Advance payment - " + contractCode),
                        L("الدفعة المقدمة للعقد " + contractCode, "Advance payment for contract " + contractCode));
                    DatabaseHelper.ExecuteNonQuery($"UPDATE project_contracts SET advance_rcv_code=N'{Esc(rcv)}' WHERE code=N'{Esc(contractCode)}'");
                    ContractSchema.Push(_syncService, "project_contracts", contractCode, false);
                    advNote = L("\n💵 مستحق الدفعة المقدمة: " + rcv, "\n💵 Advance payment receivable: " + rcv);
                }

                msgs.Show(L($"🏆 تمت الترسية — العقد {contractCode}\nقيمة العقد: {t.net.ToString("N2", Inv)} — {push.Count} بند{advNote}\n\nتابع العقد والمستخلصات من «العقود والمستخلصات».",
                    $"🏆 Awarded — contract {contractCode}\nContract value: {t.net.ToString("N2", Inv)} — {push.Count} items{advNote}\n\nFollow up from \"Contracts & Claims\"."));
                // Reloading brings back the contract code, so ApplyLock locks the grid and the
                // editing buttons.
                string keep = _quoteCode;
                LoadQuotes(keep);
                LoadQuote(keep);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); msgs.Show("❌ " + ex.Message); }
        }

        #endregion

        #region طباعة / أزرار إطار الشاشة

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_rows.Count == 0) { UpdateStatus(L("لا توجد بيانات", "No data"), false); return; }
                var t = Totals();
                var data = new List<(string[] c, System.Drawing.Color bg)>();
                System.Drawing.Color white = System.Drawing.Color.White;
                // Print rows come in display order grouped by SectionKey, each group opened by a
                // header row that carries the section's total.
                foreach (var g in Ordered().GroupBy(r => r.SectionKey))
                {
                    decimal sum = g.Sum(r => r.Total);
                    data.Add((new[] { "", "", "", "📂 " + g.Key, "", "", "", sum.ToString("N2", Inv), "" }, System.Drawing.Color.FromArgb(224, 242, 254)));
                    foreach (var r in g)
                        data.Add((new[] { r.SectionNo.ToString(Inv), r.LineRef, r.Drawing, r.Desc, r.Unit, r.Qty.ToString("N2", Inv),
                            r.Rate.ToString("N2", Inv), r.TotalDisplay, Cut(r.Spec, 120) }, white));
                }
                System.Drawing.Color foot = System.Drawing.Color.FromArgb(220, 252, 231);
                data.Add((new[] { "", "", "", L("الإجمالي", "Total"), "", "", "", t.gross.ToString("N2", Inv), "" }, foot));
                data.Add((new[] { "", "", "", L("الخصم", "Discount"), "", "", "", t.discount.ToString("N2", Inv), "" }, foot));
                data.Add((new[] { "", "", "", L("الصافي", "Net"), "", "", "", t.net.ToString("N2", Inv), "" }, foot));

                App.rep_hed1 = L("تحليل سعر مناقصة", "Tender Price Analysis") + (txtTenderNo.Text.Trim().Length > 0 ? " (" + txtTenderNo.Text.Trim() + ")" : "");
                App.rep_sub_hed1 = txtQuoteName.Text.Trim() + (txtClient.Text.Trim().Length > 0 ? " | " + L("العميل: ", "Client: ") + txtClient.Text.Trim() : "") + " | " + (dpDate.SelectedDate?.ToString("yyyy-MM-dd") ?? "") + (_revision > 0 ? " | R" + _revision : "");
                App.rep_sub_hed2 = $"{L("الإجمالي", "Total")}: {t.gross.ToString("N2", Inv)} | {L("الخصم", "Discount")}: {t.discount.ToString("N2", Inv)} | {L("الصافي", "Net")}: {t.net.ToString("N2", Inv)}";
                App.rep_sub_hed3 = t.net != 0 ? Words(t.net) : "";
                App.rep_sub_hed4 = "";
                // The shared App report settings are reset before filling; only columns 1–9 get
                // widths and titles, while the data arrays up to data26 are still sized.
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "1";
                // Index 0 of widths and titles is skipped; the loop below starts at 1.
                double[] widths = { 0, 0.8, 1.0, 1.2, 8, 1.2, 1.5, 1.8, 2.3, 3 };
                string[] titles = { "", L("م", "No"), L("البند", "Item"), L("الرسم", "Dwg"), L("الوصف", "Description"), L("الوحدة", "Unit"), L("الكمية", "Qty"), L("سعر الوحدة", "Rate"), L("الإجمالي", "Total"), L("ملاحظات", "Notes") };
                for (int i = 1; i <= 9; i++) { App.rep_cols_w[i] = widths[i]; App.rep_cols[i] = titles[i]; }
                // The arrays are one longer than the data list; data row i goes to index i of
                // data1..data9 along with its background color and black text.
                int maxSubRows = data.Count + 1;
                App.data1 = new string[maxSubRows]; App.data2 = new string[maxSubRows]; App.data3 = new string[maxSubRows]; App.data4 = new string[maxSubRows];
                App.data5 = new string[maxSubRows]; App.data6 = new string[maxSubRows]; App.data7 = new string[maxSubRows]; App.data8 = new string[maxSubRows];
                App.data9 = new string[maxSubRows]; App.data10 = new string[maxSubRows]; App.data11 = new string[maxSubRows]; App.data12 = new string[maxSubRows];
                App.data13 = new string[maxSubRows]; App.data14 = new string[maxSubRows]; App.data15 = new string[maxSubRows]; App.data16 = new string[maxSubRows];
                App.data17 = new string[maxSubRows]; App.data18 = new string[maxSubRows]; App.data19 = new string[maxSubRows]; App.data20 = new string[maxSubRows];
                App.data21 = new string[maxSubRows]; App.data22 = new string[maxSubRows]; App.data23 = new string[maxSubRows]; App.data24 = new string[maxSubRows];
                App.data25 = new string[maxSubRows]; App.data26 = new string[maxSubRows];
                App.datasignature1 = new string[maxSubRows]; App.datasignature2 = new string[maxSubRows]; App.datasignature3 = new string[maxSubRows];
                App.datasignature4 = new string[maxSubRows]; App.datasignature5 = new string[maxSubRows]; App.datasignature6 = new string[maxSubRows];
                App.datasignature7 = new string[maxSubRows]; App.datasignature8 = new string[maxSubRows]; App.datasignature9 = new string[maxSubRows];
                App.datasignature10 = new string[maxSubRows]; App.datasignature11 = new string[maxSubRows]; App.datasignature12 = new string[maxSubRows];
                App.datasignature13 = new string[maxSubRows]; App.datasignature14 = new string[maxSubRows];
                App.datalast1 = new string[maxSubRows]; App.datalast2 = new string[maxSubRows]; App.datalast3 = new string[maxSubRows]; App.datalast4 = new string[maxSubRows];
                App.datalast5 = new string[maxSubRows]; App.datalast6 = new string[maxSubRows]; App.datalast7 = new string[maxSubRows]; App.datalast8 = new string[maxSubRows];
                App.datalast9 = new string[maxSubRows]; App.datalast10 = new string[maxSubRows]; App.datalast11 = new string[maxSubRows]; App.datalast12 = new string[maxSubRows];
                App.datalast13 = new string[maxSubRows]; App.datalast14 = new string[maxSubRows];
                App.data_back_color = new System.Drawing.Color[maxSubRows]; App.data_Fore_color = new System.Drawing.Color[maxSubRows];
                for (int di = 0; di < data.Count; di++)
                {
                    string[] c = data[di].c;
                    App.data1[di] = c[0]; App.data2[di] = c[1]; App.data3[di] = c[2]; App.data4[di] = c[3]; App.data5[di] = c[4];
                    App.data6[di] = c[5]; App.data7[di] = c[6]; App.data8[di] = c[7]; App.data9[di] = c[8];
                    App.data_back_color[di] = data[di].bg; App.data_Fore_color[di] = System.Drawing.Color.Black;
                }
                App.ReportName = App.rep_hed1;
                var p = new Work_Hub.Tools.PrintPreviewWindow("Store_code", App.rep_hed1);
                p.ApplyTheme(_isDarkMode);
                // The preview opens as a modal dialog in the page's theme.
                p.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Minimizing only collapses the page, so rows and unsaved state are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnHelp_Click(object s, RoutedEventArgs e) =>
            Work_Hub.Windows.ProjectsHelp.Show(this, "TenderPricingPage", _language);

        /// <summary>إغلاق: غير محفوظ → تأكيد.</summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (_dirty && !msk_ask.Show(L("توجد تعديلات غير محفوظة — إغلاق الشاشة؟", "Unsaved changes — close anyway?"))) return;
            // Inside the desktop main window the page closes through CloseCurrentPage; elsewhere
            // it detaches itself from a ContentControl parent.
            if (Window.GetWindow(this) is desktop mainWin) { mainWin.CloseCurrentPage(); return; }
            if (Parent is ContentControl parent) parent.Content = null;
        }

        #endregion

        #region مساعدات العرض

        /// <summary>
        /// Toast failures are swallowed, so the inner status text and indicator are updated even
        /// when the toast can't show.
        /// </summary>
        private void UpdateStatus(string message, bool isSuccess)
        {
            // رسالة النظام (Toast) مع شريط الحالة الداخلي
            try { Work_Hub.Helpers.Toast.Status(this, message, isSuccess); } catch { }
            txtStatus.Text = message;
            // The indicator brush is chosen by isSuccess alone, whatever the message says.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            ContractUi.ApplyTheme(this, mainGrid, isDarkMode);
            // Replacing the GroupHeaderBrush resource and refreshing the grid's items re-renders
            // the section group headers in the theme's color.
            Resources["GroupHeaderBrush"] = ContractUi.TB(isDarkMode ? "#0C4A6E" : "#E0F2FE");
            dgItems.Items.Refresh();
        }

        private void ApplyLanguage()
        {
            // Arabic sets right-to-left and keeps the texts from the markup; any other language
            // switches to left-to-right and overwrites labels, column headers and hints with
            // English.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (_language == 0) return;
            txtPageTitle.Text = "Tender Price Analysis";
            txtPageSubtitle.Text = "Direct pricing by sections and items (qty × unit rate) with discount, net and award";
            lblQuote.Text = "📄 Quote:";
            txtNewQuoteBtn.Text = "➕ New";
            lblQuoteName.Text = "📝 Quote Name *:";
            lblTenderNo.Text = "🔖 Tender No:";
            lblClient.Text = "🏢 Client:";
            lblDate.Text = "📅 Date:";
            lblProject.Text = "📁 Project:";
            lblStatus.Text = "🚦 Status:";
            lblRev.Text = "🔁 Revision:";
            txtImportBtn.Text = "📥 Import Excel";
            txtExportBtn.Text = "📤 Export Excel";
            txtAddSectionBtn.Text = "📂 New Section";
            txtAddRowBtn.Text = "➕ Item";
            txtDeleteRowBtn.Text = "🗑️ Delete Item";
            txtRevisionBtn.Text = "📑 New Revision";
            txtAwardBtn.Text = "🏆 Award & Create Contract";
            txtDeleteQuoteBtn.Text = "🗑️ Delete Quote";
            txtSaveBtn.Text = "💾 Save";
            lblGridTitle.Text = "Tender Items";
            lblFormulaHint.Text = "   (quantity and rate accept a formula like =5.6*650)";
            colSecNo.Header = "No"; colSection.Header = "Section"; colLineRef.Header = "Item"; colDrawing.Header = "Drawing";
            colDesc.Header = "Description"; colUnit.Header = "Unit"; colQty.Header = "Qty"; colRate.Header = "Unit Rate";
            colLump.Header = "Lump Sum"; colTotal.Header = "Total"; colEst.Header = "Est. Cost/Unit";
            colMargin.Header = "Margin %"; colSpec.Header = "Specification / Notes";
            lblGross.Text = "Total"; lblDiscount.Text = "Discount:"; lblNet.Text = "Net"; lblEst.Text = "Estimated Cost"; lblProfit.Text = "Expected Profit"; lblItemsCount.Text = "Items / Sections";
            txtStatus.Text = "Ready"; txtHint.Text = "💡 After award the items are locked — changes go through a variation order in Contracts";
        }

        #endregion
    }
}
