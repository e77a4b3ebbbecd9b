/*
 * Stores requests to move an employee's manpower assignment from one project to another in
 * project_transfer_requests, routes each through ApprovalFlow, and runs the move once approval is
 * final. Submit inserts a Pending row, starts the "Transfer" workflow and records its request
 * code, and executes at once if that flow is already final. TransferRequestsPage lists the rows
 * and sends Approve, Return and Reject to ApprovalFlow.Act, then updates the status through
 * SetStatus. ExecuteOne acts only on Approved rows with no executed_at, so ExecuteApproved, run
 * whenever the page is built, retries any approved move left undone. Throughout, an empty string
 * means success and any other string is a message for the user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects3
{
    // طلب نقل موظف بين مشروعين — ينشأ من «تعيين العمالة»، ويُنفَّذ النقل بعد الاعتماد النهائى.
    public static class TransferRequests
    {
        /// <summary>
        /// Passes the value to DatabaseHelper.SafeString, with null turned into "" first; every
        /// caller-supplied value placed inside N'...' below goes through it.
        /// </summary>
        private static string S(string? v) => DatabaseHelper.SafeString(v ?? "");

        // إنشاء الطلب وبدء مساره — من صفحة التعيين
        public static string Submit(string empCode, string fromProject, string toProject,
            string toPlan, string toSite, DateTime effective, string reason, SyncService? sync, int language, out bool executed)
        {
            // Set false first so every early return leaves it false; it becomes true only when the
            // flow is final at once and ExecuteOne succeeds.
            executed = false;
            // Language 0 selects Arabic messages; any other value selects English.
            bool ar = language == 0;
            WorkflowSchema.EnsureLocal();
            // Only one Pending request per employee is allowed; deleted rows and rows that are
            // Approved, Returned, Rejected or Cancelled do not block a new one.
            if (DatabaseHelper.ExecuteScalar<int>(
                "SELECT COUNT(*) FROM project_transfer_requests WHERE emp_code = N'" + S(empCode) + "' AND status = 'Pending' AND ISNULL(is_deleted,0) = 0") > 0)
                return ar ? "يوجد طلب نقل معلّق لهذا الموظف بالفعل." : "There is already a pending transfer request for this employee.";

            // The code, not the Id, is the key that SetStatus, ExecuteOne and the page all use to
            // find this row.
            string code = "TRQ-D" + DateTime.Now.ToString("yyMMddHHmmssfff");
            string req = ApprovalFlow.MyEmpCode();
            // requested_by is the employee code from ApprovalFlow.MyEmpCode, or "U" plus
            // App.UserCode when that is empty; for example, user code 7 gives "U7".
            string reqId = req.Length > 0 ? req : "U" + App.UserCode;
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO project_transfer_requests
                (code, emp_code, from_project, to_project, to_plan, to_site, effective_date, reason, status, requested_by, requested_name, requested_at, is_deleted, company_id, modified_at, modified_by_device)
                VALUES (N'{code}', N'{S(empCode)}', N'{S(fromProject)}', N'{S(toProject)}', N'{S(toPlan)}', N'{S(toSite)}', '{effective:yyyy-MM-dd}', N'{S(reason)}', 'Pending',
                        N'{S(reqId)}', N'{S(App.UserName)}', GETDATE(), 0, {App.CompanyId}, GETDATE(), N'{S(Environment.MachineName)}')");
            // The new Id is read back by code only for TrackInsert, because the insert returns
            // nothing.
            int rid = DatabaseHelper.ExecuteScalar<int>("SELECT TOP 1 Id FROM project_transfer_requests WHERE code = N'" + code + "'");
            sync?.TrackInsert("project_transfer_requests", rid, new { code, emp_code = empCode, from_project = fromProject, to_project = toProject, to_plan = toPlan, to_site = toSite, effective_date = effective.ToString("yyyy-MM-dd"), reason, status = "Pending", requested_by = reqId, requested_name = App.UserName ?? "", requested_at = DateTime.Now, is_deleted = false });

            // Uses the English name when it is not empty, otherwise the Arabic name, and the
            // employee code when no employee row matches.
            string empName = DatabaseHelper.ExecuteScalar<string>(
                "SELECT TOP 1 ISNULL(NULLIF(full_name_en,''), full_name_ar) FROM employees WHERE emp_code = N'" + S(empCode) + "'") ?? empCode;
            string desc = $"{empName}: {fromProject} → {toProject} ({effective:yyyy-MM-dd})";
            var (outcome, requestCode, _) = ApprovalFlow.Start("Transfer", code, empCode, desc, fromProject);
            // On either outcome the row is kept but marked Cancelled, so the pending check above
            // does not block a later retry. The same message is shown for Error as for
            // NotConfigured.
            if (outcome == ApprovalFlow.Outcome.NotConfigured || outcome == ApprovalFlow.Outcome.Error)
            {
                SetStatus(code, "Cancelled", "", sync);
                return ar ? "لا يوجد مسار معرَّف لاعتماد النقل. عرّفه من «مسارات الموافقات» ← «مسارات جاهزة»."
                          : "No transfer approval workflow is defined. Define it in «Approval Workflows» ← «Ready workflows».";
            }
            // A null status writes only request_code; the row stays Pending, and the page joins
            // request_instances on this code.
            SetStatus(code, null, requestCode, sync);
            // With a final outcome no step is waiting, so the row becomes Approved and the move
            // runs now. If ExecuteOne returns a message, the row stays Approved with executed_at
            // null, and ExecuteApproved picks it up later.
            if (outcome == ApprovalFlow.Outcome.Final)
            {
                SetStatus(code, "Approved", "", sync);
                string res = ExecuteOne(code, sync, language);
                if (res.Length > 0) return res;
                executed = true;
            }
            return "";
        }

        /// <summary>
        /// Builds SET clauses only for the parts given. A null status skips status, an empty
        /// requestCode skips request_code, and with both missing nothing is written. For example,
        /// ("Approved", "") gives "status = N'Approved'".
        /// </summary>
        internal static void SetStatus(string code, string? status, string requestCode, SyncService? sync)
        {
            var sets = new List<string>();
            if (status != null) sets.Add("status = N'" + status + "'");
            if (requestCode.Length > 0) sets.Add("request_code = N'" + S(requestCode) + "'");
            if (sets.Count == 0) return;
            DatabaseHelper.ExecuteNonQuery($"UPDATE project_transfer_requests SET {string.Join(", ", sets)}, modified_at = GETDATE() WHERE code = N'{S(code)}'");
            // The payload holds the code plus only the columns just changed. Id 0 is sent because
            // the row Id is not loaded here.
            object payload = status != null && requestCode.Length > 0 ? new { code, status, request_code = requestCode } : status != null ? (object)new { code, status } : new { code, request_code = requestCode };
            sync?.TrackUpdate("project_transfer_requests", 0, payload, payload);
        }

        // تنفيذ نقل تعيين واحد بعد الاعتماد
        public static string ExecuteOne(string code, SyncService? sync, int language)
        {
            // Only Approved rows with a null executed_at load, so a second call for the same code
            // finds nothing. It then returns "", which callers treat as success.
            DataTable? dt = DatabaseHelper.ExecuteQuery(
                "SELECT TOP 1 * FROM project_transfer_requests WHERE code = N'" + S(code) + "' AND status = 'Approved' AND executed_at IS NULL");
            if (dt.Rows.Count == 0) return "";
            DataRow r = dt.Rows[0];
            string emp = r["emp_code"]?.ToString() ?? "";
            string fromProj = r["from_project"]?.ToString() ?? "";
            string toProj = r["to_project"]?.ToString() ?? "";
            // Picks the newest (highest Id) Active, non-deleted assignment of the employee on the
            // source project.
            int assignId = DatabaseHelper.ExecuteScalar<int>($@"SELECT TOP 1 Id FROM project_manpower_assign WHERE emp_code = N'{S(emp)}' AND project_code = N'{S(fromProj)}'
                AND status = 'Active' AND ISNULL(is_deleted,0) = 0 ORDER BY Id DESC");
            // With no assignment the request stays Approved and unexecuted. ExecuteApproved then
            // returns this message again each time the page opens.
            if (assignId <= 0)
                return language == 0 ? $"طلب النقل {code}: لا يوجد تعيين نشط للموظف على المشروع {fromProj}." : $"Transfer {code}: no active assignment of the employee on project {fromProj}.";
            // A null effective_date falls back to today.
            DateTime eff = r["effective_date"] != DBNull.Value ? Convert.ToDateTime(r["effective_date"]) : DateTime.Today;
            // ManpowerTransferWindow.Execute does the actual move. Any message it returns leaves
            // executed_at null so the request can be retried.
            string msg = ManpowerTransferWindow.Execute(assignId, emp, fromProj, toProj, eff, r["reason"]?.ToString() ?? "", r["to_plan"]?.ToString() ?? "", r["to_site"]?.ToString() ?? "", sync, language);
            if (msg.Length > 0) return msg;
            // executed_at is stamped only after success, and it is the marker that stops the move
            // from running twice.
            DatabaseHelper.ExecuteNonQuery("UPDATE project_transfer_requests SET executed_at = GETDATE(), modified_at = GETDATE() WHERE code = N'" + S(code) + "'");
            var done = new { code, executed_at = DateTime.Now };
            sync?.TrackUpdate("project_transfer_requests", 0, done, done);
            return "";
        }

        // احتياطى: نفِّذ أى طلبات نقل معتمدة بقيت معلَّقة
        public static List<string> ExecuteApproved(SyncService? sync, int language)
        {
            // Rows run in ascending Id order, and each failure message is collected. An exception
            // ends the loop, adds its message and keeps the messages gathered so far.
            var errs = new List<string>();
            try
            {
                WorkflowSchema.EnsureLocal();
                foreach (DataRow r in DatabaseHelper.ExecuteQuery("SELECT code FROM project_transfer_requests WHERE status = 'Approved' AND executed_at IS NULL AND ISNULL(is_deleted,0) = 0 ORDER BY Id").Rows)
                {
                    string msg = ExecuteOne(r["code"]?.ToString() ?? "", sync, language);
                    if (msg.Length > 0) errs.Add(msg);
                }
            }
            catch (Exception ex) { errs.Add(ex.Message); }
            return errs;
        }
    }

    // صف اعتماد طلبات نقل الموظفين بين المشاريع
    public class TransferRequestsPage : UserControl, IThemeable
    {
        private readonly int _language;
        private SyncService? _sync;
        private readonly DataGrid _dg;
        private readonly TextBlock _lblHistory, _lblStatus;
        private readonly CheckBox _chkMine;
        /// <summary>
        /// Raw query result, including status and request_code, which the grid does not show; Sel
        /// looks rows up here by code.
        /// </summary>
        private DataTable _rows = new DataTable();
        private readonly Grid _root;

        private bool Ar => _language == 0;

        public TransferRequestsPage()
        {
            // Controls are created before the permission check so the readonly fields are set even
            // when access is denied.
            _dg = new DataGrid { AutoGenerateColumns = true, IsReadOnly = true, CanUserAddRows = false, SelectionMode = DataGridSelectionMode.Single, HeadersVisibility = DataGridHeadersVisibility.Column, RowHeight = 30, FontSize = 12.5 };
            _lblHistory = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12, Margin = new Thickness(0, 8, 0, 0) };
            _lblStatus = new TextBlock { Margin = new Thickness(0, 6, 0, 0) };
            _chkMine = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 0, 0) };
            _root = new Grid();
            _language = App.Language;
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // When access is denied the constructor stops here, so Build, Load and ApplyTheme
            // never run.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "projects", true)) return;
            // _sync is created only when a connection string exists. If creation fails it stays
            // null and every Track call is skipped.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
            WorkflowSchema.EnsureLocal();
            // Runs leftover approved moves before the first Load, so the grid already shows them
            // as done. Any failures are shown in the status line joined by " | ".
            var executed = TransferRequests.ExecuteApproved(_sync, _language);
            Build();
            Load();
            if (executed.Count > 0) Status(string.Join(" | ", executed), false);
            ApplyTheme(App.IsDarkMode);
        }

        /// <summary>
        /// color is a hex string turned into a brush by BrushConverter.
        /// </summary>
        private Button Btn(string text, string color, RoutedEventHandler click)
        {
            var b = new Button
            {
                Content = text, Height = 32, MinWidth = 100, Margin = new Thickness(4, 0, 4, 0), Padding = new Thickness(12, 0, 12, 0),
                Foreground = Brushes.White, Background = (SolidColorBrush)new BrushConverter().ConvertFrom(color)!, BorderThickness = new Thickness(0),
                FontWeight = FontWeights.SemiBold
            };
            b.Click += click;
            return b;
        }

        private void Build()
        {
            var shell = new Border { Background = Brushes.White, CornerRadius = new CornerRadius(12), Padding = new Thickness(16), Margin = new Thickness(15) };
            var dock = new DockPanel();
            var header = new StackPanel();
            var head = new DockPanel();
            // The close button does something only when the hosting window is a desktop.
            var close = Btn("✕", "#EF4444", (s, e) => { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); }); close.MinWidth = 36; DockPanel.SetDock(close, Dock.Right); head.Children.Add(close);
            var help = Work_Hub.Windows.ScreenHelp.HelpButton(this); DockPanel.SetDock(help, Dock.Right); head.Children.Add(help);
            head.Children.Add(new TextBlock { Text = Ar ? "🔁 طلبات النقل بين المشاريع" : "🔁 Project Transfer Requests", FontSize = 20, FontWeight = FontWeights.Bold });
            header.Children.Add(head);
            header.Children.Add(new TextBlock { Text = Ar ? "يُنشأ الطلب من «تعيين العمالة» ← 🔄 نقل، ويُنفَّذ النقل بعد الاعتماد النهائى." : "Requests are created from «Manpower Assignment» ← 🔄 Transfer; the transfer runs after the final approval.", Foreground = Brushes.SlateGray, FontSize = 12, Margin = new Thickness(0, 2, 0, 8), TextWrapping = TextWrapping.Wrap });
            var bar = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
            _chkMine.Content = Ar ? "بانتظار اعتمادى فقط" : "Awaiting my approval only";
            // Checking or unchecking the box reloads the list with or without the "mine" filter.
            _chkMine.Checked += (s, e) => Load();
            _chkMine.Unchecked += (s, e) => Load();
            bar.Children.Add(_chkMine);
            bar.Children.Add(Btn(Ar ? "✓ اعتماد" : "✓ Approve", "#16A34A", (s, e) => Act("Approve")));
            bar.Children.Add(Btn(Ar ? "↩ إرجاع" : "↩ Return", "#F59E0B", (s, e) => Act("Return")));
            bar.Children.Add(Btn(Ar ? "✗ رفض" : "✗ Reject", "#DC2626", (s, e) => Act("Reject")));
            bar.Children.Add(Btn(Ar ? "🔄 تحديث" : "🔄 Refresh", "#64748B", (s, e) => Load()));
            header.Children.Add(bar);
            DockPanel.SetDock(header, Dock.Top);
            dock.Children.Add(header);
            var footer = new StackPanel();
            footer.Children.Add(_lblHistory);
            footer.Children.Add(_lblStatus);
            DockPanel.SetDock(footer, Dock.Bottom);
            dock.Children.Add(footer);
            // The grid is added last so the DockPanel gives it the space left between header and
            // footer.
            dock.Children.Add(_dg);
            // Changing the selection refreshes the approval history below the grid.
            _dg.SelectionChanged += (s, e) => ShowHistory();
            shell.Child = dock;
            _root.Children.Add(shell);
            Content = _root;
        }

        /// <summary>
        /// ok chooses a green dot; otherwise the text gets a red warning sign.
        /// </summary>
        private void Status(string m, bool ok) { _lblStatus.Text = (ok ? "● " : "⚠ ") + m; _lblStatus.Foreground = ok ? Brushes.SeaGreen : Brushes.IndianRed; }
        private static string S(string? v) => DatabaseHelper.SafeString(v ?? "");

        private void Load()
        {
            try
            {
                // The name follows the UI language, then falls back to the English name and then
                // the Arabic one.
                string nameExpr = Ar ? "e.full_name_ar" : "e.full_name_en";
                string me = ApprovalFlow.MyEmpCode();
                // "Mine" keeps only Pending rows that ApprovalFlow.MineSql matches for alias ri
                // and the current employee code.
                string mineCond = (_chkMine.IsChecked == true) ? " AND t.status = 'Pending' AND " + ApprovalFlow.MineSql("ri", me) : "";
                // LEFT JOINs keep requests that have no employee row or no workflow instance.
                // Pending rows come first, then the rest by newest requested_at.
                _rows = DatabaseHelper.ExecuteQuery($@"SELECT t.code, t.emp_code, ISNULL(NULLIF(e.ee_no,''), t.emp_code) AS ee_no,
                        ISNULL(NULLIF({nameExpr},''), ISNULL(e.full_name_en, e.full_name_ar)) AS ename, t.from_project, t.to_project, t.effective_date,
                        t.status, ISNULL(t.request_code,'') AS request_code, t.executed_at, ISNULL(ri.step_name,'') AS step_name,
                        ISNULL(NULLIF(ea.full_name_en,''), ISNULL(ea.full_name_ar, ri.current_approver)) AS approver_name, ISNULL(t.reason,'') AS reason
                    FROM project_transfer_requests t
                    LEFT JOIN employees e ON e.emp_code = t.emp_code
                    LEFT JOIN request_instances ri ON ri.request_code = t.request_code
                    LEFT JOIN employees ea ON ea.emp_code = ri.current_approver
                    WHERE ISNULL(t.is_deleted,0) = 0{mineCond}
                    ORDER BY CASE WHEN t.status = 'Pending' THEN 0 ELSE 1 END, t.requested_at DESC");
                // A separate display table with localized headers; its first column is the request
                // code, which Sel depends on.
                var shown = new DataTable();
                foreach (string h in Ar ? new[] { "الطلب", "رقم الموظف", "الموظف", "من", "إلى", "تاريخ النقل", "الحالة", "الخطوة", "بانتظار", "السبب" }
                                        : new[] { "Request", "EE No", "Employee", "From", "To", "Effective", "Status", "Step", "Awaiting", "Reason" })
                    shown.Columns.Add(h);
                foreach (DataRow r in _rows.Rows)
                {
                    string st = r["status"]?.ToString() ?? "";
                    // Approved is split by executed_at into done and awaiting execution. An
                    // unknown status is shown as stored.
                    string stShown = st switch { "Pending" => (Ar ? "⏳ قيد الاعتماد" : "⏳ Pending"), "Approved" => r["executed_at"] != DBNull.Value ? (Ar ? "✅ نُفِّذ" : "✅ Done") : (Ar ? "✅ معتمد — بانتظار التنفيذ" : "✅ Approved — awaiting execution"), "Rejected" => (Ar ? "❌ مرفوض" : "❌ Rejected"), "Returned" => (Ar ? "↩ أُعيد" : "↩ Returned"), "Cancelled" => (Ar ? "ملغى" : "Cancelled"), _ => st };
                    // Step and approver are shown only while the request is Pending.
                    shown.Rows.Add(r["code"], r["ee_no"], r["ename"], r["from_project"], r["to_project"], r["effective_date"] != DBNull.Value ? Convert.ToDateTime(r["effective_date"]).ToString("yyyy-MM-dd") : "",
                        stShown, st == "Pending" ? r["step_name"] : "", st == "Pending" ? r["approver_name"] : "", r["reason"]);
                }
                _dg.ItemsSource = shown.DefaultView;
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        private DataRow? Sel()
        {
            // Column 0 of the displayed row is the code, which maps back to the full row in _rows.
            string code = (_dg.SelectedItem as DataRowView)?.Row[0]?.ToString() ?? "";
            if (code.Length == 0) return null;
            return _rows.Rows.Cast<DataRow>().FirstOrDefault(r => (r["code"]?.ToString() ?? "") == code);
        }

        private void Act(string action)
        {
            DataRow? r = Sel();
            if (r == null) { Status(Ar ? "اختر طلباً" : "Select a request", false); return; }
            string requestCode = r["request_code"]?.ToString() ?? "";
            string code = r["code"]?.ToString() ?? "";
            // Only Pending rows with a workflow request code can be acted on.
            if ((r["status"]?.ToString() ?? "") != "Pending" || requestCode.Length == 0) { Status(Ar ? "الطلب ليس قيد الاعتماد" : "Not pending", false); return; }
            string comment = "";
            // Return and Reject need a non-empty comment, and closing the dialog without one
            // cancels. Approve asks for a yes/no confirmation instead.
            if (action != "Approve")
            {
                comment = Ask(Ar ? (action == "Reject" ? "سبب الرفض" : "سبب الإرجاع") : (action == "Reject" ? "Rejection reason" : "Return reason"));
                if (comment.Length == 0) return;
            }
            else if (!msk_ask.Show(Ar ? "اعتماد طلب النقل " + code + "؟" : "Approve transfer " + code + "?")) return;
            // next is the next step's name for Pending, or a message for other outcomes.
            var (outcome, next) = ApprovalFlow.Act(requestCode, action, comment);
            switch (outcome)
            {
                // Final approval follows the same path as in Submit: mark Approved, then execute
                // the move.
                case ApprovalFlow.Outcome.Final:
                    TransferRequests.SetStatus(code, "Approved", "", _sync);
                    string res = TransferRequests.ExecuteOne(code, _sync, _language);
                    if (res.Length > 0) { Status(res, false); msgs.Show(res); }
                    else Status(Ar ? "✅ اعتُمد ونُفِّذ النقل" : "✅ Approved and transferred", true);
                    break;
                case ApprovalFlow.Outcome.Pending:
                    Status((Ar ? "✅ انتقل الطلب إلى: " : "✅ Moved to: ") + next, true);
                    break;
                case ApprovalFlow.Outcome.Rejected:
                    TransferRequests.SetStatus(code, "Rejected", "", _sync);
                    Status(Ar ? "تم الرفض" : "Rejected", true);
                    break;
                case ApprovalFlow.Outcome.Returned:
                    TransferRequests.SetStatus(code, "Returned", "", _sync);
                    Status(Ar ? "أُعيد الطلب" : "Returned", true);
                    break;
                default:
                    msgs.Show(next.Length > 0 ? next : (Ar ? "تعذّر التنفيذ" : "Could not complete"));
                    break;
            }
            // Reloads after every outcome so the grid shows the new status.
            Load();
        }

        /// <summary>
        /// result is set only when OK is clicked, and the dialog closes only on non-empty text.
        /// Closing the window any other way returns "".
        /// </summary>
        private string Ask(string title)
        {
            var w = new Window { Title = title, Width = 420, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize, FlowDirection = FlowDirection };
            // Failing to set the owner is ignored; the dialog still opens, just not tied to this
            // window.
            try { w.Owner = Window.GetWindow(this); } catch { }
            var sp = new StackPanel { Margin = new Thickness(16) };
            var tb = new TextBox { Height = 70, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap };
            sp.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) });
            sp.Children.Add(tb);
            string result = "";
            var ok = new Button { Content = Ar ? "تأكيد" : "OK", Width = 100, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (s, e) => { result = tb.Text?.Trim() ?? ""; if (result.Length > 0) w.DialogResult = true; };
            sp.Children.Add(ok);
            w.Content = sp;
            w.ShowDialog();
            return result;
        }

        private void ShowHistory()
        {
            // History is cleared when nothing is selected or the row has no request code, as with
            // a request cancelled before its workflow started.
            string requestCode = Sel()?["request_code"]?.ToString() ?? "";
            if (requestCode.Length == 0) { _lblHistory.Text = ""; return; }
            IEnumerable<string> lines = ApprovalFlow.History(requestCode).Rows.Cast<DataRow>().Select(h =>
            {
                string action = h["action"]?.ToString() ?? "";
                // Maps stored action names to localized past-tense labels; unknown actions are
                // shown as stored.
                string actionShown = action switch { "Approve" => (Ar ? "اعتمد" : "Approved"), "Reject" => (Ar ? "رفض" : "Rejected"), "Return" => (Ar ? "أرجع" : "Returned"), "Skip" => (Ar ? "تخطّى" : "Skipped"), _ => action };
                string when = h["action_date"] != DBNull.Value ? Convert.ToDateTime(h["action_date"]).ToString("yyyy-MM-dd HH:mm") : "";
                string note = (h["comment"]?.ToString() ?? "").Length > 0 ? $" — {h["comment"]}" : "";
                return $"• {h["step_name"]}: {actionShown} ({h["by_name"]}, {when}){note}";
            });
            _lblHistory.Text = (Ar ? "سجل الاعتماد:\n" : "Approval history:\n") + string.Join("\n", lines);
        }

        /// <summary>
        /// Only the root background changes with the theme; the inner white shell keeps its colour.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) => _root.Background = (Brush)new BrushConverter().ConvertFrom(isDarkMode ? "#0F172A" : "#F1F5F9")!;
    }
}
