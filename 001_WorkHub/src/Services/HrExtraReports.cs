/*
 * Describes six extra HR reports, each named by a short key, and derives everything per report
 * from that key: form and module names, filter type, titles, export file name and the column
 * layout used by both Excel export and printing. Callers pass report rows as dictionaries keyed by
 * column key. Finish fills the computed columns in place, and Sheet then wraps the rows with their
 * columns, a period line and a count line into an XlsxBook sheet. PrintTable turns that sheet into
 * formatted text cells with scaled widths and an optional totals row, using Cell and Totals. The
 * photo report instead builds a standalone HTML page from PhotoCard objects whose images are
 * embedded by DataUri.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Work_Hub.Services
{
    /// <summary>
    /// التقارير الإضافية لموظفي الموارد البشرية — أعمدة XlsxBook للتصدير والطباعة.
    /// </summary>
    public static class HrExtraReports
    {
        /// <summary>
        /// Report keys are compared case-insensitively by Normalize, so these lowercase values are
        /// the canonical form that every switch below matches against.
        /// </summary>
        public const string Joiners = "joiners";
        public const string Photos = "photos";
        public const string Promotions = "promotions";
        public const string OnLeave = "onleave";
        public const string PayCategory = "paycat";
        public const string Statement = "statement";

        /// <summary>
        /// Normalize searches only this array, so a key missing from it can never be selected and
        /// always falls back to Joiners.
        /// </summary>
        public static readonly string[] All = { Joiners, Photos, Promotions, OnLeave, PayCategory, Statement };

        /// <summary>
        /// Trims the input and matches it ignoring case, returning the canonical constant; for
        /// example " PayCat " gives "paycat", while null, empty or unknown text gives Joiners, so
        /// callers never get a key outside All.
        /// </summary>
        public static string Normalize(string kind) =>
            All.FirstOrDefault(k => string.Equals(k, (kind ?? "").Trim(), System.StringComparison.OrdinalIgnoreCase)) ?? Joiners;

        /// <summary>
        /// Maps each report to the name of the form that shows it; the default arm covers Joiners
        /// and, through Normalize, any unknown key.
        /// </summary>
        public static string Form(string kind) => Normalize(kind) switch
        {
            Photos => "EmployeePhotoListForm",
            Promotions => "PromotionCompareReportForm",
            OnLeave => "EmployeesOnLeaveReportForm",
            PayCategory => "PayCategorySummaryForm",
            Statement => "SalaryStatementReportForm",
            _ => "JoinersReportForm",
        };

        /// <summary>
        /// Only PayCategory and Statement map to "payroll" and only OnLeave maps to "leaves";
        /// Joiners, Photos and Promotions all fall to "employees".
        /// </summary>
        public static string Module(string kind) => Normalize(kind) switch
        {
            PayCategory or Statement => "payroll",
            OnLeave => "leaves",
            _ => "employees",
        };

        /// <summary>
        /// Picks which period input the report needs: Photos takes none, Joiners, Promotions and
        /// OnLeave take a date range, PayCategory takes a single month and Statement takes a month
        /// range.
        /// </summary>
        public static FilterKind FilterOf(string kind) => Normalize(kind) switch
        {
            Photos => FilterKind.None,
            Joiners or Promotions or OnLeave => FilterKind.Dates,
            PayCategory => FilterKind.Month,
            Statement => FilterKind.MonthRange,
            _ => FilterKind.None,
        };

        /// <summary>هل يدعم التقرير التصفية بموظف واحد.</summary>
        public static bool HasEmployeeFilter(string kind) => Normalize(kind) == Statement;

        /// <summary>
        /// Each title starts with an emoji followed by a space; Sheet depends on that first space
        /// to strip the emoji for the worksheet title.
        /// </summary>
        public static string Title(string kind, bool ar) => Normalize(kind) switch
        {
            Photos => ar ? "🖼️ قائمة الموظفين بالصور" : "🖼️ Employee List with Photos",
            Promotions => ar ? "📈 مقارنة الترقيات" : "📈 Promotion Comparison",
            OnLeave => ar ? "🏖️ الموظفون في إجازة" : "🏖️ Employees on Leave",
            PayCategory => ar ? "🏷️ ملخص الرواتب حسب فئة الدفع" : "🏷️ Payroll Summary by Pay Category",
            Statement => ar ? "🧾 كشف الراتب الدوري" : "🧾 Periodic Salary Statement",
            _ => ar ? "🆕 الموظفون الجدد" : "🆕 New Joiners",
        };

        /// <summary>
        /// Longer one-line descriptions per report in Arabic or English, with the same fallback to
        /// the joiners text as Title.
        /// </summary>
        public static string Subtitle(string kind, bool ar) => Normalize(kind) switch
        {
            Photos => ar ? "الموظفون النشطون مع صورهم — «طباعة بالصور» تفتح صفحة جاهزة للطباعة أو الحفظ PDF."
                         : "Active employees with their photos — «Print with photos» opens a page ready to print or save as PDF.",
            Promotions => ar ? "كل ترقية في الفترة: الوظيفة والدرجة والقسم والراتب قبل وبعد، والفرق ونسبته."
                         : "Every promotion in the period: job, grade, department and salary before and after, with the difference and its percentage.",
            OnLeave => ar ? "الإجازات المعتمدة التي تتقاطع مع الفترة (يوم واحد = من في إجازة في ذلك اليوم)."
                         : "Approved leaves that overlap the period (a single day = who is on leave that day).",
            PayCategory => ar ? "مسير الشهر مجمّعاً حسب فئة الدفع (نوع التوظيف): العدد والأساسي والبدلات والإضافي والخصومات والصافي."
                         : "The month's payroll grouped by pay category (employment type): headcount, basic, allowances, overtime, deductions and net.",
            Statement => ar ? "قسائم الرواتب شهراً بشهر لكل موظف خلال الفترة، مع الإجماليات — لموظف واحد أو للجميع."
                         : "Payslips month by month per employee over the period, with totals — for one employee or everyone.",
            _ => ar ? "من التحقوا بالعمل خلال الفترة حسب تاريخ التعيين." : "Employees who joined during the period, by hire date.",
        };

        /// <summary>
        /// The stamp uses the local current date in invariant yyyyMMdd form, so a PayCategory
        /// export reads "PayCategorySummary_" plus eight digits plus ".xlsx".
        /// </summary>
        public static string FileName(string kind) => (Normalize(kind) switch
        {
            Photos => "EmployeePhotos",
            Promotions => "PromotionComparison",
            OnLeave => "EmployeesOnLeave",
            PayCategory => "PayCategorySummary",
            Statement => "SalaryStatement",
            _ => "NewJoiners",
        }) + "_" + System.DateTime.Now.ToString("yyyyMMdd", Inv) + ".xlsx";

        // ============================================================
        // أعمدة الجدول (تُستخدم للإكسل والطباعة معاً)
        // ============================================================
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // gAr/gEn = العنوان الأعلى للأعمدة المجمّعة
        private static XlsxBook.Col C(string key, string ar, string en, bool isAr, XlsxBook.Kind k = XlsxBook.Kind.Text, double w = 0, string gAr = "", string gEn = "", bool? sum = null)
            => new XlsxBook.Col(key, isAr ? gAr : gEn, isAr ? ar : en, k, w, sum);

        /// <summary>
        /// Builds a new column list on each call, so callers may change the result without
        /// affecting later calls. Column keys here must match the dictionary keys in the rows and
        /// the keys that Finish and CountLine read.
        /// </summary>
        public static List<XlsxBook.Col> Cols(string kind, bool ar)
        {
            // Short aliases for the cell kinds; the kind drives formatting in Cell and whether
            // Totals adds a column up.
            var T = XlsxBook.Kind.Text; var D = XlsxBook.Kind.Date; var M = XlsxBook.Kind.Money;
            var I = XlsxBook.Kind.Int; var Cn = XlsxBook.Kind.Center; var N = XlsxBook.Kind.Num;
            // Employee number and name lead every per-employee report; only PayCategory leaves
            // them out, because its rows are categories rather than employees.
            var half = new List<XlsxBook.Col>
            {
                C("ee", "الرقم الوظيفي", "EE No", ar, Cn, 11),
                C("name", "الاسم", "Name", ar, T, 28),
            };

            // In Promotions the group argument pairs each Before and After column under one
            // heading, which HeadOf joins as "group · head" when printing; "pct" and "share" pass
            // sum: false because adding up percentages has no meaning.
            return Normalize(kind) switch
            {
                Photos => half.Concat(new[]
                {
                    C("job", "الوظيفة", "Job Title", ar, T, 22),
                    C("dept", "القسم", "Department", ar, T, 20),
                    C("nat", "الجنسية", "Nationality", ar, T, 14),
                    C("project", "المشروع", "Project", ar, T, 20),
                    C("hire", "تاريخ التعيين", "Hire Date", ar, D, 12),
                    C("mobile", "الجوال", "Mobile", ar, Cn, 14),
                }).ToList(),
                Promotions => half.Concat(new[]
                {
                    C("date", "تاريخ الترقية", "Promotion Date", ar, D, 12),
                    C("job0", "قبل", "Before", ar, T, 20, ar ? "الوظيفة" : "Job", ar ? "Job" : "Job"),
                    C("job1", "بعد", "After", ar, T, 20, ar ? "الوظيفة" : "Job", ar ? "Job" : "Job"),
                    C("grade0", "قبل", "Before", ar, Cn, 10, ar ? "الدرجة" : "Grade", ar ? "Grade" : "Grade"),
                    C("grade1", "بعد", "After", ar, Cn, 10, ar ? "الدرجة" : "Grade", ar ? "Grade" : "Grade"),
                    C("dept0", "قبل", "Before", ar, T, 16, ar ? "القسم" : "Department", ar ? "Department" : "Department"),
                    C("dept1", "بعد", "After", ar, T, 16, ar ? "القسم" : "Department", ar ? "Department" : "Department"),
                    C("sal0", "قبل", "Before", ar, M, 12, ar ? "الراتب" : "Salary", ar ? "Salary" : "Salary"),
                    C("sal1", "بعد", "After", ar, M, 12, ar ? "الراتب" : "Salary", ar ? "Salary" : "Salary"),
                    C("diff", "الفرق", "Difference", ar, M, 12, ar ? "الراتب" : "Salary", ar ? "Salary" : "Salary"),
                    C("pct", "النسبة %", "Change %", ar, N, 9, ar ? "الراتب" : "Salary", ar ? "Salary" : "Salary", sum: false),
                    C("reason", "السبب", "Reason", ar, T, 22),
                }).ToList(),
                OnLeave => half.Concat(new[]
                {
                    C("dept", "القسم", "Department", ar, T, 18),
                    C("project", "المشروع", "Project", ar, T, 18),
                    C("type", "نوع الإجازة", "Leave Type", ar, T, 18),
                    C("from", "من", "From", ar, D, 12),
                    C("to", "إلى", "To", ar, D, 12),
                    C("days", "الأيام", "Days", ar, I, 8),
                    C("ret", "العودة المتوقعة", "Expected Return", ar, D, 13),
                    C("inper", "أيام داخل الفترة", "Days in Period", ar, I, 10),
                }).ToList(),
                PayCategory => new List<XlsxBook.Col>
                {
                    C("cat", "فئة الدفع", "Pay Category", ar, T, 26),
                    C("count", "عدد الموظفين", "Employees", ar, I, 11),
                    C("basic", "الأساسي", "Basic", ar, M, 14),
                    C("allow", "البدلات", "Allowances", ar, M, 14),
                    C("ot", "الإضافي", "Overtime", ar, M, 13),
                    C("other", "دخل آخر", "Other Income", ar, M, 13),
                    C("gross", "الإجمالي", "Gross", ar, M, 15),
                    C("ded", "الخصومات", "Deductions", ar, M, 14),
                    C("net", "الصافي", "Net", ar, M, 15),
                    C("share", "النسبة من الصافي %", "Share of Net %", ar, N, 10, sum: false),
                },
                Statement => half.Concat(new[]
                {
                    C("month", "الشهر", "Month", ar, Cn, 10),
                    C("days", "أيام العمل", "Working Days", ar, I, 9, sum: false),
                    C("basic", "الأساسي", "Basic", ar, M, 13),
                    C("allow", "البدلات", "Allowances", ar, M, 13),
                    C("ot", "الإضافي", "Overtime", ar, M, 12),
                    C("other", "دخل آخر", "Other Income", ar, M, 12),
                    C("gross", "الإجمالي", "Gross", ar, M, 14),
                    C("ded", "الخصومات", "Deductions", ar, M, 13),
                    C("net", "الصافي", "Net", ar, M, 14),
                }).ToList(),
                _ => half.Concat(new[]
                {
                    C("hire", "تاريخ التعيين", "Hire Date", ar, D, 12),
                    C("dept", "القسم", "Department", ar, T, 20),
                    C("job", "الوظيفة", "Job Title", ar, T, 22),
                    C("nat", "الجنسية", "Nationality", ar, T, 14),
                    C("cat", "فئة الدفع", "Pay Category", ar, T, 16),
                    C("project", "المشروع", "Project", ar, T, 20),
                    C("basic", "الراتب الأساسي", "Basic Salary", ar, M, 13),
                }).ToList(),
            };
        }

        // ============================================================
        // حسابات لاحقة (الفرق/النسبة، الإجمالي، النسبة من الصافي) — على الصف قبل العرض
        // ============================================================
        public static void Finish(string kind, List<Dictionary<string, object>> rows)
        {
            // Normalized once so that the checks below compare against the canonical constants.
            var normalized = Normalize(kind);
            if (normalized == Promotions)
            {
                foreach (var r in rows)
                {
                    // Missing or non-decimal salaries read as 0 through Dec; for example sal0 5000
                    // and sal1 5500 give diff 500 and pct 10.00.
                    decimal a = Dec(r, "sal0"), b = Dec(r, "sal1");
                    r["diff"] = b - a;
                    // A zero or negative old salary would make the percentage meaningless or
                    // divide by zero, so pct is set to 0 in that case.
                    r["pct"] = a > 0 ? System.Math.Round((b - a) / a * 100m, 2) : 0m;
                }
            }
            // Gross is always recomputed from its parts, so any "gross" value already in the row
            // is overwritten.
            if (normalized == PayCategory || normalized == Statement)
            {
                // Gross is basic plus allowances plus overtime plus other income; deductions and
                // net are left as supplied.
                foreach (var r in rows)
                    r["gross"] = Dec(r, "basic") + Dec(r, "allow") + Dec(r, "ot") + Dec(r, "other");
                // Shares need the total net of all rows, so they are computed only after a full
                // pass; in PayCategory rows are categories, so shares add up to about 100.
                if (Normalize(kind) == PayCategory)
                {
                    // النسبة من الصافي بعد معرفة إجمالي الصافي
                    var totalNet = rows.Sum(r => Dec(r, "net"));
                    // For example nets of 300 and 100 give a total of 400 and shares of 75.00 and
                    // 25.00; a total net of zero sets every share to 0.
                    foreach (var r in rows) r["share"] = totalNet != 0 ? System.Math.Round(Dec(r, "net") / totalNet * 100m, 2) : 0m;
                }
            }
        }

        // ============================================================
        // بناء الورقة + شريط الفترة
        // ============================================================
        public static XlsxBook.Sheet Sheet(string kind, List<Dictionary<string, object>> rows, string periodLine, bool ar)
        {
            // Title cuts everything up to and including the first space, dropping the leading
            // emoji; if there were no space, IndexOf returns -1 and the whole title would be kept.
            var sh = new XlsxBook.Sheet
            {
                Name = ar ? "التقرير" : "Report",
                Title = Title(kind, ar).Substring(Title(kind, ar).IndexOf(' ') + 1),
                Cols = Cols(kind, ar),
                TotalLabel = ar ? "الإجمالي" : "Total",
            };
            // periodLine must not be null; an empty string means the report has no period, as in
            // Photos, and no period line is added.
            if (periodLine.Length > 0) sh.SubLines.Add(periodLine);
            // The count line always comes after the optional period line.
            sh.SubLines.Add(CountLine(kind, rows, ar));
            // The rows list is stored as given, not copied, so Finish should already have run on
            // it.
            sh.Rows = rows;
            return sh;
        }

        /// <summary>
        /// Builds the summary shown under the title; rows.Count is the number of rows, whose
        /// meaning (promotions, leaves, payslips, categories) depends on the report.
        /// </summary>
        public static string CountLine(string kind, List<Dictionary<string, object>> rows, bool ar)
        {
            // Counts distinct employees by the "emp" value converted to text, ignoring rows
            // without it; three payslips for one employee and one for another give 4 payslips and
            // 2 employees.
            int employees = rows.Select(r => r.TryGetValue("emp", out var e) ? Convert.ToString(e, Inv) : "")
                                .Where(e => !string.IsNullOrEmpty(e)).Distinct().Count();
            // For PayCategory the employee figure is the sum of each row's "count" when it is a
            // boxed int; any other type adds nothing.
            return Normalize(kind) switch
            {
                Photos => ar ? $"{rows.Count:N0} موظف" : $"{rows.Count:N0} employees",
                Promotions => ar ? $"{rows.Count:N0} ترقية · {employees:N0} موظف" : $"{rows.Count:N0} promotions · {employees:N0} employees",
                OnLeave => ar ? $"{rows.Count:N0} إجازة · {employees:N0} موظف" : $"{rows.Count:N0} leaves · {employees:N0} employees",
                PayCategory => ar ? $"{rows.Count:N0} فئة · {rows.Sum(r => r.TryGetValue("count", out var c) && c is int i ? (int?)i ?? 0 : 0):N0} موظف"
                                 : $"{rows.Count:N0} categories · {rows.Sum(r => r.TryGetValue("count", out var c) && c is int i ? (int?)i ?? 0 : 0):N0} employees",
                Statement => ar ? $"{rows.Count:N0} قسيمة · {employees:N0} موظف" : $"{rows.Count:N0} payslips · {employees:N0} employees",
                _ => ar ? $"{rows.Count:N0} موظف" : $"{rows.Count:N0} employees",
            };
        }

        /// <summary>
        /// A range whose start equals its end prints as a single date instead of "from X to X".
        /// </summary>
        public static string DatesLine(System.DateTime from, System.DateTime to, bool ar)
            => from == to
                ? (ar ? $"التاريخ: {from:yyyy-MM-dd}" : $"Date: {from:yyyy-MM-dd}")
                : (ar ? $"الفترة: من {from:yyyy-MM-dd} إلى {to:yyyy-MM-dd}" : $"Period: {from:yyyy-MM-dd} to {to:yyyy-MM-dd}");

        /// <summary>
        /// Months print zero-padded, so year 2024 and month 3 show as 2024-03; equal start and end
        /// print as one month.
        /// </summary>
        public static string MonthsLine(int y1, int m1, int y2, int m2, bool ar)
            => y1 == y2 && m1 == m2
                ? (ar ? $"الشهر: {y1}-{m1:D2}" : $"Month: {y1}-{m1:D2}")
                : (ar ? $"الفترة: {y1}-{m1:D2} ← {y2}-{m2:D2}" : $"Period: {y1}-{m1:D2} → {y2}-{m2:D2}");

        /// <summary>أيام التقاطع بين الإجازة والفترة المعروضة (0 لو لا تقاطع).</summary>
        public static int Overlap(System.DateTime a1, System.DateTime a2, System.DateTime b1, System.DateTime b2)
        {
            // The overlap starts at the later of the two starts and ends at the earlier of the two
            // ends.
            var start = a1 > b1 ? a1 : b1;
            var end = a2 < b2 ? a2 : b2;
            // The count is inclusive of both ends and uses whole dates; leave Jan 5 to Jan 10
            // against a period of Jan 8 to Jan 20 gives Jan 8 to Jan 10, which is 3 days.
            return end < start ? 0 : (int)(end.Date - start.Date).TotalDays + 1;
        }

        /// <summary>بحث بسيط: تطابق أي قيمة نصية في الصف بغض النظر عن حالة الأحرف.</summary>
        public static bool Match(Dictionary<string, object> r, string q)
        {
            // A null or blank query is treated as empty and matches every row.
            q = (q ?? "").Trim();
            if (q.Length == 0) return true;
            // Only string values are searched, so dates and numbers stored as DateTime, decimal or
            // int never match the query.
            return r.Values.Any(v => v is string s && s.IndexOf(q, System.StringComparison.OrdinalIgnoreCase) >= 0);
        }

        // قيمة العمود نصاً (للعرض والمجاميع)
        public static string Cell(Dictionary<string, object> r, XlsxBook.Col c)
        {
            // A null row, a missing key or a null value all print as an empty cell.
            if (r == null || !r.TryGetValue(c.Key, out var v) || v == null) return "";
            // Decimals format by column kind: Money as 1,234.50, Int as 1,235, and other kinds
            // with up to two decimals without trailing zeros, so 12.5 prints as "12.5".
            return v switch
            {
                System.DateTime d => d.ToString("yyyy-MM-dd", Inv),
                decimal m => c.Kind == XlsxBook.Kind.Money ? m.ToString("N2", Inv) : (c.Kind == XlsxBook.Kind.Int ? m.ToString("N0", Inv) : m.ToString("#,##0.##", Inv)),
                int i => i.ToString("N0", Inv),
                _ => Convert.ToString(v, Inv) ?? ""
            };
        }

        /// <summary>مجاميع الأعمدة الظاهرة (أول عمود: التسمية "الإجمالي").</summary>
        public static Dictionary<string, object> Totals(XlsxBook.Sheet sh)
        {
            // The totals row is a dictionary like the data rows, so Cell can format it with the
            // same columns.
            var t = new Dictionary<string, object>();
            // The label goes in the first column's key; if that column is summable its total would
            // overwrite the label.
            if (sh.Cols.Count > 0) t[sh.Cols[0].Key] = sh.TotalLabel;
            // Num columns such as percentages are never totalled, even when their Sum flag is set.
            foreach (var c in sh.Cols.Where(c => c.Sum && c.Kind != XlsxBook.Kind.Num))
            {
                decimal s = 0;
                // Rows without the key, or with a value that is neither decimal nor int, add 0.
                foreach (var r in sh.Rows)
                    if (r.TryGetValue(c.Key, out var v)) s += v switch { decimal m => m, int i => i, _ => 0m };
                // Int columns get an int total so that Cell prints them with no decimals.
                t[c.Key] = c.Kind == XlsxBook.Kind.Int ? (object)(int)s : s;
            }
            return t;
        }

        // ============================================================
        // طباعة: جدول أفقي + ورقة بالصور (HTML للطباعة أو الحفظ PDF)
        // ============================================================
        /// <summary>رأس العمود في الطباعة: المجموعة أعلى العنوان (للأعمدة الموضّبة).</summary>
        public static string HeadOf(XlsxBook.Col c) => c.Group.Length > 0 ? c.Group + " · " + c.Head : c.Head;

        /// <summary>
        /// Returns printable text: header strings, widths scaled to the page, formatted rows, and
        /// whether to print landscape.
        /// </summary>
        public static (string[] Headers, double[] Widths, List<string[]> Rows, bool Landscape) PrintTable(XlsxBook.Sheet sh)
        {
            // More than seven columns switches to landscape, which gives the wider page width.
            bool land = sh.Cols.Count > 7;
            // عرض الطباعة 27 (أفقي) أو 19 (عمودي)
            double page = land ? 27 : 19;
            // The floor of 1 avoids dividing by zero when every column width is 0.
            double sum = System.Math.Max(1, sh.Cols.Sum(c => c.Width));
            var headers = sh.Cols.Select(HeadOf).ToArray();
            // Widths are scaled to fill the page; for example two columns of 11 and 28 (sum 39) in
            // portrait become 5.36 and 13.64, which add up to 19.
            var widths = sh.Cols.Select(c => System.Math.Round(c.Width * page / sum, 2)).ToArray();
            var rows = sh.Rows.Select(r => sh.Cols.Select(c => Cell(r, c)).ToArray()).ToList();
            // A totals row is added only when there are rows and at least one column Totals would
            // actually add up.
            if (sh.Rows.Count > 0 && sh.Cols.Any(c => c.Sum && c.Kind != XlsxBook.Kind.Num))
            {
                var t = Totals(sh);
                rows.Add(sh.Cols.Select(c => Cell(t, c)).ToArray());
            }
            return (headers, widths, rows, land);
        }

        /// <summary>
        /// Builds a complete HTML page meant to be opened on its own and printed or saved as PDF;
        /// the card images must already be inline data URIs, such as those DataUri returns.
        /// </summary>
        public static string PhotoHtml(string company, IList<PhotoCard> cards, bool ar)
        {
            // Every text value goes through HTML encoding, and null is treated as empty.
            string H(string s) => System.Net.WebUtility.HtmlEncode(s ?? "");
            // The page direction follows the language, and the print button floats to the opposite
            // side.
            var dir = ar ? "rtl" : "ltr";
            var sb = new StringBuilder();
            sb.Append($"<!DOCTYPE html><html dir='{dir}'><head><meta charset='utf-8'><title>{H(Title(Photos, ar))}</title><style>");
            sb.Append("body{font-family:'Segoe UI',Tahoma,Arial,sans-serif;margin:16px;color:#1e293b}h1{font-size:18px;margin:0}.sub{color:#64748b;font-size:12px;margin:4px 0 12px}");
            // Cards sit in a four-column grid, and the break-inside rules stop a single card from
            // being split across printed pages.
            sb.Append(".g{display:grid;grid-template-columns:repeat(4,1fr);gap:10px}.c{border:1px solid #cbd5e1;border-radius:8px;padding:8px;text-align:center;page-break-inside:avoid;break-inside:avoid}");
            sb.Append(".p{width:96px;height:112px;object-fit:cover;border-radius:6px;background:#e2e8f0;display:block;margin:0 auto 6px}.ph{width:96px;height:112px;border-radius:6px;background:#e2e8f0;margin:0 auto 6px;display:flex;align-items:center;justify-content:center;font-size:36px;color:#94a3b8}");
            // The print media rule hides the print button (class np) so it does not appear on
            // paper.
            sb.Append(".n{font-weight:600;font-size:13px}.ee{color:#1f4e79;font-weight:600;font-size:12px}.l{font-size:11px;color:#475569}@media print{body{margin:6mm}.np{display:none}}</style></head><body>");
            sb.Append($"<button class='np' onclick='window.print()' style='float:{(ar ? "left" : "right")};padding:6px 14px'>🖨️ {(ar ? "طباعة" : "Print")}</button>");
            sb.Append($"<h1>{H(company)}</h1><div class='sub'>{H(Title(Photos, ar))} · {cards.Count:N0} · {System.DateTime.Now:yyyy-MM-dd HH:mm}</div><div class='g'>");
            foreach (var c in cards)
            {
                sb.Append("<div class='c'>");
                // Without a photo, a grey placeholder shows the first character of the name, or
                // "?" when the name is empty.
                sb.Append(c.Photo.Length > 0 ? $"<img class='p' src='{c.Photo}'/>" : $"<div class='ph'>{H(c.Name.Length > 0 ? c.Name.Substring(0, 1) : "?")}</div>");
                sb.Append($"<div class='ee'>{H(c.Ee)}</div><div class='n'>{H(c.Name)}</div>");
                // Job, department, project and nationality print in that fixed order, skipping
                // blank ones so a card has no empty lines.
                foreach (var line in new[] { c.Job, c.Dept, c.Project, c.Nat }.Where(x => !string.IsNullOrWhiteSpace(x)))
                    sb.Append($"<div class='l'>{H(line)}</div>");
                if (c.Hire.Length > 0) sb.Append($"<div class='l'>{(ar ? "التعيين" : "Joined")}: {H(c.Hire)}</div>");
                sb.Append("</div>");
            }
            sb.Append("</div></body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// Plain text fields for one photo card; Photo holds a data URI or is empty.
        /// </summary>
        public sealed class PhotoCard
        {
            /// <summary>
            /// Every field starts as an empty string, which lets PhotoHtml check Length without
            /// testing for null.
            /// </summary>
            public string Photo = "", Ee = "", Name = "", Job = "", Dept = "", Nat = "", Project = "", Hire = "";
        }

        // data URI للصورة (الطباعة محلية ومعزولة — الصور تدخل مضمّنة)
        public static string DataUri(byte[] b)
        {
            // Null or fewer than four bytes gives an empty string, which PhotoHtml then shows as
            // the placeholder.
            if (b == null || b.Length < 4) return "";
            // The first two bytes choose the MIME type, and anything not recognised is labelled as
            // JPEG.
            var mime = (b[0] == 0x89 && b[1] == 0x50) ? "image/png"
                : (b[0] == 0x47 && b[1] == 0x49) ? "image/gif"
                : (b[0] == 0x52 && b[1] == 0x49) ? "image/webp"
                : "image/jpeg";
            // The whole image is base64-encoded into the URI, so the page needs no outside files.
            return "data:" + mime + ";base64," + System.Convert.ToBase64String(b);
        }

        /// <summary>قيمة عشرية من الصف (غياب القيمة أو نوع غير decimal → 0).</summary>
        internal static decimal Dec(Dictionary<string, object> r, string k) => r.TryGetValue(k, out var v) && v is decimal d ? d : 0m;

        /// <summary>
        /// The period input a report needs, as returned by FilterOf.
        /// </summary>
        public enum FilterKind
        {
            None,     // لا فترة (الموظفون بالصور): كل الموظفين النشطين
            Dates,    // من — إلى
            Month,    // شهر واحد
            MonthRange, // من شهر إلى شهر
        }
    }
}
