/*
 * Decides whether a save may go ahead by running checks in a fixed order and returning the first
 * one that fails. The order is the calendar day against IdleWatcher's session date, then idle
 * time, then the latest active subscription row, then the current user's is_active flag. The first
 * two read only local state; the last two query the database and report Ok when a query fails.
 * Callers read GuardResponse.ShouldLogout to know whether to end the session and show Message.
 */
using System;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// حارس الاشتراك وحالة الجلسة قبل تنفيذ العمليات الحساسة
    /// </summary>
    public static class SubscriptionGuard
    {
        /// <summary>نتيجة الفحص قبل الحفظ</summary>
        public enum GuardResult
        {
            Ok,                    // المتابعة طبيعياً
            DateChanged,           // تغير اليوم - إعادة تسجيل
            SessionExpired,        // جلسة منتهية
            SubscriptionExpired,   // اشتراك منتهي
            UserDeactivated,       // مستخدم معطل
            DatabaseError          // خطأ في قاعدة البيانات
        }

        /// <summary>نتيجة الفحص مع رسالة مخصصة</summary>
        public class GuardResponse
        {
            public GuardResult Result { get; set; }
            public string Message { get; set; } = "";
            /// <summary>
            /// True for the four failing outcomes that need a new login; Ok and DatabaseError leave
            /// it false.
            /// </summary>
            public bool ShouldLogout => Result == GuardResult.DateChanged ||
                                         Result == GuardResult.SessionExpired ||
                                         Result == GuardResult.SubscriptionExpired ||
                                         Result == GuardResult.UserDeactivated;
        }

        /// <summary>
        /// فحص شامل قبل الحفظ: الجلسة + الاشتراك + حالة المستخدم
        /// </summary>
        public static GuardResponse CheckBeforeSave(int language = 0)
        {
            // 1. فحص تغير اليوم
            if (DateTime.Today != IdleWatcher.Instance.SessionStartDate)
            {
                // Compares with DateTime.Today, so a session opened before midnight fails here on
                // the first save after midnight, even if the watcher's timer has not yet ticked.
                return new GuardResponse
                {
                    Result = GuardResult.DateChanged,
                    Message = language == 0
                        ? "تم اكتشاف تغير اليوم منذ آخر تسجيل دخول.\nيجب إعادة تسجيل الدخول للتأكد من الصلاحيات وحالة الاشتراك."
                        : "Date has changed since last login.\nPlease log in again to verify permissions and subscription status."
                };
            }

            // 2. فحص انتهاء الجلسة بسبب الخمول الطويل
            if (IdleWatcher.Instance.IdleDuration.TotalMinutes >= 60)
            {
                // Uses a 60-minute threshold, half of the watcher's 120-minute automatic logout. A
                // save after e.g. 75 idle minutes is therefore refused here although no automatic
                // logout has fired yet.
                return new GuardResponse
                {
                    Result = GuardResult.SessionExpired,
                    Message = language == 0
                        ? "انتهت صلاحية الجلسة بسبب الخمول.\nيرجى إعادة تسجيل الدخول."
                        : "Session expired due to inactivity.\nPlease log in again."
                };
            }

            // 3. فحص حالة الاشتراك
            try
            {
                // Both helpers catch their own errors and return Ok, so these outer catches only
                // cover exceptions raised outside the helpers' try blocks.
                var subResult = CheckSubscription();
                if (subResult.Result != GuardResult.Ok)
                    return subResult;
            }
            catch { return new GuardResponse { Result = GuardResult.Ok }; }

            // 4. فحص حالة المستخدم
            try
            {
                var userResult = CheckUserStatus(language);
                if (userResult.Result != GuardResult.Ok)
                    return userResult;
            }
            catch { return new GuardResponse { Result = GuardResult.Ok }; }

            return new GuardResponse { Result = GuardResult.Ok };
        }

        /// <summary>
        /// Subscription messages follow App.Language rather than the language argument passed to
        /// CheckBeforeSave.
        /// </summary>
        private static GuardResponse CheckSubscription()
        {
            try
            {
                // جدول subscriptions قد لا يكون موجوداً - نتجاوز الخطأ
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT TOP 1 expiry_date, status 
                    FROM subscriptions 
                    WHERE   (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true'))
                    ORDER BY expiry_date DESC");

                // With no active row, including a table where every row is inactive, the check
                // passes.
                if (dt.Rows.Count == 0)
                    return new GuardResponse { Result = GuardResult.Ok }; // لا يوجد اشتراك محدد

                var row = dt.Rows[0];
                // A NULL status becomes an empty string through DBNull.ToString, not the "active"
                // fallback, and moves on to the date check. The comparison is case-insensitive, so
                // Expired also matches.
                var status = row["status"]?.ToString()?.ToLower() ?? "active";

                if (status == "expired" || status == "suspended")
                {
                    return new GuardResponse
                    {
                        Result = GuardResult.SubscriptionExpired,
                        Message = App.Language == 0
                            ? "انتهت صلاحية اشتراككم. يرجى التواصل مع الإدارة لتجديد الاشتراك."
                            : "Your subscription has expired. Please contact admin for renewal."
                    };
                }

                if (row["expiry_date"] != DBNull.Value)
                {
                    var expiry = Convert.ToDateTime(row["expiry_date"]);
                    // Only dates strictly before today fail: an expiry of today still passes,
                    // while yesterday's expiry returns SubscriptionExpired. Time of day is
                    // ignored.
                    if (expiry.Date < DateTime.Today)
                    {
                        return new GuardResponse
                        {
                            Result = GuardResult.SubscriptionExpired,
                            Message = App.Language == 0
                                ? $"انتهى الاشتراك في {expiry:yyyy-MM-dd}. يرجى التجديد."
                                : $"Subscription expired on {expiry:yyyy-MM-dd}. Please renew."
                        };
                    }
                }
            }
            catch { /* جدول subscriptions قد لا يكون موجوداً */ }

            return new GuardResponse { Result = GuardResult.Ok };
        }

        private static GuardResponse CheckUserStatus(int language)
        {
            try
            {
                // Looks up App.UserCode, which PerformLogout sets to 0; a NULL is_active counts as
                // active.
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT ISNULL(is_active, 1) AS is_active FROM users WHERE Id = {Work_Hub.App.UserCode}");

                // A missing row is reported as UserDeactivated with a not-found message, so it
                // also sets ShouldLogout.
                if (dt.Rows.Count == 0)
                {
                    return new GuardResponse
                    {
                        Result = GuardResult.UserDeactivated,
                        Message = language == 0 ? "حساب المستخدم غير موجود." : "User account not found."
                    };
                }

                // Convert.ToBoolean turns a bit column into true or false. A value it cannot
                // convert throws, and the catch below returns Ok.
                if (!Convert.ToBoolean(dt.Rows[0]["is_active"]))
                {
                    return new GuardResponse
                    {
                        Result = GuardResult.UserDeactivated,
                        Message = language == 0
                            ? "تم تعطيل حسابك. يرجى التواصل مع الإدارة."
                            : "Your account has been deactivated. Please contact admin."
                    };
                }
            }
            catch { }

            return new GuardResponse { Result = GuardResult.Ok };
        }
    }
}
