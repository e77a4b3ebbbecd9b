/*
 * Handles salary entry, assigning a grade from salary bands, the employee photo, the page's
 * command buttons, status messages and theming. The salary lives in both a TextBox and a
 * PasswordBox, kept in step by the shared _syncingSalary flag. _salaryRevealed picks which of the
 * two is visible and whether the totals show digits or a mask. Leaving the salary box runs the
 * grade evaluation, which remembers the last evaluated salary in _lastGradeSalary so an unchanged
 * value is not evaluated again. Status messages go to a toast and to the inline status line with a
 * coloured indicator.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Interfaces;

namespace Work_Hub.Employee.Employee2
{
    public partial class AddEmployeePage : UserControl, IThemeable
    {
        // Salary text change handler
        private void Salary_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Sync to password box
            if (!_syncingSalary && pwdBasicSalary != null)
            {
                // Assigning Password raises PasswordChanged; the flag makes that handler return
                // early instead of writing the same value back into the TextBox and looping.
                _syncingSalary = true;
                pwdBasicSalary.Password = txtBasicSalary.Text;
                _syncingSalary = false;
            }

            // Runs on every text change, including ones written by the password handler while the
            // flag is set.
            UpdateTotalSalaryDisplay();
        }

        // Salary password change handler
        private void PwdBasicSalary_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // A set flag means this change came from Salary_TextChanged copying the text, so
            // copying it back is skipped.
            if (_syncingSalary) return;
            _syncingSalary = true;
            txtBasicSalary.Text = pwdBasicSalary.Password;
            _syncingSalary = false;

            UpdateTotalSalaryDisplay();
        }

        private void UpdateTotalSalaryDisplay()
        {
            // Returns while the total field is not assigned, so no total is written yet.
            if (txtTotalSalary == null) return;

            // Blank or non-numeric text counts as 0, and parsing follows the current culture.
            var parsed = decimal.TryParse(txtBasicSalary.Text, out var val);
            var basic = parsed ? val : 0m;

            // With a salary of 12500, "N2" gives "12,500.00" in a culture that groups with commas;
            // while hidden, only the fixed mask is shown.
            txtTotalSalary.Text = _salaryRevealed
                ? basic.ToString("N2")
                : "••••••";

            // Grand Total mirrors the entered basic salary until a Grand Total has been set.
            if (txtGrandTotalSalary != null)
            {
                // A zero _grandTotalSalary falls back to the basic figure: with basic 8000 the
                // grand total shows 8,000.00, and once it is set to 9500 it shows 9,500.00
                // whatever basic is.
                var grand = _grandTotalSalary > 0 ? _grandTotalSalary : basic;
                txtGrandTotalSalary.Text = _salaryRevealed
                    ? grand.ToString("N2")
                    : "••••••";
            }
        }

        // Current basic salary as a number (0 when blank/invalid).
        private decimal ReadBasicSalary()
        {
            return decimal.TryParse(txtBasicSalary.Text, out var v) ? v : 0m;
        }

        // Salary box lost focus: set the grade from the band that covers this salary.
        // Runs only when the salary value has changed since the last evaluation.
        private void Salary_LostFocus(object sender, RoutedEventArgs e)
        {
            ApplyGradeFromSalary();
        }

        // Evaluate the salary against its company's bands and, when the grade actually
        // differs, switch the Grade selection and note it in the status line. When no
        // band covers the salary, the grade is left alone and a warning is shown.
        private void ApplyGradeFromSalary()
        {
            var salary = ReadBasicSalary();
            // The salary is recorded before the validity checks, so a blank or zero value also
            // counts as evaluated and tabbing out again does nothing.
            if (salary == _lastGradeSalary) return;
            _lastGradeSalary = salary;

            if (salary <= 0 || _gradeBands.Count == 0) return;

            // With no grade selected, 0 is passed to Pick as the current grade.
            int current = cmbJobGrade.SelectedValue != null ? Convert.ToInt32(cmbJobGrade.SelectedValue) : 0;
            var band = Work_Hub.Services.JobGradeBands.Pick(_gradeBands, salary, current);
            if (band == null)
            {
                UpdateStatus(_language == 0
                    ? "⚠️ الراتب الأساسي خارج نطاق جميع الدرجات المحددة، ولم تتغير الدرجة"
                    : "⚠️ The basic salary is outside all defined grade ranges; the grade was not changed", false);
                return;
            }
            // When the chosen band already matches the selection, nothing changes and no status is
            // shown.
            if (band.Code == current) return;

            cmbJobGrade.SelectedValue = band.Code;
            var gradeName = band.Name(_language == 0);
            UpdateStatus(_language == 0
                ? $"حُددت الدرجة «{gradeName}» تلقائيًا حسب الراتب الأساسي"
                : $"Grade \"{gradeName}\" was selected automatically from the basic salary", true);
        }

        private void BtnToggleSalary_Click(object sender, RoutedEventArgs e)
        {
            // The PasswordBox and TextBox already hold the same value through the sync handlers,
            // so switching visibility loses nothing.
            _salaryRevealed = !_salaryRevealed;
            if (_salaryRevealed)
            {
                txtBasicSalary.Visibility = Visibility.Visible;
                pwdBasicSalary.Visibility = Visibility.Collapsed;
                btnToggleSalary.Content = _language == 0 ? "🙈 إخفاء المرتب" : "🙈 Hide Salary";
                txtBasicSalary.Focus();
            }
            else
            {
                txtBasicSalary.Visibility = Visibility.Collapsed;
                pwdBasicSalary.Visibility = Visibility.Visible;
                btnToggleSalary.Content = _language == 0 ? "👁 إظهار المرتب" : "👁 Show Salary";
            }
            // Redraws the totals so they match the new revealed or masked state.
            UpdateTotalSalaryDisplay();
        }

        // Picks the employee photo, uploads it to the server and stores the returned
        // server path, then downloads it back for the preview.
        private async void BtnSelectPhoto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The trimmed employee code is passed as the entity id, or an empty string when
                // the text is null.
                var res = await Work_Hub.Services.FileUploadHelper.PickAndUploadAsync(
                    Work_Hub.Services.FileUploadHelper.ImagesFilter(),
                    Work_Hub.Services.FileUploadHelper.PickerTitle("اختر صورة الموظف", "Select Employee Photo"),
                    category: "employee_photo",
                    entityId: txtEmpCode.Text?.Trim() ?? "");
                // A cancelled or failed upload leaves the current photo and path as they were.
                if (res.Cancelled || !res.Success) return;

                // The server path is kept even if the preview download below fails; in that case
                // _selectedPhoto keeps its previous bytes.
                _photoPath = res.ServerPath;
                try
                {
                    var cache = new Work_Hub.Services.FileCacheService(null);
                    var bytes = await cache.GetOrDownloadAsync(res.ServerPath);
                    _selectedPhoto = bytes;
                    LoadPhotoFromBytes(_selectedPhoto);
                }
                catch { /* uploaded fine; preview download is best-effort */ }
            }
            catch (Exception ex)
            {
                // Failures while picking or uploading are reported in the status line rather than
                // thrown from the async void handler.
                UpdateStatus(ex.Message, false);
            }
        }

        private void BtnRemovePhoto_Click(object sender, RoutedEventArgs e)
        {
            // Clears both the preview bytes and the stored server path, so a save afterwards has
            // no photo.
            _selectedPhoto = null;
            _photoPath = null;
            imgPhoto.Source = null;
            txtPhotoPlaceholder.Visibility = Visibility.Visible;
            btnRemovePhoto.Visibility = Visibility.Collapsed;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Save and Save-New differ only in the flag passed to SaveEmployee.
            SaveEmployee(true);
        }

        private void BtnSaveNew_Click(object sender, RoutedEventArgs e)
        {
            SaveEmployee(false);
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearForm();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            ClosePage();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            ClosePage();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Only hides this control; the entered form data stays in place.
            this.Visibility = Visibility.Collapsed;
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var help = new Work_Hub.Windows.AddEmployeeHelpWindow(_language, _isEditMode)
            {
                Owner = Window.GetWindow(this)
            };
            help.ShowDialog();
        }

        private void ClosePage()
        {
            var window = Window.GetWindow(this);
            // Inside the desktop host the page is closed through its page mechanism; otherwise a
            // standalone window is closed, and with no window the control is detached from a
            // hosting ContentControl.
            if (window is desktop desktop)
            {
                desktop.CloseCurrentPage();
            }
            else if (window != null)
            {
                window.Close();
            }
            else
            {
                var contentControl = this.Parent as ContentControl;
                if (contentControl != null)
                {
                    contentControl.Content = null;
                }
            }
        }

        private void UpdateStatus(string message, bool isSuccess)
        {
            // Any toast error is swallowed so the inline status line below still updates.
            try { Work_Hub.Helpers.Toast.Status(this, message, isSuccess); } catch { }
            txtStatus.Text = message;
            // Green marks success and red marks failure or warning.
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Stores the mode in _isDarkMode, then swaps the brushes below.
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                // Replacing these resource entries updates every element that uses the keys as
                // dynamic resources, so the whole page restyles without touching each control.
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
                Resources["GridAltRowBrush"] = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
                Resources["GridAltRowBrush"] = ToBrush("#E2E8F0");
            }
        }

        private SolidColorBrush ToBrush(string hex)
        {
            // The hex text must be a form ColorConverter accepts, or the conversion throws.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }
    }
}
