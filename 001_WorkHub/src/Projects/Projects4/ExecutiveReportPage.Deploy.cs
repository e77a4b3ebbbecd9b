/*
 * Builds the "daily deployment" report for the executive page at three drill-down levels, chosen
 * by `_level`. Level 0 shows one row per project, level 1 one row per position inside `_proj`, and
 * level 2 one row per employee in `_pos`. All three query on the same SQL CTE text from
 * `AsgCte`/`DeployCtes`, then fetch display names in a separate query and turn the rows into a
 * `Model` of KPIs, table sections and chart series. A row's `Open` handler stores the chosen key
 * in the page fields and reloads the tab, which is how the user moves down a level. `PieShape`
 * draws a pie chart from slice values on a plain `Canvas`.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Projects.Projects4
{
    public partial class ExecutiveReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// Each slice is a closed wedge: the centre point plus arc points spaced at most 2 degrees
        /// apart (PI/90). Example: a value of 25 out of a total of 100 gives a sweep of PI/2 (90
        /// degrees), so steps = 45 and the arc has 46 points.
        /// </summary>
        private FrameworkElement PieShape(List<PiePart> parts, double size)
        {
            // Forcing LeftToRight stops a right-to-left parent from mirroring the canvas, which
            // would flip the slice order computed below.
            var cv = new Canvas { Width = size, Height = size, FlowDirection = FlowDirection.LeftToRight };
            double total = parts.Sum(p => p.V);
            double rad = size / 2;
            // Angle -PI/2 is the top of the circle. Screen y grows downward, so increasing angles
            // run clockwise from 12 o'clock.
            double start = -Math.PI / 2;
            // With no positive total there is nothing to divide by, so a single plain circle
            // stands in for the pie.
            if (total <= 0)
            {
                cv.Children.Add(new Ellipse { Width = size, Height = size, Fill = BorderB });
                return cv;
            }
            // Slices with zero or negative values are skipped, so they draw nothing and get no
            // tooltip.
            foreach (var p in parts.Where(x => x.V > 0))
            {
                double sweep = p.V / total * 2 * Math.PI;
                // At least one step, so even a tiny slice gets a start and an end point on the
                // arc.
                int steps = Math.Max(1, (int)Math.Ceiling(sweep / (Math.PI / 90)));
                var pts = new PointCollection(steps + 1);
                for (int s = 0; s <= steps; s++)
                {
                    double a = start + sweep * s / steps;
                    pts.Add(new Point(rad + rad * Math.Cos(a), rad + rad * Math.Sin(a)));
                }
                // The figure starts at the centre and IsClosed joins the last arc point back to
                // it, which forms the wedge.
                var fig = new PathFigure { StartPoint = new Point(rad, rad), IsClosed = true, IsFilled = true };
                fig.Segments.Add(new PolyLineSegment(pts, true));
                // The separating stroke is dropped when one slice is the whole pie, so no seam
                // line is drawn from the centre. The tooltip shows the slice's share of the total
                // to one decimal place.
                cv.Children.Add(new Path
                {
                    Data = new PathGeometry(new[] { fig }),
                    Fill = B(p.Color),
                    Stroke = p.V < total ? CardBg : null,
                    StrokeThickness = 1.5,
                    StrokeLineJoin = PenLineJoin.Round,
                    ToolTip = p.Name + ": " + (p.V / total * 100).ToString("N1", Inv) + "%",
                });
                // The next slice begins where this one ends, so all slices together cover exactly
                // 2*PI.
                start += sweep;
            }
            return cv;
        }

        /// <summary>
        /// Maps project codes to display names for company `cc`, ignoring case and leaving out
        /// deleted projects. The name column depends on `Ar`. An empty value falls back to `aname`,
        /// then to the code. If a code repeats, the last row read wins.
        /// </summary>
        private async Task<Dictionary<string, string>> ProjectNamesAsync(string cc)
        {
            var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string col = Ar ? "aname" : "ename";
            foreach (var r in await Q($"SELECT code, COALESCE(NULLIF({col},''), aname, code) FROM projects WHERE company_code::text = '{Esc(cc)}' AND COALESCE(is_deleted,false) = false", 2, false))
                names[S(r, "f1")] = S(r, "f2");
            return names;
        }

        /// <summary>
        /// Maps position codes in one project's manpower plan to names. It prefers `position_desc`,
        /// then the linked job title in the column chosen by `Ar`, then `aname`, then the code
        /// itself.
        /// </summary>
        private async Task<Dictionary<string, string>> PositionNamesAsync(string cc, string proj)
        {
            var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string col = Ar ? "aname" : "ename";
            foreach (var r in await Q(
                $"SELECT p.position_code, COALESCE(NULLIF(p.position_desc,''), j.{col}, j.aname, p.position_code)\n"
              + $"                FROM project_manpower_plan p LEFT JOIN job_titles j ON j.company_code::text = p.company_code::text AND j.code::text = p.job_title_id::text\n"
              + $"                WHERE p.company_code::text = '{Esc(cc)}' AND p.project_code = '{Esc(proj)}' AND COALESCE(p.is_deleted,false) = false", 2, false))
                names[S(r, "f1")] = S(r, "f2");
            return names;
        }

        private string PName(Dictionary<string, string> names, string code)
        {
            // An empty code means the row has no project, so it gets a fixed label instead of a
            // lookup.
            if (string.IsNullOrEmpty(code)) return Ar ? "بدون مشروع" : "No project";
            // An unknown code, or one whose name is empty, is shown as the raw code.
            return names.TryGetValue(code, out var n) && n.Length > 0 ? n : code;
        }

        /// <summary>
        /// Reads two name columns and returns the one matching `Ar`, falling back to the other when
        /// the preferred one is empty.
        /// </summary>
        private string EName(Dictionary<string, string> r, string ar, string en)
        {
            string a = S(r, ar), e = S(r, en);
            if (Ar) return a.Length > 0 ? a : e;
            return e.Length > 0 ? e : a;
        }

        /// <summary>
        /// Invariant formatting keeps counts in plain digits whatever the current culture.
        /// </summary>
        private static string Int(int v) => v.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// `asg` keeps one assignment per employee. DISTINCT ON keeps the first row in the ORDER
        /// BY, so an Active row wins, then the latest start_date, with null start dates last. `loc`
        /// lists work locations that have a project. `cc` is inserted as given, and
        /// `BuildDeployAsync` passes it through `Esc` before it reaches here.
        /// </summary>
        private static string AsgCte(string cc) =>
            $"asg AS (\n"
          + $"    SELECT DISTINCT ON (emp_code) emp_code, project_code, plan_code\n"
          + $"      FROM project_manpower_assign WHERE company_code::text = '{cc}' AND COALESCE(is_deleted,false) = false\n"
          + $"     ORDER BY emp_code, (status = 'Active') DESC, start_date DESC NULLS LAST),\n"
          + $"loc AS (SELECT code::text AS lc, project_code FROM work_locations WHERE company_code::text = '{cc}' AND COALESCE(project_code,'') <> '')";

        /// <summary>
        /// `td` keeps each employee's earliest check-in today. The project comes from the check-in
        /// location first, then the main assignment, else ''. `tin` is the first five characters of
        /// the time part of check_in's text (the whole text if it has no space), and `inside` means
        /// no check-out yet. `lv` holds approved leaves that have started and not ended in a
        /// return. `plan` treats a null headcount as 1. Callers append ",\n" and more CTEs after
        /// this text.
        /// </summary>
        private static string DeployCtes(string cc, string today) =>
            $"\nWITH {AsgCte(cc)},\n"
          + $"td AS (\n"
          + $"    SELECT DISTINCT ON (da.emp_id) da.emp_id, COALESCE(l.project_code, asg.project_code, '') AS proj,\n"
          + $"           left(COALESCE(NULLIF(split_part(da.check_in::text, ' ', 2), ''), da.check_in::text), 5) AS tin,\n"
          + $"           (da.check_out IS NULL) AS inside\n"
          + $"      FROM daily_attendance da\n"
          + $"      LEFT JOIN loc l ON l.lc = da.check_in_location_id::text\n"
          + $"      LEFT JOIN asg ON asg.emp_code = da.emp_id\n"
          + $"     WHERE da.company_code::text = '{cc}' AND da.attendance_date = '{today}' AND da.check_in IS NOT NULL AND COALESCE(da.is_deleted,false) = false\n"
          + $"     ORDER BY da.emp_id, da.check_in),\n"
          + $"lv AS (SELECT DISTINCT emp_id FROM leave_requests WHERE company_code::text = '{cc}' AND status = 'Approved' AND actual_return_date IS NULL\n"
          + $"        AND start_date <= '{today}' AND COALESCE(is_deleted,false) = false),\n"
          + $"plan AS (SELECT project_code, position_code, COALESCE(headcount,1) AS hc FROM project_manpower_plan WHERE company_code::text = '{cc}' AND COALESCE(is_deleted,false) = false)";

        // ──────────── الحضور والعمالة اليومية بالتفصيل — three levels ────────────
        private async Task<Model> BuildDeployAsync()
        {
            var m = new Model();
            string cc = Cc;
            // The date is written as a yyyy-MM-dd literal, compared directly with attendance_date
            // and start_date in the SQL.
            string today = DateTime.Today.ToString("yyyy-MM-dd", Inv);
            string ctes = DeployCtes(Esc(cc), today);
            // The employee level builds its own query on the same CTEs and skips the aggregation
            // below.
            if (_level == 2) return await BuildDeployEmployeesAsync(m, ctes, cc);

            string proj = Esc(_proj);
            string sql;
            // Keys are every project found in the plan, in assignments or in today's attendance.
            // Per key the query returns required headcount, assigned, present, still inside, on
            // leave (assigned, no attendance, on leave), absent (assigned, no attendance, no
            // leave) and away (assigned here but checked in at a different project). Present
            // counts by the project where the employee checked in. Rows with an empty key, such as
            // check-ins with no project, are dropped.
            if (_level == 0)
            {
                sql = ctes + ",\n"
                    + "keys AS (SELECT project_code AS k FROM plan UNION SELECT project_code FROM asg UNION SELECT proj FROM td)\n"
                    + "SELECT k.k,\n"
                    + "  COALESCE((SELECT SUM(hc) FROM plan WHERE plan.project_code = k.k), 0)::text,\n"
                    + "  (SELECT COUNT(*) FROM asg WHERE asg.project_code = k.k)::text,\n"
                    + "  (SELECT COUNT(*) FROM td WHERE td.proj = k.k)::text,\n"
                    + "  (SELECT COUNT(*) FROM td WHERE td.proj = k.k AND td.inside)::text,\n"
                    + "  (SELECT COUNT(*) FROM asg JOIN lv ON lv.emp_id = asg.emp_code WHERE asg.project_code = k.k AND NOT EXISTS (SELECT 1 FROM td WHERE td.emp_id = asg.emp_code))::text,\n"
                    + "  (SELECT COUNT(*) FROM asg WHERE asg.project_code = k.k AND NOT EXISTS (SELECT 1 FROM td WHERE td.emp_id = asg.emp_code) AND NOT EXISTS (SELECT 1 FROM lv WHERE lv.emp_id = asg.emp_code))::text,\n"
                    + "  (SELECT COUNT(*) FROM td JOIN asg ON asg.emp_code = td.emp_id WHERE asg.project_code = k.k AND td.proj <> k.k)::text\n"
                    + "FROM keys k WHERE COALESCE(k.k,'') <> ''";
            }
            else
            {
                // `pp` is today's attendees at this project, tagged with their plan position only
                // if they are assigned to this project, else NoPos. `ap` is everyone assigned to
                // this project, with NoPos when plan_code is null. The eight columns match level
                // 0, grouped by position instead of project.
                sql = ctes + ",\n"
                    + $"pp AS (SELECT td.*, COALESCE(a2.plan_code, '{NoPos}') AS pos FROM td LEFT JOIN asg a2 ON a2.emp_code = td.emp_id AND a2.project_code = '{proj}' WHERE td.proj = '{proj}'),\n"
                    + $"ap AS (SELECT emp_code, COALESCE(plan_code, '{NoPos}') AS pos FROM asg WHERE project_code = '{proj}'),\n"
                    + $"keys AS (SELECT position_code AS k FROM plan WHERE project_code = '{proj}' UNION SELECT pos FROM ap UNION SELECT pos FROM pp)\n"
                    + $"SELECT k.k,\n"
                    + $"  COALESCE((SELECT SUM(hc) FROM plan WHERE plan.project_code = '{proj}' AND plan.position_code = k.k), 0)::text,\n"
                    + $"  (SELECT COUNT(*) FROM ap WHERE ap.pos = k.k)::text,\n"
                    + $"  (SELECT COUNT(*) FROM pp WHERE pp.pos = k.k)::text,\n"
                    + $"  (SELECT COUNT(*) FROM pp WHERE pp.pos = k.k AND pp.inside)::text,\n"
                    + $"  (SELECT COUNT(*) FROM ap JOIN lv ON lv.emp_id = ap.emp_code WHERE ap.pos = k.k AND NOT EXISTS (SELECT 1 FROM td WHERE td.emp_id = ap.emp_code))::text,\n"
                    + $"  (SELECT COUNT(*) FROM ap WHERE ap.pos = k.k AND NOT EXISTS (SELECT 1 FROM td WHERE td.emp_id = ap.emp_code) AND NOT EXISTS (SELECT 1 FROM lv WHERE lv.emp_id = ap.emp_code))::text,\n"
                    + $"  (SELECT COUNT(*) FROM ap JOIN td ON td.emp_id = ap.emp_code WHERE ap.pos = k.k AND td.proj <> '{proj}')::text\n"
                    + $"FROM keys k WHERE COALESCE(k.k,'') <> ''";
            }
            var rows = await Q(sql, 8, true);
            var names = _level == 0 ? await ProjectNamesAsync(cc) : await PositionNamesAsync(cc, _proj);

            // Keys with nothing required, assigned or present are dropped. Rows are sorted by the
            // largest gap between required and present: Req 10 with Pres 6 gives 4, while Req 3
            // with Pres 5 gives 0. Ties go to the key with more people assigned.
            var items = rows
                .Select(r => (Key: S(r, "f1"), Req: I(r, "f2"), Asg: I(r, "f3"), Pres: I(r, "f4"),
                              Inside: I(r, "f5"), Leave: I(r, "f6"), Abs: I(r, "f7"), Away: I(r, "f8")))
                .Where(x => x.Req + x.Asg + x.Pres > 0)
                .OrderByDescending(x => Math.Max(0, x.Req - x.Pres))
                .ThenByDescending(x => x.Asg)
                .ToList();
            if (items.Count == 0) { m.Empty = Ar ? "لا توجد بيانات" : "No data"; return m; }

            int req = items.Sum(x => x.Req);
            int asg = items.Sum(x => x.Asg);
            int pres = items.Sum(x => x.Pres);
            int abs = items.Sum(x => x.Abs);
            // The shortage is clamped per row before summing, so a surplus in one row doesn't hide
            // a gap in another. Req 10 / Asg 7 plus Req 2 / Asg 5 gives 3 + 0 = 3, not 0.
            int shortage = items.Sum(x => Math.Max(0, x.Req - x.Asg));
            int leave = items.Sum(x => x.Leave);
            int inside = items.Sum(x => x.Inside);

            m.Kpis.Add(new Kpi { Label = Ar ? "المطلوب" : "Required", Value = Int(req), Color = "#475569" });
            m.Kpis.Add(new Kpi { Label = Ar ? "المسكّن" : "Assigned", Value = Int(asg), Color = "#4F46E5" });
            m.Kpis.Add(new Kpi { Label = Ar ? "الموجود" : "On site", Value = Int(pres), Sub = Ar ? $"لم ينصرف بعد {inside}" : $"Still in {inside}", Color = "#16A34A" });
            m.Kpis.Add(new Kpi { Label = Ar ? "غائب" : "Absent", Value = Int(abs), Sub = Ar ? $"إجازة {leave}" : $"On leave {leave}", Color = "#F97316" });
            m.Kpis.Add(new Kpi { Label = Ar ? "العجز (المطلوب − المسكّن)" : "Shortage (Req. − Assigned)", Value = Int(shortage), Color = "#DC2626" });

            // The series keys (`req`, `asg`, `pres`, `abs`) must match the `er.V` entries filled
            // per row below.
            var sec = new Sec
            {
                Main = true,
                Title = _level == 0 ? (Ar ? "المشاريع" : "Projects") : (Ar ? "الوظائف" : "Positions"),
                Hint = Ar ? "انقر مرتين على الصف (أو على العمود فى الرسم) للتفاصيل" : "Double-click a row (or click a bar) for details",
            }
                .AddCol(Ar ? "الاسم" : "Name", "name", false, 0)
                .AddCol(Ar ? "مطلوب" : "Req.", "req", true, 75)
                .AddCol(Ar ? "مسكّن" : "Assigned", "asg", true, 80)
                .AddCol(Ar ? "موجود" : "On site", "pres", true, 75)
                .AddCol(Ar ? "غائب" : "Absent", "abs", true, 75)
                .AddCol(Ar ? "العجز (مطلوب − مسكّن)" : "Shortage (Req. − Asg.)", "short", true, 150)
                .AddCol(Ar ? "الحضور %" : "Fill %", "fill", true, 75)
                .AddCol(Ar ? "لم ينصرف" : "Still in", "in", true, 75)
                .AddCol(Ar ? "إجازة" : "On leave", "lv", true, 70)
                .AddCol(Ar ? "فى مشروع آخر" : "At another project", "away", true, 110)
                .AddSer(Ar ? "مطلوب" : "Required", "req", "#94A3B8")
                .AddSer(Ar ? "مسكّن" : "Assigned", "asg", "#4F46E5")
                .AddSer(Ar ? "موجود" : "On site", "pres", "#16A34A")
                .AddSer(Ar ? "غائب" : "Absent", "abs", "#F97316");

            foreach (var x in items)
            {
                // At level 1 the NoPos bucket gets a fixed label, because it collects people
                // present here who have no assignment to this project.
                string label = _level == 0
                    ? PName(names, x.Key)
                    : x.Key == NoPos
                        ? (Ar ? "غير مسكّن على هذا المشروع" : "Not assigned to this project")
                        : (names.TryGetValue(x.Key, out var pn) && pn.Length > 0 ? pn : x.Key);
                int sh = Math.Max(0, x.Req - x.Asg);
                // A row is marked Bad when it has a shortage or any absentee.
                var er = new ExecRow { Key = x.Key, Label = label, Search = label, IsProj = _level == 0, Bad = sh > 0 || x.Abs > 0 };
                er.C["name"] = label;
                er.C["req"] = Int(x.Req);
                er.C["asg"] = Int(x.Asg);
                er.C["pres"] = Int(x.Pres);
                er.C["abs"] = Int(x.Abs);
                er.C["short"] = Int(sh);
                // Decimal division keeps the fraction: Pres 6 of Req 8 gives 75%. It can exceed
                // 100%. With no required headcount the cell shows a dash instead of dividing by
                // zero.
                er.C["fill"] = x.Req > 0 ? $"{(decimal)x.Pres / x.Req * 100:N0}%" : "—";
                er.C["in"] = Int(x.Inside);
                er.C["lv"] = Int(x.Leave);
                er.C["away"] = Int(x.Away);
                er.V["req"] = x.Req;
                er.V["asg"] = x.Asg;
                er.V["pres"] = x.Pres;
                er.V["abs"] = x.Abs;
                // The Open closure captures these per-row copies, so each row drills into its own
                // key and name.
                string key = x.Key, name = label;
                // From level 0 this stores the project and goes to level 1. From level 1 it stores
                // the position and goes to level 2. The search is cleared before the tab reloads
                // at the new level.
                er.Open = async () =>
                {
                    if (_level == 0) { _level = 1; _proj = key; _projName = name; }
                    else { _level = 2; _pos = key; _posName = name; }
                    ClearSearch();
                    await LoadTabAsync();
                };
                sec.Rows.Add(er);
            }
            m.Secs.Add(sec);
            return m;
        }

        // ========= 3) كل موظف =========
        private async Task<Model> BuildDeployEmployeesAsync(Model m, string ctes, string cc)
        {
            // The employee set is the union of those assigned to this project with this position
            // (NoPos when unplanned) and today's attendees at this project whose assignment here
            // has this position, or NoPos when they have none. Each employee is then joined to
            // their attendance, leave and assignment on this project, giving ten columns.
            string proj = Esc(_proj), pos = Esc(_pos);
            // منسوب للوظيفة = له assignment فيها، أو كان داخل الموقع فيها ولم يُبَتّ
            var rows = await Q(ctes +
                $"\nSELECT e.emp_code, COALESCE(e.full_name_ar,''), COALESCE(e.full_name_en,''), COALESCE(e.ee_no,''),\n"
              + $"       COALESCE(td.tin,''), CASE WHEN td.inside THEN '1' ELSE '0' END, COALESCE(td.proj,''),\n"
              + $"       CASE WHEN lv.emp_id IS NOT NULL THEN '1' ELSE '0' END, CASE WHEN a3.emp_code IS NOT NULL THEN '1' ELSE '0' END, COALESCE(e.mobile,'')\n"
              + $"  FROM (SELECT emp_code FROM asg WHERE project_code = '{proj}' AND COALESCE(plan_code, '{NoPos}') = '{pos}'\n"
              + $"        UNION\n"
              + $"        SELECT td.emp_id FROM td LEFT JOIN asg a2 ON a2.emp_code = td.emp_id AND a2.project_code = '{proj}'\n"
              + $"         WHERE td.proj = '{proj}' AND COALESCE(a2.plan_code, '{NoPos}') = '{pos}') k\n"
              + $"  JOIN employees e ON e.company_code::text = '{Esc(cc)}' AND e.emp_code = k.emp_code\n"
              + $"  LEFT JOIN td ON td.emp_id = k.emp_code\n"
              + $"  LEFT JOIN lv ON lv.emp_id = k.emp_code\n"
              + $"  LEFT JOIN asg a3 ON a3.emp_code = k.emp_code AND a3.project_code = '{proj}'",
                10, true);
            if (rows.Count == 0) { m.Empty = Ar ? "لا توجد بيانات" : "No data"; return m; }
            // Project names are needed to label employees who checked in at a different project.
            var names = await ProjectNamesAsync(cc);

            int pr = 0, lf = 0, ot = 0, lv2 = 0, ab = 0;
            var sec = new Sec { Main = true, NoChart = true, Title = Ar ? "الموظفون" : "Employees" };
            sec.AddCol(Ar ? "رقم الموظف" : "EE No", "ee", false, 100);
            sec.AddCol(Ar ? "الاسم" : "Name", "name", false, 0);
            sec.AddCol(Ar ? "الحالة اليوم" : "Status today", "st", false, 260);
            sec.AddCol(Ar ? "ملاحظة" : "Note", "note", false, 170);
            sec.AddCol(Ar ? "الجوال" : "Mobile", "mob", false, 120);

            // Each employee falls into exactly one of the five counters, which later fill both the
            // KPIs and the pie rows.
            foreach (var r in rows.OrderBy(RowKind))
            {
                string en = EName(r, "f2", "f3");
                // The employee number is shown when present, otherwise the internal emp_code.
                string ee = S(r, "f4").Length > 0 ? S(r, "f4") : S(r, "f1");
                string tin = S(r, "f5");
                string other = S(r, "f7");
                string st; bool bad = false;
                // A check-in decides first. If the attendance project differs from `_proj`, the
                // employee counts as at another project; otherwise f6 splits them into still
                // inside or left. With no check-in, approved leave comes before absent, and only
                // absent marks the row Bad.
                if (tin.Length > 0)
                {
                    if (other != _proj)
                    {
                        st = Ar ? $"حضر {tin} — فى {PName(names, other)}" : $"In {tin} — at {PName(names, other)}"; ot++;
                    }
                    else if (S(r, "f6") == "1") { st = Ar ? $"حضر {tin} · لم ينصرف" : $"In {tin} · still in"; pr++; }
                    else { st = Ar ? $"حضر {tin} · انصرف" : $"In {tin} · left"; lf++; }
                }
                else if (S(r, "f8") == "1") { st = Ar ? "إجازة" : "On leave"; lv2++; }
                else { st = Ar ? "غائب" : "Absent"; ab++; bad = true; }
                // The search text joins both name columns, the number and the status, so a filter
                // matches in either language.
                var er = new ExecRow
                {
                    Key = S(r, "f1"), Label = en,
                    Search = $"{S(r, "f2")} {S(r, "f3")} {ee} {st}",
                    Bad = bad,
                };
                er.C["ee"] = ee; er.C["name"] = en; er.C["st"] = st; er.C["mob"] = S(r, "f10");
                // The note stays blank for employees with an assignment on this project. The
                // others are in the list only because they checked in here.
                er.C["note"] = S(r, "f9") == "1" ? "" : (Ar ? "غير مسكّن على الوظيفة" : "Not assigned here");
                sec.Rows.Add(er);
            }
            m.Kpis.Add(new Kpi { Label = Ar ? "لم ينصرف بعد" : "Still in", Value = Int(pr), Color = "#16A34A" });
            m.Kpis.Add(new Kpi { Label = Ar ? "حضر وانصرف" : "Came and left", Value = Int(lf), Color = "#0EA5E9" });
            m.Kpis.Add(new Kpi { Label = Ar ? "فى مشروع آخر" : "At another project", Value = Int(ot), Color = "#6366F1" });
            m.Kpis.Add(new Kpi { Label = Ar ? "إجازة" : "On leave", Value = Int(lv2), Color = "#0EA5E9" });
            m.Kpis.Add(new Kpi { Label = Ar ? "غائب" : "Absent", Value = Int(ab), Color = "#DC2626" });
            // All five status rows are added even when a count is zero. Only the Absent row can be
            // Bad, and only when its count is above zero.
            var pie = new Sec { Title = Ar ? "توزيع الحالة اليوم" : "Status today", NoChart = false };
            pie.AddCol(Ar ? "الحالة" : "Status", "n", false, 0);
            pie.AddCol(Ar ? "العدد" : "Count", "c", true, 100);
            pie.AddSer(Ar ? "العدد" : "Count", "c", "#4F46E5");
            foreach (var (n, t, bad) in new[]
            {
                (Ar ? "لم ينصرف بعد" : "Still in", pr, false),
                (Ar ? "حضر وانصرف" : "Came and left", lf, false),
                (Ar ? "فى مشروع آخر" : "At another project", ot, false),
                (Ar ? "إجازة" : "On leave", lv2, false),
                (Ar ? "غائب" : "Absent", ab, true),
            })
            {
                var r = new ExecRow { Key = n, Label = n, Bad = bad && t > 0 };
                r.C["n"] = n; r.C["c"] = Int(t); r.V["c"] = t;
                pie.Rows.Add(r);
            }
            // The pie section is added only when `_chart` is set, and it goes before the employee
            // table.
            if (_chart) m.Secs.Add(pie);
            m.Secs.Add(sec);
            return m;
        }
    }
}
