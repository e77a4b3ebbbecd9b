/*
 * Builds a read-only employee report page: a wide grid with a search box, an "active only" toggle,
 * a CSV export and a refresh button. Load runs one joined query, copies the rows into a
 * string-only table with localized headers, and then calls Filter. Filter sets a row filter on
 * that table's default view and binds the view to the grid. Export writes the header row and only
 * the rows the view currently shows. Status reports the outcome of each step in the label under
 * the grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Employee.Employee2;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee4
{
    /// <summary>بيانات الموظفين التفصيلية: جدول عريض بحقول الموظف الأساسية مع البحث والتصدير إلى Excel (CSV).</summary>
    public class EmployeeDetailReportPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// The order here sets the grid's column order. Filter searches only the first four
        /// columns. Each name must match a column alias in Load's SELECT, because Load reads r[c]
        /// for every name kept.
        /// </summary>
        private static readonly string[] Columns =
        {
            "emp_code", "ee_no", "full_name", "x_department", "x_job_title", "x_job_grade", "x_project", "x_nationality", "x_sponsor",
            "x_manager", "gender", "birth_date", "national_id", "national_id_expiry", "passport_no", "passport_expiry",
            "mobile", "email", "hire_date", "contract_type", "contract_end", "basic_salary", "emp_status"
        };

        private readonly int _language;
        private readonly DataGrid _dg;
        private readonly TextBox _txtSearch;
        private readonly CheckBox _chkActive;
        private readonly TextBlock _lblStatus;
        private readonly Grid _root;
        /// <summary>
        /// _all is rebuilt from scratch on every Load. _view stays null until the first Filter,
        /// which is why Export checks it.
        /// </summary>
        private DataTable _all = new DataTable();
        private DataView? _view;
        /// <summary>
        /// Language 0 means Arabic. This flag picks the captions, the flow direction and the name
        /// columns in the query.
        /// </summary>
        private bool Ar => _language == 0;

        /// <summary>
        /// The controls are created before the permission check, so the fields are set even when
        /// the check fails and the constructor returns before Build.
        /// </summary>
        public EmployeeDetailReportPage()
        {
            _dg = new DataGrid { AutoGenerateColumns = true, IsReadOnly = true, CanUserAddRows = false, HeadersVisibility = DataGridHeadersVisibility.Column,
                RowHeight = 28, FontSize = 12.5, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
            _txtSearch = new TextBox { Width = 240, Height = 30, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) };
            _chkActive = new CheckBox { IsChecked = true, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
            _lblStatus = new TextBlock { Margin = new Thickness(0, 6, 0, 0) };
            _root = new Grid();
            _language = App.Language;
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // Without report access the page gets no content and no query is run.
            if (!PermissionGate.RequireReportAccess(this, "employees", true)) return;
            Build();
            Load();
            ApplyTheme(App.IsDarkMode);
        }

        private Button Btn(string text, string color, RoutedEventHandler click)
        {
            var b = new Button { Content = text, Height = 32, MinWidth = 90, Margin = new Thickness(4, 0, 4, 0), Padding = new Thickness(12, 0, 12, 0),
                Foreground = Brushes.White, Background = (SolidColorBrush)new BrushConverter().ConvertFrom(color), BorderThickness = new Thickness(0), FontWeight = FontWeights.SemiBold };
            b.Click += click; return b;
        }

        private void Build()
        {
            var card = new Border { Background = Brushes.White, CornerRadius = new CornerRadius(12), Padding = new Thickness(16), Margin = new Thickness(15) };
            var panel = new DockPanel();
            var top = new StackPanel();
            var hdr = new DockPanel();
            // Inside the desktop window this closes the current page; otherwise it clears the
            // ContentControl that hosts the page.
            var close = Btn("✕", "#EF4444", (_, _) => { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; });
            close.MinWidth = 36; DockPanel.SetDock(close, Dock.Right); hdr.Children.Add(close);
            var help = Work_Hub.Windows.ScreenHelp.HelpButton(this);
            DockPanel.SetDock(help, Dock.Right); hdr.Children.Add(help);
            hdr.Children.Add(new TextBlock { Text = Ar ? "🗂️ بيانات الموظفين التفصيلية" : "🗂️ Employee List Detail", FontSize = 20, FontWeight = FontWeights.Bold });
            top.Children.Add(hdr);
            var actions = new WrapPanel { Margin = new Thickness(0, 8, 0, 8) };
            actions.Children.Add(new TextBlock { Text = Ar ? "بحث:" : "Search:", VerticalAlignment = VerticalAlignment.Center });
            // Typing only refilters the rows already loaded, while ticking "active only" reloads
            // from the database.
            _txtSearch.TextChanged += (_, _) => Filter();
            actions.Children.Add(_txtSearch);
            _chkActive.Content = Ar ? "النشطون فقط" : "Active only";
            _chkActive.Click += (_, _) => Load();
            actions.Children.Add(_chkActive);
            actions.Children.Add(Btn(Ar ? "⬇ تصدير Excel" : "⬇ Export Excel", "#16A34A", (_, _) => Export()));
            actions.Children.Add(Btn(Ar ? "🔄 تحديث" : "🔄 Refresh", "#64748B", (_, _) => Load()));
            top.Children.Add(actions);
            DockPanel.SetDock(top, Dock.Top);
            panel.Children.Add(top);
            DockPanel.SetDock(_lblStatus, Dock.Bottom);
            panel.Children.Add(_lblStatus);
            panel.Children.Add(_dg);
            card.Child = panel;
            _root.Children.Add(card);
            Content = _root;
        }

        private void Load()
        {
            try
            {
                string nm = Ar ? "aname" : "ename";
                // Loc("d") becomes ISNULL(NULLIF(d.ename, ''), d.aname) in English, so a blank or
                // null English name falls back to the Arabic one.
                string Loc(string a) => $"ISNULL(NULLIF({a}.{nm}, ''), {a}.aname)";
                // A null is_active counts as active.
                string where = _chkActive.IsChecked == true ? "WHERE ISNULL(e.is_active, 1) = 1" : "";
                // The OUTER APPLY keeps one project per employee: the Active, not-deleted
                // assignment with the latest start_date. is_deleted is lowered as text so that
                // both 1 and 'true' are excluded. Employees with no assignment still appear, with
                // a null project.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT e.emp_code, e.ee_no, ISNULL(NULLIF(e.{(Ar ? "full_name_ar" : "full_name_en")}, ''), e.full_name_ar) AS full_name,
                        {Loc("d")} AS x_department, {Loc("j")} AS x_job_title, {Loc("g")} AS x_job_grade, prj.project_name AS x_project,
                        {Loc("n")} AS x_nationality, {Loc("spn")} AS x_sponsor, ISNULL(NULLIF(m.{(Ar ? "full_name_ar" : "full_name_en")}, ''), m.full_name_ar) AS x_manager,
                        e.gender, e.birth_date, e.national_id, e.national_id_expiry, e.passport_no, e.passport_expiry, e.mobile, e.email,
                        e.hire_date, e.contract_type, e.contract_end, e.basic_salary, e.emp_status
                    FROM employees e
                    LEFT JOIN departments d ON d.code = e.dept_id
                    LEFT JOIN job_titles j ON j.code = e.job_title_id
                    LEFT JOIN job_grades g ON g.code = e.job_grade_id
                    LEFT JOIN nationalities n ON n.code = e.nationality_id
                    LEFT JOIN sponsors spn ON spn.code = e.sponsor_id
                    LEFT JOIN employees m ON m.emp_code = e.manager_id
                    OUTER APPLY (SELECT TOP 1 ISNULL(NULLIF(p.{nm}, ''), ISNULL(p.aname, pa.project_code)) AS project_name
                                   FROM project_manpower_assign pa LEFT JOIN projects p ON p.code = pa.project_code
                                  WHERE pa.emp_code = e.emp_code AND pa.status = 'Active'
                                    AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')
                                  ORDER BY pa.start_date DESC) prj
                    {where}
                    ORDER BY e.emp_code");
                // العرض بعناوين ثنائية اللغة؛ أعمدة الرواتب لا تظهر لمن عنده إخفاء المبالغ
                _all = new DataTable();
                // basic_salary is dropped from the column list before the headers and the cells
                // are built, so each header stays in line with its value.
                var cols = Columns.Where(c => !(PermissionGate.HideAmounts && c == "basic_salary")).ToList();
                // Columns added by name only are string columns, which is why every value goes
                // through Cell first.
                foreach (var c in cols) _all.Columns.Add(Header(c));
                foreach (DataRow r in dt.Rows)
                    _all.Rows.Add(cols.Select(c => (object)Cell(r[c])).ToArray());
                // Filter runs after each load so the current search text applies to the new rows.
                Filter();
                Status(Ar ? $"{_all.Rows.Count:N0} موظف" : $"{_all.Rows.Count:N0} employees", true);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        // "/" و "." في اسم العمود تكسر ربط الجدول التلقائي
        private string Header(string col) => (col == "full_name" ? (Ar ? "الاسم" : "Name") : EmployeesListPage.ExportHeader(col, Ar)).Replace("/", "-").Replace(".", "");

        /// <summary>
        /// Dates become yyyy-MM-dd and decimals use N2 in the current culture. DBNull becomes an
        /// empty string.
        /// </summary>
        private string Cell(object v) => v switch
        {
            DBNull => "",
            DateTime d => d.ToString("yyyy-MM-dd"),
            decimal m => m.ToString("N2"),
            _ => v?.ToString() ?? ""
        };

        private void Filter()
        {
            // The text is escaped for the RowFilter LIKE syntax. Quotes are doubled, and [, % and
            // * are wrapped in brackets, so typing 50% looks for the literal text 50%.
            string q = (_txtSearch.Text ?? "").Trim().Replace("'", "''").Replace("[", "[[]").Replace("%", "[%]").Replace("*", "[*]");
            _view = _all.DefaultView;
            // Only the first four columns are searched, and any one matching is enough. With the
            // order in Columns these are the code, the employee number, the name and the
            // department.
            _view.RowFilter = q.Length == 0 ? "" : string.Join(" OR ", _all.Columns.Cast<DataColumn>().Take(4).Select(c => $"[{c.ColumnName}] LIKE '%{q}%'"));
            _dg.ItemsSource = _view;
        }

        private void Export()
        {
            try
            {
                // The check is on the filtered view, so an empty search result blocks the export.
                if (_view == null || _view.Count == 0) { Status(Ar ? "لا توجد بيانات للتصدير" : "No data to export", false); return; }
                var dlg = new SaveFileDialog { Filter = "Excel Files (*.csv)|*.csv", FileName = $"Employees_Detail_{DateTime.Now:yyyyMMdd}" };
                if (dlg.ShowDialog() != true) return;
                // Every field is quoted and inner quotes are doubled, so commas and line breaks
                // inside a value stay in one CSV cell.
                string Q(object? v) => "\"" + (v?.ToString() ?? "").Replace("\"", "\"\"") + "\"";
                // The header row uses the localized column names of _all, not the database column
                // names.
                var lines = new List<string> { string.Join(",", _all.Columns.Cast<DataColumn>().Select(c => Q(c.ColumnName))) };
                foreach (DataRowView r in _view) lines.Add(string.Join(",", r.Row.ItemArray.Select(Q)));
                // The UTF-8 byte order mark lets spreadsheet programs detect the encoding of the
                // Arabic text.
                File.WriteAllLines(dlg.FileName, lines, new UTF8Encoding(true));
                Status(Ar ? $"تم التصدير: {_view.Count:N0} موظف ✓" : $"Exported: {_view.Count:N0} employees ✓", true);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// A success shows a green dot and a failure shows a red warning sign. Each message
        /// replaces the one before.
        /// </summary>
        private void Status(string m, bool ok) { _lblStatus.Text = (ok ? "● " : "⚠ ") + m; _lblStatus.Foreground = ok ? Brushes.SeaGreen : Brushes.IndianRed; }

        /// <summary>
        /// Only the outer grid changes with the theme; the white card inside stays white.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) => _root.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(isDarkMode ? "#0F172A" : "#F1F5F9");
    }
}
