/*
 * Holds one engineer's role assignment as plain settable properties and derives read-only display
 * text and a role brush from them for the UI. Display text is localized by one language flag
 * shared by every row.
 */
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

namespace Work_Hub.Projects.Projects6
{
    public class ProjectEngineerRow
    {
        /// <summary>
        /// Starts from App.Language when the type is initialized, and SetLanguage changes it for
        /// all rows at once. Zero selects Arabic text and any other value selects English. Rows
        /// read the flag each time a display property is read.
        /// </summary>
        static int _lang = App.Language;
        public static void SetLanguage(int lang) { _lang = lang; }

        public int    DbId         { get; set; }
        public string EmpCode      { get; set; } = "";
        public string EmpName      { get; set; } = "";
        public string RoleCode     { get; set; } = "";
        public string RoleName     { get; set; } = "";
        public string RoleColor    { get; set; } = "#0EA5E9";
        public string Specialty    { get; set; } = "";
        public string Phone        { get; set; } = "";
        public string LicenseNo    { get; set; } = "";
        public int    MaxProjects  { get; set; }
        public bool   IsActive     { get; set; } = true;
        public string HireNote     { get; set; } = "";
        public string Notes        { get; set; } = "";
        public bool   CanApproveReports { get; set; }
        public bool   CanCloseNcr       { get; set; }

        public string ActiveDisplay
            => IsActive ? (_lang != 0 ? "Active" : "نشط") : (_lang != 0 ? "Inactive" : "معطّل");

        public string MaxProjectsDisplay
            => MaxProjects > 0 ? MaxProjects.ToString() : (_lang != 0 ? "Unlimited" : "بلا حد");

        public System.Windows.Media.SolidColorBrush RoleColorBrush
        {
            get
            {
                try
                {
                    // A blank color falls back to "#64748B". An unparseable string such as "blue2"
                    // makes ConvertFromString throw, and the catch returns Gray. Each read builds
                    // a new brush.
                    return new System.Windows.Media.SolidColorBrush(
                        (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(
                            string.IsNullOrWhiteSpace(RoleColor) ? "#64748B" : RoleColor));
                }
                catch { return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray); }
            }
        }
    }
}
