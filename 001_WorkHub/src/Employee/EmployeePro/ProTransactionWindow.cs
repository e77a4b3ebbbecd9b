/*
 * Shows one employee transaction, identified by its code, and lets permitted users edit its header
 * fields, move stages through done, skip and reopen, add or remove cost lines, change its status,
 * print it and open its attachments. The constructor builds the layout once and then calls Reload.
 * Reload re-runs the recalculation, fetches the transaction, its type row, stages, costs and log
 * through ProSchema, and refills every label and grid from freshly built view tables. Each editing
 * action calls a ProSchema method and, when it succeeds, calls Reload again, so _t, _type, _steps
 * and _costs reflect the latest reload. Printing copies the displayed label texts and the cached
 * stage and cost rows into static report arrays on App before it opens a preview window.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Employee.EmployeePro
{
    /// <summary>معاملة موظف: رأسها (مرجع حكومي/مسؤول/استحقاق/ملاحظات) + المراحل + التكلفة + سجل المعاملة.</summary>
    public class ProTransactionWindow : Window
    {
        /// <summary>
        /// Read on every use. Language 0 picks the Arabic texts and column names, and any other
        /// value picks English.
        /// </summary>
        private bool Ar => App.Language == 0;
        /// <summary>
        /// The transaction code. It is passed to every ProSchema call and is shown in the title and
        /// the header.
        /// </summary>
        private readonly string _code;
        private readonly SyncService _sync;
        /// <summary>
        /// These hold the raw stage and cost rows from the last Reload. StepAction, CompleteTxn and
        /// PrintTxn read these tables rather than the grids, because the grid tables hold
        /// translated labels under localized column names. They start empty, so a count taken
        /// before the first load finds no rows.
        /// </summary>
        private DataTable _steps = new DataTable(), _costs = new DataTable();
        /// <summary>
        /// _t is the transaction row and _type is its type row. _type may be null, and the code
        /// falls back in several places: it shows the raw type code, uses the delay basis "None",
        /// the fee bearer "Company" and a validity of 0 months.
        /// </summary>
        private DataRow _t, _type;

        private readonly TextBlock _lblHead = new TextBlock { FontSize = 16, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock _lblInfo = new TextBlock { FontSize = 12.5, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
        private readonly TextBlock _lblDelay = new TextBlock { FontSize = 13, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock _lblTotals = new TextBlock { FontSize = 13, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
        private readonly TextBox _txtRef = new TextBox { Width = 180, Height = 30, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
        private readonly TextBox _txtAssigned = new TextBox { Width = 160, Height = 30, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
        private readonly DatePicker _dpDue = new DatePicker { Width = 130, Height = 30, Margin = new Thickness(0, 0, 8, 0) };
        private readonly TextBox _txtNotes = new TextBox { Width = 260, Height = 30, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
        /// <summary>
        /// All three grids come from the same factory: read-only, one selected full row, and
        /// columns generated from whatever view Reload assigns.
        /// </summary>
        private readonly DataGrid _dgSteps = Grid0(), _dgCosts = Grid0(), _dgLog = Grid0();
        /// <summary>
        /// Holds the status and utility buttons. Reload clears and refills it each time, because
        /// which buttons appear depends on the current status.
        /// </summary>
        private readonly WrapPanel _actions = new WrapPanel();
        /// <summary>
        /// Checked on every read. Build reads it once for the Save, stage and cost buttons, while
        /// Reload reads it again each time it rebuilds the status buttons.
        /// </summary>
        private bool CanEdit => PermissionGate.CanEditScreen("employees", "ProTransactionsForm");

        public ProTransactionWindow(string code, SyncService sync)
        {
            // Build must run before Reload. It attaches the AutoGeneratingColumn handlers that
            // hide the "_no" and "_code" key columns, and those handlers must exist before Reload
            // sets ItemsSource, or the key columns would show.
            _code = code; _sync = sync;
            Title = (Ar ? "معاملة " : "Transaction ") + code;
            Width = 1100; Height = 760;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The hex colour is turned into a brush, using a dark or a light background depending
            // on App.IsDarkMode.
            Background = (Brush)new BrushConverter().ConvertFrom(App.IsDarkMode ? "#0F172A" : "#F1F5F9")!;
            Build();
            Reload();
        }

        /// <summary>
        /// Shared grid setup. IsReadOnly and CanUserAddRows=false keep users from changing the view
        /// tables, so every change goes through the buttons.
        /// </summary>
        private static DataGrid Grid0() => new DataGrid
        {
            AutoGenerateColumns = true, IsReadOnly = true, CanUserAddRows = false,
            SelectionMode = DataGridSelectionMode.Single, SelectionUnit = DataGridSelectionUnit.FullRow,
            HeadersVisibility = DataGridHeadersVisibility.Column, RowHeight = 28, FontSize = 12.5,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal
        };

        /// <summary>
        /// Builds a white-text action button. The hex colour string is converted to a brush, and
        /// the click handler is attached before the button is returned.
        /// </summary>
        private Button Btn(string text, string color, RoutedEventHandler click)
        {
            var b = new Button
            {
                Content = text, Height = 30, MinWidth = 90, Margin = new Thickness(3, 0, 3, 0),
                Padding = new Thickness(10, 0, 10, 0), Foreground = Brushes.White,
                Background = (Brush)new BrushConverter().ConvertFrom(color)!, BorderThickness = new Thickness(0),
                FontWeight = FontWeights.SemiBold, Cursor = System.Windows.Input.Cursors.Hand
            };
            b.Click += click; return b;
        }

        /// <summary>
        /// Wraps each section in a white rounded border. The background stays white even when the
        /// window background is dark.
        /// </summary>
        private static Border Card(UIElement child) => new Border
        {
            Background = Brushes.White, CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 8, 12, 8), Margin = new Thickness(10, 5, 10, 5), Child = child
        };

        /// <summary>
        /// Bold section heading, placed to the left of each section's button bar.
        /// </summary>
        private static TextBlock H(string t) => new TextBlock { Text = t, FontWeight = FontWeights.Bold, FontSize = 14, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) };

        private void Build()
        {
            var root = new Grid();
            // Five rows: header (auto), stages, costs, summary (auto) and log. The three star rows
            // share the remaining height in the ratio 1.3 : 1 : 0.8. For example, with 620 px left
            // over, stages get about 260, costs 200 and the log 160.
            foreach (var h in new GridLength[] { GridLength.Auto, new GridLength(1.3, GridUnitType.Star), new GridLength(1, GridUnitType.Star), GridLength.Auto, new GridLength(0.8, GridUnitType.Star) })
                root.RowDefinitions.Add(new RowDefinition { Height = h });

            var head = new StackPanel();
            head.Children.Add(_lblHead);
            head.Children.Add(_lblInfo);
            var rowR = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
            rowR.Children.Add(new TextBlock { Text = Ar ? "المرجع الحكومي:" : "Gov. ref.:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
            rowR.Children.Add(_txtRef);
            rowR.Children.Add(new TextBlock { Text = Ar ? "المسؤول:" : "Assigned:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
            rowR.Children.Add(_txtAssigned);
            rowR.Children.Add(new TextBlock { Text = Ar ? "الاستحقاق:" : "Due:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
            rowR.Children.Add(_dpDue);
            rowR.Children.Add(new TextBlock { Text = Ar ? "ملاحظات:" : "Notes:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
            rowR.Children.Add(_txtNotes);
            // The Save button exists only when editing is allowed. The text boxes stay typeable
            // without it, but nothing writes them back.
            if (CanEdit) rowR.Children.Add(Btn(Ar ? "💾 حفظ" : "💾 Save", "#16A34A", (s, e) => SaveHeader()));
            rowR.Children.Add(ProHelp.HelpButton(this, "txn", Ar));
            head.Children.Add(rowR);
            var hc0 = Card(head); Grid.SetRow(hc0, 0); root.Children.Add(hc0);

            var stepsPanel = new DockPanel();
            var stepBar = new WrapPanel { Margin = new Thickness(0, 0, 0, 4) };
            stepBar.Children.Add(H(Ar ? "📋 المراحل" : "📋 Stages"));
            if (CanEdit)
            {
                // Each stage button passes an action word. StepAction treats "reopen" separately
                // from the others, and "skip" sets the skip flag for both the dialog and
                // FinishStep.
                stepBar.Children.Add(Btn(Ar ? "✓ إنجاز المرحلة" : "✓ Complete stage", "#16A34A", (s, e) => StepAction("done")));
                stepBar.Children.Add(Btn(Ar ? "⏭ تخطّي" : "⏭ Skip", "#F59E0B", (s, e) => StepAction("skip")));
                stepBar.Children.Add(Btn(Ar ? "↩ إرجاع" : "↩ Reopen", "#64748B", (s, e) => StepAction("reopen")));
            }
            // The bar is docked to the top, and the grid added after it fills the rest, because a
            // DockPanel's last child takes the remaining space by default.
            DockPanel.SetDock(stepBar, Dock.Top);
            stepsPanel.Children.Add(stepBar);
            stepsPanel.Children.Add(_dgSteps);
            // "_no" عمود الترتيب الداخلي فقط — يُخفى من العرض لكنه يبقى مفتاح التحديد
            _dgSteps.AutoGeneratingColumn += (s, e) => { if (e.PropertyName == "_no") e.Cancel = true; };
            var sc = Card(stepsPanel); Grid.SetRow(sc, 1); root.Children.Add(sc);

            var costPanel = new DockPanel();
            var costBar = new WrapPanel { Margin = new Thickness(0, 0, 0, 4) };
            costBar.Children.Add(H(Ar ? "💰 التكلفة" : "💰 Cost"));
            if (CanEdit)
            {
                costBar.Children.Add(Btn(Ar ? "➕ بند تكلفة" : "➕ Cost line", "#2563EB", (s, e) => AddCost()));
                costBar.Children.Add(Btn(Ar ? "🗑️ حذف البند" : "🗑️ Remove line", "#DC2626", (s, e) => RemoveCost()));
            }
            DockPanel.SetDock(costBar, Dock.Top);
            costPanel.Children.Add(costBar);
            costPanel.Children.Add(_dgCosts);
            // "_code" is the cost line's code used to remove the line — it is hidden from the grid.
            _dgCosts.AutoGeneratingColumn += (s, e) => { if (e.PropertyName == "_code") e.Cancel = true; };
            ProHelp.Widen(_dgSteps); ProHelp.Widen(_dgCosts); ProHelp.Widen(_dgLog);
            var cc = Card(costPanel); Grid.SetRow(cc, 2); root.Children.Add(cc);

            // The summary card holds the delay-fine line, the totals line and the action button
            // row. Reload fills all three.
            var bottom = new StackPanel();
            bottom.Children.Add(_lblDelay);
            bottom.Children.Add(_lblTotals);
            _actions.Margin = new Thickness(0, 6, 0, 0);
            bottom.Children.Add(_actions);
            var bc = Card(bottom); Grid.SetRow(bc, 3); root.Children.Add(bc);

            var logPanel = new DockPanel();
            var lh = H(Ar ? "🕘 سجل المعاملة" : "🕘 Transaction log");
            DockPanel.SetDock(lh, Dock.Top);
            logPanel.Children.Add(lh);
            logPanel.Children.Add(_dgLog);
            var lc = Card(logPanel); Grid.SetRow(lc, 4); root.Children.Add(lc);

            Content = root;
        }

        /// <summary>
        /// Returns the name column for the current language. When that column is empty it falls
        /// back to aname, so in English a row with a blank ename shows its aname.
        /// </summary>
        private string Nm(DataRow r) => ProSchema.T(r[Ar ? "aname" : "ename"]).Length > 0 ? ProSchema.T(r[Ar ? "aname" : "ename"]) : ProSchema.T(r["aname"]);
        /// <summary>
        /// Formats a date as yyyy-MM-dd. It returns an empty string when ProSchema.Dt gives null,
        /// so missing dates show as blank cells.
        /// </summary>
        private static string Dd(object o) => ProSchema.Dt(o)?.ToString("yyyy-MM-dd") ?? "";

        private void Reload()
        {
            try
            {   // أعد الحساب أولاً حتى يعكسه الرأس والغرامة أدناه
                ProSchema.Recalc(_sync, _code);
                _t = ProSchema.Txn(_code);
                // With no transaction row there is nothing to show, so the window closes. The
                // return keeps the code below from indexing a null _t.
                if (_t == null) { msgs.Show(Ar ? "المعاملة غير موجودة." : "Transaction not found."); Close(); return; }
                _type = ProSchema.TypeRow(ProSchema.T(_t["type_code"]));
                var status = ProSchema.T(_t["status"]);
                // Open, InProgress and OnHold count as running. The Active property tests the same
                // three values, so both places must change together.
                bool active = status == "Open" || status == "InProgress" || status == "OnHold";

                var emp = ProSchema.T(_t["emp_code"]);
                string subj = ProSchema.T(_t["subject"]);
                // For an employee transaction, the stored subject is replaced with "number —
                // name". The number falls back from ee_no to emp_code and the name from the chosen
                // language to the other one. If no employee row is found, the stored subject
                // stays.
                if (emp.Length > 0)
                {
                    var er = DatabaseHelper.ExecuteQuery(
                        "SELECT TOP 1 ISNULL(NULLIF(ee_no,''), emp_code) AS no, " +
                        "ISNULL(NULLIF(" + (Ar ? "full_name_ar" : "full_name_en") + ",''), ISNULL(full_name_en, full_name_ar)) AS nm " +
                        "FROM employees WHERE emp_code = N'" + ProSchema.S(emp) + "'");
                    if (er.Rows.Count > 0) subj = er.Rows[0]["no"] + " — " + er.Rows[0]["nm"];
                }
                var dep = ProSchema.T(_t["dep_code"]);
                // When the transaction concerns a dependent, that dependent's name is appended
                // after an arrow, for example "E102 — Name ← Dependent".
                if (dep.Length > 0)
                    subj += " ← " + ProSchema.T(DatabaseHelper.ExecuteScalar(
                        "SELECT TOP 1 ISNULL(NULLIF(full_name_" + (Ar ? "ar" : "en") + ",''), full_name_ar) FROM dependents WHERE dep_code = N'" + ProSchema.S(dep) + "'"));

                // The header text is reused later as the print heading, the report name and the
                // attachments window title.
                _lblHead.Text = _code + " · " + (_type != null ? Nm(_type) : ProSchema.T(_t["type_code"])) + " · " + subj;
                _lblInfo.Text = (Ar
                    ? "الحالة: " + ProSchema.Label(status, true) + " · فُتحت: " + Dd(_t["opened_date"]) + " · الانتهاء السابق: " + Dd(_t["old_expiry"]) +
                      " · أُكملت: " + Dd(_t["completed_date"]) + " · الانتهاء الجديد: " + Dd(_t["new_expiry"]) + " " + ProSchema.T(_t["new_doc_no"]) + " · فتحها: " + ProSchema.T(_t["created_by_name"])
                    : "Status: " + ProSchema.Label(status, false) + " · Opened: " + Dd(_t["opened_date"]) + " · Old expiry: " + Dd(_t["old_expiry"]) +
                      " · Completed: " + Dd(_t["completed_date"]) + " · New expiry: " + Dd(_t["new_expiry"]) + " " + ProSchema.T(_t["new_doc_no"]) + " · Opened by: " + ProSchema.T(_t["created_by_name"]));
                // The editable header fields are reset from the row on every reload. This includes
                // reloads after stage or cost actions, so unsaved edits in these boxes are
                // discarded.
                _txtRef.Text = ProSchema.T(_t["gov_ref_no"]); _txtAssigned.Text = ProSchema.T(_t["assigned_to"]);
                _dpDue.SelectedDate = ProSchema.Dt(_t["due_date"]); _txtNotes.Text = ProSchema.T(_t["notes"]);

                _steps = ProSchema.Steps(_code);
                var vs = new DataTable();
                // The stage number goes in twice: once in the hidden "_no" key column and once in
                // the visible, localized number column. SelStage and the selection loop below use
                // "_no" because its name never changes with the language.
                vs.Columns.Add("_no", typeof(int));
                vs.Columns.Add(Ar ? "م" : "No", typeof(int)); vs.Columns.Add(Ar ? "المرحلة" : "Stage"); vs.Columns.Add(Ar ? "المسؤول" : "Responsible");
                vs.Columns.Add(Ar ? "الحالة" : "Status"); vs.Columns.Add(Ar ? "البداية" : "Started"); vs.Columns.Add(Ar ? "المهلة حتى" : "Due");
                vs.Columns.Add(Ar ? "الإنجاز" : "Done"); vs.Columns.Add(Ar ? "أيام التأخير" : "Late days", typeof(int));
                vs.Columns.Add(Ar ? "بواسطة" : "By"); vs.Columns.Add(Ar ? "ملاحظات" : "Remarks"); vs.Columns.Add(Ar ? "مرفق" : "File");
                foreach (DataRow r in _steps.Rows)
                {
                    int no = ProSchema.I(r["stage_no"]);
                    // The file column shows only a marker when attachment_path is non-empty. The
                    // path itself is not displayed.
                    vs.Rows.Add(no, no, Nm(r),
                        ProSchema.Label(ProSchema.T(r["responsible"]), Ar), ProSchema.Label(ProSchema.T(r["status"]), Ar),
                        Dd(r["started_date"]), Dd(r["due_date"]), Dd(r["done_date"]), ProSchema.I(r["late_days"]),
                        ProSchema.T(r["done_by"]), ProSchema.T(r["remarks"]),
                        ProSchema.T(r["attachment_path"]).Length > 0 ? (Ar ? "📎 من الموظف" : "📎 from employee") : "");
                }
                _dgSteps.ItemsSource = vs.DefaultView;
                int cur = ProSchema.I(_t["current_stage"]);
                // Selects the grid row for the transaction's current stage. For example, with
                // stages 1–5 and current_stage 3, index 2 is selected. If no stage number matches,
                // this loop selects nothing.
                for (int i = 0; i < vs.Rows.Count; i++) if ((int)vs.Rows[i]["_no"] == cur) { _dgSteps.SelectedIndex = i; break; }

                _costs = ProSchema.Costs(_code);
                var vc = new DataTable();
                // The cost view carries the line's code in "_code" so that RemoveCost can identify
                // the selected line without showing the code.
                vc.Columns.Add("_code"); vc.Columns.Add(Ar ? "البند" : "Type"); vc.Columns.Add(Ar ? "الوصف" : "Description");
                vc.Columns.Add(Ar ? "المبلغ" : "Amount", typeof(decimal)); vc.Columns.Add(Ar ? "تاريخ الدفع" : "Paid on");
                vc.Columns.Add(Ar ? "رقم الإيصال" : "Receipt No"); vc.Columns.Add(Ar ? "يتحمّله" : "Paid by");
                vc.Columns.Add(Ar ? "خصم الراتب" : "Salary deduction");
                vc.Columns.Add(Ar ? "المرحلة" : "Stage");
                // Stage 0 or lower means the line is not tied to a stage, so its stage cell is
                // left blank.
                foreach (DataRow r in _costs.Rows)
                    vc.Rows.Add(ProSchema.T(r["code"]), ProSchema.Label(ProSchema.T(r["cost_type"]), Ar), ProSchema.T(r["description"]),
                                ProSchema.D(r["amount"]), Dd(r["paid_date"]), ProSchema.T(r["receipt_no"]),
                                ProSchema.Label(ProSchema.T(r["bearer"]), Ar), DedText(r), (ProSchema.I(r["stage_no"]) > 0 ? ProSchema.I(r["stage_no"]).ToString() : ""));
                _dgCosts.ItemsSource = vc.DefaultView;

                // الغرامة: الفعلي المسجَّل أو المحسوب/المثبَّت
                bool frozen = DatabaseHelper.ToBool(_t["delay_frozen"], false);
                // Without a type row the basis is "None". Only "Day" and "Month" lead to the else
                // branch, which also guarantees _type is non-null where it is indexed below.
                var basis = _type != null ? ProSchema.T(_type["delay_basis"]) : "None";
                decimal delay = ProSchema.D(_t["delay_cost"]);
                if (basis != "Day" && basis != "Month")
                    _lblDelay.Text = Ar ? "⏰ لا غرامة تأخير لهذا النوع." : "⏰ No delay fine for this type.";
                else
                {
                    // The counter matches the basis: delay_days for Day, delay_months for Month.
                    // For example, 12 day-based days shows as "12 day(s)".
                    string count = basis == "Day"
                        ? (Ar ? ProSchema.I(_t["delay_days"]) + " يوم" : ProSchema.I(_t["delay_days"]) + " day(s)")
                        : (Ar ? ProSchema.I(_t["delay_months"]) + " شهر" : ProSchema.I(_t["delay_months"]) + " month(s)");
                    // Spells out the type's rule. For example, rate 50, basis Day, 3 grace days,
                    // start DueDate and cap 0 reads "50.00 per day after 3 grace day(s) from due
                    // date — paid by: …". Any start value other than DueDate is described as
                    // counting from expiry, and the cap text appears only when the cap is above
                    // zero.
                    string rule = Ar
                        ? ProSchema.D(_type["delay_rate"]).ToString("N2") + " " + (basis == "Day" ? "لكل يوم" : "لكل شهر") +
                          " بعد " + ProSchema.I(_type["delay_grace_days"]) + " يوم سماح " +
                          (ProSchema.T(_type["delay_start"]) == "DueDate" ? "من الاستحقاق" : "من الانتهاء") +
                          (ProSchema.D(_type["delay_cap"]) > 0 ? "، بحد أقصى " + ProSchema.D(_type["delay_cap"]).ToString("N2") : "") +
                          " — يتحمّلها: " + ProSchema.Label(ProSchema.T(_type["delay_bearer"]), true)
                        : ProSchema.D(_type["delay_rate"]).ToString("N2") + " " + (basis == "Day" ? "per day" : "per month") +
                          " after " + ProSchema.I(_type["delay_grace_days"]) + " grace day(s) " +
                          (ProSchema.T(_type["delay_start"]) == "DueDate" ? "from due date" : "from expiry") +
                          (ProSchema.D(_type["delay_cap"]) > 0 ? ", capped at " + ProSchema.D(_type["delay_cap"]).ToString("N2") : "") +
                          " — paid by: " + ProSchema.Label(ProSchema.T(_type["delay_bearer"]), false);
                    // The amount is always delay_cost, and only the caption changes. Frozen on a
                    // running transaction reads "actual amount recorded", frozen on a closed one
                    // reads "frozen fine", and not frozen reads "accrued to date".
                    _lblDelay.Text = (frozen && active
                        ? (Ar ? "⏰ المبلغ الفعلي المسجَّل: " : "⏰ Actual amount recorded: ")
                        : frozen ? (Ar ? "⏰ الغرامة المثبّتة: " : "⏰ Frozen fine: ")
                        : (Ar ? "⏰ الغرامة المتراكمة حتى اليوم: " : "⏰ Fine accrued to date: "))
                        + delay.ToString("N2") + " (" + count + ")  ·  " + rule;
                    // A positive fine is shown in red, and a zero fine in green.
                    _lblDelay.Foreground = delay > 0 ? Brushes.IndianRed : Brushes.SeaGreen;
                }
                // The totals come from the stored fees_total and total_cost, which the Recalc at
                // the start of this method has just refreshed.
                _lblTotals.Text = Ar
                    ? "الرسوم والمصاريف: " + ProSchema.D(_t["fees_total"]).ToString("N2") + "  ·  إجمالي التكلفة: " + ProSchema.D(_t["total_cost"]).ToString("N2")
                    : "Fees and expenses: " + ProSchema.D(_t["fees_total"]).ToString("N2") + "  ·  Total cost: " + ProSchema.D(_t["total_cost"]).ToString("N2");

                // Without this Clear, each reload would add another full set of buttons.
                _actions.Children.Clear();
                // Complete, hold or resume, reject and cancel appear only for a permitted user on
                // a running transaction. Hold and Resume swap places, with Resume shown only while
                // the status is OnHold.
                if (CanEdit && active)
                {
                    _actions.Children.Add(Btn(Ar ? "✅ إكمال المعاملة" : "✅ Complete transaction", "#16A34A", (s, e) => CompleteTxn()));
                    if (status == "OnHold") _actions.Children.Add(Btn(Ar ? "▶ استئناف" : "▶ Resume", "#2563EB", (s, e) => HoldTxn(false)));
                    else _actions.Children.Add(Btn(Ar ? "⏸ تعليق" : "⏸ Hold", "#F59E0B", (s, e) => HoldTxn(true)));
                    _actions.Children.Add(Btn(Ar ? "✗ رفض" : "✗ Rejected", "#B91C1C", (s, e) => CloseTxn("Rejected")));
                    _actions.Children.Add(Btn(Ar ? "🚫 إلغاء" : "🚫 Cancel", "#6B7280", (s, e) => CloseTxn("Cancelled")));
                }
                // Print, Attachments and Close are added for every status and permission.
                _actions.Children.Add(Btn(Ar ? "🖨 طباعة" : "🖨 Print", "#334155", (s, e) => PrintTxn()));
                _actions.Children.Add(Btn(Ar ? "📎 المرفقات" : "📎 Attachments", "#0F766E",
                    (s, e) => Work_Hub.Windows.AttachmentsWindow.ShowFor(this, "ProTransaction", _code, _lblHead.Text, App.Language, App.IsDarkMode, "employees", "ProTransactionsForm")));
                _actions.Children.Add(Btn(Ar ? "إغلاق النافذة" : "Close window", "#475569", (s, e) => Close()));

                // The log view shows the time to the minute, the action translated by ActionText,
                // the from and to statuses as labels, and the stage number, left blank when 0.
                var vl = new DataTable();
                vl.Columns.Add(Ar ? "الوقت" : "Time"); vl.Columns.Add(Ar ? "الإجراء" : "Action");
                vl.Columns.Add(Ar ? "من" : "From"); vl.Columns.Add(Ar ? "إلى" : "To");
                vl.Columns.Add(Ar ? "المرحلة" : "Stage"); vl.Columns.Add(Ar ? "بواسطة" : "By"); vl.Columns.Add(Ar ? "ملاحظات" : "Notes");
                foreach (DataRow r in ProSchema.LogRows(_code).Rows)
                    vl.Rows.Add(ProSchema.Dt(r["log_at"])?.ToString("yyyy-MM-dd HH:mm") ?? "", ActionText(ProSchema.T(r["action"])),
                                ProSchema.Label(ProSchema.T(r["from_status"]), Ar), ProSchema.Label(ProSchema.T(r["to_status"]), Ar),
                                ProSchema.I(r["stage_no"]) > 0 ? ProSchema.I(r["stage_no"]).ToString() : "",
                                ProSchema.T(r["by_user"]), ProSchema.T(r["notes"]));
                _dgLog.ItemsSource = vl.DefaultView;
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        /// <summary>
        /// Maps stored log action codes to display text. Any code not listed is shown exactly as
        /// stored.
        /// </summary>
        private string ActionText(string a) => a switch
        {
            "Create" => Ar ? "فتح المعاملة" : "Opened",
            "DoneStep" => Ar ? "إنجاز مرحلة" : "Stage done",
            "SkipStep" => Ar ? "تخطّي مرحلة" : "Stage skipped",
            "ReopenStep" => Ar ? "إرجاع مرحلة" : "Stage reopened",
            "AddCost" => Ar ? "إضافة تكلفة" : "Cost added",
            "RemoveCost" => Ar ? "حذف تكلفة" : "Cost removed",
            "Hold" => Ar ? "تعليق" : "Held",
            "Resume" => Ar ? "استئناف" : "Resumed",
            "Complete" => Ar ? "إكمال" : "Completed",
            "Cancelled" => Ar ? "إلغاء" : "Cancelled",
            "Rejected" => Ar ? "رفض" : "Rejected",
            "Edit" => Ar ? "تعديل البيانات" : "Edited",
            "DedApprove" => Ar ? "اعتماد خصم" : "Deduction approved",
            "DedReject" => Ar ? "رفض خصم" : "Deduction rejected",
            "DedReverse" => Ar ? "إلغاء اعتماد خصم" : "Deduction reversed",
            "EmpUpload" => Ar ? "رفع مستند من الموظف" : "Employee uploaded a document",
            _ => a
        };

        /// <summary>حالة اعتماد خصم بند التكلفة من الراتب.</summary>
        private string DedText(DataRow r)
        {
            // Pending, Approved and Rejected get text, and any other value, including empty, shows
            // a blank cell. An approved line adds its deduction month, for example "Approved —
            // 2024-03", or nothing after the dash when ded_month is empty.
            string st = ProSchema.T(r["ded_status"]);
            switch (st)
            {
                case "Pending": return Ar ? "بانتظار الموارد البشرية" : "Awaiting HR";
                case "Approved":
                    return (Ar ? "معتمد — " : "Approved — ")
                         + (ProSchema.Dt(r["ded_month"])?.ToString("yyyy-MM") ?? "");
                case "Rejected": return Ar ? "مرفوض (على الشركة)" : "Rejected (company)";
                default: return "";
            }
        }

        /// <summary>
        /// Recomputed from _t on every read. It is false before the first successful load, which
        /// blocks stage actions on a missing transaction.
        /// </summary>
        private bool Active => _t != null && (ProSchema.T(_t["status"]) is "Open" or "InProgress" or "OnHold");

        // ----- رأس المعاملة -----
        private void SaveHeader()
        {
            // The three texts are trimmed and the due date is passed as nullable, so clearing the
            // picker sends null. When the update throws, Reload is skipped and the typed values
            // stay on screen.
            try { ProSchema.UpdateHeader(_sync, _code, _txtRef.Text.Trim(), _txtAssigned.Text.Trim(), _dpDue.SelectedDate, _txtNotes.Text.Trim()); Reload(); }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        // ----- المراحل -----
        private int SelStage()
        {
            // Returns 0 when no row is selected. StepAction then finds no stage row and asks the
            // user to pick one.
            if (_dgSteps.SelectedItem is not DataRowView v) return 0;
            return Convert.ToInt32(v["_no"]);
        }

        private void StepAction(string act)
        {
            // Stage changes are refused unless the transaction is Open, InProgress or OnHold.
            if (!Active) { msgs.Show(Ar ? "المعاملة ليست جارية." : "The transaction is not active."); return; }
            int no = SelStage();
            // Looks up the raw stage row, which holds the untranslated status, by the number taken
            // from the hidden key column.
            var row = _steps.Rows.Cast<DataRow>().FirstOrDefault(r => ProSchema.I(r["stage_no"]) == no);
            if (row == null) { msgs.Show(Ar ? "اختر مرحلة." : "Select a stage."); return; }
            var cur = ProSchema.T(row["status"]);
            try
            {
                if (act == "reopen")
                {
                    // Reopening a stage that is already pending does nothing and shows no message.
                    if (cur == "Pending") return;
                    if (!msk_ask.Show(Ar ? "إرجاع المرحلة إلى الانتظار؟" : "Set the stage back to pending?")) return;
                    ProSchema.ReopenStep(_sync, _code, no);
                }
                else
                {
                    // Done and skip are allowed only from Pending. A stage that is already done or
                    // skipped must be reopened first.
                    if (cur != "Pending") { msgs.Show(Ar ? "المرحلة ليست بالانتظار." : "The stage is not pending."); return; }
                    // The dialog returns ok=false if the user closes it without confirming, and in
                    // that case nothing is written.
                    var (ok, notes, date) = AskStep(act == "skip");
                    if (!ok) return;
                    ProSchema.FinishStep(_sync, _code, no, act == "skip", notes, date);
                }
                // Reloads after a reopen or a finish so the stage grid, the current-stage
                // selection and the log pick up the change.
                Reload();
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        /// <summary>
        /// Modal prompt for a stage date and notes. ok becomes true only through the button after
        /// both checks pass, so closing from the title bar returns false. A cleared date passes the
        /// future-date check, because a null date is not greater than today, and is returned as
        /// today.
        /// </summary>
        private (bool ok, string notes, DateTime date) AskStep(bool skip)
        {
            var w = new Window
            {
                Title = skip ? (Ar ? "تخطّي المرحلة" : "Skip stage") : (Ar ? "إنجاز المرحلة" : "Complete stage"),
                Width = 420, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize, FlowDirection = FlowDirection, Owner = this
            };
            var sp = new StackPanel { Margin = new Thickness(16) };
            var dp = new DatePicker { SelectedDate = DateTime.Today, Height = 30 };
            var tb = new TextBox { Height = 60, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap };
            sp.Children.Add(new TextBlock { Text = Ar ? "التاريخ" : "Date", FontWeight = FontWeights.SemiBold });
            sp.Children.Add(dp);
            sp.Children.Add(new TextBlock { Text = skip ? (Ar ? "سبب التخطّي" : "Reason") : (Ar ? "ملاحظات" : "Remarks"), FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 0) });
            sp.Children.Add(tb);
            bool ok = false;
            var b = new Button { Content = Ar ? "تأكيد" : "OK", Width = 100, Height = 30, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            b.Click += (s, e) => {
                if (skip && tb.Text.Trim().Length == 0) { msgs.Show(Ar ? "أدخل سبب التخطّي." : "Enter the reason."); return; }
                if (dp.SelectedDate > DateTime.Today) { msgs.Show(Ar ? "التاريخ لا يكون بعد اليوم." : "The date cannot be after today."); return; }
                ok = true; w.Close();
            };
            sp.Children.Add(b);
            w.Content = sp;
            w.ShowDialog();
            return (ok, tb.Text.Trim(), dp.SelectedDate ?? DateTime.Today);
        }

        // ----- التكلفة -----
        private void AddCost()
        {
            // A cost line needs a loaded transaction, because its stage comes from _t's
            // current_stage.
            if (_t == null) return;
            var w = new Window
            {
                Title = Ar ? "بند تكلفة" : "Cost line", Width = 440, SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize,
                FlowDirection = FlowDirection, Owner = this
            };
            var sp = new StackPanel { Margin = new Thickness(16) };
            var cmbType = new ComboBox { Height = 30 };
            foreach (var t in ProSchema.CostTypes)
                cmbType.Items.Add(new ComboBoxItem { Content = ProSchema.Label(t, Ar), Tag = t });
            // The first cost type is preselected, so a type is always chosen unless the list is
            // empty.
            cmbType.SelectedIndex = 0;
            var txtDesc = new TextBox { Height = 30, VerticalContentAlignment = VerticalAlignment.Center };
            var txtAmt = new TextBox { Height = 30, VerticalContentAlignment = VerticalAlignment.Center };
            var dp = new DatePicker { SelectedDate = DateTime.Today, Height = 30 };
            var txtRec = new TextBox { Height = 30, VerticalContentAlignment = VerticalAlignment.Center };
            var cmbBearer = new ComboBox { Height = 30 };
            foreach (var be in ProSchema.Bearers)
                cmbBearer.Items.Add(new ComboBoxItem { Content = ProSchema.Label(be, Ar), Tag = be });
            // The default payer follows the type's fee_bearer. "Employee" selects the second entry
            // of ProSchema.Bearers, and any other value, including a missing type, selects the
            // first.
            var bStart = _type != null ? ProSchema.T(_type["fee_bearer"]) : "Company";
            cmbBearer.SelectedIndex = bStart == "Employee" ? 1 : 0;

            foreach (var (lbl, ctl) in new (string, UIElement)[]
            {
                (Ar ? "البند" : "Type", cmbType), (Ar ? "الوصف" : "Description", txtDesc),
                (Ar ? "المبلغ" : "Amount", txtAmt), (Ar ? "تاريخ الدفع" : "Paid on", dp),
                (Ar ? "رقم الإيصال" : "Receipt no.", txtRec), (Ar ? "يتحمّله" : "Paid by", cmbBearer)
            })
            {
                sp.Children.Add(new TextBlock { Text = lbl, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 2) });
                sp.Children.Add(ctl);
            }
            var b = new Button { Content = Ar ? "إضافة" : "Add", Width = 100, Height = 30, Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            b.Click += (s, e) =>
            {
                // Commas are removed and the text is parsed with the invariant culture, so
                // "1,250.50" becomes 1250.50. Unparsable text, 0 and negative amounts are rejected
                // and the dialog stays open.
                if (!decimal.TryParse(txtAmt.Text.Trim().Replace(",", ""), System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture, out var amt) || amt <= 0)
                { msgs.Show(Ar ? "أدخل مبلغاً صحيحاً." : "Enter a valid amount."); return; }
                try
                {
                    // If no item is selected, the type falls back to "Other" and the payer to
                    // "Company". The line is tied to the transaction's current stage at the moment
                    // it is added.
                    ProSchema.AddCost(_sync, _code,
                        (cmbType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Other",
                        txtDesc.Text.Trim(), amt, dp.SelectedDate, txtRec.Text.Trim(),
                        (cmbBearer.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Company",
                        ProSchema.I(_t["current_stage"]), true);
                    // The dialog closes only after AddCost succeeds. On an exception the message
                    // is shown and the user can correct the input and retry.
                    w.Close();
                }
                catch (Exception ex) { msgs.Show(ex.Message); }
            };
            sp.Children.Add(b);
            w.Content = sp;
            w.ShowDialog();
            // Reload runs after the dialog closes, whether or not a line was added.
            Reload();
        }

        private void RemoveCost()
        {
            // The hidden "_code" of the selected view row identifies which line
            // ProSchema.RemoveCost deletes.
            if (_dgCosts.SelectedItem is not DataRowView v) { msgs.Show(Ar ? "اختر بنداً." : "Select a line."); return; }
            if (!msk_ask.Show(Ar ? "حذف بند التكلفة؟" : "Remove the cost line?")) return;
            try { ProSchema.RemoveCost(_sync, _code, v["_code"]?.ToString() ?? ""); Reload(); }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        // ----- الحالة -----
        private void HoldTxn(bool hold)
        {
            string reason = "";
            // Holding requires a reason, and an empty answer cancels. Resuming skips the prompt
            // and passes an empty reason.
            if (hold)
            {
                reason = AskText(Ar ? "سبب التعليق" : "Hold reason");
                if (reason.Length == 0) return;
            }
            try { ProSchema.Hold(_sync, _code, hold, reason); Reload(); }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        private void CloseTxn(string status)
        {
            // The status string passed in ("Rejected" or "Cancelled") picks the prompt title and
            // goes to ProSchema.Close unchanged. A blank reason aborts the change.
            string reason = AskText(status == "Rejected" ? (Ar ? "سبب الرفض" : "Rejection reason") : (Ar ? "سبب الإلغاء" : "Cancellation reason"));
            if (reason.Length == 0) return;
            try { ProSchema.Close(_sync, _code, status, reason); Reload(); }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        /// <summary>
        /// Returns the trimmed text only when OK was clicked with non-blank text. Clicking OK with
        /// blank text leaves the dialog open, and closing it from the title bar returns an empty
        /// string.
        /// </summary>
        private string AskText(string title)
        {
            var w = new Window { Title = title, Width = 420, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize, FlowDirection = FlowDirection, Owner = this };
            var sp = new StackPanel { Margin = new Thickness(16) };
            sp.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) });
            var tb = new TextBox { Height = 70, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap };
            sp.Children.Add(tb);
            string result = "";
            var b = new Button { Content = Ar ? "تأكيد" : "OK", Width = 100, Height = 30, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            b.Click += (s, e) => { result = tb.Text?.Trim() ?? ""; if (result.Length > 0) w.Close(); };
            sp.Children.Add(b);
            w.Content = sp;
            w.ShowDialog();
            return result;
        }

        // ----- إكمال المعاملة -----
        private void CompleteTxn()
        {
            if (_t == null) return;
            // Counts pending stages from the cached rows, for example 2 of 5. A confirmation is
            // asked only when the count is above zero.
            int pending = _steps.Rows.Cast<DataRow>().Count(r => ProSchema.T(r["status"]) == "Pending");
            if (pending > 0 && !msk_ask.Show(Ar
                ? $"توجد {pending} مرحلة غير منجزة. إكمال المعاملة على أي حال؟"
                : $"{pending} stage(s) are not done. Complete the transaction anyway?")) return;

            // Maps the type's doc_field to an expiry column and a document-number column. Either
            // name may be empty, and each one decides whether its input appears below.
            var (expCol, docCol) = ProSchema.DocColumns(_type != null ? ProSchema.T(_type["doc_field"]) : "");
            // The employee file counts as updated only for an employee transaction that is not for
            // a dependent and whose type maps at least one column. This flag only changes the info
            // text and the missing-date confirmation.
            bool updatesFile = ProSchema.T(_t["emp_code"]).Length > 0 && ProSchema.T(_t["dep_code"]).Length == 0 && (expCol.Length > 0 || docCol.Length > 0);

            var w = new Window
            {
                Title = Ar ? "إكمال المعاملة" : "Complete transaction", Width = 460, SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize,
                FlowDirection = FlowDirection, Owner = this
            };
            var sp = new StackPanel { Margin = new Thickness(16) };
            var dpDone = new DatePicker { SelectedDate = DateTime.Today, Height = 30 };
            var dpNew = new DatePicker { Height = 30 };
            var txtNum = new TextBox { Height = 30, VerticalContentAlignment = VerticalAlignment.Center };
            int months = _type != null ? ProSchema.I(_type["validity_months"]) : 0;
            var oldExp = ProSchema.Dt(_t["old_expiry"]);
            // The new expiry is suggested only when the type has validity months. It extends from
            // the old expiry if that is still in the future, and otherwise from today. For
            // example, with 12 months and an old expiry 2 months ahead, the suggestion is that
            // expiry plus 12 months.
            if (months > 0) dpNew.SelectedDate = (oldExp != null && oldExp > DateTime.Today) ? oldExp.Value.AddMonths(months) : DateTime.Today.AddMonths(months);

            sp.Children.Add(new TextBlock { Text = Ar ? "تاريخ الإكمال" : "Completion date", FontWeight = FontWeights.SemiBold });
            sp.Children.Add(dpDone);
            if (expCol.Length > 0)
            {
                sp.Children.Add(new TextBlock { Text = Ar ? "تاريخ الانتهاء الجديد" : "New expiry date", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 0) });
                sp.Children.Add(dpNew);
            }
            if (docCol.Length > 0)
            {
                sp.Children.Add(new TextBlock { Text = Ar ? "الرقم الجديد (اختياري)" : "New number (optional)", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 0) });
                sp.Children.Add(txtNum);
            }
            // Explains what completing will do: the file update when updatesFile is set, and
            // whether the already recorded fine is used or the running fine is frozen at the
            // completion date and added as a cost line.
            var info = new TextBlock
            {
                FontSize = 12, Foreground = Brushes.SlateGray, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0),
                Text = (updatesFile ? (Ar ? "يُحدَّث ملف الموظف ويُسجَّل التجديد تلقائياً. " : "The employee file is updated and the renewal is logged automatically. ") : "")
                     + (DatabaseHelper.ToBool(_t["delay_frozen"], false)
                        ? (Ar ? "يُعتمد المبلغ الفعلي المسجَّل للغرامة ولا يُضاف بند آخر." : "The recorded actual amount is used for the fine; no other line is added.")
                        : (Ar ? "تُثبَّت غرامة التأخير حتى تاريخ الإكمال وتُضاف بنداً في التكلفة." : "The delay fine is frozen at the completion date and added as a cost line."))
            };
            sp.Children.Add(info);
            bool ok = false;
            var b = new Button { Content = Ar ? "✅ إكمال" : "✅ Complete", Width = 110, Height = 30, Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            b.Click += (s, e) =>
            {
                // The completion date is required and cannot be later than today.
                if (dpDone.SelectedDate == null || dpDone.SelectedDate > DateTime.Today) { msgs.Show(Ar ? "تاريخ الإكمال غير صحيح." : "Invalid completion date."); return; }
                // A missing new expiry needs confirmation only when the expiry field is shown and
                // the employee file would be updated. In other cases an empty expiry passes
                // silently.
                if (expCol.Length > 0 && updatesFile && dpNew.SelectedDate == null)
                    if (!msk_ask.Show(Ar ? "لم يُدخل تاريخ انتهاء جديد — لن يتغيّر ملف الموظف. متابعة؟" : "No new expiry date — the employee file will not change. Continue?")) return;
                ok = true; w.Close();
            };
            sp.Children.Add(b);
            w.Content = sp;
            w.ShowDialog();
            // Closing the dialog without confirming leaves ok false, so nothing is completed.
            if (!ok) return;
            try
            {
                // The new expiry is sent only when the type maps an expiry column, even if the
                // picker holds a suggested date. The number text is always sent, and it is empty
                // when its field was hidden.
                ProSchema.Complete(_sync, _code, dpDone.SelectedDate!.Value, expCol.Length > 0 ? dpNew.SelectedDate : (DateTime?)null, txtNum.Text.Trim());
                // Any failure in the activity log is swallowed, so the completion already saved
                // still reaches Reload.
                try { Work_Hub.Services.ActivityLog.Add("UPDATE", "pro_transactions", _code, "Complete", ""); } catch { }
                Reload();
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        /// <summary>Sizes the App report arrays (data1..data26, datasignature1..14, datalast1..14
        /// and the row colours) to <paramref name="cnt"/>. Each array is set as a public static
        /// field if there is one, otherwise through a writable public static property.</summary>
        private static void InitReportArrays(int cnt)
        {
            // Looks up a public static field on App by name first, then a writable public static
            // property. A name that matches neither is skipped silently.
            void Set(string name, object val)
            {
                var fld = typeof(App).GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                if (fld != null) { fld.SetValue(null, val); return; }
                var prop = typeof(App).GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                if (prop != null && prop.CanWrite) prop.SetValue(null, val);
            }
            // Every data, signature and last array is replaced with a new array of cnt null
            // entries, so nothing from an earlier report remains.
            for (int i = 1; i <= 26; i++) Set("data" + i, new string[cnt]);
            for (int i = 1; i <= 14; i++) { Set("datasignature" + i, new string[cnt]); Set("datalast" + i, new string[cnt]); }
            // The row colour arrays are set directly and sized the same as the data arrays.
            App.data_back_color = new System.Drawing.Color[cnt];
            App.data_Fore_color = new System.Drawing.Color[cnt];
        }

        private void PrintTxn()
        {
            if (_t == null) return;
            try
            {
                // The headings come from the labels as last filled by Reload, so the printout
                // shows what the window currently displays.
                App.rep_hed1 = _lblHead.Text;
                App.rep_sub_hed1 = _lblInfo.Text;
                App.rep_sub_hed2 = _lblDelay.Text;
                App.rep_sub_hed3 = _lblTotals.Text;
                App.rep_sub_hed4 = (Ar ? "المرجع الحكومي: " : "Gov. ref.: ") + ProSchema.T(_t["gov_ref_no"]);
                // Resets the report's width, heading and layout arrays before the eight columns
                // below are set.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int x = 0; x <= 20; x++) { App.ssrep_cols_w[x] = 0; App.ssrep_cols_h[x] = -30; App.srep_cols[x] = ""; }
                for (int x = 0; x <= 2; x++) { App.rep_cols_l[x] = App.rep_cols_wl[x] = App.rep_cols_l2[x] = App.rep_cols_wl2[x] = 0; }
                for (int x = 1; x <= 6; x++) App.rep_cols_h[x] = 0;
                App.doc_orin = "1";
                // عرض الأعمدة الثمانية المطبوعة
                var vals = new[] { 0, 1, 6, 3, 3, 2, 2, 2, 1 };
                for (int i = 1; i <= 8; i++) App.rep_cols_w[i] = vals[i];
                App.rep_cols[1] = "#"; App.rep_cols[2] = Ar ? "المرحلة" : "Stage"; App.rep_cols[3] = Ar ? "المسؤول" : "Responsible";
                App.rep_cols[4] = Ar ? "الحالة" : "Status"; App.rep_cols[5] = Ar ? "المهلة حتى" : "Due";
                App.rep_cols[6] = Ar ? "الإنجاز" : "Done"; App.rep_cols[7] = Ar ? "بواسطة" : "By"; App.rep_cols[8] = Ar ? "تأخير" : "Late";
                var steps = _steps.Rows.Cast<DataRow>().ToList();
                var costs = _costs.Rows.Cast<DataRow>().ToList();
                // حجز الصفوف للمراحل وبنود التكلفة
                InitReportArrays(steps.Count + costs.Count + 3);
                // n runs across both loops, so the cost rows follow straight after the stage rows
                // in the same arrays.
                int n = 0;
                foreach (var r in steps)
                {
                    App.data1[n] = ProSchema.I(r["stage_no"]).ToString(); App.data2[n] = Nm(r);
                    App.data3[n] = ProSchema.Label(ProSchema.T(r["responsible"]), Ar);
                    App.data4[n] = ProSchema.Label(ProSchema.T(r["status"]), Ar);
                    App.data5[n] = Dd(r["due_date"]); App.data6[n] = Dd(r["done_date"]);
                    App.data7[n] = ProSchema.T(r["done_by"]);
                    // Late days print only when above zero, so on-time stages leave the cell
                    // blank.
                    App.data8[n] = ProSchema.I(r["late_days"]) > 0 ? ProSchema.I(r["late_days"]).ToString() : ""; n++;
                }
                if (costs.Count > 0)
                {
                    // The separator row fills only the Stage column and is added only when there
                    // are cost lines.
                    App.data2[n] = Ar ? "— بنود التكلفة —" : "— Cost lines —"; n++;
                    foreach (var r in costs)
                    {
                        // Cost lines reuse the stage columns. Type and description go under Stage,
                        // payer under Responsible, amount under Status, paid date under Due and
                        // receipt number under Done.
                        App.data2[n] = (ProSchema.Label(ProSchema.T(r["cost_type"]), Ar) + " " + ProSchema.T(r["description"])).Trim();
                        App.data3[n] = ProSchema.Label(ProSchema.T(r["bearer"]), Ar);
                        App.data4[n] = ProSchema.D(r["amount"]).ToString("N2");
                        App.data5[n] = Dd(r["paid_date"]);
                        App.data6[n] = ProSchema.T(r["receipt_no"]); n++;
                    }
                }
                // Columns 9 to 26 get zero width, so only the eight columns set above are printed.
                for (int i = 9; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.ReportName = _lblHead.Text;
                // The preview reads the App statics filled above and opens as a modal dialog.
                var win = new PrintPreviewWindow("Store_code", _lblHead.Text);
                win.ApplyTheme(App.IsDarkMode);
                win.ShowDialog();
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }
    }
}
