/*
 * Collects the settings for a bulk change of allowance effective dates and hands them back to the
 * caller without changing any data itself. The caller passes the language plus how many rows are
 * shown and how many are selected; these counts decide which scope option is enabled and appear in
 * the option captions. The user picks a start date, an optional end date and a scope. Apply
 * validates the input, copies the controls into the public properties and closes with DialogResult
 * true, while Cancel closes with false. The properties only hold chosen values after a true
 * result.
 */
using System;
using System.Windows;
using Work_Hub.Tools;

namespace Work_Hub.Windows
{
    public partial class BulkUpdateAllowanceDatesWindow : Window
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value selects English.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Both counts are shown in the scope captions. The selected count also decides whether the
        /// selected-rows scope is enabled or rejected.
        /// </summary>
        private readonly int _totalCount;
        private readonly int _selectedCount;

        /// <summary>التاريخ الجديد الذي سيُطبَّق على تاريخ سريان البدل.</summary>
        public DateTime StartDate { get; private set; }

        /// <summary>هل سيتم تحديث تاريخ النهاية أيضاً؟</summary>
        public bool UpdateEndDate { get; private set; }

        /// <summary>التاريخ الجديد لنهاية السريان (null = فتح البدل بدون نهاية).</summary>
        public DateTime? EndDate { get; private set; }

        /// <summary>true = فقط على الصفوف المحددة، false = على كل الصفوف المعروضة.</summary>
        public bool ApplyToSelectedOnly { get; private set; }

        /// <summary>
        /// The fields must be set before ApplyLanguage runs, because it interpolates both counts
        /// into the radio-button captions.
        /// </summary>
        public BulkUpdateAllowanceDatesWindow(int language, int totalCount, int selectedCount)
        {
            InitializeComponent();

            _language      = language;
            _totalCount    = totalCount;
            _selectedCount = selectedCount;

            FlowDirection  = _language == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            ApplyTheme(App.IsDarkMode);
            ApplyLanguage();

            // افتراضي: بداية السنة الحالية
            dpStart.SelectedDate = new DateTime(DateTime.Today.Year, 1, 1);

            // النطاق: الصفوف المحددة هي الافتراضي إن وُجدت
            if (_selectedCount > 0)
            {
                // For example, with 12 rows shown and 3 selected, the dialog opens on "Selected
                // rows only (3)". With 0 selected, that option is disabled and "All allowances
                // (12)" is checked instead.
                rbSelected.IsEnabled = true;
                rbSelected.IsChecked = true;
            }
            else
            {
                rbSelected.IsEnabled = false;
                rbAll.IsChecked      = true;
            }
        }

        /// <summary>
        /// Enables the end-date picker only while the checkbox is ticked. The null check lets the
        /// handler do nothing if it fires before dpEnd exists, such as while InitializeComponent is
        /// still building the tree.
        /// </summary>
        private void ChkSetEnd_Changed(object sender, RoutedEventArgs e)
        {
            if (dpEnd != null) dpEnd.IsEnabled = chkSetEnd.IsChecked == true;
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // The start date is required. Returning here leaves the dialog open and the properties
            // unchanged.
            if (dpStart.SelectedDate == null)
            {
                msgs.Show(_language == 0 ? "يرجى اختيار تاريخ البداية" : "Please select the start date");
                return;
            }
            // A second guard on the selected-rows scope: it refuses when no rows are selected,
            // even though the constructor disables that option in that case.
            if (rbSelected.IsChecked == true && _selectedCount == 0)
            {
                msgs.Show(_language == 0 ? "لا توجد صفوف محددة" : "No rows selected");
                return;
            }

            StartDate           = dpStart.SelectedDate.Value;
            UpdateEndDate       = chkSetEnd.IsChecked == true;
            // EndDate is null in two cases that the caller must tell apart through UpdateEndDate.
            // When UpdateEndDate is false, existing end dates are to be kept. When it is true and
            // no date was picked, there is to be no end date (open-ended), as the hint text says.
            EndDate             = UpdateEndDate ? dpEnd.SelectedDate : null;
            ApplyToSelectedOnly = rbSelected.IsChecked == true;

            // Setting DialogResult on a window opened with ShowDialog becomes the value ShowDialog
            // returns. The caller should read the properties only after it returns true.
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Lets the user drag the window by its header. The Pressed check matters because DragMove
        /// throws when the left mouse button is not down.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Unlike the help windows, this keeps no theme flag and paints no elements directly; it
        /// only swaps five keyed brushes in the window's resources.
        /// </summary>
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
        /// Uses fully qualified media types because only System.Windows is imported. Each call
        /// parses the hex string into a new brush.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex)
            => new System.Windows.Media.SolidColorBrush(
                   (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Runs after the counts are stored, so the scope captions show the actual numbers, for
        /// example "Selected rows only (3)".
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                txtTitle.Text    = "📅 تحديث تواريخ البدلات";
                txtSubtitle.Text = "سيتم تحديث تاريخ سريان البدلات المختارة ومزامنتها مع السيرفر والأجهزة.";
                lblStart.Text    = "📅 ساري من *";
                lblEnd.Text      = "📅 تحديث تاريخ النهاية أيضاً";
                lblEndHint.Text  = "اترك التاريخ فارغاً مع تفعيل الخيار = بدون تاريخ نهاية (مفتوح).";
                lblScope.Text    = "🎯 النطاق";
                rbAll.Content      = $"كل البدلات المعروضة بالفلتر الحالي ({_totalCount})";
                rbSelected.Content = $"الصفوف المحددة فقط ({_selectedCount})";
                txtWarn.Text           = "⚠ لا يمكن التراجع عن هذه العملية. تأكد من التاريخ والنطاق قبل التطبيق.";
                btnApply.Content       = "💾 تطبيق";
                btnCancel.Content      = "إلغاء";
            }
            else
            {
                txtTitle.Text    = "📅 Update Allowance Dates";
                txtSubtitle.Text = "Effective dates of the chosen allowances will be updated and synced to the server and devices.";
                lblStart.Text    = "📅 Effective From *";
                lblEnd.Text      = "📅 Also update the end date";
                lblEndHint.Text  = "Leave the date empty while enabled = no end date (open).";
                lblScope.Text    = "🎯 Scope";
                rbAll.Content      = $"All allowances in current filter ({_totalCount})";
                rbSelected.Content = $"Selected rows only ({_selectedCount})";
                txtWarn.Text           = "⚠ This action cannot be undone. Confirm the date and scope before applying.";
                btnApply.Content       = "💾 Apply";
                btnCancel.Content      = "Cancel";
            }
        }
    }
}
