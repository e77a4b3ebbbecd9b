/*
 * Builds two tabs of the executive report as Model objects: a month-end cost forecast per project,
 * and an overtime summary for the picked date range. The forecast scales month-to-date actual cost
 * by days in the month over days elapsed, then compares it with the planned manpower budget. The
 * overtime tab starts three SQL calls, awaits them together, then turns their rows into KPIs and
 * sections. Both tabs follow the pinned project through Pinned and _proj. While nothing is pinned,
 * each project row gets an Open action that pins it.
 */
using Stimulsoft.Report;
using Stimulsoft.Report.Export;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Work_Hub.Interfaces;
using Work_Hub;

namespace Work_Hub.Projects.Projects4
{
    public partial class ExecutiveReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// Returns a Model with four KPIs and one project section, or with only Empty set when no
        /// project has budget or cost. elapsed is the day of the month and is at least 1, so dim /
        /// elapsed never divides by zero. On the last day of the month the factor is 1 and the
        /// forecast equals the actual.
        /// </summary>
        private async Task<Model> BuildForecastAsync()
        {
            var m = new Model();
            var now = DateTime.Today;
            var dim = DateTime.DaysInMonth(now.Year, now.Month);
            var elapsed = now.Day;
            m.Note = Ar ? $"التوقّع = الفعلى من أول الشهر حتى اليوم ({elapsed} من {dim} يوماً) × {dim} ÷ {elapsed}. يصبح أدق كلما تقدّم الشهر."
                         : $"Forecast = actual from the 1st to today ({elapsed} of {dim} days) × {dim} ÷ {elapsed}. It becomes more accurate as the month progresses.";
            string cc = Cc;
            string from = new DateTime(now.Year, now.Month, 1).ToString("yyyy-MM-dd", Inv), to = now.ToString("yyyy-MM-dd", Inv);

            // The main SQL spans the 1st of this month to today. Its rows are read below only for
            // their f1, f3, f9, f10 and f12 columns.
            var rows = await Q(BuildMainSql(cc, from, to, 0, "month", "", ""), 14, true);
            var budget = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
            // Budget per project is headcount (1 when null) times budgeted_total when that is
            // positive, otherwise salary plus allowances. For example, headcount 3, total 0,
            // salary 5000 and allowances 1000 give 18000. Deleted plan rows are left out, and
            // codes compare case-insensitively.
            foreach (var r in await Q($@"SELECT project_code,
                        SUM(COALESCE(headcount,1) * CASE WHEN COALESCE(budgeted_total,0) > 0 THEN budgeted_total ELSE COALESCE(budgeted_salary,0) + COALESCE(budgeted_allowances,0) END)
                    FROM project_manpower_plan WHERE company_code::text = '{cc}' AND COALESCE(is_deleted,false) = false GROUP BY project_code", 2, false))
                budget[S(r, "f1")] = D(r, "f2");
            var actual = new Dictionary<string, (decimal cost, decimal ot)>(StringComparer.OrdinalIgnoreCase);
            // Only rows whose f3 equals 1 count. Cost is f9 + f10 + f12, and f12 alone is kept as
            // the overtime part. A project code seen twice keeps its last row.
            foreach (var r in rows) if (I(r, "f3") == 1) actual[S(r, "f1")] = (D(r, "f9") + D(r, "f10") + D(r, "f12"), D(r, "f12"));

            var names = await ProjectNamesAsync(cc);
            // Projects come from either dictionary, so a project with a budget but no cost yet
            // still shows, with zero actual. Empty codes are dropped, and when pinned only _proj
            // is kept.
            var projs = budget.Keys.Union(actual.Keys, StringComparer.OrdinalIgnoreCase).Where(k => k.Length > 0)
                .Where(k => !Pinned || string.Equals(k, _proj, StringComparison.OrdinalIgnoreCase)).ToList();
            if (projs.Count == 0) { m.Empty = Ar ? "لا توجد بيانات" : "No data"; return m; }
            // Example: the 10th of a 30-day month gives factor 3, so 12000 actual forecasts 36000
            // and 4000 overtime forecasts 12000.
            var monthFactor = (decimal)dim / elapsed;
            var rws = projs.Select(k =>
            {
                // A missing key leaves default values. A project with no cost gets zero actual and
                // zero forecast; one with no plan gets zero budget and, once it has cost, a
                // negative variance.
                actual.TryGetValue(k, out var a); budget.TryGetValue(k, out var b);
                var fc = a.cost * monthFactor;
                // Tuple fields are: Item1 the project code, b the budget, cost the actual so far,
                // fc the forecast, Item5 the forecast overtime, and Item6 the variance (budget
                // minus forecast). Budget 40000 and forecast 36000 give a variance of 4000.
                return (k, b, a.cost, fc, a.ot * monthFactor, b - fc);
            }).OrderBy(x => x.Item6) // overrun first
              .ToList();
            var totB = rws.Sum(x => x.b); var totF = rws.Sum(x => x.fc); var totA = rws.Sum(x => x.cost);
            m.Kpis.Add(new Kpi { Label = Ar ? "ميزانية الشهر" : "Month budget", Value = Money(totB), Color = "#475569" });
            m.Kpis.Add(new Kpi { Label = Ar ? "حتى اليوم" : "So far", Value = Money(totA), Color = "#4F46E5" });
            m.Kpis.Add(new Kpi { Label = Ar ? "المتوقع" : "Forecast", Value = Money(totF), Color = "#7C3AED" });
            // The percentage is variance over total budget, so 4000 / 40000 gives 10.0%. It is
            // left blank when total budget is zero, avoiding a division by zero. The colour
            // switches as soon as the forecast exceeds the budget.
            m.Kpis.Add(new Kpi { Label = Ar ? "الانحراف المتوقع" : "Expected variance", Value = Money(totB - totF), Sub = totB > 0 ? $"{(totB - totF) / totB * 100:N1}%" : "", Color = totB - totF >= 0 ? "#16A34A" : "#DC2626" });
            var s = new Sec { Title = Ar ? "المشاريع" : "Projects", Main = true,
                Hint = Pinned ? "" : (Ar ? "انقر مرتين لتثبيت المشروع فى كل التبويبات" : "Double-click to pin the project across tabs") }
                .AddCol(Ar ? "المشروع" : "Project", "name", false, 0)
                .AddCol(Ar ? "الميزانية" : "Budget", "b", true, 115).AddCol(Ar ? "حتى اليوم" : "So far", "s", true, 115)
                .AddCol(Ar ? "المتوقع" : "Forecast", "f", true, 115).AddCol(Ar ? "منه إضافى" : "incl. OT", "o", true, 100)
                .AddCol(Ar ? "الانحراف المتوقع" : "Exp. variance", "v", true, 120).AddCol(Ar ? "من الميزانية" : "% of budget", "p", true, 95)
                .AddSer(Ar ? "الميزانية" : "Budget", "b", "#94A3B8").AddSer(Ar ? "حتى اليوم" : "So far", "s", "#4F46E5").AddSer(Ar ? "المتوقع" : "Forecast", "f", "#A78BFA");
            foreach (var x in rws)
            {
                string pn = PName(names, x.Item1);
                var key = x.Item1;
                // Bad marks rows whose forecast exceeds the budget. "p" shows forecast as a share
                // of budget (36000 / 40000 gives 90%), or a dash when there is no budget.
                var r = new ExecRow { Key = x.Item1, Label = pn, Search = pn, IsProj = true, Bad = x.Item6 < 0,
                    C = { ["name"] = pn, ["b"] = Money(x.b), ["s"] = Money(x.cost), ["f"] = Money(x.fc), ["o"] = Money(x.Item5), ["v"] = Money(x.Item6),
                        ["p"] = x.b > 0 ? $"{x.fc / x.b * 100:N0}%" : "—" } };
                // V carries raw numbers for the chart series b, s and f, while C holds the
                // formatted grid text.
                r.V["b"] = (double)x.b; r.V["s"] = (double)x.cost; r.V["f"] = (double)x.fc;
                // key and pn are locals, so each lambda pins its own row's project. Pinning is
                // offered only while no project is pinned.
                if (!Pinned) r.Open = () => PinProjectAsync(key, pn);
                s.Rows.Add(r);
            }
            m.Secs.Add(s);
            return m;
        }

        /// <summary>الإضافى: فلترة بالتاريخ — يستخدم دائماً تواريخ فعلية لا «تاريخ الحفظ» أبداً.</summary>
        private async Task<Model> BuildOvertimeAsync()
        {
            var m = new Model();
            // A missing picker date falls back to today. A reversed range is swapped, so the
            // BETWEEN tests below get the earlier date first.
            var from = (dpFrom.SelectedDate ?? DateTime.Today).Date;
            var to = (dpTo.SelectedDate ?? DateTime.Today).Date;
            if (to < from) (from, to) = (to, from);
            m.Note = Ar ? $"الفترة {from:yyyy-MM-dd} — {to:yyyy-MM-dd}. «معلّق» = بانتظار موافقة المدير (فوق الساعات المعتمدة أو من التطبيق)."
                        : $"Period {from:yyyy-MM-dd} — {to:yyyy-MM-dd}. \"Pending\" = awaiting manager approval (above contract hours or from the app).";
            string cc = Cc;
            string sDate = from.ToString("yyyy-MM-dd", Inv), eDate = to.ToString("yyyy-MM-dd", Inv);

            // att keeps one row per employee and day, the earliest check-in, and maps its location
            // to a project. pay takes the largest overtime amount and hours per employee and pay
            // month. oo keeps Approved and Pending entries in range; its project is the attendance
            // project, then the assignment project, then ''. Pending cost is zero. Approved cost
            // is hours times the payslip rate: 2000 for 40 h gives 50 per hour, so 3 h costs 150.
            // When payslip hours are zero or missing, ot_amount is used instead.
            string cte = $@"
WITH {AsgCte(cc)},
att AS (
    SELECT DISTINCT ON (da.emp_id, da.attendance_date) da.emp_id, da.attendance_date AS d, l.project_code AS proj
      FROM daily_attendance da LEFT JOIN loc l ON l.lc = da.check_in_location_id::text
     WHERE da.company_code::text = '{cc}' AND da.attendance_date BETWEEN '{sDate}' AND '{eDate}' AND da.check_in IS NOT NULL AND COALESCE(da.is_deleted,false) = false
     ORDER BY da.emp_id, da.attendance_date, da.check_in),
pay AS (
    SELECT ps.emp_id, make_date(pp.pay_year::int, pp.pay_month::int, 1) AS m,
           MAX(COALESCE(ps.overtime_amount,0)) AS ota, MAX(COALESCE(ps.overtime_hours,0)) AS oth
      FROM payslips ps JOIN pay_periods pp ON pp.company_code::text = ps.company_code::text AND pp.code::text = ps.pay_period_id::text
     WHERE ps.company_code::text = '{cc}' AND COALESCE(ps.is_deleted,false) = false AND pp.pay_year IS NOT NULL AND pp.pay_month IS NOT NULL
     GROUP BY ps.emp_id, make_date(pp.pay_year::int, pp.pay_month::int, 1)),
oo AS (
    SELECT oe.emp_id, oe.ot_date AS d, oe.status, COALESCE(oe.total_hours,0) AS h,
           COALESCE(NULLIF(a.proj,''), asg.project_code, '') AS proj,
           CASE WHEN oe.status = 'Approved' THEN (CASE WHEN COALESCE(p.oth,0) > 0 THEN COALESCE(oe.total_hours,0) * p.ota / p.oth ELSE COALESCE(oe.ot_amount,0) END) ELSE 0 END AS cost
      FROM overtime_entries oe
      LEFT JOIN att a ON a.emp_id = oe.emp_id AND a.d = oe.ot_date
      LEFT JOIN asg ON asg.emp_code = oe.emp_id
      LEFT JOIN pay p ON p.emp_id = oe.emp_id AND p.m = date_trunc('month', oe.ot_date)::date
     WHERE oe.company_code::text = '{cc}' AND COALESCE(oe.is_deleted,false) = false AND oe.ot_date BETWEEN '{sDate}' AND '{eDate}'
       AND oe.status IN ('Approved','Pending'))";

            // When pinned, the project and employee queries keep only entries attributed to _proj.
            // The pending-age query has no project column, so it keeps entries of employees with
            // an active assignment to _proj instead.
            var pinWhere = Pinned ? $"WHERE oo.proj = '{Esc(_proj)}'" : "";
            var pinEmp = Pinned ? $" AND emp_id IN (SELECT emp_code FROM project_manpower_assign WHERE company_code::text = '{cc}' AND project_code = '{Esc(_proj)}'\n                                          AND status = 'Active' AND COALESCE(is_deleted,false) = false)" : "";
            // Per project, this returns approved hours, total cost, pending hours and distinct
            // employees as text columns f1–f5, largest approved hours first.
            var tProj = Q(cte + $@"
SELECT proj, ROUND(COALESCE(SUM(h) FILTER (WHERE status = 'Approved'),0),1)::text, ROUND(COALESCE(SUM(cost),0),0)::text,
       ROUND(COALESCE(SUM(h) FILTER (WHERE status = 'Pending'),0),1)::text, COUNT(DISTINCT emp_id)::text
  FROM oo {pinWhere} GROUP BY proj ORDER BY COALESCE(SUM(h) FILTER (WHERE status = 'Approved'),0) DESC", 5, true);
            // Returns the top 15 employees by approved plus pending hours. MAX(oo.proj) picks a
            // single project for an employee whose entries span several projects.
            var tEmp = Q(cte + $@"
SELECT oo.emp_id, COALESCE(e.full_name_ar,''), COALESCE(e.full_name_en,''), COALESCE(e.ee_no,''), MAX(oo.proj),
       ROUND(COALESCE(SUM(oo.h) FILTER (WHERE oo.status = 'Approved'),0),1)::text, ROUND(COALESCE(SUM(oo.cost),0),0)::text,
       ROUND(COALESCE(SUM(oo.h) FILTER (WHERE oo.status = 'Pending'),0),1)::text
  FROM oo LEFT JOIN employees e ON e.company_code::text = '{cc}' AND e.emp_code = oo.emp_id
 {pinWhere}
 GROUP BY oo.emp_id, e.full_name_ar, e.full_name_en, e.ee_no
 ORDER BY COALESCE(SUM(oo.h) FILTER (WHERE oo.status = 'Approved'),0) + COALESCE(SUM(oo.h) FILTER (WHERE oo.status = 'Pending'),0) DESC LIMIT 15", 8, false);
            // Age buckets — an entry for an old timesheet shows its age, not "0 days".
            var tAge = Q($@"
SELECT COUNT(*) FILTER (WHERE CURRENT_DATE - ot_date <= 3)::text, COUNT(*) FILTER (WHERE CURRENT_DATE - ot_date BETWEEN 4 AND 7)::text,
       COUNT(*) FILTER (WHERE CURRENT_DATE - ot_date BETWEEN 8 AND 14)::text, COUNT(*) FILTER (WHERE CURRENT_DATE - ot_date > 14)::text,
       ROUND(COALESCE(SUM(total_hours),0),1)::text
  FROM overtime_entries WHERE company_code::text = '{cc}' AND status = 'Pending' AND COALESCE(is_deleted,false) = false{pinEmp}", 5, false);

            // The three results are awaited together. The age query ignores the picked range and
            // counts every pending entry, and an entry dated after today falls into the first
            // bucket.
            await Task.WhenAll(tProj, tEmp, tAge);

            var names = await ProjectNamesAsync(cc);
            var projRows = tProj.Result;
            m.Kpis.Add(new Kpi { Label = Ar ? "ساعات معتمدة" : "Approved hours", Value = N1(projRows.Sum(r => D(r, "f2"))), Color = "#F97316" });
            m.Kpis.Add(new Kpi { Label = Ar ? "التكلفة" : "Cost", Value = Money(projRows.Sum(r => D(r, "f3"))), Color = "#7C3AED" });
            m.Kpis.Add(new Kpi { Label = Ar ? "ساعات معلّقة" : "Pending hours", Value = N1(projRows.Sum(r => D(r, "f4"))), Color = "#DC2626" });
            // The employee KPI sums the per-project distinct counts, so someone with overtime
            // under two projects adds two.
            m.Kpis.Add(new Kpi { Label = Ar ? "موظفون" : "Employees", Value = Int(projRows.Sum(r => I(r, "f5"))), Color = "#475569" });
            var s = new Sec { Title = Ar ? "حسب المشروع" : "By project", Main = true, Stacked = true, Fmt = "N1",
                            Hint = Pinned ? "" : (Ar ? "انقر مرتين لتثبيت المشروع فى كل التبويبات" : "Double-click to pin the project across tabs") }
                .AddCol(Ar ? "المشروع" : "Project", "name", false, 0)
                .AddCol(Ar ? "ساعات معتمدة" : "Approved h", "a", true, 110).AddCol(Ar ? "ساعات معلّقة" : "Pending h", "p", true, 110)
                .AddCol(Ar ? "التكلفة" : "Cost", "c", true, 110).AddCol(Ar ? "موظفون" : "Employees", "e", true, 90)
                .AddSer(Ar ? "ساعات معتمدة" : "Approved h", "a", "#F97316").AddSer(Ar ? "ساعات معلّقة" : "Pending h", "p", "#FCA5A5");
            foreach (var r in projRows)
            {
                string code = S(r, "f1"), pn = PName(names, code);
                // Rows with an empty project code are shown but not flagged as projects and cannot
                // be pinned. Any pending hours mark the row Bad.
                var px = new ExecRow { Key = code, Label = pn, Search = pn, IsProj = code.Length > 0, Bad = D(r, "f4") > 0,
                    C = { ["name"] = pn, ["a"] = N1(D(r, "f2")), ["p"] = N1(D(r, "f4")), ["c"] = Money(D(r, "f3")), ["e"] = Int(I(r, "f5")) } };
                px.V["a"] = (double)D(r, "f2"); px.V["p"] = (double)D(r, "f4");
                if (!Pinned && code.Length > 0) px.Open = () => PinProjectAsync(code, pn);
                s.Rows.Add(px);
            }
            m.Secs.Add(s);

            var s2 = new Sec { Title = Ar ? "الأعلى إضافياً" : "Top overtime employees", Stacked = true, Fmt = "N1" }
                .AddCol("#", "i", true, 40).AddCol(Ar ? "رقم الموظف" : "EE No", "ee", false, 100).AddCol(Ar ? "الاسم" : "Name", "name", false, 0)
                .AddCol(Ar ? "المشروع" : "Project", "proj", false, 200)
                .AddCol(Ar ? "ساعات معتمدة" : "Approved h", "a", true, 110).AddCol(Ar ? "التكلفة" : "Cost", "c", true, 100)
                .AddCol(Ar ? "ساعات معلّقة" : "Pending h", "p", true, 110)
                .AddSer(Ar ? "ساعات معتمدة" : "Approved h", "a", "#F97316").AddSer(Ar ? "ساعات معلّقة" : "Pending h", "p", "#FCA5A5");
            int n = 1;
            foreach (var r in tEmp.Result)
            {
                // The EE number falls back to the employee code when ee_no is empty.
                var ee = S(r, "f4").Length > 0 ? S(r, "f4") : S(r, "f1");
                string en = EName(r, "f2", "f3");
                var e2 = new ExecRow { Key = S(r, "f1"), Label = en + " (" + ee + ")" };
                // n numbers rows in query order, giving ranks 1 to 15.
                e2.C["i"] = Int(n++); e2.C["ee"] = ee; e2.C["name"] = en; e2.C["proj"] = PName(names, S(r, "f5"));
                e2.C["a"] = N1(D(r, "f6")); e2.C["c"] = Money(D(r, "f7")); e2.C["p"] = N1(D(r, "f8"));
                e2.V["a"] = (double)D(r, "f6"); e2.V["p"] = (double)D(r, "f8");
                s2.Rows.Add(e2);
            }
            m.Secs.Add(s2);
            // Age breakdown — the part people ask about.
            var ageRow = tAge.Result;
            // An aggregate without GROUP BY returns one row, with zero counts when nothing is
            // pending. The section is therefore skipped only when no row comes back at all.
            if (ageRow.Count > 0)
            {
                var a = ageRow[0];
                var s3 = new Sec { Title = Ar ? $"إضافى بانتظار الموافقة (كل الفترات) — {D(a, "f5"):N1} ساعة"
                                              : $"Overtime awaiting approval (all periods) — {D(a, "f5"):N1} h" }
                    .AddCol(Ar ? "العمر" : "Age", "n", false, 0);
                // Rows and the added section both go through sc, the value returned by the chained
                // AddCol and AddSer calls.
                var sc = s3.AddCol(Ar ? "عدد السجلات" : "Records", "c", true, 120).AddSer(Ar ? "عدد السجلات" : "Records", "c", "#F97316");
                foreach (var (lbl, idx, bad) in new[] { (Ar ? "≤ 3 أيام" : "≤ 3 days", "f1", false), (Ar ? "4–7 أيام" : "4–7 days", "f2", false),
                                                        (Ar ? "8–14 يوماً" : "8–14 days", "f3", true), (Ar ? "> 14 يوماً" : "> 14 days", "f4", true) })
                {
                    // Only the 8–14 and over-14-day buckets can be Bad, and only when they hold
                    // records.
                    var r = new ExecRow { Key = idx, Label = lbl, Bad = bad && I(a, idx) > 0 };
                    r.C["n"] = lbl; r.C["c"] = Int(I(a, idx)); r.V["c"] = (double)I(a, idx);
                    sc.Rows.Add(r);
                }
                m.Secs.Add(sc);
            }
            return m;
        }
    }
}
