/*
 * Lists each sponsor that has active employees, showing how many of them fall under Qatari law, a
 * capacity of 5% of that count, how many require an exit permit, and whether that usage exceeds
 * the capacity. LoadRows runs the aggregate query and builds CoverageRow objects; it is static, so
 * CountOverLimit can reuse it without a window. The control loads rows into _all once in its
 * constructor. ApplyFilter then copies search matches into the bound _view, renumbers them and
 * writes totals taken from _all.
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
using Work_Hub.Helpers;

namespace Work_Hub.Windows
{
    /// <summary>
    /// بوب-أب تغطية تصاريح الخروج حسب الكفيل — لكل كفيل: كام موظف شغال «تحت القانون القطري»،
    /// 5% بتوع السعة، المستخدم، والحالة (ضمن/تجاوز). العمود «المستخدم» محسوب بشرط requires_exit_permit
    /// (القيمة النصية 'True'/'true'/'1'/'yes').
    /// بدون زرار «تصدير Excel».
    /// </summary>
    public partial class ExitPermitCoverageWindow : UserControl
    {
        /// <summary>
        /// Static readonly, so it is read from App.Language once when the class is first used and
        /// shared by every instance and by CoverageRow text.
        /// </summary>
        private static readonly int _lang = App.Language;

        private readonly ObservableCollection<CoverageRow> _all = new();
        private readonly ObservableCollection<CoverageRow> _view = new();

        public ExitPermitCoverageWindow()
        {
            InitializeComponent();
            FlowDirection = _lang == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            var title = _lang == 0 ? "تغطية تصاريح الخروج (5%)" : "Exit Permit Coverage (5%)";
            txtTitle.Text = title;
            colSponsor.Header = _lang == 0 ? "الكفيل / المنشأة" : "Sponsor";
            colEid.Header = _lang == 0 ? "رقم المنشأة (EID)" : "EID Number";
            colQa.Header = _lang == 0 ? "موظفو القانون القطري" : "QA-Law Emp.";
            colUsage.Header = _lang == 0 ? "المستخدم" : "Usage";
            colCapacity.Header = _lang == 0 ? "السعة (5%)" : "Capacity (5%)";
            colStatus.Header = _lang == 0 ? "الحالة" : "Status";
            colNo.Header = "#";
            btnClose.Content = _lang == 0 ? "إغلاق" : "Close";
            txtSearch.Tag = _lang == 0 ? "بحث باسم الكفيل أو رقم المنشأة..." : "Search by sponsor or EID...";
            grid.ItemsSource = _view;

            // Rows are loaded before the first filter pass so that the initial view and totals
            // cover every sponsor.
            LoadInto(_all);
            ApplyFilter("");
        }

        /// <summary>تحميل صفوف التغطية لكل الكفلاء (نفس منطق البوب-أب) — مشترك مع زر «عرض» فى لوحة التغطية.</summary>
        public static List<CoverageRow> LoadRows()
        {
            var list = new List<CoverageRow>();
            // Country code, defaulting to QA, trimmed and upper-cased; it decides how employees
            // with no law_country are counted.
            var company = (RegionalHelper.CountryCode ?? "QA").Trim().ToUpperInvariant();
            var nameCol = _lang == 0 ? "aname" : "ename";
            // usage_cnt counts employees whose requires_exit_permit, read as lower-case text with
            // null treated as 0, is 1, true, t or yes. qa_cnt counts employees whose law_country
            // is QA, or whose law_country is blank when the company code is QA; quotes in that
            // code are doubled to keep a valid SQL literal. Sponsors whose is_deleted text is 1 or
            // true are skipped, and HAVING drops sponsors with no active employees.
            var dt = DatabaseHelper.ExecuteQuery($@"
                SELECT s.code AS sponsor_code,
                       ISNULL(NULLIF(LTRIM(RTRIM(s.{nameCol})), ''), s.aname) AS sponsor_name,
                       ISNULL(s.eid_wps, '') AS eid,
                       SUM(CASE WHEN LOWER(CAST(ISNULL(e.requires_exit_permit,0) AS NVARCHAR(10))) IN ('1','true','t','yes')
                                THEN 1 ELSE 0 END) AS usage_cnt,
                       SUM(CASE WHEN (NULLIF(LTRIM(RTRIM(e.law_country)),'') = 'QA')
                                  OR (NULLIF(LTRIM(RTRIM(e.law_country)),'') IS NULL AND '{company.Replace("'", "''")}' = 'QA')
                                THEN 1 ELSE 0 END) AS qa_cnt
                FROM sponsors s
                LEFT JOIN employees e ON e.sponsor_id = s.code AND ISNULL(e.is_active, 1) = 1
                WHERE ISNULL(LOWER(CONVERT(VARCHAR(10), s.is_deleted)), '0') NOT IN ('1','true')
                GROUP BY s.code, s.aname, s.ename, s.eid_wps
                HAVING COUNT(e.emp_code) > 0
                ORDER BY sponsor_name");

            foreach (DataRow r in dt.Rows)
            {
                // Null sums count as zero.
                int qaCnt = r["qa_cnt"] == DBNull.Value ? 0 : Convert.ToInt32(r["qa_cnt"]);
                int usage = r["usage_cnt"] == DBNull.Value ? 0 : Convert.ToInt32(r["usage_cnt"]);
                // Capacity is 5% rounded half away from zero: 30 gives 1.5, which rounds to 2; 29
                // gives 1.45, which rounds to 1; any count under 10 gives 0.
                int capacity = (int)Math.Round(qaCnt * 0.05, MidpointRounding.AwayFromZero);

                list.Add(new CoverageRow
                {
                    SponsorName = r["sponsor_name"]?.ToString()?.Trim() ?? "",
                    Eid = r["eid"]?.ToString()?.Trim() ?? "",
                    QaCount = qaCnt,
                    Usage = usage,
                    Capacity = capacity
                });
            }
            return list;
        }

        /// <summary>عدد الكفلاء اللى «المستخدم» بتاعهم <b>أكبر من</b> السعة — نفس التعريف بتاع عمود الحالة «تجاوز»، عشان الكارت فى الداشبورد يطابق الصف الأحمر بالظبط.</summary>
        public static int CountOverLimit()
        {
            // Any load failure returns 0 rather than throwing, so callers cannot tell an error
            // apart from having no sponsors over the limit.
            try { return LoadRows().Count(x => x.OverLimit); } catch { return 0; }
        }

        private void LoadInto(ObservableCollection<CoverageRow> target)
        {
            try
            {
                // The target is cleared first; if the query throws, it stays empty.
                target.Clear();
                foreach (var row in LoadRows()) target.Add(row);
            }
            catch (Exception ex)
            {
                txtCount.Text = (_lang == 0 ? "خطأ: " : "Error: ") + ex.Message;
            }
        }

        private void ApplyFilter(string q)
        {
            _view.Clear();
            q = (q ?? "").Trim();
            IEnumerable<CoverageRow> items = _all;
            if (!string.IsNullOrEmpty(q))
                items = _all.Where(r =>
                    r.SponsorName.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                    r.Eid.Contains(q, StringComparison.OrdinalIgnoreCase));

            // Numbering restarts at 1 for the filtered rows and is written onto the shared row
            // objects.
            int n = 1;
            foreach (var it in items) { it.No = n++; _view.Add(it); }

            // Totals use all loaded sponsors, whatever the search text.
            var over = _all.Count(r => r.OverLimit);
            txtCount.Text = _lang == 0
                ? $"إجمالي الكفلاء: {_all.Count}  •  متجاوزون الحد: {over}"
                : $"Total sponsors: {_all.Count}  •  Over limit: {over}";
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e) => ApplyFilter(txtSearch.Text);

        private void ClosePage()
        {
            // Tries the desktop host's current page first, then the containing window, then
            // detaching from a ContentControl parent.
            var parentWindow = Window.GetWindow(this);
            if (parentWindow is desktop mainWindow) mainWindow.CloseCurrentPage();
            else if (parentWindow != null) parentWindow.Close();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => ClosePage();

        /// <summary>صف التغطية (DTO للعرض).</summary>
        public class CoverageRow
        {
            public int No { get; set; }
            public string SponsorName { get; set; } = "";
            public string Eid { get; set; } = "";
            public int QaCount { get; set; }
            public int Usage { get; set; }
            public int Capacity { get; set; }

            /// <summary>
            /// Strictly greater than: usage equal to capacity, such as 2 of 2, is within the limit,
            /// while with capacity 0 any usage is over.
            /// </summary>
            public bool OverLimit => Usage > Capacity;
            public string StatusText => OverLimit ? (_lang == 0 ? "تجاوز" : "Over") : (_lang == 0 ? "ضمن الحد" : "Within");
            /// <summary>
            /// A new brush is built on each read, chosen by OverLimit.
            /// </summary>
            public System.Windows.Media.Brush StatusBg => new SolidColorBrush((Color)ColorConverter.ConvertFromString(OverLimit ? "#DC2626" : "#16A34A"));
        }
    }
}
