/*
 * Lists, searches, adds, edits, deletes and prints the rows of the allowance_types table. The
 * constructor checks payroll access, creates an optional SyncService, applies language and theme,
 * and loads the data. LoadData fills _allRows, and ApplySearch derives _filteredRows, which is
 * both bound to the grid and used by printing. Selecting a grid row sets _editId and _editCode,
 * which switch Save from insert to update; ClearForm sets them back to add mode. Every successful
 * save or delete clears the form, reloads from the database and, when a sync service exists,
 * reports the change to it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Services;

namespace Work_Hub.Payroll.Payroll1
{
    public partial class AllowanceTypesPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// 0 selects Arabic text and right-to-left layout. Any other value gives English text.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// 0 means the form holds a new record. A value above 0 comes from the selected row's Id
        /// and selects both the update path and the edit permission check in BtnSave_Click.
        /// </summary>
        private int _editId = 0;
        /// <summary>
        /// The selected row's code as it was when selected. The UPDATE finds the row by this value,
        /// so a code typed into txtCode is written as the new code while the old one locates the
        /// row.
        /// </summary>
        private string _editCode = "";
        /// <summary>
        /// Every row from the last load. _filteredRows below is the subset matching the search box,
        /// shown in the grid and used by printing.
        /// </summary>
        private List<AllowanceTypeRow> _allRows = new();
        private List<AllowanceTypeRow> _filteredRows = new();
        /// <summary>
        /// Stays null when there is no connection string or when construction throws, and every
        /// tracking call checks for null first.
        /// </summary>
        private SyncService? _syncService;

        public AllowanceTypesPage()
        {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // When access is refused the constructor returns here, so no Loaded handler, sync
            // service, language, theme or data is set up.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "payroll")) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "payroll");
            // Any failure while creating the sync service is swallowed, and the page then works
            // without change tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // ApplyLanguage sets the status to the ready text, and LoadData then replaces it with
            // the row count or an error message.
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
        }

        #region Data

        private void LoadData()
        {
            try
            {
                // A NULL is_attendance_dependent is read as 1, so such rows count as
                // attendance-dependent. Rows are ordered by code as an integer, not as text.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT Id, code, aname, ename, calc_method, default_value,
                        max_value, is_taxable, is_active,
                        ISNULL(is_attendance_dependent, 1) AS is_attendance_dependent
                    FROM allowance_types

                    ORDER BY cast(code as int)");

                // A new list is built on each load rather than clearing the old one, and
                // ApplySearch rebinds the grid to it afterwards.
                _allRows = new List<AllowanceTypeRow>();
                foreach (DataRow r in dt.Rows)
                {
                    // NULL flags become false. is_attendance_dependent cannot be NULL here because
                    // of the ISNULL in the query.
                    bool isAct = r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"]);
                    bool isTax = r["is_taxable"] != DBNull.Value && Convert.ToBoolean(r["is_taxable"]);
                    bool isAtt = r["is_attendance_dependent"] != DBNull.Value && Convert.ToBoolean(r["is_attendance_dependent"]);
                    // A NULL column arrives as DBNull, whose ToString gives an empty string, so
                    // the "Fixed" fallback applies only if the indexer returns a null reference.
                    string calcMethod = r["calc_method"]?.ToString() ?? "Fixed";
                    _allRows.Add(new AllowanceTypeRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        code = r["code"]?.ToString() ?? "",
                        aname = r["aname"]?.ToString() ?? "",
                        ename = r["ename"]?.ToString() ?? "",
                        calc_method = calcMethod,
                        calc_display = GetCalcDisplay(calcMethod),
                        default_value = r["default_value"] != DBNull.Value ? Convert.ToDecimal(r["default_value"]) : 0,
                        max_value = r["max_value"] != DBNull.Value ? Convert.ToDecimal(r["max_value"]) : 0,
                        is_taxable = isTax, taxable_icon = isTax ? "💲" : "⬜",
                        is_attendance_dependent = isAtt, attendance_icon = isAtt ? "📅" : "🔒",
                        is_active = isAct, active_icon = isAct ? "✅" : "⬜"
                    });
                }
                // Stats are counted over all rows, while ApplySearch reapplies the current search
                // text, so a reload keeps the user's filter.
                UpdateStats(); ApplySearch();
                UpdateStatus(_language == 0 ? $"{_allRows.Count} نوع بدل" : $"{_allRows.Count} allowance types", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// In Arabic mode the two known method tags map to Arabic labels and any other tag is shown
        /// as is; in English the tag itself is shown. For example, "Percentage" becomes its Arabic
        /// label when _language is 0 and stays "Percentage" otherwise.
        /// </summary>
        private string GetCalcDisplay(string method) => _language == 0 ? method switch
        { "Fixed" => "مبلغ ثابت", "Percentage" => "نسبة مئوية", _ => method } : method;

        /// <summary>
        /// Returns the largest numeric code plus one. An empty table gives 0 + 1 = 1, and codes 1
        /// to 13 plus 20 give 21. Any query failure also returns 1.
        /// </summary>
        private int GetNextCode()
        {
            try { return DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(CAST(code AS INT)), 0) + 1 FROM allowance_types"); }
            catch { return 1; }
        }

        /// <summary>
        /// Active plus inactive always equals the total, because each row is counted by the same
        /// boolean.
        /// </summary>
        private void UpdateStats()
        {
            txtStatTotal.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStatActive.Text = _allRows.Count(r => r.is_active).ToString();
            txtStatInactive.Text = _allRows.Count(r => !r.is_active).ToString();
            txtStatTaxable.Text = _allRows.Count(r => r.is_taxable).ToString();
        }
        #endregion

        #region Events

        /// <summary>
        /// Names are matched as trimmed, lower-cased substrings. The code is matched as a raw
        /// substring, so searching "1" finds codes 1, 10 to 19 and 21. An empty search shows a copy
        /// of all rows.
        /// </summary>
        private void ApplySearch()
        {
            string s = txtSearch.Text?.Trim().ToLower() ?? "";
            _filteredRows = string.IsNullOrEmpty(s) ? _allRows.ToList() :
                _allRows.Where(r => (r.aname ?? "").ToLower().Contains(s) || (r.ename ?? "").ToLower().Contains(s) || (r.code ?? "").Contains(s)).ToList();
            // Assigning a new list each time makes the grid redraw without needing an observable
            // collection.
            dgMain.ItemsSource = _filteredRows;
        }

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplySearch();

        /// <summary>
        /// Only a real row fills the form. When the selection becomes null, for example from
        /// ClearForm, nothing happens here, so ClearForm resets the form itself.
        /// </summary>
        private void DgMain_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgMain.SelectedItem is AllowanceTypeRow row)
            {
                _editId = row.Id; _editCode = row.code;
                txtCode.Text = row.code; txtAName.Text = row.aname; txtEName.Text = row.ename;
                // Zero values are shown as empty boxes, and an empty box parses back to 0 on save,
                // so the value round-trips.
                txtDefaultValue.Text = row.default_value > 0 ? row.default_value.ToString() : "";
                txtMaxValue.Text = row.max_value > 0 ? row.max_value.ToString() : "";
                chkTaxable.IsChecked = row.is_taxable;
                chkAttendanceDep.IsChecked = row.is_attendance_dependent;
                chkActive.IsChecked = row.is_active;
                // The combo item is matched by its Tag. If no tag matches, the previous selection
                // stays.
                foreach (ComboBoxItem item in cmbCalcMethod.Items)
                    if (item.Tag?.ToString() == row.calc_method) { cmbCalcMethod.SelectedItem = item; break; }
                txtFormTitle.Text = _language == 0 ? "💰 تعديل نوع البدل" : "💰 Edit Allowance Type";
                txtSaveBtn.Text = _language == 0 ? "تحديث" : "Update";
            }
        }

        /// <summary>
        /// Puts the form back into add mode with defaults: first calc method, not taxable,
        /// attendance-dependent and active.
        /// </summary>
        private void ClearForm()
        {
            _editId = 0; _editCode = "";
            txtCode.Text = ""; txtAName.Text = ""; txtEName.Text = "";
            txtDefaultValue.Text = ""; txtMaxValue.Text = "";
            cmbCalcMethod.SelectedIndex = 0;
            chkTaxable.IsChecked = false; chkAttendanceDep.IsChecked = true; chkActive.IsChecked = true;
            dgMain.SelectedItem = null;
            txtFormTitle.Text = _language == 0 ? "💰 إضافة نوع بدل جديد" : "💰 Add New Allowance Type";
            txtSaveBtn.Text = _language == 0 ? "حفظ" : "Save";
        }

        #endregion

        #region CRUD

        /// <summary>
        /// Editing requires the edit permission and adding requires the add permission, chosen by
        /// whether _editId is set.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // ⭐ صلاحية
            if (_editId > 0 ? !Work_Hub.Services.PermissionGate.CanEdit("payroll") : !Work_Hub.Services.PermissionGate.CanAdd("payroll"))
                { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }

            try
            {
                // Single quotes are doubled because the names are placed inside N'...' literals in
                // the SQL text.
                string an = (txtAName.Text ?? "").Trim().Replace("'", "''");
                string en = (txtEName.Text ?? "").Trim().Replace("'", "''");
                // At least one of the two names is required; the other may stay empty.
                if (string.IsNullOrEmpty(an) && string.IsNullOrEmpty(en)) { UpdateStatus(_language == 0 ? "أدخل الاسم" : "Enter name", false); return; }

                // New records take the next free code at save time and ignore the text box. An
                // edit uses the text box as is, and it is written unquoted as code={c}, so it has
                // to be numeric text for the statement to run.
                string c = _editId > 0 ? txtCode.Text : GetNextCode().ToString() ?? "";
                // Falls back to "Fixed" when no combo item or tag is selected.
                string cm = (cmbCalcMethod.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Fixed";
                // The Arabic decimal separator is swapped for the current culture's separator
                // before parsing, so "12٫5" becomes 12.5 under en-US. A failed parse leaves the
                // value at 0.
                decimal.TryParse((txtDefaultValue.Text ?? "").Replace("٫", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out decimal dv);
                decimal.TryParse((txtMaxValue.Text ?? "").Replace("٫", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out decimal mv);
                bool tax = chkTaxable.IsChecked ?? false;
                bool attDep = chkAttendanceDep.IsChecked ?? false;
                bool act = chkActive.IsChecked ?? false;

                if (_editId > 0)
                {
                    // Decimals are written with the invariant culture so the SQL always gets "."
                    // as the decimal point, whatever the UI culture. The WHERE uses the code
                    // captured at selection.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE allowance_types SET
                            code={c}, aname=N'{an}', ename=N'{en}',
                            calc_method=N'{cm}', default_value={dv.ToString(CultureInfo.InvariantCulture)}, max_value={mv.ToString(CultureInfo.InvariantCulture)},
                            is_taxable={(tax ? 1 : 0)}, is_attendance_dependent={(attDep ? 1 : 0)},
                            is_active={(act ? 1 : 0)},
                            modified_by={App.UserCode}, modified_date=GETDATE(),
                            Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE code='{_editCode}'");
                    // The sync record is keyed by the selected row's Id and carries the values
                    // just written, including the possibly changed code.
                    if (_syncService != null) _syncService.TrackUpdate("allowance_types", _editId, null, BuildSyncData(c, an, en, cm, dv, mv, tax, attDep, act));
                }
                else
                {
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO allowance_types(
                            code, aname, ename, calc_method, default_value, max_value,
                            is_taxable, is_attendance_dependent, is_active,
                            company_id, created_by, created_date, Iding, pc_nm)
                        VALUES(
                            {c}, N'{an}', N'{en}', N'{cm}', {dv.ToString(CultureInfo.InvariantCulture)}, {mv.ToString(CultureInfo.InvariantCulture)},
                            {(tax ? 1 : 0)}, {(attDep ? 1 : 0)}, {(act ? 1 : 0)},
                            {App.CompanyId},
                            {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    if (_syncService != null)
                    {
                        // The new row's Id is read back as the largest Id in the table right after
                        // the insert.
                        int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM allowance_types");
                        _syncService.TrackInsert("allowance_types", newId, BuildSyncData(c, an, en, cm, dv, mv, tax, attDep, act));
                    }
                }
                // Clearing before reloading returns the form to add mode, and the final status
                // replaces the row-count message that LoadData sets.
                ClearForm(); LoadData(); UpdateStatus(_language == 0 ? "تم الحفظ ✅" : "Saved ✅", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private object BuildSyncData(string code, string an, string en, string cm, decimal dv, decimal mv, bool tax, bool attDep, bool act) =>
            new { code, aname = an, ename = en, calc_method = cm, default_value = dv, max_value = mv, is_taxable = tax, is_attendance_dependent = attDep, is_active = act };

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Nothing happens without a selected row. Codes that parse to 1 to 13 are refused
            // before any database check, while non-numeric codes go on to the later checks.
            if (dgMain.SelectedItem is not AllowanceTypeRow row) return;

            // ⭐ حماية من حذف الأنواع الأساسية (1-13)
            if (int.TryParse(row.code, out int codeNum) && codeNum >= 1 && codeNum <= 13)
            {
                // The Arabic message names aname and the English one names ename, then the handler
                // stops without deleting.
                MessageBox.Show(_language == 0
                    ? $"⚠ لا يمكن حذف '{row.aname}'\n\nهذا نوع بدل أساسي مطلوب للنظام.\nلتعطيله، شيل علامة 'نشط' بدل الحذف."
                    : $"⚠ Cannot delete '{row.ename}'\n\nThis is a system-required allowance type.\nTo disable it, uncheck 'Active' instead.",
                    _language == 0 ? "تحذير" : "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A false result from DeleteGuard.CanDelete ends the handler here.
            if (Helpers.DeleteGuard.CanDelete("allowance_types", row.code ?? "")==false) return;
            // تحقق من الربط بالموظفين
            try
            {
                // Links are counted by allowance_type_id equal to this row's code, not its Id.
                // Flags are compared as lower-cased text against '1' or 'true', so both bit and
                // text columns match; NULL active counts as active and NULL deleted counts as not
                // deleted.
                int usedCount = DatabaseHelper.ExecuteScalar<int>(
                    "SELECT COUNT(*) FROM employee_allowances WHERE allowance_type_id=" + row.code +
                    " AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')" +
                    " AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')");
                if (usedCount > 0)
                {
                    // The extra warning appears only when linked employees exist, and any answer
                    // but Yes cancels the delete.
                    var check = MessageBox.Show(_language == 0
                        ? $"⚠ هناك {usedCount} موظف عندهم هذا البدل.\nوالحذف سيجعلهم بدون نوع بدل!\n\nأمتأكد؟"
                        : $"⚠ {usedCount} employee(s) have this allowance.\nDeleting will leave them with no type!\n\nProceed?",
                        _language == 0 ? "تحذير" : "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (check != MessageBoxResult.Yes) return;
                }
            }
            catch { }
            // This final confirmation is shown even if the usage query failed, because that
            // exception is swallowed above.
            if (MessageBox.Show(_language == 0 ? $"حذف '{row.aname}'؟" : $"Delete '{row.ename}'?", "", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                try
                {
                    // The row is deleted by code, while the sync record carries the Id together
                    // with the code.
                    DatabaseHelper.ExecuteNonQuery("DELETE FROM allowance_types WHERE code=" + row.code);
                    _syncService?.TrackDelete("allowance_types", row.Id, new { code = row.code });
                    ClearForm(); LoadData(); UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        #endregion

        #region Print

        /// <summary>
        /// Fills App's shared report fields with the filtered rows and then opens a
        /// PrintPreviewWindow as a modal dialog.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty filter result stops before any report field is touched.
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = App.rep_sub_hed2 = App.rep_sub_hed3 = App.rep_sub_hed4 = "";
                // Widths, heights and labels left over from an earlier report are reset before
                // this one's columns are set.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Seven columns are used, so column 8 is the first unused one; columns 8 to 26 get
                // width 0 and height -10 below.
                int j = 8;
                // Headers come from the grid columns, so the printed titles follow the language
                // chosen in ApplyLanguage.
                App.rep_cols[1] = (colCode.Header)?.ToString() ?? "";
                App.rep_cols[2] = (colAName.Header)?.ToString() ?? "";
                App.rep_cols[3] = (colEName.Header)?.ToString() ?? "";
                App.rep_cols[4] = (colCalcMethod.Header)?.ToString() ?? "";
                App.rep_cols[5] = (colDefaultVal.Header)?.ToString() ?? "";
                App.rep_cols[6] = (colTaxable.Header)?.ToString() ?? "";
                App.rep_cols[7] = (colActive.Header)?.ToString() ?? "";
                // Relative widths of the seven printed columns: code, the two names, method, value
                // and the two icon columns.
                App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 5;
                App.rep_cols_w[4] = 3; App.rep_cols_w[5] = 2.5;
                App.rep_cols_w[6] = 1.25; App.rep_cols_w[7] = 1.25;
                for (int k = j; k <= 26; k++) { App.rep_cols_h[k] = -10; App.rep_cols_w[k] = 0; }

                // Arrays are one slot longer than the row count, so 5 rows give arrays of 6 and
                // the last slot stays null.
                int cnt = _filteredRows.Count + 1;
                App.data1 = new string[cnt]; App.data2 = new string[cnt]; App.data3 = new string[cnt];
                App.data4 = new string[cnt]; App.data5 = new string[cnt]; App.data6 = new string[cnt];
                App.data7 = new string[cnt]; App.data8 = new string[cnt]; App.data9 = new string[cnt];
                App.data10 = new string[cnt]; App.data11 = new string[cnt]; App.data12 = new string[cnt];
                App.data13 = new string[cnt]; App.data14 = new string[cnt]; App.data15 = new string[cnt];
                App.data16 = new string[cnt]; App.data17 = new string[cnt]; App.data18 = new string[cnt];
                App.data19 = new string[cnt]; App.data20 = new string[cnt]; App.data21 = new string[cnt];
                App.data22 = new string[cnt]; App.data23 = new string[cnt]; App.data24 = new string[cnt];
                App.data25 = new string[cnt]; App.data26 = new string[cnt];
                App.datasignature1 = new string[cnt]; App.datasignature2 = new string[cnt]; App.datasignature3 = new string[cnt];
                App.datasignature4 = new string[cnt]; App.datasignature5 = new string[cnt]; App.datasignature6 = new string[cnt];
                App.datasignature7 = new string[cnt]; App.datasignature8 = new string[cnt]; App.datasignature9 = new string[cnt];
                App.datasignature10 = new string[cnt]; App.datasignature11 = new string[cnt]; App.datasignature12 = new string[cnt];
                App.datasignature13 = new string[cnt]; App.datasignature14 = new string[cnt];
                App.datalast1 = new string[cnt]; App.datalast2 = new string[cnt]; App.datalast3 = new string[cnt];
                App.datalast4 = new string[cnt]; App.datalast5 = new string[cnt]; App.datalast6 = new string[cnt];
                App.datalast7 = new string[cnt]; App.datalast8 = new string[cnt]; App.datalast9 = new string[cnt];
                App.datalast10 = new string[cnt]; App.datalast11 = new string[cnt]; App.datalast12 = new string[cnt];
                App.datalast13 = new string[cnt]; App.datalast14 = new string[cnt];
                App.data_back_color = new System.Drawing.Color[cnt]; App.data_Fore_color = new System.Drawing.Color[cnt];

                // Only seven fields are filled; max value and attendance dependence are not
                // printed. default_value uses "N2" in the current culture, so 1500 prints as
                // "1,500.00" under en-US.
                for (int i = 0; i < _filteredRows.Count; i++)
                {
                    var r = _filteredRows[i];
                    App.data1[i] = r.code; App.data2[i] = r.aname; App.data3[i] = r.ename;
                    App.data4[i] = r.calc_display; App.data5[i] = r.default_value.ToString("N2");
                    App.data6[i] = r.taxable_icon; App.data7[i] = r.active_icon;
                }
                App.ReportName = txtPageTitle.Text;
                var pw = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                // The preview takes the page's current theme before it is shown modally.
                pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        #endregion

        #region Navigation

        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();
        /// <summary>
        /// Clearing first leaves the form in add mode after the reload.
        /// </summary>
        private void BtnRefresh_Click(object s, RoutedEventArgs e) { ClearForm(); LoadData(); }
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window gets the page's language and theme and is owned by the host window.
            var w = new Work_Hub.Windows.AllowanceTypesHelpWindow(_language);
            w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }
        /// <summary>
        /// Only hides the control; its state and loaded data stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside a desktop window the host closes the page; otherwise the page is removed from
            // a ContentControl parent by clearing its content.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// A failing toast is ignored, so the status text and the green or red indicator are still
        /// updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        #endregion
        /// <summary>
        /// Lets digits through plus one decimal separator, either "." or "٫". Once either separator
        /// is present, a second one of either kind is rejected, and every other character,
        /// including a minus sign, is blocked.
        /// </summary>
        private void DecimalOnly_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (sender is System.Windows.Controls.TextBox tb)
            {
                // فواصل عشرية (. أو ٫)
                if (e.Text == "." || e.Text == "٫")
                {
                    e.Handled = tb.Text.Contains(".") || tb.Text.Contains("٫");
                    return;
                }
                e.Handled = !char.IsDigit(e.Text[0]);
            }
        }

        /// <summary>
        /// Pasted text is accepted only if it parses as a decimal in the current culture. Any paste
        /// without string data is cancelled.
        /// </summary>
        private void NumericPasting(object sender, System.Windows.DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                if (!decimal.TryParse((string)e.DataObject.GetData(typeof(string)), out _))
                    e.CancelCommand();
            }
            else e.CancelCommand();
        }
        #region Theme & Language

        /// <summary>
        /// Swaps the page's brush resources between dark and light sets. The stored flag is reused
        /// when the print preview and help windows are opened.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }

        /// <summary>
        /// Builds a SolidColorBrush from a hex color string such as "#0F172A".
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets every label, button text and grid header in one language along with the layout
        /// direction. The grid headers also become the printed column titles.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "أنواع البدلات"; txtPageSubtitle.Text = "إدارة أنواع البدلات والعلاوات"; lblGridTitle.Text = "قائمة البدلات";
                lblStatTotal.Text = "الإجمالي"; lblStatActive.Text = "نشط"; lblStatInactive.Text = "غير نشط"; lblStatTaxable.Text = "خاضع للضريبة";
                txtFormTitle.Text = "💰 إضافة نوع بدل جديد"; lblAName.Text = "الاسم بالعربي"; lblEName.Text = "الاسم بالإنجليزي";
                lblCalcMethod.Text = "طريقة الحساب"; calcFixed.Content = "مبلغ ثابت"; calcPercent.Content = "نسبة من الأساسي";
                lblDefaultValue.Text = "القيمة الافتراضية"; lblMaxValue.Text = "الحد الأقصى";
                lblTaxable.Text = "خاضع للضريبة"; lblAttendanceDep.Text = "يقل بالغياب (يُحسب بالحضور)"; lblActive.Text = "نشط";
                txtSaveBtn.Text = "حفظ"; txtClearBtn.Text = "جديد"; txtSearch.ToolTip = "بحث";
                colCode.Header = "الكود"; colAName.Header = "عربي"; colEName.Header = "إنجليزي"; colCalcMethod.Header = "الحساب";
                colDefaultVal.Header = "القيمة"; colTaxable.Header = "ضريبة"; colAttendanceDep.Header = "يقل بالغياب"; colActive.Header = "نشط";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Allowance Types"; txtPageSubtitle.Text = "Manage allowance and benefit types"; lblGridTitle.Text = "Allowances List";
                lblStatTotal.Text = "Total"; lblStatActive.Text = "Active"; lblStatInactive.Text = "Inactive"; lblStatTaxable.Text = "Taxable";
                txtFormTitle.Text = "💰 Add New Allowance Type"; lblAName.Text = "Arabic Name"; lblEName.Text = "English Name";
                lblCalcMethod.Text = "Calculation Method"; calcFixed.Content = "Fixed Amount"; calcPercent.Content = "% of Basic";
                lblDefaultValue.Text = "Default Value"; lblMaxValue.Text = "Maximum Value";
                lblTaxable.Text = "Taxable"; lblAttendanceDep.Text = "Reduced by absence (attendance-based)"; lblActive.Text = "Active";
                txtSaveBtn.Text = "Save"; txtClearBtn.Text = "New"; txtSearch.ToolTip = "Search";
                colCode.Header = "Code"; colAName.Header = "Arabic"; colEName.Header = "English"; colCalcMethod.Header = "Calc";
                colDefaultVal.Header = "Value"; colTaxable.Header = "Tax"; colAttendanceDep.Header = "Att.-Based"; colActive.Header = "Active";
                txtStatus.Text = "Ready";
            }
        }
        #endregion
    }
}
