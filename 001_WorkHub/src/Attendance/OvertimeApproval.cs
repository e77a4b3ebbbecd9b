using System;
using Work_Hub.Data;

namespace Work_Hub.Attendance
{
    /// <summary>Whether an overtime band needs pre-approval before it pays — governed
    /// entirely by the overtime rule sheet (requires_approval), nothing else. Unreadable
    /// rules default to pre-approval REQUIRED (fail safe: an overtime band is never paid
    /// because the rule could not be read).</summary>
    public static class OvertimeApproval
    {
        public static bool RequiresApproval(string otType)
        {
            try
            {
                // A null type is looked up as "Normal". Single quotes are doubled so the value
                // fits inside the N'...' literal.
                var ot = (otType ?? "Normal").Replace("'", "''");
                // A NULL requires_approval counts as required, and a NULL is_active counts as
                // active.
                var dt = DatabaseHelper.ExecuteQuery(
                    @"
SELECT TOP 1 CASE WHEN ISNULL(LOWER(CONVERT(VARCHAR(10), requires_approval)), '1') IN ('1','true') THEN 1 ELSE 0 END AS req
  FROM overtime_rules
 WHERE ot_type = N'" + ot + @"'
   AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')");
                // No active rule row falls through to true below.
                if (dt.Rows.Count > 0) return Convert.ToInt32(dt.Rows[0]["req"]) == 1;
            }
            catch { }
            return true; // unreadable rule — pre-approval required (fail safe)
        }
    }
}
