/*
 * Builds the fleet and transport page for one of eleven sections chosen by the constructor's
 * FleetSection. These cover vehicles, the movement log, employee deductions, compliance alerts,
 * transport per project, cost, allocations, drivers, fuel efficiency, utilisation and the service
 * schedule. Each section sets up its own filters and action buttons, then a Load delegate that
 * reads from the database, directly or through FleetSchema. It relabels coded columns with Map and
 * names the columns with Cap, and some sections also set a Summary. The fields _section, _from,
 * _to and _pick are shared between the constructor's delegates and LogTable. Writes go through
 * FleetSchema with _sync and finish with Done; the forms are built by AddLog, EditVehicle and
 * EditDriver.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using Work_Hub.Addons;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Projects.Fleet
{
    /// <summary>
    /// The value order must match the Sections array, which the constructor indexes with
    /// (int)section.
    /// </summary>
    public enum FleetSection { Overview, MovementLog, Deductions, Alerts, Transport, Cost, Assignments, Drivers, Fuel, Utilization, ServiceWorkOrders }

    /// <summary>Fleet & transport (add-on "fleet"): one page, the section the menu opened, over FleetSchema.</summary>
    public class FleetPage : AddonPage
    {
        /// <summary>
        /// Invariant culture, so numbers are parsed and formatted the same way whatever the
        /// machine's regional settings.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// One entry per FleetSection in enum order: the form key for Open, then the Arabic and
        /// English titles. Adding a section means adding an entry here at the same position.
        /// </summary>
        private static readonly (string Form, string Ar, string En)[] Sections =
        {
            ("FleetForm", "🚚 المركبات", "🚚 Vehicles"),
            ("FleetLogForm", "📒 سجل الوقود والصيانة والمخالفات", "📒 Fuel, Maintenance & Fines Log"),
            ("FleetDeductionsForm", "➖ خصومات الموظفين", "➖ Employee Deductions"),
            ("FleetAlertsForm", "🛡 متابعة الالتزام", "🛡 Compliance"),
            ("FleetTransportForm", "🚌 النقل حسب المشروع", "🚌 Transport by Project"),
            ("FleetCostForm", "💰 تكلفة المركبات", "💰 Vehicle Cost"),
            ("FleetAssignForm", "🔑 تخصيص المركبات", "🔑 Vehicle Allocation"),
            ("FleetDriversForm", "👤 السائقون", "👤 Drivers"),
            ("FleetFuelForm", "⛽ استهلاك الوقود", "⛽ Fuel Consumption"),
            ("FleetUtilForm", "📈 استخدام المركبات", "📈 Vehicle Utilisation"),
            ("FleetServiceForm", "📅 جدول الصيانة", "📅 Service Schedule"),
        };

        /// <summary>
        /// Kept so LogTable can choose between the deductions column set and the general log column
        /// set.
        /// </summary>
        private readonly FleetSection _section;
        /// <summary>
        /// Starts as plain pickers with no date, so Period still works in sections that never call
        /// Pick; it then falls back to today.
        /// </summary>
        private DatePicker _from = new DatePicker(), _to = new DatePicker();
        /// <summary>
        /// Replaced by the section's own choice box in Deductions, Alerts and ServiceWorkOrders;
        /// the other sections do not read it.
        /// </summary>
        private ComboBox _pick = new ComboBox();

        public FleetPage(FleetSection section)
        {
            _section = section;
            var s = Sections[(int)section];
            var help = Ar
                ? new[] { ("الأسطول", "المركبات وسجل حركتها (وقود، صيانة، حوادث، مخالفات، فحص، رحلات) وتخصيصها للمشاريع والسائقين."),
                          ("الخصومات", "المبلغ الذى يتحمّله الموظف لا يُخصم من راتبه إلا بعد اعتماد الموارد البشرية، ويمكن إلغاء الاعتماد ما لم يصدر الراتب."),
                          ("التقارير", "التكلفة والاستهلاك والاستخدام تُحسب للفترة المختارة من/إلى.") }
                : new[] { ("Fleet", "Vehicles, their log (fuel, maintenance, accidents, fines, inspections, trips) and their allocation to projects and drivers."),
                          ("Deductions", "An amount an employee bears is deducted from salary only after HR approval, and the approval can be reversed until the salary is issued."),
                          ("Reports", "Cost, consumption and utilisation are worked out for the chosen from/to period.") };
            // On false the constructor returns at once. FleetSchema.EnsureLocal and everything
            // after it run only once Open has succeeded.
            if (!Open(AddonGate.Keys.Fleet, "fleet", s.Form, Ar ? s.Ar : s.En, help)) return;
            FleetSchema.EnsureLocal();

            // Only the period-based sections get From/To pickers. The period defaults to the first
            // day of the current month through today.
            if (section is FleetSection.MovementLog or FleetSection.Cost or FleetSection.Fuel or FleetSection.Utilization)
            {
                _from = Pick("من:", "From:", DateBox(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1)));
                _to = Pick("إلى:", "To:", DateBox(DateTime.Today));
            }
            DateTime From = default, To = default;
            // Period is called inside each Load, so every refresh reads the dates currently in the
            // pickers rather than the ones set when the page was built.
            void Period() { From = _from.SelectedDate ?? DateTime.Today; To = _to.SelectedDate ?? DateTime.Today; }

            switch (section)
            {
                case FleetSection.Overview:
                    Act("btnAdd", "➕ مركبة جديدة", "➕ New vehicle", "#16A34A", () => EditVehicle(""));
                    // The lambda is not async, so it returns a completed task when no row is
                    // selected.
                    Act("btnEdit", "✏️ تعديل", "✏️ Edit", "#2563EB", () => { if (Picked("code", out var c)) return EditVehicle(c); return System.Threading.Tasks.Task.CompletedTask; });
                    Load = () => Db(() =>
                    {
                        // Make and model are joined with a space, and LTRIM drops the leading
                        // space when make is empty. The employees join is LEFT, so vehicles with
                        // no driver still appear.
                        var dt = DatabaseHelper.ExecuteQuery($@"SELECT v.code, v.plate_no, v.vehicle_type, LTRIM(ISNULL(v.make,'') + ' ' + ISNULL(v.model,'')) AS make_model, v.model_year, v.capacity,
                                v.ownership, v.status, v.project_code, {EmpName("e", "v.driver_emp")} AS driver, v.odometer, v.registration_expiry, v.insurance_expiry, v.next_service_date
                            FROM fleet_vehicles v LEFT JOIN employees e ON e.emp_code = v.driver_emp WHERE {FleetSchema.NotDel("v.")} ORDER BY v.plate_no");
                        Map(dt, "vehicle_type", t => FleetSchema.TypeLabel(t, Ar));
                        Map(dt, "ownership", o => FleetSchema.OwnLabel(o, Ar));
                        Map(dt, "status", x => FleetSchema.StatusLabel(x, Ar));
                        return Cap(dt, "code", "plate_no|اللوحة|Plate", "vehicle_type|النوع|Type", "make_model|الصنع/الطراز|Make/Model", "model_year|السنة|Year",
                            "capacity|المقاعد|Seats", "ownership|الملكية|Ownership", "status|الحالة|Status", "project_code|المشروع|Project", "driver|السائق|Driver",
                            "odometer|العداد|Odometer", "registration_expiry|انتهاء الاستمارة|Registration expiry", "insurance_expiry|انتهاء التأمين|Insurance expiry",
                            "next_service_date|الصيانة القادمة|Next service");
                    });
                    // Shows the listed row count next to FleetSchema.CountedVehicles(), which is
                    // computed separately from the table.
                    Summary = dt => (Ar ? "المركبات: " : "Vehicles: ") + dt.Rows.Count + (Ar ? " · المحسوبة فى الترخيص: " : " · counted: ") + FleetSchema.CountedVehicles();
                    break;

                case FleetSection.MovementLog:
                    Act("btnAdd", "➕ حركة جديدة", "➕ New entry", "#16A34A", () => AddLog("", "Fuel"));
                    Act("btnDelete", "🗑 حذف", "🗑 Delete", "#DC2626", async () =>
                    {
                        if (!Picked("code", out var c) || !Confirm("حذف الحركة المختارة؟", "Delete the selected entry?")) return;
                        // DeleteLog returns a message and a success flag, and both are passed
                        // straight to Done.
                        var (m, ok) = FleetSchema.DeleteLog(_sync, c, Ar); await Done(m, ok);
                    });
                    // Dates are rendered by FleetSchema.DS. BETWEEN includes both ends, so the
                    // From and To days are both in the range.
                    Load = () => { Period(); return Db(() => LogTable($"l.log_date BETWEEN {FleetSchema.DS(From)} AND {FleetSchema.DS(To)}")); };
                    // Sums the raw amount column through FleetSchema.D and formats it with two
                    // decimals.
                    Summary = dt => (Ar ? "إجمالى المبالغ: " : "Total amount: ") + dt.Rows.Cast<DataRow>().Sum(r => FleetSchema.D(r["amount"])).ToString("N2");
                    break;

                case FleetSection.Deductions:
                    // The empty option stands for All and is labelled separately; the other three
                    // are labelled by FleetSchema.DedLabel.
                    _pick = Pick("الحالة:", "Status:", Choice(Opts(new[] { "Pending", "Approved", "Rejected", "" }, x => x.Length == 0 ? (Ar ? "الكل" : "All") : FleetSchema.DedLabel(x, Ar))));
                    Act("btnApprove", "✅ اعتماد الخصم", "✅ Approve", "#0D9488", async () =>
                    {
                        if (!Picked("code", out var c)) return;
                        var f = new AddonForm(Ar ? "اعتماد الخصم" : "Approve deduction", Ar)
                            .Pick("type", Ar ? "نوع الخصم" : "Deduction type", DeductionTypes(), null)
                            .Date("month", Ar ? "شهر الخصم" : "Deduction month", DateTime.Today).Text("note", Ar ? "ملاحظة" : "Note");
                        if (!f.Ask()) return;
                        // The type comes back from the form as text. If it does not parse,
                        // TryParse leaves type at 0, and that 0 is what ApproveDeduction receives.
                        int.TryParse(f.S("type"), NumberStyles.Integer, Inv, out var type);
                        // A cleared month date falls back to today.
                        var (m, ok) = FleetSchema.ApproveDeduction(_sync, c, type, f.D("month") ?? DateTime.Today, f.S("note"), Ar); await Done(m, ok);
                    });
                    Act("btnReject", "❌ رفض", "❌ Reject", "#DC2626", async () =>
                    {
                        if (!Picked("code", out var c)) return;
                        var f = new AddonForm(Ar ? "رفض الخصم" : "Reject deduction", Ar).Text("note", Ar ? "السبب" : "Reason");
                        if (!f.Ask()) return;
                        var (m, ok) = FleetSchema.RejectDeduction(_sync, c, f.S("note"), Ar); await Done(m, ok);
                    });
                    Act("btnApproveReverse", "↩️ إلغاء الاعتماد", "↩️ Reverse approval", "#B45309", async () =>
                    {
                        if (!Picked("code", out var c) || !Confirm("إلغاء اعتماد الخصم؟", "Reverse the approval?")) return;
                        var (m, ok) = FleetSchema.ReverseDeduction(_sync, c, Ar); await Done(m, ok);
                    });
                    Load = () =>
                    {
                        var st = Convert.ToString(_pick.SelectedValue) ?? "";
                        // A chosen status filters on that exact ded_status, escaped by
                        // FleetSchema.S. All keeps every log whose ded_status is not empty, so
                        // logs with no deduction status never appear here.
                        return Db(() => LogTable(st.Length > 0 ? $"l.ded_status = N'{FleetSchema.S(st)}'" : "ISNULL(l.ded_status,'') <> ''"));
                    };
                    break;

                case FleetSection.Alerts:
                    // The options are all numeric strings, so the int.Parse in Load succeeds; "30"
                    // is the fallback when nothing is selected.
                    _pick = Pick("خلال (يوم):", "Within (days):", Choice(Opts(new[] { "7", "30", "60", "90" }, x => x), 1));
                    Load = () =>
                    {
                        int days = int.Parse(Convert.ToString(_pick.SelectedValue) ?? "30", Inv);
                        // FleetSchema.Alerts produces both the rows and the alert text for the
                        // chosen window in days.
                        return Db(() => Cap(FleetSchema.Alerts(days, Ar), "code", "plate|اللوحة|Plate", "type|النوع|Type", "alert|التنبيه|Alert", "due|التاريخ|Due", "days|الأيام المتبقية|Days left"));
                    };
                    break;

                case FleetSection.Transport:
                    Load = () => Db(() => Cap(FleetSchema.TransportByProject(Ar), "code|المشروع|Project", "pname|الاسم|Name", "vehicles|المركبات|Vehicles", "seats|المقاعد|Seats", "workers|العمال|Workers"));
                    break;

                case FleetSection.Cost:
                    Load = () =>
                    {
                        Period();
                        return Db(() =>
                        {
                            var dt = FleetSchema.CostByVehicle(From, To);
                            // The running-cost column is computed on the client. Example: fuel
                            // 120.50, maint 300 and co_fines 0 give 420.50. Monthly rent and
                            // amounts borne by employees are not included.
                            var tot = dt.Columns.Add("total", typeof(decimal));
                            foreach (DataRow r in dt.Rows) r[tot] = FleetSchema.D(r["fuel"]) + FleetSchema.D(r["maint"]) + FleetSchema.D(r["co_fines"]);
                            Map(dt, "vehicle_type", t => FleetSchema.TypeLabel(t, Ar));
                            return Cap(dt, "code", "plate_no|اللوحة|Plate", "vehicle_type|النوع|Type", "project_code|المشروع|Project", "rent|الإيجار الشهرى|Monthly rent",
                                "fuel|الوقود|Fuel", "liters|اللترات|Litres", "maint|الصيانة|Maintenance", "co_fines|حوادث ومخالفات على الشركة|Company accidents/fines",
                                "total|تكلفة التشغيل|Running cost", "emp_amt|على الموظفين|Borne by employees");
                        });
                    };
                    // The summary totals running cost and monthly rent as two separate sums, so
                    // rent is never added into running cost.
                    Summary = dt => (Ar ? "تكلفة التشغيل: " : "Running cost: ") + dt.Rows.Cast<DataRow>().Sum(r => FleetSchema.D(r["total"])).ToString("N2")
                                  + (Ar ? " · الإيجارات الشهرية: " : " · monthly rents: ") + dt.Rows.Cast<DataRow>().Sum(r => FleetSchema.D(r["rent"])).ToString("N2");
                    break;

                case FleetSection.Assignments:
                    Act("btnAdd", "🔑 تخصيص مركبة", "🔑 Allocate", "#16A34A", async () =>
                    {
                        // The vehicle list starts on the selected row's vehicle_code when there is
                        // one. Project and driver are the optional picks.
                        var f = new AddonForm(Ar ? "تخصيص مركبة" : "Allocate a vehicle", Ar)
                            .Pick("veh", Ar ? "المركبة" : "Vehicle", Vehicles(), V("vehicle_code")).Pick("prj", Ar ? "المشروع" : "Project", Projects(), null, true)
                            .Pick("drv", Ar ? "السائق" : "Driver", Employees(), null, true).Date("date", Ar ? "التاريخ" : "Date", DateTime.Today)
                            .Text("odo", Ar ? "العداد" : "Odometer").Text("cond", Ar ? "الحالة عند التسليم" : "Condition at hand-over").Text("purpose", Ar ? "الغرض" : "Purpose");
                        if (!f.Ask()) return;
                        var (m, ok) = FleetSchema.Allocate(_sync, new FleetSchema.Allocation { Vehicle = f.S("veh"), Project = f.S("prj"), Driver = f.S("drv"),
                            Date = f.D("date") ?? DateTime.Today, Odometer = f.I("odo"), Condition = f.S("cond"), Purpose = f.S("purpose") }, Ar);
                        await Done(m, ok);
                    });
                    Act("btnUpdateEnd", "🏁 إنهاء التخصيص", "🏁 End allocation", "#B45309", async () =>
                    {
                        // Ends the allocation by vehicle code, taken from the selected row's
                        // vehicle_code, and not by the allocation's own code.
                        if (!Picked("vehicle_code", out var veh)) return;
                        var f = new AddonForm(Ar ? "استلام المركبة" : "Vehicle return", Ar).Date("date", Ar ? "تاريخ الاستلام" : "Return date", DateTime.Today)
                            .Text("odo", Ar ? "العداد" : "Odometer").Text("cond", Ar ? "الحالة عند الاستلام" : "Condition at return");
                        if (!f.Ask()) return;
                        var (m, ok) = FleetSchema.EndAllocation(_sync, veh, f.D("date") ?? DateTime.Today, f.I("odo"), f.S("cond"), Ar); await Done(m, ok);
                    });
                    Load = () => Db(() =>
                    {
                        // Active allocations are listed first, and within each group the newest
                        // from_date comes first.
                        var dt = DatabaseHelper.ExecuteQuery($@"SELECT a.code, a.vehicle_code, v.plate_no, a.project_code, {EmpName("e", "a.driver_emp")} AS driver, a.from_date, a.to_date,
                                a.odo_out, a.odo_in, a.cond_out, a.cond_in, a.purpose, a.status, a.done_by
                            FROM fleet_assignments a LEFT JOIN fleet_vehicles v ON v.code = a.vehicle_code LEFT JOIN employees e ON e.emp_code = a.driver_emp
                            WHERE {FleetSchema.NotDel("a.")} ORDER BY CASE a.status WHEN 'Active' THEN 0 ELSE 1 END, a.from_date DESC");
                        // Any status other than "Active" is shown as closed.
                        Map(dt, "status", x => x == "Active" ? (Ar ? "✅ قائم" : "✅ Active") : (Ar ? "منتهٍ" : "Closed"));
                        return Cap(dt, "code", "vehicle_code", "plate_no|اللوحة|Plate", "project_code|المشروع|Project", "driver|السائق|Driver", "from_date|من|From", "to_date|إلى|To",
                            "odo_out|عداد التسليم|Odometer out", "odo_in|عداد الاستلام|Odometer in", "cond_out|الحالة عند التسليم|Condition out", "cond_in|الحالة عند الاستلام|Condition in",
                            "purpose|الغرض|Purpose", "status|الحالة|Status", "done_by|بواسطة|By");
                    });
                    break;

                case FleetSection.Drivers:
                    Act("btnAdd", "➕ سائق جديد", "➕ New driver", "#16A34A", () => EditDriver(""));
                    Act("btnEdit", "✏️ تعديل", "✏️ Edit", "#2563EB", () => { if (Picked("code", out var c)) return EditDriver(c); return System.Threading.Tasks.Task.CompletedTask; });
                    Act("btnDelete", "🗑 حذف", "🗑 Delete", "#DC2626", async () =>
                    {
                        if (!Picked("code", out var c) || !Confirm("حذف السائق من السجل؟", "Remove the driver?")) return;
                        var (m, ok) = FleetSchema.DeleteDriver(_sync, c, Ar); await Done(m, ok);
                    });
                    Load = () => Db(() =>
                    {
                        var dt = DatabaseHelper.ExecuteQuery($@"SELECT d.code, d.emp_code, {EmpName("e", "d.emp_code")} AS emp, d.license_no, d.license_class, d.license_expiry, d.status, d.notes
                            FROM fleet_drivers d LEFT JOIN employees e ON e.emp_code = d.emp_code WHERE {FleetSchema.NotDel("d.")} ORDER BY d.license_expiry");
                        // The current vehicle is looked up one row at a time with
                        // FleetSchema.ActiveVehicleOf, keyed by the driver's emp_code.
                        var veh = dt.Columns.Add("vehicle");
                        foreach (DataRow r in dt.Rows) r[veh] = FleetSchema.ActiveVehicleOf(FleetSchema.T(r["emp_code"]));
                        Map(dt, "status", x => FleetSchema.DriverStatusLabel(x, Ar));
                        return Cap(dt, "code", "emp|الموظف|Employee", "license_no|رقم الرخصة|Licence no.", "license_class|الفئة|Class", "license_expiry|انتهاء الرخصة|Licence expiry",
                            "status|الحالة|Status", "vehicle|المركبة الحالية|Current vehicle", "notes|ملاحظات|Notes");
                    });
                    break;

                case FleetSection.Fuel:
                    Load = () =>
                    {
                        Period();
                        return Db(() =>
                        {
                            // 15m is the deviation threshold in percent. The summary text below
                            // repeats the same 15, so both must change together.
                            var dt = FleetSchema.FuelEfficiency(From, To, 15m);
                            // Only a flag of "1" shows the warning sign; the Summary then counts
                            // the non-empty flags.
                            Map(dt, "flag", x => x == "1" ? "⚠" : "");
                            return Cap(dt, "code", "plate|اللوحة|Plate", "date|التاريخ|Date", "emp|الموظف|Employee", "odometer|العداد|Odometer", "liters|اللترات|Litres",
                                "amount|المبلغ|Amount", "km|المسافة (كم)|Distance (km)", "kmpl|كم/لتر|km/l", "avg|متوسط المركبة|Vehicle average", "dev|الانحراف %|Deviation %", "flag|تنبيه|Flag");
                        });
                    };
                    Summary = dt => (Ar ? "قراءات أقل من متوسط المركبة بأكثر من 15%: " : "Readings more than 15% below the vehicle's average: ") + dt.Rows.Cast<DataRow>().Count(r => FleetSchema.T(r["flag"]).Length > 0);
                    break;

                case FleetSection.Utilization:
                    Load = () =>
                    {
                        Period();
                        return Db(() =>
                        {
                            var dt = FleetSchema.Utilization(From, To);
                            Map(dt, "type", t => FleetSchema.TypeLabel(t, Ar));
                            return Cap(dt, "code", "plate|اللوحة|Plate", "type|النوع|Type", "project|المشروع|Project", "days|أيام الفترة|Days", "assigned|أيام التخصيص|Allocated days",
                                "idle|أيام التوقف|Idle days", "pct|نسبة الاستخدام %|Utilisation %", "km|المسافة (كم)|Distance (km)", "trips|الرحلات|Trips");
                        });
                    };
                    // An empty table gives an empty summary, because Average throws on an empty
                    // sequence. Example: pct values 80 and 65 give an average of 72.5, shown as
                    // "72.5%".
                    Summary = dt => dt.Rows.Count == 0 ? "" : (Ar ? "متوسط الاستخدام: " : "Average utilisation: ")
                        + Math.Round(dt.Rows.Cast<DataRow>().Average(r => FleetSchema.D(r["pct"])), 1).ToString(Inv) + "%";
                    break;

                case FleetSection.ServiceWorkOrders:
                    _pick = Pick("خلال (يوم):", "Within (days):", Choice(Opts(new[] { "7", "30", "60", "90" }, x => x), 1));
                    // Opens the log entry form already set to the selected row's vehicle and the
                    // Maintenance type.
                    Act("btnAdd", "🔧 تسجيل صيانة", "🔧 Record service", "#16A34A", () => AddLog(V("code"), "Maintenance"));
                    Load = () =>
                    {
                        int days = int.Parse(Convert.ToString(_pick.SelectedValue) ?? "30", Inv);
                        return Db(() =>
                        {
                            var dt = FleetSchema.MaintenanceSchedule(days, Ar);
                            Map(dt, "type", t => FleetSchema.TypeLabel(t, Ar));
                            // Any state other than "Overdue" is shown as Due.
                            Map(dt, "state", x => x == "Overdue" ? (Ar ? "🔴 متأخرة" : "🔴 Overdue") : (Ar ? "🟡 مستحقة" : "🟡 Due"));
                            return Cap(dt, "code", "plate|اللوحة|Plate", "type|النوع|Type", "project|المشروع|Project", "odometer|العداد|Odometer", "next_km|الصيانة عند (كم)|Next at (km)",
                                "km_left|كم متبقية|km left", "next_date|الصيانة فى|Next date", "days_left|أيام متبقية|Days left", "interval|الدورية|Interval", "last|آخر صيانة|Last service", "state|الحالة|State");
                        });
                    };
                    break;
            }
            Start();
        }

        /// <summary>
        /// The lookup id is the vehicle code and the text is "plate — type". Deleted and Disposed
        /// vehicles are left out, so they cannot be chosen for new entries or allocations.
        /// </summary>
        private System.Collections.Generic.List<LookupOption> Vehicles() =>
            Lk($"SELECT code AS id, ISNULL(plate_no,'') + N' — ' + ISNULL(vehicle_type,'') AS nm FROM fleet_vehicles WHERE {FleetSchema.NotDel()} AND ISNULL(status,'') <> 'Disposed' ORDER BY plate_no");

        /// <summary>
        /// The caller passes a SQL condition, which is joined to the not-deleted filter with AND.
        /// Rows come newest first, and entries on the same date are ordered by created_date.
        /// </summary>
        private DataTable LogTable(string where)
        {
            var dt = DatabaseHelper.ExecuteQuery($@"SELECT l.code, l.log_date, v.plate_no, l.log_type, l.odometer, l.liters, l.amount, l.description, {EmpName("e", "l.emp_code")} AS emp,
                    l.project_code, l.ref_no, l.bearer, l.ded_status, l.ded_month, l.deduction_code, l.ded_by, l.ded_note, l.result, l.entered_by
                FROM fleet_logs l LEFT JOIN fleet_vehicles v ON v.code = l.vehicle_code LEFT JOIN employees e ON e.emp_code = l.emp_code
                WHERE {FleetSchema.NotDel("l.")} AND {where} ORDER BY l.log_date DESC, l.created_date DESC");
            Map(dt, "log_type", t => FleetSchema.LogLabel(t, Ar));
            Map(dt, "ded_status", x => FleetSchema.DedLabel(x, Ar));
            // Any bearer other than "Employee", empty included, is shown as Company.
            Map(dt, "bearer", x => x == "Employee" ? (Ar ? "الموظف" : "Employee") : (Ar ? "الشركة" : "Company"));
            // The Deductions page gets the approval-focused column set; every other section gets
            // the general log columns.
            return _section == FleetSection.Deductions
                ? Cap(dt, "code", "log_date|التاريخ|Date", "plate_no|اللوحة|Plate", "log_type|النوع|Type", "emp|الموظف|Employee", "amount|المبلغ|Amount", "ded_status|الاعتماد|Approval",
                    "ded_month|شهر الخصم|Month", "deduction_code|رقم الخصم|Deduction no.", "ded_by|بواسطة|By", "ded_note|ملاحظة|Note", "description|الوصف|Description")
                : Cap(dt, "code", "log_date|التاريخ|Date", "plate_no|اللوحة|Plate", "log_type|النوع|Type", "odometer|العداد|Odometer", "liters|اللترات|Litres", "amount|المبلغ|Amount",
                    "bearer|على|Borne by", "emp|الموظف|Employee", "project_code|المشروع|Project", "ref_no|المرجع|Ref.", "result|النتيجة|Result", "ded_status|الاعتماد|Approval",
                    "description|الوصف|Description", "entered_by|أدخله|Entered by");
        }

        private async System.Threading.Tasks.Task AddLog(string vehicle, string type)
        {
            // Shared by New entry and Record service: the vehicle and type arrive preselected from
            // the caller. Bearer starts as Company, and the inspection result starts empty, shown
            // as "—".
            var f = new AddonForm(Ar ? "حركة مركبة" : "Vehicle entry", Ar)
                .Pick("veh", Ar ? "المركبة" : "Vehicle", Vehicles(), vehicle)
                .Pick("type", Ar ? "النوع" : "Type", Opts(FleetSchema.LogTypes, t => FleetSchema.LogLabel(t, Ar)), type)
                .Date("date", Ar ? "التاريخ" : "Date", DateTime.Today).Text("odo", Ar ? "العداد" : "Odometer").Text("liters", Ar ? "اللترات" : "Litres")
                .Text("amount", Ar ? "المبلغ" : "Amount").Text("desc", Ar ? "الوصف" : "Description")
                .Pick("bearer", Ar ? "يتحمّل المبلغ" : "Borne by", Opts(new[] { "Company", "Employee" }, x => x == "Employee" ? (Ar ? "الموظف" : "Employee") : (Ar ? "الشركة" : "Company")), "Company")
                .Pick("emp", Ar ? "الموظف / السائق" : "Employee / driver", Employees(), null, true).Pick("prj", Ar ? "المشروع" : "Project", Projects(), null, true)
                .Text("ref", Ar ? "المرجع" : "Reference")
                .Pick("result", Ar ? "نتيجة الفحص" : "Inspection result", Opts(new[] { "", "Pass", "Fail" }, x => x == "Pass" ? (Ar ? "مطابق" : "Pass") : x == "Fail" ? (Ar ? "غير مطابق" : "Fail") : "—"), "")
                .Text("nextkm", Ar ? "الصيانة القادمة عند (كم)" : "Next service at (km)").Date("nextdate", Ar ? "الصيانة القادمة فى" : "Next service date", null);
            if (!f.Ask()) return;
            // Cleared dates become today, except NextDate, which stays null when left empty.
            var (m, ok) = FleetSchema.AddLog(_sync, new FleetSchema.Log
            {
                Vehicle = f.S("veh"), Type = f.S("type"), Date = f.D("date") ?? DateTime.Today, Odometer = f.I("odo"), Liters = f.N("liters"), Amount = f.N("amount"),
                Description = f.S("desc"), Bearer = f.S("bearer"), Emp = f.S("emp"), Project = f.S("prj"), Ref = f.S("ref"), Result = f.S("result"),
                NextKm = f.I("nextkm"), NextDate = f.D("nextdate")
            }, Ar);
            await Done(m, ok);
        }

        private async System.Threading.Tasks.Task EditVehicle(string code)
        {
            // An empty code means a new vehicle, built from a default Vehicle. Otherwise the
            // stored row is loaded, and a code with no row ends the edit silently.
            var v = new FleetSchema.Vehicle();
            if (code.Length > 0)
            {
                var t = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM fleet_vehicles WHERE code = N'{FleetSchema.S(code)}'");
                if (t.Rows.Count == 0) return;
                var r = t.Rows[0];
                v = new FleetSchema.Vehicle
                {
                    Code = code, Plate = FleetSchema.T(r["plate_no"]), Type = FleetSchema.T(r["vehicle_type"]), Make = FleetSchema.T(r["make"]), Model = FleetSchema.T(r["model"]),
                    Year = FleetSchema.I(r["model_year"]), Capacity = FleetSchema.I(r["capacity"]), Ownership = FleetSchema.T(r["ownership"]), Lessor = FleetSchema.T(r["lessor"]),
                    Rent = FleetSchema.D(r["monthly_rent"]), RegExpiry = FleetSchema.Dt(r["registration_expiry"]), InsExpiry = FleetSchema.Dt(r["insurance_expiry"]),
                    Insurer = FleetSchema.T(r["insurer"]), Status = FleetSchema.T(r["status"]), Project = FleetSchema.T(r["project_code"]), Driver = FleetSchema.T(r["driver_emp"]),
                    Odometer = FleetSchema.I(r["odometer"]), IntervalKm = FleetSchema.I(r["service_interval_km"]), IntervalMonths = FleetSchema.I(r["service_interval_months"]),
                    NextKm = FleetSchema.I(r["next_service_km"]), NextDate = FleetSchema.Dt(r["next_service_date"]), Notes = FleetSchema.T(r["notes"])
                };
            }
            // Shows zero or negative numbers as an empty box instead of "0".
            string N(int n) => n > 0 ? n.ToString(Inv) : "";
            // A None entry with an empty Id is put first so the driver can be cleared. The other
            // lookups do not get this entry.
            var drivers = Employees(); drivers.Insert(0, new LookupOption { Id = "", Name = Ar ? "— بدون —" : "— None —" });
            var f = new AddonForm(Ar ? "بيانات المركبة" : "Vehicle", Ar)
                .Text("plate", Ar ? "رقم اللوحة" : "Plate number", v.Plate)
                .Pick("type", Ar ? "النوع" : "Type", Opts(FleetSchema.Types, t => FleetSchema.TypeLabel(t, Ar)), v.Type)
                .Text("make", Ar ? "الصنع" : "Make", v.Make).Text("model", Ar ? "الطراز" : "Model", v.Model).Text("year", Ar ? "سنة الصنع" : "Year", N(v.Year))
                .Text("cap", Ar ? "عدد المقاعد" : "Seats", N(v.Capacity))
                .Pick("own", Ar ? "الملكية" : "Ownership", Opts(FleetSchema.Ownerships, o => FleetSchema.OwnLabel(o, Ar)), v.Ownership)
                .Text("lessor", Ar ? "المؤجر" : "Lessor", v.Lessor).Text("rent", Ar ? "الإيجار الشهرى" : "Monthly rent", v.Rent > 0 ? v.Rent.ToString(Inv) : "")
                .Date("reg", Ar ? "انتهاء الاستمارة" : "Registration expiry", v.RegExpiry).Date("ins", Ar ? "انتهاء التأمين" : "Insurance expiry", v.InsExpiry)
                .Text("insurer", Ar ? "شركة التأمين" : "Insurer", v.Insurer)
                .Pick("status", Ar ? "الحالة" : "Status", Opts(FleetSchema.Statuses, x => FleetSchema.StatusLabel(x, Ar)), v.Status)
                .Pick("prj", Ar ? "المشروع" : "Project", Projects(), v.Project, true).Pick("drv", Ar ? "السائق" : "Driver", drivers, v.Driver, true)
                .Text("odo", Ar ? "العداد" : "Odometer", N(v.Odometer)).Text("ikm", Ar ? "دورية الصيانة (كم)" : "Service interval (km)", N(v.IntervalKm))
                .Text("imo", Ar ? "دورية الصيانة (شهور)" : "Service interval (months)", N(v.IntervalMonths))
                .Text("nkm", Ar ? "الصيانة القادمة عند (كم)" : "Next service at (km)", N(v.NextKm)).Date("nd", Ar ? "الصيانة القادمة فى" : "Next service date", v.NextDate)
                .Text("notes", Ar ? "ملاحظات" : "Notes", v.Notes, true);
            if (!f.Ask()) return;
            v.Plate = f.S("plate"); v.Type = f.S("type"); v.Make = f.S("make"); v.Model = f.S("model"); v.Year = f.I("year"); v.Capacity = f.I("cap");
            v.Ownership = f.S("own"); v.Lessor = f.S("lessor"); v.Rent = f.N("rent"); v.RegExpiry = f.D("reg"); v.InsExpiry = f.D("ins"); v.Insurer = f.S("insurer");
            v.Status = f.S("status"); v.Project = f.S("prj"); v.Driver = f.S("drv"); v.Odometer = f.I("odo"); v.IntervalKm = f.I("ikm"); v.IntervalMonths = f.I("imo");
            v.NextKm = f.I("nkm"); v.NextDate = f.D("nd"); v.Notes = f.S("notes");
            // An empty saved code means the save failed, and issue is shown as the error. A saved
            // vehicle can still return an issue, which is shown as a non-success status after the
            // success message.
            var (saved, issue) = FleetSchema.Save(_sync, v, Ar);
            if (saved.Length == 0) await Done(issue, false);
            else { await Done(Ar ? "✅ حُفظت المركبة" : "✅ Vehicle saved", true); if (issue.Length > 0) Status(issue, false); }
        }

        private async System.Threading.Tasks.Task EditDriver(string code)
        {
            var d = new FleetSchema.Driver();
            // As with vehicles, an empty code starts a new driver, and a code with no stored row
            // returns without opening the form.
            if (code.Length > 0)
            {
                var t = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM fleet_drivers WHERE code = N'{FleetSchema.S(code)}'");
                if (t.Rows.Count == 0) return;
                var r = t.Rows[0];
                d = new FleetSchema.Driver { Code = code, Emp = FleetSchema.T(r["emp_code"]), LicenseNo = FleetSchema.T(r["license_no"]), LicenseClass = FleetSchema.T(r["license_class"]),
                    LicenseExpiry = FleetSchema.Dt(r["license_expiry"]), Status = FleetSchema.T(r["status"]), Notes = FleetSchema.T(r["notes"]) };
            }
            var f = new AddonForm(Ar ? "بيانات السائق" : "Driver", Ar)
                .Pick("emp", Ar ? "الموظف" : "Employee", Employees(), d.Emp, true).Text("no", Ar ? "رقم الرخصة" : "Licence number", d.LicenseNo)
                .Text("cls", Ar ? "فئة الرخصة" : "Licence class", d.LicenseClass).Date("exp", Ar ? "انتهاء الرخصة" : "Licence expiry", d.LicenseExpiry)
                .Pick("status", Ar ? "الحالة" : "Status", Opts(FleetSchema.DriverStatuses, x => FleetSchema.DriverStatusLabel(x, Ar)), d.Status)
                .Text("notes", Ar ? "ملاحظات" : "Notes", d.Notes, true);
            if (!f.Ask()) return;
            d.Emp = f.S("emp"); d.LicenseNo = f.S("no"); d.LicenseClass = f.S("cls"); d.LicenseExpiry = f.D("exp"); d.Status = f.S("status"); d.Notes = f.S("notes");
            var (saved, issue) = FleetSchema.SaveDriver(_sync, d, Ar);
            // Success is judged only by a non-empty saved code. On failure, issue is the message
            // passed to Done.
            await Done(saved.Length > 0 ? (Ar ? "✅ حُفظ السائق" : "✅ Driver saved") : issue, saved.Length > 0);
        }
    }
}
