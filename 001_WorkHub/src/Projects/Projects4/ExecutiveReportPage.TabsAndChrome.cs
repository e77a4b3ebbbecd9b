/*
 * Builds the report's tab strip, applies Arabic or English labels, and keeps the toolbar's
 * visibility and colours in step with the current tab, drill level, view mode and theme.
 * Favourites are stored in the registry, separately for each company and user. A tab click sets
 * _tab and calls LoadTabAsync. LoadTabAsync refreshes the chrome, then either hosts the HR page or
 * runs the matching Build*Async method and renders its model. A sequence counter makes sure only
 * the newest load can change the page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Stimulsoft.Report;
using Stimulsoft.Report.Dictionary;
using Work_Hub.Employee.Employee4;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;

namespace Work_Hub.Projects.Projects4
{
    /// <summary>
    /// تقرير الإدارة العليا: الحضور والتكلفة، الانتشار اليوم، توقّع آخر الشهر،
    /// الإضافى، المعلّقات، الامتثال، مع لوحة HR القائمة تُعاد استخدامها.
    /// </summary>
    public partial class ExecutiveReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// The value name gets the company id and user code appended, so each company and user pair
        /// keeps its own setting under the same key. If the registry write throws, the exception is
        /// ignored and the in-memory state stays as it is.
        /// </summary>
        static void RegSet(string name, string v)
        {
            try { using var k = Registry.CurrentUser.CreateSubKey(RegPath); k?.SetValue(name + "_" + App.CompanyId + "_" + App.UserCode, v); }
            catch { }
        }

        /// <summary>
        /// Loaded once from the stored comma-separated text, dropping empty entries and matching
        /// case-insensitively; after that, changes go through ToggleFav.
        /// </summary>
        private HashSet<string> Favs => _favs ??= new HashSet<string>(
            RegGet("fav").Split(',', StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);
        private void ToggleFav(string key)
        {
            // Remove returns false when the key is absent, so this one line flips membership: a
            // present key is removed and an absent one is added.
            if (!Favs.Remove(key)) Favs.Add(key);
            // The whole set is saved again on every toggle, and Render runs so star marks and the
            // favourites-only filter reflect the change.
            RegSet("fav", string.Join(",", Favs));
            Render();
        }

        /// <summary>
        /// A new array is built on each access. Key is the internal id that UpdateChrome and
        /// LoadTabAsync compare against; Ar and En are only display text.
        /// </summary>
        private (string Key, string Ar, string En)[] Tabs => new[]
        {
            ("cost", "الحضور والتكلفة", "Attendance & Cost"),
            ("deploy", "الانتشار اليوم", "Deployment Today"),
            ("forecast", "توقّع آخر الشهر", "Month-end Forecast"),
            ("ot", "الإضافى", "Overtime"),
            ("pending", "المعلّقات", "Pending Approvals"),
            ("compliance", "الامتثال", "Compliance"),
            ("hr", "لوحة الموارد البشرية", "HR Dashboard")
        };

        private void BuildTabs()
        {
            // Both the panel and the key-to-button map are cleared, so calling this again does not
            // duplicate buttons or keep stale entries.
            tabStrip.Children.Clear();
            _tabButtons.Clear();
            foreach (var t in Tabs)
            {
                // Copied into a local so each click handler keeps its own tab key.
                string key = t.Key;
                var b = new Button
                {
                    Content = Ar ? t.Ar : t.En,
                    Style = (Style)FindResource("PB"),
                    Height = 36,
                    Margin = new Thickness(0, 0, 8, 6),
                    FontSize = 13
                };
                // Switching tab drops show-all mode and the search text before loading, so filters
                // from the previous tab do not carry over.
                b.Click += async (_, _) => { _tab = key; _showAll = false; ClearSearch(); await LoadTabAsync(); };
                _tabButtons[key] = b;
                tabStrip.Children.Add(b);
            }
        }

        private void ApplyLanguage()
        {
            FlowDirection = Ar ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            txtPageTitle.Text    = Ar ? "تقرير الإدارة العليا" : "Executive Report";
            txtPageSubtitle.Text = Ar ? "الحضور والتكلفة والانتشار على المشاريع — نفس أرقام التطبيق" : "Attendance, cost and deployment by project — same figures as the mobile app";
            btnViewNumbers.Content = Ar ? "🔢 أرقام" : "🔢 Numbers";
            btnViewChart.Content   = Ar ? "📊 رسم بيانى" : "📊 Chart";
            btnChartPie.Content    = Ar ? "دائري" : "Pie";
            btnChartBars.Content   = Ar ? "أعمدة" : "Bars";
            btnExport.ToolTip      = Ar ? "تصدير إلى Excel" : "Export to Excel";
            btnRefresh.ToolTip     = Ar ? "تحديث" : "Refresh";
            btnToday.Content       = Ar ? "اليوم" : "Today";
            btnMonth.Content       = Ar ? "الشهر" : "Month";
            btnQuarter.Content     = Ar ? "الربع" : "Quarter";
            btnYear.Content        = Ar ? "السنة" : "Year";
            lblFrom.Text           = Ar ? "من" : "From";
            lblTo.Text             = Ar ? "إلى" : "To";
            lblGroup.Text          = Ar ? "التجميع" : "Grouping";
            chkDetail.Content      = Ar ? "تفصيلى" : "Detailed";
            btnRun.Content         = Ar ? "عرض" : "Show";
            txtSearchHint.Text     = Ar ? "بحث بالاسم أو الكود" : "Search by name or code";
            btnPinClear.Content    = Ar ? "كل المشاريع ✕" : "All projects ✕";
            // The list is rebuilt in the current language; both languages keep the same order
            // (daily, monthly, quarterly, yearly), so a position means the same grouping either
            // way.
            cmbGroup.Items.Clear();
            foreach (var g in Ar ? new[] { "يومى", "شهرى", "ربع سنوى", "سنوى" } : new[] { "Daily", "Monthly", "Quarterly", "Yearly" })
                cmbGroup.Items.Add(g);
            txtStatus.Text = Ar ? "جاهز" : "Ready";
        }

        private void UpdateChrome()
        {
            foreach (var kv in _tabButtons)
            {
                bool sel = kv.Key == _tab;
                // The selected tab is always indigo; the others follow the dark or light theme.
                kv.Value.Background = B(sel ? "#4F46E5" : (Dark ? "#1E293B" : "#E2E8F0"));
                kv.Value.Foreground = sel ? Brushes.White : B(Dark ? "#CBD5E1" : "#334155");
            }
            bool isHr = _tab == "hr";
            // المكوّنات التى لا تنطبق على اللوحة نُخفيها فعلاً ولا نكتفى بتعطيلها.
            pnlFilters.Visibility = _tab == "cost" || _tab == "ot" ? Visibility.Visible : Visibility.Collapsed;
            chkDetail.Visibility = cmbGroup.Visibility = lblGroup.Visibility = _tab == "cost" ? Visibility.Visible : Visibility.Collapsed;
            // The HR tab hides the tools, view switch, export button and main scroll area and
            // shows only its host.
            pnlTools.Visibility  = isHr ? Visibility.Collapsed : Visibility.Visible;
            bdView.Visibility    = btnExport.Visibility = isHr ? Visibility.Collapsed : Visibility.Visible;
            svMain.Visibility    = isHr ? Visibility.Collapsed : Visibility.Visible;
            hrHost.Visibility    = isHr ? Visibility.Visible : Visibility.Collapsed;
            // Only the cost and deploy tabs support drilling into a project and then a further
            // level.
            bool pinnable = _tab is "cost" or "deploy";

            string today = _tab == "deploy"
                ? (Ar ? "كل المشاريع — اليوم " : "All projects — today ") + DateTime.Today.ToString("yyyy-MM-dd")
                : (Ar ? "كل المشاريع" : "All projects");

            // سطر السياق: كل المشاريع › مشروع › موظف
            txtCrumb.Visibility = pinnable ? Visibility.Visible : Visibility.Collapsed;
            // Breadcrumb by level: 0 gives "All projects", 1 gives "All projects › <project>", 2
            // adds "› <_posName>". On deploy, today's date follows "All projects".
            txtCrumb.Text = pinnable
                ? (_level == 1 ? today + "  ›  " + _projName
                    : _level == 2 ? today + "  ›  " + _projName + "  ›  " + _posName
                    : today)
                : "";
            btnUp.Visibility = pinnable && _level > 0 ? Visibility.Visible : Visibility.Collapsed;
            // On the other data tabs, a project pinned by drilling in cost or deploy is shown as a
            // banner, so the filter stays visible after switching tabs.
            bdPin.Visibility = Pinned && (_tab == "forecast" || _tab == "ot" || _tab == "pending" || _tab == "compliance")
                ? Visibility.Visible : Visibility.Collapsed;
            txtPin.Text = (Ar ? "📌 المشروع: " : "📌 Project: ") + _projName;
            UpdateViewButtons();
            UpdateFavButton();
        }

        private void UpdateViewButtons()
        {
            bdView.Background = B(Dark ? "#1E293B" : "#E2E8F0");
            btnViewNumbers.Background = !_chart ? B("#4F46E5") : Brushes.Transparent;
            btnViewNumbers.Foreground = !_chart ? Brushes.White : B(Dark ? "#CBD5E1" : "#334155");
            btnViewChart.Background = _chart ? B("#4F46E5") : Brushes.Transparent;
            btnViewChart.Foreground = _chart ? Brushes.White : B(Dark ? "#CBD5E1" : "#334155");
            // The pie/bars choice only matters in chart view, and never on the HR tab.
            bdChartType.Visibility = _chart && _tab != "hr" ? Visibility.Visible : Visibility.Collapsed;
            bdChartType.Background = B(Dark ? "#1E293B" : "#E2E8F0");
            btnChartPie.Background = _pie ? B("#4F46E5") : Brushes.Transparent;
            btnChartPie.Foreground = _pie ? Brushes.White : B(Dark ? "#CBD5E1" : "#334155");
            btnChartBars.Background = !_pie ? B("#4F46E5") : Brushes.Transparent;
            btnChartBars.Foreground = !_pie ? Brushes.White : B(Dark ? "#CBD5E1" : "#334155");
        }

        private void UpdateFavButton()
        {
            // Amber with a filled star when the favourites-only filter is on.
            btnFav.Content = (_favOnly ? "★ " : "☆ ") + (Ar ? "المفضلة" : "Favourites");
            btnFav.Background = _favOnly ? B("#F59E0B") : B(Dark ? "#1E293B" : "#E2E8F0");
            btnFav.Foreground = _favOnly ? Brushes.White : B(Dark ? "#CBD5E1" : "#334155");
        }

        /// <summary>
        /// Pinned needs both a drill level above zero and a non-empty project code; either alone is
        /// not enough.
        /// </summary>
        private bool Pinned => _level > 0 && _proj.Length > 0;

        /// <summary>
        /// Formatted with the invariant culture so the number is written the same way in SQL text
        /// under any locale.
        /// </summary>
        private static string Cc => App.CompanyId.ToString(Inv);
        /// <summary>
        /// Doubles single quotes for SQL string literals, and null becomes an empty string; for
        /// example it's becomes it''s.
        /// </summary>
        private static string Esc(string s) => (s ?? "").Replace("'", "''");
        /// <summary>
        /// Missing or unparsable values give 0, so absent columns read as zero.
        /// </summary>
        private static decimal D(Dictionary<string, string> r, string k) { decimal v; return decimal.TryParse(r.GetValueOrDefault(k), NumberStyles.Any, Inv, out v) ? v : 0m; }
        /// <summary>
        /// If integer parsing fails, it falls back to the decimal reading and truncates: "12.5"
        /// gives 12.5 from D, then 12.
        /// </summary>
        private static int I(Dictionary<string, string> r, string k) { int v; return int.TryParse(r.GetValueOrDefault(k), NumberStyles.Any, Inv, out v) ? v : (int)D(r, k); }
        private static string S(Dictionary<string, string> r, string k) => (r.GetValueOrDefault(k) ?? "").Trim();
        /// <summary>
        /// Thousands separators with no decimals and rounding: 1234567.8 gives "1,234,568".
        /// </summary>
        private static string Money(decimal v) => v.ToString("N0", Inv);
        private static string N1(decimal v) => v.ToString("N1", Inv);

        /// <summary>تنفيذ استعلام على السيرفر.</summary>
        private static async Task<List<Dictionary<string, string>>> Q(string sql, int n, bool required = true)
        {
            // When required, a failed query throws with the server's error text. Otherwise failure
            // returns an empty list, as does a successful call with null rows.
            var (ok, rows, err) = await ServerSyncHelper.QueryFromServerAsync(sql, n);
            if (!ok && required) throw new Exception(err);
            return ok ? (rows ?? new List<Dictionary<string, string>>()) : new List<Dictionary<string, string>>();
        }

        private async Task LoadTabAsync()
        {
            // Runs before the data arrives, so the tab highlight and toolbar switch at once.
            UpdateChrome();
            if (_tab == "hr") { ShowHr(); return; }
            // Each load takes a new number; a result whose number is no longer current is dropped,
            // so a slow earlier load cannot overwrite a newer tab.
            int seq = ++_seq;
            stackMain.Children.Clear();
            stackMain.Children.Add(Muted(Ar ? "⏳ جارٍ القراءة من السيرفر..." : "⏳ Reading from the server..."));
            UpdateStatus(Ar ? "جارٍ القراءة من السيرفر..." : "Reading from the server...", true);
            // Disabled while loading. The finally block re-enables them only for the newest load,
            // so an older load finishing late leaves them off while a newer one runs.
            btnRefresh.IsEnabled = btnRun.IsEnabled = false;
            try
            {
                var m = _tab switch
                {
                    "deploy" => await BuildDeployAsync(),
                    "forecast" => await BuildForecastAsync(),
                    "ot" => await BuildOvertimeAsync(),
                    "pending" => await BuildPendingAsync(),
                    "compliance" => await BuildComplianceAsync(),
                    _ => await BuildCostAsync()
                };
                if (seq != _seq) return;
                _model = m;
                UpdateChrome();
                Render();
                UpdateStatus((Ar ? "تم التحديث " : "Updated ") + DateTime.Now.ToString("HH:mm", Inv), true);
            }
            catch (Exception e)
            {
                // Errors from superseded loads are ignored too; a current failure clears _model so
                // the previous tab's figures are not kept.
                if (seq != _seq) return;
                _model = null;
                stackMain.Children.Clear();
                stackMain.Children.Add(Card(Muted((Ar ? "تعذّرت القراءة من السيرفر — تأكد من الاتصال بالإنترنت.\n" : "Could not read from the server — check the internet connection.\n") + e.Message), false));
                UpdateStatus(e.Message, false);
            }
            finally { if (seq == _seq) btnRefresh.IsEnabled = btnRun.IsEnabled = true; }
        }

        /// <summary>لوحة HR = نفس صفحة Employee4 اللى جوه السيستم.</summary>
        private void ShowHr()
        {
            try
            {
                // The HR page is created once and reused across tab switches. Its close and
                // minimize buttons are hidden because it lives inside this page.
                if (_hr == null)
                {
                    var p = new HrMonthlyDashboardPage();
                    p.btnClose.Visibility = Visibility.Collapsed;
                    p.btnMinimize.Visibility = Visibility.Collapsed;
                    _hr = p;
                }
                // If building the page throws, the error goes to the status line instead of
                // stopping the tab switch.
                hrHost.Content = _hr;
            }
            catch (Exception e) { UpdateStatus(e.Message, false); }
        }
    }
}
