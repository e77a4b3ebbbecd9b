/*
 * Builds a monthly timesheet workbook from per-day attendance cells. Callers fill a Source through
 * SetCell and SetDayProject, then pass it to Lines. Lines turns each day into a week code and an
 * overtime split, and folds the days into one Line per project and employee. Sheets then lays
 * those lines out as a day-by-day detail sheet, a per-line summary and a per-project summary.
 * Lines and Sheets each build the same inclusive day list from From to To, and the per-day
 * dictionaries are keyed by date-only values, so Sheets finds a day only when Lines stored it.
 * Blank days are judged against the current date, so results for an open period change as days
 * pass.
 */
using System.Globalization;

namespace Work_Hub.Services;

/// <summary>
/// The three sheets of the timesheet workbook — "Time Sheet" (per project),
/// "Summary" (per employee) and "Summary Project".
/// </summary>
public static class TimesheetReport
{
    /// <summary>
    /// Project key for days that have no day project, no home project and no single project to fall
    /// back on; Lines sorts it last and the per-project sheet labels it "Unallocated".
    /// </summary>
    public const string Unallocated = "—";

    /// <summary>One detail row — an employee on one project over the range
    /// — reduced to the week-code counters the report totals up.</summary>
    public sealed class Line
    {
        /// <summary>
        /// Lines sets Emp to the employee's Code from Source.Emps, or to the normalized key when no
        /// Emp record exists; Sheets shows Ee instead whenever Ee is non-empty, and Lines sorts by
        /// the same choice.
        /// </summary>
        public string Emp = "";
        public string Ee = "";
        /// <summary>
        /// Name falls back to the key as well, while Ee and Desig fall back to "".
        /// </summary>
        public string Name = "";
        public string Desig = "";
        public string Project = "";
        /// <summary>Per-day week-code letter ("" = none).</summary>
        public Dictionary<DateTime, string> Code = new();
        /// <summary>Per-day contractual (NOT) overtime.</summary>
        public Dictionary<DateTime, decimal> ConOt = new();
        /// <summary>Non-contractual NOT overtime.</summary>
        public Dictionary<DateTime, decimal> AddN = new();
        /// <summary>Any HOT (holiday) overtime.</summary>
        public Dictionary<DateTime, decimal> AddH = new();

        /// <summary>
        /// Lines adds one per counted day. P takes every code that no other counter matches, so a
        /// numeric hours entry such as "8" counts as a present day.
        /// </summary>
        public int P;
        public int AB;
        public int VL;
        public int EL;
        public int SL;
        public int WO;
        public int PH;
        public int T;

        /// <summary>
        /// Absence, annual vacation, emergency leave and training are left out of the day total.
        /// Example: 20 P, 4 WO, 1 PH, 2 SL and 1 AB give 27.
        /// </summary>
        public int Total => P + WO + PH + SL;
        /// <summary>
        /// Overtime totals are recomputed from the per-day dictionaries on each read; Lines stores
        /// only positive amounts there.
        /// </summary>
        public decimal ConNot => ConOt.Values.Sum();
        public decimal AddNot => AddN.Values.Sum();
        public decimal AddHot => AddH.Values.Sum();
    }

    /// <summary>
    /// One day of one employee as stored by SetCell: Work is the trimmed raw code, and OtN and OtH
    /// are hours parsed with the invariant culture, or 0 when the text does not parse.
    /// </summary>
    public sealed class Cell
    {
        public string Work = "";
        public decimal OtN;
        public decimal OtH;
        public bool InService;
        public bool Holiday;
    }

    /// <summary>
    /// Display details of one employee, looked up by normalized key; Lines copies them onto each
    /// Line it creates.
    /// </summary>
    public sealed class Emp
    {
        public string Code = "";
        public string Ee = "";
        public string Name = "";
        public string Desig = "";
    }

