/*
 * Shows and edits employee absence records in a grid, filtered by a date range, a subsidiary, a
 * department and an absence type. The constructor loads the filter lists, applies the language and
 * theme, and then calls LoadData. LoadData queries the absences table with the current filters
 * into the shared _items collection and adds a blank entry row with the next free code. Each
 * committed cell edit is saved through SaveItem, which uses _savedCodes to choose between UPDATE
 * and INSERT and reports the change to the SyncService when one exists. DeleteItem removes a row
 * and reloads, keyboard handlers move editing between cells, and printing copies the saved rows
 * into App's static report fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Attendance.Attendance3
{
    public partial class AbsencesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Single table name used by every query, delete and sync call on this page, so the stored
        /// code format and the sync key stay tied to one table.
        /// </summary>
        private const string TABLE_NAME = "absences";
        /// <summary>
        /// 0 selects Arabic texts, column names and right-to-left layout; any other value selects
        /// English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays false until the constructor has finished, so subsidiary selection changes raised
        /// while the combo boxes are being filled do not trigger reloads.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Null when there is no connection string or construction failed; every sync call checks
        /// for null first, so saving and deleting still work without it.
        /// </summary>
        private SyncService _syncService;
        /// <summary>
        /// The same instance is bound to the grid, so LoadData clears and refills it in place
        /// instead of replacing it. Its last element is normally the blank entry row.
        /// </summary>
        private ObservableCollection<AbsenceItem> _items = new();
        /// <summary>
        /// Empty string means all subsidiaries. Otherwise it holds the code of the selected
        /// subsidiary and is used in the department and absence queries.
        /// </summary>
        private string _filterSubsidiaryId = "";
        private bool _hasMultipleSubs = false;
        /// <summary>
        /// Numeric codes of rows this page loaded or saved. SaveItem updates only codes found here,
        /// so an existing database row with the same code that this page never owned is not
        /// overwritten.
        /// </summary>
        private readonly HashSet<int> _savedCodes = new();

        public AbsencesPage()
        {
            InitializeComponent();

            // ✅ زر الحذف
            Work_Hub.Helpers.DeleteGuard.AddDeleteColumn(dgItems,
                o => { if (o is AbsenceItem it) DeleteItem(it); });
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is denied the constructor stops here: no filters or data are loaded, no
            // ItemsSource is set and _isLoaded stays false.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "attendance", true)) return;
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "attendance");
            // Static field shared by all AbsenceItem instances, so it has to be set before any
            // rows are created.
            AbsenceItem._lang = _language;

            // Any failure creating the service is swallowed, which leaves _syncService null and
            // turns off change tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }

            // Default range is the first day of the current month through today. For example, on
            // the 17th of a month it covers days 1 to 17.
            dpFrom.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            dpTo.SelectedDate = DateTime.Today;

            // The subsidiary filter is loaded first because LoadDepartments narrows departments by
            // _filterSubsidiaryId, and LoadData reads the department and type combo boxes.
            LoadSubsidiariesFilter();
            LoadDepartments();
            LoadAbsenceTypes();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();

            // Set after the first LoadData; both LoadData and later calls work on the same _items
            // instance, so the grid still shows the rows.
            dgItems.ItemsSource = _items;
            Loaded += Page_Loaded;
            dgItems.BeginningEdit += DgItems_BeginningEdit;
            dgItems.PreparingCellForEdit += DgItems_PreparingCellForEdit;
            _isLoaded = true;
        }

        private void LoadSubsidiariesFilter()
        {
            try
            {
                // The "All" entry uses an empty string Id, which CmbSubsidiary_SelectionChanged
                // copies into _filterSubsidiaryId to mean no subsidiary filter.
                var subs = new System.Collections.Generic.List<LookupOption>
                {
                    new LookupOption { Id = "", Name = _language == 0 ? "— الكل —" : "— All —" }
                };
                // The subsidiary list is built only when a subsidiaries table exists. Otherwise
                // only the "All" entry is added and _hasMultipleSubs keeps its current value.
                if (DatabaseHelper.ExecuteQuery(
                        "SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'subsidiaries'").Rows.Count > 0)
                {
                    string nameCol = _language == 0 ? "aname" : "ename";
                    // Rows whose is_active is NULL count as active, as do values that read '1' or
                    // 'true' after lowercasing. The English name falls back to aname when it is
                    // NULL.
                    var sd = DatabaseHelper.ExecuteQuery(
                        $"SELECT code, ISNULL({nameCol}, aname) AS sub_name\n" +
                        "                           FROM subsidiaries\n                           WHERE (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true'))\n                           ORDER BY " + nameCol);

                    foreach (DataRow r in sd.Rows)
                        subs.Add(new LookupOption
                        {
                            Id = r["code"]?.ToString()?.Trim() ?? "",
                            Name = r["sub_name"]?.ToString()?.Trim() ?? ""
                        });

                    // Subtracts the "All" entry, so the filter is shown only with two or more real
                    // subsidiaries. For example, one subsidiary gives 2 entries, 1 > 1 is false,
                    // and the controls are hidden.
                    _hasMultipleSubs = subs.Count - 1 > 1;
                }

                cmbSubsidiary.ItemsSource = subs;
                cmbSubsidiary.DisplayMemberPath = "Name";
                cmbSubsidiary.SelectedValuePath = "Id";
                cmbSubsidiary.SelectedIndex = 0;

                // The label, combo box, spacer and grid column are shown or hidden together.
                var visibility = _hasMultipleSubs ? Visibility.Visible : Visibility.Collapsed;
                lblFilterSubsidiary.Visibility = visibility;
                cmbSubsidiary.Visibility = visibility;
                subSpacer.Visibility = visibility;
                colSubsidiary.Visibility = visibility;
            }
            catch
            {
                // Any failure hides every subsidiary control, so the page works as a
                // single-subsidiary view.
                _hasMultipleSubs = false;
                lblFilterSubsidiary.Visibility = Visibility.Collapsed;
                cmbSubsidiary.Visibility = Visibility.Collapsed;
                subSpacer.Visibility = Visibility.Collapsed;
                colSubsidiary.Visibility = Visibility.Collapsed;
            }
        }

        private void CmbSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null or non-string SelectedValue leaves the previous filter in place. The "All"
            // entry sets it back to an empty string.
            if (cmbSubsidiary.SelectedValue is string subId)
                _filterSubsidiaryId = subId;

            // Departments are reloaded before the data because they depend on the subsidiary.
            // Reloading departments also resets the department filter to "All".
            if (_isLoaded)
            {
                LoadDepartments();
                LoadData();
            }
        }

        private void LoadDepartments()
        {
            try
            {
                // The "All" entry uses the integer 0 because LoadData reads the department
                // SelectedValue as an int and treats 0 as no filter.
                var depts = new System.Collections.Generic.List<LookupOption> {
                    new LookupOption { Id = 0, Name = _language == 0 ? "— الكل —" : "— All —" }
                };

                string nameCol = _language == 0 ? "aname" : "ename";
                string sql = "SELECT Id, " + nameCol + " AS dname FROM departments WHERE is_active = 1";

                // The subsidiary restriction is added only when a subsidiary is selected and
                // departments has a subsidiary_id column. Departments with a NULL subsidiary_id
                // stay visible under every subsidiary.
                if (_filterSubsidiaryId != "" &&
                    DatabaseHelper.ExecuteQuery(
                        "SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='departments' AND COLUMN_NAME='subsidiary_id'")
                        .Rows.Count > 0)
                    sql += " AND (subsidiary_id = '" + DatabaseHelper.SafeString(_filterSubsidiaryId) + "' OR subsidiary_id IS NULL)";

                sql += " ORDER BY " + nameCol;

                var dt = DatabaseHelper.ExecuteQuery(sql);
                foreach (DataRow r in dt.Rows)
                    depts.Add(new LookupOption
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        Name = r["dname"]?.ToString()?.Trim() ?? ""
                    });

                cmbDepartment.ItemsSource = depts;
                cmbDepartment.DisplayMemberPath = "Name";
                cmbDepartment.SelectedValuePath = "Id";
                cmbDepartment.SelectedIndex = 0;
            }
            catch { }
        }

        private void LoadAbsenceTypes()
        {
            // Keys are the values stored in absence_type and are the same in both languages. Only
            // the display names change, so saved rows and filters do not depend on the language.
            var types = _language == 0
                ? new System.Collections.Generic.List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", "— الكل —"), new KeyValuePair<string, string>("Unexcused", "بدون عذر"), new KeyValuePair<string, string>("Medical", "مرضي"), new KeyValuePair<string, string>("Personal", "شخصي"), new KeyValuePair<string, string>("Emergency", "طارئ"), new KeyValuePair<string, string>("Other", "أخرى") }
                : new System.Collections.Generic.List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", "— All —"), new KeyValuePair<string, string>("Unexcused", "Unexcused"), new KeyValuePair<string, string>("Medical", "Medical"), new KeyValuePair<string, string>("Personal", "Personal"), new KeyValuePair<string, string>("Emergency", "Emergency"), new KeyValuePair<string, string>("Other", "Other") };
            // The filter combo box includes the empty-key "All" entry, which LoadData reads as no
            // type filter.
            cmbAbsenceType.ItemsSource = types.Select(t => new LookupOption { Id = t.Key, Name = t.Value }).ToList();
            cmbAbsenceType.DisplayMemberPath = "Name";
            cmbAbsenceType.SelectedValuePath = "Id";
            cmbAbsenceType.SelectedIndex = 0;

            // The grid's type column gets the same pairs without the "All" entry, so a row can
            // only be given a real type.
            var grTypes = types.Where(t => !string.IsNullOrEmpty(t.Key)).ToList();
            colAbsenceType.ItemsSource = grTypes;
        }

        private void LoadData()
        {
            // Both collections are cleared before the try block, so a failed query leaves an empty
            // grid with no blank row and shows the error message in the status bar.
            _items.Clear();
            _savedCodes.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                // Dates are formatted as yyyy-MM-dd for the SQL literals. A cleared date picker
                // formats as an empty string.
                string fromDate = $"{dpFrom.SelectedDate:yyyy-MM-dd}";
                string toDate = $"{dpTo.SelectedDate:yyyy-MM-dd}";
                // Any selection that is not an int, such as no selection, becomes 0 and adds no
                // department condition.
                int deptFilter = cmbDepartment.SelectedValue is int d ? d : 0;
                string typeFilter = cmbAbsenceType.SelectedValue?.ToString() ?? "";

                // Both the employees.subsidiary_id column and the subsidiaries table have to exist
                // before the join is used.
                bool hasSubCol = false;
                try
                {
                    var tc = DatabaseHelper.ExecuteQuery(
                        "SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='subsidiary_id'");
                    var ts = DatabaseHelper.ExecuteQuery(
                        "SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='subsidiaries'");
                    hasSubCol = tc.Rows.Count > 0 && ts.Rows.Count > 0;
                }
                catch { }

                // Without the join, NULL and empty placeholder columns are selected under the same
                // names, so the row mapping below can always read subsidiary_id and
                // subsidiary_name.
                string selectSub = hasSubCol
                    ? ", e.subsidiary_id, ISNULL(sub." + nameCol + ", ISNULL(sub.aname, '')) AS subsidiary_name"
                    : ", NULL AS subsidiary_id, '' AS subsidiary_name";
                string joinSub = hasSubCol
                    ? "LEFT JOIN subsidiaries sub ON e.subsidiary_id = sub.code"
                    : "";

                // Employees are joined on a.emp_id = e.emp_code and departments on e.dept_id =
                // d.code. The department filter, however, compares d.Id, which matches the Id
                // values in the department combo box.
                var sql = $@"SELECT a.code, a.emp_id, a.absence_date, a.absence_type, a.days_count,
                       a.is_excused, a.reason, a.deduction_amount,
                       e.emp_code, ISNULL(e.full_name_{(_language == 0 ? "ar" : "en")}, e.full_name_en) AS emp_name,
                       ISNULL(d.{nameCol}, '') AS dept_name
                       {selectSub}
                FROM {TABLE_NAME} a
                LEFT JOIN employees e ON a.emp_id = e.emp_code
                LEFT JOIN departments d ON e.dept_id = d.code
                {joinSub}
                WHERE a.absence_date BETWEEN '{fromDate}' AND '{toDate}'";

                // Without the subsidiary column, a selected subsidiary adds no condition, so all
                // rows in the date range are returned.
                if (_filterSubsidiaryId != "" && hasSubCol)
                    sql += " AND e.subsidiary_id = '" + DatabaseHelper.SafeString(_filterSubsidiaryId) + "'";

                if (deptFilter > 0) sql += $" AND d.Id = {deptFilter}";
                if (!string.IsNullOrEmpty(typeFilter)) sql += $" AND a.absence_type = N'{DatabaseHelper.SafeString(typeFilter)}'";

                // Newest dates come first. Rows on the same date are ordered by employee code.
                sql += " ORDER BY a.absence_date DESC, e.emp_code";

                var dt = DatabaseHelper.ExecuteQuery(sql);
                foreach (DataRow r in dt.Rows)
                {
                    _items.Add(new AbsenceItem
                    {
                        Code = Convert.ToInt32(r["code"].ToString().Replace("ABS-", "")),
                        EmpId = r["emp_id"] != DBNull.Value && int.TryParse(r["emp_id"].ToString(), out var ei) ? ei : 0,
                        EmpCode = r["emp_code"]?.ToString()?.Trim() ?? "",
                        EmpName = r["emp_name"]?.ToString()?.Trim() ?? "",
                        DeptName = r["dept_name"]?.ToString()?.Trim() ?? "",
                        SubsidiaryId = int.TryParse(r["subsidiary_id"]?.ToString(), out var si) ? si : (int?)null,
                        SubsidiaryName = r["subsidiary_name"]?.ToString()?.Trim() ?? "",
                        AbsenceDate = Convert.ToDateTime(r["absence_date"]),
                        AbsenceTypeKey = r["absence_type"]?.ToString()?.Trim() ?? "Unexcused",
                        DaysCount = r["days_count"] != DBNull.Value ? Convert.ToInt32(r["days_count"]) : 1,
                        IsExcused = r["is_excused"] != DBNull.Value && Convert.ToBoolean(r["is_excused"]),
                        Reason = r["reason"]?.ToString()?.Trim() ?? "",
                        DeductionAmount = r["deduction_amount"] != DBNull.Value ? Convert.ToDecimal(r["deduction_amount"]) : 0
                    });
                    // Records the loaded code so that later edits of this row go through the
                    // UPDATE path in SaveItem.
                    _savedCodes.Add(_items[_items.Count - 1].Code);
                }

                // Adds the blank row after the loaded rows, so the last grid row is where new
                // records are typed.
                AddEmptyRow();
                UpdateSummary();
                UpdateRecordsCount();
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void AddEmptyRow()
        {
            // The code comes from the database maximum plus one. It is not added to _savedCodes,
            // so the first save of this row is an INSERT.
            _items.Add(new AbsenceItem
            {
                Code = GetNextCode()
                // EmpId = 0 يعني السطر فارغ
            });
        }

        /// <summary>
        /// Returns the largest numeric part of the existing codes plus one. For example, ABS-00007
        /// as the highest gives 8, and an empty table gives ISNULL(NULL,0)+1 = 1. Any error returns
        /// 1.
        /// </summary>
        private int GetNextCode()
        {
            try
            {
                return Work_Hub.Data.DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(CAST(REPLACE(code,'ABS-','') AS INT)), 0) + 1 FROM absences");
            }
            catch { return 1; }
        }

        // كود الغياب النصي كما يكتبه الإدخال اليدوي (ABS-00001)
        private static string CodeText(int code) => $"ABS-{code:D5}";

        private void SaveItem(AbsenceItem item)
        {
            // A row counts as filled only once it has a positive EmpId, so commits in other cells
            // of the blank row write nothing.
            if (item.EmpId <= 0) return; // لا نحفظ سطر فارغ

            try
            {
                var oldItem = GetExisting(item);
                // A database row already has this code, but this page never loaded or saved it, so
                // the code was taken elsewhere after the blank row got it. The row then gets a
                // fresh code and is inserted. For example, the blank row holds 8, ABS-00008
                // already exists, so this row is saved as ABS-00009.
                if (oldItem != null && !_savedCodes.Contains(item.Code)) { item.Code = GetNextCode(); oldItem = null; }
                // An update happens only when the row exists in the database and its code is in
                // _savedCodes.
                bool isUpdate = oldItem != null;

                // Text values go through SafeString inside N'' literals. The deduction uses the
                // invariant culture so its decimal separator is always a dot, for example 12.5 and
                // never 12,5.
                if (isUpdate)
                    Work_Hub.Data.DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET
                        emp_id = {item.EmpId}, absence_date = '{item.AbsenceDate:yyyy-MM-dd}',
                        absence_type = N'{Work_Hub.Data.DatabaseHelper.SafeString(item.AbsenceTypeKey)}', days_count = {item.DaysCount},
                        is_excused = {(item.IsExcused ? 1 : 0)},
                        reason = N'{Work_Hub.Data.DatabaseHelper.SafeString(item.Reason)}',
                        deduction_amount = {item.DeductionAmount.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        Iding = {App.UserCode}, pc_nm = N'{System.Environment.MachineName}'
                        WHERE code = N'{CodeText(item.Code)}'");
                else
                Work_Hub.Data.DatabaseHelper.ExecuteNonQuery($@"INSERT INTO {TABLE_NAME}
                    (code, emp_id, absence_date, absence_type, days_count, is_excused, reason, deduction_amount,
                     company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (
                        N'{CodeText(item.Code)}', {item.EmpId}, '{item.AbsenceDate:yyyy-MM-dd}',
                        N'{Work_Hub.Data.DatabaseHelper.SafeString(item.AbsenceTypeKey)}', {item.DaysCount},
                        {(item.IsExcused ? 1 : 0)},
                        N'{Work_Hub.Data.DatabaseHelper.SafeString(item.Reason)}',
                        {item.DeductionAmount.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                        {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{System.Environment.MachineName}'
                    )");
                // After the first insert the code is owned by this page, so further cell commits
                // on the same row update it instead of inserting again.
                _savedCodes.Add(item.Code);

                // مزامنة
                var newData = BuildSync(item);
                if (_syncService != null)
                {
                    if (isUpdate)
                        _syncService.TrackUpdate(TABLE_NAME, item.Code, oldItem, newData);
                    else
                        _syncService.TrackInsert(TABLE_NAME, item.Code, newData);
                }

                UpdateStatus(_language == 0 ? "تم الحفظ" : "Saved", true);
                UpdateSummary();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DeleteItem(AbsenceItem item)
        {
            // Code 0 never comes from GetNextCode or from stored codes, so such an item is
            // skipped.
            if (item.Code == 0) return;
            if (!Work_Hub.Services.PermissionGate.CanDelete("attendance")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية الحذف" : "❌ You don't have delete permission"); return; }
            // The record is deleted only when the confirmation returns true.
            if (msk_ask.Show(_language == 0 ? "هل تريد حذف سجل الغياب؟" : "Delete this absence record?"))
            {
                try
                {
                    // Reads the stored row first. A blank row that was never saved finds nothing
                    // and reports "not found" without running the DELETE. The snapshot that is
                    // read becomes the old data for the sync delete.
                    var oldData = GetExisting(item);
                    if (oldData == null) { msgs.Show(_language == 0 ? "السجل غير موجود" : "Record not found"); return; }

                    Work_Hub.Data.DatabaseHelper.ExecuteNonQuery($"DELETE FROM {TABLE_NAME} WHERE code = N'{CodeText(item.Code)}'");
                    // Sync tracking happens only after the DELETE succeeds, because a thrown
                    // exception skips it and goes to the catch.
                    _syncService?.TrackDelete(TABLE_NAME, item.Code, oldData);

                    // إعادة تحميل للحفاظ على الترتيب الصحيح
                    LoadData();
                    UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }


        /// <summary>
        /// Builds a snapshot with the same property names and formats as GetExisting, such as the
        /// code as ABS-nnnnn text and the date as yyyy-MM-dd, so sync old and new values line up
        /// field by field.
        /// </summary>
        private dynamic BuildSync(AbsenceItem i)
        {
            return new
            {
                code = CodeText(i.Code),
                emp_id = i.EmpId,
                absence_date = i.AbsenceDate.ToString("yyyy-MM-dd"),
                absence_type = i.AbsenceTypeKey,
                days_count = i.DaysCount,
                is_excused = i.IsExcused,
                reason = i.Reason,
                deduction_amount = i.DeductionAmount
            };
        }

        /// <summary>
        /// Returns an anonymous snapshot of the stored row with this item's code, or null when
        /// there is no row. Any exception also returns null, including Convert.ToInt32 on a NULL
        /// emp_id. SaveItem reads null as "insert", and DeleteItem reads it as "not found".
        /// </summary>
        private object GetExisting(AbsenceItem item)
        {
            try
            {
                var dt = Work_Hub.Data.DatabaseHelper.ExecuteQuery($@"SELECT code, emp_id, absence_date, absence_type, days_count,
                    is_excused, reason, deduction_amount FROM {TABLE_NAME} WHERE code = N'{CodeText(item.Code)}'");
                if (dt.Rows.Count > 0)
                {
                    var r = dt.Rows[0];
                    string code = r["code"].ToString();
                    int empId = Convert.ToInt32(r["emp_id"]);
                    var date = Convert.ToDateTime(r["absence_date"]);

                    return new
                    {
                        code = code,
                        emp_id = empId,
                        absence_date = date.ToString("yyyy-MM-dd"),
                        absence_type = r["absence_type"]?.ToString() ?? "",
                        days_count = r["days_count"] != DBNull.Value ? Convert.ToInt32(r["days_count"]) : 1,
                        is_excused = r["is_excused"] != DBNull.Value && Convert.ToBoolean(r["is_excused"]),
                        reason = r["reason"]?.ToString() ?? "",
                        deduction_amount = r["deduction_amount"] != DBNull.Value ? Convert.ToDecimal(r["deduction_amount"]) : 0m
                    };
                }
            }
            catch { }
            return null;
        }


        private void UpdateSummary()
        {
            // Only filled rows count, so the blank entry row never adds to the totals.
            var valid = _items.Where(i => i.EmpId > 0).ToList();
            int total = valid.Count;
            // Excused and unexcused always add up to the total. For example, rows for employees 5,
            // 5 and 9 with 1, 2 and 1 days give 3 absences, 2 employees and 4 days.
            int unexcused = valid.Count(i => !i.IsExcused);
            int excused = valid.Count(i => i.IsExcused);
            int employees = valid.Select(i => i.EmpId).Distinct().Count();
            int totalDays = valid.Sum(i => i.DaysCount);

            txtTotalAbsences.Text = total.ToString();
            txtUnexcused.Text = unexcused.ToString();
            txtExcused.Text = excused.ToString();
            txtEmployees.Text = employees.ToString();
            txtDays.Text = totalDays.ToString();
        }

        private void DgItems_BeginningEdit(object s, DataGridBeginningEditEventArgs e)
        {
            // Deferred at Input priority so the cell's editing content exists before it is
            // searched. The first TextBox inside the cell then gets focus with its text selected,
            // so typing replaces the value.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var cell = dgItems.CurrentCell;
                if (cell.Column != null && cell.Item != null)
                {
                    var fe = cell.Column.GetCellContent(cell.Item);
                    if (fe != null)
                    {
                        var tb = FVC<TextBox>(fe.Parent);
                        if (tb != null) { tb.Focus(); tb.SelectAll(); }
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void DgItems_PreparingCellForEdit(object s, DataGridPreparingCellForEditEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // For text columns the editing element is the TextBox itself, so it can be focused
                // directly once the dispatcher runs the queued action.
                if (e.EditingElement is TextBox tb) { tb.Focus(); tb.SelectAll(); }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Depth-first search that checks each child and then everything below it before moving to
        /// the next sibling. It returns the first descendant of type T, or null when p is null or
        /// none is found.
        /// </summary>
        private T FVC<T>(DependencyObject p) where T : DependencyObject
        {
            if (p == null) return null;
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(p); i++)
            {
                var ch = System.Windows.Media.VisualTreeHelper.GetChild(p, i);
                if (ch is T t) return t;
                var r = FVC<T>(ch);
                if (r != null) return r;
            }
            return null;
        }

        private void Page_Loaded(object s, RoutedEventArgs e)
        {
            // Queued at Background priority so the grid has its rows before the last row is
            // selected. The last row is the blank row after a successful load, so the page opens
            // ready to type a new record.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_items.Count > 0)
                {
                    dgItems.SelectedItem = _items[_items.Count - 1];
                    dgItems.ScrollIntoView(dgItems.SelectedItem);
                    int firstColIdx = FirstEditableColumn();
                    if (firstColIdx >= 0)
                    {
                        dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[firstColIdx]);
                        dgItems.BeginEdit();
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns the index in Columns order of the first visible column that is not read-only, or
        /// -1 when there is none. Callers check for -1 before building a cell.
        /// </summary>
        private int FirstEditableColumn()
        {
            for (int i = 0; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    return i;
            return -1;
        }

        private void DgItems_MouseDoubleClick(object s, MouseButtonEventArgs e)
        {
            // Double-clicking starts editing only when a current cell exists.
            if (dgItems.CurrentCell.Column != null) dgItems.BeginEdit();
        }


        private void DgItems_CellEditEnding(object s, DataGridCellEditEndingEventArgs e)
        {
            // Without edit permission the commit is cancelled, so nothing is saved and the cell
            // does not accept the value.
            if (e.EditAction == DataGridEditAction.Commit && !Work_Hub.Services.PermissionGate.CanEdit("attendance")) { e.Cancel = true; return; }
            if (e.EditAction == DataGridEditAction.Commit)
            {
                // Deferred to Background priority so the edited value has been written into the
                // item before SaveItem reads it. Each committed cell causes its own database
                // write.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (e.Row.Item is AbsenceItem item)
                    {
                        SaveItem(item);
                        // A new blank row is added only after committing the last editable column
                        // of the last row, and only if that row now has an employee.
                        if (_items.IndexOf(item) == _items.Count - 1 && IsLastEditableColumn(e.Column))
                            if (item.EmpId > 0) AddEmptyRow();
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private bool IsLastEditableColumn(DataGridColumn col)
        {
            // Scans the columns after col for a visible one that is not read-only. If col is not
            // in Columns, IndexOf gives -1 and the scan starts at column 0.
            for (int i = dgItems.Columns.IndexOf(col) + 1; i < dgItems.Columns.Count; i++)
                if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible)
                    return false;
            return true;
        }

        private void DgItems_PreviewKeyDown(object s, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // The as cast gives null when the current item is not an AbsenceItem. Any
                // exception thrown by DeleteItem is swallowed here.
                try { DeleteItem(dgItems.CurrentCell.Item as AbsenceItem); e.Handled = true; } catch { }
            }
            else if (e.Key == Key.Enter)
            {
                // Enter is always handled here, so the grid's own Enter handling does not run.
                e.Handled = true;
                var ci = dgItems.CurrentCell;
                if (ci.Column == null) return;
                // Committing the cell raises CellEditEnding, which queues the save. The row is
                // then committed before moving on.
                dgItems.CommitEdit(DataGridEditingUnit.Cell, true);
                dgItems.CommitEdit(DataGridEditingUnit.Row, true);
                int cr = dgItems.Items.IndexOf(dgItems.CurrentItem);
                int cc = dgItems.Columns.IndexOf(ci.Column);
                int nc = -1;
                // Looks for the next editable column to the right in the same row.
                for (int i = cc + 1; i < dgItems.Columns.Count; i++)
                    if (!dgItems.Columns[i].IsReadOnly && dgItems.Columns[i].Visibility == Visibility.Visible) { nc = i; break; }
                if (nc >= 0)
                {
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[cr], dgItems.Columns[nc]);
                    dgItems.BeginEdit();
                }
                else
                {
                    // At the end of a row, editing moves to the first editable column of the next
                    // row. The blank row that CellEditEnding may add is still queued at this
                    // point, so on the last row nr is out of range and the cursor stays where it
                    // is.
                    int nr = cr + 1;
                    if (nr < dgItems.Items.Count)
                    {
                        int fc = FirstEditableColumn();
                        if (fc >= 0)
                        {
                            dgItems.SelectedIndex = nr;
                            dgItems.CurrentCell = new DataGridCellInfo(dgItems.Items[nr], dgItems.Columns[fc]);
                            dgItems.ScrollIntoView(dgItems.Items[nr]);
                            // BeginEdit is queued so it runs after ScrollIntoView has brought the
                            // target row into view.
                            Dispatcher.BeginInvoke(new Action(() => dgItems.BeginEdit()), System.Windows.Threading.DispatcherPriority.Input);
                        }
                    }
                }
            }
        }

        private void BtnSearch_Click(object s, RoutedEventArgs e) => LoadData();

        private void BtnRefresh_Click(object s, RoutedEventArgs e)
        {
            // Reloads all three lists. LoadSubsidiariesFilter resets the subsidiary combo box to
            // "All" and LoadDepartments resets the department combo box.
            LoadSubsidiariesFilter();
            LoadDepartments();
            LoadData();
        }

        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            // Moves the cursor to the last row, which is the blank entry row after a successful
            // load, and starts editing its first editable column.
            if (_items.Count > 0)
            {
                dgItems.SelectedItem = _items[_items.Count - 1];
                dgItems.ScrollIntoView(dgItems.SelectedItem);
                dgItems.Focus();
                int firstColIdx = FirstEditableColumn();
                if (firstColIdx >= 0)
                    dgItems.CurrentCell = new DataGridCellInfo(dgItems.SelectedItem, dgItems.Columns[firstColIdx]);
                Dispatcher.BeginInvoke(new Action(() => dgItems.BeginEdit()), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // The report settings are passed through App's static fields, so every slot this
                // page uses is cleared or overwritten before the preview opens.
                App.rep_hed1 = txtPageTitle.Text;

                App.rep_sub_hed1 = "";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // A subsidiary line is added to the header only when a specific subsidiary is
                // selected and the filter is visible.
                if (_filterSubsidiaryId != "" && _hasMultipleSubs)
                {
                    string subName = (cmbSubsidiary.SelectedItem as LookupOption)?.Name ?? "";
                    App.rep_sub_hed1 = (_language == 0 ? "الشركة: " : "Subsidiary: ") + subName;
                }

                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;

                for (int i = 0; i <= 20; i++)
                {
                    App.ssrep_cols_w[i] = 0;
                    App.ssrep_cols_h[i] = -30;
                    App.srep_cols[i] = "";
                }
                for (int i = 0; i <= 2; i++)
                {
                    App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0;
                    App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0;
                }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                App.doc_orin = "2";

                // Entries 1 to 9 of the width array go in the same order as the header texts and
                // data arrays 1 to 9 below.
                App.rep_cols_w[1] = 2;
                App.rep_cols_w[2] = 6;
                App.rep_cols_w[3] = 4;
                App.rep_cols_w[4] = 3;
                App.rep_cols_w[5] = 3;
                App.rep_cols_w[6] = 2;
                App.rep_cols_w[7] = 2;
                App.rep_cols_w[8] = 5;
                App.rep_cols_w[9] = 2;

                // Headers are copied from the grid columns, so the report uses the language set by
                // ApplyLanguage.
                App.rep_cols[1] = colEmpCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colDeptName.Header?.ToString() ?? "";
                App.rep_cols[4] = colAbsenceDate.Header?.ToString() ?? "";
                App.rep_cols[5] = colAbsenceType.Header?.ToString() ?? "";
                App.rep_cols[6] = colDays.Header?.ToString() ?? "";
                App.rep_cols[7] = colIsExcused.Header?.ToString() ?? "";
                App.rep_cols[8] = colReason.Header?.ToString() ?? "";
                App.rep_cols[9] = colDeduction.Header?.ToString() ?? "";

                // Every data array gets one slot more than _items, so there is room for all rows,
                // including the blank row.
                int count = _items.Count + 1;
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
                App.data_back_color = new System.Drawing.Color[count]; App.data_Fore_color = new System.Drawing.Color[count];

                for (int i = 0; i < _items.Count; i++)
                {
                    // Copying stops at the first unfilled row. With the blank row last, exactly
                    // the saved rows are printed, and any later slots stay null.
                    if (_items[i].EmpId <= 0) break;

                    App.data1[i] = _items[i].EmpCode;
                    App.data2[i] = _items[i].EmpName;
                    App.data3[i] = _items[i].DeptName;
                    App.data4[i] = _items[i].AbsenceDate.ToString("yyyy-MM-dd");
                    App.data5[i] = _items[i].AbsenceTypeKey;
                    App.data6[i] = _items[i].DaysCount.ToString();
                    // The excused flag is printed as a check or cross mark instead of true or
                    // false.
                    App.data7[i] = _items[i].IsExcused ? "✓" : "✗";
                    App.data8[i] = _items[i].Reason;
                    App.data9[i] = _items[i].DeductionAmount.ToString("F2");
                }

                for (int i2 = 10; i2 <= 26; i2++)
                {
                    App.rep_cols_h[i2] = -10;
                    App.rep_cols_w[i2] = 0;
                }

                App.ReportName = txtPageTitle.Text;

                var pw = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pw.ApplyTheme(_isDarkMode);
                pw.ShowDialog();
            }
            catch { }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var hw = new AbsencesHelpWindow(_language);
            hw.ApplyTheme(_isDarkMode);
            hw.Owner = Window.GetWindow(this);
            hw.ShowDialog();
        }

        /// <summary>
        /// Only hides this control; its data and state stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window the page is closed through that window. Otherwise the page
            // removes itself from a ContentControl parent, and anything else is left unchanged.
            var parentWindow = Window.GetWindow(this) as desktop;
            if (parentWindow != null) { parentWindow.CloseCurrentPage(); return; }
            var pc = Parent as ContentControl;
            if (pc != null) pc.Content = null;
        }

        private void UpdateRecordsCount()
        {
            // Counts only filled rows, so the blank row does not count as a record.
            int c = _items.Count(i => i.EmpId > 0);

            txtRecordsCount.Text = _language == 0 ?                $"{c} سجل" : $"{c} records";
        }
        /// <summary>
        /// Toast errors are ignored so that the status text and the indicator color, chosen by ok,
        /// are still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) {try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch {} txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        /// <summary>
        /// Replaces the brushes in the page's Resources for the chosen mode. Items.Refresh then
        /// redraws the grid rows with the new brushes.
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
                Resources["GridEditBrush"] = TB("#FFFFFF");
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
                Resources["GridEditBrush"] = TB("#1E293B");
            }
            dgItems.Items.Refresh();
        }
        /// <summary>
        /// Builds a new brush from a hex color string each time it is called.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Keeps AbsenceItem's shared language in step with this page whenever texts are
            // applied.
            AbsenceItem._lang = _language;
            if (_language == 0)
            {
                // The Arabic layout switches the whole page to right-to-left. The column headers
                // set here are also the ones used as print headings.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "سجل الغياب";
                txtPageSubtitle.Text = "متابعة وإدارة غياب الموظفين";
                lblGridTitle.Text = "سجلات الغياب";
                txtStatus.Text = "جاهز";
                lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:";
                lblDept.Text = "🏷️ القسم:"; lblType.Text = "📋 النوع:";
                lblFilterSubsidiary.Text = "🏢 الشركة:";
                txtSearchBtn.Text = "بحث"; txtNewBtn.Text = "جديد";
                txtRefreshBtn.Text = "تحديث"; txtPrintBtn.Text = "طباعة";
                txtHint.Text = "💡 Shift+Delete لحذف السجل | Enter للحفظ والانتقال | انقر مرتين للتعديل";
                colCode.Header = "الكود"; colEmpCode.Header = "كود الموظف"; colEmpName.Header = "اسم الموظف";
                colSubsidiary.Header = "الشركة"; colDeptName.Header = "القسم";
                colAbsenceDate.Header = "تاريخ الغياب"; colAbsenceType.Header = "نوع الغياب";
                colDays.Header = "عدد الأيام"; colIsExcused.Header = "بعذر";
                colReason.Header = "السبب / الملاحظات"; colStatus.Header = "الحالة";
                colDeduction.Header = "خصم (ريال)";
                lblTotalAbsences.Text = "إجمالي الغياب"; lblUnexcused.Text = "غياب بدون عذر";
                lblExcused.Text = "غياب بعذر"; lblEmployees.Text = "موظفين متغيبين"; lblDays.Text = "إجمالي أيام الغياب";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Absence Records";
                txtPageSubtitle.Text = "Track and manage employee absences";
                lblGridTitle.Text = "Absence Records";
                txtStatus.Text = "Ready";
                lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:";
                lblDept.Text = "🏷️ Dept:"; lblType.Text = "📋 Type:";
                lblFilterSubsidiary.Text = "🏢 Subsidiary:";
                txtSearchBtn.Text = "Search"; txtNewBtn.Text = "New";
                txtRefreshBtn.Text = "Refresh"; txtPrintBtn.Text = "Print";
                txtHint.Text = "💡 Shift+Delete to delete | Enter to save & move | Double-click to edit";
                colCode.Header = "Code"; colEmpCode.Header = "Emp Code"; colEmpName.Header = "Employee";
                colSubsidiary.Header = "Subsidiary"; colDeptName.Header = "Department";
                colAbsenceDate.Header = "Absence Date"; colAbsenceType.Header = "Absence Type";
                colDays.Header = "Days"; colIsExcused.Header = "Excused";
                colReason.Header = "Reason / Notes"; colStatus.Header = "Status";
                colDeduction.Header = "Deduction";
                lblTotalAbsences.Text = "Total Absences"; lblUnexcused.Text = "Unexcused";
                lblExcused.Text = "Excused"; lblEmployees.Text = "Absent Employees"; lblDays.Text = "Total Days";
            }
        }
    }
}
