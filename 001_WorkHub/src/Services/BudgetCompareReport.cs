/*
 * Compares each budgeted position's salary with the gross and net pay of whoever fills it, and
 * optionally budgeted hours with attendance hours, then lays the result out as spreadsheet sheet
 * definitions. The caller fills a Source, passes it to Lines to get one Line per assignment plus
 * one per unfilled seat, then hands those lines to Sheets. Sheets builds three salary comparison
 * sheets, an hours sheet when hours exist, and a per-project summary from the same lines. The
 * class keeps no state between calls, and FileName derives the workbook name from the same Source.
 */
using System.Globalization;

namespace Work_Hub.Services;

/// <summary>Budget vs Gross Vs Net (+ Budget vs Hours) report maths, backend independent.</summary>
public static class BudgetCompareReport
{
    /// <summary>
    /// Fixed-format dates and English month names use the invariant culture so output does not
    /// depend on the machine's locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Hours an item is budgeted to work in a period: per day x days in the period,
    /// scaled by the working days a week. 0 or out of range = 6-day assumption.</summary>
    public static decimal BudgetHours(Plan p, DateTime from, DateTime to)
    {
        // Returns 0 when the position has no contract hours or the window is reversed. Example: 8
        // hours a day, a 30-day window and WeekDays 0 gives 8 × 30 × 6 / 7 = 205.714…, rounded to
        // 205.7.
        if (p.DailyHours <= 0m || to < from) return 0m;
        // Both ends count: the same day for from and to gives 1 day.
        int days = (to.Date - from.Date).Days + 1;
        double wd = p.WeekDays is > 0 and <= 7 ? p.WeekDays : 6;
        // Math.Round on decimal uses banker's rounding by default, so an exact .x5 goes to the
        // even tenth.
        return Math.Round(p.DailyHours * days * (decimal)wd / 7m, 1);
    }

    /// <summary>
    /// Returns an empty string for a missing date, so remark text never shows a placeholder.
    /// </summary>
    internal static string FormatDate(DateTime? d) => d.HasValue ? d.Value.ToString("dd.MM.yyyy", Inv) : "";

    /// <summary>
    /// Normalises an employee key. Null becomes empty, and spaces and case are removed so lookups
    /// and grouping match across sources.
    /// </summary>
    public static string K(string? s) => (s ?? "").Trim().ToUpperInvariant();

    /// <summary>
    /// All keeps both the gross and net column groups. Net drops the gross group and Gross drops
    /// the net group (see Cols).
    /// </summary>
    public enum Kind { All, Net, Gross }

    /// <summary>
    /// Holds the budget for one position code. Headcount is how many seats it funds, and the money
    /// fields are per seat.
    /// </summary>
    public sealed class Plan
    {
        public string Code = "", Project = "", Desc = "";
        public int Headcount;
        public decimal Sal, Alw, NorOt, HolOt;
        /// <summary>
        /// Budget for one seat. Summary budgets multiply it by Headcount.
        /// </summary>
        public decimal Total => Sal + Alw + NorOt + HolOt;
        public decimal DailyHours;   // contract hours a day for this position
        public int WeekDays;         // work days a week (0 = 6-day assumption)
    }
    public sealed class Assign
    {
        /// <summary>
        /// Plan holds a position code that is matched against Plan.Code without regard to case. Emp
        /// is the employee key used in every Source lookup.
        /// </summary>
        public string Plan = "", Project = "", Emp = "", Status = "", TransferTo = "";
        public DateTime? Start, End;
    }
    /// <summary>
    /// Other is whatever net pay the four named components do not explain. Example: Net 1200, Basic
    /// 1000, Allow 150, no overtime gives Other 50. It is negative when deductions exceed
    /// additions.
    /// </summary>
    public sealed class Pay { public decimal Basic, Allow, NorOt, HolOt, Net; public decimal Other => Net - Basic - Allow - NorOt - HolOt; }

