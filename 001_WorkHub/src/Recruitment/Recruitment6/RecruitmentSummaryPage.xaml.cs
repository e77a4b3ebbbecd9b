/*
 * A dashboard control that counts rows in the recruitment tables and shows them as eight number
 * tiles and six bar lists built in code, in either of two languages and two themes. The
 * constructor checks report access, reads language and theme from App, sets the labels and
 * brushes, then calls LoadDashboard. LoadDashboard fills the tiles through GetCount and then calls
 * each Build method in turn. Each Build method clears its own StackPanel, runs one or more queries
 * through DatabaseHelper and adds one Grid row per result, scaling bar widths against a maximum or
 * a total. The print button copies the tile labels and values into App's static report fields
 * before opening the preview window, and ApplyTheme can change the theme later.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Work_Hub.Interfaces;
using Work_Hub.Data;

namespace Work_Hub.Recruitment.Recruitment6
{
    public partial class RecruitmentSummaryPage : UserControl, IThemeable
    {
        /// <summary>
        /// Set only in the constructor from App.Language. A value of 0 picks the Arabic texts,
        /// right-to-left flow and the Arabic-first name and title columns; any other value picks
        /// the English ones.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Kept in step by ApplyTheme so the print preview opens in the current theme.
        /// </summary>
        private bool _isDarkMode;

        public RecruitmentSummaryPage()
        {
            InitializeComponent();
            // If access is refused the constructor stops here. No Loaded handler is attached,
            // nothing is loaded, and _language keeps its default of 0.
            if (!Services.PermissionGate.RequireReportAccess(this, "recruitment", true)) return;
            // Button permissions are applied on Loaded rather than now, so they run once the
            // control is in its window.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "recruitment");
            // Both settings are read before ApplyLanguage and ApplyTheme because those calls, and
            // every Build method, depend on them.
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            LoadDashboard();
        }

        private void LoadDashboard()
        {
            // One try covers all counts and charts. BuildFunnelChart has no try of its own, so an
            // exception there skips every chart after it, while the tiles already set keep their
            // values.
            try
            {
                int cid = App.CompanyId;
                int postings = GetCount($"SELECT COUNT(*) FROM job_postings ");
                int candidates = GetCount($"SELECT COUNT(*) FROM candidates ");
                int interviews = GetCount($"SELECT COUNT(*) FROM interviews ");
                int evals = GetCount($"SELECT COUNT(*) FROM interview_evaluations ");
                int offers = GetCount($"SELECT COUNT(*) FROM job_offers ");
                int hired = GetCount($"SELECT COUNT(*) FROM candidates WHERE  status='Hired'");
                int onboarding = GetCount($"SELECT COUNT(*) FROM onboarding ");
                // Share of candidates marked Hired, as a percentage. With 12 hired of 80
                // candidates it is 12 / 80 * 100 = 15.0, shown as "15.0%". Zero candidates gives 0
                // instead of dividing by zero.
                double convRate = candidates > 0 ? (double)hired / candidates * 100 : 0;

                txtK1.Text = postings.ToString();
                txtK2.Text = candidates.ToString();
                txtK3.Text = interviews.ToString();
                txtK4.Text = evals.ToString();
                txtK5.Text = offers.ToString();
                txtK6.Text = hired.ToString();
                txtK7.Text = onboarding.ToString();
                // F1 keeps exactly one decimal, so 15 shows as "15.0%".
                txtK8.Text = $"{convRate:F1}%";

                // Each chart clears only its own panel before adding rows, so the order of these
                // calls changes nothing but which charts are lost if one throws.
                BuildFunnelChart(cid);
                BuildSourceChart(cid);
                BuildMonthlyChart(cid);
                BuildTopPostings(cid);
                BuildRecentActivity(cid);
                BuildTopCandidates(cid);
            }
            catch { }
        }

        /// <summary>
        /// Reads the first cell of a one-value query. An empty result, a database NULL or any
        /// exception all give 0, so a failing query shows the same as an empty table.
        /// </summary>
        private int GetCount(string sql)
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(sql);
                return dt.Rows.Count > 0 && dt.Rows[0][0] != System.DBNull.Value
                    ? System.Convert.ToInt32(dt.Rows[0][0]) : 0;
            }
            catch { return 0; }
        }

        private void BuildFunnelChart(int cid)
        {
            spFunnel.Children.Clear();
            bool ar = _language == 0;
            // Each stage holds the status value matched in SQL, the text shown for the current
            // language, and the bar colour. Only the first item reaches the query, so stored
            // spellings such as "ShortListed" must stay exactly as written.
            var stages = new[] {
                ("New", ar?"جديد":"New", "#6366F1"), ("Screening", ar?"فرز":"Screening", "#0EA5E9"),
                ("Interview", ar?"مقابلة":"Interview", "#D97706"), ("ShortListed", ar?"تقييم":"Shortlisted", "#EC4899"),
                ("Offered", ar?"عرض":"Offered", "#059669"), ("Hired", ar?"تم التوظيف":"Hired", "#22C55E"),
                ("Rejected", ar?"مرفوض":"Rejected", "#EF4444")
            };
            // Starting at 1 keeps the division below defined when every stage count is 0.
            int max = 1;
            var counts = new List<(string name, int count, string color)>();
            foreach (var (stage, label, color) in stages)
            {
                // One query per stage, seven in all. The N prefix makes the literal a Unicode
                // string.
                int c = GetCount($"SELECT COUNT(*) FROM candidates WHERE   status=N'{stage}'");
                counts.Add((label, c, color));
                if (c > max) max = c;
            }

            foreach (var (name, count, color) in counts)
            {
                // Bars scale to 350 units against the largest stage. With a largest count of 40, a
                // stage of 10 gets 10 / 40 * 350 = 87.5. An empty stage gets a fixed 4, so a stub
                // stays visible.
                double w = count > 0 ? (double)count / max * 350 : 4;
                var grid = new Grid { Margin = new System.Windows.Thickness(0, 2, 0, 2) };
                // Column widths: label 70, bar takes the remaining space, count 35.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(70) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(35) });
                var label = new TextBlock { Text = name, FontSize = 11, Foreground = ToBrush("#475569"), VerticalAlignment = System.Windows.VerticalAlignment.Center };
                System.Windows.Controls.Grid.SetColumn(label, 0); grid.Children.Add(label);
                var bar = new System.Windows.Controls.Border { Background = ToBrush(color), CornerRadius = new System.Windows.CornerRadius(4), Height = 18, Width = w, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Opacity = 0.85 };
                System.Windows.Controls.Grid.SetColumn(bar, 1); grid.Children.Add(bar);
                var cnt = new TextBlock { Text = count.ToString(), FontSize = 11, FontWeight = System.Windows.FontWeights.Bold, Foreground = ToBrush(color), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
                System.Windows.Controls.Grid.SetColumn(cnt, 2); grid.Children.Add(cnt);
                spFunnel.Children.Add(grid);
            }
        }

        private void BuildSourceChart(int cid)
        {
            spSources.Children.Clear();
            try
            {
                // Database NULL sources are reported as "Other". Rows come most frequent first, so
                // colours are handed out in that order.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT ISNULL(source,'Other') as src, COUNT(*) as cnt FROM candidates   GROUP BY source ORDER BY cnt DESC");
                int total = 0; var items = new System.Collections.Generic.List<(string n, int c)>();
                // Each row's count is also added to total, which the percentages below divide by.
                foreach (System.Data.DataRow r in dt.Rows) { int c = System.Convert.ToInt32(r["cnt"]); items.Add((r["src"]?.ToString() ?? "Other", c)); total += c; }
                // With no candidates the panel is left empty, which also avoids dividing by zero
                // below.
                if (total == 0) return;
                var colors = new[] { "#6366F1", "#0EA5E9", "#22C55E", "#D97706", "#EC4899", "#EF4444", "#8B5CF6", "#64748B" };
                int ci = 0;
                foreach (var (name, count) in items)
                {
                    // Widths scale against the total rather than the largest row, so all fills
                    // together span 300 units. A source with 50 of 200 candidates gives pct 25,
                    // width 75 and the text "25% (50)".
                    double pct = (double)count / total * 100;
                    double w = pct / 100 * 300;
                    // The palette has eight colours, so a ninth source reuses the first.
                    var color = colors[ci % colors.Length]; ci++;
                    var grid = new Grid { Margin = new System.Windows.Thickness(0, 3, 0, 3) };
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(80) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(50) });
                    var badge = new System.Windows.Controls.Border { Background = ToBrush(color), CornerRadius = new System.Windows.CornerRadius(4), Padding = new System.Windows.Thickness(5, 1, 5, 1), HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                    badge.Child = new TextBlock { Text = name, FontSize = 9, Foreground = System.Windows.Media.Brushes.White, FontWeight = System.Windows.FontWeights.SemiBold };
                    System.Windows.Controls.Grid.SetColumn(badge, 0); grid.Children.Add(badge);
                    var bar = new System.Windows.Controls.Border { Background = ToBrush("#F1F5F9"), CornerRadius = new System.Windows.CornerRadius(3), Height = 14 };
                    var fill = new System.Windows.Controls.Border { Background = ToBrush(color), CornerRadius = new System.Windows.CornerRadius(3), Height = 14, Width = w, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Opacity = 0.75 };
                    // The grey track and the coloured fill share one Grid cell, so the fill is
                    // drawn over the track from its left edge.
                    var barGrid = new Grid(); barGrid.Children.Add(bar); barGrid.Children.Add(fill);
                    System.Windows.Controls.Grid.SetColumn(barGrid, 1); grid.Children.Add(barGrid);
                    var pctTxt = new TextBlock { Text = $"{pct:F0}% ({count})", FontSize = 9, Foreground = ToBrush("#475569"), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
                    System.Windows.Controls.Grid.SetColumn(pctTxt, 2); grid.Children.Add(pctTxt);
                    spSources.Children.Add(grid);
                }
            }
            catch { }
        }

        private void BuildMonthlyChart(int cid)
        {
            spMonthly.Children.Clear();
            try
            {
                // Groups candidates created since the same moment six months ago by 'yyyy-MM'.
                // That format sorts as text in date order. Because the first month is usually
                // partial, there can be up to seven rows. Months with no candidates produce no
                // row, so gaps are not shown.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT FORMAT(created_date,'yyyy-MM') as mn, COUNT(*) as cnt
                    FROM candidates WHERE   created_date >= DATEADD(MONTH,-6,GETDATE())
                    GROUP BY FORMAT(created_date,'yyyy-MM') ORDER BY mn");
                // Every grouped count is at least 1, so starting max at 1 only matters for an
                // empty result, which draws nothing.
                int max = 1; var data = new System.Collections.Generic.List<(string m, int c)>();
                foreach (System.Data.DataRow r in dt.Rows) { int c = System.Convert.ToInt32(r["cnt"]); data.Add((r["mn"]?.ToString() ?? "", c)); if (c > max) max = c; }
                var colors = new[] { "#6366F1", "#0EA5E9", "#22C55E", "#D97706", "#EC4899", "#8B5CF6" };
                int ci = 0;
                foreach (var (month, count) in data)
                {
                    // Widths scale to 300 against the busiest month: 5 candidates in a month whose
                    // peak is 20 gives 75.
                    double w = (double)count / max * 300;
                    // Six colours, so a seventh month reuses the first.
                    var color = colors[ci % colors.Length]; ci++;
                    var grid = new Grid { Margin = new System.Windows.Thickness(0, 3, 0, 3) };
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(55) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(30) });
                    // No column is set, so this month label stays in column 0.
                    grid.Children.Add(new TextBlock { Text = month, FontSize = 10, Foreground = ToBrush("#475569"), VerticalAlignment = System.Windows.VerticalAlignment.Center });
                    var bar = new System.Windows.Controls.Border { Background = ToBrush(color), CornerRadius = new System.Windows.CornerRadius(3), Height = 16, Width = w, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Opacity = 0.8 };
                    System.Windows.Controls.Grid.SetColumn(bar, 1); grid.Children.Add(bar);
                    var cntTxt = new TextBlock { Text = count.ToString(), FontSize = 10, FontWeight = System.Windows.FontWeights.Bold, Foreground = ToBrush(color), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
                    System.Windows.Controls.Grid.SetColumn(cntTxt, 2); grid.Children.Add(cntTxt);
                    spMonthly.Children.Add(grid);
                }
            }
            catch { }
        }

        private void BuildTopPostings(int cid)
        {
            spTopPostings.Children.Clear();
            try
            {
                // Picks the title in the current language, falling back to the other column when
                // it is NULL.
                string titleCol = _language == 0 ? "ISNULL(job_title_ar, job_title)" : "ISNULL(job_title, job_title_ar)";
                // Up to eight postings, each with its application count from a correlated subquery
                // that matches posting_id to posting_code, ordered by that count.
                var dt = DatabaseHelper.ExecuteQuery($@"
    SELECT TOP 8 p.posting_code, {titleCol} as title,
           (SELECT COUNT(*) FROM job_applications a WHERE a.posting_id = p.posting_code) as apps
    FROM job_postings p
    ORDER BY apps DESC");
                int max = 1;
                // This first pass only finds the largest count, so the second pass can scale bars
                // to 250 against it.
                foreach (System.Data.DataRow r in dt.Rows) { int a = System.Convert.ToInt32(r["apps"]); if (a > max) max = a; }
                var colors = new[] { "#4F46E5", "#0EA5E9", "#059669", "#D97706", "#EC4899", "#EF4444", "#8B5CF6", "#64748B" };
                int ci = 0;
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    string title = r["title"]?.ToString() ?? ""; int c = System.Convert.ToInt32(r["apps"]);
                    double w = (double)c / max * 250; var color = colors[ci % colors.Length]; ci++;
                    var grid = new Grid { Margin = new System.Windows.Thickness(0, 2, 0, 2) };
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(120) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(30) });
                    // Titles longer than 18 characters are cut to 18 plus "..". The ellipsis
                    // trimming still applies if even that does not fit the 120-wide column.
                    grid.Children.Add(new TextBlock { Text = title.Length > 18 ? title.Substring(0, 18) + ".." : title, FontSize = 10, Foreground = ToBrush("#475569"), VerticalAlignment = System.Windows.VerticalAlignment.Center, TextTrimming = System.Windows.TextTrimming.CharacterEllipsis });
                    var bar = new System.Windows.Controls.Border { Background = ToBrush(color), CornerRadius = new System.Windows.CornerRadius(3), Height = 14, Width = w, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Opacity = 0.8 };
                    System.Windows.Controls.Grid.SetColumn(bar, 1); grid.Children.Add(bar);
                    var t = new TextBlock { Text = c.ToString(), FontSize = 10, FontWeight = System.Windows.FontWeights.Bold, Foreground = ToBrush(color), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
                    System.Windows.Controls.Grid.SetColumn(t, 2); grid.Children.Add(t);
                    spTopPostings.Children.Add(grid);
                }
            }
            catch { }
        }

        private void BuildRecentActivity(int cid)
        {
            spRecent.Children.Clear();
            try
            {
                // Same language preference and fallback as the posting titles, applied to the
                // candidate names.
                string nameCol = _language == 0 ? "ISNULL(c.full_name_ar, c.full_name_en)" : "ISNULL(c.full_name_en, c.full_name_ar)";
                // Rows are added kind by kind: up to three newest candidates, then up to three
                // interviews, then up to two offers, at most eight in all. The list is grouped by
                // kind, not merged into one timeline.
                var dt = DatabaseHelper.ExecuteQuery($"SELECT TOP 3 {nameCol} as nm, c.status, c.created_date FROM candidates c   ORDER BY c.created_date DESC");
                foreach (System.Data.DataRow r in dt.Rows)
                    AddActivityRow("👤", r["nm"]?.ToString() ?? "",
                        _language == 0 ? "مرشح جديد" : "New candidate",
                        r["created_date"] == System.DBNull.Value ? "" : System.Convert.ToDateTime(r["created_date"]).ToString("MM-dd HH:mm"), "#6366F1");

                // The LEFT JOIN keeps interviews whose candidate is not found. Their name comes
                // back as a database NULL and shows as an empty string, since DBNull.ToString
                // returns "".
                dt = DatabaseHelper.ExecuteQuery($"SELECT TOP 3 {nameCol} as nm, i.interview_date, i.status FROM interviews i LEFT JOIN candidates c ON i.candidate_id=c.candidate_code   ORDER BY i.interview_date DESC");
                foreach (System.Data.DataRow r in dt.Rows)
                    AddActivityRow("🎤", r["nm"]?.ToString() ?? "",
                        r["status"]?.ToString() ?? "",
                        r["interview_date"] == System.DBNull.Value ? "" : System.Convert.ToDateTime(r["interview_date"]).ToString("MM-dd"), "#D97706");

                dt = DatabaseHelper.ExecuteQuery($"SELECT TOP 2 {nameCol} as nm, o.status, o.offer_date FROM job_offers o LEFT JOIN candidates c ON o.candidate_id=c.candidate_code   ORDER BY o.offer_date DESC");
                foreach (System.Data.DataRow r in dt.Rows)
                    AddActivityRow("📨", r["nm"]?.ToString() ?? "",
                        r["status"]?.ToString() ?? "",
                        r["offer_date"] == System.DBNull.Value ? "" : System.Convert.ToDateTime(r["offer_date"]).ToString("MM-dd"), "#059669");
            }
            catch { }
        }

        /// <summary>
        /// Builds one card with an icon, the name over the detail, and the date, and appends it to
        /// spRecent. It never clears the panel, so BuildRecentActivity clears it before the first
        /// call.
        /// </summary>
        private void AddActivityRow(string icon, string name, string detail, string date, string color)
        {
            var b = new System.Windows.Controls.Border { Background = ToBrush("#FAFAFA"), CornerRadius = new System.Windows.CornerRadius(6), Padding = new System.Windows.Thickness(8, 4, 8, 4), Margin = new System.Windows.Thickness(0, 1, 0, 1) };
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(24) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(55) });
            grid.Children.Add(new TextBlock { Text = icon, FontSize = 12, VerticalAlignment = System.Windows.VerticalAlignment.Center });
            var stack = new StackPanel();
            stack.Children.Add(new TextBlock { Text = name, FontSize = 11, FontWeight = System.Windows.FontWeights.SemiBold, Foreground = ToBrush("#1E293B"), TextTrimming = System.Windows.TextTrimming.CharacterEllipsis });
            // The detail text takes the row's accent colour, which differs for candidates,
            // interviews and offers.
            stack.Children.Add(new TextBlock { Text = detail, FontSize = 9, Foreground = ToBrush(color) });
            System.Windows.Controls.Grid.SetColumn(stack, 1); grid.Children.Add(stack);
            var dateTxt = new TextBlock { Text = date, FontSize = 9, Foreground = ToBrush("#94A3B8"), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
            System.Windows.Controls.Grid.SetColumn(dateTxt, 2); grid.Children.Add(dateTxt);
            b.Child = grid;
            spRecent.Children.Add(b);
        }

        private void BuildTopCandidates(int cid)
        {
            spTopCandidates.Children.Clear();
            try
            {
                bool ar = _language == 0;
                string nc = ar ? "ISNULL(full_name_ar, full_name_en)" : "ISNULL(full_name_en, full_name_ar)";
                // Lists up to eight candidates rated 3 or more, highest rating first and more
                // experienced first among equal ratings.
                var dt = DatabaseHelper.ExecuteQuery($@"SELECT TOP 8 candidate_code, {nc} as nm, ISNULL(rating,0) as rt, ISNULL(experience_years,0) as exp, status FROM candidates  where rating >= 3 ORDER BY rating DESC, experience_years DESC");
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    int rt = System.Convert.ToInt32(r["rt"]); int exp = System.Convert.ToInt32(r["exp"]);
                    string st = r["status"]?.ToString() ?? "";
                    var b = new System.Windows.Controls.Border { Background = ToBrush("#FAFAFA"), CornerRadius = new System.Windows.CornerRadius(6), Padding = new System.Windows.Thickness(8, 3, 8, 3), Margin = new System.Windows.Thickness(0, 1, 0, 1) };
                    var grid = new Grid();
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(60) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(30) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(50) });
                    grid.Children.Add(new TextBlock { Text = r["nm"]?.ToString() ?? "", FontSize = 11, FontWeight = System.Windows.FontWeights.SemiBold, Foreground = ToBrush("#1E293B"), VerticalAlignment = System.Windows.VerticalAlignment.Center, TextTrimming = System.Windows.TextTrimming.CharacterEllipsis });
                    // One star per rating point, so a rating of 4 shows four stars.
                    var stars = new TextBlock { Text = rt > 0 ? new string('★', rt) : "—", FontSize = 10, Foreground = ToBrush("#F59E0B"), VerticalAlignment = System.Windows.VerticalAlignment.Center };
                    System.Windows.Controls.Grid.SetColumn(stars, 1); grid.Children.Add(stars);
                    // Experience shows as the number plus a one-letter suffix in the current
                    // language, for example "5y". Zero years shows nothing.
                    var expTxt = new TextBlock { Text = exp > 0 ? $"{exp}{(ar ? "س" : "y")}" : "", FontSize = 9, Foreground = ToBrush("#64748B"), VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                    System.Windows.Controls.Grid.SetColumn(expTxt, 2); grid.Children.Add(expTxt);
                    // Badge colours come from the status helpers below, so any status they do not
                    // list gets the neutral pair.
                    var badge = new System.Windows.Controls.Border { Background = GetStatusBg(st), CornerRadius = new System.Windows.CornerRadius(3), Padding = new System.Windows.Thickness(3, 0, 3, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                    badge.Child = new TextBlock { Text = st, FontSize = 8, Foreground = GetStatusFg(st) };
                    System.Windows.Controls.Grid.SetColumn(badge, 3); grid.Children.Add(badge);
                    b.Child = grid; spTopCandidates.Children.Add(b);
                }
            }
            catch { }
        }

        /// <summary>
        /// Matches the exact status text case-sensitively, as a C# string switch does. "Interview"
        /// and "ShortListed" share one colour, and any other value, including an empty string, gets
        /// the default.
        /// </summary>
        private System.Windows.Media.SolidColorBrush GetStatusBg(string s) => s switch {
            "Hired" => ToBrush("#DCFCE7"), "Offered" => ToBrush("#D1FAE5"), "ShortListed" => ToBrush("#FEF3C7"),
            "Interview" => ToBrush("#FEF3C7"), _ => ToBrush("#F1F5F9") };
        /// <summary>
        /// Text colour paired with GetStatusBg. Both switches list the same statuses, so each badge
        /// gets a matching pair.
        /// </summary>
        private System.Windows.Media.SolidColorBrush GetStatusFg(string s) => s switch {
            "Hired" => ToBrush("#166534"), "Offered" => ToBrush("#065F46"), "ShortListed" => ToBrush("#92400E"),
            "Interview" => ToBrush("#92400E"), _ => ToBrush("#475569") };

        /// <summary>
        /// Fills static report fields on App and then opens PrintPreviewWindow. Every field is set
        /// before the window is created.
        /// </summary>
        private void BtnPrint_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                bool ar = _language == 0;
                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                // The eight tiles are split into two header lines of four "label: value" pairs,
                // taken from the text currently on screen.
                App.rep_sub_hed1 = $"{lblK1.Text}: {txtK1.Text}  |  {lblK2.Text}: {txtK2.Text}  |  {lblK3.Text}: {txtK3.Text}  |  {lblK4.Text}: {txtK4.Text}";
                App.rep_sub_hed2 = $"{lblK5.Text}: {txtK5.Text}  |  {lblK6.Text}: {txtK6.Text}  |  {lblK7.Text}: {txtK7.Text}  |  {lblK8.Text}: {txtK8.Text}";
                App.rep_sub_hed3 = ""; App.rep_sub_hed4 = "";
                // Resets column widths and header settings left by any earlier report before
                // setting this report's two columns.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = 0; App.rep_cols_wl[i] = 0; App.rep_cols_l2[i] = 0; App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;
                App.rep_cols[1] = ar ? "المرحلة" : "Stage";
                App.rep_cols[2] = ar ? "العدد" : "Count";
                // Only columns 1 and 2 get a width; columns 3 through 26 are set to width 0 below.
                App.rep_cols_w[1] = 14; App.rep_cols_w[2] = 6;
                for (int i = 3; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }
                string[] labels = ar ? new[] { "الإعلانات", "المرشحين", "المقابلات", "التقييمات", "العروض", "تم التوظيف", "التهيئة", "معدل التحويل" }
                                     : new[] { "Postings", "Candidates", "Interviews", "Evaluations", "Offers", "Hired", "Onboarding", "Conv. Rate" };
                string[] values = new[] { txtK1.Text, txtK2.Text, txtK3.Text, txtK4.Text, txtK5.Text, txtK6.Text, txtK7.Text, txtK8.Text };
                // One row per tile plus one, so each data array has nine slots and the last stays
                // null.
                int rows = labels.Length + 1;
                // Every data array is replaced by a new one of this size, so nothing from an
                // earlier report remains in them.
                App.data1 = new string[rows]; App.data2 = new string[rows]; App.data3 = new string[rows]; App.data4 = new string[rows];
                App.data5 = new string[rows]; App.data6 = new string[rows]; App.data7 = new string[rows]; App.data8 = new string[rows];
                App.data9 = new string[rows]; App.data10 = new string[rows]; App.data11 = new string[rows]; App.data12 = new string[rows];
                App.data13 = new string[rows]; App.data14 = new string[rows]; App.data15 = new string[rows]; App.data16 = new string[rows];
                App.data17 = new string[rows]; App.data18 = new string[rows]; App.data19 = new string[rows]; App.data20 = new string[rows];
                App.data21 = new string[rows]; App.data22 = new string[rows]; App.data23 = new string[rows]; App.data24 = new string[rows];
                App.data25 = new string[rows]; App.data26 = new string[rows];
                App.datasignature1 = new string[rows]; App.datasignature2 = new string[rows]; App.datasignature3 = new string[rows];
                App.datasignature4 = new string[rows]; App.datasignature5 = new string[rows]; App.datasignature6 = new string[rows];
                App.datasignature7 = new string[rows]; App.datasignature8 = new string[rows]; App.datasignature9 = new string[rows];
                App.datasignature10 = new string[rows]; App.datasignature11 = new string[rows]; App.datasignature12 = new string[rows];
                App.datasignature13 = new string[rows]; App.datasignature14 = new string[rows];
                App.datalast1 = new string[rows]; App.datalast2 = new string[rows]; App.datalast3 = new string[rows];
                App.datalast4 = new string[rows]; App.datalast5 = new string[rows]; App.datalast6 = new string[rows];
                App.datalast7 = new string[rows]; App.datalast8 = new string[rows]; App.datalast9 = new string[rows];
                App.datalast10 = new string[rows]; App.datalast11 = new string[rows]; App.datalast12 = new string[rows];
                App.datalast13 = new string[rows]; App.datalast14 = new string[rows];
                App.data_back_color = new System.Drawing.Color[rows]; App.data_Fore_color = new System.Drawing.Color[rows];
                // Column 1 holds the label and column 2 the displayed value. Values are the tile
                // texts, not fresh counts.
                for (int i = 0; i < labels.Length; i++) { App.data1[i] = labels[i]; App.data2[i] = values[i]; }
                App.ReportName = txtPageTitle.Text;
                var p = new Work_Hub.Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                // The preview opens modally in the page's current theme.
                p.ApplyTheme(_isDarkMode); p.ShowDialog();
            }
            catch { }
        }

        private void BtnHelp_Click(object s, System.Windows.RoutedEventArgs e)
        {
            var w = new Windows.RecruitmentSummaryHelpWindow(_language);
            // Setting the owner is attempted but not required; if it fails the help window still
            // opens.
            try { w.Owner = System.Windows.Window.GetWindow(this); } catch { }
            w.ShowDialog();
        }
        /// <summary>
        /// Only hides the control. It stays where it is and keeps its loaded data.
        /// </summary>
        private void BtnMinimize_Click(object s, System.Windows.RoutedEventArgs e) => Visibility = System.Windows.Visibility.Collapsed;
        private void BtnClose_Click(object s, System.Windows.RoutedEventArgs e)
        {
            // Closes through the desktop host when there is one, otherwise closes the containing
            // window. As a last resort it clears the content of a ContentControl parent.
            var w = System.Windows.Window.GetWindow(this);
            if (w is desktop d) d.CloseCurrentPage();
            else if (w != null) w.Close();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Public through IThemeable so hosts can switch the theme later. It replaces the main grid
        /// background and the brushes stored under the five resource keys. Chart rows built in code
        /// use fixed colours and are not changed.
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
                Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }

        /// <summary>
        /// Builds a new brush on each call from a hex string. ColorConverter throws on text it
        /// cannot parse.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush ToBrush(string hex) =>
            new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Reads _language, so it must run after the constructor sets it. It also supplies the lblK
        /// texts that BtnPrint_Click copies into the report headers.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Language 0 flips the whole control to right-to-left, which also mirrors the chart
            // columns.
            FlowDirection = ar ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "ملخص التوظيف" : "Recruitment Summary";
            txtPageSubtitle.Text = ar ? "لوحة تحكم شاملة لعمليات التوظيف" : "Comprehensive recruitment dashboard";
            lblK1.Text = ar ? "الإعلانات" : "Postings"; lblK2.Text = ar ? "المرشحين" : "Candidates";
            lblK3.Text = ar ? "المقابلات" : "Interviews"; lblK4.Text = ar ? "التقييمات" : "Evaluations";
            lblK5.Text = ar ? "العروض" : "Offers"; lblK6.Text = ar ? "تم التوظيف" : "Hired";
            lblK7.Text = ar ? "التهيئة" : "Onboarding"; lblK8.Text = ar ? "معدل التحويل" : "Conv. Rate";
            lblChart1.Text = ar ? "مسار التوظيف" : "Hiring Pipeline";
            lblChart2.Text = ar ? "مصادر التوظيف" : "Candidate Sources";
            lblChart3.Text = ar ? "الاتجاه الشهري" : "Monthly Trend";
            lblChart4.Text = ar ? "أعلى الإعلانات" : "Top Postings";
            lblRecent.Text = ar ? "آخر النشاطات" : "Recent Activity";
            lblTopCands.Text = ar ? "أفضل المرشحين" : "Top Candidates";
        }
    }
}
