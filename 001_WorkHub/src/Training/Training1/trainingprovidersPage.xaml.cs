/*
 * Lists, searches, adds, edits, deletes and prints training provider records from the
 * training_providers table. The constructor checks training access, then applies language and
 * theme and loads every row into _allRows. LoadData recomputes the stats and re-filters the grid
 * each time it runs. Selecting a grid row puts the form into edit mode keyed by that row's code,
 * ClearForm returns it to add mode, and BtnSave_Click picks UPDATE or INSERT from that state
 * before reloading. Saves and deletes are also reported to an optional sync service, and printing
 * copies the shown rows into shared App report arrays before opening a preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;

namespace Work_Hub.Training.Training1
{
    public partial class TrainingProvidersPage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once at construction; 0 selects Arabic texts and right-to-left layout, and any
        /// other value selects English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Set by selecting a grid row and cleared by ClearForm; decides whether save updates an
        /// existing row or inserts a new one.
        /// </summary>
        private bool _isEditMode;
        /// <summary>
        /// Code of the row being edited, empty in add mode; save only updates when this is
        /// non-empty and _isEditMode is true.
        /// </summary>
        private string _editCode = "";
        /// <summary>
        /// Full unfiltered list from the last load; the stats, search filter and print check all
        /// read it.
        /// </summary>
        private List<ProviderRow> _allRows = new();
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws; every tracking call checks
        /// for null first.
        /// </summary>
        private readonly Services.SyncService? _syncService;

        public TrainingProvidersPage()
        {
            InitializeComponent();
            // When access is refused the constructor returns here, so language, theme and data are
            // never applied.
            if (!Services.PermissionGate.RequireAccess(this, "training", autoClose: true)) return;
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "training");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // A failure creating the sync service is swallowed, so the page still loads and saves
            // without sync.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }
            // ApplyLanguage sets the status to a ready text, which LoadData then replaces with the
            // loaded count.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
        }

        // ── توليد الكود تلقائياً ──────────────────────
        private string GenerateNextCode()
        {
            // Non-numeric codes count as 0 and an empty table gives 0 through ISNULL, so the
            // result is the highest numeric code plus one; for codes "3", "7" and "A1" it returns
            // "8". Any query error falls back to "1".
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT ISNULL(MAX(CAST(\r\n                        CASE WHEN ISNUMERIC(code) = 1 THEN code ELSE '0' END \r\n                        AS INT)), 0) AS max_code \r\n                    FROM training_providers \r\n                   ");
                if (dt.Rows.Count > 0)
                {
                    int next = Convert.ToInt32(dt.Rows[0]["max_code"]) + 1;
                    return next.ToString(); // كود رقمي فقط
                }
            }
            catch { }
            return "1";
        }

        // ── تحميل ────────────────────────────────────
        private void LoadData()
        {
            try
            {
                // Rows are always ordered by the Arabic name, whatever the display language.
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT * FROM training_providers " +
                                                          " ORDER BY aname");
                // A new list is built on each load, so deleted rows disappear; an exception inside
                // the loop goes to the catch and leaves only the rows read so far.
                _allRows = new List<ProviderRow>();
                foreach (DataRow row in dt.Rows)
                {
                    // A NULL is_active counts as inactive, and a NULL rating counts as 0, which
                    // the page treats as unrated.
                    bool isAct = row["is_active"] != DBNull.Value && Convert.ToBoolean(row["is_active"]);
                    int rating = row["rating"] != DBNull.Value ? Convert.ToInt32(row["rating"]) : 0;
                    // display_name is fixed here by language; rating_display shows one star per
                    // point capped at five, so 3 gives three stars, 7 gives five, and 0 or below
                    // gives a dash.
                    _allRows.Add(new ProviderRow
                    {
                        Id = Convert.ToInt32(row["Id"]),
                        code = row["code"]?.ToString() ?? "",
                        aname = row["aname"]?.ToString() ?? "",
                        ename = row["ename"]?.ToString() ?? "",
                        display_name = _language == 0
                                      ? (row["aname"]?.ToString() ?? "")
                                      : (row["ename"]?.ToString() ?? ""),
                        contact_person = row["contact_person"]?.ToString() ?? "",
                        phone = row["phone"]?.ToString() ?? "",
                        email = row["email"]?.ToString() ?? "",
                        website = row["website"]?.ToString() ?? "",
                        address = row["address"]?.ToString() ?? "",
                        specialization = row["specialization"]?.ToString() ?? "",
                        rating = rating,
                        rating_display = rating > 0 ? new string('⭐', Math.Min(rating, 5)) : "—",
                        is_active = isAct,
                        active_icon = isAct ? "✅" : "⬜",
                    });
                }
                // Stats use the full list, while ApplySearch re-applies the current search text so
                // the grid stays filtered after a save or delete.
                UpdateStats();
                ApplySearch();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} مزوّد" : $"Loaded {_allRows.Count} providers", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateStats()
        {
            txtStatTotal.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStatActive.Text = _allRows.Count(r => r.is_active).ToString();
            // Only rated rows enter the average, so ratings 4, 5 and 0 give 4.5 rather than 3.0.
            var rated = _allRows.Where(r => r.rating > 0).ToList();
            txtStatAvgRating.Text = rated.Count > 0 ? $"{rated.Average(r => r.rating):F1}" : "—";
            // Ties keep the earliest row in Arabic-name order because the sort is stable; if every
            // rating is 0 a dash is shown.
            var top = _allRows.OrderByDescending(r => r.rating).FirstOrDefault();
            txtStatTop.Text = top != null && top.rating > 0 ? top.display_name : "—";
        }

        private void ApplySearch()
        {
            // Names and specialization are matched case-insensitively against the trimmed query,
            // while the phone is matched as typed; an empty query shows all rows.
            string q = txtSearch.Text?.Trim().ToLower() ?? "";
            var f = string.IsNullOrEmpty(q) ? _allRows.ToList()
                    : _allRows.Where(r =>
                        r.aname.ToLower().Contains(q) || r.ename.ToLower().Contains(q) ||
                        r.specialization.ToLower().Contains(q) || r.phone.Contains(q)).ToList();
            // ItemsSource always receives a List<ProviderRow>, which the print handler casts back
            // to print the filtered rows.
            dgProviders.ItemsSource = f;
        }

        // ── حفظ ──────────────────────────────────────
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The needed right depends on the mode: editing requires the edit permission and
            // adding requires the add permission.
            if (_isEditMode ? !Services.PermissionGate.CanEdit("training") : !Services.PermissionGate.CanAdd("training")) { Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                string aN = txtAName.Text?.Trim() ?? "";
                string eN = txtEName.Text?.Trim() ?? "";
                // At least one of the two names must be given; every other field may be empty.
                if (string.IsNullOrEmpty(aN) && string.IsNullOrEmpty(eN))
                { UpdateStatus(_language == 0 ? "أدخل الاسم" : "Enter name", false); return; }

                // Text that is not a number parses as 0, and the clamp keeps 0 to 5, so "9" saves
                // as 5 and "-2" or "abc" as 0.
                int.TryParse(txtRating.Text?.Trim(), out int rating);
                rating = Math.Clamp(rating, 0, 5);
                bool isActive = chkActive.IsChecked == true;

                // The row is found by _editCode, captured at selection, not by the read-only code
                // box.
                if (_isEditMode && !string.IsNullOrEmpty(_editCode))
                {
                    // Each text value passes through EscapeText, which trims and doubles single
                    // quotes, and the N prefix keeps Arabic text as Unicode; the user code and
                    // machine name are stamped on the row.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE training_providers SET
                            aname=N'{EscapeText(txtAName)}', ename=N'{EscapeText(txtEName)}',
                            contact_person=N'{EscapeText(txtContact)}', phone=N'{EscapeText(txtPhone)}',
                            email=N'{EscapeText(txtEmail)}', website=N'{EscapeText(txtWebsite)}',
                            address=N'{EscapeText(txtAddress)}', specialization=N'{EscapeText(txtSpec)}',
                            rating={rating}, is_active={(isActive ? 1 : 0)},
                            Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE code=N'{_editCode.Replace("'", "''")}'  ");
                    // The sync call gets id 0, the same values object twice, and the untrimmed
                    // text box contents.
                    _syncService?.TrackUpdate("training_providers", 0,
                        new { code = _editCode, aname = txtAName.Text, ename = txtEName.Text,
                              contact=txtContact.Text, phone=txtPhone.Text, email=txtEmail.Text,
                              website=txtWebsite.Text, address=txtAddress.Text,
                              specialization=txtSpec.Text, rating, is_active=isActive },
                        new { code = _editCode, aname = txtAName.Text, ename = txtEName.Text,
                              contact=txtContact.Text, phone=txtPhone.Text, email=txtEmail.Text,
                              website=txtWebsite.Text, address=txtAddress.Text,
                              specialization=txtSpec.Text, rating, is_active=isActive });
                    UpdateStatus(_language == 0 ? "تم التعديل" : "Updated", true);
                }
                else
                {
                    // The code is computed just before the insert from the current highest numeric
                    // code.
                    string newCode = GenerateNextCode();
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO training_providers
                            (code, aname, ename, contact_person, phone, email, website,
                             address, specialization, rating, is_active, company_id, Iding, pc_nm)
                        VALUES
                            (N'{newCode}', N'{EscapeText(txtAName)}', N'{EscapeText(txtEName)}', N'{EscapeText(txtContact)}',
                             N'{EscapeText(txtPhone)}', N'{EscapeText(txtEmail)}', N'{EscapeText(txtWebsite)}',
                             N'{EscapeText(txtAddress)}', N'{EscapeText(txtSpec)}', {rating}, {(isActive ? 1 : 0)},
                             {App.CompanyId}, {App.UserCode}, N'{Environment.MachineName}')");
                    if (_syncService != null)
                    {
                        // The Id sent to sync is the largest Id in the table, read right after the
                        // insert.
                        int newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM training_providers");
                        _syncService.TrackInsert("training_providers", newId,
                            new { code = newCode, aname = txtAName.Text, ename = txtEName.Text,
                                  contact=txtContact.Text, phone=txtPhone.Text, email=txtEmail.Text,
                                  website=txtWebsite.Text, address=txtAddress.Text,
                                  specialization=txtSpec.Text, rating, is_active=isActive });
                    }
                    UpdateStatus(_language == 0 ? "تم الحفظ (كود: " + newCode + ")" : "Saved (Code: " + newCode + ")", true);
                }
                // ClearForm runs first so the form is back in add mode before LoadData replaces
                // the grid source.
                ClearForm(); LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ── حذف ──────────────────────────────────────
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a selected provider, and nothing is deleted unless the user
            // answers Yes.
            if (dgProviders.SelectedItem is not ProviderRow row) return;
            if (MessageBox.Show(
                _language == 0 ? $"حذف '{row.display_name}'؟" : $"Delete '{row.display_name}'?",
                "", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            try
            {
                // Deletion matches on code, with single quotes doubled inside the literal.
                DatabaseHelper.ExecuteNonQuery(
                    "DELETE FROM training_providers WHERE code=N'" + row.code.Replace("'", "''") + "'  ");
                // Sync receives id 0 and the code with its quotes already doubled.
                _syncService?.TrackDelete("training_providers", 0, new { code = row.code.Replace("'", "''") });
                // Clearing the form leaves edit mode, since the deleted row may be the one being
                // edited.
                ClearForm(); LoadData();
                UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ── تعديل ────────────────────────────────────
        private void DgProviders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection, as set by ClearForm, returns here, so edit mode is only entered
            // for a real row.
            if (dgProviders.SelectedItem is not ProviderRow row) return;
            _isEditMode = true;
            _editCode = row.code;
            txtCode.Text = row.code;
            txtCode.IsReadOnly = true;  // الكود للعرض فقط في وضع التعديل
            txtAName.Text = row.aname;
            txtEName.Text = row.ename;
            txtContact.Text = row.contact_person;
            txtPhone.Text = row.phone;
            txtEmail.Text = row.email;
            txtWebsite.Text = row.website;
            txtAddress.Text = row.address;
            txtSpec.Text = row.specialization;
            // A rating of 0 shows as an empty box, which saves back as 0.
            txtRating.Text = row.rating > 0 ? row.rating.ToString() : "";
            chkActive.IsChecked = row.is_active;
            txtFormTitle.Text = _language == 0 ? "تعديل المزوّد" : "Edit Provider";
            txtSaveBtn.Text = _language == 0 ? "تحديث" : "Update";
        }

        // ── مسح ──────────────────────────────────────
        private void ClearForm()
        {
            _isEditMode = false;
            _editCode = "";
            foreach (var tb in new[] { txtCode, txtAName, txtEName, txtContact, txtPhone,
                                       txtEmail, txtWebsite, txtAddress, txtSpec, txtRating })
                tb.Text = "";
            // The code box stays read-only in both modes; new codes come only from
            // GenerateNextCode.
            txtCode.IsReadOnly = true;  // الكود يبقى للقراءة دائماً
            // New providers default to active.
            chkActive.IsChecked = true;
            // Clearing the selection raises SelectionChanged, which returns early on a null item.
            dgProviders.SelectedItem = null;
            txtFormTitle.Text = _language == 0 ? "إضافة مزوّد جديد" : "Add New Provider";
            txtSaveBtn.Text = _language == 0 ? "حفظ" : "Save";
        }

        // ── طباعة ─────────────────────────────────────
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The empty check uses the full list, so a search that hides every row still opens
                // a preview with no data rows.
                if (_allRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات للطباعة" : "No data to print", false); return; }
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";
                // Shared App report settings are reset first so values left by an earlier report
                // do not carry into this one.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i]=0; App.rep_cols_wl[i]=0; App.rep_cols_l2[i]=0; App.rep_cols_wl2[i]=0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Only the first five report columns hold data; columns 6 to 26 get width 0 and
                // the same -10 height value.
                int startIdx = 6;
                // Headers come from the first five grid columns in order, which must match the
                // field order filled into data1 to data5 below.
                App.rep_cols[1] = dgProviders.Columns[0].Header?.ToString() ?? "";
                App.rep_cols[2] = dgProviders.Columns[1].Header?.ToString() ?? "";
                App.rep_cols[3] = dgProviders.Columns[2].Header?.ToString() ?? "";
                App.rep_cols[4] = dgProviders.Columns[3].Header?.ToString() ?? "";
                App.rep_cols[5] = dgProviders.Columns[4].Header?.ToString() ?? "";
                App.rep_cols_w[1]=7; App.rep_cols_w[2]=5; App.rep_cols_w[3]=4; App.rep_cols_w[4]=2; App.rep_cols_w[5]=2;
                for (int i = startIdx; i <= 26; i++) { App.rep_cols_h[i]=-10; App.rep_cols_w[i]=0; }

                // Sizing by the full count plus one makes each array at least as long as the
                // filtered list; every array is reassigned so none keep an earlier report's
                // length.
                int n = _allRows.Count + 1;
                App.data1=new string[n]; App.data2=new string[n]; App.data3=new string[n];
                App.data4=new string[n]; App.data5=new string[n]; App.data6=new string[n];
                App.data7=new string[n]; App.data8=new string[n]; App.data9=new string[n];
                App.data10=new string[n]; App.data11=new string[n]; App.data12=new string[n];
                App.data13=new string[n]; App.data14=new string[n]; App.data15=new string[n];
                App.data16=new string[n]; App.data17=new string[n]; App.data18=new string[n];
                App.data19=new string[n]; App.data20=new string[n]; App.data21=new string[n];
                App.data22=new string[n]; App.data23=new string[n]; App.data24=new string[n];
                App.data25=new string[n]; App.data26=new string[n];
                App.datasignature1=new string[n]; App.datasignature2=new string[n];
                App.datasignature3=new string[n]; App.datasignature4=new string[n];
                App.datasignature5=new string[n]; App.datasignature6=new string[n];
                App.datasignature7=new string[n]; App.datasignature8=new string[n];
                App.datasignature9=new string[n]; App.datasignature10=new string[n];
                App.datasignature11=new string[n]; App.datasignature12=new string[n];
                App.datasignature13=new string[n]; App.datasignature14=new string[n];
                App.datalast1=new string[n]; App.datalast2=new string[n]; App.datalast3=new string[n];
                App.datalast4=new string[n]; App.datalast5=new string[n]; App.datalast6=new string[n];
                App.datalast7=new string[n]; App.datalast8=new string[n]; App.datalast9=new string[n];
                App.datalast10=new string[n]; App.datalast11=new string[n]; App.datalast12=new string[n];
                App.datalast13=new string[n]; App.datalast14=new string[n];
                App.data_back_color=new System.Drawing.Color[n];
                App.data_Fore_color=new System.Drawing.Color[n];

                // Prints exactly what the grid shows, falling back to the full list if the grid
                // source is not a List<ProviderRow>.
                var gridData = dgProviders.ItemsSource as System.Collections.Generic.List<ProviderRow> ?? _allRows;
                for (int i = 0; i < gridData.Count; i++)
                {
                    var r = gridData[i];
                    App.data1[i]=r.display_name; App.data2[i]=r.specialization;
                    App.data3[i]=r.phone; App.data4[i]=r.rating > 0 ? r.rating.ToString() : "—";
                    App.data5[i]=r.is_active ? (_language==0?"نعم":"Yes") : (_language==0?"لا":"No");
                }
                App.ReportName = txtPageTitle.Text;
                // The preview is modal, so the status message is set only after it closes.
                var prev = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                prev.ApplyTheme(_isDarkMode);
                prev.ShowDialog();
                UpdateStatus(_language==0?"تم فتح معاينة الطباعة":"Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e) => ClearForm();
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) => ApplySearch();
        /// <summary>
        /// Refresh leaves edit mode before reloading, so a stale selection cannot be saved as an
        /// update.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) { ClearForm(); LoadData(); }
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
            { new Work_Hub.Windows.TrainingProvHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog(); }

        // ── تحكم ─────────────────────────────────────
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Hosted in the desktop window, the page asks that window to close it; otherwise it
        /// detaches itself from a ContentControl parent, and in any other case nothing happens.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var owner = Window.GetWindow(this) as desktop;
            if (owner != null) { owner.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        // ── Status Toast ─────────────────────────────
        private void UpdateStatus(string msg, bool isSuccess)
        {
            // A failing toast is ignored so the status text and indicator still update.
            try { Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            // The indicator gets one fixed color for success and another for failure.
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        // ── Theme ─────────────────────────────────────
        public void ApplyTheme(bool isDarkMode)
        {
            // The mode is stored because the print preview is themed from it.
            _isDarkMode = isDarkMode;
            // Elements that bind these resource keys pick up the swapped brushes.
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"]   = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"]   = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"]  = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"]  = ToBrush("#E2E8F0");
                Resources["BorderBrush"]           = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"]   = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"]   = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"]  = ToBrush("#64748B");
                Resources["ValueForegroundBrush"]  = ToBrush("#1E293B");
                Resources["BorderBrush"]           = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// The string must be a valid color format, or the conversion throws.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) =>
            new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        // ── Language ─────────────────────────────────
        private void ApplyLanguage()
        {
            // Called once from the constructor; _language is readonly, so texts do not change
            // afterwards.
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text    = ar ? "مزوّدو التدريب" : "Training Providers";
            txtPageSubtitle.Text = ar ? "إدارة معاهد ومراكز التدريب" : "Manage training institutes & centers";
            lblStatTotal.Text    = ar ? "الإجمالي" : "Total";
            lblStatActive.Text   = ar ? "نشط" : "Active";
            lblStatAvgRating.Text= ar ? "متوسط التقييم" : "Avg Rating";
            lblStatTop.Text      = ar ? "أعلى تقييم" : "Top Rated";
            txtFormTitle.Text    = ar ? "إضافة مزوّد جديد" : "Add New Provider";
            lblCode.Text         = ar ? "الكود (تلقائي)" : "Code (Auto)";
            lblRating.Text       = ar ? "التقييم (1-5)" : "Rating (1-5)";
            lblAName.Text        = ar ? "الاسم بالعربي" : "Arabic Name";
            lblEName.Text        = ar ? "الاسم بالإنجليزي" : "English Name";
            lblContact.Text      = ar ? "جهة الاتصال" : "Contact Person";
            lblPhone.Text        = ar ? "الهاتف" : "Phone";
            lblEmail.Text        = ar ? "البريد" : "Email";
            lblWebsite.Text      = ar ? "الموقع" : "Website";
            lblSpec.Text         = ar ? "التخصص" : "Specialization";
            lblAddress.Text      = ar ? "العنوان" : "Address";
            lblActive.Text       = ar ? "نشط" : "Active";
            txtSaveBtn.Text      = ar ? "حفظ" : "Save";
            txtClearBtn.Text     = ar ? "جديد" : "New";
            txtSearch.ToolTip    = ar ? "بحث بالاسم أو التخصص" : "Search by name or specialization";
            colName.Header       = ar ? "الاسم" : "Name";
            colSpec.Header       = ar ? "التخصص" : "Specialization";
            colPhone.Header      = ar ? "الهاتف" : "Phone";
            colRating.Header     = ar ? "التقييم" : "Rating";
            colActive.Header     = ar ? "نشط" : "Active";
            txtStatus.Text       = ar ? "جاهز" : "Ready";
        }

        /// <summary>
        /// Trims the text and doubles single quotes for use inside an N'...' literal; null text
        /// gives an empty string.
        /// </summary>
        internal static string EscapeText(TextBox t) => t.Text?.Trim().Replace("'", "''") ?? "";
    }
}
