/*
 * Keeps the driver register and the vehicle-to-project-and-driver allocation history, and builds
 * the fuel, utilization and maintenance tables from the local store. An allocation is first vetted
 * by AllocationProblem, which checks the vehicle status, then DriverProblem, then ActiveVehicleOf,
 * then the start of the running allocation. Allocate then calls CloseActive to close the running
 * row, inserts a new Active row and copies the project, driver and a higher odometer onto the
 * vehicle row. EndAllocation closes the running row and clears the vehicle's project and driver.
 * Every write is followed by Push, and the report methods read whole result sets and compute their
 * figures in memory.
 */
using System.Data;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services;

/// <summary>Fleet operations — the driver register, the vehicle↔driver↔project
/// ALLOCATION records, fuel consumption, utilization and the maintenance schedule.
/// Every write is pushed with <see cref="Push"/> before control returns.</summary>
public static partial class FleetSchema
{
    // ── driver register ──────────────────────────────────────────────────
    /// <summary>The licence is kept on the driver record of the PERSON. One driver
    /// record per employee: saving a second one for the same person is refused.</summary>
    public static string DriverStatusLabel(string s, bool ar) => s == "Suspended" ? (ar ? "⛔ موقوف" : "⛔ Suspended") : (ar ? "✅ نشط" : "✅ Active");

