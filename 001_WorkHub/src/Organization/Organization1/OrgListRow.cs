namespace Work_Hub.Organization.Organization1
{
    /// <summary>صف في عرض القائمة للهيكل التنظيمي.</summary>
    public class OrgListRow
    {
        public int Id { get; set; }
        public string level_display { get; set; } = "";
        public string position_title { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string parent_title { get; set; } = "";
        /// <summary>
        /// Kept as display text like the other columns; each defaults to an empty string, never
        /// null.
        /// </summary>
        public string child_count { get; set; } = "";
    }
}
