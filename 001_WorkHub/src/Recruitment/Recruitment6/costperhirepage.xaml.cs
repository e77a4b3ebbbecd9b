/*
 * Shows a recruitment cost-per-hire analysis. On construction it counts hired candidates, fills
 * the cost inputs from the newest saved cost record and calls RecalculateAll. RecalculateAll runs
 * again on every input change and redraws the KPIs, the budget bar and four panels, some of which
 * query the database again. The hired count is read once, in LoadData, and stays in _hiredCount as
 * the divisor for later calculations. Saving writes the current month's figures as an update or an
 * insert, with optional sync tracking. Printing passes data to the preview window through shared
 * static fields on App.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;

namespace Work_Hub.Recruitment.Recruitment6
{
    public partial class CostPerHirePage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects Arabic text and right-to-left layout everywhere on the page; any
        /// other value selects English. It is read once and never changes afterwards.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// ApplyTheme updates this field, and BtnPrint_Click passes it on so the print preview gets
        /// the same theme.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// BuildBySource picks colours from this palette by a running index modulo its length, so
        /// the ninth source reuses the first colour.
        /// </summary>
        private static readonly string[] Clrs = { "#10B981", "#2563EB", "#D97706", "#8B5CF6", "#EC4899", "#EF4444", "#06B6D4", "#6366F1" };

        /// <summary>
        /// LoadData sets this once and nothing recounts it later. When it is zero, cost per hire
        /// and hire rate come out as 0, and the by-source and ROI panels show the empty message.
        /// </summary>
        private int _hiredCount;
        /// <summary>
        /// Stays null when there is no connection string or construction throws. Saving then skips
        /// change tracking.
        /// </summary>
        private readonly SyncService? _syncService;

        public CostPerHirePage()
        {
            InitializeComponent();
            // When report access is refused, the constructor returns here, so language, theme and
            // data are never applied and _syncService stays null.
            if (!Services.PermissionGate.RequireReportAccess(this, "recruitment", true)) return;
            // Button permissions are applied each time the control raises Loaded, not once in the
            // constructor.
            Loaded += (s, e) => Services.PermissionGate.ApplyToButtons(this, "recruitment");
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // Any exception from creating the sync service is swallowed, which leaves the field
            // null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }
            // ApplyLanguage runs before LoadData so labels and FlowDirection are set before the
            // first calculation writes the KPI texts.
            ApplyLanguage(); ApplyTheme(_isDarkMode); LoadData();
        }

        // ══════════════════════════════════════════════════════════
        // LOAD
        // ══════════════════════════════════════════════════════════
        private void LoadData()
        {
            try
            {
                int cid = App.CompanyId;
                // Counts hired rows across the whole candidates table. GetCount turns an error or
                // a null result into 0.
                _hiredCount = GetCount("SELECT COUNT(*) FROM candidates WHERE   status = 'Hired' ");
                txtK3.Text = _hiredCount.ToString();

                // Load latest cost record
                try
                {
                    // Takes the single newest record, sorted by year first and then month.
                    var dt = DatabaseHelper.ExecuteQuery($"SELECT TOP 1 * FROM recruitment_costs ORDER BY cost_year DESC, cost_month DESC");
                    // When there is no saved record, the inputs keep their current text. At
                    // startup that text is empty, so D reads every value as 0.
                    if (dt.Rows.Count > 0)
                    {
                        var r = dt.Rows[0];
                        // A null column leaves the box empty. F0 rounds to whole units, so a
                        // stored 1234.6 shows as 1235, and a later save writes 1235 back.
                        txtJobAds.Text = r["job_ads_cost"] != DBNull.Value ? Convert.ToDouble(r["job_ads_cost"]).ToString("F0") : "";
                        txtAgency.Text = r["agency_cost"] != DBNull.Value ? Convert.ToDouble(r["agency_cost"]).ToString("F0") : "";
                        txtTools.Text = r["tools_cost"] != DBNull.Value ? Convert.ToDouble(r["tools_cost"]).ToString("F0") : "";
                        txtEvents.Text = r["events_cost"] != DBNull.Value ? Convert.ToDouble(r["events_cost"]).ToString("F0") : "";
                        txtOther.Text = r["other_cost"] != DBNull.Value ? Convert.ToDouble(r["other_cost"]).ToString("F0") : "";
                        txtBudget.Text = r["budget"] != DBNull.Value ? Convert.ToDouble(r["budget"]).ToString("F0") : "";
                    }
                }
                catch { }

                // Runs even when the cost load failed, because the inner catch swallows that
                // error.
                RecalculateAll();
            }
            catch { }
        }

        /// <summary>
        /// Returns the first column of the first row. It gives 0 for no rows, a null value or any
        /// exception, so a caller cannot tell a failure from a true zero.
        /// </summary>
        private int GetCount(string sql) { try { var dt = DatabaseHelper.ExecuteQuery(sql); return dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value ? Convert.ToInt32(dt.Rows[0][0]) : 0; } catch { return 0; } }

        // ══════════════════════════════════════════════════════════
        // COST INPUT (auto-calculate on change)
        // ══════════════════════════════════════════════════════════
        private void Cost_Changed(object sender, TextChangedEventArgs e) => RecalculateAll();

        /// <summary>
        /// Reads the six inputs, derives totals, writes KPIs and the budget bar, then rebuilds all
        /// four panels. Because it runs on every text change, each keystroke sends several database
        /// queries through the builders and FindCheapestSource.
        /// </summary>
        private void RecalculateAll()
        {
            double jobAds = D(txtJobAds);
            double agency = D(txtAgency);
            double tools = D(txtTools);
            double events = D(txtEvents);
            double other = D(txtOther);
            double total = jobAds + agency + tools + events + other;
            double budget = D(txtBudget);
            // For example, a total of 12,000 with 4 hires gives 3,000. With zero hires the result
            // is 0 instead of a division by zero.
            double cph = _hiredCount > 0 ? total / _hiredCount : 0;
            // This is negative when spending exceeds the budget, e.g. a total of 12,000 against a
            // budget of 10,000 leaves -2,000.
            double remaining = budget - total;
            // For example, 12,000 spent of a 10,000 budget gives 120. With no budget the result is
            // 0.
            double usedPct = budget > 0 ? (total / budget) * 100 : 0;
            // Uses the content of the selected currency item, or "QAR" when nothing is selected.
            string cur = (cmbCurrency.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "QAR";
            bool ar = _language == 0;

            // KPIs
            txtK1.Text = $"{total:N0} {cur}";
            txtK2.Text = $"{cph:N0} {cur}";
            // Shows the sign and the absolute value, e.g. "-2,000". Unlike K1 and K2, it has no
            // currency suffix.
            txtK5.Text = remaining < 0 ? $"-{Math.Abs(remaining):N0}" : $"{remaining:N0}";
            // The colour depends only on whether the remaining budget is negative.
            txtK5.Foreground = ToBrush(remaining < 0 ? "#EF4444" : "#22C55E");

            // Budget bar
            txtTotalCostVal.Text = $"{total:N0} {cur}";
            // When budget is 0 the label says no budget is set, instead of showing a percentage.
            lblBudgetPct.Text = budget > 0
                ? (ar ? $"{usedPct:F0}% من الميزانية" : $"{usedPct:F0}% of budget")
                : (ar ? "لم تحدد ميزانية" : "No budget set");
            // The bar is at most 300 px wide. For example, 50% gives 150 px and 120% is clamped to
            // 300 px; with no budget the width is 0.
            budgetBar.Width = budget > 0 ? Math.Min((usedPct / 100) * 300, 300) : 0;
            // Above 90% uses one colour, above 70% a second, and anything else a third. With no
            // budget usedPct is 0, so the third colour is used.
            budgetBar.Background = ToBrush(usedPct > 90 ? "#EF4444" : usedPct > 70 ? "#F59E0B" : "#10B981");

            // Cost breakdown chart
            BuildBreakdown(jobAds, agency, tools, events, other, total, cur);

            // Cost by source
            BuildBySource(total, cur);

            // ROI
            BuildROI(total, cur);

            // Efficiency
            BuildEfficiency(total, cph, cur);

            FindCheapestSource();
        }

        /// <summary>
        /// Parses with the current culture. Empty or unparsable text silently becomes 0, so a typo
        /// looks the same as a zero cost.
        /// </summary>
        private double D(TextBox tb) => double.TryParse(tb.Text, out var v) ? v : 0;

        // ══════════════════════════════════════════════════════════
        // BREAKDOWN CHART
        // ══════════════════════════════════════════════════════════
        private void BuildBreakdown(double ads, double agency, double tools, double events, double other, double total, string cur)
        {
            // The panel is cleared first because this runs on every recalculation; otherwise rows
            // would pile up.
            spBreakdown.Children.Clear();
            // With a zero total, percentages would divide by zero, so only the empty message is
            // shown.
            if (total == 0) { spBreakdown.Children.Add(EmptyMsg()); return; }
            bool ar = _language == 0;

            // Each tuple holds a label, a value and a colour. Categories whose value is zero or
            // negative are dropped, so the panel has at most five rows.
            var items = new[] {
                (ar?"إعلانات":"Job Ads", ads, "#10B981"),
                (ar?"وكالات":"Agencies", agency, "#2563EB"),
                (ar?"أدوات":"Tools", tools, "#D97706"),
                (ar?"فعاليات":"Events", events, "#8B5CF6"),
                (ar?"أخرى":"Other", other, "#64748B")
            }.Where(x => x.Item2 > 0).ToList();

            foreach (var (label, val, color) in items)
            {
                // For example, ads of 6,000 out of 12,000 give 50%, which becomes a 140 px bar;
                // 280 px is the width for a category holding the whole total.
                double pct = val / total * 100;
                double barW = (pct / 100.0) * 280;
                AddBarRow(spBreakdown, label, barW, $"{val:N0}", $"{pct:F0}%", color);
            }
        }

        // ══════════════════════════════════════════════════════════
        // COST BY SOURCE
        // ══════════════════════════════════════════════════════════
        private void BuildBySource(double total, string cur)
        {
            spBySource.Children.Clear();
            // This panel needs both a cost total and at least one hire, because its bars are
            // scaled against overall cost per hire.
            if (total == 0 || _hiredCount == 0) { spBySource.Children.Add(EmptyMsg()); return; }

            try
            {
                int cid = App.CompanyId;
                // Groups all candidates by source and counts candidates and hires per group. A
                // null source is labelled 'Other'.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT ISNULL(source, 'Other') AS src,
                           COUNT(*) AS cnt,
                           SUM(CASE WHEN status = 'Hired' THEN 1 ELSE 0 END) AS hired
                    FROM   candidates
                    
                    GROUP BY source
                    ORDER BY cnt DESC");

                int totalCandidates = 0;
                foreach (DataRow r in dt.Rows) totalCandidates += Convert.ToInt32(r["cnt"]);
                // Returns with the panel left blank, without the empty message, when the query
                // yields no candidates.
                if (totalCandidates == 0) return;

                int ci = 0;
                foreach (DataRow r in dt.Rows)
                {
                    string src = r["src"]?.ToString() ?? "Other";
                    int cnt = Convert.ToInt32(r["cnt"]);
                    int hired = Convert.ToInt32(r["hired"]);
                    // Total cost is shared among sources by their share of candidates, then
                    // divided by that source's hires. For example, 12,000 in total, 100
                    // candidates, and a source with 25 candidates and 2 hires get 3,000 allocated,
                    // or 1,500 per hire.
                    double pct = (double)cnt / totalCandidates;
                    double allocated = total * pct;
                    double cphSrc = hired > 0 ? allocated / hired : 0;
                    string color = Clrs[ci++ % Clrs.Length];
                    // The bar is scaled against overall cost per hire: a source equal to the
                    // overall figure gets 140 px, and anything at twice or more is clamped to 280
                    // px. With 3,000 overall, a source at 1,500 gets 70 px. Sources with no hires
                    // get 3 px.
                    double barW = cphSrc > 0 ? Math.Min(cphSrc / (total / Math.Max(_hiredCount, 1)) * 140, 280) : 3;
                    bool ar = _language == 0;
                    // Shows the per-hire figure and the hire count with no space before the word,
                    // e.g. "/2hire". Sources with no hires show 0 and a dash.
                    AddBarRow(spBySource, src, barW, $"{cphSrc:N0}", hired > 0 ? $"/{hired}{(ar ? "موظف" : "hire")}" : "—", color);
                }
            }
            catch { }
        }

        // ══════════════════════════════════════════════════════════
        // ROI
        // ══════════════════════════════════════════════════════════
        private void BuildROI(double total, string cur)
        {
            spROI.Children.Clear();
            // ROI needs hires to value and costs to divide by. Without them only the empty message
            // is shown.
            if (_hiredCount == 0 || total == 0) { spROI.Children.Add(EmptyMsg()); return; }
            bool ar = _language == 0;

            try
            {
                int cid = App.CompanyId;
                // Averages total_package over accepted offers in the whole table.
                var dt = DatabaseHelper.ExecuteQuery("SELECT AVG(total_package) AS avg_pkg FROM job_offers WHERE   status = 'Accepted'");
                // With no accepted offers AVG returns null, which becomes 0. Annual value is then
                // 0 and ROI shows -100%.
                double avgPkg = dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value ? Convert.ToDouble(dt.Rows[0][0]) : 0;
                // The average is treated as monthly and multiplied by 12 and by the hire count.
                // For example, 5,000 × 12 × 4 = 240,000.
                double annualValue = avgPkg * 12 * _hiredCount;
                // Continuing that example, against costs of 12,000 the ROI is (240,000 − 12,000) /
                // 12,000 × 100 = 1,900%.
                double roi = total > 0 ? ((annualValue - total) / total) * 100 : 0;

                AddInfoRow(spROI, ar ? "💰 متوسط الراتب الشهري" : "💰 Avg Monthly Package", $"{avgPkg:N0} {cur}", "#10B981");
                AddInfoRow(spROI, ar ? "📈 القيمة السنوية المقدرة" : "📈 Est. Annual Value", $"{annualValue:N0} {cur}", "#2563EB");
                AddInfoRow(spROI, ar ? "💵 إجمالي التكاليف" : "💵 Total Costs", $"{total:N0} {cur}", "#D97706");
                // The ROI value is coloured by its sign.
                AddInfoRow(spROI, ar ? "📊 عائد الاستثمار" : "📊 ROI", $"{roi:F0}%", roi >= 0 ? "#22C55E" : "#EF4444");
            }
            catch { }
        }

        // ══════════════════════════════════════════════════════════
        // EFFICIENCY
        // ══════════════════════════════════════════════════════════
        private void BuildEfficiency(double total, double cph, string cur)
        {
            // Unlike the other panels this one always draws its six rows, even when costs are
            // zero, in which case every cost figure reads 0.
            spEfficiency.Children.Clear();
            bool ar = _language == 0;
            int cid = App.CompanyId;

            // Candidates and interviews are counted across whole tables, and a failed query counts
            // as 0.
            int totalCands = GetCount("SELECT COUNT(*) FROM candidates ");
            int totalInterviews = GetCount("SELECT COUNT(*) FROM interviews  ");
            // For example, 12,000 over 60 candidates gives 200 per candidate. When there are no
            // candidates the result is 0.
            double costPerCandidate = totalCands > 0 ? total / totalCands : 0;
            double costPerInterview = totalInterviews > 0 ? total / totalInterviews : 0;
            // For example, 4 hires out of 60 candidates gives 6.666…, which the F1 format below
            // shows as 6.7%.
            double hireRate = totalCands > 0 ? (double)_hiredCount / totalCands * 100 : 0;

            AddInfoRow(spEfficiency, ar ? "👤 تكلفة لكل مرشح" : "👤 Cost per Candidate", $"{costPerCandidate:N0} {cur}", "#6366F1");
            AddInfoRow(spEfficiency, ar ? "🎤 تكلفة لكل مقابلة" : "🎤 Cost per Interview", $"{costPerInterview:N0} {cur}", "#0EA5E9");
            AddInfoRow(spEfficiency, ar ? "✅ تكلفة لكل توظيف" : "✅ Cost per Hire", $"{cph:N0} {cur}", "#10B981");
            AddInfoRow(spEfficiency, ar ? "📈 معدل التحويل" : "📈 Conversion Rate", $"{hireRate:F1}%", "#D97706");
            AddInfoRow(spEfficiency, ar ? "👥 إجمالي المرشحين" : "👥 Total Candidates", totalCands.ToString(), "#8B5CF6");
            AddInfoRow(spEfficiency, ar ? "🎤 إجمالي المقابلات" : "🎤 Total Interviews", totalInterviews.ToString(), "#EC4899");
        }

        // ══════════════════════════════════════════════════════════
        // CHEAPEST SOURCE (for KPI)
        // ══════════════════════════════════════════════════════════
        private void FindCheapestSource()
        {
            // Fills the fourth KPI with the source that has the highest hired-to-candidate ratio,
            // not the lowest cost. Only sources with at least one hire qualify.
            try
            {
                int cid = App.CompanyId;
                // The CAST to float keeps the ratio from being integer division, which would
                // truncate most ratios to 0. For example, 2 of 10 (0.2) ranks above 3 of 30 (0.1).
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT ISNULL(source, 'Other') AS src,
                           COUNT(*) AS cnt,
                           SUM(CASE WHEN status = 'Hired' THEN 1 ELSE 0 END) AS hired
                    FROM   candidates
                    
                    GROUP BY source
                    HAVING SUM(CASE WHEN status = 'Hired' THEN 1 ELSE 0 END) > 0
                    ORDER BY CAST(SUM(CASE WHEN status = 'Hired' THEN 1 ELSE 0 END) AS float)
                             / COUNT(*) DESC");
                // Shows a dash when no source has any hire, and also when the query throws.
                txtK4.Text = dt.Rows.Count > 0 ? (dt.Rows[0]["src"]?.ToString() ?? "—") : "—";
            }
            catch { txtK4.Text = "—"; }
        }

        // ══════════════════════════════════════════════════════════
        // UI HELPERS
        // ══════════════════════════════════════════════════════════
        private void AddBarRow(StackPanel parent, string label, double barW, string value, string extra, string color)
        {
            // Builds one row with three columns: a 70 px label, a star-sized bar column and a 75
            // px value area.
            var row = new Grid { Margin = new Thickness(0, 3, 0, 3) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75) });

            row.Children.Add(new TextBlock { Text = label, FontSize = 10,
                Foreground = ToBrush("#475569"), VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis });

            // The bar is always at least 3 px wide so tiny values stay visible. Its width comes
            // straight from the caller's pixel value.
            var bar = new Border { Background = ToBrush(color), CornerRadius = new CornerRadius(3),
                Height = 18, Width = Math.Max(barW, 3), HorizontalAlignment = HorizontalAlignment.Left, Opacity = 0.8 };
            Grid.SetColumn(bar, 1); row.Children.Add(bar);

            var valPanel = new StackPanel { Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            valPanel.Children.Add(new TextBlock { Text = value, FontSize = 10,
                FontWeight = FontWeights.Bold, Foreground = ToBrush(color) });
            // The extra text is drawn smaller, after a leading space, next to the bold value.
            valPanel.Children.Add(new TextBlock { Text = " " + extra, FontSize = 8,
                Foreground = ToBrush("#94A3B8") });
            Grid.SetColumn(valPanel, 2); row.Children.Add(valPanel);

            parent.Children.Add(row);
        }

        /// <summary>
        /// Builds a rounded card with the label on the left and an auto-width value on the right.
        /// Its colours are fixed here and do not use the theme resources that ApplyTheme writes.
        /// </summary>
        private void AddInfoRow(StackPanel parent, string label, string value, string color)
        {
            var border = new Border { Background = ToBrush("#FAFAFA"), CornerRadius = new CornerRadius(6),
                Padding = new Thickness(10, 5, 10, 5), Margin = new Thickness(0, 2, 0, 2) };

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            grid.Children.Add(new TextBlock { Text = label, FontSize = 11,
                Foreground = ToBrush("#475569"), VerticalAlignment = VerticalAlignment.Center });
            var valTb = new TextBlock { Text = value, FontSize = 13, FontWeight = FontWeights.Bold,
                Foreground = ToBrush(color), HorizontalAlignment = HorizontalAlignment.Right };
            Grid.SetColumn(valTb, 1); grid.Children.Add(valTb);

            border.Child = grid;
            parent.Children.Add(border);
        }

        /// <summary>
        /// Builds a new TextBlock on each call because a WPF element can have only one parent, and
        /// several panels may need the message at the same time.
        /// </summary>
        private TextBlock EmptyMsg() => new TextBlock
        {
            Text = _language == 0 ? "أدخل التكاليف لعرض التحليل" : "Enter costs to view analysis",
            FontSize = 12, Foreground = ToBrush("#94A3B8"), HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 30, 0, 0)
        };

        // ══════════════════════════════════════════════════════════
        // SAVE COSTS
        // ══════════════════════════════════════════════════════════
        private void BtnSaveCosts_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int cid = App.CompanyId;
                // The save is keyed on the current local year and month. The first save in a new
                // month therefore inserts a new row and does not update the previous month's row.
                int year = DateTime.Now.Year;
                int month = DateTime.Now.Month;
                double ja = D(txtJobAds), ag = D(txtAgency), tl = D(txtTools), ev = D(txtEvents), ot = D(txtOther);
                double total = ja + ag + tl + ev + ot;
                double budget = D(txtBudget);

                // An existing row for this year and month switches the save to an update.
                int exists = GetCount($"SELECT COUNT(*) FROM recruitment_costs " +
                    $"WHERE   cost_year = {year} AND cost_month = {month}");

                // This anonymous object is passed to the sync service as both the old and the new
                // values.
                var newData = new
                {
                    cost_year = year, cost_month = month, job_ads_cost = ja,
                    agency_cost = ag, tools_cost = tl, events_cost = ev,
                    other_cost = ot, total_cost = total, budget = budget
                };

                if (exists > 0)
                {
                    // Inv formats numbers with the invariant culture, so 1234.5 is always written
                    // as "1234.5" even when the UI culture uses a comma decimal separator. The
                    // machine name is written as an N'' Unicode literal.
                    DatabaseHelper.ExecuteNonQuery(
                        $"UPDATE recruitment_costs SET " +
                        $"job_ads_cost={Inv(ja)}, agency_cost={Inv(ag)}, tools_cost={Inv(tl)}, " +
                        $"events_cost={Inv(ev)}, other_cost={Inv(ot)}, total_cost={Inv(total)}, " +
                        $"budget={Inv(budget)}, Iding={App.UserCode}, " +
                        $"pc_nm=N'{Environment.MachineName}' " +
                        $"WHERE  cost_year={year} AND cost_month={month}");
                    // The update is tracked with record id 0, not the row's own Id.
                    _syncService?.TrackUpdate("recruitment_costs", 0, newData, newData);
                }
                else
                {
                    // Unlike the update, the insert also writes company_id.
                    DatabaseHelper.ExecuteNonQuery(
                        $"INSERT INTO recruitment_costs " +
                        $"(cost_year, cost_month, job_ads_cost, agency_cost, tools_cost, " +
                        $" events_cost, other_cost, total_cost, budget, " +
                        $" company_id, Iding, pc_nm) " +
                        $"VALUES ({year}, {month}, {Inv(ja)}, {Inv(ag)}, {Inv(tl)}, " +
                        $" {Inv(ev)}, {Inv(ot)}, {Inv(total)}, {Inv(budget)}, " +
                        $" {cid}, {App.UserCode}, N'{Environment.MachineName}')");

                    if (_syncService != null)
                    {
                        // The new row's id is taken as the highest Id in the table right after the
                        // insert.
                        var maxId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM recruitment_costs");
                        _syncService.TrackInsert("recruitment_costs", maxId, newData);
                    }
                }
                // The success message follows the page language. Any exception shows its raw
                // message instead.
                Work_Hub.Tools.msgs.Show(_language == 0 ? "تم حفظ التكاليف ✓" : "Costs saved ✓");
            }
            catch (Exception ex) { Tools.msgs.Show(ex.Message); }
        }

        // ══════════════════════════════════════════════════════════
        // PRINT & HELP
        // ══════════════════════════════════════════════════════════
        internal static string Inv(double v) => v.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Fills the shared static report fields on App that the print preview reads, as an
        /// Item/Amount table with eight rows.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool ar = _language == 0;
                string cur = (cmbCurrency.SelectedItem as ComboBoxItem)?.Content?.ToString();

                App.doc_orin = "1";
                App.rep_hed1 = txtPageTitle.Text;
                // The subtitle joins the first three KPI labels and values, so it reflects
                // whatever the last recalculation displayed.
                App.rep_sub_hed1 = $"{lblK1.Text}: {txtK1.Text}  |  {lblK2.Text}: {txtK2.Text}  |  {lblK3.Text}: {txtK3.Text}";

                App.rep_sub_hed2 = App.rep_sub_hed3 = App.rep_sub_hed4 = "";
                // Clears the shared column widths, headings and label settings before this
                // report's two columns are defined.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = App.rep_cols_wl[i] = App.rep_cols_l2[i] = App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                App.rep_cols[1] = ar ? "البند" : "Item";
                App.rep_cols[2] = ar ? "المبلغ" : "Amount";
                App.rep_cols_w[1] = 15; App.rep_cols_w[2] = 5;
                // Columns 3 to 26 are given zero width, so only the two defined columns appear.
                for (int i = 3; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                // Labels and values are parallel arrays in the same order. The last value is the
                // K2 text as displayed, currency included, while the others are plain formatted
                // numbers.
                string[] cl = ar
                    ? new[] { "إعلانات وظيفية", "وكالات توظيف", "أدوات وتقنية", "فعاليات ومعارض", "أخرى", "الإجمالي", "الميزانية", "تكلفة لكل توظيف" }
                    : new[] { "Job Ads", "Agencies", "Tools", "Events", "Other", "Total", "Budget", "Cost per Hire" };

                double total = D(txtJobAds) + D(txtAgency) + D(txtTools) + D(txtEvents) + D(txtOther);
                var it = new[] { $"{D(txtJobAds):N0}", $"{D(txtAgency):N0}", $"{D(txtTools):N0}", $"{D(txtEvents):N0}", $"{D(txtOther):N0}", $"{total:N0}", $"{D(txtBudget):N0}", txtK2.Text };

                // The arrays get one more slot than there are items, so with eight items each has
                // nine entries and the last stays null.
                int n = cl.Length + 1;
                // Every data, signature and last-row array is newly allocated at length n. Only
                // data1 and data2 are filled below; the rest hold nulls.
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
                App.data_back_color = new System.Drawing.Color[n];
                App.data_Fore_color = new System.Drawing.Color[n];

                for (int i = 0; i < cl.Length; i++) { App.data1[i] = cl[i]; App.data2[i] = it[i]; }
                App.ReportName = txtPageTitle.Text;
                var pp = new Tools.PrintPreviewWindow("Store_code", txtPageTitle.Text);
                // The preview gets the page's theme and opens modally.
                pp.ApplyTheme(_isDarkMode); pp.ShowDialog();
            }
            catch { }
        }

        private void BtnHelp_Click(object s, RoutedEventArgs e)
        {
            var hw = new Windows.CostPerHireHelpWindow(_language);
            // If setting the owner fails, the help window still opens, just without an owner.
            try { hw.Owner = Window.GetWindow(this); } catch { }
            hw.ShowDialog();
        }
        /// <summary>
        /// Only hides the control. It stays in the tree with its state intact.
        /// </summary>
        private void BtnMinimize_Click(object s, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        /// <summary>
        /// Tries three hosts in order. Inside the desktop window it closes just the current page;
        /// inside any other window it closes the whole window; otherwise it clears the
        /// ContentControl hosting the page.
        /// </summary>
        private void BtnClose_Click(object s, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            if (win is desktop dt) { dt.CloseCurrentPage(); return; }
            if (win != null) { win.Close(); return; }
            if (this.Parent is ContentControl cc) cc.Content = null;
        }

        // ══════════════════════════════════════════════════════════
        // THEME & LANGUAGE
        // ══════════════════════════════════════════════════════════
        public void ApplyTheme(bool isDarkMode)
        {
            // Stores the mode, sets the grid background, and writes five brushes under fixed keys
            // into this control's own resource dictionary.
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
                Resources["CardBackgroundBrush"] = new SolidColorBrush(System.Windows.Media.Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
                Resources["BorderBrush"] = ToBrush("#E2E8F0");
            }
        }
        /// <summary>
        /// Creates a new brush on every call. A string that is not a valid colour throws.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Sets FlowDirection for the whole control and fills the static labels. Texts built later,
        /// during recalculation, pick their language from _language themselves.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "تكلفة التوظيف" : "Cost per Hire";
            txtPageSubtitle.Text = ar ? "تحليل تكاليف عملية التوظيف" : "Recruitment cost analysis";
            lblK1.Text = ar ? "إجمالي التكاليف" : "Total Costs";
            lblK2.Text = ar ? "تكلفة لكل توظيف" : "Cost per Hire";
            lblK3.Text = ar ? "تم التوظيف" : "Hired";
            lblK4.Text = ar ? "أفضل مصدر" : "Best Source";
            lblK5.Text = ar ? "الميزانية المتبقية" : "Remaining Budget";
            lblCostInput.Text = ar ? "إدخال التكاليف" : "Cost Input";
            lblJobAds.Text = ar ? "إعلانات وظيفية" : "Job Ads";
            lblAgency.Text = ar ? "وكالات توظيف" : "Agencies";
            lblTools.Text = ar ? "أدوات وتقنية" : "Tools & Tech";
            lblEvents.Text = ar ? "فعاليات ومعارض" : "Events";
            lblOther.Text = ar ? "أخرى" : "Other";
            lblBudget.Text = ar ? "الميزانية المخصصة" : "Budget";
            lblCurrency.Text = ar ? "العملة" : "Currency";
            txtSaveCostBtn.Text = ar ? "حفظ التكاليف" : "Save Costs";
            lblTotalCost.Text = ar ? "إجمالي التكاليف:" : "Total Costs:";
            lblChart1.Text = ar ? "توزيع التكاليف" : "Cost Breakdown";
            lblChart2.Text = ar ? "التكلفة حسب المصدر" : "Cost by Source";
            lblChart3.Text = ar ? "عائد الاستثمار (ROI)" : "Return on Investment";
            lblChart4.Text = ar ? "كفاءة التوظيف" : "Hiring Efficiency";
        }
    }
}
