/*
 * Lets a user choose which weekdays are custom days off for one employee, stored as one row per
 * employee code in its own table. The constructor fills the form from the EmployeeScheduleItem it
 * is given. Save deletes any existing row for that code, inserts a fresh one, copies the same
 * values back into the item and calls RefreshSummary so bound views update, then records the
 * change with the sync service when one exists. Follow Schedule deletes the row and clears the
 * item's flags instead. Both actions set IsModified and DialogResult to true and close the window,
 * and because the item is shared by reference, whoever holds it sees the new values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Attendance.Attendance1
{
    /// <summary>
    /// نافذة Custom Off Days - أيام الإجازة الخاصة لموظف
    /// يقرأ الموظف من EmployeeScheduleItem (المستخدم في شاشة الجدول الآن)
    /// </summary>
    public partial class EmployeeOffDaysWindow : Window, IThemeable
    {
        /// <summary>
        /// Every query here filters this table by emp_code, so rows are keyed by employee code.
        /// </summary>
        private const string TABLE_NAME = "employee_off_days";
        /// <summary>
        /// Mutated directly on save or reset, so any other holder of this same object sees the
        /// changes without reloading.
        /// </summary>
        private EmployeeScheduleItem _emp;
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout; any other value selects English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;

        /// <summary>
        /// Stays null when there is no connection string or construction throws; saving and
        /// resetting then skip sync tracking but still write to the database.
        /// </summary>
        private SyncService _syncService;

        /// <summary>
        /// Becomes true only after a successful save or reset, together with DialogResult.
        /// </summary>
        public bool IsModified { get; private set; } = false;

        public EmployeeOffDaysWindow(EmployeeScheduleItem emp, int language = 0)
        {
            // Must run first, because every later line reads or writes named controls created
            // here.
            InitializeComponent();
            _emp = emp;
            _language = language;
            _isDarkMode = App.IsDarkMode;
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // Name fallback: language 0 shows the Arabic name unless it is empty, then the English
            // one; other languages do the reverse. For example, English UI with an empty
            // EnglishName and ArabicName "X" shows "X".
            string name = _language == 0
                ? (string.IsNullOrEmpty(emp.ArabicName) ? emp.EnglishName : emp.ArabicName)
                : (string.IsNullOrEmpty(emp.EnglishName) ? emp.ArabicName : emp.EnglishName);
            txtEmpName.Text = $"{emp.EmpCode} - {name}";
            txtEmpDept.Text = string.IsNullOrEmpty(emp.DeptName) ? "—" : emp.DeptName;
            // ScheduleId 0 means no schedule is assigned, so a localized placeholder is shown
            // instead of ScheduleDisplay.
            txtEmpSchedule.Text = emp.ScheduleId == 0 ? (_language == 0 ? "(لا يوجد جدول)" : "(No schedule)") : emp.ScheduleDisplay;

            chkSat.IsChecked = emp.CustomSatOff;
            chkSun.IsChecked = emp.CustomSunOff;
            chkMon.IsChecked = emp.CustomMonOff;
            chkTue.IsChecked = emp.CustomTueOff;
            chkWed.IsChecked = emp.CustomWedOff;
            chkThu.IsChecked = emp.CustomThuOff;
            chkFri.IsChecked = emp.CustomFriOff;
            txtNotes.Text = emp.CustomOffNotes;

            // The reset button is offered only when a stored override row already exists, since
            // resetting deletes that row.
            btnFollowSchedule.Visibility = emp.HasCustomOffDays ? Visibility.Visible : Visibility.Collapsed;

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            UpdateDaysCount();

            // Runs on Loaded instead of in the constructor; it passes whether a stored row exists,
            // matching the edit-versus-add check in BtnSave_Click.
            Loaded += (s, e) => Services.PermissionGate.ApplyToForm(this, "attendance", _emp.HasCustomOffDays);
        }

        /// <summary>
        /// Recounts on each click so the label follows the current selection.
        /// </summary>
        private void ChkDay_Click(object s, RoutedEventArgs e) { UpdateDaysCount(); }

        private void UpdateDaysCount()
        {
            // IsChecked is a nullable bool, so "== true" counts only checked boxes. For example,
            // Saturday and Friday checked gives "Days off: 2".
            int count = 0;
            if (chkSat.IsChecked == true) count++;
            if (chkSun.IsChecked == true) count++;
            if (chkMon.IsChecked == true) count++;
            if (chkTue.IsChecked == true) count++;
            if (chkWed.IsChecked == true) count++;
            if (chkThu.IsChecked == true) count++;
            if (chkFri.IsChecked == true) count++;

            txtDaysCount.Text = _language == 0 ? $"عدد أيام الإجازة: {count}" : $"Days off: {count}";
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Updating an existing row needs edit rights and creating a new one needs add rights;
            // a refused user gets a message and nothing is written.
            if (_emp.HasCustomOffDays ? !Work_Hub.Services.PermissionGate.CanEdit("attendance") : !Work_Hub.Services.PermissionGate.CanAdd("attendance")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                bool sat = chkSat.IsChecked == true;
                bool sun = chkSun.IsChecked == true;
                bool mon = chkMon.IsChecked == true;
                bool tue = chkTue.IsChecked == true;
                bool wed = chkWed.IsChecked == true;
                bool thu = chkThu.IsChecked == true;
                bool fri = chkFri.IsChecked == true;
                // Null text becomes empty and is trimmed before it is stored.
                string notes = (txtNotes.Text ?? "").Trim();

                // Selecting no day is allowed, but only after confirmation, and declining returns
                // with nothing changed. A saved all-zero row is still an override, meaning seven
                // working days instead of the schedule's days off.
                if (!sat && !sun && !mon && !tue && !wed && !thu && !fri)
                {
                    if (!msk_ask.Show(_language == 0
                        ? "لم تختر أي يوم إجازة. هل تريد المتابعة؟ (سيعني أن الموظف يعمل 7 أيام)"
                        : "You haven't selected any day off. Continue? (employee will work 7 days)")) return;
                }

                // Captured before HasCustomOffDays is forced to true below, because sync tracking
                // needs to know whether a row existed before.
                bool hadOldRow = _emp.HasCustomOffDays;

                // حذف ثم إعادة إدخال في الجدول المنفصل
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM {TABLE_NAME} WHERE emp_code = '{DatabaseHelper.SafeString(_emp.EmpCode)}'");

                // Together with the preceding delete, this leaves a single row for the code. B
                // turns the flags into 1 or 0, notes go in as an N'' Unicode literal, and
                // created_date comes from the server's GETDATE().
                DatabaseHelper.ExecuteNonQuery($@"
                    INSERT INTO {TABLE_NAME} 
                        (emp_code, saturday_off, sunday_off, monday_off, tuesday_off, 
                         wednesday_off, thursday_off, friday_off, notes, created_date)
                    VALUES (
                        '{DatabaseHelper.SafeString(_emp.EmpCode)}', {B(sat)}, {B(sun)}, {B(mon)}, {B(tue)}, 
                        {B(wed)}, {B(thu)}, {B(fri)}, N'{DatabaseHelper.SafeString(notes)}', GETDATE()
                    )");

                // تحديث العنصر في شاشة الجدول
                _emp.HasCustomOffDays = true;
                // Reached only after both statements succeed; any exception jumps to the catch and
                // leaves both the item and the window unchanged.
                _emp.CustomSatOff = sat;
                _emp.CustomSunOff = sun;
                _emp.CustomMonOff = mon;
                _emp.CustomTueOff = tue;
                _emp.CustomWedOff = wed;
                _emp.CustomThuOff = thu;
                _emp.CustomFriOff = fri;
                _emp.CustomOffNotes = notes;
                // These are plain auto-properties that raise nothing when set, so this call is
                // what makes bindings re-read the flags and summary.
                _emp.RefreshSummary();

                if (_syncService != null)
                {
                    // The anonymous object uses the table's column names.
                    var data = new
                    {
                        emp_code = _emp.EmpCode,
                        saturday_off = sat,
                        sunday_off = sun,
                        monday_off = mon,
                        tuesday_off = tue,
                        wednesday_off = wed,
                        thursday_off = thu,
                        friday_off = fri,
                        notes = notes
                    };
                    // hadOldRow decides between update and insert tracking; both record the item's
                    // Id rather than its employee code.
                    if (hadOldRow) _syncService.TrackUpdate(TABLE_NAME, _emp.Id, data, data);
                    else _syncService.TrackInsert(TABLE_NAME, _emp.Id, data);
                }

                // Only reached when nothing above threw.
                IsModified = true;
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // On failure the window stays open, so the user can retry or cancel.
                msgs.Show((_language == 0 ? "خطأ في الحفظ:\n" : "Save error:\n") + ex.Message);
            }
        }

        private void BtnFollowSchedule_Click(object s, RoutedEventArgs e)
        {
            // Reset always needs edit rights and asks for confirmation before anything changes.
            if (!Work_Hub.Services.PermissionGate.CanEdit("attendance")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!msk_ask.Show(_language == 0 ? "هل تريد إلغاء الأيام المخصصة وجعل الموظف يتبع الجدول العام؟" : "Clear custom days and let employee follow the general schedule?")) return;

            try
            {
                // The old flags are kept before being cleared so that the delete record carries
                // the removed values; notes are not included in it.
                bool oldSat = _emp.CustomSatOff, oldSun = _emp.CustomSunOff, oldMon = _emp.CustomMonOff,
                     oldTue = _emp.CustomTueOff, oldWed = _emp.CustomWedOff, oldThu = _emp.CustomThuOff, oldFri = _emp.CustomFriOff;
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM {TABLE_NAME} WHERE emp_code = '{DatabaseHelper.SafeString(_emp.EmpCode)}'");

                // After the delete the item reports no override, so its summary switches to the
                // follows-schedule text.
                _emp.HasCustomOffDays = false;
                _emp.CustomSatOff = _emp.CustomSunOff = _emp.CustomMonOff = false;
                _emp.CustomTueOff = _emp.CustomWedOff = _emp.CustomThuOff = _emp.CustomFriOff = false;
                _emp.CustomOffNotes = "";
                _emp.RefreshSummary();

                if (_syncService != null)
                {
                    // The deleted values are sent with the delete so the sync record describes
                    // what was removed.
                    _syncService.TrackDelete(TABLE_NAME, _emp.Id, new
                    {
                        emp_code = _emp.EmpCode,
                        saturday_off = oldSat,
                        sunday_off = oldSun,
                        monday_off = oldMon,
                        tuesday_off = oldTue,
                        wednesday_off = oldWed,
                        thursday_off = oldThu,
                        friday_off = oldFri
                    });
                }

                IsModified = true;
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                msgs.Show((_language == 0 ? "خطأ:\n" : "Error:\n") + ex.Message);
            }
        }

        /// <summary>
        /// Converts a flag into the 1 or 0 literal used in the INSERT text.
        /// </summary>
        private int B(bool v) => v ? 1 : 0;
        /// <summary>
        /// Closes without setting DialogResult or IsModified, so the caller sees no change.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { Close(); }

        // ========== Theme ==========
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;

            if (isDarkMode)
            {
                // Replaces the window's resource entries under these keys with freshly parsed
                // brushes for the chosen mode.
                Resources["WindowBackgroundBrush"] = Brush("#0F172A");
                Resources["CardBackgroundBrush"] = Brush("#1E293B");
                Resources["FooterBackgroundBrush"] = Brush("#1E293B");
                Resources["TitleForegroundBrush"] = Brush("#F1F5F9");
                Resources["TextForegroundBrush"] = Brush("#CBD5E1");
                Resources["LabelForegroundBrush"] = Brush("#94A3B8");
                Resources["FieldBackgroundBrush"] = Brush("#273548");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = Brush("#F8FAFC");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["FooterBackgroundBrush"] = Brush("#F1F5F9");
                Resources["TitleForegroundBrush"] = Brush("#1E293B");
                Resources["TextForegroundBrush"] = Brush("#475569");
                Resources["LabelForegroundBrush"] = Brush("#64748B");
                Resources["FieldBackgroundBrush"] = Brush("#F8FAFC");
            }

            // The three cards also get their background assigned directly, using the same value as
            // CardBackgroundBrush for each mode.
            var c = _isDarkMode ? Brush("#1E293B") : Brushes.White;
            cardInfo.Background = cardDays.Background = cardNotes.Background = c;
        }

        private SolidColorBrush Brush(string hex)
        {
            // ColorConverter parses the "#RRGGBB" text into a Color; text it cannot parse makes it
            // throw.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }

        // ========== Language ==========
        private void ApplyLanguage()
        {
            // Sets the title, labels, day names and flow direction all together, so these always
            // match the language chosen.
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                Title = "أيام إجازة خاصة";
                txtTitle.Text = "أيام إجازة خاصة";
                txtSubtitle.Text = "تخصيص أيام الإجازة لموظف معين";
                lblEmpName.Text = "الموظف:"; lblEmpDept.Text = "القسم:"; lblEmpSchedule.Text = "الجدول:";
                txtWarning.Text = "هذه الأيام ستُستخدم بدلاً من أيام الإجازة في جدول العمل لهذا الموظف فقط";
                lblDays.Text = "اختر أيام الإجازة الخاصة:";
                lblNotes.Text = "ملاحظات (اختياري):";
                txtFollowSchedule.Text = "يتبع الجدول";
                txtSave.Text = "حفظ"; txtCancel.Text = "إلغاء";
                chkSat.Content = "السبت"; chkSun.Content = "الأحد"; chkMon.Content = "الاثنين";
                chkTue.Content = "الثلاثاء"; chkWed.Content = "الأربعاء"; chkThu.Content = "الخميس"; chkFri.Content = "الجمعة";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                Title = "Custom Off Days";
                txtTitle.Text = "Custom Off Days";
                txtSubtitle.Text = "Customize off days for a specific employee";
                lblEmpName.Text = "Employee:"; lblEmpDept.Text = "Department:"; lblEmpSchedule.Text = "Schedule:";
                txtWarning.Text = "These days will be used instead of the schedule's off days for this employee only";
                lblDays.Text = "Select custom off days:";
                lblNotes.Text = "Notes (optional):";
                txtFollowSchedule.Text = "Follow Schedule";
                txtSave.Text = "Save"; txtCancel.Text = "Cancel";
                chkSat.Content = "Saturday"; chkSun.Content = "Sunday"; chkMon.Content = "Monday";
                chkTue.Content = "Tuesday"; chkWed.Content = "Wednesday"; chkThu.Content = "Thursday"; chkFri.Content = "Friday";
            }
        }
    }
}