    /// <summary>Week-code letter of one day: nothing outside service, and a
    /// past day without an entry counts as a rest day or public holiday.</summary>
    private static string Code(Cell? c, DateTime d)
    {
        // A missing cell or a day outside service yields no code, and Lines skips such a day
        // unless it carries overtime.
        if (c is null || !c.InService) return "";
        // A blank past day becomes PH when flagged as a holiday and WO otherwise, while a blank
        // day from today onward stays uncounted until it is filled in.
        if (c.Work == "") return d.Date < DateTime.Today ? (c.Holiday ? "PH" : "WO") : "";
        // Example: "S" gives "SL"; "H" gives "PH" on a holiday and "WO" on any other day; "8"
        // passes through unchanged and Lines counts it as present.
        return c.Work switch
        {
            "A" => "AB",
            "V" => "VL",
            "E" => "EL",
            "S" => "SL",
            "T" => "T",      // training
            "—" => "",       // compensated by an approved exchange
            "H" when c.Holiday => "PH",
            "H" or "W" => "WO",
            var w => w,      // an exotic native code keeps its own name
        };
    }

    /// <summary>
    /// Everything a report needs, keyed by employee (trimmed, upper case).
    /// </summary>
    public sealed class Source
    {
        /// <summary>
        /// Inclusive date range; only the date parts are used, and SetCell drops cells that fall
        /// outside it.
        /// </summary>
        public DateTime From;
        public DateTime To;
        /// <summary>
        /// Year and Month only pick the month named in the sheet titles; when they do not form a
        /// valid month, Sheets uses To instead.
        /// </summary>
        public int Year;
        public int Month;
        /// <summary>
        /// Subtracted from an employee's ContractHours to get the daily overtime that counts as
        /// contractual.
        /// </summary>
        public decimal StandardHours = 8m;
        public Dictionary<string, Emp> Emps = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>Employee → working days → week-code letter / hours / flags.</summary>
        public Dictionary<string, Dictionary<DateTime, Cell>> Cells = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Per-day project of each employee; Lines gives any day missing here the fallback project.
        /// </summary>
        public Dictionary<string, Dictionary<DateTime, string>> DayProject = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Home project per employee, the first fallback for days without a day project.
        /// </summary>
        public Dictionary<string, string> Home = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Hours per day paid under each employee's contract; an employee without an entry gets no
        /// contractual overtime.
        /// </summary>
        public Dictionary<string, decimal> ContractHours = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps a project code to its display name for the filter subtitle and the per-project
        /// sheet.
        /// </summary>
        public Dictionary<string, string> ProjectNames = new(StringComparer.OrdinalIgnoreCase);

        public void SetCell(string emp, DateTime date, string work, string otN, string otH,
            bool inService, bool holiday)
        {
            // The key is normalized before lookup, so " ab12 " and "AB12" land in one row.
            emp = K(emp);
            // A later call for the same employee and day replaces the earlier cell.
            if (emp.Length == 0 || date.Date < From.Date || date.Date > To.Date) return;
            if (!Cells.TryGetValue(emp, out var row)) Cells[emp] = row = new();
            row[date.Date] = new Cell
            {
                Work = (work ?? "").Trim(),
                OtN = Num(otN),
                OtH = Num(otH),
                InService = inService,
                Holiday = holiday,
            };
        }

        public void SetDayProject(string emp, DateTime date, string project)
        {
            // Unlike SetCell there is no range check; days outside the range are stored but never
            // read, because Lines walks only From to To.
            emp = K(emp);
            project = (project ?? "").Trim();
            // An empty project is ignored, so that day keeps the fallback project.
            if (emp.Length == 0 || project.Length == 0) return;
            if (!DayProject.TryGetValue(emp, out var row)) DayProject[emp] = row = new();
            row[date.Date] = project;
        }
    }

    /// <summary>Employee key: trimmed, upper case.</summary>
    public static string K(string s) => (s ?? "").Trim().ToUpperInvariant();

    /// <summary>
    /// Uses NumberStyles.Number with the invariant culture, which allows a sign, thousands
    /// separators and a decimal point; null, blank or unparsable text gives 0.
    /// </summary>
    private static decimal Num(string? v) =>
        decimal.TryParse((v ?? "").Trim(), NumberStyles.Number, Inv, out var n) ? n : 0m;

