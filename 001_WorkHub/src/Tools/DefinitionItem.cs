namespace Work_Hub.Tools
{
    /// <summary>صف في شاشة التعريفات: الكود والاسمان، وحقول إضافية تظهر حسب الجدول</summary>
    public class DefinitionItem
    {
        /// <summary>
        /// Row key in whichever table the page edits. Code 0 is ignored by delete.
        /// </summary>
        public int Code { get; set; }
        public string ArabicName { get; set; } = "";
        public string EnglishName { get; set; } = "";

        public int DefaultDays { get; set; }
        public bool IsPaid { get; set; }
        public string url { get; set; } = "";
        public decimal max_score { get; set; }
        public int criteria_type { get; set; }
        public string description { get; set; } = "";
        /// <summary>
        /// Shared slot: parent department, job grade for job_titles, or parent category for
        /// training_categories.
        /// </summary>
        public int ParentCode { get; set; }
        public string Phone { get; set; } = "";
        public string Email { get; set; } = "";
        public decimal MinSalary { get; set; }
        public decimal MaxSalary { get; set; }
        public int Level { get; set; }
        public string Category { get; set; } = "";
        /// <summary>
        /// Category, ExtraText1 and the ExtraBool slots change meaning per table, as mapped in
        /// ConfigureExtraColumns.
        /// </summary>
        public string ExtraText1 { get; set; } = "";
        public decimal DefaultAmount { get; set; }
        public decimal DefaultPercentage { get; set; }
        public decimal MaxPercentage { get; set; }
        public decimal Weight { get; set; }
        public bool ExtraBool1 { get; set; }
        public bool ExtraBool2 { get; set; }
        /// <summary>
        /// 0 means not set and is saved as NULL.
        /// </summary>
        public int JobCategoryId { get; set; }
    }
}
