/*
 * Builds a late-arrivals view for a date range by merging stored late_arrivals rows with lateness
 * read from punches that no processing run has flagged yet. The rows can be narrowed by
 * subsidiary, department and severity band, the user can mark a stored record as excused, and the
 * grid can be printed. The constructor fills the subsidiary combo, then the department and
 * severity combos, then the data, because each later step reads filter state set by the earlier
 * one. Every reload clears and refills the one `_items` collection the grid is bound to. Printing
 * copies those rows into static report arrays on App, which the preview window reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Attendance.Attendance3
{
    public partial class LateArrivalsPage : UserControl, IThemeable
    {
        /// <summary>
        /// `_language` 0 selects the Arabic texts and right-to-left layout, and any other value
        /// selects English. `_isLoaded` stays false until the constructor finishes, so selection
        /// events raised during setup do not trigger reloads.
        /// </summary>
        int _language; bool _isDarkMode, _isLoaded;
        /// <summary>
        /// The grid is bound to this single instance, so every reload clears and refills it in
        /// place rather than replacing it.
        /// </summary>
        private ObservableCollection<LateArrivalItem> _items = new ObservableCollection<LateArrivalItem>();
        /// <summary>
        /// `_syncService` stays null when there is no connection string or its constructor throws,
        /// and SaveItem then skips change tracking. An empty `_filterSubsidiaryId` means no
        /// subsidiary filter.
        /// </summary>
        private SyncService _syncService; private string _filterSubsidiaryId = "";
        /// <summary>
        /// True only when at least two active subsidiaries exist. It decides whether the subsidiary
        /// filter, its column and the printed subsidiary header appear.
        /// </summary>
        private bool _hasMultipleSubs;

        public LateArrivalsPage()
        {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // When access is denied the constructor stops here, so no filters or data are loaded
            // and `_isLoaded` stays false.
            if (!PermissionGate.RequireAccess(this, "attendance", true)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "attendance");
            // A failure to create the sync service is ignored, and the page keeps working without
            // change tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            LateArrivalItem.SetLanguage(_language);
            // The default range runs from the first day of the current month to today. Opened
            // mid-month, the page shows the 1st through today.
            dpDateFrom.Text = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("yyyy-MM-dd");
            dpDateTo.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // Subsidiaries are loaded before departments because the department query narrows
            // itself by `_filterSubsidiaryId`.
            LoadSubsidiariesFilter();
            LoadFilters(); ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
            dgItems.ItemsSource = _items;
            // Set last so that only user-driven subsidiary changes from here on reload departments
            // and data.
            _isLoaded = true;
        }

        /// <summary>
        /// Fills the subsidiary combo with an "All" entry plus the active subsidiaries, and shows
        /// the subsidiary controls only when there is a real choice. If the subsidiaries table is
        /// absent, only "All" is offered and `_hasMultipleSubs` keeps its previous value. Any
        /// exception hides all subsidiary controls.
        /// </summary>
        private void LoadSubsidiariesFilter()
        {
            try
            {
                // The "All" entry has Id "", which the selection handler copies into
                // `_filterSubsidiaryId` to mean no filter.
                var list = new List<LookupOption> { new LookupOption { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" } };
                // Checks that the subsidiaries table exists before querying it, so databases
                // without that table still open the page.
                var chk = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'subsidiaries'");
                if (chk.Rows.Count > 0)
                {
                    string subNameCol = _language == 0 ? "aname" : "ename";
                    // A NULL is_active counts as active, and the value is compared as lowercase
                    // text, so both bit 1 and the text 'true' pass. A missing English name falls
                    // back to the Arabic one.
                    var dt = DatabaseHelper.ExecuteQuery($@"SELECT code, ISNULL({subNameCol}, aname) AS sub_name
                           FROM subsidiaries
                           WHERE (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true'))
                           ORDER BY {subNameCol}");
                    foreach (DataRow r in dt.Rows) list.Add(new LookupOption { Id = r["code"]?.ToString()?.Trim() ?? "", Name = r["sub_name"]?.ToString()?.Trim() ?? "" });
                    // The "All" entry is excluded from the count. With one subsidiary the list
                    // holds 2 entries, 2 − 1 = 1 is not greater than 1, and the controls stay
                    // hidden.
                    _hasMultipleSubs = (list.Count - 1) > 1;
                }
                cmbSubsidiary.ItemsSource = list;
                cmbSubsidiary.DisplayMemberPath = "Name";
                cmbSubsidiary.SelectedValuePath = "Id";
                // Resets the filter to "All" on every call, including Refresh.
                cmbSubsidiary.SelectedIndex = 0;
                var vis = _hasMultipleSubs ? Visibility.Visible : Visibility.Collapsed;
                lblFilterSubsidiary.Visibility = vis;
                cmbSubsidiary.Visibility = vis;
                subSpacer.Visibility = vis;
                colSubsidiary.Visibility = vis;
            }
            catch { _hasMultipleSubs = false; lblFilterSubsidiary.Visibility = Visibility.Collapsed; cmbSubsidiary.Visibility = Visibility.Collapsed; subSpacer.Visibility = Visibility.Collapsed; colSubsidiary.Visibility = Visibility.Collapsed; }
        }
        /// <summary>
        /// A null SelectedValue leaves the previous filter in place. After load, departments are
        /// reloaded first because their list depends on the chosen subsidiary, then the data.
        /// </summary>
        private void CmbSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e) { var val = cmbSubsidiary.SelectedValue as string; if (val != null) _filterSubsidiaryId = val; if (_isLoaded) { LoadFilters(); LoadData(); } }

        /// <summary>
        /// Rebuilds the department and severity combos and resets both to "All". Errors while
        /// loading departments are swallowed, and the department combo then keeps its previous
        /// items.
        /// </summary>
        private void LoadFilters()
        {
            try
            {
                // The department "All" has integer Id 0. LoadData treats 0, or any non-int value,
                // as no department filter.
                var items = new List<LookupOption> { new LookupOption { Id = 0, Name = _language == 0 ? "— الكل —" : "— All —" } };
                string deptNameCol = _language == 0 ? "aname" : "ename";
                string dept = $"SELECT code, {deptNameCol} AS dname FROM departments WHERE is_active = 1";
                // Narrows by subsidiary only when one is chosen and departments has a
                // subsidiary_id column. Departments with a NULL subsidiary_id are kept for every
                // subsidiary.
                if (_filterSubsidiaryId != "" && DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='departments' AND COLUMN_NAME='subsidiary_id'").Rows.Count > 0)
                    dept += $" AND (subsidiary_id = '{DatabaseHelper.SafeString(_filterSubsidiaryId)}' OR subsidiary_id IS NULL)";
                dept += $" ORDER BY {deptNameCol}";
                // Codes go through Convert.ToInt32. If one cannot be converted, the exception
                // skips the assignment below, so the combo is not replaced.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(dept).Rows) items.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["dname"]?.ToString()?.Trim() ?? "" });
                cmbDepartment.ItemsSource = items; cmbDepartment.DisplayMemberPath = "Name"; cmbDepartment.SelectedValuePath = "Id"; cmbDepartment.SelectedIndex = 0;
            } catch { }

            // Severity Ids are inclusive "low-high" minute ranges that LoadData splits on '-'.
            // This list is built outside the try, so it is set even when departments fail to load.
            var sev = new List<LookupOption> {
                new LookupOption { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" },
                new LookupOption { Id = "0-5", Name = _language == 0 ? "🟢 بسيط" : "🟢 Minor" },
                new LookupOption { Id = "6-15", Name = _language == 0 ? "🟡 متوسط" : "🟡 Moderate" },
                new LookupOption { Id = "16-30", Name = _language == 0 ? "🟠 شديد" : "🟠 Severe" },
                new LookupOption { Id = "31-999", Name = _language == 0 ? "🔴 خطير" : "🔴 Critical" }
            };
            cmbSeverity.ItemsSource = sev; cmbSeverity.DisplayMemberPath = "Name"; cmbSeverity.SelectedValuePath = "Id"; cmbSeverity.SelectedIndex = 0;
        }

        /// <summary>
        /// Reloads the grid from the current filters. Stored rows come from late_arrivals,
        /// unprocessed lateness is appended, and the combined list is re-sorted before the counters
        /// and summary cards are refreshed. Any exception shows its message in the status bar,
        /// leaving whatever rows were already added.
        /// </summary>
        private void LoadData()
        {
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                string subNameCol = nameCol;
                // Unparsable dates fall back to one month before today (From) and today (To). Both
                // are normalized to yyyy-MM-dd for the SQL literal.
                string dateFrom = DateTime.TryParse(dpDateFrom.Text, out var df) ? df.ToString("yyyy-MM-dd") : DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd");
                string dateTo = DateTime.TryParse(dpDateTo.Text, out var dt) ? dt.ToString("yyyy-MM-dd") : DateTime.Today.ToString("yyyy-MM-dd");
                var deptVal = cmbDepartment.SelectedValue;
                // Only an int SelectedValue is taken as a department code, so a null or missing
                // selection becomes 0, meaning all.
                int deptFilter = deptVal is int ? (int)deptVal : 0;
                // Check if employees/subsidiaries have subsidiary_id column
                bool hasSubId = false;
                // Both the employees.subsidiary_id column and the subsidiaries table are needed
                // for the join. If either check fails or throws, hasSubId stays false.
                try { var chk1 = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='subsidiary_id'");
                      var chk2 = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='subsidiaries'"); hasSubId = chk1.Rows.Count > 0 && chk2.Rows.Count > 0; } catch { }
                // Without subsidiary support the query still returns subsidiary_id and
                // subsidiary_name as NULL and '', so the row mapping below can read those columns
                // in both cases.
                string subSel = hasSubId ? $", e.subsidiary_id, ISNULL(sub.{subNameCol}, ISNULL(sub.aname, '')) AS subsidiary_name" : ", NULL AS subsidiary_id, '' AS subsidiary_name";
                string subJoin = hasSubId ? $"LEFT JOIN subsidiaries sub ON e.subsidiary_id = sub.code" : "";
                // Every join is a LEFT JOIN on late_arrivals, so a record is kept even with no
                // matching employee, attendance, department or shift. The missing values arrive as
                // DBNull and are handled in the mapping. The employee name falls back to the
                // English full name.
                string q = $@"SELECT la.Id, la.emp_id, la.late_date, la.late_minutes, la.severity,
                       la.is_excused, la.excuse_reason, la.deduction_minutes, la.notes,
                       e.emp_code,
                       ISNULL(e.full_name_{(_language == 0 ? "ar" : "en")}, e.full_name_en) AS emp_name,
                       ISNULL(dp.{(_language == 0 ? "aname" : "ename")}, '') AS dept_name,
                       da.check_in,
                       ws.start_time AS shift_start
                       {subSel}
                FROM late_arrivals la
                LEFT JOIN employees e ON la.emp_id = e.emp_code
                LEFT JOIN departments dp ON e.dept_id = dp.code
                LEFT JOIN daily_attendance da ON la.emp_id = da.emp_id AND la.late_date = da.attendance_date
                LEFT JOIN work_shifts ws ON e.shift_id = ws.code
                {subJoin}
                WHERE la.late_date BETWEEN '{dateFrom}' AND '{dateTo}'";
                // The subsidiary filter is applied only when the schema supports it; otherwise the
                // chosen subsidiary is ignored for stored rows.
                if (_filterSubsidiaryId != "" && hasSubId) q += $" AND e.subsidiary_id = '{DatabaseHelper.SafeString(_filterSubsidiaryId)}'";
                string sevMin = cmbSeverity.SelectedValue?.ToString() ?? "";
                if (deptFilter > 0) q += $" AND e.dept_id = {deptFilter}";
                if (!string.IsNullOrEmpty(sevMin))
                {
                    // For "6-15" this yields "late_minutes BETWEEN 6 AND 15". A value that does
                    // not split into two integers adds no condition.
                    var parts = sevMin.Split('-');
                    if (parts.Length == 2 && int.TryParse(parts[0], out int lo) && int.TryParse(parts[1], out int hi))
                        q += $" AND la.late_minutes BETWEEN {lo} AND {hi}";
                }
                q += " ORDER BY la.late_date DESC, e.emp_code";

                foreach (DataRow r in DatabaseHelper.ExecuteQuery(q).Rows)
                {
                    string shiftStart = "";
                    // shift_start is read as a TimeSpan. A value of another type fails the cast
                    // and leaves the column blank rather than dropping the row.
                    if (r["shift_start"] != DBNull.Value) try { shiftStart = ((TimeSpan)r["shift_start"]).ToString("hh\\:mm"); } catch { }
                    string checkIn = "";
                    if (r["check_in"] != DBNull.Value) try { checkIn = Convert.ToDateTime(r["check_in"]).ToString("HH:mm"); } catch { }

                    // A subsidiary_id that is NULL or non-numeric becomes null, a NULL late_date
                    // becomes today, and NULL is_excused, deduction or minutes become false or 0.
                    _items.Add(new LateArrivalItem
                    {
                        DbId = Convert.ToInt32(r["Id"]),
                        EmpId = r["emp_id"]?.ToString()?.Trim() ?? "",
                        EmpCode = r["emp_code"]?.ToString()?.Trim() ?? "",
                        EmpName = r["emp_name"]?.ToString()?.Trim() ?? "",
                        DeptName = r["dept_name"]?.ToString()?.Trim() ?? "",
                        SubsidiaryId = int.TryParse(r["subsidiary_id"]?.ToString(), out int sid) ? (int?)sid : null,
                        SubsidiaryName = r["subsidiary_name"]?.ToString()?.Trim() ?? "",
                        LateDate = r["late_date"] != DBNull.Value ? Convert.ToDateTime(r["late_date"]) : DateTime.Today,
                        ShiftStartDisplay = shiftStart,
                        CheckInDisplay = checkIn,
                        IsExcused = r["is_excused"] != DBNull.Value && Convert.ToBoolean(r["is_excused"]),
                        Reason = r["excuse_reason"]?.ToString()?.Trim() ?? "",
                        Notes = r["notes"]?.ToString()?.Trim() ?? "",
                        DeductionMinutes = r["deduction_minutes"] != DBNull.Value ? Convert.ToInt32(r["deduction_minutes"]) : 0,
                        LateMinutes = r["late_minutes"] != DBNull.Value ? Convert.ToInt32(r["late_minutes"]) : 0,
                    });
                }

                // Unprocessed lateness: punches not yet flagged by a processing run. Shown and printed read-only.
                    foreach (var up in UnprocessedLateEarly.Load(false, DateTime.Parse(dateFrom), DateTime.Parse(dateTo),
                             deptFilter, _filterSubsidiaryId, hasSubId, _language))
                    {
                        // Unprocessed rows use the same severity string through InSeverity, so
                        // both row kinds follow one severity filter.
                        if (!UnprocessedLateEarly.InSeverity(sevMin, up.Minutes)) continue;
                        // DbId 0 and IsUnprocessed mark rows with no late_arrivals record.
                        // BtnExcuse_Click refuses them, and the notes column carries a marker
                        // text.
                        _items.Add(new LateArrivalItem
                        {
                            DbId = 0, IsUnprocessed = true,
                            EmpId = up.EmpCode, EmpCode = up.EmpCode, EmpName = up.EmpName, DeptName = up.DeptName,
                            SubsidiaryId = up.SubId, SubsidiaryName = up.SubName, LateDate = up.Date,
                            ShiftStartDisplay = up.ShiftTime.ToString("hh\\:mm"), CheckInDisplay = up.Punch.ToString("HH:mm"),
                            Notes = UnprocessedLateEarly.Marker(_language), LateMinutes = up.Minutes
                        });
                    }
                    // Re-sort the combined rows: processed (DB) and unprocessed (punch-derived) interleave by date.
                    var resorted = _items.OrderByDescending(x => x.LateDate).ThenBy(x => x.EmpCode).ToList();
                    // Re-adding into the same collection keeps the grid bound to it, with the
                    // combined rows newest date first, then by employee code.
                    _items.Clear(); foreach (var ri in resorted) _items.Add(ri);
                // The counter and summary cards count unprocessed rows too.
                UpdateRecordsCount(); UpdateSummaryCards();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Writes the item's editable fields back to late_arrivals and, when a sync service exists,
        /// records the change. The UPDATE matches on emp_id and late_date, not on DbId, so every
        /// row for that employee on that day receives the values. The tracked snapshot is passed as
        /// both the old and the new value.
        /// </summary>
        private void SaveItem(LateArrivalItem item)
        {
            // An item without an employee id is dropped silently, with no save and no status
            // message.
            if (string.IsNullOrEmpty(item.EmpId)) return;
            try
            {
                if (item.EmpId != "")
                {
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE late_arrivals SET
                        late_minutes = {item.LateMinutes}, severity = N'{DatabaseHelper.SafeString(item.Severity)}',
                        is_excused = {(item.IsExcused ? 1 : 0)}, excuse_reason = N'{DatabaseHelper.SafeString(item.Reason)}',
                        deduction_minutes = {item.DeductionMinutes}, notes = N'{DatabaseHelper.SafeString(item.Notes)}'
                    WHERE emp_id = '{DatabaseHelper.SafeString(item.EmpId)}' and  late_date= '{item.LateDate.ToString("yyyy-MM-dd")}' ");

                    // Tracking runs only after the UPDATE succeeds. If the UPDATE throws, the
                    // catch shows the error and nothing is tracked.
                    if (_syncService != null) { var snap = new { emp_code = item.EmpId, late_date = item.LateDate.ToString("yyyy-MM-dd"), late_minutes = item.LateMinutes, severity = item.Severity, is_excused = item.IsExcused, excuse_reason = item.Reason, deduction_minutes = item.DeductionMinutes, notes = item.Notes }; _syncService.TrackUpdate("late_arrivals", item.DbId, snap, snap); }
                }
                // The cards are refreshed because the excused and unexcused counts may have
                // changed.
                UpdateSummaryCards(); UpdateStatus(_language == 0 ? "تم الحفظ" : "Saved", true);
            } catch(Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The checks run in order: a record must be selected, it must be a stored (processed) row,
        /// and it must not already be excused. Only then is the user asked to confirm.
        /// </summary>
        private void BtnExcuse_Click(object s, RoutedEventArgs e)
        {
            if (!(dgItems.SelectedItem is LateArrivalItem item)) { msgs.Show(_language == 0 ? "يرجى اختيار سجل" : "Select a record"); return; }
            if (item.IsUnprocessed) { msgs.Show(_language == 0 ? "هذه الحالة لم تُعالَج بعد. شغّل «معالجة بيانات الحضور» لهذا اليوم أولاً، ثم سجّل العذر." : "This case is not processed yet. Run Attendance Processing for this day first, then record the excuse."); return; }
            if (item.IsExcused) { msgs.Show(_language == 0 ? "مقبول العذر مسبقاً" : "Already excused"); return; }
            // The flag is set before SaveItem because SaveItem writes is_excused from the item.
            // Items.Refresh then redraws the grid with the new state.
            if (msk_ask.Show(_language == 0 ? $"قبول عذر {item.EmpName} عن تأخير {item.LateMinutes} دقيقة؟" : $"Excuse {item.EmpName} for {item.LateMinutes} min late?"))
            { item.IsExcused = true; SaveItem(item); dgItems.Items.Refresh(); }
        }

        private void BtnSearch_Click(object s, RoutedEventArgs e) => LoadData();
        /// <summary>
        /// Reloads all three steps in dependency order, which also resets the subsidiary filter to
        /// "All".
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { LoadSubsidiariesFilter(); LoadFilters(); LoadData(); }

        /// <summary>
        /// Fills the static report fields on App from `_items` and opens a modal print preview. An
        /// empty list stops here with a status message.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try {
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The report header fields are reset each time, so values from an earlier report
                // do not carry over.
                App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // The subsidiary subheading is printed only when a specific subsidiary is chosen
                // and the filter is visible.
                if (_filterSubsidiaryId != "" && _hasMultipleSubs) { var sub = cmbSubsidiary.SelectedItem as LookupOption; App.rep_sub_hed1 = (_language == 0 ? "الشركة: " : "Subsidiary: ") + (sub?.Name ?? ""); }
                // Clears the column widths and headers from any earlier report before this
                // report's eight columns are set.
                for (int p = 1; p <= 9; p++) App.rep_cols_w[p] = 0; for (int p = 0; p <= 20; p++) { App.ssrep_cols_w[p] = 0; App.ssrep_cols_h[p] = -30; App.srep_cols[p] = ""; }
                for (int p = 0; p <= 2; p++) { App.rep_cols_l[p] = 0; App.rep_cols_wl[p] = 0; App.rep_cols_l2[p] = 0; App.rep_cols_wl2[p] = 0; }
                for (int p = 1; p <= 8; p++) App.rep_cols_h[p] = 0;
                App.doc_orin = "2";
                // Sets widths for the eight printed columns. Columns 9 to 26 are cleared just
                // below.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 3;
                App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 8;
                // Printed headers are taken from the grid columns, so they follow the language
                // chosen in ApplyLanguage.
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colDate.Header?.ToString() ?? "";
                // Shift start and check-in share one printed column as "start → check-in",
                // matching how data4 is filled below.
                App.rep_cols[4] = $"{colShiftStart.Header} → {colCheckIn.Header}";
                App.rep_cols[5] = colLateMinutes.Header?.ToString() ?? "";
                App.rep_cols[6] = colSeverity.Header?.ToString() ?? "";
                App.rep_cols[7] = colExcused.Header?.ToString() ?? "";
                App.rep_cols[8] = colReason.Header?.ToString() ?? "";
                for (int p = 9; p <= 26; p++) { App.rep_cols_h[p] = -10; App.rep_cols_w[p] = 0; }
                // Each array has room for every row plus one extra slot, and only the first
                // `_items.Count` slots are filled.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n];
                App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n];
                App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n];
                App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
                App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n];
                App.datasignature4 = new string[n]; App.datasignature5 = new string[n]; App.datasignature6 = new string[n];
                App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n];
                App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
                App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n]; App.datalast4 = new string[n];
                App.datalast5 = new string[n]; App.datalast6 = new string[n]; App.datalast7 = new string[n]; App.datalast8 = new string[n];
                App.datalast9 = new string[n]; App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n];
                App.data_Fore_color = new System.Drawing.Color[n];
                // One printed row per grid row. Excused status prints as a check or cross mark;
                // department, deduction and notes are not printed.
                for (int i = 0; i < _items.Count; i++) { var it = _items[i]; App.data1[i] = it.EmpCode; App.data2[i] = it.EmpName; App.data3[i] = it.LateDate.ToString("yyyy-MM-dd"); App.data4[i] = it.ShiftStartDisplay + " → " + it.CheckInDisplay; App.data5[i] = it.LateMinutes.ToString(); App.data6[i] = it.SeverityDisplay; App.data7[i] = it.IsExcused ? "✅" : "❌"; App.data8[i] = it.Reason; }
                App.ReportName = txtPageTitle.Text;
                var preview = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        private void BtnHelp_Click(object s, RoutedEventArgs e) { var w = new Work_Hub.Windows.LateArrivalsHelpWindow(_language); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog(); }
        /// <summary>
        /// Only collapses this control; the page and its data stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside the desktop window the page is closed through that window. Otherwise it detaches
        /// itself from its hosting ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; }

        private void UpdateRecordsCount() => txtRecordsCount.Text = _language == 0 ? $"{_items.Count} سجل" : $"{_items.Count} records";
        /// <summary>
        /// All totals include unprocessed rows. The average is formatted with no decimals, so
        /// lateness of 5, 10 and 13 minutes gives 9.33, shown as "9".
        /// </summary>
        private void UpdateSummaryCards()
        {
            txtTotalLate.Text = _items.Count.ToString();
            txtTotalMinutes.Text = _items.Sum(x => x.LateMinutes).ToString();
            txtAvgMinutes.Text = _items.Count > 0 ? _items.Average(x => x.LateMinutes).ToString("F0") : "0";
            txtExcused.Text = _items.Count(x => x.IsExcused).ToString();
            // Unprocessed rows are never excused, so they always count as unexcused.
            txtUnexcused.Text = _items.Count(x => !x.IsExcused).ToString();
        }
        /// <summary>
        /// Errors from the toast are ignored so the status bar is still updated. Green marks
        /// success and red marks failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg; statusIndicator.Fill = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        #region Theme
        /// <summary>
        /// Swaps the page's brush resources and the main grid background for the chosen mode, then
        /// refreshes the grid rows so they pick up the new brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode) {
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B"); Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0"); Resources["GridEditBrush"] = TB("#FFFFFF");
            } else {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = System.Windows.Media.Brushes.White; Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B"); Resources["GridEditBrush"] = TB("#1E293B");
            }
            dgItems.Items.Refresh();
        }
        /// <summary>
        /// Builds a solid brush from a "#RRGGBB" hex string.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        /// <summary>
        /// Sets the layout direction and every label, button and column header for the current
        /// language. Printing reads these headers, so this must run before BtnPrint_Click, as the
        /// constructor ensures.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            { FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "التأخير عن الحضور"; txtPageSubtitle.Text = "متابعة وإدارة حالات التأخير عن مواعيد العمل"; lblGridTitle.Text = "سجلات التأخير"; txtStatus.Text = "جاهز"; lblDateFrom.Text = "📅 من:"; lblDateTo.Text = "📅 إلى:"; lblDept.Text = "🏷️ القسم:"; lblFilterSubsidiary.Text = "🏢 الشركة:"; lblSeverity.Text = "🔴 الشدة:"; txtSearchBtn.Text = "بحث"; txtExcuseBtn.Text = "قبول عذر"; txtRefreshBtn.Text = "تحديث"; txtPrintBtn.Text = "طباعة"; lblTotalLate.Text = "إجمالي التأخيرات"; lblTotalMinutes.Text = "إجمالي الدقائق"; lblAvgMinutes.Text = "متوسط التأخير"; lblExcused.Text = "بعذر"; lblUnexcused.Text = "بدون عذر";
              colEmpCode.Header = "كود الموظف"; colEmpName.Header = "اسم الموظف"; colDept.Header = "القسم"; colSubsidiary.Header = "الشركة"; colDate.Header = "التاريخ"; colShiftStart.Header = "بداية الوردية"; colCheckIn.Header = "وقت الحضور"; colLateMinutes.Header = "دقائق التأخير"; colSeverity.Header = "الشدة"; colExcused.Header = "بعذر"; colReason.Header = "السبب / العذر"; colDeduction.Header = "خصم (دقائق)"; colNotes.Header = "ملاحظات";
              txtHint.Text = "💡 أقل من 5=بسيط | 5-15=متوسط | 15-30=شديد | 30+=خطير | نقر مزدوج=تعديل"; }
            else
            { FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Late Arrivals"; txtPageSubtitle.Text = "Track and manage late attendance cases"; lblGridTitle.Text = "Late Arrival Records"; txtStatus.Text = "Ready"; lblDateFrom.Text = "📅 From:"; lblDateTo.Text = "📅 To:"; lblDept.Text = "🏷️ Dept:"; lblSeverity.Text = "🔴 Severity:"; lblFilterSubsidiary.Text = "🏢 Subsidiary:";
              txtSearchBtn.Text = "Search"; txtExcuseBtn.Text = "Excuse"; txtRefreshBtn.Text = "Refresh"; txtPrintBtn.Text = "Print";
              lblTotalLate.Text = "Total Late"; lblTotalMinutes.Text = "Total Minutes"; lblAvgMinutes.Text = "Avg Minutes"; lblExcused.Text = "Excused"; lblUnexcused.Text = "Unexcused";
              colEmpCode.Header = "Emp Code"; colEmpName.Header = "Employee"; colDept.Header = "Department"; colSubsidiary.Header = "Subsidiary"; colDate.Header = "Date"; colShiftStart.Header = "Shift Start"; colCheckIn.Header = "Check In"; colLateMinutes.Header = "Late (min)"; colSeverity.Header = "Severity"; colExcused.Header = "Excused"; colReason.Header = "Reason"; colDeduction.Header = "Deduct (min)"; colNotes.Header = "Notes";
              txtHint.Text = "💡 <5=Minor | 5-15=Moderate | 15-30=Severe | 30+=Critical | DblClick=Edit"; }
        }
        #endregion
    }
}
