/*
 * Shows one employee's leave profile for a chosen year: header details, one card per leave-balance
 * row with a usage bar, totals, and a grid that merges leave requests with legacy leave-history
 * rows. The constructor checks report access, applies language and theme, then fills the employee
 * picker and year list. Picking an employee or changing the year reruns LoadEmployeeData, which
 * rebuilds the cards and replaces _histRows. BtnPrint_Click copies that same list into the static
 * App report buffers and opens a print preview. All display strings branch on _language, where 0
 * selects the Arabic, right-to-left texts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Work_Hub.Data;
using Work_Hub.Interfaces;

namespace Work_Hub.Leaves.Leaves4
{
    public partial class EmployeeLeavePage : UserControl, IThemeable
    {
        /// <summary>
        /// Both are copied from App once in the constructor; ApplyTheme later updates _isDarkMode,
        /// but _language stays fixed for the page's lifetime.
        /// </summary>
        private int _language; private bool _isDarkMode;
        /// <summary>
        /// Rows currently bound to dgHistory; BtnPrint_Click reads this same list, so it must be
        /// rebuilt whenever the grid is.
        /// </summary>
        private List<EmpLeaveHistRow> _histRows = new();
        /// <summary>
        /// Code of the picked employee; an empty string means nothing is selected, and
        /// LoadEmployeeData then clears the page.
        /// </summary>
        private string _selectedEmpId = "";
        /// <summary>
        /// Maps each employee code to its "code - name" label; LoadCombos clears and refills it
        /// together with the picker items.
        /// </summary>
        private readonly Dictionary<string, string> _empNames = new();

        public EmployeeLeavePage()
        {
            InitializeComponent(); _language = App.Language; _isDarkMode = App.IsDarkMode;
            // When the gate returns false, the method exits before any texts, theme or data are
            // applied, so the page stays in its designer state.
            if (!Services.PermissionGate.RequireReportAccess(this, "leaves", true)) return;   // report page (leaves folder)
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadCombos();
        }

        /// <summary>
        /// Fills the search picker with active employees, sorted by their name in the current
        /// language, then lists the current year and the three before it.
        /// </summary>
        private void LoadCombos()
        {
            // Search picker data
            try
            {
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();
                // The name column is chosen from two fixed literals, so only those two column
                // names ever reach the query text.
                string nf = _language == 0 ? "full_name_ar" : "full_name_en";
                DataTable de = DatabaseHelper.ExecuteQuery($"SELECT emp_code, {nf} as nm FROM employees WHERE is_active=1 ORDER BY {nf}");
                foreach (DataRow r in de.Rows)
                {
                    var id = r["emp_code"]?.ToString() ?? "";
                    var nm = $"{id} - {r["nm"]}";
                    _empNames[id] = nm;
                    searchEmployee.AddItem(nm, id);
                }
            }
            catch { }

            // With current year Y the items are Y, Y-1, Y-2 and Y-3, each carrying its int year in
            // Tag for LoadEmployeeData to read.
            int cy = DateTime.Today.Year; cmbYear.Items.Clear();
            for (int y = cy; y >= cy - 3; y--) cmbYear.Items.Add(new ComboBoxItem { Content = y.ToString(), Tag = y });
            // This raises CmbYear_Changed, but the page is not loaded yet during construction, so
            // the IsLoaded guard stops a data load with no employee selected.
            cmbYear.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs three main queries in order (header, balances for the year, requests for the year),
        /// then appends legacy history rows, binds the grid and reports the counts; any exception
        /// outside the history block stops the rest and shows its message.
        /// </summary>
        private void LoadEmployeeData()
        {
            string empId = _selectedEmpId;
            if (string.IsNullOrEmpty(empId)) { ClearAll(); return; }
            // Every apostrophe is doubled because the code is placed inside N'...' literals; an
            // input of O'Neil becomes O''Neil.
            string empKey = empId.Replace("'", "''");

            try
            {
                string nf = _language == 0 ? "full_name_ar" : "full_name_en";
                string dn = _language == 0 ? "aname" : "ename";
                // dn and lc pick the same column name but are used against different tables
                // (departments and leave_types).
                string lc = _language == 0 ? "aname" : "ename";

                // If no year item is selected, or its Tag is not an int, the current calendar year
                // is used.
                int yr = (cmbYear.SelectedItem as ComboBoxItem)?.Tag is int iy ? iy : DateTime.Today.Year;

                // Header
                DataTable dh = DatabaseHelper.ExecuteQuery($@"SELECT e.emp_code, e.{nf} as nm, d.{dn} as dname, e.hire_date
                    FROM employees e LEFT JOIN departments d ON e.dept_id=d.code WHERE e.emp_code=N'{empKey}'");
                // If no employee row matches, the header fields keep whatever the previous
                // selection left in them.
                if (dh.Rows.Count > 0)
                {
                    var r = dh.Rows[0];
                    txtEmpName.Text = r["nm"]?.ToString() ?? "—";
                    txtEmpNo.Text   = (_language == 0 ? "رقم: " : "No: ") + r["emp_code"]?.ToString();
                    txtEmpDept.Text = (_language == 0 ? "القسم: " : "Dept: ") + (r["dname"]?.ToString() ?? "—");
                    // A NULL hire date clears the join line entirely instead of showing an empty
                    // label.
                    txtEmpJoin.Text = r["hire_date"] != DBNull.Value ? (_language == 0 ? "التعيين: " : "Joined: ") + Convert.ToDateTime(r["hire_date"]).ToString("yyyy-MM-dd") : "";
                }

                // Leave balances
                DataTable db = DatabaseHelper.ExecuteQuery($@"SELECT lb.*, lt.{lc} as ltname, lt.color_code
                    FROM leave_balances lb LEFT JOIN leave_types lt ON lb.leave_type_id=lt.code
                    WHERE lb.emp_id=N'{empKey}' AND lb.balance_year={yr} ORDER BY lt.{lc}");

                // Cards from the previous employee or year are removed first, so the panel always
                // reflects this query only.
                pnlBalCards.Children.Clear();
                decimal totalEnt = 0, totalRem = 0;
                foreach (DataRow r in db.Rows)
                {
                    decimal ent = r["entitled_days"] != DBNull.Value ? Convert.ToDecimal(r["entitled_days"]) : 0;
                    decimal car = r["carried_forward"] != DBNull.Value ? Convert.ToDecimal(r["carried_forward"]) : 0;
                    decimal adj = r["adjustment_days"] != DBNull.Value ? Convert.ToDecimal(r["adjustment_days"]) : 0;
                    // The year's allowance is entitled plus carried forward plus adjustment; for
                    // example 21 + 3 + (-1) gives 23.
                    decimal total = ent + car + adj;
                    decimal taken = r["taken_days"] != DBNull.Value ? Convert.ToDecimal(r["taken_days"]) : 0;
                    decimal pend  = r["pending_days"] != DBNull.Value ? Convert.ToDecimal(r["pending_days"]) : 0;
                    // A NULL remaining_days falls back to total minus taken, ignoring pending;
                    // with total 23 and taken 10 this gives 13.
                    decimal remain = r["remaining_days"] != DBNull.Value ? Convert.ToDecimal(r["remaining_days"]) : total - taken;
                    totalEnt += total; totalRem += remain;
                    // Share of the allowance already taken; 10 of 23 gives about 43.5. When total
                    // is 0 the result is 0, which avoids a decimal division by zero.
                    double pct = total > 0 ? (double)(taken / total) * 100 : 0;
                    // A NULL color_code reaches TB as an empty string, because DBNull converts to
                    // empty, and TB then throws; the catch below swaps in the default colour for
                    // that case and for any unparsable value.
                    string hex = r["color_code"]?.ToString() ?? "#EA580C";
                    SolidColorBrush col; try { col = TB(hex); } catch { col = TB("#EA580C"); }
                    pnlBalCards.Children.Add(BuildBalCard(r["ltname"]?.ToString() ?? "—", total, taken, pend, remain, pct, col));
                }

                txtTotalEnt.Text = totalEnt.ToString("N1");
                txtTotalRem.Text = totalRem.ToString("N1");
                // Utilisation is (allowance - remaining) / allowance; totals of 23 and 13 show
                // "43%". A zero allowance shows "0%" instead of dividing.
                txtTotalUtil.Text = totalEnt > 0 ? $"{(totalEnt - totalRem) / totalEnt * 100:N0}%" : "0%";

                // History
                DataTable dr = DatabaseHelper.ExecuteQuery($@"SELECT lr.request_code, lt.{lc} as ltname, lr.start_date, lr.end_date,
                    lr.total_days, lr.status, lr.reason, lr.actual_return_date
                    FROM leave_requests lr LEFT JOIN leave_types lt ON lr.leave_type_id=lt.code
                    WHERE lr.emp_id=N'{empKey}' AND  year(lr.start_date)={yr} ORDER BY lr.start_date DESC");

                _histRows = new List<EmpLeaveHistRow>();
                foreach (DataRow r in dr.Rows)
                {
                    // A NULL status becomes an empty string, which, like any unlisted value, falls
                    // to the default Pending colours and label.
                    string sv = r["status"]?.ToString() ?? "Pending";
                    var (sbg, sfg) = sv switch
                    {
                        "Approved"  => (TB("#DCFCE7"), TB("#166534")),
                        "Rejected"  => (TB("#FEE2E2"), TB("#991B1B")),
                        "Cancelled" => (TB("#F1F5F9"), TB("#64748B")),
                        _           => (TB("#FEF3C7"), TB("#92400E"))
                    };
                    string sd = sv switch
                    {
                        "Approved"  => _language == 0 ? "✅ معتمد"  : "✅ Approved",
                        "Rejected"  => _language == 0 ? "❌ مرفوض" : "❌ Rejected",
                        "Cancelled" => _language == 0 ? "🚫 ملغى" : "🚫 Cancelled",
                        _           => _language == 0 ? "⏳ معلق" : "⏳ Pending"
                    };
                    _histRows.Add(new EmpLeaveHistRow
                    {
                        request_code = r["request_code"]?.ToString() ?? "",
                        leave_type   = r["ltname"]?.ToString() ?? "",
                        start_display= r["start_date"] != DBNull.Value ? Convert.ToDateTime(r["start_date"]).ToString("yyyy-MM-dd") : "",
                        end_display  = r["end_date"] != DBNull.Value ? Convert.ToDateTime(r["end_date"]).ToString("yyyy-MM-dd") : "",
                        total_days   = r["total_days"] != DBNull.Value ? Convert.ToDecimal(r["total_days"]).ToString("N1") : "",
                        status_display = sd, status_bg = sbg, status_fg = sfg,
                        reason       = r["reason"]?.ToString() ?? "",
                        return_display= r["actual_return_date"] != DBNull.Value ? Convert.ToDateTime(r["actual_return_date"]).ToString("yyyy-MM-dd") : "—"
                    });
                }

                // ── السجل التاريخي (leave_history) ──
                int histCount = _histRows.Count;
                // This block has its own catch, so a failing history query keeps the request rows
                // already built and the page still binds them.
                try
                {
                    // Unlike the two queries above, this one has no year filter: it returns every
                    // history row for the employee whose is_deleted, read as text, is neither 1
                    // nor true; a NULL flag counts as not deleted. Rows are ordered by series
                    // number, NULL counting as 0, then by Id.
                    var dhx = DatabaseHelper.ExecuteQuery(
                        "SELECT series_label, leave_type, travel_from, travel_to,\n" +
                        "    total_days_taken, over_vacation_days, remarks, ISNULL(pay_type,'') AS pay_type, ISNULL(pay_status,'') AS pay_status\n" +
                        "    FROM leave_history WHERE emp_code=N'" + empKey + "' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')\n" +
                        "    ORDER BY ISNULL(series_no,0), Id");
                    foreach (DataRow r in dhx.Rows)
                    {
                        decimal ovEmrg = r["over_vacation_days"] != DBNull.Value ? Convert.ToDecimal(r["over_vacation_days"]) : 0;
                        string remarks = r["remarks"]?.ToString() ?? "";
                        // The over/emergency prefix is added first and the pay label is prefixed
                        // after it, so with 2.5 extra days, remarks "x", and Paid with Due the
                        // English text reads "Paid · salary due — Over/Emerg: 2.5 — x".
                        if (ovEmrg > 0)
                            remarks = (_language == 0 ? $"زائد/طارئ: {ovEmrg:0.##}" : $"Over/Emerg: {ovEmrg:0.##}")
                                      + (string.IsNullOrEmpty(remarks) ? "" : " — " + remarks);
                        // نوع وحالة الصرف في السبب
                        string ptv = r["pay_type"]?.ToString() ?? "";
                        string psv = r["pay_status"]?.ToString() ?? "";
                        // Only the exact values Unpaid and Paid produce a label; the salary suffix
                        // is added for Paid alone and only when pay_status is Paid or Due.
                        string payLbl = ptv == "Unpaid"
                            ? (_language == 0 ? "بدون أجر" : "Unpaid")
                            : ptv == "Paid"
                                ? (_language == 0 ? "بأجر" : "Paid") + (psv == "Paid" ? (_language == 0 ? " · صُرف الراتب" : " · salary paid") : (psv == "Due" ? (_language == 0 ? " · الراتب مستحق" : " · salary due") : ""))
                                : "";
                        if (payLbl.Length > 0) remarks = payLbl + (string.IsNullOrEmpty(remarks) ? "" : " — " + remarks);
                        // Legacy rows reuse the request row shape: the series label goes in the
                        // code column, the type gains a history suffix, and all share one fixed
                        // status text and colours.
                        _histRows.Add(new EmpLeaveHistRow
                        {
                            request_code   = r["series_label"]?.ToString() ?? "",
                            leave_type     = (r["leave_type"]?.ToString() ?? "") + (_language == 0 ? " (تاريخي)" : " (History)"),
                            start_display  = r["travel_from"] != DBNull.Value ? Convert.ToDateTime(r["travel_from"]).ToString("yyyy-MM-dd") : "",
                            end_display    = r["travel_to"] != DBNull.Value ? Convert.ToDateTime(r["travel_to"]).ToString("yyyy-MM-dd") : "",
                            total_days     = r["total_days_taken"] != DBNull.Value ? Convert.ToDecimal(r["total_days_taken"]).ToString("N1") : "",
                            status_display = _language == 0 ? "🌴 تاريخي" : "🌴 History",
                            status_bg      = TB("#E0F2FE"),
                            status_fg      = TB("#075985"),
                            reason         = remarks,
                            return_display = "—"
                        });
                    }
                }
                catch { }

                // Assigns a new list, which makes the grid rebind instead of relying on change
                // notification.
                dgHistory.ItemsSource = _histRows;
                // Reports balance rows, request rows and appended history rows; the last is total
                // rows minus histCount.
                UpdateStatus(_language == 0 ? $"{db.Rows.Count} رصيد — {histCount} طلب — {(_histRows.Count - histCount)} تاريخي" : $"{db.Rows.Count} balances — {histCount} requests — {(_histRows.Count - histCount)} history", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Builds a fixed 170-wide card: colour dot and type name, a usage bar, then Total, Taken,
        /// an optional Pending, and Remain rows. Colours follow _isDarkMode at build time, so
        /// existing cards keep their old colours until the next reload.
        /// </summary>
        private Border BuildBalCard(string name, decimal total, decimal taken, decimal pending, decimal remaining, double pct, SolidColorBrush color)
        {
            var card = new Border { Background = new SolidColorBrush(Colors.White), CornerRadius = new CornerRadius(12), Padding = new Thickness(14, 10, 14, 10), Margin = new Thickness(0, 0, 10, 0), Width = 170 };
            card.Effect = new System.Windows.Media.Effects.DropShadowEffect { ShadowDepth = 1, BlurRadius = 4, Opacity = 0.08 };
            if (_isDarkMode) card.Background = TB("#1E293B");

            var s = new StackPanel();
            var nh = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
            nh.Children.Add(new Ellipse { Width = 10, Height = 10, Fill = color, Margin = new Thickness(0,0,6,0), VerticalAlignment = VerticalAlignment.Center });
            nh.Children.Add(new TextBlock { Text = name, FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = _isDarkMode ? TB("#E2E8F0") : TB("#1E293B") });
            s.Children.Add(nh);

            var bt = new Grid { Height = 8, Margin = new Thickness(0, 0, 0, 6) };
            bt.Children.Add(new Border { Background = _isDarkMode ? TB("#334155") : TB("#F1F5F9"), CornerRadius = new CornerRadius(4) });
            // 142 is the card width of 170 minus 14 left and 14 right padding, so a full bar spans
            // the inner width; pct is capped at 100, and 43.5% gives about 61.8.
            double fillW = Math.Min(pct, 100) / 100 * 142;
            // Three bar brushes are chosen by usage: one at 80% and above, one from 40% up to 80%,
            // and one below 40%.
            var bar = pct >= 80 ? TB("#EF4444") : pct >= 40 ? TB("#F59E0B") : TB("#22C55E");
            bt.Children.Add(new Border { Background = bar, CornerRadius = new CornerRadius(4), HorizontalAlignment = HorizontalAlignment.Left, Width = fillW });
            s.Children.Add(bt);

            string tL = _language == 0 ? "إجمالي" : "Total", ukL = _language == 0 ? "مستخدم" : "Taken", peL = _language == 0 ? "معلق" : "Pending", reL = _language == 0 ? "متبقي" : "Remain";
            s.Children.Add(MakeStat(tL, total.ToString("N1"), "#64748B"));
            s.Children.Add(MakeStat(ukL, taken.ToString("N1"), "#EF4444"));
            // The Pending row appears only when pending days are positive, so card heights can
            // differ.
            if (pending > 0) s.Children.Add(MakeStat(peL, pending.ToString("N1"), "#F59E0B"));
            // Remain uses three colours: above 5 days, above 0 up to 5, and 0 or negative.
            s.Children.Add(MakeStat(reL, remaining.ToString("N1"), remaining > 5 ? "#22C55E" : remaining > 0 ? "#F59E0B" : "#EF4444"));

            card.Child = s;
            return card;
        }

        /// <summary>
        /// Lays out one label/value line: the label fills a star column and the value sits in an
        /// auto column, so values line up on the card's far edge.
        /// </summary>
        private Grid MakeStat(string lbl, string val, string color)
        {
            var g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var l = new TextBlock { Text = lbl, FontSize = 10, Foreground = _isDarkMode ? TB("#94A3B8") : TB("#64748B") };
            Grid.SetColumn(l, 0); g.Children.Add(l);
            var v = new TextBlock { Text = val, FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = TB(color) };
            Grid.SetColumn(v, 1); g.Children.Add(v);
            return g;
        }

        /// <summary>
        /// Resets header, totals, cards and grid to their empty state; clearing _histRows also
        /// makes the print button report no data.
        /// </summary>
        private void ClearAll()
        {
            txtEmpName.Text = "—"; txtEmpNo.Text = ""; txtEmpDept.Text = ""; txtEmpJoin.Text = "";
            txtTotalEnt.Text = "0"; txtTotalRem.Text = "0"; txtTotalUtil.Text = "0%";
            pnlBalCards.Children.Clear(); dgHistory.ItemsSource = null; _histRows.Clear();
        }

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        /// <summary>
        /// Stores the chosen code and shows the name, or the placeholder for an empty code, then
        /// loads data only once the control is loaded.
        /// </summary>
        private void searchEmployee_ItemSelected(object sender, Controls.SearchItemSelectedEventArgs e)
        {
            _selectedEmpId = e.Code ?? "";
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpId) ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —") : e.Name;
            popupEmployee.IsOpen = false;
            if (IsLoaded) LoadEmployeeData();
        }

        private void searchEmployee_SearchClosed(object sender, EventArgs e)
        {
            popupEmployee.IsOpen = false;
        }

        /// <summary>
        /// The IsLoaded guard skips the SelectionChanged event raised while LoadCombos fills the
        /// list during construction.
        /// </summary>
        private void CmbYear_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) LoadEmployeeData(); }

        /// <summary>
        /// Fills the shared static report buffers in App from _histRows and the current header
        /// texts, then opens a modal preview that reads them. Eight columns are used, and every
        /// earlier buffer is reset first so settings from other reports do not carry over.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_histRows == null || _histRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text + " — " + txtEmpName.Text;
                App.rep_sub_hed1 = txtEmpNo.Text + " | " + txtEmpDept.Text;
                App.rep_sub_hed2 = $"{lblTotalEnt.Text}: {txtTotalEnt.Text} | {lblTotalRem.Text}: {txtTotalRem.Text} | {lblTotalUtil.Text}: {txtTotalUtil.Text}";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Clears the width, header and layout tables the report reads; the ranges match
                // each table's slots used here.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // 9 is the first column after the eight used ones; columns 9 to 26 get width 0
                // below so they take no space.
                int cm = 9;
                // Headers are copied from the grid columns, so the printout uses whatever language
                // ApplyLanguage set.
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colType.Header?.ToString() ?? "";
                App.rep_cols[3] = colFrom.Header?.ToString() ?? ""; App.rep_cols[4] = colTo.Header?.ToString() ?? "";
                App.rep_cols[5] = colDays.Header?.ToString() ?? ""; App.rep_cols[6] = colStatus.Header?.ToString() ?? "";
                App.rep_cols[7] = colReason.Header?.ToString() ?? ""; App.rep_cols[8] = colReturn.Header?.ToString() ?? "";

                App.rep_cols_w[1] = 1.75; App.rep_cols_w[2] = 2.5; App.rep_cols_w[3] = 2.5; App.rep_cols_w[4] = 2.5;
                App.rep_cols_w[5] = 1.75; App.rep_cols_w[6] = 2.5; App.rep_cols_w[7] = 4.0; App.rep_cols_w[8] = 2.5;
                for (int i = cm; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Each data array gets one slot more than there are rows; the loop fills indexes 0
                // to Count-1 and leaves the last slot null.
                int rc = _histRows.Count + 1;
                App.data1=new string[rc];App.data2=new string[rc];App.data3=new string[rc];App.data4=new string[rc];
                App.data5=new string[rc];App.data6=new string[rc];App.data7=new string[rc];App.data8=new string[rc];
                App.data9=new string[rc];App.data10=new string[rc];App.data11=new string[rc];App.data12=new string[rc];
                App.data13=new string[rc];App.data14=new string[rc];App.data15=new string[rc];App.data16=new string[rc];
                App.data17=new string[rc];App.data18=new string[rc];App.data19=new string[rc];App.data20=new string[rc];
                App.data21=new string[rc];App.data22=new string[rc];App.data23=new string[rc];App.data24=new string[rc];
                App.data25=new string[rc];App.data26=new string[rc];
                App.datasignature1=new string[rc];App.datasignature2=new string[rc];App.datasignature3=new string[rc];
                App.datasignature4=new string[rc];App.datasignature5=new string[rc];App.datasignature6=new string[rc];
                App.datasignature7=new string[rc];App.datasignature8=new string[rc];App.datasignature9=new string[rc];
                App.datasignature10=new string[rc];App.datasignature11=new string[rc];App.datasignature12=new string[rc];
                App.datasignature13=new string[rc];App.datasignature14=new string[rc];
                App.datalast1=new string[rc];App.datalast2=new string[rc];App.datalast3=new string[rc];
                App.datalast4=new string[rc];App.datalast5=new string[rc];App.datalast6=new string[rc];
                App.datalast7=new string[rc];App.datalast8=new string[rc];App.datalast9=new string[rc];
                App.datalast10=new string[rc];App.datalast11=new string[rc];App.datalast12=new string[rc];
                App.datalast13=new string[rc];App.datalast14=new string[rc];
                // Arrays for columns 9 to 26 and the signature and last-row sets are allocated but
                // left empty, so the report sees no values in them.
                App.data_back_color=new System.Drawing.Color[rc];App.data_Fore_color=new System.Drawing.Color[rc];

                for (int i = 0; i < _histRows.Count; i++)
                {
                    App.data1[i]=_histRows[i].request_code;App.data2[i]=_histRows[i].leave_type;
                    App.data3[i]=_histRows[i].start_display;App.data4[i]=_histRows[i].end_display;
                    App.data5[i]=_histRows[i].total_days;App.data6[i]=_histRows[i].status_display;
                    App.data7[i]=_histRows[i].reason;App.data8[i]=_histRows[i].return_display;
                }

                // The report title stored here is also passed to the preview window; the dialog
                // blocks until it is closed.
                App.ReportName = txtPageTitle.Text;
                var preview = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode); preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var h = new Work_Hub.Windows.EmpLeaveHelpWindow(_language);
            h.ApplyTheme(_isDarkMode); h.Owner = Window.GetWindow(this); h.ShowDialog();
        }

        /// <summary>
        /// Only hides the page, so the selected employee, cards and grid survive and reappear when
        /// it is shown again.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { Visibility = Visibility.Collapsed; }
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // In the desktop host window the host closes the page; otherwise the page removes
            // itself by clearing its parent ContentControl.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null;
        }
        /// <summary>
        /// A failing toast is ignored so the status text and indicator below are still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444"); }
        /// <summary>
        /// ConvertFromString throws on an empty or unparsable string; callers that read colours
        /// from data wrap this call in a try.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Swaps the page-level brush resources between dark and light sets and forwards the mode
        /// to the picker; cards already on screen are left as they are.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
            // The null-conditional guards a call made before the named picker field exists.
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Language 0 switches the whole page to right-to-left; the column headers set here are
        /// also what BtnPrint_Click copies into the report.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "إجازات الموظف"; txtPageSubtitle.Text = "عرض شامل لأرصدة وسجل إجازات موظف محدد";
                lblTotalEnt.Text = "إجمالي مستحق"; lblTotalRem.Text = "متبقي"; lblTotalUtil.Text = "استخدام%"; lblHistTitle.Text = "📋 سجل الطلبات";
                colCode.Header = "الرقم"; colType.Header = "النوع"; colFrom.Header = "من"; colTo.Header = "إلى";
                colDays.Header = "أيام"; colStatus.Header = "الحالة"; colReason.Header = "السبب"; colReturn.Header = "العودة";
                txtStatus.Text = "اختر موظفاً"; txtEmployee.Text = "— اختر الموظف —";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Employee Leave"; txtPageSubtitle.Text = "Complete leave profile for a specific employee";
                lblTotalEnt.Text = "Total Entitled"; lblTotalRem.Text = "Remaining"; lblTotalUtil.Text = "Util%"; lblHistTitle.Text = "📋 Request History";
                colCode.Header = "Code"; colType.Header = "Type"; colFrom.Header = "From"; colTo.Header = "To";
                colDays.Header = "Days"; colStatus.Header = "Status"; colReason.Header = "Reason"; colReturn.Header = "Return";
                txtStatus.Text = "Select employee"; txtEmployee.Text = "— Select employee —";
            }
        }
    }
}
