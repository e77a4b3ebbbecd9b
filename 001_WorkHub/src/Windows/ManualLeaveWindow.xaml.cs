/*
 * Modal dialog that collects the details of a leave after an employee's status was changed to on
 * leave, and hands them back through public properties. The constructor sets direction, theme and
 * text, shows the employee, defaults the start date, and fills the leave-type list from the
 * leave_types table. BtnSave_Click validates the inputs, copies them into the properties and sets
 * DialogResult to true. Cancel sets it to false and leaves the properties at their defaults, so
 * the properties carry entered data only after a true result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Work_Hub.Data;
using Work_Hub.Tools;

namespace Work_Hub.Windows
{
    public partial class ManualLeaveWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout, and any other value selects English.
        /// </summary>
        private readonly int _language;

        /// <summary>كود نوع الإجازة المختار</summary>
        public int LeaveTypeCode { get; private set; }
        /// <summary>تاريخ البداية</summary>
        public DateTime StartDate { get; private set; }
        /// <summary>تاريخ النهاية (اختياري)</summary>
        public DateTime? EndDate { get; private set; }
        /// <summary>سبب الإجازة (اختياري)</summary>
        public string Reason { get; private set; } = "";

        public ManualLeaveWindow(int language, string empCode, string empName)
        {
            InitializeComponent();
            _language = language;

            FlowDirection = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            ApplyTheme(App.IsDarkMode);
            ApplyLanguage();

            // With a blank name only the code is shown: empName "" and empCode "E12" give "E12",
            // while a non-blank name gives "Name (E12)".
            txtEmpName.Text = string.IsNullOrWhiteSpace(empName) ? empCode : $"{empName} ({empCode})";

            // افتراضي: اليوم
            dpStart.SelectedDate = DateTime.Today;

            LoadLeaveTypes();
        }

        private void LoadLeaveTypes()
        {
            try
            {
                // The column name is interpolated into the SQL, but it is always one of these two
                // fixed literals and never caller input.
                string nameCol = _language == 0 ? "aname" : "ename";
                // NULLIF turns an empty name into NULL and ISNULL then falls back to aname. An
                // English row with a blank or missing ename therefore still shows its Arabic name.
                // Rows come back ordered by code.
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, ISNULL(NULLIF({nameCol}, ''), aname) AS nm FROM leave_types ORDER BY code");

                var items = new List<object>();
                foreach (DataRow r in dt.Rows)
                {
                    // Rows without a code are skipped, because Convert.ToInt32 cannot turn DBNull
                    // into a leave-type id.
                    if (r["code"] == DBNull.Value) continue;
                    items.Add(new LookupOption { Id = Convert.ToInt32(r["code"]), Name = r["nm"]?.ToString() ?? "" });
                }

                cmbLeaveType.ItemsSource = items;
                // The first type is preselected so Save works without touching the list. With no
                // rows nothing is selected, and Save then asks for a type.
                if (items.Count > 0) cmbLeaveType.SelectedIndex = 0;
            }
            catch { /* القائمة فارغة — يعرض المستخدم خطأ عند الحفظ */ }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in a fixed order and stop at the first failure: type, then start date,
            // then date order.
            if (cmbLeaveType.SelectedValue == null)
            {
                msgs.Show(_language == 0 ? "يرجى اختيار نوع الإجازة" : "Please select the leave type");
                return;
            }
            if (dpStart.SelectedDate == null)
            {
                msgs.Show(_language == 0 ? "يرجى اختيار تاريخ البداية" : "Please select the start date");
                return;
            }
            // An empty end date passes this check. With a start on the 10th, an end on the 9th is
            // rejected while an end on the 10th is allowed.
            if (dpEnd.SelectedDate != null && dpEnd.SelectedDate < dpStart.SelectedDate)
            {
                msgs.Show(_language == 0
                    ? "تاريخ النهاية لا يمكن أن يكون قبل تاريخ البداية"
                    : "End date cannot be before the start date");
                return;
            }

            // The properties are written only after every check passes, so a failed attempt leaves
            // no partial values.
            LeaveTypeCode = Convert.ToInt32(cmbLeaveType.SelectedValue);
            StartDate = dpStart.SelectedDate.Value;
            EndDate = dpEnd.SelectedDate;
            Reason = txtReason.Text?.Trim() ?? "";

            // Setting DialogResult requires the window to have been opened with ShowDialog, and
            // WPF throws otherwise.
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only while the left button is still pressed, because WPF's
            // DragMove throws when it is not.
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>تطبيق نمط ليلي/نهاري — يضبط موارد الفرشاة فقط؛ الـ XAML يقرأها بـ DynamicResource</summary>
        public void ApplyTheme(bool isDarkMode)
        {
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#1E293B");
                Resources["LabelBrush"] = TB("#94A3B8");
                Resources["ValueBrush"] = TB("#E2E8F0");
                Resources["InputBg"] = TB("#334155");
                Resources["InputBorder"] = TB("#475569");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#FFFFFF");
                Resources["LabelBrush"] = TB("#64748B");
                Resources["ValueBrush"] = TB("#1E293B");
                Resources["InputBg"] = TB("#F8FAFC");
                Resources["InputBorder"] = TB("#E2E8F0");
            }
        }

        /// <summary>
        /// Builds a new brush from a hex string. The types are fully qualified because
        /// System.Windows.Media is not imported in this file.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            if (_language == 0) // عربي
            {
                txtTitle.Text = "🌴 تسجيل إجازة";
                txtSubtitle.Text = "غيّرت حالة الموظف إلى «في إجازة». اختر نوع الإجازة والتواريخ ليتم تسجيلها في الإجازات.";
                lblEmp.Text = "👤 الموظف";
                lblType.Text = "🗂 نوع الإجازة *";
                lblStart.Text = "📅 من تاريخ *";
                lblEnd.Text = "📅 إلى تاريخ (اختياري)";
                lblReason.Text = "📝 السبب (اختياري)";
                txtWarn.Text = "⚠ ستُسجَّل إجازةً معتمدة بدون تسجيل عودة، فيبقى الموظف «في إجازة» حتى تسجّل رجوعه.";
                btnSave.Content = "💾 تسجيل";
                btnCancel.Content = "إلغاء";
            }
            else // English
            {
                txtTitle.Text = "🌴 Record Leave";
                txtSubtitle.Text = "You changed the employee status to \"On Leave\". Choose the leave type and dates to record it in Leaves.";
                lblEmp.Text = "👤 Employee";
                lblType.Text = "🗂 Leave Type *";
                lblStart.Text = "📅 From *";
                lblEnd.Text = "📅 To (optional)";
                lblReason.Text = "📝 Reason (optional)";
                txtWarn.Text = "⚠ It will be recorded as an approved leave with no return, so the employee stays \"On Leave\" until you record the return.";
                btnSave.Content = "💾 Record";
                btnCancel.Content = "Cancel";
            }
        }
    }
}
