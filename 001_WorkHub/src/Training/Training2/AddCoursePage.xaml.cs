/*
 * Adds or edits one row of the training_courses table from a WPF form. The constructor checks
 * permissions, fills the lookup and status combos, and loads the existing row when it is given a
 * course code. Saving builds INSERT or UPDATE text by string interpolation, using quote-doubling
 * helpers for user text. When a SyncService is available, it then reports the change with old and
 * new values. Date and time handlers recompute total hours, language index 0 selects Arabic with
 * right-to-left layout, and the theme swaps keyed brushes in the control's resources.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Training.Training2
{
    public partial class AddCoursePage : UserControl, IThemeable
    {
        /// <summary>
        /// Language index read once from App at construction; 0 means Arabic for every label,
        /// placeholder and message, and any other value gives English.
        /// </summary>
        private readonly int    _language;
        private          bool   _isDarkMode;
        /// <summary>
        /// Edit mode and its course code come from the constructor argument; Save + New and Clear
        /// reset both, so the next save inserts a fresh row instead of updating.
        /// </summary>
        private          bool   _isEditMode;
        private          string _editCourseCode = "";
        /// <summary>
        /// Stays null when the connection string is empty or construction throws; every tracking
        /// step checks for null, so saves still run without change tracking.
        /// </summary>
        private readonly SyncService _syncService;

        /// <summary>
        /// An empty code opens the form in add mode; a non-empty code opens it in edit mode for
        /// that course.
        /// </summary>
        public AddCoursePage(string editCourseCode = "")
        {
            InitializeComponent();
            _language     = App.Language;
            _isDarkMode   = App.IsDarkMode;
            _isEditMode   = !string.IsNullOrEmpty(editCourseCode);
            _editCourseCode = editCourseCode;
    
            // Edit mode needs edit rights and add mode needs add rights; on denial the constructor
            // returns before loading anything, leaving the controls unpopulated.
            if (_isEditMode ? !PermissionGate.CanEdit("training") : !PermissionGate.CanAdd("training")) { PermissionGate.DenyAndClose(this, null); return; }
            // Button rules are applied on Loaded, after the visual tree and its buttons exist.
            Loaded += (s,e) => PermissionGate.ApplyToButtons(this, "training");
            // ✅ فقط تهيئة SyncService
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }

            // Both pickers start at the current moment as text; a loaded record overwrites them
            // only when its dates are not null.
            dpStart.Text = Convert.ToString(DateTime.Now);
            dpEnd.Text   = Convert.ToString(DateTime.Now);
            // ApplyLanguage reads _isEditMode for the title and button text, so it runs after edit
            // mode is set.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Lookups and statuses must be loaded before LoadRecord, which selects entries in
            // these combos by value and by tag.
            LoadLookups();
            LoadStatusCombo();

            if (_isEditMode) LoadRecord();
        }

        // ✅ توليد الكود رقمياً تلقائياً
        private string GenerateNextCourseCode()
        {
            // Takes the largest numeric course_code, treating non-numeric codes as 0, and adds
            // one. For codes "7", "12" and "A3" the maximum is 12, giving "13". An empty table
            // gives 0 through ISNULL, so "1". Any exception also falls back to "1".
            try
            {
                DataTable dtMax = DatabaseHelper.ExecuteQuery(
                   @"SELECT ISNULL(MAX(CAST(
                        CASE WHEN ISNUMERIC(course_code) = 1 THEN course_code ELSE '0' END 
                        AS INT)), 0) AS max_code 
                    FROM training_courses 
                    ");
                if (dtMax.Rows.Count > 0)
                {
                    int max = Convert.ToInt32(dtMax.Rows[0]["max_code"]) + 1;
                    return max.ToString();
                }
            }
            catch { }
            return "1";
        }

        #region Load
        /// <summary>
        /// Chooses the Arabic or English name column by language and loads the four lookup tables
        /// with the same code/name shape, keeping only active rows sorted by name.
        /// </summary>
        private void LoadLookups()
        {
            string nm = _language == 0 ? "aname" : "ename";
            int    cid = App.CompanyId;

            LoadCombo(cmbCategory,
                $"SELECT code, {nm} as nm " +
                $"FROM training_categories WHERE is_active=1 ORDER BY {nm}",
                _language == 0 ? "— اختر التصنيف —" : "— Select Category —");

            LoadCombo(cmbType,
                $"SELECT code, {nm} as nm " +
                $"FROM training_types WHERE is_active=1 ORDER BY {nm}",
                _language == 0 ? "— اختر النوع —" : "— Select Type —");

            LoadCombo(cmbProvider,
                $"SELECT code, {nm} as nm " +
                $"FROM training_providers WHERE is_active=1 ORDER BY {nm}",
                _language == 0 ? "— اختر المزوّد —" : "— Select Provider —");

            LoadCombo(cmbVenue,
                $"SELECT code, {nm} as nm " +
                $"FROM training_venues WHERE is_active=1 ORDER BY {nm}",
                _language == 0 ? "— اختر المكان —" : "— Select Venue —");
        }

        /// <summary>
        /// The first entry is a placeholder with an empty Code, so an untouched combo yields "" as
        /// its SelectedValue; SaveRecord turns that into SQL NULL through CodeOrNull.
        /// </summary>
        private static void LoadCombo(ComboBox cmb, string sql, string defaultText)
        {
            try
            {
                DataTable dt = DatabaseHelper.ExecuteQuery(sql);
                // Null code or name cells become empty strings, so every entry has string
                // properties.
                var items    = new List<object> { new LookupOption { Code = "", Name = defaultText } };
                foreach (DataRow r in dt.Rows)
                    items.Add(new LookupOption
                    {
                        Code = r["code"]?.ToString() ?? "",
                        Name = r["nm"]?.ToString()   ?? ""
                    });
                // The paths match LookupOption's properties; SetComboVal depends on Code being the
                // selected-value path to select by id string.
                cmb.DisplayMemberPath = "Name";
                cmb.SelectedValuePath = "Code";
                cmb.ItemsSource       = items;
                cmb.SelectedIndex     = 0;
            }
            catch
            {
                // On any load failure the combo gets a single dash entry with an empty code, so
                // saving stores NULL for it.
                cmb.ItemsSource   = new[] { new LookupOption { Code = "", Name = "—" } };
                cmb.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Each item shows localized text, while its Tag holds the value stored in the database;
        /// LoadRecord matches on Tag and SaveRecord reads Tag. Index 0, Planned, is the default.
        /// </summary>
        private void LoadStatusCombo()
        {
            cmbStatus.Items.Clear();
            cmbStatus.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "مخطط"    : "Planned",
                Tag     = "Planned"
            });
            cmbStatus.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "جاري"    : "In Progress",
                Tag     = "InProgress"
            });
            cmbStatus.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "مكتمل"   : "Completed",
                Tag     = "Completed"
            });
            cmbStatus.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "ملغي"    : "Cancelled",
                Tag     = "Cancelled"
            });
            cmbStatus.SelectedIndex = 0;
        }

        /// <summary>
        /// Reads the course by code with single quotes doubled; if no row matches, it returns
        /// quietly and the form keeps its defaults.
        /// </summary>
        private void LoadRecord()
        {
            try
            {
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $@"SELECT * FROM training_courses WHERE course_code=N'{_editCourseCode.Replace("'", "''")}'  ");
                if (dt.Rows.Count == 0) return;

                DataRow r = dt.Rows[0];
                txtCode.Text  = r["course_code"]?.ToString() ?? "";
                // In edit mode the code identifies the row being updated, so it cannot be changed.
                txtCode.IsReadOnly = true; // لا يمكن تغيير الكود في وضع التعديل
                txtAName.Text = r["aname"]?.ToString()       ?? "";
                txtEName.Text = r["ename"]?.ToString()       ?? "";

                // Null or empty ids skip selection, leaving the placeholder chosen.
                SetComboVal(cmbCategory,  r["category_id"]);
                SetComboVal(cmbType,      r["type_id"]);
                SetComboVal(cmbProvider,  r["provider_id"]);
                SetComboVal(cmbVenue,     r["venue_id"]);

                txtTrainer.Text = r["trainer_name"]?.ToString() ?? "";

                // Null dates leave the pickers at the time set in the constructor.
                if (r["start_date"] != DBNull.Value)
                    dpStart.SelectedDate = Convert.ToDateTime(r["start_date"]);
                if (r["end_date"]   != DBNull.Value)
                    dpEnd.SelectedDate   = Convert.ToDateTime(r["end_date"]);

                
                txtStartTime.Text = r["start_time"]?.ToString() ?? "";
                txtEndTime.Text = r["end_time"]?.ToString() ?? "";
                // Decimals are shown with fixed places: total hours 12.34 shows "12.3", and a cost
                // of 7.5 shows "7.50".
                txtHours.Text = r["total_hours"] == DBNull.Value ? ""
                    : Convert.ToDecimal(r["total_hours"]).ToString("F1");
                txtMax.Text = r["max_participants"] == DBNull.Value ? ""
                    : r["max_participants"].ToString();
                txtCostPer.Text = r["cost_per_person"] == DBNull.Value ? ""
                    : Convert.ToDecimal(r["cost_per_person"]).ToString("F2");
                txtTotalCost.Text = r["total_cost"] == DBNull.Value ? ""
                    : Convert.ToDecimal(r["total_cost"]).ToString("F2");

                // The currency is matched against each item's displayed Content text; if nothing
                // matches, the current selection stays.
                string cur = r["currency_code"]?.ToString() ?? "QAR";
                for (int i = 0; i < cmbCurrency.Items.Count; i++)
                    if ((cmbCurrency.Items[i] as System.Windows.Controls.ComboBoxItem)?.Content?.ToString() == cur)
                    { cmbCurrency.SelectedIndex = i; break; }

                txtDesc.Text       = r["description"]?.ToString()       ?? "";
                txtObjectives.Text = r["objectives"]?.ToString()        ?? "";
                txtPrereq.Text     = r["prerequisites"]?.ToString()     ?? "";
                txtNotes.Text      = r["notes"]?.ToString()             ?? "";
                chkCert.IsChecked  = r["certification_provided"] != DBNull.Value
                                      && Convert.ToBoolean(r["certification_provided"]);

                // Status is matched on Tag; an unknown value leaves Planned, index 0, selected.
                string st = r["status"]?.ToString() ?? "Planned";
                for (int i = 0; i < cmbStatus.Items.Count; i++)
                    if ((cmbStatus.Items[i] as ComboBoxItem)?.Tag?.ToString() == st)
                    { cmbStatus.SelectedIndex = i; break; }

                // ApplyLanguage has already run, so the title and save button are set again to
                // their edit wording here.
                txtPageTitle.Text = _language == 0
                    ? "تعديل الدورة التدريبية"
                    : "Edit Training Course";
                txtSaveBtn.Text = _language == 0 ? "تحديث" : "Update";
                UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Record loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Selects by the string form of the id; DBNull and empty values return without touching
        /// the combo.
        /// </summary>
        private static void SetComboVal(ComboBox cmb, object val)
        {
            if (val != DBNull.Value)
            {
                string? idStr = val?.ToString() ?? "";
                if (!string.IsNullOrEmpty(idStr))
                    cmb.SelectedValue = idStr;
            }
        }
        #endregion

        #region Save
        private void BtnSave_Click(object sender, RoutedEventArgs e)   => SaveRecord(false);
        private void BtnSaveNew_Click(object sender, RoutedEventArgs e) => SaveRecord(true);

        /// <summary>
        /// Shared by Save and Save + New; addNew decides whether the form is cleared for another
        /// entry or the window closes.
        /// </summary>
        private void SaveRecord(bool addNew)
        {
            try
            {
                string aname = txtAName.Text?.Trim() ?? "";
                string ename = txtEName.Text?.Trim() ?? "";
                // At least one of the two names is required; blank input only sets a red status
                // message.
                if (string.IsNullOrEmpty(aname) && string.IsNullOrEmpty(ename))
                {
                    UpdateStatus(_language == 0 ? "أدخل اسم الدورة" : "Enter course name", false);
                    return;
                }

                // The placeholder or an empty list yields ""; "as string" also yields "" for any
                // non-string value.
                string catId    = (cmbCategory.SelectedValue as string) ?? "";
                string typeId   = (cmbType.SelectedValue     as string) ?? "";
                string provId   = (cmbProvider.SelectedValue as string) ?? "";
                string venId    = (cmbVenue.SelectedValue    as string) ?? "";
                // Status comes from the item Tag and currency from the displayed Content, with
                // Planned and QAR used when nothing is selected.
                string status   = (cmbStatus.SelectedItem is ComboBoxItem si ? si.Tag?.ToString() : null) ?? "Planned";
                string currency = (cmbCurrency.SelectedItem is ComboBoxItem ci ? ci.Content?.ToString() : null) ?? "QAR";

                // ✅ بناء SQL من DatePickerControl
                string startDate = DateTime.TryParse(dpStart.Text?.Trim(), out DateTime sd)
                    ? $"'{sd:yyyy-MM-dd}'" : "NULL";

                // Dates become quoted yyyy-MM-dd SQL literals, or the bare word NULL when the text
                // does not parse.
                string endDate = DateTime.TryParse(dpEnd.Text?.Trim(), out DateTime ed)
                    ? $"'{ed:yyyy-MM-dd}'" : "NULL";

                // TryParse only validates the time; the trimmed text itself is inserted, so "9:30"
                // becomes '9:30'.
                string stime = TimeSpan.TryParse(txtStartTime.Text?.Trim(), out TimeSpan st)
                    ? $"'{txtStartTime.Text.Trim()}'" : "NULL";

                string etime = TimeSpan.TryParse(txtEndTime.Text?.Trim(), out TimeSpan et)
                    ? $"'{txtEndTime.Text.Trim()}'" : "NULL";

                // A failed parse leaves 0, so blank number fields are saved as 0 rather than NULL.
                decimal.TryParse(txtHours.Text,    out decimal hours);
                int.TryParse(txtMax.Text,          out int maxPart);
                decimal.TryParse(txtCostPer.Text,  out decimal costPer);
                decimal.TryParse(txtTotalCost.Text, out decimal totalCost);
                bool cert = chkCert.IsChecked == true;

                // The update branch needs a non-empty course code; otherwise execution falls
                // through to the insert branch.
                if (_isEditMode && !string.IsNullOrEmpty(_editCourseCode))
                {
                    int recId = 0;
                    var oldData = new Dictionary<string, object?>();
                    // The old row is only read when tracking is active; recId stays 0 if the row
                    // has disappeared.
                    if (_syncService != null)
                    {
                        DataTable dtOld = DatabaseHelper.ExecuteQuery(
                            $@"SELECT * FROM training_courses WHERE course_code=N'{_editCourseCode.Replace("'", "''")}'  ");
                        if (dtOld.Rows.Count > 0)
                        {
                            recId = Convert.ToInt32(dtOld.Rows[0]["Id"]);
                            foreach (DataColumn c in dtOld.Columns)
                                oldData[c.ColumnName] = dtOld.Rows[0][c] == DBNull.Value ? null : dtOld.Rows[0][c];
                        }
                    }
                    // Free-text fields pass through EscapeText and lookup ids through CodeOrNull;
                    // the row is matched by the original course code.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE training_courses SET
                            aname=N'{EscapeText(txtAName)}', ename=N'{EscapeText(txtEName)}',
                            category_id={CodeOrNull(catId)} ,   type_id={CodeOrNull(typeId)} ,
                            provider_id={CodeOrNull(provId)}, venue_id={CodeOrNull(venId)},
                            trainer_name=N'{EscapeText(txtTrainer)}',
                            start_date={startDate}, end_date={endDate},
                            start_time={stime}, end_time={etime},
                            total_hours={hours}, max_participants={maxPart},
                            cost_per_person={costPer}, total_cost={totalCost},
                            currency_code=N'{currency}',
                            description=N'{EscapeText(txtDesc)}', objectives=N'{EscapeText(txtObjectives)}',
                            prerequisites=N'{EscapeText(txtPrereq)}', certification_provided={(cert ? 1:0)},
                            status=N'{status}', notes=N'{EscapeText(txtNotes)}',
                            modified_by={App.UserCode}, modified_date=GETDATE(),
                            Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE course_code=N'{_editCourseCode.Replace("'", "''")}'  ");

                    if (_syncService != null)
                    {
                        // The new values are an anonymous object whose names differ from the
                        // column names; the date and time entries hold the SQL literal strings
                        // built above, such as NULL or a quoted value.
                        var newData = new { Code = _editCourseCode,  AName = txtAName.Text, EName = txtEName.Text, catId, typeId, provId, venId,  Trainer = txtTrainer.Text,  startDate,   endDate,  stime,  etime,  hours,  maxPart, costPer, totalCost, currency,  Description = txtDesc.Text, Objectives = txtObjectives.Text, Prerequisites = txtPrereq.Text,  cert, status,  Notes = txtNotes.Text };
                        _syncService.TrackUpdate("training_courses", recId, oldData, newData);
                    }
                    UpdateStatus(_language == 0 ? "تم التحديث بنجاح" : "Updated successfully", true);
                }
                else
                {
                    // ✅ توليد الكود من SQL الخارجي
                    string newCode = GenerateNextCourseCode();

                    // The insert uses the newly generated code and stamps the row with company,
                    // creator and machine name from App and the environment.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO training_courses
                            (course_code, aname, ename, category_id, type_id, provider_id, venue_id,
                             trainer_name, start_date, end_date, start_time, end_time,
                             total_hours, max_participants, cost_per_person, total_cost, currency_code,
                             description, objectives, prerequisites, certification_provided,
                             status, notes, company_id, created_by, Iding, pc_nm)
                        VALUES
                            (N'{newCode}', N'{EscapeText(txtAName)}', N'{EscapeText(txtEName)}',
                             {CodeOrNull(catId)}, {CodeOrNull(typeId)}, {CodeOrNull(provId)}, {CodeOrNull(venId)},
                             N'{EscapeText(txtTrainer)}', {startDate}, {endDate}, {stime}, {etime},
                             {hours}, {maxPart}, {costPer}, {totalCost}, N'{currency}',
                             N'{EscapeText(txtDesc)}', N'{EscapeText(txtObjectives)}', N'{EscapeText(txtPrereq)}',
                             {(cert ? 1:0)}, N'{status}', N'{EscapeText(txtNotes)}',
                             {App.CompanyId}, {App.UserCode}, {App.UserCode}, N'{Environment.MachineName}')");

                    if (_syncService != null)
                    {
                        // The new row's id is taken as the largest Id in the table, read right
                        // after the insert.
                        int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM training_courses");
                        var newData = new { Code = newCode,  AName = txtAName.Text, EName = txtEName.Text, catId, typeId, provId, venId,  Trainer = txtTrainer.Text,   startDate,   endDate,  stime,  etime,  hours,  maxPart, costPer, totalCost, currency,  Description = txtDesc.Text, Objectives = txtObjectives.Text, Prerequisites = txtPrereq.Text,  cert, status,  Notes = txtNotes.Text };
                        _syncService.TrackInsert("training_courses", newId, newData);
                    }
                    UpdateStatus(_language == 0
                        ? $"تم الحفظ (كود: {newCode})"
                        : $"Saved (Code: {newCode})", true);
                }

                // Save + New resets to add mode and clears the form; plain Save closes the page.
                if (addNew) { _isEditMode = false; _editCourseCode = ""; ClearForm(); }
                else CloseCurrentWindow();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Empties the text boxes and sets every combo back to index 0, which is the placeholder,
        /// Planned or the first currency. The date pickers and the time boxes keep their values.
        /// </summary>
        private void ClearForm()
        {
            foreach (var t in new[]
                { txtCode, txtAName, txtEName, txtTrainer,
                  txtHours, txtMax, txtCostPer, txtTotalCost,
                  txtDesc, txtObjectives, txtPrereq, txtNotes })
                t.Text = "";
            // The code stays read-only because new codes are generated at save time.
            txtCode.IsReadOnly    = true;
            cmbCategory.SelectedIndex = 0;
            cmbType.SelectedIndex     = 0;
            cmbProvider.SelectedIndex = 0;
            cmbVenue.SelectedIndex    = 0;
            cmbStatus.SelectedIndex   = 0;
            cmbCurrency.SelectedIndex = 0;
            chkCert.IsChecked         = false;
            txtPageTitle.Text = _language == 0 ? "إضافة دورة تدريبية" : "Add Training Course";
            txtSaveBtn.Text   = _language == 0 ? "حفظ" : "Save";
        }
        /// <summary>
        /// Total hours are the daily span multiplied by the inclusive day count. For 09:00 to 13:30
        /// (4.5 h) over a start and end date three days apart, that is 4 days, giving "18.0". An
        /// end date before the start date counts as one day. Invalid times, or an end time not
        /// after the start time, clear the field, as does any date parse exception.
        /// </summary>
        private void AutoCalcHours()
        {
            try
            {
                if (!TimeSpan.TryParse(txtStartTime.Text?.Trim(), out TimeSpan s) ||
                    !TimeSpan.TryParse(txtEndTime.Text?.Trim(),   out TimeSpan e) || e <= s)
                { txtHours.Text = ""; return; }

                double hrs  = (e - s).TotalHours;
                int    days = 1;
                if (Convert.ToDateTime(dpEnd.Text) >= Convert.ToDateTime(dpStart.Text))
                    days = (Convert.ToDateTime(dpEnd.Text) - Convert.ToDateTime(dpStart.Text)).Days + 1;

                txtHours.Text = (hrs * days).ToString("F1");
            }
            catch { txtHours.Text = ""; }
        }

        /// <summary>
        /// Clear also leaves edit mode, so the next save inserts a new course.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e) { _isEditMode = false; _editCourseCode = ""; ClearForm(); }
        #endregion

        #region Nav / Win
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
            => new AddCourseHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();
        /// <summary>
        /// Minimize only collapses this control; the hosting window stays open.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e)    => CloseCurrentWindow();

        /// <summary>
        /// Uses the desktop host's page close when present, otherwise closes the window, and as a
        /// last resort detaches the control from a parent ContentControl.
        /// </summary>
        private void CloseCurrentWindow()
        {
            var w = Window.GetWindow(this);
            if (w is desktop d) d.CloseCurrentPage();
            else if (w != null) w.Close();
            else if (Parent is ContentControl cc) cc.Content = null;
        }
        #endregion

        #region Status
        /// <summary>
        /// A failing toast is ignored so the inline status text and the green or red indicator
        /// still update.
        /// </summary>
        private void UpdateStatus(string msg, bool isSuccess)
        {
            try { Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text        = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(
                isSuccess ? "#22C55E" : "#EF4444"));
        }
        #endregion

        #region Theme
        /// <summary>
        /// Swaps the page background and the five keyed brushes in this control's Resources between
        /// the dark and light palettes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"]  = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"]  = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"]          = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"]  = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"]  = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"]          = ToBrush("#E2E8F0");
            }
        }
        private static SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        #endregion

        #region Language
        /// <summary>
        /// Language 0 switches the whole control to right-to-left and Arabic text; the title and
        /// save button also depend on the edit mode.
        /// </summary>
        private void ApplyLanguage()
        {
            bool isArabic = _language == 0;
            FlowDirection = isArabic ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text    = isArabic
                ? (_isEditMode ? "تعديل الدورة التدريبية" : "إضافة دورة تدريبية")
                : (_isEditMode ? "Edit Training Course"   : "Add Training Course");
            txtPageSubtitle.Text = isArabic ? "تسجيل بيانات الدورة" : "Register course details";

            lblSec1.Text      = isArabic ? "المعلومات الأساسية" : "Basic Information";
            lblSec2.Text      = isArabic ? "المزوّد والمدرب"   : "Provider & Trainer";
            lblSec3.Text      = isArabic ? "الجدول الزمني"     : "Schedule";
            lblSec4.Text      = isArabic ? "السعة والتكلفة"   : "Capacity & Cost";
            lblSec5.Text      = isArabic ? "التفاصيل"         : "Details";

            lblCode.Text        = isArabic ? "كود الدورة (تلقائي)" : "Course Code (Auto)";
            lblAName.Text       = isArabic ? "الاسم بالعربي"     : "Arabic Name";
            lblEName.Text       = isArabic ? "الاسم بالإنجليزي"  : "English Name";
            lblCategory.Text    = isArabic ? "التصنيف"           : "Category";
            lblType.Text        = isArabic ? "نوع التدريب"       : "Training Type";
            lblStatus.Text      = isArabic ? "الحالة"             : "Status";
            lblProvider.Text    = isArabic ? "المزوّد"           : "Provider";
            lblVenue.Text       = isArabic ? "المكان"             : "Venue";
            lblTrainer.Text     = isArabic ? "اسم المدرب"        : "Trainer Name";
            lblStartDate.Text   = isArabic ? "تاريخ البداية"    : "Start Date";
            lblEndDate.Text     = isArabic ? "تاريخ النهاية"    : "End Date";
            lblStartTime.Text   = isArabic ? "وقت البداية"       : "Start Time";
            lblEndTime.Text     = isArabic ? "وقت النهاية"       : "End Time";
            lblHours.Text       = isArabic ? "إجمالي الساعات"   : "Total Hours";
            lblMax.Text         = isArabic ? "الحد الأقصى"      : "Max Participants";
            lblCostPer.Text     = isArabic ? "تكلفة الفرد"      : "Cost/Person";
            lblTotalCost.Text   = isArabic ? "التكلفة الكلية"   : "Total Cost";
            lblCurrency.Text    = isArabic ? "العملة"             : "Currency";
            lblDesc.Text        = isArabic ? "الوصف"             : "Description";
            lblObjectives.Text  = isArabic ? "الأهداف"          : "Objectives";
            lblPrereq.Text      = isArabic ? "المتطلبات المسبقة": "Prerequisites";
            lblCert.Text        = isArabic ? "تمنح شهادة 📜"    : "Provides Certificate 📜";
            lblNotes.Text       = isArabic ? "ملاحظات"           : "Notes";

            // The save button reads Update in edit mode and Save otherwise; Save + New and Clear
            // have fixed text.
            txtSaveBtn.Text    = isArabic ? (_isEditMode ? "تحديث" : "حفظ") : (_isEditMode ? "Update" : "Save");
            txtSaveNewBtn.Text = isArabic ? "حفظ + جديد" : "Save + New";
            txtClearBtn.Text   = isArabic ? "مسح"        : "Clear";
            txtStatus.Text     = isArabic ? "جاهز"        : "Ready";
        }
        #endregion

        // Auto-calc total hours when date changes
        private void dpStart_EnterPressed(object sender, EventArgs e) => AutoCalcHours();
        /// <summary>
        /// Every date and time handler sends its event to AutoCalcHours, so hours are recomputed
        /// after any schedule edit.
        /// </summary>
        private void dpStart_DateChanged(object sender, DateTime e)   => AutoCalcHours();
        private void dpEnd_EnterPressed(object sender, EventArgs e)   => AutoCalcHours();
        private void dpEnd_DateChanged(object sender, DateTime e)     => AutoCalcHours();

        // Auto-calc when time changes
        private void txtStartTime_TimeChanged(object sender, TimeSpan e)    => AutoCalcHours();
        /// <summary>
        /// Pressing Enter in a time box recomputes hours just as a changed time does.
        /// </summary>
        private void txtStartTime_EnterPressed(object sender, EventArgs e)  => AutoCalcHours();

        /// <summary>
        /// End-time changes feed the same calculation as start-time changes.
        /// </summary>
        private void txtEndTime_TimeChanged(object sender, TimeSpan e)  => AutoCalcHours();
        private void txtEndTime_EnterPressed(object sender, EventArgs e)   => AutoCalcHours();

        /// <summary>
        /// EscapeText trims the box text and doubles single quotes, with null text giving "".
        /// CodeOrNull gives the bare word NULL for "" and otherwise a quoted literal, for example
        /// "5" becomes N'5'.
        /// </summary>
        internal static string EscapeText(TextBox t) => t.Text?.Trim().Replace("'", "''") ?? "";
        internal static string CodeOrNull(string code) => string.IsNullOrEmpty(code) ? "NULL" : $"N'{code.Replace("'", "''")}'";


    }
}
