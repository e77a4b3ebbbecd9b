/*
 * Static pass-through to DatabaseHelper for raw SQL that keeps no state of its own, so overloads
 * may be called in any order. The read overloads differ only in how parameters are passed, while
 * the write overloads and SafeString forward unchanged.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>
    /// İsimlendirme alanı temiz tutmak için thin wrapper. Okuma sorgularında (ExecuteQuery,
    /// ExecuteScalar) UserProjectScope bypass açılır; ExecuteNonQuery doğrudan DatabaseHelper'a gider.
    /// </summary>
    public static class RawDb
    {
        public static DataTable ExecuteQuery(string sql)
        {
            // The using block disposes the bypass once DatabaseHelper returns or throws, so the
            // bypass covers only this single call.
            using (UserProjectScope.Bypass()) return DatabaseHelper.ExecuteQuery(sql);
        }
        public static DataTable ExecuteQuery(string sql, Dictionary<string, object> p)
        {
            using (UserProjectScope.Bypass()) return DatabaseHelper.ExecuteQuery(sql, p);
        }
        /// <summary>
        /// A call with only the SQL string binds to the plain overload above, not to this one with
        /// an empty params array.
        /// </summary>
        public static DataTable ExecuteQuery(string sql, params SqlParameter[] p)
        {
            using (UserProjectScope.Bypass()) return DatabaseHelper.ExecuteQuery(sql, p);
        }
        public static object? ExecuteScalar(string sql)
        {
            using (UserProjectScope.Bypass()) return DatabaseHelper.ExecuteScalar(sql);
        }
        public static object? ExecuteScalar(string sql, Dictionary<string, object> p)
        {
            using (UserProjectScope.Bypass()) return DatabaseHelper.ExecuteScalar(sql, p);
        }
        public static T ExecuteScalar<T>(string sql)
        {
            using (UserProjectScope.Bypass()) return DatabaseHelper.ExecuteScalar<T>(sql);
        }
        public static T ExecuteScalar<T>(string sql, Dictionary<string, object> p)
        {
            using (UserProjectScope.Bypass()) return DatabaseHelper.ExecuteScalar<T>(sql, p);
        }
        /// <summary>
        /// These calls open no bypass, so they run under whatever UserProjectScope state the caller
        /// already has.
        /// </summary>
        public static int ExecuteNonQuery(string sql) => DatabaseHelper.ExecuteNonQuery(sql);
        public static int ExecuteNonQuery(string sql, Dictionary<string, object> p) => DatabaseHelper.ExecuteNonQuery(sql, p);
        public static int ExecuteNonQuery(string sql, params SqlParameter[] p) => DatabaseHelper.ExecuteNonQuery(sql, p);

        public static string? SafeString(string? s) => DatabaseHelper.SafeString(s);
    }
}
