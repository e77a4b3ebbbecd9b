/*
 * Lists PRO cost lines that employees bear and filters them by status: Pending, Approved or
 * Rejected. Users with edit rights can approve, reject or reverse the ticked lines in bulk. The
 * constructor builds the filter bar and fills the deduction-type list from active deduction_types
 * rows. Load then fills a display table whose hidden _code column holds each line's key and whose
 * editable ✓ column holds the selection. Act reads the ticks back from that view, collects what
 * the action needs, calls ProSchema once per line and reloads. Ask is the small modal that
 * collects the rejection reason.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Employee.EmployeePro
{
    /// <summary>خصومات العلاقات الحكومية: بنود التكلفة التي يتحمّلها الموظف تنتظر اعتماد الموارد البشرية قبل خصمها من الراتب.</summary>
    public class ProDeductionsPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        private static bool Ar => ProUi.Ar;
        /// <summary>
        /// Stays null when no connection string is set or when creating SyncService throws, and is
        /// passed unchanged to the ProSchema deduction calls.
        /// </summary>
        private readonly SyncService? _sync;
        private readonly DataGrid _dg = ProUi.Table(false);
        private readonly TextBlock _status = new TextBlock();
        private readonly ComboBox _cmbShow = new ComboBox { Width = 160, Height = 30, Margin = new Thickness(3, 0, 3, 0) };
        private readonly ComboBox _cmbType = new ComboBox { Width = 180, Height = 30, Margin = new Thickness(3, 0, 3, 0) };
        /// <summary>
        /// Defaults to today. If the user clears it, Act falls back to DateTime.Today for both the
        /// confirmation text and the approval call.
        /// </summary>
        private readonly DatePicker _dpMonth = new DatePicker { Width = 130, SelectedDate = DateTime.Today, Margin = new Thickness(3, 0, 3, 0) };
        /// <summary>
        /// Stays null when the permission check fails, and ApplyTheme then does nothing.
        /// </summary>
        private readonly Grid? _root;

        public ProDeductionsPage()
        {
            // Without access the constructor returns here, so no controls are built, Load never
            // runs and _root stays null.
            if (!PermissionGate.RequireAccess(this, "employees", true)) return;
            // A failure to create the sync service is swallowed, and the page keeps working
            // through DatabaseHelper with _sync left null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
            // The Tag holds the status key that ProSchema.DeductionLines filters on, and the
            // Content holds the localised label.
            foreach (var (tag, ar, en) in new[] { ("Pending", "بانتظار الاعتماد", "Awaiting approval"), ("Approved", "معتمدة", "Approved"), ("Rejected", "مرفوضة", "Rejected") })
                _cmbShow.Items.Add(new ComboBoxItem { Content = Ar ? ar : en, Tag = tag });
            _cmbShow.SelectedIndex = 0;
            // The handler is attached after SelectedIndex is set, so the initial selection does
            // not trigger Load; the constructor calls Load itself once the frame exists.
            _cmbShow.SelectionChanged += (_, _) => Load();
            try
            {
                // The language's name column is used only when it is non-empty and aname is the
                // fallback, so a type with an empty ename shows its Arabic name in English mode.
                string nc = Ar ? "aname" : "ename";
                // Tag keeps the type code, which Act later parses as an int. If this query fails
                // the list stays empty, and approval then stops at the "choose the deduction type"
                // message.
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL(NULLIF({nc},''), aname) AS nm FROM deduction_types WHERE is_active = 1 ORDER BY nm").Rows)
                    _cmbType.Items.Add(new ComboBoxItem { Content = r["nm"]?.ToString() ?? "", Tag = r["code"] });
            }
            catch { }
            _cmbType.ToolTip = Ar ? "نوع الخصم في الرواتب" : "Payroll deduction type";
            _dpMonth.ToolTip = Ar ? "شهر الخصم" : "Deduction month";
            // Every column except ✓ is made read-only, so users can tick lines but cannot change
            // the shown data.
            _dg.AutoGeneratingColumn += (_, e) => { if (e.PropertyName != "✓") e.Column.IsReadOnly = true; };

            var bar = new WrapPanel();
            bar.Children.Add(_cmbShow);
            bar.Children.Add(_cmbType);
            bar.Children.Add(_dpMonth);
            // The approve, reject and reverse buttons appear only with edit rights on
            // ProDeductionsForm. Viewing and refreshing need only the access checked at the top.
            if (PermissionGate.CanEditScreen("employees", "ProDeductionsForm"))
            {
                bar.Children.Add(ProUi.Btn(Ar ? "✓ اعتماد المحدد" : "✓ Approve selected", "#16A34A", (_, _) => Act("approve")));
                bar.Children.Add(ProUi.Btn(Ar ? "✗ رفض المحدد" : "✗ Reject selected", "#DC2626", (_, _) => Act("reject")));
                bar.Children.Add(ProUi.Btn(Ar ? "↩ إلغاء الاعتماد" : "↩ Reverse approval", "#F59E0B", (_, _) => Act("reverse")));
            }
            bar.Children.Add(ProUi.Btn(Ar ? "🔄 تحديث" : "🔄 Refresh", "#64748B", (_, _) => Load()));
            _root = ProUi.Frame(this, Ar ? "➖ خصومات العلاقات الحكومية" : "➖ PRO Deductions",
                Ar ? "لا يُخصم شيء من الراتب قبل الاعتماد. المعتمد يُنشئ خصماً لمرة واحدة في الشهر المختار ويدخل المسير تلقائياً."
                   : "Nothing is deducted from salary before approval. An approved line creates a one-time deduction in the chosen month that flows into payroll.",
                "deductions", bar, _dg, _status);
            Load();
            ApplyTheme(App.IsDarkMode);
        }

        /// <summary>
        /// Rebuilds the grid from ProSchema.DeductionLines for the selected status, with Pending as
        /// the fallback tag. Every ✓ value starts false, so each reload clears earlier ticks.
        /// Errors are shown in the status bar and are not thrown.
        /// </summary>
        private void Load()
        {
            try
            {
                var t = ProSchema.DeductionLines(ProUi.Tag(_cmbShow, "Pending"));
                var v = new DataTable();
                v.Columns.Add("_code");
                v.Columns.Add("✓", typeof(bool));
                // The header order must match the value order in Rows.Add below: _code, then ✓,
                // then these eleven columns.
                foreach (var h in Ar ? new[] { "رقم الموظف", "الموظف", "المعاملة", "النوع", "البند", "البيان", "المبلغ", "الحالة", "شهر الخصم", "بواسطة", "ملاحظات" }
                                     : new[] { "EE No", "Employee", "Transaction", "Type", "Item", "Description", "Amount", "Status", "Deduction month", "By", "Notes" })
                    v.Columns.Add(h);
                foreach (DataRow r in t.Rows)
                    v.Rows.Add(ProSchema.T(r["code"]), false, ProSchema.T(r["ee_no"]), ProSchema.T(r["emp_name"]), ProSchema.T(r["txn_code"]), ProSchema.T(r["type_name"]),
                        ProSchema.Label(ProSchema.T(r["cost_type"]), Ar), ProSchema.T(r["description"]), ProSchema.D(r["amount"]).ToString("N2"),
                        ProSchema.Label(ProSchema.T(r["ded_status"]), Ar), ProSchema.Dt(r["ded_month"])?.ToString("yyyy-MM") ?? "", ProSchema.T(r["ded_by"]), ProSchema.T(r["ded_note"]));
                _dg.ItemsSource = v.DefaultView;
                // The total sums the raw amounts from the source table, not the formatted strings.
                // For example, lines of 150.00 and 75.50 show "2 line(s) — total 225.50".
                decimal sum = t.Rows.Cast<DataRow>().Sum(r => ProSchema.D(r["amount"]));
                ProUi.Status(_status, Ar ? $"{t.Rows.Count} بند — الإجمالي {sum:N2}" : $"{t.Rows.Count} line(s) — total {sum:N2}", true);
            }
            catch (Exception ex) { ProUi.Status(_status, ex.Message, false); }
        }

        private void Act(string action)
        {
            // Commits a pending checkbox edit, so a tick in the row still being edited reaches the
            // DataView.
            _dg.CommitEdit(DataGridEditingUnit.Row, true);
            // Only rows whose ✓ cell is a true bool are taken. Any other ItemsSource yields an
            // empty list, which leads to the "tick the lines" message.
            var codes = (_dg.ItemsSource as DataView)?.Cast<DataRowView>().Where(r => r["✓"] is bool b && b).Select(r => r["_code"]?.ToString() ?? "").ToList() ?? new List<string>();
            if (codes.Count == 0) { msgs.Show(Ar ? "حدّد البنود (✓) أولاً." : "Tick the lines (✓) first."); return; }
            int typeId = 0;
            // Only approval needs a deduction type whose Tag parses as an int; reject and reverse
            // leave typeId at 0.
            if (action == "approve" && !int.TryParse((_cmbType.SelectedItem as ComboBoxItem)?.Tag?.ToString(), out typeId))
            { msgs.Show(Ar ? "اختر نوع الخصم." : "Choose the deduction type."); return; }
            string note = "";
            // Reject asks for a reason. Approve and reverse instead need a confirmation from
            // msk_ask.Show that quotes the line count and, for approval, the month as yyyy-MM.
            if (action == "reject")
            {
                note = Ask(Ar ? "سبب الرفض" : "Rejection reason");
                // An empty or cancelled reason aborts the whole action, so RejectDeduction only
                // ever receives a non-empty note.
                if (note.Length == 0) return;
            }
            else if (!msk_ask.Show(action == "approve"
                ? (Ar ? $"اعتماد {codes.Count} بند للخصم في {_dpMonth.SelectedDate ?? DateTime.Today:yyyy-MM}؟" : $"Approve {codes.Count} line(s) for deduction in {_dpMonth.SelectedDate ?? DateTime.Today:yyyy-MM}?")
                : (Ar ? $"إلغاء اعتماد {codes.Count} بند؟" : $"Reverse the approval of {codes.Count} line(s)?"))) return;

            // Each code is handled on its own, so one failure does not stop the rest. ok counts
            // the successes and errors keeps the messages.
            int ok = 0;
            var errors = new List<string>();
            foreach (var c in codes)
            {
                try
                {
                    if (action == "approve") ProSchema.ApproveDeduction(_sync, c, typeId, _dpMonth.SelectedDate ?? DateTime.Today, note);
                    else if (action == "reject") ProSchema.RejectDeduction(_sync, c, note);
                    else ProSchema.ReverseDeduction(_sync, c);
                    ok++;
                }
                catch (Exception ex) { errors.Add(ex.Message); }
            }
            // Reloads first, so the result text set next replaces Load's own count message and is
            // not replaced by it.
            Load();
            // Repeated messages are shown once. For example, two successes plus three failures
            // with the same message give "Done: 2 — message" in the failure style.
            ProUi.Status(_status, (Ar ? $"تم: {ok}" : $"Done: {ok}") + (errors.Count > 0 ? " — " + string.Join(" | ", errors.Distinct()) : ""), errors.Count == 0);
        }

        /// <summary>
        /// Shows a modal text box and returns the trimmed text. OK closes the window only when the
        /// text is non-empty, and closing the window any other way returns an empty string.
        /// </summary>
        private string Ask(string title)
        {
            var w = new Window { Title = title, Width = 420, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize, FlowDirection = FlowDirection };
            // A failed owner lookup is ignored, and the dialog then opens without an owner.
            try { w.Owner = Window.GetWindow(this); } catch { }
            var sp = new StackPanel { Margin = new Thickness(16) };
            var tb = new TextBox { Height = 60, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap };
            ProUi.Field(sp, title, tb);
            string result = "";
            var b = ProUi.Btn(Ar ? "تأكيد" : "OK", "#2563EB", (_, _) => { result = tb.Text.Trim(); if (result.Length > 0) w.DialogResult = true; });
            b.HorizontalAlignment = HorizontalAlignment.Right; b.Margin = new Thickness(0, 10, 0, 0);
            sp.Children.Add(b);
            w.Content = sp;
            return w.ShowDialog() == true ? result : "";
        }

        public void ApplyTheme(bool isDarkMode) { if (_root != null) ProUi.Theme(_root, isDarkMode); }
    }
}
