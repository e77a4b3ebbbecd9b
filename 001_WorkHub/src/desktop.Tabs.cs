/*
 * Runs the main window's page area as tabs. OpenInTab calls a page factory only when no tab for
 * that form is open, then wraps the page in its own ContentControl inside tabPages. ActivateTab
 * shows that host and collapses the others and the home views, so hidden pages keep their state.
 * _tabs, _activeTab and _currentForm are shared state that ActivateTab, CloseTab and CloseAllTabs
 * keep in step, and each change ends with RefreshTabStrip rebuilding the chip bar. The home area
 * shows either the colour ProDashboardPage or the classic welcome screen, and falls back to
 * classic when the dashboard fails. The file also handles per-tab theming, the menu-hidden
 * setting, the tour, the logo download, SQL for the stat cards and Win32 monitor lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Controls;
using Work_Hub.Interfaces;
using Work_Hub.Tools;

namespace Work_Hub
{
    // الأعضاء المشتركة للنافذة الرئيسية: التبويبات، الرئيسية، ثوابت السجل، وتثبيت شريط المهام
    public partial class desktop
    {
        /// <summary>
        /// Value names under the application's registry settings key; SetNavHidden writes "1" or
        /// "0" under NavHiddenKey.
        /// </summary>
        private const string NavHiddenKey = "NavHidden";
        private const string TaskbarPinnedKey = "TaskbarPinned";
        /// <summary>
        /// Win32 message number of WM_GETMINMAXINFO, whose lParam points to a MINMAXINFO laid out
        /// as NativeMinMaxInfo below.
        /// </summary>
        private const int WM_GETMINMAXINFO = 0x0024;
        private const int MAX_LIVE_FEED_ITEMS = 10;

        /// <summary>صفحة مفتوحة في تبويب: لكل تبويب حاوية خاصة تبقي حالة الصفحة عند التنقل</summary>
        private sealed class PageTab
        {
            public string Form = "";
            public string TitleAr = "";
            public string TitleEn = "";
            public string Icon = "";
            public UserControl Page;
            public ContentControl Host;
            /// <summary>
            /// Theme mode last applied to this page; null until the first application. ActivateTab
            /// re-themes whenever this differs from App.IsDarkMode, and null always differs, so a
            /// tab that missed a theme switch catches up when shown.
            /// </summary>
            public bool? ThemedDark;
        }

        private PageTab? _activeTab;
        private string? _currentForm;
        private readonly Dictionary<string, string> _formToModule = new(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _reportForms = new(StringComparer.OrdinalIgnoreCase);
        private static bool _screensSeeded;
        /// <summary>القائمة كاملة قبل فلترة الصلاحيات (تقرأها شاشة المستخدمين والصلاحيات)</summary>
        public List<NavCategory> MenuForPermissions { get; private set; } = new();
        private System.Timers.Timer? _dashboardTimer;
        private bool _payrollRevealed;
        private decimal _totalPayroll;
        private bool _proCardHasTypes;
        private (DateTime at, int total, int act, int never)? _appActCache;
        private Work_Hub.Dashboard.ProDashboardPage? _proDash;
        /// <summary>
        /// The colour dashboard is tried first. This flag turns off on a load failure, a
        /// constructor exception or a Classic request, and BtnDashSwitch can turn it back on.
        /// </summary>
        private bool _proDashOn = true;
        private bool _taskbarPinned;

        // ─── التبويبات ───

        /// <summary>يفتح الشاشة في تبويب، أو يعيد تبويبها المفتوح. لا يُستدعى المصنع إذا كان التبويب مفتوحاً.</summary>
        private void OpenInTab(string form, string titleAr, string titleEn, string icon, Func<UserControl?> factory)
        {
            // A null or empty form never matches an open tab, so such screens get a new tab on
            // every call. Named forms match case-insensitively and reuse their tab without calling
            // the factory.
            var open = string.IsNullOrEmpty(form) ? null
                : _tabs.FirstOrDefault(t => string.Equals(t.Form, form, StringComparison.OrdinalIgnoreCase));
            if (open != null) { ActivateTab(open); return; }

            // A factory that returns null opens nothing, and no tab or host is created.
            var page = factory();
            if (page == null) return;
            HookScreenButtons(page, form);
            var tab = new PageTab { Form = form ?? "", TitleAr = titleAr ?? "", TitleEn = titleEn ?? "", Icon = icon ?? "", Page = page, Host = new ContentControl() };
            SetHost(tab.Host, page);
            // The host is added to tabPages and _tabs before ActivateTab, so its visibility loop
            // and the tab strip already include the new tab.
            tabPages.Children.Add(tab.Host);
            _tabs.Add(tab);
            HookMinimize(page, tab);
            ActivateTab(tab);
        }

        private void ActivateTab(PageTab tab)
        {
            // Pending DataGrid edits on the page being left are committed before it collapses.
            // Reactivating the same tab skips this step.
            if (_activeTab != null && _activeTab != tab) CommitPendingEdits(_activeTab.Page);
            _activeTab = tab;
            _currentForm = tab.Form;
            // Restores tabPages as the page area's content in case other content was put there.
            if (pageContainer.Content != tabPages) pageContainer.Content = tabPages;
            // Only the chosen host is visible. The others are collapsed but stay in the tree,
            // which is what preserves their pages' state.
            foreach (var t in _tabs) t.Host.Visibility = t == tab ? Visibility.Visible : Visibility.Collapsed;
            welcomeScreen.Visibility = Visibility.Collapsed;
            proDashHost.Visibility = Visibility.Collapsed;
            if (_proDash != null) _proDash.Visibility = Visibility.Collapsed;
            pageContainer.Visibility = Visibility.Visible;
            if (tab.ThemedDark != App.IsDarkMode) ApplyThemeToPage(tab, App.IsDarkMode);
            string title = App.Language == 0 ? tab.TitleAr : tab.TitleEn;
            lblPageTitle.Text = title;
            lblBreadcrumb.Text = (App.Language == 0 ? "الرئيسية > " : "Home > ") + title;
            RefreshTabStrip();
        }

        private void CloseTab(PageTab tab)
        {
            if (tab == null || !_tabs.Contains(tab)) return;
            // The index is taken before removal so the neighbour can be chosen. With tabs [A,B,C],
            // closing active B (index 1) activates C, now at index 1. Closing active C (index 2)
            // gives Math.Min(2,1)=1, so B.
            int idx = _tabs.IndexOf(tab);
            _tabs.Remove(tab);
            tabPages.Children.Remove(tab.Host);
            // Clearing the host detaches the page, so it has no parent left in the window.
            tab.Host.Content = null;
            if (_activeTab == tab)
            {
                // _activeTab is cleared first so ActivateTab does not try to commit edits on the
                // page that was just closed.
                _activeTab = null;
                if (_tabs.Count > 0) ActivateTab(_tabs[Math.Min(idx, _tabs.Count - 1)]);
                else GoToWelcome();
            }
            RefreshTabStrip();
        }

        private void CloseAllTabs()
        {
            // Clears every host, the list and the panel without committing edits or asking about
            // unsaved changes, and does not switch to the home view itself.
            foreach (var t in _tabs) t.Host.Content = null;
            _tabs.Clear();
            tabPages.Children.Clear();
            _activeTab = null;
            _currentForm = null;
            RefreshTabStrip();
        }

        /// <summary>يضع الصفحة في حاويتها بعد فصلها عن حاويتها السابقة (null = تفريغ الحاوية)</summary>
        private static void SetHost(ContentControl host, UserControl? page)
        {
            // A WPF element can have only one logical parent, so the page is taken out of any
            // previous ContentControl before being set here. Setting it while still parented
            // elsewhere would throw.
            if (page?.Parent is ContentControl old && old != host) old.Content = null;
            host.Content = page;
        }

        /// <summary>الصفحة التي تخفي نفسها (زر التصغير) تُصغَّر إلى تبويبها ويظهر ما تحتها</summary>
        private void HookMinimize(UserControl page, PageTab tab)
        {
            page.IsVisibleChanged += (s, e) =>
            {
                // إخفاء التبويب نفسه لا يغيّر Visibility الصفحة؛ الصفحة وحدها تضبطها على Collapsed
                if (page.Visibility == Visibility.Visible || tab.Page != page || !_tabs.Contains(tab)) return;
                page.Visibility = Visibility.Visible;
                if (_activeTab == tab) GoToWelcome();
            };
        }

        /// <summary>يعتمد أي تعديل معلّق في جداول الصفحة قبل مغادرتها</summary>
        private static void CommitPendingEdits(UserControl? page)
        {
            if (page == null) return;
            try
            {
                foreach (var grid in Descendants<DataGrid>(page))
                {
                    // The cell is committed first, then the whole row. Exceptions are swallowed so
                    // a failing commit never blocks navigation.
                    grid.CommitEdit(DataGridEditingUnit.Cell, true);
                    grid.CommitEdit(DataGridEditingUnit.Row, true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Depth-first, pre-order walk over the visual tree. Only elements already realized
        /// visually are found, and matches nested inside a match are returned as well.
        /// </summary>
        private static IEnumerable<T> Descendants<T>(DependencyObject root) where T : DependencyObject
        {
            int n = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < n; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                if (child is T t) yield return t;
                foreach (var d in Descendants<T>(child)) yield return d;
            }
        }

        private void RefreshTabStrip()
        {
            // The strip is rebuilt from scratch on every call, with chips in _tabs order, and is
            // hidden when no tabs remain.
            tabStrip.Children.Clear();
            tabStripBar.Visibility = _tabs.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            foreach (var tab in _tabs)
            {
                bool active = tab == _activeTab;
                var close = new TextBlock { Text = "✕", Margin = new Thickness(8, 0, 0, 0), Cursor = System.Windows.Input.Cursors.Hand, VerticalAlignment = VerticalAlignment.Center };
                var t = tab;
                close.MouseLeftButtonUp += (s, e) =>
                {
                    // Marking the event handled stops it from bubbling to the chip's own
                    // MouseLeftButtonUp, which would otherwise reactivate the tab being closed.
                    e.Handled = true;
                    // The prompt appears only for pages that implement IHasUnsavedChanges and
                    // report changes. If msk_ask.Show returns false, the tab stays open.
                    if (t.Page is IHasUnsavedChanges u && u.HasUnsavedChanges
                        && !msk_ask.Show(App.Language == 0 ? "توجد تعديلات غير محفوظة، هل تريد إغلاق الشاشة؟" : "There are unsaved changes. Close this screen?"))
                        return;
                    CloseTab(t);
                };
                var head = new StackPanel { Orientation = Orientation.Horizontal };
                head.Children.Add(new TextBlock { Text = $"{tab.Icon} {(App.Language == 0 ? tab.TitleAr : tab.TitleEn)}", VerticalAlignment = VerticalAlignment.Center });
                head.Children.Add(close);
                var chip = new Border
                {
                    Child = head, Padding = new Thickness(12, 5, 10, 5), Margin = new Thickness(0, 0, 4, 0),
                    CornerRadius = new CornerRadius(8, 8, 0, 0), Cursor = System.Windows.Input.Cursors.Hand,
                    Background = active ? new SolidColorBrush(Color.FromRgb(0x25, 0x63, 0xEB)) : (Brush)FindResource("CardInnerBrush")
                };
                // The foreground is set on the Border so it is inherited by both the title and the
                // ✕ text.
                System.Windows.Documents.TextElement.SetForeground(chip, active ? Brushes.White : (Brush)FindResource("SecondaryTextBrush"));
                chip.MouseLeftButtonUp += (s, e) => ActivateTab(t);
                tabStrip.Children.Add(chip);
            }
        }

        private NavMenuItem? FindMenuItem(string? form)
        {
            if (string.IsNullOrEmpty(form)) return null;
            // Searches the full, unfiltered menu (categories, then subcategories, then items) and
            // returns the first case-insensitive form match, or null.
            return MenuForPermissions.SelectMany(c => c.SubCategories).SelectMany(s => s.Items)
                .FirstOrDefault(i => string.Equals(i.Form, form, StringComparison.OrdinalIgnoreCase));
        }

        // ─── الرئيسية ───

        private void ShowHomeDashboard()
        {
            if (_proDashOn && _proDash == null)
            {
                try
                {
                    // The dashboard is built once and kept. DashAllowed is passed as its filter
                    // for which forms it may offer.
                    _proDash = new Work_Hub.Dashboard.ProDashboardPage(f => DashAllowed(f), App.IsDarkMode);
                    // Posted to the dispatcher so the UI changes run on the window's thread. With
                    // no active tab, home is redrawn as classic; otherwise only the switch text
                    // changes.
                    _proDash.LoadFailed += ex => Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _proDashOn = false;
                        DropProDash();
                        if (_activeTab == null) ShowHomeDashboard(); else UpdateDashSwitchText();
                    }));
                    _proDash.ClassicRequested += () => { _proDashOn = false; ShowHomeDashboard(); };
                    _proDash.OpenRequested += (form, status) => Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // DailyAttendanceForm opens for today with the status the dashboard
                        // passes. Other forms open by key, using the menu's names and icon when
                        // found and the form key as the title otherwise.
                        if (string.Equals(form, "DailyAttendanceForm", StringComparison.OrdinalIgnoreCase)) OpenDailyAttendance(DateTime.Today, status);
                        else { var it = FindMenuItem(form); OpenFormByKey(form, it?.NameAr ?? form, it?.NameEn ?? form, it?.Icon ?? ""); }
                    }));
                    proDashHost.Content = _proDash;
                }
                catch { _proDashOn = false; DropProDash(); }
            }
            // The colour view counts only when it is enabled and an instance exists. Exactly one
            // of proDashHost and welcomeScreen is made visible. pageContainer is left as it is;
            // ShowHomeDashboardIfIdle collapses it.
            bool pro = _proDashOn && _proDash != null;
            proDashHost.Visibility = pro ? Visibility.Visible : Visibility.Collapsed;
            if (_proDash != null) _proDash.Visibility = proDashHost.Visibility;
            welcomeScreen.Visibility = pro ? Visibility.Collapsed : Visibility.Visible;
            UpdateDashSwitchText();
        }

        private void DropProDash()
        {
            // Shutdown errors are ignored. Clearing the host and the field lets the next
            // ShowHomeDashboard build a fresh instance.
            try { _proDash?.Shutdown(); } catch { }
            proDashHost.Content = null;
            _proDash = null;
        }

        /// <summary>عند الإقلاع أو إعادة بناء القائمة: تظهر الرئيسية ما لم تكن هناك شاشة مفتوحة</summary>
        private void ShowHomeDashboardIfIdle()
        {
            if (_activeTab != null) return;
            pageContainer.Visibility = Visibility.Collapsed;
            ShowHomeDashboard();
            lblPageTitle.Text = App.Language == 0 ? "لوحة التحكم" : "Dashboard";
            lblBreadcrumb.Text = App.Language == 0 ? "الرئيسية" : "Home";
        }

        private void UpdateDashSwitchText()
        {
            bool pro = _proDashOn && _proDash != null;
            btnDashSwitch.Content = pro
                ? (App.Language == 0 ? "📋 اللوحة الكلاسيكية" : "📋 Classic dashboard")
                : (App.Language == 0 ? "📊 اللوحة الملوّنة" : "📊 Colour dashboard");
        }

        private void BtnDashSwitch_Click(object sender, RoutedEventArgs e)
        {
            // While the colour view is showing this turns it off; otherwise it turns it on. After
            // a load failure (_proDashOn false, _proDash null), the result is true, so the next
            // ShowHomeDashboard tries to build it again.
            _proDashOn = !(_proDashOn && _proDash != null);
            GoToWelcome();
        }

        // ─── القائمة والجولة والثيم ───

        private void SetNavHidden(bool hidden, bool save)
        {
            navControl.Visibility = hidden ? Visibility.Collapsed : Visibility.Visible;
            // With save false the visibility changes only for this session. Registry errors are
            // ignored, leaving the previous stored value.
            if (save)
            {
                try { Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\Jalnetor\\Work_Hub_HR.13\\setting", NavHiddenKey, hidden ? "1" : "0"); } catch { }
            }
        }

        private void InitTour()
        {
            // The tour offers only forms that are mapped to a module and allowed for the current
            // user.
            Work_Hub.Services.TourService.FormAllowed = f => _formToModule.ContainsKey(f) && IsScreenAllowed(f, out _);
            // The overlay starts at ApplicationIdle after Loaded, so layout is complete first.
            // Failures leave the window without a tour.
            Loaded += (s, e) => Dispatcher.BeginInvoke(new Action(() =>
            {
                try { if (Content is FrameworkElement root) TourOverlay.Start(this, root, "desktop"); } catch { }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void ApplyThemeToOpenPages(bool isDarkMode)
        {
            foreach (var tab in _tabs) ApplyThemeToPage(tab, isDarkMode);
        }

        private static void ApplyThemeToPage(PageTab tab, bool isDarkMode)
        {
            try
            {
                // IThemeable is preferred. Otherwise a public ApplyTheme(bool) is found by
                // reflection, and pages with neither are left unchanged.
                if (tab.Page is IThemeable th) th.ApplyTheme(isDarkMode);
                else tab.Page?.GetType().GetMethod("ApplyTheme", new[] { typeof(bool) })?.Invoke(tab.Page, new object[] { isDarkMode });
            }
            catch { }
            // Recorded even when the call threw, so a failing page is not retried on every
            // activation.
            tab.ThemedDark = isDarkMode;
        }

        /// <summary>اللوجو المحفوظ على خادم الملفات (مسار يبدأ بـ /) يُنزَّل إلى الذاكرة</summary>
        private async System.Threading.Tasks.Task RefreshLogoFromServerAsync(string logoPath)
        {
            try
            {
                var bytes = await new Work_Hub.Services.FileStorageService().DownloadAsync(logoPath);
                // Only a non-empty download replaces App.logofile. Errors or empty results keep
                // the current logo.
                if (bytes != null && bytes.Length > 0) App.logofile = bytes;
            }
            catch { }
        }

        // ─── بطاقات إحصاءات العلاقات الحكومية ───

        /// <summary>عدّادات بطاقات الجواز والتصاريح والختم؛ extra يستبعد الموظفين في إجازة (onlv)</summary>
        private static string ProStatsSql(string extra) => $@"
            SELECT
                SUM(CASE WHEN LOWER(CAST(ISNULL(e.requires_exit_permit,0) AS NVARCHAR(10))) IN ('1','true','t','yes') THEN 1 ELSE 0 END) AS exit_cnt,
                SUM(CASE WHEN LOWER(CAST(ISNULL(e.passport_received,0) AS NVARCHAR(10))) IN ('1','true','t','yes') THEN 1 ELSE 0 END) AS passport_cnt,
                SUM(CASE WHEN LOWER(CAST(ISNULL(e.passport_received,0) AS NVARCHAR(10))) NOT IN ('1','true','t','yes') THEN 1 ELSE 0 END) AS passport_emp_cnt,
                SUM(CASE WHEN LOWER(CAST(ISNULL(e.is_stamp_holder,0) AS NVARCHAR(10))) IN ('1','true','t','yes') THEN 1 ELSE 0 END) AS stamp_cnt,
                SUM(CASE WHEN LOWER(CAST(ISNULL(e.is_receipt_book_holder,0) AS NVARCHAR(10))) IN ('1','true','t','yes') THEN 1 ELSE 0 END) AS receipt_cnt,
                SUM(CASE WHEN ( EXISTS (SELECT 1 FROM job_titles jt WHERE jt.code = e.job_title_id AND
                                    LOWER(CAST(ISNULL(jt.requires_passport_or_exit,0) AS NVARCHAR(10))) IN ('1','true','t','yes'))
                                AND LOWER(CAST(ISNULL(e.passport_received,0) AS NVARCHAR(10))) NOT IN ('1','true','t','yes')
                                AND LOWER(CAST(ISNULL(e.requires_exit_permit,0) AS NVARCHAR(10))) NOT IN ('1','true','t','yes') )
                              OR ISNULL(LTRIM(RTRIM(CAST(e.passport_action_remark AS NVARCHAR(200)))),'') <> '' THEN 1 ELSE 0 END) AS needs_action_cnt
            FROM employees e{(extra.Length == 0 ? "" : @"
            LEFT JOIN (SELECT DISTINCT lr.emp_id FROM leave_requests lr
                       WHERE lr.status = N'Approved' AND lr.actual_return_date IS NULL
                         AND CAST(lr.start_date AS DATE) <= CAST(GETDATE() AS DATE)) onlv ON onlv.emp_id = e.emp_code")}
            WHERE ISNULL(e.is_active,1) = 1 AND e.emp_status = N'Active'{extra}";

        /// <summary>
        /// A missing column or DBNull gives 0.
        /// </summary>
        private static int Val(System.Data.DataRow r, string col) =>
            r.Table.Columns.Contains(col) && r[col] != DBNull.Value ? Convert.ToInt32(r[col]) : 0;

        /// <summary>
        /// For example, count 1234 and total 2000 give "1,234 / 2,000" with the current culture's
        /// separators. A total of 0 or less shows only the count.
        /// </summary>
        private static string JoinCounts(int count, int total) => total > 0 ? $"{count:N0} / {total:N0}" : count.ToString("N0");

        // ─── تثبيت شريط المهام: معلومات الشاشة ───

        [StructLayout(LayoutKind.Sequential)]
        private struct NativePoint { public int X, Y; }

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeRect { public int Left, Top, Right, Bottom; }

        /// <summary>
        /// Sequential layouts mirror Win32 POINT, RECT, MINMAXINFO and MONITORINFO. The field order
        /// must stay as it is, or marshalled values land in the wrong fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeMinMaxInfo
        {
            public NativePoint Reserved, MaxSize, MaxPosition, MinTrackSize, MaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeMonitorInfo
        {
            public int Size;
            /// <summary>
            /// Monitor is the whole screen rectangle; Work is the work area, which leaves out the
            /// taskbar.
            /// </summary>
            public NativeRect Monitor, Work;
            public int Flags;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref NativeMonitorInfo info);

        private static bool TryGetMonitorInfo(IntPtr hwnd, out NativeMonitorInfo mon)
        {
            // GetMonitorInfo requires Size set to the structure's byte size before the call.
            mon = new NativeMonitorInfo { Size = Marshal.SizeOf<NativeMonitorInfo>() };
            try
            {
                var h = MonitorFromWindow(hwnd, 2); // MONITOR_DEFAULTTONEAREST
                // False for a zero monitor handle, a failed API call or any exception, and mon
                // then holds no usable rectangles.
                return h != IntPtr.Zero && GetMonitorInfo(h, ref mon);
            }
            catch { return false; }
        }
    }
}
