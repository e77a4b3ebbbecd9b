/*
 * Counts app starts in offline mode in a per-user registry value and caps them at 15.
 * RegisterOfflineStart increments and stores the counter, then reports whether the new count is
 * within the cap; ResetCounter writes 0. The value is stored as base64 text, a '|', and the first
 * 16 hex characters of a SHA-256 hash over the text plus SALT. Reads whose check fails count as 0.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Work_Hub.Services
{
    public static class OfflineTracker
    {
        private const string REG_KEY = @"SOFTWARE\Whisper solution\Work_Hub_HR.13";
        private const string REG_VAL = "AppSessionData";
        private const string SALT = "<offline-counter-salt>";
        private const int MAX_OFFLINE = 15;

        private static string Encrypt(string text)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(text + SALT));
            var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
            return $"{base64}|{Convert.ToHexString(hash)[..16]}";
        }

        private static string Decrypt(string encrypted)
        {
            try
            {
                // Only the base64 part is decoded; the check is left to Verify.
                var parts = encrypted.Split('|');
                if (parts.Length != 2) return "";
                var base64 = parts[0];
                return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            }
            catch { return ""; }
        }

        private static bool Verify(string encrypted)
        {
            try
            {
                var parts = encrypted.Split('|');
                if (parts.Length != 2) return false;
                var base64 = parts[0];
                var hash = parts[1];
                var text = Encoding.UTF8.GetString(Convert.FromBase64String(base64));
                // The hash is recomputed from the decoded text and compared with the stored
                // prefix.
                var computed = SHA256.HashData(Encoding.UTF8.GetBytes(text + SALT));
                return Convert.ToHexString(computed)[..16] == hash;
            }
            catch { return false; }
        }

        /// <summary>
        /// A missing key, wrong format, failed check or non-numeric text all yield 0.
        /// </summary>
        private static int ReadCounter()
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(REG_KEY);
                var val = key?.GetValue(REG_VAL)?.ToString();
                if (string.IsNullOrEmpty(val)) return 0;
                if (!Verify(val)) return 0;
                var raw = Decrypt(val);
                return int.TryParse(raw, out int n) ? n : 0;
            }
            catch { return 0; }
        }

        private static void WriteCounter(int count)
        {
            try
            {
                using var key = Registry.CurrentUser.CreateSubKey(REG_KEY);
                var encrypted = Encrypt(count.ToString());
                key.SetValue(REG_VAL, encrypted);
            }
            catch { }
        }

        public static (bool Allowed, int Current, int Max) RegisterOfflineStart()
        {
            // The counter keeps rising past the cap. A stored 15 becomes 16, which returns Allowed
            // false.
            int current = ReadCounter() + 1;
            WriteCounter(current);
            return (current <= MAX_OFFLINE, current, MAX_OFFLINE);
        }

        public static void ResetCounter() => WriteCounter(0);
        public static int GetCurrentCount() => ReadCounter();
    }
}
