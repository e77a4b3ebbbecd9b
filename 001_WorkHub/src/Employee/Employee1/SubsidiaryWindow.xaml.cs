/*
 * Shows a dialog that adds a subsidiary company record or edits an existing one, chosen by whether
 * an edit code is passed to the constructor. In edit mode the constructor loads the saved row into
 * the fields. The save handler checks permissions and writes the row with SQL built as text. When
 * the record is marked as default, it first clears that flag on every other row. Each change is
 * also reported to an optional sync service, including every row whose default flag was cleared.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Tools;
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee1
{
    public partial class SubsidiaryWindow : Window
    {
        /// <summary>
        /// An empty string means add mode. Any other value is the subsidiary code to edit, and it
        /// decides the title, whether LoadRecord runs and which permission is checked.
        /// </summary>
        string _editId;
        int _language;
        bool _isDarkMode;
        SyncService _syncService;

        public SubsidiaryWindow(string editId = "", int language = 0)
        {
            InitializeComponent();
            _editId = editId;
            _language = language;
            _isDarkMode = App.IsDarkMode;
            // The sync service is only built when a connection string exists. Any failure while
            // building it is swallowed and leaves it null, so every later sync call is skipped.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // ApplyLanguage runs after _editId is set because it picks the Add or Edit title from
            // it.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            if (_editId != "") LoadRecord();

            // تطبيق الصلاحيات
            this.Loaded += (s, e) =>
            {
                // The permission gate runs on Loaded, once the window's controls exist, and gets
                // the edit or add mode from the same empty-code test.
                Work_Hub.Services.PermissionGate.ApplyToForm(this, "employees", isEdit: _editId != "");
            };
        }

        void LoadRecord()
        {
            try
            {
                // The code has its single quotes doubled so it stays inside the quoted literal. If
                // no row matches, the fields stay blank, and any exception is swallowed.
                var dt = DatabaseHelper.ExecuteQuery("SELECT * FROM subsidiaries WHERE code='" + (_editId ?? "").Replace("'", "''") + "'");
                if (dt.Rows.Count == 0) return;
                var row = dt.Rows[0];
                txtNameAr.Text = row["aname"]?.ToString() ?? "";
                txtNameEn.Text = row["ename"]?.ToString() ?? "";
                txtShort.Text = row["short_name"]?.ToString() ?? "";
                txtCR.Text = row["cr_number"]?.ToString() ?? "";
                txtPhone.Text = row["phone"]?.ToString() ?? "";
                txtEmail.Text = row["email"]?.ToString() ?? "";
                txtAddress.Text = row["address"]?.ToString() ?? "";
                // A NULL is_default leaves the box unchecked rather than letting Convert throw.
                chkDefault.IsChecked = row["is_default"] != DBNull.Value && Convert.ToBoolean(row["is_default"]);
            }
            catch { }
        }

        void BtnSave_Click(object s, RoutedEventArgs e)
        {
            // Permission is checked again at save time: edit mode needs CanEdit and add mode needs
            // CanAdd, both under the "employees" key.
            if (_editId != "" ? !Work_Hub.Services.PermissionGate.CanEdit("employees") : !Work_Hub.Services.PermissionGate.CanAdd("employees"))
            {
                msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }

            try
            {
                var nameAr = txtNameAr.Text?.Trim() ?? "";
                var nameEn = txtNameEn.Text?.Trim() ?? "";
                // Either name is enough. For example, an empty Arabic name with the English name
                // "Acme" passes, and only both empty stops the save.
                if (string.IsNullOrEmpty(nameAr) && string.IsNullOrEmpty(nameEn)) { msgs.Show(_language == 0 ? "أدخل اسم الشركة" : "Enter company name"); return; }

                // Quote-doubled copies are used only inside the SQL text. The sync payloads below
                // take the plain trimmed text instead.
                var aname = nameAr.Replace("'", "''");
                var ename = nameEn.Replace("'", "''");
                var sname = txtShort.Text?.Trim().Replace("'", "''") ?? "";
                var cr = txtCR.Text?.Trim().Replace("'", "''") ?? "";
                var phone = txtPhone.Text?.Trim().Replace("'", "''") ?? "";
                var email = txtEmail.Text?.Trim().Replace("'", "''") ?? "";
                var addr = txtAddress.Text?.Trim().Replace("'", "''") ?? "";
                var isDef = chkDefault.IsChecked == true;
                var compId = App.CompanyId;
                var editCode = (_editId ?? "").Replace("'", "''");
                System.Collections.Generic.List<string> defaultClearedCodes = new System.Collections.Generic.List<string>();

                // إذا المستخدم جعل هذه الشركة هي الافتراضية → ألغِ العلم عن باقي الشركات
                if (isDef)
                {
                    var editCodeSafe = _editId.Replace("'", "''");
                    // The codes of the rows about to lose the default flag are read before the
                    // UPDATE so they can be reported to sync afterwards. In add mode editCodeSafe
                    // is empty, so every flagged row with a non-empty code is matched.
                    var others = DatabaseHelper.ExecuteQuery(
                        "SELECT code FROM subsidiaries WHERE ISNULL(is_default,0) = 1 AND code <> N'" + editCodeSafe + "'");
                    foreach (DataRow rr in others.Rows)
                    {
                        var otherCode = rr["code"]?.ToString()?.Trim() ?? "";
                        // Blank codes are skipped so no sync entry is sent without a key.
                        if (otherCode.Length > 0) defaultClearedCodes.Add(otherCode);
                    }
                    DatabaseHelper.ExecuteNonQuery(
                        "UPDATE subsidiaries SET is_default = 0 WHERE ISNULL(is_default,0) = 1 AND code <> N'" + editCodeSafe + "'");
                }

                if (_editId != "")
                {
                    // This overwrites every editable column, stamps the modifier and time, and
                    // matches the row by code.
                    DatabaseHelper.ExecuteNonQuery($@"UPDATE subsidiaries SET aname=N'{aname}', ename=N'{ename}', short_name=N'{sname}',
                        cr_number=N'{cr}', phone=N'{phone}', email=N'{email}', address=N'{addr}', is_default={(isDef ? 1 : 0)},
                        modified_by={App.UserCode}, modified_date=GETDATE() WHERE code='{editCode}'");
                    if (_syncService != null)
                    {
                        // Code is read back from the table. If the row is not found it falls back
                        // to an empty string. The same object is passed as both arguments to
                        // TrackUpdate.
                        var syncData = new { Code = DatabaseHelper.ExecuteScalar<string>("SELECT code FROM subsidiaries WHERE code='" + editCode + "'") ?? "", Aname = nameAr, Ename = nameEn, ShortName = txtShort.Text?.Trim() ?? "", CrNumber = txtCR.Text?.Trim() ?? "", Phone = txtPhone.Text?.Trim() ?? "", Email = txtEmail.Text?.Trim() ?? "", Address = txtAddress.Text?.Trim() ?? "", IsDefault = isDef, IsActive = true };
                        _syncService.TrackUpdate("subsidiaries", 0, syncData, syncData);
                    }
                }
                else
                {
                    // The INSERT text has @code in place of the code value. The string the helper
                    // returns is the one tracked as the new record's Code. A new row is always
                    // saved active and not deleted, stamped with the company, the user and the
                    // machine name.
                    string newCode = DatabaseHelper.GenerateSequentialCode("subsidiaries", "code", "SUB-", 4,
                        $@"INSERT INTO subsidiaries (code, aname, ename, short_name, cr_number, phone, email, address,
                        is_default, is_active, is_deleted, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES (@code, N'{aname}', N'{ename}', N'{sname}', N'{cr}', N'{phone}', N'{email}', N'{addr}',
                        {(isDef ? 1 : 0)}, 1, 0, {compId}, {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                    _syncService?.TrackInsert("subsidiaries", 0,
                        new { Code = newCode, Aname = nameAr, Ename = nameEn, ShortName = txtShort.Text?.Trim() ?? "", CrNumber = txtCR.Text?.Trim() ?? "", Phone = txtPhone.Text?.Trim() ?? "", Email = txtEmail.Text?.Trim() ?? "", Address = txtAddress.Text?.Trim() ?? "", IsDefault = isDef, IsActive = true });
                }
                // The cleared-default rows are reported only after the main save succeeds. Each
                // one sends just the code and IsDefault = false.
                if (_syncService != null)
                {
                    foreach (string clearedCode in defaultClearedCodes)
                    {
                        var clearedData = new { Code = clearedCode, IsDefault = false };
                        _syncService.TrackUpdate("subsidiaries", 0, clearedData, clearedData);
                    }
                }
                // This line is reached only when no step threw. Any exception shows its message
                // and leaves the dialog open.
                DialogResult = true; Close();
            }
            catch (Exception ex) { msgs.Show((_language == 0 ? "❌ تعذّر الحفظ: " : "❌ Save failed: ") + ex.Message); }
        }

        void BtnCancel_Click(object s, RoutedEventArgs e) { DialogResult = false; Close(); }

        /// <summary>
        /// This is public so the theme can be switched on an open window. Both branches replace the
        /// same six brush keys in the window's own Resources.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                Resources["WindowBackgroundBrush"] = TB("#0F172A");
                Resources["FooterBackgroundBrush"] = TB("#1E293B");
                Resources["LabelBrush"] = TB("#94A3B8");
                Resources["ValueBrush"] = TB("#E2E8F0");
                Resources["InputBgBrush"] = TB("#334155");
                Resources["InputBorderBrush"] = TB("#475569");
            }
            else
            {
                Resources["WindowBackgroundBrush"] = TB("#F8FAFC");
                Resources["FooterBackgroundBrush"] = TB("#F1F5F9");
                Resources["LabelBrush"] = TB("#475569");
                Resources["ValueBrush"] = TB("#1E293B");
                Resources["InputBgBrush"] = TB("#F8FAFC");
                Resources["InputBorderBrush"] = TB("#CBD5E1");
            }
        }
        /// <summary>
        /// This turns a hex string such as "#0F172A" into a solid brush. A malformed string would
        /// throw from ColorConverter.
        /// </summary>
        SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// A language value of 0 means Arabic with right-to-left layout. Any other value gives
        /// English with left-to-right layout.
        /// </summary>
        void ApplyLanguage()
        {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtTitle.Text = _editId != "" ? (ar ? "تعديل شركة" : "Edit Company") : (ar ? "إضافة شركة فرعية" : "Add Subsidiary");
            txtSubtitle.Text = ar ? "بيانات الشركة الفرعية" : "Subsidiary details";
            lblNameAr.Text = ar ? "الاسم عربي *" : "Arabic Name *";
            lblNameEn.Text = ar ? "الاسم إنجليزي" : "English Name";
            lblShort.Text = ar ? "الاختصار" : "Short Name";
            lblCR.Text = ar ? "السجل التجاري" : "CR Number";
            lblPhone.Text = ar ? "الهاتف" : "Phone";
            lblEmail.Text = ar ? "البريد الإلكتروني" : "Email";
            lblAddress.Text = ar ? "العنوان" : "Address";
            lblDefault.Text = ar ? "الشركة الافتراضية" : "Default Company";
            btnSave.Content = ar ? "💾 حفظ" : "💾 Save";
            btnCancel.Content = ar ? "إلغاء" : "Cancel";
        }
    }
}
