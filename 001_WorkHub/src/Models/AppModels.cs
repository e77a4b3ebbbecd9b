/*
 * Holds plain data classes made of auto-properties that carry rows and lookup items between the
 * data layer and the screens. Several item types have a GetName helper that returns the Arabic
 * name for language 0 and the English name otherwise. A static table lists numbered pairs of
 * Arabic and English labels. Apart from StoreItem's helpers and ComboItem's ToString, the types
 * hold no logic of their own.
 */
using System;

namespace Work_Hub.Models
{
    /// <summary>نتيجة فحص التحديثات.</summary>
    public class UpdateInfo
    {
        /// <summary>
        /// Every string property starts as "", so a freshly built UpdateInfo never returns null
        /// text. mandatory defaults to false.
        /// </summary>
        public string version { get; set; } = "";
        public string url { get; set; } = "";
        public string release_date { get; set; } = "";
        public string notes_ar { get; set; } = "";
        public string notes_en { get; set; } = "";
        /// <summary>
        /// This stays false unless a value is assigned.
        /// </summary>
        public bool mandatory { get; set; }
    }

    #region الكائنات المشتركة

    /// <summary>صلاحيات الأيقونات (per_medel)</summary>
    public class PerMedel
    {
        /// <summary>
        /// There are no initializers here, so Code, Md1 through Md25 and PcNm are null until set.
        /// Iding is a nullable int, so it can also stay null.
        /// </summary>
        public int Id { get; set; }
        public string Code { get; set; }
        public string Md1 { get; set; }
        public string Md2 { get; set; }
        public string Md3 { get; set; }
        public string Md4 { get; set; }
        public string Md5 { get; set; }
        public string Md6 { get; set; }
        public string Md7 { get; set; }
        public string Md8 { get; set; }
        public string Md9 { get; set; }
        public string Md10 { get; set; }
        public string Md11 { get; set; }
        public string Md12 { get; set; }
        public string Md13 { get; set; }
        public string Md14 { get; set; }
        public string Md15 { get; set; }
        public string Md16 { get; set; }
        public string Md17 { get; set; }
        public string Md18 { get; set; }
        public string Md19 { get; set; }
        public string Md20 { get; set; }
        public string Md21 { get; set; }
        public string Md22 { get; set; }
        public string Md23 { get; set; }
        public string Md24 { get; set; }
        public string Md25 { get; set; }
        /// <summary>
        /// The nullable type lets a missing value stay null instead of becoming 0.
        /// </summary>
        public int? Iding { get; set; }
        public string PcNm { get; set; }
    }

    /// <summary>المستخدمين (pass)</summary>
    public class Pass
    {
        public int Id { get; set; }
        /// <summary>
        /// Code is a short, so it only holds values from -32768 to 32767, unlike the int codes
        /// elsewhere in this file.
        /// </summary>
        public short Code { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Every string here, Kind1 through Kind10 included, has no default and starts as null.
        /// </summary>
        public string Gendr { get; set; }
        public string Photo { get; set; }
        public string Kind1 { get; set; }
        public string Kind2 { get; set; }
        public string Kind3 { get; set; }
        public string Kind4 { get; set; }
        public string Kind5 { get; set; }
        public string Kind6 { get; set; }
        public string Kind7 { get; set; }
        public string Kind8 { get; set; }
        public string Kind9 { get; set; }
        public string Kind10 { get; set; }
        public string Lev { get; set; }
        public string Emil { get; set; }
        public string EmilCC { get; set; }
        public string CardPass { get; set; }
        public int? Iding { get; set; }
        public string PcNm { get; set; }
    }

    /// <summary>أيقونات البرنامج (peric) - الهيدرز</summary>
    public class PerIcon
    {
        /// <summary>
        /// Unlike the item classes below, these strings have no "" default.
        /// </summary>
        public int Id { get; set; }
        public string Code { get; set; }
        public string PerName { get; set; }
        public string Sers { get; set; }
        public int? Iding { get; set; }
        public string PcNm { get; set; }
    }

