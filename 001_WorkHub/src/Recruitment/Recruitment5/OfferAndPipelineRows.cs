/*
 * Plain data holders for recruitment screens: an offer list row whose dates, salary and status
 * arrive as ready-to-show strings with a badge color pair, and a pipeline card tied to a candidate
 * and a posting by code.
 */
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Work_Hub.Recruitment.Recruitment5
{
    public class OfferListRow
    {
        public string offer_code { get; set; } = "";
        public string candidate_name { get; set; } = "";
        public string job_title { get; set; } = "";
        public string offer_date { get; set; } = "";
        public string salary_display { get; set; } = "";
        public string status { get; set; } = "";
        public string status_display { get; set; } = "";
        /// <summary>
        /// Badge colors default to gray on white until a status sets them.
        /// </summary>
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.White;
        public string expiry_date { get; set; } = "";
        public string start_date { get; set; } = "";
    }

    /// <summary>Candidate card on the hiring pipeline board</summary>
    public class PipelineCandidate
    {
        public string candidate_code { get; set; } = "";
        public string name { get; set; } = "";
        public string status { get; set; } = "";
        /// <summary>
        /// rating and experience stay 0 when not set.
        /// </summary>
        public int rating { get; set; }
        public int experience { get; set; }
        public string source { get; set; } = "";
        public string posting_code { get; set; } = "";
    }
}
