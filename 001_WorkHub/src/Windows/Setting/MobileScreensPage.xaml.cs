/*
 * Lets a user choose a scope, either the company-wide default or one active employee, and set for
 * each phone-app screen in the coded catalog whether it is shown. Only the screens whose choice
 * changed are saved. The constructor applies language and theme, then fills the scope combo, which
 * loads the grid rows, and then loads two company-wide app options. LoadRows reads the company map
 * and, for an employee scope, that employee's map, then builds ScreenRow objects whose Original
 * and State start equal; HasChanges compares the two, and changing scope asks before discarding
 * edits. BtnSave_Click writes one mobile_screen_settings row per changed screen and, when a
 * SyncService exists, records each write with it, while the two checkboxes save themselves on
 * click through GridColumnLayout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Windows.Setting
{
    /// <summary>
    /// Shows or hides screens of the phone app — companywide, or per employee.
    ///
    /// It writes to mobile_screen_settings (emp_id + screen_key + is_visible +
    /// is_deleted; one row = an override, no row = the default which is visible).
    /// The company-wide default is stored under emp_id "*".
    ///
    /// The list is CODED, not read from SQL: the screens the phone knows are part
    /// of the app, so a key the phone does not recognise would mean nothing.
    /// </summary>
    public partial class MobileScreensPage : UserControl, IThemeable, IHasUnsavedChanges
    {
        /// <summary>
        /// Used only as the table name handed to the sync service; the SQL statements below spell
        /// the table name out themselves.
        /// </summary>
        private const string TABLE_NAME = "mobile_screen_settings";
        /// <summary>
        /// MODULE and SCREEN are the pair passed to every PermissionGate check on this page.
        /// </summary>
        private const string MODULE = "settings";
        private const string SCREEN = "MobileScreensForm";
        /// <summary>
        /// Serves both as the Id of the first scope combo entry and as the emp_id stored for
        /// company-default rows.
        /// </summary>
        private const string COMPANY = "*";

        /// <summary>One screen the phone knows how to draw or hide, with its owner.</summary>
        private static readonly (string Key, char Owner, string Ar, string En)[] Catalog =
        {
            ("attendance", 'E', "سجل الحضور", "Attendance Log"),
            ("leave_balance", 'E', "رصيد الإجازات", "Leave Balance"),
            ("payslip", 'E', "كشف الراتب", "Payslip"),
            ("projects", 'E', "مهام المشاريع", "Project Tasks"),
            ("leave_request", 'E', "طلب إجازة", "Leave Request"),
            ("permission_request", 'E', "طلب إذن", "Permission Request"),
            ("missing_punch", 'E', "طلب بصمة منسية", "Missing Punch Request"),
            ("overtime_request", 'E', "طلب عمل إضافي", "Overtime Request"),
            ("advance_request", 'E', "طلب سلفة أو قرض", "Advance / Loan Request"),
            ("employee_requests", 'E', "طلبات الشهادات والخطابات", "Certificates & Letters"),
            ("my_documents", 'E', "ملفاتي", "My Documents"),
            ("my_pro", 'E', "معاملاتي الحكومية", "My Government Transactions"),
            ("resignation_request", 'E', "طلب استقالة", "Resignation Request"),
            ("employee_voice", 'E', "صوت الموظف (استبيانات ومقترحات)", "Employee Voice (surveys & feedback)"),
            ("achievement", 'E', "تسجيل إنجاز", "Achievement"),
            ("field_visit", 'E', "زيارة عميل", "Client Visit"),
            ("new_client", 'E', "عميل جديد", "New Client"),
            ("my_visits", 'E', "زياراتي", "My Visits"),
            ("funding_request", 'E', "طلب دعم مالي", "Funding Request"),
            ("receivables", 'E', "المستخلصات والتحصيل", "Receivables"),
            ("tasks", 'E', "مهامي", "My Tasks"),
            ("chat", 'E', "المحادثات", "Chat"),
            ("mgr_approve_leave", 'M', "اعتماد الإجازات", "Approve Leaves"),
            ("mgr_approve_permissions", 'M', "اعتماد الأذونات والبصمات المنسية", "Approve Permissions & Missing Punches"),
            ("mgr_approve_documents", 'M', "اعتماد طلبات المستندات", "Approve Document Requests"),
            ("mgr_approve_finance", 'M', "اعتماد الإضافي والسلف والقروض", "Approve Overtime, Advances & Loans"),
            ("mgr_team_attendance", 'M', "حضور الفريق", "Team Attendance"),
            ("mgr_team_visits", 'M', "زيارات المندوبين", "Reps' Visits"),
            ("mgr_activate_device", 'M', "تفعيل جهاز", "Activate Device"),
            ("mgr_set_location", 'M', "موقع العمل", "Work Location"),
            ("mgr_assign_tasks", 'M', "مهام المندوبين", "Reps' Tasks"),
            ("mgr_assign_project_task", 'M', "تعيين مهمة مشروع", "Assign Project Task"),
            ("mgr_team_tasks", 'M', "متابعة مهام الفريق", "Team Tasks"),
            ("mgr_reports", 'M', "تقارير الإدارة", "Management Reports"),
            ("mgr_presence_gaps", 'M', "مراجعة فجوات التواجد", "Presence Gap Review"),
            ("mgr_team_tracking", 'M', "تتبّع الفريق", "Team Tracking"),
            ("sd_new_order", 'S', "أوردر جديد", "New Order"),
            ("sd_my_orders", 'S', "أوردراتي", "My Orders"),
            ("sd_delivery", 'S', "أوردرات التوزيع", "Delivery Orders"),
            ("sd_collection", 'S', "تسجيل تحصيل", "Record Collection"),
            ("sd_return", 'S', "تسجيل مرتجع", "Record Return"),
            ("sd_statement", 'S', "كشف حساب عميل", "Client Statement"),
            ("sd_manager", 'S', "لوحة المبيعات للمدير", "Manager Sales Dashboard"),
            ("vehicle_inspection", 'F', "الفحص اليومى للمركبة", "Daily Vehicle Inspection"),
            ("camp_requests", 'C', "طلبات السكن (صيانة وشكاوى)", "Accommodation Requests (maintenance & complaints)"),
            ("my_assistant", 'A', "مساعدى الذكى (بياناتى فقط)", "My AI Assistant (my own data only)"),
        };

        /// <summary>Company-wide app options, stored through GridColumnLayout.</summary>
        private const string ReqReasonRequiredKey = "mob_req_reason_required";
        /// <summary>
        /// Checking the box stores "difm" under this key; unchecking stores null through
        /// SaveOption.
        /// </summary>
        private const string PayslipFormatKey = "mob_payslip_format";

        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value gives English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws, and saves then write to SQL
        /// without sync tracking.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// The emp_id being edited, "*" for the company default; kept equal to the combo's selected
        /// Id, including when a scope change is declined.
        /// </summary>
        private string _scope = "*";
        /// <summary>
        /// Set while code fills or reverts the combo, so CmbScope_SelectionChanged ignores the
        /// selection events this raises.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// The grid's source, replaced by each LoadRows, so unsaved edits are lost whenever rows
        /// are reloaded.
        /// </summary>
        private List<ScreenRow> _rows = new();

        public MobileScreensPage()
        {
            InitializeComponent();
            // When access is refused the constructor stops here, so nothing loads and _rows stays
            // empty, which makes HasUnsavedChanges false.
            if (!PermissionGate.RequireAccess(this, MODULE, SCREEN, true)) return;
            // Button permissions are applied on each Loaded event rather than once in the
            // constructor.
            Loaded += (_, _) => PermissionGate.ApplyToButtons(this, MODULE, SCREEN);
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // Language must be set before LoadScopes, because LoadScopes calls LoadRows and every
            // row label is built from _language.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadScopes();
            LoadAppOptions();
        }

        private bool IsCompanyScope => _scope == COMPANY;
        private string ScopeEmp => _scope;

        // ---------------------------------------------------------------
        //  Scopes
        // ---------------------------------------------------------------
        private void LoadScopes()
        {
            // Keeps the ItemsSource and SelectedIndex assignments below from reloading rows
            // through the selection handler; LoadRows runs once, explicitly, after finally.
            _loading = true;
            try
            {
                var items = new List<LookupOption>
                {
                    new LookupOption
                    {
                        Id = COMPANY,
                        Name = _language == 0 ? "🏢 كل موظفى الشركة (الإعداد العام)" : "🏢 All company employees (default)"
                    }
                };

                // Picks the name in the current language and falls back to the other one: NULLIF
                // turns '' into NULL and ISNULL substitutes, so with language 0, full_name_ar ''
                // and full_name_en 'X', the result is 'X'.
                string nm = _language == 0
                    ? "ISNULL(NULLIF(full_name_ar,''), full_name_en)"
                    : "ISNULL(NULLIF(full_name_en,''), full_name_ar)";

                // is_active is compared as text so that both bit and string
                // columns are accepted.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT emp_code, {nm} AS nm FROM employees
                     WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')
                     ORDER BY {nm}");

                // Rows with a null or blank emp_code are skipped, since their Id would become an
                // empty emp_id.
                foreach (DataRow r in dt.Rows)
                {
                    string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    if (code.Length == 0) continue;
                    // The label shows code and name, but Id holds only the code, which is what
                    // saves write as emp_id.
                    items.Add(new LookupOption { Id = code, Name = "👤 " + code + " — " + r["nm"]?.ToString()?.Trim() });
                }

                // Index 0 is the company entry because it was added first, and _scope is reset to
                // match it.
                cmbScope.ItemsSource = items;
                cmbScope.SelectedIndex = 0;
                _scope = COMPANY;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            finally { _loading = false; }
            // Runs after finally, so the grid is still built from the current _scope when the
            // employee query throws.
            LoadRows();
        }

        private void CmbScope_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Ignores code-driven changes and a cleared selection.
            if (_loading || cmbScope.SelectedValue == null) return;
            string picked = cmbScope.SelectedValue.ToString() ?? COMPANY;
            // Picking the scope already shown does nothing, so edits are kept.
            if (picked == _scope) return;

            // Declining puts the old scope back under _loading, so this handler does not fire
            // again and the edited rows stay as they are.
            if (HasChanges())
            {
                if (!msk_ask.Show(_language == 0 ? "توجد تعديلات لم تُحفظ — تجاهلها؟" : "There are unsaved changes — discard them?"))
                {
                    _loading = true;
                    try { cmbScope.SelectedValue = _scope; } finally { _loading = false; }
                    return;
                }
            }
            // Accepting drops the edits, because LoadRows builds a new row list for the new scope.
            _scope = picked;
            LoadRows();
        }

        /// <summary>
        /// A row is pending only while State differs from Original, so changing V to H and back to
        /// V counts as no change.
        /// </summary>
        private bool HasChanges() => _rows.Any(r => r.State != r.Original);
        /// <summary>
        /// Exposed through IHasUnsavedChanges with the same test as HasChanges.
        /// </summary>
        public bool HasUnsavedChanges => HasChanges();

        // ---------------------------------------------------------------
        //  Rows — the company default, plus the employee's own override
        // ---------------------------------------------------------------
        private void LoadRows()
        {
            try
            {
                bool ar = _language == 0;

                bool companyScope = IsCompanyScope;

                // One read each; scope decides which one the page edits.
                var companyMap = ReadScope(COMPANY);
                // In company scope the employee map is left empty and is never read.
                var empMap = companyScope ? new Dictionary<string, bool>() : ReadScope(ScopeEmp);

                var choices = new List<LookupOption>
                {
                    new LookupOption { Id = "V", Name = ar ? "✅ ظاهرة" : "✅ Visible" },
                    new LookupOption { Id = "H", Name = ar ? "🚫 مخفية" : "🚫 Hidden" },
                };

                _rows = new List<ScreenRow>();
                // Screens of add-ons that are not active are left out of the list.
                bool vsales = AddonGate.IsActive("sales_dist");
                foreach (var (key, owner, nameAr, nameEn) in Catalog)
                {
                    // Owner letters 'S', 'F', 'C' and 'A' depend on an add-on; 'E' and 'M' screens
                    // are always listed.
                    if (owner == 'S' && !vsales) continue;
                    if (owner == 'F' && !AddonGate.IsActive("fleet")) continue;
                    if (owner == 'C' && !AddonGate.IsActive("camp")) continue;
                    if (owner == 'A' && !AddonGate.IsActive("ai")) continue;

                    // A screen with no company row is visible. For example, no "*" row for
                    // "payslip" means shown, while a row with is_visible 0 means hidden.
                    bool companyHas = companyMap.TryGetValue(key, out bool cv);
                    bool companyShows = !companyHas ? true : cv;
                    // companyWord goes into the employee "Company default" option label, and
                    // companyText fills the company column.
                    string companyWord = companyShows ? (ar ? "ظاهرة" : "visible") : (ar ? "مخفية" : "hidden");
                    string companyText = companyShows
                        ? (ar ? "✅ ظاهرة" : "✅ Visible")
                        : (ar ? "🚫 مخفية" : "🚫 Hidden");

                    string state;
                    List<LookupOption> options;
                    // Company scope offers only V and H, so "D" never occurs there; a screen with
                    // no stored row starts as V and is written only if the user changes it.
                    if (companyScope)
                    {
                        // The company page edits the company default itself.
                        state = companyShows ? "V" : "H";
                        options = choices;
                    }
                    else
                    {
                        // A stored, non-deleted override gives V or H. Anything else, including
                        // rows filtered out by ReadScope as deleted, shows as "D".
                        if (empMap.TryGetValue(key, out bool ev))
                            state = ev ? "V" : "H";
                        else
                            state = "D"; // follow the company
                        // Each row gets its own list because the "D" label names that screen's
                        // company value.
                        options = new List<LookupOption>
                        {
                            new LookupOption { Id = "D", Name = ar ? "↩ حسب الشركة (" + companyWord + ")" : "↩ Company default (" + companyWord + ")" },
                            new LookupOption { Id = "V", Name = ar ? "✅ ظاهرة لهذا الموظف" : "✅ Visible for this employee" },
                            new LookupOption { Id = "H", Name = ar ? "🚫 مخفية عن هذا الموظف" : "🚫 Hidden for this employee" },
                        };
                    }

                    _rows.Add(new ScreenRow
                    {
                        Key = key,
                        Section = owner switch
                        {
                            'M' => ar ? "👔 المدير" : "👔 Manager",
                            'S' => ar ? "🚚 المبيعات" : "🚚 Sales",
                            'F' => ar ? "🚌 الأسطول" : "🚌 Fleet",
                            'C' => ar ? "🏠 السكن" : "🏠 Accommodation",
                            'A' => ar ? "🤖 الذكاء الاصطناعى" : "🤖 AI",
                            _ => ar ? "👤 الموظف" : "👤 Employee",
                        },
                        Name = ar ? nameAr : nameEn,
                        CompanyText = companyText,
                        Options = options,
                        Original = state,
                        State = state
                    });
                }

                dgScreens.ItemsSource = null;
                dgScreens.ItemsSource = _rows;

                // The company-vs-employee column is meaningless on the company
                // page, where everything follows itself.
                colCompany.Visibility = companyScope ? Visibility.Collapsed : Visibility.Visible;

                txtScopeHint.Text = companyScope
                    ? (ar ? "الإعداد العام يطبَّق على كل موظفى الشركة. اختر موظفاً لتضع له استثناءً يغلب الإعداد العام."
                          : "The default applies to every employee. Pick an employee to set an exception that overrides it.")
                    : (ar ? "«حسب الشركة» = لا استثناء لهذا الموظف، فيتبع الإعداد العام. أى اختيار آخر يغلب الإعداد العام لهذا الموظف فقط."
                          : "\"Company default\" = no exception, the employee follows the default. Any other choice overrides it for this employee only.");

                // Counts only explicit "H" states, so in employee scope a "D" row whose company
                // value is hidden is not included in the count.
                int hidden = _rows.Count(r => r.State == "H");
                UpdateStatus(ar ? $"تم التحميل — {_rows.Count} شاشة، المخفى منها {hidden}" : $"Loaded — {_rows.Count} screens, {hidden} hidden", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>screen_key => is_visible for one scope (a real emp_id or "*"), ignoring deleted rows.</summary>
        private Dictionary<string, bool> ReadScope(string empId)
        {
            // Keys are matched case-insensitively, so a stored "Payslip" matches the catalog key
            // "payslip".
            var map = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            // A NULL is_deleted counts as not deleted.
            var dt = DatabaseHelper.ExecuteQuery(@"SELECT screen_key, is_visible FROM mobile_screen_settings
                   WHERE emp_id = @e AND ISNULL(is_deleted, 0) = 0", new SqlParameter("@e", empId));
            foreach (DataRow r in dt.Rows)
                map[r["screen_key"]?.ToString()?.Trim() ?? ""] = BoolOf(r["is_visible"], true);
            return map;
        }

        /// <summary>
        /// Returns fallback for null, DBNull or a value Convert.ToBoolean rejects. Numbers convert
        /// as nonzero = true and "True"/"false" strings convert, but the string "1" throws
        /// FormatException and so gives fallback.
        /// </summary>
        private static bool BoolOf(object o, bool fallback)
        {
            if (o == null || o == DBNull.Value) return fallback;
            try { return Convert.ToBoolean(o); }
            catch { return fallback; }
        }

        /// <summary>
        /// Sets every listed row to V, including employee rows on "D", which turns them into stored
        /// overrides on save; each State set raises PropertyChanged so the grid refreshes.
        /// </summary>
        private void BtnShowAll_Click(object s, RoutedEventArgs e)
        {
            foreach (var r in _rows) r.State = "V";
        }
        /// <summary>
        /// Same as Show all but with H; in employee scope this overrides the company value for
        /// every listed screen.
        /// </summary>
        private void BtnHideAll_Click(object s, RoutedEventArgs e)
        {
            foreach (var r in _rows) r.State = "H";
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Saving needs either the edit or the add right; the option checkboxes need the edit
            // right.
            if (!PermissionGate.CanEditScreen(MODULE, SCREEN) &&
                !PermissionGate.CanAddScreen(MODULE, SCREEN))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }

            var changed = _rows.Where(r => r.State != r.Original).ToList();
            if (changed.Count == 0)
            {
                UpdateStatus(_language == 0 ? "لا توجد تعديلات" : "Nothing changed", true);
                return;
            }

            // The scope is captured once, so every row in this save goes to the same emp_id.
            string emp = ScopeEmp;
            int done = 0;
            try
            {
                foreach (var r in changed)
                {
                    // The check includes deleted rows, so a removed override is revived by UPDATE
                    // instead of being inserted a second time.
                    bool exists = DatabaseHelper.ExecuteQuery(
                        "SELECT TOP 1 Id FROM mobile_screen_settings WHERE emp_id = @e AND screen_key = @k",
                        new SqlParameter("@e", emp), new SqlParameter("@k", r.Key)).Rows.Count > 0;
                    // Mapping: D gives deleted true with visible true, H gives visible false, and
                    // V gives visible true.
                    bool deleted = r.State == "D";   // follow the company again
                    bool visible = r.State != "H";

                    // Following the company was never stored, so there is nothing to undo.
                    if (deleted && !exists) { r.Original = r.State; continue; }

                    // is_deleted is written from the state, so choosing V or H on a deleted row
                    // makes it active again.
                    if (exists)
                    {
                        DatabaseHelper.ExecuteNonQuery(@"UPDATE mobile_screen_settings SET is_visible = @v, is_deleted = @d
                               WHERE emp_id = @e AND screen_key = @k",
                            new SqlParameter("@v", visible), new SqlParameter("@d", deleted),
                            new SqlParameter("@e", emp), new SqlParameter("@k", r.Key));
                    }
                    else
                    {
                        // New rows always start with is_deleted 0 and record the company, the
                        // current user code and the machine name.
                        DatabaseHelper.ExecuteNonQuery(@"INSERT INTO mobile_screen_settings (emp_id, screen_key, is_visible, is_deleted, company_id, Iding, pc_nm)
                               VALUES (@e, @k, @v, 0, @c, @u, @pc)",
                            new SqlParameter("@e", emp), new SqlParameter("@k", r.Key),
                            new SqlParameter("@v", visible),
                            new SqlParameter("@c", App.CompanyId),
                            new SqlParameter("@u", App.UserCode),
                            new SqlParameter("@pc", Environment.MachineName));
                    }

                    // The sync record carries the key columns and the new values; an existing row
                    // is tracked as an update and a new one as an insert.
                    if (_syncService != null)
                    {
                        var d = new { emp_id = emp, screen_key = r.Key, is_visible = visible, is_deleted = deleted };
                        if (exists) _syncService.TrackUpdate(TABLE_NAME, 0, d, d);
                        else _syncService.TrackInsert(TABLE_NAME, 0, d);
                    }
                    // Original is updated row by row, so when a later row throws, the earlier rows
                    // stay saved and the rest remain pending while the status shows the error.
                    r.Original = r.State;
                    done++;
                }

                UpdateStatus(_language == 0
                    ? $"✅ تم حفظ {done} تعديل — يظهر على الجوال عند التحديث التالى"
                    : $"✅ Saved {done} change(s) — the app picks them up on its next refresh", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ---------------------------------------------------------------
        //  Shell
        // ---------------------------------------------------------------
        private void BtnHelp_Click(object s, RoutedEventArgs e) => ProjectsHelp.Show(this, nameof(MobileScreensPage), _language);
        /// <summary>
        /// Only collapses the control, so rows and pending edits are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window the page closes through CloseCurrentPage; otherwise it
            // clears its host's Content.
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl c) c.Content = null;
        }

        /// <summary>
        /// Parses a colour string into a new brush on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// A failing Toast is ignored, so the status bar text and the indicator still update; ok
        /// chooses the indicator colour.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); }
            catch { }
            txtStatusBar.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Stores the mode, rewrites the named brushes in this control's Resources, and sets the
        /// three card panels directly.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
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
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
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
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // The card colour matches CardBackgroundBrush in each mode.
            var panel = _isDarkMode ? TB("#1E293B") : Brushes.White;
            cardHeader.Background = panel;
            cardScope.Background = panel;
            cardGrid.Background = panel;
        }

        private void ApplyLanguage()
        {
            // Sets only the fixed texts; grid row labels and the scope hint come from LoadRows.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "شاشات تطبيق الجوال";
                txtPageSubtitle.Text = "إظهار أو إخفاء شاشات التطبيق لكل الشركة أو لموظف بعينه";
                lblScope.Text = "🎯 النطاق:";
                lblAppOptions.Text = "⚙️ خيارات التطبيق للشركة:";
                chkReqReasonRequired.Content = "«تفاصيل / سبب الطلب» إجبارى فى الطلبات";
                chkPayslipDifm.Content = "قسيمة الراتب بنموذج «المبلغ / المكتسب»";
                txtShowAllBtn.Text = "إظهار الكل";
                txtHideAllBtn.Text = "إخفاء الكل";
                txtSaveBtn.Text = "حفظ";
                colSection.Header = "القسم";
                colScreen.Header = "الشاشة";
                colCompany.Header = "إعداد الشركة";
                colState.Header = "الحالة";
                txtStatusBar.Text = "جاهز";
                txtHint.Text = "💡 الشاشة المخفية تختفى من التطبيق عند فتحه التالى أو عند السحب للتحديث";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Mobile App Screens";
                txtPageSubtitle.Text = "Show or hide app screens for the whole company or for one employee";
                lblScope.Text = "🎯 Scope:";
                lblAppOptions.Text = "⚙️ Company app options:";
                chkReqReasonRequired.Content = "\"Details / Reason\" is mandatory in requests";
                chkPayslipDifm.Content = "Payslip in \"Amount / Earned\" format";
                txtShowAllBtn.Text = "Show all";
                txtHideAllBtn.Text = "Hide all";
                txtSaveBtn.Text = "Save";
                colSection.Header = "Section";
                colScreen.Header = "Screen";
                colCompany.Header = "Company setting";
                colState.Header = "State";
                txtStatusBar.Text = "Ready";
                txtHint.Text = "💡 A hidden screen disappears from the app the next time it opens or on pull-to-refresh";
            }
        }

        /// <summary>
        /// Company-wide settings the phone reads that are not screens:
        ///
        ///   mob_payslip_format       'difm' = the Amount and Earned payslip layout
        ///   mob_req_reason_required  '1' = the details box of every request is mandatory
        ///
        /// Only users who may edit this screen can change them.
        /// </summary>
        private void LoadAppOptions()
        {
            // Checked only when the stored value is exactly "1"; a missing key leaves the box
            // unchecked.
            chkReqReasonRequired.IsChecked = GridColumnLayout.GetCompany(ReqReasonRequiredKey) == "1";
            // Matches "difm" in any letter case.
            chkPayslipDifm.IsChecked = string.Equals(GridColumnLayout.GetCompany(PayslipFormatKey), "difm", StringComparison.OrdinalIgnoreCase);
            // Only the edit right enables these boxes, while Save also accepts the add right.
            bool ok = PermissionGate.CanEditScreen(MODULE, SCREEN);
            chkReqReasonRequired.IsEnabled = ok;
            chkPayslipDifm.IsEnabled = ok;
        }

        /// <summary>
        /// Each checkbox saves itself immediately and does not wait for the Save button.
        /// </summary>
        private void ChkReqReasonRequired_Click(object s, RoutedEventArgs e)
            => SaveOption(chkReqReasonRequired, ReqReasonRequiredKey, "1");

        private void ChkPayslipDifm_Click(object s, RoutedEventArgs e)
            => SaveOption(chkPayslipDifm, PayslipFormatKey, "difm");

        private void SaveOption(CheckBox chk, string key, string onValue)
        {
            // By the time Click runs, WPF has already toggled IsChecked, so this is the new value.
            bool on = chk.IsChecked == true;
            string err;
            // Unchecking stores null for the key rather than an "off" value.
            if (!GridColumnLayout.SetCompany(key, on ? onValue : null, _syncService, out err))
            {
                // On failure the box is flipped back so it matches the stored value.
                chk.IsChecked = !on;
                UpdateStatus(err, false);
                return;
            }
            UpdateStatus(_language == 0
                ? "✅ تم حفظ الخيار — يظهر فى التطبيق عند فتح الشاشة التالى"
                : "✅ Option saved — applies in the app the next time the screen opens", true);
        }

        /// <summary>One screen as the grid sees it.</summary>
        public class ScreenRow : INotifyPropertyChanged
        {
            public string Key { get; set; } = "";
            public string Section { get; set; } = "";
            public string Name { get; set; } = "";
            public string CompanyText { get; set; } = "";

            /// <summary>
            /// Starts as "" and is set by LoadRows to "V", "H" or "D".
            /// </summary>
            private string _state = "";
            /// <summary>"V" visible, "H" hidden, "D" default (company value applies).</summary>
            public string State { get => _state; set { _state = value; OnChanged(); } }

            public List<LookupOption> Options { get; set; } = new();
            /// <summary>
            /// Does not raise PropertyChanged, since only State is compared against it and it is
            /// not shown in the grid.
            /// </summary>
            public string Original { get; set; } = "";

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// CallerMemberName fills in "State", the only caller, so the grid rebinds that column;
            /// the event fires on every set, even when the value is unchanged.
            /// </summary>
            private void OnChanged([CallerMemberName] string p = null)
                => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p));
        }
    }
}
