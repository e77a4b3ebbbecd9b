using System.Globalization;

namespace Work_Hub.Projects.Projects10;

// صف تقييم مهندس (engineer_evaluations)
public class EngineerEvalRow
{
    /// <summary>
    /// Held in a static field shared by every row, so RatingDisplay follows the last SetLanguage
    /// call for all rows at once. It starts from App.Language when the type is first used.
    /// </summary>
    private static int _lang = App.Language;
    public static void SetLanguage(int lang) => _lang = lang;

    public int DbId { get; set; }
    public string Code { get; set; } = "";
    public string EmpCode { get; set; } = "";
    public string EmployeeName { get; set; } = "";
    public int EvalYear { get; set; }
    public int EvalMonth { get; set; }
    public int ProjectsCount { get; set; }
    public decimal ScheduleScore { get; set; }
    public decimal CostScore { get; set; }
    public decimal QualityScore { get; set; }
    public decimal SafetyScore { get; set; }
    public decimal ReportingScore { get; set; }
    public decimal ProblemScore { get; set; }
    public decimal CollectionScore { get; set; }
    public decimal ScheduleWeight { get; set; }
    public decimal CostWeight { get; set; }
    public decimal QualityWeight { get; set; }
    public decimal SafetyWeight { get; set; }
    public decimal ReportingWeight { get; set; }
    public decimal ProblemWeight { get; set; }
    public decimal CollectionWeight { get; set; }
    public decimal FinalScore { get; set; }
    public string Rating { get; set; } = "";          // Excellent, VeryGood, Good, Acceptable, Weak
    public int DelayedProjects { get; set; }
    public int OpenIssues { get; set; }
    public string MgmtDecision { get; set; } = "";
    public string Notes { get; set; } = "";

    /// <summary>
    /// A zero year is treated as no period and shows "—". Otherwise the month is zero-padded, so
    /// year 2024 and month 3 give "2024-03".
    /// </summary>
    public string PeriodDisplay => EvalYear > 0 ? $"{EvalYear}-{EvalMonth:00}" : "—";
    public string ScheduleDisplay => ScheduleScore.ToString("F2", CultureInfo.InvariantCulture);
    public string CostDisplay => CostScore.ToString("F2", CultureInfo.InvariantCulture);
    public string QualityDisplay => QualityScore.ToString("F2", CultureInfo.InvariantCulture);
    public string FinalDisplay => FinalScore.ToString("F2", CultureInfo.InvariantCulture);
    /// <summary>
    /// Only the five keys the page stores get a label. An empty or unknown key shows "—" here,
    /// whereas the page's RatingText falls back to Weak.
    /// </summary>
    public string RatingDisplay => Rating switch
    {
        "Excellent"  => _lang == 0 ? "ممتاز" : "Excellent",
        "VeryGood"   => _lang == 0 ? "جيد جداً" : "Very Good",
        "Good"       => _lang == 0 ? "جيد" : "Good",
        "Acceptable" => _lang == 0 ? "مقبول" : "Acceptable",
        "Weak"       => _lang == 0 ? "ضعيف" : "Weak",
        _            => "—"
    };
}
