/*
 * Provides a two-language page for listing, filtering, adding, editing and soft-deleting sales
 * reps' clients in the rep_clients table, with coordinate tools and a print export. The
 * constructor fills the combos, binds the grid, loads it and resets the form. Each filter handler
 * calls LoadData, which builds its SQL from the current combo values and refills the collection
 * bound to the grid. Selecting a row copies it into the form and sets _editId. BtnSave_Click uses
 * _editId to choose between UPDATE and INSERT, BtnDelete_Click uses it to find the target row, and
 * BtnNew_Click clears it. Each write is passed to an optional sync service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.salesreps.salesreps2
{
    public partial class RepClientsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Name of the client table; it is inserted into SQL text and passed to the sync service as
        /// the table key.
        /// </summary>
        private const string TABLE_NAME = "rep_clients";

        /// <summary>
        /// Language index read from App. 0 selects Arabic text and right-to-left layout; any other
        /// value selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Current theme flag. ApplyTheme updates it, and the help and print handlers pass it to
        /// the windows they open.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Rows shown in dgData. LoadData clears and refills it, and the delete, print and lookup
        /// code reads from it, so that code only sees rows matching the current filters.
        /// </summary>
        private ObservableCollection<RepClientItem> _items = new ObservableCollection<RepClientItem>();
        /// <summary>
        /// Code (not database Id) of the client being edited. An empty value means the form holds a
        /// new client. Row selection sets it and BtnNew_Click clears it.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Stays null when App.dbConns is empty or the SyncService constructor throws; every sync
        /// call below is skipped in that case.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// Comes from SubsidiaryFilter.Load. When it is false, LoadData leaves out the company
        /// condition and passes false to the SubsidiaryFilter select and join helpers.
        /// </summary>
        private bool _hasSub;

        /// <summary>
        /// The order of steps matters. LoadCombos and LoadSubsidiaries must run before LoadData,
        /// because LoadData reads the filter combos and _hasSub, and the grid is bound to _items
        /// before the first load. If the permission check fails, the constructor returns right
        /// after InitializeComponent and leaves combos, grid and labels unfilled.
        /// </summary>
        public RepClientsPage()
        {
            InitializeComponent();
            // حماية صريحة للشاشة (تُعرض فقط لمن له صلاحية المندوبين)
            if (!PermissionGate.RequireAccess(this, "salesreps", true)) return;
            // Button permissions are applied on the Loaded event, after the visual tree exists,
            // rather than directly in the constructor.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "salesreps");
            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Called before any RepClientItem is created, so the items built by LoadData use the
            // page's language.
            RepClientItem.SetLanguage(_language);

            // A failure here is swallowed. The page still works, but changes are not tracked.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            LoadCombos();
            LoadSubsidiaries();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Bound before the first load, so rows added by LoadData appear in the grid as they
            // are added.
            dgData.ItemsSource = _items;
            LoadData();
            // Puts the form into new-client state, with no territory, Normal priority and Active
            // status.
            BtnNew_Click(null, null);
        }

        // ══════════════════════════════════════════════════════════════════
        // 🏢 فلتر الشركة — (مثل باقي الشاشات)
        //    يظهر فقط لو الجدول فيه شركات أو عندنا أكثر من شركة؛ غير ذلك يُخفيه
        // ══════════════════════════════════════════════════════════════════
        private void LoadSubsidiaries()
        {
            // SubsidiaryFilter.Load returns the options, whether the filter should be visible, and
            // whether company data exists. The third value is kept in _hasSub for LoadData.
            var (opts, visible, hasSub) = SubsidiaryFilter.Load(_language); _hasSub = hasSub;
            cmbFilterSubsidiary.ItemsSource    = opts;
            cmbFilterSubsidiary.DisplayMemberPath = "Name";
            cmbFilterSubsidiary.SelectedValuePath = "Id";
            cmbFilterSubsidiary.SelectedIndex  = 0;   // الكل
            // One visibility value drives the label, the combo and the grid's company column, so
            // the three appear or hide together.
            var vis = visible ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis;
            cmbFilterSubsidiary.Visibility = vis;
            if (colSubsidiary != null) colSubsidiary.Visibility = vis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        // ══════════════════════════════════════════════════════════════════
        // 🔽 تحميل الكومبوهات
        // ══════════════════════════════════════════════════════════════════
        private void LoadCombos()
        {
            // Each database-backed combo is filled in its own try block. A failing query leaves
            // that combo empty and the others still load. The priority and status lists are built
            // from constants and need no guard.
            try
            {
                // The first entry has an empty key. LoadData treats it as no rep filter, and
                // BtnSave_Click treats it as no rep chosen.
                var repList = new List<KeyValuePair<string, string>>
                    { new("", _language == 0 ? "— الكل —" : "— All —") };
                // The employee name column depends on the language, and ISNULL falls back to the
                // English name when the chosen one is NULL. Only these two literal column names
                // are placed into the SQL.
                string empCol = _language == 0 ? "full_name_ar" : "full_name_en";
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"
                    SELECT sr.emp_code, ISNULL(e.{empCol}, e.full_name_en) AS ename
                    FROM sales_reps sr
                    LEFT JOIN employees e ON sr.emp_code = e.emp_code
                    WHERE sr.is_active=1 AND sr.is_deleted=0
                    ORDER BY sr.emp_code").Rows)
                    repList.Add(new(r["emp_code"]?.ToString()?.Trim() ?? "",
                        r["emp_code"]?.ToString()?.Trim() + " - " + r["ename"]?.ToString()?.Trim()));
                // Each entry displays the rep code, a dash and the name, for example code E12
                // shows as "E12 - " followed by the name. The selected value is the trimmed code
                // alone, and that is what gets stored as rep_id.
                cmbFilterRep.ItemsSource        = repList;
                cmbFilterRep.DisplayMemberPath  = "Value";
                cmbFilterRep.SelectedValuePath  = "Key";
                cmbFilterRep.SelectedIndex      = 0;
            }
            catch { }

            // The territory and status filter combos are filled by their own helpers below.
            LoadFilterTerritoryCombo();
            LoadFilterStatusCombo();

            // Client territory
            try
            {
                // Here the empty first entry means no territory rather than all territories;
                // BtnSave_Click writes it as SQL NULL.
                var terrList = new List<KeyValuePair<string, string>>
                    { new("", _language == 0 ? "— بدون —" : "— None —") };
                // The territory name column depends on the language and is also the sort column.
                string terrCol = _language == 0 ? "aname" : "ename";
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"
                    SELECT code, {terrCol} AS tname
                    FROM territories
                    WHERE is_active=1 AND is_deleted=0
                    ORDER BY {terrCol}").Rows)
                    terrList.Add(new(r["code"]?.ToString()?.Trim() ?? "",
                        r["tname"]?.ToString()?.Trim() ?? ""));
                cmbClientTerritory.ItemsSource        = terrList;
                cmbClientTerritory.DisplayMemberPath  = "Value";
                cmbClientTerritory.SelectedValuePath  = "Key";
                cmbClientTerritory.SelectedIndex      = 0;
            }
            catch { }

            // Priority
            var prList = new List<KeyValuePair<string, string>>
            {
                new("VIP",    "⭐ VIP"),
                new("High",   _language == 0 ? "🔴 عالية" : "🔴 High"),
                new("Normal", _language == 0 ? "🟢 عادية" : "🟢 Normal"),
                new("Low",    _language == 0 ? "🔵 منخفضة" : "🔵 Low"),
            };
            // The keys are the values stored in the priority column. Index 2 selects Normal, the
            // same default BtnNew_Click restores.
            cmbPriority.ItemsSource        = prList;
            cmbPriority.DisplayMemberPath  = "Value";
            cmbPriority.SelectedValuePath  = "Key";
            cmbPriority.SelectedIndex      = 2;

            // Status
            var stList = new List<KeyValuePair<string, string>>
            {
                new("Active",   _language == 0 ? "✅ نشط"   : "✅ Active"),
                new("Prospect", _language == 0 ? "🎯 محتمل" : "🎯 Prospect"),
                new("Inactive", _language == 0 ? "⏸️ متوقف" : "⏸️ Inactive"),
                new("Lost",     _language == 0 ? "❌ مفقود" : "❌ Lost"),
            };
            // The keys are the values stored in client_status. Index 0 selects Active, matching
            // BtnNew_Click.
            cmbClientStatus.ItemsSource        = stList;
            cmbClientStatus.DisplayMemberPath  = "Value";
            cmbClientStatus.SelectedValuePath  = "Key";
            cmbClientStatus.SelectedIndex      = 0;
        }

        /// <summary>
        /// Runs the same query as the client territory combo, but its empty first entry means all
        /// territories to LoadData.
        /// </summary>
        private void LoadFilterTerritoryCombo()
        {
            try
            {
                var list = new List<KeyValuePair<string, string>>
                    { new("", _language == 0 ? "— الكل —" : "— All —") };
                string col = _language == 0 ? "aname" : "ename";
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"
                    SELECT code, {col} AS tname
                    FROM territories
                    WHERE is_active=1 AND is_deleted=0
                    ORDER BY {col}").Rows)
                    list.Add(new(r["code"]?.ToString()?.Trim() ?? "",
                        r["tname"]?.ToString()?.Trim() ?? ""));
                cmbFilterTerritory.ItemsSource        = list;
                cmbFilterTerritory.DisplayMemberPath  = "Value";
                cmbFilterTerritory.SelectedValuePath  = "Key";
                cmbFilterTerritory.SelectedIndex      = 0;
            }
            catch { }
        }

        /// <summary>
        /// An empty key means no status filter; the other keys match the status values the form
        /// saves.
        /// </summary>
        private void LoadFilterStatusCombo()
        {
            var list = new List<KeyValuePair<string, string>>
            {
                new("",         _language == 0 ? "— الكل —" : "— All —"),
                new("Active",   _language == 0 ? "✅ نشط"   : "✅ Active"),
                new("Prospect", _language == 0 ? "🎯 محتمل" : "🎯 Prospect"),
                new("Inactive", _language == 0 ? "⏸️ متوقف" : "⏸️ Inactive"),
                new("Lost",     _language == 0 ? "❌ مفقود" : "❌ Lost"),
            };
            cmbFilterStatus.ItemsSource        = list;
            cmbFilterStatus.DisplayMemberPath  = "Value";
            cmbFilterStatus.SelectedValuePath  = "Key";
            cmbFilterStatus.SelectedIndex      = 0;
        }

        // ── فلاتر ──────────────────────────────────────────────────────────
        private void CmbFilterRep_SelectionChanged(object s, SelectionChangedEventArgs e)
            { LoadData(); BtnNew_Click(null, null); }
        /// <summary>
        /// Territory, status, company and search changes only reload the grid. A rep filter change
        /// also resets the form, because a new client's rep is taken from that filter.
        /// </summary>
        private void CmbFilterTerritory_SelectionChanged(object s, SelectionChangedEventArgs e)
            { LoadData(); }
        private void CmbFilterStatus_SelectionChanged(object s, SelectionChangedEventArgs e)
            { LoadData(); }
        private void CmbFilterSubsidiary_SelectionChanged(object s, SelectionChangedEventArgs e)
            { LoadData(); }
        /// <summary>
        /// Reloads the grid on every keystroke in the search box.
        /// </summary>
        private void TxtFilterSearch_TextChanged(object s, TextChangedEventArgs e) => LoadData();
        /// <summary>
        /// Resets rep, territory, status and search but leaves the company filter unchanged, then
        /// calls LoadData once itself.
        /// </summary>
        private void BtnClearFilters_Click(object s, RoutedEventArgs e)
        {
            cmbFilterRep.SelectedIndex      = 0;
            cmbFilterTerritory.SelectedIndex = 0;
            cmbFilterStatus.SelectedIndex    = 0;
            txtFilterSearch.Text             = "";
            LoadData();
        }

        // ══════════════════════════════════════════════════════════════════
        // 📥 تحميل البيانات
        // ══════════════════════════════════════════════════════════════════
        private void LoadData()
        {
            // The list is cleared first, so a failed query leaves the grid empty. The error
            // appears in the status bar and the count label keeps its previous text.
            _items.Clear();
            try
            {
                // Each filter with an empty value is simply not applied.
                string selRep    = cmbFilterRep.SelectedValue?.ToString()?.Trim()    ?? "";
                string selTerr   = cmbFilterTerritory.SelectedValue?.ToString()?.Trim() ?? "";
                string selStatus = cmbFilterStatus.SelectedValue?.ToString()?.Trim() ?? "";
                string search    = DatabaseHelper.SafeString(txtFilterSearch.Text?.Trim() ?? "");
                // Because of 'as string', a selected value that is not a string counts as no
                // company filter. Single quotes are doubled before the value goes into the SQL.
                string selSubId  = cmbFilterSubsidiary.SelectedValue as string ?? "";

                // All conditions are joined with AND, and soft-deleted clients are always
                // excluded. Example: rep E12 and status Prospect produce "rc.is_deleted = 0 AND
                // rc.rep_id = N'E12' AND rc.client_status = N'Prospect'".
                var conditions = new List<string> { "rc.is_deleted = 0" };
                if (!string.IsNullOrEmpty(selRep))
                    conditions.Add($"rc.rep_id = N'{DatabaseHelper.SafeString(selRep)}'");
                if (!string.IsNullOrEmpty(selTerr))
                    conditions.Add($"rc.territory_id = N'{DatabaseHelper.SafeString(selTerr)}'");
                if (!string.IsNullOrEmpty(selStatus))
                    conditions.Add($"rc.client_status = N'{DatabaseHelper.SafeString(selStatus)}'");
                // The company condition tests the rep's employee row (alias e) and is added only
                // when company data exists.
                if (_hasSub && !string.IsNullOrEmpty(selSubId))
                    conditions.Add($"e.subsidiary_id = N'{selSubId.Replace("'", "''")}'");
                // Search is a contains match over the Arabic name, English name, code, phone and
                // address. A row passes if any one of these columns matches.
                if (!string.IsNullOrEmpty(search))
                    conditions.Add($@"(
                        rc.client_name_ar LIKE N'%{search}%' OR
                        rc.client_name_en LIKE N'%{search}%' OR
                        rc.code           LIKE N'%{search}%' OR
                        rc.phone          LIKE N'%{search}%' OR
                        rc.address        LIKE N'%{search}%')");

                // Territory and rep name columns depend on the language; the rep name falls back
                // to the English name.
                string terrCol = _language == 0 ? "aname" : "ename";
                string empCol  = _language == 0 ? "full_name_ar" : "full_name_en";
                // Visit count and last visit date are correlated subqueries on client_visits,
                // matched by client code and ignoring visits with is_deleted 1. A client with no
                // visits gets 0 and NULL. Rows are sorted by the stored priority text in
                // descending order, then by code.
                string query   = $@"
                    SELECT rc.Id, rc.code, rc.rep_id,
                           rc.client_name_ar, rc.client_name_en,
                           rc.phone, rc.address,
                           rc.latitude, rc.longitude,
                           rc.territory_id,
                           rc.priority, rc.client_status, rc.notes,
                           ISNULL(t.{terrCol}, '')                      AS territory_name,
                           ISNULL(e.{empCol}, e.full_name_en)          AS rep_name,
                           (SELECT COUNT(*) FROM client_visits cv WHERE cv.client_id = rc.code AND ISNULL(cv.is_deleted,0) = 0) AS visits_count,
                           (SELECT MAX(cv.visit_date) FROM client_visits cv WHERE cv.client_id = rc.code AND ISNULL(cv.is_deleted,0) = 0) AS last_visit
                           {SubsidiaryFilter.Select(_hasSub, _language == 0 ? "aname" : "ename")}
                    FROM {TABLE_NAME} rc
                    LEFT JOIN territories t  ON rc.territory_id = t.code
                    LEFT JOIN employees   e  ON rc.rep_id = e.emp_code
                    {SubsidiaryFilter.Join(_hasSub)}
                    WHERE {string.Join(" AND ", conditions)}
                    ORDER BY rc.priority DESC, rc.code";

                // subsidiary_name is read only when the SubsidiaryFilter select added that column.
                // NULL latitude, longitude and last visit become null values on the item.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(query).Rows)
                    _items.Add(new RepClientItem
                    {
                        DbId            = Convert.ToInt32(r["Id"]),
                        Code            = r["code"]?.ToString()?.Trim() ?? "",
                        RepId           = r["rep_id"]?.ToString()?.Trim() ?? "",
                        RepName         = r["rep_name"]?.ToString()?.Trim() ?? "",
                        SubsidiaryName  = r.Table.Columns.Contains("subsidiary_name") ? r["subsidiary_name"]?.ToString()?.Trim() ?? "" : "",
                        ClientNameAr    = r["client_name_ar"]?.ToString()?.Trim() ?? "",
                        ClientNameEn    = r["client_name_en"]?.ToString()?.Trim() ?? "",
                        Phone           = r["phone"]?.ToString()?.Trim() ?? "",
                        Address         = r["address"]?.ToString()?.Trim() ?? "",
                        Latitude        = r["latitude"]  == DBNull.Value ? (decimal?)null : Convert.ToDecimal(r["latitude"]),
                        Longitude       = r["longitude"] == DBNull.Value ? (decimal?)null : Convert.ToDecimal(r["longitude"]),
                        TerritoryCode   = r["territory_id"]?.ToString()?.Trim() ?? "",
                        TerritoryName   = r["territory_name"]?.ToString()?.Trim() ?? "",
                        Priority        = r["priority"]?.ToString()?.Trim() ?? "Normal",
                        ClientStatus    = r["client_status"]?.ToString()?.Trim() ?? "Active",
                        VisitsCount     = Convert.ToInt32(r["visits_count"]),
                        LastVisit       = r["last_visit"] == DBNull.Value ? null : Convert.ToDateTime(r["last_visit"]),
                        Notes           = r["notes"]?.ToString()?.Trim() ?? "",
                    });

                // The label shows how many rows were loaded, for example "12 clients".
                // BtnPrint_Click reuses this text as the report subtitle.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} عميل" : $"{_items.Count} clients";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ══════════════════════════════════════════════════════════════════
        // 💾 حفظ
        // ══════════════════════════════════════════════════════════════════
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // An edit needs edit permission and a new record needs add permission; whether _editId
            // is set decides which check applies.
            if (!string.IsNullOrEmpty(_editId) ? !PermissionGate.CanEdit("salesreps") : !PermissionGate.CanAdd("salesreps")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                // A new client takes its rep from the rep filter, so adding is refused while that
                // filter is on All. An edit keeps the stored rep and ignores this value.
                string selRep = cmbFilterRep.SelectedValue?.ToString()?.Trim() ?? "";
                if (_editId == "" && string.IsNullOrEmpty(selRep)) { msgs.Show(_language == 0 ? "يرجى اختيار المندوب من الفلتر أولاً" : "Select rep from filter first"); return; }

                string nameAr   = txtClientNameAr.Text?.Trim() ?? "";
                string nameEn   = txtClientNameEn.Text?.Trim() ?? "";
                // Either name is enough; the save is refused only when both names are empty.
                if (string.IsNullOrEmpty(nameAr) && string.IsNullOrEmpty(nameEn)) { msgs.Show(_language == 0 ? "يرجى إدخال اسم العميل" : "Enter client name"); return; }

                string phone  = DatabaseHelper.SafeString(txtClientPhone.Text?.Trim() ?? "");
                string addr   = DatabaseHelper.SafeString(txtAddress.Text?.Trim() ?? "");
                string terr   = cmbClientTerritory.SelectedValue?.ToString()?.Trim() ?? "";
                // An empty territory becomes the SQL literal NULL; any other territory becomes a
                // quoted Unicode string.
                string terrV  = string.IsNullOrEmpty(terr) ? "NULL" : $"N'{DatabaseHelper.SafeString(terr)}'";
                string pri    = cmbPriority.SelectedValue?.ToString() ?? "Normal";
                string cst    = cmbClientStatus.SelectedValue?.ToString() ?? "Active";
                string notes  = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");
                // Empty or unparseable coordinates become NULL columns rather than errors.
                // Formatting with the invariant culture keeps a dot as the decimal separator in
                // the SQL, for example 24.7136.
                decimal? lat  = ParseDecimal(txtLatitude.Text);
                decimal? lng  = ParseDecimal(txtLongitude.Text);
                string latV   = lat.HasValue ? lat.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "NULL";
                string lngV   = lng.HasValue ? lng.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "NULL";

                // The UPDATE finds the row by code and changes it only if the row is still not
                // deleted. The rep, the code and the creation columns stay as they are.
                if (_editId != "")
                {
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE {TABLE_NAME} SET
                            client_name_ar = N'{DatabaseHelper.SafeString(nameAr)}',
                            client_name_en = N'{DatabaseHelper.SafeString(nameEn)}',
                            phone          = N'{phone}',
                            address        = N'{addr}',
                            latitude       = {latV},
                            longitude      = {lngV},
                            territory_id   = {terrV},
                            priority       = N'{pri}',
                            client_status  = N'{cst}',
                            notes          = N'{notes}',
                            modified_by    = {App.UserCode},
                            modified_date  = GETDATE()
                        WHERE code = N'{DatabaseHelper.SafeString(_editId)}' AND is_deleted = 0");
                    // The sync service receives the saved field values keyed by the client code.
                    if (_syncService != null)
                    {
                        var vals = new { code=_editId, client_name_ar=nameAr, client_name_en=nameEn, phone, address=addr, latitude=lat, longitude=lng, territory_id=terr, priority=pri, client_status=cst, notes };
                        _syncService.TrackUpdate(TABLE_NAME, 0, vals, vals);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // منع تكرار نفس العميل (بالاسم العربي أو الإنجليزي) لنفس المندوب — السجلات غير المحذوفة فقط.
                    var existing = DatabaseHelper.ExecuteQuery($@"
                        SELECT TOP 1 code FROM {TABLE_NAME}
                        WHERE rep_id = N'{DatabaseHelper.SafeString(selRep)}'
                          AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                          AND ( (N'{DatabaseHelper.SafeString(nameAr)}' <> N'' AND LTRIM(RTRIM(ISNULL(client_name_ar,''))) = LTRIM(RTRIM(N'{DatabaseHelper.SafeString(nameAr)}')))
                             OR (N'{DatabaseHelper.SafeString(nameEn)}' <> N'' AND LTRIM(RTRIM(ISNULL(client_name_en,''))) = LTRIM(RTRIM(N'{DatabaseHelper.SafeString(nameEn)}'))) )");

                    // Both stored and typed names are trimmed before comparison, and each side is
                    // compared only when the typed name is non-empty. Entering only the English
                    // name "Acme" therefore checks client_name_en alone. is_deleted is compared as
                    // text, so rows holding either 1 or true are ignored.
                    if (existing.Rows.Count > 0)
                    {
                        msgs.Show(_language == 0 ? "⚠ العميل مُسند بالفعل لهذا المندوب — لا يمكن التكرار" : "⚠ This client is already assigned to this rep — no duplicates");
                        return;
                    }
                    // The INSERT text contains an @code placeholder. GenerateSequentialCode
                    // receives the table, the code column, the RC- prefix, the width 5 and this
                    // statement. Its return value is the code reported to the user and sent to
                    // sync. Iding and created_by both receive the current user code, and pc_nm the
                    // machine name.
                    var newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "RC-", 5, $@"
                        INSERT INTO {TABLE_NAME}
                            (code, rep_id, client_name_ar, client_name_en,
                             phone, address, latitude, longitude, territory_id,
                             priority, client_status, notes, is_deleted,
                             company_id, created_by, created_date, Iding, pc_nm)
                        VALUES
                            (@code, N'{DatabaseHelper.SafeString(selRep)}',
                             N'{DatabaseHelper.SafeString(nameAr)}', N'{DatabaseHelper.SafeString(nameEn)}',
                             N'{phone}', N'{addr}', {latV}, {lngV}, {terrV},
                             N'{pri}', N'{cst}', N'{notes}', 0,
                             {App.CompanyId}, {App.UserCode}, GETDATE(),
                             {App.UserCode}, N'{Environment.MachineName}')");
                    DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM rep_clients");
                    if (_syncService != null)
                    {
                        var vals = new { code=newCode, rep_id=selRep, client_name_ar=nameAr, client_name_en=nameEn, phone, address=addr, latitude=lat, longitude=lng, territory_id=terr, priority=pri, client_status=cst, notes };
                        _syncService.TrackInsert(TABLE_NAME, 0, vals);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }
                // Both paths reload the grid and reset the form, which clears _editId. A second
                // Save press therefore adds a new client instead of updating the previous one.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Accepts a dot, a comma or an Arabic comma as the decimal separator by turning both kinds
        /// of comma into dots. For example, "24،7136" becomes 24.7136. The invariant culture is
        /// tried first, then the current culture. Blank input, or input neither culture can parse,
        /// returns null.
        /// </summary>
        private static decimal? ParseDecimal(string? s)
        {
            if (string.IsNullOrWhiteSpace(s)) return null;
            s = s.Trim().Replace("،", ".").Replace(",", ".");   // استبدال الفاصلة العربية
            if (decimal.TryParse(s, System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out var v)) return v;
            if (decimal.TryParse(s, out v)) return v;
            return null;
        }

        /// <summary>
        /// Resets the form to a new client with no territory, Normal priority (index 2) and Active
        /// status (index 0). Its parameters are nullable so that the constructor and other handlers
        /// can call it with nulls. Focus moves to the Arabic name box.
        /// </summary>
        private void BtnNew_Click(object? s, RoutedEventArgs? e)
        {
            _editId = "";
            txtClientNameAr.Text = ""; txtClientNameEn.Text = "";
            txtClientPhone.Text  = ""; txtAddress.Text      = "";
            txtNotes.Text        = ""; txtLatitude.Text     = ""; txtLongitude.Text = "";
            cmbClientTerritory.SelectedIndex = 0;
            cmbPriority.SelectedIndex        = 2;
            cmbClientStatus.SelectedIndex    = 0;
            txtClientNameAr.Focus();
        }

        /// <summary>
        /// Deletion needs a selected client that is still in the current filtered list. A client
        /// with visits is refused before any confirmation. The row is soft-deleted by setting
        /// is_deleted, then the grid is reloaded and the form reset.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (_editId == "") return;
            var item = _items.FirstOrDefault(x => x.Code == _editId);
            if (item == null) return;
            // VisitsCount comes from LoadData, which counts only visits not marked deleted.
            if (item.VisitsCount > 0)
            {
                msgs.Show(_language == 0
                    ? $"لا يمكن حذف العميل — مرتبط بـ {item.VisitsCount} زيارة"
                    : $"Cannot delete — linked to {item.VisitsCount} visits");
                return;
            }
            // msk_ask.Show returns false when the user declines, and the delete then stops.
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا العميل؟" : "Delete this client?")) return;
            try
            {
                DatabaseHelper.ExecuteNonQuery($@"
                    UPDATE {TABLE_NAME}
                    SET is_deleted = 1, modified_by = {App.UserCode}, modified_date = GETDATE()
                    WHERE code = N'{DatabaseHelper.SafeString(_editId)}'");
                // The sync service receives the code together with the deleted flag.
                if (_syncService != null) { var vals2 = new { code=_editId, is_deleted=true }; _syncService.TrackUpdate(TABLE_NAME, 0, vals2, vals2); }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ══════════════════════════════════════════════════════════════════
        // 🧹 إزالة المكرر: نفس العميل (الاسم) مكرر عدة مرات لنفس المندوب
        // ══════════════════════════════════════════════════════════════════
        private void BtnRemoveDuplicates_Click(object s, RoutedEventArgs e)
        {
            // Requires delete permission. The process covers every non-deleted row in the table,
            // not only the rows matching the page's filters.
            if (!PermissionGate.CanDelete("salesreps")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية الحذف" : "❌ No delete permission"); return; }
            // The name key uses the Arabic name if non-empty, else the English name, else the code
            // when the English name is NULL. Two specific characters are removed and a third
            // becomes a space. Double spaces are replaced in a single pass, so three spaces become
            // two, then the key is lowercased and trimmed. Rows are numbered within each rep and
            // key by visit count descending, then Id ascending, and only groups of two or more
            // rows are returned. vcnt counts every visit row, including soft-deleted ones.
            try
            {
                // نعتبر العميل مكرراً إذا تكرر نفس الاسم (بعد التطبيع) لنفس المندوب.
                // نُبقي على النسخة صاحبة أكثر زيارات، ولا نحذف أبداً عميلاً له زيارات. تجاهل المُحذوفة والفارغ.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    WITH g AS (
                        SELECT rc.code, rc.Id, rc.rep_id,
                               LTRIM(RTRIM(LOWER(REPLACE(REPLACE(REPLACE(REPLACE(
                        COALESCE(NULLIF(rc.client_name_ar,''), rc.client_name_en, rc.code),
                        NCHAR(1600), N''), NCHAR(8207), N''), NCHAR(160), N' '), N'  ', N' ')))) AS nkey,
                               (SELECT COUNT(*) FROM client_visits cv WHERE cv.client_id = rc.code) AS vcnt
                        FROM rep_clients rc
                        WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), rc.is_deleted)), '0') NOT IN ('1','true')
                    ),
                    ranked AS (
                        SELECT code, Id, rep_id, nkey, vcnt,
                               COUNT(*)     OVER (PARTITION BY rep_id, nkey) AS grpcnt,
                               ROW_NUMBER() OVER (PARTITION BY rep_id, nkey ORDER BY vcnt DESC, Id ASC) AS rn
                        FROM g WHERE nkey <> N''
                    )
                    SELECT code, grpcnt, rn, vcnt FROM ranked WHERE grpcnt > 1");
                // Example: one rep has three rows sharing a key, with visit counts 4, 0 and 2 and
                // Ids 10, 11 and 12. They get rn 1 for Id 10, rn 2 for Id 12 and rn 3 for Id 11.
                // Id 10 is kept, Id 12 is counted in withVisits, and only Id 11 is queued for
                // deletion.
                int dupRows = dt.Rows.Count;
                var codesToDelete = new List<string>();
                int withVisits = 0;
                foreach (DataRow r in dt.Rows)
                {
                    int rn   = Convert.ToInt32(r["rn"]);
                    int vcnt = Convert.ToInt32(r["vcnt"]);
                    if (rn > 1)
                    {
                        if (vcnt > 0) withVisits++;
                        else codesToDelete.Add(r["code"]?.ToString() ?? "");
                    }
                }
                int cnt = codesToDelete.Count;
                // When nothing can be deleted, the message separates having no duplicate groups
                // from having duplicates that are all protected by visits.
                if (cnt == 0)
                {
                    msgs.Show(dupRows == 0
                        ? (_language == 0 ? "لا يوجد تكرار للإزالة" : "No duplicates to remove")
                        : withVisits > 0
                            ? (_language == 0
                                ? $"يوجد {withVisits} عميل مكرر لكن له زيارات مسجّلة، فلا يُحذف.\nانقل الزيارات أو احذفها أولاً."
                                : $"{withVisits} duplicate client(s) have recorded visits and cannot be removed.\nMove or delete the visits first.")
                            : (_language == 0 ? "لا يوجد تكرار للإزالة" : "No duplicates to remove"));
                    return;
                }
                if (!msk_ask.Show(_language == 0
                        ? $"سيتم إزالة {cnt} عميل مكرر (مع الإبقاء على نسخة واحدة لكل مندوب، وبدون المساس بالعملاء الذين لديهم زيارات). متابعة؟"
                        : $"Remove {cnt} duplicate client(s) (keeping one per rep, never touching clients with visits)?"))
                    return;

                // Each code is soft-deleted by its own UPDATE and sync call. An exception part-way
                // through stops the loop: rows already updated stay deleted, and the reload and
                // form reset are skipped.
                int deleted = 0;
                foreach (string code in codesToDelete)
                {
                    if (string.IsNullOrEmpty(code)) continue;
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE {TABLE_NAME}
                        SET is_deleted = 1, modified_by = {App.UserCode}, modified_date = GETDATE()
                        WHERE code = N'{DatabaseHelper.SafeString(code)}'");
                    if (_syncService != null) { var vals2 = new { code, is_deleted = true }; _syncService.TrackUpdate(TABLE_NAME, 0, vals2, vals2); }
                    deleted++;
                }
                UpdateStatus(_language == 0 ? $"✅ تم إزالة {deleted} عميل مكرر" : $"✅ Removed {deleted} duplicate(s)", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ══════════════════════════════════════════════════════════════════
        // 👁️ نقر على صف
        // ══════════════════════════════════════════════════════════════════
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Copies the selected row into the form and makes it the edit target. Coordinates are
            // written with the invariant culture so ParseDecimal reads them back unchanged. When
            // the selection becomes null, as when LoadData clears the list, the form and _editId
            // keep their previous values.
            if (dgData.SelectedItem is RepClientItem item)
            {
                _editId             = item.Code;
                txtClientNameAr.Text = item.ClientNameAr;
                txtClientNameEn.Text = item.ClientNameEn;
                txtClientPhone.Text  = item.Phone;
                txtAddress.Text      = item.Address;
                txtLatitude.Text     = item.Latitude.HasValue  ? item.Latitude.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)  : "";
                txtLongitude.Text    = item.Longitude.HasValue ? item.Longitude.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "";
                cmbClientTerritory.SelectedValue = item.TerritoryCode;
                cmbPriority.SelectedValue        = item.Priority;
                cmbClientStatus.SelectedValue    = item.ClientStatus;
                txtNotes.Text        = item.Notes;
            }
        }

        /// <summary>
        /// Opens the help window as a modal dialog, with the page's language and theme and owned by
        /// the page's window.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var help = new RepClientsHelpWindow(_language);
            help.ApplyTheme(_isDarkMode);
            help.Owner = Window.GetWindow(this);
            help.ShowDialog();
        }

        // ══════════════════════════════════════════════════════════════════
        // 🗺️ أزرار الموقع
        // ══════════════════════════════════════════════════════════════════
        private void BtnOpenMap_Click(object s, RoutedEventArgs e)
        {
            // The map and copy buttons read the client from the button's Tag. HasLocation is
            // checked first, which makes the null-forgiving Latitude and Longitude reads below
            // valid.
            try
            {
                var btn = s as Button;
                if (btn?.Tag is RepClientItem item && item.HasLocation)
                {
                    var preview = new MapPreviewWindow(item.Latitude!.Value, item.Longitude!.Value, item.ClientName, item.Address, _language)
                    { Owner = Window.GetWindow(this) };
                    preview.ShowDialog();
                    UpdateStatus(_language == 0 ? "🗺️ تم عرض الخريطة" : "🗺️ Map shown", true);
                }
                else UpdateStatus(_language == 0 ? "لا توجد إحداثيات لهذا العميل" : "No coordinates for this client", false);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Puts item.LocationClipboard on the clipboard as text; clipboard errors are reported in
        /// the status bar.
        /// </summary>
        private void BtnCopyLocation_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var btn = s as Button;
                if (btn?.Tag is RepClientItem item && item.HasLocation)
                {
                    Clipboard.SetText(item.LocationClipboard);
                    UpdateStatus(_language == 0 ? "📋 تم نسخ الإحداثيات: " + item.LocationClipboard : "📋 Coordinates copied: " + item.LocationClipboard, true);
                }
                else UpdateStatus(_language == 0 ? "لا توجد إحداثيات لهذا العميل" : "No coordinates for this client", false);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only fills the latitude and longitude boxes; nothing is saved until Save is pressed.
        /// </summary>
        private void BtnPasteLocation_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Clipboard content that is not text is treated as empty.
                string raw = Clipboard.ContainsText() ? Clipboard.GetText() : "";
                if (string.IsNullOrWhiteSpace(raw)) { UpdateStatus(_language == 0 ? "الحافظة فاضية" : "Clipboard is empty", false); return; }
                var parsed = ExtractLatLng(raw);
                decimal? lat = parsed.Lat, lng = parsed.Lng;
                if (lat.HasValue && lng.HasValue)
                {
                    txtLatitude.Text  = lat.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    txtLongitude.Text = lng.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    UpdateStatus(_language == 0 ? "✅ تم لصق الإحداثيات" : "✅ Coordinates pasted", true);
                }
                else UpdateStatus(_language == 0 ? "تعذر استخراج إحداثيات من الحافظة" : "Could not extract coordinates from clipboard", false);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // استخراج إحداثيات من نص لصقه المستخدم:
        //  1) درجات:    38°52'14.4"N 9°51'26.5"E   أو  38°52'14.4"N, 9°51'26.5"E
        //  2) رابط قوقل: https://www.google.com/maps/@38.871790,9.857361,12z
        //  3) عشري مفصول: 38.871790, 9.857361   أو   38.871790,9.857361
        private static (decimal? Lat, decimal? Lng) ExtractLatLng(string raw)
        {
            // 1) درجات مزدوجة
            var dmsRx = new System.Text.RegularExpressions.Regex(
                @"(\d{1,3})\s*°\s*(\d{1,2})\s*['′]\s*(\d{1,2}(?:\.\d+)?)\s*[""″]?\s*([NSEW])",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Each match captures degrees, minutes, seconds and a hemisphere letter, and at least
            // two matches are needed. The value is degrees plus minutes/60 plus seconds/3600,
            // negated for S or W. For example, 38°52'14.4"N gives 38 + 0.8667 + 0.004, about
            // 38.8707, and 9°51'26.5"E gives about 9.8574. N and S set the latitude, E and W set
            // the longitude, and a later match overwrites an earlier one.
            var dmsM = dmsRx.Matches(raw);
            if (dmsM.Count >= 2)
            {
                decimal? lat = null, lng = null;
                foreach (System.Text.RegularExpressions.Match m in dmsM)
                {
                    if (!decimal.TryParse(m.Groups[1].Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d)) continue;
                    if (!decimal.TryParse(m.Groups[2].Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var mi)) continue;
                    if (!decimal.TryParse(m.Groups[3].Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var s)) continue;
                    char card = char.ToUpperInvariant(m.Groups[4].Value[0]);
                    decimal v = d + (mi / 60m) + (s / 3600m);
                    if (card == 'S' || card == 'W') v = -v;
                    if (card == 'N' || card == 'S') lat = v; else lng = v;
                }
                // If either value is missing or out of range, the degree result is dropped and the
                // other formats are tried.
                if (lat.HasValue && lng.HasValue && lat >= -90 && lat <= 90 && lng >= -180 && lng <= 180)
                    return (lat, lng);
            }

            // 2) رابط قوقل @lat,lng,zoom
            var gm = System.Text.RegularExpressions.Regex.Match(raw, @"@(-?\d{1,3}\.\d+),(-?\d{1,3}\.\d+)");
            // Needs an @ followed by two decimals that both contain a point. From
            // "@38.871790,9.857361,12z" it returns 38.871790 and 9.857361, and the zoom part is
            // ignored.
            if (gm.Success
                && decimal.TryParse(gm.Groups[1].Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var gLat)
                && decimal.TryParse(gm.Groups[2].Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var gLng)
                && gLat >= -90 && gLat <= 90 && gLng >= -180 && gLng <= 180)
                return (gLat, gLng);

            // 3) عشري مفصول بفاصلة (بأي جوار من الأرقام)
            var decRx = System.Text.RegularExpressions.Regex.Match(raw, @"(-?\d{1,3}\.\d+)\s*[,،]\s*(-?\d{1,3}\.\d+)");
            // The first pair of dotted decimals separated by a comma or an Arabic comma is read as
            // latitude, then longitude, with the same range checks. The order is never swapped, so
            // "9.857361, 38.871790" yields latitude 9.857361.
            if (decRx.Success
                && decimal.TryParse(decRx.Groups[1].Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var a)
                && decimal.TryParse(decRx.Groups[2].Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var b)
                && a >= -90 && a <= 90 && b >= -180 && b <= 180)
                return (a, b);

            // Returns two nulls when no format yields an in-range pair.
            return (null, null);
        }

        /// <summary>
        /// Fills the shared App report fields and arrays from the loaded rows, then opens the print
        /// preview. Nothing is printed when no rows are loaded.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = txtRecordsCount.Text;
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // The report settings live in shared App state, so every width, height and label
                // slot is reset before this report's values are set. Only columns 1 to 10 then
                // receive non-zero widths.
                for (int i = 1; i <= 10; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2;  i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 10; i++) App.rep_cols_h[i] = 0;
                for (int i = 11; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                App.rep_cols_w[1]  = 2.5;
                App.rep_cols_w[2]  = 5.0;
                App.rep_cols_w[3]  = 2.5;
                App.rep_cols_w[4]  = 5.0;
                App.rep_cols_w[5]  = 2.5;
                App.rep_cols_w[6]  = 3.5;
                App.rep_cols_w[7]  = 2.0;
                App.rep_cols_w[8]  = 2.0;
                App.rep_cols_w[9]  = 2.0;
                App.rep_cols_w[10] = 2.0;
                // Headers are read from the grid columns, so the printed column names follow the
                // language set in ApplyLanguage.
                App.rep_cols[1]  = colCode.Header?.ToString() ?? "";
                App.rep_cols[2]  = colClientName.Header?.ToString() ?? "";
                App.rep_cols[3]  = colPhone.Header?.ToString() ?? "";
                App.rep_cols[4]  = colAddress.Header?.ToString() ?? "";
                App.rep_cols[5]  = colTerritory.Header?.ToString() ?? "";
                App.rep_cols[6]  = colLocation.Header?.ToString() ?? "";
                App.rep_cols[7]  = colPriority.Header?.ToString() ?? "";
                App.rep_cols[8]  = colVisitsCount.Header?.ToString() ?? "";
                App.rep_cols[9]  = colLastVisit.Header?.ToString() ?? "";
                App.rep_cols[10] = colStatus.Header?.ToString() ?? "";
                // Each array has one slot more than there are rows. Only the first _items.Count
                // slots of data1 to data10 are filled; all other slots stay null.
                int count = _items.Count + 1;
                App.data1=new string[count]; App.data2=new string[count]; App.data3=new string[count]; App.data4=new string[count];
                App.data5=new string[count]; App.data6=new string[count]; App.data7=new string[count]; App.data8=new string[count];
                App.data9=new string[count]; App.data10=new string[count]; App.data11=new string[count]; App.data12=new string[count];
                App.data13=new string[count]; App.data14=new string[count]; App.data15=new string[count]; App.data16=new string[count];
                App.data17=new string[count]; App.data18=new string[count]; App.data19=new string[count]; App.data20=new string[count];
                App.data21=new string[count]; App.data22=new string[count]; App.data23=new string[count]; App.data24=new string[count];
                App.data25=new string[count]; App.data26=new string[count];
                App.datasignature1=new string[count]; App.datasignature2=new string[count]; App.datasignature3=new string[count]; App.datasignature4=new string[count];
                App.datasignature5=new string[count]; App.datasignature6=new string[count]; App.datasignature7=new string[count]; App.datasignature8=new string[count];
                App.datasignature9=new string[count]; App.datasignature10=new string[count]; App.datasignature11=new string[count]; App.datasignature12=new string[count];
                App.datasignature13=new string[count]; App.datasignature14=new string[count]; App.datalast1=new string[count]; App.datalast2=new string[count];
                App.datalast3=new string[count]; App.datalast4=new string[count]; App.datalast5=new string[count]; App.datalast6=new string[count];
                App.datalast7=new string[count]; App.datalast8=new string[count]; App.datalast9=new string[count]; App.datalast10=new string[count];
                App.datalast11=new string[count]; App.datalast12=new string[count]; App.datalast13=new string[count]; App.datalast14=new string[count];
                App.data_back_color=new System.Drawing.Color[count]; App.data_Fore_color=new System.Drawing.Color[count];
                // Row i of the list goes to index i of each array, and data1 to data10 follow the
                // same column order as rep_cols 1 to 10.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i]  = _items[i].Code;
                    App.data2[i]  = _items[i].ClientName;
                    App.data3[i]  = _items[i].Phone;
                    App.data4[i]  = _items[i].Address;
                    App.data5[i]  = _items[i].TerritoryName;
                    App.data6[i]  = _items[i].LocationDisplay;
                    App.data7[i]  = _items[i].PriorityDisplay;
                    App.data8[i]  = _items[i].VisitsCount.ToString();
                    App.data9[i]  = _items[i].LastVisitDisplay;
                    App.data10[i] = _items[i].StatusDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode); preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Collapses the page without removing it, so its form contents and loaded rows remain.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside the desktop window, the page is closed through that window. Otherwise it detaches
        /// itself from a ContentControl parent, and with any other parent nothing happens.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop dsk) { dsk.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// The toast call runs in its own try block and its failures are ignored, so the status
        /// text and the green or red indicator still update.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text       = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces brushes under fixed keys in the page's resource dictionary and sets the main
        /// grid and form card backgrounds directly. It then refreshes the grid items so rows are
        /// redrawn with the new brushes. The flag is stored for the windows this page opens later.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"]  = TB("#0F172A");
                Resources["CardBackgroundBrush"]  = TB("#1E293B");
                Resources["GridHeaderBrush"]      = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"]         = TB("#1E293B");
                Resources["GridAltRowBrush"]      = TB("#273548");
                Resources["GridTextBrush"]        = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"]     = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"]  = TB("#F1F5F9");
                Resources["CardBackgroundBrush"]  = Brushes.White;
                Resources["GridHeaderBrush"]      = TB("#475569");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"]         = Brushes.White;
                Resources["GridAltRowBrush"]      = TB("#F8FAFC");
                Resources["GridTextBrush"]        = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"]     = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a hex color string on every call.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Called once from the constructor. Language 0 sets Arabic text and right-to-left layout;
        /// any other value sets English and left-to-right. The column headers set here are also the
        /// headers BtnPrint_Click prints.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text    = "عملاء المندوب";
                txtPageSubtitle.Text = "ربط العملاء بالمندوبين وتحديد الأولوية والحالة";
                lblGridTitle.Text    = "قائمة عملاء المندوب";
                txtStatus.Text       = "جاهز";
                lblFilterRep.Text    = "👤 المندوب:";
                lblFilterTerritory.Text = "🗺️ المنطقة:";
                lblFilterStatus.Text    = "📊 الحالة:";
                lblFilterSearch.Text    = "🔍 بحث:";
                txtClearFiltersBtn.Text = "مسح";
                lblClientNameAr.Text = "🏢 اسم العميل (عربي) *:"; lblClientNameEn.Text = "🏢 الاسم (إنجليزي):";
                lblClientPhone.Text  = "📱 الهاتف:";               lblAddress.Text     = "📍 العنوان:";
                lblClientTerritory.Text = "🗺️ المنطقة:";           lblPriority.Text    = "⭐ الأولوية:";
                lblClientStatus.Text = "📊 الحالة:";               lblLatitude.Text    = "🌐 خط العرض:";
                lblLongitude.Text = "🌐 خط الطول:";
                txtPasteLocationBtn.Text = "لصق من الحافظة";
                lblNotes.Text = "📎 ملاحظات:";
                txtSaveBtn.Text  = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtRemoveDupBtn.Text = "إزالة المكرر";
                colCode.Header         = "الكود";     colClientName.Header = "اسم العميل";
                colRepName.Header      = "المندوب";
                colSubsidiary.Header   = "الشركة";
                colPhone.Header      = "الهاتف";    colAddress.Header   = "العنوان";
                colTerritory.Header  = "المنطقة";   colLocation.Header  = "GPS";   colLocationActions.Header = "موقع";
                colPriority.Header   = "الأولوية";  colVisitsCount.Header = "الزيارات"; colLastVisit.Header = "آخر زيارة";
                colStatus.Header     = "الحالة";
                txtHint.Text = "💡 الفلاتر تعمل سويًا | استخدم 🗺️ لفتح الخريطة و 📋 لنسخ الإحداثيات";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text    = "Rep Clients";
                txtPageSubtitle.Text = "Link clients to reps with priority and status";
                lblGridTitle.Text    = "Rep Clients List";
                txtStatus.Text       = "Ready";
                lblFilterRep.Text    = "👤 Rep:";
                lblFilterTerritory.Text = "🗺️ Territory:";
                lblFilterStatus.Text    = "📊 Status:";
                lblFilterSearch.Text    = "🔍 Search:";
                txtClearFiltersBtn.Text = "Clear";
                lblClientNameAr.Text = "🏢 Client Name (Ar) *:"; lblClientNameEn.Text = "🏢 Name (En):";
                lblClientPhone.Text  = "📱 Phone:";               lblAddress.Text     = "📍 Address:";
                lblClientTerritory.Text = "🗺️ Territory:";        lblPriority.Text    = "⭐ Priority:";
                lblClientStatus.Text = "📊 Status:";              lblLatitude.Text    = "🌐 Latitude:";
                lblLongitude.Text = "🌐 Longitude:";
                txtPasteLocationBtn.Text = "Paste from Clipboard";
                lblNotes.Text = "📎 Notes:";
                txtSaveBtn.Text  = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtRemoveDupBtn.Text = "Remove Dups";
                colCode.Header         = "Code";    colClientName.Header = "Client";
                colRepName.Header      = "Rep";
                colSubsidiary.Header   = "Company";
                colPhone.Header      = "Phone";   colAddress.Header   = "Address";
                colTerritory.Header  = "Territory"; colLocation.Header = "GPS"; colLocationActions.Header = "Map";
                colPriority.Header   = "Priority"; colVisitsCount.Header = "Visits"; colLastVisit.Header = "Last Visit";
                colStatus.Header     = "Status";
                txtHint.Text = "💡 Filters combine | Use 🗺️ to open map and 📋 to copy coordinates";
            }
        }
    }
}
