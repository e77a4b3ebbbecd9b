/*
 * Shows the company's insurance companies in a searchable grid beside an edit form. The
 * constructor flag picks either the health table or the general table. The constructor sets the
 * table and type column, sets the page texts, loads rows into _all and clears the form.
 * ApplyFilter then copies the matching rows into _filtered, which the grid shows. Selecting a grid
 * row loads it into the form and sets _editingCode, which decides whether Save runs an UPDATE or
 * an INSERT; Delete only flags the row. Each successful write reloads the list and clears the
 * form, and when a SyncService exists the change is also passed to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Data;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Helpers;

namespace Work_Hub.Employee.Employee2
{
    public partial class InsuranceCompaniesPage : UserControl, IThemeable
    {
        /// <summary>
        /// Read once from App.Language; 0 selects the Arabic texts and right-to-left layout, and
        /// any other value selects the English ones.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// The parameterless constructor opens the general, non-health variant.
        /// </summary>
        public InsuranceCompaniesPage() : this(false) { }
        private readonly bool _isHealth;
        /// <summary>
        /// _tableName and _typeColumn are placed directly into every SQL statement, so they only
        /// ever hold one of the two fixed pairs set in the constructor.
        /// </summary>
        private readonly string _tableName;
        private readonly string _typeColumn;

        private SyncService? _syncService;
        /// <summary>
        /// Holds every row from the last LoadData; _filtered holds the subset bound to the grid and
        /// is replaced, not edited, on each filter.
        /// </summary>
        private ObservableCollection<InsCompanyRow>         _all      = new();
        private ObservableCollection<InsCompanyRow>         _filtered = new();
        /// <summary>
        /// Code of the row loaded in the form; null means the next save inserts a new row.
        /// </summary>
        private int? _editingCode = null;

        public InsuranceCompaniesPage(bool isHealth)
        {
            InitializeComponent();
            _language = App.Language;
            _isHealth = isHealth;
            _tableName  = isHealth ? "health_insurance_companies" : "insurance_companies";
            _typeColumn = isHealth ? "network_type" : "policy_type";
            // The theme is applied before the permission check, so it runs even when the check
            // closes the page.
            _isDarkMode = App.IsDarkMode; ApplyTheme(_isDarkMode);
            // Without add permission on "employees" the page is denied and the constructor returns
            // before the sync service, the texts and the data are set up.
            if (!Work_Hub.Services.PermissionGate.CanAdd("employees")) { Work_Hub.Services.PermissionGate.DenyAndClose(this); return; }

            try
            {
                // The sync service exists only with a non-empty connection string; if creating it
                // throws, the error is swallowed and _syncService stays null, so every later Track
                // call is skipped.
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // Texts come first, then data, then a blank form with the Arabic name focused.
            ApplyAppearance();
            LoadData();
            ClearForm();
        }

        // ─────────────────────────────────────────────
        // APPEARANCE
        // ─────────────────────────────────────────────

        private void ApplyAppearance()
        {
            // The variant picks the header colour and icon: green with a hospital icon for health,
            // blue with a shield otherwise.
            if (_isHealth)
            {
                iconHolder.Background = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter
                        .ConvertFromString("#16A34A"));
                txtIcon.Text = "🏥";
            }
            else
            {
                iconHolder.Background = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter
                        .ConvertFromString("#0EA5E9"));
                txtIcon.Text = "🛡️";
            }

            // In Arabic only the title, subtitle, type label and type column header are set here;
            // the other captions keep their values from the markup.
            if (_language == 0)
            {
                FlowDirection     = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text    = _isHealth ? "شركات التأمين الصحى" : "شركات التأمين";
                txtPageSubtitle.Text = _isHealth
                    ? "إدارة شركات التأمين الصحى"
                    : "إدارة شركات التأمين العام";
                lblType.Text         = _isHealth ? "نوع الشبكة" : "نوع البوليصة";
                colType.Header       = _isHealth ? "النوع" : "النوع";
            }
            else
            {
                FlowDirection     = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text    = _isHealth ? "Health Insurance Companies" : "Insurance Companies";
                txtPageSubtitle.Text = _isHealth
                    ? "Manage health insurance providers"
                    : "Manage general insurance companies";
                lblSearch.Text       = "🔍 Search:";
                colCode.Header       = "Code";
                colName.Header       = "Name";
                colType.Header       = _isHealth ? "Network" : "Type";
                colPhone.Header      = "Phone";
                colEmail.Header      = "Email";
                colContact.Header    = "Contact";
                lblFormTitle.Text    = _isHealth ? "Health Insurance Company" : "Insurance Company";
                lblCode.Text         = "Code (auto)";
                lblAname.Text        = "Arabic Name";
                lblEname.Text        = "English Name";
                lblType.Text         = _isHealth ? "Network Type" : "Policy Type";
                lblPhone.Text        = "Phone";
                lblMobile.Text       = "Mobile";
                lblEmail.Text        = "Email";
                lblContact.Text      = "Contact Person";
                lblAddress.Text      = "Address";
                lblNotes.Text        = "Notes";
                chkActive.Content    = "Active";
                btnNew.Content       = "+ New";
                btnSave.Content      = "💾 Save";
                btnDelete.Content    = "🗑️ Delete";
                txtStatus.Text       = "Ready";
            }
        }

        // ─────────────────────────────────────────────
        // DATA LOADING
        // ─────────────────────────────────────────────

        private void LoadData()
        {
            try
            {
            // Null text columns come back as empty strings and a null is_active as 1. The chosen
            // type column is aliased to type_text, so both tables map to TypeText. is_deleted is
            // compared as lower-case text: NULL becomes '0' and stays, while '1' or 'true' is
            // skipped, so bit and text flags both work.
            var dt = DatabaseHelper.ExecuteQuery(
                $@"SELECT code, ISNULL(aname,'') AS aname, ISNULL(ename,'') AS ename,
                              ISNULL({_typeColumn},'') AS type_text,
                              ISNULL(phone,'') AS phone, ISNULL(mobile,'') AS mobile,
                              ISNULL(email,'') AS email, ISNULL(address,'') AS address,
                              ISNULL(contact_person,'') AS contact_person, ISNULL(notes,'') AS notes,
                              ISNULL(is_active, 1) AS is_active
                       FROM {_tableName}
                       WHERE   company_id={App.CompanyId} AND ISNULL(LOWER(CONVERT(VARCHAR(10), is_deleted)), '0') NOT IN ('1','true')
                       ORDER BY code");

                // _all is refilled in place only after the query succeeds; a failed query leaves
                // the old rows and the grid untouched.
                _all.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    // IsActive is false only for DBNull or a false value, and the query's ISNULL
                    // already turns null into 1.
                    _all.Add(new InsCompanyRow
                    {
                        Code          = Convert.ToInt32(row["code"]),
                        Aname         = row["aname"]?.ToString() ?? "",
                        Ename         = row["ename"]?.ToString() ?? "",
                        TypeText      = row["type_text"]?.ToString() ?? "",
                        Phone         = row["phone"]?.ToString() ?? "",
                        Mobile        = row["mobile"]?.ToString() ?? "",
                        Email         = row["email"]?.ToString() ?? "",
                        Address       = row["address"]?.ToString() ?? "",
                        ContactPerson = row["contact_person"]?.ToString() ?? "",
                        Notes         = row["notes"]?.ToString() ?? "",
                        IsActive      = row["is_active"] != DBNull.Value &&
                                        Convert.ToBoolean(row["is_active"])
                    });
                }

                // The current search is reapplied to the new rows, and the count in the status
                // covers all loaded rows, not only the shown ones.
                ApplyFilter();
                Status(_language == 0
                    ? $"تم تحميل {_all.Count} شركة"
                    : $"Loaded {_all.Count}");
            }
            catch (Exception ex)
            {
                // Load errors show only in the status bar, with no dialog.
                Status(ex.Message);
            }
        }

        private void ApplyFilter()
        {
            // The null-conditional covers a call before the search box exists; surrounding spaces
            // are ignored.
            var q     = (txtSearch?.Text ?? "").Trim();
            var items = _all.AsEnumerable();

            // An empty query keeps every row. Otherwise a row matches on a case-insensitive
            // substring in the Arabic name, English name, phone or email only, so "ins" matches
            // "National Insurance" but mobile and contact are never searched.
            if (!string.IsNullOrEmpty(q))
                items = items.Where(s => s.Aname.Contains(q, StringComparison.OrdinalIgnoreCase)
                                      || s.Ename.Contains(q, StringComparison.OrdinalIgnoreCase)
                                      || s.Phone.Contains(q, StringComparison.OrdinalIgnoreCase)
                                      || s.Email.Contains(q, StringComparison.OrdinalIgnoreCase));

            // A new collection is bound on each call; the form is not touched here.
            _filtered          = new ObservableCollection<InsCompanyRow>(items);
            dgItems.ItemsSource = _filtered;
        }

        // ─────────────────────────────────────────────
        // FORM
        // ─────────────────────────────────────────────

        private void ClearForm()
        {
            // Clearing _editingCode switches the next save back to INSERT.
            _editingCode      = null;
            txtCode.Text      = "";
            txtAname.Text     = "";
            txtEname.Text     = "";
            txtType.Text      = "";
            txtPhone.Text     = "";
            txtMobile.Text    = "";
            txtEmail.Text     = "";
            txtContact.Text   = "";
            txtAddress.Text   = "";
            txtNotes.Text     = "";
            // New entries start active, and Delete is disabled because no stored row is loaded.
            chkActive.IsChecked = true;
            btnDelete.IsEnabled = false;
            txtAname.Focus();
        }

        private void LoadToForm(InsCompanyRow r)
        {
            // The code is kept so Save updates this row and Delete can flag it.
            _editingCode          = r.Code;
            txtCode.Text          = r.Code.ToString();
            txtAname.Text         = r.Aname;
            txtEname.Text         = r.Ename;
            txtType.Text          = r.TypeText;
            txtPhone.Text         = r.Phone;
            txtMobile.Text        = r.Mobile;
            txtEmail.Text         = r.Email;
            txtContact.Text       = r.ContactPerson;
            txtAddress.Text       = r.Address;
            txtNotes.Text         = r.Notes;
            chkActive.IsChecked   = r.IsActive;
            btnDelete.IsEnabled   = true;
        }

        // ─────────────────────────────────────────────
        // EVENTS
        // ─────────────────────────────────────────────

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Save needs add permission on "employees" for both new and existing rows, and returns
            // silently without it.
            if (!Work_Hub.Services.PermissionGate.CanAdd("employees")) return;
            // At least one of the two names must be non-blank; a form with only an English name
            // passes.
            if (string.IsNullOrWhiteSpace(txtAname.Text)
                && string.IsNullOrWhiteSpace(txtEname.Text))
            {
                msgs.Show(_language == 0 ? "الرجاء إدخال الاسم" : "Please enter name");
                txtAname.Focus();
                return;
            }

            try
            {
                // Each text goes through DatabaseHelper.SafeString before being placed inside the
                // N'...' literals of the SQL below.
                var aname  = DatabaseHelper.SafeString(txtAname.Text);
                var ename  = DatabaseHelper.SafeString(txtEname.Text);
                var type   = DatabaseHelper.SafeString(txtType.Text);
                var phone  = DatabaseHelper.SafeString(txtPhone.Text);
                var mobile = DatabaseHelper.SafeString(txtMobile.Text);
                var email  = DatabaseHelper.SafeString(txtEmail.Text);
                var contact= DatabaseHelper.SafeString(txtContact.Text);
                var addr   = DatabaseHelper.SafeString(txtAddress.Text);
                var notes  = DatabaseHelper.SafeString(txtNotes.Text);
                // An unchecked or indeterminate box is stored as 0.
                int active = chkActive.IsChecked == true ? 1 : 0;

                if (_editingCode.HasValue)
                {
                    var code = _editingCode.Value;
                    // The UPDATE is also limited to App.CompanyId, so a code that belongs to
                    // another company changes nothing.
                    DatabaseHelper.ExecuteNonQuery(
                        $@"UPDATE {_tableName} SET aname=N'{aname}', ename=N'{ename}',
                                                   {_typeColumn}=N'{type}', phone=N'{phone}',
                                                   mobile=N'{mobile}', email=N'{email}',
                                                   contact_person=N'{contact}', address=N'{addr}',
                                                   notes=N'{notes}', is_active={active}
                           WHERE code={code} AND company_id={App.CompanyId}");

                    if (_syncService != null)
                    {
                        // The sync record carries the raw text box values, not the SafeString
                        // results, and always marks the row as not deleted; the same dictionary is
                        // passed as both record arguments.
                        var rec = new Dictionary<string, object?>
                        {
                            ["aname"] = txtAname.Text, ["ename"] = txtEname.Text,
                            [_typeColumn] = txtType.Text,
                            ["phone"] = txtPhone.Text, ["mobile"] = txtMobile.Text,
                            ["email"] = txtEmail.Text, ["contact_person"] = txtContact.Text,
                            ["address"] = txtAddress.Text, ["notes"] = txtNotes.Text,
                            ["is_active"] = active == 1, ["is_deleted"] = false
                        };
                        _syncService.TrackUpdate(_tableName, code, rec, rec);
                    }
                }
                else
                {
                    // The next code is the highest code in the whole table, across all companies,
                    // plus one: an empty table gives ISNULL(NULL,0)+1 = 1, and a maximum of 41
                    // gives 42.
                    var code = DatabaseHelper.ExecuteScalar<int>(
                        $"SELECT ISNULL(MAX(code), 0) + 1 FROM {_tableName} ");

                    // New rows are stored not deleted and tagged with the company, App.UserCode in
                    // Iding and the machine name in pc_nm.
                    DatabaseHelper.ExecuteNonQuery(
                        $@"INSERT INTO {_tableName} (code, aname, ename, {_typeColumn},
                                                    phone, mobile, email, contact_person, address, notes,
                                                    is_active, is_deleted, company_id, Iding, pc_nm)
                           VALUES ({code}, N'{aname}', N'{ename}', N'{type}',
                                   N'{phone}', N'{mobile}', N'{email}', N'{contact}', N'{addr}', N'{notes}',
                                   {active}, 0, {App.CompanyId}, {App.UserCode}, N'{Environment.MachineName}')");

                    if (_syncService != null)
                    {
                        // Unlike the update record, this one includes the new code.
                        var rec = new Dictionary<string, object?>
                        {
                            ["code"] = code, ["aname"] = txtAname.Text, ["ename"] = txtEname.Text,
                            [_typeColumn] = txtType.Text,
                            ["phone"] = txtPhone.Text, ["mobile"] = txtMobile.Text,
                            ["email"] = txtEmail.Text, ["contact_person"] = txtContact.Text,
                            ["address"] = txtAddress.Text, ["notes"] = txtNotes.Text,
                            ["is_active"] = active == 1, ["is_deleted"] = false
                        };
                        _syncService.TrackInsert(_tableName, code, rec);
                    }
                }

                // Reload comes first, then clear: the grid shows the saved values and the form
                // returns to insert mode.
                LoadData();
                ClearForm();
                Status(_language == 0 ? "تم الحفظ ✓" : "Saved ✓");
            }
            catch (Exception ex)
            {
                // An error in any step shows a message and skips the reload, so the form keeps its
                // values and _editingCode.
                msgs.Show(ex.Message);
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Only a loaded row can be deleted, and this needs edit permission on "employees"
            // rather than add permission.
            if (!_editingCode.HasValue) return;
            if (!Work_Hub.Services.PermissionGate.CanEdit("employees")) return;

            // Any answer other than Yes cancels without touching the database.
            if (MessageBox.Show(
                    _language == 0 ? "هل تريد الحذف؟" : "Delete?",
                    _language == 0 ? "تأكيد" : "Confirm",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            try
            {
                var code = _editingCode.Value;
                // The row stays in the table; is_deleted = 1 only makes LoadData skip it.
                DatabaseHelper.ExecuteNonQuery(
                    $@"UPDATE {_tableName} SET is_deleted = 1 WHERE code = {code} AND company_id={App.CompanyId}");

                if (_syncService != null)
                {
                    // Only the is_deleted flag goes to the sync service, as an anonymous object
                    // passed for both arguments.
                    var del = new { is_deleted = true };
                    _syncService.TrackUpdate(_tableName, code, del, del);
                }

                // The list is reloaded so the flagged row disappears, and the form is reset to
                // insert mode.
                LoadData();
                ClearForm();
                Status(_language == 0 ? "تم الحذف ✓" : "Deleted ✓");
            }
            catch (Exception ex)
            {
                msgs.Show(ex.Message);
            }
        }

        /// <summary>
        /// Each keystroke filters the rows already in _all again without querying the database.
        /// </summary>
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e)
            => ApplyFilter();

        /// <summary>
        /// Refresh queries the database again but leaves the form and _editingCode as they are.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
            => LoadData();

        private void BtnNew_Click(object sender, RoutedEventArgs e)
            => ClearForm();

        private void DgItems_SelectionChanged(
            object sender, SelectionChangedEventArgs e)
        {
            // Only an actual row is loaded; a null or other selection leaves the form as it is.
            if (dgItems.SelectedItem is InsCompanyRow s)
                LoadToForm(s);
        }

        // ─────────────────────────────────────────────
        // THEME + HELPERS
        // ─────────────────────────────────────────────

        public void ApplyTheme(bool isDarkMode) { _isDarkMode = isDarkMode; ThemeHelper.Apply(this, isDarkMode); try { dgItems?.Items.Refresh(); } catch { } }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window gets the language and the health flag, and errors while theming it
            // are ignored. It opens modally, owned by the host window.
            var help = new Work_Hub.Windows.InsuranceCompaniesHelpWindow(_language, _isHealth);
            try { help.ApplyTheme(_isDarkMode); } catch { }
            help.Owner = Window.GetWindow(this);
            help.ShowDialog();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the desktop shell only the current page is closed; any other host window is
            // closed, and with no window nothing happens.
            var win = Window.GetWindow(this);
            if (win is desktop desktop)
                desktop.CloseCurrentPage();
            else
                win?.Close();
        }

        /// <summary>
        /// All status messages, including load errors, end up in txtStatus.
        /// </summary>
        private void Status(string msg) => txtStatus.Text = msg;

        // ─────────────────────────────────────────────
        // ROW CLASS
        // ─────────────────────────────────────────────

        public class InsCompanyRow
        {
            /// <summary>
            /// Grid row for one company; every string defaults to empty and IsActive to true,
            /// matching the values LoadData produces for null columns.
            /// </summary>
            public int    Code          { get; set; }
            public string Aname         { get; set; } = "";
            public string Ename         { get; set; } = "";
            /// <summary>
            /// Falls back to the English name when the Arabic one is empty, for example "" and
            /// "Alpha" give "Alpha".
            /// </summary>
            public string DisplayName   => !string.IsNullOrEmpty(Aname) ? Aname : Ename;
            public string TypeText      { get; set; } = "";
            public string Phone         { get; set; } = "";
            public string Mobile        { get; set; } = "";
            public string Email         { get; set; } = "";
            public string Address       { get; set; } = "";
            public string ContactPerson { get; set; } = "";
            public string Notes         { get; set; } = "";
            public bool   IsActive      { get; set; } = true;
        }
    }
}
