/*
 * Holds the settings for the simple lookup-table pages: which table a page edits, its Arabic and
 * English title and subtitle, an icon and a header colour. Each static preset property builds a
 * new instance on every read, so a caller that changes one instance's properties does not change
 * what the next read of that preset returns. Pages choose the visible text through GetTitle and
 * GetSubtitle by passing the current language index.
 */
using System.Windows;

namespace Work_Hub.Tools;

/// <summary>
/// إعدادات صفحات التعريفات البسيطة
/// </summary>
public class SimplePageConfig
{
    /// <summary>
    /// Name of the database table that the page works on; the presets use names such as
    /// "Supplier_Service" and "Currency".
    /// </summary>
    public string TableName { get; set; } = "";
    public string TitleAr { get; set; } = "تعريفات";
    public string TitleEn { get; set; } = "Definitions";
    public string SubtitleAr { get; set; } = "";
    public string SubtitleEn { get; set; } = "";
    /// <summary>
    /// Emoji drawn in the page header next to the title.
    /// </summary>
    public string Icon { get; set; } = "📋";
    /// <summary>
    /// Header colour as a "#RRGGBB" hex string; presets that do not set it keep this value.
    /// </summary>
    public string HeaderColor { get; set; } = "#3B82F6";

    /// <summary>
    /// Language index 0 selects the Arabic title and any other value selects English, so 1 gives
    /// "Definitions" for a default instance and an out-of-range value such as 5 also gives English.
    /// </summary>
    public string GetTitle(int language) => language == 0 ? TitleAr : TitleEn;
    /// <summary>
    /// Uses the same rule as GetTitle: index 0 gives SubtitleAr and every other index gives
    /// SubtitleEn.
    /// </summary>
    public string GetSubtitle(int language) => language == 0 ? SubtitleAr : SubtitleEn;

    // خدمات المورد
    public static SimplePageConfig SupplierService => new()
    {
        TableName = "Supplier_Service",
        TitleAr = "خدمات المورد",
        TitleEn = "Supplier Services",
        SubtitleAr = "إدارة خدمات الموردين",
        SubtitleEn = "Manage supplier services",
        Icon = "🛠️",
        HeaderColor = "#8B5CF6"
    };

    // أنواع الموظفين
    public static SimplePageConfig EmployeeType => new()
    {
        TableName = "Employee_Type",
        TitleAr = "أنواع الموظفين",
        TitleEn = "Employee Types",
        SubtitleAr = "إدارة أنواع الموظفين",
        SubtitleEn = "Manage employee types",
        Icon = "👥",
        HeaderColor = "#0EA5E9"
    };

    // المسميات الوظيفية
    public static SimplePageConfig JobTitle => new()
    {
        TableName = "Job_Title",
        TitleAr = "المسميات الوظيفية",
        TitleEn = "Job Titles",
        SubtitleAr = "إدارة المسميات الوظيفية",
        SubtitleEn = "Manage job titles",
        Icon = "💼",
        HeaderColor = "#F59E0B"
    };

    // طرق الدفع
    public static SimplePageConfig PaymentMethod => new()
    {
        TableName = "Payment_Method",
        TitleAr = "طرق الدفع",
        TitleEn = "Payment Methods",
        SubtitleAr = "إدارة طرق الدفع",
        SubtitleEn = "Manage payment methods",
        Icon = "💳",
        HeaderColor = "#10B981"
    };

    // الجنسيات
    public static SimplePageConfig Nationality => new()
    {
        TableName = "Nationality",
        TitleAr = "الجنسيات",
        TitleEn = "Nationalities",
        SubtitleAr = "إدارة الجنسيات",
        SubtitleEn = "Manage nationalities",
        Icon = "🌍",
        HeaderColor = "#EF4444"
    };

    // العملات
    public static SimplePageConfig Currency => new()
    {
        TableName = "Currency",
        TitleAr = "العملات",
        TitleEn = "Currencies",
        SubtitleAr = "إدارة العملات",
        SubtitleEn = "Manage currencies",
        Icon = "💰",
        HeaderColor = "#22C55E"
    };

    // الوحدات
    public static SimplePageConfig Unit => new()
    {
        TableName = "Unit",
        TitleAr = "الوحدات",
        TitleEn = "Units",
        SubtitleAr = "إدارة وحدات القياس",
        SubtitleEn = "Manage measurement units",
        Icon = "📐",
        HeaderColor = "#6366F1"
    };

    // الفروع
    public static SimplePageConfig Branch => new()
    {
        TableName = "Branch",
        TitleAr = "الفروع",
        TitleEn = "Branches",
        SubtitleAr = "إدارة فروع الشركة",
        SubtitleEn = "Manage company branches",
        Icon = "🏢",
        HeaderColor = "#EC4899"
    };

    // الدول
    public static SimplePageConfig Country => new()
    {
        TableName = "Country",
        TitleAr = "الدول",
        TitleEn = "Countries",
        SubtitleAr = "إدارة الدول",
        SubtitleEn = "Manage countries",
        Icon = "🌐",
        HeaderColor = "#14B8A6"
    };

    // الأقسام
    public static SimplePageConfig Department => new()
    {
        TableName = "Department",
        TitleAr = "الأقسام",
        TitleEn = "Departments",
        SubtitleAr = "إدارة أقسام الشركة",
        SubtitleEn = "Manage company departments",
        Icon = "🏛️",
        HeaderColor = "#7C3AED"
    };
}
