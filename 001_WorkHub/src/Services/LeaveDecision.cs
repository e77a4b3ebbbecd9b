using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Leaves.Leaves2;

namespace Work_Hub.Services;

/// <summary>Shared approve/reject/reopen logic for leave-request decisions. Used by BOTH the
/// from-Leaves dialog (Leaves 2 page) and the from-Applications inline action, so they can
/// never drift apart. The caller decides the management scope; this class just performs the
/// decision and keeps leave_balances consistent.</summary>
public static class LeaveDecision
{
    /// <summary>
    /// A null value becomes "" before escaping, so SQL literals never contain null.
    /// </summary>
    private static string S(string v) => DatabaseHelper.SafeString(v ?? "");
    private static SyncService? Sync()
    { try { return string.IsNullOrEmpty(App.dbConns) ? null : new SyncService(App.dbConns); } catch { return null; } }

    /// <summary>balance_year of a leave start date (calendar year, matches Leaves 2).</summary>
    public static int YearOf(DateTime? start) => start?.Year ?? DateTime.Today.Year;

    /// <summary>Adjust pending/remaining by ±days for an exact (employee, type, year) balance.
    /// Returns false when no matching balance row exists.</summary>
    public static bool Reserve(string emp, string leaveType, int year, decimal days, int sign)
    {
        // Zero or negative days, or a missing employee or type, is a no-op reported as success.
        // Reopen therefore does not flag noBalance for a 0-day request.
        if (days <= 0 || string.IsNullOrEmpty(emp) || string.IsNullOrEmpty(leaveType)) return true;
        // Invariant culture keeps the decimal separator as "." inside the SQL text, whatever the
        // UI culture.
        string du = days.ToString(Inv);
        string where = $"emp_id = N'{S(emp)}' AND leave_type_id = N'{S(leaveType)}' AND balance_year = {year}";
        // Any sign other than positive releases days. On release, pending is clamped at 0 but
        // remaining is always credited in full.
        string set = sign > 0
            ? $"pending_days = ISNULL(pending_days,0) + {du}, remaining_days = ISNULL(remaining_days,0) - {du}"
            : $"pending_days = CASE WHEN ISNULL(pending_days,0) - {du} < 0 THEN 0 ELSE ISNULL(pending_days,0) - {du} END, remaining_days = ISNULL(remaining_days,0) + {du}";
        int n = DatabaseHelper.ExecuteNonQuery(
            $"UPDATE leave_balances SET {set}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE {where}");
        // 0 rows means no balance row for that exact year. Nothing is pushed to the parent in that
        // case.
        if (n <= 0) return false;
        PushBalance(emp, leaveType, year);   // connected parent: pending/remaining changed
        return true;
    }

    /// <summary>Push the authoritative taken/pending/remaining values to the parent (idempotent UPDATE).</summary>
    private static void PushBalance(string emp, string leaveType, int year)
    {
        // With no connection string, or a SyncService that fails to construct, changes stay local
        // only.
        var sync = Sync(); if (sync == null) return;
        var b = DatabaseHelper.ExecuteQuery(
            $"SELECT TOP 1 taken_days, pending_days, remaining_days FROM leave_balances WHERE emp_id = N'{S(emp)}' AND leave_type_id = N'{S(leaveType)}' AND balance_year = {year}");
        if (b.Rows.Count == 0) return;
        // The same object serves as keys and data. The balance row is identified by (emp_id,
        // leave_type_id, balance_year), not by Id, which is passed as 0.
        var u = new { emp_id = emp, leave_type_id = leaveType, balance_year = year,
            taken_days = b.Rows[0]["taken_days"], pending_days = b.Rows[0]["pending_days"], remaining_days = b.Rows[0]["remaining_days"] };
        sync.TrackUpdate("leave_balances", 0, u, u);
    }

