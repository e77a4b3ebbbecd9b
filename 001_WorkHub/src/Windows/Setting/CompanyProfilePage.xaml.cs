/*
 * Builds the company profile and subscription page. It reads the company's local record, then asks
 * the subscription server for the plan, term, device count, per-company prices, discount and
 * add-on state, and draws plan tiers and add-on cards as WPF elements built in code. The
 * constructor reads the local row first because the three background loads it starts all use
 * _companyCode. Shared fields such as the currency, current plan, annual-month count and add-on
 * catalogue feed BuildPricingRows, which always ends by calling BuildAddonRows, so any change to
 * them is shown by rebuilding both lists. Purchases open separate payment windows, and a confirmed
 * dialog triggers a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Models;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Windows.Setting
{
    public partial class CompanyProfilePage : UserControl, IThemeable
    {
        #region الخطط والباقات كما هى من العقد

        /// <summary>
        /// Plan names in ascending order, where a plan's position is its rank: index 0 is the free
        /// plan, and BuildAddonRows treats rank 1 as the lowest plan that may buy add-ons. Entries
        /// are lower case and every lookup lower-cases the stored plan first. A name not in the
        /// list gets -1.
        /// </summary>
        private static readonly string[] PlanOrder =
            { "free","starter","basic","business","professional","enterprise","corporate" };

        /// <summary>
        /// Plan table read by position: Arabic label, English label, monthly price in QAR and plan
        /// name, in the same order as PlanOrder. The array is static and LoadPricingFromServerAsync
        /// overwrites price entries in place, so every instance of the page in the process sees the
        /// last values written. A price of 0 makes BuildPricingRows treat the row as free.
        /// </summary>
        private static readonly (string, string, int, string)[] _tiers =
        {
            ("حتى 4 موظفين • 100 ميجا تخزين",     "Up to 4 employees • 100 MB storage",     0,    "Free"),
            ("حتى 15 موظف • 500 ميجا تخزين",      "Up to 15 employees • 500 MB storage",    99,   "Starter"),
            ("حتى 35 موظف • 2 جيجا تخزين",        "Up to 35 employees • 2 GB storage",      179,  "Basic"),
            ("حتى 75 موظف • 10 جيجا تخزين",       "Up to 75 employees • 10 GB storage",     349,  "Business"),
            ("حتى 199 موظف • 20 جيجا تخزين",      "Up to 199 employees • 20 GB storage",    789,  "Professional"),
            ("حتى 499 موظف • 50 جيجا تخزين",      "Up to 499 employees • 50 GB storage",    1299, "Enterprise"),
            ("حتى 1000 موظف • 100 جيجا تخزين",    "Up to 1000 employees • 100 GB storage",  2599, "Corporate")
        };

        // رمز الدولة → (العملة، الرمز، سعر التحويل من الريال القطرى، العلم)
        private static readonly Dictionary<string, (string, string, double, string)> _gulfCurrencies = new()
        {
            { "QA", ("QAR", "ر.ق", 1.0,   "🇶🇦") },
            { "AE", ("AED", "د.إ", 1.001, "🇦🇪") },
            { "SA", ("SAR", "ر.س", 1.0,   "🇸🇦") },
            { "KW", ("KWD", "د.ك", 0.083, "🇰🇼") },
            { "BH", ("BHD", "د.ب", 0.103, "🇧🇭") },
            { "OM", ("OMR", "ر.ع", 0.1,   "🇴🇲") },
            { "EG", ("EGP", "ج.م", 13.0,  "🇪🇬") }
        };

        // 🆕 كتالوج الوحدات: ملء الافتراضيات ثم تكملة من السيرفر (addon_catalog).
        private static List<AddonTier> DefaultAddonCatalog()
        {
            // The four Sales & Distribution tiers come first and FutureAddons is appended. This
            // list is the fallback the page keeps when addon_catalog cannot be read. The fourth
            // tier has PriceQar 0, which BuildAddonTierRow treats as priced by agreement, so it
            // gets a contact button instead of a payment flow.
            return new List<AddonTier>
            {
                new AddonTier { Key = "sales_dist", TierNo = 1,
                    NameAr = "المبيعات والتوزيع", NameEn = "Sales & Distribution",
                    DescAr = "أوردرات مندوب الدعاية من الجوال، وتنفيذ مندوب التوزيع وتحصيله ومرتجعاته، ومديونية كل عميل، ولوحات لمديري المناطق والإدارة.",
                    DescEn = "Promo reps place orders on mobile; delivery reps record delivery, collections and returns; live client balances and dashboards for area managers and management.",
                    TierAr = "حتى 10 مناديب", TierEn = "Up to 10 reps", MaxUsers = 10,  PriceQar=199, SetupQar=1500, MinPlan = "Starter" },
                new AddonTier { Key = "sales_dist", TierNo = 2,
                    NameAr = "المبيعات والتوزيع", NameEn = "Sales & Distribution",
                    DescAr = "أوردرات مندوب الدعاية من الجوال، وتنفيذ مندوب التوزيع وتحصيله ومرتجعاته، ومديونية كل عميل، ولوحات لمديري المناطق والإدارة.",
                    DescEn = "Promo reps place orders on mobile; delivery reps record delivery, collections and returns; live client balances and dashboards for area managers and management.",
                    TierAr = "من 11 إلى 30 مندوباً", TierEn = "11 to 30 reps", MaxUsers = 30,  PriceQar=449, SetupQar=1500, MinPlan = "Starter" },
                new AddonTier { Key = "sales_dist", TierNo = 3,
                    NameAr = "المبيعات والتوزيع", NameEn = "Sales & Distribution",
                    DescAr = "أوردرات مندوب الدعاية من الجوال، وتنفيذ مندوب التوزيع وتحصيله ومرتجعاته، ومديونية كل عميل، ولوحات لمديري المناطق والإدارة.",
                    DescEn = "Promo reps place orders on mobile; delivery reps record delivery, collections and returns; live client balances and dashboards for area managers and management.",
                    TierAr = "من 31 إلى 75 مندوباً", TierEn = "31 to 75 reps", MaxUsers = 75, PriceQar=799, SetupQar=1500, MinPlan = "Starter" },
                new AddonTier { Key = "sales_dist", TierNo = 4,
                    NameAr = "المبيعات والتوزيع", NameEn = "Sales & Distribution",
                    DescAr = "أوردرات مندوب الدعاية من الجوال، وتنفيذ مندوب التوزيع وتحصيله ومرتجعاته، ومديونية كل عميل، ولوحات لمديري المناطق والإدارة.",
                    DescEn = "Promo reps place orders on mobile; delivery reps record delivery, collections and returns; live client balances and dashboards for area managers and management.",
                    TierAr = "أكثر من 75 مندوباً", TierEn = "More than 75 reps", MaxUsers = 0,  PriceQar=0,   SetupQar=1500, MinPlan = "Starter" },
            }.Concat(FutureAddons()).ToList();
        }

        // الوحدات الإضافية الأخرى بشرائحها
        private static IEnumerable<AddonTier> FutureAddons()
        {
            // Local factories keep each module's shared name, description, zero setup fee and
            // Starter minimum in one place. Each call then supplies only the tier number, the two
            // tier labels, the count limit and the monthly QAR price.
            AddonTier Fl(int no, string ar, string en, int max, int price)
                => new AddonTier { Key = "fleet", TierNo = no,
                    NameAr = "إدارة الأسطول والنقل", NameEn = "Fleet & Logistics",
                    DescAr = "سجل المركبات ومستنداتها، وتعيين السائقين من الموظفين، والوقود، والصيانة الدورية، والحوادث والمخالفات مع خصمها من الراتب بعد اعتماد الموارد البشرية، ونقل العمال حسب المشروع، والفحص اليومى من الجوال.",
                    DescEn = "Vehicle register and documents, drivers assigned from employees, fuel, scheduled maintenance, accidents and fines deducted from salary after HR approval, worker transport by project, and daily mobile inspections.",
                    TierAr = ar, TierEn = en, MaxUsers = max, PriceQar = price, SetupQar = 0, MinPlan = "Starter" };
            // Same pattern for the IT assets module; only the key and texts differ from the fleet
            // factory.
            AddonTier It(int no, string ar, string en, int max, int price)
                => new AddonTier { Key = "it_assets", TierNo = no,
                    NameAr = "أصول تقنية المعلومات والصلاحيات", NameEn = "IT Assets & Access",
                    DescAr = "سجل الأجهزة بأرقامها التسلسلية والرخص، وتسليمها للموظفين واستلامها، ومنح صلاحيات الأنظمة، وسحب الأجهزة والصلاحيات تلقائياً عند انتهاء الخدمة.",
                    DescEn = "Device register with serial numbers and licences, hand-over to and return from employees, system access grants, and automatic recovery of devices and access when service ends.",
                    TierAr = ar, TierEn = en, MaxUsers = max, PriceQar = price, SetupQar = 0, MinPlan = "Starter" };
            // Same pattern for the accommodation module, whose tiers are counted in beds.
            AddonTier Cp(int no, string ar, string en, int max, int price)
                => new AddonTier { Key = "camp", TierNo = no,
                    NameAr = "إدارة السكن والكامبات", NameEn = "Camp & Accommodation",
                    DescAr = "مواقع السكن وغرفها وأسرّتها، وإسكان الموظفين ونقلهم وإخلاؤهم، والصيانة والتفتيش والشكاوى، ونسب الإشغال، وإخلاء من انتهت خدمته.",
                    DescEn = "Accommodation sites, rooms and beds, housing, moving and vacating employees, maintenance, inspections and complaints, occupancy, and vacating employees whose service ended.",
                    TierAr = ar, TierEn = en, MaxUsers = max, PriceQar = price, SetupQar = 0, MinPlan = "Starter" };
            // Tier numbers restart at 1 for every key, and BuildAddonRows groups by key and sorts
            // by TierNo, so the order of this array does not decide the display order inside a
            // module. Tiers with price 0, such as fleet tier 5, camp tier 4 and AI tier 6, go down
            // the contact-us path. Fleet tier 5 states its per-vehicle formula only in its labels.
            return new[]
            {
                Fl(1,"حتى 25 مركبة","Up to 25 vehicles",25,750), Fl(2,"من 26 إلى 75 مركبة","26 to 75 vehicles",75,1250),
                Fl(3,"من 76 إلى 150 مركبة","76 to 150 vehicles",150,1750), Fl(4,"من 151 إلى 300 مركبة","151 to 300 vehicles",300,2500),
                new AddonTier{Key="fleet",TierNo=5,NameAr="إدارة الأسطول والنقل",NameEn="Fleet & Logistics",
                    DescAr="سجل المركبات ومستنداتها، وتعيين السائقين من الموظفين، والوقود، والصيانة الدورية، والحوادث والمخالفات مع خصمها من الراتب بعد اعتماد الموارد البشرية، ونقل العمال حسب المشروع، والفحص اليومى من الجوال.",
                    DescEn="Vehicle register and documents, drivers assigned from employees, fuel, scheduled maintenance, accidents and fines deducted from salary after HR approval, worker transport by project, and daily mobile inspections.",
                    TierAr="أكثر من 300 مركبة — 2,500 ريال + 8 ريال لكل مركبة إضافية", TierEn="More than 300 vehicles — QAR 2,500 + QAR 8 per extra vehicle",
                    MaxUsers=0,PriceQar=0,SetupQar=0,MinPlan="Starter"},
                It(1,"حتى 150 أصلاً","Up to 150 assets",150,300), It(2,"من 151 إلى 500 أصل","151 to 500 assets",500,500),
                It(3,"من 501 إلى 1,500 أصل","501 to 1,500 assets",1500,800),
                It(4,"أكثر من 1,500 أصل","More than 1,500 assets",0,1200),
                Cp(1,"حتى 200 سرير","Up to 200 beds",200,300), Cp(2,"من 201 إلى 1,000 سرير","201 to 1,000 beds",1000,600),
                Cp(3,"من 1,001 إلى 3,000 سرير","1,001 to 3,000 beds",3000,1000),
                Cp(4,"أكثر من 3,000 سرير","More than 3,000 beds",0,0),
                Ai(1,"مستخدم واحد","1 user",1),
                Ai(2,"مستخدمان","2 users",2),
                Ai(3,"3 مستخدمين","3 users",3),
                Ai(4,"5 مستخدمين","5 users",5),
                Ai(5,"10 مستخدمين","10 users",10),
                new AddonTier{Key="ai",TierNo=6,NameAr="الذكاء الاصطناعى",NameEn="AI",
                    DescAr=AiDescAr,DescEn=AiDescEn,
                    TierAr="أكثر من 10 مستخدمين — باتفاق",TierEn="More than 10 users — by agreement",
                    MaxUsers=0,PriceQar=0,SetupQar=0,MinPlan="Starter"},
                new AddonTier{Key="ixverention_hub",TierNo=1,NameAr="مركز التكامل",NameEn="Ixverention Hub",
                    DescAr="مفاتيح API لقراءة بيانات الموظفين والحضور والإجازات والرواتب والمشاريع بصلاحيات محددة، وإشعارات Webhook موقّعة فور تغيّر البيانات، وسجل الإرسال ودليل الربط للمطوّرين.",
                    DescEn="API keys to read employee, attendance, leave, payroll and project data with specific scopes, signed webhooks as soon as data changes, a delivery log and a developer guide.",
                    TierAr="اشتراك شهرى",TierEn="Monthly subscription",
                    MaxUsers=0,PriceQar=750,SetupQar=0,MinPlan="Starter"}
            };
        }

        /// <summary>
        /// Shared by every AI tier, both those built by Ai and the open-ended tier 6 written
        /// inline, so the description is edited in one place.
        /// </summary>
        private const string AiDescAr= "مساعد ذكى يجيب عن أسئلة الإدارة عن الموظفين والحضور والإجازات والرواتب والمشاريع، "
                  + "وذكاء المشاريع: خطة العمالة المقترحة، وتوقّع التكلفة والعائد، وتحليل المشروع. "
                  + "الاشتراك بعدد المستخدمين، والدفع سنوى.";
        private const string AiDescEn= "An AI assistant that answers management questions about employees, attendance, leave, "
                  + "payroll and projects, plus project intelligence: suggested manpower plan, cost and return forecast, "
                  + "and project analysis. Priced per user, billed annually.";
        /// <summary>
        /// AI tiers are priced per seat: PriceQar is the user count times 1,200 QAR. So tier 4 with
        /// 5 users costs 6,000 QAR a month, and tier 5 with 10 users costs 12,000.
        /// </summary>
        private static AddonTier Ai(int no, string ar, string en, int users) => new AddonTier
        {
            Key = "ai", TierNo = no,
            NameAr = "الذكاء الاصطناعى", NameEn = "AI",
            DescAr = AiDescAr,
            DescEn = AiDescEn,
            TierAr = ar, TierEn = en, MaxUsers = users, PriceQar = users * 1200, SetupQar = 0,
            MinPlan = "Starter"
        };

        /// <summary>
        /// For a module key, returns the footnote shown under its card and the message shown when a
        /// priced-by-agreement tier is pressed, each in Arabic and English. Any key not listed
        /// here, including sales_dist, falls to the default branch. A new module added to the
        /// server catalogue therefore shows the reps wording until a case is added.
        /// </summary>
        private static (string noteAr, string noteEn, string quoteAr, string quoteEn) AddonUnit(string key)
        {
            switch (key)
            {
                case "fleet":
                    return ("🚚 الشريحة تُحسب بعدد المركبات المسجّلة — بأعلى عدد خلال السنة، وتُراجَع عند التجديد",
                            "🚚 The tier counts registered vehicles — the highest count in the year, reviewed at renewal",
                            "لأكثر من 300 مركبة: 2,500 ريال شهرياً + 8 ريال لكل مركبة إضافية.\nتواصل مع فابريكام لابس وسيُفعَّل الاشتراك من السيرفر مباشرة.",
                            "For more than 300 vehicles: QAR 2,500 a month + QAR 8 per extra vehicle.\nContact Fabrikam Labs and the add-on will be activated from the server.");
                case "it_assets":
                    return ("💻 الشريحة تُحسب بعدد الأصول المسجّلة (أجهزة ورخص) — بأعلى عدد خلال السنة، وتُراجَع عند التجديد",
                            "💻 The tier counts registered assets (devices and licences) — the highest count in the year, reviewed at renewal",
                            "تواصل مع فابريكام لابس وسيُفعَّل الاشتراك من السيرفر مباشرة.",
                            "Contact Fabrikam Labs and the add-on will be activated from the server.");
                case "ai":
                    return ("🤖 الشريحة تُحسب بعدد المستخدمين الذين يُمنحون مقعداً — 1,200 ريال للمستخدم شهرياً، والدفع سنوى. تُمنح المقاعد من «الذكاء الاصطناعى» ← «مستخدمو الذكاء الاصطناعى»",
                            "🤖 The tier counts users given a seat — QAR 1,200 per user per month, billed annually. Seats are assigned from «AI» ← «AI users»",
                            "لأكثر من 10 مستخدمين يُحدَّد السعر باتفاق خاص.\nتواصل مع فابريكام لابس وسيُفعَّل الاشتراك من السيرفر مباشرة.",
                            "For more than 10 users pricing is agreed individually.\nContact Fabrikam Labs and the add-on will be activated from the server.");
                case "ixverention_hub":
                    return ("🔌 سعر ثابت شهرياً بلا حد لعدد المفاتيح أو الاشتراكات — ربط أنظمة ERP المخصّص يُسعَّر لكل مشروع",
                            "🔌 A flat monthly price with no limit on keys or webhooks — custom ERP connectors are quoted per project",
                            "تواصل مع فابريكام لابس وسيُفعَّل الاشتراك من السيرفر مباشرة.",
                            "Contact Fabrikam Labs and the add-on will be activated from the server.");
                case "camp":
                    return ("🛏 الشريحة تُحسب بعدد الأسرّة فى الغرف غير المغلقة — بأعلى عدد خلال السنة، وتُراجَع عند التجديد",
                            "🛏 The tier counts beds in open rooms — the highest count in the year, reviewed at renewal",
                            "لأكثر من 3,000 سرير يُحدَّد السعر باتفاق خاص.\nتواصل مع فابريكام لابس وسيُفعَّل الاشتراك من السيرفر مباشرة.",
                            "For more than 3,000 beds pricing is agreed individually.\nContact Fabrikam Labs and the add-on will be activated from the server.");
                default:
                    return ("👥 المديرون والمشرفون مجاناً — الشريحة تُحسب بعدد المناديب فقط",
                            "👥 Managers and supervisors are free — the tier counts reps only",
                            "لأكثر من 75 مندوباً يُحدَّد السعر باتفاق خاص.\nتواصل مع فابريكام لابس وسيُفعَّل الاشتراك من السيرفر مباشرة.",
                            "For more than 75 reps pricing is agreed individually.\nContact Fabrikam Labs and the add-on will be activated from the server.");
            }
        }

        /// <summary>
        /// Starts with the built-in catalogue so cards can be drawn before the server answers.
        /// LoadAddonsAsync replaces the whole list only when the server returns at least one active
        /// row.
        /// </summary>
        private List<AddonTier> _addonCatalog = DefaultAddonCatalog();
        /// <summary>
        /// The company's own add-on records, keyed by addon_key. The comparer makes lookups by
        /// catalogue key ignore case. An empty dictionary means the company has no record for any
        /// module.
        /// </summary>
        private Dictionary<string, CompanyAddon> _companyAddons = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set after a successful catalogue load. It is cleared when the company's records cannot
        /// be read or any step of the load throws. While it is false, trial and paid buttons are
        /// disabled and each card carries the server-unreachable warning, though contact-us tiers
        /// of released modules stay clickable.
        /// </summary>
        private bool _addonsFromServer;

        /// <summary>
        /// One priced tier of one add-on module, built either from the defaults above or from an
        /// addon_catalog row. Key groups tiers into a module card. TierNo orders them and is the
        /// value compared with CompanyAddon.TierNo. PriceQar and SetupQar are amounts in QAR that
        /// FormatPrice converts only for display.
        /// </summary>
        internal sealed class AddonTier
        {
            public int TierNo;
            /// <summary>
            /// Count limit for the tier, such as reps, vehicles, assets, beds or seats depending on
            /// the module; the open-ended tiers carry 0.
            /// </summary>
            public int MaxUsers;
            /// <summary>
            /// Monthly price in QAR. Zero or below makes BuildAddonTierRow show a custom-quote
            /// label and a contact button.
            /// </summary>
            public int PriceQar;
            /// <summary>
            /// One-time fee. BuildAddonRows takes the largest value across a module's tiers and
            /// notes it once, until the company's record has SetupPaid set.
            /// </summary>
            public int SetupQar;
            public string Key = "";
            public string NameAr = "";
            public string NameEn = "";
            public string DescAr = "";
            public string DescEn = "";
            public string TierAr = "";
            public string TierEn = "";
            /// <summary>
            /// Lowest plan allowed to buy the module, compared by rank in PlanOrder after
            /// lower-casing. BuildAddonRows reads it from the module's first tier only.
            /// </summary>
            public string MinPlan = "Starter";
        }

        // حالة اشتراك الشركة فى وحدة — status: Trial (تجربة مجانية - مرة واحدة) | Active (مدفوعة)
        internal sealed class CompanyAddon
        {
            /// <summary>
            /// Tier the company holds, compared with AddonTier.TierNo to mark the company's own
            /// row. A missing tier_no arrives as 0, which matches no catalogue tier.
            /// </summary>
            public int TierNo;
            public string Status = "";
            public DateTime? End;
            public string Period = "";
            public bool SetupPaid;
            public bool IsTrial => Status == "Trial";
            /// <summary>
            /// Live through the whole end date, so an End equal to today still counts. A record
            /// whose end date did not parse is never live. Trial and paid records share this test.
            /// </summary>
            public bool IsLive => (Status == "Active" || Status == "Trial") && End.HasValue && End.Value.Date >= DateTime.Today;
            /// <summary>
            /// Paid and live. Trials are excluded, so a running trial neither shows Renew nor
            /// passes its end date to the payment window.
            /// </summary>
            public bool IsPaidLive => Status == "Active" && IsLive;
        }

        /// <summary>
        /// 0 selects Arabic with right-to-left layout; any other value is treated as English
        /// throughout the page.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Company code from the local company_info row. 0 means no usable code; the subscription
        /// load, the trial button and the add-on payment buttons all check for it before contacting
        /// the server.
        /// </summary>
        private int _companyCode;
        /// <summary>
        /// Set when the server row holds a discount code not yet marked as used. While it is set,
        /// the prices in _tiers are already reduced by 5%.
        /// </summary>
        private bool _hasDiscount;
        /// <summary>
        /// Plan name as text, compared case-insensitively with tier names and PlanOrder. It is set
        /// first from the local row and then replaced by the server's value.
        /// </summary>
        private string _currentPlan = "Free";
        private string _currencyCode = "QAR";
        private string _currencySymbol = "ر.ق";
        /// <summary>
        /// Multiplier from QAR to the displayed currency. Prices are stored in QAR and multiplied
        /// only when formatted, so switching currency leaves the stored prices unchanged.
        /// </summary>
        private double _currencyRate = 1.0;
        private string _discountCode = "";
        // الاشتراك السنوى: كم شهراً تُدفع عن السعر الشهرى×12 (الافتراضى 11).
        // يُقرأ من جدول subscriptions_company؛ بدونه تبقى الأسعار كما هى.
        private int _annualMonths = 11;
        /// <summary>
        /// Database, user, password and host that are passed to the legacy HTTP paths in
        /// ExecuteSqlAsync and QueryDataAsync. _pgServer is also the host given to WhisperClient.
        /// </summary>
        private string _pgDatabase = "Work_Hub";
        private string _pgUser = "DB_USER";
        private string _pgPass = "DB_PASSWORD";
        private string _pgServer = "sync.server.example";

        /// <summary>
        /// Per-user registry location for the cached country detection. The code and its timestamp
        /// are stored side by side so the cache can expire.
        /// </summary>
        private const string RegKey = "SOFTWARE\\WorkHub";
        private const string RegCountryValue = "DetectedCountry";
        private const string RegCountryDate = "DetectedCountryDate";
        /// <summary>
        /// Large-workforce pricing starts at 1,001 employees, one above the 1,000 of the largest
        /// fixed plan. The per-employee price below is in QAR per month.
        /// </summary>
        private const int LargeMinEmployees = 1001;
        private const int LargePerEmployeeQar = 2;
        /// <summary>
        /// Registry path under the current user where the public company code from the server is
        /// cached; SavedPublicCode and CachePublicCode read and write it.
        /// </summary>
        private const string PubCodeRegPath = "Software\\Fabrikam Labs\\Work_Hub_HR.13\\setting";

        #endregion

        /// <summary>
        /// Setup order matters. Language and theme are applied first so the rows built later get
        /// the right texts and colours. LoadCompanyData runs synchronously before the three
        /// background loads, because each of those reads _companyCode.
        /// </summary>
        public CompanyProfilePage()
        {
            InitializeComponent();
            // 🆕 بوابة الصفحة
            if (!Services.PermissionGate.RequireAccess(this, "settings", true))
                return;
            // When access is denied, the constructor stops before this line and nothing is loaded.
            // Otherwise button permissions are applied each time the control raises Loaded, which
            // WPF can do more than once if the page is re-attached.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "settings");


            // Reads the app-wide language and theme once. Later theme changes reach the page
            // through the public ApplyTheme.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadCompanyData();
            // Fire-and-forget: detection, pricing and add-on loading run concurrently, and each
            // redraws rows when it finishes. The lists can be rebuilt several times, and each
            // redraw uses whatever the fields hold at that moment.
            _ = DetectCountryByIpAsync();
            _ = LoadPricingFromServerAsync();
            _ = LoadAddonsAsync(); // 🆕 كتالوج الوحدات وحالة اشتراكات هذه الشركة
        }

        // 🆕 تحميل الكتالوج من addon_catalog (يبقى الافتراضى إن تعذّر) وحالة هذه الشركة
        private async Task LoadAddonsAsync()
        {
            // 1) الكتالوج من السيرفر، وعند تعذّر القراءة تبقى الافتراضيات
            try
            {
                // Result columns are numbered from 1, so f1 is addon_key and f12 is min_plan.
                // COALESCE turns missing values into empty text or 0 before they reach G and I.
                // Ordering by key, sort_order and tier_no decides which tier comes first in each
                // group for the name inheritance below. The last argument is the column count, 12.
                var cat = await MasterDb.QueryAsync(
                    "SELECT addon_key, tier_no, COALESCE(name_ar,''), COALESCE(name_en,''), COALESCE(desc_ar,''), COALESCE(desc_en,''),\r\n" +
                    "                             COALESCE(tier_label_ar,''), COALESCE(tier_label_en,''), COALESCE(max_users,0), COALESCE(price_qar,0),\r\n" +
                    "                             COALESCE(setup_fee_qar,0), COALESCE(min_plan,'Starter')\r\n" +
                    "                      FROM addon_catalog WHERE is_active = TRUE ORDER BY addon_key, sort_order, tier_no", 12);
                bool catOk = cat.Item1;
                var catRows = cat.Item2;
                // An empty result keeps the defaults and leaves _addonsFromServer as it was, so
                // cards still draw when the table has no active rows.
                if (catOk && catRows != null && catRows.Count > 0)
                {
                    // Keys are trimmed and lower-cased so they match the lower-case keys used by
                    // AddonUnit and the defaults. An empty min_plan falls back to Starter.
                    var list = new List<AddonTier>();
                    foreach (var r in catRows)
                    {
                        list.Add(new AddonTier
                        {
                            Key     = G(r, 1).Trim().ToLowerInvariant(),
                            TierNo  = I(r, 2),
                            NameAr  = G(r, 3), NameEn = G(r, 4), DescAr = G(r, 5), DescEn = G(r, 6),
                            TierAr  = G(r, 7), TierEn = G(r, 8),
                            MaxUsers= I(r, 9), PriceQar = I(r, 10), SetupQar = I(r, 11),
                            MinPlan = G(r, 12) == "" ? "Starter" : G(r, 12)
                        });
                    }
                    // شريحة بلا اسم أو وصف تَرِثهما من أول شريحة فى المجموعة
                    foreach (var grp in list.GroupBy(t => t.Key))
                    {
                        // The first tier in query order is the source. Later tiers in the group
                        // with blank names or descriptions copy from it, so the server needs texts
                        // on one row per module. A blank first tier leaves the others blank too.
                        var src = grp.First();
                        foreach (var t in grp)
                        {
                            if (t.NameAr == "") t.NameAr = src.NameAr;
                            if (t.NameEn == "") t.NameEn = src.NameEn;
                            if (t.DescAr == "") t.DescAr = src.DescAr;
                            if (t.DescEn == "") t.DescEn = src.DescEn;
                        }
                    }
                    // The catalogue is swapped as a whole only after the loop, so BuildAddonRows
                    // never sees a half-filled list.
                    _addonCatalog   = list;
                    _addonsFromServer = true;
                }

                // اشتراكات هذه الشركة بوحداتها
                if (_companyCode > 0)
                {
                    // Reads every add-on record for this company. f4 is the end date formatted as
                    // yyyy-MM-dd so it parses with the invariant culture below. f5 turns the
                    // boolean setup_paid into '1' or '0'.
                    var sub = await MasterDb.QueryAsync(
                        $"SELECT addon_key, COALESCE(tier_no,0), COALESCE(status,''), COALESCE(TO_CHAR(end_date,'YYYY-MM-DD'),''),\r\n" +
                        $"                                  CASE WHEN setup_paid THEN '1' ELSE '0' END, COALESCE(period,'')\r\n" +
                        $"                           FROM company_addons WHERE company_code = {_companyCode}", 6);
                    bool subOk = sub.Item1;
                    var subRows = sub.Item2;
                    // An empty result counts as success and leaves the company with an empty
                    // dictionary. Only a failed query marks the server data as unavailable.
                    if (subOk && subRows != null)
                    {
                        var d = new Dictionary<string, CompanyAddon>(StringComparer.OrdinalIgnoreCase);
                        foreach (var r in subRows)
                        {
                            // There is one record per key, so if the table holds two rows for the
                            // same key, the later row replaces the earlier one. An end date that
                            // fails to parse becomes null, which makes the record not live.
                            d[G(r, 1).Trim()] = new CompanyAddon
                            { TierNo = I(r, 2), Status = G(r, 3),
                              End = DateTime.TryParseExact(G(r, 4), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                                       System.Globalization.DateTimeStyles.None, out var ed) ? ed : null,
                              SetupPaid = G(r, 5) == "1", Period = G(r, 6) };
                        }
                        _companyAddons = d;
                    }
                    else
                    {
                        _addonsFromServer = false; // لا حالة — تظهر الأسعار الافتراضية والدفع معطّل
                    }
                }
            }
            catch
            {
                // An exception in either query keeps the catalogue as it stands at that point but
                // disables buying. The cards are still rebuilt after this.
                _addonsFromServer = false;
            }

            // 2) بناء الصفوف دائماً — بالكتالوج الافتراضى أو الوارد من السيرفر
            Dispatcher.Invoke(BuildAddonRows);
        }

        // قراءة حقل من صف النتيجة (fN) بأمان
        private static string G(Dictionary<string, string> r, int i) =>
            r.TryGetValue($"f{i}", out var v) ? (v ?? "") : "";
        /// <summary>
        /// Parses as decimal with the invariant culture and truncates, so '12.9' gives 12, while ''
        /// or 'abc' gives 0. This also accepts numbers that the server returns with a decimal part.
        /// </summary>
        private static int I(Dictionary<string, string> r, int i) =>
            decimal.TryParse(G(r, i), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d) ? (int)d : 0;

        /// <summary>
        /// Draws one card per add-on key in _addonCatalog. Each card combines the catalogue tiers
        /// with the company's record, any access granted through AddonGate, and the plan check. It
        /// runs at the end of every BuildPricingRows and after LoadAddonsAsync, so it clears the
        /// panel and rebuilds from the fields each time.
        /// </summary>
        private void BuildAddonRows()
        {
            // Returns without drawing when the named panel is not available.
            if (addonRows == null) return;
            addonRows.Children.Clear();
            bool ar = _language == 0;
            lblAddonsTitle.Text = ar ? "الإضافات" : "Add-ons";
            lblAddonsSub.Text   = ar ? "وحدات اختيارية تُضاف إلى اشتراكك بتكلفة مستقلة" : "Optional modules added to your subscription at a separate cost";

            // Rank of the current plan. An unknown name gives -1 and a null plan is read as free
            // (0); both are below the rank-1 minimum used in planOk.
            int planIdx = System.Array.IndexOf(PlanOrder, (_currentPlan ?? "free").ToLowerInvariant());
            foreach (var grp in _addonCatalog.GroupBy(t => t.Key))
            {
                // Sorted by TierNo so the display order does not depend on catalogue order. The
                // first tier supplies the module name, description and MinPlan.
                var tiers = grp.OrderBy(t => t.TierNo).ToList();
                var first = tiers[0];
                // mine stays null when the company has no record for this key.
                _companyAddons.TryGetValue(grp.Key, out var mine);
                // وحدة مفعّلة من السيرفر دون اشتراك مسجّل (اتفاق خاص)
                bool integ = mine == null && AddonGate.IsActive(grp.Key);
                // integ covers modules that AddonGate reports active without a record in
                // company_addons. Such a module counts as both live and paid, so its priced tiers
                // offer Switch tier rather than Subscribe.
                bool live = (mine?.IsLive ?? false) || integ;
                bool paid = (mine?.IsPaidLive ?? false) || integ;
                // وحدة جاهزة للاشتراك، وإلا تظهر "قريباً"
                bool ready = AddonGate.Keys.Ready.Contains(grp.Key) || live;
                // Math.Max keeps the minimum at rank 1 even when MinPlan is free or unknown, so a
                // company on the free plan can never buy add-ons. Example: MinPlan Basic has rank
                // 2, so Starter (1) fails and Business (3) passes.
                bool planOk = planIdx >= System.Math.Max(1, System.Array.IndexOf(PlanOrder, (first.MinPlan ?? "starter").ToLowerInvariant()));

                // A live module gets a thicker sky-blue border so it stands out from inactive
                // ones.
                var card = new Border {
                    CornerRadius = new System.Windows.CornerRadius(10), Padding = new System.Windows.Thickness(16,14,16,12),
                    Margin = new System.Windows.Thickness(0,0,0,10), BorderThickness = new System.Windows.Thickness(live ? 2 : 1),
                    BorderBrush = ToBrush(live ? "#0EA5E9" : (_isDarkMode ? "#334155" : "#E2E8F0")),
                    Background  = ToBrush(_isDarkMode ? "#0F172A" : "#FAFCFF") };
                var stack = new StackPanel();

                // الرأس: اسم الوحدة + حالتها
                var head = new Grid { Margin = new System.Windows.Thickness(0,0,0,6) };
                head.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, GridUnitType.Star) });
                head.ColumnDefinitions.Add(new ColumnDefinition { Width = System.Windows.GridLength.Auto });
                head.Children.Add(SetCol(new TextBlock {
                    Text = "📦 " + (ar ? first.NameAr : first.NameEn), FontSize = 14, FontWeight = System.Windows.FontWeights.Bold,
                    Foreground = ToBrush(_isDarkMode ? "#E2E8F0" : "#0F172A"), VerticalAlignment = System.Windows.VerticalAlignment.Center }, 0));
                // The badge cases are checked in order and the first match wins: a server-granted
                // module, a running trial with its days left, an ended trial, a paid module with
                // days left, any other record (expired), a module not yet released, and finally
                // not active. A paid module with 7 or fewer days left turns amber. For example, an
                // end date 5 days after today shows 5 days on amber.
                string badgeText, badgeBg, badgeFg;
                if (integ)                              { badgeText = ar ? "✓ مفعّلة (اتفاق خاص)" : "✓ Active (custom deal)"; badgeBg = "#DCFCE7"; badgeFg = "#166534"; }
                else if (mine?.IsTrial == true && mine.IsLive)
                { int rem = (mine.End!.Value.Date - DateTime.Today).Days; badgeText = ar ? $"🎁 تجربة مجانية — متبقٍ {rem} يوم (حتى {mine.End:yyyy/MM/dd})" : $"🎁 Free trial — {rem} days left (until {mine.End:yyyy/MM/dd})"; badgeBg = "#E0F2FE"; badgeFg = "#075985"; }
                else if (mine?.IsTrial == true)         { badgeText = ar ? $"⛔ انتهت التجربة المجانية فى {mine.End:yyyy/MM/dd}" : $"⛔ Free trial ended {mine.End:yyyy/MM/dd}"; badgeBg = "#FEE2E2"; badgeFg = "#991B1B"; }
                else if (mine?.IsLive == true)          { int rem = (mine.End!.Value.Date - DateTime.Today).Days; badgeText = ar ? $"✓ مفعّلة حتى {mine.End:yyyy/MM/dd} ({rem} يوم)" : $"✓ Active until {mine.End:yyyy/MM/dd} ({rem} days)"; badgeBg = rem <= 7 ? "#FEF3C7" : "#DCFCE7"; badgeFg = rem <= 7 ? "#92400E" : "#166534"; }
                else if (mine != null)                  { badgeText = ar ? $"⛔ منتهية منذ {mine.End:yyyy/MM/dd}" : $"⛔ Expired {mine.End:yyyy/MM/dd}"; badgeBg = "#FEE2E2"; badgeFg = "#991B1B"; }
                else if (!ready)                        { badgeText = ar ? "🔜 قريباً" : "🔜 Coming soon"; badgeBg = "#FEF3C7"; badgeFg = "#92400E"; }
                else                                    { badgeText = ar ? "غير مفعّلة" : "Not active"; badgeBg = _isDarkMode ? "#1E293B" : "#F1F5F9"; badgeFg = _isDarkMode ? "#94A3B8" : "#475569"; }
                head.Children.Add(SetCol(new Border { Background = ToBrush(badgeBg), CornerRadius = new System.Windows.CornerRadius(6),
                    Padding = new System.Windows.Thickness(8,3,8,3), VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Child = new TextBlock { Text = badgeText, FontSize = 11, FontWeight = System.Windows.FontWeights.SemiBold, Foreground = ToBrush(badgeFg) } }, 1));
                stack.Children.Add(head);

                // The description comes from the first tier, so a different description on a later
                // tier is not shown.
                var desc = ar ? first.DescAr : first.DescEn;
                if (!string.IsNullOrWhiteSpace(desc))
                    stack.Children.Add(new TextBlock { Text = desc, FontSize = 11.5, TextWrapping = System.Windows.TextWrapping.Wrap,
                        Margin = new System.Windows.Thickness(0,0,0,10), Foreground = ToBrush(_isDarkMode ? "#94A3B8" : "#475569") });

                // 🆕 زر التجربة المجانية — يظهر للوحدات التى لم تُفعَّل ولم تُجرَّب أبداً
                if (mine == null && !integ && planOk && ready && _addonsFromServer && _companyCode > 0)
                    stack.Children.Add(BuildAddonTrialButton(grp.Key, ar));

                // Each tier row receives the paid flag rather than the broader live flag, so a
                // running trial shows Subscribe instead of Renew or Switch. planOk and ready are
                // combined so that a locked or unreleased module disables its paid buttons.
                foreach (var t in tiers)
                    stack.Children.Add(BuildAddonTierRow(t, mine, paid, planOk && ready, ar, ready));

                // ملاحظات ثابتة
                var notes = new List<string>();
                int setupAmt = tiers.Max(x => x.SetupQar);  // نفس الرسوم مهما تغيّرت الشريحة، تُحاسَب مرة واحدة
                // The setup note is hidden once the record shows SetupPaid, and for server-granted
                // modules. The fee is only listed here; the SetupPaid flag itself is handed on to
                // AddonPaymentWindow.
                if (setupAmt > 0 && mine?.SetupPaid != true && !integ) notes.Add(ar ? $"🛠️ رسوم تأسيس وتدريب لمرة واحدة: {FormatPrice(setupAmt)} — تُضاف لأول دفعة فقط" : $"🛠️ One-time setup & training fee: {FormatPrice(setupAmt)} — added to the first payment only");
                // Annual-only companies get a fixed billing note. Other companies see the annual
                // saving only when fewer than 12 months are charged; for example, 11 gives 'pay 11
                // months, get 12'.
                if (App.AnnualOnly) notes.Add(ar ? $"📅 اشتراك شركتك سنوى: تُدفع {_annualMonths} أشهر عن 12" : $"📅 Annual billing: pay {_annualMonths} months for 12");
                else if (_annualMonths < 12) notes.Add(ar ? $"💰 السنوى: ادفع {_annualMonths} أشهر واحصل على 12" : $"💰 Annual: pay {_annualMonths} months, get 12");
                var unit = AddonUnit(grp.Key);
                notes.Add(ar ? unit.noteAr : unit.noteEn);
                if (!ready) notes.Add(ar ? "🔜 الوحدة قيد الإعداد — الأسعار معروضة للعلم، ويُفتح الاشتراك عند إطلاقها" : "🔜 This module is being prepared — prices are shown for reference; subscription opens at launch");
                if (!planOk) notes.Add(ar ? $"🔒 تتطلب خطة {first.MinPlan} أو أعلى — رقِّ اشتراكك أولاً" : $"🔒 Requires the {first.MinPlan} plan or higher — upgrade first");
                // Shown whenever buying is disabled because the catalogue or the company records
                // could not be loaded.
                if (!_addonsFromServer) notes.Add(ar ? "⚠️ تعذّر الاتصال بسيرفر الاشتراكات — الأسعار المعروضة افتراضية والدفع معطّل مؤقتاً" : "⚠️ Subscription server unreachable — default prices shown, payment temporarily disabled");
                // Notes that begin with the lock or warning emoji are coloured amber by a
                // StartsWith test, so those emoji must stay at the start of their texts.
                foreach (var n in notes)
                    stack.Children.Add(new TextBlock { Text = n, FontSize = 11, TextWrapping = System.Windows.TextWrapping.Wrap,
                        Margin = new System.Windows.Thickness(0,4,0,0), Foreground = ToBrush(n.StartsWith("🔒") || n.StartsWith("⚠️") ? "#B45309" : (_isDarkMode ? "#94A3B8" : "#64748B")) });

                card.Child = stack;
                addonRows.Children.Add(card);
            }
        }

        /// <summary>
        /// Builds one tier line with a label, the monthly price and one action button. The live
        /// parameter carries the caller's paid-and-live flag, and planOk already includes ready.
        /// The company's own tier is the one whose number matches a non-trial record; it is drawn
        /// bold with a blue border.
        /// </summary>
        private Border BuildAddonTierRow(AddonTier t, CompanyAddon mine, bool live, bool planOk, bool ar, bool ready = true)
        {
            // الاشتراكات تحمل رقم الشريحة مباشرة
            bool isMine = mine != null && !mine.IsTrial && mine.TierNo == t.TierNo;
            // الشريحة بلا سعر = تُسعَّر باتفاق خاص، فلا تنشئ فاتورة
            bool isCustom = t.PriceQar <= 0;

            var row = new Border {
                CornerRadius = new System.Windows.CornerRadius(8), Padding = new System.Windows.Thickness(12,8,12,8),
                Margin = new System.Windows.Thickness(0,0,0,3), BorderThickness = new System.Windows.Thickness(isMine ? 2 : 1),
                BorderBrush = ToBrush(isMine ? "#3B82F6" : (_isDarkMode ? "#334155" : "#E2E8F0")),
                Background  = ToBrush(isMine ? (_isDarkMode ? "#1E3A5F" : "#EFF6FF") : (_isDarkMode ? "#1E293B" : "#FFFFFF")) };

            var g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, GridUnitType.Star) });
            // Fixed widths for the price and button columns keep the rows of different modules
            // aligned; the label takes the remaining space.
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(150) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(130) });

            g.Children.Add(SetCol(new TextBlock {
                Text = ar ? t.TierAr : t.TierEn, FontSize = 13, FontWeight = isMine ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal,
                Foreground = ToBrush(_isDarkMode ? "#E2E8F0" : "#1E293B"), VerticalAlignment = System.Windows.VerticalAlignment.Center}, 0));

            g.Children.Add(SetCol(new TextBlock {
                Text = isCustom
                    ? (ar ? "حسب الاتفاق" : "Custom quote")
                    : (ar ? FormatPrice(t.PriceQar) + " / شهر" : FormatPrice(t.PriceQar) + " / mo"),
                FontSize = 13, FontWeight = System.Windows.FontWeights.Bold,
                Foreground = ToBrush(_isDarkMode ? "#60A5FA" : "#1E40AF"), HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center}, 1));

            // زر الإجراء: اشتراك/تغيير شريحة/تجديد — ويُعطَّل إن كانت الخطة أدنى
            string label; string btnColor;
            // Paid buttons need the plan check, server data and a company code. The branches below
            // then override this: unreleased modules are always disabled, and custom-quote tiers
            // are always enabled because they only show a message.
            bool enabled = planOk && _addonsFromServer && _companyCode > 0;
            if (!ready)          { label = ar ? "🔜 قريباً" : "🔜 Soon"; btnColor = "#94A3B8"; enabled = false; }
            else if (isCustom)   { label = ar ? "📞 تواصل معنا" : "📞 Contact us"; btnColor = "#64748B"; enabled = true; }
            else if (isMine && live) { label = ar ? "🔄 تجديد" : "🔄 Renew"; btnColor = "#16A34A"; }
            else if (live)           { label = ar ? "تغيير الشريحة" : "Switch tier"; btnColor = "#0EA5E9"; }
            else                     { label = ar ? "اشترك" : "Subscribe"; btnColor = "#3B82F6"; }
            // A disabled button is painted grey and loses the hand cursor. The rounded template
            // binds to Background, so this colour is what the user sees.
            var btn = new Button {
                Content = label, FontSize = 11, Height = 28, Padding = new System.Windows.Thickness(12,0,12,0),
                Background = ToBrush(enabled ? btnColor : "#CBD5E1"), Foreground = System.Windows.Media.Brushes.White,
                BorderThickness = new System.Windows.Thickness(0), Cursor = enabled ? System.Windows.Input.Cursors.Hand : System.Windows.Input.Cursors.Arrow, IsEnabled = enabled,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            btn.Template = BuildRoundedButtonTemplate();
            // Custom tiers show the module's quote text from AddonUnit and stop. Every other
            // enabled tier opens the payment flow with the tier and the company's current record.
            btn.Click += (s, e) =>
            {
                if (isCustom) { var u = AddonUnit(t.Key); msgs.Show(ar ? u.quoteAr : u.quoteEn); return; }
                OpenAddonPayment(t, mine);
            };
            g.Children.Add(SetCol(btn, 2));

            row.Child = g;
            return row;
        }

        // 🆕 زر "جرّب مجاناً" — يفتح التجربة المجانية من السيرفر (مرة واحدة لكل شركة/وحدة)
        private Border BuildAddonTrialButton(string key, bool ar)
        {
            // This length is used only in the texts shown here. It is not passed to
            // AddonGate.StartTrialAsync, which decides the actual trial.
            const int trialDays = 14;
            // The trial button sits in its own bordered line above the tiers and uses the same
            // rounded template.
            var btn = new Button
            {
                Content = ar ? $"🎁 جرّب مجاناً {trialDays} يوماً" : $"🎁 Try free for {trialDays} days",
                FontSize = 12, FontWeight = System.Windows.FontWeights.SemiBold, Height = 32,
                Padding = new System.Windows.Thickness(16, 0, 16, 0), Background = ToBrush("#0EA5E9"),
                Foreground = System.Windows.Media.Brushes.White, BorderThickness = new System.Windows.Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand, HorizontalAlignment = System.Windows.HorizontalAlignment.Left
            };
            btn.Template = BuildRoundedButtonTemplate();
            // Asks first, then disables the button while the server call runs, so a double click
            // cannot send two requests.
            btn.Click += async (s, e) =>
            {
                var ask = System.Windows.MessageBox.Show(
                    ar ? $"ستُفعَّل الإضافة مجاناً لمدة {trialDays} يوماً، مرة واحدة فقط لشركتك.\nبعد انتهاء التجربة تُقفل شاشاتها حتى الاشتراك، وتبقى البيانات المُدخلة محفوظة.\n\nبدء التجربة الآن؟"
                       : $"The add-on will be active free of charge for {trialDays} days, once per company.\nWhen the trial ends its screens are locked until you subscribe; data you entered is kept.\n\nStart the trial now?",
                    ar ? "تجربة مجانية" : "Free trial", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                if (ask != System.Windows.MessageBoxResult.Yes) return;
                btn.IsEnabled = false;
                // Returns a success flag, whether a trial was actually started, and an error text.
                // Success with started false is reported as the company having already used a
                // trial or subscribed to this key.
                var (trialOk, started, trialMsg) = await AddonGate.StartTrialAsync(_companyCode, key);
                // Only a failed call re-enables the button. On success it stays disabled until the
                // reload replaces the card.
                if (!trialOk) { btn.IsEnabled = true; msgs.Show(ar ? "تعذّر بدء التجربة: " + trialMsg : "Could not start the trial: " + trialMsg); return; }
                msgs.Show(started
                    ? (ar ? $"🎉 بدأت التجربة المجانية لمدة {trialDays} يوماً.\nأعد فتح البرنامج لتظهر قائمة الإضافة، وسجّل الخروج والدخول على الجوال لتظهر شاشاتها."
                          : $"🎉 Your {trialDays}-day free trial has started.\nReopen the program to load its menu, and sign out/in on mobile to see its screens.")
                    : (ar ? "سبق لشركتك استخدام التجربة المجانية أو الاشتراك فى هذه الإضافة." : "Your company has already used the free trial or subscribed to this add-on."));
                // Reloads the catalogue and records in the background so the card is redrawn with
                // the new state.
                _ = LoadAddonsAsync();
            };
            var wrap = new Border { Margin = new System.Windows.Thickness(0, 0, 0, 8) };
            wrap.Child = btn;
            return wrap;
        }

        // 🆕 فتح نافذة دفع الإضافة (أول اشتراك أو تغيير شريحة)
        private void OpenAddonPayment(AddonTier t, CompanyAddon mine)
        {
            bool ar = _language == 0;
            // Switching tier while a paid period is running needs confirmation, because the new
            // period starts after the current end date. Renewing the same tier, or buying without
            // a paid live record, skips the question.
            if (mine?.IsPaidLive == true && mine.TierNo != t.TierNo)
            {
                var ok = System.Windows.MessageBox.Show(
                    ar ? $"اشتراكك الحالى فى هذه الإضافة ساري حتى {mine.End:yyyy/MM/dd}.\nالشريحة الجديدة تبدأ بعد هذا التاريخ وتُطبَّق فوراً على عدد المناديب.\n\nمتابعة؟"
                       : $"Your current add-on subscription runs until {mine.End:yyyy/MM/dd}.\nThe new tier period starts after that date and its rep limit applies immediately.\n\nContinue?",
                    ar ? "تغيير الشريحة" : "Switch tier", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                if (ok != System.Windows.MessageBoxResult.Yes) return;
            }
            // The current end date is passed only for a paid live record, so trials and expired
            // records start fresh. AI is always billed for 12 months and always annually; other
            // modules use the company's annual-month count and its annual-only setting.
            var w = new AddonPaymentWindow(t, _companyCode, txtNameAr.Text, txtPhone.Text,
                        mine?.IsPaidLive == true ? mine.End : null, mine?.SetupPaid ?? false,
                        _language, _isDarkMode, _currencyCode, _currencySymbol, _currencyRate,
                        t.Key=="ai" ? 12 : _annualMonths, (App.AnnualOnly || t.Key=="ai"))
            { Owner = System.Windows.Window.GetWindow(this) };
            // Only a confirmed dialog triggers a reload; cancelling leaves the cards as they are.
            if (w.ShowDialog() == true) _ = LoadAddonsAsync(); // إعادة الجلب من السيرفر
        }

        #region Load from Server

        // ========================================
        // جلب بيانات الشركة
        // ========================================
        private void LoadCompanyData()
        {
            // Reads the single company row from the local database, fills the info fields and
            // starts the server subscription load. Every path, including the no-row and error
            // paths, ends by building the pricing rows, so the upgrade list is always drawn.
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT TOP 1 company_code, company_name_ar, company_name_en,
                    country, city, phone, email, cr_number, industry,
                    server_url, subscription_plan, last_sync_date
                    FROM company_info");

                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    // A null code becomes 0, which later stops the server subscription load and
                    // disables the add-on buttons.
                    _companyCode = row["company_code"] != DBNull.Value ? Convert.ToInt32(row["company_code"]) : 0;
                    // Shows the cached server code if there is one, otherwise a code generated
                    // locally from the company number. The server's value replaces it once the
                    // subscription loads.
                    txtCompanyCode.Text = DisplayPublicCode(_companyCode);

                    txtNameAr.Text    = NullOrDash(row["company_name_ar"]);
                    txtNameEn.Text    = NullOrDash(row["company_name_en"]);
                    // Country and industry codes are turned into display names; unknown codes are
                    // shown as stored.
                    txtCountry.Text   = GetCountryName(row["country"]?.ToString() ?? "");
                    txtCity.Text      = NullOrDash(row["city"]);
                    txtPhone.Text     = NullOrDash(row["phone"]);
                    txtEmail.Text     = NullOrDash(row["email"]);
                    txtCrNumber.Text  = NullOrDash(row["cr_number"]);
                    txtIndustry.Text  = GetIndustryName(row["industry"]?.ToString() ?? "");
                    txtServerUrl.Text = row["server_url"]?.ToString() ?? "—";

                    // The local plan is used until LoadSubscriptionFromServerAsync replaces it
                    // with the server's value.
                    _currentPlan = row["subscription_plan"]?.ToString() ?? "Free";

                    BuildPricingRows();
                    // Started here rather than in the constructor, so it runs only when a company
                    // row exists. It is not awaited, so 'Data loaded' appears before the
                    // subscription arrives.
                    _ = LoadSubscriptionFromServerAsync();
                    UpdateStatus(_language == 0 ? "تم تحميل البيانات" : "Data loaded", true);
                }
                else
                {
                    BuildPricingRows();
                }
            }
            catch (Exception ex)
            {
                // The exception text goes to the status bar, and the rows are still built with the
                // default data.
                UpdateStatus(ex.Message, false);
                BuildPricingRows();
            }
        }

        // 🆕 يعرض نتيجة التأكد من الخادم (شارة خضراء/حمراء)
        private void SetVerifyResult(string text, bool ok)
        {
            // Green for success, red for failure. The click handler clears the text before each
            // check.
            txtVerifyResult.Text = text;
            txtVerifyResult.Foreground = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#16A34A" : "#DC2626"));
        }

        // 🆕 يتحقق من الخادم من قاعدة السيرفر ويصحّح الجهاز إن تغيّر.
        private async void BtnVerifyServer_Click(object sender, RoutedEventArgs e)
        {
            // async void because it is an event handler. The button stays disabled until the
            // finally block, so only one check runs at a time.
            txtVerifyResult.Text = "";
            btnVerifyServer.IsEnabled = false;
            UpdateStatus(_language == 0 ? "جارٍ التحقق من الخادم..." : "Verifying server...", true);
            try
            {
                // Returns success, the confirmed server address, whether the stored address was
                // changed, and a message. The message is shown only on failure.
                var (ok, confirmedUrl, _, wasUpdated, message) = await Helpers.ServerSyncHelper.VerifyServerFromMasterAsync();
                if (!ok)
                {
                    UpdateStatus(message, false);
                    SetVerifyResult(_language == 0 ? "✗ تعذّر التحقق" : "✗ Could not verify", false);
                    msgs.Show(_language == 0
                        ? "تعذّر التحقق من الخادم. تأكّد من الاتصال بالإنترنت ثم أعد المحاولة."
                        : "Could not verify the server. Check the internet connection and try again.");
                    return;
                }

                txtServerUrl.Text = confirmedUrl; // يُحدَّث الخادم فوراً دون إعادة تحميل الصفحة
                // When the stored address changed, the user is asked to restart so sync runs
                // against the new server; otherwise only the badge and status change.
                if (wasUpdated)
                {
                    UpdateStatus(_language == 0 ? "تم التأكد وتصحيح الخادم" : "Verified and corrected", true);
                    SetVerifyResult(_language == 0 ? "✓ تم التأكد والتصحيح" : "✓ Verified and corrected", true);
                    msgs.Show(_language == 0
                        ? "✅ تم التأكد من الخادم وتصحيحه.\n\nيُرجى إغلاق البرنامج وإعادة فتحه لتعمل المزامنة على الخادم الصحيح."
                        : "✅ The server has been verified and corrected.\n\nPlease close and reopen the program so sync runs on the correct server.");
                }
                else
                {
                    UpdateStatus(_language == 0 ? "تم التأكد" : "Verified", true);
                    SetVerifyResult(_language == 0 ? "✓ تم التأكد" : "✓ Verified", true);
                }
            }
            finally
            {
                // Runs after both paths, so the button is re-enabled whether the check succeeded
                // or failed.
                btnVerifyServer.IsEnabled = true;
            }
        }

        // ========================================
        // جلب الأسعار بعد الخصم
        // ========================================
        private async Task LoadPricingFromServerAsync()
        {
            try
            {
                // Reads the company's own prices. plan1 to plan7 map in order to the seven entries
                // of _tiers, years is the number of months charged for an annual term, dis_code is
                // a discount code and take says whether it has been used. With no row, the
                // built-in prices stay.
                string sql = $@"SELECT plan1, plan2, plan3, plan4, plan5, plan6, plan7, 
                    years, dis_code, take 
                    FROM subscriptions_company 
                    WHERE company_code = {_companyCode} LIMIT 1";

                // Ten columns, so f1 to f7 are the plan prices, f8 years, f9 dis_code and f10
                // take.
                var (ok, rows, _) = await QueryDataAsync(sql, 10);
                if (!ok || rows == null || rows.Count == 0) return;

                var row = rows[0];
                for (int i = 0; i < 7; i++)
                {
                    // A missing or non-integer price leaves that tier unchanged, so the server can
                    // override just some plans.
                    if (int.TryParse(row.ContainsKey($"f{i + 1}") ? row[$"f{i + 1}"] ?? "" : "", out int price))
                    {
                        var tier = _tiers[i];
                        // Tuples are values, so the entry is rebuilt with the new price and
                        // written back into the shared static array.
                        _tiers[i] = (tier.Item1, tier.Item2, price, tier.Item4);
                    }
                }

                // عدد أشهر الدفع السنوى (years) — يتحكم فى نسبة الخصم السنوى حسب الشركة
                if (int.TryParse(row.ContainsKey("f8") ? row["f8"] ?? "" : "", out int annualMonths)
                    && annualMonths > 0) _annualMonths = annualMonths;

                // A missing take column defaults to 'true', so no discount is applied unless the
                // server marks the code as unused.
                string discCode = row.ContainsKey("f9") ? row["f9"] ?? "" : "";
                string takeStr = row.ContainsKey("f10") ? row["f10"] ?? "true" : "true";
                // Only 'true', 'True' and 't' count as used. Any other text, including 'false' or
                // 'f', means the code is still available.
                bool take = takeStr == "true" || takeStr == "True" || takeStr == "t";

                // A discount needs both a code and an unused flag; otherwise the flag and the code
                // are cleared.
                if (!string.IsNullOrEmpty(discCode) && !take)
                {
                    _hasDiscount = true;
                    _discountCode = discCode;

                    for (int i = 0; i < 7; i++)
                    {
                        var t = _tiers[i];
                        if (t.Item3 > 0)
                        {
                            // Each paid price is cut by 5% and rounded to a whole QAR amount: 179
                            // gives 170.05 and then 170, and 99 gives 94.05 and then 94. Free
                            // tiers stay at 0.
                            int discounted = (int)Math.Round(t.Item3 * 0.95);
                            _tiers[i] = (t.Item1, t.Item2, discounted, t.Item4);
                        }
                    }
                }
                else
                {
                    _hasDiscount = false;
                    _discountCode = "";
                }

                // Runs the redraw on the UI thread, which also rebuilds the add-on cards.
                // Exceptions anywhere above are swallowed, and the prices already in _tiers are
                // kept.
                Dispatcher.Invoke(() => BuildPricingRows());
            }
            catch { }
        }

        // ========================================
        // جلب بيانات الاشتراك
        // ========================================
        private async Task LoadSubscriptionFromServerAsync()
        {
            try
            {
                // Without a company code, the card shows the stored plan's style and dashes.
                if (_companyCode == 0)
                {
                    ApplyPlanStyle(_currentPlan);
                    txtSubStart.Text = "—";
                    txtSubEnd.Text = "—";
                    txtDaysLeft.Text = "—";
                    txtDevices.Text = "—";
                    return;
                }

                // Dates come back as fixed-format text so DateTime.TryParse below can read them.
                // public_code is COALESCEd to empty so a missing code is ignored.
                string sql = $@"SELECT subscription_plan,
                    TO_CHAR(subscription_start, 'YYYY-MM-DD HH24:MI:SS'),
                    TO_CHAR(subscription_end,   'YYYY-MM-DD HH24:MI:SS'),
                    max_devices,
                    COALESCE(public_code,'')
                    FROM companies WHERE company_code = {_companyCode}";

                // Five columns, f1 to f5, in the order they are selected.
                var (ok, rows, err) = await QueryDataAsync(sql, 5);
                if (!ok || rows == null || rows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "تعذر جلب الاشتراك: " + err : "Could not load subscription: " + err, false);
                    ApplyPlanStyle(_currentPlan);
                    txtSubStart.Text = "—";
                    txtSubEnd.Text = "—";
                    txtDaysLeft.Text = "—";
                    txtDevices.Text = "—";
                    return;
                }

                var r = rows[0];
                // م5: كود العرض من الخادم مباشرة — لا يُحسب عند الجهاز
                string serverCode = (r["f5"] ?? "").Trim();
                // A non-empty server code replaces the displayed code and is cached in the
                // registry, so the next load shows it before the server answers.
                if (serverCode != "")
                {
                    txtCompanyCode.Text = serverCode;
                    CachePublicCode(serverCode);
                }
                string plan = r["f1"] ?? "Free";
                string start = r["f2"] ?? "";
                string end = r["f3"] ?? "";
                // An unreadable device limit falls back to 5 for the display.
                int maxDev = int.TryParse(r["f4"], out int md) ? md : 5;

                // The server plan replaces the local one, and the rows are rebuilt so that the
                // current-plan highlight and the add-on plan check use it.
                _currentPlan = plan;
                ApplyPlanStyle(plan);
                BuildPricingRows();

                if (DateTime.TryParse(start, out var startDt))
                    txtSubStart.Text = startDt.ToString("yyyy/MM/dd");
                else
                    txtSubStart.Text = "—";

                if (DateTime.TryParse(end, out var endDt))
                {
                    txtSubEnd.Text = endDt.ToString("yyyy/MM/dd");
                    // Whole days between the end date and today. 0 means it ends today and shows
                    // '0 days'; a negative value shows Expired. The colour is red at 7 days or
                    // fewer, amber at 30 or fewer, and green otherwise.
                    int daysLeft = (endDt.Date - DateTime.Now.Date).Days;
                    txtDaysLeft.Text = daysLeft >= 0 ? (_language == 0 ? $"{daysLeft} يوم" : $"{daysLeft} days") : (_language == 0 ? "منتهي ❌" : "Expired ❌");
                    txtDaysLeft.Foreground = daysLeft <= 7 ? ToBrush("#DC2626") : daysLeft <= 30 ? ToBrush("#B45309") : ToBrush("#16A34A");

                    if (DateTime.TryParse(start, out var startDt2))
                    {
                        // Share of the term already used, clamped to 0..1; a zero-length term
                        // gives 0. Example: a 365-day term with 73 days used gives 0.2; with the
                        // card 640 wide, the bar is 0.2 × 600 = 120 pixels. Before layout the card
                        // has no width, and 600 is used as the track width.
                        double total = (endDt - startDt2).TotalDays;
                        double used = (DateTime.Now - startDt2).TotalDays;
                        double pct = total > 0 ? Math.Max(0, Math.Min(1, used / total)) : 0;
                        progressBar.Width = pct * (cardSub.ActualWidth > 0 ? cardSub.ActualWidth - 40 : 600);
                    }
                }
                else
                {
                    txtSubEnd.Text = "—";
                    txtDaysLeft.Text = "—";
                }

                // Counts only active devices; a failed query shows 0 against the limit.
                var (devOk, devRows, _) = await QueryDataAsync(
                    $"SELECT COUNT(*) FROM company_devices WHERE company_code = {_companyCode} AND is_active = true", 1);
                int deviceCount = devOk && devRows?.Count > 0 && int.TryParse(devRows[0]["f1"], out int dc) ? dc : 0;
                txtDevices.Text = $"{deviceCount} / {maxDev}";

                // Storage usage loads separately and is not awaited, so the status message appears
                // first.
                _ = LoadStorageUsageAsync();
                UpdateStatus(_language == 0 ? "تم تحميل بيانات الاشتراك" : "Subscription loaded", true);
            }
            catch (Exception ex)
            {
                UpdateStatus(_language == 0 ? "خطأ: " + ex.Message : "Error: " + ex.Message, false);
                ApplyPlanStyle(_currentPlan);
            }
        }

        #endregion

        #region Country & Currency

        private async Task DetectCountryByIpAsync()
        {
            // A cached code younger than seven days skips the network lookups entirely.
            string cached = GetCachedCountryCode();
            if (!string.IsNullOrEmpty(cached))
            {
                ApplyCurrencyForCountry(cached);
                return;
            }

            string countryCode = await TryGetCountryCodeAsync();
            // Whatever code results, including the QA fallback after every lookup fails, is cached
            // for the next seven days.
            SaveCountryCodeCache(countryCode);
            ApplyCurrencyForCountry(countryCode);
        }

        private async Task<string> TryGetCountryCodeAsync()
        {
            // Three public IP geolocation endpoints, each paired with a parser for its JSON field
            // name. They are tried in order.
            var apis = new (string, Func<string, string>)[]
            {
                ("https://ip-api.com/json/?fields=countryCode",   (string body) => { var j = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(body); return j.TryGetProperty("countryCode", out var v) ? v.GetString() ?? "" : ""; }),
                ("https://ipwho.is/",                              (string body) => { var j = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(body); return j.TryGetProperty("country_code", out var v) ? v.GetString() ?? "" : ""; }),
                ("https://freeipapi.com/api/json",                 (string body) => { var j = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(body); return j.TryGetProperty("countryCode", out var v) ? v.GetString() ?? "" : ""; })
            };

            // One client with a 6-second timeout is shared by all attempts, so a complete failure
            // can take about 18 seconds.
            using var client = new HttpClient(); client.Timeout = TimeSpan.FromSeconds(6);
            {
                foreach (var (url, parse) in apis)
                {
                    try
                    {
                        string body = await client.GetStringAsync(url);
                        string code = parse(body);
                        // Only a two-letter answer is accepted, and it is upper-cased. Anything
                        // else, a timeout or unreadable JSON moves on to the next endpoint.
                        if (!string.IsNullOrEmpty(code) && code.Length == 2)
                            return code.ToUpper();
                    }
                    catch { }
                }
                // Falls back to Qatar when every endpoint fails.
                return "QA";
            }
        }

        private void ApplyCurrencyForCountry(string countryCode)
        {
            // A known code switches all three currency fields. Invoke runs the badge update and
            // redraw on the UI thread whichever thread calls this.
            if (_gulfCurrencies.TryGetValue(countryCode, out var cur))
            {
                _currencyCode = cur.Item1;
                _currencySymbol = cur.Item2;
                _currencyRate = cur.Item3;
                Dispatcher.Invoke(() =>
                {
                    txtCurrencyBadge.Text = cur.Item4 + " " + cur.Item1;
                    BuildPricingRows();
                });
            }
            else
            {
                // An unknown country shows the QAR badge but leaves the currency fields as they
                // are; at start these hold QAR with rate 1.
                Dispatcher.Invoke(() =>
                {
                    txtCurrencyBadge.Text = "🇶🇦 QAR";
                    BuildPricingRows();
                });
            }
        }

        private string GetCachedCountryCode()
        {
            try
            {
                // A missing key means nothing was cached yet.
                using var key = Registry.CurrentUser.OpenSubKey(RegKey);
                if (key == null) return "";
                string code = key.GetValue(RegCountryValue)?.ToString() ?? "";
                string date = key.GetValue(RegCountryDate)?.ToString() ?? "";
                if (!string.IsNullOrEmpty(code) && DateTime.TryParse(date, out var savedDate))
                {
                    // Cache entries expire after seven days; an unparsable date counts as no
                    // cache.
                    if ((DateTime.Now - savedDate).TotalDays < 7)
                        return code;
                }
            }
            catch { }
            return "";
        }

        private void SaveCountryCodeCache(string countryCode)
        {
            try
            {
                // CreateSubKey opens the key if it already exists. The date is written in
                // round-trip format so GetCachedCountryCode can parse it back.
                using var key = Registry.CurrentUser.CreateSubKey(RegKey);
                key?.SetValue(RegCountryValue, countryCode);
                key?.SetValue(RegCountryDate, DateTime.Now.ToString("o"));
            }
            catch { }
        }

        #endregion

        #region Pricing Rows

        private void BuildPricingRows()
        {
            // Rebuilds the plan table from scratch: one row per entry of _tiers, then the
            // large-workforce row, then the discount, annual-only and saving banners. It ends by
            // rebuilding the add-on cards, so every caller that changes plan, currency, theme or
            // prices gets both lists redrawn.
            pricingRows.Children.Clear();

            // Rank of the current plan. An unknown name gives -1, so no row counts as lower.
            int currentIndex = Array.IndexOf(new[] { "free", "starter", "basic", "business", "professional", "enterprise", "corporate" },
                _currentPlan?.ToLower() ?? "free");

            for (int i = 0; i < _tiers.Length; i++)
            {
                var tier = _tiers[i];
                bool isCurrent = tier.Item4.ToLower() == (_currentPlan?.ToLower() ?? "free");
                // Rows below the current plan are dimmed and get no action, so downgrades cannot
                // be started from here.
                bool isLower = i < currentIndex;
                // Free means a price of 0 in the table, which may have come from the server.
                bool isFree = tier.Item3 == 0;

                string label = _language == 0 ? tier.Item1 : tier.Item2;
                string priceText = isFree
                    ? (_language == 0 ? "مجاني" : "Free")
                    : FormatPrice(tier.Item3);

                Border row;
                // Styles follow this precedence: current, then lower, then free, then a normal
                // clickable row.
                if (isCurrent)
                {
                    row = new Border
                    {
                        CornerRadius = new System.Windows.CornerRadius(8), Padding = new System.Windows.Thickness(12, 10, 12, 10),
                        Margin = new System.Windows.Thickness(0, 0, 0, 3), Cursor = System.Windows.Input.Cursors.Arrow,
                        BorderThickness = new System.Windows.Thickness(2), Background = ToBrush(_isDarkMode ? "#1E3A5F" : "#EFF6FF"),
                        BorderBrush = ToBrush("#3B82F6")
                    };
                }
                else if (isLower)
                {
                    row = new Border
                    {
                        CornerRadius = new System.Windows.CornerRadius(8), Padding = new System.Windows.Thickness(12, 10, 12, 10),
                        Margin = new System.Windows.Thickness(0, 0, 0, 3), Cursor = System.Windows.Input.Cursors.Arrow,
                        BorderThickness = new System.Windows.Thickness(1), Background = ToBrush(_isDarkMode ? "#1A1A2E" : "#F8F8F8"),
                        BorderBrush = ToBrush(_isDarkMode ? "#2D2D3F" : "#E2E8F0"), Opacity = 0.5
                    };
                }
                else if (isFree)
                {
                    row = new Border
                    {
                        CornerRadius = new System.Windows.CornerRadius(8), Padding = new System.Windows.Thickness(12, 10, 12, 10),
                        Margin = new System.Windows.Thickness(0, 0, 0, 3), Cursor = System.Windows.Input.Cursors.Arrow,
                        BorderThickness = new System.Windows.Thickness(1), Background = ToBrush(_isDarkMode ? "#0F2A1A" : "#F0FDF4"),
                        BorderBrush = ToBrush(_isDarkMode ? "#166534" : "#86EFAC")
                    };
                }
                else
                {
                    row = new Border
                    {
                        CornerRadius = new System.Windows.CornerRadius(8), Padding = new System.Windows.Thickness(12, 10, 12, 10),
                        Margin = new System.Windows.Thickness(0, 0, 0, 3), Cursor = System.Windows.Input.Cursors.Hand,
                        BorderThickness = new System.Windows.Thickness(1), Background = ToBrush(_isDarkMode ? "#1E293B" : "#F8FAFC"),
                        BorderBrush = ToBrush(_isDarkMode ? "#334155" : "#E2E8F0")
                    };
                }

                var g = new Grid();
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, GridUnitType.Star) });
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(130) });
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(130) });

                g.Children.Add(SetCol(new TextBlock { Text = label, FontSize = 13,
                    FontWeight = isCurrent ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal,
                    Foreground = isCurrent ? ToBrush(_isDarkMode ? "#60A5FA" : "#1E40AF") : (isLower ? ToBrush(_isDarkMode ? "#4B5563" : "#9CA3AF") : ToBrush(_isDarkMode ? "#E2E8F0" : "#1E293B")),
                    VerticalAlignment = System.Windows.VerticalAlignment.Center }, 0));

                var priceStack = new StackPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                priceStack.Children.Add(new TextBlock { Text = tier.Item4, FontSize = 10, FontWeight = System.Windows.FontWeights.SemiBold,
                    Foreground = isCurrent ? ToBrush(_isDarkMode ? "#93C5FD" : "#2563EB") : (isLower ? ToBrush(_isDarkMode ? "#4B5563" : "#9CA3AF") : ToBrush(_isDarkMode ? "#94A3B8" : "#64748B")),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center });
                priceStack.Children.Add(new TextBlock { Text = priceText, FontSize = 13, FontWeight = System.Windows.FontWeights.Bold,
                    Foreground = isCurrent ? ToBrush(_isDarkMode ? "#60A5FA" : "#1E40AF") : (isLower ? ToBrush(_isDarkMode ? "#4B5563" : "#9CA3AF") : ToBrush(_isDarkMode ? "#60A5FA" : "#1E40AF")),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center });
                g.Children.Add(SetCol(priceStack, 1));

                // The action column follows the same precedence. The current plan gets a badge and
                // Renew, lower plans a lock, paid plans Subscribe, and a free-priced row that is
                // neither current nor lower gets a green label.
                if (isCurrent)
                {
                    var actionStack = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                    actionStack.Children.Add(new Border { Background = ToBrush(_isDarkMode ? "#1D4ED8" : "#DBEAFE"), CornerRadius = new System.Windows.CornerRadius(6), Padding = new System.Windows.Thickness(6, 3, 6, 3), Margin = new System.Windows.Thickness(0, 0, 6, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center, Child = new TextBlock { Text = _language == 0 ? "✓ الحالية" : "✓ Current", FontSize = 10, FontWeight = System.Windows.FontWeights.SemiBold, Foreground = ToBrush(_isDarkMode ? "#93C5FD" : "#1E40AF") } });
                    // Copies the loop index so each click handler keeps its own row instead of the
                    // final value of i.
                    int idx = i;
                    var renewBtn = new Button { Content = _language == 0 ? "🔄 تجديد" : "🔄 Renew",
                        FontSize = 11, Height = 28, Padding = new System.Windows.Thickness(10, 0, 10, 0),
                        Background = ToBrush("#16A34A"), Foreground = System.Windows.Media.Brushes.White,
                        BorderThickness = new System.Windows.Thickness(0), Cursor = System.Windows.Input.Cursors.Hand, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                    renewBtn.Template = BuildRoundedButtonTemplate();
                    renewBtn.Click += (s, ev) => RequestRenewTier(idx);
                    actionStack.Children.Add(renewBtn);
                    g.Children.Add(SetCol(actionStack, 2));
                }
                else if (isLower)
                {
                    g.Children.Add(SetCol(new TextBlock { Text = _language == 0 ? "🔒 غير متاح" : "🔒 N/A",
                        FontSize = 11, Foreground = ToBrush(_isDarkMode ? "#4B5563" : "#9CA3AF"),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center }, 2));
                }
                else if (!isFree)
                {
                    // Same copy of the index for the Subscribe handler.
                    int idx = i;
                    var btn = new Button { Content = _language == 0 ? "اشترك" : "Subscribe",
                        FontSize = 11, Height = 28, Padding = new System.Windows.Thickness(12, 0, 12, 0),
                        Background = ToBrush("#3B82F6"), Foreground = System.Windows.Media.Brushes.White,
                        BorderThickness = new System.Windows.Thickness(0), Cursor = System.Windows.Input.Cursors.Hand,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                    btn.Template = BuildRoundedButtonTemplate();
                    btn.Click += (s, ev) => RequestUpgradeTier(idx);
                    g.Children.Add(SetCol(btn, 2));
                }
                else
                {
                    g.Children.Add(SetCol(new TextBlock { Text = _language == 0 ? "الخطة الحالية" : "Current plan",
                        FontSize = 11, Foreground = ToBrush("#16A34A"), HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center }, 2));
                }

                row.Child = g;
                pricingRows.Children.Add(row);
            }

            // صف الشركات الكبيرة — سعر للموظف بعد الشرائح المحدودة
            pricingRows.Children.Add(BuildLargeWorkforceRow());

            // The discount banner is shown only while an unused code is known. Its 5% text matches
            // the reduction applied in LoadPricingFromServerAsync.
            if (_hasDiscount)
            {
                pricingRows.Children.Add(BuildBanner("🎟️", "#EDE9FE", "#C4B5FD",
                    _isDarkMode ? "#1E1B4B" : "#F5F3FF",
                    _language == 0 ? "✅ خصم 5% مطبق — كود: " + _discountCode : "✅ 5% discount applied — Code: " + _discountCode,
                    "#6D28D9",
                    _language == 0 ? "الأسعار أعلاه تشمل الخصم — صالح لمرة واحدة فقط" : "Prices above include discount — one-time use only",
                    "#7C3AED"));
            }

            // اشتراك شركة بالسنة فقط: يظهر شريط ثابت
            if (App.AnnualOnly)
            {
                pricingRows.Children.Add(BuildBanner("📅", "#DBEAFE", "#BFDBFE",
                    _isDarkMode ? "#0F1F3A" : "#EFF6FF",
                    _language == 0 ? "اشتراك هذه الشركة سنوى فقط" : "This company is on an annual-only subscription",
                    "#1D4ED8",
                    _language == 0 ? "التجديد يكون لسنة كاملة، ولا يُعرض خيار الشهر" : "Renewal covers a full year; the monthly option is not offered",
                    "#2563EB"));
            }

            // Months saved by paying yearly. Paying 11 months saves 1; 12 or more saves nothing
            // and hides the banner.
            int saveMo = 12 - _annualMonths;
            if (saveMo > 0)
            {
                pricingRows.Children.Add(BuildBanner("💰", "#DCFCE7", "#BBF7D0",
                    _isDarkMode ? "#0F2A1A" : "#F0FDF4",
                    _language == 0 ? $"وفّر {saveMo} {(saveMo == 1 ? "شهر" : "أشهر")} مع الاشتراك السنوي!" : $"Save {saveMo} month{(saveMo == 1 ? "" : "s")} with annual subscription!",
                    "#15803D",
                    _language == 0 ? $"ادفع {_annualMonths} شهر فقط واحصل على 12 شهر كامل" : $"Pay only {_annualMonths} months and get full 12 months",
                    "#16A34A"));
            }

            // The add-on cards follow on the same page, so every pricing redraw also redraws them.
            BuildAddonRows(); // 🆕 الإضافات — تُرسم في الصفحة ذاتها
        }

        #endregion

        #region Row 8: Large Workforce — enterprise pricing above the 1000-employee cap

        // السعر = عدد الموظفين × سعر الموظف؛ يُرسل طلب عرض سعر فقط.
        private Border BuildLargeWorkforceRow()
        {
            // The row is highlighted when App.MaxEmployeesOverride is above 1,000.
            bool isLarge = App.MaxEmployeesOverride > 1000;

            var row = new Border
            {
                CornerRadius = new System.Windows.CornerRadius(8), Padding = new System.Windows.Thickness(12, 10, 12, 10),
                Margin = new System.Windows.Thickness(0, 0, 0, 3),
                BorderThickness = new System.Windows.Thickness(isLarge ? 2 : 1),
                Background = ToBrush(isLarge ? (_isDarkMode ? "#1E3A5F" : "#EFF6FF") : (_isDarkMode ? "#1E293B" : "#F8FAFC")),
                BorderBrush = ToBrush(isLarge ? "#3B82F6" : (_isDarkMode ? "#334155" : "#E2E8F0"))
            };

            var g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(130) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(130) });

            var descStack = new StackPanel { VerticalAlignment = System.Windows.VerticalAlignment.Center };
            descStack.Children.Add(new TextBlock { Text = _language == 0 ? "أكثر من 1000 موظف • تخزين حسب الحاجة" : "Over 1,000 employees • storage as needed", FontSize = 13,
                FontWeight = isLarge ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal,
                Foreground = isLarge ? ToBrush(_isDarkMode ? "#60A5FA" : "#1E40AF") : ToBrush(_isDarkMode ? "#E2E8F0" : "#1E293B") });
            var priceBox = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new System.Windows.Thickness(0,6,0,0) };

            var countText = new TextBlock { Text = _language == 0 ? "عدد الموظفين:" : "Employees:", FontSize = 11, VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new System.Windows.Thickness(0,0,6,0), Foreground = ToBrush(_isDarkMode ? "#94A3B8" : "#64748B") };
            // Starts at the override if it is higher, otherwise at the 1,001 minimum.
            var txtCount = new TextBox { Text = Math.Max(LargeMinEmployees, App.MaxEmployeesOverride).ToString(), Width = 80, Height = 24,
                FontSize = 12, VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                Background = ToBrush(_isDarkMode ? "#0F172A" : "#FFFFFF"), Foreground = ToBrush(_isDarkMode ? "#E2E8F0" : "#1E293B"),
                BorderBrush = ToBrush(_isDarkMode ? "#334155" : "#CBD5E1") };
            priceBox.Children.Add(countText);
            priceBox.Children.Add(txtCount);
            descStack.Children.Add(priceBox);
            g.Children.Add(SetCol(descStack, 0));

            // إجمالي تقديري = عدد الموظفين × سعر الموظف
            var priceStack = new StackPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            priceStack.Children.Add(new TextBlock { Text = FormatPrice(LargePerEmployeeQar) + (_language == 0 ? " / موظف" : " / employee"), FontSize = 10,
                FontWeight = System.Windows.FontWeights.SemiBold,
                Foreground = ToBrush(_isDarkMode ? "#94A3B8" : "#64748B"), HorizontalAlignment = System.Windows.HorizontalAlignment.Center });
            var lblTotal = new TextBlock { FontSize = 13, FontWeight = System.Windows.FontWeights.Bold,
                Foreground = ToBrush(_isDarkMode ? "#60A5FA" : "#1E40AF"), HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
            // Recomputes the estimate from the text box as employees × 2 QAR, converted by
            // FormatPrice: 1,500 gives 3,000 QAR. Counts below 1,001, and text that is not a
            // number, show a dash.
            void RefreshTotal()
            {
                lblTotal.Text = int.TryParse(txtCount.Text.Trim(), out var n) && n >= LargeMinEmployees
                    ? FormatPrice(n * LargePerEmployeeQar) : "—";
            }
            priceStack.Children.Add(lblTotal);
            g.Children.Add(SetCol(priceStack, 1));
            // Called once so the label has a value before the user types, then again on every text
            // change.
            RefreshTotal();
            txtCount.TextChanged += (s2, e2) => RefreshTotal();

            var btn = new Button { Content = _language == 0 ? "طلب عرض سعر" : "Request quote",
                FontSize = 11, Height = 28, Padding = new System.Windows.Thickness(12, 0, 12, 0),
                Background = ToBrush("#3B82F6"), Foreground = System.Windows.Media.Brushes.White,
                BorderThickness = new System.Windows.Thickness(0), Cursor = System.Windows.Input.Cursors.Hand,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            btn.Template = BuildRoundedButtonTemplate();
            // The text is validated again when the button is pressed, because the box accepts any
            // text.
            btn.Click += async (s, e) => { await RequestLargeWorkforceQuoteAsync(txtCount.Text); };
            g.Children.Add(SetCol(btn, 2));

            row.Child = g;
            return row;
        }

        private async Task RequestLargeWorkforceQuoteAsync(string countText)
        {
            // Rejects text that is not a number, and any count below 1,001, with a message and no
            // request.
            if (!int.TryParse((countText ?? "").Trim(), out var n) || n < LargeMinEmployees)
            {
                msgs.Show(_language == 0 ? $"أدخل عدد موظفين {LargeMinEmployees} أو أكثر" : $"Enter {LargeMinEmployees} employees or more");
                return;
            }
            int price = n * LargePerEmployeeQar;
            // msk_ask.Show returns true only when the user confirms; declining sends nothing.
            if (!msk_ask.Show(_language == 0
                ? $"طلب عرض سعر:\n\n👥 {n:N0} موظف\n💰 {FormatPrice(price)} / شهر ({FormatPrice(LargePerEmployeeQar)} لكل موظف)\n\nسيتواصل معكم فريقنا لتأكيد الطلب وتفعيل الحدّ."
                : $"Quote request:\n\n👥 {n:N0} employees\n💰 {FormatPrice(price)} / month ({FormatPrice(LargePerEmployeeQar)} per employee)\n\nOur team will contact you to confirm and activate the limit.", _isDarkMode)) return;

            // The converted price is written with three decimals and the invariant culture, so the
            // SQL always uses a dot as the decimal separator. For example, 3,000 QAR at the KWD
            // rate 0.083 gives 249.000.
            string priceConv = (price * _currencyRate).ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
            // The tier label carries the requested count. The request becomes a row in
            // upgrade_requests with the QAR price, currency code and converted price.
            string sql = $@"INSERT INTO upgrade_requests (company_code, tier_label, price_qar, currency_code, price_converted, requested_at) VALUES ({_companyCode}, 'Over 1000 - {n} employees', {price}, '{_currencyCode}', {priceConv}, NOW())";
            var ok = await ExecuteSqlAsync(sql);
            // Success follows ExecuteSqlAsync: the server gateway's answer, or on the legacy path
            // an HTTP success status.
            msgs.Show(ok
                ? (_language == 0 ? "✅ تم إرسال طلبك، وسيتواصل معكم فريقنا قريباً" : "✅ Your request was sent; our team will contact you shortly")
                : (_language == 0 ? "❌ تعذّر إرسال الطلب — تحقق من الاتصال وحاول مرة أخرى" : "❌ Could not send the request — check the connection and try again"));
        }

        // شريط معلوماتي موحّد لبنود الخصم والاشتراك السنوي والتوفير
        private Border BuildBanner(string icon, string iconBg, string borderColor, string bgColor,
                                   string title, string titleColor, string subtitle, string subtitleColor)
        {
            // Common layout for the discount, annual-only and saving banners: a round icon on the
            // left and a title over a subtitle. All colours are passed in as hex strings.
            var border = new Border
            {
                CornerRadius = new System.Windows.CornerRadius(10), Padding = new System.Windows.Thickness(16,12,0,0),
                Margin = new System.Windows.Thickness(0,10,0,0), BorderThickness = new System.Windows.Thickness(1),
                BorderBrush = ToBrush(borderColor), Background = ToBrush(bgColor)
            };

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = System.Windows.GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, GridUnitType.Star) });

            var iconBorder = new Border
            {
                Width = 36, Height = 36, CornerRadius = new System.Windows.CornerRadius(18),
                Background = ToBrush(iconBg), Margin = new System.Windows.Thickness(0,0,12,0), VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Child = new TextBlock { Text = icon, FontSize = 18, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center }
            };
            grid.Children.Add(SetCol(iconBorder, 0));

            var stack = new StackPanel { VerticalAlignment = System.Windows.VerticalAlignment.Center };
            stack.Children.Add(new TextBlock { Text = title, FontSize = 13, FontWeight = System.Windows.FontWeights.SemiBold, Foreground = ToBrush(titleColor) });
            stack.Children.Add(new TextBlock { Text = subtitle, FontSize = 11, Foreground = ToBrush(subtitleColor), Margin = new System.Windows.Thickness(0,2,0,0) });
            grid.Children.Add(SetCol(stack, 1));

            border.Child = grid;
            return border;
        }

        /// <summary>
        /// Sets the grid column and returns the same element, so it can be built and placed in one
        /// expression.
        /// </summary>
        private static FrameworkElement SetCol(FrameworkElement el, int col)
        {
            Grid.SetColumn(el, col);
            return el;
        }

        /// <summary>
        /// Converts a QAR amount to the selected currency and formats it. Kuwaiti, Bahraini and
        /// Omani amounts keep three decimals; the others are rounded to whole units with the
        /// current culture's thousand separators. Examples: 99 QAR at the KWD rate 0.083 gives
        /// 8.217, and 2,599 QAR in EGP at 13 gives 33,787.
        /// </summary>
        private string FormatPrice(int priceQar)
        {
            double converted = priceQar * _currencyRate;
            string priceStr = (_currencyCode == "KWD" || _currencyCode == "BHD" || _currencyCode == "OMR")
                ? (Math.Round(converted, 3)).ToString("F3")
                : ((int)Math.Round(converted, 0)).ToString("N0");
            // Arabic puts the symbol after the number, English before it.
            return _language == 0 ? (priceStr + " " + _currencySymbol) : (_currencySymbol + " " + priceStr);
        }

        /// <summary>
        /// A minimal button template: a rounded border whose background is bound to the button's
        /// own Background, with the content centred. It has no triggers, so the only visual
        /// difference between button states is the background each builder sets.
        /// </summary>
        private ControlTemplate BuildRoundedButtonTemplate()
        {
            var template = new ControlTemplate(typeof(Button));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.CornerRadiusProperty, new System.Windows.CornerRadius(6));
            border.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
            content.SetValue(VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            border.AppendChild(content);
            template.VisualTree = border;
            return template;
        }

        #endregion

        #region Subscription & Renewal

        // سطر السعر في نوافذ الاشتراك والتجديد — مع الاشتراك السنوى للشركة يظهر سعر
        // السنة المحسوب (الشهر × الأشهر المدفوعة) بدل الشهر وحده.
        private string PriceLine(int priceQar)
        {
            // Shows a monthly line unless the company is annual-only. In that case the yearly
            // total is the monthly price times the charged months, for example 179 × 11 = 1,969
            // QAR.
            if (!App.AnnualOnly) return _language == 0 ? ("💰 " + FormatPrice(priceQar) + " / شهر") : ("💰 " + FormatPrice(priceQar) + " / month");
            string year = FormatPrice(priceQar * _annualMonths);
            return _language == 0 ? $"💰 {year} / سنة (تُدفع {_annualMonths} أشهر عن 12)" : $"💰 {year} / year (pay {_annualMonths} months for 12)";
        }

        /// <summary>
        /// Confirms with the user, then opens the payment window from the current plan to the
        /// chosen tier at its price from _tiers, which already includes any discount.
        /// </summary>
        private void RequestUpgradeTier(int tierIndex)
        {
            var tier = _tiers[tierIndex];
            string tierName = _language == 0 ? tier.Item1 : tier.Item2;

            string msg = _language == 0
                ? $"هل تريد الترقية إلى:\n\n👥 {tierName}\n📦 {tier.Item4}\n{PriceLine(tier.Item3)}"
                : $"Upgrade to:\n\n👥 {tierName}\n📦 {tier.Item4}\n{PriceLine(tier.Item3)}";

            // The discount note only repeats that the prices shown already include it.
            if (_hasDiscount)
                msg += _language == 0 ? "\n\n🎟️ سيتم تطبيق الخصم مرة واحدة" : "\n\n🎟️ Discount will be applied once";

            var confirm = System.Windows.MessageBox.Show(msg,
                _language == 0 ? "تأكيد الترقية" : "Confirm Upgrade",
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question);

            // Yes opens payment; any other answer cancels without a message.
            if (confirm == System.Windows.MessageBoxResult.Yes)
                OpenPaymentWindow(_currentPlan, tier.Item4, tier.Item3);
        }

        /// <summary>
        /// Renewal passes the tier's plan as both the current and the new plan. It is offered only
        /// on the current plan's row.
        /// </summary>
        private void RequestRenewTier(int tierIndex)
        {
            var tier = _tiers[tierIndex];
            string msg = _language == 0
                ? "تجديد خطة:\n\n📦 " + tier.Item4 + "\n" + PriceLine(tier.Item3)
                : "Renew plan:\n\n📦 " + tier.Item4 + "\n" + PriceLine(tier.Item3);
            if (_hasDiscount) msg += _language == 0 ? "\n\n🎟️ سيتم تطبيق الخصم مرة واحدة" : "\n\n🎟️ Discount will be applied once";

            var confirm = System.Windows.MessageBox.Show(msg,
                _language == 0 ? "تجديد الاشتراك" : "Renew Subscription",
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question);

            if (confirm == System.Windows.MessageBoxResult.Yes)
                OpenPaymentWindow(tier.Item4, tier.Item4, tier.Item3);
        }

        private void OpenPaymentWindow(string currentPlan, string newPlan, int newPriceQar)
        {
            // Start and end are parsed back from the displayed texts. When those are dashes, the
            // end defaults to a month from now and the start to now.
            DateTime endDate = DateTime.TryParse(txtSubEnd.Text, out var ed) ? ed : DateTime.Now.AddMonths(1);
            DateTime startDate = DateTime.TryParse(txtSubStart.Text, out var sd) ? sd : DateTime.Now;

            var window = new UpgradeConfirmWindow(txtNameAr.Text, txtPhone.Text,
                currentPlan, newPlan, newPriceQar, startDate, endDate, _companyCode,
                _language, _isDarkMode, _currencyCode, _currencySymbol, _currencyRate,
                _annualMonths, App.AnnualOnly)
            { Owner = System.Windows.Window.GetWindow(this) };

            // Only a confirmed payment marks the discount as used and switches the plan locally.
            if (window.ShowDialog() == true)
            {
                // تعليم الخصم مستخدماً فقط بعد تأكيد الطلب
                if (_hasDiscount && !string.IsNullOrEmpty(_discountCode))
                    _ = MarkDiscountUsedAsync();
                _currentPlan = newPlan;
                // LoadCompanyData then rereads the plan from the local row and later from the
                // server, replacing the value just set.
                LoadCompanyData();
            }
        }

        /// <summary>
        /// Sets take to true on the server and clears the local discount, so the banner disappears
        /// on the next redraw.
        /// </summary>
        private async Task MarkDiscountUsedAsync()
        {
            try
            {
                string sql = $"UPDATE subscriptions_company SET take = true WHERE company_code = {_companyCode}";
                await ExecuteSqlAsync(sql);
                _hasDiscount = false;
                _discountCode = "";
            }
            catch { }
        }

        /// <summary>
        /// Stores an upgrade request for a plan tier with its English label, its QAR price and the
        /// price converted to the current currency with three decimals. Any failure is swallowed.
        /// </summary>
        private async Task SendUpgradeRequestToServerAsync(int tierIndex)
        {
            try
            {
                var tier = _tiers[tierIndex];
                string sql = $@"INSERT INTO upgrade_requests (company_code, tier_label, price_qar, currency_code, price_converted, requested_at) VALUES ({_companyCode}, '{tier.Item2}', {tier.Item3}, '{_currencyCode}', {tier.Item3 * _currencyRate:F3}, NOW())";
                await ExecuteSqlAsync(sql);
            }
            catch { }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Cycles the currency through the six Gulf entries in a fixed order and redraws the
        /// prices. The current key is found by matching the currency code, so the Egyptian pound,
        /// which is outside the cycle, gives index -1 and the next click selects QAR.
        /// </summary>
        private void CurrencyBadge_Click(object sender, MouseButtonEventArgs e)
        {
            var keys = new[] { "QA", "AE", "SA", "KW", "BH", "OM" };
            var current = "QA";
            foreach (var kv in _gulfCurrencies)
            {
                if (kv.Value.Item1 == _currencyCode) { current = kv.Key; break; }
            }

            int idx = Array.IndexOf(keys, current);
            // Wraps around: from OMR at index 5, (5 + 1) % 6 = 0 selects QAR.
            int nextIdx = (idx + 1) % keys.Length;
            var nextKey = keys[nextIdx];

            if (_gulfCurrencies.TryGetValue(nextKey, out var nextCur))
            {
                _currencyCode = nextCur.Item1;
                _currencySymbol = nextCur.Item2;
                _currencyRate = nextCur.Item3;
                txtCurrencyBadge.Text = nextCur.Item4 + " " + nextCur.Item1;
                BuildPricingRows();
            }
        }

        // 🆕 تلوين البطاقة حسب خطة الشركة
        private void ApplyPlanStyle(string plan)
        {
            // Maps the plan name to a badge icon, name, description and two gradient colours.
            // 'pro' is accepted as Professional, and any unknown or null name falls to the Free
            // style.
            var (icon, name, desc, clr1, clr2) = plan?.ToLower() switch
            {
                "starter"      => ("🌱", "Starter",      _language == 0 ? "خطة البداية" : "Starter Plan",     "#10B981", "#059669"),
                "basic"        => ("💼", "Basic",        _language == 0 ? "الخطة الأساسية" : "Basic Plan",    "#3B82F6", "#1D4ED8"),
                "business"     => ("🏢", "Business",     _language == 0 ? "خطة الأعمال" : "Business Plan",    "#0EA5E9", "#0369A1"),
                "professional" or "pro" => ("⭐", "Professional", _language == 0 ? "الخطة الاحترافية" : "Professional Plan", "#7C3AED", "#6D28D9"),
                "enterprise"   => ("👑", "Enterprise",   _language == 0 ? "خطة المؤسسات" : "Enterprise Plan", "#B45309", "#92400E"),
                "corporate"    => ("🏆", "Corporate",    _language == 0 ? "خطة الشركات الكبرى" : "Corporate Plan", "#DC2626", "#991B1B"),
                _              => ("🆓", "Free",         _language == 0 ? "الخطة المجانية" : "Free Plan",     "#64748B", "#475569")
            };
            // Angle 0 gives a left-to-right gradient from the first colour to the second.
            planBadge.Background = new System.Windows.Media.LinearGradientBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(clr1),
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(clr2), 0);
            txtPlanIcon.Text = icon;
            txtPlanName.Text = name; txtPlanDesc.Text = desc;
        }

        /// <summary>
        /// Copies the displayed company code. A clipboard error is ignored and no status is shown.
        /// </summary>
        private void BtnCopyCode_Click(object s, RoutedEventArgs e)
        { try { Clipboard.SetText(txtCompanyCode.Text); UpdateStatus(_language == 0 ? "تم نسخ الكود" : "Code copied", true); } catch { } }

        private void BtnRefresh_Click(object s, RoutedEventArgs e)
        {
            LoadCompanyData();
        }

        /// <summary>
        /// The label and tooltip follow the page language at the time the button loads.
        /// </summary>
        private void BtnErpLinkCode_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Button b)
            {
                b.Content = _language == 0 ? "🔗 رمز ربط نكست ERP" : "🔗 Next ERP link code";
                b.ToolTip = _language == 0 ? "عرض رقم الشركة والكود العلني اللازمين لربط نكست ERP ونسخهما" : "Show and copy the company number and public code needed to link Next ERP";
            }
        }

        private void BtnErpLinkCode_Click(object sender, RoutedEventArgs e)
        {
            bool ar = _language == 0;
            // Prefers the app's company id and falls back to the local company code.
            long companyId = App.CompanyId > 0 ? App.CompanyId : _companyCode;
            string publicCode = (txtCompanyCode.Text ?? "").Trim();
            // Refuses when there is no id, no code, or the literal WH-XXXXX is still displayed,
            // and asks for a refresh.
            if (companyId <= 0 || publicCode == "" || publicCode == "WH-XXXXX")
            {
                UpdateStatus(ar ? "بيانات الشركة غير متاحة بعد. حدّث الصفحة ثم أعد المحاولة." : "Company data is not available yet. Refresh the page and try again.", false);
                return;
            }

            // The link code is the company number and the public code joined by a vertical bar,
            // for example 42|WH-ABCDE.
            string integrationToken = $"{companyId}|{publicCode}";
            string copyError = "";
            // A clipboard failure does not stop the dialog. Its message is shown so the code can
            // be copied by hand, and the status turns red.
            try { Clipboard.SetText(integrationToken); }
            catch (Exception ex) { copyError = ex.Message; }

            msgs.Show(ar
                ? $"رمز ربط نكست ERP\n\nرقم الشركة: {companyId}\nالكود العلني: {publicCode}\nالرمز الكامل: {integrationToken}\n\n{(copyError == "" ? "نُسخ الرمز الكامل إلى الحافظة. أدخله في شاشة ربط الموارد البشرية في نكست ERP." : "تعذّر النسخ إلى الحافظة: " + copyError + "\nانسخ الرمز يدوياً.")}\n\nيمنح هذا الرمز نكست ERP صلاحية قراءة بيانات المسير والحضور لهذه الشركة فقط، ولا يمنحه أي صلاحية تعديل."
                : $"Next ERP link code\n\nCompany number: {companyId}\nPublic code: {publicCode}\nFull code: {integrationToken}\n\n{(copyError == "" ? "The full code has been copied to the clipboard. Enter it in the HR link screen in Next ERP." : "Could not copy to the clipboard: " + copyError + "\nCopy the code manually.")}\n\nThis code gives Next ERP read-only access to this company's payroll and attendance data; it grants no write access.");
            UpdateStatus(ar ? "تم عرض رمز ربط نكست ERP" : "Next ERP link code shown", copyError == "");
        }

        /// <summary>
        /// Hides the page without closing it, so its content stays loaded.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e)
        { this.Visibility = System.Windows.Visibility.Collapsed; }

        private void BtnLicense_Loaded(object sender, RoutedEventArgs e)
        {
            // Only buttons are handled; any other sender is ignored.
            if (sender is not Button btn) return;
            SetLicenseButtonText(btn);
            // تحديث النص تلقائياً عند تبديل اللغة
            try
            {
                // ApplyLanguage sets FlowDirection according to the language, so a change to that
                // property is used as the signal to refresh the button text.
                var dpd = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(FlowDirectionProperty, typeof(FrameworkElement));
                dpd?.AddValueChanged(this, (a, b) => SetLicenseButtonText(btn));
            }
            catch { }
        }

        private void SetLicenseButtonText(Button btn)
        {
            // Defaults to Arabic if the app language cannot be read.
            bool ar = true;
            try { ar = App.Language == 0; } catch { }
            btn.Content = ar ? "📜 اتفاقية الترخيص" : "📜 Licence Agreement";
            btn.ToolTip = ar ? "عرض اتفاقية ترخيص استخدام البرنامج" : "View the software licence agreement";
        }

        // فتح اتفاقية الترخيص من الزر
        private void BtnLicense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool ar = true;
                try { ar = App.Language == 0; } catch { }
                // The window is shown modally over the page's window when there is one. An error
                // while opening it is reported in Arabic only.
                var win = new LicenseAgreementWindow(false, ar);
                var owner = System.Windows.Window.GetWindow(this);
                if (owner != null) win.Owner = owner;
                win.ShowDialog();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("تعذّر فتح الاتفاقية: " + ex.Message,
                                 "اتفاقية الترخيص", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e) { ScreenHelp.Show(this, null); }

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, the page asks it to close the current page; otherwise it
            // detaches itself from its content host.
            if (Window.GetWindow(this) is desktop dw) { dw.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }

        private async void BtnRefreshStorage_Click(object sender, RoutedEventArgs e)
        {
            // Passes true so the storage service refreshes its reading, then confirms to the user.
            await LoadStorageUsageAsync(true);
            msgs.Show(_language == 0 ? "✅ تم التحديث" : "✅ Refreshed");
        }

        private void BtnMigrateFiles_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window is modal, so storage usage is reloaded only after the migration
                // window closes.
                new FileMigrationWindow { Owner = System.Windows.Window.GetWindow(this) }.ShowDialog();
                _ = LoadStorageUsageAsync(true);
            }
            catch (Exception ex)
            {
                msgs.Show(ex.Message);
            }
        }

        #endregion

        #region Theme & Language

        public void ApplyTheme(bool isDarkMode)
        {
            // Stores the mode, sets the page brushes and card backgrounds, then rebuilds the rows.
            // The code-built rows took their colours from _isDarkMode when they were created and
            // do not follow resource changes.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
            SolidColorBrush cardBrush = isDarkMode ? ToBrush("#1E293B") : Brushes.White;
            cardCode.Background = cardBrush;
            cardInfo.Background = cardBrush;
            cardSub.Background = cardBrush;
            cardUpgrade.Background = cardBrush;
            BuildPricingRows();
        }

        /// <summary>
        /// Creates a new brush from a hex string such as #0F172A on each call; an invalid string
        /// throws.
        /// </summary>
        private SolidColorBrush ToBrush(string hex)
            => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            // Arabic switches the whole page to right-to-left and returns early; any other
            // language value uses left-to-right English.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "ملف الشركة";
                txtSubTitle.Text = "معلومات الشركة والاشتراك";
                lblCodeTitle.Text = "كود الشركة";
                lblInfoTitle.Text = "معلومات الشركة";
                lblNameAr.Text = "الاسم (عربي)";
                lblNameEn.Text = "الاسم (إنجليزي)";
                lblCountry.Text = "الدولة";
                lblCity.Text = "المدينة";
                lblPhone.Text = "الهاتف";
                lblEmail.Text = "البريد الإلكتروني";
                lblCrNumber.Text = "السجل التجاري";
                lblIndustry.Text = "القطاع";
                lblDevices.Text = "الأجهزة المتصلة";
                lblServerUrl.Text = "الخادم";
                btnVerifyServer.Content = "🔎 تأكّد من الخادم";
                lblSubTitle.Text = "الاشتراك";
                lblSubStart.Text = "بداية الاشتراك";
                lblSubEnd.Text = "نهاية الاشتراك";
                lblDaysLeft.Text = "الأيام المتبقية";
                lblUpgradeTitle.Text = "ترقية الاشتراك";
                lblTierHeader.Text = "الباقة (موظفين + تخزين)";
                lblPriceHeader.Text = "السعر / شهر";
                lblStorage.Text = "مساحة التخزين";
                btnRefreshStorage.ToolTip = "تحديث";
                btnMigrateFiles.Content = "📤 نقل الملفات للسيرفر";
                btnCopyCode.ToolTip = "نسخ الكود";
                txtStatus.Text = "جاهز";
                return;
            }
            FlowDirection = FlowDirection.LeftToRight;
            txtPageTitle.Text = "Company Profile";
            txtSubTitle.Text = "Company info & subscription";
            lblCodeTitle.Text = "Company Code";
            lblInfoTitle.Text = "Company Information";
            lblNameAr.Text = "Name (Arabic)";
            lblNameEn.Text = "Name (English)";
            lblCountry.Text = "Country";
            lblCity.Text = "City";
            lblPhone.Text = "Phone";
            lblEmail.Text = "Email";
            lblCrNumber.Text = "CR Number";
            lblIndustry.Text = "Industry";
            lblDevices.Text = "Connected Devices";
            lblServerUrl.Text = "Server";
            btnVerifyServer.Content = "🔎 Verify Server";
            lblSubTitle.Text = "Subscription";
            lblSubStart.Text = "Start Date";
            lblSubEnd.Text = "End Date";
            lblDaysLeft.Text = "Days Left";
            lblUpgradeTitle.Text = "Upgrade Plan";
            lblTierHeader.Text = "Plan (Employees + Storage)";
            lblPriceHeader.Text = "Price / month";
            lblStorage.Text = "Storage Usage";
            btnRefreshStorage.ToolTip = "Refresh";
            btnMigrateFiles.Content = "📤 Migrate Files to Server";
            btnCopyCode.ToolTip = "Copy Code";
            txtStatus.Text = "Ready";
        }

        // مساحة التخزين المستخدمة مقابل حد الخطة
        private async Task LoadStorageUsageAsync(bool forceRefresh = false)
        {
            try
            {
                // The used amount comes from the storage service and the limit from the limits of
                // App.SubscriptionPlan. The bar therefore follows the app-wide plan, not
                // _currentPlan on this page.
                long usedMb = await StorageQuotaService.GetUsedStorageMBAsync(forceRefresh);
                long limitMb = SubscriptionHelper.GetLimits(App.SubscriptionPlan).Item2;
                txtStorageUsage.Text = StorageQuotaService.FormatUsageDisplay(usedMb, limitMb);
                double pct = StorageQuotaService.GetUsagePercent(usedMb, limitMb);
                // Uses the same track width rule as the subscription bar: card width minus 40, or
                // 600 before layout. Example: 45% gives 0.45 × 600 = 270 pixels.
                double trackWidth = cardSub.ActualWidth > 0 ? cardSub.ActualWidth - 40 : 600;
                storageProgressBar.Width = pct / 100 * trackWidth;
                // Green below 70%, amber below 90%, red from 90% up.
                string color = pct < 70 ? "#10B981" : pct < 90 ? "#F59E0B" : "#EF4444";
                storageProgressBar.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            }
            catch { }
        }

        #endregion

        #region Helpers

        // رسالة الحالة في شريط ثابت داخل الصفحة مع إشعار سفلي
        private void UpdateStatus(string msg, bool ok)
        {
            // The toast is optional; if it fails, the error is ignored and the status bar is still
            // updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }

            txtStatus.Text = msg;
            statusIndicator.Fill = ToBrush(ok ? "#22C55E" : "#EF4444");
        }

        // تنفيذ (إدخال/تحديث): يرجع true فقط حين يؤكده الخادم
        private async Task<bool> ExecuteSqlAsync(string sql)
        {
            try
            {
                // WhisperClient is tried first. When it answers, its own success flag is the
                // result, even when that flag is false.
                var (ok, success, _) = await Helpers.WhisperClient.ExecuteAsync("https://" + _pgServer, sql, "", "", "");
                if (ok) return success; // إقرار الخادم وحده
                // The legacy POST is used only when the gateway did not answer and legacy fallback
                // is switched on.
                if (!Helpers.WhisperClient.LegacyFallback) return false; // المسار القديم مُعطّل
                using var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(15);
                // The legacy body holds the connection fields plus the SQL as UTF-8 Base64 in
                // action1; the other action slots are sent empty.
                var body = new Dictionary<string, string> {{"database",_pgDatabase},{"user",_pgUser},{"password",_pgPass},{"server",_pgServer},{"action1",Convert.ToBase64String(Encoding.UTF8.GetBytes(sql))},{"action2",""},{"action3",""},{"action4",""}};
                var response = await client.PostAsync("https://" + _pgServer + "/Mobile/api/sync/execute", new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"));
                return response.IsSuccessStatusCode;
            }
            catch { return false; }
        }

        // ترميز الاستعلام لمسار GET القديم
        private string EncodeSqlForGet(string sql)
            => sql.Replace("/","sdate").Replace("+","pdate").Replace("'","qdate").Replace("#","malhyhushmalhy").Replace("\r\n", " ");

        // قراءة عبر WhisperClient، ثم المسار القديم إن سُمح به
        private async Task<(bool ok, List<Dictionary<string, string>>? rows, string? error)> QueryDataAsync(string sql, int fieldCount)
        {
            try
            {
                // Columns come back as dictionaries keyed f1 to fN, the shape every caller in this
                // page reads.
                var (ok, isQuery, rows, err) = await WhisperClient.QueryAsync("https://" + _pgServer, sql, fieldCount);
                // When the gateway answers, its isQuery flag becomes the success flag, and its
                // rows and error are passed through.
                if (ok) return (isQuery, rows, err);
                // Without legacy fallback the error is prefixed with 'whisper:'. If the gateway
                // gave no text, an Arabic default is used.
                if (!WhisperClient.LegacyFallback) return (false, null, "whisper: " + (string.IsNullOrWhiteSpace(err) ? "البوابة الآمنة غير جاهزة" : err));
                using var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(15);
                // The legacy GET puts the connection fields and the SQL into URL path segments.
                // EncodeSqlForGet first replaces several characters with fixed tokens and line
                // breaks with spaces.
                string url = $"https://{_pgServer}/mobile/Query2/{_pgDatabase}/{_pgUser}/{_pgPass}/{_pgServer}/{EncodeSqlForGet(sql)}/{fieldCount}";
                var res = await client.GetAsync(url);
                var responseBody = await res.Content.ReadAsStringAsync();
                if (!res.IsSuccessStatusCode) return (false, null, $"HTTP {res.StatusCode}");

                var json = JsonSerializer.Deserialize<JsonElement>(responseBody);
                var resultRows = new List<Dictionary<string, string>>();
                foreach (var row in json.EnumerateArray())
                {
                    // Any row whose acc1 is the text 'false' is an error row. Its acc5 carries the
                    // message, and the whole query fails even if earlier rows were good.
                    if (row.TryGetProperty("acc1", out var acc1) && acc1.GetString() == "false")
                    {
                        string errMsg = row.TryGetProperty("acc5", out var acc5) ? acc5.GetString() ?? "Query failed" : "Query failed";
                        return (false, null, errMsg);
                    }
                    var dict = new Dictionary<string, string>();
                    // Copies acc1..accN into f1..fN. A field missing from the JSON row is simply
                    // absent from the dictionary.
                    for (int i = 1; i <= fieldCount; i++)
                    {
                        if (row.TryGetProperty($"acc{i}", out var val))
                            dict[$"f{i}"] = val.GetString() ?? "";
                    }
                    resultRows.Add(dict);
                }
                return (true, resultRows, "");
            }
            catch (Exception ex) { return (false, null, ex.Message); }
        }

        private string NullOrDash(object? val)
        {
            // Null, empty or whitespace values display as an em dash.
            string s = val?.ToString() ?? "";
            return string.IsNullOrWhiteSpace(s) ? "—" : s;
        }

        private string GetCountryName(string code)
        {
            // Known Gulf codes get a localized name with a flag prefix; Egypt gets the letters EG
            // instead of a flag. Any other code is shown unchanged.
            if (_language == 0)
                return code switch
                {
                    "QA" => "🇶🇦 قطر",
                    "AE" => "🇦🇪 الإمارات",
                    "SA" => "🇸🇦 السعودية",
                    "KW" => "🇰🇼 الكويت",
                    "BH" => "🇧🇭 البحرين",
                    "OM" => "🇴🇲 عمان",
                    "EG" => "EG مصر",
                    _ => code
                };
            else
                return code switch
                {
                    "QA" => "🇶🇦 Qatar",
                    "AE" => "🇦🇪 UAE",
                    "SA" => "🇸🇦 Saudi Arabia",
                    "KW" => "🇰🇼 Kuwait",
                    "BH" => "🇧🇭 Bahrain",
                    "OM" => "🇴🇲 Oman",
                    "EG" => "EG Egypt",
                    _ => code
                };
        }

        private string GetIndustryName(string code)
        {
            // Only Arabic translates the stored English industry names; English, and any unlisted
            // name, shows the stored value.
            if (_language == 0)
                return code switch
                {
                    "Technology" => "تقنية",
                    "Trading" => "تجارة",
                    "Services" => "خدمات",
                    "Construction" => "مقاولات",
                    "Healthcare" => "صحة",
                    "Education" => "تعليم",
                    "Food" => "أغذية",
                    _ => code
                };
            else
                return code;
        }

        // كود العرض المحفوظ من آخر قراءة من الخادم
        private static string SavedPublicCode()
        {
            try
            {
                // Registry.GetValue with a full HKEY_CURRENT_USER path returns the default '' when
                // the value is missing and null when the key is missing; both end up as ''.
                return (Registry.GetValue("HKEY_CURRENT_USER\\" + PubCodeRegPath, "public_code", "")?.ToString() ?? "").Trim();
            }
            catch { return ""; }
        }

        private static void CachePublicCode(string code)
        {
            try
            {
                // Blank codes are not written, so an empty server answer keeps the earlier cached
                // value.
                if (string.IsNullOrWhiteSpace(code)) return;
                using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(PubCodeRegPath);
                key?.SetValue("public_code", code.Trim());
            }
            catch { }
        }

        private static string DisplayPublicCode(int actualCode)
        {
            // The cached server code takes priority; the generated code is only a local fallback.
            var saved = SavedPublicCode();
            return saved != "" ? saved : GeneratePublicCode(actualCode);
        }

        private static string GeneratePublicCode(int actualCode)
        {
            // The code is derived only from the company number, so the same number always gives
            // the same five characters.
            string input = $"WORKHUB_{actualCode}_PUBLIC_CODE_SALT";
            using var sha = SHA256.Create();
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
            // 32 letters and digits without I, O, 0 and 1. With 32 symbols, each hash byte modulo
            // 32 picks one evenly. Example: a byte of 200 gives 200 % 32 = 8, the ninth symbol, J.
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            char[] code = new char[5];
            // Uses only the first five hash bytes, one per character, and prefixes the result with
            // WH-.
            for (int i = 0; i < 5; i++)
                code[i] = chars[hash[i] % chars.Length];
            return "WH-" + new string(code);
        }

        #endregion
    }
}
