/*
 * Shows a dialog that narrows a workflow step to chosen projects, job titles, grades and
 * individual employees. The constructor parses the four incoming comma- or semicolon-separated
 * lists into one selection set per tab. It then builds one tab per dimension from a database
 * query. Each tab's check boxes add and remove codes in that tab's shared set, while a badge shows
 * the count. Saved codes missing from the query result are still listed, so they stay selected.
 * Only the OK button copies the sets back into the four public properties as sorted comma-joined
 * strings, so callers should read them only after DialogResult is true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Services;

namespace Work_Hub.Organization
{
    /// <summary>شرطيّة الخطوة: تظهر الخطوة لطلبات تطابق الشرط.
    /// كل تبويب: بحث + قائمة + شارة العدّ.</summary>
    public class StepConditionsWindow : Window
    {
        /// <summary>
        /// Results for the caller. They stay empty until OK runs Collect, even when the dialog was
        /// opened with existing values.
        /// </summary>
        public string Projects { get; private set; } = "";
        public string Titles { get; private set; } = "";
        public string Grades { get; private set; } = "";
        public string Emps { get; private set; } = "";

        private readonly bool _ar;
        /// <summary>
        /// Holds the per-tab option lists and selected-code sets, keyed by the one-letter tab keys
        /// p, t, g and e. BuildTab reads _sel[key], so every set must be filled before any tab is
        /// built.
        /// </summary>
        private readonly Dictionary<string, List<Opt>> _lists = new Dictionary<string, List<Opt>>();
        private readonly Dictionary<string, HashSet<string>> _sel = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Represents one row of a tab: the stored code, the text shown, and the check box that
        /// BuildTab creates for it.
        /// </summary>
        private sealed class Opt
        {
            public string Code = "";
            public string Label = "";
            public CheckBox Box;
        }

        public StepConditionsWindow(int language, string projects, string titles, string grades, string emps)
        {
            // Language 0 selects Arabic text, Arabic name columns and right-to-left layout; any
            // other value gives English.
            _ar = language == 0;
            Title = _ar ? "لمن تخصّ هذه الخطوة؟" : "Who is this step for?";
            Width = 640; Height = 620;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            FlowDirection = _ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            Background = Brushes.White; FontSize = 13;

            _sel["p"] = Set(projects);
            _sel["t"] = Set(titles);
            _sel["g"] = Set(grades);
            _sel["e"] = Set(emps);

            var root = new DockPanel { Margin = new Thickness(14) };
            var info = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap, Foreground = new SolidColorBrush(Color.FromRgb(71, 85, 105)),
                Margin = new Thickness(0, 0, 0, 10),
                Text = _ar
                    ? "اختر فى أى تبويب لتقصر الخطوة عليه، واترك التبويب بلا اختيار ليشمل الجميع. تنطبق الخطوة على طلب الموظف إذا طابق كل ما اخترته (المشروع والوظيفة والدرجة والموظف)، وإلا تُتخطّى إلى الخطوة التالية."
                    : "Select in any tab to limit the step to it; leave a tab empty to include everyone. The step applies to an employee's request when the employee matches everything selected (project, title, grade and employee); otherwise it is skipped to the next step."
            };
            DockPanel.SetDock(info, Dock.Top); root.Children.Add(info);

            // أزرار
            var foot = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            var ok = new Button { Content = _ar ? "حفظ" : "OK", MinWidth = 100, Height = 34, Margin = new Thickness(4, 0, 4, 0), IsDefault = true, Background = new SolidColorBrush(Color.FromRgb(22, 163, 74)), Foreground = Brushes.White };
            var clearAll = new Button { Content = _ar ? "مسح الكل (للجميع)" : "Clear all (everyone)", MinWidth = 140, Height = 34, Margin = new Thickness(4, 0, 4, 0) };
            var cancel = new Button { Content = _ar ? "إلغاء" : "Cancel", MinWidth = 90, Height = 34, Margin = new Thickness(4, 0, 4, 0), IsCancel = true };
            ok.Click += (s, e) => { Collect(); DialogResult = true; };
            // Unchecking each box fires its Unchecked handler, which removes the code and
            // refreshes that tab's badge; the sets are then also cleared directly. Nothing is
            // saved until OK.
            clearAll.Click += (s, e) =>
            {
                foreach (var kv in _lists)
                    foreach (Opt o in kv.Value) if (o.Box != null) o.Box.IsChecked = false;
                foreach (var k in _sel.Keys) _sel[k].Clear();
            };
            foot.Children.Add(clearAll); foot.Children.Add(cancel); foot.Children.Add(ok);
            DockPanel.SetDock(foot, Dock.Bottom); root.Children.Add(foot);

            // تبويبات
            var tabs = new TabControl();
            // Holds the localized name column. Each query uses ISNULL(NULLIF(...)) to fall back to
            // aname when the chosen name is null or empty.
            string nameCol = _ar ? "aname" : "ename";
            // Every query must return a code column c and a label column l, which BuildTab reads
            // by name. Projects are labeled as code, dash, name, and rows whose is_deleted reads
            // as 1 or true are excluded.
            tabs.Items.Add(BuildTab("p", _ar ? "المشاريع" : "Projects",
                "SELECT CONVERT(NVARCHAR(50), code) AS c, CONVERT(NVARCHAR(50), code) + N' — ' + ISNULL(NULLIF(" + nameCol + ", N''), aname) AS l FROM projects WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') ORDER BY code"));
            tabs.Items.Add(BuildTab("t", _ar ? "المسميات الوظيفية" : "Job titles",
                "SELECT CONVERT(NVARCHAR(50), code) AS c, ISNULL(NULLIF(" + nameCol + ", N''), aname) AS l FROM job_titles WHERE ISNULL(is_active, 1) = 1 ORDER BY 2"));
            tabs.Items.Add(BuildTab("g", _ar ? "الدرجات" : "Grades",
                "SELECT CONVERT(NVARCHAR(50), code) AS c, ISNULL(NULLIF(" + nameCol + ", N''), aname) AS l FROM job_grades WHERE ISNULL(is_active, 1) = 1 ORDER BY 2"));
            tabs.Items.Add(BuildTab("e", _ar ? "موظفون بعينهم" : "Specific employees",
                "SELECT emp_code AS c, ISNULL(NULLIF(ee_no, N''), emp_code) + N' — ' + ISNULL(NULLIF(" + (_ar ? "full_name_ar" : "full_name_en") + @", N''), full_name_ar) AS l
                   FROM employees WHERE ISNULL(is_deleted, 0) = 0 AND ISNULL(is_active, 1) = 1 ORDER BY 2"));
            // Added last, so the DockPanel gives the tabs all the space left between the info text
            // and the buttons.
            root.Children.Add(tabs);

            Content = root;
        }

        /// <summary>
        /// Splits on commas and semicolons, trims, drops blanks and compares case-insensitively, so
        /// ' A, a;;b ' becomes the two codes A and b. Null yields an empty set.
        /// </summary>
        private static HashSet<string> Set(string csv) =>
            new HashSet<string>((csv ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim()).Where(x => x.Length > 0), StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Loads the options and adds placeholders for unknown saved codes. It then creates one
        /// check box per option wired to _sel[key] and places a search box and count badge above a
        /// scrolling list.
        /// </summary>
        private TabItem BuildTab(string key, string header, string sql)
        {
            var opts = new List<Opt>();
            // Any query or read failure is swallowed, leaving the list with only the saved codes
            // added below.
            try
            {
                foreach (System.Data.DataRow row in RawDb.ExecuteQuery(sql).Rows)
                {
                    string code = (row["c"]?.ToString() ?? "").Trim();
                    // Rows with a blank code are skipped, and a null label falls back to the code.
                    if (code.Length > 0) opts.Add(new Opt { Code = code, Label = (row["l"]?.ToString() ?? code).Trim() });
                }
            }
            catch { }
            // محفوظ غير موجود: يظهر مختاراً ليُرى ولا يضيع
            foreach (string c in _sel[key].Where(c => !opts.Any(o => string.Equals(o.Code, c, StringComparison.OrdinalIgnoreCase))).ToList())
                opts.Insert(0, new Opt { Code = c, Label = c + (_ar ? " (غير موجود)" : " (not found)") });
            _lists[key] = opts;

            var count = new TextBlock { Margin = new Thickness(8, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center, Foreground = Brushes.SlateGray };
            // Local function reused by every check box handler. An empty set reads as no limit,
            // meaning the step applies to everyone.
            void Count() => count.Text = _sel[key].Count == 0
                ? (_ar ? "بلا قيد — الجميع" : "No limit — everyone")
                : (_ar ? ("المختار: " + _sel[key].Count) : ("Selected: " + _sel[key].Count));

            // قائمة العناصر
            var list = new StackPanel();
            foreach (Opt o in opts)
            {
                // The initial checked state comes from the parsed set. IsChecked is set before the
                // handlers are attached, so it does not re-add codes or recount.
                var cb = new CheckBox
                {
                    Content = o.Label, IsChecked = _sel[key].Contains(o.Code),
                    Margin = new Thickness(2, 3, 2, 3), Tag = o.Code
                };
                cb.Checked += (s, e) => { _sel[key].Add(o.Code); Count(); };
                cb.Unchecked += (s, e) => { _sel[key].Remove(o.Code); Count(); };
                o.Box = cb;
                list.Children.Add(cb);
            }

            // بحث + عدّ
            var search = new TextBox
            {
                Height = 30,
                VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 0, 6),
                ToolTip = _ar ? "بحث" : "Search"
            };
            // Filtering only hides boxes, so a hidden checked box stays selected and is still
            // saved. Matching is a case-insensitive substring test on the label or the code, and a
            // blank filter shows everything.
            search.TextChanged += (s, e) =>
            {
                string f = search.Text.Trim();
                foreach (Opt o in opts)
                    if (o.Box != null)
                        o.Box.Visibility = f.Length == 0
                            || o.Label.Contains(f, StringComparison.OrdinalIgnoreCase)
                            || o.Code.Contains(f, StringComparison.OrdinalIgnoreCase)
                            ? Visibility.Visible : Visibility.Collapsed;
            };
            var top = new DockPanel();
            DockPanel.SetDock(count, _ar ? Dock.Left : Dock.Right);
            top.Children.Add(count);
            // Added last, so the search box fills the width left beside the count badge.
            top.Children.Add(search);
            // Sets the badge text for the initial selection before any box is toggled.
            Count();

            var body = new DockPanel { Margin = new Thickness(8) };
            DockPanel.SetDock(top, Dock.Top);
            body.Children.Add(top);
            body.Children.Add(new ScrollViewer { Content = list, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            return new TabItem { Header = header, Content = body };
        }

        private void Collect()
        {
            // Sorts each set case-insensitively and joins it with commas, so a selection of b and
            // A is saved as 'A,b' whatever the click order.
            string J(HashSet<string> h) => string.Join(",", h.OrderBy(x => x, StringComparer.OrdinalIgnoreCase));
            Projects = J(_sel["p"]); Titles = J(_sel["t"]); Grades = J(_sel["g"]); Emps = J(_sel["e"]);
        }
    }
}
