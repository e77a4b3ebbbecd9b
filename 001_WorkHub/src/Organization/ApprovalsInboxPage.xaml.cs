/*
 * Lists the pending workflow requests whose current step the signed-in user may act on, and lets
 * them approve, reject or return the selected one. The constructor checks page access, captures
 * language, theme, role, admin flag and employee code, binds the grid to `_items`, then localizes,
 * themes and calls `LoadData`. `LoadData` builds one SQL query from those captured values and
 * refills `_items`. Selecting a row fills the details panel and sets the reject/return buttons
 * from the step's flags. `Act` sends the chosen action to `WorkflowEngine`, and errors from
 * loading or acting are shown through `UpdateStatus`.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Organization
{
    public partial class ApprovalsInboxPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        #region --- متغيرات ---
        /// <summary>
        /// A value of 0 selects Arabic text and right-to-left layout; any other value selects
        /// English. It is read from App once, so a later language change is not picked up by this
        /// instance.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Role, admin flag and employee code are captured once at construction and feed the row
        /// filter built in LoadData.
        /// </summary>
        private int _myRole;
        private bool _isAdmin;
        private string _myEmpCode = "";

        /// <summary>
        /// The grid is bound to this one collection, so LoadData clears and refills it in place
        /// instead of rebinding.
        /// </summary>
        private readonly ObservableCollection<InboxRow> _items = new ObservableCollection<InboxRow>();
        #endregion

        #region --- البناء والتحميل ---
        public ApprovalsInboxPage()
        {
            InitializeComponent();
            // When access is refused the constructor returns here, so no settings are captured,
            // the grid is never bound and nothing loads.
            if (!PermissionGate.RequireAccess(this, "organization", autoClose: true)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "organization");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _myRole = WorkflowEngine.GetCurrentRoleId();
            _isAdmin = WorkflowEngine.IsAdmin();
            _myEmpCode = WorkflowEngine.GetCurrentEmpCode();
            // The binding is set before LoadData so the first rows show as soon as they are added.
            dgData.ItemsSource = _items;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
        }

        private void LoadData()
        {
            _items.Clear();
            // A reload drops the grid selection, so details of the old selection are cleared as
            // well.
            pnlDetails.Children.Clear();
            try
            {
                // The name column follows the language, and the query falls back to the raw type
                // code or the Arabic step name when that column is NULL.
                string typeCol = _language == 0 ? "rt.name_ar" : "rt.name_en";
                string stepCol = _language == 0 ? "ws.name_ar" : "ws.name_en";

                // شرط الدور: إما مدير أدمن (يرى الكل) أو دوره = دور الخطوة الحالية
                // بالدور، أو بالموظف المحدد على الخطوة (ApproverEmpCode)، أو المحتوم بالمسار
                // (الموظف نفسه / مديره الفوري)
                string emp = _myEmpCode.Replace("'", "''");
                // For admins "1=1" makes the final AND clause true for every row. Otherwise a row
                // passes if any branch matches. A step with NULL approver_type counts as 'Role'
                // and matches when approver_role_id equals `_myRole`. A 'User' step compares that
                // same column with `App.UserCode`. The last branch is the SQL that
                // `ApprovalFlow.MineSql` returns.
                string filter = _isAdmin ? "1=1" : $@"
                    (ISNULL(ws.approver_type,'Role')='Role'    AND ws.approver_role_id = {_myRole})
                 OR (ws.approver_type='User'                   AND ws.approver_role_id = {App.UserCode})
                 OR (ws.approver_type='Manager'                AND e.manager_id = N'{emp}')
                 OR (ws.approver_type='Employee'               AND ws.approver_emp_code = N'{emp}')
                 OR {ApprovalFlow.MineSql("ri", _myEmpCode)}";

                // The JOIN on step_order = current_step ties each request to its current,
                // non-deleted step only. A request whose current step has no such row is left out.
                // Rows come newest first by Id.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ri.request_code, ri.title, ri.payload, ri.emp_id,
                           ISNULL({typeCol}, ri.request_type_code) AS type_name,
                           ISNULL({stepCol}, ws.name_ar) AS step_name,
                           ISNULL(ws.allow_reject,1) AS allow_reject, ISNULL(ws.allow_return,1) AS allow_return,
                           ISNULL(e.full_name_ar, ri.emp_id) AS requester
                    FROM request_instances ri
                    JOIN workflow_steps ws ON ws.workflow_code=ri.workflow_code AND ws.step_order=ri.current_step AND ISNULL(ws.is_deleted,0)=0
                    LEFT JOIN request_types rt ON rt.code=ri.request_type_code
                    LEFT JOIN employees e ON e.emp_code = ri.emp_id
                    WHERE ri.status='Pending' AND ISNULL(ri.is_deleted,0)=0 AND ri.company_id={App.CompanyId}
                      -- ✅ سير الإجازة/الإضافى/النقل (#125) له شاشاته وإجراءاته النهائية — اعتماده من هنا بالمحرك القديم كان بيتخطى القواعد
                      AND ISNULL(ri.category,'') NOT IN ('Leave','Overtime','Transfer','Requisition','Offer','Resignation','Rejoin')
                      AND ({filter})
                    ORDER BY ri.Id DESC");

                // Null cells become empty strings. AllowReject and AllowReturn are true on DBNull,
                // which matches the SQL default of 1.
                foreach (DataRow r in dt.Rows)
                    _items.Add(new InboxRow
                    {
                        Code = r["request_code"]?.ToString() ?? "",
                        Requester = r["requester"]?.ToString() ?? "",
                        TypeName = r["type_name"]?.ToString() ?? "",
                        Title = r["title"]?.ToString() ?? "",
                        Details = r["payload"]?.ToString() ?? "",
                        StepName = r["step_name"]?.ToString() ?? "",
                        AllowReject = r["allow_reject"] == DBNull.Value || Convert.ToBoolean(r["allow_reject"]),
                        AllowReturn = r["allow_return"] == DBNull.Value || Convert.ToBoolean(r["allow_return"])
                    });

                // The count text reflects the rows just loaded, or stays at its previous value if
                // the query throws.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} بانتظار موافقتك" : $"{_items.Count} pending";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            pnlDetails.Children.Clear();
            // With no selection the method stops after clearing the panel, so the reject and
            // return buttons keep their last enabled state.
            if (!(dgData.SelectedItem is InboxRow r)) return;
            // التفاصيل بدل الجدول العريض — مقروءة ومنظمة
            AddDetailRow(_language == 0 ? "مقدّم الطلب" : "Requester", r.Requester);
            AddDetailRow(_language == 0 ? "النوع" : "Type", r.TypeName);
            AddDetailRow(_language == 0 ? "العنوان" : "Title", r.Title);
            AddDetailRow(_language == 0 ? "التفاصيل" : "Details", r.Details);
            AddDetailRow(_language == 0 ? "الخطوة الحالية" : "Current Step", r.StepName);
            btnReject.IsEnabled = r.AllowReject;
            btnReturn.IsEnabled = r.AllowReturn;
        }

        private void BtnApprove_Click(object s, RoutedEventArgs e) => Act("Approve");
        private void BtnReject_Click(object s, RoutedEventArgs e) => Act("Reject");
        private void BtnReturn_Click(object s, RoutedEventArgs e) => Act("Return");

        /// <summary>
        /// A note is mandatory for Reject and Return but optional for Approve. After a successful
        /// action the comment box is cleared and the list reloaded, so the request drops out once
        /// it no longer matches the filter. On an exception the list is left as it was.
        /// </summary>
        private void Act(string action)
        {
            if (!(dgData.SelectedItem is InboxRow sel)) { msgs.Show(_language == 0 ? "اختر طلباً" : "Select a request"); return; }
            string note = txtComment.Text?.Trim() ?? "";
            if ((action == "Reject" || action == "Return") && string.IsNullOrEmpty(note))
            {
                msgs.Show(_language == 0 ? "اكتب سبب الرفض/الإرجاع" : "Enter a reason"); return;
            }
            try
            {
                // Any action that is not "Approve" or "Reject" falls through to Return.
                if (action == "Approve") WorkflowEngine.Approve(sel.Code, note);
                else if (action == "Reject") WorkflowEngine.Reject(sel.Code, note);
                else WorkflowEngine.Return(sel.Code, note);

                string msg = action == "Approve" ? (_language == 0 ? "✅ تمت الموافقة" : "✅ Approved")
                           : action == "Reject" ? (_language == 0 ? "❌ تم الرفض" : "❌ Rejected")
                           : (_language == 0 ? "↩ تم الإرجاع" : "↩ Returned");
                UpdateStatus(msg, true);
                txtComment.Text = "";
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();
        private void BtnHelp_Click(object s, RoutedEventArgs e) =>
            msgs.Show(_language == 0
                ? "هنا الطلبات التي تطلب خطوتها الحالية دورك. اختر طلباً، وانظر تفاصيله، ووافق/ارفض/أرجِع بملاحظة."
                : "Requests whose current step needs your role. Select one, review, then approve/reject/return with a note.");
        /// <summary>
        /// Minimize only collapses the control; it is not removed from its host.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // The page prefers the hosting desktop window's close routine. Otherwise it detaches
            // itself from a ContentControl parent, and in any other host nothing happens.
            if (Window.GetWindow(this) is desktop dash) dash.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A toast failure is swallowed so the status text and indicator below still update.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // The indicator colour depends only on the ok flag: one hex value for success and
            // another for failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Each call parses the hex string and returns a new brush.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        #endregion

        #region --- الثيم ---
        /// <summary>
        /// The stored flag also sets the value colour that AddDetailRow uses. Detail rows already
        /// shown keep their old colour until the selection changes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            mainGrid.Background = isDarkMode ? TB("#0F172A") : TB("#F1F5F9");
            cardForm.Background = isDarkMode ? TB("#1E293B") : Brushes.White;
            headerCard.Background = isDarkMode ? TB("#1E293B") : Brushes.White;
            txtPageTitle.Foreground = isDarkMode ? TB("#F1F5F9") : TB("#1E293B");
        }
        #endregion

        #region --- اللغة ---
        /// <summary>
        /// The language branch also sets FlowDirection and resets the status text, so calling it
        /// later would overwrite the current status message.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "صندوق الموافقات";
                txtPageSubtitle.Text = "الطلبات التي في انتظار موافقتك";
                lblListTitle.Text = "بانتظار موافقتك";
                colCode.Header = "الكود"; colReq.Header = "مقدّم الطلب"; colType.Header = "النوع";
                colTitle.Header = "العنوان"; colStep.Header = "الخطوة";
                lblDetailsTitle.Text = "تفاصيل الطلب";
                lblComment.Text = "ملاحظة (اختياري):";
                btnApprove.Content = "✅ موافقة"; btnReturn.Content = "↩ إرجاع"; btnReject.Content = "❌ رفض";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Approvals Inbox";
                txtPageSubtitle.Text = "Requests awaiting your approval";
                lblListTitle.Text = "Awaiting You";
                colCode.Header = "Code"; colReq.Header = "Requester"; colType.Header = "Type";
                colTitle.Header = "Title"; colStep.Header = "Step";
                lblDetailsTitle.Text = "Request Details";
                lblComment.Text = "Note (optional):";
                btnApprove.Content = "✅ Approve"; btnReturn.Content = "↩ Return"; btnReject.Content = "❌ Reject";
                txtStatus.Text = "Ready";
            }
        }
        #endregion

        #region --- بطاقة تفاصيل: خلية تسمية + قيمة ---
        /// <summary>
        /// Each field adds two TextBlocks to the panel: a small muted label, then the wrapped value
        /// in the theme's text colour.
        /// </summary>
        private void AddDetailRow(string label, string val)
        {
            if (string.IsNullOrWhiteSpace(val)) return;
            pnlDetails.Children.Add(new TextBlock { Text = label, FontSize = 11, Foreground = TB("#64748B"), Margin = new Thickness(0, 6, 0, 0) });
            pnlDetails.Children.Add(new TextBlock { Text = val, FontSize = 14, FontWeight = FontWeights.Medium, Foreground = _isDarkMode ? TB("#F1F5F9") : TB("#1E293B"), TextWrapping = TextWrapping.Wrap });
        }
        #endregion
    }
}
