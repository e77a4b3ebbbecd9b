/*
 * Manages manual leave balance adjustments in a WPF page: it lists the non-deleted rows of
 * leave_balance_adjustments, lets the user add, edit and soft-delete them, and pushes each change
 * onto the matching leave_balances row. The constructor checks edit permission, then builds the
 * lookups. It then moves adjustments still held in leave_balances columns into the adjustments
 * table and loads the grid. Save and Delete write the adjustment row and report it through the
 * optional SyncService. They then call ApplyDelta to shift adjustment_days and remaining_days, and
 * reload so the KPIs, the filter and the grid agree. _allRows holds every loaded row, _filtered is
 * the searched subset shown in the grid and printed, and _editRow decides whether Save updates or
 * inserts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Leaves.Leaves3 {
    /// <summary>تعديل الأرصدة (إضافة/خصم)</summary>
    public partial class AdjustBalancePage : System.Windows.Controls.UserControl, IThemeable
    {
        /// <summary>
        /// Language code copied from App once; 0 selects Arabic texts and the Arabic name columns
        /// in the queries, and any other value selects English.
        /// </summary>
        private int _language;
        /// <summary>
        /// Current theme flag, passed on to the print preview and help windows this page opens;
        /// ApplyTheme keeps it current.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Every non-deleted adjustment from the last LoadData; the KPI tiles are computed from
        /// this list, never from the filtered one.
        /// </summary>
        private System.Collections.Generic.List<AdjRow> _allRows = new System.Collections.Generic.List<AdjRow>();
        /// <summary>
        /// Subset of _allRows matching the search box; it is the grid's ItemsSource and the only
        /// row source for printing.
        /// </summary>
        private System.Collections.Generic.List<AdjRow> _filtered = new System.Collections.Generic.List<AdjRow>();
        /// <summary>
        /// Row being edited: non-null makes Save update that row and reverse its old effect instead
        /// of inserting. FillForm sets it and ClearForm clears it.
        /// </summary>
        private AdjRow? _editRow;
        /// <summary>
        /// emp_code of the picked employee, or empty when none; empty stops both the preview query
        /// and saving.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps emp_code to the "code - name" text built in LoadCombos, so SetEmployee can show a
        /// name for a code taken from a grid row.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, string> _empNames = new System.Collections.Generic.Dictionary<string, string>();
        /// <summary>
        /// Null when App.dbConns is empty or the constructor throws; every tracking call goes
        /// through ?. so the page works without it.
        /// </summary>
        private SyncService? _syncService;
        public AdjustBalancePage()
        {
            InitializeComponent();
            this._language = App.Language;
            this._isDarkMode = App.IsDarkMode;
            // Without edit rights on "leaves" the page calls DenyAndClose and skips all setup: no
            // lookups, no migration and no data load.
            if (!PermissionGate.CanEdit("leaves"))
            {
                PermissionGate.DenyAndClose(this, null);
            }
            else
            {
                ((FrameworkElement)this).Loaded += (RoutedEventHandler)((s, e) => PermissionGate.ApplyToButtons((DependencyObject)this, "leaves"));
                // A failure while creating the sync service is swallowed and leaves _syncService
                // null.
                try
                {
                    if (!string.IsNullOrEmpty(App.dbConns))
                        this._syncService = new SyncService(App.dbConns);
                }
                catch
                {
                }
                // Order matters: cmbReason must be filled before LoadData because ReasonName reads
                // its items, and migration runs before LoadData so moved rows appear in the first
                // load.
                this.ApplyLanguage();
                this.ApplyTheme(this._isDarkMode);
                this.LoadCombos();
                this.MigrateLegacyAdjustments();
                this.LoadData();
            }
        }

        /// <summary>
        /// The database part sits in a silent try, so a query error can leave the employee and
        /// leave type lists empty while the fixed year, action and reason pickers below are still
        /// built.
        /// </summary>
        private void LoadCombos()
        {
            try
            {
                this.searchEmployee.Language = this._language;
                this.searchEmployee.ApplyTheme(this._isDarkMode);
                // Clearing both the search control and _empNames keeps the two in step with the
                // query results.
                this.searchEmployee.Clear();
                this._empNames.Clear();
                string nameField = this._language == 0 ? "full_name_ar" : "full_name_en";
                // Only active employees are listed, sorted by the name column that matches the
                // language.
                foreach (DataRow row in DatabaseHelper.ExecuteQuery("SELECT emp_code, " + nameField + " as nm FROM employees WHERE is_active=1 ORDER BY " + nameField).Rows)
                {
                    string code = row["emp_code"]?.ToString() ?? "";
                    string display = $"{code} - {row["nm"]}";
                    // Indexer assignment, so a repeated emp_code replaces the earlier text instead
                    // of throwing.
                    this._empNames[code] = display;
                    this.searchEmployee.AddItem(display, code);
                }

                string typeNameField = this._language == 0 ? "aname" : "ename";
                DataTable leaveTypes = DatabaseHelper.ExecuteQuery("SELECT code, " + typeNameField + " as nm FROM leave_types WHERE is_active=1 ORDER BY " + typeNameField);
                // The first option has an empty Id; LoadPreview and Save treat an empty leave type
                // as nothing chosen.
                List<object> leaveTypeOptions = new List<object>()
                {
          (object) new LookupOption() { Id = "", Name = (this._language == 0 ? "— اختر —" : "— Select —") }
                };
                foreach (DataRow row in (InternalDataCollectionBase)leaveTypes.Rows)
                    leaveTypeOptions.Add((object)new LookupOption()
                    {
                        Id = row["code"]?.ToString() ?? "",
                        Name = (row["nm"]?.ToString() ?? "")
                    });
                this.cmbLeaveType.DisplayMemberPath = "Name";
                this.cmbLeaveType.SelectedValuePath = "Id";
                this.cmbLeaveType.ItemsSource = (IEnumerable)leaveTypeOptions;
                this.cmbLeaveType.SelectedIndex = 0;
            }
            catch
            {
            }

            // For a current year Y the items are Y, Y-1, Y-2 and Y-3, newest first, so index 0 is
            // always the current year.
            int year = DateTime.Today.Year;
            this.cmbYear.Items.Clear();
            for (int index = year; index >= year - 3; --index)
                this.cmbYear.Items.Add((object)new ComboBoxItem()
                {
                    Content = index.ToString(),
                    Tag = ((object)index)
                });
            this.cmbYear.SelectedIndex = 0;
            // "Add" and "Deduct" are the exact strings stored in action_type; elsewhere only "Add"
            // counts as an addition and any other value is treated as a deduction.
            List<object> actionOptions = new List<object>()
      {
        (object) new LookupOption() { Val = "Add", Name = (this._language == 0 ? "➕ إضافة" : "➕ Add") },
        (object) new LookupOption() { Val = "Deduct", Name = (this._language == 0 ? "➖ خصم" : "➖ Deduct") }
      };
            this.cmbAction.DisplayMemberPath = "Name";
            this.cmbAction.SelectedValuePath = "Val";
            this.cmbAction.ItemsSource = (IEnumerable)actionOptions;
            this.cmbAction.SelectedIndex = 0;
            // Val is the key stored in the reason column and ReasonName maps it back to these
            // names; the placeholder's empty Val makes Save fall back to the combo's typed text.
            List<object> reasonOptions = new List<object>()
      {
        (object) new LookupOption() { Val = "", Name = (this._language == 0 ? "— اختر السبب —" : "— Select Reason —") },
        (object) new LookupOption() { Val = "correction", Name = (this._language == 0 ? "تصحيح خطأ" : "Error Correction") },
        (object) new LookupOption() { Val = "compensation", Name = (this._language == 0 ? "تعويض" : "Compensation") },
        (object) new LookupOption() { Val = "penalty", Name = (this._language == 0 ? "جزاء إداري" : "Disciplinary Penalty") },
        (object) new LookupOption() { Val = "carry_forward", Name = (this._language == 0 ? "ترحيل يدوي" : "Manual Carry Forward") },
        (object) new LookupOption() { Val = "special_grant", Name = (this._language == 0 ? "منحة خاصة" : "Special Grant") },
        (object) new LookupOption() { Val = "management", Name = (this._language == 0 ? "قرار إداري" : "Management Decision") },
        (object) new LookupOption() { Val = "other", Name = (this._language == 0 ? "أخرى" : "Other") }
      };
            this.cmbReason.DisplayMemberPath = "Name";
            this.cmbReason.SelectedValuePath = "Val";
            this.cmbReason.ItemsSource = (IEnumerable)reasonOptions;
            this.cmbReason.SelectedIndex = 0;
            // Defaults to today; Save also uses today when the picker is left empty.
            this.dpAdjDate.SelectedDate = new DateTime?(DateTime.Today);
            // Subscribed after the items and selection are set, so filling the combo does not
            // query a preview; later changes, including those from FillForm and ClearForm, refresh
            // it.
            this.cmbLeaveType.SelectionChanged += (SelectionChangedEventHandler)((s, e) => this.LoadPreview());
        }

        /// <summary>
        /// Shows the placeholder for an empty code, the known "code - name" text, or the bare code
        /// when the employee is not in the active list, then refreshes the preview.
        /// </summary>
        private void SetEmployee(string? code)
        {
            this._selectedEmpId = code ?? "";
            this.txtEmployee.Text = string.IsNullOrEmpty(this._selectedEmpId) ? (this._language == 0 ? "— اختر الموظف —" : "— Select employee —") : (this._empNames.TryGetValue(this._selectedEmpId, out string? name) && !string.IsNullOrEmpty(name) ? name : this._selectedEmpId);
            this.LoadPreview();
        }

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            // Opens the popup that hosts the search control, then lets the control start its own
            // search.
            this.popupEmployee.IsOpen = true;
            this.searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, Work_Hub.Controls.SearchItemSelectedEventArgs e)
        {
            // A null code becomes empty, which resets the picker to its placeholder.
            this.SetEmployee(e.Code ?? "");
            this.popupEmployee.IsOpen = false;
        }

        /// <summary>
        /// Closing the search without a choice only hides the popup; the current employee stays.
        /// </summary>
        private void searchEmployee_SearchClosed(object sender, EventArgs e) => this.popupEmployee.IsOpen = false;

        /// <summary>
        /// Reads the balance row for the chosen employee, leave type and year and writes a two-line
        /// summary; any exception shows a dash.
        /// </summary>
        private void LoadPreview()
        {
            try
            {
                string empId = this._selectedEmpId;
                object selectedValue = this.cmbLeaveType.SelectedValue;
                string leaveType = selectedValue != null ? selectedValue.ToString() : "";
                ComboBoxItem selectedItem = this.cmbYear.SelectedItem as ComboBoxItem;
                
                // The current year is used when no year item is selected or its Tag is not an int.
                int year = DateTime.Today.Year;
                if (selectedItem != null)
                {
                    object tag = selectedItem.Tag;
                    if (tag is int tagYear)
                        year = tagYear;
                }
                // Without both an employee and a leave type no query runs.
                if (string.IsNullOrEmpty(empId) || string.IsNullOrEmpty(leaveType))
                {
                    this.txtPreview.Text = "—";
                }
                else
                {
                    // Only the first returned row is shown when several rows share the three keys.
                    DataTable dataTable = DatabaseHelper.ExecuteQuery($"SELECT entitled_days, carried_forward, adjustment_days, taken_days, pending_days, remaining_days\r\n                    FROM leave_balances WHERE emp_id=N'{S(empId)}' AND leave_type_id=N'{S(leaveType)}' AND balance_year={year}");
                    if (dataTable.Rows.Count > 0)
                    {
                        DataRow row = dataTable.Rows[0];
                        // Each NULL column counts as zero.
                        decimal entitled = row["entitled_days"] != DBNull.Value ? Convert.ToDecimal(row["entitled_days"]) : 0.0M;
                        decimal carried = row["carried_forward"] != DBNull.Value ? Convert.ToDecimal(row["carried_forward"]) : 0.0M;
                        decimal adjustment = row["adjustment_days"] != DBNull.Value ? Convert.ToDecimal(row["adjustment_days"]) : 0.0M;
                        decimal taken = row["taken_days"] != DBNull.Value ? Convert.ToDecimal(row["taken_days"]) : 0.0M;
                        // A stored remaining_days is shown as it is; only when it is NULL is it
                        // derived, e.g. entitled 21, carried 5, adjustment 2 and taken 10 give 18.
                        decimal remaining = row["remaining_days"] != DBNull.Value ? Convert.ToDecimal(row["remaining_days"]) : entitled + carried + adjustment - taken;
                        // N1 uses the current culture with one decimal, so 18 appears as "18.0".
                        this.txtPreview.Text = this._language == 0 ? $"مستحق: {entitled:N1} | مرحّل: {carried:N1} | تعديل: {adjustment:N1}\nمستخدم: {taken:N1} | متبقي: {remaining:N1}" : $"Entitled: {entitled:N1} | Carried: {carried:N1} | Adjust: {adjustment:N1}\nTaken: {taken:N1} | Remaining: {remaining:N1}";
                    }
                    else
                        this.txtPreview.Text = this._language == 0 ? "لا يوجد رصيد لهذه السنة" : "No balance for this year";
                }
            }
            catch
            {
                this.txtPreview.Text = "—";
            }
        }

        /// <summary>
        /// نقل التعديلات من leave_balances (action_type + days) إلى leave_balance_adjustments (مرة واحدة)
        /// </summary>
        private void MigrateLegacyAdjustments()
        {
            // Failures are reported in the status line instead of stopping the page from opening.
            try
            {
                // COL_LENGTH returns NULL for a missing column, so this yields 1 only when both
                // action_type and days exist on leave_balances; otherwise the method returns at
                // once.
                int existsCheck = DatabaseHelper.ExecuteScalar<int>(
                    "SELECT CASE WHEN COL_LENGTH('leave_balances','action_type') IS NULL OR COL_LENGTH('leave_balances','days') IS NULL THEN 0 ELSE 1 END");
                if (existsCheck == 0) return;

                // Only rows still holding an adjustment are read; rows handled on an earlier run
                // are deleted or have both columns cleared, so they are not picked again.
                DataTable legacy = DatabaseHelper.ExecuteQuery(@"SELECT Id, emp_id, leave_type_id, balance_year, action_type, days, adjustment_date, reason, notes
                    FROM leave_balances WHERE action_type IS NOT NULL AND days IS NOT NULL");
                foreach (DataRow r in legacy.Rows)
                {
                    int id = Convert.ToInt32(r["Id"]);
                    // Code built from the source Id, e.g. Id 42 becomes "ADJ-L42"; being the same
                    // every run, it lets the check below recognise a row that was already copied.
                    string code = $"ADJ-L{id}";
                    string emp = r["emp_id"]?.ToString() ?? "";
                    string lt = r["leave_type_id"]?.ToString() ?? "";
                    // A NULL year becomes 0.
                    int year = r["balance_year"] != DBNull.Value ? Convert.ToInt32(r["balance_year"]) : 0;
                    string action = r["action_type"]?.ToString() ?? "Add";
                    decimal days = r["days"] != DBNull.Value ? Convert.ToDecimal(r["days"]) : 0;
                    DateTime? adjDate = r["adjustment_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(r["adjustment_date"]);
                    string reason = r["reason"]?.ToString() ?? "";
                    string notes = r["notes"]?.ToString() ?? "";

                    // لا نكرر إن وُجد أثر سابق لنفس التعديل
                    if (DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM leave_balance_adjustments WHERE code = N'{code}'") == 0)
                    {
                        // Copies the legacy fields as they are, with is_deleted 0, the current
                        // company, user and machine name, and the date as yyyy-MM-dd or NULL. No
                        // ApplyDelta call follows, so the balance numbers are left as they are.
                        DatabaseHelper.ExecuteNonQuery($@"INSERT INTO leave_balance_adjustments (code, emp_id, leave_type_id, balance_year, action_type, days, adjustment_date, reason, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                            VALUES (N'{code}', N'{S(emp)}', N'{S(lt)}', {year}, N'{S(action)}', {Inv(days)}, {(adjDate.HasValue ? $"'{adjDate:yyyy-MM-dd}'" : "NULL")}, N'{S(reason)}', N'{S(notes)}', 0,
                                    {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(System.Environment.MachineName)}')");
                        // The new Id is found through the generated code and sent with the insert
                        // to the sync service.
                        int newId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM leave_balance_adjustments WHERE code = N'{code}'");
                        _syncService?.TrackInsert("leave_balance_adjustments", newId, AdjData(code, emp, lt, year, action, days, adjDate, reason, notes, false));
                    }

                    // If another balance row exists for the same employee, type and year, this
                    // legacy row is deleted; otherwise it stays as the balance row and only its
                    // two adjustment columns are cleared.
                    if (DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM leave_balances WHERE emp_id = N'{S(emp)}' AND leave_type_id = N'{S(lt)}' AND balance_year = {year} AND Id <> {id}") > 0)
                        DatabaseHelper.ExecuteNonQuery($"DELETE FROM leave_balances WHERE Id = {id}");
                    else
                        DatabaseHelper.ExecuteNonQuery($"UPDATE leave_balances SET action_type = NULL, days = NULL WHERE Id = {id}");
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop at that row while earlier rows stay migrated;
                // LoadData runs next and its own status text replaces this one in txtStatus.
                UpdateStatus((_language == 0 ? "تعذّر نقل التعديلات القديمة: " : "Could not migrate old adjustments: ") + ex.Message, false);
            }
        }

        /// <summary>
        /// Turns null into empty and passes the text through DatabaseHelper.SafeString before it is
        /// placed inside N'...' literals in this file's SQL.
        /// </summary>
        private static string S(string v) => DatabaseHelper.SafeString(v ?? "");
        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator in SQL text, so 1.5 stays "1.5"
        /// even where the UI culture writes "1,5".
        /// </summary>
        private static string Inv(decimal d) => d.ToString(System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// Builds the sync payload for an adjustment row, with property names matching the table's
        /// columns and the date as a yyyy-MM-dd string or null.
        /// </summary>
        private static object AdjData(string code, string emp, string lt, int yr, string act, decimal days, DateTime? ad, string reason, string notes, bool deleted)
        {
            return new { code, emp_id = emp, leave_type_id = lt, balance_year = yr, action_type = act, days = days, adjustment_date = ad?.ToString("yyyy-MM-dd"), reason, notes, is_deleted = deleted };
        }

        /// <summary>يعيد اسم السبب (نص) من مفتاحه، وإن لم يُعرف يعيد النص كما هو</summary>
        private string ReasonName(string key)
        {
            // ItemsSource is the List<object> set in LoadCombos, so this pattern matches; an empty
            // key is never matched, and free text that is not a known key comes back unchanged.
            if (this.cmbReason.ItemsSource is IEnumerable<object> source)
            {
                foreach (object obj in source)
                {
                    if (obj is LookupOption lookupOption && (lookupOption.Val?.ToString() ?? "") == key && key.Length > 0)
                        return lookupOption.Name ?? key;
                }
            }
            return key;
        }

        /// <summary>
        /// Rebuilds _allRows from the database, then refreshes the KPIs, the filtered grid and the
        /// status count.
        /// </summary>
        private void LoadData()
        {
            try
            {
                string nameField = this._language == 0 ? "full_name_ar" : "full_name_en";
                string typeNameField = this._language == 0 ? "aname" : "ename";
                // LEFT JOINs keep adjustments whose employee or leave type is missing, with null
                // names; the leave type code is cast to NVARCHAR to compare with the text
                // leave_type_id. Newest dates come first, ties by Id descending.
                DataTable dataTable = DatabaseHelper.ExecuteQuery($"SELECT a.*, e.{nameField} as ename, lt.{typeNameField} as ltname\r\n                    FROM leave_balance_adjustments a\r\n                    LEFT JOIN employees e ON a.emp_id = e.emp_code\r\n                    LEFT JOIN leave_types lt ON CAST(lt.code AS NVARCHAR(20)) = a.leave_type_id\r\n                    WHERE ISNULL(a.is_deleted, 0) = 0\r\n                    ORDER BY a.adjustment_date DESC, a.Id DESC");
                // A query error leaves the old list and grid untouched; an error inside the loop
                // leaves a partial list that the grid and KPIs do not pick up.
                this._allRows = new System.Collections.Generic.List<AdjRow>();
                foreach (DataRow row in (InternalDataCollectionBase)dataTable.Rows)
                {
                    string action = row["action_type"]?.ToString() ?? "Add";
                    // Only the exact string "Add" is an addition; every other value gets the
                    // deduction badge, the minus sign and is handled as a deduction.
                    bool isAdd = action == "Add";
                    SolidColorBrush actionBg = this.TB(isAdd ? "#DCFCE7" : "#FEE2E2");
                    SolidColorBrush actionFg = this.TB(isAdd ? "#166534" : "#991B1B");
                    string actionDisplay = isAdd ? (this._language == 0 ? "➕ إضافة" : "➕ Add") : (this._language == 0 ? "➖ خصم" : "➖ Deduct");
                    // Days are stored positive; the sign comes only from the action.
                    decimal days = row["days"] != DBNull.Value ? Convert.ToDecimal(row["days"]) : 0.0M;
                    string reason = row["reason"]?.ToString() ?? "";
                    string reasonName = this.ReasonName(reason);
                    List<AdjRow> adjRowList = this._allRows;
                    AdjRow adjRow = new AdjRow()
                    {
                        Id = Convert.ToInt32(row["Id"]),
                        Code = (row["code"]?.ToString() ?? ""),
                        adj_date_display = (row["adjustment_date"] != DBNull.Value ? Convert.ToDateTime(row["adjustment_date"]).ToString("MM/dd/yy") : ""),
                        emp_name = (row["emp_id"]?.ToString() + " - " + row["ename"]?.ToString()),
                        leave_type = (row["ltname"]?.ToString() ?? ""),
                        action_display = actionDisplay,
                        days_display = ((isAdd ? "+" : "-") + days.ToString("N1")),
                        reason_short = (reasonName.Length > 20 ? reasonName.Substring(0, 20) + ".." : reasonName),
                        action_bg = actionBg,
                        action_fg = actionFg,
                        emp_code = (row["emp_id"]?.ToString() ?? ""),
                        leave_type_code = (row["leave_type_id"]?.ToString() ?? ""),
                        year = (row["balance_year"] != DBNull.Value ? Convert.ToInt32(row["balance_year"]) : 0),
                        action = action,
                        days = days,
                        adj_date = (row["adjustment_date"] != DBNull.Value ? (DateTime?)Convert.ToDateTime(row["adjustment_date"]) : (DateTime?)null),
                        reason = reason,
                        notes = (row["notes"]?.ToString() ?? "")
                    };
                    adjRowList.Add(adjRow);
                }
                // KPIs are set before filtering so they always cover all rows whatever is typed in
                // the search box.
                this.UpdateKPIs();
                this.ApplyFilter();
                this.UpdateStatus(this._language == 0 ? $"{this._allRows.Count} تعديل" : $"{this._allRows.Count} adjustments", true);
            }
            catch (Exception ex)
            {
                this.UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// K1 counts all rows, K2 and K3 count exactly "Add" and "Deduct", and K4 and K5 sum their
        /// days; e.g. Add 2, Add 1.5 and Deduct 3 give 3, 2, 1, 3.5 and 3.0.
        /// </summary>
        private void UpdateKPIs()
        {
            if (this._allRows == null)
                return;
            this.txtK1.Text = this._allRows.Count.ToString();
            this.txtK2.Text = this._allRows.Count<AdjRow>((Func<AdjRow, bool>)(r => r.action == "Add")).ToString();
            this.txtK3.Text = this._allRows.Count<AdjRow>((Func<AdjRow, bool>)(r => r.action == "Deduct")).ToString();
            this.txtK4.Text = this._allRows.Where<AdjRow>((Func<AdjRow, bool>)(r => r.action == "Add")).Sum<AdjRow>((Func<AdjRow, Decimal>)(r => r.days)).ToString("N1");
            this.txtK5.Text = this._allRows.Where<AdjRow>((Func<AdjRow, bool>)(r => r.action == "Deduct")).Sum<AdjRow>((Func<AdjRow, Decimal>)(r => r.days)).ToString("N1");
        }

        private void ApplyFilter()
        {
            if (this._allRows == null)
                return;
            // Case-insensitive substring search over the employee text, leave type name and
            // shortened reason; an empty box copies the whole list.
            string lower = this.txtSearch.Text?.Trim().ToLower() ?? "";
            this._filtered = string.IsNullOrEmpty(lower) ? this._allRows.ToList<AdjRow>() : this._allRows.Where<AdjRow>((Func<AdjRow, bool>)(r => r.emp_name.ToLower().Contains(lower) || r.leave_type.ToLower().Contains(lower) || r.reason_short.ToLower().Contains(lower))).ToList<AdjRow>();
            // A new list is bound each time, so the grid redraws and loses its current selection.
            this.dgAdjust.ItemsSource = ((IEnumerable)this._filtered);
        }

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => this.ApplyFilter();

        private void DgAdjust_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // A null selection, such as the one ClearForm sets, returns early so the form is not
            // refilled.
            if (!(this.dgAdjust.SelectedItem is AdjRow selectedItem))
                return;
            this.FillForm(selectedItem);
        }

        private void FillForm(AdjRow r)
        {
            // Puts the form in edit mode; SetEmployee and the leave type change each query a
            // preview before the year below is selected.
            this._editRow = r;
            this.SetEmployee(r.emp_code ?? "");
            this.cmbLeaveType.SelectedValue = ((object)r.leave_type_code);
            // Selects the item whose Tag year equals the row's year.
            foreach (ComboBoxItem comboBoxItem in (IEnumerable)this.cmbYear.Items)
            {
                object tag = comboBoxItem.Tag;
                if (tag is int tagYear && tagYear == r.year)
                {
                    this.cmbYear.SelectedItem = ((object)comboBoxItem);
                    break;
                }
            }
            // A year older than the four listed gets its own item, appended and selected; it stays
            // in the list, so the next row with that year finds it.
            if (!(this.cmbYear.SelectedItem is ComboBoxItem selectedYearItem && selectedYearItem.Tag is int selectedYear && selectedYear == r.year))
            {
                ComboBoxItem extraYearItem = new ComboBoxItem()
                {
                    Content = r.year.ToString(),
                    Tag = ((object)r.year)
                };
                this.cmbYear.Items.Add((object)extraYearItem);
                this.cmbYear.SelectedItem = ((object)extraYearItem);
            }
            this.cmbAction.SelectedValue = ((object)r.action);
            // Zero days leaves the box empty; other values use N1 in the current culture, the same
            // culture Save parses them with.
            this.txtDays.Text = r.days > 0.0M ? r.days.ToString("N1") : "";
            this.dpAdjDate.SelectedDate = r.adj_date;
            // A reason that is not one of the keys leaves no selection, so its raw text goes into
            // cmbReason.Text, which Save reads when SelectedValue is empty.
            this.cmbReason.SelectedValue = ((object)r.reason);
            if (this.cmbReason.SelectedIndex < 0)
                this.cmbReason.Text = r.reason;
            this.txtNotes.Text = r.notes;
        }

        private void BtnNew_Click(object s, RoutedEventArgs e) => this.ClearForm();

        private void BtnClear_Click(object s, RoutedEventArgs e) => this.ClearForm();

        private void ClearForm()
        {
            // Leaving edit mode makes the next Save insert a new row.
            this._editRow = (AdjRow?)null;
            // An empty code sets the employee placeholder and a dash preview; the preview is set
            // again below once the other pickers are reset.
            this.SetEmployee("");
            this.cmbLeaveType.SelectedIndex = 0;
            this.cmbYear.SelectedIndex = 0;
            this.cmbAction.SelectedIndex = 0;
            this.txtDays.Text = "";
            this.dpAdjDate.SelectedDate = new DateTime?(DateTime.Today);
            this.cmbReason.SelectedIndex = 0;
            this.txtNotes.Text = "";
            this.txtPreview.Text = "—";
            // Clearing the grid selection fires SelectionChanged with null, which
            // DgAdjust_SelectionChanged ignores.
            this.dgAdjust.SelectedItem = null;
        }

        /// <summary>يطبّق فرق التعديل على رصيد الموظف والسنة (يرفع adjustment_days ويعدّل remaining)</summary>
        private bool ApplyDelta(string emp, string lt, int yr, decimal delta)
        {
            // A zero delta touches nothing and reports success.
            if (delta == 0) return true;
            string cond = $"emp_id = N'{S(emp)}' AND leave_type_id = N'{S(lt)}' AND balance_year = {yr}";
            // Both columns move by the same amount with NULL taken as 0, e.g. adjustment 2 and
            // remaining 10 with delta -3 become -1 and 7; every row matching the three keys is
            // changed.
            int rows = DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_balances SET adjustment_days = ISNULL(adjustment_days, 0) + {Inv(delta)},
                remaining_days = ISNULL(remaining_days, 0) + {Inv(delta)}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE {cond}");
            // After a change, the first matching row's new values are read back and reported with
            // id 0, passing the same object as old and new data.
            if (rows > 0 && _syncService != null)
            {
                DataTable dt = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 adjustment_days, remaining_days FROM leave_balances WHERE {cond}");
                if (dt.Rows.Count > 0)
                {
                    var data = new { emp_id = emp, leave_type_id = lt, balance_year = yr, adjustment_days = dt.Rows[0]["adjustment_days"], remaining_days = dt.Rows[0]["remaining_days"] };
                    _syncService.TrackUpdate("leave_balances", 0, data, data);
                }
            }
            // False when no balance row matched; Delete uses this to pick its message, while Save
            // does not read it.
            return rows > 0;
        }

        /// <summary>هل يوجد رصيد لهذا الموظف والنوع والسنة؟</summary>
        private bool BalanceExists(string emp, string lt, int yr) =>
            DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM leave_balances WHERE emp_id = N'{S(emp)}' AND leave_type_id = N'{S(lt)}' AND balance_year = {yr}") > 0;

        /// <summary>
        /// Validates the form, writes the adjustment row, then shifts the balance and reloads.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            try
            {
                string emp = this._selectedEmpId;
                object leaveTypeValue = this.cmbLeaveType.SelectedValue;
                string lt = leaveTypeValue != null ? leaveTypeValue.ToString() : "";
                if (string.IsNullOrEmpty(emp) || string.IsNullOrEmpty(lt))
                {
                    this.UpdateStatus(this._language == 0 ? "اختر الموظف والنوع" : "Select employee & type", false);
                }
                else
                {
                    // Days must parse in the current culture and be above zero; the direction
                    // comes from the action, never from a sign.
                    if (!decimal.TryParse(this.txtDays.Text, out decimal days) || days <= 0.0M)
                    {
                        this.UpdateStatus(this._language == 0 ? "أدخل عدد الأيام" : "Enter days", false);
                    }
                    else
                    {
                        ComboBoxItem yearItem = this.cmbYear.SelectedItem as ComboBoxItem;
                        // The current year is used when no year item or no int Tag is present.
                        int selectedYear = DateTime.Today.Year;
                        if (yearItem != null)
                        {
                            object tag = yearItem.Tag;
                            if (tag is int tagYear)
                                selectedYear = tagYear;
                        }
                        int year = selectedYear;
                        object actionValue = this.cmbAction.SelectedValue;
                        // With nothing selected the action is taken as "Add".
                        string action = actionValue != null ? actionValue.ToString() : "Add";
                        DateTime adjDate = this.dpAdjDate.SelectedDate ?? DateTime.Today;
                        object reasonValue = this.cmbReason.SelectedValue;
                        string reasonText;
                        // A picked reason stores its key; the placeholder or no selection stores
                        // the combo's typed text, trimmed, which may be empty.
                        if (reasonValue == null || reasonValue.ToString().Length <= 0)
                        {
                            string text = this.cmbReason.Text;
                            reasonText = text != null ? text.Trim() : "";
                        }
                        else
                            reasonText = reasonValue.ToString();
                        string reason = reasonText;
                        string notes = this.txtNotes.Text.Trim();
                        // The balance must exist for the new employee, type and year; without it
                        // nothing is written, even when editing.
                        if (!this.BalanceExists(emp, lt, year))
                        {
                            this.UpdateStatus(this._language == 0 ? "لا يوجد رصيد لهذا الموظف والنوع في هذه السنة — خصّص الرصيد أولاً" : "No balance for this employee, type and year — allocate it first", false);
                        }
                        else
                        {
                            // Deduct 2.5 gives -2.5, Add 2.5 gives +2.5.
                            decimal delta = action == "Add" ? days : (0.0M - days);
                            AdjRow editRow = this._editRow;
                            string code;
                            if (editRow != null)
                            {
                                // Overwrites every editable field of the row; code, company and
                                // created fields keep their values.
                                DatabaseHelper.ExecuteNonQuery($"UPDATE leave_balance_adjustments SET emp_id = N'{S(emp)}', leave_type_id = N'{S(lt)}', balance_year = {year},\n                        action_type = N'{S(action)}', days = {Inv(days)}, adjustment_date = '{adjDate:yyyy-MM-dd}', reason = N'{S(reason)}', notes = N'{S(notes)}',\n                        Iding = {App.UserCode}, pc_nm = N'{S(System.Environment.MachineName)}' WHERE Id = {editRow.Id}");
                                // Sync receives only the code as the old data and the full new
                                // payload.
                                var oldData = (object)new{ code = editRow.Code };
                                var newData = AdjData(editRow.Code, emp, lt, year, action, days, new DateTime?(adjDate), reason, notes, false);
                                this._syncService?.TrackUpdate("leave_balance_adjustments", editRow.Id, oldData, newData);
                                // The old effect is undone on the old keys, which may differ from
                                // the new ones; e.g. Add 3 changed to Deduct 1 on one balance
                                // applies -3 here and -1 below, a net change of -4.
                                decimal oldDelta = editRow.action == "Add" ? editRow.days : (0.0M - editRow.days);
                                // The result is not checked, so a vanished old balance row simply
                                // gets no reversal.
                                this.ApplyDelta(editRow.emp_code, editRow.leave_type_code, editRow.year, (0.0M - oldDelta));
                            }
                            else
                            {
                                // Code made of "ADJ-", the local time down to milliseconds and
                                // four hex characters of a new GUID; it is then used to find the
                                // new Id.
                                code = $"ADJ-{DateTime.Now:yyMMddHHmmssfff}-{Guid.NewGuid().ToString("N").Substring(0, 4)}";
                                DatabaseHelper.ExecuteNonQuery($"INSERT INTO leave_balance_adjustments (code, emp_id, leave_type_id, balance_year, action_type, days, adjustment_date, reason, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)\n                        VALUES (N'{code}', N'{S(emp)}', N'{S(lt)}', {year}, N'{S(action)}', {Inv(days)}, '{adjDate:yyyy-MM-dd}', N'{S(reason)}', N'{S(notes)}', 0,\n                                {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(System.Environment.MachineName)}')");
                                int newId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM leave_balance_adjustments WHERE code = N'{code}'");
                                this._syncService?.TrackInsert("leave_balance_adjustments", newId, AdjData(code, emp, lt, year, action, days, new DateTime?(adjDate), reason, notes, false));
                            }
                            // Runs for both insert and edit; each write is its own statement, so
                            // an exception partway leaves the earlier writes in place and shows
                            // the error in the status line.
                            this.ApplyDelta(emp, lt, year, delta);
                            // The form is cleared before reloading so edit mode ends and the fresh
                            // grid has no selection.
                            this.ClearForm();
                            this.LoadData();
                            this.UpdateStatus(this._language == 0 ? "تم الحفظ وتحديث الرصيد ✅" : "Saved & balance updated ✅", true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.UpdateStatus(ex.Message, false);
            }
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Works on the grid selection, not on _editRow.
            if (!(this.dgAdjust.SelectedItem is AdjRow selectedItem))
                return;
            // Anything but Yes cancels without changes.
            if (MessageBox.Show(this._language == 0 ? "حذف هذا التعديل؟" : "Delete this adjustment?", "", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                return;
            try
            {
                // Soft delete: the row keeps its data and LoadData's is_deleted filter hides it.
                DatabaseHelper.ExecuteNonQuery($"UPDATE leave_balance_adjustments SET is_deleted = 1, Iding = {App.UserCode}, pc_nm = N'{S(System.Environment.MachineName)}' WHERE Id = {selectedItem.Id}");
                var data = new { code = selectedItem.Code, is_deleted = true };
                _syncService?.TrackUpdate("leave_balance_adjustments", selectedItem.Id, new { code = selectedItem.Code }, data);
                // Undoes the row's effect: Add 2 gives ApplyDelta -2 and Deduct 2 gives +2.
                decimal delta = selectedItem.action == "Add" ? selectedItem.days : (0.0M - selectedItem.days);
                bool reversed = this.ApplyDelta(selectedItem.emp_code, selectedItem.leave_type_code, selectedItem.year, (0.0M - delta));
                this.ClearForm();
                this.LoadData();
                // When no balance row matched, the message says nothing was reversed and the
                // indicator shows failure.
                this.UpdateStatus(reversed ? (this._language == 0 ? "تم الحذف وعكس التعديل" : "Deleted & reversed") : (this._language == 0 ? "تم حذف التعديل — الرصيد غير موجود فلم يُعكس شيء" : "Adjustment deleted — balance not found, nothing reversed"), reversed);
            }
            catch (Exception ex)
            {
                this.UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Fills App's shared report buffers from _filtered and opens a print preview, so the
        /// printout matches the rows shown in the grid.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this._filtered == null || this._filtered.Count == 0)
                    this.UpdateStatus(this._language == 0 ? "لا توجد بيانات" : "No data", false);
                else
                {
                    // Header lines carry the page title and the KPI labels and values.
                    App.doc_orin = "1";
                    App.rep_hed1 = this.txtPageTitle.Text;
                    App.rep_sub_hed1 = $"{this.lblK1.Text}: {this.txtK1.Text} | {this.lblK2.Text}: {this.txtK2.Text} | {this.lblK3.Text}: {this.txtK3.Text}";
                    App.rep_sub_hed2 = $"{this.lblK4.Text}: {this.txtK4.Text} | {this.lblK5.Text}: {this.txtK5.Text}";
                    App.rep_sub_hed3 = "";
                    App.rep_sub_hed4 = "";
                    // Layout arrays are reset over fixed index ranges before the six used columns
                    // are set.
                    for (int index = 1; index <= 9; ++index)
                        App.rep_cols_w[index] = 0.0;
                    for (int index = 0; index <= 20; ++index)
                    {
                        App.ssrep_cols_w[index] = 0.0;
                        App.ssrep_cols_h[index] = -30.0;
                        App.srep_cols[index] = "";
                    }
                    for (int index = 0; index <= 2; ++index)
                    {
                        App.rep_cols_l[index] = 0.0;
                        App.rep_cols_wl[index] = 0.0;
                        App.rep_cols_l2[index] = 0.0;
                        App.rep_cols_wl2[index] = 0.0;
                    }
                    for (int index = 1; index <= 6; ++index)
                        App.rep_cols_h[index] = 0.0;
                    // Only report columns 1 to 6 are used; 7 to 26 get zero width.
                    int firstUnusedColumn = 7;
                    // Titles come from the grid headers set by ApplyLanguage, so the printout uses
                    // the page language.
                    App.rep_cols[1] = (this.colDate.Header?.ToString() ?? "");
                    App.rep_cols[2] = (this.colEmp.Header?.ToString() ?? "");
                    App.rep_cols[3] = (this.colType.Header?.ToString() ?? "");
                    App.rep_cols[4] = (this.colAction.Header?.ToString() ?? "");
                    App.rep_cols[5] = (this.colDays.Header?.ToString() ?? "");
                    App.rep_cols[6] = (this.colReason.Header?.ToString() ?? "");
                    App.rep_cols_w[1] = 2.0;
                    App.rep_cols_w[2] = 8.0;
                    App.rep_cols_w[3] = 2.0;
                    App.rep_cols_w[4] = 2.0;
                    App.rep_cols_w[5] = 2.0;
                    App.rep_cols_w[6] = 4.0;
                    for (int column = firstUnusedColumn; column <= 26; ++column)
                    {
                        App.rep_cols_h[column] = -10.0;
                        App.rep_cols_w[column] = 0.0;
                    }
                    // Every buffer is replaced by a new array one longer than the row count; only
                    // the first count-1 entries of data1 to data6 are filled.
                    int count = this._filtered.Count + 1;
                    App.data1 = (new string[count]);
                    App.data2 = (new string[count]);
                    App.data3 = (new string[count]);
                    App.data4 = (new string[count]);
                    App.data5 = (new string[count]);
                    App.data6 = (new string[count]);
                    App.data7 = (new string[count]);
                    App.data8 = (new string[count]);
                    App.data9 = (new string[count]);
                    App.data10 = (new string[count]);
                    App.data11 = (new string[count]);
                    App.data12 = (new string[count]);
                    App.data13 = (new string[count]);
                    App.data14 = (new string[count]);
                    App.data15 = (new string[count]);
                    App.data16 = (new string[count]);
                    App.data17 = (new string[count]);
                    App.data18 = (new string[count]);
                    App.data19 = (new string[count]);
                    App.data20 = (new string[count]);
                    App.data21 = (new string[count]);
                    App.data22 = (new string[count]);
                    App.data23 = (new string[count]);
                    App.data24 = (new string[count]);
                    App.data25 = (new string[count]);
                    App.data26 = (new string[count]);
                    App.datasignature1 = (new string[count]);
                    App.datasignature2 = (new string[count]);
                    App.datasignature3 = (new string[count]);
                    App.datasignature4 = (new string[count]);
                    App.datasignature5 = (new string[count]);
                    App.datasignature6 = (new string[count]);
                    App.datasignature7 = (new string[count]);
                    App.datasignature8 = (new string[count]);
                    App.datasignature9 = (new string[count]);
                    App.datasignature10 = (new string[count]);
                    App.datasignature11 = (new string[count]);
                    App.datasignature12 = (new string[count]);
                    App.datasignature13 = (new string[count]);
                    App.datasignature14 = (new string[count]);
                    App.datalast1 = (new string[count]);
                    App.datalast2 = (new string[count]);
                    App.datalast3 = (new string[count]);
                    App.datalast4 = (new string[count]);
                    App.datalast5 = (new string[count]);
                    App.datalast6 = (new string[count]);
                    App.datalast7 = (new string[count]);
                    App.datalast8 = (new string[count]);
                    App.datalast9 = (new string[count]);
                    App.datalast10 = (new string[count]);
                    App.datalast11 = (new string[count]);
                    App.datalast12 = (new string[count]);
                    App.datalast13 = (new string[count]);
                    App.datalast14 = (new string[count]);
                    App.data_back_color = (new System.Drawing.Color[count]);
                    App.data_Fore_color = (new System.Drawing.Color[count]);
                    // data6 gets the stored reason value, a key such as "correction" or free text,
                    // rather than the name shown in the grid.
                    for (int i = 0; i < this._filtered.Count; ++i)
                    {
                        AdjRow adjRow = this._filtered[i];
                        App.data1[i] = adjRow.adj_date_display;
                        App.data2[i] = adjRow.emp_name;
                        App.data3[i] = adjRow.leave_type;
                        App.data4[i] = adjRow.action_display;
                        App.data5[i] = adjRow.days_display;
                        App.data6[i] = adjRow.reason;
                    }
                    App.ReportName = this.txtPageTitle.Text;
                    // ShowDialog blocks this page until the preview window closes.
                    Work_Hub.Tools.PrintPreviewWindow printPreviewWindow = new Work_Hub.Tools.PrintPreviewWindow("Store_code", this.txtPageTitle.Text);
                    printPreviewWindow.ApplyTheme(this._isDarkMode);
                    printPreviewWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                this.UpdateStatus(ex.Message, false);
            }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window is themed and owned by the page's window, so it opens modally over
            // it.
            Work_Hub.Windows.AdjustBalHelpWindow adjustBalHelpWindow = new Work_Hub.Windows.AdjustBalHelpWindow(this._language);
            adjustBalHelpWindow.ApplyTheme(this._isDarkMode);
            adjustBalHelpWindow.Owner = Window.GetWindow((DependencyObject)this);
            adjustBalHelpWindow.ShowDialog();
        }

        /// <summary>
        /// Only collapses the control; its form and loaded rows stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window, that window's CloseCurrentPage does the closing; otherwise
            // a ContentControl parent has its content cleared, and any other parent leaves the
            // page as it is.
            if (Window.GetWindow((DependencyObject)this) is desktop window)
            {
                window.CloseCurrentPage();
            }
            else
            {
                if (!(this.Parent is ContentControl parent))
                    return;
                parent.Content = null;
            }
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is swallowed so the status line still updates.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); }
            catch { }
            this.txtStatus.Text = msg;
            // ok picks one indicator brush for success and another for failure.
            this.statusIndicator.Fill = ((Brush)this.TB(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Parses the hex string through ColorConverter into a new brush on each call; an invalid
        /// string throws.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// IThemeable entry point: sets the grid background and replaces five keyed brushes in
        /// Resources for dark or light mode, then themes the embedded employee search.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            this._isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                this.mainGrid.Background = ((Brush)this.TB("#0F172A"));
                this.Resources["PageBackgroundBrush"] = this.TB("#0F172A");
                this.Resources["CardBackgroundBrush"] = this.TB("#1E293B");
                this.Resources["LabelForegroundBrush"] = this.TB("#94A3B8");
                this.Resources["ValueForegroundBrush"] = this.TB("#E2E8F0");
                this.Resources["BorderBrush"] = this.TB("#334155");
            }
            else
            {
                this.mainGrid.Background = ((Brush)this.TB("#F1F5F9"));
                this.Resources["PageBackgroundBrush"] = this.TB("#F1F5F9");
                this.Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                this.Resources["LabelForegroundBrush"] = this.TB("#64748B");
                this.Resources["ValueForegroundBrush"] = this.TB("#1E293B");
                this.Resources["BorderBrush"] = this.TB("#E2E8F0");
            }
            this.searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Sets flow direction and every label, button and column header for the language; the
        /// employee placeholder changes only when no employee is chosen, so a shown name is kept.
        /// </summary>
        private void ApplyLanguage()
        {
            if (this._language == 0)
            {
                ((FrameworkElement)this).FlowDirection = FlowDirection.RightToLeft;
                this.txtPageTitle.Text = "تعديل الأرصدة";
                this.txtPageSubtitle.Text = "إضافة أو خصم أيام يدوياً من رصيد الإجازات";
                this.lblK1.Text = "إجمالي التعديلات";
                this.lblK2.Text = "إضافة";
                this.lblK3.Text = "خصم";
                this.lblK4.Text = "أيام مضافة";
                this.lblK5.Text = "أيام مخصومة";
                this.txtNewBtn.Text = "تعديل جديد";
                this.txtDelBtn.Text = "حذف";
                this.txtSaveBtn.Text = "حفظ";
                this.txtClearBtn.Text = "مسح";
                this.lblFormTitle.Text = "⚖️ بيانات التعديل";
                this.lblEmployee.Text = "الموظف";
                if (string.IsNullOrEmpty(this._selectedEmpId))
                    this.txtEmployee.Text = "— اختر الموظف —";
                this.lblLeaveType.Text = "نوع الإجازة";
                this.lblYear.Text = "السنة";
                this.lblAction.Text = "نوع العملية";
                this.lblDays.Text = "عدد الأيام";
                this.lblAdjDate.Text = "تاريخ التعديل";
                this.lblReason.Text = "السبب";
                this.lblNotes.Text = "ملاحظات";
                this.lblPreview.Text = "📊 الرصيد الحالي";
                this.colDate.Header = ((object)"التاريخ");
                this.colEmp.Header = ((object)"الموظف");
                this.colType.Header = ((object)"النوع");
                this.colAction.Header = ((object)"العملية");
                this.colDays.Header = ((object)"أيام");
                this.colReason.Header = ((object)"السبب");
                this.txtSearch.ToolTip = ((object)"بحث");
                this.txtStatus.Text = "جاهز";
            }
            else
            {
                ((FrameworkElement)this).FlowDirection = FlowDirection.LeftToRight;
                this.txtPageTitle.Text = "Adjust Balance";
                this.txtPageSubtitle.Text = "Manually add or deduct days from leave balance";
                this.lblK1.Text = "Total Adjustments";
                this.lblK2.Text = "Additions";
                this.lblK3.Text = "Deductions";
                this.lblK4.Text = "Days Added";
                this.lblK5.Text = "Days Deducted";
                this.txtNewBtn.Text = "New Adjust";
                this.txtDelBtn.Text = "Delete";
                this.txtSaveBtn.Text = "Save";
                this.txtClearBtn.Text = "Clear";
                this.lblFormTitle.Text = "⚖️ Adjustment Details";
                this.lblEmployee.Text = "Employee";
                if (string.IsNullOrEmpty(this._selectedEmpId))
                    this.txtEmployee.Text = "— Select employee —";
                this.lblLeaveType.Text = "Leave Type";
                this.lblYear.Text = "Year";
                this.lblAction.Text = "Action Type";
                this.lblDays.Text = "Number of Days";
                this.lblAdjDate.Text = "Adjustment Date";
                this.lblReason.Text = "Reason";
                this.lblNotes.Text = "Notes";
                this.lblPreview.Text = "📊 Current Balance";
                this.colDate.Header = ((object)"Date");
                this.colEmp.Header = ((object)"Employee");
                this.colType.Header = ((object)"Type");
                this.colAction.Header = ((object)"Action");
                this.colDays.Header = ((object)"Days");
                this.colReason.Header = ((object)"Reason");
                this.txtSearch.ToolTip = ((object)"Search");
                this.txtStatus.Text = "Ready";
            }
        }
    }
}
