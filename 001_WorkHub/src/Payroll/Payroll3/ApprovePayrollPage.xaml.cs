/*
 * Shows the payslips of one pay period so a user with payroll edit rights can approve or reject
 * that period's payroll, and can print or export the list. The constructor fills the company
 * filter and the period list. Changing either selection calls LoadData, which rebuilds _allRows,
 * finds the latest run code for the period and refreshes the summary cards. Approve and reject
 * first read the period status from the database as a guard. They then update payroll_runs and
 * pay_periods in one transaction, queue both rows for sync, and reload the periods and data. Print
 * and export only read _allRows, so they show whatever the last load produced.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Payroll.Payroll3
{
    public partial class ApprovePayrollPage : UserControl, IThemeable
    {
        /// <summary>
        /// Holds the rows of the last successful load. The grid, the summary cards, print, export
        /// and the approve/reject guards all read this same list, and LoadData clears and refills
        /// it in place.
        /// </summary>
        private List<ApprovePayrollRow> _allRows = new();

        /// <summary>
        /// Zero selects Arabic text and right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Set by LoadData to the newest run code for the selected period, or "" when there is
        /// none. Approve, reject and CheckRunApproved use this value.
        /// </summary>
        private string _selectedRunCode = "";
        /// <summary>
        /// Stays "" until a company is picked in the filter combo, and is handed to
        /// SubsidiaryFilter.Where on every load.
        /// </summary>
        private string _filterSubsidiaryId = "";

        /// <summary>
        /// Stays null when there is no connection string or when building the service throws, and
        /// PushApprovalRows then queues nothing.
        /// </summary>
        private Services.SyncService? _syncService;
        private bool _loaded;
        /// <summary>
        /// Tells LoadData whether SubsidiaryFilter should add its extra columns, join and condition
        /// to the payslip query.
        /// </summary>
        private bool _hasSub;

        public ApprovePayrollPage()
        {
            InitializeComponent();
            _language = App.Language;
            // Set before the combos are filled, so selection events raised during setup are not
            // blocked. Any LoadData they start returns early while no period is selected.
            _loaded = true;
            _isDarkMode = App.IsDarkMode;

            // Without edit rights the page is closed and the rest of setup is skipped, so no data
            // is ever loaded.
            if (!PermissionGate.CanEdit("payroll")) { PermissionGate.DenyAndClose(this, null); return; }
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "payroll");
            // A failure to create the sync service is swallowed, so the page still works;
            // approvals are then simply not queued for sync.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }

            // Language runs before the data loads because the column headers and stat labels set
            // here are later copied into the print report.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadSubsidiaries();
            LoadPeriods();
        }

        // ╔═══════════════════════════════════════════════════════════════════╗
        // ║  Subsidiary Filter                                               ║
        // ╚═══════════════════════════════════════════════════════════════════╝
        private void LoadSubsidiaries()
        {
            // The "show" flag controls whether the filter and the company column are visible,
            // while "has" controls whether the queries carry company data.
            var (items, show, has) = Services.SubsidiaryFilter.Load(_language);
            _hasSub = has;
            cmbSubsidiary.ItemsSource = items; cmbSubsidiary.DisplayMemberPath = nameof(LookupOption.Name);
            // Selecting index 0 picks the first option returned by SubsidiaryFilter.Load.
            cmbSubsidiary.SelectedValuePath = nameof(LookupOption.Id); cmbSubsidiary.SelectedIndex = 0;
            var vis = show ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = vis; cmbSubsidiary.Visibility = vis;
            if (colSubsidiary != null) colSubsidiary.Visibility = vis;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }
        private void CmbSubsidiary_Changed(object s, SelectionChangedEventArgs e)
        {
            // Ignores selection changes until the constructor has marked the page as loaded.
            if (!_loaded) return;
            // A null or non-string selected value becomes "", which is the same value the filter
            // has before any choice is made.
            _filterSubsidiaryId = cmbSubsidiary.SelectedValue as string ?? "";
            LoadData();
        }

        // ╔═══════════════════════════════════════════════════════════════════╗
        // ║  تحميل الفترات                                                   ║
        // ╚═══════════════════════════════════════════════════════════════════╝
        private void LoadPeriods()
        {
            try
            {
                // Uses the English name column for English and falls back to the Arabic name when
                // the English one is null.
                string nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT pp.code, ISNULL(pp.{nameCol}, pp.aname) AS pname, pp.period_status
                    FROM pay_periods pp
                   
                    ORDER BY pp.pay_year DESC, pp.pay_month DESC ");

                // Periods come newest first (year, then month, descending), so the item at index 0
                // is the latest period.
                foreach (DataRow row in dt.Rows)
                {
                    var status = row["period_status"]?.ToString() ?? "Open";
                    // Only Arabic gets translated status labels; an unknown status is shown
                    // exactly as stored.
                    var sl = _language == 0 ? (status switch
                    {
                        "Open" => "مفتوح",
                        "Processed" => "معالج",
                        "Closed" => "مقفل",
                        "Approved" => "معتمد",
                        _ => status
                    }) : status;
                    // The Tag keeps the period code as a string, and LoadData and
                    // GetSelectedPeriodId parse it back to an int; a code that does not parse
                    // gives 0 and stops both.
                    cmbPeriod.Items.Add(new ComboBoxItem
                    {
                        Content = $"{row["pname"]} [{sl}]",
                        Tag = row["code"].ToString()!
                    });
                }
                // Selecting the first period is what normally starts the first data load through
                // CmbPeriod_Changed.
                if (cmbPeriod.Items.Count > 0)
                    cmbPeriod.SelectedIndex = 0;
            }
            catch { }
        }

        private void CmbPeriod_Changed(object s, SelectionChangedEventArgs e) => LoadData();

        // ╔═══════════════════════════════════════════════════════════════════╗
        // ║  تحميل بيانات المسير                                               ║
        // ╚═══════════════════════════════════════════════════════════════════╝
        private void LoadData()
        {
            // Any database error is shown in the status bar instead of being thrown.
            try
            {
                int periodId = 0;
                if (cmbPeriod.SelectedItem is ComboBoxItem cbi)
                    int.TryParse(cbi.Tag?.ToString(), out periodId);

                // With no period selected, or a Tag that does not parse, the method leaves the
                // grid and stats exactly as they were.
                if (periodId == 0) return;

                string nameCol = _language == 0 ? "e.full_name_ar" : "e.full_name_en";

                // Payslips are joined to employees on emp_code, soft-deleted payslips (is_deleted
                // = 1) are excluded, and SubsidiaryFilter can add a company name column, a join
                // and a filter condition to this text.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ps.payslip_code, ps.emp_id, e.emp_code,
                        ISNULL({nameCol}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL(ps.basic_salary, 0) AS basic_salary,
                        ISNULL(ps.net_salary, 0) AS net_salary,
                        ISNULL(ps.payment_status, 'Pending') AS payment_status,
                        ps.payroll_run_id {Services.SubsidiaryFilter.Select(_hasSub, _language == 0 ? "aname" : "ename")}
                    FROM payslips ps
                    INNER JOIN employees e ON ps.emp_id = e.emp_code
                    {Services.SubsidiaryFilter.Join(_hasSub)}
                    WHERE   ps.pay_period_id={periodId} AND ISNULL(ps.is_deleted, 0) = 0{Services.SubsidiaryFilter.Where(_filterSubsidiaryId, _hasSub, "e")}
                    ORDER BY e.emp_code");

                // The list is cleared before the run lookup, so if a later step throws, the grid
                // keeps the old list object but it is now empty or partly filled.
                _allRows.Clear();

                // run_code from payroll_runs for this period
                _selectedRunCode = DatabaseHelper.ExecuteScalar<string>(
                    $"SELECT TOP 1 run_code FROM payroll_runs WHERE pay_period_id={periodId} AND run_code IS NOT NULL ORDER BY run_code DESC, Id DESC") ?? "";

                // Each payslip becomes one row. Null amounts were already turned into 0 by ISNULL
                // in SQL, and the DBNull checks below also guard against that.
                foreach (DataRow row in dt.Rows)
                {
                    var status = row["payment_status"]?.ToString() ?? "Pending";
                    _allRows.Add(new ApprovePayrollRow
                    {
                        Id = row["payslip_code"]?.ToString()?.Trim() ?? "",
                        emp_id = row["emp_id"]?.ToString()?.Trim() ?? "",
                        emp_code = row["emp_code"]?.ToString()?.Trim() ?? "",
                        emp_name = row["emp_name"]?.ToString()?.Trim() ?? "",
                        basic_salary = row["basic_salary"] != DBNull.Value ? Convert.ToDecimal(row["basic_salary"]) : 0m,
                        net_salary = row["net_salary"] != DBNull.Value ? Convert.ToDecimal(row["net_salary"]) : 0m,
                        payment_status = status,
                        status_display = _language == 0 ? (status switch { "Pending" => "معلق", "Paid" => "مدفوع", _ => status }) : status,
                        status_bg = new SolidColorBrush(GetStatusColor(status, true)),
                        status_fg = new SolidColorBrush(GetStatusColor(status, false)),
                        subsidiary_id = row.Table.Columns.Contains("subsidiary_id") ? row["subsidiary_id"]?.ToString() ?? "" : "",
                        subsidiary_name = row.Table.Columns.Contains("subsidiary_name") ? row["subsidiary_name"]?.ToString() ?? "" : "",
                    });
                }

                // Assigns the same list instance each time; the stats, print and export all read
                // it afterwards.
                dgMain.ItemsSource = _allRows;
                UpdateStats();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} سجل" : $"Loaded {_allRows.Count} records", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Maps a payment status to a badge colour. Paid and Pending each get their own pair,
        /// anything else gets a neutral pair, and bg chooses between the background and the text
        /// colour of that pair.
        /// </summary>
        private System.Windows.Media.Color GetStatusColor(string s, bool bg)
        {
            string hex = s switch
            {
                "Paid" => bg ? "#DCFCE7" : "#166534",
                "Pending" => bg ? "#FEF3C7" : "#92400E",
                _ => bg ? "#F1F5F9" : "#64748B",
            };
            return (Color)ColorConverter.ConvertFromString(hex);
        }

        private void UpdateStats()
        {
            // The header count and the first card both show the number of loaded payslips.
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStat0.Text = _allRows.Count.ToString();
            // The totals are summed over every loaded row and formatted with no decimals. In a
            // culture that groups with commas, basic salaries of 1000.40 and 2500.30 give 3500.70,
            // shown as "3,501".
            txtStat1.Text = _allRows.Sum(r => r.basic_salary).ToString("N0");
            txtStat2.Text = _allRows.Sum(r => r.net_salary).ToString("N0");
            // Shows a dash without querying when no run code was found for the period.
            txtStat3.Text = !string.IsNullOrEmpty(_selectedRunCode) ? CheckRunApproved() : "—";
            txtRecordsCount.Text = _language == 0 ? $"{_allRows.Count} سجل" : $"{_allRows.Count} records";
        }

        /// <summary>
        /// Returns a check mark only when the run's stored status is exactly "Approved". A missing
        /// run row, any other status or a query error all give a dash, and the error message is
        /// also shown in the status bar.
        /// </summary>
        private string CheckRunApproved()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT status FROM payroll_runs WHERE run_code=N'{Q(_selectedRunCode)}'");
                if (dt.Rows.Count > 0)
                    return (dt.Rows[0]["status"]?.ToString() ?? "Draft") == "Approved" ? "✅" : "—";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            return "—";
        }

        // ╔═══════════════════════════════════════════════════════════════════╗
        // ║  Helpers                                                         ║
        // ╚═══════════════════════════════════════════════════════════════════╝
        private int GetSelectedPeriodId()
        {
            // Reads the selected period the same way LoadData does: 0 means no selection or a Tag
            // that does not parse.
            int id = 0;
            if (cmbPeriod.SelectedItem is ComboBoxItem cbi)
                int.TryParse(cbi.Tag?.ToString(), out id);
            return id;
        }

        /// <summary>
        /// Doubles single quotes so a value can be placed inside an N'...' SQL literal, for example
        /// O'Neil becomes O''Neil; null is treated as "".
        /// </summary>
        private static string Q(string s) => (s ?? "").Replace("'", "''");

        /// <summary>Reads a period's current status (used to guard approve/reject).</summary>
        private static string GetPeriodStatus(int pid) =>
            (DatabaseHelper.ExecuteScalar<string>($"SELECT period_status FROM pay_periods WHERE code={pid}") ?? "").Trim();

        /// <summary>
        /// Queues the period and run status rows for sync right after approve/reject.
        /// </summary>
        private void PushApprovalRows(int pid, string runCode)
        {
            // Without a sync service both updates stay local only.
            if (_syncService == null) return;
            // The run row is queued only when a run code exists, but the period row is always
            // queued. The same key dictionary is passed twice to TrackUpdate.
            if (!string.IsNullOrEmpty(runCode))
            {
                var runPK = new Dictionary<string, object> { ["run_code"] = runCode };
                _syncService.TrackUpdate("payroll_runs", 0, runPK, runPK);
            }
            var periodPK = new Dictionary<string, object> { ["code"] = pid };
            _syncService.TrackUpdate("pay_periods", 0, periodPK, periodPK);
        }

        // ╔═══════════════════════════════════════════════════════════════════╗
        // ║  Buttons                                                         ║
        // ╚═══════════════════════════════════════════════════════════════════╝
        private void BtnApprove_Click(object s, RoutedEventArgs e)
        {
            // Reads the period from the combo again, but uses the run code saved by the last
            // LoadData.
            int periodId = GetSelectedPeriodId();
            // Returns silently when no period is selected or the period has no payslips loaded.
            if (periodId == 0 || _allRows.Count == 0) return;
            string runCode = _selectedRunCode;

            // approve only a payroll that has actually been computed
            try
            {
                // The guards run in this order: locked, already approved, not yet processed, no
                // run. So an "Open" period gets the "run the payroll first" message, and a
                // processed period without a run code gets the last message.
                string st = GetPeriodStatus(periodId);
                if (st == "Closed")
                { UpdateStatus(_language == 0 ? "الفترة مقفلة، فلا يمكن تغيير اعتمادها. ألغِ القفل من شاشة تشغيل المسير أولاً." : "The period is locked; unlock it from the Payroll Processing screen first.", false); return; }
                if (st == "Approved")
                { UpdateStatus(_language == 0 ? "المسير معتمد بالفعل." : "Payroll is already approved.", false); return; }
                if (st != "Processed")
                { UpdateStatus(_language == 0 ? "لا يمكن الاعتماد: يجب تشغيل المسير لهذه الفترة أولاً." : "Cannot approve: run the payroll for this period first.", false); return; }
                if (string.IsNullOrEmpty(runCode))
                { UpdateStatus(_language == 0 ? "لا يوجد تشغيل مسير مسجَّل لهذه الفترة." : "No payroll run is recorded for this period.", false); return; }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); return; }

            // The user must confirm before anything is written.
            if (!Tools.msk_ask.Show(_language == 0 ? "اعتماد المسير لهذه الفترة؟" : "Approve payroll for this period?")) return;

            try
            {
                string machine = Q(Environment.MachineName);
                // Both updates run in one transaction, so the run and the period are either both
                // set to Approved or both left unchanged. Each also records the acting user and
                // the machine name.
                DatabaseHelper.ExecuteTransaction(
                    $@"UPDATE payroll_runs SET
                        status=N'Approved', approved_by={App.UserCode}, approval_date=GETDATE(),
                        Iding={App.UserCode}, pc_nm=N'{machine}'
                        WHERE run_code=N'{Q(runCode)}'",
                    $@"UPDATE pay_periods SET
                        period_status=N'Approved',
                        Iding={App.UserCode}, pc_nm=N'{machine}'
                        WHERE code={periodId}");
                // Queued only after the transaction succeeds; if the transaction throws, the catch
                // below shows the error and nothing is queued.
                PushApprovalRows(periodId, runCode);
                // Payroll provision on approval; a failure here does not affect the approval.
                try
                {
                    // The provision step has its own try, so a missing year or month, or any
                    // exception from ProvisionService, leaves the committed approval in place with
                    // no message.
                    var pp = DatabaseHelper.ExecuteQuery(
                        $"SELECT pay_year, pay_month FROM pay_periods WHERE code={periodId}");
                    if (pp.Rows.Count > 0 && pp.Rows[0]["pay_year"] != DBNull.Value && pp.Rows[0]["pay_month"] != DBNull.Value)
                        ProvisionService.OnPayrollApproved(_syncService!, Convert.ToInt32(pp.Rows[0]["pay_year"]), Convert.ToInt32(pp.Rows[0]["pay_month"]));
                }
                catch { }

                // Periods are reloaded so the combo shows the new status label, and the data is
                // reloaded so the status card shows the check mark.
                LoadPeriods_Refresh();
                LoadData();
                UpdateStatus(_language == 0 ? "✅ تم اعتماد المسير" : "✅ Payroll approved", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnReject_Click(object s, RoutedEventArgs e)
        {
            // Same selection and empty-list guard as approve.
            int periodId = GetSelectedPeriodId();
            if (periodId == 0 || _allRows.Count == 0) return;
            string runCode = _selectedRunCode;

            // reject only a payroll that has been computed
            try
            {
                string st = GetPeriodStatus(periodId);
                if (st == "Closed")
                { UpdateStatus(_language == 0 ? "الفترة مقفلة، فلا يمكن رفض مسيرها. ألغِ القفل من شاشة تشغيل المسير أولاً." : "The period is locked; unlock it from the Payroll Processing screen first.", false); return; }
                // Reject accepts both Processed and Approved periods, so it can also undo an
                // approval; a Closed period must be unlocked first.
                if (st != "Processed" && st != "Approved")
                { UpdateStatus(_language == 0 ? "لا يوجد مسير معالَج لهذه الفترة حتى يُرفض." : "There is no processed payroll for this period to reject.", false); return; }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); return; }

            if (!Tools.msk_ask.Show(_language == 0
                ? "رفض المسير لهذه الفترة؟ سيتم إرجاع الحالة إلى 'مسودة'"
                : "Reject payroll? Status will revert to 'Draft'")) return;

            try
            {
                string machine = Q(Environment.MachineName);
                var sqls = new List<string>();
                // When no run code was found only the period is reset, so the transaction then
                // holds a single statement.
                if (!string.IsNullOrEmpty(runCode))
                    sqls.Add($@"UPDATE payroll_runs SET
                        status=N'Draft', approved_by=NULL, approval_date=NULL,
                        Iding={App.UserCode}, pc_nm=N'{machine}'
                        WHERE run_code=N'{Q(runCode)}'");
                // The period itself goes back to Open, not Draft, so approving it again requires
                // the payroll to be processed again to reach Processed.
                sqls.Add($@"UPDATE pay_periods SET
                    period_status=N'Open',
                    Iding={App.UserCode}, pc_nm=N'{machine}'
                    WHERE code={periodId}");
                DatabaseHelper.ExecuteTransaction(sqls.ToArray());
                PushApprovalRows(periodId, runCode);
                LoadPeriods_Refresh();
                LoadData();
                UpdateStatus(_language == 0 ? "❌ تم رفض المسير" : "❌ Payroll rejected", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Rebuilds the period list to pick up changed status labels. The previous choice is
        /// restored by index, not by code, so it returns to the same period only while the list
        /// order has not changed.
        /// </summary>
        private void LoadPeriods_Refresh()
        {
            int oldIdx = cmbPeriod.SelectedIndex;
            // Clearing the items and refilling the list can raise selection changes, and each of
            // those reloads the data.
            cmbPeriod.Items.Clear();
            LoadPeriods();
            if (oldIdx >= 0 && oldIdx < cmbPeriod.Items.Count)
                cmbPeriod.SelectedIndex = oldIdx;
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Stops with a message when there are no rows to print.
                if (_allRows.Count == 0)
                { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                // The report reads its headings and column setup from shared App fields, so every
                // one of them is reset here before the preview opens; otherwise values left over
                // from an earlier report would remain.
                App.rep_hed1 = txtPageTitle.Text;
                // The sub-heading repeats the first three cards (count, basic total, net total)
                // using their current labels and values.
                App.rep_sub_hed1 = $"{lblStat0.Text}: {txtStat0.Text} | {lblStat1.Text}: {txtStat1.Text} | {lblStat2.Text}: {txtStat2.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                for (int i = 1; i <= 4; i++) App.rep_cols_w[i] = 0;
                for (int i = 1; i <= 4; i++) App.rep_cols_h[i] = 0;
                for (int i = 5; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                App.doc_orin = "2";

                // Only report columns 1 to 4 get a width: code, name, basic and net.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 3;

                // Report column titles are copied from the grid headers, so they follow the
                // language set in ApplyLanguage.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colName.Header?.ToString() ?? "";
                App.rep_cols[3] = colBasic.Header?.ToString() ?? "";
                App.rep_cols[4] = colNet.Header?.ToString() ?? "";

                // Every array gets one slot more than the number of rows; only data1 to data4 are
                // filled below and the rest stay null.
                int c = _allRows.Count + 1;
                App.data1 = new string[c]; App.data2 = new string[c]; App.data3 = new string[c];
                App.data4 = new string[c]; App.data5 = new string[c]; App.data6 = new string[c];
                App.data7 = new string[c]; App.data8 = new string[c]; App.data9 = new string[c];
                App.data10 = new string[c]; App.data11 = new string[c]; App.data12 = new string[c];
                App.data13 = new string[c]; App.data14 = new string[c]; App.data15 = new string[c];
                App.data16 = new string[c]; App.data17 = new string[c]; App.data18 = new string[c];
                App.data19 = new string[c]; App.data20 = new string[c]; App.data21 = new string[c];
                App.data22 = new string[c]; App.data23 = new string[c]; App.data24 = new string[c];
                App.data25 = new string[c]; App.data26 = new string[c];
                App.datasignature1 = new string[c]; App.datasignature2 = new string[c]; App.datasignature3 = new string[c];
                App.datasignature4 = new string[c]; App.datasignature5 = new string[c]; App.datasignature6 = new string[c];
                App.datasignature7 = new string[c]; App.datasignature8 = new string[c]; App.datasignature9 = new string[c];
                App.datasignature10 = new string[c]; App.datasignature11 = new string[c]; App.datasignature12 = new string[c];
                App.datasignature13 = new string[c]; App.datasignature14 = new string[c];
                App.datalast1 = new string[c]; App.datalast2 = new string[c]; App.datalast3 = new string[c];
                App.datalast4 = new string[c]; App.datalast5 = new string[c]; App.datalast6 = new string[c];
                App.datalast7 = new string[c]; App.datalast8 = new string[c]; App.datalast9 = new string[c];
                App.datalast10 = new string[c]; App.datalast11 = new string[c]; App.datalast12 = new string[c];
                App.datalast13 = new string[c]; App.datalast14 = new string[c];
                App.data_back_color = new System.Drawing.Color[c];
                App.data_Fore_color = new System.Drawing.Color[c];

                for (int i = 0; i < _allRows.Count; i++)
                {
                    App.data1[i] = _allRows[i].emp_code;
                    App.data2[i] = _allRows[i].emp_name;
                    // Amounts are printed with two decimals, while the summary cards round to
                    // whole numbers.
                    App.data3[i] = _allRows[i].basic_salary.ToString("N2");
                    App.data4[i] = _allRows[i].net_salary.ToString("N2");
                }

                App.ReportName = txtPageTitle.Text;
                // The preview is modal, so the shared App report fields stay as set here until it
                // closes.
                var pv = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pv.ApplyTheme(_isDarkMode);
                pv.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnExport_Click(object s, RoutedEventArgs e)
        {
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine("Emp Code,Employee Name,Basic Salary,Net Salary,Status");
                // Writes one line per loaded row plus a fixed English header. The amounts use the
                // default decimal format of the current culture.
                foreach (var r in _allRows) sb.AppendLine($"{r.emp_code},{r.emp_name},{r.basic_salary},{r.net_salary},{r.payment_status}");
                // The file goes to the desktop with the current date in its name, so a second
                // export on the same day overwrites the first file.
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"ApprovePayroll_{DateTime.Now:yyyyMMdd}.csv");
                File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
                UpdateStatus(_language == 0 ? "✅ تم التصدير: " + path : "✅ Exported: " + path, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Reloads using the current period and company filter.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var help = new Work_Hub.Windows.ApprovePayrollHelpWindow(_language);
            help.ApplyTheme(_isDarkMode); help.Owner = Window.GetWindow(this); help.ShowDialog();
        }
        /// <summary>
        /// Only hides the page; its loaded rows and selections are kept.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window the host closes the page; otherwise the page detaches
            // itself from a ContentControl parent, and in any other case nothing happens.
            if (Window.GetWindow(this) is desktop dsk) { dsk.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so the status bar text and indicator are still updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Replaces the named brushes in this page's resources for the chosen mode and stores the
        /// mode, which the print preview and help window use later.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#14532D");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            // The filter card is set directly rather than through a resource.
            cardFilter.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Redraws the grid rows so the row and text brushes take effect on rows already shown.
            dgMain.Items.Refresh();
        }

        /// <summary>
        /// Each call creates a new brush from a hex string.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets layout direction and all fixed texts once for the chosen language. The column
        /// headers and stat labels set here also appear later in the printed report.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "اعتماد المسير"; txtPageSubtitle.Text = "اعتماد ومراجعة مسير الرواتب";
                lblPeriod.Text = "📅 الفترة:";
                lblStat0.Text = "عدد الموظفين"; lblStat1.Text = "إجمالي الأساسي";
                lblStat2.Text = "إجمالي الصافي"; lblStat3.Text = "الحالة";
                txtApproveBtn.Text = "اعتماد"; txtRejectBtn.Text = "رفض";
                txtPrintBtn.Text = "طباعة"; txtExportBtn.Text = "تصدير";
                lblGridTitle.Text = "سجلات المسير";
                colCode.Header = "كود"; colName.Header = "الموظف"; colSubsidiary.Header = "الشركة"; colBasic.Header = "الأساسي"; colNet.Header = "الصافي"; colStatus.Header = "الحالة";
                txtStatus.Text = "جاهز";
                txtHint.Text = "💡 اختر الفترة ← راجع البيانات ← اعتمد أو ارفض | الاعتماد يغيّر حالة المسير إلى 'معتمد'";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Approve Payroll"; txtPageSubtitle.Text = "Review and approve payroll";
                lblPeriod.Text = "📅 Period:";
                lblStat0.Text = "Employees"; lblStat1.Text = "Total Basic";
                lblStat2.Text = "Total Net"; lblStat3.Text = "Status";
                txtApproveBtn.Text = "Approve"; txtRejectBtn.Text = "Reject";
                txtPrintBtn.Text = "Print"; txtExportBtn.Text = "Export";
                lblGridTitle.Text = "Payroll Records";
                colCode.Header = "Code"; colName.Header = "Employee"; colSubsidiary.Header = "Company"; colBasic.Header = "Basic"; colNet.Header = "Net"; colStatus.Header = "Status";
                txtStatus.Text = "Ready";
                txtHint.Text = "💡 Select period → Review data → Approve or Reject | Approval changes run status to 'Approved'";
            }
        }
    }
}
