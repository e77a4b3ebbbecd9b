/*
 * Holds one bindable line of a bills-of-quantities schedule, with quantity, rate and estimate kept
 * as text and parsed into decimals on each read to compute the line total, estimated total and
 * margin. Setters of the edited fields pass through one helper that ignores unchanged values, sets
 * Dirty and raises change events for the property and for every computed display that depends on
 * it. SectionSum is a plain name and total pair.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Helpers;
using Work_Hub.Services;

namespace Work_Hub.Projects.Projects11;

// ══════════════════════════════════════════════════════════════════════════════
//   PROJECTS PAGE 11 -- CONTRACT TENDER (Bills of Quantities)
//
//   Row model for the schedule of rates: items with quantity, unit and rate;
//   live totals (Item Total, Estimated Total, Margin %); formula rates;
//   specification text; per-section totals.
// ══════════════════════════════════════════════════════════════════════════════

public class TenderRow : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    void On(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));

    /// <summary>Set whenever a property value actually changes.</summary>
    public bool Dirty { get; set; }

    /// <summary>
    /// The equality check makes repeated assignments silent, so Dirty only flips on a real change;
    /// also lists the computed properties that must refresh with this one.
    /// </summary>
    void Set<T>(ref T f, T v, string n, params string[] also)
    {
        if (EqualityComparer<T>.Default.Equals(f, v)) return;
        f = v;
        Dirty = true;
        On(n);
        foreach (var c in also) On(c);
    }

    public int SortOrder { get; set; }

    int _secNo;
    public int SectionNo { get => _secNo; set => Set(ref _secNo, value, nameof(SectionNo), nameof(SectionKey)); }

    string _sec = "";
    public string Section { get => _sec; set => Set(ref _sec, (value ?? "").Trim(), nameof(Section), nameof(SectionKey)); }

    string _ref = "";
    public string LineRef { get => _ref; set => Set(ref _ref, (value ?? "").Trim(), nameof(LineRef)); }

    string _draw = "";
    public string Drawing { get => _draw; set => Set(ref _draw, (value ?? "").Trim(), nameof(Drawing)); }

    string _desc = "";
    public string Desc { get => _desc; set => Set(ref _desc, value ?? "", nameof(Desc)); }

    string _unit = "";
    public string Unit { get => _unit; set => Set(ref _unit, (value ?? "").Trim(), nameof(Unit)); }

    string _qty = "0";
    /// <summary>
    /// The value is trimmed before comparison, so assigning " 5" over "5" is not a change.
    /// </summary>
    public string QtyText { get => _qty; set => Set(ref _qty, (value ?? "").Trim(), nameof(QtyText), nameof(TotalDisplay), nameof(MarginDisplay), nameof(MarginBrush)); }

    string _rate = "0";
    public string RateText { get => _rate; set => Set(ref _rate, (value ?? "").Trim(), nameof(RateText), nameof(TotalDisplay), nameof(MarginDisplay), nameof(MarginBrush)); }

    string _est = "";
    public string EstText { get => _est; set => Set(ref _est, (value ?? "").Trim(), nameof(EstText), nameof(MarginDisplay), nameof(MarginBrush)); } // estimate; empty = no estimate

    string _spec = "";
    public string Spec { get => _spec; set => Set(ref _spec, value ?? "", nameof(Spec)); }

    bool _lump;
    /// <summary>
    /// Set runs first; then, whenever true is assigned and the quantity parses to zero, QtyText
    /// becomes "1", which itself raises the total and margin events.
    /// </summary>
    public bool LumpSum { get => _lump; set { Set(ref _lump, value, nameof(LumpSum)); if (value && Qty == 0) QtyText = "1"; } }  // LUMP SUM: a zero quantity becomes 1

    public string Code { get; set; } = "";

    /// <summary>
    /// Section number 3 with an empty name gives "3. —".
    /// </summary>
    public string SectionKey => $"{SectionNo}. {(Section.Length > 0 ? Section : "—")}";

    public decimal Qty => ContractSchema.Num(QtyText);
    public decimal Rate => ContractSchema.Num(RateText);
    public decimal Total => Math.Round(Qty * Rate, 2);
    public decimal Est => ContractSchema.Num(EstText);
    public decimal EstTotal => Math.Round(Qty * Est, 2);
    /// <summary>
    /// An estimate counts only if the text is non-empty and parses above zero.
    /// </summary>
    public bool HasEst => EstText.Length > 0 && Est > 0;

    public string TotalDisplay => Total.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// Quantity 10 at rate 12 gives Total 120; estimate 9 gives EstTotal 90; margin is (120 - 90) /
    /// 120 * 100 = 25.0. Null without an estimate or when Total is zero, which also avoids dividing
    /// by zero.
    /// </summary>
    public decimal? Margin => HasEst && Total != 0 ? Math.Round((Total - EstTotal) / Total * 100m, 1) : null;
    public string MarginDisplay => Margin.HasValue ? Margin.Value.ToString("N1", System.Globalization.CultureInfo.InvariantCulture) + "%" : "";
    /// <summary>
    /// Below zero is red, from zero up to under 5 one fixed colour, and 5 or more, or no margin,
    /// another; a new brush is built on each read.
    /// </summary>
    public Brush MarginBrush => Margin.HasValue && Margin.Value < 0m ? Brushes.Red
        : Margin.HasValue && Margin.Value < 5m ? new SolidColorBrush(Color.FromRgb(0xD9, 0x77, 0x06))
        : new SolidColorBrush(Color.FromRgb(0x16, 0xA3, 0x4A));

    public string FormulaText => TenderFormula.IsFormula(RateText) ? TenderFormula.Normalize(RateText) : "";

    /// <summary>
    /// Re-raises the computed displays without touching Dirty or any stored value.
    /// </summary>
    public void Raise()
    {
        On(nameof(TotalDisplay));
        On(nameof(MarginDisplay));
        On(nameof(MarginBrush));
        On(nameof(SectionKey));
    }
}

public class SectionSum { public string Name { get; set; } = ""; public string Total { get; set; } = ""; }
