using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Payroll.Provisions;

/// <summary>Range report: opening balance, period provision, used, closing — per employee.</summary>
public class ProvisionReportPage : UserControl, IThemeable
{
    /// <summary>
    /// Access key checked together with the "payroll" area by PermissionGate.RequireAccess in the
    /// constructor.
    /// </summary>
    internal const string Form = "ProvisionReportForm";
    bool _isDarkMode; readonly DataGrid _dg = ProvisionUi.MakeGrid(false);
    readonly TextBlock _lblSummary = new() { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 4), TextWrapping = TextWrapping.Wrap },
        _lblStatus = new() { Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap };
    readonly TextBox _txtSearch = new() { Width = 200, Height = 32, VerticalContentAlignment = VerticalAlignment.Center };
    /// <summary>
    /// These placeholder controls are replaced in Build by the pickers that ProvisionUi.MonthPicker
    /// returns. LoadAsync and the export read them, so Build must run first.
    /// </summary>
    ComboBox _m1 = new(), _m2 = new(); TextBox _y1 = new(), _y2 = new();
    /// <summary>
    /// _rows holds the last loaded summary and is left unchanged when a load fails. _range is the
    /// label of the period behind those rows, used in the status line and as the export's header
    /// line.
    /// </summary>
    Grid _root = new(); List<ProvisionService.Row> _rows = new(); string _range = "";

    /// <summary>
    /// The calculation page's columns, without eos_rate, basic and gross, and with the month,
    /// m_total and days headers renamed for a range. Each with expression produces a modified copy,
    /// so ProvisionCalcPage.Cols keeps its own headers.
    /// </summary>
    static readonly ProvisionUi.ColDef[] Cols =
        ProvisionCalcPage.Cols.Where(c => c.Key is not ("eos_rate" or "basic" or "gross"))
            .Select(c => c.Key.EndsWith("_month") ? c with { Ar = "الفترة", En = "Period" }
                       : c.Key == "m_total" ? c with { Ar = "مخصص الفترة", En = "Period provision" }
                       : c.Key == "days" ? c with { Ar = "أيام الخدمة في الفترة", En = "Service days in period" }
                       : c).ToArray();

    public ProvisionReportPage()
    {
        _isDarkMode = App.IsDarkMode;
        FlowDirection = ProvisionUi.Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        // When access is refused the constructor stops here, so Build never runs, Content stays
        // unset and no data is loaded.
        if (!PermissionGate.RequireAccess(this, "payroll", Form)) return;
        ProvisionService.EnsureLocal();

        Build();
        // The load is started without awaiting it. LoadAsync reports its own validation and load
        // errors in the status label.
        _ = LoadAsync();
        ApplyTheme(_isDarkMode);
    }

    void Build()
    {
        var col = ProvisionUi.Header(this,
            ProvisionUi.Ar ? "📊 تقرير المخصصات" : "📊 Provision Report",
            ProvisionUi.Ar ? "لكل موظف خلال الفترة: الرصيد الافتتاحي، ومخصص الفترة، والمستخدَم، والرصيد الختامي — لبدل الإجازة ونهاية الخدمة والتذكرة."
                           : "Per employee for the period: opening balance, period provision, used and closing balance — for leave salary, end of service and ticket.", "report");
        var y0 = DateTime.Today.Year;
        var from0 = new DateTime(y0, 1, 1);
        // The default range runs from January of this year to last month. In January, last month
        // falls in the previous year, so the start moves back to January of that year to keep
        // start before end.
        var to0 = DateTime.Today.AddMonths(-1); if (to0 < from0) from0 = new DateTime(to0.Year, 1, 1);
        var (m1, yy1) = ProvisionUi.MonthPicker(from0); _m1 = m1; _y1 = yy1;
        var (m2, yy2) = ProvisionUi.MonthPicker(to0); _m2 = m2; _y2 = yy2;
        var bar = new WrapPanel
        {
            Children =
            {
                ProvisionUi.L(ProvisionUi.Ar ? "من شهر:" : "From:"), _m1, _y1,
                ProvisionUi.L(ProvisionUi.Ar ? "إلى شهر:" : "To:"), _m2, _y2,
                ProvisionUi.L(ProvisionUi.Ar ? "بحث:" : "Search:"), _txtSearch
            }
        };
        // Searching only re-filters the rows already loaded; it does not query again.
        _txtSearch.TextChanged += (_, _) => Fill();
        bar.Children.Add(ProvisionUi.Btn(ProvisionUi.Ar ? "🔍 عرض" : "🔍 Show", "#2563EB", async (_, _) => await LoadAsync()));
        bar.Children.Add(ProvisionUi.Btn(ProvisionUi.Ar ? "📤 Excel" : "📤 Excel", "#0F766E", (_, _) => DoExport()));
        col.Children.Add(bar);
        _root = ProvisionUi.Layout(col, _lblSummary, _dg, _lblStatus);
        Content = _root;
    }

    async Task LoadAsync()
    {
        // Both pickers must yield a valid year and month before anything is loaded.
        if (!ProvisionUi.ReadMonth(_m1, _y1, out var fy1, out var fm1) || !ProvisionUi.ReadMonth(_m2, _y2, out var fy2, out var fm2))
        { ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "السنة غير صحيحة" : "Invalid year", false); return; }
        // Months are compared as year*12+month, so an equal start and end month is a valid
        // one-month range.
        if (fy1 * 12 + fm1 > fy2 * 12 + fm2)
        { ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "شهر البداية بعد شهر النهاية" : "The start month is after the end month", false); return; }
        ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "⏳ جارٍ التحميل…" : "⏳ Loading…", true);
        try
        {
            // The summary query runs on a worker thread. The code after the await then updates the
            // controls.
            _rows = await Task.Run(() => ProvisionService.Summary(fy1, fm1, fy2, fm2));
            _range = $"{fy1}-{fm1:D2} → {fy2}-{fm2:D2}";
            Fill();
            // The status is shown as success only when at least one employee row came back.
            ProvisionUi.Status(_lblStatus, _rows.Count == 0
                ? (ProvisionUi.Ar ? "لا توجد شهور محتسبة في الفترة" : "No calculated months in the period")
                : (ProvisionUi.Ar ? "الفترة " + _range : "Period " + _range), _rows.Count > 0);
        }
        catch (Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
    }

    /// <summary>
    /// A row matches when the search text occurs, ignoring case, in Ee, Emp and Name joined by
    /// spaces, so a query may span the boundary between two fields.
    /// </summary>
    IEnumerable<ProvisionService.Row> Filtered()
    {
        var q = (_txtSearch.Text ?? "").Trim();
        return q.Length == 0 ? _rows
            : _rows.Where(r => (r.Ee + " " + r.Emp + " " + r.Name).Contains(q, StringComparison.OrdinalIgnoreCase));
    }

    void Fill()
    {
        var dt = ProvisionUi.Table(Cols, false, true);
        var rows = Filtered().ToList();
        // The days column shows ServiceDays. Every other key is resolved by the calculation page's
        // Val.
        foreach (var r in rows) ProvisionUi.AddRow(dt, Cols, r.Emp, k => k == "days" ? r.ServiceDays : ProvisionCalcPage.Val(r, k), false);
        _dg.ItemsSource = dt.DefaultView;
        // Totals cover only the filtered rows and show opening → closing for each provision type.
        _lblSummary.Text = ProvisionUi.Ar
            ? $"الموظفون: {rows.Count:N0} · بدل الإجازة: {rows.Sum(x => x.LsOpen):N2} ← {rows.Sum(x => x.LsClose):N2} · نهاية الخدمة: {rows.Sum(x => x.EosOpen):N2} ← {rows.Sum(x => x.EosClose):N2} · التذكرة: {rows.Sum(x => x.TkOpen):N2} ← {rows.Sum(x => x.TkClose):N2} · مخصص الفترة {rows.Sum(x => x.MonthTotal):N2}"
            : $"Employees: {rows.Count:N0} · LS: {rows.Sum(x => x.LsOpen):N2} → {rows.Sum(x => x.LsClose):N2} · EOS: {rows.Sum(x => x.EosOpen):N2} → {rows.Sum(x => x.EosClose):N2} · Ticket: {rows.Sum(x => x.TkOpen):N2} → {rows.Sum(x => x.TkClose):N2} · Period provision {rows.Sum(x => x.MonthTotal):N2}";
    }

    void DoExport()
    {
        // The check is on all loaded rows, so a search that hides every row still exports an empty
        // sheet.
        if (_rows.Count == 0) { ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "لا توجد بيانات للتصدير" : "Nothing to export", false); return; }
        try
        {
            // The export uses the same filter, columns and value mapping as the grid.
            ProvisionUi.Export(this, "Provision_Report.xlsx", ProvisionUi.Ar ? "تقرير المخصصات" : "Provision Report", new() { _range },
                Cols, Filtered().Select(r => (Func<string, object>)(k => k == "days" ? r.ServiceDays : ProvisionCalcPage.Val(r, k))).ToList());
        }
        catch (Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
    }

    /// <summary>
    /// Only the root background changes with the theme.
    /// </summary>
    public void ApplyTheme(bool isDarkMode) { _isDarkMode = isDarkMode; _root.Background = ProvisionUi.B(isDarkMode ? "#0F172A" : "#F1F5F9"); }
}
