/*
 * Runs a single editor page that lists, adds, edits, soft-deletes and prints the rows of one
 * lookup table, whose name, code prefix, colors, icon and titles the constructor receives. The
 * constructor checks access, applies language and theme, binds the grid to _items, loads rows and
 * resets the form to new mode. _editId switches Save between insert and update: it is set from the
 * selected grid row and cleared by BtnNew_Click. Save and delete write SQL through DatabaseHelper,
 * report the change to SyncService when one exists, then reload the grid and reset the form.
 * Printing copies the grid rows into shared App report fields before it opens a preview window.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects6
{
    /// <summary>
    /// Reusable lookup page for Projects small/rapid Site dropdowns tables (same schema everywhere):
    /// code, aname, ename, color, sort_order, is_active, company_id, is_deleted, created/modified dates.
    /// </summary>
    public partial class SiteLookupPage : System.Windows.Controls.UserControl, IThemeable
    {
        // ==============================================================
        // بيانات قائمة الموقع - محلية لكل شركة (قابلة للتعديل من الشاشة)
        // ==============================================================
        private readonly string TABLE_NAME;
        /// <summary>
        /// Passed to DatabaseHelper.GenerateSequentialCode as the prefix for the codes of new rows.
        /// </summary>
        private readonly string CODE_PREFIX;
        private readonly string TITLE_AR;
        private readonly string TITLE_EN;
        private readonly string SUB_AR;
        private readonly string SUB_EN;
        /// <summary>
        /// Holds color1. It fills blank colors from the database, resets the form, and replaces any
        /// entered color that does not start with "#".
        /// </summary>
        private readonly string DEFAULT_COLOR;
        /// <summary>
        /// Used for every permission and feature check on this page, whatever table the page edits.
        /// </summary>
        private const string FEATURE = "site_management"; // كل القوائم تحت نفس الصلاحية

        /// <summary>
        /// Bound to dgData as its ItemsSource. It is refilled by LoadData and read by printing and
        /// by the default sort value.
        /// </summary>
        private readonly ObservableCollection<LookupItem> _items = new();
        private int _language;
        private bool _isDarkMode;
        /// <summary>
        /// An empty value means the form creates a new row. Otherwise it holds the code of the
        /// selected row, and the update and delete statements match rows by that code, not by DbId.
        /// </summary>
        private string _editId = "";
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws, and each sync call checks
        /// for null first.
        /// </summary>
        private SyncService _syncService;

        public SiteLookupPage(string table, string codePrefix, string icon,
            string color1, string color2, string titleAr, string titleEn,
            string subAr, string subEn)
        {
            // Named controls must exist before the assignments and handlers below use them, so
            // this runs before the access check.
            InitializeComponent();

            TABLE_NAME = table;
            CODE_PREFIX = codePrefix;
            DEFAULT_COLOR = color1;
            TITLE_AR = titleAr;
            TITLE_EN = titleEn;
            SUB_AR = subAr;
            SUB_EN = subEn;

            // ✅ تحقق الصلاحية
            if (!PermissionGate.RequireAccess(this, "projects", FEATURE)) return;
            // Reached only when RequireAccess returned true; if it returns false, the constructor
            // ends here and no data, language or theme is applied.
            this.Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "projects", FEATURE);

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Sets the language on LookupItem before any items are created, presumably for display
            // properties such as ActiveDisplay.
            LookupItem.SetLanguage(_language);

            // A failure here only leaves the page without sync tracking; saving and deleting still
            // work.
            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // An invalid color string throws and skips the remaining visuals in this block, and
            // the error is ignored.
            try
            {
                iconBox.Background = TB(color1);
                btnSave.Background = TB(color1);
                linear1.Color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color1);
                linear2.Color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color2);
                txtIcon.Text = icon;
                txtGridIcon.Text = icon;
            }
            catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);

            dgData.ItemsSource = _items;
            // Loading comes before BtnNew_Click so the default sort value counts the rows just
            // loaded.
            LoadData();
            BtnNew_Click(null, null);
        }

        /// <summary>
        /// Refills _items from all rows that are not soft-deleted, ordered by sort_order and then
        /// by code.
        /// </summary>
        private void LoadData()
        {
            // Cleared before the query, so a failed query leaves the grid empty and shows the
            // error in the status bar.
            _items.Clear();
            try
            {
                DataTable dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT * FROM {TABLE_NAME} WHERE is_deleted=0 ORDER BY sort_order, code");
                foreach (DataRow row in dt.Rows)
                {
                    // Trims text columns and turns missing values into "". A blank color becomes
                    // DEFAULT_COLOR and a null sort_order becomes 0.
                    _items.Add(new LookupItem
                    {
                        DbId = Convert.ToInt32(row["Id"]),
                        Code = row["code"]?.ToString()?.Trim() ?? "",
                        NameAr = row["aname"]?.ToString()?.Trim() ?? "",
                        NameEn = row["ename"]?.ToString()?.Trim() ?? "",
                        Color = string.IsNullOrWhiteSpace(row["color"]?.ToString()) ? DEFAULT_COLOR : row["color"].ToString().Trim(),
                        SortOrder = row["sort_order"] != DBNull.Value ? Convert.ToInt32(row["sort_order"]) : 0,
                        IsActive = DatabaseHelper.ToBool(row["is_active"], true),
                        Notes = row["notes"]?.ToString()?.Trim() ?? ""
                    });
                }
                // The Arabic label is used when _language is 0, and the English one for any other
                // value.
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} بند" : $"{_items.Count} items";
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Checks the edit permission when a row is selected and the add permission otherwise.
        /// FeatureGate is consulted only for new rows.
        /// </summary>
        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            bool isEditCheck = !string.IsNullOrEmpty(_editId);
            if (isEditCheck ? !PermissionGate.CanEditScreen("projects", FEATURE) : !PermissionGate.CanAddScreen("projects", FEATURE))
            { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!isEditCheck && !FeatureGate.CanPerformAction(FEATURE, _language, out string gateMsg))
            { msgs.Show(gateMsg); return; }
            try
            {
                string nameAr = txtNameAr.Text?.Trim() ?? "";
                string nameEn = txtNameEn.Text?.Trim() ?? "";
                // Either name is enough; the save is rejected only when both are blank after
                // trimming.
                if (string.IsNullOrEmpty(nameAr) && string.IsNullOrEmpty(nameEn))
                {
                    msgs.Show(_language == 0 ? "يرجى إدخال الاسم" : "Enter the name");
                    return;
                }

                // Input must start with "#" to be kept; an empty box or "red" both fall back to
                // DEFAULT_COLOR.
                string color = txtColor.Text?.Trim() ?? DEFAULT_COLOR;
                if (!color.StartsWith("#")) color = DEFAULT_COLOR;
                // Non-numeric input such as "abc" saves as 0.
                int sort = int.TryParse(txtSort.Text, out int so) ? so : 0;
                int active = chkActive.IsChecked == true ? 1 : 0;

                bool isEdit = !string.IsNullOrEmpty(_editId);

                if (isEdit)
                {
                    // Notes, company and creation fields are left untouched; only names, color,
                    // order, active flag and the modification stamp change.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET aname=N'{DatabaseHelper.SafeString(nameAr)}', ename=N'{DatabaseHelper.SafeString(nameEn)}',
                        color=N'{DatabaseHelper.SafeString(color)}', sort_order={sort}, is_active={active},
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");

                    if (_syncService != null)
                    {
                        var id = new { code = _editId, aname = nameAr, ename = nameEn, color, sort_order = sort, is_active = active == 1 };
                        // Sends the same anonymous object as both arguments, with 0 as the numeric
                        // argument, so the row is identified only by its code.
                        _syncService.TrackUpdate(TABLE_NAME, 0, id, id);
                    }

                    UpdateStatus(_language == 0 ? "✅ تم التحديث" : "✅ Updated", true);
                }
                else
                {
                    // The insert text carries an @code placeholder, and GenerateSequentialCode
                    // supplies the code; the returned code is used for sync and for the status
                    // message. Notes start empty, and is_deleted starts at 0 so LoadData shows the
                    // new row.
                    string newCode = DatabaseHelper.GenerateSequentialCode(TABLE_NAME, "code", CODE_PREFIX, 4,
                        $@"INSERT INTO {TABLE_NAME}
                        (code, aname, ename, color, sort_order, is_active, notes, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{DatabaseHelper.SafeString(nameAr)}', N'{DatabaseHelper.SafeString(nameEn)}', N'{DatabaseHelper.SafeString(color)}', {sort}, {active}, N'', 0, {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");

                    if (_syncService != null)
                    {
                        var id = new { code = newCode, aname = nameAr, ename = nameEn, color, sort_order = sort, is_active = active == 1, is_deleted = false };
                        _syncService.TrackInsert(TABLE_NAME, 0, id);
                    }

                    UpdateStatus(_language == 0 ? "✅ تم الحفظ: " + newCode : "✅ Saved: " + newCode, true);
                }

                // Reloading first means the reset below sets the next sort value from the updated
                // row count.
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Switches the form to new-row mode. The code box shows a placeholder because the real
        /// code is generated at save time.
        /// </summary>
        private void BtnNew_Click(object s, RoutedEventArgs e)
        {
            _editId = "";
            txtCode.Text = _language == 0 ? "(تلقائي)" : "(Auto)";
            txtNameAr.Text = "";
            txtNameEn.Text = "";
            txtColor.Text = DEFAULT_COLOR;
            // Suggests the next position; with 5 rows loaded this gives "6".
            txtSort.Text = (_items.Count + 1).ToString();
            chkActive.IsChecked = true;
            txtNameAr.Focus();
        }

        /// <summary>
        /// Checks run in this order: a row must be selected, the user needs delete permission,
        /// DeleteGuard must allow the code, and the user must confirm.
        /// </summary>
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (_editId == "") return;
            // ✅ تحقق الصلاحية
            if (!PermissionGate.CanDeleteScreen("projects", FEATURE)) { msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            if (!Helpers.DeleteGuard.CanDelete(TABLE_NAME, _editId)) return;
            if (!msk_ask.Show(_language == 0 ? "هل تريد حذف هذا البند؟" : "Delete this item?")) return;

            try
            {
                // Soft delete sets is_deleted to 1, and LoadData then drops the row because it
                // only reads is_deleted=0.
                DatabaseHelper.ExecuteNonQuery($@"UPDATE {TABLE_NAME} SET is_deleted=1, modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{DatabaseHelper.SafeString(_editId)}'");
                if (_syncService != null)
                {
                    var d = new { code = _editId, is_deleted = true };
                    _syncService.TrackUpdate(TABLE_NAME, 0, d, d);
                }
                UpdateStatus(_language == 0 ? "✅ تم الحذف" : "✅ Deleted", true);
                LoadData();
                BtnNew_Click(null, null);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Copies the selected row into the form and enters edit mode.
        /// </summary>
        private void DgData_SelectionChanged(object s, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // When the selection is cleared the form and _editId keep their last values, so
            // BtnNew_Click is what returns to new mode.
            if (dgData.SelectedItem is LookupItem it)
            {
                _editId = it.Code;
                txtCode.Text = it.Code;
                txtNameAr.Text = it.NameAr;
                txtNameEn.Text = it.NameEn;
                txtColor.Text = it.Color;
                txtSort.Text = it.SortOrder.ToString();
                chkActive.IsChecked = it.IsActive;
            }
        }

        /// <summary>
        /// Fills the application-wide report fields from the current rows and opens a modal print
        /// preview.
        /// </summary>
        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no rows, nothing is printed and an error status is shown.
                if (_items.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }

                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = txtRecordsCount.Text;
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // These App arrays are shared by every report, so widths, headers and column slots
                // from an earlier report are reset here before this report's four columns are set.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 9; i++) App.rep_cols_h[i] = 0;
                for (int c = 10; c <= 26; c++) { App.rep_cols_h[c] = -10; App.rep_cols_w[c] = 0; }
                App.doc_orin = "1";

                // Only columns 1 to 4 get widths (3, 7, 7, 3, totalling 20), matching the four
                // data arrays filled below.
                App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 7; App.rep_cols_w[4] = 3;
                // Headers are taken from the grid columns, so the report uses whatever language
                // ApplyLanguage set.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colNameAr.Header?.ToString() ?? "";
                App.rep_cols[3] = colNameEn.Header?.ToString() ?? "";
                App.rep_cols[4] = colActive.Header?.ToString() ?? "";

                // Every report array gets one slot more than the row count, for example 6 slots
                // for 5 rows. Only the first Count slots of data1 to data4 are filled, and the
                // rest stay null.
                int rc = _items.Count + 1;
                App.data1 = new string[rc]; App.data2 = new string[rc]; App.data3 = new string[rc];
                App.data4 = new string[rc]; App.data5 = new string[rc]; App.data6 = new string[rc];
                App.data7 = new string[rc]; App.data8 = new string[rc]; App.data9 = new string[rc];
                App.data10 = new string[rc]; App.data11 = new string[rc]; App.data12 = new string[rc];
                App.data13 = new string[rc]; App.data14 = new string[rc]; App.data15 = new string[rc];
                App.data16 = new string[rc]; App.data17 = new string[rc]; App.data18 = new string[rc];
                App.data19 = new string[rc]; App.data20 = new string[rc]; App.data21 = new string[rc];
                App.data22 = new string[rc]; App.data23 = new string[rc]; App.data24 = new string[rc];
                App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc]; App.datasignature3 = new string[rc];
                App.datasignature4 = new string[rc]; App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc];
                App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc]; App.datasignature9 = new string[rc];
                App.datasignature10 = new string[rc]; App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc];
                App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc]; App.datalast3 = new string[rc];
                App.datalast4 = new string[rc]; App.datalast5 = new string[rc]; App.datalast6 = new string[rc];
                App.datalast7 = new string[rc]; App.datalast8 = new string[rc]; App.datalast9 = new string[rc];
                App.datalast10 = new string[rc]; App.datalast11 = new string[rc]; App.datalast12 = new string[rc];
                App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc];
                App.data_Fore_color = new System.Drawing.Color[rc];

                for (int i = 0; i < _items.Count; i++)
                {
                    App.data1[i] = _items[i].Code;
                    App.data2[i] = _items[i].NameAr;
                    App.data3[i] = _items[i].NameEn;
                    App.data4[i] = _items[i].ActiveDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview closes, so the App report fields stay set
                // while it is open.
                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnMinimize_Click(object s, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object s, RoutedEventArgs e) => Work_Hub.Windows.ProjectsHelp.Show(this, "SiteLookupPage", _language);

        /// <summary>
        /// Asks the hosting desktop window to close the page, or otherwise clears the
        /// ContentControl that holds it.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop dw) dw.CloseCurrentPage();
            else if (this.Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Shows the message as a toast and in the status bar, with a green or red indicator
        /// depending on ok. A failing toast is ignored so the status bar is still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Part of IThemeable and callable from outside. It swaps the named brushes in this
        /// control's resources that the XAML presumably references.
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
                this.Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                this.Resources["GridHeaderBrush"] = TB("#475569");
                this.Resources["LabelForegroundBrush"] = TB("#64748B");
                this.Resources["ValueForegroundBrush"] = TB("#1E293B");
                this.Resources["GridRowBrush"] = System.Windows.Media.Brushes.White;
                this.Resources["GridAltRowBrush"] = TB("#F8FAFC");
                this.Resources["GridTextBrush"] = TB("#1E293B");
                this.Resources["InputBackgroundBrush"] = TB("#F8FAFC");
                this.Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
            cardForm.Background = _isDarkMode ? TB("#1E293B") : System.Windows.Media.Brushes.White;
            // Refreshing the grid makes existing rows pick up the new row and text brushes.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Converts a hex string into a new solid brush and throws on an invalid string, which is
        /// why callers with user-supplied colors wrap it in try.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) =>
            new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Runs only from the constructor, so the language is fixed for the page's lifetime. Grid
        /// headers set here are also read by printing.
        /// </summary>
        private void ApplyLanguage()
        {
            // Language 0 gives Arabic text with right-to-left flow, and any other value gives
            // English left-to-right.
            if (_language == 0)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = TITLE_AR; txtPageSubtitle.Text = SUB_AR; lblGridTitle.Text = TITLE_AR;
                txtStatus.Text = "جاهز";
                lblCode.Text = "🔢 الكود:"; lblNameAr.Text = "🏷️ الاسم (عربي) *:"; lblNameEn.Text = "🏷️ Name (En):";
                lblColor.Text = "🎨 اللون:"; lblSort.Text = "↕️ الترتيب:"; chkActive.Content = "نشط";
                txtSaveBtn.Text = "حفظ"; txtNewBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                colCode.Header = "الكود"; colNameAr.Header = "الاسم (عربي)"; colNameEn.Header = "Name (En)";
                colColor.Header = "اللون"; colSort.Header = "الترتيب"; colActive.Header = "الحالة";
                txtHint.Text = "💡 هذه القائمة قابلة للتعديل بالكامل — أضف أو عدّل أو عطّل أي بند حسب طبيعة عمل شركتك";
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = TITLE_EN; txtPageSubtitle.Text = SUB_EN; lblGridTitle.Text = TITLE_EN;
                txtStatus.Text = "Ready";
                lblCode.Text = "🔢 Code:"; lblNameAr.Text = "🏷️ Name (Ar) *:"; lblNameEn.Text = "🏷️ Name (En):";
                lblColor.Text = "🎨 Color:"; lblSort.Text = "↕️ Order:"; chkActive.Content = "Active";
                txtSaveBtn.Text = "Save"; txtNewBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                colCode.Header = "Code"; colNameAr.Header = "Name (Ar)"; colNameEn.Header = "Name (En)";
                colColor.Header = "Color"; colSort.Header = "Order"; colActive.Header = "Status";
                txtHint.Text = "💡 This list is fully editable — add, edit or disable any item to match your company's workflow";
            }
        }
    }
}
