using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Work_Hub.Controls;
using Work_Hub.Tools;
using Work_Hub.Models;
using Work_Hub.Helpers;
using Work_Hub.Services;
using System.Threading.Tasks;
using Stimulsoft.Report;
using Microsoft.Win32;

namespace Work_Hub
{
    /// <summary>
    /// Modern UI - Uses NavigationControl for professional navigation
    /// </summary>
    public partial class desktop : Window
    {
        #region Events

        private void NavControl_NavigationItemClicked(object sender, NavItemClickedEventArgs e)
        {
            OpenForm(e.Item);
        }

        private void NavControl_SearchTextChanged(object sender, string searchText)
        {
        }

        private void NavControl_MinimizeClicked(object sender, EventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void NavControl_CloseClicked(object sender, EventArgs e)
        {
            var result = msk_ask.Show(App.Language == 0 ? "هل تريد الخروج؟" : "Do you want to exit?");
            if (result)
            {
                // Both device services are stopped before shutdown, and only after the user
                // confirms.
                Work_Hub.Services.Devices.FingerprintHub.Instance.Stop();
                Work_Hub.Services.Devices.RealTimeAttendanceService.Instance.Stop();
                Application.Current.Shutdown();
            }
        }

        private void NavControl_CollapseStateChanged(object sender, bool isCollapsed)
        {
        }

        private async void NavControl_LanguageClicked(object sender, EventArgs e)
        {
            try
            {
                // Toggle language (0=Arabic, 1=English)
                App.Language = (App.Language == 0) ? 1 : 0;

                // Save to registry
                Registry.SetValue(
                    @"HKEY_CURRENT_USER\Software\Jalnetor\Work_Hub_HR.13\setting",
                    "lang",
                    App.Language,
                    RegistryValueKind.DWord);

                // Show loading overlay
                string loadingMessage = App.Language == 0 ? "Changing Language" : "جاري تغيير اللغة";
                string loadingSubMessage = App.Language == 0 ? "Please wait..." : "يرجى الانتظار...";
                loadingOverlay.Show(loadingMessage, loadingSubMessage, "🌐");

                // Small delay for visual feedback
                await Task.Delay(300);

                // Apply changes on UI thread
                await this.Dispatcher.InvokeAsync(() =>
                {
                    // Update NavigationControl language
                    navControl.Language = App.Language;

                    // Keep the nav's current visibility state
                    SetNavHidden(navControl.Visibility != Visibility.Visible, false);

                    // Apply all language changes
                    ApplyLanguage();

                    // Update theme to match new language colors
                    LoadTheme();

                    // Close every open page
                    CloseAllTabs();
                    // After a language switch every page is closed and the welcome page is shown,
                    // so no open page keeps its old-language text.
                    GoToWelcome();
                });

                // Delay to let user see the change
                await Task.Delay(200);
            }
            finally
            {
                // Hide loading overlay
                loadingOverlay.Hide();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Opens a form in the main content area
        /// </summary>
        private void OpenForm(NavMenuItem menuItem)
        {
            // Permission gate
            if (!CheckScreenAccess(menuItem.Form))
            {
                // Don't leave the user staring at a dead click at startup.
                if (_tabs.Count == 0) GoToWelcome();
                return;
            }

            // Track so a non-existent form falls through to the "Coming soon" message.
            bool tried = false;
            bool made = false;
            // tried stays false when OpenInTab never calls this factory, so the "Coming soon"
            // message only appears when the factory actually ran and CreatePage returned null.
            OpenInTab(menuItem.Form, menuItem.NameAr, menuItem.NameEn, menuItem.Icon, delegate
            {
                tried = true;
                UserControl? p = CreatePage(menuItem.Form);
                made = p != null;
                return p;
            });
            // A form key with no page behind it ends here; if that was the only thing being
            // opened, the welcome page is shown so the content area isn't left blank.
            if (tried && !made)
            {
                msgs.Show(App.Language == 0
                    ? $"قريباً: {menuItem.NameAr}"
                    : $"Coming soon: {menuItem.NameEn}");
                if (_tabs.Count == 0) GoToWelcome();
            }
            return;
        }

        /// <summary>
        /// True when the role's permissions cover this screen. isReport = the report
        /// rows apply (report screen); false = the plain screen rows apply. Forms not in
        /// _formToModule always pass.
        /// </summary>
        private bool IsScreenAllowed(string form, out bool isReport)
        {
            isReport = false;
            // Forms that are not mapped to a module, or are mapped to an empty module, are never
            // restricted. A null or empty form also passes, so SwitchPage callers that pass no
            // form skip the gate.
            if (string.IsNullOrEmpty(form) || !_formToModule.TryGetValue(form, out var module)
                || string.IsNullOrEmpty(module))
                return true;
            // Report screens are checked against report-view rights. isReport is still set when
            // access is denied, so the caller can pick the "Add Only" wording.
            isReport = _reportForms.Contains(form);
            return isReport
                ? PermissionGate.CanViewReportsScreen(module, form)
                : PermissionGate.CanAccessScreen(module, form);
        }

        /// <summary>Allowed, or msgs popup explaining the refusal.</summary>
        private bool CheckScreenAccess(string form)
        {
            bool allowed = IsScreenAllowed(form, out bool isReport);
            if (!allowed)
            {
                msgs.Show(App.Language == 0
                    ? (isReport ? "❌ صلاحية «إدخال فقط» لا تسمح بعرض التقارير"
                                : "❌ ليس لديك صلاحية للدخول إلى هذه الشاشة")
                    : (isReport ? "❌ \"Add Only\" permission cannot view reports"
                                : "❌ You don't have permission to access this screen"));
            }
            return allowed;
        }

        /// <summary>
        /// Applies the permission gate to the page's own buttons once the page has loaded.
        /// </summary>
        private void HookScreenButtons(UserControl? page, string form)
        {
            // Unmapped forms have no module to gate against, so their buttons are left as the page
            // built them.
            if (page == null || string.IsNullOrEmpty(form)
                || !_formToModule.TryGetValue(form, out var module)
                || string.IsNullOrEmpty(module)) return;
            var f = form;
            // Loaded runs again each time the page re-enters the visual tree, for example on tab
            // switches, so the button gate is re-applied every time. Failures are swallowed so a
            // page never fails to show because of it.
            page.Loaded += (s, e) =>
            {
                try { PermissionGate.ApplyToButtons(page!, module!, f); } catch { /* cosmetic */ }
            };
        }

        /// <summary>
        /// Command-form entry point: opens a form by key (same permission gate).
        /// </summary>
        public void OpenFormByKey(string? form, string nameAr, string nameEn, string icon)
        {
            // Code 0 marks a menu item built on the fly rather than taken from the menu. Any
            // exception from opening it is swallowed.
            try { OpenForm(new NavMenuItem { Code = 0, Icon = icon, NameAr = nameAr, NameEn = nameEn, Form = form }); }
            catch { }
        }

        /// <summary>
        /// Closes the page opened from a command form. In tabbed mode just the active tab.
        /// </summary>
        public void CloseCurrentPage()
        {
            // In tabbed mode only the active tab closes. Otherwise the single host is emptied and
            // the welcome page is shown.
            if (_activeTab != null) CloseTab(_activeTab);
            else
            {
                _currentForm = null;
                SetHost(pageContainer, null);
                GoToWelcome();
            }
        }

        /// <summary>
        /// Switches to a page via NavigationControl
        /// </summary>
        public void SwitchPage(UserControl page, string? form = null)
        {
            // A null page is ignored without a message.
            if (page == null) return;
            // Same permission wall as OpenForm — command forms and external callers route
            // here directly.
            if (!CheckScreenAccess(form))
            {
                if (_tabs.Count == 0) GoToWelcome();
                return;
            }
            HookScreenButtons(page, form);

            // Leaf tab navigation (in-page Back, CloseMe callers): the new content belongs to the
            // CURRENT tab, so swap it inside that tab's own container instead of opening a new tab.
            if (_activeTab != null && pageContainer.Visibility == Visibility.Visible)
            {
                // The new page goes into the container that holds the tab's current page, so the
                // leaf screen replaces it inside the same tab. pageContainer is used when that
                // parent isn't a ContentControl.
                var container = _activeTab.Page?.Parent as ContentControl ?? pageContainer;
                // A WPF element can have only one parent, so a page that is already hosted is not
                // re-hosted; assigning it as content elsewhere would throw.
                if (page.Parent == null) SetHost(container, page);
                _activeTab.Page = page;
                // Cleared because the theme state it held belonged to the page that was just
                // replaced.
                _activeTab.ThemedDark = null;
                HookMinimize(page, _activeTab);
                var nav = FindMenuItem(form);
                // A null or empty form keeps the tab's previous form key. The title and icon
                // change only when the form matches a menu item.
                if (!string.IsNullOrEmpty(form)) _activeTab.Form = form;
                if (nav != null)
                {
                    _activeTab.TitleAr = nav.NameAr;
                    _activeTab.TitleEn = nav.NameEn;
                    _activeTab.Icon = nav.Icon;
                }
                ActivateTab(_activeTab);
                return;
            }

            var item = FindMenuItem(form);
            // Outside tab navigation a new tab is opened. When the form isn't a menu item, the tab
            // takes the current page title, and a null form becomes an empty key.
            OpenInTab(form ?? "", item?.NameAr ?? lblPageTitle.Text, item?.NameEn ?? lblPageTitle.Text,
                item?.Icon ?? "", () => page);
        }

        /// <summary>
        /// Open the Daily Attendance tab on a chosen day (and optional status filter),
        /// reusing one existing tab and refreshing it instead of piling up new ones.
        /// </summary>
        private void OpenDailyAttendance(DateTime date, string status)
        {
            try
            {
                // Looks for the one existing daily attendance tab by form key, ignoring case, so a
                // repeat click refreshes that tab instead of opening another.
                var ex = _tabs.FirstOrDefault(t => string.Equals(t.Form, "DailyAttendanceForm",
                    StringComparison.OrdinalIgnoreCase));
                if (ex != null && ex.Page is Work_Hub.Attendance.Attendance2.DailyAttendancePage dap)
                {
                    // Access is re-checked even when the tab is already open, because the rights
                    // may have changed since it was opened.
                    if (!CheckScreenAccess("DailyAttendanceForm")) return;
                    ActivateTab(ex);
                    dap.ShowFor(date, status);
                    return;
                }
                LoadPage(new Work_Hub.Attendance.Attendance2.DailyAttendancePage(date, status), "DailyAttendanceForm");
            }
            catch { }
        }

        /// <summary>Opens the reusable employee-list popup with a preset criteria.</summary>
        private void ShowEmployeeListPopup(string titleAr, string titleEn, string where, string extraSql, string extraAr, string extraEn)
        {
            try
            {
                var win = new Work_Hub.Windows.EmployeeStatusPopupWindow(titleAr, titleEn, where, extraSql, extraAr, extraEn);
                ShowControlDialog(win, App.Language == 0 ? titleAr : titleEn, 900, 650);
            }
            catch { }
        }

        // -------- Today's dashboard cards — each one opens the REAL source screen --------

        private static string DashToday => DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>Predicate: leave alias <paramref name="alias"/> is an approved, still-running leave today.</summary>
        private static string DashLeaveOpen(string alias) =>
            $"{alias}.emp_id = e.emp_code AND {alias}.status = N'Approved' AND {alias}.actual_return_date IS NULL " +
            $"AND CAST({alias}.start_date AS DATE) <= '{DashToday}'";

        private void CardEmployees_Click(object sender, MouseButtonEventArgs e)
        {
            try { OpenForm(new NavMenuItem { Code = 112, Icon = "📋", NameEn = "Employees List", NameAr = "قائمة الموظفين", Form = "EmployeesListForm" }); }
            catch { }
        }

        private void CardDepts_Click(object sender, MouseButtonEventArgs e)
        {
            try { OpenForm(new NavMenuItem { Code = 101, Icon = "🏢", NameEn = "Departments", NameAr = "الأقسام", Form = "DepartmentsForm" }); }
            catch { }
        }

        /// <summary>Open daily attendance on today filtered to Present.</summary>
        private void CardPresent_Click(object sender, MouseButtonEventArgs e) => OpenDailyAttendance(DateTime.Today, "AnyPresent");

        /// <summary>Open daily attendance on today filtered to Late.</summary>
        private void CardLate_Click(object sender, MouseButtonEventArgs e) => OpenDailyAttendance(DateTime.Today, "AnyLate");

        /// <summary>Clicked a week bar → daily attendance for that exact day (bars are ordered oldest→today).</summary>
        private void WeeklyBar_Click(object sender, MouseButtonEventArgs e)
        {
            // The bar Tag is an index from 0 to 6, where 6 is today. For example, i = 4 opens
            // Today.AddDays(-2). Tags that are missing, non-numeric or out of range are ignored.
            if (sender is FrameworkElement b && int.TryParse(b.Tag?.ToString(), out int i) && i >= 0 && i <= 6)
                OpenDailyAttendance(DateTime.Today.AddDays(-(6 - i)), "AnyPresent");
        }

        private void CardLeave_Click(object sender, MouseButtonEventArgs e)
        {
            // Counts leave that is approved, not yet returned and started on or before today. The
            // end date is not tested, so leave that runs past its end date without a return still
            // counts. The extra column shows "start — end" for the latest such leave, with end
            // blank when it is null.
            ShowEmployeeListPopup("فى إجازة اليوم", "On Leave Today",
                $"EXISTS (SELECT 1 FROM leave_requests lr WHERE {DashLeaveOpen("lr")})",
                "(SELECT TOP 1 CONVERT(NVARCHAR(10), lr.start_date, 23) + N'  —  ' + ISNULL(CONVERT(NVARCHAR(10), lr.end_date, 23), N'') " +
                $"FROM leave_requests lr WHERE {DashLeaveOpen("lr")} ORDER BY lr.start_date DESC)",
                "فترة الإجازة", "Leave period");
        }

        private void CardAbsent_Click(object sender, MouseButtonEventArgs e)
        {
            // Absent means an Active employee with no attendance row today that has a check-in or
            // one of the present-type statuses, and who is not on open leave. A row with any other
            // status and no check-in still counts as absent.
            ShowEmployeeListPopup("غائبون اليوم", "Absent Today",
                $"e.emp_status = N'Active' AND NOT EXISTS (SELECT 1 FROM daily_attendance da WHERE da.emp_id = e.emp_code " +
                $"AND CAST(da.attendance_date AS DATE) = '{DashToday}' AND (da.check_in IS NOT NULL OR da.status IN (N'Present', N'Late', N'EarlyLeave'))) " +
                $"AND NOT EXISTS (SELECT 1 FROM leave_requests lr WHERE {DashLeaveOpen("lr")})",
                "ISNULL(e.ee_no, N'')", "الرقم الوظيفى", "Employee No.");
        }

        private void CardNewHires_Click(object sender, MouseButtonEventArgs e)
        {
            string titleAr = "التعيينات الجديدة هذا الشهر";
            string titleEn = "New Hires This Month";
            // The filter is local midnight on day 1 of the current month, so any hire dated this
            // month or later is included.
            var firstOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            ShowEmployeeListPopup(titleAr, titleEn,
                $"CAST(e.hire_date AS DATE) >= '{firstOfMonth:yyyy-MM-dd}'",
                "CONVERT(NVARCHAR(10), e.hire_date, 23)", "تاريخ التعيين", "Hire date");
        }

        /// <summary>Employees Using the App card: total, activated, and activated but never checked in from mobile.</summary>
        private async Task LoadAppActCardAsync()
        {
            try
            {
                // Cached 10 min — this card queries the server; re-running on every
                // dashboard open is wasted traffic.
                if (_appActCache is { } c && DateTime.Now - c.at < TimeSpan.FromMinutes(10))
                {
                    ShowAppAct(c.total, c.act, c.never);
                    return;
                }
                lblAppAct.Text = "…"; lblAppActSub.Text = "";
                // This query runs on the server database (the :: casts and FILTER are PostgreSQL
                // syntax), unlike the popup criteria, which use ISNULL and N'' literals.
                string cc = App.CompanyId.ToString();
                // Mobile-attributed activations; "never" via daily_attendance's mobile row.
                var (ok, rows, _) = await ServerSyncHelper.QueryFromServerAsync(
                    "SELECT COUNT(*)::text,\n" +
                    "       COUNT(*) FILTER (WHERE COALESCE(e.app_device_id,'') <> '')::text,\n" +
                    "       COUNT(*) FILTER (WHERE COALESCE(e.app_device_id,'') <> '' AND NOT EXISTS (\n" +
                    "           SELECT 1 FROM daily_attendance d WHERE d.company_code::text = '" + cc + "' AND d.emp_id = e.emp_code\n" +
                    "              AND d.check_in_method = 'Mobile' AND COALESCE(d.is_deleted,false) = false))::text\n" +
                    "  FROM employees e\n" +
                    " WHERE e.company_code::text = '" + cc + "' AND e.is_active = true AND COALESCE(e.is_deleted,false) = false\n" +
                    "   AND COALESCE(e.emp_status,'') NOT IN ('Terminated','Resigned')", 3);
                // On failure the cache is left alone, so the next dashboard open tries the server
                // again.
                if (!ok || rows == null || rows.Count == 0) { lblAppAct.Text = "—"; lblAppActSub.Text = App.Language == 0 ? "تعذّرت القراءة من السيرفر" : "Could not read from the server"; return; }
                // f1, f2 and f3 are the three selected columns in order: total, activated, and
                // activated but never checked in. A value that doesn't parse reads as 0.
                int.TryParse(rows[0].GetValueOrDefault("f1"), out int total);
                int.TryParse(rows[0].GetValueOrDefault("f2"), out int act);
                int.TryParse(rows[0].GetValueOrDefault("f3"), out int never);
                // Only a successful read is cached.
                _appActCache = (DateTime.Now, total, act, never);
                ShowAppAct(total, act, never);
            }
            catch { lblAppAct.Text = "—"; }
        }

        private void ShowAppAct(int total, int act, int never)
        {
            // For example, act = 45 and total = 60 gives "45 / 60  •  75%". When total is 0 the
            // label shows "0", which also avoids dividing by zero.
            lblAppAct.Text = total > 0 ? $"{act:N0} / {total:N0}  •  {(act * 100.0 / total):0}%" : "0";
            lblAppActSub.Text = App.Language == 0
                ? $"لم يفعّل {total - act:N0} · فعّل ولم يسجّل حضوراً {never:N0}"
                : $"Not activated {total - act:N0} · Activated, never checked in {never:N0}";
        }

        /// <summary>PRO Follow-up & Cost KPI card: only when procedure types exist.</summary>
        private void LoadProCard()
        {
            try
            {
                var k = Work_Hub.Services.ProSchema.Kpis();
                _proCardHasTypes = k.HasTypes;
                dashCardPro.Visibility = k.HasTypes ? Visibility.Visible : Visibility.Collapsed;
                // With no procedure types the card stays hidden and its labels are not updated.
                if (!k.HasTypes) return;
                lblPro.Text = App.Language == 0
                    ? $"{k.Late:N0} متأخرة · {k.Due:N0} مستحقة"
                    : $"{k.Late:N0} overdue · {k.Due:N0} due";
                lblProSub.Text = App.Language == 0
                    ? $"جارية {k.Active:N0} · غرامات متراكمة {k.Accrued:N2} · خصومات بانتظار الاعتماد {k.DedN:N0}"
                    : $"Active {k.Active:N0} · Accrued fines {k.Accrued:N2} · Deductions awaiting approval {k.DedN:N0}";
            }
            catch { dashCardPro.Visibility = Visibility.Collapsed; }
        }

        private void CardPro_Click(object sender, MouseButtonEventArgs e)
        {
            try { OpenForm(new NavMenuItem { Code = 163, Icon = "📊", NameEn = "PRO Follow-up & Cost", NameAr = "متابعة المعاملات الحكومية وتكلفتها", Form = "ProFollowUpForm" }); }
            catch { }
        }

        private void CardAppAct_Click(object sender, MouseButtonEventArgs e)
        {
            try { OpenForm(new NavMenuItem { Code = 140, Icon = "📱", NameEn = "App Activation", NameAr = "تفعيل التطبيق", Form = "AppActivationReportForm" }); }
            catch { }
        }

        private void CardAttIntegrity_Click(object sender, MouseButtonEventArgs e)
        {
            try { OpenForm(new NavMenuItem { Code = 230, Icon = "🛡\uFE0F", NameEn = "Punch Attendance Integrity", NameAr = "مطابقة حضور البصمة", Form = "AttendanceIntegrityForm" }); }
            catch { }
        }

        /// <summary>
        /// Expiring employee documents card: shows the expiring documents popup,
        /// then refreshes the dashboard.
        /// </summary>
        private void CardEmpDocsExpiring_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The count is reloaded after the popup closes, because the user may have dealt
                // with documents inside it.
                Work_Hub.Windows.Setting.ExpiringDocumentsPopupWindow.ShowIfNeeded(this, atStartup: false);
                // Refresh the card's count after going through the popup.
                LoadDashboardData();
            }
            catch { }
        }

        private void CardCompanyDocsExpiring_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Open in place (header + tab) like the Settings menu.
                SwitchPage(new Work_Hub.Windows.Setting.CompanyDocumentsPage(), "CompanyDocumentsForm");
                // These are set after SwitchPage so the header shows the Settings path no matter
                // what the page switch wrote.
                lblPageTitle.Text = App.Language == 0 ? "مستندات الشركة" : "Company Documents";
                lblBreadcrumb.Text = App.Language == 0
                    ? "الرئيسية > الإعدادات > مستندات الشركة"
                    : "Home > Settings > Company Documents";
            }
            catch { }
        }

