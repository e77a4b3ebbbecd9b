using System.Data;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services;

/// <summary>Vehicle save, the log entry, the deduction approval and its reversal, the
/// alerts, and the reports' data. Each write is pushed with <see cref="Push"/>.</summary>
public static partial class FleetSchema
{
    // ── catalogues ───────────────────────────────────────────────────────
    public static string TypeLabel(string t, bool ar) => t switch
    {
        "Bus" => ar ? "حافلة" : "Bus", "Minibus" => ar ? "حافلة صغيرة" : "Minibus", "Van" => ar ? "فان" : "Van",
        "Pickup" => ar ? "بيك أب" : "Pickup", "Car" => ar ? "سيارة" : "Car", "Truck" => ar ? "شاحنة" : "Truck",
        "Equipment" => ar ? "معدّة" : "Equipment", _ => ar ? "أخرى" : "Other"
    };

    public static string OwnLabel(string o, bool ar) => o switch
    {
        "Owned" => ar ? "ملك" : "Owned", "Leased" => ar ? "تأجير طويل" : "Leased", "Rented" => ar ? "إيجار" : "Rented", _ => o
    };

    public static string StatusLabel(string s, bool ar) => s switch
    {
        "Active" => ar ? "✅ فى الخدمة" : "✅ Active", "Workshop" => ar ? "🔧 فى الورشة" : "🔧 Workshop",
        "OutOfService" => ar ? "⛔ خارج الخدمة" : "⛔ Out of service", "Disposed" => ar ? "🗑 مستبعدة" : "🗑 Disposed", _ => s
    };

    public static string LogLabel(string t, bool ar) => t switch
    {
        "Fuel" => ar ? "⛽ وقود" : "⛽ Fuel", "Maintenance" => ar ? "🔧 صيانة" : "🔧 Maintenance",
        "Accident" => ar ? "💥 حادث" : "💥 Accident", "Fine" => ar ? "🚨 مخالفة" : "🚨 Fine",
        "Inspection" => ar ? "📋 فحص" : "📋 Inspection", "Trip" => ar ? "🛣 رحلة" : "🛣 Trip", _ => t
    };

    /// <summary>
    /// Only the three deduction states get a label, so a company-borne line, whose ded_status is
    /// NULL, shows an empty cell.
    /// </summary>
    public static string DedLabel(string s, bool ar) => s switch
    {
        "Pending" => ar ? "⏳ بانتظار الاعتماد" : "⏳ Awaiting approval",
        "Approved" => ar ? "✅ معتمد" : "✅ Approved",
        "Rejected" => ar ? "❌ مرفوض (على الشركة)" : "❌ Rejected (company)", _ => ""
    };

