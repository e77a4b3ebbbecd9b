/*
 * Shows the signed-in user's own workflow requests, lets them submit new ones, and shows the
 * approval history of the selected request. The constructor runs in a fixed order: permission
 * check, language and theme, grid binding, then the employee lookup, request types and request
 * list. The employee code found by ResolveEmp is shared by two paths: it widens the list filter in
 * LoadData and is passed as the employee to WorkflowEngine.Submit. Selecting a grid row rebuilds
 * the timeline panel from request_approvals. RequestTypeItem is a separate data holder for
 * request-type fields with defaults.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;

namespace Work_Hub.Organization
{
    /// <summary>
    /// 📨 طلباتي — واجهة الموظف
    /// </summary>
    public partial class MyRequestsPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// 0 selects the Arabic strings and right-to-left layout; any other value selects English.
        /// It is read once from App in the constructor and checked by every text-producing method.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Bound to the grid only once. LoadData clears and refills this same collection, so the
        /// grid updates without being rebound.
        /// </summary>
        private readonly ObservableCollection<RequestRow> _items = new();
        /// <summary>
        /// Stays empty when the lookup returns null or throws. LoadData then filters by created_by
        /// alone, and Submit receives an empty employee code.
        /// </summary>
        private string _empCode = "";

        public MyRequestsPage()
        {
            InitializeComponent();
            // When access is refused, the constructor stops here. Nothing is bound or loaded, and
            // the Loaded handler is never attached.
            if (!Services.PermissionGate.RequireAccess(this, "organization", true)) return;
            // Button permissions are applied on Loaded rather than at once, so the buttons exist
            // in the loaded visual tree.
            Loaded += (_, _) => Services.PermissionGate.ApplyToButtons(this, "organization");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            dgData.ItemsSource = _items;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // ResolveEmp must run before LoadData, because the list query reads _empCode.
            ResolveEmp();
            LoadTypes();
            LoadData();
        }

        private void ResolveEmp()
        {
            // A null result and any exception both leave _empCode as "".
            try { _empCode = DatabaseHelper.ExecuteScalar<string>($"SELECT TOP 1 emp_code FROM pass WHERE code=N'{App.UserCode}'") ?? ""; }
            catch { _empCode = ""; }
        }

        private void LoadTypes()
        {
            try
            {
                // The ISNULL in the query falls back to name_ar when the chosen language column is
                // null.
                string col = _language == 0 ? "name_ar" : "name_en";
                var list = new List<KeyValuePair<string, string>>();
                // is_deleted and is_active are compared as lowercase text, so both 1 and 'true'
                // count. A null is_deleted counts as not deleted, and a null is_active counts as
                // active.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL({col},name_ar) AS tn FROM request_types WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') AND company_id={App.CompanyId} ORDER BY code").Rows)
                {
                    // Key is the type code and Value the display name; null columns become "".
                    list.Add(new KeyValuePair<string, string>(r["code"]?.ToString() ?? "", r["tn"]?.ToString() ?? ""));
                }
                cmbType.ItemsSource = list;
                // With no types, nothing is selected, and BtnSubmit_Click stops at its "select a
                // type" prompt.
                if (list.Count > 0) cmbType.SelectedIndex = 0;
            }
            catch { }
        }

        private void LoadData()
        {
            // Cleared before the query, so a failed load leaves an empty grid instead of stale
            // rows.
            _items.Clear();
            try
            {
                // ✅ طلباتى = المقدمة بحساب هذا المستخدم أو بحساب موظفه (created_by محلى ومش متزامن:
                //    طلب من الجوال/التوأم/جهاز تانى كان بيتقدم لكن صفحة الطلبات ما تعرضوش إطلاقاً)
                string typeCol = _language == 0 ? "rt.name_ar" : "rt.name_en";
                // total_steps counts the request's non-deleted workflow steps. The emp_id
                // alternative is appended only when _empCode is non-empty, with single quotes
                // doubled. Rows come newest first by Id.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ri.request_code, ri.title, ri.current_step, ri.workflow_code, ri.status,
                           ISNULL({typeCol}, ri.request_type_code) AS type_name,
                           (SELECT COUNT(*) FROM workflow_steps ws WHERE ws.workflow_code=ri.workflow_code AND ISNULL(ws.is_deleted,0)=0) AS total_steps
                    FROM request_instances ri
                    LEFT JOIN request_types rt ON rt.code = ri.request_type_code
                    WHERE ISNULL(ri.is_deleted,0)=0 AND ri.company_id={App.CompanyId}
                      AND (ri.created_by={App.UserCode}{(string.IsNullOrEmpty(_empCode) ? "" : " OR ri.emp_id=N'" + _empCode.Replace("'", "''") + "'")})
                    ORDER BY ri.Id DESC");
                foreach (DataRow r in dt.Rows)
                {
                    // A null current_step defaults to 1 and a null total to 0. Example: a Pending
                    // request at step 2 of a three-step workflow shows "2 / 3". Any other status
                    // shows "—".
                    int cur = r["current_step"] != DBNull.Value ? Convert.ToInt32(r["current_step"]) : 1;
                    int total = r["total_steps"] != DBNull.Value ? Convert.ToInt32(r["total_steps"]) : 0;
                    string st = r["status"]?.ToString() ?? "";
                    _items.Add(new RequestRow
                    {
                        Code = r["request_code"]?.ToString() ?? "",
                        Title = r["title"]?.ToString() ?? "",
                        TypeName = r["type_name"]?.ToString() ?? "",
                        CurrentStep = cur,
                        WorkflowCode = r["workflow_code"]?.ToString() ?? "",
                        Status = st,
                        StepDisplay = st == "Pending" ? $"{cur} / {total}" : "—",
                        StatusDisplay = StatusText(st),
                    });
                }
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} طلب" : $"{_items.Count} requests";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Known statuses get an icon and localized text; any other value is shown as stored.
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

        private void BtnSubmit_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // The type must be chosen before the title is checked. Details are optional and
                // sent trimmed.
                string type = cmbType.SelectedValue?.ToString() ?? "";
                if (string.IsNullOrEmpty(type)) { Tools.msgs.Show(_language == 0 ? "اختر نوع الطلب" : "Select a request type"); return; }
                string title = txtTitle.Text?.Trim() ?? "";
                if (string.IsNullOrEmpty(title)) { Tools.msgs.Show(_language == 0 ? "أدخل عنوان الطلب" : "Enter a title"); return; }

                // The returned request code appears in the status message. The form is then
                // cleared and the list reloaded to include the new request.
                string code = Services.WorkflowEngine.Submit(type, _empCode, title, txtDetails.Text?.Trim() ?? "", "");
                UpdateStatus(_language == 0 ? "✅ تم إرسال الطلب: " + code : "✅ Submitted: " + code, true);
                txtTitle.Text = ""; txtDetails.Text = "";
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // The panel is cleared before the type check, so deselecting a row leaves the timeline
            // empty.
            pnlTimeline.Children.Clear();
            if (dgData.SelectedItem is not RequestRow r) return;
            try
            {
                // Actions are listed in ascending action_date order. The approver name comes from
                // pass and is "" when no row matches.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ra.step_order, ra.action, ra.comment, ra.action_date,
                           ISNULL(p.name, '') AS approver
                    FROM request_approvals ra
                    LEFT JOIN pass p ON p.code = ra.approver_id
                    WHERE ra.request_code=N'{(r.Code ?? "").Replace("'", "''")}' AND ISNULL(ra.is_deleted,0)=0 AND ra.company_id={App.CompanyId}
                    ORDER BY ra.action_date");
                // With no approvals yet, one placeholder line is shown instead of cards.
                if (dt.Rows.Count == 0)
                {
                    pnlTimeline.Children.Add(new TextBlock
                    {
                        Text = _language == 0 ? "لا توجد إجراءات بعد" : "No actions yet",
                        Foreground = TB("#94A3B8"), FontSize = 13, Margin = new Thickness(0, 8, 0, 0)
                    });
                    return;
                }
                foreach (DataRow ar in dt.Rows)
                {
                    string act = ar["action"]?.ToString() ?? "";
                    string actTxt = act switch
                    {
                        "Approve" => _language == 0 ? "وافق" : "Approved",
                        "Reject" => _language == 0 ? "رفض" : "Rejected",
                        "Return" => _language == 0 ? "أرجع" : "Returned",
                        _ => act
                    };
                    // Approve is green, Reject red, Return amber; any other action keeps its raw
                    // text and a gray color.
                    string color = act switch { "Approve" => "#16A34A", "Reject" => "#DC2626", "Return" => "#D97706", _ => "#475569" };
                    string appr = ar["approver"]?.ToString() ?? "";
                    // A null date shows as "", otherwise as "yyyy-MM-dd HH:mm".
                    string date = ar["action_date"] == DBNull.Value ? "" : Convert.ToDateTime(ar["action_date"]).ToString("yyyy-MM-dd HH:mm");
                    string comment = ar["comment"]?.ToString() ?? "";
                    // A missing step_order shows as step 0.
                    int step = ar["step_order"] != DBNull.Value ? Convert.ToInt32(ar["step_order"]) : 0;

                    // Each action becomes a card with a 3-pixel left border in the action's color.
                    var card = new Border
                    {
                        Background = TB("#F8FAFC"),
                        BorderBrush = TB(color),
                        BorderThickness = new Thickness(3, 0, 0, 0),
                        CornerRadius = new CornerRadius(6),
                        Padding = new Thickness(10, 8, 10, 8),
                        Margin = new Thickness(0, 0, 0, 6)
                    };
                    var stack = new StackPanel();
                    stack.Children.Add(new TextBlock
                    {
                        Text = $"{(_language == 0 ? "خطوة" : "Step")} {step} — {actTxt}",
                        FontWeight = FontWeights.SemiBold,
                        FontSize = 13,
                        Foreground = TB(color)
                    });
                    stack.Children.Add(new TextBlock
                    {
                        Text = $"{appr} • {date}",
                        FontSize = 11,
                        Foreground = TB("#64748B"),
                        Margin = new Thickness(0, 2, 0, 0)
                    });
                    // The comment line is added only when the comment holds non-whitespace text.
                    if (!string.IsNullOrWhiteSpace(comment))
                        stack.Children.Add(new TextBlock
                        {
                            Text = comment,
                            FontSize = 12,
                            Foreground = TB("#334155"),
                            TextWrapping = TextWrapping.Wrap,
                            Margin = new Thickness(0, 3, 0, 0)
                        });
                    card.Child = stack;
                    pnlTimeline.Children.Add(card);
                }
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
            => Tools.msgs.Show(_language == 0
                ? "اختر نوع الطلب واكتب العنوان والتفاصيل واضغط إرسال. تابع حالة كل طلب وسجل الموافقات من القائمة."
                : "Pick a request type, enter title/details and submit. Track each request's status and approval timeline.");

        /// <summary>
        /// Only hides the page; its fields, list and selection stay as they were.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // When the hosting window is of type desktop, closing is delegated to it. Otherwise
            // the page removes itself from a ContentControl parent. With neither, nothing happens.
            if (Window.GetWindow(this) is desktop dt) dt.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored, so the status text and indicator below are still
            // updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green marks success and red marks failure, matching the ok flag.
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Builds a new brush from a hex string on each call. A malformed string throws from
        /// ColorConverter.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Also called from outside through IThemeable. Only the grid background, the two cards and
        /// the page title are recolored.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            mainGrid.Background = TB(isDarkMode ? "#0F172A" : "#F1F5F9");
            cardForm.Background = isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            headerCard.Background = isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            txtPageTitle.Foreground = isDarkMode ? TB("#F1F5F9") : TB("#1E293B");
        }

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Setting FlowDirection on the control mirrors the whole page, including the grid
                // and the timeline.
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "طلباتي";
                txtPageSubtitle.Text = "تقديم طلب جديد ومتابعة حالة طلباتك";
                lblListTitle.Text = "طلباتي";
                colCode.Header = "الكود"; colType.Header = "النوع"; colTitle.Header = "العنوان";
                colStep.Header = "الخطوة"; colStatus.Header = "الحالة";
                lblNewReq.Text = "تقديم طلب جديد";
                lblType.Text = "نوع الطلب *"; lblTitle.Text = "العنوان *"; lblDetails.Text = "التفاصيل";
                btnSubmit.Content = "📨 إرسال الطلب";
                lblTimeline.Text = "سجل الموافقات";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "My Requests";
                txtPageSubtitle.Text = "Submit a new request and track its status";
                lblListTitle.Text = "My Requests";
                colCode.Header = "Code"; colType.Header = "Type"; colTitle.Header = "Title";
                colStep.Header = "Step"; colStatus.Header = "Status";
                lblNewReq.Text = "New Request";
                lblType.Text = "Request Type *"; lblTitle.Text = "Title *"; lblDetails.Text = "Details";
                btnSubmit.Content = "📨 Submit";
                lblTimeline.Text = "Approval Timeline";
                txtStatus.Text = "Ready";
            }
        }
    }

    /// <summary>نوع طلب معروض</summary>
    public class RequestTypeItem
    {
        public int DbId { get; set; }
        public string Code { get; set; } = "";
        public string NameAr { get; set; } = "";
        public string NameEn { get; set; } = "";
        /// <summary>
        /// Defaults are Custom category, None for OnApproveAction and active, so an item built
        /// without data counts as an active custom type with no approval action.
        /// </summary>
        public string Category { get; set; } = "Custom";
        public string WorkflowCode { get; set; } = "";
        public string OnApproveAction { get; set; } = "None";
        public bool IsActive { get; set; } = true;
        public string DisplayName { get; set; } = "";
        public string CategoryDisplay { get; set; } = "";
    }
}
