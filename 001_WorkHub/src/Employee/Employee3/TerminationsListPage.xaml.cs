/*
 * Shows a pageable, filterable list of employee terminations and prints it as a detailed or
 * grouped report. LoadData is the single refresh path: it queries termination records together
 * with inactive employees that have no termination record, attaches each row's project from
 * manpower assignments, rebuilds the project filter, then runs ApplyFilters. The filter, paging
 * and stat-card handlers only change fields such as _statFilter, _filterProject, _currentPage and
 * _pageSize and then rerun ApplyFilters, which rebuilds _filteredData from the cached _allData
 * without querying again. Adding, editing and deleting go through a modal AddTerminationPage or
 * direct SQL and end in another LoadData. Printing copies _filteredData into the shared App report
 * arrays and opens a preview window.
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
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee3
{
    public partial class TerminationsListPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text, right-to-left layout and Arabic name columns in the queries; any
        /// other value gives English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Raw query result, later extended with project_code and project_name; filtering reads
        /// only this cache. It starts with zero columns, which the period and project handlers use
        /// to tell that no load has happened yet.
        /// </summary>
        private System.Data.DataTable _allData = new System.Data.DataTable();
        /// <summary>
        /// Every row that passes the current filters, not just the visible page; stats, paging and
        /// both reports read it.
        /// </summary>
        private List<TerminationRow> _filteredData = new List<TerminationRow>();
        /// <summary>
        /// _currentPage is 1-based and ApplyFilters keeps _totalPages at 1 or more, so the page
        /// math never sees zero pages.
        /// </summary>
        private int _currentPage = 1, _pageSize = 25, _totalPages = 1;
        /// <summary>
        /// Stays null when there is no connection string or construction throws; every tracking
        /// call checks for null first.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// "" shows every row and "Cleared" keeps only rows whose clearance is completed. Stat
        /// cards set it, while typing a search or clearing filters resets it.
        /// </summary>
        private string _statFilter = "";   // "" (الكل) / Cleared
        /// <summary>
        /// Either "All" or a project code, compared case-insensitively with each row's
        /// project_code.
        /// </summary>
        private string _filterProject = "All";   // كود المشروع — مشروع الموظف عند الإنهاء
        /// <summary>
        /// True while the project combo is rebuilt or reset in code, so Project_Changed ignores the
        /// selection events this raises.
        /// </summary>
        private bool _fillingProjects;

        /// <summary>
        /// Language and theme are read before the permission check, so the fields are set even when
        /// access is refused and the constructor returns without loading data.
        /// </summary>
        public TerminationsListPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is refused, the sync service, labels, theme, data and button permissions
            // are all skipped.
            if (!Services.PermissionGate.RequireAccess(this, "employees", autoClose: true)) return;   // ⚡ «إنهاء خدمات الموظفين» مقيّد بـ employees.write
            // A failure to create the sync service is swallowed, and the page then works without
            // change tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
            // Button permissions wait for Loaded so that they run once the controls exist in the
            // visual tree.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "employees");
        }

        #region Data
        /// <summary>
        /// Any failure in the query chain ends in a red status message, and the grid keeps whatever
        /// it showed before.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // emp_name comes back in the UI language, so search and display use the name the
                // user sees.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // ⚡ نفس النمط الرسمي: كل الموظفين المنهيين + سجلات القديم (employees.is_active)
                string q = $@"
                    SELECT t.Id, t.term_code, t.emp_id, t.termination_type, t.termination_date, t.total_settlement, t.clearance_completed,
                           e.{nameCol} AS emp_name, CAST(0 AS BIT) AS from_employee,
                           COALESCE(t.last_working_day, t.termination_date) AS lwd
                    FROM terminations t LEFT JOIN employees e ON t.emp_id = e.emp_code
                    UNION ALL
                    SELECT 0, N'', e.emp_code, ISNULL(NULLIF(LTRIM(RTRIM(e.emp_status)), N''), N'Terminated'), e.termination_date, NULL, NULL,
                           e.{nameCol}, CAST(1 AS BIT), e.termination_date
                    FROM employees e
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_active)), '1') IN ('0','false')
                      AND ISNULL(LTRIM(RTRIM(e.emp_code)), '') <> ''
                      {{DEL}}
                      AND NOT EXISTS (SELECT 1 FROM terminations t2 WHERE t2.emp_id = e.emp_code)
                    ORDER BY termination_date DESC";
                // The query unions real termination rows (from_employee = 0, lwd falling back to
                // termination_date) with inactive employees that have a non-blank code and no
                // termination row. Those rows get Id 0, an empty term_code, null settlement and
                // clearance, and a type taken from emp_status or 'Terminated'. The doubled braces
                // leave a literal {DEL}, which first becomes an is_deleted filter. If that query
                // throws for any reason, it runs again with the filter removed.
                try { _allData = DatabaseHelper.ExecuteQuery(q.Replace("{DEL}", "AND ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_deleted)), '0') NOT IN ('1','true')")); }
                catch { _allData = DatabaseHelper.ExecuteQuery(q.Replace("{DEL}", "")); }
                // The order matters: FillProjects adds the project columns that FillProjectFilter
                // and ApplyFilters read.
                FillProjects();
                FillProjectFilter();
                ApplyFilters();
                // The count reports every loaded row, not only the rows that pass the filters.
                UpdateStatus(_language == 0 ? $"تم تحميل {_allData.Rows.Count} سجل" : $"Loaded {_allData.Rows.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ⚡ مشروع الموظف — أحدث تعيين إنساني نشط في/قبل تاريخ إنهاء الخدمة (آخر يوم عمل)،
        // وإن لم يوجد تعيين بذلك التاريخ يُؤخذ أقدم تعيين للموظف. الاستعلام مرة واحدة لكل النتائج.
        private void FillProjects()
        {
            // The project columns are added only when missing, so every row can be given a value
            // in the loop below.
            if (!_allData.Columns.Contains("project_code")) _allData.Columns.Add("project_code", typeof(string));
            if (!_allData.Columns.Contains("project_name")) _allData.Columns.Add("project_name", typeof(string));
            // If the assignment query fails, map stays null and every row gets empty project
            // fields instead of an error.
            System.Linq.ILookup<string, DataRow>? map = null;
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // Only Active, Transferred and Ended assignments that are not deleted are read,
                // newest start first with higher Id breaking ties. The project name falls back to
                // the aname column and then to the code.
                var pa = DatabaseHelper.ExecuteQuery(
                    @"SELECT pa.emp_code, pa.start_date, CONVERT(NVARCHAR(50), pa.project_code) AS project_code,
                            ISNULL(NULLIF(p." + nameCol + @",''), ISNULL(p.aname, pa.project_code)) AS project_name
                        FROM project_manpower_assign pa LEFT JOIN projects p ON p.code = pa.project_code
                       WHERE ISNULL(pa.status,'') IN ('Active','Transferred','Ended')
                         AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')
                       ORDER BY pa.start_date DESC, pa.Id DESC");
                // Employee codes are trimmed and matched case-insensitively, and each group keeps
                // the newest-first order of the query.
                map = pa.AsEnumerable().ToLookup(a => (a["emp_code"]?.ToString() ?? "").Trim(), StringComparer.OrdinalIgnoreCase);
            }
            catch { /* بدون التعيينات تبقى الخلية فارغة */ }
            foreach (DataRow r in _allData.Rows)
            {
                // A lookup for a missing key gives an empty sequence, so an employee without
                // assignments gets empty project fields.
                var items = map?[(r["emp_id"]?.ToString() ?? "").Trim()].ToList() ?? new List<DataRow>();
                if (items.Count == 0) { r["project_code"] = ""; r["project_name"] = ""; continue; }
                // The reference date is lwd, else termination_date, else null.
                DateTime? lwd = r["lwd"] == DBNull.Value ? (r["termination_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["termination_date"])) : Convert.ToDateTime(r["lwd"]);
                // Because items are newest first, this finds the latest assignment that starts on
                // or before the reference date. Example: with assignments starting on days 20 and
                // 5 of a month and a last working day on day 12, the day-5 assignment is chosen.
                DataRow? pick = lwd == null ? null : items.FirstOrDefault(a => a["start_date"] != DBNull.Value && Convert.ToDateTime(a["start_date"]).Date <= lwd.Value.Date);
                // When there is no date or every assignment starts later, the fallback is
                // items[0], the first entry in the newest-first order.
                if (pick == null) pick = items[0];
                // Values are trimmed, so padded codes still match the project filter.
                r["project_code"] = pick["project_code"]?.ToString()?.Trim() ?? "";
                r["project_name"] = pick["project_name"]?.ToString()?.Trim() ?? "";
            }
        }

        // ⚡ مرشّح المشروع يُبنى من المشاريع الموجودة في السجلات
        private void FillProjectFilter()
        {
            // The guard is released in finally, so an exception cannot leave Project_Changed
            // muted.
            _fillingProjects = true;
            try
            {
                while (cmbProject.Items.Count > 1) cmbProject.Items.RemoveAt(1);
                // The list holds distinct project codes, case-insensitive, with the first name
                // seen for each code, sorted by name in the current culture. Rows without a code
                // are left out, and index 0 of the combo stays as the static all-projects item.
                var projs = _allData.AsEnumerable()
                    .Select(r => (code: r["project_code"]?.ToString() ?? "", name: r["project_name"]?.ToString() ?? ""))
                    .Where(p => p.code.Length > 0)
                    .GroupBy(p => p.code, StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.First())
                    .OrderBy(p => p.name, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();
                // sel is the combo index of the project chosen before the reload. It is offset by
                // one because item 0 is the all-projects entry.
                int sel = 0;
                for (int i = 0; i < projs.Count; i++)
                {
                    cmbProject.Items.Add(new ComboBoxItem { Content = projs[i].name.Length > 0 ? projs[i].name : projs[i].code, Tag = projs[i].code });
                    if (string.Equals(projs[i].code, _filterProject, StringComparison.OrdinalIgnoreCase)) sel = i + 1;
                }
                // If the chosen project no longer appears in the data, the filter falls back to
                // All rather than hiding every row.
                if (sel == 0) _filterProject = "All";
                // The selection event this raises is ignored because of the guard, and LoadData
                // runs ApplyFilters next.
                cmbProject.SelectedIndex = sel;
            }
            finally { _fillingProjects = false; }
        }

        /// <summary>
        /// The totals cover the whole filtered set, not the current page, and rows with no
        /// settlement add 0.
        /// </summary>
        private void UpdateStats()
        {
            int total = 0, cleared = 0; decimal sumSettle = 0;
            foreach (var r in _filteredData) { total++; sumSettle += r.total_settlement; if (r.clearance) cleared++; }
            txtStatAll.Text = total.ToString();
            // N0 drops decimals and uses current-culture grouping.
            txtStatSettle.Text = sumSettle.ToString("N0");
            txtStatCleared.Text = cleared.ToString();
            txtTotalCount.Text = total.ToString();
        }

        private void ApplyFilters()
        {
            // The search text is lowercased once, and every field is lowercased before the
            // Contains checks, which makes matching case-insensitive.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            var range = Helpers.PeriodFilter.Range(cmbPeriod, dpFrom, dpTo);   // ⚡ فترة = آخر يوم عمل
            _filteredData = new List<TerminationRow>();
            foreach (DataRow row in _allData.Rows)
            {
                string empName = row["emp_name"]?.ToString()?.ToLower() ?? "";
                string termCode = row["term_code"]?.ToString()?.ToLower() ?? "";
                string empId = row["emp_id"]?.ToString() ?? "";
                // A row is kept when the search is empty or matches the name, termination code,
                // raw employee code, its EmpNoDisplay form, or the project name. It is then
                // dropped when a project filter is set and its project_code differs.
                string projName = row.Table.Columns.Contains("project_name") ? (row["project_name"]?.ToString() ?? "") : "";
                // ⚡ البحث: الاسم / كود الإنهاء / كود الموظف / رقمه الإنساني / المشروع
                if (!string.IsNullOrEmpty(search) && !empName.Contains(search) && !termCode.Contains(search) && !empId.ToLower().Contains(search) && !Helpers.EmpNoDisplay.Display(empId).ToLower().Contains(search) && !projName.ToLower().Contains(search)) continue;
                // ⚡ مشروع الموظف من التعيينات
                if (_filterProject != "All" && !string.Equals(row.Table.Columns.Contains("project_code") ? row["project_code"]?.ToString() : "", _filterProject, StringComparison.OrdinalIgnoreCase)) continue;
                // termination_date holds the decision date, and lwd falls back to it when no last
                // working day exists.
                DateTime? td = row["termination_date"] == DBNull.Value ? null : Convert.ToDateTime(row["termination_date"]);
                // ⚡ الفترة على آخر يوم عمل إن وُجد (وإلا تاريخ قرار الإنهاء)
                DateTime? lwd = row.Table.Columns.Contains("lwd") && row["lwd"] != DBNull.Value ? Convert.ToDateTime(row["lwd"]) : td;
                // The period filter tests the last working day, which is the same date the summary
                // report groups by.
                if (!Helpers.PeriodFilter.InRange(lwd, range)) continue;
                // Rows that come from the employee-file half of the union carry from_employee = 1,
                // which changes their code label and their edit and delete behaviour.
                bool fromEmp = row["from_employee"] != DBNull.Value && Convert.ToBoolean(row["from_employee"]);
                bool cleared = row["clearance_completed"] != DBNull.Value && Convert.ToBoolean(row["clearance_completed"]);
                // The Cleared stat card keeps only rows with clearance completed, and null
                // clearance counts as not cleared.
                if (_statFilter == "Cleared" && !cleared) continue;
                string type = row["termination_type"]?.ToString() ?? "";
                // A null settlement becomes 0, which later displays as a dash and adds nothing to
                // the total.
                decimal settle = row["total_settlement"] != DBNull.Value ? Convert.ToDecimal(row["total_settlement"]) : 0;
                // ⚡ النوع = نوع الإنهاء الفعلي (من سجل الإنهاء أو حالة ملف الموظف)
                var (bgHex, fgHex) = type switch { "Resignation" or "Resigned" => ("#FEF3C7", "#92400E"), "Dismissal" or "Terminated" => ("#FEE2E2", "#991B1B"), "EndContract" => ("#DBEAFE", "#1E40AF"), "Retirement" => ("#DCFCE7", "#166534"), "Mutual" => ("#EDE9FE", "#5B21B6"), "Deceased" or "Death" => ("#1E293B", "#F1F5F9"), _ => ("#F1F5F9", "#64748B") };
                // New badge brushes are built for each row from the pair chosen by the type
                // switch, and any type not listed gets the default pair.
                _filteredData.Add(new TerminationRow
                {
                    Id = Convert.ToInt32(row["Id"]),
                    // ⚡ الموظف المسجّل من ملف الموظف ليس عليه سجل إنهاء؛ يُعرض هذا بدل كود يختفي
                    term_code = fromEmp ? (_language == 0 ? "ملف الموظف" : "Emp. file") : (row["term_code"]?.ToString() ?? ""),
                    emp_id = empId,
                    from_employee = fromEmp,
                    emp_name = row["emp_name"]?.ToString() ?? "",
                    project_name = projName,
                    termination_type = type, type_display = GetTypeDisplay(type),
                    type_bg = new SolidColorBrush((Color)ColorConverter.ConvertFromString(bgHex)), type_fg = new SolidColorBrush((Color)ColorConverter.ConvertFromString(fgHex)),
                    termination_date = td, last_working_day = lwd, total_settlement = settle,
                    settle_display = settle > 0 ? settle.ToString("N0") : "—",
                    clearance = cleared, clear_display = cleared ? "✅" : "⬜"
                });
            }
            // Example: 51 rows with a page size of 25 gives ceil(2.04) = 3 pages, and 0 rows still
            // gives 1 page.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredData.Count / _pageSize));
            // Clamping keeps the current page valid when a narrower filter shrinks the result.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            // The grid receives only the current page slice, as a new list on every call.
            dgTerminations.ItemsSource = _filteredData.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            UpdateStats();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            // The empty message depends on the whole filtered set, so a later page with rows never
            // shows it.
            txtEmpty.Visibility = _filteredData.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Arabic maps every known type code and shows unknown codes as they are, while English
        /// only rewords EndContract and Mutual.
        /// </summary>
        private string GetTypeDisplay(string t) => _language == 0 ? t switch { "Resignation" or "Resigned" => "استقالة", "Dismissal" => "فصل", "Terminated" => "منتهى الخدمة", "EndContract" => "انتهاء عقد", "Retirement" => "تقاعد", "Mutual" => "اتفاق", "Deceased" or "Death" => "وفاة", _ => t } : t switch { "EndContract" => "End of Contract", "Mutual" => "Mutual Agreement", _ => t };

        /// <summary>
        /// editId carries a term_code for an existing record, empId carries an employee code for
        /// employee-file rows, and when both are null a new termination is created.
        /// </summary>
        private void OpenTerminationWindow(string? editId = null, string? empId = null)
        {
            try
            {
                var page = new AddTerminationPage(editId, empId);
                var win = new Window { Title = _language == 0 ? (!string.IsNullOrEmpty(editId) ? "تعديل إنهاء الخدمة" : "إنهاء خدمة جديد") : (!string.IsNullOrEmpty(editId) ? "Edit Termination" : "New Termination"), Content = page, Width = 1100, Height = 750, WindowStartupLocation = WindowStartupLocation.CenterOwner, WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = Brushes.Transparent, ResizeMode = ResizeMode.NoResize };
                // If no owner can be found, the error is ignored and the dialog opens without an
                // owner.
                try { var o = Window.GetWindow(this); if (o != null) win.Owner = o; } catch { }
                // The hosting window is handed to the page through Tag. LoadData runs after the
                // dialog closes, whatever the outcome.
                page.Tag = win; win.ShowDialog(); LoadData();
            }
            catch (Exception ex) { Tools.msgs.Show(_language == 0 ? "خطأ: " + ex.Message : "Error: " + ex.Message); }
        }
        #endregion

        #region Events
        /// <summary>
        /// New search text clears the stat-card filter and returns to page 1, so results are not
        /// hidden on a later page.
        /// </summary>
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { _statFilter = ""; _currentPage = 1; ApplyFilters(); }
        // ⚡ كرت إحصائي: ضغطه يصطاد جدول الإنهاءات (الكل / إخلاء الطرف)
        private void StatCard_Click(object sender, MouseButtonEventArgs e) { string tag = (sender as Border)?.Tag?.ToString() ?? "All"; _statFilter = tag == "All" ? "" : tag; _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Changes before the page has loaded are ignored, and a missing selection falls back to a
        /// page size of 25.
        /// </summary>
        private void PageSize_Changed(object s, SelectionChangedEventArgs e) { if (!IsLoaded) return; _pageSize = int.Parse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "25"); _currentPage = 1; ApplyFilters(); }
        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Prev and Next stay inside 1.._totalPages and skip the refresh at the edges.
        /// </summary>
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        /// <summary>
        /// This jumps to the last page computed by the previous ApplyFilters.
        /// </summary>
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }

        // ⚡ مسح كل الفلاتر دفعة واحدة: البحث + المشروع + الفترة → عودة للوضع الافتراضي
        private void BtnClearFilters_Click(object s, RoutedEventArgs e)
        {
            txtSearch.Text = "";
            _statFilter = "";
            // The guard stops the combo reset from running its own filter pass with a stale state.
            _filterProject = "All"; _fillingProjects = true; cmbProject.SelectedIndex = 0; _fillingProjects = false;
            // Resetting the period combo and the dates can raise their handlers, and each of those
            // reruns ApplyFilters. The explicit call below makes sure one final pass runs after
            // every reset.
            cmbPeriod.SelectedIndex = 0;            // الكل
            dpFrom.SelectedDate = null; dpTo.SelectedDate = null;
            _currentPage = 1;
            ApplyFilters();
        }

        /// <summary>
        /// The date pickers are shown only for the Custom period, and filtering waits until
        /// LoadData has filled _allData.
        /// </summary>
        private void Period_Changed(object s, SelectionChangedEventArgs e) { bool custom = Helpers.PeriodFilter.Tag(cmbPeriod) == "Custom"; dpFrom.Visibility = dpTo.Visibility = custom ? Visibility.Visible : Visibility.Collapsed; if (_allData.Columns.Count == 0) return; _currentPage = 1; ApplyFilters(); }
        private void PeriodDate_Changed(object s, SelectionChangedEventArgs e) { if (_allData.Columns.Count == 0) return; _currentPage = 1; ApplyFilters(); }
        // ⚡ مشروع الموظف
        private void Project_Changed(object s, SelectionChangedEventArgs e) { if (_fillingProjects || _allData.Columns.Count == 0) return; _filterProject = (cmbProject.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All"; _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// This is the project line for report headers: empty for All, otherwise the selected
        /// item's text, falling back to the code.
        /// </summary>
        private string ProjectCaption() => _filterProject == "All" ? "" : (_language == 0 ? "المشروع: " : "Project: ") + ((cmbProject.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? _filterProject);

        // ⚡ فتح صف الجدول: صف سجل الإنهاء → نافذة التعديل؛
        // صف مسجّل من ملف الموظف (سجل إنهاء اصطناعي id=0) → نافذته بحالة الموظف المفتوحة.
        private void OpenRow(TerminationRow row)
        {
            // Employee-file rows have no term_code to edit, so the dialog opens by employee code
            // instead.
            if (row.from_employee) OpenTerminationWindow(null, row.emp_id);
            else OpenTerminationWindow(row.term_code);
        }

        /// <summary>
        /// With no arguments, the dialog opens to create a new termination.
        /// </summary>
        private void BtnAdd_Click(object s, RoutedEventArgs e) => OpenTerminationWindow();
        /// <summary>
        /// Editing requires a grid selection and shows a message when nothing is selected.
        /// </summary>
        private void BtnEdit_Click(object s, RoutedEventArgs e) { if (dgTerminations.SelectedItem is TerminationRow row) OpenRow(row); else Tools.msgs.Show(_language == 0 ? "الرجاء اختيار سجل" : "Select a record"); }

        // ⚡ زر الحذف = إلغاء إنهاء الخدمة: يُحذف السجل ويعود الموظف «نشطاً» ويُمسح تاريخ وسبب الإنهاء من ملفه.
        // الحالة المسجّلة من ملف الموظف ليس لها سجل إنهاء — تُلغى من ملف الموظف نفسه.
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Deleting requires a grid selection.
            if (dgTerminations.SelectedItem is not TerminationRow row) { Tools.msgs.Show(_language == 0 ? "الرجاء اختيار سجل" : "Select a record"); return; }
            // Employee-file rows have no termination record to delete, so the user is told to
            // change the status in the employee file instead.
            if (row.from_employee)
            {
                Tools.msgs.Show(_language == 0
                    ? "حالة " + row.emp_name + " مسجّلة من ملف الموظف وليس لها سجل إنهاء خدمة.\nلإلغائها: افتح ملف الموظف وغيّر الحالة إلى «نشط»."
                    : row.emp_name + "'s status comes from the employee file and has no termination record.\nTo revoke it, open the employee file and set the status to Active.");
                return;
            }
            // Nothing is changed unless the user confirms.
            if (Tools.msk_ask.Show(_language == 0
                ? $"إلغاء {GetTypeDisplay(row.termination_type)} للموظف {row.emp_name}؟\n\nسيُحذف السجل ويعود الموظف «نشطاً» ويُمسح تاريخ وسبب إنهاء الخدمة من ملفه."
                : $"Revoke the {row.termination_type} of {row.emp_name}?\n\nThe record will be deleted, the employee becomes Active again and the termination date and reason are cleared."))
            {
                try
                {
                    // The delete is tracked by term_code with id 0, before the row is removed.
                    if (_syncService != null)
                        _syncService.TrackDelete("terminations", 0, new { term_code = row.term_code });
                    string code = (row.term_code ?? "").Replace("'", "''");
                    // emp_id is read before the delete, because after it the link between the code
                    // and the employee is gone.
                    string empId = DatabaseHelper.ExecuteScalar<string>("SELECT emp_id FROM terminations WHERE term_code='" + code + "'") ?? "";
                    DatabaseHelper.ExecuteNonQuery("DELETE FROM terminations WHERE term_code='" + code + "'");
                    if (!string.IsNullOrEmpty(empId))
                    {
                        // Reactivation restores the Active status, is_active = 1 and null
                        // termination fields. It runs only when the deleted record named an
                        // employee.
                        DatabaseHelper.ExecuteNonQuery("UPDATE employees SET emp_status='Active', termination_date=NULL, termination_reason=NULL, is_active=1 WHERE emp_code='" + empId.Replace("'", "''") + "'");
                        if (_syncService != null)
                        {
                            // The same object is passed as both arguments, with the __CLEAR__
                            // marker for the two columns set to NULL.
                            var upd = new { emp_code = empId, emp_status = "Active", termination_date = "__CLEAR__", termination_reason = "__CLEAR__", is_active = true };
                            _syncService.TrackUpdate("employees", 0, upd, upd);
                        }
                    }
                    // The reload refreshes the list and moves the reactivated employee out of the
                    // inactive union.
                    LoadData();
                    UpdateStatus(_language == 0 ? "تم الإلغاء — " + row.emp_name + " نشط الآن ✓" : "Revoked — " + row.emp_name + " is Active again ✓", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        /// <summary>
        /// A double-click uses the same routing as the Edit button.
        /// </summary>
        private void DgTerminations_DoubleClick(object s, MouseButtonEventArgs e) { if (dgTerminations.SelectedItem is TerminationRow row) OpenRow(row); }
        /// <summary>
        /// Refresh reruns the full load, including the project lookup.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();
        #endregion

        #region Print
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing needs at least one filtered row.
                if (_filteredData == null || _filteredData.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The group tag is detail, day, month or year, and anything other than detail goes
                // to the summary report.
                string grp = (cmbGroup.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "detail";
                if (grp != "detail") { PrintSummary(grp); return; }   // ⚡ تقرير إجمالى (يومى/شهرى/سنوى)
                // ⚡ لوحة إحصائيات الشاشة (الإجمالى / التسويات / إخلاء طرف) تُطبع فوق التقرير
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = Helpers.PeriodFilter.Caption(Helpers.PeriodFilter.Range(cmbPeriod, dpFrom, dpTo), _language);
                // The stats line copies the card labels and values, so it reflects the filtered
                // set that is being printed.
                App.rep_sub_hed2 = $"{lblStatAll.Text}: {txtStatAll.Text} | {lblStatSettle.Text}: {txtStatSettle.Text} | {lblStatCleared.Text}: {txtStatCleared.Text}"; App.rep_sub_hed3 = ProjectCaption(); App.rep_sub_hed4 = "";
                // Shared App report settings are reset first, so widths, headers and sub-columns
                // from an earlier report cannot leak into this one.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                // Columns 1 to 8 take their headers from the grid columns, so they follow the
                // current language.
                int c = 9; App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpNo.Header?.ToString() ?? ""; App.rep_cols[3] = colEmpName.Header?.ToString() ?? ""; App.rep_cols[4] = colType.Header?.ToString() ?? ""; App.rep_cols[5] = colDate.Header?.ToString() ?? ""; App.rep_cols[6] = colSettle.Header?.ToString() ?? ""; App.rep_cols[7] = colClear.Header?.ToString() ?? ""; App.rep_cols[8] = colLwd.Header?.ToString() ?? "";
                // These are relative column widths, and the name column gets the widest share.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 3;
                // Columns 9 to 26 get zero width and a -10 header value.
                for (int i = c; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // The arrays hold one more slot than there are filtered rows, and that extra slot
                // stays empty.
                int rc = _filteredData.Count + 1;
                // Every data, signature and last-row array is reallocated, so none keeps values
                // from a previous report.
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc]; App.data4 = new string[rc]; App.data5 = new string[rc]; App.data6 = new string[rc]; App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc]; App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc]; App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc]; App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc]; App.data19 = new string[rc]; App.data20 = new string[rc]; App.data21 = new string[rc]; App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc]; App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc]; App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc]; App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc]; App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc]; App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc]; App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc]; App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc]; App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc]; App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc]; App.data_Fore_color = new System.Drawing.Color[rc];
                // Each row fills data1 to data8 in grid column order. Dates use yyyy-MM-dd, and
                // clearance prints as Yes/No or نعم/لا.
                for (int i = 0; i < _filteredData.Count; i++)
                {
                    var r = _filteredData[i];
                    App.data1[i] = r.term_code; App.data2[i] = Helpers.EmpNoDisplay.Display(r.emp_id); App.data3[i] = r.emp_name; App.data4[i] = r.type_display;
                    App.data5[i] = r.termination_date?.ToString("yyyy-MM-dd") ?? ""; App.data6[i] = r.settle_display; App.data7[i] = r.clearance ? (_language == 0 ? "نعم" : "Yes") : (_language == 0 ? "لا" : "No"); App.data8[i] = r.last_working_day?.ToString("yyyy-MM-dd") ?? "";
                }
                App.ReportName = txtPageTitle.Text;
                // The preview opens as a modal window with the current theme.
                var pv = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text); pv.ApplyTheme(_isDarkMode); pv.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // تقرير إجمالى: صفوف = فترات (يومى/شهرى/سنوى) وأعمدة = أنواع الإنهاء + الإجمالى
        private void PrintSummary(string grp)
        {
            bool ar = _language == 0;
            // The keys are zero-padded year-first strings, so ordering them as strings gives
            // chronological order.
            string KeyOf(DateTime d) => grp == "day" ? d.ToString("yyyy-MM-dd") : grp == "month" ? d.ToString("yyyy-MM") : d.ToString("yyyy");
            // Retirement, Mutual, Deceased and any unlisted type all fall into the other bucket.
            static string TypeBucket(string t) => t switch { "Resignation" or "Resigned" => "res", "Dismissal" or "Terminated" => "term", "EndContract" => "end", _ => "oth" };
            // التجميع حسب آخر يوم عمل (فترة التقرير) — مطابق لعدّ البطاقات والإحصائيات
            var groups = _filteredData.Where(r => r.last_working_day != null)
                .GroupBy(r => KeyOf(r.last_working_day!.Value)).OrderBy(g => g.Key)
                .Select(g => (key: g.Key, res: g.Count(x => TypeBucket(x.termination_type) == "res"), term: g.Count(x => TypeBucket(x.termination_type) == "term"), end: g.Count(x => TypeBucket(x.termination_type) == "end"), oth: g.Count(x => TypeBucket(x.termination_type) == "oth"), tot: g.Count())).ToList();
            // Rows without a last working day cannot be grouped. They are counted here and shown
            // in the header only.
            int noDate = _filteredData.Count(r => r.last_working_day == null);
            App.doc_orin = "1";
            string gname = grp == "day" ? (ar ? "يومى" : "Daily") : grp == "month" ? (ar ? "شهرى" : "Monthly") : (ar ? "سنوى" : "Yearly");
            App.rep_hed1 = ar ? ("تقرير الاستقالات وإنهاء الخدمة — " + gname + " (حسب آخر يوم عمل)") : ("Resignations & Terminations — " + gname + " (by last working day)");
            App.rep_sub_hed1 = Helpers.PeriodFilter.Caption(Helpers.PeriodFilter.Range(cmbPeriod, dpFrom, dpTo), _language);
            // The header total counts every filtered row, including rows without a date.
            App.rep_sub_hed2 = (ar ? $"الإجمالى: {_filteredData.Count}" : $"Total: {_filteredData.Count}") + (noDate > 0 ? (ar ? $" | بلا تاريخ: {noDate}" : $" | No date: {noDate}") : ""); App.rep_sub_hed3 = ProjectCaption(); App.rep_sub_hed4 = "";
            for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
            for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
            for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
            for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
            // The first column is the period key, labelled Day, Month or Year.
            App.rep_cols[1] = grp == "day" ? (ar ? "اليوم" : "Day") : grp == "month" ? (ar ? "الشهر" : "Month") : (ar ? "السنة" : "Year");
            App.rep_cols[2] = ar ? "استقالة" : "Resignation"; App.rep_cols[3] = ar ? "فصل / إنهاء" : "Dismissal / Terminated"; App.rep_cols[4] = ar ? "انتهاء عقد" : "End of contract"; App.rep_cols[5] = ar ? "أخرى" : "Other"; App.rep_cols[6] = ar ? "الإجمالى" : "Total";
            App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2;
            // Columns 7 to 26 are hidden.
            for (int i = 7; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
            // The arrays hold one slot per period, one for the totals row, and one spare.
            int rc = groups.Count + 2;
            App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc]; App.data4 = new string[rc]; App.data5 = new string[rc]; App.data6 = new string[rc]; App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc]; App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc]; App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc]; App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc]; App.data19 = new string[rc]; App.data20 = new string[rc]; App.data21 = new string[rc]; App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc]; App.data25 = new string[rc]; App.data26 = new string[rc];
            App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc]; App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc]; App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc]; App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc]; App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
            App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc]; App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc]; App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc]; App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc]; App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
            App.data_back_color = new System.Drawing.Color[rc]; App.data_Fore_color = new System.Drawing.Color[rc];
            int ri = 0;
            // Each period row holds the counts for the four buckets and their sum.
            foreach (var g in groups) { App.data1[ri] = g.key; App.data2[ri] = g.res.ToString(); App.data3[ri] = g.term.ToString(); App.data4[ri] = g.end.ToString(); App.data5[ri] = g.oth.ToString(); App.data6[ri] = g.tot.ToString(); ri++; }
            // The totals sum only the grouped rows. Example: with 10 filtered rows, 2 of them
            // without a date, the totals row shows 8 while the header shows 10.
            App.data1[ri] = ar ? "الإجمالى" : "Total"; App.data2[ri] = groups.Sum(x => x.res).ToString(); App.data3[ri] = groups.Sum(x => x.term).ToString(); App.data4[ri] = groups.Sum(x => x.end).ToString(); App.data5[ri] = groups.Sum(x => x.oth).ToString(); App.data6[ri] = groups.Sum(x => x.tot).ToString();
            App.ReportName = App.rep_hed1;
            // The report title is also used as the report name and the preview title.
            var pv = new Tools.PrintPreviewWindow("Store_code", App.rep_hed1); pv.ApplyTheme(_isDarkMode); pv.ShowDialog();
        }
        #endregion

        /// <summary>
        /// The help window opens modally, owned by the hosting window.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e) => new Windows.TerminationHelpWindow(_language, false) { Owner = Window.GetWindow(this) }.ShowDialog();
        /// <summary>
        /// Minimizing only collapses the control, and its state is kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// The page closes through the hosting desktop window when it has one, otherwise by
        /// clearing a parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl c) c.Content = null; }
        /// <summary>
        /// A failed toast is ignored, and the status text and indicator are always updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444"); }
        /// <summary>
        /// This builds a new brush on every call, from a hex string.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// ThemeHelper runs first, then this control's own brush resources are replaced, so XAML
        /// that references those keys picks up the new colours.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode; Helpers.ThemeHelper.Apply(this, isDarkMode);
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }

        /// <summary>
        /// This sets layout direction and all visible texts for the current language.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "إنهاء الخدمات"; txtPageSubtitle.Text = "إدارة إنهاء خدمات الموظفين"; lblStatAll.Text = "الإجمالي"; lblStatSettle.Text = "إجمالي التسويات"; lblStatCleared.Text = "إخلاء طرف"; txtSearch.ToolTip = "بحث بالاسم أو الكود";
                txtAddBtn.Text = "إضافة"; txtEditBtn.Text = "تعديل"; txtDeleteBtn.Text = "حذف";
                colCode.Header = "الكود"; colEmpName.Header = "الموظف"; colType.Header = "النوع"; colDate.Header = "التاريخ"; colSettle.Header = "التسوية"; colClear.Header = "إخلاء"; colLwd.Header = "آخر يوم عمل"; lblGroup.Text = "التقرير:"; grpDetail.Content = "تفصيلى"; grpDay.Content = "يومى"; grpMonth.Content = "شهرى"; grpYear.Content = "سنوى"; txtEmpty.Text = "لا توجد إنهاءات"; txtStatus.Text = "جاهز";
                // The employee-number header follows the EmpNoDisplay mode, which is the same form
                // the search and print code use.
                colEmpNo.Header = Helpers.EmpNoDisplay.Enabled ? "رقم الموظف" : "كود الموظف";
                // This tooltip replaces the one set a few lines above and mentions project search.
                lblPeriod.Text = "الفترة:"; dpFrom.ToolTip = "من"; dpTo.ToolTip = "إلى"; txtSearch.ToolTip = "بحث بالاسم أو الكود أو المشروع";
                colProject.Header = "المشروع"; itemAllProjects.Content = "كل المشاريع"; cmbProject.ToolTip = "مشروع الموظف عند إنهاء خدمته";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Terminations"; txtPageSubtitle.Text = "Manage employee terminations"; lblStatAll.Text = "Total"; lblStatSettle.Text = "Total Settlements"; lblStatCleared.Text = "Cleared"; txtSearch.ToolTip = "Search by name or code";
                txtAddBtn.Text = "Add"; txtEditBtn.Text = "Edit"; txtDeleteBtn.Text = "Delete";
                colCode.Header = "Code"; colEmpName.Header = "Employee"; colType.Header = "Type"; colDate.Header = "Date"; colSettle.Header = "Settlement"; colClear.Header = "Clear"; colLwd.Header = "Last working day"; lblGroup.Text = "Report:"; grpDetail.Content = "Detailed"; grpDay.Content = "Daily"; grpMonth.Content = "Monthly"; grpYear.Content = "Yearly"; txtEmpty.Text = "No terminations"; txtStatus.Text = "Ready";
                colEmpNo.Header = Helpers.EmpNoDisplay.Enabled ? "EE No" : "Emp Code";
                lblPeriod.Text = "Period:"; dpFrom.ToolTip = "From"; dpTo.ToolTip = "To"; txtSearch.ToolTip = "Search by name, code or project";
                colProject.Header = "Project"; itemAllProjects.Content = "All projects"; cmbProject.ToolTip = "The employee's project at termination";
            }
            // The period combo is refilled in the current language.
            Helpers.PeriodFilter.Fill(cmbPeriod, _language);
        }
    }
}
