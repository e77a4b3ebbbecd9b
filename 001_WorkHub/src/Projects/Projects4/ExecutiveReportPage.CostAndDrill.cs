/*
 * Builds the cost report for the executive report page at one of three drill levels: projects,
 * positions within `_proj`, or employees within `_pos`. BuildCostAsync reads the date range and
 * grouping from the page controls and loads planned headcount, monthly budgets and assignments
 * into items. It then runs one aggregate query whose rows are tagged by a set number and turns
 * everything into a note, six KPIs, an optional per-period section and a main table. Drilling
 * pushes the current level, project and position onto `_stack`, sets the page fields and reloads
 * through LoadTabAsync. BucketRange and AllBuckets share the same period-key formats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using Work_Hub.Interfaces;

namespace Work_Hub.Projects.Projects4
{
    public partial class ExecutiveReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// Reads `_level`, `_proj`, `_pos` and `_detail`, and writes `_group`, `_projNames`,
        /// `_perSal`, `_perTot` and `_perWd`, which later steps in this method depend on.
        /// </summary>
        private async Task<Model> BuildCostAsync()
        {
            // An empty date picker counts as today, and only the date part is kept, so the
            // whole-day counts below are exact.
            DateTime from = (dpFrom.SelectedDate ?? DateTime.Today).Date, to = (dpTo.SelectedDate ?? DateTime.Today).Date;
            // A reversed range is swapped rather than rejected, so the day count below is never
            // negative.
            if (to < from) (from, to) = (to, from);
            // Any other index, including -1 when nothing is selected, falls back to daily
            // grouping.
            _group = cmbGroup.SelectedIndex switch { 1 => "month", 2 => "quarter", 3 => "year", _ => "day" };
            string note = "";
            // التجميع اليومى لأكثر من شهرين يثقل العرض: ننتقل تلقائياً إلى الشهرى
            if (_group == "day" && (to - from).TotalDays > 62) { _group = "month"; cmbGroup.SelectedIndex = 1; note = Ar ? "الفترة أطول من شهرين ⇒ التجميع شهرى." : "Range is over two months ⇒ grouped monthly."; }

            // Dates go into the SQL as invariant yyyy-MM-dd, so the current culture cannot change
            // their format.
            string cc = Cc, f = from.ToString("yyyy-MM-dd", Inv), t = to.ToString("yyyy-MM-dd", Inv);
            string nc = Ar ? "aname" : "ename"; // عمود الاسم حسب اللغة
            var items = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase);
            // Creates an item the first time a key is seen. An item can therefore come from plan
            // rows, assignment rows or actual rows alone, and keys are matched case-insensitively.
            Item Get(string key) { if (!items.TryGetValue(key, out var x)) items[key] = x = new Item(key); return x; }

            if (_level == 0)
            {
                var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // The display name falls back from the language column, to aname, to the code
                // itself when the earlier values are null or empty.
                foreach (var r in await Q($@"SELECT code, COALESCE(NULLIF({nc},''), aname, code) FROM projects
                        WHERE company_code::text = '{cc}' AND COALESCE(is_deleted, false) = false", 2)) names[S(r, "f1")] = S(r, "f2");
                // Per project: a null headcount counts as 1, and the salary budget is headcount ×
                // budgeted_salary. The total uses budgeted_total when it is positive, otherwise
                // salary + allowances. For example, headcount 2, salary 1000, allowances 300 and
                // total 0 give a monthly total of 2600.
                foreach (var r in await Q(@"SELECT project_code, SUM(COALESCE(headcount,1)),
                            SUM(COALESCE(headcount,1) * COALESCE(budgeted_salary,0)),
                            SUM(COALESCE(headcount,1) * CASE WHEN COALESCE(budgeted_total,0) > 0 THEN budgeted_total ELSE COALESCE(budgeted_salary,0) + COALESCE(budgeted_allowances,0) END)
                        FROM project_manpower_plan WHERE company_code::text = '" + cc + @"' AND COALESCE(is_deleted, false) = false GROUP BY project_code", 4))
                { var x = Get(S(r, "f1")); x.Planned = I(r, "f2"); x.MonthlySal = D(r, "f3"); x.MonthlyTot = D(r, "f4"); }
                // Assigned counts distinct active employees, so one person with two active rows on
                // a project counts once.
                foreach (var r in await Q(@"SELECT project_code, COUNT(DISTINCT emp_code) FROM project_manpower_assign
                        WHERE company_code::text = '" + cc + @"' AND status = 'Active' AND COALESCE(is_deleted, false) = false GROUP BY project_code", 2)) Get(S(r, "f1")).Assigned = I(r, "f2");
                // Projects with no name row, or an empty name, show their code instead.
                foreach (var x in items.Values) x.Name = names.TryGetValue(x.Key, out var nm) && nm.Length > 0 ? nm : x.Key;
                // Cached so that items first seen in the aggregate rows can still be named after
                // the actual cost is loaded.
                _projNames = names;
            }
            else if (_level == 1)
            {
                // One row per planned position of the selected project. The job title fills the
                // name when the position description is empty, and contract_work_days is kept only
                // when it is between 1 and 7.
                foreach (var r in await Q($@"SELECT p.position_code,
                            COALESCE(NULLIF(p.position_desc,''), j.{nc}, j.aname, p.position_code),
                            COALESCE(p.headcount,1), COALESCE(p.headcount,1) * COALESCE(p.budgeted_salary,0),
                            COALESCE(p.headcount,1) * CASE WHEN COALESCE(p.budgeted_total,0) > 0 THEN p.budgeted_total ELSE COALESCE(p.budgeted_salary,0) + COALESCE(p.budgeted_allowances,0) END,
                            COALESCE(p.contract_work_days, 0)
                        FROM project_manpower_plan p
                        LEFT JOIN job_titles j ON j.company_code::text = p.company_code::text AND j.code::text = p.job_title_id::text
                        WHERE p.company_code::text = '{cc}' AND p.project_code = '{Esc(_proj)}' AND COALESCE(p.is_deleted, false) = false", 6))
                { var x = Get(S(r, "f1")); x.Name = S(r, "f2"); x.Planned = I(r, "f3"); x.MonthlySal = D(r, "f4"); x.MonthlyTot = D(r, "f5"); int pw = I(r, "f6"); if (pw > 0 && pw <= 7) x.WorkDays = pw; }
                // Assignments are grouped by plan_code, so they land on the same item as the
                // matching position_code.
                foreach (var r in await Q($@"SELECT plan_code, COUNT(DISTINCT emp_code) FROM project_manpower_assign
                        WHERE company_code::text = '{cc}' AND project_code = '{Esc(_proj)}' AND status = 'Active' AND COALESCE(is_deleted, false) = false GROUP BY plan_code", 2)) Get(S(r, "f1")).Assigned = I(r, "f2");
            }
            else
            {
                // Per-person plan values for the employee level, with a six-day working week by
                // default.
                decimal perSal = 0, perTot = 0; int wd = 6;
                // When the position is NoPos there is no plan lookup or assignment list. Items
                // then come only from the aggregate rows, and their budgets stay zero.
                if (_pos != NoPos)
                {
                    var plan = await Q($@"SELECT COALESCE(budgeted_salary,0),
                                CASE WHEN COALESCE(budgeted_total,0) > 0 THEN budgeted_total ELSE COALESCE(budgeted_salary,0) + COALESCE(budgeted_allowances,0) END,
                                COALESCE(contract_work_days, 0)
                            FROM project_manpower_plan WHERE company_code::text = '{cc}' AND project_code = '{Esc(_proj)}' AND position_code = '{Esc(_pos)}'
                              AND COALESCE(is_deleted, false) = false LIMIT 1", 3);
                    // Only the first matching plan row is read. With no row, the salary and total
                    // stay 0 and the week stays 6 days.
                    if (plan.Count > 0) { perSal = D(plan[0], "f1"); perTot = D(plan[0], "f2"); int pw = I(plan[0], "f3"); if (pw > 0 && pw <= 7) wd = pw; }
                    // Each active employee on the position becomes an item counting as one planned
                    // and one assigned.
                    foreach (var r in await Q($@"SELECT a.emp_code FROM project_manpower_assign a
                            WHERE a.company_code::text = '{cc}' AND a.project_code = '{Esc(_proj)}' AND a.plan_code = '{Esc(_pos)}'
                              AND a.status = 'Active' AND COALESCE(a.is_deleted, false) = false", 1))
                    { var x = Get(S(r, "f1")); x.Assigned = 1; x.Planned = 1; }
                }
                // Kept in fields so every employee item gets the same values later, including
                // employees seen only in the actual rows.
                _perSal = perSal; _perTot = perTot; _perWd = wd;
            }

            // The 14-column result is tagged in f3: set 1 is per item keyed by f1, set 2 is per
            // period bucket keyed by f2, and set 3 is the grand total. Any other set value is
            // ignored, and f14 > 0 marks figures as estimated.
            var agg = await Q(BuildMainSql(cc, f, t, _level, _group, _proj, _pos), 14, true);
            var buckets = new Dictionary<string, Agg>();
            var grand = new Agg();
            foreach (var r in agg)
            {
                var a = new Agg
                {
                    Emps = I(r, "f4"), Rows = I(r, "f5"), Units = D(r, "f6"), Hours = D(r, "f7"), Late = I(r, "f8"),
                    Sal = D(r, "f9"), Alw = D(r, "f10"), OtH = D(r, "f11"), OtC = D(r, "f12"), OtPendH = D(r, "f13"), Est = I(r, "f14") > 0
                };
                int set = I(r, "f3");
                // An actual row for an unknown key creates an item with no plan data.
                if (set == 1) Get(S(r, "f1")).A = a;
                else if (set == 2) buckets[S(r, "f2")] = a;
                else if (set == 3) grand = a;
            }

            // The employee level looks up names and EE numbers only for keys already collected.
            if (_level == 2 && items.Count > 0) // أسماء الموظفين + رقم EE-No
            {
                string inList = string.Join(",", items.Keys.Select(k => "'" + Esc(k) + "'"));
                foreach (var r in await Q($@"SELECT emp_code, COALESCE(full_name_ar,''), COALESCE(full_name_en,''), COALESCE(ee_no,'')
                        FROM employees WHERE company_code::text = '{cc}' AND emp_code IN ({inList})", 4))
                    if (items.TryGetValue(S(r, "f1"), out var x) is true)
                    {
                        // Prefers the name in the page language, then the other language, then the
                        // employee code. Sub falls back to the code when ee_no is empty.
                        string nm = Ar ? S(r, "f2") : S(r, "f3");
                        if (nm.Length == 0) nm = S(r, "f2").Length > 0 ? S(r, "f2") : S(r, "f3");
                        x.Name = nm.Length > 0 ? nm : x.Key; x.Sub = S(r, "f4").Length > 0 ? S(r, "f4") : x.Key;
                    }
            }

            // Fills names for items whose name still equals their key, which covers those created
            // by the aggregate rows after the first naming pass.
            if (_level == 0) // أسماء المشاريع من فهرس الصفحة (المحمّل أصلاً)
                foreach (var x in items.Values)
                    if (x.Name == x.Key && _projNames.TryGetValue(x.Key, out var nm) && nm.Length > 0) x.Name = nm;
            // The NoPos bucket at position level gets a readable label instead of its key.
            if (_level == 1 && items.TryGetValue(NoPos, out var none)) none.Name = Ar ? "غير مسكّن على هذا المشروع" : "Not assigned to this project";

            // التقديرى للفترة = (شهرى تقديرى/30) × أيام الفترة (تقريبى)
            decimal days = (decimal)((to - from).TotalDays + 1);
            // Budgets are prorated as monthly × inclusive days / 30. For example, 2600 monthly
            // over 15 days gives 1300.
            foreach (var x in items.Values)
            {
                // At employee level every row gets the same per-person monthly budget and working
                // week.
                if (_level == 2) { x.MonthlySal = _perSal; x.MonthlyTot = _perTot; x.WorkDays = _perWd; }
                x.Budget = x.MonthlyTot * days / 30;
                x.BudgetSal = x.MonthlySal * days / 30;
            }
            // Period totals sum each item's monthly figures before proration.
            decimal monthlyBudget = items.Values.Sum(x => x.MonthlyTot), monthlyBudgetSal = items.Values.Sum(x => x.MonthlySal);
            int planned = items.Values.Sum(x => x.Planned), assigned = items.Values.Sum(x => x.Assigned);
            // For a real position, the total budget follows the planned headcount rather than the
            // number of employee rows. For example, a per-person total of 1300 with headcount 3
            // gives 3900 monthly, however many employees appear.
            if (_level == 2 && _pos != NoPos) // المستوى 2: التقديرى شهرياً مضروباً فى العدد المخطط
            {
                var pp = await Q($@"SELECT COALESCE(headcount,1) FROM project_manpower_plan
                    WHERE company_code::text = '{cc}' AND project_code = '{Esc(_proj)}' AND position_code = '{Esc(_pos)}' AND COALESCE(is_deleted,false) = false LIMIT 1", 1);
                // With no plan row the headcount counts as 1.
                int cnt = pp.Count > 0 ? I(pp[0], "f1") : 1;
                monthlyBudget = _perTot * cnt;
                monthlyBudgetSal = _perSal * cnt;
                planned = cnt;
            }
            // The note joins only non-empty lines: the automatic monthly grouping message and the
            // warning about estimated actuals.
            var model = new Model { Note = string.Join("\n", new[] { note, grand.Est ? (Ar ? "⚠ الفعلى للشهور التى لم يُعتمد مسيرها تقديرى من رواتب التسكين." : "⚠ Actual cost for months without payroll is estimated from assignment salaries.") : "" }.Where(x => x.Length > 0)) };
            decimal budget = monthlyBudget * days / 30, budgetSal = monthlyBudgetSal * days / 30;
            // Expected man-days are assigned × days × working days / 7. With 10 assigned, 28 days
            // and 6 working days that gives 240, and attendance is actual units / 240 × 100, or 0
            // when nothing is expected.
            int wdN = _level == 2 ? _perWd : 6;
            decimal empDays = assigned * days * wdN / 7;
            // A positive variance means actual cost is below budget.
            decimal variance = budget - grand.Actual;
            decimal attendPct = empDays > 0 ? grand.Units / empDays * 100 : 0;
            model.Kpis.Add(new Kpi { Label = Ar ? "مخطط / مسكّن / حضر" : "Planned / Assigned / Attended", Value = $"{planned} / {assigned} / {grand.Emps}", Color = "#4F46E5" });
            model.Kpis.Add(new Kpi { Label = Ar ? "أيام العمل الفعلية" : "Actual man-days", Value = N1(grand.Units), Sub = Ar ? $"نسبة الحضور {attendPct:N0}%" : $"Attendance {attendPct:N0}%", Color = "#0EA5E9" });
            model.Kpis.Add(new Kpi { Label = Ar ? "التكلفة التقديرية" : "Budget cost", Value = Money(budget), Sub = _detail ? (Ar ? "راتب " + Money(budgetSal) + " · بدلات " + Money(budget - budgetSal) : "Salary " + Money(budgetSal) + " · Allow. " + Money(budget - budgetSal)) : "", Color = "#475569" });
            model.Kpis.Add(new Kpi { Label = Ar ? "التكلفة الفعلية" : "Actual cost", Value = Money(grand.Actual), Sub = _detail ? (Ar ? $"راتب {Money(grand.Sal)} · بدلات {Money(grand.Alw)} · إضافى {Money(grand.OtC)}" : $"Salary {Money(grand.Sal)} · Allow. {Money(grand.Alw)} · OT {Money(grand.OtC)}") : (Ar ? "منها إضافى " + Money(grand.OtC) : "incl. OT " + Money(grand.OtC)), Color = "#7C3AED" });
            // The KPI turns green at zero or above and red below zero. The percentage is shown
            // only when the budget is positive.
            model.Kpis.Add(new Kpi { Label = Ar ? "الانحراف (التقديرى − الفعلى)" : "Variance (budget − actual)", Value = Money(variance), Sub = budget > 0 ? $"{variance / budget * 100:N1}%" : "—", Color = variance >= 0 ? "#16A34A" : "#DC2626" });
            model.Kpis.Add(new Kpi { Label = Ar ? "ساعات الإضافى" : "Overtime hours", Value = N1(grand.OtH), Sub = grand.OtPendH > 0 ? (Ar ? $"معلّق {grand.OtPendH:N1} س" : $"Pending {grand.OtPendH:N1} h") : "", Color = "#F97316" });

            // إحصائية حسب الفترة (يومى/شهرى/ربعى/سنوى)
            var buckets2 = AllBuckets(from, to);
            // The period section appears for more than one bucket, or for daily grouping even when
            // the range is a single day.
            if (buckets2.Count > 1 || _group == "day")
            {
                var b = new Sec { Title = Ar ? "الإحصائية حسب الفترة" : "Statistics by period", Vertical = true }
                    .AddCol(Ar ? "الفترة" : "Period", "p", false, 120).AddCol(Ar ? "أيام العمل" : "Man-days", "u").AddCol(Ar ? "التقديرى" : "Budget", "b").AddCol(Ar ? "الفعلى" : "Actual", "a").AddCol(Ar ? "منه إضافى" : "incl. OT", "o").AddCol(Ar ? "الانحراف" : "Variance", "v")
                    .AddSer(Ar ? "تقديرى" : "Budget", "b", "#94A3B8").AddSer(Ar ? "فعلى" : "Actual", "a", "#4F46E5").AddSer(Ar ? "إضافى" : "Overtime", "o", "#F97316");
                foreach (var key in buckets2)
                {
                    // Each bucket is clipped to the selected range, so a range that starts on the
                    // 20th of a 31-day month gives that month bucket 12 days.
                    var (bFrom, bTo) = BucketRange(key, _group);
                    if (bFrom < from) bFrom = from; if (bTo > to) bTo = to;
                    // A key that BucketRange could not parse yields MinValue dates. After
                    // clipping, the end falls before the start, so the bucket gets zero days and
                    // zero budget.
                    decimal bDays = bTo >= bFrom ? (decimal)((bTo - bFrom).TotalDays + 1) : 0;
                    // Buckets with no actual rows show zero actuals, so empty periods still appear
                    // in order.
                    buckets.TryGetValue(key, out var a); a ??= new Agg();
                    // A bucket's budget is the total monthly budget prorated over that bucket's
                    // clipped days.
                    decimal bBud = monthlyBudget * bDays / 30;
                    // Daily labels keep only the day-of-month part of yyyy-MM-dd, while the Period
                    // column keeps the full key.
                    var er = new ExecRow { Key = key, Label = _group == "day" && key.Length == 10 ? key.Substring(8) : key, Bad = bBud - a.Actual < 0 };
                    er.C["p"] = key; er.C["u"] = N1(a.Units); er.C["b"] = Money(bBud); er.C["a"] = Money(a.Actual); er.C["o"] = Money(a.OtC); er.C["v"] = Money(bBud - a.Actual);
                    er.V["b"] = (double)bBud; er.V["a"] = (double)a.Actual; er.V["o"] = (double)a.OtC;
                    b.Rows.Add(er);
                }
                model.Secs.Add(b);
            }

            // القسم الرئيسى حسب المستوى
            var rows = items.Values.Where(x => x.A.Rows > 0 || x.MonthlyTot > 0 || x.Assigned > 0).OrderByDescending(x => Math.Max(x.A.Actual, x.Budget)).ToList();
            // Rows require actual attendance, a monthly budget or an assignment, and are sorted by
            // the larger of actual and budget. The drill hint appears only above the employee
            // level, because employee rows do not open.
            var s = new Sec { Main = true, Title = _level == 0 ? (Ar ? "المشاريع" : "Projects") : _level == 1 ? (Ar ? "الوظائف" : "Positions") : (Ar ? "الموظفون" : "Employees"), Hint = _level < 2 ? (Ar ? "انقر مرتين على الصف (أو على العمود فى الرسم) للتفاصيل" : "Double-click a row (or click a bar) for details") : "" };
            // Column keys must match the `er.C` entries set below. The salary and allowance
            // columns exist only in detail mode, although the cells are filled either way.
            if (_level == 2) s.AddCol(Ar ? "رقم الموظف" : "EE No", "sub", false, 100);
            s.AddCol(Ar ? "الاسم" : "Name", "name", false);
            if (_level < 2) s.AddCol(Ar ? "مخطط" : "Planned", "pl", true, 70).AddCol(Ar ? "مسكّن" : "Assigned", "as", true, 70).AddCol(Ar ? "حضر" : "Attended", "at", true, 70);
            s.AddCol(Ar ? "أيام العمل" : "Man-days", "md", true, 85).AddCol(Ar ? "الحضور" : "Attendance", "pct", true, 80).AddCol(Ar ? "التقديرى" : "Budget", "bud", true, 105).AddCol(Ar ? "الفعلى" : "Actual", "act", true, 105);
            if (_detail) s.AddCol(Ar ? "راتب" : "Salary", "sal", true, 95).AddCol(Ar ? "بدلات" : "Allow.", "alw", true, 90);
            s.AddCol(Ar ? "إضافى" : "OT cost", "otc", true, 90).AddCol(Ar ? "ساعات إضافى" : "OT hours", "oth", true, 85).AddCol(Ar ? "الانحراف" : "Variance", "var", true, 105).AddCol("%", "varp", true, 60);
            if (_level == 2) s.AddCol(Ar ? "ساعات العمل" : "Work hours", "wh", true, 85).AddCol(Ar ? "أيام تأخير" : "Late days", "late", true, 75).AddCol(Ar ? "أيام حضور" : "Days present", "dp", true, 80).AddCol(Ar ? "غياب (تقريبى)" : "Absent (approx.)", "abs", true, 95);
            s.AddSer(Ar ? "تقديرى" : "Budget", "bud", "#94A3B8").AddSer(Ar ? "فعلى" : "Actual", "act", "#4F46E5").AddSer(Ar ? "إضافى" : "Overtime", "otc", "#F97316");
            foreach (var x in rows)
            {
                var a = x.A; decimal v = x.Budget - a.Actual;
                // Expected man-days per row count one person at employee level and the assigned
                // count elsewhere, scaled by the item's working days per week.
                decimal ef = (decimal)(_level == 2 ? 1 : x.Assigned) * days * x.WorkDays / 7, attendPct2 = ef > 0 ? a.Units / ef * 100 : 0;
                var er = new ExecRow { Key = x.Key, Label = x.Name, Search = $"{x.Name} {x.Sub} {x.Key}", IsProj = _level == 0, Bad = v < 0 };
                er.C["sub"] = x.Sub.Length > 0 ? x.Sub : x.Key;
                // At employee level, someone with actual rows but no active assignment to this
                // position is flagged in the name.
                er.C["name"] = x.Name + (_level == 2 && x.Assigned == 0 ? (Ar ? " (غير مسكّن على الوظيفة)" : " (not assigned to this position)") : "");
                er.C["pl"] = x.Planned.ToString(Inv); er.C["as"] = x.Assigned.ToString(Inv); er.C["at"] = a.Emps.ToString(Inv);
                er.C["md"] = N1(a.Units); er.C["pct"] = ef > 0 ? $"{attendPct2:N0}%" : "—";
                er.C["bud"] = Money(x.Budget); er.C["act"] = Money(a.Actual); er.C["sal"] = Money(a.Sal); er.C["alw"] = Money(a.Alw); er.C["otc"] = Money(a.OtC); er.C["oth"] = N1(a.OtH);
                er.C["var"] = Money(v); er.C["varp"] = x.Budget > 0 ? $"{v / x.Budget * 100:N0}%" : "—";
                er.C["wh"] = N1(a.Hours);
                er.C["late"] = a.Late.ToString(Inv);
                er.C["dp"] = a.Rows.ToString(Inv);
                // The absence estimate is expected man-days minus days present, rounded and never
                // below zero.
                er.C["abs"] = Math.Max(0m, Math.Round(ef - a.Rows, 0)).ToString("N0", Inv);
                // The chart's actual bar is salary + allowances only, which is what the hint
                // appended below describes.
                er.V["bud"] = (double)x.Budget; er.V["act"] = (double)(a.Sal + a.Alw); er.V["otc"] = (double)a.OtC;
                if (_level < 2)
                {
                    string key = x.Key, name = x.Name;
                    // The key and name are copied into locals so the closure opens this row. The
                    // current state is pushed first so that going back can restore it.
                    er.Open = async () => { _stack.Push((_level, _proj, _pos, key, name)); await DrillAsync(_level + 1, key, "", name); };
                }
                s.Rows.Add(er);
            }
            // The overtime note is appended to any existing hint with a separator.
            s.Hint = (s.Hint.Length > 0 ? s.Hint + " · " : "") + (Ar ? "الفعلى فى الرسم بدون الإضافى (الإضافى عمود مستقل)" : "Actual bar excludes overtime (shown separately)");
            model.Secs.Add(s);
            // The sections are still returned when there are no rows, and Empty carries the
            // message to show.
            if (rows.Count == 0) model.Empty = Ar ? "لا توجد بيانات للفترة المحددة" : "No data for the selected period";
            return model;
        }

        // مسار التعمّق (مشروع › وظيفة) — BtnUp يرجع بالمستوى
        private readonly Stack<(int Level, string Proj, string Pos, string Key, string Name)> _stack = new();

        /// <summary>
        /// Level 1 selects a project and clears any position. Any other level selects a position
        /// and keeps the current project. The search is then reset, optionally pre-filled, and the
        /// tab reloads.
        /// </summary>
        private async Task DrillAsync(int level, string key, string search, string name)
        {
            if (level == 1) { _proj = key; _projName = name; _pos = _posName = ""; }
            else { _pos = key; _posName = name; }
            _level = level;
            ClearSearch();
            if (search.Length > 0) txtSearch.Text = search;
            await LoadTabAsync();
        }

        // نطاق التاريخ لكل فترة تجميع
        private static (DateTime From, DateTime To) BucketRange(string b, string group)
        {
            // Any parse failure returns a MinValue pair, which callers turn into zero days.
            try
            {
                switch (group)
                {
                    // The key formats are yyyy-MM-dd for day, yyyy for year, a year followed by Qn
                    // for quarter, and yyyy-MM for month. Quarter 3 starts in month 7 and ends the
                    // day before month 10 begins.
                    case "day": { var d = DateTime.ParseExact(b, "yyyy-MM-dd", Inv); return (d, d); }
                    case "year": { int y = int.Parse(b, Inv); return (new DateTime(y, 1, 1), new DateTime(y, 12, 31)); }
                    case "quarter": { int y = int.Parse(b.Substring(0, 4), Inv), q = int.Parse(b.Substring(b.Length - 1), Inv); var a = new DateTime(y, (q - 1) * 3 + 1, 1); return (a, a.AddMonths(3).AddDays(-1)); }
                    default: { var a = DateTime.ParseExact(b + "-01", "yyyy-MM-dd", Inv); return (a, a.AddMonths(1).AddDays(-1)); }
                }
            }
            catch { return (DateTime.MinValue, DateTime.MinValue); }
        }

        // كل فترات التجميع فى النطاق بالترتيب، بما فيها الفارغة
        private List<string> AllBuckets(DateTime from, DateTime to)
        {
            // The walk goes forward one day at a time and adds a key only when it differs from the
            // last one. Because days ascend, every period appears once, in order, even if it has
            // no data.
            var keys = new List<string>();
            for (DateTime d = from; d <= to; d = d.AddDays(1))
            {
                // Bucket lookups in BuildCostAsync succeed only where these strings equal the f2
                // keys returned by the aggregate query.
                string key = _group switch
                {
                    "day" => d.ToString("yyyy-MM-dd", Inv),
                    "quarter" => $"{d.Year}-Q{(d.Month - 1) / 3 + 1}",
                    "year" => d.Year.ToString(Inv),
                    _ => d.ToString("yyyy-MM", Inv),
                };
                if (keys.Count == 0 || keys[^1] != key) keys.Add(key);
            }
            // The list is empty only when from is after to, which BuildCostAsync prevents by
            // swapping the dates.
            return keys;
        }
    }
}
