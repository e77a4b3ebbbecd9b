/*
 * Manages the list of task priority levels: it loads non-deleted rows from task_priorities into a
 * grid, edits one row at a time in a side form, and saves, soft-deletes or prints them. _editId
 * carries the mode. Empty means the form holds a new record, and Save inserts; otherwise it holds
 * the code of the row picked in the grid, and Save updates it and Delete targets it. After every
 * successful write, LoadData rebuilds the list and BtnNew_Click resets the form. Each write is
 * also reported to the sync service when one exists. Printing hands the rows to a shared report
 * preview through static fields on App.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects1
{
    public partial class TaskPrioritiesPage : UserControl, IThemeable
    {
        const string TABLE_NAME = "task_priorities";
        /// <summary>
        /// Language selector: 0 picks Arabic text and right-to-left layout, and any other value
        /// picks English.
        /// </summary>
        int _language;
        bool _isDarkMode;
        readonly ObservableCollection<TaskPriorityItem> _items = new();
        /// <summary>
        /// Code of the row being edited, or empty while the form is in new-record mode.
        /// </summary>
        string _editId = "";
        /// <summary>
        /// Stays null when there is no connection string or its construction throws, and every
        /// Track call is then skipped.
        /// </summary>
        Work_Hub.Services.SyncService? _syncService;

        public TaskPrioritiesPage()
        {
            InitializeComponent();
            // If access is denied the constructor stops here, so no data is loaded and no handlers
            // are prepared.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "projects", autoClose: true)) return;
            this.Loaded += (_, _) => { Work_Hub.Services.PermissionGate.ApplyToButtons(this, "projects"); };
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // Set before any item is created so that DisplayName on every row uses the page's
            // language.
            TaskPriorityItem.SetLanguage(_language);
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Work_Hub.Services.SyncService(App.dbConns); } catch { }
            // ApplyLanguage also sets the grid column headers that BtnPrint_Click later copies
            // into the report header.
            ApplyLanguage(); ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
            LoadData();
            // Puts the form into new-record mode, so the first Save inserts.
            BtnNew_Click(null, null);
        }

        void LoadData()
        {
            // Clearing the bound collection empties the grid right away, so a failed query leaves
            // an empty list with the error in the status bar.
            _items.Clear();
            try
            {
                // tasks_count counts non-deleted project_tasks whose priority_id equals the
                // priority's code, not its Id. The delete guard depends on this count. Rows are
                // ordered by sort_order, with code as the tie-break.
                var dt = Work_Hub.Data.DatabaseHelper.ExecuteQuery(@"SELECT tp.Id, tp.code, tp.aname, tp.ename, tp.icon, tp.color, tp.sort_order, tp.notes,
                    (SELECT COUNT(*) FROM project_tasks pt WHERE pt.priority_id = tp.code AND pt.is_deleted=0) AS tasks_count
                FROM task_priorities tp WHERE tp.is_deleted = 0 ORDER BY tp.sort_order, tp.code");
                foreach (System.Data.DataRow row in dt.Rows)
                    _items.Add(new TaskPriorityItem
                    {
                        DbId = Convert.ToInt32(row["Id"]),
                        Code      = row["code"]?.ToString()?.Trim() ?? "",
                        NameAr    = row["aname"]?.ToString()?.Trim() ?? "",
                        NameEn    = row["ename"]?.ToString()?.Trim() ?? "",
                        Icon      = row["icon"]?.ToString()?.Trim() ?? "🔵",
                        Color     = row["color"]?.ToString()?.Trim() ?? "#3B82F6",
                        SortOrder = row["sort_order"] != DBNull.Value ? Convert.ToInt32(row["sort_order"]) : 0,
                        TasksCount= Convert.ToInt32(row["tasks_count"]),
                        Notes     = row["notes"]?.ToString()?.Trim() ?? ""
                    });
                // Shows a count such as "5 priorities"; printing reuses this text as the report
                // sub-header.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} أولوية" : $"{_items.Count} priorities";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // An empty _editId means an insert and needs add permission; otherwise the edit
            // permission is checked.
            bool canSave = string.IsNullOrEmpty(_editId)
                ? Work_Hub.Services.PermissionGate.CanAdd("projects")
                : Work_Hub.Services.PermissionGate.CanEdit("projects");
            if (!canSave) { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                string nameAr = txtNameAr.Text?.Trim() ?? "";
                string nameEn = txtNameEn.Text?.Trim() ?? "";
                // At least one of the two names is required; a record may have only the Arabic or
                // only the English name.
                if (string.IsNullOrEmpty(nameAr) && string.IsNullOrEmpty(nameEn))
                {
                    Work_Hub.Tools.msgs.Show(_language == 0 ? "يرجى إدخال اسم الأولوية" : "Enter priority name"); return;
                }
                string icon  = txtIcon.Text?.Trim() ?? "🔵";
                string color = txtColor.Text?.Trim() ?? "#3B82F6";
                // Text that does not parse leaves sortOrder at 0, so "abc" is saved as 0.
                int.TryParse(txtSortOrder.Text, out int sortOrder);

                if (_editId != "")
                {
                    // The row is matched by code, and modified_by and modified_date are stamped on
                    // each update. The notes column is not written here or on insert.
                    Work_Hub.Data.DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET aname=N'{Work_Hub.Data.DatabaseHelper.SafeString(nameAr)}', ename=N'{Work_Hub.Data.DatabaseHelper.SafeString(nameEn)}',
                        icon=N'{Work_Hub.Data.DatabaseHelper.SafeString(icon)}', color=N'{Work_Hub.Data.DatabaseHelper.SafeString(color)}', sort_order={sortOrder}, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{Work_Hub.Data.DatabaseHelper.SafeString(_editId)}'");
                    if (_syncService != null)
                    {
                        // Reads the code back from the table; the tracked payload falls back to an
                        // empty code when no row matches.
                        var dataId = Work_Hub.Data.DatabaseHelper.ExecuteScalar<string>($"SELECT code FROM {TABLE_NAME} WHERE code = '{Work_Hub.Data.DatabaseHelper.SafeString(_editId)}'");
                        var data = new { Code = dataId ?? "", NameAr = nameAr, NameEn = nameEn, Icon = icon, Color = color, SortOrder = sortOrder };
                        _syncService.TrackUpdate(TABLE_NAME, 0, data, data);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The insert text uses an @code placeholder. GenerateSequentialCode fills it
                    // from the "TP-" prefix and returns the code used, which the status message
                    // then reports.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "TP-", 4,
                        $@"INSERT INTO {TABLE_NAME} (code, aname, ename, icon, color, sort_order, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{Work_Hub.Data.DatabaseHelper.SafeString(nameAr)}', N'{Work_Hub.Data.DatabaseHelper.SafeString(nameEn)}', N'{Work_Hub.Data.DatabaseHelper.SafeString(icon)}', N'{Work_Hub.Data.DatabaseHelper.SafeString(color)}', {sortOrder}, 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{System.Environment.MachineName}')");
                    // Takes the table's highest Id after the insert and passes it to TrackInsert
                    // as the new row's id.
                    int lastId = DatabaseHelper.ExecuteScalar<int>($"SELECT MAX(Id) FROM task_priorities");
                    if (_syncService != null)
                    {
                        var data = new { Code = newCode, NameAr = nameAr, NameEn = nameEn, Icon = icon, Color = color, SortOrder = sortOrder };
                        _syncService.TrackInsert(TABLE_NAME, lastId, data);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }
                // Reloads so the grid shows the saved row and its sort position, then resets the
                // form so the next Save inserts again.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        void BtnNew_Click(object? s, RoutedEventArgs? e)
        {
            _editId = "";
            // The placeholder is display text only; Save ignores txtCode and decides the mode by
            // _editId.
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            txtNameAr.Text = ""; txtNameEn.Text = "";
            txtIcon.Text = "🔵"; txtColor.Text = "#3B82F6"; txtSortOrder.Text = "0";
            txtNameAr.Focus();
        }

        void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Nothing is deleted unless a grid row has been selected.
            if (_editId == "") return;
            var item = _items.FirstOrDefault(x => x.Code == _editId);
            if (item == null) return;
            // TasksCount comes from the last LoadData. Because of this check, a priority still
            // used by non-deleted tasks cannot be removed.
            if (item.TasksCount > 0)
            {
                Work_Hub.Tools.msgs.Show(_language == 0 ? $"لا يمكن حذف الأولوية — مرتبطة بـ {item.TasksCount} مهمة" : $"Cannot delete — linked to {item.TasksCount} tasks");
                return;
            }
            if (!Work_Hub.Tools.msk_ask.Show(_language == 0 ? "هل تريد حذف هذه الأولوية؟" : "Delete this priority?")) return;
            try
            {
                // This is a soft delete: the row keeps its data with is_deleted=1, so LoadData and
                // the task count both skip it.
                Work_Hub.Data.DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code = N'{Work_Hub.Data.DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null)
                {
                    var data = new { Code = _editId, IsDeleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, 0, data, data);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // Selecting a row copies its fields into the form and switches Save into update mode
            // for that code. Notes are not copied.
            if (dgData.SelectedItem is TaskPriorityItem item)
            {
                _editId       = item.Code;
                txtCode.Text    = item.Code;
                txtNameAr.Text  = item.NameAr;
                txtNameEn.Text  = item.NameEn;
                txtIcon.Text    = item.Icon;
                txtColor.Text   = item.Color;
                txtSortOrder.Text= item.SortOrder.ToString();
            }
        }

        void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new Work_Hub.Windows.TaskPrioritiesHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this); w.ShowDialog();
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With an empty list the preview is not opened and the status turns red.
                if (_items.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }

                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = txtRecordsCount.Text;
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                // The report settings live in static arrays on App that other reports share, so
                // every slot this report can touch is reset before the six columns are defined.
                for (int c = 1; c <= 6; c++) App.rep_cols_w[c] = 0;
                for (int c = 1; c <= 6; c++) App.rep_cols_h[c] = 0;
                for (int c = 7; c <= 26; c++) { App.rep_cols_h[c] = -10; App.rep_cols_w[c] = 0; }
                for (int c = 0; c <= 20; c++) { App.ssrep_cols_w[c] = 0; App.ssrep_cols_h[c] = -30; App.srep_cols[c] = ""; }
                for (int i = 0; i <= 2; i++)
                {
                    App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0;
                    App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0;
                }
                App.doc_orin = "1";
                // Relative widths for the six printed columns: the two name columns get 6 each and
                // the other four get 2.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 6;
                App.rep_cols_w[4] = 6; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2;
                // The "#" column is filled from SortOrder, not from a running row number.
                App.rep_cols[1] = "#";
                App.rep_cols[2] = colCode.Header?.ToString() ?? "";
                App.rep_cols[3] = colNameAr.Header?.ToString() ?? "";
                App.rep_cols[4] = colNameEn.Header?.ToString() ?? "";
                App.rep_cols[5] = "Icon";
                App.rep_cols[6] = colTasksCount.Header?.ToString() ?? "";

                // Each array gets one slot more than there are items. For example, 3 items give
                // arrays of length 4: indices 0 to 2 are filled below and index 3 stays null.
                int rowCount = _items.Count + 1;
                // All shared row arrays are recreated, including ones this report never fills, so
                // no rows from an earlier report remain.
                App.data1 = new string[rowCount]; App.data2 = new string[rowCount];
                App.data3 = new string[rowCount]; App.data4 = new string[rowCount];
                App.data5 = new string[rowCount]; App.data6 = new string[rowCount];
                App.data7 = new string[rowCount]; App.data8 = new string[rowCount];
                App.data9 = new string[rowCount]; App.data10 = new string[rowCount];
                App.data11 = new string[rowCount]; App.data12 = new string[rowCount];
                App.data13 = new string[rowCount]; App.data14 = new string[rowCount];
                App.data15 = new string[rowCount]; App.data16 = new string[rowCount];
                App.data17 = new string[rowCount]; App.data18 = new string[rowCount];
                App.data19 = new string[rowCount]; App.data20 = new string[rowCount];
                App.data21 = new string[rowCount]; App.data22 = new string[rowCount];
                App.data23 = new string[rowCount]; App.data24 = new string[rowCount];
                App.data25 = new string[rowCount]; App.data26 = new string[rowCount];
                App.datasignature1 = new string[rowCount]; App.datasignature2 = new string[rowCount];
                App.datasignature3 = new string[rowCount]; App.datasignature4 = new string[rowCount];
                App.datasignature5 = new string[rowCount]; App.datasignature6 = new string[rowCount];
                App.datasignature7 = new string[rowCount]; App.datasignature8 = new string[rowCount];
                App.datasignature9 = new string[rowCount]; App.datasignature10 = new string[rowCount];
                App.datasignature11 = new string[rowCount]; App.datasignature12 = new string[rowCount];
                App.datasignature13 = new string[rowCount]; App.datasignature14 = new string[rowCount];
                App.datalast1 = new string[rowCount]; App.datalast2 = new string[rowCount];
                App.datalast3 = new string[rowCount]; App.datalast4 = new string[rowCount];
                App.datalast5 = new string[rowCount]; App.datalast6 = new string[rowCount];
                App.datalast7 = new string[rowCount]; App.datalast8 = new string[rowCount];
                App.datalast9 = new string[rowCount]; App.datalast10 = new string[rowCount];
                App.datalast11 = new string[rowCount]; App.datalast12 = new string[rowCount];
                App.datalast13 = new string[rowCount]; App.datalast14 = new string[rowCount];
                App.data_back_color = new System.Drawing.Color[rowCount];
                App.data_Fore_color = new System.Drawing.Color[rowCount];

                for (int i = 0; i < _items.Count; i++)
                {
                    // Row i follows the grid's current order, which is sort_order and then code
                    // from LoadData.
                    App.data1[i] = _items[i].SortOrder.ToString();
                    App.data2[i] = _items[i].Code;
                    App.data3[i] = _items[i].NameAr;
                    App.data4[i] = _items[i].NameEn;
                    App.data5[i] = _items[i].Icon;
                    App.data6[i] = _items[i].TasksCount.ToString();
                }

                App.ReportName = txtPageTitle.Text;
                // Opened modally, so the App fields set above stay untouched until the preview
                // closes.
                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// This only hides the page; it stays loaded together with its state.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the desktop window the page is closed through that window; otherwise it is
            // detached by clearing the parent's content.
            if (Window.GetWindow(this) is desktop desktopWindow) desktopWindow.CloseCurrentPage();
            else if (this.Parent is ContentControl pc) pc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored, so the status text and the green or red dot are still
        /// updated.
        /// </summary>
        void UpdateStatus(string msg, bool ok) { try { Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        #region Theme
        /// <summary>
        /// Swaps the brushes stored in this page's Resources for the dark or light set. The card
        /// background is set directly because it is assigned in code.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155"); Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548"); Resources["GridTextBrush"] = TB("#E2E8F0");
                Resources["InputBackgroundBrush"] = TB("#334155"); Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#475569"); Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC"); Resources["GridTextBrush"] = TB("#1E293B");
                Resources["InputBackgroundBrush"] = TB("#F8FAFC"); Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : (SolidColorBrush)Brushes.White;
            // Redraws the grid rows so they pick up the replaced row and text brushes.
            dgData.Items.Refresh();
        }
        #endregion

        /// <summary>
        /// Sets the flow direction, labels and column headers for the current _language. Printing
        /// reads these column headers.
        /// </summary>
        void ApplyLanguage()
        {
            if (_language == 0)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "أولويات المهام"; txtPageSubtitle.Text = "تعريف مستويات أولوية المهام في المشاريع";
                lblGridTitle.Text = "قائمة الأولويات"; txtStatus.Text = "جاهز";
                lblCode.Text = "🔢 الكود:"; lblNameAr.Text = "🔥 عربي:"; lblNameEn.Text = "🔥 En:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                colSortOrder.Header = "#"; colCode.Header = "الكود"; colBadge.Header = "الأولوية";
                colNameAr.Header = "الاسم (عربي)"; colNameEn.Header = "الاسم (إنجليزي)"; colTasksCount.Header = "المهام"; colNotes.Header = "ملاحظات";
                txtHint.Text = "💡 الأولوية تحدد أهمية المهمة وترتيبها | الأيقونة واللون يظهران بجانب المهمة";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Task Priorities"; txtPageSubtitle.Text = "Define task priority levels for projects";
                lblGridTitle.Text = "Priorities List"; txtStatus.Text = "Ready";
                lblCode.Text = "🔢 Code:"; lblNameAr.Text = "🔥 Ar:"; lblNameEn.Text = "🔥 En:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                colSortOrder.Header = "#"; colCode.Header = "Code"; colBadge.Header = "Priority";
                colNameAr.Header = "Name (Ar)"; colNameEn.Header = "Name (En)"; colTasksCount.Header = "Tasks"; colNotes.Header = "Notes";
                txtHint.Text = "💡 Priority defines task importance and order | Icon and color appear next to tasks";
            }
        }
    }
}
