/*
 * Shows a form for scoring one interview against the active weighted evaluation criteria, then
 * writes per-criterion scores and a summary to the database and marks the interview completed. The
 * constructor checks permissions, fills the lookup combos and builds one row of controls per
 * criterion before it loads any saved scores, because saved scores are matched to rows by criteria
 * code. Each score edit reruns RecalculateTotal, which clamps the entry, recomputes the weighted
 * values, the percent and the grade, and writes them to labels. Saving reads those labels back,
 * replaces all score and evaluation rows for the interview, and records each change through the
 * optional sync service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Work_Hub.Data;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Recruitment.Recruitment4
{
    public partial class InterviewEvaluationPage : UserControl, Work_Hub.Interfaces.IThemeable
    {
        /// <summary>
        /// Copied from App.Language once at construction, so a later language change does not reach
        /// this page; 0 selects the Arabic captions and right-to-left layout, any other value
        /// selects English.
        /// </summary>
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// An empty string means a new evaluation; a code means the page opened to edit that
        /// interview, which decides the add or edit permission check.
        /// </summary>
        private string _editingInterviewCode = "";
        /// <summary>
        /// Left null when there is no connection string or construction throws, so every sync call
        /// below checks for null first.
        /// </summary>
        private readonly SyncService _syncService;

        /// <summary>
        /// Filled by LoadCriteria in display order; each entry keeps references to its own score,
        /// weighted and comment controls, and RecalculateTotal, LoadExistingScores and
        /// SaveEvaluation all read and write through it.
        /// </summary>
        private List<CriteriaScoreRow> _criteriaRows = new();

        /// <summary>
        /// Parameterless form for XAML and callers that start a blank evaluation; it passes an
        /// empty code, so the add permission applies.
        /// </summary>
        public InterviewEvaluationPage() : this("")
        {
        }

        public InterviewEvaluationPage(string interviewCode)
        {
            InitializeComponent();
            _language        = App.Language;
            _isDarkMode      = App.IsDarkMode;
            _editingInterviewCode = interviewCode ?? "";
        // A new evaluation needs add rights and an existing one needs edit rights; on denial the
        // page closes and the return skips the rest of setup, so no combos or criteria are ever
        // loaded.
        if (!(string.IsNullOrEmpty(_editingInterviewCode) ? PermissionGate.CanAdd("recruitment") : PermissionGate.CanEdit("recruitment"))) { PermissionGate.DenyAndClose(this); return; }
        Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "recruitment");

            // A failed connection is swallowed on purpose, so the page keeps working and only sync
            // tracking is lost.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); }
            catch { }

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // Combos must be filled before SelectedValue can match the interview code, and
            // criteria rows must exist before LoadExistingScores can match scores to them.
            LoadCombos();
            LoadCriteria();

            if (!string.IsNullOrEmpty(_editingInterviewCode))
            {
                // The combo leaves out cancelled and rescheduled interviews, so the code may match
                // no item; the scores are still loaded directly on the next line.
                try { cmbInterview.SelectedValue = _editingInterviewCode; } catch { }
                LoadExistingScores(_editingInterviewCode);
            }
        }

        // ── Combos ────────────────────────────────────────────────────────
        private void LoadCombos()
        {
            // In Arabic mode the SQL prefers the Arabic name and falls back to the English one,
            // and the reverse in English mode, so a name missing in one language still shows.
            long cid = App.CompanyId;
            bool ar  = _language == 0;
            string nameExpr = ar ? "ISNULL(c.full_name_ar, c.full_name_en)" : "ISNULL(c.full_name_en, c.full_name_ar)";

            // Interviews — excluding cancelled/rescheduled
            try
            {
                // Only interviews that are not cancelled or rescheduled are offered, newest first;
                // the candidate join is a left join, so interviews without a matching candidate
                // still show with an empty name.
                var dtInt = DatabaseHelper.ExecuteQuery($@"
                    SELECT i.interview_code,
                           {nameExpr}          AS cand_name,
                           i.interview_date,
                           i.interview_type,
                           i.round_number
                    FROM   interviews i
                    LEFT   JOIN candidates c
                           ON  i.candidate_id = c.candidate_code
                          
                    WHERE    i.status NOT IN ('Cancelled', 'Rescheduled')
                    ORDER  BY i.interview_date DESC");

                // The first item has an empty Code, so SelectedIndex 0 means no selection;
                // CmbInterview_Changed and SaveEvaluation both treat an empty code that way.
                var intList = new List<object?>
                {
                    new LookupOption { Code = "", Name = ar ? "— اختر مقابلة —" : "— Select Interview —" }
                };
                foreach (DataRow r in dtInt.Rows)
                {
                    // A null date shows as an empty pair of brackets; any other date is reduced to
                    // yyyy-MM-dd.
                    var dateStr = r["interview_date"] == DBNull.Value
                        ? "" : Convert.ToDateTime(r["interview_date"]).ToString("yyyy-MM-dd");
                    // Items are anonymous objects, so they must expose exactly Code and Name to
                    // match the DisplayMemberPath and SelectedValuePath set below.
                    intList.Add(new { Code = r["interview_code"]?.ToString() ?? "",
                                      Name = $"{r["interview_code"]} — {r["cand_name"]} ({dateStr})" });
                }
                // SelectedValue then returns the Code string, which is why callers read it with
                // "as string".
                cmbInterview.DisplayMemberPath  = "Name";
                cmbInterview.SelectedValuePath  = "Code";
                cmbInterview.ItemsSource        = intList;
                cmbInterview.SelectedIndex      = 0;
            }
            catch { }

            // Evaluators = Employees
            try
            {
                // Same language-first name fallback as the interview query, and it is also used
                // for sorting, so evaluators sort by the name actually shown.
                string empNameExpr = ar
                    ? "ISNULL(full_name_ar, full_name_en)"
                    : "ISNULL(full_name_en, full_name_ar)";
                // Counts an employee as active when is_active is null or its text form,
                // lowercased, is '1' or 'true'; this covers both bit and text storage.
                var dtEmp = DatabaseHelper.ExecuteQuery(
                    "SELECT emp_code, " + empNameExpr + " AS ename " +
                    "FROM employees " +
                    
                    "WHERE   (ISNULL(LOWER(CONVERT(VARCHAR(10), is_active)), '1') IN ('1','true')) " +
                    "ORDER BY " + empNameExpr);

                // The placeholder evaluator has an empty Code; SaveEvaluation does not reject it
                // and stores an empty evaluator_id.
                var evalList = new List<object?> { new { Code = "", Name = ar ? "— المقيّم —" : "— Evaluator —" } };
                foreach (DataRow r in dtEmp.Rows)
                    evalList.Add(new { Code = r["emp_code"]?.ToString() ?? "",
                                       Name = $"{r["emp_code"]} — {r["ename"]}" });

                cmbEvaluator.DisplayMemberPath = "Name";
                cmbEvaluator.SelectedValuePath = "Code";
                cmbEvaluator.ItemsSource       = evalList;
                cmbEvaluator.SelectedIndex     = 0;
            }
            catch { }

            // Recommendation
            cmbRecommendation.DisplayMemberPath = "Name";
            // The Code values are what SaveEvaluation stores as the recommendation and what
            // LoadExistingScores selects by, so they must stay in step with saved data.
            cmbRecommendation.SelectedValuePath = "Code";
            cmbRecommendation.ItemsSource = new[]
            {
                new LookupOption { Code = "", Name = ar ? "— اختر —" : "— Select —" },
                new LookupOption { Code = "StrongHire",  Name = ar ? "✅✅ توظيف مؤكد" : "✅✅ Strong Hire" },
                new LookupOption { Code = "Hire",        Name = ar ? "✅ توظيف" : "✅ Hire" },
                new LookupOption { Code = "Maybe",       Name = ar ? "🤔 ربما" : "🤔 Maybe" },
                new LookupOption { Code = "NoHire",      Name = ar ? "❌ لا توظيف" : "❌ No Hire" },
                new LookupOption { Code = "StrongNoHire",Name = ar ? "❌❌ رفض مؤكد" : "❌❌ Strong No Hire" },
            };
            // The placeholder's empty Code is saved as an empty recommendation when nothing is
            // chosen.
            cmbRecommendation.SelectedIndex = 0;

            // Rating
            cmbOverallRating.DisplayMemberPath = "Name";
            // Ratings are string codes "0" to "5" so they match the overall_rating text that
            // LoadExistingScores selects by.
            cmbOverallRating.SelectedValuePath = "Code";
            // Code "0" is the not-rated placeholder and is what SaveEvaluation stores when nothing
            // is chosen.
            var ratings = new List<object?> { new LookupOption { Code = "0", Name = ar ? "— اختر —" : "— Select —" } };
            // For i = 3 the name is three filled stars, two empty stars and "(3)".
            for (int i = 1; i <= 5; i++)
                ratings.Add(new { Code = i.ToString(), Name = new string('★', i) + new string('☆', 5 - i) + $" ({i})" });
            cmbOverallRating.ItemsSource   = ratings;
            cmbOverallRating.SelectedIndex = 0;
        }

        // ── Interview info ────────────────────────────────────────────────
        private void CmbInterview_Changed(object sender, SelectionChangedEventArgs e)
        {
            // The placeholder item yields an empty code, which hides the info card and leaves the
            // score fields as they are.
            var code = cmbInterview.SelectedValue as string ?? "";
            if (string.IsNullOrEmpty(code)) { interviewInfoCard.Visibility = Visibility.Collapsed; return; }

            try
            {
                bool ar  = _language == 0;
                long cid = App.CompanyId;
                string nameExpr = ar ? "ISNULL(c.full_name_ar, c.full_name_en)" : "ISNULL(c.full_name_en, c.full_name_ar)";
                // Single quotes are doubled before the code is placed inside the N'...' literal,
                // so a quote in the code does not end the string.
                var safe = code.Replace("'", "''");
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT {nameExpr}         AS cand_name,
                           i.interview_date,
                           i.interview_type,
                           i.round_number
                    FROM   interviews i
                    LEFT   JOIN candidates c
                           ON  i.candidate_id = c.candidate_code
                          
                    WHERE  i.interview_code = N'{safe}'
                    ");

                // With no matching row the card keeps its previous state, but the scores below are
                // still reloaded.
                if (dt.Rows.Count > 0)
                {
                    var r = dt.Rows[0];
                    txtInfoCand.Text  = r["cand_name"]?.ToString() ?? "—";
                    txtInfoDate.Text  = r["interview_date"] == DBNull.Value ? "—"
                                        : Convert.ToDateTime(r["interview_date"]).ToString("yyyy-MM-dd");
                    var type = r["interview_type"]?.ToString() ?? "";
                    // Known type codes get localized labels, "HR" stays the same in both
                    // languages, and any other value is shown as stored.
                    txtInfoType.Text = type switch
                    {
                        "InPerson"  => ar ? "حضوري"    : "In-Person",
                        "Phone"     => ar ? "هاتفي"    : "Phone",
                        "Video"     => ar ? "فيديو"    : "Video",
                        "Panel"     => ar ? "لجنة"     : "Panel",
                        "Technical" => ar ? "تقني"     : "Technical",
                        "HR"        => "HR",
                        "Final"     => ar ? "نهائي"    : "Final",
                        _           => type
                    };
                    // The card is shown only after all four values are filled, and any query
                    // failure hides it again in the catch.
                    txtInfoRound.Text = r["round_number"] != DBNull.Value ? r["round_number"].ToString() : "—";
                    interviewInfoCard.Visibility = Visibility.Visible;
                }

                // Load existing scores for this interview
                LoadExistingScores(code);
            }
            catch { interviewInfoCard.Visibility = Visibility.Collapsed; }
        }

        // ── Criteria rows ─────────────────────────────────────────────────
        private void LoadCriteria()
        {
            // Clearing both the panel and the list keeps them in step, so a reload never leaves
            // stale rows or duplicate criteria.
            spCriteria.Children.Clear();
            _criteriaRows.Clear();

            try
            {
                long cid = App.CompanyId;
                string nameExpr = _language == 0 ? "ISNULL(aname, ename)" : "ISNULL(ename, aname)";
                // Only active criteria, in code order; a null max_score counts as 10 and a null
                // weight as 1.0, so every row has usable numbers.
                var dt = DatabaseHelper.ExecuteQuery(@"
                    SELECT code,
                           " + nameExpr + @"              AS cname,
                           ISNULL(max_score, 10)  AS max_score,
                           ISNULL(weight, 1.0)    AS weight
                    FROM   evaluation_criteria
                    WHERE  is_active = 1
                    ORDER  BY code");

                // Row numbering starts at 1 and drives both the number label and the alternating
                // background.
                int rowIdx = 0;
                foreach (DataRow r in dt.Rows)
                {
                    rowIdx++;
                    var row = new CriteriaScoreRow
                    {
                        criteria_code = r["code"]?.ToString() ?? "",
                        criteria_name = r["cname"]?.ToString() ?? "",
                        max_score     = Convert.ToInt32(r["max_score"]),
                        weight        = Convert.ToDouble(r["weight"])
                    };

                    // Odd rows (1, 3, 5, ...) get a tinted background and even rows stay
                    // transparent.
                    bool isOdd = rowIdx % 2 == 1;
                    // Nine columns: number, name, max, score in 4, weighted in 6 and comment in 8,
                    // with fixed narrow gap columns at 3, 5 and 7.
                    var grid = new Grid { Margin = new Thickness(0, 2, 0, 2) };
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });  // #
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // name
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });  // max
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });   // gap
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });  // score
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });   // gap
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });  // weighted
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });   // gap
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // comment

                    // The border wraps the grid and is what goes into spCriteria; these colors are
                    // fixed here and do not follow ApplyTheme.
                    var rowBorder = new Border
                    {
                        Background = isOdd ? ToBrush("#FAFAFA") : System.Windows.Media.Brushes.Transparent,
                        CornerRadius = new CornerRadius(6),
                        Padding = new Thickness(4),
                        Child = grid
                    };

                    // Row number
                    var txtNum = new TextBlock
                    {
                        Text = rowIdx.ToString(),
                        FontSize = 11,
                        Foreground = ToBrush("#94A3B8"),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    // Column indexes here must match the column definitions above; moving a column
                    // means changing these numbers together.
                    Grid.SetColumn(txtNum, 0);
                    grid.Children.Add(txtNum);

                    // Criteria name + weight badge
                    var namePanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
                    namePanel.Children.Add(new TextBlock
                    {
                        Text = row.criteria_name,
                        FontSize = 12,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = ToBrush("#1E293B"),
                        VerticalAlignment = VerticalAlignment.Center
                    });
                    // The badge shows the weight to one decimal, so a weight of 1.5 reads "×1.5".
                    var weightBadge = new Border
                    {
                        Background = ToBrush("#F3E8FF"),
                        CornerRadius = new CornerRadius(4),
                        Padding = new Thickness(4, 1, 4, 1),
                        Margin = new Thickness(6, 0, 0, 0),
                        VerticalAlignment = VerticalAlignment.Center,
                        Child = new TextBlock
                        {
                            Text = $"×{row.weight:F1}",
                            FontSize = 9,
                            Foreground = ToBrush("#7C3AED"),
                            FontWeight = FontWeights.Bold
                        }
                    };
                    namePanel.Children.Add(weightBadge);
                    Grid.SetColumn(namePanel, 1);
                    grid.Children.Add(namePanel);

                    // Max score
                    var txtMax = new TextBlock
                    {
                        Text = row.max_score.ToString(),
                        FontSize = 12,
                        Foreground = ToBrush("#64748B"),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    Grid.SetColumn(txtMax, 2);
                    grid.Children.Add(txtMax);

                    // Score input
                    var txtScore = new TextBox
                    {
                        Height = 30, Width = 55, FontSize = 13, FontWeight = FontWeights.Bold,
                        TextAlignment = TextAlignment.Center,
                        BorderBrush = ToBrush("#FCA5A5"), BorderThickness = new Thickness(1.5),
                        Padding = new Thickness(2),
                        Text = "0",
                        Tag = row
                    };
                    // The custom template draws its own rounded border from the colors passed
                    // here.
                    txtScore.Template = CreateTextBoxTemplate("#FEF2F2", "#FCA5A5");
                    // Every keystroke in any score box reruns RecalculateTotal across all rows.
                    txtScore.TextChanged += Score_Changed;
                    // Keeping the control on the row is how RecalculateTotal, LoadExistingScores
                    // and SaveEvaluation reach this box without searching the visual tree.
                    row.txtScore = txtScore;
                    Grid.SetColumn(txtScore, 4);
                    grid.Children.Add(txtScore);

                    // Weighted score
                    var txtWeighted = new TextBlock
                    {
                        Text = "0.0", FontSize = 12, FontWeight = FontWeights.Bold,
                        Foreground = ToBrush("#D97706"),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    // Only written by RecalculateTotal; it shows this row's share of the 100-point
                    // total.
                    row.txtWeighted = txtWeighted;
                    Grid.SetColumn(txtWeighted, 6);
                    grid.Children.Add(txtWeighted);

                    // Comment
                    var txtComment = new TextBox
                    {
                        Height = 30, FontSize = 11,
                        BorderBrush = ToBrush("#E2E8F0"), BorderThickness = new Thickness(1),
                        Padding = new Thickness(6, 4, 6, 4)
                    };
                    txtComment.Template = CreateTextBoxTemplate("White", "#E2E8F0");
                    row.txtComment = txtComment;
                    Grid.SetColumn(txtComment, 8);
                    grid.Children.Add(txtComment);

                    // The row is added to the panel and the list together, so list index and
                    // on-screen order match.
                    spCriteria.Children.Add(rowBorder);
                    _criteriaRows.Add(row);
                }

                // In Arabic mode the count comes before the Arabic word, otherwise before
                // "criteria".
                txtCriteriaCount.Text = _language == 0
                    ? $"{_criteriaRows.Count} معيار" : $"{_criteriaRows.Count} criteria";
            }
            catch (Exception ex)
            {
                // A failed query shows its message in the status bar; rows added before the
                // failure stay in place.
                UpdateStatus(ex.Message, false);
            }
        }

        /// <summary>
        /// Builds a TextBox template with a rounded Border whose colors come from the parameters,
        /// so the TextBox's own Background and BorderBrush properties are not used.
        /// </summary>
        private System.Windows.Controls.ControlTemplate CreateTextBoxTemplate(string bg, string border)
        {
            var template = new System.Windows.Controls.ControlTemplate(typeof(System.Windows.Controls.TextBox));
            var bdFactory = new System.Windows.FrameworkElementFactory(typeof(Border));
            bdFactory.SetValue(Border.BackgroundProperty, ToBrush(bg));
            bdFactory.SetValue(Border.BorderBrushProperty, ToBrush(border));
            bdFactory.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            bdFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
            bdFactory.SetValue(Border.PaddingProperty, new Thickness(4));
            // TextBox hosts its editable text in the template element named PART_ContentHost, so
            // without this exact name the box would show no text.
            var scvFactory = new System.Windows.FrameworkElementFactory(typeof(ScrollViewer), "PART_ContentHost");
            bdFactory.AppendChild(scvFactory);
            template.VisualTree = bdFactory;
            return template;
        }

        /// <summary>
        /// The sender is ignored; all rows are recomputed because the total depends on every row.
        /// </summary>
        private void Score_Changed(object sender, TextChangedEventArgs e)
        {
            RecalculateTotal();
        }

        /// <summary>
        /// Each row contributes (score / max) × weight × 100 / total weight. With A max 10 weight 2
        /// scored 8 and B max 5 weight 1 scored 5, total weight is 3, A gives 53.3, B gives 33.3,
        /// the total is 86.7 out of 100, and the grade is A.
        /// </summary>
        private void RecalculateTotal()
        {
            double totalWeighted = 0;
            double totalMaxWeighted = 0;
            // Summed once per call, so changing a row's weight only takes effect on the next
            // recalculation.
            double totalWeights = _criteriaRows.Sum(c => c.weight);

            foreach (var row in _criteriaRows)
            {
                // Text that does not parse counts as 0 without being rewritten; parsing uses the
                // current culture.
                double.TryParse(row.txtScore?.Text, out double score);
                // Writing the clamped value back raises TextChanged again, which reruns this
                // method with the value already in range, so the recursion stops after one extra
                // pass.
                if (score > row.max_score) { score = row.max_score; if (row.txtScore != null) row.txtScore.Text = row.max_score.ToString(); }
                if (score < 0) { score = 0; if (row.txtScore != null) row.txtScore.Text = "0"; }

                // When the total weight is not positive, every row contributes 0 instead of
                // dividing by it.
                double weighted = totalWeights > 0 ? (score / row.max_score) * row.weight * 100.0 / totalWeights : 0;
                if (row.txtWeighted != null) row.txtWeighted.Text = $"{weighted:F1}";

                totalWeighted += weighted;
                // Each row's share of 100 is added, so this sum is 100 whenever the total weight
                // is positive, and the percent then equals the weighted total.
                totalMaxWeighted += totalWeights > 0 ? row.weight / totalWeights * 100.0 : 0;
            }

            // Guards the empty or zero-weight case, where the percent and the grade become 0 and
            // F.
            double pct = totalMaxWeighted > 0 ? (totalWeighted / totalMaxWeighted) * 100.0 : 0;

            // SaveEvaluation reads these three labels and the grade text back as the stored
            // totals, so their formats are part of what gets saved.
            txtTotalScore.Text = $"{totalWeighted:F1}";
            txtTotalMax.Text = $"/ {totalMaxWeighted:F0}";
            txtTotalPct.Text = $"{pct:F0}%";

            // Grade
            string grade; string gradeBg; string gradeFg;
            // Checked top down, so each branch covers its lower bound up to the bound above it: 90
            // and over is A+, 80 to below 90 is A, 70 is B, 60 is C, and anything lower is F.
            if (pct >= 90) { grade = "A+"; gradeBg = "#DCFCE7"; gradeFg = "#166534"; }
            else if (pct >= 80) { grade = "A"; gradeBg = "#DBEAFE"; gradeFg = "#1E40AF"; }
            else if (pct >= 70) { grade = "B"; gradeBg = "#FEF3C7"; gradeFg = "#92400E"; }
            else if (pct >= 60) { grade = "C"; gradeBg = "#FEE2E2"; gradeFg = "#991B1B"; }
            else { grade = "F"; gradeBg = "#FEE2E2"; gradeFg = "#DC2626"; }

            txtGrade.Text = grade;
            txtGrade.Foreground = ToBrush(gradeFg);
            gradeBadge.Background = ToBrush(gradeBg);
        }

        /// <summary>
        /// Resets the whole form first and then fills it from the saved rows for this interview, so
        /// switching interviews never shows the previous interview's values.
        /// </summary>
        private void LoadExistingScores(string interviewCode)
        {
            try
            {
                long cid = App.CompanyId;
                // The interview code is quote-escaped once here and reused in both queries.
                var safe = interviewCode.Replace("'", "''");
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT criteria_id, ISNULL(score, 0) AS score, comments
                    FROM   interview_scores
                    WHERE  interview_id = N'{safe}'
                    ");

                // Every row is reset, including rows with no saved score, before matching rows are
                // filled.
                foreach (var row in _criteriaRows)
                {
                    if (row.txtScore != null) row.txtScore.Text = "0";
                    if (row.txtComment != null) row.txtComment.Text = "";
                }
                cmbRecommendation.SelectedIndex = 0;
                cmbOverallRating.SelectedIndex = 0;
                txtStrengths.Text = ""; txtWeaknesses.Text = ""; txtNotes.Text = "";

                foreach (DataRow r in dt.Rows)
                {
                    var critCode = r["criteria_id"]?.ToString() ?? "";
                    // Saved scores are matched by criteria code; scores for criteria that are no
                    // longer active find no row and are skipped.
                    var row = _criteriaRows.FirstOrDefault(c => c.criteria_code == critCode);
                    if (row != null)
                    {
                        if (row.txtScore != null)
                            row.txtScore.Text = Convert.ToDouble(r["score"]).ToString("F0");
                        if (row.txtComment != null)
                            row.txtComment.Text = r["comments"]?.ToString() ?? "";
                    }
                }

                // Evaluation summary
                var dtEval = DatabaseHelper.ExecuteQuery($@"
                    SELECT recommendation, overall_rating,
                           strengths, weaknesses, evaluator_notes,Evaluator_id
                    FROM   interview_evaluations
                    WHERE  interview_id = N'{safe}'
                      ");

                // Only the first evaluation row is used; the evaluator is selected only if that
                // code is in the active employee list.
                if (dtEval.Rows.Count > 0)
                {
                    var r = dtEval.Rows[0];
                    cmbRecommendation.SelectedValue = r["recommendation"]?.ToString() ?? "";
                    cmbOverallRating.SelectedValue  = r["overall_rating"]?.ToString() ?? "0";
                    cmbEvaluator.SelectedValue      = r["Evaluator_id"]?.ToString() ?? "";
                    txtStrengths.Text    = r["strengths"]?.ToString() ?? "";
                    txtWeaknesses.Text   = r["weaknesses"]?.ToString() ?? "";
                    txtNotes.Text        = r["evaluator_notes"]?.ToString() ?? "";
                }

                // Refreshes the weighted labels, total and grade once all saved values are in
                // place.
                RecalculateTotal();
                // The title switches to edit mode only when some saved score or summary was found.
                if (dt.Rows.Count > 0 || dtEval.Rows.Count > 0) txtPageTitle.Text = _language == 0 ? "تعديل تقييم المقابلة" : "Edit Interview Evaluation";
            }
            catch { }
        }

        // ── Save ──────────────────────────────────────────────────────────
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves and then closes the page.
            SaveEvaluation(false);
        }

        private void BtnSaveNew_Click(object sender, RoutedEventArgs e)
        {
            // Saves and then clears the form for the next evaluation.
            SaveEvaluation(true);
        }

        // Erfasst gelöschte Score-/Evaluation-Zeilen vor dem ReCreate-Save.
        private void TrackRemoved(string safeInt, string safeEval)
        {
            // Without a sync service there is nothing to record, and no queries run.
            if (_syncService == null) return;
            // The escaped values are turned back into raw values for the sync payload, so doubled
            // quotes become single again.
            string rawInt = safeInt.Replace("''", "'");
            string rawEval = safeEval.Replace("''", "'");
            // Saved score rows whose criterion is not among the current rows will not be inserted
            // again, so they are recorded as deletions; the match ignores case.
            var names = new HashSet<string>(_criteriaRows.Select(c => c.criteria_code ?? ""), StringComparer.OrdinalIgnoreCase);
            var scDt = DatabaseHelper.ExecuteQuery($"SELECT criteria_id FROM interview_scores WHERE interview_id = N'{safeInt}'");
            foreach (DataRow row in scDt.Rows)
            {
                string cr = row["criteria_id"]?.ToString() ?? "";
                if (!names.Contains(cr)) _syncService.TrackDelete("interview_scores", 0, new { interview_id = rawInt, criteria_id = cr });
            }
            // The save deletes every evaluation row for the interview but inserts only the
            // selected evaluator's, so rows from any other evaluator are recorded as deletions.
            var evDt = DatabaseHelper.ExecuteQuery($"SELECT evaluator_id FROM interview_evaluations WHERE interview_id = N'{safeInt}'");
            foreach (DataRow row in evDt.Rows)
            {
                string ev = row["evaluator_id"]?.ToString() ?? "";
                if (!string.Equals(ev, rawEval, StringComparison.OrdinalIgnoreCase)) _syncService.TrackDelete("interview_evaluations", 0, new { interview_id = rawInt, evaluator_id = ev });
            }
        }

        private void SaveEvaluation(bool addNew)
        {
            try
            {
                // An empty code, meaning the placeholder item, stops the save before anything is
                // deleted.
                var code = cmbInterview.SelectedValue as string ?? "";
                if (string.IsNullOrEmpty(code))
                { UpdateStatus(_language == 0 ? "اختر مقابلة" : "Select an interview", false); return; }

                long cid   = App.CompanyId;
                var safeInt = code.Replace("'", "''");
                var safeEval = (cmbEvaluator.SelectedValue as string ?? "").Replace("'", "''");

                // Must run before the DELETE statements, because it reads the rows those
                // statements remove.
                TrackRemoved(safeInt, safeEval);

                // Delete existing scores for re-save (upsert)
                DatabaseHelper.ExecuteNonQuery($@"DELETE FROM interview_scores WHERE interview_id = N'{safeInt}'");

                // Save per-criteria scores
                foreach (var row in _criteriaRows)
                {
                    // Unparseable text saves as 0, and the invariant culture makes the SQL literal
                    // always use a dot, so 7,5 typed in a comma culture still becomes 7.5.
                    double.TryParse(row.txtScore?.Text, out double score);
                    var scoreStr = score.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    var comment = (row.txtComment?.Text ?? "").Replace("'", "''");
                    // The criteria code is escaped separately because it is placed in its own
                    // N'...' literal.
                    var critCode = row.criteria_code.Replace("'", "''");

                    DatabaseHelper.ExecuteNonQuery($@"
                        INSERT INTO interview_scores
                            (interview_id, criteria_id, score, comments,
                             company_id, Iding, pc_nm)
                        VALUES
                            (N'{safeInt}', N'{critCode}', {scoreStr}, N'{comment}',
                             {cid}, {App.UserCode}, N'{Environment.MachineName}')");

                    if (_syncService != null)
                    {
                        // The id is read as the table's highest Id right after the insert and is
                        // passed to the sync record.
                        int sid = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM interview_scores");
                        _syncService.TrackInsert("interview_scores", sid,
                            new { interview_id = safeInt, criteria_id = critCode, score, comments = comment });
                    }
                }

                // Also save summary to interview_evaluations
                var recommendation = cmbRecommendation.SelectedValue as string ?? "";
                var overallRating  = cmbOverallRating.SelectedValue as string ?? "0";
                var strengths      = txtStrengths.Text.Trim().Replace("'", "''");
                var weaknesses     = txtWeaknesses.Text.Trim().Replace("'", "''");
                var notes          = txtNotes.Text.Trim().Replace("'", "''");
                // Total, percent and grade are taken from the labels last written by
                // RecalculateTotal; the percent loses its "%" sign, so "87%" is stored as "87".
                var totalScoreStr  = txtTotalScore.Text;
                var pctStr         = txtTotalPct.Text.Replace("%", "");
                var gradeStr       = txtGrade.Text;

                // Delete existing for re-save
                DatabaseHelper.ExecuteNonQuery($@"DELETE FROM interview_evaluations WHERE interview_id = N'{safeInt}'");
                // Each save leaves exactly one summary row per interview, under the evaluator
                // chosen now.
                DatabaseHelper.ExecuteNonQuery($@"
                    INSERT INTO interview_evaluations
                        (interview_id, evaluator_id, recommendation, overall_rating,
                         strengths, weaknesses, evaluator_notes,
                         total_score, total_pct, grade,
                         company_id, Iding, pc_nm)
                    VALUES
                        (N'{safeInt}', N'{safeEval}', N'{recommendation}', N'{overallRating}',
                         N'{strengths}', N'{weaknesses}', N'{notes}',
                         N'{totalScoreStr}', N'{pctStr}', N'{gradeStr}',
                         {cid}, {App.UserCode}, N'{Environment.MachineName}')");

                if (_syncService != null)
                {
                    int evalId = DatabaseHelper.ExecuteScalar<int>("SELECT MAX(Id) FROM interview_evaluations");
                    _syncService.TrackInsert("interview_evaluations", evalId,
                        new { interview_id = safeInt, evaluator_id = safeEval, recommendation, overall_rating = overallRating,
                              strengths, weaknesses, evaluator_notes = notes,
                              total_score = totalScoreStr, total_pct = pctStr, grade = gradeStr });
                }

                // Mark interview as Completed
                try
                {
                    // Only interviews still Scheduled, Confirmed or InProgress are moved to
                    // Completed; other statuses are left alone.
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE interviews
                        SET    status = N'Completed',
                               Iding  = {App.UserCode},
                               pc_nm  = N'{Environment.MachineName}'
                        WHERE  interview_code = N'{safeInt}'
                           
                          AND  status IN ('Scheduled', 'Confirmed', 'InProgress')");
                    // The sync update is recorded after the statement whether or not any row
                    // matched, and errors in this block are ignored so the save still reports
                    // success.
                    _syncService?.TrackUpdate("interviews", 0, new { interview_code = safeInt, status = "Completed" }, new { interview_code = safeInt, status = "Completed" });
                }
                catch { }

                UpdateStatus(_language == 0 ? "تم حفظ التقييم" : "Evaluation saved", true);
                // Save & New resets the combos, text fields and score rows to their defaults and
                // recalculates, while keeping the loaded criteria rows.
                if (addNew)
                {
                    cmbInterview.SelectedIndex = 0;
                    cmbEvaluator.SelectedIndex = 0;
                    cmbRecommendation.SelectedIndex = 0;
                    cmbOverallRating.SelectedIndex = 0;
                    txtStrengths.Text = ""; txtWeaknesses.Text = ""; txtNotes.Text = "";
                    foreach (var row in _criteriaRows)
                    {
                        if (row.txtScore != null) row.txtScore.Text = "0";
                        if (row.txtComment != null) row.txtComment.Text = "";
                    }
                    interviewInfoCard.Visibility = Visibility.Collapsed;
                    RecalculateTotal();
                    txtPageTitle.Text = _language == 0 ? "نموذج تقييم المقابلة" : "Interview Evaluation";
                }
                else
                {
                    // A plain save closes the host once the data is written.
                    CloseParentWindow();
                }
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, false);
            }
        }

        // ── Help / Window ─────────────────────────────────────────────────
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opened as a modal dialog in the current language; if setting the owner fails the
            // dialog still opens, just without an owner.
            var dlg = new InterviewEvaluationHelpWindow(_language);
            try { dlg.Owner = Window.GetWindow(this); } catch { }
            dlg.ShowDialog();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the control; nothing is saved or reset, and making it visible again
            // restores the form as it was.
            Visibility = Visibility.Collapsed;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseParentWindow();
        }

        private void CloseParentWindow()
        {
            // A page hosted in its own window carries that window in Tag, and closing it takes
            // priority over every other host.
            if (Tag is Window hostedWindow)
            {
                hostedWindow.Close();
                return;
            }

            var win = Window.GetWindow(this);
            // Inside the desktop host only the current page is closed, not the whole window.
            if (win is desktop hostDesktop)
            {
                hostDesktop.CloseCurrentPage();
                return;
            }
            if (win != null) { win.Close(); return; }
            // With no window at all, the page removes itself from its content host.
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // A failed toast is ignored so the inline status text and indicator are still updated.
            try { Work_Hub.Helpers.Toast.Status(this, msg, ok); } catch { }

            txtStatus.Text = msg;
            // The indicator takes one color for success and another for failure, according to ok.
            statusIndicator.Fill = new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ok ? "#22C55E" : "#EF4444"));
        }

        // ── Theming ───────────────────────────────────────────────────────
        public void ApplyTheme(bool isDarkMode)
        {
            // Replaces the page background and the named brushes in this control's own resources;
            // the criteria rows built in code use fixed colors and do not change.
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
        /// Parses with ColorConverter, so both hex strings and named colors such as "White" work; a
        /// string it cannot parse throws.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush ToBrush(string hex)
        {
            return new System.Windows.Media.SolidColorBrush(
                (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
        }

        private void ApplyLanguage()
        {
            bool ar = _language == 0;
            // Arabic mode mirrors the whole page right to left, including the criteria grid
            // columns.
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            txtPageTitle.Text    = ar ? "نموذج تقييم المقابلة" : "Interview Evaluation Form";
            txtPageSubtitle.Text = ar ? "تقييم أداء المرشح بمعايير محددة" : "Score candidate performance by defined criteria";
            lblSec1.Text         = ar ? "اختيار المقابلة" : "Select Interview";
            lblInterview.Text    = ar ? "المقابلة" : "Interview";
            lblEvaluator.Text    = ar ? "المقيّم" : "Evaluator";
            lblInfoCand.Text     = ar ? "المرشح" : "Candidate";
            lblInfoDate.Text     = ar ? "التاريخ" : "Date";
            lblInfoType.Text     = ar ? "النوع" : "Type";
            lblInfoRound.Text    = ar ? "الجولة" : "Round";
            lblSec2.Text         = ar ? "معايير التقييم" : "Evaluation Criteria";
            lblHdrCriteria.Text  = ar ? "المعيار" : "Criteria";
            lblHdrMax.Text       = ar ? "من" : "Max";
            lblHdrScore.Text     = ar ? "الدرجة" : "Score";
            lblHdrWeighted.Text  = ar ? "الموزون" : "Weighted";
            lblHdrComment.Text   = ar ? "ملاحظة" : "Comment";
            lblTotalLabel.Text   = ar ? "المجموع الموزون:" : "Weighted Total:";
            lblPctLabel.Text     = ar ? "النسبة" : "Percent";
            lblSec3.Text         = ar ? "التوصية والملاحظات" : "Recommendation & Notes";
            lblRecommendation.Text = ar ? "التوصية" : "Recommendation";
            lblOverallRating.Text  = ar ? "التقييم الإجمالي" : "Overall Rating";
            lblStrengths.Text    = ar ? "نقاط القوة" : "Strengths";
            lblWeaknesses.Text   = ar ? "نقاط الضعف" : "Weaknesses";
            lblNotes.Text        = ar ? "ملاحظات عامة" : "General Notes";
            txtSaveBtn.Text      = ar ? "💾 حفظ" : "💾 Save";
            txtSaveNewBtn.Text   = ar ? "💾 حفظ وجديد" : "💾 Save & New";
            // Resets the status line to its ready text; UpdateStatus overwrites it later.
            txtStatus.Text       = ar ? "جاهز" : "Ready";
        }
    }
}
