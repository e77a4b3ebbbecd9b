/*
 * Maintains the list of task types a sales rep performs on visits, stored in rep_task_types.
 * LoadData reads the non-deleted rows, each with a count of live visit_tasks that use it, into an
 * observable collection bound to the grid. Selecting a row copies it into the form and sets
 * _editId; an empty _editId means a new record. Save then updates or inserts, Delete soft-deletes
 * only unused types, and both reload the grid and reset the form. Each change is also reported to
 * a SyncService when one exists, and Print copies the loaded rows into the static report fields on
 * App before opening a preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.salesreps.salesreps1
{
    public partial class RepTaskTypesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Used in the built SQL and as the sync table key; LoadData and the MAX(Id) query spell
        /// the table name out literally, so a rename must change all three.
        /// </summary>
        private const string TABLE_NAME = "rep_task_types";

        /// <summary>
        /// 0 selects right-to-left Arabic text across the page and any other value selects English;
        /// it is read once in the constructor, so a later change to App.Language does not affect an
        /// open page.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Bound once as the grid's ItemsSource; LoadData clears and refills this same instance, so
        /// replacing it would detach the grid.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<RepTaskTypeItem> _items = new();
        /// <summary>
        /// Holds the code, not the database Id, of the row being edited; Save, Delete and the
        /// permission check all branch on whether it is empty.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Stays null when no connection string is set or construction throws; every tracking call
        /// uses ?. so saving still works without it.
        /// </summary>
        private SyncService? _syncService;

        public RepTaskTypesPage()
        {
            InitializeComponent();
            // When access is denied the constructor stops here, leaving the page without combos,
            // texts, data or button permissions.
            if (!Services.PermissionGate.RequireAccess(this, "salesreps")) return;
            // Deferred to Loaded so it runs on the page's buttons once the control is in the
            // visual tree.
            this.Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "salesreps");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            RepTaskTypeItem.SetLanguage(_language);

            // Any failure to build the sync service is swallowed and the page runs without change
            // tracking.
            try {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            } catch { }

            // Combos need their items before BtnNew_Click sets SelectedIndex, and ApplyLanguage
            // must set the column headers that Print later reads, so this order matters;
            // BtnNew_Click last leaves the form in new-record mode.
            LoadCombos();
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
            LoadData();
            BtnNew_Click(null, null);
        }

        private void LoadCombos()
        {
            // Keys 0 and 1 are written straight into the bit columns through SelectedValue; each
            // combo gets its own copy of the list.
            var yesNo = _language != 0
                ? new List<KeyValuePair<int, string>> { new(0, "— No"), new(1, "Yes ✓") }
                : new List<KeyValuePair<int, string>> { new(0, "— لا"), new(1, "نعم ✓") };
            cmbRequiresPhoto.ItemsSource = new List<KeyValuePair<int, string>>(yesNo);
            cmbRequiresPhoto.DisplayMemberPath = "Value"; cmbRequiresPhoto.SelectedValuePath = "Key"; cmbRequiresPhoto.SelectedIndex = 0;
            cmbRequiresSignature.ItemsSource = new List<KeyValuePair<int, string>>(yesNo);
            cmbRequiresSignature.DisplayMemberPath = "Value"; cmbRequiresSignature.SelectedValuePath = "Key"; cmbRequiresSignature.SelectedIndex = 0;

            // Active comes first, so SelectedIndex 0 means key 1 and new records default to
            // active.
            var statusItems = _language != 0
                ? new List<KeyValuePair<int, string>> { new(1, "✅ Active"), new(0, "❌ Inactive") }
                : new List<KeyValuePair<int, string>> { new(1, "✅ نشط"), new(0, "❌ غير نشط") };
            cmbActive.ItemsSource = statusItems;
            cmbActive.DisplayMemberPath = "Value"; cmbActive.SelectedValuePath = "Key"; cmbActive.SelectedIndex = 0;
        }

        /// <summary>
        /// The usage_count subquery matches visit_tasks.task_type_id against the code, not the Id,
        /// and skips tasks flagged deleted, so a type referenced by two live tasks and one deleted
        /// task shows 2.
        /// </summary>
        private void LoadData()
        {
            // Cleared before the query runs, so a failed query leaves an empty grid with the error
            // in the status bar instead of stale rows.
            _items.Clear();
            try {
                var dt = DatabaseHelper.ExecuteQuery(
                    @"SELECT rt.Id, rt.code, rt.aname, rt.ename, rt.requires_photo, rt.requires_signature, rt.is_active, rt.notes,
                    (SELECT COUNT(*) FROM visit_tasks vt WHERE vt.task_type_id = rt.code AND ISNULL(vt.is_deleted,0) = 0) AS usage_count
                FROM rep_task_types rt WHERE rt.is_deleted = 0 ORDER BY rt.code");

                // A NULL in any of the three flag columns is read as false; the DBNull check runs
                // first because Convert.ToBoolean throws on DBNull.
                foreach (DataRow row in dt.Rows) {
                    _items.Add(new RepTaskTypeItem {
                        DbId = Convert.ToInt32(row["Id"]),
                        Code = row["code"]?.ToString()?.Trim() ?? "",
                        NameAr = row["aname"]?.ToString()?.Trim() ?? "",
                        NameEn = row["ename"]?.ToString()?.Trim() ?? "",
                        RequiresPhoto = row["requires_photo"] != DBNull.Value && Convert.ToBoolean(row["requires_photo"]),
                        RequiresSignature = row["requires_signature"] != DBNull.Value && Convert.ToBoolean(row["requires_signature"]),
                        IsActive = row["is_active"] != DBNull.Value && Convert.ToBoolean(row["is_active"]),
                        UsageCount = Convert.ToInt32(row["usage_count"]),
                        Notes = row["notes"]?.ToString()?.Trim() ?? "",
                    });
                }
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} نوع" : $"{_items.Count} types";
            } catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Editing an existing row needs edit permission and creating one needs add permission,
            // chosen by whether _editId is set.
            if (!string.IsNullOrEmpty(_editId) ? !Services.PermissionGate.CanEdit("salesreps") : !Services.PermissionGate.CanAdd("salesreps")) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try {
                string nameAr = txtNameAr.Text?.Trim() ?? "";
                string nameEn = txtNameEn.Text?.Trim() ?? "";
                // Either name alone is enough; only a record with both names blank is rejected.
                if (string.IsNullOrEmpty(nameAr) && string.IsNullOrEmpty(nameEn)) {
                    msgs.Show(_language == 0 ? "يرجى إدخال اسم نوع المهمة" : "Enter task type name"); return;
                }

                // SelectedValue is an int only while an item is selected; otherwise the fallbacks
                // are 0 for both requirement flags and 1 for active.
                int reqPhoto = cmbRequiresPhoto.SelectedValue is int rp ? rp : 0;
                int reqSig = cmbRequiresSignature.SelectedValue is int rs ? rs : 0;
                int isActive = cmbActive.SelectedValue is int a ? a : 1;
                // Notes go through SafeString once here and are used as they are in both SQL
                // statements, while the names are wrapped at each interpolation.
                string notes = DatabaseHelper.SafeString(txtNotes.Text?.Trim() ?? "");

                if (_editId != "")
                {
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET 
                        aname=N'{DatabaseHelper.SafeString(nameAr)}', ename=N'{DatabaseHelper.SafeString(nameEn)}',
                        requires_photo={reqPhoto}, requires_signature={reqSig}, is_active={isActive}, notes=N'{notes}',
                        modified_by={App.UserCode}, modified_date=GETDATE()
                        WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                    // The row is identified by code, with 0 passed as the id, and both objects
                    // carry the newly saved values.
                    _syncService?.TrackUpdate(TABLE_NAME, 0, new { code = _editId, nameAr, nameEn, requiresPhoto = reqPhoto == 1, requiresSignature = reqSig == 1, isActive = isActive == 1, notes }, new { code = _editId, nameAr, nameEn, requiresPhoto = reqPhoto == 1, requiresSignature = reqSig == 1, isActive = isActive == 1, notes });
                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The insert text holds an @code placeholder alongside the "RTT-" prefix and
                    // width 4 given to the helper, and the returned code is what the status
                    // message and sync record report.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", "RTT-", 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, aname, ename, requires_photo, requires_signature, is_active, notes, is_deleted,
                         company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{DatabaseHelper.SafeString(nameAr)}', N'{DatabaseHelper.SafeString(nameEn)}',
                            {reqPhoto}, {reqSig}, {isActive}, N'{notes}', 0,
                            {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{DatabaseHelper.SafeString(Environment.MachineName)}')");
                    // The new row's Id is taken as the highest Id in the table right after the
                    // insert and is used as the sync record's id.
                    int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM rep_task_types");
                    _syncService?.TrackInsert(TABLE_NAME, newId, new { code = newCode, nameAr, nameEn, requiresPhoto = reqPhoto == 1, requiresSignature = reqSig == 1, isActive = isActive == 1, notes });
                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }
                // The reload makes the grid show the saved row, and the reset returns the form to
                // new-record mode so the next Save inserts.
                LoadData(); BtnNew_Click(null, null);
            } catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnNew_Click(object? s, RoutedEventArgs? e)
        {
            // Clearing _editId is what turns the next Save into an insert and makes Delete do
            // nothing.
            _editId = "";
            // Display text only; Save never reads txtCode, since the code for a new row comes from
            // GenerateSequentialCode.
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            txtNameAr.Text = ""; txtNameEn.Text = "";
            txtNotes.Text = "";
            // Index 0 means No for both requirement combos and Active for the status combo.
            cmbRequiresPhoto.SelectedIndex = 0; cmbRequiresSignature.SelectedIndex = 0; cmbActive.SelectedIndex = 0;
            txtNameAr.Focus();
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (_editId == "") return;
            // Looks the type up in the loaded list, so the usage count checked below is the one
            // from the last LoadData.
            var item = _items.FirstOrDefault(x => x.Code == _editId);
            if (item == null) return;
            // A type still referenced by any live visit task cannot be deleted; the message
            // reports how many tasks use it.
            if (item.UsageCount > 0) { msgs.Show(_language == 0 ? $"لا يمكن حذف النوع — مستخدم في {item.UsageCount} مهمة" : $"Cannot delete — used in {item.UsageCount} tasks"); return; }
            // Stops without changes when msk_ask.Show returns false.
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا النوع؟" : "Delete this type?")) return;
            try {
                // Soft delete only: the row stays in the table and disappears from the grid
                // because LoadData filters on is_deleted = 0.
                DatabaseHelper.ExecuteNonQuery(
                    $"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                _syncService?.TrackUpdate(TABLE_NAME, 0, new { code = _editId, isDeleted = true }, new { code = _editId, isDeleted = true });
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData(); BtnNew_Click(null, null);
            } catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void DgData_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // SelectionChanged also fires when the selection is cleared, for example when LoadData
            // empties the collection; the type check skips that case so _editId and the form keep
            // their values.
            if (dgData.SelectedItem is RepTaskTypeItem item)
            {
                _editId = item.Code;
                txtCode.Text = item.Code;
                txtNameAr.Text = item.NameAr; txtNameEn.Text = item.NameEn;
                // Setting SelectedValue to 1 or 0 picks the combo item with that key, the reverse
                // of the mapping Save reads.
                cmbRequiresPhoto.SelectedValue = item.RequiresPhoto == true ? 1 : 0;
                cmbRequiresSignature.SelectedValue = item.RequiresSignature == true ? 1 : 0;
                cmbActive.SelectedValue = item.IsActive == true ? 1 : 0;
                txtNotes.Text = item.Notes;
            }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            // The help window gets the page's current language and theme and opens modally over
            // the page's window.
            var w = new RepTaskTypesHelpWindow(_language); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog();
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try {
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // Every shared report slot is reset before this page fills its eight columns, so
                // widths, headers or row data left by another report do not carry over.
                App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = txtRecordsCount.Text; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0; for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 8; i++) App.rep_cols_h[i] = 0; for (int i = 9; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                // Columns 1 to 8 line up with rep_cols[1..8] and data1 to data8 below, in grid
                // order.
                App.doc_orin = "2"; App.rep_cols_w[1] = 2; App.rep_cols_w[2] = 6; App.rep_cols_w[3] = 6; App.rep_cols_w[4] = 2; App.rep_cols_w[5] = 2; App.rep_cols_w[6] = 2; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 7;
                App.rep_cols[1] = colCode.Header?.ToString() ?? ""; App.rep_cols[2] = colNameAr.Header?.ToString() ?? ""; App.rep_cols[3] = colNameEn.Header?.ToString() ?? "";
                App.rep_cols[4] = colRequiresPhoto.Header?.ToString() ?? ""; App.rep_cols[5] = colRequiresSignature.Header?.ToString() ?? ""; App.rep_cols[6] = colUsageCount.Header?.ToString() ?? ""; App.rep_cols[7] = colActive.Header?.ToString() ?? ""; App.rep_cols[8] = colNotes.Header?.ToString() ?? "";
                // Each data array is one element longer than the number of rows, and its last
                // element is left empty.
                int c = _items.Count + 1;
                App.data1 = new string[c];App.data2 = new string[c];App.data3 = new string[c];App.data4 = new string[c];App.data5 = new string[c];App.data6 = new string[c];App.data7 = new string[c];App.data8 = new string[c];App.data9 = new string[c];App.data10 = new string[c];App.data11 = new string[c];App.data12 = new string[c];App.data13 = new string[c];App.data14 = new string[c];App.data15 = new string[c];App.data16 = new string[c];App.data17 = new string[c];App.data18 = new string[c];App.data19 = new string[c];App.data20 = new string[c];App.data21 = new string[c];App.data22 = new string[c];App.data23 = new string[c];App.data24 = new string[c];App.data25 = new string[c];App.data26 = new string[c];
                App.datasignature1 = new string[c];App.datasignature2 = new string[c];App.datasignature3 = new string[c];App.datasignature4 = new string[c];App.datasignature5 = new string[c];App.datasignature6 = new string[c];App.datasignature7 = new string[c];App.datasignature8 = new string[c];App.datasignature9 = new string[c];App.datasignature10 = new string[c];App.datasignature11 = new string[c];App.datasignature12 = new string[c];App.datasignature13 = new string[c];App.datasignature14 = new string[c];
                App.datalast1 = new string[c];App.datalast2 = new string[c];App.datalast3 = new string[c];App.datalast4 = new string[c];App.datalast5 = new string[c];App.datalast6 = new string[c];App.datalast7 = new string[c];App.datalast8 = new string[c];App.datalast9 = new string[c];App.datalast10 = new string[c];App.datalast11 = new string[c];App.datalast12 = new string[c];App.datalast13 = new string[c];App.datalast14 = new string[c];
                App.data_back_color = new System.Drawing.Color[c];App.data_Fore_color = new System.Drawing.Color[c];
                // Item i fills row i of data1 to data8 in the same order as the headers, using the
                // items' display strings for the flag columns.
                for (int i = 0; i < _items.Count; i++) { var it = _items[i]; App.data1[i] = it.Code; App.data2[i] = it.NameAr; App.data3[i] = it.NameEn; App.data4[i] = it.RequiresPhotoDisplay; App.data5[i] = it.RequiresSignatureDisplay; App.data6[i] = it.UsageCount.ToString(); App.data7[i] = it.ActiveDisplay; App.data8[i] = it.Notes; }
                App.ReportName = txtPageTitle.Text;
                var pw = new PrintPreviewWindow("Store_code", txtPageTitle.Text); pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
            } catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; its data and form state stay as they are.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window the page asks that window to close it; otherwise it
            // detaches itself from its ContentControl parent, and with neither parent nothing
            // happens.
            if (Window.GetWindow(this) is desktop main) { main.CloseCurrentPage(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }
        /// <summary>
        /// A failure in the toast is ignored, so the status text and the green or red indicator
        /// still update.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) {
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        #region IThemeable
        /// <summary>
        /// Stores the mode so the help and print preview windows opened later get the same theme,
        /// swaps the page's brush resources, and refreshes the grid so existing rows redraw with
        /// the new brushes.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) {
            _isDarkMode = isDarkMode;
            if (isDarkMode) {
                mainGrid.Background = TB("#0F172A");
                this.Resources["PageBackgroundBrush"] = TB("#0F172A"); this.Resources["CardBackgroundBrush"] = TB("#1E293B");
                this.Resources["GridHeaderBrush"] = TB("#334155"); this.Resources["LabelForegroundBrush"] = TB("#94A3B8");
                this.Resources["ValueForegroundBrush"] = TB("#E2E8F0"); this.Resources["GridRowBrush"] = TB("#1E293B");
                this.Resources["GridAltRowBrush"] = TB("#273548"); this.Resources["GridTextBrush"] = TB("#E2E8F0");
                this.Resources["InputBackgroundBrush"] = TB("#334155"); this.Resources["InputBorderBrush"] = TB("#475569");
            } else {
                mainGrid.Background = TB("#F1F5F9");
                this.Resources["PageBackgroundBrush"] = TB("#F1F5F9"); this.Resources["CardBackgroundBrush"] = Brushes.White;
                this.Resources["GridHeaderBrush"] = TB("#475569"); this.Resources["LabelForegroundBrush"] = TB("#64748B");
                this.Resources["ValueForegroundBrush"] = TB("#1E293B"); this.Resources["GridRowBrush"] = Brushes.White;
                this.Resources["GridAltRowBrush"] = TB("#F8FAFC"); this.Resources["GridTextBrush"] = TB("#1E293B");
                this.Resources["InputBackgroundBrush"] = TB("#F8FAFC"); this.Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : (Brush)Brushes.White;
            dgData.Items.Refresh();
        }
        /// <summary>
        /// Parses the hex text into a new brush on every call; an unparseable string throws.
        /// </summary>
        private SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        #endregion

        #region Language
        /// <summary>
        /// Headers set here are also read by BtnPrint_Click as report column titles, which is why
        /// the constructor calls this before any print can happen.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0) {
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "أنواع مهام المندوب"; txtPageSubtitle.Text = "تعريف أنواع المهام التي ينجزها المندوب أثناء الزيارة";
                lblGridTitle.Text = "قائمة أنواع المهام"; txtStatus.Text = "جاهز";
                lblCode.Text = "🔢 الكود:"; lblNameAr.Text = "📋 الاسم (عربي):"; lblNameEn.Text = "📋 الاسم (إنجليزي):";
                lblRequiresPhoto.Text = "📷 يتطلب صورة:"; lblRequiresSignature.Text = "✍️ يتطلب توقيع:";
                lblActive.Text = "✅ الحالة:"; lblNotes.Text = "📎 ملاحظات:";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                colCode.Header = "الكود"; colNameAr.Header = "الاسم (عربي)"; colNameEn.Header = "الاسم (إنجليزي)";
                colRequiresPhoto.Header = "صورة"; colRequiresSignature.Header = "توقيع"; colUsageCount.Header = "الاستخدام";
                colActive.Header = "الحالة"; colNotes.Header = "ملاحظات";
                txtHint.Text = "💡 مهام المندوب: عرض منتج، تسليم فاتورة، تحصيل مبلغ، أخذ طلبية، فحص رفوف...";
            } else {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Rep Task Types"; txtPageSubtitle.Text = "Define task types performed by reps during visits";
                lblGridTitle.Text = "Task Types List"; txtStatus.Text = "Ready";
                lblCode.Text = "🔢 Code:"; lblNameAr.Text = "📋 Name (Ar):"; lblNameEn.Text = "📋 Name (En):";
                lblRequiresPhoto.Text = "📷 Requires Photo:"; lblRequiresSignature.Text = "✍️ Requires Signature:";
                lblActive.Text = "✅ Status:"; lblNotes.Text = "📎 Notes:";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                colCode.Header = "Code"; colNameAr.Header = "Name (Ar)"; colNameEn.Header = "Name (En)";
                colRequiresPhoto.Header = "Photo"; colRequiresSignature.Header = "Signature"; colUsageCount.Header = "Usage";
                colActive.Header = "Status"; colNotes.Header = "Notes";
                txtHint.Text = "💡 Tasks: Product demo, Invoice delivery, Collection, Take order, Shelf check...";
            }
        }
        #endregion
    }
}
