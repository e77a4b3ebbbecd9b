/*
 * Shows a paged, searchable grid of emergency contacts joined to their employees' names, with
 * cards counting primary and secondary contacts that also act as filters. LoadData reads every row
 * into _allData and counts them with UpdateStats. ApplyFilters rebuilds _filteredData from that
 * table using the search text and the chosen card, then puts one page of it into the grid; each
 * filter, paging and page-size handler changes the shared fields and calls ApplyFilters again.
 * Adding and editing open a modal window and reload afterwards, while deleting removes rows by
 * contact_code, records the delete through the sync service when one exists, and reloads. Printing
 * copies the filtered rows into static App report fields before opening a print preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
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
    public partial class EmergencyContactsListPage : UserControl, IThemeable
    {
        /// <summary>
        /// Holds the full query result; filtering and paging read from this table without going
        /// back to the database.
        /// </summary>
        private DataTable _allData = new DataTable();
        /// <summary>
        /// Rows that passed the current search and card filter across all pages; printing uses this
        /// whole list, not only the visible page.
        /// </summary>
        private List<EmergencyRow> _filteredData = new();
        /// <summary>
        /// Page numbers start at 1; ApplyFilters recomputes _totalPages and never lets it fall
        /// below 1.
        /// </summary>
        private int _currentPage = 1, _pageSize = 25, _totalPages = 1;
        /// <summary>
        /// Empty means no card filter; otherwise it is the Tag text of the clicked card, and
        /// ApplyFilters acts only on "Primary" and "Secondary".
        /// </summary>
        private string _statFilter = "";
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or its constructor throws, and deleting
        /// then skips sync tracking.
        /// </summary>
        private SyncService? _syncService;

        public EmergencyContactsListPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // If access is refused the constructor returns here, so the page is neither localised,
            // themed nor loaded.
            if (!Services.PermissionGate.RequireAccess(this, "employees", true)) return;
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // Language is applied before LoadData so the column headers and status text are set
            // before the first page is built.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();

            this.Loaded += (s, e) =>
            {
                // Button permissions are applied each time the Loaded event fires.
                Services.PermissionGate.ApplyToButtons(this, "employees");
            };
        }

        // ═══ Load ═══
        private void LoadData()
        {
            try
            {
                // The name column depends on the language, so emp_name holds the Arabic or the
                // English name; the LEFT JOIN keeps contacts with no matching employee, leaving
                // emp_name null.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                _allData = DatabaseHelper.ExecuteQuery(
                    $"SELECT c.*, e.{nameCol} as emp_name " +
                    $"FROM emergency_contacts c " +
                    $"LEFT JOIN employees e ON c.emp_id=e.emp_Code " +
                    $"    ORDER BY c.Id DESC");
                // Counts are taken over the full table, so the cards do not change as the search
                // narrows the grid.
                UpdateStats();
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allData.Rows.Count} جهة اتصال" : $"Loaded {_allData.Rows.Count} contacts", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Each row counts as either primary or secondary, and a null is_primary counts as
        /// secondary, so primary plus secondary always equals total; for example 10 rows with 3
        /// true and 2 null give 3 primary and 7 secondary.
        /// </summary>
        private void UpdateStats()
        {
            int total = 0, primary = 0, secondary = 0;
            foreach (DataRow r in _allData.Rows)
            {
                total++;
                if (r["is_primary"] != DBNull.Value && Convert.ToBoolean(r["is_primary"])) primary++; else secondary++;
            }
            txtStatAll.Text = total.ToString();
            txtStatPrimary.Text = primary.ToString();
            txtStatSecondary.Text = secondary.ToString();
            txtTotalCount.Text = total.ToString();
        }

        private void ApplyFilters()
        {
            // The trimmed, lower-cased text is matched as a substring of the employee name,
            // contact name or mobile; an empty search keeps every row.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            _filteredData = new List<EmergencyRow>();

            foreach (DataRow r in _allData.Rows)
            {
                string emp = r["emp_name"]?.ToString()?.ToLower() ?? "";
                string name = r["contact_name"]?.ToString()?.ToLower() ?? "";
                string mob = r["mobile"]?.ToString()?.ToLower() ?? "";
                if (!string.IsNullOrEmpty(search) && !emp.Contains(search) && !name.Contains(search) && !mob.Contains(search)) continue;

                // A null flag is treated as secondary, matching UpdateStats, so with no search the
                // card counts equal the rows each card filter shows.
                bool isPrimary = r["is_primary"] != DBNull.Value && Convert.ToBoolean(r["is_primary"]);
                if (_statFilter == "Primary" && !isPrimary) continue;
                if (_statFilter == "Secondary" && isPrimary) continue;

                string rel = r["relationship"]?.ToString() ?? "";
                // Display text and badge colours are computed here, once per row, so the grid
                // binds to ready-made values instead of converting them itself.
                _filteredData.Add(new EmergencyRow
                {
                    Id = Convert.ToInt32(r["Id"]),
                    contact_code = r["contact_code"] != DBNull.Value ? Convert.ToInt32(r["contact_code"]) : 0,
                    emp_name = r["emp_name"]?.ToString() ?? "",
                    contact_name = r["contact_name"]?.ToString() ?? "",
                    relationship = rel,
                    relationship_display = GetRelDisplay(rel),
                    mobile = r["mobile"]?.ToString() ?? "",
                    phone = r["phone"]?.ToString() ?? "",
                    is_primary = isPrimary,
                    primary_display = isPrimary ? (_language == 0 ? "⭐ رئيسية" : "⭐ Primary") : (_language == 0 ? "ثانوية" : "Secondary"),
                    primary_bg = TB(isPrimary ? "#FEF3C7" : "#F1F5F9"),
                    primary_fg = TB(isPrimary ? "#92400E" : "#64748B")
                });
            }

            // Worked example: 53 rows at 25 per page gives ceiling of 2.12, so 3 pages; 0 rows
            // gives 0, which Math.Max raises to 1.
            _totalPages = Math.Max(1, (int)Math.Ceiling(_filteredData.Count / (double)_pageSize));
            // Keeps the current page in range when a filter shrinks the list, for example from
            // page 3 to page 2 when only 30 rows remain.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            // Page 2 at size 25 skips 25 rows and shows rows 25 to 49, counting from 0.
            dgContacts.ItemsSource = _filteredData.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            // The empty message depends on the whole filtered list, not on the current page.
            txtEmpty.Visibility = _filteredData.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Translates the stored English relationship only in Arabic mode; in English mode, and for
        /// any unlisted value, the stored text is shown unchanged.
        /// </summary>
        private string GetRelDisplay(string r) => _language == 0 ? r switch
        {
            "Spouse" => "زوج/زوجة", "Father" => "أب", "Mother" => "أم", "Brother" => "أخ",
            "Sister" => "أخت", "Son" => "ابن", "Daughter" => "ابنة", "Friend" => "صديق", "Other" => "أخرى", _ => r
        } : r;

        /// <summary>
        /// A null code opens the page for adding and a value opens it for editing that contact;
        /// LoadData runs after the modal window closes, whether or not anything was saved.
        /// </summary>
        private void OpenContactWindow(int? contactCode = null)
        {
            try
            {
                var page = new AddEmergencyContactPage(contactCode);
                var w = new Window
                {
                    Title = _language == 0 ? (contactCode.HasValue ? "تعديل جهة اتصال" : "إضافة جهة اتصال") : (contactCode.HasValue ? "Edit Contact" : "Add Contact"),
                    Content = page,
                    Width = 1100,
                    Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                // A borderless, transparent, fixed-size window, so only the hosted page's own
                // drawing is visible.
                w.WindowStyle = WindowStyle.None;
                w.AllowsTransparency = true;
                w.Background = System.Windows.Media.Brushes.Transparent;
                w.ResizeMode = ResizeMode.NoResize;
                // A failure to find or set the owner is ignored and the dialog still opens,
                // without a window to centre on.
                try { var owner = Window.GetWindow(this); if (owner != null) w.Owner = owner; } catch { }

                // The hosting window is handed to the page through its Tag.
                page.Tag = w;

                w.ShowDialog();
                LoadData();
            }
            catch (Exception ex) { msgs.Show(_language == 0 ? "خطأ: " + ex.Message : "Error: " + ex.Message); }
        }

        // ═══ UI Events ═══
        private void TxtSearch_Changed(object s, TextChangedEventArgs e)
        {
            // Typing clears any card filter and returns to the first page so the results start
            // from the top.
            _statFilter = "";
            _currentPage = 1;
            ApplyFilters();
        }

        private void StatCard_Click(object sender, MouseButtonEventArgs e)
        {
            // The clicked Border's Tag chooses the filter; a missing Tag or "All" clears it.
            string t = (sender as Border)?.Tag?.ToString() ?? "All";
            _statFilter = t == "All" ? "" : t;
            _currentPage = 1;
            ApplyFilters();
        }

        private void PageSize_Changed(object s, SelectionChangedEventArgs e)
        {
            // Ignores selection changes raised before the control has loaded, so the default page
            // size of 25 stands until then.
            if (!IsLoaded) return;
            // The size is parsed from the selected item's text, falling back to "25" when nothing
            // is selected.
            _pageSize = int.Parse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "25");
            _currentPage = 1;
            ApplyFilters();
        }

        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Previous and Next are guarded so the page stays between 1 and _totalPages.
        /// </summary>
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }

        private void BtnClearFilters_Click(object s, RoutedEventArgs e)
        {
            // Resets search text, card filter and page, then rebuilds the grid from the full
            // table.
            txtSearch.Text = ""; _statFilter = ""; _currentPage = 1; ApplyFilters();
        }

        // ═══ Actions ═══
        private void BtnAdd_Click(object s, RoutedEventArgs e) => OpenContactWindow();
        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            // The selected row's contact_code identifies the contact to edit.
            if (dgContacts.SelectedItem is EmergencyRow row)
                OpenContactWindow(row.contact_code);
            else msgs.Show(_language == 0 ? "الرجاء اختيار جهة اتصال" : "Please select a contact");
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgContacts.SelectedItem is not EmergencyRow row)
            { msgs.Show(_language == 0 ? "الرجاء اختيار جهة اتصال" : "Please select a contact"); return; }
            // Nothing is deleted unless the user answers Yes.
            if (MessageBox.Show(_language == 0 ? $"حذف \"{row.contact_name}\"؟" : $"Delete \"{row.contact_name}\"?", "⚠️",
                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                try
                {
                    // Deletes every row that has the selected row's contact_code.
                    DatabaseHelper.ExecuteNonQuery(
                        $"DELETE FROM emergency_contacts " +
                        $"WHERE contact_code='{row.contact_code}' ");
                    // Tracking runs only after the delete succeeds; if ExecuteNonQuery throws, the
                    // catch shows the error and nothing is tracked or reloaded.
                    _syncService?.TrackDelete("emergency_contacts", row.Id,
                        new { contact_code = row.contact_code, company_id = 0 });
                    LoadData();
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        private void DgContacts_DoubleClick(object s, MouseButtonEventArgs e)
        { if (dgContacts.SelectedItem is EmergencyRow row) OpenContactWindow(row.contact_code); }

        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        // ═══ Print ═══
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Printing stops with a status message when no rows pass the current filter.
                if (_filteredData == null || _filteredData.Count == 0)
                { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // Report settings are static fields on App that the preview window reads, so all
                // of them are set before the window is created.
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblStatAll.Text}: {txtStatAll.Text} | {lblStatPrimary.Text}: {txtStatPrimary.Text} | {lblStatSecondary.Text}: {txtStatSecondary.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Widths, heights and extra column settings are cleared so nothing from an earlier
                // report carries over.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                int numCols = 7; // Employee, Contact, Relation, Mobile, Phone, Priority
                // Print headers reuse the grid column headers, so they follow the current
                // language.
                App.rep_cols[1] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[2] = colContactName.Header?.ToString() ?? "";
                App.rep_cols[3] = colRelation.Header?.ToString() ?? "";
                App.rep_cols[4] = colMobile.Header?.ToString() ?? "";
                App.rep_cols[5] = colPhone.Header?.ToString() ?? "";
                App.rep_cols[6] = colPrimary.Header?.ToString() ?? "";
                // Relative widths for the six printed columns.
                App.rep_cols_w[1] = 5; App.rep_cols_w[2] = 4; App.rep_cols_w[3] = 3;
                App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 2;
                // Columns from index 7 upwards get zero width and a height of -10.
                for (int i = numCols; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Each array is one slot longer than the row count; only the first six data arrays
                // get values and the rest stay null.
                int total = _filteredData.Count + 1;
                App.data1 = new string[total];
                App.data2 = new string[total];
                App.data3 = new string[total];
                App.data4 = new string[total];
                App.data5 = new string[total];
                App.data6 = new string[total];
                App.data7 = new string[total];
                App.data8 = new string[total];
                App.data9 = new string[total];
                App.data10 = new string[total];
                App.data11 = new string[total];
                App.data12 = new string[total];
                App.data13 = new string[total];
                App.data14 = new string[total];
                App.data15 = new string[total];
                App.data16 = new string[total];
                App.data17 = new string[total];
                App.data18 = new string[total];
                App.data19 = new string[total];
                App.data20 = new string[total];
                App.data21 = new string[total];
                App.data22 = new string[total];
                App.data23 = new string[total];
                App.data24 = new string[total];
                App.data25 = new string[total];
                App.data26 = new string[total];

                App.datasignature1 = new string[total];
                App.datasignature2 = new string[total];
                App.datasignature3 = new string[total];
                App.datasignature4 = new string[total];
                App.datasignature5 = new string[total];
                App.datasignature6 = new string[total];
                App.datasignature7 = new string[total];
                App.datasignature8 = new string[total];
                App.datasignature9 = new string[total];
                App.datasignature10 = new string[total];
                App.datasignature11 = new string[total];
                App.datasignature12 = new string[total];
                App.datasignature13 = new string[total];
                App.datasignature14 = new string[total];
                App.datalast1 = new string[total];
                App.datalast2 = new string[total];
                App.datalast3 = new string[total];
                App.datalast4 = new string[total];
                App.datalast5 = new string[total];
                App.datalast6 = new string[total];
                App.datalast7 = new string[total];
                App.datalast8 = new string[total];
                App.datalast9 = new string[total];
                App.datalast10 = new string[total];
                App.datalast11 = new string[total];
                App.datalast12 = new string[total];
                App.datalast13 = new string[total];
                App.datalast14 = new string[total];
                // Colour arrays are allocated at the same length but not filled.
                App.data_back_color = new System.Drawing.Color[total];
                App.data_Fore_color = new System.Drawing.Color[total];

                for (int i = 0; i < _filteredData.Count; i++)
                {
                    var r = _filteredData[i];
                    App.data1[i] = r.emp_name; App.data2[i] = r.contact_name;
                    App.data3[i] = r.relationship_display; App.data4[i] = r.mobile;
                    App.data5[i] = r.phone;
                    // The print uses plain Primary or Secondary text, without the star shown in
                    // the grid.
                    App.data6[i] = r.is_primary ? (_language == 0 ? "رئيسية" : "Primary") : (_language == 0 ? "ثانوية" : "Secondary");
                }

                App.ReportName = txtPageTitle.Text;
                // The preview builds the report from the App fields set above and is shown
                // modally.
                var wnd = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                wnd.ApplyTheme(_isDarkMode);
                wnd.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ═══ Navigation ═══
        private void BtnHelp_Click(object s, RoutedEventArgs e) => new Windows.EmergencyContactHelpWindow(_language, false) { Owner = Window.GetWindow(this) }.ShowDialog();
        /// <summary>
        /// Minimising only hides this control; it is not closed or unloaded.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Hidden;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop host window the page closes through CloseCurrentPage; otherwise it
            // is detached by clearing its parent ContentControl.
            if (Window.GetWindow(this) is desktop mw) mw.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored, and the status bar text and green or red indicator are still
        /// updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try
            {
                Toast.Status(this, msg, ok);
            }
            catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Parses a hex colour string such as "#22C55E" into a new brush on each call.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        // ═══ Theme ═══
        public void ApplyTheme(bool isDarkMode)
        {
            // The shared theme is applied first, and the page's own brushes below then override
            // it.
            _isDarkMode = isDarkMode;
            ThemeHelper.Apply(this, isDarkMode);

            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                this.Resources["PageBackgroundBrush"] = TB("#0F172A");
                this.Resources["CardBackgroundBrush"] = TB("#1E293B");
                this.Resources["LabelForegroundBrush"] = TB("#94A3B8");
                this.Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                this.Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                this.Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                this.Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                this.Resources["LabelForegroundBrush"] = TB("#64748B");
                this.Resources["ValueForegroundBrush"] = TB("#1E293B");
                this.Resources["BorderBrush"] = TB("#E2E8F0");
            }

            // Refreshing the grid redraws its rows after the resource brushes change; any error
            // here is ignored.
            try { dgContacts.Items.Refresh(); } catch { }
        }

        /// <summary>
        /// Sets layout direction and all visible text; the column headers set here also become the
        /// print headers.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "جهات اتصال الطوارئ"; lblStatAll.Text = "الإجمالي"; lblStatPrimary.Text = "رئيسية"; lblStatSecondary.Text = "ثانوية";
                txtSearch.ToolTip = "بحث بالاسم أو الجوال"; txtAddBtn.Text = "إضافة"; txtEditBtn.Text = "تعديل"; txtDeleteBtn.Text = "حذف"; txtPrintBtn.Text = "طباعة";
                colEmpName.Header = "الموظف"; colContactName.Header = "جهة الاتصال"; colRelation.Header = "القرابة"; colMobile.Header = "الجوال"; colPhone.Header = "الهاتف"; colPrimary.Header = "الأولوية";
                txtEmpty.Text = "لا توجد جهات اتصال"; txtStatus.Text = "جاهز";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Emergency Contacts"; lblStatAll.Text = "Total"; lblStatPrimary.Text = "Primary"; lblStatSecondary.Text = "Secondary";
                txtSearch.ToolTip = "Search by name or mobile"; txtAddBtn.Text = "Add"; txtEditBtn.Text = "Edit"; txtDeleteBtn.Text = "Delete"; txtPrintBtn.Text = "Print";
                colEmpName.Header = "Employee"; colContactName.Header = "Contact"; colRelation.Header = "Relation"; colMobile.Header = "Mobile"; colPhone.Header = "Phone"; colPrimary.Header = "Priority";
                txtEmpty.Text = "No contacts found"; txtStatus.Text = "Ready";
            }
        }
    }
}