    /// <summary>خيارات الصنف (stock_op)</summary>
    public class StockOption
    {
        /// <summary>
        /// Dates is a non-nullable DateTime, so it holds DateTime.MinValue until set.
        /// </summary>
        public int Id { get; set; }
        public int Code { get; set; }
        public DateTime Dates { get; set; }
        public int Code1 { get; set; }
        public int Code2 { get; set; }
        public int Code3 { get; set; }
        /// <summary>
        /// Op1 is an int, while Op2 through Op19 are bools that default to false.
        /// </summary>
        public int Op1 { get; set; }
        public bool Op2 { get; set; }
        public bool Op3 { get; set; }
        public bool Op4 { get; set; }
        public bool Op5 { get; set; }
        public bool Op6 { get; set; }
        public bool Op7 { get; set; }
        public bool Op8 { get; set; }
        public bool Op9 { get; set; }
        public bool Op10 { get; set; }
        public bool Op11 { get; set; }
        public bool Op12 { get; set; }
        public bool Op13 { get; set; }
        public bool Op14 { get; set; }
        public bool Op15 { get; set; }
        public bool Op16 { get; set; }
        public bool Op17 { get; set; }
        public bool Op18 { get; set; }
        public bool Op19 { get; set; }
        public int? Iding { get; set; }
        public string PcNm { get; set; }
    }

    /// <summary>عنصر بحث شامل (AutocompleteField)</summary>
    public class ComboItem
    {
        /// <summary>
        /// Code defaults to 0 and Name to "".
        /// </summary>
        public int Code { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// Controls that show an object through ToString display Name, so an item with no name
        /// shows as empty text.
        /// </summary>
        public override string ToString() => Name;
    }

    /// <summary>المخازن - الخاصية الافتراضية (Store)</summary>
    public class StoreItem
    {
        /// <summary>
        /// Id, Code and the five account codes are ints. The name fields start as "" but PcNm
        /// starts as null.
        /// </summary>
        public int Id { get; set; }
        public int Code { get; set; }
        public string ArabicName { get; set; } = "";
        public string EnglishName { get; set; } = "";
        public string Address { get; set; } = "";
        public int AccountCode { get; set; }
        public int AccountCode1 { get; set; }
        public int AccountCode2 { get; set; }
        public int AccountCode3 { get; set; }
        public int AccountCode4 { get; set; }
        public string AccountName { get; set; } = "";
        public string AccountName1 { get; set; } = "";
        public string AccountName2 { get; set; } = "";
        public string AccountName3 { get; set; } = "";
        public string AccountName4 { get; set; } = "";
        public int? Iding { get; set; }
        public string PcNm { get; set; }

        /// <summary>
        /// Only 0 selects Arabic, so 1, 2 or any other value returns EnglishName.
        /// </summary>
        public string GetName(int language) => language == 0 ? ArabicName : EnglishName;

        /// <summary>
        /// This falls back to EnglishName only when ArabicName is null or empty. A name made of
        /// spaces is still returned as it is, and if both names are empty the result is "".
        /// </summary>
        public string DisplayName => string.IsNullOrEmpty(ArabicName) ? EnglishName : ArabicName;

        /// <summary>
        /// The anonymous object has nine members. It leaves out Id, the five account names, Iding
        /// and PcNm.
        /// </summary>
        public object ToSyncData() => new { Code, ArabicName, EnglishName, Address, AccountCode, AccountCode1, AccountCode2, AccountCode3, AccountCode4 };
    }

    /// <summary>فيزا الصراف (AtmCard)</summary>
    public class AtmCardItem
    {
        /// <summary>
        /// The names and commission label start as "". Commission is a decimal that defaults to 0.
        /// </summary>
        public int Code { get; set; }
        public string ArabicName { get; set; } = "";
        public string EnglishName { get; set; } = "";
        /// <summary>
        /// BankCode and BankName are kept together, with the name held next to its code.
        /// </summary>
        public int BankCode { get; set; }
        public string BankName { get; set; } = "";
        public decimal Commission { get; set; }
        public int CommissionCode { get; set; }
        public string CommissionName { get; set; } = "";

        public string GetName(int language) => language == 0 ? ArabicName : EnglishName;
    }

