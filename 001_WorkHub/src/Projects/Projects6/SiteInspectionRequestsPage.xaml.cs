/*
 * Records site inspection requests: it loads lookup lists from the database, fills a grid from a
 * filtered query, and lets the user add, edit, soft-delete, attach files to and print requests.
 * The form works in one of two modes through _editId, where an empty value means the next save
 * inserts a new row and a request code means it updates that row. Picking a grid row copies it
 * into the form, and every save or delete reloads the list and then resets the form. Waiting days
 * are recomputed from the request and result dates whenever either changes and again before
 * saving. When a connection string exists, each change is also reported to a SyncService.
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
using Work_Hub.Helpers;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects6
{
    /// <summary>
    /// 🏢 طلبات الفحص والاعتماد - Site Inspection Requests
    /// </summary>
    public partial class SiteInspectionRequestsPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Holds 0 for Arabic (Arabic name columns, Arabic captions and right-to-left layout); any
        /// other value gives English. The constructor copies it from App before the combos are
        /// built, because the combos read it.
        /// </summary>
        private int _language = 1;
        /// <summary>
        /// Passed on to the attachments and print preview windows so they open in the same theme as
        /// the page.
        /// </summary>
        private bool _isDarkMode = false;

        /// <summary>
        /// Backs the grid and is the only list of loaded requests. LoadData clears and refills it,
        /// and both the dashboard counters and printing read from it.
        /// </summary>
        private readonly ObservableCollection<InspectionRequestItem> _items = new ObservableCollection<InspectionRequestItem>();
        /// <summary>
        /// Holds the code of the request shown in the form, with "" meaning a new request. Grid
        /// selection sets it and BtnNew clears it, and the UPDATE, soft-delete and attachment calls
        /// are keyed on it.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Stays null when there is no connection string or the constructor throws. Every tracking
        /// call checks for null, so saves still go through without tracking.
        /// </summary>
        private Services.SyncService? _syncService;
        /// <summary>
        /// Used as the target of every query here and as the table name passed to sync tracking.
        /// </summary>
        private const string TABLE_NAME = "site_inspection_requests";
        /// <summary>
        /// Permission and feature key shared by PermissionGate, FeatureGate and the attachments
        /// window.
        /// </summary>
        private const string FEATURE = "quality_safety";

        public SiteInspectionRequestsPage()
        {
            InitializeComponent();

            // When access is denied, the constructor stops here, so nothing below runs: no combos,
            // no grid binding and no data.
            if (!Services.PermissionGate.RequireAccess(this, "projects", FEATURE, autoClose: true)) return;
            // Button permissions are applied when the page raises Loaded rather than here in the
            // constructor.
            Loaded += (_, _) => Services.PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Sets the item class's language before LoadData creates any items, so item texts such
            // as DateDisplay and ResultDisplay can follow it.
            InspectionRequestItem.SetLanguage(_language);

            // A failure to create the sync service is swallowed; the page then runs without change
            // tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }

            // Wired before any date text is assigned, so the defaults set below and in BtnNew
            // already trigger the waiting-day calculation.
            WireDateEvents();
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            dgData.ItemsSource = _items;
            // The default filter covers the last 30 days up to today; LoadData parses these
            // strings back into date bounds.
            dpFrom.Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd");
            dpTo.Text = DateTime.Today.ToString("yyyy-MM-dd");

            LoadData();
            // Starts the form empty in insert mode; the handler does not use its null sender and
            // args.
            BtnNew_Click(null!, null!);
        }

        #region Events + Combos

        private void WireDateEvents()
        {
            try
            {
                // Passing true for handledEventsToo makes Dates_Changed run even if the date
                // control marks TextChanged as handled itself.
                dpRequestDate.AddHandler(TextBox.TextChangedEvent, new TextChangedEventHandler(Dates_Changed), true);
                dpResultDate.AddHandler(TextBox.TextChangedEvent, new TextChangedEventHandler(Dates_Changed), true);
            }
            catch { }
        }

        private void LoadCombos()
        {
            // Chooses the Arabic or English name column; each query falls back to ename through
            // ISNULL when that name is null.
            string nameCol = _language == 0 ? "aname" : "ename";

            // Projects
            try
            {
                // Each project becomes a pair whose Key is the trimmed code that gets stored and
                // whose Value is "code - name" for display.
                var projects = new List<KeyValuePair<string, string>>();
                foreach (DataRow dr in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC").Rows)
                    projects.Add(new KeyValuePair<string, string>(dr["code"]?.ToString()?.Trim() ?? "",
                        dr["code"]?.ToString()?.Trim() + " - " + dr["pname"]?.ToString()?.Trim()));
                // The edit combo gets its own copy of the list with no blank entry, so a project
                // must be picked explicitly; BtnNew leaves it unselected.
                cmbProject.ItemsSource = new List<KeyValuePair<string, string>>(projects);
                cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";

                // The filter combo puts a "" key first to mean all projects; LoadData skips the
                // project condition when the key is empty.
                var withAll = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— الكل —" : "— All —") };
                withAll.AddRange(projects);
                cmbFilterProject.ItemsSource = withAll;
                cmbFilterProject.DisplayMemberPath = "Value"; cmbFilterProject.SelectedValuePath = "Key";
                cmbFilterProject.SelectedIndex = 0;
            }
            catch { }

            // Engineers
            try
            {
                string nameE = _language == 0 ? "full_name_ar" : "full_name_en";
                // Lists only engineers whose assignment row is active and not deleted and whose
                // employee record is active. Codes on both sides are trimmed before matching.
                var ds = DatabaseHelper.ExecuteQuery(@"
SELECT e.emp_code, ISNULL(e." + nameE + @", e.full_name_en) AS ename
FROM project_engineers pe
INNER JOIN employees e ON LTRIM(RTRIM(pe.emp_code)) = LTRIM(RTRIM(e.emp_code))
WHERE pe.is_deleted = 0 AND pe.is_active = 1 AND e.is_active = 1
ORDER BY e.emp_code");
                // The "" entry comes first so an engineer is optional; choosing it saves an empty
                // engineer code.
                var list = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow dr in ds.Rows)
                    list.Add(new KeyValuePair<string, string>(dr["emp_code"]?.ToString()?.Trim() ?? "",
                        dr["emp_code"]?.ToString()?.Trim() + " - " + dr["ename"]?.ToString()?.Trim()));
                cmbEngineer.ItemsSource = list;
                cmbEngineer.DisplayMemberPath = "Value"; cmbEngineer.SelectedValuePath = "Key";
                cmbEngineer.SelectedIndex = 0;
            }
            catch { }

            // Inspection types
            try
            {
                // Inspection types appear in sort_order after a "" none entry, and only active,
                // undeleted types are included.
                var types = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —") };
                foreach (DataRow dr in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({nameCol}, ename) AS tname FROM site_inspection_types WHERE is_active=1 AND is_deleted=0 ORDER BY sort_order").Rows)
                    types.Add(new KeyValuePair<string, string>(dr["code"]?.ToString()?.Trim() ?? "", dr["tname"]?.ToString()?.Trim() ?? ""));
                cmbInspType.ItemsSource = types;
                cmbInspType.DisplayMemberPath = "Value"; cmbInspType.SelectedValuePath = "Key";
                cmbInspType.SelectedIndex = 0;
            }
            catch { }

            // Result and status lists are built from fixed values, so they are filled even when
            // all the database lookups above fail.
            BuildResultCombo();
            BuildStatusCombo();
        }

        private void BuildResultCombo()
        {
            // The Keys are fixed English codes that are written to the result column and compared
            // elsewhere; UpdateDashboard counts the "Rejected" key. Only the Values change with
            // the language.
            var l = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("", _language == 0 ? "— بدون —" : "— None —"),
                new KeyValuePair<string, string>("Accepted", _language == 0 ? "مقبول" : "Accepted"),
                new KeyValuePair<string, string>("AcceptedWithNotes", _language == 0 ? "مقبول مع ملاحظات" : "Accepted With Notes"),
                new KeyValuePair<string, string>("Rejected", _language == 0 ? "مرفوض" : "Rejected"),
                new KeyValuePair<string, string>("Reinspect", _language == 0 ? "إعادة فحص" : "Reinspect"),
                new KeyValuePair<string, string>("UnderReview", _language == 0 ? "قيد المراجعة" : "Under Review")
            };
            cmbResult.ItemsSource = l;
            cmbResult.DisplayMemberPath = "Value"; cmbResult.SelectedValuePath = "Key";
            cmbResult.SelectedIndex = 0;
        }

        private void BuildStatusCombo()
        {
            // There is no blank entry, and "Open" is first, so new requests default to Open; the
            // dashboard counts that key.
            var l = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Open", _language == 0 ? "مفتوح" : "Open"),
                new KeyValuePair<string, string>("Closed", _language == 0 ? "مغلق" : "Closed"),
                new KeyValuePair<string, string>("Cancelled", _language == 0 ? "ملغي" : "Cancelled")
            };
            cmbStatus.ItemsSource = l;
            cmbStatus.DisplayMemberPath = "Value"; cmbStatus.SelectedValuePath = "Key";
            cmbStatus.SelectedIndex = 0;
        }

        private void BtnGenerate_Click(object sender, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Rebuilds the grid from the filter controls. The project key, From date and To date each
        /// add a condition only when set or parseable, and joins supply the display names.
        /// </summary>
        private void LoadData()
        {
            // Cleared before the try, so a failed query leaves an empty grid and an error status
            // rather than stale rows.
            _items.Clear();
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                string engCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string filterPrj = cmbFilterProject.SelectedValue?.ToString()?.Trim() ?? "";

                // Soft-deleted requests (is_deleted=1, set by BtnDelete) are always excluded.
                string w = "WHERE r.is_deleted=0";
                if (!string.IsNullOrEmpty(filterPrj)) w += $" AND LTRIM(RTRIM(r.project_code)) = N'{DatabaseHelper.SafeString(filterPrj)}'";
                // A date that does not parse drops that bound, so a blank From gives an open-ended
                // start. Valid dates are written as yyyy-MM-dd literals, which keeps the SQL
                // independent of the culture.
                if (DateTime.TryParse(dpFrom.Text, out DateTime df)) w += $" AND r.request_date >= '{df:yyyy-MM-dd}'";
                if (DateTime.TryParse(dpTo.Text, out DateTime dt)) w += $" AND r.request_date <= '{dt:yyyy-MM-dd}'";

                // LEFT JOINs keep requests whose project, engineer or type code has no match;
                // their names then come back null and are mapped to "".
                DataTable dtr = DatabaseHelper.ExecuteQuery($@"
SELECT r.*, ISNULL(p.{nameCol}, p.ename) AS prj_name,
       ISNULL(e.{engCol}, e.full_name_en) AS eng_name,
       ISNULL(t.{nameCol}, t.ename) AS type_name
FROM {TABLE_NAME} r
LEFT JOIN projects p ON LTRIM(RTRIM(r.project_code)) = LTRIM(RTRIM(p.code))
LEFT JOIN employees e ON LTRIM(RTRIM(r.engineer_code)) = LTRIM(RTRIM(e.emp_code))
LEFT JOIN site_inspection_types t ON LTRIM(RTRIM(r.inspection_type)) = LTRIM(RTRIM(t.code))
{w} ORDER BY r.request_date DESC, r.Id DESC");

                // Null text columns become "" because DBNull converts to an empty string. Date
                // columns are checked for DBNull so they stay null, and numeric columns default to
                // 0.
                foreach (DataRow dr in dtr.Rows)
                {
                    _items.Add(new InspectionRequestItem
                    {
                        DbId = Convert.ToInt32(dr["Id"]),
                        Code = dr["code"]?.ToString()?.Trim() ?? "",
                        RequestDate = dr["request_date"] == DBNull.Value ? null : Convert.ToDateTime(dr["request_date"]),
                        ProjectCode = dr["project_code"]?.ToString()?.Trim() ?? "",
                        ProjectName = dr["prj_name"]?.ToString()?.Trim() ?? "",
                        InspectionType = dr["inspection_type"]?.ToString()?.Trim() ?? "",
                        InspectionTypeName = dr["type_name"]?.ToString()?.Trim() ?? "",
                        ActivityCode = dr["activity_code"]?.ToString()?.Trim() ?? "",
                        ItemDesc = dr["item_desc"]?.ToString()?.Trim() ?? "",
                        Location = dr["location"]?.ToString()?.Trim() ?? "",
                        InspectionDateTime = dr["inspection_datetime"] == DBNull.Value ? null : Convert.ToDateTime(dr["inspection_datetime"]),
                        EngineerCode = dr["engineer_code"]?.ToString()?.Trim() ?? "",
                        EngineerName = dr["eng_name"]?.ToString()?.Trim() ?? "",
                        ConsultantName = dr["consultant_name"]?.ToString()?.Trim() ?? "",
                        Result = dr["result"]?.ToString()?.Trim() ?? "",
                        ResultDate = dr["result_date"] == DBNull.Value ? null : Convert.ToDateTime(dr["result_date"]),
                        ReinspectionNo = dr["reinspection_no"] != DBNull.Value ? Convert.ToInt32(dr["reinspection_no"]) : 0,
                        WaitingDays = dr["waiting_days"] != DBNull.Value ? Convert.ToInt32(dr["waiting_days"]) : 0,
                        Notes = dr["notes"]?.ToString()?.Trim() ?? "",
                        Status = dr["request_status"]?.ToString()?.Trim() ?? "Open"
                    });
                }

                // Counters are computed once, after every row has been added.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} طلب" : $"{_items.Count} requests";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Fills the five dashboard tiles from _items only, so they always describe the rows
        /// currently in the grid.
        /// </summary>
        private void UpdateDashboard()
        {
            txtCount.Text = _items.Count.ToString();
            txtOpen.Text = _items.Count(x => x.Status == "Open").ToString();
            txtRejected.Text = _items.Count(x => x.Result == "Rejected").ToString();
            // Average throws on an empty sequence, hence the count check. Math.Round rounds halves
            // to even, so waits of 2 and 3 days (2.5) show as 2.
            txtAvgWaiting.Text = _items.Count > 0 ? Math.Round(_items.Average(x => (double)x.WaitingDays)).ToString("F0") : "0";
            // Counts requests that have any reinspection, not the total number of reinspections.
            txtReinspection.Text = _items.Count(x => x.ReinspectionNo > 0).ToString();
        }

        #endregion

        #region Auto waiting days

        /// <summary>
        /// Parses trimmed text and returns 0 for null or invalid input instead of throwing; NumI
        /// below does the same for integers.
        /// </summary>
        private static decimal Num(string? t) => decimal.TryParse((t ?? "").Trim(), out decimal d) ? d : 0;
        private static int NumI(string? t) => int.TryParse((t ?? "").Trim(), out int d) ? d : 0;

        /// <summary>
        /// ⏳ أيام الانتظار = من تاريخ الطلب لغاية النتيجة (أو اليوم لو لسه مفتوح)
        /// </summary>
        private void Dates_Changed(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The handler can fire while InitializeComponent is still assigning the named
                // controls, so it exits while any of them is null.
                if (txtWaitingDays == null || dpRequestDate == null || dpResultDate == null) return;
                // Without a parseable request date there is nothing to count from, so the field
                // shows 0.
                if (!DateTime.TryParse(dpRequestDate.Text, out DateTime req)) { txtWaitingDays.Text = "0"; return; }
                DateTime till = DateTime.TryParse(dpResultDate.Text, out DateTime res) ? res.Date : DateTime.Today;
                // Times are dropped on both ends. A request on the 1st with no result date, viewed
                // on the 11th, gives 10. A result date earlier than the request date gives a
                // negative number, which is clamped to 0.
                int days = (int)(till.Date - req.Date).TotalDays;
                if (days < 0) days = 0;
                txtWaitingDays.Text = days.ToString();
            }
            catch { }
        }

        #endregion

        #region CRUD

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            bool isEdit = !string.IsNullOrEmpty(_editId);
            // A non-empty _editId means an update, so the edit permission is checked; otherwise
            // the add permission is checked.
            if (isEdit ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!isEdit)
            {
                string limitMsg;
                // The feature limit applies only to adding new requests, never to editing existing
                // ones.
                if (!FeatureGate.CanPerformAction(FEATURE, _language, out limitMsg)) { msgs.Show(limitMsg); return; }
            }

            try
            {
                string project = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                // A project is the only required field; every other field may be empty.
                if (string.IsNullOrEmpty(project)) { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }

                // Recomputes waiting days so the stored value always matches the dates, even if
                // the field was typed over.
                Dates_Changed(null!, null!);

                string iType = cmbInspType.SelectedValue?.ToString()?.Trim() ?? "";
                string engCode = cmbEngineer.SelectedValue?.ToString()?.Trim() ?? "";
                string result = cmbResult.SelectedValue?.ToString()?.Trim() ?? "";
                string status = cmbStatus.SelectedValue?.ToString()?.Trim() ?? "Open";
                // Unparseable reinspection or waiting numbers are saved as 0.
                int reinsp = NumI(txtReinspNo.Text);
                int waiting = NumI(txtWaitingDays.Text);

                string act = txtActivity.Text?.Trim() ?? "";
                string item = txtItemDesc.Text?.Trim() ?? "";
                string loc = txtLocation.Text?.Trim() ?? "";
                string consult = txtConsultant.Text?.Trim() ?? "";
                string notes = txtNotes.Text?.Trim() ?? "";

                // Each date becomes either a quoted yyyy-MM-dd literal or the bare keyword NULL,
                // which is why they are spliced in below without quotes. The inspection date keeps
                // only its date part.
                string reqDate = DateTime.TryParse(dpRequestDate.Text, out DateTime rd) ? $"'{rd:yyyy-MM-dd}'" : "NULL";
                string inspDate = DateTime.TryParse(dpInspectionDate.Text, out DateTime id) ? $"'{id:yyyy-MM-dd}'" : "NULL";
                string resDate = DateTime.TryParse(dpResultDate.Text, out DateTime rsd) ? $"'{rsd:yyyy-MM-dd}'" : "NULL";

                if (isEdit)
                {
                    // Rewrites every editable column of the row whose code equals _editId and
                    // stamps modified_by and modified_date. The code and creation fields stay
                    // untouched.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET request_date={reqDate}, project_code=N'{DatabaseHelper.SafeString(project)}',
                        inspection_type=N'{DatabaseHelper.SafeString(iType)}', activity_code=N'{DatabaseHelper.SafeString(act)}',
                        item_desc=N'{DatabaseHelper.SafeString(item)}', location=N'{DatabaseHelper.SafeString(loc)}', inspection_datetime={inspDate},
                        engineer_code=N'{DatabaseHelper.SafeString(engCode)}', consultant_name=N'{DatabaseHelper.SafeString(consult)}',
                        result=N'{DatabaseHelper.SafeString(result)}', result_date={resDate},
                        reinspection_no={reinsp}, request_status=N'{DatabaseHelper.SafeString(status)}',
                        waiting_days={waiting}, notes=N'{DatabaseHelper.SafeString(notes)}',
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    // 🔄 تتبع التعديل للمزامنة مع المقر الرئيسي
                    if (_syncService != null)
                    {
                        // The sync snapshot holds the values just saved and is passed as both the
                        // old and the new values. The dates are not part of it.
                        object oldV = new { code = _editId, project_code = project, inspection_type = iType, activity_code = act,
                            item_desc = item, location = loc, engineer_code = engCode, consultant_name = consult, result, reinspection_no = reinsp,
                            request_status = status, waiting_days = waiting, notes };
                        _syncService.TrackUpdate(TABLE_NAME, 0, oldV, oldV);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The INSERT template uses @code, which GenerateSequentialCode fills with the
                    // code it builds from the "IR-" prefix and 4. The returned code is shown to
                    // the user and tracked. The row also stores the company, the user (in both
                    // created_by and Iding) and the machine name in pc_nm.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "IR-", 4, $@"INSERT INTO {TABLE_NAME}
                        (code, request_date, project_code, inspection_type, activity_code, item_desc, location, inspection_datetime,
                         engineer_code, consultant_name, result, result_date, reinspection_no, request_status, waiting_days,
                         notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, {reqDate}, N'{DatabaseHelper.SafeString(project)}', N'{DatabaseHelper.SafeString(iType)}', N'{DatabaseHelper.SafeString(act)}', N'{DatabaseHelper.SafeString(item)}', N'{DatabaseHelper.SafeString(loc)}', {inspDate},
                         N'{DatabaseHelper.SafeString(engCode)}', N'{DatabaseHelper.SafeString(consult)}', N'{DatabaseHelper.SafeString(result)}', {resDate}, {reinsp}, N'{DatabaseHelper.SafeString(status)}', {waiting},
                         N'{DatabaseHelper.SafeString(notes)}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    // 🔄 تتبع الإدراج للمزامنة مع المقر الرئيسي
                    if (_syncService != null)
                    {
                        // Unlike the update snapshot, this one includes is_deleted = false.
                        var newV = new { code = newCode, project_code = project, inspection_type = iType, activity_code = act,
                            item_desc = item, location = loc, engineer_code = engCode, consultant_name = consult, result, reinspection_no = reinsp,
                            request_status = status, waiting_days = waiting, notes, is_deleted = false };
                        _syncService.TrackInsert(TABLE_NAME, 0, newV);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }

                // Reload first so the grid shows the saved row, then reset to insert mode;
                // reloading clears the items, so no selection is left to refill the form.
                LoadData();
                BtnNew_Click(null!, null!);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Puts the form in insert mode with default values. It is called from the constructor and
        /// after each save and delete, always with null arguments.
        /// </summary>
        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            // The project is left unselected so each new request needs an explicit project before
            // saving.
            cmbProject.SelectedIndex = -1;
            // Count guards cover lists whose database load failed and were never filled.
            if (cmbInspType.Items.Count > 0) cmbInspType.SelectedIndex = 0;
            if (cmbEngineer.Items.Count > 0) cmbEngineer.SelectedIndex = 0;
            if (cmbResult.Items.Count > 0) cmbResult.SelectedIndex = 0;
            if (cmbStatus.Items.Count > 0) cmbStatus.SelectedIndex = 0;
            txtActivity.Text = ""; txtItemDesc.Text = ""; txtLocation.Text = "";
            txtConsultant.Text = ""; txtNotes.Text = "";
            txtReinspNo.Text = "0"; txtWaitingDays.Text = "0";
            dpRequestDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            dpInspectionDate.Text = DateTime.Today.ToString("yyyy-MM-dd");
            // An empty result date makes waiting days count up to today.
            dpResultDate.Text = "";
            // Recomputes explicitly so the waiting field is correct even if the assignments above
            // did not change any text.
            Dates_Changed(null!, null!);
            cmbProject.Focus();
        }

        private void BtnAttach_Click(object sender, RoutedEventArgs e)
        {
            // Attachments are keyed by "Inspection" and the current request code, which is empty
            // while in insert mode.
            Windows.AttachmentsWindow.ShowFor(this, "Inspection", _editId, "", _language, _isDarkMode, "projects", FEATURE);
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing while no request is loaded into the form.
            if (_editId == "") return;
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف طلب الفحص؟" : "Delete this inspection request?")) return;
            try
            {
                // A soft delete: the row stays in the table with is_deleted=1, which LoadData
                // filters out.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                // 🔄 تتبع الحذف للمزامنة مع المقر الرئيسي
                if (_syncService != null)
                {
                    // The snapshot for a delete carries only the code and the deleted flag.
                    object oldV = new { code = _editId, is_deleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, 0, oldV, oldV);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null!, null!);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected row into the form and switches to edit mode by setting _editId to
        /// its code.
        /// </summary>
        private void DgData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the grid is cleared by LoadData, so no form change happens
            // then.
            if (dgData.SelectedItem is InspectionRequestItem item)
            {
                _editId = item.Code;
                txtCode.Text = item.Code;
                // SelectedValue is matched against each combo's Key. If the stored code is not in
                // the list (for example an engineer who is no longer active), nothing is selected.
                // A later save then writes an empty engineer or type code, or refuses because no
                // project is chosen.
                cmbProject.SelectedValue = item.ProjectCode;
                cmbInspType.SelectedValue = item.InspectionType;
                cmbEngineer.SelectedValue = item.EngineerCode;
                cmbResult.SelectedValue = item.Result;
                cmbStatus.SelectedValue = item.Status;
                txtActivity.Text = item.ActivityCode;
                txtItemDesc.Text = item.ItemDesc;
                txtLocation.Text = item.Location;
                txtConsultant.Text = item.ConsultantName;
                txtNotes.Text = item.Notes;
                txtReinspNo.Text = item.ReinspectionNo.ToString();

                // Setting these texts fires Dates_Changed through the handlers; missing dates
                // become empty text.
                dpRequestDate.Text = item.RequestDate?.ToString("yyyy-MM-dd") ?? "";
                dpInspectionDate.Text = item.InspectionDateTime?.ToString("yyyy-MM-dd") ?? "";
                dpResultDate.Text = item.ResultDate?.ToString("yyyy-MM-dd") ?? "";

                // The stored waiting_days is not loaded into the form; this recalculation from the
                // dates replaces it, so an open request shows days up to today.
                Dates_Changed(null!, null!);
            }
        }

        #endregion

        #region Print + Window Controls

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing an empty list is refused with a status message.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The report is driven by shared App globals. Header texts come from the page
                // title and the dashboard labels and values.
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{txtRecordsCount.Text} | {lblOpen.Text}: {txtOpen.Text} | {lblAvgWaiting.Text}: {txtAvgWaiting.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Resets the shared report globals before this report's nine columns are set, so
                // settings left by an earlier report do not carry over.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.doc_orin = "2";
                // Relative column widths for the nine printed columns; the item description is
                // widest at 7.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 3; App.rep_cols_w[3] = 5; App.rep_cols_w[4] = 3;
                App.rep_cols_w[5] = 7; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 4; App.rep_cols_w[8] = 3;
                App.rep_cols_w[9] = 2;

                // Column titles are read from the grid headers, so the printout uses the same
                // language ApplyLanguage set.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colProject.Header?.ToString() ?? "";
                App.rep_cols[4] = colType.Header?.ToString() ?? "";
                App.rep_cols[5] = colItem.Header?.ToString() ?? "";
                App.rep_cols[6] = colLocation.Header?.ToString() ?? "";
                App.rep_cols[7] = colEngineer.Header?.ToString() ?? "";
                App.rep_cols[8] = colResult.Header?.ToString() ?? "";
                App.rep_cols[9] = colWaiting.Header?.ToString() ?? "";

                // Every data array is reallocated, including columns this report does not use,
                // which discards data from earlier reports. Each has one slot more than there are
                // rows, and that last slot is left unset.
                int nr = _items.Count + 1;
                App.data1 = new string[nr]; App.data2 = new string[nr]; App.data3 = new string[nr]; App.data4 = new string[nr]; App.data5 = new string[nr];
                App.data6 = new string[nr]; App.data7 = new string[nr]; App.data8 = new string[nr]; App.data9 = new string[nr]; App.data10 = new string[nr];
                App.data11 = new string[nr]; App.data12 = new string[nr]; App.data13 = new string[nr]; App.data14 = new string[nr]; App.data15 = new string[nr];
                App.data16 = new string[nr]; App.data17 = new string[nr]; App.data18 = new string[nr]; App.data19 = new string[nr]; App.data20 = new string[nr];
                App.data21 = new string[nr]; App.data22 = new string[nr]; App.data23 = new string[nr]; App.data24 = new string[nr]; App.data25 = new string[nr];
                App.data26 = new string[nr];
                App.datasignature1 = new string[nr]; App.datasignature2 = new string[nr]; App.datasignature3 = new string[nr]; App.datasignature4 = new string[nr]; App.datasignature5 = new string[nr];
                App.datasignature6 = new string[nr]; App.datasignature7 = new string[nr]; App.datasignature8 = new string[nr]; App.datasignature9 = new string[nr]; App.datasignature10 = new string[nr];
                App.datasignature11 = new string[nr]; App.datasignature12 = new string[nr]; App.datasignature13 = new string[nr]; App.datasignature14 = new string[nr];
                App.datalast1 = new string[nr]; App.datalast2 = new string[nr]; App.datalast3 = new string[nr]; App.datalast4 = new string[nr]; App.datalast5 = new string[nr];
                App.datalast6 = new string[nr]; App.datalast7 = new string[nr]; App.datalast8 = new string[nr]; App.datalast9 = new string[nr]; App.datalast10 = new string[nr];
                App.datalast11 = new string[nr]; App.datalast12 = new string[nr]; App.datalast13 = new string[nr]; App.datalast14 = new string[nr];
                App.data_back_color = new System.Drawing.Color[nr]; App.data_Fore_color = new System.Drawing.Color[nr];

                // Row i fills columns 1 to 9 in the same order as the headers, using the display
                // texts for date and result.
                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code;
                    App.data2[i] = _items[i].DateDisplay;
                    App.data3[i] = _items[i].ProjectName;
                    App.data4[i] = _items[i].InspectionTypeName;
                    App.data5[i] = _items[i].ItemDesc;
                    App.data6[i] = _items[i].Location;
                    App.data7[i] = _items[i].EngineerName;
                    App.data8[i] = _items[i].ResultDisplay;
                    App.data9[i] = _items[i].WaitingDays.ToString();
                }

                App.ReportName = txtPageTitle.Text;
                // The first argument is passed to the preview as the literal "Store_code".
                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; its state and data stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object sender, RoutedEventArgs e) => Windows.ProjectsHelp.Show(this, "SiteInspectionRequestsPage", _language);
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside a desktop window, the window closes the page. Otherwise the page detaches
            // itself from a ContentControl parent, and with any other parent nothing happens.
            if (Window.GetWindow(this) is desktop dw) { dw.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        #endregion

        #region Theme

        /// <summary>
        /// A failing toast is ignored; the status text and the green or red indicator are updated
        /// either way.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Public for the IThemeable interface. It swaps the brushes stored under fixed keys in the
        /// page's own resources, so XAML that refers to these keys takes the new colors.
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
            // The form card's background is set directly as well as through the resource brushes.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Regenerates the grid rows so they repaint with the new row and text brushes.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a "#RRGGBB" string on every call; ColorConverter throws on text
        /// it cannot parse.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        #endregion

        #region Language

        /// <summary>
        /// Sets only captions, headers and the layout direction. It does not reload data or combos,
        /// so it matches the language used when those were built in the constructor.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic mirrors the entire page layout for right-to-left reading.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "طلبات الفحص والاعتماد";
                txtPageSubtitle.Text = "متابعة طلبات الفحص مع الاستشاري ونتائجها وأيام الانتظار";
                lblGridTitle.Text = "طلبات الفحص";
                txtStatus.Text = "جاهز";
                lblFilterProject.Text = "📁 المشروع:"; lblFrom.Text = "📅 من:"; lblTo.Text = "📅 إلى:"; txtGenerateBtn.Text = "تحميل";
                lblCode.Text = "🔢 الطلب:"; lblProject.Text = "📁 المشروع *:"; lblRequestDate.Text = "📅 تاريخ الطلب:";
                lblInspType.Text = "🔍 نوع الفحص:"; lblActivity.Text = "🧱 النشاط:"; lblItemDesc.Text = "📄 البند:";
                lblLocation.Text = "📍 الموقع:"; lblInspDate.Text = "🕐 موعد الفحص:"; lblEngineer.Text = "👨‍💼 المهندس:";
                lblConsultant.Text = "🏛️ الاستشاري:"; lblResult.Text = "✅ النتيجة:"; lblResultDate.Text = "📅 تاريخ النتيجة:";
                lblReinsp.Text = "🔁 إعادة:"; lblStatus.Text = "🚦 الحالة:"; lblWaiting.Text = "⏳ الانتظار:"; lblNotes.Text = "📝 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف"; txtAttachBtn.Text = "مرفقات";
                lblCount.Text = "عدد الطلبات"; lblOpen.Text = "مفتوحة"; lblRejected.Text = "مرفوضة";
                lblAvgWaiting.Text = "متوسط الانتظار"; lblReinspection.Text = "إعادة فحص";
                // These headers are also used as the printed column titles in BtnPrint_Click.
                colCode.Header = "الطلب"; colDate.Header = "تاريخ الطلب"; colProject.Header = "المشروع"; colType.Header = "نوع الفحص";
                colItem.Header = "البند"; colLocation.Header = "الموقع"; colEngineer.Header = "المهندس"; colResult.Header = "النتيجة";
                colWaiting.Header = "أيام الانتظار"; colStatus.Header = "الحالة";
                txtHint.Text = "💡 كل يوم انتظار في اعتماد الفحص هو يوم تأخير في المشروع — تابع الطلبات المفتوحة أولاً";
            }
            else
            {
                // Any language value other than 0 falls here, so English is the default.
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Inspection Requests";
                txtPageSubtitle.Text = "Track consultant inspection requests, results and waiting days";
                lblGridTitle.Text = "Inspection Requests";
                txtStatus.Text = "Ready";
                lblFilterProject.Text = "📁 Project:"; lblFrom.Text = "📅 From:"; lblTo.Text = "📅 To:"; txtGenerateBtn.Text = "Load";
                lblCode.Text = "🔢 Request:"; lblProject.Text = "📁 Project *:"; lblRequestDate.Text = "📅 Request Date:";
                lblInspType.Text = "🔍 Inspection Type:"; lblActivity.Text = "🧱 Activity:"; lblItemDesc.Text = "📄 Item:";
                lblLocation.Text = "📍 Location:"; lblInspDate.Text = "🕐 Inspection Date:"; lblEngineer.Text = "👨‍💼 Engineer:";
                lblConsultant.Text = "🏛️ Consultant:"; lblResult.Text = "✅ Result:"; lblResultDate.Text = "📅 Result Date:";
                lblReinsp.Text = "🔁 Re-insp:"; lblStatus.Text = "🚦 Status:"; lblWaiting.Text = "⏳ Waiting:"; lblNotes.Text = "📝 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete"; txtAttachBtn.Text = "Attachments";
                lblCount.Text = "Requests"; lblOpen.Text = "Open"; lblRejected.Text = "Rejected";
                lblAvgWaiting.Text = "Avg Waiting"; lblReinspection.Text = "Re-inspections";
                colCode.Header = "Request"; colDate.Header = "Request Date"; colProject.Header = "Project"; colType.Header = "Inspection Type";
                colItem.Header = "Item"; colLocation.Header = "Location"; colEngineer.Header = "Engineer"; colResult.Header = "Result";
                colWaiting.Header = "Waiting Days"; colStatus.Header = "Status";
                txtHint.Text = "💡 Every waiting day on an inspection approval is a delay day on the project — chase open requests first";
            }
        }

        #endregion
    }
}
