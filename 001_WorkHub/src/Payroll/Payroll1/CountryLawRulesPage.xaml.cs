/*
 * A WPF page for viewing and editing labor law rules kept in the country_law_rules table, one row
 * per country code and worker category, covering leave tiers, end-of-service tiers, resignation
 * multipliers and exit permit policy. The constructor checks "payroll" access, may create a
 * SyncService, then applies language and theme and loads the rows. LoadData fills _rows with rows
 * not marked deleted and binds a copy of that list to the grid. Save walks the grid's items,
 * normalises each key, and calls UpsertRule, which updates or inserts by (country_code,
 * worker_category) and may record the change for sync. Save, Reload and Restore Defaults each
 * clear the EOSCalculator cache and then reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Payroll.Payroll1
{
    /// <summary>
    /// Grid row model whose property names match the table's column names, so the grid binds to it
    /// and LoadData maps columns onto it one for one. The initializer defaults apply to rows built
    /// in code, and LoadData uses the same numbers as fallbacks for NULL numeric columns.
    /// </summary>
    public class CountryLawRuleRow
    {
        /// <summary>
        /// Database identity value, filled only by LoadData; saving matches rows on country_code
        /// and worker_category, never on Id.
        /// </summary>
        public int    Id                     { get; set; }
        public string country_code           { get; set; } = "QA";
        public string worker_category        { get; set; } = "Default";
        public string aname                  { get; set; } = "";
        public string ename                  { get; set; } = "";
        /// <summary>
        /// The grid labels leave_tier1_days as leave before leave_tier_change_years and
        /// leave_tier2_days as leave after it. With the defaults that is 21 days, then 30 days from
        /// year 5.
        /// </summary>
        public int    leave_tier1_days       { get; set; } = 21;
        public int    leave_tier2_days       { get; set; } = 30;
        public decimal leave_tier_change_years { get; set; } = 5.0m;
        /// <summary>
        /// eos_min_years is labelled as the minimum service for end-of-service pay; the two eos day
        /// counts are days per year before and after eos_tier_change_years.
        /// </summary>
        public decimal eos_min_years         { get; set; } = 1.0m;
        public int    eos_tier1_days         { get; set; } = 21;
        public int    eos_tier2_days         { get; set; } = 30;
        public decimal eos_tier_change_years { get; set; } = 5.0m;
        public decimal resign_min_years      { get; set; } = 0m;
        /// <summary>
        /// resign_tier1_max and resign_tier2_max are the year limits between the three resignation
        /// tiers, and each resign_tierN_mult is the multiplier for its tier; all three multipliers
        /// default to 1.0.
        /// </summary>
        public decimal resign_tier1_max      { get; set; } = 5.0m;
        public decimal resign_tier1_mult     { get; set; } = 1.0m;
        public decimal resign_tier2_max      { get; set; } = 10.0m;
        public decimal resign_tier2_mult     { get; set; } = 1.0m;
        public decimal resign_tier3_mult     { get; set; } = 1.0m;
        public string exit_permit_policy     { get; set; } = "None";
        public string law_reference          { get; set; } = "";
        public bool   is_active              { get; set; } = true;
        public bool   IsNew                  { get; set; } = false;
    }

    public partial class CountryLawRulesPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and a right-to-left layout; any other value selects English.
        /// </summary>
        private int  _language;
        private bool _isDarkMode;
        /// <summary>
        /// Refilled by each LoadData. The grid receives a copy of this list holding the same row
        /// objects, so edits to cells change these objects, while Save reads dgRules.ItemsSource
        /// rather than _rows.
        /// </summary>
        private List<CountryLawRuleRow> _rows = new List<CountryLawRuleRow>();
        /// <summary>
        /// Stays null when there is no connection string or when the constructor threw; UpsertRule
        /// then skips change tracking.
        /// </summary>
        private SyncService? _syncService;

        public CountryLawRulesPage()
        {
            InitializeComponent();
            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;
            // If access is denied the constructor stops here, so the page shows no data and no
            // language or theme settings.
            if (!PermissionGate.RequireAccess(this, "payroll")) return;
            // Button permissions are reapplied every time the page raises Loaded, not only once.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "payroll");
            // Any failure while creating the sync service is swallowed; the only effect is that
            // saves are not tracked for sync.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // ApplyLanguage runs before LoadData so the name column is already bound to aname or
            // ename when the rows arrive.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
        }

        // ════════════════════════════════════════════
        // Data
        // ════════════════════════════════════════════
        private void LoadData()
        {
            // Any failure, including a bad value in a Convert call, ends up in the status text. In
            // that case _rows may be partly filled and the grid keeps its previous ItemsSource.
            try
            {
                _rows.Clear();
                // The is_deleted filter converts the value to lowercase text and treats NULL as
                // '0'. A bit 1, or the strings '1', 'True' or 'true', hide the row, and NULL or 0
                // keep it. Ordering by country, then category, fixes the grid order.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT Id, country_code, worker_category, aname, ename,
                           leave_tier1_days, leave_tier2_days, leave_tier_change_years,
                           eos_min_years, eos_tier1_days, eos_tier2_days, eos_tier_change_years,
                           resign_min_years, resign_tier1_max, resign_tier1_mult,
                           resign_tier2_max, resign_tier2_mult, resign_tier3_mult,
                           ISNULL(exit_permit_policy, 'None') AS exit_permit_policy,
                           law_reference, is_active
                    FROM country_law_rules
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                    ORDER BY country_code, worker_category");

                // A NULL text column arrives as DBNull, whose ToString() returns an empty string.
                // The ?? fallbacks therefore do not fire for it, so a NULL country_code loads as
                // "" rather than "QA". A NULL is_active loads as false.
                foreach (System.Data.DataRow r in dt.Rows)
                    _rows.Add(new CountryLawRuleRow
                    {
                        Id                   = Convert.ToInt32(r["Id"]),
                        country_code         = r["country_code"]?.ToString() ?? "QA",
                        worker_category      = r["worker_category"]?.ToString() ?? "Default",
                        aname                = r["aname"]?.ToString() ?? "",
                        ename                = r["ename"]?.ToString() ?? "",
                        leave_tier1_days     = SafeInt(r["leave_tier1_days"], 21),
                        leave_tier2_days     = SafeInt(r["leave_tier2_days"], 30),
                        leave_tier_change_years = SafeDec(r["leave_tier_change_years"], 5.0m),
                        eos_min_years        = SafeDec(r["eos_min_years"], 1.0m),
                        eos_tier1_days       = SafeInt(r["eos_tier1_days"], 21),
                        eos_tier2_days       = SafeInt(r["eos_tier2_days"], 30),
                        eos_tier_change_years = SafeDec(r["eos_tier_change_years"], 5.0m),
                        resign_min_years     = SafeDec(r["resign_min_years"], 0m),
                        resign_tier1_max     = SafeDec(r["resign_tier1_max"], 5m),
                        resign_tier1_mult    = SafeDec(r["resign_tier1_mult"], 1m),
                        resign_tier2_max     = SafeDec(r["resign_tier2_max"], 10m),
                        resign_tier2_mult    = SafeDec(r["resign_tier2_mult"], 1m),
                        resign_tier3_mult    = SafeDec(r["resign_tier3_mult"], 1m),
                        exit_permit_policy   = r["exit_permit_policy"]?.ToString() ?? "None",
                        law_reference        = r["law_reference"]?.ToString() ?? "",
                        is_active            = r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"])
                    });

                // ToList gives the grid its own list, so clearing _rows on the next load does not
                // disturb the list the grid is still showing.
                dgRules.ItemsSource = _rows.ToList();
                txtCount.Text       = _rows.Count.ToString();
                // Checked for null, unlike txtCount, so this count is written only when that
                // element exists.
                if (txtHeaderCount != null) txtHeaderCount.Text = _rows.Count.ToString();
                txtStatus.Text = _language == 0 ? "✓ تم تحميل القواعد" : "✓ Loaded";
            }
            catch (Exception ex) { txtStatus.Text = "⚠ " + ex.Message; }
        }

        /// <summary>
        /// NULL (DBNull) or a missing value gives the default. Any other value goes through
        /// Convert, which throws on text that is not numeric; LoadData's handler catches that.
        /// </summary>
        private static int SafeInt(object v, int def) => v != null && v != DBNull.Value ? Convert.ToInt32(v) : def;
        private static decimal SafeDec(object v, decimal def) => v != null && v != DBNull.Value ? Convert.ToDecimal(v) : def;

        // ════════════════════════════════════════════
        // Save
        // ════════════════════════════════════════════
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Counts only rows that reached UpsertRule; skipped blank rows are not included.
                int saved = 0;
                // A List<CountryLawRuleRow> converts to IEnumerable<object> through covariance. A
                // null ItemsSource becomes an empty sequence, and the save then reports 0 rules.
                foreach (var item in dgRules.ItemsSource as IEnumerable<object>
                    ?? Enumerable.Empty<object>())
                {
                    // Rows with a blank country code are skipped, because the code is half of the
                    // key that UpsertRule matches on.
                    if (item is not CountryLawRuleRow r || string.IsNullOrWhiteSpace(r.country_code))
                        continue;

                    // The key is normalised in place on the row object. For example, " qa " with a
                    // blank category becomes "QA"/"Default", and the grid shows the change even if
                    // a later row fails.
                    r.country_code    = r.country_code.Trim().ToUpperInvariant();
                    r.worker_category = string.IsNullOrWhiteSpace(r.worker_category) ? "Default" : r.worker_category.Trim();
                    // Each row uses its own connection and there is no surrounding transaction. If
                    // one row throws, the rows before it stay saved, the rest are not attempted,
                    // and the page does not reload.
                    UpsertRule(r);
                    saved++;
                }
                // The calculator cache is cleared only after the whole loop succeeds, so the
                // calculator next reads the rules just written.
                EOSCalculator.InvalidateCache();
                txtStatus.Text = _language == 0 ? $"✓ تم حفظ {saved} قاعدة (وستقرأ الحاسبة القيم الجديدة فوراً)" : $"✓ Saved {saved} rules";
                // Reloading brings in database Ids for inserted rows and drops any rows that were
                // skipped.
                LoadData();
            }
            catch (Exception ex) { txtStatus.Text = "⚠ " + ex.Message; }
        }

        /// <summary>
        /// Runs an update first and inserts only when no row matched the (country_code,
        /// worker_category) pair. It then optionally tells the sync service which of the two
        /// happened.
        /// </summary>
        private void UpsertRule(CountryLawRuleRow r)
        {
            using var conn = new System.Data.SqlClient.SqlConnection(App.dbConns);
            conn.Open();

            // Number of rows the UPDATE changed; 0 means the key pair does not exist yet and
            // selects the insert branch.
            int ok;
            using (var cmd = new System.Data.SqlClient.SqlCommand(@"
                UPDATE country_law_rules SET
                    aname=@aname, ename=@ename,
                    leave_tier1_days=@leave_tier1_days,
                    leave_tier2_days=@leave_tier2_days,
                    leave_tier_change_years=@leave_tier_change_years,
                    eos_min_years=@eos_min_years,
                    eos_tier1_days=@eos_tier1_days,
                    eos_tier2_days=@eos_tier2_days,
                    eos_tier_change_years=@eos_tier_change_years,
                    resign_min_years=@resign_min_years,
                    resign_tier1_max=@resign_tier1_max,
                    resign_tier1_mult=@resign_tier1_mult,
                    resign_tier2_max=@resign_tier2_max,
                    resign_tier2_mult=@resign_tier2_mult,
                    resign_tier3_mult=@resign_tier3_mult,
                    exit_permit_policy=@exit_permit_policy,
                    law_reference=@law_reference, is_active=@is_active,
                    modified_by=@user_code, modified_date=GETDATE()
                WHERE country_code=@country_code AND worker_category=@worker_category", conn))
            {
                AddRuleParameters(cmd, r);
                cmd.Parameters.AddWithValue("@user_code", App.UserCode);
                ok = cmd.ExecuteNonQuery();
            }

            // If the update matched more than one row, ok is greater than 1, no insert happens,
            // and the change is tracked as an update.
            if (ok == 0)
            {
                using var cmd = new System.Data.SqlClient.SqlCommand(@"
                    INSERT INTO country_law_rules
                    (country_code, worker_category, aname, ename,
                     leave_tier1_days, leave_tier2_days, leave_tier_change_years,
                     eos_min_years, eos_tier1_days, eos_tier2_days, eos_tier_change_years,
                     resign_min_years, resign_tier1_max, resign_tier1_mult,
                     resign_tier2_max, resign_tier2_mult, resign_tier3_mult,
                     exit_permit_policy,
                     law_reference, is_active,
                     company_id, created_by, created_date, Iding, pc_nm)
                    VALUES
                    (@country_code, @worker_category, @aname, @ename,
                     @leave_tier1_days, @leave_tier2_days, @leave_tier_change_years,
                     @eos_min_years, @eos_tier1_days, @eos_tier2_days, @eos_tier_change_years,
                     @resign_min_years, @resign_tier1_max, @resign_tier1_mult,
                     @resign_tier2_max, @resign_tier2_mult, @resign_tier3_mult,
                     @exit_permit_policy,
                     @law_reference, @is_active,
                     @company_id, @user_code, GETDATE(), @user_code, @pc_nm)", conn);
                AddRuleParameters(cmd, r);
                // company_id and the creator fields are set only on insert; an update touches only
                // modified_by and modified_date.
                cmd.Parameters.AddWithValue("@company_id", App.CompanyId);
                cmd.Parameters.AddWithValue("@user_code", App.UserCode);
                // The local machine name is stored in pc_nm, and the user code goes into both
                // created_by and Iding.
                cmd.Parameters.AddWithValue("@pc_nm", Environment.MachineName);
                cmd.ExecuteNonQuery();
            }

            // Neither statement returns the row's Id, so it is looked up by the key afterwards.
            // TOP 1 without ORDER BY picks any one match, and rid stays 0 when none is found.
            if (_syncService != null)
            {
                int rid;
                using (var cmd = new System.Data.SqlClient.SqlCommand(
                    "SELECT TOP 1 Id FROM country_law_rules WHERE country_code = @country_code AND worker_category = @worker_category", conn))
                {
                    cmd.Parameters.AddWithValue("@country_code", r.country_code);
                    cmd.Parameters.AddWithValue("@worker_category", r.worker_category);
                    var idObj = cmd.ExecuteScalar();
                    rid = idObj != null && idObj != DBNull.Value ? Convert.ToInt32(idObj) : 0;
                }
                // Snapshot of the saved values, taken after normalisation. The same object is
                // passed as both arguments of TrackUpdate.
                var data = new {
                    r.country_code, r.worker_category, r.aname, r.ename,
                    r.leave_tier1_days, r.leave_tier2_days, r.leave_tier_change_years,
                    r.eos_min_years, r.eos_tier1_days, r.eos_tier2_days, r.eos_tier_change_years,
                    r.resign_min_years, r.resign_tier1_max, r.resign_tier1_mult,
                    r.resign_tier2_max, r.resign_tier2_mult, r.resign_tier3_mult,
                    r.exit_permit_policy, r.law_reference, r.is_active
                };
                if (ok == 0) _syncService.TrackInsert("country_law_rules", rid, data);
                else _syncService.TrackUpdate("country_law_rules", rid, data, data);
            }
        }

        /// <summary>
        /// Shared by the UPDATE and the INSERT so both bind the same parameter names and null
        /// handling. Null names and reference become "", a null policy becomes "None", and
        /// is_active is sent as 1 or 0. AddWithValue takes each SQL type from the CLR value.
        /// </summary>
        private static void AddRuleParameters(System.Data.SqlClient.SqlCommand cmd, CountryLawRuleRow r)
        {
            cmd.Parameters.AddWithValue("@country_code", r.country_code);
            cmd.Parameters.AddWithValue("@worker_category", r.worker_category);
            cmd.Parameters.AddWithValue("@aname", r.aname ?? "");
            cmd.Parameters.AddWithValue("@ename", r.ename ?? "");
            cmd.Parameters.AddWithValue("@leave_tier1_days", r.leave_tier1_days);
            cmd.Parameters.AddWithValue("@leave_tier2_days", r.leave_tier2_days);
            cmd.Parameters.AddWithValue("@leave_tier_change_years", r.leave_tier_change_years);
            cmd.Parameters.AddWithValue("@eos_min_years", r.eos_min_years);
            cmd.Parameters.AddWithValue("@eos_tier1_days", r.eos_tier1_days);
            cmd.Parameters.AddWithValue("@eos_tier2_days", r.eos_tier2_days);
            cmd.Parameters.AddWithValue("@eos_tier_change_years", r.eos_tier_change_years);
            cmd.Parameters.AddWithValue("@resign_min_years", r.resign_min_years);
            cmd.Parameters.AddWithValue("@resign_tier1_max", r.resign_tier1_max);
            cmd.Parameters.AddWithValue("@resign_tier1_mult", r.resign_tier1_mult);
            cmd.Parameters.AddWithValue("@resign_tier2_max", r.resign_tier2_max);
            cmd.Parameters.AddWithValue("@resign_tier2_mult", r.resign_tier2_mult);
            cmd.Parameters.AddWithValue("@resign_tier3_mult", r.resign_tier3_mult);
            cmd.Parameters.AddWithValue("@exit_permit_policy", r.exit_permit_policy ?? "None");
            cmd.Parameters.AddWithValue("@law_reference", r.law_reference ?? "");
            cmd.Parameters.AddWithValue("@is_active", r.is_active ? 1 : 0);
        }

        /// <summary>
        /// Replaces the grid's items with fresh data, discarding unsaved edits, and clears the
        /// calculator cache even though nothing was written.
        /// </summary>
        private void BtnReload_Click(object sender, RoutedEventArgs e)
        {
            EOSCalculator.InvalidateCache();
            LoadData();
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window is given the current language and theme, is owned by the page's host
            // window, and is shown modally.
            var wnd = new CountryLawRulesHelpWindow(_language);
            wnd.ApplyTheme(_isDarkMode);
            wnd.Owner = Window.GetWindow(this);
            wnd.ShowDialog();
        }

        /// <summary>
        /// Only hides the page; its state and loaded rows stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
            => this.Visibility = Visibility.Collapsed;

        /// <summary>
        /// Closing goes through the host window when it is a desktop. Otherwise the page removes
        /// itself from a ContentControl parent, and with neither it does nothing.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var dsk = Window.GetWindow(this) as desktop;
            if (dsk != null) dsk.CloseCurrentPage();
            else { var cc = this.Parent as ContentControl; if (cc != null) cc.Content = null; }
        }

        // ════════════════════════════════════════════
        // Restore Defaults
        // ════════════════════════════════════════════
        private void BtnRestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            // Any answer other than Yes, including closing the box, leaves the data untouched.
            if (MessageBox.Show(
                _language == 0
                    ? "هل تريد استعادة كل القواعد للقيم الافتراضية؟ سيتم استبدال أي تعديلات."
                    : "Restore all rules to defaults? Any modifications will be lost.",
                _language == 0 ? "تأكيد" : "Confirm",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            try
            {
                // With no WHERE clause this removes every row, including soft-deleted ones. It is
                // not in a transaction with the next step, so if that step throws, the table stays
                // empty and only the status shows the error.
                DatabaseHelper.ExecuteNonQuery("DELETE FROM country_law_rules");

                using (var conn = new System.Data.SqlClient.SqlConnection(App.dbConns))
                {
                    conn.Open();
                    // DatabaseCreator.CreateAllTables runs on a new, separately opened connection
                    // after the delete.
                    DatabaseCreator.CreateAllTables(conn);
                }

                EOSCalculator.InvalidateCache();
                LoadData();
                txtStatus.Text = _language == 0 ? "✓ تم استعادة القيم الافتراضية" : "✓ Defaults restored";
            }
            catch (Exception ex) { txtStatus.Text = "⚠ " + ex.Message; }
        }

        // ════════════════════════════════════════════
        // Theme / Language
        // ════════════════════════════════════════════
        private void ApplyLanguage()
        {
            // Replaces the name column's binding so it shows aname for Arabic and ename otherwise.
            colName.Binding = new System.Windows.Data.Binding(
                _language == 0 ? "aname" : "ename");

            if (_language == 0)
            {
                txtPageTitle.Text    = "قواعد قانون العمل لكل دولة";
                txtPageSubtitle.Text = "تعديل قواعد مكافأة نهاية الخدمة والإجازات لكل دولة وفئة عمالة";
                btnSave.Content      = "💾 حفظ التعديلات";
                btnRestoreDefaults.Content = "↺ استعادة الافتراضي";
                btnReload.Content    = "🔄 إعادة تحميل";
                colCountry.Header         = "🏳\uFE0F الدولة";
                colCategory.Header        = "فئة";
                colName.Header            = "الاسم";
                colLeaveBefore.Header     = "إجازة (قبل)";
                colLeaveAfter.Header      = "إجازة (بعد)";
                colLeaveChange.Header     = "تغير عند";
                colEosMin.Header          = "حد أدنى EOS";
                colEosBefore.Header       = "EOS (أيام/سنة قبل)";
                colEosAfter.Header        = "EOS (أيام/سنة بعد)";
                colEosChange.Header       = "تغير EOS عند";
                colResignMin.Header       = "أدنى سنوات للاستقالة";
                colTier1.Header           = "استقالة <5 سنين";
                colTier2.Header           = "استقالة 5-10 سنين";
                colTier3.Header           = "استقالة 10+ سنين";
                colExitPolicy.Header      = "سياسة الخروجية";
                colRef.Header             = "المرجع";
                colActive.Header          = "نشط";
            }
            else
            {
                txtPageTitle.Text    = "Country Labor Law Rules";
                txtPageSubtitle.Text = "Edit EOS and Leave rules per country and worker category";
                btnSave.Content      = "💾 Save";
                btnRestoreDefaults.Content = "↺ Restore Defaults";
                btnReload.Content    = "🔄 Reload";
                colCountry.Header         = "🏳\uFE0F Country";
                colCategory.Header        = "Category";
                colName.Header            = "Name";
                colLeaveBefore.Header     = "Leave (before)";
                colLeaveAfter.Header      = "Leave (after)";
                colLeaveChange.Header     = "Change at";
                colEosMin.Header          = "EOS Min Yrs";
                colEosBefore.Header       = "EOS (days/yr before)";
                colEosAfter.Header        = "EOS (days/yr after)";
                colEosChange.Header       = "EOS Change at";
                colResignMin.Header       = "Resign Min Yrs";
                colTier1.Header           = "Resign <5 yrs";
                colTier2.Header           = "Resign 5-10 yrs";
                colTier3.Header           = "Resign 10+ yrs";
                colExitPolicy.Header      = "Exit Policy";
                colRef.Header             = "Reference";
                colActive.Header          = "Active";
            }
            // Mirrors the whole page for Arabic.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Public for IThemeable. It stores the mode so the help window opens in the same theme,
        /// then assigns fixed brushes for each mode.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background  = TB("#0F172A");
                headerCard.Background = TB("#1E293B");
                gridCard.Background  = TB("#1E293B");
                footerCard.Background = TB("#1E293B");
                txtPageTitle.Foreground    = TB("#A78BFA");
                txtPageSubtitle.Foreground = TB("#94A3B8");
                txtCount.Foreground        = TB("#A78BFA");
                txtStatus.Foreground       = TB("#A78BFA");
                dgRules.Background         = Brushes.Transparent;
                dgRules.Foreground         = TB("#E2E8F0");
                dgRules.RowBackground      = TB("#1E293B");
                dgRules.AlternatingRowBackground = TB("#0F172A");
                // Replaces the brush stored under HeaderBg in the page's own Resources, so
                // elements that look it up dynamically pick up the new colour.
                Resources["HeaderBg"]      = TB("#5B21B6");
            }
            else
            {
                mainGrid.Background  = TB("#F1F5F9");
                headerCard.Background = Brushes.White;
                gridCard.Background  = Brushes.White;
                footerCard.Background = Brushes.White;
                txtPageTitle.Foreground    = TB("#7C3AED");
                txtPageSubtitle.Foreground = TB("#64748B");
                txtCount.Foreground        = TB("#7C3AED");
                txtStatus.Foreground       = TB("#7C3AED");
                dgRules.Background         = Brushes.Transparent;
                dgRules.Foreground         = TB("#1E293B");
                dgRules.RowBackground      = Brushes.White;
                dgRules.AlternatingRowBackground = TB("#F8FAFC");
                Resources["HeaderBg"]      = TB("#7C3AED");
            }
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush on every call; a malformed string makes
        /// ConvertFromString throw.
        /// </summary>
        private static SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
    }
}
