/*
 * Plain data holders for the training screens: course cards carrying display text and colour
 * brushes, employee rows for enrolment that notify bindings only when their selection flag
 * changes, and calendar course entries.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Work_Hub.Training.Training2
{
    /// <summary>Course card item</summary>
    public class CourseItem
    {
        public string course_code     { get; set; } = "";
        public string name            { get; set; } = "";
        public string date_display    { get; set; } = "";
        public string status_display  { get; set; } = "";
        public string enroll_text     { get; set; } = "";
        public int    max_p           { get; set; }
        public int    enrolled        { get; set; }
        /// <summary>
        /// Defaults are the predefined WPF brushes, so a card shows white background, black text
        /// and grey status unless colours are assigned.
        /// </summary>
        public SolidColorBrush bg     { get; set; } = Brushes.White;
        public SolidColorBrush fg     { get; set; } = Brushes.Black;
        public SolidColorBrush status_color { get; set; } = Brushes.Gray;
    }

    /// <summary>แถว กม. ในหน้า Enroll</summary>
    public class EmpEnrollRow : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only by is_selected; the other properties never fire it, so changing them after
        /// binding does not refresh the view.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        public string emp_code       { get; set; } = "";
        public string emp_no         { get; set; } = "";
        public string emp_name       { get; set; } = "";
        public string dept_name      { get; set; } = "";
        public string job_name       { get; set; } = "";
        public string dept_code      { get; set; } = "";
        public string already_icon   { get; set; } = "";
        public bool already_enrolled { get; set; }

        private bool _sel;
        public bool is_selected
        {
            get => _sel;
            // Fires on every set, even when the value is unchanged.
            set { _sel = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(is_selected))); }
        }
    }

    /// <summary>Course on the training calendar</summary>
    public class CalCourse
    {
        public string CourseCode { get; set; } = "";
        public string Name { get; set; } = "";
        public DateTime Start { get; set; }
        /// <summary>
        /// Nullable, so a course can carry no end date.
        /// </summary>
        public DateTime? End { get; set; }
        /// <summary>
        /// New entries start as "Planned" until a status is assigned.
        /// </summary>
        public string Status { get; set; } = "Planned";
        public int Enrolled { get; set; }
    }
}
