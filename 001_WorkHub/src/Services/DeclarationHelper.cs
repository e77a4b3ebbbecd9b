/*
 * Builds a dictionary of employee values keyed by the Arabic placeholder tokens, substitutes those
 * tokens into a declaration or contract template, and renders the filled text as RTF. The usual
 * path is GetEmployeeValues, then Fill, then ToRtf. StripFormat is the plain-text alternative to
 * ToRtf. ApplyTokenFormat edits the template itself, adding or replacing a size and bold suffix on
 * known tokens before any filling. The Placeholders table and TokenRx are shared by all of these.
 * The private marker characters link Fill's output to StripFormat and AppendRtfEscaped, so all
 * three must agree on them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using Work_Hub.Data;
using Work_Hub.Helpers;

namespace Work_Hub.Services
{
    /// <summary>
    /// رموز الإقرارات/العقود — رموز عربية مع مقابل إنجليزي لكل رمز.
    /// Fill() يفهم الرمز بأي لغة. ودعم تنسيق جزئي: {Token:size} أو {Token:sizeb}.
    /// وToRtf() يحوّل النص المنسّق (حقل كثير الأسطر) إلى RTF.
    /// </summary>
    public static class DeclarationHelper
    {
        // قائمة الرموز القياسية (عربي + إنجليزي).
        public static readonly (string ar, string labelAr, string labelEn, string en)[] Placeholders = new[]
        {
            ("{اسم_الموظف}", "اسم الموظف", "Employee Name", "{Employee_Name}"),
            ("{كود_الموظف}", "كود / رقم الموظف", "Employee Code / No", "{Employee_No}"),
            ("{الرقم_القومي}", "الرقم القومي/الهوية", "National ID", "{National_ID}"),
            ("{رقم_البطاقة}", "رقم البطاقة/الهوية", "ID / QID No", "{QID_No}"),
            ("{رقم_الجواز}", "رقم الجواز", "Passport No", "{Passport_No}"),
            ("{رقم_الرخصة}", "رقم الرخصة", "License No", "{License_No}"),
            ("{رقم_التأمين_الصحي}", "رقم التأمين الصحي", "Health Insurance No", "{Health_Insurance_No}"),
            ("{الجنسية}", "الجنسية", "Nationality", "{Nationality}"),
            ("{المسمى_الوظيفي}", "المسمى الوظيفي", "Job Title", "{Job_Title}"),
            ("{القسم}", "القسم", "Department", "{Department}"),
            ("{الراتب_الأساسي}", "الراتب الأساسي", "Basic Salary", "{Basic_Salary}"),
            ("{إجمالي_الراتب}", "إجمالي الراتب", "Gross Salary", "{Gross_Salary}"),
            ("{رقم_الجوال}", "رقم الجوال", "Mobile", "{Mobile}"),
            ("{تاريخ_التعيين}", "تاريخ التعيين", "Hire Date", "{Hire_Date}"),
            ("{التاريخ}", "تاريخ اليوم", "Today", "{Today}"),
            ("{اسم_الشركة}", "اسم الشركة", "Company", "{Company}"),
            ("{اسم_الكفيل}", "اسم الكفيل", "Sponsor", "{Sponsor}"),
        };

        /// <summary>يبحث عن {Token} حتى بتنسيق جزئي {Token:14} أو {Token:14b}.</summary>
        private static readonly Regex TokenRx = new Regex(@"\{([^{}:\r\n]+?)(?::(\d{1,2})(b)?)?\}", RegexOptions.Compiled);

        /// <summary>
        /// Every returned key is an Arabic token, and no key is ever an English one; Fill resolves
        /// English tokens through Placeholders. All seventeen keys are set before the employee
        /// query runs. An unknown employee or a failed query therefore still yields blanks, plus
        /// the display code, today's date and a company name.
        /// </summary>
        public static Dictionary<string, string> GetEmployeeValues(string empCode, int language)
        {
            var v = new Dictionary<string, string>();
            // Only 0 selects Arabic columns; any other language value falls to the English ones.
            bool ar = language == 0; // 0 = عربي → الأسماء العربية
            var nameCol = ar ? "aname" : "ename";
            string compCol = ar ? "full_name_ar" : "full_name_en";
            // Quotes are doubled because the code is pasted into N'...' SQL literals below. A null
            // code becomes an empty string.
            string code = (empCode ?? "").Replace("'", "''");

            // 1) اسم الشركة من كفيل الموظف.
            string company = "";
            // Errors are swallowed so that company stays empty and the next source in the chain is
            // tried.
            try
            {
                // The LEFT JOIN still returns a row for an employee with no sponsor, but with
                // empty names, so company stays blank.
                var sp = DatabaseHelper.ExecuteQuery(
                    "\n                    SELECT TOP 1 ISNULL(s.aname,'') AS ar, ISNULL(s.ename,'') AS en\n                    FROM employees e LEFT JOIN sponsors s ON e.sponsor_id = s.code\n                    WHERE e.emp_code = N'" + code + "'");
                if (sp.Rows.Count > 0)
                {
                    string par = sp.Rows[0]["ar"]?.ToString()?.Trim() ?? "";
                    string pen = sp.Rows[0]["en"]?.ToString()?.Trim() ?? "";
                    // The requested language wins and the other is a fallback. For example, Arabic
                    // requested with ar "" and en "Acme" gives "Acme".
                    company = ar ? (string.IsNullOrWhiteSpace(par) ? pen : par)
                                 : (string.IsNullOrWhiteSpace(pen) ? par : pen);
                }
            }
            catch { }

            // 2) بروفايل الشركة (عربي/إنجليزي) إن لم يوجد كفيل.
            if (string.IsNullOrWhiteSpace(company))
            {
                // Reached only when the sponsor lookup produced nothing usable; the same language
                // fallback applies.
                try
                {
                    var cp = DatabaseHelper.ExecuteQuery(
                        "SELECT TOP 1 ISNULL(company_name_ar,'') AS ar, ISNULL(company_name_en,'') AS en FROM company_profile");
                    if (cp.Rows.Count > 0)
                    {
                        string pAr = cp.Rows[0]["ar"]?.ToString()?.Trim() ?? "";
                        string pEn = cp.Rows[0]["en"]?.ToString()?.Trim() ?? "";
                        company = ar ? (string.IsNullOrWhiteSpace(pAr) ? pEn : pAr)
                                     : (string.IsNullOrWhiteSpace(pEn) ? pAr : pEn);
                    }
                }
                catch { }
            }

            // 3) القيمة النهائية: كفيل الموظف ← ملف الشركة ← الإعداد العام ← رمز comp1.
            if (string.IsNullOrWhiteSpace(company))
                company = ar ? (App.CompanyNameAr ?? "") : (App.CompanyNameEn ?? "");
            // Last step of the chain, taken only when the global Arabic or English company name is
            // blank too.
            if (string.IsNullOrWhiteSpace(company))
                company = App.comp1 ?? "";
            // قيم افتراضية (تتغلب عليها البيانات الفعلية بعد القراءة من القاعدة).
            v["{اسم_الموظف}"] = "";
            // رقم الموظف المعروض.
            string disp = empCode ?? "";
            // If Display throws, the raw employee code passed in is kept.
            try { disp = EmpNoDisplay.Display(empCode); } catch { }
            v["{كود_الموظف}"] = disp;
            v["{الرقم_القومي}"] = "";
            v["{رقم_البطاقة}"] = "";
            v["{رقم_الجواز}"] = "";
            v["{رقم_الرخصة}"] = "";
            v["{رقم_التأمين_الصحي}"] = "";
            v["{الجنسية}"] = "";
            v["{المسمى_الوظيفي}"] = "";
            v["{القسم}"] = "";
            v["{الراتب_الأساسي}"] = "";
            v["{إجمالي_الراتب}"] = "";
            v["{رقم_الجوال}"] = "";
            v["{تاريخ_التعيين}"] = "";
            // Today's date is always in ISO form, whatever the language.
            v["{التاريخ}"] = DateTime.Today.ToString("yyyy-MM-dd");
            v["{اسم_الشركة}"] = company;
            v["{اسم_الكفيل}"] = "";

            // A failure anywhere in this block leaves the defaults above in place. A salary-total
            // failure alone is handled separately below.
            try
            {
                // compCol picks the employee's full name column and nameCol the lookup tables'
                // name column. hire_date is left nullable and checked later. The licence number is
                // the highest-Id DrivingLicense document not marked deleted. is_deleted is
                // compared as lowercase text, so 1 and 'true' both count as deleted, and null
                // counts as not deleted. Salary is cast to two decimals, e.g. 5000 becomes
                // "5000.00".
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT  ISNULL(e.{compCol}, '')                                                       AS emp_name,
                            ISNULL(e.national_id, '')                                                     AS national_id,
                            ISNULL(e.passport_no, '')                                                     AS passport_no,
                            ISNULL(e.medical_insurance_no, '')                                            AS medical_insurance_no,
                            ISNULL(CONVERT(NVARCHAR(50), CAST(e.basic_salary AS DECIMAL(18,2))), '')       AS basic_salary,
                            ISNULL(e.mobile, '')                                                          AS mobile,
                            e.hire_date                                                                   AS hire_date,
                            ISNULL((SELECT TOP 1 {nameCol} FROM nationalities WHERE code = e.nationality_id),'') AS nationality,
                            ISNULL((SELECT TOP 1 {nameCol} FROM job_titles    WHERE code = e.job_title_id),'')   AS job_title,
                            ISNULL((SELECT TOP 1 {nameCol} FROM departments   WHERE code = e.dept_id),'')         AS dept,
                            ISNULL((SELECT TOP 1 {nameCol} FROM sponsors      WHERE code = e.sponsor_id),'')      AS sponsor_name,
                            ISNULL((SELECT TOP 1 doc_number FROM employee_documents
                                     WHERE emp_id = e.emp_code AND doc_type = 'DrivingLicense'
                                       AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true') ORDER BY Id DESC),'')                     AS license_no
                    FROM employees e WHERE e.emp_code = N'{code}'");
                // No row means the employee code matched nothing, and the defaults stand.
                if (dt.Rows.Count > 0)
                {
                    var r = dt.Rows[0];
                    var id = r["national_id"]?.ToString() ?? "";
                    v["{اسم_الموظف}"] = r["emp_name"]?.ToString() ?? "";
                    // The national ID and the card number tokens receive the same column.
                    v["{الرقم_القومي}"] = id; v["{رقم_البطاقة}"] = id;
                    v["{رقم_الجواز}"] = r["passport_no"]?.ToString() ?? "";
                    v["{رقم_الرخصة}"] = r["license_no"]?.ToString() ?? "";
                    v["{رقم_التأمين_الصحي}"] = r["medical_insurance_no"]?.ToString() ?? "";
                    v["{الجنسية}"] = r["nationality"]?.ToString() ?? "";
                    v["{المسمى_الوظيفي}"] = r["job_title"]?.ToString() ?? "";
                    v["{القسم}"] = r["dept"]?.ToString() ?? "";
                    // كفيل الموظف من بطاقة الموظف.
                    v["{اسم_الكفيل}"] = r.Table.Columns.Contains("sponsor_name")
                        ? (r["sponsor_name"]?.ToString() ?? "")
                        : "";
                    v["{الراتب_الأساسي}"] = r["basic_salary"]?.ToString() ?? "";
                    v["{رقم_الجوال}"] = r["mobile"]?.ToString() ?? "";
                    // إجمالي الراتب = أساسي + بنود مستحقات غير الراتب الأساسي (فعّالة).
                    try
                    {
                        // An empty or unparsable basic salary leaves basic at 0.
                        decimal basic = 0; decimal.TryParse(r["basic_salary"]?.ToString(), out basic);
                        decimal allow = 0;
                        // Sums active, non-deleted allowances, excluding allowance type 1. A null
                        // is_active counts as active, and no matching rows sum to 0.
                        var af = DatabaseHelper.ExecuteScalar<object>(@"
                            SELECT ISNULL(SUM(amount),0) FROM employee_allowances
                            WHERE emp_id = N'" + code + @"'
                              AND ISNULL(allowance_type_id,0) <> 1
                              AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
                        if (af != null && af != DBNull.Value)
                            allow = Convert.ToDecimal(af);
                        // For example, basic 5000.00 plus allowances 1250 gives "6250.00".
                        v["{إجمالي_الراتب}"] = (basic + allow).ToString("0.00");
                    }
                    catch { v["{إجمالي_الراتب}"] = r["basic_salary"]?.ToString() ?? ""; }
                    // A null hire date keeps the empty default.
                    if (r["hire_date"] != DBNull.Value)
                        v["{تاريخ_التعيين}"] = Convert.ToDateTime(r["hire_date"]).ToString("yyyy-MM-dd");
                }
            }
            catch { }
            return v;
        }

        /// <summary>يستبدل {Token} و{Token:NN} (الأخير بحجم مخصّص) بقيمها.</summary>
        public static string Fill(string body, Dictionary<string, string> values)
        {
            // Null or empty bodies give an empty string, not null.
            if (string.IsNullOrEmpty(body)) return "";
            // خريطة عكسية للإنجليزي: {Employee_No} ← قيمة {كود_الموظف}.
            var enToAr = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The English-to-Arabic map ignores case, so {employee_name} also resolves. Lookups in
            // values use whatever comparer the caller's dictionary has.
            foreach (var p in Placeholders) enToAr[p.en] = p.ar;
            return TokenRx.Replace(body, m =>
            {
                // The key is rebuilt without any suffix and with inner spaces trimmed, so
                // "{Employee_Name:14b}" looks up "{Employee_Name}".
                string token = "{" + m.Groups[1].Value.Trim() + "}";
                // A token found neither directly nor through its English alias is returned
                // untouched, suffix included.
                if (!values.TryGetValue(token, out string? val))
                {
                    // رمز إنجليزي → استعمل معادله العربي.
                    if (enToAr.TryGetValue(token, out var ar) && values.TryGetValue(ar, out var val2))
                        val = val2;
                    else return m.Value;
                }
                // A null value in the dictionary is written as empty text.
                val = val ?? "";
                // Sizes are clamped to 8..48: ":60" gives 48 and ":5" gives 8. ":0" fails the sz >
                // 0 test and means no size. The regex only accepts one or two digits.
                int size = m.Groups[2].Success && int.TryParse(m.Groups[2].Value, out var sz) && sz > 0
                    ? Math.Clamp(sz, 8, 48) : 0;
                bool bold = m.Groups[3].Success;
                // Unformatted tokens become the bare value with no markers.
                if (size == 0 && !bold) return val;
                // علامة تنسيق داخلية تُترجم إلى RTF في المعاينة.
                return $"{FmtStart}{size}{(bold ? "b" : "")}{FmtSep}{val}{FmtEnd}";
            });
        }

        /// <summary>يغلّف/يعدّل الرموز في <paramref name="start"/> بطول <paramref name="length"/> داخل النص
        /// بالتنسيق المختار. يرجع (النص الجديد، عدد التغييرات).
        /// يحذف أولاً أي تنسيق مسبق لنفس الرمز في المنطقة المختارة (إعادة تنسيق لا تكدّس).</summary>
        public static (string text, int count) ApplyTokenFormat(string text, int start, int length, string size, bool bold)
        {
            // Null text gives ("", 0).
            if (string.IsNullOrEmpty(text)) return (text ?? "", 0);
            var known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in Placeholders) { known.Add(p.ar); known.Add(p.en); }
            // A zero or negative length means the whole text is processed, whatever start is.
            int from = length > 0 ? Math.Max(0, start) : 0;
            int to = length > 0 ? Math.Min(text.Length, start + length) : text.Length;
            // Size "14" with bold gives ":14b", and an empty size with bold gives ":0b", which
            // Fill reads as bold only. Neither gives "", which strips any existing suffix.
            string suffix = (size.Length > 0 || bold) ? ":" + (size.Length > 0 ? size : "0") + (bold ? "b" : "") : "";
            int count = 0;
            var result = TokenRx.Replace(text, m =>
            {
                // نعالج فقط الرموز التي يغطّيها الاختيار (التقاطع غير الفارغ).
                if (m.Index + m.Length <= from || m.Index >= to) return m.Value;
                string baseTok = "{" + m.Groups[1].Value.Trim() + "}";
                // Only tokens from Placeholders, in either language and any case, are rewritten;
                // other brace text is kept as is.
                if (!known.Contains(baseTok)) return m.Value;
                // الشكل الجديد للرمز: {Token} أو {Token:14} أو {Token:14b}.
                var rebuilt = baseTok.TrimEnd('}') + suffix + "}";
                // Tokens already in the requested form are returned unchanged and not counted.
                if (rebuilt != m.Value) count++;
                return rebuilt;
            });
            return (result, count);
        }

        /// <summary>إزالة علامات التنسيق الداخلية من النص المُنسّق.</summary>
        public static string StripFormat(string text)
        {
            // Text without a start marker is returned as is.
            if (string.IsNullOrEmpty(text) || text.IndexOf(FmtStart) < 0) return text ?? "";
            var sb = new StringBuilder(text.Length);
            bool skip = false;
            foreach (char c in text)
            {
                // The characters between the start marker and the separator are the size/bold spec
                // and are dropped. The value after the separator is kept, and the end marker is
                // removed.
                if (c == FmtStart) { skip = true; continue; }
                if (c == FmtSep) { skip = false; continue; }
                if (c == FmtEnd) continue;
                if (!skip) sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>يحوّل نصاً منسّقاً (أسطر \n) إلى RTF.
        /// العلامات الداخلية تُترجم إلى {\fsN\b ...}.</summary>
        public static string ToRtf(string text, bool rtl, int fontPt, string hexColor)
        {
            if (text == null) text = "";
            Color c;
            // A blank colour uses the default hex, and an unparsable one falls back to black.
            try { c = ColorTranslator.FromHtml(string.IsNullOrWhiteSpace(hexColor) ? "#1F2937" : hexColor); }
            catch { c = Color.Black; }
            // RTF \fs counts half-points, so 12 pt gives 24. Anything below 8 pt is raised to 8,
            // giving 16.
            int sz = Math.Max(8, fontPt) * 2; // half-pt

            var rtf = new StringBuilder();
            // The font table holds one font. The colour table starts with an empty default entry,
            // so the single colour is index 1, which \cf1 below refers to.
            rtf.Append("{\\rtf1\\ansi\\ansicpg1256\\deff0");
            rtf.Append("{\\fonttbl{\\f0\\fnil\\fcharset0 Arial;}}");
            rtf.Append("{\\colortbl ;\\red").Append(c.R).Append("\\green").Append(c.G)
                .Append("\\blue").Append(c.B).Append(";}");
            rtf.Append("\\viewkind4\\uc1");
            string align = rtl ? "\\pard\\rtlpar\\qr\\rtlch\\f0\\fs" : "\\pard\\ltrpar\\ql\\ltrch\\f0\\fs";
            // CR is removed so that CRLF and LF text split the same way. Each line becomes its own
            // paragraph, repeating alignment, size and colour.
            foreach (var line in (text).Replace("\r", "").Split('\n'))
            {
                rtf.Append(align).Append(sz).Append("\\cf1 ");
                AppendRtfEscaped(rtf, line);
                rtf.Append("\\par");
            }
            // Closes the outer group opened by the header.
            rtf.Append('}');
            return rtf.ToString();
        }

        /// <summary>يكتب نصاً في RTF مع escapes وترجمة علامات تنسيق المقطع إلى {\fsN\b ...}.</summary>
        private static void AppendRtfEscaped(StringBuilder sb, string s)
        {
            // seg collects the spec characters between a start marker and its separator.
            var seg = new StringBuilder();
            bool inSeg = false;
            foreach (char ch in s)
            {
                if (ch == FmtStart) { inSeg = true; seg.Clear(); continue; }
                if (ch == FmtSep)
                {
                    inSeg = false;
                    string spec = seg.ToString();
                    // A spec of "14b" means bold with num "14", which writes \fs28. A spec of "0b"
                    // parses to 0 and writes bold only.
                    bool isBold = spec.EndsWith("b");
                    string num = isBold ? spec.Substring(0, spec.Length - 1) : spec;
                    int size = 0;
                    int.TryParse(num, out size);
                    // Opens a group that the matching end marker closes, so the size and bold
                    // apply only to the value.
                    sb.Append('{');
                    if (size > 0) sb.Append("\\fs").Append(size * 2);
                    if (isBold) sb.Append("\\b");
                    sb.Append(' ');
                    continue;
                }
                if (ch == FmtEnd) { sb.Append('}'); continue; }
                if (inSeg) { seg.Append(ch); continue; }
                if (ch == '\\' || ch == '{' || ch == '}') sb.Append('\\').Append(ch);
                else if (ch < 128) sb.Append(ch);
                else sb.Append("\\u").Append((int)ch).Append('?');
            }
        }

        // علامات داخلية لتنسيق مقطع واحد (لا تظهر للمستخدم؛ تُترجم إلى RTF في المعاينة/الطباعة).
        private const char FmtStart = '\x01';
        /// <summary>
        /// Start, separator and end markers are control characters that Fill emits and that
        /// StripFormat and AppendRtfEscaped consume. Changing one means changing all three users.
        /// </summary>
        private const char FmtSep   = '\x03';
        private const char FmtEnd   = '\x02';
    }
}
