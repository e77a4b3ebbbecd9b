/*
 * Manages salary structure records (a code, Arabic and English names, five component percentages,
 * a description and an active flag) on one page that holds a searchable grid beside an add/edit
 * form. LoadData reads every salary_structure row into _allRows, then UpdateStats and ApplySearch
 * refresh the counters and the filtered grid. Selecting a grid row copies it into the form and
 * switches the form to edit mode through _editId and _editCode. Saving and deleting write SQL
 * through DatabaseHelper, report the change to an optional SyncService, and then clear the form
 * and reload. Printing hands the filtered rows to a preview window through static App report
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Helpers;
using Work_Hub.Tools;
using Work_Hub.Windows;


namespace Work_Hub.Payroll.Payroll1
{
    public partial class SalaryStructurePage : UserControl, IThemeable
    {
        /// <summary>
        /// _language is 0 for Arabic and anything else for English. _editId is 0 while the form is
        /// in add mode and holds the selected row's Id in edit mode.
        /// </summary>
        int _language, _editId;
        /// <summary>
        /// Code of the row loaded into the form. The UPDATE finds its row by this value, so editing
        /// the code box changes the stored code instead of retargeting the update.
        /// </summary>
        string _editCode = "";
        /// <summary>
        /// _allRows holds everything loaded from the table; _filteredRows is the subset the grid
        /// shows and the print action reads.
        /// </summary>
        List<SalaryStructureRow> _allRows = new(), _filteredRows = new();
        bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or construction throws, and every sync
        /// call checks for null first.
        /// </summary>
        private SyncService _syncService;

        /// <summary>
        /// Reads language and theme from App, then stops early if payroll access is denied, leaving
        /// the page without data. Otherwise it sets up sync, labels, colours and the first load, in
        /// that order.
        /// </summary>
        public SalaryStructurePage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            if (!PermissionGate.RequireAccess(this, "payroll", true)) return;
            // Button permissions are applied on Loaded, after the page's buttons exist in the
            // loaded tree.
            this.Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "payroll");
            // Any failure here is swallowed, so the page still works without change tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
        }

        /// <summary>
        /// Rebuilds _allRows from scratch on each call, then refreshes stats and the grid.
        /// ApplySearch reuses the current search text, so an active filter survives a reload.
        /// </summary>
        void LoadData()
        {
            try
            {
                // Codes are cast to int for ordering so they sort numerically: "10" follows "9"
                // instead of "1".
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT Id, code, aname, ename, basic_percent, housing_percent, 
                        transport_percent, food_percent, other_percent, description, is_active
                    FROM salary_structure 
                     
                    ORDER BY cast(code as int)");

                _allRows = new List<SalaryStructureRow>();
                foreach (DataRow r in dt.Rows)
                {
                    // A NULL is_active counts as inactive.
                    bool active = r["is_active"] != DBNull.Value && Convert.ToBoolean(r["is_active"]);
                    // NULL percentages become 0 and NULL text becomes an empty string, so later
                    // code never sees DBNull.
                    _allRows.Add(new SalaryStructureRow
                    {
                        Id = Convert.ToInt32(r["Id"]),
                        code = r["code"]?.ToString() ?? "",
                        aname = r["aname"]?.ToString() ?? "",
                        ename = r["ename"]?.ToString() ?? "",
                        basic_pct = r["basic_percent"] != DBNull.Value ? Convert.ToDecimal(r["basic_percent"]) : 0,
                        housing_pct = r["housing_percent"] != DBNull.Value ? Convert.ToDecimal(r["housing_percent"]) : 0,
                        transport_pct = r["transport_percent"] != DBNull.Value ? Convert.ToDecimal(r["transport_percent"]) : 0,
                        food_pct = r["food_percent"] != DBNull.Value ? Convert.ToDecimal(r["food_percent"]) : 0,
                        other_pct = r["other_percent"] != DBNull.Value ? Convert.ToDecimal(r["other_percent"]) : 0,
                        description = r["description"]?.ToString() ?? "",
                        is_active = active,
                        active_icon = active ? "✅" : "⬜"
                    });
                }

                UpdateStats();
                ApplySearch();
                // The status line reports the total row count, not the filtered count.
                UpdateStatus(_language == 0 ? $"{_allRows.Count} هيكل" : $"{_allRows.Count} structures", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Returns one more than the highest numeric code, so codes 1, 2 and 5 give 6. ISNULL turns
        /// an empty table into 0 + 1 = 1, and any query error also yields 1.
        /// </summary>
        int GetNextCode()
        {
            try
            {
                return DatabaseHelper.ExecuteScalar<int>("SELECT ISNULL(MAX(CAST(code AS INT)), 0) + 1 FROM salary_structure");
            }
            catch { return 1; }
        }

        /// <summary>
        /// Total, active and inactive counts always come from _allRows, so the search filter does
        /// not change them.
        /// </summary>
        void UpdateStats()
        {
            txtStatTotal.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtStatActive.Text = _allRows.Count(r => r.is_active).ToString();
            txtStatInactive.Text = _allRows.Count(r => !r.is_active).ToString();
        }

        /// <summary>
        /// Matching ignores case and surrounding spaces and looks for a substring, so typing "3"
        /// matches code "13". An empty search shows a copy of every row.
        /// </summary>
        void ApplySearch()
        {
            var t = txtSearch.Text?.Trim().ToLower() ?? "";
            _filteredRows = string.IsNullOrEmpty(t) ? _allRows.ToList() :
                _allRows.Where(r => (r.aname ?? "").ToLower().Contains(t) || (r.ename ?? "").ToLower().Contains(t) ||
                    (r.code ?? "").Contains(t)).ToList();
            dgMain.ItemsSource = _filteredRows;
        }

        void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplySearch();

        /// <summary>
        /// Copies the selected row into the form and puts it in edit mode. Selection events with no
        /// row selected, such as the one raised by ClearForm, change nothing.
        /// </summary>
        void DgMain_SelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (dgMain.SelectedItem is SalaryStructureRow r)
            {
                _editId = r.Id;
                _editCode = r.code;
                txtCode.Text = r.code;
                txtAName.Text = r.aname;
                txtEName.Text = r.ename;
                // A zero percentage shows as an empty box. Saving turns an empty box back into 0,
                // so the round trip keeps the value.
                txtBasicPct.Text = r.basic_pct > 0 ? r.basic_pct.ToString() : "";
                txtHousingPct.Text = r.housing_pct > 0 ? r.housing_pct.ToString() : "";
                txtTransportPct.Text = r.transport_pct > 0 ? r.transport_pct.ToString() : "";
                txtFoodPct.Text = r.food_pct > 0 ? r.food_pct.ToString() : "";
                txtOtherPct.Text = r.other_pct > 0 ? r.other_pct.ToString() : "";
                txtDescription.Text = r.description;
                chkActive.IsChecked = r.is_active;
                txtFormTitle.Text = _language == 0 ? "🏗️ تعديل الهيكل" : "🏗️ Edit Structure";
                txtSaveBtn.Text = _language == 0 ? "تحديث" : "Update";
            }
        }

        /// <summary>
        /// Returns the form to add mode: _editId 0, empty fields, active ticked, and no grid
        /// selection.
        /// </summary>
        void ClearForm()
        {
            _editId = 0;
            _editCode = "";
            txtCode.Text = "";
            txtAName.Text = "";
            txtEName.Text = "";
            txtBasicPct.Text = "";
            txtHousingPct.Text = "";
            txtTransportPct.Text = "";
            txtFoodPct.Text = "";
            txtOtherPct.Text = "";
            txtDescription.Text = "";
            chkActive.IsChecked = true;
            dgMain.SelectedItem = null;
            txtFormTitle.Text = _language == 0 ? "🏗️ إضافة هيكل جديد" : "🏗️ Add New Structure";
            txtSaveBtn.Text = _language == 0 ? "حفظ" : "Save";
        }

        /// <summary>
        /// The permission checked depends on the mode: edit rights when a row is loaded, add rights
        /// otherwise.
        /// </summary>
        void BtnSave_Click(object s, RoutedEventArgs e)
        {
            if (_editId > 0 ? !PermissionGate.CanEdit("payroll") : !PermissionGate.CanAdd("payroll"))
            { Work_Hub.Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                // Single quotes are doubled because the names are pasted into SQL string literals
                // below.
                var an = txtAName.Text?.Trim().Replace("'", "''") ?? "";
                var en = txtEName.Text?.Trim().Replace("'", "''") ?? "";
                // A record needs at least one of the two names; either one alone is accepted.
                if (string.IsNullOrEmpty(an) && string.IsNullOrEmpty(en))
                { UpdateStatus(_language == 0 ? "أدخل الاسم" : "Enter name", false); return; }

                // Edits keep the code typed in the form. New records always get GetNextCode and
                // ignore the code box.
                var code = _editId > 0 ? txtCode.Text : GetNextCode().ToString();

                // Text that does not parse leaves the value at 0, so an empty or invalid box saves
                // as 0. Parsing uses the current culture.
                decimal.TryParse(txtBasicPct.Text, out decimal bp);
                decimal.TryParse(txtHousingPct.Text, out decimal hp);
                decimal.TryParse(txtTransportPct.Text, out decimal tp);
                decimal.TryParse(txtFoodPct.Text, out decimal fp);
                decimal.TryParse(txtOtherPct.Text, out decimal op);

                var desc = txtDescription.Text?.Trim().Replace("'", "''") ?? "";
                var active = chkActive.IsChecked ?? false;

                if (_editId > 0)
                {
                    // Numbers are written with InvariantCulture so the SQL always uses '.' as the
                    // decimal point (12.5, never 12,5) whatever the UI culture is. The WHERE uses
                    // _editCode, the code loaded from the grid.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE salary_structure SET
                            code=N'{(code ?? "").Replace("'", "''")}', aname=N'{an}', ename=N'{en}',
                            basic_percent={bp.ToString(System.Globalization.CultureInfo.InvariantCulture)}, housing_percent={hp.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                            transport_percent={tp.ToString(System.Globalization.CultureInfo.InvariantCulture)}, food_percent={fp.ToString(System.Globalization.CultureInfo.InvariantCulture)}, other_percent={op.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                            description=N'{desc}', is_active={(active ? 1 : 0)},
                            modified_by={App.UserCode}, modified_date=GETDATE(),
                            Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE code='{(_editCode ?? "").Replace("'", "''")}'");
                    if (_syncService != null)
                    {
                        var syncData = BuildSyncData(code, an, en, bp, hp, tp, fp, op, desc, active);
                        // The same object is passed as both argument values.
                        _syncService.TrackUpdate("salary_structure", _editId, syncData, syncData);
                    }
                }
                else
                {
                    // The code is inserted unquoted because it always comes from GetNextCode as an
                    // integer.
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO salary_structure(
                            code, aname, ename, basic_percent, housing_percent,
                            transport_percent, food_percent, other_percent, description,
                            is_active, company_id, created_by, created_date, Iding, pc_nm)
                        VALUES(
                            {code}, N'{an}', N'{en}', {bp.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {hp.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                            {tp.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {fp.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {op.ToString(System.Globalization.CultureInfo.InvariantCulture)}, N'{desc}',
                            {(active ? 1 : 0)}, {App.CompanyId}, {App.UserCode}, GETDATE(),
                            {App.UserCode}, N'{Environment.MachineName}')");
                    if (_syncService != null)
                    {
                        // The new row's Id is read back as the table's highest Id, and it is read
                        // only when there is a sync service to inform.
                        var newId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM salary_structure");
                        var syncData = BuildSyncData(code, an, en, bp, hp, tp, fp, op, desc, active);
                        _syncService.TrackInsert("salary_structure", newId, syncData);
                    }
                }

                // Clearing before the reload leaves the form in add mode with no selection once
                // the grid is refilled.
                ClearForm();
                LoadData();
                UpdateStatus(_language == 0 ? "تم الحفظ ✅" : "Saved ✅", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>بناء كائن بالخصائص الأساسية لعمليات المزامنة</summary>
        private dynamic BuildSyncData(string code, string an, string en, decimal bp, decimal hp,
                                      decimal tp, decimal fp, decimal op, string desc, bool act)
        {
            // Property names match the table's column names. The text values are the ones built
            // for the SQL, with their quotes already doubled.
            return new
            {
                code,
                aname = an,
                ename = en,
                basic_percent = bp,
                housing_percent = hp,
                transport_percent = tp,
                food_percent = fp,
                other_percent = op,
                description = desc,
                is_active = act
            };
        }

        /// <summary>
        /// Deletes the selected row by its code. DeleteGuard runs before the confirmation box, and
        /// the box names the row in the current language.
        /// </summary>
        void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            if (dgMain.SelectedItem is not SalaryStructureRow r) return;
            if (!Work_Hub.Helpers.DeleteGuard.CanDelete("salary_structure", r.code, null)) return;
            if (MessageBox.Show(_language == 0 ? "حذف '" + r.aname + "'؟" : "Delete '" + r.ename + "'?",
                "", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                try
                {
                    DatabaseHelper.ExecuteNonQuery("DELETE FROM salary_structure WHERE code='" + (r.code ?? "").Replace("'", "''") + "'");
                    // Only the Id and the code are sent for a delete.
                    _syncService?.TrackDelete("salary_structure", r.Id, new { code = r.code });
                    ClearForm(); LoadData();
                    UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
                }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }

        /// <summary>
        /// Copies the filtered rows, so an active search narrows the report, into App's static
        /// report fields, then opens the preview window modally.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_filteredRows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
    
                // Every shared report setting is reset or overwritten here, because App's report
                // fields may still hold values from an earlier report.
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = ""; App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                // Report columns 1 to 7 are filled below. The loop after the widths clears every
                // slot from actualCols to 26.
                int actualCols = 8;
                // Headers are read from the grid columns, so the report uses the language set by
                // ApplyLanguage.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colAName.Header?.ToString() ?? "";
                App.rep_cols[3] = colEName.Header?.ToString() ?? "";
                App.rep_cols[4] = colBasic.Header?.ToString() ?? "";
                App.rep_cols[5] = colHousing.Header?.ToString() ?? "";
                App.rep_cols[6] = colTransport.Header?.ToString() ?? "";
                App.rep_cols[7] = colActive.Header?.ToString() ?? "";

                App.rep_cols_w[1] = 1.5; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 5;
                App.rep_cols_w[4] = 2.25; App.rep_cols_w[5] = 2.25; App.rep_cols_w[6] = 2.5; App.rep_cols_w[7] = 1.5;

                // Columns 8 to 26 get width 0 and the value -10 in rep_cols_h.
                for (int i = actualCols; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Each array has one slot more than there are rows. All the data, signature and
                // last-row arrays are allocated, but only data1 to data7 receive values.
                int r = _filteredRows.Count + 1;
                App.data1 = new string[r]; App.data2 = new string[r]; App.data3 = new string[r];
                App.data4 = new string[r]; App.data5 = new string[r]; App.data6 = new string[r];
                App.data7 = new string[r]; App.data8 = new string[r]; App.data9 = new string[r];
                App.data10 = new string[r]; App.data11 = new string[r]; App.data12 = new string[r];
                App.data13 = new string[r]; App.data14 = new string[r]; App.data15 = new string[r];
                App.data16 = new string[r]; App.data17 = new string[r]; App.data18 = new string[r];
                App.data19 = new string[r]; App.data20 = new string[r]; App.data21 = new string[r];
                App.data22 = new string[r]; App.data23 = new string[r]; App.data24 = new string[r];
                App.data25 = new string[r]; App.data26 = new string[r];
                App.datasignature1 = new string[r]; App.datasignature2 = new string[r]; App.datasignature3 = new string[r];
                App.datasignature4 = new string[r]; App.datasignature5 = new string[r]; App.datasignature6 = new string[r];
                App.datasignature7 = new string[r]; App.datasignature8 = new string[r]; App.datasignature9 = new string[r];
                App.datasignature10 = new string[r]; App.datasignature11 = new string[r]; App.datasignature12 = new string[r];
                App.datasignature13 = new string[r]; App.datasignature14 = new string[r];
                App.datalast1 = new string[r]; App.datalast2 = new string[r]; App.datalast3 = new string[r];
                App.datalast4 = new string[r]; App.datalast5 = new string[r]; App.datalast6 = new string[r];
                App.datalast7 = new string[r]; App.datalast8 = new string[r]; App.datalast9 = new string[r];
                App.datalast10 = new string[r]; App.datalast11 = new string[r]; App.datalast12 = new string[r];
                App.datalast13 = new string[r]; App.datalast14 = new string[r];
                App.data_back_color = new System.Drawing.Color[r];
                App.data_Fore_color = new System.Drawing.Color[r];

                for (int j = 0; j < _filteredRows.Count; j++)
                {
                    var h = _filteredRows[j];
                    App.data1[j] = h.code;
                    App.data2[j] = h.aname;
                    App.data3[j] = h.ename;
                    // Percentages print with two decimals and group separators, so 12.5 becomes
                    // "12.50".
                    App.data4[j] = h.basic_pct.ToString("N2");
                    App.data5[j] = h.housing_pct.ToString("N2");
                    App.data6[j] = h.transport_pct.ToString("N2");
                    App.data7[j] = h.active_icon;
                }

                App.ReportName = txtPageTitle.Text;

                // ShowDialog blocks until the preview closes, so the status line updates only
                // afterwards.
                var previewDialog = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                previewDialog.ApplyTheme(_isDarkMode);
                previewDialog.ShowDialog();

                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        void BtnClear_Click(object s, RoutedEventArgs e) => ClearForm();
        void BtnRefresh_Click(object s, RoutedEventArgs e) { ClearForm(); LoadData(); }

        void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var w = new SalaryStructureHelpWindow(_language); w.ApplyTheme(_isDarkMode);
            w.Owner = Window.GetWindow(this); w.ShowDialog();
        }
        /// <summary>
        /// Collapses the page without unloading it, so its state and data stay in place.
        /// </summary>
        void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Closes through the hosting desktop window when there is one; otherwise it empties the
        /// ContentControl that holds the page.
        /// </summary>
        void BtnClose_Click(object s, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Raises a toast, ignoring any error from it, then sets the status text and turns the
        /// indicator green for success or red for failure.
        /// </summary>
        void UpdateStatus(string msg, bool ok)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Lets through digits and a single decimal separator, either '.' or the Arabic '٫'. A
        /// second separator of either kind is rejected.
        /// </summary>
        private void DecimalOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox tb)
            {
                if (e.Text == "." || e.Text == "٫")
                {
                    // Handled = true blocks the typed character.
                    e.Handled = tb.Text.Contains('.') || tb.Text.Contains('٫');
                    return;
                }
                e.Handled = !char.IsDigit(e.Text[0]);
            }
        }

        /// <summary>
        /// A paste goes ahead only if it is plain text that parses as a decimal in the current
        /// culture; anything else is cancelled.
        /// </summary>
        private void NumericPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var text = (string)e.DataObject.GetData(typeof(string));
                if (!decimal.TryParse(text, out _)) e.CancelCommand();
            }
            else e.CancelCommand();
        }

        /// <summary>
        /// Stores the theme flag for the dialogs this page opens, then replaces the grid background
        /// and the page resource brushes stored under these keys with dark or light colours.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = TB("#0F172A");
                Resources["PageBackgroundBrush"] = TB("#0F172A"); Resources["CardBackgroundBrush"] = TB("#1E293B");
                Resources["LabelForegroundBrush"] = TB("#94A3B8"); Resources["ValueForegroundBrush"] = TB("#E2E8F0");
                Resources["BorderBrush"] = TB("#334155");
            }
            else
            {
                mainGrid.Background = TB("#F1F5F9");
                Resources["PageBackgroundBrush"] = TB("#F1F5F9"); Resources["CardBackgroundBrush"] = Brushes.White;
                Resources["LabelForegroundBrush"] = TB("#64748B"); Resources["ValueForegroundBrush"] = TB("#1E293B");
                Resources["BorderBrush"] = TB("#E2E8F0");
            }
        }

        /// <summary>
        /// Builds a new brush from a "#RRGGBB" string on each call.
        /// </summary>
        SolidColorBrush TB(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Language 0 switches the page to right-to-left with Arabic text; any other value gives
        /// left-to-right English. The column headers set here are also the ones the print action
        /// copies into the report.
        /// </summary>
        void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "هيكل الرواتب"; txtPageSubtitle.Text = "إدارة هياكل ومكونات الرواتب";
                lblGridTitle.Text = "قائمة الهياكل"; lblStatTotal.Text = "الإجمالي"; lblStatActive.Text = "نشط";
                lblStatInactive.Text = "غير نشط"; txtFormTitle.Text = "🏗️ إضافة هيكل جديد"; lblAName.Text = "الاسم بالعربي";
                lblEName.Text = "الاسم بالإنجليزي"; lblBasicPct.Text = "نسبة الراتب الأساسي %";
                lblHousingPct.Text = "نسبة بدل السكن %"; lblTransportPct.Text = "نسبة بدل النقل %";
                lblFoodPct.Text = "نسبة بدل الطعام %"; lblOtherPct.Text = "نسبة بدلات أخرى %";
                lblDescription.Text = "الوصف"; lblActive.Text = "نشط"; txtSaveBtn.Text = "حفظ"; txtClearBtn.Text = "جديد";
                txtSearch.ToolTip = "بحث"; colCode.Header = "الكود"; colAName.Header = "عربي"; colEName.Header = "إنجليزي";
                colBasic.Header = "أساسي%"; colHousing.Header = "سكن%"; colTransport.Header = "نقل%"; colActive.Header = "نشط";
                txtStatus.Text = "جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text = "Salary Structure"; txtPageSubtitle.Text = "Manage salary structures and components";
                lblGridTitle.Text = "Structures List"; lblStatTotal.Text = "Total"; lblStatActive.Text = "Active";
                lblStatInactive.Text = "Inactive"; txtFormTitle.Text = "🏗️ Add New Structure"; lblAName.Text = "Arabic Name";
                lblEName.Text = "English Name"; lblBasicPct.Text = "Basic Salary %"; lblHousingPct.Text = "Housing Allowance %";
                lblTransportPct.Text = "Transport Allowance %"; lblFoodPct.Text = "Food Allowance %"; lblOtherPct.Text = "Other Allowances %";
                lblDescription.Text = "Description"; lblActive.Text = "Active"; txtSaveBtn.Text = "Save"; txtClearBtn.Text = "New";
                txtSearch.ToolTip = "Search"; colCode.Header = "Code"; colAName.Header = "Arabic"; colEName.Header = "English";
                colBasic.Header = "Basic%"; colHousing.Header = "Housing%"; colTransport.Header = "Transport%"; colActive.Header = "Active";
                txtStatus.Text = "Ready";
            }
        }
    }
}