    /// <summary>Load a full request by code (null if missing).</summary>
    public static LeaveRequestItem? Load(string requestCode)
    {
        // Language 0 selects aname. A NULL in the chosen column falls back to aname.
        string col = App.Language == 0 ? "aname" : "ename";
        var t = DatabaseHelper.ExecuteQuery($@"SELECT TOP 1 r.Id, r.request_code, r.emp_id, r.leave_type_id, ISNULL(lt.{col}, ISNULL(lt.aname,'')) AS lt_name,
                    r.start_date, r.end_date, ISNULL(r.total_days,0) AS total_days, ISNULL(r.status,'') AS status,
                    ISNULL(CAST(r.delegate_emp_id AS NVARCHAR(20)),'') AS del_emp
                FROM leave_requests r
                LEFT JOIN leave_types lt ON CAST(lt.code AS NVARCHAR(20)) = CAST(r.leave_type_id AS NVARCHAR(20))
                WHERE r.request_code = N'{S(requestCode)}'");
        if (t.Rows.Count == 0) return null;
        DataRow r = t.Rows[0];
        return new LeaveRequestItem { RequestId = Convert.ToInt32(r["Id"]),
            RequestCode = r["request_code"]?.ToString() ?? "", EmployeeId = r["emp_id"]?.ToString() ?? "",
            LeaveTypeId = r["leave_type_id"]?.ToString() ?? "", LeaveTypeName = r["lt_name"]?.ToString() ?? "",
            StartDate = r["start_date"] == DBNull.Value ? null : Convert.ToDateTime(r["start_date"]),
            EndDate = r["end_date"] == DBNull.Value ? null : Convert.ToDateTime(r["end_date"]),
            TotalDays = Convert.ToDecimal(r["total_days"]), Status = r["status"]?.ToString() ?? "",
            DelegateEmpId = r["del_emp"]?.ToString() ?? "" };
    }

    /// <summary>Re-read the status straight from SQL so a decision based on a stale row can
    /// never apply.</summary>
    private static string CurrentStatus(string requestCode) =>
        DatabaseHelper.ExecuteScalar<string>(
            $"SELECT TOP 1 ISNULL(status,'') FROM leave_requests WHERE request_code = N'{S(requestCode)}'") ?? "";

    /// <summary>Approve: status + approver (and optionally the delegate), convert pending to
    /// taken on the balance, create leave_history. A request that is no longer Pending means
    /// another actor or device already decided it — refuse then so two opposite decisions can
    /// never both apply. Returns false when refused.</summary>
    public static bool Approve(LeaveRequestItem item, string? delegateEmpId = null, string? delegatePhone = null)
    {
        // Only an exact "Pending" passes. An empty string from a missing request also refuses.
        if (CurrentStatus(item.RequestCode) != "Pending") return false;
        var sync = Sync();
        // The trailing comma lets the delegate columns sit in front of approved_by in the SET
        // list.
        string delegateSet = delegateEmpId == null ? "" : LeaveDelegateWindow.SqlSet(delegateEmpId, delegatePhone ?? "") + ",";
        DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_requests SET status='Approved', {delegateSet}
                approved_by={App.UserCode}, approval_date=GETDATE(),
                modified_by={App.UserCode}, modified_date=GETDATE(),
                Iding={App.UserCode}, pc_nm=N'{S(Environment.MachineName)}'
                WHERE request_code=N'{S(item.RequestCode)}'");
        if (sync != null)
        {
            if (delegateEmpId == null)
                sync.TrackUpdate("leave_requests", item.RequestId, new { request_code = item.RequestCode, status = "Approved" }, new { request_code = item.RequestCode, status = "Approved" });
            else
            {
                var d = new { request_code = item.RequestCode, status = "Approved", delegate_emp_id = delegateEmpId, delegate_phone = delegatePhone ?? "" };
                sync.TrackUpdate("leave_requests", item.RequestId, d, d);
            }
        }
        // A request without a start date is booked to the current calendar year.
        int year = YearOf(item.StartDate);
        // Casual carve-out. The casual part of the request is CONSUMED from the casual
        // balance (taken += casual portion); only the annual remainder converts
        // pending → taken. Flag off / not eligible → casualDays = 0 (annual statements use
        // the full days).
        var split = CasualPart(item, year, sync);
        string ds = item.TotalDays.ToString(Inv);
        string dm = split.days.ToString(Inv);          // casual part (0 when off)
        // The annual share is TotalDays minus the casual part. Pending is released by the full
        // TotalDays (ds), while remaining gets back only the casual part (dm), because that part
        // is charged to the casual balance instead.
        string da = (item.TotalDays - split.days).ToString(Inv);  // annual share consumed
        // Worked example: annual remaining is 3, and a 5-day request reserved at request time left
        // remaining -2 and pending 5. CasualPart then finds a shortfall of 2, and the casual
        // balance has 4. So this UPDATE adds taken +3, lowers pending to 0 and raises remaining to
        // 0 (-2 + 2). The casual UPDATE below then adds taken +2 and lowers remaining to 2.
        DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_balances SET
                taken_days = ISNULL(taken_days,0) + {da},
                pending_days = CASE WHEN ISNULL(pending_days,0) - {ds} < 0 THEN 0 ELSE ISNULL(pending_days,0) - {ds} END,
                remaining_days = ISNULL(remaining_days,0) + {dm},
                modified_by = {App.UserCode}, modified_date = GETDATE()
                WHERE emp_id = N'{S(item.EmployeeId)}' AND leave_type_id = N'{S(item.LeaveTypeId)}' AND balance_year = {year}");
        PushBalance(item.EmployeeId, item.LeaveTypeId, year);
        // The second UPDATE targets the casual type's balance row for the same year. If that row
        // is missing, this is a silent no-op.
        if (split.days > 0)
        {
            DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_balances SET
                    taken_days = ISNULL(taken_days,0) + {dm}, remaining_days = ISNULL(remaining_days,0) - {dm},
                    modified_by = {App.UserCode}, modified_date = GETDATE()
                    WHERE emp_id = N'{S(item.EmployeeId)}' AND leave_type_id = N'{S(split.typeId)}' AND balance_year = {year}");
            PushBalance(item.EmployeeId, split.typeId, year);
        }
        // Called with 0 it removes a stale note, so re-approving after a reopen without a split
        // leaves the notes clean.
        SetSplitNote(item, split.days, sync);
        item.Status = "Approved";
        AddToHistory(item, sync, split.days, split.name);   // the Leaves2 calendar renders leave_history
        LeaveStatusService.ReconcileAll();   // approval for today/past → reflect on leaving_job now
        return true;
    }

    /// <summary>Reject: status + reason, release pending balance.</summary>
    public static bool Reject(LeaveRequestItem item, string reason)
    {
        if (CurrentStatus(item.RequestCode) != "Pending") return false;
        var sync = Sync();
        DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_requests SET status='Rejected',
                rejection_reason=N'{S(reason)}', approved_by={App.UserCode}, approval_date=GETDATE(),
                modified_by={App.UserCode}, modified_date=GETDATE(),
                Iding={App.UserCode}, pc_nm=N'{S(Environment.MachineName)}'
                WHERE request_code=N'{S(item.RequestCode)}'");
        if (sync != null)
            sync.TrackUpdate("leave_requests", item.RequestId, new { request_code = item.RequestCode, status = "Rejected", rejection_reason = reason }, new { request_code = item.RequestCode, status = "Rejected", rejection_reason = reason });
        // The return value is ignored, so a missing balance row does not block the rejection.
        Reserve(item.EmployeeId, item.LeaveTypeId, YearOf(item.StartDate), item.TotalDays, -1);
        item.Status = "Rejected";
        item.RejectionReason = reason;
        return true;
    }

    /// <summary>Why a rejected request cannot be reopened right now — or "" when it can.
    /// HR rule: a request cannot be reopened while the employee already has ANY approved —
    /// or still pending — leave overlapping its dates. Date overlap covers same-type
    /// requests by definition.</summary>
    public static string ReopenBlock(LeaveRequestItem item, int language)
    {
        // Without both dates there is no range to compare, so reopening is never blocked.
        if (item.StartDate == null || item.EndDate == null) return "";
        var t = DatabaseHelper.ExecuteQuery(
            $@"SELECT TOP 1 request_code, status FROM leave_requests
                WHERE emp_id = N'{S(item.EmployeeId)}' AND status IN ('Approved','Pending')
                  AND start_date <= '{item.EndDate.Value.ToString("yyyy-MM-dd", Inv)}' AND end_date >= '{item.StartDate.Value.ToString("yyyy-MM-dd", Inv)}'
                  AND request_code <> N'{S(item.RequestCode)}'");
        // TOP 1 means only the first conflicting request is named, even when several overlap.
        if (t.Rows.Count == 0) return "";
        string other = t.Rows[0]["request_code"]?.ToString() ?? "";
        string st = t.Rows[0]["status"]?.ToString() ?? "";
        return language == 0
            ? $"لا يمكن إعادة فتح الطلب: يوجد طلب إجازة ({(st == "Approved" ? "معتمد" : "قيد الانتظار")}) للموظف في الفترة نفسها\nرقم الطلب: {other}"
            : $"Cannot reopen: the employee has an overlapping leave request ({st})\nRequest: {other}";
    }

    /// <summary>Reopen a rejected request → back to Pending and re-reserve its days.
    /// Clears rejection_reason; the previous reason is kept in the activity log.
    /// Returns false + noBalance=true when no balance row exists.</summary>
    public static bool Reopen(LeaveRequestItem item, out bool noBalance)
    {
        noBalance = false;
        // The status='Rejected' condition makes the check and the change a single statement. n ==
        // 0 means the request is no longer Rejected and nothing changed.
        int n = DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_requests SET status='Pending', rejection_reason=N'',
                approved_by=NULL, approval_date=NULL,
                modified_by={App.UserCode}, modified_date=GETDATE(),
                Iding={App.UserCode}, pc_nm=N'{S(Environment.MachineName)}'
                WHERE request_code=N'{S(item.RequestCode)}' AND status='Rejected'");
        if (n <= 0) return false;
        var sync = Sync();
        if (sync != null)
            sync.TrackUpdate("leave_requests", item.RequestId, new { request_code = item.RequestCode, status = "Pending", rejection_reason = "" }, new { request_code = item.RequestCode, status = "Pending", rejection_reason = "" });
        // The request is already Pending at this point. noBalance only reports that no (employee,
        // type, year) balance row received the reservation.
        noBalance = !Reserve(item.EmployeeId, item.LeaveTypeId, YearOf(item.StartDate), item.TotalDays, +1);
        // Previous rejection reason → activity log (general log; no leave_requests column holds it).
        try { ActivityLog.Add("REOPEN", "leave_requests", item.RequestCode, $"{item.EmployeeId} | {item.StartDate:yyyy-MM-dd} | {item.RejectionReason}", ""); } catch { }
        item.Status = "Pending";
        item.RejectionReason = "";
        return true;
    }

    /// <summary>Cancel an APPROVED request (from history): set Cancelled, restore taken days,
    /// and soft-delete the linked leave_history row so it disappears from Work Record.</summary>
    public static bool CancelApproved(LeaveRequestItem item, string reason)
    {
        if (CurrentStatus(item.RequestCode) != "Approved") return false;
        var sync = Sync();
        DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_requests SET status='Cancelled', rejection_reason=N'{S(reason)}',
                modified_by={App.UserCode}, modified_date=GETDATE(), Iding={App.UserCode}, pc_nm=N'{S(Environment.MachineName)}'
                WHERE request_code=N'{S(item.RequestCode)}' AND status='Approved'");
        if (sync != null)
            sync.TrackUpdate("leave_requests", item.RequestId, new { request_code = item.RequestCode, status = "Cancelled", rejection_reason = reason }, new { request_code = item.RequestCode, status = "Cancelled", rejection_reason = reason });
        if (item.TotalDays > 0)
        {
            // Restore the CASUAL part to the casual bucket and the rest to the annual one
            // (mirror of Approve). casualDays comes from the request's own casual history
            // row — unknown for pre-flag approvals, which restore fully to annual as before.
            decimal casualDays = 0;
            try
            {
                // This must run before the history soft-delete below. That step also marks the -C
                // card deleted, and this query ignores deleted rows. The sum is clamped to the
                // range 0..TotalDays.
                var csum = DatabaseHelper.ExecuteScalar<object>(
                    $"SELECT SUM(ISNULL(total_days_taken,0)) FROM leave_history WHERE code = N'{S(CasualHistCode(item))}' AND ISNULL(is_deleted,0) = 0");
                if (csum != null && csum != DBNull.Value)
                    casualDays = Math.Min(Math.Max(Convert.ToDecimal(csum), 0), item.TotalDays);
            }
            catch { }
            // If no casual leave type resolves now, the whole request is restored to the annual
            // balance.
            var ct = casualDays > 0 ? CasualType() : ("", "");
            if (ct.Item1.Length == 0) casualDays = 0;
            int year = YearOf(item.StartDate);
            // Mirror of Approve. With TotalDays 5 and a casual part of 2, annual gets taken -3 and
            // remaining +3, and casual gets taken -2 and remaining +2. taken_days never drops
            // below 0, but remaining is always credited in full.
            string dAnnual = (item.TotalDays - casualDays).ToString(Inv);
            DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_balances SET
                    taken_days = CASE WHEN ISNULL(taken_days,0) - {dAnnual} < 0 THEN 0 ELSE ISNULL(taken_days,0) - {dAnnual} END,
                    remaining_days = ISNULL(remaining_days,0) + {dAnnual},
                    modified_by = {App.UserCode}, modified_date = GETDATE()
                    WHERE emp_id = N'{S(item.EmployeeId)}' AND leave_type_id = N'{S(item.LeaveTypeId)}' AND balance_year = {year}");
            PushBalance(item.EmployeeId, item.LeaveTypeId, year);
            if (casualDays > 0)
            {
                string dc = casualDays.ToString(Inv);
                DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_balances SET
                        taken_days = CASE WHEN ISNULL(taken_days,0) - {dc} < 0 THEN 0 ELSE ISNULL(taken_days,0) - {dc} END,
                        remaining_days = ISNULL(remaining_days,0) + {dc},
                        modified_by = {App.UserCode}, modified_date = GETDATE()
                        WHERE emp_id = N'{S(item.EmployeeId)}' AND leave_type_id = N'{S(ct.Item1)}' AND balance_year = {year}");
                PushBalance(item.EmployeeId, ct.Item1, year);
            }
        }
        // Soft-delete the linked leave_history row(s) (same convention as the Delete History flow).
        try
        {
            // This picks up every live row carrying this request_code, including the casual -C
            // card, so both cards disappear together.
            var hist = DatabaseHelper.ExecuteQuery(
                $"SELECT Id, code FROM leave_history WHERE request_code=N'{S(item.RequestCode)}' AND ISNULL(is_deleted,0)=0");
            foreach (DataRow hr in hist.Rows)
            {
                string hcode = hr["code"]?.ToString() ?? "";
                DatabaseHelper.ExecuteNonQuery($"UPDATE leave_history SET is_deleted=1 WHERE Id={Convert.ToInt32(hr["Id"])}");
                // The parent row is keyed by code, so a row without a code is soft-deleted locally
                // only.
                if (sync != null && hcode.Length > 0)
                    sync.TrackUpdate("leave_history", Convert.ToInt32(hr["Id"]), new Dictionary<string, object?> { { "code", hcode } }, new { code = hcode, is_deleted = true });
            }
        }
        catch { }
        try { ActivityLog.Add("CANCEL", "leave_requests", item.RequestCode, $"{item.EmployeeId} | {item.StartDate:yyyy-MM-dd} | {reason}", ""); } catch { }
        item.Status = "Cancelled";
        LeaveStatusService.ReconcileAll();   // lifts job_status_id if this was leave-today's request
        return true;
    }

    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>leave_history code of an item's casual-part card (split-day feature).</summary>
    private static string CasualHistCode(LeaveRequestItem item) =>
        $"LH-{item.EmployeeId}-REQ-{item.RequestCode}-C";

    /// <summary>Is the casual carve-out enabled? GridColumnLayout key
    /// "leave_casual_split" = 1. Default OFF.</summary>
    public static bool CasualSplitOn
    {
        // Any failure reading the setting counts as off.
        get { try { return GridColumnLayout.GetCompany(CasualSplitKey) == "1"; } catch { return false; } }
    }
    public const string CasualSplitKey = "leave_casual_split";

    /// <summary>The casual leave_type {code, display name} (is_active + is_paid), else ("","").</summary>
    public static (string code, string label) CasualType()
    {
        try
        {
            var t = DatabaseHelper.ExecuteQuery(
                @"SELECT code, ISNULL(aname, '') AS aname, ISNULL(ename, '') AS ename FROM leave_types
                    WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')
                      AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_paid)), '1') IN ('1','true') ORDER BY code");
            foreach (System.Data.DataRow r in t.Rows)
            {
                string code = r["code"]?.ToString()?.Trim() ?? "";
                string an = r["aname"]?.ToString() ?? "", en = r["ename"]?.ToString() ?? "";
                // Specifically the casual carve-out: "Casual / عارضة". Never unpaid.
                string all = (an + " " + en).ToUpperInvariant();
                // The unpaid check runs first, so a type named with both words is skipped. The
                // lowest matching code wins.
                if (all.Contains("UNPAID") || an.Contains("بدون")) continue;
                if (all.Contains("CASUAL") || an.Contains("عارض"))
                    return (code, en.Trim().Length > 0 ? en.Trim() : an.Trim());
            }
        }
        catch { }
        return ("", "");
    }

