/*
 * Builds one of five IT screens chosen by a section index: the asset register, system access
 * grants, end-of-service recovery, new-joiner provisioning requests, and payroll readiness of
 * recent hires. The constructor clamps the index, opens the add-on page with a localized title and
 * help, ensures the schema exists, then registers filter pickers, action buttons and a Load
 * delegate for that section before calling Start. Button handlers gather input through AddonForm
 * dialogs, pass it with _sync to an ItAssetsSchema operation, and hand the returned message and
 * success flag to Done. Load delegates read the current filter each time they run, relabel coded
 * columns and attach captions.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Work_Hub.Addons;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Employee.EmployeeIt
{
    /// <summary>IT assets & access (add-on "it_assets"): 0 assets, 1 system access, 2 end-of-service recovery,
    /// 3 new-joiner provisioning, 4 payroll readiness — over ItAssetsSchema.</summary>
    public class ItAssetsPage : AddonPage
    {
        /// <summary>
        /// Each entry pairs a form key with Arabic and English titles, and its array index is the
        /// section number the constructor receives, so reordering entries changes which screen a
        /// given index opens.
        /// </summary>
        private static readonly (string Form, string Ar, string En)[] Sections =
        {
            ("ItAssetsForm", "💻 الأصول التقنية", "💻 IT Assets"),
            ("ItAccessForm", "🔑 صلاحيات الأنظمة", "🔑 System Access"),
            ("ItExitForm", "🚪 تسوية انتهاء الخدمة", "🚪 End-of-Service Recovery"),
            ("ItRequestsForm", "🧰 طلبات تجهيز الموظف الجديد", "🧰 New-Joiner Provisioning"),
            ("ItReadinessForm", "💰 جاهزية الرواتب للموظفين الجدد", "💰 Payroll Readiness"),
        };

        public ItAssetsPage(int section)
        {
            // Clamping sends an out-of-range index to the nearest end instead of failing on the
            // array lookup: -1 opens the asset register and 9 opens payroll readiness.
            section = Math.Clamp(section, 0, Sections.Length - 1);
            var s = Sections[section];
            // Help is a list of heading and text pairs in the current language; the same three
            // pairs are shown whichever section is opened.
            var help = Ar
                ? new[] { ("الأصول", "سجل الأجهزة والرخص: التسليم يضيفها إلى عهدة الموظف، والاستلام يغلق العهدة، وكل حركة تُسجَّل."),
                          ("الصلاحيات", "الحسابات على الأنظمة (البريد، النظام، VPN…) تُمنح وتُسحب بتاريخها ومن قام بها."),
                          ("انتهاء الخدمة والتجهيز", "الموظف المنتهية خدمته تُسترد أجهزته وتُسحب صلاحياته دفعة واحدة؛ والموظف الجديد تُنشأ له طلبات التجهيز من التعيين.") }
                : new[] { ("Assets", "The device and licence register: assigning adds it to the employee's custody, returning closes it, and every move is logged."),
                          ("Access", "Accounts on systems (email, WorkHub, VPN…) are granted and revoked with their date and who did it."),
                          ("Exit and provisioning", "A leaver's devices come back and accounts are revoked in one step; a new joiner's requests are raised from onboarding.") };
            // When Open returns false the constructor stops here, so no schema work, buttons, Load
            // delegate or Start call happen for that page.
            if (!Open(AddonGate.Keys.ItAssets, "itassets", s.Form, Ar ? s.Ar : s.En, help)) return;
            ItAssetsSchema.EnsureLocal();

            switch (section)
            {
                case 0:
                    // The option list starts with an empty string shown as All; the Load delegate
                    // reads an empty value as no status filter and any other value as a status
                    // code.
                    var st = Pick("الحالة:", "Status:", Choice(Opts(new[] { "" }.Concat(ItAssetsSchema.Statuses), x => x.Length == 0 ? (Ar ? "الكل" : "All") : ItAssetsSchema.StatusLabel(x, Ar))));
                    Act("btnAdd", "➕ أصل جديد", "➕ New asset", "#16A34A", () => EditAsset(""));
                    // Edit needs a selected row; with none the handler returns a completed task
                    // and does nothing, while Add calls EditAsset with "" to start a blank asset.
                    Act("btnEdit", "✏️ تعديل", "✏️ Edit", "#2563EB", () => Picked("code", out var c) ? EditAsset(c) : Task.CompletedTask);
                    Act("btnAddAssign", "👤 تسليم", "👤 Assign", "#7C3AED", async () =>
                    {
                        // Each row action first takes the selected row's code and returns before
                        // opening any dialog when nothing is selected.
                        if (!Picked("code", out var c)) return;
                        var f = new AddonForm(Ar ? "تسليم الأصل" : "Assign the asset", Ar).Pick("emp", Ar ? "الموظف" : "Employee", Employees(), null, true)
                            .Date("date", Ar ? "التاريخ" : "Date", DateTime.Today).Text("cond", Ar ? "الحالة" : "Condition").Text("notes", Ar ? "ملاحظات" : "Notes");
                        if (!f.Ask()) return;
                        // When the form's date comes back null, today's date is used; Assign
                        // returns a message and an ok flag, and both go to Done whether or not the
                        // assignment succeeded.
                        var (m, ok) = ItAssetsSchema.Assign(_sync, c, f.S("emp"), f.D("date") ?? DateTime.Today, f.S("cond"), f.S("notes"), Ar); await Done(m, ok);
                    });
                    Act("btnUpdateReturn", "📥 استلام", "📥 Return", "#0D9488", async () =>
                    {
                        if (!Picked("code", out var c)) return;
                        var f = new AddonForm(Ar ? "استلام الأصل" : "Return the asset", Ar).Date("date", Ar ? "التاريخ" : "Date", DateTime.Today)
                            .Text("cond", Ar ? "الحالة" : "Condition").Text("notes", Ar ? "ملاحظات" : "Notes");
                        if (!f.Ask()) return;
                        // Returning needs only the asset code plus date, condition and notes; no
                        // employee is chosen here, unlike Assign.
                        var (m, ok) = ItAssetsSchema.Return(_sync, c, f.D("date") ?? DateTime.Today, f.S("cond"), f.S("notes"), Ar); await Done(m, ok);
                    });
                    Act("btnUpdateState", "🔧 صيانة / استبعاد / فقد", "🔧 Repair / retire / lost", "#B45309", async () =>
                    {
                        if (!Picked("code", out var c)) return;
                        // Four fixed action codes are offered through ActionLabel with Repair
                        // preselected; the chosen code, not its displayed label, is what SetState
                        // receives.
                        var f = new AddonForm(Ar ? "تغيير حالة الأصل" : "Change the asset's status", Ar)
                            .Pick("act", Ar ? "الإجراء" : "Action", Opts(new[] { "Repair", "Repaired", "Retire", "Lost" }, a => ItAssetsSchema.ActionLabel(a, Ar)), "Repair")
                            .Text("notes", Ar ? "ملاحظات" : "Notes");
                        if (!f.Ask()) return;
                        var (m, ok) = ItAssetsSchema.SetState(_sync, c, f.S("act"), f.S("notes"), Ar); await Done(m, ok);
                    });
                    Act("btnHistory", "🕘 السجل", "🕘 History", "#475569", () =>
                    {
                        if (!Picked("code", out var c)) return;
                        var dt = ItAssetsSchema.History(c);
                        // Action codes in the history table are replaced by labels in the current
                        // language before captions are attached.
                        Map(dt, "action", a => ItAssetsSchema.ActionLabel(a, Ar));
                        ShowTable(Ar ? "حركات الأصل" : "Asset history", Cap(dt, "move_date|التاريخ|Date", "action|الحركة|Action", "emp_code|الموظف|Employee",
                            "condition|الحالة|Condition", "notes|ملاحظات|Notes", "done_by|بواسطة|By"));
                    });
                    Load = () =>
                    {
                        // The filter is read inside Load rather than once in the constructor, so
                        // every reload uses the picker's current selection; a null value becomes
                        // "" and means all statuses.
                        string status = Convert.ToString(st.SelectedValue) ?? "";
                        return Db(() =>
                        {
                            // holder is empty when assigned_to is null or blank and otherwise the
                            // name from EmpName; the LEFT JOIN keeps assets with no matching
                            // employee. The model column joins brand and model with a space and
                            // LTRIM drops the leading space, so a null brand with model X1 gives
                            // X1. The status condition is appended only when a status was chosen.
                            var dt = DatabaseHelper.ExecuteQuery($@"SELECT a.code, a.asset_type, a.name, LTRIM(ISNULL(a.brand,'') + ' ' + ISNULL(a.model,'')) AS model, a.serial_no, a.tag_no,
                                    a.status, CASE WHEN ISNULL(a.assigned_to,'') = '' THEN '' ELSE {EmpName("e", "a.assigned_to")} END AS holder, a.assigned_date, a.purchase_date, a.cost,
                                    a.warranty_end, a.license_seats, a.license_expiry, a.project_code
                                FROM it_assets a LEFT JOIN employees e ON e.emp_code = a.assigned_to
                                WHERE {ItAssetsSchema.NotDel("a.")}{(status.Length > 0 ? " AND a.status = N'" + ItAssetsSchema.S(status) + "'" : "")} ORDER BY a.asset_type, a.name");
                            // Type and status are relabelled after the query, so rows stay ordered
                            // by the stored type code and name, not by the displayed label.
                            Map(dt, "asset_type", t => ItAssetsSchema.TypeLabel(t, Ar));
                            Map(dt, "status", x => ItAssetsSchema.StatusLabel(x, Ar));
                            // The code column is listed without captions, unlike the rest, each
                            // written as column name, Arabic heading and English heading separated
                            // by bars.
                            return Cap(dt, "code", "asset_type|النوع|Type", "name|الأصل|Asset", "model|الماركة/الطراز|Brand/Model", "serial_no|الرقم التسلسلى|Serial no.",
                                "tag_no|رقم الملصق|Tag", "status|الحالة|Status", "holder|فى عهدة|Held by", "assigned_date|تاريخ التسليم|Assigned", "purchase_date|تاريخ الشراء|Purchased",
                                "cost|التكلفة|Cost", "warranty_end|نهاية الضمان|Warranty end", "license_seats|مقاعد الرخصة|Seats", "license_expiry|انتهاء الرخصة|Licence expiry",
                                "project_code|المشروع|Project");
                        });
                    };
                    // The summary ignores the table it receives and asks CountedAssets for its
                    // figure, so the count does not change with the status filter.
                    Summary = dt => (Ar ? "الأصول المحسوبة فى الترخيص (غير المستبعدة): " : "Assets counted (not retired): ") + ItAssetsSchema.CountedAssets();
                    break;

                case 1:
                    // Here the empty All entry comes last, after Active and Revoked; the empty
                    // value again means no status filter in Load.
                    var ast = Pick("الحالة:", "Status:", Choice(Opts(new[] { "Active", "Revoked", "" }, x => x == "Active" ? (Ar ? "النشطة" : "Active") : x == "Revoked" ? (Ar ? "المسحوبة" : "Revoked") : (Ar ? "الكل" : "All"))));
                    Act("btnAdd", "🔑 منح صلاحية", "🔑 Grant access", "#16A34A", async () =>
                    {
                        // Employee and system are picked from lists, with system names used as
                        // their own labels; account, level and notes are free text and a null date
                        // falls back to today.
                        var f = new AddonForm(Ar ? "منح صلاحية" : "Grant access", Ar).Pick("emp", Ar ? "الموظف" : "Employee", Employees(), null, true)
                            .Pick("sys", Ar ? "النظام" : "System", Opts(ItAssetsSchema.Systems, x => x), null, true).Text("acc", Ar ? "اسم الحساب" : "Account")
                            .Text("lvl", Ar ? "مستوى الصلاحية" : "Access level").Date("date", Ar ? "التاريخ" : "Date", DateTime.Today).Text("notes", Ar ? "ملاحظات" : "Notes");
                        if (!f.Ask()) return;
                        var (m, ok) = ItAssetsSchema.Grant(_sync, f.S("emp"), f.S("sys"), f.S("acc"), f.S("lvl"), f.D("date") ?? DateTime.Today, f.S("notes"), Ar); await Done(m, ok);
                    });
                    Act("btnDeleteRevoke", "⛔ سحب", "⛔ Revoke", "#DC2626", async () =>
                    {
                        // Revoke works on the selected access row's code, so one grant is revoked
                        // at a time rather than all of an employee's accesses.
                        if (!Picked("code", out var c)) return;
                        var f = new AddonForm(Ar ? "سحب الصلاحية" : "Revoke access", Ar).Date("date", Ar ? "التاريخ" : "Date", DateTime.Today).Text("notes", Ar ? "ملاحظات" : "Notes");
                        if (!f.Ask()) return;
                        var (m, ok) = ItAssetsSchema.Revoke(_sync, c, f.D("date") ?? DateTime.Today, f.S("notes"), Ar); await Done(m, ok);
                    });
                    Load = () =>
                    {
                        string status = Convert.ToString(ast.SelectedValue) ?? "";
                        return Db(() =>
                        {
                            // Grants are listed newest first by granted_date, and the LEFT JOIN
                            // keeps grants whose employee row is missing.
                            var dt = DatabaseHelper.ExecuteQuery($@"SELECT x.code, {EmpName("e", "x.emp_code")} AS emp, x.system_name, x.account_name, x.access_level, x.granted_date, x.granted_by,
                                    x.status, x.revoked_date, x.revoked_by, x.notes
                                FROM it_access x LEFT JOIN employees e ON e.emp_code = x.emp_code
                                WHERE {ItAssetsSchema.NotDel("x.")}{(status.Length > 0 ? " AND x.status = N'" + ItAssetsSchema.S(status) + "'" : "")} ORDER BY x.granted_date DESC");
                            // Any status other than Active is displayed as revoked, so only the
                            // exact value Active shows the active label.
                            Map(dt, "status", x => x == "Active" ? (Ar ? "✅ نشطة" : "✅ Active") : (Ar ? "⛔ مسحوبة" : "⛔ Revoked"));
                            return Cap(dt, "code", "emp|الموظف|Employee", "system_name|النظام|System", "account_name|الحساب|Account", "access_level|المستوى|Level",
                                "granted_date|تاريخ المنح|Granted", "granted_by|منحها|Granted by", "status|الحالة|Status", "revoked_date|تاريخ السحب|Revoked",
                                "revoked_by|سحبها|Revoked by", "notes|ملاحظات|Notes");
                        });
                    };
                    break;

                case 2:
                    Act("btnUpdateRecover", "📥 استرداد الكل", "📥 Recover all", "#B45309", async () =>
                    {
                        // The selected row's key here is emp_code, not an asset or access code;
                        // with no row picked Confirm is never shown, and answering no cancels
                        // before anything changes.
                        if (!Picked("emp_code", out var emp) || !Confirm("استلام كل أجهزة الموظف وسحب كل صلاحياته؟", "Return all the employee's devices and revoke all accesses?")) return;
                        // One ExitRecover call covers both the employee's devices and accesses,
                        // matching what the confirmation asks.
                        var (m, ok) = ItAssetsSchema.ExitRecover(_sync, emp, Ar); await Done(m, ok);
                    });
                    // Rows come from ExitPending with no filter picker, and emp_code is listed
                    // uncaptioned like the code columns in other sections.
                    Load = () => Db(() => Cap(ItAssetsSchema.ExitPending(Ar), "emp_code", "ee_no|الرقم|No.", "ename|الموظف|Employee", "emp_status|الحالة|Status",
                        "devices|الأجهزة|Devices", "accesses|الصلاحيات|Accesses"));
                    break;

                case 3:
                    var rst = Pick("الحالة:", "Status:", Choice(Opts(new[] { "Open", "Done", "Cancelled", "" }, x => x.Length == 0 ? (Ar ? "الكل" : "All") : ItAssetsSchema.ReqStatusLabel(x, Ar))));
                    Act("btnAddOnboarding", "⚙️ من التعيينات", "⚙️ From onboarding", "#0D9488", async () =>
                    {
                        // GenerateFromOnboarding returns how many requests it created; Done is
                        // called with true regardless, so zero is reported as 0 requests raised
                        // rather than as a failure.
                        int n = ItAssetsSchema.GenerateFromOnboarding(_sync);
                        await Done(Ar ? $"✅ أُنشئ {n} طلب" : $"✅ {n} requests raised", true);
                    });
                    Act("btnAdd", "➕ طلب", "➕ Request", "#16A34A", async () =>
                    {
                        var f = new AddonForm(Ar ? "طلب تجهيز" : "Provisioning request", Ar).Pick("emp", Ar ? "الموظف" : "Employee", Employees(), null, true)
                            .Pick("kind", Ar ? "النوع" : "Kind", Opts(new[] { "Device", "System" }, k => k == "Device" ? (Ar ? "جهاز" : "Device") : (Ar ? "حساب/صلاحية" : "Account/access")), "Device")
                            .Pick("item", Ar ? "البند (نوع الجهاز أو اسم النظام)" : "Item (device type or system name)",
                                Opts(ItAssetsSchema.Types, t => ItAssetsSchema.TypeLabel(t, Ar)).Concat(Opts(ItAssetsSchema.Systems, x => x)), null, true)
                            .Date("due", Ar ? "مطلوب بتاريخ" : "Due", DateTime.Today).Text("notes", Ar ? "ملاحظات" : "Notes");
                        if (!f.Ask()) return;
                        var (m, ok) = ItAssetsSchema.AddRequest(_sync, f.S("emp"), f.S("kind"), f.S("item"), f.D("due") ?? DateTime.Today, f.S("notes"), Ar); await Done(m, ok);
                    });
                    Act("btnUpdateFulfil", "✅ تنفيذ", "✅ Fulfil", "#7C3AED", async () =>
                    {
                        if (!Picked("code", out var c)) return;
                        (string, bool) res;
                        // The request's kind decides the dialog: Device requests pick a stock
                        // asset, anything else grants an account.
                        if (V("kind") == "Device")
                        {
                            var item = V("item");
                            // Only assets that are not deleted, have status InStock and whose
                            // asset_type equals the request's item are offered; with no such asset
                            // the pick list is empty.
                            var f = new AddonForm(Ar ? "تسليم جهاز" : "Assign a device", Ar)
                                .Pick("asset", Ar ? "الأصل من المخزن" : "In-stock asset", Lk($@"SELECT code AS id, name + N' — ' + ISNULL(serial_no,'') AS nm FROM it_assets
                                    WHERE {ItAssetsSchema.NotDel()} AND status = 'InStock' AND asset_type = N'{ItAssetsSchema.S(item)}' ORDER BY name"), null)
                                .Text("cond", Ar ? "الحالة" : "Condition");
                            if (!f.Ask()) return;
                            // Cancelling either dialog returns before Done, so res is only used
                            // after one of the two fulfil calls has set it.
                            res = ItAssetsSchema.FulfilDevice(_sync, c, f.S("asset"), f.S("cond"), Ar);
                        }
                        else
                        {
                            var f = new AddonForm(Ar ? "منح الحساب" : "Grant the account", Ar).Text("acc", Ar ? "اسم الحساب" : "Account").Text("lvl", Ar ? "مستوى الصلاحية" : "Access level");
                            if (!f.Ask()) return;
                            // Only account name and level are asked for; the request code carries
                            // which employee and system the access is for.
                            res = ItAssetsSchema.FulfilAccess(_sync, c, f.S("acc"), f.S("lvl"), Ar);
                        }
                        await Done(res.Item1, res.Item2);
                    });
                    Act("btnDeleteRequest", "✗ إلغاء الطلب", "✗ Cancel request", "#DC2626", async () =>
                    {
                        if (!Picked("code", out var c)) return;
                        var f = new AddonForm(Ar ? "إلغاء الطلب" : "Cancel the request", Ar).Text("why", Ar ? "السبب" : "Reason");
                        if (!f.Ask()) return;
                        // The reason text is passed to CancelRequest along with the selected
                        // request code.
                        var (m, ok) = ItAssetsSchema.CancelRequest(_sync, c, f.S("why"), Ar); await Done(m, ok);
                    });
                    Load = () =>
                    {
                        string status = Convert.ToString(rst.SelectedValue) ?? "";
                        return Db(() =>
                        {
                            // Requests does the status filtering, with an empty status meaning
                            // every request.
                            var dt = ItAssetsSchema.Requests(status, Ar);
                            var lbl = dt.Columns.Add("label");
                            // The label column is filled row by row from the raw kind and item
                            // values, which stay in the table uncaptioned next to it.
                            foreach (DataRow r in dt.Rows) r[lbl] = ItAssetsSchema.RequestLabel(ItAssetsSchema.T(r["kind"]), ItAssetsSchema.T(r["item"]), Ar);
                            // Status is relabelled after the labels are built, so RequestLabel
                            // sees stored kind and item values rather than display text.
                            Map(dt, "status", x => ItAssetsSchema.ReqStatusLabel(x, Ar));
                            return Cap(dt, "code", "kind", "item", "ee|الرقم|No.", "ename|الموظف|Employee", "label|البند|Item", "status|الحالة|Status", "due_date|مطلوب بتاريخ|Due",
                                "done_date|تاريخ التنفيذ|Done", "done_by|بواسطة|By", "ref_code|المرجع|Reference", "notes|ملاحظات|Notes");
                        });
                    };
                    break;

                case 4:
                    // The options are the strings 30, 60 and 90, each shown as itself.
                    var days = Pick("المعيّنون خلال (يوم):", "Hired within (days):", Choice(Opts(new[] { "30", "60", "90" }, x => x)));
                    Load = () =>
                    {
                        // The selected text is parsed as a day count, so 60 passes 60 to
                        // PayrollReadiness; a null selection falls back to 30.
                        int d = int.Parse(Convert.ToString(days.SelectedValue) ?? "30");
                        return Db(() => Cap(ItAssetsSchema.PayrollReadiness(d, Ar), "emp_code", "ee|الرقم|No.", "ename|الموظف|Employee", "hire_date|تاريخ التعيين|Hired",
                            "basic|الراتب الأساسى|Basic salary", "bank|البنك|Bank", "iban|IBAN|IBAN", "qid|رقم الهوية|ID number", "open_req|طلبات تجهيز مفتوحة|Open requests"));
                    };
                    break;
            }
            // Start runs once after the switch, when the chosen section's pickers, buttons and
            // Load delegate are all registered.
            Start();
        }

        /// <summary>
        /// Opens the asset form blank when code is "" or filled from the stored row otherwise, then
        /// writes every form field back into the Asset and saves it through ItAssetsSchema.Save.
        /// </summary>
        private async Task EditAsset(string code)
        {
            var a = new ItAssetsSchema.Asset();
            if (code.Length > 0)
            {
                var t = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM it_assets WHERE code = N'{ItAssetsSchema.S(code)}'");
                // A code with no matching row ends the edit with no dialog and no message.
                if (t.Rows.Count == 0) return;
                var r = t.Rows[0];
                // license_seats is read as a number and cast to int, dropping any fraction, so 2.7
                // stored seats load as 2.
                a = new ItAssetsSchema.Asset
                {
                    Code = code, Type = ItAssetsSchema.T(r["asset_type"]), Name = ItAssetsSchema.T(r["name"]), Brand = ItAssetsSchema.T(r["brand"]), Model = ItAssetsSchema.T(r["model"]),
                    Serial = ItAssetsSchema.T(r["serial_no"]), Tag = ItAssetsSchema.T(r["tag_no"]), Purchase = ItAssetsSchema.Dt(r["purchase_date"]), Cost = ItAssetsSchema.D(r["cost"]),
                    Supplier = ItAssetsSchema.T(r["supplier"]), Warranty = ItAssetsSchema.Dt(r["warranty_end"]), Seats = (int)ItAssetsSchema.D(r["license_seats"]),
                    LicenseExpiry = ItAssetsSchema.Dt(r["license_expiry"]), Project = ItAssetsSchema.T(r["project_code"]), Notes = ItAssetsSchema.T(r["notes"])
                };
            }
            var f = new AddonForm(Ar ? "بيانات الأصل" : "Asset", Ar)
                .Pick("type", Ar ? "النوع" : "Type", Opts(ItAssetsSchema.Types, t => ItAssetsSchema.TypeLabel(t, Ar)), a.Type)
                .Text("name", Ar ? "الاسم" : "Name", a.Name).Text("brand", Ar ? "الماركة" : "Brand", a.Brand).Text("model", Ar ? "الطراز" : "Model", a.Model)
                .Text("serial", Ar ? "الرقم التسلسلى" : "Serial number", a.Serial).Text("tag", Ar ? "رقم الملصق" : "Asset tag", a.Tag)
                .Date("purchase", Ar ? "تاريخ الشراء" : "Purchase date", a.Purchase).Text("cost", Ar ? "التكلفة" : "Cost", a.Cost > 0 ? a.Cost.ToString(System.Globalization.CultureInfo.InvariantCulture) : "")
                .Text("supplier", Ar ? "المورد" : "Supplier", a.Supplier).Date("warranty", Ar ? "نهاية الضمان" : "Warranty end", a.Warranty)
                .Text("seats", Ar ? "مقاعد الرخصة" : "Licence seats", a.Seats > 0 ? a.Seats.ToString() : "").Date("lic", Ar ? "انتهاء الرخصة" : "Licence expiry", a.LicenseExpiry)
                .Pick("prj", Ar ? "المشروع" : "Project", Projects(), a.Project, true).Text("notes", Ar ? "ملاحظات" : "Notes", a.Notes, true);
            if (!f.Ask()) return;
            // Every field, edited or not, is copied back from the form, while Code keeps the
            // loaded value, or "" for a new asset.
            a.Type = f.S("type"); a.Name = f.S("name"); a.Brand = f.S("brand"); a.Model = f.S("model"); a.Serial = f.S("serial"); a.Tag = f.S("tag");
            a.Purchase = f.D("purchase"); a.Cost = f.N("cost"); a.Supplier = f.S("supplier"); a.Warranty = f.D("warranty"); a.Seats = f.I("seats");
            a.LicenseExpiry = f.D("lic"); a.Project = f.S("prj"); a.Notes = f.S("notes");
            // Save returns the saved code and an error text; a non-empty code counts as success
            // and shows the saved message, otherwise the error text is shown as a failure.
            var (saved, err) = ItAssetsSchema.Save(_sync, a, Ar);
            await Done(saved.Length > 0 ? (Ar ? "✅ حُفظ الأصل" : "✅ Asset saved") : err, saved.Length > 0);
        }
    }
}
