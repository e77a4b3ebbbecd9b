/*
 * Holds one candidate's match result as plain settable data: rank, numeric and display score,
 * candidate details, recommendation, and display text for strengths and gaps.
 */
using System.Runtime.CompilerServices;

namespace Work_Hub.Recruitment.Recruitment3
{
    public class MatchRow
    {
        public int Rank { get; set; }
        /// <summary>
        /// Nothing here derives this text from Score, so whoever fills a row must set both.
        /// </summary>
        public string ScoreDisplay { get; set; } = "";
        public int Score { get; set; }
        public string CandidateCode { get; set; } = "";
        public string Name { get; set; } = "";
        public string CurrentTitle { get; set; } = "";
        public int ExperienceYears { get; set; }
        public string Recommendation { get; set; } = "";
        public string StrengthsDisplay { get; set; } = "";
        public string GapsDisplay { get; set; } = "";
    }
}
