/*
 * Builds the Salary Master workbook for a pay period. A Source is filled first: its Slips list is
 * populated directly, and the Add methods accumulate per-employee allowance items, deductions,
 * overtime movements and extras under keys normalised by K. Lines then turns each slip into a
 * Line. It splits allowance money not covered by the four named allowances across the employee's
 * allowance items by their monthly amounts. It splits the slip's overtime amount and hours into
 * normal and holiday parts in the ratio of the recorded movements. Sheets takes those Lines, built
 * from the same Source, and lays them out as one sheet with a column per allowance item, and
 * FileName names the file from the period.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Work_Hub.Services;

/// <summary>
/// بند الرواتب (Salary Master) لفترة: سطر لكل كشف بمعلومات الموظف، الأجر التعاقدي، مكونات الاستحقاق
/// (الأساسي والبدلات مفصّلة ببنودها، الإضافي العادي/العطلات، المكافآت) والخصومات والصافي.
/// المعطيات من <see cref="PayReportLoader.SalaryMaster"/>؛ تقرير التكاليف والميزانية يبنيان على سطوره.
/// </summary>
public static class SalaryMasterReport
{
    /// <summary>
    /// Fixes month names and date text in the English title and sub-line so they do not follow the
    /// machine's culture.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>مفتاح الموظف في القواميس: بلا مسافات وبأحرف كبيرة.</summary>
    public static string K(string? s) => (s ?? "").Trim().ToUpperInvariant();

    /// <summary>
    /// One payslip's figures. TotalAllow covers the four named allowances plus any remainder that
    /// Lines spreads over allowance items.
    /// </summary>
    public sealed class Slip
    {
        public string Emp = "";
        public decimal Basic, Housing, Transport, Phone, Other, TotalAllow;
        public decimal OtHours, OtAmount, Bonus;
        public decimal Loan, Advance, Penalty, OtherDed, Net;
        public decimal Days, Attended, AbsentDays, LeaveDays;
    }

    /// <summary>
    /// When Ee is non-empty it is used instead of Code, both for sorting lines and for the
    /// employee-number cell.
    /// </summary>
    public sealed class Emp
    {
        public string Code = "", Ee = "", Name = "", Designation = "", EmpType = "", PayMethod = "";
        public DateTime? Hire, Term;
    }

    /// <summary>الأجر التعاقدي الشهري.</summary>
    public sealed class Gross
    {
        public decimal Basic, Housing, Transport, Phone, Other;
        /// <summary>
        /// Sheets shows Total − Basic as the contract allowances figure.
        /// </summary>
        public decimal Total => Basic + Housing + Transport + Phone + Other;
    }

    /// <summary>
    /// Year and Month choose the period in the title and file name, while From and To are printed
    /// as the covered range.
    /// </summary>
    public sealed class Source
    {
        public int Year, Month;
        public DateTime From, To;
        public List<Slip> Slips = new();
        public Dictionary<string, Emp> Emps = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, Gross> Gross = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, (string Ar, string En)> AllowNames = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, (string Ar, string En)> DedNames = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>موظف → (نوع البدل → (المبلغ الشهري، مرتبط بالحضور)).</summary>
        public Dictionary<string, Dictionary<string, (decimal Amount, bool Att)>> Allows = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, Dictionary<string, decimal>> Deds = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>موظف → (ساعات/مبلغ الإضافي العادي، ساعات/مبلغ إضافي العطلات).</summary>
        public Dictionary<string, (decimal NorH, decimal NorA, decimal HolH, decimal HolA)> Ot = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>موظف → (المكافآت، الجوائز، إيداع الإجازات).</summary>
        public Dictionary<string, (decimal Bonus, decimal Award, decimal LeaveEnc)> Extra = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Repeated calls for the same employee and type add up the amounts, and the flag from the
        /// latest call replaces the earlier one: adding (100, true) then (50, false) stores (150,
        /// false).
        /// </summary>
        public void AddAllow(string emp, string type, decimal amount, bool att)
        {
            if (!Allows.TryGetValue(K(emp), out var d)) Allows[K(emp)] = d = new(StringComparer.OrdinalIgnoreCase);
            var o = d.TryGetValue(type, out var v) ? v : (0m, att);
            d[type] = (o.Item1 + amount, att);
        }

        public void AddDed(string emp, string type, decimal amount)
        {
            // Sums amounts per employee and deduction type, creating the inner dictionary on first
            // use.
            if (!Deds.TryGetValue(K(emp), out var d)) Deds[K(emp)] = d = new(StringComparer.OrdinalIgnoreCase);
            d[type] = (d.TryGetValue(type, out var v) ? v : 0m) + amount;
        }

        /// <summary>العادي = Normal، وما سواه (جمعة/عطلة/راحة) إضافي عطلات.</summary>
        public void AddOt(string emp, string type, decimal hours, decimal amount)
        {
            // An employee with no entry starts from the all-zero tuple.
            var o = Ot.TryGetValue(K(emp), out var v) ? v : default;
            // A blank or missing type counts as normal overtime; any other text, such as "Friday",
            // goes to the holiday side.
            bool normal = string.IsNullOrWhiteSpace(type) || type.Trim().Equals("Normal", StringComparison.OrdinalIgnoreCase);
            Ot[K(emp)] = normal ? (o.NorH + hours, o.NorA + amount, o.HolH, o.HolA) : (o.NorH, o.NorA, o.HolH + hours, o.HolA + amount);
        }

        public void AddExtra(string emp, decimal bonus, decimal award, decimal leaveEnc)
        {
            // All three figures accumulate across calls for the same employee.
            var o = Extra.TryGetValue(K(emp), out var v) ? v : default;
            Extra[K(emp)] = (o.Bonus + bonus, o.Award + award, o.LeaveEnc + leaveEnc);
        }
    }

    /// <summary>
    /// E holds earning components that Earnings sums, with "t:"-prefixed keys for allowance items.
    /// A holds overtime, bonus and deduction amounts. NorH and HolH hold the split overtime hours.
    /// </summary>
    public sealed class Line
    {
        public Slip Slip = new();
        public Emp Emp = new();
        public Gross Gross = new();
        /// <summary>مكونات الاستحقاق: basic, housing, transport, phone, other, t:&lt;نوع البدل&gt;.</summary>
        public Dictionary<string, decimal> E = new();
        /// <summary>مبالغ: ot_n, ot_h, bonus, loan, advance, penalty, ded.</summary>
        public Dictionary<string, decimal> A = new();
        public decimal NorH, HolH;
    }

    /// <summary>
    /// Rounds to two places with halves going away from zero: 2.345 becomes 2.35 and −2.345 becomes
    /// −2.35.
    /// </summary>
    private static decimal R(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// سطر لكل كشف. البدلات المسمّاة من الكشف، والباقي (إجمالي البدلات − المسمّاة) يوزَّع على بنود البدلات الإضافية
    /// بنسبة مبالغها المعرّفة؛ والإضافي على العادي/العطلات بنسبة الحركات المعتمدة (بلا حركات = عادي).
    /// </summary>
    public static List<Line> Lines(Source s, bool ar)
    {
        var list = new List<Line>();
        // Each slip yields its own line, so two slips for one employee give two rows.
        foreach (var sl in s.Slips)
        {
            var k = K(sl.Emp);
            var l = new Line
            {
                Slip = sl,
                Emp = s.Emps.TryGetValue(k, out var e) ? e : new Emp { Code = sl.Emp },
                Gross = s.Gross.TryGetValue(k, out var g) ? g : new Gross(),
            };
            // Basic is always stored; the other named allowances only when non-zero. Sheets writes
            // 0 for absent keys.
            l.E["basic"] = sl.Basic;
            foreach (var (key, v) in new[] { ("housing", sl.Housing), ("transport", sl.Transport), ("phone", sl.Phone), ("other", sl.Other) })
                if (v != 0) l.E[key] = v;
            // The part of total allowances not covered by the named four; it can be negative if
            // the named ones exceed the total.
            decimal rest = sl.TotalAllow - sl.Housing - sl.Transport - sl.Phone - sl.Other;
            if (rest != 0)
            {
                // Only items with a non-zero monthly amount serve as weights. An employee with no
                // items gets an empty list.
                var parts = s.Allows.TryGetValue(k, out var al) ? al.Where(x => x.Value.Amount != 0).ToList() : new();
                decimal total = parts.Sum(x => x.Value.Amount);
                // With no usable weights, the whole remainder is added to "other".
                if (total == 0) l.E["other"] = (l.E.TryGetValue("other", out var o) ? o : 0) + rest;
                else
                {
                    decimal given = 0;
                    for (int i = 0; i < parts.Count; i++)
                    {
                        // Each item gets its rounded share, and the last takes what is left, so
                        // the shares sum exactly to rest. For example, rest 100 over three equal
                        // items gives 33.33, 33.33 and 33.34.
                        decimal v = i == parts.Count - 1 ? rest - given : R(rest * parts[i].Value.Amount / total);
                        l.E["t:" + parts[i].Key] = v; given += v;
                    }
                }
            }
            // Without movements the tuple is all zeros, so otAll and hAll are 0 and everything
            // stays normal.
            var ot = s.Ot.TryGetValue(k, out var t) ? t : default;
            decimal otAll = ot.NorA + ot.HolA;
            // The movements give only the ratio; the money comes from the slip. OtAmount 300 with
            // normal 100 and holiday 200 gives hol 200 and ot_n 100.
            decimal hol = otAll > 0 ? R(sl.OtAmount * ot.HolA / otAll) : 0;
            l.A["ot_n"] = sl.OtAmount - hol;
            l.A["ot_h"] = hol;
            decimal hAll = ot.NorH + ot.HolH;
            // Hours are split by the hours ratio, independently of the amount split.
            l.HolH = hAll > 0 ? R(sl.OtHours * ot.HolH / hAll) : 0;
            l.NorH = sl.OtHours - l.HolH;
            l.A["bonus"] = sl.Bonus;
            l.A["loan"] = sl.Loan; l.A["advance"] = sl.Advance; l.A["penalty"] = sl.Penalty; l.A["ded"] = sl.OtherDed;
            list.Add(l);
        }
        // Sorted by Ee, or Code when Ee is empty, ignoring case; OrderBy is stable, so ties keep
        // slip order.
        return list.OrderBy(x => x.Emp.Ee.Length > 0 ? x.Emp.Ee : x.Emp.Code, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// These read the A keys set in Lines and throw for a Line that lacks them. Net is taken from
    /// the slip, not computed from these two.
    /// </summary>
    public static decimal Earnings(Line l) => l.E.Values.Sum() + l.A["ot_n"] + l.A["ot_h"] + l.A["bonus"];
    public static decimal Deductions(Line l) => l.A["loan"] + l.A["advance"] + l.A["penalty"] + l.A["ded"];

    /// <summary>ورقة بند الرواتب: معلومات الموظف، الأجر التعاقدي، الاستحقاقات بالتفصيل، الخصومات، الصافي وخانة التوقيع.</summary>
    public static List<XlsxBook.Sheet> Sheets(Source s, List<Line> lines, bool ar)
    {
        // A Year/Month outside the valid range falls back to the period's end date for the title.
        var period = s.Year > 0 && s.Month is >= 1 and <= 12 ? new DateTime(s.Year, s.Month, 1) : s.To;
        string gC = ar ? "الأجر التعاقدي" : "Contract Salary", gE = ar ? "الاستحقاقات" : "Earnings", gD = ar ? "الخصومات" : "Deductions";
        // The union of "t:" keys across all lines gives every allowance item one column. Ordinal
        // sorting keeps the column order stable.
        var allowKeys = lines.SelectMany(l => l.E.Keys).Where(x => x.StartsWith("t:")).Distinct().OrderBy(x => x, StringComparer.Ordinal).ToList();
        // Strips the "t:" prefix to find the name, using the other language when the requested one
        // is empty and the raw key when no name is defined.
        string AllowName(string key) => s.AllowNames.TryGetValue(key.Substring(2), out var n) ? (ar ? (n.Ar.Length > 0 ? n.Ar : n.En) : (n.En.Length > 0 ? n.En : n.Ar)) : key;
        var cols = new List<XlsxBook.Col>
        {
            new("sl", "", ar ? "م" : "Sl.No", XlsxBook.Kind.Int, 6, false),
            new("ee", "", ar ? "الرقم الوظيفي" : "EE No", XlsxBook.Kind.Center, 10),
            new("name", "", ar ? "الاسم" : "Name", XlsxBook.Kind.Text, 28),
            new("desig", "", ar ? "الوظيفة" : "Designation", XlsxBook.Kind.Text, 20),
            new("hire", "", ar ? "تاريخ التعيين" : "Joining Date", XlsxBook.Kind.Date),
            new("days", "", ar ? "أيام الشهر" : "Days", XlsxBook.Kind.Num, 7, false),
            new("att", "", ar ? "أيام الاستحقاق" : "Paid Days", XlsxBook.Kind.Num, 8, false),
            new("abs", "", ar ? "الغياب" : "Absent", XlsxBook.Kind.Num, 7),
            new("g_basic", gC, ar ? "الأساسي" : "Basic", XlsxBook.Kind.Money),
            new("g_allow", gC, ar ? "البدلات" : "Allowances", XlsxBook.Kind.Money),
            new("g_total", gC, ar ? "الإجمالي" : "Gross", XlsxBook.Kind.Money),
            new("basic", gE, ar ? "الأساسي" : "Basic", XlsxBook.Kind.Money),
            new("housing", gE, ar ? "السكن" : "HRA", XlsxBook.Kind.Money),
            new("transport", gE, ar ? "المواصلات" : "TA", XlsxBook.Kind.Money),
            new("phone", gE, ar ? "الهاتف" : "Phone", XlsxBook.Kind.Money),
            new("other", gE, ar ? "بدلات أخرى" : "Other Allow.", XlsxBook.Kind.Money),
        };
        // Allowance-item columns sit after "other" and before the overtime columns, under the
        // earnings group.
        foreach (var ak in allowKeys) cols.Add(new(ak, gE, AllowName(ak), XlsxBook.Kind.Money));
        cols.AddRange(new XlsxBook.Col[]
        {
            new("nor_h", gE, ar ? "إضافي عادي (س)" : "Nor OT Hrs", XlsxBook.Kind.Num, 8),
            new("ot_n", gE, ar ? "الإضافي العادي" : "Nor OT", XlsxBook.Kind.Money),
            new("hol_h", gE, ar ? "إضافي عطلة (س)" : "Hol OT Hrs", XlsxBook.Kind.Num, 8),
            new("ot_h", gE, ar ? "إضافي العطلات" : "Hol OT", XlsxBook.Kind.Money),
            new("bonus", gE, ar ? "المكافآت" : "Bonus", XlsxBook.Kind.Money),
            new("earn", gE, ar ? "إجمالي الاستحقاق" : "Total Earnings", XlsxBook.Kind.Money, 14),
            new("loan", gD, ar ? "القروض" : "Loans", XlsxBook.Kind.Money),
            new("advance", gD, ar ? "السلف" : "Advances", XlsxBook.Kind.Money),
            new("penalty", gD, ar ? "الجزاءات" : "Penalties", XlsxBook.Kind.Money),
            new("ded", gD, ar ? "خصومات أخرى" : "Other Ded.", XlsxBook.Kind.Money),
            new("ded_total", gD, ar ? "إجمالي الخصومات" : "Total Deductions", XlsxBook.Kind.Money, 14),
            new("net", "", ar ? "الصافي" : "Net Salary", XlsxBook.Kind.Money, 14),
            new("pay", "", ar ? "طريقة الدفع" : "Payment", XlsxBook.Kind.Center),
            new("sign", "", ar ? "التوقيع" : "Signature", XlsxBook.Kind.Text, 16),
        });
        var sh = new XlsxBook.Sheet
        {
            Name = "Salary Master",
            Title = (ar ? "بند الرواتب — " + period.ToString("MMMM yyyy", new CultureInfo("ar-EG")) : "SALARY MASTER — " + period.ToString("MMMM yyyy", Inv).ToUpperInvariant()),
            Cols = cols, FreezeCols = 3, TotalLabel = ar ? "الإجمالي" : "Total",
        };
        sh.SubLines.Add(ar ? $"الفترة: {s.From:yyyy-MM-dd} إلى {s.To:yyyy-MM-dd} · {lines.Count:N0} موظف"
                           : $"Period: {s.From.ToString("dd-MMM-yyyy", Inv)} to {s.To.ToString("dd-MMM-yyyy", Inv)} · {lines.Count:N0} employees");
        // Serial numbers run from 1 in the sorted line order.
        int n = 1;
        foreach (var l in lines)
        {
            var row = new Dictionary<string, object>
            {
                ["sl"] = n++, ["ee"] = l.Emp.Ee.Length > 0 ? l.Emp.Ee : l.Emp.Code, ["name"] = l.Emp.Name, ["desig"] = l.Emp.Designation,
                ["hire"] = (object?)l.Emp.Hire ?? "", ["days"] = l.Slip.Days, ["att"] = l.Slip.Attended, ["abs"] = l.Slip.AbsentDays,
                ["g_basic"] = l.Gross.Basic, ["g_allow"] = l.Gross.Total - l.Gross.Basic, ["g_total"] = l.Gross.Total,
                ["nor_h"] = l.NorH, ["hol_h"] = l.HolH, ["earn"] = Earnings(l), ["ded_total"] = Deductions(l), ["net"] = l.Slip.Net,
                ["pay"] = l.Emp.PayMethod, ["sign"] = "",
            };
            // Every row gets every earnings column, with 0 where the line has no such component.
            foreach (var key in new[] { "basic", "housing", "transport", "phone", "other" }.Concat(allowKeys)) row[key] = l.E.TryGetValue(key, out var v) ? v : 0m;
            foreach (var key in new[] { "ot_n", "ot_h", "bonus", "loan", "advance", "penalty", "ded" }) row[key] = l.A[key];
            sh.Rows.Add(row);
        }
        return new() { sh };
    }

    public static string FileName(Source s) => $"Salary_Master_{(s.Year > 0 ? s.Year : s.To.Year)}_{(s.Month > 0 ? s.Month : s.To.Month):00}.xlsx";
}
