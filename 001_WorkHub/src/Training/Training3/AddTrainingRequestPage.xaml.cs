/*
 * A WPF form for creating or editing one row of training_requests, filled from combos, a popup
 * employee search and free-text boxes. The constructor checks add or edit permission, applies
 * language and theme, fills the pickers, and then either loads the row named by editCode or
 * proposes the next TR- code. Save builds UPDATE or INSERT text inline, doubling single quotes
 * through EscapeText and SqlValue. If a sync service exists, Save then reports the change to it.
 * After a successful insert the page switches to edit mode on the new code, so a later Save
 * updates that row instead of adding another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Models;
using Work_Hub.Services;

namespace Work_Hub.Training.Training3
{
    public partial class AddTrainingRequestPage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects Arabic text, Arabic name columns and right-to-left layout; any
        /// other value selects English.
        /// </summary>
        private readonly int    _language;
        private          bool   _isDarkMode;
        /// <summary>
        /// Chooses UPDATE or INSERT in Save and sets the page title. It becomes true after a
        /// successful insert and false again in ClearForm.
        /// </summary>
        private          bool   _isEditMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws, and each sync call checks
        /// for null first.
        /// </summary>
        private readonly SyncService? _syncService;

        /// <summary>
        /// The request_code that the UPDATE targets and that LoadRecord reads. The UPDATE's WHERE
        /// uses this value rather than txtReqCode, and request_code is not in its SET list, so
        /// editing the code box in edit mode does not rename the row.
        /// </summary>
        private string _editCode    = "";
        /// <summary>
        /// The chosen employee's emp_code, which Save writes into the emp_id column. Empty means no
        /// employee, and Save rejects that.
        /// </summary>
        private string _selectedEmpId = "";

        /// <summary>
        /// A null, empty or whitespace-only editCode opens the page in add mode.
        /// </summary>
        public AddTrainingRequestPage(string editCode = "")
        {
            InitializeComponent();
            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;
            _editCode   = editCode?.Trim() ?? "";
            _isEditMode = !string.IsNullOrEmpty(_editCode);

            // 🔐 إضافة/تعديل
            if (!(_isEditMode ? PermissionGate.CanEdit("training") : PermissionGate.CanAdd("training")))
            {
                // On denial the constructor returns here, so the sync service, texts, theme and
                // pickers are never set up.
                PermissionGate.DenyAndClose(this, null); return;
            }
            // Runs on every Loaded event, applying the training permissions to the page's buttons.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "training");

            // Any failure while creating the sync service is swallowed, and the page then saves
            // without sync tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Must run before LoadRecord, which selects combo items by code and looks up employee
            // display names in _empNames.
            LoadCombos();

            if (_isEditMode) LoadRecord();
            else txtReqCode.Text = GenerateNextCode();
        }

        // ── Combos ───────────────────────────────────
        // مصدر اختيار الموظف = SearchControl
        private readonly Dictionary<string, string> _empNames = new();

        /// <summary>
        /// Fills the employee search list and the three lookup combos from active rows, using
        /// Arabic name columns when _language is 0 (for example full_name_ar and aname). Any
        /// database error in that part is swallowed, and the fixed priority and status lists below
        /// are filled regardless.
        /// </summary>
        private void LoadCombos()
        {
            try
            {
                var nameCol  = _language == 0 ? "full_name_ar" : "full_name_en";
                var nameCol2 = _language == 0 ? "aname"        : "ename";
                var cid      = App.CompanyId;
                // Text for the placeholder item at index 0 of each lookup combo. The placeholder's
                // empty code is saved as NULL through SqlValue.
                var def      = _language == 0 ? "— اختر —" : "— Select —";

                // الموظفون: AddItem(displayText, codeValue)
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                // The search items and the name map are both cleared, so a repeated call does not
                // leave duplicates behind.
                searchEmployee.Clear();
                _empNames.Clear();
                var empDt = DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, {nameCol} as nm FROM employees WHERE is_active=1 ORDER BY {nameCol}");
                foreach (DataRow row in empDt.Rows)
                {
                    var code = row["emp_code"]?.ToString() ?? "";
                    // Display text joins code and name, e.g. code E12 with name Sara gives "E12 -
                    // Sara".
                    var disp = $"{code} - {row["nm"]}";
                    // If two rows share a code, the later display text wins here, although both
                    // items still go into the search list.
                    _empNames[code] = disp;                       // نحفظه للعرض لاحقاً
                    searchEmployee.AddItem(disp, code);
                }

                // التصنيف
                LoadLookupCombo(cmbCategory,
                    $"SELECT code, {nameCol2} as nm FROM training_categories   WHERE is_active=1 ORDER BY {nameCol2}", def);

                // الجهة
                LoadLookupCombo(cmbProvider,
                    $"SELECT code, {nameCol2} as nm FROM training_providers  WHERE is_active=1 ORDER BY {nameCol2}", def);

                // نوع التدريب
                LoadLookupCombo(cmbTrainingType,
                    $"SELECT code, {nameCol2} as nm FROM training_types   WHERE is_active=1 ORDER BY {nameCol2}", def);
            }
            catch { }

            bool ar = _language == 0;

            // Val is what Save writes to the priority column; Name is only the shown text.
            var priorities = new List<object>
            {
                new LookupOption { Val="Normal", Name = ar ? "🔵 عادي"   : "🔵 Normal" },
                new LookupOption { Val="High",   Name = ar ? "🔴 عالي"   : "🔴 High"   },
                new LookupOption { Val="Low",    Name = ar ? "⚪ منخفض" : "⚪ Low"    }
            };
            cmbPriority.DisplayMemberPath = "Name";
            cmbPriority.SelectedValuePath = "Val";
            cmbPriority.ItemsSource       = priorities;
            // Index 0 makes Normal the default priority for new requests, and the same applies to
            // Pending for status below.
            cmbPriority.SelectedIndex     = 0;

            var statuses = new List<object>
            {
                new LookupOption { Val="Pending",   Name = ar ? "⏳ انتظار"  : "⏳ Pending"   },
                new LookupOption { Val="Approved",  Name = ar ? "✅ موافق"  : "✅ Approved"  },
                new LookupOption { Val="Rejected",  Name = ar ? "❌ مرفوض" : "❌ Rejected"  },
                new LookupOption { Val="Completed", Name = ar ? "🏆 مكتمل": "🏆 Completed" },
                new LookupOption { Val="Cancelled", Name = ar ? "🚫 ملغي" : "🚫 Cancelled" }
            };
            cmbStatus.DisplayMemberPath = "Name";
            cmbStatus.SelectedValuePath = "Val";
            cmbStatus.ItemsSource       = statuses;
            cmbStatus.SelectedIndex     = 0;

            // New requests default to a start date of today, and the end date is left empty.
            dpStartDate.SelectedDate = DateTime.Today;
        }

        // ربط الموظف — يخزن الرمز ويعرض الاسم
        private void SetEmployee(string code)
        {
            // A null code is treated as empty and shows the prompt. A code missing from _empNames
            // is shown as the raw code.
            _selectedEmpId = code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : (_empNames.TryGetValue(_selectedEmpId, out var nm) && !string.IsNullOrEmpty(nm)
                    ? nm : _selectedEmpId);
        }

        // الضغط على البطاقة يفتح القائمة ويركّز حقل البحث
        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            // The popup is opened first, and then the search control's Open is called.
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            // A null code clears the selection back to the prompt.
            SetEmployee(e.Code ?? "");
            popupEmployee.IsOpen = false;
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e)
        {
            // Closing the search only hides the popup and leaves the current employee unchanged.
            popupEmployee.IsOpen = false;
        }

        /// <summary>
        /// The SQL must return columns named code and nm. A placeholder with empty Code is placed
        /// first, and if the query throws, the combo holds a single "—" item.
        /// </summary>
        private static void LoadLookupCombo(ComboBox cmb, string sql, string defaultText)
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(sql);
                var items = new List<object> { new LookupOption { Code = "", Name = defaultText } };
                foreach (DataRow row in dt.Rows)
                    items.Add(new LookupOption { Code = row["code"]?.ToString() ?? "", Name = row["nm"]?.ToString() ?? "" });
                SetupCombo(cmb, items);
            }
            catch
            {
                cmb.ItemsSource   = new[] { new LookupOption { Code = "", Name = "—" } };
                cmb.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// With "Code" as the value path, SelectedValue is the code string, which Save reads with
        /// an as-string cast.
        /// </summary>
        private static void SetupCombo(ComboBox cmb, List<object> items)
        {
            cmb.DisplayMemberPath = "Name";
            cmb.SelectedValuePath = "Code";
            cmb.ItemsSource       = items;
            cmb.SelectedIndex     = 0;
        }

        /// <summary>
        /// Takes the largest numeric suffix after TR- and adds one, padding to five digits: a max
        /// of TR-00041 gives TR-00042, and no rows or a NULL max give TR-00001. Numbers above 99999
        /// simply grow longer. Any failure, such as a suffix the CAST cannot convert, falls back to
        /// the clock, e.g. 14:05:09 gives TR-140509.
        /// </summary>
        private static string GenerateNextCode()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT MAX(CAST(REPLACE(request_code,'TR-','') AS INT)) as mx FROM training_requests WHERE  request_code LIKE 'TR-%'");
                var num = dt.Rows.Count > 0 && dt.Rows[0]["mx"] != DBNull.Value
                    ? Convert.ToInt32(dt.Rows[0]["mx"]) + 1 : 1;
                return $"TR-{num:D5}";
            }
            catch { return $"TR-{DateTime.Now:HHmmss}"; }
        }

        /// <summary>
        /// Reads the row for _editCode and copies each column into the form. If no row matches, it
        /// returns silently and the form keeps its defaults with an empty code box.
        /// </summary>
        private void LoadRecord()
        {
            try
            {
                var esc = _editCode.Replace("'", "''");
                var dt  = DatabaseHelper.ExecuteQuery(
                    $"SELECT * FROM training_requests WHERE request_code=N'{esc}' ");
                if (dt.Rows.Count == 0) return;
                var r = dt.Rows[0];

                txtReqCode.Text = r["request_code"]?.ToString() ?? "";
                // A NULL emp_id leaves the employee prompt in place.
                if (r["emp_id"] != DBNull.Value) SetEmployee(r["emp_id"]?.ToString() ?? "");
                txtCourseName.Text = r["course_name"]?.ToString() ?? "";

                // Combos are matched by stored code through SelectedValuePath "Code". NULL columns
                // leave the placeholder selected.
                if (r["category_id"]     != DBNull.Value) cmbCategory.SelectedValue     = r["category_id"]?.ToString() ?? "";
                if (r["provider_name"]     != DBNull.Value) cmbProvider.SelectedValue     = r["provider_name"]?.ToString() ?? "";
                if (r["training_type_code"] != DBNull.Value) cmbTrainingType.SelectedValue = r["training_type_code"]?.ToString() ?? "";

                txtObjective.Text = r["objective"]?.ToString() ?? "";
                if (r["start_date"] != DBNull.Value) dpStartDate.SelectedDate = Convert.ToDateTime(r["start_date"]);
                if (r["end_date"]   != DBNull.Value) dpEndDate.SelectedDate   = Convert.ToDateTime(r["end_date"]);
                txtDuration.Text = r["duration_hours"]   != DBNull.Value ? r["duration_hours"].ToString() : "";
                // N0 shows the cost with group separators and no decimals, e.g. 1500 as 1,500
                // under a comma-grouping culture. Save strips the commas before parsing.
                txtCost.Text     = r["estimated_cost"]   != DBNull.Value ? Convert.ToDecimal(r["estimated_cost"]).ToString("N0") : "";

                cmbPriority.SelectedValue = r["priority"]?.ToString() ?? "Normal";
                cmbStatus.SelectedValue   = r["status"]?.ToString()   ?? "Pending";

                txtLocation.Text      = r["location"]?.ToString()      ?? "";
                txtJustification.Text = r["justification"]?.ToString() ?? "";
                txtNotes.Text         = r["notes"]?.ToString()         ?? "";

                UpdateStatus(_language == 0 ? "تم تحميل الطلب" : "Record loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ── Commands ─────────────────────────────────
        private void BtnSave_Click(object s, RoutedEventArgs e)
        { if (Save()) CloseCurrentWindow(); }

        /// <summary>
        /// Unlike Save, a successful save here keeps the page open and resets it for another
        /// request.
        /// </summary>
        private void BtnSaveNew_Click(object s, RoutedEventArgs e)
        { if (Save()) ClearForm(); }

        /// <summary>
        /// Returns true only when the statement ran without throwing; validation failures and
        /// exceptions show a red status and return false. The course name is quote-escaped as soon
        /// as it is read, because it is placed straight inside N'...' literals.
        /// </summary>
        private bool Save()
        {
            try
            {
                var empCode  = _selectedEmpId;        // الموظف من اللوك-آب
                var crsName  = txtCourseName.Text.Trim().Replace("'", "''");

                if (string.IsNullOrEmpty(empCode) || string.IsNullOrEmpty(crsName))
                {
                    UpdateStatus(_language == 0 ? "اختر الموظف وأدخل اسم الدورة" : "Select employee & enter course name", false);
                    return false;
                }

                var reqCode = txtReqCode.Text.Trim();
                // A blank code box gets a fresh code. Only the INSERT uses reqCode; the UPDATE
                // keys on _editCode.
                if (string.IsNullOrEmpty(reqCode)) reqCode = GenerateNextCode();

                var category  = cmbCategory.SelectedValue     as string ?? "";
                var provider  = cmbProvider.SelectedValue     as string ?? "";
                var trType    = cmbTrainingType.SelectedValue as string ?? "";
                // Dates become quoted yyyy-MM-dd literals, or the bare NULL keyword when no date
                // is picked.
                var startDate = dpStartDate.SelectedDate.HasValue ? $"'{dpStartDate.SelectedDate.Value:yyyy-MM-dd}'" : "NULL";
                var endDate   = dpEndDate.SelectedDate.HasValue   ? $"'{dpEndDate.SelectedDate.Value:yyyy-MM-dd}'"   : "NULL";
                // A failed parse leaves the value at 0, so a blank or non-numeric duration or cost
                // is stored as 0.
                decimal.TryParse(txtDuration.Text, out decimal duration);
                decimal.TryParse(txtCost.Text.Replace(",", ""), out decimal cost);
                var priority  = cmbPriority.SelectedValue?.ToString() ?? "Normal";
                var status    = cmbStatus.SelectedValue?.ToString()   ?? "Pending";

                var empEsc  = empCode.Replace("'", "''");
                var cid     = App.CompanyId;

                if (_isEditMode)
                {
                    var reqEsc = _editCode.Replace("'", "''");
                    // Besides the form fields, it updates the modified and Iding user fields,
                    // modified_date and pc_nm. request_code, company_id and the created_* fields
                    // are left as they were.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE training_requests SET
                            emp_id=N'{empEsc}', course_name=N'{crsName}',
                            category_id={SqlValue(category)}, provider_name={SqlValue(provider)}, training_type_code={SqlValue(trType)},
                            objective=N'{EscapeText(txtObjective)}',
                            start_date={startDate}, end_date={endDate},
                            duration_hours={duration}, estimated_cost={cost},
                            priority=N'{priority}', status=N'{status}',
                            location=N'{EscapeText(txtLocation)}', justification=N'{EscapeText(txtJustification)}',
                            notes=N'{EscapeText(txtNotes)}',
                            modified_by={App.UserCode}, modified_date=GETDATE(),
                            Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE request_code=N'{reqEsc}' ");

                    if (_syncService != null)
                    {
                        // The sync payload uses the raw box texts and the already-escaped employee
                        // and course strings. The dates go in as their SQL literal text.
                        var data = new
                        {
                            request_code = _editCode,
                            emp_id  = empEsc, course_name = crsName,
                            category_id = category, provider_name = provider,
                            training_type_code = trType, objective = txtObjective.Text,
                            start_date = startDate, end_date = endDate,
                            duration_hours = duration, estimated_cost = cost,
                            priority, status,
                            location = txtLocation.Text, justification = txtJustification.Text,
                            notes = txtNotes.Text
                        };
                        // Passes 0 as the id and the same object for both data arguments. The
                        // object carries request_code.
                        _syncService.TrackUpdate("training_requests", 0, data, data);
                    }
                }
                else
                {
                    // request_date and created_date come from the server's GETDATE(), and
                    // company_id comes from App.CompanyId.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO training_requests
                            (request_code, emp_id, course_name, category_id, provider_name, training_type_code,
                             objective, start_date, end_date, duration_hours, estimated_cost,
                             priority, status, location, justification, notes,
                             request_date, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES
                            (N'{reqCode.Replace("'", "''")}', N'{empEsc}', N'{crsName}', {SqlValue(category)}, {SqlValue(provider)}, {SqlValue(trType)},
                             N'{EscapeText(txtObjective)}', {startDate}, {endDate}, {duration}, {cost},
                             N'{priority}', N'{status}', N'{EscapeText(txtLocation)}', N'{EscapeText(txtJustification)}', N'{EscapeText(txtNotes)}',
                             GETDATE(), {cid}, {App.UserCode}, GETDATE(),
                             {App.UserCode}, N'{Environment.MachineName}')");

                    if (_syncService != null)
                    {
                        // Right after the insert, the id reported to the sync service is read as
                        // the largest Id in the table.
                        var newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM training_requests");
                        _syncService.TrackInsert("training_requests", newId, new
                        {
                            request_code = reqCode, emp_id = empEsc, course_name = crsName,
                            category_id = category, provider_name = provider,
                            training_type_code = trType, objective = txtObjective.Text,
                            start_date = startDate, end_date = endDate,
                            duration_hours = duration, estimated_cost = cost,
                            priority, status,
                            location = txtLocation.Text, justification = txtJustification.Text,
                            notes = txtNotes.Text
                        });
                    }
                    // From here on the page edits the row it just inserted, so pressing Save again
                    // runs the UPDATE branch for this code.
                    _editCode   = reqCode;
                    _isEditMode = true;
                }

                UpdateStatus(_language == 0 ? "تم الحفظ ✅" : "Saved ✅", true);
                return true;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); return false; }
        }

        /// <summary>
        /// Returns the page to add mode with a new code from GenerateNextCode and every input reset
        /// to the same defaults LoadCombos sets.
        /// </summary>
        private void ClearForm()
        {
            _isEditMode   = false;
            _editCode     = "";
            txtReqCode.Text = GenerateNextCode();
            SetEmployee("");
            txtCourseName.Text = "";
            cmbCategory.SelectedIndex      = 0;
            cmbProvider.SelectedIndex      = 0;
            cmbTrainingType.SelectedIndex  = 0;
            txtObjective.Text              = "";
            dpStartDate.SelectedDate       = DateTime.Today;
            dpEndDate.SelectedDate         = null;
            txtDuration.Text               = "";
            txtCost.Text                   = "";
            cmbPriority.SelectedIndex      = 0;
            cmbStatus.SelectedIndex        = 0;
            txtLocation.Text               = "";
            txtJustification.Text          = "";
            txtNotes.Text                  = "";
            UpdateStatus(_language == 0 ? "جاهز لطلب جديد" : "Ready for new request", true);
        }

        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();

        // ── Window ───────────────────────────────────
        private void BtnHelp_Click(object s, RoutedEventArgs e)
            => new Windows.AddTrainReqHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();

        /// <summary>
        /// Only collapses this control; the window and the form's contents stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)    => CloseCurrentWindow();

        /// <summary>
        /// Inside a desktop window the current page is closed through it. In any other window, that
        /// window is closed. With no window, the control is removed from a ContentControl parent.
        /// </summary>
        private void CloseCurrentWindow()
        {
            var win = Window.GetWindow(this);
            if (win is desktop dsk) dsk.CloseCurrentPage();
            else if (win != null)  win.Close();
            else if (Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failing toast is swallowed, so the inline status text and indicator colour are still
        /// updated.
        /// </summary>
        private void UpdateStatus(string msg, bool isSuccess)
        {
            try { Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text          = msg;
            statusIndicator.Fill    = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        // ── Theme ────────────────────────────────────
        public void ApplyTheme(bool isDarkMode)
        {
            // Swaps named brushes in the control's resources between a dark set and a light set.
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
            // قائمة الموظفين تتبع الوضع الليلي
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Parses a hex colour string into a new solid brush.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        // ── Language ─────────────────────────────────
        private void ApplyLanguage()
        {
            bool ar = _language == 0;

            // Arabic flips the whole page to right-to-left.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // The title reflects the mode at the time this runs, which is during construction.
            txtPageTitle.Text    = ar
                ? (_isEditMode ? "تعديل طلب التدريب" : "إضافة طلب تدريب")
                : (_isEditMode ? "Edit Training Request" : "Add Training Request");
            txtPageSubtitle.Text = ar ? "إنشاء طلب تدريب جديد لموظف" : "Create a new training request for an employee";

            lblSec1.Text              = ar ? "📋 بيانات الطلب"      : "📋 Request Details";
            lblSec2.Text              = ar ? "📅 التواريخ والتكلفة" : "📅 Dates & Cost";
            lblReqCode.Text           = ar ? "رمز الطلب"           : "Request Code";
            lblEmployee.Text          = ar ? "الموظف"              : "Employee";
            // لا نسقط الاسم المحفوظ — فقط عند عدم وجود موظف
            if (string.IsNullOrEmpty(_selectedEmpId))
                txtEmployee.Text = ar ? "— اختر الموظف —" : "— Select employee —";
            lblCourseName.Text        = ar ? "اسم الدورة / البرنامج" : "Course / Program Name";
            lblCategory.Text          = ar ? "التصنيف"             : "Category";
            lblProvider.Text          = ar ? "جهة التدريب"         : "Training Provider";
            lblTrainingType.Text      = ar ? "نوع التدريب"         : "Training Type";
            lblObjective.Text         = ar ? "هدف التدريب"         : "Training Objective";
            lblStartDate.Text         = ar ? "تاريخ البداية"       : "Start Date";
            lblEndDate.Text           = ar ? "تاريخ النهاية"       : "End Date";
            lblDuration.Text          = ar ? "المدة (ساعات)"       : "Duration (Hours)";
            lblCost.Text              = ar ? "التكلفة التقديرية"   : "Estimated Cost";
            lblPriority.Text          = ar ? "الأولوية"            : "Priority";
            lblStatus.Text            = ar ? "الحالة"              : "Status";
            lblLocation.Text          = ar ? "مكان التدريب"        : "Training Location";
            lblJustification.Text     = ar ? "المبررات"            : "Justification";
            lblNotes.Text             = ar ? "ملاحظات"             : "Notes";

            txtSaveBtn.Text           = ar ? "حفظ"                : "Save";
            txtSaveNewBtn.Text        = ar ? "حفظ وجديد"          : "Save & New";
            txtClearBtn.Text          = ar ? "مسح"                : "Clear";
            txtStatus.Text            = ar ? "جاهز"               : "Ready";
        }

        // escape helpers
        internal static string EscapeText(TextBox t) => t.Text?.Trim().Replace("'", "''") ?? "";
        /// <summary>
        /// Empty codes become the bare NULL keyword; otherwise quotes are doubled inside an N'...'
        /// literal, e.g. A'B becomes N'A''B'. EscapeText above trims the box text and doubles
        /// quotes, leaving the caller to add the surrounding N'...'.
        /// </summary>
        internal static string SqlValue(string code)
            => string.IsNullOrEmpty(code) ? "NULL" : "N'" + code.Replace("'", "''") + "'";
    }
}
