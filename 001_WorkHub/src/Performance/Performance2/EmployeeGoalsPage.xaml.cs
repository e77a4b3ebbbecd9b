/*
 * Lets a user list, search, add, edit and delete employee goals stored in the employee_goals
 * table, in Arabic or English and in a light or dark theme. The constructor checks access to
 * performance. It then fills a searchable employee picker with active employees, fills a KPI combo
 * box with active KPIs, loads every goal into the list and resets the form. Selecting a list item
 * reloads that goal's full row and puts the form in edit mode through _isEditing and
 * _editingGoalCode, and ClearForm puts it back in add mode. Save and delete run SQL through
 * DatabaseHelper, report each change to an optional SyncService, and then reload the list.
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
using System.Windows.Markup;
using System.Windows.Media;
using Work_Hub.Interfaces;
using Work_Hub.Windows;
using Work_Hub.Data;
using Work_Hub.Controls;

namespace Work_Hub.Performance.Performance2
{
    public partial class EmployeeGoalsPage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects Arabic text and the Arabic name columns throughout the page; any
        /// other value selects English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or when construction throws, and every
        /// sync call checks for null first.
        /// </summary>
        private Services.SyncService? _syncService;
        /// <summary>
        /// Unfiltered cache of every loaded goal; ApplySearch filters from it, so typing a search
        /// never queries the database.
        /// </summary>
        private List<GoalItem> _allItems = new List<GoalItem>();
        /// <summary>
        /// Paired with _editingGoalCode: true means Save updates that goal code and Delete is
        /// allowed, and false means Save inserts a new goal.
        /// </summary>
        private bool _isEditing = false;
        private string _editingGoalCode;
        /// <summary>
        /// An empty string means no employee is chosen, and BtnSave_Click refuses to save in that
        /// state.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps employee code to display name, filled by LoadEmployees and read by SetEmployee to
        /// show a name for a code.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new Dictionary<string, string>();

        public EmployeeGoalsPage()
        {
            InitializeComponent();
            // When access is refused the constructor returns here, so no data is loaded, no theme
            // is applied and the progress handler is never attached.
            if (!Services.PermissionGate.RequireAccess(this, "performance", true)) return;
            this.Loaded += (_, _) => Services.PermissionGate.ApplyToButtons(this, "performance");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // If setting up sync fails, the exception is swallowed and the page still works, only
            // without change tracking.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new Services.SyncService(App.dbConns);
            }
            catch { }

            // LoadKPIs has to run before ClearForm, because ClearForm selects index 0 of cmbKPI,
            // which is the "no KPI" entry that LoadKPIs adds.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadEmployees();
            LoadKPIs();
            LoadData();
            ClearForm();
            txtProgress.TextChanged += TxtProgress_TextChanged;
        }

        private void LoadEmployees()
        {
            searchEmployee.Language = _language;
            searchEmployee.ApplyTheme(_isDarkMode);
            searchEmployee.Clear();

            _empNames.Clear();
            try
            {
                // The column name is one of two fixed strings, chosen by language, so the picker
                // lists names in the page's language and sorted by them.
                var nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, {nameCol} as ename FROM employees WHERE is_active = 1 ORDER BY {nameCol}");

                foreach (System.Data.DataRow row in dt.Rows)
                {
                    var code = row["emp_code"]?.ToString() ?? "";
                    var name = row["ename"]?.ToString() ?? "";
                    // If a code appears twice, the dictionary keeps the last name, while the
                    // picker receives an entry for each row.
                    _empNames[code] = name;
                    searchEmployee.AddItem(name, code);
                }
            }
            catch { }
        }

        private void SetEmployee(string code)
        {
            // A null code is treated the same as an empty one, which shows the placeholder text in
            // place of a name.
            _selectedEmpId = code ?? "";
            if (string.IsNullOrEmpty(_selectedEmpId))
            {
                txtEmployee.Text = _language == 0 ? "— اختر الموظف —" : "— Select employee —";
                return;
            }
            // A goal whose employee is inactive has no entry in _empNames, because only active
            // employees are loaded, so the raw code is shown instead.
            if (_empNames.TryGetValue(_selectedEmpId, out var name) && !string.IsNullOrEmpty(name))
                txtEmployee.Text = name;
            else
                txtEmployee.Text = _selectedEmpId;
        }

        /// <summary>
        /// Opens the popup and then puts the search control into its open state; the ItemSelected
        /// and SearchClosed handlers close the popup again.
        /// </summary>
        private void EmployeePicker_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, SearchItemSelectedEventArgs e)
        {
            SetEmployee(e.Code ?? "");
            popupEmployee.IsOpen = false;
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e)
        {
            popupEmployee.IsOpen = false;
        }

        private void LoadKPIs()
        {
            cmbKPI.Items.Clear();
            // Tag "0" stands for no linked KPI, and BtnSave_Click writes NULL for kpi_id when this
            // entry is selected.
            cmbKPI.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "-- بدون مؤشر --" : "-- No KPI --",
                Tag = "0"
            });

            // If the KPI query fails, the combo box keeps only the "no KPI" entry.
            try
            {
                var nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT kpi_code, {nameCol} as kname FROM kpi_library WHERE is_active = 1 ORDER BY {nameCol}");
                foreach (DataRow row in dt.Rows)
                {
                    cmbKPI.Items.Add(new ComboBoxItem
                    {
                        Content = row["kname"]?.ToString(),
                        Tag = row["kpi_code"]?.ToString()
                    });
                }
            }
            catch { }

            cmbKPI.SelectedIndex = 0;
        }

        private void LoadData()
        {
            try
            {
                var nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // The INNER JOIN lists only goals whose employee_id matches a row in employees,
                // and the newest goals come first.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT g.goal_code, ISNULL(e.{nameCol},'') as emp_name,
                           g.goal_title, g.category, g.target_date, g.priority, g.goal_status
                    FROM employee_goals g
                    INNER JOIN employees e ON e.emp_code = g.employee_id
                    ORDER BY g.created_date DESC");

                _allItems.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    // A database NULL becomes an empty string through ToString, so the
                    // "NotStarted" fallback applies only to a null object, and GetStatusLabel
                    // returns any unknown status unchanged.
                    var status = row["goal_status"]?.ToString() ?? "NotStarted";
                    _allItems.Add(new GoalItem
                    {
                        GoalCode = Convert.ToString(row["goal_code"] ?? "0"),
                        GoalTitle = row["goal_title"]?.ToString() ?? "",
                        EmpName = row["emp_name"]?.ToString() ?? "",
                        Priority = row["priority"]?.ToString() ?? "Medium",
                        Status = status,
                        StatusDisplay = GetStatusLabel(status)
                    });
                }
                // Applies the current search text again, so reloading after a save or delete keeps
                // the list filtered.
                ApplySearch();

                UpdateStatus(_language == 0 ? $"تم تحميل {_allItems.Count} هدف" : $"Loaded {_allItems.Count} goals", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        private void ApplySearch()
        {
            // The search text is trimmed and lower-cased, and the title and employee name are
            // lower-cased before the substring check; for example "ali" matches a name "Ali
            // Hassan".
            var search = txtSearch.Text?.Trim().ToLower() ?? "";
            // An empty search reuses _allItems directly, and a non-empty search builds a new
            // filtered list.
            var filtered = string.IsNullOrEmpty(search) ? _allItems : _allItems.Where(i =>
                i.GoalTitle.ToLower().Contains(search) || i.EmpName.ToLower().Contains(search) || i.GoalCode.ToString().Contains(search)).ToList();
            // A fresh collection is bound each time, so the list always shows exactly the current
            // filter result.
            lstItems.ItemsSource = new ObservableCollection<GoalItem>(filtered);
            txtItemCount.Text = _language == 0 ? $"{filtered.Count} هدف" : $"{filtered.Count} goals";
        }

        // ── PROGRESS BAR ────────────────────────

        private void TxtProgress_TextChanged(object? sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            UpdateProgressBar();
        }

        private void UpdateProgressBar()
        {
            // Text that does not parse leaves pct at 0, and the value is then clamped to the range
            // 0 to 100; for example "150" gives 100 and "abc" gives 0.
            decimal.TryParse(txtProgress.Text, out decimal pct);
            if (pct < 0) pct = 0;
            if (pct > 100) pct = 100;

            // Before layout, ActualWidth is 0, so a fixed 400 is used. With a card 440 wide and
            // progress "75", the bar is (440 - 40) * 0.75 = 300 wide and the label reads "75%".
            var maxWidth = cardDates.ActualWidth > 40 ? cardDates.ActualWidth - 40 : 400;
            progressBar.Width = maxWidth * (double)(pct / 100);

            // تلوين حسب النسبة
            progressBar.Background = pct >= 100 ? ToBrush("#22C55E") :
                                     pct >= 50 ? ToBrush("#F59E0B") :
                                     ToBrush("#EF4444");

            txtProgressLabel.Text = $"{pct:F0}%";
        }

        // ── SELECTION ───────────────────────────

        private void LstItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ClearForm sets SelectedItem to null, which raises this event, and the early return
            // keeps the cleared form from being touched.
            if (lstItems.SelectedItem is not GoalItem item) return;
            try
            {
                // The list item holds only summary fields, so the full row is read again to fill
                // every field on the form.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM employee_goals WHERE goal_code = '{Safe(item.GoalCode)}'");
                if (dt.Rows.Count == 0) return;
                var row = dt.Rows[0];

                // Edit mode is entered only after the row is found; if the goal has been deleted
                // in the meantime, the form stays as it was.
                _isEditing = true;
                _editingGoalCode = item.GoalCode;

                txtGoalTitle.Text = row["goal_title"]?.ToString() ?? "";
                txtDescription.Text = row["description"]?.ToString() ?? "";
                txtProgress.Text = row["progress_percent"]?.ToString() ?? "0";
                txtTargetValue.Text = row["target_value"]?.ToString() ?? "";
                SetEmployee(row["employee_id"]?.ToString() ?? "");
                // For a NULL column ToString gives an empty string, which matches no tag, so
                // SetTag selects index 0; a KPI that is inactive or NULL likewise shows the "no
                // KPI" entry.
                SetTag(cmbCategory, row["category"]?.ToString() ?? "Performance");
                SetTag(cmbPriority, row["priority"]?.ToString() ?? "Medium");
                SetTag(cmbStatus, row["goal_status"]?.ToString() ?? "NotStarted");
                SetTag(cmbKPI, row["kpi_id"]?.ToString() ?? "0");

                // NULL dates clear the date pickers instead of failing in Convert.ToDateTime.
                dpStartDate.SelectedDate = row["start_date"] == DBNull.Value ? null : (DateTime?)Convert.ToDateTime(row["start_date"]);
                dpTargetDate.SelectedDate = row["target_date"] == DBNull.Value ? null : (DateTime?)Convert.ToDateTime(row["target_date"]);

                UpdateProgressBar();
                UpdateStatus(_language == 0 ? "تم تحميل: #" + item.GoalCode + " - " + item.GoalTitle : "Loaded: #" + item.GoalCode + " - " + item.GoalTitle, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ── SAVE ────────────────────────────────

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // A new goal needs add permission and an existing goal needs edit permission, and the
            // check comes before any validation.
            if (!_isEditing ? !Services.PermissionGate.CanAdd("performance") : !Services.PermissionGate.CanEdit("performance"))
            { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (string.IsNullOrWhiteSpace(txtGoalTitle.Text))
            { UpdateStatus(_language == 0 ? "أدخل عنوان الهدف" : "Enter goal title", false); return; }
            if (string.IsNullOrEmpty(_selectedEmpId))
            { UpdateStatus(_language == 0 ? "اختر الموظف" : "Select employee", false); return; }

            try
            {
                // Text values pass through Safe so they can be placed inside N'...' literals in
                // the SQL built below.
                var title = Safe(txtGoalTitle.Text);
                var desc = Safe(txtDescription.Text);
                var empId = _selectedEmpId;
                var cat = (cmbCategory.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Performance";
                var priority = (cmbPriority.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Medium";
                var status = (cmbStatus.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "NotStarted";
                var kpiId = (cmbKPI.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "0";
                // Progress or target value text that does not parse is saved as 0.
                decimal.TryParse(txtProgress.Text, out decimal progress);
                decimal.TryParse(txtTargetValue.Text, out decimal targetValue);
                // A chosen date becomes a quoted yyyy-MM-dd literal, and no date becomes the SQL
                // keyword NULL.
                var startDate = dpStartDate.SelectedDate.HasValue ? $"'{dpStartDate.SelectedDate:yyyy-MM-dd}'" : "NULL";
                var targetDate = dpTargetDate.SelectedDate.HasValue ? $"'{dpTargetDate.SelectedDate:yyyy-MM-dd}'" : "NULL";
                var completionDate = status == "Completed" ? $"'{DateTime.Now:yyyy-MM-dd}'" : "NULL";
                // On update, ISNULL keeps a completion date that is already stored, so saving a
                // completed goal again does not move its date to today. Any status other than
                // Completed clears the date.
                var completionSql = status == "Completed" ? $"ISNULL(completion_date, {completionDate})" : "NULL";
                // The "0" tag of the "no KPI" entry is written as NULL, and any other KPI code is
                // written as a quoted string.
                var kpiSql = kpiId != "0" ? $"N'{Safe(kpiId)}'" : "NULL";

                if (_isEditing)
                {
                    // The decimals are formatted with InvariantCulture, so 12.5 is written as 12.5
                    // even under a culture that uses a decimal comma.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE employee_goals SET
                            employee_id = N'{Safe(empId)}', goal_title = N'{title}', description = N'{desc}',
                            category = N'{cat}', priority = N'{priority}', goal_status = N'{status}',
                            start_date = {startDate}, target_date = {targetDate}, completion_date = {completionSql},
                            progress_percent = {progress.ToString(CultureInfo.InvariantCulture)}, target_value = {targetValue.ToString(CultureInfo.InvariantCulture)}, kpi_id = {kpiSql}
                        WHERE goal_code = '{Safe(_editingGoalCode)}'");

                    if (_syncService != null)
                    {
                        // The numeric Id is looked up by goal code after the update, because the
                        // sync service identifies rows by Id and not by code.
                        var goalId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM employee_goals WHERE goal_code = '{Safe(_editingGoalCode)}'");
                        // The sync payload holds the trimmed raw text rather than the
                        // quote-escaped SQL text, and the same object is passed as both arguments
                        // to TrackUpdate.
                        var upd = new { GoalCode = _editingGoalCode, EmpId = empId, GoalTitle = (txtGoalTitle.Text ?? "").Trim(), Description = (txtDescription.Text ?? "").Trim(), Category = cat, Priority = priority,
                                       GoalStatus = status, StartDate = dpStartDate.SelectedDate, TargetDate = dpTargetDate.SelectedDate,
                                       CompletionDate = status == "Completed" ? DateTime.Now.Date : (DateTime?)null, ProgressPercent = progress, TargetValue = targetValue,
                                       KpiId = kpiId, IsActive = true };
                        _syncService.TrackUpdate("employee_goals", goalId, upd, upd);
                    }

                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The helper receives the table, the code column, the "EG-" prefix, the width
                    // 4 and the INSERT text with an @code placeholder, and its return value is
                    // then used as the new goal's code.
                    var goalCode = DatabaseHelper.GenerateSequentialCode("employee_goals", "goal_code", "EG-", 4, $@"
                        INSERT INTO employee_goals
                            (goal_code, employee_id, goal_title, description, category, priority,
                             goal_status, start_date, target_date, completion_date,
                             progress_percent, target_value, kpi_id, is_active,
                             company_id, created_by, Iding, pc_nm)
                        VALUES
                            (@code, N'{Safe(empId)}', N'{title}', N'{desc}', N'{cat}', N'{priority}',
                             N'{status}', {startDate}, {targetDate}, {completionDate}, {progress.ToString(CultureInfo.InvariantCulture)}, {targetValue.ToString(CultureInfo.InvariantCulture)}, {kpiSql}, 1,
                             {App.CompanyId}, {App.UserCode}, {App.UserCode}, N'{Safe(Environment.MachineName)}')");

                    if (_syncService != null)
                    {
                        // The new row's Id can be read only after the insert, so the lookup uses
                        // the code that GenerateSequentialCode returned.
                        var goalId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM employee_goals WHERE goal_code = '{Safe(goalCode)}'");
                        var ins = new { GoalCode = goalCode, EmpId = empId, GoalTitle = (txtGoalTitle.Text ?? "").Trim(), Description = (txtDescription.Text ?? "").Trim(), Category = cat, Priority = priority,
                                       GoalStatus = status, StartDate = dpStartDate.SelectedDate, TargetDate = dpTargetDate.SelectedDate,
                                       CompletionDate = status == "Completed" ? DateTime.Now.Date : (DateTime?)null, ProgressPercent = progress, TargetValue = targetValue,
                                       KpiId = kpiId, IsActive = true };
                        _syncService.TrackInsert("employee_goals", goalId, ins);
                    }

                    UpdateStatus(_language == 0 ? $"✅ تم الإضافة (#{goalCode})" : $"✅ Added (#{goalCode})", true);
                }
                // The list is reloaded after both insert and update, and the form keeps its
                // current values and mode.
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ── DELETE ───────────────────────────────

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Delete needs a goal loaded in edit mode, and _editingGoalCode is "0" otherwise.
            if (!_isEditing)
            { UpdateStatus(_language == 0 ? "اختر هدف للحذف" : "Select a goal to delete", false); return; }
            var r = MessageBox.Show(
                _language == 0 ? "هل تريد حذف '" + txtGoalTitle.Text + "'؟" :
                "Delete '" + txtGoalTitle.Text + "'?",
                _language == 0 ? "تأكيد" : "Confirm",
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (r != MessageBoxResult.Yes) return;
            try
            {
                // The delete is tracked before the row is removed, because the Id lookup by goal
                // code would find nothing afterwards.
                if (_syncService != null)
                {
                    var goalId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM employee_goals WHERE goal_code = '{Safe(_editingGoalCode)}'");
                    _syncService.TrackDelete("employee_goals", goalId, new { GoalCode = _editingGoalCode });
                }
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM employee_goals WHERE goal_code = '{Safe(_editingGoalCode)}'");
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                // ClearForm leaves edit mode before the list reloads, so the deleted goal's code
                // is no longer held.
                ClearForm();
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ── HELPERS ──────────────────────────────

        private void BtnAddNew_Click(object sender, RoutedEventArgs e) { ClearForm(); txtGoalTitle.Focus(); }
        private void BtnClear_Click(object sender, RoutedEventArgs e) { ClearForm(); }
        /// <summary>
        /// Resets the form to add mode: the code becomes "0", the start date becomes today, and the
        /// combo boxes go to their first item, except priority, which goes to the second item.
        /// </summary>
        private void ClearForm()
        {
            _isEditing = false;
            _editingGoalCode = "0";
            txtGoalTitle.Text = "";
            txtDescription.Text = "";
            txtProgress.Text = "0";
            txtTargetValue.Text = "";
            SetEmployee("");
            cmbCategory.SelectedIndex = 0;
            cmbPriority.SelectedIndex = 1;
            cmbStatus.SelectedIndex = 0;
            cmbKPI.SelectedIndex = 0;
            dpStartDate.SelectedDate = DateTime.Today;
            dpTargetDate.SelectedDate = null;
            // Clearing the list selection here hits the early return in LstItems_SelectionChanged,
            // so the reset is not undone.
            lstItems.SelectedItem = null;
            UpdateProgressBar();
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e) { ApplySearch(); }

        /// <summary>
        /// Selects the first item whose Tag text equals tag; when no item matches, the first item
        /// is selected, or nothing changes if the combo box is empty.
        /// </summary>
        private static void SetTag(ComboBox cmb, string tag)
        {
            for (int i = 0; i < cmb.Items.Count; i++)
            {
                if (cmb.Items[i] is ComboBoxItem ci && ci.Tag?.ToString() == tag)
                { cmb.SelectedIndex = i; return; }
            }
            if (cmb.Items.Count > 0) cmb.SelectedIndex = 0;
        }

        /// <summary>
        /// Turns a stored status code into a label in the page's language, and any other value,
        /// including an empty one, is returned as it is.
        /// </summary>
        private string GetStatusLabel(string status)
        {
            return status switch
            {
                "NotStarted" => _language == 0 ? "لم يبدأ" : "Not Started",
                "InProgress" => _language == 0 ? "قيد التنفيذ" : "In Progress",
                "OnTrack" => _language == 0 ? "على المسار" : "On Track",
                "AtRisk" => _language == 0 ? "في خطر" : "At Risk",
                "Completed" => _language == 0 ? "مكتمل" : "Completed",
                "Cancelled" => _language == 0 ? "ملغي" : "Cancelled",
                _ => status
            };
        }

        /// <summary>
        /// Doubles each single quote and trims the text, with null treated as empty; for example
        /// O'Neil becomes O''Neil, which fits inside a quoted SQL literal.
        /// </summary>
        private static string Safe(string text) => (text ?? "").Replace("'", "''").Trim();
        private static SolidColorBrush ToBrush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// A failing toast is swallowed, so the status text and indicator are still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool isSuccess)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        // ── HELP / THEME / LANGUAGE ─────────────

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var w = new EmployeeGoalsHelpWindow(_language) { Owner = Window.GetWindow(this) };
            w.ShowDialog();
        }

        /// <summary>
        /// Only hides the page; its state and data are kept.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }
        /// <summary>
        /// When the page is hosted in a desktop window, that window closes the page; otherwise the
        /// page detaches itself from a ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop dw) { dw.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Sets page resources for elements that look up these brush keys, and also sets the card
        /// backgrounds directly; the picker is themed through the null-conditional call.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(System.Windows.Media.Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
            }
            var cardBg = isDarkMode ? ToBrush("#1E293B") : new SolidColorBrush(System.Windows.Media.Colors.White);
            cardList.Background = cardBg;
            cardForm.Background = cardBg;
            cardDates.Background = cardBg;
            cardDesc.Background = cardBg;
            cardActions.Background = cardBg;
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Sets the flow direction along with every label, so language 0 lays the page out right to
        /// left.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "أهداف الموظفين" : "Employee Goals";
            txtSubTitle.Text = ar ? "تحديد ومتابعة الأهداف الفردية للموظفين" : "Set and track individual employee goals";
            txtAddBtn.Text = ar ? "هدف جديد" : "New Goal";
            lblListTitle.Text = ar ? "الأهداف" : "Goals";
            lblFormTitle.Text = ar ? "بيانات الهدف" : "Goal Details";
            lblEmployee.Text = ar ? "الموظف" : "Employee";
            // The employee placeholder is set only when no employee is chosen, so a name that is
            // already shown is not overwritten.
            if (string.IsNullOrEmpty(_selectedEmpId))
                txtEmployee.Text = ar ? "— اختر الموظف —" : "— Select employee —";
            lblCategory.Text = ar ? "التصنيف" : "Category";
            lblGoalTitle.Text = ar ? "عنوان الهدف" : "Goal Title";
            lblPriority.Text = ar ? "الأولوية" : "Priority";
            lblStatus.Text = ar ? "الحالة" : "Status";
            catPerformance.Content = ar ? "📈 أداء" : "📈 Performance";
            catDevelopment.Content = ar ? "🎓 تطوير" : "🎓 Development";
            catProject.Content = ar ? "📊 مشروع" : "📊 Project";
            catBehavioral.Content = ar ? "🤝 سلوكي" : "🤝 Behavioral";
            catOther.Content = ar ? "📋 أخرى" : "📋 Other";
            priHigh.Content = ar ? "🔴 عالية" : "🔴 High";
            priMedium.Content = ar ? "🟡 متوسطة" : "🟡 Medium";
            priLow.Content = ar ? "🟢 منخفضة" : "🟢 Low";
            stNotStarted.Content = ar ? "⏳ لم يبدأ" : "⏳ Not Started";
            stInProgress.Content = ar ? "🔄 قيد التنفيذ" : "🔄 In Progress";
            stOnTrack.Content = ar ? "✅ على المسار" : "✅ On Track";
            stAtRisk.Content = ar ? "⚠\uFE0F في خطر" : "⚠\uFE0F At Risk";
            stCompleted.Content = ar ? "🏆 مكتمل" : "🏆 Completed";
            stCancelled.Content = ar ? "❌ ملغي" : "❌ Cancelled";
            lblDatesTitle.Text = ar ? "التواريخ والتقدم" : "Dates & Progress";
            lblStartDate.Text = ar ? "تاريخ البداية" : "Start Date";
            lblTargetDate.Text = ar ? "تاريخ الاستهداف" : "Target Date";
            lblProgress.Text = ar ? "نسبة الإنجاز (%)" : "Progress (%)";
            lblDescTitle.Text = ar ? "التفاصيل" : "Details";
            lblKPI.Text = ar ? "مؤشر الأداء المرتبط" : "Linked KPI";
            lblTargetValue.Text = ar ? "القيمة المستهدفة" : "Target Value";
            lblDescription.Text = ar ? "الوصف" : "Description";
            txtSaveBtn.Text = ar ? "حفظ" : "Save";
            txtDeleteBtn.Text = ar ? "حذف" : "Delete";
            txtClearBtn.Text = ar ? "تنظيف" : "Clear";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
