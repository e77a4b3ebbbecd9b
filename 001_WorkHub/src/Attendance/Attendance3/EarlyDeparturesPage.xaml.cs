/*
 * Shows early departures in a data grid and lets the user excuse a case, print the list or close
 * the page. Rows stored in early_departures are merged with cases returned by
 * UnprocessedLateEarly.Load. The constructor fills the subsidiary, department and severity
 * filters, then LoadData builds one SQL query from the date range and filter selections and
 * refills the shared _items collection bound to dgItems. Excusing goes through SaveItem, which
 * updates the database and reports the change to a SyncService when one exists. Printing passes
 * the listed rows to PrintPreviewWindow through static fields on App.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Attendance.Attendance3
{
    public partial class EarlyDeparturesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once at construction. 0 selects the aname / full_name_ar columns, right-to-left
        /// layout and Arabic labels; any other value selects the English ones.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays false until the constructor ends. A subsidiary selection change raised while the
        /// filters are first filled only records the id and does not reload.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Null when there is no connection string or construction threw; SaveItem then skips
        /// change tracking.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// Controls whether the subsidiary filter, the grid column and the print subtitle appear.
        /// </summary>
        private bool _hasMultipleSubs;
        /// <summary>
        /// A single instance, bound once to dgItems. LoadData clears and refills it instead of
        /// replacing it, so the binding stays valid.
        /// </summary>
        private ObservableCollection<EarlyDepartureItem> _items = new ObservableCollection<EarlyDepartureItem>();
        /// <summary>
        /// Empty means all subsidiaries; otherwise it holds the selected subsidiary code used by
        /// the department and record queries.
        /// </summary>
        private string _filterSubsidiaryId = "";

        public EarlyDeparturesPage()
        {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // When access is refused the constructor stops here: no filters, no data, no binding,
            // and _isLoaded stays false.
            if (!PermissionGate.RequireAccess(this, "attendance", true)) return;
            Loaded += (a, b) => PermissionGate.ApplyToButtons(this, "attendance");
            // Any failure building SyncService is swallowed so the page still opens, only without
            // sync tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }
            // Sets the language on EarlyDepartureItem before any item is created.
            EarlyDepartureItem.SetLanguage(_language);
            // The default range runs from day 1 of the current month to today. It is stored as
            // yyyy-MM-dd text, which LoadData parses back.
            dpDateFrom.Text = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("yyyy-MM-dd");
            dpDateTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // Subsidiaries load before departments because LoadFilters reads _filterSubsidiaryId.
            // It is still empty here, so all active departments load.
            LoadSubsidiariesFilter();
            LoadFilters(); ApplyLanguage(); ApplyTheme(_isDarkMode);
            LoadData();
            // Bound after LoadData, so the grid receives an already filled collection.
            dgItems.ItemsSource = _items;
            _isLoaded = true;
        }

        private void LoadSubsidiariesFilter()
        {
            try
            {
                // The first entry, with an empty string Id, is the All choice. Ids here are
                // strings, which matches the string check in CmbSubsidiary_SelectionChanged.
                var list = new List<LookupOption> { new LookupOption { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" } };
                // Checks that the subsidiaries table exists. Without it, only the All entry is
                // offered.
                var check = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'subsidiaries'");
                if (check.Rows.Count > 0)
                {
                    string nameCol = _language == 0 ? "aname" : "ename";
                    // The name falls back to aname when the language column is null. is_active
                    // passes as 1, '1' or 'true' in any letter case, and a null counts as active.
                    var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({nameCol}, aname) AS sub_name\r\n" +
                        "                           FROM subsidiaries\r\n" +
                        "                           WHERE (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true'))\r\n" +
                        $"                           ORDER BY {nameCol}");
                    foreach (DataRow r in dt.Rows)
                        list.Add(new LookupOption { Id = r["code"]?.ToString()?.Trim() ?? "", Name = r["sub_name"]?.ToString()?.Trim() ?? "" });
                    // One is subtracted to exclude the All entry. Two subsidiaries give 3 entries,
                    // and 2 > 1 shows the filter. One subsidiary gives 2 entries, and 1 > 1 is
                    // false, so the filter is hidden.
                    _hasMultipleSubs = list.Count - 1 > 1;
                }
                cmbSubsidiary.ItemsSource = list; cmbSubsidiary.DisplayMemberPath = "Name"; cmbSubsidiary.SelectedValuePath = "Id"; cmbSubsidiary.SelectedIndex = 0;
                var vis = _hasMultipleSubs ? Visibility.Visible : Visibility.Collapsed;
                lblFilterSubsidiary.Visibility = vis; cmbSubsidiary.Visibility = vis; subSpacer.Visibility = vis;
                colSubsidiary.Visibility = vis;
            }
            catch
            {
                // If any query fails, the filter, spacer and grid column are hidden and the combo
                // keeps whatever it had.
                _hasMultipleSubs = false;
                lblFilterSubsidiary.Visibility = Visibility.Collapsed; cmbSubsidiary.Visibility = Visibility.Collapsed; subSpacer.Visibility = Visibility.Collapsed;
                colSubsidiary.Visibility = Visibility.Collapsed;
            }
        }

        private void CmbSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a string value is taken; a null SelectedValue leaves the previous id in place.
            if (cmbSubsidiary.SelectedValue is string id) _filterSubsidiaryId = id;
            // Departments reload to match the subsidiary, which resets the department to All, and
            // then the records reload.
            if (_isLoaded) { LoadDepartmentsOnly(); LoadData(); }
        }

        private void LoadDepartmentsOnly()
        {
            try
            {
                // Department Ids are ints so that LoadData's `is int` check picks them up; the All
                // entry's 0 means no department filter.
                var list = new List<LookupOption> { new LookupOption { Id = 0, Name = _language == 0 ? "— الكل —" : "— All —" } };
                string deptName = _language == 0 ? "aname" : "ename";
                string dq = $@"SELECT code, {deptName} AS dname FROM departments WHERE is_active = 1";
                // The subsidiary condition is added only when the departments table has a
                // subsidiary_id column. Departments with a null subsidiary_id stay listed for
                // every subsidiary.
                if (_filterSubsidiaryId != "")
                {
                    var dqCols = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='departments' AND COLUMN_NAME='subsidiary_id'");
                    if (dqCols.Rows.Count > 0) dq += $" AND (subsidiary_id = '{DatabaseHelper.SafeString(_filterSubsidiaryId)}' OR subsidiary_id IS NULL)";
                }
                dq += $" ORDER BY {deptName}";
                var dt = DatabaseHelper.ExecuteQuery(dq);
                // Convert.ToInt32 throws on a non-numeric code. The empty catch then leaves the
                // department combo with its earlier list.
                foreach (DataRow r in dt.Rows) list.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["dname"]?.ToString()?.Trim() ?? "" });
                cmbDepartment.ItemsSource = list; cmbDepartment.DisplayMemberPath = "Name"; cmbDepartment.SelectedValuePath = "Id"; cmbDepartment.SelectedIndex = 0;
            }
            catch { }
        }

        /// <summary>
        /// Fills the departments with the same query as LoadDepartmentsOnly, then builds the fixed
        /// severity list. The severity list is set even when the department query fails.
        /// </summary>
        private void LoadFilters()
        {
            try
            {
                var depts = new List<LookupOption> { new LookupOption { Id = 0, Name = _language == 0 ? "— الكل —" : "— All —" } };
                string deptName = _language == 0 ? "aname" : "ename";
                string dq = $@"SELECT code, {deptName} AS dname FROM departments WHERE is_active = 1";
                if (_filterSubsidiaryId != "")
                {
                    var dqCols = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='departments' AND COLUMN_NAME='subsidiary_id'");
                    if (dqCols.Rows.Count > 0) dq += $" AND (subsidiary_id = '{DatabaseHelper.SafeString(_filterSubsidiaryId)}' OR subsidiary_id IS NULL)";
                }
                dq += $" ORDER BY {deptName}";
                var dt = DatabaseHelper.ExecuteQuery(dq);
                foreach (DataRow r in dt.Rows) depts.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["dname"]?.ToString()?.Trim() ?? "" });
                cmbDepartment.ItemsSource = depts; cmbDepartment.DisplayMemberPath = "Name"; cmbDepartment.SelectedValuePath = "Id"; cmbDepartment.SelectedIndex = 0;
            }
            catch { }

            // Severity Ids are "min-max" minute ranges that LoadData splits on '-'. Bounds are
            // inclusive, so 30 minutes is Moderate and 31 is Severe. The empty Id applies no
            // severity filter.
            var sevs = new List<LookupOption> { new LookupOption { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" }, new LookupOption { Id = "0-9", Name = _language == 0 ? "🟢 بسيط" : "🟢 Minor" }, new LookupOption { Id = "10-30", Name = _language == 0 ? "🟡 متوسط" : "🟡 Moderate" }, new LookupOption { Id = "31-60", Name = _language == 0 ? "🟠 شديد" : "🟠 Severe" }, new LookupOption { Id = "61-999", Name = _language == 0 ? "🔴 خطير" : "🔴 Critical" } };
            cmbSeverity.ItemsSource = sevs; cmbSeverity.DisplayMemberPath = "Name"; cmbSeverity.SelectedValuePath = "Id"; cmbSeverity.SelectedIndex = 0;
        }

        private void LoadData()
        {
            // Cleared up front, so when the query throws the grid stays empty and the message goes
            // to the status bar.
            _items.Clear();
            try
            {
                string aname = _language == 0 ? "aname" : "ename";
                // An unparseable From falls back to one month before today and an unparseable To
                // falls back to today. Both are reformatted as yyyy-MM-dd for the SQL literals.
                var from = DateTime.TryParse(dpDateFrom.Text, out DateTime dFrom) ? dFrom.ToString("yyyy-MM-dd") : DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd");
                var to = DateTime.TryParse(dpDateTo.Text, out DateTime dTo) ? dTo.ToString("yyyy-MM-dd") : DateTime.Today.ToString("yyyy-MM-dd");
                // Any non-int selection counts as 0, meaning no department filter.
                int deptId = cmbDepartment.SelectedValue is int i ? i : 0;
                string sev = cmbSeverity.SelectedValue?.ToString();
                bool hasSub = false;
                // hasSub needs both the employees.subsidiary_id column and the subsidiaries table.
                // Any failure in these checks leaves it false.
                try { var c = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='subsidiary_id'"); var s = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='subsidiaries'"); hasSub = c.Rows.Count > 0 && s.Rows.Count > 0; } catch { }

                // Without subsidiary support, placeholder columns with the same aliases keep the
                // row reading below unchanged. A NULL subsidiary_id gives a null SubsidiaryId.
                string subsidiaryColumns = hasSub ? $", e.subsidiary_id, ISNULL(sub.{aname}, ISNULL(sub.aname, '')) AS subsidiary_name" : ", NULL AS subsidiary_id, '' AS subsidiary_name";
                string joinSub = hasSub ? "LEFT JOIN subsidiaries sub ON e.subsidiary_id = sub.code" : "";
                // LEFT JOINs keep a departure row even when its employee, department, attendance
                // or shift row is missing; those fields come back null and become empty strings.
                // check_out comes from the attendance row for the same employee and day, and
                // shift_end from the employee's shift. BETWEEN includes both end dates.
                string q = $@"SELECT ed.Id, ed.emp_id, ed.early_date, ed.early_minutes, ed.severity,
                       ed.is_excused, ed.excuse_reason, ed.deduction_minutes, ed.notes,
                       e.emp_code, 
                       ISNULL(e.full_name_{(_language == 0 ? "ar" : "en")}, e.full_name_en) AS emp_name,
                       ISNULL(dp.{(_language == 0 ? "aname" : "ename")}, '') AS dept_name,
                       da.check_out,
                       ws.end_time AS shift_end
                       {subsidiaryColumns}
                FROM early_departures ed
                LEFT JOIN employees e ON ed.emp_id = e.emp_code
                LEFT JOIN departments dp ON e.dept_id = dp.code
                LEFT JOIN daily_attendance da ON ed.emp_id = da.emp_id AND ed.early_date = da.attendance_date
                LEFT JOIN work_shifts ws ON e.shift_id = ws.code
                {joinSub}
                WHERE ed.early_date BETWEEN '{from}' AND '{to}'";
                // Filters by subsidiary only when one is chosen and the schema supports it.
                if (_filterSubsidiaryId != "" && hasSub) q += $" AND e.subsidiary_id = '{DatabaseHelper.SafeString(_filterSubsidiaryId)}'";
                if (deptId > 0) q += $" AND e.dept_id = {deptId}";
                var sev0 = cmbSeverity.SelectedValue?.ToString() ?? "";
                if (!string.IsNullOrEmpty(sev0))
                {
                    // For example, "10-30" splits into 10 and 30 and adds BETWEEN 10 AND 30. A
                    // value that is not two integers adds no condition.
                    var p = sev0.Split('-');
                    if (p.Length == 2 && int.TryParse(p[0], out int mn) && int.TryParse(p[1], out int mx))
                        q += $" AND ed.early_minutes BETWEEN {mn} AND {mx}";
                }
                q += " ORDER BY ed.early_date DESC, e.emp_code";
                var dt = DatabaseHelper.ExecuteQuery(q);
                foreach (DataRow r in dt.Rows)
                {
                    // A null date is shown as today.
                    var d = r["early_date"] != DBNull.Value ? Convert.ToDateTime(r["early_date"]) : DateTime.Today;
                    string shiftEnd = "";
                    // shift_end is read as a TimeSpan. Any other type throws into the catch and
                    // leaves the display blank.
                    if (r["shift_end"] != DBNull.Value) { try { shiftEnd = ((TimeSpan)r["shift_end"]).ToString("hh\\:mm"); } catch { } }
                    string checkOut = "";
                    // check_out is shown on a 24-hour clock; a conversion failure leaves it blank.
                    if (r["check_out"] != DBNull.Value) { try { checkOut = Convert.ToDateTime(r["check_out"]).ToString("HH:mm"); } catch { } }

                    var item = new EarlyDepartureItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        EmpId = r["emp_id"]?.ToString()?.Trim() ?? "", EmpCode = r["emp_code"]?.ToString()?.Trim() ?? "", EmpName = r["emp_name"]?.ToString()?.Trim() ?? "",
                        DeptName = r["dept_name"]?.ToString()?.Trim() ?? "", SubsidiaryId = int.TryParse(r["subsidiary_id"]?.ToString(), out int sid2) ? (int?)sid2 : null, SubsidiaryName = r["subsidiary_name"]?.ToString()?.Trim() ?? "",
                        EarlyDate = d, ShiftEndDisplay = shiftEnd, CheckOutDisplay = checkOut,
                        IsExcused = r["is_excused"] != DBNull.Value && Convert.ToBoolean(r["is_excused"]),
                        Reason = r["excuse_reason"]?.ToString()?.Trim() ?? "", Notes = r["notes"]?.ToString()?.Trim() ?? "",
                        DeductionMinutes = r["deduction_minutes"] != DBNull.Value ? Convert.ToInt32(r["deduction_minutes"]) : 0,
                        EarlyMinutes = r["early_minutes"] != DBNull.Value ? Convert.ToInt32(r["early_minutes"]) : 0
                    };
                    _items.Add(item);
                }

                // from and to are already yyyy-MM-dd here, so parsing them back gives the same
                // dates the SQL query used. The department, subsidiary and schema flags are passed
                // on unchanged.
                foreach (var u in UnprocessedLateEarly.Load(early: true, DateTime.Parse(from), DateTime.Parse(to), deptId, _filterSubsidiaryId, hasSub, _language))
                {
                    // These cases do not pass through the SQL severity condition, so the same
                    // selected range string is checked here.
                    if (!UnprocessedLateEarly.InSeverity(sev0, u.Minutes)) continue;
                    // Flagged IsUnprocessed with DbId left at its default. Notes carries the
                    // marker text, and the excuse button refuses these rows.
                    _items.Add(new EarlyDepartureItem
                    {
                        IsUnprocessed = true,
                        EmpId = u.EmpCode, EmpCode = u.EmpCode, EmpName = u.EmpName, DeptName = u.DeptName,
                        SubsidiaryId = u.SubId, SubsidiaryName = u.SubName,
                        EarlyDate = u.Date, ShiftEndDisplay = u.ShiftTime.ToString(@"hh\:mm"),
                        CheckOutDisplay = u.Punch.ToString("HH:mm"), Notes = UnprocessedLateEarly.Marker(_language),
                        EarlyMinutes = u.Minutes
                    });
                }
                // Reorders the merged database and unprocessed rows: newest date first, then
                // employee code. Clearing and re-adding keeps the same bound collection.
                var sorted = _items.OrderByDescending(x => x.EarlyDate).ThenBy(x => x.EmpCode).ToList();
                _items.Clear(); foreach (var o in sorted) _items.Add(o);
                // The count and the summary cards include unprocessed rows.
                UpdateRecordsCount(); UpdateSummaryCards();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Writes an item's values back to early_departures; here it is called only from
        /// BtnExcuse_Click.
        /// </summary>
        private void SaveItem(EarlyDepartureItem item)
        {
            // An item with no employee id is not saved, and no status is shown.
            if (string.IsNullOrEmpty(item.EmpId)) return;
            try
            {
                if (item.EmpId != "")
                {
                    // Matches on emp_id and early_date, not on Id, so every row for that employee
                    // and day receives these values. is_excused is written as 1 or 0, and the text
                    // fields go through SafeString inside N'' literals.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE early_departures SET
        early_minutes = {item.EarlyMinutes}, severity = N'{DatabaseHelper.SafeString(item.Severity)}',
        is_excused = {(item.IsExcused == true ? 1 : 0)}, excuse_reason = N'{DatabaseHelper.SafeString(item.Reason)}',
        deduction_minutes = {item.DeductionMinutes}, notes = N'{DatabaseHelper.SafeString(item.Notes)}'
    WHERE emp_id = '{DatabaseHelper.SafeString(item.EmpId)}' and early_date= '{item.EarlyDate.ToString("yyyy-MM-dd")}'");
                    // Tracks the change only when a sync service exists. The same anonymous object
                    // is passed as both of the last two arguments, with DbId as the row id.
                    if (_syncService != null)
                    {
                        var key = new { emp_id = item.EmpId, early_date = item.EarlyDate.ToString("yyyy-MM-dd"), early_minutes = item.EarlyMinutes, severity = item.Severity, is_excused = item.IsExcused, excuse_reason = item.Reason, deduction_minutes = item.DeductionMinutes, notes = item.Notes };
                        _syncService.TrackUpdate("early_departures", item.DbId, key, key);
                    }
                }
                // Only the cards are refreshed, because the row count has not changed.
                UpdateSummaryCards(); UpdateStatus(_language == 0 ? "تم الحفظ" : "Saved", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnExcuse_Click(object s, RoutedEventArgs e)
        {
            var item = dgItems.SelectedItem as EarlyDepartureItem;
            if (item == null) { msgs.Show(_language == 0 ? "يرجى اختيار سجل" : "Select a record"); return; }
            // Unprocessed rows have no early_departures row for the UPDATE to change, so the user
            // is told to run processing for that day first.
            if (item.IsUnprocessed) { msgs.Show(_language == 0 ? "هذه الحالة لم تُعالَج بعد. شغّل «معالجة بيانات الحضور» لهذا اليوم أولاً، ثم سجّل العذر." : "This case is not processed yet. Run Attendance Processing for this day first, then record the excuse."); return; }
            if (item.IsExcused) { msgs.Show(_language == 0 ? "مقبول العذر مسبقاً" : "Already excused"); return; }
            // After confirmation, the item is marked excused in memory before saving. The grid is
            // then refreshed to redraw the changed row.
            if (msk_ask.Show(_language == 0 ? $"قبول عذر {item.EmpName} عن انصراف مبكر {item.EarlyMinutes} دقيقة؟" : $"Excuse {item.EmpName} for leaving {item.EarlyMinutes} min early?"))
            { item.IsExcused = true; SaveItem(item); dgItems.Items.Refresh(); }
        }
        private void BtnSearch_Click(object s, RoutedEventArgs e) { LoadData(); }
        /// <summary>
        /// Rebuilds every filter list, which resets department and severity to All, then reloads
        /// the rows.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { LoadSubsidiariesFilter(); LoadFilters(); LoadData(); }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no rows, the method stops before touching any report state.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // Report settings travel through static App fields. They are cleared first so
                // values left from an earlier report do not carry over.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // The subtitle names the subsidiary only when a specific one is chosen and the
                // filter is visible.
                if (_filterSubsidiaryId != "" && _hasMultipleSubs)
                {
                    string subName = (cmbSubsidiary.SelectedItem as LookupOption)?.Name ?? "";
                    App.rep_sub_hed1 = (_language == 0 ? "الشركة: " : "Subsidiary: ") + subName;
                }
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 8; i++) App.rep_cols_h[i] = 0;
                App.doc_orin = "2";
                // Eight printed columns with relative widths; department, subsidiary, deduction
                // and notes are not printed. Column 4 combines the shift end and check out values
                // with an arrow.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 8;
                // Headers are read from the grid columns, so printed titles follow the language
                // set in ApplyLanguage.
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? ""; App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colDate.Header?.ToString() ?? ""; App.rep_cols[4] = $"{colShiftEnd.Header} → {colCheckOut.Header}";
                App.rep_cols[5] = colEarlyMinutes.Header?.ToString() ?? ""; App.rep_cols[6] = colSeverity.Header?.ToString() ?? "";
                App.rep_cols[7] = colExcused.Header?.ToString() ?? ""; App.rep_cols[8] = colReason.Header?.ToString() ?? "";
                // Columns 9 to 26 get zero width.
                for (int i = 9; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Every array is one longer than the row count. Rows fill indexes 0 to Count-1 and
                // the last slot stays null; 3 rows give arrays of 4.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n]; App.data5 = new string[n];
                App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n];
                App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n]; App.data13 = new string[n];
                App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n];
                App.data19 = new string[n]; App.data20 = new string[n]; App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n];
                App.data24 = new string[n]; App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n]; App.datasignature4 = new string[n];
                App.datasignature5 = new string[n]; App.datasignature6 = new string[n]; App.datasignature7 = new string[n]; App.datasignature8 = new string[n];
                App.datasignature9 = new string[n]; App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
                App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n]; App.datalast5 = new string[n];
                App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n]; App.datalast10 = new string[n];
                App.datalast11 = new string[n]; App.datalast12 = new string[n]; App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];
                // Copies rows in the sorted order held in _items.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].EmpCode; App.data2[i] = _items[i].EmpName; App.data3[i] = _items[i].EarlyDate.ToString("yyyy-MM-dd");
                    App.data4[i] = _items[i].ShiftEndDisplay + " → " + _items[i].CheckOutDisplay; App.data5[i] = _items[i].EarlyMinutes.ToString();
                    // The excused state prints as a check mark or a cross.
                    App.data6[i] = _items[i].SeverityDisplay; App.data7[i] = _items[i].IsExcused ? "✅" : "❌"; App.data8[i] = _items[i].Reason;
                }
                App.ReportName = txtPageTitle.Text;
                var pw = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                // Shown modally, with the page's current theme.
                pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window opens modally, owned by the page's window and using the page's
            // language and theme.
            var w = new EarlyDeparturesHelpWindow(_language); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog();
        }
        /// <summary>
        /// Only collapses the page; its data and filters are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // On a desktop host the page closes through CloseCurrentPage. Otherwise it is removed
            // from its parent ContentControl. With neither, nothing happens.
            var m = Window.GetWindow(this) as desktop; if (m != null) { m.CloseCurrentPage(); return; }
            var p = Parent as ContentControl; if (p != null) p.Content = null;
        }

        private void UpdateRecordsCount() { txtRecordsCount.Text = _language == 0 ? $"{_items.Count} سجل" : $"{_items.Count} records"; }
        /// <summary>
        /// Every card includes unprocessed rows, and those are never excused, so they count as
        /// unexcused. Excused plus unexcused always equals the total. For minutes 5, 12 and 40 the
        /// total is 57 and the average is 19.
        /// </summary>
        private void UpdateSummaryCards()
        {
            txtTotalEarly.Text = _items.Count.ToString();
            txtTotalMinutes.Text = _items.Sum(x => x.EarlyMinutes).ToString();
            // Average throws on an empty sequence, so "0" is shown instead.
            txtAvgMinutes.Text = _items.Count > 0 ? _items.Average(x => x.EarlyMinutes).ToString("F0") : "0";
            txtExcused.Text = _items.Count(x => x.IsExcused).ToString();
            txtUnexcused.Text = _items.Count(x => !x.IsExcused).ToString();
        }
        /// <summary>
        /// A failing toast is swallowed; the status text and the indicator (green for ok, red
        /// otherwise) are always updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        /// <summary>
        /// Stores the mode, which is later passed to the help and print windows. Brushes are
        /// replaced under fixed resource keys, and the grid is refreshed so rows redraw with them.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode) { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B"); Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["GridEditBrush"] = TB("#FFFFFF"); }
            else { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White; Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = System.Windows.Media.Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B"); Resources["GridEditBrush"] = TB("#1E293B"); }
            dgItems.Items.Refresh();
        }
        /// <summary>
        /// Converts a hex colour string into a new brush on each call.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string h) { return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(h)); }

        /// <summary>
        /// Sets flow direction, labels, buttons and grid headers for the current language.
        /// BtnPrint_Click reads the headers for its column titles.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "الانصراف المبكر"; txtPageSubtitle.Text = "متابعة وإدارة حالات المغادرة قبل نهاية الدوام"; lblGridTitle.Text = "سجلات الانصراف المبكر"; txtStatus.Text = "جاهز";
                lblDateFrom.Text = "📅 من:"; lblDateTo.Text = "📅 إلى:"; lblDept.Text = "🏷️ القسم:"; lblSeverity.Text = "🟠 الشدة:"; lblFilterSubsidiary.Text = "🏢 الشركة:";
                txtSearchBtn.Text = "بحث"; txtExcuseBtn.Text = "قبول عذر"; txtRefreshBtn.Text = "تحديث"; txtPrintBtn.Text = "طباعة";
                lblTotalEarly.Text = "إجمالي الانصرافات"; lblTotalMinutes.Text = "إجمالي الدقائق"; lblAvgMinutes.Text = "متوسط الانصراف"; lblExcused.Text = "بعذر"; lblUnexcused.Text = "بدون عذر";
                colEmpCode.Header = "كود الموظف"; colEmpName.Header = "اسم الموظف"; colDept.Header = "القسم"; colSubsidiary.Header = "الشركة"; colDate.Header = "التاريخ"; colShiftEnd.Header = "نهاية الوردية"; colCheckOut.Header = "وقت الانصراف"; colEarlyMinutes.Header = "دقائق المغادرة"; colSeverity.Header = "الشدة"; colExcused.Header = "بعذر"; colReason.Header = "السبب / العذر"; colDeduction.Header = "خصم (دقائق)"; colNotes.Header = "ملاحظات"; txtHint.Text = "💡 أقل من 10=بسيط | 10-30=متوسط | 30-60=شديد | 60+=خطير | نقر مزدوج=تعديل";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Early Departures"; txtPageSubtitle.Text = "Track and manage early leave cases"; lblGridTitle.Text = "Early Departure Records"; txtStatus.Text = "Ready";
                lblDateFrom.Text = "📅 From:"; lblDateTo.Text = "📅 To:"; lblDept.Text = "🏷️ Dept:"; lblSeverity.Text = "🟠 Severity:"; lblFilterSubsidiary.Text = "🏢 Subsidiary:";
                txtSearchBtn.Text = "Search"; txtExcuseBtn.Text = "Excuse"; txtRefreshBtn.Text = "Refresh"; txtPrintBtn.Text = "Print";
                lblTotalEarly.Text = "Total Early"; lblTotalMinutes.Text = "Total Minutes"; lblAvgMinutes.Text = "Avg Minutes"; lblExcused.Text = "Excused"; lblUnexcused.Text = "Unexcused";
                colEmpCode.Header = "Emp Code"; colEmpName.Header = "Employee"; colDept.Header = "Department"; colSubsidiary.Header = "Subsidiary"; colDate.Header = "Date"; colShiftEnd.Header = "Shift End"; colCheckOut.Header = "Check Out"; colEarlyMinutes.Header = "Early (min)"; colSeverity.Header = "Severity"; colExcused.Header = "Excused"; colReason.Header = "Reason"; colDeduction.Header = "Deduct (min)"; colNotes.Header = "Notes"; txtHint.Text = "💡 <10=Minor | 10-30=Moderate | 30-60=Severe | 60+=Critical | DblClick=Edit";
            }
        }
    }
}
