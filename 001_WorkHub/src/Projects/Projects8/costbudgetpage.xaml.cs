/*
 * Lists, adds, edits and soft-deletes cost budget items, each tied to a project and an optional
 * cost category, and prints them. Grid rows come from a query that joins budget items to project
 * and category names, filtered by project and by created-date range. Derived values are recomputed
 * in the form from the four entered amounts, and the save path writes them together with the raw
 * amounts. The _editId field decides whether Save inserts or updates, and BtnNew_Click clears it.
 * When a sync service exists, each successful write is also reported to it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Data;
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
    /// ميزانية التكاليف Cost Budget
    /// بند ميزانية = مشروع + فئة تكلفة، بالقيمة المخططة والالتزامات والفعلي والقيمة المكتسبة
    /// المشتقات (المتبقي والانحراف وCPI) تُحسب في الواجهة لتتطابق مع محرّك القياس
    /// </summary>
    public partial class CostBudgetPage : UserControl, IThemeable
    {
        /// <summary>
        /// Every SQL statement on this page targets this table, and it is also the name passed to
        /// the sync service.
        /// </summary>
        private const string TABLE_NAME = "cost_budget_items";
        /// <summary>
        /// Feature key used for the screen permission checks and for the feature gate that applies
        /// to new items.
        /// </summary>
        private const string FEATURE = "cost_control";
        private int _language;
        private bool _isDarkMode = false;
        /// <summary>
        /// Empty means the form holds a new item and Save inserts. A grid selection sets it to the
        /// item's code, and Save and Delete then target that code.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Stays null if there is no connection string or construction throws, so every tracking
        /// call below checks for null first.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// The grid is bound to this one instance once in the constructor, and LoadData clears and
        /// refills it rather than replacing it.
        /// </summary>
        private ObservableCollection<BudgetItemRow> _items = new ObservableCollection<BudgetItemRow>();

        /// <summary>الحالة الجارية محسوبة من بيانات النموذج مباشرة</summary>
        private string _statusKey = "OnBudget";

        public CostBudgetPage()
        {
            // Controls must exist before the permission gate runs, because the gate receives the
            // page itself.
            InitializeComponent();

            // بوابة الصلاحيات قبل تحميل الصفحة
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, autoClose: true)) return;

            // إخفاء/تعطيل أزرار الإضافة والتعديل والحذف بحسب صلاحيات هذا المستخدم
            Loaded += (_, __) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            // Language and theme are read once from App, and 0 selects Arabic throughout the page.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Set before LoadData builds any BudgetItemRow objects.
            BudgetItemRow.SetLanguage(_language);

            // Construction failures are swallowed, so the page still works locally without
            // tracking.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // Combos are filled before LoadData, which reads the project filter's selected value;
            // index 0 of that list is the "All" entry.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Binding happens once, so later clears and adds on _items show up in the grid without
            // rebinding.
            dgData.ItemsSource = _items;

            // The default date window runs from twelve months ago to today.
            dpFrom.Text = DateTime.Today.AddMonths(-12).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");

            LoadData();
            // Leaves the form in new-item mode, with zero amounts and derived fields already
            // calculated.
            BtnNew_Click(null, null);
        }

        // ═══════════════════════════════════════════════════════════
        // Load Combos
        // ═══════════════════════════════════════════════════════════
        private void LoadCombos()
        {
            // Arabic uses the aname column. The queries fall back to ename through ISNULL when
            // that value is null.
            string nameCol = _language == 0 ? "aname" : "ename";

            // The project and category loads are in separate try blocks, so a failure in one still
            // lets the other combo fill.
            try
            {
                // Each entry is keyed by the trimmed project code and shows "code - name". The
                // list is ordered by code descending.
                var prjs = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
                foreach (DataRow row in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC").Rows)
                    prjs.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                        row["code"]?.ToString()?.Trim() ?? "",
                        row["code"]?.ToString()?.Trim() + " - " + row["pname"]?.ToString()?.Trim()));

                // The edit combo gets its own copy, so the filter list's extra "All" entry does
                // not appear in it.
                cmbProject.ItemsSource = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>(prjs);
                cmbProject.DisplayMemberPath = "Value";
                cmbProject.SelectedValuePath = "Key";

                // The empty key at index 0 means "no project filter". LoadData adds the project
                // condition only for a non-empty value.
                var filter = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>
                {
                    new System.Collections.Generic.KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —")
                };
                filter.AddRange(prjs);
                cmbFilterProject.ItemsSource = filter;
                cmbFilterProject.DisplayMemberPath = "Value";
                cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            // فئات التكلفة
            try
            {
                // The empty key at index 0 stands for "no category" and is saved as an empty
                // category_code. Only active, non-deleted categories follow, in sort_order.
                var cats = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>
                {
                    new System.Collections.Generic.KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —")
                };
                foreach (DataRow row in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS catname FROM cost_categories WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order").Rows)
                    cats.Add(new System.Collections.Generic.KeyValuePair<string, string>(
                        row["code"]?.ToString()?.Trim() ?? "", row["catname"]?.ToString()?.Trim() ?? ""));

                cmbCategory.ItemsSource = cats;
                cmbCategory.DisplayMemberPath = "Value";
                cmbCategory.SelectedValuePath = "Key";
                cmbCategory.SelectedIndex = 0;
            }
            catch { }
        }

        // ═══════════════════════════════════════════════════════════
        // Generate
        // ═══════════════════════════════════════════════════════════
        private void BtnGenerate_Click(object s, RoutedEventArgs e) { LoadData(); }

        /// <summary>
        /// Rebuilds the grid from the database using the current filter controls, then refreshes
        /// the totals and the item count. Remaining, variance and CPI are taken from stored columns
        /// here, not recomputed.
        /// </summary>
        private void LoadData()
        {
            // Cleared first, so on an exception the grid keeps only the rows added before the
            // failure, and the message goes to the status bar.
            _items.Clear();

            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                string filterPrj = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";

                // Soft-deleted items are always excluded, so an item disappears here after
                // BtnDelete_Click.
                string whereClause = "WHERE b.is_deleted=0";
                if (!string.IsNullOrEmpty(filterPrj))
                    whereClause += " AND LTRIM(RTRIM(b.project_code)) = N'" + DatabaseHelper.SafeString(filterPrj) + "'";

                // Unparseable date text silently drops that bound instead of failing.
                if (DateTime.TryParse(dpFrom.Text, out DateTime fromDt))
                    whereClause += $" AND b.created_date >= '{fromDt:yyyy-MM-dd}'";
                // The upper bound is the day after To, taken as exclusive, so items created at any
                // time on the To day are included.
                if (DateTime.TryParse(dpTo.Text, out DateTime toDt))
                    whereClause += $" AND b.created_date < '{toDt.AddDays(1):yyyy-MM-dd}'";

                // LEFT JOINs keep items whose project or category no longer matches a row, leaving
                // the name empty. Rows are grouped by project and cost code, with newer Ids first
                // within a group.
                string query = $@"
SELECT b.*, ISNULL(p.{nameCol}, p.ename) AS prj_name,
       ISNULL(c.{nameCol}, c.ename) AS cat_name
FROM {TABLE_NAME} b
LEFT JOIN projects p ON LTRIM(RTRIM(b.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN cost_categories c ON LTRIM(RTRIM(b.category_code)) = LTRIM(RTRIM(c.code))
{whereClause} ORDER BY b.project_code, b.cost_code, b.Id DESC";

                // Null amount columns become 0, so the dashboard sums and the grid never see
                // DBNull.
                foreach (DataRow row in DatabaseHelper.ExecuteQuery(query).Rows)
                {
                    _items.Add(new BudgetItemRow
                    {
                        DbId = Convert.ToInt32(row["Id"]),
                        Code = row["code"]?.ToString()?.Trim() ?? "",
                        ProjectCode = row["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = row["prj_name"]?.ToString()?.Trim() ?? "",
                        Wbs = row["wbs"]?.ToString()?.Trim() ?? "",
                        CostCode = row["cost_code"]?.ToString()?.Trim() ?? "",
                        CategoryCode = row["category_code"]?.ToString()?.Trim() ?? "",
                        CategoryName = row["cat_name"]?.ToString()?.Trim() ?? "",
                        ItemDesc = row["item_desc"]?.ToString()?.Trim() ?? "",
                        BudgetAmount = row["budget_amount"] != DBNull.Value ? Convert.ToDecimal(row["budget_amount"]) : 0,
                        CommittedAmount = row["committed_amount"] != DBNull.Value ? Convert.ToDecimal(row["committed_amount"]) : 0,
                        ActualAmount = row["actual_amount"] != DBNull.Value ? Convert.ToDecimal(row["actual_amount"]) : 0,
                        RemainingAmount = row["remaining_amount"] != DBNull.Value ? Convert.ToDecimal(row["remaining_amount"]) : 0,
                        CostVariance = row["cost_variance"] != DBNull.Value ? Convert.ToDecimal(row["cost_variance"]) : 0,
                        Cpi = row["cpi"] != DBNull.Value ? Convert.ToDecimal(row["cpi"]) : 0,
                        EarnedValue = row["earned_value"] != DBNull.Value ? Convert.ToDecimal(row["earned_value"]) : 0,
                        Status = row["budget_status"]?.ToString()?.Trim() ?? "OnBudget",
                        Notes = row["notes"]?.ToString()?.Trim() ?? ""
                    });
                }

                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} بند" : $"{_items.Count} items";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The totals cover only the rows currently loaded, so they follow the filter. Overall CPI
        /// is total earned divided by total actual, not an average of item CPIs. Example: items
        /// with EV 50 and actual 100, and EV 300 and actual 200, give 350/300 = 1.17, while the
        /// item CPIs 0.50 and 1.50 would average 1.00.
        /// </summary>
        private void UpdateDashboard()
        {
            decimal totBudget = _items.Sum(x => x.BudgetAmount);
            decimal totCommitted = _items.Sum(x => x.CommittedAmount);
            decimal totActual = _items.Sum(x => x.ActualAmount);
            decimal totEv = _items.Sum(x => x.EarnedValue);

            txtTotalBudget.Text = totBudget.ToString("N2");
            txtTotalCommitted.Text = totCommitted.ToString("N2");
            txtTotalActual.Text = totActual.ToString("N2");
            // A zero total actual shows 0.00 instead of dividing by zero.
            txtOverallCpi.Text = totActual != 0 ? (totEv / totActual).ToString("F2") : "0.00";
            // Counts only rows whose stored status is exactly "Over".
            txtOverCount.Text = _items.Count(x => x.Status == "Over").ToString();
        }

        // ═══════════════════════════════════════════════════════════
        // Helpers — تحويل رقمي آمن (يتحمّل نصاً فارغاً أو غير رقمي)
        // ═══════════════════════════════════════════════════════════
        private static decimal Num(string? t)
        {
            // Null, blank and non-numeric text all give 0 and never throw. Invariant parsing with
            // NumberStyles.Any is tried first, so "1,234.50" becomes 1234.50, and the current
            // culture is the fallback. For example, "abc" gives 0.
            var s = (t ?? "").Trim();
            if (string.IsNullOrEmpty(s)) return 0m;
            if (decimal.TryParse(s, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var v)) return v;
            return decimal.TryParse(s, out var v2) ? v2 : 0m;
        }

        private static int NumI(string? t)
        {
            // Same rules as Num but for integers. With NumberStyles.Any a fractional value such as
            // "2.5" fails both parses and gives 0.
            var s = (t ?? "").Trim();
            if (string.IsNullOrEmpty(s)) return 0;
            if (int.TryParse(s, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var v)) return v;
            return int.TryParse(s, out var v2) ? v2 : 0;
        }

        /// <summary>
        /// The invariant format always uses '.' as the decimal point. That keeps SQL literals valid
        /// and lets Num read the value back through its invariant branch.
        /// </summary>
        private static string Inv(decimal d) => d.ToString(System.Globalization.CultureInfo.InvariantCulture);

        // إعادة الحساب اللحظي لحقلي المشتقات وحالة الميزانية
        private void Calc_Changed(object sender, TextChangedEventArgs e)
        {
            // Returns quietly if it fires before these output boxes exist. BtnNew_Click, the grid
            // selection and Save also call it directly with null arguments.
            if (txtRemaining == null || txtVariance == null || txtCpi == null || txtStatus == null) return;

            try
            {
                decimal budget = Num(txtBudget?.Text);
                decimal committed = Num(txtCommitted?.Text);
                decimal actual = Num(txtActual?.Text);
                decimal ev = Num(txtEarned?.Text);

                // Example: budget 1000, committed 300 and actual 500 give remaining 200. Earned
                // value 450 gives variance -50 and CPI 0.90.
                decimal remaining = budget - committed - actual;
                decimal variance = ev - actual;
                // A zero actual gives CPI 0 instead of a division error.
                decimal cpi = actual == 0 ? 0m : ev / actual;

                // تجاوز الفعلي للميزانية خطأ، وأكثر من 90% من الميزانية = تحذير
                _statusKey = actual > budget ? "Over"
                           : (budget > 0 && actual >= budget * 0.9m) ? "Warning"
                           : "OnBudget";

                txtRemaining.Text = remaining.ToString("N2");
                txtVariance.Text = variance.ToString("N2");
                txtCpi.Text = cpi.ToString("F2");
                // The box shows localized text, while _statusKey keeps the English key that Save
                // stores.
                txtStatus.Text = _statusKey switch
                {
                    "Over" => _language == 0 ? "تجاوز" : "Over",
                    "Warning" => _language == 0 ? "تحذير" : "Warning",
                    _ => _language == 0 ? "ضمن الميزانية" : "On Budget"
                };
            }
            catch { }
        }

        // ═══════════════════════════════════════════════════════════
        // CRUD Operations
        // ═══════════════════════════════════════════════════════════
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // This check runs before the permission checks, and a block stops the save with
            // nothing written.
            if (UserProjectScope.BlockManpowerEdit(App.Language)) return;
            // صلاحية الحفظ بحسب الحالة: تعديل لمن له صلاحية تعديل، إضافة لمن له صلاحية إضافة
            bool isUpdate = !string.IsNullOrEmpty(_editId);
            // A new item needs add permission and an existing one needs edit permission, so one
            // user can be allowed one and refused the other.
            if (isUpdate ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            // فحص حدود الإصدار العامة قبل إنشاء بند جديد
            if (!isUpdate && !FeatureGate.CanPerformAction(FEATURE, _language, out string gateMsg))
            {
                msgs.Show(gateMsg);
                return;
            }

            try
            {
                // Recomputes _statusKey from the current text boxes, so the stored status matches
                // the amounts written below.
                Calc_Changed(null, null);

                string projectCode = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                if (string.IsNullOrEmpty(projectCode))
                {
                    msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project");
                    return;
                }
                // Escaped once here and inserted directly into both SQL statements. The "None"
                // entry writes an empty code.
                string categoryCode = DatabaseHelper.SafeString(cmbCategory.SelectedValue?.ToString()?.Trim() ?? "");
                string wbs = txtWbs.Text?.Trim() ?? "";
                string costCode = txtCostCode.Text?.Trim() ?? "";
                string itemDesc = txtItemDesc.Text?.Trim() ?? "";
                string notes = txtNotes.Text?.Trim() ?? "";
                decimal budget = Num(txtBudget.Text);
                decimal committed = Num(txtCommitted.Text);
                decimal actual = Num(txtActual.Text);
                decimal earned = Num(txtEarned.Text);

                // المشتقات تُحسب بنفس صيغة محرّك القياس لتتطابق الأرقام
                decimal remaining = budget - committed - actual;
                decimal variance = earned - actual;
                // Stored CPI is rounded to 4 places while the form shows 2. For example, earned 2
                // and actual 3 store 0.6667 and display 0.67.
                decimal cpi = actual == 0 ? 0m : Math.Round(earned / actual, 4);

                string statusEn = DatabaseHelper.SafeString(_statusKey);

                // The UPDATE matches on the item code held in _editId, not on the numeric Id.
                if (isUpdate)
                {
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET project_code=N'{DatabaseHelper.SafeString(projectCode)}',
                        wbs=N'{DatabaseHelper.SafeString(wbs)}', cost_code=N'{DatabaseHelper.SafeString(costCode)}', category_code=N'{categoryCode}', item_desc=N'{DatabaseHelper.SafeString(itemDesc)}',
                        budget_amount={Inv(budget)}, committed_amount={Inv(committed)}, actual_amount={Inv(actual)},
                        remaining_amount={Inv(remaining)}, cost_variance={Inv(variance)}, cpi={Inv(cpi)},
                        earned_value={Inv(earned)}, budget_status=N'{statusEn}', notes=N'{DatabaseHelper.SafeString(notes)}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");

                    // The same anonymous object is passed as both arguments of TrackUpdate,
                    // carrying the values that were just written.
                    if (_syncService != null) { var u = new { Code = _editId, ProjectCode = projectCode, Wbs = wbs, CostCode = costCode, CategoryCode = categoryCode, ItemDesc = itemDesc, BudgetAmount = budget, CommittedAmount = committed, ActualAmount = actual, RemainingAmount = remaining, CostVariance = variance, Cpi = cpi, EarnedValue = earned, BudgetStatus = statusEn, Notes = notes }; _syncService.TrackUpdate(TABLE_NAME, 0, u, u); }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The INSERT text holds an @code placeholder instead of a value. The helper
                    // receives the table, column, "BG-" prefix and width 4, and returns the code
                    // it used, which is then shown and tracked.
                    string code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "BG-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, project_code, wbs, cost_code, category_code, item_desc, budget_amount, committed_amount,
                         actual_amount, remaining_amount, cost_variance, cpi, earned_value, budget_status, notes,
                         is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{DatabaseHelper.SafeString(projectCode)}', N'{DatabaseHelper.SafeString(wbs)}', N'{DatabaseHelper.SafeString(costCode)}', N'{categoryCode}', N'{DatabaseHelper.SafeString(itemDesc)}', {Inv(budget)}, {Inv(committed)},
                         {Inv(actual)}, {Inv(remaining)}, {Inv(variance)}, {Inv(cpi)}, {Inv(earned)}, N'{statusEn}', N'{DatabaseHelper.SafeString(notes)}',
                         0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

                    if (_syncService != null) { var ins = new { Code = code, ProjectCode = projectCode, Wbs = wbs, CostCode = costCode, CategoryCode = categoryCode, ItemDesc = itemDesc, BudgetAmount = budget, CommittedAmount = committed, ActualAmount = actual, RemainingAmount = remaining, CostVariance = variance, Cpi = cpi, EarnedValue = earned, BudgetStatus = statusEn, Notes = notes, IsDeleted = false }; _syncService.TrackInsert(TABLE_NAME, 0, ins); }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + code : "✅ Saved: " + code, true);
                }

                // Reload and reset, so the grid shows the saved row and the form returns to
                // new-item mode with _editId cleared.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // Clearing _editId switches Save to insert. The "(Auto)" text in txtCode is only a
            // label and is never read back.
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            cmbProject.SelectedIndex = -1;
            // Index 0 is the "None" category when the list loaded. The guard covers a failed
            // category load that left it empty.
            if (cmbCategory.Items.Count > 0) cmbCategory.SelectedIndex = 0;
            txtWbs.Text = "";
            txtCostCode.Text = "";
            txtItemDesc.Text = "";
            txtNotes.Text = "";
            // Amounts are reset to "0" rather than blank, although Num would read blank as 0 as
            // well.
            txtBudget.Text = "0";
            txtCommitted.Text = "0";
            txtActual.Text = "0";
            txtEarned.Text = "0";
            // Recalculates the derived boxes and resets _statusKey, which becomes OnBudget for
            // all-zero amounts.
            Calc_Changed(null, null);
            cmbProject.Focus();
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (UserProjectScope.BlockManpowerEdit(App.Language)) return;
            // Nothing happens until a grid row has been selected, because only a selection sets
            // _editId.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            // Declining the confirmation leaves the item untouched.
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا البند؟" : "Delete this item?")) return;

            try
            {
                // Soft delete: the row stays in the table with is_deleted=1, and LoadData's filter
                // hides it.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                // Sync receives only the code and the deleted flag, not the full item.
                if (_syncService != null) { var del = new { Code = _editId, IsDeleted = true }; _syncService.TrackUpdate(TABLE_NAME, 0, del, del); }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected row into the form and sets _editId, so the next Save updates this
        /// item. Clearing _items during LoadData leaves no BudgetItemRow selected, so this branch
        /// is skipped and the form is left alone.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is BudgetItemRow row)
            {
                _editId = row.Code;
                txtCode.Text = row.Code;
                cmbProject.SelectedValue = row.ProjectCode;
                cmbCategory.SelectedValue = row.CategoryCode;
                txtWbs.Text = row.Wbs;
                txtCostCode.Text = row.CostCode;
                txtItemDesc.Text = row.ItemDesc;
                txtNotes.Text = row.Notes;
                // Written with Inv so that Num's invariant parse reads the same value back on
                // save.
                txtBudget.Text = Inv(row.BudgetAmount);
                txtCommitted.Text = Inv(row.CommittedAmount);
                txtActual.Text = Inv(row.ActualAmount);
                txtEarned.Text = Inv(row.EarnedValue);
                // Remaining, variance, CPI and status are recomputed from the amounts, not copied
                // from the stored columns.
                Calc_Changed(null, null);
            }
        }

        // ═══════════════════════════════════════════════════════════
        // Print & Close
        // ═══════════════════════════════════════════════════════════
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // An empty list stops printing with a red status message before any report state
                // is touched.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The print preview takes its input from shared static fields on App, so every
                // field it reads is reset or filled here before the window opens.
                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle repeats the record count, total budget and total actual from the
                // dashboard, so it follows the current filter.
                App.rep_sub_hed1 = txtRecordsCount.Text + " | " + lblTotalBudget.Text + ": " + txtTotalBudget.Text + " | " + lblTotalActual.Text + ": " + txtTotalActual.Text;
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Clears layout values left by any earlier report before the nine columns used
                // here are set.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Nine printed columns, whose relative widths are set in slots 1 to 9. Slot 0 is
                // not used for widths.
                App.doc_orin = "2";
                App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3;
                App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 3;

                // Print headers reuse the grid column headers, so they follow the language set by
                // ApplyLanguage.
                App.rep_cols[1] = (colCostCode.Header)?.ToString() ?? "";
                App.rep_cols[2] = (colDesc.Header)?.ToString() ?? "";
                App.rep_cols[3] = (colCategory.Header)?.ToString() ?? "";
                App.rep_cols[4] = (colBudget.Header)?.ToString() ?? "";
                App.rep_cols[5] = (colCommitted.Header)?.ToString() ?? "";
                App.rep_cols[6] = (colActual.Header)?.ToString() ?? "";
                App.rep_cols[7] = (colRemaining.Header)?.ToString() ?? "";
                App.rep_cols[8] = (colCpi.Header)?.ToString() ?? "";
                App.rep_cols[9] = (colStatus.Header)?.ToString() ?? "";

                // Every data array is sized one larger than the item count. Only the first Count
                // slots are filled, and the arrays this page does not use are still reallocated at
                // that size.
                int rc = _items.Count + 1;
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc];
                App.data4 = new string[rc]; App.data5 = new string[rc]; App.data6 = new string[rc];
                App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc];
                App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc];
                App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc];
                App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc];
                App.data19 = new string[rc]; App.data20 = new string[rc]; App.data21 = new string[rc];
                App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc];
                App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc];
                App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc];
                App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc];
                App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc];
                App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc];
                App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc];
                App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc];
                App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc];
                App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc];
                App.data_Fore_color = new System.Drawing.Color[rc];

                // data1 to data9 line up with rep_cols[1] to rep_cols[9]. The amount columns use
                // the row's display strings, not the raw decimals.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].CostCode;
                    App.data2[i] = _items[i].ItemDesc;
                    App.data3[i] = _items[i].CategoryName;
                    App.data4[i] = _items[i].BudgetDisplay;
                    App.data5[i] = _items[i].CommittedDisplay;
                    App.data6[i] = _items[i].ActualDisplay;
                    App.data7[i] = _items[i].RemainingDisplay;
                    App.data8[i] = _items[i].CpiDisplay;
                    App.data9[i] = _items[i].StatusDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                var printWindow = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                printWindow.ApplyTheme(_isDarkMode);
                // Modal, so the shared report fields are not changed again until the preview
                // closes.
                printWindow.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page. State and loaded data remain.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }
        private void BtnHelp_Click(object s, RoutedEventArgs e) { ProjectsHelp.Show(this, "CostBudgetPage", _language); }

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, closing is delegated to that window. Otherwise the page
            // removes itself from its ContentControl parent, and any other parent is left
            // unchanged.
            if (Window.GetWindow(this) is desktop dk) { dk.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }

        // ═══════════════════════════════════════════════════════════
        // Helper Methods
        // ═══════════════════════════════════════════════════════════
        private void UpdateStatus(string msg, bool ok)
        {
            // A Toast failure is swallowed so the status bar and indicator still update. Green
            // marks success and red marks failure.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatusBar.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Stores the flag so the print preview opened later gets the same theme.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Brushes are replaced in the page's own resource dictionary, so elements below
                // the page that look these keys up get the new colors.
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
            // The form card is colored directly, in addition to the resource entries.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refreshing the items makes the grid rebuild its rows so they pick up the new row
            // brushes.
            dgData.Items.Refresh();
        }

        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Language 0 switches to right-to-left layout and Arabic text; any other value uses
        /// left-to-right and English. Column headers set here also become the print headers.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "ميزانية التكاليف";
                txtPageSubtitle.Text = "بنود الميزانية والالتزامات والتكلفة الفعلية ومؤشر أداء التكلفة";
                lblGridTitle.Text = "بنود الميزانية";
                txtStatusBar.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:";
                txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 البند:"; lblProject.Text = "📁 المشروع *:"; lblWbs.Text = "🧩 WBS:";
                lblCostCode.Text = "🏷️ كود التكلفة:"; lblCategory.Text = "📂 الفئة:"; lblItemDesc.Text = "📝 وصف البند:";
                lblBudget.Text = "💰 الميزانية:"; lblCommitted.Text = "📦 الالتزامات:"; lblActual.Text = "🧾 الفعلي:";
                lblEarned.Text = "📈 القيمة المكتسبة:"; lblRemaining.Text = "🧮 المتبقي:"; lblVariance.Text = "📉 انحراف التكلفة:";
                lblCpi.Text = "🎯 مؤشر CPI:"; lblStatus.Text = "🚦 حالة الميزانية:"; lblNotes.Text = "🗒️ ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblTotalBudget.Text = "إجمالي الميزانية"; lblTotalCommitted.Text = "إجمالي الالتزامات";
                lblTotalActual.Text = "إجمالي الفعلي"; lblOverallCpi.Text = "مؤشر CPI العام"; lblOverCount.Text = "بنود تجاوزت الميزانية";
                colCostCode.Header = "كود التكلفة"; colDesc.Header = "وصف البند"; colCategory.Header = "الفئة";
                colBudget.Header = "الميزانية"; colCommitted.Header = "الالتزامات"; colActual.Header = "الفعلي";
                colRemaining.Header = "المتبقي"; colCpi.Header = "CPI"; colStatus.Header = "الحالة";
                txtHint.Text = "💡 الميزانية هي خط الأساس — المتبقي والانحراف ومؤشر CPI تُحسب تلقائياً";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Cost Budget";
                txtPageSubtitle.Text = "Budget items, commitments, actual cost and cost performance index";
                lblGridTitle.Text = "Budget Items";
                txtStatusBar.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:";
                txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Item:"; lblProject.Text = "📁 Project *:"; lblWbs.Text = "🧩 WBS:";
                lblCostCode.Text = "🏷️ Cost Code:"; lblCategory.Text = "📂 Category:"; lblItemDesc.Text = "📝 Item Description:";
                lblBudget.Text = "💰 Budget:"; lblCommitted.Text = "📦 Committed:"; lblActual.Text = "🧾 Actual:";
                lblEarned.Text = "📈 Earned Value:"; lblRemaining.Text = "🧮 Remaining:"; lblVariance.Text = "📉 Cost Variance:";
                lblCpi.Text = "🎯 CPI:"; lblStatus.Text = "🚦 Budget Status:"; lblNotes.Text = "🗒️ Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblTotalBudget.Text = "Total Budget"; lblTotalCommitted.Text = "Total Committed";
                lblTotalActual.Text = "Total Actual"; lblOverallCpi.Text = "Overall CPI"; lblOverCount.Text = "Over-Budget Items";
                colCostCode.Header = "Cost Code"; colDesc.Header = "Item Description"; colCategory.Header = "Category";
                colBudget.Header = "Budget"; colCommitted.Header = "Committed"; colActual.Header = "Actual";
                colRemaining.Header = "Remaining"; colCpi.Header = "CPI"; colStatus.Header = "Status";
                txtHint.Text = "💡 The budget is the baseline — remaining, variance and CPI are computed automatically";
            }
        }
    }
}
