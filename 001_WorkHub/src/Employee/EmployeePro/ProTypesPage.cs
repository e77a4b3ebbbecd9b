/*
 * Lists PRO transaction types in a read-only grid and opens a modal dialog to add or edit one type
 * together with its ordered stages. The constructor checks access and builds the toolbar, adding
 * the edit buttons only when the screen is editable. It then frames the page through ProUi.Frame
 * and loads the grid. Seeding, deleting and saving each reload the grid afterwards, so counts and
 * labels stay current. Each grid row carries the type code in a hidden _code column, which Sel
 * reads back to pick the type for editing or deletion, and every data read and write goes through
 * ProSchema, with write calls receiving the optional SyncService.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Employee.EmployeePro
{
    /// <summary>أنواع معاملات العلاقات الحكومية: مراحل كل نوع ومهلها ورسومه وقاعدة غرامة التأخير.</summary>
    public class ProTypesPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Every label on this page picks Arabic or English text from this flag at the moment it is
        /// read.
        /// </summary>
        private static bool Ar => ProUi.Ar;
        /// <summary>
        /// Null when no connection string is configured or the service cannot be built; it is still
        /// handed to ProSchema write calls as it is.
        /// </summary>
        private readonly SyncService? _sync;
        /// <summary>
        /// Single-selection, read-only grid whose columns starting with an underscore are hidden,
        /// which keeps _code out of view.
        /// </summary>
        private readonly DataGrid _dg = ProUi.Table();
        private readonly TextBlock _status = new TextBlock();
        /// <summary>
        /// Null when the access check in the constructor fails before Frame is reached; ApplyTheme
        /// checks for that.
        /// </summary>
        private readonly Grid? _root;
        /// <summary>
        /// Fixed at construction; it gates both the edit toolbar buttons and double-click editing.
        /// </summary>
        private readonly bool _canEdit;

        public ProTypesPage()
        {
            // Without access the page stays empty: _sync and _root remain null, no toolbar is
            // built and nothing is loaded.
            if (!PermissionGate.RequireAccess(this, "employees", true)) return;
            // A failure while building the service is swallowed, so _sync stays null instead of
            // blocking the page.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
            _canEdit = PermissionGate.CanEditScreen("employees", "ProTypesForm");
            var bar = new WrapPanel();
            if (_canEdit)
            {
                bar.Children.Add(ProUi.Btn(Ar ? "➕ نوع جديد" : "➕ New type", "#2563EB", (_, _) => Edit(null)));
                // Edit needs a selected row; with none, a prompt is shown instead of opening the
                // dialog.
                bar.Children.Add(ProUi.Btn(Ar ? "✏️ تعديل" : "✏️ Edit", "#0F766E", (_, _) => { if (Sel() is string c) Edit(c); else msgs.Show(Ar ? "اختر نوعاً." : "Select a type."); }));
                bar.Children.Add(ProUi.Btn(Ar ? "🗑️ حذف" : "🗑️ Delete", "#DC2626", (_, _) => Delete()));
                bar.Children.Add(ProUi.Btn(Ar ? "📥 الأنواع الافتراضية" : "📥 Default types", "#7C3AED", (_, _) => Seed()));
            }
            bar.Children.Add(ProUi.Btn(Ar ? "🔄 تحديث" : "🔄 Refresh", "#64748B", (_, _) => Load()));
            // Double-click opens the same dialog as the Edit button, but only on an editable
            // screen with a row selected.
            _dg.MouseDoubleClick += (_, _) => { if (_canEdit && Sel() is string c) Edit(c); };
            // Frame sets the page content and flow direction and returns the root grid that
            // ApplyTheme later colours.
            _root = ProUi.Frame(this, Ar ? "⚙️ أنواع المعاملات الحكومية" : "⚙️ PRO Transaction Types",
                Ar ? "كل نوع بمراحله ومهلها ورسومه وقاعدة غرامة التأخير. شاشة إعداد لا تفتح معاملة بنفسها." : "Each type with its stages, time limits, fees and delay-fine rule. A setup screen; it opens no transaction by itself.",
                "types", bar, _dg, _status);
            // Load and the theme run once here; later refreshes come from the toolbar and after
            // each change.
            Load();
            ApplyTheme(App.IsDarkMode);
        }

        private void Load()
        {
            try
            {
                // The grid is not bound to this table directly; a fresh view table with localized
                // headers is built from it on every load.
                var t = ProSchema.Types(false);
                var v = new DataTable();
                // _code is added first and holds the type code; the grid hides it because of the
                // leading underscore, but Sel reads it from the selected row.
                v.Columns.Add("_code");
                // Header text depends on the language, so the column order here must match the
                // value order in the Rows.Add call below.
                foreach (var h in Ar
                    ? new[] { "الترتيب", "النوع", "الفئة", "النطاق", "يُحدّث في ملف الموظف", "يُفتح قبل الانتهاء (يوم)", "الصلاحية (شهر)", "الرسوم", "الغرامة", "المراحل", "نشط" }
                    : new[] { "Order", "Type", "Category", "Scope", "Updates on employee file", "Open before expiry (days)", "Validity (months)", "Fee", "Fine", "Stages", "Active" })
                    v.Columns.Add(h);
                foreach (DataRow r in t.Rows)
                {
                    string code = ProSchema.T(r["code"]), basis = ProSchema.T(r["delay_basis"]);
                    // A fine is shown only for a Day or Month basis, e.g. rate 5 with basis Day
                    // renders as "5.00" followed by the Day label; any other basis shows the None
                    // label.
                    string fine = basis is "Day" or "Month" ? ProSchema.D(r["delay_rate"]).ToString("N2") + " " + ProSchema.Label(basis, Ar) : ProSchema.Label("None", Ar);
                    // The stage count comes from a separate Stages query for each type.
                    v.Rows.Add(code, ProSchema.I(r["sort_order"]), Name(r), ProSchema.Label(ProSchema.T(r["category"]), Ar), ProSchema.Label(ProSchema.T(r["scope"]), Ar),
                        ProSchema.Label(ProSchema.T(r["doc_field"]), Ar), ProSchema.I(r["auto_open_days"]), ProSchema.I(r["validity_months"]),
                        ProSchema.D(r["default_fee"]).ToString("N2"), fine, ProSchema.Stages(code).Rows.Count,
                        r["is_active"] == DBNull.Value || Data.DatabaseHelper.ToBool(r["is_active"]) ? "✓" : "");
                }
                _dg.ItemsSource = v.DefaultView;
                ProUi.Status(_status, Ar ? $"{t.Rows.Count} نوع" : $"{t.Rows.Count} type(s)", true);
            }
            catch (Exception ex) { ProUi.Status(_status, ex.Message, false); }
        }

        /// <summary>
        /// A blank name in the current language falls back to the Arabic name, e.g. an empty ename
        /// in English mode shows aname.
        /// </summary>
        private static string Name(DataRow r) => ProSchema.T(r[Ar ? "aname" : "ename"]) is { Length: > 0 } n ? n : ProSchema.T(r["aname"]);

        /// <summary>
        /// Returns the hidden _code of the selected row, or null when nothing is selected or the
        /// item is not a DataRowView.
        /// </summary>
        private string? Sel() => _dg.SelectedItem is DataRowView v ? v["_code"]?.ToString() : null;

        private void Seed()
        {
            try
            {
                // SeedDefaults returns how many types it added; the message reports that count and
                // asks for their fees and fines.
                int n = ProSchema.SeedDefaults(_sync);
                ProUi.Status(_status, Ar ? $"أُضيف {n} نوع افتراضي — أدخل رسومها وغراماتها" : $"{n} default type(s) added — enter their fees and fines", true);
                Load();
            }
            catch (Exception ex) { ProUi.Status(_status, ex.Message, false); }
        }

        private void Delete()
        {
            var code = Sel();
            if (code == null) { msgs.Show(Ar ? "اختر نوعاً." : "Select a type."); return; }
            // A type used by transactions is refused before the confirmation is asked, and the
            // user is pointed to deactivation instead.
            if (ProSchema.TypeInUse(code)) { msgs.Show(Ar ? "النوع مستخدم في معاملات فلا يُحذف؛ أوقفه بإلغاء «نشط»." : "The type is used by transactions and cannot be deleted; untick «Active» instead."); return; }
            if (!msk_ask.Show(Ar ? "حذف النوع ومراحله؟" : "Delete the type and its stages?")) return;
            // A failure from DeleteType lands in the status line; the grid is reloaded only after
            // a successful delete.
            try { ProSchema.DeleteType(_sync, code); Load(); }
            catch (Exception ex) { ProUi.Status(_status, ex.Message, false); }
        }

        // ----- نافذة النوع ومراحله -----
        private void Edit(string? code)
        {
            // A null code means a new type; when the code's row can no longer be found, the dialog
            // simply does not open.
            var row = code != null ? ProSchema.TypeRow(code) : null;
            if (code != null && row == null) return;
            // V and N read from the row, or give "" and "0" for a new type; N formats with
            // invariant culture so the save parser reads it back, e.g. 12.5 stays "12.5", not
            // "12,5".
            string V(string c) => row != null ? ProSchema.T(row[c]) : "";
            string N(string c) => row != null ? ProSchema.D(row[c]).ToString("0.##", CultureInfo.InvariantCulture) : "0";

            // The dialog takes the page's flow direction, so Arabic layouts run right to left.
            var w = new Window { Title = Ar ? "نوع معاملة" : "Transaction type", Width = 760, Height = 700, WindowStartupLocation = WindowStartupLocation.CenterOwner, FlowDirection = FlowDirection };
            // Setting the owner is best effort; if it fails, the dialog opens unowned.
            try { w.Owner = Window.GetWindow(this); } catch { }
            TextBox Box(string text) => new TextBox { Height = 30, VerticalContentAlignment = VerticalAlignment.Center, Text = text };
            var txtAr = Box(V("aname")); var txtEn = Box(V("ename"));
            // For a new type the combos preselect Other, Employee, Company, None and Expiry; a
            // value not in the list falls back to the first item (see ProUi.Combo).
            var cmbCat = ProUi.Combo(ProSchema.Categories, row != null ? V("category") : "Other");
            var cmbScope = ProUi.Combo(ProSchema.Scopes, row != null ? V("scope") : "Employee");
            var cmbDoc = ProUi.Combo(ProSchema.DocFields, V("doc_field"));
            var txtAuto = Box(row != null ? ProSchema.I(row["auto_open_days"]).ToString() : "0");
            var txtValid = Box(row != null ? ProSchema.I(row["validity_months"]).ToString() : "0");
            var txtFee = Box(N("default_fee"));
            var cmbFeeBearer = ProUi.Combo(ProSchema.Bearers, row != null ? V("fee_bearer") : "Company");
            var cmbBasis = ProUi.Combo(ProSchema.DelayBases, row != null ? V("delay_basis") : "None");
            var txtRate = Box(N("delay_rate")); var txtCap = Box(N("delay_cap"));
            var txtGrace = Box(row != null ? ProSchema.I(row["delay_grace_days"]).ToString() : "0");
            var cmbStart = ProUi.Combo(ProSchema.DelayStarts, row != null ? V("delay_start") : "Expiry");
            var cmbDelayBearer = ProUi.Combo(ProSchema.Bearers, row != null ? V("delay_bearer") : "Company");
            var txtSort = Box(row != null ? ProSchema.I(row["sort_order"]).ToString() : "0");
            var txtNotes = Box(V("notes"));
            // New types start active; for an existing type, a null is_active also counts as
            // active.
            var chkActive = new CheckBox { Content = Ar ? "نشط" : "Active", IsChecked = row == null || row["is_active"] == DBNull.Value || Data.DatabaseHelper.ToBool(row["is_active"]), Margin = new Thickness(0, 8, 0, 0) };

            // المراحل: جدول قابل للتحرير بالترتيب
            var stages = new DataTable();
            // Every stage column except file is untyped text, so the save step parses sla and cost
            // from what the user typed.
            foreach (var c in new[] { "ar", "en", "sla", "resp", "docs", "cost" }) stages.Columns.Add(c);
            // Typed as bool so the checkbox column binds to a real boolean.
            stages.Columns.Add("file", typeof(bool));
            if (code != null)
                foreach (DataRow s in ProSchema.Stages(code).Rows)
                    stages.Rows.Add(ProSchema.T(s["aname"]), ProSchema.T(s["ename"]), ProSchema.I(s["sla_days"]), ProSchema.T(s["responsible"]),
                        ProSchema.T(s["required_docs"]), ProSchema.D(s["default_cost"]).ToString("0.##", CultureInfo.InvariantCulture), Data.DatabaseHelper.ToBool(s["requires_attachment"]));
            // CanUserAddRows lets the user append stages in the blank last row; the table's row
            // order is the stage order handed to SaveType.
            var dgStages = new DataGrid { ItemsSource = stages.DefaultView, AutoGenerateColumns = false, CanUserAddRows = true, Height = 200, HeadersVisibility = DataGridHeadersVisibility.Column };
            foreach (var (col, h) in new[] { ("ar", Ar ? "المرحلة (عربي)" : "Stage (Arabic)"), ("en", Ar ? "المرحلة (إنجليزي)" : "Stage (English)"), ("sla", Ar ? "المهلة (يوم)" : "SLA (days)"),
                                             ("resp", Ar ? "المسؤول (PRO/HR/Employee)" : "Responsible (PRO/HR/Employee)"), ("docs", Ar ? "المستندات" : "Documents"), ("cost", Ar ? "التكلفة" : "Cost") })
                dgStages.Columns.Add(new DataGridTextColumn { Header = h, Binding = new System.Windows.Data.Binding(col) });
            dgStages.Columns.Add(new DataGridCheckBoxColumn { Header = Ar ? "مرفق مطلوب" : "File required", Binding = new System.Windows.Data.Binding("file") });

            // Three columns of label-and-control cells, filled in the order of the array below.
            var form = new System.Windows.Controls.Primitives.UniformGrid { Columns = 3 };
            foreach (var (lbl, ctl) in new (string, UIElement)[]
            {
                (Ar ? "الاسم بالعربي" : "Arabic name", txtAr), (Ar ? "الاسم بالإنجليزي" : "English name", txtEn), (Ar ? "الفئة" : "Category", cmbCat),
                (Ar ? "النطاق" : "Scope", cmbScope), (Ar ? "يُحدّث في ملف الموظف" : "Updates on employee file", cmbDoc), (Ar ? "يُفتح قبل الانتهاء (يوم)" : "Open before expiry (days)", txtAuto),
                (Ar ? "الصلاحية (شهر)" : "Validity (months)", txtValid), (Ar ? "الرسوم الافتراضية" : "Default fee", txtFee), (Ar ? "يتحمّل الرسوم" : "Fee paid by", cmbFeeBearer),
                (Ar ? "أساس الغرامة" : "Fine basis", cmbBasis), (Ar ? "قيمة الغرامة" : "Fine rate", txtRate), (Ar ? "أيام السماح" : "Grace days", txtGrace),
                (Ar ? "الحد الأقصى للغرامة" : "Fine cap", txtCap), (Ar ? "تُحسب الغرامة" : "Fine counted", cmbStart), (Ar ? "يتحمّل الغرامة" : "Fine paid by", cmbDelayBearer),
                (Ar ? "الترتيب" : "Order", txtSort), (Ar ? "ملاحظات" : "Notes", txtNotes)
            })
            {
                var cell = new StackPanel { Margin = new Thickness(0, 0, 8, 0) };
                ProUi.Field(cell, lbl, ctl);
                form.Children.Add(cell);
            }
            var sp = new StackPanel { Margin = new Thickness(16) };
            sp.Children.Add(form);
            sp.Children.Add(chkActive);
            sp.Children.Add(new TextBlock { Text = Ar ? "المراحل" : "Stages", FontWeight = FontWeights.Bold, Margin = new Thickness(0, 10, 0, 4) });
            sp.Children.Add(dgStages);
            var save = ProUi.Btn(Ar ? "💾 حفظ" : "💾 Save", "#16A34A", (_, _) =>
            {
                // Only one of the two names is required; when both are blank, the save stops with
                // a prompt.
                if ((txtAr.Text + txtEn.Text).Trim().Length == 0) { msgs.Show(Ar ? "أدخل اسم النوع." : "Enter the type name."); return; }
                // Non-numeric text becomes 0 and negatives are raised to 0, e.g. "-3" and "abc"
                // both give 0.
                int I(TextBox t) => int.TryParse(t.Text.Trim(), out var x) ? Math.Max(0, x) : 0;
                // Thousands commas are stripped before invariant parsing, so "1,250.50" reads as
                // 1250.50; a failed parse or a negative value gives 0.
                decimal D(TextBox t) => decimal.TryParse(t.Text.Trim().Replace(",", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out var x) ? Math.Max(0, x) : 0;
                // Code stays empty for a new type; each combo falls back to the same default the
                // dialog preselects.
                var edit = new ProSchema.TypeEdit
                {
                    Code = code ?? "", Ar = txtAr.Text.Trim(), En = txtEn.Text.Trim(), Cat = ProUi.Tag(cmbCat, "Other"), Scope = ProUi.Tag(cmbScope, "Employee"),
                    Doc = ProUi.Tag(cmbDoc), Auto = I(txtAuto), Validity = I(txtValid), Fee = D(txtFee), FeeBearer = ProUi.Tag(cmbFeeBearer, "Company"),
                    DelayBasis = ProUi.Tag(cmbBasis, "None"), Rate = D(txtRate), Grace = I(txtGrace), Cap = D(txtCap), DelayStart = ProUi.Tag(cmbStart, "Expiry"),
                    DelayBearer = ProUi.Tag(cmbDelayBearer, "Company"), Sort = I(txtSort), Notes = txtNotes.Text.Trim(), Active = chkActive.IsChecked == true
                };
                // Commits a row still being edited, so its values reach the DataTable before they
                // are read below.
                dgStages.CommitEdit(DataGridEditingUnit.Row, true);
                // Deleted rows are skipped; sla and cost become 0 on unreadable text, a
                // responsible not in Responsibles becomes PRO, and a blank file cell means no
                // attachment is required.
                var list = stages.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).Select(r => new ProSchema.StageEdit
                {
                    Ar = ProSchema.T(r["ar"]), En = ProSchema.T(r["en"]), Sla = int.TryParse(ProSchema.T(r["sla"]), out var sla) ? sla : 0,
                    Resp = ProSchema.Responsibles.Contains(ProSchema.T(r["resp"])) ? ProSchema.T(r["resp"]) : "PRO", Docs = ProSchema.T(r["docs"]),
                    Cost = decimal.TryParse(ProSchema.T(r["cost"]), NumberStyles.Number, CultureInfo.InvariantCulture, out var c) ? c : 0,
                    NeedFile = r["file"] != DBNull.Value && (bool)r["file"]
                }).ToList();
                // Setting DialogResult closes the dialog with true; on an error the dialog stays
                // open with the message and keeps the input.
                try { ProSchema.SaveType(_sync, edit, list); w.DialogResult = true; }
                catch (Exception ex) { msgs.Show(ex.Message); }
            });
            save.HorizontalAlignment = HorizontalAlignment.Right; save.Margin = new Thickness(0, 12, 0, 0);
            sp.Children.Add(save);
            w.Content = new ScrollViewer { Content = sp, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            // The grid reloads only after a successful save; cancelling leaves it as it was.
            if (w.ShowDialog() == true) { ProUi.Status(_status, Ar ? "✅ تم الحفظ" : "✅ Saved", true); Load(); }
        }

        /// <summary>
        /// _root is null when the access check failed in the constructor, and then nothing is
        /// themed.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) { if (_root != null) ProUi.Theme(_root, isDarkMode); }
    }
}
