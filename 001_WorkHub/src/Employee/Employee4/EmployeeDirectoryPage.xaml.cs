/*
 * Shows an employee directory that loads every employee row once into memory, then filters, pages
 * and prints that in-memory list without querying again. The constructor checks report access
 * first. Only if access is granted does it localize the page, fill the subsidiary and department
 * combos from lookup tables and call LoadData. LoadData builds _allCards, fills the stat tiles and
 * the project, position, sponsor and pay-category combos from those cards, then runs ApplyFilters.
 * ApplyFilters produces _filteredCards, which the card list, the grid and printing all read, while
 * the card list binds only the first _cardLimit entries.
 */
namespace Work_Hub.Employee.Employee4
{
    public partial class EmployeeDirectoryPage : System.Windows.Controls.UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// True shows the card scroller and hides the grid; BtnToggleView_Click flips it and swaps
        /// the two visibilities.
        /// </summary>
        private bool _isCardView = true;
        /// <summary>
        /// Holds every loaded employee; LoadData replaces it on each load and the stat tiles and
        /// extra filter combos are built from it.
        /// </summary>
        private System.Collections.Generic.List<DirectoryCard> _allCards = new();
        /// <summary>
        /// The subset that passes the current filters, shared by the card list, the grid, the
        /// result count and BtnPrint_Click.
        /// </summary>
        private System.Collections.Generic.List<DirectoryCard> _filteredCards = new();
        /// <summary>
        /// Empty, "Active", "Inactive" or another stat tile Tag; ApplyFilters acts only on "Active"
        /// and "Inactive", so any other stored value filters nothing.
        /// </summary>
        private string _statFilter = "";
        /// <summary>
        /// Selected subsidiary code, where the sentinel "All" means no subsidiary filter.
        /// </summary>
        private string _filterSubsidiary = "All";
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Becomes true only when LoadSubsidiaryFilter finds at least one subsidiary row; LoadData
        /// reads it for each card's sub_visibility, so the subsidiary filter must be loaded before
        /// the data.
        /// </summary>
        private bool _hasSubsidiaries = false;

