/*
 * Builds the settled-employees report for two settlement kinds, end of service and leave, in
 * Arabic or English. Raw rows get their project from FillProjects, pass through Apply under a
 * Filter, and then go to Sheet, which builds either one line per settlement or one line per
 * employee, project, month or year. Totals, Cell and PrintTable turn a finished sheet into
 * printable text, and QatarSif writes approved or paid rows as a comma-separated payment file. The
 * lookup arrays hold (key, Arabic label, English label) triples, and their first entries serve as
 * fallbacks when a key is unknown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Work_Hub.Services
{
    public static class SettledReport
    {
        /// <summary>
        /// Shared by the status, search and project matches, so none of them cares about letter
        /// case.
        /// </summary>
        private const StringComparison OIC = StringComparison.OrdinalIgnoreCase;

        /// <summary>
        /// Any kind other than Leave is treated as end of service, because the methods below only
        /// ever test for equality with Leave.
        /// </summary>
        public const string Eos = "eos";
        public const string Leave = "leave";

        public const string PAll = "All";
        public const string PMonth = "Month";
        public const string PYear = "Year";
        public const string PCustom = "Custom";
        public const string PWeek = "Week";
        public const string PLastWeek = "LastWeek";

        public const string BasisLastDay = "lwd";
        public const string BasisSettle = "settle";

        public const string StSettled = "settled";
        public const string StAll = "all";

        public const string VDetail = "detail";
        public const string VEmp = "emp";
        public const string VProject = "project";
        public const string VMonth = "month";
        public const string VYear = "year";

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// The order here is the order shown to the user, and each Item1 must match a case label in
        /// Range and PeriodCaption.
        /// </summary>
        public static readonly (string, string, string)[] Periods =
        {
            (PAll, "كل الفترات", "All periods"),
            (PWeek, "الأسبوع الحالي", "This week"),
            (PLastWeek, "الأسبوع الماضي", "Last week"),
            (PMonth, "شهر", "Month"),
            (PYear, "سنة", "Year"),
            (PCustom, "بين تاريخين", "Between dates")
        };

        /// <summary>
        /// PeriodCaption falls back to Bases[0] when the filter's basis is not in this list.
        /// </summary>
        public static readonly (string, string, string)[] Bases =
        {
            (BasisLastDay, "آخر يوم عمل", "Last working day"),
            (BasisSettle, "تاريخ التسوية", "Settlement date")
        };

        /// <summary>
        /// Sheet falls back to Views[0], the detailed view, for an unknown view key, so that entry
        /// must stay first.
        /// </summary>
        public static readonly (string, string, string)[] Views =
        {
            (VDetail, "تفصيلي", "Detailed"),
            (VEmp, "ملخص حسب الموظف", "Summary by employee"),
            (VProject, "ملخص حسب المشروع", "Summary by project"),
            (VMonth, "ملخص شهري", "Monthly summary"),
            (VYear, "ملخص سنوي", "Yearly summary")
        };

        private static readonly string[] MonthsAr =
        {
            "يناير", "فبراير", "مارس", "أبريل", "مايو", "يونيو",
            "يوليو", "أغسطس", "سبتمبر", "أكتوبر", "نوفمبر", "ديسمبر"
        };

        public static string Title(string kind, bool ar)
        {
            if (kind == Leave)
                return ar ? "تقرير تسويات الإجازات" : "Leave Settled Employees";
            return ar ? "تقرير تسويات نهاية الخدمة" : "EOS Settled Employees";
        }

        public static string Subtitle(string kind, bool ar)
        {
            if (kind == Leave)
                return ar
                    ? "تسويات الإجازات المحفوظة من شاشة «تسوية الإجازة»"
                    : "Leave settlements saved from the Leave Settlement screen";
            return ar
                ? "تسويات نهاية الخدمة المحفوظة من شاشة «نهاية الخدمة»"
                : "End-of-service settlements saved from the End of Service screen";
        }

        /// <summary>
        /// The leave kind adds a Cancelled choice. StSettled comes first because it is the Filter
        /// default, and StAll comes last.
        /// </summary>
        public static IEnumerable<(string, string, string)> Statuses(string kind)
        {
            yield return (StSettled, "المسوّاة (معتمدة ومدفوعة)", "Settled (approved & paid)");
            yield return ("Approved", "معتمدة", "Approved");
            yield return ("Paid", "مدفوعة", "Paid");
            yield return ("Draft", "مسودة", "Draft");
            if (kind == Leave)
                yield return ("Cancelled", "ملغاة", "Cancelled");
            yield return (StAll, "كل الحالات", "All statuses");
        }

        /// <summary>
        /// Returns "" for any month outside 1 to 12 rather than throwing. English names come from
        /// the invariant culture, so the result does not depend on the machine's locale.
        /// </summary>
        public static string MonthName(int m, bool ar)
        {
            if (m < 1 || m > 12)
                return "";
            return ar ? MonthsAr[m - 1] : Inv.DateTimeFormat.GetMonthName(m);
        }

        /// <summary>
        /// The current year is always included, so the year picker is never empty even when no row
        /// has a date. The result is distinct and newest first.
        /// </summary>
        public static List<int> Years(IEnumerable<Row> rows)
        {
            var years = new HashSet<int> { DateTime.Today.Year };
            foreach (var r in rows)
            {
                if (r.LastDay.HasValue)
                    years.Add(r.LastDay.Value.Year);
                if (r.SettleDate.HasValue)
                    years.Add(r.SettleDate.Value.Year);
            }
            return years.OrderByDescending(y => y).ToList();
        }

        /// <summary>
        /// Rows whose project codes differ only in case form one group, and rows with no code are
        /// dropped. The label is the first row's project name, or the code itself when that name is
        /// empty, and the list is sorted by that label.
        /// </summary>
        public static List<(string, string)> Projects(IEnumerable<Row> rows)
        {
            return rows
                .Where(r => r.Project.Length > 0)
                .GroupBy(r => r.Project, StringComparer.OrdinalIgnoreCase)
                .Select(g => (g.Key, g.First().ProjectName.Length > 0 ? g.First().ProjectName : g.Key))
                .OrderBy(p => p.Item2, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Matching ignores case and surrounding spaces. Any other value, such as a custom status,
        /// comes back trimmed but unchanged, and null gives "".
        /// </summary>
        public static string StatusText(string s, bool ar)
        {
            switch ((s ?? "").Trim().ToLowerInvariant())
            {
                case "draft":
                    return ar ? "مسودة" : "Draft";
                case "approved":
                    return ar ? "معتمدة" : "Approved";
                case "paid":
                    return ar ? "مدفوعة" : "Paid";
                case "cancelled":
                    return ar ? "ملغاة" : "Cancelled";
                default:
                    return (s ?? "").Trim();
            }
        }

        /// <summary>
        /// Unlike StatusText, this match is case-sensitive after trimming. Some values share one
        /// label, such as Resigned with Resignation and Deceased with Death. Unknown types are
        /// shown as they are.
        /// </summary>
        public static string TypeText(string t, bool ar)
        {
            string type = (t ?? "").Trim();
            switch (type)
            {
                case "Resignation":
                case "Resigned":
                    return ar ? "استقالة" : "Resignation";
                case "Dismissal":
                    return ar ? "فصل" : "Dismissal";
                case "Terminated":
                    return ar ? "منتهي الخدمة" : "Terminated";
                case "EndContract":
                    return ar ? "انتهاء عقد" : "End of Contract";
                case "Retirement":
                    return ar ? "تقاعد" : "Retirement";
                case "Mutual":
                    return ar ? "اتفاق متبادل" : "Mutual Agreement";
                case "Deceased":
                case "Death":
                    return ar ? "وفاة" : "Death";
                default:
                    return type;
            }
        }

        /// <summary>
        /// Employee keys are trimmed and upper-cased on both sides, so " e01" and "E01" join. Rows
        /// with no matching assignment keep whatever Project values they already had.
        /// </summary>
        public static void FillProjects(List<Row> rows, IEnumerable<Assign> assigns)
        {
            var byEmp = assigns
                .Where(a => (a.Emp ?? "").Trim().Length > 0)
                .ToLookup(a => a.Emp.Trim().ToUpperInvariant());

            foreach (var row in rows)
            {
                var list = byEmp[(row.Emp ?? "").Trim().ToUpperInvariant()].ToList();
                if (list.Count == 0)
                    continue;

                // The reference day is the last working day, or the settlement date when that is
                // missing.
                DateTime? when = row.LastDay ?? row.SettleDate;
                // Takes the first assignment, in the order given, whose start is on or before the
                // reference day. It is not the latest such start unless the caller sorted them
                // that way. For example, with assignments A then B, where A starts after the
                // reference day and B before it, B is picked. When neither qualifies, or when the
                // row has no dates at all, list[0] (A) is used.
                var pick = (when.HasValue
                    ? list.FirstOrDefault(a => a.Start.HasValue && a.Start.Value.Date <= when.Value.Date)
                    : null) ?? list[0];

                row.Project = (pick.Project ?? "").Trim();
                row.ProjectName = (pick.ProjectName ?? "").Trim();
            }
        }

        /// <summary>
        /// Each basis prefers its own date and falls back to the other. Any basis value other than
        /// "settle" behaves like the last-working-day basis.
        /// </summary>
        public static DateTime? DateOf(Row r, string basis)
        {
            if (basis == BasisSettle)
                return r.SettleDate ?? r.LastDay;
            return r.LastDay ?? r.SettleDate;
        }

        /// <summary>
        /// Returns inclusive day bounds at midnight, and null means open on that side. An unknown
        /// period, or a month or year outside the DateTime range, gives (null, null), which Apply
        /// treats as no date filter.
        /// </summary>
        public static (DateTime?, DateTime?) Range(Filter f)
        {
            switch (f.Period)
            {
                case PMonth:
                    if (f.Year >= 1 && f.Year <= 9999 && f.Month >= 1 && f.Month <= 12)
                    {
                        var first = new DateTime(f.Year, f.Month, 1);
                        // The last day is found by going to the first of the next month and
                        // stepping back one day. Month 2 of a leap year gives day 1 to day 29.
                        return (first, first.AddMonths(1).AddDays(-1));
                    }
                    break;
                case PYear:
                    if (f.Year >= 1 && f.Year <= 9999)
                        return (new DateTime(f.Year, 1, 1), new DateTime(f.Year, 12, 31));
                    break;
                case PCustom:
                    // Either bound may be missing, which gives a one-sided range, and any time of
                    // day is dropped.
                    return (f.From?.Date, f.To?.Date);
                case PWeek:
                case PLastWeek:
                {
                    var today = DateTime.Today;
                    // DayOfWeek counts from Sunday = 0, so weeks run Sunday to Saturday. On a
                    // Wednesday (3) the start is three days back, and the end is six days after
                    // the start.
                    var start = today.AddDays(-(int)today.DayOfWeek);
                    if (f.Period == PLastWeek)
                        start = start.AddDays(-7);
                    return (start, start.AddDays(6));
                }
            }
            return (null, null);
        }

        /// <summary>
        /// Output lines end in CRLF: a header label line, one employer record, an employee header
        /// line, and one record per line, numbered from 1. The caller supplies now, so the file
        /// creation date and time (24-hour HHmm) come from that value rather than from the clock.
        /// </summary>
        public static string QatarSif(string kind, IList<SifLine> lines, string eid, string bankShort,
            string compIban, int year, int month, DateTime now)
        {
            // Amounts are rounded half away from zero to whole units and formatted with the
            // invariant culture, so no thousands separator appears inside a field.
            string F0(decimal v) => Math.Round(v, 0, MidpointRounding.AwayFromZero).ToString("F0", Inv);
            // Fields are written without quotes, so commas and line breaks are replaced with
            // spaces to keep each record on one line with a fixed field count.
            string Csv(string s) => (s ?? "").Replace(",", " ").Replace("\r", " ").Replace("\n", " ").Trim();

            string note = kind == Leave ? "Leave Settlement" : "Final Settlement";
            // Each net is rounded before summing, so the total equals the sum of the printed
            // record values. Nets 100.5 and 200.5 print as 101 and 201 and total 302, whereas
            // rounding their sum would give 301.
            decimal total = lines.Sum(l => Math.Round(l.Net, 0, MidpointRounding.AwayFromZero));

            var sb = new StringBuilder();
            sb.Append("Employer EID,File Creation Date,File Creation Time,Payer EID,Payer QID,Payer Bank Short Name,Payer IBAN,Salary Year and Month,Total Salaries,Total Records,SIF Version,,,,,,,,,,,\r\n");
            // The EID is written both as employer and as payer, and the payer QID is left empty.
            // The year and month are zero-padded, so month 3 becomes 03 after the four-digit year.
            sb.Append($"{Csv(eid)},{now.ToString("yyyyMMdd", Inv)},{now.ToString("HHmm", Inv)},{Csv(eid)},,{Csv(bankShort)},{Csv(compIban)},{year:D4}{month:D2},{F0(total)},{lines.Count},1,,,,,,,,,,,\r\n");
            sb.Append("Record Sequence,Employee QID,Employee Visa ID,Employee Name,Employee Bank Short Name,Employee Account,Salary Frequency,Number of Working Days,Net Salary,Basic Salary,Extra hours,Extra Income,Deductions,Payment Type,Notes / Comments,Housing Allowance,Food Allowance,Transportation Allowance,Over Time Allowance,Deduction Reason Code,Extra Field 1,Extra Field 2\r\n");
            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i];
                // Every record uses monthly frequency, 30 working days and NORMAL PAYMENT. The net
                // is repeated as extra income, with basic salary and deductions at 0, and the note
                // joins the settlement label with the settlement code.
                sb.Append($"{i + 1},{Csv(line.Qid)},,{Csv(line.NameEn)},{Csv(line.BankShort)},{Csv(line.Iban)},M,30,{F0(line.Net)},0,0,{F0(line.Net)},0,NORMAL PAYMENT,{note} {Csv(line.Code)},0,0,0,0,0,,\r\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Keeps only approved or paid rows with a positive net, so zero and negative settlements
        /// never reach the payment file.
        /// </summary>
        public static List<Row> SifRows(IEnumerable<Row> shown)
        {
            return shown.Where(r => StatusIn(r.Status, StSettled) && r.Net > 0m).ToList();
        }

        /// <summary>
        /// StAll matches everything, and StSettled matches Approved or Paid. Any other filter is an
        /// exact match that ignores case and the status's surrounding spaces. A null filter matches
        /// only an empty status.
        /// </summary>
        public static bool StatusIn(string status, string filter)
        {
            string s = (status ?? "").Trim();
            if (filter == StAll)
                return true;
            if (filter == StSettled)
                return s.Equals("Approved", OIC) || s.Equals("Paid", OIC);
            return s.Equals(filter ?? "", OIC);
        }

        /// <summary>
        /// An empty query would match every string here, including a null s. Apply avoids this by
        /// checking for an empty query first.
        /// </summary>
        private static bool Has(string s, string q)
        {
            return (s ?? "").IndexOf(q, OIC) >= 0;
        }

        public static List<Row> Apply(IEnumerable<Row> all, Filter f)
        {
            // The range is computed once, not once per row.
            var (from, to) = Range(f);
            string q = (f.Search ?? "").Trim();

            return all
                .Where(r => StatusIn(r.Status, f.Status))
                .Where(r =>
                {
                    // With no range at all, undated rows pass. Once either bound exists, rows with
                    // no date on the chosen basis are dropped.
                    if (!from.HasValue && !to.HasValue)
                        return true;
                    var d = DateOf(r, f.Basis);
                    if (!d.HasValue)
                        return false;
                    var day = d.Value.Date;
                    return (!from.HasValue || day >= from.Value) && (!to.HasValue || day <= to.Value);
                })
                .Where(r => string.IsNullOrEmpty(f.Project) || string.Equals(r.Project, f.Project, OIC))
                .Where(r => q.Length == 0 || Has(r.Name, q) || Has(r.Emp, q) || Has(r.EmpNo, q)
                            || Has(r.Code, q) || Has(r.ProjectName, q) || Has(r.Project, q))
                .OrderByDescending(r => DateOf(r, f.Basis) ?? DateTime.MinValue)
                .ThenByDescending(r => r.Code, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Custom, Week and LastWeek all use the generic from–to text, and a missing bound is shown
        /// as "…". Month and Year show their names instead of dates.
        /// </summary>
        public static string PeriodCaption(Filter f, bool ar)
        {
            var (from, to) = Range(f);
            if (!from.HasValue && !to.HasValue)
                return ar ? "الفترة: الكل" : "Period: All";

            string text;
            switch (f.Period)
            {
                case PMonth:
                    text = (ar ? "الشهر: " : "Month: ") + MonthName(f.Month, ar) + " " + f.Year.ToString(Inv);
                    break;
                case PYear:
                    text = (ar ? "السنة: " : "Year: ") + f.Year.ToString(Inv);
                    break;
                default:
                {
                    string fromText = from?.ToString("yyyy-MM-dd", Inv) ?? "…";
                    string toText = to?.ToString("yyyy-MM-dd", Inv) ?? "…";
                    text = ar
                        ? "الفترة: من " + fromText + " إلى " + toText
                        : "Period: " + fromText + " to " + toText;
                    break;
                }
            }

            // An unknown basis yields the default tuple, whose null labels fall back to Bases[0].
            // The English label is lower-cased to fit inside "(by …)".
            var basis = Bases.FirstOrDefault(x => x.Item1 == f.Basis);
            return text + (ar
                ? " (حسب " + (basis.Item2 ?? Bases[0].Item2) + ")"
                : " (by " + (basis.Item3 ?? Bases[0].Item3).ToLowerInvariant() + ")");
        }

        public static string StatusCaption(string kind, Filter f, bool ar)
        {
            // A status not offered for this kind yields a default tuple with null labels, so the
            // raw filter value is shown instead.
            var status = Statuses(kind).FirstOrDefault(x => x.Item1 == f.Status);
            return (ar ? "الحالة: " : "Status: ") + ((ar ? status.Item2 : status.Item3) ?? f.Status);
        }

        public static string CountLine(List<Row> rows, bool ar)
        {
            // Employees are counted by trimmed, upper-cased key, so all rows with a blank Emp
            // count as one employee.
            int emps = rows.Select(r => (r.Emp ?? "").Trim().ToUpperInvariant()).Distinct().Count();
            decimal net = rows.Sum(r => r.Net);
            // Counts use N0 with the current culture, while the net total uses the invariant
            // culture, so separators can differ between them on some locales.
            if (ar)
                return $"عدد التسويات: {rows.Count:N0} · عدد الموظفين: {emps:N0} · إجمالي الصافي: {net.ToString("N2", Inv)}";
            return $"Settlements: {rows.Count:N0} · Employees: {emps:N0} · Total net: {net.ToString("N2", Inv)}";
        }

        public static string FileName(string kind)
        {
            // Uses the local clock, so two exports on the same day get the same name.
            return (kind == Leave ? "LeaveSettlements_" : "EosSettlements_")
                   + DateTime.Now.ToString("yyyyMMdd", Inv) + ".xlsx";
        }

        /// <summary>
        /// Each entry holds a column key, two labels, a cell kind and a value selector. Sheet uses
        /// the same array both to add the columns and to fill the values, so keys and order always
        /// line up. The end-of-service set has a notice-pay column, and the leave set has a days
        /// column and a total-dues column.
        /// </summary>
        private static (string Key, string Ar, string En, XlsxBook.Kind Kind, Func<Row, decimal> Value)[] Amounts(bool eos)
        {
            if (eos)
            {
                return new (string, string, string, XlsxBook.Kind, Func<Row, decimal>)[]
                {
                    ("salary", "مستحقات الراتب", "Salary dues", XlsxBook.Kind.Money, r => r.SalaryDues),
                    ("leave", "مستحقات الإجازة", "Leave dues", XlsxBook.Kind.Money, r => r.LeaveAmount),
                    ("eos", "مكافأة نهاية الخدمة", "EOS gratuity", XlsxBook.Kind.Money, r => r.EosAmount),
                    ("notice", "بدل الإنذار", "Notice pay", XlsxBook.Kind.Money, r => r.NoticePay),
                    ("ded", "الاستقطاعات", "Deductions", XlsxBook.Kind.Money, r => r.Deductions),
                    ("net", "الصافي", "Net", XlsxBook.Kind.Money, r => r.Net)
                };
            }
            return new (string, string, string, XlsxBook.Kind, Func<Row, decimal>)[]
            {
                ("days", "أيام الإجازة", "Leave days", XlsxBook.Kind.Num, r => r.LeaveDays),
                ("salary", "مستحقات الراتب", "Salary dues", XlsxBook.Kind.Money, r => r.SalaryDues),
                ("leave", "قيمة الإجازة", "Leave amount", XlsxBook.Kind.Money, r => r.LeaveAmount),
                ("total", "إجمالي المستحقات", "Total dues", XlsxBook.Kind.Money, r => r.TotalDues),
                ("ded", "الاستقطاعات", "Deductions", XlsxBook.Kind.Money, r => r.Deductions),
                ("net", "الصافي", "Net", XlsxBook.Kind.Money, r => r.Net)
            };
        }

        /// <summary>
        /// Falls back to the internal employee key when no employee number is stored. This relies
        /// on EmpNo not being null, which the "" default gives.
        /// </summary>
        private static string EmpNoOf(Row r)
        {
            return r.EmpNo.Length > 0 ? r.EmpNo : r.Emp;
        }

        /// <summary>
        /// Shows the project name when one is known, otherwise the code.
        /// </summary>
        private static string ProjectOf(Row r)
        {
            return r.ProjectName.Length > 0 ? r.ProjectName : r.Project;
        }

        /// <summary>
        /// The sub-lines state the period, the status, then the project and search when set, and
        /// finally the counts. They describe the filter f, but the counts and sums come from rows
        /// exactly as passed, so rows should be Apply's result for the same f.
        /// </summary>
        public static XlsxBook.Sheet Sheet(string kind, string view, List<Row> rows, Filter f, string projectName, bool ar)
        {
            bool eos = kind != Leave;
            // FirstOrDefault on a tuple array returns a tuple with null items when nothing
            // matches, so a null Item1 means the view key is unknown.
            var viewInfo = Views.FirstOrDefault(x => x.Item1 == view);
            if (viewInfo.Item1 == null)
            {
                view = VDetail;
                viewInfo = Views[0];
            }

            var sheet = new XlsxBook.Sheet
            {
                Name = ar ? viewInfo.Item2 : viewInfo.Item3,
                Title = Title(kind, ar) + (view == VDetail ? "" : " — " + (ar ? viewInfo.Item2 : viewInfo.Item3)),
                TotalLabel = ar ? "الإجمالي" : "Total"
            };
            sheet.SubLines.Add(PeriodCaption(f, ar));
            sheet.SubLines.Add(StatusCaption(kind, f, ar));
            if (!string.IsNullOrEmpty(f.Project))
                sheet.SubLines.Add((ar ? "المشروع: " : "Project: ") + (string.IsNullOrEmpty(projectName) ? f.Project : projectName));
            if (!string.IsNullOrWhiteSpace(f.Search))
                sheet.SubLines.Add((ar ? "البحث: " : "Search: ") + f.Search.Trim());
            sheet.SubLines.Add(CountLine(rows, ar));

            var amounts = Amounts(eos);

            if (view == VDetail)
            {
                // Keeps the code, number and name columns visible while scrolling sideways.
                sheet.FreezeCols = 3;
                sheet.Cols.Add(new XlsxBook.Col("code", "", ar ? "الكود" : "Code", XlsxBook.Kind.Text, 13, null));
                sheet.Cols.Add(new XlsxBook.Col("empno", "", ar ? "رقم الموظف" : "Emp. No", XlsxBook.Kind.Text, 11, null));
                sheet.Cols.Add(new XlsxBook.Col("name", "", ar ? "الموظف" : "Employee", XlsxBook.Kind.Text, 30, null));
                sheet.Cols.Add(new XlsxBook.Col("project", "", ar ? "المشروع" : "Project", XlsxBook.Kind.Text, 22, null));
                if (eos)
                {
                    sheet.Cols.Add(new XlsxBook.Col("type", "", ar ? "نوع الإنهاء" : "Termination type", XlsxBook.Kind.Text, 14, null));
                    sheet.Cols.Add(new XlsxBook.Col("join", "", ar ? "تاريخ الالتحاق" : "Join date", XlsxBook.Kind.Date, 0, null));
                    sheet.Cols.Add(new XlsxBook.Col("lwd", "", ar ? "آخر يوم عمل" : "Last working day", XlsxBook.Kind.Date, 0, null));
                    sheet.Cols.Add(new XlsxBook.Col("years", "", ar ? "سنوات الخدمة" : "Service years", XlsxBook.Kind.Num, 9, false));
                }
                else
                {
                    sheet.Cols.Add(new XlsxBook.Col("lwd", "", ar ? "آخر يوم عمل" : "Last working day", XlsxBook.Kind.Date, 0, null));
                    sheet.Cols.Add(new XlsxBook.Col("ret", "", ar ? "تاريخ العودة المتوقع" : "Expected return", XlsxBook.Kind.Date, 0, null));
                }
                foreach (var amount in amounts)
                    sheet.Cols.Add(new XlsxBook.Col(amount.Key, "", ar ? amount.Ar : amount.En, amount.Kind, 0, null));
                sheet.Cols.Add(new XlsxBook.Col("status", "", ar ? "الحالة" : "Status", XlsxBook.Kind.Center, 0, null));
                sheet.Cols.Add(new XlsxBook.Col("sdate", "", ar ? "تاريخ التسوية" : "Settlement date", XlsxBook.Kind.Date, 0, null));

                foreach (var r in rows)
                {
                    // The dictionary fills both kinds' fields. Type, join, years and return appear
                    // only in the kind that added those columns, and unused keys are ignored
                    // because cells are looked up by column key.
                    var row = new Dictionary<string, object>
                    {
                        ["code"] = r.Code,
                        ["empno"] = EmpNoOf(r),
                        ["name"] = r.Name,
                        ["project"] = ProjectOf(r),
                        ["type"] = TypeText(r.TermType, ar),
                        ["join"] = r.JoinDate,
                        ["lwd"] = r.LastDay,
                        ["years"] = Math.Round(r.Years, 2),
                        ["ret"] = r.ReturnDate,
                        ["status"] = StatusText(r.Status, ar),
                        ["sdate"] = r.SettleDate
                    };
                    foreach (var amount in amounts)
                        row[amount.Key] = amount.Value(r);
                    sheet.Rows.Add(row);
                }
                return sheet;
            }

            // Only rows with an empty group key get this label. For the employee view it never
            // appears, because that view writes no label column.
            string noLabel = view == VProject
                ? (ar ? "بلا مشروع" : "No project")
                : (ar ? "بلا تاريخ" : "No date");

            Func<Row, string> keyOf;
            switch (view)
            {
                case VEmp:
                    // All employee and project keys are trimmed and upper-cased, so differences in
                    // case or spacing do not split a group. All rows without an employee or
                    // project form one group with key "".
                    keyOf = r => (r.Emp ?? "").Trim().ToUpperInvariant();
                    break;
                case VProject:
                    keyOf = r => (r.Project ?? "").Trim().ToUpperInvariant();
                    break;
                case VMonth:
                    // Month keys look like yyyy-MM, so ordinal sorting is also chronological. Rows
                    // with no basis date get "" and form one group.
                    keyOf = r => DateOf(r, f.Basis)?.ToString("yyyy-MM", Inv) ?? "";
                    break;
                default:
                    keyOf = r => DateOf(r, f.Basis)?.ToString("yyyy", Inv) ?? "";
                    break;
            }

            var groups = rows.GroupBy(keyOf).ToList();
            IEnumerable<IGrouping<string, Row>> ordered;
            switch (view)
            {
                case VEmp:
                    // Employee groups are sorted by the first row's name. Because rows arrive
                    // newest first from Apply, this is the name on the employee's latest
                    // settlement.
                    ordered = groups.OrderBy(g => g.First().Name, StringComparer.CurrentCultureIgnoreCase);
                    break;
                case VProject:
                    ordered = groups
                        .OrderBy(g => g.Key.Length == 0)
                        .ThenBy(g => ProjectOf(g.First()), StringComparer.CurrentCultureIgnoreCase);
                    break;
                default:
                    ordered = groups
                        .OrderBy(g => g.Key.Length == 0)
                        .ThenBy(g => g.Key, StringComparer.Ordinal);
                    break;
            }

            if (view == VEmp)
            {
                sheet.Cols.Add(new XlsxBook.Col("empno", "", ar ? "رقم الموظف" : "Emp. No", XlsxBook.Kind.Text, 11, null));
                sheet.Cols.Add(new XlsxBook.Col("name", "", ar ? "الموظف" : "Employee", XlsxBook.Kind.Text, 30, null));
                sheet.Cols.Add(new XlsxBook.Col("project", "", ar ? "المشروع" : "Project", XlsxBook.Kind.Text, 22, null));
            }
            else if (view == VProject)
            {
                sheet.Cols.Add(new XlsxBook.Col("label", "", ar ? "المشروع" : "Project", XlsxBook.Kind.Text, 30, null));
            }
            else if (view == VMonth)
            {
                sheet.Cols.Add(new XlsxBook.Col("label", "", ar ? "الشهر" : "Month", XlsxBook.Kind.Center, 14, null));
            }
            else
            {
                sheet.Cols.Add(new XlsxBook.Col("label", "", ar ? "السنة" : "Year", XlsxBook.Kind.Center, 10, null));
            }
            // The count column is added for every summary view, while the distinct-employee count
            // is skipped for the employee view, where it would always be 1.
            sheet.Cols.Add(new XlsxBook.Col("cnt", "", ar ? "عدد التسويات" : "Settlements", XlsxBook.Kind.Int, 10, true));
            if (view != VEmp)
                sheet.Cols.Add(new XlsxBook.Col("emps", "", ar ? "عدد الموظفين" : "Employees", XlsxBook.Kind.Int, 10, false));
            foreach (var amount in amounts)
                sheet.Cols.Add(new XlsxBook.Col(amount.Key, "", ar ? amount.Ar : amount.En, amount.Kind, 0, null));

            foreach (var group in ordered)
            {
                var first = group.First();
                var row = new Dictionary<string, object> { ["cnt"] = group.Count() };
                if (view == VEmp)
                {
                    row["empno"] = EmpNoOf(first);
                    row["name"] = first.Name;
                    row["project"] = ProjectOf(first);
                }
                else
                {
                    // Project labels use the first row's display name rather than the upper-cased
                    // key, and month and year labels show the key itself.
                    row["label"] = group.Key.Length == 0 ? noLabel : view == VProject ? ProjectOf(first) : group.Key;
                    row["emps"] = group.Select(r => (r.Emp ?? "").Trim().ToUpperInvariant()).Distinct().Count();
                }
                foreach (var amount in amounts)
                    row[amount.Key] = group.Sum(amount.Value);
                sheet.Rows.Add(row);
            }
            return sheet;
        }

        /// <summary>
        /// The first column's key gets the total label. If that column is also summed, the sum
        /// replaces the label. Only int and decimal values are added, and any other value counts as
        /// 0.
        /// </summary>
        public static Dictionary<string, object> Totals(XlsxBook.Sheet sh)
        {
            var totals = new Dictionary<string, object>();
            if (sh.Cols.Count > 0)
                totals[sh.Cols[0].Key] = sh.TotalLabel;

            foreach (var col in sh.Cols.Where(c => c.Sum))
            {
                decimal sum = 0m;
                foreach (var row in sh.Rows)
                {
                    if (row.TryGetValue(col.Key, out var value))
                        sum += value is decimal d ? d : value is int i ? i : 0m;
                }
                // Int columns are cast back to int so that Cell formats them as whole counts.
                totals[col.Key] = col.Kind == XlsxBook.Kind.Int ? (object)(int)sum : sum;
            }
            return totals;
        }

        /// <summary>
        /// Null rows, missing keys and null values all give "". That is why the detailed view can
        /// leave dates empty and carry keys its columns never use.
        /// </summary>
        public static string Cell(Dictionary<string, object> r, XlsxBook.Col c)
        {
            if (r == null || !r.TryGetValue(c.Key, out var value) || value == null)
                return "";

            switch (value)
            {
                case DateTime date:
                    return date.ToString("yyyy-MM-dd", Inv);
                case decimal d:
                    return c.Kind == XlsxBook.Kind.Money ? d.ToString("N2", Inv)
                        : c.Kind == XlsxBook.Kind.Int ? d.ToString("N0", Inv)
                        : d.ToString("#,##0.##", Inv);
                case int i:
                    return i.ToString("N0", Inv);
                default:
                    return Convert.ToString(value, Inv) ?? "";
            }
        }

        public static bool IsNumber(XlsxBook.Col c)
        {
            return c.Kind == XlsxBook.Kind.Int || c.Kind == XlsxBook.Kind.Num || c.Kind == XlsxBook.Kind.Money;
        }

        public static (string[], double[], List<string[]>, bool) PrintTable(XlsxBook.Sheet sh)
        {
            // More than seven columns switches to the wide page width of 27 instead of 19.
            bool wide = sh.Cols.Count > 7;
            double page = wide ? 27 : 19;
            // Max(1) avoids dividing by zero when every column width is 0. Several columns above
            // are added with width 0, and those get 0 here.
            double sum = Math.Max(1d, sh.Cols.Sum(c => c.Width));

            string[] heads = sh.Cols.Select(c => c.Head).ToArray();
            // Each width is scaled so the total matches the page width. Widths 13, 11 and 30 sum
            // to 54, so on a 19-wide page the first becomes 13 × 19 / 54 = 4.57.
            double[] widths = sh.Cols.Select(c => Math.Round(c.Width * page / sum, 2)).ToArray();
            var body = sh.Rows.Select(r => sh.Cols.Select(c => Cell(r, c)).ToArray()).ToList();
            // The totals line is appended only when there are data rows, so an empty sheet prints
            // just its headers.
            if (sh.Rows.Count > 0)
            {
                var totals = Totals(sh);
                body.Add(sh.Cols.Select(c => Cell(totals, c)).ToArray());
            }
            return (heads, widths, body, wide);
        }

        /// <summary>
        /// Holds one saved settlement. Its string fields default to "", which lets the Length
        /// checks and ordinal comparisons above run without null guards on rows built with the
        /// defaults.
        /// </summary>
        public sealed class Row
        {
            public DateTime? SettleDate;
            public DateTime? LastDay;
            public DateTime? JoinDate;
            public DateTime? ReturnDate;
            public decimal Years;
            public decimal LeaveDays;
            public decimal SalaryDues;
            public decimal LeaveAmount;
            public decimal EosAmount;
            public decimal NoticePay;
            public decimal TotalDues;
            public decimal Deductions;
            public decimal Net;
            public string Code = "";
            public string Emp = "";
            public string EmpNo = "";
            public string Name = "";
            public string Project = "";
            public string ProjectName = "";
            public string Status = "";
            public string TermType = "";
        }

        /// <summary>
        /// Holds one employee-to-project assignment read by FillProjects. Start may be null, and
        /// such assignments are used only as the list[0] fallback.
        /// </summary>
        public sealed class Assign
        {
            public DateTime? Start;
            public string Emp = "";
            public string Project = "";
            public string ProjectName = "";
        }

        /// <summary>
        /// The defaults give all periods, the last-working-day basis and the approved-or-paid
        /// status. Year and Month start at today's values, so choosing Month or Year needs no
        /// further input.
        /// </summary>
        public sealed class Filter
        {
            public DateTime? From;
            public DateTime? To;
            public string Period = PAll;
            public string Basis = BasisLastDay;
            public string Status = StSettled;
            public string Project = "";
            public string Search = "";
            public int Year = DateTime.Today.Year;
            public int Month = DateTime.Today.Month;
        }

        /// <summary>
        /// Holds one payment record for QatarSif, which rounds Net to whole units and writes the
        /// strings after stripping commas and line breaks.
        /// </summary>
        public sealed class SifLine
        {
            public decimal Net;
            public string Code = "";
            public string Emp = "";
            public string Qid = "";
            public string NameEn = "";
            public string BankShort = "";
            public string Iban = "";
        }
    }
}
