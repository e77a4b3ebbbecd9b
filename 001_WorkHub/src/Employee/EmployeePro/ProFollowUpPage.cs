/*
 * Shows PRO follow-up in three tabs: documents due for renewal, overdue active transactions, and a
 * cost report grouped by type, sponsor, month or status. Load fills the KPI line, the renewal grid
 * and the overdue grid in one pass. The renewal rows are kept in _due, and the grid refers back to
 * them by index, which lets OpenSelected hand the ticked DueRow objects to ProSchema.OpenRenewals.
 * A double-click on an overdue row opens the transaction window and reloads afterwards. The cost
 * tab is filled only when CostReport runs, and Export writes whatever that grid currently shows to
 * a CSV file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Employee.EmployeePro
{
    /// <summary>متابعة المعاملات الحكومية وتكلفتها: المؤشرات، التجديدات المستحقة، المتأخرة، وتقرير التكلفة.</summary>
    public class ProFollowUpPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        private static bool Ar => ProUi.Ar;
        private readonly SyncService? _sync;
        private readonly TextBlock _status = new TextBlock();
        private readonly TextBlock _kpis = new TextBlock { FontSize = 14, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        /// <summary>
        /// Of these three grids, only _dgDue gets a ✓ column from this page, and its selections
        /// drive OpenSelected.
        /// </summary>
        private readonly DataGrid _dgDue = ProUi.Table(false), _dgLate = ProUi.Table(), _dgCost = ProUi.Table();
        /// <summary>
        /// The cost report range defaults to 1 January of the current year through today.
        /// </summary>
        private readonly DatePicker _dpFrom = new DatePicker { Width = 130, SelectedDate = new DateTime(DateTime.Today.Year, 1, 1) };
        private readonly DatePicker _dpTo = new DatePicker { Width = 130, SelectedDate = DateTime.Today };
        private readonly ComboBox _cmbGroup = new ComboBox { Width = 140, Height = 30, Margin = new Thickness(3, 0, 3, 0) };
        /// <summary>
        /// Holds the rows shown in the renewal grid, in the same order, and the grid's hidden _i
        /// column stores indexes into it. It must therefore be replaced together with that grid, as
        /// Load does.
        /// </summary>
        private List<ProSchema.DueRow> _due = new List<ProSchema.DueRow>();
        private readonly Grid? _root;

        public ProFollowUpPage()
        {
            // Needs report access rather than plain screen access. On failure nothing is built and
            // _root stays null.
            if (!PermissionGate.RequireReportAccess(this, "employees", true)) return;
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
            // Only the button that opens renewal transactions depends on edit rights on
            // ProTransactionsForm; the tabs and reports are shown either way.
            bool canEdit = PermissionGate.CanEditScreen("employees", "ProTransactionsForm");

            var tabs = new TabControl();
            var duePanel = new DockPanel();
            var dueBar = new WrapPanel { Margin = new Thickness(0, 4, 0, 6) };
            if (canEdit) dueBar.Children.Add(ProUi.Btn(Ar ? "➕ فتح معاملات للمحدد" : "➕ Open transactions for selected", "#2563EB", (_, _) => OpenSelected()));
            DockPanel.SetDock(dueBar, Dock.Top); duePanel.Children.Add(dueBar); duePanel.Children.Add(_dgDue);
            // Only the ✓ column stays editable, so ticking rows cannot change the renewal data
            // shown.
            _dgDue.AutoGeneratingColumn += (_, e) => { if (e.PropertyName != "✓") e.Column.IsReadOnly = true; };
            tabs.Items.Add(new TabItem { Header = Ar ? "📅 التجديدات المستحقة" : "📅 Due for renewal", Content = duePanel });
            // Opens the transaction whose code is in the hidden _code column of the selected row;
            // with no row selected nothing happens.
            _dgLate.MouseDoubleClick += (_, _) => { if (_dgLate.SelectedItem is DataRowView v) OpenTxn(v["_code"]?.ToString()); };
            tabs.Items.Add(new TabItem { Header = Ar ? "⏰ المتأخرة" : "⏰ Overdue", Content = _dgLate });

            // Each Tag is the grouping key that CostReport passes to ProSchema.CostReport.
            foreach (var (tag, ar, en) in new[] { ("type", "حسب النوع", "By type"), ("sponsor", "حسب الكفيل", "By sponsor"), ("month", "حسب الشهر", "By month"), ("status", "حسب الحالة", "By status") })
                _cmbGroup.Items.Add(new ComboBoxItem { Content = Ar ? ar : en, Tag = tag });
            _cmbGroup.SelectedIndex = 0;
            var costPanel = new DockPanel();
            var costBar = new WrapPanel { Margin = new Thickness(0, 4, 0, 6) };
            costBar.Children.Add(new TextBlock { Text = Ar ? "من" : "From", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
            costBar.Children.Add(_dpFrom);
            costBar.Children.Add(new TextBlock { Text = Ar ? "إلى" : "To", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 4, 0) });
            costBar.Children.Add(_dpTo);
            costBar.Children.Add(_cmbGroup);
            costBar.Children.Add(ProUi.Btn(Ar ? "📊 عرض" : "📊 Show", "#7C3AED", (_, _) => CostReport()));
            costBar.Children.Add(ProUi.Btn(Ar ? "📤 تصدير CSV" : "📤 Export CSV", "#16A34A", (_, _) => Export()));
            DockPanel.SetDock(costBar, Dock.Top); costPanel.Children.Add(costBar); costPanel.Children.Add(_dgCost);
            tabs.Items.Add(new TabItem { Header = Ar ? "💰 تقرير التكلفة" : "💰 Cost report", Content = costPanel });

            var bar = new WrapPanel();
            bar.Children.Add(_kpis);
            bar.Children.Add(ProUi.Btn(Ar ? "🔄 تحديث" : "🔄 Refresh", "#64748B", (_, _) => Load()));
            _root = ProUi.Frame(this, Ar ? "📊 متابعة المعاملات الحكومية وتكلفتها" : "📊 PRO Follow-up & Cost",
                Ar ? "الوثائق المستحقة للتجديد، المعاملات المتأخرة، وتكلفة المعاملات وغراماتها." : "Documents due for renewal, overdue transactions, and the cost and fines of transactions.",
                "followup", bar, tabs, _status);
            // The constructor fills the KPIs and the two follow-up grids at once, but the cost
            // grid stays empty until Show is pressed.
            Load();
            ApplyTheme(App.IsDarkMode);
        }

        /// <summary>
        /// Refreshes the KPIs and both follow-up grids in sequence. An exception stops the
        /// remaining steps and goes to the status bar, so the earlier parts may already show new
        /// data while the later ones still show old data.
        /// </summary>
        private void Load()
        {
            try
            {
                var k = ProSchema.Kpis();
                _kpis.Margin = new Thickness(0, 0, 12, 0);
                // When no transaction types exist, the KPI line shows a hint to define types
                // instead of the figures.
                _kpis.Text = !k.HasTypes
                    ? (Ar ? "لم تُعرَّف أنواع معاملات بعد — ابدأ من «أنواع المعاملات الحكومية»." : "No transaction types yet — start from «PRO Transaction Types».")
                    : Ar ? $"جارية: {k.Active}  ·  متأخرة: {k.Late}  ·  غرامات متراكمة: {k.Accrued:N2}  ·  مستحقة التجديد: {k.Due}  ·  خصومات بانتظار الاعتماد: {k.DedN} ({k.DedAmt:N2})"
                         : $"Active: {k.Active}  ·  Overdue: {k.Late}  ·  Accrued fines: {k.Accrued:N2}  ·  Due for renewal: {k.Due}  ·  Deductions pending: {k.DedN} ({k.DedAmt:N2})";
                var flags = ProSchema.EmpFlags();
                // Returns the situation text for an employee code, or an empty string when
                // EmpFlags has no entry for it.
                string Flag(string emp) => flags.TryGetValue(emp, out var f) ? f.Text : "";

                _due = ProSchema.DueRenewals();
                var d = new DataTable();
                d.Columns.Add("_i", typeof(int));
                d.Columns.Add("✓", typeof(bool));
                foreach (var h in Ar ? new[] { "النوع", "رقم الموظف", "الموظف", "الوثيقة", "تاريخ الانتهاء", "الأيام المتبقية", "وضع الموظف" }
                                     : new[] { "Type", "EE No", "Employee", "Document", "Expiry", "Days left", "Employee situation" })
                    d.Columns.Add(h);
                // _i stores the position in _due, not a database key, and OpenSelected uses it to
                // turn ticks back into DueRow objects.
                for (int i = 0; i < _due.Count; i++) { var r = _due[i]; d.Rows.Add(i, false, r.TypeName, r.EeNo, r.Name, r.Doc, r.Expiry.ToString("yyyy-MM-dd"), r.DaysLeft, Flag(r.Emp)); }
                _dgDue.ItemsSource = d.DefaultView;

                string nm = Ar ? "e.full_name_ar" : "e.full_name_en";
                // Reads every transaction that passes ProSchema.NotDel and is still Open,
                // InProgress or OnHold. Each row comes with its type's delay settings and a count
                // of pending steps due before today. Whether a row counts as overdue is decided
                // afterwards in code.
                var late = DatabaseHelper.ExecuteQuery($@"
                    SELECT t.code, t.emp_code, t.subject, t.status, t.due_date, t.old_expiry, ISNULL(NULLIF(ty.{(Ar ? "aname" : "ename")},''), ty.aname) AS type_name,
                           ty.delay_basis, ty.delay_rate, ty.delay_grace_days, ty.delay_cap, ty.delay_start,
                           ISNULL(NULLIF(e.ee_no,''), t.emp_code) AS ee_no, ISNULL(NULLIF({nm},''), e.full_name_ar) AS ename,
                           (SELECT COUNT(*) FROM pro_transaction_steps s WHERE s.txn_code = t.code AND s.status = 'Pending'
                              AND s.due_date < CAST(GETDATE() AS DATE) AND {ProSchema.NotDel("s.")}) AS late_steps
                      FROM pro_transactions t
                      LEFT JOIN pro_transaction_types ty ON ty.code = t.type_code
                      LEFT JOIN employees e ON e.emp_code = t.emp_code
                     WHERE {ProSchema.NotDel("t.")} AND t.status IN ('Open','InProgress','OnHold')
                     ORDER BY t.due_date");
                var l = new DataTable();
                l.Columns.Add("_code");
                foreach (var h in Ar ? new[] { "رقم المعاملة", "النوع", "الموظف / الموضوع", "الحالة", "مراحل متأخرة", "الغرامة المتراكمة", "الاستحقاق", "وضع الموظف" }
                                     : new[] { "Transaction no.", "Type", "Employee / subject", "Status", "Late stages", "Accrued fine", "Due", "Employee situation" })
                    l.Columns.Add(h);
                foreach (DataRow r in late.Rows)
                {
                    // The fine is computed as of today from the type's basis, rate, grace days and
                    // cap. It counts from due_date when delay_start is DueDate and from old_expiry
                    // otherwise, and only its Cost part is used here.
                    var fine = ProSchema.Delay(ProSchema.T(r["delay_basis"]), ProSchema.D(r["delay_rate"]), ProSchema.I(r["delay_grace_days"]), ProSchema.D(r["delay_cap"]),
                        ProSchema.T(r["delay_start"]) == "DueDate" ? ProSchema.Dt(r["due_date"]) : ProSchema.Dt(r["old_expiry"]), DateTime.Today).Cost;
                    int steps = ProSchema.I(r["late_steps"]);
                    // A transaction is listed only if it has a late step or a positive fine. For
                    // example, zero late steps and a fine of 0.00 skip the row.
                    if (steps == 0 && fine <= 0) continue;
                    string emp = ProSchema.T(r["emp_code"]);
                    // The code fills both the hidden _code column and the visible number column.
                    // Rows without an employee code show the subject instead of "EE No — name".
                    l.Rows.Add(ProSchema.T(r["code"]), ProSchema.T(r["code"]), ProSchema.T(r["type_name"]), emp.Length > 0 ? $"{r["ee_no"]} — {r["ename"]}" : ProSchema.T(r["subject"]),
                        ProSchema.Label(ProSchema.T(r["status"]), Ar), steps, fine.ToString("N2"), ProSchema.Dt(r["due_date"])?.ToString("yyyy-MM-dd") ?? "", Flag(emp));
                }
                _dgLate.ItemsSource = l.DefaultView;
                ProUi.Status(_status, Ar ? $"مستحقة التجديد: {_due.Count} · متأخرة: {l.Rows.Count}" : $"Due for renewal: {_due.Count} · Overdue: {l.Rows.Count}", true);
            }
            catch (Exception ex) { ProUi.Status(_status, ex.Message, false); }
        }

        /// <summary>
        /// Opens renewal transactions for the ticked due rows after a confirmation, shows the count
        /// returned by ProSchema.OpenRenewals and reloads, so that both grids and the KPIs reflect
        /// the new transactions.
        /// </summary>
        private void OpenSelected()
        {
            _dgDue.CommitEdit(DataGridEditingUnit.Row, true);
            if (_dgDue.ItemsSource is not DataView v) return;
            // Each ticked row maps to _due[_i]. This stays valid because Load replaces _due and
            // the grid together.
            var picked = v.Cast<DataRowView>().Where(r => r["✓"] is bool b && b).Select(r => _due[(int)r["_i"]]).ToList();
            if (picked.Count == 0) { msgs.Show(Ar ? "حدّد الصفوف (✓) أولاً." : "Tick the rows (✓) first."); return; }
            if (!msk_ask.Show(Ar ? $"فتح {picked.Count} معاملة تجديد؟" : $"Open {picked.Count} renewal transaction(s)?")) return;
            try
            {
                int n = ProSchema.OpenRenewals(_sync, picked);
                ProUi.Status(_status, Ar ? $"✅ فُتحت {n} معاملة" : $"✅ {n} transaction(s) opened", true);
                Load();
            }
            catch (Exception ex) { ProUi.Status(_status, ex.Message, false); }
        }

        private void OpenTxn(string? code)
        {
            if (string.IsNullOrEmpty(code)) return;
            var w = new ProTransactionWindow(code, _sync!);
            try { w.Owner = Window.GetWindow(this); } catch { }
            w.ShowDialog();
            // Reloads after the modal closes, so changes made in the window show up in the overdue
            // list and the KPIs.
            Load();
        }

        private void CostReport()
        {
            try
            {
                var from = (_dpFrom.SelectedDate ?? DateTime.Today).Date;
                var to = (_dpTo.SelectedDate ?? DateTime.Today).Date;
                // When From is after To, the two dates are swapped rather than rejected, and the
                // report covers the span between them.
                if (to < from) (from, to) = (to, from);
                // The grouping key falls back to type. On an error the status bar shows the
                // message and the previous report stays in the grid.
                _dgCost.ItemsSource = ProSchema.CostReport(from, to, ProUi.Tag(_cmbGroup, "type")).DefaultView;
            }
            catch (Exception ex) { ProUi.Status(_status, ex.Message, false); }
        }

        private void Export()
        {
            // Refuses to export when there is no report or it has no rows.
            if (_dgCost.ItemsSource is not DataView v || v.Count == 0) { msgs.Show(Ar ? "اعرض التقرير أولاً." : "Show the report first."); return; }
            // The suggested file name carries today's date as yyyyMMdd.
            var dlg = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = $"PRO_Cost_{DateTime.Now:yyyyMMdd}" };
            if (dlg.ShowDialog() != true) return;
            try
            {
                // Q wraps every field in quotes and doubles any quote inside it. Null becomes an
                // empty quoted field. Decimals use "0.##" in the current culture, so 10.00 is
                // written as "10" and, with a dot separator, 1234.50 as "1234.5".
                string Q(object? o) => "\"" + (o is decimal m ? m.ToString("0.##") : o?.ToString() ?? "").Replace("\"", "\"\"") + "\"";
                // The first line repeats the table's column names, which are the report's
                // localised headers.
                var lines = new List<string> { string.Join(",", v.Table!.Columns.Cast<DataColumn>().Select(c => Q(c.ColumnName))) };
                foreach (DataRowView r in v) lines.Add(string.Join(",", r.Row.ItemArray.Select(Q)));
                // UTF8Encoding(true) writes a byte-order mark, which marks the file as UTF-8 so
                // that Arabic text is read correctly by tools that look for it.
                File.WriteAllLines(dlg.FileName, lines, new UTF8Encoding(true));
                ProUi.Status(_status, Ar ? "✅ تم التصدير" : "✅ Exported", true);
            }
            catch (Exception ex) { ProUi.Status(_status, ex.Message, false); }
        }

        public void ApplyTheme(bool isDarkMode) { if (_root != null) ProUi.Theme(_root, isDarkMode); }
    }
}
