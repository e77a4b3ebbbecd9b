/*
 * Drives a page for keeping performance review cycles: listing, searching, creating, editing and
 * deleting rows in the review_cycles table, with text in Arabic or English. The constructor checks
 * access, fills the template combo and the cycle list, then resets the form. Picking a list entry
 * reloads its full row into the form and switches the page into edit mode. Save and delete then
 * act on the cycle code held in that state, and each change is also reported to a sync service
 * when one could be created. Each save or delete ends by reloading the list from the database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Windows;
using Work_Hub.Services;

namespace Work_Hub.Performance.Performance1
{
    public partial class ReviewCyclesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once from App.Language in the constructor; 0 selects Arabic text and right-to-left
        /// layout, any other value selects English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when App.dbConns is empty or the constructor throws, and every tracking call
        /// checks for null first, so the page still works without sync.
        /// </summary>
        private SyncService _syncService;

        /// <summary>
        /// Full unfiltered result of the last LoadData; ApplySearch filters from this list rather
        /// than querying again.
        /// </summary>
        private List<ReviewCycleItem> _allItems = new();
        /// <summary>
        /// Together with _editingCode, decides whether Save updates or inserts and which row Delete
        /// removes; ClearForm resets both.
        /// </summary>
        private bool _isEditing = false;
        private string _editingCode = "";

        public ReviewCyclesPage()
        {
            InitializeComponent();
            // <PERMISSION_GUARD>
            if (!PermissionGate.RequireAccess(this, "performance", true)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "performance");
            // </PERMISSION_GUARD>
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // A failure while creating the sync service is swallowed so the page can still open
            // and edit locally.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // Language runs before the loads because the template names and list labels read
            // _language, and ClearForm runs last so the combos rest on their first items after
            // LoadTemplates has filled the template list.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadTemplates();
            LoadData();
            ClearForm();
        }

        // ==================== LOAD TEMPLATES ====================

        private void LoadTemplates()
        {
            // The first entry, tagged "0", stands for no template; ClearForm and SetTag fall back
            // to index 0, so it is the default choice.
            cmbTemplate.Items.Clear();
            cmbTemplate.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "-- بدون قالب --" : "-- No Template --",
                Tag = "0"
            });

            try
            {
                // Templates are named and sorted by the column for the current language.
                string nameField = _language == 0 ? "aname" : "ename";
                string sql = $"SELECT code, {nameField} as tname FROM review_templates WHERE is_active = 1 ORDER BY {nameField}";
                var dt = DatabaseHelper.ExecuteQuery(sql);

                foreach (System.Data.DataRow row in dt.Rows)
                {
                    cmbTemplate.Items.Add(new ComboBoxItem
                    {
                        Content = row["tname"]?.ToString(),
                        Tag = row["code"]?.ToString()
                    });
                }
            }
            catch { }

            // Any query failure is swallowed above, leaving only the no-template entry, which is
            // still selected here.
            cmbTemplate.SelectedIndex = 0;
        }

        // ==================== LOAD DATA ====================

        private void LoadData()
        {
            try
            {
                // Only the columns the list shows are read here; the dates and template id are
                // fetched per row when an entry is selected.
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT cycle_code, aname, ename, cycle_year, cycle_type, status " +
                    "FROM review_cycles ORDER BY cycle_year DESC, aname");

                _allItems.Clear();
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    string aname = row["aname"]?.ToString() ?? "";
                    string ename = row["ename"]?.ToString() ?? "";
                    string cycleType = row["cycle_type"]?.ToString() ?? "";
                    string status = row["status"]?.ToString() ?? "Planning";
                    // A missing year becomes 0, so such a row lists as "0 • …" and sorts after all
                    // real years in the descending order.
                    int year = row["cycle_year"] == DBNull.Value ? 0 : Convert.ToInt32(row["cycle_year"]);

                    // DisplayName prefers the name in the page language and falls back to the
                    // other one when it is empty; YearType reads, for example, "2024 • Annual" in
                    // English.
                    _allItems.Add(new ReviewCycleItem
                    {
                        Code = row["cycle_code"]?.ToString() ?? "",
                        AName = aname,
                        EName = ename,
                        Year = year,
                        CycleType = cycleType,
                        Status = status,
                        DisplayName = _language == 0
                            ? (string.IsNullOrEmpty(aname) ? ename : aname)
                            : (string.IsNullOrEmpty(ename) ? aname : ename),
                        YearType = $"{year} • {GetTypeLabel(cycleType)}",
                        StatusDisplay = GetStatusLabel(status),
                    });
                }

                // The current search text is applied again, so a reload after save or delete keeps
                // the user's filter.
                ApplySearch();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allItems.Count} دورة" : $"Loaded {_allItems.Count} cycles", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void ApplySearch()
        {
            // Matching is case-insensitive by lowercasing both sides; the year is matched as text,
            // so searching "202" finds every cycle from 2020 to 2029.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            var filtered = string.IsNullOrEmpty(search) ? _allItems :
                _allItems.Where(a => a.AName.ToLower().Contains(search) ||
                                     a.EName.ToLower().Contains(search) ||
                                     a.Year.ToString().Contains(search)).ToList();
            // A new collection is bound on each call, which drops the current list selection.
            lstItems.ItemsSource = new ObservableCollection<ReviewCycleItem>(filtered);
            txtItemCount.Text = _language == 0 ? $"{filtered.Count} دورة" : $"{filtered.Count} cycles";
        }

        private static string GetNextCode()
        {
            try
            {
                var result = DatabaseHelper.ExecuteScalar(
                    "SELECT ISNULL(MAX(CAST(REPLACE(cycle_code,'RC-','') AS INT)), 0) FROM review_cycles");
                return $"RC-{Convert.ToInt32(result) + 1:D4}";
            }
            catch { return "RC-0001"; }
        }

        // ==================== EVENTS ====================

        private void LstItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also exits when the selection is cleared, as ClearForm does, so clearing the form
            // does not reload a row.
            if (lstItems.SelectedItem is not ReviewCycleItem item) return;

            try
            {
                // The whole row is reread by code because the list items do not carry the dates or
                // the template id.
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT * FROM review_cycles WHERE cycle_code = N'{Safe(item.Code)}'");
                if (dt.Rows.Count == 0) return;

                var row = dt.Rows[0];
                // Edit mode and the code are set before the fields are filled, so a later Save
                // updates this row.
                _isEditing = true;
                _editingCode = item.Code;

                txtAName.Text = row["aname"]?.ToString() ?? "";
                txtEName.Text = row["ename"]?.ToString() ?? "";
                txtYear.Text = row["cycle_year"]?.ToString() ?? "";

                // Cycle type
                string ct = row["cycle_type"]?.ToString() ?? "Annual";
                SetTag(cmbCycleType, ct);

                // Status
                string st = row["status"]?.ToString() ?? "Planning";
                SetTag(cmbStatus, st);

                // Template
                string tpl = row["template_id"]?.ToString() ?? "0";
                // If the stored template is inactive or missing from the combo, SetTag selects the
                // no-template entry, and saving then writes 0 as the template id.
                SetTag(cmbTemplate, tpl);

                // Dates
                dpStartDate.SelectedDate = row["start_date"] != DBNull.Value ? Convert.ToDateTime(row["start_date"]) : null;
                dpEndDate.SelectedDate = row["end_date"] != DBNull.Value ? Convert.ToDateTime(row["end_date"]) : null;
                dpSelfDeadline.SelectedDate = row["self_review_deadline"] != DBNull.Value ? Convert.ToDateTime(row["self_review_deadline"]) : null;
                dpManagerDeadline.SelectedDate = row["manager_review_deadline"] != DBNull.Value ? Convert.ToDateTime(row["manager_review_deadline"]) : null;

                UpdateStatus(_language == 0 ? $"تم تحميل: {item.DisplayName}" : $"Loaded: {item.DisplayName}", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The right needed depends on the mode: edit rights to update a loaded cycle, add
            // rights to create one.
            if (!(_isEditing ? PermissionGate.CanEdit("performance") : PermissionGate.CanAdd("performance")))
            { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // One of the two names is enough; only both blank is rejected.
            if (string.IsNullOrWhiteSpace(txtAName.Text) && string.IsNullOrWhiteSpace(txtEName.Text))
            {
                UpdateStatus(_language == 0 ? "أدخل اسم الدورة" : "Enter cycle name", false); return;
            }

            // The year must parse as an integer; any integer passes, as no range is checked.
            if (!int.TryParse(txtYear.Text, out int year))
            {
                UpdateStatus(_language == 0 ? "أدخل السنة (رقم)" : "Enter year (number)", false); return;
            }

            try
            {
                // Safe doubles single quotes and trims, so these values go inside the N'…'
                // literals below; the sync payloads use the raw trimmed text instead.
                string aname = Safe(txtAName.Text);
                string ename = Safe(txtEName.Text);
                string cycleType = (cmbCycleType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Annual";
                string status = (cmbStatus.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Planning";
                // The template tag is placed into the SQL unquoted, so it is expected to be
                // numeric, with "0" meaning no template.
                string templateId = (cmbTemplate.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "0";

                // Each date becomes a quoted yyyy-MM-dd literal or the bare word NULL, so the SQL
                // text below needs no further handling of empty dates.
                string startDate = dpStartDate.SelectedDate.HasValue ? $"'{dpStartDate.SelectedDate:yyyy-MM-dd}'" : "NULL";
                string endDate = dpEndDate.SelectedDate.HasValue ? $"'{dpEndDate.SelectedDate:yyyy-MM-dd}'" : "NULL";
                string selfDl = dpSelfDeadline.SelectedDate.HasValue ? $"'{dpSelfDeadline.SelectedDate:yyyy-MM-dd}'" : "NULL";
                string mgrDl = dpManagerDeadline.SelectedDate.HasValue ? $"'{dpManagerDeadline.SelectedDate:yyyy-MM-dd}'" : "NULL";

                if (_isEditing)
                {
                    string sql = $@"
                        UPDATE review_cycles SET
                            aname = N'{aname}', ename = N'{ename}', cycle_year = {year}, cycle_type = N'{cycleType}',
                            start_date = {startDate}, end_date = {endDate},
                            self_review_deadline = {selfDl}, manager_review_deadline = {mgrDl},
                            template_id = {templateId}, status = N'{status}'
                        WHERE cycle_code = N'{Safe(_editingCode)}'";
                    DatabaseHelper.ExecuteNonQuery(sql);

                    if (_syncService != null)
                    {
                        // The numeric Id is looked up by cycle code because the sync service
                        // tracks rows by Id, not by code.
                        var lid = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM review_cycles WHERE cycle_code = N'{Safe(_editingCode)}'");
                        var s = new { CycleCode = _editingCode, AName = (txtAName.Text ?? "").Trim(), EName = (txtEName.Text ?? "").Trim(), CycleYear = year, CycleType = cycleType, StartDate = dpStartDate.SelectedDate?.ToString("yyyy-MM-dd"), EndDate = dpEndDate.SelectedDate?.ToString("yyyy-MM-dd"), SelfDl = dpSelfDeadline.SelectedDate?.ToString("yyyy-MM-dd"), MgrDl = dpManagerDeadline.SelectedDate?.ToString("yyyy-MM-dd"), TemplateId = templateId, Status = status, IsActive = true };
                        _syncService.TrackUpdate("review_cycles", lid, s, s);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The SQL holds an @code placeholder and is handed to GenerateSequentialCode
                    // with the table, column, "RC-" prefix and width 4; the code it returns is
                    // used as the new cycle's code.
                    string sql = $@"
                        INSERT INTO review_cycles
                            (cycle_code, aname, ename, cycle_year, cycle_type,
                             start_date, end_date, self_review_deadline, manager_review_deadline,
                             template_id, status, is_active, company_id, created_by, Iding, pc_nm)
                        VALUES
                            (@code, N'{aname}', N'{ename}', {year}, N'{cycleType}',
                             {startDate}, {endDate}, {selfDl}, {mgrDl},
                             {templateId}, N'{status}', 1, {App.CompanyId}, {App.UserCode},
                             {App.UserCode}, N'{Safe(Environment.MachineName)}')";
                    string newCode;
                    newCode = DatabaseHelper.GenerateSequentialCode("review_cycles", "cycle_code", "RC-", 4, sql, 0, null);
                    // After an insert the page switches to edit mode on the new code, so pressing
                    // Save again updates this cycle instead of adding a second one.
                    _isEditing = true;
                    _editingCode = newCode;

                    if (_syncService != null)
                    {
                        var lid = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM review_cycles WHERE cycle_code = N'{newCode}'");
                        var s = new { CycleCode = newCode, AName = (txtAName.Text ?? "").Trim(), EName = (txtEName.Text ?? "").Trim(), CycleYear = year, CycleType = cycleType, StartDate = dpStartDate.SelectedDate?.ToString("yyyy-MM-dd"), EndDate = dpEndDate.SelectedDate?.ToString("yyyy-MM-dd"), SelfDl = dpSelfDeadline.SelectedDate?.ToString("yyyy-MM-dd"), MgrDl = dpManagerDeadline.SelectedDate?.ToString("yyyy-MM-dd"), TemplateId = templateId, Status = status, IsActive = true };
                        _syncService.TrackInsert("review_cycles", lid, s);
                    }
                    UpdateStatus(_language == 0 ? $"✅ تم الإضافة ({newCode})" : $"✅ Added ({newCode})", true);
                }

                // Reloading replaces the list source, so the selection is lost, while the form
                // keeps its values and edit state.
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Delete works only on a cycle loaded through the list or just inserted; a cleared
            // form has no code to target.
            if (!_isEditing)
            {
                UpdateStatus(_language == 0 ? "اختر دورة للحذف" : "Select a cycle to delete", false); return;
            }

            bool ar = _language == 0;
            // The prompt shows the Arabic name in Arabic mode and the English name otherwise, so
            // it may show an empty name when only the other one is filled.
            if (MessageBox.Show(
                ar ? $"هل تريد حذف '{txtAName.Text}'؟" : $"Delete '{txtEName.Text}'?",
                ar ? "تأكيد" : "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Warning)
                != MessageBoxResult.Yes) return;

            try
            {
                // The delete is tracked before the row is removed, because the Id lookup needs the
                // row to still exist.
                if (_syncService != null)
                {
                    var lid = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM review_cycles WHERE cycle_code = N'{Safe(_editingCode)}'");
                    _syncService.TrackDelete("review_cycles", lid, new { CycleCode = _editingCode });
                }
                DatabaseHelper.ExecuteNonQuery($"DELETE FROM review_cycles WHERE cycle_code = N'{Safe(_editingCode)}'");
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                // The form is cleared before reloading so edit mode ends and the deleted code
                // cannot be reused by a later Save.
                ClearForm();
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnAddNew_Click(object sender, RoutedEventArgs e)
        {
            ClearForm();
            // A new cycle starts with the current year filled in; everything else is left as
            // ClearForm set it.
            txtYear.Text = DateTime.Now.Year.ToString();
            txtAName.Focus();
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e) => ClearForm();

        /// <summary>
        /// Returns the page to insert mode with every field empty and each combo on its first item.
        /// </summary>
        private void ClearForm()
        {
            _isEditing = false;
            _editingCode = "";
            txtAName.Text = "";
            txtEName.Text = "";
            txtYear.Text = "";
            cmbCycleType.SelectedIndex = 0;
            cmbStatus.SelectedIndex = 0;
            cmbTemplate.SelectedIndex = 0;
            dpStartDate.SelectedDate = null;
            dpEndDate.SelectedDate = null;
            dpSelfDeadline.SelectedDate = null;
            dpManagerDeadline.SelectedDate = null;
            // Clearing the selection raises SelectionChanged with no item, which that handler
            // ignores.
            lstItems.SelectedItem = null;
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e) => ApplySearch();

        // ==================== HELPERS ====================

        private static void SetTag(ComboBox cmb, string tag)
        {
            // Selects the first item whose Tag text equals the given value; with no match it falls
            // back to the first item, so a value unknown to the combo is shown as the default
            // choice.
            for (int i = 0; i < cmb.Items.Count; i++)
            {
                if (cmb.Items[i] is ComboBoxItem ci && ci.Tag?.ToString() == tag)
                {
                    cmb.SelectedIndex = i;
                    return;
                }
            }
            if (cmb.Items.Count > 0) cmb.SelectedIndex = 0;
        }

        /// <summary>
        /// Maps stored cycle type codes to display labels; an unknown code is shown as stored.
        /// </summary>
        private string GetTypeLabel(string type) => type switch
        {
            "Annual" => _language == 0 ? "سنوي" : "Annual",
            "SemiAnnual" => _language == 0 ? "نصف سنوي" : "Semi-Annual",
            "Quarterly" => _language == 0 ? "ربع سنوي" : "Quarterly",
            "Monthly" => _language == 0 ? "شهري" : "Monthly",
            "Probation" => _language == 0 ? "فترة تجربة" : "Probation",
            _ => type
        };

        /// <summary>
        /// Same mapping for status codes; any other value is shown unchanged.
        /// </summary>
        private string GetStatusLabel(string status) => status switch
        {
            "Planning" => _language == 0 ? "تخطيط" : "Planning",
            "Active" => _language == 0 ? "جاري" : "Active",
            "SelfReview" => _language == 0 ? "تقييم ذاتي" : "Self Review",
            "ManagerReview" => _language == 0 ? "تقييم المدير" : "Manager Review",
            "Completed" => _language == 0 ? "مكتمل" : "Completed",
            "Cancelled" => _language == 0 ? "ملغي" : "Cancelled",
            _ => status
        };

        private static string Safe(string text) => (text ?? "").Replace("'", "''").Trim();
        private static SolidColorBrush ToBrush(string hex) =>
            new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the status bar text and a green or red dot; a failure of the toast is swallowed so
        /// the bar still updates.
        /// </summary>
        private void UpdateStatus(string msg, bool isSuccess)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window is modal and owned by the hosting window, so it stays above the
            // page.
            var helpWindow = new ReviewCyclesHelpWindow(_language) { Owner = Window.GetWindow(this) };
            helpWindow.ShowDialog();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the page; its fields, list and edit state are kept.
            this.Visibility = Visibility.Collapsed;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the main desktop window the page closes through that window; otherwise it
            // detaches itself from the content control that hosts it.
            if (Window.GetWindow(this) is Work_Hub.desktop deskWin)
            {
                deskWin.CloseCurrentPage();
            }
            else if (this.Parent is ContentControl cc)
            {
                cc.Content = null;
            }
        }

        // ==================== THEME ====================

        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
            }

            var cardBg = isDarkMode ? ToBrush("#1E293B") : new SolidColorBrush(Colors.White);
            cardList.Background = cardBg;
            cardForm.Background = cardBg;
            cardDates.Background = cardBg;
            cardActions.Background = cardBg;
        }

        // ==================== LANGUAGE ====================

        private void ApplyLanguage()
        {
            // Only Content is changed on the combo items, so the Tag values read by SetTag and
            // BtnSave_Click stay the same in both languages.
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text = ar ? "دورات التقييم" : "Review Cycles";
            txtSubTitle.Text = ar ? "إدارة دورات مراجعة الأداء وجداولها الزمنية" : "Manage performance review cycles & timelines";
            txtAddBtn.Text = ar ? "دورة جديدة" : "New Cycle";

            lblListTitle.Text = ar ? "الدورات" : "Cycles";
            lblFormTitle.Text = ar ? "بيانات الدورة" : "Cycle Details";

            lblAName.Text = ar ? "الاسم بالعربي" : "Arabic Name";
            lblEName.Text = ar ? "الاسم بالإنجليزي" : "English Name";
            lblYear.Text = ar ? "السنة" : "Year";
            lblCycleType.Text = ar ? "نوع الدورة" : "Cycle Type";
            lblStatus.Text = ar ? "الحالة" : "Status";
            lblTemplate.Text = ar ? "القالب" : "Template";

            // Cycle type items
            typeAnnual.Content = ar ? "📅 سنوي" : "📅 Annual";
            typeSemiAnnual.Content = ar ? "📆 نصف سنوي" : "📆 Semi-Annual";
            typeQuarterly.Content = ar ? "📊 ربع سنوي" : "📊 Quarterly";
            typeMonthly.Content = ar ? "🗓️ شهري" : "🗓️ Monthly";
            typeProbation.Content = ar ? "🔍 فترة تجربة" : "🔍 Probation";

            // Status items
            statusPlanning.Content = ar ? "📋 تخطيط" : "📋 Planning";
            statusActive.Content = ar ? "🟢 جاري" : "🟢 Active";
            statusSelfReview.Content = ar ? "📝 تقييم ذاتي" : "📝 Self Review";
            statusManagerReview.Content = ar ? "👔 تقييم المدير" : "👔 Manager Review";
            statusCompleted.Content = ar ? "✅ مكتمل" : "✅ Completed";
            statusCancelled.Content = ar ? "❌ ملغي" : "❌ Cancelled";

            // Dates
            lblDatesTitle.Text = ar ? "التواريخ والمواعيد النهائية" : "Dates & Deadlines";
            lblStartDate.Text = ar ? "تاريخ البداية" : "Start Date";
            lblEndDate.Text = ar ? "تاريخ النهاية" : "End Date";
            lblSelfDeadline.Text = ar ? "موعد التقييم الذاتي" : "Self Review Deadline";
            lblManagerDeadline.Text = ar ? "موعد تقييم المدير" : "Manager Review Deadline";

            // Buttons
            txtSaveBtn.Text = ar ? "حفظ" : "Save";
            txtDeleteBtn.Text = ar ? "حذف" : "Delete";
            txtClearBtn.Text = ar ? "تنظيف" : "Clear";

            // This "Ready" text shows only briefly, because LoadData in the constructor replaces
            // it with the load result or an error.
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