    /// <summary>Remaining days of an exact (employee, type, year) balance row.</summary>
    private static decimal? BalRemaining(string emp, string type, int year)
    {
        var t = DatabaseHelper.ExecuteQuery(
            $@"SELECT TOP 1 ISNULL(remaining_days,0) AS r FROM leave_balances WHERE emp_id = N'{S(emp)}' AND leave_type_id = N'{S(type)}' AND balance_year = {year}");
        return t.Rows.Count > 0 ? Convert.ToDecimal(t.Rows[0]["r"]) : null;
    }

    /// <summary>Casual carve-out: how much of an APPROVING request's days should be
    /// consumed from the employee's CASUAL balance instead of their annual one. Rule: salary-
    /// paid Annual/سنوي only; casual = the portion of Annual remaining BELOW zero at approval
    /// time, capped at the casual balance.
    /// Returns ("", "", 0) whenever the flag is off or nothing qualifies → callers fall
    /// back to their previous behaviour.</summary>
    private static (string typeId, string name, decimal days) CasualPart(LeaveRequestItem item, int year, SyncService? sync)
    {
        var none = ("", "", 0m);
        try
        {
            if (item.TotalDays <= 0 || !CasualSplitOn) return none;
            var t = DatabaseHelper.ExecuteQuery(
                $"SELECT ISNULL(aname,'') an, ISNULL(ename,'') en, ISNULL(LOWER(CONVERT(VARCHAR(10), is_paid)),'1') ip " +
                $"FROM leave_types WHERE CAST(code AS NVARCHAR(20)) = N'{S(item.LeaveTypeId)}'");
            if (t.Rows.Count == 0) return none;
            string an = t.Rows[0]["an"]?.ToString() ?? "";
            string allTypeName = (an + " " + t.Rows[0]["en"]?.ToString()).ToUpperInvariant();
            string ip = t.Rows[0]["ip"]?.ToString()?.Trim() ?? "1";
            // Only salary-paid ANNUAL qualifies (never unpaid/sick/maternity, never casual itself).
            bool isAnnual = allTypeName.Contains("ANNUAL") || an.Contains("سنوي") || an.Contains("سنوى");
            // is_paid is stored as "0" or "false" when unpaid. NULL was already mapped to "1".
            if (!isAnnual || ip == "0" || ip == "false") return none;
            var casual = CasualType();
            // The request must not itself be casual, or the days would move into the same balance
            // row.
            if (casual.Item1.Length == 0 || casual.Item1 == item.LeaveTypeId) return none;
            decimal? remaining = BalRemaining(item.EmployeeId, item.LeaveTypeId, year);
            if (remaining == null) return none;
            // annual went below zero by (total - available), and only the SHORTFALL is casual —
            // the part the employee genuinely had no annual left for.
            decimal available = Math.Max(remaining.Value + item.TotalDays, 0);
            decimal shortfall = item.TotalDays - Math.Min(item.TotalDays, available);
            if (shortfall <= 0) return none;
            decimal? casualRemaining = BalRemaining(item.EmployeeId, casual.Item1, year);
            if (casualRemaining == null)
            {
                // No casual balance row yet: create the same (type, year) shape the rest of the
                // system uses, then read the entitlement back.
                LeaveAccrualService.CreateNextPeriod(item.EmployeeId, casual.Item1, new DateTime(year, 1, 1), 0, 0, sync);
                casualRemaining = BalRemaining(item.EmployeeId, casual.Item1, year);
            }
            if (casualRemaining == null) return none;
            // A negative casual balance counts as 0, so the carve-out never exceeds the shortfall
            // or pushes casual further below zero.
            decimal days = Math.Min(shortfall, Math.Max(casualRemaining.Value, 0));
            return days > 0 ? (casual.Item1, casual.Item2, days) : none;
        }
        catch { return none; }
    }

