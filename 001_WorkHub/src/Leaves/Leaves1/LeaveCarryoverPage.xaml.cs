/*
 * Lists leave carryover rules from the leave_carryover_rules table, joined to leave type names,
 * and lets the user pick one into a form to update it, add a new one or delete it. Each database
 * change is mirrored to a sync service when one could be created. The constructor checks access,
 * then sets the language and theme and fills the combos before loading data, because FillForm
 * selects values that must already exist in the combos. _allRows holds every loaded rule and
 * _filtered holds what the grid and the print preview show. FillForm sets the edit state and
 * original keys that BtnSave_Click later reads, and every save or delete ends by clearing the form
 * and reloading.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Input;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Tools;
using Work_Hub.Interfaces;

namespace Work_Hub.Leaves.Leaves1
{
    public partial class LeaveCarryoverPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text, the aname column and right-to-left layout; any other value
        /// selects English and ename.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Key of the rule as it was when loaded into the form. Save compares it with the new leave
        /// type and year to decide whether the sync side needs a delete under the old key.
        /// </summary>
        private int _origLeaveTypeId;
        private int _origYear;
        private int _origId;
        /// <summary>
        /// True only after FillForm and false after ClearForm. It decides both UPDATE versus INSERT
        /// and which permission BtnSave_Click checks.
        /// </summary>
        private bool _isEditing;
        /// <summary>
        /// Stays null when there is no connection string or construction failed, so every sync call
        /// below checks it first.
        /// </summary>
        private Services.SyncService _syncService;
        /// <summary>
        /// Holds every rule from the last LoadData; the KPI counts are always computed from this
        /// list and never from the filtered one.
        /// </summary>
        private List<CarryRow> _allRows = new();
        /// <summary>
        /// Holds the rows currently bound to the grid, and is also the source for printing.
        /// </summary>
        private List<CarryRow> _filtered = new();

        public LeaveCarryoverPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is denied the constructor stops here, so no combos or data are loaded.
            if (!Services.PermissionGate.RequireAccess(this, "leaves")) return;
            // Runs on every Loaded event, after the buttons exist in the visual tree.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "leaves");
            // A failure to create the sync service is swallowed, so the page still works against
            // the local database alone.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadCombos();
            LoadData();
        }

        private void LoadCombos()
        {
            // Leave types
            try
            {
                // The column name goes straight into the SQL text and also decides the sort order
                // of the list.
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nameCol} as nm, is_carry_forward FROM leave_types  ORDER BY {nameCol}");
                // The placeholder has Id 0, and BtnSave_Click treats an Id of 0 as no leave type
                // chosen.
                var items = new List<object> { new LookupOption { Id = 0, Name = _language == 0 ? "— اختر —" : "— Select —" } };
                foreach (DataRow r in dt.Rows)
                    items.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["nm"]?.ToString() ?? "" });
                cmbLeaveType.DisplayMemberPath = "Name";
                cmbLeaveType.SelectedValuePath = "Id";
                cmbLeaveType.ItemsSource = items;
                cmbLeaveType.SelectedIndex = 0;
            }
            catch { }

            // Years
            int curYear = DateTime.Today.Year;
            cmbYear.Items.Clear();
            // For a current year Y the list reads Y+1, Y, Y-1, Y-2, Y-3, which puts Y at index 1.
            for (int y = curYear + 1; y >= curYear - 3; y--)
                cmbYear.Items.Add(new ComboBoxItem { Content = y.ToString(), Tag = y });
            cmbYear.SelectedIndex = 1; // Current year

            // Carry methods
            var methods = new List<object>
            {
                new LookupOption { Val = "", Name = _language == 0 ? "— اختر —" : "— Select —" },
                new LookupOption { Val = "Full", Name = _language == 0 ? "كامل" : "Full" },
                new LookupOption { Val = "Capped", Name = _language == 0 ? "بسقف" : "Capped" },
                new LookupOption { Val = "Percentage", Name = _language == 0 ? "نسبة مئوية" : "Percentage" },
                new LookupOption { Val = "None", Name = _language == 0 ? "بدون" : "None" }
            };
            cmbCarryMethod.DisplayMemberPath = "Name";
            // The selected value is the Val string, saved as is into carry_method; the placeholder
            // saves an empty string.
            cmbCarryMethod.SelectedValuePath = "Val";
            cmbCarryMethod.ItemsSource = methods;
            cmbCarryMethod.SelectedIndex = 0;
        }

        private void LoadData()
        {
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // The LEFT JOIN keeps rules whose leave type no longer exists, and ISNULL shows
                // them with an empty name.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT cr.*, ISNULL(lt.{nameCol},'') as lt_name
                    FROM leave_carryover_rules cr
                    LEFT JOIN leave_types lt ON cr.leave_type_id = lt.code
                    ORDER BY cr.apply_year DESC, lt.{nameCol}, cr.Id");

                _allRows = new List<CarryRow>();
                foreach (DataRow r in dt.Rows)
                {
                    // A null column falls back to a default: allowed and active become true, and
                    // max days and expiry become 0, meaning none.
                    bool allowed = r["is_allowed"] != DBNull.Value ? Convert.ToBoolean(r["is_allowed"]) : true;
                    bool active = r["is_active"] != DBNull.Value ? Convert.ToBoolean(r["is_active"]) : true;
                    decimal max = r["max_carry_days"] != DBNull.Value ? Convert.ToDecimal(r["max_carry_days"]) : 0;
                    int exp = r["expiry_months"] != DBNull.Value ? Convert.ToInt32(r["expiry_months"]) : 0;

                    // Each row carries display strings for the grid and print, plus the raw values
                    // FillForm reads back. Id falls back to 0 when the query has no Id column.
                    _allRows.Add(new CarryRow
                    {
                        Id = r.Table.Columns.Contains("Id") && r["Id"] != DBNull.Value ? Convert.ToInt32(r["Id"]) : 0,
                        leave_type_name = r["lt_name"]?.ToString() ?? "",
                        allowed_icon = allowed ? "✅" : "🚫",
                        max_display = allowed ? (max > 0 ? max.ToString("N1") : (_language == 0 ? "بلا حد" : "No limit")) : "—",
                        expiry_display = exp > 0 ? exp.ToString() : "—",
                        apply_year = r["apply_year"]?.ToString() ?? "",
                        active_icon = active ? "✅" : "⬜",
                        leave_type_id = r["leave_type_id"] != DBNull.Value ? Convert.ToInt32(r["leave_type_id"]) : 0,
                        is_allowed = allowed,
                        max_days = max,
                        expiry_months = exp,
                        carry_method = r["carry_method"]?.ToString() ?? "",
                        cap_pct = r["cap_percentage"] != DBNull.Value ? Convert.ToDecimal(r["cap_percentage"]) : 100,
                        year = r["apply_year"] != DBNull.Value ? Convert.ToInt32(r["apply_year"]) : 0,
                        auto_process = r["auto_process"] != DBNull.Value && Convert.ToBoolean(r["auto_process"]),
                        notify_emp = r["notify_employee"] != DBNull.Value ? Convert.ToBoolean(r["notify_employee"]) : true,
                        notify_hr = r["notify_hr"] != DBNull.Value ? Convert.ToBoolean(r["notify_hr"]) : true,
                        notes = r["notes"]?.ToString() ?? "",
                        is_active = active
                    });
                }

                // KPIs run before the filter because they use _allRows, while the grid gets only
                // the filtered rows.
                UpdateKPIs();
                ApplyFilter();
                UpdateStatus(_language == 0 ? $"{_allRows.Count} قاعدة ترحيل" : $"{_allRows.Count} carryover rules", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Total counts every rule, including inactive ones; the other four counts skip inactive
        /// rules. For example, one active allowed rule with max 5, one active denied rule and one
        /// inactive allowed rule give 3 total, 1 allowed, 1 denied and 1 capped.
        /// </summary>
        private void UpdateKPIs()
        {
            txtKTotal.Text = _allRows.Count.ToString();
            txtKAllow.Text = _allRows.Count(r => r.is_allowed && r.is_active).ToString();
            txtKDeny.Text = _allRows.Count(r => !r.is_allowed && r.is_active).ToString();
            txtKCapped.Text = _allRows.Count(r => r.is_allowed && r.max_days > 0 && r.is_active).ToString();
            txtKExpiry.Text = _allRows.Count(r => r.expiry_months > 0 && r.is_active).ToString();
        }

        private void ApplyFilter()
        {
            // The search is case-insensitive. A term matches a substring of the leave type name or
            // of the year text, so "202" matches every year that contains it.
            string q = txtSearch.Text?.Trim().ToLower() ?? "";
            // An empty search still makes a new list, so _filtered is never the same object as
            // _allRows.
            _filtered = string.IsNullOrEmpty(q) ? _allRows.ToList() :
                _allRows.Where(r => (r.leave_type_name ?? "").ToLower().Contains(q) ||
                    (r.apply_year ?? "").Contains(q)).ToList();
            // Assigning a new list refreshes the grid; this can also change the selection and
            // raise SelectionChanged.
            dgRules.ItemsSource = _filtered;
        }

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplyFilter();

        private void DgRules_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // A null selection, such as after ClearForm or a reload, leaves the form as it is.
            if (dgRules.SelectedItem is not CarryRow r) return;
            FillForm(r);
        }

        private void FillForm(CarryRow r)
        {
            // These originals are captured before the controls change, so a later save can still
            // target the loaded row even if the key fields are edited.
            _isEditing = true;
            _origLeaveTypeId = r.leave_type_id;
            _origYear = r.year;
            _origId = r.Id;

            cmbLeaveType.SelectedValue = r.leave_type_id;
            // When the rule's year is outside the five listed years nothing matches, and the
            // previous year selection remains.
            foreach (ComboBoxItem item in cmbYear.Items)
            {
                if (item.Tag is int y && y == r.year) { cmbYear.SelectedItem = item; break; }
            }
            chkAllowed.IsChecked = r.is_allowed;
            // A value of 0 shows as empty, and an empty box parses back to 0 on save.
            txtMaxDays.Text = r.max_days > 0 ? r.max_days.ToString("N1") : "";
            txtExpiryMonths.Text = r.expiry_months > 0 ? r.expiry_months.ToString() : "";
            cmbCarryMethod.SelectedValue = r.carry_method;
            // Only caps strictly between 0 and 100 are shown; 50 shows as "50" and 100 shows as
            // empty.
            txtCapPct.Text = r.cap_pct > 0 && r.cap_pct < 100 ? r.cap_pct.ToString("N0") : "";
            chkAutoProcess.IsChecked = r.auto_process;
            chkNotifyEmp.IsChecked = r.notify_emp;
            chkNotifyHR.IsChecked = r.notify_hr;
            txtNotes.Text = r.notes;
            chkActive.IsChecked = r.is_active;
            // Called last so the details panel reflects the allowed flag that was just loaded.
            ToggleDetails();
        }

        private void ChkAllowed_Changed(object s, RoutedEventArgs e) => ToggleDetails();
        private void ToggleDetails()
        {
            // The detail fields are only dimmed and disabled, not cleared, and BtnSave_Click still
            // reads and saves them when carryover is denied.
            pnlDetails.Opacity = (chkAllowed.IsChecked == true) ? 1.0 : 0.4;
            pnlDetails.IsEnabled = chkAllowed.IsChecked == true;
        }

        private void ClearForm()
        {
            // Resets to the same defaults LoadData uses for null columns: allowed, notifications
            // and active on, and auto-process off.
            _isEditing = false;
            _origLeaveTypeId = 0; _origYear = 0; _origId = 0;
            cmbLeaveType.SelectedIndex = 0;
            cmbYear.SelectedIndex = 1;
            chkAllowed.IsChecked = true;
            txtMaxDays.Text = ""; txtExpiryMonths.Text = "";
            cmbCarryMethod.SelectedIndex = 0;
            txtCapPct.Text = "";
            chkAutoProcess.IsChecked = false;
            chkNotifyEmp.IsChecked = true; chkNotifyHR.IsChecked = true;
            txtNotes.Text = "";
            chkActive.IsChecked = true;
            // Clearing the grid selection raises SelectionChanged with no item, which
            // DgRules_SelectionChanged ignores.
            dgRules.SelectedItem = null;
            ToggleDetails();
        }

        private void BtnNew_Click(object s, RoutedEventArgs e) => ClearForm();
        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();

        private int GetNextCode()
        {
            try
            {
                // ISNULL makes an empty leave_policies table give 1; any failure also gives 1.
                return DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(CAST(code AS INT)), 0) + 1 FROM leave_policies");
            }
            catch { return 1; }
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Editing a loaded rule needs edit permission, while creating a new one needs add
            // permission.
            if (_isEditing ? !Services.PermissionGate.CanEdit("leaves") : !Services.PermissionGate.CanAdd("leaves"))
            { Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                // The placeholder (0) or any non-int value counts as no selection and stops the
                // save.
                int ltId = cmbLeaveType.SelectedValue is int li && li > 0 ? li : 0;
                if (ltId == 0)
                { UpdateStatus(_language == 0 ? "اختر نوع الإجازة" : "Select leave type", false); return; }

                // Falls back to the current year if no year item carries an int Tag.
                int yr = (cmbYear.SelectedItem as ComboBoxItem)?.Tag is int y ? y : DateTime.Today.Year;
                bool allowed = chkAllowed.IsChecked == true;
                // The Arabic decimal separator is swapped for the current culture's separator
                // before parsing, so "2٫5" parses as 2.5 where the culture uses a dot. Empty or
                // bad text gives 0, meaning no limit.
                decimal maxDays = decimal.TryParse(txtMaxDays.Text.Replace("٫", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out var md) ? md : 0;
                int expMonths = int.TryParse(txtExpiryMonths.Text, out var em) ? em : 0;
                string method = cmbCarryMethod.SelectedValue?.ToString() ?? "";
                // An empty or unparsable cap becomes 100.
                decimal capPct = decimal.TryParse(txtCapPct.Text.Replace("٫", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out var cp) ? cp : 100;
                bool autoProc = chkAutoProcess.IsChecked == true;
                bool nEmp = chkNotifyEmp.IsChecked == true;
                bool nHR = chkNotifyHR.IsChecked == true;
                // Single quotes are doubled for the N'...' literal, so O'Neil becomes O''Neil.
                // This escaped text is also what goes into the sync data.
                string notes = txtNotes.Text.Trim().Replace("'", "''");
                bool active = chkActive.IsChecked == true;

                if (_isEditing)
                {
                    // The row is matched by its original Id, so a changed leave type or year
                    // updates the same row. Decimals are written with InvariantCulture so the SQL
                    // always gets a dot separator. The UPDATE leaves company_id unchanged.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE leave_carryover_rules SET
                            leave_type_id={ltId}, apply_year={yr}, is_allowed={(allowed ? 1 : 0)},
                            max_carry_days={maxDays.ToString(CultureInfo.InvariantCulture)}, expiry_months={expMonths}, carry_method=N'{method}',
                            cap_percentage={capPct.ToString(CultureInfo.InvariantCulture)}, auto_process={(autoProc ? 1 : 0)},
                            notify_employee={(nEmp ? 1 : 0)}, notify_hr={(nHR ? 1 : 0)},
                            notes=N'{notes}', is_active={(active ? 1 : 0)},
                            Iding={App.UserCode}, pc_nm=N'{System.Environment.MachineName}'
                        WHERE Id={_origId}");
                    if (_syncService != null)
                    {
                        // The sync payload always holds the values just written, whether or not
                        // the key changed.
                        var syncData = BuildSyncData(ltId, yr, allowed, maxDays, expMonths, method, capPct, autoProc, nEmp, nHR, notes, active);
                        // The server keys rules by leave type and year: an edit that changes them deletes the rule under the old ones
                        if (ltId != _origLeaveTypeId || yr != _origYear)
                            _syncService.TrackDelete("leave_carryover_rules", _origId, new { leave_type_id = _origLeaveTypeId, apply_year = _origYear });
                        _syncService?.TrackUpdate("leave_carryover_rules", _origId, syncData, syncData);
                    }
                }
                else
                {
                    // New rows take company_id from App.CompanyId, along with the current user
                    // code and machine name.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO leave_carryover_rules(
                            leave_type_id, apply_year, is_allowed, max_carry_days, expiry_months,
                            carry_method, cap_percentage, auto_process, notify_employee, notify_hr,
                            notes, is_active, company_id, Iding, pc_nm)
                        VALUES(
                            {ltId}, {yr}, {(allowed ? 1 : 0)}, {maxDays.ToString(CultureInfo.InvariantCulture)}, {expMonths},
                            N'{method}', {capPct.ToString(CultureInfo.InvariantCulture)}, {(autoProc ? 1 : 0)}, {(nEmp ? 1 : 0)}, {(nHR ? 1 : 0)},
                            N'{notes}', {(active ? 1 : 0)}, {App.CompanyId}, {App.UserCode}, N'{System.Environment.MachineName}')");
                    if (_syncService != null)
                        _syncService?.TrackInsert("leave_carryover_rules", DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM leave_carryover_rules"),
                            BuildSyncData(ltId, yr, allowed, maxDays, expMonths, method, capPct, autoProc, nEmp, nHR, notes, active));
                }
                // ClearForm runs before the reload, so _isEditing is already false when the new
                // rows are bound.
                ClearForm();
                LoadData();
                UpdateStatus(_language == 0 ? "تم الحفظ ✅" : "Saved ✅", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Property names match the table's column names; the sync service receives this object as
        /// the row data.
        /// </summary>
        private object BuildSyncData(int ltId, int yr, bool al, decimal mx, int exp, string cm, decimal cp, bool ap, bool ne, bool nh, string nt, bool act)
            => new { leave_type_id = ltId, apply_year = yr, is_allowed = al, max_carry_days = mx, expiry_months = exp, carry_method = cm, cap_percentage = cp, auto_process = ap, notify_employee = ne, notify_hr = nh, notes = nt, is_active = act };

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Works only on a grid selection; nothing happens when no row is selected.
            var r = dgRules.SelectedItem as CarryRow; if (r == null) return;
            if (MessageBox.Show(
                _language == 0 ? $"حذف قاعدة '{r.leave_type_name} {r.apply_year}'؟" : $"Delete '{r.leave_type_name} {r.apply_year}'?",
                "", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                try
                {
                    // Deletes by Id only after the user confirms. The sync delete then sends the
                    // rule's leave type and year as its key.
                    DatabaseHelper.ExecuteNonQuery($@"
                        DELETE FROM leave_carryover_rules
                        WHERE Id={r.Id}");
                    _syncService?.TrackDelete("leave_carryover_rules", r.Id, new { leave_type_id = r.leave_type_id, apply_year = r.year });
                    ClearForm(); LoadData();
                    UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty filtered list stops here, before any shared print state is changed.
                if (_filtered.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // Prepare print arrays
                App.doc_orin = "1";
                // The report reads everything from static fields on App, so each one is set here
                // before the preview opens.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Reset arrays
                for (int j = 1; j <= 9; j++) App.rep_cols_w[j] = 0;
                for (int j = 0; j <= 20; j++) { App.ssrep_cols_w[j] = 0; App.ssrep_cols_h[j] = -30; App.srep_cols[j] = ""; }
                for (int j = 0; j <= 2; j++) { App.rep_cols_l[j] = 0; App.rep_cols_wl[j] = 0; App.rep_cols_l2[j] = 0; App.rep_cols_wl2[j] = 0; }
                for (int j = 1; j <= 6; j++) App.rep_cols_h[j] = 0;

                // Only six columns are used, so columns 7 to 26 get a height of -10 and a width of
                // 0.
                int headOffset = 7;
                // Set headers from DataGrid columns
                App.rep_cols[1] = colLeaveType.Header?.ToString() ?? "";
                App.rep_cols[2] = colAllowed.Header?.ToString() ?? "";
                App.rep_cols[3] = colMaxDays.Header?.ToString() ?? "";
                App.rep_cols[4] = colExpiry.Header?.ToString() ?? "";
                App.rep_cols[5] = colYear.Header?.ToString() ?? "";
                App.rep_cols[6] = colActive.Header?.ToString() ?? "";

                // Per-column widths: leave type 7, allowed 2, max days 3, expiry 3, year 2, active
                // 3.
                App.rep_cols_w[1] = 7; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 3;
                App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 3;

                for (int j = headOffset; j <= 26; j++) { App.rep_cols_h[j] = -10; App.rep_cols_w[j] = 0; }

                // One slot larger than the row count; only the first _filtered.Count entries are
                // filled and the last stays null.
                int rn = _filtered.Count + 1;
                // Every data, signature and last-row array is replaced by a new array, so no rows
                // from an earlier report remain.
                App.data1 = new string[rn]; App.data2 = new string[rn]; App.data3 = new string[rn];
                App.data4 = new string[rn]; App.data5 = new string[rn]; App.data6 = new string[rn];
                App.data7 = new string[rn]; App.data8 = new string[rn]; App.data9 = new string[rn];
                App.data10 = new string[rn]; App.data11 = new string[rn]; App.data12 = new string[rn];
                App.data13 = new string[rn]; App.data14 = new string[rn]; App.data15 = new string[rn];
                App.data16 = new string[rn]; App.data17 = new string[rn]; App.data18 = new string[rn];
                App.data19 = new string[rn]; App.data20 = new string[rn]; App.data21 = new string[rn];
                App.data22 = new string[rn]; App.data23 = new string[rn]; App.data24 = new string[rn];
                App.data25 = new string[rn]; App.data26 = new string[rn];
                App.datasignature1 = new string[rn]; App.datasignature2 = new string[rn];
                App.datasignature3 = new string[rn]; App.datasignature4 = new string[rn];
                App.datasignature5 = new string[rn]; App.datasignature6 = new string[rn];
                App.datasignature7 = new string[rn]; App.datasignature8 = new string[rn];
                App.datasignature9 = new string[rn]; App.datasignature10 = new string[rn];
                App.datasignature11 = new string[rn]; App.datasignature12 = new string[rn];
                App.datasignature13 = new string[rn]; App.datasignature14 = new string[rn];
                App.datalast1 = new string[rn]; App.datalast2 = new string[rn];
                App.datalast3 = new string[rn]; App.datalast4 = new string[rn];
                App.datalast5 = new string[rn]; App.datalast6 = new string[rn];
                App.datalast7 = new string[rn]; App.datalast8 = new string[rn];
                App.datalast9 = new string[rn]; App.datalast10 = new string[rn];
                App.datalast11 = new string[rn]; App.datalast12 = new string[rn];
                App.datalast13 = new string[rn]; App.datalast14 = new string[rn];
                App.data_back_color = new System.Drawing.Color[rn];
                App.data_Fore_color = new System.Drawing.Color[rn];

                // Copies the same display strings the grid shows, icons included, in the current
                // filter order.
                for (int i = 0; i < _filtered.Count; i++)
                {
                    var r = _filtered[i];
                    App.data1[i] = r.leave_type_name;
                    App.data2[i] = r.allowed_icon;
                    App.data3[i] = r.max_display;
                    App.data4[i] = r.expiry_display;
                    App.data5[i] = r.apply_year;
                    App.data6[i] = r.active_icon;
                }

                App.ReportName = txtPageTitle.Text;
                var preview = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                // Modal, so the status message below appears only after the preview closes.
                preview.ShowDialog();
                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var helpWin = new Windows.CarryoverHelpWindow(_language);
            helpWin.ApplyTheme(_isDarkMode);
            // Owned by the page's window so the modal help stays attached to it.
            helpWin.Owner = Window.GetWindow(this);
            helpWin.ShowDialog();
        }
        /// <summary>
        /// Only hides the page; its state and loaded rows are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window the page is closed through that window; otherwise it
            // detaches itself from its ContentControl parent.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A toast failure is ignored, so the status bar text and indicator are still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // ok selects the first colour for the indicator and failure selects the second.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ── Numeric-only input ──
        private void DecimalOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox tb)
            {
                // Allows one decimal separator, either '.' or the Arabic '٫'; a second separator
                // of either kind is blocked.
                if (e.Text == "." || e.Text == "٫")
                {
                    e.Handled = tb.Text.Contains(".") || tb.Text.Contains("٫");
                    return;
                }
                // Only the first character of the composed text is checked.
                e.Handled = !char.IsDigit(e.Text[0]);
            }
        }
        private void IntegerOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks any input whose first character is not a digit.
            e.Handled = !char.IsDigit(e.Text[0]);
        }
        private void NumericPasting(object sender, DataObjectPastingEventArgs e)
        {
            // A paste goes through only when it is text that parses as a decimal under the current
            // culture; any other data format is cancelled.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var txt = (string)e.DataObject.GetData(typeof(string));
                if (!decimal.TryParse(txt, out _)) e.CancelCommand();
            }
            else e.CancelCommand();
        }

        // ══════════════════════════ Theme ══════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // Stored so the help and print windows opened later use the same mode.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                // Replaces brushes under fixed keys in this control's Resources for both modes, so
                // each theme sets the same five keys.
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }
        /// <summary>
        /// Parses a hex colour string into a new solid brush.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Sets the text, the layout direction and the grid column headers, which
            // BtnPrint_Click later copies as report headers.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "قواعد الترحيل";
                txtPageSubtitle.Text = "إعداد ترحيل الإجازات المتبقية للسنة التالية";
                lblGridTitle.Text = "قائمة قواعد الترحيل";
                lblKTotal.Text = "إجمالي القواعد"; lblKAllow.Text = "ترحيل مسموح"; lblKDeny.Text = "ترحيل ممنوع";
                lblKCapped.Text = "بسقف أعلى"; lblKExpiry.Text = "بتاريخ انتهاء";
                txtNewBtn.Text = "جديد"; txtDelBtn.Text = "حذف"; txtSaveBtn.Text = "حفظ"; txtClearBtn.Text = "مسح";
                lblFormTitle.Text = "🔄 بيانات قاعدة الترحيل";
                lblLeaveType.Text = "نوع الإجازة"; lblApplyYear.Text = "السنة المطبقة";
                chkAllowed.Content = "الترحيل مسموح"; lblMaxDays.Text = "أقصى أيام ترحيل";
                lblExpiryMonths.Text = "صلاحية الترحيل (أشهر)"; lblCarryMethod.Text = "طريقة الترحيل";
                lblCapPct.Text = "نسبة السقف %"; chkAutoProcess.Content = "معالجة تلقائية نهاية السنة";
                chkNotifyEmp.Content = "إشعار الموظف"; chkNotifyHR.Content = "إشعار الموارد البشرية";
                lblNotes.Text = "ملاحظات"; chkActive.Content = "نشط";
                colLeaveType.Header = "نوع الإجازة"; colAllowed.Header = "مسموح";
                colMaxDays.Header = "أقصى أيام"; colExpiry.Header = "صلاحية (شهر)";
                colYear.Header = "السنة"; colActive.Header = "نشط";
                txtSearch.ToolTip = "بحث";
                // Initial status text, replaced by the first UpdateStatus call during LoadData.
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Carryover Rules";
                txtPageSubtitle.Text = "Configure leave balance carry-forward to next year";
                lblGridTitle.Text = "Carryover Rules List";
                lblKTotal.Text = "Total Rules"; lblKAllow.Text = "Carry Allowed"; lblKDeny.Text = "Carry Denied";
                lblKCapped.Text = "Capped"; lblKExpiry.Text = "With Expiry";
                txtNewBtn.Text = "New"; txtDelBtn.Text = "Delete"; txtSaveBtn.Text = "Save"; txtClearBtn.Text = "Clear";
                lblFormTitle.Text = "🔄 Carryover Rule Details";
                lblLeaveType.Text = "Leave Type"; lblApplyYear.Text = "Apply Year";
                chkAllowed.Content = "Carryover Allowed"; lblMaxDays.Text = "Max Carry Days";
                lblExpiryMonths.Text = "Expiry (months)"; lblCarryMethod.Text = "Carry Method";
                lblCapPct.Text = "Cap %"; chkAutoProcess.Content = "Auto-process at year end";
                chkNotifyEmp.Content = "Notify Employee"; chkNotifyHR.Content = "Notify HR";
                lblNotes.Text = "Notes"; chkActive.Content = "Active";
                colLeaveType.Header = "Leave Type"; colAllowed.Header = "Allowed";
                colMaxDays.Header = "Max Days"; colExpiry.Header = "Expiry (mo)";
                colYear.Header = "Year"; colActive.Header = "Active";
                txtSearch.ToolTip = "Search";
                txtStatus.Text = "Ready";
            }
        }
    }
}
