using System;
using System.Security.Cryptography;
using System.Text;

namespace Work_Hub.Windows.Setting
{
    /// <summary>
    /// كلمة مرور المستخدم فى جدول pass: تُحفظ مملّحة فى password_hash / password_salt (SHA-256)
    /// ويُفرَّغ العمود القديم pass. الدخول يقارن بالـhash إن وُجد، وإلا بالعمود القديم pass (مثل مدير النظام الافتراضى).
    /// </summary>
    public static class UserPassword
    {
        public static (string Hash, string Salt) Create(string password)
        {
            string salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            return (Hash(password, salt), salt);
        }

        public static string Hash(string password, string salt)
            => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes((salt ?? "") + (password ?? ""))));

        /// <summary>هل تطابق كلمة المرور المُدخلة ما هو محفوظ للمستخدم؟</summary>
        public static bool Verify(string input, string storedPass, string storedHash, string storedSalt)
        {
            if (!string.IsNullOrEmpty(storedHash))
                return CryptographicOperations.FixedTimeEquals(
                    Encoding.ASCII.GetBytes(Hash(input, storedSalt)), Encoding.ASCII.GetBytes(storedHash));
            return string.Equals(input ?? "", storedPass ?? "", StringComparison.Ordinal);
        }
    }
}
