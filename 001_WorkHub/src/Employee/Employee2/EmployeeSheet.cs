using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Work_Hub.Helpers;

namespace Work_Hub.Employee.Employee2
{
    /// <summary>
    /// أعمدة ورقة الموظفين لشاشتي «إضافة بيانات الموظفين» و«تحديث بيانات الموظفين» (استيراد Excel):
    /// مطابقة رؤوس الأعمدة وتحويل الخلايا إلى قيم SQL. الخلية الفارغة أو غير المفهومة لا تغيّر شيئاً.
    /// </summary>
    public static class EmployeeSheet
    {
        public enum Kind { Text, Date, Number, Gender, Lookup }

        public sealed record Field(string Col, string Ar, string En, Kind Kind, int Max = 100, string Table = "");

        /// <summary>مفتاح الموظف في التحديث: كوده في النظام.</summary>
        public static readonly Field EmpCode = new("emp_code", "كود الموظف", "Employee Code", Kind.Text, 20);

        public static readonly Field[] Fields =
        {
            new("ee_no", "الرقم الوظيفي", "Employee No.", Kind.Text, 30),
            new("full_name_ar", "الاسم بالعربي", "Arabic Name", Kind.Text, 200),
            new("full_name_en", "الاسم بالإنجليزي", "English Name", Kind.Text, 200),
            new("gender", "الجنس", "Gender", Kind.Gender),
            new("birth_date", "تاريخ الميلاد", "Birth Date", Kind.Date),
            new("nationality_id", "الجنسية", "Nationality", Kind.Lookup, Table: "nationalities"),
            new("national_id", "رقم الهوية", "National ID", Kind.Text, 20),
            new("national_id_expiry", "انتهاء الهوية", "National ID Expiry", Kind.Date),
            new("passport_no", "رقم الجواز", "Passport No", Kind.Text, 20),
            new("passport_expiry", "انتهاء الجواز", "Passport Expiry", Kind.Date),
            new("mobile", "الجوال", "Mobile", Kind.Text, 20),
            new("email", "البريد الإلكتروني", "Email", Kind.Text, 100),
            new("dept_id", "القسم", "Department", Kind.Lookup, Table: "departments"),
            new("job_title_id", "المسمى الوظيفي", "Job Title", Kind.Lookup, Table: "job_titles"),
            new("hire_date", "تاريخ التعيين", "Hire Date", Kind.Date),
            new("contract_end", "نهاية العقد", "Contract End", Kind.Date),
            new("basic_salary", "الراتب الأساسي", "Basic Salary", Kind.Number),
        };

        /// <summary>رقم عمود كل حقل في الورقة: الرأس يطابق اسم العمود أو عنوانه العربي أو الإنجليزي.</summary>
        public static Dictionary<string, int> MapHeader(string[] header)
        {
            var keys = header.Select(ExcelImportHelper.Key).ToArray();
            var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in Fields.Prepend(EmpCode))
            {
                var names = new[] { f.Col, f.Ar, f.En }.Select(ExcelImportHelper.Key).ToArray();
                int i = Array.FindIndex(keys, k => k.Length > 0 && names.Contains(k));
                if (i >= 0) map[f.Col] = i;
            }
            return map;
        }

        /// <summary>قيمة SQL للخلية، أو null حين تكون فارغة أو غير مفهومة.
        /// lookup(table, name) يعيد كود القيمة في جدولها (وينشئها إن لزم).</summary>
        public static string? SqlValue(Field f, string cell, Func<string, string, int?>? lookup = null)
        {
            cell = (cell ?? "").Trim();
            if (cell.Length == 0) return null;
            switch (f.Kind)
            {
                case Kind.Date:
                    var d = ExcelImportHelper.Date(cell);
                    return d == null ? null : ExcelImportHelper.DateSql(d);
                case Kind.Number:
                    var n = ExcelImportHelper.Num(cell);
                    return n == null ? null : ExcelImportHelper.NumSql(n);
                case Kind.Gender:
                    var g = Gender(cell);
                    return g.Length == 0 ? null : "N'" + g + "'";
                case Kind.Lookup:
                    return lookup?.Invoke(f.Table, cell)?.ToString(CultureInfo.InvariantCulture);
                default:
                    return "N'" + ExcelImportHelper.S(ExcelImportHelper.Cut(cell, f.Max)) + "'";
            }
        }

        /// <summary>M / F من الأشكال الشائعة (Male, F, ذكر, أنثى)، وإلا "".</summary>
        public static string Gender(string v)
        {
            v = (v ?? "").Trim();
            if (v.Length == 0) return "";
            if (v.Contains("أنث") || v.Contains("انث") || v.StartsWith("F", StringComparison.OrdinalIgnoreCase)) return "F";
            if (v.Contains("ذكر") || v.StartsWith("M", StringComparison.OrdinalIgnoreCase)) return "M";
            return "";
        }
    }
}
