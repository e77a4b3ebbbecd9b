/*
 * Lists saved end-of-service or leave settlements, depending on the constructor's kind, filtered
 * by period, status, project and search text, and shown as a detailed or summary sheet that can be
 * exported or printed. LoadAsync reads the non-deleted settlements and project assignments on a
 * worker thread into _all, rebuilds the year and project lists from that data, then calls Show.
 * Show does no database work: it filters _all in memory through SettledReport and rebuilds _sheet,
 * which export and print reuse. _ready keeps Show from running while combos are being filled,
 * because each fill raises change events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Payroll.Provisions;
using Work_Hub.Services;
using SR = Work_Hub.Services.SettledReport;

namespace Work_Hub.Payroll.Payroll4;

/// <summary>تقرير التسويات: «eos» تسويات نهاية الخدمة، «leave» تسويات الإجازات — بفلاتر الفترة والحالة والمشروع، تفصيلي أو ملخص.</summary>
public class SettledReportPage : UserControl, IThemeable
{
    readonly string _kind;
    bool _isDarkMode;
    readonly DataGrid _dg = ProvisionUi.MakeGrid(false);
    readonly TextBlock _lblSummary = new() { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 4), TextWrapping = TextWrapping.Wrap };
    readonly TextBlock _lblStatus = new() { Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap };
    readonly ComboBox _cmbPeriod = new() { Width = 150, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
    readonly ComboBox _cmbYear = new() { Width = 80, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
    readonly ComboBox _cmbMonth = new() { Width = 110, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
    readonly DatePicker _dpFrom = new() { Width = 120, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
    readonly DatePicker _dpTo = new() { Width = 120, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
    readonly ComboBox _cmbBasis = new() { Width = 140, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
    readonly ComboBox _cmbStatus = new() { Width = 190, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
    readonly ComboBox _cmbProject = new() { Width = 190, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
    readonly ComboBox _cmbView = new() { Width = 170, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
    readonly TextBox _txtSearch = new() { Width = 180, Height = 32, VerticalContentAlignment = VerticalAlignment.Center };
    Grid _root = new();
    /// <summary>
    /// Every loaded settlement, unfiltered. Each Show filters from this list, so changing a filter
    /// never queries the database.
    /// </summary>
    List<SR.Row> _all = new();
    /// <summary>
    /// The sheet currently on screen, null until the first Show. Export and print use exactly this
    /// sheet.
    /// </summary>
    XlsxBook.Sheet? _sheet;
    /// <summary>
    /// False until the first load completes, and again while LoadAsync refills the year and project
    /// lists.
    /// </summary>
    bool _ready;

    public SettledReportPage(string kind)
    {
        // Any value other than SR.Leave, null included, is treated as end of service.
        _kind = kind == SR.Leave ? SR.Leave : SR.Eos;
        _isDarkMode = App.IsDarkMode;
        FlowDirection = ProvisionUi.Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        if (!PermissionGate.RequireReportAccess(this, "payroll", _kind == SR.Leave ? "LeaveSettledReportForm" : "EosSettledReportForm", true)) return;
        Build();
        // Started without awaiting. LoadAsync catches its own exceptions and shows them in the
        // status line.
        _ = LoadAsync();
        ApplyTheme(_isDarkMode);
    }

    /// <summary>
    /// Adds each item with its Arabic or English text and keeps the key in Tag, then selects the
    /// first item.
    /// </summary>
    static void Fill(ComboBox cb, IEnumerable<(string Key, string Ar, string En)> items)
    {
        foreach (var (k, a, e) in items) cb.Items.Add(new ComboBoxItem { Content = ProvisionUi.Ar ? a : e, Tag = k });
        cb.SelectedIndex = 0;
    }

    /// <summary>
    /// Returns the selected item's tag as a string, or "" when nothing is selected.
    /// </summary>
    static string Tag(ComboBox cb) => (cb.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";

    void Build()
    {
        bool ar = ProvisionUi.Ar;
        var stack = ProvisionUi.Header(this, (_kind == SR.Leave ? "🏖️ " : "🧾 ") + SR.Title(_kind, ar), SR.Subtitle(_kind, ar), _kind + "settled");
        // These selections happen before the change handlers are attached below, and Show would
        // return anyway while _ready is false.
        Fill(_cmbPeriod, SR.Periods); Fill(_cmbBasis, SR.Bases); Fill(_cmbStatus, SR.Statuses(_kind)); Fill(_cmbView, SR.Views);
        for (int m = 1; m <= 12; m++) _cmbMonth.Items.Add(new ComboBoxItem { Content = SR.MonthName(m, ar), Tag = m });
        // Preselects the current month; in March, for example, the index is 2.
        _cmbMonth.SelectedIndex = DateTime.Today.Month - 1;
        // The custom range starts on the first of the current month and ends today.
        _dpFrom.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        _dpTo.SelectedDate = DateTime.Today;
        // Every filter control redraws the sheet at once; there is no separate apply step.
        foreach (var cb in new[] { _cmbPeriod, _cmbYear, _cmbMonth, _cmbBasis, _cmbStatus, _cmbProject, _cmbView })
            cb.SelectionChanged += (_, _) => Show();
        _dpFrom.SelectedDateChanged += (_, _) => Show();
        _dpTo.SelectedDateChanged += (_, _) => Show();
        _txtSearch.TextChanged += (_, _) => Show();

        var bar = new WrapPanel();
        foreach (var (label, ctl) in new (string, FrameworkElement)[]
        {
            (ar ? "الفترة:" : "Period:", _cmbPeriod), (ar ? "السنة:" : "Year:", _cmbYear), (ar ? "الشهر:" : "Month:", _cmbMonth),
            (ar ? "من:" : "From:", _dpFrom), (ar ? "إلى:" : "To:", _dpTo), (ar ? "حسب:" : "By:", _cmbBasis),
        }) { bar.Children.Add(ProvisionUi.L(label)); bar.Children.Add(ctl); }
        stack.Children.Add(bar);
        var bar2 = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        foreach (var (label, ctl) in new (string, FrameworkElement)[]
        {
            (ar ? "الحالة:" : "Status:", _cmbStatus), (ar ? "المشروع:" : "Project:", _cmbProject), (ar ? "العرض:" : "View:", _cmbView), (ar ? "بحث:" : "Search:", _txtSearch),
        }) { bar2.Children.Add(ProvisionUi.L(label)); bar2.Children.Add(ctl); }
        stack.Children.Add(bar2);
        var actions = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        actions.Children.Add(ProvisionUi.Btn(ar ? "🔄 تحديث" : "🔄 Refresh", "#2563EB", async (_, _) => await LoadAsync()));
        actions.Children.Add(ProvisionUi.Btn("📤 Excel", "#0F766E", (_, _) => DoExport()));
        actions.Children.Add(ProvisionUi.Btn(ar ? "🖨️ طباعة" : "🖨️ Print", "#475569", (_, _) => DoPrint()));
        stack.Children.Add(actions);
        _root = ProvisionUi.Layout(stack, _lblSummary, _dg, _lblStatus);
        Content = _root;
    }

    /// <summary>
    /// Null or DBNull gives 0; any other value goes through Convert.ToDecimal.
    /// </summary>
    static decimal D(object o) => o == null || o == DBNull.Value ? 0m : Convert.ToDecimal(o);
    /// <summary>
    /// Only an actual DateTime is kept; DBNull or any other type gives null.
    /// </summary>
    static DateTime? Dt(object o) => o is DateTime d ? d : null;
    static string T(object o) => o == null || o == DBNull.Value ? "" : (o.ToString() ?? "").Trim();

    /// <summary>التسويات المحفوظة ومشروع كل موظف عندها.</summary>
    List<SR.Row> LoadRows()
    {
        bool ar = ProvisionUi.Ar;
        // NULLIF turns an empty preferred-language name into NULL, so ISNULL falls back to the
        // other language's name.
        string nm = ar ? "ISNULL(NULLIF(e.full_name_ar, N''), e.full_name_en)" : "ISNULL(NULLIF(e.full_name_en, N''), e.full_name_ar)";
        var rows = new List<SR.Row>();
        if (_kind == SR.Eos)
        {
            // The LEFT JOIN keeps settlements whose employee row is missing; their number and name
            // then read as "". A NULL is_deleted counts as not deleted.
            foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"SELECT c.*, ISNULL(e.ee_no, N'') AS ee, {nm} AS nm
                    FROM eos_calculations c LEFT JOIN employees e ON e.emp_code = c.emp_code WHERE ISNULL(c.is_deleted, 0) = 0").Rows)
            {
                var x = new SR.Row
                {
                    Code = T(r["calc_code"]), Emp = T(r["emp_code"]), EmpNo = T(r["ee"]), Name = T(r["nm"]), Status = T(r["status"]), TermType = T(r["termination_type"]),
                    SettleDate = Dt(r["calc_date"]), LastDay = Dt(r["end_date"]), JoinDate = Dt(r["join_date"]), Years = D(r["service_years"]),
                    SalaryDues = D(r["salary_dues"]), LeaveAmount = D(r["accrued_leave_amount"]) != 0 ? D(r["accrued_leave_amount"]) : D(r["leave_encashment"]),
                    EosAmount = D(r["eos_amount"]), NoticePay = D(r["notice_pay"]), Deductions = D(r["deductions"]), Net = D(r["net_settlement"]),
                    LeaveDays = D(r["accrued_leave_days_total"]),
                };
                // For end of service the total is summed here. For example, salary 1000, leave
                // 500, EOS 2000 and notice 0 give 3500.
                x.TotalDues = x.SalaryDues + x.LeaveAmount + x.EosAmount + x.NoticePay;
                rows.Add(x);
            }
        }
        else
        {
            // Leave settlements take total_dues as stored instead of summing the parts.
            foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"SELECT s.*, ISNULL(e.ee_no, N'') AS ee, {nm} AS nm
                    FROM leave_settlements s LEFT JOIN employees e ON e.emp_code = s.emp_code WHERE ISNULL(s.is_deleted, 0) = 0").Rows)
                rows.Add(new SR.Row
                {
                    Code = T(r["settle_code"]), Emp = T(r["emp_code"]), EmpNo = T(r["ee"]), Name = T(r["nm"]), Status = T(r["status"]),
                    SettleDate = Dt(r["settle_date"]), LastDay = Dt(r["last_working_date"]), ReturnDate = Dt(r["expected_return_date"]), JoinDate = Dt(r["join_date"]),
                    LeaveDays = D(r["accrued_leave_days"]), SalaryDues = D(r["salary_dues"]), LeaveAmount = D(r["accrued_leave_amount"]),
                    TotalDues = D(r["total_dues"]), Deductions = D(r["deductions"]), Net = D(r["net_settlement"]),
                });
        }
        string pn = ar ? "ISNULL(NULLIF(p.aname, N''), p.ename)" : "ISNULL(NULLIF(p.ename, N''), p.aname)";
        // Reads all non-deleted assignments, newest start date first. The Select is deferred and
        // runs only when SR.FillProjects enumerates it.
        var assigns = DatabaseHelper.ExecuteQuery($@"SELECT a.emp_code, a.project_code, a.start_date, {pn} AS pname
                FROM project_manpower_assign a LEFT JOIN projects p ON p.code = a.project_code
                WHERE ISNULL(a.is_deleted, 0) = 0 ORDER BY a.start_date DESC").Rows.Cast<DataRow>()
            .Select(r => new SR.Assign { Emp = T(r["emp_code"]), Project = T(r["project_code"]), ProjectName = T(r["pname"]), Start = Dt(r["start_date"]) });
        SR.FillProjects(rows, assigns);
        return rows;
    }

    async Task LoadAsync()
    {
        ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "⏳ جارٍ التحميل…" : "⏳ Loading…", true);
        try
        {
            // LoadRows runs on a worker thread, and the language it reads there decides which
            // names are loaded.
            _all = await Task.Run(() => LoadRows());
            // Set false before clearing, because Clear and the new selections raise
            // SelectionChanged and would otherwise call Show with half-filled lists.
            _ready = false;
            // Remembers the chosen project so a refresh keeps it if that project still appears.
            var proj = Tag(_cmbProject);
            _cmbYear.Items.Clear();
            // Years come from the loaded rows, so the list matches the data on hand.
            foreach (var y in SR.Years(_all)) _cmbYear.Items.Add(new ComboBoxItem { Content = y.ToString(), Tag = y });
            _cmbYear.SelectedIndex = 0;
            _cmbProject.Items.Clear();
            _cmbProject.Items.Add(new ComboBoxItem { Content = ProvisionUi.Ar ? "كل المشاريع" : "All projects", Tag = "" });
            foreach (var (code, name) in SR.Projects(_all)) _cmbProject.Items.Add(new ComboBoxItem { Content = name, Tag = code });
            // Restores the earlier project by tag, or falls back to "All projects" when it is
            // gone.
            _cmbProject.SelectedItem = _cmbProject.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag?.ToString() == proj) ?? _cmbProject.Items[0];
            _ready = true;
            // Draws once, with all lists complete.
            Show();
            ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "تم التحميل" : "Loaded", true);
        }
        catch (Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
    }

    /// <summary>
    /// Year and month fall back to today's when no item is selected, for example when no rows were
    /// loaded and the year list is empty.
    /// </summary>
    SR.Filter Filter() => new()
    {
        Period = Tag(_cmbPeriod), Basis = Tag(_cmbBasis), Status = Tag(_cmbStatus), Project = Tag(_cmbProject), Search = _txtSearch.Text ?? "",
        Year = (_cmbYear.SelectedItem as ComboBoxItem)?.Tag is int y ? y : DateTime.Today.Year,
        Month = (_cmbMonth.SelectedItem as ComboBoxItem)?.Tag is int m ? m : DateTime.Today.Month,
        From = _dpFrom.SelectedDate, To = _dpTo.SelectedDate,
    };

    void Show()
    {
        if (!_ready) return;
        var p = Tag(_cmbPeriod);
        // Year is enabled for month and year periods, month only for a month period, and the date
        // pickers only for a custom period.
        _cmbYear.IsEnabled = p is SR.PMonth or SR.PYear;
        _cmbMonth.IsEnabled = p == SR.PMonth;
        _dpFrom.IsEnabled = _dpTo.IsEnabled = p == SR.PCustom;
        var f = Filter();
        var rows = SR.Apply(_all, f);
        // The project's display text is passed for the sheet headings; it is "" when nothing is
        // selected.
        _sheet = SR.Sheet(_kind, Tag(_cmbView), rows, f, (_cmbProject.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "", ProvisionUi.Ar);
        _dg.ItemsSource = ProvisionUi.SheetTable(_sheet).DefaultView;
        _lblSummary.Text = SR.CountLine(rows, ProvisionUi.Ar);
    }

    void DoExport()
    {
        // Refuses when no sheet exists yet or the current filters leave no rows.
        if (_sheet == null || _sheet.Rows.Count == 0) { ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "لا توجد بيانات للتصدير" : "Nothing to export", false); return; }
        try { ProvisionUi.SaveBook(this, SR.FileName(_kind), new List<XlsxBook.Sheet> { _sheet }); }
        catch (Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
    }

    void DoPrint()
    {
        if (_sheet == null || _sheet.Rows.Count == 0) { ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "لا توجد بيانات للطباعة" : "Nothing to print", false); return; }
        // The current theme flag is passed on so the preview window matches the page.
        try { ProvisionUi.Print(_sheet.Title, _sheet.SubLines, SR.PrintTable(_sheet), _isDarkMode); }
        catch (Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
    }

    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        _root.Background = ProvisionUi.B(isDarkMode ? "#0F172A" : "#F1F5F9");
    }
}
