/*
 * Shows one of three period payroll reports, picked by the constructor's kind, as a set of sheets
 * that the user pages through and can export to Excel. The constructor checks report access,
 * builds the controls and fills the period and project lists. The Show button runs LoadAsync,
 * which builds every sheet on a worker thread and stores them, with a file name, in _sheets and
 * _file. Filling the sheet list selects the first sheet, and its SelectionChanged drives Fill to
 * render it. Export writes all stored sheets at once, so it works only after a successful load.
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

/// <summary>
/// تقارير فترة الرواتب متعددة الأوراق: «budget» الميزانية مقابل الإجمالي والصافي، «costing» تكلفة المشاريع حسب الموظف،
/// «timesheet» السجل اليومي للحضور — لفترة ومشروع، بعرض الأوراق والتصدير إلى Excel.
/// </summary>
public class PeriodSheetsReportPage : UserControl, IThemeable
{
    /// <summary>
    /// Normalized in the constructor to "budget", "costing" or "timesheet". It picks the permission
    /// form, the titles and the loader and builder used in LoadAsync.
    /// </summary>
    readonly string _kind;
    bool _isDarkMode;
    readonly DataGrid _dg = ProvisionUi.MakeGrid(false);
    readonly TextBlock _lblSummary = new() { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 4), TextWrapping = TextWrapping.Wrap };
    readonly TextBlock _lblStatus = new() { Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap };
    readonly ComboBox _cmbPeriod = new() { MinWidth = 200, Height = 32, Margin = new Thickness(0, 0, 12, 0) };
    readonly ComboBox _cmbProject = new() { MinWidth = 200, Height = 32, Margin = new Thickness(0, 0, 12, 0) };
    readonly ComboBox _cmbSheet = new() { MinWidth = 200, Height = 32, Margin = new Thickness(0, 0, 12, 0) };
    Grid _root = new();
    /// <summary>
    /// Sheets from the last successful load, replaced as a whole each time. Export writes all of
    /// them, not only the one on screen.
    /// </summary>
    List<XlsxBook.Sheet> _sheets = new();
    /// <summary>
    /// File name offered to the save dialog. It comes from the same load as _sheets.
    /// </summary>
    string _file = "";

    public PeriodSheetsReportPage(string kind)
    {
        // Any other value, including null or a different casing such as "Costing", falls back to
        // "budget".
        _kind = kind is "costing" or "timesheet" ? kind : "budget";
        _isDarkMode = App.IsDarkMode;
        FlowDirection = ProvisionUi.Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        // When access is refused the constructor stops here, so no controls are built, the lists
        // stay empty and the theme is not applied.
        if (!PermissionGate.RequireReportAccess(this, "payroll", Form, true)) return;
        Build();
        try
        {
            // The flag is true only on the timesheet page and is passed to the loader as it
            // stands.
            foreach (var (code, name) in PayReportLoader.PeriodsWithSlips(_kind == "timesheet"))
                _cmbPeriod.Items.Add(new ComboBoxItem { Content = name, Tag = code });
            if (_cmbPeriod.Items.Count > 0) _cmbPeriod.SelectedIndex = 0;
            // The first entry carries an empty tag, and LoadAsync passes that empty string as the
            // project when "All projects" is chosen.
            _cmbProject.Items.Add(new ComboBoxItem { Content = ProvisionUi.Ar ? "كل المشاريع" : "All projects", Tag = "" });
            foreach (var (code, name) in PayReportLoader.Projects())
                _cmbProject.Items.Add(new ComboBoxItem { Content = $"{code} — {name}", Tag = code });
            _cmbProject.SelectedIndex = 0;
        }
        catch (Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
        ApplyTheme(_isDarkMode);
    }

    /// <summary>
    /// Permission form name checked by the access gate in the constructor, one per kind.
    /// </summary>
    string Form => _kind switch { "costing" => "CostingReportForm", "timesheet" => "TimesheetReportForm", _ => "BudgetCompareReportForm" };

    void Build()
    {
        bool ar = ProvisionUi.Ar;
        // Picks the title and subtitle for the kind, each in Arabic or English by the current
        // language.
        var (title, sub) = _kind switch
        {
            "costing" => (ar ? "🏗️ تكلفة المشاريع حسب الموظف" : "🏗️ Job Cost by Employee",
                          ar ? "رواتب الفترة موزعة على المشاريع بأيام الحضور الفعلي فيها، مع مخصصات الإجازة ونهاية الخدمة والتذكرة." : "The period's salaries spread over projects by actual attendance days, with leave, end-of-service and ticket provisions."),
            "timesheet" => (ar ? "🗓️ السجل اليومي للحضور" : "🗓️ Time Sheet",
                            ar ? "ساعات العمل والإضافي لكل موظف ولكل يوم في نافذة حضور الفترة، مع ملخص الموظفين والمشاريع." : "Working and overtime hours per employee and day over the period's attendance window, with employee and project summaries."),
            _ => (ar ? "⚖️ الميزانية مقابل الإجمالي والصافي" : "⚖️ Budget vs Gross vs Net",
                  ar ? "خطة القوى العاملة لكل مشروع مقابل الأجر التعاقدي وصافي كشوف الفترة وساعات الحضور الفعلية." : "Each project's manpower budget against the contract salary, the period's net payslips and the actual attendance hours."),
        };
        // The help key is the kind plus "report", for example "costingreport".
        var stack = ProvisionUi.Header(this, title, sub, _kind + "report");
        var bar = new WrapPanel();
        bar.Children.Add(ProvisionUi.L(ar ? "الفترة:" : "Period:"));
        bar.Children.Add(_cmbPeriod);
        bar.Children.Add(ProvisionUi.L(ar ? "المشروع:" : "Project:"));
        bar.Children.Add(_cmbProject);
        bar.Children.Add(ProvisionUi.Btn(ar ? "🔍 عرض" : "🔍 Show", "#2563EB", async (_, _) => await LoadAsync()));
        bar.Children.Add(ProvisionUi.Btn("📤 Excel", "#0F766E", (_, _) => DoExport()));
        stack.Children.Add(bar);
        var bar2 = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        bar2.Children.Add(ProvisionUi.L(ar ? "الورقة:" : "Sheet:"));
        bar2.Children.Add(_cmbSheet);
        // Fires both on user choice and when LoadAsync clears and refills the list, so the grid
        // always follows the current sheet selection.
        _cmbSheet.SelectionChanged += (_, _) => Fill();
        stack.Children.Add(bar2);
        _root = ProvisionUi.Layout(stack, _lblSummary, _dg, _lblStatus);
        Content = _root;
    }

    async Task LoadAsync()
    {
        var period = (_cmbPeriod.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        var proj = (_cmbProject.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        // With no period selected the method stops with a red status before any loading starts.
        if (period.Length == 0) { ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "اختر الفترة" : "Select the period", false); return; }
        ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "⏳ جارٍ التحميل…" : "⏳ Loading…", true);
        // Language, kind and the project tag are copied into locals so the worker thread uses the
        // values from the moment of the click and does not read page state.
        bool ar = ProvisionUi.Ar;
        string kind = _kind;
        try
        {
            (_sheets, _file) = await Task.Run(() =>
            {
                switch (kind)
                {
                    case "costing":
                    {
                        // The costing loader returns two parts: both go to Lines, and only the
                        // first goes to Sheets and FileName.
                        var (src, sm) = PayReportLoader.Costing(period);
                        return (CostingReport.Sheets(src, CostingReport.Lines(src, sm, proj), ar), CostingReport.FileName(src));
                    }
                    case "timesheet":
                    {
                        var src = PayReportLoader.Timesheet(period);
                        return (TimesheetReport.Sheets(src, TimesheetReport.Lines(src, proj), proj, ar), TimesheetReport.FileName(src));
                    }
                    default:
                    {
                        var src = PayReportLoader.BudgetCompare(period);
                        return (BudgetCompareReport.Sheets(src, BudgetCompareReport.Lines(src, proj, ar), proj, ar), BudgetCompareReport.FileName(src));
                    }
                }
            });
            // Clearing raises SelectionChanged with no selection, so Fill empties the grid before
            // the new sheets are listed.
            _cmbSheet.Items.Clear();
            foreach (var sh in _sheets) _cmbSheet.Items.Add(new ComboBoxItem { Content = sh.Name, Tag = sh });
            // Selecting index 0 triggers Fill for the first sheet. An empty result leaves the grid
            // empty.
            if (_cmbSheet.Items.Count > 0) _cmbSheet.SelectedIndex = 0;
            ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? $"تم — {_sheets.Count} ورقة" : $"Done — {_sheets.Count} sheet(s)", true);
        }
        catch (Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
    }

    void Fill()
    {
        // When nothing is selected, or the tag is not a sheet, the grid is cleared and the method
        // returns.
        if ((_cmbSheet.SelectedItem as ComboBoxItem)?.Tag is not XlsxBook.Sheet sh) { _dg.ItemsSource = null; return; }
        _dg.ItemsSource = ProvisionUi.SheetTable(sh).DefaultView;
        // Joins the title and sub-lines, dropping blank ones. For example, title "A" with
        // sub-lines "" and "B" gives "A · B".
        _lblSummary.Text = string.Join(" · ", new[] { sh.Title }.Concat(sh.SubLines).Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    void DoExport()
    {
        if (_sheets.Count == 0) { ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "اعرض التقرير أولاً" : "Show the report first", false); return; }
        // The bool from SaveBook is ignored, so a cancelled dialog is silent. Write errors land in
        // the status line.
        try { ProvisionUi.SaveBook(this, _file, _sheets); }
        catch (Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
    }

    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        // Only the root background changes here; header text colors follow resource references.
        _root.Background = ProvisionUi.B(isDarkMode ? "#0F172A" : "#F1F5F9");
    }
}
