/*
 * Shows a page for setting each sales rep's monthly targets and comparing them with the visits and
 * new clients the rep recorded that month. The constructor checks access, fills the month, rep and
 * company pickers, applies language and theme, binds the grid to _items and loads the current
 * month. LoadData reads sales_targets for the chosen year and month, adds rep, territory and
 * optional company names, and counts each rep's visits and new clients in that month with
 * subqueries. Picking a grid row fills the form and sets _editId, _editYear and _editMonth. Save
 * then updates that row, or otherwise revives a soft-deleted row or inserts a new one, and
 * reloads. Print copies the loaded rows into static App fields that the print preview window
 * reads.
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

namespace Work_Hub.salesreps.salesreps2
{
    public partial class SalesTargetsPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table name placed into the SELECT, UPDATE, existence-check and INSERT statements below.
        /// </summary>
        private const string TABLE_NAME = "sales_targets";
        /// <summary>
        /// Bound once to dgData in the constructor, so LoadData only clears and refills it and the
        /// grid follows without rebinding. Print reads its rows in grid order.
        /// </summary>
        private ObservableCollection<SalesTargetItem> _items = new();
        /// <summary>
        /// 0 selects the Arabic texts, Arabic name columns and right-to-left layout. Any other
        /// value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Rep id of the row picked in the grid. Empty means Save inserts, and a value means Save
        /// updates that rep's target. Every LoadData clears it.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Period of the row being edited, copied from _loadedYear and _loadedMonth when a row is
        /// picked. An update therefore writes to the month the grid shows, even if the year box or
        /// month picker changed after loading.
        /// </summary>
        private int _editYear, _editMonth;
        /// <summary>
        /// Stays null when no connection string is set or the service cannot be created. Every sync
        /// call below checks for null first.
        /// </summary>
        private Services.SyncService? _syncService;
        /// <summary>
        /// Year and month used by the last LoadData, which is the period the grid currently shows.
        /// </summary>
        private int _loadedYear, _loadedMonth;

        public SalesTargetsPage()
        {
            InitializeComponent();
            // When access is denied the constructor returns here, and the page is left with no
            // data, pickers, language or theme applied.
            if (!PermissionGate.RequireAccess(this, "salesreps", true)) return;
            // Button permissions are applied on Loaded, once the page is in its window, and not
            // during construction.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "salesreps");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Any error while creating the sync service is swallowed, so the page still works
            // without change tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }

            txtYear.Text = DateTime.Today.Year.ToString();
            // The pickers must be filled before LoadData runs, because LoadData reads the selected
            // month, rep filter and company filter.
            LoadCombos();
            LoadSubsidiaries();
            ApplyLanguage(); ApplyTheme(_isDarkMode);
            // The grid is bound before the first load so the rows added by LoadData appear at
            // once.
            dgData.ItemsSource = _items;
            LoadData();
        }

        /// <summary>
        /// Set by LoadSubsidiaries. It tells SubsidiaryFilter whether to add its company column,
        /// join and condition to the load query.
        /// </summary>
        private bool _hasSub;

        private void LoadSubsidiaries()
        {
            // Returns the company list, whether the company filter should be shown, and the flag
            // kept in _hasSub.
            var (list, show, hasSub) = SubsidiaryFilter.Load(_language);
            _hasSub = hasSub;
            cmbFilterSubsidiary.ItemsSource = list;
            cmbFilterSubsidiary.DisplayMemberPath = "Name"; cmbFilterSubsidiary.SelectedValuePath = "Id";
            // The first list entry is preselected. LoadData reads the selected value as a string,
            // and any value that is not a string gives an empty company filter.
            cmbFilterSubsidiary.SelectedIndex = 0;
            var v = show ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = v; cmbFilterSubsidiary.Visibility = v;
            // The company grid column is hidden or shown together with the filter.
            if (colSubsidiary != null) colSubsidiary.Visibility = v;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        // ════════════════════════════════════════
        private void LoadCombos()
        {
            // Index 0 is an empty placeholder so that months[m] maps month numbers 1 to 12
            // directly to their Arabic names.
            var months = new[] { "", "يناير","فبراير","مارس","أبريل","مايو","يونيو",
                "يوليو","أغسطس","سبتمبر","أكتوبر","نوفمبر","ديسمبر" };
            var monthList = new List<KeyValuePair<int, string>>();
            for (int m = 1; m <= 12; m++)
                monthList.Add(new(m, _language == 0 ? $"{m} - {months[m]}" : $"{m} - {new DateTime(2000, m, 1):MMMM}"));
            cmbMonth.ItemsSource = monthList; cmbMonth.DisplayMemberPath = "Value"; cmbMonth.SelectedValuePath = "Key";
            // Preselects the current month. Keys are ints, which LoadData and Save test for with
            // "is int".
            cmbMonth.SelectedValue = DateTime.Today.Month;
            LoadRepsCombos();
        }

        private void LoadRepsCombos()
        {
            try
            {
                // The rep name uses the Arabic column in Arabic mode, and ISNULL falls back to the
                // English name when that column is null.
                string na = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT sr.emp_code, ISNULL(e.{na}, e.full_name_en) AS ename
                    FROM sales_reps sr
                    LEFT JOIN employees e ON sr.emp_code = e.emp_code
                    WHERE sr.is_active=1 AND sr.is_deleted=0
                    ORDER BY sr.emp_code");
                // The filter list starts with an empty key meaning all reps, and LoadData adds no
                // rep condition for it. The form picker cmbRep gets the same reps but no "All"
                // entry.
                var allList = new List<KeyValuePair<string, string>> { new("", _language == 0 ? "— الكل —" : "— All —") };
                var repsList = new List<KeyValuePair<string, string>>();
                foreach (DataRow row in dt.Rows)
                {
                    // Codes are trimmed so they compare equal to the trimmed RepId values used in
                    // selection and in Save's rep check.
                    string c = row["emp_code"]?.ToString()?.Trim() ?? "";
                    string n = c + " - " + row["ename"]?.ToString()?.Trim();
                    allList.Add(new(c, n)); repsList.Add(new(c, n));
                }
                cmbFilterRep.ItemsSource = allList; cmbFilterRep.DisplayMemberPath = "Value"; cmbFilterRep.SelectedValuePath = "Key";
                cmbFilterRep.SelectedIndex = 0;
                cmbRep.ItemsSource = repsList; cmbRep.DisplayMemberPath = "Value"; cmbRep.SelectedValuePath = "Key";
                if (repsList.Count > 0) cmbRep.SelectedIndex = 0;
            }
            catch { }
        }

        // ════════════════════════════════════════
        // LOAD DATA
        // ════════════════════════════════════════
        private void BtnLoad_Click(object s, RoutedEventArgs e) => LoadData();

        private void LoadData()
        {
            // Clearing _editId ends edit mode on every reload, so the next Save inserts unless a
            // row is picked again.
            _items.Clear(); _editId = "";
            try
            {
                // Year text that does not parse falls back to the current year. A missing month
                // selection falls back to the current month.
                int year = int.TryParse(txtYear.Text, out int y) ? y : DateTime.Today.Year;
                int month = cmbMonth.SelectedValue is int m ? m : DateTime.Today.Month;
                string filterRep = cmbFilterRep.SelectedValue?.ToString()?.Trim() ?? "";
                // Stored so a later row selection edits the period actually shown.
                _loadedYear = year;
                _loadedMonth = month;
                string fromDate = $"{year}-{month:D2}-01";
                // Example: year 2024, month 2 gives "2024-02-01" to "2024-02-29", because
                // DaysInMonth accounts for leap years.
                string toDate = $"{year}-{month:D2}-{DateTime.DaysInMonth(year, month):D2}";
                string na = _language == 0 ? "full_name_ar" : "full_name_en";
                string ta = _language == 0 ? "aname" : "ename";

                string subFilter = cmbFilterSubsidiary.SelectedValue as string ?? "";
                // Apostrophes in the rep code are doubled so the value stays inside the N''
                // literal.
                string whereExtra = string.IsNullOrEmpty(filterRep) ? "" : " AND st.rep_id = N'" + filterRep.Replace("'", "''") + "'";
                // Adds the company condition, if any, against the employees alias e.
                whereExtra += SubsidiaryFilter.Where(subFilter, _hasSub, "e");

                // LEFT JOINs keep targets whose rep has no sales_reps or employees row, and such
                // rows show empty names. The client count's upper bound carries 23:59:59 so rows
                // created during the last day still count. The visit bound has no time part.
                // COUNT(*) always returns a number, so the two actual columns are never null.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT st.Id, st.rep_id,
                           st.target_visits, st.target_new_clients, st.target_amount, st.notes,
                           ISNULL(e.{na}, e.full_name_en)   AS rep_name,
                           ISNULL(t.{ta}, '')               AS territory_name,
                           (SELECT COUNT(*) FROM client_visits cv
                            WHERE cv.rep_id = st.rep_id AND ISNULL(cv.is_deleted,0) = 0
                              AND cv.visit_date BETWEEN '{fromDate}' AND '{toDate}') AS actual_visits,
                           (SELECT COUNT(*) FROM rep_clients rc
                            WHERE rc.rep_id = st.rep_id AND ISNULL(rc.is_deleted,0) = 0
                              AND rc.created_date BETWEEN '{fromDate}' AND '{toDate} 23:59:59') AS actual_new_clients
                           {SubsidiaryFilter.Select(_hasSub, ta)}
                    FROM {TABLE_NAME} st
                    LEFT JOIN sales_reps sr ON st.rep_id    = sr.emp_code
                    LEFT JOIN employees  e  ON sr.emp_code  = e.emp_code
                    LEFT JOIN territories t ON sr.territory_id = t.code
                    {SubsidiaryFilter.Join(_hasSub)}
                    WHERE st.target_year={year} AND st.target_month={month} AND st.is_deleted=0
                    {whereExtra}
                    ORDER BY rep_name");

                // Null target columns become 0. subsidiary_name is read only when the company
                // SELECT fragment added that column.
                foreach (DataRow row in dt.Rows)
                    _items.Add(new SalesTargetItem
                    {
                        DbId = Convert.ToInt32(row["Id"]),
                        RepId = row["rep_id"]?.ToString()?.Trim() ?? "",
                        RepName = row["rep_name"]?.ToString()?.Trim() ?? "",
                        SubsidiaryName = row.Table.Columns.Contains("subsidiary_name") ? (row["subsidiary_name"]?.ToString()?.Trim() ?? "") : "",
                        TerritoryName = row["territory_name"]?.ToString()?.Trim() ?? "",
                        TargetVisits = row["target_visits"] != DBNull.Value ? Convert.ToInt32(row["target_visits"]) : 0,
                        ActualVisits = Convert.ToInt32(row["actual_visits"]),
                        TargetNewClients = row["target_new_clients"] != DBNull.Value ? Convert.ToInt32(row["target_new_clients"]) : 0,
                        ActualNewClients = Convert.ToInt32(row["actual_new_clients"]),
                        TargetAmount = row["target_amount"] != DBNull.Value ? Convert.ToDecimal(row["target_amount"]) : 0,
                        Notes = row["notes"]?.ToString()?.Trim() ?? "",
                    });

                // The record count text is also used as a print sub-header.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} مندوب" : $"{_items.Count} reps";
                UpdateStatus(_language == 0 ? "تم التحميل" : "Loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ════════════════════════════════════════
        // SAVE
        // ════════════════════════════════════════
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // A new target needs the add permission, and editing a picked row needs the edit
            // permission.
            if (!(string.IsNullOrEmpty(_editId) ? PermissionGate.CanAdd("salesreps") : PermissionGate.CanEdit("salesreps")))
            { Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                string repId = cmbRep.SelectedValue?.ToString()?.Trim() ?? "";
                if (string.IsNullOrEmpty(repId)) { Tools.msgs.Show(_language == 0 ? "يرجى اختيار المندوب" : "Select rep"); return; }

                int year = int.TryParse(txtYear.Text, out int y) ? y : DateTime.Today.Year;
                int month = cmbMonth.SelectedValue is int m ? m : DateTime.Today.Month;
                // Numbers that do not parse, including blank boxes, are saved as 0.
                int tv = int.TryParse(txtTargetVisits.Text, out int v) ? v : 0;
                int tnc = int.TryParse(txtTargetClients.Text, out int c) ? c : 0;
                decimal ta = decimal.TryParse(txtTargetAmount.Text, out decimal a) ? a : 0;
                string notes = Data.DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");
                // The amount is parsed in the current culture but written with the invariant
                // culture, so the SQL always gets a dot separator; for example, 1500.5 becomes
                // "1500.5".
                string taS = ta.ToString(System.Globalization.CultureInfo.InvariantCulture);
                string repSql = repId.Replace("'", "''");
                string editSql = _editId.Replace("'", "''");

                // While editing, the rep picker must still show the picked rep. Otherwise the
                // UPDATE, which is keyed on _editId, would write the other rep's form values onto
                // the picked rep's row.
                if (!string.IsNullOrEmpty(_editId) && repId != _editId) { Tools.msgs.Show(_language == 0 ? "لا يمكن تغيير المندوب أثناء التعديل — اضغط «تحميل» ثم اختر المندوب الآخر" : "The rep cannot be changed while editing — press Load, then pick the other rep"); return; }
                if (!string.IsNullOrEmpty(_editId))
                {
                    // The update targets the period captured when the row was picked, not the
                    // current year box or month picker.
                    year = _editYear; month = _editMonth;
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE {TABLE_NAME} SET
                            target_visits      = {tv},
                            target_new_clients = {tnc},
                            target_amount      = {taS},
                            notes              = N'{notes}',
                            modified_by        = {App.UserCode},
                            modified_date      = GETDATE()
                        WHERE rep_id = N'{editSql}'
                          AND target_year = {year}
                          AND target_month = {month}
                          AND is_deleted = 0");
                    // The same key-and-values object is passed to TrackUpdate twice, with 0 as the
                    // id.
                    if (_syncService != null) { var vals = new { rep_id = _editId, target_year = year, target_month = month, target_visits = tv, target_new_clients = tnc, target_amount = taS, notes = notes }; _syncService.TrackUpdate(TABLE_NAME, 0, vals, vals); }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // Looks for an active target for this rep and period. If one exists, the
                    // insert path stops and asks the user to pick that row instead.
                    int exists = DatabaseHelper.ExecuteQuery($@"
                        SELECT Id FROM {TABLE_NAME}
                        WHERE rep_id = N'{repSql}' AND target_year={year} AND target_month={month} AND is_deleted=0").Rows.Count;
                    if (exists > 0) { Tools.msgs.Show(_language == 0 ? "يوجد هدف لهذا المندوب في نفس الشهر — اضغط عليه للتعديل" : "Target exists for this rep in this month — click to edit"); return; }

                    // This count has no is_deleted filter. Since active rows already returned
                    // above, any match here is a soft-deleted row, and it is revived rather than
                    // adding a second row for the same rep and period.
                    int softDeleted = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM {TABLE_NAME} WHERE rep_id = N'{repSql}' AND target_year={year} AND target_month={month}");
                    if (softDeleted > 0)
                    {
                        DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET target_visits={tv}, target_new_clients={tnc}, target_amount={taS},
                            notes=N'{notes}', is_deleted=0, modified_by={App.UserCode}, modified_date=GETDATE()
                            WHERE rep_id = N'{repSql}' AND target_year={year} AND target_month={month}");
                        if (_syncService != null) { var vals = new { rep_id = repId, target_year = year, target_month = month, target_visits = tv, target_new_clients = tnc, target_amount = taS, notes = notes, is_deleted = false }; _syncService.TrackUpdate(TABLE_NAME, 0, vals, vals); }
                        UpdateStatus(_language == 0 ? "✅ تم الحفظ" : "✅ Saved", true);
                        // Reloads here because the return skips the reload at the end of the try
                        // block.
                        LoadData();
                        return;
                    }

                    // Records the company, the creating user and the machine name with the new
                    // target.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO {TABLE_NAME}
                            (rep_id, target_year, target_month, target_visits, target_new_clients,
                             target_amount, notes, is_deleted,
                             company_id, created_by, created_date, Iding, pc_nm)
                        VALUES
                            (N'{repSql}', {year}, {month}, {tv}, {tnc},
                             {taS}, N'{notes}', 0,
                             {App.CompanyId}, {App.UserCode}, GETDATE(),
                             {App.UserCode}, N'{Environment.MachineName}')");
                    // The id sent to sync is the highest Id in the table, read right after the
                    // insert.
                    int nextIding = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM sales_targets");
                    if (_syncService != null) { var vals = new { rep_id = repId, target_year = year, target_month = month, target_visits = tv, target_new_clients = tnc, target_amount = taS, notes = notes }; _syncService.TrackInsert(TABLE_NAME, nextIding, vals); }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ" : "✅ Saved", true);
                }
                // The reload shows the saved values and the fresh actual counts, and it also
                // clears edit mode.
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Picking a row fills the form and switches Save into update mode for that rep.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Also runs when the selection is cleared, for example by _items.Clear in LoadData,
            // and then does nothing.
            if (dgData.SelectedItem is not SalesTargetItem item) return;
            _editId = item.RepId;
            // Captures the period shown in the grid so the edit is saved to the same month.
            _editYear = _loadedYear; _editMonth = _loadedMonth;
            cmbRep.SelectedValue = item.RepId;
            txtTargetVisits.Text = item.TargetVisits.ToString();
            txtTargetClients.Text = item.TargetNewClients.ToString();
            // The amount is shown rounded to a whole number; for example, 1500.75 displays as
            // "1501".
            txtTargetAmount.Text = item.TargetAmount.ToString("F0");
            txtNotes.Text = item.Notes;
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window is opened as a modal dialog, owned by the host window and themed to
            // match the page.
            var w = new Windows.SalesTargetsHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }

        // ════════════════════════════════════════
        // PRINT
        // ════════════════════════════════════════
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no loaded rows nothing is printed, and the status turns red.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The report header uses the current year box and month picker values, formatted
                // like "2024/03".
                int year = int.TryParse(txtYear.Text, out int y) ? y : DateTime.Today.Year;
                int month = cmbMonth.SelectedValue is int m ? m : DateTime.Today.Month;
                // The print preview takes its titles, column layout and cell data from these
                // static App fields.
                App.rep_hed1 = $"{txtPageTitle.Text} - {year}/{month:D2}";
                App.rep_sub_hed1 = txtRecordsCount.Text;
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Resets the shared layout arrays before this report's settings are written, so
                // settings from an earlier report do not carry over.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.doc_orin = "2";
                // Nine widths, one for each of the nine columns whose headers and data follow in
                // the same order.
                App.rep_cols_w[1] = 6;
                App.rep_cols_w[2] = 3;
                App.rep_cols_w[3] = 2;
                App.rep_cols_w[4] = 2;
                App.rep_cols_w[5] = 2;
                App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 2;
                App.rep_cols_w[8] = 3;
                App.rep_cols_w[9] = 5;
                // Headers are taken from the grid columns, so the printout follows the language
                // chosen in ApplyLanguage.
                App.rep_cols[1] = colRepName.Header?.ToString() ?? "";
                App.rep_cols[2] = colTerritory.Header?.ToString() ?? "";
                App.rep_cols[3] = colTargetVisits.Header?.ToString() ?? "";
                App.rep_cols[4] = colActualVisits.Header?.ToString() ?? "";
                App.rep_cols[5] = colVisitRate.Header?.ToString() ?? "";
                App.rep_cols[6] = colTargetClients.Header?.ToString() ?? "";
                App.rep_cols[7] = colActualClients.Header?.ToString() ?? "";
                App.rep_cols[8] = colTargetAmount.Header?.ToString() ?? "";
                App.rep_cols[9] = colOverall.Header?.ToString() ?? "";
                // Every array is sized one larger than the row count, and the last slot is left
                // null.
                int count = _items.Count + 1;
                // Only data1 to data9 are filled below. The other data, signature and last arrays
                // are allocated at the same length and left empty.
                App.data1 = new string[count]; App.data2 = new string[count]; App.data3 = new string[count];
                App.data4 = new string[count]; App.data5 = new string[count]; App.data6 = new string[count];
                App.data7 = new string[count]; App.data8 = new string[count]; App.data9 = new string[count];
                App.data10 = new string[count]; App.data11 = new string[count]; App.data12 = new string[count];
                App.data13 = new string[count]; App.data14 = new string[count]; App.data15 = new string[count];
                App.data16 = new string[count]; App.data17 = new string[count]; App.data18 = new string[count];
                App.data19 = new string[count]; App.data20 = new string[count]; App.data21 = new string[count];
                App.data22 = new string[count]; App.data23 = new string[count]; App.data24 = new string[count];
                App.data25 = new string[count]; App.data26 = new string[count];
                App.datasignature1 = new string[count]; App.datasignature2 = new string[count]; App.datasignature3 = new string[count];
                App.datasignature4 = new string[count]; App.datasignature5 = new string[count]; App.datasignature6 = new string[count];
                App.datasignature7 = new string[count]; App.datasignature8 = new string[count]; App.datasignature9 = new string[count];
                App.datasignature10 = new string[count]; App.datasignature11 = new string[count]; App.datasignature12 = new string[count];
                App.datasignature13 = new string[count]; App.datasignature14 = new string[count];
                App.datalast1 = new string[count]; App.datalast2 = new string[count]; App.datalast3 = new string[count];
                App.datalast4 = new string[count]; App.datalast5 = new string[count]; App.datalast6 = new string[count];
                App.datalast7 = new string[count]; App.datalast8 = new string[count]; App.datalast9 = new string[count];
                App.datalast10 = new string[count]; App.datalast11 = new string[count]; App.datalast12 = new string[count];
                App.datalast13 = new string[count]; App.datalast14 = new string[count];
                App.data_back_color = new System.Drawing.Color[count];
                App.data_Fore_color = new System.Drawing.Color[count];
                // Row i of the grid becomes entry i of each column array. The rate, amount and
                // overall cells use the item's display properties.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].RepName;
                    App.data2[i] = _items[i].TerritoryName;
                    App.data3[i] = _items[i].TargetVisits.ToString();
                    App.data4[i] = _items[i].ActualVisits.ToString();
                    App.data5[i] = _items[i].VisitRateDisplay;
                    App.data6[i] = _items[i].TargetNewClients.ToString();
                    App.data7[i] = _items[i].ActualNewClients.ToString();
                    App.data8[i] = _items[i].TargetAmountDisplay;
                    App.data9[i] = _items[i].OverallDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                // Opens the preview as a modal dialog themed like the page.
                var win = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                win.ApplyTheme(_isDarkMode);
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ════════════════════════════════════════
        // HELPERS
        // ════════════════════════════════════════
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside the desktop host window the page asks the window to close it; otherwise it
        /// detaches itself from a parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop w) w.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Shows msg as a toast and in the status bar, with a green indicator when ok is true and a
        /// red one when it is false.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, so the status text and indicator are still updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Switches the page between dark and light colors by replacing the named brushes in the
        /// page resources and setting some element backgrounds directly.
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
            // Refreshes the grid items so existing rows are redrawn after the brushes are
            // replaced.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a new solid brush on each call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets layout direction and every label, hint and column header for the selected language.
        /// The column headers set here also become the print headers.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic mode lays the whole page out right to left.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "أهداف المبيعات";
                txtPageSubtitle.Text = "تحديد الأهداف الشهرية للمندوبين ومتابعة الإنجاز";
                lblGridTitle.Text = "أهداف الشهر";
                txtStatus.Text = "جاهز";
                lblYear.Text = "📅 السنة:"; lblMonth.Text = "📅 الشهر:"; lblFilterRep.Text = "👤 المندوب:";
                txtLoadBtn.Text = "تحميل";
                lblRep.Text = "👤 المندوب *:"; lblTargetVisits.Text = "📍 هدف الزيارات:";
                lblTargetClients.Text = "🏢 هدف العملاء:"; lblTargetAmount.Text = "💰 هدف المبلغ:";
                lblTargetNotes.Text = "📎 ملاحظات:"; txtSaveBtn.Text = "حفظ";
                colRepName.Header = "المندوب"; colSubsidiary.Header = "الشركة"; colTerritory.Header = "المنطقة";
                colTargetVisits.Header = "هدف الزيارات"; colActualVisits.Header = "الفعلي";
                colVisitRate.Header = "% الزيارات"; colTargetClients.Header = "هدف العملاء";
                colActualClients.Header = "عملاء جدد"; colTargetAmount.Header = "هدف المبلغ";
                colOverall.Header = "الإنجاز"; colNotes.Header = "ملاحظات";
                txtHint.Text = "💡 حدد السنة والشهر ثم اضغط تحميل | الإنجاز يُحسب تلقائياً من الزيارات";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Sales Targets";
                txtPageSubtitle.Text = "Set monthly targets for reps and track achievement";
                lblGridTitle.Text = "Monthly Targets";
                txtStatus.Text = "Ready";
                lblYear.Text = "📅 Year:"; lblMonth.Text = "📅 Month:"; lblFilterRep.Text = "👤 Rep:";
                txtLoadBtn.Text = "Load";
                lblRep.Text = "👤 Rep *:"; lblTargetVisits.Text = "📍 Visit Target:";
                lblTargetClients.Text = "🏢 Client Target:"; lblTargetAmount.Text = "💰 Amount Target:";
                lblTargetNotes.Text = "📎 Notes:"; txtSaveBtn.Text = "Save";
                colRepName.Header = "Rep"; colSubsidiary.Header = "Company"; colTerritory.Header = "Territory";
                colTargetVisits.Header = "Target Visits"; colActualVisits.Header = "Actual";
                colVisitRate.Header = "Visit %"; colTargetClients.Header = "Client Target";
                colActualClients.Header = "New Clients"; colTargetAmount.Header = "Amount Target";
                colOverall.Header = "Overall"; colNotes.Header = "Notes";
                txtHint.Text = "💡 Set year & month then Load | Achievement auto-calculated from visits";
            }
        }
    }
}
