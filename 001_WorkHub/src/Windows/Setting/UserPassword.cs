using System;
using System.Security.Cryptography;

namespace Work_Hub.Windows.Setting
{
    /// <summary>
    /// كلمة مرور المستخدم فى جدول pass: تُحفظ مملّحة فى password_hash / password_salt (SHA-256)
    /// ويُفرَّغ العمود القديم pass. الدخول يقارن بالـhash إن وُجد، وإلا بالعمود القديم pass (مثل مدير النظام الافتراضى).
    /// </summary>
    public static class UserPassword
    {
        /// <summary>بصمة جديدة بملح عشوائى، بنفس طريقة شاشة الدخول (LoginRules.HashPassword)</summary>
        public static (string Hash, string Salt) Create(string password)
        {
            string salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            return (LoginRules.HashPassword(password, salt), salt);
        }
    }
}
