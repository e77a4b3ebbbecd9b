/*
 * Runs a WPF page for progress claims against a contract: the user picks a contract, sees its
 * claims newest first and edits one claim's cumulative quantity per item. Choosing a contract goes
 * through SetContract into LoadClaims, and selecting a row there fires LoadClaim, which fills the
 * form and the line grid. After each edit BuildSummary rebuilds the totals through Calc. A claim
 * moves from Draft to Approved, through ConsultApproved when there are two approval stages, or to
 * Rejected, and SetButtons derives the enabled actions from that status. The shared _loading flag
 * keeps the change handlers quiet while controls are filled from code. Approval creates a
 * receivable and, for a final claim, marks the contract Completed; un-approval reverses both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Projects.Projects5;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects11
{
    // ============================================================== Claim list
    
    public partial class ProgressClaimsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Key passed to ProjectsHelp.Show so the help screen opens on this page's topic.
        /// </summary>
        public const string FORM = "ProgressClaimsPage";
        /// <summary>
        /// Permission area checked together with "projects" in every permission gate call on this
        /// page.
        /// </summary>
        private const string FEATURE = "pricing";
        /// <summary>
        /// Hand-off point for a contract code set before the page is built; the constructor selects
        /// it and then clears it, so a later page starts on the first contract.
        /// </summary>
        public static string PendingContract = "";
        /// <summary>
        /// Invariant culture keeps amounts in the same format on any machine locale, e.g. 1234.5
        /// with "N2" gives "1,234.50".
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// 0 selects the Arabic texts through L and a right-to-left layout; any other value selects
        /// English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private SyncService? _syncService;

        /// <summary>
        /// Contract whose claims are listed; null when there is no contract to show, and most
        /// actions return early in that case.
        /// </summary>
        private ContractInfo? _c;
        /// <summary>
        /// Saved claim currently shown; null while a new unsaved draft is open or when nothing is
        /// selected.
        /// </summary>
        private ClaimRow? _claim;
        /// <summary>
        /// True from BtnNew_Click until the first successful Save, while the claim has no database
        /// row yet.
        /// </summary>
        private bool _isNewDraft;
        /// <summary>
        /// Raised while controls and line rows are filled from code, so
        /// CmbContract_SelectionChanged, Line_Changed and Recalc_Changed ignore those programmatic
        /// changes.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Grid source for dgClaims, rebuilt by LoadClaims in descending claim number order;
        /// several checks rely on the first item being the newest.
        /// </summary>
        private readonly ObservableCollection<ClaimRow> _claims = new();
        /// <summary>
        /// Grid source for dgLines; every row added here has its PropertyChanged hooked to
        /// Line_Changed.
        /// </summary>
        private readonly ObservableCollection<ClaimLineRow> _lines = new();
        /// <summary>
        /// Number of approval stages read at start-up: 2 adds the consultant step between Draft and
        /// final approval, and any other value lets a draft be approved directly.
        /// </summary>
        private int _stages = 1;
        /// <summary>
        /// Currency code cached by Words on first use; an empty string means it has not been read
        /// yet.
        /// </summary>
        private string _cur = "";
        /// <summary>
        /// Returns the Arabic text when _language is 0 and the English text otherwise.
        /// </summary>
        private string L(string ar, string en) => _language == 0 ? ar : en;

        /// <summary>
        /// Appends one summary tile to wrapSummary, with the caption above the amount formatted
        /// "N2"; big enlarges the value font and is used for the net due card.
        /// </summary>
        private void AddCard(string ar, string en, decimal v, string color, bool big = false)
        {
            // The background follows the dark or light mode, and only the 3-pixel bottom border
            // carries the accent colour.
            var card = new Border { Background = ContractUi.TB(_isDarkMode ? "#273548" : "#F8FAFC"), BorderBrush = ContractUi.TB(color), BorderThickness = new Thickness(0, 0, 0, 3), CornerRadius = new CornerRadius(8), Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(0, 0, 8, 6) };
            var sp = new StackPanel();
            sp.Children.Add(new TextBlock { Text = L(ar, en), FontSize = 11, Foreground = ContractUi.TB(_isDarkMode ? "#94A3B8" : "#64748B") });
            // A left-to-right flow keeps the digits and minus sign in reading order even when the
            // page itself is right-to-left.
            sp.Children.Add(new TextBlock { Text = v.ToString("N2", Inv), FontSize = big ? 19 : 15, FontWeight = FontWeights.Bold, Foreground = ContractUi.TB(color), FlowDirection = FlowDirection.LeftToRight, HorizontalAlignment = HorizontalAlignment.Left });
            card.Child = sp;
            wrapSummary.Children.Add(card);
        }

        /// <summary>
        /// Short forwarder to ContractSchema so the SQL strings below stay compact.
        /// </summary>
        private static string S(string v) => Work_Hub.Services.ContractSchema.S(v);
        /// <summary>
        /// Short forwarder to ContractSchema used for every decimal written into SQL text on this
        /// page.
        /// </summary>
        private static string Dec(decimal v) => Work_Hub.Services.ContractSchema.Dec(v);

        public ProgressClaimsPage()
        {
            // InitializeComponent can raise selection and change events from XAML defaults;
            // _loading keeps the handlers from acting before the fields below are set.
            _loading = true;
            InitializeComponent();
            _loading = false;
            // When access is denied the constructor stops here, so no grid sources are bound and
            // no contract is loaded.
            if (!Services.PermissionGate.RequireAccess(this, "projects", FEATURE)) return;
            // Deferred to the Loaded event, when the page's buttons are part of the loaded tree.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Runs before the approval stage count is read and before any claim query on the page.
            ContractSchema.EnsureLocal();
            _stages = ContractSchema.ApprovalStages();
            // The sync service is optional: without a connection string, or if construction
            // throws, _syncService stays null and is passed as null to every Push,
            // CreateReceivable and SoftDelete call.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            dgClaims.ItemsSource = _claims;
            dgLines.ItemsSource = _lines;
            // The codes "Interim" and "Final" are what IsFinal and Save compare against; only the
            // display names are translated.
            cmbType.ItemsSource = new List<LookupOption> {
                new() { Code = "Interim", Name = L("جاري", "Interim") },
                new() { Code = "Final", Name = L("ختامي", "Final") }};
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // The consultant approval button exists only in two-stage mode; SetButtons also gates
            // its IsEnabled on _stages.
            btnConsult.Visibility = _stages == 2 ? Visibility.Visible : Visibility.Collapsed;
            // LoadContracts changes the combo selection after clearing _loading, which fires
            // CmbContract_SelectionChanged and so loads the pending contract's claims.
            LoadContracts(PendingContract);
            PendingContract = "";
        }

        /// <summary>
        /// Binds the contract list and then selects either the requested code or the first
        /// contract; the selection is set after _loading is cleared so that the change handler
        /// loads the contract.
        /// </summary>
        private void LoadContracts(string select)
        {
            _loading = true;
            var opts = ContractData.Options(_language);
            cmbContract.ItemsSource = opts;
            // Attached after the items source is set so the search works over the freshly loaded
            // options.
            ComboSearch.Attach(cmbContract);
            _loading = false;
            if (!string.IsNullOrEmpty(select)) cmbContract.SelectedValue = select;
            else if (opts.Count > 0) cmbContract.SelectedIndex = 0;
            else { SetContract(null); UpdateStatus(L("لا توجد عقود — أنشئ العقد بالترسية من «تحليل سعر المناقصة»", "No contracts — award a quote from \"Tender Price Analysis\""), true); }
        }

        /// <summary>
        /// Ignored while the list is being rebuilt; otherwise the chosen contract is read fresh
        /// from the database, and a null selection is passed on as "".
        /// </summary>
        private void CmbContract_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_loading) return;
            SetContract(ContractData.Load((cmbContract.SelectedValue ?? "").ToString()!));
        }

        /// <summary>
        /// Re-reads the contract and its claims and keeps the current claim selected by its code
        /// when that claim still exists.
        /// </summary>
        private void BtnReload_Click(object s, RoutedEventArgs e)
        {
            var code = _c?.Code ?? "";
            var keep = _claim?.Code ?? "";
            SetContract(ContractData.Load(code), keep);
        }

        /// <summary>
        /// Shows the contract header line and reloads its claims; selectClaim picks a claim by
        /// code, and an empty string picks the newest claim.
        /// </summary>
        private void SetContract(ContractInfo? c, string selectClaim = "")
        {
            _c = c;
            // RetentionPct is a fraction, so 0.05 shows as "5%"; any discount mode other than
            // "proportional" is shown as applied in the final claim.
            txtContractInfo.Text = c == null ? "" : L(
                $"صافي العقد المعدّل: {c.RevisedValue:N2} | المقدم: {c.Advance:N2} | المحتجز: {c.RetentionPct * 100:0.##}% | الخصم: {c.Discount:N2} ({(c.DiscountMode == "proportional" ? "نسبي" : "في الختامي")}) | {StatusName(c.Status)}",
                $"Revised net: {c.RevisedValue:N2} | Advance: {c.Advance:N2} | Retention: {c.RetentionPct * 100:0.##}% | Discount: {c.Discount:N2} ({(c.DiscountMode == "proportional" ? "proportional" : "in final")}) | {c.Status}");
            LoadClaims(selectClaim);
        }

        /// <summary>
        /// Any status other than Completed, Closed or Suspended, including an empty one, is shown
        /// as active.
        /// </summary>
        private string StatusName(string s) => s == "Completed" ? L("منتهي", "Completed") : s == "Closed" ? L("مغلق", "Closed") : s == "Suspended" ? L("موقوف", "Suspended") : L("ساري", "Active");
        /// <summary>
        /// Unknown or empty claim statuses are shown as a draft.
        /// </summary>
        private string ClaimStatus(string s) => s == "Approved" ? L("✅ معتمد", "✅ Approved") : s == "ConsultApproved" ? L("🟣 معتمد من الاستشاري", "🟣 Consultant approved") : s == "Rejected" ? L("❌ مرفوض", "❌ Rejected") : L("📝 مسودة", "📝 Draft");

        private void LoadClaims(string select)
        {
            // Clears every piece of per-claim state before querying, so a failed query leaves an
            // empty form and grid rather than lines from the previous claim.
            _claims.Clear(); _lines.Clear(); _claim = null; _isNewDraft = false; ClearForm();
            if (_c == null) { SetButtons(); return; }
            try
            {
                // Soft-deleted claims are skipped, and the newest claim number comes first.
                var dt = DatabaseHelper.ExecuteQuery("SELECT * FROM project_claims WHERE contract_code = N'" + ContractSchema.S(_c.Code) + "' AND ISNULL(is_deleted,0)=0 ORDER BY claim_no DESC");
                foreach (DataRow r in dt.Rows)
                {
                    var st = ContractSchema.T(r["claim_status"]);
                    var typ = ContractSchema.T(r["claim_type"]);
                    var rcv = ContractSchema.T(r["receivable_code"]);
                    // A missing claim_type becomes Interim and a missing status becomes Draft;
                    // StatusD adds "  → " and the receivable code when the claim has one.
                    _claims.Add(new ClaimRow
                    {
                        Code = ContractSchema.T(r["code"]),
                        No = r["claim_no"] == DBNull.Value ? 0 : Convert.ToInt32(r["claim_no"]),
                        Type = typ.Length > 0 ? typ : "Interim", TypeD = typ == "Final" ? L("ختامي", "Final") : L("جاري", "Interim"),
                        Date = ContractSchema.Dt(r["claim_date"]), From = ContractSchema.Dt(r["period_from"]), To = ContractSchema.Dt(r["period_to"]),
                        Cum = ContractSchema.D(r["cum_gross"]), Cur = ContractSchema.D(r["current_gross"]), Net = ContractSchema.D(r["net_due"]),
                        Status = st.Length > 0 ? st : "Draft", Receivable = rcv, StatusD = ClaimStatus(st) + (rcv.Length > 0 ? "  → " + rcv : "")
                    });
                }
                // With no code to select, the first row, which has the highest claim number, is
                // picked. Setting SelectedItem fires DgClaims_SelectionChanged and therefore
                // LoadClaim. An unknown code selects nothing and leaves the form cleared.
                var pick = select.Length > 0 ? _claims.FirstOrDefault(x => x.Code == select) : _claims.FirstOrDefault();
                if (pick != null) dgClaims.SelectedItem = pick;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            // Runs even after a query error, so the buttons match the cleared state.
            SetButtons();
            // With _claim still null and no new draft, this empties the summary cards.
            BuildSummary();
        }

        private void ClearForm()
        {
            // Raised so the field resets below don't trigger Recalc_Changed and rebuild the totals
            // part-way through.
            _loading = true;
            txtClaimNo.Text = "";
            // The defaults for a new claim are an interim claim dated today with its period ending
            // today and no period start.
            cmbType.SelectedValue = "Interim";
            dpDate.SelectedDate = DateTime.Today;
            dpFrom.SelectedDate = null;
            dpTo.SelectedDate = DateTime.Today;
            // Other deductions reset to "0" so Calc reads a number rather than blank text.
            txtOther.Text = "0"; txtOtherNote.Text = ""; txtNotes.Text = "";
            txtClaimStatus.Text = ""; txtRecordsCount.Text = "";
            _loading = false;
        }

        private void DgClaims_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, such as the one BtnNew_Click sets, is ignored so that the new
            // draft's form is not overwritten.
            if (dgClaims.SelectedItem is not ClaimRow c) return;
            LoadClaim(c);
        }

        private void LoadClaim(ClaimRow c)
        {
            // Fills the form and line grid for one claim, marking it as the current saved claim
            // and leaving new-draft mode.
            if (_c == null) return;
            _claim = c; _isNewDraft = false;
            _loading = true;
            try
            {
                // Rows[0] throws when the claim row no longer exists; the catch below shows the
                // message in the status bar.
                var r = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM project_claims WHERE code = N'" + ContractSchema.S(c.Code) + "'").Rows[0];
                txtClaimNo.Text = c.No.ToString(Inv);
                cmbType.SelectedValue = c.Type;
                dpDate.SelectedDate = c.Date;
                dpFrom.SelectedDate = c.From;
                dpTo.SelectedDate = c.To;
                // "0.##" trims trailing zeros, e.g. 150.50 shows as "150.5" and 0 as "0".
                txtOther.Text = ContractSchema.D(r["other_deductions"]).ToString("0.##", Inv);
                txtOtherNote.Text = ContractSchema.T(r["other_ded_note"]);
                txtNotes.Text = ContractSchema.T(r["notes"]);
                var apBy = ContractSchema.T(r["approved_by"]);
                var cyBy = ContractSchema.T(r["consult_by"]);
                // The status line combines the status, the approver with the approval date, the
                // consultant's name (left out once the claim is finally approved) and the
                // receivable code.
                txtClaimStatus.Text = ClaimStatus(c.Status)
                                      + (apBy.Length > 0 ? L(" — ", " — ") + apBy + " " + (ContractSchema.Dt(r["approved_date"])?.ToString("yyyy-MM-dd")) : "")
                                      + (cyBy.Length > 0 && c.Status != "Approved" ? " — " + cyBy : "")
                                      + (c.Receivable.Length > 0 ? L(" | المستحق " + c.Receivable, " | receivable " + c.Receivable) : "");

                // lines: committed unless the claim is a draft (then live from the BOQ/progress)
                _lines.Clear();
                // A LEFT JOIN keeps lines whose contract item no longer exists; they load with an
                // empty description, unit and section.
                var dt = DatabaseHelper.ExecuteQuery("SELECT l.*, b.section_no, b.section_name, b.item_desc, b.unit_text, b.is_lump_sum, b.drawing_ref, b.revised_qty, b.unit_rate AS brate\n                    FROM project_claim_lines l LEFT JOIN contract_boq_items b ON b.code = l.item_code\n                    WHERE l.claim_code = N'" + ContractSchema.S(c.Code) + "' AND ISNULL(l.is_deleted,0)=0 ORDER BY ISNULL(l.sort_order,0), l.Id");
                // The draft flag decides whether quantities, rates and previous values come from
                // the live contract data or from the claim's own stored line values.
                var draft = c.Status == "Draft";
                // For a draft, previous quantities and amounts come from
                // ContractData.LastApprovedLines keyed by item code, with this claim's own code
                // passed in; for other statuses prev stays null.
                var prev = draft ? ContractData.LastApprovedLines(_c.Code, c.Code) : null;
                foreach (DataRow lr in dt.Rows)
                {
                    var icode = ContractSchema.T(lr["item_code"]);
                    var row = new ClaimLineRow
                    {
                        Code = ContractSchema.T(lr["code"]), ItemCode = icode,
                        Sort = lr["sort_order"] == DBNull.Value ? 0 : Convert.ToInt32(lr["sort_order"]),
                        SectionNo = lr["section_no"] == DBNull.Value ? 0 : Convert.ToInt32(lr["section_no"]), Section = ContractSchema.T(lr["section_name"]),
                        Desc = ContractSchema.T(lr["item_desc"]) + (ContractSchema.T(lr["drawing_ref"]).Length > 0 ? " [" + ContractSchema.T(lr["drawing_ref"]) + "]" : ""),
                        Unit = ContractSchema.T(lr["unit_text"]), LumpSum = ContractSchema.B(lr["is_lump_sum"]),
                        ContractQty = draft ? ContractSchema.D(lr["revised_qty"]) : ContractSchema.D(lr["contract_qty"]),
                        Rate = draft ? ContractSchema.D(lr["brate"]) : ContractSchema.D(lr["unit_rate"]),
                        PrevQty = draft && prev != null ? (prev.TryGetValue(icode, out var p) ? p.qty : 0m) : ContractSchema.D(lr["prev_qty"]),
                        PrevAmt = draft && prev != null ? (prev.TryGetValue(icode, out var p2) ? p2.amt : 0m) : ContractSchema.D(lr["prev_amount"]),
                        CumQty = ContractSchema.D(lr["cum_qty"])
                    };
                    // Hooked only after the initializer has set the values, and _loading is also
                    // true here, so loading raises no summary rebuilds.
                    row.PropertyChanged += Line_Changed;
                    _lines.Add(row);
                }
                // Only drafts pick up contract items added after the claim was saved.
                if (draft) AddMissingItems();
                // Refreshes the Executed column against the period end the form now shows.
                FillExecuted();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            finally { _loading = false; }
            // Runs after finally, so the buttons reflect the loaded claim even when loading failed
            // part-way.
            SetButtons();
            BuildSummary();
        }

        /// <summary>bring in any contract item not yet in the draft (newly added quote/BOQ items)</summary>
        private void AddMissingItems()
        {
            // Adds a line for each contract item not yet in _lines; item codes are compared
            // case-insensitively.
            if (_c == null) return;
            var have = new HashSet<string>(_lines.Select(l => l.ItemCode), StringComparer.OrdinalIgnoreCase);
            // For a new draft _claim is null, so "" is passed as the claim code.
            var prev = ContractData.LastApprovedLines(_c.Code, _claim?.Code ?? "");
            var dt = DatabaseHelper.ExecuteQuery("SELECT * FROM contract_boq_items WHERE contract_code = N'" + ContractSchema.S(_c.Code) + "' AND ISNULL(is_deleted,0)=0\n                ORDER BY ISNULL(section_no,0), ISNULL(sort_order,0), Id");
            // New lines are numbered after the highest existing sort value, e.g. a maximum of 12
            // gives 13, 14 and so on, or 1 upward when the grid is empty.
            var sort = _lines.Count == 0 ? 0 : _lines.Max(l => l.Sort);
            foreach (DataRow b in dt.Rows)
            {
                var icode = ContractSchema.T(b["code"]);
                if (have.Contains(icode)) continue;
                var q = ContractSchema.D(b["revised_qty"]);
                var had = prev.TryGetValue(icode, out var pv);
                // Items with a zero revised quantity are skipped unless an earlier approved claim
                // already claimed them, in which case they stay so that the earlier claim still
                // shows.
                if (q == 0 && !had) continue;
                var row = new ClaimLineRow
                {
                    ItemCode = icode, Sort = ++sort,
                    SectionNo = b["section_no"] == DBNull.Value ? 0 : Convert.ToInt32(b["section_no"]), Section = ContractSchema.T(b["section_name"]),
                    Desc = ContractSchema.T(b["item_desc"]) + (ContractSchema.T(b["drawing_ref"]).Length > 0 ? " [" + ContractSchema.T(b["drawing_ref"]) + "]" : ""),
                    Unit = ContractSchema.T(b["unit_text"]), LumpSum = ContractSchema.B(b["is_lump_sum"]),
                    ContractQty = q, Rate = ContractSchema.D(b["unit_rate"]),
                    PrevQty = had ? pv.qty : 0, PrevAmt = had ? pv.amt : 0
                };
                // A newly added item starts with its cumulative quantity equal to the previously
                // claimed quantity.
                row.CumQty = row.PrevQty;
                row.PropertyChanged += Line_Changed;
                _lines.Add(row);
            }
        }

        /// <summary>fills the Executed column from work_progress_items up to the claim period end</summary>
        private void FillExecuted()
        {
            // Each line's Exec is set to the executed quantity from ContractData.Executed up to
            // the period end, or 0 for an item with no recorded progress; RaiseExec then refreshes
            // that value in the grid.
            if (_c == null) return;
            var ex = ContractData.Executed(_c.Code, dpTo.SelectedDate);
            foreach (var l in _lines)
            {
                l.Exec = ex.TryGetValue(l.ItemCode, out var q) ? q : 0;
                l.RaiseExec();
            }
        }

        /// <summary>
        /// Only an unsaved new draft or a saved claim in Draft status is editable; ConsultApproved,
        /// Approved and Rejected claims are read-only.
        /// </summary>
        private bool Editable => _c != null && (_isNewDraft || (_claim != null && _claim.Status == "Draft"));

        private void SetButtons()
        {
            // New claims can only be started on an Active contract.
            var active = _c != null && _c.Status == "Active";
            var st = _claim?.Status ?? (_isNewDraft ? "Draft" : "");
            // Allows one open claim per contract: New stays disabled while any claim is Draft or
            // ConsultApproved.
            var hasOpen = _claims.Any(x => x.Status == "Draft" || x.Status == "ConsultApproved");
            btnNew.IsEnabled = active && !hasOpen && !_isNewDraft;
            btnPull.IsEnabled = Editable;
            btnSave.IsEnabled = Editable;
            // Consultant approval needs two stages and a saved draft.
            btnConsult.IsEnabled = _stages == 2 && !_isNewDraft && st == "Draft";
            // Final approval needs ConsultApproved in two-stage mode and Draft otherwise.
            btnApprove.IsEnabled = !_isNewDraft && (_stages == 2 ? st == "ConsultApproved" : st == "Draft");
            btnReject.IsEnabled = !_isNewDraft && (st == "Draft" || st == "ConsultApproved");
            // An approved claim can be un-approved only when it is the newest approved claim (the
            // list is newest first) and no later claim exists that is not rejected. For example,
            // with claim 3 as a Draft and claim 2 Approved, claim 2 stays locked until claim 3 is
            // rejected or deleted.
            var lastApproved = _claim != null && st == "Approved" && _claim.Code == _claims.FirstOrDefault(x => x.Status == "Approved")?.Code
                               && !_claims.Any(x => x.No > _claim.No && x.Status != "Rejected");
            btnUnapprove.IsEnabled = (st == "ConsultApproved") || lastApproved;
            // Unsaved drafts, saved drafts and rejected claims can be deleted.
            btnDelete.IsEnabled = _isNewDraft || st == "Draft" || st == "Rejected";
            dgLines.IsReadOnly = !Editable;
            // The header fields follow the same Editable rule as the grid.
            foreach (var f in new FrameworkElement[] { cmbType, dpDate, dpFrom, dpTo, txtOther, txtOtherNote, txtNotes })
                f.IsEnabled = Editable;
            txtRecordsCount.Text = _lines.Count > 0 ? L($"{_lines.Count} بند", $"{_lines.Count} items") : "";
        }

        /// <summary>
        /// Reads the type combo, not the saved claim, so an unsaved change of type already affects
        /// the deductions.
        /// </summary>
        private bool IsFinal => (cmbType.SelectedValue ?? "").ToString() == "Final";

        /// <summary>live totals from the grid + contract values</summary>
        private (decimal cum, decimal prevG, decimal cur, decimal adv, decimal ret, decimal disc, decimal other, decimal net) Calc()
        {
            // cum is the sum of each line's cumulative amount across the grid.
            var cum = _lines.Sum(l => l.CumAmt);
            // The approved totals exclude the current claim's code, so prevG is what earlier
            // approved claims have already certified.
            var apv = _c == null ? new ApprovedTotals() : ContractData.Approved(_c.Code, _claim?.Code ?? "");
            var prevG = apv.CumGross;
            // An approved claim returns the figures stored when it was saved rather than
            // recomputing them from current contract data.
            if (_claim != null && _claim.Status == "Approved" && !_isNewDraft)
            {
                var r = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM project_claims WHERE code = N'" + ContractSchema.S(_claim.Code) + "'").Rows[0];
                return (ContractSchema.D(r["cum_gross"]), ContractSchema.D(r["prev_gross"]), ContractSchema.D(r["current_gross"]),
                        ContractSchema.D(r["advance_recovery"]), ContractSchema.D(r["retention_amount"]),
                        ContractSchema.D(r["discount_applied"]), ContractSchema.D(r["other_deductions"]), ContractSchema.D(r["net_due"]));
            }
            // This claim's gross is the difference between the two: for example, 500,000
            // cumulative minus 320,000 previous gives 180,000.
            var cur = cum - prevG;
            // Advance recovery, retention and discount come from ContractData.Deductions, which is
            // given the contract, the approved totals, this claim's gross and the final flag.
            var d = _c == null ? (adv: 0m, ret: 0m, disc: 0m) : ContractData.Deductions(_c, apv, cur, IsFinal);
            // Other deductions are read from the text box at the time of each calculation.
            var other = ContractSchema.Num(txtOther.Text);
            // net = cur − adv − ret − disc − other; for example, 180,000 − 18,000 − 9,000 − 0 −
            // 1,000 gives 152,000.
            return (cum, prevG, cur, d.adv, d.ret, d.disc, other, cur - d.adv - d.ret - d.disc - other);
        }

        private void BuildSummary()
        {
            // The cards and words are cleared first, so an early return leaves an empty summary.
            wrapSummary.Children.Clear();
            txtWords.Text = "";
            // && binds tighter than ||, so this returns when there is no contract, or when there
            // is neither a selected claim nor a new draft.
            if (_c == null || _claim == null && !_isNewDraft) return;
            var k = Calc();
            AddCard("الأعمال تراكمياً", "Work to date", k.cum, "#0EA5E9");
            AddCard("− المستخلصات السابقة", "− Previous", k.prevG, "#64748B");
            AddCard("= أعمال هذا المستخلص", "= This claim", k.cur, "#1D4ED8");
            AddCard("− استرداد المقدم", "− Advance recovery", k.adv, "#6366F1");
            AddCard("− المحتجز", "− Retention", k.ret, "#B45309");
            AddCard("− خصم العقد", "− Contract discount", k.disc, "#F59E0B");
            AddCard("− خصومات أخرى", "− Other deductions", k.other, "#DC2626");
            // The net card turns red when the net is negative and is drawn larger than the others.
            AddCard("= الصافي المستحق", "= Net due", k.net, k.net < 0 ? "#DC2626" : "#16A34A", true);
            // A zero net leaves the words blank; Words converts the absolute value, so a negative
            // net is written out as its magnitude.
            if (k.net != 0) txtWords.Text = L("الصافي كتابةً: ", "Net in words: ") + Words(k.net);
            var over = _lines.Count(l => l.Over);
            // The over-quantity warning is shown only while the claim can still be edited.
            if (over > 0 && Editable) UpdateStatus(L($"⚠️ {over} بند تجاوز كمية العقد (بالأحمر)", $"⚠️ {over} item(s) exceed the contract quantity (red)"), false);
        }

        /// <summary>
        /// Spells an amount in the page language with two decimals, using currency names for the
        /// cached currency code; any failure yields "".
        /// </summary>
        private string Words(decimal amount)
        {
            try
            {
                // Read once from the most recent regional_settings row, and "QAR" is used when the
                // column or the query result is null.
                if (_cur.Length == 0) _cur = DatabaseHelper.ExecuteScalar<string>("SELECT TOP 1 ISNULL(currency_code, N'QAR') FROM regional_settings ORDER BY Id DESC") ?? "QAR";
                var nm = AmountInWords.NamesFor(_cur, "", "");
                return _language == 0 ? AmountInWords.Arabic(Math.Abs(amount), 2, nm) : AmountInWords.English(Math.Abs(amount), 2, nm);
            }
            catch { return ""; }
        }

        private void Line_Changed(object? sender, PropertyChangedEventArgs e)
        {
            // Ignored during loads and pulls, which rebuild the summary once when they finish.
            if (_loading) return;
            // Only the cumulative-amount display property triggers a rebuild, so one cell edit
            // recomputes once rather than once per raised property.
            if (e.PropertyName == nameof(ClaimLineRow.CumAmtD)) BuildSummary();
        }

        private void Recalc_Changed(object? sender, RoutedEventArgs e)
        {
            // Rebuilds the totals when a routed change event fires, unless fields are being filled
            // from code.
            if (!_loading) BuildSummary();
        }

        private void DgLines_CellEditEnding(object? sender, DataGridCellEditEndingEventArgs e)
        {
            // CellEditEnding fires before the edited value reaches the row; posting at Background
            // priority lets the edit finish first, so BuildSummary sees the new value.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Commit errors are swallowed so that the totals are still rebuilt.
                try { dgLines.CommitEdit(DataGridEditingUnit.Row, true); } catch { }
                BuildSummary();
            }), DispatcherPriority.Background);
        }

        // ================================================================ Actions

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // The checks run in order (contract, add permission, contract status, open claims,
            // approved final) and each one stops with a message.
            if (_c == null) return;
            if (!Services.PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            if (_c.Status != "Active") { msgs.Show(L("العقد غير ساري — لا يمكن إضافة مستخلص", "The contract is not active")); return; }
            if (_claims.Any(x => x.Status == "Draft" || x.Status == "ConsultApproved"))
            { msgs.Show(L("يوجد مستخلص مفتوح لم يُعتمد بعد — اعتمده أو ارفضه أولاً", "An open claim exists — approve or reject it first")); return; }
            // Totals across the whole contract; once a final claim has been approved, no further
            // claims can be started.
            var apv = ContractData.Approved(_c.Code);
            if (apv.HasFinal) { msgs.Show(L("تم اعتماد المستخلص الختامي لهذا العقد", "The final claim of this contract is already approved")); return; }

            // Switches to new-draft mode before clearing the selection, and
            // DgClaims_SelectionChanged ignores the resulting null.
            _claim = null; _isNewDraft = true;
            dgClaims.SelectedItem = null;
            _loading = true;
            ClearForm();
            // The next number is the highest existing one plus one, rejected claims included, e.g.
            // claims 1–3 give 4; the first claim gets 1.
            int no = _claims.Count == 0 ? 1 : _claims.Max(x => x.No) + 1;
            txtClaimNo.Text = no.ToString(Inv);
            // The period starts the day after the newest approved claim's end. When there is no
            // approved claim, or its end is empty, it falls back to the contract start and then to
            // the contract date.
            dpFrom.SelectedDate = _claims.Where(x => x.Status == "Approved").Select(x => x.To).FirstOrDefault()?.AddDays(1)
                                  ?? _c.Start ?? _c.ContractDate;
            txtClaimStatus.Text = L("📝 مسودة جديدة (غير محفوظة)", "📝 New draft (not saved)");
            _lines.Clear();
            _loading = false;
            // _lines is empty here, so every contract item with a quantity or an earlier claim is
            // added, each with its cumulative quantity equal to its previous one.
            AddMissingItems();
            FillExecuted();
            SetButtons();
            BuildSummary();
            UpdateStatus(L("مستخلص جديد — اسحب الكميات من المنفّذ أو اكتب التراكمي لكل بند ثم احفظ",
                "New claim — pull quantities from progress or type the cumulative per item, then save"), true);
        }

        /// <summary>copies executed quantities (up to the period end) into the cumulative column</summary>
        private void BtnPull_Click(object s, RoutedEventArgs e)
        {
            // Works only on an editable claim.
            if (_c == null || !Editable) return;
            // Executed quantities are re-read first, so a changed period end is taken into
            // account.
            FillExecuted();
            int n = 0;
            // Suppresses Line_Changed for each assignment; the single BuildSummary below covers
            // the whole batch.
            _loading = true;
            try
            {
                // Lump-sum items are not pulled and are left for manual entry.
                foreach (var l in _lines.Where(x => !x.LumpSum))
                {
                    // The cumulative quantity never drops below the previous one and ignores
                    // negative executed values: previous 40 and executed 35 gives 40, while
                    // previous 40 and executed 55 gives 55.
                    var v = Math.Max(l.PrevQty, Math.Max(0, l.Exec));
                    if (v != l.CumQty) { l.CumQty = v; n++; }
                }
            }
            finally { _loading = false; }
            BuildSummary();
            // The status shows as a success only when at least one line changed.
            UpdateStatus(n > 0 ? L($"✅ تم تحديث {n} بند من «تقدم الأعمال» حتى {dpTo.SelectedDate:yyyy-MM-dd}", $"✅ {n} item(s) updated from work progress up to {dpTo.SelectedDate:yyyy-MM-dd}")
                               : L("لا توجد كميات منفّذة جديدة مربوطة ببنود العقد (اربط سجلات «تقدم الأعمال» ببند العقد)", "No new executed quantities linked to contract items (link Work Progress records to the contract item)"), n > 0);
        }

        private void BtnSave_Click(object s, RoutedEventArgs e) => Save();

        /// <summary>validates and commits; false when validation blocked it</summary>
        private bool Save()
        {
            // Returns false for guard or validation stops and for errors, which callers use to
            // abort approval.
            if (_c == null || !Editable) return false;
            // Captured before the flag is cleared further down, so both the permission choice and
            // the sync use the state at entry.
            var newRow = _isNewDraft;
            // Creating a claim needs add permission, and changing a saved one needs edit
            // permission.
            if (newRow ? !Services.PermissionGate.CanAddScreen("projects", FEATURE) : !Services.PermissionGate.CanEditScreen("projects", FEATURE))
            { msgs.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return false; }
            // Commits any cell still being edited, so a value just typed is saved.
            try { dgLines.CommitEdit(DataGridEditingUnit.Row, true); } catch { }
            if (dpFrom.SelectedDate != null && dpTo.SelectedDate != null && dpTo.SelectedDate < dpFrom.SelectedDate)
            { msgs.Show(L("نهاية الفترة قبل بدايتها", "Period end is before its start")); return false; }
            // Blank other deductions are accepted; non-blank text must evaluate through
            // TenderFormula.TryEval.
            if (TenderFormula.TryEval(txtOther.Text) == null && txtOther.Text.Trim().Length > 0)
            { msgs.Show(L("قيمة الخصومات الأخرى غير صحيحة", "Invalid other deductions")); return false; }
            try
            {
                // The totals are computed once and written to both the insert and the update.
                var k = Calc();
                var type = IsFinal ? "Final" : "Interim";
                // Header columns shared by the update branch; the insert lists the same values
                // itself.
                var fields = $"claim_type=N'{type}', claim_date={ContractSchema.DateSql(dpDate.SelectedDate)}, period_from={ContractSchema.DateSql(dpFrom.SelectedDate)}, period_to={ContractSchema.DateSql(dpTo.SelectedDate)},\n                    cum_gross={Dec(k.cum)}, prev_gross={Dec(k.prevG)}, current_gross={Dec(k.cur)}, advance_recovery={Dec(k.adv)}, retention_amount={Dec(k.ret)}, discount_applied={Dec(k.disc)},\n                    other_deductions={Dec(k.other)}, other_ded_note=N'{S(txtOtherNote.Text.Trim())}', net_due={Dec(k.net)}, notes=N'{S(txtNotes.Text.Trim())}'";

                string cl;
                if (newRow)
                {
                    // The claim number comes from the text box, falling back to 1 when the text
                    // isn't an integer.
                    int no = int.TryParse(txtClaimNo.Text, out var nn) ? nn : 1;
                    // GenerateSequentialCode supplies @code for the insert with the "CLM-" prefix
                    // and returns the code it used; an empty result means no row was created.
                    cl = DatabaseHelper.GenerateSequentialCode("project_claims", "code", "CLM-", 4, $@"INSERT INTO project_claims
                        (code, contract_code, project_code, claim_no, claim_type, claim_date, period_from, period_to, cum_gross, prev_gross, current_gross, advance_recovery,
                         retention_amount, discount_applied, other_deductions, other_ded_note, net_due, claim_status, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{S(_c.Code)}', N'{S(_c.Project)}', {no}, N'{type}', {ContractSchema.DateSql(dpDate.SelectedDate)}, {ContractSchema.DateSql(dpFrom.SelectedDate)},
                         {ContractSchema.DateSql(dpTo.SelectedDate)}, {Dec(k.cum)}, {Dec(k.prevG)}, {Dec(k.cur)}, {Dec(k.adv)}, {Dec(k.ret)}, {Dec(k.disc)}, {Dec(k.other)}, N'{S(txtOtherNote.Text.Trim())}',
                         {Dec(k.net)}, N'Draft', N'{S(txtNotes.Text.Trim())}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Environment.MachineName)}')", 0);
                    if (string.IsNullOrEmpty(cl)) throw new Exception(L("تعذّر إنشاء المستخلص", "Could not create the claim"));
                    _isNewDraft = false;
                    _claim = new ClaimRow { Code = cl, No = no, Type = type, Status = "Draft", Receivable = "" };
                }
                else
                {
                    cl = _claim!.Code;
                    DatabaseHelper.ExecuteNonQuery($"UPDATE project_claims SET {fields}, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{S(cl)}'");
                }
                // The header is synced before the lines are written, so it exists even if the line
                // batch fails.
                ContractSchema.Push(_syncService, "project_claims", cl, newRow);

                // lines: full replace
                var sb = new System.Text.StringBuilder();
                // With XACT_ABORT on and a single transaction, a failing statement rolls back the
                // whole batch, so all the line changes land together or none do.
                sb.AppendLine("SET XACT_ABORT ON; BEGIN TRAN;");
                var pushLines = new List<(string code, bool isNew)>();
                // Counts all of the claim's line rows, soft-deleted ones included, so new line
                // codes follow the existing ones: with 5 rows, the next new line is cl + "-006".
                int lc = DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(1) FROM project_claim_lines WHERE claim_code = N'" + S(cl) + "'");
                int n = 0;
                // Sort order is rewritten 1, 2, 3 and so on in section order and then display
                // order.
                foreach (var l in _lines.OrderBy(x => x.SectionNo).ThenBy(x => x.Sort))
                {
                    n++;
                    var vals = $@"claim_code=N'{S(cl)}', contract_code=N'{S(_c.Code)}', item_code=N'{S(l.ItemCode)}', sort_order={n}, contract_qty={Dec(l.ContractQty)}, unit_rate={Dec(l.Rate)},
                        prev_qty={Dec(l.PrevQty)}, current_qty={Dec(l.CurQty)}, cum_qty={Dec(l.CumQty)}, prev_amount={Dec(l.PrevAmt)}, current_amount={Dec(l.CurAmt)}, cum_amount={Dec(l.CumAmt)}";
                    // Lines without a code have never been saved and are inserted; the rest are
                    // updated in place.
                    if (l.Code.Length == 0)
                    {
                        l.Code = cl + "-" + (++lc).ToString("000");
                        sb.AppendLine($@"INSERT INTO project_claim_lines (code, claim_code, contract_code, item_code, sort_order, contract_qty, unit_rate, prev_qty, current_qty, cum_qty,
                            prev_amount, current_amount, cum_amount, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                            VALUES (N'{S(l.Code)}', N'{S(cl)}', N'{S(_c.Code)}', N'{S(l.ItemCode)}', {n}, {Dec(l.ContractQty)}, {Dec(l.Rate)}, {Dec(l.PrevQty)}, {Dec(l.CurQty)}, {Dec(l.CumQty)},
                            {Dec(l.PrevAmt)}, {Dec(l.CurAmt)}, {Dec(l.CumAmt)}, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Environment.MachineName)}');");
                        pushLines.Add((l.Code, true));
                    }
                    else
                    {
                        sb.AppendLine($"UPDATE project_claim_lines SET {vals}, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{S(l.Code)}';");
                        pushLines.Add((l.Code, false));
                    }
                }
                sb.AppendLine("COMMIT;");
                try { DatabaseHelper.ExecuteNonQuery(sb.ToString()); }
                catch
                {
                    // When the batch fails, the codes just assigned to new lines are cleared so a
                    // retry inserts them again rather than updating rows that were never written.
                    foreach (var l in _lines) if (pushLines.Contains((l.Code, true))) l.Code = "";
                    throw;
                }
                // Lines are synced only after the transaction has committed.
                foreach (var (code, isNew) in pushLines) ContractSchema.Push(_syncService, "project_claim_lines", code, isNew);

                // Cleared again because the insert branch is the only one that reset it.
                _isNewDraft = false;
                // Reloading shows the stored values and reselects the claim by code, which
                // replaces _claim with the reloaded row.
                LoadClaims(cl);
                UpdateStatus(L($"✅ تم حفظ المستخلص {cl} — الصافي {k.net:N2}", $"✅ Claim {cl} saved — net {k.net:N2}"), true);
                return true;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); msgs.Show("❌ " + ex.Message); return false; }
        }

        /// <summary>confirms items that exceed the contract quantity; false = cancelled</summary>
        private bool CheckOver()
        {
            // Returns true when no line exceeds its contract quantity; otherwise it lists at most
            // 8 offending items as "• description: cumulative / contract" and returns the user's
            // answer.
            var over = _lines.Where(l => l.Over).ToList();
            if (over.Count == 0) return true;
            var lst = string.Join("\n", over.Take(8).Select(l => $"• {l.Desc}: {l.CumQty:N2} / {l.ContractQty:N2}"));
            return msk_ask.Show(L($"⚠️ {over.Count} بند تجاوز كمية العقد:\n{lst}\n\nالمتابعة؟ (يفضّل أمر تغيير يرفع الكمية)",
                                  $"⚠️ {over.Count} item(s) exceed the contract quantity:\n{lst}\n\nContinue? (a variation order is preferred)"));
        }

        private void BtnConsult_Click(object s, RoutedEventArgs e)
        {
            // Only a saved draft can be sent for consultant approval.
            if (_claim == null || _claim.Status != "Draft") return;
            if (!Services.PermissionGate.CanEditScreen("projects", FEATURE))
            { msgs.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            // Save reloads the claim list, so from here _claim is the reselected row object rather
            // than the one checked above.
            if (!Save()) return;                      // save + validate first
            if (!CheckOver()) return;
            if (!msk_ask.Show(L($"تسجيل اعتماد الاستشاري للمستخلص #{_claim?.No}؟", $"Record consultant approval for claim #{_claim?.No}?"))) return;
            var code = _claim.Code;
            // Records the consultant's user name and today's date with the status change.
            DatabaseHelper.ExecuteNonQuery($@"UPDATE project_claims SET claim_status=N'ConsultApproved', consult_by=N'{ContractSchema.S(App.UserName ?? "")}', consult_date=CAST(GETDATE() AS DATE),
                modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{ContractSchema.S(code)}'");
            // The claim header is synced after its status changes.
            ContractSchema.Push(_syncService, "project_claims", code, false);
            LoadClaims(code);
            UpdateStatus(L("✅ تم اعتماد الاستشاري — بانتظار الاعتماد النهائي", "✅ Consultant approved — awaiting final approval"), true);
        }

        private void BtnApprove_Click(object s, RoutedEventArgs e)
        {
            if (_c == null || _claim == null) return;
            if (!Services.PermissionGate.CanEditScreen("projects", FEATURE))
            { msgs.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            var st = _claim.Status;
            // The same rule as the Approve button: ConsultApproved in two-stage mode, Draft
            // otherwise.
            if (!(_stages == 2 ? st == "ConsultApproved" : st == "Draft")) return;
            // A draft is saved and checked for excess quantities first; a ConsultApproved claim is
            // read-only and is approved as it stands.
            if (st == "Draft" && !Save()) return;
            if (st == "Draft" && !CheckOver()) return;
            // The totals are taken after the save, because the net shown in the prompts is what
            // the receivable records.
            var k = Calc();
            if (k.net < 0 && !msk_ask.Show(L($"⚠️ الصافي المستحق سالب ({k.net:N2}). اعتماد رغم ذلك؟", $"⚠️ Net due is negative ({k.net:N2}). Approve anyway?"))) return;
            if (!msk_ask.Show(L($"اعتماد المستخلص #{_claim.No} نهائياً بصافي {k.net:N2}؟ سيُنشأ مستحق للتحصيل.",
                                $"Final-approve claim #{_claim.No} with net {k.net:N2}? A receivable will be created."))) return;
            try
            {
                var cl = _claim.Code;
                // The claim counts as final if either its saved type or the combo says so.
                var isFinal = _claim.Type == "Final" || IsFinal;
                var note = L($"مستخلص {(isFinal ? "ختامي" : "جاري")} رقم {_claim.No} - {(_c.ContractNo.Length > 0 ? _c.ContractNo : _c.Code)}",
                             $"{(isFinal ? "Final" : "Interim")} claim No. {_claim.No} - {(_c.ContractNo.Length > 0 ? _c.ContractNo : _c.Code)}");
                // The receivable gets this claim's gross, the retention, a combined deduction of
                // advance, discount and other, and the net, dated by the claim date or today.
                var rb = ContractSchema.CreateReceivable(_syncService, _c.Project, _c.Client, dpDate.SelectedDate ?? DateTime.Today,
                              k.cur, k.ret, k.adv + k.disc + k.other, k.net, note,
                              L("العقد " + _c.Code + " — المستخلص " + cl, "Contract " + _c.Code + " — claim " + cl));
                // The claim update and, for a final claim, the contract completion run as one
                // command; if it fails, the new receivable is soft-deleted before the error is
                // rethrown.
                try { DatabaseHelper.ExecuteNonQuery($@"UPDATE project_claims SET claim_status=N'Approved', approved_by=N'{S(App.UserName ?? "")}', approved_date=CAST(GETDATE() AS DATE),
                    receivable_code=N'{S(rb)}', modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{S(cl)}';
                    {(isFinal ? $"UPDATE project_contracts SET contract_status=N'Completed', modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{S(_c.Code)}';" : "")}"); }
                catch { ContractSchema.SoftDelete(_syncService, "project_receivables", rb); throw; }
                ContractSchema.Push(_syncService, "project_claims", cl, false);
                if (isFinal) ContractSchema.Push(_syncService, "project_contracts", _c.Code, false);
                // Reloading the contract refreshes its status (Completed after a final claim) and
                // reselects the claim.
                SetContract(ContractData.Load(_c.Code), cl);
                UpdateStatus(L("✅ تم اعتماد المستخلص — المستحق " + rb + " جاهز للتحصيل بسند قبض" + (isFinal ? " — العقد منتهي" : ""),
                               "✅ Claim approved — receivable " + rb + " ready for collection" + (isFinal ? " — contract completed" : "")), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); msgs.Show("❌ " + ex.Message); }
        }

        private void BtnReject_Click(object s, RoutedEventArgs e)
        {
            // Only a Draft or ConsultApproved claim can be rejected.
            if (_claim == null || (_claim.Status != "Draft" && _claim.Status != "ConsultApproved")) return;
            if (!Services.PermissionGate.CanEditScreen("projects", FEATURE))
            { msgs.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            // A reason is required; an empty answer cancels the rejection.
            var reason = ContractUi.Ask(Window.GetWindow(this), L("رفض المستخلص", "Reject claim"), L("سبب الرفض:", "Reason:"), "", _language, _isDarkMode);
            if (reason.Length == 0) return;
            var code = _claim.Code;
            // The reason is appended to the notes after " | ", and the result is cut to 1000
            // characters in SQL.
            DatabaseHelper.ExecuteNonQuery($@"UPDATE project_claims SET claim_status=N'Rejected', notes=LEFT(ISNULL(notes,N'') + N' | {S(L("مرفوض: ", "Rejected: ") + reason)}', 1000),
                modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{S(code)}'");
            ContractSchema.Push(_syncService, "project_claims", code, false);
            LoadClaims(code);
        }

        private void BtnUnapprove_Click(object s, RoutedEventArgs e)
        {
            if (_c == null || _claim == null) return;
            // Un-approval uses the delete permission, not the edit permission.
            if (!Services.PermissionGate.CanDeleteScreen("projects", FEATURE))
            { msgs.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            var code = _claim.Code;
            // A ConsultApproved claim simply returns to Draft, with the consultant name and date
            // cleared.
            if (_claim.Status == "ConsultApproved")
            {
                if (!msk_ask.Show(L("إرجاع المستخلص إلى مسودة؟", "Return the claim to draft?"))) return;
                DatabaseHelper.ExecuteNonQuery($"UPDATE project_claims SET claim_status=N'Draft', consult_by=NULL, consult_date=NULL, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{S(code)}'");
                ContractSchema.Push(_syncService, "project_claims", code, false);
                LoadClaims(code);
                return;
            }
            if (_claim.Status != "Approved") return;
            // Blocked as soon as any amount has been collected against the claim's receivable.
            if (_claim.Receivable.Length > 0 && ContractSchema.Collected(_claim.Receivable) > 0)
            { msgs.Show(L("تم التحصيل على المستحق " + _claim.Receivable + " — ألغِ سندات القبض أولاً", "Receivable " + _claim.Receivable + " has collections — cancel the receipt vouchers first")); return; }
            // A final claim stays approved once the contract has a retention release receivable.
            if (_claim.Type == "Final" && _c.RetRcv.Length > 0)
            { msgs.Show(L("تم إنشاء مستحق استرداد المحتجز — لا يمكن إلغاء اعتماد الختامي", "Retention release exists — the final claim cannot be un-approved")); return; }
            // The confirmation names the receivable that will be removed.
            if (!msk_ask.Show(L($"إلغاء اعتماد المستخلص #{_claim.No} وحذف مستحقه {_claim.Receivable}؟", $"Un-approve claim #{_claim.No} and delete its receivable {_claim.Receivable}?"))) return;
            try
            {
                // The receivable is soft-deleted first; then the claim returns to Draft with all
                // approval fields cleared, and a final claim also sets the contract back to
                // Active.
                if (_claim.Receivable.Length > 0) ContractSchema.SoftDelete(_syncService, "project_receivables", _claim.Receivable);
                DatabaseHelper.ExecuteNonQuery($@"UPDATE project_claims SET claim_status=N'Draft', approved_by=NULL, approved_date=NULL, receivable_code=NULL, consult_by=NULL, consult_date=NULL,
                    modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{S(code)}';
                    {(_claim.Type == "Final" ? $"UPDATE project_contracts SET contract_status=N'Active', modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{S(_c.Code)}';" : "")}");
                ContractSchema.Push(_syncService, "project_claims", code, false);
                if (_claim.Type == "Final") ContractSchema.Push(_syncService, "project_contracts", _c.Code, false);
                // Reloading the contract refreshes its status and reselects the claim, now a
                // draft.
                SetContract(ContractData.Load(_c.Code), code);
                UpdateStatus(L("✅ تم إلغاء الاعتماد — المستخلص مسودة", "✅ Un-approved — the claim is a draft again"), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // An unsaved draft has no rows, so discarding it just reloads the list.
            if (_isNewDraft) { _isNewDraft = false; LoadClaims(""); return; }
            // Only Draft or Rejected claims can be deleted.
            if (_claim == null || (_claim.Status != "Draft" && _claim.Status != "Rejected")) return;
            if (!Services.PermissionGate.CanDeleteScreen("projects", FEATURE))
            { msgs.Show(L("❌ ليس لديك صلاحية", "❌ You don't have permission")); return; }
            if (!msk_ask.Show(L($"حذف المستخلص #{_claim.No}؟", $"Delete claim #{_claim.No}?"))) return;
            var code = _claim.Code;
            // The saved line codes are captured before deletion so each one can be synced
            // afterwards.
            var lines = _lines.Where(l => l.Code.Length > 0).Select(l => l.Code).ToList();
            // The lines and the header are soft-deleted in one batch.
            DatabaseHelper.ExecuteNonQuery($@"UPDATE project_claim_lines SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE claim_code=N'{S(code)}';
                UPDATE project_claims SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{S(code)}';");
            foreach (var lc in lines) ContractSchema.Push(_syncService, "project_claim_lines", lc, false);
            ContractSchema.Push(_syncService, "project_claims", code, false);
            LoadClaims("");
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            // Printing works for a saved claim or an unsaved new draft, using the live form
            // values.
            if (_c == null || (_claim == null && !_isNewDraft))
            { UpdateStatus(L("اختر مستخلصاً", "Select a claim"), false); return; }
            try
            {
                // Uses the same totals as the summary cards, including the stored figures for an
                // approved claim.
                var k = Calc();
                var rows = new List<(string[] cells, System.Drawing.Color back)>();
                // group rows under the same section header
                foreach (var grp in _lines.OrderBy(l => l.SectionNo).ThenBy(l => l.Sort).GroupBy(l => l.SectionKey))
                {
                    // The section header row shows that section's total current and cumulative
                    // amounts on a light purple background.
                    rows.Add((new[] { "📂 " + grp.Key, "", "", "", "", "", "", grp.Sum(x => x.CurAmt).ToString("N2", Inv), grp.Sum(x => x.CumAmt).ToString("N2", Inv) }, System.Drawing.Color.FromArgb(237, 233, 254)));
                    foreach (var l in grp)
                        rows.Add((new[] { l.Desc, l.Unit, l.ContractQtyD, l.RateD, l.PrevQtyD, l.CurQtyD, l.CumQty.ToString("N2", Inv), l.CurAmtD, l.CumAmtD }, System.Drawing.Color.White));
                }
                var sum = System.Drawing.Color.FromArgb(220, 252, 231);
                // Each total row puts its label in the first cell and the amount in the ninth,
                // with the middle cells empty.
                void Total(string ar, string en, decimal v) => rows.Add((new[] { L(ar, en), "", "", "", "", "", "", "", v.ToString("N2", Inv) }, sum));
                Total("إجمالي الأعمال تراكمياً", "Total work to date", k.cum);
                Total("يُخصم: المستخلصات السابقة", "Less: previous claims", k.prevG);
                Total("قيمة أعمال هذا المستخلص", "Value of this claim", k.cur);
                Total("يُخصم: استرداد الدفعة المقدمة", "Less: advance recovery", k.adv);
                Total($"يُخصم: المحتجز ({_c.RetentionPct * 100:0.##}%)", $"Less: retention ({_c.RetentionPct * 100:0.##}%)", k.ret);
                Total("يُخصم: خصم العقد", "Less: contract discount", k.disc);
                Total("يُخصم: خصومات أخرى" + (txtOtherNote.Text.Trim().Length > 0 ? " — " + txtOtherNote.Text.Trim() : ""),
                    "Less: other deductions" + (txtOtherNote.Text.Trim().Length > 0 ? " — " + txtOtherNote.Text.Trim() : ""), k.other);
                Total("الصافي المستحق", "Net due", k.net);

                // reuse the print engine — header / table columns / per-row color
                var cnum = txtClaimNo.Text;
                // Report headers are written to shared App fields before the preview window is
                // created.
                App.rep_hed1 = L($"مستخلص {(IsFinal ? "ختامي" : "جاري")} رقم ({cnum})", $"{(IsFinal ? "Final" : "Interim")} Payment Certificate No. ({cnum})");
                App.rep_sub_hed1 = $"{L("العقد", "Contract")}: {_c.Code}{(_c.ContractNo.Length > 0 ? " - " + _c.ContractNo : "")} | {L("العميل", "Client")}: {_c.Client} | {L("المشروع", "Project")}: {_c.Project}";
                App.rep_sub_hed2 = $"{L("الفترة", "Period")}: {dpFrom.SelectedDate:yyyy-MM-dd} → {dpTo.SelectedDate:yyyy-MM-dd} | {L("التاريخ", "Date")}: {dpDate.SelectedDate:yyyy-MM-dd} | {txtClaimStatus.Text}";
                App.rep_sub_hed3 = k.net != 0 ? L("الصافي كتابةً: ", "Net in words: ") + Words(k.net) : "";
                App.rep_sub_hed4 = L("المقاول: ____________      الاستشاري: ____________      المالك: ____________", "Contractor: ____________      Consultant: ____________      Owner: ____________");
                // Clears column settings that an earlier report may have left in the shared App
                // arrays before this report's nine columns are set.
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "1";
                // Index 0 is unused; indices 1–9 match the nine cells of each row.
                var w = new double[] { 0, 7, 1, 1.4, 1.4, 1.3, 1.3, 1.3, 2, 2.2 };
                var h = new[] { "", L("البند", "Item"), L("الوحدة", "Unit"), L("كمية العقد", "Contract Qty"), L("السعر", "Rate"), L("السابق", "Previous"), L("الحالي", "Current"), L("التراكمي", "Cumulative"), L("قيمة الحالي", "Current Amount"), L("قيمة التراكمي", "Cumulative Amount") };
                for (int i = 1; i <= 9; i++) { App.rep_cols_w[i] = w[i]; App.rep_cols[i] = h[i]; }
                // Every data array is allocated one slot longer than the row count.
                int rc = rows.Count + 1;
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc]; App.data4 = new string[rc]; App.data5 = new string[rc];
                App.data6 = new string[rc]; App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc]; App.data10 = new string[rc];
                App.data11 = new string[rc]; App.data12 = new string[rc]; App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc];
                App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc]; App.data19 = new string[rc]; App.data20 = new string[rc];
                App.data21 = new string[rc]; App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc]; App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc]; App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc];
                App.datasignature6 = new string[rc]; App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc]; App.datasignature10 = new string[rc];
                App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc]; App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc]; App.datalast4 = new string[rc]; App.datalast5 = new string[rc];
                App.datalast6 = new string[rc]; App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc]; App.datalast10 = new string[rc];
                App.datalast11 = new string[rc]; App.datalast12 = new string[rc]; App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc]; App.data_Fore_color = new System.Drawing.Color[rc];
                for (int i = 0; i < rows.Count; i++)
                {
                    var r = rows[i].cells;
                    // Only data1 to data9 are filled; the other arrays stay freshly allocated and
                    // empty.
                    App.data1[i] = r[0]; App.data2[i] = r[1]; App.data3[i] = r[2]; App.data4[i] = r[3]; App.data5[i] = r[4];
                    App.data6[i] = r[5]; App.data7[i] = r[6]; App.data8[i] = r[7]; App.data9[i] = r[8];
                    App.data_back_color[i] = rows[i].back; App.data_Fore_color[i] = System.Drawing.Color.Black;
                }
                App.ReportName = App.rep_hed1;
                var wnd = new PrintPreviewWindow("Store_code", App.rep_hed1);
                wnd.ApplyTheme(_isDarkMode);
                wnd.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; its state stays as it was.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e) => ProjectsHelp.Show(this, FORM, _language);

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window the host closes the page; otherwise the page detaches
            // itself from its content container.
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Shows a message in both the toast and the status bar, with a green indicator for success
        /// and red otherwise; toast failures are ignored.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Rows are refreshed and the summary rebuilt because the card colours in AddCard depend on
        /// _isDarkMode.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            ContractUi.ApplyTheme(this, mainGrid, isDarkMode);
            dgLines.Items.Refresh();
            BuildSummary();
        }

        /// <summary>
        /// The Arabic texts are the defaults, so only the English texts are set here, after the
        /// flow direction.
        /// </summary>
        private void ApplyLanguage()
        {
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (_language == 0) return;
            txtPageTitle.Text = "Progress Claims";
            txtPageSubtitle.Text = "Interim and final claims by contract item (previous · current · cumulative) — approval creates the receivable for collection";
            lblContract.Text = "📜 Contract:";
            txtReloadBtn.Text = "🔄 Refresh";
            colCNo.Header = "Claim No"; colCCode.Header = "Code"; colCType.Header = "Type"; colCDate.Header = "Date";
            colCPeriod.Header = "Period"; colCCum.Header = "Cumulative"; colCCur.Header = "Current"; colCNet.Header = "Net Due"; colCStatus.Header = "Status";
            lblClaimNo.Text = "🔢 No:"; lblType.Text = "📑 Type:"; lblCDate.Text = "📅 Date:"; lblFrom.Text = "From:"; lblTo.Text = "To:";
            lblOther.Text = "➖ Other deductions:"; lblOtherNote.Text = "📝 Details:"; lblNotes.Text = "🗒️ Notes:";
            txtNewBtn.Text = "➕ New Claim"; txtPullBtn.Text = "⤵️ Pull from Progress"; txtSaveBtn.Text = "💾 Save";
            txtConsultBtn.Text = "✅ Consultant Approval"; txtApproveBtn.Text = "✅ Final Approval"; txtRejectBtn.Text = "❌ Reject";
            txtUnapproveBtn.Text = "↩️ Un-approve"; txtDeleteBtn.Text = "🗑️ Delete";
            lblGridTitle.Text = "Claim items — type the cumulative quantity or cumulative %";
            colLSec.Header = "Section"; colLDesc.Header = "Description"; colLUnit.Header = "Unit"; colLQty.Header = "Contract Qty";
            colLRate.Header = "Unit Rate"; colLPrev.Header = "Previous"; colLExec.Header = "Executed"; colLCum.Header = "Cumulative ✏️";
            colLPct.Header = "% ✏️"; colLCur.Header = "Current"; colLCurAmt.Header = "Current Amount"; colLCumAmt.Header = "Cumulative Amount";
            txtStatus.Text = "Ready";
        }
    }
}
