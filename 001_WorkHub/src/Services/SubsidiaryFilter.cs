/*
 * Produces a subsidiary lookup list and SQL fragments that employee reports use to show and filter
 * by subsidiary. Load checks the schema for an employees.subsidiary_id column and a subsidiaries
 * table, then lists active, non-deleted subsidiaries after an "All" entry with an empty Id. Its
 * has flag is then passed to Select, Join and Where. When the schema lacks either part, these emit
 * placeholder columns and add no join or filter. Join names the table sub and expects employees
 * aliased e.
 */
using System.Collections.Generic;
using System.Data;
using Work_Hub.Data;

namespace Work_Hub.Services
{
    /// <summary>تصفية الموظفين حسب الشركة الفرعية.</summary>
    public static class SubsidiaryFilter
    {
        /// <summary>هل العمود والجدول موجودان؟ (بدون تحميل القائمة كلها)</summary>
        public static bool HasColumnAndTable()
        {
            try
            {
                var col = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='subsidiary_id'");
                var tbl = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='subsidiaries'");
                // Both the column and the table must exist; TOP 1 keeps each probe to at most one
                // row.
                return col.Rows.Count > 0 && tbl.Rows.Count > 0;
            }
            catch { return false; }
        }

        /// <summary>(خيارات «الكل» + الشركات الفرعية، أكثر من شركة؟، العمود والجدول موجودان؟).</summary>
        public static (List<LookupOption> opts, bool multi, bool has) Load(int language)
        {
            var opts = new List<LookupOption> { new LookupOption { Id = "", Name = language == 0 ? "— الكل —" : "— All —" } };
            bool has = false;
            try
            {
                var cols = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='employees' AND COLUMN_NAME='subsidiary_id'");
                var tbl  = DatabaseHelper.ExecuteQuery("SELECT TOP 1 * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='subsidiaries'");
                has = cols.Rows.Count > 0 && tbl.Rows.Count > 0;
                // Options are loaded whenever the table exists, even if the employees column is
                // missing.
                if (tbl.Rows.Count > 0)
                {
                    string sn = language == 0 ? "aname" : "ename";
                    // Flags are compared as lowercase text, so both bit and 'true' values match. A
                    // NULL is_active counts as active and a NULL is_deleted as not deleted.
                    var dt = DatabaseHelper.ExecuteQuery(
                        $@"SELECT code, ISNULL({sn}, aname) AS sub_name
                           FROM subsidiaries
                           WHERE (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true'))
                             AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                           ORDER BY {sn}");
                    foreach (DataRow row in dt.Rows)
                        opts.Add(new LookupOption { Id = row["code"]?.ToString()?.Trim() ?? "", Name = row["sub_name"]?.ToString()?.Trim() ?? "" });
                }
            }
            catch { }
            // The "All" entry is not counted: three options mean two subsidiaries, so multi is
            // true.
            bool multi = opts.Count - 1 > 1;
            return (opts, multi, has);
        }

        /// <summary>SELECT إضافي لجلب الشركة في التقارير.</summary>
        public static string Select(bool has, string sn)
        {
            // Placeholder columns keep the report's column set the same when the schema lacks
            // subsidiaries.
            if (!has) return ", NULL AS subsidiary_id, '' AS subsidiary_name";
            return $", e.subsidiary_id, ISNULL(sub.{sn}, ISNULL(sub.aname, '')) AS subsidiary_name";
        }

        /// <summary>JOIN مع جدول الشركات.</summary>
        public static string Join(bool has) => has ? $"LEFT JOIN subsidiaries sub ON e.subsidiary_id = sub.code" : "";

        /// <summary>شرط WHERE للتصفية.</summary>
        public static string Where(string filterSubsidiaryId, bool has, string alias = "e")
        {
            // An empty id is the "All" choice, so no condition is added.
            if (!has || string.IsNullOrEmpty(filterSubsidiaryId)) return "";
            return $" AND {alias}.subsidiary_id = '{filterSubsidiaryId.Replace("'", "''")}'";
        }
    }
}
