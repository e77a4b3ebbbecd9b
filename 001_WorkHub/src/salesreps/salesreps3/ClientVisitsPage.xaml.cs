/*
 * Lists, creates, edits and soft-deletes client visit records in the `client_visits` table, and
 * shows a read-only notebook of follow-up items for the selected visit. The constructor sets the
 * order of work. `DetectFollowupSchema` runs first because its two flags decide which optional
 * columns `LoadData` selects and `BtnSave_Click` writes, and the combo loaders run before
 * `LoadData` because the query reads its filters from those combos. `_editId` is the shared state
 * that ties the form together: a grid selection sets it, `BtnSave_Click` updates when it is set
 * and inserts when it is empty, and `LoadData` and `BtnNew_Click` clear it. Every write is
 * mirrored to `SyncService` when one exists, and `LiveRefresh` reloads the list when watched
 * tables change, unless an edit is under way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.salesreps.salesreps3
{
    public partial class ClientVisitsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table name used in every visit query, in the `LiveRefresh` watch list and as the table
        /// passed to sync tracking.
        /// </summary>
        private const string TABLE_NAME = "client_visits";
        /// <summary>
        /// 0 selects Arabic labels and the Arabic name columns in SQL; any other value selects
        /// English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private SyncService _syncService;
        /// <summary>
        /// Rows shown in `dgData`. `LoadData` clears and refills it in place, and
        /// `UpdateDashboard`, the delete check and printing all read from it.
        /// </summary>
        private ObservableCollection<ClientVisitItem> _items = new();
        /// <summary>
        /// Code of the visit loaded into the form. An empty string means the next save inserts a
        /// new visit, and a non-empty one means it updates that code.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Notebook items of the selected visit. They are only displayed here and are never written
        /// back from this page.
        /// </summary>
        private ObservableCollection<VisitFollowupItem> _followups = new();

        public ClientVisitsPage()
        {
            // Must run first so the named controls exist before permissions, text and data are
            // applied to them.
            InitializeComponent();
            // When access is denied the constructor stops here, so no combos, data, sync service
            // or live refresh are set up.
            if (!Services.PermissionGate.RequireAccess(this, "salesreps", true)) return;
            // Button permissions are applied on `Loaded` because the buttons must be in the visual
            // tree to be found.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "salesreps");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            ClientVisitItem.SetLanguage(_language);

            // The sync service is created only when a connection string is configured. If its
            // construction throws, `_syncService` stays null, and every later tracking call checks
            // for null, so saves then reach the database only.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }

            // The default filter runs from the first day of the current month through today. For
            // example, opening the page on the 17th lists visits from the 1st to the 17th.
            dpDateFrom.Text = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("yyyy-MM-dd");
            dpDateTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            dpVisitDate.Text = DateTime.Today.ToString("yyyy-MM-dd");

            // Must precede `LoadData`, which reads `_hasFollowupCols` and `_hasFollowupsTable` to
            // shape its SELECT.
            DetectFollowupSchema();
            LoadCombos();
            LoadSubsidiaries();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // The collections are bound once here. Later loads mutate them in place instead of
            // reassigning `ItemsSource`.
            dgData.ItemsSource = _items;
            dgFollowups.ItemsSource = _followups;
            LoadData();

            // Watches the visits table plus the task and follow-up tables, since `tasks_count` and
            // the follow-up counts in the list come from those two.
            _live = new LiveRefresh(Dispatcher, OnSyncArrived, new[] { TABLE_NAME, "visit_tasks", "visit_followups" });
            // Disposing on `Unloaded` and nulling the field stops refresh callbacks for a page
            // that is no longer shown.
            Unloaded += (s, e) =>
            {
                _live?.Dispose();
                _live = null;
            };
        }

        // ─── Subsidiary filter (company-specific data) ─────────────────
        private bool _hasSub;

        /// <summary>
        /// Fills the company filter from `SubsidiaryFilter.Load`. The returned `hassub` flag later
        /// decides whether `LoadData` adds the subsidiary join, column and WHERE clause, while
        /// `showAll` only decides whether the filter and its column are visible.
        /// </summary>
        private void LoadSubsidiaries()
        {
            var (subs, showAll, hassub) = Work_Hub.Services.SubsidiaryFilter.Load(_language);
            _hasSub = hassub;
            cmbSubsidiary.ItemsSource = subs;
            cmbSubsidiary.DisplayMemberPath = "Name";
            cmbSubsidiary.SelectedValuePath = "Id";
            // Index 0 becomes the default filter value, which `LoadData` reads through
            // `SelectedValue`.
            cmbSubsidiary.SelectedIndex = 0;
            var vis = showAll ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis;
            cmbSubsidiary.Visibility = vis;
            if (colSubsidiary != null) colSubsidiary.Visibility = vis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        private void LoadCombos()
        {
            // Picks the name column for the UI language. The query's ISNULL falls back to the
            // English name when that column is null.
            string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
            try
            {
                var empDt = DatabaseHelper.ExecuteQuery($@"
                    SELECT sr.emp_code, ISNULL(e.{nameCol}, e.full_name_en) AS ename
                    FROM sales_reps sr
                    LEFT JOIN employees e ON sr.emp_code = e.emp_code
                    WHERE sr.is_active=1 AND sr.is_deleted=0
                    ORDER BY sr.emp_code");
                // The filter list starts with an entry whose key is empty. `LoadData` treats an
                // empty key as no rep filter, so selecting it lists all reps.
                var allReps = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                // The form's rep list has the same entries without the "All" item, because a saved
                // visit needs a real rep.
                var empList = new List<KeyValuePair<string, string>>();
                foreach (DataRow row in empDt.Rows)
                {
                    var code = row["emp_code"]?.ToString()?.Trim() ?? "";
                    // Shown as "code - name", for example "E012 - Sara"; a rep with no employee
                    // row shows just "E012 - ".
                    var display = code + " - " + row["ename"]?.ToString()?.Trim();
                    allReps.Add(new KeyValuePair<string, string>(code, display));
                    empList.Add(new KeyValuePair<string, string>(code, display));
                }
                cmbFilterRep.ItemsSource = allReps;
                cmbFilterRep.DisplayMemberPath = "Value";
                cmbFilterRep.SelectedValuePath = "Key";
                cmbFilterRep.SelectedIndex = 0;

                cmbRep.ItemsSource = empList;
                cmbRep.DisplayMemberPath = "Value";
                cmbRep.SelectedValuePath = "Key";
                if (empList.Count > 0) cmbRep.SelectedIndex = 0;
            }
            catch { }

            try
            {
                var vtList = new List<KeyValuePair<string, string>>();
                // The same localized column serves as both the display text and the sort key.
                string nv = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nv} AS tname FROM visit_types WHERE is_active=1 AND is_deleted=0 ORDER BY {nv}");
                foreach (DataRow row in dt.Rows)
                    vtList.Add(new KeyValuePair<string, string>(row["code"]?.ToString()?.Trim() ?? "", row["tname"]?.ToString()?.Trim() ?? ""));
                cmbVisitType.ItemsSource = vtList;
                cmbVisitType.DisplayMemberPath = "Value";
                cmbVisitType.SelectedValuePath = "Key";
                if (vtList.Count > 0) cmbVisitType.SelectedIndex = 0;
            }
            catch { }

            // Keys are the values stored in `visit_status` and compared in `UpdateDashboard` and
            // `BtnSave_Click`; the values are display text only.
            var statusList = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Planned", _language == 0 ? "📋 مخططة" : "📋 Planned"),
                new KeyValuePair<string, string>("InProgress", _language == 0 ? "🔄 جارية" : "🔄 In Progress"),
                new KeyValuePair<string, string>("Completed", _language == 0 ? "✅ مكتملة" : "✅ Completed"),
                new KeyValuePair<string, string>("Cancelled", _language == 0 ? "❌ ملغية" : "❌ Cancelled")
            };
            cmbVisitStatus.ItemsSource = statusList;
            cmbVisitStatus.DisplayMemberPath = "Value";
            cmbVisitStatus.SelectedValuePath = "Key";
            cmbVisitStatus.SelectedIndex = 0;

            // مراحل الصفقة
            var stageList = System.Linq.Enumerable
                .Select(ClientVisitItem.StageCodes,
                    c => new KeyValuePair<string, string>(c, ClientVisitItem.StageName(c, _language))).ToList();
            cmbDealStage.ItemsSource = stageList;
            cmbDealStage.DisplayMemberPath = "Value";
            cmbDealStage.SelectedValuePath = "Key";
            cmbDealStage.SelectedIndex = 0;

            // Runs after the rep combo has its selection, so the client list is narrowed to that
            // rep.
            LoadClients();
        }

        private void CmbRep_SelectionChanged(object s, SelectionChangedEventArgs e) => LoadClients();

        /// <summary>
        /// Rebuilds the client combo for the rep selected in the form. With no rep, every
        /// non-deleted client is listed. Because `ItemsSource` is replaced, any earlier client
        /// selection is lost, which is why `DgData_SelectionChanged` picks the client again after
        /// calling this.
        /// </summary>
        private void LoadClients()
        {
            var repId = cmbRep.SelectedValue?.ToString()?.Trim() ?? "";
            try
            {
                var cl = new List<KeyValuePair<string, string>>();
                string nc = _language == 0 ? "client_name_ar" : "client_name_en";
                string sql = $"SELECT code, ISNULL({nc}, client_name_ar) AS cname FROM rep_clients WHERE is_deleted=0";
                // The rep code is passed through `SafeString` before it goes into the string
                // literal.
                if (!string.IsNullOrEmpty(repId)) sql += $" AND rep_id = N'{DatabaseHelper.SafeString(repId)}'";
                sql += " ORDER BY cname";
                var dt = DatabaseHelper.ExecuteQuery(sql);
                foreach (DataRow row in dt.Rows)
                    cl.Add(new KeyValuePair<string, string>(row["code"]?.ToString()?.Trim() ?? "", row["cname"]?.ToString()?.Trim() ?? ""));
                cmbClient.ItemsSource = cl;
                cmbClient.DisplayMemberPath = "Value";
                cmbClient.SelectedValuePath = "Key";
                // An empty list leaves no client selected, and `BtnSave_Click` then refuses to
                // save.
                if (cl.Count > 0) cmbClient.SelectedIndex = 0;
            }
            catch { }
        }

        private void BtnLoad_Click(object s, RoutedEventArgs e) => LoadData();

        // ─── Follow-up schema detection ────────────────────────────────
        // حقول المتابعة اختيارية؛ الدالة تفحص ما إذا كانت الحقول والجدول
        // الناقل موجودين فعلاً، وإلا تبقى الصفحة بسلوكها القديم.
        private bool _hasFollowupCols;      // حقول المتابعة على client_visits
        private bool _hasFollowupsTable;    // جدول visit_followups
        private LiveRefresh _live;

        /// <summary>حدث مزامنة وصل → حدّث الشاشة لحظياً.</summary>
        private void OnSyncArrived(int rows, string tables)
        {
            int beforeCount = _items.Count;

            // While a visit is being edited the list is not reloaded, because `LoadData` clears
            // `_editId`. A reload mid-edit would turn the next Save into an insert of a new visit.
            if (!string.IsNullOrEmpty(_editId))
            {
                UpdateStatus(_language == 0
                    ? $"وردت بيانات جديدة ({tables}) — عدد السجلات: {rows}. اضغط «بحث» بعد إنهاء التعديل"
                    : $"New data arrived ({tables}) — {rows} record(s). Press Search when you finish editing", true);
                return;
            }

            LoadData();
            // Net change in visible rows, not the number of rows that arrived. For example, 40
            // rows before and 42 after gives 2. Updates to rows already shown, or rows outside the
            // date range or filters, give 0 or less, which selects the "unchanged" message.
            int shown = _items.Count - beforeCount;
            UpdateStatus(_language == 0
                    ? shown > 0
                        ? $"تم التحديث ({tables}) — عدد السجلات الواردة: {rows}، الظاهر منها فى القائمة: {shown}"
                        : $"تم التحديث ({tables}) — عدد السجلات الواردة: {rows}، ولم يتغيّر المعروض. راجع المدى الزمنى والفلاتر."
                    : shown > 0
                        ? $"Refreshed ({tables}) — {rows} record(s) arrived, {shown} now visible"
                        : $"Refreshed ({tables}) — {rows} record(s) arrived, list unchanged. Check the date range and filters.", true);
        }

        /// <summary>
        /// `COL_LENGTH` on `deal_stage` stands in for the whole set of follow-up columns, and
        /// `OBJECT_ID(...,'U')` checks for a user table named `visit_followups`.
        /// </summary>
        private void DetectFollowupSchema()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    @"SELECT
                        CASE WHEN COL_LENGTH('client_visits','deal_stage') IS NULL THEN 0 ELSE 1 END AS has_cols,
                        CASE WHEN OBJECT_ID('visit_followups','U') IS NULL THEN 0 ELSE 1 END AS has_tbl");
                if (dt.Rows.Count > 0)
                {
                    _hasFollowupCols = Convert.ToInt32(dt.Rows[0]["has_cols"]) == 1;
                    _hasFollowupsTable = Convert.ToInt32(dt.Rows[0]["has_tbl"]) == 1;
                }
            }
            catch
            {
                _hasFollowupCols = false;
                _hasFollowupsTable = false;
            }
        }

        /// <summary>
        /// Clears the list and `_editId`, then builds one query from the date range, rep and
        /// company filters and the detected schema. Each row becomes a `ClientVisitItem`, after
        /// which the counters and status are refreshed. Errors only show in the status bar, leaving
        /// the list empty.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            _editId = "";
            try
            {
                // An unreadable From date falls back to one month before today, and an unreadable
                // To date falls back to today.
                string from = DateTime.TryParse(dpDateFrom.Text, out var df) ? df.ToString("yyyy-MM-dd") : DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd");
                string to = DateTime.TryParse(dpDateTo.Text, out var dt) ? dt.ToString("yyyy-MM-dd") : DateTime.Today.ToString("yyyy-MM-dd");
                var repFil = cmbFilterRep.SelectedValue?.ToString()?.Trim() ?? "";
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string clientCol = _language == 0 ? "client_name_ar" : "client_name_en";
                string vtCol = _language == 0 ? "aname" : "ename";
                var subVal = cmbSubsidiary.SelectedValue as string ?? "";
                // Each fragment starts with " AND" so it can be appended directly after the fixed
                // WHERE conditions.
                string filter = string.IsNullOrEmpty(repFil) ? "" : $" AND cv.rep_id = N'{DatabaseHelper.SafeString(repFil)}'";
                // "e" is the alias of the `employees` join, so the company filter applies through
                // the rep's employee row.
                filter += Work_Hub.Services.SubsidiaryFilter.Where(subVal, _hasSub, "e");

                // حقول المتابعة تُدرج في SELECT فقط إن كانت موجودة في قاعدة البيانات.
                string followupCols = _hasFollowupCols ?
                    ", cv.planned_time, cv.outcome, cv.next_step, cv.next_action_date, cv.deal_stage, cv.expected_amount, cv.reminder_at" : "";
                // `fu_total` counts non-deleted notebook items per visit, and `fu_open` counts
                // those that are also not done. For example, 5 items with 3 done give 5 and 2.
                string followupAgg = _hasFollowupsTable ?
                    ", (SELECT COUNT(*) FROM visit_followups f WHERE f.visit_id = cv.code AND ISNULL(f.is_deleted,0) = 0) AS fu_total\n                        , (SELECT COUNT(*) FROM visit_followups f WHERE f.visit_id = cv.code AND ISNULL(f.is_deleted,0) = 0 AND ISNULL(f.is_done,0) = 0) AS fu_open" : "";

                // The upper bound adds 23:59:59, so visits stamped with a time on the To day are
                // still included. Results are ordered newest date first, then latest check-in.
                var dt2 = DatabaseHelper.ExecuteQuery($@"
                    SELECT cv.Id, cv.code, cv.rep_id, cv.client_id, cv.visit_type_id, cv.visit_date,
                           cv.check_in_time, cv.check_out_time, cv.duration_minutes, cv.visit_status, cv.notes,
                           ISNULL(e.{nameCol}, e.full_name_en)         AS rep_name,
                           ISNULL(rc.{clientCol}, rc.client_name_ar)     AS client_name,
                           ISNULL(vt.{vtCol}, '')                        AS visit_type_name,
                           (SELECT COUNT(*) FROM visit_tasks vtt WHERE vtt.visit_id = cv.code AND ISNULL(vtt.is_deleted,0) = 0) AS tasks_count
                           {followupCols}{followupAgg}
                           {Work_Hub.Services.SubsidiaryFilter.Select(_hasSub, _language == 0 ? "aname" : "ename")}
                    FROM {TABLE_NAME} cv
                    LEFT JOIN employees   e  ON cv.rep_id         = e.emp_code
                    LEFT JOIN rep_clients rc  ON cv.client_id     = rc.code
                    LEFT JOIN visit_types vt  ON cv.visit_type_id = vt.code
                    {Work_Hub.Services.SubsidiaryFilter.Join(_hasSub)}
                    WHERE cv.visit_date BETWEEN '{from}' AND '{to} 23:59:59'
                      AND cv.is_deleted = 0
                    {filter}
                    ORDER BY cv.visit_date DESC, cv.check_in_time DESC");

                // Optional fields are read only when their column is present, and otherwise get
                // empty or null defaults, so the same mapping works with either schema. The direct
                // `TimeSpan?` casts rely on the check-in, check-out and planned time columns
                // coming back as SQL time values.
                foreach (DataRow row2 in dt2.Rows)
                {
                    _items.Add(new ClientVisitItem
                    {
                        DbId = Convert.ToInt32(row2["Id"]),
                        Code = row2["code"]?.ToString()?.Trim() ?? "",
                        RepId = row2["rep_id"]?.ToString()?.Trim() ?? "",
                        RepName = row2["rep_name"]?.ToString()?.Trim() ?? "",
                        ClientId = row2["client_id"]?.ToString()?.Trim() ?? "",
                        ClientName = row2["client_name"]?.ToString()?.Trim() ?? "",
                        VisitTypeId = row2["visit_type_id"]?.ToString()?.Trim() ?? "",
                        VisitTypeName = row2["visit_type_name"]?.ToString()?.Trim() ?? "",
                        SubsidiaryName = dt2.Columns.Contains("subsidiary_name") ? row2["subsidiary_name"]?.ToString()?.Trim() ?? "" : "",
                        VisitDate = Convert.ToDateTime(row2["visit_date"]),
                        CheckIn = row2["check_in_time"] == DBNull.Value ? null : (TimeSpan?)row2["check_in_time"],
                        CheckOut = row2["check_out_time"] == DBNull.Value ? null : (TimeSpan?)row2["check_out_time"],
                        DurationMinutes = row2["duration_minutes"] != DBNull.Value ? Convert.ToInt32(row2["duration_minutes"]) : 0,
                        TasksCount = Convert.ToInt32(row2["tasks_count"]),
                        VisitStatus = row2["visit_status"]?.ToString()?.Trim() ?? "Planned",
                        Notes = row2["notes"]?.ToString()?.Trim() ?? "",
                        PlannedTime = dt2.Columns.Contains("planned_time") && row2["planned_time"] != DBNull.Value ? (TimeSpan?)row2["planned_time"] : null,
                        Outcome = dt2.Columns.Contains("outcome") ? row2["outcome"]?.ToString()?.Trim() ?? "" : "",
                        NextStep = dt2.Columns.Contains("next_step") ? row2["next_step"]?.ToString()?.Trim() ?? "" : "",
                        NextActionDate = dt2.Columns.Contains("next_action_date") && row2["next_action_date"] != DBNull.Value ? Convert.ToDateTime(row2["next_action_date"]) : null,
                        DealStage = dt2.Columns.Contains("deal_stage") ? row2["deal_stage"]?.ToString()?.Trim() ?? "" : "",
                        ExpectedAmount = dt2.Columns.Contains("expected_amount") && row2["expected_amount"] != DBNull.Value ? Convert.ToDecimal(row2["expected_amount"]) : null,
                        ReminderAt = dt2.Columns.Contains("reminder_at") && row2["reminder_at"] != DBNull.Value ? Convert.ToDateTime(row2["reminder_at"]) : null,
                        FollowupsTotal = dt2.Columns.Contains("fu_total") ? Convert.ToInt32(row2["fu_total"]) : 0,
                        FollowupsOpen  = dt2.Columns.Contains("fu_open")  ? Convert.ToInt32(row2["fu_open"])  : 0
                    });
                }

                // The grid selection is gone after a reload, so the notebook for the previous
                // visit is cleared too.
                _followups.Clear();
                txtFollowupsCount.Text = "";
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} زيارة" : $"{_items.Count} visits";
                UpdateStatus(_language == 0 ? "تم التحميل" : "Loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Counts by the stored status keys; Planned visits have no counter of their own. The
        /// average covers only visits with a positive duration. For example, 30, 45 and 0 minutes
        /// average 37.5, and `Math.Round`'s default to-even rounding shows 38.
        /// </summary>
        private void UpdateDashboard()
        {
            txtTotalVisits.Text = _items.Count.ToString();
            txtCompleted.Text = _items.Count(x => x.VisitStatus == "Completed").ToString();
            txtInProgress.Text = _items.Count(x => x.VisitStatus == "InProgress").ToString();
            txtCancelled.Text = _items.Count(x => x.VisitStatus == "Cancelled").ToString();
            var comp = _items.Where(x => x.DurationMinutes > 0).ToList();
            txtAvgDuration.Text = comp.Count > 0 ? Math.Round(comp.Average(x => x.DurationMinutes), 0).ToString() : "0";
        }

        /// <summary>
        /// Turns a SQL literal built below back into a plain value. "NULL" or empty gives "", and
        /// the N prefix and every apostrophe are stripped: "'09:30:00'" becomes "09:30:00" and
        /// "N'Won'" becomes "Won".
        /// </summary>
        private static string CleanStr(string val)
        {
            if (string.IsNullOrEmpty(val) || val == "NULL") return "";
            return val.Replace("N'", "").Replace("'", "").Trim();
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // An edit needs the edit permission and a new visit needs the add permission, both
            // checked for the "salesreps" module.
            if (!string.IsNullOrEmpty(_editId) ? !Work_Hub.Services.PermissionGate.CanEdit("salesreps") : !Work_Hub.Services.PermissionGate.CanAdd("salesreps")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                var repId = cmbRep.SelectedValue?.ToString()?.Trim() ?? "";
                var clientId = cmbClient.SelectedValue?.ToString()?.Trim() ?? "";
                if (string.IsNullOrEmpty(repId) || string.IsNullOrEmpty(clientId))
                { msgs.Show(_language == 0 ? "يرجى اختيار المندوب والعميل" : "Select rep and client"); return; }

                var visitType = cmbVisitType.SelectedValue?.ToString()?.Trim() ?? "";
                // Held as a SQL literal or "NULL". Every use below passes it through `CleanStr`,
                // so no type selected is written as an empty string.
                string visitTypeVal = string.IsNullOrEmpty(visitType) ? "NULL" : "'" + visitType + "'";
                // An unreadable visit date is saved as today.
                string visitDate = DateTime.TryParse(dpVisitDate.Text, out var vd) ? vd.ToString("yyyy-MM-dd") : DateTime.Today.ToString("yyyy-MM-dd");
                string visitStatus = cmbVisitStatus.SelectedValue?.ToString() ?? "Planned";
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");

                string checkInVal = "NULL", checkOutVal = "NULL";
                int duration = 0;
                TimeSpan? checkIn = null, checkOut = null;
                // Times such as "9:05" or "09:05" parse, and anything else leaves the column NULL.
                // The literal uses `TimeSpan.ToString`, for example '09:05:00'.
                if (TimeSpan.TryParseExact(txtCheckIn.Text?.Trim(), new[] { @"hh\:mm", @"h\:mm", "HH:mm" }, System.Globalization.CultureInfo.InvariantCulture, out var ci)) { checkIn = ci; checkInVal = $"'{ci}'"; }
                if (TimeSpan.TryParseExact(txtCheckOut.Text?.Trim(), new[] { @"hh\:mm", @"h\:mm", "HH:mm" }, System.Globalization.CultureInfo.InvariantCulture, out var co)) { checkOut = co; checkOutVal = $"'{co}'"; }

                // Duration needs both times. A negative difference is read as crossing midnight:
                // check-in 22:30 and check-out 01:15 give −21:15, plus 24 hours is 2:45, saved as
                // 165 minutes.
                if (checkIn.HasValue && checkOut.HasValue)
                {
                    var diff = checkOut.Value - checkIn.Value;
                    if (diff.TotalMinutes < 0) diff = diff.Add(TimeSpan.FromHours(24));
                    duration = (int)Math.Round(diff.TotalMinutes);
                }

                // Status is promoted only from Planned: both times make it Completed, and only a
                // check-in makes it InProgress. Any other chosen status is kept as is.
                if (checkIn.HasValue && checkOut.HasValue && visitStatus == "Planned") visitStatus = "Completed";
                else if (checkIn.HasValue && !checkOut.HasValue && visitStatus == "Planned") visitStatus = "InProgress";

                // ── حقول المتابعة (اختيارية) ──
                string plannedTimeVal = "NULL";
                if (TimeSpan.TryParseExact(txtPlannedTime.Text?.Trim(), new[] { @"hh\:mm", @"h\:mm", "HH:mm" }, System.Globalization.CultureInfo.InvariantCulture, out var pt))
                    plannedTimeVal = $"'{pt}'";

                string dealStage = cmbDealStage.SelectedValue?.ToString()?.Trim() ?? "";
                // An empty stage key is stored as NULL; otherwise it becomes an N'' literal.
                string dealStageVal = string.IsNullOrEmpty(dealStage) ? "NULL" : $"N'{dealStage}'";

                string expectedVal = "NULL";
                // Commas are dropped as thousands separators before an invariant-culture parse.
                // For example, "12,500.5" becomes 12500.50. Non-numeric text stops the save before
                // anything is written.
                var rawAmount = (txtExpectedAmount.Text ?? "").Trim().Replace(",", "");
                if (rawAmount.Length > 0)
                {
                    if (!decimal.TryParse(rawAmount, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var ea))
                    { msgs.Show(_language == 0 ? "القيمة المتوقعة يجب أن تكون رقماً" : "Expected value must be a number"); return; }
                    expectedVal = ea.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                }

                string outcome = DatabaseHelper.SafeString(txtOutcome.Text?.Trim() ?? "");
                string nextStep = DatabaseHelper.SafeString(txtNextStep.Text?.Trim() ?? "");
                string nextActionVal = DateTime.TryParse(dpNextActionDate.Text, out var nad) ? $"'{nad:yyyy-MM-dd}'" : "NULL";

                // The follow-up SET fragment is appended after `notes` only when the columns
                // exist. `reminder_at` is never written from this page.
                string followupCols = _hasFollowupCols ?
                    $",\n                            planned_time     = {plannedTimeVal},\n                            deal_stage       = {dealStageVal},\n                            expected_amount  = {expectedVal},\n                            outcome          = N'{outcome}',\n                            next_step        = N'{nextStep}',\n                            next_action_date = {nextActionVal}" : "";

                if (_editId != "")
                {
                    // The row is matched by visit code; `modified_by` takes `App.UserCode`
                    // unquoted.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE {TABLE_NAME} SET
                            rep_id           = N'{DatabaseHelper.SafeString(repId)}',
                            client_id        = N'{DatabaseHelper.SafeString(clientId)}',
                            visit_type_id    = '{CleanStr(visitTypeVal)}',
                            visit_date       = '{visitDate}',
                            check_in_time    = {checkInVal},
                            check_out_time   = {checkOutVal},
                            duration_minutes = {duration},
                            visit_status     = N'{visitStatus}',
                            notes            = N'{notes}'{followupCols},
                            modified_by      = {App.UserCode},
                            modified_date    = GETDATE()
                        WHERE code = '{DatabaseHelper.SafeString(_editId)}'");
                    if (_syncService != null)
                    {
                        // The sync payload carries plain values rather than SQL literals:
                        // `CleanStr` strips the quotes, and the expected amount is parsed back to
                        // a decimal or null. The same object is passed as both old and new values,
                        // with id 0.
                        var updated = new { code = _editId, rep_id = repId, client_id = clientId, visit_type_id = CleanStr(visitTypeVal), visit_date = visitDate, check_in_time = CleanStr(checkInVal), check_out_time = CleanStr(checkOutVal), duration_minutes = duration, visit_status = visitStatus, notes = notes, planned_time = CleanStr(plannedTimeVal), deal_stage = dealStage, expected_amount = expectedVal == "NULL" ? (decimal?)null : decimal.Parse(expectedVal, System.Globalization.CultureInfo.InvariantCulture), outcome, next_step = nextStep, next_action_date = CleanStr(nextActionVal) };
                        _syncService.TrackUpdate(TABLE_NAME, 0, updated, updated);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The optional columns and values are added only when the follow-up columns
                    // exist, keeping both lists the same length.
                    string insertCols = _hasFollowupCols ? ", planned_time, deal_stage, expected_amount, outcome, next_step, next_action_date" : "";
                    string insertVals = _hasFollowupCols ? $", {plannedTimeVal}, {dealStageVal}, {expectedVal}, N'{outcome}', N'{nextStep}', {nextActionVal}" : "";
                    // Iding / pc_nm: هوية المستخدم واسم الجهاز للمزامنة
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "CV-", 5, $@"
                        INSERT INTO {TABLE_NAME}
                            (code, rep_id, client_id, visit_type_id, visit_date,
                             check_in_time, check_out_time, duration_minutes,
                             visit_status, notes, is_deleted,
                             company_id, created_by, created_date, Iding, pc_nm{insertCols})
                        VALUES
                            (@code, N'{DatabaseHelper.SafeString(repId)}', N'{DatabaseHelper.SafeString(clientId)}', '{CleanStr(visitTypeVal)}', '{visitDate}',
                             {checkInVal}, {checkOutVal}, {duration},
                             N'{visitStatus}', N'{notes}', 0,
                             {App.CompanyId}, {App.UserCode}, GETDATE(),
                             {App.UserCode}, N'{Environment.MachineName}'{insertVals})", 0, null);
                    if (_syncService != null) _syncService.TrackInsert(TABLE_NAME, 0, new { code = newCode, rep_id = repId, client_id = clientId, visit_type_id = CleanStr(visitTypeVal), visit_date = visitDate, check_in_time = CleanStr(checkInVal), check_out_time = CleanStr(checkOutVal), duration_minutes = duration, visit_status = visitStatus, notes = notes, planned_time = CleanStr(plannedTimeVal), deal_stage = dealStage, expected_amount = expectedVal == "NULL" ? (decimal?)null : decimal.Parse(expectedVal, System.Globalization.CultureInfo.InvariantCulture), outcome, next_step = nextStep, next_action_date = CleanStr(nextActionVal) });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }

                // إن لم يكن العميل مرتبطاً بهذا المندوب في rep_clients،
                // الموبايل (GetClientsByRepIds) لا يجلبه إطلاقاً فتظهر الزيارة
                // المسجلة بهذا العميل كرسالة "Client no longer exists or was deleted". نثبّت الربط.
                EnsureRepClientLink(repId, clientId);

                // `LoadData` clears `_editId`, and `BtnNew_Click` then clears the form, so the
                // next Save starts a new visit.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// يضمن أن rep_clients.rep_id = المندوب المحدد، ولا ينشئ سجلاً جديداً.
        /// </summary>
        private void EnsureRepClientLink(string repId, string clientId)
        {
            try
            {
                // Does nothing without both codes; a missing client row also ends it below, so it
                // never inserts.
                if (string.IsNullOrWhiteSpace(repId) || string.IsNullOrWhiteSpace(clientId)) return;

                string repSafe = CleanStr(repId);
                string clientSafe = CleanStr(clientId);
                var dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT TOP 1 Id, ISNULL(rep_id, '') AS current_rep
                       FROM rep_clients
                       WHERE code = N'{clientSafe}'  ");
                if (dt == null || dt.Rows.Count == 0) return;

                int dbId = Convert.ToInt32(dt.Rows[0]["Id"]);
                string currentRep = dt.Rows[0]["current_rep"]?.ToString() ?? "";
                // Case-sensitive exact comparison; when the rep already matches, no update or sync
                // entry is made.
                if (string.Equals(currentRep, repId, StringComparison.Ordinal)) return;

                DatabaseHelper.ExecuteNonQuery(
                    $@"UPDATE rep_clients
                       SET rep_id = N'{repSafe}',
                           modified_by = {App.UserCode},
                           modified_date = GETDATE()
                       WHERE Id = {dbId}");

                if (_syncService != null)
                {
                    var updated = new { code = clientId, rep_id = repId };
                    // Unlike the visit tracking calls, this passes the real row `Id` read above.
                    _syncService.TrackUpdate("rep_clients", dbId, updated, updated);
                }
            }
            catch (Exception)
            {
                // لا نعيد كسر حفظ الزيارة إذا كان تصحيح الربط فشل؛ ستظل الزيارة مسجلة.
            }
        }

        /// <summary>
        /// Clears the form for a new visit. The rep and visit type selections are kept, so several
        /// visits for one rep can be entered in a row.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            // Falls back to -1, meaning no selection, when the rep has no clients.
            cmbClient.SelectedIndex = cmbClient.Items.Count > 0 ? 0 : -1;
            cmbVisitStatus.SelectedIndex = 0;
            txtCheckIn.Text = ""; txtCheckOut.Text = "";
            txtDuration.Text = "—"; txtNotes.Text = "";
            dpVisitDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // متابعة
            txtPlannedTime.Text = "";
            cmbDealStage.SelectedIndex = 0;
            txtExpectedAmount.Text = "";
            txtOutcome.Text = "";
            txtNextStep.Text = "";
            dpNextActionDate.Text = "";
            txtReminderInfo.Text = "—";
            _followups.Clear();
            txtFollowupsCount.Text = "";
        }

        /// <summary>
        /// Deletes only a visit loaded into the form, and refuses while it has tasks. `TasksCount`
        /// comes from the last `LoadData`. The delete is soft: `is_deleted` is set to 1, which
        /// every query here filters out.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (_editId == "") return;
            var item = _items.FirstOrDefault(x => x.Code == _editId);
            if (item != null && item.TasksCount > 0)
            { msgs.Show(_language == 0 ? $"لا يمكن حذف الزيارة — مرتبطة بـ {item.TasksCount} مهمة" : $"Cannot delete — linked to {item.TasksCount} tasks"); return; }
            if (!Work_Hub.Tools.msk_ask.Show(_language == 0 ? "هل تريد حذف هذه الزيارة؟" : "Delete this visit?")) return;
            try
            {
                // Reads the stored code before the update so the sync record carries the value as
                // held in the table.
                string codeForSync = DatabaseHelper.ExecuteScalar<string>($"SELECT code FROM {TABLE_NAME} WHERE code = '{DatabaseHelper.SafeString(_editId)}'") ?? "";
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null) _syncService.TrackUpdate(TABLE_NAME, 0, new { code = codeForSync, is_deleted = true }, new { code = codeForSync, is_deleted = true });
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Loads the clicked visit into the form. `_editId` is set first, so a Save after this
        /// updates the row. The rep is selected before `LoadClients` refills the client list for
        /// that rep, and only then is the client selected; reversing these steps would lose the
        /// client selection.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is ClientVisitItem item)
            {
                _editId = item.Code;
                cmbRep.SelectedValue = item.RepId;
                LoadClients();
                cmbClient.SelectedValue = item.ClientId;
                cmbVisitType.SelectedValue = item.VisitTypeId;
                dpVisitDate.Text = item.VisitDate.ToString("yyyy-MM-dd");
                txtCheckIn.Text = item.CheckIn?.ToString(@"hh\:mm") ?? "";
                txtCheckOut.Text = item.CheckOut?.ToString(@"hh\:mm") ?? "";
                // Durations of zero show a dash, matching `txtCheckIn_TimeChanged`.
                txtDuration.Text = item.DurationMinutes > 0 ? $"{item.DurationMinutes} M" : "—";
                cmbVisitStatus.SelectedValue = item.VisitStatus;
                txtNotes.Text = item.Notes;
                // ── متابعة ──
                txtPlannedTime.Text = item.PlannedTime?.ToString(@"hh\:mm") ?? "";
                cmbDealStage.SelectedValue = string.IsNullOrEmpty(item.DealStage) ? "" : item.DealStage;
                // A stage value not in the list leaves the index at -1, so it falls back to the
                // first stage.
                if (cmbDealStage.SelectedIndex < 0) cmbDealStage.SelectedIndex = 0;
                txtExpectedAmount.Text = item.ExpectedAmount?.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) ?? "";
                txtOutcome.Text = item.Outcome;
                txtNextStep.Text = item.NextStep;
                dpNextActionDate.Text = item.NextActionDate?.ToString("yyyy-MM-dd") ?? "";
                // Display only: a future reminder shows a bell and notes it fires on the rep's
                // device, a past one is marked passed, and none shows a dash.
                txtReminderInfo.Text = item.ReminderAt is { } ra
                    ? (ra > DateTime.Now
                        ? (_language == 0 ? $"🔔 {item.ReminderAt:yyyy-MM-dd HH:mm} (على جهاز المندوب)" : $"🔔 {item.ReminderAt:yyyy-MM-dd HH:mm} (on rep's device)")
                        : (_language == 0 ? $"{item.ReminderAt:yyyy-MM-dd HH:mm} (انقضى)" : $"{item.ReminderAt:yyyy-MM-dd HH:mm} (passed)"))
                    : "—";
                LoadFollowups(item.Code);
            }
        }

        /// <summary>
        /// Returns with an empty notebook when the table does not exist or no code is given. Open
        /// items sort first, then items with a due date before those without, then by due date,
        /// `sort_order` and code.
        /// </summary>
        private void LoadFollowups(string visitCode)
        {
            _followups.Clear();
            txtFollowupsCount.Text = "";
            if (!_hasFollowupsTable || string.IsNullOrEmpty(visitCode)) return;
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT code, item_text, due_at, reminder_at, ISNULL(is_done,0) AS is_done
                    FROM visit_followups
                    WHERE visit_id = '" + CleanStr(visitCode) + @"' AND ISNULL(is_deleted,0) = 0
                    ORDER BY ISNULL(is_done,0), CASE WHEN due_at IS NULL THEN 1 ELSE 0 END, due_at, sort_order, code");
                foreach (DataRow row in dt.Rows)
                {
                    _followups.Add(new VisitFollowupItem
                    {
                        Code       = row["code"]?.ToString()?.Trim() ?? "",
                        ItemText   = row["item_text"]?.ToString()?.Trim() ?? "",
                        DueAt      = row["due_at"]      == DBNull.Value ? null : (DateTime?)Convert.ToDateTime(row["due_at"]),
                        ReminderAt = row["reminder_at"] == DBNull.Value ? null : (DateTime?)Convert.ToDateTime(row["reminder_at"]),
                        IsDone     = Convert.ToBoolean(row["is_done"])
                    });
                }
                int open = _followups.Count(f => !f.IsDone);
                // An empty notebook shows no text; otherwise, for example, "2 open of 5".
                txtFollowupsCount.Text = _followups.Count == 0 ? ""
                    : (_language == 0 ? $"{open} مفتوح من {_followups.Count}" : $"{open} open of {_followups.Count}");
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // Opened modally with this page's window as owner, using the page's language and
            // theme.
            Windows.ClientVisitsHelpWindow w = new Windows.ClientVisitsHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }

        /// <summary>
        /// Passes the current list to the print preview through `App`'s static report fields.
        /// Headers, widths and per-column arrays are reset, then ten columns are filled from the
        /// grid headers and items. An empty list only shows a status message.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblTotalVisits.Text}: {txtTotalVisits.Text} | {lblCompleted.Text}: {txtCompleted.Text} | {lblAvgDuration.Text}: {txtAvgDuration.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Clears width, height and header settings so values left by earlier reports do
                // not carry over.
                for (int i = 1; i <= 10; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 10; i++) App.rep_cols_h[i] = 0;
                for (int i = 11; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                // Widths for the ten printed columns; the client and notes columns get the most
                // room.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 4.5; App.rep_cols_w[4] = 5.5;
                App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2;
                App.rep_cols_w[9] = 2; App.rep_cols_w[10] = 5;
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colRepName.Header?.ToString() ?? ""; App.rep_cols[4] = colClientName.Header?.ToString() ?? "";
                App.rep_cols[5] = colVisitTypeName.Header?.ToString() ?? "";
                // Check-in and check-out share one printed column, for example "09:00/10:30".
                App.rep_cols[6] = $"{colCheckIn.Header}/{colCheckOut.Header}";
                App.rep_cols[7] = colDuration.Header?.ToString() ?? "";
                App.rep_cols[8] = colTasksCount.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";
                App.rep_cols[10] = colNotes.Header?.ToString() ?? "";
                // Every data array gets one slot more than the item count. Only the first ten
                // arrays are filled below; the rest keep null entries.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n];
                App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n];
                App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n];
                App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
                App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n];
                App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n];
                App.datasignature9 = new string[n]; App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
                App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n];
                App.datalast5 = new string[n]; App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n];
                App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code; App.data2[i] = _items[i].VisitDateDisplay;
                    App.data3[i] = _items[i].RepName; App.data4[i] = _items[i].ClientName;
                    App.data5[i] = _items[i].VisitTypeName; App.data6[i] = _items[i].CheckInDisplay + "/" + _items[i].CheckOutDisplay;
                    App.data7[i] = _items[i].DurationDisplay; App.data8[i] = _items[i].TasksCount.ToString();
                    App.data9[i] = _items[i].StatusDisplay; App.data10[i] = _items[i].Notes;
                }
                App.ReportName = txtPageTitle.Text;
                Work_Hub.Tools.PrintPreviewWindow pw = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pw.ApplyTheme(_isDarkMode);
                pw.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page. It stays loaded, so live refresh keeps running.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside the `desktop` window the page is closed through `CloseCurrentPage`; in any other
        /// host it is removed from its parent `ContentControl`.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop win) win.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failed toast is ignored so the status text and indicator below still update.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green for success, red for failure.
            statusIndicator.Fill = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Swaps the brushes the page's resources expose under fixed keys. The two grids are then
        /// refreshed so existing rows pick up the new colors.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            dgData.Items.Refresh();
            dgFollowups.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a "#RRGGBB" string on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets right-to-left flow for Arabic and left-to-right otherwise, along with every label,
        /// button caption and column header. Print headers are read from these same column headers.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "زيارات العملاء";
                txtPageSubtitle.Text = "تسجيل حضور وانصراف المندوب عند العميل"; lblGridTitle.Text = "سجل الزيارات";
                txtStatus.Text = "جاهز";
                lblDateFrom.Text = "📅 من:"; lblDateTo.Text = "📅 إلى:"; lblFilterRep.Text = "👤 المندوب:";
                txtLoadBtn.Text = "تحميل"; lblRep.Text = "👤 المندوب *:"; lblClient.Text = "🏢 العميل *:";
                lblVisitType.Text = "🏷️ نوع الزيارة:"; lblVisitDate.Text = "📅 التاريخ:";
                lblCheckIn.Text = "🟢 الوصول:"; lblCheckOut.Text = "🔴 المغادرة:";
                lblDuration.Text = "⏱️ المدة:"; lblVisitStatus.Text = "📊 الحالة:"; lblNotes.Text = "📎 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblTotalVisits.Text = "إجمالي الزيارات"; lblCompleted.Text = "مكتملة";
                lblInProgress.Text = "جارية"; lblAvgDuration.Text = "متوسط المدة (د)"; lblCancelled.Text = "ملغية";
                colCode.Header = "الكود"; colDate.Header = "التاريخ"; colRepName.Header = "المندوب";
                colSubsidiary.Header = "الشركة";
                colClientName.Header = "العميل"; colVisitTypeName.Header = "النوع";
                colCheckIn.Header = "الوصول"; colCheckOut.Header = "المغادرة"; colDuration.Header = "المدة (د)";
                colTasksCount.Header = "المهام"; colStatus.Header = "الحالة"; colNotes.Header = "ملاحظات";
                colFollowups.Header = "المفكرة"; colDealStage.Header = "مرحلة الصفقة"; colNextStep.Header = "الخطوة القادمة";
                lblPlannedTime.Text = "🕒 الوقت المخطط:"; lblDealStage.Text = "🎯 مرحلة الصفقة:";
                lblExpectedAmount.Text = "💰 القيمة المتوقعة:"; lblNextActionDate.Text = "📆 موعد المتابعة:";
                lblReminder.Text = "🔔 التذكير:"; lblOutcome.Text = "✅ ما تم:"; lblNextStep.Text = "➡️ الخطوة القادمة:";
                lblFollowupsTitle.Text = "مفكرة المندوب"; txtFollowupsHint.Text = "البنود يكتبها المندوب من التطبيق — للاطلاع فقط، والتذكيرات تعمل على جهازه";
                colFuText.Header = "البند"; colFuDue.Header = "الاستحقاق";
                txtHint.Text = "💡 سجّل وقت الوصول والمغادرة — المدة تُحسب تلقائياً | الحالة تتغير تلقائياً | حقول المتابعة يملؤها المندوب من التطبيق";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Client Visits";
                txtPageSubtitle.Text = "Record rep check-in/check-out at clients"; lblGridTitle.Text = "Visit Log";
                txtStatus.Text = "Ready";
                lblDateFrom.Text = "📅 From:"; lblDateTo.Text = "📅 To:"; lblFilterRep.Text = "👤 Rep:";
                txtLoadBtn.Text = "Load"; lblRep.Text = "👤 Rep *:"; lblClient.Text = "🏢 Client *:";
                lblVisitType.Text = "🏷️ Type:"; lblVisitDate.Text = "📅 Date:";
                lblCheckIn.Text = "🟢 Arrival:"; lblCheckOut.Text = "🔴 Departure:";
                lblDuration.Text = "⏱️ Duration:"; lblVisitStatus.Text = "📊 Status:"; lblNotes.Text = "📎 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblTotalVisits.Text = "Total Visits"; lblCompleted.Text = "Completed";
                lblInProgress.Text = "In Progress"; lblAvgDuration.Text = "Avg Duration (m)"; lblCancelled.Text = "Cancelled";
                colCode.Header = "Code"; colDate.Header = "Date"; colRepName.Header = "Rep";
                colSubsidiary.Header = "Company";
                colClientName.Header = "Client"; colVisitTypeName.Header = "Type";
                colCheckIn.Header = "Arrival"; colCheckOut.Header = "Departure"; colDuration.Header = "Dur (m)";
                colTasksCount.Header = "Tasks"; colStatus.Header = "Status"; colNotes.Header = "Notes";
                colFollowups.Header = "Notebook"; colDealStage.Header = "Deal Stage"; colNextStep.Header = "Next Step";
                lblPlannedTime.Text = "🕒 Planned Time:"; lblDealStage.Text = "🎯 Deal Stage:";
                lblExpectedAmount.Text = "💰 Expected Value:"; lblNextActionDate.Text = "📆 Follow-up Date:";
                lblReminder.Text = "🔔 Reminder:"; lblOutcome.Text = "✅ Outcome:"; lblNextStep.Text = "➡️ Next Step:";
                lblFollowupsTitle.Text = "Rep's Notebook"; txtFollowupsHint.Text = "Items are written by the rep from the mobile app — read-only here; reminders fire on the rep's device";
                colFuText.Header = "Item"; colFuDue.Header = "Due";
                txtHint.Text = "💡 Record arrival & departure — duration auto-calculated | Status changes automatically | Follow-up fields are filled by the rep from the app";
            }
        }

        /// <summary>
        /// Recomputes only the duration preview whenever a time changes. It reads both text boxes
        /// rather than the event argument, and uses the same midnight wrap as `BtnSave_Click`,
        /// which computes the saved value again itself.
        /// </summary>
        private void txtCheckIn_TimeChanged(object sender, TimeSpan e)
        {
            try
            {
                int duration = 0;
                TimeSpan? cIn = null, cOut = null;

                if (TimeSpan.TryParseExact(txtCheckIn.Text?.Trim(), new[] { @"hh\:mm", @"h\:mm", "HH:mm" },
                    System.Globalization.CultureInfo.InvariantCulture, out var ci)) cIn = ci;

                if (TimeSpan.TryParseExact(txtCheckOut.Text?.Trim(), new[] { @"hh\:mm", @"h\:mm", "HH:mm" },
                    System.Globalization.CultureInfo.InvariantCulture, out var co)) cOut = co;

                // حساب المدة
                if (cIn.HasValue && cOut.HasValue)
                {
                    var diff = cOut.Value - cIn.Value;
                    if (diff.TotalMinutes < 0) diff = diff.Add(TimeSpan.FromHours(24));
                    duration = (int)Math.Round(diff.TotalMinutes);
                }

                // A dash is shown when either time is missing or the two are equal, for example
                // 10:00 and 10:00 giving 0 minutes.
                txtDuration.Text = duration > 0 ? $"{duration} M" : "—";
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
