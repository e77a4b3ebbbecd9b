/*
 * Maps free-text employment and accommodation entries, in English or Arabic, onto a small set of
 * tags, tidies location text, and turns tags back into English or Arabic labels. The normalizers
 * return a constant or an empty string, and the label methods show any other value, empty
 * included, as "Not set".
 */
using System.Text.RegularExpressions;

namespace Work_Hub.Employee.Employee2
{
    /// <summary>
    /// Classification constants for Operatives vs Staff, and
    /// Company vs Self accommodation.
    /// </summary>
    public static class EmployeeHousing
    {
        /// <summary>
        /// The label methods compare against these with exact, case-sensitive equality.
        /// </summary>
        public const string Operative = "Operative";
        public const string Staff     = "Staff";
        public const string Company   = "Company";
        public const string Self      = "Self";

        // ── NORMALISE ──

        public static string NormalizeEmploymentType(string v)
        {
            var u = (v ?? "").Trim().ToUpperInvariant();
            if (u.Length == 0) return "";
            // Operative is tested first, so an entry matching both lists, such as "OPS ADMIN",
            // becomes Operative.
            if (u.StartsWith("OPERAT") || u.StartsWith("OPS") || u.Contains("LABOU") || u.Contains("LABOR") || u.Contains("WORKER") || u.Contains("تشغيل") || u.Contains("عمال")) return Operative;
            if (u.StartsWith("STAFF") || u.Contains("ADMIN") || u.Contains("OFFICE") || u.Contains("موظف") || u.Contains("إدار") || u.Contains("ادار")) return Staff;
            // Anything outside that vocabulary is rejected, not guessed at.
            return "";
        }

        public static string NormalizeAccommodationType(string v)
        {
            var u = (v ?? "").Trim().ToUpperInvariant();
            if (u.Length == 0) return "";
            if (u.Contains("COMPANY") || u.Contains("CAMP") || u.Contains("شرك")) return Company;
            // Company is tested first, so "COMPANY OWN" yields Company; the leading space in "
            // OWN" lets "MY OWN" match while "TOWN" does not.
            if (u.Contains("SELF") || u.StartsWith("OWN") || u.Contains(" OWN") || u.Contains("PRIVATE") || u.Contains("خاص") || u.Contains("شخص")) return Self;
            return "";
        }

        /// <summary>Trims and collapses runs of whitespace to a single space, capped at 100 characters.</summary>
        public static string CleanLocation(string v)
        {
            var s = Regex.Replace((v ?? "").Trim(), @"\s+", " ");
            // The cap applies after collapsing, so "  Block   7\tWest " becomes "Block 7 West"
            // before its length is checked.
            return s.Length > 100 ? s.Substring(0, 100) : s;
        }

        // ── HUMAN-FACING LABELS ──

        public static string EmploymentLabel(string tag, bool ar)
            => tag == Operative ? (ar ? "عمالة تشغيلية" : "Operatives")
             : tag == Staff     ? (ar ? "موظفون"        : "Staff")
             :                    (ar ? "غير محدد"      : "Not set");

        public static string AccommodationLabel(string tag, bool ar)
            => tag == Company ? (ar ? "سكن الشركة" : "Company accommodation")
             : tag == Self    ? (ar ? "سكن خاص"    : "Self accommodation")
             :                  (ar ? "غير محدد"   : "Not set");
    }
}
