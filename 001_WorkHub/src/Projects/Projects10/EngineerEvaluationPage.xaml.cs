/*
 * Lists, filters, creates, edits, soft-deletes and prints monthly engineer evaluations kept in the
 * engineer_evaluations table, and computes each evaluation's weighted final score and rating. The
 * constructor checks access, fills the combos, applies language and theme, loads the grid and then
 * resets the form, in that order. Calc_Changed turns the seven score/weight pairs into a final
 * score, a rating key kept in _ratingKey and a coloured hint. Save, New, grid selection, theme and
 * language changes all rerun it, so those values follow the inputs. Selecting a grid row sets
 * _editId, which makes Save update that record instead of inserting a new one; New clears it.
 * After each save or delete the grid is reloaded and the form is reset.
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
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Helpers;
using Work_Hub.Windows;
using SQL = Work_Hub.Data.DatabaseHelper;

namespace Work_Hub.Projects.Projects10
{
    /// <summary>
    /// تقييم أداء المهندسين — engineer_evaluations
    /// </summary>
    public partial class EngineerEvaluationPage : UserControl, IThemeable
    {
        /// <summary>
        /// Interpolated into every query on this page, so all reads and writes go to this one
        /// table.
        /// </summary>
        private const string TABLE_NAME = "engineer_evaluations";
        /// <summary>
        /// Feature key used with PermissionGate for access and button rules, and with FeatureGate
        /// before inserting a new record.
        /// </summary>
        private const string FEATURE = "exec_dashboard";

        /// <summary>
        /// 0 selects Arabic text and right-to-left layout everywhere on the page; any other value
        /// selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// Bound to the grid as its ItemsSource. LoadData clears and refills it, and the dashboard
        /// and the print output both read these current filtered rows.
        /// </summary>
        private readonly ObservableCollection<EngineerEvalRow> _items = new ObservableCollection<EngineerEvalRow>();
        /// <summary>
        /// Code of the record loaded into the form, or empty for a new record. Save uses it to
        /// choose UPDATE over INSERT, and Delete does nothing while it is empty.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Rating key from the last Calc_Changed run; it is empty when no score is positive, and
        /// Save then falls back to RatingOf on the final score.
        /// </summary>
        private string _ratingKey = "Weak";
        /// <summary>
        /// Stays null when App.dbConns is empty or the SyncService constructor throws; every
        /// tracking call below checks for null first.
        /// </summary>
        private SyncService _syncService;

        public EngineerEvaluationPage()
        {
            InitializeComponent();
            // If access is refused the constructor stops here, so the combos, language, theme and
            // data are never set up.
            if (!Services.PermissionGate.RequireAccess(this, "projects", FEATURE)) return;

            // Runs on every Loaded event, so the button rules are applied again each time the page
            // is put back into the visual tree.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // Set before LoadData creates any rows, so the rows are built with the page's
            // language.
            EngineerEvalRow.SetLanguage(_language);

            // A failure to build the sync service is swallowed; the page still saves to the
            // database, just without tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }

            // LoadCombos must run before LoadData, which reads cmbFilterEmployee.SelectedValue;
            // index 0 is the blank "All" entry, so the first load is not filtered by employee.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;

            // The grid opens filtered to the current year; LoadData reads this box.
            txtFilterYear.Text = DateTime.Today.Year.ToString(CultureInfo.InvariantCulture);
            LoadData();
            // Puts the form into new-record state with the default weights and an empty _editId.
            BtnNew_Click(null, null);
        }

        #region Load

        /// <summary>
        /// Loads the engineers that are active in both project_engineers and employees, matching on
        /// trimmed emp_code. If the query fails, both employee combos stay empty, but the month
        /// combo is still built because BuildMonthCombo runs after the catch.
        /// </summary>
        private void LoadCombos()
        {
            try
            {
                // Takes the name in the page language, and ISNULL falls back to the English name
                // when that column is null.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = SQL.ExecuteQuery($@"
SELECT e.emp_code, ISNULL(e.{nameCol}, e.full_name_en) AS ename
FROM project_engineers pe
INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1
ORDER BY e.emp_code");

                // Key is the trimmed employee code and Value is "code - name"; a code of " 104 "
                // with name "X" gives Key "104" and Value "104 - X".
                var list = new List<KeyValuePair<string, string>>();
                foreach (DataRow r in dt.Rows)
                    list.Add(new KeyValuePair<string, string>(
                        r["emp_code"]?.ToString()?.Trim() ?? "",
                        r["emp_code"]?.ToString()?.Trim() + " - " + r["ename"]?.ToString()?.Trim()));

                // The editing combo gets its own copy of the list, without the blank "All" entry
                // that the filter combo gets.
                cmbEmployee.ItemsSource = new List<KeyValuePair<string, string>>(list);
                cmbEmployee.DisplayMemberPath = "Value";
                cmbEmployee.SelectedValuePath = "Key";

                // The empty key tells LoadData not to filter by employee.
                var filterList = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                filterList.AddRange(list);
                cmbFilterEmployee.ItemsSource = filterList;
                cmbFilterEmployee.DisplayMemberPath = "Value";
                cmbFilterEmployee.SelectedValuePath = "Key";
                cmbFilterEmployee.SelectedIndex = 0;
            }
            catch { }

            BuildMonthCombo();
        }

        /// <summary>
        /// Fills the month combo with month numbers 1 to 12 as keys and localized names as display
        /// text, then selects the current month.
        /// </summary>
        private void BuildMonthCombo()
        {
            string[] ar = { "يناير", "فبراير", "مارس", "أبريل", "مايو", "يونيو", "يوليو", "أغسطس", "سبتمبر", "أكتوبر", "نوفمبر", "ديسمبر" };
            string[] en = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
            var list = new List<KeyValuePair<int, string>>();
            // The arrays are zero-based, so month i takes its name from index i-1.
            for (int i = 1; i <= 12; i++) list.Add(new KeyValuePair<int, string>(i, _language == 0 ? ar[i - 1] : en[i - 1]));
            cmbEvalMonth.ItemsSource = list;
            cmbEvalMonth.DisplayMemberPath = "Value";
            cmbEvalMonth.SelectedValuePath = "Key";
            cmbEvalMonth.SelectedValue = DateTime.Today.Month;
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) { LoadData(); }

        /// <summary>
        /// Clears the grid first; if the query throws, the grid stays empty and only the status
        /// line shows the error, while the dashboard and the record count keep their old values.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string emp = cmbFilterEmployee.SelectedValue?.ToString()?.Trim() ?? "";

                // Soft-deleted rows are always excluded, which is how Delete hides a record.
                string where = "WHERE r.is_deleted=0";
                // The employee code is compared after trimming on both sides, the same way the
                // combos trim it.
                if (!string.IsNullOrEmpty(emp)) where += $" AND LTRIM(RTRIM(r.emp_code)) = N'{SQL.SafeString(emp)}'";
                // A year that does not parse, or any value of 0 or below, adds no year filter; for
                // example "abc" gives 0 and lists all years.
                int year = NumI(txtFilterYear.Text);
                if (year > 0) where += $" AND r.eval_year = {year}";

                // The LEFT JOIN keeps evaluations whose emp_code has no employee row; their
                // emp_name is null and becomes "". Rows are ordered by newest period first, then
                // by highest Id.
                var dt = SQL.ExecuteQuery($@"
SELECT r.*, ISNULL(e.{nameCol}, e.full_name_en) AS emp_name
FROM {TABLE_NAME} r
LEFT JOIN employees e ON LTRIM(RTRIM(r.emp_code)) = LTRIM(RTRIM(e.emp_code))
{where} ORDER BY r.eval_year DESC, r.eval_month DESC, r.Id DESC");

                foreach (DataRow r in dt.Rows)
                {
                    // Dec and IntOf turn null, DBNull or values that cannot be converted into 0. A
                    // DBNull Id makes Convert.ToInt32 throw, which ends the whole load in the
                    // catch below.
                    _items.Add(new EngineerEvalRow
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        EmpCode = r["emp_code"]?.ToString()?.Trim() ?? "",
                        EmployeeName = r["emp_name"]?.ToString()?.Trim() ?? "",
                        EvalYear = IntOf(r["eval_year"]),
                        EvalMonth = IntOf(r["eval_month"]),
                        ProjectsCount = IntOf(r["projects_count"]),
                        ScheduleScore = Dec(r["schedule_score"]),
                        CostScore = Dec(r["cost_score"]),
                        QualityScore = Dec(r["quality_score"]),
                        SafetyScore = Dec(r["safety_score"]),
                        ReportingScore = Dec(r["reporting_score"]),
                        ProblemScore = Dec(r["problem_score"]),
                        CollectionScore = Dec(r["collection_score"]),
                        ScheduleWeight = Dec(r["schedule_weight"]),
                        CostWeight = Dec(r["cost_weight"]),
                        QualityWeight = Dec(r["quality_weight"]),
                        SafetyWeight = Dec(r["safety_weight"]),
                        ReportingWeight = Dec(r["reporting_weight"]),
                        ProblemWeight = Dec(r["problem_weight"]),
                        CollectionWeight = Dec(r["collection_weight"]),
                        FinalScore = Dec(r["final_score"]),
                        Rating = r["rating"]?.ToString()?.Trim() ?? "",
                        DelayedProjects = IntOf(r["delayed_projects"]),
                        OpenIssues = IntOf(r["open_issues"]),
                        MgmtDecision = r["mgmt_decision"]?.ToString()?.Trim() ?? "",
                        Notes = r["notes"]?.ToString()?.Trim() ?? ""
                    });
                }

                // The dashboard figures are computed only from the rows just loaded, so they
                // follow the current filter.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} تقييم" : $"{_items.Count} evaluations";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Computes the summary cards from _items. The average is guarded for an empty list, and
        /// the rating counts compare the stored keys "Excellent" and "Weak" exactly. For example,
        /// final scores 90, 70 and 50 give an average of 70.00.
        /// </summary>
        private void UpdateDashboard()
        {
            int n = _items.Count;
            txtTotal.Text = n.ToString();
            decimal avg = n > 0 ? _items.Sum(x => x.FinalScore) / n : 0;
            txtAvgFinal.Text = avg.ToString("F2", CultureInfo.InvariantCulture);
            txtExcellent.Text = _items.Count(x => x.Rating == "Excellent").ToString();
            txtWeak.Text = _items.Count(x => x.Rating == "Weak").ToString();
            txtDelayed.Text = _items.Sum(x => x.DelayedProjects).ToString();
        }

        #endregion

        #region Calculation

        // number entry — invariant culture first, then the current culture
        private static decimal Num(string t) { string x = (t ?? "").Trim(); if (decimal.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out var a)) return a; if (decimal.TryParse(x, out var b)) return b; return decimal.TryParse(x, NumberStyles.Any, CultureInfo.InvariantCulture, out var c) ? c : 0m; }
        /// <summary>
        /// Tries the invariant culture with NumberStyles.Any, then the current culture, and returns
        /// 0 if both fail. For example, "1,200" parses as 1200, and "abc" gives 0.
        /// </summary>
        private static int NumI(string t) { string x = (t ?? "").Trim(); if (int.TryParse(x, NumberStyles.Any, CultureInfo.InvariantCulture, out var a)) return a; if (int.TryParse(x, out var b)) return b; return 0; }
        /// <summary>
        /// Reads database values as decimals; null, DBNull or a failed conversion gives 0, so every
        /// score and weight column has a value.
        /// </summary>
        private static decimal Dec(object o) { if (o == null || o == DBNull.Value) return 0m; try { return Convert.ToDecimal(o, CultureInfo.InvariantCulture); } catch { return 0m; } }
        /// <summary>
        /// Same fallbacks as Dec. Convert.ToInt32 rounds a decimal to the nearest even integer, so
        /// a stored 2.5 reads as 2.
        /// </summary>
        private static int IntOf(object o) { if (o == null || o == DBNull.Value) return 0; try { return Convert.ToInt32(o, CultureInfo.InvariantCulture); } catch { return 0; } }
        /// <summary>
        /// Formats with a "." decimal point whatever the current culture, so 87.5 goes into the SQL
        /// text as 87.5 and not 87,5.
        /// </summary>
        private static string Inv(decimal d) { return d.ToString(CultureInfo.InvariantCulture); }

        /// <summary>
        /// Recomputes the final score, rating and hint from the form. It handles TextChanged and is
        /// also called with null arguments from Save, New, grid selection, theme and language
        /// changes.
        /// </summary>
        private void Calc_Changed(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire while InitializeComponent is still building the page, before
            // these fields are assigned, so the method returns until they exist.
            if (txtScheduleScore == null || txtScheduleWeight == null || txtFinalScore == null || txtRating == null) return;
            try
            {
                decimal s1 = Num(txtScheduleScore.Text), w1 = Num(txtScheduleWeight.Text);
                decimal s2 = Num(txtCostScore.Text), w2 = Num(txtCostWeight.Text);
                decimal s3 = Num(txtQualityScore.Text), w3 = Num(txtQualityWeight.Text);
                decimal s4 = Num(txtSafetyScore.Text), w4 = Num(txtSafetyWeight.Text);
                decimal s5 = Num(txtReportingScore.Text), w5 = Num(txtReportingWeight.Text);
                decimal s6 = Num(txtProblemScore.Text), w6 = Num(txtProblemWeight.Text);
                decimal s7 = Num(txtCollectionScore.Text), w7 = Num(txtCollectionWeight.Text);

                // Weighted average: with the default weights 25/20/15/10/10/10/10 (total 100) and
                // scores 80/90/70/100/60/50/100, the weighted sum is 7950 and the final score is
                // 79.50, which rates as Good.
                decimal totalW = w1 + w2 + w3 + w4 + w5 + w6 + w7;
                decimal weighted = s1 * w1 + s2 * w2 + s3 * w3 + s4 * w4 + s5 * w5 + s6 * w6 + s7 * w7;
                // A zero weight total gives a final score of 0 instead of a division by zero.
                decimal final = totalW > 0 ? weighted / totalW : 0m;

                // Positive when the sum of the seven scores is above 0; when it is not, no rating
                // is shown and the key is cleared.
                bool anyScore = (s1 + s2 + s3 + s4 + s5 + s6 + s7) > 0;
                txtFinalScore.Text = final.ToString("F2", CultureInfo.InvariantCulture);
                // Clearing the key makes Save derive the rating from the final score itself.
                _ratingKey = anyScore ? RatingOf(final) : "";
                txtRating.Text = anyScore ? RatingText(_ratingKey) : "—";

                // The hint gets the same parsed values, so its message matches the numbers just
                // shown.
                UpdateScoreHint(new[] { s1, s2, s3, s4, s5, s6, s7 }, new[] { w1, w2, w3, w4, w5, w6, w7 }, totalW, final, anyScore);
            }
            catch { }
        }

        // Explains the score/weight model; flags scores that were typed in as the weights themselves.
        private void UpdateScoreHint(decimal[] sc, decimal[] wt, decimal totalW, decimal final, bool anyScore)
        {
            // Returns quietly if the hint controls are not yet created, as can happen during early
            // TextChanged calls.
            if (txtScoreHint == null || brdScoreHint == null) return;

            bool hasOver   = sc.Any(x => x > 100m);   // impossible for an engineer
            bool hasNeg    = sc.Any(x => x < 0m) || wt.Any(x => x < 0m);
            // Detects every score equalling its own weight. Entering the defaults
            // 25/20/15/10/10/10/10 as scores gives (625+400+225+400)/100 = 16.50, which rates as
            // Weak. The weights-not-all-100 condition leaves out the case of 100 everywhere, which
            // is a real top score.
            bool identical = anyScore && !hasOver && Enumerable.Range(0, sc.Length).All(i => sc[i] == wt[i]) && wt.Any(x => x != 100m);

            // The first matching case wins, in this order: negative values, a score over 100,
            // scores equal to weights, a zero weight total, no score entered, and otherwise the
            // normal formula explanation.
            string bg, border, fg, msg;
            if (hasNeg)
            {
                bg = _isDarkMode ? "#3B1417" : "#FEF2F2"; border = _isDarkMode ? "#7F1D1D" : "#FECACA"; fg = _isDarkMode ? "#FCA5A5" : "#991B1B";
                msg = _language == 0 ? "❌ لا يجوز إدخال قيم سالبة في الدرجات أو الأوزان." : "❌ Negative values are not allowed in scores or weights.";
            }
            else if (hasOver)
            {
                bg = _isDarkMode ? "#3B1417" : "#FEF2F2"; border = _isDarkMode ? "#7F1D1D" : "#FECACA"; fg = _isDarkMode ? "#FCA5A5" : "#991B1B";
                msg = _language == 0 ? "❌ فيه درجة أكبر من 100. الدرجة لكل بند من 0 إلى 100 مهما كان وزنه."
                                     : "❌ A score exceeds 100. Each item is scored from 0 to 100 regardless of its weight.";
            }
            else if (identical)
            {
                bg = _isDarkMode ? "#3A2A08" : "#FFFBEB"; border = _isDarkMode ? "#92400E" : "#FDE68A"; fg = _isDarkMode ? "#FCD34D" : "#92400E";
                msg = _language == 0
                    ? "⚠️ يبدو أنك أدخلت الأوزان مكان الدرجات — كل درجة مطابقة لوزن بندها بالضبط، فطلعت النتيجة " + final.ToString("F2") + " (ضعيف).\n"
                      + "الوزن ليس الحد الأقصى للدرجة، بل أهمية البند فقط. كل بند يُقيَّم من 100 بشكل مستقل: مهندس ممتاز في كل البنود = 100 في كل خانة → الدرجة النهائية 100 (ممتاز)."
                    : "⚠️ It looks like the weights were entered as scores — every score exactly matches its item's weight, which yields " + final.ToString("F2") + " (Weak).\n"
                      + "A weight is not the maximum score, only the item's importance. Every item is scored out of 100 independently: an engineer who is excellent everywhere gets 100 in each box → a final score of 100 (Excellent).";
            }
            else if (totalW <= 0m)
            {
                // Negative weights were handled by the first case, so this branch is only reached
                // when every weight is 0.
                bg = _isDarkMode ? "#3A2A08" : "#FFFBEB"; border = _isDarkMode ? "#92400E" : "#FDE68A"; fg = _isDarkMode ? "#FCD34D" : "#92400E";
                msg = _language == 0 ? "⚠️ مجموع الأوزان صفر — فستبقى الدرجة النهائية صفراً. حدّد وزناً واحداً على الأقل." : "⚠️ Total weight is zero — the final score stays zero. Set at least one weight.";
            }
            else if (!anyScore)
            {
                bg = _isDarkMode ? "#1E293B" : "#EFF6FF"; border = _isDarkMode ? "#334155" : "#BFDBFE"; fg = _isDarkMode ? "#93C5FD" : "#1E40AF";
                msg = _language == 0
                    ? "ℹ️ لم تُدخل أي درجة بعد. اكتب لكل بند درجة من 0 إلى 100 حسب أدائه — ومجموع الأوزان حالياً " + totalW.ToString("F0") + "%."
                    : "ℹ️ No scores entered yet. Give each item a score from 0 to 100 based on performance — total weight is currently " + totalW.ToString("F0") + "%.";
            }
            else
            {
                bg = _isDarkMode ? "#0F2A1A" : "#F0FDF4"; border = _isDarkMode ? "#166534" : "#BBF7D0"; fg = _isDarkMode ? "#86EFAC" : "#166534";
                // Rebuilds the weighted sum so the message can show the numerator; both sums are
                // printed rounded to whole numbers, and the result to two decimals.
                decimal weighted = 0m;
                for (int i = 0; i < sc.Length; i++) weighted += sc[i] * wt[i];
                // The total weight need not be 100 because the sum is divided by the weight total;
                // a total of 80 still gives a score on the 0 to 100 scale.
                string total100 = totalW == 100m
                    ? (_language == 0 ? "مجموع الأوزان 100% ✅" : "Total weight 100% ✅")
                    : (_language == 0 ? "مجموع الأوزان " + totalW.ToString("F0") + "% (ولا يلزم أن يساوي 100 — فالقسمة على المجموع)"
                                      : "Total weight " + totalW.ToString("F0") + "% (need not equal 100 — division is by the total)");
                msg = _language == 0
                    ? "🧮 الدرجة النهائية = مج(الدرجة × الوزن) ÷ مج(الأوزان) = " + weighted.ToString("F0") + " ÷ " + totalW.ToString("F0")
                      + " = " + final.ToString("F2") + " → " + RatingText(RatingOf(final)) + ".  " + total100 + "\n"
                      + "حدود التقدير: ممتاز 90 فأكثر · جيد جداً 80 · جيد 70 · مقبول 60 · أقل من 60 ضعيف."
                    : "🧮 Final score = Σ(score × weight) ÷ Σ(weights) = " + weighted.ToString("F0") + " ÷ " + totalW.ToString("F0")
                      + " = " + final.ToString("F2") + " → " + RatingText(RatingOf(final)) + ".  " + total100 + "\n"
                      + "Rating bands: Excellent 90+ · Very Good 80 · Good 70 · Acceptable 60 · below 60 Weak.";
            }

            // Applies the chosen text and colours; TB builds a new brush for each colour.
            txtScoreHint.Text = msg;
            txtScoreHint.Foreground = TB(fg);
            brdScoreHint.Background = TB(bg);
            brdScoreHint.BorderBrush = TB(border);
        }

        // rating bands: 90 / 80 / 70 / 60, below 60 is Weak
        private static string RatingOf(decimal score)
        {
            // The lower bounds are inclusive, so 90 is Excellent and 89.99 is VeryGood; the same
            // applies at 80, 70 and 60.
            if (score >= 90m) return "Excellent";
            if (score >= 80m) return "VeryGood";
            if (score >= 70m) return "Good";
            if (score >= 60m) return "Acceptable";
            return "Weak";
        }

        /// <summary>
        /// Maps a rating key to display text in the page language; any key it does not know,
        /// including "", shows as Weak.
        /// </summary>
        private string RatingText(string key)
        {
            switch (key)
            {
                case "Excellent":  return _language == 0 ? "ممتاز" : "Excellent";
                case "VeryGood":   return _language == 0 ? "جيد جداً" : "Very Good";
                case "Good":       return _language == 0 ? "جيد" : "Good";
                case "Acceptable": return _language == 0 ? "مقبول" : "Acceptable";
                default:           return _language == 0 ? "ضعيف" : "Weak";
            }
        }

        #endregion

        #region Save

        /// <summary>
        /// Validates and saves the form, then reloads the grid and resets the form.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Recomputes first, so txtFinalScore and _ratingKey match the current inputs even if
            // no TextChanged event was raised.
            Calc_Changed(null, null);
            bool editing = !string.IsNullOrEmpty(_editId);
            // Editing needs edit rights and a new record needs add rights; FeatureGate is checked
            // only for inserts and supplies its own error text.
            if (editing ? !Services.PermissionGate.CanEditScreen("projects", FEATURE) : !Services.PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            string feeErr;
            if (!editing && !Services.FeatureGate.CanPerformAction(FEATURE, _language, out feeErr))
            { msgs.Show(feeErr); return; }
            try
            {
                string emp = cmbEmployee.SelectedValue?.ToString()?.Trim() ?? "";
                if (string.IsNullOrEmpty(emp)) { msgs.Show(_language == 0 ? "يرجى اختيار المهندس" : "Select an engineer"); return; }

                // The year is not range-checked; a month is always taken from the combo, or 0 if
                // nothing is selected.
                int year = NumI(txtEvalYear.Text);
                int month = cmbEvalMonth.SelectedValue != null ? Convert.ToInt32(cmbEvalMonth.SelectedValue, CultureInfo.InvariantCulture) : 0;
                int projects = NumI(txtProjectsCount.Text);
                int delayed = NumI(txtDelayedProjects.Text);
                int openIssues = NumI(txtOpenIssues.Text);

                decimal s1 = Num(txtScheduleScore.Text), w1 = Num(txtScheduleWeight.Text);
                decimal s2 = Num(txtCostScore.Text), w2 = Num(txtCostWeight.Text);
                decimal s3 = Num(txtQualityScore.Text), w3 = Num(txtQualityWeight.Text);
                decimal s4 = Num(txtSafetyScore.Text), w4 = Num(txtSafetyWeight.Text);
                decimal s5 = Num(txtReportingScore.Text), w5 = Num(txtReportingWeight.Text);
                decimal s6 = Num(txtProblemScore.Text), w6 = Num(txtProblemWeight.Text);
                decimal s7 = Num(txtCollectionScore.Text), w7 = Num(txtCollectionWeight.Text);

                // Scores and weights must be >= 0, scores <= 100, and at least one score is required.
                var scores = new[] { s1, s2, s3, s4, s5, s6, s7 };
                var weights = new[] { w1, w2, w3, w4, w5, w6, w7 };
                // These checks repeat the hint's rules as hard stops, in the same order, so a form
                // showing a red hint cannot be saved.
                if (scores.Any(x => x < 0m) || weights.Any(x => x < 0m))
                { msgs.Show(_language == 0 ? "❌ لا يجوز إدخال قيم سالبة في الدرجات أو الأوزان" : "❌ Negative scores or weights are not allowed"); return; }
                if (scores.Any(x => x > 100m))
                { msgs.Show(_language == 0 ? "❌ الدرجة لكل بند من 0 إلى 100 — الوزن ليس الحد الأقصى للدرجة" : "❌ Each item is scored from 0 to 100 — the weight is not the maximum score"); return; }
                // At least one score must be strictly positive; all zeros is refused even though
                // it would compute a final score of 0.
                if (!scores.Any(x => x > 0m))
                { msgs.Show(_language == 0 ? "❌ أدخل درجة واحدة على الأقل قبل الحفظ" : "❌ Enter at least one score before saving"); return; }

                // The final score is read back from its F2 text, so the stored value is rounded to
                // two decimals; 79.456 is saved as 79.46.
                decimal final = Num(txtFinalScore.Text);
                // Uses the key from Calc_Changed and falls back to RatingOf only when that key is
                // empty.
                string rating = string.IsNullOrEmpty(_ratingKey) ? RatingOf(final) : _ratingKey;

                // Escaped once here; these escaped strings are used in the SQL and are also the
                // values passed to sync tracking.
                string mgmtDecision = SQL.SafeString(txtMgmtDecision.Text?.Trim() ?? "");
                string notes = SQL.SafeString(txtNotes.Text?.Trim() ?? "");

                if (editing)
                {
                    // Updates the record by its code and saves the weights too, so a reloaded
                    // record keeps its own weighting. modified_by and modified_date are set on the
                    // server side.
                    SQL.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET emp_code=N'{SQL.SafeString(emp)}',
                        eval_year={year}, eval_month={month}, projects_count={projects},
                        schedule_score={Inv(s1)}, cost_score={Inv(s2)}, quality_score={Inv(s3)}, safety_score={Inv(s4)},
                        reporting_score={Inv(s5)}, problem_score={Inv(s6)}, collection_score={Inv(s7)},
                        schedule_weight={Inv(w1)}, cost_weight={Inv(w2)}, quality_weight={Inv(w3)}, safety_weight={Inv(w4)},
                        reporting_weight={Inv(w5)}, problem_weight={Inv(w6)}, collection_weight={Inv(w7)},
                        final_score={Inv(final)}, rating=N'{SQL.SafeString(rating)}',
                        delayed_projects={delayed}, open_issues={openIssues},
                        mgmt_decision=N'{mgmtDecision}', notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{SQL.SafeString(_editId)}'");

                    // Tracking runs only after the UPDATE has succeeded; an exception in the
                    // UPDATE skips it and goes to the catch.
                    if (_syncService != null)
                    {
                        var oldD = new { code = _editId, emp_code = emp, eval_year = year, eval_month = month, projects_count = projects,
                            schedule_score = s1, cost_score = s2, quality_score = s3, safety_score = s4, reporting_score = s5, problem_score = s6, collection_score = s7,
                            final_score = final, rating = rating, delayed_projects = delayed, open_issues = openIssues,
                            mgmt_decision = mgmtDecision, notes = notes };
                        // A single snapshot of the saved values is passed as both arguments to
                        // TrackUpdate.
                        _syncService.TrackUpdate(TABLE_NAME, 0, oldD, oldD);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The SQL keeps @code as a placeholder and is handed to GenerateSequentialCode
                    // with the "EE-" prefix and 4; the returned code is used for tracking and for
                    // the status message.
                    string sql = $@"INSERT INTO {TABLE_NAME}
                        (code, emp_code, eval_year, eval_month, projects_count,
                         schedule_score, cost_score, quality_score, safety_score, reporting_score, problem_score, collection_score,
                         schedule_weight, cost_weight, quality_weight, safety_weight, reporting_weight, problem_weight, collection_weight,
                         final_score, rating, delayed_projects, open_issues, mgmt_decision, notes,
                         is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{SQL.SafeString(emp)}', {year}, {month}, {projects},
                         {Inv(s1)}, {Inv(s2)}, {Inv(s3)}, {Inv(s4)}, {Inv(s5)}, {Inv(s6)}, {Inv(s7)},
                         {Inv(w1)}, {Inv(w2)}, {Inv(w3)}, {Inv(w4)}, {Inv(w5)}, {Inv(w6)}, {Inv(w7)},
                         {Inv(final)}, N'{SQL.SafeString(rating)}', {delayed}, {openIssues}, N'{mgmtDecision}', N'{notes}',
                         0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')";

                    // newCode is what the user sees in the status message and what sync tracking
                    // records as the record's code.
                    string newCode = SQL.GenerateSequentialCode(TABLE_NAME, "code", "EE-", 4, sql, 0, null);

                    if (_syncService != null)
                    {
                        var nd = new { code = newCode, emp_code = emp, eval_year = year, eval_month = month, projects_count = projects,
                            schedule_score = s1, cost_score = s2, quality_score = s3, safety_score = s4, reporting_score = s5, problem_score = s6, collection_score = s7,
                            final_score = final, rating = rating, delayed_projects = delayed, open_issues = openIssues,
                            mgmt_decision = mgmtDecision, notes = notes, is_deleted = false };
                        // The insert snapshot marks is_deleted false and, like the update
                        // snapshot, does not include the weight columns.
                        _syncService.TrackInsert(TABLE_NAME, 0, nd);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }

                // Reloading and then resetting the form clears _editId, so the next save is an
                // insert unless a row is selected again.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region New / Delete / Grid

        /// <summary>
        /// Resets the form for a new record. The default weights add up to 100 and all scores are
        /// 0, so Calc_Changed shows a final score of 0.00, the rating "—" and the no-score hint.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // Clearing the selection makes Save require an engineer to be chosen before anything
            // is written.
            cmbEmployee.SelectedIndex = -1;
            txtEvalYear.Text = DateTime.Today.Year.ToString(CultureInfo.InvariantCulture);
            cmbEvalMonth.SelectedValue = DateTime.Today.Month;
            txtProjectsCount.Text = "0";
            txtScheduleScore.Text = "0"; txtCostScore.Text = "0"; txtQualityScore.Text = "0";
            txtSafetyScore.Text = "0"; txtReportingScore.Text = "0"; txtProblemScore.Text = "0"; txtCollectionScore.Text = "0";
            txtScheduleWeight.Text = "25"; txtCostWeight.Text = "20"; txtQualityWeight.Text = "15";
            txtSafetyWeight.Text = "10"; txtReportingWeight.Text = "10"; txtProblemWeight.Text = "10"; txtCollectionWeight.Text = "10";
            txtDelayedProjects.Text = "0"; txtOpenIssues.Text = "0";
            txtMgmtDecision.Text = ""; txtNotes.Text = "";
            // Called directly so the rating and hint are right whether or not the box changes
            // above raised TextChanged.
            Calc_Changed(null, null);
            cmbEmployee.Focus();
        }

        /// <summary>
        /// Soft-deletes the loaded record by setting is_deleted, after a permission check and a
        /// confirmation from msk_ask.Show; a false answer ends the method with nothing changed.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (_editId == "") return;
            if (!Services.PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا التقييم؟" : "Delete this evaluation?")) return;
            try
            {
                // The row stays in the table; LoadData's is_deleted=0 filter is what removes it
                // from the grid.
                SQL.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{SQL.SafeString(_editId)}'");
                // The tracked snapshot carries only the code and the deleted flag.
                if (_syncService != null) { var old = new { code = _editId, is_deleted = true }; _syncService.TrackUpdate(TABLE_NAME, 0, old, old); }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected row into the form and sets _editId, so the next Save updates that
        /// record. Clearing _items during LoadData raises this event with no selection, and the
        /// type test returns early in that case.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (!(dgData.SelectedItem is EngineerEvalRow r)) return;
            _editId = r.Code;
            txtCode.Text = r.Code;
            cmbEmployee.SelectedValue = r.EmpCode;
            txtEvalYear.Text = r.EvalYear.ToString(CultureInfo.InvariantCulture);
            // A stored month outside 1 to 12, including 0 from a missing value, is shown as the
            // current month, and saving writes that month back.
            cmbEvalMonth.SelectedValue = (r.EvalMonth >= 1 && r.EvalMonth <= 12) ? r.EvalMonth : DateTime.Today.Month;
            txtProjectsCount.Text = r.ProjectsCount.ToString(CultureInfo.InvariantCulture);
            // Invariant F2 text is what Num parses first, so the values read back unchanged, for
            // example "87.50".
            txtScheduleScore.Text = r.ScheduleScore.ToString("F2", CultureInfo.InvariantCulture);
            txtCostScore.Text = r.CostScore.ToString("F2", CultureInfo.InvariantCulture);
            txtQualityScore.Text = r.QualityScore.ToString("F2", CultureInfo.InvariantCulture);
            txtSafetyScore.Text = r.SafetyScore.ToString("F2", CultureInfo.InvariantCulture);
            txtReportingScore.Text = r.ReportingScore.ToString("F2", CultureInfo.InvariantCulture);
            txtProblemScore.Text = r.ProblemScore.ToString("F2", CultureInfo.InvariantCulture);
            txtCollectionScore.Text = r.CollectionScore.ToString("F2", CultureInfo.InvariantCulture);
            txtScheduleWeight.Text = r.ScheduleWeight.ToString("F2", CultureInfo.InvariantCulture);
            txtCostWeight.Text = r.CostWeight.ToString("F2", CultureInfo.InvariantCulture);
            txtQualityWeight.Text = r.QualityWeight.ToString("F2", CultureInfo.InvariantCulture);
            txtSafetyWeight.Text = r.SafetyWeight.ToString("F2", CultureInfo.InvariantCulture);
            txtReportingWeight.Text = r.ReportingWeight.ToString("F2", CultureInfo.InvariantCulture);
            txtProblemWeight.Text = r.ProblemWeight.ToString("F2", CultureInfo.InvariantCulture);
            txtCollectionWeight.Text = r.CollectionWeight.ToString("F2", CultureInfo.InvariantCulture);
            txtDelayedProjects.Text = r.DelayedProjects.ToString(CultureInfo.InvariantCulture);
            txtOpenIssues.Text = r.OpenIssues.ToString(CultureInfo.InvariantCulture);
            txtMgmtDecision.Text = r.MgmtDecision;
            txtNotes.Text = r.Notes;
            // Recomputes from the loaded values; the rating shown may differ from the stored one
            // if the bands or weights no longer match it.
            Calc_Changed(null, null);
        }

        #endregion

        #region Print

        /// <summary>
        /// Copies the visible rows into App's shared report fields and opens a modal print preview.
        /// With no rows it only shows a status message.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle joins the record count, the average score and the Excellent count
                // as they appear on the dashboard.
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblAvgFinal.Text}: {txtAvgFinal.Text} | {lblExcellent.Text}: {txtExcellent.Text}";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // Resets the shared layout arrays before setting the nine columns this report
                // uses, so values left by another report do not carry over.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";

                // The width list has one entry per printed column; column 2, the engineer name, is
                // the widest.
                App.rep_cols_w[1] = 2.0; App.rep_cols_w[2] = 7.0; App.rep_cols_w[3] = 3.0;
                App.rep_cols_w[4] = 2.0; App.rep_cols_w[5] = 2.0; App.rep_cols_w[6] = 2.0; App.rep_cols_w[7] = 2.0;
                App.rep_cols_w[8] = 3.0; App.rep_cols_w[9] = 3.0;

                // Headers come from the grid columns, so the printed headers follow the page
                // language set by ApplyLanguage.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmployee.Header?.ToString() ?? "";
                App.rep_cols[3] = colPeriod.Header?.ToString() ?? "";
                App.rep_cols[4] = colProjects.Header?.ToString() ?? "";
                App.rep_cols[5] = colSchedule.Header?.ToString() ?? "";
                App.rep_cols[6] = colCost.Header?.ToString() ?? "";
                App.rep_cols[7] = colQuality.Header?.ToString() ?? "";
                App.rep_cols[8] = colFinal.Header?.ToString() ?? "";
                App.rep_cols[9] = colRating.Header?.ToString() ?? "";

                // Each data array has one slot more than there are rows; the loop below fills only
                // the first _items.Count slots.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n];
                App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n];
                App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n];
                App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
                App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n];
                App.datasignature4 = new string[n]; App.datasignature5 = new string[n]; App.datasignature6 = new string[n];
                App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n];
                App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
                App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n];
                App.datalast5 = new string[n]; App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n];
                App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];

                // Only data1 to data9 get values, taken from the rows' display properties, in the
                // same column order as the headers.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code;
                    App.data2[i] = _items[i].EmployeeName;
                    App.data3[i] = _items[i].PeriodDisplay;
                    App.data4[i] = _items[i].ProjectsCount.ToString(CultureInfo.InvariantCulture);
                    App.data5[i] = _items[i].ScheduleDisplay;
                    App.data6[i] = _items[i].CostDisplay;
                    App.data7[i] = _items[i].QualityDisplay;
                    App.data8[i] = _items[i].FinalDisplay;
                    App.data9[i] = _items[i].RatingDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview is closed; an error while building the
                // report data is shown in the status line instead.
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region Window / Status / Theme

        /// <summary>
        /// Only hides the page; its state and loaded data stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }
        private void BtnHelp_Click(object s, RoutedEventArgs e) { ProjectsHelp.Show(this, "EngineerEvaluationPage", _language); }
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Asks a desktop host window to close the current page, and otherwise detaches the
            // page from a ContentControl parent; with neither host, nothing happens.
            if (Window.GetWindow(this) is desktop main) { main.CloseCurrentPage(); return; }
            if (Parent is ContentControl host) host.Content = null;
        }

        /// <summary>
        /// Shows the message as a toast and on the status bar with a green or red dot; a toast
        /// failure is ignored so the status bar still updates.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Stores the mode and replaces the page's brush resources with the matching palette. It
        /// then refreshes the grid rows and reruns Calc_Changed so the hint colours follow the new
        /// mode.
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
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refresh rebuilds the grid's rows so they pick up the new brushes.
            dgData.Items.Refresh();
            Calc_Changed(null, null);
        }

        /// <summary>
        /// Builds a new brush from a hex colour string on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)); }

        /// <summary>
        /// Sets the flow direction and every caption, label and column header for the page
        /// language. Calc_Changed runs at the end so the rating text and hint are shown in that
        /// language.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقييم أداء المهندسين";
                txtPageSubtitle.Text = "تقييم شهري بأوزان قابلة للتعديل — الدرجة النهائية والتقدير يُحسبان تلقائياً";
                lblGridTitle.Text = "سجل التقييمات"; txtStatus.Text = "جاهز";
                lblFilterEmployee.Text = "👤 الموظف:"; lblFilterYear.Text = "📅 السنة:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 التقييم:"; lblEmployee.Text = "👤 المهندس *:"; lblEvalYear.Text = "📅 السنة:"; lblEvalMonth.Text = "🗓️ الشهر:";
                lblProjectsCount.Text = "📁 عدد المشاريع:";
                lblSchedule.Text = "⏱️ الالتزام الزمني:"; lblCost.Text = "💰 التحكم بالتكلفة:"; lblQuality.Text = "🏅 الجودة:";
                lblSafety.Text = "🦺 السلامة:"; lblReporting.Text = "📝 التقارير:"; lblProblem.Text = "🧩 حل المشكلات:"; lblCollection.Text = "💵 التحصيل:";
                lblFinalScore.Text = "🎯 الدرجة النهائية:"; lblRating.Text = "🏆 التقدير:";
                lblDelayedProjects.Text = "⏳ مشاريع متأخرة:"; lblOpenIssues.Text = "❗ مشكلات مفتوحة:"; lblMgmtDecision.Text = "⚖️ قرار الإدارة:"; lblNotes.Text = "🗒️ ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblTotal.Text = "عدد التقييمات"; lblAvgFinal.Text = "متوسط الدرجة"; lblExcellent.Text = "ممتاز"; lblWeak.Text = "ضعيف"; lblDelayed.Text = "مشاريع متأخرة";
                // These headers are also copied into the print report by BtnPrint_Click.
                colCode.Header = "التقييم"; colEmployee.Header = "المهندس"; colPeriod.Header = "الفترة"; colProjects.Header = "المشاريع";
                colSchedule.Header = "زمني"; colCost.Header = "تكلفة"; colQuality.Header = "جودة"; colSafety.Header = "سلامة";
                colFinal.Header = "الدرجة النهائية"; colRating.Header = "التقدير";
                txtHint.Text = "💡 الدرجة النهائية = مجموع (الدرجة × الوزن) ÷ مجموع الأوزان — والتقدير يُشتق منها";
                lblScoresHint.Text = "📊 لكل بند خانتان: الأولى الدرجة من 100 (وليست من الوزن)، والثانية الوزن % أي أهمية البند النسبية";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Engineer Performance Evaluation";
                txtPageSubtitle.Text = "Monthly evaluation with editable weights — final score and rating are computed";
                lblGridTitle.Text = "Evaluations Log"; txtStatus.Text = "Ready";
                lblFilterEmployee.Text = "👤 Employee:"; lblFilterYear.Text = "📅 Year:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Evaluation:"; lblEmployee.Text = "👤 Engineer *:"; lblEvalYear.Text = "📅 Year:"; lblEvalMonth.Text = "🗓️ Month:";
                lblProjectsCount.Text = "📁 Projects:";
                lblSchedule.Text = "⏱️ Schedule:"; lblCost.Text = "💰 Cost Control:"; lblQuality.Text = "🏅 Quality:";
                lblSafety.Text = "🦺 Safety:"; lblReporting.Text = "📝 Reporting:"; lblProblem.Text = "🧩 Problem Solving:"; lblCollection.Text = "💵 Collection:";
                lblFinalScore.Text = "🎯 Final Score:"; lblRating.Text = "🏆 Rating:";
                lblDelayedProjects.Text = "⏳ Delayed Projects:"; lblOpenIssues.Text = "❗ Open Issues:"; lblMgmtDecision.Text = "⚖️ Mgmt Decision:"; lblNotes.Text = "🗒️ Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblTotal.Text = "Evaluations"; lblAvgFinal.Text = "Avg Score"; lblExcellent.Text = "Excellent"; lblWeak.Text = "Weak"; lblDelayed.Text = "Delayed Projects";
                colCode.Header = "Evaluation"; colEmployee.Header = "Engineer"; colPeriod.Header = "Period"; colProjects.Header = "Projects";
                colSchedule.Header = "Schedule"; colCost.Header = "Cost"; colQuality.Header = "Quality"; colSafety.Header = "Safety";
                colFinal.Header = "Final Score"; colRating.Header = "Rating";
                txtHint.Text = "💡 Final score = Σ(score × weight) ÷ Σ(weights) — the rating is derived from it";
                lblScoresHint.Text = "📊 Two boxes per item: first the score out of 100 (not out of the weight), then the weight % — the item's relative importance";
            }
            Calc_Changed(null, null);
        }

        #endregion
    }
}
