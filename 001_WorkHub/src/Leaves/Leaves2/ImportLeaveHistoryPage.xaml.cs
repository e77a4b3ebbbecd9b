using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Leaves.Leaves2
{
    /// <summary>Imports an employee leave history from Excel into leave_history (ImportLeaveHistoryForm),
    /// or leave records, one row per leave (ImportLeaveRecordsForm). The imported employees' unaccrued
    /// days are then taken from the history (employee_leave_info.unaccrued_source = History).</summary>
    public partial class ImportLeaveHistoryPage : UserControl, IThemeable
    {
        /// <summary>
        /// Both import modes write to this one table. Rows are matched by code, so a re-import
        /// updates rather than duplicates.
        /// </summary>
        private const string TABLE = "leave_history";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// True means one row per leave (records). False means full work and travel periods per row
        /// (history). This choice drives the template, the parser, defaults and visible columns.
        /// </summary>
        private readonly bool _records;
        private readonly int _language;
        private bool _isDarkMode;
        private SyncService? _sync;
        private List<LeaveHistoryImport.Row> _rows = new();
        private string _file = "";
        private bool Ar => _language == 0;

        public ImportLeaveHistoryPage(bool recordsMode = false)
        {
            InitializeComponent();
            _records = recordsMode;
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            if (!PermissionGate.RequireAccess(this, "leaves")) return;
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "leaves");
        }

        /// <summary>
        /// The template is written with these headers in this order. The sample row below must have
        /// the same number of cells.
        /// </summary>
        private string[] TemplateHeader => _records
            ? new[] { "Employee No", "Leave Type", "Leave From", "Leave To", "Days", "Over Vacation Days", "Remarks" }
            : new[] { "Employee No", "Series No", "Leave Type", "Work From", "Work To", "Accrued Days", "Travel From", "Travel To", "Total Days Taken", "Over Vacation Days", "Remarks" };

        private void BtnTemplate_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var dlg = new Microsoft.Win32.SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx",
                    FileName = _records ? "WorkHub_Leave_Records_Template.xlsx" : "WorkHub_Leave_History_Template.xlsx" };
                if (dlg.ShowDialog() != true) return;
                var sample = _records
                    ? new List<string[]> { new[] { "1001", "Annual Leave", "2025-07-01", "2025-07-21", "21", "0", "" } }
                    : new List<string[]> { new[] { "1001", "1", "Annual Leave", "2024-01-01", "2024-12-31", "30", "2025-01-05", "2025-02-03", "30", "0", "" } };
                ExcelImportHelper.WriteTemplate(dlg.FileName, new[] { (_records ? "Leave Records" : "Leave History", TemplateHeader, sample) });
                UpdateStatus(Ar ? "تم حفظ القالب" : "Template saved", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnOpen_Click(object s, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" };
            if (dlg.ShowDialog() != true) return;
            try
            {
                _rows = new List<LeaveHistoryImport.Row>();
                // Only the first sheet the parser accepts is used. Later sheets are ignored, and
                // if no sheet is accepted, _rows stays empty.
                foreach (var sh in ExcelImportHelper.ReadWorkbook(dlg.FileName))
                {
                    var parsed = LeaveHistoryImport.Parse(sh.Rows, _records, Ar);
                    if (parsed != null) { _rows.AddRange(parsed); break; }
                }
                _file = System.IO.Path.GetFileName(dlg.FileName);
                // Employees are resolved before display so that unknown employees already count as
                // problems in the summary.
                ResolveEmployees();
                ShowRows();
                if (_rows.Count == 0) UpdateStatus(Ar ? "لم يُعثر على عمود «رقم الموظف» أو لا توجد صفوف" : "No \"Employee No\" column or no rows found", false);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>Employee number or code ⇒ emp_code; an unknown employee marks the row.</summary>
        private void ResolveEmployees()
        {
            // Keys ignore case. An emp_code always overrides an ee_no with the same text, because
            // the code assignment overwrites while ee_no is added only to a free key. Among
            // duplicate ee_no values, the first row read wins.
            var byKey = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow r in DatabaseHelper.ExecuteQuery("SELECT emp_code, ISNULL(ee_no, '') AS ee_no FROM employees").Rows)
            {
                string c = r["emp_code"]?.ToString()?.Trim() ?? "", no = r["ee_no"]?.ToString()?.Trim() ?? "";
                if (c.Length > 0) byKey[c] = c;
                if (no.Length > 0 && !byKey.ContainsKey(no)) byKey[no] = c;
            }
            // Only rows without an error yet are checked, so a parse error is not replaced by
            // "Employee not found".
            foreach (var r in _rows.Where(x => x.Ok))
            {
                if (byKey.TryGetValue(r.EmpKey, out var code)) r.EmpCode = code;
                else r.Error = Ar ? "الموظف غير موجود" : "Employee not found";
            }
        }

        private void ShowRows()
        {
            string q = (txtSearch.Text ?? "").Trim().ToLowerInvariant();
            // The search filters only the grid. The counts, the button state and the import always
            // use every row.
            dgRows.ItemsSource = q.Length == 0 ? _rows
                : _rows.Where(r => (r.EmpKey + " " + r.LeaveType + " " + r.Remarks + " " + r.Error).ToLowerInvariant().Contains(q)).ToList();
            int ok = _rows.Count(r => r.Ok);
            txtSummary.Text = _rows.Count == 0 ? "" : Ar
                ? $"{_file} · {_rows.Count} صف · صالح {ok} · به مشكلة {_rows.Count - ok}"
                : $"{_file} · {_rows.Count} rows · valid {ok} · with problems {_rows.Count - ok}";
            btnImport.IsEnabled = ok > 0;
        }

        private void TxtSearch_TextChanged(object s, TextChangedEventArgs e) => ShowRows();

        private void BtnImport_Click(object s, RoutedEventArgs e)
        {
            if (!PermissionGate.CanEdit("leaves")) { msgs.Show(Ar ? "ليست لديك صلاحية التعديل" : "You do not have edit permission"); return; }
            var ok = _rows.Where(r => r.Ok).ToList();
            if (ok.Count == 0) return;
            int bad = _rows.Count - ok.Count;
            if (!msk_ask.Show(Ar
                ? $"استيراد {ok.Count} صف إلى سجل الإجازات لـ {ok.Select(r => r.EmpCode).Distinct().Count()} موظف؟ إعادة استيراد نفس الصف تحدّثه ولا تكرّره." + (bad > 0 ? $"\n\n⚠ {bad} صف به مشكلة سيُتجاهل." : "")
                : $"Import {ok.Count} row(s) into the leave history of {ok.Select(r => r.EmpCode).Distinct().Count()} employee(s)? Re-importing a row updates it rather than duplicating it." + (bad > 0 ? $"\n\n⚠ {bad} row(s) with problems will be skipped." : ""))) return;

            int added = 0, updated = 0, failed = 0;
            string S(string v) => DatabaseHelper.SafeString(v ?? "");
            string D(DateTime? d) => d.HasValue ? $"'{d.Value.ToString("yyyy-MM-dd", Inv)}'" : "NULL";
            string N(decimal? v) => v.HasValue ? v.Value.ToString(Inv) : "NULL";
            string pc = S(Environment.MachineName);
            foreach (var r in ok)
            {
                try
                {
                    string code = S(r.Code);
                    // A missing series label becomes "IMP" in records mode and empty in history
                    // mode. Missing remarks get a note with the file name.
                    string series = r.SeriesLabel.Length > 0 ? r.SeriesLabel : (_records ? "IMP" : "");
                    string remarks = r.Remarks.Length > 0 ? r.Remarks : (Ar ? "مستورد من ملف: " : "Imported from file: ") + _file;
                    // A row already present is updated and has is_deleted reset to 0, so
                    // re-importing restores a deleted entry.
                    bool exists = DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM {TABLE} WHERE code = N'{code}'") > 0;
                    if (exists)
                        DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE} SET series_no = {(r.SeriesNo?.ToString() ?? "NULL")}, series_label = N'{S(series)}',
                            leave_type = N'{S(r.LeaveType)}', work_from = {D(r.WorkFrom)}, work_to = {D(r.WorkTo)}, accrued_days = {N(r.Accrued)},
                            travel_from = {D(r.TravelFrom)}, travel_to = {D(r.TravelTo)}, total_days_taken = {N(r.Taken)},
                            over_vacation_days = {N(r.Over ?? 0m)}, remarks = N'{S(remarks)}', is_deleted = 0,
                            modified_by = {App.UserCode}, modified_date = GETDATE(), pc_nm = N'{pc}' WHERE code = N'{code}'");
                    else
                        DatabaseHelper.ExecuteNonQuery($@"INSERT INTO {TABLE}
                            (code, emp_code, series_no, series_label, leave_type, work_from, work_to, accrued_days, travel_from, travel_to,
                             total_days_taken, over_vacation_days, remarks, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                            VALUES (N'{code}', N'{S(r.EmpCode)}', {(r.SeriesNo?.ToString() ?? "NULL")}, N'{S(series)}', N'{S(r.LeaveType)}',
                                    {D(r.WorkFrom)}, {D(r.WorkTo)}, {N(r.Accrued)}, {D(r.TravelFrom)}, {D(r.TravelTo)},
                                    {N(r.Taken)}, {N(r.Over ?? 0m)}, N'{S(remarks)}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{pc}')");
                    // The sync push follows the write. Any exception puts the message on the row
                    // and counts it as failed, while the other rows continue.
                    ExcelImportHelper.PushRow(_sync, TABLE, $"code = N'{code}'", !exists, new Dictionary<string, object?> { ["code"] = r.Code });
                    if (exists) updated++; else added++;
                }
                catch (Exception ex) { r.Error = ex.Message; failed++; }
            }

            // the imported history is the source of the employees' unaccrued days
            foreach (var emp in ok.Where(r => r.Ok).Select(r => r.EmpCode).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                // Errors for a single employee are ignored and are not included in the failed
                // count.
                try
                {
                    string ec = S(emp);
                    // The UPDATE runs first. Zero affected rows means there is no
                    // employee_leave_info row yet, so one is inserted.
                    bool isNew = DatabaseHelper.ExecuteNonQuery($"UPDATE employee_leave_info SET unaccrued_source = N'History' WHERE emp_code = N'{ec}'") == 0;
                    if (isNew)
                        DatabaseHelper.ExecuteNonQuery($@"INSERT INTO employee_leave_info (emp_code, unaccrued_source, company_id, created_by, created_date, Iding, pc_nm)
                            VALUES (N'{ec}', N'History', {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{pc}')");
                    ExcelImportHelper.PushRow(_sync, "employee_leave_info", $"emp_code = N'{ec}'", isNew, new Dictionary<string, object?> { ["emp_code"] = emp });
                }
                catch { }
            }
            // A logging failure does not affect the import result.
            try { ActivityLog.Add("IMPORT", TABLE, _file, $"{added + updated} rows", ""); } catch { }
            // The rows are shown again so that errors set during the import appear and the counts
            // refresh.
            ShowRows();
            UpdateStatus(Ar ? $"تم الاستيراد ✓ — مضاف {added} · محدَّث {updated}" + (failed > 0 ? $" · فشل {failed}" : "")
                            : $"Imported ✓ — added {added} · updated {updated}" + (failed > 0 ? $" · failed {failed}" : ""), failed == 0);
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e) => Work_Hub.Windows.ScreenHelp.Show(this, null);
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444");
        }

        private static SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            mainGrid.Background = TB(isDarkMode ? "#0F172A" : "#F1F5F9");
            Resources["PageBackgroundBrush"] = TB(isDarkMode ? "#0F172A" : "#F1F5F9");
            Resources["CardBackgroundBrush"] = isDarkMode ? TB("#1E293B") : new SolidColorBrush(Colors.White);
            Resources["LabelForegroundBrush"] = TB(isDarkMode ? "#94A3B8" : "#64748B");
            Resources["ValueForegroundBrush"] = TB(isDarkMode ? "#E2E8F0" : "#1E293B");
            Resources["BorderBrush"] = TB(isDarkMode ? "#334155" : "#E2E8F0");
        }

        private void ApplyLanguage()
        {
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = _records ? (Ar ? "استيراد سجل الإجازات (صف لكل إجازة)" : "Import Leave Records (one row per leave)")
                                         : (Ar ? "استيراد تاريخ الإجازات" : "Import Leave History");
            txtPageSubtitle.Text = _records
                ? (Ar ? "ملف Excel: رقم الموظف، نوع الإجازة، من، إلى، الأيام (تُحسب من التاريخين إن تُركت فارغة)" : "Excel file: employee no, leave type, from, to, days (counted from the dates when empty)")
                : (Ar ? "ملف Excel بسجل كل موظف: فترات العمل والأيام المستحقة وفترات السفر والأيام المأخوذة والزائدة" : "Excel file with each employee's history: work periods, accrued days, travel periods, days taken and over-vacation days");
            btnTemplate.Content = Ar ? "📄 القالب" : "📄 Template";
            btnOpen.Content = Ar ? "📂 فتح ملف" : "📂 Open file";
            btnImport.Content = Ar ? "⬆ استيراد" : "⬆ Import";
            txtSearch.ToolTip = Ar ? "بحث..." : "Search...";
            colLine.Header = Ar ? "السطر" : "Line"; colEmp.Header = Ar ? "الموظف" : "Employee"; colSeries.Header = Ar ? "المسلسل" : "Series";
            colType.Header = Ar ? "نوع الإجازة" : "Leave type"; colWorkFrom.Header = Ar ? "العمل من" : "Work from"; colWorkTo.Header = Ar ? "العمل إلى" : "Work to";
            colAccrued.Header = Ar ? "المستحق" : "Accrued"; colFrom.Header = Ar ? "من" : "From"; colTo.Header = Ar ? "إلى" : "To";
            colDays.Header = Ar ? "الأيام" : "Days"; colOver.Header = Ar ? "زائدة" : "Over"; colRemarks.Header = Ar ? "ملاحظات" : "Remarks";
            colError.Header = Ar ? "المشكلة" : "Problem";
            // Records mode hides the columns its template does not have.
            if (_records) { colSeries.Visibility = colWorkFrom.Visibility = colWorkTo.Visibility = colAccrued.Visibility = Visibility.Collapsed; }
            txtStatus.Text = Ar ? "جاهز — افتح ملف Excel" : "Ready — open an Excel file";
        }
    }
}