        public EmployeeDirectoryPage()
        {
            InitializeComponent();
            // Language and theme are read from App once; language 0 selects the right-to-left
            // texts and any other value the English ones.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is refused the constructor returns here: no texts, theme, filters or
            // data are applied and no Loaded handler is attached.
            if (!Work_Hub.Services.PermissionGate.RequireReportAccess(this, "employees", true))
                return;
            ApplyLanguage(); ApplyTheme(_isDarkMode);
            LoadSubsidiaryFilter();
            LoadDeptFilter();
            LoadData();
            // Button permissions are applied on Loaded, once the page is in the visual tree,
            // rather than in the constructor.
            Loaded += (_, _) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "employees");
        }

        /// <summary>
        /// Fills cmbFilterSubsidiary with an "All" entry plus each active subsidiary whose
        /// is_deleted, read as lower-case text, is neither '1' nor 'true', with NULL counted as
        /// '0'. With no rows, or on any exception, the combo and the subsidiary column keep their
        /// declared visibility and _hasSubsidiaries stays false.
        /// </summary>
        private void LoadSubsidiaryFilter()
        {
            try
            {
                string nc = _language == 0 ? "aname" : "ename";
                // The localized name column falls back to aname when it is NULL.
                var dt = Work_Hub.Data.DatabaseHelper.ExecuteQuery("SELECT code, ISNULL(" + nc + ", aname) AS Name FROM subsidiaries WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND is_active=1 ORDER BY sort_order, " + nc);
                if (dt.Rows.Count < 1) return;
                _hasSubsidiaries = true;
                var items = new System.Collections.Generic.List<object>();
                // Id "All" matches the sentinel in _filterSubsidiary, so choosing this entry
                // clears the subsidiary filter.
                items.Add(new LookupOption { Id = "All", Name = _language == 0 ? "— كل الشركات —" : "— All Companies —" });
                foreach (System.Data.DataRow r in dt.Rows) items.Add(new LookupOption { Id = r["code"]?.ToString() ?? "", Name = r["Name"]?.ToString() ?? "" });
                cmbFilterSubsidiary.DisplayMemberPath = "Name"; cmbFilterSubsidiary.SelectedValuePath = "Id";
                // This selection raises SelectionChanged during construction, but
                // SubsidiaryFilter_Changed ignores it because IsLoaded is still false.
                cmbFilterSubsidiary.ItemsSource = items; cmbFilterSubsidiary.SelectedIndex = 0;
                cmbFilterSubsidiary.Visibility = System.Windows.Visibility.Visible;
                colSubsidiary.Visibility = System.Windows.Visibility.Visible;
            }
            catch { }
        }

        /// <summary>
        /// Does nothing until the control is loaded; a null selection falls back to "All", meaning
        /// no subsidiary filter.
        /// </summary>
        private void SubsidiaryFilter_Changed(object s, System.Windows.Controls.SelectionChangedEventArgs e) { if (IsLoaded) { _filterSubsidiary = cmbFilterSubsidiary.SelectedValue?.ToString() ?? "All"; ApplyFilters(); } }

        /// <summary>
        /// Fills the department combo with an entry whose Id is the empty string, which
        /// ApplyFilters treats as no department filter, followed by active departments ordered by
        /// the localized name. Unlike the subsidiary query there is no fallback column, so a NULL
        /// name shows as empty; any exception leaves the combo unfilled without a message.
        /// </summary>
        private void LoadDeptFilter()
        {
            try
            {
                string nc = _language == 0 ? "aname" : "ename";
                var dt = Work_Hub.Data.DatabaseHelper.ExecuteQuery("SELECT code, " + nc + " as Name FROM departments WHERE is_active=1 ORDER BY " + nc);
                var items = new System.Collections.Generic.List<object>();
                items.Add(new LookupOption
                {
                    Id = "",
                    Name = _language == 0 ? "— كل الأقسام —" : "— All Departments —"
                });
                foreach (System.Data.DataRow r in dt.Rows) items.Add(new LookupOption
                {
                    Id = r["code"]?.ToString() ?? "",
                    Name = r["Name"]?.ToString() ?? ""
                });
                cmbDeptFilter.DisplayMemberPath = "Name"; cmbDeptFilter.SelectedValuePath = "Id";
                cmbDeptFilter.ItemsSource = items; cmbDeptFilter.SelectedIndex = 0;
            }
            catch { }
        }
        // -- Data-driven filters (Project / Position / Sponsor / Pay Category) ---

        private bool _fillingFilters;

        /// <summary>
        /// Rebuilds the four extra filter combos from the loaded cards, so only projects, positions
        /// and sponsors present in _allCards are offered. _fillingFilters is raised meanwhile so
        /// ExtraFilter_Changed ignores the selection changes these rebinds cause, and LoadData
        /// calls ApplyFilters once afterwards. The finally block lowers the flag even if a rebind
        /// throws.
        /// </summary>
        private void FillDataFilters()
        {
            _fillingFilters = true;
            try
            {
                FillFilterCombo(cmbProjectFilter, _language == 0 ? "— كل المشاريع —" : "— All Projects —",
                    _allCards.Select(c => (c.project_code, c.project_name)), true);
                FillFilterCombo(cmbJobFilter, _language == 0 ? "— كل المسميات الوظيفية —" : "— All Positions —",
                    _allCards.Select(c => (c.job_code, c.job_title)), true);
                FillFilterCombo(cmbSponsorFilter, _language == 0 ? "— كل الكفلاء —" : "— All Sponsors —",
                    _allCards.Select(c => (c.sponsor_code, c.sponsor_name)), true);
                // Pay categories are a fixed pair kept in this order because sortByName is false;
                // a card passes this filter only when NormalizeEmploymentType returned exactly the
                // selected id.
                FillFilterCombo(cmbPayCategoryFilter, _language == 0 ? "— كل فئات الدفع —" : "— All Pay Categories —",
                    new[]
                    {
                        ("Staff", _language == 0 ? "موظفون" : "Staff"),
                        ("Operative", _language == 0 ? "عمالة تشغيلية" : "Operative")
                    }, false);
            }
            finally { _fillingFilters = false; }
        }

        /// <summary>
        /// Builds an "all" option with Id "" followed by one option per distinct non-empty id, then
        /// restores the previous selection by id. If "P7" was selected and the reload still
        /// contains P7, it stays selected; if P7 is gone, FindIndex returns -1 and Math.Max turns
        /// that into 0, the all option.
        /// </summary>
        private static void FillFilterCombo(System.Windows.Controls.ComboBox cmb, string allLabel,
            System.Collections.Generic.IEnumerable<(string id, string name)> items, bool sortByName)
        {
            // Captured before ItemsSource is replaced so the same id can be looked up in the new
            // option list.
            string current = cmb.SelectedValue?.ToString() ?? "";
            // GroupBy keeps the first pair for each id in input order, so when two cards share an
            // id with different names, the card earlier in _allCards supplies the name.
            var distinct = items.Where(p => p.id.Length > 0).GroupBy(p => p.id).Select(g => g.First());
            if (sortByName)
                distinct = distinct.OrderBy(p => p.name.Length > 0 ? p.name : p.id, StringComparer.CurrentCultureIgnoreCase);
            var opts = new System.Collections.Generic.List<LookupOption>
                { new LookupOption { Id = "", Name = allLabel } };
            opts.AddRange(distinct.Select(p => new LookupOption { Id = p.id, Name = p.name.Length > 0 ? p.name : p.id }));
            cmb.DisplayMemberPath = "Name";
            cmb.SelectedValuePath = "Id";
            cmb.ItemsSource = opts;
            cmb.SelectedIndex = Math.Max(0, opts.FindIndex(o => (o.Id?.ToString() ?? "") == current));
        }

        /// <summary>
        /// Runs one query returning every employee with localized name, job, department, subsidiary
        /// and sponsor texts, employment type and one current project, then turns each row into a
        /// DirectoryCard. The stat tiles count all loaded cards regardless of filters; the
        /// department tile counts distinct non-empty dept_id values among employees, not rows of
        /// the departments table. Any exception ends the load and is reported through UpdateStatus.
        /// </summary>
        private void LoadData()
        {
            try
            {
                string nc = _language == 0 ? "full_name_ar" : "full_name_en";
                string jc = _language == 0 ? "aname" : "ename";
                string dc = _language == 0 ? "aname" : "ename";
                string sc = _language == 0 ? "aname" : "ename";
                // OUTER APPLY takes at most one active, non-deleted project assignment per
                // employee, the one with the latest start_date, so employees without one still
                // appear with empty project fields. Project names fall back to aname and, when
                // that is NULL, to the project code; sponsor names fall back to aname when the
                // localized one is NULL or empty.
                var dt = Work_Hub.Data.DatabaseHelper.ExecuteQuery(
                    $@"SELECT e.Id, e.emp_code, e.{nc} as full_name, e.mobile, e.email, e.is_active, e.dept_id,
                    ISNULL(j.{jc},'') as job_title, ISNULL(d.{dc},'') as department,
                    ISNULL(sub.{sc},'') as sub_name, ISNULL(e.subsidiary_id,'') as subsidiary_id,
                    ISNULL(CONVERT(NVARCHAR(50), e.job_title_id),'') as job_code, ISNULL(CONVERT(NVARCHAR(50), e.sponsor_id),'') as sponsor_code,
                    ISNULL(NULLIF(spn.{sc},''), ISNULL(spn.aname,'')) as sponsor_name, ISNULL(e.employment_type,'') as employment_type,
                    ISNULL(prj.project_name,'') as project_name, ISNULL(prj.project_code,'') as project_code
                    FROM employees e LEFT JOIN job_titles j ON e.job_title_id=j.code LEFT JOIN departments d ON e.dept_id=d.code
                    LEFT JOIN subsidiaries sub ON e.subsidiary_id=sub.code
                    LEFT JOIN sponsors spn ON e.sponsor_id=spn.code
                    OUTER APPLY (SELECT TOP 1 ISNULL(NULLIF(p.{sc},''), ISNULL(p.aname, pa.project_code)) AS project_name,
                                        CONVERT(NVARCHAR(50), pa.project_code) AS project_code
                                 FROM project_manpower_assign pa LEFT JOIN projects p ON p.code = pa.project_code
                                 WHERE pa.emp_code = e.emp_code AND pa.status = 'Active'
                                   AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')
                                 ORDER BY pa.start_date DESC) prj
                    ORDER BY e.{nc}");

                // A new list is assigned rather than appended to, so a refresh starts from an
                // empty set.
                _allCards = new();
                var depts = new System.Collections.Generic.HashSet<string>();
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    // A NULL is_active counts as inactive.
                    bool active = r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"]);
                    string dc2 = r["dept_id"]?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(dc2)) depts.Add(dc2);
                    string n = r["full_name"]?.ToString() ?? "";
                    string sub_name = r["sub_name"]?.ToString() ?? "";
                    _allCards.Add(new DirectoryCard
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        emp_code = r["emp_code"]?.ToString() ?? "",
                        full_name = n,
                        initials = GetInitials(n),
                        job_title = r["job_title"]?.ToString() ?? "",
                        department = r["department"]?.ToString() ?? "",
                        dept_code = dc2,
                        subsidiary_name = sub_name,
                        subsidiary_id = r["subsidiary_id"]?.ToString() ?? "",
                        sub_visibility = (_hasSubsidiaries && !string.IsNullOrEmpty(sub_name)) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed,
                        mobile = r["mobile"]?.ToString() ?? "—",
                        email = r["email"]?.ToString() ?? "—",
                        is_active = active,
                        status_text = active ? (_language == 0 ? "نشط" : "Active") : (_language == 0 ? "غير نشط" : "Inactive"),
                        status_bg = TB(active ? "#DCFCE7" : "#FEE2E2"),
                        status_fg = TB(active ? "#166534" : "#991B1B"),
                        status_color = TB(active ? "#22C55E" : "#EF4444"),
                        job_code = r["job_code"]?.ToString() ?? "",
                        sponsor_code = r["sponsor_code"]?.ToString() ?? "",
                        sponsor_name = r["sponsor_name"]?.ToString() ?? "",
                        project_code = r["project_code"]?.ToString() ?? "",
                        project_name = r["project_name"]?.ToString() ?? "",
                        pay_category = Work_Hub.Employee.Employee2.EmployeeHousing.NormalizeEmploymentType(r["employment_type"]?.ToString())
                    });
                }

                int total = _allCards.Count;
                int active2 = _allCards.Count(c => c.is_active);
                int inactive = total - active2;
                txtStatAll.Text = total.ToString();
                txtStatActive.Text = active2.ToString();
                txtStatInactive.Text = inactive.ToString();
                txtStatDepts.Text = depts.Count.ToString();
                txtTotalCount.Text = total.ToString();
                // Combos are rebuilt before ApplyFilters so the selections it reads come from
                // lists that match the new data.
                FillDataFilters();
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {total} موظف" : $"Loaded {total} employees", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Joins the first letters of the first and last space-separated words, upper-cased, or
        /// takes the first two characters of a single word. For example "Ab Cd Ef" gives "AE", "xy"
        /// gives "XY", and a blank name gives "?"; only plain spaces separate words.
        /// </summary>
        private string GetInitials(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "?";
            var parts = name.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2) return $"{parts[0][0]}{parts[parts.Length - 1][0]}".ToUpper();
            return parts[0].Substring(0, Math.Min(2, parts[0].Length)).ToUpper();
        }

        /// <summary>
        /// Rebuilds _filteredCards from _allCards, keeping a card only if it passes every active
        /// filter: search text, stat tile, department, subsidiary, project, position, sponsor and
        /// pay category. Each filter is skipped when its value is empty or the "All" sentinel. Card
        /// paging then resets to one batch, and the cards, grid, result count and empty message are
        /// rebound.
        /// </summary>
        private void ApplyFilters()
        {
            if (_allCards == null) return;
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            string deptCode = cmbDeptFilter.SelectedValue?.ToString() ?? "";
            string project = cmbProjectFilter.SelectedValue?.ToString() ?? "";
            string job = cmbJobFilter.SelectedValue?.ToString() ?? "";
            string sponsor = cmbSponsorFilter.SelectedValue?.ToString() ?? "";
            string payCategory = cmbPayCategoryFilter.SelectedValue?.ToString() ?? "";
            _filteredCards = _allCards.Where(c =>
            {
                // Name, code and department are matched case-insensitively and the mobile number
                // as typed; for example "e12" matches emp_code "E1200".
                if (!string.IsNullOrEmpty(search) && !c.full_name.ToLower().Contains(search) && !c.emp_code.ToLower().Contains(search) && !c.mobile.Contains(search) && !c.department.ToLower().Contains(search)) return false;
                if (_statFilter == "Active" && !c.is_active) return false;
                if (_statFilter == "Inactive" && c.is_active) return false;
                if (!string.IsNullOrEmpty(deptCode) && c.dept_code != deptCode) return false;
                if (_filterSubsidiary != "All" && c.subsidiary_id != _filterSubsidiary) return false;
                if (project.Length > 0 && c.project_code != project) return false;
                if (job.Length > 0 && c.job_code != job) return false;
                if (sponsor.Length > 0 && c.sponsor_code != sponsor) return false;
                if (payCategory.Length > 0 && c.pay_category != payCategory) return false;
                return true;
            }).ToList();

            // الكروت تُقطَع دفعات لأن العرض بطاقات نفسها. أما الجدول
            // والطباعة فيأخذان المجموعة المفلترة كاملة.
            _cardLimit = CARD_PAGE;
            BindCards();
            // The grid and the printout use the whole filtered list; only the cards are cut into
            // batches.
            dgEmployees.ItemsSource = _filteredCards;
            txtResultCount.Text = _language == 0 ? $"{_filteredCards.Count} موظف" : $"{_filteredCards.Count} employees";
            txtEmpty.Visibility = _filteredCards.Count == 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        // الكروت تُربط على دفعات من 200، وزر «عرض المزيد» يضيف دفعة أخرى.
        private const int CARD_PAGE = 200;
        /// <summary>
        /// Reset to one batch by ApplyFilters and raised by CARD_PAGE on each Show more click.
        /// </summary>
        private int _cardLimit = CARD_PAGE;

        /// <summary>
        /// Binds the whole filtered list, or a copied prefix of _cardLimit cards when there are
        /// more matches. With 450 matches the cards show 200 and the button reads 200 of 450; one
        /// click gives 400 of 450, and after a second click the limit is 600, all 450 bind directly
        /// and the button hides.
        /// </summary>
        private void BindCards()
        {
            int total = _filteredCards.Count;
            icCards.ItemsSource = total > _cardLimit
                ? _filteredCards.Take(_cardLimit).ToList()
                : _filteredCards;
            if (total > _cardLimit)
            {
                btnMoreCards.Content = _language == 0
                    ? $"عرض المزيد ({Math.Min(_cardLimit, total):N0} من {total:N0})"
                    : $"Show more ({Math.Min(_cardLimit, total):N0} of {total:N0})";
                btnMoreCards.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnMoreCards.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Adds one batch and rebinds without running the filters again.
        /// </summary>
        private void BtnMoreCards_Click(object s, System.Windows.RoutedEventArgs e)
        {
            _cardLimit += CARD_PAGE;
            BindCards();
        }

        private void TxtSearch_Changed(object s, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Typing clears the stat-tile filter, so a new search starts without the active or
            // inactive restriction.
            _statFilter = "";
            ApplyFilters();
        }
        /// <summary>
        /// Ignored during construction, when LoadDeptFilter sets the initial index.
        /// </summary>
        private void DeptFilter_Changed(object s, System.Windows.Controls.SelectionChangedEventArgs e) { if (IsLoaded) ApplyFilters(); }
        /// <summary>
        /// Also ignored while _fillingFilters is set, so rebinding in FillDataFilters or resetting
        /// in BtnClearFilters_Click does not refilter once per combo.
        /// </summary>
        private void ExtraFilter_Changed(object s, System.Windows.Controls.SelectionChangedEventArgs e) { if (IsLoaded && !_fillingFilters) ApplyFilters(); }
        private void StatCard_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The clicked tile's Tag picks the filter; a missing Tag or "All" clears it.
            string v = (sender as System.Windows.Controls.Border)?.Tag?.ToString() ?? "All";
            _statFilter = v == "All" ? "" : v;
            ApplyFilters();
        }
        /// <summary>
        /// Resets every filter, then filters once at the end. The four extra combos are reset under
        /// _fillingFilters, but clearing the search text and the department and subsidiary combos
        /// can still fire their own handlers, each calling ApplyFilters before this final call.
        /// </summary>
        private void BtnClearFilters_Click(object s, System.Windows.RoutedEventArgs e)
        {
            _fillingFilters = true;
            cmbProjectFilter.SelectedIndex = 0;
            cmbJobFilter.SelectedIndex = 0;
            cmbSponsorFilter.SelectedIndex = 0;
            cmbPayCategoryFilter.SelectedIndex = 0;
            _fillingFilters = false;
            txtSearch.Text = "";
            cmbDeptFilter.SelectedIndex = 0;
            cmbFilterSubsidiary.SelectedIndex = 0;
            _statFilter = "";
            // Set directly because the subsidiary handler updates it only when the selection
            // actually changes.
            _filterSubsidiary = "All";
            ApplyFilters();
        }
        private void BtnToggleView_Click(object s, System.Windows.RoutedEventArgs e)
        {
            _isCardView = !_isCardView;
            cardsScrollViewer.Visibility = _isCardView ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            dgEmployees.Visibility = _isCardView ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            txtViewIcon.Text = _isCardView ? "📋" : "📇";
        }

        /// <summary>
        /// Opens the clicked card's employee in mode 1; the card comes from the Border's
        /// DataContext, so the handler must sit on a Border bound to a DirectoryCard.
        /// </summary>
        private void Card_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.Border b && b.DataContext is DirectoryCard card) OpenEmployee(card.emp_code, 1);
        }

        private void DgEmployees_DoubleClick(object s, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (dgEmployees.SelectedItem is DirectoryCard card) OpenEmployee(card.emp_code, 1);
        }

        private void BtnAdd_Click(object s, System.Windows.RoutedEventArgs e) => OpenEmployee("", 0);
        /// <summary>
        /// Reloads everything, including the extra filter combos, which keep any selection whose id
        /// still exists.
        /// </summary>
        private void BtnRefresh_Click(object s, System.Windows.RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Hosts AddEmployeePage in a borderless, transparent, fixed-size modal window. The add
        /// button passes an empty code with mode 0 and the card and grid pass a code with mode 1;
        /// the title is chosen by whether the code is empty.
        /// </summary>
        private void OpenEmployee(string empCode, int mode)
        {
            try
            {
                var page = new Work_Hub.Employee.Employee2.AddEmployeePage(empCode, mode);
                var win = new System.Windows.Window
                {
                    Title = _language == 0 ? (string.IsNullOrEmpty(empCode) ? "إضافة موظف" : "تعديل موظف") : (string.IsNullOrEmpty(empCode) ? "Add Employee" : "Edit Employee"),
                    Content = page,
                    Width = 1100,
                    Height = 750,
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                    WindowStyle = System.Windows.WindowStyle.None,
                    AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent,
                    ResizeMode = System.Windows.ResizeMode.NoResize
                };
                // Owner assignment is tried on its own and any failure is ignored, so the dialog
                // still opens, just without an owner.
                try
                {
                    var pw = System.Windows.Window.GetWindow(this);
                    if (pw != null) win.Owner = pw;
                }
                catch { }
                // The page receives its host window through Tag before the dialog is shown.
                page.Tag = win;
                win.ShowDialog();
            }
            catch (Exception ex) { Work_Hub.Tools.msgs.Show(_language == 0 ? "خطأ: " + ex.Message : "Error: " + ex.Message); }
        }

        /// <summary>
        /// Hands the whole filtered set to the print preview through App's static report fields:
        /// title, a subtitle with the three stat values, column titles and widths, and one array
        /// per column. Every field is reset or reallocated first so values left by an earlier
        /// report do not carry over; only columns 1 to 6 receive titles, widths and data.
        /// </summary>
        private void BtnPrint_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (_filteredCards == null || _filteredCards.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = $"{lblStatAll.Text}: {txtStatAll.Text} | {lblStatActive.Text}: {txtStatActive.Text} | {lblStatInactive.Text}: {txtStatInactive.Text}"; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                // Printed column titles are copied from the grid headers, so they follow the
                // language chosen in ApplyLanguage.
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colName.Header?.ToString() ?? ""; App.rep_cols[3] = colJob.Header?.ToString() ?? ""; App.rep_cols[4] = colDept.Header?.ToString() ?? ""; App.rep_cols[5] = colMobile.Header?.ToString() ?? ""; App.rep_cols[6] = colStatus.Header?.ToString() ?? "";
                // Widths of the six printed columns, in the same order as their titles.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 2;
                for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Arrays get one slot more than there are rows; with 10 cards each has length 11,
                // indexes 0 to 9 are filled and the last stays null.
                int count = _filteredCards.Count + 1;
                App.data1 = new string[count]; App.data2 = new string[count]; App.data3 = new string[count]; App.data4 = new string[count]; App.data5 = new string[count]; App.data6 = new string[count]; App.data7 = new string[count]; App.data8 = new string[count]; App.data9 = new string[count]; App.data10 = new string[count]; App.data11 = new string[count]; App.data12 = new string[count]; App.data13 = new string[count]; App.data14 = new string[count]; App.data15 = new string[count]; App.data16 = new string[count]; App.data17 = new string[count]; App.data18 = new string[count]; App.data19 = new string[count]; App.data20 = new string[count]; App.data21 = new string[count]; App.data22 = new string[count]; App.data23 = new string[count]; App.data24 = new string[count]; App.data25 = new string[count]; App.data26 = new string[count]; App.datasignature1 = new string[count]; App.datasignature2 = new string[count]; App.datasignature3 = new string[count]; App.datasignature4 = new string[count]; App.datasignature5 = new string[count]; App.datasignature6 = new string[count]; App.datasignature7 = new string[count]; App.datasignature8 = new string[count]; App.datasignature9 = new string[count]; App.datasignature10 = new string[count]; App.datasignature11 = new string[count]; App.datasignature12 = new string[count]; App.datasignature13 = new string[count]; App.datasignature14 = new string[count]; App.datalast1 = new string[count]; App.datalast2 = new string[count]; App.datalast3 = new string[count]; App.datalast4 = new string[count]; App.datalast5 = new string[count]; App.datalast6 = new string[count]; App.datalast7 = new string[count]; App.datalast8 = new string[count]; App.datalast9 = new string[count]; App.datalast10 = new string[count]; App.datalast11 = new string[count]; App.datalast12 = new string[count]; App.datalast13 = new string[count]; App.datalast14 = new string[count]; App.data_back_color = new System.Drawing.Color[count]; App.data_Fore_color = new System.Drawing.Color[count];
                for (int i = 0; i < _filteredCards.Count; i++)
                {
                    var item = _filteredCards[i];
                    App.data1[i] = item.emp_code;
                    App.data2[i] = item.full_name;
                    App.data3[i] = item.job_title;
                    App.data4[i] = item.department;
                    App.data5[i] = item.mobile;
                    App.data6[i] = item.status_text;
                }
                App.ReportName = txtPageTitle.Text;
                var win = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text); win.ApplyTheme(_isDarkMode); win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, System.Windows.RoutedEventArgs e)
        {
            var h = new Work_Hub.Windows.EmployeeDirectoryHelpWindow(_language);
            h.ApplyTheme(_isDarkMode); h.Owner = System.Windows.Window.GetWindow(this); h.ShowDialog();
        }
        /// <summary>
        /// Only collapses this control; it keeps its data and filters.
        /// </summary>
        private void BtnMinimize_Click(object s, System.Windows.RoutedEventArgs e) => Visibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Closes through the desktop host window when there is one, otherwise detaches itself from
        /// a ContentControl parent; in any other host nothing happens.
        /// </summary>
        private void BtnClose_Click(object s, System.Windows.RoutedEventArgs e)
        {
            if (System.Windows.Window.GetWindow(this) is desktop d)
                d.CloseCurrentPage();
            else if (Parent is System.Windows.Controls.ContentControl cc)
                cc.Content = null;
        }

        /// <summary>
        /// Shows the message both as a toast and in the status bar; a failing toast is ignored so
        /// the status bar still updates, and ok selects the indicator brush.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg; statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }
        /// <summary>
        /// Creates a new brush from a hex string on every call; a malformed string makes
        /// ColorConverter throw.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the page background and replaces the five named brush resources for dark or light
        /// mode, so anything referencing these keys dynamically picks up the change. Card status
        /// brushes are fixed at load time and do not change with the theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                this.Resources["PageBackgroundBrush"] = TB("#0F172A"); this.Resources["CardBackgroundBrush"] = TB("#1E293B"); this.Resources["LabelForegroundBrush"] = TB("#94A3B8"); this.Resources["ValueForegroundBrush"] = TB("#E2E8F0"); this.Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                this.Resources["PageBackgroundBrush"] = TB("#F1F5F9"); this.Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White); this.Resources["LabelForegroundBrush"] = TB("#64748B"); this.Resources["ValueForegroundBrush"] = TB("#1E293B"); this.Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }

        /// <summary>
        /// Sets flow direction and all static texts, including the grid headers that BtnPrint_Click
        /// later copies as printed column titles.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "دليل الموظفين"; txtPageSubtitle.Text = "عرض بطاقات الموظفين"; lblStatAll.Text = "الإجمالي"; lblStatActive.Text = "نشط"; lblStatInactive.Text = "غير نشط"; lblStatDepts.Text = "الأقسام"; txtSearch.ToolTip = "بحث بالاسم أو الكود أو الجوال"; txtAddBtn.Text = "إضافة"; colCode.Header = "الكود"; colName.Header = "الاسم"; colSubsidiary.Header = "الشركة"; colJob.Header = "الوظيفة"; colDept.Header = "القسم"; colMobile.Header = "الجوال"; colStatus.Header = "الحالة"; txtEmpty.Text = "لا توجد نتائج"; txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Employee Directory"; txtPageSubtitle.Text = "Employee cards view"; lblStatAll.Text = "Total"; lblStatActive.Text = "Active"; lblStatInactive.Text = "Inactive"; lblStatDepts.Text = "Departments"; txtSearch.ToolTip = "Search by name, code or mobile"; txtAddBtn.Text = "Add"; colCode.Header = "Code"; colName.Header = "Name"; colSubsidiary.Header = "Company"; colJob.Header = "Job Title"; colDept.Header = "Department"; colMobile.Header = "Mobile"; colStatus.Header = "Status"; txtEmpty.Text = "No results"; txtStatus.Text = "Ready";
            }
        }
    }
}
