/*
 * A WPF page where users with attendance access mark chosen active employees as exempt from
 * fingerprint or Face ID in the mobile attendance app, or remove that mark, with a reason. The
 * constructor checks the access gate, loads the project and department filters, the employee list
 * and the current exemptions, and only then enables filtering through _ready. Each exempt or
 * remove action writes one row per selected employee into the exemption table, passes the change
 * to the sync service when one was created, and logs the activity. It then reloads the exemptions
 * and the filtered list so the list marks and the grid match the database. Selection state lives
 * on shared Pick objects, so it survives filter changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Attendance.Attendance1
{
    /// <summary>
    /// استثناء البصمة
    /// ─────────────
    /// السماح لموظفين محددين بتسجيل الحضور من التطبيق دون البصمة أو الوجه، مضبوطاً
    /// بالمشروع والقسم والسبب، مسجلاً ومقفل التغيير بصلاحية.
    ///
    /// الهوية الصالحة هى كود الموظف فى جدول الموظفين، والجدول يصل إلى الهاتف
    /// مع المزامنة.
    /// </summary>
    public partial class BiometricExemptPage : UserControl, IThemeable
    {
        /// <summary>
        /// Arabic is language 0; any other value gives English, and every label, name column and
        /// message branches on Ar.
        /// </summary>
        private readonly int _language;
        private bool Ar => _language == 0;

        /// <summary>
        /// The same table name is used in every exemption query and is passed to the sync service
        /// and the activity log.
        /// </summary>
        private const string TABLE = "employee_biometric_exempt";

        private bool _isDarkMode;
        private SyncService? _sync;
        /// <summary>
        /// LoadAll clears and refills the filter combo boxes, and their change events reach
        /// ApplyEmpFilter; while this flag is false those calls return at once instead of filtering
        /// half-loaded data.
        /// </summary>
        private bool _ready;

        /// <summary>
        /// All loaded employees; _shownEmps is the subset that passes the current filters and
        /// shares the same objects, so a Selected flag set under one filter still holds under
        /// another.
        /// </summary>
        private List<Pick> _emps = new List<Pick>();
        private List<Pick> _shownEmps = new List<Pick>();
        private HashSet<string> _exempt = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public BiometricExemptPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // When access is refused the constructor stops here, leaving the page empty and _ready
            // false, so filter events do nothing.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "attendance")) return; // [gate]

            // A missing connection string or a failing constructor leaves _sync null; Upsert then
            // still writes the local table but tracks nothing for sync.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // LoadAll must fill _emps before _ready is raised, and the first ApplyEmpFilter then
            // binds the full list.
            LoadAll();
            _ready = true;
            ApplyEmpFilter();
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "attendance"); // [gate]
        }

        /// <summary>قيد «ليست محذوفة» متسامح مع تمثيلات فراغ الحذف.</summary>
        private static string NotDel(string a = "")
            => $"ISNULL(LOWER(CONVERT(VARCHAR(10), {a}is_deleted)), '0') NOT IN ('1','true')";

        // ══════════════════════════════════════════════════════════════
        // التحميل
        // ══════════════════════════════════════════════════════════════
        private void LoadAll()
        {
            // Any failing query aborts the rest of the load and shows its message in the status
            // bar; controls filled before the failure keep their items.
            try
            {
                // The chosen name column falls back to aname when it is null or empty.
                string nameCol = Ar ? "aname" : "ename";

                // فلاتر الموظفين
                cmbFProject.Items.Clear();
                // The "*" tag is the no-filter value that ApplyEmpFilter checks for.
                cmbFProject.Items.Add(new ComboBoxItem { Content = Ar ? "كل المشاريع" : "All projects", Tag = "*" });
                string pq = $"SELECT code, ISNULL(NULLIF({nameCol}, ''), aname) AS nm FROM projects WHERE {NotDel()} ORDER BY code";
                var pt = DatabaseHelper.ExecuteQuery(pq);
                foreach (DataRow r in pt.Rows)
                    cmbFProject.Items.Add(new ComboBoxItem { Content = r["code"] + " — " + r["nm"], Tag = r["code"]?.ToString() });
                cmbFProject.SelectedIndex = 0;

                cmbFDept.Items.Clear();
                cmbFDept.Items.Add(new ComboBoxItem { Content = Ar ? "كل الأقسام" : "All departments", Tag = "*" });
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL(NULLIF({nameCol}, ''), aname) AS nm FROM departments ORDER BY nm").Rows)
                    cmbFDept.Items.Add(new ComboBoxItem { Content = r["nm"]?.ToString(), Tag = r["code"]?.ToString() });
                cmbFDept.SelectedIndex = 0;

                // الموظفون وافدهم: مشروع التسكين = آخر تعيين فعّال فى جدول قوى البشرية
                string dn = Ar ? "full_name_ar" : "full_name_en";
                // Inactive status counts as active when null, and Terminated or Resigned employees
                // are left out. proj is the project of the Active, non-deleted assignment with the
                // latest start_date, or empty when none exists, so such an employee only appears
                // under "All projects".
                string eq = $@"SELECT e.emp_code, ISNULL(e.ee_no,'') AS ee_no, ISNULL(NULLIF(e.{dn},''), ISNULL(e.full_name_en, e.full_name_ar)) AS nm,
                        ISNULL(CONVERT(NVARCHAR(20), e.dept_id), '') AS dept_id,
                        ISNULL((SELECT TOP 1 pa.project_code FROM project_manpower_assign pa
                                 WHERE pa.emp_code = e.emp_code AND pa.status = 'Active' AND {NotDel("pa.")} ORDER BY pa.start_date DESC), '') AS proj
                    FROM employees e
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), e.is_active)), '1') IN ('1','true') AND {NotDel("e.")}
                      AND ISNULL(e.emp_status, '') NOT IN ('Terminated','Resigned')
                    ORDER BY nm";
                // The list is rebuilt from new objects, so a reload drops all selections.
                _emps = new List<Pick>();
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(eq).Rows)
                {
                    string code = r["emp_code"]?.ToString() ?? "";
                    string no = r["ee_no"]?.ToString() ?? "";
                    string nm = r["nm"]?.ToString() ?? "";
                    // EeNo falls back to the code when ee_no is empty. Search joins code, number
                    // and name in lower case, e.g. code E12, number 700, name Lina gives "e12 700
                    // lina".
                    _emps.Add(new Pick
                    {
                        Code = code, EeNo = no.Length > 0 ? no : code, Name = nm,
                        Search = $"{code} {no} {nm}".ToLowerInvariant(),
                        DeptId = r["dept_id"]?.ToString() ?? "", ProjectCode = r["proj"]?.ToString() ?? "",
                    });
                }

                // LoadExempt runs after _emps is filled, because it writes each employee's Display
                // text and looks up names for the grid.
                LoadExempt();
                UpdateStatus(Ar ? $"تم تحميل {_emps.Count:N0} موظف"
                                : $"Loaded {_emps.Count:N0} employees", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// تحميل المستثنين، وتثبيت علامة «مستثنى» فى نص العرض نفسه لكل موظف.
        /// </summary>
        private void LoadExempt()
        {
            // Maps each non-deleted exempt code to its reason; a repeated code keeps the last row
            // read.
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                $"SELECT emp_code, ISNULL(reason, '') AS reason FROM {TABLE} WHERE " + NotDel()).Rows)
                map[r["emp_code"]?.ToString() ?? ""] = r["reason"]?.ToString() ?? "";
            _exempt = new HashSet<string>(map.Keys, StringComparer.OrdinalIgnoreCase);

            // The exempt marker is baked into Display, so the list shows it without a separate
            // column.
            foreach (var x in _emps)
                x.Display = x.EeNo + " — " + x.Name + (_exempt.Contains(x.Code) ? (Ar ? "   ✅ مستثنى" : "   ✅ exempt") : "");

            // جدول المستثنين
            var byCode = _emps.ToDictionary(x => x.Code, x => x, StringComparer.OrdinalIgnoreCase);
            // An exempt code with no loaded employee, for example a terminated one, shows its code
            // as both number and name. Rows are sorted by name.
            var rows = map.Select(kv =>
            {
                byCode.TryGetValue(kv.Key, out var p);
                return new CurRow { EmpCode = kv.Key, EmpNo = p?.EeNo ?? kv.Key, EmpName = p?.Name ?? kv.Key, Reason = kv.Value };
            }).OrderBy(x => x.EmpName).ToList();
            dgCurrent.ItemsSource = rows;
            lblCurrent.Text = Ar ? $"المستثنون حالياً ({rows.Count:N0})"
                                 : $"Currently exempt ({rows.Count:N0})";
        }

        // ══════════════════════════════════════════════════════════════
        // القائمة
        // ══════════════════════════════════════════════════════════════
        private void ApplyEmpFilter()
        {
            if (!_ready) return;
            // A missing selection is treated as "*".
            string proj = (cmbFProject.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "*";
            string dept = (cmbFDept.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "*";
            string q = (txtEmpSearch.Text ?? "").Trim().ToLowerInvariant();

            // Project codes match ignoring case, department ids match exactly, and the search is a
            // substring test on the lower-cased Search text.
            _shownEmps = _emps.Where(x =>
                (proj == "*" || string.Equals(x.ProjectCode, proj, StringComparison.OrdinalIgnoreCase)) &&
                (dept == "*" || x.DeptId == dept) &&
                (q.Length == 0 || x.Search.Contains(q))).ToList();

            // Rebinding through null makes the list redraw with the new Display text, since Pick
            // raises change only for Selected.
            lstEmps.ItemsSource = null;
            lstEmps.ItemsSource = _shownEmps;
            // Select-all shows ticked only when every shown employee is selected; an empty list
            // leaves it unticked.
            chkAllEmps.IsChecked = _shownEmps.Count > 0 && _shownEmps.All(x => x.Selected);
            UpdateEmpCount();
        }

        private void UpdateEmpCount()
        {
            // The selected count covers all employees, hidden ones too, because Apply acts on
            // every selected employee and not just the shown ones.
            int sel = _emps.Count(x => x.Selected);
            txtEmpCount.Text = Ar ? $"المعروض {_shownEmps.Count:N0} · المحدد {sel:N0}"
                                  : $"Shown {_shownEmps.Count:N0} · Selected {sel:N0}";
        }

        // ══════════════════════════════════════════════════════════════
        // الاستثناء
        // ══════════════════════════════════════════════════════════════
        /// <summary>إدراج أو تحديث سجل استثناء (يُسجَّل فى التزامن أيضاً).</summary>
        private bool Upsert(string emp, bool deleted, string reason)
        {
            // The lookup ignores is_deleted, so re-exempting a removed employee revives the old
            // row instead of inserting a duplicate.
            bool exists = DatabaseHelper.ExecuteQuery(
                $"SELECT TOP 1 Id FROM {TABLE} WHERE emp_code = @e", new[] { new SqlParameter("@e", emp) }).Rows.Count > 0;
            // Removing a code that has no row writes nothing and returns false, so it is not
            // counted as done.
            if (deleted && !exists) return false;

            // An update with an empty reason keeps the stored one; e.g. a stored reason "travel"
            // removed with no reason gives is_deleted 1 and reason "travel". An insert only
            // happens for an add, so it always starts with is_deleted 0.
            if (exists)
                DatabaseHelper.ExecuteNonQuery(
                    $@"UPDATE {TABLE} SET is_deleted = @d, reason = CASE WHEN @r = N'' THEN reason ELSE @r END,
                       pc_nm = @pc WHERE emp_code = @e",
                    new[] { new SqlParameter("@d", deleted), new SqlParameter("@r", reason),
                    new SqlParameter("@pc", Environment.MachineName), new SqlParameter("@e", emp) });
            else
                DatabaseHelper.ExecuteNonQuery(
                    $@"INSERT INTO {TABLE} (emp_code, reason, is_deleted, company_id, Iding, pc_nm)
                       VALUES (@e, @r, 0, @c, @u, @pc)",
                    new[] { new SqlParameter("@e", emp), new SqlParameter("@r", reason),
                    new SqlParameter("@c", (object)App.CompanyId), new SqlParameter("@u", (object)App.UserCode),
                    new SqlParameter("@pc", Environment.MachineName) });

            // The reason is read back so the payload carries the stored value, including a kept
            // older reason. The record id is passed as 0, and for an update the same payload is
            // given as both old and new values.
            if (_sync != null)
            {
                string reasonNow = DatabaseHelper.ExecuteQuery(
                    $"SELECT ISNULL(reason, '') AS reason FROM {TABLE} WHERE emp_code = @e",
                    new[] { new SqlParameter("@e", emp) }).Rows.Cast<DataRow>()
                    .Select(x => x["reason"]?.ToString() ?? "").FirstOrDefault() ?? "";
                var payload = new { emp_code = emp, reason = reasonNow, is_deleted = deleted };
                if (exists) _sync.TrackUpdate(TABLE, 0, payload, payload);
                else _sync.TrackInsert(TABLE, 0, payload);
            }
            return true;
        }

        private void Apply(bool remove)
        {
            // Edit permission is checked before anything is read or asked.
            if (!Work_Hub.Services.PermissionGate.CanEdit("attendance")) { msgs.Show(Ar ? "ليست لديك صلاحية التعديل" : "You do not have edit permission"); return; } // [canEdit]
            var sel = _emps.Where(x => x.Selected).ToList();
            if (sel.Count == 0)
            {
                msgs.Show(Ar ? "حدد موظفاً واحداً على الأقل" : "Select at least one employee");
                return;
            }

            // An empty reason leaves existing reasons untouched on update.
            string reason = (txtReason.Text ?? "").Trim();
            string what = remove
                ? (Ar ? $"إلغاء استثناء {sel.Count:N0} موظف؟ سيُطلب منهم البصمة أو الوجه فى التطبيق."
                      : $"Remove the exemption for {sel.Count:N0} employee(s)? They will need fingerprint or Face ID in the app.")
                : (Ar ? $"السماح لـ {sel.Count:N0} موظف بتسجيل الحضور من التطبيق دون البصمة أو الوجه؟"
                      : $"Allow {sel.Count:N0} employee(s) to record attendance in the app without fingerprint or Face ID?");
            // Declining the confirmation returns with nothing written.
            if (!msk_ask.Show(what)) return;

            int done = 0;
            try
            {
                // Each employee is written on its own. An exception stops the loop, keeps the
                // earlier writes, shows the error, and skips clearing the selections.
                foreach (var p in sel)
                    if (Upsert(p.Code, remove, reason)) done++;
                foreach (var p in sel) p.Selected = false;

                UpdateStatus(remove
                    ? (Ar ? $"تم إلغاء استثناء {done:N0} موظف ✓" : $"Exemption removed for {done:N0} employee(s) ✓")
                    : (Ar ? $"تم استثناء {done:N0} موظف ✓ — يصل للتطبيق مع المزامنة"
                          : $"{done:N0} employee(s) exempted ✓ — reaches the app with sync"), true);
                // A logging failure is ignored. At most the first 20 codes go into the log entry.
                try
                {
                    ActivityLog.Add(remove ? "DELETE" : "UPDATE", TABLE,
                        string.Join(",", sel.Select(x => x.Code).Take(20)), reason, "");
                }
                catch { }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }

            // Reloading runs whether or not the writes succeeded, so the grid and the marks show
            // what reached the database.
            LoadExempt();
            ApplyEmpFilter();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e) => Apply(false);
        private void BtnRemove_Click(object sender, RoutedEventArgs e) => Apply(true);

        private void BtnDeleteOne_Click(object sender, RoutedEventArgs e)
        {
            if (!Work_Hub.Services.PermissionGate.CanEdit("attendance")) return; // [canEdit]
            // Each grid row's delete button carries its CurRow in Tag.
            if ((sender as Button)?.Tag is not CurRow row) return;
            if (!msk_ask.Show(Ar ? $"إلغاء استثناء {row.EmpName}؟" : $"Remove the exemption for {row.EmpName}?")) return;
            // Upsert's result is ignored, so "Removed" is shown even when no row existed.
            try { Upsert(row.EmpCode, true, ""); UpdateStatus(Ar ? "تم الإلغاء ✓" : "Removed ✓", true); }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            LoadExempt();
            ApplyEmpFilter();
        }

        // ══════════════════════════════════════════════════════════════
        // عام
        // ══════════════════════════════════════════════════════════════
        private void EmpFilter_Changed(object s, SelectionChangedEventArgs e) => ApplyEmpFilter();
        private void EmpSearch_Changed(object s, TextChangedEventArgs e) => ApplyEmpFilter();

        private void ChkAllEmps_Click(object sender, RoutedEventArgs e)
        {
            bool on = chkAllEmps.IsChecked == true;
            // Only the shown employees change; selections hidden by the filter stay as they were.
            foreach (var x in _shownEmps) x.Selected = on;
            UpdateEmpCount();
        }

        private void EmpCheck_Click(object sender, RoutedEventArgs e) => UpdateEmpCount();

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The flag is lowered so the combo events fired during reload skip filtering.
            _ready = false;
            LoadAll();
            _ready = true;
            ApplyEmpFilter();
        }

        /// <summary>
        /// Minimize only collapses the page and keeps its state.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnHelp_Click(object sender, RoutedEventArgs e) => ScreenHelp.Show(this);

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the desktop window the page is closed through it; otherwise it removes itself
            // from its parent's content.
            if (Window.GetWindow(this) is desktop dt) { dt.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, and the status text and colour are still set: green for
            // success, red for failure.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        private static System.Windows.Media.SolidColorBrush TB(string hex)
            => new System.Windows.Media.SolidColorBrush(
                (Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Both branches set the grid background and the same four brush keys in this page's
        /// resources, so switching themes replaces every value.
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
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
            }
        }

        private void ApplyLanguage()
        {
            // Arabic switches the whole page to right-to-left layout.
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = Ar ? "استثناء البصمة" : "Biometric Exemption";
            txtPageSubtitle.Text = Ar
                ? "السماح لموظفين محددين بتسجيل الحضور من التطبيق دون البصمة أو التعرّف على الوجه"
                : "Allow selected employees to record attendance in the app without fingerprint or Face ID";

            lblEmpHeader.Text = Ar ? "اختر الموظفين" : "Select employees";
            lblFProject.Text = Ar ? "مشروع التسكين:" : "Assigned project:";
            lblFDept.Text = Ar ? "القسم:" : "Department:";
            txtEmpSearch.ToolTip = Ar ? "بحث بالاسم أو الرقم" : "Search by name or number";
            chkAllEmps.Content = Ar ? "تحديد الكل (المعروضون)" : "Select all (shown)";

            lblReason.Text = Ar ? "السبب:" : "Reason:";
            btnAdd.Content = Ar ? "✔ استثناء المحددين" : "✔ Exempt selected";
            btnRemove.Content = Ar ? "✖ إلغاء استثناء المحددين" : "✖ Remove exemption";
            txtHint.Text = Ar
                ? "الأصل أن التطبيق يرفض الحضور بدون بصمة أو وجه. المستثنى يُسأل عن البصمة إن كانت مفعّلة على جهازه، ويُسمح له بدونها إن لم تكن."
                : "By default the app refuses attendance without fingerprint or Face ID. An exempt employee is still asked for it if it is enabled on the phone, and allowed without it if not.";

            colNo.Header = Ar ? "رقم الموظف" : "EE No";
            colName.Header = Ar ? "الاسم" : "Name";
            colReason.Header = Ar ? "السبب" : "Reason";
            txtStatus.Text = Ar ? "جاهز" : "Ready";
        }

        /// <summary>
        /// One employee in the pick list. Only Selected raises change notification, so checkbox
        /// bindings follow code changes from select-all and the clearing after Apply; other
        /// properties are set before binding or shown by rebinding.
        /// </summary>
        public sealed class Pick : INotifyPropertyChanged
        {
            private bool _sel;
            public bool Selected
            {
                get => _sel;
                set { _sel = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected))); }
            }
            public event PropertyChangedEventHandler? PropertyChanged;
            public string Code { get; set; } = "";
            public string EeNo { get; set; } = "";
            public string Name { get; set; } = "";
            public string Display { get; set; } = "";
            public string Search { get; set; } = "";
            public string ProjectCode { get; set; } = "";
            public string DeptId { get; set; } = "";
        }

        /// <summary>
        /// One row in the current-exemptions grid; EmpCode is the key used for single removal.
        /// </summary>
        public sealed class CurRow
        {
            public string EmpCode { get; set; } = "";
            public string EmpNo { get; set; } = "";
            public string EmpName { get; set; } = "";
            public string Reason { get; set; } = "";
        }
    }
}