    /// <summary>Everything the report needs, collected by the caller from its own backend.</summary>
    public sealed class Source
    {
        public List<Plan> Plans = [];
        public List<Assign> Assigns = [];
        /// <summary>
        /// All lookups are keyed by employee key and ignore case. A missing entry leaves that part
        /// of a line empty rather than zero.
        /// </summary>
        public Dictionary<string, (string Ee, string Name, string Desig)> Emps = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, (decimal Basic, decimal Allow)> Gross = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, Pay> Net = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> ProjectNames = new(StringComparer.OrdinalIgnoreCase);
        public DateTime From, To;            // the pay period
        public int Year, Month;              // the pay period's year and month
        public bool HasHours;                // attendance hours are available
        public DateTime HoursFrom, HoursTo;  // the period the hours are read over
        /// <summary>
        /// Attendance per employee per day. Lines sums only the days inside each assignment's
        /// clipped window.
        /// </summary>
        public Dictionary<string, Dictionary<DateTime, (decimal Work, decimal Ot)>> Hours = new(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// One report row: either a person on an assignment or a vacant seat. The Has flags tell real
    /// zeros apart from missing pay data.
    /// </summary>
    public sealed class Line
    {
        /// <summary>
        /// Always set by Lines. Row and Sheets read Plan without a null check.
        /// </summary>
        public Plan Plan = default!;
        public bool Vacant;
        public string Emp = "", Ee = "", Name = "", Desig = "", Remarks = "";
        public bool HasGross, HasNet;
        public decimal GBasic, GAllow;
        public decimal NBasic, NAllow, NNor, NHol, NOther, NTotal;
        public decimal GTotal => GBasic + GAllow;
        public decimal BHours, AWork, AOt;
        public decimal ATotal => AWork + AOt;
    }

    /// <summary>One line per budgeted slot. Every slot lands somewhere, so the project totals always
    /// equal the plan summary: vacant slots and move-outs are extra lines the totals include too.</summary>
    public static List<Line> Lines(Source s, string projectFilter, bool ar)
    {
        var lines = new List<Line>();
        // Keeps assignments that overlap the pay period, inclusive at both ends. A missing Start
        // or End counts as open-ended on that side.
        var sameRows = s.Assigns
            .Where(a => (!a.Start.HasValue || a.Start.Value.Date <= s.To.Date)
                        && (!a.End.HasValue || a.End.Value.Date >= s.From.Date))
            .ToList();                                                    // assignments live in the period
        // Picks one assignment per employee to carry net pay: the latest Start, and on equal
        // Starts an open-ended one (no End sorts first). This stops a person who moved mid-period
        // from having net pay counted twice.
        var pickedInFour = sameRows.GroupBy(a => K(a.Emp))
            .ToDictionary(g => g.Key, g => g                              // a person's net pay is counted
                .OrderByDescending(a => a.Start ?? DateTime.MinValue)     //   once, on his latest
                .ThenBy(a => a.End.HasValue ? 1 : 0).First());            //   assignment
        // projectFilter must not be null; an empty filter keeps all projects. Plans are ordered by
        // project, then code, and this order becomes the sheet row order.
        foreach (var p in s.Plans.Where(p => projectFilter.Length == 0 ||
                                             string.Equals(p.Project, projectFilter, StringComparison.OrdinalIgnoreCase))
                                 .OrderBy(p => p.Project, StringComparer.OrdinalIgnoreCase)
                                 .ThenBy(p => p.Code, StringComparer.OrdinalIgnoreCase))
        {
            // Slots are matched by plan code only and listed earliest Start first, with a missing
            // Start treated as earliest.
            var slots = sameRows
                .Where(a => string.Equals(a.Plan, p.Code, StringComparison.OrdinalIgnoreCase))
                .OrderBy(a => a.Start ?? DateTime.MinValue)
                .ToList();
            foreach (var a in slots)
            {
                var k = K(a.Emp);
                // On a miss, e is the default tuple with null strings, so the ?? fallbacks below
                // apply and the name shows the raw employee key.
                s.Emps.TryGetValue(k, out var e);
                var l = new Line
                {
                    Plan = p, Emp = a.Emp, Ee = e.Ee ?? "", Name = e.Name ?? a.Emp, Desig = e.Desig ?? "",
                };
                // Gross is attached to every line of the employee. Net, below, goes only on the
                // picked assignment.
                if (s.Gross.TryGetValue(k, out var g)) { l.HasGross = true; l.GBasic = g.Basic; l.GAllow = g.Allow; }
                var remark = new List<string>();
                // Reference comparison works because pickedInFour holds the same objects as
                // sameRows.
                bool mine = pickedInFour.TryGetValue(k, out var pk) && ReferenceEquals(pk, a);
                if (mine && s.Net.TryGetValue(k, out var n))
                { l.HasNet = true; l.NBasic = n.Basic; l.NAllow = n.Allow; l.NNor = n.NorOt; l.NHol = n.HolOt; l.NOther = n.Other; l.NTotal = n.Net; }
                else if (mine) remark.Add(ar ? "لا توجد قسيمة في الفترة" : "No payslip in the period");
                // Assignments ending before the period were filtered out, so this marks only those
                // ending inside it or on its last day.
                if (a.End.HasValue && a.End.Value.Date <= s.To.Date)
                    remark.Add(a.TransferTo.Length > 0 ? (ar ? $"نُقل إلى {a.TransferTo} في {FormatDate(a.End)}" : $"Transferred to {a.TransferTo} on {FormatDate(a.End)}")
                               : (ar ? $"انتهى التعيين في {FormatDate(a.End)}" : $"Assignment ended on {FormatDate(a.End)}"));
                if (a.Start.HasValue && a.Start.Value.Date > s.From.Date)
                    remark.Add(ar ? $"على الوظيفة من {FormatDate(a.Start)}" : $"On position from {FormatDate(a.Start)}");
                if (!mine)
                    remark.Add(ar ? "الصافي محسوب على تعيينه الأحدث" : "Net counted on his latest assignment");
                // The hours window is the attendance period clipped to the assignment. If the
                // assignment starts after HoursTo, from > to, so the budget is 0 and no days
                // match.
                if (s.HasHours)
                {
                    var from = a.Start.HasValue && a.Start.Value.Date > s.HoursFrom.Date ? a.Start.Value.Date : s.HoursFrom.Date;
                    var to = a.End.HasValue && a.End.Value.Date < s.HoursTo.Date ? a.End.Value.Date : s.HoursTo.Date;
                    l.BHours = BudgetHours(p, from, to);
                    if (s.Hours.TryGetValue(k, out var hd))
                        foreach (var (d, h) in hd) if (d >= from && d <= to) { l.AWork += h.Work; l.AOt += h.Ot; }
                }
                // Remarks join in the order added: pay status, end or transfer, late start, net
                // placement.
                l.Remarks = string.Join(" · ", remark);
                lines.Add(l);
            }
            // Only assignments still held after the period end take a seat. Example: Headcount 3
            // with one open assignment and one ending mid-period gives 3 − 1 = 2 vacant lines next
            // to the two person lines. Max keeps over-filled plans at zero.
            int vacant = Math.Max(0, p.Headcount - slots.Count(a => !a.End.HasValue || a.End.Value.Date > s.To.Date));
            for (int i = 0; i < vacant; i++)
                lines.Add(new Line { Plan = p, Vacant = true, Remarks = ar ? "شاغرة" : "Vacant",
                                     BHours = s.HasHours ? BudgetHours(p, s.HoursFrom, s.HoursTo) : 0m });
        }
        return lines;
    }

    /// <summary>
    /// Column keys must match the dictionary keys written by Row. The Kind decides which groups
    /// follow the shared budget columns, and Remarks always comes last.
    /// </summary>
    static List<XlsxBook.Col> Cols(Kind k, bool ar)
    {
        var m = XlsxBook.Kind.Money;
        var bud = ar ? "تفاصيل البدجيت" : "Budgeted Salary Details";
        var gro = ar ? "تفاصيل الراتب الإجمالي" : "Gross Salary Details";
        var net = ar ? "تفاصيل الراتب الفعلي (الصافي)" : "Net Salary Details";
        var cols = new List<XlsxBook.Col>
        {
            new("proj",   "", ar ? "المشروع" : "Project Ref", XlsxBook.Kind.Center, 10),
            new("emp",    "", ar ? "رقم الموظف" : "Emp No", XlsxBook.Kind.Center, 10),
            new("name",   "", ar ? "الاسم" : "Name", XlsxBook.Kind.Text, 30),
            new("desig",  "", ar ? "المسمى الوظيفي" : "Position / Project", XlsxBook.Kind.Text, 24),
            new("pos",    "", ar ? "وظيفة البدجيت" : "DALNENIX Position", XlsxBook.Kind.Text, 26),
            new("b_basic", bud, ar ? "الأساسي" : "Basic", m),
            new("b_alw",   bud, ar ? "البدلات" : "Other Allowance", m),
            new("b_nor",   bud, ar ? "إضافي عادي" : "Normal OT Allowance", m),
            new("b_hol",   bud, ar ? "إضافي عطلات" : "Holiday Overtime", m),
            new("b_total", bud, ar ? "الإجمالي" : "Total Salary", m),
        };
        if (k != Kind.Net)
        {
            cols.Add(new("g_basic", gro, ar ? "الأساسي" : "Basic", m));
            cols.Add(new("g_alw",   gro, ar ? "البدلات" : "Other Allowance", m));
            cols.Add(new("g_total", gro, ar ? "الإجمالي" : "Total Salary", m));
            cols.Add(new("v_g", "", ar ? "الفرق (البدجيت − الإجمالي)" : "Variation (Budget − Gross)", m, 13));
        }
        if (k != Kind.Gross)
        {
            cols.Add(new("n_basic", net, ar ? "الأساسي" : "Basic", m));
            cols.Add(new("n_alw",   net, ar ? "البدلات" : "Other Allowance", m));
            cols.Add(new("n_nor",   net, ar ? "إضافي عادي" : "Normal OT", m));
            cols.Add(new("n_hol",   net, ar ? "إضافي عطلات" : "Holiday OT", m));
            cols.Add(new("n_other", net, ar ? "أخرى (+/−)" : "Other (+/−)", m));
            cols.Add(new("n_total", net, ar ? "الصافي" : "Total Salary", m));
            cols.Add(new("v_n", "", ar ? "الفرق (البدجيت − الصافي)" : "Variation (Budget − Net)", m, 13));
        }
        cols.Add(new("remarks", "", ar ? "ملاحظات" : "Remarks", XlsxBook.Kind.Text, 30));
        return cols;
    }

    /// <summary>
    /// Builds one data row keyed like Cols. Keys for groups a sheet lacks are ignored by column, so
    /// one row shape serves all three sheets.
    /// </summary>
    static Dictionary<string, object?> Row(Line l)
    {
        var p = l.Plan;
        var r = new Dictionary<string, object?>
        {
            ["proj"] = p.Project, ["emp"] = l.Vacant ? "" : (l.Ee.Length > 0 ? l.Ee : l.Emp),
            ["name"] = l.Name, ["desig"] = l.Desig, ["pos"] = p.Desc,
            ["b_basic"] = p.Sal, ["b_alw"] = p.Alw, ["b_nor"] = p.NorOt, ["b_hol"] = p.HolOt, ["b_total"] = p.Total,
            ["remarks"] = l.Remarks,
        };
        // Vacant lines and lines without pay data leave the gross cells and variation absent, not
        // zero.
        if (!l.Vacant && l.HasGross)
        {
            r["g_basic"] = l.GBasic; r["g_alw"] = l.GAllow; r["g_total"] = l.GTotal;
            // Variation is the seat budget minus actual pay, so a positive value means pay came in
            // under budget.
            r["v_g"] = p.Total - l.GTotal;
        }
        if (!l.Vacant && l.HasNet)
        {
            r["n_basic"] = l.NBasic; r["n_alw"] = l.NAllow; r["n_nor"] = l.NNor; r["n_hol"] = l.NHol; r["n_other"] = l.NOther; r["n_total"] = l.NTotal;
            r["v_n"] = p.Total - l.NTotal;
        }
        return r;
    }

    static string PeriodText(Source s, bool ar)
    {
        // Uses Year and Month when they form a valid month, otherwise the month of the period end.
        var m = s.Year > 0 && s.Month is >= 1 and <= 12 ? new DateTime(s.Year, s.Month, 1) : s.To;
        return ar ? $"فترة الرواتب: {m.ToString("MMMM yyyy", new CultureInfo("ar-EG"))} ({s.From:dd-MM-yyyy} إلى {s.To:dd-MM-yyyy})"
                  : $"Pay period: {m.ToString("MMM yyyy", Inv)} ({s.From.ToString("dd-MMM-yyyy", Inv)} to {s.To.ToString("dd-MMM-yyyy", Inv)})";
    }

    /// <summary>
    /// Expects lines produced by Lines from the same Source. Sheets come out in a fixed order: the
    /// three salary comparisons, then hours if available, then the project summary.
    /// </summary>
    public static List<XlsxBook.Sheet> Sheets(Source s, List<Line> lines, string projectFilter, bool ar)
    {
        var sheets = new List<XlsxBook.Sheet>();
        // With a filter, the title shows the code and adds the project name only when one is known
        // and not empty.
        var projTitle = projectFilter.Length == 0 ? (ar ? "كل المشاريع" : "All projects")
            : projectFilter + (s.ProjectNames.TryGetValue(projectFilter, out var pn) && pn.Length > 0 ? " — " + pn : "");

        var budSh = ar ? "ميزانية الساعات مقابل الساعات الفعلية" : "BUDGETED HOURS VS ACTUAL HOURS";
        var subP = ar ? $"فترة الحضور: {s.HoursFrom:dd-MM-yyyy} إلى {s.HoursTo:dd-MM-yyyy}" : $"Attendance period: {s.HoursFrom.ToString("dd-MM-yyyy", Inv)} to {s.HoursTo.ToString("dd-MM-yyyy", Inv)}";
        var sumSh = ar ? "ملخص المشاريع" : "PROJECT SUMMARY";
        var assumption = ar ? "المخططة = الساعات اليومية × أيام الفترة × (أيام العمل أسبوعياً ÷ 7) — بلا أيام محددة تُحسب 6 أيام"
                            : "Budgeted = hours per day × period days × (work days per week ÷ 7) — 6 days are assumed when none is set";
        var totalWord = ar ? "الإجمالي" : "Total";

        // Each tuple gives the column Kind, the sheet tab name, and the English and Arabic titles.
        foreach (var (k, shName, eng, araB) in new[] { (Kind.All, "Budgt vs Gross Vs Net", "BUDGET VS GROSS VS NET", "البدجيت مقابل الإجمالي والصافي"),
                                                      (Kind.Net, "Budgt vs Net Salary",  "COMPARISON BUDGET VS NET SALARY", "مقارنة البدجيت بالراتب الصافي"),
                                                      (Kind.Gross, "Budgt vs Gross",     "COMPARISON BUDGET VS GROSS", "مقارنة البدجيت بالراتب الإجمالي") })
        {
            // Three frozen columns keep project, employee number and name visible while scrolling.
            var sh = new XlsxBook.Sheet { Name = shName, Title = ar ? araB : eng, Cols = Cols(k, ar), FreezeCols = 3, TotalLabel = totalWord };
            var vacantN = lines.Count(l => l.Vacant);
            // The slot count includes vacant lines, so it matches the summary's Slots column
            // total.
            sh.SubLines.Add(PeriodText(s, ar) + "  ·  " + projTitle + "  ·  " +
                (ar ? $"الخانات: {lines.Count:N0} (شاغرة {vacantN:N0})" : $"Slots: {lines.Count:N0} (vacant {vacantN:N0})"));
            foreach (var l in lines) sh.Rows.Add(Row(l));
            sheets.Add(sh);
        }

        if (s.HasHours)
        {
            var knd = XlsxBook.Kind.Num;
            var h = new XlsxBook.Sheet
            {
                Name = "Budgt vs Hours",
                Title = budSh, FreezeCols = 3, TotalLabel = totalWord,
                Cols = new()
                {
                    new("proj", "", ar ? "المشروع" : "Project Ref", XlsxBook.Kind.Center, 10),
                    new("emp", "", ar ? "رقم الموظف" : "Emp No", XlsxBook.Kind.Center, 10),
                    new("name", "", ar ? "الاسم" : "Name", XlsxBook.Kind.Text, 30),
                    new("pos", "", ar ? "وظيفة البدجيت" : "DALNENIX Position", XlsxBook.Kind.Text, 26),
                    new("dh", ar ? "الساعات المعتمدة" : "Contract hours", ar ? "يومياً" : "Per day", knd, 8, false),
                    new("wd", ar ? "الساعات المعتمدة" : "Contract hours", ar ? "أيام/أسبوع" : "Days/week", XlsxBook.Kind.Int, 8, false),
                    new("bh", ar ? "الساعات المعتمدة" : "Contract hours", ar ? "المخططة للفترة" : "Budgeted", knd, 11),
                    new("aw", ar ? "الساعات الفعلية" : "Actual hours", ar ? "عمل" : "Worked", knd, 10),
                    new("ao", ar ? "الساعات الفعلية" : "Actual hours", ar ? "إضافي" : "Overtime", knd, 10),
                    new("at", ar ? "الساعات الفعلية" : "Actual hours", ar ? "الإجمالي" : "Total", knd, 10),
                    new("vh", "", ar ? "الفرق (المخطط − الفعلي)" : "Variation (Budget − Actual)", knd, 13),
                    new("util", "", ar ? "نسبة الاستغلال %" : "Utilisation %", knd, 11, false),
                    new("remarks", "", ar ? "ملاحظات" : "Remarks", XlsxBook.Kind.Text, 30),
                },
            };
            h.SubLines.Add(subP + "  ·  " + projTitle + "  ·  " + assumption);
            foreach (var l in lines)
            {
                var p = l.Plan;
                var rr = new List<string>();
                // Hours remarks are built fresh and do not reuse the salary remarks.
                if (p.DailyHours <= 0m) rr.Add(ar ? "لا توجد ساعات معتمدة للوظيفة فى الخطة" : "No contract hours set for the position");
                if (l.Vacant) rr.Add(ar ? "شاغرة" : "Vacant");
                var row = new Dictionary<string, object?>
                {
                    ["proj"] = p.Project, ["emp"] = l.Vacant ? "" : (l.Ee.Length > 0 ? l.Ee : l.Emp),
                    ["name"] = l.Name, ["pos"] = p.Desc,
                    ["dh"] = p.DailyHours, ["wd"] = p.WeekDays, ["bh"] = l.BHours,
                    ["remarks"] = string.Join(" · ", rr),
                };
                if (!l.Vacant)
                {
                    row["aw"] = l.AWork; row["ao"] = l.AOt; row["at"] = l.ATotal;
                    // Positive means fewer hours were worked than budgeted.
                    row["vh"] = l.BHours - l.ATotal;
                    // Example: 190 actual hours against 205.7 budgeted gives 19000 / 205.7 =
                    // 92.37, rounded to 92.4. A zero budget leaves the cell empty, which avoids
                    // dividing by zero.
                    if (l.BHours > 0m) row["util"] = Math.Round(l.ATotal * 100m / l.BHours, 1);
                }
                else row["vh"] = l.BHours;
                h.Rows.Add(row);
            }
            sheets.Add(h);
        }

        var sum = new XlsxBook.Sheet
        {
            Name = "Project Summary",
            Title = sumSh, FreezeCols = 2, TotalLabel = totalWord,
            Cols = new()
            {
                new("proj", "", ar ? "المشروع" : "Project Ref", XlsxBook.Kind.Center, 10),
                new("pname", "", ar ? "اسم المشروع" : "Project Name", XlsxBook.Kind.Text, 34),
                new("slots", "", ar ? "الخانات" : "Slots", XlsxBook.Kind.Int, 8, true),
                new("filled", "", ar ? "المعيَّنون" : "Assigned", XlsxBook.Kind.Int, 9, true),
                new("vacant", "", ar ? "الشاغرة" : "Vacant", XlsxBook.Kind.Int, 8, true),
                new("budget", "", ar ? "البدجيت" : "Budget", XlsxBook.Kind.Money, 14),
                new("gross", "", ar ? "الإجمالي" : "Gross", XlsxBook.Kind.Money, 14),
                new("v_g", "", ar ? "الفرق (البدجيت − الإجمالي)" : "Variation (Budget − Gross)", XlsxBook.Kind.Money, 14),
                new("net", "", ar ? "الصافي" : "Net", XlsxBook.Kind.Money, 14),
                new("v_n", "", ar ? "الفرق (البدجيت − الصافي)" : "Variation (Budget − Net)", XlsxBook.Kind.Money, 14),
            },
        };
        if (s.HasHours)
        {
            sum.Cols.Add(new("bh", ar ? "الساعات" : "Hours", ar ? "المخططة" : "Budgeted", XlsxBook.Kind.Num, 11));
            sum.Cols.Add(new("ah", ar ? "الساعات" : "Hours", ar ? "الفعلية" : "Actual", XlsxBook.Kind.Num, 11));
            sum.Cols.Add(new("vh", ar ? "الساعات" : "Hours", ar ? "الفرق" : "Variation", XlsxBook.Kind.Num, 11));
        }
        sum.SubLines.Add(PeriodText(s, ar) + (ar ? "  ·  البدجيت للخانات المعيَّنة فقط عند المقارنة بالإجمالي والصافي" : "  ·  Variations compare the budget of filled slots only"));
        // Groups lines by project ignoring case, so every line, vacant ones included, lands in one
        // summary row.
        foreach (var g in lines.GroupBy(l => l.Plan.Project, StringComparer.OrdinalIgnoreCase).OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase))
        {
            // Assigned lines only. Actual pay and hours come from these.
            var back = g.Where(l => !l.Vacant).ToList();                  // filled slots only
            // Full budget of each distinct Plan object: Headcount × per-seat Total, which covers
            // vacant seats too.
            var bud = g.Select(l => l.Plan).Distinct().Sum(p => p.Headcount * p.Total);
            var gross = back.Where(l => l.HasGross).Sum(l => l.GTotal);
            var net = back.Where(l => l.HasNet).Sum(l => l.NTotal);
            // The compared budgets count only filled lines that have pay data, so each variation
            // sets a seat's budget against that same seat's pay.
            var grossBud = back.Where(l => l.HasGross).Sum(l => l.Plan.Total);
            var netBud = back.Where(l => l.HasNet).Sum(l => l.Plan.Total);
            s.ProjectNames.TryGetValue(g.Key, out var projName);
            sum.Rows.Add(new Dictionary<string, object?>
            {
                ["proj"] = g.Key, ["pname"] = projName ?? "",
                ["slots"] = g.Count(), ["filled"] = back.Count, ["vacant"] = g.Count() - back.Count,
                ["budget"] = bud, ["gross"] = gross, ["v_g"] = grossBud - gross, ["net"] = net, ["v_n"] = netBud - net,
            });
            if (s.HasHours)
            {
                // Hours cells are added to the row just appended for this project.
                var dr = sum.Rows[^1];
                // Budgeted hours include vacant seats, while actual hours come from assigned lines
                // only.
                var bh = g.Sum(l => l.BHours);
                var ah = back.Sum(l => l.ATotal);
                dr["bh"] = bh; dr["ah"] = ah; dr["vh"] = bh - ah;
            }
        }
        sheets.Add(sum);
        return sheets;
    }

    /// <summary>
    /// Falls back to the period end's year or month when either is unset. The month is zero-padded,
    /// so 3 becomes "03".
    /// </summary>
    public static string FileName(Source s) => $"Budget_vs_Gross_vs_Net_{(s.Year > 0 ? s.Year : s.To.Year)}_{(s.Month > 0 ? s.Month : s.To.Month):00}.xlsx";
}
