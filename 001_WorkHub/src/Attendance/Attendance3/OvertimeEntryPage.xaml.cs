/*
 * Shows overtime entries in a filterable grid and writes edits, approvals, rejections and
 * deletions to the overtime_entries table through SQL strings run by DatabaseHelper. The
 * constructor loads the multiplier rules and the rate settings first, so that ResolveMultiplier,
 * GetEmployeeHourlyRate and the hint text can use them. It then builds the subsidiary, department,
 * status and project filters, and only after that does LoadData fill the shared _items collection
 * that dgItems shows. Grid edits reach SaveItem, which recomputes hours, rate, multiplier and
 * amount, then inserts or updates the row and reports the change to SyncService when one exists.
 * Records whose status is Approved are refused in the UI events, in SaveItem's status lookup and
 * in the WHERE clauses of the update and the delete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Attendance.Attendance3
{
    public partial class OvertimeEntryPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// The table name is spliced into every select, insert, update and delete. It is also the
        /// table key passed to the SyncService tracking calls, so changing it changes both the
        /// database target and the sync records.
        /// </summary>
        private const string TABLE_NAME = "overtime_entries";

        /// <summary>
        /// 0 picks Arabic text and the aname and full_name_ar columns. Any other value picks
        /// English text and the ename and full_name_en columns.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays false for the whole constructor, so handlers that check it only update their
        /// filter fields while the combo boxes are being filled, and do not run extra database
        /// loads. It is set to true at the very end of the constructor.
        /// </summary>
        private bool _isLoaded = false;
        /// <summary>
        /// Null when App.dbConns is empty or when the constructor throws. Every use checks for
        /// null, so the page still saves and deletes without sync tracking.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Holds the rows behind dgItems. LoadData clears and refills it, DeleteItem removes from
        /// it, and the summary cards, the record count and the print export all read it.
        /// </summary>
        private ObservableCollection<OvertimeItem> _items = new ObservableCollection<OvertimeItem>();
        /// <summary>
        /// Maps an OT type name to its pay multiplier. The dictionary uses the default ordinal,
        /// case-sensitive comparer, so a stored type spelled with different casing misses the rule
        /// and keeps the item's current multiplier.
        /// </summary>
        private Dictionary<string, decimal> _otMultipliers = new Dictionary<string, decimal>();

        /// <summary>
        /// طريقة احتساب معدّل أجرة الساعة للإضافي — من إعدادات الشركة (regional_settings).
        /// في الوضع الثابت تُستخدم قيمة الإعدادات إن كانت أكبر من صفر، وإلا يُحتسب المعدّل من بيانات الموظف.
        /// </summary>
        private enum OTRateMode
        {
            Calculated,   // محتسب من بيانات الموظف
            Fixed         // معدّل ثابت (قيمة الإعدادات أولاً، وإلا الاحتساب)
        }
        /// <summary>
        /// Both fields keep these defaults when regional_settings returns no row or the query
        /// throws. In that case GetEmployeeHourlyRate skips the fixed-rate step and computes the
        /// rate from salary.
        /// </summary>
        private OTRateMode _otRateMode = OTRateMode.Calculated;
        private decimal _otFixedRate = 0m;

        /// <summary>
        /// An empty string means all subsidiaries. The field only changes when the combo's
        /// SelectedValue is a string, so a null selection keeps the last filter.
        /// </summary>
        private string _filterSubsidiaryId = "";
        /// <summary>
        /// True when at least two active subsidiaries are listed. It controls whether the
        /// subsidiary filter and grid column are shown, and whether the printed header names the
        /// selected subsidiary.
        /// </summary>
        private bool _hasMultipleSubs = false;

        // Code of the project chosen in the project filter (empty = all projects).
        // Matched at query time via a COALESCE chain: the check-in work location of the
        // daily attendance → project_manpower_assign → the employee's work location.
        private string _filterProject = "";
        /// <summary>
        /// Used both as the first popup row and as the filter box text. That row's key is empty, so
        /// picking it clears _filterProject.
        /// </summary>
        private string AllProjectsText => _language == 0 ? "— كل المشاريع —" : "— All projects —";

        /// <summary>
        /// The order here matters. The permission check runs before any database work. The
        /// multipliers and rate settings load before the resolver is installed and before
        /// ApplyLanguage builds the multiplier hint. The filters are filled before LoadData reads
        /// their selected values.
        /// </summary>
        public OvertimeEntryPage()
        {
            InitializeComponent();
            // The added delete column calls DeleteItem, so it gets the same approved-record
            // refusal and confirmation prompt as Shift+Delete.
            Work_Hub.Helpers.DeleteGuard.AddDeleteColumn(dgItems, o => { if (o is OvertimeItem _oi) DeleteItem(_oi); });

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Without add permission on attendance the page is denied and the constructor returns
            // at once. No filters, data or grid event handlers are set up in that case.
            if (!Work_Hub.Services.PermissionGate.CanAdd("attendance"))
            {
                Work_Hub.Services.PermissionGate.DenyAndClose(this);
                return;
            }
            // Button permissions are applied on Loaded, once the buttons exist in the visual tree.
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "attendance");
            // A failing SyncService constructor is swallowed and the page works without sync
            // tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Language and the multiplier resolver are given to OvertimeItem through static
            // methods, so they are shared by every row rather than set per item.
            OvertimeItem.SetLanguage(_language);
            LoadOvertimeMultipliers();
            LoadOTRateConfig();
            // The resolver looks up the item's OTType in _otMultipliers and leaves Multiplier
            // unchanged for types that have no entry.
            OvertimeItem.SetMultiplierResolver(item => ResolveMultiplier(item));

            // الافتراضي: من أول الشهر الحالي إلى اليوم
            dpDateFrom.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // With no other input, the first load covers the current month up to and including
            // today.
            dpDateTo.SelectedDate = DateTime.Today;

            // Subsidiaries must load before LoadFilters, because the department query is narrowed
            // by _filterSubsidiaryId.
            LoadSubsidiariesFilter();
            LoadFilters();
            LoadProjectFilter();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // LoadData fills _items before the grid is bound. Since it is an ObservableCollection,
            // later clears and refills reach the grid without rebinding.
            LoadData();
            dgItems.ItemsSource = _items;
            // BeginningEdit refuses edits on approved rows. For other rows it selects the editor's
            // text so that typing replaces the value.
            dgItems.BeginningEdit += DgItems_BeginningEdit;

            // Focus + select-all on a TextBox editor whenever it opens — so Delete clears the
            // whole value and typing replaces it, not appends.
            dgItems.PreparingCellForEdit += DgItems_PreparingCellForEdit;

            // From this point on, changing the subsidiary or project filter reloads the grid
            // straight away.
            _isLoaded = true;
        }

        // ===== Filters =====
        private void LoadSubsidiariesFilter()
        {
            try
            {
                // The first option has an empty Id. CmbSubsidiary_SelectionChanged copies that
                // empty Id into _filterSubsidiaryId, which means no subsidiary filter.
                var subs = new List<LookupOption>();
                subs.Add(new LookupOption() { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" });

                // The subsidiaries table is optional. When it is absent, the list holds only the
                // All row and the filter stays hidden.
                var dtExists = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'subsidiaries'");
                if (dtExists.Rows.Count > 0)
                {
                    string nameCol = _language == 0 ? "aname" : "ename";
                    // The name column follows the language, and ISNULL falls back to aname when
                    // the localized name is NULL. An is_active value of 1, true or NULL counts as
                    // active.
                    var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, aname) AS sub_name FROM subsidiaries WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') ORDER BY {nameCol}");
                    foreach (DataRow row in dt.Rows)
                        subs.Add(new LookupOption()
                        {
                            Id = row["code"]?.ToString()?.Trim() ?? "",
                            Name = row["sub_name"]?.ToString()?.Trim() ?? ""
                        });
                    // The All row is subtracted before comparing. Two active subsidiaries give 3 -
                    // 1 = 2, which is more than 1, so the filter shows. A single subsidiary gives
                    // 1 and keeps it hidden.
                    _hasMultipleSubs = subs.Count - 1 > 1;
                }

                cmbSubsidiary.ItemsSource = subs;
                cmbSubsidiary.DisplayMemberPath = "Name";
                cmbSubsidiary.SelectedValuePath = "Id";
                cmbSubsidiary.SelectedIndex = 0;
                // Label, combo, spacer and grid column are toggled together, so a hidden filter
                // leaves no gap and no empty column.
                Visibility vis = _hasMultipleSubs ? Visibility.Visible : Visibility.Collapsed;
                lblFilterSubsidiary.Visibility = vis;
                cmbSubsidiary.Visibility = vis;
                subSpacer.Visibility = vis;
                colSubsidiary.Visibility = vis;
            }
            catch { _hasMultipleSubs = false; lblFilterSubsidiary.Visibility = Visibility.Collapsed; cmbSubsidiary.Visibility = Visibility.Collapsed; subSpacer.Visibility = Visibility.Collapsed; colSubsidiary.Visibility = Visibility.Collapsed; }
        }

        private void CmbSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string val = cmbSubsidiary.SelectedValue as string;
            // A non-string value, such as null while the combo has no selection, keeps the
            // previous filter.
            if (val != null)
                _filterSubsidiaryId = val;
            // Departments depend on the chosen subsidiary, so their list is rebuilt before the
            // grid reloads. LoadFilters also resets the department and status combos to All.
            if (_isLoaded) { LoadFilters(); LoadData(); }
        }

        // ===== Overtime Type Multipliers =====
        private void LoadOvertimeMultipliers()
        {
            // The built-in defaults are written first, so the four standard types have values even
            // when overtime_rules is missing, empty or fails. Rule rows then overwrite matching
            // types and can add new ones.
            _otMultipliers.Clear();
            _otMultipliers["Normal"] = 1.5m;
            _otMultipliers["Holiday"] = 2.0m;
            _otMultipliers["Night"] = 1.5m;
            _otMultipliers["Emergency"] = 2.5m;
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT ot_type, multiplier FROM overtime_rules 
                       WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') ");
                foreach (DataRow row in dt.Rows)
                {
                    string type = row["ot_type"]?.ToString()?.Trim() ?? "";
                    // Rows with a blank type or a NULL multiplier are skipped, so that type keeps
                    // its default. A multiplier that cannot be converted throws, and the catch
                    // stops reading the remaining rows.
                    if (!string.IsNullOrEmpty(type) && row["multiplier"] != DBNull.Value)
                        _otMultipliers[type] = Convert.ToDecimal(row["multiplier"]);
                }
            }
            catch { }
        }

        private void ResolveMultiplier(OvertimeItem item)
        {
            // Called through the resolver installed in the constructor. A type with no entry
            // leaves whatever multiplier the item already carries.
            if (_otMultipliers.TryGetValue(item.OTType, out decimal mult))
                item.Multiplier = mult;
        }

        // ===== OT Rate Configuration (from settings) =====
        private void LoadOTRateConfig()
        {
            try
            {
                // Only the first regional_settings row is read. A NULL method counts as calculated
                // and a NULL rate as 0.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT TOP 1 
                        ISNULL(ot_rate_method, 'calculated') AS method,
                        ISNULL(ot_fixed_rate, 0) AS rate
                    FROM regional_settings 
                    ");
                if (dt.Rows.Count > 0)
                {
                    string method = dt.Rows[0]["method"]?.ToString()?.Trim().ToLower() ?? "calculated";
                    // After trimming and lowercasing, any text other than fixed, including an
                    // empty one, selects Calculated. If converting the rate on the next line
                    // throws, the mode just set is kept and the rate keeps its earlier value.
                    _otRateMode = (method == "fixed") ? OTRateMode.Fixed : OTRateMode.Calculated;
                    _otFixedRate = Convert.ToDecimal(dt.Rows[0]["rate"]);
                }
            }
            catch { }
        }

        // ===== حساب معدل ساعة الموظف =====
        //
        // 1) معدّل الموظف الفردي (hourly_rate) له الأولوية دائماً.
        // 2) في وضع المعدّل الثابت تُستخدم قيمة الإعدادات (ot_fixed_rate) إن كانت أكبر من صفر.
        // 3) وإلا يُحتسب المعدّل من الراتب الأساسي وساعات الوردية.
        private decimal GetEmployeeHourlyRate(string empCode)
        {
            // An empty code returns 0 without a query. A rate of 0 means no rate was found, and
            // BtnApprove_Click refuses to approve such a record.
            if (string.IsNullOrEmpty(empCode)) return 0m;
            try
            {
                // hourly_rate is optional on employees. Without the column the expression becomes
                // the literal 0, so step (1) never applies.
                bool hasHourlyRateCol = DatabaseHelper.ExecuteQuery(
                    "SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'employees' AND COLUMN_NAME = 'hourly_rate'").Rows.Count > 0;
                string rateExpr = hasHourlyRateCol ? "ISNULL(e.hourly_rate, 0)" : "0";

                // The LEFT JOIN keeps employees who have no shift. Their start and end times come
                // back NULL and the 8-hour default is used.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT 
                        {rateExpr} AS emp_rate,
                        ISNULL(e.basic_salary, 0) AS basic_salary,
                        ws.start_time, ws.end_time,
                        ISNULL(ws.break_duration_min, 0) AS break_min
                    FROM employees e
                    LEFT JOIN work_shifts ws ON e.shift_id = ws.code
                    WHERE e.emp_code = '{DatabaseHelper.SafeString(empCode)}'");

                // When no employee matches, control falls through to return 0, even in Fixed mode,
                // because the fixed-rate step sits inside this block.
                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];

                    // (1) معدّل الموظف الفردي أولاً.
                    decimal empRate = Convert.ToDecimal(row["emp_rate"]);
                    // A stored individual rate above 0 wins over both the fixed setting and the
                    // salary calculation.
                    if (empRate > 0) return empRate;

                    // (2) المعدّل الثابت من الإعدادات إن وُجد.
                    if (_otRateMode == OTRateMode.Fixed && _otFixedRate > 0)
                        return _otFixedRate;

                    // (3) الاحتساب من بيانات الموظف.
                    decimal basicSalary = Convert.ToDecimal(row["basic_salary"]);
                    // A zero or negative salary returns 0, so the method never produces a negative
                    // rate or divides a missing salary.
                    if (basicSalary <= 0) return 0m;

                    decimal shiftHours = 8m;
                    // Shift length is end minus start, and an overnight shift wraps by adding 24
                    // hours. For example, 22:00 to 06:00 gives -16 h, which becomes 8 h; with a
                    // 60-minute break the net length is 7 h.
                    if (row["start_time"] != DBNull.Value && row["end_time"] != DBNull.Value)
                    {
                        TimeSpan start = (TimeSpan)row["start_time"];
                        TimeSpan end = (TimeSpan)row["end_time"];
                        TimeSpan dur = end - start;
                        if (dur.TotalHours < 0) dur = dur.Add(TimeSpan.FromHours(24));
                        decimal grossHours = (decimal)dur.TotalHours;
                        int breakMin = Convert.ToInt32(row["break_min"]);
                        decimal netHours = grossHours - ((decimal)breakMin / 60m);
                        // If the break is as long as the shift or longer, the gross length is used
                        // instead, so the divisor does not become zero or negative.
                        shiftHours = netHours > 0 ? netHours : grossHours;
                    }
                    shiftHours = StandardHours.Apply(shiftHours);
                    // Daily pay is the salary over a 30-day month, divided by the shift hours and
                    // rounded to 4 places. For example, a salary of 3000 gives 100 per day, and if
                    // the hours stay at 8 that is 12.5 per hour.
                    return Math.Round(basicSalary / 30m / shiftHours, 4);
                }
            }
            catch 
            {
                // في حال فشل الاستعلام: القيمة الثابتة إن وُجدت، وإلا صفر.
                if (_otRateMode == OTRateMode.Fixed && _otFixedRate > 0) 
                    return _otFixedRate;
            }
            // Reached when no employee row matches, or when the query fails outside Fixed mode.
            return 0m;
        }

        private void LoadFilters()
        {
            try
            {
                var departs = new List<LookupOption>();
                // Department Id 0 stands for all departments. LoadData adds a department condition
                // only for Ids above 0.
                departs.Add(new LookupOption() { Id = 0, Name = _language == 0 ? "— الكل —" : "— All —" });

                string dnameCol = _language == 0 ? "aname" : "ename";
                // Only departments with is_active = 1 are listed. NULL or text flags are not
                // treated as active here.
                string depQuery = $"SELECT code, {dnameCol} AS dname FROM departments WHERE is_active = 1 ";
                // With a subsidiary chosen and a subsidiary_id column present, the list holds that
                // subsidiary's departments plus those whose subsidiary is NULL.
                if (_filterSubsidiaryId != "")
                {
                    var dtSubCol = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='departments' AND COLUMN_NAME='subsidiary_id'");
                    if (dtSubCol.Rows.Count > 0)
                        depQuery += $" AND (subsidiary_id = '{DatabaseHelper.SafeString(_filterSubsidiaryId)}' OR subsidiary_id IS NULL)";
                }
                depQuery += $" ORDER BY {dnameCol}";

                var dt = DatabaseHelper.ExecuteQuery(depQuery);
                // Codes are converted to int. A non-numeric code throws, the catch skips the rest,
                // and the department combo keeps its earlier list.
                foreach (DataRow row in dt.Rows)
                    departs.Add(new LookupOption() { Id = Convert.ToInt32(row["code"]), Name = row["dname"]?.ToString()?.Trim() ?? "" });
                cmbDepartment.ItemsSource = departs;
                cmbDepartment.DisplayMemberPath = "Name";
                cmbDepartment.SelectedValuePath = "Id";
                cmbDepartment.SelectedIndex = 0;
            }
            catch { }

            // The status list is built outside the try, so it is filled even when the department
            // query fails. The Ids are the status strings stored in the table, and the empty Id
            // means no status filter.
            var statuses = new List<LookupOption>
            {
                new LookupOption() { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" },
                new LookupOption() { Id = "Pending", Name = _language == 0 ? "⏳ قيد الانتظار" : "⏳ Pending" },
                new LookupOption() { Id = "Approved", Name = _language == 0 ? "✅ معتمد" : "✅ Approved" },
                new LookupOption() { Id = "Rejected", Name = _language == 0 ? "❌ مرفوض" : "❌ Rejected" },
            };
            cmbStatus.ItemsSource = statuses;
            cmbStatus.DisplayMemberPath = "Name";
            cmbStatus.SelectedValuePath = "Id";
            cmbStatus.SelectedIndex = 0;
        }

        /// Fills the searchable project popup with every non-deleted project,
        /// below an "All projects" row at the top.
        private void LoadProjectFilter()
        {
            try
            {
                string pnameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL(NULLIF({pnameCol}, ''), aname) AS pname FROM projects" +
                    " WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') ORDER BY pname");
                // With no projects, the popup and panel are left unchanged, so the panel keeps the
                // visibility set in markup.
                if (dt.Rows.Count == 0) return;

                // Reset backing store with the new dataset (clears earlier items).
                searchProject.Language = _language;
                searchProject.ApplyTheme(_isDarkMode);
                // The search control is cleared before adding rows, so a reload does not duplicate
                // projects.
                searchProject.Clear();
                searchProject.AddItem(AllProjectsText, "");
                foreach (DataRow row in dt.Rows)
                {
                    string code = row["code"]?.ToString()?.Trim() ?? "";
                    string name = row["pname"]?.ToString()?.Trim() ?? "";
                    // The display text is "code — name" unless the name is empty or equals the
                    // code, in which case only the code is shown. For example, code P01 with name
                    // Tower shows as "P01 — Tower".
                    if (string.IsNullOrEmpty(name) || name == code) name = code;
                    else name = $"{code} — {name}";
                    searchProject.AddItem(name, code);     // display text, code as key
                }

                // Every rebuild resets the selection to all projects.
                _filterProject = "";
                txtProjectFilter.Text = AllProjectsText;
                pnlFilterProject.Visibility = Visibility.Visible;
            }
            catch { }
        }

        /// Project filter as an SQL fragment. Empty project ⇒ no filter applied.
        private string ProjectFilterSql()
        {
            // An empty project code adds nothing to the query.
            if (_filterProject.Length == 0) return "";
            string safe = DatabaseHelper.SafeString(_filterProject);
            // The fragment uses the aliases ot and e, so it only works inside LoadData's query.
            // The entry's project is the first non-NULL of three lookups; when none finds one, the
            // value is the empty string, which never equals a chosen code, so the entry is
            // excluded. The attendance lookup matches the same employee and calendar day and
            // ignores locations without a project. The assignment lookup takes the latest-starting
            // assignment active on that date, where a NULL start or end counts as open.
            return $@"
                AND N'{safe}' = COALESCE(
                    (SELECT TOP 1 wl.project_code FROM daily_attendance da
                        JOIN work_locations wl ON CONVERT(NVARCHAR(50), wl.code) = CONVERT(NVARCHAR(50), da.check_in_location_id)
                      WHERE da.emp_id = ot.emp_id
                        AND CAST(da.attendance_date AS DATE) = CAST(ot.ot_date AS DATE)
                        AND ISNULL(wl.project_code, '') <> ''),
                    (SELECT TOP 1 pa.project_code FROM project_manpower_assign pa
                      WHERE pa.emp_code = ot.emp_id
                        AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')
                        AND (pa.start_date IS NULL OR CAST(pa.start_date AS DATE) <= CAST(ot.ot_date AS DATE))
                        AND (pa.end_date IS NULL OR CAST(pa.end_date AS DATE) >= CAST(ot.ot_date AS DATE))
                      ORDER BY pa.start_date DESC),
                    (SELECT TOP 1 wl2.project_code FROM work_locations wl2
                      WHERE CONVERT(NVARCHAR(50), wl2.code) = CONVERT(NVARCHAR(50), e.work_location_id) AND ISNULL(wl2.project_code, '') <> ''),
                    '')";
        }

        private void ProjectFilter_Click(object s, MouseButtonEventArgs e)
        {
            // Opening the popup and the search control together. The control's selected and closed
            // events shut the popup again.
            popupProjectSearch.IsOpen = true;
            searchProject.Open();
        }

        private void SearchProject_SearchClosed(object s, EventArgs e)
        {
            popupProjectSearch.IsOpen = false;
        }

        private void SearchProject_ItemSelected(object s, Work_Hub.Controls.SearchItemSelectedEventArgs e)
        {
            // The popup closes on every selection, including a repeat of the current one.
            popupProjectSearch.IsOpen = false;
            // The "All projects" row has an empty key → no project filter.
            _filterProject = e.Code ?? "";
            // A non-empty selection shows the selected row's display name, while an empty one
            // shows the fixed all-projects text.
            txtProjectFilter.Text = _filterProject.Length == 0 ? AllProjectsText : e.Name;
            if (_isLoaded) LoadData();
        }

        // ===== LoadData =====
        private void LoadData()
        {
            // The collection is cleared first. An invalid date range or a query error therefore
            // leaves the grid empty with the message in the status bar, while the record count and
            // summary cards keep their previous values.
            _items.Clear();
            try
            {
                string empNameCol = _language == 0 ? "aname" : "ename";
                string empPrefix = _language == 0 ? "ar" : "en";

                // التاريخ "من/إلى" — مع قيم افتراضية إن لم يُحدَّد
                DateTime dateFrom = dpDateFrom.SelectedDate != default(DateTime) ? dpDateFrom.SelectedDate : DateTime.Today.AddDays(-30);
                DateTime dateTo = dpDateTo.SelectedDate != default(DateTime) ? dpDateTo.SelectedDate : DateTime.Today;
                // A reversed range stops before any query runs.
                if (dateFrom > dateTo)
                {
                    UpdateStatus(_language == 0 ? "تاريخ 'من' أكبر من تاريخ 'إلى'" : "'From' date is after 'To' date", false);
                    return;
                }
                // The invariant yyyy-MM-dd format keeps the SQL date literals independent of the
                // user's culture.
                string fromStr = dateFrom.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                string toStr = dateTo.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                // The All row's Id 0 and a null selection both become 0, which means no department
                // filter.
                int? filterDept = cmbDepartment.SelectedValue as int?;
                int filterDeptVal = filterDept ?? 0;
                string filterStatus = cmbStatus.SelectedValue?.ToString() ?? "";

                // Both the employees.subsidiary_id column and the subsidiaries table must exist
                // before the subsidiary columns and join are added. Otherwise NULL and ''
                // placeholders keep the same column names, so the row reader below works in both
                // cases.
                bool hasSubCol = false;
                try
                {
                    var dtCol = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='subsidiary_id'");
                    var dtSub = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='subsidiaries'");
                    hasSubCol = dtCol.Rows.Count > 0 && dtSub.Rows.Count > 0;
                }
                catch { }

                string subSelect = hasSubCol
                    ? ", e.subsidiary_id, ISNULL(sub." + empNameCol + ", ISNULL(sub.aname, '')) AS subsidiary_name"
                    : ", NULL AS subsidiary_id, '' AS subsidiary_name";
                string subJoin = hasSubCol
                    ? "LEFT JOIN subsidiaries sub ON e.subsidiary_id = sub.code"
                    : "";

                // The LEFT JOINs keep overtime rows whose employee or department is missing; their
                // code, name and department come back NULL or empty. BETWEEN includes both ends of
                // the range.
                string sql = $@"SELECT ot.Id, ot.ot_code, ot.emp_id, ot.ot_date, 
                       ot.start_time, ot.end_time, ot.total_hours, 
                       ot.ot_type, ot.multiplier, ot.hourly_rate, ot.ot_amount,
                       ot.status, ot.approved_by, ot.approval_date,
                       ot.applied_to_payroll, ot.payroll_month,
                       ot.reason, ot.notes, ot.company_id,
                       e.emp_code, 
                       ISNULL(e.full_name_{empPrefix}, e.full_name_en) AS emp_name,
                       ISNULL(dp.{(_language == 0 ? "aname" : "ename")}, '') AS dept_name
                       {subSelect}
                FROM {TABLE_NAME} ot
                LEFT JOIN employees e ON ot.emp_id = e.emp_code 
                LEFT JOIN departments dp ON e.dept_id = dp.code
                {subJoin}
                WHERE ot.ot_date BETWEEN '{fromStr}' AND '{toStr}'";

                // The subsidiary condition applies only when the columns exist. Without them, a
                // selected subsidiary has no effect.
                if (_filterSubsidiaryId != "" && hasSubCol)
                    sql += $" AND e.subsidiary_id = '{DatabaseHelper.SafeString(_filterSubsidiaryId)}'";
                if (filterDeptVal > 0)
                    sql += $" AND e.dept_id = {filterDeptVal}";
                if (!string.IsNullOrEmpty(filterStatus))
                    sql += $" AND ot.status = N'{DatabaseHelper.SafeString(filterStatus)}'";

                // Project filter — see ProjectFilterSql().
                sql += ProjectFilterSql();
                // Newest dates come first, then rows are ordered by employee code within a day.
                sql += " ORDER BY ot.ot_date DESC, e.emp_code";

                var dt = DatabaseHelper.ExecuteQuery(sql);

                foreach (DataRow row in dt.Rows)
                {
                    var item = new OvertimeItem
                    {
                        DbId = Convert.ToInt32(row["Id"]),
                        OTCode = row["ot_code"]?.ToString()?.Trim() ?? "",
                        EmpId = row["emp_id"]?.ToString()?.Trim() ?? "",
                        EmpCode = row["emp_code"]?.ToString()?.Trim() ?? "",
                        EmpName = row["emp_name"]?.ToString()?.Trim() ?? "",
                        DeptName = row["dept_name"]?.ToString()?.Trim() ?? "",
                        SubsidiaryId = row["subsidiary_id"] != DBNull.Value ? row["subsidiary_id"].ToString()?.Trim() : null,
                        SubsidiaryName = row["subsidiary_name"]?.ToString()?.Trim() ?? "",
                        OTDate = row["ot_date"] != DBNull.Value ? Convert.ToDateTime(row["ot_date"]) : DateTime.Today,
                        StartTime = row["start_time"] != DBNull.Value ? (TimeSpan?)(row["start_time"] is TimeSpan st ? st : Convert.ToDateTime(row["start_time"]).TimeOfDay) : null,
                        EndTime = row["end_time"] != DBNull.Value ? (TimeSpan?)(row["end_time"] is TimeSpan et ? et : Convert.ToDateTime(row["end_time"]).TimeOfDay) : null,
                        OTType = row["ot_type"]?.ToString()?.Trim() ?? "Normal",
                        HourlyRate = row["hourly_rate"] != DBNull.Value ? Convert.ToDecimal(row["hourly_rate"]) : 0,
                        Status = row["status"]?.ToString()?.Trim() ?? "Pending",
                        ApprovedBy = row["approved_by"] != DBNull.Value ? Convert.ToInt32(row["approved_by"]) : 0,
                        ApprovalDate = row["approval_date"] != DBNull.Value ? (DateTime?)Convert.ToDateTime(row["approval_date"]) : null,
                        AppliedToPayroll = row["applied_to_payroll"] != DBNull.Value && Convert.ToBoolean(row["applied_to_payroll"]),
                        PayrollMonth = row["payroll_month"] != DBNull.Value ? (DateTime?)Convert.ToDateTime(row["payroll_month"]) : null,
                        Reason = row["reason"]?.ToString()?.Trim() ?? "",
                        Notes = row["notes"]?.ToString()?.Trim() ?? "",
                        CompanyId = row["company_id"] != DBNull.Value ? Convert.ToInt32(row["company_id"]) : 0
                    };

                    // A stored multiplier is kept. Only a NULL one is resolved from
                    // _otMultipliers, with 1.5 for types that have no entry.
                    item.Multiplier = row["multiplier"] != DBNull.Value ? Convert.ToDecimal(row["multiplier"]) :
                        _otMultipliers.GetValueOrDefault(item.OTType, 1.5m);

                    // Hours and amount come straight from the stored columns. LoadData does not
                    // recompute them; SaveItem does.
                    item.TotalHours = row["total_hours"] != DBNull.Value ? Convert.ToDecimal(row["total_hours"]) : 0;
                    item.OTAmount = row["ot_amount"] != DBNull.Value ? Convert.ToDecimal(row["ot_amount"]) : 0;

                    _items.Add(item);
                }

                UpdateRecordsCount();
                UpdateSummaryCards();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ===== SaveItem =====
        private void SaveItem(OvertimeItem item)
        {
            // A row without an employee is never written.
            if (string.IsNullOrEmpty(item.EmpId)) return;

            // For existing rows the status is read again from the database, so a record approved
            // since the grid loaded is refused and the grid is reloaded. If that lookup throws,
            // the save goes on, and the UPDATE's status condition still leaves approved rows
            // untouched.
            if (item.DbId > 0)
            {
                try
                {
                    var dt = DatabaseHelper.ExecuteQuery($"SELECT status FROM {TABLE_NAME} WHERE ot_code = N'{DatabaseHelper.SafeString(item.OTCode)}'");
                    if (dt.Rows.Count > 0)
                    {
                        string curStatus = dt.Rows[0]["status"]?.ToString() ?? "";
                        if (curStatus == "Approved")
                        {
                            msgs.Show(_language == 0 ? 
                                "لا يمكن تعديل سجل معتمد. يرجى إعادته إلى قيد الانتظار أولاً." : 
                                "Cannot edit approved record. Revert to Pending first.");
                            LoadData();
                            return;
                        }
                    }
                }
                catch { }
            }

            try
            {
                // Hours are recomputed only when both times are set; otherwise the entered
                // TotalHours stays. An end time before the start wraps past midnight: 20:00 to
                // 01:30 gives -18.5 h, plus 24, which is 5.5 h.
                if (item.StartTime.HasValue && item.EndTime.HasValue)
                {
                    var diff = item.EndTime.Value - item.StartTime.Value;
                    if (diff.TotalHours < 0) diff = diff.Add(TimeSpan.FromHours(24));
                    item.TotalHours = Math.Round((decimal)diff.TotalHours, 2);
                }

                // تحديد المعدل من إعدادات الراتب
                if (item.HourlyRate == 0)
                    item.HourlyRate = GetEmployeeHourlyRate(item.EmpId);

                // Any OTType found in _otMultipliers overwrites the row's multiplier, so a stored
                // or hand-edited value holds only for types without a rule.
                if (_otMultipliers.TryGetValue(item.OTType, out decimal mult))
                    item.Multiplier = mult;

                // The amount is hours × multiplier × rate, rounded to 2 places. For example, 3
                // hours at 1.5 and 12.5 per hour gives 56.25.
                item.OTAmount = Math.Round(item.TotalHours * item.Multiplier * item.HourlyRate, 2);

            // The old row is read before writing so that TrackUpdate receives both the previous
            // and the new values. When OTCode is empty, GetExisting returns null and the change is
            // tracked as an insert.
            var existing = GetExisting(item.OTCode);
            bool existed = existing != null;

            // Times are written as hh:mm:ss literals, or as NULL when not set.
            string start1 = item.StartTime.HasValue ? $"'{item.StartTime.Value.ToString(@"hh\:mm\:ss")}'" : "NULL";
            string end1 = item.EndTime.HasValue ? $"'{item.EndTime.Value.ToString(@"hh\:mm\:ss")}'" : "NULL";

            // DbId decides between update and insert: above 0 updates by ot_code, anything else
            // inserts.
            if (item.DbId > 0)
            {
                // The WHERE clause repeats the approved check in SQL, so a record approved after
                // the status lookup above is not overwritten; such an update matches no rows.
                // company_id, created fields and applied_to_payroll are not written by this
                // update.
                string sql = $@"UPDATE {TABLE_NAME} SET
                        emp_id = '{DatabaseHelper.SafeString(item.EmpId)}',
                        ot_date = '{item.OTDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}',
                        start_time = {start1}, end_time = {end1},
                        total_hours = {item.TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        ot_type = N'{DatabaseHelper.SafeString(item.OTType)}',
                        multiplier = {item.Multiplier.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        hourly_rate = {item.HourlyRate.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        ot_amount = {item.OTAmount.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        status = N'{DatabaseHelper.SafeString(item.Status)}',
                        approved_by = {item.ApprovedBy},
                        approval_date = {(item.ApprovalDate.HasValue ? $"'{item.ApprovalDate.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)}'" : "NULL")},
                        reason = N'{DatabaseHelper.SafeString(item.Reason)}',
                        notes = N'{DatabaseHelper.SafeString(item.Notes)}'
                    WHERE ot_code = N'{DatabaseHelper.SafeString(item.OTCode)}' AND status <> 'Approved'";
                DatabaseHelper.ExecuteNonQuery(sql);
            }
            else
            {
                // توليد الكود داخل معاملة قفل الجدول لمنع التكرار عند الاستخدام المتزامن.
                string sql = $@"
BEGIN TRY
    BEGIN TRAN;
    DECLARE @maxCode INT = (SELECT ISNULL(MAX(TRY_CAST(REPLACE(ot_code,'OT-','') AS INT)),0) FROM {TABLE_NAME} WITH (TABLOCKX, HOLDLOCK));
    DECLARE @newCode NVARCHAR(20) = CONCAT('OT-', RIGHT('00000' + CAST((@maxCode + 1) AS NVARCHAR), 5));
    
    INSERT INTO {TABLE_NAME}
        (ot_code, emp_id, ot_date, start_time, end_time, total_hours,
         ot_type, multiplier, hourly_rate, ot_amount,
         status, approved_by, approval_date, reason, notes,
         company_id, created_by, created_date, Iding, pc_nm)
    VALUES (
        @newCode, '{DatabaseHelper.SafeString(item.EmpId)}', 
        '{item.OTDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}', {start1}, {end1},
        {item.TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture)},
        N'{DatabaseHelper.SafeString(item.OTType)}',
        {item.Multiplier.ToString(System.Globalization.CultureInfo.InvariantCulture)},
        {item.HourlyRate.ToString(System.Globalization.CultureInfo.InvariantCulture)},
        {item.OTAmount.ToString(System.Globalization.CultureInfo.InvariantCulture)},
        N'{DatabaseHelper.SafeString(item.Status)}',
        {item.ApprovedBy},
        {(item.ApprovalDate.HasValue ? $"'{item.ApprovalDate.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)}'" : "NULL")},
        N'{DatabaseHelper.SafeString(item.Reason)}',
        N'{DatabaseHelper.SafeString(item.Notes)}',
        {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{DatabaseHelper.SafeString(Environment.MachineName)}'
    );
    
    SELECT @newCode AS ot_code, SCOPE_IDENTITY() AS new_id;
    COMMIT TRAN;
END TRY
BEGIN CATCH
    IF @@TRANCOUNT > 0 ROLLBACK TRAN;
    THROW;
END CATCH";

                // The batch returns the new code and its identity value. SCOPE_IDENTITY refers
                // only to this insert.
                var dt = DatabaseHelper.ExecuteQuery(sql);
                if (dt.Rows.Count > 0)
                {
                    // The item takes the generated code and id, so the next save of the same row
                    // goes through the update branch.
                    item.OTCode = dt.Rows[0]["ot_code"]?.ToString() ?? "";
                    item.DbId = Convert.ToInt32(dt.Rows[0]["new_id"]);
                }
            }

            // Sync tracking and the status refresh run only after a successful write. Any
            // exception above skips them and shows the error message instead.
            var otData = BuildSync(item);
            if (_syncService != null)
            {
                if (existed) _syncService.TrackUpdate(TABLE_NAME, item.DbId, existing, otData);
                else _syncService.TrackInsert(TABLE_NAME, item.DbId, otData);
            }
            // SaveItem never adds or removes rows in _items, so only the summary cards are
            // refreshed, not the record count.
            UpdateSummaryCards();
            UpdateStatus(_language == 0 ? "تم الحفظ" : "Saved", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Builds the snapshot sent to SyncService, stamped with the current company. Null times
        /// and a null approval date become empty strings, and dates use the same invariant formats
        /// as the SQL literals.
        /// </summary>
        private dynamic BuildSync(OvertimeItem i) => new
        {
            company_id = App.CompanyId, ot_code = i.OTCode, emp_id = i.EmpId,
            ot_date = i.OTDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
            start_time = i.StartTime?.ToString(@"hh\:mm\:ss") ?? "",
            end_time = i.EndTime?.ToString(@"hh\:mm\:ss") ?? "",
            total_hours = i.TotalHours, ot_type = i.OTType,
            multiplier = i.Multiplier, hourly_rate = i.HourlyRate,
            ot_amount = i.OTAmount, status = i.Status,
            approved_by = i.ApprovedBy,
            approval_date = i.ApprovalDate?.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) ?? "",
            applied_to_payroll = i.AppliedToPayroll,
            reason = i.Reason, notes = i.Notes
        };

        // ===== Delete =====
        private void DeleteItem(OvertimeItem item)
        {
            // An unsaved row (DbId 0) is ignored and stays in the grid.
            if (item.DbId == 0) return;

            // This check uses the in-memory status. The DELETE's own status condition also guards
            // against a record approved in the meantime.
            if (item.Status == "Approved")
            {
                msgs.Show(_language == 0 ? 
                    "لا يمكن حذف سجل معتمد. يرجى إعادته إلى قيد الانتظار أولاً." : 
                    "Cannot delete approved record. Revert to Pending first.");
                return;
            }

            if (msk_ask.Show(_language == 0 ? "هل تريد حذف هذا السجل؟" : "Delete this record?"))
            {
                try
                {
                    // The row is fetched first, both to confirm that it still exists and to give
                    // its old values to TrackDelete.
                    var existing = GetExisting(item.OTCode);
                    if (existing == null) { msgs.Show(_language == 0 ? "السجل غير موجود" : "Not found"); return; }

                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM {TABLE_NAME} WHERE ot_code = N'{DatabaseHelper.SafeString(item.OTCode)}' AND status <> 'Approved'");
                    _syncService?.TrackDelete(TABLE_NAME, item.DbId, existing);
                    // The item is removed locally without a reload, so the other rows keep their
                    // current state.
                    _items.Remove(item);
                    UpdateRecordsCount(); UpdateSummaryCards();
                    UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        /// <summary>
        /// Returns an anonymous snapshot of some columns for sync tracking. It returns null for an
        /// empty code, for no match, or when the query fails. NULL numbers become 0 and NULL text
        /// becomes an empty string.
        /// </summary>
        private object GetExisting(string otCode)
        {
            if (string.IsNullOrEmpty(otCode)) return null;
            try
            {
                var dt = DatabaseHelper.ExecuteQuery($"SELECT Id, ot_code, emp_id, total_hours, ot_type, multiplier, ot_amount, status, reason FROM {TABLE_NAME} WHERE ot_code = N'{DatabaseHelper.SafeString(otCode)}'");
                if (dt.Rows.Count > 0)
                {
                    var r = dt.Rows[0];
                    return new { ot_code = r["ot_code"]?.ToString() ?? "", emp_id = r["emp_id"]?.ToString() ?? "", total_hours = r["total_hours"] != DBNull.Value ? Convert.ToDecimal(r["total_hours"]) : 0, ot_type = r["ot_type"]?.ToString() ?? "", multiplier = r["multiplier"] != DBNull.Value ? Convert.ToDecimal(r["multiplier"]) : 0, ot_amount = r["ot_amount"] != DBNull.Value ? Convert.ToDecimal(r["ot_amount"]) : 0, status = r["status"]?.ToString() ?? "", reason = r["reason"]?.ToString() ?? "" };
                }
            }
            catch { }
            return null;
        }

        // ===== Approve/Reject =====
        private void BtnApprove_Click(object s, RoutedEventArgs e)
        {
            // When the overtime approval workflow is enabled, approval goes through that
            // workflow; this button serves only the non-workflow path.
            if (Work_Hub.Services.ApprovalFlow.Enabled("Overtime"))
            {
                msgs.Show(_language == 0
                    ? "اعتماد الإضافي يتم عبر «كشوف الإضافي للاعتماد» (سير الموافقات مفعّل)."
                    : "Overtime is approved through «Overtime Batches» (approval workflow is on).");
                return;
            }
            // Approval works on the selected row, not on the current cell.
            var item = dgItems.SelectedItem as OvertimeItem;
            if (item == null) { msgs.Show(_language == 0 ? "يرجى اختيار سجل" : "Select a record"); return; }
            if (item.Status == "Approved") { msgs.Show(_language == 0 ? "معتمد مسبقاً" : "Already approved"); return; }
            // Approval needs both positive hours and a positive hourly rate.
            if (item.TotalHours <= 0)
            {
                msgs.Show(_language == 0 ? "لا يمكن اعتماد سجل بدون ساعات" : "Cannot approve record with zero hours");
                return;
            }
            if (item.HourlyRate <= 0)
            {
                msgs.Show(_language == 0 ? 
                    "معدل الساعة غير محدد. يرجى تحديث بيانات الموظف أو الإعدادات." : 
                    "Hourly rate not set. Update employee data or settings.");
                return;
            }
            if (msk_ask.Show(_language == 0 ? 
                $"اعتماد العمل الإضافي لـ {item.EmpName}؟\nالمبلغ: {item.OTAmount:F2}\n⚠ بعد الاعتماد لن يمكن تعديل السجل." : 
                $"Approve OT for {item.EmpName}?\nAmount: {item.OTAmount:F2}\n⚠ Cannot edit after approval."))
            {
                // The fields are set on the item before SaveItem runs. The database status is not
                // yet Approved, so the update goes through, and SaveItem recomputes hours, rate
                // and amount in the same write. After that the record is read-only everywhere on
                // this page.
                item.Status = "Approved"; item.ApprovedBy = App.UserCode; item.ApprovalDate = DateTime.Now;
                // Items.Refresh redraws the rows so the new status display shows.
                SaveItem(item); dgItems.Items.Refresh();
            }
        }

        private void BtnReject_Click(object s, RoutedEventArgs e)
        {
            // Same single-approval-path rule as Approve (see BtnApprove_Click).
            if (Work_Hub.Services.ApprovalFlow.Enabled("Overtime"))
            {
                msgs.Show(_language == 0
                    ? "اعتماد الإضافي يتم عبر «كشوف الإضافي للاعتماد» (سير الموافقات مفعّل)."
                    : "Overtime is approved through «Overtime Batches» (approval workflow is on).");
                return;
            }
            var item = dgItems.SelectedItem as OvertimeItem;
            if (item == null) { msgs.Show(_language == 0 ? "يرجى اختيار سجل" : "Select a record"); return; }
            // Rejecting an already rejected record is refused. Other statuses go through the same
            // save path as approval.
            if (item.Status == "Rejected") { msgs.Show(_language == 0 ? "مرفوض مسبقاً" : "Already rejected"); return; }
            if (msk_ask.Show(_language == 0 ? "رفض العمل الإضافي لـ " + item.EmpName + "؟" : "Reject OT for " + item.EmpName + "?"))
            {
                // Rejection records the user and time in the same approved_by and approval_date
                // fields used by approval. A rejected record stays editable.
                item.Status = "Rejected"; item.ApprovedBy = App.UserCode; item.ApprovalDate = DateTime.Now;
                SaveItem(item); dgItems.Items.Refresh();
            }
        }

        public void RevertToPending(OvertimeItem item)
        {
            // Only approved records can be reverted, and a record already applied to payroll is
            // refused.
            if (item.Status != "Approved") return;
            if (item.AppliedToPayroll)
            {
                msgs.Show(_language == 0 ? "لا يمكن إرجاع سجل تم تطبيقه على الرواتب" : "Cannot revert record already applied to payroll");
                return;
            }
            if (msk_ask.Show(_language == 0 ? "إرجاع السجل إلى قيد الانتظار؟" : "Revert record to Pending?"))
            {
                try
                {
                    // Unlike SaveItem's update, this one has no status condition, because it
                    // exists to change approved rows. It clears the approver and approval date,
                    // then the grid is reloaded.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE {TABLE_NAME}
                        SET status = N'Pending', approved_by = 0, approval_date = NULL
                        WHERE ot_code = N'{DatabaseHelper.SafeString(item.OTCode)}'");
                    LoadData();
                    UpdateStatus(_language == 0 ? "تم الإرجاع" : "Reverted", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        // ===== Events =====
        private void BtnNewEntry_Click(object s, RoutedEventArgs e)
        {
            // The window receives GetEmployeeHourlyRate as a delegate, so it uses the same rate
            // rules as this page. An empty code is passed here and the record's code in
            // BtnEdit_Click. The grid reloads only when the window reports that it saved.
            var win = new OvertimeNewEntryWindow(_language, "") { HourlyRateOf = GetEmployeeHourlyRate };
            win.ApplyTheme(_isDarkMode);
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
            if (win.Saved) LoadData();
        }

        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            var item = dgItems.SelectedItem as OvertimeItem;
            if (item == null) { msgs.Show(_language == 0 ? "اختر سجل للتعديل" : "Select a record to edit"); return; }

            // Approved records are refused before the window opens.
            if (item.Status == "Approved")
            {
                msgs.Show(_language == 0 ? 
                    "لا يمكن تعديل سجل معتمد. استخدم زر 'رفض' لإعادته إلى قيد الانتظار ثم عدّل." : 
                    "Cannot edit approved record. Use 'Reject' to revert to Pending, then edit.");
                return;
            }

            var win = new OvertimeNewEntryWindow(_language, item.OTCode) { HourlyRateOf = GetEmployeeHourlyRate };
            win.ApplyTheme(_isDarkMode);
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
            if (win.Saved) LoadData();
        }

        private void DgItems_BeginningEdit(object s, DataGridBeginningEditEventArgs e)
        {
            var item = e.Row.Item as OvertimeItem;
            // Cancelling here stops any edit that raises BeginningEdit on an approved row,
            // including typing, F2 and BeginEdit called from code.
            if (item != null && item.Status == "Approved")
            {
                e.Cancel = true;
                msgs.Show(_language == 0 ? 
                    "لا يمكن تعديل سجل معتمد. استخدم زر 'رفض' لإعادته إلى قيد الانتظار." : 
                    "Cannot edit approved record. Use 'Reject' to revert to Pending.");
                return;
            }

            // Once the edit has begun, find the TextBox in the current cell, focus it and
            // select its text so typing replaces the value.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Runs at Input priority, after the cell has switched to its editing template, so
                // the TextBox already exists when it is searched for.
                var cell = dgItems.CurrentCell;
                if (cell.Column != null && cell.Item != null)
                {
                    var content = cell.Column.GetCellContent(cell.Item);
                    if (content != null)
                    {
                        // The search starts from the content's parent, which covers editors nested
                        // in templates. Editors that are not a TextBox are left alone.
                        var tb = FVC<TextBox>(content.Parent);
                        if (tb != null) { tb.Focus(); tb.SelectAll(); }
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        // Fired when a cell's editing element is generated; a TextBox editor gets
        // focus and its text selected.
        private void DgItems_PreparingCellForEdit(object s, DataGridPreparingCellForEditEventArgs e)
        {
            // Deferred to Input priority so that focus and selection are applied after the current
            // edit setup has finished.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.EditingElement is TextBox tb)
                {
                    tb.Focus();
                    tb.SelectAll();   // select existing text: user can Delete/Backspace to clear, or just type to replace
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Depth-first search of the visual tree below p that returns the first descendant of type
        /// T. p itself is not tested, and null input or a tree with no match returns null.
        /// </summary>
        private T FVC<T>(DependencyObject p) where T : DependencyObject
        {
            if (p == null) return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(p); i++)
            {
                var c = VisualTreeHelper.GetChild(p, i);
                if (c is T r) return r;
                T res = FVC<T>(c);
                if (res != null) return res;
            }
            return null;
        }

        private void DgItems_MouseDoubleClick(object s, MouseButtonEventArgs e)
        {
            // Only double-clicks on a cell start editing. Approved rows get a message instead.
            if (dgItems.CurrentCell.Column != null)
            {
                var item = dgItems.CurrentItem as OvertimeItem;
                if (item != null && item.Status == "Approved")
                {
                    msgs.Show(_language == 0 ? 
                        "السجل معتمد — لا يمكن تعديله" : 
                        "Approved — cannot edit");
                    return;
                }
                if (item != null) dgItems.BeginEdit();
            }
        }

        private void DgItems_CellEditEnding(object s, DataGridCellEditEndingEventArgs e)
        {
            // Cancelled edits are not saved.
            if (e.EditAction != DataGridEditAction.Commit) return;

            // The save is deferred to Background priority so that it runs after the edited value
            // has been written back to the item. Saving directly in this handler would see the old
            // value.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.Row.Item is OvertimeItem item)
                {
                    // Approved rows are skipped here; SaveItem's own database check covers rows
                    // approved elsewhere.
                    if (item.Status != "Approved")
                        SaveItem(item);
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void DgItems_PreviewKeyDown(object s, KeyEventArgs e)
        {
            // Shift+Delete deletes the current cell's row, while plain Delete is left to the
            // editor. With no current row, the exception thrown inside DeleteItem is swallowed by
            // this catch.
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Shift)
            { try { DeleteItem(dgItems.CurrentCell.Item as OvertimeItem); e.Handled = true; } catch { } }
            else if (e.Key == Key.Enter)
            {
                // Enter is always handled, so the DataGrid's default move-down never runs.
                e.Handled = true;
                // Commit the edit, then move to the next visible editable column,
                // or to the first one on the next row.
                var cur = dgItems.CurrentCell;
                if (cur.Column == null) return;
                // The cell is committed first, then the row. The cell commit raises
                // CellEditEnding, which queues SaveItem.
                dgItems.CommitEdit(DataGridEditingUnit.Cell, true);
                dgItems.CommitEdit(DataGridEditingUnit.Row, true);

                // The row index is taken after committing, from the current item.
                int rIdx = dgItems.Items.IndexOf(dgItems.CurrentItem);
                int cIdx = dgItems.Columns.IndexOf(cur.Column);

                int nextCol = -1;
                // Read-only and hidden columns, such as a collapsed subsidiary column, are
                // skipped.
                for (int c = cIdx + 1; c < dgItems.Columns.Count; c++)
                {
                    if (!dgItems.Columns[c].IsReadOnly && dgItems.Columns[c].Visibility == Visibility.Visible) { nextCol = c; break; }
                }

                if (nextCol >= 0)
                {
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[rIdx], dgItems.Columns[nextCol]);
                    dgItems.BeginEdit();
                }
                else if (rIdx + 1 < dgItems.Items.Count)
                {
                    int firstEditable = FirstEditableCol();
                    if (firstEditable >= 0)
                    {
                        dgItems.SelectedIndex = rIdx + 1;
                        dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[rIdx + 1], dgItems.Columns[firstEditable]);
                        dgItems.ScrollIntoView(dgItems.Items[rIdx + 1]);
                        // BeginEdit is deferred until the selection change and the scroll have
                        // been processed.
                        Dispatcher.BeginInvoke(new Action(() => dgItems.BeginEdit()), System.Windows.Threading.DispatcherPriority.Input);
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 when no column is both visible and editable. In that case Enter on a row's
        /// last column stops after committing.
        /// </summary>
        private int FirstEditableCol()
        {
            for (int c = 0; c < dgItems.Columns.Count; c++)
                if (!dgItems.Columns[c].IsReadOnly && dgItems.Columns[c].Visibility == Visibility.Visible) return c;
            return -1;
        }

        private void BtnSearch_Click(object s, RoutedEventArgs e) { LoadData(); }

        /// <summary>
        /// Rules, rate settings and filters are reloaded before the data, so the refreshed rows use
        /// current multipliers and filter lists.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { LoadOvertimeMultipliers(); LoadOTRateConfig(); LoadSubsidiariesFilter(); LoadFilters(); LoadData(); }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing with no loaded rows is refused.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The report is passed through App's shared static fields. Each field is reset
                // before it is filled, so columns and headers from an earlier report do not carry
                // over.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = "";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // The subsidiary line is added only when a subsidiary is selected and the filter
                // is shown.
                if (_filterSubsidiaryId != "" && _hasMultipleSubs)
                {
                    string subName = (cmbSubsidiary.SelectedItem as LookupOption)?.Name ?? "";
                    App.rep_sub_hed1 = (_language == 0 ? "الشركة: " : "Subsidiary: ") + subName;
                }

                for (int i = 1; i <= 9; i++)
                {
                    App.rep_cols_w[i] = 0;
                }
                for (int i = 0; i <= 20; i++)
                {
                    App.ssrep_cols_w[i] = 0;
                    App.ssrep_cols_h[i] = -30;
                    App.srep_cols[i] = "";
                }
                for (int i = 0; i <= 2; i++)
                {
                    App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0;
                    App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0;
                }
                for (int i = 1; i <= 9; i++)
                {
                    App.rep_cols_h[i] = 0;
                }

                // Eight report columns are used, with the widths set next. Columns 9 to 26 are
                // given width 0.
                App.doc_orin = "2";
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 3;
                App.rep_cols_w[4] = 4; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 3;
                App.rep_cols_w[7] = 2.5; App.rep_cols_w[8] = 3;

                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colOTDate.Header?.ToString() ?? "";
                App.rep_cols[4] = _language == 0 ? "الوقت" : "Time";
                App.rep_cols[5] = colHours.Header?.ToString() ?? "";
                App.rep_cols[6] = colOTType.Header?.ToString() ?? "";
                App.rep_cols[7] = _language == 0 ? "المبلغ" : "Amount";
                App.rep_cols[8] = colApproval.Header?.ToString() ?? "";
                for (int i = 9; i <= 26; i++)
                {
                    App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0;
                }

                // Each array has one slot more than the number of items. Only indexes 0 to Count-1
                // of data1 to data8 are filled, and the remaining arrays are left empty.
                int cols = _items.Count + 1;
                App.data1 = new string[cols]; App.data2 = new string[cols]; App.data3 = new string[cols];
                App.data4 = new string[cols]; App.data5 = new string[cols]; App.data6 = new string[cols];
                App.data7 = new string[cols]; App.data8 = new string[cols]; App.data9 = new string[cols];
                App.data10 = new string[cols]; App.data11 = new string[cols]; App.data12 = new string[cols];
                App.data13 = new string[cols]; App.data14 = new string[cols]; App.data15 = new string[cols];
                App.data16 = new string[cols]; App.data17 = new string[cols]; App.data18 = new string[cols];
                App.data19 = new string[cols]; App.data20 = new string[cols]; App.data21 = new string[cols];
                App.data22 = new string[cols]; App.data23 = new string[cols]; App.data24 = new string[cols];
                App.data25 = new string[cols]; App.data26 = new string[cols];
                App.datasignature1 = new string[cols]; App.datasignature2 = new string[cols];
                App.datasignature3 = new string[cols]; App.datasignature4 = new string[cols];
                App.datasignature5 = new string[cols]; App.datasignature6 = new string[cols];
                App.datasignature7 = new string[cols]; App.datasignature8 = new string[cols];
                App.datasignature9 = new string[cols]; App.datasignature10 = new string[cols];
                App.datasignature11 = new string[cols]; App.datasignature12 = new string[cols];
                App.datasignature13 = new string[cols]; App.datasignature14 = new string[cols];
                App.datalast1 = new string[cols]; App.datalast2 = new string[cols];
                App.datalast3 = new string[cols]; App.datalast4 = new string[cols];
                App.datalast5 = new string[cols]; App.datalast6 = new string[cols];
                App.datalast7 = new string[cols]; App.datalast8 = new string[cols];
                App.datalast9 = new string[cols]; App.datalast10 = new string[cols];
                App.datalast11 = new string[cols]; App.datalast12 = new string[cols];
                App.datalast13 = new string[cols]; App.datalast14 = new string[cols];
                App.data_back_color = new System.Drawing.Color[cols];
                App.data_Fore_color = new System.Drawing.Color[cols];

                for (int i = 0; i < _items.Count; i++)
                {
                    // Column 4 joins the start and end display values with " - ". The other
                    // columns take the items' display properties one to one.
                    App.data1[i] = _items[i].EmpCode; App.data2[i] = _items[i].EmpName;
                    App.data3[i] = _items[i].OTDateDisplay; App.data4[i] = _items[i].StartTimeDisplay + " - " + _items[i].EndTimeDisplay;
                    App.data5[i] = _items[i].TotalHoursDisplay; App.data6[i] = _items[i].OTTypeDisplay;
                    App.data7[i] = _items[i].OTAmountDisplay; App.data8[i] = _items[i].StatusDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var win = new OvertimeHelpWindow(_language);
            win.ApplyTheme(_isDarkMode);
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        /// <summary>
        /// Minimizing only hides the page, so its filters and loaded rows stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the main desktop window the page closes through that window. Otherwise it
            // removes itself from a ContentControl parent.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        // ===== UI Updates =====
        private void UpdateRecordsCount() => txtRecordsCount.Text = _language == 0 ? $"{_items.Count} سجل" : $"{_items.Count} records";
        /// <summary>
        /// The totals cover only the loaded, filtered rows. Statuses other than the three named
        /// ones count toward entries but toward no status card.
        /// </summary>
        private void UpdateSummaryCards()
        {
            decimal totalHours = _items.Sum(i => i.TotalHours);
            int approved = _items.Count(i => i.Status == "Approved");
            int pending = _items.Count(i => i.Status == "Pending");
            int rejected = _items.Count(i => i.Status == "Rejected");
            txtTotalHours.Text = totalHours.ToString("F1");
            txtTotalEntries.Text = _items.Count.ToString();
            txtApproved.Text = approved.ToString(); txtPending.Text = pending.ToString(); txtRejected.Text = rejected.ToString();
        }
        private void UpdateStatus(string msg, bool ok)
        {
            // The toast is optional; if it throws, the status text and indicator are still
            // updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green marks success and red marks failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ===== Theme =====
        public void ApplyTheme(bool isDarkMode)
        {
            // Brushes are swapped in the page's resource dictionary, so elements that reference
            // these keys dynamically pick them up. Items.Refresh then redraws the rows.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["GridEditBrush"] = TB("#FFFFFF");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["GridEditBrush"] = TB("#1E293B");
            }
            dgItems.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a hex color string on every call.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new System.Windows.Media.SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // The hint reads _otMultipliers, so it shows the rule values loaded before it. The
            // fallbacks match the defaults in LoadOvertimeMultipliers, and F1 shows one decimal: a
            // Holiday rule of 3 shows as 3.0x.
            string multInfo = $"عادي={_otMultipliers.GetValueOrDefault("Normal", 1.5m):F1}x | عطلة={_otMultipliers.GetValueOrDefault("Holiday", 2.0m):F1}x | ليلي={_otMultipliers.GetValueOrDefault("Night", 1.5m):F1}x | طوارئ={_otMultipliers.GetValueOrDefault("Emergency", 2.5m):F1}x";
            if (_language == 0)
            {
                // Arabic switches the whole page to right-to-left layout.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "إدارة العمل الإضافي"; txtPageSubtitle.Text = "تسجيل وإدارة ساعات العمل الإضافي";
                lblGridTitle.Text = "سجلات العمل الإضافي"; txtStatus.Text = "جاهز";
                lblDateFrom.Text = "📅 من:"; lblDateTo.Text = "📅 إلى:";
                lblDept.Text = "🏷️ القسم:"; lblStatus.Text = "📊 الحالة:";
                lblFilterSubsidiary.Text = "🏢 الشركة:";
                lblFilterProject.Text = "🏗️ المشروع:";
                txtSearchBtn.Text = "بحث";
                txtNewEntryBtn.Text = "إدخال جديد"; txtEditBtn.Text = "تعديل";
                txtApproveBtn.Text = "اعتماد"; txtRejectBtn.Text = "رفض";
                txtRefreshBtn.Text = "تحديث"; txtPrintBtn.Text = "طباعة";
                lblTotalHours.Text = "إجمالي الساعات"; lblTotalEntries.Text = "عدد السجلات";
                lblApproved.Text = "معتمد"; lblPending.Text = "قيد الانتظار"; lblRejected.Text = "مرفوض";

                colCode.Header = "الكود"; colEmpCode.Header = "كود الموظف"; colEmpName.Header = "اسم الموظف";
                colSubsidiary.Header = "الشركة"; colDept.Header = "القسم"; colOTDate.Header = "التاريخ";
                colStartTime.Header = "من الساعة"; colEndTime.Header = "إلى الساعة";
                colHours.Header = "الساعات"; colOTType.Header = "النوع"; colRate.Header = "المعدل";
                colApproval.Header = "الاعتماد"; colReason.Header = "السبب"; colNotes.Header = "ملاحظات";

                txtHint.Text = "💡 Enter: الحقل التالي | Shift+Delete: حذف | المعتمد محمي | " + multInfo;
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Overtime Management"; txtPageSubtitle.Text = "Record and manage overtime hours";
                lblGridTitle.Text = "Overtime Records"; txtStatus.Text = "Ready";
                lblDateFrom.Text = "📅 From:"; lblDateTo.Text = "📅 To:";
                lblDept.Text = "🏷️ Dept:"; lblStatus.Text = "📊 Status:";
                lblFilterSubsidiary.Text = "🏢 Subsidiary:";
                lblFilterProject.Text = "🏗️ Project:";
                txtSearchBtn.Text = "Search";
                txtNewEntryBtn.Text = "New Entry"; txtEditBtn.Text = "Edit";
                txtApproveBtn.Text = "Approve"; txtRejectBtn.Text = "Reject";
                txtRefreshBtn.Text = "Refresh"; txtPrintBtn.Text = "Print";
                lblTotalHours.Text = "Total Hours"; lblTotalEntries.Text = "Total Entries";
                lblApproved.Text = "Approved"; lblPending.Text = "Pending"; lblRejected.Text = "Rejected";

                colCode.Header = "Code"; colEmpCode.Header = "Emp Code"; colEmpName.Header = "Employee";
                colSubsidiary.Header = "Subsidiary"; colDept.Header = "Department"; colOTDate.Header = "Date";
                colStartTime.Header = "Start"; colEndTime.Header = "End";
                colHours.Header = "Hours"; colOTType.Header = "Type"; colRate.Header = "Rate";
                colApproval.Header = "Approval"; colReason.Header = "Reason"; colNotes.Header = "Notes";

                // The English hint builds its own multiplier string with the same lookups and
                // defaults as the Arabic one.
                string multInfoEn = $"Normal={_otMultipliers.GetValueOrDefault("Normal", 1.5m):F1}x | Holiday={_otMultipliers.GetValueOrDefault("Holiday", 2.0m):F1}x | Night={_otMultipliers.GetValueOrDefault("Night", 1.5m):F1}x | Emergency={_otMultipliers.GetValueOrDefault("Emergency", 2.5m):F1}x";
                txtHint.Text = "💡 Enter: Next | Shift+Delete: Remove | Approved is protected | " + multInfoEn;
            }
        }

        private void dgItems_SelectionChanged(object sender, SelectionChangedEventArgs e) { }
    }
}
