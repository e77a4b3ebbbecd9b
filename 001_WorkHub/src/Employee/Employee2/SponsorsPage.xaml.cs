/*
 * Lists sponsor records, filters them with a search box and edits one at a time in a side form
 * that also holds a per-sponsor print header: a logo and two Arabic and two English lines.
 * LoadData fills _all from the database, and ApplyFilter derives _filtered for the grid. Selecting
 * a grid row copies it into the form and sets _editingCode, which makes Save run an UPDATE instead
 * of an INSERT. Save and Delete write to the database, report the change to the sync service when
 * one exists, then reload the list and reset the form. Logo upload and removal only change
 * _logoPath and the preview until Save writes the path.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Employee.Employee2
{
    /// <summary>
    /// الكفلاء (Sponsors) — إدارة بيانات الكفلاء وترويسة الطباعة الخاصة بكل كفيل.
    /// </summary>
    public partial class SponsorsPage : UserControl, IThemeable
    {
        /// <summary>
        /// 0 selects Arabic with right-to-left layout; any other value selects English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when no connection string is set or construction throws, so every tracking
        /// call checks it first.
        /// </summary>
        private SyncService? _syncService;
        /// <summary>
        /// Every non-deleted sponsor from the last successful LoadData; the search filter always
        /// starts from this list.
        /// </summary>
        private ObservableCollection<SponsorRow> _all = new();
        /// <summary>
        /// Replaced, not updated, on each ApplyFilter call, and bound to the grid.
        /// </summary>
        private ObservableCollection<SponsorRow> _filtered = new();
        /// <summary>
        /// Null means the form holds a new sponsor: Save inserts and Delete does nothing. A value
        /// means Save updates that code.
        /// </summary>
        private int? _editingCode;
        /// <summary>
        /// Server path of the logo currently in the preview; Save writes this value, so upload and
        /// remove take effect only when saved.
        /// </summary>
        private string _logoPath = "";     // logo path / ملف الشعار

        public SponsorsPage()
        {
            InitializeComponent();

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // Runs before the permission check, so the theme is applied even when the page is then
            // denied.
            ApplyTheme(_isDarkMode);

            // A denied user gets DenyAndClose and an early return, so no labels, data load or form
            // reset happen.
            if (!PermissionGate.CanAdd("employees"))
            {
                PermissionGate.DenyAndClose(this);
                return;
            }

            // Initialize sync service
            try
            {
                // Any failure building the sync service is swallowed; the page then works without
                // change tracking.
                if (!string.IsNullOrEmpty(App.dbConns))
                {
                    _syncService = new SyncService(App.dbConns);
                }
            }
            catch { }

            // ApplyLanguage sets the status to ready, and LoadData then replaces it with the
            // loaded count or an error message.
            ApplyLanguage();
            LoadData();
            ClearForm();
        }

        private void ApplyLanguage()
        {
            // Language 0 flips the whole control right-to-left along with the Arabic labels.
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "الكفلاء";
                txtPageSubtitle.Text = "إدارة الكفلاء (Sponsors) للموظفين";
                lblSearch.Text = "🔍 بحث:";
                colCode.Header = "الكود"; colName.Header = "الاسم"; colSponsorNo.Header = "رقم الكفيل";
                colEidWps.Header = "EID WPS"; colCrNo.Header = "السجل التجارى";
                colPhone.Header = "الهاتف"; colEmployees.Header = "موظفين";
                lblFormTitle.Text = "بيانات الكفيل";
                lblCode.Text = "الكود (تلقائى)"; lblSponsorNo.Text = "رقم الكفيل"; lblAname.Text = "الاسم بالعربى"; lblEname.Text = "الاسم بالإنجليزى";
                lblCrNo.Text = "السجل التجارى"; lblEidWps.Text = "EID WPS"; lblPhone.Text = "الهاتف";
                lblMobile.Text = "الموبايل"; lblEmail.Text = "البريد الإلكترونى"; lblContact.Text = "جهة الاتصال";
                lblAddress.Text = "العنوان"; lblNotes.Text = "ملاحظات"; chkActive.Content = "نشط";
                lblPrintTitle.Text = "🖨️ ترويسة الطباعة";
                lblPrintHint.Text = "تظهر في رأس نموذج تسوية الإجازة ونهاية الخدمة لموظفي هذا الكفيل بدل ترويسة الشركة. اتركها فارغة لتبقى ترويسة الشركة.";
                btnUploadLogo.Content = "📤 رفع الشعار";
                btnRemoveLogo.Content = "🗑️ إزالة الشعار";
                lblHdrAr1.Text = "السطر الأول بالعربية"; lblHdrAr2.Text = "السطر الثاني بالعربية";
                lblHdrEn1.Text = "السطر الأول بالإنجليزية"; lblHdrEn2.Text = "السطر الثاني بالإنجليزية";
                btnNew.Content = "+ جديد"; btnSave.Content = "💾 حفظ"; btnDelete.Content = "🗑️ حذف";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Sponsors";
                txtPageSubtitle.Text = "Manage employee sponsors (Kafeel)";
                lblSearch.Text = "🔍 Search:";
                colCode.Header = "Code"; colName.Header = "Name"; colSponsorNo.Header = "Sponsor No.";
                colEidWps.Header = "EID WPS"; colCrNo.Header = "CR No."; colPhone.Header = "Phone";
                colEmployees.Header = "Employees";
                lblFormTitle.Text = "Sponsor Details";
                lblCode.Text = "Code (auto)"; lblSponsorNo.Text = "Sponsor No."; lblAname.Text = "Arabic Name"; lblEname.Text = "English Name";
                lblCrNo.Text = "CR No."; lblEidWps.Text = "EID WPS"; lblPhone.Text = "Phone";
                lblMobile.Text = "Mobile"; lblEmail.Text = "Email"; lblContact.Text = "Contact Person";
                lblAddress.Text = "Address"; lblNotes.Text = "Notes"; chkActive.Content = "Active";
                lblPrintTitle.Text = "🖨️ Print Header";
                lblPrintHint.Text = "Printed at the top of the leave and end-of-service settlement forms for this sponsor's employees instead of the company header. Leave empty to keep the company header.";
                btnUploadLogo.Content = "📤 Upload Logo";
                btnRemoveLogo.Content = "🗑️ Remove Logo";
                lblHdrAr1.Text = "Line 1 (Arabic)"; lblHdrAr2.Text = "Line 2 (Arabic)";
                lblHdrEn1.Text = "Line 1 (English)"; lblHdrEn2.Text = "Line 2 (English)";
                btnNew.Content = "+ New"; btnSave.Content = "💾 Save"; btnDelete.Content = "🗑️ Delete";
                txtStatus.Text = "Ready";
            }
        }

        private void LoadData()
        {
            try
            {
                // ISNULL turns null text columns into empty strings and a null is_active into
                // active. emp_count counts only active employees whose sponsor_id matches, with a
                // null is_active counted as active. is_deleted is converted to lowercase text with
                // null read as '0', so rows stored as 1 or 'true' are hidden.
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT s.code, ISNULL(s.aname,'') AS aname, ISNULL(s.ename,'') AS ename,
                              ISNULL(s.sponsor_no,'') AS sponsor_no, ISNULL(s.cr_no,'') AS cr_no,
                              ISNULL(s.eid_wps,'') AS eid_wps, ISNULL(s.phone,'') AS phone,
                              ISNULL(s.mobile,'') AS mobile, ISNULL(s.email,'') AS email,
                              ISNULL(s.address,'') AS address, ISNULL(s.contact_person,'') AS contact_person,
                              ISNULL(s.notes,'') AS notes, ISNULL(s.is_active, 1) AS is_active,
                              ISNULL(s.logo_path,'') AS logo_path, ISNULL(s.hdr_ar1,'') AS hdr_ar1, ISNULL(s.hdr_ar2,'') AS hdr_ar2,
                              ISNULL(s.hdr_en1,'') AS hdr_en1, ISNULL(s.hdr_en2,'') AS hdr_en2,
                              (SELECT COUNT(*) FROM employees e WHERE e.sponsor_id = s.code   AND ISNULL(e.is_active,1)=1) AS emp_count
                       FROM sponsors s
                       WHERE   ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                       ORDER BY s.code");

                // The query runs before this clear, so a failed query leaves the previous rows in
                // _all and only shows the error in the status bar.
                _all.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    _all.Add(new SponsorRow
                    {
                        Code = Convert.ToInt32(r["code"]),
                        Aname = r["aname"]?.ToString() ?? "",
                        Ename = r["ename"]?.ToString() ?? "",
                        SponsorNo = r["sponsor_no"]?.ToString() ?? "",
                        CrNo = r["cr_no"]?.ToString() ?? "",
                        EidWps = r["eid_wps"]?.ToString() ?? "",
                        Phone = r["phone"]?.ToString() ?? "",
                        Mobile = r["mobile"]?.ToString() ?? "",
                        Email = r["email"]?.ToString() ?? "",
                        Address = r["address"]?.ToString() ?? "",
                        ContactPerson = r["contact_person"]?.ToString() ?? "",
                        Notes = r["notes"]?.ToString() ?? "",
                        IsActive = r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"]),
                        LogoPath = r["logo_path"]?.ToString() ?? "",
                        HdrAr1 = r["hdr_ar1"]?.ToString() ?? "",
                        HdrAr2 = r["hdr_ar2"]?.ToString() ?? "",
                        HdrEn1 = r["hdr_en1"]?.ToString() ?? "",
                        HdrEn2 = r["hdr_en2"]?.ToString() ?? "",
                        EmployeesCount = r["emp_count"] != DBNull.Value ? Convert.ToInt32(r["emp_count"]) : 0,
                    });
                }

                // Re-applies the current search text, so a reload or save keeps the user's filter.
                ApplyFilter();
                Status(_language == 0 ? $"تم تحميل {_all.Count} كفيل" : $"Loaded {_all.Count} sponsors");
            }
            catch (Exception ex) { Status(ex.Message); }
        }

        private void ApplyFilter()
        {
            // An empty or whitespace-only search shows every row. Matching is a case-insensitive
            // substring test on the Arabic name, English name, sponsor number, EID WPS and CR
            // number only. For example, "12" matches sponsor number "A12B", but a phone or email
            // never matches.
            string q = (txtSearch?.Text ?? "").Trim();
            var filtered = _all.AsEnumerable();
            if (!string.IsNullOrEmpty(q))
                filtered = filtered.Where(s =>
                    s.Aname.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                    s.Ename.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                    s.SponsorNo.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                    s.EidWps.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                    s.CrNo.Contains(q, StringComparison.OrdinalIgnoreCase));

            // Assigning a new collection resets the grid selection; the SelectionChanged handler
            // ignores the resulting null item.
            _filtered = new ObservableCollection<SponsorRow>(filtered);
            dgSponsors.ItemsSource = _filtered;
        }

        private void ClearForm()
        {
            // Clearing the code returns the form to insert mode.
            _editingCode = null;
            txtCode.Text = "";
            txtAname.Text = ""; txtEname.Text = ""; txtSponsorNo.Text = "";
            txtCrNo.Text = ""; txtEidWps.Text = ""; txtPhone.Text = "";
            txtMobile.Text = ""; txtEmail.Text = ""; txtContact.Text = "";
            txtAddress.Text = ""; txtNotes.Text = "";
            txtHdrAr1.Text = ""; txtHdrAr2.Text = ""; txtHdrEn1.Text = ""; txtHdrEn2.Text = "";
            // SetLogo("") shows the placeholder and disables the remove-logo button.
            SetLogo("");
            // New sponsors default to active, and delete is disabled because nothing is loaded
            // yet.
            chkActive.IsChecked = true;
            btnDelete.IsEnabled = false;
            txtAname.Focus();
        }

        private void LoadToForm(SponsorRow r)
        {
            // Storing the code switches Save to UPDATE and allows Delete.
            _editingCode = r.Code;
            txtCode.Text = r.Code.ToString();
            txtAname.Text = r.Aname;
            txtEname.Text = r.Ename;
            txtSponsorNo.Text = r.SponsorNo;
            txtCrNo.Text = r.CrNo;
            txtEidWps.Text = r.EidWps;
            txtPhone.Text = r.Phone;
            txtMobile.Text = r.Mobile;
            txtEmail.Text = r.Email;
            txtContact.Text = r.ContactPerson;
            txtAddress.Text = r.Address;
            txtNotes.Text = r.Notes;
            txtHdrAr1.Text = r.HdrAr1; txtHdrAr2.Text = r.HdrAr2; txtHdrEn1.Text = r.HdrEn1; txtHdrEn2.Text = r.HdrEn2;
            // Text fields fill at once; the logo preview loads asynchronously afterwards.
            SetLogo(r.LogoPath);
            chkActive.IsChecked = r.IsActive;
            btnDelete.IsEnabled = true;
        }

        // =====================================================================
        // Print header / logo helpers
        // =====================================================================
        /// <summary>Loads the logo into the preview <c>Image</c> via the file cache.</summary>
        private async void SetLogo(string? path)
        {
            // _logoPath is set before any download starts, so Save uses the new path even if the
            // preview has not finished loading.
            _logoPath = path ?? "";
            // The preview is reset to the placeholder first, so a failed or empty download leaves
            // no stale image from the previous sponsor.
            imgLogo.Source = null;
            txtLogoPlaceholder.Visibility = Visibility.Visible;
            btnRemoveLogo.IsEnabled = _logoPath.Length > 0;
            // An empty path stops here, which is the whole effect of a remove or a clear.
            if (_logoPath.Length == 0) return;
            try
            {
                var bytes = await new FileCacheService().GetOrDownloadAsync(_logoPath);
                // If another SetLogo call changed _logoPath during the await, for example after
                // the user picked another row, this download is stale and discarded. Missing or
                // empty bytes also keep the placeholder.
                if (_logoPath != path || bytes == null || bytes.Length == 0) return;
                var bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                bmp.StreamSource = new System.IO.MemoryStream(bytes);
                // OnLoad decodes the whole stream during EndInit, and Freeze makes the bitmap
                // immutable before it is assigned.
                bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bmp.EndInit();
                bmp.Freeze();
                imgLogo.Source = bmp;
                txtLogoPlaceholder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex) { Status((_language == 0 ? "تعذّر عرض الشعار: " : "Could not show logo: ") + ex.Message); }
        }

        private async void BtnUploadLogo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens an image picker with a bilingual title and uploads under "logo" with the
                // name "sponsor-<code>", or "sponsor-new" when unsaved. 2097152 bytes is a 2 MB
                // size limit.
                var result = await FileUploadHelper.PickAndUploadAsync(
                    FileUploadHelper.ImagesFilter(),
                    FileUploadHelper.PickerTitle("اختر شعار الكفيل", "Select Sponsor Logo"),
                    "logo", "sponsor-" + (_editingCode?.ToString() ?? "new"),
                    2097152L);
                // Cancel or failure returns quietly and keeps the current logo.
                if (result.Cancelled || !result.Success) return;
                // Only the preview and _logoPath change; the database row keeps its old logo until
                // Save.
                SetLogo(result.ServerPath);
                Status(_language == 0 ? "تم اختيار الشعار — اضغط حفظ" : "Logo selected — press Save");
            }
            catch (Exception ex) { Status(ex.Message); }
        }

        private void BtnRemoveLogo_Click(object sender, RoutedEventArgs e)
        {
            // Clears the path locally; Save then writes an empty logo_path, which the hint text
            // says restores the company header.
            SetLogo("");
            Status(_language == 0 ? "تمت إزالة الشعار — اضغط حفظ" : "Logo removed — press Save");
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The permission is checked again at save time, using the same "employees" add right
            // as the constructor.
            if (!PermissionGate.CanAdd("employees")) return;
            // Either the Arabic or the English name is enough; only both being blank blocks the
            // save.
            if (string.IsNullOrWhiteSpace(txtAname.Text) && string.IsNullOrWhiteSpace(txtEname.Text))
            {
                msgs.Show(_language == 0 ? "الرجاء إدخال الاسم" : "Please enter name");
                txtAname.Focus(); return;
            }

            try
            {
                // Every value is passed through SafeString before being placed in the SQL text.
                // Only the four header lines are trimmed first.
                string aname = DatabaseHelper.SafeString(txtAname.Text);
                string ename = DatabaseHelper.SafeString(txtEname.Text);
                string sponsorNo = DatabaseHelper.SafeString(txtSponsorNo.Text);
                string crNo = DatabaseHelper.SafeString(txtCrNo.Text);
                string eidWps = DatabaseHelper.SafeString(txtEidWps.Text);
                string phone = DatabaseHelper.SafeString(txtPhone.Text);
                string mobile = DatabaseHelper.SafeString(txtMobile.Text);
                string email = DatabaseHelper.SafeString(txtEmail.Text);
                string contact = DatabaseHelper.SafeString(txtContact.Text);
                string address = DatabaseHelper.SafeString(txtAddress.Text);
                string notes = DatabaseHelper.SafeString(txtNotes.Text);
                // An unchecked or indeterminate checkbox stores 0.
                int isActive = chkActive.IsChecked == true ? 1 : 0;
                string logo = DatabaseHelper.SafeString(_logoPath);
                string hdrAr1 = DatabaseHelper.SafeString(txtHdrAr1.Text.Trim());
                string hdrAr2 = DatabaseHelper.SafeString(txtHdrAr2.Text.Trim());
                string hdrEn1 = DatabaseHelper.SafeString(txtHdrEn1.Text.Trim());
                string hdrEn2 = DatabaseHelper.SafeString(txtHdrEn2.Text.Trim());

                if (_editingCode.HasValue)
                {
                    int code = _editingCode.Value;

                    // Zero affected rows means no sponsor has that code. The method then returns
                    // without reloading, so the form keeps the user's edits.
                    if (DatabaseHelper.ExecuteNonQuery($@"UPDATE sponsors SET aname=N'{aname}', ename=N'{ename}', sponsor_no=N'{sponsorNo}',
                                              cr_no=N'{crNo}', eid_wps=N'{eidWps}', phone=N'{phone}',
                                              mobile=N'{mobile}', email=N'{email}', contact_person=N'{contact}',
                                              address=N'{address}', notes=N'{notes}', is_active={isActive},
                                              logo_path=N'{logo}', hdr_ar1=N'{hdrAr1}', hdr_ar2=N'{hdrAr2}', hdr_en1=N'{hdrEn1}', hdr_en2=N'{hdrEn2}'
                           WHERE code={code}") == 0)
                    {
                        msgs.Show(_language == 0 ? "لم يُحفظ التعديل: الكفيل غير موجود — اضغط «تحديث» ثم أعد المحاولة"
                                                 : "Not saved: sponsor not found — press Refresh and try again");
                        return;
                    }

                    if (_syncService != null)
                    {
                        // The sync tuple uses the raw textbox values rather than the SafeString
                        // copies and is passed as both the old and the new value. Its last element
                        // is the deleted flag, false here.
                        var updatedRow = (code, txtAname.Text, txtEname.Text, txtSponsorNo.Text, txtCrNo.Text, txtEidWps.Text, txtPhone.Text, txtMobile.Text, txtEmail.Text, txtContact.Text, txtAddress.Text, txtNotes.Text, _logoPath, txtHdrAr1.Text.Trim(), txtHdrAr2.Text.Trim(), txtHdrEn1.Text.Trim(), txtHdrEn2.Text.Trim(), isActive == 1, false);
                        _syncService.TrackUpdate("sponsors", code, updatedRow, updatedRow);
                    }
                }
                else
                {
                    // The next code is the highest existing code plus one, or 1 for an empty
                    // table. Soft-deleted rows are counted too, so codes 1, 2 and 5 give 6 even if
                    // 5 is deleted.
                    int code = DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(code), 0) + 1 FROM sponsors  ");

                    // New rows are stored as not deleted and stamped with the current company,
                    // user code and machine name. The affected-row count is not checked here.
                    DatabaseHelper.ExecuteNonQuery($@"INSERT INTO sponsors (code, aname, ename, sponsor_no, cr_no, eid_wps,
                                                 phone, mobile, email, contact_person, address, notes,
                                                 logo_path, hdr_ar1, hdr_ar2, hdr_en1, hdr_en2,
                                                 is_active, is_deleted, company_id, Iding, pc_nm)
                           VALUES ({code}, N'{aname}', N'{ename}', N'{sponsorNo}', N'{crNo}', N'{eidWps}',
                                   N'{phone}', N'{mobile}', N'{email}', N'{contact}', N'{address}', N'{notes}',
                                   N'{logo}', N'{hdrAr1}', N'{hdrAr2}', N'{hdrEn1}', N'{hdrEn2}',
                                   {isActive}, 0, {App.CompanyId}, {App.UserCode}, N'{Environment.MachineName}')");

                    if (_syncService != null)
                    {
                        var newRow = (code, txtAname.Text, txtEname.Text, txtSponsorNo.Text, txtCrNo.Text, txtEidWps.Text, txtPhone.Text, txtMobile.Text, txtEmail.Text, txtContact.Text, txtAddress.Text, txtNotes.Text, _logoPath, txtHdrAr1.Text.Trim(), txtHdrAr2.Text.Trim(), txtHdrEn1.Text.Trim(), txtHdrEn2.Text.Trim(), isActive == 1, false);
                        _syncService.TrackInsert("sponsors", code, newRow);
                    }
                }

                // Reload and clear put the form back in insert mode after every successful save.
                LoadData();
                ClearForm();
                Status(_language == 0 ? "تم الحفظ ✓" : "Saved ✓");
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Nothing loaded in the form means nothing to delete.
            if (!_editingCode.HasValue) return;
            // Deleting uses the edit right on "employees", not the add right.
            if (!PermissionGate.CanEdit("employees")) return;

            if (MessageBox.Show(_language == 0 ? "هل تريد حذف الكفيل؟" : "Delete sponsor?",
                _language == 0 ? "تأكيد" : "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

            try
            {
                int code = _editingCode.Value;

                // A soft delete: the row stays in the table and LoadData's is_deleted filter hides
                // it. This statement does not change employees that reference the code.
                DatabaseHelper.ExecuteNonQuery($"UPDATE sponsors SET is_deleted = 1 WHERE code = {code}  ");

                if (_syncService != null)
                {
                    // The sync payload for a delete carries only the code and a deleted flag of
                    // true.
                    var deletedRecord = (code, true);
                    _syncService.TrackUpdate("sponsors", code, deletedRecord, deletedRecord);
                }

                LoadData();
                ClearForm();
                Status(_language == 0 ? "تم الحذف ✓" : "Deleted ✓");
            }
            catch (Exception ex) { msgs.Show(ex.Message); }
        }

        /// <summary>
        /// Each keystroke re-filters the in-memory list without querying the database.
        /// </summary>
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) => ApplyFilter();
        /// <summary>
        /// Refresh re-queries the database, picking up changes made elsewhere.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();
        private void BtnNew_Click(object sender, RoutedEventArgs e) => ClearForm();

        private void DgSponsors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null or non-row selection is ignored, so the form keeps its current values.
            if (dgSponsors.SelectedItem is SponsorRow r) LoadToForm(r);
        }

        // ==================== Help ====================
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window gets the page's language and theme, is owned by the hosting window
            // and opens modally.
            var helpWindow = new SponsorsHelpWindow(_language);
            helpWindow.ApplyTheme(_isDarkMode);
            helpWindow.Owner = Window.GetWindow(this);
            helpWindow.ShowDialog();
        }

        // ==================== Theme ====================
        public void ApplyTheme(bool isDarkMode)
        {
            // Stores the flag so the help window opens in the current theme.
            _isDarkMode = isDarkMode;
            ThemeHelper.Apply(this, isDarkMode);
            // Refreshing the items re-renders existing rows in the new theme; any failure here is
            // ignored.
            try { dgSponsors?.Items.Refresh(); } catch { }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            // Inside the desktop shell only the current page closes; in any other host the whole
            // window closes.
            if (win is desktop desktopWin)
            {
                desktopWin.CloseCurrentPage();
            }
            else
            {
                win?.Close();
            }
        }

        /// <summary>
        /// Every status message, success or error, goes to the single status text.
        /// </summary>
        void Status(string msg) => txtStatus.Text = msg;

        /// <summary>
        /// One grid row, mirroring the columns selected in LoadData; the form copies from it and
        /// never writes back to it.
        /// </summary>
        public class SponsorRow
        {
            public int Code { get; set; }
            public string Aname { get; set; } = "";
            public string Ename { get; set; } = "";
            public string SponsorNo { get; set; } = "";
            public string CrNo { get; set; } = "";
            public string EidWps { get; set; } = "";
            public string Phone { get; set; } = "";
            public string Mobile { get; set; } = "";
            public string Email { get; set; } = "";
            public string Address { get; set; } = "";
            public string ContactPerson { get; set; } = "";
            public string Notes { get; set; } = "";
            public bool IsActive { get; set; } = true;
            // طباعة / الكفيل print header fields
            public string LogoPath { get; set; } = "";
            public string HdrAr1 { get; set; } = "";
            public string HdrAr2 { get; set; } = "";
            public string HdrEn1 { get; set; } = "";
            public string HdrEn2 { get; set; } = "";
            /// <summary>
            /// Count of active employees for display only; it is not saved.
            /// </summary>
            public int EmployeesCount { get; set; }
            /// <summary>
            /// Prefers the Arabic name and falls back to the English name when the Arabic one is
            /// empty.
            /// </summary>
            public string DisplayName => !string.IsNullOrEmpty(Aname) ? Aname : Ename;
        }
    }
}
