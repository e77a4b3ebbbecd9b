/*
 * Holds grid row models for payment claims. ClaimRow carries one claim's numbers and dates and
 * exposes formatted read-only strings for display. ClaimLineRow is an editable line whose
 * cumulative quantity can be typed either directly or as a percentage of the contract quantity.
 * Both routes go through the formula evaluator and end in the CumQty setter. That setter rounds
 * the value and raises change notifications for the display properties that depend on it, while
 * amounts and the over-quantity flag are recomputed on each read.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Media;

namespace Work_Hub.Projects.Projects11;

/// <summary>صف بند مستخلص مع حساباته.</summary>
public class ClaimRow {
    public int No { get; set; }
    /// <summary>
    /// No = 5 gives "#5".
    /// </summary>
    public string NoD => "#" + No.ToString(Inv);
    public DateTime? Date { get; set; }
    public string DateD => Date?.ToString("yyyy-MM-dd") ?? "";
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
    /// <summary>
    /// When only one end is set, the missing side formats as empty around the arrow.
    /// </summary>
    public string PeriodD => From.HasValue || To.HasValue ? $"{From:yyyy-MM-dd} → {To:yyyy-MM-dd}" : "";
    public decimal Cum { get; set; }
    public decimal Cur { get; set; }
    public decimal Net { get; set; }
    /// <summary>
    /// N2 with invariant culture: 1234.5 gives "1,234.50".
    /// </summary>
    public string CumD => Cum.ToString("N2", Inv);
    public string CurD => Cur.ToString("N2", Inv);
    public string NetD => Net.ToString("N2", Inv);
    public string Code { get; set; } = "";
    public string Type { get; set; } = "Interim";
    public string TypeD { get; set; } = "";
    public string Status { get; set; } = "Draft";
    public string StatusD { get; set; } = "";
    public string Receivable { get; set; } = "";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
}

/// <summary>بند داخل المستخلص — الكمية التراكمية وكشف تجاوز الكمية التعاقدية.</summary>
public class ClaimLineRow : INotifyPropertyChanged {
    /// <summary>
    /// Always holds a value rounded to three decimals by the CumQty setter.
    /// </summary>
    decimal _cum;
    public event PropertyChangedEventHandler? PropertyChanged;
    void On(params string[] n) { foreach (string x in n) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(x)); }

    public int SectionNo { get; set; }
    public string Code { get; set; } = "";
    public string ItemCode { get; set; } = "";
    public int Sort { get; set; }
    public bool LumpSum { get; set; }
    public string Section { get; set; } = "";
    public string Desc { get; set; } = "";
    public string Unit { get; set; } = "";
    public decimal ContractQty { get; set; }
    public decimal Rate { get; set; }
    /// <summary>الكمية التنفيذية — ‎-1 إن لم تُربط.</summary>
    public decimal Exec { get; set; } = -1;
    public decimal PrevQty { get; set; }
    public decimal PrevAmt { get; set; }

    public decimal CumQty {
        get => _cum;
        // 2.34567 is stored as 2.346. Only the listed display properties are notified, so bindings
        // should target those rather than CumAmt, CurQty or Over.
        set { _cum = Math.Round(value, 3); On("CumQtyText", "PctText", "CurQtyD", "CurAmtD", "CumAmtD", "CumBrush"); }
    }
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public string SectionKey => $"{SectionNo}. {Section}";
    /// <summary>الخلية النصية للكمية التراكمية — تقبل معادلة.</summary>
    public string CumQtyText {
        get => CumQty.ToString("0.###", Inv);
        set {
            var v = Work_Hub.Helpers.TenderFormula.TryEval(value);
            // A null or negative result leaves CumQty unchanged. Raising CumQtyText anyway makes
            // the bound cell revert to the stored value.
            if (v is >= 0) CumQty = v.Value; else On(nameof(CumQtyText));
        }
    }
    /// <summary>النسبة المئوية من الكمية التعاقدية — تكتب يدوياً فتحسب الكمية.</summary>
    public string PctText {
        // CumQty 25 with ContractQty 200 gives 12.5, shown as "12.5". A zero contract quantity
        // shows empty instead of dividing by zero.
        get => ContractQty == 0 ? "" : (CumQty / ContractQty * 100m).ToString("0.##", Inv);
        set {
            var v = Work_Hub.Helpers.TenderFormula.TryEval(value);
            // Typing 12.5 with ContractQty 200 sets CumQty to 25. Input is rejected when
            // ContractQty is zero.
            if (v is >= 0 && ContractQty != 0) CumQty = v.Value / 100m * ContractQty;
            else On(nameof(PctText));
        }
    }
    public decimal CumAmt => Math.Round(CumQty * Rate, 2);
    public decimal CurQty => CumQty - PrevQty;
    /// <summary>
    /// Computed from the rounded cumulative amount minus PrevAmt, not from CurQty times Rate.
    /// </summary>
    public decimal CurAmt => CumAmt - PrevAmt;
    /// <summary>
    /// The 0.0005 margin is below CumQty's 0.001 step. So ContractQty 10 flags CumQty 10.001 but
    /// not 10.
    /// </summary>
    public bool Over => CumQty > ContractQty + 0.0005m;

    /// <summary>
    /// Red for over contract quantity, amber when cumulative falls below previous, giving a
    /// negative current quantity, and blue otherwise. Each read allocates a new brush.
    /// </summary>
    public Brush CumBrush => Over ? Brushes.Red : CumQty < PrevQty
        ? new SolidColorBrush(Color.FromRgb(217, 119, 6))
        : new SolidColorBrush(Color.FromRgb(29, 78, 216));

    // عرض
    public string ContractQtyD => ContractQty.ToString("N2", Inv);
    public string RateD => Rate.ToString("N2", Inv);
    public string PrevQtyD => PrevQty.ToString("N2", Inv);
    public string ExecD => Exec < 0 || LumpSum ? "—" : Exec.ToString("N2", Inv);
    public string CurQtyD => CurQty.ToString("N2", Inv);
    public string CurAmtD => CurAmt.ToString("N2", Inv);
    public string CumAmtD => CumAmt.ToString("N2", Inv);
    /// <summary>
    /// Exec raises no notification itself, so callers invoke this after changing Exec or LumpSum.
    /// </summary>
    public void RaiseExec() => On(nameof(ExecD));
}
