/*
 * Holds the sign-in and license decisions as pure functions that the login window calls. Check
 * tests a user row read from the pass table in a fixed order. AfterFailure works out the new
 * failure count and the lock time, and Message turns a result into Arabic or English text.
 * HashPassword and PasswordMatches cover both salted hashes and the older plain pass column.
 * DecideLicense maps whether the subscription was verified, the offline allowance, the end date
 * and the grace days to a plan, a read-only flag and the days left.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Work_Hub.Models;
using Work_Hub.Services;

namespace Work_Hub
{
    /// <summary>
    /// قواعد الدخول التي تطبقها نافذة الدخول: التحقق من مستخدم جدول pass،
    /// وقرار الاشتراك/الترخيص (نشط، مهلة سماح، أو وضع الاستعلام فقط).
    /// </summary>
    public static class LoginRules
    {
        public const int MaxFailedAttempts = 5;
        public static readonly TimeSpan LockDuration = TimeSpan.FromMinutes(15);
        /// <summary>
        /// Used in place of the salt whenever password_salt is null or empty.
        /// </summary>
        private const string DefaultSalt = "_WH_SALT";

        public enum SignInResult { Ok, EmptyUserName, UnknownUser, Inactive, Locked, WrongPassword }

        /// <summary>صف المستخدم كما يُقرأ من جدول pass</summary>
        public sealed class UserRow
        {
            public int Code;
            public string Name = "";
            public string Lev = "";
            public string LegacyPass;
            public string PasswordHash;
            public string PasswordSalt;
            public bool IsActive = true;
            public bool IsDeleted;
            public DateTime? LockedUntil;
            public int FailedCount;
        }

        /// <summary>بصمة كلمة المرور المحفوظة في pass.password_hash (SHA-256 بالملح المحفوظ في password_salt)</summary>
        public static string HashPassword(string password, string salt)
        {
            // A null password is hashed as an empty string. The result is the Base64 text of the
            // 32-byte SHA-256 digest of the UTF-8 bytes of password followed by salt.
            var bytes = SHA256.HashData(Encoding.UTF8.GetBytes((password ?? "") + (string.IsNullOrEmpty(salt) ? DefaultSalt : salt)));
            return Convert.ToBase64String(bytes);
        }

        /// <summary>password_hash إن وُجد، وإلا عمود pass القديم</summary>
        public static bool PasswordMatches(UserRow user, string password)
        {
            password ??= "";
            // A non-blank password_hash always decides the match, and the legacy pass column is
            // then ignored.
            if (!string.IsNullOrWhiteSpace(user.PasswordHash))
                return CryptographicOperations.FixedTimeEquals(
                    Encoding.UTF8.GetBytes(HashPassword(password, user.PasswordSalt)),
                    Encoding.UTF8.GetBytes(user.PasswordHash.Trim()));
            // Legacy path: an exact, case-sensitive comparison with the pass column, with null
            // treated as empty.
            return string.Equals(user.LegacyPass ?? "", password, StringComparison.Ordinal);
        }

        /// <summary>
        /// The order matters. A locked account reports Locked even when the password is right, and
        /// a password is only checked for an active, non-deleted row. A lock whose time equals now
        /// has already expired.
        /// </summary>
        public static SignInResult Check(string userName, string password, UserRow user, DateTime now)
        {
            if (string.IsNullOrWhiteSpace(userName)) return SignInResult.EmptyUserName;
            if (user == null) return SignInResult.UnknownUser;
            if (!user.IsActive || user.IsDeleted) return SignInResult.Inactive;
            if (user.LockedUntil.HasValue && user.LockedUntil.Value > now) return SignInResult.Locked;
            return PasswordMatches(user, password) ? SignInResult.Ok : SignInResult.WrongPassword;
        }

        /// <summary>بعد كلمة مرور خاطئة: عدد المحاولات الجديد، والقفل عند بلوغ الحد</summary>
        public static (int failed, DateTime? lockedUntil) AfterFailure(int failedCount, DateTime now)
        {
            // A negative stored count is treated as 0. For example, 4 earlier failures become 5,
            // which reaches MaxFailedAttempts and locks until now plus 15 minutes, while 0 becomes
            // 1 with no lock. Every failure at or above the limit sets a fresh lock.
            int n = Math.Max(0, failedCount) + 1;
            return (n, n >= MaxFailedAttempts ? now + LockDuration : (DateTime?)null);
        }

        /// <summary>
        /// Language 0 selects Arabic. UnknownUser and WrongPassword fall to the same wildcard text,
        /// so the message never shows which of the two happened.
        /// </summary>
        public static string Message(SignInResult r, int language) => (r, language == 0) switch
        {
            (SignInResult.EmptyUserName, true) => "أدخل اسم المستخدم",
            (SignInResult.EmptyUserName, false) => "Enter the user name",
            (SignInResult.Inactive, true) => "هذا الحساب معطّل، راجع مدير النظام",
            (SignInResult.Inactive, false) => "This account is disabled; contact the administrator",
            (SignInResult.Locked, true) => "الحساب مقفل مؤقتاً بسبب محاولات دخول خاطئة، حاول بعد قليل",
            (SignInResult.Locked, false) => "The account is locked for a while after failed sign-ins; try again later",
            (SignInResult.Ok, _) => "",
            (_, true) => "اسم المستخدم أو كلمة المرور غير صحيحة",
            _ => "Wrong user name or password",
        };

        // ─── الاشتراك والترخيص ───

        public readonly record struct LicenseVerdict(SubscriptionPlan Plan, bool ReadOnly, string ReasonAr, string ReasonEn, int DaysLeft);

        /// <summary>
        /// verified: أجاب خادم الاشتراكات أو وُجد إطار ترخيص محفوظ سليم لهذه الشركة.
        /// today: تاريخ الخادم، أو LicenseCache.EffectiveToday دون اتصال.
        /// offlineAllowed: OfflineTracker لم يتجاوز حد مرات التشغيل دون اتصال.
        /// </summary>
        public static LicenseVerdict DecideLicense(bool verified, string plan, DateTime? subscriptionEnd, int graceDays,
                                                  DateTime today, bool offlineAllowed)
        {
            // The plan is parsed first, so every verdict carries it, including the read-only ones.
            var p = SubscriptionHelper.ParsePlan(plan);
            if (!verified)
                return new LicenseVerdict(p, true, "تعذّر التحقق من الاشتراك", "The subscription could not be verified", 0);
            if (!offlineAllowed)
                return new LicenseVerdict(p, true, "تجاوز البرنامج حد التشغيل دون اتصال بخادم الاشتراكات",
                                          "The program ran offline too many times without reaching the subscription server", 0);
            // With no end date the subscription never lapses, and DaysLeft is int.MaxValue.
            if (subscriptionEnd == null) return new LicenseVerdict(p, false, "", "", int.MaxValue);
            var end = subscriptionEnd.Value.Date;
            int left = (end - today.Date).Days;
            // Negative grace counts as 0. Example: the end is on the 10th with 7 grace days. On
            // the 15th, left is -5 and the program is still writable. From the 18th, since 18 >
            // 17, it becomes read-only.
            if (today.Date > end.AddDays(Math.Max(0, graceDays)))
                return new LicenseVerdict(p, true, $"انتهى الاشتراك في {end:yyyy-MM-dd}", $"The subscription ended on {end:yyyy-MM-dd}", left);
            return new LicenseVerdict(p, false, "", "", left);
        }
    }
}
