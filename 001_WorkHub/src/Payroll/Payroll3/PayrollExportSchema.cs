using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Work_Hub.Payroll.Payroll3;

/// <summary>
/// أعمدة حزمة تصدير المسير (ملف Excel + النسخة المرجعية في payroll_export_rows) وتوقيعاتها.
/// ترتيب Numeric هو ترتيب القيم التي يكتبها PayrollExcelExport لكل موظف، ومفاتيحه أسماء أعمدة الجدول.
/// </summary>
public static class PayrollExportSchema
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public sealed record Field(string Key, string Ar, string En, bool IsDays);

    /// <summary>الأعمدة النصية الأولى: الكود، الرقم الوظيفي، الاسم، القسم، الشركة.</summary>
    public static readonly (string Ar, string En)[] Lead =
    {
        ("الكود", "Code"), ("الرقم الوظيفى", "EE No"), ("الاسم", "Name"), ("القسم", "Department"), ("الشركة", "Company"),
    };

    public static readonly Field[] Numeric =
    {
        new("full_basic", "الأساسى الكامل", "Full Basic", false),
        new("absent_days", "أيام الغياب", "Absent Days", true),
        new("leave_days", "أيام الإجازة", "Leave Days", true),
        new("paid_days", "أيام الاستحقاق", "Paid Days", true),
        new("basic_paid", "الأساسى المستحق", "Basic Paid", false),
        new("housing", "بدل السكن", "Housing", false),
        new("transport", "بدل المواصلات", "Transport", false),
        new("phone", "بدل الهاتف", "Phone", false),
        new("other_allow", "بدلات أخرى", "Other Allowances", false),
        new("total_allow", "إجمالى البدلات", "Total Allowances", false),
        new("ot_hours", "ساعات الإضافى", "OT Hours", true),
        new("ot_amount", "مبلغ الإضافى", "OT Amount", false),
        new("bonus", "المكافآت", "Bonus", false),
        new("gross", "الإجمالى", "Gross", false),
        new("deductions", "الخصومات", "Deductions", false),
        new("loans", "القروض", "Loans", false),
        new("advances", "السلف", "Advances", false),
        new("penalty", "الجزاءات", "Penalty", false),
        new("net", "الصافى", "Net", false),
        new("absence_ded", "خصم الغياب", "Absence Deduction", false),
    };

    public static string Label(Field f, bool ar) => ar ? f.Ar : f.En;

    /// <summary>عنوان عمود للمقارنة: بلا مسافات زائدة ولا فرق بين الياء/الألف المكتوبة بأشكالها.</summary>
    public static string Norm(string s) => string.Concat((s ?? "").Trim().ToLowerInvariant()
            .Replace('ي', 'ى').Replace('أ', 'ا').Replace('إ', 'ا').Replace('آ', 'ا').Replace('ة', 'ه')
            .Where(c => !char.IsWhiteSpace(c)));

    /// <summary>الحقل الرقمي الذي يحمل هذا العنوان (عربي أو إنجليزي)، أو null.</summary>
    public static Field? FieldByHeader(string header)
    {
        var h = Norm(header);
        return h.Length == 0 ? null : Numeric.FirstOrDefault(f => Norm(f.Ar) == h || Norm(f.En) == h);
    }

    /// <summary>القيمة كما تُكتب في الملف وفي SQL: نقطة عشرية، رقمان بعدها بحد أقصى.</summary>
    public static string Fmt(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero).ToString("0.##", Inv);

    /// <summary>توقيع صف: الشركة + كود التصدير + الموظف + القيم الرقمية بالترتيب.</summary>
    public static string RowSig(int companyId, string exportCode, string empCode, IEnumerable<decimal> values)
        => Sha($"ROW|{companyId}|{exportCode}|{(empCode ?? "").Trim().ToUpperInvariant()}|{string.Join("|", values.Select(Fmt))}");

    /// <summary>توقيع الملف: توقيعات الصفوف مرتبة بكود الموظف.</summary>
    public static string FileSig(int companyId, string exportCode, IEnumerable<string> rowSigs)
        => Sha($"FILE|{companyId}|{exportCode}|{string.Join("|", rowSigs)}");

    private static string Sha(string s) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(s)))[..40];

    /// <summary>تجزئة كلمة مرور حماية الورقة بصيغة Excel القديمة (16 بت، سداسي عشري).</summary>
    public static string LegacyPasswordHash(string password)
    {
        var bytes = Encoding.ASCII.GetBytes(password ?? "");
        int hash = 0;
        for (int i = bytes.Length - 1; i >= 0; i--)
        {
            hash = ((hash >> 14) & 0x01) | ((hash << 1) & 0x7FFF);
            hash ^= bytes[i];
        }
        hash = ((hash >> 14) & 0x01) | ((hash << 1) & 0x7FFF);
        hash ^= bytes.Length;
        hash ^= 0xCE4B;
        return hash.ToString("X4", Inv);
    }
}
