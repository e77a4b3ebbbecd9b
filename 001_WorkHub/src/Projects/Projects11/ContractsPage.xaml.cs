/*
 * Lets the user view and edit one project contract at a time, chosen from a combo box or handed in
 * through the static PendingContract. The page shows the contract header, its bill of quantities
 * with executed and claimed quantities, its variation orders and a set of financial position
 * cards. The field _c holds the loaded contract and _vo holds the selected variation order. The
 * _loading flag stops the contract combo's selection handler from firing while the page
 * repopulates. Each write runs SQL through DatabaseHelper and then passes every changed row code
 * to ContractSchema.Push with the optional sync service. ShowContract is the common refresh: it
 * reloads items, variation orders and position cards after each contract-level change. A variation
 * order is saved first and can then be approved, which applies its lines to the contract items in
 * one transaction and recalculates the contract.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Services;
using Work_Hub.Tools;
using msk = Work_Hub.Tools.msgs;

namespace Work_Hub.Projects.Projects11
{
    /// <summary>
    /// صفحة العقود وأوامر التغيير: بيانات العقد، جدول كميات العقد مع المنفّذ والمستخلص، أوامر التغيير
    /// واعتمادها وتطبيقها على بنود العقد، والموقف المالي للعقد.
    /// </summary>
    public partial class ContractsPage : UserControl, Interfaces.IThemeable, IComponentConnector
    {
        /// <summary>
        /// Passed to the help window in BtnHelp_Click so it can find this page's help.
        /// </summary>
        public const string FORM = "ContractsPage";
        /// <summary>
        /// Every PermissionGate check on this page pairs this feature key with the "projects"
        /// module.
        /// </summary>
        private const string FEATURE = "pricing";

        /// <summary>
        /// Numbers written into text boxes and print rows use this culture, so the decimal
        /// separator is '.' whatever the user's regional settings are.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>كود عقد يُفتح مباشرة عند تحميل الصفحة.</summary>
        public static string PendingContract = "";

        /// <summary>
        /// A value of 0 selects the Arabic text in L and right-to-left layout in ApplyLanguage; any
        /// other value gives English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private SyncService? _syncService;
        /// <summary>
        /// Null means no contract is loaded, and most handlers return at once in that case.
        /// </summary>
        private ContractInfo? _c;
        /// <summary>
        /// Null means the editor holds a new, unsaved variation order: SaveVo then inserts instead
        /// of updating, and VoEditable treats it as editable.
        /// </summary>
        private VoRow? _vo;
        /// <summary>
        /// True while the contract list or the header fields are being filled.
        /// CmbContract_SelectionChanged checks it so that replacing the combo's ItemsSource does
        /// not start a contract load of its own.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Bound to the items grid, and also the lookup source VoLine_Changed uses to fill
        /// variation lines from an existing contract item.
        /// </summary>
        private readonly ObservableCollection<ContractItemRow> _items = new();
        private readonly ObservableCollection<VoRow> _vos = new();
        /// <summary>
        /// Lines of the variation order now in the editor; the CollectionChanged handler in the
        /// constructor subscribes each added line to VoLine_Changed.
        /// </summary>
        private readonly ObservableCollection<VoLineRow> _lines = new();
        /// <summary>
        /// Codes of saved lines the user removed from the grid. SaveVo soft-deletes them in its
        /// transaction, and the list is cleared every time the lines are reloaded, so removals are
        /// lost unless a save happens first.
        /// </summary>
        private readonly List<string> _deletedLines = new();

        public ContractsPage()
        {
            InitializeComponent();
            // When access is denied the constructor stops here, so no data is loaded and none of
            // the handlers below are wired to collections.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // Button permissions are applied on Loaded because the buttons only sit in the visual
            // tree once the page has loaded.
            Loaded += (_, _) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // Runs before any query below reads the contract tables.
            ContractSchema.EnsureLocal();
            // The sync service is created only when a connection string exists, and a failure to
            // create it is ignored. _syncService can therefore stay null, and every Push call
            // receives it as it is.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            dgItems.ItemsSource = _items;
            dgVo.ItemsSource = _vos;
            dgVoLines.ItemsSource = _lines;
            // Rows built in DgVo_SelectionChanged set their properties in the object initializer
            // before Add, so loading saved lines raises no change events and does not trigger the
            // auto-fill in VoLine_Changed.
            _lines.CollectionChanged += (_, e) =>
            {
                if (e.NewItems != null)
                    foreach (VoLineRow l in e.NewItems) l.PropertyChanged += VoLine_Changed;
            };

            // The Code values are what gets stored in contract_status, and SetVoButtons enables
            // variation editing only for "Active".
            cmbCStatus.ItemsSource = new List<LookupOption>
            {
                new() { Code = "Active", Name = L("ساري", "Active") },
                new() { Code = "Completed", Name = L("منتهي (ختامي)", "Completed") },
                new() { Code = "Closed", Name = L("مغلق", "Closed") },
                new() { Code = "Suspended", Name = L("موقوف", "Suspended") }
            };
            // BtnSaveContract_Click writes "proportional" only when that option is selected; every
            // other selection is saved as "final".
            cmbDiscMode.ItemsSource = new List<LookupOption>
            {
                new() { Code = "final", Name = L("مرة واحدة في الختامي", "Once, in the final claim") },
                new() { Code = "proportional", Name = L("نسبي مع كل مستخلص", "Proportional per claim") }
            };
            // These three codes drive VoLine_Changed, ValidateVo and the approval, which treat
            // "add" lines as new contract items and "qty" and "omit" lines as changes to an
            // existing item.
            colLType.ItemsSource = new List<LookupOption>
            {
                new() { Code = "qty", Name = L("تعديل كمية", "Change qty") },
                new() { Code = "add", Name = L("بند جديد", "New item") },
                new() { Code = "omit", Name = L("إلغاء بند", "Omit item") }
            };

            // Labels are switched before the theme is applied and the first contract is loaded, so
            // the position cards and status text are built in the chosen language.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadContracts(PendingContract);
            // PendingContract is cleared once used, so the next instance of this page does not
            // reopen the same contract.
            PendingContract = "";
        }

        string L(string ar, string en) => _language == 0 ? ar : en;

        /// <summary>
        /// Forwards to ContractSchema.S; used on every text value placed inside the N'...' literals
        /// of the SQL built on this page.
        /// </summary>
        internal static string Esc(string v) => ContractSchema.S(v);
        /// <summary>
        /// Forwards to ContractSchema.Dec to turn decimal amounts into SQL text.
        /// </summary>
        internal static string Nz(decimal v) => ContractSchema.Dec(v);

        #region تحميل العقود

        /// <summary>
        /// Refills the contract combo and selects the given code, or the first contract when no
        /// code is given. When the list is empty it clears the page and shows a hint. The selection
        /// is set after _loading goes back to false, so the change reaches
        /// CmbContract_SelectionChanged, and that handler loads the contract.
        /// </summary>
        void LoadContracts(string select)
        {
            _loading = true;
            var list = ContractData.Options(_language, false);
            cmbContract.ItemsSource = list;
            // Attached after ItemsSource is assigned so the search works on the new list.
            ComboSearch.Attach(cmbContract);
            _loading = false;
            if (!string.IsNullOrEmpty(select)) cmbContract.SelectedValue = select;
            else if (list.Count > 0) cmbContract.SelectedIndex = 0;
            else
            {
                // With no contracts, passing null disables the contract card and empties the grids
                // and cards.
                ShowContract(null);
                UpdateStatus(L("لا توجد عقود بعد — أنشئ العقد بالترسية من «تحليل سعر المناقصة»",
                    "No contracts yet — award a quote from \"Tender Price Analysis\""), true);
            }
        }

        private void CmbContract_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_loading) return;
            // When nothing is selected an empty code is passed, and ContractData.Load decides what
            // that returns.
            ShowContract(ContractData.Load(cmbContract.SelectedValue?.ToString() ?? ""));
        }

        private void BtnReload_Click(object s, RoutedEventArgs e)
        {
            // The current code is captured before LoadContracts replaces the combo's list.
            string select = _c?.Code ?? "";
            LoadContracts(select);
            // The contract is loaded again explicitly after the list is rebuilt, so its data is
            // re-read even when the combo's selection stays the same.
            if (select.Length > 0) ShowContract(ContractData.Load(select));
        }

        /// <summary>
        /// Sets _c and copies it into the header controls, using blanks and defaults when it is
        /// null. It then reloads the items grid, the variation orders and the position cards from
        /// the new _c. _loading is held true only while the controls are filled.
        /// </summary>
        void ShowContract(ContractInfo? c)
        {
            _c = c;
            _loading = true;
            cardContract.IsEnabled = c != null;
            txtContractNo.Text = c?.ContractNo ?? "";
            txtClient.Text = c?.Client ?? "";
            txtProject.Text = c == null ? "" : ProjectName(c.Project);
            dpCDate.SelectedDate = c?.ContractDate;
            dpStart.SelectedDate = c?.Start;
            dpEnd.SelectedDate = c?.End;
            // The advance is shown with up to two decimals and no grouping, so 1500.5 shows as
            // "1500.5" and 2000 as "2000".
            txtAdvance.Text = (c?.Advance ?? 0).ToString("0.##", Inv);
            // Retention is stored as a fraction and shown as a percentage: a stored 0.05 shows as
            // "5". BtnSaveContract_Click divides by 100 again before saving.
            txtRetention.Text = ((c?.RetentionPct ?? 0) * 100).ToString("0.##", Inv);
            cmbDiscMode.SelectedValue = c?.DiscountMode ?? "final";
            cmbCStatus.SelectedValue = c?.Status ?? "Active";
            // Shows four values from the loaded contract: original gross, discount, net value and
            // revised value after variations. Print copies this same text into the report
            // subtitle.
            txtValues.Text = c == null ? "" : L(
                $"الأصلية: {c.Gross:N2} | الخصم: {c.Discount:N2} | صافي العقد: {c.Value:N2} | المعدّلة: {c.RevisedValue:N2}",
                $"Original: {c.Gross:N2} | Discount: {c.Discount:N2} | Net: {c.Value:N2} | Revised: {c.RevisedValue:N2}");
            _loading = false;
            // Items load before the variation orders because LoadItems also refreshes the item
            // lookup used by the variation line grid.
            LoadItems();
            LoadVos("");
            BuildPosition();
        }

        /// <summary>
        /// Builds "code - project name" in the current language, using the English name when the
        /// localized one is NULL. An empty code gives "", and any query error gives the bare code.
        /// </summary>
        string ProjectName(string code)
        {
            if (code.Length == 0) return "";
            try
            {
                // Column name picked by language: aname for Arabic, ename for English.
                string an = L("aname", "ename");
                return code + " - " + DatabaseHelper.ExecuteScalar<string>(
                    $"SELECT TOP 1 ISNULL({an}, ename) FROM projects WHERE code = N'{ContractSchema.S(code)}'");
            }
            catch { return code; }
        }

        #endregion

        #region بنود العقد وتنفيذها

        /// <summary>
        /// Rebuilds the items grid from the contract's non-deleted BOQ rows, ordered by section,
        /// sort order and Id with NULL numbers as 0. Each row gets its executed quantity and its
        /// quantity on the last approved claim joined in by item code. Errors only show on the
        /// status bar and leave the grid as far as it was filled.
        /// </summary>
        void LoadItems()
        {
            _items.Clear();
            if (_c == null) return;
            try
            {
                // Executed holds executed quantities keyed by item code, and LastApprovedLines
                // holds the last approved claim's lines keyed by item code, where qty is the
                // quantity claimed so far.
                var exec = ContractData.Executed(_c.Code, null);
                var last = ContractData.LastApprovedLines(_c.Code);
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT * FROM contract_boq_items WHERE contract_code = N'{ContractSchema.S(_c.Code)}' AND ISNULL(is_deleted,0)=0
                    ORDER BY ISNULL(section_no,0), ISNULL(sort_order,0), Id");
                foreach (DataRow r in dt.Rows)
                {
                    string code = ContractSchema.T(r["code"]);
                    string source = ContractSchema.T(r["source"]);
                    string vo = ContractSchema.T(r["vo_code"]);
                    // Items missing from either dictionary show 0 executed or 0 claimed.
                    _items.Add(new ContractItemRow
                    {
                        Code = code,
                        SectionNo = r["section_no"] == DBNull.Value ? 0 : Convert.ToInt32(r["section_no"]),
                        Section = ContractSchema.T(r["section_name"]),
                        Drawing = ContractSchema.T(r["drawing_ref"]),
                        Desc = ContractSchema.T(r["item_desc"]),
                        Unit = ContractSchema.T(r["unit_text"]),
                        LumpSum = ContractSchema.B(r["is_lump_sum"]),
                        OrigQty = ContractSchema.D(r["orig_qty"]),
                        RevQty = ContractSchema.D(r["revised_qty"]),
                        Rate = ContractSchema.D(r["unit_rate"]),
                        RevAmt = ContractSchema.D(r["revised_amount"]),
                        Exec = exec.TryGetValue(code, out var e) ? e : 0,
                        Claimed = last.TryGetValue(code, out var lc) ? lc.qty : 0,
                        Source = source,
                        VoCode = vo,
                        SourceD = source == "vo" ? L("أمر تغيير ", "VO ") + vo : vo.Length > 0 ? L("معدّل بـ ", "Changed by ") + vo : L("العقد", "Contract")
                    });
                }
                // The item picker in the variation line grid is rebuilt here, so it always offers
                // the items of the contract loaded now.
                colLItem.ItemsSource = _items.Select(i => new LookupOption { Code = i.Code, Name = i.Name }).ToList();
                UpdateStatus(L($"✅ {_items.Count} بند في العقد {_c.Code}",
                    $"✅ {_items.Count} items in contract {_c.Code}"), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Saves the contract header. When the advance changes, it also keeps the advance
        /// receivable in step: it creates one the first time an advance is entered, resizes it, or
        /// soft-deletes it when the advance becomes zero. It never touches a receivable that
        /// already has collections.
        /// </summary>
        private void BtnSaveContract_Click(object s, RoutedEventArgs e)
        {
            if (_c == null) return;
            if (!PermissionGate.CanEditScreen("projects", FEATURE)) { msk.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            // Both fields are parsed with ContractSchema.Num; retention is entered as a
            // percentage, 0 to 100.
            decimal adv = ContractSchema.Num(txtAdvance.Text);
            decimal retPct = ContractSchema.Num(txtRetention.Text);
            if (retPct < 0 || retPct > 100) { msk.Show(L("نسبة المحتجز بين 0 و100", "Retention must be 0–100")); return; }
            // The advance may exceed the revised value by at most 0.01. With a revised value of
            // 100000, an advance of 100000.005 passes and one of 100000.02 is refused.
            if (adv < 0 || adv > _c.RevisedValue + 0.01m) { msk.Show(L("الدفعة المقدمة يجب ألا تتجاوز قيمة العقد", "The advance cannot exceed the contract value")); return; }
            // Summary of the contract's approved claims; its Count shows whether any claim has
            // been approved yet.
            var ap = ContractData.Approved(_c.Code);
            string mode = (cmbDiscMode.SelectedValue?.ToString() == "proportional") ? "proportional" : "final";
            // Once a claim is approved, discount mode, retention and advance are frozen. Retention
            // is compared after rounding both sides to 4 decimals, so an entry of 5 gives 0.05 and
            // matches a stored 0.05.
            if (ap.Count > 0 && (mode != _c.DiscountMode || Math.Round(retPct / 100, 4) != Math.Round(_c.RetentionPct, 4) || adv != _c.Advance))
            { msk.Show(L("لا يمكن تغيير طريقة الخصم أو المحتجز أو الدفعة المقدمة بعد اعتماد مستخلص على العقد", "Discount mode, retention and advance cannot change after a claim has been approved")); return; }
            try
            {
                DatabaseHelper.ExecuteNonQuery(
                    $@"UPDATE project_contracts SET contract_no=N'{Esc(txtContractNo.Text.Trim())}', client_name=N'{Esc(txtClient.Text.Trim())}',
                    contract_date={ContractSchema.DateSql(dpCDate.SelectedDate)}, start_date={ContractSchema.DateSql(dpStart.SelectedDate)}, end_date={ContractSchema.DateSql(dpEnd.SelectedDate)},
                    advance_amount={ContractSchema.Dec(adv)}, retention_pct={ContractSchema.Dec(Math.Round(retPct / 100, 4))}, discount_mode=N'{mode}',
                    contract_status=N'{Esc(cmbCStatus.SelectedValue?.ToString() ?? "Active")}', modified_by={App.UserCode}, modified_date=GETDATE()
                    WHERE code = N'{Esc(_c.Code)}'");
                // The header row is pushed before any receivable work, so a later failure in this
                // method leaves the header already sent.
                ContractSchema.Push(_syncService, "project_contracts", _c.Code, false);
                string note = "";
                // The first time a positive advance is saved, a receivable for the full amount is
                // created. Its date is the contract date, or today when no date is set. The
                // receivable's code is then stored on the contract.
                if (adv > 0 && _c.AdvRcv.Length == 0)
                {
                    string adrcv = ContractSchema.CreateReceivable(_syncService, _c.Project, txtClient.Text.Trim(), dpCDate.SelectedDate ?? DateTime.Today, adv, 0, 0, adv,
                        L("دفعة مقدمة - " + _c.Code, "Advance payment - " + _c.Code),
                        L("الدفعة المقدمة للعقد " + _c.Code, "Advance payment for contract " + _c.Code));
                    DatabaseHelper.ExecuteNonQuery($"UPDATE project_contracts SET advance_rcv_code=N'{Esc(adrcv)}' WHERE code=N'{Esc(_c.Code)}'");
                    ContractSchema.Push(_syncService, "project_contracts", _c.Code, false);
                    note = L(" — مستحق الدفعة المقدمة " + adrcv, " — advance receivable " + adrcv);
                }
                else if (_c.AdvRcv.Length > 0 && adv != _c.Advance)
                {
                    // لا نغيّر مبلغ مستحق الدفعة المقدمة إن كان عليه تحصيلات
                    decimal advPaid = ContractSchema.Collected(_c.AdvRcv);
                    if (advPaid > 0)
                        note = L(" — ⚠️ تم التحصيل على مستحق الدفعة المقدمة فلم يُعدَّل مبلغه", " — ⚠️ the advance receivable has collections, its amount was not changed");
                    else
                    {
                        // A new positive advance rewrites the certificate amount, net due and
                        // remaining balance all to that value. An advance of zero soft-deletes the
                        // receivable and clears the link on the contract.
                        if (adv > 0)
                            DatabaseHelper.ExecuteNonQuery(
                                $"UPDATE project_receivables SET certificate_amount={ContractSchema.Dec(adv)}, net_due={ContractSchema.Dec(adv)}, remaining={ContractSchema.Dec(adv)}, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{Esc(_c.AdvRcv)}'");
                        else
                        {
                            ContractSchema.SoftDelete(_syncService, "project_receivables", _c.AdvRcv);
                            DatabaseHelper.ExecuteNonQuery($"UPDATE project_contracts SET advance_rcv_code=NULL WHERE code=N'{Esc(_c.Code)}'");
                            ContractSchema.Push(_syncService, "project_contracts", _c.Code, false);
                        }
                        // The receivable row is pushed whether it was updated or soft-deleted.
                        ContractSchema.Push(_syncService, "project_receivables", _c.AdvRcv, false);
                    }
                }
                // Reloading is needed because later clicks test _c.AdvRcv and _c.Advance; without
                // it a second save would create a duplicate receivable or compare against old
                // values.
                ShowContract(ContractData.Load(_c.Code));
                UpdateStatus(L("✅ تم حفظ بيانات العقد", "✅ Contract saved") + note, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Creates, once per contract, a receivable for the retention held. It needs an approved
        /// final claim and a positive held retention, and it stores the new receivable's code on
        /// the contract so a second click is refused.
        /// </summary>
        private void BtnReleaseRet_Click(object s, RoutedEventArgs e)
        {
            if (_c == null) return;
            if (!PermissionGate.CanEditScreen("projects", FEATURE)) { msk.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            if (_c.RetRcv.Length > 0) { msk.Show(L("تم إنشاء مستحق المحتجز بالفعل: " + _c.RetRcv, "Retention receivable already created: " + _c.RetRcv)); return; }
            var ap = ContractData.Approved(_c.Code);
            if (!ap.HasFinal) { msk.Show(L("يُسترد المحتجز بعد اعتماد المستخلص الختامي", "Retention is released after the final claim is approved")); return; }
            if (ap.Ret <= 0) { msk.Show(L("لا يوجد محتجز محبوس على العقد", "No retention is held on this contract")); return; }
            if (!msk_ask.Show(L($"إنشاء مستحق استرداد المحتجز بمبلغ {ap.Ret:N2}؟", $"Create a retention release receivable of {ap.Ret:N2}?"))) return;
            try
            {
                // The receivable is dated today and its full amount equals the retention held.
                string code = ContractSchema.CreateReceivable(_syncService, _c.Project, _c.Client, DateTime.Today, ap.Ret, 0, 0, ap.Ret,
                    L("استرداد المحتجز - " + _c.Code, "Retention release - " + _c.Code),
                    L("استرداد المحتجز للعقد " + _c.Code, "Retention release for contract " + _c.Code));
                DatabaseHelper.ExecuteNonQuery($@"UPDATE project_contracts SET retention_rcv_code=N'{ContractSchema.S(code)}', modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{ContractSchema.S(_c.Code)}'");
                ContractSchema.Push(_syncService, "project_contracts", _c.Code, false);
                ShowContract(ContractData.Load(_c.Code));
                UpdateStatus(L("✅ مستحق استرداد المحتجز: " + code, "✅ Retention release receivable: " + code), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Cancels the contract by soft-deleting its items and the contract itself. The source
        /// quote goes back to Submitted and the advance receivable is soft-deleted. Any non-deleted
        /// claim that is not Rejected blocks this, and so does an advance receivable with
        /// collections.
        /// </summary>
        private void BtnDeleteContract_Click(object s, RoutedEventArgs e)
        {
            if (_c == null) return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE)) { msk.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            int capps = DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(1) FROM project_claims WHERE contract_code = N'" + ContractSchema.S(_c.Code)
                + "' AND ISNULL(is_deleted,0)=0 AND claim_status <> N'Rejected'");
            if (capps > 0) { msk.Show(L("لا يمكن إلغاء عقد عليه مستخلصات", "A contract with claims cannot be cancelled")); return; }
            if (_c.AdvRcv.Length > 0 && ContractSchema.Collected(_c.AdvRcv) > 0)
            { msk.Show(L("تم التحصيل على الدفعة المقدمة — لا يمكن الإلغاء", "The advance has collections — cannot cancel")); return; }
            if (!msk_ask.Show(L($"إلغاء العقد {_c.Code}؟ سيعود العرض {_c.Quote} قابلاً للتعديل.",
                $"Cancel contract {_c.Code}? Quote {_c.Quote} becomes editable again."))) return;
            try
            {
                // Item codes are read before the soft delete so each item row can be pushed
                // afterward.
                var items = DatabaseHelper.ExecuteQuery("SELECT code FROM contract_boq_items WHERE contract_code = N'" + Esc(_c.Code) + "' AND ISNULL(is_deleted,0)=0")
                    .Rows.Cast<DataRow>().Select(r => ContractSchema.T(r["code"])).ToList();
                // The quote is reset only while it still points at this contract, so a quote
                // already linked elsewhere is left alone.
                DatabaseHelper.ExecuteNonQuery(
                    $@"UPDATE contract_boq_items SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE contract_code = N'{Esc(_c.Code)}';
                    UPDATE project_contracts SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code = N'{Esc(_c.Code)}';
                    UPDATE pricing_header SET contract_code=NULL, quote_status=N'Submitted', modified_by={App.UserCode}, modified_date=GETDATE() WHERE code = N'{Esc(_c.Quote)}' AND contract_code = N'{Esc(_c.Code)}';");
                foreach (var c in items) ContractSchema.Push(_syncService, "contract_boq_items", c, false);
                ContractSchema.Push(_syncService, "project_contracts", _c.Code, false);
                if (_c.Quote.Length > 0) ContractSchema.Push(_syncService, "pricing_header", _c.Quote, false);
                if (_c.AdvRcv.Length > 0) ContractSchema.SoftDelete(_syncService, "project_receivables", _c.AdvRcv);
                // With no code to select, LoadContracts picks the first remaining contract or
                // shows the empty state.
                LoadContracts("");
                UpdateStatus(L("✅ تم إلغاء العقد", "✅ Contract cancelled"), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Hands the contract code to the claims page through its static PendingContract, then asks
        /// the desktop window to open that page. When the host window is not a desktop, the code is
        /// set but no page opens.
        /// </summary>
        private void BtnOpenClaims_Click(object s, RoutedEventArgs e)
        {
            if (_c == null) return;
            ProgressClaimsPage.PendingContract = _c.Code;
            if (Window.GetWindow(this) is desktop d) d.OpenFormByKey("ProgressClaimsPage", "المستخلصات", "Progress Claims", "🧾");
        }

        #endregion

        #region أوامر التغيير

        /// <summary>
        /// Clears the variation editor and its pending deletions, reloads the contract's
        /// non-deleted variation orders in Id order, then reselects the given code if it is
        /// present. The header query defaults a missing status to Draft and a missing applied flag
        /// to 0.
        /// </summary>
        void LoadVos(string select)
        {
            _vos.Clear(); _lines.Clear(); _deletedLines.Clear(); _vo = null;
            txtVoNo.Text = ""; txtVoDesc.Text = ""; dpVoDate.SelectedDate = DateTime.Today; txtVoInfo.Text = "";
            if (_c == null) { SetVoButtons(); return; }
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    @"SELECT code, ISNULL(vo_number,N'') vn, vo_date, ISNULL(description,N'') ds, ISNULL(vo_amount,0) amt, ISNULL(vo_status,N'Draft') st, ISNULL(lines_applied,0) ap
                    FROM cost_variation_orders WHERE contract_code = N'" + ContractSchema.S(_c.Code) + "' AND ISNULL(is_deleted,0)=0 ORDER BY Id");
                foreach (DataRow r in dt.Rows)
                {
                    string st = ContractSchema.T(r["st"]);
                    _vos.Add(new VoRow { Code = ContractSchema.T(r["code"]), Number = ContractSchema.T(r["vn"]), Date = ContractSchema.Dt(r["vo_date"]),
                        Desc = ContractSchema.T(r["ds"]), Amount = ContractSchema.D(r["amt"]), Status = st, Applied = ContractSchema.B(r["ap"]), StatusD = VoStatus(st) });
                }
                // Setting SelectedItem runs DgVo_SelectionChanged, which loads that order's lines.
                // If the code is not found, the selection is null and the editor stays empty.
                if (select.Length > 0) dgVo.SelectedItem = _vos.FirstOrDefault(v => v.Code == select);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            SetVoButtons();
        }

        /// <summary>
        /// Any status other than Approved, Rejected or Submitted is displayed as Draft.
        /// </summary>
        string VoStatus(string s) => s == "Approved" ? L("✅ معتمد", "✅ Approved") : s == "Rejected" ? L("❌ مرفوض", "❌ Rejected") : s == "Submitted" ? L("مقدّم", "Submitted") : L("مسودة", "Draft");

        /// <summary>
        /// A new order, or one not yet approved, rejected or applied, can still be edited.
        /// </summary>
        bool VoEditable => _vo == null || (_vo.Status != "Approved" && _vo.Status != "Rejected" && !_vo.Applied);

        /// <summary>
        /// Variation editing requires an Active contract. Approve, Reject and Delete also need a
        /// saved order, and the line grid goes read-only whenever editing is not allowed.
        /// </summary>
        void SetVoButtons()
        {
            bool active = _c != null && _c.Status == "Active";
            btnVoNew.IsEnabled = active;
            btnVoAddLine.IsEnabled = active && VoEditable;
            btnVoDelLine.IsEnabled = active && VoEditable;
            btnVoSave.IsEnabled = active && VoEditable;
            btnVoApprove.IsEnabled = active && _vo != null && VoEditable;
            btnVoReject.IsEnabled = active && _vo != null && VoEditable;
            btnVoDelete.IsEnabled = active && _vo != null && VoEditable;
            dgVoLines.IsReadOnly = !active || !VoEditable;
        }

        private void DgVo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection cleared to null, for example by BtnVoNew_Click or LoadVos, returns here
            // and leaves the editor state unchanged.
            if (dgVo.SelectedItem is not VoRow v) return;
            _vo = v;
            txtVoNo.Text = v.Number;
            dpVoDate.SelectedDate = v.Date;
            txtVoDesc.Text = v.Desc;
            _lines.Clear(); _deletedLines.Clear();
            try
            {
                // A blank change_type is read as "qty". Quantities and rates are loaded into the
                // text properties the grid edits, using invariant formatting.
                var dt = DatabaseHelper.ExecuteQuery("SELECT * FROM contract_vo_lines WHERE vo_code = N'" + ContractSchema.S(v.Code) + "' AND ISNULL(is_deleted,0)=0 ORDER BY Id");
                foreach (DataRow r in dt.Rows)
                    _lines.Add(new VoLineRow
                    {
                        Code = ContractSchema.T(r["code"]),
                        OldQty = ContractSchema.D(r["old_qty"]),
                        ChangeType = ContractSchema.T(r["change_type"]).Length > 0 ? ContractSchema.T(r["change_type"]) : "qty",
                        ItemCode = ContractSchema.T(r["item_code"]),
                        Section = ContractSchema.T(r["section_name"]),
                        Desc = ContractSchema.T(r["item_desc"]),
                        Unit = ContractSchema.T(r["unit_text"]),
                        RateText = ContractSchema.D(r["unit_rate"]).ToString("0.####", Inv),
                        NewQtyText = ContractSchema.D(r["new_qty"]).ToString("0.###", Inv)
                    });
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            VoTotal();
            SetVoButtons();
        }

        /// <summary>اختيار بند العقد في السطر يملأ وصفه ووحدته وسعره والكمية الحالية تلقائياً.</summary>
        private void VoLine_Changed(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is not VoLineRow l) return;
            if (e.PropertyName == "ItemCode" || e.PropertyName == "ChangeType")
            {
                // Null when the line has no item or the code is not among the loaded items, and
                // then nothing is copied.
                var bi = _items.FirstOrDefault(i => i.Code == l.ItemCode);
                if (l.ChangeType != "add" && bi != null)
                {
                    l.OldQty = bi.RevQty;
                    // The description is overwritten when a new item is picked. Switching only the
                    // change type keeps a description the user already typed.
                    if (l.Desc.Length == 0 || e.PropertyName == "ItemCode") l.Desc = bi.Desc;
                    l.Unit = bi.Unit;
                    l.RateText = bi.Rate.ToString("0.####", Inv);
                    l.Section = bi.Section;
                    // Only picking a new item resets the new quantity to the item's current
                    // revised quantity; switching the type keeps what was typed.
                    if (e.PropertyName == "ItemCode") l.NewQtyText = bi.RevQty.ToString("0.###", Inv);
                }
                // Switching a line to "add" drops its link to an existing item and its old
                // quantity.
                if (l.ChangeType == "add" && e.PropertyName == "ChangeType") { l.ItemCode = ""; l.OldQty = 0; }
                // Raises change notifications for all the line's properties so the grid shows the
                // values copied above.
                l.RaiseAll();
            }
            VoTotal();
        }

        /// <summary>
        /// Shows the sum of the lines' Delta values, formatted N2 with the invariant culture; an
        /// empty list shows 0.00.
        /// </summary>
        void VoTotal() => txtVoInfo.Text = L("صافي الأمر: ", "VO net: ") + _lines.Sum(l => l.Delta).ToString("N2", Inv);

        /// <summary>
        /// Starts a blank order in the editor without touching the database. The suggested number
        /// is one more than the orders listed: with three orders it proposes "VO-04".
        /// </summary>
        private void BtnVoNew_Click(object s, RoutedEventArgs e)
        {
            if (_c == null) return;
            _vo = null;
            dgVo.SelectedItem = null;
            _lines.Clear(); _deletedLines.Clear();
            txtVoNo.Text = $"VO-{_vos.Count + 1:00}";
            dpVoDate.SelectedDate = DateTime.Today;
            txtVoDesc.Text = "";
            VoTotal(); SetVoButtons();
            txtVoDesc.Focus();
        }

        /// <summary>
        /// Only adds a blank line to the grid; nothing is saved until SaveVo runs.
        /// </summary>
        private void BtnVoAddLine_Click(object s, RoutedEventArgs e)
        {
            var l = new VoLineRow();
            _lines.Add(l);
            dgVoLines.SelectedItem = l;
            dgVoLines.ScrollIntoView(l);
        }

        /// <summary>
        /// A line that was already saved has its code queued in _deletedLines for SaveVo to
        /// soft-delete; an unsaved line is simply dropped.
        /// </summary>
        private void BtnVoDelLine_Click(object s, RoutedEventArgs e)
        {
            if (dgVoLines.SelectedItem is not VoLineRow l) return;
            if (l.Code.Length > 0) _deletedLines.Add(l.Code);
            _lines.Remove(l);
            VoTotal();
        }

        /// <summary>التحقق من سطور أمر التغيير قبل الحفظ/الاعتماد.</summary>
        string? ValidateVo()
        {
            // Returns the first error message found, or null when the order can be saved. Every
            // line needs a rate that TenderFormula.TryEval can evaluate, and every line except
            // "omit" also needs a new quantity it can evaluate.
            if (txtVoDesc.Text.Trim().Length == 0) return L("يرجى إدخال وصف أمر التغيير", "Enter the variation description");
            if (_lines.Count == 0) return L("أضف سطراً واحداً على الأقل", "Add at least one line");
            // The null-forgiving _c is relied on here; SaveVo has already returned when _c is
            // null.
            var consumed = ContractData.LastApprovedLines(_c!.Code);
            foreach (var l in _lines)
            {
                if (l.ChangeType != "add" && l.ItemCode.Length == 0) return L("اختر بند العقد لكل سطر تعديل/إلغاء", "Pick the contract item for each change/omit line");
                if (l.ChangeType == "add" && l.Desc.Trim().Length == 0) return L("أدخل وصف البند الجديد", "Enter the new item description");
                if (TenderFormula.TryEval(l.RateText) == null || (l.ChangeType != "omit" && TenderFormula.TryEval(l.NewQtyText) == null))
                    return L("قيمة غير صحيحة في السطر «" + l.Desc + "»", "Invalid value in line \"" + l.Desc + "\"");
                if (l.NewQty < 0) return L("الكمية لا تكون سالبة", "Quantity cannot be negative");
                // A qty or omit line cannot go below the quantity already claimed on the last
                // approved claim. If 40 units are claimed, a new quantity of 35 is refused and 40
                // is accepted.
                if (l.ChangeType != "add" && consumed.TryGetValue(l.ItemCode, out var lc) && l.NewQty < lc.qty)
                    return L($"البند «{l.Desc}» مستخلص منه {lc.qty:N2} — لا يمكن أن تقل كميته عن ذلك",
                        $"\"{l.Desc}\" has {lc.qty:N2} already claimed — its quantity cannot go below that");
            }
            // Each existing contract item may appear at most once among the non-add lines, because
            // approval writes one revised quantity per item.
            if (_lines.Where(l => l.ChangeType != "add").GroupBy(l => l.ItemCode).Any(g => g.Count() > 1))
                return L("نفس بند العقد مكرر في الأمر", "The same contract item appears twice");
            return null;
        }

        private void BtnVoSave_Click(object s, RoutedEventArgs e) => SaveVo();

        /// <returns>true إذا نجح الحفظ</returns>
        bool SaveVo()
        {
            if (_c == null) return false;
            bool isNew = _vo == null;
            // A new order needs add permission, and an existing one needs edit permission.
            if (isNew ? !PermissionGate.CanAddScreen("projects", FEATURE) : !PermissionGate.CanEditScreen("projects", FEATURE))
            { msk.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return false; }
            // Commits a cell still being edited into its row, so validation and the totals see the
            // value just typed; any error from the commit is ignored.
            try { dgVoLines.CommitEdit(DataGridEditingUnit.Row, true); } catch { }
            string? v = ValidateVo();
            if (v != null) { msk.Show(v); return false; }
            try
            {
                // The sum of the line deltas is stored as the order's vo_amount.
                decimal delta = _lines.Sum(l => l.Delta);
                string vc;
                if (isNew)
                {
                    // The INSERT carries @code where the order code goes, and vc receives the code
                    // string the call returns. A new order starts as Submitted with lines_applied
                    // 0.
                    vc = DatabaseHelper.GenerateSequentialCode("cost_variation_orders", "code", "VO-", 4,
                        $@"INSERT INTO cost_variation_orders
                        (code, vo_number, vo_date, project_code, description, client_name, vo_amount, cost_impact, time_impact_days, vo_status, approval_date, notes, contract_code, lines_applied,
                         is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{Esc(txtVoNo.Text.Trim())}', {ContractSchema.DateSql(dpVoDate.SelectedDate)}, N'{Esc(_c.Project)}', N'{Esc(txtVoDesc.Text.Trim())}', N'{Esc(_c.Client)}',
                         {Nz(delta)}, 0, 0, N'Submitted', NULL, N'{Esc(L("العقد " + _c.Code, "Contract " + _c.Code))}', N'{Esc(_c.Code)}', 0,
                         0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Esc(Environment.MachineName)}')");
                }
                else
                {
                    vc = _vo!.Code;
                    DatabaseHelper.ExecuteNonQuery(
                        $@"UPDATE cost_variation_orders SET vo_number=N'{Esc(txtVoNo.Text.Trim())}', vo_date={ContractSchema.DateSql(dpVoDate.SelectedDate)},
                        description=N'{Esc(txtVoDesc.Text.Trim())}', vo_amount={Nz(delta)}, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{Esc(vc)}'");
                }
                // The header is written and pushed outside the line transaction below, so it stays
                // saved even if the line batch fails.
                ContractSchema.Push(_syncService, "cost_variation_orders", vc, isNew);
                // n starts at the highest existing VOL- number, and each new line takes the next
                // one: after 41 the new lines get 42, 43 and so on.
                int n = ContractSchema.MaxNo("contract_vo_lines", "VOL-");
                // حفظ سطور الأمر في معاملة واحدة
                var sb = new StringBuilder("SET XACT_ABORT ON; BEGIN TRAN;\n");
                var pushLines = new List<(string, bool)>();
                var newLines = new List<(VoLineRow, string)>();
                foreach (var l in _lines)
                {
                    // Add lines are stored with an empty item_code and old_qty 0; this field list
                    // is used only for updates of existing lines.
                    string fields = $@"vo_code=N'{Esc(vc)}', contract_code=N'{Esc(_c.Code)}', item_code=N'{Esc(l.ChangeType == "add" ? "" : l.ItemCode)}', change_type=N'{Esc(l.ChangeType)}',
                        section_name=N'{Esc(l.Section.Trim())}', item_desc=N'{Esc(l.Desc.Trim())}', unit_text=N'{Esc(l.Unit.Trim())}', unit_rate={Nz(l.Rate)},
                        old_qty={Nz(l.ChangeType == "add" ? 0 : l.OldQty)}, new_qty={Nz(l.NewQty)}, delta_amount={Nz(l.Delta)}";
                    if (l.Code.Length == 0)
                    {
                        string lc = ContractSchema.Code("VOL-", ++n, 5);
                        sb.AppendLine($@"INSERT INTO contract_vo_lines (code, vo_code, contract_code, item_code, change_type, section_name, item_desc, unit_text, unit_rate, old_qty, new_qty, delta_amount, notes,
                            is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                            VALUES (N'{lc}', N'{Esc(vc)}', N'{Esc(_c.Code)}', N'{Esc(l.ChangeType == "add" ? "" : l.ItemCode)}', N'{Esc(l.ChangeType)}', N'{Esc(l.Section.Trim())}', N'{Esc(l.Desc.Trim())}',
                            N'{Esc(l.Unit.Trim())}', {Nz(l.Rate)}, {Nz(l.ChangeType == "add" ? 0 : l.OldQty)}, {Nz(l.NewQty)}, {Nz(l.Delta)}, N'',
                            0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Esc(Environment.MachineName)}');");
                        pushLines.Add((lc, true));
                        newLines.Add((l, lc));
                    }
                    else { sb.AppendLine($"UPDATE contract_vo_lines SET {fields}, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{Esc(l.Code)}';"); pushLines.Add((l.Code, false)); }
                }
                foreach (string c in _deletedLines) { sb.AppendLine($"UPDATE contract_vo_lines SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{Esc(c)}';"); pushLines.Add((c, false)); }
                sb.AppendLine("COMMIT;");
                DatabaseHelper.ExecuteNonQuery(sb.ToString());
                // Generated codes are given to the rows only after the batch succeeds. If it
                // fails, the rows stay codeless and are inserted again on the next save.
                foreach (var (nl, nc) in newLines) nl.Code = nc;
                // The Boolean tells Push whether the line row was newly inserted.
                foreach (var (c, isNew2) in pushLines) ContractSchema.Push(_syncService, "contract_vo_lines", c, isNew2);
                _deletedLines.Clear();
                // Reloading with vc reselects the saved order, which replaces _vo and _lines with
                // fresh objects read from the database.
                LoadVos(vc);
                UpdateStatus(L($"✅ تم حفظ أمر التغيير {vc} — صافيه {delta:N2}",
                    $"✅ Variation {vc} saved — net {delta:N2}"), true);
                return true;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); msk.Show("❌ " + ex.Message); return false; }
        }

        /// <summary>اعتماد أمر التغيير وتطبيقه على بنود العقد.</summary>
        private void BtnVoApprove_Click(object s, RoutedEventArgs e)
        {
            if (_c == null || _vo == null) return;
            if (!PermissionGate.CanEditScreen("projects", FEATURE)) { msk.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            if (!SaveVo()) return;
            // SaveVo قد يُعيد جلب القائمة — لذلك نعيد العثور على الأمر الحالي قبل التطبيق
            var cur = _vos.FirstOrDefault(v => v.Code == (_vo?.Code ?? ""));
            if (cur == null) return;
            // The total is taken from the lines SaveVo just reloaded, so it matches what was
            // saved.
            decimal delta = _lines.Sum(l => l.Delta);
            if (!msk_ask.Show(L($"اعتماد أمر التغيير {cur.Code} ({delta:N2}) وتطبيقه على بنود العقد؟ لا يمكن التراجع بعد الاعتماد.",
                $"Approve variation {cur.Code} ({delta:N2}) and apply it to the contract? This cannot be undone."))) return;
            try
            {
                var sb = new StringBuilder("SET XACT_ABORT ON; BEGIN TRAN;\n");
                var pushItems = new List<(string, bool)>();
                // bi is the highest CBI- number in use, sect the highest section number among
                // loaded items, and sort the highest sort order stored for this contract.
                int bi = ContractSchema.MaxNo("contract_boq_items", "CBI-");
                int sect = _items.Count == 0 ? 0 : _items.Max(i => i.SectionNo);
                int sort = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(sort_order),0) FROM contract_boq_items WHERE contract_code=N'" + Esc(_c.Code) + "'");
                // Sections created during this approval are keyed case-insensitively, so "Roof"
                // and "roof" share one number.
                var newSect = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                foreach (var l in _lines)
                {
                    if (l.ChangeType == "add")
                    {
                        // An add line without a section goes to a section called "Variations",
                        // named in the current language.
                        string sec = l.Section.Trim().Length > 0 ? l.Section.Trim() : L("أوامر التغيير", "Variations");
                        var existing = _items.FirstOrDefault(i => i.Section.Equals(sec, StringComparison.OrdinalIgnoreCase));
                        // A section that already exists keeps its number, and a new one takes the
                        // next number. With sections up to 4, two lines in a new "Roof" section
                        // both get 5, and a later new "Site" section gets 6.
                        int sn = existing != null ? existing.SectionNo : (newSect.TryGetValue(sec, out var exist2) ? exist2 : (newSect[sec] = ++sect));
                        string code = ContractSchema.Code("CBI-", ++bi, 5);
                        // The amount is rounded to 2 decimals: 12.5 units at 8.333 gives 104.1625,
                        // stored as 104.16.
                        decimal rev = Math.Round(l.NewQty * l.Rate, 2);
                        // New items start with orig_qty and orig_amount of 0. They are tagged
                        // source 'vo' with the order code, which is how LoadItems labels them.
                        sb.AppendLine($@"INSERT INTO contract_boq_items (code, contract_code, section_no, section_name, sort_order, line_ref, drawing_ref, item_desc, spec_text, unit_text, is_lump_sum,
                            orig_qty, revised_qty, unit_rate, orig_amount, revised_amount, est_cost_rate, source, vo_code, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                            VALUES (N'{code}', N'{Esc(_c.Code)}', {sn}, N'{Esc(sec)}', {++sort}, N'', N'', N'{Esc(l.Desc.Trim())}', N'', N'{Esc(l.Unit.Trim())}', 0,
                            0, {Nz(l.NewQty)}, {Nz(l.Rate)}, 0, {Nz(rev)}, 0, N'vo', N'{Esc(cur.Code)}', N'', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Esc(Environment.MachineName)}');");
                        // The variation line is linked to the item it created, so the line records
                        // which item the order added.
                        sb.AppendLine($"UPDATE contract_vo_lines SET item_code=N'{code}' WHERE code=N'{Esc(l.Code)}';");
                        pushItems.Add((code, true));
                    }
                    else
                    {
                        decimal rq = l.NewQty;
                        // The revised amount is recomputed in SQL from the item's stored
                        // unit_rate, not from the rate typed on the variation line.
                        sb.AppendLine($@"UPDATE contract_boq_items SET revised_qty={Nz(rq)}, revised_amount=ROUND({Nz(rq)} * unit_rate, 2), vo_code=N'{Esc(cur.Code)}',
                            modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{Esc(l.ItemCode)}';");
                        pushItems.Add((l.ItemCode, false));
                    }
                }
                // Approval and the lines_applied flag are written in the same transaction as the
                // item changes, so an order cannot end up applied without being marked.
                sb.AppendLine($@"UPDATE cost_variation_orders SET vo_status=N'Approved', approval_date=CAST(GETDATE() AS DATE), lines_applied=1, vo_amount={Nz(delta)},
                    modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{Esc(cur.Code)}';");
                sb.AppendLine("COMMIT;");
                DatabaseHelper.ExecuteNonQuery(sb.ToString());
                foreach (var (c, isNew) in pushItems) ContractSchema.Push(_syncService, "contract_boq_items", c, isNew);
                foreach (var l in _lines.Where(x => x.ChangeType == "add")) ContractSchema.Push(_syncService, "contract_vo_lines", l.Code, false);
                ContractSchema.Push(_syncService, "cost_variation_orders", cur.Code, false);
                // The contract totals are recalculated only after the item rows are pushed, and
                // ShowContract then reloads _c with the new revised value reported below.
                ContractSchema.RecalcContract(_syncService, _c.Code);
                ShowContract(ContractData.Load(_c.Code));
                // Keeps the variation orders tab in view, since ShowContract reloads every tab.
                tabs.SelectedItem = tabVo;
                UpdateStatus(L($"✅ تم اعتماد أمر التغيير {cur.Code} وتطبيقه — قيمة العقد المعدّلة {_c?.RevisedValue:N2}",
                    $"✅ Variation {cur.Code} approved and applied — revised value {_c?.RevisedValue:N2}"), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); msk.Show("❌ " + ex.Message); }
        }

        /// <summary>
        /// Marks the order Rejected, which locks it through VoEditable, then reloads with the same
        /// order selected.
        /// </summary>
        private void BtnVoReject_Click(object s, RoutedEventArgs e)
        {
            if (_vo == null) return;
            if (!PermissionGate.CanEditScreen("projects", FEATURE)) { msk.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            if (!msk_ask.Show(L("رفض أمر التغيير " + _vo.Code + "؟", "Reject variation " + _vo.Code + "?"))) return;
            DatabaseHelper.ExecuteNonQuery($"UPDATE cost_variation_orders SET vo_status=N'Rejected', modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{ContractSchema.S(_vo.Code)}'");
            ContractSchema.Push(_syncService, "cost_variation_orders", _vo.Code, false);
            LoadVos(_vo.Code);
        }

        /// <summary>
        /// Soft-deletes all of the order's lines and its header in one batch. Only line codes
        /// present in the grid are pushed, so these codes are collected before the lines are
        /// cleared by the reload.
        /// </summary>
        private void BtnVoDelete_Click(object s, RoutedEventArgs e)
        {
            if (_vo == null) return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE)) { msk.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            if (!msk_ask.Show(L("حذف أمر التغيير " + _vo.Code + "؟", "Delete variation " + _vo.Code + "?"))) return;
            var pushC = _lines.Where(l => l.Code.Length > 0).Select(l => l.Code).ToList();
            DatabaseHelper.ExecuteNonQuery(
                $@"UPDATE contract_vo_lines SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE vo_code=N'{ContractSchema.S(_vo.Code)}';
                UPDATE cost_variation_orders SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{ContractSchema.S(_vo.Code)}';");
            foreach (var c in pushC) ContractSchema.Push(_syncService, "contract_vo_lines", c, false);
            ContractSchema.Push(_syncService, "cost_variation_orders", _vo.Code, false);
            LoadVos("");
        }

        #endregion

        #region الموقف المالي

        /// <summary>
        /// Rebuilds one card per entry from ContractData.Position. The key is used as the Arabic
        /// label and name as the English one. Keys containing '%' are shown as percentages with one
        /// decimal: 37.25 shows as "37.3%".
        /// </summary>
        void BuildPosition()
        {
            wrapPosition.Children.Clear();
            if (_c == null) return;
            foreach (var (key, name, val, colorHex) in ContractData.Position(_c))
            {
                bool pct = key.Contains('%');
                // Card colors are fixed when the cards are built, which is why ApplyTheme rebuilds
                // them.
                var card = new Border
                {
                    Background = ContractUi.TB(_isDarkMode ? "#273548" : "#F8FAFC"),
                    BorderBrush = ContractUi.TB(colorHex), BorderThickness = new Thickness(0, 0, 0, 3),
                    CornerRadius = new CornerRadius(10), Padding = new Thickness(14, 8, 14, 8), Margin = new Thickness(0, 0, 10, 10), MinWidth = 200
                };
                var sp = new StackPanel();
                sp.Children.Add(new TextBlock { Text = L(key, name), FontSize = 12, Foreground = ContractUi.TB(_isDarkMode ? "#94A3B8" : "#64748B"), TextWrapping = TextWrapping.Wrap, MaxWidth = 230 });
                sp.Children.Add(new TextBlock
                {
                    Text = pct ? val.ToString("N1", Inv) + "%" : val.ToString("N2", Inv),
                    FontSize = 19, FontWeight = FontWeights.Bold, Foreground = ContractUi.TB(colorHex), FlowDirection = FlowDirection.LeftToRight, HorizontalAlignment = HorizontalAlignment.Left
                });
                card.Child = sp;
                wrapPosition.Children.Add(card);
            }
        }

        #endregion

        #region طباعة + أدوات

        /// <summary>
        /// Prints the position cards when that tab is active; otherwise it prints the BOQ. The BOQ
        /// print has one shaded header row per section carrying the section total, then the items,
        /// then three total rows. Both layouts send nine text columns to Print.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            if (_c == null) return;
            try
            {
                var rows = new List<(string[] v, System.Drawing.Color c)>();
                if (tabs.SelectedItem == tabPos)
                {
                    foreach (var (key, name, val, _) in ContractData.Position(_c))
                        rows.Add((new[] { L(key, name), "", "", "", "", "", "", key.Contains('%') ? val.ToString("N1", Inv) + "%" : val.ToString("N2", Inv), "" }, System.Drawing.Color.White));
                    // Widths are read from index 1 to 9 by Print, so index 0 is never used.
                    // Orientation code "2" is used for this list and "1" for the BOQ.
                    Print(L("الموقف المالي للعقد", "Contract Financial Position"),
                        new[] { L("البيان", "Item"), "", "", "", "", "", "", L("القيمة", "Value"), "" },
                        new double[] { 0, 9, .1, .1, .1, .1, .1, .1, 3, .1 }, rows, "2");
                    return;
                }
                foreach (var g in _items.GroupBy(i => i.SectionKey))
                {
                    // The section row shows the sum of its items' revised amounts: items of 1000
                    // and 2500 give "3,500.00".
                    rows.Add((new[] { "📂 " + g.Key, "", "", "", "", "", "", g.Sum(i => i.RevAmt).ToString("N2", Inv), "" }, System.Drawing.Color.FromArgb(224, 242, 254)));
                    foreach (var i in g)
                        rows.Add((new[] { i.Desc + (i.Drawing.Length > 0 ? " [" + i.Drawing + "]" : ""), i.Unit, i.OrigQtyD, i.RevQtyD, i.RateD, i.ExecD, i.ClaimedD, i.RevAmtD, i.SourceD }, System.Drawing.Color.White));
                }
                rows.Add((new[] { L("قيمة العقد المعدّلة قبل الخصم", "Revised value before discount"), "", "", "", "", "", "", _c.RevisedGross.ToString("N2", Inv), "" }, System.Drawing.Color.FromArgb(220, 252, 231)));
                rows.Add((new[] { L("الخصم", "Discount"), "", "", "", "", "", "", _c.Discount.ToString("N2", Inv), "" }, System.Drawing.Color.FromArgb(220, 252, 231)));
                rows.Add((new[] { L("الصافي", "Net"), "", "", "", "", "", "", _c.RevisedValue.ToString("N2", Inv), "" }, System.Drawing.Color.FromArgb(220, 252, 231)));
                Print(L("جدول كميات العقد", "Contract Bill of Quantities"),
                    new[] { L("الوصف", "Description"), L("الوحدة", "Unit"), L("الأصلية", "Original"), L("المعدّلة", "Revised"), L("السعر", "Rate"), L("المنفّذ", "Executed"), L("المستخلص", "Claimed"), L("القيمة", "Amount"), L("المصدر", "Source") },
                    new double[] { 0, 8, 1.1, 1.4, 1.4, 1.5, 1.4, 1.4, 2.2, 1.8 }, rows, "1");
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Fills the shared App report globals with the title, subtitles, column widths, headers
        /// and row data, then shows the preview window as a modal dialog. Columns 1 to 9 take
        /// widths[i] and heads[i - 1]. Each data array has one slot more than there are rows, and
        /// only data1 to data9 and the colors are filled.
        /// </summary>
        void Print(string title, string[] heads, double[] widths, List<(string[] v, System.Drawing.Color c)> rows, string orient)
        {
            App.rep_hed1 = title;
            App.rep_sub_hed1 = $"{_c!.Code}{(_c.ContractNo.Length > 0 ? " - " + _c.ContractNo : "")} | {txtProject.Text} | {_c.Client}";
            App.rep_sub_hed2 = txtValues.Text;
            App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
            // Every column setting from earlier reports is reset before this report's nine columns
            // are set, so no other page's layout carries over.
            for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
            for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
            for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
            for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
            App.doc_orin = orient;
            for (int i = 1; i <= 9; i++) { App.rep_cols_w[i] = widths[i]; App.rep_cols[i] = heads[i - 1]; }
            int n = rows.Count + 1;
            App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n];
            App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n]; App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];
            App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n]; App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n]; App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n]; App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
            App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n]; App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n]; App.datalast13 = new string[n]; App.datalast14 = new string[n];
            App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];
            for (int r = 0; r < rows.Count; r++)
            {
                var v = rows[r].v;
                App.data1[r] = v[0]; App.data2[r] = v[1]; App.data3[r] = v[2]; App.data4[r] = v[3]; App.data5[r] = v[4]; App.data6[r] = v[5]; App.data7[r] = v[6]; App.data8[r] = v[7]; App.data9[r] = v[8];
                App.data_back_color[r] = rows[r].c; App.data_Fore_color[r] = System.Drawing.Color.Black;
            }
            App.ReportName = title;
            var p = new PrintPreviewWindow("Store_code", title);
            p.ApplyTheme(_isDarkMode);
            // ShowDialog blocks until the preview is closed.
            p.ShowDialog();
        }

        /// <summary>
        /// Only hides the page; it keeps its state and is not closed.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e) => Windows.ProjectsHelp.Show(this, FORM, _language);

        /// <summary>
        /// Inside the desktop window the page is closed through it; otherwise the page removes
        /// itself from its parent's content.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored, so the status text and the green or red indicator are still
        /// updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// The grid is refreshed and the cards rebuilt because both take their colors at the time
        /// they are drawn.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            ContractUi.ApplyTheme(this, mainGrid, isDarkMode);
            dgItems.Items.Refresh();
            BuildPosition();
        }

        /// <summary>
        /// Arabic is the layout's default text, so only English replaces labels; Arabic just sets
        /// right-to-left flow and returns.
        /// </summary>
        void ApplyLanguage()
        {
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (_language == 0) return;
            txtPageTitle.Text = "Contracts & Variation Orders";
            txtPageSubtitle.Text = "Contract data · approved & executed BOQ · variation orders · financial position";
            lblContract.Text = "📜 Contract:";
            txtReloadBtn.Text = "🔄 Refresh";
            txtContractHint.Text = "Contracts are created by awarding a quote in \"Tender Price Analysis\"";
            lblContractNo.Text = "🔖 Contract No:"; lblProjectInfo.Text = "📁 Project:"; lblClient.Text = "🏢 Client:"; lblCStatus.Text = "🚦 Status:"; lblCDate.Text = "📅 Date:"; lblStart.Text = "▶️ Start:"; lblEnd.Text = "🏁 End:"; lblAdvance.Text = "💵 Advance:"; lblRetention.Text = "🔒 Retention %:"; lblDiscMode.Text = "🏷️ Discount:";
            txtSaveContractBtn.Text = "💾 Save Contract"; txtReleaseRetBtn.Text = "🔓 Release Retention"; txtOpenClaimsBtn.Text = "🧾 Claims"; txtDeleteContractBtn.Text = "🗑️ Cancel Contract";
            tabItems.Header = "📋 Bill of Quantities"; tabVo.Header = "🔄 Variation Orders"; tabPos.Header = "📊 Financial Position";
            colISec.Header = "Section"; colIDraw.Header = "Drawing"; colIDesc.Header = "Description"; colIUnit.Header = "Unit"; colIOrig.Header = "Original Qty"; colIRev.Header = "Revised Qty"; colIRate.Header = "Unit Rate"; colIAmt.Header = "Revised Amount"; colIExec.Header = "Executed"; colIClaim.Header = "Claimed"; colIRem.Header = "Remaining"; colIPct.Header = "Progress"; colISrc.Header = "Source";
            colVCode.Header = "Code"; colVNo.Header = "VO No"; colVDate.Header = "Date"; colVDesc.Header = "Description"; colVAmt.Header = "Amount"; colVStatus.Header = "Status";
            lblVoNo.Text = "🔖 VO No:"; lblVoDate.Text = "📅 Date:"; lblVoDesc.Text = "📝 Description:";
            txtVoNewBtn.Text = "➕ New Variation"; txtVoAddLineBtn.Text = "➕ Line"; txtVoDelLineBtn.Text = "🗑️ Delete Line"; txtVoSaveBtn.Text = "💾 Save"; txtVoApproveBtn.Text = "✅ Approve & Apply"; txtVoRejectBtn.Text = "❌ Reject"; txtVoDeleteBtn.Text = "🗑️ Delete";
            colLType.Header = "Change"; colLItem.Header = "Contract Item"; colLSection.Header = "Section (new item)"; colLDesc.Header = "Description"; colLUnit.Header = "Unit"; colLRate.Header = "Unit Rate"; colLOld.Header = "Current Qty"; colLNew.Header = "New Qty"; colLDelta.Header = "Value Change";
            txtStatus.Text = "Ready";
        }

        #endregion
    }
}
