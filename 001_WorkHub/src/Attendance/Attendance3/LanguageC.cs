namespace Work_Hub.Attendance.Attendance3
{
    /// <summary>The program language as App.Language holds it (0 = Arabic).</summary>
    public enum LanguageC
    {
        /// <summary>
        /// The page code compares the language int with 0 directly, not with this member.
        /// </summary>
        arabic = 0
    }
}
