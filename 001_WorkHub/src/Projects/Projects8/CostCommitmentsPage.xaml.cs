/*
 * Shows a page for recording purchase-order commitments against projects. It fills lookup combos
 * from the projects and cost_categories tables, loads filtered cost_commitments rows into an
 * observable collection bound to the grid, and edits one row at a time through a form. Selecting a
 * grid row copies its values into the form and stores its code in _editId. Saving issues an UPDATE
 * when _editId is set or a generated-code INSERT when it is empty, mirrors the change to the sync
 * service if one exists, then reloads the grid and resets the form. Remaining amount and delay
 * days are recomputed by two handlers that are also called directly before saving and after every
 * form fill, and printing copies the loaded rows into shared App report arrays for a preview
 * window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Work_Hub.Data;
using Work_Hub.Windows;

namespace Work_Hub.Projects.Projects8
{
    /// <summary>
    /// الالتزامات وأوامر الشراء (مشاريع المقاولات)
    /// يحجز الالتزامات قبل الصرف الفعلي ويتابع المتبقي والتأخير
    /// </summary>
    public partial class CostCommitmentsPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Table used by every SELECT, INSERT, UPDATE and sync call on this page, except the
        /// hidden-count query in LoadData, which names the table literally; renaming the table
        /// means changing both places.
        /// </summary>
        private const string TABLE_NAME = "cost_commitments";
        /// <summary>
        /// Feature key passed, together with the module name "projects", to every permission check,
        /// feature-gate check and attachment call on this page.
        /// </summary>
        private const string FEATURE = "cost_control";

        /// <summary>
        /// A value of 0 selects Arabic labels, right-to-left layout and the aname column in
        /// queries; any other value selects English and the ename column.
        /// </summary>
        private int _language = 0;
        private bool _isDarkMode = false;
        /// <summary>
        /// Item source of the grid. LoadData clears and refills it, and the dashboard, the
        /// hidden-row count and printing all read from it.
        /// </summary>
        private readonly ObservableCollection<CommitmentRow> _items = new ObservableCollection<CommitmentRow>();
        /// <summary>
        /// Code of the commitment being edited; an empty string means the form describes a new
        /// record. Save picks UPDATE or INSERT from it, delete returns early when it is empty, and
        /// attachments are opened for it.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Stays null when the connection string is empty or construction throws. Every sync call
        /// checks for null, so the page still saves locally without it.
        /// </summary>
        private Services.SyncService? _syncService;

        public CostCommitmentsPage()
        {
            InitializeComponent();
            // When access is denied the constructor returns at once, so combos, grid, date
            // handlers and form are never set up.
            if (!Services.PermissionGate.RequireAccess(this, "projects", FEATURE))
                return;
            // Button permissions are applied on Loaded, because the buttons must exist in the
            // visual tree first.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // The language is passed to CommitmentRow before LoadData creates any rows.
            CommitmentRow.SetLanguage(_language);

            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new Services.SyncService(App.dbConns);
            }
            catch { }

            // Order matters: the combos must be filled before LoadData reads
            // cmbFilterProject.SelectedValue and before BtnNew_Click selects index 0 on the
            // category and status combos.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;

            // تحديث حقل "أيام التأخير" تلقائياً عند تغيير تاريخ التوريد المتوقع أو الفعلي
            dpExpected.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(Dates_Changed), true);
            dpDelivery.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(Dates_Changed), true);

            // The default filter covers the 180 days up to and including today. Rows with no PO
            // date still show, as explained in LoadData.
            dpFrom.Text = DateTime.Today.AddDays(-180).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            LoadData();
            // Null sender and args are passed because BtnNew_Click never reads them; the form
            // starts in new-record mode.
            BtnNew_Click(null!, null!);
        }

        #region Combo Data

        /// <summary>
        /// Each lookup block has its own try, so a failed project query still leaves the categories
        /// and statuses filled. A failure leaves that combo empty and shows no message.
        /// </summary>
        private void LoadCombos()
        {
            string nameCol = _language == 0 ? "aname" : "ename";
            try
            {
                var projList = new List<KeyValuePair<string, string>>();
                // Projects are listed newest code first. The display name falls back to ename when
                // the current language column is null.
                var pdt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                foreach (DataRow dr in pdt.Rows)
                    projList.Add(new KeyValuePair<string, string>(dr["code"]?.ToString()?.Trim() ?? "", dr["code"]?.ToString()?.Trim() + " - " + dr["pname"]?.ToString()?.Trim()));
                // The form combo gets its own copy of the list. The filter combo gets a separate
                // list that starts with an empty-key "All" entry.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(projList);
                cmbProject.DisplayMemberPath = "Value";
                cmbProject.SelectedValuePath = "Key";

                // The empty key makes LoadData skip the project condition, so all projects are
                // loaded.
                var fpItems = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                fpItems.AddRange(projList);
                cmbFilterProject.ItemsSource = fpItems;
                cmbFilterProject.DisplayMemberPath = "Value";
                cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            try
            {
                // The empty-key first entry lets a commitment be saved without a category; an
                // empty string is then stored as category_code.
                var catList = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                // Only active, non-deleted categories are offered, in sort_order.
                var cdt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, ename) AS catname FROM cost_categories WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order");
                foreach (DataRow dr in cdt.Rows)
                    catList.Add(new KeyValuePair<string, string>(dr["code"]?.ToString()?.Trim() ?? "", dr["catname"]?.ToString()?.Trim() ?? ""));
                cmbCategory.ItemsSource = catList;
                cmbCategory.DisplayMemberPath = "Value";
                cmbCategory.SelectedValuePath = "Key";
                cmbCategory.SelectedIndex = 0;
            }
            catch { }

            BuildStatusCombo();
        }

        private void BuildStatusCombo()
        {
            // Keys are the values stored in po_status and compared in UpdateDashboard, for example
            // "Open". Only the displayed text changes with the language.
            var statusList = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Open", _language == 0 ? "مفتوح" : "Open"),
                new KeyValuePair<string, string>("Partial", _language == 0 ? "جزئي" : "Partial"),
                new KeyValuePair<string, string>("Closed", _language == 0 ? "مغلق" : "Closed"),
                new KeyValuePair<string, string>("Cancelled", _language == 0 ? "ملغي" : "Cancelled")
            };
            cmbStatus.ItemsSource = statusList;
            cmbStatus.DisplayMemberPath = "Value";
            cmbStatus.SelectedValuePath = "Key";
            cmbStatus.SelectedIndex = 0;
        }

        #endregion

        #region Data Loading

        private void BtnGenerate_Click(object sender, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Rebuilds _items from the database using the project filter and the date range, then
        /// refreshes the dashboard and the record count. A failure in the main query is shown in
        /// the status bar, and any rows added before the error stay in the grid.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // The project filter compares trimmed codes on both sides, matching the trimmed
                // keys built in LoadCombos.
                string filterProj = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";
                string where = "WHERE m.is_deleted=0";
                if (!string.IsNullOrEmpty(filterProj))
                    where += " AND LTRIM(RTRIM(m.project_code)) = N'" + DatabaseHelper.SafeString(filterProj) + "'";
                // where0 holds only the deleted and project conditions, captured before the date
                // bounds are added. It is used to count every matching commitment regardless of
                // date.
                string where0 = where;
                // Rows with a null po_date pass both bounds, so undated commitments always appear.
                // If the From or To text does not parse, that bound is dropped.
                if (DateTime.TryParse(dpFrom.Text, out var f)) where += $" AND (m.po_date IS NULL OR m.po_date >= '{f:yyyy-MM-dd}')";
                if (DateTime.TryParse(dpTo.Text, out var t)) where += $" AND (m.po_date IS NULL OR m.po_date <= '{t:yyyy-MM-dd}')";

                // LEFT JOINs keep commitments whose project or category row is missing; their
                // joined names come back null and load as empty strings. Both sides of each join
                // are trimmed so codes with padding still match.
                string sql = $@"
SELECT m.*, ISNULL(p.{nameCol}, p.ename) AS prj_name,
       ISNULL(c.{nameCol}, c.ename) AS cat_name
FROM {TABLE_NAME} m
LEFT JOIN projects p ON LTRIM(RTRIM(m.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN cost_categories c ON LTRIM(RTRIM(m.category_code)) = LTRIM(RTRIM(c.code))
{where} ORDER BY m.po_date DESC, m.Id DESC";

                foreach (DataRow row in DatabaseHelper.ExecuteQuery(sql).Rows)
                {
                    // Null money columns load as 0, null dates as null and a null delay as 0. Id
                    // is converted without a null check, so it must always be set.
                    _items.Add(new CommitmentRow
                    {
                        DbId = Convert.ToInt32(row["Id"]),
                        Code = row["code"]?.ToString()?.Trim() ?? "",
                        PoNumber = row["po_number"]?.ToString()?.Trim() ?? "",
                        PoDate = row["po_date"] != DBNull.Value ? Convert.ToDateTime(row["po_date"]) : (DateTime?)null,
                        ProjectCode = row["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = row["prj_name"]?.ToString()?.Trim() ?? "",
                        CostCode = row["cost_code"]?.ToString()?.Trim() ?? "",
                        CategoryCode = row["category_code"]?.ToString()?.Trim() ?? "",
                        CategoryName = row["cat_name"]?.ToString()?.Trim() ?? "",
                        Supplier = row["supplier"]?.ToString()?.Trim() ?? "",
                        ItemDesc = row["item_desc"]?.ToString()?.Trim() ?? "",
                        CommittedAmount = row["committed_amount"] != DBNull.Value ? Convert.ToDecimal(row["committed_amount"]) : 0,
                        ReceivedAmount = row["received_amount"] != DBNull.Value ? Convert.ToDecimal(row["received_amount"]) : 0,
                        InvoicedAmount = row["invoiced_amount"] != DBNull.Value ? Convert.ToDecimal(row["invoiced_amount"]) : 0,
                        RemainingAmount = row["remaining_amount"] != DBNull.Value ? Convert.ToDecimal(row["remaining_amount"]) : 0,
                        ExpectedDate = row["expected_date"] != DBNull.Value ? Convert.ToDateTime(row["expected_date"]) : (DateTime?)null,
                        DeliveryDate = row["delivery_date"] != DBNull.Value ? Convert.ToDateTime(row["delivery_date"]) : (DateTime?)null,
                        DelayDays = row["delay_days"] != DBNull.Value ? Convert.ToInt32(row["delay_days"]) : 0,
                        Status = row["po_status"]?.ToString()?.Trim() ?? "Open",
                        Notes = row["notes"]?.ToString()?.Trim() ?? ""
                    });
                }
                // The dashboard reflects only the loaded rows, so it follows the project and date
                // filters.
                UpdateDashboard();

                // تنبيه عند وجود أوامر خارج الفترة المختارة
                int hidden = 0;
                try
                {
                    // The query keeps the alias m so the m.-prefixed conditions in where0 still
                    // resolve.
                    int total = DatabaseHelper.ExecuteScalar<int>(
                        "SELECT COUNT(*) FROM cost_commitments m " + where0);
                    // Math.Max keeps the figure at 0 or above even if the table changed between
                    // the two queries. If the count fails, hidden stays 0 and no suffix is shown.
                    hidden = Math.Max(0, total - _items.Count);
                }
                catch { }
                // With 32 rows loaded and 8 hidden, the English text reads "32 POs · 8 outside the
                // selected range".
                txtRecordsCount.Text = (_language == 0 ? $"{_items.Count} أمر" : $"{_items.Count} POs")
                    + (hidden > 0 ? (_language == 0 ? $" · {hidden} خارج المدى المختار" : $" · {hidden} outside the selected range") : "");
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Totals are decimal sums formatted as N2 in the current culture. The open count matches
        /// status "Open" exactly, and the delayed count uses each row's stored delay_days, not a
        /// fresh calculation.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            txtTotalCommitted.Text = _items.Sum(x => x.CommittedAmount).ToString("N2");
            txtTotalInvoiced.Text = _items.Sum(x => x.InvoicedAmount).ToString("N2");
            txtOpenCount.Text = _items.Count(x => x.Status == "Open").ToString();
            txtDelayedCount.Text = _items.Count(x => x.DelayDays > 0).ToString();
        }

        #endregion

        #region Numbers / Calculation

        /// <summary>
        /// Parses a decimal leniently. Blank or null input gives 0. The invariant culture is tried
        /// first with NumberStyles.Any, so "1,250.50" gives 1250.50; the current culture is tried
        /// next, and text that fails both gives 0 instead of throwing.
        /// </summary>
        private static decimal Num(string? t)
        {
            string s = (t ?? "").Trim();
            if (string.IsNullOrEmpty(s)) return 0;
            if (decimal.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal d)) return d;
            return decimal.TryParse(s, out decimal d2) ? d2 : 0;
        }

        /// <summary>
        /// Applies the same lenient rule to integers and is used to read the delay field back: "12"
        /// gives 12, while "" or "abc" gives 0.
        /// </summary>
        private static int NumI(string? t)
        {
            string s = (t ?? "").Trim();
            if (string.IsNullOrEmpty(s)) return 0;
            if (int.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out int i)) return i;
            return int.TryParse(s, out int i2) ? i2 : 0;
        }

        /// <summary>
        /// Formats with a dot decimal separator in every culture. Amounts built into SQL text and
        /// written into the form boxes can then be read back by Num without change.
        /// </summary>
        private static string Inv(decimal d) => d.ToString(System.Globalization.CultureInfo.InvariantCulture);

        // المتبقي = المبلغ المحجوز - المفوتر
        private void Calc_Changed(object sender, TextChangedEventArgs e)
        {
            // Returns early if txtRemaining is not assigned yet, since TextChanged can fire while
            // the page is still being built. Example: committed 10000 and invoiced 2500 show
            // 7,500.00; the received amount does not affect the result.
            if (txtRemaining == null) return;
            try
            {
                decimal committed = Num(txtCommitted?.Text);
                decimal invoiced = Num(txtInvoiced?.Text);
                txtRemaining.Text = (committed - invoiced).ToString("N2");
            }
            catch { }
        }

        // أيام التأخير = (التوريد الفعلي أو اليوم) - التوريد المتوقع
        private void Dates_Changed(object sender, TextChangedEventArgs e)
        {
            // Same early return while the controls are unassigned. Example: expected on the 1st
            // and delivered on the 11th gives 10. Delivery on or before the expected date gives 0.
            // With no delivery date, the count runs from the expected date to today. An
            // unparseable expected date gives 0.
            if (txtDelay == null || dpExpected == null || dpDelivery == null) return;
            try
            {
                int delay = 0;
                bool hasExp = DateTime.TryParse(dpExpected.Text, out DateTime exp);
                bool hasDel = DateTime.TryParse(dpDelivery.Text, out DateTime del);
                if (hasExp)
                {
                    if (hasDel)
                    {
                        // Comparing .Date drops the time of day, so a part day never counts as a
                        // delay day.
                        if (del.Date > exp.Date) delay = (del.Date - exp.Date).Days;
                    }
                    else if (DateTime.Today > exp.Date)
                    {
                        delay = (DateTime.Today - exp.Date).Days;
                    }
                }
                // txtDelay holds the output of this calculation, and save reads it back through
                // NumI.
                txtDelay.Text = delay.ToString();
            }
            catch { }
        }

        #endregion

        #region CRUD

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Recomputing first means a record saved on a later day stores today's overdue count
            // even if no date was touched.
            Dates_Changed(null!, null!); // أيام التأخير المحسوبة قبل الحفظ
            bool isEdit = !string.IsNullOrEmpty(_editId);
            // Editing needs edit permission and creating needs add permission. The feature-gate
            // check below applies only to new records.
            if (isEdit ? !Services.PermissionGate.CanEditScreen("projects", FEATURE)
                       : !Services.PermissionGate.CanAddScreen("projects", FEATURE))
            {
                Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            if (!isEdit && !Services.FeatureGate.CanPerformAction(FEATURE, _language, out string fgMsg))
            {
                Tools.msgs.Show(fgMsg);
                return;
            }
            try
            {
                // Refreshes the displayed remaining amount. The stored value is recomputed below
                // from the same fields, not parsed from the N2 text.
                Calc_Changed(null!, null!);
                string projectCode = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                // The project is the only required field. An empty selection, including the -1
                // index set by BtnNew_Click, stops the save here.
                if (string.IsNullOrEmpty(projectCode)) { Tools.msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }
                // Text values pass through SafeString before being placed inside N'...' literals.
                // The sync payloads below use the raw trimmed text instead.
                string categoryCode = DatabaseHelper.SafeString(cmbCategory.SelectedValue?.ToString()?.Trim() ?? "");
                string status = DatabaseHelper.SafeString(cmbStatus.SelectedValue?.ToString()?.Trim() ?? "Open");
                string po = DatabaseHelper.SafeString(txtPoNumber.Text?.Trim() ?? "");
                string cost = DatabaseHelper.SafeString(txtCostCode.Text?.Trim() ?? "");
                string supp = DatabaseHelper.SafeString(txtSupplier.Text?.Trim() ?? "");
                string desc = DatabaseHelper.SafeString(txtItemDesc.Text?.Trim() ?? "");
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");

                decimal committed = Num(txtCommitted.Text);
                decimal received = Num(txtReceived.Text);
                decimal invoiced = Num(txtInvoiced.Text);
                // Example: committed 5000 and invoiced 1200 store remaining_amount 3800 regardless
                // of the received amount.
                decimal remaining = committed - invoiced;
                int delay = NumI(txtDelay.Text);

                // Each date is written as a quoted yyyy-MM-dd literal, or as the bare word NULL
                // when the text is blank or does not parse.
                string poDate = DateTime.TryParse(dpPoDate.Text, out var pd) ? $"'{pd:yyyy-MM-dd}'" : "NULL";
                string expDate = DateTime.TryParse(dpExpected.Text, out var ed) ? $"'{ed:yyyy-MM-dd}'" : "NULL";
                string delDate = DateTime.TryParse(dpDelivery.Text, out var dd) ? $"'{dd:yyyy-MM-dd}'" : "NULL";
                // نسخ نصية من التواريخ للمزامنة
                string poDateS = DateTime.TryParse(dpPoDate.Text, out var pdS) ? pdS.ToString("yyyy-MM-dd") : "";
                string expDateS = DateTime.TryParse(dpExpected.Text, out var edS) ? edS.ToString("yyyy-MM-dd") : "";
                string delDateS = DateTime.TryParse(dpDelivery.Text, out var ddS) ? ddS.ToString("yyyy-MM-dd") : "";

                if (isEdit)
                {
                    // The row is found by code, not by Id. Modifier and modified time are stamped,
                    // and the created fields stay unchanged.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET po_number=N'{po}', po_date={poDate},
                        project_code=N'{DatabaseHelper.SafeString(projectCode)}', cost_code=N'{cost}', category_code=N'{categoryCode}',
                        supplier=N'{supp}', item_desc=N'{desc}',
                        committed_amount={Inv(committed)}, received_amount={Inv(received)}, invoiced_amount={Inv(invoiced)},
                        remaining_amount={Inv(remaining)}, expected_date={expDate}, delivery_date={delDate},
                        delay_days={delay}, po_status=N'{status}', notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    if (_syncService != null)
                    {
                        // The sync payload carries the same values as the UPDATE, with dates as
                        // yyyy-MM-dd strings or empty strings. The same object is passed as both
                        // arguments to TrackUpdate.
                        var updated = new { code = _editId, po_number = txtPoNumber.Text?.Trim() ?? "", po_date = poDateS, project_code = projectCode, cost_code = txtCostCode.Text?.Trim() ?? "", category_code = cmbCategory.SelectedValue?.ToString()?.Trim() ?? "", supplier = txtSupplier.Text?.Trim() ?? "", item_desc = txtItemDesc.Text?.Trim() ?? "", committed_amount = committed, received_amount = received, invoiced_amount = invoiced, remaining_amount = remaining, expected_date = expDateS, delivery_date = delDateS, delay_days = delay, po_status = status, notes = txtNotes.Text?.Trim() ?? "" };
                        _syncService.TrackUpdate(TABLE_NAME, 0, updated, updated);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // GenerateSequentialCode receives the table, the code column, the "PO-"
                    // prefix, a width of 4 and the INSERT text, whose @code placeholder takes the
                    // generated code. The returned code is sent to sync and shown in the status
                    // message.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "PO-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, po_number, po_date, project_code, cost_code, category_code, supplier, item_desc,
                         committed_amount, received_amount, invoiced_amount, remaining_amount, expected_date, delivery_date,
                         delay_days, po_status, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{po}', {poDate}, N'{DatabaseHelper.SafeString(projectCode)}', N'{cost}', N'{categoryCode}', N'{supp}', N'{desc}',
                         {Inv(committed)}, {Inv(received)}, {Inv(invoiced)}, {Inv(remaining)}, {expDate}, {delDate},
                         {delay}, N'{status}', N'{notes}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    if (_syncService != null) _syncService.TrackInsert(TABLE_NAME, 0,
                        new { code = newCode, po_number = txtPoNumber.Text?.Trim() ?? "", po_date = poDateS, project_code = projectCode, cost_code = txtCostCode.Text?.Trim() ?? "", category_code = cmbCategory.SelectedValue?.ToString()?.Trim() ?? "", supplier = txtSupplier.Text?.Trim() ?? "", item_desc = txtItemDesc.Text?.Trim() ?? "", committed_amount = committed, received_amount = received, invoiced_amount = invoiced, remaining_amount = remaining, expected_date = expDateS, delivery_date = delDateS, delay_days = delay, po_status = status, notes = txtNotes.Text?.Trim() ?? "", is_deleted = false });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }
                // Reloading clears _items, which also clears the grid selection; the form is then
                // reset so the next save creates a new record.
                LoadData();
                BtnNew_Click(null!, null!);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Puts the form into new-record mode. Project is cleared, category and status go to their
        /// first entries ("None" and "Open"), amounts are set to 0, PO and expected dates to today,
        /// and delivery is left blank. The final two calls then show remaining 0.00 and delay 0.
        /// </summary>
        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // An index of -1 leaves SelectedValue null, which the save check rejects until a
            // project is chosen.
            cmbProject.SelectedIndex = -1;
            if (cmbCategory.Items.Count > 0) cmbCategory.SelectedIndex = 0;
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            txtPoNumber.Text = "";
            txtCostCode.Text = "";
            txtSupplier.Text = "";
            txtItemDesc.Text = "";
            txtNotes.Text = "";
            txtCommitted.Text = "0";
            txtReceived.Text = "0";
            txtInvoiced.Text = "0";
            dpPoDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            dpExpected.Text = DateTime.Today.ToString("yyyy-MM-dd");
            dpDelivery.Text = "";
            Calc_Changed(null!, null!);
            Dates_Changed(null!, null!);
            cmbProject.Focus();
        }

        /// <summary>
        /// Attachments are keyed by the entity name "Commitment" and the current _editId, which is
        /// empty while the form describes a new record.
        /// </summary>
        private void BtnAttach_Click(object sender, RoutedEventArgs e)
        {
            AttachmentsWindow.ShowFor(this, "Commitment", _editId, "", _language, _isDarkMode, "projects", FEATURE);
        }

        /// <summary>
        /// Soft delete: setting is_deleted=1 hides the row from LoadData and from the hidden count,
        /// but leaves it in the table.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_editId == "") return;
            if (!Services.PermissionGate.CanDeleteScreen("projects", FEATURE))
            {
                Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            // Answering no leaves both the database and the form unchanged.
            if (!Tools.msk_ask.Show(_language == 0 ? "هل تريد حذف أمر الشراء؟" : "Delete this purchase order?"))
                return;
            try
            {
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null)
                {
                    var deleted = new { code = _editId, is_deleted = true };
                    // The delete reaches sync as an update carrying only the code and is_deleted.
                    _syncService.TrackUpdate(TABLE_NAME, 0, deleted, deleted);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null!, null!);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected row into the form and makes it the edit target. A null selection,
        /// such as after a reload, does nothing, so the form keeps its values.
        /// </summary>
        private void DgData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is CommitmentRow row)
            {
                _editId = row.Code;
                txtCode.Text = row.Code;
                // Setting SelectedValue matches the trimmed code keys built in LoadCombos.
                cmbProject.SelectedValue = row.ProjectCode;
                cmbCategory.SelectedValue = row.CategoryCode;
                cmbStatus.SelectedValue = row.Status;
                txtPoNumber.Text = row.PoNumber;
                txtCostCode.Text = row.CostCode;
                txtSupplier.Text = row.Supplier;
                txtItemDesc.Text = row.ItemDesc;
                txtNotes.Text = row.Notes;
                // Amounts are written with Inv so that Num reads them back exactly in any culture.
                txtCommitted.Text = Inv(row.CommittedAmount);
                txtReceived.Text = Inv(row.ReceivedAmount);
                txtInvoiced.Text = Inv(row.InvoicedAmount);
                dpPoDate.Text = row.PoDate?.ToString("yyyy-MM-dd") ?? "";
                dpExpected.Text = row.ExpectedDate?.ToString("yyyy-MM-dd") ?? "";
                dpDelivery.Text = row.DeliveryDate?.ToString("yyyy-MM-dd") ?? "";
                Calc_Changed(null!, null!);
                // The delay is recalculated from the dates and today, so the form can show a
                // larger value than the DelayDays stored in the grid row.
                Dates_Changed(null!, null!);
            }
        }

        #endregion

        #region Print & Status

        /// <summary>
        /// Fills the App-wide report globals that the preview window reads. It needs at least one
        /// loaded row and reports only what the current filter has loaded.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblTotalCommitted.Text}: {txtTotalCommitted.Text} | {lblTotalInvoiced.Text}: {txtTotalInvoiced.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Resets the shared layout arrays to fixed starting values, so nothing from a
                // previously printed report carries over before the nine columns here are defined.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";
                // Relative widths for the nine printed columns; project and supplier get the
                // widest share.
                App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 5;
                App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 3;
                // Headers are read from the grid columns, so printed headings follow the language
                // set in ApplyLanguage.
                App.rep_cols[1] = colPoNumber.Header?.ToString() ?? "";
                App.rep_cols[2] = colPoDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colProject.Header?.ToString() ?? "";
                App.rep_cols[4] = colSupplier.Header?.ToString() ?? "";
                App.rep_cols[5] = colCommitted.Header?.ToString() ?? "";
                App.rep_cols[6] = colInvoiced.Header?.ToString() ?? "";
                App.rep_cols[7] = colRemaining.Header?.ToString() ?? "";
                App.rep_cols[8] = colDelay.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";

                // Every data array is reallocated with one slot more than the row count. Only the
                // first _items.Count entries are filled, and the rest stay null.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n];
                App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n]; App.data10 = new string[n];
                App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
                App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n];
                App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n];
                App.datasignature9 = new string[n]; App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
                App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n];
                App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n]; App.datalast10 = new string[n];
                App.datalast11 = new string[n]; App.datalast12 = new string[n]; App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n];
                App.data_Fore_color = new System.Drawing.Color[n];

                // The order of data1 to data9 must match rep_cols 1 to 9 above. The delay is
                // printed as a plain integer and the other columns use the row's display
                // properties.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].PoNumber;
                    App.data2[i] = _items[i].PoDateDisplay;
                    App.data3[i] = _items[i].ProjectName;
                    App.data4[i] = _items[i].Supplier;
                    App.data5[i] = _items[i].CommittedDisplay;
                    App.data6[i] = _items[i].InvoicedDisplay;
                    App.data7[i] = _items[i].RemainingDisplay;
                    App.data8[i] = _items[i].DelayDays.ToString();
                    App.data9[i] = _items[i].StatusDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview closes.
                var previewWindow = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                previewWindow.ApplyTheme(_isDarkMode);
                previewWindow.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Hides the page without unloading it, so the loaded data and the form state remain.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Hidden;

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
            => ProjectsHelp.Show(this, "CostCommitmentsPage", _language);

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the desktop window the page is closed through that window; otherwise a
            // hosting ContentControl detaches it by clearing its content.
            if (Window.GetWindow(this) is desktop dw) dw.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Toast failures are swallowed, so the status bar text and indicator always update. The
        /// indicator fill is one of two fixed colours chosen by ok.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatusBar.Text = msg;
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        #endregion

        #region Theme & Language

        /// <summary>
        /// Swaps the page's named brush resources between two fixed palettes and records the mode
        /// for later attachment and preview windows. The grid items are then refreshed so existing
        /// rows pick up the new brushes.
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
                Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = System.Windows.Media.Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Creates a new brush from a hex string on each call.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new System.Windows.Media.SolidColorBrush(
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the flow direction and the fixed texts and column headers. Combo entries and the
        /// record count also depend on _language but are built in LoadCombos and LoadData, so a
        /// language change needs those rebuilt too.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;

                txtPageTitle.Text = "الالتزامات وأوامر الشراء";
                txtPageSubtitle.Text = "متابعة أوامر الشراء والمبالغ المفوترة والمتبقية وأيام التأخير";
                lblGridTitle.Text = "أوامر الشراء";
                txtStatusBar.Text = "جاهز";

                lblFilterProject.Text = "📁 المشروع:";
                lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "تحميل";

                lblCode.Text = "🔢 الالتزام:";
                lblProject.Text = "📁 المشروع *:";
                lblPoNumber.Text = "🧾 رقم الأمر:";
                lblPoDate.Text = "📅 تاريخ الأمر:";
                lblCostCode.Text = "🏷️ كود التكلفة:";
                lblCategory.Text = "📂 الفئة:";
                lblSupplier.Text = "🏢 المورد:";
                lblItemDesc.Text = "📝 وصف البند:";
                lblCommitted.Text = "📦 قيمة الالتزام:";
                lblReceived.Text = "📥 المستلم:";
                lblInvoiced.Text = "🧾 المفوتر:";
                lblRemaining.Text = "🧮 المتبقي:";
                lblExpected.Text = "📅 التوريد المتوقع:";
                lblDelivery.Text = "🚚 التوريد الفعلي:";
                lblDelay.Text = "⏱️ أيام التأخير:";
                lblStatus.Text = "🚦 حالة الأمر:";
                lblNotes.Text = "🗒️ ملاحظات:";

                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtAttachBtn.Text = "مرفقات";
                lblCount.Text = "عدد أوامر الشراء";
                lblTotalCommitted.Text = "إجمالي الالتزامات";
                lblTotalInvoiced.Text = "إجمالي المفوتر";
                lblOpenCount.Text = "أوامر مفتوحة";
                lblDelayedCount.Text = "أوامر متأخرة";

                colPoNumber.Header = "رقم الأمر";
                colPoDate.Header = "تاريخ الأمر";
                colProject.Header = "المشروع";
                colSupplier.Header = "المورد";
                colDesc.Header = "وصف البند";
                colCommitted.Header = "الالتزام";
                colInvoiced.Header = "المفوتر";
                colRemaining.Header = "المتبقي";
                colDelay.Header = "أيام التأخير";
                colStatus.Header = "الحالة";

                txtHint.Text = "💡 الالتزام يحجز الميزانية قبل الصرف — المتبقي وأيام التأخير تُحسب تلقائياً";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;

                txtPageTitle.Text = "Commitments & Purchase Orders";
                txtPageSubtitle.Text = "Track purchase orders, invoiced and remaining amounts and delay days";
                lblGridTitle.Text = "Purchase Orders";
                txtStatusBar.Text = "Ready";

                lblFilterProject.Text = "📁 Project:";
                lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:"; txtGenerateBtn.Text = "Load";

                lblCode.Text = "🔢 Commitment:";
                lblProject.Text = "📁 Project *:";
                lblPoNumber.Text = "🧾 PO Number:";
                lblPoDate.Text = "📅 PO Date:";
                lblCostCode.Text = "🏷️ Cost Code:";
                lblCategory.Text = "📂 Category:";
                lblSupplier.Text = "🏢 Supplier:";
                lblItemDesc.Text = "📝 Item Description:";
                lblCommitted.Text = "📦 Committed:";
                lblReceived.Text = "📥 Received:";
                lblInvoiced.Text = "🧾 Invoiced:";
                lblRemaining.Text = "🧮 Remaining:";
                lblExpected.Text = "📅 Expected Date:";
                lblDelivery.Text = "🚚 Delivery Date:";
                lblDelay.Text = "⏱️ Delay Days:";
                lblStatus.Text = "🚦 PO Status:";
                lblNotes.Text = "🗒️ Notes:";

                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtAttachBtn.Text = "Attachments";
                lblCount.Text = "Purchase Orders";
                lblTotalCommitted.Text = "Total Committed";
                lblTotalInvoiced.Text = "Total Invoiced";
                lblOpenCount.Text = "Open POs";
                lblDelayedCount.Text = "Delayed POs";

                colPoNumber.Header = "PO Number";
                colPoDate.Header = "PO Date";
                colProject.Header = "Project";
                colSupplier.Header = "Supplier";
                colDesc.Header = "Item Description";
                colCommitted.Header = "Committed";
                colInvoiced.Header = "Invoiced";
                colRemaining.Header = "Remaining";
                colDelay.Header = "Delay Days";
                colStatus.Header = "Status";

                txtHint.Text = "💡 A commitment reserves budget before spending — remaining and delay days are computed automatically";
            }
        }

        #endregion
    }
}
