/*
 * Loads the selected period's payslips into an in-memory list, filters that list for the grid, and
 * runs payroll generation for the period. LoadPayrollData refills _allRows, attaches each
 * employee's active project and rebuilds the project combo. ApplyDeptFilter then narrows _allRows
 * into _filteredRows by department, company, project, the last-run employee set and search text,
 * binds the grid, and refreshes the totals through UpdateStats. BtnGenerate_Click passes several
 * guards, runs the engine off the UI thread and reloads. The SyncFullRow helpers re-read a whole
 * row and queue it with the sync service, leaving out local-only columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Controls.Primitives;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Helpers;

namespace Work_Hub.Payroll.Payroll3
{
    public partial class PayrollProcessingPage : UserControl, IThemeable
    {
        /// <summary>
        /// Rebuilds _allRows from the database for the current period, then hands off to
        /// ApplyDeptFilter; any failure in the main query is only reported in the status line.
        /// </summary>
        private void LoadPayrollData()
        {
            // With no period selected this is 0, and the early return leaves the previous period's
            // rows and grid untouched.
            int ppId = GetPeriodId();
            if (ppId == 0) return;

            try
            {
                // Language 0 reads the *_ar name and aname department columns, any other value the
                // English ones; a null English employee name falls back to full_name_ar.
                string nameField = _language == 0 ? "e.full_name_ar" : "e.full_name_en";
                string deptField = _language == 0 ? "d.aname" : "d.ename";

                // The inner ROW_NUMBER keeps one payslip per employee and subsidiary, the highest
                // payslip_code and then Id. For example, two payslips for one employee with codes
                // 3 and 7 leave only code 7 at rn = 1. A null and an empty subsidiary fall into
                // the same group. With _hasSub the company comes from PsSub and is named from
                // subsidiaries; otherwise it is NULL and empty. INNER JOIN drops payslips whose
                // emp_id has no employees row.
                string sql = $@"
                    SELECT ps.Id, ps.emp_id, ps.pay_period_id, e.emp_code,
                        ISNULL({nameField}, ISNULL(e.full_name_ar,'')) AS emp_name,
                        ISNULL(e.dept_id,0) AS dept_id,
                        ISNULL({deptField}, '') AS dept_name,
                        ISNULL(ps.basic_salary,0) AS basic_salary,
                        ISNULL(ps.total_allowances,0) AS total_allowances,
                        ISNULL(ps.total_earnings,0) AS total_earnings,
                        ISNULL(ps.overtime_hours,0) AS overtime_hours,
                        ISNULL(ps.overtime_amount,0) AS overtime_amount,
                        ISNULL(ps.bonus_amount,0) AS bonus_amount,
                        ISNULL(ps.total_deductions,0) AS total_deductions,
                        ISNULL(ps.loan_deduction,0) AS loan_deduction,
                        ISNULL(ps.advance_deduction,0) AS advance_deduction,
                        ISNULL(ps.penalty_deduction,0) AS penalty_deduction,
                        ISNULL(ps.absence_deduction,0) AS absence_deduction,
                        ISNULL(ps.net_salary,0) AS net_salary,
                        ISNULL(ps.working_days,0) AS working_days,
                        ISNULL(ps.actual_working_days,0) AS actual_working_days,
                        ISNULL(ps.absent_days,0) AS absent_days,
                        ISNULL(ps.leave_days,0) AS leave_days,
                        ISNULL(ps.leave_settle_days,0) AS leave_settle_days,
                        ISNULL(ps.leave_settle_amount,0) AS leave_settle_amount 
                        {(_hasSub ? $", {PsSub}  AS subsidiary_id, ISNULL(sub.{(_language == 0 ? "aname" : "ename")}, ISNULL(sub.aname, '')) AS subsidiary_name" : ", NULL AS subsidiary_id, '' AS subsidiary_name")}
                    -- 🔴 #71: كشف واحد لكل موظف (الأحدث) ولو تسرّبت كشوف تشغيل سابق من السحب
                    FROM (SELECT p.*, ROW_NUMBER() OVER (PARTITION BY p.emp_id, ISNULL(CONVERT(NVARCHAR(50), p.subsidiary_id), N'') ORDER BY p.payslip_code DESC, p.Id DESC) AS rn
                            FROM payslips p
                           WHERE p.pay_period_id = {ppId} AND ISNULL(p.is_deleted, 0) = 0) ps
                    INNER JOIN employees e ON ps.emp_id = e.emp_code
                    LEFT JOIN departments d ON e.dept_id = d.code
                    {(_hasSub ? $"LEFT JOIN subsidiaries sub ON CONVERT(NVARCHAR(50), sub.code) = COALESCE(NULLIF(CONVERT(NVARCHAR(50), ps.subsidiary_id), N''), CONVERT(NVARCHAR(50), e.subsidiary_id))" : "")}
                    WHERE ps.pay_period_id={ppId} AND ps.rn = 1
                    ORDER BY e.emp_code";

                    // The list is cleared only after the query returns, so a query that throws
                    // keeps the old rows on screen.
                    DataTable dt = DatabaseHelper.ExecuteQuery(sql);
                    _allRows.Clear();
                
                foreach (DataRow dr in dt.Rows)
                {
                    // استخراج basic_salary من قاعدة البيانات فقط — بدون أي حساب أو تخمين
                    decimal baseSalary = dr["basic_salary"] != DBNull.Value ? Convert.ToDecimal(dr["basic_salary"]) : 0;
                    decimal allowances = dr["total_allowances"] != DBNull.Value ? Convert.ToDecimal(dr["total_allowances"]) : 0;
                    decimal bonus = dr["bonus_amount"] != DBNull.Value ? Convert.ToDecimal(dr["bonus_amount"]) : 0;
                    decimal overtimeAmt = dr["overtime_amount"] != DBNull.Value ? Convert.ToDecimal(dr["overtime_amount"]) : 0;
                    
                    decimal storedGross = dr["total_earnings"] != DBNull.Value ? Convert.ToDecimal(dr["total_earnings"]) : 0;
                    // Gross fallback. Example: stored total_earnings 0, basic 5000, allowances
                    // 1000, bonus 200, overtime 300 gives 6500; a stored value of 6800 wins
                    // instead. A zero or negative stored value always falls back to the sum.
                    decimal calculatedGross = baseSalary + allowances + bonus + overtimeAmt;
                    
                    // نستخدم القيمة المحفوظة لو أكبر من صفر، وإلا نستخدم المحسوبة
                    decimal grossSalary = storedGross > 0 ? storedGross : calculatedGross;
                    
                    // Deductions and net_salary are taken as stored and are not recomputed from
                    // the gross chosen above; text fields are trimmed so later string matches are
                    // exact.
                    _allRows.Add(new PayrollRow
                    {
                        Id = Convert.ToInt32(dr["Id"]),
                        emp_id = (dr["emp_id"]?.ToString() ?? "").Trim(),
                        pay_period_id = ppId,
                        dept_id = dr["dept_id"] != DBNull.Value ? Convert.ToInt32(dr["dept_id"]) : 0,
                        emp_code = (dr["emp_code"]?.ToString() ?? "").Trim(),
                        emp_name = (dr["emp_name"]?.ToString() ?? "").Trim(),
                        dept_name = (dr["dept_name"]?.ToString() ?? "").Trim(),
                        basic_salary = baseSalary,
                        total_allowances = allowances,
                        overtime_hours = dr["overtime_hours"] != DBNull.Value ? Convert.ToDecimal(dr["overtime_hours"]) : 0,
                        overtime_amount = overtimeAmt,
                        bonus_amount = bonus,
                        gross_salary = grossSalary,
                        total_deductions = dr["total_deductions"] != DBNull.Value ? Convert.ToDecimal(dr["total_deductions"]) : 0,
                        loan_deduction = dr["loan_deduction"] != DBNull.Value ? Convert.ToDecimal(dr["loan_deduction"]) : 0,
                        advance_deduction = dr["advance_deduction"] != DBNull.Value ? Convert.ToDecimal(dr["advance_deduction"]) : 0,
                        penalty_deduction = dr["penalty_deduction"] != DBNull.Value ? Convert.ToDecimal(dr["penalty_deduction"]) : 0,
                        absence_deduction = dr["absence_deduction"] != DBNull.Value ? Convert.ToDecimal(dr["absence_deduction"]) : 0,
                        net_salary = dr["net_salary"] != DBNull.Value ? Convert.ToDecimal(dr["net_salary"]) : 0,
                        working_days = dr["working_days"] != DBNull.Value ? Convert.ToInt32(dr["working_days"]) : 0,
                        actual_working_days = dr["actual_working_days"] != DBNull.Value ? Convert.ToInt32(dr["actual_working_days"]) : 0,
                        absent_days = dr["absent_days"] != DBNull.Value ? Convert.ToInt32(dr["absent_days"]) : 0,
                        leave_days = dr["leave_days"] != DBNull.Value ? Convert.ToDecimal(dr["leave_days"]) : 0,
                        leave_settle_days = dt.Columns.Contains("leave_settle_days") && dr["leave_settle_days"] != DBNull.Value ? Convert.ToInt32(dr["leave_settle_days"]) : 0,
                        leave_settle_amount = dt.Columns.Contains("leave_settle_amount") && dr["leave_settle_amount"] != DBNull.Value ? Convert.ToDecimal(dr["leave_settle_amount"]) : 0,
                        subsidiary_id = dt.Columns.Contains("subsidiary_id") ? dr["subsidiary_id"]?.ToString() ?? "" : "",
                        subsidiary_name = dt.Columns.Contains("subsidiary_name") ? dr["subsidiary_name"]?.ToString() ?? "" : ""
                    });
                }

                // Project lookup is in its own try so a failure here still shows the payslips; the
                // catch only releases the filter suspension.
                try
                {
                    string projNameField = _language == 0 ? "aname" : "ename";
                    // Active, non-deleted assignments sorted newest start_date first; the project
                    // name falls back to aname when the language column is null or empty.
                    var pt = DatabaseHelper.ExecuteQuery($@"SELECT pa.emp_code, CONVERT(NVARCHAR(50), pa.project_code) AS pc, ISNULL(NULLIF(p.{projNameField}, N''), ISNULL(p.aname, N'')) AS pn
                        FROM project_manpower_assign pa LEFT JOIN projects p ON p.code = pa.project_code
                        WHERE pa.status = N'Active' AND ISNULL(pa.is_deleted, 0) = 0 ORDER BY pa.start_date DESC");
                    var empProj = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    var projName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (DataRow r in pt.Rows)
                    {
                        string ec = (r["emp_code"]?.ToString() ?? "").Trim(), pc = (r["pc"]?.ToString() ?? "").Trim();
                        if (ec.Length == 0 || pc.Length == 0) continue;
                        // First write wins, so each employee keeps the assignment with the latest
                        // start_date. Example: rows for one employee with projects P2 (March) then
                        // P1 (January) map it to P2.
                        if (!empProj.ContainsKey(ec)) empProj[ec] = pc;
                        // Names are keyed by project code and the last row read wins.
                        projName[pc] = (r["pn"]?.ToString() ?? "").Trim();
                    }
                    // Matched on the payslip's emp_id; employees with no active assignment get an
                    // empty project code.
                    foreach (var pr in _allRows)
                        pr.project_code = empProj.TryGetValue(pr.emp_id, out var c) ? c : "";

                    // A pending project set elsewhere takes precedence over the current combo
                    // choice and is used only once.
                    string prevProj = _pendingProject ?? (cmbPayProject.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
                    _pendingProject = null;
                    // Suspends the project and search handlers so that clearing and refilling the
                    // combo does not wipe _onlyEmps or filter a half-built list.
                    _suspendPayFilter = true;
                    cmbPayProject.Items.Clear();
                    cmbPayProject.Items.Add(new ComboBoxItem { Content = _language == 0 ? "كل المشاريع" : "All projects", Tag = "" });
                    // One item per distinct non-empty project code (case-insensitive), sorted,
                    // labelled "code — name".
                    foreach (var code in _allRows.Select(r => r.project_code).Where(c => !string.IsNullOrEmpty(c)).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(c => c))
                        cmbPayProject.Items.Add(new ComboBoxItem { Content = code + " — " + (projName.TryGetValue(code, out var pp) ? pp : ""), Tag = code });
                    // If the earlier project is no longer present, index 0 ("all projects") is
                    // selected.
                    int matchIdx = 0;
                    for (int ai = 0; ai < cmbPayProject.Items.Count; ai++)
                        if ((cmbPayProject.Items[ai] as ComboBoxItem)?.Tag?.ToString() == prevProj) { matchIdx = ai; break; }
                    cmbPayProject.SelectedIndex = matchIdx;
                    _suspendPayFilter = false;
                }
                catch { _suspendPayFilter = false; }
                // Filtering runs once here with the final project selection, after the suspension
                // has been lifted.
                ApplyDeptFilter();
                // ApplyDeptFilter returns early when the page is not loaded, so the totals are
                // taken straight from _allRows in that case.
                if (!_loaded) UpdateStats();

                UpdateStatus(_language == 0
                    ? $"تم تحميل {_allRows.Count} سجل"
                    : $"Loaded {_allRows.Count} records", true);
            }
            catch (Exception ex)
            {
                // Only the message is shown; the grid keeps whatever it held before.
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Builds _filteredRows by applying department, company, project, last-run set and search
        /// in turn, each narrowing the previous result.
        /// </summary>
        private void ApplyDeptFilter()
        {
            // Combo events fired while the constructor fills the filters do nothing until _loaded
            // is set.
            if (!_loaded) return;

            int deptId = 0;
            // No selection or a tag that doesn't parse as an int leaves deptId at 0, which means
            // every department.
            if (cmbDepartment.SelectedItem is ComboBoxItem item && int.TryParse(item.Tag?.ToString(), out int d))
                deptId = d;

            _filteredRows = deptId > 0
                ? _allRows.Where(r => r.dept_id == deptId).ToList()
                : _allRows.ToList();

            // فلتر الكيان من dropdown filter bar
            if (!string.IsNullOrEmpty(_filterSubsidiaryId))
            {
                // Exact ordinal comparison against the company id from the company combo.
                _filteredRows = _filteredRows.Where(r => r.subsidiary_id == _filterSubsidiaryId).ToList();
            }

            // An empty tag (the "all projects" item) skips the project filter.
            string proj = (cmbPayProject.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            if (proj.Length > 0)
                _filteredRows = _filteredRows.Where(r => string.Equals(r.project_code, proj, StringComparison.OrdinalIgnoreCase)).ToList();
            // When set, only employees of the last run are kept; null means no restriction.
            if (_onlyEmps != null)
                _filteredRows = _filteredRows.Where(r => _onlyEmps.Contains(r.emp_id)).ToList();

            string q = (txtPaySearch.Text ?? "").Trim();
            // Case-insensitive substring match on emp_id, name or the cached employee number.
            if (q.Length > 0)
                _filteredRows = _filteredRows.Where(r => r.emp_id.Contains(q, StringComparison.OrdinalIgnoreCase) || r.emp_name.Contains(q, StringComparison.OrdinalIgnoreCase) || EmployeeNoCache.Get(r.emp_id).Contains(q, StringComparison.OrdinalIgnoreCase)).ToList();
            // A new list is bound each time, so the grid rebinds instead of updating in place.
            dgMain.ItemsSource = _filteredRows;
            // The leave-settlement column shows only while some visible row has settlement days.
            colLeaveSettle.Visibility = _filteredRows.Any(r => r.leave_settle_days > 0) ? Visibility.Visible : Visibility.Collapsed;
            UpdateStats();
            // The suffix tells the user the list is restricted to the last run's employees.
            txtRecordsCount.Text = (_language == 0 ? $"{_filteredRows.Count} سجل" : $"{_filteredRows.Count} records")
                + (_onlyEmps != null ? (_language == 0 ? " · الموظفون المحدَّدون فى آخر تشغيل" : " · employees of the last run") : "");
        }

        /// <summary>
        /// Totals follow the filtered list once loaded; txtTotalCount always shows the unfiltered
        /// count.
        /// </summary>
        private void UpdateStats()
        {
            var src = _loaded ? _filteredRows : _allRows;
            
            txtStatEmp.Text = src.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            // N0 rounds to whole units with group separators in the current culture.
            txtStatBasic.Text = src.Sum(r => r.basic_salary).ToString("N0");
            txtStatAllow.Text = src.Sum(r => r.total_allowances).ToString("N0");
            txtStatDeduct.Text = src.Sum(r => r.total_deductions).ToString("N0");
            // Loans and advances are shown as one combined figure.
            txtStatLoans.Text = src.Sum(r => r.loan_deduction + r.advance_deduction).ToString("N0");
            txtStatNet.Text = src.Sum(r => r.net_salary).ToString("N0");
        }

        private void TxtPaySearch_Changed(object s, TextChangedEventArgs e)
        {
            txtPaySearchHint.Visibility = string.IsNullOrEmpty(txtPaySearch.Text) ? Visibility.Visible : Visibility.Collapsed;
            // Typing drops the last-run restriction before filtering, unless the combos are being
            // rebuilt.
            if (!_suspendPayFilter) { _onlyEmps = null; ApplyDeptFilter(); }
        }

        /// <summary>
        /// Same rule as the search box: a user choice clears _onlyEmps, a rebuild does not.
        /// </summary>
        private void CmbPayProject_Changed(object s, SelectionChangedEventArgs e) { if (!_suspendPayFilter) { _onlyEmps = null; ApplyDeptFilter(); } }

        /// <summary>
        /// Guards run in order: screen permission, fresh attendance, branch lock, user
        /// confirmation, then the month-closed and month-aligned checks; any failure returns before
        /// anything is cleared.
        /// </summary>
        private async void BtnGenerate_Click(object s, RoutedEventArgs e)
        {
            // لو موقوف بصلاحيات صفحة الصرف — الأزرار محجوبة بالـtag وده حماية إضافية
            if (!Services.PermissionGate.CanEditScreen("payroll", "ProcessPayrollForm")) return;
            // Generation is refused while the period's attendance has not been brought up to date.
            if (!await Payroll3Page._attendanceGate.EnsureFreshAsync(this, _syncService))
            {
                MessageBox.Show(_language == 0
                    ? "سحب الحضور للفترة ده لم يتم — رحّل بصمات الكارت الأول، مينفعش نجري كشوفات بحضور ناقص."
                    : "جلب الحضور لهذه الفترة لم يتم — رحّل بصمات الكارت أولاً، لا يمكن تشغيل الكشوف بحضور ناقص.",
                    AppBrand.Name, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // A locked branch that is project-scoped cannot run a full period.
            if (PayrollScope.IsSubLockedProjectScoped())
            {
                MessageBox.Show(PayrollScope.Ar
                    ? "ارفع قفل الفرع من الشريط (🔓) — في الفرع المقفول الحركة بتبقى على المشروع أو الموظف من شاشة كشف الموازنة"
                    : "ارفع قفل الفرع من الشريط (🔓) — في الفرع المقفول الحركة بتبقى على المشروع أو الموظف من شاشة كشف الموازنة",
                    AppBrand.Name, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            bool run = _language == 0
                ? MessageBox.Show("سيتم مسح الكشوف الحالية لهذه الفترة وإعادة حسابها من الحضور الفعلي.\nهل تريد المتابعة؟", AppBrand.Name, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK
                : MessageBox.Show("The current payslips for this period will be cleared and recomputed from actual attendance.\nContinue?", AppBrand.Name, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
            if (!run) return;
            // Each run guard handles its own message and returns false to stop.
            if (!await Payroll3Page._runGuard.EnsureMonthClosedAsync()) return;
            if (!await Payroll3Page._runGuard.EnsureMonthAlignedAsync()) return;
            (s as Button).IsEnabled = false;
            // The button is disabled just before this block and re-enabled in finally, even when
            // the engine throws.
            try
            {
                // تشغيل الحسبة في الخيط الخلفي حتى لا تتجمد الشاشة
                var ppId = GetPeriodId();
                // ppId is read on the UI thread first, because GetPeriodId reads the period combo,
                // which the background task must not touch.
                await System.Threading.Tasks.Task.Run(() => PayrollEngine.Run(ppId));

                // إعادة ربط السجلات للعرض
                LoadPayrollData();

                string msg = _language == 0 ? "تم توليد الرواتب بنجاح" : "Payroll processed successfully";
                UpdateStatus(msg, true);
                // Auto-sync reads the period again and runs only after a successful run.
                if (chkAutoSync.IsChecked == true) await Payroll3Page.SyncPeriodCodeAsync(GetPeriodId(), _syncService);
                MessageBox.Show(msg, AppBrand.Name, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // The status line gets the prefixed error and the dialog the raw message.
                UpdateStatus(($"{(_language == 0 ? "خطأ" : "Error")}: {ex.Message}"), false);
                MessageBox.Show(ex.Message, AppBrand.Name, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally { (s as Button).IsEnabled = true; }
        }

        // إعادة جلب الصف المحدّث من DB ومزامنته — يضمن أن أي عمود جديد (زي labour_to_project) يتزامن تلقائياً
        private void SyncFullRow(string tableName, string keyColumn, string keyValue, int syncId = 0)
        {
            // Without a sync service nothing is queued.
            if (_syncService == null) return;
            try
            {
                // Single quotes are doubled so the key fits inside the N'...' literal below.
                string safeKey = keyValue.Replace("'", "''");
                DataTable row = DatabaseHelper.ExecuteQuery($"SELECT * FROM {tableName} WHERE {keyColumn} = N'{safeKey}'");
                // A missing row means nothing is tracked.
                if (row == null || row.Rows.Count == 0) return;

                var data = new Dictionary<string, object>();
                var dr = row.Rows[0];
                foreach (DataColumn col in row.Columns)
                {
                    // Local-only columns are skipped, and DBNull becomes null in the payload.
                    if (!_localOnlyColumns.Contains(col.ColumnName))
                        data[col.ColumnName] = dr[col] == DBNull.Value ? (object)null : dr[col];
                }
                // The key dictionary carries the original value, not the escaped one.
                var keys = new Dictionary<string, object> { { keyColumn, keyValue } };
                // Any error is swallowed, so a sync problem never interrupts the caller's save.
                _syncService.TrackUpdate(tableName, syncId, keys, data);
            }
            catch { }
        }

        // نسخة int للسجلات اللي الـ PK فيها رقمي
        private void SyncFullRowInt(string tableName, string keyColumn, int keyValue, int syncId = 0)
        {
            // Same early exit as SyncFullRow when sync is unavailable.
            if (_syncService == null) return;
            try
            {
                // The int key is written into the SQL directly, without quotes.
                DataTable row = DatabaseHelper.ExecuteQuery($"SELECT * FROM {tableName} WHERE {keyColumn} = {keyValue}");
                if (row == null || row.Rows.Count == 0) return;

                var data = new Dictionary<string, object>();
                var dr = row.Rows[0];
                foreach (DataColumn col in row.Columns)
                {
                    if (!_localOnlyColumns.Contains(col.ColumnName))
                        data[col.ColumnName] = dr[col] == DBNull.Value ? (object)null : dr[col];
                }
                // The key stays an int in the tracked key set.
                var keys = new Dictionary<string, object> { { keyColumn, keyValue } };
                _syncService.TrackUpdate(tableName, syncId, keys, data);
            }
            catch { }
        }

        /// <summary>
        /// سلفة مفتوحة في الفترة — المعتمدة بدون تاريخ طلب أو بتاريخ طلب داخل الفترة، ولها متبقٍ أكبر من صفر.
        /// </summary>
        internal static string AdvanceOpenWhere(string dateTo)
            => "status=N'Approved' AND (request_date IS NULL OR request_date <= '" + dateTo + "') AND ISNULL(remaining_amount, amount) > 0";
    }
}
