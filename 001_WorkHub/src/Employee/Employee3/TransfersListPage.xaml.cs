/*
 * Lists employee transfers with their old and new department and project, filters them in memory,
 * and opens AddTransferPage in a modal window to add or edit. LoadData runs one joined query into
 * _allData, then calls ApplyFilters. ApplyFilters turns the rows that pass the status,
 * initial-assignment and text filters into TransferRow items for the grid. Filter handlers only
 * re-run ApplyFilters, while Refresh, delete and closing the edit window query the database again.
 * Deletion records the change with the sync service, when one exists, before removing the row.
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

namespace Work_Hub.Employee.Employee3
{
    /// <summary>قائمة النقل والتنقلات — الإضافة والتعديل عبر AddTransferPage.</summary>
    public partial class TransfersListPage : UserControl, IThemeable
    {
        /// <summary>
        /// Every transfer from the last query; filter changes work on this copy without going back
        /// to the database.
        /// </summary>
        private DataTable _allData = new DataTable();
        private List<TransferRow> _filtered = new List<TransferRow>();
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Null when no connection string is set or construction fails; deletes are then not
        /// tracked.
        /// </summary>
        private SyncService? _syncService;

        public TransfersListPage()
        {
            // Must run first so the named XAML controls exist before the language, theme and data
            // calls use them.
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // On refused access the constructor returns before loading, so the grid stays empty.
            if (!PermissionGate.RequireAccess(this, "employees", true)) return;
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
            // Button permissions are applied once the page has loaded, not during construction.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "employees");
        }

        private void LoadData()
        {
            try
            {
                // Employee names come from full_name_ar or full_name_en, and department and
                // project names from aname or ename, all by the current language.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string nm = _language == 0 ? "aname" : "ename";
                // Department names fall back to aname when the chosen column is null or empty;
                // project names fall back to the stored project code. Project codes are compared
                // as NVARCHAR(50) on both sides so differing column types still join. Newest
                // transfer date comes first, with ties ordered by highest Id.
                _allData = DatabaseHelper.ExecuteQuery($@"SELECT t.Id, t.transfer_code, t.emp_id, t.transfer_date, ISNULL(t.transfer_type,'') AS transfer_type,
                        ISNULL(t.status,'') AS status, ISNULL(e.{nameCol}, t.emp_id) AS emp_name,
                        ISNULL(NULLIF(od.{nm},''), od.aname) AS old_dept, ISNULL(NULLIF(nd.{nm},''), nd.aname) AS new_dept,
                        ISNULL(NULLIF(op.{nm},''), t.old_project_code) AS old_project, ISNULL(NULLIF(np.{nm},''), t.new_project_code) AS new_project
                    FROM transfers t
                    LEFT JOIN employees e ON t.emp_id = e.emp_code
                    LEFT JOIN departments od ON od.code = t.old_dept_id
                    LEFT JOIN departments nd ON nd.code = t.new_dept_id
                    LEFT JOIN projects op ON CONVERT(NVARCHAR(50), op.code) = CONVERT(NVARCHAR(50), t.old_project_code)
                    LEFT JOIN projects np ON CONVERT(NVARCHAR(50), np.code) = CONVERT(NVARCHAR(50), t.new_project_code)
                    ORDER BY t.transfer_date DESC, t.Id DESC");
                ApplyFilters();
                // The count reported is all loaded rows; the filtered number goes to
                // txtTotalCount.
                UpdateStatus(_language == 0 ? $"تم تحميل {_allData.Rows.Count} نقل" : $"Loaded {_allData.Rows.Count} transfers", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void ApplyFilters()
        {
            // The search text is lowered once and compared with lowered fields, so matching
            // ignores case. No selection in the status combo means All.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            string status = (cmbStatus.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";
            bool hideInitial = chkHideInitial.IsChecked == true;
            _filtered = new List<TransferRow>();
            foreach (DataRow r in _allData.Rows)
            {
                string type = r["transfer_type"]?.ToString() ?? "", st = r["status"]?.ToString() ?? "";
                bool initial = type == "Initial";
                // Initial assignments are dropped only while the checkbox is ticked; the status
                // filter then needs an exact match on the raw status value.
                if (hideInitial && initial) continue;
                if (status != "All" && st != status) continue;
                string name = r["emp_name"]?.ToString() ?? "", code = r["transfer_code"]?.ToString() ?? "", emp = r["emp_id"]?.ToString() ?? "";
                // A row passes when its employee name, transfer code or employee id contains the
                // text, so ab keeps a row whose code or name contains AB.
                if (search.Length > 0 && !name.ToLower().Contains(search) && !code.ToLower().Contains(search) && !emp.ToLower().Contains(search)) continue;
                var (bg, fg) = StatusColors(st);
                // Each row carries its display texts and brushes ready for binding; a DBNull date
                // becomes null, and is_assignment marks Initial rows.
                _filtered.Add(new TransferRow
                {
                    Id = Convert.ToInt32(r["Id"]), transfer_code = code, emp_name = name,
                    transfer_date = r["transfer_date"] == DBNull.Value ? null : Convert.ToDateTime(r["transfer_date"]),
                    type_display = TypeText(type), is_assignment = initial,
                    old_dept = r["old_dept"]?.ToString() ?? "", new_dept = r["new_dept"]?.ToString() ?? "",
                    old_project = r["old_project"]?.ToString() ?? "", new_project = r["new_project"]?.ToString() ?? "",
                    status = st, status_display = StatusText(st), status_bg = TB(bg), status_fg = TB(fg)
                });
            }
            // A new list is assigned on every call, so the grid rebinds to the fresh items.
            dgTransfers.ItemsSource = _filtered;
            txtTotalCount.Text = _filtered.Count.ToString();
            // The empty-state text shows whenever the filters leave no rows.
            txtEmpty.Visibility = _filtered.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Arabic maps the four known types. English keeps the raw type except Initial, and unknown
        /// types pass through in both languages.
        /// </summary>
        private string TypeText(string t) => _language == 0
            ? t switch { "Internal" => "داخلي", "External" => "خارجي", "Temporary" => "مؤقت", "Initial" => "تعيين أولي", _ => t }
            : t switch { "Initial" => "Initial assignment", _ => t };

        /// <summary>
        /// English shows the raw status text, so English status labels read exactly as stored.
        /// </summary>
        private string StatusText(string s) => _language == 0
            ? s switch { "Pending" => "معلق", "Approved" => "معتمد", "Completed" => "مكتمل", "Rejected" => "مرفوض", "Cancelled" => "ملغى", _ => s }
            : s;

        /// <summary>
        /// Returns a background and foreground hex pair; Cancelled and any unlisted or empty status
        /// use the default pair.
        /// </summary>
        private static (string, string) StatusColors(string s) => s switch
        {
            "Approved" => ("#DCFCE7", "#166534"),
            "Completed" => ("#DBEAFE", "#1E40AF"),
            "Rejected" => ("#FEE2E2", "#991B1B"),
            "Pending" => ("#FEF3C7", "#92400E"),
            _ => ("#F1F5F9", "#64748B")
        };

        private void TxtSearch_Changed(object s, TextChangedEventArgs e)
        {
            // The hint works as a placeholder and is hidden once anything is typed.
            lblSearchHint.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Visible : Visibility.Collapsed;
            // Filtering waits until the page is loaded; before that, the constructor's LoadData
            // has already filled the grid.
            if (IsLoaded) ApplyFilters();
        }
        private void Filter_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) ApplyFilters(); }
        /// <summary>
        /// Unlike the other filter handlers, this one has no IsLoaded check.
        /// </summary>
        private void Filter_Click(object s, RoutedEventArgs e) => ApplyFilters();
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void BtnAdd_Click(object s, RoutedEventArgs e) => OpenTransferWindow(null);
        private void BtnEdit_Click(object s, RoutedEventArgs e)
        {
            // Edits are opened by transfer code, which is passed to AddTransferPage.
            if (dgTransfers.SelectedItem is TransferRow r) OpenTransferWindow(r.transfer_code);
            else msgs.Show(_language == 0 ? "الرجاء اختيار نقل" : "Please select a transfer");
        }
        /// <summary>
        /// A double click with no selected row does nothing, while the Edit button shows a message
        /// instead.
        /// </summary>
        private void DgTransfers_DoubleClick(object s, MouseButtonEventArgs e) { if (dgTransfers.SelectedItem is TransferRow r) OpenTransferWindow(r.transfer_code); }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgTransfers.SelectedItem is not TransferRow r) { msgs.Show(_language == 0 ? "الرجاء اختيار نقل" : "Please select a transfer"); return; }
            // Nothing is tracked or deleted unless the user answers Yes.
            if (MessageBox.Show(_language == 0 ? $"حذف نقل {r.emp_name}؟" : $"Delete {r.emp_name}'s transfer?", "⚠️", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            try
            {
                // The delete is recorded for sync with the row Id and transfer_code before the row
                // is removed; the DELETE then matches on transfer_code.
                _syncService?.TrackDelete("transfers", r.Id, new { transfer_code = r.transfer_code });
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM transfers WHERE transfer_code = N'{DatabaseHelper.SafeString(r.transfer_code)}'");
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void OpenTransferWindow(string? code)
        {
            try
            {
                // A null or empty code opens AddTransferPage in add mode with the add title; any
                // other code means edit.
                bool edit = !string.IsNullOrEmpty(code);
                var page = new AddTransferPage(code);
                var win = new Window
                {
                    Title = _language == 0 ? (edit ? "تعديل النقل" : "إضافة نقل") : (edit ? "Edit Transfer" : "Add Transfer"),
                    Content = page, Width = 1100, Height = 750, WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = Brushes.Transparent, ResizeMode = ResizeMode.NoResize
                };
                // The owner is set only when a host window is found; otherwise the borderless
                // window opens unowned, centred on the screen.
                try { var owner = Window.GetWindow(this); if (owner != null) win.Owner = owner; } catch { }
                page.Tag = win;
                // ShowDialog blocks until the window closes, and the list is then reloaded whether
                // or not anything was saved.
                win.ShowDialog();
                LoadData();
            }
            catch (Exception ex) { msgs.Show((_language == 0 ? "خطأ: " : "Error: ") + ex.Message); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e) => new Work_Hub.Windows.TransferHelpWindow(_language, false) { Owner = Window.GetWindow(this) }.ShowDialog();
        /// <summary>
        /// Only collapses this page; nothing in this class makes it visible again.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Closes through the desktop host when present, otherwise detaches from the parent
        /// ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, so the status bar text and indicator are still updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Builds a new brush from a hex string on each call; ColorConverter throws for a string it
        /// cannot parse.
        /// </summary>
        private static SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Replaces the brushes stored under these keys in the page's resources; in light mode the
        /// card brush is the shared Brushes.White.
        /// </summary>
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
            txtPageTitle.Text = ar ? "النقل والتنقلات" : "Transfers";
            lblSearchHint.Text = ar ? "بحث بالموظف أو الكود…" : "Search by employee or code…";
            itemAll.Content = ar ? "كل الحالات" : "All statuses";
            // Status items reuse StatusText, so in English they show the raw status names.
            itemPending.Content = StatusText("Pending"); itemApproved.Content = StatusText("Approved"); itemCompleted.Content = StatusText("Completed");
            itemRejected.Content = StatusText("Rejected"); itemCancelled.Content = StatusText("Cancelled");
            chkHideInitial.Content = ar ? "إخفاء التعيين الأولي" : "Hide initial assignments";
            txtAddBtn.Text = ar ? "إضافة" : "Add"; txtEditBtn.Text = ar ? "تعديل" : "Edit"; txtDeleteBtn.Text = ar ? "حذف" : "Delete";
            colCode.Header = ar ? "الكود" : "Code"; colEmp.Header = ar ? "الموظف" : "Employee"; colDate.Header = ar ? "التاريخ" : "Date";
            colType.Header = ar ? "النوع" : "Type"; colOldDept.Header = ar ? "من قسم" : "From dept"; colNewDept.Header = ar ? "إلى قسم" : "To dept";
            colOldProject.Header = ar ? "من مشروع" : "From project"; colNewProject.Header = ar ? "إلى مشروع" : "To project"; colStatus.Header = ar ? "الحالة" : "Status";
            txtEmpty.Text = ar ? "لا توجد تنقلات" : "No transfers found";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
