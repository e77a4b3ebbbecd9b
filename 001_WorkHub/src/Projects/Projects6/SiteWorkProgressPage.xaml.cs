/*
 * Records daily work progress for project sites. Each row holds a total, planned-to-date, previous
 * and today quantity, and the cumulative quantity, actual %, planned % and deviation are derived
 * from those four, both live in the form and again at save. The constructor checks access, fills
 * the project, engineer, unit and status lists, loads contract bill items, lists the last thirty
 * days of records and opens a blank form. Selecting a grid row copies it into the form and sets
 * _editId, which makes Save run an UPDATE and lets Delete act; New clears it so Save inserts a
 * fresh code. Writes are mirrored to an optional sync service, and printing copies the listed rows
 * into application-wide report buffers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Stimulsoft.Report;

namespace Work_Hub.Projects.Projects6
{
    /// <summary>
    /// Site Work Progress — تقدم الأعمال اليومي (جدول ERP جديد: site_work_progress).
    /// المنفذ الإجمالي = الفعلي السابق + المنفذ اليوم · النسب تُحسب تلقائياً.
    /// </summary>
    public partial class SiteWorkProgressPage : UserControl, IThemeable
    {
        /// <summary>
        /// Every query, insert, update, soft delete and sync call on this page uses this table.
        /// </summary>
        private const string TABLE_NAME = "site_work_progress";
        /// <summary>
        /// Copied from App at construction. 0 selects Arabic labels, Arabic name columns and
        /// right-to-left layout; any other value selects English.
        /// </summary>
        private int _language = 1;
        private bool _isDarkMode = false;
        /// <summary>
        /// While true, CmbContractItem_SelectionChanged returns at once. Rebuilding the item list
        /// or showing a saved row then cannot overwrite the form's description and quantities with
        /// contract values.
        /// </summary>
        private bool _ctrLoading;
        /// <summary>
        /// Holds the code of the record being edited. Empty means the form holds a new record: Save
        /// inserts and Delete does nothing.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// This is the grid source. LoadData clears and refills it, and the dashboard figures and
        /// the printed report use exactly what it holds.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<WorkProgressItem> _items = new System.Collections.ObjectModel.ObservableCollection<WorkProgressItem>();

        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws. Every write checks for null
        /// before tracking the change, so saving works without it.
        /// </summary>
        private Work_Hub.Services.SyncService? _syncService;
        /// <summary>
        /// Passed together with "projects" to every permission check and to the feature limit check
        /// on new records.
        /// </summary>
        private const string FEATURE = "site_management";

        public SiteWorkProgressPage()
        {
            InitializeComponent();
            // Without access the constructor stops here. No lists, data, language or sync service
            // are set up for this instance.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // Button permissions are applied on Loaded, when the buttons are in the visual tree.
            Loaded += (_, _) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // WorkProgressItem keeps its own language setting for its display text, such as
            // DateDisplay and DeviationDisplay used in printing.
            WorkProgressItem.SetLanguage(_language);

            // ========== سحابي: تهيئة خدمة الرفع ==========
            try
            {
                // Any failure while creating the service is swallowed. The page then saves to the
                // local database only and skips all tracking.
                if (!string.IsNullOrEmpty(App.dbConns))
                {
                    _syncService = new Work_Hub.Services.SyncService(App.dbConns);
                }
            }
            catch { }

            // LoadCombos runs before LoadData and InitContractItems. LoadData reads
            // cmbFilterProject's selection and FilterContractItems reads cmbProject's, and both
            // are empty until LoadCombos fills them.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            InitContractItems();
            // The grid is bound once. Later loads change only the collection's contents.
            dgData.ItemsSource = _items;
            // The default filter window runs from thirty days before today through today. The
            // yyyy-MM-dd text is parsed back with DateTime.TryParse in LoadData.
            dpFrom.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");

            LoadData();
            // Opens with a blank new-record form. Null arguments are fine because the handler
            // ignores them.
            BtnNew_Click(null, null);
        }

        // ========== بند العقد (ربط الكميات بكميات العقد) ==========
        private readonly Dictionary<string, CtrItem> _ctrItems = new Dictionary<string, CtrItem>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// One contract bill item. Name is the text shown in the combo, Qty is the revised contract
        /// quantity that fills Total Qty, and Project is the owning contract's project code used
        /// for filtering.
        /// </summary>
        private sealed class CtrItem { public string Code = ""; public string Desc = ""; public string Unit = ""; public string Project = ""; public decimal Qty; public string Name = ""; }

        /// <summary>
        /// Sets the captions, then loads every non-deleted bill item of every non-deleted contract
        /// into _ctrItems, keyed by item code with case ignored. It then hooks the project and item
        /// combos to each other.
        /// </summary>
        private void InitContractItems()
        {
            // With language 0 the captions come out in Arabic, otherwise in English.
            bool ar = _language != 0;
            lblContractItem.Text = ar ? "📜 Contract Item:" : "📜 بند العقد:";
            txtChkQtyApproved.Text = ar ? "Approved by consultant" : "معتمد من الاستشاري";
            try
            {
                Work_Hub.Services.ContractSchema.EnsureLocal();
                // EnsureLocal is called before this query reads contract_boq_items and
                // project_contracts. Rows come ordered by contract, section and sort order, and
                // ISNULL turns missing text into empty strings and a missing quantity into 0.
                var dt = Work_Hub.Data.DatabaseHelper.ExecuteQuery(
                    "SELECT b.code, ISNULL(b.item_desc, N'') AS ds, ISNULL(b.unit_text, N'') AS ut, ISNULL(b.revised_qty, 0) AS rq,\n" +
                    "                        ISNULL(b.drawing_ref, N'') AS dr, ISNULL(b.section_no, 0) AS sn, c.code AS ctr, ISNULL(c.project_code, N'') AS prj\n" +
                    "                    FROM contract_boq_items b JOIN project_contracts c ON c.code = b.contract_code AND ISNULL(c.is_deleted,0)=0\n" +
                    "                    WHERE ISNULL(b.is_deleted,0)=0 ORDER BY c.code, ISNULL(b.section_no,0), ISNULL(b.sort_order,0)");
                foreach (DataRow r in dt.Rows)
                {
                    var dr = r["dr"]?.ToString()?.Trim() ?? "";
                    var it = new CtrItem { Code = r["code"]?.ToString()?.Trim() ?? "", Desc = r["ds"]?.ToString()?.Trim() ?? "",
                        Unit = r["ut"]?.ToString()?.Trim() ?? "", Project = r["prj"]?.ToString()?.Trim() ?? "", Qty = Convert.ToDecimal(r["rq"]) };
                    // For example, contract C1, section 2, description Concrete, drawing D-5,
                    // quantity 12.50 and unit m3 give "C1 | 2. Concrete [D-5] — 12.5 m3". "0.##"
                    // drops trailing zeros, and the invariant culture keeps a dot as the decimal
                    // separator.
                    it.Name = $"{r["ctr"]} | {r["sn"]}. {it.Desc}{(dr.Length > 0 ? " [" + dr + "]" : "")} — {it.Qty.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)} {it.Unit}";
                    // If a code appears twice, the later row replaces the earlier one, so each
                    // code has one entry.
                    _ctrItems[it.Code] = it;
                }
            }
            catch { }
            // Changing the project rebuilds the item list so that it offers only that project's
            // items.
            cmbProject.SelectionChanged += (s, e) => FilterContractItems();
            cmbContractItem.SelectionChanged += CmbContractItem_SelectionChanged;
            // The first fill runs before ComboSearch is attached, so the search starts with a
            // populated list.
            FilterContractItems();
            Work_Hub.Helpers.ComboSearch.Attach(cmbContractItem);
        }

        /// <summary>القائمة تشمل بند المشروع المختار فقط (عزل بين المشاريع).</summary>
        private void FilterContractItems()
        {
            // When no project is chosen, the empty string lets every item through the filter.
            var prj = (cmbProject.SelectedValue?.ToString()?.Trim() ?? "");
            // The current selection stays in the list even when it belongs to another project, so
            // a saved row linked to such an item can still be shown.
            var keep = cmbContractItem.SelectedValue?.ToString() ?? "";
            // The previous flag value is restored at the end. ResetContractItem and
            // ShowContractItem set it true before calling here, and it must stay true until they
            // finish.
            var was = _ctrLoading;
            _ctrLoading = true;
            // The leading None entry has an empty code. Selecting it unlinks the item, and
            // ContractItemSql then stores NULL.
            var list = new List<LookupOption> { new LookupOption { Code = "", Name = _language == 0 ? "— بدون —" : "— None —" } };
            list.AddRange(System.Linq.Enumerable.Select(
                System.Linq.Enumerable.Where(_ctrItems.Values, i => prj.Length == 0 || i.Project.Equals(prj, StringComparison.OrdinalIgnoreCase) || i.Code == keep),
                i => new LookupOption { Code = i.Code, Name = i.Name }));
            cmbContractItem.ItemsSource = list;
            // Reapplies the kept code to the new list. If that code is not in the list, the combo
            // ends up with no selection.
            cmbContractItem.SelectedValue = keep;
            _ctrLoading = was;
        }

        /// <summary>
        /// Runs only when the user picks an item. It fills the project (if none is chosen), the
        /// description, the total quantity and the previously executed quantity.
        /// </summary>
        private void CmbContractItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_ctrLoading) return;
            var code = cmbContractItem.SelectedValue?.ToString() ?? "";
            // For None or a code missing from _ctrItems, the form is left as it is.
            if (code.Length == 0 || !_ctrItems.TryGetValue(code, out var ci)) return;
            // The project is filled only when none is chosen. Setting it fires
            // FilterContractItems, which keeps this item because it is the current selection.
            if ((cmbProject.SelectedValue?.ToString() ?? "").Length == 0 && ci.Project.Length > 0)
                cmbProject.SelectedValue = ci.Project;
            txtItemDesc.Text = ci.Desc;
            // The total becomes the revised contract quantity with three decimals, e.g. 12.5 shows
            // as 12.500.
            txtTotalQty.Text = ci.Qty.ToString("F3");
            // المنفذ السابق تلقائياً = مجموع today_qty لهذا البند في سجلات سابقة
            try
            {
                // The date bound includes the entry date itself. If the date text does not parse,
                // no bound is added and records of all dates count.
                var beforeSql = DateTime.TryParse(dpDate.Text, out var asOf) ? $" AND entry_date <= '{asOf:yyyy-MM-dd}'" : "";
                // Sums today_qty over non-deleted records linked to this item, leaving out the
                // record being edited. For example, other entries of 10 and 15 dated on or before
                // the form date give a previous quantity of 25.000. Errors leave the previous box
                // unchanged.
                var prev = Convert.ToDecimal(DatabaseHelper.ExecuteScalar(
                    $"SELECT ISNULL(SUM(ISNULL(today_qty,0)),0) FROM site_work_progress\n" +
                    $"                    WHERE ISNULL(is_deleted,0)=0 AND contract_item_code = N'{DatabaseHelper.SafeString(code)}' AND code <> N'{DatabaseHelper.SafeString(_editId)}'{beforeSql}") ?? 0);
                txtPrevQty.Text = prev.ToString("F3");
            }
            catch { }
        }

        /// <summary>قيمة contract_item_code الحالية (أو NULL).</summary>
        private string ContractItemSql()
        {
            // Returns SQL literal text, either N'code' or the word NULL. An empty selection is
            // therefore stored as NULL, not as an empty string.
            var v = cmbContractItem.SelectedValue?.ToString()?.Trim() ?? "";
            return v.Length > 0 ? "N'" + DatabaseHelper.SafeString(v) + "'" : "NULL";
        }

        private void ResetContractItem()
        {
            // Used by New. FilterContractItems rebuilds the list for the current project, then the
            // link and the approval box are cleared under the flag.
            _ctrLoading = true;
            FilterContractItems();
            cmbContractItem.SelectedValue = "";
            chkQtyApproved.IsChecked = false;
            _ctrLoading = false;
        }

        private void ShowContractItem(string? code, bool approved)
        {
            // Used when a grid row is shown. The flag stops the selection handler from replacing
            // the saved description, total and previous quantity with contract values and a fresh
            // sum.
            _ctrLoading = true;
            FilterContractItems();
            cmbContractItem.SelectedValue = code ?? "";
            chkQtyApproved.IsChecked = approved;
            _ctrLoading = false;
        }

        /// <summary>
        /// Each lookup list loads in its own try block, so a failing query leaves that combo empty
        /// while the others still fill.
        /// </summary>
        private void LoadCombos()
        {
            // Uses the name column for the current language, with ISNULL falling back to ename.
            var nameCol = _language == 0 ? "aname" : "ename";
            try
            {
                var prjRows = new List<KeyValuePair<string, string>>();
                // Projects are listed newest code first and shown as "code - name".
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                foreach (DataRow r in dt.Rows)
                    prjRows.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", r["code"]?.ToString()?.Trim() + " - " + r["pname"]?.ToString()?.Trim()));
                // The editor list has no blank entry; New sets its index to -1 instead. The filter
                // list below starts with an All entry whose empty key LoadData treats as no
                // project filter.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(prjRows);
                cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";
                var flt = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                flt.AddRange(prjRows);
                cmbFilterProject.ItemsSource = flt;
                cmbFilterProject.DisplayMemberPath = "Value"; cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            try
            {
                var empNameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // Only active engineer assignments whose employee is also active are listed. Codes
                // are matched after trimming spaces on both sides.
                var dt = DatabaseHelper.ExecuteQuery(
                    "\n" +
                    $"SELECT e.emp_code, ISNULL(e.{empNameCol}, e.full_name_en) AS ename\n" +
"FROM project_engineers pe\n" +
"INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))\n" +
"WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1\n" +
                    "ORDER BY e.emp_code");
                // None has an empty key, which Save writes as an empty responsible code.
                var res = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow r in dt.Rows)
                    res.Add(new KeyValuePair<string, string>(r["emp_code"]?.ToString()?.Trim() ?? "", r["emp_code"]?.ToString()?.Trim() + " - " + r["ename"]?.ToString()?.Trim()));
                cmbResponsible.ItemsSource = res;
                cmbResponsible.DisplayMemberPath = "Value"; cmbResponsible.SelectedValuePath = "Key";
                cmbResponsible.SelectedIndex = 0;
            }
            catch { }

            try
            {
                var list = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                // Only active, non-deleted units are listed, in sort_order.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS uname FROM measurement_units WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order");
                foreach (DataRow r in dt.Rows)
                    list.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", r["uname"]?.ToString()?.Trim() ?? ""));
                cmbUnit.ItemsSource = list;
                cmbUnit.DisplayMemberPath = "Value"; cmbUnit.SelectedValuePath = "Key";
                cmbUnit.SelectedIndex = 0;
            }
            catch { }

            BuildStatusCombo();
        }

        /// <summary>
        /// The keys are the values stored in progress_status, and the labels follow the language.
        /// </summary>
        private void BuildStatusCombo()
        {
            var list = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("NotStarted", _language == 0 ? "لم يبدأ" : "Not Started"),
                new KeyValuePair<string, string>("InProgress", _language == 0 ? "قيد التنفيذ" : "In Progress"),
                new KeyValuePair<string, string>("Done", _language == 0 ? "منجز" : "Done"),
                new KeyValuePair<string, string>("OnHold", _language == 0 ? "متوقف" : "On Hold")
            };
            cmbStatus.ItemsSource = list;
            cmbStatus.DisplayMemberPath = "Value"; cmbStatus.SelectedValuePath = "Key";
            // Index 1 is InProgress, the default for new records.
            cmbStatus.SelectedIndex = 1;
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Rebuilds _items from the filter controls, then refreshes the dashboard and the record
        /// count. Any error is shown in the status bar and leaves the list empty.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                var nameCol = _language == 0 ? "aname" : "ename";
                var empNameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var prjFilter = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";
                // A date bound is added only if its text parses, so a blank or invalid From or To
                // simply removes that bound.
                var filter = "WHERE w.is_deleted=0";
                if (!string.IsNullOrEmpty(prjFilter)) filter += $" AND LTRIM(RTRIM(w.project_code)) = N'{DatabaseHelper.SafeString(prjFilter)}'";
                if (DateTime.TryParse(dpFrom.Text, out var fd)) filter += $" AND w.entry_date >= '{fd:yyyy-MM-dd}'";
                if (DateTime.TryParse(dpTo.Text, out var td)) filter += $" AND w.entry_date <= '{td:yyyy-MM-dd}'";

                // LEFT JOINs keep records whose project, unit or engineer is missing, with empty
                // names. Codes are compared trimmed. Rows come newest date first, then highest Id.
                var sql = $@"
SELECT w.*, ISNULL(p.{nameCol}, p.ename) AS prj_name,
       ISNULL(u.{nameCol}, u.ename) AS unit_name,
       ISNULL(e.{empNameCol}, e.full_name_en) AS resp_name
FROM {TABLE_NAME} w
LEFT JOIN projects p ON LTRIM(RTRIM(w.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN measurement_units u ON LTRIM(RTRIM(w.unit_code)) = LTRIM(RTRIM(u.code))
LEFT JOIN employees e ON LTRIM(RTRIM(w.responsible)) = LTRIM(RTRIM(e.emp_code))
{filter} ORDER BY w.entry_date DESC, w.Id DESC";
                var dt = DatabaseHelper.ExecuteQuery(sql);
                foreach (DataRow r in dt.Rows)
                {
                    // DBNull quantities become 0. contract_item_code and qty_approved are read
                    // only when the result has those columns; otherwise they are empty and false.
                    _items.Add(new WorkProgressItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        Code = r["code"]?.ToString()?.Trim() ?? "",
                        EntryDate = r["entry_date"] != DBNull.Value ? Convert.ToDateTime(r["entry_date"]) : (DateTime?)null,
                        ProjectCode = r["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = r["prj_name"]?.ToString()?.Trim() ?? "",
                        ActivityCode = r["activity_code"]?.ToString()?.Trim() ?? "",
                        ItemDesc = r["item_desc"]?.ToString()?.Trim() ?? "",
                        Location = r["location"]?.ToString()?.Trim() ?? "",
                        UnitCode = r["unit_code"]?.ToString()?.Trim() ?? "",
                        UnitName = r["unit_name"]?.ToString()?.Trim() ?? "",
                        TotalQty = r["total_qty"] != DBNull.Value ? Convert.ToDecimal(r["total_qty"]) : 0,
                        PlannedToDate = r["planned_to_date"] != DBNull.Value ? Convert.ToDecimal(r["planned_to_date"]) : 0,
                        PrevQty = r["prev_qty"] != DBNull.Value ? Convert.ToDecimal(r["prev_qty"]) : 0,
                        TodayQty = r["today_qty"] != DBNull.Value ? Convert.ToDecimal(r["today_qty"]) : 0,
                        CumulativeQty = r["cumulative_qty"] != DBNull.Value ? Convert.ToDecimal(r["cumulative_qty"]) : 0,
                        ActualPct = r["actual_pct"] != DBNull.Value ? Convert.ToDecimal(r["actual_pct"]) : 0,
                        PlannedPct = r["planned_pct"] != DBNull.Value ? Convert.ToDecimal(r["planned_pct"]) : 0,
                        DeviationPct = r["deviation_pct"] != DBNull.Value ? Convert.ToDecimal(r["deviation_pct"]) : 0,
                        Responsible = r["responsible"]?.ToString()?.Trim() ?? "",
                        ResponsibleName = r["resp_name"]?.ToString()?.Trim() ?? "",
                        ProgressStatus = r["progress_status"]?.ToString()?.Trim() ?? "InProgress",
                        Notes = r["notes"]?.ToString()?.Trim() ?? "",
                        ContractItemCode = dt.Columns.Contains("contract_item_code") ? (r["contract_item_code"]?.ToString()?.Trim() ?? "") : "",
                        QtyApproved = dt.Columns.Contains("qty_approved") && DatabaseHelper.ToBool(r["qty_approved"], false),
                        IsDeleted = DatabaseHelper.ToBool(r["is_deleted"], false),
                    });
                }
                // Runs after the list is filled, so the figures describe exactly the listed rows.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} سجل" : $"{_items.Count} records";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Figures for the listed rows. For example, actual percentages of 40, 80 and 100 give an
        /// average of 73.3 and one completed row, and a deviation of -10 counts that row as behind.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            // Average throws on an empty sequence, so an empty list shows 0 instead.
            txtAvgActual.Text = _items.Count > 0 ? System.Linq.Enumerable.Average(_items, x => x.ActualPct).ToString("N1") : "0";
            txtAvgPlanned.Text = _items.Count > 0 ? System.Linq.Enumerable.Average(_items, x => x.PlannedPct).ToString("N1") : "0";
            txtBehind.Text = System.Linq.Enumerable.Count(_items, x => x.DeviationPct < 0).ToString();
            txtCompleted.Text = System.Linq.Enumerable.Count(_items, x => x.ActualPct >= 100).ToString();
        }

        // ---------- حساب تلقائي ----------
        private static decimal Num(string t) => decimal.TryParse((t ?? "").Trim(), out var d) ? d : 0;
        /// <summary>
        /// Num and NumI turn blank or unparsable text into 0 using the current culture, so bad
        /// input never throws during calculation.
        /// </summary>
        private static int NumI(string t) => int.TryParse((t ?? "").Trim(), out var v) ? v : 0;

        /// <summary>
        /// Live recalculation as quantities change. Example: total 200, planned 80, previous 50 and
        /// today 10 give cumulative 60, actual 30%, planned 40% and deviation -10%.
        /// </summary>
        private void Amount_Changed(object s, TextChangedEventArgs e)
        {
            // Returns while any output box is still null. This can happen when a TextChanged fires
            // during InitializeComponent before later controls are assigned.
            if (txtCumulative == null || txtActualPct == null || txtPlannedPct == null || txtDeviation == null) return;
            try
            {
                var total = Num(txtTotalQty?.Text);
                var planned = Num(txtPlannedToDate?.Text);
                var prev = Num(txtPrevQty?.Text);
                var today = Num(txtTodayQty?.Text);
                var cumulative = prev + today;
                // A total of zero or less yields 0% rather than dividing by zero. The same rule
                // applies to the planned percentage.
                var actual = total > 0 ? cumulative / total * 100m : 0;
                var planPct = total > 0 ? planned / total * 100m : 0;
                // A negative deviation means the work is behind plan; UpdateDashboard counts such
                // rows.
                var deviation = actual - planPct;

                txtCumulative.Text = cumulative.ToString("N2");
                txtActualPct.Text = actual.ToString("N2");
                txtPlannedPct.Text = planPct.ToString("N2");
                txtDeviation.Text = deviation.ToString("N2");
            }
            catch { }
        }

        /// <summary>
        /// Validates permission and project, recomputes the derived values, then updates or
        /// inserts, tracks the change for sync, reloads the list and resets the form.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // A non-empty _editId means a grid row was selected, so edit permission is checked
            // instead of add permission.
            var isUpdate = !string.IsNullOrEmpty(_editId);
            if (isUpdate ? !Work_Hub.Services.PermissionGate.CanEditScreen("projects", FEATURE) : !Work_Hub.Services.PermissionGate.CanAddScreen("projects", FEATURE))
            { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // The feature limit is checked only for new records, and its message comes back
            // through the out parameter.
            if (!isUpdate && !Work_Hub.Services.FeatureGate.CanPerformAction(FEATURE, _language, out var __limit)) { Work_Hub.Tools.msgs.Show(__limit); return; }
            try
            {
                var prj = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                // Project is the only required field; the save stops with a message when none is
                // chosen.
                if (string.IsNullOrEmpty(prj)) { Work_Hub.Tools.msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }
                var unit = cmbUnit.SelectedValue?.ToString()?.Trim() ?? "";
                var resp = cmbResponsible.SelectedValue?.ToString()?.Trim() ?? "";
                var status = cmbStatus.SelectedValue?.ToString()?.Trim() ?? "InProgress";
                var total = Num(txtTotalQty.Text);
                var planned = Num(txtPlannedToDate.Text);
                var prev = Num(txtPrevQty.Text);
                var today = Num(txtTodayQty.Text);
                // The derived values are recomputed here from the four inputs, using the same
                // formulas as Amount_Changed, rather than read from the display boxes.
                var cumulative = prev + today;
                var actual = total > 0 ? cumulative / total * 100m : 0;
                var planPct = total > 0 ? planned / total * 100m : 0;
                var deviation = actual - planPct;
                var activity = txtActivity.Text?.Trim() ?? "";
                var itemDesc = txtItemDesc.Text?.Trim() ?? "";
                var location = txtLocation.Text?.Trim() ?? "";
                var notes = txtNotes.Text?.Trim() ?? "";
                // dateSql is a quoted date literal or NULL, and entryDate mirrors it as a nullable
                // value for the sync payload.
                string dateSql = DateTime.TryParse(dpDate.Text, out var d) ? $"'{d:yyyy-MM-dd}'" : "NULL";
                DateTime? entryDate = dateSql == "NULL" ? null : d;
                // An empty selection becomes null here, matching the NULL that ContractItemSql
                // writes to the table.
                string? contractItem = cmbContractItem.SelectedValue?.ToString()?.Trim() is { Length: > 0 } ci ? ci : null;

                if (isUpdate)
                {
                    // FormattableString.Invariant formats the decimals with a dot. In a culture
                    // that uses a comma, interpolated numbers would otherwise split into extra SQL
                    // values.
                    DatabaseHelper.ExecuteNonQuery(
                        FormattableString.Invariant($@"UPDATE {TABLE_NAME} SET entry_date={dateSql}, project_code=N'{DatabaseHelper.SafeString(prj)}',
                        activity_code=N'{DatabaseHelper.SafeString(activity)}', item_desc=N'{DatabaseHelper.SafeString(itemDesc)}', location=N'{DatabaseHelper.SafeString(location)}',
                        unit_code=N'{DatabaseHelper.SafeString(unit)}', total_qty={total}, planned_to_date={planned},
                        prev_qty={prev}, today_qty={today}, cumulative_qty={cumulative},
                        actual_pct={actual}, planned_pct={planPct}, deviation_pct={deviation},
                        responsible=N'{DatabaseHelper.SafeString(resp)}', progress_status=N'{DatabaseHelper.SafeString(status)}', notes=N'{DatabaseHelper.SafeString(notes)}',
                        contract_item_code={ContractItemSql()}, qty_approved={((chkQtyApproved.IsChecked ?? false) ? 1 : 0)},
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'"));
                    // ========== سحابي: رفع UPDATE لصف موجود ==========
                    if (_syncService != null)
                    {
                        // The sync payload carries the same column values as the UPDATE, with
                        // entry_date as a nullable DateTime and qty_approved as a bool.
                        var data = new { code = _editId, entry_date = entryDate, project_code = prj, activity_code = activity, item_desc = itemDesc,
                            location = location, unit_code = unit, total_qty = total, planned_to_date = planned,
                            prev_qty = prev, today_qty = today, cumulative_qty = cumulative,
                            actual_pct = actual, planned_pct = planPct, deviation_pct = deviation,
                            responsible = resp, progress_status = status, notes = notes,
                            contract_item_code = contractItem, qty_approved = chkQtyApproved.IsChecked ?? false };
                        _syncService.TrackUpdate(TABLE_NAME, 0, data, data);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The INSERT refers to the new code through @code. The call is given the
                    // table, column, "WP-" prefix and 4, and the code it returns is shown in the
                    // status message and sent to sync.
                    var code = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "WP-", 4,
                        FormattableString.Invariant($@"INSERT INTO {TABLE_NAME}
                        (code, entry_date, project_code, activity_code, item_desc, location, unit_code,
                         total_qty, planned_to_date, prev_qty, today_qty, cumulative_qty,
                         actual_pct, planned_pct, deviation_pct, responsible, progress_status, notes, contract_item_code, qty_approved,
                         is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {dateSql}, N'{DatabaseHelper.SafeString(prj)}', N'{DatabaseHelper.SafeString(activity)}', N'{DatabaseHelper.SafeString(itemDesc)}', N'{DatabaseHelper.SafeString(location)}', N'{DatabaseHelper.SafeString(unit)}',
                         {total}, {planned}, {prev}, {today}, {cumulative},
                         {actual}, {planPct}, {deviation}, N'{DatabaseHelper.SafeString(resp)}', N'{DatabaseHelper.SafeString(status)}', N'{DatabaseHelper.SafeString(notes)}', {ContractItemSql()}, {((chkQtyApproved.IsChecked ?? false) ? 1 : 0)},
                         0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{System.Environment.MachineName}')"), 0, null);
                    // ========== سحابي: رفع INSERT لصف جديد ==========
                    if (_syncService != null)
                    {
                        // The insert payload also states is_deleted as false, which the INSERT
                        // writes as 0.
                        var data = new { code = code, entry_date = entryDate, project_code = prj, activity_code = activity, item_desc = itemDesc,
                            location = location, unit_code = unit, total_qty = total, planned_to_date = planned,
                            prev_qty = prev, today_qty = today, cumulative_qty = cumulative,
                            actual_pct = actual, planned_pct = planPct, deviation_pct = deviation,
                            responsible = resp, progress_status = status, notes = notes,
                            contract_item_code = contractItem, qty_approved = chkQtyApproved.IsChecked ?? false, is_deleted = false };
                        _syncService.TrackInsert(TABLE_NAME, 0, data);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + code : "✅ Saved: " + code, true);
                }
                // Reloading first makes the saved row appear in the grid. BtnNew_Click then clears
                // _editId so the next save inserts.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Puts the form into new-record mode with default lookups, zero quantities and today's
        /// date.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // Index -1 leaves no project, which Save rejects until one is chosen. It also lets the
            // contract item list show every project's items.
            cmbProject.SelectedIndex = -1;
            if (cmbUnit.Items.Count > 0) cmbUnit.SelectedIndex = 0;
            if (cmbResponsible.Items.Count > 0) cmbResponsible.SelectedIndex = 0;
            // Resets to InProgress only when that second status entry exists.
            if (cmbStatus.Items.Count > 1) cmbStatus.SelectedIndex = 1;
            txtActivity.Text = ""; txtItemDesc.Text = ""; txtLocation.Text = ""; txtNotes.Text = "";
            // Inputs reset to 0 and derived boxes to 0.00, which agrees with Amount_Changed's
            // result for zero quantities.
            txtTotalQty.Text = "0"; txtPlannedToDate.Text = "0"; txtPrevQty.Text = "0"; txtTodayQty.Text = "0";
            txtCumulative.Text = "0.00"; txtActualPct.Text = "0.00"; txtPlannedPct.Text = "0.00"; txtDeviation.Text = "0.00";
            dpDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // Clears the contract link under the loading flag.
            ResetContractItem();
            cmbProject.Focus();
        }

        /// <summary>
        /// Soft-deletes the selected record after permission and confirmation.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // With no selected record there is nothing to delete.
            if (_editId == "") return;
            if (!Work_Hub.Services.PermissionGate.CanDeleteScreen("projects", FEATURE)) { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!Work_Hub.Tools.msk_ask.Show(_language == 0 ? "هل تريد حذف هذا السجل؟" : "Delete this record?")) return;
            try
            {
                // The row stays in the table with is_deleted=1. LoadData and the previous-quantity
                // sum both skip such rows.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                // ========== سحابي: رفع DELETE لصف موجود ==========
                if (_syncService != null)
                {
                    // The delete is sent to sync as an update carrying only the code and
                    // is_deleted.
                    var data = new { code = _editId, is_deleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, 0, data, data);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected row into the form and sets _editId, so a later Save updates this
        /// record.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // LoadData's Clear leaves no selected item. The pattern check then skips it, and the
            // form keeps its content.
            if (dgData.SelectedItem is WorkProgressItem item)
            {
                _editId = item.Code;
                txtCode.Text = item.Code;
                cmbProject.SelectedValue = item.ProjectCode;
                cmbUnit.SelectedValue = item.UnitCode;
                cmbResponsible.SelectedValue = item.Responsible;
                cmbStatus.SelectedValue = item.ProgressStatus;
                txtActivity.Text = item.ActivityCode;
                txtItemDesc.Text = item.ItemDesc;
                txtLocation.Text = item.Location;
                txtNotes.Text = item.Notes;
                // Inputs use three decimals and derived values two, matching the formats the form
                // writes elsewhere.
                txtTotalQty.Text = item.TotalQty.ToString("F3");
                txtPlannedToDate.Text = item.PlannedToDate.ToString("F3");
                txtPrevQty.Text = item.PrevQty.ToString("F3");
                txtTodayQty.Text = item.TodayQty.ToString("F3");
                txtCumulative.Text = item.CumulativeQty.ToString("N2");
                txtActualPct.Text = item.ActualPct.ToString("N2");
                txtPlannedPct.Text = item.PlannedPct.ToString("N2");
                txtDeviation.Text = item.DeviationPct.ToString("N2");
                // A null date gives an empty box, which Save then stores as NULL.
                dpDate.Text = item.EntryDate?.ToString("yyyy-MM-dd") ?? "";
                // Runs after the project is set, so the item list is already filtered for that
                // project when the saved link is shown.
                ShowContractItem(item.ContractItemCode, item.QtyApproved);
            }
        }

        // ---------------- طباعة المعاينة ----------------
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no listed rows there is nothing to print, so the method stops with a
                // message.
                if (_items.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }
                // The report is passed through static App fields that the preview window reads.
                // The subtitle repeats the record count and both averages from the dashboard.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblAvgActual.Text}: {txtAvgActual.Text} | {lblAvgPlanned.Text}: {txtAvgPlanned.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // All width, height, title and position buffers are reset first, so values left
                // from an earlier report do not carry over.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";

                // Nine columns are printed, each with a set width. Their titles come from the grid
                // headers, so printed titles follow ApplyLanguage.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 7;
                App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 2;
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colProject.Header?.ToString() ?? "";
                App.rep_cols[4] = colItemDesc.Header?.ToString() ?? "";
                App.rep_cols[5] = colLocation.Header?.ToString() ?? "";
                App.rep_cols[6] = colTotalQty.Header?.ToString() ?? "";
                App.rep_cols[7] = colCumulative.Header?.ToString() ?? "";
                App.rep_cols[8] = colActualPct.Header?.ToString() ?? "";
                App.rep_cols[9] = colDeviation.Header?.ToString() ?? "";

                // Every data buffer is reallocated with one slot more than the row count,
                // replacing any earlier report data, even when only nine are filled below.
                int size = _items.Count + 1;
                App.data1 = new string[size]; App.data2 = new string[size]; App.data3 = new string[size];
                App.data4 = new string[size]; App.data5 = new string[size]; App.data6 = new string[size];
                App.data7 = new string[size]; App.data8 = new string[size]; App.data9 = new string[size];
                App.data10 = new string[size]; App.data11 = new string[size]; App.data12 = new string[size];
                App.data13 = new string[size]; App.data14 = new string[size]; App.data15 = new string[size];
                App.data16 = new string[size]; App.data17 = new string[size]; App.data18 = new string[size];
                App.data19 = new string[size]; App.data20 = new string[size]; App.data21 = new string[size];
                App.data22 = new string[size]; App.data23 = new string[size]; App.data24 = new string[size];
                App.data25 = new string[size]; App.data26 = new string[size];
                App.datasignature1 = new string[size]; App.datasignature2 = new string[size]; App.datasignature3 = new string[size];
                App.datasignature4 = new string[size]; App.datasignature5 = new string[size]; App.datasignature6 = new string[size];
                App.datasignature7 = new string[size]; App.datasignature8 = new string[size]; App.datasignature9 = new string[size];
                App.datasignature10 = new string[size]; App.datasignature11 = new string[size]; App.datasignature12 = new string[size];
                App.datasignature13 = new string[size]; App.datasignature14 = new string[size];
                App.datalast1 = new string[size]; App.datalast2 = new string[size]; App.datalast3 = new string[size];
                App.datalast4 = new string[size]; App.datalast5 = new string[size]; App.datalast6 = new string[size];
                App.datalast7 = new string[size]; App.datalast8 = new string[size]; App.datalast9 = new string[size];
                App.datalast10 = new string[size]; App.datalast11 = new string[size]; App.datalast12 = new string[size];
                App.datalast13 = new string[size]; App.datalast14 = new string[size];
                App.data_back_color = new System.Drawing.Color[size]; App.data_Fore_color = new System.Drawing.Color[size];

                // Only data1 to data9 are filled per row, in the same order as the nine column
                // titles.
                for (int i = 0; i < _items.Count; i++)
                {
                    var it = _items[i];
                    App.data1[i] = it.Code;
                    App.data2[i] = it.DateDisplay;
                    App.data3[i] = it.ProjectName;
                    App.data4[i] = it.ItemDesc;
                    App.data5[i] = it.Location;
                    App.data6[i] = it.TotalQty.ToString("N2");
                    App.data7[i] = it.CumulativeQty.ToString("N2");
                    App.data8[i] = it.ActualPct.ToString("N1");
                    App.data9[i] = it.DeviationDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                var preview = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                // The preview is modal, so this method returns only after the preview window
                // closes.
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; its form and list keep their state.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e) => Work_Hub.Windows.ProjectsHelp.Show(this, nameof(SiteWorkProgressPage), _language);

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window the page is closed through that window. Otherwise it is
            // detached from a hosting ContentControl.
            if (Window.GetWindow(this) is desktop di) { di.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Shows a toast, ignoring any failure, then writes the message to the status bar with a
        /// green indicator for success or red for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps the page's shared brushes between dark and light palettes and sets the form card
        /// and page background directly.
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
            cardForm.Background = _isDarkMode ? TB("#1E293B") : (Brush)Brushes.White;
            // Refreshes the grid so existing rows are redrawn after the brush change.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Builds a solid brush from a hex color string.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every caption, hint and column header for the current language, and flips the
        /// layout direction for Arabic.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Language 0 is Arabic, so the page lays out right to left.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقدم الأعمال";
                txtPageSubtitle.Text = "متابعة الكميات المنفذة ونسب الإنجاز والانحراف عن المخطط";
                lblGridTitle.Text = "سجلات تقدم الأعمال";
                txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 السجل:"; lblProject.Text = "📁 المشروع *:"; lblDate.Text = "📅 التاريخ:";
                lblActivity.Text = "🧩 النشاط:"; lblLocation.Text = "📍 الموقع:"; lblItemDesc.Text = "📄 وصف البند:";
                lblUnit.Text = "📏 الوحدة:"; lblNotes.Text = "📝 ملاحظات:";
                lblTotalQty.Text = "📦 الكمية الكلية:"; lblPlannedToDate.Text = "📐 المخطط حتى تاريخه:";
                lblPrevQty.Text = "⏮️ المنفذ السابق:"; lblTodayQty.Text = "📅 المنفذ اليوم:";
                lblCumulative.Text = "Σ التراكمي:";
                lblActualPct.Text = "📈 الفعلي %:"; lblPlannedPct.Text = "📊 المخطط %:"; lblDeviation.Text = "⚖️ الانحراف %:";
                lblResponsible.Text = "👨‍💼 المسؤول:"; lblStatus.Text = "🚦 حالة التقدم:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblCount.Text = "عدد السجلات"; lblAvgActual.Text = "متوسط الفعلي %"; lblAvgPlanned.Text = "متوسط المخطط %";
                lblBehind.Text = "متأخر عن المخطط"; lblCompleted.Text = "منجز بالكامل";
                // These headers are also the printed column titles in BtnPrint_Click.
                colCode.Header = "السجل"; colDate.Header = "التاريخ"; colProject.Header = "المشروع";
                colItemDesc.Header = "البند"; colLocation.Header = "الموقع"; colTotalQty.Header = "الكمية الكلية";
                colCumulative.Header = "التراكمي"; colActualPct.Header = "الفعلي %"; colPlannedPct.Header = "المخطط %";
                colDeviation.Header = "الانحراف %"; colStatus.Header = "الحالة";
                txtHint.Text = "💡 التراكمي والنسب والانحراف تُحسب تلقائياً من الكميات المدخلة";
            }
            else
            {
                // Any language other than 0 gets English text and left-to-right layout.
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Site Work Progress";
                txtPageSubtitle.Text = "Track executed quantities, progress percentages and deviation from plan";
                lblGridTitle.Text = "Work Progress Records";
                txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Record:"; lblProject.Text = "📁 Project *:"; lblDate.Text = "📅 Date:";
                lblActivity.Text = "🧩 Activity:"; lblLocation.Text = "📍 Location:"; lblItemDesc.Text = "📄 Item Description:";
                lblUnit.Text = "📏 Unit:"; lblNotes.Text = "📝 Notes:";
                lblTotalQty.Text = "📦 Total Qty:"; lblPlannedToDate.Text = "📐 Planned To Date:";
                lblPrevQty.Text = "⏮️ Previous Qty:"; lblTodayQty.Text = "📅 Today Qty:";
                lblCumulative.Text = "Σ Cumulative:";
                lblActualPct.Text = "📈 Actual %:"; lblPlannedPct.Text = "📊 Planned %:"; lblDeviation.Text = "⚖️ Deviation %:";
                lblResponsible.Text = "👨‍💼 Responsible:"; lblStatus.Text = "🚦 Progress Status:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblCount.Text = "Records"; lblAvgActual.Text = "Avg Actual %"; lblAvgPlanned.Text = "Avg Planned %";
                lblBehind.Text = "Behind Schedule"; lblCompleted.Text = "Completed";
                colCode.Header = "Record"; colDate.Header = "Date"; colProject.Header = "Project";
                colItemDesc.Header = "Item"; colLocation.Header = "Location"; colTotalQty.Header = "Total Qty";
                colCumulative.Header = "Cumulative"; colActualPct.Header = "Actual %"; colPlannedPct.Header = "Planned %";
                colDeviation.Header = "Deviation %"; colStatus.Header = "Status";
                txtHint.Text = "💡 Cumulative, percentages and deviation are auto-calculated from entered quantities";
            }
        }
    }
}
