/*
 * Shows and edits labour cost records in the pricing_labor table, one row per job title, with a
 * searchable grid, an entry form, summary totals and a printable report. Daily cost is monthly
 * cost divided by work days, and hourly cost is daily cost divided by hours per day; the form
 * recomputes both on every edit and again before saving. _editId selects the mode: empty means
 * Save inserts a new row, and a code picked in the grid means Save updates that row. Save and
 * delete reload the grid and reset the form, and when a SyncService exists each change is also
 * reported to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects9
{
    // تكاليف العمالة — جدول pricing_labor: الراتب الشهري + أيام العمل + ساعات اليوم
    // وحساب تكلفة اليوم وتكلفة الساعة تلقائياً
    public partial class PricingLaborPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table used by every query on this page except the search-list query in
        /// FillSearchControl, which names the table directly.
        /// </summary>
        private const string TABLE_NAME = "pricing_labor";
        /// <summary>
        /// Feature key passed to PermissionGate and FeatureGate for every access, add, edit and
        /// delete check on this page.
        /// </summary>
        private const string FEATURE = "pricing";
        private int _language; private bool _isDarkMode;
        /// <summary>
        /// Rows shown in dgData; LoadData clears and refills it, and the dashboard, count label and
        /// report all read from it.
        /// </summary>
        private readonly ObservableCollection<LaborRow> _items = new();
        /// <summary>
        /// Stays null if there is no connection string or the constructor fails; every sync call is
        /// guarded, so saving still works without it.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// Code of the row loaded into the form, not its database Id; empty means the form is in
        /// new-record mode.
        /// </summary>
        private string _editId = "";

        /// <summary>
        /// Code used as the grid filter; an empty string shows all rows that are not deleted.
        /// </summary>
        private string _searchCode = "";
        /// <summary>
        /// Maps each code to the label shown in the search box; the empty key holds the "All"
        /// label.
        /// </summary>
        private readonly Dictionary<string, string> _searchNames = new();

        public PricingLaborPage()
        {
            InitializeComponent();
            // If access is denied the constructor stops here, so no data is loaded and no form
            // defaults are set.
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE, true)) return;
            // Button permissions are applied on each Loaded event, so they are reapplied whenever
            // the page is loaded into the visual tree again.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // Sets the language on LaborRow before any rows are built in LoadData below.
            LaborRow.SetLanguage(_language);
            // Any failure while creating the sync service is swallowed and leaves _syncService
            // null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            LoadCombos(); ApplyLanguage(); ApplyTheme(_isDarkMode);
            // The grid is bound to _items before the first load, and BtnNew_Click then puts the
            // form into new mode with default values.
            dgData.ItemsSource = _items; LoadData(); BtnNew_Click(null, null);
        }

        private void LoadCombos() { }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => LoadData();

        private void LoadData()
        {
            // The list is cleared before the query, so a failed query leaves an empty grid and the
            // error shows in the status bar.
            _items.Clear();
            try
            {
                var code = (_searchCode ?? "").Trim();
                string where = "WHERE l.is_deleted=0";
                // The code filter trims both sides and must match exactly; there is no partial
                // match.
                if (!string.IsNullOrEmpty(code)) where += $" AND LTRIM(RTRIM(l.code)) = N'{DatabaseHelper.SafeString(code)}'";

                // Rows are ordered by job title and then newest Id first within the same title.
                var dt = DatabaseHelper.ExecuteQuery($@"
SELECT l.* FROM {TABLE_NAME} l
{where} ORDER BY l.job_title, l.Id DESC");
                // Null numeric columns become 0, so a row with no work days shows a daily cost of
                // 0 and does not fail.
                foreach (DataRow dr in dt.Rows)
                    _items.Add(new LaborRow
                    {
                        DbId = Convert.ToInt32(dr["Id"]),
                        Code = dr["code"]?.ToString()?.Trim() ?? "",
                        JobTitle = dr["job_title"]?.ToString()?.Trim() ?? "",
                        Specialty = dr["specialty"]?.ToString()?.Trim() ?? "",
                        MonthlyCost = dr["monthly_cost"] != DBNull.Value ? Convert.ToDecimal(dr["monthly_cost"]) : 0,
                        WorkDays = dr["work_days"] != DBNull.Value ? Convert.ToInt32(dr["work_days"]) : 0,
                        DayHours = dr["day_hours"] != DBNull.Value ? Convert.ToDecimal(dr["day_hours"]) : 0,
                        DailyCost = dr["daily_cost"] != DBNull.Value ? Convert.ToDecimal(dr["daily_cost"]) : 0,
                        HourlyCost = dr["hourly_cost"] != DBNull.Value ? Convert.ToDecimal(dr["hourly_cost"]) : 0,
                        IsActive = DatabaseHelper.ToBool(dr["is_active"], true),
                        Notes = dr["notes"]?.ToString()?.Trim() ?? ""
                    });
                // The dashboard and count reflect only the filtered rows that were loaded, not the
                // whole table.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} مسمى" : $"{_items.Count} roles";
                // The search list is rebuilt after each load, so new or deleted codes appear in it
                // at once.
                FillSearchControl();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void FillSearchControl()
        {
            // Errors here are swallowed; the grid keeps its data even if the picker cannot be
            // filled.
            try
            {
                searchFilter.Language = _language;
                searchFilter.ApplyTheme(_isDarkMode);
                searchFilter.Clear();
                _searchNames.Clear();
                string allLabel = _language == 0 ? "— الكل —" : "— All —";
                _searchNames[""] = allLabel;
                searchFilter.AddItem(allLabel, "");
                // This query ignores _searchCode, so the picker always lists every row that is not
                // deleted, even while the grid is filtered.
                foreach (DataRow dr in DatabaseHelper.ExecuteQuery(
                    "\nSELECT code, job_title FROM pricing_labor WHERE is_deleted=0 ORDER BY job_title, code").Rows)
                {
                    string code = dr["code"]?.ToString()?.Trim() ?? "";
                    string name = code + " - " + dr["job_title"]?.ToString()?.Trim();
                    // If a code appears twice, the later label replaces the earlier one in the
                    // map, but both entries are added to the picker.
                    _searchNames[code] = name;
                    searchFilter.AddItem(name, code);
                }
                // Reapplies the current filter's label using the rebuilt map, so the label follows
                // the latest job title and language.
                SetSearchLabel(_searchCode);
            }
            catch { }
        }

        private void SetSearchLabel(string code)
        {
            // Stores the filter as well as setting the label; callers use it to change the filter.
            _searchCode = code ?? "";
            if (string.IsNullOrEmpty(_searchCode))
            {
                txtSearchLabel.Text = _language == 0 ? "— بحث بالكود أو المسمى —" : "— Search by code or job title —";
                return;
            }
            // If the code is not in the map, for example because it was deleted since the last
            // load, the raw code is shown instead.
            txtSearchLabel.Text = _searchNames.TryGetValue(_searchCode, out var n) && !string.IsNullOrEmpty(n) ? n : _searchCode;
        }

        private void SearchPicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupSearch.IsOpen = true;
            searchFilter.Open();
        }

        private void searchFilter_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            // Picking the "All" entry passes an empty code, which clears the filter before the
            // reload.
            SetSearchLabel(e.Code ?? "");
            popupSearch.IsOpen = false;
            LoadData();
        }

        private void searchFilter_SearchClosed(object sender, EventArgs e) => popupSearch.IsOpen = false;

        private void UpdateDashboard()
        {
            // Averages are worked out in double and shown with "N2" in InvariantCulture, so 1234.5
            // is shown as "1,234.50"; with no rows each average shows "0".
            txtCount.Text = _items.Count.ToString();
            // Active and inactive rows are both counted in the totals and averages.
            txtActiveCount.Text = _items.Count(x => x.IsActive).ToString();
            txtAvgMonthly.Text = _items.Count > 0 ? _items.Average(x => (double)x.MonthlyCost).ToString("N2", CultureInfo.InvariantCulture) : "0";
            txtAvgDaily.Text = _items.Count > 0 ? _items.Average(x => (double)x.DailyCost).ToString("N2", CultureInfo.InvariantCulture) : "0";
            txtAvgHourly.Text = _items.Count > 0 ? _items.Average(x => (double)x.HourlyCost).ToString("N2", CultureInfo.InvariantCulture) : "0";
        }

        // تحليل رقم: InvariantCulture ثم CurrentCulture (يقبل "1200.5" حسب إعداد الجهاز)
        private static decimal Num(string t)
        {
            // InvariantCulture is tried first with NumberStyles.Float, which allows no thousands
            // separator, so "1,200.5" falls through to the current culture's default parse;
            // anything that still fails to parse becomes 0.
            string s = (t ?? "").Trim();
            if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            return decimal.TryParse(s, out d) ? d : 0;
        }
        /// <summary>
        /// Whole-number parse with the same fallback order as Num: "26" gives 26, and text that
        /// neither culture can parse gives 0.
        /// </summary>
        private static int NumI(string t) { string s = (t ?? "").Trim(); return int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : (int.TryParse(s, out d) ? d : 0); }
        // تحويل رقم لصيغة إنجليزية لإدراجه في SQL (يتفادى اختلاف الفاصلة العشرية)
        private static string Inv(decimal d) => d.ToString(CultureInfo.InvariantCulture);

        private void Calc_Changed(object s, TextChangedEventArgs e)
        {
            // TextChanged can fire during InitializeComponent before all five boxes exist; this
            // guard skips those early calls.
            if (txtMonthly == null || txtWorkDays == null || txtDayHours == null || txtDaily == null || txtHourly == null) return;
            decimal monthly = Num(txtMonthly.Text);
            int days = NumI(txtWorkDays.Text);
            decimal hours = Num(txtDayHours.Text);
            // Zero or negative days or hours give 0 instead of dividing; for example 5200 monthly
            // over 26 days is 200 daily, and over 8 hours that is 25 hourly.
            decimal daily = days > 0 ? monthly / days : 0;
            decimal hourly = hours > 0 ? daily / hours : 0;
            // The results are display text only; Save recomputes from the inputs and never reads
            // these boxes back.
            txtDaily.Text = daily.ToString("N2", CultureInfo.InvariantCulture);
            txtHourly.Text = hourly.ToString("N2", CultureInfo.InvariantCulture);
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            bool isEdit = !string.IsNullOrEmpty(_editId);
            // Updating needs the edit right and inserting needs the add right; FeatureGate is
            // checked only for inserts.
            if (isEdit ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!isEdit && !FeatureGate.CanPerformAction(FEATURE, _language, out string blockMsg))
            { msgs.Show(blockMsg); return; }
            try
            {
                var jobTitle = (txtJobTitle.Text ?? "").Trim();
                if (string.IsNullOrEmpty(jobTitle))
                { msgs.Show(_language == 0 ? "يرجى إدخال المسمى الوظيفي" : "Enter job title"); return; }

                // Refreshes the computed boxes so the display matches the values about to be
                // saved.
                Calc_Changed(null, null);
                string safeJob = DatabaseHelper.SafeString(jobTitle);
                string safeSpec = DatabaseHelper.SafeString((txtSpecialty.Text ?? "").Trim());
                string safeNotes = DatabaseHelper.SafeString((txtNotes.Text ?? "").Trim());
                decimal monthly = Num(txtMonthly.Text);
                int days = NumI(txtWorkDays.Text);
                decimal hours = Num(txtDayHours.Text);
                // Recomputed here with full decimal precision, so the stored daily and hourly
                // costs are not the two-decimal rounded display values.
                decimal daily = days > 0 ? monthly / days : 0;
                decimal hourly = hours > 0 ? daily / hours : 0;
                int active = chkActive.IsChecked == true ? 1 : 0;

                if (isEdit)
                {
                    // Rows are matched by code, not by Id; text fields go through
                    // DatabaseHelper.SafeString and numbers through Inv before being embedded.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET job_title=N'{safeJob}', specialty=N'{safeSpec}',
                        monthly_cost={Inv(monthly)}, work_days={days}, day_hours={Inv(hours)},
                        daily_cost={Inv(daily)}, hourly_cost={Inv(hourly)},
                        is_active={active}, notes=N'{safeNotes}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");

                    if (_syncService != null)
                    {
                        // The sync payload carries the untrimmed-by-SafeString text values and the
                        // same computed costs that were written to the table.
                        var updateData = new { Code = _editId, JobTitle = jobTitle, Specialty = (txtSpecialty.Text ?? "").Trim(),
                            MonthlyCost = monthly, WorkDays = days, DayHours = hours,
                            DailyCost = daily, HourlyCost = hourly, IsActive = active == 1, Notes = (txtNotes.Text ?? "").Trim() };
                        // The same object is passed as both arguments of TrackUpdate.
                        _syncService.TrackUpdate(TABLE_NAME, 0, updateData, updateData);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // GenerateSequentialCode gets the LAB- prefix, the value 4 and an insert
                    // statement that uses @code; its return value is used as the new row's code in
                    // the status message and the sync payload.
                    string genCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "LAB-", 4, $@"INSERT INTO {TABLE_NAME}
                        (code, job_title, specialty, monthly_cost, work_days, day_hours, daily_cost, hourly_cost,
                         is_active, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{safeJob}', N'{safeSpec}', {Inv(monthly)}, {days}, {Inv(hours)}, {Inv(daily)}, {Inv(hourly)},
                         {active}, N'{safeNotes}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')", 0, null);

                    if (_syncService != null)
                    {
                        var insertData = new { Code = genCode, JobTitle = jobTitle, Specialty = (txtSpecialty.Text ?? "").Trim(),
                            MonthlyCost = monthly, WorkDays = days, DayHours = hours,
                            DailyCost = daily, HourlyCost = hourly, IsActive = active == 1,
                            Notes = (txtNotes.Text ?? "").Trim(), IsDeleted = false };
                        _syncService.TrackInsert(TABLE_NAME, 0, insertData);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + genCode : "✅ Saved: " + genCode, true);
                }
                // The grid is reloaded and the form reset after either path, so the next Save
                // inserts again unless a row is selected.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // Clearing the edit code switches Save back to insert mode.
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            txtJobTitle.Text = ""; txtSpecialty.Text = ""; txtNotes.Text = "";
            // Defaults are 26 work days and 8 hours; with monthly cost 0 both computed costs start
            // at 0.
            txtMonthly.Text = "0"; txtWorkDays.Text = "26"; txtDayHours.Text = "8";
            chkActive.IsChecked = true;
            // Called explicitly because TextChanged does not fire when a box already holds the
            // same text.
            Calc_Changed(null, null);
            txtJobTitle.Focus();
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Nothing happens unless a row has been loaded into the form.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا المسمى الوظيفي؟" : "Delete this role?")) return;
            try
            {
                // This is a soft delete: the row stays in the table, and LoadData and the search
                // list hide it through is_deleted=0.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null)
                {
                    // The sync payload sends only the code and the deleted flag, through
                    // TrackUpdate rather than a delete call.
                    var deleteData = new { Code = _editId, IsDeleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, 0, deleteData, deleteData);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // A selection of null or a non-row object, for example while the grid clears during
            // LoadData, leaves the form unchanged.
            if (dgData.SelectedItem is LaborRow l)
            {
                // Loading a row puts Save into update mode for that code.
                _editId = l.Code;
                txtCode.Text = l.Code;
                txtJobTitle.Text = l.JobTitle;
                txtSpecialty.Text = l.Specialty;
                // "F2" is used with no thousands separator, so Num reads the value back through
                // its InvariantCulture path without needing the fallback.
                txtMonthly.Text = l.MonthlyCost.ToString("F2", CultureInfo.InvariantCulture);
                txtWorkDays.Text = l.WorkDays.ToString();
                txtDayHours.Text = l.DayHours.ToString("F2", CultureInfo.InvariantCulture);
                txtNotes.Text = l.Notes;
                chkActive.IsChecked = l.IsActive;
                Calc_Changed(null, null);
            }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing stops with a status message when the grid is empty.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The report is passed through shared static App fields, which PrintPreviewWindow
                // reads when it opens; everything must be set before ShowDialog.
                App.rep_hed1 = txtPageTitle.Text;
                // The subheader reuses the count and the two averages already shown on the
                // dashboard, in the current language.
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblAvgMonthly.Text}: {txtAvgMonthly.Text} | {lblAvgHourly.Text}: {txtAvgHourly.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // All column slots are reset first so values left by an earlier report do not
                // carry over; only columns 1 to 9 are used here.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 4; App.rep_cols_w[4] = 3;
                App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 3; App.rep_cols_w[8] = 3; App.rep_cols_w[9] = 2;
                // Column titles come from the grid headers, so the report follows whichever
                // language ApplyLanguage set.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colJob.Header?.ToString() ?? "";
                App.rep_cols[3] = colSpecialty.Header?.ToString() ?? "";
                App.rep_cols[4] = colMonthly.Header?.ToString() ?? "";
                App.rep_cols[5] = colWorkDays.Header?.ToString() ?? "";
                App.rep_cols[6] = colDayHours.Header?.ToString() ?? "";
                App.rep_cols[7] = colDaily.Header?.ToString() ?? "";
                App.rep_cols[8] = colHourly.Header?.ToString() ?? "";
                App.rep_cols[9] = colActive.Header?.ToString() ?? "";

                // Every data array is allocated with one slot more than the row count, and only
                // indexes 0 to Count-1 are filled; the arrays not listed in the loop stay null per
                // row.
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
                // Report cells use the row's display properties, so numbers print in the same form
                // the grid shows.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code; App.data2[i] = _items[i].JobTitle; App.data3[i] = _items[i].Specialty;
                    App.data4[i] = _items[i].MonthlyCostDisplay; App.data5[i] = _items[i].WorkDays.ToString();
                    App.data6[i] = _items[i].DayHoursDisplay; App.data7[i] = _items[i].DailyCostDisplay;
                    App.data8[i] = _items[i].HourlyCostDisplay; App.data9[i] = _items[i].ActiveDisplay;
                }
                App.ReportName = txtPageTitle.Text;
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; its state and data stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e) { Windows.ProjectsHelp.Show(this, "PricingLaborPage", _language); }
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window the close is passed to it; otherwise the page removes
            // itself from its ContentControl parent, and with any other parent nothing happens.
            if (Window.GetWindow(this) is desktop desk) { desk.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so the status text and indicator below are still updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator takes one of two fixed colours depending on ok.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // The mode is stored so later calls, such as the search refill and the print preview,
            // use the same theme.
            _isDarkMode = isDarkMode;
            // The brushes are replaced in the page's own Resources under fixed keys, with one set
            // of values for dark mode and one for light mode.
            if (isDarkMode) { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569"); }
            else { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White; Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B"); Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1"); }
            cardForm.Background = isDarkMode ? TB("#1E293B") : (Brush)Brushes.White;
            // Refreshes the grid items so their rows are drawn again after the brush change.
            dgData.Items.Refresh();
            searchFilter?.ApplyTheme(isDarkMode);
        }
        /// <summary>
        /// Each call creates a new brush from the hex text.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Language 0 gives Arabic with right-to-left layout; any other value gives English
            // with left-to-right.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تكاليف العمالة";
                txtPageSubtitle.Text = "تكلفة المسميات الوظيفية شهرياً ويومياً وبالساعة";
                lblGridTitle.Text = "تكاليف العمالة"; txtStatus.Text = "جاهز";
                lblSearch.Text = "🔍 بحث:";
                txtGenerateBtn.Text = "تحميل";
                searchFilter.Language = _language;
                // The placeholder is set only when no filter is active, so an active filter's
                // label is kept.
                if (string.IsNullOrEmpty(_searchCode)) txtSearchLabel.Text = "— بحث بالكود أو المسمى —";
                lblCode.Text = "🔢 الكود:"; lblJobTitle.Text = "👷 المسمى الوظيفي *:"; lblSpecialty.Text = "🛠️ التخصص:";
                chkActive.Content = "نشط"; lblMonthly.Text = "💰 التكلفة الشهرية:"; lblWorkDays.Text = "📆 أيام العمل:";
                lblDayHours.Text = "⏰ ساعات اليوم:"; lblDaily.Text = "📅 تكلفة اليوم:"; lblHourly.Text = "⏱️ تكلفة الساعة:";
                lblNotes.Text = "📝 ملاحظات:"; txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblCount.Text = "عدد المسميات"; lblActiveCount.Text = "نشطة"; lblAvgMonthly.Text = "متوسط الشهري"; lblAvgDaily.Text = "متوسط اليومي"; lblAvgHourly.Text = "متوسط الساعة";
                colCode.Header = "الكود"; colJob.Header = "المسمى الوظيفي"; colSpecialty.Header = "التخصص"; colMonthly.Header = "التكلفة الشهرية";
                colWorkDays.Header = "أيام العمل"; colDayHours.Header = "ساعات اليوم"; colDaily.Header = "تكلفة اليوم"; colHourly.Header = "تكلفة الساعة"; colActive.Header = "الحالة";
                // The hint states the same formula that Calc_Changed and BtnSave_Click compute.
                txtHint.Text = "💡 تكلفة اليوم = التكلفة الشهرية ÷ أيام العمل، وتكلفة الساعة = تكلفة اليوم ÷ ساعات اليوم";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Labor Costs";
                txtPageSubtitle.Text = "Monthly, daily and hourly cost per job title";
                lblGridTitle.Text = "Labor Costs"; txtStatus.Text = "Ready";
                lblSearch.Text = "🔍 Search:";
                txtGenerateBtn.Text = "Load";
                searchFilter.Language = _language;
                // As in the Arabic branch, an active filter's label is left unchanged.
                if (string.IsNullOrEmpty(_searchCode)) txtSearchLabel.Text = "— Search by code or job title —";
                lblCode.Text = "🔢 Code:"; lblJobTitle.Text = "👷 Job Title *:"; lblSpecialty.Text = "🛠️ Specialty:";
                chkActive.Content = "Active"; lblMonthly.Text = "💰 Monthly Cost:"; lblWorkDays.Text = "📆 Work Days:";
                lblDayHours.Text = "⏰ Hours/Day:"; lblDaily.Text = "📅 Daily Cost:"; lblHourly.Text = "⏱️ Hourly Cost:";
                lblNotes.Text = "📝 Notes:"; txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblCount.Text = "Roles"; lblActiveCount.Text = "Active"; lblAvgMonthly.Text = "Avg Monthly"; lblAvgDaily.Text = "Avg Daily"; lblAvgHourly.Text = "Avg Hourly";
                colCode.Header = "Code"; colJob.Header = "Job Title"; colSpecialty.Header = "Specialty"; colMonthly.Header = "Monthly Cost";
                colWorkDays.Header = "Work Days"; colDayHours.Header = "Hours/Day"; colDaily.Header = "Daily Cost"; colHourly.Header = "Hourly Cost"; colActive.Header = "Status";
                txtHint.Text = "💡 Daily cost = monthly ÷ work days, and hourly cost = daily ÷ hours per day";
            }
        }
    }
}
