/*
 * Keeps a case-insensitive map from employee code to company employee number. The map is loaded
 * from the employees table and reloaded once five minutes have passed since the last load. Get
 * looks up a code, FindCodeByNo searches for an exact number, and Matches tests a partial number;
 * blank input gives "" or false. Invalidate forces the next access to reload.
 */
using System;
using System.Collections.Generic;

namespace Work_Hub.Helpers {
public static class EmployeeNoCache
{
    private static Dictionary<string, string> _map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private static DateTime _loadedAt = DateTime.MinValue;
    private static readonly object _lock = new object();
    private static readonly TimeSpan Ttl = TimeSpan.FromMinutes(5);

    private static Dictionary<string, string> Map
    {
        get
        {
            // The first check skips the lock while the map is fresh, and the repeat check inside
            // it stops a thread that waited on the lock from loading again.
            if (DateTime.Now - _loadedAt < Ttl) return _map;
            lock (_lock)
            {
                if (DateTime.Now - _loadedAt < Ttl) return _map;
                var m = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    var dt = Work_Hub.Data.DatabaseHelper.ExecuteQuery(
                        "SELECT emp_code, ee_no FROM employees WHERE ee_no IS NOT NULL AND LTRIM(RTRIM(ee_no)) <> N''");
                    foreach (System.Data.DataRow r in dt.Rows)
                    {
                        string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                        string no = r["ee_no"]?.ToString()?.Trim() ?? "";
                        if (code.Length > 0 && no.Length > 0) m[code] = no;
                    }
                }
                catch { }
                // Readers already holding the previous dictionary keep a complete map, because a
                // new one replaces it instead of being cleared.
                _map = m;
                _loadedAt = DateTime.Now;
                return _map;
            }
        }
    }

    /// <summary>Exact employee number -> emp_code.</summary>
    public static string FindCodeByNo(string eeNo)
    {
        string needle = eeNo?.Trim() ?? "";
        if (needle.Length == 0) return "";
        // Scans every entry; if two codes share a number, the first one enumerated is returned.
        foreach (var kv in Map)
            if (string.Equals(kv.Value, needle, StringComparison.OrdinalIgnoreCase))
                return kv.Key;
        return "";
    }

    public static string Get(string empCode)
    {
        if (string.IsNullOrWhiteSpace(empCode)) return "";
        return Map.TryGetValue(empCode.Trim(), out var no) ? no : "";
    }

    public static bool Matches(string empCode, string query)
    {
        if (string.IsNullOrWhiteSpace(query)) return false;
        string no = Get(empCode);
        // For example, the number "A1023" matches the query " 102 " once the query is trimmed.
        return no.Length > 0 && no.IndexOf(query.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
    }

    public static void Invalidate() { _loadedAt = DateTime.MinValue; }
}
}
