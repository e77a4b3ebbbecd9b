/*
 * Builds an admin report of mobile-app adoption for the current company. One server query pulls
 * every active, non-terminated employee with their device link, activation code, app version,
 * latest mobile punch and latest punch by any method, and each row becomes an AppActRow kept in
 * _all. Department and project names are first read from the local database into the two filter
 * combos, and those combo items are then reused as lookup tables when the rows are built. The
 * visible subset lives in _shown, which the CSV export writes, and ApplyFilter is re-run whenever
 * the search text, a combo or the minimum build changes. A company-wide minimum build, stored as
 * build|mode|url and editable only by admins, marks activated employees whose app is older.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Employee.Employee4
{
    /// <summary>
    /// تقرير «تفعيل التطبيق» — من فعّل تطبيق الجوال (يوجد جهاز مرتبط
    /// app_device_id) ومن سجّل حضوراً منه (بصمة فعلية بطريقة Mobile).
    /// يحمّل كل الموظفين النشطين من السيرفر مرة ويفرز بالذاكرة.
    /// </summary>
    public partial class AppActivationReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// True only for language 0; every label, name column and status text branches on it.
        /// </summary>
        private bool Ar => _language == 0;
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Set only after the combos and the minimum version are loaded; it stays false when the
        /// permission gate refuses, because the constructor returns before reaching it.
        /// </summary>
        private bool _ready;
        /// <summary>
        /// Holds every loaded row in sorted order, while _shown holds the displayed subset that the
        /// export writes.
        /// </summary>
        private List<AppActRow> _all = new();
        private List<AppActRow> _shown = new();

        // الحد الأدنى لنسخة التطبيق — إعداد على مستوى الشركة
        private const string MinVerKey = "app_min_version";
        /// <summary>
        /// 0 means no minimum is set, so Outdated then flags no one.
        /// </summary>
        private int _minBuild;

        public AppActivationReportPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // On refusal the constructor stops here, so no language, theme, combo or data load
            // happens.
            if (!PermissionGate.RequireReportAccess(this, "employees", true)) return;

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Order matters: departments and projects must already be in their combos before
            // LoadDataAsync runs, because DeptNames and ProjectNames read those items to label
            // each row.
            LoadDepartments();
            LoadProjects();
            LoadMinVersion();
            _ready = true;
            // Fire-and-forget; LoadDataAsync catches its own errors and reports them in the status
            // bar.
            _ = LoadDataAsync();
            // Button permissions are applied on Loaded, once the page's buttons exist in the
            // visual tree.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "employees");
        }

        // ══════════════════ تحميل ══════════════════

        private void LoadDepartments()
        {
            cmbDept.Items.Clear();
            // The "*" tag marks the all-departments entry, and DeptNames skips it.
            cmbDept.Items.Add(new ComboBoxItem { Content = Ar ? "كل الأقسام" : "All departments", Tag = "*" });
            try
            {
                string nameCol = Ar ? "aname" : "ename";
                // NULLIF plus ISNULL falls back to the Arabic name when the chosen language column
                // is blank, so an empty ename shows aname.
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL(NULLIF({nameCol}, ''), aname) AS nm FROM departments ORDER BY nm");
                foreach (DataRow r in dt.Rows)
                    cmbDept.Items.Add(new ComboBoxItem { Content = r["nm"]?.ToString() ?? "", Tag = r["code"]?.ToString() ?? "" });
            }
            catch { }
            // If the query failed, the combo holds only the all entry and department names in the
            // grid come out empty.
            cmbDept.SelectedIndex = 0;
        }

        private void LoadProjects()
        {
            cmbProject.Items.Clear();
            cmbProject.Items.Add(new ComboBoxItem { Content = Ar ? "كل المشاريع" : "All projects", Tag = "*" });
            // The empty tag stands for employees with no active project assignment, while "*"
            // means no project filter.
            cmbProject.Items.Add(new ComboBoxItem { Content = Ar ? "غير مسكّن على مشروع" : "Not assigned to a project", Tag = "" });
            try
            {
                string nameCol = Ar ? "aname" : "ename";
                // The deleted flag is compared as lowercased text, so both 1 and true exclude a
                // project, and NULL counts as not deleted.
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT code, ISNULL(NULLIF({nameCol}, ''), aname) AS nm FROM projects
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') ORDER BY nm");
                foreach (DataRow r in dt.Rows)
                    cmbProject.Items.Add(new ComboBoxItem { Content = $"{r["code"]} — {r["nm"]}", Tag = r["code"]?.ToString() ?? "" });
            }
            catch { }
            cmbProject.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds a case-insensitive code-to-label map from the project combo, skipping "*" and the
        /// empty unassigned entry.
        /// </summary>
        private Dictionary<string, string> ProjectNames()
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in cmbProject.Items.OfType<ComboBoxItem>())
            {
                if (c.Tag is string code && code != "*" && code.Length > 0)
                    d[code] = c.Content?.ToString() ?? code;
            }
            return d;
        }

        /// <summary>
        /// Builds the same map for departments; only "*" is skipped, so a department with an empty
        /// code would also be mapped.
        /// </summary>
        private Dictionary<string, string> DeptNames()
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in cmbDept.Items.OfType<ComboBoxItem>())
            {
                if (c.Tag is string code && code != "*")
                    d[code] = c.Content?.ToString() ?? "";
            }
            return d;
        }

        private async Task LoadDataAsync()
        {
            // Refresh stays disabled for the whole load and is re-enabled in finally, so this
            // button cannot start overlapping loads.
            btnRefresh.IsEnabled = false;
            UpdateStatus(Ar ? "جارٍ القراءة من السيرفر..." : "Reading from the server...", true);
            try
            {
                // The PostgreSQL query returns positional columns read back as f1 to f16:
                // emp_code, ee_no, Arabic name, English name, department, mobile, device flag,
                // last mobile date, project, activation code, version, platform, last seen, last
                // mobile time, last any-method time and its method. DISTINCT ON keeps one latest
                // project assignment and one latest punch per employee.
                string cc = App.CompanyId.ToString();
                // أعمدة الإصدار قد لا توجد على السيرفر —
                // احتياطياً نعيد القراءة بدون هذه الأعمدة
                string cols(bool withVer) => $@"SELECT e.emp_code, COALESCE(e.ee_no,''), COALESCE(e.full_name_ar,''), COALESCE(e.full_name_en,''),
       COALESCE(e.dept_id::text,''), COALESCE(e.mobile,''),
       CASE WHEN COALESCE(e.app_device_id,'') <> '' THEN '1' ELSE '0' END,
       COALESCE(m.last_d::text,''), COALESCE(pa.project_code,''), COALESCE(e.app_activation_code,''),
       {(withVer ? "COALESCE(e.app_version,''), COALESCE(e.app_platform,''), COALESCE(to_char(e.app_last_seen,'YYYY-MM-DD HH24:MI'),'')" : "'', '', ''")},
       COALESCE(m.last_t,''), COALESCE(a.last_t,''), COALESCE(a.meth,'')
  FROM employees e
  LEFT JOIN (SELECT DISTINCT ON (emp_code) emp_code, project_code FROM project_manpower_assign
              WHERE company_code::text = '{cc}' AND status = 'Active' AND COALESCE(is_deleted,false) = false
              ORDER BY emp_code, start_date DESC NULLS LAST) pa ON pa.emp_code = e.emp_code
  LEFT JOIN (SELECT emp_id, MAX(attendance_date) AS last_d,
                    to_char(MAX(GREATEST(check_in, COALESCE(check_out, check_in))),'YYYY-MM-DD HH24:MI') AS last_t
               FROM daily_attendance
              WHERE company_code::text = '{cc}' AND check_in_method = 'Mobile' AND COALESCE(is_deleted,false) = false
              GROUP BY emp_id) m ON m.emp_id = e.emp_code
  -- elviro 07/11 — آخر بصمة بأى طريقة (جهاز/جوال/يدوى) بالوقت وطريقتها
  LEFT JOIN (SELECT DISTINCT ON (emp_id) emp_id,
                    to_char(GREATEST(check_in, COALESCE(check_out, check_in)),'YYYY-MM-DD HH24:MI') AS last_t,
                    COALESCE(check_in_method,'') AS meth
               FROM daily_attendance
              WHERE company_code::text = '{cc}' AND check_in IS NOT NULL AND COALESCE(is_deleted,false) = false
              ORDER BY emp_id, GREATEST(check_in, COALESCE(check_out, check_in)) DESC) a ON a.emp_id = e.emp_code
 WHERE e.company_code::text = '{cc}' AND e.is_active = true AND COALESCE(e.is_deleted,false) = false
   AND COALESCE(e.emp_status,'') NOT IN ('Terminated','Resigned')";

                // rows stays null if both attempts fail, and the loop below also guards against
                // null.
                List<Dictionary<string, string>> rows = null;
                bool ok = false;
                string err = "";
                // محاولة مع أعمدة الإصدار أولاً — إن فشلت بسبب غيابها تعاد بدونها
                for (int attempt = 0; attempt < 2 && !ok; attempt++)
                {
                    // Attempt 0 asks for the version columns; attempt 1 puts empty literals in
                    // their place, so f11 to f13 keep their positions.
                    bool withVer = attempt == 0;
                    (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync(cols(withVer), 16);
                    // A failure of the second attempt ends the retry.
                    if (!ok && !withVer) break;
                    // A first failure is retried only when its error mentions "app_"; a connection
                    // error, for example, skips the second attempt and reports the first error.
                    if (!ok && !(err ?? "").Contains("app_", StringComparison.OrdinalIgnoreCase)) break;
                }
                // err holds the message of the last attempt that was made.
                if (!ok)
                {
                    UpdateStatus((Ar ? "تعذّرت القراءة من السيرفر — تأكد من الاتصال بالإنترنت. "
                                     : "Could not read from the server — check the internet connection. ") + err, false);
                    return;
                }

                var depts = DeptNames();
                var projs = ProjectNames();
                _all = new List<AppActRow>();
                foreach (var r in rows ?? new List<Dictionary<string, string>>())
                {
                    string code = r.GetValueOrDefault("f1") ?? "";
                    string enCol = r.GetValueOrDefault("f3") ?? "", arCol = r.GetValueOrDefault("f4") ?? "";
                    // With Arabic on, f3 (full_name_ar) is preferred, otherwise f4; either one
                    // falls back to the other when blank.
                    string nm = Ar ? (enCol.Length > 0 ? enCol : arCol) : (arCol.Length > 0 ? arCol : enCol);
                    string did = r.GetValueOrDefault("f5") ?? "";
                    // Only the first space-separated part of f8 is parsed with the invariant
                    // culture; if parsing fails, LastMobile is null and the employee counts as
                    // never having punched by mobile.
                    string lastMob = (r.GetValueOrDefault("f8") ?? "").Split(' ')[0];
                    DateTime? lm = DateTime.TryParse(lastMob, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : default(DateTime?);
                    bool act = r.GetValueOrDefault("f7") == "1";
                    // HasCode can be true only for non-activated employees, so the four status
                    // texts below never overlap.
                    bool hasCode = !act && (r.GetValueOrDefault("f10") ?? "").Trim().Length > 0;
                    // EmpNo falls back to emp_code when ee_no is blank.
                    string empNo = (r.GetValueOrDefault("f2") ?? "").Trim();
                    // Project shows the combo label when the code is known and the raw code
                    // otherwise. VersionText joins version and platform with " · ", skipping
                    // blanks. StatusText picks one of four states from act, lm and hasCode.
                    _all.Add(new AppActRow
                    {
                        EmpCode = code,
                        EmpNo = empNo.Length > 0 ? empNo : code,
                        Name = nm,
                        DeptId = did,
                        Dept = depts.TryGetValue(did, out var dn) ? dn : "",
                        Mobile = r.GetValueOrDefault("f6") ?? "",
                        ProjectCode = r.GetValueOrDefault("f9") ?? "",
                        Project = (r.GetValueOrDefault("f9") ?? "").Length > 0
                            ? (projs.TryGetValue(r.GetValueOrDefault("f9")!, out var pn) ? pn : r.GetValueOrDefault("f9")!)
                            : "",
                        Activated = act,
                        HasCode = hasCode,
                        Build = ParseBuild(r.GetValueOrDefault("f11")),
                        VersionText = string.Join(" · ", new[] { r.GetValueOrDefault("f11") ?? "", r.GetValueOrDefault("f12") ?? "" }.Where(v => v.Length > 0)),
                        LastSeen = r.GetValueOrDefault("f13") ?? "",
                        LastMobile = lm,
                        StatusText = act ? (lm == null ? (Ar ? "⚠ فعّل — لم يبصم" : "⚠ Activated — never punched")
                                                          : (Ar ? "✓ فعّل وبصم" : "✓ Activated & punched"))
                            : hasCode ? (Ar ? "⏳ عنده كود — لم يفعّل" : "⏳ Has code — not activated")
                                      : (Ar ? "✗ لم يفعّل — بلا كود" : "✗ Not activated — no code"),
                        LastPunch = (r.GetValueOrDefault("f14") ?? "").Length > 0 ? r.GetValueOrDefault("f14")! : (lm?.ToString("yyyy-MM-dd") ?? "—"),
                        LastAny = (r.GetValueOrDefault("f15") ?? "").Length > 0
                                    ? r.GetValueOrDefault("f15")! + ((r.GetValueOrDefault("f16") ?? "").Length > 0 ? " · " + MethodText(r.GetValueOrDefault("f16")!) : "")
                                    : "—"
                    });
                }
                // false sorts before true, so non-activated employees come first, then the list is
                // ordered by name.
                _all = _all.OrderBy(x => x.Activated).ThenBy(x => x.Name).ToList();
                // The rebuilt _all is pushed to the view through ApplyFilter before the success
                // status is shown.
                ApplyFilter();
                UpdateStatus(Ar ? $"تم التحميل من السيرفر — {DateTime.Now:HH:mm}"
                                : $"Loaded from the server — {DateTime.Now:HH:mm}", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            finally { btnRefresh.IsEnabled = true; }
        }

        /// <summary>
        /// Methods are matched trimmed and case-insensitively, so " ZK " becomes Device; an unknown
        /// value is returned as received.
        /// </summary>
        private string MethodText(string m) => (m ?? "").Trim().ToLowerInvariant() switch
        {
            "mobile" => Ar ? "جوال" : "Mobile",
            "device" or "biometric" or "fingerprint" or "zk" => Ar ? "جهاز" : "Device",
            "manual" => Ar ? "يدوي" : "Manual",
            "import" or "excel" or "sheet" => Ar ? "استيراد" : "Import",
            _ => m ?? ""
        };

        // استخراج رقم الـ Build من حقل الإصدار (يتقبل "(9)" أو رقماً مفرداً)
        private static int ParseBuild(string? v)
        {
            v = (v ?? "").Trim();
            if (v.Length == 0) return 0;
            // A build in parentheses wins, so "1.4.2 (9)" gives 9.
            Match m = Regex.Match(v, @"\((\d+)\)");
            if (m.Success && int.TryParse(m.Groups[1].Value, out int b)) return b;
            // Otherwise the trailing digits are used: "12" gives 12, "1.4.2" gives 2, and text
            // without digits gives 0.
            m = Regex.Match(v, @"(\d+)\s*$");
            return m.Success && int.TryParse(m.Groups[1].Value, out b) ? b : 0;
        }

        // ══════════════════ الحد الأدنى لنسخة التطبيق ══════════════════

        private void LoadMinVersion()
        {
            // Only admins see the minimum-version editor, and BtnSaveMin_Click checks the same
            // flag again.
            pnlMinVer.Visibility = PermissionGate.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
            cmbMinMode.Items.Clear();
            cmbMinMode.Items.Add(new ComboBoxItem { Content = Ar ? "تنبيه فقط" : "Warn only", Tag = "warn" });
            cmbMinMode.Items.Add(new ComboBoxItem { Content = Ar ? "إجبارى" : "Required", Tag = "block" });
            var raw = GridColumnLayout.GetCompany(MinVerKey) ?? "";   // "build|mode|iosurl"
            var parts = raw.Split('|');
            // A missing or non-numeric build leaves _minBuild at 0, so an empty setting gives no
            // minimum, Warn only and no URL.
            int.TryParse(parts.ElementAtOrDefault(0), out _minBuild);
            txtMinVer.Text = _minBuild > 0 ? _minBuild.ToString() : "";
            // Any mode other than "block" shows as Warn only.
            cmbMinMode.SelectedIndex = parts.ElementAtOrDefault(1) == "block" ? 1 : 0;
            txtIosUrl.Text = parts.ElementAtOrDefault(2) ?? "";
        }

        // حفظ الحد الأدنى على مستوى الشركة ليصل للتطبيق أيضاً
        private void BtnSaveMin_Click(object sender, RoutedEventArgs e)
        {
            if (!PermissionGate.IsAdmin) return;
            string txt = txtMinVer.Text?.Trim() ?? "";
            string? val = null;                       // null ⇒ حذف الإعداد
            if (txt.Length > 0)
            {
                // Zero, negative numbers and non-numbers are rejected without saving anything.
                if (!int.TryParse(txt, out int b) || b <= 0)
                {
                    msgs.Show(Ar ? "أدخل رقم البناء (Build) — رقم صحيح" : "Enter the build number (a whole number)");
                    return;
                }
                string mode = (cmbMinMode.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "warn";
                // Pipes are stripped from the URL so the saved value always splits back into three
                // parts; build 12 with Required gives "12|block|" followed by the URL.
                val = $"{b}|{mode}|" + (txtIosUrl.Text?.Trim().Replace("|", "") ?? "");
            }
            SyncService? sync = null;
            // Sync is optional; with no connection string, or if construction throws, SetCompany
            // receives null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) sync = new SyncService(App.dbConns); } catch { }
            // On failure, _minBuild and the grid stay as they were.
            if (!GridColumnLayout.SetCompany(MinVerKey, val, sync, out string err))
            {
                UpdateStatus(err, false);
                return;
            }
            // An empty box parses to 0, which clears the minimum locally to match the removed
            // setting.
            int.TryParse(txt, out _minBuild);
            UpdateStatus(val != null
                ? (Ar ? "تم حفظ الحد الأدنى لنسخة التطبيق — يصل للتطبيقات مع المزامنة ✓"
                      : "Minimum app version saved — reaches the apps with sync ✓")
                : (Ar ? "أُلغى الحد الأدنى لنسخة التطبيق ✓" : "Minimum app version removed ✓"), true);
            // Re-filters so the "old" filter reflects the new minimum. Outdated treats an
            // activated employee with Build 0 (version unknown or unparsed) as older than any
            // positive minimum, so a minimum of 12 flags both build 9 and build 0.
            ApplyFilter();
        }

        /// <summary>موظف لديه نسخة أقدم من الحد الأدنى (مفعّل فقط)</summary>
        private bool Outdated(AppActRow x) => x.Activated && _minBuild > 0 && x.Build < _minBuild;

        /// <summary>مُفعّل ولم يبصم بالجوال خلال آخر 7 أيام</summary>
        private static bool Idle7(AppActRow x) =>
            x.Activated && (!x.LastMobile.HasValue || x.LastMobile.Value.Date < DateTime.Today.AddDays(-6));

        // ══════════════════ الفرز ══════════════════

        private void UpdateKpis(List<AppActRow> scope)
        {
            // The four counts split scope by Activated, LastMobile and HasCode without overlap, so
            // they add up to total.
            int total = scope.Count;
            // Percentages are taken of the scope size, so 1 of 4 shows "1  (25%)"; an empty scope
            // shows "0" and avoids dividing by zero.
            string P(int n) => total > 0 ? $"{n:N0}  ({(n * 100.0 / total):0}%)" : "0";
            txtKpiTotal.Text = total.ToString("N0");
            txtKpiAct.Text = P(scope.Count(x => x.Activated && x.LastMobile != null));
            txtKpiNever.Text = P(scope.Count(x => x.Activated && x.LastMobile == null));
            // This card counts has-code-not-activated employees; it is separate from the 7-day
            // idle filter.
            txtKpiIdle.Text = P(scope.Count(x => !x.Activated && x.HasCode));
            txtKpiNone.Text = P(scope.Count(x => !x.Activated && !x.HasCode));
        }

        private void Search_Changed(object sender, TextChangedEventArgs e) => ApplyFilter();
        private void Filter_Changed(object sender, SelectionChangedEventArgs e) => ApplyFilter();

        /// <summary>بطاقة KPI: تضبط فلتر الحالة → يتحدث الجدول وإجماليات الملخص.</summary>
        private void Kpi_Click(object sender, MouseButtonEventArgs e)
        {
            // Each card carries a filter tag in Tag, and a tag with no matching item changes
            // nothing.
            if (sender is not FrameworkElement el || el.Tag is not string tag) return;
            foreach (var c in cmbFilter.Items.OfType<ComboBoxItem>())
                if (c.Tag as string == tag) { cmbFilter.SelectedItem = c; return; }
        }

        /// <summary>
        /// async void is used because this is an event handler; LoadDataAsync catches its own
        /// errors.
        /// </summary>
        private async void BtnRefresh_Click(object sender, RoutedEventArgs e) => await LoadDataAsync();

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The export writes only the rows currently shown.
                if (_shown.Count == 0) { msgs.Show(Ar ? "لا توجد بيانات للتصدير" : "No data to export"); return; }
                var dlg = new SaveFileDialog
                {
                    Filter = "Excel Files (*.csv)|*.csv",
                    FileName = $"App_Activation_{DateTime.Now:yyyyMMdd}"
                };
                if (dlg.ShowDialog() != true) return;
                // The header row reuses the grid's localized column headers, in the same order as
                // the data fields below.
                var lines = new List<string>
                {
                    string.Join(",", new object?[] { colNo.Header, colName.Header, colDept.Header, colProject.Header,
                        colMobile.Header, colStatus.Header, colLast.Header, colLastAny.Header, colVer.Header, colSeen.Header }.Select(h => Esc(h?.ToString())))
                };
                foreach (var x in _shown)
                    lines.Add(string.Join(",", new[] { Esc(x.EmpNo), Esc(x.Name), Esc(x.Dept), Esc(x.Project), Esc(x.Mobile), Esc(x.StatusText), Esc(x.LastPunch), Esc(x.LastAny), Esc(x.VersionText), Esc(x.LastSeen) }));
                // Encoding.UTF8 writes a byte-order mark before the lines.
                File.WriteAllLines(dlg.FileName, lines, Encoding.UTF8);
                UpdateStatus(Ar ? $"تم التصدير: {_shown.Count} سجل ✓" : $"Exported: {_shown.Count} records ✓", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Every field is quoted with inner quotes doubled, so a"b becomes "a""b", and null becomes
        /// "".
        /// </summary>
        internal static string Esc(string? v) => "\"" + (v ?? "").Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// Only hides the page; it stays loaded.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnHelp_Click(object sender, RoutedEventArgs e) => ScreenHelp.Show(this, null);

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the desktop window the page is closed through that window; otherwise it is
            // detached from its content host.
            if (Window.GetWindow(this) is desktop dw) dw.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are ignored, so the status text and the indicator dot are still
            // updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Parses a #RRGGBB string into a new brush on every call.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        public void ApplyTheme(bool isDarkMode)
        {
            // Brushes for a dark and a light palette are stored in the page's own Resources under
            // fixed keys.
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
        }

        private void ApplyLanguage()
        {
            // Arabic flips the whole page to right-to-left.
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = Ar ? "تفعيل التطبيق" : "App Activation";
            txtPageSubtitle.Text = Ar ? "من فعّل تطبيق الجوال ومن سجّل حضوراً منه (من السيرفر مباشرة)"
                : "Who activated the mobile app and who checked in from it (live from the server)";
            lblKpiTotal.Text = Ar ? "الموظفون النشطون" : "Active employees";
            lblKpiAct.Text = Ar ? "فعّل التطبيق وبصم مرة على الأقل" : "Activated & punched at least once";
            lblKpiNever.Text = Ar ? "فعّل التطبيق ولم يبصم" : "Activated, never punched";
            lblKpiIdle.Text = Ar ? "عنده كود تفعيل ولم يفعّل" : "Has activation code, not activated";
            lblKpiNone.Text = Ar ? "لم يفعّل وليس عنده كود" : "Not activated, no code";
            lblSearch.Text = Ar ? "بحث:" : "Search:";
            lblFilter.Text = Ar ? "الحالة:" : "Status:";
            lblDept.Text = Ar ? "القسم:" : "Department:";
            lblProject.Text = Ar ? "المشروع:" : "Project:";
            colProject.Header = Ar ? "المشروع" : "Project";
            colVer.Header = Ar ? "نسخة التطبيق" : "App version";
            colSeen.Header = Ar ? "آخر فتح للتطبيق" : "Last opened";
            lblMinVer.Text = Ar ? "أقل نسخة مسموحة (Build):" : "Minimum app build:";
            btnSaveMin.Content = Ar ? "حفظ" : "Save";
            txtIosUrl.ToolTip = Ar ? "رابط التطبيق فى App Store (اختيارى)" : "App Store link (optional)";
            colNo.Header = Ar ? "رقم الموظف" : "EE No";
            colName.Header = Ar ? "الاسم" : "Name";
            colDept.Header = Ar ? "القسم" : "Department";
            colMobile.Header = Ar ? "الجوال" : "Mobile";
            colStatus.Header = Ar ? "التطبيق" : "App";
            colLast.Header = Ar ? "آخر بصمة من الجوال" : "Last mobile punch";
            colLastAny.Header = Ar ? "آخر بصمة (أي طريقة)" : "Last punch (any method)";
            btnExport.ToolTip = Ar ? "تصدير إلى Excel" : "Export to Excel";
            btnRefresh.ToolTip = Ar ? "تحديث" : "Refresh";

            // The filter items are rebuilt with fixed tags; the labels change with the language,
            // but tags such as "idle7" and "old" are what Kpi_Click matches.
            cmbFilter.Items.Clear();
            // "idle7" uses Idle7, which counts a last mobile punch dated before today minus 6 days
            // as idle; on day 10 a punch on day 4 is still recent, but one on day 3 is not.
            foreach (var (tag, ar, en) in new[] {
                ("all", "الكل", "All"),
                ("act", "فعّل التطبيق", "Activated"),
                ("actp", "فعّل وبصم مرة على الأقل", "Activated & punched at least once"),
                ("never", "فعّل ولم يبصم", "Activated, never punched"),
                ("idle7", "فعّل ولا بصمة آخر 7 أيام", "Activated, no punch in 7 days"),
                ("notact", "لم يفعّل", "Not activated"),
                ("code", "عنده كود ولم يفعّل", "Has code, not activated"),
                ("none", "لم يفعّل وبلا كود", "Not activated, no code"),
                ("old", "نسخة أقدم من المسموح", "App older than the minimum")})
                cmbFilter.Items.Add(new ComboBoxItem { Content = Ar ? ar : en, Tag = tag });
            // Starts on "all", so no status filter is applied at first.
            cmbFilter.SelectedIndex = 0;
            txtStatus.Text = Ar ? "جاهز" : "Ready";
        }
    }
}
