namespace Work_Hub.Organization.Organization2
{
    /// <summary>منصب في تقرير الشواغر — من الهيكل التنظيمي أو من مديري الأقسام.</summary>
    public class VacancyRow
    {
        /// <summary>
        /// Plain data holder for one report row; every string property starts empty rather than
        /// null.
        /// </summary>
        public int Id { get; set; }
        public string PositionTitle { get; set; } = "";
        public int Level { get; set; }
        public string LevelName { get; set; } = "";
        public string DeptName { get; set; } = "";
        public string ParentTitle { get; set; } = "";
        public string EmpName { get; set; } = "";
        public bool IsVacant { get; set; }
        public string Status { get; set; } = "";
        public string Source { get; set; } = "";
    }
}
