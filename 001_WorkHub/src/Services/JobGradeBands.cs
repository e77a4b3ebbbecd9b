using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// تسميات باندات الراتب من جدول الدرجات الوظيفية — بدل الثلاث بنود الثابتة
    /// (0–13,000 / 14,000–19,000 / 20,000+) اللى كانت مكتوبة فى كتر من شاشة.
    /// الدرجة 0 ("مش مطلوبة") مستثناة: حد أقصى صفر ده تحليل وهمي، مش باند.
    /// </summary>
    public static class JobGradeBands
    {
        public sealed class Band
        {
            public int Code;
            public decimal Min;
            public decimal Max;   // 0 ⇒ مفتوح من الأعلى
            public string Ar = "", En = "";

            /// <summary>
            /// Both bounds are inclusive, and a Max of zero or less means no upper limit. A band of
            /// 14,000–19,000 holds 19,000 but not 19,000.01, and a band of 20,000 with Max 0 holds
            /// every salary from 20,000 up.
            /// </summary>
            public bool Contains(decimal salary) => salary >= Min && (Max <= 0 || salary <= Max);

            /// <summary>الاسم العربي إن اخترت العربي، والإنجليزي إن اخترت الإنجليزي — ولو فاضي الاسم التاني</summary>
            public string Name(bool arabic)
            {
                if (arabic) return Ar == "" ? En : Ar;
                return En == "" ? Ar : En;
            }
        }

        /// <summary>حدود سليمة: مفيش سالب، وحد أقصى صفر (مفتوح) أو مش أقل من الحد الأدنى.</summary>
        public static bool IsValidRange(decimal min, decimal max) => min >= 0 && max >= 0 && (max == 0 || min <= max);

        /// <summary>
        /// الباندات المعرّفة فقط — حد أدنى أو حد أقصى أكبر من صفر. درجة بحدود صفر
        /// ("غير مطلوب") مش باند: تحتها كان بيظهر صف "غير مطلوب 0 –0" بجوار "الكل".
        /// </summary>
        public static bool IsDefined(decimal min, decimal max) => (min > 0 || max > 0) && IsValidRange(min, max);

        public static List<Band> LoadActive()
        {
            var list = new List<Band>();
            var dt = DatabaseHelper.ExecuteQuery(
                "SELECT code, aname, ename, min_salary, max_salary FROM job_grades WHERE is_active = 1");
            foreach (DataRow r in dt.Rows)
            {
                var mn = r["min_salary"]   != DBNull.Value ? Convert.ToDecimal(r["min_salary"]) : 0m;
                var mx = r["max_salary"]   != DBNull.Value ? Convert.ToDecimal(r["max_salary"]) : 0m;
                // Null salaries are read as 0 before this check. A grade with both limits zero, or
                // with max below min, is dropped, so it never appears as a band.
                if (!IsDefined(mn, mx)) continue;
                list.Add(new Band { Code = Convert.ToInt32(r["code"]), Ar = r["aname"]?.ToString()?.Trim() ?? "",
                                    En = r["ename"]?.ToString()?.Trim() ?? "", Min = mn, Max = mx });
            }
            return list;
        }

        /// <summary>
        /// أفضل باند لراتب من الباندات اللى تحتويه: الدرجة الحالية للموظف أولاً،
        /// وإلا الباند صاحب أعلى حد أدنى. مفيش باند يحتويه ⇒ null.
        /// </summary>
        public static Band Pick(IEnumerable<Band> bands, decimal salary, int currentCode)
        {
            var containing = bands.Where(b => b.Contains(salary)).ToList();
            // Returns null when no band holds the salary, including empty input or a salary below
            // every band's minimum. Callers must handle null.
            if (containing.Count == 0) return null;
            var cur = containing.FirstOrDefault(b => b.Code == currentCode);
            if (cur != null) return cur;
            // If the employee's current grade doesn't match, the highest minimum wins. Ties go to
            // the narrower band, with open-ended bands sorted last, and then to the lowest code,
            // so the same input always picks the same band.
            return containing.OrderByDescending(b => b.Min)
                             .ThenBy(b => b.Max <= 0 ? decimal.MaxValue : b.Max)  // الأضيق أولاً
                             .ThenBy(b => b.Code)
                             .First();
        }
    }
}