        /// <summary>Host a UserControl in a small titled window (dashboard popups).</summary>
        private void ShowControlDialog(UserControl content, string title, double w = 900, double h = 650)
        {
            try
            {
                var dialog = new Window
                {
                    Title = title,
                    Content = content,
                    Width = w,
                    Height = h,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    FlowDirection = this.FlowDirection,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize
                };
                Window host = dialog;
                // If the owner can't be set, the dialog still opens, just without an owner.
                try { host.Owner = Window.GetWindow(this); } catch { }
                // Enter closes the dialog.
                host.PreviewKeyDown += (s, e) => { if (e.Key == Key.Enter) host.Close(); };
                host.ShowDialog();
            }
            catch { }
        }

        /// <summary>Home button → welcome page.</summary>
        private void BtnHome_Click(object sender, RoutedEventArgs e)
        {
            GoToWelcome();
        }

        /// <summary>"What's New" button → announcements board; marks them read.</summary>
        private void BtnWhatsNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new Work_Hub.Windows.WhatsNewWindow();
                ShowControlDialog(win, App.Language == 0 ? "ما الجديد" : "What's New", 640, 620);
            }
            catch { }

            // Record the highest announcement seen, then refresh the badge — old posts
            // are never re-surfaced (the badge counts only ids above this mark).
            _ = MarkWhatsNewSeenAndRefreshAsync();
        }

        /// <summary>
        /// Per-user key: the highest announcement id counted as "seen". Persisted
        /// in the registry.
        /// </summary>
        private string WhatsNewSeenKey => $"WhatsNewLastSeen_{App.UserCode}";

        private int GetWhatsNewLastSeen()
        {
            try
            {
                var v = Microsoft.Win32.Registry.GetValue(
                    @"HKEY_CURRENT_USER\Software\Jalnetor\Work_Hub_HR.13\setting", WhatsNewSeenKey, 0);
                // Registry.GetValue returns null when the key itself is missing, and 0 here when
                // only the value is missing. Either way nothing counts as seen, so every
                // announcement is unread.
                return v != null ? Convert.ToInt32(v) : 0;
            }
            catch { return 0; }
        }

        private void SetWhatsNewLastSeen(int id)
        {
            try
            {
                Microsoft.Win32.Registry.SetValue(
                    @"HKEY_CURRENT_USER\Software\Jalnetor\Work_Hub_HR.13\setting",
                    WhatsNewSeenKey, id, Microsoft.Win32.RegistryValueKind.DWord);
            }
            catch { }
        }

        /// <summary>Badge = announcements newer than this user's last-seen mark.</summary>
        public async Task RefreshWhatsNewBadgeAsync()
        {
            try
            {
                int lastSeen = GetWhatsNewLastSeen();
                var (ok, rows, _) = await ServerSyncHelper.QueryFromServerAsync(
                    "SELECT COUNT(*), COALESCE(MAX(id),0) FROM whats_new " +
                    $"WHERE COALESCE(is_active,TRUE) AND NOT COALESCE(is_deleted,FALSE) AND id > {lastSeen}", 2);
                // If the query fails, the badge keeps whatever it showed before.
                if (!ok || rows == null || rows.Count == 0) return;
                int.TryParse(rows[0].TryGetValue("f1", out var s) ? s : "0", out int unread);
                await this.Dispatcher.InvokeAsync(() =>
                {
                    if (unread > 0)
                    {
                        // Anything above 99 is shown as "99+" to keep the badge short.
                        whatsNewBadgeText.Text = unread > 99 ? "99+" : unread.ToString();
                        whatsNewBadge.Visibility = Visibility.Visible;
                    }
                    else whatsNewBadge.Visibility = Visibility.Collapsed;
                });
            }
            catch { /* badge is cosmetic */ }
        }

        private async Task MarkWhatsNewSeenAndRefreshAsync()
        {
            try
            {
                // The mark becomes the highest active announcement id on the server, not only the
                // ids the dialog displayed.
                var (ok, rows, _) = await ServerSyncHelper.QueryFromServerAsync(
                    "SELECT COALESCE(MAX(id),0) FROM whats_new WHERE COALESCE(is_active,TRUE) AND NOT COALESCE(is_deleted,FALSE)", 1);
                // A mark of 0, meaning no announcements, or a failed read leaves the stored mark
                // unchanged.
                if (ok && rows != null && rows.Count > 0
                    && int.TryParse(rows[0].TryGetValue("f1", out var s) ? s : "0", out int maxId) && maxId > 0)
                    SetWhatsNewLastSeen(maxId);
                // The badge is hidden even when the mark couldn't be saved, so it reappears on the
                // next refresh.
                await this.Dispatcher.InvokeAsync(() => whatsNewBadge.Visibility = Visibility.Collapsed);
            }
            catch { /* marking reads is best-effort */ }
        }

        /// <summary>Card click → modal popup listing employees matching a WHERE criteria.</summary>
        private void ShowEmployeeStatusPopup(string titleAr, string titleEn, string whereCriteria)
        {
            try
            {
                var win = new Work_Hub.Windows.EmployeeStatusPopupWindow(titleAr, titleEn, whereCriteria);

                ShowControlDialog(win, App.Language == 0 ? titleAr : titleEn, 900, 650);
            }
            catch { }
        }

        /// <summary>Exit Permits card → employees requiring exit permits.</summary>
        private void CardExitPermit_Click(object sender, MouseButtonEventArgs e)
        {
            // The flag is cast to text and lowercased, so bit, numeric and text storage all match:
            // 1, true, t and yes. A null is read as 0 and so is not set.
            ShowEmployeeStatusPopup("تصاريح الخروج", "Exit Permits",
                "LOWER(CAST(ISNULL(e.requires_exit_permit,0) AS NVARCHAR(10))) IN ('1','true','t','yes')");
        }

        /// <summary>Exit Permit Coverage card → exit permit coverage popup.</summary>
        private void CardExitCoverage_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var win = new Work_Hub.Windows.ExitPermitCoverageWindow();
                ShowControlDialog(win, App.Language == 0 ? "تغطية تصاريح الخروج" : "Exit Permit Coverage", 900, 650);
            }
            catch { }
        }

        /// <summary>Passport Received card → passports with the company.</summary>
        private void CardPassportReceived_Click(object sender, MouseButtonEventArgs e)
        {
            ShowEmployeeStatusPopup("الجواز لدى الشركة", "Passport with Company",
                "LOWER(CAST(ISNULL(e.passport_received,0) AS NVARCHAR(10))) IN ('1','true','t','yes')");
        }

        /// <summary>Passport with Employee card → employees who still hold their passport.</summary>
        private void CardPassportEmployee_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // With NOT IN, a null passport_received (read as 0) counts as the passport still
                // being with the employee.
                var win = new Work_Hub.Windows.EmployeeStatusPopupWindow(
                    "الجواز لدى الموظف", "Passport with Employee",
                    "LOWER(CAST(ISNULL(e.passport_received,0) AS NVARCHAR(10))) NOT IN ('1','true','t','yes')",
                    "ISNULL(e.passport_release_reason, N'')", "سبب التسليم", "Release Reason");
                ShowControlDialog(win, App.Language == 0 ? "الجواز لدى الموظف" : "Passport with Employee", 900, 650);
            }
            catch { }
        }

        /// <summary>Stamp Holders card → employees flagged as company stamp holders.</summary>
        private void CardStampHolder_Click(object sender, MouseButtonEventArgs e)
        {
            ShowEmployeeStatusPopup("حاملو ختم الشركة", "Company Stamp Holders",
                "LOWER(CAST(ISNULL(e.is_stamp_holder,0) AS NVARCHAR(10))) IN ('1','true','t','yes')");
        }

        /// <summary>Receipt Book card → employees flagged as receipt book holders.</summary>
        private void CardReceiptBook_Click(object sender, MouseButtonEventArgs e)
        {
            ShowEmployeeStatusPopup("حاملو دفتر الإيصالات", "Receipt Book Holders",
                "LOWER(CAST(ISNULL(e.is_receipt_book_holder,0) AS NVARCHAR(10))) IN ('1','true','t','yes')");
        }

        /// <summary>Need Action card → requires passport/permission but lacks both, or has a remark.</summary>
        private void CardNeedsAction_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Needs action means either a job title requiring a passport or exit permit where
                // the employee has neither, or a non-blank remark. Anyone on open approved leave,
                // or with status OnLeave, is left out. Unlike the leave cards, this uses the
                // server's GETDATE() instead of the local clock.
                var win = new Work_Hub.Windows.EmployeeStatusPopupWindow(
                    "مطلوب إجراء للجواز", "Need Action for Passport",
                    "( ( EXISTS (SELECT 1 FROM job_titles jt WHERE jt.code = e.job_title_id AND " +
                    "LOWER(CAST(ISNULL(jt.requires_passport_or_exit,0) AS NVARCHAR(10))) IN ('1','true','t','yes')) " +
                    "AND LOWER(CAST(ISNULL(e.passport_received,0) AS NVARCHAR(10))) NOT IN ('1','true','t','yes') " +
                    "AND LOWER(CAST(ISNULL(e.requires_exit_permit,0) AS NVARCHAR(10))) NOT IN ('1','true','t','yes') ) " +
                    "OR ISNULL(LTRIM(RTRIM(CAST(e.passport_action_remark AS NVARCHAR(200)))),'') <> '' )" +
                    // Employees currently on leave are left out.
                    " AND NOT EXISTS (SELECT 1 FROM leave_requests lr WHERE lr.emp_id = e.emp_code" +
                    " AND lr.status = N'Approved' AND lr.actual_return_date IS NULL" +
                    " AND CAST(lr.start_date AS DATE) <= CAST(GETDATE() AS DATE))" +
                    " AND ISNULL(e.emp_status, N'') <> N'OnLeave'",
                    "ISNULL(CAST(e.passport_action_remark AS NVARCHAR(200)),'')", "الحالة / الملاحظات", "Status / Remarks");
                ShowControlDialog(win, App.Language == 0 ? "مطلوب إجراء للجواز" : "Need Action for Passport", 900, 650);
            }
            catch { }
        }

        private void BtnTogglePayroll_Click(object sender, MouseButtonEventArgs e)
        {
            _payrollRevealed = !_payrollRevealed;
            UpdatePayrollDisplay();
        }

        private void UpdatePayrollDisplay()
        {
            try
            {
                bool ar = App.Language == 0;
                if (_payrollRevealed)
                {
                    // Without a configured currency code the amount is labelled QAR.
                    var code = RegionalHelper.CurrencyCode ?? "QAR";
                    lblTotalPayroll.Text = _totalPayroll.ToString("N2") + " " + code;
                    lblTogglePayroll.Text = ar ? "🙈 إخفاء" : "🙈 Hide";
                }
                else
                {
                    // Hidden mode shows a fixed mask, so the label length gives no hint of the
                    // amount.
                    lblTotalPayroll.Text = "●●●●●●";
                    lblTogglePayroll.Text = ar ? "👁 عرض" : "👁 Show";
                }
            }
            catch { }
        }

        #endregion
    }
}
