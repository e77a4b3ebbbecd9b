/*
 * A WPF page where sales reps get monthly scores on six criteria, each set with a slider, and
 * where a year's records can be listed, edited, soft-deleted and printed. The constructor checks
 * access, fills the rep and month combos and the company filter, then applies language and theme.
 * LoadData reads the year's rows into _items, which the grid shows. Selecting a row copies it into
 * the form and stores its rep, year and month as the edit key, and Save and Delete act on that
 * key. Each write ends in LoadData, which clears the key and returns the form to new-entry mode.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.salesreps.salesreps3
{
    /// <summary>
    /// شاشة تقييم المندوبين
    /// جدول: rep_evaluations
    /// تعمل الصلاحيات: salesreps.view / .add / .edit
    /// </summary>
    public partial class RepEvaluationPage : UserControl, IThemeable
    {
        /// <summary>
        /// Every query and sync call on this page uses this table.
        /// </summary>
        private const string TABLE_NAME = "rep_evaluations";

        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value gives English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Backs the grid, which is bound once in the constructor. LoadData clears and refills this
        /// same instance instead of replacing it, so the binding stays valid.
        /// </summary>
        private ObservableCollection<RepEvalItem> _items = new();
        /// <summary>
        /// Rep code of the selected row. Empty means new-entry mode: Save inserts and Delete does
        /// nothing. Together with _editYear and _editMonth it identifies the record, because the
        /// UPDATE and delete statements match rep_id, eval_year and eval_month rather than the Id
        /// column.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Stays null when there is no connection string or construction throws. Every sync call
        /// uses ?., so database writes still happen without it.
        /// </summary>
        private SyncService? _syncService;
        private int _editYear;
        private int _editMonth;
        /// <summary>
        /// Set by LoadSubsidiaries and passed to the SubsidiaryFilter SQL helpers, which decide
        /// whether the company column, join and filter are added.
        /// </summary>
        private bool _hasSub;

        public RepEvaluationPage()
        {
            InitializeComponent();

            // If access is refused, the constructor returns here, so combos, language, theme and
            // grid binding are never set up.
            if (!PermissionGate.RequireAccess(this, "salesreps", true)) return;
            // Button permissions are applied on Loaded rather than here, once the buttons are in
            // the loaded visual tree.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "salesreps");

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            RepEvalItem.SetLanguage(_language);
            // Any failure while creating the sync service is swallowed, leaving the field null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // LoadData and BtnSave_Click parse this box and fall back to the current year when the
            // text is not a number.
            txtYear.Text = DateTime.Today.Year.ToString();
            // Shown for display only. Saves write App.UserCode into evaluator_id and ignore this
            // box.
            txtEvaluator.Text = App.UserName ?? "";

            LoadCombos();
            LoadSubsidiaries();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
        }

        // ══════════ شركات التابعة ══════════
        private void LoadSubsidiaries()
        {
            // SubsidiaryFilter.Load returns the list for the company combo, whether the company
            // controls should be visible, and the flag stored in _hasSub.
            var (subsidiaries, showSub, hasSub) = SubsidiaryFilter.Load(_language);
            _hasSub = hasSub;
            cmbFilterSubsidiary.ItemsSource = subsidiaries;
            cmbFilterSubsidiary.DisplayMemberPath = "Name";
            cmbFilterSubsidiary.SelectedValuePath = "Id";
            // Index 0 is selected first. LoadData reads SelectedValue as a string, and a null
            // value becomes an empty filter string.
            cmbFilterSubsidiary.SelectedIndex = 0;
            var vis = showSub ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis;
            cmbFilterSubsidiary.Visibility = vis;
            // The grid's company column follows the same visibility as the filter combo.
            if (colSubsidiary != null) colSubsidiary.Visibility = vis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        // ══════════ تحميل البيانات ══════════
        private void LoadCombos()
        {
            try
            {
                // The localized name column is picked here. ISNULL falls back to the English name
                // when the localized one is NULL.
                var nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var dtReps = DatabaseHelper.ExecuteQuery($@"
                    SELECT sr.emp_code, ISNULL(e.{nameCol}, e.full_name_en) AS ename
                    FROM sales_reps sr
                    LEFT JOIN employees e ON sr.emp_code = e.emp_code
                    WHERE sr.is_active=1 AND sr.is_deleted=0
                    ORDER BY sr.emp_code");
                // Each entry pairs the trimmed emp_code (Key, used as SelectedValue) with "code -
                // name" (Value, shown). For example, code "105" with name "Ali" is shown as "105 -
                // Ali", and its SelectedValue is "105".
                var reps = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
                foreach (DataRow r in dtReps.Rows)
                {
                    var code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    reps.Add(new System.Collections.Generic.KeyValuePair<string, string>(code, $"{code} - {r["ename"]?.ToString()?.Trim()}"));
                }
                cmbRep.ItemsSource = reps; cmbRep.DisplayMemberPath = "Value"; cmbRep.SelectedValuePath = "Key";
                if (reps.Count > 0) cmbRep.SelectedIndex = 0;
            }
            catch { }

            // Slot 0 is empty so that rAr[i] lines up with month numbers 1 to 12.
            var rAr = new[] { "", "يناير", "فبراير", "مارس", "أبريل", "مايو", "يونيو", "يوليو", "أغسطس", "سبتمبر", "أكتوبر", "نوفمبر", "ديسمبر" };
            var list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>();
            for (int i = 1; i <= 12; i++)
                list.Add(new System.Collections.Generic.KeyValuePair<int, string>(i, _language == 0 ? $"{i} - {rAr[i]}" : $"{i} - {new DateTime(2000, i, 1):MMMM}"));
            cmbMonth.ItemsSource = list; cmbMonth.DisplayMemberPath = "Value"; cmbMonth.SelectedValuePath = "Key";
            // Starts on the current month. The value is an int that matches the pair keys, which
            // BtnSave_Click relies on when it tests SelectedValue is int.
            cmbMonth.SelectedValue = DateTime.Today.Month;
        }

        private void BtnLoad_Click(object s, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Reloads the grid for the year in txtYear and the selected company. It is called after
        /// every save and delete, as well as by the Load button.
        /// </summary>
        private void LoadData()
        {
            // Clearing _editId and the sliders first puts the form back into new-entry mode. A
            // selection left over from the previous list cannot then be saved against the reloaded
            // data.
            _items.Clear(); _editId = "";
            ResetSliders();
            try
            {
                int year = int.TryParse(txtYear.Text, out var y) ? y : DateTime.Today.Year;
                var nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var filterSubsidiary = cmbFilterSubsidiary.SelectedValue as string ?? "";

                // The query covers only non-deleted rows of one year. Rep names are joined from
                // employees, and the SubsidiaryFilter helpers add a company column, join and WHERE
                // clause when _hasSub allows. Rows are sorted by month, newest first, then by rep
                // name.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT re.Id, re.rep_id, re.eval_year, re.eval_month,
                           re.commitment, re.visit_score, re.achievement_score,
                           re.communication, re.appearance, re.knowledge, re.notes,
                           ISNULL(e.{nameCol}, e.full_name_en) AS rep_name
                           {SubsidiaryFilter.Select(_hasSub, _language == 0 ? "aname" : "ename")}
                    FROM {TABLE_NAME} re
                    LEFT JOIN employees e ON re.rep_id = e.emp_code
                    {SubsidiaryFilter.Join(_hasSub)}
                    WHERE re.eval_year = {year} AND re.is_deleted = 0{SubsidiaryFilter.Where(filterSubsidiary, _hasSub, "e")}
                    ORDER BY re.eval_month DESC, rep_name");

                // The subsidiary_name column is read only when the query actually returned it.
                // NULL scores become 0, so a row with missing scores shows as a total of 0.
                foreach (DataRow r in dt.Rows)
                    _items.Add(new RepEvalItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        RepId = r["rep_id"]?.ToString()?.Trim() ?? "",
                        RepName = r["rep_name"]?.ToString()?.Trim() ?? "",
                        SubsidiaryName = r.Table.Columns.Contains("subsidiary_name") ? r["subsidiary_name"]?.ToString()?.Trim() ?? "" : "",
                        EvalYear = Convert.ToInt32(r["eval_year"]),
                        EvalMonth = Convert.ToInt32(r["eval_month"]),
                        Commitment = r["commitment"] != DBNull.Value ? Convert.ToInt32(r["commitment"]) : 0,
                        VisitScore = r["visit_score"] != DBNull.Value ? Convert.ToInt32(r["visit_score"]) : 0,
                        AchievementScore = r["achievement_score"] != DBNull.Value ? Convert.ToInt32(r["achievement_score"]) : 0,
                        Communication = r["communication"] != DBNull.Value ? Convert.ToInt32(r["communication"]) : 0,
                        Appearance = r["appearance"] != DBNull.Value ? Convert.ToInt32(r["appearance"]) : 0,
                        Knowledge = r["knowledge"] != DBNull.Value ? Convert.ToInt32(r["knowledge"]) : 0,
                        Notes = r["notes"]?.ToString()?.Trim() ?? ""
                    });

                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} تقييم" : $"{_items.Count} evaluations";
                UpdateStatus(_language == 0 ? "تم التحميل" : "Loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// This handler serves all six sliders. Whichever one moved, it rewrites every score box
        /// and the total.
        /// </summary>
        private void Score_Changed(object s, RoutedPropertyChangedEventArgs<double> e)
        {
            txtCommitment.Text = ((int)slCommitment.Value).ToString();
            txtVisitScore.Text = ((int)slVisitScore.Value).ToString();
            txtAchievement.Text = ((int)slAchievement.Value).ToString();
            txtCommunication.Text = ((int)slCommunication.Value).ToString();
            txtAppearance.Text = ((int)slAppearance.Value).ToString();
            txtKnowledge.Text = ((int)slKnowledge.Value).ToString();
            // The total is out of 60, since each criterion is out of 10.
            int total = (int)(slCommitment.Value + slVisitScore.Value + slAchievement.Value + slCommunication.Value + slAppearance.Value + slKnowledge.Value);
            txtTotal.Text = $"{total}/60";
            // Colour bands: 50 or more is amber, 40 to 49 green, 30 to 39 blue, below 30 red. For
            // example, a total of 45 fails the first test, passes the 40 test, and is shown in
            // green.
            txtTotal.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(total >= 50 ? "#F59E0B" : total >= 40 ? "#22C55E" : total >= 30 ? "#3B82F6" : "#EF4444"));
        }

        /// <summary>
        /// Clears the six scores and the notes. The rep, month and year inputs are left unchanged.
        /// </summary>
        private void ResetSliders()
        {
            slCommitment.Value = 0; slVisitScore.Value = 0; slAchievement.Value = 0;
            slCommunication.Value = 0; slAppearance.Value = 0; slKnowledge.Value = 0;
            txtNotes.Text = "";
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Adding is checked when no row is selected, editing when one is. A user with only
            // edit rights therefore cannot create new evaluations.
            if (string.IsNullOrEmpty(_editId) ? !PermissionGate.CanAdd("salesreps") : !PermissionGate.CanEdit("salesreps")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                string repId = (cmbRep.SelectedValue as string)?.Trim() ?? "";
                if (string.IsNullOrEmpty(repId)) { msgs.Show(_language == 0 ? "يرجى اختيار المندوب" : "Select rep"); return; }
                int year = int.TryParse(txtYear.Text, out var y) ? y : DateTime.Today.Year;
                // Falls back to the current month when the combo has no int value selected.
                int month = cmbMonth.SelectedValue is int m ? m : DateTime.Today.Month;
                int c = (int)slCommitment.Value, vs = (int)slVisitScore.Value, ac = (int)slAchievement.Value;
                int cm = (int)slCommunication.Value, ap = (int)slAppearance.Value, kw = (int)slKnowledge.Value;
                // Notes and rep codes go through DatabaseHelper.SafeString before being placed
                // inside the N'...' literals of the SQL text.
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");
                string repKey = DatabaseHelper.SafeString(repId), editKey = DatabaseHelper.SafeString(_editId);

                // While editing, the key is the selected row's rep, so picking another rep in the
                // combo is refused rather than updating or creating a different record.
                if (_editId != "" && repId != _editId)
                { msgs.Show(_language == 0 ? "لا يمكن تغيير المندوب أثناء التعديل — اضغط «تحميل» ثم اختر المندوب الآخر" : "The rep cannot be changed while editing — press Load, then pick the other rep"); return; }

                if (_editId != "")
                {
                    // In edit mode the stored key is used, not the year box or month combo.
                    // Changing those inputs while a row is selected does not move the record to
                    // another period.
                    year = _editYear; month = _editMonth;
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE {TABLE_NAME} SET
                            commitment       = {c},
                            visit_score      = {vs},
                            achievement_score= {ac},
                            communication    = {cm},
                            appearance       = {ap},
                            knowledge        = {kw},
                            notes            = N'{notes}',
                            modified_by      = {App.UserCode},
                            modified_date    = GETDATE()
                        WHERE rep_id = N'{editKey}' AND eval_year = {year} AND eval_month = {month} AND is_deleted = 0");
                    var updated = new { rep_id = _editId, eval_year = year, eval_month = month, commitment = c, visit_score = vs, achievement_score = ac, communication = cm, appearance = ap, knowledge = kw, notes };
                    // The sync service receives the same anonymous object as both arguments, with
                    // 0 as the id. The rows are identified by rep, year and month in the object.
                    _syncService?.TrackUpdate(TABLE_NAME, 0, updated, updated);
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // فحص التكرار
                    var check = DatabaseHelper.ExecuteQuery($@"
                        SELECT Id FROM {TABLE_NAME}
                        WHERE rep_id = N'{repKey}' AND eval_year={year} AND eval_month={month} AND is_deleted=0");
                    // An active record for the same rep and month already exists, so a second one
                    // is not inserted.
                    if (check.Rows.Count > 0)
                    { msgs.Show(_language == 0 ? "يوجد تقييم لهذا المندوب في نفس الشهر — اضغط عليه للتعديل" : "Evaluation exists for this rep/month — click to edit"); return; }

                    // This count includes soft-deleted rows. The previous check has already ruled
                    // out active rows, so a count above zero means only deleted records exist for
                    // this rep and month.
                    var recent = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM {TABLE_NAME} WHERE rep_id = N'{repKey}' AND eval_year={year} AND eval_month={month}");
                    if (recent > 0)
                    {
                        // Revives the deleted record in place instead of inserting a new one. It
                        // overwrites the scores and notes, sets is_deleted back to 0, and makes
                        // the current user the evaluator.
                        DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET commitment={c}, visit_score={vs}, achievement_score={ac}, communication={cm}, appearance={ap}, knowledge={kw},\r\n                            evaluator_id={App.UserCode}, notes=N'{notes}', is_deleted=0, modified_by={App.UserCode}, modified_date=GETDATE()\r\n                            WHERE rep_id = N'{repKey}' AND eval_year={year} AND eval_month={month}");
                        var restored = new { rep_id = repId, eval_year = year, eval_month = month, commitment = c, visit_score = vs, achievement_score = ac, communication = cm, appearance = ap, knowledge = kw, notes, is_deleted = false };
                        _syncService?.TrackUpdate(TABLE_NAME, 0, restored, restored);
                        UpdateStatus(_language == 0 ? "✅ تم الحفظ" : "✅ Saved", true);
                        // This path calls LoadData itself and returns, skipping the shared
                        // LoadData at the end of the try block.
                        LoadData(); return;
                    }

                    // A new record stores the current user as evaluator, creator and Iding, along
                    // with the company id and the machine name in pc_nm.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO {TABLE_NAME}
                            (rep_id, eval_year, eval_month,
                             commitment, visit_score, achievement_score,
                             communication, appearance, knowledge,
                             evaluator_id, notes, is_deleted,
                             company_id, created_by, created_date, Iding, pc_nm)
                        VALUES
                            (N'{repKey}', {year}, {month},
                             {c}, {vs}, {ac}, {cm}, {ap}, {kw},
                             {App.UserCode}, N'{notes}', 0,
                             {App.CompanyId}, {App.UserCode}, GETDATE(),
                             {App.UserCode}, N'{Environment.MachineName}')");
                    _syncService?.TrackInsert(TABLE_NAME, 0, new { rep_id = repId, eval_year = year, eval_month = month, commitment = c, visit_score = vs, achievement_score = ac, communication = cm, appearance = ap, knowledge = kw, notes });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ" : "✅ Saved", true);
                }
                // Reached after an update or an insert. It reloads the list and clears the edit
                // key.
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Soft delete: the row is kept and flagged is_deleted = 1. A later save for the same rep
        /// and month revives it through the recent branch of BtnSave_Click.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Works only on a selected row. Without one, the click does nothing.
            if (_editId == "") return;
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا التقييم؟" : "Delete this evaluation?")) return;
            try
            {
                int year = _editYear, month = _editMonth;
                // The WHERE clause has no is_deleted condition, so every row with this rep, year
                // and month is flagged.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE rep_id = N'{DatabaseHelper.SafeString(_editId)}' AND eval_year={year} AND eval_month={month}");
                var deleted = new { rep_id = _editId, eval_year = year, eval_month = month, is_deleted = true };
                _syncService?.TrackUpdate(TABLE_NAME, 0, deleted, deleted);
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Other items, such as a null selection while LoadData clears the list, do not match
            // this pattern, and the form is left as it is.
            if (dgData.SelectedItem is RepEvalItem item)
            {
                // The row's year and month are stored as part of the edit key. The year box is not
                // updated, so Save and Delete take the year from _editYear.
                _editId = item.RepId; _editYear = item.EvalYear; _editMonth = item.EvalMonth;
                cmbRep.SelectedValue = item.RepId;
                cmbMonth.SelectedValue = item.EvalMonth;
                slCommitment.Value = item.Commitment;
                slVisitScore.Value = item.VisitScore;
                slAchievement.Value = item.AchievementScore;
                slCommunication.Value = item.Communication;
                slAppearance.Value = item.Appearance;
                slKnowledge.Value = item.Knowledge;
                txtNotes.Text = item.Notes;
            }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The owner is set to the page's window, and ShowDialog blocks until the help window
            // closes.
            var helpWindow = new RepEvaluationHelpWindow(_language);
            helpWindow.ApplyTheme(_isDarkMode);
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }

        // ════════════════════════════════════════
        // 🖨️ طباعة
        // ════════════════════════════════════════
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Nothing is printed for an empty list. Only a status message is shown.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The report header combines the page title and the year box. The subheader is the
                // record-count text.
                App.rep_hed1 = txtPageTitle.Text + " — " + txtYear.Text;
                App.rep_sub_hed1 = txtRecordsCount.Text;
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // مسح القوالب المتبقية من حميع الشاشات
                for (int ci = 1; ci <= 9; ci++) App.rep_cols_w[ci] = 0;
                for (int ci = 0; ci <= 20; ci++) { App.ssrep_cols_w[ci] = 0; App.ssrep_cols_h[ci] = -30; App.srep_cols[ci] = ""; }
                for (int ci = 0; ci <= 2; ci++) { App.rep_cols_l[ci] = 0; App.rep_cols_wl[ci] = 0; App.rep_cols_l2[ci] = 0; App.rep_cols_wl2[ci] = 0; }
                for (int ci = 1; ci <= 9; ci++) App.rep_cols_h[ci] = 0;
                for (int ci = 10; ci <= 26; ci++) { App.rep_cols_h[ci] = -10; App.rep_cols_w[ci] = 0; }

                // إعداد القوالب
                App.doc_orin = "1";
                // This page's layout has ten columns: the rep name is 6.0 wide, the eight score
                // and total columns are 1.5 each, and the grade is 3.5. The loop above set
                // rep_cols_h[10] to -10, and it is set to 0 here for this page's tenth column.
                App.rep_cols_w[1] = 6.0; App.rep_cols_w[2] = 1.5; App.rep_cols_w[3] = 1.5; App.rep_cols_w[4] = 1.5;
                App.rep_cols_w[5] = 1.5; App.rep_cols_w[6] = 1.5; App.rep_cols_w[7] = 1.5; App.rep_cols_w[8] = 1.5;
                App.rep_cols_w[9] = 1.5; App.rep_cols_w[10] = 3.5; App.rep_cols_h[10] = 0;
                // The column titles are copied from the grid headers, which ApplyLanguage sets.
                // The printout therefore follows the page language. The company and notes columns
                // are not printed.
                App.rep_cols[1] = colRepName.Header?.ToString() ?? ""; App.rep_cols[2] = colPeriod.Header?.ToString() ?? "";
                App.rep_cols[3] = colCommitment.Header?.ToString() ?? ""; App.rep_cols[4] = colVisitScore.Header?.ToString() ?? "";
                App.rep_cols[5] = colAchievementScore.Header?.ToString() ?? ""; App.rep_cols[6] = colCommunication.Header?.ToString() ?? "";
                App.rep_cols[7] = colAppearance.Header?.ToString() ?? ""; App.rep_cols[8] = colKnowledge.Header?.ToString() ?? "";
                App.rep_cols[9] = colTotal.Header?.ToString() ?? ""; App.rep_cols[10] = colGrade.Header?.ToString() ?? "";

                // تهيئة المصفوفات
                int rowCount = _items.Count + 1;
                // Every App.data, datasignature and datalast array is replaced with a fresh one
                // sized to the item count plus one. Data left from earlier reports does not carry
                // over.
                App.data1=new string[rowCount];App.data2=new string[rowCount];App.data3=new string[rowCount];App.data4=new string[rowCount];App.data5=new string[rowCount];
                App.data6=new string[rowCount];App.data7=new string[rowCount];App.data8=new string[rowCount];App.data9=new string[rowCount];App.data10=new string[rowCount];
                App.data11=new string[rowCount];App.data12=new string[rowCount];App.data13=new string[rowCount];App.data14=new string[rowCount];App.data15=new string[rowCount];
                App.data16=new string[rowCount];App.data17=new string[rowCount];App.data18=new string[rowCount];App.data19=new string[rowCount];App.data20=new string[rowCount];
                App.data21=new string[rowCount];App.data22=new string[rowCount];App.data23=new string[rowCount];App.data24=new string[rowCount];App.data25=new string[rowCount];
                App.data26=new string[rowCount];
                App.datasignature1=new string[rowCount];App.datasignature2=new string[rowCount];App.datasignature3=new string[rowCount];App.datasignature4=new string[rowCount];App.datasignature5=new string[rowCount];
                App.datasignature6=new string[rowCount];App.datasignature7=new string[rowCount];App.datasignature8=new string[rowCount];App.datasignature9=new string[rowCount];App.datasignature10=new string[rowCount];
                App.datasignature11=new string[rowCount];App.datasignature12=new string[rowCount];App.datasignature13=new string[rowCount];App.datasignature14=new string[rowCount];
                App.datalast1=new string[rowCount];App.datalast2=new string[rowCount];App.datalast3=new string[rowCount];App.datalast4=new string[rowCount];App.datalast5=new string[rowCount];
                App.datalast6=new string[rowCount];App.datalast7=new string[rowCount];App.datalast8=new string[rowCount];App.datalast9=new string[rowCount];App.datalast10=new string[rowCount];
                App.datalast11=new string[rowCount];App.datalast12=new string[rowCount];App.datalast13=new string[rowCount];App.datalast14=new string[rowCount];
                App.data_back_color=new System.Drawing.Color[rowCount];App.data_Fore_color=new System.Drawing.Color[rowCount];

                // تعبئة البيانات
                for (int i = 0; i < _items.Count; i++)
                {
                    // Only data1 to data10 are filled, matching the ten headers. For example, with
                    // 3 items, indexes 0 to 2 are filled and index 3 stays null.
                    App.data1[i]=_items[i].RepName; App.data2[i]=_items[i].PeriodDisplay;
                    App.data3[i]=_items[i].Commitment.ToString(); App.data4[i]=_items[i].VisitScore.ToString();
                    App.data5[i]=_items[i].AchievementScore.ToString(); App.data6[i]=_items[i].Communication.ToString();
                    App.data7[i]=_items[i].Appearance.ToString(); App.data8[i]=_items[i].Knowledge.ToString();
                    App.data9[i]=_items[i].TotalDisplay; App.data10[i]=_items[i].GradeDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                // The preview is shown modally, after all the App report fields above have been
                // set.
                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode); preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Collapses the page in place. Its data and edit state are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, closing is handed to it. Elsewhere, the page removes
            // itself from a ContentControl parent, and with any other parent nothing happens.
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl c) c.Content = null;
        }

        /// <summary>
        /// Reports a result both as a toast and in the status bar: green when ok is true, red when
        /// it is false.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // A failed toast is ignored, so the status text and indicator are still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps the brushes stored under fixed keys in this control's own Resources, so elements
        /// looking up those keys get the new colours. The form card's background is set directly.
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
            // Refreshing the grid's items regenerates its rows, so they are drawn again after the
            // brush swap.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Converts a "#RRGGBB" string to a new brush. An invalid string makes ColorConverter
        /// throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets all visible text for Arabic (language 0) or English, together with the flow
        /// direction. The grid headers set here are also the titles used in the printout.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقييم المندوبين"; txtPageSubtitle.Text = "تقييم دوري لأداء المندوبين حسب معايير محددة";
                lblGridTitle.Text = "سجل التقييمات"; txtStatus.Text = "جاهز";
                lblRep.Text = "👤 المندوب *:"; lblYear.Text = "📅 السنة:"; lblMonth.Text = "📅 الشهر:";
                lblEvaluator.Text = "👨‍💼 المقيّم:"; txtLoadBtn.Text = "تحميل";
                lblCommitment.Text = "📋 الالتزام:"; lblVisitScore.Text = "📍 الزيارات:"; lblAchievement.Text = "🎯 الإنجاز:";
                lblCommunication.Text = "💬 التواصل:"; lblAppearance.Text = "👔 المظهر:"; lblKnowledge.Text = "📚 المعرفة:";
                lblTotal.Text = "⭐ المجموع:"; lblEvalNotes.Text = "📎 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtDeleteBtn.Text = "حذف";
                colRepName.Header = "المندوب"; colSubsidiary.Header = "الشركة"; colPeriod.Header = "الفترة"; colCommitment.Header = "الالتزام"; colVisitScore.Header = "الزيارات";
                colAchievementScore.Header = "الإنجاز"; colCommunication.Header = "التواصل"; colAppearance.Header = "المظهر";
                colKnowledge.Header = "المعرفة"; colTotal.Header = "المجموع"; colGrade.Header = "التقدير"; colNotes.Header = "ملاحظات";
                txtHint.Text = "💡 كل معيار من 10 | المجموع من 60 | ⭐ ممتاز ≥50 | 🟢 جيد جداً ≥40 | 🟡 جيد ≥30 | 🔴 ضعيف <30";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Rep Evaluation"; txtPageSubtitle.Text = "Periodic rep performance evaluation by criteria";
                lblGridTitle.Text = "Evaluation Records"; txtStatus.Text = "Ready";
                lblRep.Text = "👤 Rep *:"; lblYear.Text = "📅 Year:"; lblMonth.Text = "📅 Month:";
                lblEvaluator.Text = "👨‍💼 Evaluator:"; txtLoadBtn.Text = "Load";
                lblCommitment.Text = "📋 Commitment:"; lblVisitScore.Text = "📍 Visits:"; lblAchievement.Text = "🎯 Achievement:";
                lblCommunication.Text = "💬 Communication:"; lblAppearance.Text = "👔 Appearance:"; lblKnowledge.Text = "📚 Knowledge:";
                lblTotal.Text = "⭐ Total:"; lblEvalNotes.Text = "📎 Notes:";
                txtSaveBtn.Text = "Save"; txtDeleteBtn.Text = "Delete";
                colRepName.Header = "Rep"; colSubsidiary.Header = "Company"; colPeriod.Header = "Period"; colCommitment.Header = "Commit"; colVisitScore.Header = "Visits";
                colAchievementScore.Header = "Achieve"; colCommunication.Header = "Comm"; colAppearance.Header = "Appear";
                colKnowledge.Header = "Knowledge"; colTotal.Header = "Total"; colGrade.Header = "Grade"; colNotes.Header = "Notes";
                txtHint.Text = "💡 Each criterion /10 | Total /60 | ⭐ Excellent ≥50 | 🟢 Very Good ≥40 | 🟡 Good ≥30 | 🔴 Poor <30";
            }
        }
    }
}
