/*
 * Holds overtime multipliers and regional display settings loaded from the database in one shared
 * instance, so callers read properties instead of querying. ReloadAll runs the overtime load and
 * then the regional load, stamps LastReload and raises OnReloaded. When a load's query fails, that
 * load falls back to defaults or keeps the earlier values. Creating the instance subscribes
 * ReloadAll to IdleWatcher's periodic reload request, so the cache refreshes on the watcher's
 * timer without outside calls.
 */
using System;
using System.Collections.Generic;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// كاش الإعدادات المركزية
    /// يتم إعادة التحميل الدوري بواسطة IdleWatcher
    /// </summary>
    public class ConfigCache
    {
        private static ConfigCache? _instance;
        /// <summary>
        /// The first read creates the instance, and through its constructor the IdleWatcher
        /// instance and the reload subscription; later reads return the same object.
        /// </summary>
        public static ConfigCache Instance => _instance ?? (_instance = new ConfigCache());

        // ==========================================
        // البيانات المخزنة
        // ==========================================

        /// <summary>معاملات الساعات الإضافية (ot_type -> multiplier)</summary>
        public Dictionary<string, decimal> OvertimeMultipliers { get; private set; } = new();

        /// <summary>طريقة حساب سعر الساعة الإضافية (calculated / fixed)</summary>
        public string OTRateMethod { get; private set; } = "calculated";

        /// <summary>السعر الثابت للساعة الإضافية (عند اختيار fixed)</summary>
        public decimal OTFixedRate { get; private set; }

        /// <summary>آخر وقت تم إعادة تحميل الكاش</summary>
        public DateTime LastReload { get; private set; } = DateTime.MinValue;

        /// <summary>صيغة التاريخ</summary>
        public string DateFormat { get; private set; } = "dd/MM/yyyy";

        /// <summary>صيغة الوقت</summary>
        public string TimeFormat { get; private set; } = "hh:mm tt";

        /// <summary>الرمز العملة</summary>
        public string CurrencySymbol { get; private set; } = "ر.ق";

        /// <summary>عدد الخانات العشرية</summary>
        public int DecimalPlaces { get; private set; } = 2;

        // ==========================================
        // الأحداث
        // ==========================================

        /// <summary>يُطلق عند إعادة تحميل الكاش بنجاح</summary>
        public event Action? OnReloaded;

        // ==========================================
        // الإعدادات
        // ==========================================

        private ConfigCache()
        {
            IdleWatcher.Instance.OnConfigReloadRequested += ReloadAll;
        }

        /// <summary>إعادة تحميل جميع الإعدادات من قاعدة البيانات</summary>
        public void ReloadAll()
        {
            // Both loaders catch their own query errors, so this catch mainly absorbs exceptions
            // thrown by OnReloaded subscribers. LastReload and OnReloaded still advance when a
            // query failed and defaults were kept.
            try
            {
                LoadOvertimeMultipliers();
                LoadRegionalSettings();
                LastReload = DateTime.Now;
                OnReloaded?.Invoke();
            }
            catch
            {
                // لا تُفشل النظام إذا تعذر تحميل الإعدادات
            }
        }

        /// <summary>تحميل معاملات الساعات الإضافية</summary>
        private void LoadOvertimeMultipliers()
        {
            // Built fresh on each reload, so a default-named row removed from the table reverts to
            // these values and other removed names disappear.
            var defaults = new Dictionary<string, decimal>
            {
                ["Normal"] = 1.0m,
                ["Holiday"] = 2.0m,
                ["Night"] = 1.5m,
                ["Emergency"] = 2.5m
            };

            try
            {
                // Rows whose is_active is NULL count as active because ISNULL turns them into '1';
                // values such as 0 or false are excluded.
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT ot_type, multiplier FROM overtime_rules 
                       WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true') ");
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    string type = row["ot_type"]?.ToString()?.Trim() ?? "";
                    // Rows with a blank type or a NULL multiplier are skipped. A row named like a
                    // default, e.g. Holiday at 3.0, overrides the 2.0 default, and unknown names
                    // are added.
                    if (!string.IsNullOrEmpty(type) && row["multiplier"] != DBNull.Value)
                    {
                        defaults[type] = Convert.ToDecimal(row["multiplier"]);
                    }
                }
            }
            catch { /* نستخدم القيم الافتراضية */ }

            // The property gets a whole new dictionary in one assignment, so readers see either
            // the previous table or the complete new one.
            OvertimeMultipliers = defaults;
        }

        /// <summary>تحميل الإعدادات الإقليمية</summary>
        private void LoadRegionalSettings()
        {
            try
            {
                // TOP 1 without ORDER BY takes whichever row the server returns first; ISNULL
                // supplies the same defaults as the property initializers.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT TOP 1 
                        ISNULL(ot_rate_method, 'calculated') AS ot_rate_method,
                        ISNULL(ot_fixed_rate, 0) AS ot_fixed_rate,
                        ISNULL(date_format, 'dd/MM/yyyy') AS date_format,
                        ISNULL(time_format, 'hh:mm tt') AS time_format,
                        ISNULL(currency_symbol, N'ر.ق') AS currency_symbol,
                        ISNULL(decimal_places, 2) AS decimal_places
                    FROM regional_settings 
                    ");

                // With no row, the previous values (or the initial defaults on the first load)
                // stay in place. A conversion error part way through leaves earlier properties
                // updated and later ones unchanged.
                if (dt.Rows.Count > 0)
                {
                    var row = dt.Rows[0];
                    // Lower-casing lets IsFixedOTMode match a stored value such as FIXED.
                    OTRateMethod = row["ot_rate_method"]?.ToString()?.ToLower() ?? "calculated";
                    OTFixedRate = Convert.ToDecimal(row["ot_fixed_rate"]);
                    DateFormat = row["date_format"]?.ToString() ?? "dd/MM/yyyy";
                    TimeFormat = row["time_format"]?.ToString() ?? "hh:mm tt";
                    CurrencySymbol = row["currency_symbol"]?.ToString() ?? "ر.ق";
                    DecimalPlaces = Convert.ToInt32(row["decimal_places"]);
                }
            }
            catch { }
        }

        /// <summary>الحصول على معامل بعد التحقق من وجوده</summary>
        public decimal GetMultiplier(string otType)
        {
            // Types not in the table fall back to 1.5, not the Normal rate of 1.0; e.g.
            // GetMultiplier("Weekend") returns 1.5 unless a row defines it. The lookup is
            // case-sensitive.
            return OvertimeMultipliers.TryGetValue(otType, out var m) ? m : 1.5m;
        }

        /// <summary>هل الطريقة الثابتة مفعلة؟</summary>
        public bool IsFixedOTMode => OTRateMethod == "fixed";
    }
}
