/*
 * Lets the user put employees on payroll hold or release them, keeping the local database and the
 * server in step. The constructor builds the layout and then loads two lists from the employees
 * table. The combo box holds active employees who are not on hold, and the grid holds everyone who
 * is on hold. Hold acts on the one employee picked in the combo box and release acts on the rows
 * selected in the grid. Each action updates the local table first and then the server, and
 * afterwards it reloads both lists, so the employee moves from one list to the other.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Tools;

namespace Work_Hub.Windows
{
    /// <summary>
    /// إيقاف / إلغاء إيقاف صرف الرواتب لموظف. الموظف الموقوف لا يُحسب له كشف عند تشغيل المسير.
    /// بعد إلغاء الإيقاف يُشغَّل المسير له من شاشة المسير (موظفون محددون).
    /// </summary>
    public sealed class PayrollHoldWindow : Window
    {
        /// <summary>
        /// True when App.Language is 0. It picks the Arabic text in T, right-to-left flow and the
        /// Arabic name column.
        /// </summary>
        private readonly bool _ar;

        // ── Controls ──
        private readonly ComboBox cmbEmployee;
        private readonly TextBox _reason;
        private readonly DataGrid _dg;
        private readonly TextBlock _status;

        // ── T() ──
        private string T(string a, string e) => _ar ? a : e;

        public PayrollHoldWindow()
        {
            // The language is read only once, so switching it later does not re-translate an open
            // window.
            _ar = App.Language == 0;
            Title  = T("إيقاف صرف الرواتب", "Payroll hold");
            Width  = 760; Height = 560;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            FlowDirection = _ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            var dark = App.IsDarkMode;
            Background = B(dark ? "#0F172A" : "#F8FAFC");
            var FG = B(dark ? "#E2E8F0" : "#0F172A");

            // ── شريط علوي ──
            var root = new DockPanel { Margin = new Thickness(16) };
            var tb = new StackPanel { Margin = new Thickness(0, 0, 0, 10) };
            tb.Children.Add(new TextBlock { Text = T("⏸ الموظفون الموقوف صرفهم", "⏸ Employees on payroll hold"),
                FontSize = 18, FontWeight = FontWeights.Bold, Foreground = FG });
            tb.Children.Add(new TextBlock { Text = T(
                "الموظف الموقوف لا يُحسب له كشف راتب عند تشغيل المسير حتى يُلغى الإيقاف. بعد الإلغاء شغّل المسير له وحده من «تشغيل المسير ← موظفون محددون».",
                "An employee on hold gets no payslip when payroll runs until the hold is released. After releasing, run payroll for him alone (Run Payroll → Selected employees)."),
                TextWrapping = TextWrapping.Wrap, FontSize = 12, Foreground = B("#92400E"), Background = B("#FEF3C7"),
                Padding = new Thickness(10, 6, 10, 6), Margin = new Thickness(0, 6, 0, 0) });
            DockPanel.SetDock(tb, Dock.Top);
            root.Children.Add(tb);

            // ── شريط الإضافة ──
            var addBar = new Grid { Margin = new Thickness(0, 0, 0, 8) };
            // There are five columns: the combo box sits in column 0 by default, the reason box in
            // column 2 and the button in column 4, with fixed 8-pixel gaps in columns 1 and 3.
            addBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            addBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
            addBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            addBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
            addBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cmbEmployee = new ComboBox { Height = 34, IsEditable = false };
            _reason = new TextBox { Height = 34, VerticalContentAlignment = VerticalAlignment.Center,
                ToolTip = T("السبب (اختيارى)", "Reason (optional)") };
            var btnHold = Btn(T("⏸ إيقاف الصرف", "⏸ Put on hold"), "#B45309");
            btnHold.Click += (_, __) => Hold(true);
            Grid.SetColumn(_reason, 2);
            Grid.SetColumn(btnHold, 4);
            addBar.Children.Add(cmbEmployee); addBar.Children.Add(_reason); addBar.Children.Add(btnHold);
            DockPanel.SetDock(addBar, Dock.Top);
            root.Children.Add(addBar);

            // ── أزرار الإجراءات + الحالة ──
            var footer = new DockPanel { Margin = new Thickness(0, 8, 0, 0) };
            var btnRelease = Btn(T("▶️ إلغاء الإيقاف", "▶️ Release"), "#16A34A");
            btnRelease.Click += (_, __) => Hold(false);
            var btnClose = Btn(T("إغلاق", "Close"), "#64748B");
            btnClose.IsCancel = true; btnClose.Click += (_, __) => Close();
            btnClose.Margin = new Thickness(8, 0, 0, 0);
            var acts = new StackPanel { Orientation = Orientation.Horizontal };
            acts.Children.Add(btnRelease); acts.Children.Add(btnClose);
            // The actions dock to the right, so the status text, added last to the footer, takes
            // the remaining width.
            DockPanel.SetDock(acts, Dock.Right);
            footer.Children.Add(acts);
            _status = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Foreground = B("#64748B"),
                TextWrapping = TextWrapping.Wrap };
            footer.Children.Add(_status);
            DockPanel.SetDock(footer, Dock.Bottom);
            root.Children.Add(footer);

            // ── القائمة (الموقوف صرفهم) ──
            _dg = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, CanUserAddRows = false,
                SelectionMode = DataGridSelectionMode.Extended, HeadersVisibility = DataGridHeadersVisibility.Column,
                RowHeight = 32 };
            _dg.Columns.Add(new DataGridTextColumn { Header = T("الرقم", "No."), Binding = new System.Windows.Data.Binding("No"), Width = 110 });
            _dg.Columns.Add(new DataGridTextColumn { Header = T("الموظف", "Employee"), Binding = new System.Windows.Data.Binding("Name"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _dg.Columns.Add(new DataGridTextColumn { Header = T("السبب", "Reason"), Binding = new System.Windows.Data.Binding("Reason"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            root.Children.Add(_dg);

            Content = root;
            // LoadHeld runs second and, on success, replaces the status text with the hold count,
            // which hides any error message LoadEmployees wrote.
            LoadEmployees();
            LoadHeld();
            // Any failure in attaching the search helper is swallowed, so the window still opens
            // with a plain combo box.
            try { Helpers.ComboSearch.Attach(cmbEmployee); } catch { }
        }

        /// <summary>
        /// The query falls back when this column is empty: NULLIF turns '' into NULL, and then the
        /// English name, or failing that the Arabic one, is used. For example, an Arabic UI with
        /// full_name_ar '' and full_name_en 'Sam' shows 'Sam'.
        /// </summary>
        private string NameCol => _ar ? "full_name_ar" : "full_name_en";

        // ── موظفو الشركة النشطون (الموقوف صرفهم يُستثنَون) + رقم الموظف المعروض ──
        private void LoadEmployees()
        {
            try
            {
                cmbEmployee.Items.Clear();
                // payroll_hold is cast to lowercase text, so both a bit 1 and a text 'true' count
                // as held, and a NULL counts as '0'. ORDER BY 2 sorts by the display name.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT emp_code, ISNULL(NULLIF({NameCol},''), ISNULL(full_name_en, full_name_ar)) AS n
                        FROM employees WHERE is_active = 1 AND ISNULL(LOWER(CONVERT(VARCHAR(10), payroll_hold)), '0') NOT IN ('1','true') ORDER BY 2");
                foreach (DataRow r in dt.Rows)
                {
                    // The trimmed code goes into Tag for the update. The label shows the cached
                    // employee number when it is non-empty and the code otherwise.
                    var code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    var no = Helpers.EmployeeNoCache.Get(code);
                    cmbEmployee.Items.Add(new ComboBoxItem { Content = $"{(no.Length > 0 ? no : code)} — {r["n"]}", Tag = code });
                }
            }
            catch (Exception ex) { _status.Text = ex.Message; }
        }

        // ── الموقوف صرفهم ──
        private void LoadHeld()
        {
            try
            {
                // This is the same hold test without the is_active filter, so held employees
                // appear here even when they are inactive.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT emp_code, ISNULL(NULLIF({NameCol},''), ISNULL(full_name_en, full_name_ar)) AS n, ISNULL(payroll_hold_reason,'') AS rs
                        FROM employees WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), payroll_hold)), '0') IN ('1','true') ORDER BY 2");
                var rows = new List<HeldRow>();
                foreach (DataRow r in dt.Rows)
                {
                    var code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    var no = Helpers.EmployeeNoCache.Get(code);
                    // No falls back to the code when the cache has no number. Code is kept for the
                    // release update.
                    rows.Add(new HeldRow { Code = code, No = no.Length > 0 ? no : code, Name = r["n"]?.ToString() ?? "", Reason = r["rs"]?.ToString() ?? "" });
                }
                _dg.ItemsSource = rows;
                _status.Text = T($"الموقوف صرفهم: {rows.Count}", $"On hold: {rows.Count}");
            }
            catch (Exception ex) { _status.Text = ex.Message; }
        }

        // ── إيقاف/إلغاء (محلي + الخادم) ──
        private async void Hold(bool on)
        {
            List<string> codes;
            // The reason is read for both actions but is written only when putting on hold.
            string reason = (_reason.Text ?? "").Trim();
            if (on)
            {
                if (cmbEmployee.SelectedItem is not ComboBoxItem item) { _status.Text = T("اختر الموظف", "Select the employee"); return; }
                codes = new List<string> { item.Tag?.ToString() ?? "" };
            }
            else
            {
                codes = _dg.SelectedItems.OfType<HeldRow>().Select(x => x.Code).ToList();
                if (codes.Count == 0) { _status.Text = T("حدّد موظفاً أو أكثر من القائمة", "Select one or more employees from the list"); return; }
                // A declined confirmation leaves everything unchanged.
                if (!msk_ask.Show(T($"إلغاء إيقاف صرف {codes.Count} موظف؟", $"Release {codes.Count} employee(s)?"))) return;
            }
            // Local literals are N-prefixed, and EscapeSql doubles their quotes. Server literals
            // are trimmed and uppercased to match UPPER(TRIM(emp_code::text)). For example, the
            // code "ab'1" becomes N'ab''1' locally and 'AB''1' on the server.
            var inLocal = string.Join(",", codes.Select(c => "N'" + EscapeSql(c) + "'"));
            var inSrv = string.Join(",", codes.Select(c => "'" + EscapeSql(c.Trim().ToUpperInvariant()) + "'"));
            // Releasing sets the reason to NULL on both sides. The server version uses true/false,
            // stamps modified_at and restricts rows to App.CompanyId.
            var reasonSql = on ? "N'" + EscapeSql(reason) + "'" : "NULL";
            var reasonLit = on ? "'" + EscapeSql(reason) + "'" : "NULL";
            try
            {
                // The local update runs first. If it throws, the catch shows the message and the
                // server is never called. If the server reports failure, the local change stays.
                DatabaseHelper.ExecuteNonQuery($"UPDATE employees SET payroll_hold = {(on ? 1 : 0)}, payroll_hold_reason = {reasonSql} WHERE emp_code IN ({inLocal})");
                var (ok, err) = await ServerSyncHelper.ExecuteOnServerAsync(
                    $"UPDATE employees SET payroll_hold = {(on ? "true" : "false")}, payroll_hold_reason = {reasonLit}, modified_at = NOW(), modified_by_device = 'pg-fix' " +
                    $"WHERE company_code::text = '{App.CompanyId}' AND UPPER(TRIM(emp_code::text)) IN ({inSrv})");
                _reason.Text = "";
                // The warning is appended after the reload, so LoadHeld's count text does not
                // overwrite it.
                LoadEmployees(); LoadHeld();
                if (!ok) _status.Text += T(" · ⚠️ لم يُحدَّث الخادم: ", " · ⚠️ Server not updated: ") + err;
            }
            catch (Exception ex) { _status.Text = ex.Message; }
        }

        /// <summary>
        /// Parses a hex string such as "#0F172A" into a new brush on every call.
        /// </summary>
        private static SolidColorBrush B(string hex) => new(
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private static Button Btn(string t, string c) => new Button
        {
            Content = t, Height = 34, MinWidth = 110, Padding = new Thickness(12, 2, 12, 2),
            FontWeight = FontWeights.SemiBold, Foreground = Brushes.White,
            Background = B(c), BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand
        };

        /// <summary>
        /// Null becomes empty, and each single quote is doubled for use inside a SQL string
        /// literal.
        /// </summary>
        internal static string EscapeSql(string v) => (v ?? "").Replace("'", "''");

        /// <summary>
        /// A grid row: the columns bind No, Name and Reason, and Code is used only to build the
        /// release update.
        /// </summary>
        private sealed class HeldRow
        {
            public string Code { get; set; } = "";
            public string No { get; set; } = "";
            public string Name { get; set; } = "";
            public string Reason { get; set; } = "";
        }
    }
}
