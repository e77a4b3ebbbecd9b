/*
 * Reads contract, claim, BOQ and site-progress records through DatabaseHelper queries and turns
 * them into a ContractInfo, picker entries, running totals and a labelled financial-position list,
 * alongside row classes for contract items and variation lines. Load builds a contract from one
 * non-deleted project_contracts row. Approved, LastApprovedLines and Executed summarise earlier
 * approved claims and executed quantities, and Deductions combines a ContractInfo with the
 * Approved totals to price the advance, retention and discount of a new certificate. Position
 * calls Approved itself and adds executed value, project costs and receivable balances. VoLineRow
 * recomputes its amount from its text fields on every read and raises change notifications so a
 * bound grid can refresh.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Work_Hub.Data;

namespace Work_Hub.Projects.Projects11;

/// <summary>Shared contract queries.</summary>
public static class ContractData
{
    /// <summary>
    /// Every caller-supplied string that this class places inside SQL text is passed through this
    /// wrapper first, which forwards to ContractSchema.S.
    /// </summary>
    private static string S(string v) => Work_Hub.Services.ContractSchema.S(v);

    /// <summary>
    /// Returns null for a null or empty code, or when no non-deleted contract has that code.
    /// Otherwise it maps the first matching row into a ContractInfo.
    /// </summary>
    public static ContractInfo? Load(string code)
    {
        if (string.IsNullOrEmpty(code)) return null;
        DataTable dt = DatabaseHelper.ExecuteQuery(
            $"SELECT TOP 1 * FROM project_contracts WHERE code = N'{S(code)}' AND ISNULL(is_deleted,0)=0");
        if (dt.Rows.Count == 0) return null;
        DataRow r = dt.Rows[0];
        // Two fields are normalised while mapping. Any discount_mode other than exactly
        // "proportional", including empty, becomes "final". An empty contract_status becomes
        // "Active". Deductions relies on DiscountMode being one of these two values.
        return new ContractInfo
        {
            Code = Work_Hub.Services.ContractSchema.T(r["code"]),
            ContractNo = Work_Hub.Services.ContractSchema.T(r["contract_no"]),
            Project = Work_Hub.Services.ContractSchema.T(r["project_code"]),
            Quote = Work_Hub.Services.ContractSchema.T(r["quote_code"]),
            Client = Work_Hub.Services.ContractSchema.T(r["client_name"]),
            ContractDate = Work_Hub.Services.ContractSchema.Dt(r["contract_date"]),
            Start = Work_Hub.Services.ContractSchema.Dt(r["start_date"]),
            End = Work_Hub.Services.ContractSchema.Dt(r["end_date"]),
            Gross = Work_Hub.Services.ContractSchema.D(r["gross_value"]),
            Discount = Work_Hub.Services.ContractSchema.D(r["discount_amount"]),
            Value = Work_Hub.Services.ContractSchema.D(r["contract_value"]),
            RevisedGross = Work_Hub.Services.ContractSchema.D(r["revised_gross"]),
            RevisedValue = Work_Hub.Services.ContractSchema.D(r["revised_value"]),
            Advance = Work_Hub.Services.ContractSchema.D(r["advance_amount"]),
            RetentionPct = Work_Hub.Services.ContractSchema.D(r["retention_pct"]),
            DiscountMode = Work_Hub.Services.ContractSchema.T(r["discount_mode"]) == "proportional" ? "proportional" : "final",
            AdvRcv = Work_Hub.Services.ContractSchema.T(r["advance_rcv_code"]),
            RetRcv = Work_Hub.Services.ContractSchema.T(r["retention_rcv_code"]),
            Status = Work_Hub.Services.ContractSchema.T(r["contract_status"]).Length > 0
                ? Work_Hub.Services.ContractSchema.T(r["contract_status"]) : "Active",
            Notes = Work_Hub.Services.ContractSchema.T(r["notes"])
        };
    }

    /// <summary>Contract picker list ("code - contract no | project name").</summary>
    public static List<LookupOption> Options(int lang, bool activeOnly = false)
    {
        // The list is returned even if the query throws, holding whatever rows were added before
        // the failure. A database error therefore shows up as an empty or partial picker, not an
        // exception.
        List<LookupOption> o = new();
        try
        {
            // lang 0 selects the aname column and any other value selects ename. The SQL falls
            // back to ename, then to an empty string, when the chosen name is null. Rows come
            // newest first because they are ordered by Id descending.
            string nm = lang == 0 ? "aname" : "ename";
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $@"SELECT c.code, ISNULL(c.contract_no, N'') AS cno, ISNULL(c.project_code, N'') AS prj, ISNULL(p.{nm}, ISNULL(p.ename, N'')) AS pname,
                        ISNULL(c.contract_status, N'Active') AS st
                    FROM project_contracts c LEFT JOIN projects p ON p.code = c.project_code AND ISNULL(p.is_deleted,0)=0
                    WHERE ISNULL(c.is_deleted,0)=0 {(activeOnly ? "AND ISNULL(c.contract_status, N'Active') = N'Active'" : "")} ORDER BY c.Id DESC").Rows)
            {
                // A label reads code, then " - contract no" only when a contract number exists,
                // then " | project code project name". For example, code C-7 with no contract
                // number and project P-2 named Tower gives "C-7 | P-2 Tower".
                string cno = Work_Hub.Services.ContractSchema.T(r["cno"]);
                string pname = Work_Hub.Services.ContractSchema.T(r["pname"]);
                o.Add(new LookupOption { Code = Work_Hub.Services.ContractSchema.T(r["code"]),
                    Name = $"{Work_Hub.Services.ContractSchema.T(r["code"])}{(cno.Length > 0 ? " - " + cno : "")} | {Work_Hub.Services.ContractSchema.T(r["prj"])} {pname}" });
            }
        }
        catch { }
        return o;
    }

    // ---------------- Money math ----------------

    /// <summary>Totals over the contract's Approved certificates (optionally excluding
    /// one claim). CumGross is taken from the latest certificate; deductions and net
    /// due are summed.</summary>
    public static ApprovedTotals Approved(string contract, string excludeClaim = "")
    {
        // With no approved claims, every total stays zero, Count is 0 and HasFinal is false.
        ApprovedTotals a = new();
        try
        {
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $@"SELECT claim_no, cum_gross, advance_recovery, retention_amount, discount_applied, other_deductions, net_due, claim_type
                    FROM project_claims WHERE contract_code = N'{S(contract)}' AND ISNULL(is_deleted,0)=0 AND claim_status = N'Approved'
                    {(excludeClaim.Length > 0 ? $"AND code <> N'{S(excludeClaim)}'" : "")} ORDER BY claim_no").Rows)
            {
                // Rows are ordered by claim_no, so CumGross is overwritten on each pass and ends
                // as the value of the highest-numbered approved claim. The deduction and net
                // columns are summed across all of them. excludeClaim lets a caller recompute
                // totals while leaving out the claim being edited.
                a.Count++;
                a.CumGross = Work_Hub.Services.ContractSchema.D(r["cum_gross"]);
                a.Adv += Work_Hub.Services.ContractSchema.D(r["advance_recovery"]);
                a.Ret += Work_Hub.Services.ContractSchema.D(r["retention_amount"]);
                a.Disc += Work_Hub.Services.ContractSchema.D(r["discount_applied"]);
                a.Other += Work_Hub.Services.ContractSchema.D(r["other_deductions"]);
                a.Net += Work_Hub.Services.ContractSchema.D(r["net_due"]);
                if (Work_Hub.Services.ContractSchema.T(r["claim_type"]) == "Final") a.HasFinal = true;
            }
        }
        catch { throw; }
        return a;
    }

    /// <summary>Deductions for a certificate of `current`. Advance is recovered in
    /// proportion to the contract gross, capped at the remaining recovery; the Final
    /// certificate recovers exactly the remaining balance. Retention is per claim.
    /// Non-Final discount applies only in proportional mode; Final applies the
    /// entire remaining discount.</summary>
    public static (decimal adv, decimal ret, decimal disc) Deductions(ContractInfo c, ApprovedTotals p, decimal current, bool isFinal)
    {
        // The revised gross replaces the original gross whenever it is non-zero. This base is used
        // for both the advance share and the proportional discount share.
        decimal gross = c.RevisedGross != 0 ? c.RevisedGross : c.Gross;
        decimal adv = 0;
        if (c.Advance > 0)
        {
            // rem is the advance still to recover, floored at zero. Suppose the advance is 100,000
            // with 70,000 already recovered, gross is 1,000,000 and current is 400,000. The
            // pro-rata share is 40,000, but it is capped at the remaining 30,000. A Final
            // certificate takes all 30,000 whatever current is.
            decimal rem = System.Math.Max(0, c.Advance - p.Adv);
            adv = isFinal ? rem
                : System.Math.Min(rem, System.Math.Max(0, gross != 0 ? System.Math.Round(current * c.Advance / gross, 2) : 0));
        }
        // Retention is current multiplied by RetentionPct and rounded to 2 places, with no cap or
        // history check. With RetentionPct 0.05 and current 200,000, ret is 10,000. A zero gross
        // makes the advance and discount shares 0 instead of dividing by zero.
        decimal ret = System.Math.Round(current * c.RetentionPct, 2);
        decimal disc = 0, remDisc = System.Math.Max(0, c.Discount - p.Disc);
        // A non-Final certificate gets a discount only in "proportional" mode. In "final" mode it
        // gets 0, so the whole remaining discount lands on the Final certificate. For example, a
        // discount of 50,000 with nothing applied yet, gross 1,000,000 and current 200,000 gives
        // 10,000 in proportional mode.
        if (c.Discount > 0)
        {
            if (isFinal) disc = remDisc;
            else if (c.DiscountMode == "proportional")
                disc = System.Math.Min(remDisc, System.Math.Max(0, gross != 0 ? System.Math.Round(current * c.Discount / gross, 2) : 0));
        }
        return (adv, ret, disc);
    }

    /// <summary>item code -> cum qty, cum amount, from the lines of the most recent
    /// Approved claim.</summary>
    public static Dictionary<string, (decimal qty, decimal amt)> LastApprovedLines(string contract, string excludeClaim = "")
    {
        // Keys compare case-insensitively. If the chosen claim has two lines with the same item
        // code, the later row overwrites the earlier one. If no approved claim exists, the
        // subquery yields no code and the dictionary comes back empty.
        Dictionary<string, (decimal, decimal)> d = new(System.StringComparer.OrdinalIgnoreCase);
        try
        {
            // The subquery selects the single approved claim with the highest claim_no, skipping
            // excludeClaim when it is given. Its cum_qty and cum_amount values are therefore the
            // cumulative figures as of that claim, not a sum over all claims.
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $@"SELECT l.item_code, l.cum_qty, l.cum_amount FROM project_claim_lines l
                    WHERE ISNULL(l.is_deleted,0)=0 AND l.claim_code = (SELECT TOP 1 code FROM project_claims WHERE contract_code = N'{S(contract)}' AND ISNULL(is_deleted,0)=0
                        AND claim_status = N'Approved' {(excludeClaim.Length > 0 ? $"AND code <> N'{S(excludeClaim)}'" : "")} ORDER BY claim_no DESC)").Rows)
                d[Work_Hub.Services.ContractSchema.T(r["item_code"])] = (Work_Hub.Services.ContractSchema.D(r["cum_qty"]), Work_Hub.Services.ContractSchema.D(r["cum_amount"]));
        }
        catch { }
        return d;
    }
    /// <summary>Executed quantity per contract item from site work progress. Once at
    /// least one approved qty exists on the contract, only approved entries count;
    /// before that, pending entries count too. upTo limits executed to entries dated
    /// up to that date.</summary>
    public static Dictionary<string, decimal> Executed(string contract, System.DateTime? upTo)
    {
        // On any query failure the method returns whatever was collected so far. Items with no
        // progress rows are simply absent rather than present with zero.
        Dictionary<string, decimal> d = new(System.StringComparer.OrdinalIgnoreCase);
        try
        {
            // This subquery text is reused in both queries below, limiting progress entries to the
            // contract's non-deleted BOQ items.
            string items = $"SELECT code FROM contract_boq_items WHERE contract_code = N'{S(contract)}' AND ISNULL(is_deleted,0)=0";
            // The existence check ignores upTo. For example, one approved entry dated after upTo
            // still switches the date-limited sum to approved-only entries, so pending entries on
            // or before upTo drop out.
            bool hasApproved = DatabaseHelper.ExecuteScalar<int>(
                $@"SELECT COUNT(1) FROM site_work_progress WHERE ISNULL(is_deleted,0)=0 AND ISNULL(qty_approved,0)=1
                    AND contract_item_code IN ({items})") > 0;
            // Quantities are today_qty summed per item. upTo is written as a yyyy-MM-dd literal
            // and compared with <=, so the limit includes that day.
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $@"SELECT contract_item_code AS c, SUM(ISNULL(today_qty,0)) AS q FROM site_work_progress
                    WHERE ISNULL(is_deleted,0)=0 AND contract_item_code IN ({items}) {(hasApproved ? "AND ISNULL(qty_approved,0)=1" : "")}
                    {(upTo.HasValue ? $"AND entry_date <= '{upTo.Value:yyyy-MM-dd}'" : "")} GROUP BY contract_item_code").Rows)
                d[Work_Hub.Services.ContractSchema.T(r["c"])] = Work_Hub.Services.ContractSchema.D(r["q"]);
        }
        catch { }
        return d;
    }

    /// <summary>Financial position of a contract: contract values, executed and
    /// certified amounts, deductions, collections, costs and profit.</summary>
    public static List<(string en, string ar, decimal v, string color)> Position(ContractInfo c)
    {
        // Approved is called without an exclusion, so every approved claim is counted. The query
        // below values progress independently of approval and date.
        ApprovedTotals a = Approved(c.Code);
        decimal exec = 0;
        decimal disc = 0;
        decimal rcvd = 0;
        decimal outs = 0;
        try
        {
            // Executed value here multiplies each BOQ item's total today_qty, taken from all
            // non-deleted progress rows whether approved or not, by its unit_rate. Each product is
            // rounded to 2 places before summing.
            exec = Work_Hub.Services.ContractSchema.D(DatabaseHelper.ExecuteScalar(
                $@"SELECT ISNULL(SUM(ROUND(x.q * b.unit_rate, 2)), 0) FROM contract_boq_items b
                    CROSS APPLY (SELECT ISNULL(SUM(ISNULL(w.today_qty,0)),0) AS q FROM site_work_progress w WHERE w.contract_item_code = b.code AND ISNULL(w.is_deleted,0)=0) x
                    WHERE b.contract_code = N'{S(c.Code)}' AND ISNULL(b.is_deleted,0)=0"));
            // The local disc holds the summed cost_actuals amount for the contract's project. It
            // stays 0 when the contract has no project code.
            if (c.Project.Length > 0)
                disc = Work_Hub.Services.ContractSchema.D(DatabaseHelper.ExecuteScalar(
                    $"SELECT ISNULL(SUM(ISNULL(amount,0)),0) FROM cost_actuals WHERE project_code = N'{S(c.Project)}' AND ISNULL(is_deleted,0)=0"));
            // Receivable codes are gathered from approved claims plus the contract's advance and
            // retention receivables, skipping empty ones. When none exist, collected and
            // outstanding both stay 0.
            var codes = new List<string>();
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $"SELECT ISNULL(receivable_code,N'') AS rc FROM project_claims WHERE contract_code = N'{S(c.Code)}' AND ISNULL(is_deleted,0)=0 AND claim_status = N'Approved'").Rows)
                if (Work_Hub.Services.ContractSchema.T(r["rc"]).Length > 0) codes.Add(Work_Hub.Services.ContractSchema.T(r["rc"]));
            if (c.AdvRcv.Length > 0) codes.Add(c.AdvRcv);
            if (c.RetRcv.Length > 0) codes.Add(c.RetRcv);
            if (codes.Count > 0)
            {
                DataTable rt = DatabaseHelper.ExecuteQuery(
                    $"SELECT ISNULL(SUM(ISNULL(collected,0)),0) AS c, ISNULL(SUM(ISNULL(remaining,0)),0) AS r FROM project_receivables WHERE ISNULL(is_deleted,0)=0 AND code IN ({string.Join(",", codes.Select(x => $"N'{S(x)}'"))})");
                if (rt.Rows.Count > 0) { rcvd = Work_Hub.Services.ContractSchema.D(rt.Rows[0]["c"]); outs = Work_Hub.Services.ContractSchema.D(rt.Rows[0]["r"]); }
            }
        }
        catch { }
        // chg is the variation effect, revised gross minus original gross, and is 0 while no
        // revised gross is set. baseGross feeds the certified percentage. For example, 250,000
        // certified against a base of 1,000,000 shows 25.0.
        decimal chg = c.RevisedGross != 0 ? c.RevisedGross - c.Gross : 0;
        decimal baseGross = c.RevisedGross != 0 ? c.RevisedGross : c.Gross;
        // Profit starts from the latest cumulative certified gross less the discount already
        // applied. The cost total in disc is subtracted when the list entry is built, and a
        // negative result turns that entry red.
        decimal profit = a.CumGross - a.Disc;
        return new()
        {
            ("قيمة العقد الأصلية (قبل الخصم)", "Original contract (before discount)", c.Gross, "#0EA5E9"),
            ("خصم العقد", "Contract discount", c.Discount, "#F59E0B"),
            ("صافي قيمة العقد", "Net contract value", c.Value, "#0284C7"),
            ("أوامر التغيير المعتمدة", "Approved variations", chg, chg < 0 ? "#DC2626" : "#8B5CF6"),
            ("قيمة العقد المعدّلة (الصافي)", "Revised contract value (net)", c.RevisedValue, "#1D4ED8"),
            ("قيمة المنفّذ (تقدم الأعمال)", "Executed value (work progress)", exec, "#14B8A6"),
            ("المستخلص تراكمياً (معتمد)", "Certified to date (approved)", a.CumGross, "#16A34A"),
            ("نسبة المستخلص من العقد %", "Certified % of contract", baseGross != 0 ? System.Math.Round(a.CumGross / baseGross * 100, 1) : 0, "#16A34A"),
            ("الدفعة المقدمة", "Advance payment", c.Advance, "#6366F1"),
            ("المسترد من الدفعة المقدمة", "Advance recovered", a.Adv, "#6366F1"),
            ("المحتجز المحبوس", "Retention held", c.RetRcv.Length > 0 ? 0 : a.Ret, "#B45309"),
            ("الخصم المطبّق", "Discount applied", a.Disc, "#F59E0B"),
            ("صافي المستخلصات المعتمدة", "Net certified", a.Net, "#15803D"),
            ("المحصّل", "Collected", rcvd, "#059669"),
            ("المتبقي على العميل", "Outstanding", outs, outs > 0 ? "#DC2626" : "#64748B"),
            ("التكاليف الفعلية للمشروع", "Project actual costs", disc, "#475569"),
            ("الربح الفعلي (المستخلص − الخصم − التكلفة)", "Actual profit (certified − discount − cost)", profit - disc, profit - disc < 0 ? "#DC2626" : "#16A34A")
        };
    }
}

/// <summary>Contract BOQ item row.</summary>
public class ContractItemRow
{
    /// <summary>
    /// For lump-sum items, Claimed holds a fraction of the whole item, where 1 means fully claimed.
    /// For other items it holds a quantity in Unit. The display properties below switch on LumpSum
    /// accordingly.
    /// </summary>
    public string Code { get; set; } = ""; public string Section { get; set; } = ""; public int SectionNo { get; set; }
    public string Drawing { get; set; } = ""; public string Desc { get; set; } = ""; public string Unit { get; set; } = "";
    public string Source { get; set; } = ""; public bool LumpSum { get; set; }
    public decimal OrigQty { get; set; }
    public string VoCode { get; set; } = ""; public string SourceD { get; set; } = "";
    public decimal RevQty { get; set; }
    public decimal Rate { get; set; }
    public decimal RevAmt { get; set; }
    public decimal Exec { get; set; }
    public decimal Claimed { get; set; }
    public string SectionKey => $"{SectionNo}. {Section}";
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
    public string OrigQtyD => OrigQty.ToString("N2", Inv);
    public string RevQtyD => RevQty.ToString("N2", Inv);
    public string RateD => Rate.ToString("N2", Inv);
    public string RevAmtD => RevAmt.ToString("N2", Inv);
    public string ExecD => LumpSum ? "—" : Exec.ToString("N2", Inv);
    public string ClaimedD => LumpSum ? (Claimed * 100).ToString("N0", Inv) + "%" : Claimed.ToString("N2", Inv);
    /// <summary>
    /// For a lump sum with Claimed 0.4 this shows "60%". For a measured item with RevQty 50 and
    /// Claimed 30 it shows "20.00".
    /// </summary>
    public string RemainD => LumpSum ? ((1 - Claimed) * 100).ToString("N0", Inv) + "%" : (RevQty - Claimed).ToString("N2", Inv);
    public string Name => $"{SectionNo}. {Desc}{(Drawing.Length > 0 ? " [" + Drawing + "]" : "")} — {RevQty.ToString("0.##", Inv)} {Unit}";
    /// <summary>
    /// Measured items use the larger of executed and claimed quantity over RevQty; for RevQty 50,
    /// Exec 20 and Claimed 30 this gives 60. Lump sums use Claimed times 100. The result is capped
    /// at 100, and it is 0 whenever RevQty is 0, including for lump sums.
    /// </summary>
    public double PctExec => RevQty == 0 ? 0 : (double)System.Math.Min(100, System.Math.Round((LumpSum ? Claimed : System.Math.Max(Exec, Claimed)) / (LumpSum ? 1 : RevQty) * 100, 1));
    public string PctExecD => PctExec.ToString("N0", Inv) + "%";
}

/// <summary>Contract-side Variation Instruction row.</summary>
public class VoRow
{
    public string Code { get; set; } = "";
    public string Number { get; set; } = "";
    public string Desc { get; set; } = "";
    public string Status { get; set; } = "Draft";
    public string StatusD { get; set; } = "";
    public System.DateTime? Date { get; set; }
    public decimal Amount { get; set; }
    public bool Applied { get; set; }
    public string DateD => Date?.ToString("yyyy-MM-dd") ?? "";
    public string AmountD => Amount.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
}

/// <summary>Variation Order line (qty change / add / omit).</summary>
public class VoLineRow : System.ComponentModel.INotifyPropertyChanged
{
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged once for each name, in the order given, so one setter can refresh the
    /// derived display columns as well as itself.
    /// </summary>
    private void On(params string[] n)
    {
        foreach (string x in n) PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(x));
    }

    public string Code { get; set; } = "";

    private string _type = "qty";
    public string ChangeType
    {
        get => _type;
        set
        {
            // A null value becomes "qty". A change also notifies DeltaD and OldQtyD, because both
            // the amount formula and the old-quantity display depend on the type.
            string v = value ?? "qty";
            if (v == _type) return;
            _type = v;
            On(nameof(ChangeType), nameof(DeltaD), nameof(OldQtyD));
        }
    }

    private string _item = "";
    public string ItemCode
    {
        get => _item;
        set
        {
            string v = value ?? "";
            if (v == _item) return;
            _item = v;
            On(nameof(ItemCode));
        }
    }
    /// <summary>
    /// This property raises no notification. After setting it, RaiseAll refreshes the columns
    /// derived from it.
    /// </summary>
    public decimal OldQty { get; set; }

    private string _sec = "";
    public string Section
    {
        get => _sec;
        set
        {
            string v = value ?? "";
            if (v == _sec) return;
            _sec = v;
            On(nameof(Section));
        }
    }

    private string _desc = "";
    public string Desc
    {
        get => _desc;
        set
        {
            string v = value ?? "";
            if (v == _desc) return;
            _desc = v;
            On(nameof(Desc));
        }
    }

    private string _unit = "";
    public string Unit
    {
        get => _unit;
        set
        {
            string v = value ?? "";
            if (v == _unit) return;
            _unit = v;
            On(nameof(Unit));
        }
    }

    private string _rate = "0";
    public string RateText
    {
        get => _rate;
        set
        {
            string v = value ?? "";
            if (v == _rate) return;
            _rate = v;
            // Editing the rate text also notifies DeltaD so the amount column updates as the user
            // types.
            On(nameof(RateText), nameof(DeltaD));
        }
    }
    
    private string _new = "0";
    public string NewQtyText
{
    get => _new;
    set
    {
        string v = value ?? "";
        if (v == _new) return;
        _new = v;
        // Editing the new-quantity text also notifies DeltaD so the amount column updates as the
        // user types.
        On(nameof(NewQtyText), nameof(DeltaD));
    }
}
    public decimal Rate => Work_Hub.Services.ContractSchema.Num(RateText);
    /// <summary>
    /// An omit line always has a new quantity of 0, whatever its text holds. Both numbers are
    /// parsed from their text through ContractSchema.Num on every read.
    /// </summary>
    public decimal NewQty => ChangeType == "omit" ? 0 : Work_Hub.Services.ContractSchema.Num(NewQtyText);

    /// <summary>Amount Impact, the VO's one economic effect. Add uses the new quantity in
    /// full; omit removes the contract line at its existing quantity; qty adjusts the delta.
    /// Computed live so the grid total tracks every keystroke.</summary>
    public decimal Delta => System.Math.Round(ChangeType switch
    {
        "add" => NewQty * Rate,
        "omit" => -OldQty * Rate,
        _ => (NewQty - OldQty) * Rate
    }, 2);

    /// <summary>
    /// Add lines show a dash, since they have no existing contract quantity.
    /// </summary>
    public string OldQtyD => ChangeType == "add" ? "—" : OldQty.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
    public string DeltaD => Delta.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Raises change notifications for the displayed quantity, amount, description,
    /// unit and rate.</summary>
    public void RaiseAll() => On(nameof(OldQtyD), nameof(DeltaD), nameof(Desc), nameof(Unit), nameof(RateText));
}
