/*
 * A WPF screen that lists air ticket fares, each tied either to a nationality or to one employee,
 * and lets users with the right permissions add, edit, delete, search and export them. The
 * constructor checks access, optionally creates a sync service, prepares local provision storage,
 * builds the controls and loads data. LoadData refreshes the nationality names, employee list and
 * fares, then Fill rebuilds the grid from Filtered. Val turns each column key into the shown value
 * for both the grid and the Excel export. Edit and Delete write through ProvisionService with
 * _sync and reload everything after a success.
 */
using System.Linq;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Payroll.Provisions
{
    /// <summary>ملفات المخصصات › أسعار تذاكر الطيران.</summary>
    public class AirTicketFaresPage : System.Windows.Controls.UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Screen name passed to every PermissionGate check here, so add, edit and delete rights
        /// are all judged against this one form.
        /// </summary>
        internal const string Form = "AirTicketFaresForm";

        bool _isDarkMode;
        /// <summary>
        /// Stays null when no connection string is set or when building the service throws; it is
        /// passed as is to SaveFare and DeleteFare.
        /// </summary>
        SyncService? _sync;
        readonly System.Windows.Controls.DataGrid _dg = ProvisionUi.MakeGrid();
        readonly System.Windows.Controls.TextBlock _lblSummary = new() { FontWeight = System.Windows.FontWeights.SemiBold, Margin = new System.Windows.Thickness(0, 6, 0, 4) };
        readonly System.Windows.Controls.TextBlock _lblStatus = new() { Margin = new System.Windows.Thickness(0, 6, 0, 0), TextWrapping = System.Windows.TextWrapping.Wrap };
        readonly System.Windows.Controls.TextBox _txtSearch = new() { Width = 220, Height = 32, VerticalContentAlignment = System.Windows.VerticalAlignment.Center };

        System.Windows.Controls.Grid _root = new();
        System.Collections.Generic.List<ProvisionService.Fare> _fares = new();
        /// <summary>
        /// Nationality code to display name, filled by LoadData in the current UI language.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<int, string> _nats = new();
        System.Collections.Generic.List<ProvisionUi.EmpItem> _emps = new();

        /// <summary>
        /// Each key here must have a matching case in Val, since an unknown key yields null for
        /// that cell.
        /// </summary>
        static readonly ProvisionUi.ColDef[] Cols =
        {
            new ProvisionUi.ColDef("dest", "الوجهة", "Destination", XlsxBook.Kind.Text, ""),
            new ProvisionUi.ColDef("nat", "الجنسية", "Nationality", XlsxBook.Kind.Text, ""),
            new ProvisionUi.ColDef("emp", "موظف بعينه", "Specific employee", XlsxBook.Kind.Text, ""),
            new ProvisionUi.ColDef("adult", "سعر الفرد", "Single fare", XlsxBook.Kind.Money, ""),
            new ProvisionUi.ColDef("family", "سعر العائلة", "Family fare", XlsxBook.Kind.Money, ""),
            new ProvisionUi.ColDef("from", "ساري من", "Effective from", XlsxBook.Kind.Center, ""),
            new ProvisionUi.ColDef("active", "فعّال", "Active", XlsxBook.Kind.Center, ""),
            new ProvisionUi.ColDef("notes", "ملاحظات", "Notes", XlsxBook.Kind.Text, "")
        };

        public AirTicketFaresPage()
        {
            _isDarkMode = App.IsDarkMode;
            FlowDirection = ProvisionUi.Ar ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            // When access is refused the constructor stops here, so no controls are built, no data
            // is loaded and no theme is applied.
            if (!PermissionGate.RequireAccess(this, "payroll", Form, true)) return;
            // Any failure is swallowed, which leaves _sync null rather than stopping the page from
            // opening.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
            ProvisionService.EnsureLocal();
            Build();
            LoadData();
            ApplyTheme(_isDarkMode);
        }

        void Build()
        {
            var stack = ProvisionUi.Header(this,
                ProvisionUi.Ar ? "✈️ أسعار تذاكر الطيران" : "✈️ Air Ticket Fares",
                ProvisionUi.Ar ? "سعر التذكرة حسب الجنسية، أو سعر خاص لموظف بعينه. يُبنى عليه مخصص التذكرة الشهري واستحقاق التذاكر."
                               : "The ticket fare by nationality, or a special fare for one employee. It drives the monthly ticket provision and ticket eligibility.", "fares");

            var bar = new System.Windows.Controls.WrapPanel();
            bar.Children.Add(ProvisionUi.L(ProvisionUi.Ar ? "بحث:" : "Search:"));
            bar.Children.Add(_txtSearch);
            // Every keystroke rebuilds the whole table from the cached _fares list without
            // querying the database again.
            _txtSearch.TextChanged += (_, _) => Fill();
            // Add, Edit and Delete appear only with their permission, while Excel and Refresh are
            // always shown.
            if (PermissionGate.CanAddScreen("payroll", Form))
                bar.Children.Add(ProvisionUi.Btn(ProvisionUi.Ar ? "➕ إضافة" : "➕ Add", "#16A34A", (_, _) => Edit(null)));
            if (PermissionGate.CanEditScreen("payroll", Form))
                bar.Children.Add(ProvisionUi.Btn(ProvisionUi.Ar ? "✏️ تعديل" : "✏️ Edit", "#2563EB", (_, _) => Edit(Selected())));
            if (PermissionGate.CanDeleteScreen("payroll", Form))
                bar.Children.Add(ProvisionUi.Btn(ProvisionUi.Ar ? "🗑 حذف" : "🗑 Delete", "#DC2626", (_, _) => Delete()));
            bar.Children.Add(ProvisionUi.Btn(ProvisionUi.Ar ? "📤 Excel" : "📤 Excel", "#0F766E", (_, _) => DoExport()));
            bar.Children.Add(ProvisionUi.Btn(ProvisionUi.Ar ? "🔄 تحديث" : "🔄 Refresh", "#64748B", (_, _) => LoadData()));
            stack.Children.Add(bar);

            // Double-click repeats the edit permission check because the grid is there even when
            // the Edit button is hidden.
            _dg.MouseDoubleClick += (_, _) => { if (PermissionGate.CanEditScreen("payroll", Form)) Edit(Selected()); };
            _root = ProvisionUi.Layout(stack, _lblSummary, _dg, _lblStatus);
            Content = _root;
        }

        ProvisionService.Fare? Selected()
        {
            // Reads the "_key" column of the selected row and matches it to a fare Code, giving
            // null when nothing matches.
            var key = (_dg.SelectedItem as System.Data.DataRowView)?["_key"]?.ToString() ?? "";
            return _fares.FirstOrDefault(f => f.Code == key);
        }

        /// <summary>
        /// Ids of zero or below mean no nationality, and an id missing from the cache also shows as
        /// empty.
        /// </summary>
        string NatName(int id) => id > 0 && _nats.TryGetValue(id, out var n) ? n : "";
        /// <summary>
        /// Matches ignoring case and falls back to the raw code when no employee matches, so a fare
        /// for a missing employee still shows something.
        /// </summary>
        string EmpName(string code) => code.Length == 0 ? "" : _emps.FirstOrDefault(x => string.Equals(x.Code, code, System.StringComparison.OrdinalIgnoreCase))?.ToString() ?? code;

        void LoadData()
        {
            try
            {
                _nats.Clear();
                var nameCol = ProvisionUi.Ar ? "aname" : "ename";
                // NULLIF and ISNULL fall back to the Arabic name when the English name is empty or
                // null, and rows are sorted by the chosen name.
                foreach (System.Data.DataRow r in DatabaseHelper.ExecuteQuery("SELECT code, ISNULL(NULLIF(" + nameCol + ", N''), aname) AS nm FROM nationalities ORDER BY nm").Rows)
                    _nats[ProvisionService.I(r["code"])] = ProvisionService.T(r["nm"]);
                _emps = ProvisionUi.Employees();
                _fares = ProvisionService.Fares();
                Fill();
                ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "تم التحميل" : "Loaded", true);
            }
            catch (System.Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
        }

        /// <summary>
        /// Shared by Fill and DoExport, so the grid and the workbook show the same text, with the
        /// two fares passed as raw decimals.
        /// </summary>
        object Val(ProvisionService.Fare f, string k) => k switch
        {
            "dest" => f.Destination,
            "nat" => NatName(f.Nationality),
            "emp" => EmpName(f.Emp),
            "adult" => f.Adult,
            "family" => f.Family,
            "from" => f.From?.ToString("yyyy-MM-dd") ?? "",
            "active" => f.Active ? "✓" : "—",
            "notes" => f.Notes,
            _ => null
        };

        System.Collections.Generic.IEnumerable<ProvisionService.Fare> Filtered()
        {
            // The query is matched against one joined string, so it can span fields: destination
            // "Dubai" and nationality "India" give "Dubai India …", which "ai in" matches.
            var q = (_txtSearch.Text ?? "").Trim();
            return q.Length == 0 ? _fares : _fares.Where(f =>
                (f.Destination + " " + NatName(f.Nationality) + " " + EmpName(f.Emp) + " " + f.Notes).Contains(q, System.StringComparison.OrdinalIgnoreCase));
        }

        void Fill()
        {
            // A fresh table replaces the old ItemsSource on each call.
            var t = ProvisionUi.Table(Cols);
            foreach (var f in Filtered()) ProvisionUi.AddRow(t, Cols, f.Code, k => Val(f, k));
            _dg.ItemsSource = t.DefaultView;
            // The first count is the filtered rows and the second counts all fares: 10 fares, 7
            // active, a search leaving 3 shows "Fares: 3 · Active: 7".
            _lblSummary.Text = ProvisionUi.Ar
                ? $"عدد الأسعار: {t.Rows.Count:N0} · الفعّالة: {_fares.Count(x => x.Active):N0}"
                : $"Fares: {t.Rows.Count:N0} · Active: {_fares.Count(x => x.Active):N0}";
        }

        // ============================== تنسيق النموذج ====================================================
        void Edit(ProvisionService.Fare? f)
        {
            // With no selection the Edit button also arrives here with null and opens a new-fare
            // dialog.
            bool isNew = f == null;
            // New fares default to taking effect from 1 January of the current year.
            f ??= new ProvisionService.Fare { From = new System.DateTime(System.DateTime.Today.Year, 1, 1) };

            var w = ProvisionUi.Dialog(this, isNew ? (ProvisionUi.Ar ? "سعر تذكرة جديد" : "New ticket fare") : (ProvisionUi.Ar ? "تعديل سعر التذكرة" : "Edit ticket fare"), 500);
            var panel = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(16) };

            var cbNat = new System.Windows.Controls.ComboBox { Height = 30, IsEditable = true, IsTextSearchEnabled = true };
            cbNat.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = ProvisionUi.Ar ? "— لا شيء —" : "— none —", Tag = 0 });
            foreach (var kv in _nats.OrderBy(x => x.Value))
                cbNat.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = kv.Value, Tag = kv.Key });
            // Picks the item whose Tag equals the fare's nationality, or the "none" item (Tag 0)
            // when no item matches.
            cbNat.SelectedItem = System.Linq.Enumerable.OfType<System.Windows.Controls.ComboBoxItem>(cbNat.Items).FirstOrDefault(i => (int)(i.Tag ?? 0) == f.Nationality) ?? cbNat.Items[0];

            var cbEmp = ProvisionUi.EmpCombo(_emps, f.Emp);
            var tDest = ProvisionUi.Text(f.Destination);
            var tAdult = ProvisionUi.Text(f.Adult.ToString("0.##", ProvisionUi.Inv));
            var tFam = ProvisionUi.Text(f.Family.ToString("0.##", ProvisionUi.Inv));
            var dFrom = ProvisionUi.Date(f.From);
            var chk = new System.Windows.Controls.CheckBox { Content = ProvisionUi.Ar ? "فعّال" : "Active", IsChecked = f.Active, Margin = new System.Windows.Thickness(0, 10, 0, 0) };
            var tNotes = ProvisionUi.Text(f.Notes);

            ProvisionUi.Field(panel, ProvisionUi.Ar ? "الجنسية" : "Nationality", cbNat);
            ProvisionUi.Field(panel, ProvisionUi.Ar ? "أو موظف بعينه (يغلب سعر الجنسية)" : "Or a specific employee (overrides the nationality fare)", cbEmp);
            ProvisionUi.Field(panel, ProvisionUi.Ar ? "الوجهة" : "Destination", tDest);
            ProvisionUi.Field(panel, ProvisionUi.Ar ? "سعر الفرد" : "Single fare", tAdult);
            ProvisionUi.Field(panel, ProvisionUi.Ar ? "سعر العائلة (اختياري)" : "Family fare (optional)", tFam);
            ProvisionUi.Field(panel, ProvisionUi.Ar ? "ساري من" : "Effective from", dFrom);
            panel.Children.Add(chk);
            ProvisionUi.Field(panel, ProvisionUi.Ar ? "ملاحظات" : "Notes", tNotes);

            var bar = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new System.Windows.Thickness(0, 14, 0, 0) };
            bar.Children.Add(ProvisionUi.Btn(ProvisionUi.Ar ? "💾 حفظ" : "💾 Save", "#16A34A", (_, _) =>
            {
                // Typed text that matches no item leaves SelectedItem null, which is read as
                // nationality 0.
                int natId = (cbNat.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag is int nt ? nt : 0;
                var emp = ProvisionUi.EmpOf(cbEmp, _emps);
                // Text that does not resolve to a known employee blocks the save instead of being
                // dropped without a word.
                if ((cbEmp.Text ?? "").Trim().Length > 0 && emp.Length == 0) { msgs.Show(ProvisionUi.Ar ? "الموظف غير موجود." : "Employee not found."); return; }
                // At least one target is needed, either a nationality or an employee.
                if (natId == 0 && emp.Length == 0) { msgs.Show(ProvisionUi.Ar ? "اختر الجنسية أو الموظف." : "Choose the nationality or the employee."); return; }
                var adult = ProvisionUi.Num(tAdult);
                var family = ProvisionUi.Num(tFam);
                // The single fare must parse and be above zero, and a null from Num also fails
                // this test.
                if (adult is not > 0) { msgs.Show(ProvisionUi.Ar ? "أدخل سعر الفرد." : "Enter the single fare."); return; }
                // The family fare may be left blank, but any text given must parse to zero or
                // more.
                if ((tFam.Text ?? "").Trim().Length > 0 && family is not >= 0) { msgs.Show(ProvisionUi.Ar ? "سعر العائلة غير صحيح." : "Invalid family fare."); return; }
                // An employee overrides the nationality, so picking both stores nationality 0 with
                // the employee code.
                f.Nationality = emp.Length > 0 ? 0 : natId;
                f.Emp = emp;
                f.Destination = (tDest.Text ?? "").Trim();
                // Safe to unwrap because the check above rejected a null single fare.
                f.Adult = adult!.Value;
                // A blank family fare is stored as 0.
                f.Family = family ?? 0m;
                f.From = dFrom.SelectedDate?.Date;
                f.Active = chk.IsChecked == true;
                f.Notes = (tNotes.Text ?? "").Trim();
                // The dialog closes only after SaveFare succeeds, and on an exception it stays
                // open with the message.
                try { ProvisionService.SaveFare(_sync, f); w.DialogResult = true; }
                catch (System.Exception ex) { msgs.Show(ex.Message); }
            }));
            bar.Children.Add(ProvisionUi.Btn(ProvisionUi.Ar ? "إلغاء" : "Cancel", "#94A3B8", (_, _) => w.DialogResult = false));
            panel.Children.Add(bar);

            w.Content = new System.Windows.Controls.ScrollViewer { Content = panel, VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto, MaxHeight = 720 };
            // Reload after saving so the grid reflects the stored record, including any code set
            // for a new fare.
            if (w.ShowDialog() == true) { LoadData(); ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "✓ تم الحفظ" : "✓ Saved", true); }
        }

        void Delete()
        {
            var f = Selected();
            // Nothing happens without a selected row beyond a status message.
            if (f == null) { ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "اختر سطراً" : "Select a line", false); return; }
            if (!msk_ask.Show(ProvisionUi.Ar ? "حذف سعر التذكرة المحدد؟" : "Delete the selected fare?")) return;
            // Reload only after the delete succeeds, and on failure the list keeps the row and
            // shows the error.
            try { ProvisionService.DeleteFare(_sync, f.Code); LoadData(); ProvisionUi.Status(_lblStatus, ProvisionUi.Ar ? "✓ تم الحذف" : "✓ Deleted", true); }
            catch (System.Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
        }

        void DoExport()
        {
            // Exports Filtered, so only the rows matching the current search go to the workbook,
            // using the same Val mapping as the grid.
            try { ProvisionUi.Export(this, "AirTicketFares.xlsx", ProvisionUi.Ar ? "أسعار تذاكر الطيران" : "Air Ticket Fares", new System.Collections.Generic.List<string>(), Cols, Filtered().Select(f => new System.Func<string, object>(k => Val(f, k))).ToList()); }
            catch (System.Exception ex) { ProvisionUi.Status(_lblStatus, ex.Message, false); }
        }

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            // Theme switching here changes only the root background colour.
            _root.Background = ProvisionUi.B(isDarkMode ? "#0F172A" : "#F1F5F9");
        }
    }
}
