using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Employee.Employee2
{
    /// <summary>قائمة المعالين (التابعين) — الإضافة والتعديل عبر AddDependentPage.</summary>
    public partial class DependentsListPage : UserControl, IThemeable
    {
        /// <summary>
        /// Holds the full, unfiltered query result. Filter changes rebuild _filtered from this
        /// table without querying the database again.
        /// </summary>
        private DataTable _allData = new DataTable();
        private List<DependentRow> _filtered = new List<DependentRow>();
        private int _language;
        private bool _isDarkMode;
        private SyncService? _syncService;

        public DependentsListPage()
        {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // When access is denied the constructor stops here, so the page never loads data and
            // _allData stays an empty table.
            if (!PermissionGate.RequireAccess(this, "employees", true)) return;
            // If the sync service cannot be created the error is swallowed and _syncService stays
            // null. Deletes then go ahead without being tracked.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "employees");
        }

        private void LoadData()
        {
            try
            {
                // Language 0 is Arabic. The chosen column is used for the employee name, the
                // dependent name and the sort order.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // The LEFT JOIN keeps dependents whose employee is missing; their emp_name falls
                // back to the raw emp_id. dep_name uses the language column, then Arabic, then
                // English, and treats an empty string like NULL.
                _allData = DatabaseHelper.ExecuteQuery($@"SELECT d.Id, d.dep_code, d.emp_id, ISNULL(e.{nameCol}, d.emp_id) AS emp_name,
                        ISNULL(NULLIF(d.{nameCol},''), ISNULL(d.full_name_ar, d.full_name_en)) AS dep_name, ISNULL(d.relationship,'') AS relationship,
                        ISNULL(d.gender,'') AS gender, d.birth_date, ISNULL(d.national_id,'') AS national_id, ISNULL(d.is_insured, 0) AS is_insured
                    FROM dependents d
                    LEFT JOIN employees e ON d.emp_id = e.emp_code
                    ORDER BY e.{nameCol}, d.dep_code");
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allData.Rows.Count} معال" : $"Loaded {_allData.Rows.Count} dependents", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void ApplyFilters()
        {
            bool ar = _language == 0;
            // The search text is lowercased for the name checks. The national ID is compared
            // exactly as typed.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            // With no selection, or with the "All" tag, the relationship filter is off.
            string rel = (cmbRelationship.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";
            _filtered = new List<DependentRow>();
            foreach (DataRow r in _allData.Rows)
            {
                string relationship = r["relationship"]?.ToString() ?? "";
                if (rel != "All" && relationship != rel) continue;
                string emp = r["emp_name"]?.ToString() ?? "", name = r["dep_name"]?.ToString() ?? "", nid = r["national_id"]?.ToString() ?? "";
                // An empty search lets every row through. Otherwise a row needs a match in at
                // least one of the three fields.
                if (search.Length > 0 && !emp.ToLower().Contains(search) && !name.ToLower().Contains(search) && !nid.Contains(search)) continue;
                bool insured = DatabaseHelper.ToBool(r["is_insured"]);
                string gender = r["gender"]?.ToString() ?? "";
                string age = "—";
                if (r["birth_date"] != DBNull.Value)
                {
                    var b = Convert.ToDateTime(r["birth_date"]).Date;
                    // Subtract one when this year's birthday has not come yet. For example, born
                    // in June and checked in March with a year difference of 15 gives 14. A birth
                    // date in the future is clamped to 0 below.
                    int y = DateTime.Today.Year - b.Year; if (b > DateTime.Today.AddYears(-y)) y--;
                    age = ar ? $"{Math.Max(0, y)} سنة" : $"{Math.Max(0, y)} yrs";
                }
                _filtered.Add(new DependentRow
                {
                    dep_code = Convert.ToInt32(r["dep_code"]), emp_name = emp, full_name_ar = name,
                    relationship = relationship, relationship_display = RelText(relationship),
                    gender_display = gender == "Female" ? (ar ? "أنثى" : "Female") : gender == "Male" ? (ar ? "ذكر" : "Male") : gender,
                    age_display = age, national_id = nid, is_insured = insured,
                    ins_display = insured ? (ar ? "✓ مؤمَّن" : "✓ Insured") : (ar ? "غير مؤمَّن" : "Not insured"),
                    ins_bg = TB(insured ? "#DCFCE7" : "#F1F5F9"), ins_fg = TB(insured ? "#166534" : "#64748B")
                });
            }
            // A new list is assigned on every pass, so the grid rebinds instead of tracking
            // changes.
            dgDependents.ItemsSource = _filtered;
            txtTotalCount.Text = _filtered.Count.ToString();
            txtEmpty.Visibility = _filtered.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Only Arabic translates. Unknown values, and every value in English, are shown unchanged.
        /// </summary>
        private string RelText(string r) => _language == 0 ? r switch
        {
            "Spouse" => "زوج/زوجة", "Son" => "ابن", "Daughter" => "ابنة", "Father" => "أب", "Mother" => "أم",
            "Brother" => "أخ", "Sister" => "أخت", "Other" => "أخرى", _ => r
        } : r;

        private void TxtSearch_Changed(object s, TextChangedEventArgs e)
        {
            lblSearchHint.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Visible : Visibility.Collapsed;
            // Changes raised before the page is loaded are ignored. LoadData in the constructor
            // has already applied the filters by then.
            if (IsLoaded) ApplyFilters();
        }
        private void Filter_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) ApplyFilters(); }
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void BtnAdd_Click(object s, RoutedEventArgs e) => OpenDependentWindow(null);
        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            if (dgDependents.SelectedItem is DependentRow r) OpenDependentWindow(r.dep_code);
            else msgs.Show(_language == 0 ? "الرجاء اختيار معال" : "Please select a dependent");
        }
        private void DgDependents_DoubleClick(object s, MouseButtonEventArgs e) { if (dgDependents.SelectedItem is DependentRow r) OpenDependentWindow(r.dep_code); }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgDependents.SelectedItem is not DependentRow r) { msgs.Show(_language == 0 ? "الرجاء اختيار معال" : "Please select a dependent"); return; }
            if (MessageBox.Show(_language == 0 ? $"حذف {r.full_name_ar} من معالي {r.emp_name}؟" : $"Delete {r.full_name_ar} from {r.emp_name}'s dependents?",
                    "⚠️", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            try
            {
                _syncService?.TrackDelete("dependents", r.dep_code, new { dep_code = r.dep_code });
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM dependents WHERE dep_code = {r.dep_code}");
                // Reloading refreshes the grid, the count and the empty-state text after the row
                // is removed.
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void OpenDependentWindow(int? depCode)
        {
            try
            {
                var page = new AddDependentPage(depCode);
                var win = new Window
                {
                    Title = _language == 0 ? (depCode.HasValue ? "تعديل معال" : "إضافة معال") : (depCode.HasValue ? "Edit Dependent" : "Add Dependent"),
                    Content = page, Width = 1100, Height = 750, WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = Brushes.Transparent, ResizeMode = ResizeMode.NoResize
                };
                // Setting the owner is optional. If it fails, the dialog opens without an owner.
                try { var owner = Window.GetWindow(this); if (owner != null) win.Owner = owner; } catch { }
                page.Tag = win;
                win.ShowDialog();
                // Reloads after the dialog closes, whether or not anything was saved.
                LoadData();
            }
            catch (Exception ex) { msgs.Show((_language == 0 ? "خطأ: " : "Error: ") + ex.Message); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e) => new Work_Hub.Windows.DependentHelpWindow(_language, false) { Owner = Window.GetWindow(this) }.ShowDialog();
        /// <summary>
        /// This only hides the control. Nothing is closed or released.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside the desktop window the page closes through it. Otherwise the hosting
        /// ContentControl is cleared.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so the status bar still updates.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        private static SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            mainGrid.Background = TB(isDarkMode ? "#0F172A" : "#F1F5F9");
            Resources["PageBackgroundBrush"] = TB(isDarkMode ? "#0F172A" : "#F1F5F9");
            Resources["CardBackgroundBrush"] = isDarkMode ? TB("#1E293B") : Brushes.White;
            Resources["LabelForegroundBrush"] = TB(isDarkMode ? "#94A3B8" : "#64748B");
            Resources["ValueForegroundBrush"] = TB(isDarkMode ? "#E2E8F0" : "#1E293B");
            Resources["BorderBrush"] = TB(isDarkMode ? "#334155" : "#E2E8F0");
        }

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "المعالين" : "Dependents";
            lblSearchHint.Text = ar ? "بحث بالموظف أو اسم المعال أو الهوية…" : "Search by employee, dependent or ID…";
            itemAll.Content = ar ? "كل صلات القرابة" : "All relationships";
            itemSpouse.Content = RelText("Spouse"); itemSon.Content = RelText("Son"); itemDaughter.Content = RelText("Daughter");
            itemFather.Content = RelText("Father"); itemMother.Content = RelText("Mother"); itemOther.Content = RelText("Other");
            txtAddBtn.Text = ar ? "إضافة" : "Add"; txtEditBtn.Text = ar ? "تعديل" : "Edit"; txtDeleteBtn.Text = ar ? "حذف" : "Delete";
            colCode.Header = ar ? "الكود" : "Code"; colEmp.Header = ar ? "الموظف" : "Employee"; colName.Header = ar ? "المعال" : "Dependent";
            colRelationship.Header = ar ? "صلة القرابة" : "Relationship"; colGender.Header = ar ? "الجنس" : "Gender"; colAge.Header = ar ? "العمر" : "Age";
            colNationalId.Header = ar ? "رقم الهوية" : "National ID"; colInsured.Header = ar ? "التأمين" : "Insurance";
            txtEmpty.Text = ar ? "لا يوجد معالون" : "No dependents found";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