    /// <summary>بيانات العملاء (Customers)</summary>
    public class CustomerItem
    {
        /// <summary>
        /// Each lookup code, such as region, sub-region, group and account, is paired with a name
        /// property further down, and all names start as "".
        /// </summary>
        public int Code { get; set; }
        public string ArabicName { get; set; } = "";
        public string EnglishName { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Mobile { get; set; } = "";
        public string Email { get; set; } = "";
        public string Address { get; set; } = "";
        /// <summary>
        /// CreditLimit is a decimal and CreditPeriod an int, so both default to 0.
        /// </summary>
        public decimal CreditLimit { get; set; }
        public int CreditPeriod { get; set; }
        public string FileNumber { get; set; } = "";
        public string Responsible { get; set; } = "";
        public decimal Commission { get; set; }
        public int RegionCode { get; set; }
        public string POBox { get; set; } = "";
        public int SubRegionCode { get; set; }
        public int GroupCode { get; set; }
        public int AreaNumber { get; set; }
        public int LinkType { get; set; }
        public int AccountCode { get; set; }
        public string RegionName { get; set; } = "";
        public string SubRegionName { get; set; } = "";
        public string GroupName { get; set; } = "";
        public string AccountName { get; set; } = "";

        /// <summary>
        /// This has the same rule as StoreItem.GetName: 0 gives Arabic and every other value gives
        /// English.
        /// </summary>
        public string GetName(int language) => language == 0 ? ArabicName : EnglishName;
    }

    /// <summary>قوائم مساعدة لـ property_customers</summary>
    public static class CustomerLinkTypes
    {
        /// <summary>
        /// The readonly field cannot be pointed at another array, but the array's elements can
        /// still be replaced. The thirty Ids run from 1 to 30 with no gaps, so an entry sits at
        /// index Id - 1. For example, Id 5 is at index 4.
        /// </summary>
        public static readonly (int Id, string Ar, string En)[] Types = new[]
        {
            (1, "طلبات", "Talabat"),
            (2, "كاريدج", "Carriage"),
            (3, "رفيق", "Rafeeq"),
            (4, "تراكو", "Trackoo"),
            (5, "سنونو", "Snoonu"),
            (6, "كريم", "Careem"),
            (7, "كرف", "Crave"),
            (8, "مستر دليفرى", "MrDelivery"),
            (9, "فوديك", "Foodeck"),
            (10, "تامين", "Insurance"),
            (11, "سداد", "Sadad"),
            (12, "سكيب كاش", "Skip Cash"),
            (13, "تحويل بنكى", "Bank Transfer"),
            (14, "طلبات كاش", "Talabat Cash"),
            (15, "كاريدج كاش", "Carriage Cash"),
            (16, "رفيق كاش", "Rafeeq Cash"),
            (17, "تراكو كاش", "Trackoo Cash"),
            (18, "سنونو كاش", "Snoonu Cash"),
            (19, "ديلفورر", "Deliveroo"),
            (20, "السوق البلدى", "Souq Al Baladi"),
            (21, "دريفو نقدى", "Drivu Cash"),
            (22, "دريفو كارت", "Drivu Card"),
            (23, "دريفو اون لاين", "Drivu Online"),
            (24, "دريفو لوترى", "Drivu Loyalty"),
            (25, "اكل الموظفين", "Staff Food"),
            (26, "باريز", "Barez"),
            (27, "بينز", "Beanz"),
            (28, "كلكس", "Clicks"),
            (29, "ويش بوكس", "Wish Box"),
            (30, "كيتا", "Keeta"),
        };
    }

    /// <summary>تحويل أرصدة أهل الحسابات (Monetary)</summary>
    public class MonetaryItem
    {
        /// <summary>
        /// All strings start as "", so a new item never has a null name or comment.
        /// </summary>
        public int Code { get; set; }
        public string ArabicName { get; set; } = "";
        public string EnglishName { get; set; } = "";
        public string Comment { get; set; } = "";
        public int AccountCode { get; set; }
        public string AccountName { get; set; } = "";
        /// <summary>
        /// Kind is a string that starts as "0", not a number.
        /// </summary>
        public string Kind { get; set; } = "0";

        /// <summary>
        /// Language 0 returns ArabicName and any other value returns EnglishName.
        /// </summary>
        public string GetName(int language) => language == 0 ? ArabicName : EnglishName;
    }

    /// <summary>وحدات قياس (MeasurementUnits)</summary>
    public class MeasurementItem
    {
        /// <summary>
        /// ConsistOf and SubConsistOf are decimals, so they can hold fractional amounts and default
        /// to 0.
        /// </summary>
        public int Code { get; set; }
        public string UnitName { get; set; } = "";
        public decimal ConsistOf { get; set; }
        public string SubUnit { get; set; } = "";
        public decimal SubConsistOf { get; set; }
        public string SubName { get; set; } = "";
    }
    #endregion
}