    public static int CountedVehicles()
    {
        // Disposed vehicles are not counted. Any failure, including the schema step, yields 0
        // instead of an exception.
        try { EnsureLocal(); return DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM fleet_vehicles WHERE {NotDel()} AND ISNULL(status,'') <> 'Disposed'"); }
        catch { return 0; }
    }

    // ── vehicle ──────────────────────────────────────────────────────────
    /// <summary>Saving the vehicle keeps its allocation in step: changing the
    /// project or driver here goes through the same <see cref="Allocate"/> check as the
    /// Allocation tab — the driver must be free, the vehicle Active — and ends or moves
    /// the running one, so the vehicle header and the Allocation tab can't say different
    /// things. Clearing both closes the running allocation.</summary>
    public static (string Code, string Issue) Save(SyncService? sync, Vehicle v, bool ar)
    {
        EnsureLocal();
        if (v.Plate.Trim().Length == 0) return ("", ar ? "اكتب رقم اللوحة." : "Enter the plate number.");
        // The plate check skips the vehicle's own row. For a new vehicle the code is "", so it is
        // compared against every live vehicle. Deleted vehicles never block a plate from being
        // reused.
        if (DatabaseHelper.ExecuteScalar<int>($"SELECT COUNT(*) FROM fleet_vehicles WHERE {NotDel()} AND plate_no = N'{S(v.Plate.Trim())}' AND code <> N'{S(v.Code)}'") > 0)
            return ("", ar ? "رقم اللوحة مسجَّل لمركبة أخرى." : "The plate number is already registered.");

        // An empty code marks a new vehicle. Its code is issued only after every check below has
        // passed.
        bool isNew = v.Code.Length == 0;
        string oldProject = "", oldDriver = "";
        if (!isNew)
        {
            // The stored project and driver are read so the allocation is touched only when one of
            // them actually changed. A missing row leaves both as "", the same as a new vehicle.
            var prev = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 ISNULL(project_code,'') AS p, ISNULL(driver_emp,'') AS d FROM fleet_vehicles WHERE code = N'{S(v.Code)}'");
            if (prev.Rows.Count > 0) { oldProject = T(prev.Rows[0]["p"]); oldDriver = T(prev.Rows[0]["d"]); }
        }
        string newProject = v.Project.Trim(), newDriver = v.Driver;
        bool allocChanged = newProject != oldProject || newDriver != oldDriver;
        // Vetted BEFORE anything is written, so a refusal leaves the vehicle untouched.
        if (allocChanged && (newProject.Length > 0 || newDriver.Length > 0))
        {
            // statusOverride passes the status being saved. A vehicle switched to Active in this
            // same save can then be allocated, and a new vehicle with no row yet is not refused as
            // unknown.
            string problem = AllocationProblem(new Allocation { Vehicle = v.Code, Project = newProject, Driver = newDriver, Date = DateTime.Today, Odometer = v.Odometer }, ar, statusOverride: v.Status);
            if (problem.Length > 0) return ("", problem);
        }

        string code = isNew ? NewCode("FLV") : v.Code;
        // The insert writes only the code and the meta columns. The update below fills every
        // field, so new and edited vehicles share one write.
        if (isNew)
            DatabaseHelper.ExecuteNonQuery($"INSERT INTO fleet_vehicles (code, {MetaCols}) VALUES (N'{code}', {MetaVals})");

        // Zero counts and readings are stored as NULL, so "not set" reads the same as a column
        // never filled. Rent is the exception and is written even when 0.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE fleet_vehicles SET plate_no = N'{S(Cut(v.Plate.Trim(), 30))}', vehicle_type = N'{S(v.Type)}', make = N'{S(Cut(v.Make, 60))}', model = N'{S(Cut(v.Model, 60))}',
                model_year = {(v.Year > 0 ? v.Year.ToString(Inv) : "NULL")}, capacity = {(v.Capacity > 0 ? v.Capacity.ToString(Inv) : "NULL")}, ownership = N'{S(v.Ownership)}', lessor = N'{S(Cut(v.Lessor, 150))}',
                monthly_rent = {v.Rent.ToString(Inv)}, registration_expiry = {DS(v.RegExpiry)}, insurance_expiry = {DS(v.InsExpiry)}, insurer = N'{S(Cut(v.Insurer, 150))}', status = N'{S(v.Status)}',
                odometer = {(v.Odometer > 0 ? v.Odometer.ToString(Inv) : "NULL")},
                service_interval_km = {(v.IntervalKm > 0 ? v.IntervalKm.ToString(Inv) : "NULL")}, service_interval_months = {(v.IntervalMonths > 0 ? v.IntervalMonths.ToString(Inv) : "NULL")},
                next_service_km = {(v.NextKm > 0 ? v.NextKm.ToString(Inv) : "NULL")}, next_service_date = {DS(v.NextDate)}, notes = N'{S(Cut(v.Notes, 500))}',
                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        Push(sync, "fleet_vehicles", code, isNew);

        if (allocChanged)
        {
            string msg;
            bool allocated;
            if (newProject.Length > 0 || newDriver.Length > 0)
            {
                (msg, allocated) = Allocate(sync, new Allocation { Vehicle = code, Project = newProject, Driver = newDriver, Date = DateTime.Today, Odometer = v.Odometer }, ar);
            }
            else
            {
                // Cleared here rather than via Allocation: release the running assignment too,
                // so the Allocation tab isn't left showing a vehicle that this tab says is free.
                (msg, allocated) = EndAllocation(sync, code, DateTime.Today, v.Odometer, "", ar);
            }
            // The vehicle row is already written at this point, so a refused allocation comes back
            // as a partial success with the vehicle code. When both project and driver were
            // cleared, a failed EndAllocation (for example, nothing was running) is not reported.
            if (!allocated && (newProject.Length > 0 || newDriver.Length > 0))
                return (code, (ar ? "حُفظت المركبة، ولم يُسجَّل التخصيص: " : "Vehicle saved, allocation not recorded: ") + msg);
        }
        return (code, "");
    }

    // ── log ──────────────────────────────────────────────────────────────
    public static (string Msg, bool Ok) AddLog(SyncService? sync, Log l, bool ar)
    {
        EnsureLocal();
        // A deleted vehicle is treated as not chosen.
        var vrow = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM fleet_vehicles WHERE code = N'{S(l.Vehicle)}' AND {NotDel()}");
        if (vrow.Rows.Count == 0) return (ar ? "اختر المركبة." : "Choose the vehicle.", false);
        // A negative value can't mean anything for a fuel/repair entry.
        if (l.Amount < 0m || l.Liters < 0m)
            return (ar ? "المبلغ والكمية لا يكونان سالبين." : "Amount and quantity cannot be negative.", false);

        // Only Fine, Accident and Maintenance can be charged to an employee. A Fuel, Inspection or
        // Trip entry books to the company even if Bearer says Employee.
        bool byEmp = l.Bearer == "Employee" && l.Type is "Fine" or "Accident" or "Maintenance";
        if (byEmp && l.Emp.Length == 0) return (ar ? "اختر الموظف الذى يتحمّل المبلغ." : "Choose the employee who bears the amount.", false);
        // A zero charge would leave a pending deduction of nothing, so an employee-borne entry
        // needs a positive amount.
        if (byEmp && l.Amount <= 0m) return (ar ? "أدخل المبلغ الذى يتحمّله الموظف." : "Enter the amount the employee bears.", false);

        // The driver defaults to the one the allocation register says had it then, unless the
        // entry names someone else (a substitute driver). The vehicle's current
        // driver is only a fallback for the days before the register existed.
        string emp = l.Emp.Length > 0 ? l.Emp : DriverAt(l.Vehicle, l.Date);
        if (emp.Length == 0) emp = T(vrow.Rows[0]["driver_emp"]);
        if (l.Type == "Maintenance")
        {
            int interval = I(vrow.Rows[0]["service_interval_km"]), intervalMonths = I(vrow.Rows[0]["service_interval_months"]);
            // A maintenance entry after a long gap otherwise leaves the vehicle
            // flagged "overdue" the next time the alert page runs, because nothing
            // moved the next-due mark. Work it out from the vehicle's own interval
            // when the entry didn't say a date/kilometre itself.
            int curKm = l.Odometer > 0 ? l.Odometer : I(vrow.Rows[0]["odometer"]);
            // The entry's own mark wins. Otherwise, a reading of 48,000 km with a 5,000 km
            // interval sets the next mark at 53,000 km.
            if (l.NextKm <= 0 && interval > 0 && curKm > 0) l.NextKm = curKm + interval;
            // AddMonths clamps to the month's end: an entry on the 31st plus a number of months
            // that lands on a 30-day month gives the 30th.
            if (!l.NextDate.HasValue && intervalMonths > 0)
                l.NextDate = l.Date.Date.AddMonths(intervalMonths);
        }
        // Without a project on the entry, the vehicle's project of today is used, not the one in
        // force on the entry date.
        string prj = l.Project.Length > 0 ? l.Project : T(vrow.Rows[0]["project_code"]);
        string code = NewCode("FLL");

// Employee-borne lines start as Pending. Company lines keep ded_status NULL, which keeps them out
// of the approval and stale-pending queries.
DatabaseHelper.ExecuteNonQuery($@"INSERT INTO fleet_logs (code, vehicle_code, log_type, log_date, odometer, liters, amount, description, emp_code, project_code, ref_no, bearer, ded_status, result, entered_by, {MetaCols})
                VALUES (N'{code}', N'{S(l.Vehicle)}', N'{S(l.Type)}', {DS(l.Date)}, {(l.Odometer > 0 ? l.Odometer.ToString(Inv) : "NULL")}, {l.Liters.ToString(Inv)}, {l.Amount.ToString(Inv)},
                        N'{S(Cut(l.Description, 500))}', N'{S(emp)}', N'{S(prj)}', N'{S(Cut(l.Ref, 60))}', N'{(byEmp ? "Employee" : "Company")}', {(byEmp ? "N'Pending'" : "NULL")},
                        N'{S(Cut(l.Result, 12))}', N'{S(Cut(Who, 100))}', {MetaVals})");
        Push(sync, "fleet_logs", code, true);

        // Keep the header's "now" values in step with the newest log line —
        // the odometer moves only ever FORWARD, so entering a back-dated
        // line never rolls the vehicle's reading back.
        var sets = new List<string>();
        // A reading of 0 (not entered) never matches here, so a missing reading leaves the
        // vehicle's odometer as it was.
        if (l.Odometer > I(vrow.Rows[0]["odometer"])) sets.Add($"odometer = {l.Odometer}");
        if (l.Type == "Maintenance")
        {
            // Only a Maintenance entry moves the next-service mark. NextKm or NextDate on any
            // other type is ignored.
            if (l.NextKm > 0) sets.Add($"next_service_km = {l.NextKm}");
            if (l.NextDate.HasValue) sets.Add($"next_service_date = {DS(l.NextDate)}");
        }
        // When nothing changed, there is no update and no push.
        if (sets.Count > 0)
        {
            DatabaseHelper.ExecuteNonQuery($"UPDATE fleet_vehicles SET {string.Join(", ", sets)}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(l.Vehicle)}'");
            Push(sync, "fleet_vehicles", l.Vehicle, false);
        }

        // The notification is for the BEARING employee.
        if (byEmp && emp.Length > 0)
            WorkflowEngine.InsertNotification(emp, l.Type == "Fine" ? "مخالفة مرورية مسجَّلة عليك" : "مبلغ مسجَّل عليك على مركبة",
                $"{LogLabel(l.Type, true)} — {T(vrow.Rows[0]["plate_no"])} — {l.Amount:N2} بتاريخ {l.Date:yyyy-MM-dd}. لا يُخصم من الراتب إلا بعد اعتماد الموارد البشرية.", "Fleet", code);

        return (byEmp ? (ar ? "✅ سُجِّلت الحركة — المبلغ بانتظار اعتماد الموارد البشرية قبل الخصم"
                            : "✅ Saved — the amount awaits HR approval before deduction")
                      : (ar ? "✅ سُجِّلت الحركة" : "✅ Saved"), true);
    }

    public static (string Msg, bool Ok) DeleteLog(SyncService? sync, string code, bool ar)
    {
        // An approved line has an active employee deduction behind it, so the approval must be
        // reversed before the line goes. A missing row reads as "" and is allowed through. Pending
        // and rejected lines can be deleted directly.
        if ((DatabaseHelper.ExecuteScalar<string>($"SELECT TOP 1 ISNULL(ded_status,'') FROM fleet_logs WHERE code = N'{S(code)}'") ?? "") == "Approved")
            return (ar ? "ألغِ اعتماد الخصم أولاً." : "Reverse the deduction approval first.", false);
        DatabaseHelper.ExecuteNonQuery($"UPDATE fleet_logs SET is_deleted = 1, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        Push(sync, "fleet_logs", code, false);
        return (ar ? "حُذفت الحركة" : "Entry deleted", true);
    }

    static DataRow? LogRow(string code)
    {
        // Deleted log lines read as absent, so approve, reject and reverse all fail their status
        // check on them.
        var t = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 l.*, v.plate_no FROM fleet_logs l LEFT JOIN fleet_vehicles v ON v.code = l.vehicle_code WHERE l.code = N'{S(code)}' AND {NotDel("l.")}");
        return t.Rows.Count > 0 ? t.Rows[0] : null;
    }

    /// <summary>Approve: the bearing employee gets a deduction line for the chosen month,
    /// and its code is written back onto the log line.</summary>
    public static (string Msg, bool Ok) ApproveDeduction(SyncService? sync, string code, int dedTypeId, DateTime month, string note, bool ar)
    {
        var lr = LogRow(code);
        // Only Pending lines pass, so a second approval or a reject after approval is refused.
        if (lr == null || T(lr["ded_status"]) != "Pending") return (ar ? "البند ليس بانتظار الاعتماد." : "The line is not pending approval.", false);
        if (dedTypeId <= 0) return (ar ? "اختر نوع الخصم." : "Choose the deduction type.", false);

        // Any day of the chosen month covers the whole month. In a leap-year February the range
        // runs from the 1st to the 29th.
        DateTime m1 = new(month.Year, month.Month, 1), mEnd = m1.AddMonths(1).AddDays(-1);
        // The deduction code is the highest numeric code plus one. TRY_CAST skips non-numeric
        // codes, and an empty table starts at 1.
        int n = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(TRY_CAST(code AS INT)), 0) + 1 FROM employee_deductions");
        string careCode = n.ToString(Inv);
        string notes = Cut($"Fleet {T(lr["plate_no"])} — {LogLabel(T(lr["log_type"]), ar)} {T(lr["ref_no"])} — {T(lr["description"])}", 200);

// This is a one-off deduction: not recurring, percentage 0, active for that single month, for the
// log line's full amount.
DatabaseHelper.ExecuteNonQuery($@"INSERT INTO employee_deductions
                (code, emp_id, deduction_type_id, amount, percentage, effective_from, effective_to, is_recurring, is_active, notes,
                 company_id, created_by, created_date, Iding, pc_nm)
                VALUES (N'{careCode}', N'{S(T(lr["emp_code"]))}', {dedTypeId}, {D(lr["amount"]).ToString(Inv)}, 0, {DS(m1)}, {DS(mEnd)}, 0, 1, N'{S(notes)}',
                 {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Cut(Environment.MachineName, 35))}')");
        Work_Hub.Helpers.ExcelImportHelper.PushRow(sync, "employee_deductions", "code = N'" + careCode + "'", true, new Dictionary<string, object?> { ["code"] = careCode }, 0);

        // The deduction code and month are written back so ReverseDeduction can find that exact
        // line and check the payslip for its month.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE fleet_logs SET ded_status = N'Approved', deduction_code = N'{careCode}', ded_month = {DS(m1)}, ded_by = N'{S(Cut(Who, 100))}',
                ded_date = CAST(GETDATE() AS DATE), ded_note = N'{S(Cut(note, 300))}', modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        Push(sync, "fleet_logs", code, false);
        return ((ar ? "✅ اعتُمد الخصم لشهر " : "✅ Deduction approved for ") + m1.ToString("yyyy-MM"), true);
    }

    public static (string Msg, bool Ok) RejectDeduction(SyncService? sync, string code, string note, bool ar)
    {
        var lr = LogRow(code);
        if (lr == null || T(lr["ded_status"]) != "Pending") return (ar ? "البند ليس بانتظار الاعتماد." : "The line is not pending approval.", false);
        // Moving the bearer to Company takes the amount out of the cost report's employee column
        // and books it as company cost.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE fleet_logs SET ded_status = N'Rejected', bearer = N'Company', ded_by = N'{S(Cut(Who, 100))}', ded_date = CAST(GETDATE() AS DATE),
                ded_note = N'{S(Cut(note, 300))}', modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        Push(sync, "fleet_logs", code, false);
        return (ar ? "رُفض الخصم — المبلغ على الشركة" : "Rejected — the amount goes to the company", true);
    }

    // Reverse an APPROVED deduction. Allowed only while the salary that carries it
    // hasn't been issued: once a payslip exists, the difference is settled in a later
    // payroll. The deduction line is deactivated and marked deleted.
    public static (string Msg, bool Ok) ReverseDeduction(SyncService? sync, string code, bool ar)
    {
        var lr = LogRow(code);
        if (lr == null || T(lr["ded_status"]) != "Approved") return (ar ? "البند غير معتمد." : "The line is not approved.", false);
        DateTime? dm = Dt(lr["ded_month"]);
        // With no ded_month stored, the payslip check is skipped and the reversal goes ahead.
        if (dm.HasValue && ProSchema.PayslipExists(T(lr["emp_code"]), dm.Value))
            return (ar ? $"صدر راتب الموظف لشهر {dm:yyyy-MM} والخصم داخل فيه. عالج الفرق فى مسير لاحق."
                       : $"The employee's {dm:yyyy-MM} salary was already issued with this deduction. Settle it in a later payroll.", false);
        string careCode = T(lr["deduction_code"]);
        // With no deduction code there is no deduction line to deactivate, but the log line is
        // still returned to pending.
        if (careCode.Length > 0)
        {
            DatabaseHelper.ExecuteNonQuery($"UPDATE employee_deductions SET is_active = 0, is_deleted = 1 WHERE code = N'{S(careCode)}'");
            Work_Hub.Helpers.ExcelImportHelper.PushRow(sync, "employee_deductions", "code = N'" + S(careCode) + "'", false, new Dictionary<string, object?> { ["code"] = careCode }, 0);
        }
        // Back to awaiting approval, so it can be approved again with the right type —
        // or left pending while the cost is checked further. The original approver and
        // date are replaced by whoever reversed it; a re-approval writes its own.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE fleet_logs SET ded_status = N'Pending', deduction_code = N'', ded_month = NULL, ded_by = N'{S(Cut(Who, 100))}', ded_date = CAST(GETDATE() AS DATE),
                modified_by = {App.UserCode}, modified_date = GETDATE() WHERE code = N'{S(code)}'");
        Push(sync, "fleet_logs", code, false);
        return (ar ? "أُلغي الاعتماد — عاد البند بانتظار الاعتماد" : "Approval reversed — back to pending", true);
    }

    // ── alerts ───────────────────────────────────────────────────────────
    public static DataTable Alerts(int days, bool ar)
    {
        EnsureLocal();
        var res = new DataTable();
        foreach (var x in new[] { "code", "plate", "type", "alert", "due", "days" }) res.Columns.Add(x);

        void Add(string what, DateTime? d, DataRow r)
        {
            if (!d.HasValue) return;
            // A past date gives a negative value, which is always within the window, so an expired
            // item stays listed until the date is renewed.
            int left = (d.Value.Date - DateTime.Today).Days;
            if (left <= days) res.Rows.Add(T(r["code"]), T(r["plate_no"]), TypeLabel(T(r["vehicle_type"]), ar), what, d.Value.ToString("yyyy-MM-dd"), left.ToString(Inv));
        }

        var rows = DatabaseHelper.ExecuteQuery($"SELECT * FROM fleet_vehicles WHERE {NotDel()} AND ISNULL(status,'') <> 'Disposed'");
        foreach (DataRow r in rows.Rows)
        {
            Add(ar ? "انتهاء الاستمارة" : "Registration expiry", Dt(r["registration_expiry"]), r);
            Add(ar ? "انتهاء التأمين" : "Insurance expiry", Dt(r["insurance_expiry"]), r);
            DateTime? nd = Dt(r["next_service_date"]);
            // The service-by-date check uses a fixed 7-day window whatever `days` is. The
            // registration and insurance rows use the caller's window.
            if (nd.HasValue && (nd.Value.Date - DateTime.Today).Days <= 7)
                res.Rows.Add(T(r["code"]), T(r["plate_no"]), TypeLabel(T(r["vehicle_type"]), ar), ar ? "صيانة دورية (بالتاريخ)" : "Service due (date)", nd.Value.ToString("yyyy-MM-dd"), (nd.Value.Date - DateTime.Today).Days.ToString(Inv));
            // The odometer side of the maintenance mark: within 500 km, or already past it.
            int nk = I(r["next_service_km"]), odo = I(r["odometer"]);
            // With a mark of 60,000 and a reading of 59,600 the row shows 400 left. A reading of
            // 60,300 shows -300. The due column stays empty because there is no date.
            if (nk > 0 && odo >= nk - 500)
                res.Rows.Add(T(r["code"]), T(r["plate_no"]), TypeLabel(T(r["vehicle_type"]), ar),
                    ar ? $"صيانة دورية (بالعداد: {odo:N0} / {nk:N0})" : $"Service due (odometer {odo:N0} / {nk:N0})",
                    "", (nk - odo).ToString(Inv));
        }

        // The compliance side: driving licences, the last inspection that failed with
        // no pass since, and employee lines left waiting for approval.
        ComplianceInto(res, days, ar);
        return res;
    }

    // A licence is a property of the PERSON: an expiry on it is shown with the
    // vehicle they drive NOW. Alert-only: the driver check already refuses a NEW
    // allocation on an expired licence, so nothing here re-blocks.
    public static void ComplianceInto(DataTable res, int days, bool ar)
    {
        string nameC = ar ? "full_name_ar" : "full_name_en";
        // The plate comes from the driver's currently Active allocation, whatever the licence
        // date. A blank employee number falls back to emp_code.
        foreach (DataRow dr in DatabaseHelper.ExecuteQuery($@"SELECT d.code, d.emp_code, d.license_expiry, d.status,
                    ISNULL(NULLIF(e.ee_no,''), d.emp_code) + ' — ' + ISNULL(NULLIF(e.{nameC},''), ISNULL(e.full_name_en, e.full_name_ar)) AS nm,
                    (SELECT TOP 1 v.plate_no FROM fleet_assignments a LEFT JOIN fleet_vehicles v ON v.code = a.vehicle_code WHERE a.driver_emp = d.emp_code AND a.status = 'Active' AND {NotDel("a.")}) AS plate
                FROM fleet_drivers d LEFT JOIN employees e ON e.emp_code = d.emp_code WHERE {NotDel("d.")}").Rows)
        {
            DateTime? exp = Dt(dr["license_expiry"]);
            if (!exp.HasValue) continue;
            int left = (exp.Value.Date - DateTime.Today).Days;
            if (left > days) continue;
            string plate = T(dr["plate"]);
            // The blocking wording is used only when the licence is already past and the driver
            // still holds an allocation. In this row the code column holds the driver code, not a
            // vehicle code.
            res.Rows.Add(T(dr["code"]), plate.Length > 0 ? plate : "—", "👤 " + T(dr["nm"]),
                plate.Length > 0 && left < 0 ? (ar ? "⛔ رخصة منتهية وهو مخصَّص لمركبة" : "⛔ Licence expired while allocated")
                                              : (ar ? "انتهاء رخصة القيادة" : "Driving licence expiry"),
                exp.Value.ToString("yyyy-MM-dd"), left.ToString(Inv));
        }

        // One row per vehicle whose most recent inspection was a failure (MAX date,
        // not just "there's a Fail row" — a Fail followed by a Pass is clear now).
        foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"SELECT v.code, v.plate_no, v.vehicle_type, l.log_date, l.result FROM fleet_vehicles v
                CROSS APPLY (SELECT TOP 1 log_date, result FROM fleet_logs x WHERE x.vehicle_code = v.code AND x.log_type = 'Inspection' AND {NotDel("x.")} ORDER BY x.log_date DESC, x.created_date DESC) l
                WHERE {NotDel("v.")} AND ISNULL(v.status,'') <> 'Disposed' AND l.result = 'Fail'").Rows)
        {
            DateTime? when = Dt(r["log_date"]);
            res.Rows.Add(T(r["code"]), T(r["plate_no"]), TypeLabel(T(r["vehicle_type"]), ar),
                ar ? "❌ آخر فحص غير مطابق ولم يُسجَّل فحص مطابق بعده" : "❌ Last inspection failed, no pass since",
                when.HasValue ? when.Value.ToString("yyyy-MM-dd") : "", when.HasValue ? (when.Value.Date - DateTime.Today).Days.ToString(Inv) : "");
        }

        // Stale pending approvals — a line the company hasn't answered moves nothing.
        foreach (DataRow r in DatabaseHelper.ExecuteQuery($@"SELECT l.vehicle_code, v.plate_no, v.vehicle_type, COUNT(*) AS n, MIN(l.log_date) AS oldest FROM fleet_logs l LEFT JOIN fleet_vehicles v ON v.code = l.vehicle_code
                WHERE {NotDel("l.")} AND l.ded_status = 'Pending' AND l.log_date <= DATEADD(DAY, -7, CAST(GETDATE() AS DATE)) GROUP BY l.vehicle_code, v.plate_no, v.vehicle_type").Rows)
        {
            DateTime? oldest = Dt(r["oldest"]);
            res.Rows.Add(T(r["vehicle_code"]), T(r["plate_no"]), TypeLabel(T(r["vehicle_type"]), ar),
                ar ? $"⏳ {I(r["n"])} بند على الموظفين بانتظار اعتماد الموارد البشرية أكثر من 7 أيام"
                   : $"⏳ {I(r["n"])} employee line(s) awaiting HR approval for over 7 days",
                oldest.HasValue ? oldest.Value.ToString("yyyy-MM-dd") : "",
                oldest.HasValue ? (oldest.Value.Date - DateTime.Today).Days.ToString(Inv) : "");
        }
    }

    // ── deployment ───────────────────────────────────────────────────────
    // Per project: the active vehicles it runs, their seats, and the workers
    // currently assigned to it.
    public static DataTable TransportByProject(bool ar)
    {
        EnsureLocal();
        string nameC = ar ? "aname" : "ename";
        // A project is listed if it has any live vehicle in any status, or active manpower. The
        // counts include only Active vehicles, so a project whose vehicles are all in the workshop
        // shows 0.
        return DatabaseHelper.ExecuteQuery($@"SELECT p.code, ISNULL(NULLIF(p.{nameC},''), p.aname) AS pname,
                    (SELECT COUNT(*) FROM fleet_vehicles v WHERE v.project_code = p.code AND v.status = 'Active' AND {NotDel("v.")}) AS vehicles,
                    (SELECT ISNULL(SUM(ISNULL(v.capacity,0)),0) FROM fleet_vehicles v WHERE v.project_code = p.code AND v.status = 'Active' AND {NotDel("v.")}) AS seats,
                    (SELECT COUNT(*) FROM project_manpower_assign a WHERE a.project_code = p.code AND a.status = 'Active' AND {NotDel("a.")}) AS workers
                FROM projects p WHERE ISNULL(p.is_deleted,0) = 0
                  AND (EXISTS (SELECT 1 FROM fleet_vehicles v WHERE v.project_code = p.code AND {NotDel("v.")})
                    OR EXISTS (SELECT 1 FROM project_manpower_assign a WHERE a.project_code = p.code AND a.status = 'Active' AND {NotDel("a.")}))
                ORDER BY p.code");
    }

    // ── cost per vehicle ─────────────────────────────────────────────────
    public static DataTable CostByVehicle(DateTime from, DateTime to)
    {
        EnsureLocal();
        // The date filter sits in the join, so a vehicle with no logs in the window still appears
        // with zeros. emp_amt counts both Pending and Approved lines. co_fines treats a NULL
        // bearer as Company. Rent is the monthly figure, not prorated to the window.
        return DatabaseHelper.ExecuteQuery($@"SELECT v.code, v.plate_no, v.vehicle_type, v.project_code, ISNULL(v.monthly_rent,0) AS rent,
                    ISNULL(SUM(CASE WHEN l.log_type = 'Fuel' THEN l.amount END),0) AS fuel, ISNULL(SUM(CASE WHEN l.log_type = 'Fuel' THEN l.liters END),0) AS liters,
                    ISNULL(SUM(CASE WHEN l.log_type = 'Maintenance' THEN l.amount END),0) AS maint,
                    ISNULL(SUM(CASE WHEN l.log_type IN ('Accident','Fine') AND ISNULL(l.bearer,'Company') = 'Company' THEN l.amount END),0) AS co_fines,
                    ISNULL(SUM(CASE WHEN l.log_type IN ('Accident','Fine','Maintenance') AND l.bearer = 'Employee' AND ISNULL(l.ded_status,'') <> 'Rejected' THEN l.amount END),0) AS emp_amt
                FROM fleet_vehicles v
                LEFT JOIN fleet_logs l ON l.vehicle_code = v.code AND {NotDel("l.")} AND l.log_date BETWEEN {DS(from)} AND {DS(to)}
                WHERE {NotDel("v.")}
                GROUP BY v.code, v.plate_no, v.vehicle_type, v.project_code, v.monthly_rent
                ORDER BY v.plate_no");
    }
}
