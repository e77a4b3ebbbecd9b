/*
 * Lets a user list, search, add, edit and soft-delete company documents that have expiry dates, on
 * a page hosted inside a desktop shell. The constructor checks access, reads language and theme
 * from App, fills the document-type lookup and loads rows. LoadData pulls non-deleted rows sorted
 * by expiry, works out days left and a severity label for each, and hands the list to ApplyFilter,
 * which binds a search-filtered copy to the grid. Selecting a grid row copies it into the form and
 * sets _editId/_editCode, which BtnSave_Click uses to choose UPDATE over INSERT; ClearForm resets
 * both so the next save inserts. After each save or delete the change is also reported to an
 * optional SyncService, and the list reloads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Text;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Work_Hub.Windows.Setting
{
    public partial class CompanyDocumentsPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// _language 0 selects Arabic text and right-to-left layout, and any other value gives
        /// English. _editId is the Id of the row loaded into the form, or 0 when the form describes
        /// a new document.
        /// </summary>
        int _language, _editId;
        bool _isDarkMode;
        /// <summary>
        /// Full unfiltered result of the last LoadData. ApplyFilter binds subsets of it, so typing
        /// in the search box never runs a new query.
        /// </summary>
        List<CompanyDocRow> _allRows = new();
        /// <summary>
        /// Stays null when there is no connection string or construction throws. Every sync call
        /// below checks for null first, so the page still saves locally without it.
        /// </summary>
        Services.SyncService? _syncService;
        /// <summary>
        /// doc_code of the row being edited. Updates and deletes match rows on this code, not on
        /// Id.
        /// </summary>
        string _editCode = "";

        public CompanyDocumentsPage()
        {
            InitializeComponent();
            // When access is denied the constructor stops here, so language, theme, lookup and
            // data are never loaded.
            if (!Services.PermissionGate.RequireAccess(this, "settings")) return;
            // Button permissions are applied on Loaded rather than immediately.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "settings");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Any failure creating the sync service is swallowed, which leaves _syncService null
            // and disables change tracking for this page.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new Services.SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadDocTypes();
            LoadData();
        }

        void LoadDocTypes()
        {
            // V is the key stored in the doc_type column and used by search and FillForm. L is the
            // label shown in the combo, picked by _language once at construction.
            var types = new List<object>
            {
                new LookupOption { V="Commercial_Registration", L=_language==0?"السجل التجاري":"Commercial Registration" },
                new LookupOption { V="Tax_Card",              L=_language==0?"البطاقة الضريبية":"Tax Card" },
                new LookupOption { V="Trade_License",         L=_language==0?"الترخيص التجاري":"Trade License" },
                new LookupOption { V="Establishment_Card",    L=_language==0?"بطاقة المنشأة":"Establishment Card" },
                new LookupOption { V="MOL_Permit",            L=_language==0?"تصريح وزارة العمل":"MOL Permit" },
                new LookupOption { V="Computer_Card",         L=_language==0?"الكمبيوتر كارد":"Computer Card" },
                new LookupOption { V="Office_Lease",          L=_language==0?"عقد الإيجار":"Office Lease" },
                new LookupOption { V="VAT_Registration",      L=_language==0?"التسجيل الضريبي (VAT)":"VAT Registration" },
                new LookupOption { V="Insurance_Policy",      L=_language==0?"وثيقة التأمين":"Insurance Policy" },
                new LookupOption { V="Civil_Defense",         L=_language==0?"تصريح الدفاع المدني":"Civil Defense" },
                new LookupOption { V="Municipality_License",  L=_language==0?"ترخيص البلدية":"Municipality License" },
                new LookupOption { V="Industrial_License",    L=_language==0?"الترخيص الصناعي":"Industrial License" },
                new LookupOption { V="Health_License",        L=_language==0?"الترخيص الصحي":"Health License" },
                new LookupOption { V="Other",                 L=_language==0?"أخرى":"Other" },
            };
            cmbDocType.DisplayMemberPath = "L";
            cmbDocType.SelectedValuePath = "V";
            cmbDocType.ItemsSource = types;
            // Preselecting the first entry means SelectedValue is set from the start, so a new
            // document defaults to Commercial_Registration.
            cmbDocType.SelectedIndex = 0;
        }

        void LoadData()
        {
            try
            {
                _allRows.Clear();
                // ✅ فصل مصدر البيانات الحالي قبل إعادة ربط القائمة الجديدة
                dgDocs.ItemsSource = null;
                // ISNULL keeps text columns non-null and defaults renewal to 12 and is_critical to
                // 0. is_deleted is compared as lowercase text, so both 1 and 'true' count as
                // deleted and NULL counts as live. In SQL Server, NULL expiry dates sort first in
                // ascending order.
                var dt = Data.DatabaseHelper.ExecuteQuery(@"
                    SELECT Id, doc_code, ISNULL(doc_type,'') AS doc_type, ISNULL(doc_name,'') AS doc_name,
                           ISNULL(doc_number,'') AS doc_number, issue_date, expiry_date,
                           ISNULL(issuing_authority,'') AS issuing_authority,
                           ISNULL(renewal_period_months, 12) AS renewal_period_months,
                           ISNULL(file_path,'') AS file_path, ISNULL(notes,'') AS notes,
                           ISNULL(is_critical, 0) AS is_critical
                    FROM company_documents
                    WHERE   ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                    ORDER BY expiry_date ASC");
                foreach (DataRow dr in dt.Rows)
                {
                    var expiry = dr["expiry_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr["expiry_date"]);
                    // days counts whole calendar days from today to expiry. A missing expiry gets
                    // 9999 so it can never read as expired. Example: expiry three days ago gives
                    // -3.
                    int days = expiry.HasValue ? (int)(expiry.Value.Date - DateTime.Today).TotalDays : 9999;
                    // Severity thresholds: below 0 is expired, 0 to 7 urgent, 8 to 30 soon, above
                    // 30 ok, and no expiry is ok. Example: 7 days left gives urgent, 31 gives ok.
                    string sev = expiry.HasValue ? (days < 0 ? "expired" : days <= 7 ? "urgent" : days <= 30 ? "soon" : "ok") : "ok";
                    // Negative days are shown as a positive count after the expired mark; -3
                    // becomes "Expired 3d" in English.
                    string dd = expiry.HasValue
                        ? (days < 0 ? (_language == 0 ? $"⛔ منتهي {-days} يوم" : $"⛔ Expired {-days}d") : (_language == 0 ? $"{days} يوم" : $"{days}d"))
                        : "—";
                    // Every string field falls back to empty, and dates stay null when the column
                    // is DBNull, so the form and search never meet null text.
                    _allRows.Add(new CompanyDocRow
                    {
                        Id = Convert.ToInt32(dr["Id"]), doc_code = dr["doc_code"]?.ToString() ?? "",
                        doc_type = dr["doc_type"]?.ToString() ?? "", doc_name = dr["doc_name"]?.ToString() ?? "",
                        doc_number = dr["doc_number"]?.ToString() ?? "",
                        issue_date = dr["issue_date"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr["issue_date"]),
                        expiry_date = expiry,
                        issuing_authority = dr["issuing_authority"]?.ToString() ?? "",
                        renewal_period_months = Convert.ToInt32(dr["renewal_period_months"]),
                        file_path = dr["file_path"]?.ToString() ?? "", notes = dr["notes"]?.ToString() ?? "",
                        is_critical = Convert.ToBoolean(dr["is_critical"]),
                        days_display = dd, severity = sev
                    });
                }
                // Re-applying the current search text keeps the user's filter in place after a
                // reload triggered by save or delete.
                ApplyFilter();
                // The count shown is all loaded rows, while txtTotalCount shows only the filtered
                // count.
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} مستند" : $"Loaded {_allRows.Count} documents", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        void ApplyFilter()
        {
            // Search is a case-insensitive substring match. An empty or missing search box shows
            // every row.
            string f = txtSearch?.Text?.Trim().ToLower() ?? "";
            // doc_type is matched on its stored key, not the displayed label. For example, "tax"
            // finds Tax_Card rows even when labels are Arabic.
            var filtered = string.IsNullOrEmpty(f) ? _allRows
                : _allRows.Where(r => r.doc_name.ToLower().Contains(f) || r.doc_number.ToLower().Contains(f) || r.doc_type.ToLower().Contains(f)).ToList();
            // When there is no filter, filtered is _allRows itself, so ToList hands the grid a
            // separate copy. Later clears of _allRows then do not change what is bound.
            dgDocs.ItemsSource = filtered.ToList();
            txtTotalCount.Text = filtered.Count.ToString();
        }

        private void TxtSearch_Changed(object s, System.Windows.Controls.TextChangedEventArgs e) => ApplyFilter();

        private void DgDocs_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            // A null selection, such as the one set by ClearForm, fails the pattern and leaves the
            // form untouched.
            if (dgDocs.SelectedItem is CompanyDocRow r) FillForm(r);
        }

        void FillForm(CompanyDocRow r)
        {
            _editId = r.Id; _editCode = r.doc_code;
            // Finds the combo entry whose V equals the row's doc_type by reading the property
            // through reflection. If no entry matches, the combo keeps its previous selection.
            foreach (var item in cmbDocType.Items)
            {
                if (item != null)
                {
                    var prop = item.GetType().GetProperty("V");
                    if (prop?.GetValue(item) as string == r.doc_type) { cmbDocType.SelectedItem = item; break; }
                }
            }
            txtDocName.Text = r.doc_name;
            txtDocNumber.Text = r.doc_number;
            txtIssuingAuthority.Text = r.issuing_authority;
            dpIssueDate.SelectedDate = r.issue_date;
            dpExpiryDate.SelectedDate = r.expiry_date;
            txtRenewalPeriod.Text = r.renewal_period_months.ToString();
            txtFilePath.Text = r.file_path;
            txtNotes.Text = r.notes;
            chkCritical.IsChecked = r.is_critical;
        }

        void ClearForm()
        {
            // Resetting _editId to 0 makes the next save an insert with a newly generated code.
            _editId = 0; _editCode = "";
            cmbDocType.SelectedIndex = 0;
            txtDocName.Text = ""; txtDocNumber.Text = ""; txtIssuingAuthority.Text = "";
            dpIssueDate.SelectedDate = null; dpExpiryDate.SelectedDate = null;
            // 12 matches the default the load query uses for a missing renewal period.
            txtRenewalPeriod.Text = "12"; txtFilePath.Text = ""; txtNotes.Text = "";
            chkCritical.IsChecked = false;
            // Clearing the grid selection also stops a later save from being treated as an edit of
            // the old row.
            dgDocs.SelectedItem = null;
        }

        private void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();

        private async void BtnBrowse_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // The file is uploaded as soon as it is picked. The page keeps only the returned
                // server path, which is saved with the record on Save.
                var result = await Services.FileUploadHelper.PickAndUploadAsync(
                    Services.FileUploadHelper.DocumentsFilter(),
                    Services.FileUploadHelper.PickerTitle("اختر ملف المستند", "Select Document File"),
                    "company_document",
                    App.CompanyId.ToString(),
                    maxSizeBytes: 0);

                // A cancelled or failed upload leaves the existing path in the form unchanged.
                if (result.Cancelled || !result.Success) return;

                txtFilePath.Text = result.ServerPath;
                UpdateStatus(_language == 0 ? "✅ تم رفع الملف" : "✅ File uploaded", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        string GenerateCode()
        {
            try
            {
                // Takes the highest number after the four-character "CDC-" prefix and adds one;
                // TRY_CAST turns non-numeric suffixes into NULL, which MAX ignores. Example:
                // highest CDC-00041 gives 42, and an empty table gives 1.
                int next = Data.DatabaseHelper.ExecuteScalar<int>(
                    @"SELECT ISNULL(MAX(TRY_CAST(SUBSTRING(doc_code, 5, 50) AS INT)), 0) + 1
                    FROM company_documents WHERE doc_code LIKE 'CDC-%'");
                // D5 pads to five digits, e.g. CDC-00042. If the query throws, the catch builds a
                // timestamped code instead.
                return $"CDC-{next:D5}";
            }
            catch { return $"CDC-{DateTime.Now:yyMMddHHmm}"; }
        }

        private void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Editing an existing row needs edit permission, and creating one needs add
            // permission.
            bool blockedByPermission = _editId > 0
                ? !Services.PermissionGate.CanEdit("settings")
                : !Services.PermissionGate.CanAdd("settings");
            if (blockedByPermission) { Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                string docType = cmbDocType.SelectedValue?.ToString() ?? "";
                string name    = txtDocName.Text.Trim();
                // Type, name and expiry date are required. Issue date, number, authority, file and
                // notes may be empty.
                if (string.IsNullOrEmpty(docType) || string.IsNullOrEmpty(name))
                { UpdateStatus(_language==0?"الرجاء تعبئة النوع والاسم":"Type & name required", false); return; }
                if (dpExpiryDate.SelectedDate == null)
                { UpdateStatus(_language==0?"الرجاء تحديد تاريخ الانتهاء":"Expiry date required", false); return; }

                // Non-numeric renewal text falls back to 12 months.
                int renewalMonths = int.TryParse(txtRenewalPeriod.Text, out int rm) ? rm : 12;
                // On edit the existing code is kept. On insert this value is replaced by the
                // result of GenerateSequentialCode below.
                string docCode = _editId > 0 && !string.IsNullOrEmpty(_editCode) ? _editCode : GenerateCode();
                // Single quotes are doubled because these values are inlined into N'...' SQL
                // string literals.
                string safeName  = name.Replace("'", "''");
                string safeNumber = txtDocNumber.Text.Trim().Replace("'", "''");
                string safeAuth  = txtIssuingAuthority.Text.Trim().Replace("'", "''");
                string safePath  = txtFilePath.Text.Trim().Replace("'", "''");
                string safeNote  = txtNotes.Text.Trim().Replace("'", "''");
                // Dates are written as quoted yyyy-MM-dd literals. A missing issue date becomes
                // SQL NULL, while expiry was already checked above.
                string issueDate = dpIssueDate.SelectedDate != null ? $"'{dpIssueDate.SelectedDate:yyyy-MM-dd}'" : "NULL";
                string expiryDate = $"'{dpExpiryDate.SelectedDate:yyyy-MM-dd}'";
                int isCrit = chkCritical.IsChecked == true ? 1 : 0;

                if (_editId > 0)
                {
                    // The update matches on doc_code and records the current user and machine name
                    // with the modification time.
                    Data.DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE company_documents
                           SET doc_type = N'{docType}', doc_name = N'{safeName}', doc_number = N'{safeNumber}',
                               issue_date = {issueDate}, expiry_date = {expiryDate},
                               issuing_authority = N'{safeAuth}', renewal_period_months = {renewalMonths},
                               file_path = N'{safePath}', notes = N'{safeNote}', is_critical = {isCrit},
                               modified_by = {App.UserCode}, modified_date = GETDATE(),
                               Iding = {App.UserCode}, pc_nm = N'{Environment.MachineName}'
                         WHERE doc_code = N'{docCode}'  ");
                }
                else
                {
                    // GenerateSequentialCode receives the table, column, CDC- prefix, five-digit
                    // width and an INSERT that uses @code. Its return value becomes docCode for
                    // the status message and the sync payload.
                    docCode = Data.DatabaseHelper.GenerateSequentialCode("company_documents", "doc_code", "CDC-", 5, $@"
                        INSERT INTO company_documents
                            (doc_code, doc_type, doc_name, doc_number, issue_date, expiry_date,
                             issuing_authority, renewal_period_months, file_path, notes, is_critical,
                             company_id, created_by, created_date, Iding, pc_nm)
                        VALUES
                            (@code, N'{docType}', N'{safeName}', N'{safeNumber}', {issueDate}, {expiryDate},
                             N'{safeAuth}', {renewalMonths}, N'{safePath}', N'{safeNote}', {isCrit},
                             {App.CompanyId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                }

                if (_syncService != null)
                {
                    // The sync payload carries the raw trimmed values, not the quote-doubled SQL
                    // versions. file_name and file_size are always empty and zero here.
                    var data = new { doc_code=docCode, doc_type=docType, doc_name=name,
                                     doc_number=txtDocNumber.Text.Trim(),
                                     issue_date=dpIssueDate.SelectedDate?.ToString("yyyy-MM-dd")??"",
                                     expiry_date=dpExpiryDate.SelectedDate?.ToString("yyyy-MM-dd")??"",
                                     issuing_authority=txtIssuingAuthority.Text.Trim(),
                                     renewal_period_months=renewalMonths, file_path=txtFilePath.Text.Trim(),
                                     file_name="", file_size=0L,
                                     is_deleted=false, is_critical=chkCritical.IsChecked==true, notes=txtNotes.Text.Trim() };
                    // The same object is passed as both arguments to TrackUpdate.
                    if (_editId > 0) _syncService.TrackUpdate("company_documents", _editId, data, data);
                    else
                    {
                        // The new row's Id is read as the table's highest Id right after the
                        // insert.
                        int newId = Data.DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM company_documents");
                        _syncService.TrackInsert("company_documents", newId, data);
                    }
                }

                // The message is built before ClearForm resets _editId, so it still knows whether
                // this was an update.
                UpdateStatus(_language == 0 ? (_editId > 0 ? "✅ تم التحديث" : "✅ تم الحفظ — " + docCode) : (_editId > 0 ? "✅ Updated" : "✅ Saved — " + docCode), true);
                // The form is cleared before reloading, so the rebound grid starts with no
                // selection and no row left in edit mode.
                ClearForm();
                LoadData();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (!Services.PermissionGate.CanDelete("settings")) { Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية الحذف" : "❌ You don't have delete permission"); return; }
            // Deletion acts on the grid selection, not on the form, so a row must still be
            // selected.
            if (!(dgDocs.SelectedItem is CompanyDocRow r))
            { UpdateStatus(_language == 0 ? "اختر مستند" : "Select a document", false); return; }

            if (MessageBox.Show(_language == 0 ? $"تأكيد حذف '{r.doc_name}'؟" : $"Delete '{r.doc_name}'?",
                _language == 0 ? "تأكيد" : "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            try
            {
                // Quotes are doubled before the code is inlined into the WHERE literal.
                string safeCode = r.doc_code.Replace("'", "''");
                // This is a soft delete: is_deleted = 1 keeps the row in the table, and LoadData's
                // filter hides it from then on.
                Data.DatabaseHelper.ExecuteNonQuery($@"
                    UPDATE company_documents
                       SET is_deleted = 1,
                           modified_by = {App.UserCode}, modified_date = GETDATE()
                     WHERE doc_code = N'{safeCode}'  ");
                if (_syncService != null)
                    _syncService.TrackDelete("company_documents", r.Id, new { doc_code = r.doc_code });
                ClearForm();
                LoadData();
                UpdateStatus(_language == 0 ? "🗑️ تم الحذف" : "🗑️ Deleted", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e) => ScreenHelp.Show(this);

        // ✅ Close/Minimize — في وضع التاب: إغلاق التاب / إخفاء الصفحة.
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop host, the page asks the host to close it. Otherwise it detaches
            // itself from a ContentControl parent.
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }
        private void BtnMinimize_Click(object s, RoutedEventArgs e)
        {
            // Minimize only collapses the page, so form contents and loaded rows stay in memory.
            Visibility = Visibility.Collapsed;
        }

        private void BtnAlertSettings_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // Opens the alert settings as a modal dialog owned by this page's window, which
                // blocks input to that window until it closes.
                var win = new DocumentAlertSettingsWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast failures are ignored so the inline status text and indicator still update.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green marks success and red marks an error.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        public void ApplyTheme(bool isDarkMode)
        {
            // Theme colours are written as named brushes into the page's Resources, so elements
            // that look these keys up from there change with the mode.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A");
                Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["GridHeaderBrush"] = TB("#334155");
                Resources["LabelForegroundBrush"] = TB("#94A3B8");
                Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["GridRowBrush"] = TB("#1E293B");
                Resources["GridAltRowBrush"] = TB("#273548");
                Resources["GridTextBrush"] = TB("#E2E8F0");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9");
                Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["GridHeaderBrush"] = TB("#1E3A8A");
                Resources["LabelForegroundBrush"] = TB("#64748B");
                Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["GridRowBrush"] = Brushes.White;
                Resources["GridAltRowBrush"] = TB("#F8FAFC");
                Resources["GridTextBrush"] = TB("#1E293B");
            }
            // The form card's background is set directly as well as through the resource brushes.
            cardForm.Background = _isDarkMode ? TB("#1E293B") : Brushes.White;
            // Refreshing the grid items redraws the existing rows with the new brushes without
            // reloading any data.
            dgDocs.Items.Refresh();
        }

        /// <summary>
        /// Builds a new brush from a hex string on every call.
        /// </summary>
        SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        void ApplyLanguage()
        {
            if (_language == 0)
            {
                // Arabic switches the whole page to right-to-left, which mirrors the form and the
                // grid.
                FlowDirection = FlowDirection.RightToLeft;
                btnAlertSettings.ToolTip = "إعدادات تنبيهات المستندات";
                txtPageTitle.Text = "مستندات الشركة"; txtPageSubtitle.Text = "السجل التجاري، البطاقة الضريبية، الترخيص، عقد الإيجار...";
                lblFormTitle.Text = "📝 بيانات المستند"; lblType.Text = "🏷️ نوع المستند *";
                lblName.Text = "📄 اسم المستند *"; lblNumber.Text = "🔢 رقم المستند";
                lblAuthority.Text = "🏛️ جهة الإصدار"; lblIssue.Text = "📅 تاريخ الإصدار";
                lblExpiry.Text = "⏰ تاريخ الانتهاء *"; lblRenewal.Text = "🔄 دورة التجديد (شهور)";
                lblFile.Text = "📎 الملف"; lblNotes.Text = "📝 ملاحظات";
                chkCritical.Content = "🔴 مستند حرج";
                txtSaveBtn.Text = "حفظ"; txtClearBtn.Text = "جديد"; txtDeleteBtn.Text = "حذف";
                lblGridTitle.Text = "قائمة المستندات"; txtSearch.ToolTip = "بحث";
                colCode.Header="الكود"; colType.Header="النوع"; colName.Header="الاسم";
                colNumber.Header="الرقم"; colIssue.Header="الإصدار"; colExpiry.Header="الانتهاء";
                colDays.Header="أيام متبقية"; colAuth.Header="الجهة";
                // Resets the status line. Any status from loading or saving later overwrites it.
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                btnAlertSettings.ToolTip = "Document Alert Settings";
                txtPageTitle.Text = "Company Documents"; txtPageSubtitle.Text = "CR, Tax Card, License, Lease...";
                lblFormTitle.Text = "📝 Document Details"; lblType.Text = "🏷️ Type *";
                lblName.Text = "📄 Name *"; lblNumber.Text = "🔢 Number";
                lblAuthority.Text = "🏛️ Issuing Authority"; lblIssue.Text = "📅 Issue Date";
                lblExpiry.Text = "⏰ Expiry Date *"; lblRenewal.Text = "🔄 Renewal Period (months)";
                lblFile.Text = "📎 File"; lblNotes.Text = "📝 Notes";
                chkCritical.Content = "🔴 Critical Document";
                txtSaveBtn.Text = "Save"; txtClearBtn.Text = "New"; txtDeleteBtn.Text = "Delete";
                lblGridTitle.Text = "Documents List"; txtSearch.ToolTip = "Search";
                colCode.Header="Code"; colType.Header="Type"; colName.Header="Name";
                colNumber.Header="Number"; colIssue.Header="Issue"; colExpiry.Header="Expiry";
                colDays.Header="Days Left"; colAuth.Header="Authority";
                txtStatus.Text = "Ready";
            }
        }
    }
}
