/*
 * Shows a read-only, filterable grid of attendance permission records with summary counts. When
 * the page loads, it fills the employee picker from active employees. LoadData then reads the
 * non-deleted permission rows joined to employee names, turns each into a PermissionItem with
 * localized type and status text, and stores it in _allItems. ApplyFilters rebuilds
 * _filteredItems, which the grid is bound to, from _allItems using the selected employee, type
 * tag, status tag and search text, while UpdateSummary counts over the unfiltered list. The
 * _loading flag keeps filter handlers quiet while the page sets its own controls.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Windows;

namespace Work_Hub.Attendance.Attendance2
{
    /// <summary>
    /// Attendance Permissions (التأخير / الانصراف المبكر / المغادرة المؤقتة).
    /// Read-only page. Reads attendance_permissions joined to employees for the name;
    /// newest rows first. Time columns are shown as their stored text.
    /// </summary>
    public partial class AttendancePermissionsPage : UserControl, IThemeable
    {
        #region Fields
        /// <summary>
        /// Every row from the last LoadData, cleared and refilled on each refresh and never
        /// filtered, so the summary cards count all loaded rows whatever filters are set.
        /// </summary>
        private readonly ObservableCollection<PermissionItem> _allItems = new ObservableCollection<PermissionItem>();
        /// <summary>
        /// Bound once as the grid's ItemsSource in Page_Loaded; ApplyFilters clears and refills
        /// this same instance, so the binding stays valid across filter changes and refreshes.
        /// </summary>
        private readonly ObservableCollection<PermissionItem> _filteredItems = new ObservableCollection<PermissionItem>();
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value selects English. It is
        /// read from App.Language only in the constructor.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Starts true so that selection and text events raised before or during Page_Loaded do not
        /// run ApplyFilters before the data and grid binding are ready.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Holds the emp_code picked in the employee search; ApplyFilters compares it exactly with
        /// each item's EmployeeCode.
        /// </summary>
        private string _empFilter = "";   // "" = all employees
        #endregion

        #region Constructor
        public AttendancePermissionsPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Language is applied before theme; ApplyLanguage also sets the employee filter label,
            // which depends on _empFilter.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Set again here because Loaded can fire more than once in WPF, for example when the
            // page is re-attached to the visual tree.
            _loading = true;
            LoadEmployeesFilter();
            LoadData();
            // LoadData has already filled _filteredItems through ApplyFilters, so the grid shows
            // rows as soon as the source is assigned.
            dgPermissions.ItemsSource = _filteredItems;
            _loading = false;
        }
        #endregion

        #region Data
        /// <summary>
        /// Maps a stored permission_type code to its label in the current language; an unknown code
        /// is shown as stored and null becomes an empty string.
        /// </summary>
        private string TypeName(string? code)
        {
            return code switch
            {
                "LateArrival" => _language == 0 ? "تأخير صباحى" : "Late Arrival",
                "EarlyLeave" => _language == 0 ? "انصراف مبكر" : "Early Leave",
                "ShortLeave" => _language == 0 ? "مغادرة مؤقتة" : "Short Leave",
                "MissingIn" => _language == 0 ? "بصمة حضور منسية" : "Missed Check-in",
                "MissingOut" => _language == 0 ? "بصمة انصراف منسية" : "Missed Check-out",
                _ => code ?? ""
            };
        }

        /// <summary>Employee-name filter: all active employees (+ "all" row).</summary>
        private void LoadEmployeesFilter()
        {
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                // The first entry carries an empty code; selecting it sets _empFilter to "", which
                // turns the employee filter off.
                searchEmployee.AddItem(_language == 0 ? "كل الموظفين" : "All Employees", "");

                // The column name comes from a fixed pair chosen by _language, so only known
                // identifiers are interpolated into the SQL.
                string nameExpr = _language == 0 ? "full_name_ar" : "full_name_en";
                // Uses the localized name, falling back to English and then Arabic when it is
                // blank. A null is_active counts as active, and stored values '1' or 'true' in any
                // letter case also match.
                string sql = $@"
                    SELECT emp_code, ISNULL(NULLIF({nameExpr},''), ISNULL(NULLIF(full_name_en,''), full_name_ar)) AS Name
                    FROM employees
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')
                    ORDER BY Name";
                var dt = DatabaseHelper.ExecuteQuery(sql);
                foreach (DataRow row in dt.Rows)
                {
                    string? code = row["emp_code"]?.ToString();
                    string name = row["Name"]?.ToString() ?? "";
                    // A null emp_code becomes "", which behaves like the "all employees" entry
                    // when selected.
                    searchEmployee.AddItem(name, code ?? "");
                }
                // Restore the currently selected label
                txtEmployeeFilter.Text = string.IsNullOrEmpty(_empFilter)
                    ? (_language == 0 ? "كل الموظفين" : "All Employees")
                    : txtEmployeeFilter.Text;
            }
            catch { /* filter list is best-effort */ }
        }

        private void EmployeeFilter_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            popupEmployeeSearch.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e)
        {
            // A null code is treated as "all employees".
            _empFilter = e.Code ?? "";
            txtEmployeeFilter.Text = string.IsNullOrEmpty(_empFilter)
                ? (_language == 0 ? "كل الموظفين" : "All Employees")
                : e.Name;
            popupEmployeeSearch.IsOpen = false;
            // Filters are applied at once; this handler does not check _loading.
            ApplyFilters();
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e)
        {
            popupEmployeeSearch.IsOpen = false;
        }

        private void LoadData()
        {
            try
            {
                // Cleared before the query. If the query throws, _allItems stays empty, while
                // _filteredItems keeps its previous rows because ApplyFilters is skipped.
                _allItems.Clear();

                // In the SQL, emp_name falls back through the localized, English and Arabic names
                // and finally the raw emp_id. emp_search_names joins both names so a search in
                // either language can match. A null status becomes 'Pending', and rows are ordered
                // by newest date, then highest Id.
                string nameExpr = _language == 0 ? "full_name_ar" : "full_name_en";

                // LEFT JOIN to employees so a permission without a matching employee is never hidden.
                string sql = $@"
                    SELECT ap.permission_code, ap.permission_type, ap.permission_date,
                           ISNULL(ap.from_time,'') AS from_time, ISNULL(ap.to_time,'') AS to_time,
                           ISNULL(ap.hours,0) AS hours, ISNULL(ap.reason,'') AS reason,
                           ISNULL(ap.status,'Pending') AS status,
                           ISNULL(NULLIF(e.{nameExpr},''), ISNULL(NULLIF(e.full_name_en,''), ISNULL(NULLIF(e.full_name_ar,''), ap.emp_id))) AS emp_name, ap.emp_id,
                           ISNULL(e.full_name_ar,'') + ' ' + ISNULL(e.full_name_en,'') AS emp_search_names
                    FROM attendance_permissions ap
                    LEFT JOIN employees e ON ap.emp_id = e.emp_code
                    WHERE ISNULL(ap.is_deleted,0) = 0
                    ORDER BY ap.permission_date DESC, ap.Id DESC";

                var dt = DatabaseHelper.ExecuteQuery(sql);
                foreach (DataRow row in dt.Rows)
                {
                    string ptype = row["permission_type"]?.ToString() ?? "";
                    string fromT = row["from_time"]?.ToString() ?? "";
                    string toT = row["to_time"]?.ToString() ?? "";
                    // A null hours value counts as 0, which hides the hours suffix and shows "—"
                    // in HoursDisplay.
                    decimal hours = row["hours"] != DBNull.Value ? Convert.ToDecimal(row["hours"]) : 0m;
                    string status = row["status"]?.ToString() ?? "Pending";

                    // TIME: "HH:mm" or "HH:mm → HH:mm" (+ hours for ShortLeave).
                    string time;
                    // Only ShortLeave shows a range. For example, from 10:00, to 12:30 and hours
                    // 2.50 in English gives "10:00 → 12:30  (2.5h)". With no to-time only "10:00"
                    // remains, and 2.00 hours prints as "(2h)".
                    if (ptype == "ShortLeave")
                    {
                        string range = string.IsNullOrEmpty(toT) ? fromT : fromT + " → " + toT;
                        time = range + (hours > 0 ? $"  ({hours:0.##}{(_language == 0 ? "س" : "h")})" : "");
                    }
                    else
                    {
                        // Every other type shows only the from-time, even if a to-time is stored.
                        time = fromT;
                    }

                    // Raw codes are kept for filtering next to the localized display text, which
                    // is computed once here from the current _language.
                    _allItems.Add(new PermissionItem
                    {
                        PermissionCode = row["permission_code"]?.ToString() ?? "",
                        PermissionDate = row["permission_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["permission_date"]),
                        EmployeeName = row["emp_name"]?.ToString() ?? "",
                        EmployeeCode = row["emp_id"]?.ToString() ?? "",
                        EmployeeSearchNames = row["emp_search_names"]?.ToString() ?? "",
                        PermissionType = ptype,
                        TypeName = TypeName(ptype),
                        FromTime = fromT,
                        ToTime = toT,
                        Hours = hours,
                        TimeText = time,
                        FromDisplay = string.IsNullOrWhiteSpace(fromT) ? "—" : fromT,
                        ToDisplay = string.IsNullOrWhiteSpace(toT) ? "—" : toT,
                        HoursDisplay = hours > 0 ? hours.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : "—",
                        Reason = row["reason"]?.ToString() ?? "",
                        Status = status,
                        StatusText = StatusLabel(status),
                        StatusColor = StatusBrush(status)
                    });
                }

                // Filters run before the summary so the records count and the total cards both
                // reflect the newly loaded data.
                ApplyFilters();
                UpdateSummary();
                UpdateStatus(_language == 0 ? "تم تحميل الأذونات" : "Permissions loaded", true);
            }
            catch (Exception ex)
            {
                // On failure only the status line changes; the summary cards keep their previous
                // values.
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Unknown status values are shown as stored.
        /// </summary>
        private string StatusLabel(string s)
        {
            return s switch
            {
                "Approved" => _language == 0 ? "معتمد" : "Approved",
                "Rejected" => _language == 0 ? "مرفوض" : "Rejected",
                "Pending" => _language == 0 ? "معلق" : "Pending",
                _ => s
            };
        }

        /// <summary>
        /// Any status other than Approved or Rejected, including Pending and unknown values, gets
        /// the third brush.
        /// </summary>
        private SolidColorBrush StatusBrush(string s)
        {
            return s switch
            {
                "Approved" => Brush("#22C55E"),
                "Rejected" => Brush("#EF4444"),
                _ => Brush("#D97706"),
            };
        }
        #endregion

        #region Filtering
        /// <summary>
        /// Reads the filter state from the controls on every call. A missing selection or a Tag of
        /// "All" disables that filter. An item must pass every active filter, and for the search it
        /// is enough that one field contains the text.
        /// </summary>
        private void ApplyFilters()
        {
            string empFilter = _empFilter;                                   // "" = all
            string typeFilter = (cmbType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";
            string statusFilter = (cmbStatus.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";
            // Trimmed and lower-cased, so a whitespace-only search disables the text filter and
            // matching ignores letter case.
            string search = (txtSearch.Text ?? "").Trim().ToLower();

            _filteredItems.Clear();
            foreach (var item in _allItems)
            {
                if (!string.IsNullOrEmpty(empFilter) && item.EmployeeCode != empFilter) continue;
                if (typeFilter != "All" && item.PermissionType != typeFilter) continue;
                if (statusFilter != "All" && item.Status != statusFilter) continue;

                if (!string.IsNullOrEmpty(search))
                {
                    bool match = item.EmployeeName.ToLower().Contains(search)
                              || item.EmployeeSearchNames.ToLower().Contains(search)
                              || item.EmployeeCode.ToLower().Contains(search)
                              || EmpNoDisplay.Display(item.EmployeeCode).ToLower().Contains(search)
                              || item.PermissionCode.ToLower().Contains(search)
                              || item.Reason.ToLower().Contains(search);
                    if (!match) continue;
                }
                _filteredItems.Add(item);
            }
            // Shows the count after filtering, for example "7 records" in English.
            txtRecordsCount.Text = $"{_filteredItems.Count} {(_language == 0 ? "سجل" : "records")}";
        }

        /// <summary>
        /// Counts over _allItems only. For example, 10 rows with 4 Approved, 3 Pending, 2 Rejected
        /// and 1 other status show 10, 4, 3 and 2, because other statuses count only toward the
        /// total.
        /// </summary>
        private void UpdateSummary()
        {
            txtTotalCount.Text = _allItems.Count.ToString();
            txtApprovedCount.Text = _allItems.Count(i => i.Status == "Approved").ToString();
            txtPendingCount.Text = _allItems.Count(i => i.Status == "Pending").ToString();
            txtRejectedCount.Text = _allItems.Count(i => i.Status == "Rejected").ToString();

            txtTotalBadge.Text = _allItems.Count.ToString();
        }

        /// <summary>
        /// Both handlers return while _loading is set, so programmatic resets of the combos and
        /// search box do not refilter once per change.
        /// </summary>
        private void Filter_Changed(object sender, SelectionChangedEventArgs e) { if (_loading) return; ApplyFilters(); }
        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e) { if (_loading) return; ApplyFilters(); }

        private void BtnClearFilters_Click(object sender, RoutedEventArgs e)
        {
            // _loading suppresses the handlers fired by the four resets below, so the list is
            // filtered once at the end.
            _loading = true;
            _empFilter = "";
            txtEmployeeFilter.Text = _language == 0 ? "كل الموظفين" : "All Employees";
            // Both combos return to their first item.
            cmbType.SelectedIndex = 0;
            cmbStatus.SelectedIndex = 0;
            txtSearch.Text = "";
            _loading = false;
            ApplyFilters();
        }

        /// <summary>
        /// Reloads only the permission rows; the selected filters stay, and the employee picker
        /// list is not rebuilt.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();
        #endregion

        #region Events
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // Opens the help window as a modal dialog owned by the window hosting this page, using
            // the page's current language and theme.
            var w = new AttendancePermissionsHelpWindow(_language);
            w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog();
        }

        /// <summary>
        /// Only collapses the page; it stays loaded with its data and filters.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Closes through the desktop host when the page sits in that window type; otherwise it
            // clears the parent ContentControl.
            if (Window.GetWindow(this) is desktop desktop) desktop.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }
        #endregion

        #region Theme / Language / Status
        private void UpdateStatus(string msg, bool ok)
        {
            // A Toast failure is swallowed so the status text and indicator below are still
            // updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = Brush(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Creates a new brush on each call; ColorConverter throws if the string cannot be parsed
        /// as a color.
        /// </summary>
        private static SolidColorBrush Brush(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (_language == 0)
            {
                txtPageTitle.Text = "إدارة الأذونات";
                txtPageSubtitle.Text = "أذونات الحضور — تأخير / انصراف مبكر / مغادرة مؤقتة";
                lblTotalCard.Text = "إجمالي الأذونات"; lblApprovedCard.Text = "معتمد"; lblPendingCard.Text = "معلق"; lblRejectedCard.Text = "مرفوض";
                lblEmployee.Text = "الموظف:"; lblType.Text = "النوع:"; lblStatus.Text = "الحالة:"; lblSearch.Text = "بحث:";
                // The label is changed only when no employee is selected, so a chosen employee's
                // name is not overwritten.
                if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "كل الموظفين";
                txtRefreshBtn.Text = "تحديث"; txtClearBtn.Text = "مسح";
                lblGridTitle.Text = "سجل أذونات الحضور";

                colCode.Header = "رقم الإذن"; colEmpCode.Header = "رقم الموظف"; colEmployee.Header = "الموظف"; colType.Header = "النوع";
                colDate.Header = "التاريخ"; colFrom.Header = "من"; colTo.Header = "إلى"; colHours.Header = "الساعات";
                colReason.Header = "السبب"; colStatus.Header = "الحالة";

                itemAllTypes.Content = "كل الأنواع"; itemLate.Content = "تأخير صباحى"; itemEarly.Content = "انصراف مبكر";
                itemShort.Content = "مغادرة مؤقتة"; itemMissIn.Content = "بصمة حضور منسية"; itemMissOut.Content = "بصمة انصراف منسية";
                itemAllStatus.Content = "الكل"; itemPending.Content = "معلق"; itemApproved.Content = "معتمد"; itemRejected.Content = "مرفوض";
            }
            else
            {
                txtPageTitle.Text = "Permissions Management";
                txtPageSubtitle.Text = "Attendance permissions — late / early leave / short leave";
                lblTotalCard.Text = "Total"; lblApprovedCard.Text = "Approved"; lblPendingCard.Text = "Pending"; lblRejectedCard.Text = "Rejected";
                lblEmployee.Text = "Employee:"; lblType.Text = "Type:"; lblStatus.Text = "Status:"; lblSearch.Text = "Search:";
                // Same rule as in the Arabic branch: a selected employee's name is left in place.
                if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "All Employees";
                txtRefreshBtn.Text = "Refresh"; txtClearBtn.Text = "Clear";
                lblGridTitle.Text = "Attendance Permissions Log";

                colCode.Header = "Code"; colEmpCode.Header = "Employee No."; colEmployee.Header = "Employee"; colType.Header = "Type";
                colDate.Header = "Date"; colFrom.Header = "From"; colTo.Header = "To"; colHours.Header = "Hours";
                colReason.Header = "Reason"; colStatus.Header = "Status";

                itemAllTypes.Content = "All Types"; itemLate.Content = "Late Arrival"; itemEarly.Content = "Early Leave";
                itemShort.Content = "Short Leave"; itemMissIn.Content = "Missed Check-in"; itemMissOut.Content = "Missed Check-out";
                itemAllStatus.Content = "All"; itemPending.Content = "Pending"; itemApproved.Content = "Approved"; itemRejected.Content = "Rejected";
            }
        }

        /// <summary>
        /// Replaces the brush entries in the page's own Resources dictionary by key. It is public
        /// through IThemeable so a host can switch the theme after construction.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["PageBackgroundBrush"] = Brush("#0F172A");
                Resources["CardBackgroundBrush"] = Brush("#1E293B");
                Resources["LabelForegroundBrush"] = Brush("#94A3B8");
                Resources["ValueForegroundBrush"] = Brush("#F1F5F9");
                Resources["BorderBrush"] = Brush("#334155");
                Resources["GridHeaderBrush"] = Brush("#334155");
                Resources["GridRowBrush"] = Brush("#1E293B");
                Resources["GridAltRowBrush"] = Brush("#162032");
            }
            else
            {
                Resources["PageBackgroundBrush"] = Brush("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brush("#FFFFFF");
                Resources["LabelForegroundBrush"] = Brush("#64748B");
                Resources["ValueForegroundBrush"] = Brush("#1E293B");
                Resources["BorderBrush"] = Brush("#E2E8F0");
                Resources["GridHeaderBrush"] = Brush("#475569");
                Resources["GridRowBrush"] = Brush("#FFFFFF");
                Resources["GridAltRowBrush"] = Brush("#F8FAFC");
            }
            // The null-conditional call skips the picker when it is null.
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        #endregion

        #region Display Item
        /// <summary>
        /// One grid row. Raw fields such as PermissionType, Status and EmployeeCode drive
        /// filtering, while the Display and Text properties hold the strings shown in the grid.
        /// </summary>
        public class PermissionItem
        {
            public string PermissionCode { get; set; } = "";
            public DateTime? PermissionDate { get; set; }
            public string EmployeeName { get; set; } = "";
            public string EmployeeCode { get; set; } = "";
            public string EmployeeSearchNames { get; set; } = "";
            public string PermissionType { get; set; } = "";
            public string TypeName { get; set; } = "";
            public string FromTime { get; set; } = "";
            public string ToTime { get; set; } = "";
            public decimal Hours { get; set; }
            public string TimeText { get; set; } = "";
            /// <summary>
            /// "—" is the placeholder LoadData also uses when a time is blank or hours is 0.
            /// </summary>
            public string FromDisplay { get; set; } = "—";
            public string ToDisplay { get; set; } = "—";
            public string HoursDisplay { get; set; } = "—";
            public string Reason { get; set; } = "";
            public string Status { get; set; } = "Pending";
            public string StatusText { get; set; } = "";
            /// <summary>
            /// A fallback brush that LoadData replaces with the brush from StatusBrush.
            /// </summary>
            public SolidColorBrush StatusColor { get; set; } = new SolidColorBrush(Colors.Gray);
        }
        #endregion
    }
}
