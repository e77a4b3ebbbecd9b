/*
 * Lists, adds, edits and soft-deletes monthly recurring task templates stored in the
 * recurring_task_templates table. When the control loads, it fills the employee search picker and
 * reloads the grid. The grid is bound to one ObservableCollection, which LoadData clears and
 * refills after every save or delete. One form handles both adding and editing: an empty
 * _editingCode means insert, any other value means update, and ClearForm switches back to add
 * mode. Each write is also sent through SyncService when one exists, and every outcome is reported
 * through UpdateStatus.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Tools
{
    /// <summary>
    /// إدارة قوالب التاسكات المتكررة (التاسكات الشهرية).
    /// </summary>
    public partial class RecurringTaskTemplatesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language index read from App; 0 selects Arabic text and right-to-left layout, and any
        /// other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// The only collection bound to the grid; LoadData refills it in place, so the binding set
        /// in Page_Loaded is never replaced.
        /// </summary>
        private readonly ObservableCollection<TemplateItem> _items = new();
        /// <summary>
        /// Code of the template loaded into the form; empty means add mode, and BtnSave_Click uses
        /// it to choose between INSERT and UPDATE.
        /// </summary>
        private string _editingCode = "";
        /// <summary>
        /// Employee code chosen in the picker; an empty string means no assigned employee and is
        /// saved that way.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Stays null when App has no connection string or construction throws, so every later use
        /// is guarded with a null check or ?. and writes still go to the database.
        /// </summary>
        private SyncService _syncService;

        public RecurringTaskTemplatesPage()
        {
            InitializeComponent();
            _language   = App.Language;
            _isDarkMode = App.IsDarkMode;
            try
            {
                // A failure while creating the sync service is swallowed so the page still opens,
                // just without sync tracking.
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Database loading waits for the Loaded event instead of running in the constructor.
            Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LoadEmployees();
            LoadData();
            // Bound after the first LoadData; because the collection is observable, later reloads
            // update the grid without rebinding.
            dgTemplates.ItemsSource = _items;
        }

        // ===== مساعد: اسم النوع بلغة العرض =====
        private string ScopeName(string scope) => scope switch
        {
            "General" => _language == 0 ? "مهمة عامة" : "General",
            "Visit"   => _language == 0 ? "زيارة مندوب" : "Visit",
            "Project" => _language == 0 ? "مهمة مشروع" : "Project",
            _         => scope
        };

        // =================== تحميل البيانات ===================
        private void LoadEmployees()
        {
            try
            {
                // The picker gets the page's language and theme before its items are rebuilt.
                searchEmp.Language = _language;
                searchEmp.ApplyTheme(_isDarkMode);
                searchEmp.Clear();
                // The first entry has an empty code so the user can choose no employee;
                // searchEmp_ItemSelected turns that empty code back into the placeholder text.
                searchEmp.AddItem(_language == 0 ? "— غير محدد —" : "— None —", "");
                // The name column depends on language and is aliased to Name, so the row reading
                // below works for either language.
                var nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // The active filter treats a NULL is_active as active and accepts both the '1' and
                // 'true' text forms of the converted value.
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, {nameCol} AS Name FROM employees " +
                    "WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') " +
                    $"ORDER BY {nameCol}");
                // If the query fails, the error is swallowed and the picker keeps only the
                // placeholder entry added above.
                foreach (DataRow r in dt.Rows)
                    searchEmp.AddItem(r["Name"]?.ToString() ?? "", r["emp_code"]?.ToString() ?? "");
            }
            catch { /* تجاهل */ }
        }

        /// <summary>
        /// Used when the form is filled from a row or cleared; only the code is known here, so the
        /// display name is looked up in employees.
        /// </summary>
        private void SetEmployee(string code)
        {
            _selectedEmpId = code ?? "";
            // An empty code shows the placeholder without querying; if no employee row matches,
            // the code itself is shown, e.g. a missing code E9 is displayed as E9.
            txtEmp.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— غير محدد —" : "— None —")
                : (DatabaseHelper.ExecuteScalar<string>(
                       $"SELECT TOP 1 {(_language == 0 ? "full_name_ar" : "full_name_en")} FROM employees WHERE emp_code=N'{_selectedEmpId.Replace("'", "''")}'") ?? _selectedEmpId);
        }

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmp.IsOpen = true;
            // Opening the popup alone does not start the search; the search control is opened as
            // well.
            searchEmp.Open();
        }

        private void searchEmp_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            // A null code from the event becomes empty, the same value that means no employee.
            _selectedEmpId = e.Code ?? "";
            txtEmp.Text = string.IsNullOrEmpty(_selectedEmpId)
                ? (_language == 0 ? "— غير محدد —" : "— None —")
                : e.Name;
            popupEmp.IsOpen = false;
        }

        /// <summary>
        /// Closing the search list also hides its popup, so the two never stay out of step.
        /// </summary>
        private void searchEmp_SearchClosed(object sender, EventArgs e) => popupEmp.IsOpen = false;

        private void LoadData()
        {
            try
            {
                // The list is cleared first, so a failed query leaves the grid empty with the
                // error in the status bar rather than showing stale or duplicated rows.
                _items.Clear();
                // Soft-deleted rows are excluded and NULLs get defaults (day 1, active 1, empty
                // text). The employee name always comes from the Arabic name column and falls back
                // to the stored code when no employee matches.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT t.template_code, t.template_name, t.task_scope, ISNULL(t.target_emp_id,'') AS emp_id,
                           ISNULL(e.full_name_ar, t.target_emp_id) AS emp_name,
                           ISNULL(t.day_of_month,1) AS day_of_month,
                           ISNULL(t.last_generated_month,'') AS last_gen,
                           ISNULL(t.is_active,1) AS is_active, ISNULL(t.notes,'') AS notes
                    FROM recurring_task_templates t
                    LEFT JOIN employees e ON t.target_emp_id = e.emp_code
                    WHERE ISNULL(t.is_deleted,0) = 0
                    ORDER BY t.template_name");

                foreach (DataRow r in dt.Rows)
                {
                    // DBNull counts as inactive here, although the query already turns NULL into
                    // 1.
                    bool act = r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"]);
                    // A null scope falls back to General; ScopeName translates the three known
                    // values and passes any other value through unchanged.
                    var scope = r["task_scope"]?.ToString() ?? "General";
                    _items.Add(new TemplateItem
                    {
                        TemplateCode       = r["template_code"]?.ToString() ?? "",
                        TemplateName       = r["template_name"]?.ToString() ?? "",
                        TaskScope          = scope,
                        ScopeName          = ScopeName(scope),
                        TargetEmpId        = r["emp_id"]?.ToString() ?? "",
                        EmployeeName       = r["emp_name"]?.ToString() ?? "",
                        DayOfMonth         = r["day_of_month"] != DBNull.Value ? Convert.ToInt32(r["day_of_month"]) : 1,
                        LastGeneratedMonth = r["last_gen"]?.ToString() ?? "",
                        IsActive           = act,
                        Notes              = r["notes"]?.ToString() ?? "",
                        ActiveText         = act ? (_language == 0 ? "نشط" : "Active") : (_language == 0 ? "موقوف" : "Inactive"),
                        ActiveColor        = Brush(act ? "#22C55E" : "#94A3B8")
                    });
                }
                // The record count and the badge both come from the refilled collection, so they
                // match the grid.
                txtRecordsCount.Text = $"{_items.Count} {(_language == 0 ? "قالب" : "templates")}";
                txtTotalBadge.Text   = _items.Count.ToString();
                UpdateStatus(_language == 0 ? "تم التحميل" : "Loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Checks the name and day before touching the database; a failed check returns early with
        /// a red status and leaves the form as it is.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var name = txtName.Text?.Trim() ?? "";
            if (string.IsNullOrEmpty(name))
            {
                UpdateStatus(_language == 0 ? "اسم القالب مطلوب" : "Template name required", false);
                return;
            }
            // The day must parse as an integer from 1 to 28, so blank text, "abc", "0" and "31"
            // are all rejected.
            if (!int.TryParse(txtDay.Text?.Trim(), out int day) || day < 1 || day > 28)
            {
                UpdateStatus(_language == 0 ? "يوم التوليد يجب أن يكون بين 1 و 28" : "Day must be 1-28", false);
                return;
            }

            try
            {
                // The scope comes from the selected item's Tag and falls back to General when
                // nothing is selected or the item has no Tag.
                var scope = (cmbScope.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "General";
                var emp   = _selectedEmpId;
                var notes = txtNotes.Text?.Trim() ?? "";
                bool isAct = chkActive.IsChecked == true;
                // Single quotes are doubled before the values go into SQL string literals; the
                // sync records below receive the unescaped originals.
                string n  = name.Replace("'", "''"), no = notes.Replace("'", "''"), em = emp.Replace("'", "''");

                if (string.IsNullOrEmpty(_editingCode))
                {
                    // The new code is "RT" followed by a two-digit year, month, day, hour, minute
                    // and second taken from the local clock, 14 characters in all.
                    string code = "RT" + DateTime.Now.ToString("yyMMddHHmmss");
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO recurring_task_templates
                            (template_code, template_name, task_scope, target_emp_id, notes,
                             day_of_month, is_active, is_deleted, company_id, created_by,
                             created_date, modified_at, pc_nm)
                        VALUES
                            (N'{code}', N'{n}', N'{scope}', N'{em}', N'{no}',
                             {day}, {(isAct ? 1 : 0)}, 0, {App.CompanyId}, N'{App.UserCode}',
                             GETDATE(), GETDATE(), N'{Environment.MachineName}')");
                    // The insert is tracked with the original unescaped values and an id argument
                    // of 0.
                    _syncService?.TrackInsert("recurring_task_templates", 0,
                        new { template_code = code, template_name = name, task_scope = scope,
                              target_emp_id = emp, notes = notes, day_of_month = day, is_active = isAct });
                    UpdateStatus(_language == 0 ? "✅ تم إضافة القالب" : "✅ Template added", true);
                }
                else
                {
                    // The key is escaped the same way as the other values before it goes into the
                    // WHERE clause.
                    string c = _editingCode.Replace("'", "''");
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE recurring_task_templates SET
                            template_name = N'{n}', task_scope = N'{scope}',
                            target_emp_id = N'{em}', notes = N'{no}',
                            day_of_month = {day}, is_active = {(isAct ? 1 : 0)},
                            modified_by = {App.UserCode}, modified_date = GETDATE(), modified_at = GETDATE()
                        WHERE template_code = N'{c}'");
                    if (_syncService != null)
                    {
                        var rec = new { template_code = _editingCode, template_name = name, task_scope = scope,
                                        target_emp_id = emp, notes = notes, day_of_month = day, is_active = isAct };
                        // The same record object is passed as both arguments of TrackUpdate.
                        _syncService.TrackUpdate("recurring_task_templates", 0, rec, rec);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم تحديث القالب" : "✅ Template updated", true);
                }
                // The form returns to add mode before the reload, so the next save inserts unless
                // the user chooses Edit again.
                ClearForm();
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e) => ClearForm();

        /// <summary>
        /// Resets the form to add-mode defaults: empty text, day 1, the first scope item, no
        /// employee and active checked.
        /// </summary>
        private void ClearForm()
        {
            _editingCode = "";
            txtName.Text = "";
            txtNotes.Text = "";
            txtDay.Text = "1";
            cmbScope.SelectedIndex = 0;
            // With an empty code, SetEmployee only shows the placeholder and runs no query.
            SetEmployee("");
            chkActive.IsChecked = true;
            txtFormTitle.Text = _language == 0 ? "إضافة قالب جديد" : "Add New Template";
        }

        private void DgTemplates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // لا يُعدّل تلقائياً — الفورم لإدارة القوالب، وزر التعديل في الصف
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button has that row's TemplateItem as its DataContext; any other sender
            // is ignored.
            if ((sender as FrameworkElement)?.DataContext is not TemplateItem item) return;
            _editingCode  = item.TemplateCode;
            txtName.Text  = item.TemplateName;
            txtNotes.Text = item.Notes;
            txtDay.Text   = item.DayOfMonth.ToString();
            chkActive.IsChecked = item.IsActive;
            // The scope item is matched by Tag; if no item matches, the combo box keeps its
            // previous selection.
            foreach (ComboBoxItem ci in cmbScope.Items)
                if ((ci.Tag?.ToString() ?? "") == item.TaskScope) { cmbScope.SelectedItem = ci; break; }
            // The name is looked up again in the current language instead of reusing EmployeeName,
            // which LoadData always reads from the Arabic column.
            SetEmployee(item.TargetEmpId ?? "");
            txtFormTitle.Text = (_language == 0 ? "تعديل القالب: " : "Edit Template: ") + item.TemplateName;
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is not TemplateItem item) return;
            // Nothing changes unless the user confirms; the Arabic prompt adds a line that is not
            // in the English one.
            if (!msk_ask.Show(_language == 0
                ? $"حذف قالب \"{item.TemplateName}\"؟\n(والمهام المتولّدة من قبل لن تتأثر)"
                : $"Delete template \"{item.TemplateName}\"?"))
                return;
            try
            {
                string c = item.TemplateCode.Replace("'", "''");
                // Soft delete: the row stays in the table with both flags set, and LoadData's
                // is_deleted filter hides it.
                DatabaseHelper.ExecuteNonQuery($@"
                    UPDATE recurring_task_templates SET is_deleted = 1, is_active = 0,
                        modified_date = GETDATE(), modified_at = GETDATE()
                    WHERE template_code = N'{c}'");
                if (_syncService != null)
                {
                    var rec = new { template_code = item.TemplateCode, is_deleted = true, is_active = false };
                    _syncService.TrackUpdate("recurring_task_templates", 0, rec, rec);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                // If the deleted template is open in the form, the form is reset so a later save
                // cannot update the deleted row.
                if (_editingCode == item.TemplateCode) ClearForm();
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window receives the page's language and theme, is owned by the hosting
            // window and is shown modally.
            var help = new RecurringTaskTemplatesHelpWindow(_language);
            help.ApplyTheme(_isDarkMode);
            help.Owner = Window.GetWindow(this);
            help.ShowDialog();
        }

        /// <summary>
        /// Minimise only collapses this control; it is neither unloaded nor cleared.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, the page is closed through that window; otherwise it
            // removes itself from a ContentControl parent.
            if (Window.GetWindow(this) is desktop desk) { desk.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A toast failure is ignored so the status text and indicator are still updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = Brush(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Parses a hex colour string and returns a new brush on every call.
        /// </summary>
        private static SolidColorBrush Brush(string hex)
            => new((Color)ColorConverter.ConvertFromString(hex));

        // =================== اللغة ===================
        private void ApplyLanguage()
        {
            // Layout direction follows the same language index as the text, right-to-left for 0.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (_language == 0)
            {
                txtPageTitle.Text    = "التاسكات المتكررة";
                txtPageSubtitle.Text = "قوالب المهام التي تتولّد تلقائياً كل شهر";
                txtFormTitle.Text    = "إضافة قالب جديد";
                lblName.Text         = "اسم القالب *";
                lblScope.Text        = "النوع";
                lblEmp.Text          = "الموظف المسؤول";
                // The placeholder is set only when no employee is chosen, so a selected name is
                // kept.
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmp.Text = "— غير محدد —";
                lblActive.Text       = "نشط";
                lblDay.Text          = "يوم التوليد من الشهر (1-28)";
                lblNotes.Text        = "ملاحظات";
                txtSaveBtn.Text      = "💾 حفظ";
                txtNewBtn.Text       = "➕ جديد";
                lblGridTitle.Text    = "قوالب التاسكات المتكررة";
                colName.Header       = "اسم القالب";
                colScope.Header      = "النوع";
                colEmp.Header        = "الموظف";
                colDay.Header        = "يوم التوليد";
                colLastGen.Header    = "آخر توليد";
                colActive.Header     = "الحالة";
                colActions.Header    = "إجراءات";
                itemGeneral.Content  = "مهمة عامة";
                itemVisit.Content    = "زيارة مندوب";
                itemProject.Content  = "مهمة مشروع";
            }
            else
            {
                txtPageTitle.Text    = "Recurring Tasks";
                txtPageSubtitle.Text = "Templates auto-generated as tasks every month";
                txtFormTitle.Text    = "Add New Template";
                lblName.Text         = "Template Name *";
                lblScope.Text        = "Type";
                lblEmp.Text          = "Assigned Employee";
                if (string.IsNullOrEmpty(_selectedEmpId)) txtEmp.Text = "— None —";
                lblActive.Text       = "Active";
                lblDay.Text          = "Generation Day (1-28)";
                lblNotes.Text        = "Notes";
                txtSaveBtn.Text      = "💾 Save";
                txtNewBtn.Text       = "➕ New";
                lblGridTitle.Text    = "Recurring Task Templates";
                colName.Header       = "Template Name";
                colScope.Header      = "Type";
                colEmp.Header        = "Employee";
                colDay.Header        = "Gen. Day";
                colLastGen.Header    = "Last Generated";
                colActive.Header     = "Status";
                colActions.Header    = "Actions";
                itemGeneral.Content  = "General Task";
                itemVisit.Content    = "Rep Visit";
                itemProject.Content  = "Project Task";
            }
        }

        /// <summary>
        /// Replaces the named brush entries in this control's own Resources and stores the mode for
        /// the help window and picker.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["PageBackgroundBrush"] = Brush("#0F172A");
                Resources["CardBackgroundBrush"] = Brush("#1E293B");
                Resources["LabelForegroundBrush"]= Brush("#94A3B8");
                Resources["ValueForegroundBrush"]= Brush("#F1F5F9");
                Resources["BorderBrush"]         = Brush("#334155");
                Resources["GridHeaderBrush"]     = Brush("#334155");
                Resources["GridRowBrush"]        = Brush("#1E293B");
                Resources["GridAltRowBrush"]     = Brush("#162032");
            }
            else
            {
                Resources["PageBackgroundBrush"] = Brush("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brush("#FFFFFF");
                Resources["LabelForegroundBrush"]= Brush("#64748B");
                Resources["ValueForegroundBrush"]= Brush("#1E293B");
                Resources["BorderBrush"]         = Brush("#E2E8F0");
                Resources["GridHeaderBrush"]     = Brush("#475569");
                Resources["GridRowBrush"]        = Brush("#FFFFFF");
                Resources["GridAltRowBrush"]     = Brush("#F8FAFC");
            }
            // The null-conditional call skips the picker when its field is not set.
            searchEmp?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Row model for the grid. ScopeName, ActiveText and ActiveColor are display values
        /// computed in LoadData from the raw fields. Changes show only after a reload, because the
        /// class raises no change notifications.
        /// </summary>
        public class TemplateItem
        {
            public string TemplateCode { get; set; } = "";
            public string TemplateName { get; set; } = "";
            public string TaskScope { get; set; } = "General";
            public string ScopeName { get; set; } = "";
            public string TargetEmpId { get; set; } = "";
            public string EmployeeName { get; set; } = "";
            public int DayOfMonth { get; set; } = 1;
            public string LastGeneratedMonth { get; set; } = "";
            public bool IsActive { get; set; } = true;
            public string Notes { get; set; } = "";
            public string ActiveText { get; set; } = "";
            /// <summary>
            /// Gray brush used only when LoadData does not set a colour.
            /// </summary>
            public SolidColorBrush ActiveColor { get; set; } = new(Colors.Gray);
        }
    }
}
