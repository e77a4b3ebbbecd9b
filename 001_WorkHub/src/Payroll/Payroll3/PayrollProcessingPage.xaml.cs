/*
 * Holds the page's shared state and builds it. The constructor checks edit permission, creates the
 * sync service when a connection string exists, applies language and theme, and fills the period,
 * department and company combos. It then sets _loaded and loads the first period. _loaded gates
 * the change handlers, so the selection events raised while the combos are filled trigger no loads
 * or filters. GetPeriodId turns the selected period's tag into the numeric code that every payslip
 * query uses.
 */
using System.Data.SqlClient;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Tools;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Payroll.Payroll3
{
    public partial class PayrollProcessingPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects the Arabic-text branches throughout the page.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private SyncService _syncService;
        /// <summary>
        /// False until construction finishes; the combo handlers check it before loading or
        /// filtering.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Set by LoadSubsidiaries; decides whether the payslip query joins subsidiaries.
        /// </summary>
        private bool _hasSub;
        private List<PayrollRow> _allRows = new List<PayrollRow>();
        private List<PayrollRow> _filteredRows = new List<PayrollRow>();
        /// <summary>
        /// Empty means no company filter.
        /// </summary>
        private string _filterSubsidiaryId = "";
        // تقييد الموظفين المعروضين: null = بلا تقييد.
        private HashSet<string> _onlyEmps = null;
        /// <summary>
        /// One-shot project choice that LoadPayrollData applies and then clears.
        /// </summary>
        private string _pendingProject = null;

        // الشركة من سطر المسير، وإلا من بيانات الموظف
        private const string PsSub = "COALESCE(NULLIF(CONVERT(NVARCHAR(50), ps.subsidiary_id), N''), CONVERT(NVARCHAR(50), e.subsidiary_id))";
        /// <summary>
        /// True while the project combo is rebuilt, so its handler and the search and department
        /// handlers keep _onlyEmps.
        /// </summary>
        private bool _suspendPayFilter;
        private bool _hasLeaveInfo;
        // أعمدة محلية لا تُرسل مع الصف الكامل للمزامنة: المفتاح الذاتي وعلامات الجهاز
        private static readonly HashSet<string> _localOnlyColumns = new(StringComparer.OrdinalIgnoreCase) { "Id", "Iding", "pc_nm" };
        /// <summary>
        /// Amount due on an advance. Example: 3 installments of 500 with 1200 remaining gives 500;
        /// with 400 remaining, 500 is not less than 400, so 400 is due. A single installment always
        /// takes the remaining amount, or the full amount when remaining is null.
        /// </summary>
        internal const string AdvanceDueSql = "CASE WHEN ISNULL(installments,1) > 1 AND ISNULL(installment_amount,0) > 0 AND installment_amount < ISNULL(remaining_amount, amount) THEN installment_amount ELSE ISNULL(remaining_amount, amount) END";

        public PayrollProcessingPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // On denial the constructor stops here with _loaded still false, so no handler loads
            // data.
            if (!Services.PermissionGate.CanEdit("payroll")) { Services.PermissionGate.DenyAndClose(this, null); return; }
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "payroll", "ProcessPayrollForm");

            // If creation fails, _syncService stays null and the sync helpers return early.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadPeriods();
            LoadDepartments();
            LoadSubsidiaries();
            RefreshQuickBooksButton();
            Loaded += (s, e) => RefreshQuickBooksButton();
            // Set just before the first load so ApplyDeptFilter runs and binds the grid.
            _loaded = true;
            LoadPayrollData();
        }

        // إظهار الزر حسب تفعيل QuickBooks.
        private void RefreshQuickBooksButton()
        {
            btnQuickBooksExport.Visibility = QuickBooksJournal.Enabled
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
        }

        private void BtnQuickBooks_Click(object s, RoutedEventArgs e)
        {
            int periodId = GetPeriodId();
            // With no period selected the export window is not opened.
            if (periodId == 0) { UpdateStatus(_language == 0 ? "اختر الفترة" : "Select the period", false); return; }
            try
            {
                new QuickBooksExportWindow(periodId, _syncService) { Owner = Window.GetWindow(this) }.ShowDialog();
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        // ========== Load Subsidiaries ==========
        private void LoadSubsidiaries()
        {
            // The company combo starts at index 0; its change event fires before _loaded is set,
            // so _filterSubsidiaryId stays empty.
            var (items, showCombo, hasSub) = SubsidiaryFilter.Load(_language);
            _hasSub = hasSub;
            cmbSubsidiary.ItemsSource = items;
            cmbSubsidiary.DisplayMemberPath = "Name";
            cmbSubsidiary.SelectedValuePath = "Id";
            cmbSubsidiary.SelectedIndex = 0;
            System.Windows.Visibility vis = showCombo ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis;
            cmbSubsidiary.Visibility = vis;
            // عمود الشركة يتبع ظهور فلتر الشركة.
            if (colSubsidiary != null) colSubsidiary.Visibility = vis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        private void CmbSubsidiary_Changed(object s, SelectionChangedEventArgs e)
        {
            if (!_loaded) return;
            // A selected value that is not a string becomes empty, which clears the company
            // filter.
            _filterSubsidiaryId = cmbSubsidiary.SelectedValue as string ?? "";
            ApplyDeptFilter();
        }

        // ========== Load Periods ==========
        private void LoadPeriods()
        {
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({nameCol}, aname) AS pname, period_status
                    FROM pay_periods
                    ORDER BY pay_year DESC, pay_month DESC");

                foreach (DataRow row in dt.Rows)
                {
                    // A null status counts as Open, and any status not listed is shown as is.
                    string statusEn = row["period_status"]?.ToString() ?? "Open";
                    string statusAr = statusEn == "Processed" ? "معالج" :
                                      statusEn == "Closed" ? "مقفل" :
                                      statusEn == "Approved" ? "معتمد" :
                                      statusEn == "Open" ? "مفتوح" : statusEn;

                    cmbPeriod.Items.Add(new ComboBoxItem
                    {
                        Content = $"{row["pname"]} [{(_language == 0 ? statusAr : statusEn)}]",
                        Tag = row["code"].ToString()
                    });
                }

                // Periods are sorted newest first, so the newest is selected by default; its
                // change event is ignored until the constructor loads it.
                if (cmbPeriod.Items.Count > 0)
                    cmbPeriod.SelectedIndex = 0;
            }
            catch { }
        }

        private void LoadDepartments()
        {
            try
            {
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, ISNULL({nameCol}, aname) AS dname
                    FROM departments WHERE is_active=1
                    ORDER BY {nameCol}");

                foreach (DataRow row in dt.Rows)
                {
                    cmbDepartment.Items.Add(new ComboBoxItem
                    {
                        Content = row["dname"]?.ToString() ?? "",
                        Tag = row["code"].ToString()
                    });
                }
            }
            catch { }
        }

        private void CmbPeriod_Changed(object s, SelectionChangedEventArgs e) { if (_loaded) LoadPayrollData(); }
        /// <summary>
        /// A department choice clears the last-run restriction unless a rebuild is running.
        /// </summary>
        private void CmbDept_Changed(object s, SelectionChangedEventArgs e) { if (!_suspendPayFilter) _onlyEmps = null; if (_loaded) ApplyDeptFilter(); }

        /// <summary>
        /// Looks the tag up in pay_periods and returns its code as an int, doubling quotes for the
        /// N'...' literal.
        /// </summary>
        private int GetPeriodId()
        {
            string code = "";
            if (cmbPeriod.SelectedItem is ComboBoxItem item) code = item.Tag?.ToString() ?? "";
            if (string.IsNullOrEmpty(code)) return 0;
            return DatabaseHelper.ExecuteScalar<int>(
                $"SELECT TOP 1 code FROM pay_periods WHERE code=N'{code.Replace("'", "''")}'");
        }

        /// <summary>
        /// Returns the raw tag, with no database lookup.
        /// </summary>
        private string GetPeriodCode()
        {
            if (cmbPeriod.SelectedItem is ComboBoxItem item) return item.Tag?.ToString() ?? "";
            return "";
        }
    }
}
