/*
 * Holds one template record as plain settable properties: text fields default to empty strings,
 * and an active flag sits alongside display text and brushes for showing it.
 */
using Stimulsoft.Report.Dictionary;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Recruitment.Recruitment1
{
    public class TemplateRow
    {
        public string code { get; set; } = "";
        public bool is_active { get; set; }
        public string template_name { get; set; } = "";
        public string category_name { get; set; } = "";
        public string category_code { get; set; } = "";
        public string content_preview { get; set; } = "";
        public string content_full { get; set; } = "";
        public string aname { get; set; } = "";
        public string ename { get; set; } = "";
        /// <summary>
        /// Nothing here keeps active_display or the brushes in step with is_active, so callers must
        /// set them together.
        /// </summary>
        public string active_display { get; set; } = "";
        /// <summary>
        /// The Brushes defaults are frozen shared WPF instances, so assign new brushes instead of
        /// changing these.
        /// </summary>
        public SolidColorBrush active_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush active_fg { get; set; } = Brushes.White;
    }
}
