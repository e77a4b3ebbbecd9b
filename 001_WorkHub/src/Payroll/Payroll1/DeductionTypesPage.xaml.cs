/*
 * A WPF page for managing the rows of the deduction_types table: listing and searching them,
 * adding, editing and deleting them, and printing them. The constructor checks payroll access,
 * then applies language and theme and calls LoadData. LoadData fills _allRows, refreshes the
 * counters, and calls ApplySearch, which binds the filtered subset to the grid. Selecting a grid
 * row copies it into the form and sets _editId and _editCode, and BtnSave_Click reads these to
 * choose between an UPDATE and an INSERT. Each successful save or delete ends with ClearForm
 * followed by LoadData, and is reported to the sync service when one was created.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Interfaces;
using Work_Hub.Tools;
using Work_Hub.Windows;
using Work_Hub.Helpers;
using Window = System.Windows.Window;
using ContentControl = System.Windows.Controls.ContentControl;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;
using ComboBox = System.Windows.Controls.ComboBox;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using CheckBox = System.Windows.Controls.CheckBox;
using UserControl = System.Windows.Controls.UserControl;
using DataGrid = System.Windows.Controls.DataGrid;
using Clipboard = System.Windows.Clipboard;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;

namespace Work_Hub.Payroll.Payroll1
{
    public partial class DeductionTypesPage : System.Windows.Controls.UserControl, IThemeable
    {
        /// <summary>
        /// _editId is 0 while the form is in add mode and holds the selected row's Id in edit mode;
        /// _editCode keeps the code as it was when the row was selected.
        /// </summary>
        private int _language, _editId; private string _editCode = "";
        private bool _isDarkMode;
        /// <summary>
        /// _allRows holds every row from the last load, and _filteredRows is the subset that the
        /// grid shows and that printing uses.
        /// </summary>
        private List<DeductionTypeRow> _allRows = new(), _filteredRows = new();
        /// <summary>
        /// This stays null when App.dbConns is empty or when construction throws, and each use
        /// checks for null first.
        /// </summary>
        private Work_Hub.Services.SyncService _syncService;

        public DeductionTypesPage()
        {
            InitializeComponent();
            // Language 0 selects the Arabic texts and right-to-left layout; any other value
            // selects English.
            _language = App.Language; _isDarkMode = App.IsDarkMode;

            // When access is refused the constructor stops here, so no Loaded handler, sync
            // service, texts, theme or data are set up.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "payroll", true))
            { return; }

            // Button permissions are applied on Loaded, once the named buttons exist in the loaded
            // tree, and again on every later load.
            Loaded += (s, e) =>

            {

                Work_Hub.Services.PermissionGate.ApplyToButtons(this, "payroll");

            };

            // Any error while creating the sync service is swallowed, which leaves syncing off for
            // this page.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // ApplyLanguage writes the "ready" status text, so LoadData has to run after it for
            // the row-count status to replace that text.
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
        }
        private void LoadData()
        {
            try
            {
                // Codes are sorted as integers, so "10" comes after "9" and not after "1"; a
                // failing query ends in the catch and shows its message in the status.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT Id, code, aname, ename, calc_method, default_value, 
                        max_value, is_mandatory, is_pre_tax, is_active
                    FROM deduction_types  ORDER BY cast(code as int)");
                // A new list replaces the previous load rather than adding to it.
                _allRows = new();
                foreach (DataRow r in dt.Rows)
                {
                    // A NULL flag column reads as false.
                    bool active = r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"]);
                    bool mandatory = r["is_mandatory"] != DBNull.Value && Convert.ToBoolean(r["is_mandatory"]);
                    string calcM = r["calc_method"]?.ToString() ?? "Fixed";
                    // NULL amounts become 0, and the display text and icons are computed once here
                    // for use by both the grid and the print arrays.
                    _allRows.Add(new DeductionTypeRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        code = r["code"]?.ToString() ?? "",
                        aname = r["aname"]?.ToString() ?? "",
                        ename = r["ename"]?.ToString() ?? "",
                        calc_method = calcM,
                        calc_display = GetCalcDisplay(calcM),
                        default_value = r["default_value"] != DBNull.Value ? Convert.ToDecimal(r["default_value"]) : 0,
                        max_value = r["max_value"] != DBNull.Value ? Convert.ToDecimal(r["max_value"]) : 0,
                        is_mandatory = mandatory,
                        mandatory_icon = mandatory ? "⚠\uFE0F" : "⬜",
                        is_pre_tax = r["is_pre_tax"] != DBNull.Value && Convert.ToBoolean(r["is_pre_tax"]),
                        is_active = active,
                        active_icon = active ? "✅" : "⬜"
                    });
                }
                // The counters cover all rows, the grid keeps the current search text, and the
                // status shows the total count.
                UpdateStats(); ApplySearch(); UpdateStatus(_language == 0 ? $"{_allRows.Count} نوع خصم" : $"{_allRows.Count} deduction types", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        /// <summary>
        /// In Arabic mode the three known methods map to Arabic labels, for example "Percentage"
        /// becomes "نسبة مئوية"; unknown methods, and every method in English mode, are returned
        /// unchanged.
        /// </summary>
        private string GetCalcDisplay(string method)
        {
            if (_language == 0) return method switch { "Fixed" => "مبلغ ثابت", "Percentage" => "نسبة مئوية", "Days" => "أيام عمل", _ => method };
            return method;
        }
        /// <summary>
        /// The next code is the largest numeric code plus one, so codes 1, 2 and 7 give 8. An empty
        /// table gives ISNULL(NULL, 0) + 1 = 1, and any query error also returns 1.
        /// </summary>
        private int GetNextCode()
        {
            try { return DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(CAST(code AS INT)), 0) + 1 FROM deduction_types"); }
            catch { return 1; }
        }
        /// <summary>
        /// Every counter is taken from _allRows, so the search box does not change them.
        /// </summary>
        private void UpdateStats()
        {
            txtStatTotal.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStatActive.Text = _allRows.Count(r => r.is_active).ToString();
            txtStatInactive.Text = _allRows.Count(r => !r.is_active).ToString();
            txtStatMandatory.Text = _allRows.Count(r => r.is_mandatory).ToString();
        }
        /// <summary>
        /// Names are matched case-insensitively against the trimmed, lowercased text, and the code
        /// is matched against that same lowercased text. For example, "Tax" becomes "tax" and
        /// matches the English name "Income tax". Empty text shows a copy of all rows.
        /// </summary>
        private void ApplySearch()
        {
            string s = txtSearch.Text?.Trim().ToLower() ?? "";
            _filteredRows = string.IsNullOrEmpty(s) ? _allRows.ToList()
                : _allRows.Where(r => (r.aname ?? "").ToLower().Contains(s) || (r.ename ?? "").ToLower().Contains(s) || (r.code ?? "").Contains(s)).ToList();
            // A plain List raises no change events, so the grid refreshes only because ItemsSource
            // is assigned again here.
            dgMain.ItemsSource = _filteredRows;
        }
        private void TxtSearch_Changed(object s, System.Windows.Controls.TextChangedEventArgs e) { ApplySearch(); }
        /// <summary>
        /// This copies the selected row into the form and switches the form to edit mode.
        /// </summary>
        private void DgMain_SelectionChanged(object s, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // This also returns when the selection is cleared, which ClearForm does on purpose.
            if (dgMain.SelectedItem is not DeductionTypeRow row) return;
            _editId = row.Id; _editCode = row.code;
            txtCode.Text = row.code;
            txtAName.Text = row.aname; txtEName.Text = row.ename;
            // An amount of 0 is shown as an empty box, which parses back to 0 on save.
            txtDefaultValue.Text = row.default_value > 0 ? row.default_value.ToString() : "";
            txtMaxValue.Text = row.max_value > 0 ? row.max_value.ToString() : "";
            chkMandatory.IsChecked = row.is_mandatory; chkPreTax.IsChecked = row.is_pre_tax; chkActive.IsChecked = row.is_active;
            // The calculation method is matched by the item's Tag. If no Tag matches, the combo
            // keeps whatever it showed before.
            foreach (ComboBoxItem item in cmbCalcMethod.Items) if (item.Tag?.ToString() == row.calc_method) { cmbCalcMethod.SelectedItem = item; break; }
            txtFormTitle.Text = _language == 0 ? "📉 تعديل نوع الخصم" : "📉 Edit Deduction Type";
            txtSaveBtn.Text = _language == 0 ? "تحديث" : "Update";
        }
        /// <summary>
        /// This returns the form to add mode. With _editId at 0, the next save inserts a new row.
        /// </summary>
        private void ClearForm()
        {
            _editId = 0; _editCode = "";
            txtCode.Text = ""; txtAName.Text = ""; txtEName.Text = "";
            txtDefaultValue.Text = ""; txtMaxValue.Text = "";
            // The first combo item becomes the default method, and new types start out active.
            cmbCalcMethod.SelectedIndex = 0; chkMandatory.IsChecked = false; chkPreTax.IsChecked = false; chkActive.IsChecked = true;
            dgMain.SelectedItem = null;
            txtFormTitle.Text = _language == 0 ? "📉 إضافة نوع خصم جديد" : "📉 Add New Deduction Type";
            txtSaveBtn.Text = _language == 0 ? "حفظ" : "Save";
        }
        private void BtnSave_Click(object s, System.Windows.RoutedEventArgs e)
        {
            // The permission checked depends on the mode: edit permission for an existing row, add
            // permission for a new one.
            if (_editId > 0 ? !Work_Hub.Services.PermissionGate.CanEdit("payroll") : !Work_Hub.Services.PermissionGate.CanAdd("payroll"))
            {
                Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission");
                return;
            }
            try
        {
            // Single quotes are doubled because the names are written into the SQL text inside
            // N'...' literals. At least one of the two names must be filled in.
            string aName = txtAName.Text?.Trim().Replace("'", "''") ?? "", eName = txtEName.Text?.Trim().Replace("'", "''") ?? "";
            if (string.IsNullOrEmpty(aName) && string.IsNullOrEmpty(eName)) { UpdateStatus(_language == 0 ? "أدخل الاسم" : "Enter name", false); return; }
            // In edit mode the code comes from the text box. In add mode the text box is ignored
            // and the next numeric code is used.
            string code = _editId > 0 ? txtCode.Text : GetNextCode().ToString();
            // The Tag of the selected item is the stored method value, and "Fixed" is used when
            // nothing is selected.
            string cm = (cmbCalcMethod.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Fixed";
            // Empty or unparsable text leaves 0. Values are parsed in the current culture but
            // written with the invariant culture, so 12,5 typed under a comma culture reaches the
            // SQL as 12.5.
            decimal.TryParse(txtDefaultValue.Text, out decimal dv); decimal.TryParse(txtMaxValue.Text, out decimal mv);
            bool mand = chkMandatory.IsChecked == true, pt = chkPreTax.IsChecked == true, act = chkActive.IsChecked == true;
            
            if (_editId > 0)
            {
                // The row is matched by _editCode, the code it had when it was selected, so a code
                // typed into txtCode is written as the new code for that row.
                DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE deduction_types SET code=N'{code?.Replace("'", "''")}', aname=N'{aName}', ename=N'{eName}',
                            calc_method=N'{cm.Replace("'", "''")}', default_value={dv.ToString(System.Globalization.CultureInfo.InvariantCulture)}, max_value={mv.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                            is_mandatory={(mand ? 1 : 0)}, is_pre_tax={(pt ? 1 : 0)}, is_active={(act ? 1 : 0)},
                            modified_by={App.UserCode}, modified_date=GETDATE(),
                            Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}' WHERE code='{_editCode?.Replace("'", "''")}'");
                if (_syncService != null)
                {
                    // The same anonymous object is passed as both data arguments of TrackUpdate.
                    dynamic syncData = BuildSyncData(code, aName, eName, cm, dv, mv, mand, pt, act);
                    _syncService.TrackUpdate("deduction_types", _editId, syncData, syncData);
                }
            }
            else
            {
                // The code is inserted without quotes because in add mode it is always the integer
                // from GetNextCode.
                DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO deduction_types(code, aname, ename, calc_method, default_value, max_value,
                            is_mandatory, is_pre_tax, is_active, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES({code}, N'{aName}', N'{eName}', N'{cm.Replace("'", "''")}', {dv.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {mv.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                            {(mand ? 1 : 0)}, {(pt ? 1 : 0)}, {(act ? 1 : 0)}, {App.CompanyId},
                            {App.UserCode}, GETDATE(), {App.UserCode}, N'{Environment.MachineName}')");
                if (_syncService != null)
                {
                    // The highest Id in the table after the insert is the id recorded for the sync
                    // entry.
                    int nid = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM deduction_types");
                    dynamic syncData = BuildSyncData(code, aName, eName, cm, dv, mv, mand, pt, act);
                    _syncService.TrackInsert("deduction_types", nid, syncData);
                }
            }
            // The form is reset and the list reloaded only after the database write succeeds. On
            // an exception the form keeps its input and the status shows the error.
            ClearForm(); LoadData(); UpdateStatus(_language == 0 ? "تم الحفظ ✅" : "Saved ✅", true);
        }
        catch (Exception ex) { UpdateStatus(ex.Message, false); }
    }
        /// <summary>
        /// Builds an anonymous object whose property names follow the table's columns, used by both
        /// the insert and the update tracking.
        /// </summary>
        private object BuildSyncData(string code, string an, string en, string cm, decimal dv, decimal mv, bool mand, bool pt, bool act) =>
            new { code, aname = an, ename = en, calc_method = cm, default_value = dv, max_value = mv, is_mandatory = mand, is_pre_tax = pt, is_active = act };
        /// <summary>
        /// Deletes the selected row by its code. DeleteGuard is asked before the confirmation box,
        /// and the box names the row in the current language.
        /// </summary>
        private void BtnDelete_Click(object s, System.Windows.RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is not DeductionTypeRow row) return;
            if (!Work_Hub.Helpers.DeleteGuard.CanDelete("deduction_types", row.code, null)) return;
            if (MessageBox.Show(_language == 0 ? $"حذف '{row.aname}'؟" : $"Delete '{row.ename}'?", "", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                try
                {
                    DatabaseHelper.ExecuteNonQuery($"DELETE FROM deduction_types WHERE code='{row.code?.Replace("'", "''")}'");
                    // Only the code is recorded alongside the row Id.
                    _syncService?.TrackDelete("deduction_types", row.Id, new { code = row.code });
                    ClearForm(); LoadData(); UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }
        
        /// <summary>
        /// Report settings live in static App fields. This method resets them, fills seven columns
        /// from the filtered rows, and then opens a modal preview.
        /// </summary>
        private void BtnPrint_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
        {
            // With nothing filtered into the grid, no preview opens.
            if (_filteredRows.Count == 0) {
               UpdateStatus(_language==0?"لا توجد بيانات":"No data",false);return;}
            
            App.doc_orin = "1";

            App.rep_hed1 = txtPageTitle.Text ;
            App.rep_sub_hed1 = "" ;
            App.rep_sub_hed2 = "";
            App.rep_sub_hed3 = "";
            App.rep_sub_hed4 = "";
            

            // These loops reset the shared App report arrays to fixed starting values before this
            // report's columns are filled.
            for (int i=1; i<=9; i++) { App.rep_cols_w[i] = 0; }
            for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
            for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
            for (int i = 1; i <= 6; i++) { App.rep_cols_h[i] = 0; }

            // Columns 1 to 7 are filled below, and the loop further down sets columns 8 through 26
            // to width 0 with rep_cols_h set to -10.
            int first_line = 8;
                               

            // Headers are taken from the grid columns, so the report uses the labels set by
            // ApplyLanguage.
            App.rep_cols[1] = colCode.Header?.ToString() ?? "";
            App.rep_cols[2] = colAName.Header?.ToString() ?? "";
            App.rep_cols[3] = colEName.Header?.ToString() ?? "";
            App.rep_cols[4] = colCalcMethod.Header?.ToString() ?? "";
            App.rep_cols[5] = colDefaultVal.Header?.ToString() ?? "";
            App.rep_cols[6] = colMandatory.Header?.ToString() ?? "";
            App.rep_cols[7] = colActive.Header?.ToString() ?? "";

            // These are the widths for the seven printed columns, with the two name columns given
            // the largest values.
            App.rep_cols_w[1] = 2;
            App.rep_cols_w[2] = 5;
            App.rep_cols_w[3] = 5;
            App.rep_cols_w[4] = 3;
            App.rep_cols_w[5] = 2.5;
            App.rep_cols_w[6] = 1.25;
            App.rep_cols_w[7] = 1.25;
            

            
            for (int i = first_line; i <= 20+6; i++)
            {
                App.rep_cols_h[i] = -10 ;
                App.rep_cols_w[i] = 0;
            }


            // Every array is sized one past the row count, so its last slot stays empty. All data,
            // signature and last arrays are replaced, even though only data1 to data7 are filled
            // here.
            int original_lines = _filteredRows.Count+1;
                App.data1 = new string[original_lines];
                App.data2 = new string[original_lines];
                App.data3 = new string[original_lines];
                App.data4 = new string[original_lines];
                App.data5 = new string[original_lines];
                App.data6 = new string[original_lines];
                App.data7 = new string[original_lines];
                App.data8 = new string[original_lines];
                App.data9 = new string[original_lines];
                App.data10 = new string[original_lines];
                App.data11 = new string[original_lines];
                App.data12 = new string[original_lines];
                App.data13 = new string[original_lines];
                App.data14 = new string[original_lines];
                App.data15 = new string[original_lines];
                App.data16 = new string[original_lines];
                App.data17 = new string[original_lines];
                App.data18 = new string[original_lines];
                App.data19 = new string[original_lines];
                App.data20 = new string[original_lines];
                App.data21 = new string[original_lines];
                App.data22 = new string[original_lines];
                App.data23 = new string[original_lines];
                App.data24 = new string[original_lines];
                App.data25 = new string[original_lines];
                App.data26 = new string[original_lines];
                App.datasignature1 = new string[original_lines];
                App.datasignature2 = new string[original_lines];
                App.datasignature3 = new string[original_lines];
                App.datasignature4 = new string[original_lines];
                App.datasignature5 = new string[original_lines];
                App.datasignature6 = new string[original_lines];
                App.datasignature7 = new string[original_lines];
                App.datasignature8 = new string[original_lines];
                App.datasignature9 = new string[original_lines];
                App.datasignature10 = new string[original_lines];
                App.datasignature11 = new string[original_lines];
                App.datasignature12 = new string[original_lines];
                App.datasignature13 = new string[original_lines];
                App.datasignature14 = new string[original_lines];
                App.datalast1 = new string[original_lines];
                App.datalast2 = new string[original_lines];
                App.datalast3 = new string[original_lines];
                App.datalast4 = new string[original_lines];
                App.datalast5 = new string[original_lines];
                App.datalast6 = new string[original_lines];
                App.datalast7 = new string[original_lines];
                App.datalast8 = new string[original_lines];
                App.datalast9 = new string[original_lines];
                App.datalast10 = new string[original_lines];
                App.datalast11 = new string[original_lines];
                App.datalast12 = new string[original_lines];
                App.datalast13 = new string[original_lines];
                App.datalast14 = new string[original_lines];
                App.data_back_color = new System.Drawing.Color[original_lines];
                App.data_Fore_color = new System.Drawing.Color[original_lines];
                
                

                // k follows the order of _filteredRows, so the report rows match the grid's filter
                // and sort.
                int k = 0;
                foreach (var row in _filteredRows)
                {
                    App.data1[k] = row.code;
                    App.data2[k] = row.aname;
                    App.data3[k] = row.ename;
                    App.data4[k] = row.calc_display;
                    // N2 uses the current culture, so 1500 prints as "1,500.00" under en-US.
                    App.data5[k] = row.default_value.ToString("N2");
                    App.data6[k] = row.mandatory_icon;
                    App.data7[k] = row.active_icon;
                    k++;
                }
                
                

                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks until the preview closes, so the status below is set
                // afterwards.
                var _pp = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                _pp.ApplyTheme(_isDarkMode);
                _pp.ShowDialog();
                UpdateStatus(_language==0?"تم فتح معاينة الطباعة":"Print preview opened",true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        private void BtnClear_Click(object s, System.Windows.RoutedEventArgs e) { ClearForm(); }
        private void BtnRefresh_Click(object s, System.Windows.RoutedEventArgs e) { ClearForm(); LoadData(); }
        /// <summary>
        /// The help window takes the current language and theme, is owned by this page's window,
        /// and opens modally.
        /// </summary>
        private void BtnHelp_Click(object s, System.Windows.RoutedEventArgs e) { var h = new DeductionTypesHelpWindow(_language); h.ApplyTheme(_isDarkMode); h.Owner = System.Windows.Window.GetWindow(this); h.ShowDialog(); }
        /// <summary>
        /// Minimize only collapses the page, and its state is kept.
        /// </summary>
        private void BtnMinimize_Click(object s, System.Windows.RoutedEventArgs e) { this.Visibility = System.Windows.Visibility.Collapsed; }
        /// <summary>
        /// Inside a desktop window the page asks that window to close it; otherwise it detaches
        /// itself from a ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, System.Windows.RoutedEventArgs e) { if (System.Windows.Window.GetWindow(this) is desktop dp) dp.CloseCurrentPage(); else if (this.Parent is System.Windows.Controls.ContentControl cc) cc.Content = null; }
        /// <summary>
        /// Toast errors are swallowed so the status text and indicator still update, green for
        /// success and red for failure.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444")); }
        /// <summary>
        /// This allows digits and a single decimal separator, either "." or "٫", and blocks a
        /// second separator of either kind. char.IsDigit also accepts Unicode digits such as
        /// Arabic-Indic ones, and only the first character of the input is checked.
        /// </summary>
        private void DecimalOnly_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e) { if (sender is TextBox t) { if (e.Text == "." || e.Text == "٫") { e.Handled = t.Text.Contains('.') || t.Text.Contains('٫'); return; } e.Handled = !char.IsDigit(e.Text[0]); } }
        /// <summary>
        /// A paste is kept only when it is text that parses as a decimal in the current culture.
        /// Non-text pastes are always cancelled.
        /// </summary>
        private void NumericPasting(object sender, DataObjectPastingEventArgs e) { if (e.DataObject.GetDataPresent(typeof(string))) { if (!decimal.TryParse((string)e.DataObject.GetData(typeof(string)), out _)) e.CancelCommand(); } else e.CancelCommand(); }

        /// <summary>
        /// Sets the grid background and replaces the brushes stored under these keys in the page's
        /// own Resources.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0"); Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = System.Windows.Media.Brushes.White;
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B"); Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }
        /// <summary>
        /// Converts a hex string such as "#0F172A" into a new solid brush.
        /// </summary>
        private SolidColorBrush TB(string hex) => new((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        /// <summary>
        /// Runs once from the constructor. It sets the flow direction and every fixed text, and the
        /// column headers it sets are reused as the print headers.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
                txtPageTitle.Text = "أنواع الخصومات"; txtPageSubtitle.Text = "إدارة أنواع الخصومات والاستقطاعات"; lblGridTitle.Text = "قائمة الخصومات";
                lblStatTotal.Text = "الإجمالي"; lblStatActive.Text = "نشط"; lblStatInactive.Text = "غير نشط"; lblStatMandatory.Text = "إلزامي";
                txtFormTitle.Text = "📉 إضافة نوع خصم جديد";
                lblAName.Text = "الاسم بالعربي"; lblEName.Text = "الاسم بالإنجليزي"; lblCalcMethod.Text = "طريقة الحساب";
                calcFixed.Content = "مبلغ ثابت"; calcPercent.Content = "نسبة من الأساسي"; calcDays.Content = "أيام عمل";
                lblDefaultValue.Text = "القيمة الافتراضية"; lblMaxValue.Text = "الحد الأقصى";
                lblMandatory.Text = "إلزامي"; lblPreTax.Text = "قبل الضريبة"; lblActive.Text = "نشط";
                txtSaveBtn.Text = "حفظ"; txtClearBtn.Text = "جديد";
                txtSearch.ToolTip = "بحث";
                colCode.Header = "الكود"; colAName.Header = "عربي"; colEName.Header = "إنجليزي"; colCalcMethod.Header = "الحساب"; colDefaultVal.Header = "القيمة"; colMandatory.Header = "إلزامي"; colActive.Header = "نشط";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = System.Windows.FlowDirection.LeftToRight;
                txtPageTitle.Text = "Deduction Types"; txtPageSubtitle.Text = "Manage deduction and withholding types"; lblGridTitle.Text = "Deductions List";
                lblStatTotal.Text = "Total"; lblStatActive.Text = "Active"; lblStatInactive.Text = "Inactive"; lblStatMandatory.Text = "Mandatory";
                txtFormTitle.Text = "📉 Add New Deduction Type";
                lblAName.Text = "Arabic Name"; lblEName.Text = "English Name"; lblCalcMethod.Text = "Calculation Method";
                calcFixed.Content = "Fixed Amount"; calcPercent.Content = "% of Basic"; calcDays.Content = "Work Days";
                lblDefaultValue.Text = "Default Value"; lblMaxValue.Text = "Maximum Value";
                lblMandatory.Text = "Mandatory"; lblPreTax.Text = "Pre-Tax"; lblActive.Text = "Active";
                txtSaveBtn.Text = "Save"; txtClearBtn.Text = "New";
                txtSearch.ToolTip = "Search";
                colCode.Header = "Code"; colAName.Header = "Arabic"; colEName.Header = "English"; colCalcMethod.Header = "Calc"; colDefaultVal.Header = "Value"; colMandatory.Header = "Mandatory"; colActive.Header = "Active";
                txtStatus.Text = "Ready";
            }
        }
    }
}
