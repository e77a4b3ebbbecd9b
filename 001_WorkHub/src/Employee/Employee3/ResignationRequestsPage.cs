/*
 * A WPF page for resignation requests. It lists each request with the employee's name and its
 * approval-workflow state. HR can approve, return or reject a request, register a new one, or open
 * a termination form prefilled from an approved request. The constructor checks access, prepares
 * sync and the workflow schema, builds every control in code and then loads the grid; each action
 * calls Load again afterwards so the grid follows the database. Load keeps the raw query result in
 * _rows and shows a translated table in the grid. Sel maps the selected grid row back to its raw
 * row by request code, and Act, CreateTermination and ShowHistory all read from that raw row.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Employee.Employee3
{
    /// <summary>طلبات الاستقالة — الموارد البشرية تستقبل وتقرّر، واعتماد الطلب لا يُنهى خدمة الموظف.</summary>
    public class ResignationRequestsPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Read once from App.Language at construction; the value 0 makes Ar true, which picks the
        /// Arabic texts, the Arabic name column in SQL and right-to-left layout.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Stays null when App.dbConns is empty or the SyncService constructor throws; it is handed
        /// unchanged to every ResignationRequests call.
        /// </summary>
        private Work_Hub.Services.SyncService? _sync;
        private readonly DataGrid _dg;
        private readonly TextBlock _lblHistory, _lblStatus;
        private readonly CheckBox _chkMine;
        private readonly ComboBox _cmbStatus;
        /// <summary>
        /// Raw rows from the last Load, with the SQL column names (status, wf_status, request_code,
        /// term_code, emp_code and so on) that the action methods read; the grid is bound to a
        /// separate table whose columns carry display headers instead.
        /// </summary>
        private DataTable _rows = new DataTable();
        private readonly Grid _root;
        /// <summary>
        /// True only with edit permission on "employees"; it gates deciding a request outside the
        /// workflow and registering a new resignation.
        /// </summary>
        private bool _canDecide;
        private bool Ar => _language == 0;

        public ResignationRequestsPage()
        {
            _dg = new DataGrid { AutoGenerateColumns = true, IsReadOnly = true, CanUserAddRows = false,
                SelectionMode = DataGridSelectionMode.Single, HeadersVisibility = DataGridHeadersVisibility.Column, RowHeight = 30, FontSize = 12.5 };
            _lblHistory = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12, Margin = new Thickness(0, 8, 0, 0) };
            _lblStatus = new TextBlock { Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap };
            _chkMine = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 0, 0) };
            _cmbStatus = new ComboBox { Width = 190, Height = 30, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) };
            _root = new Grid();
            _language = App.Language;
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // When access is refused the constructor returns here, so Build never runs, the page
            // has no content and _canDecide keeps its default false.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "employees", autoClose: true)) return;
            _canDecide = Work_Hub.Services.PermissionGate.CanEdit("employees");
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new Work_Hub.Services.SyncService(App.dbConns); } catch { }
            Work_Hub.Services.WorkflowSchema.EnsureLocal();
            ResignationRequests.EnsureStarted(_sync);

            // Build selects the first status item before it attaches the SelectionChanged handler,
            // so the page loads only once, here, with the "Pending" filter.
            Build();
            Load();
            ApplyTheme(App.IsDarkMode);
        }

        /// <summary>
        /// Makes a flat action button; the colour is a hex string parsed by BrushConverter, and the
        /// handler is attached before the button is returned.
        /// </summary>
        private Button Btn(string text, string color, RoutedEventHandler click)
        {
            var b = new Button { Content = text, Height = 32, MinWidth = 100, Margin = new Thickness(4, 0, 4, 0), Padding = new Thickness(12, 0, 12, 0),
                Foreground = Brushes.White, Background = (SolidColorBrush)new BrushConverter().ConvertFrom(color), BorderThickness = new Thickness(0), FontWeight = FontWeights.SemiBold };
            b.Click += click; return b;
        }

        private void Build()
        {
            var card = new Border { Background = Brushes.White, CornerRadius = new CornerRadius(12), Padding = new Thickness(16), Margin = new Thickness(15) };
            var panel = new DockPanel();

            var top = new StackPanel();
            var hdr = new DockPanel();
            // The close button does something only when the hosting window is a desktop; in any
            // other window the click has no effect.
            var close = Btn("✕", "#EF4444", (_, _) => { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); });
            close.MinWidth = 36; DockPanel.SetDock(close, Dock.Right); hdr.Children.Add(close);
            var help = Work_Hub.Windows.ScreenHelp.HelpButton(this);
            DockPanel.SetDock(help, Dock.Right); hdr.Children.Add(help);
            hdr.Children.Add(new TextBlock { Text = Ar ? "✉️ طلبات الاستقالة" : "✉️ Resignation Requests", FontSize = 20, FontWeight = FontWeights.Bold });
            top.Children.Add(hdr);
            top.Children.Add(new TextBlock
            {
                Text = Ar ? "يقدّمها الموظف من تطبيق الجوال أو تسجّلها الموارد البشرية هنا. بعد الاعتماد النهائى أنشئ إنهاء الخدمة من الطلب؛ يبقى الموظف نشطاً حتى آخر يوم عمل."
                          : "Employees submit them from the mobile app, or HR registers them here. After final approval, create the termination from the request; the employee stays active until the last working day.",
                Foreground = Brushes.SlateGray, FontSize = 12, Margin = new Thickness(0, 2, 0, 8), TextWrapping = TextWrapping.Wrap
            });
            var actions = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
            // Each filter item's Tag is the key Load switches on: "Pending", "ToTerminate" or the
            // empty string for all requests.
            foreach (var (tag, ar, en) in new[] { ("Pending", "قيد الاعتماد", "Pending"), ("ToTerminate", "معتمدة بلا إنهاء خدمة", "Approved — no termination yet"), ("", "الكل", "All") })
                _cmbStatus.Items.Add(new ComboBoxItem { Content = Ar ? ar : en, Tag = tag });
            _cmbStatus.SelectedIndex = 0;
            _cmbStatus.SelectionChanged += (_, _) => Load();
            actions.Children.Add(_cmbStatus);
            _chkMine.Content = Ar ? "بانتظار اعتمادى فقط" : "Awaiting my approval only";
            _chkMine.Checked += (_, _) => Load(); _chkMine.Unchecked += (_, _) => Load();
            actions.Children.Add(_chkMine);
            actions.Children.Add(Btn(Ar ? "✓ اعتماد" : "✓ Approve", "#16A34A", (_, _) => Act("Approve")));
            actions.Children.Add(Btn(Ar ? "↩ إرجاع" : "↩ Return", "#F59E0B", (_, _) => Act("Return")));
            actions.Children.Add(Btn(Ar ? "✗ رفض" : "✗ Reject", "#DC2626", (_, _) => Act("Reject")));
            actions.Children.Add(Btn(Ar ? "🚪 إنشاء إنهاء خدمة" : "🚪 Create termination", "#7C3AED", (_, _) => CreateTermination()));
            actions.Children.Add(Btn(Ar ? "➕ تسجيل استقالة" : "➕ Register resignation", "#2563EB", (_, _) => Register()));
            actions.Children.Add(Btn(Ar ? "🔄 تحديث" : "🔄 Refresh", "#64748B", (_, _) => Load()));
            top.Children.Add(actions);
            DockPanel.SetDock(top, Dock.Top);
            panel.Children.Add(top);

            var bottom = new StackPanel();
            bottom.Children.Add(_lblHistory);
            bottom.Children.Add(_lblStatus);
            DockPanel.SetDock(bottom, Dock.Bottom);
            panel.Children.Add(bottom);
            // The grid is added after the docked top and bottom panels, so the DockPanel's
            // last-child fill gives it the remaining space between them.
            panel.Children.Add(_dg);
            _dg.SelectionChanged += (_, _) => ShowHistory();

            card.Child = panel;
            _root.Children.Add(card);
            Content = _root;
        }

        /// <summary>
        /// Shows a one-line result: a green dot prefix when ok is true, a red warning prefix
        /// otherwise.
        /// </summary>
        private void Status(string m, bool ok) { _lblStatus.Text = (ok ? "● " : "⚠ ") + m; _lblStatus.Foreground = ok ? Brushes.SeaGreen : Brushes.IndianRed; }
        private static string S(string? v) => Work_Hub.Data.DatabaseHelper.SafeString(v ?? "");
        /// <summary>
        /// Formats a database date as yyyy-MM-dd and turns null or DBNull into an empty string, so
        /// missing dates show as blank cells.
        /// </summary>
        private static string D(object? v) => v == DBNull.Value || v == null ? "" : Convert.ToDateTime(v).ToString("yyyy-MM-dd");

        private void Load()
        {
            try
            {
                string nameCol = Ar ? "e.full_name_ar" : "e.full_name_en";
                var me = Work_Hub.Services.ApprovalFlow.MyEmpCode();
                string st = (_cmbStatus.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
                // For example, "ToTerminate" keeps approved requests whose term_code is null or
                // empty, which is the queue waiting for a termination record.
                string where = st switch
                {
                    "Pending" => " AND r.status = 'Pending'",
                    "ToTerminate" => " AND r.status = 'Approved' AND ISNULL(r.term_code,'') = ''",
                    _ => ""
                };
                // Appended with AND onto the combo's clause, so the checkbox narrows whatever the
                // combo chose to pending requests that also match MineSql's clause for alias ri
                // and the current employee's code.
                if (_chkMine.IsChecked == true) where += " AND r.status = 'Pending' AND " + Work_Hub.Services.ApprovalFlow.MineSql("ri", me);
                // The LEFT JOINs keep requests that have no employee row or no workflow instance.
                // ee_no falls back to emp_code, the name falls back to the other language,
                // effective_from falls back to submit_date, and required_days falls back to
                // notice_days and then to 0. Pending rows sort first, then the newest
                // requested_at.
                _rows = Work_Hub.Data.DatabaseHelper.ExecuteQuery($@"SELECT r.code, r.emp_code, ISNULL(NULLIF(e.ee_no,''), r.emp_code) AS ee_no,
                        ISNULL(NULLIF({nameCol},''), ISNULL(e.full_name_en, e.full_name_ar)) AS ename, r.submit_date, ISNULL(r.notice_days,0) AS notice_days,
                        ISNULL(r.effective_from, r.submit_date) AS effective_from, ISNULL(r.required_notice_days, ISNULL(r.notice_days,0)) AS required_days,
                        ISNULL(r.notice_option,'') AS notice_option, r.last_working_day, r.status, ISNULL(r.request_code,'') AS request_code,
                        ISNULL(ri.status,'') AS wf_status, ISNULL(ri.step_name,'') AS step_name, ISNULL(ri.current_approvers, ri.current_approver) AS approvers,
                        ISNULL(r.reason,'') AS reason, ISNULL(r.term_code,'') AS term_code, ISNULL(r.decision_note,'') AS decision_note
                    FROM resignation_requests r
                    LEFT JOIN employees e ON e.emp_code = r.emp_code
                    LEFT JOIN request_instances ri ON ri.request_code = r.request_code AND ri.company_id = {App.CompanyId}
                    WHERE ISNULL(r.is_deleted,0) = 0{where}
                    ORDER BY CASE WHEN r.status = 'Pending' THEN 0 ELSE 1 END, r.requested_at DESC");
                // The header order must match the value order in view.Rows.Add below. Column 0
                // holds the request code, which Sel reads to find the raw row again.
                var view = new DataTable();
                foreach (var h in Ar
                    ? new[] { "الطلب", "رقم الموظف", "الموظف", "تاريخ التقديم", "تاريخ السريان", "الإنذار المطلوب (يوم)", "الإنذار المُقدَّم (يوم)", "رصيد الإنذار (يوم)", "آخر يوم عمل", "الحالة", "الخطوة", "بانتظار", "إنهاء الخدمة", "السبب" }
                    : new[] { "Request", "EE No", "Employee", "Submitted", "Effective from", "Required notice (days)", "Notice given (days)", "Notice balance (days)", "Last working day", "Status", "Step", "Awaiting", "Termination", "Reason" })
                    view.Columns.Add(h);
                foreach (DataRow r in _rows.Rows)
                {
                    string st2 = r["status"]?.ToString() ?? "";
                    // A row counts as in workflow only when both the request and its workflow
                    // instance are Pending. A pending request with no instance (wf_status '')
                    // shows "Awaiting HR", with blank step and approver cells.
                    bool pending = st2 == "Pending" && (r["wf_status"]?.ToString() ?? "") == "Pending";
                    string status = st2 switch
                    {
                        "Pending" => pending ? (Ar ? "⏳ فى سير الموافقات" : "⏳ In workflow") : (Ar ? "⏳ بانتظار الموارد البشرية" : "⏳ Awaiting HR"),
                        "Approved" => ((r["term_code"]?.ToString() ?? "").Length > 0 ? (Ar ? "✅ معتمدة — أُنشئ إنهاء الخدمة" : "✅ Approved — terminated") : (Ar ? "✅ معتمدة — أنشئ إنهاء الخدمة" : "✅ Approved — create termination")),
                        "Rejected" => (Ar ? "❌ مرفوضة" : "❌ Rejected"),
                        "Returned" => (Ar ? "↩ أُعيدت" : "↩ Returned"),
                        "Withdrawn" => (Ar ? "⏹ سحبها الموظف" : "⏹ Withdrawn"),
                        "Cancelled" => (Ar ? "ملغاة" : "Cancelled"),
                        _ => st2
                    };
                    // Convert.ToInt32 gets no DBNull here because the query wraps both columns in
                    // ISNULL with a default of 0; the balance shown is whatever
                    // ResignationRequests.Balance returns for these two numbers.
                    int req = Convert.ToInt32(r["required_days"]), given = Convert.ToInt32(r["notice_days"]);
                    view.Rows.Add(r["code"], r["ee_no"], r["ename"], D(r["submit_date"]), D(r["effective_from"]),
                        req, given, ResignationRequests.Balance(req, given),
                        D(r["last_working_day"]), status, pending ? r["step_name"] : "",
                        pending ? Work_Hub.Services.ApprovalFlow.ApproverNames(r["approvers"]?.ToString(), _language) : "",
                        r["term_code"], r["reason"]);
                }
                _dg.ItemsSource = view.DefaultView;
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// Returns the raw row whose code equals column 0 of the selected grid row, or null when
        /// nothing is selected or no code matches.
        /// </summary>
        private DataRow? Sel()
        {
            if (_dg.SelectedItem is not DataRowView v) return null;
            string code = v.Row[0]?.ToString() ?? "";
            return _rows.Rows.Cast<DataRow>().FirstOrDefault(r => (r["code"]?.ToString() ?? "") == code);
        }

        /// <summary>
        /// Checks run in order: a row is selected, the request is still Pending in _rows as of the
        /// last Load, and the caller may decide. Then a note or a confirmation is collected, and
        /// the decision goes either directly or through the workflow.
        /// </summary>
        private void Act(string action)
        {
            var r = Sel();
            if (r == null) { Status(Ar ? "اختر طلباً" : "Select a request", false); return; }
            string code = r["code"]?.ToString() ?? "", rcode = r["request_code"]?.ToString() ?? "";
            if ((r["status"]?.ToString() ?? "") != "Pending") { Status(Ar ? "الطلب ليس قيد الاعتماد" : "Not pending", false); return; }
            // Routed means the request has a workflow code and its instance is still pending. Any
            // other pending request is decided directly by HR, which needs edit permission.
            bool routed = rcode.Length > 0 && (r["wf_status"]?.ToString() ?? "") == "Pending";
            if (!routed && !_canDecide)
            { Status(Ar ? "اعتماد الطلب خارج سير الموافقات يتطلب صلاحية تعديل الموظفين" : "Deciding outside the workflow requires edit permission on Employees", false); return; }

            string note = "";
            // Return and Reject need a non-empty note, and Ask returns an empty string when its
            // window is closed without confirming, so cancelling stops here. Approve asks only for
            // a yes/no confirmation and keeps the note empty.
            if (action != "Approve")
            {
                note = Ask(Ar ? (action == "Reject" ? "سبب الرفض" : "سبب الإرجاع") : (action == "Reject" ? "Rejection reason" : "Return reason"));
                if (note.Length == 0) return;
            }
            else if (!Work_Hub.Tools.msk_ask.Show(Ar ? $"اعتماد طلب الاستقالة {code}؟" : $"Approve resignation {code}?")) return;

            // The direct path maps the verb to the stored status (for example "Reject" to
            // "Rejected"), writes it, notifies the employee and reloads; only this path calls
            // Notify.
            if (!routed)
            {
                string status = action == "Approve" ? "Approved" : action == "Reject" ? "Rejected" : "Returned";
                ResignationRequests.Decide(code, status, note, _sync);
                Notify(r, status);
                Status(status == "Approved" ? (Ar ? "✅ اعتُمدت — أنشئ إنهاء الخدمة من الزر «إنشاء إنهاء خدمة»" : "✅ Approved — create the termination with «Create termination»") : (Ar ? "تم" : "Done"), true);
                Load(); return;
            }

            // In the workflow path, only Final, Rejected and Returned write to the resignation
            // record. Pending means the request moved to another step and stays Pending, with
            // detail naming where it went.
            var (outcome, detail) = Work_Hub.Services.ApprovalFlow.Act(rcode, action, note);
            switch (outcome)
            {
                case Work_Hub.Services.ApprovalFlow.Outcome.Final:
                    ResignationRequests.Decide(code, "Approved", note, _sync);
                    Status(Ar ? "✅ اعتماد نهائى — أنشئ إنهاء الخدمة من الزر «إنشاء إنهاء خدمة»" : "✅ Final approval — create the termination with «Create termination»", true);
                    break;
                case Work_Hub.Services.ApprovalFlow.Outcome.Pending:
                    Status((Ar ? "✅ انتقل الطلب إلى: " : "✅ Moved to: ") + detail, true); break;
                case Work_Hub.Services.ApprovalFlow.Outcome.Rejected:
                    ResignationRequests.Decide(code, "Rejected", note, _sync);
                    Status(Ar ? "تم الرفض" : "Rejected", true); break;
                case Work_Hub.Services.ApprovalFlow.Outcome.Returned:
                    ResignationRequests.Decide(code, "Returned", note, _sync);
                    Status(Ar ? "أُعيد الطلب" : "Returned", true); break;
                // Any other outcome shows the workflow's detail text, or a generic failure message
                // when detail is empty; the grid is reloaded either way.
                default: Work_Hub.Tools.msgs.Show(detail.Length > 0 ? detail : (Ar ? "تعذّر التنفيذ" : "Could not complete")); break;
            }
            Load();
        }

        /// <summary>
        /// Sends the employee a bilingual workflow notification. Any status other than Approved or
        /// Rejected reads as returned, and any exception is caught, so a failed notification does
        /// not interrupt the decision already saved.
        /// </summary>
        private static void Notify(DataRow r, string status)
        {
            try
            {
                string emp = r["emp_code"]?.ToString() ?? "", code = r["code"]?.ToString() ?? "";
                string ar = status == "Approved" ? "تم اعتماد" : status == "Rejected" ? "تم رفض" : "أُعيد";
                string en = status == "Approved" ? "Approved" : status == "Rejected" ? "Rejected" : "Returned";
                Work_Hub.Services.WorkflowEngine.InsertNotification(emp, "استقالة / Resignation",
                    $"{ar} طلب الاستقالة {code} / Resignation request {code}: {en}", "Workflow", "");
            }
            catch { }
        }

        private void CreateTermination()
        {
            var r = Sel();
            if (r == null) { Status(Ar ? "اختر طلباً" : "Select a request", false); return; }
            // Only an approved request with an empty term_code can start a termination; the second
            // check blocks a second termination for the same request.
            if ((r["status"]?.ToString() ?? "") != "Approved") { Status(Ar ? "يُنشأ إنهاء الخدمة لطلب معتمد فقط" : "Only an approved request can be terminated", false); return; }
            if ((r["term_code"]?.ToString() ?? "").Length > 0) { Status((Ar ? "أُنشئ إنهاء الخدمة بالفعل: " : "Termination already created: ") + r["term_code"]?.ToString(), false); return; }

            string code = r["code"]?.ToString() ?? "";
            // effective_from already falls back to submit_date in the query, so the submit_date
            // branch and then today are used only when both are null; the last day defaults to
            // today when it is missing.
            var prefill = new AddTerminationPage.ResignationPrefill
            {
                EmpCode = r["emp_code"]?.ToString() ?? "",
                Reason = r["reason"]?.ToString() ?? "",
                SubmitDate = r["effective_from"] != DBNull.Value ? Convert.ToDateTime(r["effective_from"]) : (r["submit_date"] != DBNull.Value ? Convert.ToDateTime(r["submit_date"]) : DateTime.Today),
                LastDay = r["last_working_day"] != DBNull.Value ? Convert.ToDateTime(r["last_working_day"]) : DateTime.Today,
                NoticeDays = Convert.ToInt32(r["notice_days"])
            };
            var page = new AddTerminationPage(prefill);
            // When the termination page reports its saved code, that code is written to the
            // request's term_code, which moves the row to "Approved — terminated" and blocks
            // another termination.
            page.Saved += (string term) => ResignationRequests.Set(code, _sync, ("term_code", (object)term));
            var w = new Window { Title = Ar ? "إنهاء خدمة من طلب استقالة" : "Termination from resignation", Content = page, Width = 1100, Height = 750,
                WindowStartupLocation = WindowStartupLocation.CenterOwner, WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = Brushes.Transparent, ResizeMode = ResizeMode.NoResize };
            try { w.Owner = Window.GetWindow(this); } catch { }
            // The dialog blocks until closed, and the reload after it runs whether or not anything
            // was saved.
            w.ShowDialog();
            Load();
        }

        /// <summary>
        /// Builds a modal form in code. Its local functions share captured state: the contract
        /// days, the programmatic-change flag and the two touched flags. Together they keep the
        /// suggested last working day and the notice summary in step as the user edits.
        /// </summary>
        private void Register()
        {
            if (!_canDecide) { Status(Ar ? "يتطلب صلاحية تعديل الموظفين" : "Requires edit permission on Employees", false); return; }
            var w = new Window { Title = Ar ? "تسجيل استقالة" : "Register resignation", Width = 460, SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize, FlowDirection = FlowDirection };
            try { w.Owner = Window.GetWindow(this); } catch { }
            var panel = new StackPanel { Margin = new Thickness(16) };
            TextBlock Lb(string t) => new TextBlock { Text = t, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 4) };
            // Lists active employees (a null is_active counts as active) by name and number; each
            // item's Tag holds the emp_code that the other steps read.
            var cmbEmp = new ComboBox { IsEditable = true, IsTextSearchEnabled = true, Height = 30 };
            string nameCol = Ar ? "full_name_ar" : "full_name_en";
            foreach (DataRow r in Work_Hub.Data.DatabaseHelper.ExecuteQuery($"SELECT emp_code, ISNULL(NULLIF(ee_no,''), emp_code) AS no, ISNULL(NULLIF({nameCol},''), ISNULL(full_name_en, full_name_ar)) AS nm FROM employees WHERE ISNULL(is_active,1) = 1 ORDER BY nm").Rows)
                cmbEmp.Items.Add(new ComboBoxItem { Content = $"{r["nm"]} — {r["no"]}", Tag = r["emp_code"]?.ToString() ?? "" });
            var dp = new DatePicker { SelectedDate = DateTime.Today };          // تقديم الاستقالة
            var dpEff = new DatePicker { SelectedDate = DateTime.Today };       // بداية مدة الإنذار
            var dpLast = new DatePicker();                                      // آخر يوم عمل — مستنتج
            var cmbN = new ComboBox { Height = 30 };
            var txtDays = new TextBox { Height = 28, IsEnabled = false };
            var lblLast = new TextBlock { Foreground = Brushes.Firebrick, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 0), TextWrapping = TextWrapping.Wrap };
            var txtReason = new TextBox { Height = 60, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap };
            // Contract notice days of the selected employee, or 0 while no employee is selected.
            int contract = 0;
            bool setting = false, effTouched = false, lastTouched = false; // تعديل يدوى لا يُستبدل بالاستنتاج

            // Rebuilds the notice options for the selected employee. "Contract" appears only when
            // contract notice is positive, so index 0 selects the contract when there is one and
            // "1 month" otherwise.
            void RefreshOptions()
            {
                var empItem = cmbEmp.SelectedItem as ComboBoxItem;
                string code = empItem?.Tag?.ToString() ?? "";
                contract = code.Length > 0 ? ResignationRequests.ContractNoticeDays(code) : 0;
                cmbN.Items.Clear();
                if (contract > 0) cmbN.Items.Add(new ComboBoxItem { Content = Ar ? $"حسب العقد ({contract} يوماً)" : $"As per contract ({contract} days)", Tag = "Contract" });
                cmbN.Items.Add(new ComboBoxItem { Content = Ar ? "شهر واحد" : "1 month", Tag = "1M" });
                cmbN.Items.Add(new ComboBoxItem { Content = Ar ? "شهران" : "2 months", Tag = "2M" });
                cmbN.Items.Add(new ComboBoxItem { Content = Ar ? "ثلاثة أشهر" : "3 months", Tag = "3M" });
                cmbN.Items.Add(new ComboBoxItem { Content = Ar ? "أخرى (بالأيام)" : "Other (days)", Tag = "Other" });
                cmbN.SelectedIndex = 0;
            }
            (string Opt, int Given) Opt()
            {
                string opt = (cmbN.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "1M";
                int given = opt == "Contract" ? contract : opt == "Other" ? (int.TryParse(txtDays.Text, out int d) ? d : 0) : 0;
                return (opt, given);
            }
            // The effective date falls back to the submission date and then to today, with the
            // time part dropped.
            DateTime Eff() => (dpEff.SelectedDate ?? dp.SelectedDate ?? DateTime.Today).Date;

            // Recomputes the summary from the chosen dates. balance is the day count from the
            // effective date to the last day: a last day 30 days after it gives 30. The text turns
            // red when that count is negative or required is not positive, orange when
            // Balance(required, balance) is above 0, and green otherwise.
            void RefreshLast()
            {
                var (opt, given) = Opt();
                DateTime eff = Eff();
                DateTime last = (dpLast.SelectedDate ?? eff).Date;
                int required = ResignationRequests.RequiredDays(eff, opt, given);
                int balance = (last - eff).Days;
                lblLast.Text = ResignationRequests.NoticeSummary(required, balance, Ar);
                lblLast.Foreground = balance < 0 || required <= 0 ? Brushes.Firebrick
                    : ResignationRequests.Balance(required, balance) > 0 ? Brushes.DarkOrange : Brushes.SeaGreen;
            }
            // Enables the days box only for "Other", then replaces the last working day with the
            // computed suggestion. The setting flag keeps this programmatic change from marking
            // lastTouched.
            void RecalcSuggest()
            {
                var (opt, given) = Opt();
                txtDays.IsEnabled = opt == "Other";
                if (!lastTouched || dpLast.SelectedDate == null) // لا نمحو اختيار HR اليدوى
                {
                    setting = true;
                    dpLast.SelectedDate = ResignationRequests.LastDay(Eff(), opt, given);
                    setting = false;
                }
                RefreshLast();
            }
            // Changing the employee rebuilds the options first, so Opt sees the new contract days
            // before the suggestion is recalculated.
            cmbEmp.SelectionChanged += (_, _) => { RefreshOptions(); RecalcSuggest(); };
            cmbN.SelectionChanged += (_, _) => RecalcSuggest();
            // The effective date mirrors the submission date until the user edits it directly. The
            // setting flag stops the mirrored change from counting as a user edit.
            dp.SelectedDateChanged += (_, _) => { if (!effTouched) { setting = true; dpEff.SelectedDate = dp.SelectedDate; setting = false; } RecalcSuggest(); };
            dpEff.SelectedDateChanged += (_, _) => { if (!setting) effTouched = true; RecalcSuggest(); };
            dpLast.SelectedDateChanged += (_, _) => { if (!setting) lastTouched = true; RefreshLast(); };
            txtDays.TextChanged += (_, _) => RecalcSuggest();
            // The first build runs with no employee selected, so contract is 0 and the list starts
            // at "1 month".
            RefreshOptions();

            panel.Children.Add(Lb(Ar ? "الموظف" : "Employee")); panel.Children.Add(cmbEmp);
            panel.Children.Add(Lb(Ar ? "تاريخ تقديم الاستقالة" : "Submission date")); panel.Children.Add(dp);
            panel.Children.Add(Lb(Ar ? "تاريخ السريان (بداية مدة الإنذار)" : "Effective from (notice start)")); panel.Children.Add(dpEff);
            panel.Children.Add(Lb(Ar ? "مدة الإنذار المطلوبة" : "Required notice period")); panel.Children.Add(cmbN);
            panel.Children.Add(Lb(Ar ? "عدد الأيام (لـ «أخرى»)" : "Days (for «Other»)")); panel.Children.Add(txtDays);
            panel.Children.Add(Lb(Ar ? "آخر يوم عمل" : "Last working day")); panel.Children.Add(dpLast);
            panel.Children.Add(lblLast);
            panel.Children.Add(Lb(Ar ? "السبب" : "Reason")); panel.Children.Add(txtReason);
            var save = new Button { Content = Ar ? "💾 حفظ" : "💾 Save", Width = 120, Height = 32, Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            // Checks that an employee and a last day are chosen, then submits. Submit returns
            // error text, and an empty string means success; only then does DialogResult close the
            // window.
            save.Click += (_, _) =>
            {
                string emp = (cmbEmp.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
                if (emp.Length == 0) { Work_Hub.Tools.msgs.Show(Ar ? "اختر الموظف" : "Select the employee"); return; }
                if (dpLast.SelectedDate == null) { Work_Hub.Tools.msgs.Show(Ar ? "حدّد آخر يوم عمل" : "Select the last working day"); return; }
                var (opt, given) = Opt();
                string err = ResignationRequests.Submit(emp, (dp.SelectedDate ?? DateTime.Today).Date, Eff(), opt, given,
                    dpLast.SelectedDate!.Value.Date, txtReason.Text?.Trim() ?? "", _sync, _language);
                if (err.Length > 0) { Work_Hub.Tools.msgs.Show(err); return; }
                w.DialogResult = true;
            };
            panel.Children.Add(save);
            // Fills in the first suggested last day and summary before the window is shown.
            RecalcSuggest();
            w.Content = panel;
            // Only a successful save shows the status and reloads; closing the window any other
            // way leaves the page unchanged.
            if (w.ShowDialog() == true) { Status(Ar ? "✅ سُجّلت الاستقالة" : "✅ Resignation registered", true); Load(); }
        }

        /// <summary>
        /// Asks for required text. The OK button closes the window only when the trimmed text is
        /// non-empty, and result is set only by OK, so closing the window any other way returns an
        /// empty string.
        /// </summary>
        private string Ask(string title)
        {
            var w = new Window { Title = title, Width = 420, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize, FlowDirection = FlowDirection };
            try { w.Owner = Window.GetWindow(this); } catch { }
            var panel = new StackPanel { Margin = new Thickness(16) };
            var tb = new TextBox { Height = 70, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap };
            panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) });
            panel.Children.Add(tb);
            string result = "";
            var ok = new Button { Content = Ar ? "تأكيد" : "OK", Width = 100, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (_, _) => { result = tb.Text?.Trim() ?? ""; if (result.Length > 0) w.DialogResult = true; };
            panel.Children.Add(ok); w.Content = panel;
            w.ShowDialog();
            return result;
        }

        /// <summary>
        /// A request without a workflow code shows only its decision note, or nothing. Otherwise
        /// each history row becomes one line with step, translated action, actor, time and optional
        /// comment, and action names it does not know are shown as stored.
        /// </summary>
        private void ShowHistory()
        {
            var r = Sel();
            string reqCode = r?["request_code"]?.ToString() ?? "";
            if (reqCode.Length == 0) { _lblHistory.Text = (r?["decision_note"]?.ToString() ?? "").Length > 0 ? (Ar ? "ملاحظة القرار: " : "Decision note: ") + r!["decision_note"] : ""; return; }
            var lines = Work_Hub.Services.ApprovalFlow.History(reqCode).Rows.Cast<DataRow>().Select(h =>
            {
                string act = h["action"]?.ToString() ?? "";
                string actAr = act switch { "Approve" => "اعتمد", "Reject" => "رفض", "Return" => "أرجع", "Skip" => "تخطّى", _ => act };
                string actEn = act switch { "Approve" => "Approved", "Reject" => "Rejected", "Return" => "Returned", "Skip" => "Skipped", _ => act };
                string a = Ar ? actAr : actEn;
                string when = h["action_date"] != DBNull.Value ? Convert.ToDateTime(h["action_date"]).ToString("yyyy-MM-dd HH:mm") : "";
                string c = (h["comment"]?.ToString() ?? "").Length > 0 ? $" — {h["comment"]}" : "";
                return $"• {h["step_name"]}: {a} ({h["by_name"]}, {when}){c}";
            });
            _lblHistory.Text = (Ar ? "سجل الاعتماد:\n" : "Approval history:\n") + string.Join("\n", lines);
        }

        /// <summary>
        /// Only the outer grid's background follows the theme; the card inside keeps the white
        /// background set in Build.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) => _root.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(isDarkMode ? "#0F172A" : "#F1F5F9");
    }
}