    /// <summary>Fold the day cells of every employee into one line per
    /// (project, employee).</summary>
    public static List<Line> Lines(Source s, string projectFilter)
    {
        var all = new List<Line>();
        // Inclusive: when From and To fall on the same date the list holds one day.
        var days = Enumerable.Range(0, (s.To.Date - s.From.Date).Days + 1)
            .Select(i => s.From.Date.AddDays(i)).ToList();

        // Only employees with at least one stored cell are reported; entries in Emps, DayProject
        // or Home alone produce no line.
        foreach (var (emp, cells) in s.Cells)
        {
            s.DayProject.TryGetValue(emp, out var byDay);
            // An employee without day projects gets an empty map, so the fallback test and the
            // per-day lookups need no null checks.
            byDay ??= new();
            // Days without a project fall back to the home project, else the one project used.
            var fallback = s.Home.TryGetValue(emp, out var h) && h.Length > 0
                ? h
                : byDay.Values.Distinct(StringComparer.OrdinalIgnoreCase).Count() == 1
                    ? byDay.Values.First()
                    : Unallocated;
            // Daily allowance of contractual overtime. Example: ContractHours 10 with
            // StandardHours 8 gives 2, while a 7-hour contract gives 0 rather than -1.
            decimal standard = s.ContractHours.TryGetValue(emp, out var ch)
                ? Math.Max(0m, ch - s.StandardHours)
                : 0m;
            s.Emps.TryGetValue(emp, out var person);
            // Holds one line per project for this employee, with project codes matched
            // case-insensitively.
            var lines = new Dictionary<string, Line>(StringComparer.OrdinalIgnoreCase);

            foreach (var d in days)
            {
                cells.TryGetValue(d, out var c);
                string letter = Code(c, d);
                decimal otN = c?.OtN ?? 0m, otH = c?.OtH ?? 0m;
                // A day with no code and no overtime creates no line, so a project on which the
                // employee has only such days does not appear.
                if (letter.Length == 0 && otN == 0 && otH == 0) continue;

                string proj = byDay.TryGetValue(d, out var bp) ? bp : fallback;
                if (!lines.TryGetValue(proj, out var line))
                    lines[proj] = line = new Line
                    {
                        Emp = person?.Code ?? emp,
                        Ee = person?.Ee ?? "",
                        Name = person?.Name ?? emp,
                        Desig = person?.Desig ?? "",
                        Project = proj,
                    };
                // Empty letters are stored as well, but Sheets writes a day code only when it is
                // non-empty.
                line.Code[d] = letter;
                switch (letter)
                {
                    case "AB": line.AB++; break;
                    case "VL": line.VL++; break;
                    case "EL": line.EL++; break;
                    case "SL": line.SL++; break;
                    case "WO": line.WO++; break;
                    case "PH": line.PH++; break;
                    case "T": line.T++; break;
                    case "": break;
                    default: line.P++; break;  // present
                }
                // Nothing is contractual overtime on a rest day or a holiday.
                // Contractual (NOT) overtime comes out first, capped at the
                // hours paid beyond the standard day.
                decimal cap = letter is "WO" or "PH" || c?.Holiday == true ? 0m : standard;
                // Example: with standard 2, an otN of 3 on a working day books 2 contractual and 1
                // additional; on a WO or PH day, or any cell flagged as a holiday, all 3 go to
                // additional.
                decimal under = Math.Min(otN, cap);
                if (under > 0) line.ConOt[d] = under;
                if (otN - under > 0) line.AddN[d] = otN - under;
                // HOT hours are never split and always land on the additional side.
                if (otH > 0) line.AddH[d] = otH;
            }
            // The filter is applied after folding, so the fallback project and the overtime split
            // are the same with or without it; an empty filter keeps every line.
            foreach (var l in lines.Values)
                if (projectFilter.Length == 0
                    || string.Equals(l.Project, projectFilter, StringComparison.OrdinalIgnoreCase))
                    all.Add(l);
        }
        // Project order with unallocated last, then employee.
        return all.OrderBy(l => l.Project == Unallocated ? 1 : 0)
            .ThenBy(l => l.Project, StringComparer.OrdinalIgnoreCase)
            .ThenBy(l => l.Ee.Length > 0 ? l.Ee : l.Emp, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>The three workbook sheets (subtitles carry the range/legend).</summary>
    public static List<XlsxBook.Sheet> Sheets(Source s, List<Line> lines, string projectFilter, bool ar)
    {
        // Built the same way as in Lines, so the day columns match the date keys stored in each
        // Line.
        var days = Enumerable.Range(0, (s.To.Date - s.From.Date).Days + 1)
            .Select(i => s.From.Date.AddDays(i)).ToList();
        // Uses Year and Month when they form a valid month, and otherwise the end of the range.
        DateTime month = s.Year > 0 && s.Month is >= 1 and <= 12
            ? new DateTime(s.Year, s.Month, 1)
            : s.To;
        // The Arabic title uses the full month name of the ar-EG culture; the English title uses
        // the invariant abbreviated name.
        string title = ar
            ? "كشف الدوام الشهري — " + month.ToString("MMMM yyyy", new CultureInfo("ar-EG"))
            : "MONTHLY TIME SHEET — " + month.ToString("MMM yyyy", Inv);
        string sub1 = ar
            ? $"فترة كشف الدوام: {s.From:dd-MM-yyyy} إلى {s.To:dd-MM-yyyy}"
            : "Time sheet period: " + s.From.ToString("dd-MM-yyyy", Inv) + " to " + s.To.ToString("dd-MM-yyyy", Inv);
        string legend = ar
            ? "الرموز: الرقم = ساعات الحضور · AB غياب · VL إجازة سنوية · EL إجازة طارئة · SL إجازة مرضية · WO راحة أسبوعية · PH عطلة رسمية · T تدريب"
            : "Legend: number = hours present · AB Absent · VL Annual Vacation · EL Emergency Leave · SL Sick Leave · WO Work Off · PH Public Holiday · T Training";
        // Suffix naming the filtered project, plus its display name when one is known and
        // non-empty; it is empty when there is no filter.
        string scope = projectFilter.Length == 0 ? ""
            : "  ·  " + (ar ? "المشروع" : "Project") + ": " + projectFilter
              + (s.ProjectNames.TryGetValue(projectFilter, out var pn) && pn.Length > 0 ? " — " + pn : "");
        // Indexed by DayOfWeek, which counts Sunday as 0, so both arrays start at Sunday.
        var wd = ar
            ? new[] { "أحد", "إثنين", "ثلاثاء", "أربعاء", "خميس", "جمعة", "سبت" }
            : new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
        // Day number over the weekday.
        string Wdk(DateTime d) => $"{d.Day}\n{wd[(int)d.DayOfWeek]}";
        var num = XlsxBook.Kind.Num;
        var @int = XlsxBook.Kind.Int;

        string gWork = ar ? "ساعات العمل" : "Working Hrs";
        string gCon = ar ? "الإضافي المعتمد بالعقد" : "Contractual OT";
        string gAdd = ar ? "الإضافي الزائد" : "Additional OT";
        string gTot = ar ? "الإجمالي" : "TOTAL";

        // ── Time Sheet ─────────────────────────────────────────────────
        var cols = new List<XlsxBook.Col>
        {
            new XlsxBook.Col("sl", "", ar ? "م" : "Sl No", @int, 5, sum: false),
            new XlsxBook.Col("emp", "", ar ? "رقم الموظف" : "Employee Number", XlsxBook.Kind.Center, 10),
            new XlsxBook.Col("desig", "", ar ? "المسمى الوظيفي" : "Description of Staff", XlsxBook.Kind.Text, 22),
            new XlsxBook.Col("name", "", ar ? "الاسم" : "Names", XlsxBook.Kind.Text, 26),
            new XlsxBook.Col("proj", "", ar ? "المشروع" : "Project No", XlsxBook.Kind.Center, 9),
            new XlsxBook.Col("total", "", ar ? "الأيام" : "Total", @int, 6, sum: true),
            new XlsxBook.Col("p", "", "P", @int, 5, sum: true),
            new XlsxBook.Col("ab", "", "AB", @int, 5, sum: true),
            new XlsxBook.Col("vl", "", "VL", @int, 5, sum: true),
            new XlsxBook.Col("el", "", "EL", @int, 5, sum: true),
            new XlsxBook.Col("wo", "", "WO", @int, 5, sum: true),
            new XlsxBook.Col("sl_", "", "SL", @int, 5, sum: true),
            new XlsxBook.Col("ph", "", "PH", @int, 5, sum: true),
        };
        // Three blocks of per-day columns, each keyed by a prefix plus the date from Dk. The keys
        // stay unique across the blocks, and the row code below must build the same keys.
        foreach (var d in days)
            cols.Add(new XlsxBook.Col("w" + Dk(d), gWork, Wdk(d), XlsxBook.Kind.Center, 5, sum: false));
        foreach (var d in days)
            cols.Add(new XlsxBook.Col("c" + Dk(d), gCon, Wdk(d), num, 5, sum: false));
        cols.Add(new XlsxBook.Col("c_not", gCon, "NOT", num, 7, sum: true));
        foreach (var d in days)
            cols.Add(new XlsxBook.Col("a" + Dk(d), gAdd, Wdk(d), num, 5, sum: false));
        cols.Add(new XlsxBook.Col("a_not", gAdd, "NOT", num, 7, sum: true));
        cols.Add(new XlsxBook.Col("a_hot", gAdd, "HOT", num, 7, sum: true));
        cols.Add(new XlsxBook.Col("t_not", gTot, ar ? "إضافي عادي NOT" : "TOTAL NOT", num, 8, sum: true));
        cols.Add(new XlsxBook.Col("t_hot", gTot, ar ? "إضافي عطلات HOT" : "TOTAL HOT", num, 8, sum: true));

        // The detail sheet is named after the filtered project, or "Master" when there is no
        // filter; FreezeCols 5 covers the columns from the serial number through the project.
        var ts = new XlsxBook.Sheet
        {
            Name = projectFilter.Length > 0 ? projectFilter : "Master",
            Title = title, Cols = cols, FreezeCols = 5,
            TotalLabel = ar ? "الإجمالي" : "Total",
        };
        ts.SubLines.Add(sub1 + scope);
        ts.SubLines.Add(legend);
        // The serial number runs across all lines in their sorted order and restarts at 1 on each
        // call.
        int sl = 1;
        foreach (var l in lines)
        {
            // Sick leave sits under "sl_" to keep it apart from the "sl" serial key; total NOT is
            // contractual plus additional NOT, and total HOT is the additional HOT alone.
            var row = new Dictionary<string, object?>
            {
                ["sl"] = sl++,
                ["emp"] = l.Ee.Length > 0 ? l.Ee : l.Emp,
                ["desig"] = l.Desig,
                ["name"] = l.Name,
                ["proj"] = l.Project,
                ["total"] = l.Total,
                ["p"] = l.P, ["ab"] = l.AB, ["vl"] = l.VL, ["el"] = l.EL,
                ["wo"] = l.WO, ["sl_"] = l.SL, ["ph"] = l.PH,
                ["c_not"] = l.ConNot,
                ["a_not"] = l.AddNot,
                ["a_hot"] = l.AddHot,
                ["t_not"] = l.ConNot + l.AddNot,
                ["t_hot"] = l.AddHot,
            };
            // Day cells are set only where Lines stored a value, so other days are absent from the
            // row dictionary.
            foreach (var d in days)
            {
                if (l.Code.TryGetValue(d, out var cd) && cd.Length > 0) row["w" + Dk(d)] = cd;
                if (l.ConOt.TryGetValue(d, out var co)) row["c" + Dk(d)] = co;
                // The additional column for a day shows additional NOT plus HOT. When AddN has no
                // entry, the failed TryGetValue leaves an at 0, so the cell holds HOT alone.
                // Example: 1 NOT and 4 HOT show 5.
                if (l.AddN.TryGetValue(d, out var an) || l.AddH.TryGetValue(d, out var ah))
                    row["a" + Dk(d)] = an + (l.AddH.TryGetValue(d, out var ahot) ? ahot : 0m);
            }
            ts.Rows.Add(row);
        }

        // ── Summary (per employee) ─────────────────────────────────────
        var cols2 = new List<XlsxBook.Col>
        {
            new XlsxBook.Col("emp", "", ar ? "رقم الموظف" : "Emp No.", XlsxBook.Kind.Center, 10),
            new XlsxBook.Col("name", "", ar ? "الاسم" : "Name", XlsxBook.Kind.Text, 28),
            new XlsxBook.Col("desig", "", ar ? "المسمى الوظيفي" : "Designation", XlsxBook.Kind.Text, 22),
            new XlsxBook.Col("proj", "", ar ? "المشروع" : "Project Code", XlsxBook.Kind.Center, 10),
            new XlsxBook.Col("days", "", ar ? "الأيام" : "No Days", @int, 7, sum: true),
            new XlsxBook.Col("c_not", gCon, "NOT", num, 8, sum: true),
            new XlsxBook.Col("c_hot", gCon, "HOT", num, 8, sum: true),
            new XlsxBook.Col("a_not", gAdd, "NOT", num, 8, sum: true),
            new XlsxBook.Col("a_hot", gAdd, "HOT", num, 8, sum: true),
            new XlsxBook.Col("t_not", gTot, "NOT", num, 8, sum: true),
            new XlsxBook.Col("t_hot", gTot, "HOT", num, 8, sum: true),
        };
        var ss = new XlsxBook.Sheet
        {
            Name = "Summary", Title = title, Cols = cols2, FreezeCols = 2,
            TotalLabel = ar ? "الإجمالي" : "Total",
        };
        ss.SubLines.Add(sub1 + scope);
        // One summary row per line, so an employee who worked on two projects appears twice.
        // Contractual HOT is written as zero because Lines never books HOT as contractual.
        foreach (var l in lines)
            ss.Rows.Add(new Dictionary<string, object?>
            {
                ["emp"] = l.Ee.Length > 0 ? l.Ee : l.Emp,
                ["name"] = l.Name,
                ["desig"] = l.Desig,
                ["proj"] = l.Project,
                ["days"] = l.Total,
                ["c_not"] = l.ConNot,
                ["c_hot"] = 0m,
                ["a_not"] = l.AddNot,
                ["a_hot"] = l.AddHot,
                ["t_not"] = l.ConNot + l.AddNot,
                ["t_hot"] = l.AddHot,
            });

        // ── Summary Project (per project) ──────────────────────────────
        var cols3 = new List<XlsxBook.Col>
        {
            new XlsxBook.Col("proj", "", ar ? "المشروع" : "Project Code", XlsxBook.Kind.Center, 10),
            new XlsxBook.Col("pname", "", ar ? "اسم المشروع" : "Project Name", XlsxBook.Kind.Text, 34),
            new XlsxBook.Col("emps", "", ar ? "الموظفون" : "Employees", @int, 9, sum: true),
            new XlsxBook.Col("days", "", ar ? "الأيام" : "No Days", @int, 8, sum: true),
            new XlsxBook.Col("c_not", gCon, "NOT", num, 9, sum: true),
            new XlsxBook.Col("c_hot", gCon, "HOT", num, 9, sum: true),
            new XlsxBook.Col("a_not", gAdd, "NOT", num, 9, sum: true),
            new XlsxBook.Col("a_hot", gAdd, "HOT", num, 9, sum: true),
            new XlsxBook.Col("t_not", gTot, "NOT", num, 9, sum: true),
            new XlsxBook.Col("t_hot", gTot, "HOT", num, 9, sum: true),
        };
        var ss3 = new XlsxBook.Sheet
        {
            Name = "Summary Project", Title = title, Cols = cols3, FreezeCols = 2,
            TotalLabel = ar ? "الإجمالي" : "Total",
        };
        ss3.SubLines.Add(sub1 + scope);
        // Groups by project case-insensitively, in order of first appearance, which follows the
        // sort from Lines; each project counts its employees as distinct Emp values.
        foreach (var g in lines.GroupBy(l => l.Project, StringComparer.OrdinalIgnoreCase))
            ss3.Rows.Add(new Dictionary<string, object?>
            {
                ["proj"] = g.Key,
                ["pname"] = g.Key == Unallocated ? ar ? "غير موزَّع" : "Unallocated"
                    : s.ProjectNames.TryGetValue(g.Key, out var pn3) ? pn3 : "",
                ["emps"] = g.Select(x => x.Emp).Distinct(StringComparer.OrdinalIgnoreCase).Count(),
                ["days"] = g.Sum(x => x.Total),
                ["c_not"] = g.Sum(x => x.ConNot),
                ["c_hot"] = 0m,
                ["a_not"] = g.Sum(x => x.AddNot),
                ["a_hot"] = g.Sum(x => x.AddHot),
                ["t_not"] = g.Sum(x => x.ConNot) + g.Sum(x => x.AddNot),
                ["t_hot"] = g.Sum(x => x.AddHot),
            });

        // Returned in the order detail sheet, per-employee summary, per-project summary.
        return new List<XlsxBook.Sheet> { ts, ss, ss3 };
    }

    /// <summary>
    /// The invariant culture keeps number parsing, day keys and English dates independent of the
    /// machine's locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Zero-padded year, month and day, so the keys of different dates never collide within a
    /// column block.
    /// </summary>
    private static string Dk(DateTime d) => d.ToString("yyyyMMdd", Inv);

    /// <summary>Workbook file name carrying the range.</summary>
    public static string FileName(Source s) => $"Time_Sheet_{s.From:yyyyMMdd}_{s.To:yyyyMMdd}.xlsx";
}
