/*
 * Lists PRO transactions with their stage, late steps, delay and cost, filtered by a status choice
 * and a free-text search, and opens a chosen one in ProTransactionWindow. Load reads transactions
 * together with their type's delay settings. For a frozen delay it uses the stored figures;
 * otherwise it computes them as of today with ProSchema.Delay. For the Overdue filter it drops
 * rows in code. New shows a modal form whose fields follow the selected type's scope. The form
 * checks for an open duplicate and creates the transaction through ProSchema.Create, after which
 * the page reloads and opens the new transaction.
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
    /// <summary>معاملات العلاقات الحكومية: القائمة بمراحلها وتأخيرها وتكلفتها، وفتح معاملة جديدة أو إدارة معاملة قائمة.</summary>
    public class ProTransactionsPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        private static bool Ar => ProUi.Ar;
        private readonly SyncService? _sync;
        private readonly DataGrid _dg = ProUi.Table();
        private readonly TextBlock _status = new TextBlock();
        private readonly ComboBox _cmbShow = new ComboBox { Width = 170, Height = 30, Margin = new Thickness(3, 0, 3, 0) };
        private readonly TextBox _txtSearch = new TextBox { Width = 220, Height = 30, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(3, 0, 3, 0) };
        private readonly Grid? _root;

        public ProTransactionsPage()
        {
            // Without access the constructor returns here, so nothing is built and _root stays
            // null.
            if (!PermissionGate.RequireAccess(this, "employees", true)) return;
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
            // Runs on every page construction, before any query on this page.
            ProSchema.EnsureLocal();
            // The tags drive Load: All drops the status clause, while Active and Late both keep
            // only open statuses.
            foreach (var (tag, ar, en) in new[] { ("Active", "الجارية", "Active"), ("Late", "المتأخرة فقط", "Overdue only"), ("All", "الكل", "All") })
                _cmbShow.Items.Add(new ComboBoxItem { Content = Ar ? ar : en, Tag = tag });
            _cmbShow.SelectedIndex = 0;
            _cmbShow.SelectionChanged += (_, _) => Load();
            _txtSearch.ToolTip = Ar ? "بحث بالاسم أو رقم الموظف أو رقم المعاملة أو المرجع الحكومي" : "Search by name, EE No, transaction no. or government reference";
            // Each keystroke in the search box reruns the full query, just like a change of
            // filter.
            _txtSearch.TextChanged += (_, _) => Load();
            var bar = new WrapPanel();
            bar.Children.Add(_cmbShow);
            bar.Children.Add(_txtSearch);
            if (PermissionGate.CanEditScreen("employees", "ProTransactionsForm"))
                bar.Children.Add(ProUi.Btn(Ar ? "➕ معاملة جديدة" : "➕ New transaction", "#2563EB", (_, _) => New()));
            bar.Children.Add(ProUi.Btn(Ar ? "📂 فتح" : "📂 Open", "#0F766E", (_, _) => Open(Sel())));
            bar.Children.Add(ProUi.Btn(Ar ? "🔄 تحديث" : "🔄 Refresh", "#64748B", (_, _) => Load()));
            _dg.MouseDoubleClick += (_, _) => Open(Sel());
            _root = ProUi.Frame(this, Ar ? "🛂 معاملات العلاقات الحكومية" : "🛂 PRO Transactions",
                Ar ? "المعاملات الحكومية بمراحلها ومهلها وتكلفتها. لا يتصل البرنامج بالبوابات الحكومية." : "Government transactions with their stages, time limits and cost. WorkHub does not connect to government portals.",
                "txns", bar, _dg, _status);
            Load();
            ApplyTheme(App.IsDarkMode);
        }

        /// <summary>
        /// Returns the hidden _code of the selected row, or null when no DataRowView is selected;
        /// Open then asks the user to pick a transaction.
        /// </summary>
        private string? Sel() => _dg.SelectedItem is DataRowView v ? v["_code"]?.ToString() : null;

        private void Load()
        {
            try
            {
                // Late is not a SQL filter. It gets the same active-status clause as Active, and
                // the loop below removes the rows that are not late.
                string show = ProUi.Tag(_cmbShow, "Active");
                string q = ProSchema.S(_txtSearch.Text.Trim());
                string nm = Ar ? "e.full_name_ar" : "e.full_name_en";
                string where = show == "All" ? "" : " AND t.status IN ('Open','InProgress','OnHold')";
                // The search term is matched as a substring against the code, government
                // reference, subject, employee code, EE No and the name column for the current
                // language.
                if (q.Length > 0) where += $" AND (t.code LIKE N'%{q}%' OR t.gov_ref_no LIKE N'%{q}%' OR t.subject LIKE N'%{q}%' OR t.emp_code LIKE N'%{q}%' OR e.ee_no LIKE N'%{q}%' OR {nm} LIKE N'%{q}%')";
                // The newest opened_date comes first, and Id breaks ties between transactions
                // opened on the same day.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT t.code, t.emp_code, t.subject, t.status, t.current_stage, t.opened_date, t.due_date, t.old_expiry, t.fees_total,
                           t.delay_cost, t.delay_frozen, t.delay_days, t.delay_months, t.total_cost,
                           ISNULL(NULLIF(ty.{(Ar ? "aname" : "ename")},''), ty.aname) AS type_name, ty.delay_basis, ty.delay_rate, ty.delay_grace_days, ty.delay_cap, ty.delay_start,
                           ISNULL(NULLIF(e.ee_no,''), t.emp_code) AS ee_no, ISNULL(NULLIF({nm},''), e.full_name_ar) AS ename,
                           (SELECT COUNT(*) FROM pro_transaction_steps s WHERE s.txn_code = t.code AND s.status = 'Pending'
                              AND s.due_date < CAST(GETDATE() AS DATE) AND {ProSchema.NotDel("s.")}) AS late_steps
                      FROM pro_transactions t
                      LEFT JOIN pro_transaction_types ty ON ty.code = t.type_code
                      LEFT JOIN employees e ON e.emp_code = t.emp_code
                     WHERE {ProSchema.NotDel("t.")}{where}
                     ORDER BY t.opened_date DESC, t.Id DESC");
                var v = new DataTable();
                v.Columns.Add("_code");
                foreach (var h in Ar
                    ? new[] { "رقم المعاملة", "النوع", "الموظف / الموضوع", "الحالة", "المرحلة", "مراحل متأخرة", "التأخير", "الغرامة", "الرسوم", "الإجمالي", "فُتحت", "الاستحقاق" }
                    : new[] { "Transaction no.", "Type", "Employee / subject", "Status", "Stage", "Late stages", "Delay", "Fine", "Fees", "Total", "Opened", "Due" })
                    v.Columns.Add(h);
                foreach (DataRow r in dt.Rows)
                {
                    string basis = ProSchema.T(r["delay_basis"]);
                    // For a frozen delay, days, months and cost come from the stored columns and
                    // the total comes from total_cost. Otherwise they are computed as of today
                    // from the type's settings, counting from due_date or old_expiry as
                    // delay_start says.
                    bool frozen = DatabaseHelper.ToBool(r["delay_frozen"], false);
                    var delay = frozen
                        ? (Days: ProSchema.I(r["delay_days"]), Months: ProSchema.I(r["delay_months"]), Cost: ProSchema.D(r["delay_cost"]))
                        : ProSchema.Delay(basis, ProSchema.D(r["delay_rate"]), ProSchema.I(r["delay_grace_days"]), ProSchema.D(r["delay_cap"]),
                            ProSchema.T(r["delay_start"]) == "DueDate" ? ProSchema.Dt(r["due_date"]) : ProSchema.Dt(r["old_expiry"]), DateTime.Today);
                    int late = ProSchema.I(r["late_steps"]);
                    // Overdue only keeps rows with a late pending step or a positive fine. For
                    // example, a frozen transaction with delay_cost 0 and no late steps is hidden.
                    if (ProUi.Tag(_cmbShow) == "Late" && late == 0 && delay.Cost <= 0) continue;
                    string who = ProSchema.T(r["emp_code"]).Length > 0 ? $"{r["ee_no"]} — {r["ename"]}" : ProSchema.T(r["subject"]);
                    // The delay text follows the basis: Day shows days and Month shows months. Any
                    // other basis shows nothing here, while the Fine column still shows the cost.
                    string delayText = basis == "Day" ? (Ar ? $"{delay.Days} يوم" : $"{delay.Days} day(s)") : basis == "Month" ? (Ar ? $"{delay.Months} شهر" : $"{delay.Months} month(s)") : "";
                    decimal fees = ProSchema.D(r["fees_total"]);
                    // The 13 values match _code plus the twelve headers, and the code is repeated
                    // so the hidden key and the visible number come from the same field.
                    v.Rows.Add(ProSchema.T(r["code"]), ProSchema.T(r["code"]), ProSchema.T(r["type_name"]), who, ProSchema.Label(ProSchema.T(r["status"]), Ar),
                        ProSchema.I(r["current_stage"]), late, delayText, delay.Cost.ToString("N2"), fees.ToString("N2"),
                        (frozen ? ProSchema.D(r["total_cost"]) : fees + delay.Cost).ToString("N2"),
                        ProSchema.Dt(r["opened_date"])?.ToString("yyyy-MM-dd") ?? "", ProSchema.Dt(r["due_date"])?.ToString("yyyy-MM-dd") ?? "");
                }
                _dg.ItemsSource = v.DefaultView;
                // The count is taken after the Overdue filter, so it matches the rows shown.
                ProUi.Status(_status, Ar ? $"{v.Rows.Count} معاملة" : $"{v.Rows.Count} transaction(s)", true);
            }
            catch (Exception ex) { ProUi.Status(_status, ex.Message, false); }
        }

        /// <summary>
        /// Opens the transaction modally and reloads afterwards, so changes made in the window show
        /// up in the list.
        /// </summary>
        private void Open(string? code)
        {
            if (string.IsNullOrEmpty(code)) { msgs.Show(Ar ? "اختر معاملة." : "Select a transaction."); return; }
            var w = new ProTransactionWindow(code, _sync!);
            try { w.Owner = Window.GetWindow(this); } catch { }
            w.ShowDialog();
            Load();
        }

        // ----- معاملة جديدة -----
        private void New()
        {
            // Only the rows from ProSchema.Types(true) are offered. With no rows, a message
            // replaces the form.
            var types = ProSchema.Types(true);
            if (types.Rows.Count == 0) { msgs.Show(Ar ? "لا توجد أنواع معاملات نشطة — عرّفها من «أنواع المعاملات الحكومية»." : "No active transaction types — define them in «PRO Transaction Types»."); return; }
            var w = new Window { Title = Ar ? "معاملة جديدة" : "New transaction", Width = 460, SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize, FlowDirection = FlowDirection };
            try { w.Owner = Window.GetWindow(this); } catch { }
            var cmbType = new ComboBox { Height = 30 };
            foreach (DataRow t in types.Rows)
                cmbType.Items.Add(new ComboBoxItem { Content = ProSchema.T(t[Ar ? "aname" : "ename"]) is { Length: > 0 } n ? n : ProSchema.T(t["aname"]), Tag = t });
            var cmbEmp = new ComboBox { Height = 30, IsEditable = true, IsTextSearchEnabled = true };
            string nameCol = Ar ? "full_name_ar" : "full_name_en";
            // Only employees with is_active equal to 1 are offered, and a null is_active counts as
            // active.
            foreach (DataRow r in DatabaseHelper.ExecuteQuery($"SELECT emp_code, ISNULL(NULLIF(ee_no,''), emp_code) AS no, ISNULL(NULLIF({nameCol},''), full_name_ar) AS nm FROM employees WHERE ISNULL(is_active,1) = 1 ORDER BY nm").Rows)
                cmbEmp.Items.Add(new ComboBoxItem { Content = $"{r["nm"]} — {r["no"]}", Tag = ProSchema.T(r["emp_code"]) });
            var cmbDep = new ComboBox { Height = 30 };
            var txtSubject = new TextBox { Height = 30, VerticalContentAlignment = VerticalAlignment.Center };
            var dpDue = new DatePicker { Height = 30 };
            var txtRef = new TextBox { Height = 30, VerticalContentAlignment = VerticalAlignment.Center };
            var txtNotes = new TextBox { Height = 30, VerticalContentAlignment = VerticalAlignment.Center };
            var sp = new StackPanel { Margin = new Thickness(16) };
            // The employee, dependent and subject fields sit in their own panels, so Refresh can
            // hide each label together with its control.
            var lblEmp = new StackPanel(); var lblDep = new StackPanel(); var lblSubject = new StackPanel();
            ProUi.Field(sp, Ar ? "نوع المعاملة" : "Transaction type", cmbType);
            ProUi.Field(lblEmp, Ar ? "الموظف" : "Employee", cmbEmp); sp.Children.Add(lblEmp);
            ProUi.Field(lblDep, Ar ? "المرافق" : "Dependent", cmbDep); sp.Children.Add(lblDep);
            ProUi.Field(lblSubject, Ar ? "الموضوع" : "Subject", txtSubject); sp.Children.Add(lblSubject);
            ProUi.Field(sp, Ar ? "تاريخ الاستحقاق" : "Due date", dpDue);
            ProUi.Field(sp, Ar ? "المرجع الحكومي" : "Government ref.", txtRef);
            ProUi.Field(sp, Ar ? "ملاحظات" : "Notes", txtNotes);

            // Scope falls back to Employee when no type row is selected.
            string Scope() => (cmbType.SelectedItem as ComboBoxItem)?.Tag is DataRow t ? ProSchema.T(t["scope"]) : "Employee";
            // Company hides the employee and shows the subject, Dependent shows both employee and
            // dependent, and any other scope shows only the employee.
            void Refresh()
            {
                string sc = Scope();
                lblEmp.Visibility = sc == "Company" ? Visibility.Collapsed : Visibility.Visible;
                lblDep.Visibility = sc == "Dependent" ? Visibility.Visible : Visibility.Collapsed;
                lblSubject.Visibility = sc == "Company" ? Visibility.Visible : Visibility.Collapsed;
            }
            cmbType.SelectionChanged += (_, _) => Refresh();
            // Choosing an employee clears the list and reloads that employee's dependents. If the
            // lookup fails the list stays empty, and dependent-scope creation then stops at
            // validation.
            cmbEmp.SelectionChanged += (_, _) =>
            {
                cmbDep.Items.Clear();
                string emp = (cmbEmp.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
                if (emp.Length == 0) return;
                try
                {
                    foreach (DataRow d in DatabaseHelper.ExecuteQuery($"SELECT dep_code, ISNULL(NULLIF({nameCol},''), full_name_ar) AS nm FROM dependents WHERE emp_id = N'{ProSchema.S(emp)}' ORDER BY dep_code").Rows)
                        cmbDep.Items.Add(new ComboBoxItem { Content = ProSchema.T(d["nm"]), Tag = ProSchema.T(d["dep_code"]) });
                }
                catch { }
            };
            // Selecting the first type raises SelectionChanged, and the field layout is set before
            // the window opens.
            cmbType.SelectedIndex = 0;
            Refresh();

            var ok = ProUi.Btn(Ar ? "فتح المعاملة" : "Open transaction", "#16A34A", (_, _) =>
            {
                if ((cmbType.SelectedItem as ComboBoxItem)?.Tag is not DataRow t) return;
                string sc = Scope(), type = ProSchema.T(t["code"]);
                // Values the scope does not use are forced to empty, so a hidden employee or
                // dependent selection is never passed to OpenDuplicate or Create.
                string emp = sc == "Company" ? "" : (cmbEmp.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
                string dep = sc == "Dependent" ? (cmbDep.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "" : "";
                string subject = sc == "Company" ? txtSubject.Text.Trim() : "";
                if (sc != "Company" && emp.Length == 0) { msgs.Show(Ar ? "اختر الموظف." : "Select the employee."); return; }
                if (sc == "Dependent" && dep.Length == 0) { msgs.Show(Ar ? "اختر المرافق." : "Select the dependent."); return; }
                if (sc == "Company" && subject.Length == 0) { msgs.Show(Ar ? "أدخل الموضوع." : "Enter the subject."); return; }
                // A non-empty result from OpenDuplicate blocks creation, and that text is added to
                // the message.
                string dup = ProSchema.OpenDuplicate(type, emp, dep, subject);
                if (dup.Length > 0) { msgs.Show((Ar ? "توجد معاملة مفتوحة من نفس النوع: " : "An open transaction of the same type exists: ") + dup); return; }
                // Any error from the expiry lookup or from creation is shown, and the form stays
                // open for correction.
                try
                {
                    // Only Employee scope looks up the current expiry of the document field named
                    // by the type; other scopes pass null.
                    var oldExpiry = sc == "Employee" ? ProSchema.CurrentExpiry(emp, ProSchema.T(t["doc_field"])) : null;
                    string code = ProSchema.Create(_sync, type, emp, dep, subject, "", oldExpiry, dpDue.SelectedDate, txtRef.Text.Trim(), "Normal", "", txtNotes.Text.Trim());
                    // The new code is kept in the window's Tag, so that after ShowDialog returns
                    // true the page reloads and opens that transaction.
                    w.Tag = code;
                    w.DialogResult = true;
                }
                catch (Exception ex) { msgs.Show(ex.Message); }
            });
            ok.HorizontalAlignment = HorizontalAlignment.Right; ok.Margin = new Thickness(0, 12, 0, 0);
            sp.Children.Add(ok);
            w.Content = sp;
            if (w.ShowDialog() == true) { Load(); Open(w.Tag as string); }
        }

        public void ApplyTheme(bool isDarkMode) { if (_root != null) ProUi.Theme(_root, isDarkMode); }
    }
}
