/*
 * Lets a user grant or revoke extra check-in projects for chosen employees, stored as
 * soft-deletable rows in employee_extra_sites. The constructor checks access, creates an optional
 * sync service, sets texts and theme, then loads projects, departments and employees before
 * enabling the employee filter. Each filter change rebuilds the shown employee list and reloads
 * the grid of current permissions for those employees. Add and Remove send every selected employee
 * and project pair through Upsert, which updates or inserts the row and reports it to sync.
 * Selection lives on the shared Pick objects, so it survives filtering and searching.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Models;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Attendance.Attendance1;

/// <summary>صلاحيات إضافية لموظفين محددين لتسجيل البصمة من مشاريع أخرى.</summary>
public partial class ExtraSitesPage : UserControl, IThemeable
{
    /// <summary>
    /// TABLE is used by the LoadCurrent query, sync tracking and the activity log, while Upsert
    /// writes the same table name into its SQL directly.
    /// </summary>
    private const string TABLE = "employee_extra_sites";
    private readonly int _language;
    private bool _isDarkMode;
    private SyncService? _sync;
    /// <summary>
    /// Keeps ApplyEmpFilter from running until the combo boxes and lists are filled;
    /// BtnRefresh_Click clears and restores it around a reload.
    /// </summary>
    private bool _ready;

    /// <summary>
    /// Language 0 selects Arabic texts, Arabic name columns and right-to-left layout; any other
    /// value selects English.
    /// </summary>
    private bool Ar => _language == 0;

    public ExtraSitesPage()
    {
        InitializeComponent();
        _language = App.Language;
        _isDarkMode = App.IsDarkMode;
        // When access is refused the constructor returns here, so nothing is loaded, _ready stays
        // false and the Loaded handler is never attached.
        if (!PermissionGate.RequireAccess(this, "attendance", autoClose: true)) return;
        // Sync is optional: an empty connection string or a failing constructor leaves _sync null,
        // and Upsert then skips tracking.
        try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
        ApplyLanguage();
        ApplyTheme(_isDarkMode);
        LoadAll();
        _ready = true;
        // Runs once after _ready is set so the employee list and the current permissions grid are
        // filled on first display.
        ApplyEmpFilter();
        Loaded += (_, _) => PermissionGate.ApplyToButtons(this, "attendance");
    }

    /// <summary>
    /// Full lists of employees and projects; filtered views reuse these same objects, so a Selected
    /// flag stays set while an item is hidden.
    /// </summary>
    private List<Pick> _emps = new();
    private List<Pick> _projs = new();
    /// <summary>
    /// Case-insensitive code to name lookup that LoadCurrent uses to label projects.
    /// </summary>
    private Dictionary<string, string> _projNames = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Builds a "not deleted" predicate: NULL counts as not deleted, and the value is turned into
    /// lowercase text so both bit 1 and 'true' count as deleted. The argument is an alias prefix
    /// including its dot, e.g. NotDel("pa.") tests pa.is_deleted.
    /// </summary>
    private static string NotDel(string a = "")
        => "ISNULL(LOWER(CONVERT(VARCHAR(10), " + a + "is_deleted)), '0') NOT IN ('1','true')";

    /// <summary>
    /// يحمّل الموظفين والمشاريع <b>نشط + is_deleted=0</b> فقط.
    /// </summary>
    private void LoadAll()
    {
        try
        {
            // NULLIF turns an empty localized name into NULL, so ISNULL falls back to aname.
            string pnm = Ar ? "aname" : "ename";
            var pt = DatabaseHelper.ExecuteQuery(
                $"SELECT code, ISNULL(NULLIF({pnm}, ''), aname) AS nm FROM projects WHERE {NotDel()} ORDER BY code");
            // If a code repeats, the indexer keeps the last name.
            _projNames.Clear();
            _projs = new();
            foreach (DataRow r in pt.Rows)
            {
                string code = r["code"]?.ToString() ?? "";
                string name = r["nm"]?.ToString() ?? "";
                _projNames[code] = name;
                _projs.Add(new Pick {
                    Code = code, Display = code + " — " + name,
                    Search = (code + " " + name).ToLowerInvariant() });
            }
            lstProjects.ItemsSource = _projs;

            cmbFProject.Items.Clear();
            // The Tag "*" means no filter and is what ApplyEmpFilter tests for.
            cmbFProject.Items.Add(new ComboBoxItem { Content = Ar ? "كل المشاريع" : "All projects", Tag = "*" });
            foreach (var p in _projs) cmbFProject.Items.Add(new ComboBoxItem { Content = p.Display, Tag = p.Code });
            cmbFProject.SelectedIndex = 0;

            string dnm = Ar ? "aname" : "ename";
            var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL(NULLIF({dnm}, ''), aname) AS nm FROM departments ORDER BY nm");
            cmbFDept.Items.Clear();
            cmbFDept.Items.Add(new ComboBoxItem { Content = Ar ? "كل الأقسام" : "All departments", Tag = "*" });
            foreach (DataRow r in dt.Rows)
                cmbFDept.Items.Add(new ComboBoxItem { Content = r["nm"]?.ToString(), Tag = r["code"]?.ToString() });
            cmbFDept.SelectedIndex = 0;

            // Employees count as active when is_active is NULL, 1 or 'true', they are not deleted,
            // and emp_status is not Terminated or Resigned; proj is the newest active assignment
            // by start_date, or empty if none.
            string enm = Ar ? "full_name_ar" : "full_name_en";
            // المشروع الحالى = آخر تعيين نشط (للعرض فى الجدول وللمقارنة مع الموقع الإضافى)
            var et = DatabaseHelper.ExecuteQuery(
                $@"SELECT e.emp_code, ISNULL(e.ee_no,'') AS ee_no, ISNULL(NULLIF(e.{enm},''), ISNULL(e.full_name_en, e.full_name_ar)) AS nm,
                        ISNULL(CONVERT(NVARCHAR(20), e.dept_id), '') AS dept_id,
                        ISNULL((SELECT TOP 1 pa.project_code FROM project_manpower_assign pa
                                 WHERE pa.emp_code = e.emp_code AND pa.status = 'Active' AND {NotDel("pa.")} ORDER BY pa.start_date DESC), '') AS proj
                    FROM employees e
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_active)), '1') IN ('1','true') AND {NotDel("e.")}
                      AND ISNULL(e.emp_status, '') NOT IN ('Terminated','Resigned')
                    ORDER BY nm");
            _emps = new();
            foreach (DataRow r in et.Rows)
            {
                string code = r["emp_code"]?.ToString() ?? "";
                string no = r["ee_no"]?.ToString() ?? "";
                string nm = r["nm"]?.ToString() ?? "";
                // Display prefers ee_no over emp_code, e.g. empty ee_no with code E12 gives "E12 —
                // name"; LoadCurrent later splits Display on " — " to get the number and name
                // back.
                string shown = no.Length > 0 ? no : code;
                _emps.Add(new Pick {
                    Code = code, Display = shown + " — " + nm,
                    Search = $"{code} {no} {nm}".ToLowerInvariant(),
                    DeptId = r["dept_id"]?.ToString() ?? "", ProjectCode = r["proj"]?.ToString() ?? ""
                });
            }
            UpdateStatus(Ar ? $"تم تحميل {_emps.Count:N0} موظف و {_projs.Count:N0} مشروع" : $"Loaded {_emps.Count:N0} employees and {_projs.Count:N0} projects", true);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    private void ApplyEmpFilter()
    {
        if (!_ready) return;
        // A missing selection is treated as "*".
        string proj = (cmbFProject.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "*";
        string dept = (cmbFDept.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "*";
        string q = (txtEmpSearch.Text ?? "").Trim().ToLowerInvariant();
        // All three conditions must hold: the project is compared case-insensitively, the
        // department exactly, and the search text as a substring of the lowercase Search field.
        _shownEmps = _emps.Where(x =>
            (proj == "*" || string.Equals(x.ProjectCode, proj, StringComparison.OrdinalIgnoreCase))
            && (dept == "*" || x.DeptId == dept)
            && (q.Length == 0 || x.Search.Contains(q))).ToList();
        lstEmps.ItemsSource = _shownEmps;
        // The header box is checked only when the shown list is non-empty and every shown employee
        // is selected.
        chkAllEmps.IsChecked = _shownEmps.Count > 0 && _shownEmps.All(x => x.Selected);
        UpdateEmpCount();
        // Reloading here keeps the grid limited to the employees now shown.
        LoadCurrent();
    }

    private List<Pick> _shownEmps = new();

    private void UpdateEmpCount()
    {
        // Counts selections across all employees, including ones hidden by the filter, because
        // Apply uses those too.
        int sel = _emps.Count(x => x.Selected);
        txtEmpCount.Text = Ar ? $"المعروض {_shownEmps.Count:N0} · المحدد {sel:N0}"
                              : $"Shown {_shownEmps.Count:N0} · Selected {sel:N0}";
    }

    /// <summary>الصلاحيات الحالية للموظفين المعروضين فقط.</summary>
    private void LoadCurrent()
    {
        try
        {
            var shown = new HashSet<string>(_shownEmps.Select(x => x.Code), StringComparer.OrdinalIgnoreCase);
            // Duplicate employee codes, ignoring case, make ToDictionary throw; the catch below
            // then shows the message in the status bar.
            var empInfo = _emps.ToDictionary(x => x.Code, x => x, StringComparer.OrdinalIgnoreCase);
            var dt = DatabaseHelper.ExecuteQuery(
                $"SELECT emp_code, project_code FROM {TABLE} WHERE {NotDel()} ORDER BY emp_code, project_code");
            var rows = new List<CurRow>();
            foreach (DataRow r in dt.Rows)
            {
                string emp = r["emp_code"]?.ToString() ?? "";
                string proj = r["project_code"]?.ToString() ?? "";
                // The whole table is read and rows for employees that are not shown are dropped
                // here.
                if (!shown.Contains(emp)) continue;
                string nm = empInfo.TryGetValue(emp, out var info) ? info.Display : emp;
                // For "E12 — name", IndexOf returns 3, so EmpNo is "E12" and EmpName starts at 3 +
                // 3 = 6. An employee missing from _emps gets -1 here, so both fields show the
                // code.
                int split = nm.IndexOf(" — ", StringComparison.Ordinal);
                rows.Add(new CurRow {
                    EmpCode = emp,
                    EmpNo = split > 0 ? nm.Substring(0, split) : emp,
                    EmpName = split > 0 ? nm.Substring(split + 3) : nm,
                    ProjectCode = proj,
                    ProjectName = _projNames.TryGetValue(proj, out var pn) ? proj + " — " + pn : proj
                });
            }
            dgCurrent.ItemsSource = rows;
            lblCurrent.Text = Ar ? $"الصلاحيات الحالية للموظفين المعروضين ({rows.Count:N0})"
                                 : $"Current permissions for the shown employees ({rows.Count:N0})";
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }

    /// <summary>
    /// Soft add or remove of one employee and project pair. The existence check ignores is_deleted,
    /// so adding a previously removed pair clears the flag on the same row instead of inserting.
    /// Returns false only when removing a pair that has no row.
    /// </summary>
    private bool Upsert(string emp, string proj, bool deleted)
    {
        bool exists = DatabaseHelper.ExecuteQuery(
            "SELECT TOP 1 Id FROM employee_extra_sites WHERE emp_code = @e AND project_code = @p",
            new SqlParameter("@e", emp), new SqlParameter("@p", proj)).Rows.Count > 0;
        // Nothing is written and nothing is tracked, so Apply does not count this pair.
        if (deleted && !exists) return false;   // لا شىء لحذفه
        if (exists)
            DatabaseHelper.ExecuteNonQuery(
                "UPDATE employee_extra_sites SET is_deleted = @d, pc_nm = @pc WHERE emp_code = @e AND project_code = @p",
                new SqlParameter("@d", deleted), new SqlParameter("@pc", Environment.MachineName),
                new SqlParameter("@e", emp), new SqlParameter("@p", proj));
        else
            DatabaseHelper.ExecuteNonQuery(
                @"INSERT INTO employee_extra_sites (emp_code, project_code, is_deleted, company_id, Iding, pc_nm) VALUES (@e, @p, 0, @c, @u, @pc)",
                new SqlParameter("@e", emp), new SqlParameter("@p", proj),
                new SqlParameter("@c", App.CompanyId), new SqlParameter("@u", App.UserCode),
                new SqlParameter("@pc", Environment.MachineName));
        // مزامنة: تصل للتطبيقات الأخرى ولتطبيق النداء
        if (_sync != null)
        {
            // The same anonymous object is passed as both key and values, and the sync call
            // mirrors the SQL branch taken above.
            var id = new { emp_code = emp, project_code = proj, is_deleted = deleted };
            if (exists) _sync.TrackUpdate(TABLE, 0, id, id);
            else _sync.TrackInsert(TABLE, 0, id);
        }
        return true;
    }

    private void Apply(bool remove)
    {
        if (!PermissionGate.CanEdit("attendance")) { msgs.Show(Ar ? "ليست لديك صلاحية التعديل" : "You do not have edit permission"); return; }
        // Uses every selected employee, including ones the current filter hides.
        var emps = _emps.Where(x => x.Selected).ToList();
        var projs = _projs.Where(x => x.Selected).ToList();
        if (emps.Count == 0) { msgs.Show(Ar ? "حدد موظفاً واحداً على الأقل" : "Select at least one employee"); return; }
        if (projs.Count == 0) { msgs.Show(Ar ? "حدد مشروعاً واحداً على الأقل" : "Select at least one project"); return; }

        string confirm = remove
            ? (Ar ? $"إزالة {projs.Count} مشروع من {emps.Count:N0} موظف؟" : $"Remove {projs.Count} project(s) from {emps.Count:N0} employee(s)?")
            : (Ar ? $"السماح لـ {emps.Count:N0} موظف بالبصمة من {projs.Count} مشروع إضافى؟\n\n{string.Join("\n", projs.Select(p => p.Display))}"
                  : $"Allow {emps.Count:N0} employee(s) to check in at {projs.Count} extra project(s)?\n\n{string.Join("\n", projs.Select(p => p.Display))}");
        // Cancelling leaves the data and the grid unchanged.
        if (!msk_ask.Show(confirm)) return;

        int done = 0;
        try
        {
            // Every employee is paired with every project, e.g. 3 employees and 2 projects give 6
            // Upsert calls. An exception stops the remaining pairs, earlier writes stay, and the
            // status shows the error.
            foreach (var e in emps)
                foreach (var p in projs)
                    if (Upsert(e.Code, p.Code, remove)) done++;
            UpdateStatus(remove ? (Ar ? $"تمت إزالة {done:N0} صلاحية ✓" : $"{done:N0} permission(s) removed ✓")
                                : (Ar ? $"تمت إضافة {done:N0} صلاحية ✓ — تصل للتطبيق مع المزامنة" : $"{done:N0} permission(s) added ✓ — reaches the app with sync"), true);
            // A logging failure is ignored so it cannot hide a successful save.
            try { ActivityLog.Add(remove ? "DELETE" : "UPDATE", TABLE,
                string.Join(",", projs.Select(p => p.Code)), $"{emps.Count} employees", ""); } catch { }
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
        // The grid is refreshed even after an error, so it shows what was actually written.
        LoadCurrent();
    }

    private void BtnAdd_Click(object sender, RoutedEventArgs e) => Apply(false);
    private void BtnRemove_Click(object sender, RoutedEventArgs e) => Apply(true);

    private void BtnDeleteOne_Click(object sender, RoutedEventArgs e)
    {
        if (!PermissionGate.CanEdit("attendance")) return;
        // The button's Tag carries the grid row it was clicked in; any other Tag is ignored.
        if ((sender as Button)?.Tag is not CurRow r) return;
        if (!msk_ask.Show(Ar ? $"إزالة «{r.ProjectName}» من {r.EmpName}؟" : $"Remove \"{r.ProjectName}\" from {r.EmpName}?")) return;
        // Upsert's result is ignored: removing a row that is already gone still reports success.
        try { Upsert(r.EmpCode, r.ProjectCode, true); UpdateStatus(Ar ? "تمت الإزالة ✓" : "Removed ✓", true); }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
        LoadCurrent();
    }

    private void EmpFilter_Changed(object sender, SelectionChangedEventArgs e) => ApplyEmpFilter();
    private void EmpSearch_Changed(object sender, TextChangedEventArgs e) => ApplyEmpFilter();

    private void ProjSearch_Changed(object sender, TextChangedEventArgs e)
    {
        string q = (txtProjSearch.Text ?? "").Trim().ToLowerInvariant();
        // Checked projects stay listed even when they do not match the search, so a selection is
        // never hidden from view.
        lstProjects.ItemsSource = q.Length == 0 ? _projs : _projs.Where(x => x.Search.Contains(q) || x.Selected).ToList();
    }

    private void ChkAllEmps_Click(object sender, RoutedEventArgs e)
    {
        bool on = chkAllEmps.IsChecked == true;
        // Only the shown employees are toggled; selections hidden by the filter are kept.
        foreach (var x in _shownEmps) x.Selected = on;
        UpdateEmpCount();
    }

    private void EmpCheck_Click(object sender, RoutedEventArgs e) => UpdateEmpCount();

    private void BtnRefresh_Click(object sender, RoutedEventArgs e)
    {
        // LoadAll replaces _emps with new objects, so earlier selections are dropped, and _ready
        // blocks filtering while the combo boxes are refilled.
        _ready = false;
        LoadAll();
        _ready = true;
        ApplyEmpFilter();
    }
    private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
    private void BtnHelp_Click(object sender, RoutedEventArgs e) => Work_Hub.Windows.ScreenHelp.Show(this, null);
    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        // Inside the desktop window the page closes through its page host; otherwise it detaches
        // itself from its parent container.
        if (Window.GetWindow(this) is desktop desktop) { desktop.CloseCurrentPage(); return; }
        if (Parent is ContentControl cc) cc.Content = null;
    }

    private void UpdateStatus(string msg, bool ok)
    {
        try { Helpers.Toast.Status(this, msg, ok); } catch { }
        txtStatus.Text = msg;
        // Green for success, red for failure.
        statusIndicator.Fill = B(ok ? "#22C55E" : "#EF4444");
    }

    /// <summary>
    /// Parses a "#RRGGBB" string into a new brush on each call.
    /// </summary>
    private static SolidColorBrush B(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// Swaps the page-level brush resources, so controls that refer to these keys pick up the new
    /// colors.
    /// </summary>
    public void ApplyTheme(bool isDarkMode)
    {
        _isDarkMode = isDarkMode;
        if (isDarkMode)
        {
            mainGrid.Background = B("#0F172A");
            Resources["PageBackgroundBrush"] = B("#0F172A");
            Resources["CardBackgroundBrush"] = B("#1E293B");
            Resources["LabelForegroundBrush"] = B("#94A3B8");
            Resources["ValueForegroundBrush"] = B("#E2E8F0");
        }
        else
        {
            mainGrid.Background = B("#F1F5F9");
            Resources["PageBackgroundBrush"] = B("#F1F5F9");
            Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
            Resources["LabelForegroundBrush"] = B("#64748B");
            Resources["ValueForegroundBrush"] = B("#1E293B");
        }
    }

    private void ApplyLanguage()
    {
        // Direction follows the language, so the layout mirrors in Arabic.
        FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        txtPageTitle.Text = Ar ? "مشاريع بصمة إضافية" : "Extra Check-in Projects";
        txtPageSubtitle.Text = Ar ? "السماح لموظفين محددين بالبصمة من مواقع مشاريع أخرى بالإضافة لموقعهم"
                                  : "Allow selected employees to check in at other projects' sites in addition to their own";
        lblEmpHeader.Text = Ar ? "١) اختر الموظفين" : "1) Select employees";
        lblFProject.Text = Ar ? "مشروع التسكين:" : "Assigned project:";
        lblFDept.Text = Ar ? "القسم:" : "Department:";
        txtEmpSearch.ToolTip = Ar ? "بحث بالاسم أو الرقم" : "Search by name or number";
        chkAllEmps.Content = Ar ? "تحديد الكل (المعروضون)" : "Select all (shown)";
        lblProjHeader.Text = Ar ? "٢) اختر المشاريع المسموح البصمة منها" : "2) Select the projects allowed for check-in";
        txtProjSearch.ToolTip = Ar ? "بحث فى المشاريع" : "Search projects";
        btnAdd.Content = Ar ? "➕ إضافة المشاريع للمحددين" : "➕ Add projects to selected";
        btnRemove.Content = Ar ? "➖ إزالة المشاريع من المحددين" : "➖ Remove projects from selected";
        txtHint.Text = Ar ? "الموظف يبقى مسموحاً له بموقعه الأصلى، ويُضاف إليه كل مواقع المشاريع المختارة. «البصمة من أى موقع» فى ملف الموظف تغلب هذا الإعداد."
                          : "Employees keep their own site and also get all sites of the selected projects. \"Check-in from any site\" on the employee file overrides this.";
        colNo.Header = Ar ? "رقم الموظف" : "EE No";
        colName.Header = Ar ? "الاسم" : "Name";
        colProject.Header = Ar ? "المشروع الإضافى" : "Extra project";
        txtStatus.Text = Ar ? "جاهز" : "Ready";
    }

    /// <summary>
    /// One selectable employee or project row. Only Selected raises PropertyChanged, so bound check
    /// boxes follow changes made in code, such as by ChkAllEmps_Click; DeptId and ProjectCode are
    /// filled only for employees.
    /// </summary>
    public sealed class Pick : System.ComponentModel.INotifyPropertyChanged
    {
        public string Code { get; set; } = "";
        public string Display { get; set; } = "";
        public string Search { get; set; } = "";
        public string ProjectCode { get; set; } = "";
        public string DeptId { get; set; } = "";
        private bool _sel;
        public bool Selected { get => _sel; set { _sel = value; PropertyChanged?.Invoke(this, new(nameof(Selected))); } }
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    }
    /// <summary>
    /// One grid row of current permissions, built by LoadCurrent from a table row plus the
    /// looked-up employee and project texts.
    /// </summary>
    public sealed class CurRow
    {
        public string EmpCode { get; set; } = "";
        public string EmpNo { get; set; } = "";
        public string EmpName { get; set; } = "";
        public string ProjectCode { get; set; } = "";
        public string ProjectName { get; set; } = "";
    }
}
