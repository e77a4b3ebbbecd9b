/*
 * Builds a monthly job-cost report. Each salary-master line is split across projects in proportion
 * to the days booked through AddDay, or falls back to the employee's home project or the
 * Unallocated marker. Each share then gets monthly leave, end-of-service and air-ticket
 * provisions. Callers fill a Source (Sm, Prov, Days, Home, TicketEligible, ProjectNames and
 * optionally Calc) and call Lines, optionally filtered to one project. They pass the result to
 * Sheets, which builds a detail sheet banded by project and a per-project summary sheet. Provision
 * settings travel as a semicolon-separated key=value string read by Prov.Parse and written by
 * Prov.Serialize.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Work_Hub.Services;

/// <summary>منشئ كشف تكلفة المشاريع حسب الموظف — مخصصات شهرية (الإجازة ونهاية الخدمة والتذكرة) على الأساسي/الإجمالي.</summary>
public static class CostingReport
{
    /// <summary>
    /// Setting key matching the one named in the Source.Prov summary; its value is expected in the
    /// format Prov.Parse reads.
    /// </summary>
    public const string ProvKey = "costing_provisions";

    /// <summary>
    /// Project code for employees with no booked days and no home project; Lines sorts these rows
    /// last and PName gives them a fixed description.
    /// </summary>
    public const string Unallocated = "—";

    /// <summary>حالات استعلام التذكرة المستحق.</summary>
    public static bool HasTicket(string? entitlement)
    {
        // Null becomes empty, and text is trimmed and lowercased before the check, so " N/A "
        // means no ticket; any other non-empty text, such as "yes", counts as entitled.
        var e = (entitlement ?? "").Trim().ToLowerInvariant();
        return e.Length > 0 && e is not ("no" or "na" or "لا" or "none" or "n/a" or "false" or "لا يوجد" or "-" or "0");
    }

    /// <summary>
    /// Provision settings; every field keeps its initializer value unless Parse finds a valid entry
    /// for it.
    /// </summary>
    public sealed class Prov
    {
        /// <summary>تذكرة الطيران شهرياً لكل موظف.</summary>
        public decimal Ticket;
        /// <summary>true = مخصص التذكرة شهرياً لكل موظف بلا استثناء؛ false = لمن له استحقاق تذكرة فقط.</summary>
        public bool TicketAll;
        /// <summary>أساس المخصص: gross = الأساسي + البدلات، basic = الأساسي فقط.</summary>
        public static string NormBase(string? v) => (v ?? "").Trim().ToLowerInvariant() == "basic" ? "basic" : "gross";

        /// <summary>
        /// Parts without exactly one '=' are skipped, unknown keys are ignored, and a repeated key
        /// overwrites the earlier value. Example: "ls=8.33;eos=-1;lsbase=Basic" gives LsPct 8.33,
        /// keeps EosPct at its default because negatives are rejected, and sets LsBase to "basic".
        /// </summary>
        public static Prov Parse(string? payload)
        {
            var p = new Prov();
            foreach (var part in (payload ?? "").Split(';'))
            {
                var kv = part.Split('='); if (kv.Length != 2) continue;
                var k = kv[0].Trim().ToLowerInvariant();
                var vs = kv[1].Trim();
                if (k == "lsbase") { p.LsBase = NormBase(vs); continue; }
                if (k == "eosbase") { p.EosBase = NormBase(vs); continue; }
                // Only the exact text "1" or "true" turns this on; "True" or "yes" leave it false
                // because the value is trimmed but not lowercased.
                if (k == "ticketall") { p.TicketAll = vs == "1" || vs == "true"; continue; }
                // Invariant culture with NumberStyles.Number means '.' is the decimal point and
                // ',' a group separator, so "1,000" reads as 1000 on any machine.
                if (!decimal.TryParse(kv[1].Trim(), NumberStyles.Number, Inv, out var d) || d < 0) continue;
                switch (kv[0].Trim().ToLowerInvariant())
                {
                    case "ls": p.LsPct = d; break;
                    case "eos": p.EosPct = d; break;
                    case "ticket": p.Ticket = d; break;
                }
            }
            return p;
        }

        /// <summary>
        /// Writes every field with invariant formatting and normalized bases, so Parse(Serialize())
        /// reproduces the same settings; TicketAll is written as 1 or 0.
        /// </summary>
        public string Serialize() => $"ls={LsPct.ToString(Inv)};eos={EosPct.ToString(Inv)};ticket={Ticket.ToString(Inv)};lsbase={NormBase(LsBase)};eosbase={NormBase(EosBase)};ticketall={(TicketAll ? 1 : 0)}";

        /// <summary>نسبة مخصص الإجازة الشهرية (%) من أساسها.</summary>
        public decimal LsPct = 5.8333m;
        /// <summary>نسبة مخصص نهاية الخدمة الشهرية (%) من أساسها.</summary>
        public decimal EosPct = 5.8333m;
        /// <summary>أساس مخصص الإجازة.</summary>
        public string LsBase = "gross";                  // الأساسي/الإجمالي
        /// <summary>أساس مخصص نهاية الخدمة.</summary>
        public string EosBase = "basic";                 // الأساسي فقط
    }

    /// <summary>
    /// Per-month inputs that Lines and Sheets read; the caller fills it before either is called.
    /// </summary>
    public sealed class Source
    {
        /// <summary>
        /// Starts as null and must be assigned before Sheets or FileName, which read its period
        /// fields directly.
        /// </summary>
        public SalaryMasterReport.Source Sm = null!;

        /// <summary>بصمة فعلية مبوَّبة على المشروع: موظف → (مشروع → أيام).</summary>
        public void AddDay(string emp, string project)
        {
            // Keys go through SalaryMasterReport.K, the same normalizer Lines uses for lookup, so
            // both sides match; a blank employee or project records nothing.
            emp = SalaryMasterReport.K(emp); project = (project ?? "").Trim();
            if (emp.Length == 0 || project.Length == 0) return;
            if (!Days.TryGetValue(emp, out var m)) Days[emp] = m = new(StringComparer.OrdinalIgnoreCase);
            // Each call adds one day: three calls for P1 and one for P2 give P1=3 and P2=1.
            m[project] = (m.TryGetValue(project, out var n) ? n : 0) + 1;
        }

        /// <summary>مخصصات الكشف المخزّنة لهذا الشهر (مفتاح costing_provisions).</summary>
        public Prov Prov = new();
        /// <summary>الأيام المبوَّبة فعلياً لكل موظف حسب المشروع.</summary>
        public Dictionary<string, Dictionary<string, int>> Days = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Employee key to home project, used when no days are booked; an empty value is treated
        /// like a missing entry.
        /// </summary>
        public Dictionary<string, string> Home = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>موظفون مستحقو تذكرة شهرياً.</summary>
        public HashSet<string> TicketEligible = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Project code to description for PName; an unknown code shows an empty description.
        /// </summary>
        public Dictionary<string, string> ProjectNames = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>مخصص الموظف الشهري المحسوب مسبقاً: موظف → (الإجازة, نهاية الخدمة, التذكرة).</summary>
        public Dictionary<string, (decimal Ls, decimal Eos, decimal Tkt)> Calc = new(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// One employee's share on one project. Every amount is already multiplied by that share. Total
    /// excludes provisions, and Prov sums the three provision amounts.
    /// </summary>
    public sealed class Line
    {
        public string Project = "";
        public string Emp = "";
        public string Ee = "";
        public string Name = "";
        public decimal Days, NorH, HolH;
        public decimal Basic, Allow, NorA, HolA;
        public decimal Ls, Eos, Ticket;
        /// <summary>
        /// Earnings components other than basic, keyed as in the salary-master line, each scaled by
        /// the share.
        /// </summary>
        public Dictionary<string, decimal> Comp = new();
        public decimal Total => Basic + Allow + NorA + HolA;
        public decimal Prov => Ls + Eos + Ticket;
    }

    /// <summary>يبني سطور الكشف: كل موظف يُوزَّع على مشاريعه المبوَّبة بنسبة أيامه فيها، وإلا على مشروعه الأساسي أو "غير موزَّع".</summary>
    public static List<Line> Lines(Source s, List<SalaryMasterReport.Line> sm, string projectFilter)
    {
        var o = new List<Line>();
        // Percentages become fractions once per call, e.g. 5.8333 becomes 0.058333.
        var lp = s.Prov.LsPct / 100m; var ep = s.Prov.EosPct / 100m;
        foreach (var l in sm)
        {
            // Normalized the same way as in AddDay so the Days, Home, TicketEligible and Calc
            // lookups match.
            var k = SalaryMasterReport.K(l.Slip.Emp);
            var dist = new List<(string Proj, decimal Part)>();
            // With booked days, each project's share is its days over the total, largest first:
            // P1=3 and P2=1 give 0.75 and 0.25. The positive-sum check prevents dividing by zero;
            // otherwise the whole line goes to the home project or Unallocated with share 1.
            if (s.Days.TryGetValue(k, out var byProj) && byProj.Sum(x => x.Value) > 0)
            {
                var tot = (decimal)byProj.Sum(x => x.Value);
                dist.AddRange(byProj.OrderByDescending(x => x.Value).Select(x => (x.Key, (decimal)x.Value / tot)));
            }
            else
                dist.Add((s.Home.TryGetValue(k, out var h) && h.Length > 0 ? h : Unallocated, 1m));
            var totalAllow = l.Slip.TotalAllow;
            // Overtime amounts come from l.A under "ot_n" and "ot_h"; an absent entry counts as
            // zero.
            var otN = l.A.TryGetValue("ot_n", out var v1) ? v1 : 0m;
            var otH = l.A.TryGetValue("ot_h", out var v2) ? v2 : 0m;
            // TicketAll overrides the per-employee eligibility set.
            var eligible = s.Prov.TicketAll || s.TicketEligible.Contains(k);
            foreach (var (proj, part) in dist)
            {
                // The filter works per share: an employee split over P1 and P2 keeps only the P1
                // share when filtering for P1. Matching ignores case, and an empty filter keeps
                // everything.
                if (projectFilter.Length > 0 && !string.Equals(proj, projectFilter, StringComparison.OrdinalIgnoreCase)) continue;
                var r = new Line
                {
                    Project = proj, Emp = l.Emp.Code, Ee = l.Emp.Ee, Name = l.Emp.Name,
                    Days = l.Slip.Attended * part, NorH = l.NorH * part, HolH = l.HolH * part,
                    Basic = l.Slip.Basic * part, Allow = totalAllow * part,
                    NorA = otN * part, HolA = otH * part,
                };
                // Basic is left out because the Basic column already carries it.
                foreach (var c in l.E.Where(x => x.Key != "basic"))      // مكونات الاستحقاق عدا الأساسي
                    r.Comp[c.Key] = c.Value * part;
                // A Calc entry for the employee wins and is scaled by the share. An employee
                // without an entry, or an empty Calc, falls back to the percentage formula below.
                if (s.Calc.Count > 0 && s.Calc.TryGetValue(k, out var cc))
                {
                    r.Ls = cc.Ls * part; r.Eos = cc.Eos * part; r.Ticket = cc.Tkt * part;
                }
                else
                {
                    // r.Basic and r.Allow are already scaled, so no extra multiplication by part
                    // is needed. LS uses basic only when LsBase is exactly "basic"; EOS uses gross
                    // only when EosBase is exactly "gross". Example: basic 3000, allowance 1000,
                    // share 0.75 gives 2250 and 750; LS on gross = 3000 × 0.058333 ≈ 175.00, EOS
                    // on basic = 2250 × 0.058333 ≈ 131.25.
                    r.Ls = (s.Prov.LsBase == "basic" ? r.Basic : r.Basic + r.Allow) * lp;
                    r.Eos = (s.Prov.EosBase == "gross" ? r.Basic + r.Allow : r.Basic) * ep;
                    // The flat monthly ticket amount is split by share; ineligible employees get
                    // zero.
                    r.Ticket = eligible ? s.Prov.Ticket * part : 0;
                }
                o.Add(r);
            }
        }
        // Unallocated rows sort last because false orders before true. Then rows sort by project
        // ignoring case, then by the Ee code, or the Emp code when Ee is empty.
        return o.OrderBy(x => x.Project == Unallocated).ThenBy(x => x.Project, StringComparer.OrdinalIgnoreCase)
            .ThenBy(x => x.Ee.Length > 0 ? x.Ee : x.Emp, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Rounds to two decimals with midpoints away from zero, so 2.345 becomes 2.35; only days and
    /// hours pass through it, and money values stay unrounded.
    /// </summary>
    static decimal R(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

    /// <summary>الكشف التفصيلي (كل موظف داخل مشروعه) + جدول ملخص المشاريع.</summary>
    public static List<XlsxBook.Sheet> Sheets(Source s, List<Line> lines, bool ar)
    {
        var sm = s.Sm;
        // Uses Year and Month when they form a valid month; otherwise the date of Sm.To stands in
        // as the period.
        var period = sm.Year > 0 && sm.Month >= 1 && sm.Month <= 12 ? new DateTime(sm.Year, sm.Month, 1) : sm.To;
        string BaseAr(string at) => at == "basic" ? "الأساسي" : "الأساسي والبدلات";
        string BaseEn(string av) => av == "basic" ? "basic" : "basic + allowances";
        // The Arabic subtitle formats the month with ar-EG names; the English one uses invariant
        // abbreviated month names.
        var sub1 = ar ? $"فترة الرواتب: {period.ToString("MMMM yyyy", new CultureInfo("ar-EG"))} ({sm.From:dd-MM-yyyy} إلى {sm.To:dd-MM-yyyy})"
            : $"Pay period: {period.ToString("MMM yyyy", Inv)} ({sm.From.ToString("dd-MMM-yyyy", Inv)} to {sm.To.ToString("dd-MMM-yyyy", Inv)})";
        var sub2 = ar ? $"المخصصات: الإجازة {s.Prov.LsPct.ToString("0.####", Inv)}% من {BaseAr(s.Prov.LsBase)} · نهاية الخدمة {s.Prov.EosPct.ToString("0.####", Inv)}% من {BaseAr(s.Prov.EosBase)} · التذكرة {s.Prov.Ticket.ToString("0.##", Inv)} شهرياً {(s.Prov.TicketAll ? "لكل موظف" : "لمن له استحقاق")}"
            : $"Provisions: LS {s.Prov.LsPct.ToString("0.####", Inv)}% of {BaseEn(s.Prov.LsBase)} · EOS {s.Prov.EosPct.ToString("0.####", Inv)}% of {BaseEn(s.Prov.EosBase)} · Air ticket {s.Prov.Ticket.ToString("0.##", Inv)} monthly {(s.Prov.TicketAll ? "for every employee" : "when entitled")}";

        // أعمدة تفصيل البدلات — من الموظفين المعروضين بالترتيب: سكن، مواصلات، هاتف، باقي البنود، أخرى.
        var allowKeys = lines.SelectMany(l => l.Comp.Where(x => Math.Abs(x.Value) >= 0.005m).Select(x => x.Key)).Distinct()
            .OrderBy(x => x switch { "housing" => 0, "transport" => 1, "phone" => 2, "other" => 9, _ => 5 })
            .ThenBy(x => x.StartsWith("t:") && int.TryParse(x.Substring(2), out var n) ? n : int.MaxValue).ToList();
        // The four fixed keys get fixed labels. "t:" keys look up sm.AllowNames by the suffix,
        // prefer the name in the report language and fall back to the other. Any other key shows
        // as is. Above this line, allowKeys only includes components reaching 0.005 in absolute
        // value on some line, and orders "t:" keys by numeric suffix, with non-numeric suffixes
        // last.
        string CompName(string key) => key switch
        {
            "housing" => ar ? "السكن" : "HRA",
            "transport" => ar ? "المواصلات" : "TA",
            "phone" => ar ? "الهاتف" : "Phone",
            "other" => ar ? "بدلات أخرى" : "Other Allowance",
            _ => key.StartsWith("t:") && sm.AllowNames.TryGetValue(key.Substring(2), out var a) ? (ar ? (a.Ar.Length > 0 ? a.Ar : a.En) : (a.En.Length > 0 ? a.En : a.Ar)) : key
        };
        // Group headers shown over the allowance breakdown and the provision columns.
        var cG = ar ? "تفصيل البدلات" : "Allowance Breakdown";
        var pG = ar ? "المخصصات" : "Provisions";
        var detailCols = new List<XlsxBook.Col>
        {
            new("sl", "", ar ? "م" : "Sl.No", XlsxBook.Kind.Int, 6, false),
            new("emp", "", ar ? "رقم الموظف" : "Job.Code", XlsxBook.Kind.Center, 10),
            new("proj", "", ar ? "المشروع" : "Project Code", XlsxBook.Kind.Center, 10),
            new("name", "", ar ? "الاسم" : "Job Name", XlsxBook.Kind.Text, 30),
            new("days", "", ar ? "الأيام" : "Days", XlsxBook.Kind.Num, 7),
            new("nor_h", "", ar ? "إضافي عادي (س)" : "Nor OT.Hrs", XlsxBook.Kind.Num, 8),
            new("hol_h", "", ar ? "إضافي عطلة (س)" : "Hol OT.Hrs", XlsxBook.Kind.Num, 8),
            new("basic", "", ar ? "الأساسي" : "Basic", XlsxBook.Kind.Money),
            new("allow", "", ar ? "البدلات" : "Allowance", XlsxBook.Kind.Money),
        };
        // One money column per allowance key, keyed "c_" plus the key; the row loop fills the same
        // keys.
        foreach (var ak in allowKeys)
            detailCols.Add(new("c_" + ak, cG, CompName(ak), XlsxBook.Kind.Money));
        detailCols.Add(new("nor_a", "", ar ? "مبلغ الإضافي العادي" : "Nor OT Amount", XlsxBook.Kind.Money));
        detailCols.Add(new("hol_a", "", ar ? "مبلغ إضافي العطلة" : "Hol OT Amount", XlsxBook.Kind.Money));
        detailCols.Add(new("total", "", ar ? "إجمالي الراتب" : "Total Salary", XlsxBook.Kind.Money, 13));
        detailCols.Add(new("ls", pG, ar ? "الإجازة" : "LS", XlsxBook.Kind.Money));
        detailCols.Add(new("eos", pG, ar ? "نهاية الخدمة" : "EOS", XlsxBook.Kind.Money));
        detailCols.Add(new("tkt", pG, ar ? "تذكرة الطيران" : "Air Ticket", XlsxBook.Kind.Money));
        detailCols.Add(new("prov", pG, ar ? "إجمالي المخصصات" : "Total Provision", XlsxBook.Kind.Money));
        detailCols.Add(new("grand", "", ar ? "الإجمالي مع المخصصات" : "Total With Provisions", XlsxBook.Kind.Money, 14));
        var detail = new XlsxBook.Sheet
        {
            Name = "Projects & Employees",
            Title = ar ? "تكلفة المشاريع حسب الموظف" : "JOB COST — PROJECTS AND EMPLOYEES",
            Cols = detailCols,
            FreezeCols = 4,
            TotalLabel = ar ? "الإجمالي" : "Total"
        };
        detail.SubLines.Add(sub1); detail.SubLines.Add(sub2);
        // The serial number continues across project groups; band rows take no number.
        int sn = 1;
        // GroupBy keeps first-appearance order, so groups follow the sort from Lines and
        // Unallocated comes last.
        foreach (var grp in lines.GroupBy(l => l.Project))
        {
            // The band row fills only "sl" with code, description, line count and the sum of Total
            // plus Prov. Each employee appears at most once per project, so the line count equals
            // the employee count.
            detail.Rows.Add(new Dictionary<string, object?>
            {
                ["sl"] = $"{grp.Key}  —  {PName(grp.Key)}  ·  " + (ar ? $"{grp.Count():N0} موظف · الإجمالي {grp.Sum(x => x.Total + x.Prov):N2}"
                    : $"{grp.Count():N0} employees · total {grp.Sum(x => x.Total + x.Prov):N2}"),
                ["_band"] = true
            });
            foreach (var l in grp)
            {
                // Days and hours are rounded for display; money is passed at full precision.
                var row = new Dictionary<string, object?>
                {
                    ["sl"] = sn++, ["emp"] = l.Ee.Length > 0 ? l.Ee : l.Emp, ["proj"] = l.Project, ["name"] = l.Name,
                    ["days"] = R(l.Days), ["nor_h"] = R(l.NorH), ["hol_h"] = R(l.HolH),
                    ["basic"] = l.Basic, ["allow"] = l.Allow, ["nor_a"] = l.NorA, ["hol_a"] = l.HolA, ["total"] = l.Total,
                    ["ls"] = l.Ls, ["eos"] = l.Eos, ["tkt"] = l.Ticket, ["prov"] = l.Prov, ["grand"] = l.Total + l.Prov
                };
                // A component absent from this line becomes 0 so every row has every c_ column.
                foreach (var ak in allowKeys) row["c_" + ak] = l.Comp.TryGetValue(ak, out var cv) ? cv : 0m;
                detail.Rows.Add(row);
            }
        }

        // One row per project with the same group order as the detail sheet.
        var summary = new XlsxBook.Sheet
        {
            Name = "Project Summary",
            Title = ar ? "ملخص تكلفة المشاريع — " + period.ToString("MMMM yyyy", new CultureInfo("ar-EG")) : "JOB COST SUMMARY REPORT ON " + period.ToString("MMM/yyyy", Inv).ToUpperInvariant(),
            FreezeCols = 3,
            TotalLabel = ar ? "الإجمالي" : "Total",
            Cols = new List<XlsxBook.Col>
            {
                new("sl", "", ar ? "م" : "Sl.#", XlsxBook.Kind.Int, 6, false),
                new("proj", "", ar ? "المشروع" : "Job", XlsxBook.Kind.Center, 10),
                new("pname", "", ar ? "الوصف" : "Description", XlsxBook.Kind.Text, 40),
                new("emps", "", ar ? "الموظفون" : "Employees", XlsxBook.Kind.Int, 9, true),
                new("days", "", ar ? "الأيام" : "Days", XlsxBook.Kind.Num, 8),
                new("nor_h", "", ar ? "إضافي عادي (س)" : "Nor OT.Hrs", XlsxBook.Kind.Num, 9),
                new("hol_h", "", ar ? "إضافي عطلة (س)" : "Hol OT.Hrs", XlsxBook.Kind.Num, 9),
                new("basic", "", ar ? "الأساسي" : "Basic", XlsxBook.Kind.Money, 13),
                new("allow", "", ar ? "البدلات" : "Allowance", XlsxBook.Kind.Money, 13),
                new("nor_a", "", ar ? "مبلغ الإضافي العادي" : "Nor OT Amount", XlsxBook.Kind.Money, 13),
                new("hol_a", "", ar ? "مبلغ إضافي العطلة" : "Hol OT Amount", XlsxBook.Kind.Money, 13),
                new("total", "", ar ? "الإجمالي" : "Total", XlsxBook.Kind.Money, 14),
                new("prov", "", ar ? "المخصصات" : "Provisions", XlsxBook.Kind.Money, 13),
                new("grand", "", ar ? "الإجمالي مع المخصصات" : "Total With Provisions", XlsxBook.Kind.Money, 15),
            }
        };
        summary.SubLines.Add(sub1); summary.SubLines.Add(sub2);
        int usn = 1;
        // usn numbers projects, independent of the detail sheet's employee numbering.
        foreach (var grp in lines.GroupBy(l => l.Project))
        {
            summary.Rows.Add(new()
            {
                ["sl"] = usn++, ["proj"] = grp.Key, ["pname"] = PName(grp.Key),
                ["emps"] = grp.Select(x => x.Emp).Distinct(StringComparer.OrdinalIgnoreCase).Count(),
                ["days"] = R(grp.Sum(x => x.Days)), ["nor_h"] = R(grp.Sum(x => x.NorH)), ["hol_h"] = R(grp.Sum(x => x.HolH)),
                ["basic"] = grp.Sum(x => x.Basic), ["allow"] = grp.Sum(x => x.Allow), ["nor_a"] = grp.Sum(x => x.NorA), ["hol_a"] = grp.Sum(x => x.HolA),
                ["total"] = grp.Sum(x => x.Total), ["prov"] = grp.Sum(x => x.Prov), ["grand"] = grp.Sum(x => x.Total + x.Prov)
            });
        }
        // Declared after its uses, which C# allows for local functions; it reads ar and s from the
        // enclosing method.
        string PName(string p) => p == Unallocated ? (ar ? "غير موزَّع (لا حضور ولا تعيين)" : "Unallocated (no attendance, no assignment)")
            : (s.ProjectNames.TryGetValue(p, out var n) ? n : "");
        // The detail sheet comes first, then the summary.
        return new() { detail, summary };
    }

    /// <summary>
    /// Year and month come from Sm when positive, else from Sm.To; the month is zero-padded, so
    /// March gives "_03.xlsx".
    /// </summary>
    public static string FileName(Source s)
        => $"Costing_{(s.Sm.Year > 0 ? s.Sm.Year : s.Sm.To.Year)}_{(s.Sm.Month > 0 ? s.Sm.Month : s.Sm.To.Month):00}.xlsx";

    /// <summary>
    /// Shared by Parse, Serialize and the English text so numbers and dates ignore the machine
    /// culture.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
}
