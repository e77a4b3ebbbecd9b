/*
 * Lists end-of-service advances from the eos_advances table, lets the user add an advance for an
 * active employee, and soft-deletes existing ones. The constructor checks the "payroll"
 * permission, then fills the employee combo and the grid. Each add or delete writes through
 * DatabaseHelper, optionally records the change through SyncService, and then reloads the whole
 * grid with LoadData. Language and theme are read from App once, at construction; _language 0
 * selects the Arabic texts and a right-to-left layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Stimulsoft.Report;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Payroll.Payroll2
{
    /// <summary>
    /// One grid row, built by LoadData from an eos_advances record joined to its employee;
    /// AmountText and DateText are read-only display forms of Amount and AdvanceDate.
    /// </summary>
    public class EosAdvanceRow
    {
        public string AdvanceCode { get; set; } = "";
        public string EmpId { get; set; } = "";
        public string EmpName { get; set; } = "";
        public decimal Amount { get; set; }
        /// <summary>
        /// Two decimals with group separators in the current culture, so 1500 shows as 1,500.00
        /// under an English culture.
        /// </summary>
        public string AmountText => Amount.ToString("N2");
        public DateTime? AdvanceDate { get; set; }
        /// <summary>
        /// A missing date shows as an empty cell.
        /// </summary>
        public string DateText => AdvanceDate?.ToString("yyyy-MM-dd") ?? "";
        public string Reason { get; set; } = "";
        public string Status { get; set; } = "";
    }

    /// <summary>
    /// Combo entry built in LoadEmployees: Code holds emp_code and Name holds the "code - name"
    /// display text.
    /// </summary>
    public class EmpComboItem
    {
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
    }

    public partial class EosAdvancesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Bound once as the grid's ItemsSource in the constructor; LoadData clears and refills
        /// this same instance so the binding keeps working.
        /// </summary>
        private readonly ObservableCollection<EosAdvanceRow> _rows = new();
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws; both uses check for null
        /// before calling it.
        /// </summary>
        private SyncService? _syncService;

        public EosAdvancesPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is denied the constructor stops here, leaving the page without texts,
            // theme, data or the button hook.
            if (!PermissionGate.RequireAccess(this, "payroll")) return;
            // Errors creating the sync service are swallowed so the page still works without it.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dpDate.SelectedDate = DateTime.Today;
            LoadEmployees();
            dgItems.ItemsSource = _rows;
            LoadData();
            // Button permissions are applied whenever the Loaded event fires, after construction
            // has finished.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "payroll");
        }

        private void LoadEmployees()
        {
            try
            {
                // Language 0 reads the Arabic name column and any other value reads the English
                // one; ISNULL falls back to the Arabic name when the English one is null.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // A NULL is_active counts as active, as do values that read '1' or 'true' after
                // lowercasing, so both a bit 1 and the text 'True' pass.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT emp_code, ISNULL({nameCol}, full_name_ar) AS nm
                    FROM employees WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') ORDER BY {nameCol}");
                var list = new List<EmpComboItem>();
                foreach (DataRow r in dt.Rows)
                    list.Add(new EmpComboItem { Code = r["emp_code"]?.ToString() ?? "", Name = $"{r["emp_code"]} - {r["nm"]}" });
                cmbEmployee.ItemsSource = list;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void LoadData()
        {
            try
            {
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // The LEFT JOIN keeps advances whose employee row is missing, and their name
                // becomes empty. A NULL is_deleted counts as live. Newest dates come first, and
                // rows with the same date are ordered by higher Id.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT a.advance_code, a.emp_id, a.amount, a.advance_date, a.reason, a.status,
                           ISNULL(e.{nameCol}, e.full_name_ar) AS emp_name
                    FROM eos_advances a
                    LEFT JOIN employees e ON a.emp_id = e.emp_code
                    WHERE ISNULL(a.is_deleted,0)=0
                    ORDER BY a.advance_date DESC, a.Id DESC");
                _rows.Clear();
                decimal total = 0;
                foreach (DataRow r in dt.Rows)
                {
                    // A NULL amount counts as 0 both in the row and in the total.
                    decimal amt = r["amount"] != DBNull.Value ? Convert.ToDecimal(r["amount"]) : 0;
                    total += amt;
                    _rows.Add(new EosAdvanceRow
                    {
                        AdvanceCode = r["advance_code"]?.ToString() ?? "",
                        EmpId = r["emp_id"]?.ToString() ?? "",
                        EmpName = r["emp_name"]?.ToString()?.Trim() ?? "",
                        Amount = amt,
                        AdvanceDate = r["advance_date"] != DBNull.Value ? Convert.ToDateTime(r["advance_date"]) : null,
                        Reason = r["reason"]?.ToString() ?? "",
                        Status = r["status"]?.ToString() ?? ""
                    });
                }
                // Sum of every loaded row: amounts of 500 and 250.5 give 750.50.
                txtTotal.Text = _language == 0 ? $"إجمالي السلف: {total:N2}" : $"Total advances: {total:N2}";
                UpdateStatus(_language == 0 ? $"تم تحميل {_rows.Count} سلفة" : $"Loaded {_rows.Count} advances", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order: add permission, a selected employee, then a positive amount.
            // Any failure shows a message and writes nothing.
            if (!PermissionGate.CanAdd("payroll"))
            {
                msgs.Show(_language == 0 ? "ليس لديك صلاحية الإضافة" : "You don't have permission to add");
                return;
            }
            string emp = cmbEmployee.SelectedValue?.ToString() ?? "";
            if (string.IsNullOrWhiteSpace(emp)) { msgs.Show(_language == 0 ? "اختر الموظف" : "Select an employee"); return; }
            // Parsed with the current culture; "0", negative values and text are rejected.
            if (!decimal.TryParse(txtAmount.Text?.Trim(), out var amount) || amount <= 0)
            { msgs.Show(_language == 0 ? "أدخل مبلغاً صحيحاً" : "Enter a valid amount"); return; }
            try
            {
                int newId = 1;
                // Read before the insert and used only as the id passed to TrackInsert; if the
                // query fails, the value stays 1.
                try { newId = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(Id),0)+1 FROM eos_advances"); } catch { }
                // Code built from local time down to the second, as EA- followed by 14 digits.
                string code = $"EA-{DateTime.Now:yyyyMMddHHmmss}";
                // Single quotes are doubled because the values are embedded inside SQL string
                // literals.
                string emp2 = emp.Replace("'", "''");
                string reason = (txtReason.Text ?? "").Replace("'", "''");
                // Gives a quoted yyyy-MM-dd literal when a date is picked, or a bare NULL when
                // none is.
                string dateVal = dpDate.SelectedDate.HasValue ? $"'{dpDate.SelectedDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}'" : "NULL";
                // Invariant culture keeps the decimal point as a dot in the SQL text whatever the
                // UI culture, e.g. 1234.5.
                string amountVal = amount.ToString(CultureInfo.InvariantCulture);
                // New advances are stored with status Approved and is_deleted 0, and App.UserCode
                // is written to both created_by and Iding.
                DatabaseHelper.ExecuteNonQuery($@"INSERT INTO eos_advances
                    (advance_code, emp_id, amount, advance_date, reason, status, is_deleted,
                     company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (N'{code}', N'{emp2}', {amountVal}, {dateVal}, N'{reason}', N'Approved', 0,
                     {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                if (_syncService != null)
                {
                    try
                    {
                        // The sync payload carries the raw employee code and reason, not the
                        // quote-escaped SQL forms.
                        var syncObj = new { advance_code = code, emp_id = emp, amount, advance_date = dpDate.SelectedDate, reason = txtReason.Text ?? "", status = "Approved" };
                        // Errors from tracking are ignored, since the insert has already run by
                        // this point.
                        _syncService.TrackInsert("eos_advances", newId, syncObj);
                    }
                    catch { }
                }
                // Amount and reason are cleared, but the employee and date stay selected for the
                // next entry.
                txtAmount.Text = "";
                txtReason.Text = "";
                UpdateStatus(_language == 0 ? "تمت إضافة السلفة ✓" : "Advance added ✓", true);
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Builds a three-section help text in the current language and shows it as a modal dialog
        /// owned by the host window.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            bool ar = _language == 0;
            var sections = new List<(string h, string b)>
            {
                (ar ? "الغرض" : "Purpose",
                 ar ? "تسجيل السلف المصروفة على حساب مكافأة نهاية الخدمة لكل موظف."
                    : "Record advances paid against each employee's end-of-service benefit."),
                (ar ? "الإضافة" : "Adding",
                 ar ? "اختر الموظف، أدخل المبلغ والتاريخ والسبب، ثم اضغط ➕ إضافة. ويمكنك حذف أي سلفة من زر 🗑."
                    : "Pick the employee, enter amount, date and reason, then press ➕ Add. Delete any advance with 🗑."),
                (ar ? "الخصم من التسوية" : "Settlement deduction",
                 ar ? "إجمالي السلف يُخصم تلقائياً من صافي مكافأة نهاية الخدمة، ويظهر كبيان (عمود \"سلف ن.الخدمة\") في شاشة نهاية الخدمة."
                    : "Total advances are auto-deducted from the net end-of-service amount and shown as a line (\"EOS Advances\" column) in the End-of-Service screen.")
            };
            new InfoHelpWindow(_language, ar ? "سلف مكافأة نهاية الخدمة" : "End-of-Service Advances", "💰", "#7C3AED", sections)
            { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        /// <summary>
        /// Only collapses the page; its rows and inputs remain in memory.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;

        private void BtnHdrClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the desktop window, that window closes the page; otherwise the page detaches
            // itself from a ContentControl parent.
            if (Window.GetWindow(this) is desktop dt) { dt.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The delete button's DataContext is the grid row it sits in; any other context is
            // ignored.
            if ((sender as Button)?.DataContext is not EosAdvanceRow row) return;
            if (!PermissionGate.CanDelete("payroll"))
            { msgs.Show(_language == 0 ? "ليس لديك صلاحية الحذف" : "You don't have permission to delete"); return; }
            if (!msk_ask.Show(_language == 0 ? "حذف هذه السلفة؟" : "Delete this advance?")) return;
            try
            {
                string code = row.AdvanceCode.Replace("'", "''");
                // Soft delete by advance_code, so LoadData then filters the row out; every row
                // sharing that code is marked.
                DatabaseHelper.ExecuteNonQuery($"UPDATE eos_advances SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE advance_code=N'{code}'");
                // Tracked with id 0, so the advance is identified only by its code in the payload.
                try { _syncService?.TrackDelete("eos_advances", 0, new { advance_code = row.AdvanceCode }); } catch { }
                UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Called only from the constructor within this class, so it sets every label, button and
        /// column header in one pass.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            txtTitle.Text = ar ? "سلف مكافأة نهاية الخدمة" : "End-of-Service Advances";
            txtSubtitle.Text = ar ? "تسجيل السلف المصروفة على حساب مكافأة نهاية الخدمة (تُخصم تلقائياً عند التسوية)"
                                  : "Advances paid against end-of-service benefit (auto-deducted at settlement)";
            rootGrid.FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            lblEmp.Text = ar ? "الموظف" : "Employee";
            lblAmount.Text = ar ? "المبلغ" : "Amount";
            lblDate.Text = ar ? "التاريخ" : "Date";
            lblReason.Text = ar ? "السبب / ملاحظات" : "Reason / Notes";
            btnAdd.Content = ar ? "➕ إضافة" : "➕ Add";
            colCode.Header = ar ? "كود" : "Code";
            colEmp.Header = ar ? "الموظف" : "Employee";
            colAmount.Header = ar ? "المبلغ" : "Amount";
            colDate.Header = ar ? "التاريخ" : "Date";
            colReason.Header = ar ? "السبب" : "Reason";
            colStatus.Header = ar ? "الحالة" : "Status";
            colDelete.Header = ar ? "حذف" : "Delete";
        }

        /// <summary>
        /// Replaces seven brushes in the page's own Resources under fixed keys, then refreshes the
        /// grid so rows pick up the new brushes; errors from the refresh are ignored.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["PageBackgroundBrush"] = Hex("#0F172A");
                Resources["CardBackgroundBrush"] = Hex("#1E293B");
                Resources["ValueForegroundBrush"] = Hex("#E2E8F0");
                Resources["LabelForegroundBrush"] = Hex("#94A3B8");
                Resources["GridRowBrush"] = Hex("#1E293B");
                Resources["GridAltRowBrush"] = Hex("#273548");
                Resources["GridTextBrush"] = Hex("#E2E8F0");
            }
            else
            {
                Resources["PageBackgroundBrush"] = Hex("#F8FAFC");
                Resources["CardBackgroundBrush"] = Hex("#FFFFFF");
                Resources["ValueForegroundBrush"] = Hex("#1E293B");
                Resources["LabelForegroundBrush"] = Hex("#64748B");
                Resources["GridRowBrush"] = Hex("#FFFFFF");
                Resources["GridAltRowBrush"] = Hex("#F8FAFC");
                Resources["GridTextBrush"] = Hex("#1E293B");
            }
            try { dgItems.Items.Refresh(); } catch { }
        }

        /// <summary>
        /// Parses a color string into a new brush; an unparsable string throws.
        /// </summary>
        internal static SolidColorBrush Hex(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Shows a toast, ignoring any toast error, and mirrors the message in txtStatus in green
        /// for success or red for failure.
        /// </summary>
        private void UpdateStatus(string message, bool ok)
        {
            try { Helpers.Toast.Status(this, message, ok); } catch { }
            txtStatus.Text = message;
            txtStatus.Foreground = ok ? new SolidColorBrush(Color.FromRgb(22, 158, 110)) : new SolidColorBrush(Color.FromRgb(220, 38, 38));
        }
    }
}
