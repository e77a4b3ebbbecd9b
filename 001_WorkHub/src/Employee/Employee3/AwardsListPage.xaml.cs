/*
 * Shows a filterable, paged list of employee awards, with summary cards, and opens a dialog to add
 * or edit them. LoadData reads every award joined to the employee's name and current project into
 * _allData, rebuilds the project combo, then calls ApplyFilters. ApplyFilters passes the rows
 * through MatchingRows (search text, project and period), refreshes the stat cards from that set,
 * applies the stat-card filter, and binds one page of AwardRow items to the grid. Each filter,
 * paging or card handler resets or moves _currentPage and calls ApplyFilters again. Printing
 * copies the whole filtered list, not just the visible page, into static report fields on App.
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
using Work_Hub.Services;

namespace Work_Hub.Employee.Employee3
{
    public partial class AwardsListPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        // Filter columns (award code, employee name/number, award name, project name)
        private static readonly string[] SearchColumns = { "emp_name", "emp_id", "award_code", "award_name", "project_name" };

        /// <summary>
        /// 0 selects Arabic labels, right-to-left layout and Arabic name columns; any other value
        /// uses English.
        /// </summary>
        private int _language;
        private bool _isDarkMode;
        private SyncService? _syncService;
        /// <summary>
        /// Starts as an empty table with no columns, so handlers can test Columns.Count to see
        /// whether a load has succeeded yet.
        /// </summary>
        private System.Data.DataTable _allData = new();
        /// <summary>
        /// Holds every filtered row across all pages; the grid gets only a slice of it, and
        /// printing uses all of it.
        /// </summary>
        private List<AwardRow> _filteredData = new();
        /// <summary>
        /// Pages are 1-based; _totalPages is recomputed on each ApplyFilters and is never below 1.
        /// </summary>
        private int _currentPage = 1, _pageSize = 25, _totalPages = 1;
        private string _documentPath;
        /// <summary>
        /// Empty means no card filter; only the value "Bonus" narrows the grid in ApplyFilters.
        /// </summary>
        private string _statFilter = "";
        /// <summary>
        /// Either the sentinel "All" or a project code taken from a combo item's Tag.
        /// </summary>
        private string _filterProject = "All";
        /// <summary>
        /// Set while FillProjectFilter rewrites the combo, so Project_Changed ignores the selection
        /// changes it causes.
        /// </summary>
        private bool _fillingProjects;
        
        public AwardsListPage()
        {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // When access is denied the constructor stops here, so no labels, theme, data or
            // button permissions are applied, and _allData stays column-less.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "employees", true)) return;
            // A sync service is built only when a connection string exists; if that fails it stays
            // null and deletes are not tracked.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            ApplyLanguage(); ApplyTheme(_isDarkMode);
            LoadData();
            // Button permissions are applied on Loaded, after the visual tree exists.
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "employees");
        }

        // ═══════ DATA ═══════
        private void LoadData()
        {
            // Any query or binding error is shown in the status bar, and the previous _allData is
            // kept.
            try
            {
                // اسم الموظف بلغة الواجهة. المشروع: المشروع الحالى للموظف — نفس مصدر الترقيات
                // (project_manpower_assign بدلاً من employees.aname القديمة).
                string empCol = _language == 0 ? "full_name_ar" : "full_name_en";
                // Project names fall back to the Arabic name and then to the raw project code when
                // the chosen column is empty.
                string projCol = _language == 0 ? "aname" : "ename";
                // OUTER APPLY keeps awards with no active assignment, and their project name and
                // code become empty strings. TOP 1 by start_date DESC picks the most recent
                // assignment, and is_deleted values of '1' or 'true' in any case are excluded,
                // while NULL counts as not deleted.
                _allData = DatabaseHelper.ExecuteQuery(
                    $@"SELECT a.*, e.{empCol} as emp_name,
                              ISNULL(prj.project_name, '') as project_name, ISNULL(prj.project_code, '') as project_code
                       FROM awards a
                       LEFT JOIN employees e ON a.emp_id=e.emp_code
                       -- #171: المشروع الحالى للموظف (نفس مصدر الترقيات وقائمة الموظفين)
                       OUTER APPLY (SELECT TOP 1 ISNULL(NULLIF(pj.{projCol},''), ISNULL(pj.aname, pa.project_code)) AS project_name,
                                             CONVERT(NVARCHAR(50), pa.project_code) AS project_code
                                      FROM project_manpower_assign pa LEFT JOIN projects pj ON pj.code = pa.project_code
                                     WHERE pa.emp_code = e.emp_code AND pa.status = 'Active'
                                       AND ISNULL(LOWER(CONVERT(VARCHAR(10), pa.is_deleted)), '0') NOT IN ('1','true')
                                     ORDER BY pa.start_date DESC) prj
                       ORDER BY a.award_date DESC");

                // The combo is rebuilt before filtering so that a saved project filter no longer
                // present in the data is reset to "All" first.
                FillProjectFilter();
                ApplyFilters();
                UpdateStatus(_language == 0 ? $"تم تحميل {_allData.Rows.Count} مكافأة" : $"Loaded {_allData.Rows.Count} awards", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // قائمة المشاريع الفعلية فى المكافآت (موظفو كل مشروع)
        private void FillProjectFilter()
        {
            // The finally block clears the guard even if rebuilding the items throws.
            _fillingProjects = true;
            try
            {
                while (cmbProject.Items.Count > 1) cmbProject.Items.RemoveAt(1);

                // Distinct works on the (Code, Name) pair, so one code listed under two names
                // gives two entries; rows without a project code are skipped.
                var projects = _allData.AsEnumerable()
                    .Select(r => (Code: r["project_code"]?.ToString() ?? "", Name: r["project_name"]?.ToString() ?? ""))
                    .Where(p => p.Code.Length > 0)
                    .Distinct()
                    .OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();

                // Index 0 is the retained first item that means all projects, so each project's
                // index is its list position plus one.
                int idx = 0;
                for (int i = 0; i < projects.Count; i++)
                {
                    cmbProject.Items.Add(new ComboBoxItem { Content = projects[i].Name, Tag = projects[i].Code });
                    if (projects[i].Code == _filterProject) idx = i + 1;
                }
                // If the previous project is gone, the filter falls back to all projects rather
                // than keeping a code that matches nothing.
                if (idx == 0) _filterProject = "All";
                cmbProject.SelectedIndex = idx;
            }
            finally { _fillingProjects = false; }
        }

        /// <summary>
        /// The cards count every row that passes MatchingRows and ignore _statFilter, so clicking
        /// the Bonus card does not change the totals.
        /// </summary>
        private void UpdateStats()
        {
            if (_allData == null) return;
            int all = 0, bonus = 0;
            decimal total = 0;
            foreach (var r in MatchingRows())
            {
                all++;
                if (r["award_type"]?.ToString() == "Bonus") bonus++;
                // Null amounts add nothing; for example, amounts 500, NULL and 1500 give a total
                // shown as "2,000" under a culture using comma grouping.
                if (r["amount"] != DBNull.Value) total += Convert.ToDecimal(r["amount"]);
            }
            txtStatAll.Text = all.ToString();
            txtStatBonus.Text = bonus.ToString();
            txtStatTotal.Text = total.ToString("N0");
            txtTotalCount.Text = all.ToString();
        }

        // الصفوف التى تحقق فلتر البحث والمشروع والفترة — مشتركة بين البطاقات والجدول.
        private IEnumerable<System.Data.DataRow> MatchingRows()
        {
            // The search is a lower-cased substring match; MatchingRows is lazy and reads the
            // controls each time it is enumerated, and ApplyFilters enumerates it twice.
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            var period = Helpers.PeriodFilter.Range(cmbPeriod, dpFrom, dpTo);
            foreach (System.Data.DataRow r in _allData.Rows)
            {
                // A row passes if any one of the SearchColumns contains the text; an empty search
                // lets every row through.
                if (search.Length > 0 && !SearchColumns.Any(c => (r[c]?.ToString() ?? "").ToLower().Contains(search))) continue;
                if (_filterProject != "All" && (r["project_code"]?.ToString() ?? "") != _filterProject) continue;

                // Awards with no date are passed to InRange as null, so the period helper decides
                // whether they show.
                DateTime? date = r["award_date"] == DBNull.Value ? null : Convert.ToDateTime(r["award_date"]);
                if (!Helpers.PeriodFilter.InRange(date, period)) continue;
                yield return r;
            }
        }

        private void ApplyFilters()
        {
            if (_allData == null) return;
            UpdateStats();
            _filteredData = new List<AwardRow>();
            foreach (System.Data.DataRow r in MatchingRows())
            {
                string t = r["award_type"]?.ToString() ?? "";
                // Only the Bonus card narrows the list; any other card value shows all matching
                // rows.
                if (_statFilter == "Bonus" && t != "Bonus") continue;
                decimal amt = r["amount"] != DBNull.Value ? Convert.ToDecimal(r["amount"]) : 0;
                // Each known award type gets its own background and foreground pair, and any other
                // type, including Promotion and Other, gets the default pair.
                var (bg, fg) = t switch { "Bonus" => ("#DCFCE7", "#166534"), "Certificate" => ("#DBEAFE", "#1E40AF"), "Recognition" => ("#FEF3C7", "#92400E"), "Gift" => ("#EDE9FE", "#5B21B6"), "Leave" => ("#CCFBF1", "#134E4A"), _ => ("#F1F5F9", "#64748B") };
                _filteredData.Add(new AwardRow
                {
                    Id = Convert.ToInt32(r["Id"]), award_code = r["award_code"]?.ToString() ?? "",
                    emp_name = r["emp_name"]?.ToString() ?? "", project_name = r["project_name"]?.ToString() ?? "",
                    award_name = r["award_name"]?.ToString() ?? "", award_type = t,
                    type_display = GetTypeDisplay(t), type_bg = TB(bg), type_fg = TB(fg),
                    award_date = r["award_date"] == DBNull.Value ? null : Convert.ToDateTime(r["award_date"]),
                    amount = amt, amount_display = amt > 0 ? amt.ToString("N0") : "—"
                });
            }
            // Example: 60 rows with 25 per page gives ceil(2.4) = 3 pages, and page 3 skips 50 and
            // shows 10; zero rows still gives one page.
            _totalPages = Math.Max(1, (int)Math.Ceiling((double)_filteredData.Count / _pageSize));
            // Clamping keeps the page valid after a filter shrinks the result set.
            if (_currentPage > _totalPages) _currentPage = _totalPages;
            dgAwards.ItemsSource = _filteredData.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
            txtPageInfo.Text = $"{_currentPage} / {_totalPages}";
            txtEmpty.Visibility = _filteredData.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Unknown types, and every type in English mode, are shown as the stored value.
        /// </summary>
        private string GetTypeDisplay(string t) => _language == 0 ? t switch { "Bonus"=>"مالية","Certificate"=>"شهادة","Promotion"=>"ترقية","Gift"=>"هدية","Leave"=>"إجازة","Recognition"=>"تكريم","Other"=>"أخرى",_=>t } : t;

        // ═══════ EVENTS ═══════
        private void TxtSearch_Changed(object s, TextChangedEventArgs e) { if (lblSearchHint != null) lblSearchHint.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Visible : Visibility.Collapsed; if (_allData.Columns.Count == 0) return; _currentPage = 1; ApplyFilters(); }
        private void Project_Changed(object s, SelectionChangedEventArgs e) { if (_fillingProjects || _allData.Columns.Count == 0) return; _filterProject = (cmbProject.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All"; _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// The custom date pickers are shown or hidden before the data guard, so they react even if
        /// loading failed.
        /// </summary>
        private void Period_Changed(object s, SelectionChangedEventArgs e) { bool c = Helpers.PeriodFilter.Tag(cmbPeriod) == "Custom"; dpFrom.Visibility = dpTo.Visibility = c ? Visibility.Visible : Visibility.Collapsed; if (_allData.Columns.Count == 0) return; _currentPage = 1; ApplyFilters(); }
        private void PeriodDate_Changed(object s, SelectionChangedEventArgs e) { if (_allData.Columns.Count == 0) return; _currentPage = 1; ApplyFilters(); }
        private void StatCard_Click(object sender, MouseButtonEventArgs e) { string type = (sender as Border)?.Tag?.ToString() ?? "All"; _statFilter = type == "All" ? "" : type; _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// IsLoaded skips selection events raised before the page has loaded; the size is parsed
        /// from the chosen item's text.
        /// </summary>
        private void PageSize_Changed(object s, SelectionChangedEventArgs e) { if (!IsLoaded) return; _pageSize = int.Parse((cmbPageSize.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "25"); _currentPage = 1; ApplyFilters(); }
        private void BtnFirst_Click(object s, RoutedEventArgs e) { _currentPage = 1; ApplyFilters(); }
        /// <summary>
        /// Next and Prev do nothing at the ends, while First and Last always re-render.
        /// </summary>
        private void BtnPrev_Click(object s, RoutedEventArgs e) { if (_currentPage > 1) { _currentPage--; ApplyFilters(); } }
        private void BtnNext_Click(object s, RoutedEventArgs e) { if (_currentPage < _totalPages) { _currentPage++; ApplyFilters(); } }
        private void BtnLast_Click(object s, RoutedEventArgs e) { _currentPage = _totalPages; ApplyFilters(); }
        /// <summary>
        /// Setting the search text and combo indexes can fire their handlers, which run
        /// ApplyFilters with part of the state reset; the last call renders once everything is
        /// cleared.
        /// </summary>
        private void BtnClearFilters_Click(object s, RoutedEventArgs e) { txtSearch.Text = ""; _statFilter = ""; _filterProject = "All"; cmbProject.SelectedIndex = 0; cmbPeriod.SelectedIndex = 0; dpFrom.SelectedDate = null; dpTo.SelectedDate = null; _currentPage = 1; ApplyFilters(); }
        private void BtnAdd_Click(object s, RoutedEventArgs e) => OpenAward(null);
        /// <summary>
        /// Awards are opened by award_code, not by the numeric Id.
        /// </summary>
        private void BtnEdit_Click(object s, RoutedEventArgs e) { var row = dgAwards.SelectedItem as AwardRow; if (row != null) OpenAward(row.award_code); else Tools.msgs.Show(_language == 0 ? "الرجاء اختيار مكافأة" : "Select an award"); }
        private void DgAwards_DoubleClick(object s, MouseButtonEventArgs e) { var row = dgAwards.SelectedItem as AwardRow; if (row != null) OpenAward(row.award_code); }
        private void BtnDelete_Click(object s, RoutedEventArgs e)
        {
            // Nothing happens without a selected row except a prompt; the user must confirm before
            // deletion.
            var row = dgAwards.SelectedItem as AwardRow; if (row == null) { Tools.msgs.Show(_language == 0 ? "الرجاء اختيار مكافأة" : "Select an award"); return; }
            if (MessageBox.Show(_language == 0 ? $"حذف \"{row.award_name}\"؟" : $"Delete \"{row.award_name}\"?", "⚠️", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // The delete is recorded with the sync service, using the Id and the code read
                // back from the table, before the row is removed. The list is then reloaded so the
                // grid, cards and project combo reflect it.
                try { string code = (row.award_code ?? "").Replace("'", "''"); var g = DatabaseHelper.ExecuteScalar<string>("SELECT award_code FROM awards WHERE award_code='" + code + "'") ?? ""; _syncService?.TrackDelete("awards", row.Id, g); DatabaseHelper.ExecuteNonQuery("DELETE FROM awards WHERE award_code='" + code + "'"); LoadData(); }
                catch (Exception ex) { UpdateStatus(ex.Message, false); }
            }
        }
        /// <summary>
        /// A null or empty id opens the page in add mode; otherwise it edits that award code.
        /// </summary>
        private void OpenAward(string? id)
        {
            try
            {
                // The second argument is passed as an empty string.
                var p = new AddAwardPage(id, "");
                // The window is borderless and transparent with a fixed size, so the hosted page
                // supplies its own chrome.
                var w = new Window
                {
                    Title = _language == 0 ? (string.IsNullOrEmpty(id) ? "إضافة مكافأة" : "تعديل المكافأة") : (string.IsNullOrEmpty(id) ? "Add Award" : "Edit Award"),
                    Content = p,
                    Width = 1100, Height = 750,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize,
                };
                // Failing to find a host window only leaves the dialog without an owner; it still
                // opens.
                try { var host = Window.GetWindow(this); if (host != null) w.Owner = host; } catch { }
                // The page receives its hosting window through Tag.
                p.Tag = w;
                w.ShowDialog();
                // The list reloads after the dialog closes, whether or not anything was saved.
                LoadData();
            }
            catch (Exception ex) { Tools.msgs.Show(_language == 0 ? "خطأ: " + ex.Message : "Error: " + ex.Message); }
        }

        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Printing an empty result only shows a status message and opens no preview.
            try { if (_filteredData == null || _filteredData.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.doc_orin = "1";
                // The report subtitles repeat the selected period caption and the current card
                // values.
                App.rep_hed1 = txtPageTitle.Text; App.rep_sub_hed1 = Work_Hub.Helpers.PeriodFilter.Caption(Work_Hub.Helpers.PeriodFilter.Range(cmbPeriod, dpFrom, dpTo), _language);
                App.rep_sub_hed2 = $"{lblStatAll.Text}: {txtStatAll.Text} | {lblStatBonus.Text}: {txtStatBonus.Text} | {lblStatTotal.Text}: {txtStatTotal.Text}";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Shared report layout arrays are reset before this report's columns are set, so
                // values from an earlier report do not carry over.
                for(int i=1;i<=9;i++){App.rep_cols_w[i]=0;} for(int i=0;i<=20;i++){App.ssrep_cols_w[i]=0;App.ssrep_cols_h[i]=-30;App.srep_cols[i]="";}for(int i=0;i<=2;i++){App.rep_cols_l[i]=0;App.rep_cols_wl[i]=0;App.rep_cols_l2[i]=0;App.rep_cols_wl2[i]=0;}for(int i=1;i<=7;i++){App.rep_cols_h[i]=0;}
                int cC=8;
                App.rep_cols[1]=colCode.Header?.ToString()??"";App.rep_cols[2]=colEmpName.Header?.ToString()??"";App.rep_cols[3]=colProject.Header?.ToString()??"";App.rep_cols[4]=colName.Header?.ToString()??"";App.rep_cols[5]=colType.Header?.ToString()??"";App.rep_cols[6]=colDate.Header?.ToString()??"";App.rep_cols[7]=colAmount.Header?.ToString()??"";
                // These are relative widths for the seven printed columns, with the employee name
                // widest.
                App.rep_cols_w[1]=2;App.rep_cols_w[2]=5;App.rep_cols_w[3]=3;App.rep_cols_w[4]=4;App.rep_cols_w[5]=2;App.rep_cols_w[6]=2;App.rep_cols_w[7]=2;
                // Slots 8 through 26 are given zero width so only the seven defined columns print.
                for(int i=cC;i<=26;i++){App.rep_cols_h[i]=-10;App.rep_cols_w[i]=0;}
                // Arrays get one slot more than the row count; only the first Count slots are
                // filled.
                int len=_filteredData.Count+1;
                App.data1 = new string[len];App.data2 = new string[len];App.data3 = new string[len];App.data4 = new string[len];App.data5 = new string[len];App.data6 = new string[len];App.data7 = new string[len];App.data8 = new string[len];App.data9 = new string[len];App.data10 = new string[len];App.data11 = new string[len];App.data12 = new string[len];App.data13 = new string[len];App.data14 = new string[len];App.data15 = new string[len];App.data16 = new string[len];App.data17 = new string[len];App.data18 = new string[len];App.data19 = new string[len];App.data20 = new string[len];App.data21 = new string[len];App.data22 = new string[len];App.data23 = new string[len];App.data24 = new string[len];App.data25 = new string[len];App.data26 = new string[len];
                App.datasignature1 = new string[len];App.datasignature2 = new string[len];App.datasignature3 = new string[len];App.datasignature4 = new string[len];App.datasignature5 = new string[len];App.datasignature6 = new string[len];App.datasignature7 = new string[len];App.datasignature8 = new string[len];App.datasignature9 = new string[len];App.datasignature10 = new string[len];App.datasignature11 = new string[len];App.datasignature12 = new string[len];App.datasignature13 = new string[len];App.datasignature14 = new string[len];
                App.datalast1 = new string[len];App.datalast2 = new string[len];App.datalast3 = new string[len];App.datalast4 = new string[len];App.datalast5 = new string[len];App.datalast6 = new string[len];App.datalast7 = new string[len];App.datalast8 = new string[len];App.datalast9 = new string[len];App.datalast10 = new string[len];App.datalast11 = new string[len];App.datalast12 = new string[len];App.datalast13 = new string[len];App.datalast14 = new string[len];
                App.data_back_color = new System.Drawing.Color[len];App.data_Fore_color = new System.Drawing.Color[len];
                // Rows are taken in the same order and with the same display text as the grid,
                // across all pages.
                for (int i=0;i<_filteredData.Count;i++){var row=_filteredData[i];
                    // Dates print as yyyy-MM-dd whatever the UI culture.
                    App.data1[i]=row.award_code;App.data2[i]=row.emp_name;App.data3[i]=row.project_name;App.data4[i]=row.award_name;App.data5[i]=row.type_display;App.data6[i]=row.award_date?.ToString("yyyy-MM-dd")??"";App.data7[i]=row.amount_display;
                }
                            App.ReportName = txtPageTitle.Text;
                // The preview reads the App fields filled above, so they must all be set before it
                // is created.
                var pv = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                pv.ApplyTheme(_isDarkMode);
                pv.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e) { var w = new Work_Hub.Windows.AwardHelpWindow(_language, false); w.ApplyTheme(_isDarkMode); w.Owner = Window.GetWindow(this); w.ShowDialog(); }
        /// <summary>
        /// Minimize only collapses this control; it stays in memory with its filters.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside the main desktop window the page is closed through that window; otherwise it
        /// detaches itself from its parent content control.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { var w = Window.GetWindow(this) as desktop; if (w != null) w.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content = null; }

        /// <summary>
        /// A failing toast is ignored so the status text and coloured indicator are still updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { } txtStatus.Text = msg; statusIndicator.Fill = TB(ok ? "#22C55E" : "#EF4444"); }
        /// <summary>
        /// Each call parses the hex colour and creates a new brush.
        /// </summary>
        private System.Windows.Media.SolidColorBrush TB(string hex) => new((Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        /// <summary>
        /// The shared helper runs first, then the page background and the named brush resources are
        /// replaced for the chosen mode.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) { _isDarkMode = isDarkMode; Work_Hub.Helpers.ThemeHelper.Apply(this, isDarkMode); if (isDarkMode) { mainGrid.Background = TB("#0F172A"); Resources["PageBackgroundBrush"]=TB("#0F172A");Resources["CardBackgroundBrush"]=TB("#1E293B");Resources["LabelForegroundBrush"]=TB("#94A3B8");Resources["ValueForegroundBrush"]=TB("#E2E8F0");Resources["BorderBrush"]=TB("#334155"); } else { mainGrid.Background = TB("#F1F5F9"); Resources["PageBackgroundBrush"]=TB("#F1F5F9");Resources["CardBackgroundBrush"]=new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);Resources["LabelForegroundBrush"]=TB("#64748B");Resources["ValueForegroundBrush"]=TB("#1E293B");Resources["BorderBrush"]=TB("#E2E8F0"); } }
        /// <summary>
        /// Every label, tooltip and column header is rewritten, and the headers are later copied
        /// into the printed report.
        /// </summary>
        private void ApplyLanguage() { if (_language == 0) { FlowDirection = FlowDirection.RightToLeft; txtPageTitle.Text = "المكافآت والجوائز"; lblStatAll.Text = "الإجمالي"; lblStatBonus.Text = "مكافآت مالية"; lblStatTotal.Text = "إجمالي المبالغ"; txtSearch.ToolTip = "بحث باسم الموظف أو رقمه أو كود المكافأة أو اسمها أو المشروع"; lblSearchHint.Text = "بحث: موظف، رقم، كود، مشروع…"; lblPeriod.Text = "الفترة:"; dpFrom.ToolTip = "من"; dpTo.ToolTip = "إلى"; itemAllProjects.Content = "كل المشاريع"; txtAddBtn.Text = "إضافة"; txtEditBtn.Text = "تعديل"; txtDeleteBtn.Text = "حذف"; colCode.Header = "الكود"; colEmpName.Header = "الموظف"; colProject.Header = "المشروع"; colName.Header = "المكافأة"; colType.Header = "النوع"; colDate.Header = "التاريخ"; colAmount.Header = "المبلغ"; txtEmpty.Text = "لا توجد مكافآت"; txtStatus.Text = "جاهز"; } else { FlowDirection = FlowDirection.LeftToRight; txtPageTitle.Text = "Awards & Rewards"; lblStatAll.Text = "Total"; lblStatBonus.Text = "Cash Bonuses"; lblStatTotal.Text = "Total Amount"; txtSearch.ToolTip = "Search by employee name or number, award code or name, or project"; lblSearchHint.Text = "Search employee, no., code, project…"; lblPeriod.Text = "Period:"; dpFrom.ToolTip = "From"; dpTo.ToolTip = "To"; itemAllProjects.Content = "All Projects"; txtAddBtn.Text = "Add"; txtEditBtn.Text = "Edit"; txtDeleteBtn.Text = "Delete"; colCode.Header = "Code"; colEmpName.Header = "Employee"; colProject.Header = "Project"; colName.Header = "Award"; colType.Header = "Type"; colDate.Header = "Date"; colAmount.Header = "Amount"; txtEmpty.Text = "No awards found"; txtStatus.Text = "Ready"; }
            // The period combo is filled last, in the same language as the labels.
            Helpers.PeriodFilter.Fill(cmbPeriod, _language);
        }
    }
}
