/*
 * Shows a date-ranged report of employee requests. LoadData queries employee_requests, left-joined
 * to employees, for the chosen dates and turns each result row into a ReportRow in _allRows.
 * ApplyFilters then copies the rows that pass the employee, type and status choices into
 * _filteredRows, which the grid is bound to. A change of dates needs the Search button to query
 * again, while the combo boxes and the employee picker only refilter the rows already loaded.
 * Export writes _filteredRows to a CSV file, and Print copies them into static App report fields
 * before it opens a modal print preview.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Employee.Employee3
{
    public partial class EmployeeRequestsReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects the right-to-left texts and the full_name_ar column; any other
        /// value selects the English texts and full_name_en.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// _allRows holds every row from the last query, and _filteredRows holds the subset shown
        /// in dgReport. Both are readonly and are cleared and refilled in place, so the grid's
        /// binding to _filteredRows stays valid across reloads.
        /// </summary>
        private readonly ObservableCollection<ReportRow> _allRows = new ObservableCollection<ReportRow>();
        private readonly ObservableCollection<ReportRow> _filteredRows = new ObservableCollection<ReportRow>();
        /// <summary>
        /// Starts true so that Filter_Changed ignores SelectionChanged events raised while the
        /// constructor and Page_Loaded are still setting up the controls.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Code of the chosen employee; an empty string means all employees.
        /// </summary>
        private string _empFilter = "";

        /// <summary>
        /// One grid row. It keeps the raw codes (RequestType, Status) for filtering next to the
        /// localized TypeName and StatusText, which are used for display, export and print.
        /// </summary>
        public class ReportRow
        {
            public int Id { get; set; }
            public string RequestCode { get; set; } = "";
            public string EmployeeCode { get; set; } = "";
            public string EmployeeName { get; set; } = "";
            public string RequestType { get; set; } = "";
            public string TypeName { get; set; } = "";
            public DateTime? RequestDate { get; set; }
            public string Details { get; set; } = "";
            public string Status { get; set; } = "";
            public string StatusText { get; set; } = "";
            /// <summary>
            /// Null when the database value is DBNull; shown as the decision date.
            /// </summary>
            public DateTime? ApprovalDate { get; set; }
            /// <summary>
            /// Holds the rejection reason for Rejected rows, the HR remarks for Approved rows, and
            /// is empty for every other status.
            /// </summary>
            public string ReasonOrRemarks { get; set; } = "";
        }

        public EmployeeRequestsReportPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Sets the column headers, which Print later reads, and ends by building the type
            // combo.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadTypeFilter();
            // Queries wait for Loaded; the handler sets the default dates before the first query
            // runs.
            Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Guards Filter_Changed while the pickers and the employee list are set up. It is
            // cleared before LoadData, which calls ApplyFilters directly in any case.
            _loading = true;
            var today = DateTime.Today;
            // The default range runs from the first of the current month to today; on the 17th of
            // a month, for example, it covers days 1 through 17.
            dpFrom.SelectedDate = new DateTime(today.Year, today.Month, 1);
            dpTo.SelectedDate = today;
            LoadEmployeesFilter();
            // Binding happens before the first load, so the rows that ApplyFilters adds appear in
            // the grid directly.
            dgReport.ItemsSource = _filteredRows;
            _loading = false;
            LoadData();
        }

        /// <summary>
        /// Order of the type combo entries after the leading All item. Each entry is also a
        /// request_type value that ApplyFilters compares against.
        /// </summary>
        private static readonly string[] AllTypes = new[]
        {
            "SalaryCertificate","ExperienceCertificate","BusinessCard","DrivingLicenseLetter",
            "NoObjectionCertificate","BankLetter","EmbassyLetter","FamilyVisaLetter",
            "ResidencyRenewal","IdReplacement","PassportDeposit","PassportHandover","ExitPermit","Other"
        };

        /// <summary>
        /// Maps a stored request_type code to its label in the current language. A code not listed
        /// is returned unchanged, so unexpected types still show their raw code.
        /// </summary>
        private string TypeName(string code) => code switch
        {
            "SalaryCertificate" => _language == 0 ? "شهادة راتب" : "Salary Certificate",
            "ExperienceCertificate" => _language == 0 ? "شهادة خبرة" : "Experience Certificate",
            "BusinessCard" => _language == 0 ? "كارت أعمال" : "Business Card",
            "DrivingLicenseLetter" => _language == 0 ? "خطاب رخصة قيادة" : "Driving License Letter",
            "NoObjectionCertificate" => _language == 0 ? "خطاب عدم ممانعة" : "NOC",
            "BankLetter" => _language == 0 ? "خطاب بنك" : "Bank Letter",
            "EmbassyLetter" => _language == 0 ? "خطاب سفارة" : "Embassy Letter",
            "FamilyVisaLetter" => _language == 0 ? "خطاب استقدام عائلة" : "Family Visa Letter",
            "ResidencyRenewal" => _language == 0 ? "تجديد إقامة" : "Residency Renewal",
            "IdReplacement" => _language == 0 ? "بدل فاقد بطاقة" : "ID Replacement",
            "PassportDeposit" => _language == 0 ? "إيداع جواز سفر" : "Passport Deposit",
            "PassportHandover" => _language == 0 ? "تسلم جواز سفر" : "Passport Handover",
            "ExitPermit" => _language == 0 ? "تصريح خروج" : "Exit Permit",
            "Other" => _language == 0 ? "أخرى" : "Other",
            _ => code
        };

        /// <summary>
        /// Same pattern for status. Unknown statuses pass through unchanged, and Cancelled gets a
        /// label even though the status combo labelled in ApplyLanguage only offers All, Pending,
        /// Approved and Rejected.
        /// </summary>
        private string StatusText(string status) => status switch
        {
            "Pending" => _language == 0 ? "معلق" : "Pending",
            "Approved" => _language == 0 ? "معتمد" : "Approved",
            "Rejected" => _language == 0 ? "مرفوض" : "Rejected",
            "Cancelled" => _language == 0 ? "ملغى من الموظف" : "Cancelled by employee",
            _ => status
        };

        /// <summary>
        /// Rebuilds the type combo. Each Tag carries the raw code that ApplyFilters reads, and the
        /// first item's Tag "All" means no type filter. Because the list is cleared, the selection
        /// always returns to that first item.
        /// </summary>
        private void LoadTypeFilter()
        {
            cmbType.Items.Clear();
            cmbType.Items.Add(new ComboBoxItem { Content = _language == 0 ? "كل الأنواع" : "All Types", Tag = "All", IsSelected = true });
            foreach (var ar in AllTypes)
                cmbType.Items.Add(new ComboBoxItem { Content = TypeName(ar), Tag = ar });
        }

        private void LoadEmployeesFilter()
        {
            try
            {
                // The picker gets the language and theme before it is filled, so its own texts
                // match the page.
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                // The leading item has an empty code; choosing it sets _empFilter to "" and so
                // shows all employees.
                searchEmployee.AddItem(_language == 0 ? "جميع الموظفين" : "All Employees", "");
                // The name column follows the language, so the names are listed and sorted in the
                // same language as the labels.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT emp_code, {nameCol} AS Name FROM employees ORDER BY {nameCol}");
                foreach (DataRow row in dt.Rows)
                    searchEmployee.AddItem(row["Name"]?.ToString() ?? "", row["emp_code"]?.ToString() ?? "");
            }
            catch { }
        }

        /// <summary>
        /// Reads the date range, runs one query, rebuilds _allRows from it and then reapplies the
        /// in-memory filters. Any exception is shown as a red status instead of escaping the click
        /// handler.
        /// </summary>
        private void LoadData()
        {
            try
            {
                _allRows.Clear();
                // Empty pickers fall back to the same defaults as Page_Loaded; .Date drops any
                // time part.
                DateTime from = (dpFrom.SelectedDate ?? new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1)).Date;
                DateTime to = (dpTo.SelectedDate ?? DateTime.Today).Date;
                // A reversed range is swapped for the query only, so picking the 20th to the 5th
                // loads the 5th through the 20th while the pickers still show the reversed values.
                if (to < from)
                {
                    // swap
                    var tmp = from; from = to; to = tmp;
                }

                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";

                // The LEFT JOIN keeps requests whose emp_id matches no employee, and their name
                // falls back to emp_id. A null is_deleted counts as not deleted, and a null status
                // reads as Pending. Newest dates come first, and ties are ordered by descending
                // Id.
                var sql = $@"
                    SELECT er.Id, er.request_code, er.emp_id,
                           ISNULL(e.{nameCol}, er.emp_id) AS emp_name,
                           er.request_type, er.request_date,
                           ISNULL(er.request_details, '') AS request_details,
                           ISNULL(er.status, 'Pending') AS status,
                           er.approval_date,
                           ISNULL(er.rejection_reason, '') AS rejection_reason,
                           ISNULL(er.hr_remarks, '') AS hr_remarks
                    FROM employee_requests er
                    LEFT JOIN employees e ON er.emp_id = e.emp_code
                    WHERE ISNULL(er.is_deleted, 0) = 0
                      AND er.request_date >= '{from:yyyy-MM-dd}'
                      AND er.request_date <= '{to:yyyy-MM-dd}'
                    ORDER BY er.request_date DESC, er.Id DESC";

                var dt = DatabaseHelper.ExecuteQuery(sql);
                foreach (DataRow row in dt.Rows)
                {
                    string type = row["request_type"]?.ToString() ?? "";
                    // A fallback for a null reference; a DBNull status has already become Pending
                    // in the query.
                    string st = row["status"]?.ToString() ?? "Pending";
                    string rej = row["rejection_reason"]?.ToString() ?? "";
                    string hrR = row["hr_remarks"]?.ToString() ?? "";
                    // Example: a Rejected row with rejection_reason "Missing documents" shows that
                    // reason, an Approved row shows its hr_remarks, and a Pending row shows
                    // nothing.
                    string reasonOrRemarks = st == "Rejected" ? rej : (st == "Approved" ? hrR : "");

                    _allRows.Add(new ReportRow
                    {
                        Id = row["Id"] != DBNull.Value ? Convert.ToInt32(row["Id"]) : 0,
                        RequestCode = row["request_code"]?.ToString() ?? "",
                        EmployeeCode = row["emp_id"]?.ToString() ?? "",
                        EmployeeName = row["emp_name"]?.ToString() ?? "",
                        RequestType = type,
                        TypeName = TypeName(type),
                        RequestDate = row["request_date"] != DBNull.Value ? Convert.ToDateTime(row["request_date"]) : (DateTime?)null,
                        Details = row["request_details"]?.ToString() ?? "",
                        Status = st,
                        StatusText = StatusText(st),
                        ApprovalDate = row["approval_date"] != DBNull.Value ? Convert.ToDateTime(row["approval_date"]) : (DateTime?)null,
                        ReasonOrRemarks = reasonOrRemarks,
                    });
                }
                // The filters are reapplied after every reload, so the current type, status and
                // employee choices carry over to the new data.
                ApplyFilters();
                UpdateStatus(_language == 0 ? "تم تحميل التقرير" : "Report loaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Keeps only the rows that pass all three filters and refreshes the count text. The combo
        /// selections are read fresh on each call, while the employee filter comes from _empFilter.
        /// </summary>
        private void ApplyFilters()
        {
            // A missing selection or a missing Tag counts as "All", which turns that filter off.
            string typeFilter = (cmbType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";
            string statusFilter = (cmbStatus.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";

            _filteredRows.Clear();
            foreach (var r in _allRows)
            {
                // The employee match compares exact codes, not names.
                if (!string.IsNullOrEmpty(_empFilter) && r.EmployeeCode != _empFilter) continue;
                if (typeFilter != "All" && r.RequestType != typeFilter) continue;
                if (statusFilter != "All" && r.Status != statusFilter) continue;
                _filteredRows.Add(r);
            }
            // Counts the rows that are shown, not the loaded total.
            txtCount.Text = $"{_filteredRows.Count} " + (_language == 0 ? "سجل" : "records");
        }

        // ═══ EVENTS ═══
        private void BtnSearch_Click(object sender, RoutedEventArgs e) => LoadData();

        // Any filter that doesn't need a server reload
        private void Filter_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Type and status changes only refilter the rows in memory; changes of date need
            // Search.
            if (_loading) return;
            ApplyFilters();
        }

        private void EmployeeFilter_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            // Opening the popup first makes the search list visible before it takes focus.
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e)
        {
            // A null code is treated like the empty all-employees item.
            _empFilter = e.Code ?? "";
            // The label shows the chosen name, or the all-employees text for the empty code.
            txtEmployeeFilter.Text = string.IsNullOrEmpty(_empFilter)
                ? (_language == 0 ? "جميع الموظفين" : "All Employees")
                : e.Name;
            popupEmployee.IsOpen = false;
            // Refilters the rows already loaded without querying again.
            ApplyFilters();
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e) => popupEmployee.IsOpen = false;

        // ═══ EXPORT ═══
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Export uses _filteredRows, so it writes exactly what the grid shows after
                // filtering.
                if (_filteredRows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات للتصدير" : "No data to export", false);
                    return;
                }
                var sfd = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "Excel Files (*.csv)|*.csv",
                    FileName = $"EmployeeRequests_{DateTime.Now:yyyyMMdd_HHmmss}",
                    Title = _language == 0 ? "تصدير إلى Excel" : "Export to Excel"
                };
                // ShowDialog returns a nullable bool; cancelling or closing the dialog gives false
                // or null, and nothing is written.
                if (sfd.ShowDialog() != true) return;

                // Nine headers in the same order as the nine quoted fields below. Unlike the
                // printout, the export includes the employee code.
                var headers = _language == 0
                    ? new[] { "رقم الطلب", "التاريخ", "كود الموظف", "الموظف", "نوع الطلب", "التفاصيل", "الحالة", "تاريخ القرار", "ملاحظات / سبب الرفض" }
                    : new[] { "Code", "Date", "Emp Code", "Employee", "Type", "Details", "Status", "Decision Date", "Reason / Remarks" };

                var lines = new List<string> { string.Join(",", headers) };
                foreach (var r in _filteredRows)
                {
                    lines.Add(string.Join(",",
                        Quote(r.RequestCode),
                        Quote(r.RequestDate?.ToString("yyyy-MM-dd") ?? ""),
                        Quote(r.EmployeeCode),
                        Quote(r.EmployeeName),
                        Quote(r.TypeName),
                        Quote(r.Details),
                        Quote(r.StatusText),
                        Quote(r.ApprovalDate?.ToString("yyyy-MM-dd") ?? ""),
                        Quote(r.ReasonOrRemarks)));
                }
                // UTF8Encoding(true) writes a byte order mark, which helps spreadsheet programs
                // recognise the file as UTF-8 when it holds non-Latin text.
                System.IO.File.WriteAllLines(sfd.FileName, lines, new System.Text.UTF8Encoding(true));
                UpdateStatus(_language == 0 ? $"تم التصدير: {_filteredRows.Count} سجل ✓" : $"Exported: {_filteredRows.Count} records ✓", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// CSV field quoting: the value is wrapped in double quotes and inner quotes are doubled,
        /// so He said "hi" becomes "He said ""hi""". Commas and line breaks then stay inside one
        /// field, and null becomes "".
        /// </summary>
        private string Quote(object? val)
        {
            string s = val?.ToString() ?? "";
            return "\"" + s.Replace("\"", "\"\"") + "\"";
        }

        // ═══ PRINT ═══
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_filteredRows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                // The report settings live in static App fields that other pages share, so each
                // one is overwritten here before the preview window is created.
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle uses the picker values as shown, not the swapped range that
                // LoadData queried.
                string fromTxt = dpFrom.SelectedDate?.ToString("yyyy-MM-dd") ?? "";
                string toTxt = dpTo.SelectedDate?.ToString("yyyy-MM-dd") ?? "";
                App.rep_sub_hed1 = _language == 0 ? $"من: {fromTxt}   إلى: {toTxt}" : $"From: {fromTxt}   To: {toTxt}";
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // These loops clear the width, header and layout arrays before the values for this
                // report are set.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Columns 1 to 8 receive headers and widths below. From index columnCount (9)
                // through 26, rep_cols_h is set to -10 and rep_cols_w to 0.
                int columnCount = 9;

                // The headers come from the grid columns, so they follow the language set in
                // ApplyLanguage.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colDate.Header?.ToString() ?? "";
                App.rep_cols[3] = colEmp.Header?.ToString() ?? "";
                App.rep_cols[4] = colType.Header?.ToString() ?? "";
                App.rep_cols[5] = colDetails.Header?.ToString() ?? "";
                App.rep_cols[6] = colStatus.Header?.ToString() ?? "";
                App.rep_cols[7] = colApprovalDate.Header?.ToString() ?? "";
                App.rep_cols[8] = colReason.Header?.ToString() ?? "";

                // Details gets the largest value (4) and Status the smallest (1.5).
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 3;
                App.rep_cols_w[4] = 2.5; App.rep_cols_w[5] = 4; App.rep_cols_w[6] = 1.5;
                App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 3;
                for (int i = columnCount; i <= 26; i++) App.rep_cols_h[i] = -10;
                for (int i = columnCount; i <= 26; i++) App.rep_cols_w[i] = 0;

                // Every data array has one slot more than there are rows; with 12 rows each holds
                // 13 entries, and the loop below fills indexes 0 to 11.
                int rowCount = _filteredRows.Count + 1;
                App.data1 = new string[rowCount]; App.data2 = new string[rowCount]; App.data3 = new string[rowCount];
                App.data4 = new string[rowCount]; App.data5 = new string[rowCount]; App.data6 = new string[rowCount];
                App.data7 = new string[rowCount]; App.data8 = new string[rowCount]; App.data9 = new string[rowCount];
                App.data10 = new string[rowCount]; App.data11 = new string[rowCount]; App.data12 = new string[rowCount];
                App.data13 = new string[rowCount]; App.data14 = new string[rowCount]; App.data15 = new string[rowCount];
                App.data16 = new string[rowCount]; App.data17 = new string[rowCount]; App.data18 = new string[rowCount];
                App.data19 = new string[rowCount]; App.data20 = new string[rowCount]; App.data21 = new string[rowCount];
                App.data22 = new string[rowCount]; App.data23 = new string[rowCount]; App.data24 = new string[rowCount];
                App.data25 = new string[rowCount]; App.data26 = new string[rowCount];
                App.datasignature1 = new string[rowCount]; App.datasignature2 = new string[rowCount]; App.datasignature3 = new string[rowCount];
                App.datasignature4 = new string[rowCount]; App.datasignature5 = new string[rowCount]; App.datasignature6 = new string[rowCount];
                App.datasignature7 = new string[rowCount]; App.datasignature8 = new string[rowCount]; App.datasignature9 = new string[rowCount];
                App.datasignature10 = new string[rowCount]; App.datasignature11 = new string[rowCount]; App.datasignature12 = new string[rowCount];
                App.datasignature13 = new string[rowCount]; App.datasignature14 = new string[rowCount];
                App.datalast1 = new string[rowCount]; App.datalast2 = new string[rowCount]; App.datalast3 = new string[rowCount];
                App.datalast4 = new string[rowCount]; App.datalast5 = new string[rowCount]; App.datalast6 = new string[rowCount];
                App.datalast7 = new string[rowCount]; App.datalast8 = new string[rowCount]; App.datalast9 = new string[rowCount];
                App.datalast10 = new string[rowCount]; App.datalast11 = new string[rowCount]; App.datalast12 = new string[rowCount];
                App.datalast13 = new string[rowCount]; App.datalast14 = new string[rowCount];
                App.data_back_color = new System.Drawing.Color[rowCount];
                App.data_Fore_color = new System.Drawing.Color[rowCount];

                // Only data1 through data8 are filled, with the eight printed columns; the
                // employee code is left out here and only the name is printed.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var r = _filteredRows[i];
                    App.data1[i] = r.RequestCode;
                    App.data2[i] = r.RequestDate?.ToString("yyyy-MM-dd") ?? "";
                    App.data3[i] = r.EmployeeName;
                    App.data4[i] = r.TypeName;
                    App.data5[i] = r.Details;
                    App.data6[i] = r.StatusText;
                    App.data7[i] = r.ApprovalDate?.ToString("yyyy-MM-dd") ?? "";
                    App.data8[i] = r.ReasonOrRemarks;
                }

                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview closes, so the status line below is set
                // afterward.
                var preview = new PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// A failing toast is ignored so the status text still updates. Success shows in green and
        /// failure in red.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            txtStatus.Foreground = new SolidColorBrush(ok
                ? Color.FromRgb(0x16, 0xA3, 0x4A)
                : Color.FromRgb(0xDC, 0x26, 0x26));
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var h = new Windows.InfoHelpWindow(_language,
                _language == 0 ? "تقرير طلبات الموظفين" : "Employee Requests Report",
                "📊", "#312E81", new List<(string, string)>
                {
                    (_language == 0 ? "نظرة عامة" : "Overview", _language == 0 ? "يعرض كل طلبات الموظفين مع إمكانية التصفية بالتاريخ والموظف والحالة والنوع." : "Lists all employee requests; filter by date, employee, status and type."),
                    (_language == 0 ? "الطباعة" : "Print", _language == 0 ? "يمكنك تصدير/طباعة النتائج بعد التصفية." : "You can export/print the filtered results.")
                }, false);
            // Setting Owner ties the help dialog to the host window, so it stays above it.
            h.Owner = Window.GetWindow(this); h.ShowDialog();
        }

        /// <summary>
        /// Minimize only collapses this control; its data and filters are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window the page asks that window to close it; otherwise it detaches
            // itself from a ContentControl parent.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl c) c.Content = null;
        }

        // ═══ THEME ═══
        public void ApplyTheme(bool isDarkMode)
        {
            // The flag is stored so later calls, such as the one that themes the print preview,
            // use the same mode.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                // Both branches set the same seven brush keys, so switching modes overwrites every
                // color the previous mode set.
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#F1F5F9");
                Resources["GridHeaderBrush"] = TB("#1E40AF");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#162032");
            }
            else
            {
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = TB("#FFFFFF");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#312E81");
                Resources["GridRowBrush"] = TB("#FFFFFF");
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
            }
            // The employee picker is themed separately because its colors are not taken from these
            // page resources.
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Converts a hex text such as "#0F172A" into a brush; a malformed string makes
        /// ConvertFromString throw.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Language 0 mirrors the whole page layout right to left.
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (_language == 0)
            {
                txtPageTitle.Text = "تقرير طلبات الموظفين";
                txtPageSubtitle.Text = "عرض كل الطلبات بفلترة بالتاريخ والموظف والحالة والنوع";
                lblFrom.Text = "من:";
                lblTo.Text = "إلى:";
                lblEmployee.Text = "الموظف:";
                lblStatus.Text = "الحالة:";
                lblType.Text = "النوع:";
                txtSearchBtn.Text = "بحث";
                txtExportBtn.Text = "تصدير Excel";
                txtPrintBtn.Text = "طباعة";
                itemAllStatus.Content = "الكل";
                itemPending.Content = "معلق";
                itemApproved.Content = "معتمد";
                itemRejected.Content = "مرفوض";
                colCode.Header = "رقم الطلب";
                colDate.Header = "التاريخ";
                colEmp.Header = "الموظف";
                colType.Header = "النوع";
                colDetails.Header = "التفاصيل";
                colStatus.Header = "الحالة";
                colApprovalDate.Header = "تاريخ القرار";
                colReason.Header = "ملاحظات / سبب الرفض";
                // The employee label is reset only when no employee is chosen, so a chosen name is
                // kept.
                if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "جميع الموظفين";
                txtStatus.Text = "جاهز";
            }
            else
            {
                txtPageTitle.Text = "Employee Requests Report";
                txtPageSubtitle.Text = "All requests with date, employee, status and type filters";
                lblFrom.Text = "From:";
                lblTo.Text = "To:";
                lblEmployee.Text = "Employee:";
                lblStatus.Text = "Status:";
                lblType.Text = "Type:";
                txtSearchBtn.Text = "Search";
                txtExportBtn.Text = "Export Excel";
                txtPrintBtn.Text = "Print";
                itemAllStatus.Content = "All";
                itemPending.Content = "Pending";
                itemApproved.Content = "Approved";
                itemRejected.Content = "Rejected";
                colCode.Header = "Code";
                colDate.Header = "Date";
                colEmp.Header = "Employee";
                colType.Header = "Type";
                colDetails.Header = "Details";
                colStatus.Header = "Status";
                colApprovalDate.Header = "Decision Date";
                colReason.Header = "Reason / Remarks";
                if (string.IsNullOrEmpty(_empFilter)) txtEmployeeFilter.Text = "All Employees";
                txtStatus.Text = "Ready";
            }
            // Refresh type filter labels
            LoadTypeFilter();
        }
    }
}
