/*
 * Edits and lists monthly cash-flow periods stored in the cost_cashflow table, either per project
 * or at company level. The constructor checks access, fills the project and month pickers, loads
 * the filtered periods into the grid and then resets the form. Calc_Changed works out the planned
 * and actual net, closing balance, cash gap and a Good/Watch/Risk status from the typed figures,
 * and keeps that status in _statusKey. BtnSave_Click works out the same figures again and writes
 * them, with that status, as a new row or an update, depending on whether _editId is set;
 * selecting a grid row loads it into the form, and every save or delete reloads the grid and
 * clears the form.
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
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects8
{
    /// <summary>
    /// التدفق النقدي — cost_cashflow: السيولة قبل الربح.
    /// الدفتر لا يحسب الصافي ولا الرصيد ولا مستوى الخطر — تحسبها الشاشة فقط.
    /// </summary>
    public partial class CashFlowPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table that every query, insert, update and sync call on this page targets.
        /// </summary>
        private const string TABLE_NAME = "cost_cashflow";
        /// <summary>
        /// Feature key passed to both PermissionGate and FeatureGate, so screen rights and plan
        /// limits are checked against the same name.
        /// </summary>
        private const string FEATURE = "cost_control";

        /// <summary>
        /// Month names indexed by month number minus one; BuildMonthCombo picks the Arabic or
        /// English array from _language.
        /// </summary>
        private static readonly string[] _monthsAr = new[] { "يناير", "فبراير", "مارس", "أبريل", "مايو", "يونيو",
            "يوليو", "أغسطس", "سبتمبر", "أكتوبر", "نوفمبر", "ديسمبر" };
        private static readonly string[] _monthsEn = new[] { "January", "February", "March", "April", "May", "June",
            "July", "August", "September", "October", "November", "December" };

        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value selects English. It is
        /// read once from App in the constructor.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Backing list bound to dgData; LoadData clears and refills it, and the dashboard totals
        /// and the print export read it directly.
        /// </summary>
        private readonly ObservableCollection<CashflowRow> _items = new ObservableCollection<CashflowRow>();
        /// <summary>
        /// Code of the period currently loaded in the form, taken from the code column. Empty means
        /// the next save inserts a new row; any other value makes it update that code.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Last status computed by Calc_Changed ("Good", "Watch" or "Risk"). BtnSave_Click writes
        /// it to cf_status, so it must be refreshed before each save.
        /// </summary>
        private string _statusKey = "Good";
        /// <summary>
        /// Stays null when there is no connection string or construction throws, so every use goes
        /// through ?. and saving still works without sync tracking.
        /// </summary>
        private SyncService _syncService;

        public CashFlowPage()
        {
            InitializeComponent();
            // Without access the constructor stops here, so no combos, data or handlers beyond
            // XAML are set up.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE)) return;
            // Button permissions are applied on Loaded rather than here because the buttons must
            // be in the live tree first.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            CashflowRow.SetLanguage(_language);
            // Construction failures are swallowed on purpose so the page still opens without sync.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // Combos are filled before LoadData, which reads cmbFilterProject.SelectedValue, and
            // before BtnNew_Click, which selects their first entries.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;

            // The filter year is set before LoadData so the first load shows only the current
            // year; an empty year box would load every year.
            txtFilterYear.Text = DateTime.Today.Year.ToString();
            LoadData();
            // Leaves the form in insert mode with zeroed amounts and the current month and year.
            BtnNew_Click(null, null);
        }

        // ============================= تحميل =============================
        private void LoadCombos()
        {
            // Column holding the project name in the active language. ISNULL falls back to ename
            // when the Arabic name is null.
            string nameCol = _language == 0 ? "aname" : "ename";
            try
            {
                var projects = new List<KeyValuePair<string, string>>();
                // Projects come newest code first. Each item is key = trimmed code, value = "code
                // - name".
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC").Rows)
                {
                    string code = r["code"]?.ToString()?.Trim() ?? "";
                    projects.Add(new KeyValuePair<string, string>(code, code + " - " + (r["pname"]?.ToString()?.Trim() ?? "")));
                }

                // The empty key stands for a company-level period, saved as an empty project_code;
                // it is always index 0, which BtnNew_Click relies on.
                var all = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— على مستوى الشركة —" : "— Company level —") };
                all.AddRange(projects);
                cmbProject.ItemsSource = all;
                cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";
                cmbProject.SelectedIndex = 0;

                // In the filter combo the same empty key means no project filter, so LoadData
                // skips the project condition.
                var filter = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                filter.AddRange(projects);
                cmbFilterProject.ItemsSource = filter;
                cmbFilterProject.DisplayMemberPath = "Value"; cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            BuildMonthCombo();
        }

        /// <summary>شهور السنة.</summary>
        private void BuildMonthCombo()
        {
            // Keys are the month numbers as strings ("1" to "12"), which DgData_SelectionChanged
            // matches with PeriodMonth.ToString() and BtnSave_Click parses back with NumI.
            var months = new List<KeyValuePair<string, string>>();
            for (int m = 1; m <= 12; m++)
                months.Add(new KeyValuePair<string, string>(m.ToString(), _language == 0 ? _monthsAr[m - 1] : _monthsEn[m - 1]));
            cmbMonth.ItemsSource = months;
            cmbMonth.DisplayMemberPath = "Value"; cmbMonth.SelectedValuePath = "Key";
            // Index is month minus one; in March that is index 2, key "3".
            cmbMonth.SelectedIndex = DateTime.Today.Month - 1;
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Reloads the grid from the database using the two filter controls, then refreshes the
        /// dashboard and the record count.
        /// </summary>
        private void LoadData()
        {
            // Cleared before the query, so on a failure the grid stays empty and the error goes to
            // the status bar.
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                string proj = (cmbFilterProject.SelectedValue?.ToString() ?? "").Trim();
                string filter = "WHERE f.is_deleted=0";
                // Both sides are trimmed because project codes are compared with LTRIM/RTRIM in
                // SQL as well; the value is escaped with SafeString before it is inlined.
                if (!string.IsNullOrEmpty(proj)) filter += " AND LTRIM(RTRIM(f.project_code)) = N'" + DatabaseHelper.SafeString(proj) + "'";
                // A blank or unparsable year gives 0, which drops the year condition and loads all
                // years.
                int year = NumI(txtFilterYear.Text);
                if (year > 0) filter += $" AND f.period_year = {year}";

                // LEFT JOIN keeps company-level rows whose empty project_code matches no project.
                // Ordering puts the latest period first and, within a period, the highest Id
                // first.
                string query = $@"
SELECT f.*, ISNULL(p.{nameCol}, p.ename) AS prj_name
FROM {TABLE_NAME} f
LEFT JOIN projects p ON LTRIM(RTRIM(f.project_code)) = LTRIM(RTRIM(p.code))
{filter} ORDER BY f.period_year DESC, f.period_month DESC, f.Id DESC";
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(query).Rows)
                {
                    string pcode = r["project_code"]?.ToString()?.Trim() ?? "";
                    string pname = r["prj_name"]?.ToString()?.Trim() ?? "";
                    // Rows with no project get the company-level label instead of the joined name,
                    // which would be empty.
                    if (string.IsNullOrEmpty(pcode)) pname = _language == 0 ? "— على مستوى الشركة —" : "— Company level —";

                    // Net, closing, gap and status are taken as stored, not computed again here,
                    // so the grid shows what was saved. Any null numeric column becomes 0.
                    _items.Add(new CashflowRow
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        ProjectCode = pcode, ProjectName = pname,
                        PeriodYear = r["period_year"] != DBNull.Value ? Convert.ToInt32(r["period_year"]) : 0,
                        PeriodMonth = r["period_month"] != DBNull.Value ? Convert.ToInt32(r["period_month"]) : 0,
                        OpeningBalance = r["opening_balance"] != DBNull.Value ? Convert.ToDecimal(r["opening_balance"]) : 0m,
                        PlannedIncome = r["planned_income"] != DBNull.Value ? Convert.ToDecimal(r["planned_income"]) : 0m,
                        ActualIncome = r["actual_income"] != DBNull.Value ? Convert.ToDecimal(r["actual_income"]) : 0m,
                        PlannedExpense = r["planned_expense"] != DBNull.Value ? Convert.ToDecimal(r["planned_expense"]) : 0m,
                        ActualExpense = r["actual_expense"] != DBNull.Value ? Convert.ToDecimal(r["actual_expense"]) : 0m,
                        PlannedNet = r["planned_net"] != DBNull.Value ? Convert.ToDecimal(r["planned_net"]) : 0m,
                        ActualNet = r["actual_net"] != DBNull.Value ? Convert.ToDecimal(r["actual_net"]) : 0m,
                        ClosingBalance = r["closing_balance"] != DBNull.Value ? Convert.ToDecimal(r["closing_balance"]) : 0m,
                        CashGap = r["cash_gap"] != DBNull.Value ? Convert.ToDecimal(r["cash_gap"]) : 0m,
                        SupportNeeded = r["support_needed"] != DBNull.Value ? Convert.ToDecimal(r["support_needed"]) : 0m,
                        Status = r["cf_status"]?.ToString()?.Trim() ?? "Good",
                        Notes = r["notes"]?.ToString()?.Trim() ?? ""
                    });
                }
                // Totals are computed from whatever the filter loaded, which can mix several
                // projects when "All" is selected.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} فترة" : $"{_items.Count} periods";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>مجاميع الفعلي فقط + فترات الخطر — لوحة الشاشة.</summary>
        private void UpdateDashboard()
        {
            // Only actual figures are summed; planned amounts never reach the dashboard. Example:
            // rows with 1000 and 2000 actual income and 1500 actual expense show net 1500.
            decimal actualIn = _items.Sum(x => x.ActualIncome), actualOut = _items.Sum(x => x.ActualExpense);
            txtCount.Text = _items.Count.ToString();
            txtTotalIncome.Text = actualIn.ToString("N2");
            txtTotalExpense.Text = actualOut.ToString("N2");
            txtNet.Text = (actualIn - actualOut).ToString("N2");
            // Counts rows whose stored status is exactly "Risk", the key written by BtnSave_Click,
            // not the translated label.
            txtRiskCount.Text = _items.Count(x => x.Status == "Risk").ToString();
        }

        // ============================= حساب =============================
        private static decimal Num(string t)
        {
            // Empty or null gives 0. The invariant Float parse runs first so the dot-decimal text
            // written by Inv reads back the same under any culture. If that fails, the current
            // culture is tried, then invariant NumberStyles.Any, which also accepts thousands
            // separators; anything still unparsable counts as 0.
            string s = (t ?? "").Trim(); if (s == "") return 0m;
            if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal a)) return a;
            if (decimal.TryParse(s, out decimal b)) return b;
            return decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal c) ? c : 0m;
        }
        private static int NumI(string t)
        {
            // Same idea for whole numbers; an unreadable year or month gives 0, which the callers
            // treat as "not set".
            string s = (t ?? "").Trim(); if (s == "") return 0;
            if (int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out int a)) return a;
            return int.TryParse(s, out int b) ? b : 0;
        }
        /// <summary>
        /// Culture-invariant text, used both to inline decimals into SQL and to fill form boxes so
        /// that Num parses them back unchanged.
        /// </summary>
        private static string Inv(decimal d) => d.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// الصافي والرصيد والفجوة والحالة — تُحسب هنا فقط، والدفتر يعرضها فقط.
        /// closing = opening + actual_net؛ gap = −closing إذا كان الرصيد سالباً، وإلا 0.
        /// الحالة: Risk إذا الرصيد < 0، Watch إذا الرصيد < 20% من المدفوعات الفعلية، وإلا Good.
        /// </summary>
        private void Calc_Changed(object sender, TextChangedEventArgs e)
        {
            // The handler can run before these controls exist, for example while the XAML is still
            // loading, and it is also called directly with null arguments by other methods.
            if (txtPlannedNet == null || txtActualNet == null || txtClosing == null || txtGap == null || txtStatus == null) return;
            try
            {
                decimal opening = Num(txtOpening?.Text);
                decimal pInc = Num(txtPlannedIncome?.Text), aInc = Num(txtActualIncome?.Text);
                decimal pExp = Num(txtPlannedExpense?.Text), aExp = Num(txtActualExpense?.Text);

                // Example: opening 1000, actual income 2000, actual expense 5000 gives actual net
                // −3000, closing −2000, gap 2000 and status Risk.
                decimal plannedNet = pInc - pExp;
                decimal actualNet = aInc - aExp;
                decimal closing = opening + actualNet;
                decimal gap = closing < 0 ? -closing : 0m;   // الفجوة = عجز السيولة (قيمة موجبة)

                // Watch threshold is 20% of actual expense. With opening 500, income 4000 and
                // expense 4000, closing 500 is below the 800 buffer, so the status is Watch; with
                // zero expense and zero closing the status is Good.
                decimal buffer = aExp * 0.20m;
                if (closing < 0) _statusKey = "Risk";
                else if (closing < buffer) _statusKey = "Watch";
                else _statusKey = "Good";

                txtPlannedNet.Text = plannedNet.ToString("N2");
                txtActualNet.Text = actualNet.ToString("N2");
                txtClosing.Text = closing.ToString("N2");
                txtGap.Text = gap.ToString("N2");
                txtStatus.Text = _statusKey == "Risk" ? (_language == 0 ? "خطر" : "Risk") :
                                 _statusKey == "Watch" ? (_language == 0 ? "مراقبة" : "Watch") :
                                                         (_language == 0 ? "جيد" : "Good");

                // The hint is redrawn on every calculation, so it follows edits, theme changes and
                // language changes.
                UpdateGapHint(opening, plannedNet, actualNet, closing, gap);
            }
            catch { }
        }

        /// <summary>
        /// Colors and words the hint box from the computed figures. It uses a red palette when
        /// there is a gap and a green palette with a plan-variance sentence otherwise, and shades
        /// come from _isDarkMode.
        /// </summary>
        private void UpdateGapHint(decimal opening, decimal plannedNet, decimal actualNet, decimal closing, decimal gap)
        {
            if (txtGapHint == null || brdGapHint == null) return;
            // Example: planned net 5000 and actual net 3000 give variance 2000, reported as 2000
            // below plan; a variance of −2000 is reported as 2000 better than plan.
            decimal variance = plannedNet - actualNet;   // موجب = الفعلي أسوأ من المخطط
            string bg, border, fore, msg;
            if (gap > 0)
            {
                bg = _isDarkMode ? "#3B1417" : "#FEF2F2"; border = _isDarkMode ? "#7F1D1D" : "#FECACA"; fore = _isDarkMode ? "#FCA5A5" : "#991B1B";
                msg = _language == 0
                    ? $"⚠️ عجز سيولة قدره {gap:N2} — رصيد آخر المدة سالب ({closing:N2}) لأن المدفوعات الفعلية تجاوزت رصيد أول المدة مضافاً إليه المقبوضات الفعلية. سجّل «الدعم المطلوب» لتغطيته."
                    : $"⚠️ A liquidity shortfall of {gap:N2} — the closing balance is negative ({closing:N2}) because actual payments exceeded the opening balance plus actual receipts. Record the Support Needed to cover it.";
            }
            else
            {
                bg = _isDarkMode ? "#0F2A1A" : "#F0FDF4"; border = _isDarkMode ? "#166534" : "#BBF7D0"; fore = _isDarkMode ? "#86EFAC" : "#166534";
                string varTxt = _language == 0
                    ? (variance > 0 ? $" انحراف الصافي عن الخطة: {variance:N2} أقل من المخطط." : (variance < 0 ? $" انحراف الصافي عن الخطة: {-variance:N2} أفضل من المخطط." : " والصافي الفعلي مطابق للمخطط."))
                    : (variance > 0 ? $" Net variance: {variance:N2} below plan." : (variance < 0 ? $" Net variance: {-variance:N2} better than plan." : " Actual net matches the plan."));
                msg = (_language == 0 ? $"✅ لا توجد فجوة نقدية — رصيد آخر المدة موجب ({closing:N2}). الفجوة تظهر فقط عندما ينزل رصيد آخر المدة تحت الصفر، أي عندما لا تكفي السيولة لتغطية المدفوعات." :
                                        $"✅ No cash gap — the closing balance is positive ({closing:N2}). A gap appears only when the closing balance falls below zero, i.e. liquidity is not enough to cover payments.") + varTxt;
            }
            txtGapHint.Text = msg;
            txtGapHint.Foreground = TB(fore);
            brdGapHint.Background = TB(bg);
            brdGapHint.BorderBrush = TB(border);
            txtGap.Foreground = TB(fore);
            // Bold marks the gap field only while there is a shortfall.
            txtGap.FontWeight = gap > 0 ? FontWeights.Bold : FontWeights.Normal;
        }

        // ============================= حفظ =============================
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // A loaded code means update, so the edit right applies; otherwise the add right
            // applies.
            bool isUpdate = !string.IsNullOrEmpty(_editId);
            if (isUpdate ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The plan-limit check applies only to new rows, so existing periods can still be
            // edited once the limit is reached.
            if (!isUpdate && !FeatureGate.CanPerformAction(FEATURE, _language, out string deny))
            { msgs.Show(deny); return; }   // حد الباقة — التعديل يبقى مسموحاً.

            try
            {
                // Runs the calculation first so _statusKey reflects the boxes as they are now, not
                // an older state.
                Calc_Changed(null, null);
                // The empty key saves a company-level period. The value is escaped here once and
                // inlined in both the UPDATE and the INSERT.
                string project = DatabaseHelper.SafeString((cmbProject.SelectedValue?.ToString() ?? "").Trim());
                int year = NumI(txtYear.Text);
                int month = NumI(cmbMonth.SelectedValue?.ToString());
                if (year <= 0) { msgs.Show(_language == 0 ? "يرجى إدخال السنة" : "Enter the period year"); return; }
                if (month <= 0) { msgs.Show(_language == 0 ? "يرجى اختيار الشهر" : "Select the period month"); return; }

                // Figures are parsed again from the input boxes rather than read from the computed
                // boxes, which hold N2-formatted text. The formulas must stay in line with
                // Calc_Changed, because the status comes from there.
                decimal opening = Num(txtOpening.Text);
                decimal pInc = Num(txtPlannedIncome.Text), aInc = Num(txtActualIncome.Text);
                decimal pExp = Num(txtPlannedExpense.Text), aExp = Num(txtActualExpense.Text);
                decimal plannedNet = pInc - pExp, actualNet = aInc - aExp;
                decimal closing = opening + actualNet;
                decimal gap = closing < 0 ? -closing : 0m;
                decimal support = Num(txtSupport.Text);
                string status = DatabaseHelper.SafeString(_statusKey);
                string notes = txtNotes.Text?.Trim() ?? "";

                if (isUpdate)
                {
                    // Rows are matched by code, not Id. The saving user and the server time are
                    // stamped on each update.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET project_code=N'{project}',
                        period_year={year}, period_month={month},
                        opening_balance={Inv(opening)}, planned_income={Inv(pInc)}, actual_income={Inv(aInc)},
                        planned_expense={Inv(pExp)}, actual_expense={Inv(aExp)},
                        planned_net={Inv(plannedNet)}, actual_net={Inv(actualNet)}, closing_balance={Inv(closing)},
                        cash_gap={Inv(gap)}, support_needed={Inv(support)}, cf_status=N'{status}', notes=N'{DatabaseHelper.SafeString(notes)}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    // The same snapshot object is passed as both the old and the new values.
                    _syncService?.TrackUpdate(TABLE_NAME, 0,
                        new { _editId, project, year, month, opening, pInc, aInc, pExp, aExp, plannedNet, actualNet, closing, gap, support, status, notes },
                        new { _editId, project, year, month, opening, pInc, aInc, pExp, aExp, plannedNet, actualNet, closing, gap, support, status, notes });
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The helper gets the INSERT with an @code placeholder, plus the "CF-" prefix
                    // and 4, and returns the code it produced; that code is then tracked and shown
                    // to the user.
                    string code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "CF-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, project_code, period_year, period_month, opening_balance, planned_income, actual_income,
                         planned_expense, actual_expense, planned_net, actual_net, closing_balance, cash_gap,
                         support_needed, cf_status, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{project}', {year}, {month}, {Inv(opening)}, {Inv(pInc)}, {Inv(aInc)},
                         {Inv(pExp)}, {Inv(aExp)}, {Inv(plannedNet)}, {Inv(actualNet)}, {Inv(closing)}, {Inv(gap)},
                         {Inv(support)}, N'{status}', N'{DatabaseHelper.SafeString(notes)}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    _syncService?.TrackInsert(TABLE_NAME, 0,
                        new { code, project, year, month, opening, pInc, aInc, pExp, aExp, plannedNet, actualNet, closing, gap, support, status, notes, deleted = false });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + code : "✅ Saved: " + code, true);
                }
                // The reload and reset clear _editId, so the next save is an insert unless a row
                // is selected again.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ============================= تحرير =============================
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // Clearing the code switches the form to insert mode; the code box only shows a
            // placeholder until the insert generates a real code.
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            if (cmbProject.Items.Count > 0) cmbProject.SelectedIndex = 0;
            // The guard skips the month reset if the month combo was not filled.
            if (cmbMonth.Items.Count >= 12) cmbMonth.SelectedIndex = DateTime.Today.Month - 1;
            txtYear.Text = DateTime.Today.Year.ToString();
            txtOpening.Text = "0"; txtPlannedIncome.Text = "0"; txtActualIncome.Text = "0";
            txtPlannedExpense.Text = "0"; txtActualExpense.Text = "0"; txtSupport.Text = "0";
            txtNotes.Text = "";
            // Called directly so the computed boxes, status and hint match the zeroed inputs.
            Calc_Changed(null, null);
            txtYear.Focus();
        }

        /// <summary>
        /// Soft-deletes the loaded period. The row keeps is_deleted=1 and drops out of LoadData,
        /// whose query only reads is_deleted=0 rows.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Nothing to delete until a row has been selected into the form.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذه الفترة؟" : "Delete this period?")) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                // Sync records the delete as an update with a deleted flag, in line with the soft
                // delete.
                _syncService?.TrackUpdate(TABLE_NAME, 0, new { code = _editId, deleted = true }, new { code = _editId, deleted = true });
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected row into the form and switches it to edit mode. When the selection
        /// is cleared, for example while LoadData empties the list, SelectedItem is not a row and
        /// the form is left alone.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is CashflowRow r)
            {
                _editId = r.Code;
                txtCode.Text = r.Code;
                cmbProject.SelectedValue = r.ProjectCode;
                txtYear.Text = r.PeriodYear.ToString();
                // A month of 0, read from a null column, has no key in cmbMonth, so the previous
                // month selection stays.
                if (r.PeriodMonth >= 1 && r.PeriodMonth <= 12) cmbMonth.SelectedValue = r.PeriodMonth.ToString();
                // Amounts are written with Inv so that Num parses them back exactly. Net, closing,
                // gap and status are then computed again from these inputs instead of copied from
                // the stored columns.
                txtOpening.Text = Inv(r.OpeningBalance);
                txtPlannedIncome.Text = Inv(r.PlannedIncome);
                txtActualIncome.Text = Inv(r.ActualIncome);
                txtPlannedExpense.Text = Inv(r.PlannedExpense);
                txtActualExpense.Text = Inv(r.ActualExpense);
                txtSupport.Text = Inv(r.SupportNeeded);
                txtNotes.Text = r.Notes;
                Calc_Changed(null, null);
            }
        }

        /// <summary>
        /// Copies the loaded rows into App's shared report arrays and opens the print preview.
        /// Headers come from the grid columns, so the report follows the active language.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no rows, no report arrays are touched and no preview opens.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblTotalIncome.Text}: {txtTotalIncome.Text} | {lblTotalExpense.Text}: {txtTotalExpense.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // All column widths, headers and layout arrays in App are reset before the nine
                // used columns are set, so nothing left over from an earlier report carries into
                // this one.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0; for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 3; App.rep_cols_w[9] = 3;
                App.rep_cols[1] = colPeriod.Header?.ToString() ?? ""; App.rep_cols[2] = colProject.Header?.ToString() ?? ""; App.rep_cols[3] = colOpening.Header?.ToString() ?? "";
                App.rep_cols[4] = colActualIncome.Header?.ToString() ?? ""; App.rep_cols[5] = colActualExpense.Header?.ToString() ?? ""; App.rep_cols[6] = colActualNet.Header?.ToString() ?? "";
                App.rep_cols[7] = colClosing.Header?.ToString() ?? ""; App.rep_cols[8] = colGap.Header?.ToString() ?? ""; App.rep_cols[9] = colStatus.Header?.ToString() ?? "";
                // Every data array gets one slot more than the row count. Rows fill indexes 0 to
                // Count−1, and only data1 to data9 receive values.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n];
                App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n]; App.data10 = new string[n];
                App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
                App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n]; App.datasignature5 = new string[n];
                App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n]; App.datasignature10 = new string[n];
                App.datasignature11 = new string[n]; App.datasignature12 = new string[n]; App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n];
                App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n]; App.datalast10 = new string[n];
                App.datalast11 = new string[n]; App.datalast12 = new string[n]; App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];

                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].PeriodDisplay;
                    App.data2[i] = _items[i].ProjectName;
                    App.data3[i] = _items[i].OpeningDisplay;
                    App.data4[i] = _items[i].ActualIncomeDisplay;
                    App.data5[i] = _items[i].ActualExpenseDisplay;
                    App.data6[i] = _items[i].ActualNetDisplay;
                    App.data7[i] = _items[i].ClosingDisplay;
                    App.data8[i] = _items[i].GapDisplay;
                    App.data9[i] = _items[i].StatusDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ============================= عام =============================
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnHelp_Click(object sender, RoutedEventArgs e) => ProjectsHelp.Show(this, "CashFlowPage", _language);

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window the host closes the page; otherwise the page removes
            // itself from its ContentControl parent.
            if (Window.GetWindow(this) is desktop mw) mw.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Errors from the toast are ignored, so the status bar and the green or red indicator are
        /// still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatusBar.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>الثيم.</summary>
        public void ApplyTheme(bool isDarkMode)
        {
            // Stored before repainting because UpdateGapHint, called through Calc_Changed at the
            // end, reads _isDarkMode to choose its palette.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // These brushes are set in the page's own Resources, and the XAML styles take
                // their colors from them by key.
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
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Forces the grid rows to redraw with the new row and text brushes.
            dgData.Items.Refresh();
            Calc_Changed(null, null);
        }

        /// <summary>
        /// Creates a new brush from a hex color string on each call; an invalid string throws.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>تسميات الواجهة بالعربية والإنجليزية.</summary>
        private void ApplyLanguage()
        {
            // Also sets FlowDirection, so Arabic lays the whole page out right-to-left.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "التدفق النقدي";
                txtPageSubtitle.Text = "التدفقات النقدية الشهرية المخططة والفعلية والفجوة النقدية";
                lblGridTitle.Text = "التدفقات النقدية";
                txtStatusBar.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFilterYear.Text = "📅 السنة:";
                txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 الفترة:"; lblProject.Text = "📁 المشروع:"; lblYear.Text = "📅 السنة:"; lblMonth.Text = "🗓️ الشهر:";
                lblOpening.Text = "🏦 رصيد أول المدة:"; lblPlannedIncome.Text = "📈 مقبوضات مخططة:"; lblActualIncome.Text = "💰 مقبوضات فعلية:";
                lblPlannedExpense.Text = "📉 مدفوعات مخططة:"; lblActualExpense.Text = "🧾 مدفوعات فعلية:"; lblPlannedNet.Text = "🧮 الصافي المخطط:"; lblActualNet.Text = "🧮 الصافي الفعلي:";
                lblClosing.Text = "🏦 رصيد آخر المدة:"; lblGap.Text = "⚠️ الفجوة النقدية:"; lblStatus.Text = "🚦 حالة التدفق:"; lblSupport.Text = "🤝 الدعم المطلوب:"; lblNotes.Text = "🗒️ ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblCount.Text = "عدد الفترات"; lblTotalIncome.Text = "إجمالي المقبوضات"; lblTotalExpense.Text = "إجمالي المدفوعات"; lblNet.Text = "الصافي"; lblRiskCount.Text = "فترات خطر";
                // These column headers are read back by BtnPrint_Click as the report column
                // titles.
                colPeriod.Header = "الفترة"; colProject.Header = "المشروع"; colOpening.Header = "رصيد أول المدة";
                colActualIncome.Header = "مقبوضات فعلية"; colActualExpense.Header = "مدفوعات فعلية"; colActualNet.Header = "الصافي الفعلي";
                colClosing.Header = "رصيد آخر المدة"; colGap.Header = "الفجوة النقدية"; colStatus.Header = "الحالة";
                txtHint.Text = "💡 السيولة قبل الربح — راقب رصيد آخر المدة والفجوة النقدية شهرياً";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Cash Flow";
                txtPageSubtitle.Text = "Monthly planned and actual cash flows and the cash gap";
                lblGridTitle.Text = "Cash Flows";
                txtStatusBar.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFilterYear.Text = "📅 Year:";
                txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Period:"; lblProject.Text = "📁 Project:"; lblYear.Text = "📅 Year:"; lblMonth.Text = "🗓️ Month:";
                lblOpening.Text = "🏦 Opening Balance:"; lblPlannedIncome.Text = "📈 Planned Income:"; lblActualIncome.Text = "💰 Actual Income:";
                lblPlannedExpense.Text = "📉 Planned Expense:"; lblActualExpense.Text = "🧾 Actual Expense:"; lblPlannedNet.Text = "🧮 Planned Net:"; lblActualNet.Text = "🧮 Actual Net:";
                lblClosing.Text = "🏦 Closing Balance:"; lblGap.Text = "⚠️ Cash Gap:"; lblStatus.Text = "🚦 Cash Flow Status:"; lblSupport.Text = "🤝 Support Needed:"; lblNotes.Text = "🗒️ Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblCount.Text = "Periods"; lblTotalIncome.Text = "Total Income"; lblTotalExpense.Text = "Total Expense"; lblNet.Text = "Net"; lblRiskCount.Text = "Risk Periods";
                colPeriod.Header = "Period"; colProject.Header = "Project"; colOpening.Header = "Opening Balance";
                colActualIncome.Header = "Actual Income"; colActualExpense.Header = "Actual Expense"; colActualNet.Header = "Actual Net";
                colClosing.Header = "Closing Balance"; colGap.Header = "Cash Gap"; colStatus.Header = "Status";
                txtHint.Text = "💡 Liquidity before profit — watch the closing balance and cash gap every month";
            }
            // Recalculating rewrites the status word and the gap hint in the chosen language.
            Calc_Changed(null, null);
        }
    }
}
