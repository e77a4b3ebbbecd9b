/*
 * Builds a yearly sales-rep evaluation report: the user picks a year, a month range, an optional
 * rep and, where offered, a company, and GenerateReport queries rep_evaluations with those filters
 * into the _items collection bound to the grid. After each load, UpdateDashboard counts the rows
 * per grade band by each item's Total. BtnPrint_Click copies the same rows and the dashboard
 * counts into static App report fields and then opens the print preview. The constructor sets
 * language and theme, fills the combos, and binds the grid, but only once the report permission
 * check passes. ApplyTheme and ApplyLanguage only swap resources and labels; neither reloads data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;

namespace Work_Hub.salesreps.salesreps4
{
    public partial class RepEvaluationReportPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Stays as the single ItemsSource of dgData: GenerateReport clears and refills it rather
        /// than replacing it, so the grid binding set in the constructor stays valid.
        /// </summary>
        private readonly ObservableCollection<EvalReportItem> _items = new();
        private int _language;
        private bool _isDarkMode;

        public RepEvaluationReportPage()
        {
            InitializeComponent();
            // When the permission check fails, the constructor returns here, so no combos are
            // filled, no labels are set and the grid is never bound; button permissions are
            // applied on Loaded only when access is granted.
            if (!Services.PermissionGate.RequireReportAccess(this, "salesreps", true)) return; Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, @"salesreps");
            _language = App.Language; _isDarkMode = App.IsDarkMode;
            // Set before any EvalReportItem is created so the items' display text follows the page
            // language.
            EvalReportItem.SetLanguage(_language);
            txtYear.Text = DateTime.Today.Year.ToString();
            // LoadCombos runs before ApplyLanguage, so the rep combo's "All" entry gets its text
            // from _language directly rather than from ApplyLanguage.
            LoadCombos(); LoadSubsidiaries(); ApplyLanguage(); ApplyTheme(_isDarkMode);
            dgData.ItemsSource = _items;
        }

        /// <summary>
        /// Set by LoadSubsidiaries and passed to every SubsidiaryFilter call in GenerateReport, so
        /// the query adds the company join, column and filter only when this flag is true.
        /// </summary>
        private bool _hasSub;
        private void LoadSubsidiaries()
        {
            // Load returns the company list, whether to show the company filter, and whether
            // company filtering applies; the last two are kept separate so filtering can apply
            // even while the combo is hidden.
            var (subs, show, has) = Services.SubsidiaryFilter.Load(_language);
            _hasSub = has;
            cmbSubsidiary.ItemsSource = subs;
            cmbSubsidiary.DisplayMemberPath = "Name"; cmbSubsidiary.SelectedValuePath = "Id";
            cmbSubsidiary.SelectedIndex = 0;
            var v = show ? Visibility.Visible : Visibility.Collapsed;
            lblFilterSubsidiary.Visibility = v; cmbSubsidiary.Visibility = v;
            // The company grid column follows the same visibility as the filter; the null check
            // keeps this from throwing if the column does not exist.
            if (colSubsidiary != null) colSubsidiary.Visibility = v;
            lblFilterSubsidiary.Text = _language == 0 ? "الشركة:" : "Company:";
        }

        private void LoadCombos()
        {
            var months = new List<KeyValuePair<int,string>>();
            for (int i=1;i<=12;i++) months.Add(new KeyValuePair<int,string>(i, i.ToString()));
            // Each month combo gets its own copy of the list; the defaults 1 and 12 make the first
            // report cover the whole year.
            cmbMonthFrom.ItemsSource = new List<KeyValuePair<int,string>>(months);
            cmbMonthFrom.DisplayMemberPath="Value"; cmbMonthFrom.SelectedValuePath="Key"; cmbMonthFrom.SelectedValue=1;
            cmbMonthTo.ItemsSource = new List<KeyValuePair<int,string>>(months);
            cmbMonthTo.DisplayMemberPath="Value"; cmbMonthTo.SelectedValuePath="Key"; cmbMonthTo.SelectedValue=12;

            try
            {
                // The name column is chosen by language, and ISNULL falls back to the English name
                // when the localized one is empty in the database.
                string n = _language==0 ? "full_name_ar" : "full_name_en";
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT sr.emp_code, ISNULL(e.{n}, e.full_name_en) AS ename
                    FROM sales_reps sr
                    LEFT JOIN employees e ON sr.emp_code = e.emp_code
                    WHERE sr.is_deleted=0
                    ORDER BY sr.emp_code");
                // The empty key at index 0 stands for all reps; GenerateReport treats an empty
                // selected value as no rep filter.
                var repList = new List<KeyValuePair<string,string>>{ new KeyValuePair<string,string>("", _language==0?"— الكل —":"— All —") };
                foreach (DataRow r in dt.Rows)
                {
                    // Codes are trimmed so the selected key matches rep_id values when it is
                    // compared in GenerateReport's filter.
                    string code = r["emp_code"]?.ToString()?.Trim() ?? "";
                    repList.Add(new KeyValuePair<string,string>(code, code + " - " + (r["ename"]?.ToString()?.Trim() ?? "")));
                }
                cmbFilterRep.ItemsSource = repList;
                cmbFilterRep.DisplayMemberPath="Value"; cmbFilterRep.SelectedValuePath="Key"; cmbFilterRep.SelectedIndex=0;
            }
            catch { }
        }

        private void BtnGenerate_Click(object s, RoutedEventArgs e) => GenerateReport();

        private void GenerateReport()
        {
            // Cleared before the try, so a failed query leaves the grid empty rather than showing
            // the previous results.
            _items.Clear();
            try
            {
                // A year that does not parse falls back to the current year; for example "20x5"
                // becomes the year of today's date.
                int year = int.TryParse(txtYear.Text, out var y) ? y : DateTime.Today.Year;
                // SelectedValue is a boxed int from the KeyValuePair key; with no selection the
                // range defaults to 1 through 12. If From is later than To, BETWEEN matches
                // nothing and the report is empty.
                int mf = cmbMonthFrom.SelectedValue is int f ? f : 1;
                int mt = cmbMonthTo.SelectedValue is int t ? t : 12;
                string repId = cmbFilterRep.SelectedValue?.ToString()?.Trim() ?? "";

                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                string territoryCol = _language == 0 ? "aname" : "ename";
                // The rep code is placed inside an N'…' literal with each single quote doubled, so
                // a code such as O'Neil is written as O''Neil.
                string filterR = string.IsNullOrEmpty(repId) ? "" : " AND re.rep_id = N'" + repId.Replace("'", "''") + "'";
                string subId = cmbSubsidiary.SelectedValue as string ?? "";
                // The company condition is built against the employees alias "e" and appended
                // after the rep condition, so both filters apply together.
                filterR += Services.SubsidiaryFilter.Where(subId, _hasSub, "e");

                // The LEFT JOINs keep an evaluation even when its employee, rep or territory row
                // is missing; the name then comes out NULL and the territory as an empty string.
                // Rows are ordered by rep name, then by month.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT re.rep_id, re.eval_year, re.eval_month,
                           re.commitment, re.visit_score, re.achievement_score,
                           re.communication, re.appearance, re.knowledge,
                           ISNULL(e.{nameCol},  e.full_name_en) AS rep_name,
                           ISNULL(tr.{territoryCol}, '')             AS territory_name
                           {Services.SubsidiaryFilter.Select(_hasSub, territoryCol)}
                    FROM rep_evaluations re
                    LEFT JOIN employees   e  ON re.rep_id       = e.emp_code
                    LEFT JOIN sales_reps  sr ON re.rep_id       = sr.emp_code
                    LEFT JOIN territories tr ON sr.territory_id = tr.code
                    {Services.SubsidiaryFilter.Join(_hasSub)}
                    WHERE re.eval_year={year}
                      AND re.eval_month BETWEEN {mf} AND {mt}
                      AND re.is_deleted=0
                    {filterR}
                    ORDER BY rep_name, re.eval_month");

                // NULL scores become 0, so a partly filled evaluation still appears with a lower
                // total. The company name is read only when the company select added that column.
                foreach (DataRow r in dt.Rows)
                    _items.Add(new EvalReportItem
                    {
                        RepName          = r["rep_name"]?.ToString()?.Trim() ?? "",
                        TerritoryName    = r["territory_name"]?.ToString()?.Trim() ?? "",
                        SubsidiaryName   = r.Table.Columns.Contains("subsidiary_name") ? (r["subsidiary_name"]?.ToString()?.Trim() ?? "") : "",
                        EvalYear         = Convert.ToInt32(r["eval_year"]),
                        EvalMonth        = Convert.ToInt32(r["eval_month"]),
                        Commitment       = r["commitment"]        != DBNull.Value ? Convert.ToInt32(r["commitment"])        : 0,
                        VisitScore       = r["visit_score"]       != DBNull.Value ? Convert.ToInt32(r["visit_score"])       : 0,
                        AchievementScore = r["achievement_score"] != DBNull.Value ? Convert.ToInt32(r["achievement_score"]) : 0,
                        Communication    = r["communication"]     != DBNull.Value ? Convert.ToInt32(r["communication"])     : 0,
                        Appearance       = r["appearance"]        != DBNull.Value ? Convert.ToInt32(r["appearance"])        : 0,
                        Knowledge        = r["knowledge"]         != DBNull.Value ? Convert.ToInt32(r["knowledge"])         : 0,
                    });

                // The dashboard and count are refreshed only after a successful load; on an
                // exception only the status text changes.
                UpdateDashboard();
                txtRecordsCount.Text = _language == 0 ? $"{_items.Count} تقييم" : $"{_items.Count} evaluations";
                UpdateStatus(_language == 0 ? "تم الإنشاء" : "Generated", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The four bands are contiguous (below 30, 30 to under 40, 40 to under 50, 50 and up), so
        /// each item falls in exactly one band and the four counts add up to the total. For
        /// example, a Total of 45 counts as Very Good and 50 as Excellent.
        /// </summary>
        private void UpdateDashboard()
        {
            txtTotalEvals.Text = _items.Count.ToString();
            txtExcellent.Text  = _items.Count(x => x.Total >= 50).ToString();
            txtVeryGood.Text   = _items.Count(x => x.Total >= 40 && x.Total < 50).ToString();
            txtGood.Text       = _items.Count(x => x.Total >= 30 && x.Total < 40).ToString();
            txtPoor.Text       = _items.Count(x => x.Total < 30).ToString();
        }

        /// <summary>
        /// The help window is opened modally and owned by the host window, using the page's current
        /// language and theme.
        /// </summary>
        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var h = new Windows.RepEvaluationReportHelpWindow(_language);
            h.ApplyTheme(_isDarkMode);
            h.Owner = Window.GetWindow(this);
            h.ShowDialog();
        }

        private void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            try
            {
                // With no rows, printing stops here with a failure status and the App report
                // fields are left unchanged.
                if (_items.Count == 0) { UpdateStatus(_language==0?"لا توجد بيانات":"No data", false); return; }
                App.rep_hed1 = txtPageTitle.Text + " — " + txtYear.Text;
                // The sub-header reuses the dashboard labels and counts as they are shown, so it
                // reflects the last generated report.
                App.rep_sub_hed1 = $"{lblExcellent.Text}: {txtExcellent.Text} | {lblVeryGood.Text}: {txtVeryGood.Text} | {lblGood.Text}: {txtGood.Text} | {lblPoor.Text}: {txtPoor.Text}";
                App.rep_sub_hed2 = ""; App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";

                // Every shared column slot is first reset to fixed starting values so that
                // settings left by another report do not carry into this print; only slots 1 to 10
                // are then set.
                for (int i=1;i<=9;i++) App.rep_cols_w[i]=0;
                for (int i=0;i<=20;i++){App.ssrep_cols_w[i]=0;App.ssrep_cols_h[i]=-30;App.srep_cols[i]="";}
                for (int i=0;i<=2;i++){App.rep_cols_l[i]=0;App.rep_cols_wl[i]=0;App.rep_cols_l2[i]=0;App.rep_cols_wl2[i]=0;}
                for (int i=1;i<=9;i++) App.rep_cols_h[i]=0;
                for (int i=10;i<=26;i++){App.rep_cols_h[i]=-10;App.rep_cols_w[i]=0;}

                App.doc_orin="1";
                App.rep_cols_w[1]=6;App.rep_cols_w[2]=3;
                App.rep_cols_w[3]=1.5;App.rep_cols_w[4]=1.5;App.rep_cols_w[5]=1.5;
                App.rep_cols_w[6]=1.5;App.rep_cols_w[7]=1.5;App.rep_cols_w[8]=1.5;App.rep_cols_w[9]=1.5;
                // Slot 10 is among the range reset to -10 just above and is set back to 0 here,
                // together with a width, so the grade column is included.
                App.rep_cols_w[10]=2;App.rep_cols_h[10]=0;

                App.rep_cols[1]=colRepName.Header?.ToString()??"";
                App.rep_cols[2]=colPeriod.Header?.ToString()??"";
                App.rep_cols[3]="الالتزام"; App.rep_cols[4]="الزيارات"; App.rep_cols[5]="الإنجاز";
                App.rep_cols[6]="التواصل"; App.rep_cols[7]="المظهر";
                App.rep_cols[8]="المعرفة";
                App.rep_cols[9]=colTotal.Header?.ToString()??"";
                App.rep_cols[10]=colGrade.Header?.ToString()??"";

                // Each array holds one slot more than the row count; only indices 0 to Count-1 are
                // filled below.
                int N = _items.Count+1;
                App.data1=new string[N];App.data2=new string[N];App.data3=new string[N];App.data4=new string[N];
                App.data5=new string[N];App.data6=new string[N];App.data7=new string[N];App.data8=new string[N];
                App.data9=new string[N];App.data10=new string[N];App.data11=new string[N];App.data12=new string[N];
                App.data13=new string[N];App.data14=new string[N];App.data15=new string[N];App.data16=new string[N];
                App.data17=new string[N];App.data18=new string[N];App.data19=new string[N];App.data20=new string[N];
                App.data21=new string[N];App.data22=new string[N];App.data23=new string[N];App.data24=new string[N];
                App.data25=new string[N];App.data26=new string[N];
                App.datasignature1=new string[N];App.datasignature2=new string[N];App.datasignature3=new string[N];
                App.datasignature4=new string[N];App.datasignature5=new string[N];App.datasignature6=new string[N];
                App.datasignature7=new string[N];App.datasignature8=new string[N];App.datasignature9=new string[N];
                App.datasignature10=new string[N];App.datasignature11=new string[N];App.datasignature12=new string[N];
                App.datasignature13=new string[N];App.datasignature14=new string[N];
                App.datalast1=new string[N];App.datalast2=new string[N];App.datalast3=new string[N];App.datalast4=new string[N];
                App.datalast5=new string[N];App.datalast6=new string[N];App.datalast7=new string[N];App.datalast8=new string[N];
                App.datalast9=new string[N];App.datalast10=new string[N];App.datalast11=new string[N];App.datalast12=new string[N];
                App.datalast13=new string[N];App.datalast14=new string[N];
                // The per-row colour arrays are allocated but not set, so every row keeps the
                // default Color value.
                App.data_back_color=new System.Drawing.Color[N];App.data_Fore_color=new System.Drawing.Color[N];

                // data1 to data10 line up with column headers 1 to 10 set above; data11 and later,
                // and the signature and last-row arrays, stay empty.
                for (int i=0;i<_items.Count;i++)
                {
                    App.data1[i]=_items[i].RepName;
                    App.data2[i]=_items[i].PeriodDisplay;
                    App.data3[i]=_items[i].Commitment.ToString();
                    App.data4[i]=_items[i].VisitScore.ToString();
                    App.data5[i]=_items[i].AchievementScore.ToString();
                    App.data6[i]=_items[i].Communication.ToString();
                    App.data7[i]=_items[i].Appearance.ToString();
                    App.data8[i]=_items[i].Knowledge.ToString();
                    App.data9[i]=_items[i].TotalDisplay;
                    App.data10[i]=_items[i].GradeDisplay;
                }

                App.ReportName = txtPageTitle.Text;
                // Every App field above is set before the modal preview opens.
                var pw=new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text); pw.ApplyTheme(_isDarkMode); pw.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Only hides the page; its data and state stay as they are until it is shown again.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) { this.Visibility = Visibility.Collapsed; }

        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            // Inside the desktop window, that window closes the page; otherwise the page detaches
            // itself by clearing the hosting ContentControl's content.
            if (Window.GetWindow(this) is desktop desk) desk.CloseCurrentPage();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failure in the toast is ignored so that the status text and indicator below still
            // update.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // One fixed colour marks success and another marks failure.
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ok?"#22C55E":"#EF4444"));
        }

        /// <summary>
        /// Called from the constructor and also from outside through IThemeable; it stores the mode
        /// so that help and print windows opened later use the same theme.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background=B("#0F172A");
                // Brushes are replaced in the page's Resources by key, so XAML elements that
                // reference these keys dynamically pick up the new palette.
                Resources["PageBackgroundBrush"]=B("#0F172A");Resources["CardBackgroundBrush"]=B("#1E293B");
                Resources["GridHeaderBrush"]=B("#334155");Resources["LabelForegroundBrush"]=B("#94A3B8");
                Resources["ValueForegroundBrush"]=B("#E2E8F0");Resources["GridRowBrush"]=B("#1E293B");
                Resources["GridAltRowBrush"]=B("#273548");Resources["GridTextBrush"]=B("#E2E8F0");
                Resources["InputBackgroundBrush"]=B("#334155");Resources["InputBorderBrush"]=B("#475569");
            }
            else
            {
                mainGrid.Background=B("#F1F5F9");
                Resources["PageBackgroundBrush"]=B("#F1F5F9");Resources["CardBackgroundBrush"]=System.Windows.Media.Brushes.White;
                Resources["GridHeaderBrush"]=B("#475569");Resources["LabelForegroundBrush"]=B("#64748B");
                Resources["ValueForegroundBrush"]=B("#1E293B");Resources["GridRowBrush"]=System.Windows.Media.Brushes.White;
                Resources["GridAltRowBrush"]=B("#F8FAFC");Resources["GridTextBrush"]=B("#1E293B");
                Resources["InputBackgroundBrush"]=B("#F8FAFC");Resources["InputBorderBrush"]=B("#CBD5E1");
            }
            // The grid items are refreshed so that existing rows are redrawn with the new row and
            // text brushes.
            dgData.Items.Refresh();
        }

        /// <summary>
        /// Throws if the string is not a colour the converter can parse; every caller passes a
        /// fixed hex literal.
        /// </summary>
        private SolidColorBrush B(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Language 0 switches the page to right-to-left with Arabic text; any other value gives
        /// left-to-right English. The grade ranges in the labels match the thresholds in
        /// UpdateDashboard.
        /// </summary>
        private void ApplyLanguage()
        {
            if (_language==0)
            {
                FlowDirection=FlowDirection.RightToLeft;
                txtPageTitle.Text="تقرير تقييم المندوبين";
                txtPageSubtitle.Text="ملخص التقييمات الدورية مع تفصيل المعايير والتقدير";
                lblGridTitle.Text="سجل التقييمات"; txtStatus.Text="جاهز";
                lblYear.Text="📅 السنة:"; lblMonthFrom.Text="📅 من شهر:"; lblMonthTo.Text="📅 إلى شهر:"; lblFilterRep.Text="👤 المندوب:";
                txtGenerateBtn.Text="إنشاء";
                lblTotalEvals.Text="تقييمات"; lblExcellent.Text="ممتاز (≥50)"; lblVeryGood.Text="جيد جداً (40-49)";
                lblGood.Text="جيد (30-39)"; lblPoor.Text="ضعيف (<30)";
                colRepName.Header="المندوب";colSubsidiary.Header="الشركة";colTerritory.Header="المنطقة"; colPeriod.Header="الفترة";
                colCommitment.Header="📋 الالتزام"; colVisitScore.Header="📍 الزيارات"; colAchievement.Header="🎯 الإنجاز";
                colCommunication.Header="💬 التواصل"; colAppearance.Header="👔 المظهر"; colKnowledge.Header="📚 المعرفة";
                colTotal.Header="المجموع"; colGrade.Header="التقدير";
                txtHint.Text="💡 6 معايير × 10 = 60 | ⭐ ممتاز ≥50 | 🟢 جيد جداً ≥40 | 🟡 جيد ≥30 | 🔴 ضعيف <30";
            }
            else
            {
                FlowDirection=FlowDirection.LeftToRight;
                txtPageTitle.Text="Rep Evaluation Report";
                txtPageSubtitle.Text="Periodic evaluation summary with criteria breakdown and grades";
                lblGridTitle.Text="Evaluation Records"; txtStatus.Text="Ready";
                lblYear.Text="📅 Year:"; lblMonthFrom.Text="📅 From:"; lblMonthTo.Text="📅 To:"; lblFilterRep.Text="👤 Rep:";
                txtGenerateBtn.Text="Generate";
                lblTotalEvals.Text="Evaluations"; lblExcellent.Text="Excellent (≥50)"; lblVeryGood.Text="Very Good (40-49)";
                lblGood.Text="Good (30-39)"; lblPoor.Text="Poor (<30)";
                colRepName.Header="Rep";colSubsidiary.Header="Company";colTerritory.Header="Territory"; colPeriod.Header="Period";
                colCommitment.Header="📋 Commit"; colVisitScore.Header="📍 Visits"; colAchievement.Header="🎯 Achieve";
                colCommunication.Header="💬 Comm"; colAppearance.Header="👔 Appear"; colKnowledge.Header="📚 Know";
                colTotal.Header="Total"; colGrade.Header="Grade";
                txtHint.Text="💡 6 criteria × 10 = 60 | ⭐ Excellent ≥50 | 🟢 Very Good ≥40 | 🟡 Good ≥30 | 🔴 Poor <30";
            }
        }
    }
}
