/*
 * Builds an inbox in code where HR reviews certificate and letter requests and approves or rejects
 * the pending ones. The constructor checks access, builds the layout and runs Load. Load queries
 * employee_requests joined to employees into _rows, then turns those rows into a localized display
 * table for the grid. Sel maps the selected display row back to its _rows row by request code.
 * Decide uses that row to update the request, record the change with the sync service when one
 * exists, notify the employee and reload. Ask gets the remark or rejection reason through a modal
 * dialog.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Tools;

namespace Work_Hub.Employee.Employee3
{
    /// <summary>صندوق طلبات الموظفين (شهادات وخطابات من تطبيق الجوال): الموارد البشرية تعتمد أو ترفض، ويُبلَّغ الموظف.</summary>
    public class EmployeeRequestsInboxPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Read once from App.Language, where 0 means Arabic; Ar drives every label, the flow
        /// direction and which employee name column Load queries.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Stays null when no connection string is set or creating the service throws; Decide then
        /// skips change tracking but still updates the database.
        /// </summary>
        private Work_Hub.Services.SyncService? _sync;
        private readonly DataGrid _dg;
        private readonly TextBlock _lblStatus, _lblDetails;
        private readonly ComboBox _cmbStatus;
        private readonly TextBox _txtSearch;
        /// <summary>
        /// Raw query result from the last Load. The grid shows a separate string-only table, so Sel
        /// and Decide read codes, ids and statuses from here.
        /// </summary>
        private DataTable _rows = new DataTable();
        private readonly Grid _root;
        /// <summary>
        /// Set once from the employees edit permission; without it Decide refuses before asking for
        /// any text.
        /// </summary>
        private bool _canDecide;
        private bool Ar => _language == 0;

        public EmployeeRequestsInboxPage()
        {
            _dg = new DataGrid { AutoGenerateColumns = true, IsReadOnly = true, CanUserAddRows = false,
                SelectionMode = DataGridSelectionMode.Single, HeadersVisibility = DataGridHeadersVisibility.Column, RowHeight = 30, FontSize = 12.5 };
            _lblStatus = new TextBlock { Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap };
            _lblDetails = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12, Margin = new Thickness(0, 8, 0, 0) };
            _cmbStatus = new ComboBox { Width = 170, Height = 30, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) };
            _txtSearch = new TextBox { Width = 220, Height = 30, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) };
            _root = new Grid();
            // Must be assigned before FlowDirection is set, since Ar reads _language.
            _language = App.Language;
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // When access is refused the constructor returns before Build, so the page gets no
            // content and nothing is queried; the controls above already exist because the
            // readonly fields are assigned first.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "employees", autoClose: true)) return;
            _canDecide = Work_Hub.Services.PermissionGate.CanEdit("employees");
            // Any failure creating the sync service is swallowed and leaves _sync null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new Work_Hub.Services.SyncService(App.dbConns); } catch { }
            Build();
            Load();
            ApplyTheme(App.IsDarkMode);
        }

        /// <summary>
        /// Shared factory for the coloured action buttons. The colour string goes through
        /// BrushConverter, so it must be a format that converter accepts.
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
            // Closes through the desktop host when the page sits in that window type; otherwise it
            // detaches itself by clearing the parent ContentControl.
            var close = Btn("✕", "#EF4444", (_, _) => { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; });
            // Right-docked children are placed in the order they are added. The close button ends
            // up outermost, the help button sits beside it, and the undocked title fills the rest.
            close.MinWidth = 36; DockPanel.SetDock(close, Dock.Right); hdr.Children.Add(close);
            var help = Work_Hub.Windows.ScreenHelp.HelpButton(this);
            DockPanel.SetDock(help, Dock.Right); hdr.Children.Add(help);
            hdr.Children.Add(new TextBlock { Text = Ar ? "📥 طلبات الموظفين" : "📥 Employee Requests", FontSize = 20, FontWeight = FontWeights.Bold });
            top.Children.Add(hdr);
            top.Children.Add(new TextBlock
            {
                Text = Ar ? "طلبات الشهادات والخطابات التي يقدّمها الموظفون من تطبيق الجوال. اعتمد الطلب أو ارفضه مع السبب، ويصل الإشعار للموظف."
                          : "Certificate and letter requests employees submit from the mobile app. Approve or reject with a reason; the employee is notified.",
                Foreground = Brushes.SlateGray, FontSize = 12, Margin = new Thickness(0, 2, 0, 8), TextWrapping = TextWrapping.Wrap
            });
            var actions = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
            // The empty tag on the All item makes Load skip the status condition entirely.
            foreach (var (tag, ar, en) in new[] { ("Pending", "معلقة", "Pending"), ("Approved", "معتمدة", "Approved"), ("Rejected", "مرفوضة", "Rejected"), ("", "الكل", "All") })
                _cmbStatus.Items.Add(new ComboBoxItem { Content = Ar ? ar : en, Tag = tag });
            // Pending is selected before the SelectionChanged handler is attached, so this does
            // not trigger an extra Load; the constructor loads once after Build.
            _cmbStatus.SelectedIndex = 0;
            _cmbStatus.SelectionChanged += (_, _) => Load();
            actions.Children.Add(_cmbStatus);
            _txtSearch.ToolTip = Ar ? "بحث بالموظف أو رقم الطلب" : "Search by employee or request no.";
            // Every keystroke re-runs the full database query with the new search text.
            _txtSearch.TextChanged += (_, _) => Load();
            actions.Children.Add(_txtSearch);
            actions.Children.Add(Btn(Ar ? "✓ اعتماد" : "✓ Approve", "#16A34A", (_, _) => Decide(true)));
            actions.Children.Add(Btn(Ar ? "✗ رفض" : "✗ Reject", "#DC2626", (_, _) => Decide(false)));
            actions.Children.Add(Btn(Ar ? "🔄 تحديث" : "🔄 Refresh", "#64748B", (_, _) => Load()));
            top.Children.Add(actions);
            DockPanel.SetDock(top, Dock.Top);
            panel.Children.Add(top);

            var bottom = new StackPanel();
            bottom.Children.Add(_lblDetails);
            bottom.Children.Add(_lblStatus);
            DockPanel.SetDock(bottom, Dock.Bottom);
            panel.Children.Add(bottom);
            // Added last so the DockPanel's last child fills the space between the top and bottom
            // panels; added earlier, the grid would not stretch.
            panel.Children.Add(_dg);
            // Shows the selected row's full request_details under the grid, since the display
            // table has no details column. The text clears when nothing is selected.
            _dg.SelectionChanged += (_, _) => { var r = Sel(); _lblDetails.Text = r == null ? "" : (Ar ? "التفاصيل: " : "Details: ") + r["request_details"]; };

            card.Child = panel;
            _root.Children.Add(card);
            Content = _root;
        }

        /// <summary>
        /// Reports success and failure in the same label, switching the prefix and the colour by
        /// ok.
        /// </summary>
        private void Status(string m, bool ok) { _lblStatus.Text = (ok ? "● " : "⚠ ") + m; _lblStatus.Foreground = ok ? Brushes.SeaGreen : Brushes.IndianRed; }
        /// <summary>
        /// Maps null to an empty string before DatabaseHelper.SafeString, which this page applies
        /// to user-supplied values placed inside N'...' SQL literals.
        /// </summary>
        private static string S(string? v) => DatabaseHelper.SafeString(v ?? "");
        /// <summary>
        /// DBNull and null become an empty cell; any other value is converted to a date and shown
        /// as yyyy-MM-dd, dropping the time.
        /// </summary>
        private static string D(object? v) => v == DBNull.Value || v == null ? "" : Convert.ToDateTime(v).ToString("yyyy-MM-dd");

        /// <summary>
        /// Unknown request types fall through and show as their raw code. Decide reuses this text
        /// in the employee notification, so it follows the HR user's language.
        /// </summary>
        private string TypeName(string code) => code switch
        {
            "SalaryCertificate" => Ar ? "شهادة راتب" : "Salary Certificate",
            "ExperienceCertificate" => Ar ? "شهادة خبرة" : "Experience Certificate",
            "BusinessCard" => Ar ? "كارت أعمال" : "Business Card",
            "DrivingLicenseLetter" => Ar ? "خطاب رخصة قيادة" : "Driving License Letter",
            "NoObjectionCertificate" => Ar ? "خطاب عدم ممانعة" : "NOC",
            "BankLetter" => Ar ? "خطاب بنك" : "Bank Letter",
            "EmbassyLetter" => Ar ? "خطاب سفارة" : "Embassy Letter",
            "FamilyVisaLetter" => Ar ? "خطاب استقدام عائلة" : "Family Visa Letter",
            "ResidencyRenewal" => Ar ? "تجديد إقامة" : "Residency Renewal",
            "IdReplacement" => Ar ? "بدل فاقد بطاقة" : "ID Replacement",
            "PassportDeposit" => Ar ? "إيداع جواز سفر" : "Passport Deposit",
            "PassportHandover" => Ar ? "تسلم جواز سفر" : "Passport Handover",
            "ExitPermit" => Ar ? "تصريح خروج" : "Exit Permit",
            "Other" => Ar ? "أخرى" : "Other",
            _ => code
        };

        /// <summary>
        /// Cancelled has a label but no filter item, so cancelled requests appear only under All.
        /// Unknown values are shown unchanged.
        /// </summary>
        private string StatusText(string s) => s switch
        {
            "Pending" => Ar ? "⏳ معلق" : "⏳ Pending",
            "Approved" => Ar ? "✅ معتمد" : "✅ Approved",
            "Rejected" => Ar ? "❌ مرفوض" : "❌ Rejected",
            "Cancelled" => Ar ? "ملغى من الموظف" : "Cancelled by employee",
            _ => s
        };

        /// <summary>
        /// Builds the WHERE clause from the combo and search box, reads rows into _rows and
        /// projects them into the display table. On any exception the grid keeps its previous
        /// source and the message goes to the status label.
        /// </summary>
        private void Load()
        {
            try
            {
                string nameCol = Ar ? "e.full_name_ar" : "e.full_name_en";
                string st = (_cmbStatus.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
                string q = (_txtSearch.Text ?? "").Trim();
                // A null status is treated as Pending both here and in the SELECT, so a request
                // with no status shows and filters as pending.
                string where = st.Length > 0 ? $" AND ISNULL(r.status,'Pending') = N'{S(st)}'" : "";
                // Only the name column for the current language is searched. Every field is
                // matched as a substring, so typing 15 finds any request code, employee id, name
                // or EE number containing 15.
                if (q.Length > 0) where += $" AND (r.request_code LIKE N'%{S(q)}%' OR r.emp_id LIKE N'%{S(q)}%' OR {nameCol} LIKE N'%{S(q)}%' OR e.ee_no LIKE N'%{S(q)}%')";
                // The LEFT JOIN keeps requests whose emp_id has no employee row. ee_no falls back
                // to emp_id, and the name falls back from the language column to full_name_en,
                // then emp_id. Pending sorts first, then newest request date, then highest Id.
                _rows = DatabaseHelper.ExecuteQuery($@"SELECT r.Id, r.request_code, r.emp_id, ISNULL(NULLIF(e.ee_no,''), r.emp_id) AS ee_no,
                        ISNULL(NULLIF({nameCol},''), ISNULL(e.full_name_en, r.emp_id)) AS ename, ISNULL(r.request_type,'') AS request_type,
                        r.request_date, ISNULL(r.request_details,'') AS request_details, ISNULL(r.status,'Pending') AS status, r.approval_date,
                        ISNULL(r.rejection_reason,'') AS rejection_reason, ISNULL(r.hr_remarks,'') AS hr_remarks
                    FROM employee_requests r
                    LEFT JOIN employees e ON e.emp_code = r.emp_id
                    WHERE ISNULL(r.is_deleted, 0) = 0{where}
                    ORDER BY CASE WHEN ISNULL(r.status,'Pending') = 'Pending' THEN 0 ELSE 1 END, r.request_date DESC, r.Id DESC");
                // Columns added by name alone default to string. The first column must stay the
                // request code because Sel reads v.Row[0].
                var view = new DataTable();
                foreach (var h in Ar
                    ? new[] { "الطلب", "رقم الموظف", "الموظف", "النوع", "تاريخ الطلب", "الحالة", "تاريخ القرار", "السبب / الملاحظات" }
                    : new[] { "Request", "EE No", "Employee", "Type", "Requested", "Status", "Decided", "Reason / remarks" })
                    view.Columns.Add(h);
                foreach (DataRow r in _rows.Rows)
                {
                    string s = r["status"]?.ToString() ?? "";
                    // The last column shows rejection_reason for rejected requests and hr_remarks
                    // for every other status.
                    view.Rows.Add(r["request_code"], r["ee_no"], r["ename"], TypeName(r["request_type"]?.ToString() ?? ""), D(r["request_date"]),
                        StatusText(s), D(r["approval_date"]), s == "Rejected" ? r["rejection_reason"] : r["hr_remarks"]);
                }
                _dg.ItemsSource = view.DefaultView;
                // The count is of the filtered rows returned, which equals the rows shown.
                Status(Ar ? $"{_rows.Rows.Count} طلب" : $"{_rows.Rows.Count} request(s)", true);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// Returns the _rows row whose request_code equals the selected view row's first column, or
        /// null with no selection. If two rows shared a code, the first in sort order would be
        /// returned.
        /// </summary>
        private DataRow? Sel()
        {
            if (_dg.SelectedItem is not DataRowView v) return null;
            string code = v.Row[0]?.ToString() ?? "";
            return _rows.Rows.Cast<DataRow>().FirstOrDefault(r => (r["request_code"]?.ToString() ?? "") == code);
        }

        /// <summary>
        /// Checks run in order: a selection, the edit permission, then a Pending status. That
        /// status is taken from the last Load, not from a fresh read.
        /// </summary>
        private void Decide(bool approve)
        {
            var r = Sel();
            if (r == null) { Status(Ar ? "اختر طلباً" : "Select a request", false); return; }
            if (!_canDecide) { Status(Ar ? "اعتماد الطلبات يتطلب صلاحية تعديل الموظفين" : "Deciding requests requires edit permission on Employees", false); return; }
            if ((r["status"]?.ToString() ?? "") != "Pending") { Status(Ar ? "الطلب ليس معلقاً" : "The request is not pending", false); return; }
            string code = r["request_code"]?.ToString() ?? "";
            // A rejection reason is required and approval remarks are optional; cancelling returns
            // null and leaves the request untouched.
            string note = Ask(approve ? (Ar ? "ملاحظات الموارد البشرية (اختياري)" : "HR remarks (optional)") : (Ar ? "سبب الرفض" : "Rejection reason"), !approve);
            if (note == null) return;
            string status = approve ? "Approved" : "Rejected";
            try
            {
                // approved_by and approval_date are written for rejections too. Only the text
                // column differs: hr_remarks when approving, rejection_reason when rejecting. The
                // row is matched by request_code.
                DatabaseHelper.ExecuteNonQuery($@"UPDATE employee_requests SET status = N'{status}', approved_by = N'{App.UserCode}', approval_date = GETDATE(),
                        {(approve ? "hr_remarks" : "rejection_reason")} = N'{S(note)}', modified_at = GETDATE()
                    WHERE request_code = N'{S(code)}'");
                // Reached only after the UPDATE succeeded; an exception there skips tracking, the
                // notification and the reload, and shows the message instead.
                if (_sync != null)
                {
                    // The payload mirrors the columns just written, with the time taken as text
                    // from the local clock. The cast to object lets the two anonymous types share
                    // one variable.
                    var data = approve
                        ? (object)new { request_code = code, status, approved_by = App.UserCode.ToString(), approval_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), hr_remarks = note }
                        : new { request_code = code, status, approved_by = App.UserCode.ToString(), approval_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), rejection_reason = note };
                    // The tracked change is identified by both the row Id and the request_code.
                    _sync.TrackUpdate("employee_requests", Convert.ToInt32(r["Id"]), new { request_code = code }, data);
                }
                // A notification failure is ignored, so an already saved decision is still
                // reported as done and the list still reloads.
                try
                {
                    string type = TypeName(r["request_type"]?.ToString() ?? "");
                    // The title carries both languages in one string. The body is the type name
                    // and request code, plus the note after a dash when one was given, for example
                    // Bank Letter (code) — reason.
                    Work_Hub.Services.WorkflowEngine.InsertNotification(r["emp_id"]?.ToString() ?? "", approve ? "تم اعتماد طلبك / Request approved" : "تم رفض طلبك / Request rejected",
                        $"{type} ({code})" + (note.Length > 0 ? " — " + note : ""), "EmployeeRequest", code);
                }
                catch { }
                Status(approve ? (Ar ? "✅ اعتُمد الطلب" : "✅ Request approved") : (Ar ? "تم رفض الطلب" : "Request rejected"), true);
                // Reloads so the decided request drops out of the Pending filter and shows its new
                // status.
                Load();
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>نص من المستخدم؛ null عند الإلغاء، ومطلوب غير فارغ لو required.</summary>
        private string? Ask(string title, bool required)
        {
            // Copies the page's FlowDirection so the dialog text reads in the same direction.
            var w = new Window { Title = title, Width = 420, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize, FlowDirection = FlowDirection };
            // Setting the owner can fail when no window hosts the page; the dialog then opens
            // without an owner.
            try { w.Owner = Window.GetWindow(this); } catch { }
            var panel = new StackPanel { Margin = new Thickness(16) };
            var tb = new TextBox { Height = 70, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap };
            panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) });
            panel.Children.Add(tb);
            var ok = new Button { Content = Ar ? "تأكيد" : "OK", Width = 100, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            // OK does nothing while required text is blank after trimming. Setting DialogResult
            // closes the dialog; closing it from the title bar makes ShowDialog return false and
            // Ask return null.
            ok.Click += (_, _) => { if (!required || (tb.Text ?? "").Trim().Length > 0) w.DialogResult = true; };
            panel.Children.Add(ok); w.Content = panel;
            // The text is trimmed, so an optional remark of only spaces comes back as an empty
            // string rather than null.
            return w.ShowDialog() == true ? (tb.Text ?? "").Trim() : null;
        }

        /// <summary>
        /// Only the root background follows the theme; the card keeps the white background set in
        /// Build.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) => _root.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(isDarkMode ? "#0F172A" : "#F1F5F9");
    }
}
