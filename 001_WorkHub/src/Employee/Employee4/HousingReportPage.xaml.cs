/*
 * Builds a report page that loads active employees from the database, normalizes each one's
 * employment type, accommodation type and accommodation location, and shows them as coloured,
 * collapsible groups with counts and shares. LoadData fills _all once per load or refresh.
 * BuildGroups re-derives _shown from _all on every search, filter or theme change, redraws the
 * stat cards and group expanders, and records the expanders for the expand and collapse buttons.
 * Printing reads _shown and the combo selections, writes the report into static App fields and
 * then opens a preview window. The _ready flag blocks rebuilds until setup has finished.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Employee.Employee2;
using Work_Hub.Interfaces;

namespace Work_Hub.Employee.Employee4
{
    /// <summary>
    /// تقرير توزيع الموظفين حسب السكن (شركة / خاص) ونوع التوظيف (عمالة تشغيلية / موظفون) وموقع السكن.
    /// </summary>
    public partial class HousingReportPage : UserControl, IThemeable
    {
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays false until the constructor passes the permission check and applies language and
        /// theme. If access is refused it stays false for good, so the filter and theme handlers
        /// never rebuild.
        /// </summary>
        private bool _ready;
        /// <summary>
        /// True only when the language is 0. Every label, SQL column choice and fallback group name
        /// branches on this.
        /// </summary>
        private bool Ar => _language == 0;

        /// <summary>
        /// _all holds every row from the last successful query. _shown is the filtered subset
        /// currently on screen, and it is also what the print button outputs.
        /// </summary>
        private List<HousingEmpRow> _all = new List<HousingEmpRow>();
        private List<HousingEmpRow> _shown = new List<HousingEmpRow>();
        /// <summary>
        /// Kept in step with spGroups' children and rebuilt on every BuildGroups, so the expand and
        /// collapse buttons only touch the current groups.
        /// </summary>
        private readonly List<Expander> _expanders = new List<Expander>();

        public HousingReportPage()
        {
            InitializeComponent();

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // On refusal the constructor stops here: no language, theme or data is applied, and
            // the Loaded handler is never attached.
            if (!Services.PermissionGate.RequireReportAccess(this, "employees", true))
                return;

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Set only after ApplyTheme, because ApplyTheme rebuilds when _ready is true and no
            // data has been loaded yet.
            _ready = true;
            LoadData();
            // Button permissions are applied each time the page raises Loaded, rather than in the
            // constructor.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "employees");
        }

        #region Data & build

        private void LoadData()
        {
            try
            {
                // Only these fixed column names are spliced into the SQL. The name falls back to
                // the English name, or else the Arabic one, when the localized name is null or
                // empty.
                string nameCol = Ar ? "full_name_ar" : "full_name_en";
                string titleCol = Ar ? "aname" : "ename";

                // An is_active that is null counts as active, and "true" in any case is accepted.
                // A null is_deleted counts as not deleted. Terminated and Resigned statuses and
                // blank codes are excluded. The ORDER BY uses the raw localized column, not the
                // fallback name.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT e.emp_code, ISNULL(NULLIF(e.{nameCol}, ''), ISNULL(e.full_name_en, e.full_name_ar)) AS full_name,
                        ISNULL(j.{titleCol}, ISNULL(j.aname, '')) AS job_title, ISNULL(d.{titleCol}, ISNULL(d.aname, '')) AS dept_name,
                        ISNULL(e.employment_type, '') AS employment_type, ISNULL(e.accommodation_type, '') AS accommodation_type,
                        ISNULL(e.accommodation_location, '') AS accommodation_location
                    FROM employees e
                    LEFT JOIN job_titles j ON e.job_title_id = j.code
                    LEFT JOIN departments d ON e.dept_id = d.code
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_active)), '1') IN ('1','true')
                      AND ISNULL(e.emp_status, '') NOT IN ('Terminated', 'Resigned')
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_deleted)), '0') NOT IN ('1','true')
                      AND ISNULL(LTRIM(RTRIM(e.emp_code)), '') <> ''
                    ORDER BY e.{nameCol}");

                // A new list replaces the old one, so if the query itself throws, the previous
                // rows and groups stay on screen.
                _all = new List<HousingEmpRow>();
                foreach (DataRow row in dt.Rows)
                {
                    string name = row["full_name"]?.ToString() ?? "";
                    // The normalized codes are compared below against "Operative", "Staff",
                    // "Company" and "Self". Any other value, including empty, gets the neutral
                    // badge colours.
                    string et = EmployeeHousing.NormalizeEmploymentType(row["employment_type"]?.ToString());
                    string ac = EmployeeHousing.NormalizeAccommodationType(row["accommodation_type"]?.ToString());
                    string location = EmployeeHousing.CleanLocation(row["accommodation_location"]?.ToString());

                    // The display labels and badge brushes are computed once per row here, so
                    // BuildGroups and the row template only read them.
                    _all.Add(new HousingEmpRow
                    {
                        emp_code = row["emp_code"]?.ToString() ?? "",
                        full_name = name,
                        initials = GetInitials(name),
                        job_title = row["job_title"]?.ToString() ?? "",
                        dept_name = row["dept_name"]?.ToString() ?? "",
                        et = et,
                        acc = ac,
                        location = location,
                        et_text = EmployeeHousing.EmploymentLabel(et, Ar),
                        ac_text = EmployeeHousing.AccommodationLabel(ac, Ar),
                        location_text = location == "" ? "—" : location,
                        et_bg = TB(et == "Operative" ? "#DBEAFE" : et == "Staff" ? "#EDE9FE" : "#F1F5F9"),
                        et_fg = TB(et == "Operative" ? "#1E40AF" : et == "Staff" ? "#5B21B6" : "#64748B"),
                        ac_bg = TB(ac == "Company" ? "#CCFBF1" : ac == "Self" ? "#FEF3C7" : "#F1F5F9"),
                        ac_fg = TB(ac == "Company" ? "#134E4A" : ac == "Self" ? "#92400E" : "#64748B")
                    });
                }

                // The count in the status message is every loaded employee, not the filtered set.
                BuildGroups();
                UpdateStatus(Ar ? $"تم تحميل {_all.Count} موظف نشط" : $"Loaded {_all.Count} active employees", true);
            }
            catch (Exception ex)
            {
                // Any failure is reported only through the status bar and toast; the page stays
                // open.
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Returns "*" when the combo is null, has no selection or its item has no Tag. The callers
        /// treat "*" as "no filter", or as the default grouping.
        /// </summary>
        private static string TagOf(ComboBox? c) => (c?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "*";

        /// <summary>Group key for an employee by the chosen grouping.</summary>
        private string GroupKey(HousingEmpRow e, string by) => by switch
        {
            "acc" => e.ac_text,
            "et" => e.et_text,
            "dept" => e.dept_name == "" ? (Ar ? "بدون قسم" : "No department") : e.dept_name,
            _ => e.location == "" ? (Ar ? "بلا موقع سكن مسجّل" : "No location recorded") : e.location
        };

        /// <summary>
        /// Clears and rebuilds the whole group list from _all each time. It reads the search box
        /// and the three combos, so it is the single place where filters take effect.
        /// </summary>
        private void BuildGroups()
        {
            spGroups.Children.Clear();
            _expanders.Clear();

            // The search is trimmed and case-insensitive. It matches a substring of the name, the
            // code or the location; for example, "12" matches code "E120".
            string search = (txtSearch.Text ?? "").Trim().ToLowerInvariant();
            string fAcc = TagOf(cmbFilterAcc);
            string fEt = TagOf(cmbFilterEt);
            string by = TagOf(cmbGroupBy);
            // With no usable grouping tag, grouping falls back to accommodation location.
            if (by == "*") by = "location";

            IEnumerable<HousingEmpRow> q = _all;
            if (search != "") q = q.Where(e => e.full_name.ToLowerInvariant().Contains(search) || e.emp_code.ToLowerInvariant().Contains(search) || e.location.ToLowerInvariant().Contains(search));
            if (fAcc != "*") q = q.Where(e => e.acc == fAcc);
            if (fEt != "*") q = q.Where(e => e.et == fEt);
            // Materialized once, so the stat cards, the groups, the percentages and later printing
            // all use the same snapshot.
            _shown = q.ToList();

            // Stat cards — reflect the filtered set.
            txtStatCompany.Text = _shown.Count(e => e.acc == "Company").ToString("N0");
            // Each card counts one exact code. Rows whose type is unset are counted in the total
            // but on no card, so with 10 shown, 4 Company and 3 Self, 3 rows appear on neither
            // accommodation card.
            txtStatSelf.Text = _shown.Count(e => e.acc == "Self").ToString("N0");
            txtStatOperative.Text = _shown.Count(e => e.et == "Operative").ToString("N0");
            txtStatStaff.Text = _shown.Count(e => e.et == "Staff").ToString("N0");
            txtTotalCount.Text = _shown.Count.ToString("N0");

            // Groups are keyed by their display text, case-insensitively. The unset group goes
            // last, then larger groups come first, then ties sort by name. For example, A(5),
            // unset(10) and B(5) display as A, B, unset.
            var groups = _shown.GroupBy(e => GroupKey(e, by), StringComparer.OrdinalIgnoreCase)
                               .OrderBy(g => IsUnsetGroup(g.First(), by) ? 1 : 0)
                               .ThenByDescending(g => g.Count())
                               .ThenBy(g => g.Key)
                               .ToList();

            // Colours cycle through the palette. colorIdx advances only for set groups, so the
            // grey unset group does not shift the cycle, and a ninth set group reuses the first
            // colour.
            string[] palette = { "#0F766E", "#0D9488", "#14B8A6", "#0E7490", "#0891B2", "#155E75", "#115E59", "#134E4A" };
            int colorIdx = 0;
            // Held as double so the percentage below is floating-point. It is also the total shown
            // in the result line.
            double total = _shown.Count;

            foreach (var g in groups)
            {
                string color = IsUnsetGroup(g.First(), by) ? "#94A3B8" : palette[colorIdx++ % palette.Length];

                // Groups start expanded only when there are six or fewer of them, which keeps long
                // lists compact.
                var expander = new Expander { IsExpanded = groups.Count <= 6, Margin = new Thickness(0, 0, 0, 8) };
                var header = new Border { Background = TB(color), CornerRadius = new CornerRadius(10), Padding = new Thickness(15, 10, 15, 10) };
                var hg = new Grid();
                hg.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                hg.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                hg.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var icon = new TextBlock
                {
                    Text = by == "et" ? "👷" : by == "dept" ? "🏢" : "🏠",
                    FontSize = 16, VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                Grid.SetColumn(icon, 0);
                hg.Children.Add(icon);

                var title = new TextBlock { Text = g.Key, FontSize = 15, FontWeight = FontWeights.SemiBold, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(title, 1);
                hg.Children.Add(title);

                // Share of the filtered total, guarded against division by zero; for example, 3 of
                // 8 gives "3 · 37.5%".
                double pct = total > 0 ? 100.0 * g.Count() / total : 0;
                var badge = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(80, 255, 255, 255)),
                    CornerRadius = new CornerRadius(10), Padding = new Thickness(10, 3, 10, 3)
                };
                badge.Child = new TextBlock
                {
                    Text = $"{g.Count():N0} · {pct:0.0}%",
                    FontSize = 13, FontWeight = FontWeights.Bold, Foreground = Brushes.White
                };
                Grid.SetColumn(badge, 2);
                hg.Children.Add(badge);

                header.Child = hg;
                expander.Header = header;

                // The content background is fixed at build time from _isDarkMode, which is why
                // ApplyTheme has to rebuild the groups.
                var wrapper = new Border { Background = TB(_isDarkMode ? "#1E293B" : "#FFFFFF"), CornerRadius = new CornerRadius(0, 0, 10, 10), Padding = new Thickness(8) };
                // Rows within a group are listed by name, using the page's EmpRowTemplate;
                // EmpRow_Click relies on that template.
                var items = new ItemsControl { ItemTemplate = (DataTemplate)Resources["EmpRowTemplate"], ItemsSource = g.OrderBy(x => x.full_name).ToList() };
                wrapper.Child = items;
                expander.Content = wrapper;
                spGroups.Children.Add(expander);
                _expanders.Add(expander);
            }

            // Reports the filtered employee count and the number of groups, not the loaded total.
            txtResultInfo.Text = Ar ? $"{total:N0} موظف في {groups.Count} مجموعة" : $"{total:N0} employees in {groups.Count} groups";
        }

        /// <summary>
        /// Tests the raw normalized field rather than the group label, so fallback labels such as
        /// "No department" are still recognized as unset.
        /// </summary>
        private static bool IsUnsetGroup(HousingEmpRow e, string by) => by switch
        {
            "acc" => e.acc == "",
            "et" => e.et == "",
            "dept" => e.dept_name == "",
            _ => e.location == ""
        };

        /// <summary>
        /// Takes the first letter of the first and last space-separated words, or else up to two
        /// letters of a single word. For example, "alpha beta gamma" gives "AG", "al" gives "AL"
        /// and a blank name gives "?". Only spaces separate words.
        /// </summary>
        private static string GetInitials(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "?";
            var parts = name.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return parts.Length >= 2
                ? $"{parts[0][0]}{parts[^1][0]}".ToUpper()
                : parts[0].Substring(0, Math.Min(2, parts[0].Length)).ToUpper();
        }

        #endregion

        #region Events

        /// <summary>
        /// Ignored until _ready, so selection and text events raised during initialization do not
        /// rebuild against empty data.
        /// </summary>
        private void Filter_Changed(object sender, SelectionChangedEventArgs e) { if (_ready) BuildGroups(); }
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) { if (_ready) BuildGroups(); }

        /// <summary>
        /// _ready is dropped while the three controls are reset so that each change does not
        /// trigger its own rebuild; one rebuild follows. The grouping choice is not reset.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            _ready = false;
            txtSearch.Text = "";
            cmbFilterAcc.SelectedIndex = 0;
            cmbFilterEt.SelectedIndex = 0;
            _ready = true;
            BuildGroups();
        }

        /// <summary>
        /// Re-queries the database while keeping the current search, filters and grouping.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();
        private void BtnExpandAll_Click(object sender, RoutedEventArgs e) { foreach (var ex in _expanders) ex.IsExpanded = true; }
        private void BtnCollapseAll_Click(object sender, RoutedEventArgs e) { foreach (var ex in _expanders) ex.IsExpanded = false; }

        /// <summary>
        /// Works only for a Border whose DataContext is a row, as produced by the row template;
        /// other senders are ignored. It opens the profile in a borderless modal window sized
        /// 1100×750.
        /// </summary>
        private void EmpRow_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Border b || b.DataContext is not HousingEmpRow emp) return;
            try
            {
                var profile = new EmployeeProfilePage(emp.emp_code);
                var popup = new Window
                {
                    Title = Ar ? "ملف الموظف" : "Employee Profile",
                    Content = profile,
                    Width = 1100, Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize
                };
                // The owner is set only when a parent window is found, and errors are swallowed so
                // that the dialog still opens without one.
                try { var owner = Window.GetWindow(this); if (owner != null) popup.Owner = owner; } catch { }
                // Stores the hosting window on the profile's Tag before the dialog is shown.
                profile.Tag = popup;
                popup.ShowDialog();
            }
            catch (Exception ex) { Tools.msgs.Show(Ar ? "خطأ: " + ex.Message : "Error: " + ex.Message); }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing is printed when the filter leaves no rows.
                if (_shown.Count == 0) { UpdateStatus(Ar ? "لا توجد بيانات" : "No data", false); return; }

                // Preview uses the current filter and ordering by group.
                string by = TagOf(cmbGroupBy);
                if (by == "*") by = "location";
                // The print order differs from the screen order. The unset group still comes last,
                // but groups are sorted by key rather than by size, and names are sorted within
                // each group.
                var emps = _shown.OrderBy(x => IsUnsetGroup(x, by) ? 1 : 0).ThenBy(x => GroupKey(x, by)).ThenBy(x => x.full_name).ToList();

                // The preview window works from these static App fields, so they must all be set
                // before it is constructed. Any values left from an earlier report would otherwise
                // carry over.
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                // Built from the on-screen labels and card values, so the header reflects the
                // current filter and language.
                App.rep_sub_hed1 = $"{lblStatCompany.Text}: {txtStatCompany.Text} | {lblStatSelf.Text}: {txtStatSelf.Text} | {lblStatOperative.Text}: {txtStatOperative.Text} | {lblStatStaff.Text}: {txtStatStaff.Text}";
                // The grouping is always named; each filter is appended only when it is set.
                string fBy = $"{lblGroupBy.Text} {(cmbGroupBy.SelectedItem as ComboBoxItem)?.Content}";
                if (TagOf(cmbFilterAcc) != "*") fBy += $" | {lblFilterAcc.Text} {(cmbFilterAcc.SelectedItem as ComboBoxItem)?.Content}";
                if (TagOf(cmbFilterEt) != "*") fBy += $" | {lblFilterEt.Text} {(cmbFilterEt.SelectedItem as ComboBoxItem)?.Content}";
                App.rep_sub_hed2 = fBy;
                App.rep_sub_hed3 = Ar ? $"عدد الموظفين: {emps.Count:N0}" : $"Employees: {emps.Count:N0}";
                App.rep_sub_hed4 = "";

                // Resets width, header and label arrays over their fixed index ranges before this
                // report's six columns are set.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 5; i++) App.rep_cols_h[i] = 0;

                App.rep_cols[1] = Ar ? "الكود" : "Code";
                App.rep_cols[2] = Ar ? "الاسم" : "Name";
                App.rep_cols[3] = Ar ? "المسمى الوظيفي" : "Job Title";
                App.rep_cols[4] = Ar ? "نوع التوظيف" : "Employment Type";
                App.rep_cols[5] = Ar ? "السكن" : "Accommodation";
                App.rep_cols[6] = Ar ? "موقع السكن" : "Accommodation Location";
                // Column widths for the six columns, in the same order as the headings above.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 4;
                App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 4;
                // Columns 7 to 26 get zero width so that nothing from another report shows up.
                for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // One slot more than the rows; the extra slot stays null. For example, 40
                // employees give arrays of 41.
                int rc = emps.Count + 1;
                // Every data, signature and footer array is reallocated, even the unused ones, so
                // data from a previous report cannot leak into this one.
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc];
                App.data4 = new string[rc]; App.data5 = new string[rc]; App.data6 = new string[rc];
                App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc];
                App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc];
                App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc];
                App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc];
                App.data19 = new string[rc]; App.data20 = new string[rc]; App.data21 = new string[rc];
                App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc];
                App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc];
                App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc];
                App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc];
                App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc];
                App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc];
                App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc];
                App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc];
                App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc];
                App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc];
                App.data_Fore_color = new System.Drawing.Color[rc];

                // Only the first six data arrays are filled, matching the six headings; indexes
                // follow the print order.
                for (int i = 0; i < emps.Count; i++)
                {
                    var emp = emps[i];
                    App.data1[i] = emp.emp_code; App.data2[i] = emp.full_name; App.data3[i] = emp.job_title;
                    App.data4[i] = emp.et_text; App.data5[i] = emp.ac_text;
                    App.data6[i] = emp.location_text;
                }

                App.ReportName = txtPageTitle.Text;
                var prev = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                prev.ApplyTheme(_isDarkMode);
                prev.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Picks the help sections in the current language and shows them in a modal help window.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var sections = Ar ? new List<(string Title, string Body)>
            {
                ("ما الذي يعرضه التقرير؟", "الموظفون النشطون مجمَّعين حسب موقع السكن أو نوع السكن (سكن الشركة / سكن خاص) أو نوع التوظيف (عمالة تشغيلية / موظفون) أو القسم. ويظهر بجانب كل مجموعة عددها ونسبتها من الإجمالي."),
                ("من أين تأتي البيانات؟", "من ملف الموظف ← قسم العمل: «نوع التوظيف» و«السكن» و«موقع السكن». ويمكن تعبئتها لعدد كبير من الموظفين دفعة واحدة من شاشة «تحديث بيانات الموظفين بالاستيراد» بالأعمدة employment_type و accommodation_type و accommodation_location، أو عند استيراد الموظفين."),
                ("التصفية", "اختر طريقة التجميع، ثم صفِّ بنوع السكن أو نوع التوظيف، أو ابحث بالاسم أو الكود أو موقع السكن. والبطاقات العلوية تتبع التصفية."),
                ("الطباعة", "تطبع القائمة المعروضة بعد التصفية مرتبة حسب المجموعة."),
                ("لوحة الموارد البشرية", "نفس البيانات تظهر رسماً بيانياً في لوحة الموارد البشرية الشهرية ضمن قسم التركيبة السكانية.")
            } : new List<(string Title, string Body)>
            {
                ("What does this report show?", "Active employees grouped by accommodation location, accommodation type (company / self), employment type (operatives / staff) or department, with each group's count and share of the total."),
                ("Where does the data come from?", "Employee file → Work section: Employment Type, Accommodation and Accommodation Location. Fill them in bulk from «Bulk-update employees by import» using the columns employment_type, accommodation_type and accommodation_location, or while importing employees."),
                ("Filtering", "Pick a grouping, then filter by accommodation or employment type, or search by name, code or location. The cards at the top follow the filter."),
                ("Printing", "Prints the filtered list ordered by group."),
                ("HR dashboard", "The same data appears as charts in the Monthly HR Dashboard under Demographics.")
            };

            var win = new Windows.InfoHelpWindow(_language,
                Ar ? "تقرير السكن ونوع التوظيف" : "Accommodation & Employment Type", "🏠", "#0F766E", sections, false);
            // Setting the owner is attempted but not required; a failure only leaves the window
            // unowned.
            try { win.Owner = Window.GetWindow(this); } catch { }
            win.ShowDialog();
        }

        /// <summary>
        /// Only hides the page; its state and data stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        /// <summary>
        /// When hosted in the desktop window, that window closes the current page. Otherwise the
        /// page detaches itself from a ContentControl parent. In any other host nothing happens.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        #endregion

        #region Theme & Language

        /// <summary>
        /// A failing toast is ignored; the status text and the green or red indicator are always
        /// updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Parses a hex colour string and returns a new brush on every call; the brushes are never
        /// shared.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Swaps the page's brush resources for the theme. It then rebuilds the groups when ready,
        /// because group backgrounds are set directly rather than taken from these resources.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
            if (_ready) BuildGroups();
        }

        /// <summary>
        /// Sets flow direction and all visible text. Combo items change only their Content; their
        /// Tags stay the same, so filter values keep working in either language.
        /// </summary>
        private void ApplyLanguage()
        {
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text = Ar ? "تقرير السكن ونوع التوظيف" : "Accommodation & Employment Type";
            txtPageSubtitle.Text = Ar ? "الموظفون النشطون حسب موقع السكن ونوعه ونوع التوظيف" : "Active employees by accommodation location, accommodation type and employment type";
            lblStatCompany.Text = Ar ? "سكن الشركة" : "Company accommodation";
            lblStatSelf.Text = Ar ? "سكن خاص" : "Self accommodation";
            lblStatOperative.Text = Ar ? "عمالة تشغيلية" : "Operatives";
            lblStatStaff.Text = Ar ? "موظفون" : "Staff";
            lblGroupBy.Text = Ar ? "التجميع:" : "Group by:";
            lblFilterAcc.Text = Ar ? "السكن:" : "Accommodation:";
            lblFilterEt.Text = Ar ? "نوع التوظيف:" : "Employment type:";

            itemGrpLocation.Content = Ar ? "موقع السكن" : "Accommodation location";
            itemGrpAcc.Content = Ar ? "نوع السكن" : "Accommodation type";
            itemGrpEt.Content = Ar ? "نوع التوظيف" : "Employment type";
            itemGrpDept.Content = Ar ? "القسم" : "Department";
            itemAccAll.Content = Ar ? "الكل" : "All";
            itemAccCompany.Content = Ar ? "سكن الشركة" : "Company accommodation";
            itemAccSelf.Content = Ar ? "سكن خاص" : "Self accommodation";
            itemAccNone.Content = Ar ? "غير محدد" : "Not set";
            itemEtAll.Content = Ar ? "الكل" : "All";
            itemEtOperative.Content = Ar ? "عمالة تشغيلية" : "Operatives";
            itemEtStaff.Content = Ar ? "موظفون" : "Staff";
            itemEtNone.Content = Ar ? "غير محدد" : "Not set";

            txtSearch.ToolTip = Ar ? "بحث بالاسم أو الكود أو موقع السكن" : "Search by name, code or location";
            btnExpandAll.ToolTip = Ar ? "فتح الكل" : "Expand all";
            btnCollapseAll.ToolTip = Ar ? "إغلاق الكل" : "Collapse all";
            btnPrint.ToolTip = Ar ? "طباعة" : "Print";

            // LoadData replaces this text with the load result or the error.
            txtStatus.Text = Ar ? "جاهز" : "Ready";
        }

        #endregion
    }
}
