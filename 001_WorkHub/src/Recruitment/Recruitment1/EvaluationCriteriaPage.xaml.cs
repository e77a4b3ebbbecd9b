/*
 * Shows a list of interview evaluation criteria in a data grid, lets the user add, edit and delete
 * them in a popup form, and sends the filtered list to a print preview. LoadData is the hub: it
 * reads every row from evaluation_criteria into _allRows, then refreshes the counters and the
 * search filter. ApplyFilters copies the matching rows into _filteredRows, which both the grid and
 * the print routine read. _editingCode carries the add or edit mode from the popup openers to
 * BtnSave_Click. Every save or delete ends with a LoadData call, so the grid always shows the
 * table's state after the write.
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
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Recruitment.Recruitment1
{
    public partial class EvaluationCriteriaPage : UserControl, IThemeable
    {
        /// <summary>
        /// Fixed when the page is built: 0 selects the Arabic texts and the aname column, and any
        /// other value selects English and ename.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or its constructor throws; every sync call
        /// below checks for null and then skips change tracking.
        /// </summary>
        private readonly SyncService _syncService;

        /// <summary>
        /// Every row from the last successful load. _filteredRows is the subset that matches the
        /// search box and is the only source for the grid and for printing.
        /// </summary>
        private List<CriteriaRow> _allRows = new();
        private List<CriteriaRow> _filteredRows = new();
        /// <summary>
        /// An empty string means the popup is adding a new row. A non-empty value is the stored
        /// code of the row being edited and becomes the UPDATE key.
        /// </summary>
        private string _editingCode = "";

        public EvaluationCriteriaPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is refused the constructor stops here, so no texts, theme or data are
            // set up and _syncService remains null.
            if (!PermissionGate.RequireAccess(this, "recruitment", true)) return;
            // Button permissions are applied on Loaded rather than here because the buttons must
            // exist in the loaded visual tree first.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "recruitment");

            try
            {
                if (!string.IsNullOrEmpty(App.dbConns))
                    _syncService = new SyncService(App.dbConns);
            }
            catch { }

            // Language comes before LoadData because the loaded rows copy their active and
            // inactive labels from _language.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadData();
        }

        // ════════════════════════════════════════════════════
        // DATA
        // ════════════════════════════════════════════════════
        private void LoadData()
        {
            try
            {
                // Sorts by the name column in the display language, so Arabic users see an Arabic
                // alphabetical order.
                string nameCol = _language == 0 ? "aname" : "ename";
                var coId = App.CompanyId;

                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT code, aname, ename, max_score, weight, is_active
                    FROM evaluation_criteria
                   
                    ORDER BY {nameCol}");

                // The list is replaced only after the query has returned, so a failed query keeps
                // the previous rows. A conversion error inside the loop leaves a partly filled
                // list and skips the counter and grid refresh.
                _allRows = new List<CriteriaRow>();

                // حساب أعلى وزن
                decimal maxWeight = 0;
                // The first pass finds the largest weight to scale the bars, and null weights
                // count as 0 here.
                foreach (DataRow row in dt.Rows)
                {
                    decimal w = row["weight"] != DBNull.Value ? Convert.ToDecimal(row["weight"]) : 0;
                    if (w > maxWeight) maxWeight = w;
                }
                // Guards the division below when every weight is 0 or null.
                if (maxWeight == 0) maxWeight = 1;

                foreach (DataRow row in dt.Rows)
                {
                    // A null is_active reads as inactive, a null max_score as 10 and a null weight
                    // as 1, which are the same defaults the add popup fills in.
                    bool isActive = row["is_active"] != DBNull.Value && Convert.ToBoolean(row["is_active"]);
                    int maxScore = row["max_score"] != DBNull.Value ? Convert.ToInt32(row["max_score"]) : 10;
                    decimal weight = row["weight"] != DBNull.Value ? Convert.ToDecimal(row["weight"]) : 1;
                    string name = _language == 0 ? row["aname"]?.ToString() ?? "" : row["ename"]?.ToString() ?? "";
                    // Scales each weight against the largest one, out of 90. With weights 0.5, 1
                    // and 2, maxWeight is 2 and the bars are 22.5, 45 and 90 wide. The Math.Max
                    // below raises a weight of 0 to a 4-wide bar so it stays visible.
                    double barWidth = (double)(weight / maxWeight) * 90;

                    // Colour bands by weight: 2 or more gets the first brush, 1 up to 2 the
                    // second, and below 1 the third. For example, 1.5 takes the second brush and
                    // 0.5 the third.
                    _allRows.Add(new CriteriaRow
                    {
                        code = row["code"]?.ToString() ?? "",
                        criteria_name = name,
                        aname = row["aname"]?.ToString() ?? "",
                        ename = row["ename"]?.ToString() ?? "",
                        max_score = maxScore,
                        weight = weight,
                        weight_display = weight.ToString("F2"),
                        weight_bar_width = Math.Max(barWidth, 4),
                        weight_color = weight >= 2 ? ToBrush("#0891B2") :
                                         weight >= 1 ? ToBrush("#3B82F6") : ToBrush("#94A3B8"),
                        is_active = isActive,
                        active_display = isActive
                            ? (_language == 0 ? "نشط" : "Active")
                            : (_language == 0 ? "معطل" : "Inactive"),
                        active_bg = isActive ? ToBrush("#DCFCE7") : ToBrush("#FEE2E2"),
                        active_fg = isActive ? ToBrush("#166534") : ToBrush("#991B1B"),
                    });
                }

                UpdateKPIs();
                ApplyFilters();
                // When this runs after a save or delete, the caller's own status message replaces
                // it straight away.
                UpdateStatus(_language == 0 ? $"تم تحميل {_allRows.Count} معيار" : $"Loaded {_allRows.Count} criteria", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The total, active and inactive counters always count every loaded row, whatever the
        /// search filter is.
        /// </summary>
        private void UpdateKPIs()
        {
            txtKAll.Text = _allRows.Count.ToString();
            txtTotalCount.Text = _allRows.Count.ToString();
            txtKActive.Text = _allRows.Count(r => r.is_active).ToString();
            txtKInactive.Text = _allRows.Count(r => !r.is_active).ToString();
            // Only active rows are summed. Active weights 1.00 and 2.50 plus an inactive 3.00 show
            // "3.5", in one decimal place.
            txtKTotalWeight.Text = _allRows.Where(r => r.is_active).Sum(r => r.weight).ToString("F1");
        }

        private void ApplyFilters()
        {
            // The match ignores case because the search text and both compared fields are lowered.
            // An empty search keeps every row.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";

            // The search looks only at the display-language name and the code, so an English
            // search does not find a row whose name exists only in Arabic while the page is in
            // Arabic.
            _filteredRows = _allRows.Where(r =>
            {
                if (!string.IsNullOrEmpty(search) &&
                    !r.criteria_name.ToLower().Contains(search) &&
                    !r.code.ToLower().Contains(search)) return false;
                return true;
            }).ToList();

            // A new list is assigned each time, so the grid rebinds to it instead of watching a
            // changing collection.
            dgCriteria.ItemsSource = _filteredRows;
            txtEmpty.Visibility = _filteredRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        // ════════════════════════════════════════════════════
        // CRUD
        // ════════════════════════════════════════════════════
        private string GenerateCode()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT MAX(CAST(code AS INT)) FROM evaluation_criteria WHERE " +
                    " ISNUMERIC(code)=1");
                int maxCode = dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value
                    ? Convert.ToInt32(dt.Rows[0][0]) : 0;
                return (maxCode + 1).ToString();
            }
            catch { return DateTime.Now.ToString("HHmmss"); }
        }

        /// <summary>
        /// Clearing _editingCode switches the next save to INSERT. The code box gets the generated
        /// code, which the insert then stores as typed.
        /// </summary>
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            _editingCode = "";
            txtCode.Text = GenerateCode();
            txtAName.Text = "";
            txtEName.Text = "";
            txtMaxScore.Text = "10";
            txtWeight.Text = "1.00";
            chkActive.IsChecked = true;
            txtPopupTitle.Text = _language == 0 ? "إضافة معيار تقييم" : "Add Evaluation Criteria";
            popupOverlay.Visibility = Visibility.Visible;
            txtAName.Focus();
        }

        private void DgCriteria_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgCriteria.SelectedItem is CriteriaRow row)
                OpenEditPopup(row);
        }

        /// <summary>
        /// Setting _editingCode to the row's code switches the next save to UPDATE. The UPDATE
        /// matches on this stored value, so edits to the code box are not written during an edit.
        /// </summary>
        private void OpenEditPopup(CriteriaRow row)
        {
            _editingCode = row.code;
            txtCode.Text = row.code;
            txtAName.Text = row.aname;
            txtEName.Text = row.ename;
            txtMaxScore.Text = row.max_score.ToString();
            txtWeight.Text = row.weight.ToString("F2");
            chkActive.IsChecked = row.is_active;
            txtPopupTitle.Text = _language == 0 ? "تعديل معيار التقييم" : "Edit Evaluation Criteria";
            popupOverlay.Visibility = Visibility.Visible;
            txtAName.Focus();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Add and edit are checked against different permissions, and this check runs before
            // any input is read.
            bool isEdit = !string.IsNullOrEmpty(_editingCode);
            if (isEdit ? !PermissionGate.CanEdit("recruitment") : !PermissionGate.CanAdd("recruitment"))
            { Tools.msgs.Show(_language == 0 ? "❌ ليس لديك صلاحية" : "❌ You don't have permission"); return; }
            try
            {
                string code = txtCode.Text.Trim();
                string appName = txtAName.Text.Trim();
                string enmName = txtEName.Text.Trim();
                var coId = App.CompanyId;

                // A row needs at least one name. Either the Arabic or the English name may be left
                // blank.
                if (string.IsNullOrEmpty(appName) && string.IsNullOrEmpty(enmName))
                {
                    UpdateStatus(_language == 0 ? "أدخل اسم المعيار" : "Enter criteria name", false);
                    return;
                }

                // The maximum score must be a whole number of 1 or more. Text such as "7.5" fails
                // to parse and is rejected.
                if (!int.TryParse(txtMaxScore.Text.Trim(), out int maxScore) || maxScore < 1)
                {
                    UpdateStatus(_language == 0 ? "أدخل أقصى درجة صحيحة" : "Enter valid max score", false);
                    return;
                }

                // The weight is parsed with the current culture and may be any value of 0 or more.
                // It is written below with the invariant culture "F2" format, so the SQL text
                // always uses a dot and two decimals. For example, 1.234 is stored as 1.23.
                if (!decimal.TryParse(txtWeight.Text.Trim(), out decimal weight) || weight < 0)
                {
                    UpdateStatus(_language == 0 ? "أدخل وزن صحيح" : "Enter valid weight", false);
                    return;
                }

                // Each single quote is doubled so the value fits inside the N'...' string literals
                // built below.
                string safeAName = appName.Replace("'", "''");
                string safeEName = enmName.Replace("'", "''");
                string safeCode = code.Replace("'", "''");
                int isActive = chkActive.IsChecked == true ? 1 : 0;

                // Only the insert writes company_id. An update leaves the stored company and code
                // as they are and changes the other columns.
                if (isEdit)
                {
                    string e2 = _editingCode.Replace("'", "''");
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE evaluation_criteria SET
                            aname=N'{safeAName}', ename=N'{safeEName}',
                            max_score={maxScore}, weight={weight.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)},
                            is_active={isActive},
                            Iding={App.UserCode}, pc_nm=N'{Environment.MachineName}'
                        WHERE code=N'{e2}'  ");

                    if (_syncService != null)
                    {
                        // int.Parse expects a numeric code. A non-numeric code throws here after
                        // the UPDATE has already run, and the catch only reports the message.
                        var rec = new { code = int.Parse(e2), aname = safeAName, ename = safeEName, max_score = maxScore, weight, is_active = isActive == 1 };
                        _syncService.TrackUpdate("evaluation_criteria", 0, rec, rec);
                    }
                }
                else
                {
                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO evaluation_criteria
                            (code, aname, ename, max_score, weight, is_active, company_id, Iding, pc_nm)
                        VALUES
                            (N'{safeCode}', N'{safeAName}', N'{safeEName}',
                             {maxScore}, {weight.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)},
                             {isActive}, {coId}, {App.UserCode}, N'{Environment.MachineName}')");

                    if (_syncService != null)
                    {
                        // The new row's id is taken as the table's highest Id right after the
                        // insert and passed to the insert tracker.
                        int newId = DatabaseHelper.ExecuteScalar<int>(
                            "SELECT MAX(Id) FROM evaluation_criteria");
                        var rec = new { code = int.Parse(safeCode), aname = safeAName, ename = safeEName, max_score = maxScore, weight, is_active = isActive == 1 };
                        _syncService.TrackInsert("evaluation_criteria", newId, rec);
                    }
                }

                // The popup is closed and the data reloaded only after the write and its tracking
                // succeed. After a failure the popup stays open with the user's input.
                popupOverlay.Visibility = Visibility.Collapsed;
                LoadData();
                UpdateStatus(_language == 0 ? (isEdit ? "تم التعديل" : "تم الإضافة") : (isEdit ? "Updated" : "Added"), true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless a grid row is selected, and the delete waits for an explicit
            // Yes in the confirmation box.
            if (dgCriteria.SelectedItem is not CriteriaRow row) return;

            var r = MessageBox.Show(
                _language == 0 ? $"حذف معيار «{row.criteria_name}»؟" : $"Delete criteria «{row.criteria_name}»?",
                "", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (r != MessageBoxResult.Yes) return;

            try
            {
                string safeCode = row.code.Replace("'", "''");
                // Deletes by code, so every row sharing that code is removed.
                DatabaseHelper.ExecuteNonQuery(
                    $"DELETE FROM evaluation_criteria WHERE code=N'{safeCode}'  ");

                if (_syncService != null)
                    _syncService.TrackDelete("evaluation_criteria", 0, new { code = int.Parse(safeCode) });

                LoadData();
                UpdateStatus(_language == 0 ? "تم الحذف" : "Deleted", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ════════════════════════════════════════════════════
        // FILTER / POPUP EVENTS
        // ════════════════════════════════════════════════════
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) => ApplyFilters();
        /// <summary>
        /// The explicit ApplyFilters call also refreshes the grid when the search box was already
        /// empty and so raises no change event.
        /// </summary>
        private void BtnClearFilters_Click(object sender, RoutedEventArgs e) { txtSearch.Text = ""; ApplyFilters(); }
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();

        /// <summary>
        /// Clicks inside the card on elements that are not a Border do not close the popup. Only a
        /// Border other than popupCard closes it, which includes the dimmed overlay.
        /// </summary>
        private void PopupOverlay_Click(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Border b && b != popupCard)
                popupOverlay.Visibility = Visibility.Collapsed;
        }

        private void BtnPopupClose_Click(object sender, RoutedEventArgs e)
            => popupOverlay.Visibility = Visibility.Collapsed;

        // ════════════════════════════════════════════════════
        // TOP BAR
        // ════════════════════════════════════════════════════
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Prints _filteredRows, so the report shows only the rows that match the current
                // search.
                if (_filteredRows.Count == 0)
                {
                    UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false);
                    return;
                }
                // The report settings live in shared static fields on App, so every header, width
                // and data array is reset here before filling, to clear values left by earlier
                // reports.
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = _language == 0 ? "إجمالي الأوزان: " + txtKTotalWeight.Text : "Total Weight: " + txtKTotalWeight.Text;
                App.rep_sub_hed2 = "";
                App.rep_sub_hed3 = "";
                App.rep_sub_hed4 = "";

                for (int _p = 1; _p <= 9; _p++) App.rep_cols_w[_p] = 0;
                for (int _p = 0; _p <= 20; _p++) { App.ssrep_cols_w[_p] = 0; App.ssrep_cols_h[_p] = -30; App.srep_cols[_p] = ""; }
                for (int _p = 0; _p <= 2; _p++) { App.rep_cols_l[_p] = 0; App.rep_cols_wl[_p] = 0; App.rep_cols_l2[_p] = 0; App.rep_cols_wl2[_p] = 0; }
                for (int _p = 1; _p <= 6; _p++) App.rep_cols_h[_p] = 0;

                // ── 5 أعمدة ──
                int grData = 6;
                // The report's column titles are taken from the grid headers, so they follow the
                // language set in ApplyLanguage.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colName.Header?.ToString() ?? "";
                App.rep_cols[3] = colMaxScore.Header?.ToString() ?? "";
                App.rep_cols[4] = colWeight.Header?.ToString() ?? "";
                App.rep_cols[5] = colActive.Header?.ToString() ?? "";

                // Five visible columns with widths 3, 7, 3, 3.5 and 3.5, a total of 20, with the
                // name column the widest.
                App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 7; App.rep_cols_w[3] = 3;
                App.rep_cols_w[4] = 3.5; App.rep_cols_w[5] = 3.5;

                // Columns from grData (6) up to 26 get height -10 and width 0, so only the five
                // filled columns have width.
                for (int _p = grData; _p <= 26; _p++) { App.rep_cols_h[_p] = -10; App.rep_cols_w[_p] = 0; }

                // Each array is one longer than the row count. Only data1 to data5 are filled; the
                // rest are allocated empty so the preview finds them all sized.
                int _cln = _filteredRows.Count + 1;
                App.data1 = new string[_cln]; App.data2 = new string[_cln]; App.data3 = new string[_cln]; App.data4 = new string[_cln];
                App.data5 = new string[_cln]; App.data6 = new string[_cln]; App.data7 = new string[_cln]; App.data8 = new string[_cln];
                App.data9 = new string[_cln]; App.data10 = new string[_cln]; App.data11 = new string[_cln]; App.data12 = new string[_cln];
                App.data13 = new string[_cln]; App.data14 = new string[_cln]; App.data15 = new string[_cln]; App.data16 = new string[_cln];
                App.data17 = new string[_cln]; App.data18 = new string[_cln]; App.data19 = new string[_cln]; App.data20 = new string[_cln];
                App.data21 = new string[_cln]; App.data22 = new string[_cln]; App.data23 = new string[_cln]; App.data24 = new string[_cln];
                App.data25 = new string[_cln]; App.data26 = new string[_cln];
                App.datasignature1 = new string[_cln]; App.datasignature2 = new string[_cln]; App.datasignature3 = new string[_cln]; App.datasignature4 = new string[_cln];
                App.datasignature5 = new string[_cln]; App.datasignature6 = new string[_cln]; App.datasignature7 = new string[_cln]; App.datasignature8 = new string[_cln];
                App.datasignature9 = new string[_cln]; App.datasignature10 = new string[_cln]; App.datasignature11 = new string[_cln]; App.datasignature12 = new string[_cln];
                App.datasignature13 = new string[_cln]; App.datasignature14 = new string[_cln];
                App.datalast1 = new string[_cln]; App.datalast2 = new string[_cln]; App.datalast3 = new string[_cln]; App.datalast4 = new string[_cln];
                App.datalast5 = new string[_cln]; App.datalast6 = new string[_cln]; App.datalast7 = new string[_cln]; App.datalast8 = new string[_cln];
                App.datalast9 = new string[_cln]; App.datalast10 = new string[_cln]; App.datalast11 = new string[_cln]; App.datalast12 = new string[_cln];
                App.datalast13 = new string[_cln]; App.datalast14 = new string[_cln];
                App.data_back_color = new System.Drawing.Color[_cln]; App.data_Fore_color = new System.Drawing.Color[_cln];

                for (int _i = 0; _i < _filteredRows.Count; _i++)
                {
                    var r = _filteredRows[_i];
                    App.data1[_i] = r.code;
                    App.data2[_i] = r.criteria_name;
                    App.data3[_i] = r.max_score.ToString();
                    App.data4[_i] = r.weight_display;
                    App.data5[_i] = r.active_display;
                }

                App.ReportName = txtPageTitle.Text;
                // ShowDialog blocks, so the status line is set only after the preview window
                // closes.
                var preview = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
                UpdateStatus(_language == 0 ? "تم فتح معاينة الطباعة" : "Print preview opened", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Owner is set to the hosting window so the modal help window stays in front of it.
            new EvaluationCriteriaHelpWindow(_language) { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        /// <summary>
        /// Only hides the control. The loaded rows, filter text and popup state stay in memory.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;

        /// <summary>
        /// Inside the desktop host only the current page is closed. In any other window the whole
        /// window is closed, and with no window the parent ContentControl is emptied.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var w = Window.GetWindow(this);
            if (w is desktop d) d.CloseCurrentPage();
            else if (w != null) w.Close();
            else if (Parent is ContentControl c) c.Content = null;
        }

        // ════════════════════════════════════════════════════
        // THEME / LANGUAGE
        // ════════════════════════════════════════════════════
        private void UpdateStatus(string msg, bool ok)
        {
            // A failed toast is ignored so the status text and indicator colour below still
            // update.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// The new brushes are stored under fixed keys in the page's own resources, which the
        /// page's elements read. _isDarkMode is stored so the print preview opens in the same
        /// theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = ToBrush("#0F172A");
                Resources["PageBackgroundBrush"] = ToBrush("#0F172A");
                Resources["CardBackgroundBrush"] = ToBrush("#1E293B");
                Resources["LabelForegroundBrush"] = ToBrush("#94A3B8");
                Resources["ValueForegroundBrush"] = ToBrush("#E2E8F0");
                Resources["BorderBrush"] = ToBrush("#334155");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Converts a hex colour string into a new brush. An unparsable string throws from
        /// ColorConverter.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
            => new((Color)ColorConverter.ConvertFromString(hex));

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic also mirrors the whole page to right-to-left. Any _language other than 0 gets
            // English and left-to-right.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text = ar ? "معايير التقييم" : "Evaluation Criteria";
            txtPageSubtitle.Text = ar ? "معايير تقييم المرشحين في المقابلات" : "Candidate evaluation criteria for interviews";
            txtAddBtn.Text = ar ? "معيار جديد" : "New Criteria";

            lblKAll.Text = ar ? "الإجمالي" : "Total";
            lblKActive.Text = ar ? "نشط" : "Active";
            lblKInactive.Text = ar ? "غير نشط" : "Inactive";
            lblKTotalWeight.Text = ar ? "إجمالي الأوزان" : "Total Weight";

            txtSearch.ToolTip = ar ? "بحث بالاسم أو الكود" : "Search by name or code";

            // These headers are read back by BtnPrint_Click as report column titles, so they must
            // be set before printing.
            colCode.Header = ar ? "الكود" : "Code";
            colName.Header = ar ? "اسم المعيار" : "Criteria Name";
            colMaxScore.Header = ar ? "أقصى درجة" : "Max Score";
            colWeight.Header = ar ? "الوزن" : "Weight";
            colActive.Header = ar ? "الحالة" : "Status";

            lblCode.Text = ar ? "الكود" : "Code";
            lblAName.Text = ar ? "الاسم بالعربية" : "Arabic Name";
            lblEName.Text = ar ? "الاسم بالإنجليزية" : "English Name";
            lblMaxScore.Text = ar ? "أقصى درجة" : "Max Score";
            lblWeight.Text = ar ? "الوزن (نسبة)" : "Weight (ratio)";
            lblActive.Text = ar ? "نشط" : "Active";
            txtSaveBtn.Text = ar ? "💾 حفظ" : "💾 Save";
            txtCancelBtn.Text = ar ? "إلغاء" : "Cancel";

            txtEmpty.Text = ar ? "لا توجد معايير" : "No criteria";
            txtStatus.Text = ar ? "جاهز" : "Ready";
        }
    }
}
