/*
 * Lets a user preview, save, reload, search and export each employee's monthly leave salary,
 * end-of-service and ticket provisions for a chosen month, import opening balances, and edit
 * provision settings. The constructor checks access, then builds the controls, loads the saved
 * month and applies the theme. All shown data lives in _rows. _preview records whether those rows
 * came from Compute (unsaved) or from LoadMonth (saved). Fill redraws the grid and summary from
 * _rows through the search filter. SaveCalc only writes after Calculate has run for the selected
 * month, and long work runs on Task.Run while Busy disables the registered buttons.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using U = Work_Hub.Payroll.Provisions.ProvisionUi;

namespace Work_Hub.Payroll.Provisions;

public class ProvisionCalcPage : UserControl, IThemeable
{
    /// <summary>
    /// The order matters: the access gate runs before anything is built, and EnsureLocal runs
    /// before LoadSaved reads from ProvisionService.
    /// </summary>
    public ProvisionCalcPage()
    {
        _isDarkMode = App.IsDarkMode;
        FlowDirection = U.Ar ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
        // When access is refused the constructor returns here, so the page keeps no built content
        // and LoadSaved and ApplyTheme are not called.
        if (!PermissionGate.RequireAccess(this, "payroll", Form, true)) return;
        // A sync service is created only when a connection string is set. Any failure is
        // swallowed, leaving _sync null, and that null is what SaveMonth, ImportOpening and Save
        // then receive.
        try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
        ProvisionService.EnsureLocal();
        Build();
        LoadSaved();
        ApplyTheme(_isDarkMode);
    }

    /// <summary>
    /// Screen key paired with "payroll" in both the access gate and the edit-permission check.
    /// </summary>
    internal const string Form = "ProvisionCalcForm";
    private bool _isDarkMode;
    private SyncService? _sync;
    private readonly DataGrid _dg = U.MakeGrid(false);
    private readonly TextBlock _lblSummary = new() { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 4), TextWrapping = System.Windows.TextWrapping.Wrap };
    private readonly TextBlock _lblStatus = new() { Margin = new Thickness(0, 6, 0, 0), TextWrapping = System.Windows.TextWrapping.Wrap };
    private readonly TextBox _txtSearch = new() { Width = 200, Height = 32, VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
    /// <summary>
    /// Build replaces this with the combo from U.MonthPicker, so the month handlers attach to that
    /// instance.
    /// </summary>
    private ComboBox _cmbMonth = new();
    private TextBox _txtYear = new();
    /// <summary>
    /// Holds every button created through B2, so Busy can toggle them together. Dialog buttons made
    /// with U.Btn directly are not in this list.
    /// </summary>
    private readonly List<Button> _busyButtons = new();
    private Grid _root = new();
    /// <summary>
    /// Replaced as a whole by LoadSaved and Calculate. If the load or compute throws, the previous
    /// rows stay in place.
    /// </summary>
    private List<ProvisionService.Row> _rows = new();
    /// <summary>
    /// Set to true only after a successful Calculate and reset to false by a successful LoadSaved.
    /// SaveCalc refuses to write unless it is true.
    /// </summary>
    private bool _preview;

    /// <summary>
    /// Wraps U.Btn and registers the button for Busy.
    /// </summary>
    private Button B2(string t, string c, RoutedEventHandler h)
    {
        var b = U.Btn(t, c, h);
        _busyButtons.Add(b);
        return b;
    }

    private void Build()
    {
        var stack = U.Header(this, U.Ar ? "🧾 احتساب المخصصات الشهرية" : "🧾 Monthly Provisions",
            U.Ar ? "مخصص بدل الإجازة ونهاية الخدمة وتذكرة الطيران لكل موظف عن الشهر، مع الرصيد الافتتاحي والمستخدَم والختامي. يُحتسب تلقائياً عند اعتماد المسير."
                 : "Each employee's leave salary, end-of-service and air ticket provision for the month, with opening, used and closing balances. It also runs automatically when a payroll is approved.",
            "calc");

        (_cmbMonth, _txtYear) = U.MonthPicker(DateTime.Today.AddMonths(-1));
        // The IsLoaded check skips reloads while the page is not loaded. The constructor's own
        // LoadSaved call covers the first load.
        _cmbMonth.SelectionChanged += (s, e) => { if (IsLoaded) LoadSaved(); };
        // Every focus loss reloads the saved month, even when the year did not change, and that
        // drops any unsaved preview.
        _txtYear.LostFocus += (s, e) => LoadSaved();
        var bar = new WrapPanel();
        bar.Children.Add(U.L(U.Ar ? "الشهر:" : "Month:"));
        bar.Children.Add(_cmbMonth);
        bar.Children.Add(_txtYear);
        bar.Children.Add(U.L(U.Ar ? "بحث:" : "Search:"));
        bar.Children.Add(_txtSearch);
        // Searching only re-filters the rows already held and does not reload them.
        _txtSearch.TextChanged += (s, e) => Fill();
        stack.Children.Add(bar);

        var row2 = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        // Without edit rights only "Show saved" and "Excel" appear. Calculate, save, opening
        // balances and settings are hidden.
        var canEdit = PermissionGate.CanEditScreen("payroll", Form);
        if (canEdit) row2.Children.Add(B2(U.Ar ? "🧮 احتساب (معاينة)" : "🧮 Calculate (preview)", "#7C3AED", async (s, e) => await Calculate()));
        if (canEdit) row2.Children.Add(B2(U.Ar ? "💾 حفظ الاحتساب" : "💾 Save calculation", "#16A34A", async (s, e) => await SaveCalc()));
        row2.Children.Add(B2(U.Ar ? "📂 عرض المحفوظ" : "📂 Show saved", "#2563EB", (s, e) => LoadSaved()));
        row2.Children.Add(B2(U.Ar ? "📤 Excel" : "📤 Excel", "#0F766E", (s, e) => DoExport()));
        if (canEdit) row2.Children.Add(B2(U.Ar ? "📥 أرصدة افتتاحية" : "📥 Opening balances", "#F59E0B", (s, e) => ImportOpening()));
        if (canEdit) row2.Children.Add(B2(U.Ar ? "⚙\uFE0F الإعدادات" : "⚙\uFE0F Settings", "#64748B", (s, e) => EditSettings()));
        stack.Children.Add(row2);

        // _root is kept so ApplyTheme can recolour the background later.
        _root = U.Layout(stack, _lblSummary, _dg, _lblStatus);
        Content = _root;
    }

    private void Busy(bool b) { foreach (var x in _busyButtons) x.IsEnabled = !b; }

    /// <summary>
    /// Every action calls this first. On an unreadable month it writes the error to the status line
    /// and returns false, so the caller exits.
    /// </summary>
    private bool Month(out int y, out int m)
    {
        if (U.ReadMonth(_cmbMonth, _txtYear, out y, out m)) return true;
        U.Status(_lblStatus, U.Ar ? "السنة غير صحيحة" : "Invalid year", false);
        return false;
    }

    /// <summary>
    /// Reads the stored calculation for the selected month and marks the rows as saved.
    /// </summary>
    private void LoadSaved()
    {
        if (!Month(out var year, out var month)) return;
        try
        {
            _rows = ProvisionService.LoadMonth(year, month);
            _preview = false;
            Fill();
            // An empty result is reported as guidance rather than as an error.
            U.Status(_lblStatus, _rows.Count == 0
                ? (U.Ar ? $"لا يوجد احتساب محفوظ لشهر {year}-{month:D2}. اضغط «احتساب» للمعاينة ثم «حفظ»."
                        : $"No saved calculation for {year}-{month:D2}. Press «Calculate» to preview, then «Save».")
                : (U.Ar ? $"المحفوظ لشهر {year}-{month:D2}" : $"Saved for {year}-{month:D2}"), true);
        }
        catch (Exception ex) { U.Status(_lblStatus, ex.Message, false); }
    }

    /// <summary>
    /// Computes the month without saving it. The rows are shown as a preview until SaveCalc writes
    /// them.
    /// </summary>
    private async Task Calculate()
    {
        if (!Month(out var year, out var month)) return;
        Busy(true);
        U.Status(_lblStatus, U.Ar ? "⏳ جارٍ الاحتساب…" : "⏳ Calculating…", true);
        try
        {
            // The computation runs off the UI thread. The code after the await resumes on the UI
            // thread, so Fill can touch controls.
            _rows = await Task.Run(() => ProvisionService.Compute(year, month, ""));
            _preview = true;
            Fill();
            var later = ProvisionService.LaterMonths(year, month);
            var msg = U.Ar ? $"معاينة {year}-{month:D2}: {_rows.Count:N0} موظف — لم تُحفظ بعد."
                           : $"Preview {year}-{month:D2}: {_rows.Count:N0} employees — not saved yet.";
            // When later months already hold calculations, a warning is appended. The status flag
            // is then false instead of true.
            if (later > 0) msg += U.Ar ? $" ⚠ يوجد {later} شهر لاحق محتسب؛ أعد احتسابها بعد الحفظ."
                                        : $" ⚠ {later} later month(s) are calculated; recalculate them after saving.";
            U.Status(_lblStatus, msg, later == 0);
        }
        catch (Exception ex) { U.Status(_lblStatus, ex.Message, false); }
        finally { Busy(false); }
    }

    /// <summary>
    /// Saves the previewed rows after the user confirms, then reloads them from storage.
    /// </summary>
    private async Task SaveCalc()
    {
        if (!Month(out var year, out var month)) return;
        // Only the first row's Year and Month are compared. A preview of month 3 with month 4 now
        // selected fails the check and asks for a new Calculate.
        if (!_preview || _rows.Count == 0 || _rows[0].Year != year || _rows[0].Month != month)
        {
            U.Status(_lblStatus, U.Ar ? "اضغط «احتساب» للشهر المختار أولاً." : "Press «Calculate» for the selected month first.", false);
            return;
        }
        // Rows flagged Exists already have a stored calculation. The confirmation tells how many
        // of them will be replaced.
        var existing = _rows.Count(r => r.Exists);
        var msg = U.Ar
            ? $"حفظ مخصصات {year}-{month:D2} لعدد {_rows.Count:N0} موظف؟" + (existing > 0 ? $"\nسيُستبدل الاحتساب السابق لعدد {existing:N0} موظف." : "")
            : $"Save the {year}-{month:D2} provisions for {_rows.Count:N0} employees?" + (existing > 0 ? $"\nThe previous calculation for {existing:N0} employees will be replaced." : "");
        if (!Work_Hub.Tools.msk_ask.Show(msg)) return;

        Busy(true);
        U.Status(_lblStatus, U.Ar ? "⏳ جارٍ الحفظ…" : "⏳ Saving…", true);
        try
        {
            // The field values are copied to locals, so the background save works on the rows and
            // sync service as they were at this point.
            var rows = _rows;
            var sync = _sync;
            var done = await Task.Run(() => ProvisionService.SaveMonth(sync, rows, "Calc"));
            // The reload clears _preview, so a further save needs a new Calculate. The status set
            // by the reload is then overwritten with the save result.
            LoadSaved();
            U.Status(_lblStatus, U.Ar ? $"✓ حُفظت مخصصات {done:N0} موظف لشهر {year}-{month:D2}" : $"✓ Saved provisions for {done:N0} employees for {year}-{month:D2}", true);
        }
        catch (Exception ex) { U.Status(_lblStatus, ex.Message, false); }
        finally { Busy(false); }
    }

    /// <summary>
    /// Returns all rows when the trimmed query is empty. Otherwise it keeps rows where Ee, Emp and
    /// Name, joined by spaces, contain the query, ignoring case.
    /// </summary>
    private IEnumerable<ProvisionService.Row> Filtered()
    {
        var q = (_txtSearch.Text ?? "").Trim();
        IEnumerable<ProvisionService.Row> rows = _rows;
        if (q.Length > 0)
            rows = _rows.Where(r => (r.Ee + " " + r.Emp + " " + r.Name).Contains(q, StringComparison.OrdinalIgnoreCase));
        return rows;
    }

    /// <summary>
    /// Each entry gives a key, the Arabic and English headers, a cell kind, and a group name ("LS",
    /// "EOS", "Ticket", or empty for none). Every key must have a case in Val, or its cells come
    /// out null.
    /// </summary>
    internal static readonly U.ColDef[] Cols =
    [
        new("ee", "الرقم الوظيفي", "EE No", Work_Hub.Services.XlsxBook.Kind.Text, ""),
        new("name", "الموظف", "Employee", Work_Hub.Services.XlsxBook.Kind.Text, ""),
        new("days", "أيام الخدمة", "Service days", Work_Hub.Services.XlsxBook.Kind.Num, ""),
        new("basic", "الأساسي", "Basic", Work_Hub.Services.XlsxBook.Kind.Money, ""),
        new("gross", "الإجمالي", "Gross", Work_Hub.Services.XlsxBook.Kind.Money, ""),
        new("ls_days", "أيام", "Days", Work_Hub.Services.XlsxBook.Kind.Num, "LS"),
        new("ls_open", "افتتاحي", "Opening", Work_Hub.Services.XlsxBook.Kind.Money, "LS"),
        new("ls_month", "الشهر", "Month", Work_Hub.Services.XlsxBook.Kind.Money, "LS"),
        new("ls_used", "المستخدَم", "Used", Work_Hub.Services.XlsxBook.Kind.Money, "LS"),
        new("ls_close", "ختامي", "Closing", Work_Hub.Services.XlsxBook.Kind.Money, "LS"),
        new("eos_rate", "أيام في السنة", "Days per year", Work_Hub.Services.XlsxBook.Kind.Num, "EOS"),
        new("eos_open", "افتتاحي", "Opening", Work_Hub.Services.XlsxBook.Kind.Money, "EOS"),
        new("eos_month", "الشهر", "Month", Work_Hub.Services.XlsxBook.Kind.Money, "EOS"),
        new("eos_used", "المستخدَم", "Used", Work_Hub.Services.XlsxBook.Kind.Money, "EOS"),
        new("eos_close", "ختامي", "Closing", Work_Hub.Services.XlsxBook.Kind.Money, "EOS"),
        new("tk_fare", "السعر", "Fare", Work_Hub.Services.XlsxBook.Kind.Money, "Ticket"),
        new("tk_months", "المدة بالأشهر", "Period in months", Work_Hub.Services.XlsxBook.Kind.Int, "Ticket"),
        new("tk_open", "افتتاحي", "Opening", Work_Hub.Services.XlsxBook.Kind.Money, "Ticket"),
        new("tk_month", "الشهر", "Month", Work_Hub.Services.XlsxBook.Kind.Money, "Ticket"),
        new("tk_used", "المستخدَم", "Used", Work_Hub.Services.XlsxBook.Kind.Money, "Ticket"),
        new("tk_close", "ختامي", "Closing", Work_Hub.Services.XlsxBook.Kind.Money, "Ticket"),
        new("m_total", "مخصص الشهر", "Month provision", Work_Hub.Services.XlsxBook.Kind.Money, ""),
        new("c_total", "إجمالي الرصيد", "Total balance", Work_Hub.Services.XlsxBook.Kind.Money, ""),
        new("notes", "ملاحظات", "Notes", Work_Hub.Services.XlsxBook.Kind.Text, ""),
    ];

    /// <summary>
    /// Maps a column key to the row value. "ee" falls back to Emp when Ee is empty, and unknown
    /// keys give null.
    /// </summary>
    internal static object? Val(ProvisionService.Row r, string k) => k switch
    {
        "ee" => r.Ee.Length > 0 ? r.Ee : r.Emp,
        "name" => r.Name,
        "days" => r.ServiceDays,
        "basic" => r.Basic,
        "gross" => r.Gross,
        "ls_days" => r.LsDays, "ls_open" => r.LsOpen, "ls_month" => r.LsMonth, "ls_used" => r.LsUsed, "ls_close" => r.LsClose,
        "eos_rate" => r.EosRate, "eos_open" => r.EosOpen, "eos_month" => r.EosMonth, "eos_used" => r.EosUsed, "eos_close" => r.EosClose,
        "tk_fare" => r.TkFare, "tk_months" => r.TkMonths, "tk_open" => r.TkOpen, "tk_month" => r.TkMonth, "tk_used" => r.TkUsed, "tk_close" => r.TkClose,
        "m_total" => r.MonthTotal, "c_total" => r.CloseTotal, "notes" => r.Notes,
        _ => null
    };

    /// <summary>
    /// Rebuilds the whole table on every call. The summary totals are summed over the filtered
    /// list, so they follow the search box.
    /// </summary>
    private void Fill()
    {
        var dt = U.Table(Cols, false, true);
        var list = Filtered().ToList();
        foreach (var r in list) U.AddRow(dt, Cols, r.Emp, k => Val(r, k), false);
        _dg.ItemsSource = dt.DefaultView;
        _lblSummary.Text = (_preview ? (U.Ar ? "👁 معاينة غير محفوظة · " : "👁 Unsaved preview · ") : "") +
                           (U.Ar
                               ? $"الموظفون: {list.Count:N0} · مخصص الشهر — بدل الإجازة {list.Sum(x => x.LsMonth):N2} · نهاية الخدمة {list.Sum(x => x.EosMonth):N2} · التذكرة {list.Sum(x => x.TkMonth):N2} · الإجمالي {list.Sum(x => x.MonthTotal):N2} · إجمالي الأرصدة {list.Sum(x => x.CloseTotal):N2}"
                               : $"Employees: {list.Count:N0} · Month provision — LS {list.Sum(x => x.LsMonth):N2} · EOS {list.Sum(x => x.EosMonth):N2} · Ticket {list.Sum(x => x.TkMonth):N2} · Total {list.Sum(x => x.MonthTotal):N2} · Total balances {list.Sum(x => x.CloseTotal):N2}");
    }

    /// <summary>
    /// The empty check looks at all rows, while the exported rows follow the current search. With
    /// year Y and month 3, the file name is Provisions_Y_03.xlsx.
    /// </summary>
    private void DoExport()
    {
        if (!Month(out var year, out var month)) return;
        if (_rows.Count == 0) { U.Status(_lblStatus, U.Ar ? "لا توجد بيانات للتصدير" : "Nothing to export", false); return; }
        try
        {
            // The subtitle line records whether the export is an unsaved preview or the saved
            // calculation.
            U.Export(this, $"Provisions_{year}_{month:D2}.xlsx",
                U.Ar ? $"المخصصات الشهرية {year}-{month:D2}" : $"Monthly Provisions {year}-{month:D2}",
                new List<string> { _preview ? (U.Ar ? "معاينة غير محفوظة" : "Unsaved preview") : (U.Ar ? "الاحتساب المحفوظ" : "Saved calculation") },
                Cols, Filtered().Select(r => new Func<string, object?>(k => Val(r, k))).ToList());
        }
        catch (Exception ex) { U.Status(_lblStatus, ex.Message, false); }
    }

    /// <summary>
    /// Opens a dialog that imports opening balances from an Excel file and can write a blank
    /// template.
    /// </summary>
    private void ImportOpening()
    {
        if (!Month(out var year, out var month)) return;
        var w = U.Dialog(this, U.Ar ? "الأرصدة الافتتاحية" : "Opening balances", 520);
        var panel = new StackPanel { Margin = new Thickness(16) };
        // Opening balances are stored as the closing of the month before the selected one.
        // Selecting month 1 gives month 12 of the previous year through AddMonths.
        var prev = new DateTime(year, month, 1).AddMonths(-1);
        panel.Children.Add(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Text = U.Ar
                ? $"تُستورد الأرصدة كإقفال شهر {prev:yyyy-MM}، فيبدأ منها احتساب شهر {year}-{month:D2}.\nالأعمدة: الرقم الوظيفي (EE No) · LS · EOS · Air Ticket. يُطابَق الموظف بالرقم الوظيفي."
                : $"Balances are imported as the closing of {prev:yyyy-MM}; the {year}-{month:D2} calculation starts from them.\nColumns: EE No · LS · EOS · Air Ticket. Employees are matched by EE No."
        });
        var y = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(0, 14, 0, 0) };
        y.Children.Add(U.Btn(U.Ar ? "📄 القالب" : "📄 Template", "#64748B", (s, e) =>
        {
            // After the template is written, it is opened with the shell. Failure to open it is
            // ignored, but a failure to write is shown.
            var dlg = new Microsoft.Win32.SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx", FileName = "Provision_Opening_Template.xlsx" };
            if (dlg.ShowDialog() != true) return;
            try
            {
                ProvisionService.WriteOpeningTemplate(dlg.FileName);
                try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true }); } catch { }
            }
            catch (Exception ex) { Work_Hub.Tools.msgs.Show(ex.Message); }
        }));
        y.Children.Add(U.Btn(U.Ar ? "📥 استيراد الملف" : "📥 Import file", "#16A34A", (s, e) =>
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" };
            if (dlg.ShowDialog() != true) return;
            try
            {
                // Returns the number of balances imported and a list of lines for employees that
                // could not be matched.
                var (imported, missing) = ProvisionService.ImportOpening(_sync, dlg.FileName, prev.Year, prev.Month);
                var msg = U.Ar ? $"✓ استُورد {imported:N0} رصيد افتتاحي لإقفال {prev:yyyy-MM}." : $"✓ Imported {imported:N0} opening balances as the {prev:yyyy-MM} closing.";
                // At most 30 unmatched lines are listed. With 45 missing, 30 lines are followed by
                // "… (+15)".
                if (missing.Count > 0) msg += "\n\n" + string.Join("\n", missing.Take(30)) + (missing.Count > 30 ? $"\n… (+{missing.Count - 30})" : "");
                Work_Hub.Tools.msgs.Show(msg);
                // The dialog closes with success only if something was imported. Otherwise it
                // stays open so another file can be tried.
                if (imported > 0) w.DialogResult = true;
            }
            catch (Exception ex) { Work_Hub.Tools.msgs.Show(ex.Message); }
        }));
        y.Children.Add(U.Btn(U.Ar ? "إغلاق" : "Close", "#94A3B8", (s, e) => w.DialogResult = false));
        panel.Children.Add(y);
        w.Content = panel;
        // The follow-up status is shown only when an import succeeded.
        if (w.ShowDialog() == true)
            U.Status(_lblStatus, U.Ar ? "✓ استُوردت الأرصدة الافتتاحية — احتسب الشهر الآن." : "✓ Opening balances imported — calculate the month now.", true);
    }

    /// <summary>
    /// Edits the settings returned by ProvisionService.Current in a modal dialog. Changes take
    /// effect only when the month is calculated again.
    /// </summary>
    private void EditSettings()
    {
        var cur = ProvisionService.Current();
        var w = U.Dialog(this, U.Ar ? "إعدادات المخصصات" : "Provision settings", 520);
        var panel = new StackPanel { Margin = new Thickness(16) };

        // Any stored value other than "gross" selects "Basic only".
        ComboBox Basis(string cur)
        {
            var c = new ComboBox { Height = 30 };
            c.Items.Add(new ComboBoxItem { Content = U.Ar ? "الأساسي فقط" : "Basic only", Tag = "basic" });
            c.Items.Add(new ComboBoxItem { Content = U.Ar ? "الأساسي والبدلات الثابتة" : "Basic + fixed allowances", Tag = "gross" });
            c.SelectedIndex = cur == "gross" ? 1 : 0;
            return c;
        }
        var cLs = Basis(cur.LsBase);
        var cEos = Basis(cur.EosBase);
        var cTk = new ComboBox { Height = 30 };
        cTk.Items.Add(new ComboBoxItem { Content = U.Ar ? "كل سنة (12 شهراً)" : "Every year (12 months)", Tag = 12 });
        cTk.Items.Add(new ComboBoxItem { Content = U.Ar ? "كل سنتين (24 شهراً)" : "Every two years (24 months)", Tag = 24 });
        // Any stored period other than 12 shows the 24-month entry, and saving then stores 24.
        cTk.SelectedIndex = cur.TicketMonths == 12 ? 0 : 1;
        var chkAuto = new CheckBox { Content = U.Ar ? "احتساب المخصصات تلقائياً عند اعتماد المسير" : "Calculate provisions automatically when a payroll is approved", IsChecked = cur.AutoOnApprove, Margin = new Thickness(0, 12, 0, 0) };
        var chkCost = new CheckBox { Content = U.Ar ? "استخدام المخصصات المحسوبة لكل موظف في تقرير تكلفة المشاريع (بدل النسب الثابتة)" : "Use each employee's calculated provisions in the project costing report (instead of fixed percentages)", IsChecked = cur.UseInCosting, Margin = new Thickness(0, 8, 0, 0) };

        U.Field(panel, U.Ar ? "أساس بدل الإجازة (LS)" : "Leave salary (LS) basis", cLs);
        U.Field(panel, U.Ar ? "أساس نهاية الخدمة (EOS)" : "End of service (EOS) basis", cEos);
        U.Field(panel, U.Ar ? "مدة استحقاق التذاكر الافتراضية (لمن لا يحدد ملفه المدة)" : "Default ticket entitlement period (when the employee file does not set it)", cTk);
        panel.Children.Add(chkAuto);
        panel.Children.Add(chkCost);
        panel.Children.Add(new TextBlock { Text = U.Ar ? "الإعداد للشركة. أجر اليوم لبدل الإجازة يتبع إعداد «القسمة على 365» في تسوية الإجازة." : "Company setting. The leave-salary daily rate follows the «divide by 365» leave settlement setting.", Opacity = 0.7, TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0) });

        var y = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(0, 14, 0, 0) };
        y.Children.Add(U.Btn(U.Ar ? "💾 حفظ" : "💾 Save", "#16A34A", (s, e) =>
        {
            // If a combo has no selection, the save falls back to "basic" and to 24 months.
            var s2 = new ProvisionService.Settings
            {
                LsBase = (cLs.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "basic",
                EosBase = (cEos.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "basic",
                TicketMonths = (cTk.SelectedItem as ComboBoxItem)?.Tag is int tm ? tm : 24,
                AutoOnApprove = chkAuto.IsChecked == true, UseInCosting = chkCost.IsChecked == true,
            };
            // On failure the error is shown and the dialog stays open with the user's choices.
            if (!ProvisionService.Save(s2, _sync, out var err)) { Work_Hub.Tools.msgs.Show((U.Ar ? "تعذّر الحفظ: " : "Save failed: ") + err); return; }
            w.DialogResult = true;
        }));
        y.Children.Add(U.Btn(U.Ar ? "إلغاء" : "Cancel", "#94A3B8", (s, e) => w.DialogResult = false));
        panel.Children.Add(y);
        w.Content = panel;
        if (w.ShowDialog() == true)
            U.Status(_lblStatus, U.Ar ? "✓ حُفظت الإعدادات — أعد الاحتساب ليُطبَّق التغيير." : "✓ Settings saved — recalculate to apply the change.", true);
    }

    /// <summary>
    /// Stores the mode and recolours only the root background. The other controls keep the colours
    /// given when they were made.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        _root.Background = U.B(isDarkMode ? "#0F172A" : "#F1F5F9");
    }
}
