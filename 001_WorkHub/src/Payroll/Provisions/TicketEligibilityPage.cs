/*
 * Shows which employees are entitled to air tickets and when each one is next due, as of a chosen
 * date. LoadAsync fetches every eligibility row for that date and a "soon" window and keeps them
 * in _rows. Fill then redraws the grid from those rows through the status and search filters, and
 * Val maps each column key to a cell value. Changing a filter only redraws; a new date or window
 * needs the Show button. The selected grid row can start a prefilled reimbursement claim, and the
 * filtered rows can be exported to Excel.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Payroll.Provisions
{
    public class TicketEligibilityPage : UserControl, IThemeable
    {
        /// <summary>
        /// Screen name used for the access check and shared with other code in the assembly.
        /// </summary>
        internal const string Form = "TicketEligibilityForm";
        bool _isDarkMode;
        private SyncService _sync;
        private readonly DataGrid _dg = ProvisionUi.MakeGrid(false);
        private readonly TextBlock _lblSummary = new TextBlock { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 4) };
        private readonly TextBlock _lblStatus = new TextBlock { Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap };
        private readonly ComboBox _cmbState = new ComboBox { Width = 170, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
        private readonly DatePicker _dpAsOf = new DatePicker { Width = 130, Height = 32, SelectedDate = System.DateTime.Today, Margin = new Thickness(0, 0, 8, 0) };
        private readonly TextBox _txtSoon = new TextBox { Width = 50, Height = 32, Text = "60", VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
        private readonly TextBox _txtSearch = new TextBox { Width = 180, Height = 32, VerticalContentAlignment = VerticalAlignment.Center };
        private Grid _root = new Grid();
        /// <summary>
        /// Last loaded result set; filtering, the summary, NewClaim and export all read from this
        /// list.
        /// </summary>
        private List<ProvisionService.Eligibility> _rows = new List<ProvisionService.Eligibility>();

        /// <summary>
        /// When access is denied the constructor returns before Build, so Content stays unset,
        /// nothing loads and no theme is applied.
        /// </summary>
        public TicketEligibilityPage()
        {
            _isDarkMode = App.IsDarkMode;
            FlowDirection = ProvisionUi.Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (!PermissionGate.RequireAccess(this, "payroll", Form, true)) return;
            // Any failure building the sync service is swallowed, leaving _sync null; NewClaim
            // passes it on as is.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }

            ProvisionService.EnsureLocal();
            Build();
            // Not awaited, so construction finishes before data arrives; LoadAsync catches its own
            // exceptions and reports them in the status line.
            _ = LoadAsync();
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Turns a state code into a localized label with a colour marker; an unknown code is shown
        /// unchanged.
        /// </summary>
        static string StateText(string s) => s switch
        {
            "Due" => ProvisionUi.Ar ? "🔴 مستحق" : "🔴 Due",
            "Soon" => ProvisionUi.Ar ? "🟠 قريب" : "🟠 Soon",
            "NotYet" => ProvisionUi.Ar ? "🟢 لم يحن" : "🟢 Not yet",
            "NoFare" => ProvisionUi.Ar ? "⚪ بلا سعر" : "⚪ No fare",
            _ => s
        };

        /// <summary>بناء الواجهة.</summary>
        private void Build()
        {
            var outer = ProvisionUi.Header(this, ProvisionUi.Ar ? "🗓️ استحقاق تذاكر الطيران" : "🗓️ Air Ticket Eligibility",
                ProvisionUi.Ar ? "الموظفون المستحقون لتذاكر الطيران: آخر تذكرة، والاستحقاق التالي، وسعر التذكرة، ورصيد مخصصها."
                               : "Employees entitled to air tickets: last ticket, next due date, ticket fare and its provision balance.",
                "eligibility");

            // The empty Tag means "no status filter"; the other items carry the raw state code
            // that Filtered compares against.
            _cmbState.Items.Add(new ComboBoxItem { Content = ProvisionUi.Ar ? "الكل" : "All", Tag = "" });
            foreach (var s in new[] { "Due", "Soon", "NotYet", "NoFare" })
                _cmbState.Items.Add(new ComboBoxItem { Content = StateText(s), Tag = s });
            _cmbState.SelectedIndex = 0;
            // Status and search changes only re-filter the rows already in _rows; they never query
            // again.
            _cmbState.SelectionChanged += (_, _) => Fill();

            var bar = new WrapPanel();
            bar.Children.Add(ProvisionUi.L(ProvisionUi.Ar ? "حتى تاريخ:" : "As of:"));
            bar.Children.Add(_dpAsOf);
            bar.Children.Add(ProvisionUi.L(ProvisionUi.Ar ? "قريب خلال (يوم):" : "Soon within (days):"));
            bar.Children.Add(_txtSoon);
            bar.Children.Add(ProvisionUi.L(ProvisionUi.Ar ? "الحالة:" : "Status:"));
            bar.Children.Add(_cmbState);
            bar.Children.Add(ProvisionUi.L(ProvisionUi.Ar ? "بحث:" : "Search:"));
            bar.Children.Add(_txtSearch);
            _txtSearch.TextChanged += (_, _) => Fill();
            outer.Children.Add(bar);

            var actions = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
            actions.Children.Add(ProvisionUi.Btn(ProvisionUi.Ar ? "🔍 عرض" : "🔍 Show", "#2563EB", async (_, _) => await LoadAsync()));
            // The claim button appears only with add rights on the claims screen; NewClaim does
            // not check this again.
            if (PermissionGate.CanAddScreen("payroll", "TicketClaimsForm"))
                actions.Children.Add(ProvisionUi.Btn(ProvisionUi.Ar ? "✈️ طلب تعويض" : "✈️ New claim", "#16A34A", (_, _) => NewClaim()));
            actions.Children.Add(ProvisionUi.Btn(ProvisionUi.Ar ? "📤 Excel" : "📤 Excel", "#0F766E", (_, _) => DoExport()));
            outer.Children.Add(actions);

            // _root is replaced here, so ApplyTheme colours the built layout only after Build has
            // run.
            _root = ProvisionUi.Layout(outer, _lblSummary, _dg, _lblStatus);
            Content = _root;
        }

        private async Task LoadAsync()
        {
            // A cleared date picker falls back to today.
            var asOf = _dpAsOf.SelectedDate?.Date ?? System.DateTime.Today;
            // Non-numeric or negative input falls back to 60: "abc" or "-5" gives 60, and " 30 "
            // gives 30.
            int soon = int.TryParse((_txtSoon.Text ?? "").Trim(), out var so) && so >= 0 ? so : 60;
            ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "⏳ جارٍ التحميل…" : "⏳ Loading…", true);
            try
            {
                // The query runs on a worker thread; the code after the await resumes on the UI
                // thread, so Fill can touch controls.
                _rows = await Task.Run(() => ProvisionService.TicketEligibility(asOf, soon));
                Fill();
                ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? $"حتى {asOf:yyyy-MM-dd}" : $"As of {asOf:yyyy-MM-dd}", true);
            }
            catch (System.Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
        }

        static string RuleText(string r) => r switch
        {
            "OneYear" => ProvisionUi.Ar ? "كل سنة" : "Every year",
            "TwoYears" => ProvisionUi.Ar ? "كل سنتين" : "Every two years",
            _ => r
        };

        static readonly ProvisionUi.ColDef[] Cols =
        {
            new ProvisionUi.ColDef("ee",     "الرقم الوظيفي",    "EE No",               XlsxBook.Kind.Text),
            new ProvisionUi.ColDef("name",   "الموظف",           "Employee",            XlsxBook.Kind.Text),
            new ProvisionUi.ColDef("hire",   "تاريخ التعيين",    "Joining date",        XlsxBook.Kind.Center),
            new ProvisionUi.ColDef("rule",   "الاستحقاق",        "Entitlement",         XlsxBook.Kind.Text),
            new ProvisionUi.ColDef("last",   "آخر تذكرة",        "Last ticket",         XlsxBook.Kind.Center),
            new ProvisionUi.ColDef("next",   "الاستحقاق التالي", "Next due",            XlsxBook.Kind.Center),
            new ProvisionUi.ColDef("left",   "الأيام المتبقية",  "Days left",           XlsxBook.Kind.Int),
            new ProvisionUi.ColDef("fare",   "سعر التذكرة",      "Ticket fare",         XlsxBook.Kind.Money),
            new ProvisionUi.ColDef("bal",    "رصيد المخصص",      "Provision balance",   XlsxBook.Kind.Money),
            new ProvisionUi.ColDef("state",  "الحالة",           "Status",              XlsxBook.Kind.Text)
        };

        /// <summary>
        /// Maps a column key from Cols to a cell value for both the grid and the export. EE No
        /// falls back to Emp when Ee is empty, a missing last ticket shows a "none" marker, and an
        /// unknown key yields null.
        /// </summary>
        private static object? Val(ProvisionService.Eligibility e, string k) => k switch
        {
            "ee" => e.Ee.Length > 0 ? e.Ee : e.Emp,
            "name" => e.Name,
            "hire" => e.Hire?.ToString("yyyy-MM-dd") ?? "",
            "rule" => RuleText(e.Rule),
            "last" => e.LastTicket?.ToString("yyyy-MM-dd") ?? (ProvisionUi.Ar ? "— لم يسافر —" : "— none —"),
            "next" => e.NextDue?.ToString("yyyy-MM-dd") ?? "",
            "left" => e.DaysLeft,
            "fare" => e.Fare,
            "bal" => e.Balance,
            "state" => StateText(e.State),
            _ => null
        };

        /// <summary>
        /// Both filters apply together. Status must match the code exactly, while search is a
        /// case-insensitive substring test over Ee, Emp and Name joined by spaces.
        /// </summary>
        private IEnumerable<ProvisionService.Eligibility> Filtered()
        {
            var st = (_cmbState.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            var q = (_txtSearch.Text ?? "").Trim();
            return _rows.Where(e =>
                (st.Length == 0 || e.State == st)
                && (q.Length == 0 || (e.Ee + " " + e.Emp + " " + e.Name).Contains(q, System.StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>التعبئة.</summary>
        private void Fill()
        {
            // A fresh table is built on every call, so the grid always reflects the current
            // filters applied to the current _rows.
            var dt = ProvisionUi.Table(Cols, false, true);
            foreach (var e in Filtered().ToList())
                ProvisionUi.AddRow(dt, Cols, e.Emp, k => Val(e, k), false);
            _dg.ItemsSource = dt.DefaultView;
            // The counts and the due total come from all of _rows, not the filtered view. For
            // example, two Due rows with fares 1200 and 800 show a value due of 2,000.00 whatever
            // the filters are.
            _lblSummary.Text = ProvisionUi.Ar
                ? $"المستحقون للتذاكر: {_rows.Count:N0} · مستحق الآن: {_rows.Count(x => x.State == "Due"):N0} · قريب: {_rows.Count(x => x.State == "Soon"):N0} · بلا سعر: {_rows.Count(x => x.State == "NoFare"):N0} · قيمة المستحق الآن: {_rows.Where(x => x.State == "Due").Sum(x => x.Fare):N2}"
                : $"Ticket-entitled: {_rows.Count:N0} · Due now: {_rows.Count(x => x.State == "Due"):N0} · Soon: {_rows.Count(x => x.State == "Soon"):N0} · No fare: {_rows.Count(x => x.State == "NoFare"):N0} · Value due now: {_rows.Where(x => x.State == "Due").Sum(x => x.Fare):N2}";
        }

        /// <summary>تسجيل طلب تعويض لهذا الموظف بسعر تذكرته.</summary>
        private void NewClaim()
        {
            // If no row is selected the key is empty, no Emp matches, and the user is asked to
            // pick an employee.
            var key = (_dg.SelectedItem as DataRowView)?["_key"]?.ToString() ?? "";
            var e = _rows.FirstOrDefault(x => x.Emp == key);
            if (e == null) { ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "اختر موظفاً" : "Select an employee", false); return; }
            // The claim is prefilled with the employee's fare and today's date.
            var claim = new ProvisionService.Claim { Emp = e.Emp, Amount = e.Fare, ClaimDate = System.DateTime.Today };
            // Success is reported only when EditClaim returns true.
            if (TicketClaimsPage.EditClaim(this, _sync, claim, ProvisionUi.Employees(false)))
                ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "✓ سُجّل الطلب — اعتمده من «تعويض تذاكر الطيران»." : "✓ Claim recorded — approve it in «Air Ticket Reimbursement».", true);
        }

        /// <summary>تنفيذ التصدير.</summary>
        private void DoExport()
        {
            // The guard looks at all loaded rows, but the export takes Filtered(), so filters that
            // hide every row still produce a file with no data rows.
            if (_rows.Count == 0) { ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "لا توجد بيانات للتصدير" : "Nothing to export", false); return; }
            try
            {
                // The "as of" line reads the picker's current date, which may differ from the date
                // the rows were loaded for if the picker changed without pressing Show.
                ProvisionUi.Export(this, "AirTicketEligibility.xlsx",
                    ProvisionUi.Ar ? "استحقاق تذاكر الطيران" : "Air Ticket Eligibility",
                    new List<string> { (ProvisionUi.Ar ? "حتى " : "As of ") + (_dpAsOf.SelectedDate ?? System.DateTime.Today).ToString("yyyy-MM-dd") },
                    Cols, Filtered().Select(e => (System.Func<string, object?>)(k => Val(e, k))).ToList());
            }
            catch (System.Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
        }

        /// <summary>
        /// Only the root background follows the theme; the flag is stored for later use.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            _root.Background = ProvisionUi.B(isDarkMode ? "#0F172A" : "#F1F5F9");
        }
    }
}
