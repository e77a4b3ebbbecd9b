/*
 * Builds a two-tab attendance audit screen in code. The first tab asks AttendanceIntegrity.Scan
 * for the days where current attendance differs from the stored punches, within a date range and a
 * minute tolerance. It filters those issues by type, shows a per-type summary, lets the user mark
 * issues reviewed and exports the shown rows to an .xlsx file. The second tab lists attendance
 * sheet batches from AttendanceSheetBatches and shows the rows of the selected batch with a
 * per-row signature check. From there the user records approve or reject decisions and compares an
 * Excel copy of the sheet with the stored rows. Both tabs load when the control is loaded, and
 * every outcome or error is written to one shared status line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Color = System.Windows.Media.Color;
using Control = System.Windows.Controls.Control;
using Issue = Work_Hub.Services.AttendanceIntegrity.Issue;

namespace Work_Hub.Attendance.Attendance2
{
    /// <summary>
    /// Punch Attendance Integrity — compares the original punches that the biometric device and the
    /// mobile attendance app record with the attendance the rules produced, and lists every day
    /// where current attendance differs from those punches.
    /// </summary>
    public partial class AttendanceIntegrityPage : UserControl, IThemeable
    {
        /// <summary>
        /// Module and screen keys handed to PermissionGate.RequireAccess in the constructor.
        /// </summary>
        private const string MODULE = "attendance";
        private const string SCREEN = "AttendanceIntegrityForm";

        private readonly int _lang;
        /// <summary>
        /// Language code 0 selects the Arabic texts and a right-to-left layout; any other value
        /// selects English.
        /// </summary>
        private bool Ar => _lang == 0;
        /// <summary>
        /// Stays null when there is no connection string or when constructing it throws; it is then
        /// passed as null to the decision and review calls.
        /// </summary>
        private SyncService? _sync;

        private readonly DatePicker _dpFrom, _dpTo;
        private readonly TextBox _txtTol;
        private readonly ComboBox _cmbType;
        private readonly CheckBox _chkReviewed;
        private readonly TextBox _txtNote;
        private readonly TextBlock _lblInfo, _lblSummary, _lblStatus;
        private readonly DataGrid _grid;
        /// <summary>
        /// Backing list of the differences grid; Scan refills it, and Review and Export read from
        /// it.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<Issue> _rows = new();
        /// <summary>
        /// Kept so LoadBatches can rewrite the tab header with the pending count.
        /// </summary>
        private TabItem? _tabApprovals;

        // approvals tab
        private readonly DataGrid _gridB, _gridR;
        /// <summary>
        /// Batches shown in the upper approvals grid, rebuilt on every LoadBatches call.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<BatchView> _batches = new();
        /// <summary>
        /// Rows of the selected batch, rebuilt by LoadSheetRows and annotated in place by
        /// CompareCopy.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<SheetRowView> _sheetRows = new();
        private readonly CheckBox _chkDecided;
        private readonly TextBox _txtDecision;
        private readonly TextBlock _lblBatch;

        /// <summary>
        /// One display row of the batches grid, with every value preformatted as text. StatusKey
        /// keeps the raw status for the pending count, while StatusText is the localized label.
        /// </summary>
        public class BatchView
        {
            public string Code { get; set; } = "";
            public string Period { get; set; } = "";
            public string File { get; set; } = "";
            public string Emps { get; set; } = "";
            public string Hours { get; set; } = "";
            public string Ot { get; set; } = "";
            public string StatusKey { get; set; } = "";
            public string StatusText { get; set; } = "";
            public string Requested { get; set; } = "";
            public string Decided { get; set; } = "";
            public string ImportedText { get; set; } = "";
        }

        /// <summary>
        /// One display row of the sheet grid. Its properties raise no change notifications, so
        /// after Note is written the grid has to be refreshed explicitly.
        /// </summary>
        public class SheetRowView
        {
            public string Code { get; set; } = "";
            public string Ee { get; set; } = "";
            public string Name { get; set; } = "";
            public string Present { get; set; } = "";
            public string Absent { get; set; } = "";
            public string Leave { get; set; } = "";
            public string Hours { get; set; } = "";
            public string Ot { get; set; } = "";
            public string Sig { get; set; } = "";
            public string Note { get; set; } = "";
            // parsed, for the copy comparison
            public string DaysText = "", OtN = "", OtH = "";
        }

        /// <summary>
        /// Every control is created first, then access is checked. If RequireAccess returns false,
        /// the constructor returns before BuildUi runs and before the Loaded handler is attached.
        /// The page then stays empty, but its readonly controls are still non-null.
        /// </summary>
        public AttendanceIntegrityPage()
        {
            // controls are created BEFORE BuildUi() binds the grids to them
            _dpFrom  = new DatePicker { Width = 130, Margin = new Thickness(4, 0, 12, 0) };
            _dpTo    = new DatePicker { Width = 130, Margin = new Thickness(4, 0, 12, 0) };
            // Default tolerance of 5 minutes; Scan falls back to the same 5 when this text is not
            // a non-negative integer.
            _txtTol  = new TextBox { Width = 50, Text = "5", Margin = new Thickness(4, 0, 12, 0), VerticalContentAlignment = VerticalAlignment.Center };
            _cmbType = new ComboBox { MinWidth = 190, Margin = new Thickness(4, 0, 12, 0) };
            _chkReviewed = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0) };
            _txtNote = new TextBox { Width = 320, Margin = new Thickness(4, 0, 12, 0), VerticalContentAlignment = VerticalAlignment.Center };
            _lblInfo = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
            _lblSummary = new TextBlock { TextWrapping = TextWrapping.Wrap, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 6) };
            _lblStatus = new TextBlock { Margin = new Thickness(0, 6, 0, 0) };
            _grid = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, CanUserAddRows = false,
                                   SelectionMode = DataGridSelectionMode.Extended, HeadersVisibility = DataGridHeadersVisibility.Column,
                                   GridLinesVisibility = DataGridGridLinesVisibility.Horizontal };

            _chkDecided  = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0) };
            _txtDecision = new TextBox { Width = 320, Margin = new Thickness(4, 0, 12, 0), VerticalContentAlignment = VerticalAlignment.Center };
            _lblBatch    = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
            _gridB = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, CanUserAddRows = false,
                                    SelectionMode = DataGridSelectionMode.Single, HeadersVisibility = DataGridHeadersVisibility.Column,
                                    GridLinesVisibility = DataGridGridLinesVisibility.Horizontal, MaxHeight = 230 };
            _gridR = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, CanUserAddRows = false,
                                    HeadersVisibility = DataGridHeadersVisibility.Column, Margin = new Thickness(0, 6, 0, 0),
                                    GridLinesVisibility = DataGridGridLinesVisibility.Horizontal };

            _lang = App.Language;
            if (!PermissionGate.RequireAccess(this, MODULE, SCREEN, autoClose: true)) return;
            // A failing SyncService construction is swallowed so the page still opens without it.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns!); } catch { }
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            BuildUi();
            ApplyTheme(App.IsDarkMode);
            // Both tabs are filled on Loaded rather than in the constructor. Loaded can fire again
            // when the control is re-added to a visual tree, and that reloads both tabs.
            Loaded += (s, e) => { Scan(); LoadBatches(); };
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Binds through resource references instead of fixed brushes, so the background and
            // the two labels follow whatever BackgroundBrush and TextPrimaryBrush resolve to when
            // the theme resources change.
            SetResourceReference(BackgroundProperty, "BackgroundBrush");
            foreach (var lbl in new[] { _lblInfo, _lblSummary })
                lbl.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
        }

        /// <summary>
        /// Makes a flat colored button with white text and no border; hex is parsed by
        /// ColorConverter, so callers pass strings in the form "#3B82F6".
        /// </summary>
        private Button Btn(string text, string hex, RoutedEventHandler click)
        {
            var b = new Button { Content = text, Padding = new Thickness(14, 6, 14, 6), Margin = new Thickness(0, 0, 8, 0), Cursor = System.Windows.Input.Cursors.Hand,
                                 Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)), Foreground = Brushes.White,
                                 BorderThickness = new Thickness(0) };
            b.Click += click;
            return b;
        }

        private TextBlock Lbl(string t)
        {
            var l = new TextBlock { Text = t, VerticalAlignment = VerticalAlignment.Center };
            // The resource reference lets label text follow the theme's LabelForegroundBrush.
            l.SetResourceReference(TextBlock.ForegroundProperty, "LabelForegroundBrush");
            return l;
        }

        private void BuildUi()
        {
            // Root rows: header at 0, toolbar at 1, summary at 2, the tab control in star row 4
            // that takes the spare height, and the status line at 6.
            var root = new Grid { Margin = new Thickness(20) };
            foreach (var h in new[] { GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto,
                                      new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto })
                root.RowDefinitions.Add(new RowDefinition { Height = h });

            var header = new StackPanel();
            var h1 = new TextBlock { Text = Ar ? "🛡️ مطابقة حضور البصمة" : "🛡️ Punch Attendance Integrity",
                                     FontSize = 22, FontWeight = FontWeights.Bold };
            h1.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
            var sub = new TextBlock
            {
                Text = Ar ? "كل بصمة من جهاز البصمة أو الجوال تُحفظ كما وصلت. هنا يظهر كل اختلاف بينها وبين الحضور الحالى: تعديل وقت، يوم صار غياباً، حضور يدوى بلا بصمة، أو إضافى أكثر مما تثبته البصمات."
                          : "Every punch from the biometric device or the mobile app is kept as received. Every difference from current attendance is listed here: edited times, punched days turned absent, manual attendance without a punch, or overtime above what punches support.",
                TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 10)
            };
            sub.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
            header.Children.Add(h1);
            header.Children.Add(sub);
            header.Children.Add(_lblInfo);
            root.Children.Add(header);

            // the help button sits in the top corner; the header keeps 110 px clear of it
            var helpBtn = Work_Hub.Windows.ScreenHelp.HelpButton(this);
            helpBtn.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            helpBtn.VerticalAlignment = VerticalAlignment.Top;
            header.Margin = new Thickness(0, 0, 110, 0);
            root.Children.Add(helpBtn);

            var toolbar = new WrapPanel { Margin = new Thickness(0, 6, 0, 4) };
            // The default range runs from the first day of the current month to today.
            _dpFrom.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            _dpTo.SelectedDate = DateTime.Today;
            toolbar.Children.Add(Lbl(Ar ? "من:" : "From:")); toolbar.Children.Add(_dpFrom);
            toolbar.Children.Add(Lbl(Ar ? "إلى:" : "To:")); toolbar.Children.Add(_dpTo);
            toolbar.Children.Add(Lbl(Ar ? "سماحية الوقت (دقيقة):" : "Time tolerance (min):")); toolbar.Children.Add(_txtTol);
            toolbar.Children.Add(Lbl(Ar ? "النوع:" : "Type:")); toolbar.Children.Add(_cmbType);
            // The first entry carries an empty Tag, which Scan treats as no type filter; the
            // others carry the type keys Scan compares with Issue.Type.
            _cmbType.Items.Add(new ComboBoxItem { Content = Ar ? "— الكل —" : "— All —", Tag = "" });
            foreach (var t in new[] { "TIME", "ABSENT", "MANUAL", "OT", "SIG" })
                _cmbType.Items.Add(new ComboBoxItem { Content = AttendanceIntegrity.TypeName(t, Ar), Tag = t });
            _cmbType.SelectedIndex = 0;
            _chkReviewed.Content = Ar ? "إظهار ما تمت مراجعته" : "Show reviewed";
            _chkReviewed.SetResourceReference(Control.ForegroundProperty, "LabelForegroundBrush");
            toolbar.Children.Add(_chkReviewed);
            toolbar.Children.Add(Btn(Ar ? "🔍 فحص" : "🔍 Scan", "#3B82F6", (s, e) => Scan()));
            Grid.SetRow(toolbar, 1);
            root.Children.Add(toolbar);

            Grid.SetRow(_lblSummary, 2);
            root.Children.Add(_lblSummary);

            // Local helper that adds a fixed-width text column bound to the named Issue property;
            // Export reuses these headers in the same order.
            void Col(string t, string b, double w) => _grid.Columns.Add(new DataGridTextColumn
                { Header = t, Binding = new System.Windows.Data.Binding(b), Width = new DataGridLength(w) });
            Col(Ar ? "التاريخ" : "Date", nameof(Issue.DateText), 90);
            Col(Ar ? "الكود" : "Code", nameof(Issue.EmpCode), 85);
            Col(Ar ? "الموظف" : "Employee", nameof(Issue.EmpName), 190);
            Col(Ar ? "الحالة" : "Issue", nameof(Issue.TypeText), 170);
            Col(Ar ? "المصدر" : "Source", nameof(Issue.Source), 75);
            Col(Ar ? "البصمة الأصلية" : "Original punch", nameof(Issue.Original), 170);
            Col(Ar ? "الحضور الحالى" : "Current", nameof(Issue.Current), 150);
            Col(Ar ? "الفرق" : "Difference", nameof(Issue.Diff), 150);
            Col(Ar ? "الأثر" : "Effect", nameof(Issue.Effect), 170);
            Col(Ar ? "عدّله" : "Edited by", nameof(Issue.EditedBy), 210);
            // The last column takes whatever width remains.
            _grid.Columns.Add(new DataGridTextColumn
                { Header = Ar ? "المراجعة" : "Review", Binding = new System.Windows.Data.Binding(nameof(Issue.ReviewText)), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _grid.ItemsSource = _rows;
            var tabs = new TabControl { Margin = new Thickness(0, 4, 0, 0) };

            var diffTab = new DockPanel();
            var review = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
            DockPanel.SetDock(review, Dock.Bottom);
            // The bottom-docked review bar is added before the grid so the grid, as the
            // DockPanel's last child, fills the rest.
            diffTab.Children.Add(review);
            diffTab.Children.Add(_grid);
            tabs.Items.Add(new TabItem { Header = Ar ? "🛡️ حالات الاختلاف" : "🛡️ Differences", Content = diffTab });

            _tabApprovals = new TabItem { Header = Ar ? "📨 اعتماد كشوف الحضور" : "📨 Sheet approvals",
                                          Content = BuildApprovals() };
            tabs.Items.Add(_tabApprovals);
            Grid.SetRow(tabs, 4);
            root.Children.Add(tabs);

            review.Children.Add(Lbl(Ar ? "ملاحظة المراجعة:" : "Review note:")); review.Children.Add(_txtNote);
            // Acts on the grid's current selection; Review then drops any items already reviewed.
            review.Children.Add(Btn(Ar ? "✔ تمت مراجعة المحدد" : "✔ Mark selected reviewed", "#10B981",
                                    (s, e) => Review(_grid.SelectedItems.Cast<Issue>().ToList())));
            // Acts on every row currently shown, which reflects the date, type and reviewed
            // filters of the last scan.
            review.Children.Add(Btn(Ar ? "✔ مراجعة كل المعروض" : "✔ Mark all shown reviewed", "#059669",
                                    (s, e) => Review(_rows.ToList())));
            review.Children.Add(Btn(Ar ? "📤 تصدير Excel" : "📤 Export Excel", "#6366F1", (s, e) => Export()));

            Grid.SetRow(_lblStatus, 6);
            root.Children.Add(_lblStatus);

            Content = root;
        }

        // ---------- Approvals tab ----------

        private UIElement BuildApprovals()
        {
            // Builds the approvals tab as a DockPanel. The refresh bar, batch grid and batch label
            // dock at the top, the decision bar docks at the bottom, and the sheet-row grid is
            // added last so it fills the middle. A DockPanel docks children in the order they are
            // added, so this order matters.
            var dock = new DockPanel { Margin = new Thickness(0, 6, 0, 0) };

            // top: filter + refresh
            var top = new WrapPanel { Margin = new Thickness(0, 0, 0, 6) };
            _chkDecided.Content = Ar ? "إظهار ما تم البت فيه (آخر 120 يوماً)" : "Show decided (last 120 days)";
            _chkDecided.SetResourceReference(Control.ForegroundProperty, "LabelForegroundBrush");
            // Toggling the box reloads immediately, with pendingOnly switched accordingly.
            _chkDecided.Checked += (s, e) => LoadBatches();
            _chkDecided.Unchecked += (s, e) => LoadBatches();
            top.Children.Add(Btn(Ar ? "🔄 تحديث" : "🔄 Refresh", "#3B82F6", (s, e) => LoadBatches()));
            top.Children.Add(_chkDecided);
            top.Children.Add(Lbl(Ar ? "الاعتماد يُفعَّل من الإعدادات الإقليمية. لا يعتمد مقدِّم الطلب كشفه بنفسه."
                                     : "Approval is enabled in Regional Settings. A requester cannot approve their own sheet."));
            DockPanel.SetDock(top, Dock.Top);
            dock.Children.Add(top);

            void ColB(string h, string b, double w) => _gridB.Columns.Add(new DataGridTextColumn
                { Header = h, Binding = new System.Windows.Data.Binding(b), Width = new DataGridLength(w) });
            ColB(Ar ? "الكود" : "Code", nameof(BatchView.Code), 150);
            ColB(Ar ? "الشهر" : "Month", nameof(BatchView.Period), 70);
            ColB(Ar ? "الملف" : "File", nameof(BatchView.File), 200);
            ColB(Ar ? "موظفون" : "Emps", nameof(BatchView.Emps), 65);
            ColB(Ar ? "ساعات" : "Hours", nameof(BatchView.Hours), 75);
            ColB(Ar ? "إضافى" : "OT", nameof(BatchView.Ot), 65);
            ColB(Ar ? "الحالة" : "Status", nameof(BatchView.StatusText), 170);
            ColB(Ar ? "أرسله" : "Requested", nameof(BatchView.Requested), 190);
            ColB(Ar ? "البت" : "Decision", nameof(BatchView.Decided), 230);
            _gridB.Columns.Add(new DataGridTextColumn
                { Header = Ar ? "الاستيراد" : "Import", Binding = new System.Windows.Data.Binding(nameof(BatchView.ImportedText)), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _gridB.ItemsSource = _batches;
            // Each change of the selected batch reloads its sheet rows, which also happens when
            // LoadBatches sets the selection.
            _gridB.SelectionChanged += (s, e) => LoadSheetRows();
            DockPanel.SetDock(_gridB, Dock.Top);
            dock.Children.Add(_gridB);

            DockPanel.SetDock(_lblBatch, Dock.Top);
            dock.Children.Add(_lblBatch);

            // the decision
            var act = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
            DockPanel.SetDock(act, Dock.Bottom);
            act.Children.Add(Lbl(Ar ? "ملاحظة القرار:" : "Decision note:")); act.Children.Add(_txtDecision);
            act.Children.Add(Btn(Ar ? "✅ اعتماد" : "✅ Approve", "#10B981", (s, e) => Decide(true)));
            act.Children.Add(Btn(Ar ? "❌ رفض" : "❌ Reject", "#EF4444", (s, e) => Decide(false)));
            act.Children.Add(Btn(Ar ? "📂 مطابقة نسخة من الكشف" : "📂 Compare a copy of the sheet", "#6366F1", (s, e) => CompareCopy()));
            // Added before _gridR so the decision bar keeps its place at the bottom and the sheet
            // grid fills the remaining space.
            dock.Children.Add(act);

            // the selected sheet's rows
            void ColR(string h, string b, double w) => _gridR.Columns.Add(new DataGridTextColumn
                { Header = h, Binding = new System.Windows.Data.Binding(b), Width = new DataGridLength(w) });
            ColR(Ar ? "الكود" : "Code", nameof(SheetRowView.Code), 90);
            ColR("EE", nameof(SheetRowView.Ee), 70);
            ColR(Ar ? "الموظف" : "Employee", nameof(SheetRowView.Name), 220);
            ColR(Ar ? "حضور" : "Present", nameof(SheetRowView.Present), 60);
            ColR(Ar ? "غياب" : "Absent", nameof(SheetRowView.Absent), 60);
            ColR(Ar ? "إجازات" : "Leave", nameof(SheetRowView.Leave), 60);
            ColR(Ar ? "ساعات" : "Hours", nameof(SheetRowView.Hours), 70);
            ColR(Ar ? "إضافى" : "OT", nameof(SheetRowView.Ot), 60);
            ColR(Ar ? "التوقيع" : "Signature", nameof(SheetRowView.Sig), 70);
            _gridR.Columns.Add(new DataGridTextColumn
                { Header = Ar ? "المطابقة" : "Comparison", Binding = new System.Windows.Data.Binding(nameof(SheetRowView.Note)), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _gridR.ItemsSource = _sheetRows;
            dock.Children.Add(_gridR);

            _lblBatch.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
            return dock;
        }

        /// <summary>
        /// Invariant culture prints numbers with a dot decimal and dates in a fixed form, whatever
        /// the user's locale.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Null and DBNull become empty text; other values are converted to decimal and printed
        /// with at most two decimals, so 12.50 shows as "12.5", 8 as "8" and 7.456 as "7.46".
        /// </summary>
        private static string Fmt(object? v) => v == null || v == DBNull.Value ? "" : Convert.ToDecimal(v).ToString("0.##", Inv);
        /// <summary>
        /// Same null handling; timestamps are printed to the minute as year-month-day
        /// hours:minutes.
        /// </summary>
        private static string When(object? v) => v == null || v == DBNull.Value ? "" : Convert.ToDateTime(v).ToString("yyyy-MM-dd HH:mm", Inv);

        /// <summary>
        /// Rebuilds the batch list and updates the tab header. It restores the previous selection
        /// by batch code when that batch still exists, and otherwise selects the first batch. Any
        /// exception ends up on the status line.
        /// </summary>
        private void LoadBatches()
        {
            try
            {
                // Read the selected code before Clear discards the selection.
                var keep = (_gridB.SelectedItem as BatchView)?.Code ?? "";
                _batches.Clear();
                // An unchecked box lists only pending batches; a checked box asks for decided ones
                // as well.
                foreach (DataRow r in AttendanceSheetBatches.List(pendingOnly: !(_chkDecided.IsChecked ?? false)).Rows)
                {
                    var st = r["status"]?.ToString() ?? "";
                    // The period prints the month with two digits, so month 3 becomes "03" before
                    // the slash and the year. The decision text stays empty while decided_at is
                    // null, and the note is appended only when it is non-empty.
                    _batches.Add(new BatchView
                    {
                        Code = r["batch_code"]?.ToString() ?? "",
                        Period = $"{r["period_month"]:00}/{r["period_year"]}",
                        File = r["file_name"]?.ToString() ?? "",
                        Emps = r["emp_count"]?.ToString() ?? "",
                        Hours = Fmt(r["total_hours"]), Ot = Fmt(r["total_ot"]),
                        StatusKey = st, StatusText = AttendanceSheetBatches.StatusText(st, Ar),
                        Requested = $"{r["requested_by_name"]} · {When(r["requested_at"])}",
                        Decided = r["decided_at"] == DBNull.Value ? "" : $"{r["decided_by_name"]} · {When(r["decided_at"])}"
                            + (((r["decision_note"]?.ToString() ?? "").Length > 0) ? $" · {r["decision_note"]}" : ""),
                        ImportedText = r["imported_at"] == DBNull.Value ? "" : $"{r["imported_by_name"]} · {When(r["imported_at"])}",
                    });
                }
                // Counts by the raw status key, not the localized text; the header shows " (n)"
                // only when n is above zero.
                var pending = _batches.Count(b => b.StatusKey == "Pending");
                if (_tabApprovals != null)
                    _tabApprovals.Header = (Ar ? "📨 اعتماد كشوف الحضور" : "📨 Sheet approvals") + (pending > 0 ? $" ({pending})" : "");

                // Setting SelectedItem raises SelectionChanged, which reloads the sheet rows for
                // the chosen batch.
                var reselect = _batches.FirstOrDefault(b => b.Code == keep) ?? _batches.FirstOrDefault();
                _gridB.SelectedItem = reselect;
                // With no batch to select, the sheet grid is cleared here and the label says no
                // sheets are awaiting approval.
                if (reselect == null) { _sheetRows.Clear(); _lblBatch.Text = Ar ? "لا توجد كشوف بانتظار الاعتماد." : "No sheets awaiting approval."; }
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// Fills the sheet grid for the selected batch, verifying each stored row with
        /// AttendanceSheetBatches.VerifyRow and counting the rows that fail. Nothing is loaded when
        /// no batch is selected.
        /// </summary>
        private void LoadSheetRows()
        {
            _sheetRows.Clear();
            if (_gridB.SelectedItem is not BatchView b) return;
            int unsigned = 0;
            foreach (DataRow r in AttendanceSheetBatches.Rows(b.Code).Rows)
            {
                // A failed check marks the row as altered and adds to the count shown after the
                // batch label.
                bool sigOk = AttendanceSheetBatches.VerifyRow(r);
                if (!sigOk) unsigned++;
                // The raw day, normal-overtime and holiday-overtime texts are kept on the row for
                // CompareCopy to parse later.
                _sheetRows.Add(new SheetRowView
                {
                    Code = r["emp_code"]?.ToString() ?? "", Ee = r["ee_no"]?.ToString() ?? "", Name = r["emp_name"]?.ToString() ?? "",
                    Present = Fmt(r["present_days"]), Absent = Fmt(r["absent_days"]), Leave = Fmt(r["leave_days"]),
                    Hours = Fmt(r["total_hours"]), Ot = Fmt(r["total_ot"]),
                    Sig = sigOk ? "✔" : (Ar ? "✖ معدَّل" : "✖ altered"),
                    DaysText = r["days_text"]?.ToString() ?? "", OtN = r["ot_normal_text"]?.ToString() ?? "", OtH = r["ot_holiday_text"]?.ToString() ?? "",
                });
            }
            _lblBatch.Text = (Ar ? $"كشف {b.Code} · {b.Period} · {b.File} · {b.StatusText}"
                                 : $"Sheet {b.Code} · {b.Period} · {b.File} · {b.StatusText}")
                + (unsigned > 0 ? (Ar ? $"  ⚠ {unsigned} صف لا يطابق توقيعه" : $"  ⚠ {unsigned} row(s) fail their signature") : "");
        }

        /// <summary>
        /// Approves or rejects the selected batch after a confirmation prompt; a rejection needs a
        /// note, while an approval may have an empty one.
        /// </summary>
        private void Decide(bool approve)
        {
            if (_gridB.SelectedItem is not BatchView b) { Status(Ar ? "اختر كشفاً" : "Select a sheet", false); return; }
            var note = _txtDecision.Text?.Trim() ?? "";
            if (!approve && note.Length == 0) { Status(Ar ? "اكتب سبب الرفض فى «ملاحظة القرار»" : "Write the rejection reason in \"Decision note\"", false); return; }
            // If msk_ask.Show returns false, the decision is dropped without any message.
            if (!msk_ask.Show(approve
                ? (Ar ? $"اعتماد كشف {b.Period} ({b.Emps} موظفاً · {b.Hours} ساعة · إضافى {b.Ot})؟ بعد الاعتماد يمكن استيراد هذا المحتوى بعينه فقط."
                      : $"Approve the {b.Period} sheet ({b.Emps} employees · {b.Hours} h · OT {b.Ot})? Only this exact content can then be imported.")
                : (Ar ? $"رفض كشف {b.Period}؟" : $"Reject the {b.Period} sheet?"))) return;

            // An empty returned string means success; any other text is shown as the error, and
            // the note box keeps its text.
            var err = AttendanceSheetBatches.Decide(b.Code, approve, note, Ar, sync: _sync);
            if (err.Length > 0) { Status(err, false); return; }
            Status(approve ? (Ar ? "✅ اعتُمد الكشف " + b.Code : "✅ Sheet " + b.Code + " approved")
                           : (Ar ? "❌ رُفض الكشف " + b.Code : "❌ Sheet " + b.Code + " rejected"), true);
            _txtDecision.Text = "";
            // Reloading drops a decided batch from the list unless decided batches are shown.
            LoadBatches();
        }

        /// <summary>
        /// Matches an Excel copy, parsed by ImportAttendanceSheetWindow.ParseForCompare, against
        /// the selected batch's rows by employee code. It writes a per-row verdict into Note and a
        /// summary of same, different, missing and extra rows into the batch label.
        /// </summary>
        private void CompareCopy()
        {
            if (_gridB.SelectedItem is not BatchView b) { Status(Ar ? "اختر كشفاً" : "Select a sheet", false); return; }
            var dlg = new OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" };
            if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;
            try
            {
                var copy = ImportAttendanceSheetWindow.ParseForCompare(dlg.FileName, _lang, out var err);
                // A null parse result carries its reason in err.
                if (copy == null) { Status(err, false); return; }

                // index the copy by employee code
                var byCode = copy.Where(e => e.EmpCode.Length > 0)
                                 .GroupBy(e => e.EmpCode, StringComparer.OrdinalIgnoreCase)
                                 .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

                // Codes are matched ignoring case. Copy rows with an empty code are left out, and
                // when a code repeats only the first copy row counts.
                int same = 0, diff = 0, missing = 0;
                foreach (var r in _sheetRows)
                {
                    // A sheet row whose code is absent from the copy counts as missing and skips
                    // the comparison.
                    if (!byCode.TryGetValue(r.Code, out var c)) { r.Note = Ar ? "غير موجود فى النسخة" : "Not in the copy"; missing++; continue; }

                    var changes = new List<string>();
                    // the daily day-code string
                    var saved = AttendanceSheetBatches.ParseDays(r.DaysText);
                    foreach (var day in saved.Keys.Union(c.Work.Keys).OrderBy(x => x))
                    {
                        saved.TryGetValue(day, out var sv); c.Work.TryGetValue(day, out var cv);
                        if (!string.Equals((sv ?? "").Trim(), (cv ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
                            changes.Add($"{day}: {((sv ?? "").Length > 0 ? sv : "—")}→{((cv ?? "").Length > 0 ? cv : "—")}");
                    }
                    // overtime, normal and holiday
                    void OtCmp(string savedTxt, Dictionary<int, double> file, string label)
                    {
                        // A day missing on either side counts as 0 hours, and only differences
                        // above 0.001 are listed, so a saved 2 against 2.5 in the copy on day 7
                        // gives "OT 7: 2→2.5".
                        var s = AttendanceSheetBatches.ParseOt(savedTxt);
                        foreach (var day in s.Keys.Union(file.Keys).OrderBy(x => x))
                        {
                            var a = s.TryGetValue(day, out var av) ? av : 0;
                            var f = file.TryGetValue(day, out var fv) ? fv : 0;
                            if (Math.Abs(a - f) > 0.001) changes.Add($"{label}{day}: {a:0.##}→{f:0.##}");
                        }
                    }
                    OtCmp(r.OtN, c.OtN, Ar ? "إضافى " : "OT ");
                    // Holiday overtime goes through the same comparison with its own label.
                    OtCmp(r.OtH, c.OtH, Ar ? "إضافى جمعة " : "Fri OT ");

                    // Only a row with no change at all counts as same; otherwise the changes are
                    // joined with dots into the note.
                    if (changes.Count == 0) { r.Note = "✔"; same++; }
                    else { r.Note = (Ar ? "✖ " : "✖ ") + string.Join(" · ", changes); diff++; }
                }

                // present in the copy but not in the sheet
                var inSheet = _sheetRows.Select(r => r.Code).ToHashSet(StringComparer.OrdinalIgnoreCase);
                // Copy codes with no matching sheet row count as extra; there is no row to
                // annotate for them.
                var extra   = byCode.Keys.Count(k => !inSheet.Contains(k));

                // Needed because SheetRowView raises no change notifications, so the new Note
                // values would not appear otherwise.
                _gridR.Items.Refresh();
                // The copy is reported as matching exactly only when different, missing and extra
                // are all zero.
                _lblBatch.Text = (Ar ? $"مطابقة «{System.IO.Path.GetFileName(dlg.FileName)}» بالكشف {b.Code}: مطابق {same} · مختلف {diff} · غير موجود فى النسخة {missing} · زائد فى النسخة {extra}"
                                     : $"Comparing \"{System.IO.Path.GetFileName(dlg.FileName)}\" with sheet {b.Code}: same {same} · different {diff} · missing from copy {missing} · extra in copy {extra}")
                    + (diff + missing + extra == 0 ? (Ar ? "  ✅ النسخة مطابقة تماماً" : "  ✅ The copy matches exactly")
                                                   : (Ar ? "  ⚠ النسخة لا تطابق" : "  ⚠ The copy does not match"));
                // A failing activity log write is ignored so the comparison result stays on
                // screen.
                try { ActivityLog.Add("SHEET_COMPARE", "attendance_sheet_batches", b.Code, $"same {same} · diff {diff} · missing {missing} · extra {extra}", ""); } catch { }
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// Shows the message in green for success and red for failure.
        /// </summary>
        private void Status(string msg, bool ok)
        {
            _lblStatus.Text = msg;
            _lblStatus.Foreground = new SolidColorBrush(ok ? Color.FromRgb(22, 163, 74) : Color.FromRgb(220, 38, 38));
        }

        /// <summary>
        /// Reads the filters, asks AttendanceIntegrity.Scan for issues, applies the type filter
        /// locally, refills the grid and writes the per-type summary; errors go to the status line.
        /// </summary>
        private void Scan()
        {
            try
            {
                var boundary = AttendanceIntegrity.ProtectionStart();
                // A null protection start means no original punches are recorded yet, and the
                // label says so.
                _lblInfo.Text = boundary is DateTime b
                    ? (Ar ? $"الحماية سارية من {b:yyyy-MM-dd} (الحضور الأقدم بلا بصمة أصلية للمقارنة)."
                          : $"Protection active since {b:yyyy-MM-dd} (older attendance has no original punch to compare with).")
                    : (Ar ? "⚠ لا توجد بصمات أصلية مسجّلة بعد — تبدأ الحماية من أول استيراد من جهاز البصمة أو أول بصمة من الجوال بعد التحديث."
                          : "⚠ No original punches recorded yet — protection starts with the first device import or mobile punch after the update.");

                // Non-numeric or negative input falls back to 5 minutes; 0 is accepted.
                int tol = int.TryParse(_txtTol.Text, out var t) && t >= 0 ? t : 5;
                // A cleared picker falls back to thirty days ago for the start and today for the
                // end.
                var from = _dpFrom.SelectedDate ?? DateTime.Today.AddDays(-30);
                var to   = _dpTo.SelectedDate   ?? DateTime.Today;

                // The reviewed checkbox is passed to the scan itself, while the type filter is
                // applied afterwards on the returned list.
                var list = AttendanceIntegrity.Scan(from, to, tol, (_chkReviewed.IsChecked ?? false), _lang);
                var type = (_cmbType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
                if (type.Length > 0) list = list.Where(i => i.Type == type).ToList();

                _rows.Clear();
                foreach (var i in list) _rows.Add(i);

                // Counts come from the type-filtered list, so with a type chosen every other type
                // shows 0; Get returns 0 for a type with no issues.
                var by = list.GroupBy(i => i.Type).ToDictionary(g => g.Key, g => g.Count());
                int Get(string k) => by.TryGetValue(k, out var n) ? n : 0;
                _lblSummary.Text = Ar
                    ? $"الحالات: {list.Count} · تغيّر وقت: {Get("TIME")} · صار غياباً: {Get("ABSENT")} · يدوى بلا بصمة: {Get("MANUAL")} · إضافى أكثر من البصمات: {Get("OT")} · سجل أصلى معدَّل: {Get("SIG")} · تمت مراجعتها: {list.Count(i => i.Reviewed)}"
                    : $"Issues: {list.Count} · time changed: {Get("TIME")} · turned absent: {Get("ABSENT")} · manual w/o punch: {Get("MANUAL")} · OT above punches: {Get("OT")} · altered originals: {Get("SIG")} · reviewed: {list.Count(i => i.Reviewed)}";
                Status(Ar ? "تم الفحص" : "Scan complete", true);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// Marks the still-unreviewed issues among the given ones as reviewed with the trimmed
        /// note, then rescans.
        /// </summary>
        private void Review(List<Issue> items)
        {
            // Already reviewed issues are dropped first, so both the prompt's count and the call
            // cover only the remaining ones.
            items = items.Where(i => !i.Reviewed).ToList();
            if (items.Count == 0) { Status(Ar ? "لا توجد حالات غير مراجَعة فى الاختيار" : "No unreviewed issues selected", false); return; }
            if (!msk_ask.Show(Ar ? $"تعليم {items.Count} حالة «تمت المراجعة»؟ ستعود الحالة للظهور لو تغيّر حضورها مرة أخرى."
                                 : $"Mark {items.Count} issue(s) as reviewed? An issue reappears if its attendance changes again.")) return;
            // The message uses the number MarkReviewed returns rather than items.Count.
            int n = AttendanceIntegrity.MarkReviewed(items, _txtNote.Text?.Trim() ?? "", _sync);
            Status(Ar ? $"✅ تمت مراجعة {n} حالة" : $"✅ {n} issue(s) marked reviewed", true);
            // Rescanning reloads the grid and the summary with the new review state.
            Scan();
        }

        /// <summary>The issues shown, to an Excel sheet with the grid's headers.</summary>
        private void Export()
        {
            // Only the rows currently shown are exported, as filtered by the last scan.
            if (_rows.Count == 0) { Status(Ar ? "لا توجد حالات للتصدير" : "Nothing to export", false); return; }
            // The suggested file name carries the current local time to the minute.
            var dlg = new SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx", FileName = $"AttendanceIntegrity_{DateTime.Now:yyyyMMdd_HHmm}.xlsx" };
            if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;
            try
            {
                // Disposing the document at the end of the using block writes the package to the
                // chosen file.
                using (var doc = SpreadsheetDocument.Create(dlg.FileName, SpreadsheetDocumentType.Workbook))
                {
                    var wb = doc.AddWorkbookPart();
                    wb.Workbook = new Workbook();
                    var ws = wb.AddNewPart<WorksheetPart>();
                    // Rows start at 1 because spreadsheet row indexes are one-based.
                    var cursor = new RowCursor { Index = 1, Sheet = new SheetData() };
                    ws.Worksheet = new Worksheet(cursor.Sheet);
                    // The header row reuses the grid's column headers, so it is in the user's
                    // language and in column order; the data rows below list the Issue fields in
                    // that same order.
                    AddRow(_grid.Columns.Select(c => c.Header?.ToString() ?? "").ToArray(), ref cursor);
                    foreach (var i in _rows)
                        AddRow(new[] { i.DateText, i.EmpCode, i.EmpName, i.TypeText, i.Source, i.Original, i.Current, i.Diff, i.Effect, i.EditedBy, i.ReviewText }, ref cursor);
                    // Adds one sheet named Integrity that points at the worksheet part; the
                    // workbook needs this Sheets entry to show the data.
                    wb.Workbook.AppendChild(new Sheets()).Append(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = 1, Name = "Integrity" });
                    wb.Workbook.Save();
                }
                Status((Ar ? "تم التصدير: " : "Exported: ") + System.IO.Path.GetFileName(dlg.FileName), true);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// Appends one row of inline-string cells at cursor.Index and advances the cursor. The
        /// cursor is passed by reference because it is a struct, and a copy would lose the
        /// increment.
        /// </summary>
        private static void AddRow(string[] values, ref RowCursor cursor)
        {
            var row = new Row { RowIndex = cursor.Index };
            for (int i = 0; i < values.Length; i++)
            {
                string col = "";
                // Turns the 1-based column number into letters in bijective base 26: column 1
                // gives "A" and 26 gives "Z". Column 27 gives m = 0 and then n = 1, which yields
                // "AA".
                for (int n = i + 1; n > 0; n = (n - 1) / 26) { int m = (n - 1) % 26; col = (char)('A' + m) + col; }
                // Inline strings keep the text in the cell itself, so no shared string table is
                // built; a null value is written as empty text.
                row.Append(new Cell { CellReference = col + cursor.Index, DataType = CellValues.InlineString,
                                      InlineString = new InlineString(new Text(values[i] ?? "")) });
            }
            cursor.Sheet.Append(row);
            cursor.Index++;
        }

        /// <summary>
        /// Carries the next row number and the sheet data that AddRow appends to.
        /// </summary>
        private struct RowCursor
        {
            public uint Index;
            public SheetData Sheet;
        }
    }
}
