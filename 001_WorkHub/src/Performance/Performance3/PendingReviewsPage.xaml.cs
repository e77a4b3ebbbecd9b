/*
 * Shows performance reviews that are still in progress, with filters for status, department and
 * type, summary counts and a printable report. On load, every review row is read once into
 * `_allRows`, with labels resolved for the current language. `ApplyFilters` then narrows
 * `_allRows` into `_filtered`, and `_filtered` is the single source for the grid, the statistics
 * and the print job. Printing writes column layout, headers and cell text into static fields on
 * `App`, which `PrintPreviewWindow` then reads. Language is fixed when the page is constructed,
 * while the theme can be changed later through `ApplyTheme`.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;

namespace Work_Hub.Performance.Performance3
{
    public partial class PendingReviewsPage : UserControl, Interfaces.IThemeable
    {
        /// <summary>
        /// Read from `App.Language` once in the constructor. The value 0 selects Arabic text and
        /// right-to-left layout, and any other value selects English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;

        /// <summary>
        /// One review as shown in the grid. Raw database values sit beside display strings that are
        /// derived from them.
        /// </summary>
        public class ReviewRow
        {
            public string ReviewCode { get; set; } = "";
            public string EmpCode { get; set; } = "";
            public string ReviewerCode { get; set; } = "";
            public string EmpName { get; set; } = "";
            public string Dept { get; set; } = "";
            public int DeptCode { get; set; }
            public string ReviewerName { get; set; } = "";
            public string ReviewType { get; set; } = "";
            public string Status { get; set; } = "Draft";
            public decimal OverallScore { get; set; }
            public int OverallRating { get; set; }
            public DateTime? ReviewDate { get; set; }
            public DateTime? SubmittedDate { get; set; }
            public bool AcknowledgedByEmp { get; set; }

            /// <summary>
            /// Gives an em dash for a missing date, so the grid and the print cell never show an
            /// empty value.
            /// </summary>
            public string DateStr => ReviewDate.HasValue
                ? $"{ReviewDate:yyyy-MM-dd}" : "—";
            /// <summary>
            /// A score of zero or less counts as not scored and shows an em dash. The value is
            /// printed with one decimal, so 87.25 becomes "87.3".
            /// </summary>
            public string ScoreStr => OverallScore > 0
                ? $"{OverallScore:F1}" : "—";
            /// <summary>
            /// Maps a rating of 1 to 5 to that many stars. Any other value, including 0 for a null
            /// rating, gives an em dash.
            /// </summary>
            public string RatingLabel => OverallRating switch
            {
                5 => "⭐⭐⭐⭐⭐",
                4 => "⭐⭐⭐⭐",
                3 => "⭐⭐⭐",
                2 => "⭐⭐",
                1 => "⭐",
                _ => "—"
            };
            /// <summary>
            /// Set once at load from `GetTypeLabel` and `GetStatusLabel`, so these labels stay in
            /// the page's language.
            /// </summary>
            public string TypeLabel { get; set; } = "";
            public string StatusLabel { get; set; } = "";
            /// <summary>
            /// True only for the two statuses that `LoadData` sorts to the top.
            /// </summary>
            public bool IsPending => Status is "Draft" or "Pending";
        }

        /// <summary>
        /// Every loaded row, cleared and refilled on each `LoadData`, so repeated loads do not pile
        /// up duplicates.
        /// </summary>
        private List<ReviewRow> _allRows = new();
        /// <summary>
        /// The subset currently bound to the grid. The statistics and the print job read this list,
        /// not `_allRows`.
        /// </summary>
        private List<ReviewRow> _filtered = new();

        public PendingReviewsPage()
        {
            InitializeComponent();
            // If the access check fails, the constructor stops here, so language, theme,
            // departments and the data load are all skipped.
            if (!Work_Hub.Services.PermissionGate.RequireAccess(this, "performance", true)) return;
            // Button permissions are applied on `Loaded`, after the visual tree and its buttons
            // exist.
            this.Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "performance");

            _language = App.Language;
            _isDarkMode = App.IsDarkMode;

            // Must run before any print, because the print copies the column header text that this
            // call sets.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadDepts();
            // Loading is deferred to `Loaded`. WPF can raise `Loaded` more than once, and each
            // time the rows are re-read and the current filters are applied again.
            Loaded += (s, e) => LoadData();
        }

        private void LoadDepts()
        {
            // The first item's tag "0" is the same default that `ApplyFilters` uses for "no
            // department filter".
            cmbDept.Items.Clear();
            cmbDept.Items.Add(new ComboBoxItem
            {
                Content = _language == 0 ? "📋 كل الأقسام" : "📋 All Depts",
                Tag = "0"
            });
            try
            {
                // Only one of two fixed column names is ever placed into the SQL text.
                var nameCol = _language == 0 ? "aname" : "ename";
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT code, {nameCol} as dname FROM departments WHERE is_active = 1 ORDER BY {nameCol}");
                foreach (DataRow r in dt.Rows)
                    cmbDept.Items.Add(new ComboBoxItem
                    { Content = r["dname"]?.ToString(), Tag = r["code"]?.ToString() });
            }
            catch { }
            // Selecting the first entry means the department filter starts as "all".
            cmbDept.SelectedIndex = 0;
        }

        private void LoadData()
        {
            try
            {
                // The same name column is used for both the employee and the reviewer joins below.
                string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
                var deptCol = _language == 0 ? "aname" : "ename";

                // Left joins keep reviews whose employee, department or reviewer is missing, and
                // `ISNULL` turns those gaps into '' or 0. Rows are ordered Draft, Pending,
                // Submitted, Acknowledged, then any other status, with the newest review date
                // first inside each group.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT r.review_code, r.emp_id, r.reviewer_id, r.review_type,
                           r.review_date, r.overall_score, r.overall_rating, r.status,
                           r.submitted_date, r.acknowledged_by_emp,
                           ISNULL(e.{nameCol},'') as emp_name, ISNULL(e.dept_id, 0) as dept_code,
                           ISNULL(d.{deptCol},'') as dept_name,
                           ISNULL(rv.{nameCol},'') as reviewer_name
                    FROM performance_reviews r
                    LEFT JOIN employees e ON e.emp_code = r.emp_id
                    LEFT JOIN departments d ON d.code = e.dept_id
                    LEFT JOIN employees rv ON rv.emp_code = r.reviewer_id
                    WHERE r.emp_id IS NOT NULL AND r.review_code IS NOT NULL
                    ORDER BY CASE r.status
                        WHEN 'Draft' THEN 1 WHEN 'Pending' THEN 2
                        WHEN 'Submitted' THEN 3 WHEN 'Acknowledged' THEN 4
                        ELSE 5 END, r.review_date DESC");

                _allRows.Clear();
                foreach (DataRow r in dt.Rows)
                {
                    // Nullable numeric and date columns are checked against `DBNull` before
                    // conversion, so missing values become 0 or null instead of throwing.
                    var row = new ReviewRow
                    {
                        ReviewCode = r["review_code"]?.ToString() ?? "",
                        EmpCode = r["emp_id"]?.ToString() ?? "",
                        ReviewerCode = r["reviewer_id"]?.ToString() ?? "",
                        DeptCode = r["dept_code"] != DBNull.Value ? Convert.ToInt32(r["dept_code"]) : 0,
                        EmpName = r["emp_name"]?.ToString() ?? "",
                        Dept = r["dept_name"]?.ToString() ?? "",
                        ReviewerName = r["reviewer_name"]?.ToString() ?? "—",
                        ReviewType = r["review_type"]?.ToString() ?? "",
                        Status = r["status"]?.ToString() ?? "Draft",
                        OverallScore = r["overall_score"] != DBNull.Value ? Convert.ToDecimal(r["overall_score"]) : 0,
                        OverallRating = r["overall_rating"] != DBNull.Value ? Convert.ToInt32(r["overall_rating"]) : 0,
                        ReviewDate = r["review_date"] != DBNull.Value ? Convert.ToDateTime(r["review_date"]) : null,
                        SubmittedDate = r["submitted_date"] != DBNull.Value ? Convert.ToDateTime(r["submitted_date"]) : null,
                        AcknowledgedByEmp = r["acknowledged_by_emp"] != DBNull.Value && Convert.ToBoolean(r["acknowledged_by_emp"])
                    };
                    row.TypeLabel = GetTypeLabel(row.ReviewType);
                    row.StatusLabel = GetStatusLabel(row.Status);
                    _allRows.Add(row);
                }

                // Filters are applied again with the current combo selections, so a refresh keeps
                // the user's filter.
                ApplyFilters();
                UpdateStatus(_language == 0
                    ? $"تم تحميل {_allRows.Count} مراجعة"
                    : $"Loaded {_allRows.Count} reviews", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // =====================================================================
        // FILTERS
        // =====================================================================
        private void FilterChanged(object sender, object e) => ApplyFilters();

        private void ApplyFilters()
        {
            // Guards against calls made before the named controls exist, for example a
            // selection-changed event raised while the XAML is still loading.
            if (cmbStatus == null || cmbDept == null || cmbType == null || dgReviews == null) return;

            // With no selection, or a missing tag, the defaults "All" and "0" mean no filtering on
            // that field.
            string statusF = (cmbStatus.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";
            string deptF = (cmbDept.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "0";
            string typeF = (cmbType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";

            _filtered = _allRows.Where(r =>
            {
                if (statusF != "All" && r.Status != statusF) return false;
                // The department compares text with text. A `DeptCode` of 12 becomes "12" and
                // matches a combo tag of "12". Rows with no department have code 0, so they show
                // only under "all".
                if (deptF != "0" && r.DeptCode.ToString() != deptF) return false;
                if (typeF != "All" && r.ReviewType != typeF) return false;
                return true;
            }).ToList();

            // A new list instance is bound each time, which makes the grid pick up the new
            // contents.
            dgReviews.ItemsSource = _filtered;
            UpdateStats();
            txtRowCount.Text = _language == 0
                ? $"عدد المراجعات: {_filtered.Count}"
                : $"Reviews: {_filtered.Count}";
        }

        /// <summary>
        /// Every figure here describes the filtered rows, not all loaded rows.
        /// </summary>
        private void UpdateStats()
        {
            txtStatTotal.Text = _filtered.Count.ToString();
            txtStatDraft.Text = _filtered.Count(r => r.Status == "Draft").ToString();
            txtStatPending.Text = _filtered.Count(r => r.Status == "Pending").ToString();
            txtStatSubmitted.Text = _filtered.Count(r => r.Status == "Submitted").ToString();
            txtStatAck.Text = _filtered.Count(r => r.Status == "Acknowledged").ToString();

            // Unscored rows are left out of the average. For scores 80, 0 and 90 the average is
            // (80 + 90) / 2 = 85.0, not 56.7.
            var scored = _filtered.Where(r => r.OverallScore > 0).ToList();
            txtStatAvgScore.Text = scored.Count > 0 ? $"{scored.Average(r => r.OverallScore):F1}" : "—";
        }

        // =====================================================================
        // PRINT
        // =====================================================================
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when the filter leaves no rows.
            if (_filtered.Count == 0) return;
            try
            {
                bool isAr = _language == 0;
                App.rep_hed1 = txtPageTitle.Text;
                // The sub-header copies the statistic texts already on screen, so it matches the
                // current filter.
                App.rep_sub_hed1 = isAr
                    ? $"مسودة: {txtStatDraft.Text}  |  بانتظار: {txtStatPending.Text}  |  مرسل: {txtStatSubmitted.Text}  |  معتمد: {txtStatAck.Text}  |  متوسط التقييم: {txtStatAvgScore.Text}"
                    : $"Draft: {txtStatDraft.Text}  |  Pending: {txtStatPending.Text}  |  Submitted: {txtStatSubmitted.Text}  |  Ack: {txtStatAck.Text}  |  Avg: {txtStatAvgScore.Text}";
                App.rep_sub_hed2 = App.rep_sub_hed3 = App.rep_sub_hed4 = "";
                // Resets the shared report layout and header state on `App`, so values set by
                // another page do not carry into this report.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = App.rep_cols_wl[i] = App.rep_cols_l2[i] = App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                App.doc_orin = "2";
                // Fixes the widths of the nine printed columns. Indices start at 1, which matches
                // `rep_cols` below.
                App.rep_cols_w[1] = 3; App.rep_cols_w[2] = 5; App.rep_cols_w[3] = 3; App.rep_cols_w[4] = 5;
                App.rep_cols_w[5] = 3; App.rep_cols_w[6] = 3; App.rep_cols_w[7] = 2; App.rep_cols_w[8] = 2; App.rep_cols_w[9] = 3;
                // The printed headers are taken from the grid headers that `ApplyLanguage` set, so
                // they follow the page's language.
                App.rep_cols[1] = colCode.Header?.ToString() ?? "";
                App.rep_cols[2] = colEmpName.Header?.ToString() ?? "";
                App.rep_cols[3] = colDept.Header?.ToString() ?? "";
                App.rep_cols[4] = colReviewer.Header?.ToString() ?? "";
                App.rep_cols[5] = colType.Header?.ToString() ?? "";
                App.rep_cols[6] = colDate.Header?.ToString() ?? "";
                App.rep_cols[7] = colScore.Header?.ToString() ?? "";
                App.rep_cols[8] = colRating.Header?.ToString() ?? "";
                App.rep_cols[9] = colStatus.Header?.ToString() ?? "";
                // Every data array is sized one larger than the row count. Only `data1` to `data9`
                // and the two color arrays get values; the rest are only allocated.
                int n = _filtered.Count + 1;
                App.data1 = new string[n]; App.data2 = new string[n]; App.data3 = new string[n];
                App.data4 = new string[n]; App.data5 = new string[n]; App.data6 = new string[n];
                App.data7 = new string[n]; App.data8 = new string[n]; App.data9 = new string[n];
                App.data10 = new string[n]; App.data11 = new string[n]; App.data12 = new string[n];
                App.data13 = new string[n]; App.data14 = new string[n]; App.data15 = new string[n];
                App.data16 = new string[n]; App.data17 = new string[n]; App.data18 = new string[n];
                App.data19 = new string[n]; App.data20 = new string[n]; App.data21 = new string[n];
                App.data22 = new string[n]; App.data23 = new string[n]; App.data24 = new string[n];
                App.data25 = new string[n]; App.data26 = new string[n];
                App.datasignature1 = new string[n]; App.datasignature2 = new string[n]; App.datasignature3 = new string[n];
                App.datasignature4 = new string[n]; App.datasignature5 = new string[n]; App.datasignature6 = new string[n];
                App.datasignature7 = new string[n]; App.datasignature8 = new string[n]; App.datasignature9 = new string[n];
                App.datasignature10 = new string[n]; App.datasignature11 = new string[n]; App.datasignature12 = new string[n];
                App.datasignature13 = new string[n]; App.datasignature14 = new string[n];
                App.datalast1 = new string[n]; App.datalast2 = new string[n]; App.datalast3 = new string[n];
                App.datalast4 = new string[n]; App.datalast5 = new string[n]; App.datalast6 = new string[n];
                App.datalast7 = new string[n]; App.datalast8 = new string[n]; App.datalast9 = new string[n];
                App.datalast10 = new string[n]; App.datalast11 = new string[n]; App.datalast12 = new string[n];
                App.datalast13 = new string[n]; App.datalast14 = new string[n];
                App.data_back_color = new System.Drawing.Color[n]; App.data_Fore_color = new System.Drawing.Color[n];
                for (int i = 0; i < _filtered.Count; i++)
                {
                    var r = _filtered[i];
                    App.data1[i] = r.ReviewCode; App.data2[i] = r.EmpName; App.data3[i] = r.Dept;
                    // The print uses the type label without the emoji prefix that the grid's
                    // `TypeLabel` carries.
                    App.data4[i] = r.ReviewerName; App.data5[i] = GetTypeLabelPrint(r.ReviewType);
                    App.data6[i] = r.DateStr; App.data7[i] = r.ScoreStr;
                    // Ratings print as a fraction, so 4 becomes "4/5". An unrated review prints an
                    // em dash.
                    App.data8[i] = r.OverallRating > 0 ? $"{r.OverallRating}/5" : "—";
                    App.data9[i] = GetStatusLabel(r.Status);
                    (App.data_back_color[i], App.data_Fore_color[i]) = r.Status switch
                    {
                        "Draft" => (System.Drawing.Color.FromArgb(254, 243, 199), System.Drawing.Color.FromArgb(146, 64, 14)),
                        "Pending" => (System.Drawing.Color.FromArgb(254, 215, 170), System.Drawing.Color.FromArgb(154, 52, 18)),
                        "Acknowledged" => (System.Drawing.Color.FromArgb(209, 250, 229), System.Drawing.Color.FromArgb(22, 163, 74)),
                        _ => (default(System.Drawing.Color), default(System.Drawing.Color))
                    };
                }
                // Zero widths for columns 10 to 26 so that only the nine filled columns are laid
                // out.
                for (int i = 10; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                App.ReportName = txtPageTitle.Text;
                // The preview reads the `App` fields set above, so those fields must all be set
                // before this window is created.
                var preview = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                preview.ApplyTheme(_isDarkMode);
                preview.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// An unknown status is passed through as its raw text, not replaced.
        /// </summary>
        private string GetStatusLabel(string status) => status switch
        {
            "Draft" => _language == 0 ? "مسودة" : "Draft",
            "Pending" => _language == 0 ? "بانتظار المراجعة" : "Pending",
            "Submitted" => _language == 0 ? "مرسل" : "Submitted",
            "Acknowledged" => _language == 0 ? "تم الاعتماد" : "Acknowledged",
            "Cancelled" => _language == 0 ? "ملغي" : "Cancelled",
            _ => status
        };

        /// <summary>
        /// Any type not listed, including an empty one, shows as "Other".
        /// </summary>
        private string GetTypeLabel(string type) => type switch
        {
            "Annual" => _language == 0 ? "📅 سنوي" : "📅 Annual",
            "MidYear" => _language == 0 ? "📆 نصف سنوي" : "📆 Mid-Year",
            "Quarterly" => _language == 0 ? "📊 ربع سنوي" : "📊 Quarterly",
            "Probation" => _language == 0 ? "🔍 فترة تجربة" : "🔍 Probation",
            _ => _language == 0 ? "📋 أخرى" : "📋 Other"
        };

        /// <summary>
        /// The same mapping as `GetTypeLabel`, without the emoji, for printed output.
        /// </summary>
        private string GetTypeLabelPrint(string type) => type switch
        {
            "Annual" => _language == 0 ? "سنوي" : "Annual",
            "MidYear" => _language == 0 ? "نصف سنوي" : "Mid-Year",
            "Quarterly" => _language == 0 ? "ربع سنوي" : "Quarterly",
            "Probation" => _language == 0 ? "فترة تجربة" : "Probation",
            _ => _language == 0 ? "أخرى" : "Other"
        };

        /// <summary>
        /// Throws if `hex` is not a color string that `ColorConverter` can parse. Every caller in
        /// this class passes a fixed literal.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex)
            => new((Color)ColorConverter.ConvertFromString(hex));

        private void UpdateStatus(string msg, bool isSuccess)
        {
            // A failing toast is ignored, so the status text and indicator below are still
            // updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            // Green for success, red for failure.
            statusIndicator.Fill = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// Reloads everything from the database. The current filter selections are then applied
        /// again inside `LoadData`.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadData();
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
            => new Work_Hub.Windows.PendingReviewsHelpWindow(_language)
            { Owner = Window.GetWindow(this) }.ShowDialog();
        /// <summary>
        /// Only hides the page. It stays in memory and keeps its data.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the main `desktop` window the page is closed through that window. Otherwise
            // it removes itself from a `ContentControl` parent. If neither host applies, nothing
            // happens.
            if (Window.GetWindow(this) is desktop d) d.CloseCurrentPage();
            else if (this.Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Can be called again after construction, for example when the app theme changes, and it
        /// records the new mode for the print preview. It sets page resource brushes as well as
        /// grid and card brushes directly.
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
                dgReviews.RowBackground = ToBrush("#1E293B");
                dgReviews.AlternatingRowBackground = ToBrush("#334155");
                dgReviews.Foreground = ToBrush("#E2E8F0");
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                dgReviews.RowBackground = Brushes.White;
                dgReviews.AlternatingRowBackground = ToBrush("#F8FAFC");
                dgReviews.Foreground = ToBrush("#1E293B");
            }
            // Uses the same color as `CardBackgroundBrush` above, applied directly to the three
            // named cards.
            var cardBg = isDarkMode ? ToBrush("#1E293B") : new SolidColorBrush(Colors.White);
            cardHeader.Background = cardBg;
            cardFilters.Background = cardBg;
            cardStats.Background = cardBg;
        }

        private void ApplyLanguage()
        {
            bool isAr = _language == 0;
            // Right-to-left layout for Arabic, which also mirrors the grid and the filters.
            this.FlowDirection = isAr ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = isAr ? "المراجعات المعلقة" : "Pending Reviews";
            txtSubTitle.Text = isAr ? "مراجعات الأداء التي تحتاج إجراء" : "Performance reviews requiring action";
            lblStatus.Text = isAr ? "الحالة:" : "Status:";
            lblDept.Text = isAr ? "القسم:" : "Dept:";
            lblType.Text = isAr ? "النوع:" : "Type:";
            // These combo item captions change only the visible text. Filtering reads each item's
            // tag, which this method does not touch.
            stAll.Content = isAr ? "📋 الكل" : "📋 All";
            stDraft.Content = isAr ? "📝 مسودة" : "📝 Draft";
            stPending.Content = isAr ? "⏳ بانتظار المراجعة" : "⏳ Pending";
            stSubmitted.Content = isAr ? "📤 مرسل" : "📤 Submitted";
            stAck.Content = isAr ? "✅ تم الاعتماد" : "✅ Acknowledged";
            tyAll.Content = isAr ? "📋 الكل" : "📋 All";
            tyAnnual.Content = isAr ? "📅 سنوي" : "📅 Annual";
            tyMid.Content = isAr ? "📆 نصف سنوي" : "📆 Mid-Year";
            tyQuarter.Content = isAr ? "📊 ربع سنوي" : "📊 Quarterly";
            tyProb.Content = isAr ? "🔍 فترة تجربة" : "🔍 Probation";
            lblStatTotal.Text = isAr ? "إجمالي" : "Total";
            lblStatDraft.Text = isAr ? "مسودة" : "Draft";
            lblStatPending.Text = isAr ? "بانتظار المراجعة" : "Pending";
            lblStatSubmitted.Text = isAr ? "مرسل" : "Submitted";
            lblStatAck.Text = isAr ? "تم الاعتماد" : "Acknowledged";
            lblStatAvgScore.Text = isAr ? "متوسط التقييم" : "Avg Score";
            // These headers are also what `BtnPrint_Click` copies into the report columns.
            colCode.Header = isAr ? "رمز المراجعة" : "Review Code";
            colEmpName.Header = isAr ? "الموظف" : "Employee";
            colDept.Header = isAr ? "القسم" : "Dept";
            colReviewer.Header = isAr ? "المراجع" : "Reviewer";
            colType.Header = isAr ? "النوع" : "Type";
            colDate.Header = isAr ? "التاريخ" : "Date";
            colScore.Header = isAr ? "التقييم" : "Score";
            colRating.Header = isAr ? "الدرجة" : "Rating";
            colStatus.Header = isAr ? "الحالة" : "Status";
            txtStatus.Text = isAr ? "جاهز" : "Ready";
        }
    }
}
