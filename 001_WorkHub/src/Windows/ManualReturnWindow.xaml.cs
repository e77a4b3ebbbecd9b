/*
 * Shows a modal dialog that asks for the actual date an employee came back from leave, checks it,
 * and returns it through ReturnDate with DialogResult set to true. The constructor lays out the
 * window in the chosen language, applies the app-wide dark or light brushes, fills in the employee
 * and leave details and pre-selects the suggested date. Saving succeeds only for a date after the
 * leave start and no later than today. Cancel sets DialogResult to false, and closing the window
 * any other way leaves it unset; in both cases ReturnDate keeps its default.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Work_Hub.Tools;

namespace Work_Hub.Windows
{
    public partial class ManualReturnWindow : Window
    {
        /// <summary>
        /// Set only by a successful save, so it should be read only when the dialog reports true;
        /// otherwise it stays DateTime.MinValue.
        /// </summary>
        public DateTime ReturnDate { get; private set; }

        /// <summary>
        /// 0 selects right-to-left layout and Arabic text; any other value gives English.
        /// </summary>
        private readonly int     _language;
        private readonly DateTime _leaveStart;

        public ManualReturnWindow(int language, string empCode, string empName,
            DateTime leaveStart, DateTime? leaveEnd, DateTime suggested)
        {
            InitializeComponent();
            _language  = language;
            // The time of day is dropped so the save check compares whole days only.
            _leaveStart = leaveStart.Date;
            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            ApplyTheme(App.IsDarkMode);
            ApplyLanguage();

            // Without a name, only the code is shown.
            txtEmpName.Text = string.IsNullOrWhiteSpace(empName) ? empCode : $"{empName} ({empCode})";
            var from = leaveStart.ToString("dd-MM-yyyy");
            // An open leave with no end date shows a "not set" placeholder in place of the end
            // date.
            var to   = leaveEnd.HasValue ? leaveEnd.Value.ToString("dd-MM-yyyy") : (_language == 0 ? "غير محدد" : "not set");
            txtLeave.Text = _language == 0 ? $"من {from} إلى {to}" : $"From {from} to {to}";
            dpReturn.SelectedDate = suggested.Date;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!dpReturn.SelectedDate.HasValue)
            {
                msgs.Show(_language == 0 ? "يرجى اختيار تاريخ العودة" : "Please select the return date");
                return;
            }
            var d = dpReturn.SelectedDate.Value.Date;
            // The return day is the first working day, so it must fall strictly after the leave
            // start: for a leave starting on the 10th, choosing the 10th is rejected and the 11th
            // passes.
            if (d <= _leaveStart)
            {
                msgs.Show(_language == 0 ? "تاريخ العودة يجب أن يكون بعد بداية الإجازة" : "The return date must be after the start of the leave");
                return;
            }
            // Future dates are refused; today itself is allowed.
            if (d > DateTime.Today)
            {
                msgs.Show(_language == 0 ? "تاريخ العودة لا يمكن أن يكون بعد اليوم" : "The return date cannot be after today");
                return;
            }
            ReturnDate = d;
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) { DialogResult = false; Close(); }
        /// <summary>
        /// Lets the window be dragged by its header; DragMove needs the left button to be down,
        /// hence the check.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); }

        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#1E293B");
                Resources["LabelBrush"]            = TB("#94A3B8");
                Resources["ValueBrush"]            = TB("#E2E8F0");
                Resources["InputBg"]               = TB("#334155");
                Resources["InputBorder"]           = TB("#475569");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#FFFFFF");
                Resources["LabelBrush"]            = TB("#64748B");
                Resources["ValueBrush"]            = TB("#1E293B");
                Resources["InputBg"]               = TB("#F8FAFC");
                Resources["InputBorder"]           = TB("#E2E8F0");
            }
        }

        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush, so each ApplyTheme call replaces the
        /// resources with fresh brushes.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                txtTitle.Text    = "🔙 تسجيل العودة من الإجازة";
                txtSubtitle.Text = "غيّرت حالة الموظف من «في إجازة». حدّد تاريخ عودته الفعلي إلى العمل ليُحتسب في الرواتب والإجازات.";
                lblEmp.Text      = "👤 الموظف";
                lblLeave.Text    = "🌴 الإجازة المفتوحة";
                lblReturn.Text   = "📅 تاريخ العودة الفعلي (أول يوم عمل) *";
                txtWarn.Text     = "⚠ يُحتسب هذا التاريخ في مسير الرواتب: أيام الإجازة تنتهي في اليوم السابق له.";
                btnSave.Content  = "💾 تسجيل"; btnCancel.Content = "إلغاء";
            }
            else
            {
                txtTitle.Text    = "🔙 Record Return from Leave";
                txtSubtitle.Text = "You changed the employee status from \"On Leave\". Enter the actual date of return to work so it is used in payroll and leaves.";
                lblEmp.Text      = "👤 Employee";
                lblLeave.Text    = "🌴 Open leave";
                lblReturn.Text   = "📅 Actual return date (first working day) *";
                txtWarn.Text     = "⚠ This date is used in payroll: the leave ends on the day before it.";
                btnSave.Content  = "💾 Record"; btnCancel.Content = "Cancel";
            }
        }
    }
}
