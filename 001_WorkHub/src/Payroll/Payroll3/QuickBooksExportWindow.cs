/*
 * Shows a period's payroll journal export to QuickBooks. The constructor loads the saved account
 * settings, builds the controls, and then fills them from the period and its lock snapshot. The
 * mapping grid has one row per company, and the first row is the default. Save and Export both
 * read the grid and pickers back into the same settings object first. Export builds journal
 * entries from the snapshot lines and stops if any entry is not ready. It then writes one file per
 * book, records each one in the export log in memory, and saves the log once at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Services;
using QB = Work_Hub.Services.QuickBooksJournal;

namespace Work_Hub.Payroll.Payroll3;

/// <summary>
/// قيد رواتب الفترة المقفلة إلى QuickBooks: ربط الحسابات لكل شركة، ثم ملف IIF أو CSV لكل شركة وعملة
/// من لقطة التسليم المحفوظة عند القفل.
/// </summary>
public class QuickBooksExportWindow : Window
{
    private readonly int _periodId;
    private readonly SyncService? _sync;
    private readonly bool _ar = App.Language == 0;
    private readonly QB.Config _cfg;
    /// <summary>
    /// Row i of this table belongs to company id ids[i], the list kept in
    /// ExtendedProperties["ids"]. The "sub" column holds only display text, so the id is never read
    /// back from the cells.
    /// </summary>
    private readonly DataTable _map = new();
    private readonly DataGrid _grid = new() { AutoGenerateColumns = true, CanUserAddRows = false, CanUserDeleteRows = false, Height = 230, Margin = new Thickness(0, 6, 0, 6) };
    private readonly ComboBox _cmbFormat = new() { Width = 200, Margin = new Thickness(6, 0, 16, 0) };
    private readonly ComboBox _cmbDateFmt = new() { Width = 120, Margin = new Thickness(6, 0, 16, 0) };
    private readonly DatePicker _dpDate = new() { Width = 130, Margin = new Thickness(6, 0, 0, 0) };
    private readonly TextBlock _lblInfo = new() { TextWrapping = TextWrapping.Wrap, FontWeight = FontWeights.SemiBold };
    private readonly TextBlock _lblStatus = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
    private QB.PeriodInfo? _period;
    /// <summary>
    /// Starts as an empty snapshot, so its members can be read even if Load fails before assigning
    /// it.
    /// </summary>
    private QB.Snapshot _snap = new();

    public QuickBooksExportWindow(int periodId, SyncService? sync)
    {
        _periodId = periodId; _sync = sync;
        Title = "QuickBooks";
        Width = 980; Height = 560;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        FlowDirection = _ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        // Must run before Build, because Build selects the format and date-format items from _cfg.
        _cfg = QB.LoadConfig();
        Build();
        Load();
    }

    private string T(string ar, string en) => _ar ? ar : en;

    private static Button Btn(string text, string hex, RoutedEventHandler h)
    {
        var b = new Button { Content = text, Padding = new Thickness(14, 6, 14, 6), Margin = new Thickness(0, 0, 8, 0), Foreground = System.Windows.Media.Brushes.White, BorderThickness = new Thickness(0),
            Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex)) };
        b.Click += h;
        return b;
    }

    private void Build()
    {
        var root = new StackPanel { Margin = new Thickness(16) };
        root.Children.Add(_lblInfo);

        _cmbFormat.Items.Add(new ComboBoxItem { Content = "QuickBooks Desktop (IIF)", Tag = "iif" });
        _cmbFormat.Items.Add(new ComboBoxItem { Content = "QuickBooks Online (CSV)", Tag = "csv" });
        // Any saved format other than "csv" selects the IIF item at index 0.
        _cmbFormat.SelectedIndex = _cfg.Format == "csv" ? 1 : 0;
        foreach (var f in QB.DateFormats) _cmbDateFmt.Items.Add(f);
        // If the saved date format is not one of the items, nothing is selected, and ReadConfig
        // then falls back to DateFormats[0].
        _cmbDateFmt.SelectedItem = _cfg.DateFormat;
        var bar = new WrapPanel { Margin = new Thickness(0, 10, 0, 0) };
        bar.Children.Add(new TextBlock { Text = T("الصيغة:", "Format:"), VerticalAlignment = VerticalAlignment.Center });
        bar.Children.Add(_cmbFormat);
        bar.Children.Add(new TextBlock { Text = T("صيغة التاريخ:", "Date format:"), VerticalAlignment = VerticalAlignment.Center });
        bar.Children.Add(_cmbDateFmt);
        bar.Children.Add(new TextBlock { Text = T("تاريخ القيد:", "Journal date:"), VerticalAlignment = VerticalAlignment.Center });
        bar.Children.Add(_dpDate);
        root.Children.Add(bar);

        root.Children.Add(new TextBlock { Margin = new Thickness(0, 12, 0, 0), TextWrapping = TextWrapping.Wrap,
            Text = T("الحسابات لكل شركة (السطر الأول = الافتراضي لكل الشركات؛ الخانة الفارغة في شركة تأخذ حساب الافتراضي):",
                     "Accounts per company (the first line is the default for all companies; an empty cell of a company takes the default account):") });
        _map.Columns.Add("sub", typeof(string)).Caption = T("الشركة", "Company");
        _map.Columns.Add("name", typeof(string)).Caption = T("اسم دفتر QuickBooks", "QuickBooks book name");
        foreach (var p in QB.Parts) _map.Columns.Add(p.Key, typeof(string)).Caption = _ar ? p.Arabic : p.English;
        // Headers are taken from the captions set above. The company column is read-only because
        // it is a label. A column named _id, if one appears, is not shown.
        _grid.AutoGeneratingColumn += (s, e) =>
        {
            e.Column.Header = _map.Columns[e.PropertyName].Caption;
            e.Column.IsReadOnly = e.PropertyName == "sub";
            if (e.PropertyName == "_id") e.Cancel = true;
        };
        root.Children.Add(_grid);

        var actions = new StackPanel { Orientation = Orientation.Horizontal };
        actions.Children.Add(Btn(T("💾 حفظ الحسابات", "💾 Save accounts"), "#2563EB", (s, e) => SaveConfig()));
        actions.Children.Add(Btn(T("📤 تصدير القيد", "📤 Export journal"), "#2CA01C", (s, e) => Export()));
        actions.Children.Add(Btn(T("إغلاق", "Close"), "#94A3B8", (s, e) => Close()));
        root.Children.Add(actions);
        root.Children.Add(_lblStatus);
        Content = new ScrollViewer { Content = root, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    }

    private void Status(string msg, bool ok)
    {
        _lblStatus.Text = msg;
        _lblStatus.Foreground = ok ? System.Windows.Media.Brushes.SeaGreen : System.Windows.Media.Brushes.Firebrick;
    }

    private void Load()
    {
        try
        {
            _period = QB.LoadPeriod(_periodId, _ar);
            _snap = QB.LoadSnapshot(_periodId);
            if (_period == null) { _lblInfo.Text = T("الفترة غير موجودة.", "The period does not exist."); return; }
            // Only a default; the user may pick another date, and Export recomputes the same
            // default if the picker is cleared.
            _dpDate.SelectedDate = QB.DefaultDate(_period.End, _period.Year, _period.Month);
            _lblInfo.Text = _snap.Exists
                ? T($"الفترة: {_period.Name} · لقطة القفل رقم {_snap.Rev} ({_snap.LockedAt}) · {_snap.EmpCount} موظف · الصافي {_snap.TotalNet:N2}",
                    $"Period: {_period.Name} · lock snapshot rev {_snap.Rev} ({_snap.LockedAt}) · {_snap.EmpCount} employees · net {_snap.TotalNet:N2}")
                : T($"الفترة: {_period.Name} — لا توجد لقطة قفل؛ اقفل الفترة من شاشة المسير أولاً.",
                    $"Period: {_period.Name} — there is no lock snapshot; lock the period in Payroll Processing first.");

            var (subs, _, _) = SubsidiaryFilter.Load(App.Language);
            // Maps company id to name, drops entries with an empty id, and keeps the first name
            // when an id repeats.
            var names = subs.Select(x => (Id: x.Id?.ToString() ?? "", Name: x.Name ?? "")).Where(x => x.Id.Length > 0).GroupBy(x => x.Id).ToDictionary(g => g.Key, g => g.First().Name);
            // The empty id stands for the default book and always stays first.
            var ids = new List<string> { "" };
            // Joins the distinct non-empty company ids from the snapshot lines and the saved
            // books, then sorts them. For example, snapshot ids B and A plus saved books A and C
            // give the list "", A, B, C.
            ids.AddRange(_snap.Lines.Select(l => l.Sub).Where(x => x.Length > 0).Concat(_cfg.Books.Select(b => b.Sub).Where(x => x.Length > 0)).Distinct().OrderBy(x => x));
            _map.Rows.Clear();
            foreach (var id in ids)
            {
                var r = _map.NewRow();
                // Shown as "id — name" when the name is known, otherwise as the bare id.
                r["sub"] = id.Length == 0 ? T("— الافتراضي —", "— Default —") : (names.TryGetValue(id, out var n) ? $"{id} — {n}" : id);
                var book = _cfg.Get(id);
                r["name"] = book?.Name ?? "";
                // A company with no saved book, or a part with no saved account, gets an empty
                // cell.
                foreach (var p in QB.Parts) r[p.Key] = book != null && book.Acc.TryGetValue(p.Key, out var a) ? a : "";
                _map.Rows.Add(r);
            }
            // Kept so that ReadConfig can turn each row back into its company id, since the
            // visible label cannot be parsed reliably.
            _map.ExtendedProperties["ids"] = ids;
            _grid.ItemsSource = _map.DefaultView;
        }
        catch (Exception ex) { Status(ex.Message, false); }
    }

    /// <summary>يقرأ الجدول والاختيارات إلى الإعداد.</summary>
    private void ReadConfig()
    {
        // The first call commits the pending cell edit and the second commits the row, so a value
        // still being typed reaches _map before it is read.
        _grid.CommitEdit(); _grid.CommitEdit();
        _cfg.Format = (_cmbFormat.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "iif";
        _cfg.DateFormat = _cmbDateFmt.SelectedItem as string ?? QB.DateFormats[0];
        var ids = (List<string>)_map.ExtendedProperties["ids"]!;
        // Books are rebuilt from the grid on every read. The loop stops at the shorter of the row
        // list and the id list.
        _cfg.Books.Clear();
        for (int i = 0; i < _map.Rows.Count && i < ids.Count; i++)
        {
            // The default row becomes a book whose Sub is the empty string.
            var book = new QB.Book { Sub = ids[i], Name = _map.Rows[i]["name"]?.ToString() ?? "" };
            foreach (var p in QB.Parts)
            {
                var v = (_map.Rows[i][p.Key]?.ToString() ?? "").Trim();
                // Blank cells are left out of Acc, so that part uses the default book's account,
                // as the grid's caption explains.
                if (v.Length > 0) book.Acc[p.Key] = v;
            }
            _cfg.Books.Add(book);
        }
    }

    private void SaveConfig()
    {
        try
        {
            ReadConfig();
            if (QB.SaveConfig(_cfg, _sync, out var err)) Status(T("✓ حُفظت الحسابات", "✓ Accounts saved"), true);
            else Status(T("تعذّر الحفظ: ", "Save failed: ") + err, false);
        }
        catch (Exception ex) { Status(ex.Message, false); }
    }

    private void Export()
    {
        // Two checks run before anything else: a lock snapshot must exist, and the period status
        // must be exactly "Closed".
        if (_period == null || !_snap.Exists) { Status(T("لا توجد لقطة قفل لهذه الفترة.", "This period has no lock snapshot."), false); return; }
        if (_period.Status != "Closed") { Status(T("الفترة غير مقفلة — اقفلها أولاً.", "The period is not locked — lock it first."), false); return; }
        try
        {
            ReadConfig();
            var (doc, memo, tag) = QB.Labels(_period.Code, _period.Year, _period.Month, _snap.Rev);
            // Entries come only from the lock snapshot lines, not from live payslips, with the
            // default currency passed in for the conversion.
            var entries = QB.Build(_cfg, _snap.Lines, doc, ErpPayrollHandoff.DefaultCurrency(), _ar);
            // One entry that is not ready blocks the whole export. Each such entry is reported
            // with either its unmapped account parts or an imbalance message.
            var bad = entries.Where(x => !x.Ready).ToList();
            if (bad.Count > 0)
            {
                Status(string.Join("\n", bad.Select(x => $"{x.BookName} {x.Currency}: " + (x.Missing.Count > 0
                    ? T("حسابات غير مربوطة: ", "unmapped accounts: ") + string.Join("، ", x.Missing)
                    : T("القيد غير متوازن", "the journal does not balance")))), false);
                return;
            }
            // The log is loaded once and updated in memory for each written file, so it is saved
            // only once after the loop.
            var log = QB.LoadLog(_period.Code);
            var date = _dpDate.SelectedDate ?? QB.DefaultDate(_period.End, _period.Year, _period.Month);
            int files = 0;
            // Grouping by book puts all of a company's currency entries into a single file.
            foreach (var book in entries.GroupBy(x => x.BookSub))
            {
                var name = book.First().BookName;
                var warn = QB.RepeatWarning(log, book.Key, name, _snap.Rev, _ar);
                // Declining the repeat warning, or cancelling the save dialog below, skips only
                // this book; the other books are still offered.
                if (warn.Length > 0 && !Tools.msk_ask.Show(warn)) continue;
                var dlg = new Microsoft.Win32.SaveFileDialog { FileName = QB.FileName(_cfg, tag, name), Filter = _cfg.Format == "csv" ? "CSV (*.csv)|*.csv" : "IIF (*.iif)|*.iif" };
                if (dlg.ShowDialog(this) != true) continue;
                File.WriteAllBytes(dlg.FileName, QB.FileBytes(_cfg, book, date, memo));
                // Recorded only after the file bytes have been written, using the snapshot
                // revision and the first entry's document number.
                QB.MarkExported(log, book.Key, _snap.Rev, book.First().DocNo, App.UserName ?? "");
                files++;
            }
            // The log is saved only when at least one file was written. If saving fails, the
            // written files remain on disk and only the log is missing.
            if (files > 0 && !QB.SaveLog(_period.Code, log, _sync, out var err))
            { Status(T("صُدّر الملف لكن تعذّر حفظ سجل التصدير: ", "Exported, but the export log was not saved: ") + err, false); return; }
            // When no file was written, the count shows 0 and the status is red.
            Status(T($"✓ صُدّر {files} ملف", $"✓ {files} file(s) exported"), files > 0);
        }
        catch (Exception ex) { Status(ex.Message, false); }
    }
}
