/*
 * Lets an admin gather the pending overtime of one project and month, preview it, and submit it as
 * a single batch to the "Overtime" approval workflow, then approve, return or reject batches step
 * by step. LoadPreview and SubmitBatch both rely on PendingRows, which picks entries by status,
 * month range, batch availability and the computed project in ProjectExpr. SubmitBatch inserts an
 * overtime_batches row and stamps its code onto each selected entry. It then starts the workflow
 * and stores the returned request code through SetBatch. Act drives later steps and hands final
 * outcomes to OvertimeBatchService.Finalize. The batch list is kept in _batches, so SelBatch can
 * map a grid selection back to the full row that Act, ShowHistory and ShowBatchRows read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Attendance.Attendance3
{
    /// <summary>
    /// كشوف الإضافي للاعتماد — الأدمن/الـHR يكشف المعلّق لمشروع وشهر
    /// (نفس تعريف المشروع: المشروع الفعلي ← تكليف الموظف فى الشهر ← المشروع الأساسي)
    /// ويرسله كدفعة واحدة لسير اعتماد "Overtime".
    /// </summary>
    public class OvertimeBatchesPage : UserControl, IThemeable
    {
        /// <summary>
        /// _language 0 selects Arabic text and right-to-left layout through Ar; any other value
        /// gives English.
        /// </summary>
        private readonly int _language; private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or the constructor throws, and every use
        /// is null-conditional, so change tracking is then silently skipped.
        /// </summary>
        private SyncService? _sync;
        private bool Ar => _language == 0;
        /// <summary>
        /// Replaced by a fresh Grid in Build; the initial instance only keeps ApplyTheme's
        /// dereference non-null.
        /// </summary>
        private Grid? _root = new();
        /// <summary>
        /// Raw result of the last LoadBatches query, kept because the displayed view drops
        /// request_code and the raw status that Act and ShowHistory need.
        /// </summary>
        private DataTable _batches = new();
        private readonly ComboBox _cmbProject, _cmbMonth;
        private readonly TextBox _txtYear;
        private readonly DataGrid _dgRows, _dgBatches;
        private readonly TextBlock _lblRows, _lblStatus, _lblHistory;
        private readonly CheckBox _chkMine;
        /// <summary>
        /// Ot_code values of the last preview, with empty codes dropped.
        /// </summary>
        private List<string> _previewCodes = new();

        /// <summary>
        /// The controls are created before anything else because the fields are readonly and Build
        /// places them. The language is read before FlowDirection is set, because Ar depends on it.
        /// </summary>
        public OvertimeBatchesPage()
        {
            _cmbProject = new ComboBox { Width = 280, Height = 32 };
            _cmbMonth = new ComboBox { Width = 70, Height = 32 };
            _txtYear = new TextBox { Width = 70, Height = 32, VerticalContentAlignment = VerticalAlignment.Center };
            _dgRows = MakeGrid(); _dgBatches = MakeGrid();
            _lblRows = new TextBlock { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 4) };
            _lblStatus = new TextBlock { Margin = new Thickness(0, 6, 0, 0) };
            _lblHistory = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0), FontSize = 12 };
            _chkMine = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 0, 0) };
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            FlowDirection = Ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // When access is refused the constructor stops here, so the page has no built content
            // and loads no data.
            if (!PermissionGate.RequireAccess(this, "attendance", true)) return;
            // A failure to create the sync service is swallowed; the page still works against the
            // database without tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
            WorkflowSchema.EnsureLocal();
            Build();
            LoadProjects();
            // Attached after LoadProjects, so the combo already holds its project items.
            ComboSearch.Attach(_cmbProject);
            LoadBatches();
            // Runs after Build because Build replaces _root, and the background must go on the
            // grid that is actually shown.
            ApplyTheme(_isDarkMode);
        }

        /// <summary>
        /// Both grids generate columns from the bound DataTable, so the localized column names
        /// built in LoadPreview, LoadBatches and ShowBatchRows become the headers.
        /// </summary>
        private static DataGrid MakeGrid() => new()
        {
            AutoGenerateColumns = true, IsReadOnly = true, CanUserAddRows = false,
            SelectionMode = DataGridSelectionMode.Single, SelectionUnit = DataGridSelectionUnit.FullRow,
            HeadersVisibility = DataGridHeadersVisibility.Column, RowHeight = 30,
            FontSize = 12.5, GridLinesVisibility = DataGridGridLinesVisibility.Horizontal
        };

        /// <summary>
        /// The color is a hex string parsed by BrushConverter; text is always white, so the
        /// background must be dark enough to read.
        /// </summary>
        private Button Btn(string text, string color, RoutedEventHandler click)
        {
            var b = new Button
            {
                Content = text, Height = 32, MinWidth = 110, Margin = new Thickness(4, 0, 4, 0), Padding = new Thickness(12, 0, 12, 0),
                Foreground = Brushes.White, Background = (SolidColorBrush)new BrushConverter().ConvertFrom(color)!,
                BorderThickness = new Thickness(0), FontWeight = FontWeights.SemiBold, Cursor = System.Windows.Input.Cursors.Hand
            };
            b.Click += click;
            return b;
        }

        private Border Card(UIElement child) => new()
        {
            Background = Brushes.White, CornerRadius = new CornerRadius(12), Padding = new Thickness(16, 12, 16, 12),
            Margin = new Thickness(15, 8, 15, 8), Child = child
        };

        /// <summary>
        /// Four rows: the header card and the status card size to content, and the preview and
        /// batch cards split the remaining height equally (1* each).
        /// </summary>
        private void Build()
        {
            _root = new Grid();
            _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            _root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // عنوان + أزرار إغلاق/مساعدة
            var top = new StackPanel();
            var titleRow = new DockPanel();
            // Closes through the hosting window only when it is a desktop; in any other host the
            // button does nothing.
            var close = Btn("✕", "#EF4444", (_, _) => (Window.GetWindow(this) as desktop)?.CloseCurrentPage());
            close.MinWidth = 36; DockPanel.SetDock(close, Dock.Right); titleRow.Children.Add(close);
            var help = ScreenHelp.HelpButton(this); DockPanel.SetDock(help, Dock.Right); titleRow.Children.Add(help);
            titleRow.Children.Add(new TextBlock { Text = Ar ? "⏱ كشوف الإضافي للاعتماد" : "⏱ Overtime Batches", FontSize = 20, FontWeight = FontWeights.Bold, Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#1E293B")! });
            top.Children.Add(titleRow);
            top.Children.Add(new TextBlock { Text = Ar ? "يجهّز الأدمن كشف الإضافي المعلّق لمشروع وشهر ويرسله لسير الموافقات؛ كل خطوة تعتمد الكشف كاملاً أو تُرجعه أو ترفضه." : "The admin prepares the pending overtime of a project and month and sends it through the approval workflow; each step approves, returns or rejects the whole batch.", FontSize = 12, Foreground = Brushes.SlateGray, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 10) });
            // The warning is informational only; nothing below is disabled when the workflow is
            // off.
            if (!ApprovalFlow.Enabled("Overtime"))
                top.Children.Add(new Border { Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FEF3C7")!, CornerRadius = new CornerRadius(8), Padding = new Thickness(10, 6, 10, 6), Margin = new Thickness(0, 0, 0, 8), Child = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#92400E")!, Text = Ar ? "⚠️ سير اعتماد الإضافي غير مفعّل للشركة (الإعدادات الإقليمية). الكشوف تعمل، لكن اعتماد الإضافي سطراً سطراً ما زال متاحاً." : "⚠️ The overtime approval workflow is off for the company (Regional Settings). Batches work, but line-by-line approval is still available." } });

            var f = new WrapPanel { Margin = new Thickness(0, 0, 0, 4) };
            f.Children.Add(new TextBlock { Text = Ar ? "🏗️ المشروع:" : "🏗️ Project:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0), FontWeight = FontWeights.SemiBold });
            f.Children.Add(_cmbProject);
            f.Children.Add(new TextBlock { Text = Ar ? "  الشهر:" : "  Month:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 6, 0), FontWeight = FontWeights.SemiBold });
            for (int i = 1; i <= 12; i++) _cmbMonth.Items.Add(i.ToString("00"));
            // Defaults to the previous month; in January, prev falls in December of the prior
            // year, so index 11 is chosen and the year box shows the earlier year.
            var prev = DateTime.Today.AddMonths(-1); _cmbMonth.SelectedIndex = prev.Month - 1;
            _txtYear.Text = prev.Year.ToString(CultureInfo.InvariantCulture);
            f.Children.Add(_cmbMonth);
            f.Children.Add(new TextBlock { Text = " / ", VerticalAlignment = VerticalAlignment.Center });
            f.Children.Add(_txtYear);
            f.Children.Add(Btn(Ar ? "🔍 عرض المعلّق" : "🔍 Show pending", "#2563EB", (_, _) => LoadPreview()));
            f.Children.Add(Btn(Ar ? "📨 إرسال الكشف للاعتماد" : "📨 Submit batch", "#16A34A", (_, _) => SubmitBatch()));
            top.Children.Add(f);
            var cTop = Card(top); Grid.SetRow(cTop, 0); _root.Children.Add(cTop);

            // صفوف المعاينة
            var p1 = new DockPanel();
            DockPanel.SetDock(_lblRows, Dock.Top); p1.Children.Add(_lblRows); p1.Children.Add(_dgRows);
            var c1 = Card(p1); Grid.SetRow(c1, 1); _root.Children.Add(c1);

            // الكشوف + إجراءات الاعتماد
            var p2 = new DockPanel();
            var actions = new WrapPanel { Margin = new Thickness(0, 0, 0, 6) };
            actions.Children.Add(new TextBlock { Text = Ar ? "📋 الكشوف" : "📋 Batches", FontWeight = FontWeights.Bold, FontSize = 14, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) });
            _chkMine.Content = Ar ? "بانتظار اعتمادى فقط" : "Awaiting my approval only";
            // Both checking and unchecking reload the list, so the filter always matches the box.
            _chkMine.Checked += (_, _) => LoadBatches(); _chkMine.Unchecked += (_, _) => LoadBatches();
            actions.Children.Add(_chkMine);
            actions.Children.Add(Btn(Ar ? "✓ اعتماد" : "✓ Approve", "#16A34A", (_, _) => Act("Approve")));
            actions.Children.Add(Btn(Ar ? "↩ إرجاع" : "↩ Return", "#F59E0B", (_, _) => Act("Return")));
            actions.Children.Add(Btn(Ar ? "✗ رفض" : "✗ Reject", "#DC2626", (_, _) => Act("Reject")));
            actions.Children.Add(Btn(Ar ? "👁 صفوف الكشف" : "👁 Batch rows", "#475569", (_, _) => ShowBatchRows()));
            actions.Children.Add(Btn(Ar ? "🔄 تحديث" : "🔄 Refresh", "#64748B", (_, _) => LoadBatches()));
            DockPanel.SetDock(actions, Dock.Top); p2.Children.Add(actions);
            DockPanel.SetDock(_lblHistory, Dock.Bottom); p2.Children.Add(_lblHistory);
            p2.Children.Add(_dgBatches);
            // Each selection change rebuilds the approval history text for the newly selected
            // batch.
            _dgBatches.SelectionChanged += (_, _) => ShowHistory();
            var c2 = Card(p2); Grid.SetRow(c2, 2); _root.Children.Add(c2);

            var c3 = Card(_lblStatus); Grid.SetRow(c3, 3); _root.Children.Add(c3);
            Content = _root;
        }

        private void Status(string msg, bool ok)
        {
            _lblStatus.Text = (ok ? "● " : "⚠ ") + msg;
            _lblStatus.Foreground = ok ? Brushes.SeaGreen : Brushes.IndianRed;
        }

        // ============================================================
        //  المشاريع + التعريف المشترك للمشروع الفعلي
        // ============================================================
        private static string S(string v) => DatabaseHelper.SafeString(v ?? "");
        /// <summary>
        /// The argument is a column prefix such as "ot." or "b.". Null counts as not deleted, and
        /// both bit and text forms are handled, so 1, '1' and 'True' are all excluded after LOWER.
        /// </summary>
        private static string NotDel(string a = "") => $"ISNULL(LOWER(CONVERT(VARCHAR(10), {a}is_deleted)), '0') NOT IN ('1','true')";

        /// <summary>
        /// Shows the Arabic or English name, falling back to aname when the chosen column is empty.
        /// The trimmed code goes into Tag, which SelProject reads back. Errors go to the status bar
        /// instead of throwing.
        /// </summary>
        private void LoadProjects()
        {
            try
            {
                string nameCol = Ar ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL(NULLIF({nameCol},''), aname) AS nm FROM projects WHERE {NotDel()} ORDER BY code");
                foreach (DataRow r in dt.Rows)
                    _cmbProject.Items.Add(new ComboBoxItem { Content = $"{r["code"]} — {r["nm"]}", Tag = r["code"]?.ToString()?.Trim() });
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// Returns an empty string when no item is selected or the tag is null; callers treat that
        /// as "choose the project".
        /// </summary>
        private string SelProject() => (_cmbProject.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
        /// <summary>
        /// An unparsable year parses to 0 and, like any year outside 2000–2100, falls back to the
        /// current year, so "abc" gives this year. With no month selected the index is -1, m
        /// becomes 0, and the current month is used.
        /// </summary>
        private (int Y, int M) SelPeriod()
        {
            int.TryParse(_txtYear.Text?.Trim(), out int y); int m = _cmbMonth.SelectedIndex + 1;
            return (y is < 2000 or > 2100 ? DateTime.Today.Year : y, m is < 1 ? DateTime.Today.Month : m);
        }

        /// <summary>
        /// تعريف المشروع الفعلي لسجل الإضافي ot والموظف e
        /// (الموقع الفعلي ← تكليف الشهر الأحدث ← المشروع الأساسي).
        /// </summary>
        internal static string ProjectExpr => "COALESCE(\n" +
            "            (SELECT TOP 1 wl.project_code FROM daily_attendance da\n" +
            "                JOIN work_locations wl ON CONVERT(NVARCHAR(50), wl.code) = CONVERT(NVARCHAR(50), da.check_in_location_id)\n" +
            "              WHERE da.emp_id = ot.emp_id AND CAST(da.attendance_date AS DATE) = CAST(ot.ot_date AS DATE) AND ISNULL(wl.project_code, '') <> ''),\n" +
            "            (SELECT TOP 1 pa.project_code FROM project_manpower_assign pa\n" +
            "              WHERE pa.emp_code = ot.emp_id AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')\n" +
            "                AND (pa.start_date IS NULL OR CAST(pa.start_date AS DATE) <= CAST(ot.ot_date AS DATE))\n" +
            "                AND (pa.end_date IS NULL OR CAST(pa.end_date AS DATE) >= CAST(ot.ot_date AS DATE))\n" +
            "              ORDER BY pa.start_date DESC),\n" +
            "            (SELECT TOP 1 wl2.project_code FROM work_locations wl2\n" +
            "              WHERE CONVERT(NVARCHAR(50), wl2.code) = CONVERT(NVARCHAR(50), e.work_location_id) AND ISNULL(wl2.project_code, '') <> ''),\n" +
            "            '')";

        /// <summary>
        /// The month bounds run from day 1 to the day before the next month's first day, so m = 4
        /// covers days 1–30, and February in a leap year ends on day 29. ProjectExpr refers to the
        /// aliases ot and e, so this query must keep those alias names.
        /// </summary>
        private DataTable PendingRows(string project, int y, int m)
        {
            var first = new DateTime(y, m, 1); var last = first.AddMonths(1).AddDays(-1);
            string ns = Ar ? "e.full_name_ar" : "e.full_name_en";
            // An entry qualifies only if it is Pending and not deleted, falls in the month, and
            // either has no batch or belongs to a batch that ended Returned, Rejected or
            // Cancelled. Entries held by a Pending or Approved batch are therefore excluded. Its
            // computed project must also equal the chosen code. With no matching employee,
            // e.work_location_id is null, so only the attendance and assignment fallbacks of
            // ProjectExpr can match.
            return DatabaseHelper.ExecuteQuery($@"
                SELECT ot.ot_code, ot.emp_id, ISNULL(NULLIF(e.ee_no,''), ot.emp_id) AS ee_no,
                       ISNULL(NULLIF({ns},''), ISNULL(e.full_name_en, e.full_name_ar)) AS emp_name,
                       CAST(ot.ot_date AS DATE) AS ot_date, ISNULL(ot.total_hours,0) AS hours, ISNULL(ot.ot_amount,0) AS amount, ISNULL(ot.reason,'') AS reason
                  FROM overtime_entries ot
                  LEFT JOIN employees e ON e.emp_code = ot.emp_id
                 WHERE ot.status = 'Pending' AND {NotDel("ot.")}
                   AND CAST(ot.ot_date AS DATE) BETWEEN '{first:yyyy-MM-dd}' AND '{last:yyyy-MM-dd}'
                   AND (ISNULL(ot.batch_code,'') = '' OR ot.batch_code IN (SELECT batch_code FROM overtime_batches WHERE status IN ('Returned','Rejected','Cancelled')))
                   AND N'{S(project)}' = {ProjectExpr}
                 ORDER BY emp_name, ot.ot_date");
        }

        /// <summary>
        /// Builds a separate display table with localized headers, because the grid auto-generates
        /// columns and the raw query uses internal names.
        /// </summary>
        private void LoadPreview()
        {
            string project = SelProject();
            if (project.Length == 0) { Status(Ar ? "اختر المشروع" : "Choose the project", false); return; }
            var (y, m) = SelPeriod();
            try
            {
                var dt = PendingRows(project, y, m);
                // Keeps the non-empty ot_code values of the previewed rows.
                _previewCodes = dt.Rows.Cast<DataRow>().Select(r => r["ot_code"]?.ToString() ?? "").Where(c => c.Length > 0).ToList();
                var view = new DataTable();
                view.Columns.Add(Ar ? "رقم الموظف" : "EE No"); view.Columns.Add(Ar ? "الموظف" : "Employee");
                view.Columns.Add(Ar ? "التاريخ" : "Date"); view.Columns.Add(Ar ? "الساعات" : "Hours", typeof(decimal));
                view.Columns.Add(Ar ? "المبلغ" : "Amount", typeof(decimal)); view.Columns.Add(Ar ? "السبب" : "Reason");
                foreach (DataRow r in dt.Rows)
                    view.Rows.Add(r["ee_no"], r["emp_name"], Convert.ToDateTime(r["ot_date"]).ToString("yyyy-MM-dd"), Convert.ToDecimal(r["hours"]), Convert.ToDecimal(r["amount"]), r["reason"]);
                _dgRows.ItemsSource = view.DefaultView;
                decimal h = dt.Rows.Cast<DataRow>().Sum(r => Convert.ToDecimal(r["hours"]));
                decimal amt = dt.Rows.Cast<DataRow>().Sum(r => Convert.ToDecimal(r["amount"]));
                // Counts employees by distinct emp_id, so three entries for two people report 2
                // employees.
                int emps = dt.Rows.Cast<DataRow>().Select(r => r["emp_id"]?.ToString()).Distinct().Count();
                _lblRows.Text = Ar ? $"الإضافي المعلّق: {dt.Rows.Count} سجل · {emps} موظف · {h:N1} ساعة · {amt:N2}"
                                   : $"Pending overtime: {dt.Rows.Count} rows · {emps} employees · {h:N1} h · {amt:N2}";
                Status(Ar ? "تم التحميل" : "Loaded", true);
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// Refuses a second Pending batch for the same project and period, re-reads the pending
        /// rows instead of trusting the preview, and asks for confirmation. It then creates the
        /// batch, claims the rows and starts the workflow.
        /// </summary>
        private void SubmitBatch()
        {
            string project = SelProject();
            if (project.Length == 0) { Status(Ar ? "اختر المشروع" : "Choose the project", false); return; }
            var (y, m) = SelPeriod();
            try
            {
                // Only a Pending batch blocks here; after an approval a new batch can be made, but
                // PendingRows will not pick up rows still held by the approved batch.
                int exist = DatabaseHelper.ExecuteScalar<int>($@"SELECT COUNT(*) FROM overtime_batches WHERE project_code = N'{S(project)}'
                    AND period_year = {y} AND period_month = {m} AND status = 'Pending' AND {NotDel()}");
                if (exist > 0) { msgs.Show(Ar ? "يوجد كشف معلّق لهذا المشروع والشهر بالفعل." : "There is already a pending batch for this project and month."); return; }

                var dt = PendingRows(project, y, m);
                if (dt.Rows.Count == 0) { msgs.Show(Ar ? "لا يوجد إضافي معلّق لهذا المشروع فى الشهر المحدد." : "No pending overtime for this project in the selected month."); return; }
                decimal h = dt.Rows.Cast<DataRow>().Sum(r => Convert.ToDecimal(r["hours"]));
                decimal amt = dt.Rows.Cast<DataRow>().Sum(r => Convert.ToDecimal(r["amount"]));
                // Shows the count and totals from this fresh read; answering no leaves the
                // database unchanged.
                if (!msk_ask.Show(Ar ? $"إرسال كشف {project} لشهر {m:00}/{y} للاعتماد؟\n{dt.Rows.Count} سجل · {h:N1} ساعة · {amt:N2}"
                                     : $"Submit the {project} batch for {m:00}/{y}?\n{dt.Rows.Count} rows · {h:N1} h · {amt:N2}")) return;

                // The batch code is built from the current time down to milliseconds, for example
                // "OTB-D" followed by yyMMddHHmmssfff.
                string code = "OTB-D" + DateTime.Now.ToString("yyMMddHHmmssfff");
                string by = ApprovalFlow.MyEmpCode();
                string byName = App.UserName ?? "";
                string inv(decimal v) => v.ToString(CultureInfo.InvariantCulture);

                // The totals are written with invariant culture so decimals keep a dot in the SQL.
                // prepared_by falls back to "U" plus the user code when MyEmpCode returns nothing.
                DatabaseHelper.ExecuteNonQuery($@"INSERT INTO overtime_batches
                    (batch_code, project_code, period_year, period_month, rows_count, total_hours, total_amount, status, prepared_by, prepared_name, prepared_at, is_deleted, company_id, modified_at, modified_by_device)
                    VALUES (N'{code}', N'{S(project)}', {y}, {m}, {dt.Rows.Count}, {inv(h)}, {inv(amt)}, 'Pending', N'{S(by.Length > 0 ? by : "U" + App.UserCode)}', N'{S(byName)}', GETDATE(), 0, {App.CompanyId}, GETDATE(), N'{S(Environment.MachineName)}')");
                // The new Id is looked up by the unique batch code so the insert can be tracked
                // for sync with its row id.
                int id = DatabaseHelper.ExecuteScalar<int>($"SELECT TOP 1 Id FROM overtime_batches WHERE batch_code = N'{code}'");
                _sync?.TrackInsert("overtime_batches", id, new { code, project, y, m, rows = dt.Rows.Count, h, amt, status = "Pending", by = by.Length > 0 ? by : "U" + App.UserCode, byName, prepared = DateTime.Now, deleted = false });

                // Each row is stamped with the batch code, which removes it from later PendingRows
                // results while the batch stays Pending.
                foreach (DataRow r in dt.Rows)
                {
                    string otCode = r["ot_code"]?.ToString() ?? "";
                    DatabaseHelper.ExecuteNonQuery($"UPDATE overtime_entries SET batch_code = N'{code}' WHERE ot_code = N'{S(otCode)}'");
                    _sync?.TrackUpdate("overtime_entries", 0, new { ot_code = otCode, batch_code = code }, new { ot_code = otCode, batch_code = code });
                }

                string docTitle = $"{project} — {m:00}/{y} ({dt.Rows.Count} rows, {h:N1} h)";
                // The workflow is keyed by the batch code; the returned request code and current
                // step feed SetBatch and the status message.
                var (oc, reqCode, curStep) = ApprovalFlow.Start("Overtime", code, "", docTitle, project, "", null);
                // With no workflow defined the batch is marked Cancelled. Its rows keep the batch
                // code, but because Cancelled is in PendingRows' allowed list they show as pending
                // again.
                if (oc == ApprovalFlow.Outcome.NotConfigured)
                {
                    SetBatch(code, "Cancelled", "");
                    msgs.Show(Ar ? "لا يوجد مسار معرَّف لاعتماد الإضافي. عرّفه من «مسارات الموافقات» ← «مسارات جاهزة»."
                                  : "No overtime approval workflow is defined. Define it in «Approval Workflows» ← «Ready workflows».");
                    return;
                }
                // Only the request code is stored here; the status stays Pending unless Finalize
                // changes it.
                SetBatch(code, null, reqCode);
                // A Final outcome at start means no step applied, so the batch is finalized as
                // Approved at once.
                if (oc == ApprovalFlow.Outcome.Final)
                    OvertimeBatchService.Finalize(code, "Approved", _sync);
                Status(oc == ApprovalFlow.Outcome.Final ? (Ar ? "اعتُمد الكشف (لا خطوات منطبقة)" : "Batch approved (no applicable steps)")
                                                        : (Ar ? "أُرسل الكشف — الخطوة: " + curStep : "Batch submitted — step: " + curStep), true);
                // Refreshes both grids, so the submitted rows vanish from the preview and the new
                // batch shows in the list.
                LoadPreview(); LoadBatches();
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// Builds the SET list from what is given: a null status leaves the status alone, an empty
        /// request code leaves request_code alone, and with neither the call does nothing. For
        /// example, SetBatch(code, "Cancelled", "") updates only the status.
        /// </summary>
        private void SetBatch(string code, string? status, string requestCode)
        {
            var sets = new List<string>();
            if (status != null) sets.Add($"status = N'{status}'");
            if (requestCode.Length > 0) sets.Add($"request_code = N'{S(requestCode)}'");
            if (sets.Count == 0) return;
            DatabaseHelper.ExecuteNonQuery($"UPDATE overtime_batches SET {string.Join(", ", sets)}, modified_at = GETDATE() WHERE batch_code = N'{S(code)}'");
            // The tracked payload carries the same fields that were updated, so sync sees exactly
            // what changed.
            if (status != null && requestCode.Length > 0) _sync?.TrackUpdate("overtime_batches", 0, new { code, status, requestCode }, new { code, status, requestCode });
            else if (status != null) _sync?.TrackUpdate("overtime_batches", 0, new { code, status }, new { code, status });
            else _sync?.TrackUpdate("overtime_batches", 0, new { code, requestCode }, new { code, requestCode });
        }

        // ============================================================
        //  الكشوف + الاعتماد
        // ============================================================
        private void LoadBatches()
        {
            // The "mine" filter keeps only Pending batches and adds ApprovalFlow.MineSql on the
            // request_instances alias ri. Pending batches sort first, then newest by preparation
            // time.
            try
            {
                string pname = Ar ? "p.aname" : "p.ename";
                string myCode = ApprovalFlow.MyEmpCode();
                // MineSql receives the alias "ri", which must match the join alias used in the
                // query below.
                string mine = (_chkMine.IsChecked == true) ? " AND b.status = 'Pending' AND " + ApprovalFlow.MineSql("ri", myCode) : "";
                _batches = DatabaseHelper.ExecuteQuery($@"
                    SELECT b.batch_code, b.project_code, ISNULL(NULLIF({pname},''), p.aname) AS pname, b.period_year, b.period_month,
                           b.rows_count, b.total_hours, b.total_amount, b.status, ISNULL(b.request_code,'') AS request_code,
                           ISNULL(ri.step_name,'') AS step_name, ISNULL(ri.current_approver,'') AS approver,
                           ISNULL(NULLIF(ea.full_name_en,''), ISNULL(ea.full_name_ar, ri.current_approver)) AS approver_name,
                           ISNULL(b.prepared_name,'') AS prepared_name, b.prepared_at
                      FROM overtime_batches b
                      LEFT JOIN projects p ON p.code = b.project_code
                      LEFT JOIN request_instances ri ON ri.request_code = b.request_code
                      LEFT JOIN employees ea ON ea.emp_code = ri.current_approver
                     WHERE {NotDel("b.")}{mine}
                     ORDER BY CASE WHEN b.status = 'Pending' THEN 0 ELSE 1 END, b.prepared_at DESC");
                var view = new DataTable();
                view.Columns.Add(Ar ? "الكشف" : "Batch"); view.Columns.Add(Ar ? "المشروع" : "Project"); view.Columns.Add(Ar ? "الشهر" : "Month");
                view.Columns.Add(Ar ? "السجلات" : "Rows", typeof(int)); view.Columns.Add(Ar ? "الساعات" : "Hours", typeof(decimal));
                view.Columns.Add(Ar ? "المبلغ" : "Amount", typeof(decimal)); view.Columns.Add(Ar ? "الحالة" : "Status");
                view.Columns.Add(Ar ? "الخطوة الحالية" : "Current step"); view.Columns.Add(Ar ? "بانتظار" : "Awaiting"); view.Columns.Add(Ar ? "جهّزه" : "Prepared by");
                // Step and awaited approver are blanked for non-Pending batches, since a finished
                // request's leftover step would mislead.
                foreach (DataRow r in _batches.Rows)
                    view.Rows.Add(r["batch_code"], $"{r["project_code"]} — {r["pname"]}", $"{Convert.ToInt32(r["period_month"]):00}/{r["period_year"]}",
                        Convert.ToInt32(r["rows_count"]), Convert.ToDecimal(r["total_hours"]), Convert.ToDecimal(r["total_amount"]), StatusText(r["status"]?.ToString() ?? ""),
                        r["status"]?.ToString() == "Pending" ? r["step_name"] : "", r["status"]?.ToString() == "Pending" ? r["approver_name"] : "", r["prepared_name"]);
                _dgBatches.ItemsSource = view.DefaultView;
            }
            catch (Exception ex) { Status(ex.Message, false); }
        }

        /// <summary>
        /// Maps stored statuses to localized labels; an unknown status is shown as stored.
        /// </summary>
        private string StatusText(string s) => s switch
        {
            "Pending" => Ar ? "⏳ قيد الاعتماد" : "⏳ Pending",
            "Approved" => Ar ? "✅ معتمد" : "✅ Approved",
            "Rejected" => Ar ? "❌ مرفوض" : "❌ Rejected",
            "Returned" => Ar ? "↩ أُعيد للتعديل" : "↩ Returned",
            "Cancelled" => Ar ? "ملغى" : "Cancelled",
            _ => s
        };

        /// <summary>
        /// Column 0 of the displayed row is the batch code, which is matched back to _batches for
        /// the full row. It returns null when nothing is selected or the code is no longer in
        /// _batches.
        /// </summary>
        private DataRow? SelBatch()
        {
            if (_dgBatches.SelectedItem is not DataRowView v) return null;
            string code = v.Row[0]?.ToString() ?? "";
            return _batches.Rows.Cast<DataRow>().FirstOrDefault(r => (r["batch_code"]?.ToString() ?? "") == code);
        }

        /// <summary>
        /// Only a Pending batch with a request code can be acted on. Return and Reject need a
        /// non-empty reason, while Approve needs confirmation instead.
        /// </summary>
        private void Act(string action)
        {
            var row = SelBatch();
            if (row == null) { Status(Ar ? "اختر كشفاً" : "Select a batch", false); return; }
            string reqCode = row["request_code"]?.ToString() ?? "";
            string code = row["batch_code"]?.ToString() ?? "";
            if (row["status"]?.ToString() != "Pending" || reqCode.Length == 0) { Status(Ar ? "الكشف ليس قيد الاعتماد" : "The batch is not pending", false); return; }
            string comment = "";
            if (action != "Approve")
            {
                comment = AskText(Ar ? (action == "Reject" ? "سبب الرفض" : "سبب الإرجاع") : (action == "Reject" ? "Rejection reason" : "Return reason"));
                // AskText returns empty when the dialog is closed without a confirmed reason,
                // which cancels the action.
                if (comment.Length == 0) return;
            }
            else if (!msk_ask.Show(Ar ? "اعتماد الكشف " + code + "؟" : "Approve batch " + code + "?")) return;

            // Final, Rejected and Returned outcomes are passed to Finalize with a matching status.
            // A Pending outcome means the request moved to the step named in detail, and any other
            // outcome shows detail or a generic failure.
            var (outc, detail) = ApprovalFlow.Act(reqCode, action, comment);
            switch (outc)
            {
                case ApprovalFlow.Outcome.Final:
                    OvertimeBatchService.Finalize(code, "Approved", _sync);
                    Status(Ar ? "✅ اعتُمد الكشف نهائياً — صفوفه معتمدة للمسير" : "✅ Batch finally approved — its rows are approved for payroll", true);
                    break;
                case ApprovalFlow.Outcome.Pending:
                    Status((Ar ? "✅ انتقل الكشف إلى: " : "✅ Moved to: ") + detail, true);
                    break;
                case ApprovalFlow.Outcome.Rejected:
                    OvertimeBatchService.Finalize(code, "Rejected", _sync);
                    Status(Ar ? "تم رفض الكشف" : "Batch rejected", true);
                    break;
                case ApprovalFlow.Outcome.Returned:
                    OvertimeBatchService.Finalize(code, "Returned", _sync);
                    Status(Ar ? "أُعيد الكشف — صفوفه متاحة لكشف جديد" : "Batch returned — its rows can go in a new batch", true);
                    break;
                default:
                    msgs.Show(detail.Length > 0 ? detail : (Ar ? "تعذّر التنفيذ" : "Could not complete")); break;
            }
            // Reloads after every outcome, including failures, so status, step and approver
            // reflect the database.
            LoadBatches();
        }

        /// <summary>
        /// A modal prompt that returns the trimmed text. OK closes the window only when the text is
        /// non-empty; closing by other means returns an empty string unless OK was pressed with
        /// text.
        /// </summary>
        private string AskText(string title)
        {
            var w = new Window { Title = title, Width = 420, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize, FlowDirection = FlowDirection };
            // A failure to set the owner is ignored; the dialog still shows, just not centred on
            // this page's window.
            try { w.Owner = Window.GetWindow(this); } catch { }
            var sp = new StackPanel { Margin = new Thickness(16) };
            sp.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) });
            var tb = new TextBox { Height = 70, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap };
            sp.Children.Add(tb);
            string result = "";
            var btn = new Button { Content = Ar ? "تأكيد" : "OK", Width = 100, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            btn.Click += (_, _) => { result = tb.Text?.Trim() ?? ""; if (result.Length > 0) w.DialogResult = true; };
            sp.Children.Add(btn);
            w.Content = sp;
            w.ShowDialog();
            return result;
        }

        /// <summary>
        /// Clears the label when nothing is selected or the batch has no request code, as with a
        /// Cancelled batch from an unconfigured workflow.
        /// </summary>
        private void ShowHistory()
        {
            var row = SelBatch();
            if (row == null) { _lblHistory.Text = ""; return; }
            string reqCode = row["request_code"]?.ToString() ?? "";
            if (reqCode.Length == 0) { _lblHistory.Text = ""; return; }
            var hist = ApprovalFlow.History(reqCode);
            var lines = hist.Rows.Cast<DataRow>().Select(r =>
            {
                // Known actions are localized and any other action name is shown as stored.
                string ac = r["action"]?.ToString() ?? "", al = ac switch { "Approve" => Ar ? "اعتمد" : "Approved", "Reject" => Ar ? "رفض" : "Rejected", "Return" => Ar ? "أرجع" : "Returned", "Skip" => Ar ? "تخطّى" : "Skipped", _ => ac };
                // A null action date shows as an empty string instead of throwing in
                // Convert.ToDateTime.
                string d = r["action_date"] != DBNull.Value ? Convert.ToDateTime(r["action_date"]).ToString("yyyy-MM-dd HH:mm") : "";
                string cm = (r["comment"]?.ToString() ?? "").Length > 0 ? $" — {r["comment"]}" : "";
                return $"• {r["step_name"]}: {al} ({r["by_name"]}, {d}){cm}";
            });
            _lblHistory.Text = (Ar ? "سجل الاعتماد:\n" : "Approval history:\n") + string.Join("\n", lines);
        }

        /// <summary>
        /// Reuses the preview grid to list every entry stamped with the selected batch code,
        /// whatever their current status. It replaces the preview until Show pending is pressed
        /// again.
        /// </summary>
        private void ShowBatchRows()
        {
            var row = SelBatch();
            if (row == null) { Status(Ar ? "اختر كشفاً" : "Select a batch", false); return; }
            string code = row["batch_code"]?.ToString() ?? "";
            string ns = Ar ? "e.full_name_ar" : "e.full_name_en";
            // Column aliases are the localized headers, and ORDER BY 2, 3 sorts by employee name
            // and then by date. Style 23 formats the date as yyyy-mm-dd.
            var dt = DatabaseHelper.ExecuteQuery($@"SELECT ISNULL(NULLIF(e.ee_no,''), ot.emp_id) AS [{(Ar ? "رقم الموظف" : "EE No")}],
                    ISNULL(NULLIF({ns},''), ISNULL(e.full_name_en, e.full_name_ar)) AS [{(Ar ? "الموظف" : "Employee")}],
                    CONVERT(VARCHAR(10), ot.ot_date, 23) AS [{(Ar ? "التاريخ" : "Date")}], ot.total_hours AS [{(Ar ? "الساعات" : "Hours")}],
                    ot.ot_amount AS [{(Ar ? "المبلغ" : "Amount")}], ot.status AS [{(Ar ? "الحالة" : "Status")}]
                FROM overtime_entries ot LEFT JOIN employees e ON e.emp_code = ot.emp_id
                WHERE ot.batch_code = N'{S(code)}' ORDER BY 2, 3");
            _dgRows.ItemsSource = dt.DefaultView;
            _lblRows.Text = (Ar ? "صفوف الكشف " : "Rows of batch ") + code + $" ({dt.Rows.Count})";
        }

        // ============================================================
        //  ثيم
        // ============================================================
        public void ApplyTheme(bool isDarkMode)
        {
            // Only the root background changes with the theme; the cards keep the white background
            // set in Card.
            _isDarkMode = isDarkMode;
            _root!.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(isDarkMode ? "#0F172A" : "#F1F5F9")!;
        }
    }
}