    /// <summary>Record the casual/annual split visibly on the request text (" [text]" suffix).
    /// Positive casualDays adds the annotation; 0 removes a stale one. Idempotent.</summary>
    private static void SetSplitNote(LeaveRequestItem item, decimal casualDays, SyncService? sync)
    {
        try
        {
            string notes = DatabaseHelper.ExecuteScalar<string>(
                $"SELECT TOP 1 ISNULL(notes,'') FROM leave_requests WHERE request_code = N'{S(item.RequestCode)}'") ?? "";
            // This strips every earlier " [منها …]" annotation, along with its leading whitespace,
            // so repeated approvals never stack notes.
            string cleaned = System.Text.RegularExpressions.Regex.Replace(notes, @"\s*\[منها [^\]]*\]", "").Trim();
            if (casualDays > 0) cleaned = (cleaned + $" [منها {casualDays.ToString("0.##", Inv)} عارضة / incl. {casualDays.ToString("0.##", Inv)} casual]").Trim();
            // If nothing changed, no UPDATE and no sync entry are written.
            if (cleaned == notes) return;
            DatabaseHelper.ExecuteNonQuery($"UPDATE leave_requests SET notes = N'{S(cleaned)}' WHERE request_code = N'{S(item.RequestCode)}'");
            if (sync != null) sync.TrackUpdate("leave_requests", item.RequestId, new { request_code = item.RequestCode, notes = cleaned }, new { request_code = item.RequestCode, notes = cleaned });
        }
        catch { }
    }

    /// <summary>Keep the casual split's own history card in step with the current split:
    /// create, update type/days, or soft-delete the leftover row when the split disappears.
    /// Soft-deleted on the parent too (is_deleted).</summary>
    private static void CasualHistory(LeaveRequestItem item, SyncService? sync, decimal casualDays, string casualName)
    {
        try
        {
            string hc = CasualHistCode(item);
            var keys = new Dictionary<string, object?> { { "code", hc } };
            // The lookup ignores is_deleted, so a soft-deleted card is reused and revived
            // (is_deleted = 0) instead of duplicated.
            var found = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 Id FROM leave_history WHERE code = N'{S(hc)}'");
            int hid = found.Rows.Count > 0 ? Convert.ToInt32(found.Rows[0]["Id"]) : 0;
            if (casualDays <= 0)
            {
                // Sync is tracked only when a live row was actually flipped. Repeat calls change
                // nothing.
                if (hid > 0 && DatabaseHelper.ExecuteNonQuery($"UPDATE leave_history SET is_deleted = 1 WHERE Id = {hid} AND ISNULL(is_deleted,0) = 0") > 0
                    && sync != null)
                    sync.TrackUpdate("leave_history", hid, keys, new { code = hc, is_deleted = true });
                return;
            }
            string reqCode = "REQ-" + item.RequestCode + "-C";
            string remarks = "الجزء العارض من طلب الإجازة " + item.RequestCode;
            string label = casualName.Length > 0 ? casualName : "Casual Leave";
            string ds = casualDays.ToString(Inv);
            var data = new { code = hc, emp_code = item.EmployeeId, series_label = reqCode, leave_type = label,
                travel_from = (DateTime?)null, travel_to = (DateTime?)null, total_days_taken = casualDays,
                over_vacation_days = 0m, remarks, request_code = item.RequestCode, is_deleted = false };
            if (hid > 0)
            {
                DatabaseHelper.ExecuteNonQuery(
                    $@"UPDATE leave_history SET leave_type = N'{S(label)}', travel_from = NULL, travel_to = NULL,
                        total_days_taken = {ds}, over_vacation_days = 0, series_label = N'{S(reqCode)}', remarks = N'{S(remarks)}',
                        request_code = N'{S(item.RequestCode)}', is_deleted = 0 WHERE Id = {hid}");
                if (sync != null) sync.TrackUpdate("leave_history", hid, keys, data);
            }
            else
            {
                DatabaseHelper.ExecuteNonQuery(
                    $@"INSERT INTO leave_history
                        (code, emp_code, series_no, series_label, leave_type, travel_from, travel_to, total_days_taken, over_vacation_days, remarks, request_code, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (N'{S(hc)}', N'{S(item.EmployeeId)}', NULL, N'{S(reqCode)}', N'{S(label)}', NULL, NULL, {ds}, 0, N'{S(remarks)}', N'{S(item.RequestCode)}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Environment.MachineName)}')");
                if (sync != null)
                {
                    // The new Id is read back by code, so this assumes code is unique in
                    // leave_history.
                    int newId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM leave_history WHERE code=N'{S(hc)}'");
                    sync.TrackInsert("leave_history", newId, data);
                }
            }
        }
        catch { }
    }

    /// <summary>Insert the leave_history row, or (re)activate it if one exists for this request
    /// (e.g. it was soft-deleted or never created). Update-first upsert.</summary>
    private static void AddToHistory(LeaveRequestItem item, SyncService? sync, decimal casualDays = 0m, string casualName = "")
    {
        // These values are already escaped and are placed straight into N'…' below. Passing them
        // through S again would double-escape quotes.
        string emp = S(item.EmployeeId), reqCode = S(item.RequestCode), ltype = S(item.LeaveTypeName);
        // Emergency and unpaid leave count as over-vacation days (salary accounting).
        bool isEmergency = false;
        bool isUnpaid = false;
        var typeT = DatabaseHelper.ExecuteQuery("SELECT ISNULL(aname,'') an, ISNULL(ename,'') en, ISNULL(is_paid,1) ip FROM leave_types WHERE CAST(code AS NVARCHAR(20)) = N'" + S(item.LeaveTypeId) + "'");
        if (typeT.Rows.Count > 0)
        {
            string tan = typeT.Rows[0]["an"]?.ToString() ?? "";
            string ten = (typeT.Rows[0]["en"]?.ToString() ?? "").ToUpperInvariant();
            isEmergency = tan.Contains("طارئ") || ten.Contains("EMERGENCY");
            isUnpaid = Convert.ToInt32(typeT.Rows[0]["ip"]) == 0;
        }
        // Example: TotalDays 5 with a casual part of 2 gives this card 3 days, and the -C card
        // holds the other 2.
        decimal splitDays = item.TotalDays - casualDays;   // annual-regular part; whole request when no split
        // Only the annual-regular part counts as over-vacation, never the casual part.
        decimal over = isEmergency || isUnpaid ? splitDays : 0m;
        string newCode = "LH-" + item.EmployeeId + "-REQ-" + item.RequestCode;
        string series = "REQ-" + item.RequestCode;
        string fromSql = item.StartDate.HasValue ? $"'{item.StartDate.Value.ToString("yyyy-MM-dd", Inv)}'" : "NULL";
        string toSql = item.EndDate.HasValue ? $"'{item.EndDate.Value.ToString("yyyy-MM-dd", Inv)}'" : "NULL";
        string days = splitDays.ToString(Inv), ovr = over.ToString(Inv);

        int existingId = 0; string existingCode = newCode;
        // The casual split lives on its OWN card (…-C code): never overwrite it here.
        var found = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 Id, code FROM leave_history WHERE company_id={App.CompanyId} AND request_code=N'{reqCode}' AND RIGHT(code, 2) <> N'-C'");
        if (found.Rows.Count > 0) { existingId = Convert.ToInt32(found.Rows[0]["Id"]); existingCode = found.Rows[0]["code"]?.ToString() ?? newCode; }

        if (existingId > 0)
        {
            DatabaseHelper.ExecuteNonQuery($@"UPDATE leave_history SET
                    leave_type=N'{ltype}', travel_from={fromSql}, travel_to={toSql},
                    total_days_taken={days}, over_vacation_days={ovr}, series_label=N'{S(series)}',
                    request_code=N'{reqCode}', is_deleted=0 WHERE Id={existingId}");
            if (sync != null)
            {
                var keys = new Dictionary<string, object?> { { "code", existingCode } };
                var data = new { code = existingCode, emp_code = item.EmployeeId, series_label = series, leave_type = item.LeaveTypeName,
                    travel_from = item.StartDate, travel_to = item.EndDate, total_days_taken = splitDays, over_vacation_days = over, request_code = item.RequestCode, is_deleted = false };
                sync.TrackUpdate("leave_history", existingId, keys, data);
            }
        }
        else
        {
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO leave_history
                    (code, emp_code, series_no, series_label, leave_type, travel_from, travel_to, total_days_taken, over_vacation_days, remarks, request_code, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                    VALUES (N'{S(newCode)}', N'{emp}', NULL, N'{S(series)}', N'{ltype}', {fromSql}, {toSql}, {days}, {ovr}, N'معتمد من طلب إجازة', N'{reqCode}', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{S(Environment.MachineName)}')");
            if (sync != null)
            {
                int newId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM leave_history WHERE code=N'{S(newCode)}'");
                var data = new { code = newCode, emp_code = item.EmployeeId, series_label = series, leave_type = item.LeaveTypeName,
                    travel_from = item.StartDate, travel_to = item.EndDate, total_days_taken = splitDays, over_vacation_days = over, request_code = item.RequestCode, is_deleted = false };
                sync.TrackInsert("leave_history", newId, data);
            }
        }
        // The casual split gets its own history card (same upsert/soft-delete convention as
        // the annual card; the card above carries only the annual part of the days).
        CasualHistory(item, sync, casualDays, casualName);
    }

    // ── Visible rejection-reason prompt ──
    /// <summary>Standard reason-entry window (matches the From-Leaves dialog look). Returns true
    /// when the manager confirmed (reason may be empty).</summary>
    public static bool AskRejectReason(Window? owner, int language, out string reason)
    {
        bool ar = language == 0;
        var w = new Window { Title = ar ? "سبب الرفض" : "Rejection reason", Width = 420, SizeToContent = SizeToContent.Height,
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            ResizeMode = ResizeMode.NoResize,
            FlowDirection = ar ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight };
        if (owner != null) w.Owner = owner;
        var sp = new StackPanel { Margin = new System.Windows.Thickness(16) };
        sp.Children.Add(new TextBlock { Text = ar ? "سبب الرفض (اختياري)" : "Rejection reason (optional)", FontWeight = System.Windows.FontWeights.SemiBold, Margin = new System.Windows.Thickness(0, 0, 0, 6) });
        var txt = new TextBox { Height = 70, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MaxLength = 500 };
        sp.Children.Add(txt);
        var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new System.Windows.Thickness(0, 10, 0, 0) };
        var ok = new Button { Content = ar ? "✗ رفض" : "✗ Reject", Width = 100, Margin = new System.Windows.Thickness(0, 0, 8, 0), IsDefault = true };
        var no = new Button { Content = ar ? "إلغاء" : "Cancel", Width = 90, IsCancel = true };
        // Only the Reject button sets DialogResult. Cancel (IsCancel) or closing the window
        // returns false.
        ok.Click += (s, e) => { w.DialogResult = true; };
        row.Children.Add(ok); row.Children.Add(no);
        sp.Children.Add(row);
        w.Content = sp;
        txt.Focus();
        bool r = w.ShowDialog() == true;
        // The reason is trimmed and may be empty. On cancel it is always "".
        reason = r ? (txt.Text?.Trim() ?? "") : "";
        return r;
    }
}
