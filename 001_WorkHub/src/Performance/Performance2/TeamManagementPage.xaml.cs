/*
 * Lets the user pick an active employee as a manager and move active employees between an
 * unassigned pool and that manager's team by rewriting employees.manager_id. The constructor
 * checks access, creates an optional SyncService, applies language and theme, and fills the
 * manager combo. Choosing a manager runs LoadLists, which queries both groups into _availableAll
 * and _teamAll; the two Refresh methods then filter those caches by search text into the list
 * boxes. Each action button runs one UPDATE over a comma-joined IN list, re-reads every changed
 * row for sync tracking, and then reloads both lists so the caches match the database again.
 * _selectedManagerCode is the shared state, and every action returns early while it is empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Performance.Performance2
{
    public partial class TeamManagementPage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once in the constructor; 0 selects the Arabic name and department columns, Arabic
        /// text and right-to-left layout, and any other value selects English.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Set by ApplyTheme and read by BuildEmpListItem, so rows already in the lists keep their
        /// colours until the next refresh rebuilds them.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// Empty means no manager is chosen; it is set from the combo item's Tag in
        /// CmbManager_Changed.
        /// </summary>
        private string _selectedManagerCode = "";
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws; every sync call checks for
        /// null and skips tracking.
        /// </summary>
        private readonly SyncService _syncService;

        /// <summary>
        /// Unfiltered results of the last LoadLists. Searching filters these in memory without a
        /// new query, and AssignAll/RemoveAll act on the whole cache rather than on the filtered
        /// view.
        /// </summary>
        private List<EmpItem> _availableAll = new();
        private List<EmpItem> _teamAll = new();

        public TeamManagementPage()
        {
            InitializeComponent();
            // When the access check fails the constructor returns here, so language, theme and
            // manager loading never run and _language keeps its default 0.
            if (!PermissionGate.RequireAccess(this, "performance", autoClose: true)) return;
            // Applied on Loaded, after the XAML buttons are part of the visual tree.
            Loaded += (_, _) => PermissionGate.ApplyToButtons(this, "performance");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // Any exception while creating the sync service is swallowed, leaving _syncService
            // null so the page still works without sync tracking.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // ApplyTheme runs before LoadManagers, so _isDarkMode is set before any list item can
            // be built.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadManagers();
        }

        // ══════════════════════════════════════════════════════════════
        #region Loading
        // ══════════════════════════════════════════════════════════════

        private void LoadManagers()
        {
            // Clearing first keeps repeated calls from duplicating entries.
            cmbManager.Items.Clear();

            // Placeholder with an empty Tag; selecting it yields an empty manager code, and
            // CmbManager_Changed then clears both lists.
            cmbManager.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "-- اختر المدير --" : "-- Select Manager --",
                Tag = ""
            });

            try
            {
                // nameCol is always one of two fixed column names, and it serves both for the
                // selected name and for the sort order.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, {nameCol} as ename FROM employees WHERE is_active = 1 ORDER BY {nameCol}");

                // Each row becomes an item whose text is "code - name" (for example "E01 - "
                // followed by the name) and whose Tag holds the bare code used for queries.
                foreach (DataRow row in dt.Rows)
                {
                    string code = row["emp_code"]?.ToString() ?? "";
                    string name = row["ename"]?.ToString() ?? "";
                    cmbManager.Items.Add(new ComboBoxItem
                    {
                        Content = $"{code} - {name}",
                        Tag = code
                    });
                }
            }
            catch { }

            // Index 0 is always the placeholder, so the combo starts with no manager chosen; if
            // the query failed, the placeholder is the only item.
            cmbManager.SelectedIndex = 0;
        }

        private void LoadLists()
        {
            try
            {
                // Safe doubles single quotes and trims, so a code such as O'N is embedded as
                // N'O''N' inside the string literal.
                string safeMgr = Safe(_selectedManagerCode);
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // deptCol is used for both departments and job_titles, so both tables are read
                // through the same aname/ename column names.
                string deptCol = _language == 0 ? "aname" : "ename";

                // Team members
                var teamDt = DatabaseHelper.ExecuteQuery(
                    $@"
                    SELECT e.emp_code, e.{nameCol} as ename,
                           ISNULL(d.{deptCol},'') as dept, ISNULL(j.{deptCol},'') as job
                    FROM employees e
                    LEFT JOIN departments d ON d.code = e.dept_id
                    LEFT JOIN job_titles j ON j.code = e.job_title_id
                    WHERE e.manager_id = N'{safeMgr}' AND e.is_active = 1
                    ORDER BY e.{nameCol}");
                // Team = active employees whose manager_id equals the selected code.
                _teamAll = ParseEmployeeRows(teamDt);

                // Available (no manager assigned)
                var availDt = DatabaseHelper.ExecuteQuery(
                    $@"
                    SELECT e.emp_code, e.{nameCol} as ename,
                           ISNULL(d.{deptCol},'') as dept, ISNULL(j.{deptCol},'') as job
                    FROM employees e
                    LEFT JOIN departments d ON d.code = e.dept_id
                    LEFT JOIN job_titles j ON j.code = e.job_title_id
                    WHERE (e.manager_id IS NULL OR e.manager_id = '' OR e.manager_id = '0')
                      AND e.emp_code != N'{safeMgr}' AND e.is_active = 1
                    ORDER BY e.{nameCol}");
                // Available = active employees with manager_id NULL, empty or '0', excluding the
                // manager. Employees assigned to a different manager appear in neither list.
                _availableAll = ParseEmployeeRows(availDt);

                // Both lists are rebuilt with whatever search text is currently typed.
                RefreshAvailableList();
                RefreshTeamList();

                // This counter shows the unfiltered team size, while txtTeamCount shows only the
                // filtered count.
                txtTeamMemberCount.Text = _teamAll.Count.ToString();
            }
            catch (Exception ex)
            {
                // On failure the message goes to the status bar and the list boxes are not
                // rebuilt.
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Reads the emp_code/ename/dept/job aliases produced by the LoadLists queries; DBNull
        /// cells turn into empty strings through ToString.
        /// </summary>
        private static List<EmpItem> ParseEmployeeRows(DataTable dt)
        {
            var list = new List<EmpItem>();
            foreach (DataRow row in dt.Rows)
            {
                list.Add(new EmpItem
                {
                    EmpCode = row["emp_code"]?.ToString() ?? "",
                    Name = row["ename"]?.ToString() ?? "",
                    Dept = row["dept"]?.ToString() ?? "",
                    Job = row["job"]?.ToString() ?? "",
                });
            }
            return list;
        }

        #endregion

        // ══════════════════════════════════════════════════════════════
        #region List Rendering
        // ══════════════════════════════════════════════════════════════

        private void RefreshAvailableList()
        {
            // The search is trimmed and lowercased and matched as a substring against name, code
            // and department, but not against job; for example "sal" matches the department
            // "Sales".
            string search = txtSearchAvailable.Text?.Trim().ToLower() ?? "";
            // The list is rebuilt from scratch on every call, so any current selection is lost
            // whenever the search text changes.
            lstAvailable.Items.Clear();

            // With no search text the cache itself is used, without making a copy.
            var filtered = string.IsNullOrEmpty(search)
                ? _availableAll
                : _availableAll.Where(e =>
                    e.Name.ToLower().Contains(search) ||
                    e.EmpCode.ToLower().Contains(search) ||
                    e.Dept.ToLower().Contains(search)).ToList();

            foreach (var emp in filtered)
                lstAvailable.Items.Add(BuildEmpListItem(emp, false));

            // Shows the count after filtering, not the cache size.
            txtAvailableCount.Text = filtered.Count.ToString();
        }

        /// <summary>
        /// Mirrors RefreshAvailableList over _teamAll, using the team search box and counter.
        /// </summary>
        private void RefreshTeamList()
        {
            string search = txtSearchTeam.Text?.Trim().ToLower() ?? "";
            lstTeam.Items.Clear();

            var filtered = string.IsNullOrEmpty(search)
                ? _teamAll
                : _teamAll.Where(e =>
                    e.Name.ToLower().Contains(search) ||
                    e.EmpCode.ToLower().Contains(search) ||
                    e.Dept.ToLower().Contains(search)).ToList();

            foreach (var emp in filtered)
                lstTeam.Items.Add(BuildEmpListItem(emp, true));

            txtTeamCount.Text = filtered.Count.ToString();
        }

        /// <summary>
        /// Builds the visual row for one employee. The Tag carries the EmpItem so
        /// GetSelectedEmployees can recover it, and isTeam chooses the background and the badge.
        /// </summary>
        private ListBoxItem BuildEmpListItem(EmpItem emp, bool isTeam)
        {
            var item = new ListBoxItem
            {
                Tag = emp,
                Padding = new Thickness(10, 8, 10, 8),
                Margin = new Thickness(0, 0, 0, 4)
            };

            // The light palette differs between the two lists, while in dark mode both lists use
            // the same background.
            var bgBrush = isTeam
                ? (SolidColorBrush)ToBrush(_isDarkMode ? "#334155" : "#ECFDF5")
                : (SolidColorBrush)ToBrush(_isDarkMode ? "#334155" : "#FFF7ED");

            var border = new Border
            {
                Background = bgBrush,
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12, 8, 12, 8)
            };

            // Column 0 is star-sized so the details take the free width; column 1 is auto-sized
            // for the badge.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Left: name + details
            var leftPanel = new StackPanel();
            leftPanel.Children.Add(new TextBlock
            {
                Text = emp.Name,
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = ToBrush(_isDarkMode ? "#E2E8F0" : "#1E293B")
            });

            var detailPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 3, 0, 0) };
            detailPanel.Children.Add(new TextBlock
            {
                Text = emp.EmpCode,
                FontSize = 11,
                Foreground = ToBrush("#94A3B8"),
                Margin = new Thickness(0, 0, 10, 0)
            });
            // Department and job blocks are added only when non-empty, so rows without them show
            // no stray icon.
            if (!string.IsNullOrEmpty(emp.Dept))
            {
                detailPanel.Children.Add(new TextBlock
                {
                    Text = "🏢 " + emp.Dept,
                    FontSize = 11,
                    Foreground = ToBrush("#94A3B8"),
                    Margin = new Thickness(0, 0, 10, 0)
                });
            }
            if (!string.IsNullOrEmpty(emp.Job))
            {
                detailPanel.Children.Add(new TextBlock
                {
                    Text = "💼 " + emp.Job,
                    FontSize = 11,
                    Foreground = ToBrush("#94A3B8")
                });
            }
            leftPanel.Children.Add(detailPanel);
            Grid.SetColumn(leftPanel, 0);
            grid.Children.Add(leftPanel);

            // Right: action indicator
            var actIcon = new Border
            {
                Background = ToBrush(isTeam ? "#0891B2" : "#F59E0B"),
                CornerRadius = new CornerRadius(6),
                Width = 28,
                Height = 28,
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = isTeam ? "✓" : "○",
                    FontSize = 14,
                    Foreground = Brushes.White,
                    FontWeight = FontWeights.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            Grid.SetColumn(actIcon, 1);
            grid.Children.Add(actIcon);

            border.Child = grid;
            item.Content = border;
            return item;
        }

        #endregion

        // ══════════════════════════════════════════════════════════════
        #region Sync Helper
        // ══════════════════════════════════════════════════════════════

        /// <summary>
        /// Track the full employee row update for sync so managed changes propagate correctly.
        /// </summary>
        private void SyncEmployeeFullRow(string empCode)
        {
            // Re-reads the employee row after an update and passes the whole row to TrackUpdate,
            // keyed by emp_code, so the tracked snapshot carries the new manager_id. It returns
            // silently without a sync service or a matching row, and any failure is swallowed.
            if (_syncService == null) return;
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT * FROM employees WHERE emp_code = N'" + Safe(empCode) + "'");
                // A code that no longer matches any row produces nothing to track.
                if (dt == null || dt.Rows.Count == 0) return;

                var r = dt.Rows[0];
                // A NULL Id is sent as 0.
                int id = r["Id"] != DBNull.Value ? Convert.ToInt32(r["Id"]) : 0;

                // Each column is copied from the row as read, DBNull included; the first object
                // identifies the row by emp_code.
                _syncService.TrackUpdate("employees", id,
                    new { emp_code = empCode },
                    new
                    {
                        emp_code = r["emp_code"],
                        first_name_ar = r["first_name_ar"],
                        second_name_ar = r["second_name_ar"],
                        third_name_ar = r["third_name_ar"],
                        last_name_ar = r["last_name_ar"],
                        first_name_en = r["first_name_en"],
                        second_name_en = r["second_name_en"],
                        third_name_en = r["third_name_en"],
                        last_name_en = r["last_name_en"],
                        full_name_ar = r["full_name_ar"],
                        full_name_en = r["full_name_en"],
                        gender = r["gender"],
                        birth_date = r["birth_date"],
                        nationality_id = r["nationality_id"],
                        marital_status_id = r["marital_status_id"],
                        blood_type_id = r["blood_type_id"],
                        religion = r["religion"],
                        national_id = r["national_id"],
                        national_id_expiry = r["national_id_expiry"],
                        passport_no = r["passport_no"],
                        passport_expiry = r["passport_expiry"],
                        phone = r["phone"],
                        mobile = r["mobile"],
                        email = r["email"],
                        personal_email = r["personal_email"],
                        address = r["address"],
                        city = r["city"],
                        country = r["country"],
                        dept_id = r["dept_id"],
                        job_title_id = r["job_title_id"],
                        job_grade_id = r["job_grade_id"],
                        manager_id = r["manager_id"],
                        hire_date = r["hire_date"],
                        probation_end_date = r["probation_end_date"],
                        contract_type = r["contract_type"],
                        contract_start = r["contract_start"],
                        contract_end = r["contract_end"],
                        qualification_id = r["qualification_id"],
                        specialization = r["specialization"],
                        university = r["university"],
                        basic_salary = r["basic_salary"],
                        currency_code = r["currency_code"],
                        payment_method = r["payment_method"],
                        emp_bank_name = r["emp_bank_name"],
                        transfer_bank_id = r["transfer_bank_id"],
                        bank_short_name = r["bank_short_name"],
                        bank_account_no = r["bank_account_no"],
                        iban = r["iban"],
                        social_insurance_no = r["social_insurance_no"],
                        emp_status = r["emp_status"],
                        is_active = r["is_active"],
                        termination_date = r["termination_date"],
                        notes = r["notes"],
                        photo_path = r["photo_path"],
                        app_activation_code = r["app_activation_code"],
                        app_activation_expiry = r["app_activation_expiry"],
                        subsidiary_id = r["subsidiary_id"],
                        shift_id = r["shift_id"],
                        company_id = r["company_id"],
                    }
                );
            }
            catch { }
        }

        #endregion

        // ══════════════════════════════════════════════════════════════
        #region Actions
        // ══════════════════════════════════════════════════════════════

        private void BtnAssign_Click(object sender, RoutedEventArgs e)
        {
            // Edit permission is checked again at click time, independent of the button state
            // applied on Loaded.
            if (!PermissionGate.CanEdit("performance")) { msgs.Show(App.Language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // With no manager chosen the click does nothing.
            if (string.IsNullOrEmpty(_selectedManagerCode))
                return;

            // Only rows selected in the visible, possibly filtered list are assigned.
            var selected = GetSelectedEmployees(lstAvailable);
            if (selected.Count == 0)
            {
                UpdateStatus(_language == 0 ? "اختر موظفاً واحداً على الأقل" : "Select at least one employee", false);
                return;
            }

            try
            {
                // Builds the IN list; for example codes E1 and E2 become N'E1',N'E2'.
                string empCodes = string.Join(",",
                    selected.Select(emp => "N'" + Safe(emp.EmpCode) + "'"));

                // A single UPDATE covers all selected employees.
                DatabaseHelper.ExecuteNonQuery(
                    $"UPDATE employees SET manager_id = N'{Safe(_selectedManagerCode)}' WHERE emp_code IN ({empCodes})");

                // Sync runs after the UPDATE so each re-read row already holds the new manager_id;
                // this costs one extra query per employee.
                if (_syncService != null)
                    foreach (var emp in selected)
                        SyncEmployeeFullRow(emp.EmpCode);

                // Both lists are reloaded from the database instead of moving items in memory, so
                // caches and counters reflect the stored state.
                LoadLists();
                UpdateStatus(_language == 0
                    ? $"✅ تم إضافة {selected.Count} موظف للفريق"
                    : $"✅ Added {selected.Count} employee(s) to team", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Unlike assigning, removal asks for confirmation first.
        /// </summary>
        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (!PermissionGate.CanEdit("performance")) { msgs.Show(App.Language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (string.IsNullOrEmpty(_selectedManagerCode))
                return;

            var selected = GetSelectedEmployees(lstTeam);
            if (selected.Count == 0)
            {
                UpdateStatus(_language == 0 ? "اختر موظفاً واحداً على الأقل" : "Select at least one employee", false);
                return;
            }

            bool isAr = _language == 0;
            var msg = isAr
                ? $"هل تريد إزالة {selected.Count} موظف من الفريق؟"
                : $"Remove {selected.Count} employee(s) from team?";
            if (MessageBox.Show(msg, isAr ? "تأكيد" : "Confirm",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            try
            {
                string empCodes = string.Join(",",
                    selected.Select(emp => "N'" + Safe(emp.EmpCode) + "'"));

                // Setting manager_id to NULL makes these employees match the unassigned condition,
                // so they reappear in the available list on reload.
                DatabaseHelper.ExecuteNonQuery(
                    "UPDATE employees SET manager_id = NULL WHERE emp_code IN (" + empCodes + ")");

                if (_syncService != null)
                    foreach (var emp in selected)
                        SyncEmployeeFullRow(emp.EmpCode);

                LoadLists();
                UpdateStatus(isAr
                    ? $"✅ تم إزالة {selected.Count} موظف من الفريق"
                    : $"✅ Removed {selected.Count} employee(s) from team", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Acts on the whole _availableAll cache regardless of the search filter, and the
        /// confirmation shows that full count.
        /// </summary>
        private void BtnAssignAll_Click(object sender, RoutedEventArgs e)
        {
            if (!PermissionGate.CanEdit("performance")) { msgs.Show(App.Language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // Also returns when the cache is empty, which avoids building an empty IN list.
            if (string.IsNullOrEmpty(_selectedManagerCode) || _availableAll.Count == 0)
                return;

            bool isAr = _language == 0;
            var msg = isAr
                ? $"هل تريد إضافة جميع الموظفين المتاحين ({_availableAll.Count}) للفريق؟"
                : $"Assign all available employees ({_availableAll.Count}) to this team?";
            if (MessageBox.Show(msg, isAr ? "تأكيد" : "Confirm",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            try
            {
                string empCodes = string.Join(",",
                    _availableAll.Select(emp => "N'" + Safe(emp.EmpCode) + "'"));

                DatabaseHelper.ExecuteNonQuery(
                    $"UPDATE employees SET manager_id = N'{Safe(_selectedManagerCode)}' WHERE emp_code IN ({empCodes})");

                if (_syncService != null)
                    foreach (var emp in _availableAll)
                        SyncEmployeeFullRow(emp.EmpCode);

                LoadLists();
                UpdateStatus(isAr ? "✅ تم إضافة الجميع" : "✅ All assigned", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Clears the manager for every cached team member, ignoring the search filter; the warning
        /// icon marks the broader effect.
        /// </summary>
        private void BtnRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            if (!PermissionGate.CanEdit("performance")) { msgs.Show(App.Language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // An empty team returns before any prompt or query.
            if (string.IsNullOrEmpty(_selectedManagerCode) || _teamAll.Count == 0)
                return;

            bool isAr = _language == 0;
            var msg = isAr
                ? $"هل تريد إزالة جميع أعضاء الفريق ({_teamAll.Count})؟"
                : $"Remove all team members ({_teamAll.Count})?";
            if (MessageBox.Show(msg, isAr ? "تأكيد" : "Confirm",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            try
            {
                string empCodes = string.Join(",",
                    _teamAll.Select(emp => "N'" + Safe(emp.EmpCode) + "'"));

                DatabaseHelper.ExecuteNonQuery(
                    "UPDATE employees SET manager_id = NULL WHERE emp_code IN (" + empCodes + ")");

                if (_syncService != null)
                    foreach (var emp in _teamAll)
                        SyncEmployeeFullRow(emp.EmpCode);

                LoadLists();
                UpdateStatus(isAr ? "✅ تم إزالة الجميع" : "✅ All removed", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        #endregion

        // ══════════════════════════════════════════════════════════════
        #region Events
        // ══════════════════════════════════════════════════════════════

        private void CmbManager_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Both the placeholder's "" Tag and a null selection (for example after Items.Clear)
            // give an empty code.
            var item = cmbManager.SelectedItem as ComboBoxItem;
            _selectedManagerCode = item?.Tag?.ToString() ?? "";

            if (string.IsNullOrEmpty(_selectedManagerCode))
            {
                // With no manager, the caches, lists and all three counters are reset directly
                // without querying.
                _availableAll.Clear();
                _teamAll.Clear();
                lstAvailable.Items.Clear();
                lstTeam.Items.Clear();
                txtAvailableCount.Text = "0";
                txtTeamCount.Text = "0";
                txtTeamMemberCount.Text = "0";
                return;
            }

            LoadLists();
        }

        private void TxtSearchAvailable_Changed(object sender, TextChangedEventArgs e)
        {
            RefreshAvailableList();
        }

        private void TxtSearchTeam_Changed(object sender, TextChangedEventArgs e)
        {
            RefreshTeamList();
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window is modal and owned by the hosting window.
            var helpWin = new TeamManagementHelpWindow(_language);
            helpWin.Owner = Window.GetWindow(this);
            helpWin.ShowDialog();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the page; the caches and the selected manager remain in place.
            Visibility = Visibility.Collapsed;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // When the hosting window is a desktop, its CloseCurrentPage is used; otherwise the
            // page detaches itself from a ContentControl parent.
            if (Window.GetWindow(this) is desktop desktop)
                desktop.CloseCurrentPage();
            else if (Parent is ContentControl cc)
                cc.Content = null;
        }

        #endregion

        // ══════════════════════════════════════════════════════════════
        #region Helpers
        // ══════════════════════════════════════════════════════════════

        private static string Safe(string text)
            => (text ?? "").Replace("'", "''").Trim();

        private static SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// The Cast assumes every item is a ListBoxItem, which holds because both lists are filled
        /// only through BuildEmpListItem; items whose Tag is not an EmpItem are dropped.
        /// </summary>
        private static List<EmpItem> GetSelectedEmployees(ListBox listBox)
        {
            return listBox.SelectedItems
                .Cast<ListBoxItem>()
                .Select(i => i.Tag as EmpItem)
                .Where(x => x != null)
                .ToList();
        }

        private void UpdateStatus(string msg, bool isSuccess)
        {
            // Toast failures are ignored, so the status text and indicator below are still
            // updated.
            try { Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            // The indicator uses one colour for success and another for failure.
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        #endregion

        // ══════════════════════════════════════════════════════════════
        #region Theme
        // ══════════════════════════════════════════════════════════════

        public void ApplyTheme(bool isDarkMode)
        {
            // Stores the mode so that rows built later match it; rows already shown keep their old
            // colours until the next refresh.
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                // Updates the page's resource dictionary entries under these keys for both the
                // dark and the light palette.
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
            }

            // Card backgrounds are set directly as well, with the same values as
            // CardBackgroundBrush.
            var cardBg = isDarkMode ? ToBrush("#1E293B") : new SolidColorBrush(Colors.White);
            cardManagerSelector.Background = cardBg;
            cardAvailable.Background = cardBg;
            cardTeam.Background = cardBg;
        }

        #endregion

        // ══════════════════════════════════════════════════════════════
        #region Language
        // ══════════════════════════════════════════════════════════════

        private void ApplyLanguage()
        {
            bool isAr = _language == 0;
            // Arabic mirrors the whole page to right-to-left.
            FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text = isAr ? "إدارة فِرَق العمل" : "Team Management";
            txtSubTitle.Text = isAr ? "ربط الموظفين بالمدراء المسؤولين" : "Assign employees to their managers";
            lblSelectManager.Text = isAr ? "اختر المدير:" : "Select Manager:";
            // The leading space separates this label from the member count shown before it.
            lblMembers.Text = isAr ? " أعضاء" : " members";
            lblAvailableTitle.Text = isAr ? "الموظفون المتاحون" : "Available Employees";
            lblTeamTitle.Text = isAr ? "أعضاء الفريق" : "Team Members";
            txtStatus.Text = isAr ? "جاهز" : "Ready";
        }

        #endregion

        // ══════════════════════════════════════════════════════════════
        #region EmpItem
        // ══════════════════════════════════════════════════════════════

        private class EmpItem
        {
            public string EmpCode { get; set; } = "";
            public string Name { get; set; } = "";
            public string Dept { get; set; } = "";
            public string Job { get; set; } = "";
            /// <summary>
            /// Produces the same "code - name" text as the manager combo items.
            /// </summary>
            public override string ToString() => $"{EmpCode} - {Name}";
        }

        #endregion
    }
}
