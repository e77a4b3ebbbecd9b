/*
 * Shows a modal dialog where the user picks which employees a payroll run covers: everyone, one
 * department, the staff currently assigned to one project, or a hand-ticked list. The constructor
 * builds the layout and calls Load. Load fills the department and project combos and an in-memory
 * employee list, along with each employee's department and set of active projects. Filter rebuilds
 * the visible checkbox list from the search text and both combo selections. Accept validates the
 * chosen radio, sets Kind, Value, EmpCodes and Label, and closes with a true DialogResult; callers
 * then read LocalWhere or PgWhere to get a SQL fragment that restricts a query in which e is the
 * employees table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Tools;

namespace Work_Hub.Windows;

/// <summary>
/// نطاق تشغيل مسير الرواتب: كل الموظفين / قسم / مشروع / موظفون محددون — بيحوّل
/// النطاق لـ SQL على كل صف موظف (قسم أو المشاريع المعيَّن عليها فعلاً).
/// </summary>
public sealed class PayrollRunScopeWindow : Window
{
    /// <summary>
    /// Kind decides which of Value or EmpCodes matters; All uses neither, and the default matches
    /// the All radio that is checked at start.
    /// </summary>
    public enum ScopeKind { All, Department, Project, Employees }
    public ScopeKind Kind { get; private set; } = ScopeKind.All;
    /// <summary>
    /// Value holds the Tag of the chosen combo item, a department or project code, and stays empty
    /// for All and Employees.
    /// </summary>
    public string Value { get; private set; } = "";
    public List<string> EmpCodes { get; private set; } = new();
    /// <summary>
    /// Label is the combo item's displayed text, an employee count, or the all-employees text,
    /// depending on Kind.
    /// </summary>
    public string Label { get; private set; } = "";

    /// <summary>
    /// Language 0 is treated as Arabic and drives T, the name columns read in Load, and
    /// right-to-left flow.
    /// </summary>
    private readonly bool _ar = App.Language == 0;
    private readonly RadioButton _rAll = new(), _rDept = new(), _rProj = new(), _rEmp = new();
    private readonly ComboBox cmbDept = new(), cmbProject = new();
    private readonly TextBox _search = new();
    private readonly ListBox _emps = new();
    private readonly TextBlock _sel = new();
    /// <summary>
    /// Each entry pairs the internal code, a lowercase search key built from code, employee number
    /// and name, and the one checkbox that Filter re-adds and Accept reads, so tick state lives
    /// only in these checkboxes.
    /// </summary>
    private readonly List<(string Code, string Name, CheckBox Cb)> _all = new();
    /// <summary>
    /// Case-insensitive keys let codes that differ only in letter case find the same department or
    /// project set.
    /// </summary>
    private readonly Dictionary<string, string> _empDept = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, HashSet<string>> _empProj = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// While true, ticking an employee does not switch the scope to Selected employees.
    /// </summary>
    private bool _syncing;

    /// <summary>
    /// Returns the first (Arabic) text when the interface is Arabic, otherwise the second.
    /// </summary>
    private string T(string a, string e) => _ar ? a : e;

    public PayrollRunScopeWindow(string periodName)
    {
        Title = T("تشغيل مسير الرواتب", "Run payroll");
        Width = 560; Height = 640;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;
        FlowDirection = _ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        bool dk = App.IsDarkMode;
        Background = B(dk ? "#0F172A" : "#F8FAFC");
        var fg = B(dk ? "#E2E8F0" : "#0F172A");
        var sub = B(dk ? "#94A3B8" : "#64748B");

        var root = new DockPanel { Margin = new Thickness(18) };
        var head = new StackPanel { Margin = new Thickness(0, 0, 0, 10) };
        head.Children.Add(new TextBlock { Text = T("⚙️ تشغيل مسير الرواتب", "⚙️ Run payroll"), FontSize = 18,
            FontWeight = FontWeights.Bold, Foreground = fg });
        head.Children.Add(new TextBlock { Text = periodName, FontSize = 13, Foreground = sub,
            Margin = new Thickness(0, 2, 0, 0) });
        DockPanel.SetDock(head, Dock.Top);
        root.Children.Add(head);

        var foot = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 12, 0, 0) };
        // IsDefault lets Enter run Accept, while IsCancel on the cancel button lets Escape close
        // the dialog with a false DialogResult.
        var ok = Btn(T("▶️ تشغيل", "▶️ Run"), "#1E40AF"); ok.IsDefault = true;
        ok.Click += (_, __) => Accept();
        var cancel = Btn(T("إلغاء", "Cancel"), "#64748B"); cancel.IsCancel = true;
        cancel.Margin = new Thickness(8, 0, 8, 0);
        foot.Children.Add(ok); foot.Children.Add(cancel);
        DockPanel.SetDock(foot, Dock.Bottom);
        root.Children.Add(foot);
        var warn = new TextBlock { Text = T("سيُعاد حساب كشوف موظفى النطاق المختار فى هذه الفترة وتُستبدل كشوفهم السابقة، وتبقى كشوف بقية الموظفين كما هى.",
            "Payslips of the employees in the selected scope are recalculated and replaced for this period; other employees' payslips stay as they are."),
            TextWrapping = TextWrapping.Wrap, FontSize = 12, Foreground = B("#92400E"),
            Background = B("#FEF3C7"), Padding = new Thickness(10, 6, 10, 6), Margin = new Thickness(0, 10, 0, 0) };
        // DockPanel gives the remaining space to the last child, so head, foot and warn must be
        // added before body; warn is docked after foot and therefore sits just above the buttons.
        DockPanel.SetDock(warn, Dock.Bottom);
        root.Children.Add(warn);

        var body = new StackPanel();
        Ri(_rAll, T("كل الموظفين", "All employees"), body, fg); _rAll.IsChecked = true;
        Ri(_rDept, T("قسم", "Department"), body, fg); cmbDept.Height = 34; cmbDept.Margin = new Thickness(24, 0, 0, 0);
        body.Children.Add(cmbDept);
        Ri(_rProj, T("مشروع (الموظفون المعيَّنون عليه حالياً)", "Project (employees currently assigned to it)"), body, fg); cmbProject.Height = 34; cmbProject.Margin = new Thickness(24, 0, 0, 0);
        body.Children.Add(cmbProject);
        Ri(_rEmp, T("موظفون محددون", "Selected employees"), body, fg);
        _search.Height = 32; _search.Margin = new Thickness(24, 0, 0, 4);
        _search.VerticalContentAlignment = VerticalAlignment.Center;
        _search.ToolTip = T("بحث بالاسم أو الكود أو الرقم الوظيفى", "Search by name, code or employee number");
        _search.TextChanged += (_, __) => Filter();
        body.Children.Add(new TextBlock { Text = T("🔍 القائمة تتفلتر بالقسم أو المشروع المختار فوق — ابحث بالاسم أو الرقم الوظيفى ثم علّم الموظفين",
            "🔍 The list follows the department or project chosen above — search by name or employee number, then tick the employees"),
            FontSize = 12, Foreground = sub, Margin = new Thickness(24, 2, 0, 3) });
        body.Children.Add(_search);
        _emps.Height = 200; _emps.Margin = new Thickness(24, 0, 0, 0);
        body.Children.Add(_emps);
        var bt = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(24, 4, 0, 0) };
        var all = Btn(T("✔ تحديد الظاهرين", "✔ Tick all shown"), "#2563EB");
        all.Height = 28; all.Padding = new Thickness(10, 2, 10, 2); all.FontSize = 12;
        var none = Btn(T("✖ إلغاء التحديد", "✖ Clear ticks"), "#64748B");
        none.Height = 28; none.Padding = new Thickness(10, 2, 10, 2); none.FontSize = 12;
        none.Margin = new Thickness(6, 0, 0, 0);
        // Ticks only the checkboxes currently listed, meaning filter matches plus already ticked
        // ones, and then forces the Selected employees scope.
        all.Click += (_, __) => { foreach (var i in _emps.Items) if (i is CheckBox c) c.IsChecked = true; _rEmp.IsChecked = true; };
        // Unticks every employee, hidden ones included, then re-filters so rows that were visible
        // only because they were ticked drop out.
        none.Click += (_, __) => { foreach (var (_, _, c) in _all) c.IsChecked = false; Filter(); };
        bt.Children.Add(all); bt.Children.Add(none);
        body.Children.Add(bt);
        _sel.Margin = new Thickness(24, 4, 0, 0); _sel.FontSize = 12; _sel.Foreground = sub;
        body.Children.Add(_sel);
        root.Children.Add(body);
        Content = root;

        // Load runs once every control exists, because its closing Filter call reads the search
        // box and both combos; the SelectionChanged handlers are attached afterwards.
        Load();
        // Any exception from attaching search is ignored, so the dialog opens either way.
        try { Helpers.ComboSearch.Attach(cmbProject); }
        catch { }
        try { Helpers.ComboSearch.Attach(cmbDept); } catch { }
        cmbDept.SelectionChanged += (_, __) =>
        {
            // A real department chosen while the scope is still All moves the scope to Department;
            // the placeholder has an empty Tag and never does this, and an explicit Project or
            // Employees choice is kept.
            if (cmbDept.SelectedItem is ComboBoxItem it && (it.Tag?.ToString() ?? "") != ""
                && _rAll.IsChecked == true) _rDept.IsChecked = true;
            Filter();
        };
        cmbProject.SelectionChanged += (_, __) =>
        {
            // Same rule as the department combo: only a real project moves the scope off All, and
            // the list is always re-filtered.
            if (cmbProject.SelectedItem is ComboBoxItem it && (it.Tag?.ToString() ?? "") != ""
                && _rAll.IsChecked == true) _rProj.IsChecked = true;
            Filter();
        };
        Sync();
    }

    private void Load()
    {
        // Arabic mode reads aname and English mode reads ename; NULLIF plus ISNULL falls back to
        // aname when the English name is null or empty.
        string nCol = _ar ? "aname" : "ename";
        // Placeholder items carry an empty Tag, which Filter treats as no restriction and Accept
        // rejects.
        cmbDept.Items.Add(new ComboBoxItem { Content = T("— كل الأقسام —", "— All departments —"), Tag = "" });
        cmbProject.Items.Add(new ComboBoxItem { Content = T("— كل المشاريع —", "— All projects —"), Tag = "" });
        try
        {
            // Each item's Tag is the department code, which Filter compares with the employee's
            // dept_id text and LocalWhere parses as an integer.
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $"SELECT code, ISNULL(NULLIF({nCol},''), aname) AS n FROM departments WHERE is_active = 1 ORDER BY 2").Rows)
                cmbDept.Items.Add(new ComboBoxItem { Content = r["n"]?.ToString() ?? "", Tag = r["code"]?.ToString() ?? "" });
        }
        catch { }
        // المشاريع مع عدد موظفيها
        try
        {
            // Items read like "P1 — Site A (12)", where the count is distinct employees with an
            // active, not-deleted assignment; a null status counts as Active, and is_deleted is
            // compared as lowercase text so both 1 and 'true' exclude a row.
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $@"SELECT p.code, ISNULL(NULLIF(p.{nCol},''), p.aname) AS n,
                        (SELECT COUNT(DISTINCT a.emp_code) FROM project_manpower_assign a WHERE a.project_code = p.code AND ISNULL(a.status,'Active') = 'Active'
                            AND ISNULL(LOWER(CONVERT(VARCHAR(10), a.is_deleted)), '0') NOT IN ('1','true')) AS cnt
                    FROM projects p WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), p.is_deleted)), '0') NOT IN ('1','true') ORDER BY p.code").Rows)
                cmbProject.Items.Add(new ComboBoxItem { Content = $"{r["code"]} — {r["n"]} ({r["cnt"]})", Tag = r["code"]?.ToString() ?? "" });
        }
        catch { }
        // The outer try guards the employee query, while the inner one lets a failing assignment
        // query leave _empProj empty without stopping employees from loading.
        try
        {
            string dnCol = _ar ? "full_name_ar" : "full_name_en";
            // المشاريع الحالية لكل موظف (من تخصيص المانبور الحالي) لفلترة المشروع.
            try
            {
                // Uses the same active and not-deleted rules as the project count query, so
                // filtering by a project lists the employees that were counted for it.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $@"SELECT emp_code, CONVERT(NVARCHAR(50), project_code) AS pc FROM project_manpower_assign
                            WHERE ISNULL(status,'Active') = 'Active' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')").Rows)
                {
                    string ec = r["emp_code"]?.ToString()?.Trim() ?? "", pc = r["pc"]?.ToString()?.Trim() ?? "";
                    // Rows with an empty employee or project code are skipped.
                    if (ec.Length == 0 || pc.Length == 0) continue;
                    // One set per employee, created on its first row, so an employee assigned to
                    // several projects matches any of them.
                    if (!_empProj.TryGetValue(ec, out var hs)) _empProj[ec] = hs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    hs.Add(pc);
                }
            }
            catch { }
            // The name falls back to the English and then the Arabic full name when the language
            // column is empty, and ORDER BY 3 sorts by that resolved name; dept_id is turned into
            // text for comparison with the combo Tag.
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $@"SELECT emp_code, ISNULL(CONVERT(NVARCHAR(50), dept_id), '') AS dept, ISNULL(NULLIF({dnCol},''), ISNULL(full_name_en, full_name_ar)) AS n FROM employees WHERE is_active = 1 ORDER BY 3").Rows)
            {
                var code = r["emp_code"]?.ToString()?.Trim() ?? "";
                // A repeated emp_code overwrites its department entry but still adds a second list
                // entry.
                _empDept[code] = r["dept"]?.ToString()?.Trim() ?? "";
                // الرقم الوظيفى بدل الكود الداخلى بالعرض (البحث/الحفظ بالكود)
                string hr = Helpers.EmployeeNoCache.Get(code);
                var cb = new CheckBox { Content = $"{(hr.Length > 0 ? hr : code)} — {r["n"]}", Margin = new Thickness(2) };
                // Ticking refreshes the count and switches the scope to Selected employees unless
                // _syncing is set; unticking only refreshes the count.
                cb.Checked += (_, __) => { Count(); if (!_syncing) _rEmp.IsChecked = true; };
                cb.Unchecked += (_, __) => Count();
                _all.Add((code, $"{code} {hr} {r["n"]}".ToLowerInvariant(), cb));
            }
        }
        catch { }
        // With no search text and no combo selection yet, this first pass lists every employee.
        Filter();
        Count();
    }

    private void Filter()
    {
        // For example, the query "ali" matches the key "e001 1234 ali hassan" through the
        // substring test below.
        string q = (_search.Text ?? "").Trim().ToLowerInvariant();
        string dept = cmbDept.SelectedItem is ComboBoxItem di ? di.Tag?.ToString() ?? "" : "";
        string proj = cmbProject.SelectedItem is ComboBoxItem pi ? pi.Tag?.ToString() ?? "" : "";
        // The same checkbox objects are cleared and re-added, so ticks survive every filter
        // change.
        _emps.Items.Clear();
        foreach (var (code, key, cb) in _all)
        {
            // Because && binds tighter than ||, the three tests combine first and any ticked
            // employee is shown regardless; with department D2 selected, a ticked employee from D5
            // stays listed.
            bool show = (q.Length == 0 || key.Contains(q))
                && (dept.Length == 0 || (_empDept.TryGetValue(code, out var d) && d == dept))
                && (proj.Length == 0 || (_empProj.TryGetValue(code, out var pp) && pp.Contains(proj)))
                // المحدَّدون يبقون ظاهرين حتى لو خرجوا بالفلتر
                || cb.IsChecked == true;
            if (show) _emps.Items.Add(cb);
        }
    }

    /// <summary>
    /// Counts ticks across all employees, not only the visible ones.
    /// </summary>
    private void Count() => _sel.Text = T($"المحدَّدون: {_all.Count(x => x.Cb.IsChecked == true)}", $"Selected: {_all.Count(x => x.Cb.IsChecked == true)}");

    private void Sync()
    {
    }

    /// <summary>
    /// Radios are checked in the order Department, Project, Employees, and anything else falls back
    /// to All; a failed check returns without setting DialogResult, so the dialog stays open.
    /// </summary>
    private void Accept()
    {
        if (_rDept.IsChecked == true)
        {
            if (cmbDept.SelectedItem is not ComboBoxItem it || (it.Tag?.ToString() ?? "") == "")
            { msgs.Show(T("اختر القسم", "Select the department")); return; }
            Kind = ScopeKind.Department; Value = it.Tag?.ToString() ?? ""; Label = it.Content?.ToString() ?? "";
        }
        else if (_rProj.IsChecked == true)
        {
            if (cmbProject.SelectedItem is not ComboBoxItem it || (it.Tag?.ToString() ?? "") == "")
            { msgs.Show(T("اختر المشروع", "Select the project")); return; }
            Kind = ScopeKind.Project; Value = it.Tag?.ToString() ?? ""; Label = it.Content?.ToString() ?? "";
        }
        else if (_rEmp.IsChecked == true)
        {
            // Collects ticked employees in load order, including ones hidden by the current
            // filter.
            EmpCodes = _all.Where(x => x.Cb.IsChecked == true).Select(x => x.Code).ToList();
            if (EmpCodes.Count == 0) { msgs.Show(T("اختر موظفاً واحداً على الأقل", "Select at least one employee")); return; }
            Kind = ScopeKind.Employees; Label = T($"{EmpCodes.Count} موظف", $"{EmpCodes.Count} employee(s)");
        }
        else { Kind = ScopeKind.All; Label = T("كل الموظفين", "All employees"); }
        // From this state LocalWhere parses a department Value as an integer and uses -1 when it
        // is not numeric, while PgWhere trims and uppercases each employee code so it matches
        // UPPER(TRIM(e.emp_code)).
        DialogResult = true;
    }

    /// <summary>شرط النطاق لقاعدة SQL Server المحلية (e = جدول الموظفين).</summary>
    public string LocalWhere() => Kind switch
    {
        ScopeKind.Department => $" AND e.dept_id = {(int.TryParse(Value, out int did) ? did : -1)}",
        ScopeKind.Project => " AND EXISTS (SELECT 1 FROM project_manpower_assign a WHERE a.emp_code = e.emp_code AND a.project_code = N'" + Esc(Value) + @"'
                                          AND ISNULL(a.status,'Active') = 'Active' AND ISNULL(LOWER(CONVERT(VARCHAR(10), a.is_deleted)), '0') NOT IN ('1','true'))",
        ScopeKind.Employees => " AND e.emp_code IN (" + string.Join(",", EmpCodes.Select(c => "N'" + Esc(c) + "'")) + ")",
        _ => "",
    };

    /// <summary>شرط النطاق لقاعدة PostgreSQL (e = جدول الموظفين).</summary>
    public string PgWhere() => Kind switch
    {
        ScopeKind.Department => " AND e.dept_id::text = '" + EscP(Value) + "'",
        ScopeKind.Project => " AND EXISTS (SELECT 1 FROM project_manpower_assign a WHERE a.company_code::text = e.company_code::text AND UPPER(TRIM(a.emp_code::text)) = UPPER(TRIM(e.emp_code::text))\n                                          AND a.project_code::text = '" + EscP(Value) + @"' AND COALESCE(a.status,'Active') = 'Active' AND LOWER(COALESCE(a.is_deleted::text,'false')) NOT IN ('1','true','t'))",
        // الكود مقصوص المسافات وبأحرف كبيرة ليطابق UPPER(TRIM)
        ScopeKind.Employees => " AND UPPER(TRIM(e.emp_code::text)) IN (" + string.Join(",", EmpCodes.Select(c => "'" + EscP(c.Trim().ToUpperInvariant()) + "'")) + ")",
        _ => "",
    };

    /// <summary>
    /// Parses a hex color string into a new brush; a string ColorConverter cannot parse throws.
    /// </summary>
    private static SolidColorBrush B(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
    /// <summary>
    /// Gives every button the same flat style; callers override height, padding and font afterwards
    /// for the smaller tick and clear buttons.
    /// </summary>
    private static Button Btn(string t, string c) => new()
    {
        Content = t, Height = 38, MinWidth = 110, Padding = new Thickness(14, 2, 14, 2),
        FontWeight = FontWeights.SemiBold, Foreground = Brushes.White,
        Background = B(c), BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand
    };
    /// <summary>
    /// Doubles single quotes so a code can sit inside a quoted literal; LocalWhere wraps it as N'…'
    /// for Unicode, while PgWhere uses EscP with plain quotes.
    /// </summary>
    internal static string Esc(string v) => (v ?? "").Replace("'", "''");
    internal static string EscP(string v) => (v ?? "").Replace("'", "''");

    /// <summary>
    /// Applies the shared radio styling, and the common GroupName "scope" makes checking one radio
    /// uncheck the other three.
    /// </summary>
    private void Ri(RadioButton r, string text, Panel body, Brush fg)
    {
        r.Content = text; r.GroupName = "scope"; r.FontSize = 14;
        r.Foreground = fg;
        r.Margin = new Thickness(0, 8, 0, 4);
        r.Checked += (_, __) => Sync();
        body.Children.Add(r);
    }
}
