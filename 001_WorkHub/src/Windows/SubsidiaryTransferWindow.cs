/*
 * Lets a user move one employee to a different subsidiary company from a chosen date, undo the
 * most recent move, and see the employee's past moves. The constructor builds the whole dialog in
 * code, loads subsidiary names into _subNames once, and ends by calling Reload. Reload reads the
 * employee's current subsidiary from the employees table, fills the company list with every other
 * subsidiary and redraws the history. The Transfer and Undo handlers delegate to
 * SubsidiaryTransfers and call Reload after a success. Changed records whether anything was saved
 * and is returned as the DialogResult on Close.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Windows
{
    /// <summary>نقل الموظف بين الشركات الفرعية مع الاحتفاظ بسجل النقل.</summary>
    public class SubsidiaryTransferWindow : Window
    {
        private readonly int _language;
        /// <summary>
        /// Employee code, trimmed; a null code becomes an empty string and is used unchanged in the
        /// query and the service calls.
        /// </summary>
        private readonly string _emp;
        /// <summary>
        /// Stays null when App.dbConns is empty or the SyncService constructor throws; it is passed
        /// as-is to Record and UndoLast.
        /// </summary>
        private readonly SyncService _sync;
        /// <summary>
        /// Maps subsidiary id to display name and is filled once; lookups ignore case, so ids match
        /// regardless of the letter case in the database text.
        /// </summary>
        private readonly Dictionary<string, string> _subNames;
        private readonly ComboBox _cmb;
        private readonly DatePicker _dp;
        private readonly TextBox _notes;
        private readonly TextBlock _cur, _msg;
        private readonly StackPanel _hist;
        private bool Ar => _language == 0;
        /// <summary>
        /// Becomes true once any transfer or undo succeeds while the window is open; later failures
        /// do not reset it.
        /// </summary>
        public bool Changed { get; private set; }

        public SubsidiaryTransferWindow(int language, string empCode, string empName)
        {
            _language = language;
            _emp = (empCode ?? "").Trim();
            // Any exception here is swallowed, so the window still opens without a sync service.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
            _subNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var x in SubsidiaryFilter.Load(_language).Item1)
            {
                // Entries without an id are skipped, and an entry with no name shows its id
                // instead.
                var k = x.Id?.ToString() ?? "";
                if (k.Length > 0) _subNames[k] = x.Name ?? k;
            }

            Title = Ar ? "نقل بين الشركات" : "Transfer between companies";
            // Width is fixed, and height follows the content up to 760; the outer ScrollViewer
            // scrolls anything taller.
            Width = 560; SizeToContent = SizeToContent.Height; MaxHeight = 760;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            bool dark = App.IsDarkMode;
            var fg = B(dark ? "#E2E8F0" : "#1E293B");
            var sub = B(dark ? "#94A3B8" : "#64748B");
            Background = B(dark ? "#0F172A" : "#F8FAFC");
            Foreground = fg;

            var root = new StackPanel { Margin = new Thickness(22, 18, 22, 18) };
            root.Children.Add(new TextBlock { Text = "🔀 " + Title, FontSize = 18, FontWeight = FontWeights.Bold, Foreground = fg });
            root.Children.Add(new TextBlock { Text = string.IsNullOrWhiteSpace(empName) ? _emp : $"{empName} ({_emp})", FontSize = 13, Foreground = sub, Margin = new Thickness(0, 2, 0, 12) });
            _cur = new TextBlock { FontSize = 14, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 10), Foreground = fg };
            root.Children.Add(_cur);

            root.Children.Add(Lbl(Ar ? "الشركة الجديدة *" : "New company *", sub));
            _cmb = new ComboBox { Height = 34, FontSize = 14, DisplayMemberPath = "Name", SelectedValuePath = "Id" };
            root.Children.Add(_cmb);
            root.Children.Add(Lbl(Ar ? "تاريخ النقل (أول يوم فى الشركة الجديدة) *" : "Transfer date (first day in the new company) *", sub));
            _dp = new DatePicker { Height = 34, FontSize = 14, SelectedDate = DateTime.Today };
            root.Children.Add(_dp);
            root.Children.Add(Lbl(Ar ? "ملاحظات" : "Notes", sub));
            _notes = new TextBox { Height = 54, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MaxLength = 300, FontSize = 13 };
            root.Children.Add(_notes);

            // تنبيه قاعدة "يومياً على 30"
            var note = new Border
            {
                Background = B(dark ? "#1E3A5F" : "#EFF6FF"),
                CornerRadius = new CornerRadius(8), Padding = new Thickness(10, 8, 10, 8), Margin = new Thickness(0, 12, 0, 0),
                Child = new TextBlock
                {
                    TextWrapping = TextWrapping.Wrap, FontSize = 12.5,
                    Foreground = B(dark ? "#BFDBFE" : "#1E3A8A"),
                    Text = Ar
                        ? "شهر النقل يُصرف بكشفين: الشركة السابقة بأيامه فيها على 30، والشركة الجديدة بباقى الثلاثين (مثال: نُقل يوم 8 ⇒ 7/30 + 23/30). البنود الشهرية (المكافآت، الاستقطاعات، القروض، السلف، الجزاءات) تُحسب فى كشف الشركة الجديدة."
                        : "The transfer month is paid in two payslips: the previous company for his days there on a 30-day basis, and the new company for the rest of the 30 (e.g. moved on the 8th ⇒ 7/30 + 23/30). Monthly items (bonuses, deductions, loans, advances, penalties) go to the new company's payslip."
                }
            };
            root.Children.Add(note);

            var btns = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 14, 0, 0) };
            // Button order matters: the permission check below disables the first two children,
            // Transfer and Undo, and leaves Close enabled.
            btns.Children.Add(Btn(Ar ? "🔀 نقل" : "🔀 Transfer", "#2563EB", (s, e) => DoTransfer()));
            btns.Children.Add(Btn(Ar ? "↩ إلغاء آخر نقل" : "↩ Undo last transfer", "#B45309", (s, e) => DoUndo()));
            // Setting DialogResult closes a window opened with ShowDialog and hands Changed back
            // to the caller, so it can tell whether to refresh.
            btns.Children.Add(Btn(Ar ? "إغلاق" : "Close", "#64748B", (s, e) => DialogResult = Changed));
            root.Children.Add(btns);

            _msg = new TextBlock { FontSize = 12.5, Foreground = fg, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
            root.Children.Add(_msg);

            root.Children.Add(new TextBlock { Text = Ar ? "سجل النقل" : "Transfer history", FontWeight = FontWeights.Bold, FontSize = 14, Margin = new Thickness(0, 16, 0, 6), Foreground = fg });
            _hist = new StackPanel();
            root.Children.Add(new ScrollViewer { Content = _hist, MaxHeight = 180, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });

            Content = new ScrollViewer { Content = root, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            // Without edit rights on employees the window is read-only, but the current company
            // and history still show.
            bool canEdit = PermissionGate.CanEdit("employees");
            foreach (var b in btns.Children.OfType<Button>().Take(2)) b.IsEnabled = canEdit;

            Reload();
        }

        private static SolidColorBrush B(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        private static TextBlock Lbl(string t, System.Windows.Media.Brush fg) =>
            new TextBlock { Text = t, FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = fg, Margin = new Thickness(0, 8, 0, 4) };
        private Button Btn(string text, string bg, RoutedEventHandler click)
        {
            var b = new Button { Content = text, Padding = new Thickness(14, 7, 14, 7), Margin = new Thickness(0, 0, 8, 0), Background = B(bg), Foreground = System.Windows.Media.Brushes.White, BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand, FontWeight = FontWeights.SemiBold };
            b.Click += click;
            return b;
        }
        /// <summary>
        /// Maps an id to its name; an empty id shows "None", and an id missing from _subNames is
        /// shown raw.
        /// </summary>
        private string SubName(string id)
        {
            if (string.IsNullOrEmpty(id)) return Ar ? "بدون" : "None";
            return _subNames.TryGetValue(id, out var n) ? n : id;
        }

        /// <summary>
        /// Refreshes everything that depends on stored data, so it runs at start-up and after each
        /// successful change.
        /// </summary>
        private void Reload()
        {
            string cur = "";
            try
            {
                // subsidiary_id is converted to text, with NULL becoming an empty string; single
                // quotes in the code are doubled so the value stays inside the N'...' literal.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT ISNULL(CONVERT(NVARCHAR(50), subsidiary_id), N'') AS s FROM employees WHERE emp_code = N'{_emp.Replace("'", "''")}'");
                // If no row is found or the query fails, cur stays empty, which is displayed as
                // "None".
                if (dt.Rows.Count > 0) cur = dt.Rows[0]["s"]?.ToString()?.Trim() ?? "";
            }
            catch { }
            _cur.Text = (Ar ? "الشركة الحالية: " : "Current company: ") + SubName(cur);
            // The current subsidiary is left out of the choices so the employee cannot be moved to
            // the company they are already in. For example, with ids 1, 2, 3 and cur "2", the list
            // holds 1 and 3.
            _cmb.ItemsSource = _subNames.Where(kv => !string.Equals(kv.Key, cur, StringComparison.OrdinalIgnoreCase))
                                        .Select(kv => new LookupOption { Id = kv.Key, Name = kv.Value }).ToList();
            // Preselects the first choice; when there are no other subsidiaries the list stays
            // empty and DoTransfer asks the user to pick a company.
            if (_cmb.Items.Count > 0) _cmb.SelectedIndex = 0;

            _hist.Children.Clear();
            List<Work_Hub.Services.SubsidiaryTransfers.Transfer> hs;
            // A failing history lookup is treated as having no history rather than aborting the
            // refresh.
            try { hs = Work_Hub.Services.SubsidiaryTransfers.History(_emp); } catch { hs = new List<Work_Hub.Services.SubsidiaryTransfers.Transfer>(); }
            if (hs.Count == 0)
                _hist.Children.Add(new TextBlock { Text = Ar ? "لا يوجد نقل سابق" : "No previous transfers", Opacity = 0.7 });
            foreach (var x in hs)
                _hist.Children.Add(new TextBlock
                {
                    Text = $"{x.Date:dd-MMM-yyyy}   {SubName(x.From)}  →  {SubName(x.To)}" + (x.Notes.Trim().Length > 0 ? "   ·   " + x.Notes.Trim() : ""),
                    Margin = new Thickness(0, 2, 0, 2), TextWrapping = TextWrapping.Wrap
                });
        }

        private void Show(string text, bool ok)
        {
            _msg.Text = text;
            _msg.Foreground = B(ok ? "#16A34A" : "#DC2626");
        }

        /// <summary>
        /// Validates the company and date and asks for confirmation. It then passes the date
        /// without its time part and the raw notes text to SubsidiaryTransfers.Record, whose
        /// returned string is empty on success and otherwise holds an error message to display.
        /// </summary>
        private void DoTransfer()
        {
            var toId = _cmb.SelectedValue?.ToString() ?? "";
            if (toId.Length == 0) { Show(Ar ? "اختر الشركة الجديدة" : "Select the new company", false); return; }
            // A cleared date picker has no SelectedDate, so the pattern fails and the user is
            // asked to set one.
            if (_dp.SelectedDate is not DateTime date) { Show(Ar ? "حدد تاريخ النقل" : "Set the transfer date", false); return; }
            if (MessageBox.Show(Ar ? $"نقل الموظف إلى «{SubName(toId)}» اعتباراً من {date:dd-MMM-yyyy}؟" : $"Transfer the employee to \"{SubName(toId)}\" from {date:dd-MMM-yyyy}?",
                                Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            string err;
            try { err = Work_Hub.Services.SubsidiaryTransfers.Record(_emp, toId, date.Date, _notes.Text, _sync, _language); }
            catch (Exception ex) { err = ex.Message; }
            if (err.Length > 0) { Show(err, false); return; }
            Changed = true;
            // Notes are cleared only after a success, so a failed attempt keeps the user's text.
            _notes.Text = "";
            Show(Ar ? "✓ تم النقل — أعد تشغيل مسير شهر النقل للشركتين" : "✓ Transferred — re-run the transfer month's payroll for both companies", true);
            // Re-reads the employee, so the new company shows as current, drops out of the list,
            // and the new history entry appears.
            Reload();
        }

        /// <summary>
        /// Follows the same flow as DoTransfer without any inputs: confirm, call UndoLast, show its
        /// error string or a success message, then refresh.
        /// </summary>
        private void DoUndo()
        {
            if (MessageBox.Show(Ar ? "إلغاء آخر نقل وإرجاع الموظف إلى شركته السابقة؟" : "Undo the last transfer and return the employee to the previous company?",
                                Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            string err;
            try { err = Work_Hub.Services.SubsidiaryTransfers.UndoLast(_emp, _sync, _language); }
            catch (Exception ex) { err = ex.Message; }
            if (err.Length > 0) { Show(err, false); return; }
            Changed = true;
            Show(Ar ? "✓ أُلغى آخر نقل — أعد تشغيل مسير ذلك الشهر" : "✓ Last transfer undone — re-run that month's payroll", true);
            Reload();
        }
    }
}
