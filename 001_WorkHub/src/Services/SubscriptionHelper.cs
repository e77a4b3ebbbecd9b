using System.Globalization;
using Work_Hub.Data;
using Work_Hub.Models;

namespace Work_Hub.Services
{
    public static class SubscriptionHelper
    {
        // ✅ يحوّل النص المخزن إلى SubscriptionPlan
        public static SubscriptionPlan ParsePlan(string plan)
        {
            switch (plan?.ToLower())
            {
                case "free": return SubscriptionPlan.Free;
                case "starter": return SubscriptionPlan.Starter;
                case "basic": return SubscriptionPlan.Basic;
                case "business": return SubscriptionPlan.Business;
                case "professional": return SubscriptionPlan.Professional;
                case "enterprise": return SubscriptionPlan.Enterprise;
                case "corporate": return SubscriptionPlan.Corporate;
                default: return SubscriptionPlan.Free;
            }
        }

        // ✅ بيرجع (maxEmployees, maxStorageMB) حسب الخطة
        public static (int MaxEmployees, long MaxStorageMB) GetLimits(SubscriptionPlan plan)
        {
            switch (plan)
            {
                case SubscriptionPlan.Free: return (4, 100);
                case SubscriptionPlan.Starter: return (15, 500);
                case SubscriptionPlan.Basic: return (35, 2048);   // 2 GB
                case SubscriptionPlan.Business: return (75, 10240); // 10 GB
                case SubscriptionPlan.Professional: return (199, 20480); // 20 GB
                case SubscriptionPlan.Enterprise: return (499, 51200);  // 50 GB
                case SubscriptionPlan.Corporate: return (1000, 102400); // 100 GB
                default: return (4, 100);
            }
        }

        // ✅ يقرأ الخطة من الكاش في الذاكرة (App.SubscriptionPlan) — مفيش حاجة لـ companyId
        public static SubscriptionPlan GetCurrentPlan()
        {
            return App.SubscriptionPlan;
        }

        // backward-compat overload — companyId بيتجاهل، بيستخدم نفس الكاش
        public static SubscriptionPlan GetCurrentPlan(int companyId)
        {
            return App.SubscriptionPlan;
        }

        // الحد الفعّال = الأكبر بين حد الخطة وحد السيرفر
        // (لو السيرفر بالغ في عدد الموظفين المسموح لهم مجاناً)
        public static int EffectiveMaxEmployees()
        {
            return System.Math.Max(GetLimits(App.SubscriptionPlan).MaxEmployees, App.MaxEmployeesOverride);
        }

        // ✅ بيشيك هل يقدر يضيف موظف جديد (مقارنة بقاعدة البيانات المحلية — بدون API)
        public static (bool CanAdd, int CurrentCount, int MaxAllowed) CanAddEmployee(int companyId)
        {
            int effectiveMax = EffectiveMaxEmployees();

            int current = RawDb.ExecuteScalar<int>(
                "SELECT COUNT(*) FROM employees WHERE is_active = 1");

            return (current < effectiveMax, current, effectiveMax);
        }

        // ✅ يحدّث حد عدد الموظفين من nullable value محفوظ في قاعدة البيانات المحلية.
        //    raw فاضي أو null = غير محدد → كل موظف مضاف للحد الافتراضي المحسوب من الخطة.
        //    غير رقمي/صفر/سالب = invalid → يعامل كأنه غير محدد (آمن — مش هيمنع الموظفين بالغلط).
        public static void ApplyServerEmployeeLimit(string? raw)
        {
            int value = 0;
            if (!string.IsNullOrWhiteSpace(raw)
                && int.TryParse(raw.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed)
                && parsed > 0)
            {
                value = parsed;
            }
            App.MaxEmployeesOverride = value;

            // ✅ بنحفظ نفس الـ value في local DB (nullable INT — NULL = غير محدد)
            // عشان: 1) البرنامج يعرف الحد بعد كل إعادة تشغيل بدون ما يعتمد على API،
            // 2) اخر update من السيرفر يكون محفوظاً محلياً تلقائياً.
            // الـ ALTER TABLE احتياطي — DatabaseCreator بيضيف العمود أصلاً في startup،
            // بس لو حد عدّل الكود مستقبلاً بحيث الإضافة متفتحش التكرار، نغطيه هنا كمان.
            try
            {
                Data.DatabaseHelper.ExecuteNonQuery(
                    "IF COL_LENGTH('company_info','max_employees') IS NULL " +
                    "ALTER TABLE company_info ADD max_employees INT NULL;");

                Data.DatabaseHelper.ExecuteNonQuery(
                    $"UPDATE company_info SET max_employees = {value}");
            }
            catch
            {
                // عمود max_employees لسه مش موجود في الـ DB القديم — هيتضاف تلقائياً
                // في startup migration؛ مش هنكسر الـ API call نفسه عشان مشكلة local DB.
            }
        }

        // ✅ يحمّل آخر max_employees محفوظ محلياً (فُرض متضمن مسبقاً من startup migration)
        public static void LoadEmployeeLimitFromLocal()
        {
            try
            {
                var raw = Data.DatabaseHelper.ExecuteScalar(
                    "IF COL_LENGTH('company_info','max_employees') IS NOT NULL " +
                    "SELECT TOP 1 ISNULL(max_employees, 0) FROM company_info");
                App.MaxEmployeesOverride = raw == null || raw == System.DBNull.Value
                    ? 0
                    : System.Convert.ToInt32(raw);
            }
            catch
            {
                App.MaxEmployeesOverride = 0;
            }
        }

        // ✅ بيشيك هل يقدر يرفع ملف جديد (مقارنة بقاعدة البيانات المحلية — بدون API)
        public static (bool CanUpload, long UsedMB, long MaxMB) CanAddStorage(int companyId, long fileSizeMB = 0)
        {
            var (_, maxStorage) = GetLimits(App.SubscriptionPlan);

            long usedMB = Data.DatabaseHelper.ExecuteScalar<long>(
                "SELECT ISNULL(SUM(file_size), 0) / 1048576 FROM documents  ");

            return (usedMB + fileSizeMB <= maxStorage, usedMB, maxStorage);
        }
    }
}
