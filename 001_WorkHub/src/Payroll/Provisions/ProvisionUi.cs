/*
 * Shared builders for the code-built provision and report pages: a header with help and close
 * buttons, a four-row page layout, read-only grids fed from DataTables, small input helpers,
 * employee pickers, printing and Excel export. Columns come either as ColDef arrays, which Table
 * and AddRow turn into DataTables and Export turns into an XlsxBook sheet, or as ready XlsxBook
 * sheets, which SheetTable turns into string tables. The grid from MakeGrid takes each header from
 * the DataTable caption and hides the _key column that both table builders add. Ar reads
 * App.Language on every call, and numbers and dates are formatted with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Payroll.Provisions;

/// <summary>عناصر الواجهة المشتركة لصفحات المخصصات والتقارير المبنية بالكود: رأس الصفحة، الجدول، الأزرار، النوافذ والتصدير.</summary>
public static class ProvisionUi
{
    /// <summary>
    /// Read on each access, so text built after a language change follows the new language.
    /// </summary>
    public static bool Ar => App.Language == 0;
    /// <summary>
    /// Keeps formats such as "N2" giving "1,234.50" whatever the Windows regional settings are.
    /// </summary>
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>عمود جدول/تصدير: المفتاح، العنوان عربي/إنجليزي، النوع، ومجموعة العنوان الأعلى (LS/EOS/Ticket).</summary>
    public sealed record ColDef(string Key, string Ar, string En, XlsxBook.Kind Kind, string Group = "");

    /// <summary>
    /// Parses a color string such as "#2563EB" and returns a new brush on each call.
    /// </summary>
    public static SolidColorBrush B(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// Turns a group code into its localized label; unknown codes pass through unchanged.
    /// </summary>
    private static string GroupName(string g) => g switch
    {
        "LS" => Ar ? "بدل الإجازة" : "Leave salary (LS)",
        "EOS" => Ar ? "نهاية الخدمة" : "End of service (EOS)",
        "Ticket" => Ar ? "تذكرة الطيران" : "Air ticket",
        _ => g
    };

    /// <summary>
    /// For example, group "EOS" and English "Amount" with groups on give "End of service (EOS) ·
    /// Amount". With groups off, or no group, only "Amount" is shown.
    /// </summary>
    private static string Head(ColDef c, bool groups) => (groups && c.Group.Length > 0 ? GroupName(c.Group) + " · " : "") + (Ar ? c.Ar : c.En);

    // ------------------------------------------------------------ layout

    /// <summary>رأس الصفحة (العنوان والوصف وزرّا المساعدة والإغلاق)، ويعيد اللوحة التي تُضاف إليها أشرطة الأدوات.</summary>
    public static StackPanel Header(UserControl page, string title, string subtitle, string helpKey)
    {
        var stack = new StackPanel();
        var top = new DockPanel { LastChildFill = true, Margin = new Thickness(0, 0, 0, 10) };
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top };
        // The buttons are docked right and added before the titles, because LastChildFill makes
        // the last child, the titles, take the remaining width.
        DockPanel.SetDock(buttons, Dock.Right);
        buttons.Children.Add(Btn(Ar ? "❓ مساعدة" : "❓ Help", "#0EA5E9", (s, e) =>
        {
            // Uses the screen help when one is registered for the key; otherwise it shows the
            // title and subtitle in a message box.
            if (TourService.Has(helpKey)) Work_Hub.Windows.ScreenHelp.Show(page, helpKey);
            else Tools.msgs.Show(title + "\n\n" + subtitle);
        }));
        buttons.Children.Add(Btn("✕", "#EF4444", (s, e) =>
        {
            // Inside the desktop window the current page is closed; in any other ContentControl
            // the page is removed by clearing its content.
            if (Window.GetWindow(page) is desktop d) d.CloseCurrentPage();
            else if (page.Parent is ContentControl cc) cc.Content = null;
        }));
        top.Children.Add(buttons);
        var titles = new StackPanel();
        var t = new TextBlock { Text = title, FontSize = 20, FontWeight = FontWeights.Bold };
        // A resource reference, not a fixed brush, so the text color changes when the theme swaps
        // the "PrimaryText" resource.
        t.SetResourceReference(TextBlock.ForegroundProperty, "PrimaryText");
        var sub = new TextBlock { Text = subtitle, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0), Opacity = 0.75 };
        sub.SetResourceReference(TextBlock.ForegroundProperty, "SecondaryText");
        titles.Children.Add(t); titles.Children.Add(sub);
        top.Children.Add(titles);
        stack.Children.Add(top);
        return stack;
    }

    /// <summary>الصفحة: الرأس والأشرطة، الملخص، الجدول (يتمدد)، سطر الحالة.</summary>
    public static Grid Layout(StackPanel top, TextBlock summary, DataGrid dg, TextBlock status)
    {
        var inner = new Grid { Margin = new Thickness(16) };
        // Only the third row, the grid, is star-sized, so it takes all height left over after the
        // header, summary and status.
        foreach (var h in new[] { GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto })
            inner.RowDefinitions.Add(new RowDefinition { Height = h });
        UIElement[] parts = { top, summary, dg, status };
        for (int i = 0; i < parts.Length; i++) { Grid.SetRow(parts[i], i); inner.Children.Add(parts[i]); }
        // The outer grid is what pages color in ApplyTheme. The inner 16 px margin keeps content
        // off the edges while the background fills the whole page.
        var root = new Grid();
        root.Children.Add(inner);
        return root;
    }

    public static TextBlock L(string text) => new() { Text = text, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0), FontWeight = FontWeights.SemiBold };

    public static Button Btn(string text, string hex, RoutedEventHandler click)
    {
        var b = new Button
        {
            Content = text, Height = 32, Padding = new Thickness(12, 0, 12, 0), Margin = new Thickness(0, 0, 8, 0),
            Foreground = Brushes.White, Background = B(hex), BorderThickness = new Thickness(0), FontWeight = FontWeights.SemiBold,
            Cursor = System.Windows.Input.Cursors.Hand,
        };
        b.Click += click;
        return b;
    }

    public static void Status(TextBlock lbl, string msg, bool ok)
    {
        lbl.Text = msg;
        // Green for success, red for failure.
        lbl.Foreground = B(ok ? "#16A34A" : "#DC2626");
    }

    // ------------------------------------------------------------ grid

    /// <summary>جدول للقراءة يأخذ أعمدته من DataTable (العنوان = Caption، ويُخفى المفتاح «_key»). sortable=false للخانات المنسَّقة نصاً.</summary>
    public static DataGrid MakeGrid(bool sortable = true)
    {
        // Report pages pass false because SheetTable cells are formatted strings. Sorting them
        // would be textual, placing "1,000.00" before "200.00".
        var dg = new DataGrid
        {
            AutoGenerateColumns = true, IsReadOnly = true, CanUserAddRows = false, CanUserDeleteRows = false, CanUserSortColumns = sortable,
            SelectionMode = DataGridSelectionMode.Single, HeadersVisibility = DataGridHeadersVisibility.Column,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal, Margin = new Thickness(0, 6, 0, 0), RowHeight = 28,
        };
        dg.AutoGeneratingColumn += (s, e) =>
        {
            // Hides the row key column that Table and SheetTable add first.
            if (e.PropertyName == "_key") { e.Cancel = true; return; }
            // Replaces the generated header, which would be the column key, with the DataColumn
            // caption. The handler reads ItemsSource at generation time, which is after it has
            // been set.
            if (dg.ItemsSource is DataView v && v.Table != null && v.Table.Columns.Contains(e.PropertyName))
                e.Column.Header = v.Table.Columns[e.PropertyName].Caption;
        };
        return dg;
    }

    /// <summary>جدول بيانات بأعمدة ColDef: typed = أرقام حقيقية (للترتيب)، وإلا نص منسَّق؛ groups = المجموعة في العنوان.</summary>
    public static DataTable Table(ColDef[] cols, bool typed = true, bool groups = false)
    {
        var dt = new DataTable();
        dt.Columns.Add("_key", typeof(string));
        foreach (var c in cols)
        {
            // Untyped tables hold only strings. Typed ones use decimal for money and numbers and
            // int for integers, so the grid sorts them by value.
            var type = !typed ? typeof(string) : c.Kind switch
            {
                XlsxBook.Kind.Money or XlsxBook.Kind.Num => typeof(decimal),
                XlsxBook.Kind.Int => typeof(int),
                _ => typeof(string)
            };
            // Column keys must be unique, since DataTable rejects a second column with the same
            // name.
            dt.Columns.Add(c.Key, type).Caption = Head(c, groups);
        }
        return dt;
    }

    /// <summary>
    /// Examples: 1234.5 as Money gives "1,234.50", 1234.56 as Int gives "1,235", and 1234.5 as Num
    /// gives "1,234.5". A date gives "yyyy-MM-dd".
    /// </summary>
    public static string Format(object? v, XlsxBook.Kind k) => v switch
    {
        null => "",
        DateTime d => d.ToString("yyyy-MM-dd", Inv),
        decimal m => k == XlsxBook.Kind.Money ? m.ToString("N2", Inv) : k == XlsxBook.Kind.Int ? m.ToString("N0", Inv) : m.ToString("#,##0.##", Inv),
        int i => i.ToString("N0", Inv),
        double x => x.ToString("#,##0.##", Inv),
        _ => Convert.ToString(v, Inv) ?? ""
    };

    public static void AddRow(DataTable dt, ColDef[] cols, string key, Func<string, object?> val, bool typed = true)
    {
        var r = dt.NewRow();
        r["_key"] = key;
        foreach (var c in cols)
        {
            var v = val(c.Key);
            // String columns, and every column of an untyped table, get the formatted text. Typed
            // columns get the raw value converted, and a null leaves the cell as DBNull.
            if (!typed || dt.Columns[c.Key]!.DataType == typeof(string)) r[c.Key] = Format(v, c.Kind);
            else if (v != null) r[c.Key] = Convert.ChangeType(v, dt.Columns[c.Key]!.DataType, Inv);
        }
        dt.Rows.Add(r);
    }

    /// <summary>ورقة تقرير (XlsxBook) كجدول عرض: خانات منسَّقة نصاً وعنوان العمود «المجموعة · العنوان».</summary>
    public static DataTable SheetTable(XlsxBook.Sheet sh)
    {
        var dt = new DataTable();
        dt.Columns.Add("_key", typeof(string));
        foreach (var c in sh.Cols)
            if (!dt.Columns.Contains(c.Key)) dt.Columns.Add(c.Key, typeof(string)).Caption = c.Group.Length > 0 ? c.Group + " · " + c.Head : c.Head;
        int i = 0;
        foreach (var r in sh.Rows)
        {
            var row = dt.NewRow();
            // The row key is the row's index: "0", "1" and so on.
            row["_key"] = (i++).ToString(Inv);
            // A key missing from a row shows as "".
            foreach (var c in sh.Cols) row[c.Key] = Format(r.TryGetValue(c.Key, out var v) ? v : null, c.Kind);
            dt.Rows.Add(row);
        }
        return dt;
    }

    /// <summary>طباعة جدول نصي في نافذة المعاينة القياسية (حتى 26 عموداً).</summary>
    public static void Print(string title, IList<string> subs, (string[] Headers, double[] Widths, List<string[]> Rows, bool Landscape) t, bool dark)
    {
        // An empty table opens no preview.
        if (t.Rows.Count == 0) return;
        App.rep_hed1 = title;
        // Up to four sub-lines fill the header slots; any more are dropped.
        App.rep_sub_hed1 = subs.Count > 0 ? subs[0] : ""; App.rep_sub_hed2 = subs.Count > 1 ? subs[1] : "";
        App.rep_sub_hed3 = subs.Count > 2 ? subs[2] : ""; App.rep_sub_hed4 = subs.Count > 3 ? subs[3] : "";
        for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
        for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
        // At most 26 columns print; slots past the header count are switched off with width 0 and
        // an empty title.
        int cols = Math.Min(t.Headers.Length, 26);
        for (int i = 1; i <= 26; i++)
        {
            bool on = i <= cols;
            App.rep_cols_h[i] = on ? 0 : -10;
            // Widths must have at least as many entries as the printed columns.
            App.rep_cols_w[i] = on ? t.Widths[i - 1] : 0;
            App.rep_cols[i] = on ? t.Headers[i - 1] : "";
        }
        // Landscape maps to "2", portrait to "1".
        App.doc_orin = t.Landscape ? "2" : "1";
        // Every row array is reallocated one longer than the row count, so data from an earlier
        // print is dropped.
        int n = t.Rows.Count + 1;
        App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n];
        App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n]; App.data10 = new string[n];
        App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
        App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
        App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];
        App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n]; App.datasignature5 = new string[n];
        App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n]; App.datasignature10 = new string[n];
        App.datasignature11 = new string[n]; App.datasignature12 = new string[n]; App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
        App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n];
        App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n]; App.datalast10 = new string[n];
        App.datalast11 = new string[n]; App.datalast12 = new string[n]; App.datalast13 = new string[n]; App.datalast14 = new string[n];
        App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];
        // data[c] holds column c+1.
        var data = new[] { App.data1, App.data2, App.data3, App.data4, App.data5, App.data6, App.data7, App.data8, App.data9, App.data10, App.data11, App.data12, App.data13,
                           App.data14, App.data15, App.data16, App.data17, App.data18, App.data19, App.data20, App.data21, App.data22, App.data23, App.data24, App.data25, App.data26 };
        for (int r = 0; r < t.Rows.Count; r++)
            for (int c = 0; c < cols && c < t.Rows[r].Length; c++) data[c][r] = t.Rows[r][c];
        App.ReportName = title;
        // ShowDialog blocks until the preview closes.
        var win = new Tools.PrintPreviewWindow("Store_code", title);
        win.ApplyTheme(dark);
        win.ShowDialog();
    }

    // ------------------------------------------------------------ inputs

    /// <summary>اختيار شهر: قائمة الشهور وخانة السنة.</summary>
    public static (ComboBox, TextBox) MonthPicker(DateTime d)
    {
        var cmb = new ComboBox { Width = 120, Height = 32, Margin = new Thickness(0, 0, 6, 0) };
        for (int m = 1; m <= 12; m++)
            cmb.Items.Add(new ComboBoxItem { Content = Ar ? new CultureInfo("ar-EG").DateTimeFormat.GetMonthName(m) : Inv.DateTimeFormat.GetMonthName(m), Tag = m });
        cmb.SelectedIndex = d.Month - 1;
        var txt = new TextBox { Width = 60, Height = 32, Text = d.Year.ToString(Inv), VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0) };
        return (cmb, txt);
    }

    public static bool ReadMonth(ComboBox cmb, TextBox txt, out int y, out int m)
    {
        m = (cmb.SelectedItem as ComboBoxItem)?.Tag is int mm ? mm : 0;
        // Valid only when the trimmed year parses between 1900 and 9999 and a month 1 to 12 is
        // selected. For example, " 2024 " with March gives y 2024 and m 3. With nothing selected m
        // is 0 and the result is false.
        return int.TryParse((txt.Text ?? "").Trim(), NumberStyles.Integer, Inv, out y) && y is >= 1900 and <= 9999 && m is >= 1 and <= 12;
    }

    /// <summary>
    /// Fixed width, height sized to content, centered on the owner's window, with flow direction
    /// set by language.
    /// </summary>
    public static Window Dialog(FrameworkElement owner, string title, double width) => new()
    {
        Title = title, Width = width, SizeToContent = SizeToContent.Height, ResizeMode = ResizeMode.NoResize,
        WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Window.GetWindow(owner),
        FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
    };

    public static void Field(Panel panel, string label, FrameworkElement control)
    {
        panel.Children.Add(new TextBlock { Text = label, Margin = new Thickness(0, 8, 0, 3), FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(control);
    }

    public static TextBox Text(string value) => new() { Text = value ?? "", Height = 30, VerticalContentAlignment = VerticalAlignment.Center };

    public static DatePicker Date(DateTime? d) => new() { SelectedDate = d, Height = 30 };

    /// <summary>رقم من خانة (فارغة أو غير صحيحة = null).</summary>
    public static decimal? Num(TextBox t)
    {
        // Commas are removed first, so "1,234.50" gives 1234.50. Blank or unparsable text gives
        // null, not 0.
        var s = (t.Text ?? "").Trim().Replace(",", "");
        return decimal.TryParse(s, NumberStyles.Number, Inv, out var v) ? v : null;
    }

    // ------------------------------------------------------------ employees

    public sealed class EmpItem
    {
        public string Code = "", Ee = "", Name = "";
        /// <summary>
        /// Shows the employee number when present, otherwise the code, then the name. EmpOf also
        /// matches typed text against this string.
        /// </summary>
        public override string ToString() => (Ee.Length > 0 ? Ee : Code) + " — " + Name;
    }

    public static List<EmpItem> Employees(bool activeOnly = true)
    {
        string nm = Ar ? "ISNULL(NULLIF(full_name_ar, N''), full_name_en)" : "ISNULL(NULLIF(full_name_en, N''), full_name_ar)";
        // With activeOnly the list is limited to is_active = 1; it is ordered by code either way.
        return DatabaseHelper.ExecuteQuery($"SELECT emp_code, ISNULL(ee_no, N'') AS ee, {nm} AS nm FROM employees {(activeOnly ? "WHERE is_active = 1" : "")} ORDER BY emp_code")
            .Rows.Cast<DataRow>().Select(r => new EmpItem { Code = ProvisionService.T(r["emp_code"]), Ee = ProvisionService.T(r["ee"]), Name = ProvisionService.T(r["nm"]) }).ToList();
    }

    /// <summary>قائمة موظفين قابلة للكتابة والبحث، مختار فيها الموظف code إن وُجد.</summary>
    public static ComboBox EmpCombo(List<EmpItem> emps, string code)
    {
        var cb = new ComboBox { Height = 30, IsEditable = true, IsTextSearchEnabled = true, ItemsSource = emps };
        // Matches the code ignoring case; with no match nothing is selected.
        cb.SelectedItem = emps.FirstOrDefault(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase));
        return cb;
    }

    /// <summary>كود الموظف المختار أو المكتوب (بالكود أو الرقم الوظيفي أو النص المعروض)، وإلا "".</summary>
    public static string EmpOf(ComboBox cb, List<EmpItem> emps)
    {
        // A picked item wins over the typed text.
        if (cb.SelectedItem is EmpItem e) return e.Code;
        var t = (cb.Text ?? "").Trim();
        if (t.Length == 0) return "";
        // Typed text matches, ignoring case, the code, the employee number or the full display
        // text; the first match in list order is used. Text with no match gives "".
        return emps.FirstOrDefault(x => string.Equals(x.Code, t, StringComparison.OrdinalIgnoreCase) || string.Equals(x.Ee, t, StringComparison.OrdinalIgnoreCase)
                                        || string.Equals(x.ToString(), t, StringComparison.OrdinalIgnoreCase))?.Code ?? "";
    }

    // ------------------------------------------------------------ export

    /// <summary>يحفظ ورقة Excel بالأعمدة والصفوف المعطاة ثم يفتحها.</summary>
    public static void Export(FrameworkElement owner, string fileName, string title, List<string> subLines, ColDef[] cols, List<Func<string, object?>> rows)
    {
        var sheet = new XlsxBook.Sheet
        {
            Name = title.Length > 31 ? title[..31] : title, Title = title, TotalLabel = Ar ? "الإجمالي" : "Total",
            SubLines = subLines.Where(x => !string.IsNullOrWhiteSpace(x)).ToList(),
            Cols = cols.Select(c => new XlsxBook.Col(c.Key, c.Group.Length > 0 ? GroupName(c.Group) : "", Ar ? c.Ar : c.En, c.Kind)).ToList(),
        };
        foreach (var val in rows)
            sheet.Rows.Add(cols.ToDictionary(c => c.Key, c => val(c.Key) ?? ""));
        SaveBook(owner, fileName, new List<XlsxBook.Sheet> { sheet });
    }

    /// <summary>يسأل عن مكان الحفظ ويكتب الأوراق ثم يفتح الملف.</summary>
    public static bool SaveBook(FrameworkElement owner, string fileName, List<XlsxBook.Sheet> sheets)
    {
        var dlg = new Microsoft.Win32.SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx", FileName = fileName };
        // Cancelling the dialog writes nothing and returns false. An error from XlsxBook.Save goes
        // up to the caller.
        if (dlg.ShowDialog(Window.GetWindow(owner)) != true) return false;
        XlsxBook.Save(dlg.FileName, sheets, Ar);
        // The file is saved before it is opened, so a failure to open it is ignored and the method
        // still returns true.
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true }); } catch { }
        return true;
    }
}
