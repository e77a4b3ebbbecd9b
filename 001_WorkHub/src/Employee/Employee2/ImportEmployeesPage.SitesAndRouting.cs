/*
 * Maps imported sheet values onto work locations, projects, managers, leave info and salary
 * increments in the local database. It mirrors each written row to the online side through
 * _syncService when that service exists. ResolveProjectSite finds or creates a project and a site
 * for a location name, keeping site codes in _siteCache for the rest of the run. PushRowByKey and
 * PushFullRow re-read a written row and queue it as an insert or update without the Id/Iding/pc_nm
 * columns, ignoring any mirror failure. EmployeeLimitAllows checks the plan limit before each new
 * employee and counts refused rows in _skippedRows.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee2
{
    public partial class ImportEmployeesPage : UserControl, IThemeable
    {
        /// <summary>
        /// حل اسم موقع العمل من شيت الموظفين → site_id.
        ///   - اسم فاضي     → NULL
        ///   - site موجود   → code بتاعه (ويتربط بالمشروع لو project_code فاضي)
        ///   - مفيش         → إنشاء موقع جديد active بالإحداثيات (0,0) باسم الموقع ومربوط بالمشروع
        /// </summary>
        private int? ResolveProjectSite(string name)
        {
            // A null name is treated as empty. A cache hit, keyed by the trimmed name, skips every
            // query.
            name = (name ?? "").Trim();
            if (name.Length == 0) return null;
            if (_siteCache.TryGetValue(name, out int c)) return c;

            try
            {
                // The flag is set before the ALTER, so the column check runs at most once per page
                // instance even if it fails.
                if (!_siteSchemaChecked)
                {
                    _siteSchemaChecked = true;
                    DatabaseHelper.ExecuteNonQuery(
                        "IF COL_LENGTH('work_locations','project_code') IS NULL " +
                        "ALTER TABLE work_locations ADD project_code NVARCHAR(20) NULL");
                }

                string esc = DatabaseHelper.SafeString(name);

                // The project is resolved, and created if absent, before the site lookup. An
                // existing site therefore still triggers project creation, and projCode may be "".
                string projCode = ResolveOrCreateProject(name);
                string esc2 = DatabaseHelper.SafeString(projCode);

                // A site matches on either its Arabic or English name. When names repeat, the
                // lowest code wins.
                var ex = DatabaseHelper.ExecuteQuery(
                    $"SELECT TOP 1 code, ISNULL(project_code, N'') AS project_code FROM work_locations " +
                    $"WHERE aname = N'{esc}' OR ename = N'{esc}' ORDER BY code");
                int siteId;
                if (ex.Rows.Count > 0)
                {
                    siteId = Convert.ToInt32(ex.Rows[0]["code"]);
                    // الموقع موجود — نربطه بالمشروع لو عمود project_code فاضي
                    if (string.IsNullOrEmpty(ex.Rows[0]["project_code"]?.ToString()) && projCode.Length > 0)
                    {
                        DatabaseHelper.ExecuteNonQuery(
                            $"UPDATE work_locations SET project_code = N'{esc2}' WHERE code = {siteId}");
                        // Mirrored as an update keyed by code, because only project_code changed.
                        PushRowByKey("work_locations", $"code = {siteId}", siteId, false, "code", siteId);
                    }
                }
                else
                {
                    // موقع جديد — الأعمدة الإجبارية: aname/ename/address/map_link (NOT NULL)
                    siteId = DatabaseHelper.ExecuteScalar<int>(
                        "SELECT ISNULL(MAX(code), 0) + 1 FROM work_locations");
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO work_locations
                        (code, aname, ename, address, map_link, latitude, longitude, geofence_radius, is_active, project_code,
                         company_id, created_by, created_date, Iding, pc_nm)
                        VALUES ({siteId}, N'{esc}', N'{esc}', N'', N'', 0, 0, 200, 1, N'{esc2}',
                         {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{DatabaseHelper.SafeString(Environment.MachineName)}')");
                    PushRowByKey("work_locations", $"code = {siteId}", siteId, true, "code", siteId);
                    AppendLog(_language == 0
                        ? $"   📍 موقع عمل جديد #{siteId}: {name} ← مشروع {projCode} (الإحداثيات تتكمّل من شاشة مواقع العمل)"
                        : $"   📍 New work location #{siteId}: {name} → project {projCode} (set coordinates in Work Locations)");
                }
                // Only successful lookups are cached. A failed name returns null and is tried
                // again on its next row.
                _siteCache[name] = siteId;
                return siteId;
            }
            catch (Exception ex)
            {
                AppendLog("   ⚠️ work_location '" + name + "': " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// إيجاد/إنشاء مشروع من اسم الموقع — بالكود أو الاسم العربي أو الإنجليزي،
        /// ولو مش موجود يتعمل مشروع جديد ويرجع كوده ("" لو فشل).
        /// </summary>
        private string ResolveOrCreateProject(string name)
        {
            // Finds a non-deleted project whose code, Arabic name or English name equals the given
            // name, taking the lowest Id. Otherwise it creates a project and returns its code, or
            // "" on failure.
            string esc = DatabaseHelper.SafeString(name);
            string code = DatabaseHelper.ExecuteScalar<string>(
                $"SELECT TOP 1 code FROM projects WHERE ISNULL(is_deleted, 0) = 0 AND (code = N'{esc}' OR aname = N'{esc}' OR ename = N'{esc}') ORDER BY Id") ?? "";
            if (code.Length > 0) return code;

            // اسم قصير من غير مسافات → يُستخدم نفسه ككود للمشروع، وإلا كود متسلسل PRJ-####
            string raw = name.Trim();
            // Example: "SiteA" becomes its own code. "North Yard 2" has spaces, so it takes the
            // PRJ-#### route. The 20-character limit matches the NVARCHAR(20) project_code column
            // that ResolveProjectSite adds to work_locations.
            if (raw.Length <= 20 && !raw.Contains(' '))
            {
                DatabaseHelper.ExecuteNonQuery(
                    $@"INSERT INTO projects (code, aname, ename, budget, completion_pct, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                   VALUES (N'{DatabaseHelper.SafeString(raw)}', N'{esc}', N'{esc}', 0, 0, 1, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{DatabaseHelper.SafeString(Environment.MachineName)}')");
                code = raw;
            }
            else
            {
                // The insert text carries an @code placeholder, and the code
                // GenerateSequentialCode returns becomes the project code.
                code = DatabaseHelper.GenerateSequentialCode("projects", "code", "PRJ-", 4,
                    $@"INSERT INTO projects (code, aname, ename, budget, completion_pct, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                   VALUES (@code, N'{esc}', N'{esc}', 0, 0, 1, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{DatabaseHelper.SafeString(Environment.MachineName)}')");
            }
            // An empty code means creation gave nothing, so there is no mirror and no log entry.
            if (string.IsNullOrWhiteSpace(code)) return "";
            // Record id 0 is passed because the row's Id is not read here.
            PushRowByKey("projects", "code = N'" + DatabaseHelper.SafeString(code) + "'", 0, true, "code", code);
            AppendLog(_language == 0 ? "   🏗️ مشروع جديد " + code + ": " + name : "   🏗️ New project " + code + ": " + name);
            return code;
        }
        /// <summary>
        /// mirror صف للأونلاين بمفتاح معين — insert أو update حسب isNew،
        /// من غير أعمدة Id/Iding/pc_nm اللوكال.
        /// </summary>
        private void PushRowByKey(string table, string whereSql, int recordId, bool isNew,
                                  string keyCol, object keyVal)
        {
            // Only the first row matching whereSql is mirrored. DBNull values become null in the
            // dictionary.
            if (_syncService == null) return;
            try
            {
                var tbl = DatabaseHelper.ExecuteQuery("SELECT * FROM " + table + " WHERE " + whereSql);
                if (tbl == null || tbl.Rows.Count == 0) return;
                DataRow row = tbl.Rows[0];
                Dictionary<string, object> dict = new Dictionary<string, object>();
                foreach (DataColumn c in tbl.Columns)
                {
                    string cn = c.ColumnName;
                    if (cn.Equals("Id", StringComparison.OrdinalIgnoreCase) ||
                        cn.Equals("Iding", StringComparison.OrdinalIgnoreCase) ||
                        cn.Equals("pc_nm", StringComparison.OrdinalIgnoreCase)) continue;
                    dict[cn] = row[c] == DBNull.Value ? (object)null : row[c];
                }
                // An update sends a one-entry key dictionary {keyCol: keyVal} next to the full
                // column set.
                if (isNew)
                    _syncService.TrackInsert(table, recordId, dict);
                else
                    _syncService.TrackUpdate(table, recordId,
                        new Dictionary<string, object> { { keyCol, keyVal } }, dict);
            }
            catch { /* mirror best-effort */ }
        }
        // ═══ ربط المدير برقم الموظف (ee_no) لما manager_id مش كود موظف ═══
        private void FixManagersByEeNo()
        {
            // Fixes employees whose manager_id matches no emp_code but equals another employee's
            // ee_no, rewriting it to that employee's emp_code. Example: manager_id "1023", with no
            // emp_code "1023" and an employee with ee_no "1023" coded EMP-00007, becomes
            // EMP-00007. A self-match is excluded. If several employees share that ee_no, each
            // joined row is applied in turn and the last one stays.
            try
            {
                var tbl = DatabaseHelper.ExecuteQuery(@"
                    SELECT e.emp_code, m.emp_code AS mgr
                    FROM employees e
                    INNER JOIN employees m ON m.ee_no = e.manager_id AND m.emp_code <> e.emp_code
                    WHERE ISNULL(e.manager_id, N'') <> N''
                      AND NOT EXISTS (SELECT 1 FROM employees x WHERE x.emp_code = e.manager_id)");
                if (tbl == null || tbl.Rows.Count == 0) return;
                foreach (System.Data.DataRow dr in tbl.Rows)
                {
                    string e = DatabaseHelper.SafeString(dr["emp_code"]?.ToString() ?? "");
                    string m = DatabaseHelper.SafeString(dr["mgr"]?.ToString() ?? "");
                    DatabaseHelper.ExecuteNonQuery($"UPDATE employees SET manager_id = N'{m}' WHERE emp_code = N'{e}'");
                    PushFullRow("employees", "emp_code = N'" + e + "'", "emp_code",
                                dr["emp_code"]?.ToString() ?? "", false);
                }
                // The count is the number of joined rows, each already written and mirrored as an
                // update.
                AppendLog(_language == 0
                    ? $"👔 ربط المديرين برقم الموظف: {tbl.Rows.Count} موظف"
                    : $"👔 Managers linked by employee number: {tbl.Rows.Count}");
            }
            catch (Exception ex) { AppendLog("⚠️ FixManagersByEeNo: " + ex.Message); }
        }

        // ═══ توجيه معلومات الإجازة والعودة (شيت Leave info) → employee_leave_info ═══
        // كل قيمة مطلوبة هنا بالاسم زي ما هي في الشيت حالياً (مفيش تعديل عليها).
        private void RouteLeaveInfo(string empCode, Dictionary<string, string> d)
        {
            // Each date passes through DateSqlOrNull, whose result is either SQL text or "NULL".
            string lastWD = DateSqlOrNull(GV(d, "last_working_day"));
            string lFrom = DateSqlOrNull(GV(d, "leave_from"));
            string lTo = DateSqlOrNull(GV(d, "leave_to"));
            string rpaid = DateSqlOrNull(GV(d, "latest_rejoining_paid_leave"));
            string remeg = DateSqlOrNull(GV(d, "latest_rejoining_emergency_leave"));
            string fDep = DateSqlOrNull(GV(d, "flight_departure_date"));
            string fRet = DateSqlOrNull(GV(d, "flight_return_date"));
            int? entitlement = IntN(GV(d, "leave_entitlement_days"));
            decimal unaccr = DecV(GV(d, "emergency_unaccrued_days"));
            decimal overv = DecV(GV(d, "over_vacation_unaccrued_days"));
            // With no dates, no entitlement and no positive unaccrued days, the method returns and
            // leaves any existing row for this employee untouched.
            if (lastWD == "NULL" && lFrom == "NULL" && lTo == "NULL" && rpaid == "NULL" && remeg == "NULL"
                && fDep == "NULL" && fRet == "NULL" && !entitlement.HasValue && unaccr <= 0 && overv <= 0) return;
            string e = DatabaseHelper.SafeString(empCode);
            // Delete-then-insert keeps one leave-info row per employee; a re-import replaces it.
            DatabaseHelper.ExecuteNonQuery("DELETE FROM employee_leave_info WHERE emp_code = N'" + e + "'");
            DatabaseHelper.ExecuteNonQuery($@"INSERT INTO employee_leave_info
                (emp_code, last_working_day, leave_from, leave_to, latest_rejoining_paid, latest_rejoining_emergency,
                 flight_departure_date, flight_return_date, leave_entitlement_days, emergency_unaccrued_days, over_vacation_unaccrued_days,
                 company_id, created_by, created_date, Iding, pc_nm)
                VALUES (N'{e}', {lastWD}, {lFrom}, {lTo}, {rpaid}, {remeg}, {fDep}, {fRet},
                 {(entitlement.HasValue ? entitlement.Value.ToString() : "NULL")}, {unaccr.ToString(_inv)}, {overv.ToString(_inv)},
                 {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{DatabaseHelper.SafeString(Environment.MachineName)}')");
            PushFullRow("employee_leave_info", "emp_code = N'" + e + "'", "emp_code", empCode, true);
        }

        // ═══ العلاوات المستوردة (حتى 5 علاوات + آخر علاوة) → salary_increments ═══
        private void RouteImportedIncrements(string empCode, Dictionary<string, string> d)
        {
            // Collects up to six increments in order: amounts 1 to 5 that are not zero, then the
            // latest increment, each with its sheet date.
            var list = new List<(decimal Amt, string Dt)>();
            for (int i = 1; i <= 5; i++)
            {
                decimal a = DecV(GV(d, "increment_amount_" + i));
                if (a != 0) list.Add((a, GV(d, "increment_date_" + i)));
            }
            // latest_increment_amount بتتضاف كآخر علاوة
            decimal latest = DecV(GV(d, "latest_increment_amount"));
            if (latest != 0) list.Add((latest, GV(d, "latest_increment_date")));
            if (list.Count == 0) return;
            string e = DatabaseHelper.SafeString(empCode);
            // Earlier imported increments are queued for online deletion by increment_code before
            // the local delete, so a re-import replaces rather than duplicates them.
            if (_syncService != null)
                foreach (DataRow r in DatabaseHelper.ExecuteQuery("SELECT increment_code FROM salary_increments WHERE emp_id = N'" + e + "' AND increment_type = N'Imported'").Rows)
                    _syncService.TrackDelete("salary_increments", 0, new { increment_code = r["increment_code"]?.ToString() ?? "" });
            DatabaseHelper.ExecuteNonQuery("DELETE FROM salary_increments WHERE emp_id = N'" + e + "' AND increment_type = N'Imported'");
            // The salary chain starts from original_gross_salary. Example: 1000 with increments
            // 100 then 50 gives rows 1000→1100 at 10% and 1100→1150 at 4.55%.
            decimal running = DecV(GV(d, "original_gross_salary"));
            foreach (var it in list)
            {
                decimal oldS = running, newS = running + it.Amt;
                running = newS;
                // A zero or negative starting salary gives 0%. Very large percentages are capped
                // at 999999.
                decimal pct = oldS > 0 ? Math.Round(it.Amt / oldS * 100m, 2) : 0;
                if (pct > 999999) pct = 999999;
                string dateSql = DateSqlOrNull(it.Dt);
                // An increment without a usable date takes the insert time.
                if (dateSql == "NULL") dateSql = "GETDATE()";
                string code = DatabaseHelper.GenerateSequentialCode("salary_increments", "increment_code", "INC-", 6,
                    $@"INSERT INTO salary_increments
                        (increment_code, emp_id, effective_date, old_basic_salary, new_basic_salary, increment_amount, increment_pct, increment_type, reason, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{e}', {dateSql}, {oldS.ToString(_inv)}, {newS.ToString(_inv)}, {it.Amt.ToString(_inv)}, {pct.ToString(_inv)}, N'Imported', N'مستورد من ملف الاستيراد', {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{DatabaseHelper.SafeString(Environment.MachineName)}')");
                if (!string.IsNullOrEmpty(code))
                    PushFullRow("salary_increments", "increment_code = N'" + DatabaseHelper.SafeString(code) + "'", "increment_code", code, true);
            }
        }

        // mirror صف كامل للأونلاين — Id السجل بيتاخد من عمود Id، والأعمدة اللوكال بتتشال
        private void PushFullRow(string table, string whereSql, string keyCol, string keyVal, bool isNew)
        {
            // Works like PushRowByKey, except that the record id is read from the row's own Id
            // column, with 0 when it is NULL.
            if (_syncService == null) return;
            try
            {
                var tbl = DatabaseHelper.ExecuteQuery("SELECT * FROM " + table + " WHERE " + whereSql);
                if (tbl == null || tbl.Rows.Count == 0) return;
                DataRow row = tbl.Rows[0];
                Dictionary<string, object> dict = new Dictionary<string, object>();
                int recordId = 0;
                foreach (DataColumn c in tbl.Columns)
                {
                    string cn = c.ColumnName;
                    if (cn.Equals("Id", StringComparison.OrdinalIgnoreCase)) { recordId = row[c] != DBNull.Value ? Convert.ToInt32(row[c]) : 0; continue; }
                    if (cn.Equals("Iding", StringComparison.OrdinalIgnoreCase) ||
                        cn.Equals("pc_nm", StringComparison.OrdinalIgnoreCase)) continue;
                    dict[cn] = row[c] == DBNull.Value ? (object)null : row[c];
                }
                if (isNew) _syncService.TrackInsert(table, recordId, dict);
                else _syncService.TrackUpdate(table, recordId, new Dictionary<string, object> { { keyCol, (object)keyVal } }, dict);
            }
            catch { /* mirror best-effort */ }
        }

        /// <summary>
        /// Central gatekeeper — بيتأكد إن الباقة تسمح بإضافة موظف جديد.
        /// لو الحد اتعدى: الصف بيتحسب skipped، ورسالة الحد بتتسجل مرة واحدة، ويرجع false.
        /// </summary>
        private bool EmployeeLimitAllows(string label)
        {
            var (canAdd, current, planMax) = SubscriptionHelper.CanAddEmployee(App.CompanyId);
            if (canAdd) return true;

            // Every refused row is counted and logged with its label. The plan-limit explanation
            // appears only before the first one.
            _skippedRows++;
            if (!_limitLogged)
            {
                _limitLogged = true;
                AppendLog(_language == 0
                    ? $"⛔ تم الوصول للحد الأقصى لعدد الموظفين فى باقتك ({current}/{planMax}) — لن يُضاف أى موظف آخر. للمزيد يلزم ترقية الاشتراك."
                    : $"⛔ Plan employee limit reached ({current}/{planMax}) — no further employees will be added. Upgrade your plan to add more.");
            }
            AppendLog(_language == 0
                ? "   ⏭️ لم يُضف (حد الباقة): " + label
                : "   ⏭️ Not added (plan limit): " + label);
            return false;
        }
    }
}
