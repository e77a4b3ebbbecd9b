/*
 * Shows, searches, edits and deletes leave accrual rules stored in leave_accrual_rules, with pick
 * lists drawn from leave_types, leave_policies and job_grades. The constructor checks access
 * first, then sets up language and theme, fills the pick lists and finally loads the rows, so the
 * lists exist before any row is shown in the form. LoadData rebuilds _allRows from the database,
 * and ApplyFilter derives _filtered, which is what the grid shows and what printing copies.
 * Selecting a grid row fills the form and sets _editId, which decides whether saving runs an
 * UPDATE or an INSERT. When a SyncService exists, each save and delete is also reported to it, and
 * then the form is cleared and the rows reloaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Leaves.Leaves1
{
    public partial class LeaveAccrualRulesPage : UserControl, IThemeable
    {
        /// <summary>
        /// _editId holds the numeric code of the rule loaded into the form; 0 means the form
        /// describes a new rule.
        /// </summary>
        int _language; bool _isDarkMode; int _editId;
        /// <summary>
        /// _allRows holds every loaded rule and drives the KPI tiles; _filtered is the searched
        /// subset bound to the grid and used by printing.
        /// </summary>
        List<AccrualRuleRow> _allRows = new(), _filtered = new();
        /// <summary>
        /// Stays null when there is no connection string, when its constructor throws, or when
        /// access is denied; every sync call checks for null first.
        /// </summary>
        SyncService _syncService;

        public LeaveAccrualRulesPage()
        {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // On denied access the constructor returns here, so no pick lists, rows or sync
            // service are set up.
            if (!PermissionGate.RequireAccess(this, "leaves")) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "leaves");
            // A failure to create the sync service is ignored, and the page then saves and deletes
            // without tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage(); ApplyTheme(_isDarkMode);
            // Pick lists must be filled before any rule is selected, because FillForm sets their
            // SelectedValue against these item lists.
            LoadCombos(); LoadData();
        }

        void LoadCombos()
        {
            try
            {
                // Only one of two fixed column names can be chosen here; language 0 uses the
                // Arabic name column, and the same name is put into every query below.
                string nc = _language == 0 ? "aname" : "ename";
                // Leave types
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nc} as nm FROM leave_types WHERE  is_active=1 ORDER BY {nc}");
                // The placeholder item has Id 0, and a leave type left at 0 is saved as 0 rather
                // than NULL.
                var items = new List<object> { new LookupOption { Id = 0, Name = _language == 0 ? "— اختر —" : "— Select —" } };
                foreach (DataRow r in dt.Rows) items.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["nm"]?.ToString() ?? "" });
                cmbLeaveType.DisplayMemberPath = "Name"; cmbLeaveType.SelectedValuePath = "Id";
                cmbLeaveType.ItemsSource = items; cmbLeaveType.SelectedIndex = 0;

                // Policies
                dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nc} as nm FROM leave_policies WHERE  is_active=1 ORDER BY {nc}");
                // Id 0 here means no policy, and it is saved as policy_id 0.
                items = new List<object> { new LookupOption { Id = 0, Name = _language == 0 ? "— اختياري —" : "— Optional —" } };
                foreach (DataRow r in dt.Rows) items.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["nm"]?.ToString() ?? "" });
                cmbPolicy.DisplayMemberPath = "Name"; cmbPolicy.SelectedValuePath = "Id";
                cmbPolicy.ItemsSource = items; cmbPolicy.SelectedIndex = 0;

                // Job grades (optional — عند تحديد درجة، تُطبَّق القاعدة على موظفي الدرجة فقط)
                var dtG = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL(NULLIF({nc}, N''), aname) as nm FROM job_grades ORDER BY code");
                // Id 0 stands for every grade; BtnSave_Click writes it as NULL, and LoadData shows
                // a NULL grade as "All".
                items = new List<object> { new LookupOption { Id = 0, Name = _language == 0 ? "— كل الدرجات —" : "— All Grades —" } };
                foreach (DataRow r in dtG.Rows) items.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["nm"]?.ToString() ?? "" });
                cmbJobGrade.DisplayMemberPath = "Name"; cmbJobGrade.SelectedValuePath = "Id";
                cmbJobGrade.ItemsSource = items; cmbJobGrade.SelectedIndex = 0;
            }
            catch { }

            // These fixed lists sit outside the try, so they are filled even when a lookup query
            // throws; Val holds the string stored in the table, and the empty Val of the first
            // item means nothing was chosen.
            var calcItems = new List<object> { new LookupOption { Val = "", Name = _language == 0 ? "— اختر —" : "— Select —" },
                new LookupOption { Val = "Fixed", Name = _language == 0 ? "ثابت" : "Fixed" },
                new LookupOption { Val = "ServiceBased", Name = _language == 0 ? "حسب الخدمة" : "Service-Based" },
                new LookupOption { Val = "ProRata", Name = _language == 0 ? "نسبي" : "Pro-Rata" },
                new LookupOption { Val = "FrontLoaded", Name = _language == 0 ? "مقدّم" : "Front-Loaded" } };
            cmbCalcMethod.DisplayMemberPath = "Name"; cmbCalcMethod.SelectedValuePath = "Val";
            cmbCalcMethod.ItemsSource = calcItems; cmbCalcMethod.SelectedIndex = 0;

            var freqItems = new List<object> { new LookupOption { Val = "", Name = _language == 0 ? "— اختر —" : "— Select —" },
                new LookupOption { Val = "Monthly", Name = _language == 0 ? "شهري" : "Monthly" },
                new LookupOption { Val = "Quarterly", Name = _language == 0 ? "ربع سنوي" : "Quarterly" },
                new LookupOption { Val = "Yearly", Name = _language == 0 ? "سنوي" : "Yearly" },
                new LookupOption { Val = "BiWeekly", Name = _language == 0 ? "نصف شهري" : "Bi-Weekly" } };
            cmbFrequency.DisplayMemberPath = "Name"; cmbFrequency.SelectedValuePath = "Val";
            cmbFrequency.ItemsSource = freqItems; cmbFrequency.SelectedIndex = 0;

            var startItems = new List<object> { new LookupOption { Val = "", Name = _language == 0 ? "— اختر —" : "— Select —" },
                new LookupOption { Val = "HireDate", Name = _language == 0 ? "تاريخ التعيين" : "Hire Date" },
                new LookupOption { Val = "YearStart", Name = _language == 0 ? "بداية السنة" : "Year Start" },
                new LookupOption { Val = "AfterProbation", Name = _language == 0 ? "بعد التجربة" : "After Probation" },
                new LookupOption { Val = "Custom", Name = _language == 0 ? "مخصص" : "Custom" } };
            cmbAccrualStart.DisplayMemberPath = "Name"; cmbAccrualStart.SelectedValuePath = "Val";
            cmbAccrualStart.ItemsSource = startItems; cmbAccrualStart.SelectedIndex = 0;
        }

        void LoadData()
        {
            try
            {
                string nc = _language == 0 ? "aname" : "ename";
                // Rows are sorted by the numeric value of code, so "10" comes after "9", then by
                // the raw code for codes that do not convert, then by the start of the service
                // tier. The grade name falls back to the Arabic name when the chosen-language name
                // is NULL or empty.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT r.*, ISNULL(lt.{nc},'') as lt_name, ISNULL(NULLIF(g.{nc}, N''), g.aname) as grade_nm
                    FROM leave_accrual_rules r
                    LEFT JOIN leave_types lt ON lt.code = r.leave_type_id   -- ✅ (2026-11-02) leave_type_id = كود نوع الإجازة (الحفظ بالكود)
                    LEFT JOIN job_grades g ON g.code = r.job_grade_id
                    ORDER BY TRY_CAST(r.code AS INT), r.code, r.from_service_years");
                // The list is replaced rather than cleared, so _filtered from the previous load
                // keeps pointing to the old rows until ApplyFilter runs.
                _allRows = new();
                foreach (DataRow r in dt.Rows)
                {
                    string method = r["calc_method"]?.ToString() ?? "";
                    // Method values outside the four known ones are shown exactly as stored.
                    string methodDisplay = method switch { "Fixed" => _language == 0 ? "ثابت" : "Fixed", "ServiceBased" => _language == 0 ? "حسب الخدمة" : "Service", "ProRata" => _language == 0 ? "نسبي" : "Pro-Rata", "FrontLoaded" => _language == 0 ? "مقدّم" : "Front", _ => method };
                    bool isPro = r["is_prorated"] != DBNull.Value && Convert.ToBoolean(r["is_prorated"]);
                    // A NULL is_active counts as active, while a NULL is_prorated or round_up
                    // counts as false.
                    bool isAct = r["is_active"] != DBNull.Value ? Convert.ToBoolean(r["is_active"]) : true;
                    decimal days = r["days_per_period"] != DBNull.Value ? Convert.ToDecimal(r["days_per_period"]) : 0m;
                    int fromY = r["from_service_years"] != DBNull.Value ? Convert.ToInt32(r["from_service_years"]) : 0;
                    // A NULL upper bound becomes 99, and 99 or more is treated as an open tier,
                    // shown as "∞" in the grid and as an empty box in the form.
                    int toY = r["to_service_years"] != DBNull.Value ? Convert.ToInt32(r["to_service_years"]) : 99;

                    // The Id column is read only when the result contains it; otherwise Id stays
                    // 0. rule_name comes from the name column of the current language, and
                    // grade_name is "All" when no grade row joined.
                    _allRows.Add(new AccrualRuleRow
                    {
                        Id = r.Table.Columns.Contains("Id") && r["Id"] != DBNull.Value ? Convert.ToInt32(r["Id"]) : 0,
                        code = r["code"]?.ToString() ?? "",
                        rule_name = r[nc]?.ToString() ?? "",
                        leave_type_name = r["lt_name"]?.ToString() ?? "",
                        grade_name = r["grade_nm"] == DBNull.Value ? (_language == 0 ? "الكل" : "All") : (r["grade_nm"].ToString() ?? ""),
                        from_years = fromY.ToString(),
                        to_years = toY >= 99 ? "∞" : toY.ToString(),
                        accrual_days = days.ToString("N1"),
                        method_display = methodDisplay,
                        prorate_icon = isPro ? "📐" : "",
                        active_icon = isAct ? "✅" : "⬜",
                        aname = r["aname"]?.ToString() ?? "", ename = r["ename"]?.ToString() ?? "",
                        leave_type_id = r["leave_type_id"] != DBNull.Value ? Convert.ToInt32(r["leave_type_id"]) : 0,
                        policy_id = r["policy_id"] != DBNull.Value ? Convert.ToInt32(r["policy_id"]) : 0,
                        job_grade_id = r["job_grade_id"] != DBNull.Value ? Convert.ToInt32(r["job_grade_id"]) : 0,
                        from_service_years = fromY, to_service_years = toY,
                        days_per_period = days, calc_method = method,
                        frequency = r["frequency"]?.ToString() ?? "", accrual_start = r["accrual_start"]?.ToString() ?? "",
                        max_accumulation = r["max_accumulation"] != DBNull.Value ? Convert.ToDecimal(r["max_accumulation"]) : 0m,
                        is_prorated = isPro,
                        round_up = r["round_up"] != DBNull.Value && Convert.ToBoolean(r["round_up"]),
                        is_active = isAct,
                    });
                }
                // KPIs are computed from all rows, while the grid and the status count reflect the
                // rows as loaded; the search box only narrows the grid.
                UpdateKPIs(); ApplyFilter();
                UpdateStatus(_language == 0 ? $"{_allRows.Count} قاعدة" : $"{_allRows.Count} rules", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        void UpdateKPIs()
        {
            txtKTotal.Text = _allRows.Count.ToString();
            txtKActive.Text = _allRows.Count(r => r.is_active).ToString();
            // A tier is a distinct leave type plus from and to years, ignoring grade; for example,
            // rows (type 5, 0–5), (type 5, 0–5 for a grade) and (type 5, 5–99) give 2.
            txtKTiers.Text = _allRows.Select(r => $"{r.leave_type_id}_{r.from_service_years}_{r.to_service_years}").Distinct().Count().ToString();
            // Max throws on an empty sequence, so an empty list reports 0.
            var maxD = _allRows.Any() ? _allRows.Max(r => r.days_per_period) : 0m;
            txtKMaxDays.Text = maxD > 0 ? maxD.ToString("N1") : "0";
        }

        void ApplyFilter()
        {
            // Matching is a case-insensitive substring test on the rule, leave type and grade
            // names as displayed; an empty box shows a copy of all rows.
            string s = txtSearch.Text?.Trim().ToLower() ?? "";
            _filtered = string.IsNullOrEmpty(s) ? _allRows.ToList() :
                _allRows.Where(r => (r.rule_name ?? "").ToLower().Contains(s) || (r.leave_type_name ?? "").ToLower().Contains(s) || (r.grade_name ?? "").ToLower().Contains(s)).ToList();
            dgRules.ItemsSource = _filtered;
        }

        void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplyFilter();
        /// <summary>
        /// A null selection, as when ClearForm deselects, is ignored, so the form is not
        /// overwritten.
        /// </summary>
        void DgRules_SelectionChanged(object s, SelectionChangedEventArgs e) { if (dgRules.SelectedItem is AccrualRuleRow r) FillForm(r); }

        void FillForm(AccrualRuleRow r)
        {
            // The rule code, not the Id column, becomes the edit key; a code that is not an
            // integer gives 0, so saving that form inserts a new rule.
            _editId = int.TryParse(r.code, out int c) ? c : 0;
            txtAName.Text = r.aname; txtEName.Text = r.ename;
            // If the stored id has no matching item, for example an inactive leave type, nothing
            // is selected and BtnSave_Click then reads 0.
            cmbLeaveType.SelectedValue = r.leave_type_id;
            cmbPolicy.SelectedValue = r.policy_id;
            cmbJobGrade.SelectedValue = r.job_grade_id;
            txtFromYrs.Text = r.from_service_years.ToString();
            // An open tier (99 or more) is shown empty, and saving an empty box writes 99 again.
            txtToYrs.Text = r.to_service_years >= 99 ? "" : r.to_service_years.ToString();
            // Zero days and zero maximum show as empty boxes, which save back as 0.
            txtAccrualDays.Text = r.days_per_period > 0 ? r.days_per_period.ToString("N1") : "";
            cmbCalcMethod.SelectedValue = r.calc_method;
            cmbFrequency.SelectedValue = r.frequency;
            cmbAccrualStart.SelectedValue = r.accrual_start;
            txtMaxAccum.Text = r.max_accumulation > 0 ? r.max_accumulation.ToString("N1") : "";
            chkProrate.IsChecked = r.is_prorated; chkRoundUp.IsChecked = r.round_up; chkActive.IsChecked = r.is_active;
        }

        void ClearForm()
        {
            _editId = 0; txtAName.Text = ""; txtEName.Text = "";
            cmbLeaveType.SelectedIndex = 0; cmbPolicy.SelectedIndex = 0; cmbJobGrade.SelectedIndex = 0;
            txtFromYrs.Text = ""; txtToYrs.Text = ""; txtAccrualDays.Text = "";
            cmbCalcMethod.SelectedIndex = 0; cmbFrequency.SelectedIndex = 0; cmbAccrualStart.SelectedIndex = 0;
            txtMaxAccum.Text = "";
            // New rules default to prorated, not rounded up, and active.
            chkProrate.IsChecked = true; chkRoundUp.IsChecked = false; chkActive.IsChecked = true;
            // Deselecting the grid raises SelectionChanged with no row, which
            // DgRules_SelectionChanged skips.
            dgRules.SelectedItem = null;
        }

        void BtnNew_Click(object s, RoutedEventArgs e) => ClearForm();
        void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();

        int GetNextCode()
        {
            // Returns one more than the largest code cast to INT, so an empty table yields 1; any
            // failure of the query also yields 1.
            try { return DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(CAST(code AS INT)), 0) + 1 FROM leave_accrual_rules"); }
            catch { return 1; }
        }

        /// <summary>
        /// Doubles single quotes so the value sits inside the N'...' literals below; null becomes
        /// an empty string.
        /// </summary>
        static string Sql(string value) => (value ?? "").Replace("'", "''");

        void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Editing an existing rule needs edit rights and creating one needs add rights.
            if (_editId > 0 ? !PermissionGate.CanEdit("leaves") : !PermissionGate.CanAdd("leaves")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                // An edit keeps its code; a new rule takes the next numeric code.
                string code = _editId > 0 ? _editId.ToString() : GetNextCode().ToString();
                string aN = txtAName.Text.Trim(), eN = txtEName.Text.Trim();
                // Either the Arabic or the English name is enough; only both empty stops the save.
                if (string.IsNullOrEmpty(aN) && string.IsNullOrEmpty(eN)) { UpdateStatus(_language == 0 ? "أدخل الاسم" : "Enter name", false); return; }

                // The type pattern gives 0 when nothing is selected or the value is not an int.
                int ltId = cmbLeaveType.SelectedValue is int v ? v : 0;
                int polId = cmbPolicy.SelectedValue is int p ? p : 0;
                int gradeId = cmbJobGrade.SelectedValue is int g ? g : 0;     // 0 = كل الدرجات (قاعدة عامة)
                // Grade 0 is written as SQL NULL so the rule applies to all grades.
                string gradeSql = gradeId > 0 ? gradeId.ToString() : "NULL";
                int fromY = int.TryParse(txtFromYrs.Text, out int fy) ? fy : 0;
                // An empty or non-numeric From gives 0 and To gives 99; for example From "3" and
                // an empty To save the tier 3–99, shown as 3–∞.
                int toY = int.TryParse(txtToYrs.Text, out int ty) ? ty : 99;
                // Input is parsed with the current culture, while the SQL below prints decimals
                // with the invariant culture, so 2.5 is always written with a dot.
                decimal days = decimal.TryParse(txtAccrualDays.Text, out decimal d) ? d : 0;

                // ⚠️ قاعدة خاصة بدرجة يجب أن تحدد نوع الإجازة وتمنح أياماً — وإلا لا توجد قيمة يُستحق احتسابها
                if (gradeId > 0 && ltId == 0) { UpdateStatus(_language == 0 ? "اختر نوع الإجازة للقاعدة الخاصة بالدرجة" : "Select the leave type for the grade rule", false); return; }
                // A grade rule must name a leave type and grant more than 0 days; a general rule
                // may leave both at 0.
                if (gradeId > 0 && days <= 0) { UpdateStatus(_language == 0 ? "أدخل أيام الاستحقاق للقاعدة الخاصة بالدرجة" : "Enter the accrual days for the grade rule", false); return; }

                // An empty string here means the placeholder item was left selected.
                string calcM = cmbCalcMethod.SelectedValue?.ToString() ?? "";
                string freq = cmbFrequency.SelectedValue?.ToString() ?? "";
                string aStart = cmbAccrualStart.SelectedValue?.ToString() ?? "";
                decimal maxA = decimal.TryParse(txtMaxAccum.Text, out decimal mxa) ? mxa : 0;
                bool pro = chkProrate.IsChecked == true, ru = chkRoundUp.IsChecked == true, act = chkActive.IsChecked == true;

                if (_editId > 0)
                {
                    // The row is found by its code as a string; Iding and pc_nm record the current
                    // user code and machine name on each save.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE leave_accrual_rules SET
                            aname=N'{Sql(aN)}', ename=N'{Sql(eN)}', leave_type_id={ltId}, policy_id={polId}, job_grade_id={gradeSql},
                            from_service_years={fromY}, to_service_years={toY}, days_per_period={days.ToString(CultureInfo.InvariantCulture)},
                            calc_method=N'{Sql(calcM)}', frequency=N'{Sql(freq)}', accrual_start=N'{Sql(aStart)}',
                            max_accumulation={maxA.ToString(CultureInfo.InvariantCulture)}, is_prorated={(pro ? 1 : 0)}, round_up={(ru ? 1 : 0)},
                            is_active={(act ? 1 : 0)}, Iding={App.UserCode}, pc_nm=N'{Sql(Environment.MachineName)}'
                        WHERE code='{_editId}'");

                    if (_syncService != null)
                    {
                        // The same payload is passed as both arguments to TrackUpdate.
                        var syncData = BuildSyncData(Convert.ToInt32(_editId), aN, eN, ltId, polId, gradeId, fromY, toY, days, calcM, freq, aStart, maxA, pro, ru, act);
                        _syncService.TrackUpdate("leave_accrual_rules", _editId, syncData, syncData);
                    }
                }
                else
                {
                    // Only the insert writes company_id; the update leaves it as it was.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO leave_accrual_rules(code,
                            aname, ename, leave_type_id, policy_id, job_grade_id,
                            from_service_years, to_service_years, days_per_period,
                            calc_method, frequency, accrual_start, max_accumulation,
                            is_prorated, round_up, is_active, company_id, Iding, pc_nm)
                        VALUES('{code}',
                            N'{Sql(aN)}', N'{Sql(eN)}', {ltId}, {polId}, {gradeSql},
                            {fromY}, {toY}, {days.ToString(CultureInfo.InvariantCulture)},
                            N'{Sql(calcM)}', N'{Sql(freq)}', N'{Sql(aStart)}', {maxA.ToString(CultureInfo.InvariantCulture)},
                            {(pro ? 1 : 0)}, {(ru ? 1 : 0)}, {(act ? 1 : 0)},
                            {App.CompanyId}, {App.UserCode}, N'{Sql(Environment.MachineName)}')");

                    if (_syncService != null)
                    {
                        // The new row's Id is taken as the largest Id in the table right after the
                        // insert.
                        int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM leave_accrual_rules");
                        var syncData = BuildSyncData(Convert.ToInt32(code), aN, eN, ltId, polId, gradeId, fromY, toY, days, calcM, freq, aStart, maxA, pro, ru, act);
                        _syncService.TrackInsert("leave_accrual_rules", newId, syncData);
                    }
                }

                // ClearForm resets _editId first, so the next save is an insert, and LoadData
                // refreshes the grid and KPIs with the saved row.
                ClearForm(); LoadData();
                UpdateStatus(_language == 0 ? "تم الحفظ ✅" : "Saved ✅", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Builds an anonymous object with the table's column names for the sync service; a grade
        /// of 0 becomes null, matching the NULL written to the database.
        /// </summary>
        dynamic BuildSyncData(int cd, string an, string en, int ltId, int polId,
                     int gradeId, int fy, int ty, decimal days, string cm,
                     string fr, string asr, decimal maxA, bool pro, bool ru, bool act)
{
    var jsonData = new
    {
        code                = cd,
        aname               = an,
        ename               = en,
        leave_type_id       = ltId,
        policy_id           = polId,
        job_grade_id        = gradeId > 0 ? (int?)gradeId : null,
        from_service_years  = fy,
        to_service_years    = ty,
        days_per_period     = days,
        calc_method         = cm,
        frequency           = fr,
        accrual_start       = asr,
        max_accumulation    = maxA,
        is_prorated         = pro,
        round_up            = ru,
        is_active           = act
    };
    return jsonData;
}

        void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Delete works on the grid selection, not on _editId, so it needs a selected row even
            // when the form is filled.
            if (dgRules.SelectedItem is not AccrualRuleRow r) return;
            if (MessageBox.Show(_language == 0 ? $"حذف '{r.rule_name}'؟" : $"Delete '{r.rule_name}'?", "", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                try { 
                    // A non-numeric code leaves cd at 0 for the sync record, while the DELETE
                    // itself still matches the code string.
                    int.TryParse(r.code, out int  cd);
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM leave_accrual_rules WHERE code='{Sql(r.code)}'"); 
                    _syncService?.TrackDelete("leave_accrual_rules", cd,new{ code = cd});
                    // Clearing and reloading drops the deleted row from the grid and the KPIs.
                    ClearForm(); LoadData(); UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true); }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        /// <summary>
        /// The help window is modal, owned by the page's window, and shown in the page's language
        /// and theme.
        /// </summary>
        void BtnHelp_Click(object s, RoutedEventArgs e) { var h = new Windows.AccrualRulesHelpWindow(_language); h.ApplyTheme(_isDarkMode); h.Owner = Window.GetWindow(this); h.ShowDialog(); }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the rows currently shown in the grid are printed, so an active search
                // narrows the report.
                if (_filtered.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // Report settings are passed through static App fields that PrintPreviewWindow
                // reads, and each one is reset here so values from an earlier report do not carry
                // over.
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                // Sub-columns get zero width, a height of -30 and empty headers before this report
                // fills its own columns.
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Headers are copied from the grid columns, so they follow the language set by
                // ApplyLanguage; the prorate column is not printed.
                int colCount = 9;
                App.rep_cols[1] = colName.Header?.ToString() ?? "";
                App.rep_cols[2] = colLeaveType.Header?.ToString() ?? "";
                App.rep_cols[3] = colFromYrs.Header?.ToString() ?? "";
                App.rep_cols[4] = colToYrs.Header?.ToString() ?? "";
                App.rep_cols[5] = colDays.Header?.ToString() ?? "";
                App.rep_cols[6] = colMethod.Header?.ToString() ?? "";
                App.rep_cols[7] = colGrade.Header?.ToString() ?? "";
                App.rep_cols[8] = colActive.Header?.ToString() ?? "";

                // Widths are relative units for columns 1–8; the name column is widest.
                App.rep_cols_w[1] = 4.5; App.rep_cols_w[2] = 3.5;
                App.rep_cols_w[3] = 2; App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 2;
                App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2.5; App.rep_cols_w[8] = 1.5;
                // Starting at colCount, every slot up to 26 gets a height of -10 and zero width,
                // so only columns 1–8 appear.
                for (int i = colCount; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Every array gets one slot more than the row count, and the last slot is left
                // empty.
                int totalRows = _filtered.Count + 1;
                App.data1 = new string[totalRows]; App.data2 = new string[totalRows];
                App.data3 = new string[totalRows]; App.data4 = new string[totalRows];
                App.data5 = new string[totalRows]; App.data6 = new string[totalRows];
                App.data7 = new string[totalRows]; App.data8 = new string[totalRows];
                App.data9 = new string[totalRows]; App.data10 = new string[totalRows];
                App.data11 = new string[totalRows]; App.data12 = new string[totalRows];
                App.data13 = new string[totalRows]; App.data14 = new string[totalRows];
                App.data15 = new string[totalRows]; App.data16 = new string[totalRows];
                App.data17 = new string[totalRows]; App.data18 = new string[totalRows];
                App.data19 = new string[totalRows]; App.data20 = new string[totalRows];
                App.data21 = new string[totalRows]; App.data22 = new string[totalRows];
                App.data23 = new string[totalRows]; App.data24 = new string[totalRows];
                App.data25 = new string[totalRows]; App.data26 = new string[totalRows];

                App.datasignature1 = new string[totalRows]; App.datasignature2 = new string[totalRows];
                App.datasignature3 = new string[totalRows]; App.datasignature4 = new string[totalRows];
                App.datasignature5 = new string[totalRows]; App.datasignature6 = new string[totalRows];
                App.datasignature7 = new string[totalRows]; App.datasignature8 = new string[totalRows];
                App.datasignature9 = new string[totalRows]; App.datasignature10 = new string[totalRows];
                App.datasignature11 = new string[totalRows]; App.datasignature12 = new string[totalRows];
                App.datasignature13 = new string[totalRows]; App.datasignature14 = new string[totalRows];

                App.datalast1 = new string[totalRows]; App.datalast2 = new string[totalRows];
                App.datalast3 = new string[totalRows]; App.datalast4 = new string[totalRows];
                App.datalast5 = new string[totalRows]; App.datalast6 = new string[totalRows];
                App.datalast7 = new string[totalRows]; App.datalast8 = new string[totalRows];
                App.datalast9 = new string[totalRows]; App.datalast10 = new string[totalRows];
                App.datalast11 = new string[totalRows]; App.datalast12 = new string[totalRows];
                App.datalast13 = new string[totalRows]; App.datalast14 = new string[totalRows];

                // Colour arrays are allocated with default entries, and no row receives a colour
                // here.
                App.data_back_color = new System.Drawing.Color[totalRows];
                App.data_Fore_color = new System.Drawing.Color[totalRows];

                // Rows are copied in grid order into data1–data8, in the same order as the headers
                // above.
                for (int i = 0; i < _filtered.Count; i++)
                {
                    var r = _filtered[i];
                    App.data1[i] = r.rule_name;
                    App.data2[i] = r.leave_type_name;
                    App.data3[i] = r.from_years.ToString();
                    App.data4[i] = r.to_years;
                    App.data5[i] = r.accrual_days;
                    App.data6[i] = r.method_display;
                    App.data7[i] = r.grade_name;
                    App.data8[i] = r.active_icon;
                }

                App.ReportName = txtPageTitle.Text;
                // The "Store_code" argument is passed to the preview window unchanged, and the
                // page title serves as the report name.
                var printWindow = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                printWindow.ApplyTheme(_isDarkMode);
                printWindow.ShowDialog();
                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        /// <summary>
        /// Minimizing only collapses this control; its state and rows are kept.
        /// </summary>
        void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, that window closes the page; otherwise the page removes
            // itself from its content host.
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failure of the toast is ignored, so the status text and indicator are updated in every
        /// case; ok picks the success or the failure colour.
        /// </summary>
        void UpdateStatus(string msg, bool ok) { try { Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        private void DecimalOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // One decimal separator is allowed, either the ASCII dot or the Arabic decimal
                // separator, and a second one of either kind is blocked.
                if (e.Text == "." || e.Text == "٫")
                {
                    // منع إدخال نقطة عشرية مزدوجة
                    e.Handled = textBox.Text.Contains('.') || textBox.Text.Contains('٫');
                }
                else
                {
                    // التحقق مما إذا كان النص المدخل رقماً
                    e.Handled = !char.IsDigit(e.Text[0]);
                }
            }
        }

        private void IntegerOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any non-digit, including a decimal separator, is blocked for whole-number boxes such
            // as the service years.
            e.Handled = !char.IsDigit(e.Text[0]);
        }

        /// <summary>
        /// Pasted data must be a string that parses as a decimal in the current culture; anything
        /// else, including non-text data, is rejected.
        /// </summary>
        private void NumericPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!decimal.TryParse(text, out _))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// The chosen mode is stored so the help and print windows opened later use the same theme;
        /// the brushes held under these resource keys are replaced for either mode.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }
        /// <summary>
        /// Turns a hex colour string into a new solid brush.
        /// </summary>
        System.Windows.Media.SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Language 0 sets right-to-left layout with Arabic labels, and any other value sets
        /// left-to-right with English labels. The column headers set here are the ones
        /// BtnPrint_Click copies into the report.
        /// </summary>
        void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "قواعد الاستحقاق"; txtPageSubtitle.Text = "شرائح الخدمة وطرق حساب الرصيد";
                lblGridTitle.Text = "قائمة القواعد";
                lblKTotal.Text = "إجمالي القواعد"; lblKActive.Text = "نشطة"; lblKTiers.Text = "شرائح الخدمة"; lblKMaxDays.Text = "أعلى استحقاق";
                txtNewBtn.Text = "جديد"; txtDelBtn.Text = "حذف"; txtSaveBtn.Text = "حفظ"; txtClearBtn.Text = "مسح";
                lblFormTitle.Text = "⚙️ بيانات القاعدة"; lblAName.Text = "الاسم بالعربية"; lblEName.Text = "الاسم بالإنجليزية";
                lblLeaveType.Text = "نوع الإجازة"; lblPolicy.Text = "سياسة الإجازة"; lblJobGrade.Text = "الدرجة الوظيفية";
                colGrade.Header = "الدرجة";
                txtGradeHint.Text = "عند اختيار درجة تخص القاعدة موظفي هذه الدرجة وتتقدم على القواعد العامة.";
                lblTierHeader.Text = "📊 شريحة الخدمة";
                lblFromYrs.Text = "من (سنوات)"; lblToYrs.Text = "إلى (سنوات)";
                lblAccrualDays.Text = "أيام الاستحقاق"; lblCalcMethod.Text = "طريقة الحساب";
                lblFrequency.Text = "تكرار الاستحقاق"; lblAccrualStart.Text = "تاريخ بدء الاستحقاق";
                lblMaxAccum.Text = "الحد الأقصى المتراكم";
                chkProrate.Content = "حساب نسبي"; chkRoundUp.Content = "تقريب لأعلى"; chkActive.Content = "نشط";
                colName.Header = "القاعدة"; colLeaveType.Header = "نوع الإجازة"; colFromYrs.Header = "من سنة";
                colToYrs.Header = "إلى سنة"; colDays.Header = "أيام"; colMethod.Header = "الطريقة";
                colProrate.Header = "نسبي"; colActive.Header = "نشط";
                txtSearch.ToolTip = "بحث";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Accrual Rules"; txtPageSubtitle.Text = "Service tiers & balance calculation methods";
                lblGridTitle.Text = "Rules List";
                lblKTotal.Text = "Total Rules"; lblKActive.Text = "Active"; lblKTiers.Text = "Service Tiers"; lblKMaxDays.Text = "Max Entitlement";
                txtNewBtn.Text = "New"; txtDelBtn.Text = "Delete"; txtSaveBtn.Text = "Save"; txtClearBtn.Text = "Clear";
                lblFormTitle.Text = "⚙️ Rule Details"; lblAName.Text = "Arabic Name"; lblEName.Text = "English Name";
                lblLeaveType.Text = "Leave Type"; lblPolicy.Text = "Leave Policy"; lblJobGrade.Text = "Job Grade";
                colGrade.Header = "Grade";
                txtGradeHint.Text = "When a grade is selected, the rule applies only to that grade and takes priority over general rules.";
                lblTierHeader.Text = "📊 Service Tier";
                lblFromYrs.Text = "From (years)"; lblToYrs.Text = "To (years)";
                lblAccrualDays.Text = "Accrual Days"; lblCalcMethod.Text = "Calculation Method";
                lblFrequency.Text = "Accrual Frequency"; lblAccrualStart.Text = "Accrual Start";
                lblMaxAccum.Text = "Max Accumulation";
                chkProrate.Content = "Prorate"; chkRoundUp.Content = "Round Up"; chkActive.Content = "Active";
                colName.Header = "Rule"; colLeaveType.Header = "Leave Type"; colFromYrs.Header = "From Yr";
                colToYrs.Header = "To Yr"; colDays.Header = "Days"; colMethod.Header = "Method";
                colProrate.Header = "Prorate"; colActive.Header = "Active";
                txtSearch.ToolTip = "Search";
                txtStatus.Text = "Ready";
            }
        }
    }
}
