/*
 * Shows a company-scoped list of request instances that can be filtered by status, and when a row
 * is selected it builds a timeline of that request's approval actions. The constructor checks
 * access, copies the app-wide language and theme flags, binds the grid to an observable
 * collection, fills the status combo and runs the first query. LoadData rebuilds the collection
 * from request_instances joined to type and employee names. Selecting a grid row queries
 * request_approvals for that row's code and adds one coloured card per action to the timeline
 * panel. Query errors are caught and reported through UpdateStatus instead of propagating.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Tools;

namespace Work_Hub.Organization
{
    /// <summary>
    /// Row model bound to the grid; Status keeps the raw database value used by logic, while
    /// StatusDisplay holds the icon-prefixed localized label.
    /// </summary>
    public class PathRow
    {
        public string Code { get; set; } = "";
        public string Requester { get; set; } = "";
        public string TypeName { get; set; } = "";
        public string Title { get; set; } = "";
        public string Status { get; set; } = "";
        public string StatusDisplay { get; set; } = "";
    }

    public partial class ApprovalPathReportPage : UserControl, IThemeable
    {
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Bound once as the grid's ItemsSource; LoadData clears and refills this same instance
        /// rather than replacing it, so the binding stays live.
        /// </summary>
        private readonly ObservableCollection<PathRow> _items = new ObservableCollection<PathRow>();

        public ApprovalPathReportPage()
        {
            InitializeComponent();
            // If access is refused, the constructor returns here, so no data is loaded and the
            // button rules are never attached.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "organization", true)) return;
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "organization");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            dgData.ItemsSource = _items;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // The filter must be filled before LoadData, which reads the selected item's Tag; at
            // index 0 the Tag is empty and no status clause is added.
            LoadStatusFilter();
            LoadData();
        }

        /// <summary>
        /// Each item's Tag carries the raw status value compared with ri.status, and the first
        /// item's empty Tag means no filtering. Clearing and re-adding raises selection changes,
        /// which CmbStatus_Changed ignores until the page is loaded.
        /// </summary>
        private void LoadStatusFilter()
        {
            cmbStatus.Items.Clear();
            cmbStatus.Items.Add(new ComboBoxItem { Content = _language == 0 ? "كل الحالات" : "All", Tag = "" });
            cmbStatus.Items.Add(new ComboBoxItem { Content = _language == 0 ? "قيد الموافقة" : "Pending", Tag = "Pending" });
            cmbStatus.Items.Add(new ComboBoxItem { Content = _language == 0 ? "معتمد" : "Approved", Tag = "Approved" });
            cmbStatus.Items.Add(new ComboBoxItem { Content = _language == 0 ? "مرفوض" : "Rejected", Tag = "Rejected" });
            cmbStatus.Items.Add(new ComboBoxItem { Content = _language == 0 ? "مُرجع" : "Returned", Tag = "Returned" });
            cmbStatus.SelectedIndex = 0;
        }

        private void LoadData()
        {
            // Both the list and the timeline are cleared first, so a failed query leaves an empty
            // view instead of stale rows.
            _items.Clear();
            pnlTimeline.Children.Clear();
            try
            {
                // The type name column follows the UI language; when that name is null, ISNULL
                // falls back to the type code, and the requester likewise falls back to the raw
                // employee id.
                string nameCol = _language == 0 ? "rt.name_ar" : "rt.name_en";
                string statusFilter = (cmbStatus.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
                // Example: selecting "Approved" yields " AND ri.status=N'Approved'"; the empty Tag
                // yields no clause, listing every non-deleted request of the current company,
                // newest Id first.
                string where = !string.IsNullOrEmpty(statusFilter) ? $" AND ri.status=N'{EscapeSql(statusFilter)}'" : "";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ri.request_code, ri.title, ri.status,
                           ISNULL({nameCol}, ri.request_type_code) AS type_name,
                           ISNULL(e.full_name_ar, ri.emp_id) AS requester
                    FROM request_instances ri
                    LEFT JOIN request_types rt ON rt.code=ri.request_type_code
                    LEFT JOIN employees e ON e.emp_code = ri.emp_id
                    WHERE ISNULL(ri.is_deleted,0)=0 AND ri.company_id={App.CompanyId}{where}
                    ORDER BY ri.Id DESC");
                foreach (DataRow r in dt.Rows)
                {
                    string st = r["status"]?.ToString() ?? "";
                    _items.Add(new PathRow
                    {
                        Code = r["request_code"]?.ToString() ?? "",
                        Requester = r["requester"]?.ToString() ?? "",
                        TypeName = r["type_name"]?.ToString() ?? "",
                        Title = r["title"]?.ToString() ?? "",
                        Status = st,
                        StatusDisplay = StatusText(st)
                    });
                }
                // The count covers only the rows returned under the current filter.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} طلب" : $"{_items.Count} requests";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Known statuses get an icon and localized label; any other value is shown unchanged.
        /// "Draft" is labelled here even though the filter combo offers no Draft item.
        /// </summary>
        private string StatusText(string s) => s switch
        {
            "Pending" => _language == 0 ? "⏳ قيد الموافقة" : "⏳ Pending",
            "Approved" => _language == 0 ? "✅ معتمد" : "✅ Approved",
            "Rejected" => _language == 0 ? "❌ مرفوض" : "❌ Rejected",
            "Returned" => _language == 0 ? "↩ مُرجع" : "↩ Returned",
            "Draft" => _language == 0 ? "📝 مسودة" : "📝 Draft",
            _ => s
        };

        /// <summary>
        /// The panel is cleared before the type check, so deselecting a row, or a reload that
        /// empties the grid, leaves the timeline empty.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            pnlTimeline.Children.Clear();
            if (dgData.SelectedItem is not PathRow row) return;
            try
            {
                // Actions are ordered by action_date rather than step_order, so the cards follow
                // the order things happened; an approver with no match in pass shows as an empty
                // name.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ra.step_order, ra.action, ra.comment, ra.action_date,
                           ISNULL(p.name, '') AS approver
                    FROM request_approvals ra
                    LEFT JOIN pass p ON p.code = ra.approver_id
                    WHERE ra.request_code=N'{EscapeSql(row.Code)}' AND ISNULL(ra.is_deleted,0)=0 AND ra.company_id={App.CompanyId}
                    ORDER BY ra.action_date");
                // With no actions, a single placeholder line is shown and card building is
                // skipped.
                if (dt.Rows.Count == 0)
                {
                    pnlTimeline.Children.Add(new TextBlock
                    {
                        Text = _language == 0 ? "لم يتخذ أي إجراء بعد" : "No actions yet",
                        Foreground = TB("#94A3B8"), FontSize = 13, Margin = new Thickness(0, 8, 0, 0)
                    });
                    return;
                }
                foreach (DataRow r in dt.Rows)
                {
                    string action = r["action"]?.ToString() ?? "";
                    string actionText = action switch
                    {
                        "Approve" => _language == 0 ? "وافق" : "Approved",
                        "Reject" => _language == 0 ? "رفض" : "Rejected",
                        "Return" => _language == 0 ? "أرجع" : "Returned",
                        _ => action
                    };
                    // The same action picks both the border and title colour; an unknown action
                    // gets the neutral gray and keeps its raw text.
                    string actColor = action switch
                    {
                        "Approve" => "#16A34A",
                        "Reject" => "#DC2626",
                        "Return" => "#D97706",
                        _ => "#475569"
                    };
                    string who = r["approver"]?.ToString() ?? "";
                    // Null dates and step numbers become "" and 0, so a card still renders, for
                    // example as "Step 0 — Approved" when step_order is missing.
                    string date = r["action_date"] == DBNull.Value ? "" : Convert.ToDateTime(r["action_date"]).ToString("yyyy-MM-dd HH:mm");
                    string comment = r["comment"]?.ToString() ?? "";
                    int step = r["step_order"] != DBNull.Value ? Convert.ToInt32(r["step_order"]) : 0;

                    var border = new Border
                    {
                        Background = TB("#F8FAFC"), BorderBrush = TB(actColor), BorderThickness = new Thickness(3, 0, 0, 0),
                        CornerRadius = new CornerRadius(6), Padding = new Thickness(10, 8, 10, 8), Margin = new Thickness(0, 0, 0, 6)
                    };
                    var sp = new StackPanel();
                    sp.Children.Add(new TextBlock
                    {
                        Text = $"{(_language == 0 ? "خطوة" : "Step")} {step} — {actionText}",
                        FontWeight = FontWeights.SemiBold, FontSize = 13, Foreground = TB(actColor)
                    });
                    sp.Children.Add(new TextBlock
                    {
                        Text = $"{who} • {date}", FontSize = 11, Foreground = TB("#64748B"), Margin = new Thickness(0, 2, 0, 0)
                    });
                    // The comment line is added only when it has non-whitespace text.
                    if (!string.IsNullOrWhiteSpace(comment))
                        sp.Children.Add(new TextBlock
                        {
                            Text = comment, FontSize = 12, Foreground = TB("#334155"), TextWrapping = TextWrapping.Wrap,
                            Margin = new Thickness(0, 3, 0, 0)
                        });
                    border.Child = sp;
                    pnlTimeline.Children.Add(border);
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The IsLoaded guard skips reloads fired while the combo is being filled during
        /// construction, where LoadData is already called explicitly.
        /// </summary>
        private void CmbStatus_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) LoadData(); }
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();
        private void BtnHelp_Click(object s, RoutedEventArgs e)
            => msgs.Show(_language == 0
                ? "تقرير بكل الطلبات ومسار موافقتها: مين وافق/رفض/أرجع وإمتى وبأي ملاحظة. فلتر بالحالة من فوق."
                : "Report of all requests and their approval path: who approved/rejected/returned, when, with notes. Filter by status above.");
        /// <summary>
        /// Only hides the control; its loaded rows and selection stay in place.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop host window, closing is handed to it; otherwise the page detaches
            // itself from a ContentControl parent, and under any other parent nothing happens.
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are swallowed so the inline status text and indicator are still
            // updated.
            try { Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Creates a new brush on each call from a "#RRGGBB" string.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Recolours only the page background, the two cards and the title; timeline cards use
        /// fixed colours whatever the theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            mainGrid.Background = TB(isDarkMode ? "#0F172A" : "#F1F5F9");
            cardForm.Background = isDarkMode ? TB("#1E293B") : Brushes.White;
            headerCard.Background = isDarkMode ? TB("#1E293B") : Brushes.White;
            txtPageTitle.Foreground = isDarkMode ? TB("#F1F5F9") : TB("#1E293B");
        }

        /// <summary>
        /// Language 0 switches to right-to-left layout and the matching texts, and any other value
        /// uses English. Refilling the status combo at the end relabels its items in the current
        /// language.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "تقرير مسار الموافقات";
                txtPageSubtitle.Text = "كل الطلبات ومسار موافقتها خطوة بخطوة";
                lblListTitle.Text = "الطلبات";
                colCode.Header = "الكود"; colReq.Header = "مقدّم الطلب"; colType.Header = "النوع";
                colTitle.Header = "العنوان"; colStatus.Header = "الحالة";
                lblTimeline.Text = "مسار الموافقة";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Approval Path Report";
                txtPageSubtitle.Text = "All requests and their step-by-step approval path";
                lblListTitle.Text = "Requests";
                colCode.Header = "Code"; colReq.Header = "Requester"; colType.Header = "Type";
                colTitle.Header = "Title"; colStatus.Header = "Status";
                lblTimeline.Text = "Approval Path";
                txtStatus.Text = "Ready";
            }
            LoadStatusFilter();
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside an N'...' literal; null becomes an
        /// empty string.
        /// </summary>
        private static string EscapeSql(string s) => (s ?? "").Replace("'", "''");
    }
}
