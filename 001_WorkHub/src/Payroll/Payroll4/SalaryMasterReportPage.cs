/*
 * Shows the salary master report for one payroll period, with a live text filter and Excel export.
 * LoadAsync builds the report source and its sheets on a worker thread, keeps both, and calls
 * Fill. Fill shows only the first sheet, narrowed by the search box, and recomputes the summary
 * totals from the rows on screen. Export writes the stored sheets unfiltered and takes its file
 * name from the stored source, so Show must succeed first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Interfaces;
using Work_Hub.Payroll.Provisions;
using Work_Hub.Services;

namespace Work_Hub.Payroll.Payroll4;

/// <summary>تقارير الرواتب › بند الرواتب (Salary Master) لفترة، مع التصدير إلى Excel.</summary>
public class SalaryMasterReportPage : UserControl, IThemeable
{
    /// <summary>
    /// Permission form name checked by the access gate in the constructor.
    /// </summary>
    internal const string Form = "SalaryMasterForm";
    bool _isDarkMode;
    readonly DataGrid _dg = ProvisionUi.MakeGrid(false);
    readonly TextBlock _lblSummary = new() { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 4), TextWrapping = TextWrapping.Wrap };
    readonly TextBlock _lblStatus = new() { Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap };
    readonly ComboBox _cmbPeriod = new() { MinWidth = 200, Height = 32, Margin = new Thickness(0, 0, 12, 0) };
    readonly TextBox _txtSearch = new() { Width = 200, Height = 32, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
    Grid _root = new();
    /// <summary>
    /// Kept only so that export can derive the file name. It is null until the first successful
    /// load.
    /// </summary>
    SalaryMasterReport.Source? _src;
    List<XlsxBook.Sheet> _sheets = new();

    public SalaryMasterReportPage()
    {
        _isDarkMode = App.IsDarkMode;
        FlowDirection = ProvisionUi.Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        // When access is refused the constructor returns before building controls or loading
        // periods.
        if (!PermissionGate.RequireReportAccess(this, "payroll", Form, true)) return;
        Build();
        try
        {
            foreach (var (code, name) in PayReportLoader.PeriodsWithSlips())
                _cmbPeriod.Items.Add(new ComboBoxItem { Content = name, Tag = code });
            if (_cmbPeriod.Items.Count > 0) _cmbPeriod.SelectedIndex = 0;
        }
        catch (Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
        ApplyTheme(_isDarkMode);
    }

    void Build()
    {
        var stack = ProvisionUi.Header(this, ProvisionUi.Ar ? "📑 بند الرواتب" : "📑 Salary Master",
            ProvisionUi.Ar ? "كشوف الفترة لكل موظف: الأجر التعاقدي، الاستحقاقات بالتفصيل (البدلات بأنواعها، الإضافي العادي والعطلات، المكافآت)، الخصومات والصافي."
                           : "The period's payslips per employee: contract salary, earnings in detail (allowances by type, normal and holiday overtime, bonuses), deductions and net.",
            "salarymaster");
        var bar = new WrapPanel();
        bar.Children.Add(ProvisionUi.L(ProvisionUi.Ar ? "الفترة:" : "Period:"));
        bar.Children.Add(_cmbPeriod);
        bar.Children.Add(ProvisionUi.L(ProvisionUi.Ar ? "بحث:" : "Search:"));
        bar.Children.Add(_txtSearch);
        // Every keystroke re-filters the loaded rows in memory; nothing is reloaded from the
        // database.
        _txtSearch.TextChanged += (_, _) => Fill();
        bar.Children.Add(ProvisionUi.Btn(ProvisionUi.Ar ? "🔍 عرض" : "🔍 Show", "#2563EB", async (_, _) => await LoadAsync()));
        bar.Children.Add(ProvisionUi.Btn("📤 Excel", "#0F766E", (_, _) => DoExport()));
        stack.Children.Add(bar);
        _root = ProvisionUi.Layout(stack, _lblSummary, _dg, _lblStatus);
        Content = _root;
    }

    async Task LoadAsync()
    {
        var period = (_cmbPeriod.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        if (period.Length == 0) { ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "اختر الفترة" : "Select the period", false); return; }
        ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "⏳ جارٍ التحميل…" : "⏳ Loading…", true);
        // Captured before the worker starts, so the sheets are built in the language active at the
        // click.
        bool ar = ProvisionUi.Ar;
        try
        {
            (_src, _sheets) = await Task.Run(() =>
            {
                var src = PayReportLoader.SalaryMaster(period);
                return (src, SalaryMasterReport.Sheets(src, SalaryMasterReport.Lines(src, ar), ar));
            });
            Fill();
            // The status line repeats the first sheet's title once loading is done.
            ProvisionUi.Status(_lblStatus, _sheets[0].Title, true);
        }
        catch (Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
    }

    void Fill()
    {
        // Before the first load there is nothing to filter, so typing in the search box does
        // nothing.
        if (_sheets.Count == 0) return;
        var sh = _sheets[0];
        var q = (_txtSearch.Text ?? "").Trim();
        // Keeps a row when the search is blank or when any string cell contains it, ignoring case.
        // Number and date cells are not strings, so typing an amount matches nothing. The new
        // sheet reuses the columns and row objects and only builds a new list, so the stored sheet
        // stays complete for export.
        var shown = new XlsxBook.Sheet { Cols = sh.Cols, Rows = sh.Rows.Where(r => q.Length == 0 || r.Values.Any(v => v is string s && s.Contains(q, StringComparison.OrdinalIgnoreCase))).ToList() };
        _dg.ItemsSource = ProvisionUi.SheetTable(shown).DefaultView;
        // A missing key or a non-decimal value counts as 0. For example, rows with net 100, 250.5
        // and no net sum to 350.50.
        decimal Sum(string k) => shown.Rows.Sum(r => r.TryGetValue(k, out var v) ? (v as decimal?) ?? 0m : 0m);
        _lblSummary.Text = ProvisionUi.Ar
            ? $"الموظفون: {shown.Rows.Count:N0} · الاستحقاقات: {Sum("earn"):N2} · الخصومات: {Sum("ded_total"):N2} · الصافي: {Sum("net"):N2}"
            : $"Employees: {shown.Rows.Count:N0} · Earnings: {Sum("earn"):N2} · Deductions: {Sum("ded_total"):N2} · Net: {Sum("net"):N2}";
    }

    void DoExport()
    {
        // Needs both the source, for the file name, and at least one sheet.
        if (_src == null || _sheets.Count == 0) { ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "اعرض الفترة أولاً" : "Show the period first", false); return; }
        try { ProvisionUi.SaveBook(this, SalaryMasterReport.FileName(_src), _sheets); }
        catch (Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
    }

    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        _root.Background = ProvisionUi.B(isDarkMode ? "#0F172A" : "#F1F5F9");
    }
}
