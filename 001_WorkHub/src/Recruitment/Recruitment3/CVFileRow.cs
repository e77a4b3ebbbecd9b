/*
 * Holds one row of a CV file list: the file's details for display, a result label with its own
 * background and foreground brushes, and candidate fields filled from AI parsing. Every string
 * property starts empty rather than null, so a row can be shown before any parsing has run.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Recruitment.Recruitment3
{
    public class CVFileRow
    {
        public int num { get; set; }
        public string file_name { get; set; } = "";
        public string full_path { get; set; } = "";
        public string size_display { get; set; } = "";
        public string ext { get; set; } = "";

        // بيانات AI
        public string candidate_name { get; set; } = "";
        public string result_display { get; set; } = "";
        /// <summary>
        /// These initializers run for each new row, so every row gets its own pair of default
        /// brushes and one row's colours can change without affecting another's.
        /// </summary>
        public SolidColorBrush result_bg { get; set; } = ToBrush("#F1F5F9");
        public SolidColorBrush result_fg { get; set; } = ToBrush("#475569");

        // بيانات AI المنظمة
        public string name_ar { get; set; } = "";
        public string name_en { get; set; } = "";
        public string gender { get; set; } = "";
        public string nationality { get; set; } = "";
        public string national_id { get; set; } = "";
        public string birth_date { get; set; } = "";
        public string phone { get; set; } = "";
        public string mobile { get; set; } = "";
        public string email { get; set; } = "";
        public string address { get; set; } = "";
        public string qualification { get; set; } = "";
        public string faculty { get; set; } = "";
        public string grad_year { get; set; } = "";
        public string current_employer { get; set; } = "";
        public string current_title { get; set; } = "";
        public string experience_years { get; set; } = "";
        public string expected_salary { get; set; } = "";
        public string skills { get; set; } = "";
        public string certificates { get; set; } = "";
        public string experience { get; set; } = "";
        public string objective { get; set; } = "";
        /// <summary>
        /// Starts false, and nothing in this class sets it, so the code filling the fields above
        /// must mark the row as parsed.
        /// </summary>
        public bool ai_parsed { get; set; }

        /// <summary>
        /// ColorConverter parses the hex text into a boxed Color, which is cast and wrapped in a
        /// new brush. Malformed text would throw, and only the two fixed literals above are passed
        /// here.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) =>
            new((Color)ColorConverter.ConvertFromString(hex));
    }
}