    /// <summary>
    /// Returns the record's code and an empty issue on success, or an empty code and a message on
    /// the first failed check. The duplicate check leaves out the record's own code, so re-saving
    /// the same driver is not a clash.
    /// </summary>
    public static (string Code, string Issue) SaveDriver(SyncService? sync, Driver d, bool ar)
    {
        EnsureLocal();
        if (d.Emp.Length == 0) return ("", ar ? "اختر الموظف." : "Choose the employee.");
        if (d.LicenseNo.Trim().Length == 0) return ("", ar ? "اكتب رقم رخصة القيادة." : "Enter the driving licence number.");
        if (!d.LicenseExpiry.HasValue) return ("", ar ? "أدخل تاريخ انتهاء الرخصة." : "Enter the licence expiry date.");
        if (DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM fleet_drivers WHERE {NotDel()} AND emp_code = N'{S(d.Emp)}' AND code <> N'{S(d.Code)}'") > 0)
            return ("", ar ? "الموظف مسجَّل سائقاً من قبل." : "The employee is already registered as a driver.");
        // Only an existing record (non-empty Code) being set to Suspended is checked, and it is
        // refused while the employee holds an Active assignment on any vehicle.
        if (d.Status == "Suspended" && d.Code.Length > 0 && ActiveVehicleOf(d.Emp) is { Length: > 0 } busy)
            return ("", ar ? $"السائق مخصَّص لمركبة الآن. أنهِ التخصيص قبل إيقافه." : "The driver has a vehicle now. End the allocation before suspending.");

        // A new record gets a bare row with only its code and audit columns, and the single UPDATE
        // below then fills the fields for new and existing records alike.
        bool isNew = d.Code.Length == 0;
        string code = isNew ? NewCode("FLD") : d.Code;
        if (isNew)
            DatabaseHelper.ExecuteNonQuery($"INSERT INTO fleet_drivers (code, {MetaColsOps}) VALUES (N'{code}', {MetaValsOps})");
        // Cut keeps each value within its column width, such as 40 for the licence number and 500
        // for the notes.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE fleet_drivers SET emp_code = N'{S(d.Emp)}', license_no = N'{S(Cut(d.LicenseNo.Trim(), 40))}', license_class = N'{S(Cut(d.LicenseClass, 40))}',
                license_expiry = {DS(d.LicenseExpiry)}, status = N'{S(d.Status)}', notes = N'{S(Cut(d.Notes, 500))}', modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        Push(sync, "fleet_drivers", code, isNew);
        return (code, "");
    }

    /// <summary>
    /// Deletion is a soft delete through is_deleted, and it is refused while the employee has an
    /// Active assignment, so no running allocation is left pointing at a removed driver.
    /// </summary>
    public static (string Msg, bool Ok) DeleteDriver(SyncService? sync, string code, bool ar)
    {
        string emp = DatabaseHelper.ExecuteScalar<string>($"SELECT TOP 1 ISNULL(emp_code,'') FROM fleet_drivers WHERE code = N'{S(code)}'") ?? "";
        if (emp.Length > 0 && ActiveVehicleOf(emp) is { Length: > 0 } busy)
            return (ar ? "السائق مخصَّص لمركبة الآن. أنهِ التخصيص أولاً." : "The driver has a vehicle now. End the allocation first.", false);
        DatabaseHelper.ExecuteNonQuery($"UPDATE fleet_drivers SET is_deleted = 1, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        Push(sync, "fleet_drivers", code, false);
        return (ar ? "حُذف السائق من السجل" : "Driver removed", true);
    }

    /// <summary>A non-empty licence problem block for the employee, or "" when he is
    /// allocatable. Checked on the date the allocation is about, not today's date — a
    /// licence that lapses next week does not stop the trip he is preparing today.</summary>
    public static string DriverProblem(string emp, DateTime date, bool ar)
    {
        // An empty employee means a project-only allocation with no driver, so there is nothing to
        // vet and it passes.
        if (string.IsNullOrEmpty(emp)) return "";
        EnsureLocal();
        // TOP 1 with no ordering relies on SaveDriver keeping one live record per employee.
        var t = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 status, license_expiry FROM fleet_drivers WHERE {NotDel()} AND emp_code = N'{S(emp)}'");
        if (t.Rows.Count == 0) return ar ? "الموظف غير مسجَّل فى سجل السائقين. سجّله برخصته أولاً." : "The employee is not in the driver register. Register the licence first.";
        if (T(t.Rows[0]["status"]) == "Suspended") return ar ? "السائق موقوف عن القيادة." : "The driver is suspended.";
        DateTime? exp = Dt(t.Rows[0]["license_expiry"]);
        // A missing expiry counts as expired. The comparison is strict, so a licence that expires
        // on the allocation date still passes, and one dated a day earlier is refused.
        if (!exp.HasValue || exp.Value.Date < date.Date)
            return ar ? $"رخصة السائق منتهية ({exp:yyyy-MM-dd})." : $"The driver's licence has expired ({exp:yyyy-MM-dd}).";
        return "";
    }

    /// <summary>
    /// Returns the plate of the employee's Active assignment, or the vehicle code when no vehicle
    /// row matches, or "" when there is none. exceptVehicle leaves out the vehicle being
    /// re-allocated, so giving a vehicle to the driver it already has is not a conflict.
    /// </summary>
    public static string ActiveVehicleOf(string emp, string exceptVehicle = "")
    {
        if (string.IsNullOrEmpty(emp)) return "";
        return DatabaseHelper.ExecuteScalar<string>($@"SELECT TOP 1 ISNULL(v.plate_no, a.vehicle_code) FROM fleet_assignments a LEFT JOIN fleet_vehicles v ON v.code = a.vehicle_code
                WHERE {NotDel("a.")} AND a.status = 'Active' AND a.driver_emp = N'{S(emp)}' AND a.vehicle_code <> N'{S(exceptVehicle)}'") ?? "";
    }

    /// <summary>The driver a vehicle actually had on a given date, from its allocation
    /// register. Dated rather than "the one stored on the vehicle now", so an older
    /// entry names the driver of its own day.</summary>
    public static string DriverAt(string vehicle, DateTime date)
    {
        EnsureLocal();
        // Both ends of the period count. A null to_date is still running. When CloseActive ends
        // one row on the same day another starts, both rows cover that day, and ordering by
        // from_date DESC picks the newer driver.
        return DatabaseHelper.ExecuteScalar<string>($@"SELECT TOP 1 ISNULL(driver_emp,'') FROM fleet_assignments
                WHERE {NotDel()} AND vehicle_code = N'{S(vehicle)}' AND from_date <= {DS(date)} AND (to_date IS NULL OR to_date >= {DS(date)})
                ORDER BY from_date DESC, created_date DESC") ?? "";
    }

    // ── allocation ───────────────────────────────────────────────────────
    public static string AllocationProblem(Allocation a, bool ar, string? statusOverride = null)
    {
        EnsureLocal();
        // Save passes the status it is about to write, so a new vehicle with no code yet, or one
        // being switched to Active, is judged on that status rather than on the stored one.
        string status = statusOverride ?? "";
        DateTime? vFrom = null;
        if (a.Vehicle.Length > 0)
        {
            var v = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 status FROM fleet_vehicles WHERE code = N'{S(a.Vehicle)}' AND {NotDel()}");
            // An unknown vehicle is refused only when no override is given; with an override the
            // status alone decides.
            if (v.Rows.Count == 0 && statusOverride == null) return ar ? "اختر المركبة." : "Choose the vehicle.";
            if (statusOverride == null && v.Rows.Count > 0) status = T(v.Rows[0]["status"]);
            // The start of the vehicle's running allocation, which the date check at the end
            // compares against.
            vFrom = Dt(DatabaseHelper.ExecuteScalar($"SELECT TOP 1 from_date FROM fleet_assignments WHERE {NotDel()} AND vehicle_code = N'{S(a.Vehicle)}' AND status = 'Active'"));
        }
        // With no vehicle code and no override the status stays "", so the allocation is refused
        // here.
        if (status != "Active") return ar ? "لا تُخصَّص إلا مركبة «فى الخدمة»." : "Only an «Active» vehicle can be allocated.";
        if (a.Project.Trim().Length == 0 && a.Driver.Length == 0) return ar ? "اختر المشروع أو السائق." : "Choose the project or the driver.";
        string dBlock = DriverProblem(a.Driver, a.Date, ar);
        if (dBlock.Length > 0) return dBlock;
        string otherVeh = ActiveVehicleOf(a.Driver, a.Vehicle);
        if (otherVeh.Length > 0) return ar ? $"السائق مخصَّص الآن للمركبة {otherVeh}. أنهِ ذلك التخصيص أولاً." : $"The driver is allocated to {otherVeh} now. End that allocation first.";
        // Allocate closes the running row with the new date as its to_date, so an earlier date
        // would give that row an end before its start.
        if (vFrom.HasValue && a.Date.Date < vFrom.Value.Date)
            return ar ? $"تاريخ التخصيص قبل بداية التخصيص الحالى ({vFrom:yyyy-MM-dd})." : $"The date is before the current allocation start ({vFrom:yyyy-MM-dd}).";
        return "";
    }

    /// <summary>Record an allocation: ends the vehicle's active one, writes a new dated row,
    /// and puts the project/driver/odometer onto the vehicle's own fields — they are the
    /// snapshot most reads of this module look at, kept in step so the two never disagree.
    /// The driver is notified.</summary>
    public static (string Msg, bool Ok) Allocate(SyncService? sync, Allocation a, bool ar)
    {
        string problem = AllocationProblem(a, ar);
        if (problem.Length > 0) return (problem, false);
        // Rows[0] relies on AllocationProblem, called here without an override, having already
        // refused an unknown vehicle.
        var v = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 plate_no, odometer FROM fleet_vehicles WHERE code = N'{S(a.Vehicle)}'");
        string plate = T(v.Rows[0]["plate_no"]);

        // Closing first, with this date and odometer as the return values, keeps the vehicle down
        // to a single Active assignment once the new row is added.
        CloseActive(sync, a.Vehicle, a.Date, a.Odometer, "");
        string code = NewCode("FLA");
        DatabaseHelper.ExecuteNonQuery($@"INSERT INTO fleet_assignments (code, vehicle_code, project_code, driver_emp, from_date, odo_out, cond_out, purpose, status, done_by, {MetaColsOps})
                VALUES (N'{code}', N'{S(a.Vehicle)}', N'{S(Cut(a.Project.Trim(), 20))}', N'{S(a.Driver)}', {DS(a.Date)}, {(a.Odometer > 0 ? a.Odometer.ToString(Inv) : "NULL")},
                        N'{S(Cut(a.Condition, 300))}', N'{S(Cut(a.Purpose, 300))}', N'Active', N'{S(Cut(Who, 100))}', {MetaValsOps})");
        Push(sync, "fleet_assignments", code, true);

        // The reading only moves forward. A vehicle at 52,000 handed over at 51,800 keeps 52,000,
        // while 52,300 replaces it.
        string odoSet = a.Odometer > I(v.Rows[0]["odometer"]) ? $", odometer = {a.Odometer}" : "";
        DatabaseHelper.ExecuteNonQuery($@"UPDATE fleet_vehicles SET project_code = N'{S(Cut(a.Project.Trim(), 20))}', driver_emp = N'{S(a.Driver)}'{odoSet},
                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(a.Vehicle)}'");
        Push(sync, "fleet_vehicles", a.Vehicle, false);

        // A project-only allocation names no driver, so no notification is sent.
        if (a.Driver.Length > 0)
            WorkflowEngine.InsertNotification(a.Driver, "تخصيص مركبة",
                $"خُصِّصت لك المركبة {plate} اعتباراً من {a.Date:yyyy-MM-dd}{(a.Project.Trim().Length > 0 ? " على المشروع " + a.Project.Trim() : "")}.", "Fleet", code);
        return (ar ? "✅ خُصِّصت المركبة " + plate : "✅ " + plate + " allocated", true);
    }

    /// <summary>Close the vehicle's active allocation: the return date can't precede its
    /// start and the return odometer can't be below the hand-over one. The vehicle's
    /// project and driver are cleared.</summary>
    public static (string Msg, bool Ok) EndAllocation(SyncService? sync, string vehicle, DateTime date, int odometer, string condition, bool ar)
    {
        EnsureLocal();
        // A null hand-over reading becomes 0, which turns off the odometer check below.
        var act = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 from_date, ISNULL(odo_out,0) AS odo_out FROM fleet_assignments WHERE {NotDel()} AND vehicle_code = N'{S(vehicle)}' AND status = 'Active'");
        if (act.Rows.Count == 0) return (ar ? "لا يوجد تخصيص قائم لهذه المركبة." : "This vehicle has no active allocation.", false);
        DateTime? since = Dt(act.Rows[0]["from_date"]);
        if (since.HasValue && date.Date < since.Value.Date)
            return (ar ? $"تاريخ الاستلام قبل بداية التخصيص ({since:yyyy-MM-dd})." : $"The return date is before the allocation start ({since:yyyy-MM-dd}).", false);
        // A return odometer of 0 means no reading was given and skips the check. With a hand-over
        // reading of 40,000, a return of 39,900 is refused.
        if (odometer > 0 && odometer < I(act.Rows[0]["odo_out"]))
            return (ar ? "عداد الاستلام أقل من عداد التسليم." : "The return odometer is below the hand-over odometer.", false);

        CloseActive(sync, vehicle, date, odometer, condition);

        // Only a HIGHER reading may replace the vehicle's running one.
        var v = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 odometer FROM fleet_vehicles WHERE code = N'{S(vehicle)}'");
        string odoSet = v.Rows.Count > 0 && odometer > I(v.Rows[0]["odometer"]) ? $", odometer = {odometer}" : "";
        // Project and driver are set to '' rather than NULL, the same empty value that the vehicle
        // snapshot and Save compare against.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE fleet_vehicles SET project_code = N'', driver_emp = N''{odoSet}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(vehicle)}'");
        Push(sync, "fleet_vehicles", vehicle, false);
        return (ar ? "✅ انتهى التخصيص واستُلمت المركبة" : "✅ Allocation ended — vehicle returned", true);
    }

    /// <summary>
    /// Closes every Active row of the vehicle, not just the first, and pushes each one. odo_in is
    /// written only for a positive reading, so an unknown reading leaves that column as it was.
    /// </summary>
    static void CloseActive(SyncService? sync, string vehicle, DateTime date, int odometer, string condition)
    {
        foreach (DataRow ar in DatabaseHelper.ExecuteQuery($"SELECT code FROM fleet_assignments WHERE {NotDel()} AND vehicle_code = N'{S(vehicle)}' AND status = 'Active'").Rows)
        {
            string c = T(ar["code"]);
            DatabaseHelper.ExecuteNonQuery($@"UPDATE fleet_assignments SET status = N'Closed', to_date = {DS(date)}{(odometer > 0 ? ", odo_in = " + odometer : "")},
                    cond_in = N'{S(Cut(condition, 300))}', modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(c)}'");
            Push(sync, "fleet_assignments", c, false);
        }
    }

    /// <summary>
    /// These are the same audit columns as MetaCols, used for skeleton inserts into the driver and
    /// assignment tables.
    /// </summary>
    static string MetaColsOps => "is_deleted, company_id, created_by, created_date, Iding, pc_nm";
    static string MetaValsOps => $"0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Cut(Environment.MachineName, 35))}'";

    // ── consumption ──────────────────────────────────────────────────────
    public static DataTable FuelEfficiency(DateTime from, DateTime to, decimal thresholdPct)
    {
        // Reads all fuel history, not just the window, so the interval that leads into the window
        // and the vehicle average use earlier readings too. Rows outside from..to are dropped only
        // when the output is written.
        EnsureLocal();
        var res = new DataTable();
        foreach (var x in new[] { "code", "vehicle", "plate", "date", "emp", "odometer", "liters", "amount", "km", "kmpl", "avg", "dev", "flag" })
            res.Columns.Add(x);

        // Consumption is measured BETWEEN readings, so the first reading of a vehicle seeds
        // the next interval and isn't reported itself.
        var rows = DatabaseHelper.ExecuteQuery($@"SELECT l.code, l.vehicle_code, v.plate_no, l.log_date, l.emp_code, l.odometer, l.liters, l.amount
                FROM fleet_logs l LEFT JOIN fleet_vehicles v ON v.code = l.vehicle_code
                WHERE {NotDel("l.")} AND l.log_type = 'Fuel' AND ISNULL(l.odometer,0) > 0 AND ISNULL(l.liters,0) > 0
                ORDER BY l.vehicle_code, l.log_date, l.odometer");
        // GroupBy keeps the query's order within each vehicle, so consecutive rows form the
        // odometer intervals.
        foreach (var g in rows.Rows.Cast<DataRow>().GroupBy(r => T(r["vehicle_code"])))
        {
            var list = g.ToList();
            var ok = new List<(DataRow Row, int Km, decimal KmPl)>();
            for (int i = 1; i < list.Count; i++)
            {
                // The litres of the current fill are charged to the distance since the previous
                // reading. For example, 10,000 then 10,450 with 30 L gives 450 km and 15.00 km/L.
                int km = I(list[i]["odometer"]) - I(list[i - 1]["odometer"]);
                decimal l = D(list[i]["liters"]);
                // A zero or backward distance, from a repeated or lower reading, is dropped from
                // both the report and the average.
                if (km > 0 && l > 0) ok.Add((list[i], km, Math.Round(km / l, 2)));
            }
            // The vehicle's average weights every valid interval by its own distance — an
            // average of averages would let one short hop drag it exactly as much as a trip.
            decimal totKm = ok.Sum(x => x.Km), totL = ok.Sum(x => D(x.Row["liters"]));
            // Two intervals of 450 km on 30 L and 50 km on 10 L give 500 / 40 = 12.5, where the
            // mean of 15 and 5 would give 10.
            decimal avg = totL > 0 ? Math.Round(totKm / totL, 2) : 0m;
            foreach (var (row, km, kmpl) in ok)
            {
                DateTime? d = Dt(row["log_date"]);
                // Only intervals whose fill date lies inside the window are reported, both ends
                // included.
                if (!d.HasValue || d.Value.Date < from.Date || d.Value.Date > to.Date) continue;
                // An interval at 10 km/L against an average of 12.5 gives (10 − 12.5) / 12.5 × 100
                // = −20.0.
                decimal devPct = avg > 0 ? Math.Round((kmpl - avg) / avg * 100m, 1) : 0m;
                // Only an interval below the average by more than the threshold is flagged, and
                // the threshold's sign is ignored. With 15 or −15, −20.0 is flagged and −15.0 is
                // not.
                bool flag = avg > 0 && devPct < -Math.Abs(thresholdPct);
                res.Rows.Add(T(row["code"]), T(row["vehicle_code"]), T(row["plate_no"]), d.Value.ToString("yyyy-MM-dd"), T(row["emp_code"]),
                    I(row["odometer"]).ToString(Inv), D(row["liters"]).ToString(Inv), D(row["amount"]).ToString(Inv),
                    km.ToString(Inv), kmpl.ToString(Inv), avg.ToString(Inv), devPct.ToString(Inv), flag ? "1" : "0");
            }
        }
        return res;
    }

    // ── utilization ──────────────────────────────────────────────────────
    /// <summary>Days in use are derived from allocation periods: a vehicle is "in use"
    /// on a day it was allocated on the books (from_date..to_date-or-period-end within the
    /// window), counted once per day even if two allocations touch the same day. The idle
    /// figure is the period's own day count minus that.
    ///
    /// The window is capped at 366 days, since every calendar day in it is enumerated
    /// per vehicle.</summary>
    public static DataTable Utilization(DateTime from, DateTime to)
    {
        EnsureLocal();
        // Reversed bounds are swapped instead of giving an empty or negative span.
        if (to < from) (from, to) = (to, from);
        // With the cap, a request longer than 366 days keeps its end date and has its start moved
        // forward.
        if ((to - from).TotalDays > 366) from = to.AddDays(-366);
        var res = new DataTable();
        foreach (var x in new[] { "code", "plate", "type", "project", "days", "assigned", "idle", "pct", "km", "trips" })
            res.Columns.Add(x);

        var vehs = DatabaseHelper.ExecuteQuery($"SELECT code, plate_no, vehicle_type, project_code FROM fleet_vehicles WHERE {NotDel()} AND ISNULL(status,'') <> 'Disposed' ORDER BY plate_no");
        // Takes only assignments that overlap the window, including those still open.
        var asg = DatabaseHelper.ExecuteQuery($@"SELECT vehicle_code, from_date, to_date, odo_out, odo_in FROM fleet_assignments
                WHERE {NotDel()} AND from_date <= {DS(to)} AND (to_date IS NULL OR to_date >= {DS(from)})");
        // For each vehicle, the lowest and highest odometer in the window and the number of Trip
        // entries. Trip rows with no odometer are kept so they still count, and MIN and MAX ignore
        // their NULL readings.
        var odo = DatabaseHelper.ExecuteQuery($@"SELECT vehicle_code, MIN(odometer) AS mn, MAX(odometer) AS mx, SUM(CASE WHEN log_type = 'Trip' THEN 1 ELSE 0 END) AS trips
                FROM fleet_logs WHERE {NotDel()} AND log_date BETWEEN {DS(from)} AND {DS(to)} AND (ISNULL(odometer,0) > 0 OR log_type = 'Trip') GROUP BY vehicle_code");

        // Both ends count, so a window of a single day has a span of 1.
        int span = (to.Date - from.Date).Days + 1;
        foreach (DataRow v in vehs.Rows)
        {
            string code = T(v["code"]);
            var days = new HashSet<DateTime>();
            var odos = new List<int>();
            foreach (DataRow a in asg.Rows.Cast<DataRow>().Where(x => T(x["vehicle_code"]) == code))
            {
                // A missing start is treated as the window start, and a missing end as the window
                // end.
                DateTime f = Dt(a["from_date"]) ?? from, t = Dt(a["to_date"]) ?? to;
                // Each period is clipped to the window and its days go into a set, so a day shared
                // by a closing and an opening allocation counts once.
                for (DateTime d = (f < from ? from : f).Date; d <= (t > to ? to : t).Date; d = d.AddDays(1)) days.Add(d);
                // Hand-over and return readings count only when they fall inside the window.
                if (I(a["odo_out"]) > 0 && (Dt(a["from_date"]) ?? DateTime.MinValue) >= from) odos.Add(I(a["odo_out"]));
                if (I(a["odo_in"]) > 0 && Dt(a["to_date"]) is { } parsed_to && parsed_to <= to) odos.Add(I(a["odo_in"]));
            }
            int km = 0, trips = 0;
            var o = odo.Rows.Cast<DataRow>().FirstOrDefault(x => T(x["vehicle_code"]) == code);
            if (o != null) { if (I(o["mn"]) > 0) odos.Add(I(o["mn"])); if (I(o["mx"]) > 0) odos.Add(I(o["mx"])); trips = I(o["trips"]); }
            // The distance is the spread of all readings gathered, so at least two are needed.
            // Readings of 30,000, 30,900 and 31,400 give 1,400 km.
            km = odos.Count >= 2 ? odos.Max() - odos.Min() : 0;

            // Days are clipped to the window, so assigned never exceeds span and idle is never
            // negative.
            int assigned = days.Count, idle = span - assigned;
            // 20 days in use out of 31 gives 64.5.
            decimal pct = span > 0 ? Math.Round((decimal)assigned * 100m / span, 1) : 0m;
            res.Rows.Add(code, T(v["plate_no"]), T(v["vehicle_type"]), T(v["project_code"]), span.ToString(Inv), assigned.ToString(Inv), idle.ToString(Inv), pct.ToString(Inv), km.ToString(Inv), trips.ToString(Inv));
        }
        return res;
    }

    // ── scheduled maintenance ────────────────────────────────────────────
    public static DataTable MaintenanceSchedule(int days, bool ar)
    {
        EnsureLocal();
        var res = new DataTable();
        foreach (var x in new[] { "code", "plate", "type", "project", "odometer", "next_km", "km_left", "next_date", "days_left", "interval", "last", "state" })
            res.Columns.Add(x);

        // Only vehicles that HAVE a next-service mark are scheduled — one with no mark
        // isn't "overdue", it just isn't on this list.
        var rows = DatabaseHelper.ExecuteQuery($"SELECT v.*, (SELECT MAX(l.log_date) FROM fleet_logs l WHERE l.vehicle_code = v.code AND l.log_type = 'Maintenance' AND {NotDel("l.")}) AS last_service FROM fleet_vehicles v WHERE {NotDel("v.")} AND ISNULL(v.status,'') <> 'Disposed' AND (v.next_service_date IS NOT NULL OR ISNULL(v.next_service_km,0) > 0)");
        foreach (DataRow r in rows.Rows)
        {
            int odo = I(r["odometer"]), nk = I(r["next_service_km"]);
            DateTime? nd = Dt(r["next_service_date"]);
            // A negative value means the kilometre mark has been passed; the value is null when
            // the vehicle has no kilometre mark.
            int? kmLeft = nk > 0 ? nk - odo : null;
            int? daysLeft = nd.HasValue ? (nd.Value.Date - DateTime.Today).Days : null;
            // Overdue means strictly past: 0 km left or 0 days left is due but not overdue.
            bool kmDue = kmLeft.HasValue && kmLeft < 0, dayDue = daysLeft.HasValue && daysLeft < 0;
            // The kilometre window is fixed at 1,000 km, while the date window comes from days. An
            // odometer of 49,200 against a mark of 50,000 leaves 800 and is listed as Due.
            bool kmSoon = kmLeft.HasValue && kmLeft <= 1000, daySoon = daysLeft.HasValue && daysLeft <= days;
            if (!(kmDue || dayDue || kmSoon || daySoon)) continue;

            int iKm = I(r["service_interval_km"]), iMo = I(r["service_interval_months"]);
            // Gives, for example, "10,000 km / 6 months", just the part that is set, or "" when
            // neither interval is set.
            string interval = string.Join(" / ", new[] { iKm > 0 ? $"{iKm:N0} km" : "", iMo > 0 ? (ar ? $"{iMo} شهر" : $"{iMo} months") : "" }.Where(x => x.Length > 0));
            res.Rows.Add(T(r["code"]), T(r["plate_no"]), T(r["vehicle_type"]), T(r["project_code"]), odo.ToString(Inv), nk > 0 ? nk.ToString(Inv) : "",
                kmLeft?.ToString(Inv) ?? "", nd.HasValue ? nd.Value.ToString("yyyy-MM-dd") : "", daysLeft?.ToString(Inv) ?? "", interval,
                Dt(r["last_service"]) is { } ls ? ls.ToString("yyyy-MM-dd") : "",
                (kmDue || dayDue) ? "Overdue" : "Due");
        }
        return res;
    }
}
