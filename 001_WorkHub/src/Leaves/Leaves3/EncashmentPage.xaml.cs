/*
 * Shows leave encashment records in a filterable grid with per-status counters, and prints the
 * visible rows. The constructor checks access, localizes and themes the page, then calls LoadData.
 * LoadData runs LoadStats, which fills the counter texts from a grouped query, and then LoadGrid,
 * which turns each joined database row into an EncashRow in _allRows. ApplyFilter narrows _allRows
 * into _filtered using the status chip and the search text, and binds that list to the grid.
 * BtnPrint_Click copies _filtered, the column headers and the counter texts into static App report
 * fields, so the printout uses headers from ApplyLanguage and counters from LoadStats.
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
    /// One grid row. The *_display, status_text and brush properties are preformatted for binding,
    /// while days_encashed, total_amount, emp_code and status keep the raw values used for printing
    /// and filtering.
    /// </summary>
    public class EncashRow
    {
        public int Id { get; set; }
        public string encash_code { get; set; } = "";
        public string emp_name { get; set; } = "";
        public string leave_type { get; set; } = "";
        public int year { get; set; }
        public string days_display { get; set; } = "";
        public string amount_display { get; set; } = "";
        public string status_text { get; set; } = "";
        public SolidColorBrush status_bg { get; set; } = Brushes.Gray;
        public SolidColorBrush status_fg { get; set; } = Brushes.Black;
        public decimal days_encashed { get; set; }
        public decimal daily_rate { get; set; }
        public decimal total_amount { get; set; }
        public DateTime? payroll_month { get; set; }
        public string emp_code { get; set; } = "";
        public string leave_type_code { get; set; } = "";
        public string status { get; set; } = "";
    }

    public partial class EncashmentPage : UserControl, IThemeable
    {
        private int _language;
        private bool _isDarkMode;
        private List<EncashRow> _allRows = new();
        private List<EncashRow> _filtered = new();
        private string _statusFilter="", _searchText="";

        /// <summary>
        /// When RequireAccess returns false the constructor stops at once, so no language, theme or
        /// data is applied and the Loaded handler for button permissions is never attached.
        /// </summary>
        public EncashmentPage()
        {
            InitializeComponent();
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            if (!PermissionGate.RequireAccess(this, "leaves")) return;
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
            // Button permissions are applied on Loaded; the constructor itself only runs the
            // page-level access check.
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "leaves");
        }

        /// <summary>
        /// LoadStats and LoadGrid each catch their own exceptions, so the count message is still
        /// written afterwards and reports whatever _allRows holds at that point.
        /// </summary>
        private void LoadData() { try { LoadStats(); LoadGrid(); UpdateStatus(_language==0?$"{_allRows.Count} سجل":$"{_allRows.Count} items",true); } catch(Exception ex){UpdateStatus(ex.Message,false);} }

        private void LoadStats()
        {
            // Counters and totals start at zero, so a failed query or a status with no rows shows
            // 0. Only calculated and approved get an amount total, and rejected rows are not
            // counted.
            int c=0,a=0,p=0,d=0;decimal tc=0,ta=0;
            try
            {
                // Returns one row per status. ISNULL turns an all-null sum into 0, so
                // Convert.ToDecimal never receives DBNull.
                DataTable dt=DatabaseHelper.ExecuteQuery("SELECT status,COUNT(*) as c,ISNULL(SUM(total_amount),0) as t FROM leave_encashments GROUP BY status");
                // Example: the row ("approved", 3, 4500.75) sets a=3 and ta=4500.75. The approved
                // amount text then shows 4,501 under en-US, because N0 rounds away the fraction.
                foreach(DataRow r in dt.Rows){string s=r["status"]?.ToString()??"";int cn=Convert.ToInt32(r["c"]);decimal tot=Convert.ToDecimal(r["t"]);if(s=="calculated"){c=cn;tc=tot;}else if(s=="approved"){a=cn;ta=tot;}else if(s=="paid")p=cn;else if(s=="draft")d=cn;}
            }catch{}
            txtKCalc.Text=c.ToString();txtKAppr.Text=a.ToString();txtKPaid.Text=p.ToString();txtKDraft.Text=d.ToString();
            txtKCalcAmt.Text=tc.ToString("N0");txtKApprAmt.Text=ta.ToString("N0");
        }

        private void LoadGrid()
        {
            try
            {
                // Both name columns switch with _language, where 0 selects the Arabic columns.
                // These are column names spliced into the SQL, not values.
                string ltName=_language==0?"aname":"ename";string eName=_language==0?"e.full_name_ar":"e.full_name_en";
                // LEFT JOINs keep encashment rows whose employee or leave type is missing, giving
                // an empty emp_name or leave_type. Newest records come first by created_at.
                string sql=$@"SELECT le.*,{eName} as ename,lt.{ltName} as ltname
                    FROM leave_encashments le
                    LEFT JOIN employees e ON le.emp_code=e.emp_code
                    LEFT JOIN leave_types lt ON le.leave_type_code=lt.code
                    ORDER BY le.created_at DESC";
                DataTable dt=DatabaseHelper.ExecuteQuery(sql);
                // _allRows is replaced before the loop. If a Convert call throws on a null Id,
                // year or amount column, the catch reports the message and ApplyFilter is skipped.
                // The grid then keeps its previous list, while _allRows holds only the rows read
                // so far.
                _allRows=new List<EncashRow>();
                foreach(DataRow r in dt.Rows)
                {
                    SolidColorBrush bg,fg;string st=r["status"]?.ToString()??"";
                    GetStatus(st,out bg,out fg);
                    // The display strings format the raw column object with N1, so 2.5 days shows
                    // as 2.5 and an amount of 1200 as 1,200.0 under en-US. payroll_month stays
                    // null when the column is DBNull.
                    _allRows.Add(new EncashRow{Id=Convert.ToInt32(r["Id"]),encash_code=r["encash_code"]?.ToString()??"",
                        emp_name=r["ename"]?.ToString()??"",emp_code=r["emp_code"]?.ToString()??"",leave_type=r["ltname"]?.ToString()??"",
                        leave_type_code=r["leave_type_code"]?.ToString()??"",year=Convert.ToInt32(r["year"]),
                        days_display=$"{r["days_encashed"]:N1}",days_encashed=Convert.ToDecimal(r["days_encashed"]),
                        daily_rate=Convert.ToDecimal(r["daily_rate"]),total_amount=Convert.ToDecimal(r["total_amount"]),
                        amount_display=$"{r["total_amount"]:N1}",payroll_month=r["payroll_month"]==DBNull.Value?null:Convert.ToDateTime(r["payroll_month"]),
                        status=st,status_text=GetStatusText(st),status_bg=bg,status_fg=fg});
                }
                ApplyFilter();
            }  catch(Exception ex){UpdateStatus(ex.Message,false);}
        }

        /// <summary>
        /// Maps a status to a badge background and foreground. Calculated, approved, paid and
        /// rejected each get their own pair, while draft and any unrecognized status share the gray
        /// default.
        /// </summary>
        private void GetStatus(string st,out SolidColorBrush bg,out SolidColorBrush fg)
        {
            switch(st){case"calculated":bg=TB("#E0E7FF");fg=TB("#3730A3");break;case"approved":bg=TB("#D1FAE5");fg=TB("#065F46");break;case"paid":bg=TB("#DCFCE7");fg=TB("#166534");break;case"rejected":bg=TB("#FEE2E2");fg=TB("#991B1B");break;default:bg=TB("#F3F4F6");fg=TB("#6B7280");break;}
        }

        /// <summary>
        /// Returns the localized label for a status; a status outside the five known values is
        /// shown as its raw database text.
        /// </summary>
        private string GetStatusText(string s) { switch(s){case"draft":return _language==0?"مسودة":"Draft";case"calculated":return _language==0?"محسوب":"Calculated";case"approved":return _language==0?"معتمد":"Approved";case"paid":return _language==0?"مدفوع":"Paid";case"rejected":return _language==0?"مرفوض":"Rejected";default:return s;} }

        /// <summary>
        /// The status condition and the search condition must both hold, and an empty filter or
        /// empty search switches its condition off. _searchText is already trimmed and lower-cased,
        /// so only the row fields are lowered here. Example: status "paid" with search "e01" keeps
        /// paid rows whose name, encash_code or emp_code contains "e01" in any case.
        /// </summary>
        private void ApplyFilter()
        {
            if(_allRows==null)return;
            _filtered=_allRows.Where(r=>(string.IsNullOrEmpty(_statusFilter)||r.status==_statusFilter)&&(string.IsNullOrEmpty(_searchText)||r.emp_name.ToLower().Contains(_searchText)||r.encash_code.ToLower().Contains(_searchText)||r.emp_code.ToLower().Contains(_searchText))).ToList();
            // A new list is assigned on every call, so the grid rebinds rather than updating in
            // place.
            dgEncash.ItemsSource=_filtered;
        }

        private void BtnFilter_Click(object sender,RoutedEventArgs e)
        {
            // The chip's Tag holds the status value; a button with no Tag yields "".
            var b=sender as Button;var st=b?.Tag?.ToString()??"";
            // Clicking the active chip again clears the filter. With _statusFilter "paid",
            // clicking Paid sets it to "", while clicking Approved sets "approved".
            _statusFilter=(_statusFilter==st)?"":st;
            foreach(var x in new[]{btnAll,btnCalc,btnAppr,btnPaid,btnDraft,btnReject})
            {
                var tag=x.Tag?.ToString()??"";
                // Only a chip whose Tag equals a non-empty filter gets the active style, so a chip
                // with an empty Tag never shows as active.
                if(tag==_statusFilter&& _statusFilter !="")x.Style=(Style)FindResource("FilterActiveStyle");
                else x.Style=(Style)FindResource("FilterChipStyle");
            }
            ApplyFilter();
        }

        /// <summary>
        /// The text is stored trimmed and lower-cased so ApplyFilter can compare it against
        /// lower-cased row fields.
        /// </summary>
        private void TxtSearch_Changed(object s,TextChangedEventArgs e){_searchText=txtSearch.Text?.Trim().ToLower()??"";ApplyFilter();}

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Prints _filtered, so the report holds exactly the rows currently shown after
                // status and search filtering.
                var _rows = _filtered; if (_rows == null || _rows.Count == 0) { UpdateStatus(_language == 0 ? "لا توجد بيانات" : "No data", false); return; }
                // The report layout travels through static App fields that PrintPreviewWindow
                // reads. The fields an earlier report may have set are therefore reset below
                // before the new values are written.
                App.doc_orin = "1"; App.rep_hed1 = txtPageTitle.Text;
                App.rep_sub_hed1 = $"{lblKCalc.Text}: {txtKCalc.Text} | {lblKAppr.Text}: {txtKAppr.Text} | {lblKPaid.Text}: {txtKPaid.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i]=0; App.ssrep_cols_h[i]=-30; App.srep_cols[i]=""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i]=0; App.rep_cols_wl[i]=0; App.rep_cols_l2[i]=0; App.rep_cols_wl2[i]=0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i]=0;
                // Columns 1 to 7 carry data. The loop below hides every column index from _repMax
                // through 26 with a -10 header value and zero width.
                int _repMax = 8;
                App.rep_cols[1]=colCode.Header?.ToString()??"";
                App.rep_cols[2]=colEmp.Header?.ToString()??"";
                App.rep_cols[3]=colType.Header?.ToString()??"";
                App.rep_cols[4]=colYear.Header?.ToString()??"";
                App.rep_cols[5]=colDays.Header?.ToString()??"";
                App.rep_cols[6]=colAmount.Header?.ToString()??"";
                App.rep_cols[7]=colStatus.Header?.ToString()??"";
                App.rep_cols_w[1]=2;
                App.rep_cols_w[2]=4;
                App.rep_cols_w[3]=3;
                App.rep_cols_w[4]=2;
                App.rep_cols_w[5]=1;
                App.rep_cols_w[6]=2;
                App.rep_cols_w[7]=2;
                for (int _ri=_repMax;_ri<=26;_ri++) { App.rep_cols_h[_ri]=-10; App.rep_cols_w[_ri]=0; }
                int _cnt = _rows.Count+1;
                // All data, signature and last-row arrays are reallocated, clearing values left by
                // an earlier report, although only data1 to data7 are filled. Each array has one
                // slot more than the row count.
                App.data1=new string[_cnt]; App.data2=new string[_cnt]; App.data3=new string[_cnt]; App.data4=new string[_cnt]; App.data5=new string[_cnt]; App.data6=new string[_cnt]; App.data7=new string[_cnt]; App.data8=new string[_cnt]; App.data9=new string[_cnt]; App.data10=new string[_cnt]; App.data11=new string[_cnt]; App.data12=new string[_cnt]; App.data13=new string[_cnt]; App.data14=new string[_cnt]; App.data15=new string[_cnt]; App.data16=new string[_cnt]; App.data17=new string[_cnt]; App.data18=new string[_cnt]; App.data19=new string[_cnt]; App.data20=new string[_cnt]; App.data21=new string[_cnt]; App.data22=new string[_cnt]; App.data23=new string[_cnt]; App.data24=new string[_cnt]; App.data25=new string[_cnt]; App.data26=new string[_cnt];
                App.datasignature1=new string[_cnt]; App.datasignature2=new string[_cnt]; App.datasignature3=new string[_cnt]; App.datasignature4=new string[_cnt]; App.datasignature5=new string[_cnt]; App.datasignature6=new string[_cnt]; App.datasignature7=new string[_cnt]; App.datasignature8=new string[_cnt]; App.datasignature9=new string[_cnt]; App.datasignature10=new string[_cnt]; App.datasignature11=new string[_cnt]; App.datasignature12=new string[_cnt]; App.datasignature13=new string[_cnt]; App.datasignature14=new string[_cnt];
                App.datalast1=new string[_cnt]; App.datalast2=new string[_cnt]; App.datalast3=new string[_cnt]; App.datalast4=new string[_cnt]; App.datalast5=new string[_cnt]; App.datalast6=new string[_cnt]; App.datalast7=new string[_cnt]; App.datalast8=new string[_cnt]; App.datalast9=new string[_cnt]; App.datalast10=new string[_cnt]; App.datalast11=new string[_cnt]; App.datalast12=new string[_cnt]; App.datalast13=new string[_cnt]; App.datalast14=new string[_cnt];
                App.data_back_color=new System.Drawing.Color[_cnt]; App.data_Fore_color=new System.Drawing.Color[_cnt];
                for(int i=0;i<_rows.Count;i++)
                {
                    var r=_rows[i];
                    // The employee cell combines name and code, e.g. "name (E001)". Days and
                    // amount are reformatted from the raw decimals with N1 rather than copied from
                    // the display strings.
                    App.data1[i]=r.encash_code; App.data2[i]=$"{r.emp_name} ({r.emp_code})";
                    App.data3[i]=r.leave_type; App.data4[i]=r.year.ToString(); App.data5[i]=r.days_encashed.ToString("N1");
                    App.data6[i]=r.total_amount.ToString("N1"); App.data7[i]=r.status_text;
                }
                App.ReportName = txtPageTitle.Text;
                var preview = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
}
            catch(Exception ex){UpdateStatus(ex.Message,false);}
        }

        /// <summary>
        /// The help window is modal and owned by the application's main window.
        /// </summary>
        private void BtnHelp_Click(object s,RoutedEventArgs e){var h=new Work_Hub.Windows.LeaveEncHelpWindow(_language);h.ApplyTheme(_isDarkMode);h.Owner=Application.Current.MainWindow;h.ShowDialog();}
        /// <summary>
        /// Minimize only collapses this control; it stays in its host with its data.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside a desktop window, closing is delegated to CloseCurrentPage. Otherwise the page
        /// removes itself by clearing its ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e) { if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage(); else if (Parent is ContentControl cc) cc.Content=null; }
        /// <summary>
        /// Toast failures are ignored, so the status text and the green or red indicator are always
        /// updated.
        /// </summary>
        private void UpdateStatus(string msg, bool ok) { try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch {}; txtStatus.Text=msg;statusIndicator.Fill=TB(ok?"#22C55E":"#EF4444"); }
        /// <summary>
        /// Parses a hex color and returns a new brush on every call.
        /// </summary>
        private SolidColorBrush TB(string hex)=>new((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Replaces the brushes stored under these keys in this page's own Resources. _isDarkMode
        /// is kept so the print preview and help windows open in the same theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode) { _isDarkMode=isDarkMode;if(isDarkMode){mainGrid.Background=TB("#0F172A");Resources["PageBackgroundBrush"]=TB("#0F172A");Resources["CardBackgroundBrush"]=TB("#1E293B");Resources["LabelForegroundBrush"]=TB("#94A3B8");Resources["ValueForegroundBrush"]=TB("#E2E8F0");Resources["BorderBrush"]=TB("#334155");}else{mainGrid.Background=TB("#F1F5F9");Resources["PageBackgroundBrush"]=TB("#F1F5F9");Resources["CardBackgroundBrush"]=new SolidColorBrush(Colors.White);Resources["LabelForegroundBrush"]=TB("#64748B");Resources["ValueForegroundBrush"]=TB("#1E293B");Resources["BorderBrush"]=TB("#E2E8F0");} }

        /// <summary>
        /// Language 0 switches the page to Arabic right-to-left text, and any other value to
        /// English. The column headers set here also become the printed column titles.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language == 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
                txtPageTitle.Text="طلبات الاستثمار/التعويض"; txtPageSubtitle.Text="استثمار الإجازات والتعويض النقدي";
                lblKCalc.Text="محسوب"; lblKAppr.Text="معتمد"; lblKPaid.Text="مدفوع"; lblKDraft.Text="مسودة";
                btnAll.Content="الكل";btnCalc.Content="محسوب";btnAppr.Content="معتمد";btnPaid.Content="مدفوع";btnDraft.Content="مسودة";btnReject.Content="مرفوض";
                colCode.Header="الرقم";colEmp.Header="الموظف";colType.Header="النوع";colYear.Header="السنة";colDays.Header="الأيام";colAmount.Header="المبلغ (د.م)";colStatus.Header="الحالة";
                txtSearch.ToolTip="بحث...";
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                txtPageTitle.Text="Encashment Requests"; txtPageSubtitle.Text="Leave encashment & monetary compensation";
                lblKCalc.Text="Calculated"; lblKAppr.Text="Approved"; lblKPaid.Text="Paid"; lblKDraft.Text="Draft";
                btnAll.Content="All";btnCalc.Content="Calc";btnAppr.Content="Approved";btnPaid.Content="Paid";btnDraft.Content="Draft";btnReject.Content="Rejected";
                colCode.Header="Code";colEmp.Header="Employee";colType.Header="Type";colYear.Header="Year";colDays.Header="Days";colAmount.Header="Amount (MAD)";colStatus.Header="Status";
                txtSearch.ToolTip="Search...";
            }
        }
    }
}
