/*
 * Gives add-on screens a shared base and an input dialog. A subclass calls Open to pass the add-on
 * gate and screen permission and build the frame. It then adds buttons and filters to Bar through
 * Act and Pick, sets Load (usually through Db and Cap) and optionally Summary, and calls Start
 * last. On the first Loaded event, Start applies button permissions and runs Refresh. Refresh
 * keeps the loaded table, ApplyFilter narrows it to the search text across captioned columns, and
 * the grid's column hook shows only those columns. Actions read the selected row with V or Picked
 * and report back through Done; AddonForm gathers inputs by key and reads them back typed after
 * Ask returns true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Addons
{
    /// <summary>The frame of the add-on pages (fleet, camp, IT assets, employee voice, integration hub):
    /// the add-on gate as the menu applies it, the screen permission, header with help and close, a
    /// search box, the action bar, one grid and a status line. Each page fills the grid with what its
    /// service gives and writes through the service's own methods.</summary>
    public abstract class AddonPage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once when the page is created; 0 means Arabic text and right-to-left layout, which
        /// every Ar check in the page follows.
        /// </summary>
        protected readonly int _language = App.Language;
        protected bool Ar => _language == 0;
        /// <summary>
        /// Stays null when there is no connection string or when creating SyncService throws.
        /// </summary>
        protected SyncService? _sync;
        /// <summary>Loads the chosen section's rows (columns captioned with <see cref="Cap"/>).</summary>
        protected Func<Task<DataTable>> Load = () => Task.FromResult(new DataTable());
        /// <summary>The line shown above the grid, worked out from the loaded rows.</summary>
        protected Func<DataTable, string>? Summary;
        /// <summary>
        /// Filled by Act and Pick in the order they are called; Start applies permissions to the
        /// buttons here by their names.
        /// </summary>
        protected readonly WrapPanel Bar = new WrapPanel { Margin = new Thickness(0, 0, 0, 6) };
        /// <summary>
        /// Built by NewGrid, so only columns marked by Cap ever appear in it.
        /// </summary>
        protected readonly DataGrid Grid = NewGrid();

        private readonly Grid _root = new Grid();
        private readonly Border _card = new Border { CornerRadius = new CornerRadius(12), Padding = new Thickness(16), Margin = new Thickness(15) };
        private readonly TextBlock _title = new TextBlock { FontSize = 20, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 8) };
        private readonly TextBlock _summary = new TextBlock { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6), TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock _status = new TextBlock { Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap };
        private readonly TextBox _search = new TextBox { Width = 200, Height = 32, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(3, 2, 3, 2) };
        /// <summary>
        /// Every label made by Label is kept here so ApplyTheme can recolour it.
        /// </summary>
        private readonly List<TextBlock> _labels = new List<TextBlock>();
        /// <summary>
        /// Holds the last loaded table; ApplyFilter works on its DefaultView, so typing in the
        /// search box never calls Load again.
        /// </summary>
        private DataTable _table = new DataTable();
        /// <summary>
        /// Saved by Open and used later by Start when it applies button permissions.
        /// </summary>
        private string _module = "", _form = "";
        /// <summary>
        /// Set on the first Loaded event. Loaded can fire again when the control re-enters the
        /// tree, and this flag stops a second permission pass and load. It also keeps Pick filters
        /// from reloading before the first Refresh.
        /// </summary>
        private bool _started;

        /// <summary>Gate + permission + frame. False: the page stays closed (locked text or denial).</summary>
        protected bool Open(string? addon, string module, string form, string title, (string Title, string Text)[] help)
        {
            // Set before the gate check so the locked message also follows the reading direction.
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // A null addon skips the gate for pages that belong to no add-on.
            if (addon != null && !AddonGate.IsActive(addon))
            {
                Content = new TextBlock
                {
                    Margin = new Thickness(30), FontSize = 15, TextWrapping = TextWrapping.Wrap,
                    Text = Ar ? "🔒 هذه الشاشة ضمن إضافة غير مفعّلة لشركتك.\nللتفعيل: الإعدادات ← بيانات الشركة ← الإضافات، أو تواصل مع سيدار تري سوفت."
                              : "🔒 This screen belongs to an add-on that is not active for your company.\nActivate it from Settings → Company Profile → Add-ons, or contact Cedar Tree Soft."
                };
                // Content now holds only the locked message, so the caller must stop building the
                // page.
                return false;
            }
            // On denial the method returns before _module and _form are set and before any frame
            // is built.
            if (!PermissionGate.RequireAccess(this, module, form, true)) return false;
            _module = module; _form = form;
            // Any failure while creating the sync service is swallowed, and _sync stays null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }

            _title.Text = title;
            var top = new DockPanel();
            // Close goes through the host window when it is a desktop window; otherwise the page
            // clears itself out of a parent ContentControl.
            var close = Btn("✕", "#EF4444", (_, _) => { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; });
            close.Name = "btnClose"; close.MinWidth = 36;
            var hb = Btn(Ar ? "❓ مساعدة" : "❓ Help", "#0EA5E9", (_, _) => ShowHelp(title, help));
            hb.Name = "btnHelp";
            // Docked in this order, close sits at the outer end with Help next to it. The title is
            // added last and fills the remaining width.
            DockPanel.SetDock(close, Dock.Right); DockPanel.SetDock(hb, Dock.Right);
            top.Children.Add(close); top.Children.Add(hb); top.Children.Add(_title);

            var search = new WrapPanel { Margin = new Thickness(0, 0, 0, 4) };
            search.Children.Add(Label(Ar ? "🔍 بحث:" : "🔍 Search:"));
            search.Children.Add(_search);
            var rb = Btn(Ar ? "🔄 تحديث" : "🔄 Refresh", "#2563EB", async (_, _) => await Refresh());
            rb.Name = "btnRefresh";
            search.Children.Add(rb);
            // Filtering runs on every keystroke against the already loaded table only.
            _search.TextChanged += (_, _) => ApplyFilter();

            var main = new DockPanel();
            // These four stack at the top in the listed order: header, search row, action bar,
            // summary.
            foreach (var el in new UIElement[] { top, search, Bar, _summary }) { DockPanel.SetDock(el, Dock.Top); main.Children.Add(el); }
            DockPanel.SetDock(_status, Dock.Bottom);
            main.Children.Add(_status);
            // Grid is added last, so the DockPanel gives it all the space between the top block
            // and the status line docked at the bottom.
            main.Children.Add(Grid);
            _card.Child = main;
            _root.Children.Add(_card);
            Content = _root;
            return true;
        }

        /// <summary>After the page added its bar: theme, button permissions and the first load.</summary>
        protected void Start()
        {
            // The theme is applied right away, before the first load has happened.
            ApplyTheme(App.IsDarkMode);
            // The handler stays attached for every Loaded event, so _started limits permissions
            // and the first Refresh to a single run.
            Loaded += async (_, _) =>
            {
                if (_started) return;
                _started = true;
                // Runs after the subclass has filled Bar, so the named buttons already exist when
                // permissions are applied.
                PermissionGate.ApplyToButtons(this, _module, _form);
                await Refresh();
            };
        }

        protected async Task Refresh()
        {
            Status(Ar ? "⏳ جارٍ التحميل…" : "⏳ Loading…", true);
            try
            {
                // Load may run on a worker thread through Db; the await resumes on the UI thread
                // before the grid is touched.
                _table = await Load();
                // Reapplies the current search text, so a typed search survives a reload.
                ApplyFilter();
                // Summary receives the whole table, not just the rows that pass the search filter.
                _summary.Text = Summary?.Invoke(_table) ?? "";
                _summary.Visibility = _summary.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
                // Counts all loaded rows and ignores the search filter; N0 adds the current
                // culture's group separators, e.g. 1234 shows as 1,234.
                Status((Ar ? "عدد السجلات: " : "Records: ") + _table.Rows.Count.ToString("N0"), true);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        private void ApplyFilter()
        {
            // Quotes are doubled and brackets, percent and asterisk are removed because they have
            // meaning inside a DataView LIKE expression. For example, O'Neil[1]* becomes O''Neil1.
            var q = (_search.Text ?? "").Trim().Replace("'", "''").Replace("[", "").Replace("]", "").Replace("%", "").Replace("*", "");
            // Only captioned columns (marked "l" by Cap) are searched, matching what the grid
            // shows.
            var cols = _table.Columns.Cast<DataColumn>().Where(c => c.ExtendedProperties.ContainsKey("l")).ToList();
            try
            {
                // Builds one LIKE test per column, joined by OR. Columns Name and Plate with text
                // ab give CONVERT([Name], 'System.String') LIKE '%ab%' OR the same test for Plate.
                // Empty text or no captioned columns clears the filter, and an expression the view
                // rejects also falls back to no filter.
                _table.DefaultView.RowFilter = q.Length == 0 || cols.Count == 0 ? ""
                    : string.Join(" OR ", cols.Select(c => $"CONVERT([{c.ColumnName}], 'System.String') LIKE '%{q}%'"));
            }
            catch { _table.DefaultView.RowFilter = ""; }
            // After a reload this points the grid at the new table's view, which makes it
            // regenerate its columns through OnColumn.
            Grid.ItemsSource = _table.DefaultView;
        }

        protected void Status(string msg, bool ok)
        {
            _status.Text = msg;
            // Green for success and red for failure; this colour is not changed by the theme.
            _status.Foreground = B(ok ? "#16A34A" : "#DC2626");
        }

        /// <summary>A service answer: shown, and the grid reloaded when it went through.</summary>
        protected async Task Done(string msg, bool ok)
        {
            // On success the message is written after Refresh, so it replaces the record count
            // Refresh just showed. On failure it also pops up in a message box.
            if (ok) { await Refresh(); Status(msg, true); }
            else { Status(msg, false); msgs.Show(msg); }
        }

        // ── the grid ─────────────────────────────────────────────────────

        private static DataGrid NewGrid()
        {
            // Read-only with single selection, so V and Picked deal with one row at most.
            var g = new DataGrid
            {
                AutoGenerateColumns = true, IsReadOnly = true, CanUserAddRows = false, SelectionMode = DataGridSelectionMode.Single,
                HeadersVisibility = DataGridHeadersVisibility.Column, RowHeight = 28, FontSize = 12.5,
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal
            };
            // The static handler is shared by every grid NewGrid makes, including the one in
            // ShowTable.
            g.AutoGeneratingColumn += OnColumn;
            return g;
        }

        /// <summary>Only captioned columns show; dates and amounts get their format.</summary>
        private static void OnColumn(object? sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Finds the column through the grid's current DataView; without a DataView source the
            // column is cancelled.
            var c = ((sender as DataGrid)?.ItemsSource as DataView)?.Table?.Columns[e.PropertyName];
            // Columns not marked by Cap are cancelled from the view, yet their values stay in the
            // row and can still be read through V.
            if (c == null || !c.ExtendedProperties.ContainsKey("l")) { e.Cancel = true; return; }
            e.Column.Header = c.Caption;
            // Only DateTime and decimal columns get a format: dates show as yyyy-MM-dd and
            // decimals with two places, e.g. 1500.5 shows as 1,500.50 with the current culture's
            // separators.
            if (e.Column is DataGridTextColumn t && (c.DataType == typeof(DateTime) || c.DataType == typeof(decimal)))
                t.Binding = new Binding(e.PropertyName) { StringFormat = c.DataType == typeof(DateTime) ? "yyyy-MM-dd" : "N2" };
        }

        /// <summary>Orders and captions the columns: "key|عربى|English" shows, a bare "key" stays hidden;
        /// columns not named stay hidden. Missing columns are added (for rows built here).</summary>
        protected DataTable Cap(DataTable dt, params string[] spec)
        {
            // Position counter. Each spec entry moves its column to the next ordinal, so named
            // columns come first in spec order and unnamed ones follow.
            int i = 0;
            foreach (var s in spec)
            {
                // p[0] is the column name; p[1] and p[2] are the Arabic and English captions when
                // present.
                var p = s.Split('|');
                // A column named in the spec but missing from the table is added as a string
                // column.
                var c = dt.Columns[p[0]] ?? dt.Columns.Add(p[0]);
                // Only entries with both captions get the "l" mark that makes them visible and
                // searchable; a two-part entry behaves like a bare key.
                if (p.Length > 2) { c.Caption = Ar ? p[1] : p[2]; c.ExtendedProperties["l"] = true; }
                c.SetOrdinal(i++);
            }
            return dt;
        }

        /// <summary>Replaces a column's codes by their labels.</summary>
        protected static void Map(DataTable dt, string col, Func<string, string> label)
        {
            var c = dt.Columns[col];
            if (c == null) return;
            // A non-string column cannot hold text labels, so it is rebuilt as a string column at
            // the same position and given back its name.
            if (c.DataType != typeof(string))
            {
                // The ~ suffix keeps the new name from clashing while both columns exist.
                var n = dt.Columns.Add(col + "~", typeof(string));
                foreach (DataRow r in dt.Rows) r[n] = Convert.ToString(r[c]) ?? "";
                int ord = c.Ordinal;
                // The removed column takes its caption and "l" mark with it, so Map must run
                // before Cap if the column is to stay visible.
                dt.Columns.Remove(c);
                n.ColumnName = col; n.SetOrdinal(ord);
                c = n;
            }
            // ReadOnly is cleared so each label can be written back into its row.
            c.ReadOnly = false;
            // Each code is trimmed before the lookup; a DBNull value reaches label as an empty
            // string.
            foreach (DataRow r in dt.Rows) r[c] = label((Convert.ToString(r[c]) ?? "").Trim());
        }

        /// <summary>
        /// Runs the blocking read on the thread pool so the UI thread is free while Refresh awaits
        /// it.
        /// </summary>
        protected static Task<DataTable> Db(Func<DataTable> read) => Task.Run(read);

        /// <summary>Value of a column of the selected row ("" when none).</summary>
        protected string V(string col) =>
            Grid.SelectedItem is DataRowView v && v.Row.Table.Columns.Contains(col) ? (Convert.ToString(v[col]) ?? "").Trim() : "";

        /// <summary>The selected row's key, or a status note asking to pick one.</summary>
        protected bool Picked(string col, out string key)
        {
            // V gives an empty string when no row is selected, the column is missing or the value
            // is blank; all three count as not picked.
            key = V(col);
            if (key.Length == 0) Status(Ar ? "اختر سطراً من الجدول أولاً." : "Select a row in the table first.", false);
            return key.Length > 0;
        }

        protected bool Confirm(string ar, string en) =>
            MessageBox.Show(Ar ? ar : en, Ar ? "تأكيد" : "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

        /// <summary>Shows a read-only table in a window (history, checklist lines).</summary>
        protected void ShowTable(string title, DataTable dt)
        {
            // The new grid uses the same OnColumn hook, so only columns marked by Cap show here as
            // well.
            var g = NewGrid();
            g.ItemsSource = dt.DefaultView;
            // Copies the page's reading direction.
            var w = new Window { Title = title, Width = 760, Height = 460, Content = g, FlowDirection = FlowDirection, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            // If setting the owner fails, the dialog still opens without one.
            try { w.Owner = Window.GetWindow(this); } catch { }
            w.ShowDialog();
        }

        // ── the bar ──────────────────────────────────────────────────────

        protected static Button Btn(string text, string color, RoutedEventHandler click)
        {
            var b = new Button
            {
                Content = text, Height = 32, MinWidth = 90, Margin = new Thickness(3, 2, 3, 2), Padding = new Thickness(10, 0, 10, 0),
                Foreground = Brushes.White, Background = B(color), BorderThickness = new Thickness(0), FontWeight = FontWeights.SemiBold, Cursor = Cursors.Hand
            };
            b.Click += click;
            return b;
        }

        /// <summary>An action button; its name (btnAdd/btnEdit/btnDelete/btnApprove…) carries the permission.</summary>
        protected void Act(string name, string ar, string en, string color, Func<Task> run)
        {
            // Errors thrown by run are shown in the status line instead of escaping the click
            // handler.
            var b = Btn(Ar ? ar : en, color, async (_, _) =>
            {
                try { await run(); }
                catch (Exception ex) { Status(ex.Message, false); }
            });
            // PermissionGate.ApplyToButtons in Start finds the button by this name, so Act must be
            // called before the first Loaded event.
            b.Name = name;
            Bar.Children.Add(b);
        }

        /// <summary>
        /// Wraps a synchronous action so it gets the same error handling as the async form.
        /// </summary>
        protected void Act(string name, string ar, string en, string color, Action run) =>
            Act(name, ar, en, color, () => { run(); return Task.CompletedTask; });

        /// <summary>A filter in the bar (period, site, status…) that reloads the grid.</summary>
        protected T Pick<T>(string ar, string en, T control, bool reload = true) where T : Control
        {
            Bar.Children.Add(Label(Ar ? ar : en));
            control.Margin = new Thickness(3, 2, 3, 2);
            control.MinWidth = 120; control.Height = 32;
            control.VerticalContentAlignment = VerticalAlignment.Center;
            // Reloads only after the first load, so setting an initial value while the bar is
            // being built does not trigger an early load.
            if (reload && control is DatePicker dp) dp.SelectedDateChanged += async (_, _) => { if (_started) await Refresh(); };
            if (reload && control is ComboBox cb) cb.SelectionChanged += async (_, _) => { if (_started) await Refresh(); };
            Bar.Children.Add(control);
            return control;
        }

        private TextBlock Label(string text)
        {
            var t = new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 3, 0) };
            // Registered so ApplyTheme can recolour it later.
            _labels.Add(t);
            return t;
        }

        protected static DatePicker DateBox(DateTime d) => new DatePicker { SelectedDate = d };

        protected static ComboBox Choice(IEnumerable<LookupOption> items, int selected = 0)
        {
            var c = new ComboBox { ItemsSource = items.ToList(), DisplayMemberPath = "Name", SelectedValuePath = "Id" };
            // Selection is by position in items, not by Id.
            c.SelectedIndex = selected;
            return c;
        }

        /// <summary>
        /// Each code becomes its own Id and is shown through label.
        /// </summary>
        protected static List<LookupOption> Opts(IEnumerable<string> codes, Func<string, string> label) =>
            codes.Select(c => new LookupOption { Id = c, Name = label(c) }).ToList();

        // ── lookups ──────────────────────────────────────────────────────

        /// <summary>id/nm rows of a query as picker options.</summary>
        protected static List<LookupOption> Lk(string sql)
        {
            var list = new List<LookupOption>();
            try
            {
                // Queries must alias their columns as id and nm. Any error, including a missing
                // alias, is swallowed and yields whatever options were read before it.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(sql).Rows)
                    list.Add(new LookupOption { Id = Convert.ToString(r["id"])?.Trim() ?? "", Name = Convert.ToString(r["nm"])?.Trim() ?? "" });
            }
            catch { }
            return list;
        }

        /// <summary>
        /// Lists active, non-deleted employees. is_deleted and is_active are compared as lowered
        /// text, so bit, number or "true" values all work; a missing is_deleted counts as not
        /// deleted and a missing is_active as active. Each option shows ee_no (or emp_code), a
        /// dash, and the name in the UI language with a fallback to the other.
        /// </summary>
        protected List<LookupOption> Employees() => Lk($@"SELECT emp_code AS id, ISNULL(NULLIF(CONVERT(NVARCHAR(30), ee_no),''), emp_code) + N' — ' +
                ISNULL(NULLIF({(Ar ? "full_name_ar" : "full_name_en")},''), ISNULL(full_name_en, full_name_ar)) AS nm FROM employees
                WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)),'0') NOT IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)),'1') IN ('1','true') ORDER BY nm");

        /// <summary>"number — name" of the employee joined as alias a, falling back to the stored code.</summary>
        protected string EmpName(string a, string code) =>
            $"ISNULL(ISNULL(NULLIF(CONVERT(NVARCHAR(30), {a}.ee_no),''), {code}) + N' — ' + ISNULL(NULLIF({a}.{(Ar ? "full_name_ar" : "full_name_en")},''), ISNULL({a}.full_name_en, {a}.full_name_ar)), {code})";

        protected List<LookupOption> Projects()
        {
            // The code serves as the Id and also starts the label.
            var l = Lk($@"SELECT CONVERT(NVARCHAR(20), code) AS id, CONVERT(NVARCHAR(20), code) + N' — ' + ISNULL(NULLIF({(Ar ? "aname" : "ename")},''), aname) AS nm
                FROM projects WHERE ISNULL(is_deleted,0) = 0 ORDER BY code");
            // A blank first option lets a form leave the project empty; AddonForm.Pick falls back
            // to it when no value is given.
            l.Insert(0, new LookupOption { Id = "", Name = Ar ? "— بدون —" : "— None —" });
            return l;
        }

        /// <summary>
        /// Only active types, ordered by code, with the name in the UI language and an Arabic
        /// fallback.
        /// </summary>
        protected List<LookupOption> DeductionTypes() => Lk($@"SELECT CONVERT(NVARCHAR(20), code) AS id, ISNULL(NULLIF({(Ar ? "aname" : "ename")},''), aname) AS nm
                FROM deduction_types WHERE ISNULL(is_active,1) = 1 ORDER BY code");

        // ── help / theme ─────────────────────────────────────────────────

        private void ShowHelp(string title, (string Title, string Text)[] help)
        {
            // Each help pair becomes one section of the help window.
            var w = new GenericHelpWindow(_language, title, "", "📘", "#0D9488",
                help.Select(h => new GenericHelpWindow.HelpSection { Title = h.Title, Content = h.Text }));
            try { w.Owner = Window.GetWindow(this); } catch { }
            w.ShowDialog();
        }

        /// <summary>
        /// Parses a hex colour into a new brush on each call.
        /// </summary>
        protected static SolidColorBrush B(string hex) => (SolidColorBrush)new BrushConverter().ConvertFrom(hex)!;

        public void ApplyTheme(bool isDarkMode)
        {
            _root.Background = B(isDarkMode ? "#0F172A" : "#F1F5F9");
            _card.Background = B(isDarkMode ? "#1E293B" : "#FFFFFF");
            _title.Foreground = B(isDarkMode ? "#F1F5F9" : "#1E293B");
            _summary.Foreground = B(isDarkMode ? "#CBD5E1" : "#334155");
            // Labels take the same colour as the summary line.
            foreach (var t in _labels) t.Foreground = _summary.Foreground;
        }
    }

    /// <summary>The add/edit form of the add-on pages: a column of labelled inputs read back by key.</summary>
    public sealed class AddonForm : Window
    {
        /// <summary>
        /// Inputs are stacked in the order they are added.
        /// </summary>
        private readonly StackPanel _p = new StackPanel { Margin = new Thickness(16) };
        /// <summary>
        /// Keyed by the caller's key. Adding the same key again replaces the lookup entry but
        /// leaves both controls on screen.
        /// </summary>
        private readonly Dictionary<string, FrameworkElement> _in = new Dictionary<string, FrameworkElement>();

        public AddonForm(string title, bool ar)
        {
            // The height follows the content up to MaxHeight; beyond that the scroll viewer takes
            // over.
            Title = title; Width = 480; MaxHeight = 760; SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize; WindowStartupLocation = WindowStartupLocation.CenterOwner;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            var ok = new Button { Content = ar ? "✓ حفظ" : "✓ Save", IsDefault = true, MinWidth = 90, Height = 32, Margin = new Thickness(4) };
            // Setting DialogResult closes the modal form with true; Cancel's IsCancel closes it
            // with false.
            ok.Click += (_, _) => DialogResult = true;
            var no = new Button { Content = ar ? "إلغاء" : "Cancel", IsCancel = true, MinWidth = 90, Height = 32, Margin = new Thickness(4) };
            var bar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Children = { ok, no } };
            var dock = new DockPanel();
            DockPanel.SetDock(bar, Dock.Bottom);
            dock.Children.Add(bar);
            // Added last so it fills the space above the button bar.
            dock.Children.Add(new ScrollViewer { Content = _p, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = dock;
            try { Owner = Application.Current?.MainWindow; } catch { }
        }

        private AddonForm Row(string key, string label, FrameworkElement c)
        {
            // An empty label adds no caption line; Check relies on this because its label is the
            // checkbox's own content.
            if (label.Length > 0) _p.Children.Add(new TextBlock { Text = label, Margin = new Thickness(0, 6, 0, 2), FontWeight = FontWeights.SemiBold });
            _p.Children.Add(c);
            _in[key] = c;
            return this;
        }

        /// <summary>
        /// multi gives a taller box that accepts Enter and wraps its text.
        /// </summary>
        public AddonForm Text(string key, string label, string value = "", bool multi = false) =>
            Row(key, label, new TextBox
            {
                Text = value ?? "", MinHeight = multi ? 90 : 30, AcceptsReturn = multi, TextWrapping = multi ? TextWrapping.Wrap : TextWrapping.NoWrap,
                VerticalContentAlignment = multi ? VerticalAlignment.Top : VerticalAlignment.Center
            });

        public AddonForm Date(string key, string label, DateTime? value) => Row(key, label, new DatePicker { SelectedDate = value, Height = 30 });

        public AddonForm Pick(string key, string label, IEnumerable<LookupOption> items, string? value, bool editable = false)
        {
            var c = new ComboBox { ItemsSource = items.ToList(), DisplayMemberPath = "Name", SelectedValuePath = "Id", IsEditable = editable, Height = 30 };
            // Selection is by Id; a value not in the list leaves nothing selected.
            c.SelectedValue = value ?? "";
            // A fixed list given no value falls back to the first option, e.g. the blank entry
            // from Projects. An editable list stays empty so free text can be typed.
            if (c.SelectedIndex < 0 && !editable && c.Items.Count > 0 && string.IsNullOrEmpty(value)) c.SelectedIndex = 0;
            return Row(key, label, c);
        }

        public AddonForm Check(string key, string label, bool value) => Row(key, "", new CheckBox { Content = label, IsChecked = value, Margin = new Thickness(0, 8, 0, 0) });

        public AddonForm Checks(string key, string label, IEnumerable<LookupOption> items, IEnumerable<string> selected)
        {
            // A null selected means no box is ticked.
            var sel = new HashSet<string>(selected ?? Array.Empty<string>());
            var p = new StackPanel();
            // Each box keeps its option Id in Tag so L can read it back.
            foreach (var o in items) p.Children.Add(new CheckBox { Content = o.Name, Tag = o.Id, IsChecked = sel.Contains(Convert.ToString(o.Id) ?? ""), Margin = new Thickness(0, 2, 0, 2) });
            return Row(key, label, p);
        }

        /// <summary>Shows the form; true when saved.</summary>
        public bool Ask()
        {
            // Dark colours are applied only here, just before the form is shown.
            if (App.IsDarkMode) { Background = new SolidColorBrush(Color.FromRgb(0x1E, 0x29, 0x3B)); Foreground = Brushes.WhiteSmoke; }
            return ShowDialog() == true;
        }

        /// <summary>
        /// Only text boxes and combo boxes give text; other inputs read as empty. A combo box gives
        /// its selected Id, or, when editable with no match, the typed text. An unknown key throws
        /// because the dictionary indexer is used.
        /// </summary>
        public string S(string key) => _in[key] switch
        {
            TextBox t => (t.Text ?? "").Trim(),
            ComboBox c => Convert.ToString(c.SelectedValue)?.Trim() is { Length: > 0 } v ? v : c.IsEditable ? (c.Text ?? "").Trim() : "",
            _ => ""
        };
        public decimal N(string key) => Work_Hub.SalesDist.Sd.ParseDec(S(key));
        /// <summary>
        /// Rounded rather than truncated, using Math.Round's default banker's rounding, e.g. 2.5
        /// gives 2 and 3.5 gives 4.
        /// </summary>
        public int I(string key) => (int)Math.Round(N(key));
        /// <summary>
        /// Null when the key's control is not a date picker or no date is chosen.
        /// </summary>
        public DateTime? D(string key) => (_in[key] as DatePicker)?.SelectedDate;
        public bool B(string key) => (_in[key] as CheckBox)?.IsChecked == true;
        /// <summary>
        /// Throws if the key is not a Checks group; otherwise returns the Ids of the ticked boxes
        /// in list order.
        /// </summary>
        public List<string> L(string key) => ((StackPanel)_in[key]).Children.OfType<CheckBox>()
            .Where(c => c.IsChecked == true).Select(c => Convert.ToString(c.Tag) ?? "").ToList();
    }
}
