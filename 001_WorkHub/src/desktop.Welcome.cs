/*
 * Drives the home view of the shared window: returning to Home, filling the dashboard cards, and
 * applying the Arabic or English interface. GoToWelcome leaves any open tabs alive, hides the page
 * host and calls LoadDashboardData, which fills every stat card. LoadDashboardData first builds
 * the task list through LoadMyTasks, which uses TaskTarget to map each request category to a form
 * to open. It then runs a chain of count queries that write straight into the labels.
 * ApplyLanguage rewrites the static captions and ends by reloading the dashboard, so count texts
 * that carry words are rebuilt in the new language. App.Language (0 means Arabic text) and
 * App.CompanyId are read throughout; _totalPayroll and _payrollRevealed are state shared with
 * UpdatePayrollDisplay.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub
{
    public partial class desktop : Window
    {
/* ─── Home: multi-tab management (all share one window) ──────────────── */
        private void GoToWelcome()
        {
            // This must run before _activeTab is cleared below, because afterwards the page that
            // holds the grid can no longer be reached. With no active tab, null is passed.
            CommitPendingEdits(_activeTab?.Page);   // commit an unsaved grid edit before leaving a form
            // When tabs are still open, the host keeps its child content; it is only collapsed, so
            // switching back to a tab does not need to rebuild it.
            if (_tabs.Count == 0)
            {
                // No tabs — drop any leftover child window so the welcome screen is the only page.
                SetHost(pageContainer, null);
            }
            // Clearing both fields marks Home as the current view, so no form is treated as
            // focused while the dashboard is showing.
            _activeTab = null;
            _currentForm = null;                    // no tab focused now

            pageContainer.Visibility = Visibility.Collapsed;   // a child window's empty host must stay hidden while Home is shown
            ShowHomeDashboard();                    // open tabs stay open
            lblPageTitle.Text = App.Language == 0 ? "لوحة التحكم" : "Dashboard";
            lblBreadcrumb.Text = App.Language == 0 ? "الرئيسية" : "Home";
            // The counts are queried again on every return to Home, so the dashboard reflects
            // changes made in the forms.
            LoadDashboardData();
            RefreshTabStrip();
        }

        /* ─── Navbar Events ────────────────────────────────────── */


        private void NavControl_BackClicked(object? sender, EventArgs e) => GoToWelcome();

        /// <summary>"Tasks awaiting your action": pending approval steps filtered to the current user's own
        /// approval roles; an Admin account sees all. Hidden when there is nothing to act on.</summary>
        private void LoadMyTasks()
        {
            // Any exception while fetching or drawing hides the whole card in the catch below,
            // even if some rows were already added.
            try
            {
                ApprovalFlow.EnsureLeaveStarted();
                // With no employee code, the filter becomes the always-true "1=1". The check on
                // the next line lets that through only for an Admin, who then sees every pending
                // step for the company. A user with neither a code nor Admin rights gets the card
                // hidden.
                string me = ApprovalFlow.MyEmpCode(), mineSql = me.Length > 0 ? ApprovalFlow.MineSql("ri", me) : "1=1";
                bool isAdmin = ApprovalFlow.IsAdmin();
                if (me.Length == 0 && !isAdmin) { DashShow(dashCardTasks, false); return; }
                // TOP 60 caps the fetch, and the rows come oldest-first by last change (created
                // date when never modified). The deleted flag is compared as lowered text, so 1,
                // '1' and 'true' all count as deleted and NULL as not deleted.
                var rows = DatabaseHelper.ExecuteQuery($@"SELECT TOP 60 ri.request_code, ISNULL(ri.category, '') AS cat, ISNULL(ri.title, '') AS title,
                           ISNULL(ri.step_name, '') AS step, ISNULL(ri.modified_date, ri.created_date) AS since
                      FROM request_instances ri
                     WHERE ri.status = 'Pending' AND ri.company_id = {App.CompanyId}
                       AND ISNULL(LOWER(CONVERT(VARCHAR(10), ri.is_deleted)), '0') NOT IN ('1','true') AND {mineSql}
                     ORDER BY ISNULL(ri.modified_date, ri.created_date)");
                tasksContainer.Children.Clear();
                // Reaching the cap is shown as "60+". Exactly 60 rows also shows "60+", while 59
                // rows shows "59".
                txtTasksCount.Text = rows.Rows.Count >= 60 ? "60+" : rows.Rows.Count.ToString();
                lblTasksTitle.Text = App.Language == 0 ? "📋 مهام تحتاج إجراء" : "📋 Tasks awaiting your action";
                // An empty result hides the card instead of showing an empty list.
                if (rows.Rows.Count == 0) { DashShow(dashCardTasks, false); return; }
                DashShow(dashCardTasks, true);
                int shown = 0;
                foreach (DataRow row in rows.Rows)
                {
                    // The post-increment compares before adding one, so rows 0 to 7 are drawn and
                    // the ninth row breaks out. Only the eight oldest tasks appear.
                    if (shown++ >= 8) break;
                    var cat = row["cat"]?.ToString() ?? "";
                    // An unknown or empty category falls to the default arm, so the row still
                    // opens the approvals inbox.
                    var (icon, form, ar, en) = TaskTarget(cat);
                    string ago = "";
                    if (row["since"] != DBNull.Value)
                    {
                        // The age is taken as now minus the row's date. At one day or more it
                        // shows whole days, truncated. Below that it shows whole hours with a
                        // floor of 1. For example, 30 minutes shows "1 h ago", 26 hours shows "1 d
                        // ago", and a date in the future also shows 1 h.
                        var d = DateTime.Now - Convert.ToDateTime(row["since"]);
                        ago = d.TotalDays >= 1
                            ? (App.Language == 0 ? $"منذ {(int)d.TotalDays} يوم" : $"{(int)d.TotalDays} d ago")
                            : (App.Language == 0 ? $"منذ {Math.Max(1, (int)d.TotalHours)} ساعة" : $"{Math.Max(1, (int)d.TotalHours)} h ago");
                    }
                    var row2 = new Border
                    {
                        CornerRadius = new CornerRadius(8), Padding = new Thickness(10, 7, 10, 7), Margin = new Thickness(0, 0, 0, 4),
                        Background = new SolidColorBrush(Color.FromRgb(255, 247, 237)), Cursor = Cursors.Hand
                    };
                    var dp = new DockPanel();
                    // The age block is docked right and added first. DockPanel's last child fills
                    // the remaining width by default, so the title added next takes the rest and
                    // is trimmed with an ellipsis.
                    var when = new TextBlock { Text = ago, FontSize = 11, Foreground = Brushes.Gray, VerticalAlignment = VerticalAlignment.Center };
                    DockPanel.SetDock(when, Dock.Right); dp.Children.Add(when);
                    dp.Children.Add(new TextBlock
                    {
                        Text = $"{icon}  {row["title"]}" + (row["step"]?.ToString()?.Length > 0 ? $"  ·  {row["step"]}" : ""),
                        FontSize = 12.5, Foreground = new SolidColorBrush(Color.FromRgb(124, 45, 18)),
                        TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center
                    });
                    row2.Child = dp;
                    // form, ar, en and icon are declared inside the loop, so each lambda captures
                    // its own row's target rather than the last row's.
                    row2.MouseLeftButtonUp += (s, e) => OpenFormByKey(form, ar, en, icon);
                    tasksContainer.Children.Add(row2);
                }
                // The overflow link counts only fetched rows beyond the eight shown. 20 rows gives
                // "12 more", and the 60-row cap means it never says more than 52.
                if (rows.Rows.Count > 8)
                {
                    var more = new TextBlock
                    {
                        Text = App.Language == 0 ? $"… و{rows.Rows.Count - 8} مهام أخرى — صندوق الموافقات" : $"… and {rows.Rows.Count - 8} more — Approvals inbox",
                        FontSize = 12, Foreground = new SolidColorBrush(Color.FromRgb(194, 65, 12)), Cursor = Cursors.Hand,
                        Margin = new Thickness(2, 4, 0, 0), TextDecorations = TextDecorations.Underline
                    };
                    more.MouseLeftButtonUp += (s, e) => OpenFormByKey("ApprovalsInboxForm", "صندوق الموافقات", "Approvals Inbox", "✅");
                    tasksContainer.Children.Add(more);
                }
            }
            catch { DashShow(dashCardTasks, false); }
        }

        /// <summary>
        /// Maps a request category to its icon, the form key passed to OpenFormByKey, and its
        /// Arabic and English titles. Matching is exact and case-sensitive, and anything else goes
        /// to the approvals inbox.
        /// </summary>
        private static (string icon, string form, string ar, string en) TaskTarget(string category) => category switch
        {
            "Leave" => ("🌴", "PendingLeaveApprovalsForm", "الطلبات المعلقة", "Pending Approval"),
            "Overtime" => ("⏱", "OvertimeBatchesForm", "كشوف الإضافي للاعتماد", "Overtime Batches"),
            "Transfer" => ("🔁", "TransferRequestsForm", "طلبات النقل بين المشاريع", "Transfer Requests"),
            "Requisition" => ("🧑‍💼", "JobRequisitionsForm", "طلبات التوظيف", "Job Requisitions"),
            "Offer" => ("📄", "RecOfferApprovalForm", "اعتماد العروض", "Offer Approvals"),
            "Resignation" => ("✉️", "ResignationRequestsForm", "طلبات الاستقالة", "Resignation Requests"),
            "Rejoin" => ("🛬", "ReturnFromLeaveForm", "العودة من الإجازة", "Return from Leave"),
            _ => ("✅", "ApprovalsInboxForm", "صندوق الموافقات", "Approvals Inbox"),
        };

        /// <summary>
        /// Each block writes its label as soon as its query returns. An exception that escapes to
        /// the outer catch therefore skips all later blocks and leaves their previous values on
        /// screen. The blocks wrapped in their own try only lose themselves.
        /// </summary>
        private void LoadDashboardData()
        {
            // This is called outside the try and has its own catch, so a failure in the task list
            // and a failure in the stats do not stop each other.
            LoadMyTasks();
            try
            {
                var compId = App.CompanyId;
                var today = DateTime.Now;
                var todayStr = today.ToString("yyyy-MM-dd");
                // Both dates are formatted as yyyy-MM-dd text to match the CAST(... AS DATE)
                // comparisons in the SQL. monthStart is day 1 of the current month.
                var monthStart = new DateTime(today.Year, today.Month, 1).ToString("yyyy-MM-dd");

                // ── Total employees (Active status; the is_active flag is synced first) ──
                var empDt = DatabaseHelper.ExecuteQuery("UPDATE employees SET is_active = 1 WHERE  emp_status = N'Active' AND is_active <> 1 " +
                    "SELECT COUNT(*) as cnt FROM employees WHERE  is_active=1 AND emp_status=N'Active'");
                // Every single-count block follows this pattern: an empty result table yields 0
                // rather than an index error.
                int totalEmployees = empDt.Rows.Count > 0 ? Convert.ToInt32(empDt.Rows[0]["cnt"]) : 0;
                // The employee count goes into lblTotalSales, and the same number is the
                // denominator for the rates and the PRO tiles below.
                lblTotalSales.Text = totalEmployees.ToString();
                lblActiveCount.Text = App.Language == 0 ? $"{totalEmployees} نشط" : $"{totalEmployees} active";

                // ── Present today (check_in time recorded OR a present-type status) ──
                var attDt = DatabaseHelper.ExecuteQuery("SELECT COUNT(DISTINCT emp_id) as cnt FROM daily_attendance WHERE  CAST(attendance_date AS DATE)='" + todayStr + "' AND (check_in IS NOT NULL OR status IN (N'Present', N'Late', N'EarlyLeave'))");
                int presentToday = attDt.Rows.Count > 0 ? Convert.ToInt32(attDt.Rows[0]["cnt"]) : 0;
                lblTotalPurchases.Text = presentToday.ToString();
                // Dividing by zero employees is avoided by showing 0. F0 rounds, so 45 of 60 gives
                // "75%" and 2 of 3 gives "67%".
                double attRate = totalEmployees > 0 ? (double)presentToday / totalEmployees * 100 : 0;
                lblAttendanceRate.Text = $"{attRate:F0}%";

                // ── On leave today ──
                var leaveDt = DatabaseHelper.ExecuteQuery("SELECT COUNT(DISTINCT lr.emp_id) as cnt FROM leave_requests lr JOIN employees e ON e.emp_code = lr.emp_id AND ISNULL(e.is_active, 1) = 1 WHERE lr.status=N'Approved' AND lr.actual_return_date IS NULL AND CAST(lr.start_date AS DATE) <= '" + todayStr + "'");
                // Counting distinct employees means overlapping approved requests count once. An
                // open approved leave whose start is on or before today counts. Employees whose
                // is_active is NULL are treated as active.
                int onLeave = leaveDt.Rows.Count > 0 ? Convert.ToInt32(leaveDt.Rows[0]["cnt"]) : 0;
                lblTotalItems.Text = onLeave.ToString();

                // ── Pending leave requests ──
                var pendingDt = DatabaseHelper.ExecuteQuery("SELECT COUNT(*) as cnt FROM leave_requests WHERE status=N'Pending'");
                int pendingLeave = pendingDt.Rows.Count > 0 ? Convert.ToInt32(pendingDt.Rows[0]["cnt"]) : 0;
                lblPendingLeave.Text = pendingLeave.ToString();

                // ── Absent today (active, not present and not on open leave) ──
                int absent = DatabaseHelper.ExecuteScalar<int>("SELECT COUNT(*) FROM employees e WHERE ISNULL(e.is_active, 1) = 1 AND e.emp_status = N'Active' AND NOT EXISTS (SELECT 1 FROM daily_attendance da WHERE da.emp_id = e.emp_code AND CAST(da.attendance_date AS DATE) = '" + todayStr + "' AND (da.check_in IS NOT NULL OR da.status IN (N'Present', N'Late', N'EarlyLeave'))) AND NOT EXISTS (SELECT 1 FROM leave_requests lr WHERE " + DashLeaveOpen("lr") + ")");
                lblAbsent.Text = absent.ToString();
                // Uses the same zero guard and rounding as the attendance rate, against the same
                // total.
                double absRate = totalEmployees > 0 ? (double)absent / totalEmployees * 100 : 0;
                lblAbsentRate.Text = $"{absRate:F0}%";

                // ── Late today ──
                var lateDt = DatabaseHelper.ExecuteQuery("SELECT COUNT(DISTINCT emp_id) as cnt FROM daily_attendance WHERE  CAST(attendance_date AS DATE)='" + todayStr + "' AND late_minutes > 0");
                int lateToday = lateDt.Rows.Count > 0 ? Convert.ToInt32(lateDt.Rows[0]["cnt"]) : 0;
                lblLateToday.Text = lateToday.ToString();

                // ── Active departments ──
                var deptDt = DatabaseHelper.ExecuteQuery("SELECT COUNT(*) as cnt FROM departments WHERE is_active=1");
                int depts = deptDt.Rows.Count > 0 ? Convert.ToInt32(deptDt.Rows[0]["cnt"]) : 0;
                lblDepartments.Text = depts.ToString();

                // ── New hires this month ──
                var newDt = DatabaseHelper.ExecuteQuery("SELECT COUNT(*) as cnt FROM employees WHERE is_active=1 AND CAST(hire_date AS DATE) >= '" + monthStart + "'");
                int newHires = newDt.Rows.Count > 0 ? Convert.ToInt32(newDt.Rows[0]["cnt"]) : 0;
                lblNewHires.Text = newHires.ToString();

                // ── Contracts Expiring Soon (employee docs) ──
                int contractsExpiring = DocumentExpiryService.CountExpiringByKind("employee"); // employee docs only, not company
                lblExpiringContracts.Text = contractsExpiring.ToString();

                // ── Expiring employee docs broken down per type (0 intentionally shown) ──
                try
                {
                    // Any exception while reading or formatting these counts only collapses the
                    // breakdown line; the total tile above is already set.
                    var typeCounts = DocumentExpiryService.CountEmployeeExpiringByType();
                    bool isAr = App.Language == 0;
                    var segs = new List<string>
                    {
                        $"{(isAr ? "إقامة" : "QID")} {typeCounts["QID"]}",
                        $"{(isAr ? "جواز" : "PP")} {typeCounts["Passport"]}",
                        $"{(isAr ? "صحية" : "HC")} {typeCounts["HealthCard"]}",
                    };
                    // QID, PP and HC always appear, even at 0, while Other is added only when
                    // non-zero. QID 2, PP 0, HC 1 and Other 0 gives "QID 2 · PP 0 · HC 1".
                    if (typeCounts["Other"] > 0) segs.Add($"{(isAr ? "أخرى" : "Other")} {typeCounts["Other"]}");
                    lblEmpDocsByType.Text = string.Join(" · ", segs);
                    // Visibility follows the total from CountExpiringByKind, not the sum of these
                    // segments.
                    lblEmpDocsByType.Visibility = contractsExpiring > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
                catch { lblEmpDocsByType.Visibility = Visibility.Collapsed; }

                // ── Company Docs Expiring (company docs only) ──
                int companyDocsExpiring = DocumentExpiryService.CountExpiringByKind("company");
                lblCompanyDocsExpiring.Text = companyDocsExpiring.ToString();

                // ── PRO stat tiles ──
                try
                {
                    DataTable proStats;
                    // Leave out employees who are on leave; fall back to the plain count if that query fails.
                    try { proStats = DatabaseHelper.ExecuteQuery(ProStatsSql(" AND onlv.emp_id IS NULL AND ISNULL(e.emp_status, N'') <> N'OnLeave'")); }
                    catch { proStats = DatabaseHelper.ExecuteQuery(ProStatsSql("")); }
                    if (proStats.Rows.Count > 0)
                    {
                        var r = proStats.Rows[0];
                        // Each tile reads one column through Val and pairs it with totalEmployees
                        // through JoinCounts.
                        lblExitPermit.Text = JoinCounts(Val(r, "exit_cnt"), totalEmployees);
                        lblPassportReceived.Text = JoinCounts(Val(r, "passport_cnt"), totalEmployees);
                        lblPassportEmployee.Text = JoinCounts(Val(r, "passport_emp_cnt"), totalEmployees);
                        lblStampHolder.Text = JoinCounts(Val(r, "stamp_cnt"), totalEmployees);
                        lblReceiptBook.Text = JoinCounts(Val(r, "receipt_cnt"), totalEmployees);
                        lblNeedsAction.Text = JoinCounts(Val(r, "needs_action_cnt"), totalEmployees);
                    }
                }
                catch { /* leave the tiles as they are */ }

                // Live "exit permit is missing" count.
                try { lblExitCoverage.Text = Work_Hub.Windows.ExitPermitCoverageWindow.CountOverLimit().ToString(); } catch { }

                // ── Total Monthly Payroll ──
                try
                {
                    // Sums basic salary plus allowances per active employee. Allowances count only
                    // when active (NULL counts as active), not deleted, and not of type id 1. For
                    // example, basic 3000 plus allowances of 500 and 200 gives 3700 for that
                    // employee.
                    _totalPayroll = DatabaseHelper.ExecuteScalar<decimal>(@"
                        SELECT ISNULL(SUM(ISNULL(e.basic_salary,0) + ISNULL(alw.t,0)),0)
                        FROM employees e
                        LEFT JOIN (SELECT emp_id, SUM(ISNULL(amount,0)) AS t FROM employee_allowances
                                   WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND ISNULL(allowance_type_id,0)<>1
                                   GROUP BY emp_id) alw ON alw.emp_id = e.emp_code
                        WHERE ISNULL(e.is_active,1)=1");
                }
                catch { _totalPayroll = 0; }
                // Every reload masks the amount again, including a refresh or a language change.
                // UpdatePayrollDisplay then draws from _totalPayroll and this flag.
                _payrollRevealed = false;
                UpdatePayrollDisplay();

                // ── Attendance integrity (punched days that were manually edited) — best-effort ──
                if (DashAllowed("AttendanceIntegrityForm"))
                {
                    // The ellipsis stays as a placeholder until the background counts arrive.
                    lblAttIntegrity.Text = "…";
                    // The two counts run on a pool thread so the UI does not wait. The labels are
                    // touched only through Dispatcher.BeginInvoke, because WPF controls belong to
                    // the UI thread. An exception thrown inside the task is not caught by the
                    // surrounding try.
                    Task.Run(() =>
                    {
                        int open = AttendanceIntegrity.CountOpen();
                        int pend = AttendanceSheetBatches.CountPending();
                        Dispatcher.BeginInvoke(() =>
                        {
                            lblAttIntegrity.Text = open.ToString();
                            lblAttIntegrityPending.Text = App.Language == 0 ? $"📨 {pend} كشف بانتظار الاعتماد" : $"📨 {pend} sheet(s) awaiting approval";
                            // The pending-sheets line is shown only when at least one sheet is
                            // waiting.
                            lblAttIntegrityPending.Visibility = pend > 0 ? Visibility.Visible : Visibility.Collapsed;
                        });
                    });
                }
                // ── Mobile app activation (report card) — best-effort ──
                if (DashAllowed("AppActivationReportForm")) LoadAppActCardAsync();
                // Each card loads only when DashAllowed passes for its form key, so a card without
                // access is never queried.
                if (DashAllowed("ProFollowUpForm")) LoadProCard();
            }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"Dashboard load error: {ex.Message}"); }
        }

        /// <summary>Sets the text of a TextBlock named in a button's template, applying the template first
        /// so the named part exists.</summary>
        private static void SetTemplateText(Button? btn, string templatePartName, string text)
        {
            // A null button is ignored, so callers can pass named parts without checking them
            // first.
            if (btn == null) return;
            try
            {
                // Template parts are created only once the template is applied, for example before
                // the button has loaded. Without this call FindName can return nothing. A part
                // that is not a TextBlock is left alone.
                btn.ApplyTemplate();
                if (btn.Template?.FindName(templatePartName, btn) is System.Windows.Controls.TextBlock tb) tb.Text = text;
            }
            catch { /* best-effort */ }
        }

        /* ─── Language ─────────────────────────────────────── */

        private void ApplyLanguage()
        {
            // Right-to-left for Arabic mirrors the whole window layout; any other language value
            // uses left-to-right.
            FlowDirection = App.Language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // Welcome screen (localized via App.Language)
            lblWelcomeTitle.Text = App.Language == 0 ? "مرحباً بك في ورك هب" : "Welcome to Work Hub";
            lblWelcomeSubtitle.Text = App.Language == 0 ? "نظام إدارة الموارد البشرية" : "Human Resources Management System";

            // The dashboard view toggle and the dashboard panel follow the app language too.
            try { UpdateDashSwitchText(); if (_proDash != null) _proDash.ReloadAsync(); } catch { }

            // Page title only while a home view (welcome or dashboard) is showing.
            if (welcomeScreen.Visibility == Visibility.Visible || _proDash?.Visibility == Visibility.Visible)
            {
                lblPageTitle.Text = App.Language == 0 ? "لوحة التحكم" : "Dashboard";
                lblBreadcrumb.Text = App.Language == 0 ? "الرئيسية" : "Home";
            }
            // System name
            navControl.Title = App.Language == 0 ? "ورك هب" : "Work Hub";
            UpdateTaskbarPinToolTip();
            btnHome.ToolTip = App.Language == 0 ? "الرئيسية" : "Home";
            btnWhatsNew.ToolTip = App.Language == 0 ? "ما الجديد" : "What's New";
            btnAsk.ToolTip = App.Language == 0 ? "اسألنا" : "Ask us";
            btnAskProgrammer.ToolTip = App.Language == 0 ? "طلب تعديل / سؤال" : "Change request / question";
            btnMyRequests.ToolTip = App.Language == 0 ? "طلباتي" : "My requests";
            btnFeedback.ToolTip = App.Language == 0 ? "الإبلاغ عن مشكلة (Ctrl+F12)" : "Report a problem (Ctrl+F12)";

            // ── Dashboard stat labels ──
            if (App.Language == 0)
            {
                // lblActiveCount gets a plain caption here. LoadDashboardData at the end replaces
                // it with the count plus the word, so it must stay after this block.
                lblStatEmployees.Text = "إجمالي الموظفين"; lblActiveCount.Text = "نشط";
                lblStatPresent.Text = "الحاضرين اليوم"; lblAttRateLabel.Text = " نسبة الحضور";
                lblStatLeave.Text = "في إجازة"; lblPendLeaveLabel.Text = " طلبات معلقة";
                lblStatAbsent.Text = "الغائبين"; lblAbsRateLabel.Text = " من الإجمالي";
                lblStatLate.Text = "متأخرين اليوم"; lblStatDepts.Text = "الأقسام";
                lblStatNewHires.Text = "تعيينات الشهر";
                lblStatEmpDocsExpiring.Text = "مستندات موظفين قاربت على الانتهاء";
                lblStatCompanyDocsExpiring.Text = "مستندات الشركة قاربت على الانتهاء";
                lblStatAttIntegrity.Text = "تعديلات على حضور البصمة";
                lblStatExitPermit.Text = "تصاريح الخروج"; lblStatPassportReceived.Text = "الجواز لدى الشركة";
                lblStatPassportEmployee.Text = "الجواز لدى الموظف"; lblStatStampHolder.Text = "حاملو ختم الشركة";
                lblStatReceiptBook.Text = "حاملو دفتر الإيصالات"; lblStatNeedsAction.Text = "مطلوب إجراء للجواز";
                lblStatExitCoverage.Text = "تغطية تصاريح الخروج 5% (كفلاء متجاوزون)";
                lblStatAppAct.Text = "تفعيل تطبيق الجوال";
                lblStatPro.Text = "المعاملات الحكومية";
                lblStatTotalPayroll.Text = "إجمالي الرواتب الشهرية";
                // The toggle caption follows the current reveal state. LoadDashboardData, called
                // at the end, resets that state to hidden.
                lblTogglePayroll.Text = _payrollRevealed ? "🙈 إخفاء" : "👁 عرض";
                // Only a status that still starts with the 📡 waiting text is replaced. Any other
                // status text is left unchanged.
                if (txtStatusLastPunch != null && txtStatusLastPunch.Text.StartsWith("📡")) txtStatusLastPunch.Text = "📡 في انتظار البصمات...";
                SetTemplateText(btnRefreshDashboard, "txtRefresh", "تحديث");

                if (lblBioSystemTitle != null) lblBioSystemTitle.Text = "حالة نظام البصمة";
                SetTemplateText(btnViewLive, "txtViewLive", "عرض البث المباشر");
                if (lblTotalDevsLbl != null) lblTotalDevsLbl.Text = "إجمالي الأجهزة";
                if (lblConnectedLbl != null) lblConnectedLbl.Text = "متصلة";
                if (lblDisconnectedLbl != null) lblDisconnectedLbl.Text = "منفصلة";
                if (lblTodayPunchesLbl != null) lblTodayPunchesLbl.Text = "بصمات اليوم";
                if (lblFPCountLbl != null) lblFPCountLbl.Text = "بصمات مسجلة";
                if (lblLiveFeedTitle != null) lblLiveFeedTitle.Text = "آخر البصمات";
                if (lblFeedEmptyMsg != null) lblFeedEmptyMsg.Text = "في انتظار البصمات...";
                if (lblChartTitle != null) lblChartTitle.Text = "الحضور الأسبوعي";
                // The seven bars run in order from Saturday to Friday, matching the English block
                // below.
                if (txtBar1Lbl != null) txtBar1Lbl.Text = "السبت";
                if (txtBar2Lbl != null) txtBar2Lbl.Text = "الأحد";
                if (txtBar3Lbl != null) txtBar3Lbl.Text = "الإثنين";
                if (txtBar4Lbl != null) txtBar4Lbl.Text = "الثلاثاء";
                if (txtBar5Lbl != null) txtBar5Lbl.Text = "الأربعاء";
                if (txtBar6Lbl != null) txtBar6Lbl.Text = "الخميس";
                if (txtBar7Lbl != null) txtBar7Lbl.Text = "الجمعة";
                if (lblQuickActionsTitle != null) lblQuickActionsTitle.Text = "إجراءات سريعة";
                SetTemplateText(qaImport, "qaImportLbl", "استيراد بصمات");
                SetTemplateText(qaRegister, "qaRegisterLbl", "تسجيل بصمة");
                SetTemplateText(qaLive, "qaLiveLbl", "البث المباشر");
                SetTemplateText(qaProcess, "qaProcessLbl", "معالجة الحضور");
                SetTemplateText(qaDevices, "qaDevicesLbl", "الأجهزة");
                SetTemplateText(qaReports, "qaReportsLbl", "التقارير");
                if (txtSessionStatus != null) txtSessionStatus.Text = "جلسة نشطة";
            }
            else
            {
                lblStatEmployees.Text = "Total Employees"; lblActiveCount.Text = "Active";
                lblStatPresent.Text = "Present Today"; lblAttRateLabel.Text = " attendance rate";
                lblStatLeave.Text = "On Leave"; lblPendLeaveLabel.Text = " pending requests";
                lblStatAbsent.Text = "Absent"; lblAbsRateLabel.Text = " of total";
                lblStatLate.Text = "Late Today"; lblStatDepts.Text = "Departments";
                lblStatNewHires.Text = "New Hires";
                lblStatEmpDocsExpiring.Text = "Employee Docs Expiring";
                lblStatCompanyDocsExpiring.Text = "Company Docs Expiring";
                lblStatAttIntegrity.Text = "Edits to punched attendance";
                lblStatExitPermit.Text = "Exit Permits"; lblStatPassportReceived.Text = "Passport with Company";
                lblStatPassportEmployee.Text = "Passport with Employee"; lblStatStampHolder.Text = "Company Stamp Holders";
                lblStatReceiptBook.Text = "Receipt Book Holders"; lblStatNeedsAction.Text = "Need Action for Passport";
                lblStatExitCoverage.Text = "Exit Permit 5% Coverage (Over-limit Sponsors)";
                lblStatAppAct.Text = "Mobile app activation";
                lblStatPro.Text = "Government transactions (PRO)";
                lblStatTotalPayroll.Text = "Total Monthly Payroll";
                lblTogglePayroll.Text = _payrollRevealed ? "🙈 Hide" : "👁 Show";
                if (txtStatusLastPunch != null && txtStatusLastPunch.Text.StartsWith("📡")) txtStatusLastPunch.Text = "📡 Waiting for punches...";
                SetTemplateText(btnRefreshDashboard, "txtRefresh", "Refresh");

                if (lblBioSystemTitle != null) lblBioSystemTitle.Text = "Biometric System Status";
                SetTemplateText(btnViewLive, "txtViewLive", "View Live Feed");
                if (lblTotalDevsLbl != null) lblTotalDevsLbl.Text = "Total Devices";
                if (lblConnectedLbl != null) lblConnectedLbl.Text = "Connected";
                if (lblDisconnectedLbl != null) lblDisconnectedLbl.Text = "Disconnected";
                if (lblTodayPunchesLbl != null) lblTodayPunchesLbl.Text = "Today's Punches";
                if (lblFPCountLbl != null) lblFPCountLbl.Text = "Registered Prints";
                if (lblLiveFeedTitle != null) lblLiveFeedTitle.Text = "Latest Punches";
                if (lblFeedEmptyMsg != null) lblFeedEmptyMsg.Text = "Waiting for punches...";
                if (lblChartTitle != null) lblChartTitle.Text = "Weekly Attendance";
                if (txtBar1Lbl != null) txtBar1Lbl.Text = "Sat";
                if (txtBar2Lbl != null) txtBar2Lbl.Text = "Sun";
                if (txtBar3Lbl != null) txtBar3Lbl.Text = "Mon";
                if (txtBar4Lbl != null) txtBar4Lbl.Text = "Tue";
                if (txtBar5Lbl != null) txtBar5Lbl.Text = "Wed";
                if (txtBar6Lbl != null) txtBar6Lbl.Text = "Thu";
                if (txtBar7Lbl != null) txtBar7Lbl.Text = "Fri";
                if (lblQuickActionsTitle != null) lblQuickActionsTitle.Text = "Quick Actions";
                SetTemplateText(qaImport, "qaImportLbl", "Import Punches");
                SetTemplateText(qaRegister, "qaRegisterLbl", "Register Print");
                SetTemplateText(qaLive, "qaLiveLbl", "Live Feed");
                SetTemplateText(qaProcess, "qaProcessLbl", "Process Attendance");
                SetTemplateText(qaDevices, "qaDevicesLbl", "Devices");
                SetTemplateText(qaReports, "qaReportsLbl", "Reports");
                if (txtSessionStatus != null) txtSessionStatus.Text = "Active Session";
            }

            // Profile and footer user names
            if (lblWelcomeUser != null) lblWelcomeUser.Text = App.Language == 0 ? $"🟢 مرحباً، {App.UserName ?? "المستخدم"}" : $"🟢 Welcome, {App.UserName ?? "User"}";
            if (txtFooterUser != null) txtFooterUser.Text = App.Language == 0 ? $"👤 {App.UserName ?? "المستخدم"}" : $"👤 {App.UserName ?? "User"}";

            // Refresh status and data in the new language
            UpdateBioServiceStatus();
            UpdateDateTime();
            LoadDashboardData();
        }
    }
}
