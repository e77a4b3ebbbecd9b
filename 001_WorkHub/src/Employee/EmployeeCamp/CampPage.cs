/*
 * Shows one camp-and-housing section per page instance, chosen by the CampSection value that
 * opened it. The constructor looks up that section's form key and titles, passes the add-on gate
 * through Open, and prepares the camp schema. It then fills in the section's toolbar actions, its
 * Load delegate and, in some sections, a Summary delegate before Start is called. Each action
 * reads the selected row through Picked("code"), asks for input with an AddonForm and calls a
 * CampSchema method with _sync. The action then reports the message and success flag through Done.
 * Shared combo boxes and date pickers let the Load delegates read the current filters each time
 * they run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Work_Hub.Addons;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Employee.EmployeeCamp
{
    /// <summary>
    /// The position of each member is used as an index into Sections, so the two lists must keep
    /// the same order and the same count, currently ten.
    /// </summary>
    public enum CampSection { Camps, Rooms, Tickets, Exit, Sites, Transfer, Inspections, Compliance, Checklists, Damages }

    /// <summary>Camp & accommodation (add-on "camp"): one page, the section the menu opened, over CampSchema.</summary>
    public class CampPage : AddonPage
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Each entry holds the form key passed to Open and the Arabic and English page titles.
        /// </summary>
        private static readonly (string Form, string Ar, string En)[] Sections =
        {
            ("CampForm", "📊 ملخص الإشغال", "📊 Occupancy Summary"),
            ("CampRoomsForm", "🛏 الغرف والإشغال", "🛏 Rooms & Occupancy"),
            ("CampTicketsForm", "🔧 طلبات الصيانة", "🔧 Maintenance Requests"),
            ("CampExitForm", "🚪 إخلاء منتهى الخدمة", "🚪 End of Service — Vacating"),
            ("CampSitesForm", "🏢 المواقع", "🏢 Sites"),
            ("CampTransferForm", "🔁 النقل بين المواقع", "🔁 Transfers Between Sites"),
            ("CampInspectForm", "📋 التفتيش", "📋 Inspections"),
            ("CampComplianceForm", "🛡 التزام التفتيش", "🛡 Inspection Compliance"),
            ("CampChecklistForm", "☑ بنود التفتيش", "☑ Inspection Checklist"),
            ("CampDamagesForm", "➖ خصومات التلفيات", "➖ Damage Deductions"),
        };

        public CampPage(CampSection section)
        {
            // A section without a matching entry would throw here.
            var s = Sections[(int)section];
            // These help pairs are passed to Open with the page title; the language flag chooses
            // between the Arabic and the English set.
            var help = Ar
                ? new[] { ("السكن", "المواقع وغرفها وأسرّتها، وإسكان الموظفين ونقلهم وإخلاؤهم، مع تحديث موقع السكن فى ملف الموظف."),
                          ("الصيانة والتفتيش", "طلب الصيانة عالى الأولوية يحوّل الغرفة إلى الصيانة حتى يُغلق، وكل بند تفتيش غير مطابق يفتح طلب صيانة."),
                          ("التلفيات", "التلفيات على الموظف عند الإخلاء لا تُخصم من راتبه إلا بعد اعتماد الموارد البشرية.") }
                : new[] { ("Housing", "Sites, their rooms and beds, and housing, moving and vacating employees; the employee's housing location follows."),
                          ("Maintenance and inspection", "A high-priority maintenance ticket puts the room under maintenance until it is closed; every failed inspection item opens a ticket."),
                          ("Damages", "Damages charged to an employee at check-out are deducted only after HR approval.") };
            // If Open refuses, the constructor stops before the schema check, before any action is
            // added and before Start, so the page loads nothing.
            if (!Open(AddonGate.Keys.Camp, "camp", s.Form, Ar ? s.Ar : s.En, help)) return;
            CampSchema.EnsureLocal();
            // Placeholder controls let every Load closure capture something that is not null. Only
            // the sections that use a filter replace them with real ones.
            ComboBox pick = new ComboBox(), view = new ComboBox();
            DatePicker from = new DatePicker(), to = new DatePicker();
            if (section is CampSection.Transfer or CampSection.Inspections)
            {
                // The default range runs from thirty days ago to today. Each Load falls back to
                // today when a picker is cleared.
                from = Pick("من:", "From:", DateBox(DateTime.Today.AddDays(-30)));
                to = Pick("إلى:", "To:", DateBox(DateTime.Today));
            }

            switch (section)
            {
                case CampSection.Camps:
                    // The summary table gets two computed columns. For example, 12 beds with 9
                    // occupied gives free = 3 and pct = 75.0. A site with 0 beds gets 0 instead of
                    // a division by zero.
                    Load = () => Db(() =>
                    {
                        var dt = CampSchema.Summary();
                        var free = dt.Columns.Add("free", typeof(int)); var pct = dt.Columns.Add("pct", typeof(decimal));
                        foreach (DataRow r in dt.Rows)
                        {
                            int beds = CampSchema.I(r["beds"]), occ = CampSchema.I(r["occupied"]);
                            r[free] = beds - occ;
                            r[pct] = beds > 0 ? Math.Round(occ * 100m / beds, 1) : 0m;
                        }
                        Map(dt, "site_type", t => CampSchema.SiteTypeLabel(t, Ar));
                        // Only "0" or "False" shows as inactive. Any other text, empty included,
                        // shows as active.
                        Map(dt, "is_active", a => a is "0" or "False" ? (Ar ? "⛔ موقوف" : "⛔ Inactive") : (Ar ? "✅ فعّال" : "✅ Active"));
                        // The caption specs follow the pattern column|Arabic|English. Bare names
                        // such as code are passed without captions.
                        return Cap(dt, "code", "name|الموقع|Site", "site_type|النوع|Type", "project_code|المشروع|Project", "is_active|الحالة|Status", "rooms|الغرف|Rooms",
                            "beds|الأسرّة|Beds", "occupied|المشغول|Occupied", "free|الشاغر|Free", "pct|نسبة الإشغال %|Occupancy %", "open_tickets|طلبات مفتوحة|Open tickets");
                    });
                    // The totals are summed over all rows before the percentage is rounded. For
                    // example, 10 of 40 beds plus 6 of 8 beds gives 16 of 48, which is 33.3%, not
                    // the mean of the two site rates. The invariant culture keeps the decimal
                    // point as a dot.
                    Summary = dt =>
                    {
                        int beds = dt.Rows.Cast<DataRow>().Sum(r => CampSchema.I(r["beds"])), occ = dt.Rows.Cast<DataRow>().Sum(r => CampSchema.I(r["occupied"]));
                        string p = beds > 0 ? Math.Round(occ * 100m / beds, 1).ToString(Inv) : "0";
                        return Ar ? $"الأسرّة: {beds} · المشغول: {occ} · الشاغر: {beds - occ} · الإشغال: {p}% · المحسوبة فى الترخيص: {CampSchema.CountedBeds()}" : $"Beds: {beds} · occupied: {occ} · free: {beds - occ} · occupancy: {p}% · counted: {CampSchema.CountedBeds()}";
                    };
                    break;

                case CampSection.Sites:
                    Act("btnAdd", "➕ موقع جديد", "➕ New site", "#16A34A", () => EditSite(""));
                    // With no row picked the action returns a completed task and does nothing.
                    Act("btnEdit", "✏️ تعديل", "✏️ Edit", "#2563EB", () => Picked("code", out var c) ? EditSite(c) : Task.CompletedTask);
                    // SetDays takes the name of the site column and the column its current value
                    // is prefilled from; Compliance passes "days" instead.
                    Act("btnEditDays", "📅 دورية التفتيش", "📅 Inspection frequency", "#0D9488", () => SetDays("code", "inspection_days"));
                    Load = () => Db(() =>
                    {
                        // is_active is converted to text with null read as 1, so the label mapping
                        // below sees "1" or "0".
                        var dt = DatabaseHelper.ExecuteQuery($@"SELECT s.code, s.name, s.site_type, s.location, s.project_code, {EmpName("e", "s.manager_emp")} AS manager,
                                CONVERT(NVARCHAR(5), ISNULL(s.is_active,1)) AS is_active, s.inspection_days, s.notes
                            FROM camp_sites s LEFT JOIN employees e ON e.emp_code = s.manager_emp WHERE {CampSchema.NotDel("s.")} ORDER BY s.name");
                        Map(dt, "site_type", t => CampSchema.SiteTypeLabel(t, Ar));
                        Map(dt, "is_active", a => a is "0" or "False" ? (Ar ? "⛔ موقوف" : "⛔ Inactive") : (Ar ? "✅ فعّال" : "✅ Active"));
                        return Cap(dt, "code", "name|الموقع|Site", "site_type|النوع|Type", "location|العنوان|Location", "project_code|المشروع|Project", "manager|المسؤول|Manager",
                            "is_active|الحالة|Status", "inspection_days|دورية التفتيش (يوم)|Inspection every (days)", "notes|ملاحظات|Notes");
                    });
                    break;

                case CampSection.Rooms:
                    pick = Pick("الموقع:", "Site:", Choice(Sites()));
                    view = Pick("عرض:", "View:", Choice(Opts(new[] { "rooms", "occ" }, x => x == "rooms" ? (Ar ? "الغرف" : "Rooms") : (Ar ? "الساكنون" : "Occupants"))));
                    // Both local functions read the combo boxes when they are called, so every
                    // action uses the site and view selected at that moment.
                    bool Occ() => Convert.ToString(view.SelectedValue) == "occ";
                    string Site() => Convert.ToString(pick.SelectedValue) ?? "";
                    Act("btnAdd", "➕ غرفة", "➕ Room", "#16A34A", () => EditRoom(Site(), ""));
                    // Room editing works only in the rooms view, because in the occupants view the
                    // code column holds an allocation, as CheckOut shows.
                    Act("btnEdit", "✏️ تعديل الغرفة", "✏️ Edit room", "#2563EB", () => !Occ() && Picked("code", out var c) ? EditRoom(Site(), c) : Task.CompletedTask);
                    Act("btnAddBulk", "➕➕ غرف بالمدى", "➕➕ Rooms by range", "#0D9488", async () =>
                    {
                        var f = new AddonForm(Ar ? "إضافة غرف بالمدى" : "Add rooms by range", Ar).Text("block", Ar ? "المبنى/البلوك" : "Block").Text("floor", Ar ? "الدور" : "Floor")
                            .Text("from", Ar ? "من رقم" : "From number", "1").Text("to", Ar ? "إلى رقم" : "To number", "10").Text("beds", Ar ? "الأسرّة فى كل غرفة" : "Beds per room", "4")
                            .Pick("cat", Ar ? "الفئة" : "Category", Opts(CampSchema.Categories, c => CampSchema.CatLabel(c, Ar)), "Workers");
                        if (!f.Ask()) return;
                        // An empty err means success. The count n is then reported.
                        var (n, err) = CampSchema.AddRoomsBulk(_sync, Site(), f.S("block"), f.S("floor"), f.I("from"), f.I("to"), f.I("beds"), f.S("cat"), Ar);
                        await Done(err.Length > 0 ? err : (Ar ? $"✅ أُضيفت {n} غرفة" : $"✅ {n} rooms added"), err.Length == 0);
                    });
                    Act("btnAddAllocate", "🛏 إسكان موظف", "🛏 Allocate", "#7C3AED", async () =>
                    {
                        // A bed can be allocated only from the rooms view, with a room row picked.
                        if (Occ() || !Picked("code", out var room)) return;
                        var f = new AddonForm(Ar ? "إسكان موظف" : "Allocate a bed", Ar).Pick("emp", Ar ? "الموظف" : "Employee", Employees(), null, true)
                            .Text("bed", Ar ? "رقم السرير (فارغ = أول سرير شاغر)" : "Bed no. (empty = first free bed)").Date("date", Ar ? "تاريخ الدخول" : "Check-in", DateTime.Today)
                            .Text("notes", Ar ? "ملاحظات" : "Notes");
                        if (!f.Ask()) return;
                        // The bed number is passed as entered, and the field label promises the
                        // first free bed when it is left blank. A missing check-in date becomes
                        // today.
                        var (m, ok) = CampSchema.Allocate(_sync, f.S("emp"), room, f.I("bed"), f.D("date") ?? DateTime.Today, f.S("notes"), Ar); await Done(m, ok);
                    });
                    // Check-out is the reverse case: it needs the occupants view, where the picked
                    // code is the allocation passed to CheckOut.
                    Act("btnUpdateCheckout", "🚪 إخلاء", "🚪 Check out", "#B45309", () => Occ() && Picked("code", out var a) ? CheckOut(a) : Task.CompletedTask);
                    Load = () =>
                    {
                        // The filter values are read before Db is called, so the query delegate
                        // works on plain values captured when Load starts.
                        string site = Site(); bool occ = Occ();
                        return Db(() =>
                        {
                            if (occ)
                                return Cap(CampSchema.Occupants(site, Ar), "code", "block|البلوك|Block", "room_no|الغرفة|Room", "bed_no|السرير|Bed", "ee|الرقم|No.", "ename|الموظف|Employee",
                                    "check_in|تاريخ الدخول|Check-in", "emp_status|حالة الموظف|Employee status");
                            var dt = CampSchema.Rooms(site);
                            var free = dt.Columns.Add("free", typeof(int));
                            // The free beds for each room are its beds minus its occupied count.
                            foreach (DataRow r in dt.Rows) r[free] = CampSchema.I(r["beds"]) - CampSchema.I(r["occupied"]);
                            Map(dt, "category", c => CampSchema.CatLabel(c, Ar));
                            Map(dt, "status", x => CampSchema.RoomStatusLabel(x, Ar));
                            return Cap(dt, "code", "block|البلوك|Block", "room_no|الغرفة|Room", "floor_no|الدور|Floor", "beds|الأسرّة|Beds", "occupied|المشغول|Occupied",
                                "free|الشاغر|Free", "category|الفئة|Category", "status|الحالة|Status", "notes|ملاحظات|Notes");
                        });
                    };
                    break;

                case CampSection.Tickets:
                    // "open" is not a stored status. Load turns it into "anything but Closed", ""
                    // means no status filter, and "Closed" matches exactly.
                    pick = Pick("الحالة:", "Status:", Choice(Opts(new[] { "open", "", "Closed" }, x => x == "open" ? (Ar ? "المفتوحة" : "Open") : x == "" ? (Ar ? "الكل" : "All") : CampSchema.TicketStatusLabel(x, Ar))));
                    Act("btnAdd", "➕ طلب جديد", "➕ New ticket", "#16A34A", async () =>
                    {
                        var rooms = Rooms();
                        var f = new AddonForm(Ar ? "طلب صيانة / تفتيش / شكوى" : "Maintenance / inspection / complaint", Ar)
                            .Pick("site", Ar ? "الموقع" : "Site", Sites(), null).Pick("room", Ar ? "الغرفة (اختيارى)" : "Room (optional)", rooms, "")
                            .Pick("kind", Ar ? "النوع" : "Kind", Opts(CampSchema.TicketKinds, k => CampSchema.KindLabel(k, Ar)), "Maintenance")
                            .Pick("cat", Ar ? "التصنيف" : "Category", Opts(CampSchema.TicketCats, c => CampSchema.TicketCatLabel(c, Ar)), "Other")
                            .Pick("pri", Ar ? "الأولوية" : "Priority", Opts(new[] { "Normal", "High", "Low" }, Priority), "Normal")
                            .Date("date", Ar ? "التاريخ" : "Date", DateTime.Today).Text("desc", Ar ? "الوصف" : "Description", "", true);
                        if (!f.Ask()) return;
                        // When a real room is chosen, the site comes from that room's Code, which
                        // Rooms fills with site_code, and overrides the site pick. The "— None —"
                        // entry has an empty Id and leaves the picked site in place.
                        string room = f.S("room"), site = rooms.FirstOrDefault(r => Convert.ToString(r.Id) == room && room.Length > 0)?.Code?.ToString() ?? f.S("site");
                        var (m, ok) = CampSchema.AddTicket(_sync, site, room, f.S("kind"), f.S("cat"), f.S("desc"), f.S("pri"), f.D("date") ?? DateTime.Today, Ar); await Done(m, ok);
                    });
                    Act("btnUpdate", "✏️ تحديث الطلب", "✏️ Update ticket", "#2563EB", async () =>
                    {
                        if (!Picked("code", out var c)) return;
                        // The status default comes from status_code, because Load relabels the
                        // status column for display and only status_code keeps the raw value the
                        // options expect.
                        var f = new AddonForm(Ar ? "تحديث الطلب" : "Update ticket", Ar)
                            .Pick("st", Ar ? "الحالة" : "Status", Opts(new[] { "Open", "InProgress", "Closed" }, x => CampSchema.TicketStatusLabel(x, Ar)), V("status_code"))
                            .Text("cost", Ar ? "التكلفة" : "Cost", V("cost")).Text("res", Ar ? "النتيجة" : "Result", V("result")).Text("act", Ar ? "الإجراء المتخذ" : "Action taken", V("action_taken"), true);
                        if (!f.Ask()) return;
                        var (m, ok) = CampSchema.UpdateTicket(_sync, c, f.S("st"), f.N("cost"), f.S("res"), f.S("act"), Ar); await Done(m, ok);
                    });
                    Load = () =>
                    {
                        string st = Convert.ToString(pick.SelectedValue) ?? "";
                        return Db(() =>
                        {
                            // Closed tickets sort after all others, and each group is ordered
                            // newest first by reported_date.
                            var dt = DatabaseHelper.ExecuteQuery($@"SELECT t.code, t.reported_date, s.name AS site_name, r.room_no, t.kind, t.category, t.description, t.priority,
                                    t.status AS status_code, t.status, t.cost, t.result, t.action_taken, t.reported_by, t.closed_date
                                FROM camp_tickets t LEFT JOIN camp_sites s ON s.code = t.site_code LEFT JOIN camp_rooms r ON r.code = t.room_code
                                WHERE {CampSchema.NotDel("t.")}{(st == "open" ? " AND t.status <> 'Closed'" : st.Length > 0 ? " AND t.status = N'" + CampSchema.S(st) + "'" : "")}
                                ORDER BY CASE t.status WHEN 'Closed' THEN 1 ELSE 0 END, t.reported_date DESC");
                            Map(dt, "kind", k => CampSchema.KindLabel(k, Ar));
                            Map(dt, "category", k => CampSchema.TicketCatLabel(k, Ar));
                            Map(dt, "priority", Priority);
                            Map(dt, "status", k => CampSchema.TicketStatusLabel(k, Ar));
                            return Cap(dt, "code", "status_code", "reported_date|التاريخ|Date", "site_name|الموقع|Site", "room_no|الغرفة|Room", "kind|النوع|Kind", "category|التصنيف|Category",
                                "description|الوصف|Description", "priority|الأولوية|Priority", "status|الحالة|Status", "cost|التكلفة|Cost", "result|النتيجة|Result",
                                "action_taken|الإجراء|Action", "reported_by|بواسطة|Reported by", "closed_date|تاريخ الإغلاق|Closed");
                        });
                    };
                    break;

                case CampSection.Exit:
                    // The check-out here needs no view check, because every row in this section is
                    // an allocation.
                    Act("btnUpdateCheckout", "🚪 إخلاء", "🚪 Check out", "#B45309", () => Picked("code", out var a) ? CheckOut(a) : Task.CompletedTask);
                    Load = () => Db(() => Cap(CampSchema.EndedStillHoused(Ar), "code", "site_name|الموقع|Site", "room_no|الغرفة|Room", "bed_no|السرير|Bed", "ee|الرقم|No.",
                        "ename|الموظف|Employee", "emp_status|حالة الموظف|Employee status", "check_in|تاريخ الدخول|Check-in"));
                    break;

                case CampSection.Transfer:
                    Act("btnAdd", "🔁 نقل موظف", "🔁 Transfer", "#16A34A", async () =>
                    {
                        var f = new AddonForm(Ar ? "نقل موظف" : "Transfer an employee", Ar).Pick("emp", Ar ? "الموظف" : "Employee", Employees(), null, true)
                            .Pick("room", Ar ? "الغرفة الجديدة" : "New room", Rooms(), null).Text("bed", Ar ? "رقم السرير (فارغ = أول سرير شاغر)" : "Bed no. (empty = first free bed)")
                            .Date("date", Ar ? "تاريخ النقل" : "Transfer date", DateTime.Today).Text("reason", Ar ? "سبب النقل" : "Reason");
                        if (!f.Ask()) return;
                        var (m, ok) = CampSchema.Transfer(_sync, f.S("emp"), f.S("room"), f.I("bed"), f.D("date") ?? DateTime.Today, f.S("reason"), Ar); await Done(m, ok);
                    });
                    Load = () =>
                    {
                        DateTime a = from.SelectedDate ?? DateTime.Today, b = to.SelectedDate ?? DateTime.Today;
                        return Db(() => Cap(CampSchema.Transfers(a, b, Ar), "code", "check_in|التاريخ|Date", "ee|الرقم|No.", "ename|الموظف|Employee", "from_site|من موقع|From site",
                            "from_room|من غرفة|From room", "from_bed|من سرير|From bed", "to_site|إلى موقع|To site", "to_room|إلى غرفة|To room", "to_bed|إلى سرير|To bed",
                            "move_reason|السبب|Reason", "done_by|بواسطة|By"));
                    };
                    break;

                case CampSection.Inspections:
                    Act("btnAdd", "📋 تسجيل تفتيش", "📋 Record inspection", "#16A34A", RecordInspection);
                    Act("btnLines", "📄 بنود التفتيش", "📄 Inspection lines", "#475569", () =>
                    {
                        if (!Picked("code", out var c)) return;
                        var dt = CampSchema.InspectionLines(c);
                        // Lines with no ticket keep an empty status instead of a label.
                        Map(dt, "ticket_status", x => x.Length > 0 ? CampSchema.TicketStatusLabel(x, Ar) : "");
                        ShowTable(Ar ? "بنود التفتيش" : "Inspection lines", Cap(dt, "item_name|البند|Item", "result|النتيجة|Result", "remark|الملاحظة|Remark",
                            "ticket_code|طلب الصيانة|Ticket", "ticket_status|حالة الطلب|Ticket status"));
                    });
                    Load = () =>
                    {
                        DateTime a = from.SelectedDate ?? DateTime.Today, b = to.SelectedDate ?? DateTime.Today;
                        return Db(() =>
                        {
                            var dt = CampSchema.Inspections(a, b, "");
                            // Only "Pass" shows as passed; any other value, empty included, is
                            // labeled Fail.
                            Map(dt, "result", x => x == "Pass" ? (Ar ? "✅ مطابق" : "✅ Pass") : (Ar ? "❌ غير مطابق" : "❌ Fail"));
                            return Cap(dt, "code", "insp_date|التاريخ|Date", "site_name|الموقع|Site", "room_no|الغرفة|Room", "inspector|المفتش|Inspector", "total_items|البنود|Items",
                                "passed|مطابق|Passed", "failed|غير مطابق|Failed", "score|النسبة %|Score %", "result|النتيجة|Result", "open_tickets|طلبات مفتوحة|Open tickets", "notes|ملاحظات|Notes");
                        });
                    };
                    break;

                case CampSection.Compliance:
                    Act("btnEditDays", "📅 دورية التفتيش", "📅 Inspection frequency", "#0D9488", () => SetDays("code", "days"));
                    Load = () => Db(() =>
                    {
                        var dt = CampSchema.Compliance();
                        Map(dt, "state", x => CampSchema.ComplianceLabel(x, Ar));
                        return Cap(dt, "code", "name|الموقع|Site", "days|الدورية (يوم)|Every (days)", "last|آخر تفتيش|Last", "last_score|آخر نسبة %|Last score %", "last_result|آخر نتيجة|Last result",
                            "next|الموعد|Due", "left|الأيام المتبقية|Days left", "pct90|المطابقة 90 يوماً %|Pass rate 90 days %", "open|طلبات مفتوحة|Open tickets", "state|الحالة|State");
                    });
                    break;

                case CampSection.Checklists:
                    Act("btnAdd", "➕ بند جديد", "➕ New item", "#16A34A", () => EditItem(""));
                    Act("btnEdit", "✏️ تعديل", "✏️ Edit", "#2563EB", () => Picked("code", out var c) ? EditItem(c) : Task.CompletedTask);
                    // After seeding the default items the list reloads so they show at once.
                    Act("btnAddDefaults", "📋 البنود الافتراضية", "📋 Default items", "#0D9488", async () => { CampSchema.SeedItems(_sync); await Refresh(); });
                    Load = () => Db(() =>
                    {
                        var dt = CampSchema.Items(false);
                        Map(dt, "category", c => CampSchema.TicketCatLabel(c, Ar));
                        Map(dt, "is_active", a => a is "0" or "False" ? "" : "✓");
                        return Cap(dt, "code", "sort_order|الترتيب|Order", "name_ar|البند (عربى)|Item (Arabic)", "name_en|البند (إنجليزى)|Item (English)", "category|التصنيف|Category", "is_active|نشط|Active");
                    });
                    break;

                case CampSection.Damages:
                    pick = Pick("الحالة:", "Status:", Choice(Opts(new[] { "Pending", "Approved", "Rejected" }, x => CampSchema.DedLabel(x, Ar))));
                    Act("btnApprove", "✅ اعتماد الخصم", "✅ Approve", "#0D9488", async () =>
                    {
                        if (!Picked("code", out var c)) return;
                        var f = new AddonForm(Ar ? "اعتماد الخصم" : "Approve deduction", Ar).Pick("type", Ar ? "نوع الخصم" : "Deduction type", DeductionTypes(), null)
                            .Date("month", Ar ? "شهر الخصم" : "Deduction month", DateTime.Today);
                        if (!f.Ask()) return;
                        // If the picked value does not parse as an integer, type stays 0 and 0 is
                        // passed to ApproveDamage.
                        int.TryParse(f.S("type"), NumberStyles.Integer, Inv, out var type);
                        var (m, ok) = CampSchema.ApproveDamage(_sync, c, type, f.D("month") ?? DateTime.Today, Ar); await Done(m, ok);
                    });
                    Act("btnReject", "❌ رفض", "❌ Reject", "#DC2626", async () =>
                    {
                        // Rejecting asks for confirmation first; the prompt says the damage cost
                        // then stays with the company.
                        if (!Picked("code", out var c) || !Confirm("رفض الخصم؟ تصبح التلفيات على الشركة.", "Reject? The damage goes to the company.")) return;
                        var (m, ok) = CampSchema.RejectDamage(_sync, c, Ar); await Done(m, ok);
                    });
                    Act("btnApproveReverse", "↩️ إلغاء الاعتماد", "↩️ Reverse approval", "#B45309", async () =>
                    {
                        if (!Picked("code", out var c) || !Confirm("إلغاء اعتماد الخصم؟", "Reverse the approval?")) return;
                        var (m, ok) = CampSchema.ReverseDamage(_sync, c, Ar); await Done(m, ok);
                    });
                    Load = () =>
                    {
                        // Pending is used until a status is chosen.
                        string st = Convert.ToString(pick.SelectedValue) ?? "Pending";
                        return Db(() =>
                        {
                            var dt = CampSchema.Damages(st, Ar);
                            Map(dt, "ded_status", x => CampSchema.DedLabel(x, Ar));
                            // "0" or "False" shows No, any other text shows Yes, and an empty
                            // value stays blank.
                            Map(dt, "keys_returned", x => x is "0" or "False" ? (Ar ? "لا" : "No") : x.Length > 0 ? (Ar ? "نعم" : "Yes") : "");
                            return Cap(dt, "code", "check_out|تاريخ الإخلاء|Check-out", "ee|الرقم|No.", "ename|الموظف|Employee", "site_name|الموقع|Site", "room_no|الغرفة|Room",
                                "damage_desc|التلفيات|Damage", "damage_amount|المبلغ|Amount", "ded_status|الاعتماد|Approval", "ded_month|شهر الخصم|Month",
                                "deduction_code|رقم الخصم|Deduction no.", "keys_returned|المفاتيح سُلّمت|Keys returned");
                        });
                    };
                    // The total uses N2 in the current culture.
                    Summary = dt => (Ar ? "إجمالى المبالغ: " : "Total: ") + dt.Rows.Cast<DataRow>().Sum(r => CampSchema.D(r["damage_amount"])).ToString("N2");
                    break;
            }
            // Start runs only after the switch has set the actions, Load and Summary for the
            // section.
            Start();
        }

        /// <summary>
        /// Any value other than High or Low, empty included, is shown as Normal.
        /// </summary>
        private string Priority(string p) => p switch { "High" => Ar ? "🔴 عالية" : "🔴 High", "Low" => Ar ? "منخفضة" : "Low", _ => Ar ? "عادية" : "Normal" };

        private List<LookupOption> Sites() =>
            Lk($"SELECT code AS id, name AS nm FROM camp_sites WHERE {CampSchema.NotDel()} ORDER BY name");

        /// <summary>Rooms as "site — block room"; Code carries the room's site.</summary>
        private List<LookupOption> Rooms()
        {
            // The leading "— None —" entry with an empty Id is what makes the room optional in the
            // forms. If the query throws, the list keeps only this entry.
            var list = new List<LookupOption> { new LookupOption { Id = "", Name = Ar ? "— بدون —" : "— None —" } };
            try
            {
                // LTRIM removes the leading space when the block is empty. For example, block ""
                // and room "12" give "12", so the name reads "site — 12".
                foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"SELECT r.code, r.site_code, s.name + N' — ' + LTRIM(ISNULL(r.block,'') + N' ' + ISNULL(r.room_no,'')) AS nm
                        FROM camp_rooms r JOIN camp_sites s ON s.code = r.site_code WHERE {CampSchema.NotDel("r.")} AND {CampSchema.NotDel("s.")} ORDER BY s.name, r.block, r.room_no").Rows)
                    list.Add(new LookupOption { Id = CampSchema.T(r["code"]), Code = CampSchema.T(r["site_code"]), Name = CampSchema.T(r["nm"]) });
            }
            catch { }
            return list;
        }

        private async Task SetDays(string siteCol, string daysCol)
        {
            if (!Picked(siteCol, out var site)) return;
            // The current value of the picked row is the default; the label says 0 means no
            // schedule.
            var f = new AddonForm(Ar ? "دورية التفتيش" : "Inspection frequency", Ar).Text("days", Ar ? "كل كم يوماً (0 = بلا جدول)" : "Every how many days (0 = not scheduled)", V(daysCol));
            if (!f.Ask()) return;
            var (m, ok) = CampSchema.SetInspectionDays(_sync, site, f.I("days"), Ar); await Done(m, ok);
        }

        private async Task EditSite(string code)
        {
            DataRow? r = null;
            // An empty code means a new site. A code whose row no longer exists ends the method
            // without a form.
            if (code.Length > 0)
            {
                var t = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM camp_sites WHERE code = N'{CampSchema.S(code)}'");
                if (t.Rows.Count == 0) return;
                r = t.Rows[0];
            }
            string G(string c) => r == null ? "" : CampSchema.T(r[c]);
            // A new site starts as type Camp and active. An existing one is active unless its
            // stored flag is "0" or "False".
            var f = new AddonForm(Ar ? "بيانات الموقع" : "Site", Ar).Text("name", Ar ? "اسم الموقع" : "Site name", G("name"))
                .Pick("type", Ar ? "النوع" : "Type", Opts(CampSchema.SiteTypes, t => CampSchema.SiteTypeLabel(t, Ar)), r == null ? "Camp" : G("site_type"))
                .Text("loc", Ar ? "العنوان" : "Location", G("location")).Pick("prj", Ar ? "المشروع" : "Project", Projects(), G("project_code"), true)
                .Pick("mgr", Ar ? "المسؤول" : "Manager", Employees(), G("manager_emp"), true).Check("active", Ar ? "فعّال" : "Active", r == null || G("is_active") is not ("0" or "False"))
                .Text("notes", Ar ? "ملاحظات" : "Notes", G("notes"), true);
            if (!f.Ask()) return;
            var (saved, err) = CampSchema.SaveSite(_sync, code, f.S("name"), f.S("type"), f.S("loc"), f.S("prj"), f.S("mgr"), f.B("active"), f.S("notes"), Ar);
            // A non-empty saved value marks success. Otherwise err is shown as a failure.
            await Done(saved.Length > 0 ? (Ar ? "✅ حُفظ الموقع" : "✅ Site saved") : err, saved.Length > 0);
        }

        private async Task EditRoom(string site, string code)
        {
            DataRow? r = null;
            if (code.Length > 0)
            {
                var t = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM camp_rooms WHERE code = N'{CampSchema.S(code)}'");
                if (t.Rows.Count == 0) return;
                r = t.Rows[0];
            }
            string G(string c) => r == null ? "" : CampSchema.T(r[c]);
            // A new room takes its site from the page's site filter and starts with 4 beds,
            // category Workers and status Active.
            var f = new AddonForm(Ar ? "بيانات الغرفة" : "Room", Ar).Pick("site", Ar ? "الموقع" : "Site", Sites(), r == null ? site : G("site_code"))
                .Text("no", Ar ? "رقم الغرفة" : "Room number", G("room_no")).Text("block", Ar ? "المبنى/البلوك" : "Block", G("block")).Text("floor", Ar ? "الدور" : "Floor", G("floor_no"))
                .Text("beds", Ar ? "عدد الأسرّة" : "Beds", r == null ? "4" : G("beds"))
                .Pick("cat", Ar ? "الفئة" : "Category", Opts(CampSchema.Categories, c => CampSchema.CatLabel(c, Ar)), r == null ? "Workers" : G("category"))
                .Pick("st", Ar ? "الحالة" : "Status", Opts(CampSchema.RoomStatuses, x => CampSchema.RoomStatusLabel(x, Ar)), r == null ? "Active" : G("status"))
                .Text("notes", Ar ? "ملاحظات" : "Notes", G("notes"), true);
            if (!f.Ask()) return;
            var (saved, err) = CampSchema.SaveRoom(_sync, code, f.S("site"), f.S("no"), f.S("block"), f.S("floor"), f.I("beds"), f.S("cat"), f.S("st"), f.S("notes"), Ar);
            await Done(saved.Length > 0 ? (Ar ? "✅ حُفظت الغرفة" : "✅ Room saved") : err, saved.Length > 0);
        }

        private async Task EditItem(string code)
        {
            bool edit = code.Length > 0;
            // When editing, the values come from the selected grid row through V. The category is
            // read from the database by Cat, because the grid shows a relabeled category. Active
            // is read as "not empty", since Load maps it to "✓" or "".
            var f = new AddonForm(Ar ? "بند التفتيش" : "Inspection item", Ar).Text("ar", Ar ? "الاسم بالعربى" : "Arabic name", edit ? V("name_ar") : "")
                .Text("en", Ar ? "الاسم بالإنجليزى" : "English name", edit ? V("name_en") : "")
                .Pick("cat", Ar ? "التصنيف" : "Category", Opts(CampSchema.TicketCats, c => CampSchema.TicketCatLabel(c, Ar)), edit ? Cat(code) : "Other")
                .Text("sort", Ar ? "الترتيب" : "Order", edit ? V("sort_order") : "").Check("active", Ar ? "نشط" : "Active", !edit || V("is_active").Length > 0);
            if (!f.Ask()) return;
            var (saved, err) = CampSchema.SaveItem(_sync, code, f.S("ar"), f.S("en"), f.S("cat"), f.I("sort"), f.B("active"), Ar);
            await Done(saved.Length > 0 ? (Ar ? "✅ حُفظ البند" : "✅ Item saved") : err, saved.Length > 0);
        }

        /// <summary>
        /// Returns "" when the item is not found.
        /// </summary>
        private static string Cat(string code) =>
            DatabaseHelper.ExecuteScalar<string>($"SELECT TOP 1 ISNULL(category,'') FROM camp_inspection_items WHERE code = N'{CampSchema.S(code)}'") ?? "";

        private async Task CheckOut(string allocation)
        {
            // The defaults assume a normal exit: keys returned, room in Good condition and no
            // charge to the employee.
            var f = new AddonForm(Ar ? "إخلاء السرير" : "Check out", Ar).Date("date", Ar ? "تاريخ الإخلاء" : "Check-out date", DateTime.Today)
                .Check("keys", Ar ? "سُلّمت المفاتيح" : "Keys returned", true)
                .Pick("cond", Ar ? "حالة الغرفة" : "Room condition", Opts(CampSchema.Conditions, c => CampSchema.ConditionLabel(c, Ar)), "Good")
                .Text("desc", Ar ? "وصف التلفيات" : "Damage description").Text("amt", Ar ? "مبلغ التلفيات" : "Damage amount")
                .Check("charge", Ar ? "يتحمّل الموظف المبلغ (بعد اعتماد الموارد البشرية)" : "Charge the employee (after HR approval)", false)
                .Text("notes", Ar ? "ملاحظات" : "Notes");
            if (!f.Ask()) return;
            var (m, ok) = CampSchema.CheckOut(_sync, new CampSchema.Checkout
            {
                Allocation = allocation, Date = f.D("date") ?? DateTime.Today, KeysReturned = f.B("keys"), Condition = f.S("cond"), DamageDesc = f.S("desc"),
                DamageAmount = f.N("amt"), ChargeEmployee = f.B("charge"), Notes = f.S("notes")
            }, Ar);
            await Done(m, ok);
        }

        private async Task RecordInspection()
        {
            var items = CampSchema.Items(true);
            // When the item list comes back empty, the default items are seeded and the list is
            // read again before the form is built.
            if (items.Rows.Count == 0) { CampSchema.SeedItems(_sync); items = CampSchema.Items(true); }
            var f = new AddonForm(Ar ? "تسجيل تفتيش" : "Record an inspection", Ar).Pick("site", Ar ? "الموقع" : "Site", Sites(), null)
                .Pick("room", Ar ? "الغرفة (اختيارى)" : "Room (optional)", Rooms(), "").Date("date", Ar ? "التاريخ" : "Date", DateTime.Today)
                .Text("who", Ar ? "المفتش" : "Inspector").Text("notes", Ar ? "ملاحظات" : "Notes");
            var results = Opts(new[] { "Pass", "Fail", "NA" }, x => x == "Pass" ? (Ar ? "✅ مطابق" : "✅ Pass") : x == "Fail" ? (Ar ? "❌ غير مطابق" : "❌ Fail") : (Ar ? "— لا ينطبق" : "— N/A"));
            foreach (DataRow r in items.Rows)
            {
                string c = CampSchema.T(r["code"]), n = CampSchema.T(r[Ar ? "name_ar" : "name_en"]);
                // When an item has no name in the current language, the other language's name is
                // used.
                if (n.Length == 0) n = CampSchema.T(r[Ar ? "name_en" : "name_ar"]);
                // Each item adds a result pick keyed "r"+code, defaulting to Pass, and a remark
                // field keyed "m"+code. The lines below read the same keys.
                f.Pick("r" + c, n, results, "Pass").Text("m" + c, Ar ? "ملاحظة (إلزامية لغير المطابق)" : "Remark (required when failed)");
            }
            if (!f.Ask()) return;
            // The lines are built from the same items table as the form, so each result and remark
            // lines up with its item code.
            var lines = items.Rows.Cast<DataRow>().Select(r =>
            {
                string c = CampSchema.T(r["code"]);
                return new CampSchema.InspLine { Item = c, Name = CampSchema.T(r[Ar ? "name_ar" : "name_en"]), Category = CampSchema.T(r["category"]), Result = f.S("r" + c), Remark = f.S("m" + c) };
            }).ToList();
            var (m, ok) = CampSchema.RecordInspection(_sync, f.S("site"), f.S("room"), f.D("date") ?? DateTime.Today, f.S("who"), f.S("notes"), lines, Ar);
            await Done(m, ok);
        }
    }
}
