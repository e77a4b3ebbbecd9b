using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.AI
{
    /// <summary>شاشة تقارير الموارد البشرية (أ15): أرقام من البرنامج، وكتابة من الذكاء الاصطناعى فقط.</summary>
    public class AiReportsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Module and Form are the keys this screen passes to PermissionGate. CanAdd and CanEdit
        /// below are re-read on every access, but Build reads them only once, so the buttons they
        /// control reflect permissions as they were when the page was built.
        /// </summary>
        internal const string Module = "ai";
        private const string Form = "AiReportsForm";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly int _language;
        /// <summary>
        /// Language 0 selects Arabic. That sets the right-to-left flow, every label and message,
        /// and the language flag handed to HrReportCore.
        /// </summary>
        private bool Ar => _language == 0;
        private bool CanAdd => PermissionGate.CanAddScreen(Module, Form);
        private bool CanEdit => PermissionGate.CanEditScreen(Module, Form);

        private readonly Grid _root = new Grid();
        private readonly ComboBox _cmbPeriod = new ComboBox { Width = 220, Height = 32, Margin = new Thickness(0, 0, 6, 0) };
        private readonly DataGrid _dgHist = new DataGrid { AutoGenerateColumns = true, IsReadOnly = true, CanUserAddRows = false, SelectionMode = DataGridSelectionMode.Single, HeadersVisibility = DataGridHeadersVisibility.Column, RowHeight = 28, FontSize = 12.5, GridLinesVisibility = DataGridGridLinesVisibility.Horizontal };
        private readonly StackPanel _body = new StackPanel();
        private readonly TextBlock _status = new TextBlock { Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap, Foreground = Brushes.SlateGray };

        /// <summary>
        /// Generate replaces the report engine on each run, so any App values read in NewCore are
        /// picked up fresh each time.
        /// </summary>
        private HrReportCore _core;
        private List<HrReportCore.Item> _hist = new List<HrReportCore.Item>();
        /// <summary>
        /// This is the report currently shown. Render, Copy, SaveHtml and Delete all act on it, and
        /// it stays null until a report is generated or opened.
        /// </summary>
        private HrReportCore.Report _rep;
        /// <summary>
        /// This flag is set for the whole of Generate. While it is set, a second Generate is
        /// ignored and OpenSelected does nothing.
        /// </summary>
        private bool _busy;

        /// <summary>
        /// The constructor exits early in two cases. Without an AI seat the page shows only a
        /// notice, and if the permission check fails it is left empty. In both cases no engine is
        /// created and no history is loaded.
        /// </summary>
        public AiReportsPage()
        {
            _language = App.Language;
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (!AiSeat.Has)
            {
                Content = new TextBlock { Text = AiSeat.NoSeatText(Ar), Margin = new Thickness(30), FontSize = 15, TextWrapping = TextWrapping.Wrap };
                return;
            }
            if (!PermissionGate.RequireAccess(this, Module, Form, true)) return;
            _core = NewCore();
            Build();
            ApplyTheme(App.IsDarkMode);
            // WPF can raise Loaded more than once when the page is re-attached to the tree, and
            // each time the history list is re-read.
            Loaded += async (s, e) => await LoadHistory();
        }

        /// <summary>
        /// The engine receives two delegates over ServerSyncHelper, the company id, the language
        /// flag and an author label. The author label falls back to "U" plus the user code when the
        /// user name is blank, for example "U42".
        /// </summary>
        private HrReportCore NewCore()
        {
            Func<string, int, Task<List<Dictionary<string, string>>>> query = async (sql, n) =>
            {
                var (ok, rows, _) = await ServerSyncHelper.QueryFromServerAsync(sql, n);
                // A failed query yields null, while a successful query with no rows yields an
                // empty list. This lets the engine tell a server failure apart from an empty
                // result.
                return ok ? (rows ?? new List<Dictionary<string, string>>()) : null;
            };
            // Only the success flag of the execute result is passed on to the engine.
            Func<string, Task<bool>> runSql = async sql => (await ServerSyncHelper.ExecuteOnServerAsync(sql, "", "", "")).Item1;
            return new HrReportCore(query, runSql, App.CompanyId.ToString(Inv), Ar, string.IsNullOrWhiteSpace(App.UserName) ? "U" + App.UserCode : App.UserName);
        }

        /// <summary>
        /// This builds a flat, white-text button. The colour string is converted with
        /// BrushConverter, so it must be a valid brush string such as "#7C3AED".
        /// </summary>
        private static Button Btn(string text, string color, RoutedEventHandler click)
        {
            var btn = new Button
            {
                Content = text, Height = 32, MinWidth = 90, Margin = new Thickness(3, 2, 3, 2), Padding = new Thickness(10, 0, 10, 0),
                Foreground = Brushes.White, Background = (SolidColorBrush)new BrushConverter().ConvertFrom(color),
                BorderThickness = new Thickness(0), FontWeight = FontWeights.SemiBold, Cursor = Cursors.Hand
            };
            btn.Click += click;
            return btn;
        }

        private void Build()
        {
            // Each item shows the engine's display name for a period but keeps the raw period key
            // in Tag, and Generate reads that key back.
            foreach (var p in HrReportCore.Periods)
                _cmbPeriod.Items.Add(new ComboBoxItem { Content = _core.PeriodName(p), Tag = p });
            _cmbPeriod.SelectedIndex = 0;

            var card = new Border { Background = Brushes.White, CornerRadius = new CornerRadius(12), Padding = new Thickness(16), Margin = new Thickness(15) };
            var main = new DockPanel();

            var top = new DockPanel();
            // The close button only acts when the hosting window is a desktop. In any other window
            // the click does nothing.
            var closeBtn = Btn("✕", "#EF4444", (s, e) => { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); });
            closeBtn.MinWidth = 36;
            DockPanel.SetDock(closeBtn, Dock.Right);
            top.Children.Add(closeBtn);
            var help = Btn(Ar ? "❓ مساعدة" : "❓ Help", "#0EA5E9", (s, e) => ShowHelp());
            DockPanel.SetDock(help, Dock.Right);
            top.Children.Add(help);
            top.Children.Add(new TextBlock { Text = Ar ? "📝 تقارير الذكاء الاصطناعى" : "📝 AI reports", FontSize = 20, FontWeight = FontWeights.Bold, Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#1E293B"), Margin = new Thickness(0, 0, 0, 8) });
            DockPanel.SetDock(top, Dock.Top);
            main.Children.Add(top);

            var bar = new WrapPanel();
            bar.Children.Add(_cmbPeriod);
            // Create is shown only with add permission and Delete only with edit permission. Copy
            // and Save for printing are always present and check for a report themselves.
            if (CanAdd) bar.Children.Add(Btn(Ar ? "📝 أنشئ تقرير الموارد البشرية" : "📝 Create HR report", "#7C3AED", async (s, e) => await Generate()));
            bar.Children.Add(Btn(Ar ? "📋 نسخ" : "📋 Copy", "#475569", (s, e) =>
            {
                if (_rep == null) return;
                // Clipboard access can throw while another process holds the clipboard. In that
                // case the copy is silently skipped.
                try { Clipboard.SetText(_core.ToText(_rep)); } catch { }
            }));
            bar.Children.Add(Btn(Ar ? "🖨 حفظ للطباعة (HTML)" : "🖨 Save for printing (HTML)", "#0F766E", (s, e) => SaveHtml()));
            if (CanEdit) bar.Children.Add(Btn(Ar ? "🗑 حذف من السجل" : "🗑 Delete from history", "#DC2626", async (s, e) => await Delete()));
            DockPanel.SetDock(bar, Dock.Top);
            main.Children.Add(bar);

            // The status line is docked before the grid is added. Because the DockPanel's last
            // child fills the remaining space, the grid takes the middle and the status stays at
            // the bottom.
            DockPanel.SetDock(_status, Dock.Bottom);
            main.Children.Add(_status);

            var grid = new Grid { Margin = new Thickness(0, 8, 0, 0) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(330) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var left = new DockPanel { Margin = new Thickness(0, 0, 10, 0) };
            var hTitle = new TextBlock { Text = Ar ? "🗂 السجل" : "🗂 History", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4) };
            DockPanel.SetDock(hTitle, Dock.Top);
            left.Children.Add(hTitle);
            left.Children.Add(_dgHist);
            // Setting SelectedItem in code also raises this event. This includes the selection
            // LoadHistory makes after saving.
            _dgHist.SelectionChanged += async (s, e) => await OpenSelected();
            // The first generated column is the internal _code key. It is hidden here, when
            // columns are generated, and again in LoadHistory right after binding, so it stays
            // hidden in either order.
            _dgHist.AutoGeneratedColumns += (s, e) => { if (_dgHist.Columns.Count > 0) _dgHist.Columns[0].Visibility = Visibility.Collapsed; };
            Grid.SetColumn(left, 0);
            grid.Children.Add(left);

            var sv = new ScrollViewer { Content = _body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            Grid.SetColumn(sv, 1);
            grid.Children.Add(sv);

            main.Children.Add(grid);
            card.Child = main;
            _root.Children.Add(card);
            Content = _root;
            _status.Text = Ar ? "اختر الفترة ثم «أنشئ التقرير». البرنامج يحسب كل الأرقام من بيانات الشركة، والذكاء الاصطناعى يكتب الملخص والمخاطر والتوصيات منها فقط، ثم يُفحص كل رقم فى النص." : "Pick the period, then «Create HR report». The program computes every number from the company's data; the AI writes the summary, risks and recommendations from them only, and every number in the text is then checked.";
        }

        /// <summary>
        /// This rebuilds the history grid from the engine's list. A null list means the read
        /// failed, and in that case the old grid is left as it is. When select is given, the row
        /// with that code is selected afterwards.
        /// </summary>
        private async Task LoadHistory(string select = null)
        {
            var list = await _core.HistoryAsync();
            if (list == null)
            {
                _status.Text = Ar ? "⚠ تعذّرت قراءة السجل." : "⚠ Could not read the history.";
                return;
            }
            _hist = list;
            var dt = new DataTable();
            dt.Columns.Add("_code");
            // The hidden _code column comes first, followed by three visible columns whose headers
            // are in the page language.
            foreach (var c in Ar ? new[] { "التاريخ", "الفترة", "الفحص" } : new[] { "Date", "Period", "Check" }) dt.Columns.Add(c);
            foreach (var x in list)
                dt.Rows.Add(x.Code, x.CreatedAt, x.Period, x.Unverified == 0 ? "✓" : "⚠ " + x.Unverified.ToString(Inv));
            _dgHist.ItemsSource = dt.DefaultView;
            if (_dgHist.Columns.Count > 0) _dgHist.Columns[0].Visibility = Visibility.Collapsed;
            // When called from Generate, _busy is still true here. Selecting the row then only
            // highlights the report and does not reload it through OpenSelected.
            if (select != null)
                foreach (DataRowView r in dt.DefaultView)
                    if (r["_code"]?.ToString() == select) { _dgHist.SelectedItem = r; break; }
        }

        /// <summary>
        /// This loads the selected history entry into the view. It returns without loading when
        /// busy, when nothing is selected, when the code is empty, or when that report is already
        /// shown. If loading fails, the current report stays on screen.
        /// </summary>
        private async Task OpenSelected()
        {
            if (_busy || !(_dgHist.SelectedItem is DataRowView v)) return;
            var code = v["_code"]?.ToString() ?? "";
            if (code.Length == 0 || _rep?.Code == code) return;
            var rep = await _core.LoadAsync(code);
            if (rep == null) { _status.Text = Ar ? "⚠ تعذّر فتح التقرير." : "⚠ Could not open the report."; return; }
            _rep = rep;
            Render();
        }

        private async Task Generate()
        {
            if (_busy) return;
            // If no item with a string tag is selected, the period falls back to "last_month".
            if (!(_cmbPeriod.SelectedItem is ComboBoxItem it) || !(it.Tag is string period)) period = "last_month";
            _busy = true;
            try
            {
                // A new engine is created for every run before any numbers are computed.
                _core = NewCore();
                _status.Text = Ar ? "⏳ جارٍ حساب أرقام الفترة…" : "⏳ Computing the period's numbers…";
                // The engine computes the facts for the period and returns them with a code. A
                // null facts value means failure, and err carries the message shown to the user.
                var (facts, code, err) = await _core.BuildFactsAsync(period);
                if (facts == null) { _status.Text = "⚠ " + err; return; }
                _status.Text = Ar ? "⏳ جارٍ كتابة التقرير…" : "⏳ Writing the report…";
                // Only the computed facts are sent to the AI task "workhub.hr_report". The reply
                // text is then parsed against those same facts and code.
                var res = await WorkHubAi.RunTextAsync("workhub.hr_report", facts);
                if (!res.Ok) { _status.Text = "⚠ " + res.Message; return; }
                var rep = _core.Parse(res.Text, facts, code);
                if (rep == null) { _status.Text = Ar ? "⚠ ردّ غير صالح من خدمة الذكاء الاصطناعى." : "⚠ Invalid response from the AI service."; return; }
                // The report is shown even when saving fails. The status message says which case
                // occurred, and the history is reloaded only after a successful save.
                var (saved, newCode) = await _core.SaveAsync(rep, period, facts);
                _rep = rep;
                Render();
                _status.Text = (saved ? (Ar ? "✓ التقرير جاهز وحُفظ فى السجل. " : "✓ The report is ready and saved in the history. ") :
                                        (Ar ? "⚠ التقرير جاهز لكن تعذّر حفظه فى السجل. " : "⚠ The report is ready but could not be saved in the history. ")) + _core.UnverifiedNote(rep);
                // The new code is passed so the saved entry is selected in the refreshed list.
                if (saved) await LoadHistory(newCode);
            }
            finally { _busy = false; }
        }

        private TextBlock H(string t) => new TextBlock { Text = t, FontSize = 15, FontWeight = FontWeights.Bold, Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#6D28D9"), Margin = new Thickness(0, 10, 0, 2) };
        private TextBlock P(string t, double size = 13.5) => new TextBlock { Text = t, TextWrapping = TextWrapping.Wrap, FontSize = size, Margin = new Thickness(0, 2, 0, 2) };

        /// <summary>
        /// This rebuilds the right-hand panel from _rep in a fixed order: title, a meta line, the
        /// number-check box, the summary, each section, risks, recommendations and a privacy
        /// footer. Risks and recommendations get a heading only when non-empty, but each section
        /// always prints its title even when it has no items.
        /// </summary>
        private void Render()
        {
            _body.Children.Clear();
            if (_rep == null) return;
            var r = _rep;
            _body.Children.Add(new TextBlock { Text = r.Title, FontSize = 19, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#5B21B6") });
            // Empty CreatedAt or CreatedBy parts are dropped together with their separator. The
            // line then reads just "period" or "period · date".
            _body.Children.Add(new TextBlock { Text = r.Period + (r.CreatedAt.Length > 0 ? " · " + r.CreatedAt : "") + (r.CreatedBy.Length > 0 ? " · " + r.CreatedBy : ""), Foreground = Brushes.SlateGray, FontSize = 12 });
            var warn = new Border
            {
                CornerRadius = new CornerRadius(8), Padding = new Thickness(10, 6, 10, 6), Margin = new Thickness(0, 8, 0, 4),
                Background = (SolidColorBrush)new BrushConverter().ConvertFrom(r.Unverified.Count == 0 ? "#DCFCE7" : "#FEF3C7"),
                Child = new TextBlock { Text = _core.UnverifiedNote(r), TextWrapping = TextWrapping.Wrap, FontSize = 12.5 }
            };
            _body.Children.Add(warn);
            if (r.Summary.Length > 0) _body.Children.Add(P(r.Summary));
            foreach (var (title, items) in r.Sections)
            {
                _body.Children.Add(H(title));
                foreach (var it in items) _body.Children.Add(P("• " + it, 13));
            }
            if (r.Risks.Count > 0)
            {
                _body.Children.Add(H(Ar ? "⚠ المخاطر" : "⚠ Risks"));
                foreach (var x in r.Risks) _body.Children.Add(P("• " + x, 13));
            }
            if (r.Recommendations.Count > 0)
            {
                _body.Children.Add(H(Ar ? "✅ التوصيات" : "✅ Recommendations"));
                foreach (var x in r.Recommendations) _body.Children.Add(P("• " + x, 13));
            }
            _body.Children.Add(new TextBlock
            {
                Text = Ar ? "الأرقام يحسبها البرنامج من بيانات الشركة؛ النص يكتبه الذكاء الاصطناعى من هذه الأرقام فقط. لا تُرسل أسماء الموظفين، والمشاريع والأقسام تُرسل برموز."
                          : "The program computes the numbers from the company's data; the AI writes the text from these numbers only. Employee names are not sent; projects and departments are sent as codes.",
                Foreground = Brushes.SlateGray, FontSize = 11.5, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 0)
            });
        }

        /// <summary>
        /// This writes the engine's HTML for the shown report to a file the user picks. It then
        /// opens the file with the shell's default handler, and any failure to open it is ignored.
        /// </summary>
        private void SaveHtml()
        {
            if (_rep == null) { msgs.Show(Ar ? "أنشئ تقريراً أو افتح تقريراً من السجل أولاً" : "Create a report or open one from the history first"); return; }
            // The suggested file name uses the local time in the yyyyMMdd-HHmm pattern.
            var dlg = new SaveFileDialog { Filter = "HTML (*.html)|*.html", FileName = $"hr-report-{DateTime.Now:yyyyMMdd-HHmm}.html" };
            if (dlg.ShowDialog() != true) return;
            // The company name in the page language is used, falling back to the other language's
            // name when that one is empty.
            var co = Ar ? (App.CompanyNameAr.Length > 0 ? App.CompanyNameAr : App.CompanyNameEn) : (App.CompanyNameEn.Length > 0 ? App.CompanyNameEn : App.CompanyNameAr);
            // UTF8Encoding(true) writes a byte-order mark, so a browser opening the file reads the
            // Arabic text as UTF-8.
            File.WriteAllText(dlg.FileName, _core.ToHtml(_rep, co), new UTF8Encoding(true));
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true }); } catch { }
        }

        /// <summary>
        /// Only a report with a non-empty code can be deleted from the history. On success the view
        /// is cleared and the history is reloaded; on failure the report stays shown.
        /// </summary>
        private async Task Delete()
        {
            if (_rep == null || _rep.Code.Length == 0) { msgs.Show(Ar ? "اختر تقريراً من السجل" : "Select a report from the history"); return; }
            if (!msk_ask.Show(Ar ? "حذف هذا التقرير من السجل؟" : "Delete this report from the history?")) return;
            if (!await _core.DeleteAsync(_rep.Code)) { _status.Text = Ar ? "⚠ تعذّر الحذف." : "⚠ Could not delete."; return; }
            _rep = null;
            _body.Children.Clear();
            await LoadHistory();
        }

        private void ShowHelp()
        {
            // These are the same six help topics in each language, passed to InfoHelpWindow as
            // pairs of title and body.
            var sections = Ar ? new List<(string, string)>
            {
                ("ما هذه الشاشة؟", "تقرير موارد بشرية مكتوب للإدارة عن فترة تختارها: القوى العاملة، والحضور والغياب، والعمل الإضافى، والإجازات، والرواتب، والمستندات والمعاملات الحكومية، والطلبات المعلّقة، والتوظيف، وصوت الموظف، وخطط عمالة المشاريع."),
                ("من يحسب الأرقام؟", "البرنامج وحده يحسب كل رقم من بيانات الشركة ويقارنه بالفترة السابقة المماثلة. الذكاء الاصطناعى لا يحسب؛ يكتب الملخص والأقسام والمخاطر والتوصيات من هذه الأرقام فقط."),
                ("فحص الأرقام", "بعد الكتابة يُطابَق كل رقم فى النص مع أرقام البرنامج. إن ورد رقم ليس فى البيانات يظهر تنبيه أصفر بقائمة هذه الأرقام، وتُظلَّل فى نسخة الطباعة، فراجعها قبل اعتماد التقرير."),
                ("الخصوصية", "لا تُرسل أسماء الموظفين. المشاريع والأقسام تُرسل برموز ([P1] و[D1]) وتُفكّ داخل البرنامج بعد الرد."),
                ("السجل والطباعة", "كل تقرير يُحفظ فى السجل بتاريخه ومن أنشأه. «حفظ للطباعة» ينشئ صفحة HTML تفتح فى المتصفح ويمكن طباعتها أو حفظها PDF."),
                ("الاشتراك", "الشاشة ضمن إضافة الذكاء الاصطناعى لمن له مقعد.")
            }
            : new List<(string, string)>
            {
                ("What is this screen?", "A written HR report for management on a period you choose: workforce, attendance and absence, overtime, leave, payroll, documents and government transactions, pending requests, recruitment, employee voice and project manpower plans."),
                ("Who computes the numbers?", "The program alone computes every number from the company's data and compares it with the previous equal period. The AI does not calculate; it writes the summary, sections, risks and recommendations from these numbers only."),
                ("Number check", "After writing, every number in the text is matched against the program's numbers. Any number that is not in the data raises a yellow warning listing those numbers, and they are highlighted in the print version; review them before using the report."),
                ("Privacy", "Employee names are not sent. Projects and departments are sent as codes ([P1], [D1]) and decoded inside the program after the reply."),
                ("History and printing", "Every report is saved in the history with its date and author. «Save for printing» creates an HTML page that opens in the browser and can be printed or saved as PDF."),
                ("Subscription", "This screen is part of the AI add-on for users with a seat.")
            };
            var win = new InfoHelpWindow(_language, Ar ? "تقارير الذكاء الاصطناعى" : "AI reports", "📝", "#7C3AED", sections, false);
            // Failing to set the owner is ignored, and the dialog then opens without one.
            try { win.Owner = Window.GetWindow(this); } catch { }
            win.ShowDialog();
        }

        /// <summary>
        /// Only the outer background follows the theme. The inner card keeps its white background
        /// in both modes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) => _root.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(isDarkMode ? "#0F172A" : "#F1F5F9");
    }
}
