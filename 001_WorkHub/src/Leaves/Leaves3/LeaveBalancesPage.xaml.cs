/*
 * Lists per-employee leave balances for one year, with totals, a department filter and a printout
 * of the visible rows. The constructor fills the year and department combos in LoadFilters before
 * calling LoadData, because LoadData reads the selected year to build its query. LoadData converts
 * each joined balance row into a BalRow in _allRows. UpdateKPIs then totals _allRows, and
 * ApplyFilter narrows it by search text and department into _filtered for the grid. Changing the
 * year reloads from the database, while search and department changes only refilter the rows
 * already loaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Helpers;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Leaves.Leaves3
{
    /// <summary>
    /// Grid row. entitled through remaining are preformatted strings, while ent_v, tak_v, rem_v and
    /// pen_v keep the numbers that UpdateKPIs sums. dept_id is matched against the department
    /// filter.
    /// </summary>
    public class BalRow
    {
        public string emp_no { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string leave_type { get; set; } = "";
        public string entitled { get; set; } = "";
        public string carried { get; set; } = "";
        public string adjustment { get; set; } = "";
        public string taken { get; set; } = "";
        public string pending { get; set; } = "";
        public string remaining { get; set; } = "";
        public SolidColorBrush remain_bg { get; set; } = Brushes.Transparent;
        public SolidColorBrush remain_fg { get; set; } = Brushes.Black;
        public decimal ent_v { get; set; }
        public decimal tak_v { get; set; }
        public decimal rem_v { get; set; }
        public decimal pen_v { get; set; }
        public string dept_id { get; set; } = "";
    }

    public partial class LeaveBalancesPage : UserControl, IThemeable
    {
        private int _language;
        private bool _isDarkMode;
        private List<BalRow> _allRows = new();
        private List<BalRow> _filtered = new();

        public LeaveBalancesPage()
        {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // On a false result the constructor returns before any filter, data or Loaded handler
            // is set up.
            if (!PermissionGate.RequireAccess(this, "leaves", true)) return;
            ApplyLanguage(); ApplyTheme(_isDarkMode);
            // LoadFilters must run first, because LoadData reads cmbYear's selection. Selection
            // changes made while filling the combos do not trigger a reload, because IsLoaded is
            // still false during construction.
            LoadFilters(); LoadData();
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "leaves");
        }

        private void LoadFilters()
        {
            int currentYear = DateTime.Today.Year;
            cmbYear.Items.Clear();
            // Adds four years, newest first: with current year Y the items are Y, Y-1, Y-2 and
            // Y-3, each with the year as an int Tag.
            for (int y = currentYear; y >= currentYear - 3; y--)
                cmbYear.Items.Add(new ComboBoxItem { Content = y.ToString(), Tag = y });
            cmbYear.SelectedIndex = 0;
            try
            {
                string nc = _language == 0 ? "aname" : "ename";
                // Loads only active departments, ordered by the localized name. A failed query is
                // ignored and leaves cmbDept without items.
                DataTable dt = DatabaseHelper.ExecuteQuery($"SELECT code, {nc} as nm FROM departments WHERE is_active=1 ORDER BY {nc}");
                // The first option has an empty Id, which ApplyFilter treats as no department
                // filter.
                var items = new List<object>{new LookupOption{Id="",Name=_language==0?"كل الأقسام":"All Depts"}};
                foreach (DataRow r in dt.Rows) items.Add(new LookupOption{Id=r["code"]?.ToString()??"",Name=r["nm"]?.ToString()??""});
                cmbDept.DisplayMemberPath="Name"; cmbDept.SelectedValuePath="Id"; cmbDept.ItemsSource=items; cmbDept.SelectedIndex=0;
            }
            catch { }
        }

        private void LoadData()
        {
            try
            {
                string ltN = _language==0?"aname":"ename"; string empN = _language==0?"full_name_ar":"full_name_en";
                // Falls back to the current year when no item with an int Tag is selected. yr is
                // an int, so only a number is spliced into the SQL.
                int yr = (cmbYear.SelectedItem as ComboBoxItem)?.Tag is int y ? y : DateTime.Today.Year;
                // Balances join employees on emp_id = emp_code and leave types on leave_type_id =
                // code. LEFT JOINs keep balances whose employee or type is missing, with an empty
                // name, code and dept_id.
                DataTable dt = DatabaseHelper.ExecuteQuery($@"SELECT lb.*, e.emp_code, e.{empN} as ename, e.dept_id, lt.{ltN} as ltname
                    FROM leave_balances lb
                    LEFT JOIN employees e ON lb.emp_id = e.emp_code
                    LEFT JOIN leave_types lt ON lb.leave_type_id = lt.code
                    WHERE lb.balance_year={yr} ORDER BY e.{empN}, lt.{ltN}");
                _allRows=new List<BalRow>();
                foreach(DataRow r in dt.Rows)
                {
                    // Each null day column counts as 0.
                    decimal ent=r["entitled_days"]!=DBNull.Value?Convert.ToDecimal(r["entitled_days"]):0;
                    decimal car=r["carried_forward"]!=DBNull.Value?Convert.ToDecimal(r["carried_forward"]):0;
                    decimal adj=r["adjustment_days"]!=DBNull.Value?Convert.ToDecimal(r["adjustment_days"]):0;
                    decimal tak=r["taken_days"]!=DBNull.Value?Convert.ToDecimal(r["taken_days"]):0;
                    decimal pen=r["pending_days"]!=DBNull.Value?Convert.ToDecimal(r["pending_days"]):0;
                    // A stored remaining_days is used as is. Only when it is null is it derived,
                    // and pending days are not subtracted: entitled 21, carried 3, adjustment -1
                    // and taken 10 give 21 + 3 - 1 - 10 = 13.
                    decimal rem=r["remaining_days"]!=DBNull.Value?Convert.ToDecimal(r["remaining_days"]):(ent+car+adj-tak);
                    SolidColorBrush bg,fg;
                    // Remaining of 0 or less is red, above 0 up to 5 is amber, and above 5 is
                    // green. For example, 13 is green, 4.5 amber and -2 red.
                    if(rem<=0){bg=TB("#FEE2E2");fg=TB("#991B1B");}else if(rem<=5){bg=TB("#FEF3C7");fg=TB("#92400E");}else{bg=TB("#DCFCE7");fg=TB("#166534");}
                    // Carried and pending show a dash unless positive. Adjustment shows a dash
                    // only when exactly zero, so a negative adjustment of -1 appears as -1.0.
                    _allRows.Add(new BalRow{emp_no=r["emp_code"]?.ToString()??"",emp_name=r["ename"]?.ToString()??"",
                        leave_type=r["ltname"]?.ToString()??"",entitled=ent.ToString("N1"),carried=car>0?car.ToString("N1"):"—",
                        adjustment=adj!=0?adj.ToString("N1"):"—",taken=tak.ToString("N1"),pending=pen>0?pen.ToString("N1"):"—",
                        remaining=rem.ToString("N1"),remain_bg=bg,remain_fg=fg,ent_v=ent,tak_v=tak,rem_v=rem,pen_v=pen,
                        dept_id=r["dept_id"]?.ToString()??""});
                }
                // KPIs are computed from _allRows before filtering, so they cover the whole year
                // regardless of the search text or department.
                UpdateKPIs(); ApplyFilter();
                UpdateStatus(_language == 0 ? $"{_allRows.Count} رصيد" : $"{_allRows.Count} balances", true);
            }
            catch(Exception ex) { UpdateStatus(ex.Message,false); }
        }

        private void UpdateKPIs()
        {
            if (_allRows == null) return;
            // The employee count is the number of distinct display names, so two employees with
            // the same name count once.
            txtK1.Text=_allRows.Select(r=>r.emp_name).Distinct().Count().ToString();
            // Example: two rows with entitled 21 and 14.5 give 35.5.
            txtK2.Text=_allRows.Sum(r=>r.ent_v).ToString("N1"); txtK3.Text=_allRows.Sum(r=>r.tak_v).ToString("N1");
            txtK4.Text=_allRows.Sum(r=>r.rem_v).ToString("N1"); txtK5.Text=_allRows.Sum(r=>r.pen_v).ToString("N1");
        }

        private void ApplyFilter()
        {
            if (_allRows == null) return;
            // The search text is read from the box on each call. An empty department Id, as in the
            // first combo option, matches every row.
            string q=txtSearch.Text?.Trim().ToLower()??"";string dId=cmbDept.SelectedValue?.ToString()??"";
            // A row must match the search on name or employee number, case-insensitively, and must
            // also belong to the selected department.
            _filtered=_allRows.Where(r=>(string.IsNullOrEmpty(q)||r.emp_name.ToLower().Contains(q)||r.emp_no.ToLower().Contains(q))&&(string.IsNullOrEmpty(dId)||r.dept_id==dId)).ToList();
            dgBalances.ItemsSource=_filtered;
        }

        private void TxtSearch_Changed(object s, TextChangedEventArgs e) => ApplyFilter();
        /// <summary>
        /// IsLoaded blocks the selection changes made while LoadFilters fills the combos, so the
        /// constructor's LoadData call is the only initial load. After that, a year change
        /// re-queries the database.
        /// </summary>
        private void CmbYear_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) LoadData(); }
        /// <summary>
        /// A department change needs no query, because dept_id is already on each loaded row.
        /// </summary>
        private void CmbDept_Changed(object s, SelectionChangedEventArgs e) { if (IsLoaded) ApplyFilter(); }
        private void BtnRefresh_Click(object s, RoutedEventArgs e) => LoadData();

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Prints _filtered, the rows currently shown after search and department
                // filtering.
                var _rows = _filtered; if (_rows == null || _rows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text;
                // The two sub-heading lines carry the five KPI labels and values as they stand on
                // screen.
                App.rep_sub_hed1 = $"{lblK1.Text}: {txtK1.Text} | {lblK2.Text}: {txtK2.Text} | {lblK3.Text}: {txtK3.Text}";
                App.rep_sub_hed2 = $"{lblK4.Text}: {txtK4.Text} | {lblK5.Text}: {txtK5.Text}";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i]=0; App.ssrep_cols_h[i]=-30; App.srep_cols[i]=""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i]=0; App.rep_cols_wl[i]=0; App.rep_cols_l2[i]=0; App.rep_cols_wl2[i]=0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i]=0;
                // Eight data columns are printed, and the adjustment column shown on screen is not
                // among them. Indices 9 through 26 are hidden by the loop below.
                int _repMax = 9;
                App.rep_cols[1]=colEmpNo.Header?.ToString()??"";
                App.rep_cols[2]=colEmpName.Header?.ToString()??"";
                App.rep_cols[3]=colType.Header?.ToString()??"";
                App.rep_cols[4]=colEntitled.Header?.ToString()??"";
                App.rep_cols[5]=colCarried.Header?.ToString()??"";
                App.rep_cols[6]=colTaken.Header?.ToString()??"";
                App.rep_cols[7]=colPending.Header?.ToString()??"";
                App.rep_cols[8]=colRemaining.Header?.ToString()??"";
                App.rep_cols_w[1]=2;
                App.rep_cols_w[2]=5;
                App.rep_cols_w[3]=3;
                App.rep_cols_w[4]=2;
                App.rep_cols_w[5]=2;
                App.rep_cols_w[6]=2;
                App.rep_cols_w[7]=2;
                App.rep_cols_w[8]=2;
                for (int _ri=_repMax;_ri<=26;_ri++) { App.rep_cols_h[_ri]=-10; App.rep_cols_w[_ri]=0; }
                int _cnt = _rows.Count+1;
                // Every data, signature and last-row array is reallocated with one slot beyond the
                // row count, clearing values left by an earlier report, although only data1 to
                // data8 are filled.
                App.data1=new string[_cnt]; App.data2=new string[_cnt]; App.data3=new string[_cnt]; App.data4=new string[_cnt]; App.data5=new string[_cnt]; App.data6=new string[_cnt]; App.data7=new string[_cnt]; App.data8=new string[_cnt]; App.data9=new string[_cnt]; App.data10=new string[_cnt]; App.data11=new string[_cnt]; App.data12=new string[_cnt]; App.data13=new string[_cnt]; App.data14=new string[_cnt]; App.data15=new string[_cnt]; App.data16=new string[_cnt]; App.data17=new string[_cnt]; App.data18=new string[_cnt]; App.data19=new string[_cnt]; App.data20=new string[_cnt]; App.data21=new string[_cnt]; App.data22=new string[_cnt]; App.data23=new string[_cnt]; App.data24=new string[_cnt]; App.data25=new string[_cnt]; App.data26=new string[_cnt];
                App.datasignature1=new string[_cnt]; App.datasignature2=new string[_cnt]; App.datasignature3=new string[_cnt]; App.datasignature4=new string[_cnt]; App.datasignature5=new string[_cnt]; App.datasignature6=new string[_cnt]; App.datasignature7=new string[_cnt]; App.datasignature8=new string[_cnt]; App.datasignature9=new string[_cnt]; App.datasignature10=new string[_cnt]; App.datasignature11=new string[_cnt]; App.datasignature12=new string[_cnt]; App.datasignature13=new string[_cnt]; App.datasignature14=new string[_cnt];
                App.datalast1=new string[_cnt]; App.datalast2=new string[_cnt]; App.datalast3=new string[_cnt]; App.datalast4=new string[_cnt]; App.datalast5=new string[_cnt]; App.datalast6=new string[_cnt]; App.datalast7=new string[_cnt]; App.datalast8=new string[_cnt]; App.datalast9=new string[_cnt]; App.datalast10=new string[_cnt]; App.datalast11=new string[_cnt]; App.datalast12=new string[_cnt]; App.datalast13=new string[_cnt]; App.datalast14=new string[_cnt];
                App.data_back_color=new System.Drawing.Color[_cnt]; App.data_Fore_color=new System.Drawing.Color[_cnt];
                for(int i=0;i<_rows.Count;i++)
                {
                    var r=_rows[i];
                    App.data1[i]=r.emp_no; App.data2[i]=r.emp_name;
                    // The printed values are the display strings, so carried and pending print a
                    // dash where the grid shows one.
                    App.data3[i]=r.leave_type; App.data4[i]=r.entitled; App.data5[i]=r.carried; App.data6[i]=r.taken;
                    App.data7[i]=r.pending; App.data8[i]=r.remaining;
                }
                App.ReportName = txtPageTitle.Text;
                var preview = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
}
            catch(Exception ex) { UpdateStatus(ex.Message,false); }
        }

        /// <summary>
        /// The help window is modal and owned by the window hosting this page.
        /// </summary>
        private void BtnHelp_Click(object s,RoutedEventArgs e){var h=new Work_Hub.Windows.LeaveBalHelpWindow(_language);h.ApplyTheme(_isDarkMode);h.Owner=Window.GetWindow(this);h.ShowDialog();}
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Closing is delegated to a desktop host's CloseCurrentPage; otherwise the page clears its
        /// parent ContentControl.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content=null; }
        /// <summary>
        /// Toast failures are ignored, so the status text and indicator always update.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch {}; txtStatus.Text=msg; statusIndicator.Fill=TB(ok?"#22C55E":"#EF4444"); }
        private SolidColorBrush TB(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Swaps the brushes under these keys in this page's Resources. _isDarkMode is kept so the
        /// preview and help windows open in the same theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) { _isDarkMode=isDarkMode; if(isDarkMode) { mainGrid.Background=TB("#0F172A");Resources["PageBackgroundBrush"]=TB("#0F172A");Resources["CardBackgroundBrush"]=TB("#1E293B");Resources["LabelForegroundBrush"]=TB("#94A3B8");Resources["ValueForegroundBrush"]=TB("#E2E8F0");Resources["BorderBrush"]=TB("#334155"); } else { mainGrid.Background=TB("#F1F5F9");Resources["PageBackgroundBrush"]=TB("#F1F5F9");Resources["CardBackgroundBrush"]=new SolidColorBrush(Colors.White);Resources["LabelForegroundBrush"]=TB("#64748B");Resources["ValueForegroundBrush"]=TB("#1E293B");Resources["BorderBrush"]=TB("#E2E8F0"); } }

        /// <summary>
        /// Language 0 means Arabic right-to-left, and any other value means English. These headers
        /// become the printed column titles, and the Ready text is replaced by the status message
        /// from LoadData.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text = "أرصدة الإجازات"; txtPageSubtitle.Text = "استحقاقات ومستخدم ومتبقي لكل موظف";
                lblK1.Text="موظفون"; lblK2.Text="مستحق"; lblK3.Text="مستخدم"; lblK4.Text="متبقي"; lblK5.Text="معلق";
                colEmpNo.Header="الرقم"; colEmpName.Header="الموظف"; colType.Header="النوع";
                colEntitled.Header="مستحق"; colCarried.Header="مرحّل"; colAdjust.Header="تعديل";
                colTaken.Header="مستخدم"; colPending.Header="معلق"; colRemaining.Header="متبقي";
                txtSearch.ToolTip="بحث"; txtStatus.Text="جاهز";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text="Leave Balances"; txtPageSubtitle.Text="Entitlements, used & remaining per employee";
                lblK1.Text="Employees"; lblK2.Text="Entitled"; lblK3.Text="Taken"; lblK4.Text="Remaining"; lblK5.Text="Pending";
                colEmpNo.Header="No"; colEmpName.Header="Employee"; colType.Header="Type";
                colEntitled.Header="Entitled"; colCarried.Header="Carried"; colAdjust.Header="Adjust";
                colTaken.Header="Taken"; colPending.Header="Pending"; colRemaining.Header="Remaining";
                txtSearch.ToolTip="Search"; txtStatus.Text="Ready";
            }
        }
    }
}
