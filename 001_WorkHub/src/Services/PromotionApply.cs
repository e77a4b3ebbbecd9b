/*
 * Applies due promotion records to employee records and reports each change to a SyncService when
 * one is given. Apply loads one promotion by code. It writes its non-empty new values (job title,
 * grade, department, ticket and family status, basic salary) to the employee row, updates the
 * basic-salary allowance and the current salary row, and moves the active manpower assignment if
 * the project changed. It then sets applied_date so the promotion is not picked up again. RunDue
 * and CountPending select promotions that are dated today or earlier, not yet applied, not
 * deleted, and not an initial-hiring reason. StampAllPending only marks such promotions as
 * applied. The company setting read by Enabled gates RunDue, and gates Apply unless force is
 * passed.
 */
using System;
using System.Data;
using System.Text;
using Work_Hub.Services;

namespace Work_Hub.Services
{
    /// <summary>
    /// يطبّق الترقيات على ملف الموظف عند بلوغ تاريخها الفعلى.
    /// يُستدعى من تسجيل الترقية + التشغيل اليومى + زر «طبّق المستحقة».
    /// </summary>
    public static class PromotionApply
    {
        public const string SettingKey = "promotion_apply_to_file";

        // إعداد الشركة: تطبيق الترقيات على ملفات الموظفين
        public static bool Enabled
        {
            get
            {
                // Only the exact value "1" enables the feature, and any exception from the lookup
                // counts as disabled.
                try { return GridColumnLayout.GetCompany(SettingKey) == "1"; }
                catch { return false; }
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside an N'...' SQL literal, e.g. O'Neil
        /// becomes O''Neil, and null becomes empty.
        /// </summary>
        private static string S(string v) => (v ?? "").Replace("'", "''");

        /// <summary>
        /// Language 0 selects Arabic messages and any other value selects English.
        /// </summary>
        private static bool Ar => App.Language == 0;

        /// <summary>عدد الترقيات المستحقة (حتى اليوم) غير المعتمدة.</summary>
        public static int CountPending()
        {
            try
            {
                                // A NULL is_deleted counts as '0', so only rows explicitly marked
                                // 1/true are excluded. Any failure is reported as zero pending.
                                return RawDb.ExecuteScalar<int>(
                    @"SELECT COUNT(*) FROM promotions WHERE applied_date IS NULL AND promo_date <= CAST(GETDATE() AS DATE)
                    AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                    AND ISNULL(reason, N'') NOT IN (N'ترقية أولى - تعيين', N'Initial - Hiring')");
            }
            catch { return 0; }
        }

        /// <summary>يختم كل الترقيات المستحقة كمعتمدة دون تطبيقها على ملف الموظف.</summary>
        public static void StampAllPending(SyncService sync)
        {
            // Marks each selected promotion as applied without touching employee data. Unlike
            // RunDue and CountPending, an exception here reaches the caller.
            foreach (DataRow r in RawDb.ExecuteQuery(
                @"SELECT promo_code FROM promotions WHERE applied_date IS NULL AND promo_date <= CAST(GETDATE() AS DATE)
                AND ISNULL(reason, N'') NOT IN (N'ترقية أولى - تعيين', N'Initial - Hiring')").Rows)
                Stamp(r["promo_code"]?.ToString() ?? "", sync);
        }

        /// <summary>تشغيل يومى: يطبّق الترقيات المستحقة غير المعتمدة.</summary>
        public static string RunDue(SyncService sync)
        {
            if (!Enabled) return "";
            DataTable dt;
            try
            {
                                // Ordering by promo_date then Id applies older promotions first,
                                // so a later promotion for the same employee overwrites their
                                // fields.
                                dt = RawDb.ExecuteQuery(
                    @"SELECT promo_code FROM promotions WHERE applied_date IS NULL AND promo_date <= CAST(GETDATE() AS DATE)
                    AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                    AND ISNULL(reason, N'') NOT IN (N'ترقية أولى - تعيين', N'Initial - Hiring') ORDER BY promo_date, Id");
            }
            catch { return ""; }
            var sb = new StringBuilder();
            foreach (DataRow r in dt.Rows)
            {
                // Empty results, such as an already-applied promotion or one without an employee,
                // are dropped. The rest become one line each.
                string svc = Apply(r["promo_code"]?.ToString() ?? "", sync);
                if (svc.Length > 0) sb.AppendLine(svc);
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// يطبّق ترقية واحدة على ملف الموظف. تاريخ الترقية فى المستقبل ⇒ تنتظر
        /// يومها (رسالة إعلام لا خطأ). الراتب يُكتب فى ملحق الراتب الأساسى
        /// والصف الحالى فى الرواتب.
        /// </summary>
        public static string Apply(string promoCode, SyncService sync, bool force = false)
        {
            if (string.IsNullOrWhiteSpace(promoCode)) return "";
            // With force the promotion is applied even when the company setting is off.
            if (!force && !Enabled) return "";
            DataRow p;
            try
            {
                // A failed lookup comes back as a ❌ message instead of throwing.
                var d = RawDb.ExecuteQuery(
                    $"SELECT TOP 1 * FROM promotions WHERE promo_code = N'{S(promoCode)}'");
                if (d.Rows.Count == 0) return "";
                p = d.Rows[0];
            }
            catch (Exception ex) { return "❌ " + ex.Message; }

            // Returns a positive id, or 0 for NULL, non-numeric, zero or negative values; 0 means
            // the field is left unchanged. Example: "7" gives 7 and "-1" gives 0.
            int Pos(string col)
            {
                var v = p[col];
                return v != DBNull.Value && int.TryParse(Convert.ToString(v, Inv), out int n) && n > 0 ? n : 0;
            }
            // Returns empty when the column is absent, so older promotion tables without these
            // columns change nothing.
            string Txt(string col) => p.Table.Columns.Contains(col) ? (p[col]?.ToString() ?? "").Trim() : "";

            // Already applied, so RunDue skips it with no message.
            if (p["applied_date"] != DBNull.Value) return "";        // اعتُمدت من قبل
            // A NULL promo_date counts as today. A future date returns the ⏳ notice without
            // stamping, so a later RunDue retries it.
            var eff = p["promo_date"] is DateTime pd ? pd.Date : DateTime.Today;
            if (eff > DateTime.Today)
                return Ar ? $"⏳ {promoCode}: تُطبَّق على ملف الموظف يوم {eff:yyyy-MM-dd}"
                     : $"⏳ {promoCode}: will be applied to the employee file on {eff:yyyy-MM-dd}";
            var emp = p["emp_id"]?.ToString() ?? "";
            // Without an employee the promotion is neither applied nor stamped.
            if (emp.Length == 0) return "";

            // done collects labels of the parts changed and issues collects error texts; both are
            // joined into the returned message.
            var done = new System.Collections.Generic.List<string>();
            var issues = new System.Collections.Generic.List<string>();
            // ── المسمى الوظيفى + الدرجة + القسم ──
            var sets = new System.Collections.Generic.List<string>();
            int jt = Pos("new_job_title_id"), jg = Pos("new_job_grade_id"), dp = Pos("new_dept_id");
            if (jt > 0) { sets.Add($"job_title_id = {jt}"); done.Add(Ar ? "المسمى" : "job title"); }
            if (jg > 0) { sets.Add($"job_grade_id = {jg}"); done.Add(Ar ? "الدرجة" : "grade"); }
            if (dp > 0) { sets.Add($"dept_id = {dp}"); done.Add(Ar ? "القسم" : "department"); }

            // ── حالة التذاكر والوضع العائلى ──
            string tk = Txt("new_ticket_status"), fk = Txt("new_family_status");
            if (tk.Length > 0) { sets.Add($"ticket_status = N'{S(tk)}'"); done.Add(Ar ? "التذاكر" : "tickets"); }
            if (fk.Length > 0) { sets.Add($"family_status = N'{S(fk)}'"); done.Add(Ar ? "الوضع العائلى" : "family status"); }

            // ── الراتب ──
            decimal newSal = p["new_salary"] != DBNull.Value ? Convert.ToDecimal(p["new_salary"]) : 0;
            // The salary label is added only after ApplySalary returns, while the other labels are
            // added when their assignment is queued.
            if (newSal > 0) sets.Add("basic_salary = " + newSal.ToString(Inv));

            try
            {
                if (sets.Count > 0)
                {
                                        // One UPDATE carries every queued assignment plus
                                        // modified_by and modified_date. An exception here also
                                        // skips the salary step and is recorded in issues.
                                        RawDb.ExecuteNonQuery(
                        $"UPDATE employees SET {string.Join(", ", sets)}, modified_by = {App.UserCode}, modified_date = GETDATE() WHERE emp_code = N'{S(emp)}'");
                    PushEmployee(emp, sync);
                }
                if (newSal > 0)
                {
                    ApplySalary(emp, newSal, eff, sync);
                    done.Add(Ar ? "الراتب" : "salary");
                }
            }
            catch (Exception ex) { issues.Add(ex.Message); }

            // ── المشروع: ترقية تغيّر مشروع الموظف ⇒ نقل من التسكين النشط
            // إلى المشروع الجديد بتاريخ الترقية ──
            string tp = p.Table.Columns.Contains("new_project_code") ? p["new_project_code"]?.ToString()?.Trim() ?? "" : "";
            if (tp.Length > 0)
                try
                {
                                        // Picks the most recent active, non-deleted assignment:
                                        // latest start_date, then highest Id.
                                        var m = RawDb.ExecuteQuery(
                        $"SELECT TOP 1 Id, CONVERT(NVARCHAR(50), project_code) AS project_code FROM project_manpower_assign " +
                        $"WHERE emp_code = N'{S(emp)}' AND status = 'Active' AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') " +
                        $"ORDER BY start_date DESC, Id DESC");
                    // When the employee is already on the target project (compared
                    // case-insensitively), nothing is done and no label is added.
                    if (m.Rows.Count == 0)
                        issues.Add(Ar ? "المشروع: لا تسكين نشط للموظف — يُسكَّن من «تسكين العمالة»" : "Project: the employee has no active assignment — assign from Manpower Assignment");
                    else if (!string.Equals(m.Rows[0]["project_code"]?.ToString(), tp, StringComparison.OrdinalIgnoreCase))
                    {
                        // The transfer takes effect on the promotion date. An empty return means
                        // success; otherwise the text, with line breaks flattened, becomes an
                        // issue.
                        var svc = Work_Hub.Projects.Projects3.ManpowerTransferWindow.Execute(
                            Convert.ToInt32(m.Rows[0]["Id"]), emp, m.Rows[0]["project_code"]?.ToString() ?? "", tp, eff,
                            (Ar ? "ترقية " : "Promotion ") + promoCode, "", "", sync, App.Language);
                        if (string.IsNullOrEmpty(svc)) done.Add(Ar ? "المشروع" : "project");
                        else issues.Add((Ar ? "المشروع: " : "Project: ") + svc.Replace("\n", " "));
                    }
                }
                catch (Exception ex) { issues.Add((Ar ? "المشروع: " : "Project: ") + ex.Message); }

            // Stamping happens even when issues were recorded, so RunDue does not retry a partly
            // applied promotion.
            Stamp(promoCode, sync);
                        // Example result: "✅ P12: applied to E5's file (job title, salary) — ⚠
                        // Project: ...".
                        return (Ar ? "✅ " + promoCode + ": طُبّقت على ملف " + emp : $"✅ {promoCode}: applied to {emp}'s file")
                         + (done.Count > 0 ? " (" + string.Join(Ar ? "، " : ", ", done) + ")" : "")
                         + (issues.Count > 0 ? " — ⚠ " + string.Join(" · ", issues) : "");
        }

        private static void ApplySalary(string emp, decimal newSal, DateTime eff, SyncService sync)
        {
            string inv(decimal c) => c.ToString(Inv);

            // ملحق الراتب الأساسى (نوع 1)
            var alw = RawDb.ExecuteQuery(
                $@"SELECT Id, code FROM employee_allowances WHERE emp_id = N'{S(emp)}' AND allowance_type_id = 1
                AND ISNULL(is_active, 1) = 1 AND ISNULL(is_deleted, 0) = 0");
            // The allowance is changed only when exactly one active type-1 allowance exists. With
            // none or several, allowances are left as they are. The same tuple is sent as key and
            // values.
            if (alw.Rows.Count == 1)
            {
                int alwId = Convert.ToInt32(alw.Rows[0]["Id"]);
                                RawDb.ExecuteNonQuery($"UPDATE employee_allowances SET amount = {inv(newSal)} WHERE Id = {alwId}");
                if (sync != null)
                {
                    var ak = (alw.Rows[0]["code"], emp, 1, newSal);
                    sync.TrackUpdate("employee_allowances", alwId, ak, ak);
                }
            }

            // الصف الحالى فى الرواتب: basic = الجديد، total = الجديد + الملحقات الأخرى،
            // ثم يُرسل للمزامنة بمفتاح (emp_id, effective_date)
            if (RawDb.ExecuteNonQuery(
                $@"UPDATE employee_salaries SET basic_salary = {inv(newSal)},
                    total_salary = {inv(newSal)} + ISNULL(housing_allowance,0) + ISNULL(transport_allowance,0) + ISNULL(phone_allowance,0) + ISNULL(other_allowance,0),
                    Iding = {App.UserCode}, pc_nm = N'{S(Environment.MachineName)}'
                WHERE emp_id = N'{S(emp)}' AND is_current = 1") > 0 && sync != null)
            {
                // Tracking happens only when the update touched a row and sync is present. The
                // total then equals the new basic plus housing, transport, phone and other
                // allowances, with NULL counted as 0. Example: 5000 + 1250 + 500 gives 6750. A
                // current row with no effective_date is not tracked.
                var cur = RawDb.ExecuteQuery(
                    $"SELECT effective_date, basic_salary, total_salary FROM employee_salaries WHERE emp_id = N'{S(emp)}' AND is_current = 1");
                if (cur.Rows.Count > 0 && cur.Rows[0]["effective_date"] != DBNull.Value)
                {
                    var sk = (emp, Convert.ToDateTime(cur.Rows[0]["effective_date"]).ToString("yyyy-MM-dd", Inv),
                              cur.Rows[0]["basic_salary"], cur.Rows[0]["total_salary"]);
                    sync.TrackUpdate("employee_salaries", 0, sk, sk);
                }
            }
        }

        // يرسل صف الموظف المعدَّل إلى المزامنة
        private static void PushEmployee(string emp, SyncService sync)
        {
            // Without sync there is nothing to report, so the row is not read.
            if (sync == null) return;
                        var t = RawDb.ExecuteQuery(
                $@"SELECT * FROM employees WHERE emp_code = N'{S(emp)}'");
            if (t.Rows.Count == 0) return;
            var r = t.Rows[0];
            // The employee is keyed by emp_code. Id is passed separately (0 when NULL), and Iding
            // and pc_nm are not sent.
            var pk = new System.Collections.Generic.Dictionary<string, object> { ["emp_code"] = emp };
            var vals = new System.Collections.Generic.Dictionary<string, object>();
            int id = 0;
            foreach (DataColumn c in t.Columns)
            {
                var n = c.ColumnName;
                if (n.Equals("Id", StringComparison.OrdinalIgnoreCase)) { id = r[c] != DBNull.Value ? Convert.ToInt32(r[c]) : 0; continue; }
                if (n.Equals("Iding", StringComparison.OrdinalIgnoreCase) || n.Equals("pc_nm", StringComparison.OrdinalIgnoreCase)) continue;
                // DBNull is converted to null so the sync receives plain values.
                vals[n] = r[c] == DBNull.Value ? null : r[c];
            }
            sync.TrackUpdate("employees", id, pk, vals);
        }

        // تمييز الاعتماد (applied_date) وإرساله للمزامنة
        private static void Stamp(string promoCode, SyncService sync)
        {
            // An empty code is ignored.
            if (promoCode.Length == 0) return;
                        // Every promotion row with this code is stamped with the server time.
                        RawDb.ExecuteNonQuery($"UPDATE promotions SET applied_date = GETDATE() WHERE promo_code = N'{S(promoCode)}'");
            if (sync != null)
            {
                // The tracked time comes from the local clock, formatted invariantly, not from the
                // GETDATE() value written above.
                var sk = (promoCode, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv));
                sync.TrackUpdate("promotions", 0, sk, sk);
            }
        }

        /// <summary>
        /// Used when numbers and dates are written into SQL or sync keys, so 1234.5 stays "1234.5"
        /// under any UI culture.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
    }
}
