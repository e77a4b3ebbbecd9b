/*
 * Lets a user keep the phases of one project. The user picks a project, sees its phases in a grid,
 * and can add, edit, soft-delete or print them. The project combo drives the page: changing it
 * reloads _items from project_phases and refreshes the project summary line. Selecting a grid row
 * copies that phase into the form and puts its code in _editId. _editId is the shared mode switch:
 * empty means the next save inserts a new phase, and non-empty means it updates that phase. Each
 * write goes to the database through DatabaseHelper, is reported to the SyncService when one
 * exists, and then the grid is reloaded and the form reset.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Interfaces;

namespace Work_Hub.Projects.Projects2
{
    public partial class ProjectPhasesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Table name spliced into every SQL statement and also passed to the sync service as the
        /// table key, so both always name the same table.
        /// </summary>
        private const string TABLE_NAME = "project_phases";

        /// <summary>
        /// Bound once as the grid's ItemsSource in the constructor. LoadData clears and refills
        /// this same instance, so the grid follows without being rebound. BtnPrint_Click also reads
        /// from it, so printing uses exactly the rows shown for the current project.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<PhaseItem> _items 
            = new System.Collections.ObjectModel.ObservableCollection<PhaseItem>();
        /// <summary>
        /// Code of the phase being edited, or empty for new-entry mode. Grid selection sets it;
        /// LoadData and BtnNew_Click clear it. BtnSave_Click uses it to choose between UPDATE and
        /// insert and between edit and add permission. BtnDelete_Click does nothing while it is
        /// empty.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Read once from App in the constructor. 0 selects the Arabic texts and the aname columns;
        /// any other value selects the English ones.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or when construction throws. Every
        /// tracking call checks for null, so saves and deletes still work without sync.
        /// </summary>
        private SyncService? _syncService;

        public ProjectPhasesPage()
        {
            InitializeComponent();
            // When access to the projects area is refused, the constructor stops here. Language,
            // combos, theme and the grid binding are then never set up.
            if (!global::Work_Hub.Services.PermissionGate.RequireAccess(this, "projects"))
            {
                return;
            }
            // Button permissions are applied each time Loaded fires, not once in the constructor.
            this.Loaded += (s, e) =>
            {
                global::Work_Hub.Services.PermissionGate.ApplyToButtons(this, "projects");
            };
            // Language and theme are captured before LoadCombos, ApplyLanguage and ApplyTheme
            // below, because all three read these fields. PhaseItem receives the same language
            // through its static setter.
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            PhaseItem.SetLanguage(_language);
            // Any failure while creating the sync service is swallowed, leaving _syncService null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // LoadCombos selects the first project, so the page opens on it. BtnNew_Click then
            // starts the form in new-entry mode with a sort order one past the phases already
            // loaded.
            LoadCombos(); ApplyLanguage(); ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items; BtnNew_Click(null, null);
        }

        /// <summary>
        /// Fills the project combo from non-deleted projects, highest code first, and fills the
        /// phase status combo from a fixed list.
        /// </summary>
        private void LoadCombos()
        {
            try
            {
                // Project names come from aname for Arabic and ename otherwise. ISNULL falls back
                // to aname when the English name is null.
                string pCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery($"SELECT code, ISNULL({pCol}, aname) AS pname FROM projects WHERE is_deleted=0 ORDER BY code DESC");
                var items = new List<KeyValuePair<string, string>>();
                // Each entry is keyed by the trimmed code and shows code and name together; for
                // example, code P01 with name Alpha displays as "P01 - Alpha".
                foreach (DataRow r in dt.Rows)
                    items.Add(new KeyValuePair<string, string>(r["code"]?.ToString()?.Trim() ?? "", r["code"]?.ToString()?.Trim() + " - " + r["pname"]?.ToString()?.Trim()));
                cmbProject.ItemsSource = items; cmbProject.DisplayMemberPath = "Value"; cmbProject.SelectedValuePath = "Key";
                // With no projects the combo stays unselected, and later methods then see an empty
                // project code and skip their queries.
                if (items.Count > 0) cmbProject.SelectedIndex = 0;
            }
            catch { }

            // The status list is built outside the try, so it is filled even when the project
            // query fails. Keys are the same English words in both languages, because they are
            // what gets written to phase_status and matched back in DgData_SelectionChanged.
            var statuses = _language == 0
                ? new List<KeyValuePair<string, string>> { new("Planned", "📋 مخطط"), new("InProgress", "🔄 جاري"), new("OnHold", "⏸️ متوقف"), new("Completed", "✅ مكتمل") }
                : new List<KeyValuePair<string, string>> { new("Planned", "📋 Planned"), new("InProgress", "🔄 In Progress"), new("OnHold", "⏸️ On Hold"), new("Completed", "✅ Completed") };
            cmbPhaseStatus.ItemsSource = statuses;
            cmbPhaseStatus.DisplayMemberPath = "Value";
            cmbPhaseStatus.SelectedValuePath = "Key";
            cmbPhaseStatus.SelectedIndex = 0;
        }

        /// <summary>
        /// Switching project reloads the phases, which also clears edit mode, and then refreshes
        /// the summary line.
        /// </summary>
        private void CmbProject_Changed(object s, SelectionChangedEventArgs e)
        {
            LoadData();
            UpdateProjectInfo();
        }

        private void UpdateProjectInfo()
        {
            // An empty project code shows a dash and skips the query.
            string projCode = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
            if (string.IsNullOrEmpty(projCode)) { txtProjectInfo.Text = "—"; return; }
            try
            {
                string pstatCol = _language == 0 ? "aname" : "ename";
                // The LEFT JOIN keeps projects whose status_id has no match; their status shows as
                // an empty string instead of the row being dropped.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT ISNULL(ps.{pstatCol},'') AS st, p.start_date, p.end_date
                    FROM projects p
                    LEFT JOIN project_statuses ps ON p.status_id = ps.code
                    WHERE p.code = N'{DatabaseHelper.SafeString(projCode)}'");
                if (dt.Rows.Count > 0)
                {
                    var r = dt.Rows[0];
                    string st = r["st"]?.ToString()?.Trim() ?? "";
                    // Null dates become a dash; other dates are formatted as yyyy-MM-dd.
                    string start = r["start_date"] != DBNull.Value ? Convert.ToDateTime(r["start_date"]).ToString("yyyy-MM-dd") : "—";
                    string end = r["end_date"] != DBNull.Value ? Convert.ToDateTime(r["end_date"]).ToString("yyyy-MM-dd") : "—";
                    txtProjectInfo.Text = $"🚦 {st}  |  📅 {start} → {end}";
                }
            }
            catch { txtProjectInfo.Text = "—"; }
        }

        /// <summary>
        /// Reloads the phases of the selected project into _items, ordered by sort_order then code,
        /// and updates the record count text.
        /// </summary>
        private void LoadData()
        {
            // Clearing happens before the project check, so an empty selection leaves an empty
            // grid with new-entry mode on.
            _items.Clear(); _editId = "";
            string projCode = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
            if (string.IsNullOrEmpty(projCode)) return;
            try
            {
                // Only non-deleted rows are read, so phases soft-deleted by BtnDelete_Click
                // disappear on the next reload.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT * FROM {TABLE_NAME} WHERE project_id=N'{DatabaseHelper.SafeString(projCode)}' AND is_deleted=0 ORDER BY sort_order, code");
                // Null sort_order and completion_pct become 0, and null dates stay null. ProjectId
                // comes from the combo selection, not from the row.
                foreach (DataRow r in dt.Rows)
                    _items.Add(new PhaseItem
                    {
                        DbId = Convert.ToInt32(r["Id"]), ProjectId = projCode,
                                Code = r["code"]?.ToString()?.Trim() ?? "",
                                NameAr = r["aname"]?.ToString()?.Trim() ?? "",
                                NameEn = r["ename"]?.ToString()?.Trim() ?? "",
                                SortOrder = r["sort_order"] != DBNull.Value ? Convert.ToInt32(r["sort_order"]) : 0,
                                StartDate = r["start_date"] != DBNull.Value ? Convert.ToDateTime(r["start_date"]) : (DateTime?)null,
                                EndDate = r["end_date"] != DBNull.Value ? Convert.ToDateTime(r["end_date"]) : (DateTime?)null,
                                CompletionPct = r["completion_pct"] != DBNull.Value ? Convert.ToInt32(r["completion_pct"]) : 0,
                                PhaseStatus = r["phase_status"]?.ToString()?.Trim() ?? "Planned",
                                Notes = r["notes"]?.ToString()?.Trim() ?? ""
                    });
                // This count text is reused as part of the print subtitle in BtnPrint_Click.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} مرحلة" : $"{_items.Count} phases";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Inserts or updates one phase from the form depending on _editId, reports it to sync when
        /// available, then reloads the grid and resets the form.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // The permission checked follows the mode: edit rights when _editId holds a code, add
            // rights when it is empty.
            if (!string.IsNullOrEmpty(_editId) ? !PermissionGate.CanEdit("projects") : !PermissionGate.CanAdd("projects")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            // btnSave stays disabled for the whole save, so a second click during it returns here.
            // The finally block re-enables the button on every path, including the validation
            // returns inside the try.
            if (!btnSave.IsEnabled) return;
            btnSave.IsEnabled = false;
            try
            {
                string projCode = cmbProject.SelectedValue?.ToString()?.Trim() ?? "";
                if (string.IsNullOrEmpty(projCode)) { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }
                string nameAr = txtNameAr.Text?.Trim() ?? "", nameEn = txtNameEn.Text?.Trim() ?? "";
                // At least one of the two names is required; either name alone is accepted.
                if (string.IsNullOrEmpty(nameAr) && string.IsNullOrEmpty(nameEn)) { msgs.Show(_language == 0 ? "يرجى إدخال اسم المرحلة" : "Enter phase name"); return; }

                // Unparsable numbers fall back to 0 and unparsable dates to SQL NULL. Parsed dates
                // become quoted yyyy-MM-dd literals, ready to be spliced into the statement.
                int sort = int.TryParse(txtSortOrder.Text, out int so) ? so : 0;
                string startStr = DateTime.TryParse(dpStartDate.Text, out DateTime ds) ? $"'{ds:yyyy-MM-dd}'" : "NULL";
                string endStr = DateTime.TryParse(dpEndDate.Text, out DateTime de) ? $"'{de:yyyy-MM-dd}'" : "NULL";
                string pStatus = cmbPhaseStatus.SelectedValue?.ToString() ?? "Planned";
                // Completion is clamped to 0..100; for example, 150 saves as 100, -5 as 0, and
                // non-numeric text as 0.
                int compl = int.TryParse(txtCompletion.Text, out int c) ? Math.Min(100, Math.Max(0, c)) : 0;
                // Notes are escaped once here, and the statements below use this variable
                // directly.
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");

                if (_editId != "")
                {
                    // The update matches both code and project_id, the same pair the insert path
                    // scopes its code by.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE {TABLE_NAME} SET
                            aname         = N'{DatabaseHelper.SafeString(nameAr)}',
                            ename         = N'{DatabaseHelper.SafeString(nameEn)}',
                            sort_order    = {sort},
                            start_date    = {startStr},
                            end_date      = {endStr},
                            phase_status  = N'{pStatus}',
                            completion_pct= {compl},
                            notes         = N'{notes}',
                            modified_by   = {App.UserCode},
                            modified_date = GETDATE()
                        WHERE code = N'{DatabaseHelper.SafeString(_editId)}' AND project_id = N'{DatabaseHelper.SafeString(projCode)}'");
                    if (_syncService != null)
                    {
                        // Dates are sent to sync without their SQL quotes by way of CleanStr, and
                        // NULL becomes an empty string.
                        var values = new
                        {
                            code = _editId,
                            project_id = projCode,
                            aname = nameAr,
                            ename = nameEn,
                            sort_order = sort,
                            start_date = CleanStr(startStr),
                            end_date = CleanStr(endStr),
                            phase_status = pStatus,
                            completion_pct = compl,
                            notes = notes
                        };
                        _syncService.TrackUpdate(TABLE_NAME, 0, values, values);
                    }
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // 1) ولّد الكود بالدالة القياسية
                    var newCode = DatabaseHelper.GenerateSequentialCode(
                        TABLE_NAME, "code", "PH-", 3,
                        $@"
                        -- ✅ احذف أى صف بنفس الـ code قبل الإدخال (حماية مضاعفة من التكرار)
                        DELETE FROM {TABLE_NAME} WHERE code = @code AND project_id = N'{DatabaseHelper.SafeString(projCode)}';
                        INSERT INTO {TABLE_NAME}
                            (project_id, code, aname, ename, sort_order, start_date, end_date,
                             completion_pct, phase_status, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES
                            (N'{DatabaseHelper.SafeString(projCode)}', @code,
                             N'{DatabaseHelper.SafeString(nameAr)}', N'{DatabaseHelper.SafeString(nameEn)}',
                             {sort}, {startStr}, {endStr},
                             {compl}, N'{pStatus}', N'{notes}',
                             0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')",
                        scopeFilter: $"project_id=N'{DatabaseHelper.SafeString(projCode)}'");

                    // 2) احصل على الـ Id الحقيقى من الداتابيز بعد الإدخال
                    int newId = DatabaseHelper.ExecuteScalar<int>(
                        $"SELECT Id FROM {TABLE_NAME} WHERE code = N'{newCode}' AND project_id = N'{DatabaseHelper.SafeString(projCode)}'");

                    // newCode is the code returned by GenerateSequentialCode, which was called
                    // with prefix PH-, 3 and a per-project scope filter. newId is the database Id
                    // looked up for that code. Together they identify the inserted row to the sync
                    // service.
                    if (_syncService != null)
                    {
                        var values = new
                        {
                            code = newCode,
                            project_id = projCode,
                            aname = nameAr,
                            ename = nameEn,
                            sort_order = sort,
                            start_date = CleanStr(startStr),
                            end_date = CleanStr(endStr),
                            phase_status = pStatus,
                            completion_pct = compl,
                            notes = notes
                        };
                        _syncService.TrackInsert(TABLE_NAME, newId, values);
                    }
                    // The success message includes the new code, so the user sees which code was
                    // assigned.
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }
                // Reloading refreshes the grid and clears _editId. BtnNew_Click then resets the
                // form and computes its default sort order from the reloaded count.
                LoadData(); BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
            finally { btnSave.IsEnabled = true; }
        }

        /// <summary>
        /// Turns a SQL literal built in BtnSave_Click back into a plain value: "NULL" or empty
        /// becomes "", and a quoted literal such as 'yyyy-MM-dd' loses any N prefix and its quotes.
        /// </summary>
        private static string CleanStr(string val)
        {
            if (string.IsNullOrEmpty(val) || val == "NULL") return "";
            return val.Replace("N'", "").Replace("'", "").Trim();
        }

        /// <summary>
        /// Resets the form to new-entry mode; with three phases loaded, the suggested sort order is
        /// 4. Both parameters are nullable so the constructor and other methods can call it
        /// directly.
        /// </summary>
        private void BtnNew_Click(object? s, RoutedEventArgs? e)
        {
            _editId = ""; txtSortOrder.Text = (_items.Count + 1).ToString();
            txtNameAr.Text = ""; txtNameEn.Text = ""; txtCompletion.Text = "0"; txtNotes.Text = "";
            // Clearing the DatePicker text leaves both dates unparsable, so BtnSave_Click saves
            // them as NULL. The status goes back to the first entry, Planned.
            dpStartDate.Text = ""; dpEndDate.Text = ""; cmbPhaseStatus.SelectedIndex = 0; txtNameAr.Focus();
        }

        /// <summary>
        /// Soft-deletes the phase named by _editId after a confirmation, then sends that row's
        /// current values to sync.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // With no phase selected there is nothing to delete.
            if (_editId == "") return;

            string projCode = (cmbProject.SelectedValue?.ToString()?.Trim() ?? "").Replace("'", "''");
            if (string.IsNullOrEmpty(projCode)) { msgs.Show(_language == 0 ? "يرجى اختيار المشروع" : "Select a project"); return; }

            // Declining the confirmation leaves the data and the form unchanged.
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذه المرحلة؟" : "Delete this phase?")) return;
            try
            {
                // The row is kept but flagged is_deleted=1 along with the modifier and time, so
                // LoadData no longer lists it.
                DatabaseHelper.ExecuteNonQuery($"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code=N'{DatabaseHelper.SafeString(_editId)}' AND project_id=N'{projCode}'");
                if (_syncService != null)
                {
                    // The row is read back after the flag is set, so the values sent to sync
                    // include is_deleted. TOP 1 by Id DESC picks the newest row when more than one
                    // shares this code within the project.
                    var dt = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM {TABLE_NAME} WHERE code=N'{DatabaseHelper.SafeString(_editId)}' AND project_id=N'{projCode}' ORDER BY Id DESC");
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        DataRow r = dt.Rows[0];
                        var values = new
                        {
                            project_id = r["project_id"],
                            code = r["code"],
                            aname = r["aname"],
                            ename = r["ename"],
                            sort_order = r["sort_order"],
                            start_date = r["start_date"],
                            end_date = r["end_date"],
                            actual_end_date = r["actual_end_date"],
                            completion_pct = r["completion_pct"],
                            phase_status = r["phase_status"],
                            notes = r["notes"],
                            is_deleted = r["is_deleted"],
                            company_id = r["company_id"]
                        };
                        // The key object holds code and project_id, the same pair the soft delete
                        // matched on.
                        _syncService.TrackUpdate(TABLE_NAME, 0, new { code = _editId, project_id = r["project_id"] }, values);
                    }
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected phase into the form and puts its code in _editId. This switches Save
        /// into update mode and gives Delete a target.
        /// </summary>
        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgData.SelectedItem is PhaseItem item)
            {
                _editId = item.Code; txtSortOrder.Text = item.SortOrder.ToString();
                txtNameAr.Text = item.NameAr; txtNameEn.Text = item.NameEn;
                dpStartDate.Text = item.StartDate?.ToString("yyyy-MM-dd") ?? "";
                dpEndDate.Text = item.EndDate?.ToString("yyyy-MM-dd") ?? "";
                // Selecting by value works because phase_status holds the same keys as the status
                // combo.
                cmbPhaseStatus.SelectedValue = item.PhaseStatus;
                txtCompletion.Text = item.CompletionPct.ToString();
                txtNotes.Text = item.Notes;
            }
        }

        /// <summary>
        /// Opens the help window modally, in the current language and theme, owned by this page's
        /// window.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new Windows.ProjectPhasesHelpWindow(_language);
            w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog();
        }

        /// <summary>
        /// Fills App's shared report fields from _items as they stand, without a fresh query, then
        /// opens the print preview.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // An empty list shows a status message instead of opening an empty report.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = txtRecordsCount.Text + " | " + txtProjectInfo.Text;
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Every report width, height and caption slot is reset before this report's own
                // values are set; only columns 1 to 8 get widths below.
                for (int i = 1; i <= 8; i++) { App.rep_cols_w[i] = 0; App.rep_cols_h[i] = 0; }
                for (int i = 9; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }

                App.doc_orin = "1";
                // Widths for the eight printed columns; the name and notes columns get the largest
                // value, 5.
                App.rep_cols_w[1] = 1; App.rep_cols_w[2] = 2; App.rep_cols_w[3] = 5;
                App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 1.5;
                App.rep_cols_w[7] = 1.5; App.rep_cols_w[8] = 5;

                // Headers are read from the grid columns, so the printout follows the language set
                // in ApplyLanguage. The grid's duration column is not printed.
                App.rep_cols[1] = "#"; App.rep_cols[2] = ((System.Windows.Controls.DataGridColumn)colCode).Header?.ToString() ?? "";
                App.rep_cols[3] = ((System.Windows.Controls.DataGridColumn)colName).Header?.ToString() ?? "";
                App.rep_cols[4] = ((System.Windows.Controls.DataGridColumn)colStartDate).Header?.ToString() ?? "";
                App.rep_cols[5] = ((System.Windows.Controls.DataGridColumn)colEndDate).Header?.ToString() ?? "";
                App.rep_cols[6] = ((System.Windows.Controls.DataGridColumn)colStatus).Header?.ToString() ?? "";
                App.rep_cols[7] = ((System.Windows.Controls.DataGridColumn)colCompletion).Header?.ToString() ?? "";
                App.rep_cols[8] = ((System.Windows.Controls.DataGridColumn)colNotes).Header?.ToString() ?? "";

                // Each array gets one more slot than there are phases. The loop below fills only
                // indices 0 to Count-1 of data1 to data8, leaving the extra slot and every other
                // array holding nulls.
                int n = _items.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n]; App.data4 = new string[n];
                App.data5 = new string[n]; App.data6 = new string[n]; App.data7 = new string[n]; App.data8 = new string[n];
                App.data9 = new string[n]; App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n]; App.data16 = new string[n];
                App.data17 = new string[n]; App.data18 = new string[n]; App.data19 = new string[n]; App.data20 = new string[n];
                App.data21 = new string[n]; App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
                App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n];
                App.datasignature4 = new string[n]; App.datasignature5 = new string[n]; App.datasignature6 = new string[n];
                App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n];
                App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
                App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n];
                App.datalast4 = new string[n]; App.datalast5 = new string[n]; App.datalast6 = new string[n];
                App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n];
                App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];

                for (int i = 0; i < _items.Count; i++)
                {
                    // Column order matches rep_cols: sort order, code, name, start, end, status,
                    // completion and notes. Values come from PhaseItem's display strings.
                    App.data1[i] = _items[i].SortOrder.ToString(); App.data2[i] = _items[i].Code;
                    App.data3[i] = _items[i].DisplayName; App.data4[i] = _items[i].StartDateDisplay;
                    App.data5[i] = _items[i].EndDateDisplay; App.data6[i] = _items[i].StatusDisplay;
                    App.data7[i] = _items[i].CompletionDisplay; App.data8[i] = _items[i].Notes;
                }
                App.ReportName = txtPageTitle.Text;
                var p = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                p.ApplyTheme(_isDarkMode); p.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Minimising only collapses the control; its form state and loaded data stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        /// <summary>
        /// Closes through the hosting desktop window when there is one; otherwise it removes the
        /// page from its parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Shows msg as a toast, ignoring any toast failure, then in the status bar with a green
        /// dot when ok is true and a red one otherwise.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        { try { global::Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }

        /// <summary>
        /// Writes the theme brushes into this control's own Resources and sets the page and form
        /// backgrounds directly. Called from the constructor and from outside through IThemeable.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                this.Resources["PageBackgroundBrush"] = TB("#0F172A");
                this.Resources["CardBackgroundBrush"] = TB("#1E293B");
                this.Resources["GridHeaderBrush"] = TB("#334155");
                this.Resources["LabelForegroundBrush"] = TB("#94A3B8");
                this.Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                this.Resources["GridRowBrush"] = TB("#1E293B");
                this.Resources["GridAltRowBrush"] = TB("#273548");
                this.Resources["GridTextBrush"] = TB("#E2E8F0");
                this.Resources["InputBackgroundBrush"] = TB("#334155");
                this.Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                this.Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                this.Resources["CardBackgroundBrush"] = Brushes.White;
                this.Resources["GridHeaderBrush"] = TB("#475569");
                this.Resources["LabelForegroundBrush"] = TB("#64748B");
                this.Resources["ValueForegroundBrush"] = TB("#1E293B");
                this.Resources["GridRowBrush"] = Brushes.White;
                this.Resources["GridAltRowBrush"] = TB("#F8FAFC");
                this.Resources["GridTextBrush"] = TB("#1E293B");
                this.Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                this.Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refresh regenerates the existing grid rows after the brush change.
            dgData.Items.Refresh();
        }
        /// <summary>
        /// Builds a new brush from a hex colour string on every call.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets the page direction, labels, buttons, hint and grid headers for the current
        /// language: 0 gives right-to-left, any other value left-to-right. The grid headers set
        /// here are the ones BtnPrint_Click copies into the report.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "مراحل المشروع"; txtPageSubtitle.Text = "تقسيم المشروع إلى مراحل زمنية مع نسب الإنجاز";
                lblGridTitle.Text = "مراحل المشروع"; txtStatus.Text = "جاهز";
                lblProject.Text = "📁 المشروع *:"; lblSortOrder.Text = "🔃 #:";
                lblNameAr.Text = "📋 المرحلة (عربي) *:"; lblNameEn.Text = "📋 Phase (En):";
                lblStartDate.Text = "📅 البداية:"; lblEndDate.Text = "📅 النهاية:";
                lblPhaseStatus.Text = "🚦 الحالة:"; lblCompletion.Text = "📊 %:"; lblNotes.Text = "📎 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                colSort.Header = "#"; colCode.Header = "الكود"; colName.Header = "المرحلة";
                colStartDate.Header = "البداية"; colEndDate.Header = "النهاية"; colDuration.Header = "المدة";
                colStatus.Header = "الحالة"; colCompletion.Header = "الإنجاز"; colNotes.Header = "ملاحظات";
                txtHint.Text = "💡 اختر المشروع أولاً | المراحل مرتبة حسب الترتيب | كل مرحلة لها نسبة إنجاز مستقلة";
            }
            else
            {
                this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Project Phases"; txtPageSubtitle.Text = "Divide project into phases with dates and completion";
                lblGridTitle.Text = "Project Phases"; txtStatus.Text = "Ready";
                lblProject.Text = "📁 Project *:"; lblSortOrder.Text = "🔃 #:";
                lblNameAr.Text = "📋 Phase (Ar) *:"; lblNameEn.Text = "📋 Phase (En):";
                lblStartDate.Text = "📅 Start:"; lblEndDate.Text = "📅 End:";
                lblPhaseStatus.Text = "🚦 Status:"; lblCompletion.Text = "📊 %:"; lblNotes.Text = "📎 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                colSort.Header = "#"; colCode.Header = "Code"; colName.Header = "Phase";
                colStartDate.Header = "Start"; colEndDate.Header = "End"; colDuration.Header = "Duration";
                colStatus.Header = "Status"; colCompletion.Header = "Progress"; colNotes.Header = "Notes";
                txtHint.Text = "💡 Select project first | Phases sorted by order | Each phase has independent completion %";
            }
        }
    }
}
