/*
 * A read-only executive dashboard that gathers, for each non-deleted project, contract value,
 * budget, actual cost, commitments, receivables and schedule progress in one SQL query, then
 * derives SPI, CPI and a Good/Watch/Risk rating per row. The constructor checks access, fills the
 * project combo, applies language and theme, sets a default date range and loads data once. Later
 * loads come from the Refresh button or a changed combo selection. Each load rebuilds the grid's
 * observable rows and then the summary cards. Printing copies those rows into static report arrays
 * on App before opening a preview window, so it reflects the last load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects10
{
    /// <summary>
    /// اللوحة التنفيذية (Executive Dashboard).
    /// شاشة قراءة فقط: تجمّع مؤشرات الأداء المالي والتنفيذي لكل مشروع من عدة مصادر حالية
    ///   • قيمة العقد       ← projects.budget
    ///   • الميزانية        ← cost_budget_items.budget_amount
    ///   • التكلفة الفعلية  ← cost_actuals.amount
    ///   • الالتزامات       ← cost_commitments.committed_amount
    ///   • المحصل           ← project_receivables.collected
    ///   • المستحق          ← project_receivables.remaining
    ///   • المخطط/الفعلي %  ← schedule_activities.planned_pct / actual_pct
    ///   • SPI / CPI        ← محسوبة
    /// لا تكتب في أي جدول.
    /// الصلاحية: exec_dashboard ضمن projects.
    /// </summary>
    public partial class ExecutiveDashboardPage : UserControl, IThemeable
    {
        /// <summary>
        /// Feature key passed with the "projects" module to both permission checks in the
        /// constructor.
        /// </summary>
        private const string FEATURE = "exec_dashboard";

        /// <summary>
        /// When this is 0, Arabic labels, Arabic name columns and right-to-left flow are used; any
        /// other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// The grid is bound to this collection once in the constructor, so LoadData clears and
        /// refills it instead of replacing it.
        /// </summary>
        private readonly ObservableCollection<ExecProjectRow> _items = new();

        // آخر مشروع تم تحميل التقرير له (فارغ = الكل)؛ يُستخدم لتجنّب إعادة التحميل
        // عندما لا يتغيّر الاختيار، ولإعادة مزامنة القائمة عند فقدان التركيز.
        private string _loadedProject = "";

        public ExecutiveDashboardPage()
        {
            // If access is refused the constructor returns here, so the combo is never filled, no
            // data loads and no search hook is attached.
            InitializeComponent();
            if (!Services.PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // Buttons are gated on Loaded rather than at once, presumably because the visual tree
            // must exist before buttons can be found.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // The row type's language is set before LoadData builds any rows, so their display
            // text follows the page language.
            ExecProjectRow.SetLanguage(_language);
            // LoadCombos must run before HookProjectSearch, so setting SelectedIndex to 0 there
            // does not yet fire the SelectionChanged handler and cause a second load.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            // Binding happens before the first LoadData, so rows added during that load appear
            // straight away.
            dgData.ItemsSource = _items;

            // الافتراضي: من بداية السنة الحالية إلى اليوم
            dpFrom.Text = new DateTime(DateTime.Today.Year, 1, 1).ToString("yyyy-MM-dd");
            // The dates are written as yyyy-MM-dd text, which DateTime.TryParse in LoadData reads
            // back; for example, on any day in a year the range runs from January 1 of that year
            // to today.
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");

            // The first load uses the combo's "All" entry, whose key is empty, so every project is
            // listed.
            LoadData();

            // بحث ذكي في المشروع: يفتح واجهة بحث وتصفية داخل القائمة
            HookProjectSearch();
        }

        // ============================================================
        //  القائمة المنسدلة للمشروع — كتابة/بحث مع التصفية والاختيار
        // ============================================================

        /// <summary>
        /// يربط القائمة المنسدلة بواجهة بحث ذكي وبتحميل تلقائي عند اختيار مشروع مختلف،
        /// ويعيد مزامنة الاختيار مع المشروع المحمّل عند فقدان التركيز دون اختيار عنصر.
        /// </summary>
        private void HookProjectSearch()
        {
            // The search helper is attached before the event handlers below, so typing filters the
            // list while only a confirmed selection triggers a load.
            Helpers.ComboSearch.Attach(cmbFilterProject);

            // أي اختيار مؤكد (من القائمة أو بالضغط) يحمّل التقرير إن تغيّر المشروع.
            // عند الضغط على زر «تحديث» نحمّل دائماً لأنه إجراء صريح.
            cmbFilterProject.SelectionChanged += (s, e) =>
            {
                // A null SelectedItem happens while the user types search text that matches
                // nothing, so no load is started for partial input.
                if (cmbFilterProject.SelectedItem == null) return;
                string chosen = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";
                // LoadData stores the chosen key in _loadedProject, so picking the same project
                // again does nothing, while the Refresh button always reloads.
                if (chosen != _loadedProject) LoadData();
            };

            // عند فقدان التركيز دون اختيار عنصر، نعيد الاختيار إلى المشروع المحمّل فعلاً،
            // فلا يتبقّى نص بحث عالق في الحقل يُستخدم في تحميل لاحق خاطئ.
            cmbFilterProject.LostKeyboardFocus += (s, e) =>
            {
                // Focus moving to a child of the combo, such as its editable text box, is ignored;
                // only focus leaving the whole control counts.
                if (cmbFilterProject.IsKeyboardFocusWithin) return;
                // Background priority defers the check until the combo has finished its own focus
                // and selection handling, so a selection made by that click is seen first.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // A real selection means the text is valid and nothing needs restoring.
                        if (cmbFilterProject.SelectedItem != null) return;
                        // The cast matches the list type LoadCombos assigns; if the source was
                        // never set, nothing is restored.
                        var all = cmbFilterProject.ItemsSource as List<KeyValuePair<string, string>>;
                        if (all == null) return;
                        // The key is compared with _loadedProject, which is empty for "All", so
                        // leaving after a failed search goes back to the first entry. FindIndex
                        // returns -1 when the loaded code no longer exists, and then the selection
                        // is left unchanged.
                        int idx = all.FindIndex(x => x.Key == _loadedProject);
                        if (idx >= 0) cmbFilterProject.SelectedIndex = idx;
                    }
                    catch { }
                }), System.Windows.Threading.DispatcherPriority.Background);
            };
        }

        /// <summary>
        /// Builds the project list as code/label pairs: the key is the trimmed code used for
        /// filtering, and the value is "code - name" for display and search.
        /// </summary>
        private void LoadCombos()
        {
            // Picks the localized name column; the query falls back to ename when that column is
            // NULL.
            string pn = _language == 0 ? "aname" : "ename";
            try
            {
                // The first entry has an empty key and means "All"; LoadData treats an empty key
                // as no project filter.
                var all = new List<KeyValuePair<string, string>>
                {
                    new("", _language == 0 ? "— الكل —" : "— All —")
                };
                // Projects are listed newest code first, matching the grid's ORDER BY p.code DESC.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({pn}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC").Rows)
                    all.Add(new(r["code"]?.ToString()?.Trim() ?? "",
                                r["code"]?.ToString()?.Trim() + " - " + r["pname"]?.ToString()?.Trim()));
                // If the query throws, the catch leaves the combo without items, SelectedValue
                // stays null, and LoadData then loads all projects.
                cmbFilterProject.ItemsSource = all;
                cmbFilterProject.DisplayMemberPath = "Value";
                cmbFilterProject.SelectedValuePath = "Key";
                // Setting the index before the SelectionChanged handler is attached avoids a
                // duplicate load during construction.
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        // ============================================================
        //  تحميل
        // ============================================================

        private void LoadData()
        {
            // Rows are cleared before the query, so a failed query leaves the grid without the
            // previous rows.
            _items.Clear();
            try
            {
                // Localized project name column, with an ename fallback in SQL.
                string pn = _language == 0 ? "aname" : "ename";
                string mn = _language == 0 ? "full_name_ar" : "full_name_en";

                // المشروع المختار يُحفظ كآخر مشروع محمّل.
                string filterProject = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";
                // The key is recorded before the query runs, so the change checks in the combo
                // handlers compare against the last attempted project even when the load fails.
                _loadedProject = filterProject;
                // Soft-deleted projects are always excluded; a project code, when present, adds an
                // exact match on the trimmed code.
                var filter = "WHERE p.is_deleted=0";
                if (!string.IsNullOrEmpty(filterProject))
                    filter += " AND LTRIM(RTRIM(p.code)) = N'" + DatabaseHelper.SafeString(filterProject) + "'";

                // شروط الفترة تُطبّق على الحركات التنفيذية (التكاليف/الالتزامات/المستحقات)
                string periodAct = "", periodComm = "", periodRecv = "";
                // Each bound is added only when its text parses, so a blank or invalid date leaves
                // that side of the period open. The period applies only to actual cost entry
                // dates, commitment PO dates and receivable due dates; contract value, budget and
                // schedule percentages are never limited by date.
                if (DateTime.TryParse(dpFrom.Text, out DateTime df))
                {
                    periodAct += $" AND a.entry_date >= '{df:yyyy-MM-dd}'";
                    periodComm += $" AND c.po_date >= '{df:yyyy-MM-dd}'";
                    periodRecv += $" AND v.due_date >= '{df:yyyy-MM-dd}'";
                }
                if (DateTime.TryParse(dpTo.Text, out DateTime dt))
                {
                    periodAct += $" AND a.entry_date <= '{dt:yyyy-MM-dd}'";
                    periodComm += $" AND c.po_date <= '{dt:yyyy-MM-dd}'";
                    periodRecv += $" AND v.due_date <= '{dt:yyyy-MM-dd}'";
                }

                // Correlated subqueries give one row per project. ISNULL turns projects with no
                // cost, budget, receivable or schedule rows into 0. Cancelled commitments are
                // excluded. Planned and actual percentages are plain averages over schedule
                // activities, not weighted. The LEFT JOIN keeps projects with no matching manager,
                // whose name then comes back NULL and becomes empty text.
                var dt2 = DatabaseHelper.ExecuteQuery($@"
SELECT p.code, ISNULL(p.{pn}, p.ename) AS pname, p.client_name,
       ISNULL(e.{mn}, e.full_name_en) AS mgr_name,
       ISNULL(p.budget,0) AS contract_value,
       (SELECT ISNULL(SUM(b.budget_amount),0) FROM cost_budget_items b
         WHERE LTRIM(RTRIM(b.project_code)) = LTRIM(RTRIM(p.code)) AND b.is_deleted=0) AS budget_amt,
       (SELECT ISNULL(SUM(a.amount),0) FROM cost_actuals a
         WHERE LTRIM(RTRIM(a.project_code)) = LTRIM(RTRIM(p.code)) AND a.is_deleted=0{periodAct}) AS actual_amt,
       (SELECT ISNULL(SUM(c.committed_amount),0) FROM cost_commitments c
         WHERE LTRIM(RTRIM(c.project_code)) = LTRIM(RTRIM(p.code)) AND c.is_deleted=0 AND ISNULL(c.po_status,N'') <> N'Cancelled'{periodComm}) AS committed_amt,
       (SELECT ISNULL(SUM(v.collected),0) FROM project_receivables v
         WHERE LTRIM(RTRIM(v.project_code)) = LTRIM(RTRIM(p.code)) AND v.is_deleted=0{periodRecv}) AS collected_amt,
       (SELECT ISNULL(SUM(v.remaining),0) FROM project_receivables v
         WHERE LTRIM(RTRIM(v.project_code)) = LTRIM(RTRIM(p.code)) AND v.is_deleted=0{periodRecv}) AS remaining_amt,
       (SELECT ISNULL(AVG(s.planned_pct),0) FROM schedule_activities s
         WHERE LTRIM(RTRIM(s.project_code)) = LTRIM(RTRIM(p.code)) AND s.is_deleted=0) AS planned_pct,
       (SELECT ISNULL(AVG(s.actual_pct),0) FROM schedule_activities s
         WHERE LTRIM(RTRIM(s.project_code)) = LTRIM(RTRIM(p.code)) AND s.is_deleted=0) AS actual_pct
FROM projects p
LEFT JOIN employees e ON LTRIM(RTRIM(p.manager_code)) = LTRIM(RTRIM(e.emp_code))
{filter} ORDER BY p.code DESC");

                // Each query row becomes one grid row; the derived indicators are computed here
                // rather than in SQL.
                foreach (DataRow r in dt2.Rows)
                {
                    // Dec maps NULL or unconvertible values to 0, which the guards below rely on.
                    decimal contract = Dec(r["contract_value"]);
                    decimal actual = Dec(r["actual_amt"]);
                    decimal planned = Dec(r["planned_pct"]);
                    decimal actualPct = Dec(r["actual_pct"]);

                    // SPI is actual progress over planned progress; for example, 40% actual
                    // against 50% planned gives 0.8. With no planned progress it is set to 0
                    // instead of dividing by zero.
                    decimal spi = planned > 0 ? actualPct / planned : 0;
                    // Earned value is the contract value scaled by actual progress; for example, a
                    // 1,000,000 contract at 40% earns 400,000.
                    decimal earned = contract * actualPct / 100m;                 // القيمة المنجزة
                    // Continuing the example, 400,000 earned against 500,000 actual cost gives a
                    // CPI of 0.8; with no recorded cost CPI is 0.
                    decimal cpi = actual > 0 ? earned / actual : 0;               // أداء التكلفة

                    // These flags keep a 0 that only means "no data" from counting as poor
                    // performance in the rating below.
                    bool hasSpi = planned > 0, hasCpi = actual > 0;
                    // Rating rules: Risk if any available index is below 0.9, otherwise Watch if
                    // any is below 1.0, otherwise Good. For example, SPI 0.95 with CPI 1.2 gives
                    // Watch, and a project with neither index gives Good.
                    string status = ((hasCpi && cpi < 0.9m) || (hasSpi && spi < 0.9m)) ? "Risk"
                                   : ((hasCpi && cpi < 1.0m) || (hasSpi && spi < 1.0m)) ? "Watch" : "Good";

                    // Text fields are trimmed to match the trimmed codes used in filtering and in
                    // the combo keys.
                    _items.Add(new ExecProjectRow {
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        ProjectName = r["pname"]?.ToString()?.Trim() ?? "",
                        ClientName = r["client_name"]?.ToString()?.Trim() ?? "",
                        ManagerName = r["mgr_name"]?.ToString()?.Trim() ?? "",
                        ContractValue = contract,
                        BudgetAmount = Dec(r["budget_amt"]),
                        ActualCost = actual,
                        CommittedAmount = Dec(r["committed_amt"]),
                        Collected = Dec(r["collected_amt"]),
                        Outstanding = Dec(r["remaining_amt"]),
                        PlannedPct = planned,
                        ActualPct = actualPct,
                        Spi = spi,
                        Cpi = cpi,
                        Status = status
                    });
                }

                // Totals are recomputed from the freshly loaded rows, so the cards always follow
                // the current filter and period.
                UpdateDashboard();
                // The count text is reused as part of the printed sub-header.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} مشروع" : $"{_items.Count} projects";
                UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Refreshed", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>يحدّث كروت الملخص بإجماليات كل المشاريع الظاهرة.</summary>
        private void UpdateDashboard()
        {
            // Sums run over the rows currently loaded, so with a single project filter the cards
            // show only that project.
            decimal tContract = _items.Sum(x => x.ContractValue);
            decimal tBudget = _items.Sum(x => x.BudgetAmount);
            decimal tActual = _items.Sum(x => x.ActualCost);
            decimal tOutstanding = _items.Sum(x => x.Outstanding);
            decimal tCollected = _items.Sum(x => x.Collected);

            txtTotContract.Text = tContract.ToString("N0", CultureInfo.InvariantCulture);
            txtTotBudget.Text = tBudget.ToString("N0", CultureInfo.InvariantCulture);
            txtTotActual.Text = tActual.ToString("N0", CultureInfo.InvariantCulture);
            txtTotCollected.Text = tCollected.ToString("N0", CultureInfo.InvariantCulture);
            txtOutstanding.Text = tOutstanding.ToString("N0", CultureInfo.InvariantCulture);
            txtProjectsCount.Text = _items.Count.ToString();

            // Average progress is a simple mean across projects, so a small project weighs as much
            // as a large one; with no rows both averages stay 0.
            decimal avgPlanned = _items.Count > 0 ? _items.Sum(x => x.PlannedPct) / _items.Count : 0;
            decimal avgActual = _items.Count > 0 ? _items.Sum(x => x.ActualPct) / _items.Count : 0;
            txtAvgPlanned.Text = avgPlanned.ToString("F1", CultureInfo.InvariantCulture) + "%";
            txtAvgActual.Text = avgActual.ToString("F1", CultureInfo.InvariantCulture) + "%";

            // مؤشرات الأداء الإجمالية (SPI / CPI)
            decimal spi = avgPlanned > 0 ? avgActual / avgPlanned : 0;
            // Overall earned value applies the average actual progress to the total contract
            // value. For example, contracts of 1,000,000 and 3,000,000 at 20% and 60% average 40%,
            // giving 1,600,000.
            decimal earned = tContract * avgActual / 100m;
            // With total actual cost 2,000,000 the example gives a CPI of 0.8; zero total cost
            // shows 0.00.
            decimal cpi = tActual > 0 ? earned / tActual : 0;
            txtSpi.Text = spi.ToString("F2", CultureInfo.InvariantCulture);
            txtCpi.Text = cpi.ToString("F2", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a database cell to decimal using invariant culture, returning 0 for null,
        /// DBNull or a value that cannot be converted, so one bad cell does not abort the whole
        /// load.
        /// </summary>
        private static decimal Dec(object o)
        {
            if (o == null || o == DBNull.Value) return 0;
            try { return Convert.ToDecimal(o, CultureInfo.InvariantCulture); } catch { return 0; }
        }

        /// <summary>نص رقمي ثابت الفواصل (لتمريره للتقرير دون اعتماد ثقافة الجهاز).</summary>
        private static string Inv(decimal d) => d.ToString(CultureInfo.InvariantCulture);

        // ============================================================
        //  طباعة
        // ============================================================

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            // Any exception while filling report data or showing the preview is shown in the
            // status bar instead of being raised.
            try
            {
                // Printing uses the loaded rows, so an empty grid stops here before any shared
                // report state is changed.
                if (_items.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                // The report title and sub-header come from the on-screen texts, so the printout
                // follows the current language and the SPI/CPI card values.
                App.rep_hed1 = txtPageTitle.Text;

                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblSpi.Text}: {txtSpi.Text} | {lblCpi.Text}: {txtCpi.Text}";

                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // The shared report settings on App persist between reports, so every width,
                // height, heading and side-column slot is reset before this report's values are
                // set.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";   // عرضي (Landscape)

                // Nine printed columns are given relative widths; the manager, committed,
                // outstanding, planned, actual % and rating grid columns are not printed.
                App.rep_cols_w[1] = 2;
                App.rep_cols_w[2] = 6;
                App.rep_cols_w[3] = 4;
                App.rep_cols_w[4] = 4;
                App.rep_cols_w[5] = 4;
                App.rep_cols_w[6] = 4;
                App.rep_cols_w[7] = 4;
                App.rep_cols_w[8] = 2;
                App.rep_cols_w[9] = 2;

                // Column titles are read from the grid headers that ApplyLanguage sets, so they
                // match the screen language.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colName.Header?.ToString() ?? "";
                App.rep_cols[3] = colClient.Header?.ToString() ?? "";
                App.rep_cols[4] = colContract.Header?.ToString() ?? "";
                App.rep_cols[5] = colBudget.Header?.ToString() ?? "";
                App.rep_cols[6] = colActual.Header?.ToString() ?? "";
                App.rep_cols[7] = colCollected.Header?.ToString() ?? "";
                App.rep_cols[8] = colSpi.Header?.ToString() ?? "";
                App.rep_cols[9] = colCpi.Header?.ToString() ?? "";

                // Each report array gets one slot more than the number of rows; only indexes 0 to
                // row count - 1 are filled below.
                int count = _items.Count + 1;
                // All 26 data arrays are reallocated even though only the first nine are filled,
                // so leftovers from an earlier report are replaced by empty arrays.
                App.data1 = new string[count]; App.data2 = new string[count]; App.data3 = new string[count];
                App.data4 = new string[count]; App.data5 = new string[count]; App.data6 = new string[count];
                App.data7 = new string[count]; App.data8 = new string[count]; App.data9 = new string[count];
                App.data10 = new string[count]; App.data11 = new string[count]; App.data12 = new string[count];
                App.data13 = new string[count]; App.data14 = new string[count]; App.data15 = new string[count];
                App.data16 = new string[count]; App.data17 = new string[count]; App.data18 = new string[count];
                App.data19 = new string[count]; App.data20 = new string[count]; App.data21 = new string[count];
                App.data22 = new string[count]; App.data23 = new string[count]; App.data24 = new string[count];
                App.data25 = new string[count]; App.data26 = new string[count];

                // Signature, last-row and color arrays are also reallocated at the same size so
                // the preview sees no stale content from another report.
                App.datasignature1 = new string[count]; App.datasignature2 = new string[count]; App.datasignature3 = new string[count];
                App.datasignature4 = new string[count]; App.datasignature5 = new string[count]; App.datasignature6 = new string[count];
                App.datasignature7 = new string[count]; App.datasignature8 = new string[count]; App.datasignature9 = new string[count];
                App.datasignature10 = new string[count]; App.datasignature11 = new string[count]; App.datasignature12 = new string[count];
                App.datasignature13 = new string[count]; App.datasignature14 = new string[count];

                App.datalast1 = new string[count]; App.datalast2 = new string[count]; App.datalast3 = new string[count];
                App.datalast4 = new string[count]; App.datalast5 = new string[count]; App.datalast6 = new string[count];
                App.datalast7 = new string[count]; App.datalast8 = new string[count]; App.datalast9 = new string[count];
                App.datalast10 = new string[count]; App.datalast11 = new string[count]; App.datalast12 = new string[count];
                App.datalast13 = new string[count]; App.datalast14 = new string[count];

                App.data_back_color = new System.Drawing.Color[count];
                App.data_Fore_color = new System.Drawing.Color[count];

                // Row values use the rows' formatted display strings rather than raw decimals, so
                // the printed numbers look like the grid.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code;
                    App.data2[i] = _items[i].ProjectName;
                    App.data3[i] = _items[i].ClientName;
                    App.data4[i] = _items[i].ContractDisplay;
                    App.data5[i] = _items[i].BudgetDisplay;
                    App.data6[i] = _items[i].ActualDisplay;
                    App.data7[i] = _items[i].CollectedDisplay;
                    App.data8[i] = _items[i].SpiDisplay;
                    App.data9[i] = _items[i].CpiDisplay;
                }

                // ReportName and the window title both use the page title; the preview is modal,
                // so this handler waits until it is closed.
                App.ReportName = txtPageTitle.Text;
                var win = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                win.ApplyTheme(_isDarkMode);
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; the loaded data and state stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnHelp_Click(object s, RoutedEventArgs e) => Windows.ProjectsHelp.Show(this, GetType().Name, _language);

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // When hosted in the desktop window the page is closed through it; otherwise it is
            // detached by clearing its ContentControl parent, and if neither applies nothing
            // happens.
            var desktop = Window.GetWindow(this) as desktop;
            if (desktop != null) desktop.CloseCurrentPage();
            else if (Parent is ContentControl c) c.Content = null;
        }

        /// <summary>
        /// Shows a message as a toast and in the inline status bar with a green or red indicator
        /// chosen by ok.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so the inline status text and indicator still update.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ============================================================
        //  الثيم
        // ============================================================

        public void ApplyTheme(bool isDarkMode)
        {
            // The chosen mode is stored so the print preview opens with the same theme.
            _isDarkMode = isDarkMode;
            // The theme swaps brushes under fixed resource keys, which XAML elements presumably
            // reference dynamically, so both branches must set the same set of keys.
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
            // إعادة رسم صفوف الجدول لتطبيق ألوان الثيم
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Builds a brush from a hex color string; a malformed string makes ColorConverter throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        // ============================================================
        //  اللغة
        // ============================================================

        private void ApplyLanguage()
        {
            // Sets the layout direction and every visible label. Grid column headers set here are
            // also the titles BtnPrint copies into the report.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "اللوحة التنفيذية";
                txtPageSubtitle.Text = "مؤشرات الأداء المالية والتنفيذية لكل المشاريع";
                lblGridTitle.Text = "ملخص المشاريع التنفيذي";
                txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; cmbFilterProject.ToolTip = "اكتب أي جزء من كود المشروع أو اسمه ثم اختره من القائمة";
                lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:";
                txtGenerateBtn.Text = "تحديث";
                lblTotContract.Text = "قيمة العقود"; lblTotBudget.Text = "الميزانيات"; lblTotActual.Text = "التكلفة الفعلية";
                lblTotCollected.Text = "المحصل"; lblOutstanding.Text = "المستحق غير المحصل";
                lblProjectsCount.Text = "عدد المشاريع"; lblAvgPlanned.Text = "متوسط المخطط"; lblAvgActual.Text = "متوسط الفعلي";
                lblSpi.Text = "مؤشر الأداء الزمني"; lblCpi.Text = "مؤشر أداء التكلفة";
                colCode.Header = "الكود"; colName.Header = "المشروع"; colClient.Header = "العميل"; colManager.Header = "مدير المشروع";
                colContract.Header = "قيمة العقد"; colBudget.Header = "الميزانية"; colActual.Header = "التكلفة الفعلية";
                colCollected.Header = "المحصل"; colOutstanding.Header = "المتبقي";
                colPlanned.Header = "المخطط %"; colActualPct.Header = "الفعلي %";
                colSpi.Header = "SPI"; colCpi.Header = "CPI"; colStatus.Header = "التقييم";
                txtHint.Text = "💡 شاشة قراءة فقط — تُجمّع الأرقام من الميزانيات والتكاليف والمستخلصات والبرنامج الزمني";
            }
            else
            {
                // The English branch sets exactly the same controls as the Arabic one, so
                // switching languages leaves no text in the other language.
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Executive Dashboard";
                txtPageSubtitle.Text = "Financial and execution KPIs across all projects";
                lblGridTitle.Text = "Executive Project Summary";
                txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; cmbFilterProject.ToolTip = "Type any part of the project code or name, then pick it from the list";
                lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:";
                txtGenerateBtn.Text = "Refresh";
                lblTotContract.Text = "Contract Value"; lblTotBudget.Text = "Budgets"; lblTotActual.Text = "Actual Cost";
                lblTotCollected.Text = "Collected"; lblOutstanding.Text = "Outstanding";
                lblProjectsCount.Text = "Projects"; lblAvgPlanned.Text = "Avg Planned"; lblAvgActual.Text = "Avg Actual";
                lblSpi.Text = "SPI"; lblCpi.Text = "CPI";
                colCode.Header = "Code"; colName.Header = "Project"; colClient.Header = "Client"; colManager.Header = "Manager";
                colContract.Header = "Contract"; colBudget.Header = "Budget"; colActual.Header = "Actual Cost";
                colCollected.Header = "Collected"; colOutstanding.Header = "Outstanding";
                colPlanned.Header = "Planned %"; colActualPct.Header = "Actual %";
                colSpi.Header = "SPI"; colCpi.Header = "CPI"; colStatus.Header = "Rating";
                txtHint.Text = "💡 Read-only screen — figures are aggregated from budgets, costs, receivables and the schedule";
            }
        }
    }
}
