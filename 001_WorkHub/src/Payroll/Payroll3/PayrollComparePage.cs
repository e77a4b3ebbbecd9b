/*
 * Compares payroll figures in three ways and lists every difference as a grid row. In the first, a
 * workbook the system exported is checked against its stored reference rows and row signatures. In
 * the second, an outside workbook is checked against the payslips of a chosen period through a
 * column mapping. In the third, the payslips of two periods are compared per employee, per project
 * or in total. PickFile reads the workbook into _sheets through ReadWorkbook and looks for an
 * export code, and Compare then picks CompareExport, CompareExternal or CompareMonths by that code
 * and by _monthsMode. All three clear and refill the shared _rows collection, fill _lblSummary and
 * read payslip values through LoadSystem; the outside-file path also needs PrepareExternal to have
 * set _headerRow and the mapping combos when a sheet was chosen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Payroll.Payroll3
{
    /// <summary>
    /// مطابقة كشوف الرواتب: ملف صدّره البرنامج (كود EXP- وتوقيعات الصفوف) مع نسخته المرجعية،
    /// أو ملف خارجى مع كشوف فترة من البرنامج، أو مقارنة كشوف شهرين من البرنامج.
    /// </summary>
    public partial class PayrollComparePage : System.Windows.Controls.UserControl, IThemeable
    {
        /// <summary>
        /// Both values go to PermissionGate.RequireAccess in the constructor to decide whether the
        /// page is built at all.
        /// </summary>
        private const string MODULE = "payroll", SCREEN = "PayrollCompareForm";
        /// <summary>
        /// Numbers are parsed and formatted with the invariant culture, so a period is the decimal
        /// mark whatever the user's regional settings are.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Read once from App.Language when the page is built; Ar treats 0 as Arabic and picks
        /// right-to-left layout and Arabic texts throughout.
        /// </summary>
        private readonly int _lang;
        private bool Ar => _lang == 0;
        /// <summary>
        /// Empty until a file is picked; Compare refuses the file modes while it is empty, and
        /// SetMode uses its length to decide whether the mapping panel can come back.
        /// </summary>
        private string _path = "";
        /// <summary>
        /// Sheet name to rows, where each row is the cell texts indexed by zero-based column;
        /// ReadWorkbook rebuilds it for every picked file and never stores the WH_META sheet in it.
        /// </summary>
        private Dictionary<string, List<string[]>> _sheets = new();
        /// <summary>
        /// A non-empty value sends Compare to CompareExport instead of CompareExternal; it comes
        /// from WH_META or from an EXP- code found near the top of a sheet.
        /// </summary>
        private string _exportCode = "";
        /// <summary>
        /// True only when the workbook still carried the WH_META sheet; PickFile adds a warning to
        /// the info text when it is false.
        /// </summary>
        private bool _hasMeta;

        private readonly System.Windows.Controls.TextBlock _lblFile, _lblInfo, _lblSummary, _lblStatus;
        private readonly System.Windows.Controls.ComboBox _cmbSheet, _cmbPeriod, _cmbKey, _cmbKeyType;
        private readonly System.Windows.Controls.TextBox _txtTol;
        private readonly System.Windows.Controls.CheckBox _chkMissing;
        private readonly System.Windows.Controls.StackPanel _pnlExternal;
        private readonly System.Windows.Controls.WrapPanel _pnlMap;
        /// <summary>
        /// One combo per ExtFields key; each selected item's Tag holds the file column index, or -1
        /// for "—".
        /// </summary>
        private readonly Dictionary<string, System.Windows.Controls.ComboBox> _map = new();
        private readonly System.Windows.Controls.DataGrid _grid;
        /// <summary>
        /// Bound to the grid as its ItemsSource, so adding a DiffRow shows it at once; every
        /// comparison clears it first.
        /// </summary>
        private readonly ObservableCollection<DiffRow> _rows = new();

        // حالة الترويسة + مقارنة الشهرين
        private int _headerRow = -1;
        /// <summary>
        /// Read by Compare to choose CompareMonths; SetMode changes it only when the mode really
        /// changes.
        /// </summary>
        private bool _monthsMode;
        /// <summary>
        /// Holds the file info text while months mode replaces _lblInfo, so leaving months mode can
        /// put it back.
        /// </summary>
        private string _fileInfo = "";
        /// <summary>
        /// Nullable because it is set in BuildUi, which does not run when the permission check in
        /// the constructor fails.
        /// </summary>
        private System.Windows.Controls.Button? _btnPick;
        private readonly System.Windows.Controls.RadioButton _rbFile, _rbMonths;
        private readonly System.Windows.Controls.WrapPanel _pnlMonths;
        private readonly System.Windows.Controls.ComboBox _cmbMonA, _cmbMonB, _cmbGroup, _cmbProj, _cmbField;
        private readonly System.Windows.Controls.TextBox _txtEmp;
        private readonly System.Windows.Controls.CheckBox _chkChanged;
        /// <summary>
        /// The three columns whose headers SetMode and CompareMonths rename; like _btnPick they
        /// stay null if BuildUi never ran.
        /// </summary>
        private System.Windows.Controls.DataGridTextColumn? _colName, _colRef, _colFile;

        // حقول الربط فى الملف الخارجى
        private static readonly string[] ExtFields = new[] { "full_basic", "basic_paid", "total_allow", "ot_hours", "ot_amount", "absent_days", "deductions", "gross", "net" };

        /// <summary>حقول مقارنة الشهرين بترتيب العرض.</summary>
        private static readonly string[] MonthFields = new[] { "full_basic", "basic_paid", "total_allow", "ot_hours", "ot_amount", "bonus", "absent_days", "deductions", "gross", "net" };

        /// <summary>
        /// Builds every control first, then checks permission, then lays out the page, loads
        /// periods and applies the theme.
        /// </summary>
        public PayrollComparePage()
        {
            // All controls are created before the permission check so every readonly field holds
            // an object even when the check below ends the constructor early.
            _lblFile = new System.Windows.Controls.TextBlock { VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new System.Windows.Thickness(10, 0, 10, 0), TextTrimming = System.Windows.TextTrimming.CharacterEllipsis, MaxWidth = 420 };
            _lblInfo = new System.Windows.Controls.TextBlock { TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new System.Windows.Thickness(0, 6, 0, 6) };
            _lblSummary = new System.Windows.Controls.TextBlock { TextWrapping = System.Windows.TextWrapping.Wrap, FontWeight = System.Windows.FontWeights.SemiBold, Margin = new System.Windows.Thickness(0, 6, 0, 6) };
            _lblStatus = new System.Windows.Controls.TextBlock { Margin = new System.Windows.Thickness(0, 6, 0, 0) };
            _cmbSheet = new System.Windows.Controls.ComboBox { MinWidth = 160, Margin = new System.Windows.Thickness(4, 0, 12, 0) };
            _cmbPeriod = new System.Windows.Controls.ComboBox { MinWidth = 200, Margin = new System.Windows.Thickness(4, 0, 12, 0) };
            _cmbKey = new System.Windows.Controls.ComboBox { MinWidth = 160, Margin = new System.Windows.Thickness(4, 0, 12, 0) };
            _cmbKeyType = new System.Windows.Controls.ComboBox { MinWidth = 150, Margin = new System.Windows.Thickness(4, 0, 12, 0) };
            _txtTol = new System.Windows.Controls.TextBox { Width = 60, Text = "0.01", Margin = new System.Windows.Thickness(4, 0, 12, 0), VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
            _chkMissing = new System.Windows.Controls.CheckBox { VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new System.Windows.Thickness(0, 0, 12, 0) };
            _pnlExternal = new System.Windows.Controls.StackPanel { Visibility = System.Windows.Visibility.Collapsed };
            _pnlMap = new System.Windows.Controls.WrapPanel();
            _grid = new System.Windows.Controls.DataGrid { AutoGenerateColumns = false, IsReadOnly = true, CanUserAddRows = false, HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.Column, GridLinesVisibility = System.Windows.Controls.DataGridGridLinesVisibility.Horizontal, Margin = new System.Windows.Thickness(0, 6, 0, 0) };
            _rbFile = new System.Windows.Controls.RadioButton { GroupName = "cmpMode", IsChecked = true, Margin = new System.Windows.Thickness(0, 0, 18, 0), VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
            _rbMonths = new System.Windows.Controls.RadioButton { GroupName = "cmpMode", VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
            _pnlMonths = new System.Windows.Controls.WrapPanel { Visibility = System.Windows.Visibility.Collapsed, Margin = new System.Windows.Thickness(0, 0, 0, 6) };
            _cmbMonA = new System.Windows.Controls.ComboBox { MinWidth = 170, Margin = new System.Windows.Thickness(4, 0, 12, 4) };
            _cmbMonB = new System.Windows.Controls.ComboBox { MinWidth = 170, Margin = new System.Windows.Thickness(4, 0, 12, 4) };
            _cmbGroup = new System.Windows.Controls.ComboBox { MinWidth = 150, Margin = new System.Windows.Thickness(4, 0, 12, 4) };
            _cmbProj = new System.Windows.Controls.ComboBox { MinWidth = 180, Margin = new System.Windows.Thickness(4, 0, 12, 4) };
            _cmbField = new System.Windows.Controls.ComboBox { MinWidth = 150, Margin = new System.Windows.Thickness(4, 0, 12, 4) };
            _txtEmp = new System.Windows.Controls.TextBox { Width = 170, Margin = new System.Windows.Thickness(4, 0, 12, 4), VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
            _chkChanged = new System.Windows.Controls.CheckBox { IsChecked = true, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new System.Windows.Thickness(0, 0, 12, 4) };

            _lang = App.Language;
            // When access is refused the constructor returns here, so BuildUi never runs and
            // Content is never set.
            if (!PermissionGate.RequireAccess(this, MODULE, SCREEN, true)) return;
            FlowDirection = Ar ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;

            // BuildUi must come before LoadPeriods and ApplyTheme because it places the controls
            // those two fill and colour.
            BuildUi();
            LoadPeriods();
            ApplyTheme(App.IsDarkMode);
        }

        /// <summary>
        /// The flag is not read; both brushes are taken through resource references, so they follow
        /// whichever resource dictionary is current when the theme changes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            SetResourceReference(BackgroundProperty, "BackgroundBrush");
            // Only the four message labels get the primary text brush here; titles and field
            // labels already hold their own resource references from BuildUi.
            foreach (var t in new[] { _lblFile, _lblInfo, _lblSummary, _lblStatus }) t.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "TextPrimaryBrush");
        }

        /// <summary>
        /// Creates a flat coloured button with white text; the hex string goes through
        /// ColorConverter, so a string it cannot parse throws while the page is being built.
        /// </summary>
        private System.Windows.Controls.Button Btn(string text, string hex, System.Windows.RoutedEventHandler click)
        {
            var b = new System.Windows.Controls.Button { Content = text, Padding = new System.Windows.Thickness(14, 6, 14, 6), Margin = new System.Windows.Thickness(0, 0, 8, 0), Cursor = System.Windows.Input.Cursors.Hand, Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex)), Foreground = System.Windows.Media.Brushes.White, BorderThickness = new System.Windows.Thickness(0) };
            b.Click += click; return b;
        }

        /// <summary>
        /// Field labels take their colour by resource reference so a theme switch recolours them
        /// without rebuilding the page.
        /// </summary>
        private System.Windows.Controls.TextBlock Lbl(string t)
        {
            var l = new System.Windows.Controls.TextBlock { Text = t, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            l.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "LabelForegroundBrush");
            return l;
        }

        /// <summary>
        /// Lays out a single grid and wires every event; the controls themselves were already
        /// created in the constructor.
        /// </summary>
        private void BuildUi()
        {
            var g = new System.Windows.Controls.Grid { Margin = new System.Windows.Thickness(20) };
            // Six Auto rows plus a Star row inserted at index 5 give seven rows: 0 title, 1
            // buttons, 2 info, 3 the file or months panel, 4 summary, 5 the grid that takes the
            // spare height, 6 status.
            for (int i = 0; i < 6; i++) g.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });
            g.RowDefinitions.Insert(5, new System.Windows.Controls.RowDefinition { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            // العنوان + وضع المقارنة
            var head = new System.Windows.Controls.StackPanel();
            var title = new System.Windows.Controls.TextBlock { Text = Ar ? "🔍 مطابقة كشف الرواتب" : "🔍 Payroll Comparison", FontSize = 22, FontWeight = System.Windows.FontWeights.Bold };
            title.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "TextPrimaryBrush");
            var sub = new System.Windows.Controls.TextBlock { Text = Ar ? "قارن ملفاً صدّره البرنامج بنسخته المرجعية، أو كشف رواتب خارجياً بحساب البرنامج — ويظهر كل اختلاف خانةً خانة." : "Compare a file exported by the system with its reference copy, or an external payroll sheet with the system's calculation — every difference is listed cell by cell.", TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new System.Windows.Thickness(0, 2, 0, 12) };
            sub.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "TextSecondaryBrush");
            head.Children.Add(title); head.Children.Add(sub);
            var modeBar = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new System.Windows.Thickness(0, 0, 0, 10) };
            _rbFile.Content = Ar ? "📄 مطابقة ملف Excel" : "📄 Excel file check"; _rbMonths.Content = Ar ? "📅 مقارنة بين شهرين (موظف / مشروع / كل الموظفين)" : "📅 Compare two months (employee / project / all staff)";
            foreach (var rb in new[] { _rbFile, _rbMonths }) { rb.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "TextPrimaryBrush"); rb.FontWeight = System.Windows.FontWeights.SemiBold; modeBar.Children.Add(rb); }
            // Only Checked is handled; because both radios share the cmpMode group, choosing one
            // unchecks the other and fires exactly one SetMode call.
            _rbFile.Checked += (s, e) => SetMode(false); _rbMonths.Checked += (s, e) => SetMode(true);
            head.Children.Add(modeBar);
            g.Children.Add(head);

            // The help button sits in row 0 with the header, so the header's right margin of 110
            // keeps the title from running under it.
            var help = ScreenHelp.HelpButton(this); help.HorizontalAlignment = System.Windows.HorizontalAlignment.Right; help.VerticalAlignment = System.Windows.VerticalAlignment.Top; head.Margin = new System.Windows.Thickness(0, 0, 110, 0); g.Children.Add(help);

            var top = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new System.Windows.Thickness(0, 0, 0, 6) };
            // Kept in a field so SetMode can hide it in months mode.
            _btnPick = Btn(Ar ? "📂 اختيار ملف Excel" : "📂 Select Excel file", "#3B82F6", (s, e) => PickFile());
            top.Children.Add(_btnPick); top.Children.Add(_lblFile);
            top.Children.Add(Btn(Ar ? "🔍 مقارنة" : "🔍 Compare", "#10B981", (s, e) => Compare()));
            top.Children.Add(Btn(Ar ? "📤 تصدير التقرير" : "📤 Export report", "#6366F1", (s, e) => ExportReport()));
            System.Windows.Controls.Grid.SetRow(top, 1); g.Children.Add(top);

            System.Windows.Controls.Grid.SetRow(_lblInfo, 2); g.Children.Add(_lblInfo);

            var extra = new System.Windows.Controls.WrapPanel { Margin = new System.Windows.Thickness(0, 0, 0, 6) };
            extra.Children.Add(Lbl(Ar ? "الورقة:" : "Sheet:")); extra.Children.Add(_cmbSheet);
            extra.Children.Add(Lbl(Ar ? "فترة البرنامج:" : "System period:")); extra.Children.Add(_cmbPeriod);
            extra.Children.Add(Lbl(Ar ? "عمود المفتاح:" : "Key column:")); extra.Children.Add(_cmbKey);
            extra.Children.Add(Lbl(Ar ? "يطابق:" : "Matches:")); extra.Children.Add(_cmbKeyType);
            extra.Children.Add(Lbl(Ar ? "سماحية الفرق:" : "Tolerance:")); extra.Children.Add(_txtTol);
            _chkMissing.Content = Ar ? "إظهار موظفى البرنامج غير الموجودين فى الملف" : "Show system employees missing from the file";
            _chkMissing.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "LabelForegroundBrush"); extra.Children.Add(_chkMissing);
            _pnlExternal.Children.Add(extra);
            _pnlExternal.Children.Add(Lbl(Ar ? "ربط أعمدة الملف بحقول البرنامج (اتركه «—» لتجاهل الحقل):" : "Map file columns to system fields (leave \"—\" to skip):"));
            _pnlExternal.Children.Add(_pnlMap);
            // Each ExtFields key must exist in PayrollExportSchema.Numeric, or First throws while
            // the page is being built.
            foreach (var key in ExtFields)
            {
                var f = PayrollExportSchema.Numeric.First(x => x.Key == key);
                var cell = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(0, 4, 12, 4), Width = 190 };
                cell.Children.Add(Lbl(PayrollExportSchema.Label(f, Ar)));
                var cb = new System.Windows.Controls.ComboBox { Margin = new System.Windows.Thickness(0, 2, 0, 0) };
                // CompareExternal and PrepareExternal look these combos up by the same field keys.
                _map[key] = cb;
                cell.Children.Add(cb);
                _pnlMap.Children.Add(cell);
            }
            // The Tag values "ee" and "code" are what CompareExternal reads to decide whether the
            // key column holds EE numbers or employee codes.
            _cmbKeyType.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = Ar ? "رقم الموظف EE" : "EE No", Tag = "ee" });
            _cmbKeyType.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = Ar ? "كود الموظف" : "Employee code", Tag = "code" });
            _cmbKeyType.SelectedIndex = 0;
            // Picking a sheet reruns PrepareExternal, which rebuilds the header detection and
            // every mapping combo, so manual mapping choices are lost when the sheet changes.
            _cmbSheet.SelectionChanged += (s, e) => { if (_cmbSheet.SelectedItem is string n) PrepareExternal(n); };
            // The outside-file panel and the months panel share row 3; SetMode and PickFile keep
            // at most one of them visible.
            System.Windows.Controls.Grid.SetRow(_pnlExternal, 3); g.Children.Add(_pnlExternal);

            // ورقة مقارنة الشهرين
            _pnlMonths.Children.Add(Lbl(Ar ? "الشهر الأول (الأساس):" : "First month (base):")); _pnlMonths.Children.Add(_cmbMonA);
            _pnlMonths.Children.Add(Lbl(Ar ? "الشهر الثانى:" : "Second month:")); _pnlMonths.Children.Add(_cmbMonB);
            _pnlMonths.Children.Add(Lbl(Ar ? "عرض حسب:" : "Group by:")); _pnlMonths.Children.Add(_cmbGroup);
            _pnlMonths.Children.Add(Lbl(Ar ? "المشروع:" : "Project:")); _pnlMonths.Children.Add(_cmbProj);
            _pnlMonths.Children.Add(Lbl(Ar ? "الموظف (اسم / كود / EE):" : "Employee (name / code / EE):")); _pnlMonths.Children.Add(_txtEmp);
            _pnlMonths.Children.Add(Lbl(Ar ? "الحقل:" : "Field:")); _pnlMonths.Children.Add(_cmbField);
            _chkChanged.Content = Ar ? "المتغيّر فقط" : "Changes only";
            _chkChanged.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "LabelForegroundBrush"); _pnlMonths.Children.Add(_chkChanged);
            _cmbGroup.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = Ar ? "الموظفين" : "Employees", Tag = "emp" });
            _cmbGroup.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = Ar ? "المشاريع" : "Projects", Tag = "proj" });
            _cmbGroup.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = Ar ? "إجمالى كل الموظفين" : "All staff (total)", Tag = "all" });
            _cmbGroup.SelectedIndex = 0;
            // An empty Tag means all fields; CompareMonths then walks MonthFields instead of a
            // single key.
            _cmbField.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = Ar ? "كل الحقول" : "All fields", Tag = "" });
            foreach (var key in MonthFields) _cmbField.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = PayrollExportSchema.Label(PayrollExportSchema.Numeric.First(x => x.Key == key), Ar), Tag = key });
            _cmbField.SelectedIndex = 0;
            // Pressing Enter in the employee box runs the comparison at once, in whichever mode is
            // active.
            _txtEmp.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Return) Compare(); };
            System.Windows.Controls.Grid.SetRow(_pnlMonths, 3); g.Children.Add(_pnlMonths);

            System.Windows.Controls.Grid.SetRow(_lblSummary, 4); g.Children.Add(_lblSummary);

            // أعمدة ثابتة؛ تُحدَّد أسماء أعمدة الاسم والقيمتين حسب وضع المقارنة.
            System.Windows.Controls.DataGridTextColumn Col(string h, string b, double w)
            {
                var c = new System.Windows.Controls.DataGridTextColumn { Header = h, Binding = new System.Windows.Data.Binding(b), Width = w < 0 ? new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Star) : new System.Windows.Controls.DataGridLength(w) };
                _grid.Columns.Add(c); return c;
            }
            // Binding paths must match the DiffRow property names, or the cells stay blank without
            // any error.
            Col(Ar ? "الكود" : "Code", "Code", 95); Col("EE", "Ee", 70); _colName = Col(Ar ? "الموظف" : "Employee", "Name", 220);
            Col(Ar ? "الحقل" : "Field", "Field", 150); _colRef = Col(Ar ? "المرجع / البرنامج" : "Reference / System", "Reference", 120); _colFile = Col(Ar ? "فى الملف" : "In file", "FileValue", 110);
            Col(Ar ? "الفرق" : "Difference", "Diff", 90);
            _grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn { Header = Ar ? "ملاحظة" : "Note", Binding = new System.Windows.Data.Binding("Note"), Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Star) });
            // The grid is bound once; later comparisons only change the contents of _rows.
            _grid.ItemsSource = _rows;
            System.Windows.Controls.Grid.SetRow(_grid, 5); g.Children.Add(_grid);

            System.Windows.Controls.Grid.SetRow(_lblStatus, 6); g.Children.Add(_lblStatus);

            Content = g;
        }

        /// <summary>
        /// Fills the period combo used by outside-file checks, newest year and month first, with
        /// the period code as Tag.
        /// </summary>
        private void LoadPeriods()
        {
            try
            {
                var nameCol = Ar ? "aname" : "ename";
                // When the name column for the current language is null the Arabic name is used
                // instead.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, aname) AS pname FROM pay_periods ORDER BY pay_year DESC, pay_month DESC");
                foreach (DataRow r in dt.Rows)
                    _cmbPeriod.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = r["pname"]?.ToString() ?? "", Tag = r["code"]?.ToString() ?? "" });
                // Selects the newest period by default; if the query failed the combo stays empty
                // and CompareExternal later reports that there are no payslips.
                if (_cmbPeriod.Items.Count > 0) _cmbPeriod.SelectedIndex = 0;
            }
            catch { }
        }

        /// <summary>
        /// Shows a one-line result under the grid, in one colour for success and another for
        /// failure.
        /// </summary>
        private void Status(string msg, bool ok)
        {
            _lblStatus.Text = msg;
            _lblStatus.Foreground = new System.Windows.Media.SolidColorBrush(ok ? System.Windows.Media.Color.FromRgb(0x16, 0xA3, 0x4A) : System.Windows.Media.Color.FromRgb(0xDC, 0x26, 0x26));
        }

        /// <summary>
        /// Reads a chosen .xlsx and sets up the page for either an export check or an outside-file
        /// check; cancelling the dialog leaves the earlier file and results untouched.
        /// </summary>
        private void PickFile()
        {
            var dlg = new OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" };
            if (dlg.ShowDialog(System.Windows.Window.GetWindow(this)) != true) return;
            _path = dlg.FileName;
            _lblFile.Text = Path.GetFileName(_path);
            // Earlier results are cleared before reading so rows from another file never stay next
            // to the new file name.
            _rows.Clear();
            _lblSummary.Text = "";
            try
            {
                // Fills _sheets, _exportCode and _hasMeta; the branch below depends on _exportCode
                // being set by it.
                ReadWorkbook(_path);
                if (!string.IsNullOrEmpty(_exportCode))
                {
                    _pnlExternal.Visibility = System.Windows.Visibility.Collapsed;
                    // Without WH_META the code could only have come from the pattern scan in
                    // ReadWorkbook, which the warning tells the user.
                    _lblInfo.Text = DescribeExport(_exportCode) + (_hasMeta ? "" : (Ar ? "\n⚠ ورقة البيانات المخفية محذوفة من الملف (نُسخت الورقة أو أُعيد حفظها) — التحقق يتم بالكود والتوقيعات." : "\n⚠ The hidden data sheet was removed from the file (sheet copied or re-saved) — verification uses the code and signatures."));
                }
                else
                {
                    _pnlExternal.Visibility = System.Windows.Visibility.Visible;
                    _lblInfo.Text = Ar ? "ملف خارجى (ليس تصديراً من البرنامج): اختر الورقة والفترة وراجع ربط الأعمدة ثم اضغط «مقارنة»." : "External file (not exported by the system): choose the sheet and period, review the column mapping, then press \"Compare\".";
                    // Setting SelectedIndex after ItemsSource raises SelectionChanged, which runs
                    // PrepareExternal for the first sheet.
                    _cmbSheet.ItemsSource = _sheets.Keys.ToList();
                    if (_cmbSheet.Items.Count > 0) _cmbSheet.SelectedIndex = 0;
                }
                Status(Ar ? "تمت قراءة الملف" : "File read", true);
            }
            catch (IOException ex) { Status((Ar ? "تعذّرت قراءة الملف: " : "Cannot read the file: ") + ex.Message, false); }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        // ---------- قراءة xlsx ----------

        private void ReadWorkbook(string path)
        {
            // State is reset before the file is opened, so a code or sheet from the previous
            // workbook can never carry over to this one.
            _sheets = new(); _exportCode = ""; _hasMeta = false;
            // FileShare.ReadWrite lets the workbook be read while another program still holds it
            // open for writing.
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var doc = SpreadsheetDocument.Open(fs, false);
            var wp = doc.WorkbookPart!;
            // The shared string table is absent in workbooks with no shared strings, so sst may be
            // null; Val copes with that.
            var sst = wp.SharedStringTablePart?.SharedStringTable?.Elements<SharedStringItem>().Select(x => x.InnerText ?? "").ToList();
            foreach (var sheet in wp.Workbook.Sheets!.Elements<Sheet>())
            {
                var sp = (WorksheetPart)wp.GetPartById(sheet.Id!);
                var rows = new List<string[]>();
                foreach (var row in sp.Worksheet.Descendants<Row>())
                {
                    // RowIndex is one-based and rows may be skipped in the XML; empty arrays are
                    // inserted so list position equals RowIndex − 1. With rows 1 and 4 present,
                    // two empty rows are added before row 4 lands at index 3.
                    int ri = (int)(row.RowIndex?.Value ?? (uint)(rows.Count + 1));
                    while (rows.Count < ri - 1) rows.Add(Array.Empty<string>());
                    var cells = new List<string>();
                    int next = 0;
                    foreach (var c in row.Elements<Cell>())
                    {
                        // A cell reference such as C5 gives column 2 and the row is padded with
                        // two empty strings first; cells without a reference take the position
                        // after the previous cell.
                        int col = c.CellReference?.Value is string cr ? ColIndex(cr) : next;
                        while (cells.Count < col) cells.Add("");
                        cells.Add(Val(c, sst));
                        next = col + 1;
                    }
                    rows.Add(cells.ToArray());
                }
                var sn = sheet.Name?.Value ?? "";
                // The hidden WH_META sheet is not added to _sheets; it only supplies the export
                // code, and its presence sets _hasMeta.
                if (sn == "WH_META")
                {
                    _hasMeta = true;
                    foreach (var r in rows)
                        if (r.Length > 1 && r[0] == "export_code") _exportCode = r[1].Trim();
                    continue;
                }
                _sheets[sn] = rows;
            }
            // حتى بعد حذف ورقة البيانات يبقى الكود في أعلى الورقة الرئيسية — يُتحقق منه مع التوقيعات.
            if (string.IsNullOrEmpty(_exportCode))
            {
                // Searches only the first three rows of every sheet; each match sets _exportCode
                // and the break ends the scan of that row.
                foreach (var l in _sheets.Values)
                    foreach (var r in l.Take(3))
                        foreach (var c in r)
                        {
                            var m = ExpRx.Match(c ?? "");
                            if (m.Success) { _exportCode = m.Value; break; }
                        }
            }
        }

        /// <summary>
        /// An export code is EXP-, six digits, a dash, four digits, a dash and two upper-case hex
        /// characters.
        /// </summary>
        private static readonly Regex ExpRx = new(@"EXP-\d{6}-\d{4}-[0-9A-F]{2}", RegexOptions.Compiled);

        /// <summary>
        /// Turns the column letters of a cell reference into a zero-based index in base 26 with no
        /// zero digit. For AB12: A gives 1, B gives 1 × 26 + 2 = 28, and the result is 27; reading
        /// stops at the first digit.
        /// </summary>
        private static int ColIndex(string cellRef)
        {
            int n = 0;
            foreach (char ch in cellRef) { if (!char.IsLetter(ch)) break; n = n * 26 + (char.ToUpperInvariant(ch) - 'A' + 1); }
            return n - 1;
        }

        /// <summary>
        /// Shared-string cells are resolved through sst, and an index outside the table gives "";
        /// inline strings give their text; anything else returns the stored text as it is, so
        /// numbers stay in their stored form and dates appear as serial numbers.
        /// </summary>
        private static string Val(Cell c, List<string>? sst)
        {
            if (c.DataType?.Value == CellValues.SharedString && sst != null && int.TryParse(c.CellValue?.Text, out int i))
                return i >= 0 && i < sst.Count ? sst[i] : "";
            if (c.DataType?.Value == CellValues.InlineString) return c.InlineString?.InnerText ?? "";
            return c.CellValue?.Text ?? "";
        }

        /// <summary>
        /// Parses a cell as a number after trimming and dropping commas, so "1,234.50" gives
        /// 1234.50; blank text fails with v set to 0, and a double parse is tried when the decimal
        /// parse fails.
        /// </summary>
        private static bool TryNum(string s, out decimal v)
        {
            s = (s ?? "").Trim().Replace(",", "");
            if (s.Length == 0) { v = 0; return false; }
            if (decimal.TryParse(s, NumberStyles.Float, Inv, out v)) return true;
            if (double.TryParse(s, NumberStyles.Float, Inv, out double dv)) { v = (decimal)dv; return true; }
            return false;
        }

        // ---------- ملفات الـ EXP ----------

        private DataRow? ExportHeader(string code)
        {
            // Fetches the stored header row for an export code, doubling single quotes inside the
            // literal; no row and any query failure both return null, so they look the same to
            // callers.
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM payroll_exports WHERE export_code = N'{code.Replace("'", "''")}'");
                return dt.Rows.Count > 0 ? dt.Rows[0] : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Builds the info line for an exported file, or a notice that only signatures can be
        /// checked when no reference header is found.
        /// </summary>
        private string DescribeExport(string code)
        {
            var h = ExportHeader(code);
            if (h == null)
                return Ar ? $"ملف صدّره البرنامج — كود {code}. ⚠ النسخة المرجعية غير موجودة على هذا الجهاز بعد (اعمل مزامنة)؛ سيُتحقق من التوقيعات فقط."
                          : $"System export — code {code}. ⚠ The reference copy is not on this device yet (run a sync); only signatures will be checked.";
            // The export date is shown as year-month-day with hours and minutes, and as blank when
            // the column is null.
            var date = h["export_date"] is DateTime dt ? dt.ToString("yyyy-MM-dd HH:mm", Inv) : "";
            return Ar ? $"ملف صدّره البرنامج — كود {code} · الفترة: {h["period_title"]} · النطاق: {h["scope_title"]} · {h["row_count"]} موظف · صدّره: {h["export_by_name"]} فى {date}"
                      : $"System export — code {code} · Period: {h["period_title"]} · Scope: {h["scope_title"]} · {h["row_count"]} employees · Exported by {h["export_by_name"]} on {date}";
        }

        /// <summary>
        /// Compares an exported sheet row by row with its stored reference copy and row signatures,
        /// then lists payslips that changed in the system after the export.
        /// </summary>
        private void CompareExport()
        {
            // When amounts are hidden by permission nothing is compared, so no figures reach the
            // grid.
            if (PermissionGate.HideAmounts) { Status(Ar ? "لا يمكن عرض مبالغ الرواتب بصلاحياتك الحالية." : "Payroll amounts cannot be shown with your permissions.", false); return; }
            // The sheet named PAYROLL is preferred; otherwise the first entry of _sheets is used,
            // and with no sheets at all First throws and Compare shows the message.
            var list = _sheets.ContainsKey("PAYROLL") ? _sheets["PAYROLL"] : _sheets.Values.First();
            // عنوان الجدول = سطر الرؤوس عند كود الموظف (ثابت في الإصدارات كلها)
            string codeAr = PayrollExportSchema.Lead[0].Ar, codeEn = PayrollExportSchema.Lead[0].En;
            // The header row is the first row whose column A holds the code label in Arabic
            // exactly, or in English ignoring case.
            int headerRow = list.FindIndex(r => r.Length > 0 && (r[0].Trim() == codeAr || r[0].Trim().Equals(codeEn, StringComparison.OrdinalIgnoreCase)));
            if (headerRow < 0) { Status(Ar ? "لم يُعثر على سطر العناوين (الكود/Code) — هل حُذف؟" : "Header row (Code) not found — was it deleted?", false); return; }
            var header = list[headerRow];
            // فهرس عمود لكل حقل رقمى متوفر استنادا للعناوين، وأعمدة EE والاسم والتوقيع
            var colOf = new Dictionary<string, int>();
            int colEE = -1, colName = -1, colSig = -1;
            // For each header cell, a numeric field is tried first and the first column for a
            // field wins; otherwise the cell may mark the EE, name or WH_SIG column.
            for (int i = 0; i < header.Length; i++)
            {
                var h = header[i] ?? "";
                var fld = PayrollExportSchema.FieldByHeader(h);
                if (fld != null && !colOf.ContainsKey(fld.Key)) colOf[fld.Key] = i;
                else if (PayrollExportSchema.Norm(h) == PayrollExportSchema.Norm(PayrollExportSchema.Lead[1].Ar) || PayrollExportSchema.Norm(h) == PayrollExportSchema.Norm(PayrollExportSchema.Lead[1].En)) colEE = i;
                else if (PayrollExportSchema.Norm(h) == PayrollExportSchema.Norm(PayrollExportSchema.Lead[2].Ar) || PayrollExportSchema.Norm(h) == PayrollExportSchema.Norm(PayrollExportSchema.Lead[2].En)) colName = i;
                else if (h.Trim() == "WH_SIG") colSig = i;
            }
            // Every numeric schema field without a column; when any are missing the row signatures
            // are not checked, since they need every value.
            var missing = PayrollExportSchema.Numeric.Where(f => !colOf.ContainsKey(f.Key)).ToList();

            // Reference rows keyed by employee code ignoring case; if the same code appears twice,
            // the later row wins.
            var refVals = new Dictionary<string, DataRow>(StringComparer.OrdinalIgnoreCase);
            // refOk decides whether value, added and removed checks run; without it only
            // signatures can be judged.
            bool refOk = ExportHeader(_exportCode) != null;
            if (refOk)
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT * FROM payroll_export_rows WHERE export_code = N'{_exportCode.Replace("'", "''")}' AND ISNULL(is_deleted,0) = 0").Rows)
                    refVals[r["emp_code"]?.ToString()?.Trim() ?? ""] = r;

            // Tolerance here is fixed and ignores the box: a file value of 100.004 against 100
            // passes, while 100.01 is reported.
            var tol = 0.005m;
            int fileRows = 0, edited = 0, sigBad = 0, added = 0;
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int r = headerRow + 1; r < list.Count; r++)
            {
                var row = list[r];
                var empCode = row.Length > 0 ? row[0].Trim() : "";
                // Rows with a blank code and the Arabic or English total row are skipped, so they
                // count neither as file rows nor as added rows.
                if (empCode.Length == 0 || row[0].Trim() == "الإجمالى" || empCode.Equals("TOTAL", StringComparison.OrdinalIgnoreCase)) continue;
                fileRows++;
                // Codes seen in the file let the removed-row step find reference rows that no
                // longer appear.
                seen.Add(empCode);
                var ee = colEE >= 0 && colEE < row.Length ? row[colEE] : "";
                var nameAr = colName >= 0 && colName < row.Length ? row[colName] : "";
                var fileVals = new Dictionary<string, decimal?>();
                foreach (var f in PayrollExportSchema.Numeric)
                    fileVals[f.Key] = colOf.TryGetValue(f.Key, out int i) && i < row.Length && TryNum(row[i], out var v) ? v : (decimal?)null;
                // توقيع الصف يُعاد حسابه من قيم الملف ويُطابَق مع عمود التوقيع
                bool sigOk = false;
                string fileSig = colSig >= 0 && colSig < row.Length ? row[colSig].Trim() : "";
                // The signature is recomputed from the file values, with null counted as 0, only
                // when every numeric column exists and the WH_SIG cell is not blank.
                if (missing.Count == 0 && fileSig.Length > 0)
                    sigOk = PayrollExportSchema.RowSig(App.CompanyId, _exportCode, empCode, PayrollExportSchema.Numeric.Select(f => fileVals[f.Key] ?? 0m)) == fileSig;
                bool hadDiff = false;
                // Three cases follow: the employee has a reference row, the reference exists but
                // lacks this employee, or there is no reference and only the signature can be
                // judged.
                if (refOk && refVals.TryGetValue(empCode, out var rv))
                {
                    foreach (var f in PayrollExportSchema.Numeric)
                    {
                        if (!colOf.ContainsKey(f.Key)) continue;
                        decimal refV = rv[f.Key] == DBNull.Value ? 0 : Convert.ToDecimal(rv[f.Key]);
                        var fv = fileVals[f.Key];
                        // A blank or non-numeric file cell counts as a difference, and Add then
                        // shows it as empty against the reference value.
                        if (fv == null || Math.Abs(fv.Value - refV) > tol)
                        { hadDiff = true; Add(empCode, ee, nameAr, PayrollExportSchema.Label(f, Ar), refV, fv, Ar ? "تعديل فى الملف" : "Changed in file"); }
                    }
                    // A signature mismatch row is added only when no value differed, so one edited
                    // row is not reported twice.
                    if (!hadDiff && !sigOk && missing.Count == 0)
                        Add(empCode, ee, nameAr, "—", null, null, Ar ? "التوقيع غير مطابق (الصف عُدّل أو نُسخ من تصدير آخر)" : "Signature mismatch (row edited or copied from another export)");
                }
                else if (refOk)
                {
                    // Added rows show the file's net value and are not counted as edited because
                    // hadDiff stays false.
                    added++;
                    Add(empCode, ee, nameAr, "—", null, fileVals.TryGetValue("net", out var netV) ? netV : null, Ar ? "صف مضاف — غير موجود فى النسخة المرجعية" : "Added row — not in the reference copy");
                }
                else if (!sigOk)
                { hadDiff = true; Add(empCode, ee, nameAr, "—", null, null, missing.Count > 0 ? (Ar ? "لا يمكن التحقق — أعمدة محذوفة" : "Cannot verify — columns removed") : (Ar ? "التوقيع غير مطابق — الصف معدَّل" : "Signature mismatch — row edited")); }
                // Bad signatures are counted for every row checked with all columns present,
                // including rows already reported as edited or added.
                if (!sigOk && missing.Count == 0) sigBad++;
                if (hadDiff) edited++;
            }
            int removedRows = 0;
            // Reference employees not seen in the file are listed with their reference net as the
            // value.
            if (refOk)
                foreach (var kv in refVals.Where(k => !seen.Contains(k.Key)))
                { removedRows++; Add(kv.Key, kv.Value["ee_no"]?.ToString() ?? "", kv.Value["emp_name"]?.ToString() ?? "", "—", Convert.ToDecimal(kv.Value["net"] == DBNull.Value ? 0 : kv.Value["net"]), null, Ar ? "صف محذوف من الملف" : "Row removed from the file"); }
            // Each missing numeric column gets one row with no employee fields.
            foreach (var f in missing)
                Add("", "", "", PayrollExportSchema.Label(f, Ar), null, null, Ar ? "عمود محذوف من الملف" : "Column removed from the file");

            // تغيّرات البرنامج بعد التصدير
            int sysChanges = 0;
            // The reference header is read again to find its pay period, and the current payslips
            // of that period are loaded without merging.
            if (refOk)
            {
                var hdr = ExportHeader(_exportCode);
                int pid = hdr!["pay_period_id"] == DBNull.Value ? 0 : Convert.ToInt32(hdr["pay_period_id"]);
                var sys = LoadSystem(pid, false);
                foreach (var kv in refVals)
                {
                    // An employee in the reference with no current payslip gets one row and no
                    // field checks.
                    if (!sys.TryGetValue(kv.Key, out var sr))
                    { sysChanges++; Add(kv.Key, "", kv.Value["emp_name"]?.ToString() ?? "", "—", null, null, Ar ? "البرنامج: لم يعد للموظف كشف فى هذه الفترة" : "System: employee no longer has a payslip in this period"); continue; }
                    // Only these six fields are checked for changes made in the system after the
                    // export.
                    string[] keys = ["basic_paid", "total_allow", "ot_amount", "deductions", "absent_days", "net"];
                    foreach (var key in keys)
                    {
                        decimal refV = kv.Value[key] == DBNull.Value ? 0 : Convert.ToDecimal(kv.Value[key]);
                        decimal nowV = sr.V[key];
                        // The row is built directly rather than through Add so that the file
                        // column can carry the "System now" prefix.
                        if (Math.Abs(nowV - refV) > tol)
                        { sysChanges++; var f = PayrollExportSchema.Numeric.First(x => x.Key == key); _rows.Add(new DiffRow { Code = kv.Key, Ee = sr.Ee, Name = sr.Name, Field = PayrollExportSchema.Label(f, Ar), Reference = PayrollExportSchema.Fmt(refV), FileValue = (Ar ? "البرنامج الآن: " : "System now: ") + PayrollExportSchema.Fmt(nowV), Diff = PayrollExportSchema.Fmt(nowV - refV), Note = Ar ? "تغيّر فى البرنامج بعد التصدير" : "Changed in the system after export" }); }
                    }
                }
            }

            // The final verdict leaves out sysChanges, so later changes in the system do not mark
            // the file itself as different.
            _lblSummary.Text = Ar
                ? $"صفوف الملف: {fileRows} · صفوف معدّلة: {edited} · توقيعات غير مطابقة: {sigBad} · مضافة: {added} · محذوفة: {removedRows} · أعمدة محذوفة: {missing.Count} · تغيّرات فى البرنامج بعد التصدير: {sysChanges}" +
                  (edited + sigBad + added + removedRows + missing.Count == 0 ? "  ✅ الملف مطابق للنسخة المرجعية" : "  ⚠ الملف لا يطابق النسخة المرجعية")
                : $"File rows: {fileRows} · edited rows: {edited} · signature mismatches: {sigBad} · added: {added} · removed: {removedRows} · removed columns: {missing.Count} · system changes after export: {sysChanges}" +
                  (edited + sigBad + added + removedRows + missing.Count == 0 ? "  ✅ File matches the reference copy" : "  ⚠ File does NOT match the reference copy");
            // A failure to write the activity log is ignored so it cannot hide the comparison
            // result.
            try { ActivityLog.Add("COMPARE", "payroll_exports", _exportCode, $"edited {edited} · sig {sigBad} · +{added} · -{removedRows}"); } catch { }
        }

        /// <summary>
        /// Adds one result row with formatted values. A null file value shows "(empty)" only for a
        /// real field with a reference value; the difference is file minus reference, so reference
        /// 500 and file 480 give −20, and it is blank when either value is null.
        /// </summary>
        private void Add(string code, string ee, string name, string field, decimal? refV, decimal? fileV, string note)
        {
            _rows.Add(new DiffRow
            {
                Code = code, Ee = ee, Name = name, Field = field,
                Reference = refV == null ? "" : PayrollExportSchema.Fmt(refV.Value),
                FileValue = fileV == null ? (field != "—" && refV != null ? (Ar ? "(فارغ)" : "(empty)") : "") : PayrollExportSchema.Fmt(fileV.Value),
                Diff = refV != null && fileV != null ? PayrollExportSchema.Fmt(fileV.Value - refV.Value) : "",
                Note = note
            });
        }

        // ---------- مطابقة ملف خارجي مع نظام الرواتب ----------

        private void PrepareExternal(string sheetName)
        {
            // An unknown sheet name leaves the previous header row and mapping in place.
            if (!_sheets.TryGetValue(sheetName, out var list)) return;
            // ترويسة الجدول = أول صف فيه 3 خلايا نصّية على الأقل وبينها عمود كود/رقم موظف؛ وإلا أول صف فيه 3 خلايا غير فارغة.
            _headerRow = -1;
            // Only the first 20 rows are searched: a header needs at least three non-blank,
            // non-numeric cells and one cell that KeyLike accepts.
            for (int i = 0; i < Math.Min(20, list.Count); i++)
            {
                var r = list[i];
                if (r.Count(c => !string.IsNullOrWhiteSpace(c) && !TryNum(c, out _)) >= 3 && r.Any(KeyLike)) { _headerRow = i; break; }
            }
            // The fallback is the first row anywhere with three non-blank cells; if none exists
            // _headerRow stays -1 and CompareExternal refuses to run.
            if (_headerRow < 0) _headerRow = list.FindIndex(r => r.Count(c => !string.IsNullOrWhiteSpace(c)) >= 3);
            string[] head = _headerRow >= 0 ? list[_headerRow] : Array.Empty<string>();
            var opts = new List<System.Windows.Controls.ComboBoxItem>();
            // The "—" option carries Tag -1, which every reader of these combos treats as no
            // column.
            opts.Add(new System.Windows.Controls.ComboBoxItem { Content = "—", Tag = -1 });
            for (int i = 0; i < head.Length; i++)
                if (!string.IsNullOrWhiteSpace(head[i]))
                    opts.Add(new System.Windows.Controls.ComboBoxItem { Content = PayrollExcelExport.Col(i) + ": " + head[i].Trim(), Tag = i });

            // Scores headers for the key column: text with EE scores 3, EMP together with NO, CODE
            // or ID scores 2, CODE or exactly ID scores 1. EE NO scores 3 and beats EMP CODE.
            ComboOf(_cmbKey, opts, head, h => h.ToUpperInvariant().Contains("EE") ? 3 : (h.ToUpperInvariant().Contains("EMP") && (h.ToUpperInvariant().Contains("NO") || h.ToUpperInvariant().Contains("CODE") || h.ToUpperInvariant().Contains("ID"))) ? 2 : (h.ToUpperInvariant().Contains("CODE") || h.ToUpperInvariant().Trim() == "ID") ? 1 : 0);
            // The key type follows the chosen option's text: if it contains EE the key is taken as
            // EE number, otherwise as employee code, which is also what the "—" option gives.
            _cmbKeyType.SelectedIndex = _cmbKey.SelectedItem is System.Windows.Controls.ComboBoxItem ks && ks.Content?.ToString()?.ToUpperInvariant() is string kc && !kc.Contains("EE") ? 1 : 0;
            // HasAll returns 1 or 0 and acts as a multiplier, so BASIC SALARY scores 2 while BASIC
            // alone scores 0.
            ComboOf(_map["full_basic"], opts, head, h => h.ToUpperInvariant() is var u ? HasAll(u, "BASIC") * (u.Contains("FULL") || u.Contains("SALARY") ? 2 : 0) : 0);
            // BASIC PAID scores 3; a header with only BASIC scores 1, so BASIC SALARY is chosen
            // here too when no paid header exists.
            ComboOf(_map["basic_paid"], opts, head, h => h.ToUpperInvariant() is var u ? HasAll(u, "BASIC") * (u.Contains("PAID") || u.Contains("EARN") ? 3 : 1) : 0);
            ComboOf(_map["total_allow"], opts, head, h => h.ToUpperInvariant() is var u && u.Contains("ALLOW") ? (u.Contains("TOTAL") ? 3 : 1) : 0);
            // Dots are dropped first, so O.T. HRS becomes OT HRS and scores 3.
            ComboOf(_map["ot_hours"], opts, head, h => h.ToUpperInvariant().Replace(".", "") is var u && (u.Contains("OT") || u.Contains("OVERTIME")) && (u.Contains("HR") || u.Contains("HOUR")) ? 3 : 0);
            // Overtime headers that mention hours are left out here so the amount column is not
            // confused with the hours column; AMOUNT or AMT raises the score to 3.
            ComboOf(_map["ot_amount"], opts, head, h => h.ToUpperInvariant().Replace(".", "") is var u && (u.Contains("OT") || u.Contains("OVERTIME")) && !(u.Contains("HR") || u.Contains("HOUR")) ? (u.Contains("AMOUNT") || u.Contains("AMT") ? 3 : 1) : 0);
            // The trailing space in "ABS " makes ABS match only as a separate word followed by
            // more text.
            ComboOf(_map["absent_days"], opts, head, h => h.ToUpperInvariant() is var u && (u.Contains("ABSENT") || u.Contains("ABS ") || u.Contains("UNPAID")) ? 2 : 0);
            ComboOf(_map["deductions"], opts, head, h => h.ToUpperInvariant() is var u && u.Contains("DEDUCT") ? (u.Contains("TOTAL") ? 3 : 1) : 0);
            // Ties keep the leftmost column, since ComboOf replaces its best only on a strictly
            // higher score.
            ComboOf(_map["gross"], opts, head, h => h.ToUpperInvariant().Contains("GROSS") ? 3 : 0);
            ComboOf(_map["net"], opts, head, h => h.ToUpperInvariant().Contains("NET") ? 3 : 0);
        }

        /// <summary>
        /// A header cell looks like a key column when it contains EE, EMP, CODE or STAFF, or is
        /// exactly ID, ignoring case.
        /// </summary>
        private static bool KeyLike(string c) { var u = (c ?? "").ToUpperInvariant(); return u.Contains("EE") || u.Contains("EMP") || u.Contains("CODE") || u.Trim() == "ID" || u.Contains("STAFF"); }

        /// <summary>كشوف رواتب فترة من البرنامج، صف لكل موظف (آخر كشف لكل موظف وجهة).
        /// merge: صفوف الموظف نفسه تُجمع قيمها، والأساسى الكامل للشهر يؤخذ بأكبره.</summary>
        private Dictionary<string, SysRow> LoadSystem(int periodId, bool merge = false)
        {
            // Keyed by employee code ignoring case; callers get an empty dictionary for an unknown
            // period.
            var result = new Dictionary<string, SysRow>(StringComparer.OrdinalIgnoreCase);
            // A period id of 0 or less returns empty without a query; this is what unparsable
            // period codes turn into.
            if (periodId <= 0) return result;
            bool hasEe = false;
            // The EE column is read only if the employees table has ee_no; when the check fails it
            // is treated as absent and EE values are blank.
            try { hasEe = DatabaseHelper.ExecuteQuery("SELECT TOP 1 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='ee_no'").Rows.Count > 0; } catch { }
            var nameCol = Ar ? "ISNULL(e.full_name_ar, e.full_name_en)" : "ISNULL(e.full_name_en, e.full_name_ar)";
            // ROW_NUMBER keeps one payslip per employee and subsidiary, the highest payslip_code
            // then the highest Id; payslips whose emp_id matches no employee are dropped by the
            // join.
            var dt = DatabaseHelper.ExecuteQuery($@"
                SELECT ps.emp_id, {(hasEe ? "ISNULL(e.ee_no,'')" : "''")} AS ee_no, {nameCol} AS nm,
                       ISNULL(ps.basic_salary,0) AS basic_paid, ISNULL(ps.housing_allowance,0) AS housing, ISNULL(ps.transport_allowance,0) AS transport,
                       ISNULL(ps.phone_allowance,0) AS phone, ISNULL(ps.other_allowances,0) AS other_allow, ISNULL(ps.total_allowances,0) AS total_allow,
                       ISNULL(ps.overtime_hours,0) AS ot_hours, ISNULL(ps.overtime_amount,0) AS ot_amount, ISNULL(ps.bonus_amount,0) AS bonus,
                       ISNULL(ps.total_earnings,0) AS gross, ISNULL(ps.total_deductions,0) AS deductions, ISNULL(ps.loan_deduction,0) AS loans,
                       ISNULL(ps.advance_deduction,0) AS advances, ISNULL(ps.penalty_deduction,0) AS penalty, ISNULL(ps.net_salary,0) AS net,
                       ISNULL(ps.absence_deduction,0) AS absence_ded, ISNULL(ps.working_days,0) AS wd, ISNULL(ps.actual_working_days,0) AS paid_days,
                       ISNULL(ps.absent_days,0) AS absent_days, ISNULL(ps.leave_days,0) AS leave_days
                  FROM (SELECT p.*, ROW_NUMBER() OVER (PARTITION BY p.emp_id, ISNULL(CONVERT(NVARCHAR(50), p.subsidiary_id), N'') ORDER BY p.payslip_code DESC, p.Id DESC) AS rn
                          FROM payslips p WHERE p.pay_period_id = {periodId} AND ISNULL(p.is_deleted,0) = 0) ps
                  JOIN employees e ON e.emp_code = ps.emp_id
                 WHERE ps.rn = 1");
            // An employee paid through two subsidiaries yields two rows here; merge decides
            // whether they are summed or the later one replaces the earlier.
            foreach (DataRow r in dt.Rows)
            {
                var row = new SysRow { Code = r["emp_id"]?.ToString()?.Trim() ?? "", Ee = r["ee_no"]?.ToString()?.Trim() ?? "", Name = r["nm"]?.ToString()?.Trim() ?? "" };
                // Only schema fields that exist as query columns are copied into V.
                foreach (var f in PayrollExportSchema.Numeric) if (dt.Columns.Contains(f.Key)) row.V[f.Key] = Convert.ToDecimal(r[f.Key]);
                // الأساسى الكامل للشهر = الأساسى المصروف × أيام العمل ÷ الأيام مدفوعة الأجر
                decimal wd = Convert.ToDecimal(r["wd"]); if (wd <= 0) wd = 30;
                decimal paidDays = row.V["paid_days"];
                // Full monthly basic is the paid basic scaled up to the working days: paid 2000,
                // working days 30, paid days 20 gives 2000 × 30 ÷ 20 = 3000.00; with no paid days
                // it is 0.
                row.V["full_basic"] = paidDays > 0 ? Math.Round(row.V["basic_paid"] * wd / paidDays, 2) : 0;
                // When the stored gross is 0 it is rebuilt as basic paid + allowances + overtime
                // amount + bonus, for example 3000 + 500 + 200 + 0 = 3700.
                if (row.V["gross"] == 0) row.V["gross"] = row.V["basic_paid"] + row.V["total_allow"] + row.V["ot_amount"] + row.V["bonus"];
                // With merge, a second row for the same code adds its values into the first and
                // keeps the larger full basic; nets of 1000 and 500 give 1500, while two full
                // basics of 3000 stay 3000.
                if (merge && result.TryGetValue(row.Code, out var prev))
                {
                    foreach (var k in row.V.Keys.ToList())
                        prev.V[k] = k == "full_basic" ? Math.Max(prev.V.TryGetValue(k, out var v0) ? v0 : 0, row.V[k]) : (prev.V.TryGetValue(k, out var v1) ? v1 : 0) + row.V[k];
                    continue;
                }
                // Without merge a later row for the same code replaces the earlier one.
                result[row.Code] = row;
            }
            return result;
        }

        /// <summary>
        /// Matches the chosen sheet's rows with the selected period's payslips by key column and
        /// compares every mapped field within the tolerance.
        /// </summary>
        private void CompareExternal()
        {
            // Needs a selected sheet that still exists in _sheets and a detected header row.
            if (_cmbSheet.SelectedItem is not string sheetName || !_sheets.TryGetValue(sheetName, out var list) || _headerRow < 0) { Status(Ar ? "لم يُحدَّد سطر العناوين فى الورقة" : "No header row detected in the sheet", false); return; }
            // The "—" option's Tag -1 means no key column was chosen.
            int keyIdx = (int)((_cmbKey.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag ?? -1);
            if (keyIdx < 0) { Status(Ar ? "اختر عمود المفتاح (رقم الموظف)" : "Choose the key column (employee number)", false); return; }
            bool keyIsEE = ((_cmbKeyType.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "ee") == "ee";
            // The period combo stores the code as text; a code that is not an integer becomes 0,
            // and LoadSystem then returns nothing.
            int periodId = (_cmbPeriod.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() is string sp && int.TryParse(sp, out int p) ? p : 0;
            // A blank, non-numeric or negative tolerance falls back to 0.01; a tolerance of 0
            // reports any difference at all.
            if (!TryNum(_txtTol.Text, out decimal tol) || tol < 0) tol = 0.01m;
            // أعمدة الربط المختارة
            var mapping = ExtFields.Select(k => (Key: k, Col: (int)(((_map[k].SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag) ?? -1))).Where(x => x.Col >= 0).ToList();
            if (mapping.Count == 0) { Status(Ar ? "اربط حقلاً واحداً على الأقل" : "Map at least one field", false); return; }
            // The permission check comes after the input checks, so a user who cannot see amounts
            // still gets mapping errors first.
            if (PermissionGate.HideAmounts) { Status(Ar ? "لا يمكن عرض مبالغ الرواتب بصلاحياتك الحالية." : "Payroll amounts cannot be shown with your permissions.", false); return; }
            var sys = LoadSystem(periodId);
            if (sys.Count == 0) { Status(Ar ? "لا توجد كشوف رواتب للفترة المختارة" : "No payslips for the selected period", false); return; }
            var byKey = new Dictionary<string, SysRow>(StringComparer.OrdinalIgnoreCase);
            // System rows are indexed by normalised EE number or code; blank keys are skipped and
            // for duplicate keys the first row wins.
            foreach (var r in sys.Values) { var k = NormKey(keyIsEE ? r.Ee : r.Code); if (k.Length > 0 && !byKey.ContainsKey(k)) byKey[k] = r; }

            int fileRows = 0, matched = 0, withDiff = 0, notInSys = 0;
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int ri = _headerRow + 1; ri < list.Count; ri++)
            {
                var row = list[ri];
                // Rows too short to reach the key column, or with a blank key, are skipped without
                // being counted.
                string k = keyIdx < row.Length ? NormKey(row[keyIdx]) : "";
                if (k.Length == 0) continue;
                // صف بلا قيمة رقمية فى الأعمدة المربوطة = صف فاصل/إجمالى داخل الجدول
                if (!mapping.Any(m => m.Col < row.Length && TryNum(row[m.Col], out _))) continue;
                fileRows++;
                // An unmatched key is shown in the Code column, and also in the EE column when the
                // key is an EE number.
                if (!byKey.TryGetValue(k, out var sr)) { notInSys++; Add(row[keyIdx], keyIsEE ? row[keyIdx] : "", "", "—", null, null, Ar ? "غير موجود فى كشوف البرنامج لهذه الفترة" : "Not in the system payslips for this period"); continue; }
                // Seen is tracked by system code so the missing-employee list below can test
                // membership directly.
                seen.Add(sr.Code);
                bool diff = false;
                foreach (var (key, col) in mapping)
                {
                    // A field missing from the system values counts as 0.
                    decimal sv = sr.V.TryGetValue(key, out var v) ? v : 0;
                    decimal? fv = col < row.Length && TryNum(row[col], out var fd) ? fd : (decimal?)null;
                    // A blank or non-numeric file cell counts as a difference, like a value
                    // outside the tolerance.
                    if (fv == null || Math.Abs(fv.Value - sv) > tol)
                    { diff = true; var f = PayrollExportSchema.Numeric.First(x => x.Key == key); Add(sr.Code, sr.Ee, sr.Name, PayrollExportSchema.Label(f, Ar), sv, fv, Ar ? "اختلاف بين الملف والبرنامج" : "File differs from system"); }
                }
                // Each matched file row counts once, as matching or with differences, however many
                // fields differed.
                if (diff) withDiff++; else matched++;
            }
            int missing = 0;
            // Missing system employees are listed only when the box is ticked, with their system
            // net as the reference value.
            if (_chkMissing.IsChecked == true)
                foreach (var r in sys.Values.Where(v => !seen.Contains(v.Code)))
                { missing++; Add(r.Code, r.Ee, r.Name, "—", r.V.TryGetValue("net", out var nv) ? nv : 0, null, Ar ? "موجود فى البرنامج وغير موجود فى الملف" : "In the system but not in the file"); }
            _lblSummary.Text = Ar ? $"موظفو الملف: {fileRows} · مطابق: {matched} · بفروقات: {withDiff} · غير موجود فى البرنامج: {notInSys}{(_chkMissing.IsChecked == true ? $" · غير موجود فى الملف: {missing}" : "")}"
                                 : $"File employees: {fileRows} · matching: {matched} · with differences: {withDiff} · not in system: {notInSys}{(_chkMissing.IsChecked == true ? $" · missing from file: {missing}" : "")}";
            // The log entry records the file name and counts; a logging failure is ignored.
            try { ActivityLog.Add("COMPARE", "payslips", System.IO.Path.GetFileName(_path), $"period {periodId} · diff {withDiff} · notInSys {notInSys}"); } catch { }
        }

        /// <summary>
        /// Makes file keys and system keys comparable: trims, turns whole numbers into plain
        /// integer text, and upper-cases.
        /// </summary>
        private static string NormKey(string k)
        {
            var s = (k ?? "").Trim();
            // قيمة رقمية مثل 12000.0 تُورّد عادةً كنص «12000» — توحيد لمطابقة العددين
            if (decimal.TryParse(s, NumberStyles.Float, Inv, out var num) && num == Math.Floor(num)) s = ((long)num).ToString(Inv);
            return s.ToUpperInvariant();
        }

        /// <summary>
        /// Refills a combo with copies of the shared options, because one WPF item element cannot
        /// sit in two combos, then selects the best-scoring header.
        /// </summary>
        private static System.Windows.Controls.ComboBox ComboOf(System.Windows.Controls.ComboBox cb, List<System.Windows.Controls.ComboBoxItem> opts, string[] head, Func<string, int> score)
        {
            cb.Items.Clear();
            foreach (System.Windows.Controls.ComboBoxItem o in opts) cb.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = o.Content, Tag = o.Tag });
            // bestScore starts at 0, so a column is preselected only when some header scores above
            // 0; otherwise "—" stays selected.
            int best = -1, bestScore = 0;
            for (int i = 0; i < head.Length; i++) { int s = score(head[i] ?? ""); if (s > bestScore) { bestScore = s; best = i; } }
            cb.SelectedIndex = 0;
            // The option whose Tag equals the best column index is selected.
            if (best >= 0) for (int i = 0; i < cb.Items.Count; i++) if ((int)((System.Windows.Controls.ComboBoxItem)cb.Items[i]).Tag == best) { cb.SelectedIndex = i; break; }
            return cb;
        }

        // =================== مقارنة كشف شهر بآخر ===================

        /// <summary>فترة رواتب فى قائمة المقارنة (الكود + الوصف + حدودها لفلترة الإنفاذات).</summary>
        private sealed class PeriodInfo { public string Code = ""; public string Name = ""; public DateTime? From; public DateTime? To; }

        /// <summary>
        /// Returns 1 when every word appears in u and 0 otherwise, so the scoring lambdas can
        /// multiply by it.
        /// </summary>
        private static int HasAll(string u, params string[] words) => words.All(w => u.Contains(w)) ? 1 : 0;
        /// <summary>
        /// Finds the combo entry for a period code, or -1, so LoadMonthLists can restore earlier
        /// selections after a reload.
        /// </summary>
        private static int IndexOfPeriod(System.Windows.Controls.ComboBox cb, string code)
        {
            for (int i = 0; i < cb.Items.Count; i++) if ((cb.Items[i] as System.Windows.Controls.ComboBoxItem)?.Tag is PeriodInfo p && p.Code == code) return i;
            return -1;
        }

        /// <summary>مشروع الموظف فى فترة معينة: الإنفاذ الذى تغطيها، وإلا الإنفاذ النشط الأحدث، وإلا مشروع الموقع.</summary>
        private sealed class Asg { public string Emp = "", Proj = "", St = ""; public DateTime? From, To; }
        /// <summary>
        /// Per-employee project assignments, the fallback project from each employee's work
        /// location, and project display names, all keyed ignoring case.
        /// </summary>
        private sealed class ProjData
        {
            public readonly Dictionary<string, List<Asg>> ByEmp = new(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, string> Home = new(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, string> Names = new(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Picks the employee's project for a period: the overlapping assignment with the
            /// latest start, else the newest active one, else the work-location project, else "".
            /// </summary>
            public string At(string emp, PeriodInfo p)
            {
                Asg? pick = null;
                if (ByEmp.TryGetValue(emp, out var lst))
                {
                    // The overlap test needs both period bounds; without them only the
                    // active-assignment fallback applies.
                    if (p.From.HasValue && p.To.HasValue)
                        foreach (var a in lst)
                        {
                            // Open start or end dates count as unbounded; for a March period, one
                            // assignment from January to the tenth of March and another from the
                            // eleventh of March with no end both overlap, and the later start
                            // wins.
                            if (a.From.HasValue && a.From > p.To) continue;
                            if (a.To.HasValue && a.To < p.From) continue;
                            if (pick == null || (a.From ?? DateTime.MinValue) > (pick.From ?? DateTime.MinValue)) pick = a;
                        }
                    pick ??= lst.Where(a => a.St.Equals("Active", StringComparison.OrdinalIgnoreCase)).OrderByDescending(a => a.From ?? DateTime.MinValue).FirstOrDefault();
                }
                return pick?.Proj ?? (Home.TryGetValue(emp, out var h) ? h : "");
            }
            /// <summary>
            /// Every distinct non-blank project code from assignments and work locations, sorted
            /// ignoring case, for the project filter list.
            /// </summary>
            public IEnumerable<string> Codes => ByEmp.Values.SelectMany(l => l.Select(a => a.Proj)).Concat(Home.Values).Where(x => x.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(x => x, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Loads project names, assignment history and work-location projects; it is reloaded by
        /// each months comparison and each load of the month lists.
        /// </summary>
        private ProjData LoadProjData()
        {
            var d = new ProjData();
            var nameCol = Ar ? "aname" : "ename";
            // NULLIF treats an empty name in the current language as missing, so the Arabic name
            // or "" is used instead.
            foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT CONVERT(NVARCHAR(50), code) AS pc, ISNULL(NULLIF({nameCol}, N''), ISNULL(aname, N'')) AS pn FROM projects").Rows)
            { string c = r["pc"]?.ToString()?.Trim() ?? ""; if (c.Length > 0) d.Names[c] = r["pn"]?.ToString()?.Trim() ?? ""; }
            // A transferred assignment with no end date takes its transfer date as its end.
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                @"SELECT emp_code, CONVERT(NVARCHAR(50), project_code) AS pc, start_date,
                       CASE WHEN end_date IS NULL AND status = N'Transferred' THEN transfer_date ELSE end_date END AS end_d, ISNULL(status, N'') AS st
                  FROM project_manpower_assign WHERE ISNULL(is_deleted, 0) = 0").Rows)
            {
                string emp = r["emp_code"]?.ToString()?.Trim() ?? "", p = r["pc"]?.ToString()?.Trim() ?? "";
                if (emp.Length == 0 || p.Length == 0) continue;
                if (!d.ByEmp.TryGetValue(emp, out var lst)) d.ByEmp[emp] = lst = new List<Asg>();
                // Dates are cut to the day so overlap tests in At compare whole days.
                lst.Add(new Asg { Emp = emp, Proj = p, St = r["st"]?.ToString()?.Trim() ?? "", From = r["start_date"] is DateTime a ? a.Date : null, To = r["end_d"] is DateTime b ? b.Date : null });
            }
            // مشروع الموقع كخطة بديلة للموظفين بلا إنفاذ
            try
            {
                // Work-location projects are only a fallback; the first project found for an
                // employee is kept, and a query failure leaves Home empty.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    @"SELECT e.emp_code, CONVERT(NVARCHAR(50), w.project_code) AS pc FROM employees e
                                                                     JOIN work_locations w ON w.code = e.work_location_id WHERE ISNULL(w.project_code, N'') <> N''").Rows)
                {
                    string emp = r["emp_code"]?.ToString()?.Trim() ?? "", p = r["pc"]?.ToString()?.Trim() ?? "";
                    if (emp.Length > 0 && p.Length > 0 && !d.Home.ContainsKey(emp)) d.Home[emp] = p;
                }
            }
            catch { }
            return d;
        }

        /// <summary>
        /// Switches the page between file checks and months comparison, swapping panels, column
        /// headers and the info text.
        /// </summary>
        private void SetMode(bool months)
        {
            if (_monthsMode == months) return;
            // The file info text is saved on entering months mode and restored on leaving it.
            if (months) _fileInfo = _lblInfo.Text; // نستعيد رسالة الملف عند العودة
            _monthsMode = months;
            // The same assignment hides or shows both the pick button and the file name label.
            if (_btnPick != null) _btnPick.Visibility = _lblFile.Visibility = months ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            _pnlMonths.Visibility = months ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // The mapping panel returns only when an outside file, one with no export code, is
            // loaded.
            if (!months && _path.Length > 0 && string.IsNullOrEmpty(_exportCode)) _pnlExternal.Visibility = System.Windows.Visibility.Visible;
            else _pnlExternal.Visibility = System.Windows.Visibility.Collapsed;
            // Results are cleared on every switch so rows from one mode never stay under the other
            // mode's headers.
            _rows.Clear(); _lblSummary.Text = ""; _lblStatus.Text = "";
            if (_colName != null) _colName.Header = months ? (Ar ? "الموظف / المشروع" : "Employee / Project") : (Ar ? "الموظف" : "Employee");
            if (_colRef != null) _colRef.Header = months ? (Ar ? "الشهر الأول" : "First month") : (Ar ? "المرجع / البرنامج" : "Reference / System");
            if (_colFile != null) _colFile.Header = months ? (Ar ? "الشهر الثانى" : "Second month") : (Ar ? "فى الملف" : "In file");
            if (!months) { _lblInfo.Text = _fileInfo; return; }
            _lblInfo.Text = Ar ? "قارن كشوف رواتب شهرين من البرنامج: لكل موظف، أو لكل مشروع، أو لإجمالى كل الموظفين، ثم اضغط «مقارنة». الفرق = الشهر الثانى − الشهر الأول."
                                : "Compare the payslips of two months in the system: per employee, per project, or for all staff in total, then press \"Compare\". Difference = second month − first month.";
            // Period and project lists are reloaded every time months mode is entered.
            LoadMonthLists();
        }

        /// <summary>
        /// Refills both month combos and the project filter from the database, keeping earlier
        /// choices by code where they still exist.
        /// </summary>
        private void LoadMonthLists()
        {
            string keepA = (_cmbMonA.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag is PeriodInfo pa ? pa.Code : "";
            string keepB = (_cmbMonB.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag is PeriodInfo pb ? pb.Code : "";
            string keepProj = (_cmbProj.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "";
            try
            {
                var nameCol = Ar ? "aname" : "ename";
                var list = new List<PeriodInfo>();
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL(NULLIF({nameCol}, N''), aname) AS pname, pay_year, pay_month, start_date, end_date FROM pay_periods ORDER BY pay_year DESC, pay_month DESC").Rows)
                {
                    var p = new PeriodInfo { Code = r["code"]?.ToString()?.Trim() ?? "", Name = r["pname"]?.ToString()?.Trim() ?? "" };
                    int py = r["pay_year"] == DBNull.Value ? 0 : Convert.ToInt32(r["pay_year"]);
                    int pm = r["pay_month"] == DBNull.Value ? 0 : Convert.ToInt32(r["pay_month"]);
                    // Valid start and end dates are used as they are; otherwise the bounds cover
                    // the whole calendar month, so pay_month 2 spans the first to the last day of
                    // February of pay_year.
                    if (r["start_date"] is DateTime s && r["end_date"] is DateTime e && e >= s) { p.From = s.Date; p.To = e.Date; }
                    else if (py > 0 && pm >= 1 && pm <= 12) { p.From = new DateTime(py, pm, 1); p.To = p.From.Value.AddMonths(1).AddDays(-1); }
                    // Without an official name the period shows as a two-digit month, a slash and
                    // the year, or as its code when the year is missing.
                    if (p.Name.Length == 0) p.Name = py > 0 ? $"{pm:D2}/{py}" : p.Code; // الوصف الرسمى أولاً، ثم الشهر/السنة
                    // Periods without a code are left out of both combos.
                    if (p.Code.Length > 0) list.Add(p);
                }
                _cmbMonA.Items.Clear(); _cmbMonB.Items.Clear();
                foreach (var p in list)
                {
                    _cmbMonA.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = p.Name, Tag = p });
                    _cmbMonB.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = p.Name, Tag = p });
                }
                int ia = IndexOfPeriod(_cmbMonA, keepA), ib = IndexOfPeriod(_cmbMonB, keepB);
                // The list is newest first, so by default the base is the second newest period and
                // the second month the newest; with one period both point at it, and with none
                // both get -1.
                _cmbMonA.SelectedIndex = ia >= 0 ? ia : Math.Min(1, list.Count - 1);
                _cmbMonB.SelectedIndex = ib >= 0 ? ib : (list.Count > 0 ? 0 : -1);
                var pd = LoadProjData();
                // The filter list starts with all projects (Tag ""), then each code with its name,
                // then no project (Tag "-"), which PassFilter reads.
                _cmbProj.Items.Clear(); _cmbProj.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = Ar ? "كل المشاريع" : "All projects", Tag = "" });
                foreach (var c in pd.Codes) _cmbProj.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = c + " — " + (pd.Names.TryGetValue(c, out var nm) ? nm : ""), Tag = c });
                _cmbProj.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = Ar ? "بدون مشروع" : "No project", Tag = "-" });
                // The earlier project choice is restored by Tag, or all projects is chosen.
                int ip = 0; for (int i = 0; i < _cmbProj.Items.Count; i++) if (((_cmbProj.Items[i] as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "") == keepProj) { ip = i; break; }
                _cmbProj.SelectedIndex = ip;
                if (list.Count < 2) Status(Ar ? "تحتاج فترتَى رواتب على الأقل للمقارنة" : "At least two pay periods are needed to compare", false);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// Percentage change from a to b, rounded to one decimal: 1000 to 1100 gives "+10%", 1000
        /// to 950 gives "-5%", and a base of 0 gives "" or a no-value note.
        /// </summary>
        private string Pct(decimal a, decimal b)
        {
            if (a == 0) return b == 0 ? "" : (Ar ? "لا قيمة فى الشهر الأول" : "No value in the first month");
            // Dividing by the absolute base keeps the sign of the change: −200 to −100 gives +50%.
            decimal p = Math.Round((b - a) / Math.Abs(a) * 100, 1);
            return (p > 0 ? "+" : "") + p.ToString("0.#", Inv) + "%";
        }

        /// <summary>
        /// Adds a months row; a missing month shows "—" and counts as 0 in the difference, so a new
        /// employee with net 800 shows a difference of 800.
        /// </summary>
        private void AddM(string code, string ee, string name, string field, decimal? a, decimal? b, string note)
            => _rows.Add(new DiffRow { Code = code, Ee = ee, Name = name, Field = field, Reference = a == null ? "—" : PayrollExportSchema.Fmt(a.Value), FileValue = b == null ? "—" : PayrollExportSchema.Fmt(b.Value), Diff = PayrollExportSchema.Fmt((b ?? 0) - (a ?? 0)), Note = note });

        /// <summary>
        /// Compares two periods' payslips after project and employee filters, either per employee
        /// or summed per project or for all staff, then writes the summary.
        /// </summary>
        private void CompareMonths()
        {
            if (PermissionGate.HideAmounts) { Status(Ar ? "لا يمكن عرض مبالغ الرواتب بصلاحياتك الحالية." : "Payroll amounts cannot be shown with your permissions.", false); return; }
            // Both combos must hold a period entry; the property patterns also bind mA and mB for
            // the rest of the method.
            if (_cmbMonA.SelectedItem is not System.Windows.Controls.ComboBoxItem { Tag: PeriodInfo mA } || _cmbMonB.SelectedItem is not System.Windows.Controls.ComboBoxItem { Tag: PeriodInfo mB }) { Status(Ar ? "اختر الشهرين أولاً" : "Choose the two months first", false); return; }
            if (mA.Code == mB.Code) { Status(Ar ? "اختر شهرين مختلفين" : "Choose two different months", false); return; }
            // Merging sums an employee's payslips from several subsidiaries into one row per
            // month; a period code that is not an integer gives an empty result.
            var a = LoadSystem(int.TryParse(mA.Code, out int i1) ? i1 : 0, merge: true);
            var b = LoadSystem(int.TryParse(mB.Code, out int i2) ? i2 : 0, merge: true);
            // The message names the first empty period, checking the base month first.
            if (a.Count == 0 || b.Count == 0) { string miss = a.Count == 0 ? mA.Name : mB.Name; Status(Ar ? $"لا توجد كشوف رواتب لفترة «{miss}» — شغّل مسير الرواتب لها أولاً." : $"No payslips for «{miss}» — run the payroll for it first.", false); return; }
            var proj = LoadProjData();
            // الخيارات
            string group = (_cmbGroup.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "emp";
            string projF = (_cmbProj.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "";
            string field = (_cmbField.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "";
            var q = (_txtEmp.Text ?? "").Trim();
            bool onlyChanged = _chkChanged.IsChecked == true;
            var fields = field.Length == 0 ? MonthFields : new[] { field };
            // صف لكل موظف: قيم الشهرين ومشروعه فى كل منهما، بعد تطبيق فلتر المشروع والموظف.
            var rows = new List<(string Code, SysRow? A, SysRow? B, string PA, string PB)>();
            // Every employee paid in either month, sorted by code ignoring case, gets one pass.
            var keys = a.Keys.Union(b.Keys, StringComparer.OrdinalIgnoreCase).OrderBy(x => x, StringComparer.OrdinalIgnoreCase);
            foreach (var key in keys)
            {
                a.TryGetValue(key, out var sa); b.TryGetValue(key, out var sb);
                // A project is looked up only for a month in which the employee has a payslip,
                // using that month's bounds.
                string pa = sa == null ? "" : proj.At(key, mA), pb = sb == null ? "" : proj.At(key, mB);
                // Filters apply per month: with project filter P1, an employee in P1 in the base
                // month and P2 in the second keeps only the base side and is listed as present
                // only in the base month.
                if (sa != null && !PassFilter(sa, pa, q, projF)) sa = null;
                if (sb != null && !PassFilter(sb, pb, q, projF)) sb = null;
                if (sa != null || sb != null) rows.Add((key, sa, sb, pa, pb));
            }
            if (group == "emp")
            {
                // Without a chosen field, new and departed employees are shown by net.
                var key0 = field.Length > 0 ? field : "net";
                foreach (var row in rows)
                {
                    // Code, EE and name come from the second month when present, else from the
                    // base month.
                    var sr = row.B ?? row.A!;
                    if (row.A == null)
                        AddM(row.Code, sr.Ee, sr.Name, ColName(key0), null, Val(row.B!, key0), Ar ? $"فى «{mB.Name}» فقط — موظف جديد أو لم يُصرف له فى «{mA.Name}»" : $"Only in «{mB.Name}» — new employee or not paid in «{mA.Name}»");
                    else if (row.B == null)
                        AddM(row.Code, sr.Ee, sr.Name, ColName(key0), Val(row.A, key0), null, Ar ? $"فى «{mA.Name}» فقط — غادر أو لم يُصرف له فى «{mB.Name}»" : $"Only in «{mA.Name}» — left or not paid in «{mB.Name}»");
                    else
                    {
                        // The project-move line is added only when all fields are shown, and it
                        // carries no difference.
                        if (field.Length == 0 && !row.PA.Equals(row.PB, StringComparison.OrdinalIgnoreCase))
                            _rows.Add(new DiffRow { Code = row.Code, Ee = sr.Ee, Name = sr.Name, Field = Ar ? "المشروع" : "Project", Reference = ProjName(proj, row.PA), FileValue = ProjName(proj, row.PB), Note = Ar ? "انتقل بين المشاريع" : "Moved between projects" });
                        foreach (var f in fields)
                        {
                            decimal va = Val(row.A, f), vb = Val(row.B, f);
                            // With changes only, differences up to 0.005 are treated as equal.
                            if (onlyChanged && Math.Abs(vb - va) <= 0.005m) continue;
                            AddM(row.Code, sr.Ee, sr.Name, ColName(f), va, vb, Pct(va, vb));
                        }
                    }
                }
            }
            // مجموع المجموعة = مجموع حقول الموظفين المنتمين إليها فى كل شهر
            else
            {
                // Group keys are "*" for all staff, the project code, or "" for employees without
                // a project.
                var groups = new Dictionary<string, Grp>(StringComparer.OrdinalIgnoreCase);
                foreach (var row in rows)
                {
                    // Each month is grouped by that month's project, so an employee who moved is
                    // counted out of one group and into another.
                    if (row.A != null) { var grp = GroupOf(groups, group == "all" ? "*" : row.PA); grp.A.Add(row.A); grp.CA.Add(row.Code); }
                    if (row.B != null) { var grp = GroupOf(groups, group == "all" ? "*" : row.PB); grp.B.Add(row.B); grp.CB.Add(row.Code); }
                }
                // The no-project group is listed last and the others alphabetically.
                foreach (var g in groups.OrderBy(k => k.Key.Length == 0 ? 1 : 0).ThenBy(k => k.Key, StringComparer.OrdinalIgnoreCase))
                {
                    string code = group == "all" ? "" : (g.Key.Length > 0 ? g.Key : "—");
                    string nm = group == "all" ? (Ar ? "كل الموظفين" : "All staff") : ProjName(proj, g.Key);
                    // عدد الموظفين ومن دخل أو خرج من المجموعة
                    int nA = g.Value.A.Count, nB = g.Value.B.Count, nIn = g.Value.CB.Count(c => !g.Value.CA.Contains(c)), nOut = g.Value.CA.Count(c => !g.Value.CB.Contains(c));
                    // The headcount line stays under changes only when the count or the membership
                    // changed; the format shows a rise of 3 as "+3".
                    if (!onlyChanged || nA != nB || nIn > 0 || nOut > 0)
                        _rows.Add(new DiffRow { Code = code, Name = nm, Field = Ar ? "عدد الموظفين" : "Headcount", Reference = nA.ToString(Inv), FileValue = nB.ToString(Inv), Diff = (nB - nA).ToString("+0;-0;0", Inv), Note = Ar ? $"دخل: {nIn} · خرج: {nOut}" : $"In: {nIn} · Out: {nOut}" });
                    foreach (var f in fields)
                    {
                        // Each group's field value per month is the plain sum over its members.
                        decimal va = g.Value.A.Sum(r => Val(r, f)), vb = g.Value.B.Sum(r => Val(r, f));
                        if (onlyChanged && Math.Abs(vb - va) <= 0.005m) continue;
                        AddM(code, "", nm, ColName(f), va, vb, Pct(va, vb));
                    }
                }
            }
            // Summary counts use the filtered rows and always compare net, whatever field or
            // grouping was chosen.
            int nEmpA = rows.Count(r => r.A != null), nEmpB = rows.Count(r => r.B != null), nNew = rows.Count(r => r.A == null), nGone = rows.Count(r => r.B == null), nDiff = rows.Count(r => r.A != null && r.B != null && Math.Abs(Val(r.B!, "net") - Val(r.A!, "net")) > 0.005m);
            decimal totA = rows.Where(r => r.A != null).Sum(r => Val(r.A!, "net")), totB = rows.Where(r => r.B != null).Sum(r => Val(r.B!, "net"));
            // The total percentage is left out when the base total is 0.
            string pct = totA == 0 ? "" : (" (" + Pct(totA, totB) + ")");
            // The value columns are renamed to the two period names; SetMode puts the generic
            // headers back when leaving this mode.
            _colRef!.Header = mA.Name; _colFile!.Header = mB.Name;
            string groupText = (_cmbGroup.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content?.ToString() ?? "";
            string projText = (_cmbProj.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content?.ToString() ?? "";
            string fieldText = (_cmbField.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content?.ToString() ?? "";
            _lblInfo.Text = Ar ? $"مقارنة بين شهرين: «{mA.Name}» (الأساس) و«{mB.Name}» · العرض: {groupText} · المشروع: {projText}{(q.Length > 0 ? " · الموظف: " + q : "")} · الحقل: {fieldText} · الفرق = الشهر الثانى − الشهر الأول"
                              : $"Two-month comparison: «{mA.Name}» (base) vs «{mB.Name}» · Group by: {groupText} · Project: {projText}{(q.Length > 0 ? " · Employee: " + q : "")} · Field: {fieldText} · Difference = second − first";
            _lblSummary.Text = Ar
                ? $"«{mA.Name}»: {nEmpA} موظف · الصافى {PayrollExportSchema.Fmt(totA)}   ⇄   «{mB.Name}»: {nEmpB} موظف · الصافى {PayrollExportSchema.Fmt(totB)}   · فرق الصافى: {PayrollExportSchema.Fmt(totB - totA)}{pct} · جدد: {nNew} · غير موجودين فى الشهر الثانى: {nGone} · تغيّر صافيهم: {nDiff}"
                : $"«{mA.Name}»: {nEmpA} employees · Net {PayrollExportSchema.Fmt(totA)}   ⇄   «{mB.Name}»: {nEmpB} employees · Net {PayrollExportSchema.Fmt(totB)}   · Net difference: {PayrollExportSchema.Fmt(totB - totA)}{pct} · new: {nNew} · not in second month: {nGone} · net changed: {nDiff}";
            // The status reports the number of grid lines, or that no difference was found for the
            // current choices.
            Status(_rows.Count > 0 ? (Ar ? "تمت المقارنة — عدد السطور: " + _rows.Count : "Comparison done — lines: " + _rows.Count) : (Ar ? "لا فروق بين الشهرين بالاختيارات الحالية" : "No differences between the two months for the current selection"), true);
            // The log entry carries both period codes and the grouping; a logging failure is
            // ignored.
            try { ActivityLog.Add("COMPARE", "payslips", $"{mA.Code}->{mB.Code}", $"months · {group} · lines {_rows.Count}"); } catch { }
        }

        /// <summary>
        /// An empty code shows as no project; a code without a stored name shows as the code
        /// itself.
        /// </summary>
        private string ProjName(ProjData proj, string pc) => pc.Length == 0 ? (Ar ? "بدون مشروع" : "No project") : (proj.Names.TryGetValue(pc, out var nm) && nm.Length > 0 ? nm : pc);
        /// <summary>
        /// The label comes from the schema field with this key; a key missing from the schema makes
        /// First throw.
        /// </summary>
        private string ColName(string key) => PayrollExportSchema.Label(PayrollExportSchema.Numeric.First(x => x.Key == key), Ar);
        /// <summary>
        /// A field missing from a row reads as 0, so sums and differences never fail on absent
        /// keys.
        /// </summary>
        private static decimal Val(SysRow r, string key) => r.V.TryGetValue(key, out var v) ? v : 0;
        /// <summary>
        /// The project filter "-" keeps only rows without a project, and any other non-empty filter
        /// needs that exact code; the employee text is a case-insensitive substring of code, EE or
        /// name, so "12" matches code E120.
        /// </summary>
        private bool PassFilter(SysRow s, string pc, string q, string projF)
        {
            // The project filter is checked first; the employee text filter below is only reached
            // when it passes.
            if (projF.Length > 0 && !(projF == "-" ? pc.Length == 0 : pc.Equals(projF, StringComparison.OrdinalIgnoreCase))) return false;
            if (q.Length > 0 && !s.Code.Contains(q, StringComparison.OrdinalIgnoreCase) && !s.Ee.Contains(q, StringComparison.OrdinalIgnoreCase) && !s.Name.Contains(q, StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        /// <summary>
        /// One employee's identity and field values for a period; V is keyed by schema field name.
        /// </summary>
        private sealed class SysRow { public string Code = "", Ee = "", Name = ""; public Dictionary<string, decimal> V = new(); }
        /// <summary>
        /// A group's member rows for the base (A) and second (B) month, plus their codes for the in
        /// and out counts.
        /// </summary>
        private sealed class Grp { public List<SysRow> A = new List<SysRow>(), B = new List<SysRow>(); public HashSet<string> CA = new(StringComparer.OrdinalIgnoreCase), CB = new(StringComparer.OrdinalIgnoreCase); }
        /// <summary>
        /// Returns the group for a key, creating and storing an empty one the first time.
        /// </summary>
        private static Grp GroupOf(Dictionary<string, Grp> groups, string k) { return groups.TryGetValue(k, out var g) ? g : (groups[k] = new Grp()); }

        /// <summary>
        /// A grid line; all values are preformatted text, and the property names must match the
        /// column bindings set in BuildUi.
        /// </summary>
        public class DiffRow
        {
            public string Code { get; set; } = "";
            public string Ee { get; set; } = "";
            public string Name { get; set; } = "";
            public string Field { get; set; } = "";
            public string Reference { get; set; } = "";
            public string FileValue { get; set; } = "";
            public string Diff { get; set; } = "";
            public string Note { get; set; } = "";
        }

        /// <summary>
        /// Tracks the next row number to write together with the sheet data it goes into.
        /// </summary>
        private struct ReportSheet { public uint Row; public SheetData Data; }

        /// <summary>
        /// Writes one row of text cells at the current row number; sheet is passed by ref because
        /// ReportSheet is a struct, so the row increment would otherwise be lost.
        /// </summary>
        private static void AppendRow(string[] values, ref ReportSheet sheet)
        {
            var row = new Row { RowIndex = sheet.Row };
            for (int i = 0; i < values.Length; i++)
                row.Append(new Cell { CellReference = PayrollExcelExport.Col(i) + sheet.Row.ToString(), DataType = CellValues.InlineString, InlineString = new InlineString(new Text(values[i] ?? "")) });
            sheet.Data.Append(row);
            // Moves on so the next call writes the following row.
            sheet.Row++;
        }

        /// <summary>
        /// Runs the comparison for the current mode; any exception from the chosen path ends up as
        /// a status message instead of escaping the click.
        /// </summary>
        private void Compare()
        {
            // Months mode needs no file, so it clears results and returns before the file check.
            if (_monthsMode) { _rows.Clear(); _lblSummary.Text = ""; try { CompareMonths(); } catch (Exception ex) { Status(ex.Message, false); } return; }
            if (string.IsNullOrEmpty(_path)) { Status(Ar ? "اختر ملفاً أولاً" : "Select a file first", false); return; }
            _rows.Clear(); _lblSummary.Text = "";
            try
            {
                // A detected export code selects the reference-copy check; otherwise the sheet is
                // treated as an outside payroll file.
                if (!string.IsNullOrEmpty(_exportCode)) CompareExport();
                else CompareExternal();
                // The status shows how many grid lines the comparison produced.
                Status((Ar ? "تمت المقارنة — عدد السطور: " : "Comparison done — lines: ") + _rows.Count, true);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }
    }
}
