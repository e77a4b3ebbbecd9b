using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Work_Hub.Recruitment.Recruitment4
{
    public class CalendarInterview
    {
        /// <summary>
        /// Unset, this stays DateTime.MinValue, the value type's default.
        /// </summary>
        public DateTime interview_date { get; set; }
        /// <summary>
        /// Each string property starts empty rather than null.
        /// </summary>
        public string interview_code { get; set; } = "";
        public string candidate_name { get; set; } = "";
        /// <summary>
        /// The start time is plain text; nothing here parses or validates it.
        /// </summary>
        public string time_from { get; set; } = "";
        public string interview_type { get; set; } = "";
        public string status { get; set; } = "";
    }
}
