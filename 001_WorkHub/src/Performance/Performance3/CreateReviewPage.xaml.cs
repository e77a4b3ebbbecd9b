/*
 * Runs a performance-review form: the constructor checks add or edit permission, loads active
 * employees into the employee search and the reviewer combo, then either loads a stored review or
 * proposes the next review code. Choosing an employee goes through SetEmployee, which picks a
 * reviewer from the employee's or department's manager, loads the employee's active goals into
 * _empGoals, shows a summary card, and pre-fills score, stars and the comment boxes from those
 * goals. Save runs an UPDATE when _editingReviewCode is set and an INSERT otherwise, then reports
 * the row to SyncService when one exists. Printing copies the form into App's static report fields
 * and opens a modal preview.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Tools;
using Work_Hub.Windows;

namespace Work_Hub.Performance.Performance3
{
    public partial class CreateReviewPage : UserControl, IThemeable
    {
        /// <summary>
        /// A value of 0 selects Arabic text and right-to-left layout; any other value selects
        /// English. It is read once from App.Language and never changes for the life of the page.
        /// </summary>
        private readonly int _language;
        /// <summary>
        /// Kept in a field because ApplyTheme can change it later and the print preview is themed
        /// from it.
        /// </summary>
        private bool _isDarkMode;
        /// <summary>
        /// A non-empty value puts the form in edit mode, so Save updates that review. After a first
        /// insert, Save stores the generated code here, so saving the same form again updates the
        /// new row instead of inserting a second one.
        /// </summary>
        private string _editingReviewCode = "";
        /// <summary>
        /// 0 means no stars are lit; 1 to 5 comes from a star click, AutoFillFromGoals or
        /// LoadReview. Save writes this value as overall_rating.
        /// </summary>
        private int _selectedRating = 0;
        /// <summary>
        /// An empty value means no employee is chosen; Save and print turn it into the sentinel "0"
        /// and stop.
        /// </summary>
        private string _selectedEmpCode = "";

        /// <summary>
        /// Maps emp_code to the "code - name" text shown in the picker, filled by LoadEmployees;
        /// SetEmployee falls back to the bare code when a code is missing here.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, string> _empNames = new();
        /// <summary>
        /// Stays null when App.dbConns is empty or construction throws; Save then skips change
        /// tracking entirely.
        /// </summary>
        private readonly SyncService _syncService;

        // بيانات الأهداف الخاصة بالموظف المحدد
        private System.Collections.Generic.List<GoalInfo> _empGoals = new();

        /// <summary>
        /// One row of employee_goals, trimmed to the fields the summary, auto-fill and print header
        /// use.
        /// </summary>
        private class GoalInfo
        {
            public string Title = "";
            public string Status = "";
            public string Category = "";
            public decimal Progress;
            public DateTime? TargetDate;
            /// <summary>
            /// A goal with no target date is never overdue, and neither is a Completed or Cancelled
            /// one. Example: target date yesterday with status InProgress gives true; the same date
            /// with status Completed gives false.
            /// </summary>
            public bool IsOverdue => TargetDate.HasValue && TargetDate.Value < DateTime.Today && Status != "Completed" && Status != "Cancelled";
        }

        /// <summary>
        /// Passing no code, an empty code or null opens a blank form for a new review; a non-empty
        /// code opens that review for editing.
        /// </summary>
        public CreateReviewPage(string editReviewCode = "")
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            _editingReviewCode = editReviewCode ?? "";
            // Edit mode needs the edit right and a new review needs the add right. On denial the
            // constructor returns right away, so none of the loading below runs.
            if (!(!string.IsNullOrEmpty(_editingReviewCode)
                   ? PermissionGate.CanEdit("performance")
                   : PermissionGate.CanAdd("performance")))
            {
                PermissionGate.DenyAndClose(this);
                return;
            }
            // Button permissions are applied on Loaded, when the buttons in the visual tree
            // already exist.
            Loaded += (s2, e2) => PermissionGate.ApplyToButtons(this, "performance");

            // Any exception here is swallowed and leaves _syncService null, which Save checks
            // before tracking.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _syncService = new SyncService(App.dbConns); } catch { }

            // The order matters: LoadReview calls RefreshStars, which walks the star buttons
            // BuildStars creates, and it calls SetEmployee and SelectComboByTag, which need the
            // names and reviewer items LoadEmployees fills.
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            BuildStars();
            LoadEmployees();

            if (!string.IsNullOrEmpty(_editingReviewCode))
                LoadReview();
            else
                GenerateCode();
        }

        /// <summary>
        /// Makes five star buttons, each with its star number as an int Tag, which RefreshStars
        /// casts back to int.
        /// </summary>
        private void BuildStars()
        {
            pnlStars.Children.Clear();
            for (int i = 1; i <= 5; i++)
            {
                // A C# for loop shares one variable i across all iterations, so the click handler
                // captures this per-iteration copy; with i itself, every click would see the final
                // value 6.
                int star = i;
                var tb = new TextBlock
                {
                    Text = "☆",
                    FontSize = 22,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Foreground = ToBrush("#CBD5E1")
                };
                var btn = new Button
                {
                    Width = 40, Height = 40,
                    Content = tb,
                    Margin = new Thickness(0, 0, 4, 0),
                    Cursor = Cursors.Hand,
                    Tag = i,
                    Template = MakeStarTemplate()
                };
                // Clicking a star sets the rating to that number and repaints; clicking the same
                // star again keeps the rating and does not toggle it off.
                btn.Click += (s, e) => { _selectedRating = star; RefreshStars(); };
                pnlStars.Children.Add(btn);
            }
        }

        /// <summary>
        /// Lights every star whose number is at or below the rating. Example: a rating of 3 fills
        /// stars 1 to 3 and empties 4 and 5, and a rating of 0 empties all five. Each child must be
        /// a Button with an int Tag and TextBlock content, or the casts throw.
        /// </summary>
        private void RefreshStars()
        {
            foreach (Button btn in pnlStars.Children)
            {
                int star = (int)btn.Tag;
                var tb = (TextBlock)btn.Content;
                bool filled = star <= _selectedRating;
                tb.Text = filled ? "★" : "☆";
                tb.Foreground = ToBrush(filled ? "#F59E0B" : "#CBD5E1");
            }
        }

        /// <summary>
        /// Returns a template that is just a transparent Border holding the content, so each star
        /// shows only its glyph without the default button chrome. Each call builds a new template.
        /// </summary>
        private static System.Windows.Controls.ControlTemplate MakeStarTemplate()
        {
            var tmpl = new System.Windows.Controls.ControlTemplate(typeof(Button));
            var factory = new System.Windows.FrameworkElementFactory(typeof(Border));
            factory.SetValue(Border.BackgroundProperty, System.Windows.Media.Brushes.Transparent);
            factory.AppendChild(new System.Windows.FrameworkElementFactory(typeof(ContentPresenter)));
            tmpl.VisualTree = factory;
            return tmpl;
        }

        // ════════════════════════════════════════════════════════
        //  تحميل الموظفين
        // ════════════════════════════════════════════════════════
        private void LoadEmployees()
        {
            // The name column follows the language and is used in both the select and the ORDER
            // BY, so the lists sort by the name in the current language.
            string nameCol = _language == 0 ? "full_name_ar" : "full_name_en";
            // Any failure is swallowed, leaving the lists filled only as far as the loop got.
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT emp_code, {nameCol} as ename FROM employees WHERE is_active = 1 ORDER BY {nameCol}");

                // The search control is set up and emptied before items are added, so reloading
                // does not duplicate entries.
                searchEmployee.Language = _language;
                searchEmployee.ApplyTheme(_isDarkMode);
                searchEmployee.Clear();
                _empNames.Clear();

                // المراجعون (يشملون جميع الموظفين النشطين)
                cmbReviewer.Items.Clear();
                // The placeholder's Tag "0" is the same sentinel Save treats as no reviewer
                // chosen.
                cmbReviewer.Items.Add(new ComboBoxItem
                {
                    Content = _language == 0 ? "-- اختر المراجع --" : "-- Select Reviewer --",
                    Tag = "0"
                });

                // Every active employee goes into both the employee search and the reviewer combo,
                // so any active employee can be picked as reviewer.
                foreach (DataRow r in dt.Rows)
                {
                    string code = r["emp_code"]?.ToString() ?? "";
                    string display = $"{code} - {r["ename"]}";
                    // A repeated code overwrites the dictionary entry, while both rows still
                    // appear in the two lists.
                    _empNames[code] = display;
                    searchEmployee.AddItem(display, code);

                    cmbReviewer.Items.Add(new ComboBoxItem
                    {
                        Content = display,
                        Tag = code
                    });
                }

                // Starts the reviewer combo on the placeholder so no reviewer is chosen by
                // default.
                cmbReviewer.SelectedIndex = 0;
            }
            catch { }
        }

        /// <summary>
        /// Proposes the next code as the largest numeric part of the existing REV- codes plus one,
        /// padded to four digits. Example: a largest code of REV-0041 gives REV-0042, and an empty
        /// table gives ISNULL(...,0)+1, which is REV-0001. If the query throws, for instance on a
        /// code whose remainder is not a number, a timestamp-based code is shown instead.
        /// </summary>
        private void GenerateCode()
        {
            try
            {
                var dt = DatabaseHelper.ExecuteQuery(
                    "SELECT ISNULL(MAX(CAST(REPLACE(review_code,'REV-','') AS INT)),0)+1 as nx FROM performance_reviews");
                // No row or a NULL result falls back to 1.
                int nx = dt.Rows.Count > 0 && dt.Rows[0]["nx"] != DBNull.Value ? Convert.ToInt32(dt.Rows[0]["nx"]) : 1;
                txtCode.Text = $"REV-{nx:D4}";
            }
            catch { txtCode.Text = $"REV-{DateTime.Now:yyyyMMddHHmm}"; }
        }

        // ════════════════════════════════════════════════════════
        //  تحميل مراجعة للتعديل
        // ════════════════════════════════════════════════════════
        private void LoadReview()
        {
            try
            {
                // ClearForm empties _editingReviewCode, so the code is saved first and restored
                // right after the call.
                string reviewCode = _editingReviewCode;
                ClearForm();
                _editingReviewCode = reviewCode;
                var dt = DatabaseHelper.ExecuteQuery(
                    $"SELECT * FROM performance_reviews WHERE review_code = N'{Safe(_editingReviewCode)}'");
                // When no row matches, the method returns silently with the form cleared and
                // _editingReviewCode still set.
                if (dt.Rows.Count == 0) return;
                var r = dt.Rows[0];

                txtCode.Text = r["review_code"]?.ToString() ?? "";
                // SetEmployee runs the goal auto-fill and reviewer auto-selection. The lines after
                // it then overwrite reviewer, score, stars and every text box with the stored
                // values, so the saved review wins over the suggestions.
                SetEmployee(r["emp_id"]?.ToString() ?? "");
                SelectComboByTag(cmbReviewer, r["reviewer_id"]?.ToString());
                SelectComboByTag(cmbType, r["review_type"]?.ToString());
                if (r["review_date"] != DBNull.Value)
                    dpDate.SelectedDate = Convert.ToDateTime(r["review_date"]);
                // The score is shown with one decimal, for example 72.5, and a NULL score shows as
                // "0".
                txtScore.Text = r["overall_score"] != DBNull.Value ? $"{Convert.ToDecimal(r["overall_score"]):F1}" : "0";
                // A NULL rating shows as no stars.
                _selectedRating = r["overall_rating"] != DBNull.Value ? Convert.ToInt32(r["overall_rating"]) : 0;
                RefreshStars();
                txtStrengths.Text = r["strengths"]?.ToString() ?? "";
                txtImprovements.Text = r["improvements"]?.ToString() ?? "";
                txtMgrComments.Text = r["manager_comments"]?.ToString() ?? "";
                txtEmpComments.Text = r["employee_comments"]?.ToString() ?? "";
                txtDevPlan.Text = r["development_plan"]?.ToString() ?? "";

                UpdateStatus(_language == 0 ? "تم تحميل المراجعة للتعديل" : "Review loaded for editing", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Central step when the employee changes: it updates the picker text and then drives the
        /// reviewer, goal and auto-fill steps below.
        /// </summary>
        private void SetEmployee(string code)
        {
            _selectedEmpCode = code ?? "";
            // Shows the placeholder for no employee, otherwise the mapped "code - name" text, or
            // the bare code when the code is not among the loaded active employees.
            txtEmployee.Text = string.IsNullOrEmpty(_selectedEmpCode)
                ? (_language == 0 ? "— اختر الموظف —" : "— Select employee —")
                : (_empNames.TryGetValue(_selectedEmpCode, out var n) && !string.IsNullOrEmpty(n) ? n : _selectedEmpCode);

            // An empty code only hides the goals card and skips the lookups; ClearForm relies on
            // this path.
            if (string.IsNullOrEmpty(_selectedEmpCode)) { cardGoals.Visibility = Visibility.Collapsed; return; }

            // AutoFillFromGoals reads the _empGoals list that LoadEmployeeGoals fills, so these
            // two calls must stay in this order.
            AutoSelectManager(_selectedEmpCode);
            LoadEmployeeGoals(_selectedEmpCode);
            AutoFillFromGoals();
        }

        private void EmployeePicker_Click(object sender, MouseButtonEventArgs e)
        {
            // Opens the popup first, then asks the search control to open inside it.
            popupEmployee.IsOpen = true;
            searchEmployee.Open();
        }

        private void searchEmployee_ItemSelected(object sender, Work_Hub.Controls.SearchItemSelectedEventArgs e)
        {
            // A null code becomes empty, which resets the form to no employee.
            SetEmployee(e.Code ?? "");
            popupEmployee.IsOpen = false;
        }

        private void searchEmployee_SearchClosed(object sender, System.EventArgs e)
        {
            popupEmployee.IsOpen = false;
        }

        /// <summary>
        /// اختيار المدير المباشر للموظف تلقائيًا
        /// </summary>
        private void AutoSelectManager(string empCode)
        {
            // Tries the employee's own manager_id first and falls back to the department's
            // manager_emp_id only when that gives nothing usable. The reviewer changes only if the
            // code matches an item Tag in cmbReviewer; otherwise the earlier selection stays, and
            // any query error is swallowed.
            try
            {
                // البحث عن المدير المباشر من بيانات الموظف
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT manager_id FROM employees
                    WHERE emp_code = N'{Safe(empCode)}'
                      AND manager_id IS NOT NULL AND manager_id != '' AND manager_id != '0'");
                // The query already excludes NULL, empty and '0', and the C# check repeats those
                // rules before selecting.
                if (dt.Rows.Count > 0 && dt.Rows[0]["manager_id"] != DBNull.Value)
                {
                    string mgrCode = dt.Rows[0]["manager_id"]?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(mgrCode) && mgrCode != "0")
                    {
                        SelectComboByTag(cmbReviewer, mgrCode);
                        // Returning here skips the department fallback once a direct manager is
                        // found.
                        return;
                    }
                }
            }
            catch { }

            // محاولة البحث عن المدير من القسم
            try
            {
                // The LEFT JOIN still returns a row for an employee with no matching department,
                // with a NULL manager, which the DBNull check below filters out.
                var dt2 = DatabaseHelper.ExecuteQuery($@"
                    SELECT d.manager_emp_id
                    FROM employees e
                    LEFT JOIN departments d ON d.code = e.dept_id
                    WHERE e.emp_code = N'{Safe(empCode)}'");
                if (dt2.Rows.Count > 0 && dt2.Rows[0]["manager_emp_id"] != DBNull.Value)
                {
                    string mgrCode = dt2.Rows[0]["manager_emp_id"]?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(mgrCode) && mgrCode != "0")
                        SelectComboByTag(cmbReviewer, mgrCode);
                }
            }
            catch { }
        }

        /// <summary>
        /// تحميل جميع أهداف الموظف وعرض ملخص الأداء
        /// </summary>
        private void LoadEmployeeGoals(string empCode)
        {
            // Clearing first means a failed query leaves an empty list, which then hides the card.
            _empGoals.Clear();
            try
            {
                // Only active goals are read. Sorting by status text and then target date sets the
                // order of names in the labels and in the auto-filled lists.
                var dt = DatabaseHelper.ExecuteQuery($@"
                    SELECT goal_title, goal_status, category, progress_percent, target_date
                    FROM employee_goals
                    WHERE employee_id = N'{Safe(empCode)}' AND is_active = 1
                    ORDER BY goal_status, target_date");

                foreach (DataRow r in dt.Rows)
                {
                    // A NULL progress counts as 0, and a NULL target date leaves TargetDate empty,
                    // which keeps the goal from being overdue.
                    _empGoals.Add(new GoalInfo
                    {
                        Title     = r["goal_title"]?.ToString() ?? "",
                        Status    = r["goal_status"]?.ToString() ?? "NotStarted",
                        Category  = r["category"]?.ToString() ?? "",
                        Progress  = r["progress_percent"] != DBNull.Value ? Convert.ToDecimal(r["progress_percent"]) : 0,
                        TargetDate = r["target_date"] != DBNull.Value ? Convert.ToDateTime(r["target_date"]) : null
                    });
                }
            }
            catch { }

            // With no goals the card is hidden and the auto-fill step does nothing.
            if (_empGoals.Count == 0)
            {
                cardGoals.Visibility = Visibility.Collapsed;
                return;
            }

            cardGoals.Visibility = Visibility.Visible;

            // Goals whose status is neither Completed, InProgress nor OnTrack still count in the
            // total. Example: goals at 100, 60, 30 and 10 percent give an average of 50, shown as
            // "50%".
            int total     = _empGoals.Count;
            int completed = _empGoals.Count(g => g.Status == "Completed");
            int inProg    = _empGoals.Count(g => g.Status == "InProgress" || g.Status == "OnTrack");
            int overdue   = _empGoals.Count(g => g.IsOverdue);
            // Average is only reached with at least one goal, because the empty case returned
            // above.
            decimal avg   = _empGoals.Average(g => g.Progress);

            txtGTotal.Text    = total.ToString();
            txtGDone.Text     = completed.ToString();
            txtGProgress.Text = inProg.ToString();
            txtGOverdue.Text  = overdue.ToString();
            txtGAvg.Text      = $"{avg:F0}%";
            txtGoalPct.Text   = $"{avg:F0}%";

            // شريط التقدم بنفس نسبة العرض
            string color = avg >= 80 ? "#16A34A" : avg >= 50 ? "#F59E0B" : "#EF4444";
            // An average of 80 or more picks the first color, 50 or more the second, anything
            // lower the third. Example: 79.6 takes the second color although it displays as "80%"
            // after F0 rounding.
            goalProgressFill.Background = ToBrush(color);
            txtGoalPct.Foreground = ToBrush(color);

            // تعيين العرض بعد ظهور الشريط
            try
            {
                // The fill width is the parent grid's width times avg/100; for example, a 300-wide
                // grid and an average of 50 give 150. It is set on Loaded for a bar not yet laid
                // out, and set right away when the grid already has a width.
                goalProgressFill.Loaded += (s2, e2) =>
                {
                    var parent = goalProgressFill.Parent as Grid;
                    if (parent != null)
                        goalProgressFill.Width = parent.ActualWidth * (double)(avg / 100);
                };
                var grid = goalProgressFill.Parent as Grid;
                if (grid != null && grid.ActualWidth > 0)
                    goalProgressFill.Width = grid.ActualWidth * (double)(avg / 100);
            }
            catch { }

            // Completed titles are joined with the Arabic comma in both languages, and an empty
            // result clears the label.
            var completedNames = _empGoals.Where(g => g.Status == "Completed").Select(g => g.Title).ToList();
            lblCompletedGoals.Text = completedNames.Count > 0 ? "✅ " + (_language == 0 ? "مكتمل: " : "Completed: ") + string.Join("، ", completedNames) : "";

            var overdueNames = _empGoals.Where(g => g.IsOverdue).Select(g => g.Title).ToList();
            lblOverdueGoals.Text = overdueNames.Count > 0 ? "⏰ " + (_language == 0 ? "متأخر: " : "Overdue: ") + string.Join("، ", overdueNames) : "";
        }

        /// <summary>
        /// الملء التلقائي: تقييم + نقاط قوة + مجالات تحسين
        /// </summary>
        private void AutoFillFromGoals()
        {
            // With no goals, every field keeps whatever it held before.
            if (_empGoals.Count == 0) return;

            // The score becomes the average progress with one decimal. Stars follow fixed bands:
            // 90 and up is 5, 75 is 4, 60 is 3, 40 is 2, and anything lower is 1, so a filled goal
            // list never leaves 0 stars. Example: an average of 74.9 gives a score of "74.9" and 3
            // stars.
            decimal avgProgress = _empGoals.Average(g => g.Progress);

            // التقييم الرقمي من متوسط الأهداف
            txtScore.Text = $"{avgProgress:F1}";

            // الدرجة (نجوم)
            _selectedRating = avgProgress >= 90 ? 5 : avgProgress >= 75 ? 4 : avgProgress >= 60 ? 3 : avgProgress >= 40 ? 2 : 1;
            RefreshStars();

            // نقاط القوة ← الأهداف المكتملة
            var completed = _empGoals.Where(g => g.Status == "Completed").ToList();
            // Each completed goal becomes one strengths line with its category label and progress;
            // with none, a fixed message replaces any earlier text.
            if (completed.Count > 0)
            {
                var k = completed.Select(g => $"• {g.Title} ({GetCategoryText(g.Category)}) — {(_language == 0 ? "مكتمل" : "Completed")} {g.Progress:F0}%");
                // Lines are joined with CRLF so each goal sits on its own line in the text box.
                txtStrengths.Text = string.Join("\r\n", k);
            }
            else
            {
                txtStrengths.Text = _language == 0 ? "لا توجد أهداف مكتملة حتى الآن" : "No completed goals yet";
            }

            // مجالات التحسين ← الأهداف المتأخرة أو المعرّضة للخطر
            var problems = _empGoals.Where(g => g.IsOverdue || g.Status == "AtRisk").ToList();
            // Overdue goals and AtRisk goals feed the improvement areas. A goal that is both is
            // labelled overdue, because that check comes first.
            if (problems.Count > 0)
            {
                var k = problems.Select(g =>
                {
                    string ts = g.IsOverdue ? (_language == 0 ? "متأخر" : "Overdue") : (_language == 0 ? "في خطر" : "At Risk");
                    return $"• {g.Title} — {ts} ({g.Progress:F0}%)";
                });
                txtImprovements.Text = string.Join("\r\n", k);
            }
            else
            {
                txtImprovements.Text = _language == 0 ? "لا توجد أهداف متأخرة أو في خطر" : "No overdue or at-risk goals";
            }

            // خطة التطوير: الأهداف التي نسبة الإنجاز منخفضة
            var lowProgress = _empGoals
                .Where(g => g.Progress < 50 && g.Status != "Completed" && g.Status != "Cancelled")
                .ToList();
            // The development plan lists unfinished, non-cancelled goals under 50 percent. Failing
            // that, it uses a fixed text when every goal is Completed, and otherwise it is blank.
            // Example: one Completed and one Cancelled goal matches neither case, so the plan is
            // empty.
            if (lowProgress.Count > 0)
            {
                var k = lowProgress.Select(g =>
                    $"• {(_language == 0 ? "تطوير" : "Develop")}: {g.Title} ({g.Progress:F0}% → {(_language == 0 ? "يحتاج دعم" : "Needs support")})");
                txtDevPlan.Text = string.Join("\r\n", k);
            }
            else if (_empGoals.All(g => g.Status == "Completed"))
            {
                txtDevPlan.Text = _language == 0
                    ? "• تحديد أهداف جديدة أكثر تحدياً للفترة القادمة\n• توسيع نطاق المسؤوليات"
                    : "• Set more challenging goals for next period\n• Expand scope of responsibilities";
            }
            else txtDevPlan.Text = "";

            // The status line reports how many goals fed the suggestions.
            UpdateStatus(_language == 0
                ? $"تم تحميل {_empGoals.Count} هدف — التقييم والتعليقات مقترحة تلقائياً ويمكن التعديل"
                : $"Loaded {_empGoals.Count} goals — Score and comments auto-suggested, editable", true);
        }

        // ════════════════════════════════════════════════════════
        //  حفظ
        // ════════════════════════════════════════════════════════
        private void BtnSaveDraft_Click(object sender, RoutedEventArgs e) => Save("Draft");
        /// <summary>
        /// Both buttons run the same Save and differ only in the status string; Submitted also
        /// stamps submitted_date with the current local time, while Draft writes NULL there,
        /// including on update.
        /// </summary>
        private void BtnSubmit_Click(object sender, RoutedEventArgs e) => Save("Submitted");

        /// <summary>
        /// Checks run in this order: employee, reviewer, date, then score. The first failure shows
        /// a message and returns with nothing written.
        /// </summary>
        private void Save(string status)
        {
            // The empty selection maps to the same "0" sentinel the reviewer placeholder uses.
            string empCode   = !string.IsNullOrEmpty(_selectedEmpCode) ? _selectedEmpCode : "0";
            string reviewerCode = (cmbReviewer.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "0";
            // With no type selected, or an item without a Tag, the type defaults to Quarterly.
            string reviewType = (cmbType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Quarterly";

            if (empCode == "0") { UpdateStatus(_language == 0 ? "اختر الموظف" : "Select employee", false); return; }
            if (reviewerCode == "0") { UpdateStatus(_language == 0 ? "اختر المراجع" : "Select reviewer", false); return; }
            if (dpDate.SelectedDate == null) { UpdateStatus(_language == 0 ? "حدد التاريخ" : "Select date", false); return; }

            decimal score;
            // Text that does not parse under the current culture becomes 0 and saves without
            // complaint; the range check is inclusive, so both 0 and 100 pass.
            if (!decimal.TryParse(txtScore.Text, out score)) score = 0;
            if (score < 0 || score > 100) { UpdateStatus(_language == 0 ? "التقييم بين 0 و 100" : "Score 0-100", false); return; }

            // These values go through Safe, which doubles single quotes and trims, before being
            // put inside the SQL text; the sync payload below uses the trimmed raw text instead.
            string code   = Safe(txtCode.Text);
            string date   = $"{dpDate.SelectedDate:yyyy-MM-dd}";
            string strengths    = Safe(txtStrengths.Text);
            string improvements = Safe(txtImprovements.Text);
            string mgrComments  = Safe(txtMgrComments.Text);
            string empComments  = Safe(txtEmpComments.Text);
            string devPlan      = Safe(txtDevPlan.Text);
            // This value carries its own quotes, or is the bare keyword NULL, so it is placed in
            // the SQL without extra quotes.
            string submittedDate = status == "Submitted" ? $"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}'" : "NULL";
            // The machine name is stored in pc_nm with each write.
            string pcName = Safe(Environment.MachineName);

            try
            {
                // On update, the modified and Iding columns take App.UserCode and the server time,
                // while created and company columns are not touched.
                if (!string.IsNullOrEmpty(_editingReviewCode))
                {
                    DatabaseHelper.ExecuteNonQuery($@"
                        UPDATE performance_reviews SET
                            emp_id=N'{Safe(empCode)}', reviewer_id=N'{Safe(reviewerCode)}', review_type=N'{reviewType}',
                            review_date='{date}', overall_score={score}, overall_rating={_selectedRating},
                            strengths=N'{strengths}', improvements=N'{improvements}',
                            manager_comments=N'{mgrComments}', employee_comments=N'{empComments}',
                            development_plan=N'{devPlan}', status=N'{status}',
                            submitted_date={submittedDate},
                            modified_by={App.UserCode}, modified_date=GETDATE(),
                            Iding={App.UserCode}, pc_nm=N'{pcName}'
                        WHERE review_code=N'{Safe(_editingReviewCode)}'");
                    // The Id is read back by review code, and the same anonymous object is passed
                    // to TrackUpdate as both arguments.
                    if (_syncService != null)
                    {
                        int editId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM performance_reviews WHERE review_code=N'{Safe(_editingReviewCode)}'");
                        var editRow = new
                        {
                            review_code = _editingReviewCode, emp_id = empCode, reviewer_id = reviewerCode,
                            review_type = reviewType, review_date = date, overall_score = score,
                            overall_rating = _selectedRating, strengths = (txtStrengths.Text ?? "").Trim(), improvements = (txtImprovements.Text ?? "").Trim(),
                            manager_comments = (txtMgrComments.Text ?? "").Trim(), employee_comments = (txtEmpComments.Text ?? "").Trim(),
                            development_plan = (txtDevPlan.Text ?? "").Trim(), status
                        };
                        _syncService.TrackUpdate("performance_reviews", editId, editRow, editRow);
                    }
                }
                else
                {
                    // DatabaseHelper.GenerateSequentialCode receives table, column, prefix REV-
                    // and width 4, with the INSERT leaving review_code as @code. The code it
                    // returns is kept in _editingReviewCode, so the form switches to edit mode for
                    // later saves.
                    _editingReviewCode = DatabaseHelper.GenerateSequentialCode(
                        "performance_reviews",
                        "review_code",
                        "REV-",
                        4,
                        $@"
                        INSERT INTO performance_reviews
                            (review_code, emp_id, reviewer_id, review_type, review_date,
                             overall_score, overall_rating, strengths, improvements,
                             manager_comments, employee_comments, development_plan,
                             status, submitted_date, company_id,
                             created_by, created_date, modified_by, modified_date,
                             Iding, pc_nm)
                        VALUES
                            (@code, N'{Safe(empCode)}', N'{Safe(reviewerCode)}', N'{reviewType}', '{date}',
                             {score}, {_selectedRating}, N'{strengths}', N'{improvements}',
                             N'{mgrComments}', N'{empComments}', N'{devPlan}',
                             N'{status}', {submittedDate}, {App.CompanyId},
                             {App.UserCode}, GETDATE(), {App.UserCode}, GETDATE(),
                             {App.UserCode}, N'{pcName}')");

                    // The new row's Id is found by the code just returned, then reported with
                    // TrackInsert.
                    if (_syncService != null)
                    {
                        int newId = DatabaseHelper.ExecuteScalar<int>($"SELECT Id FROM performance_reviews WHERE review_code=N'{Safe(_editingReviewCode)}'");
                        var newRow = new
                        {
                            review_code = _editingReviewCode, emp_id = empCode, reviewer_id = reviewerCode,
                            review_type = reviewType, review_date = date, overall_score = score,
                            overall_rating = _selectedRating, strengths = (txtStrengths.Text ?? "").Trim(), improvements = (txtImprovements.Text ?? "").Trim(),
                            manager_comments = (txtMgrComments.Text ?? "").Trim(), employee_comments = (txtEmpComments.Text ?? "").Trim(),
                            development_plan = (txtDevPlan.Text ?? "").Trim(), status
                        };
                        _syncService.TrackInsert("performance_reviews", newId, newRow);
                    }
                }

                // The success text is shown both in a message box and on the status line.
                string msg2 = status == "Draft"
                    ? (_language == 0 ? "تم حفظ المسودة بنجاح ✅" : "Draft saved ✅")
                    : (_language == 0 ? "تم إرسال المراجعة بنجاح 📤" : "Review submitted 📤");
                msgs.Show(msg2);
                UpdateStatus(msg2, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// Clearing also proposes a fresh code, since ClearForm leaves txtCode as it was.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e) { ClearForm(); GenerateCode(); UpdateStatus(_language == 0 ? "تم مسح النموذج" : "Form cleared", true); }

        /// <summary>
        /// Resets every field to new-review defaults and leaves edit mode; index 2 selects the
        /// third review type item.
        /// </summary>
        private void ClearForm()
        {
            _editingReviewCode = ""; _selectedEmpCode = "";
            _empGoals.Clear();
            // Passing an empty code updates the picker placeholder and skips all employee lookups.
            SetEmployee("");
            cmbReviewer.SelectedIndex = 0;
            cmbType.SelectedIndex = 2;
            dpDate.SelectedDate = DateTime.Today;
            txtScore.Text = "0"; _selectedRating = 0;
            RefreshStars();
            txtStrengths.Clear(); txtImprovements.Clear();
            txtMgrComments.Clear(); txtEmpComments.Clear(); txtDevPlan.Clear();
            cardGoals.Visibility = Visibility.Collapsed;
        }

        // ════════════════════════════════════════════════════════
        //  طباعة
        // ════════════════════════════════════════════════════════
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Printing without a chosen employee returns silently.
            string empCode = !string.IsNullOrEmpty(_selectedEmpCode) ? _selectedEmpCode : "0";
            if (empCode == "0") return;
            try
            {
                bool isAr  = _language == 0;
                string empName = txtEmployee.Text ?? "";
                string reviewerName = (cmbReviewer.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
                string typeName     = (cmbType.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";

                // The header lines come from the visible form text, so an unsaved review prints
                // exactly as shown.
                App.rep_hed1       = txtPageTitle.Text;
                App.rep_sub_hed1   = $"{(isAr ? "الموظف" : "Employee")}: {empName}";
                App.rep_sub_hed2   = $"{(isAr ? "المراجع" : "Reviewer")}: {reviewerName}  |  {typeName}  |  {dpDate.SelectedDate:yyyy-MM-dd}";
                // With goals loaded, the third header line adds goal counts and average progress
                // before the score; without goals, it shows only score and stars.
                App.rep_sub_hed3   = _empGoals.Count > 0
                    ? (isAr
                        ? $"الأهداف: {_empGoals.Count}  |  مكتمل: {_empGoals.Count(g => g.Status == "Completed")}  |  متأخر: {_empGoals.Count(g => g.IsOverdue)}  |  متوسط: {_empGoals.Average(g => g.Progress):F0}%  |  التقييم: {txtScore.Text}  |  النجوم: {_selectedRating}/5"
                        : $"Goals: {_empGoals.Count}  |  Done: {_empGoals.Count(g => g.Status == "Completed")}  |  Overdue: {_empGoals.Count(g => g.IsOverdue)}  |  Avg: {_empGoals.Average(g => g.Progress):F0}%  |  Score: {txtScore.Text}  |  Stars: {_selectedRating}/5")
                    : $"{(isAr ? "التقييم" : "Score")}: {txtScore.Text}  |  {(isAr ? "النجوم" : "Stars")}: {_selectedRating}/5";
                App.rep_sub_hed4   = "";

                // App's report settings are static and shared, so they are zeroed first so values
                // left by an earlier report do not carry over.
                for (int i = 1; i <= 9; i++) App.rep_cols_w[i] = 0;
                for (int i = 0; i <= 20; i++) { App.ssrep_cols_w[i] = 0; App.ssrep_cols_h[i] = -30; App.srep_cols[i] = ""; }
                for (int i = 0; i <= 2; i++) { App.rep_cols_l[i] = App.rep_cols_wl[i] = App.rep_cols_l2[i] = App.rep_cols_wl2[i] = 0; }
                for (int i = 1; i <= 6; i++) App.rep_cols_h[i] = 0;

                App.doc_orin = "1";
                // Only two columns get a width, 6 and 14, holding the row label and its text.
                App.rep_cols_w[1] = 6;
                App.rep_cols_w[2] = 14;
                App.rep_cols[1] = isAr ? "البند" : "Item";
                App.rep_cols[2] = isAr ? "التفاصيل" : "Details";

                // Five fixed rows pair a label with the matching text box.
                var rows = new[]
                {
                    (isAr ? "نقاط القوة" : "Strengths", txtStrengths.Text),
                    (isAr ? "مجالات التحسين" : "Improvements", txtImprovements.Text),
                    (isAr ? "تعليقات المدير" : "Manager Comments", txtMgrComments.Text),
                    (isAr ? "تعليقات الموظف" : "Employee Comments", txtEmpComments.Text),
                    (isAr ? "خطة التطوير" : "Development Plan", txtDevPlan.Text),
                };

                // rc is rows plus one, 6 here, and every data array gets that length, leaving the
                // last slot unset.
                int rc = rows.Length + 1;
                App.data1 = new string[rc]; App.data2 = new string[rc];
                App.data3 = new string[rc]; App.data4 = new string[rc];
                App.data5 = new string[rc]; App.data6 = new string[rc];
                App.data7 = new string[rc]; App.data8 = new string[rc];
                App.data9 = new string[rc]; App.data10 = new string[rc];
                App.data11 = new string[rc]; App.data12 = new string[rc];
                App.data13 = new string[rc]; App.data14 = new string[rc];
                App.data15 = new string[rc]; App.data16 = new string[rc];
                App.data17 = new string[rc]; App.data18 = new string[rc];
                App.data19 = new string[rc]; App.data20 = new string[rc];
                App.data21 = new string[rc]; App.data22 = new string[rc];
                App.data23 = new string[rc]; App.data24 = new string[rc];
                App.data25 = new string[rc]; App.data26 = new string[rc];
                App.datasignature1 = new string[rc]; App.datasignature2 = new string[rc];
                App.datasignature3 = new string[rc]; App.datasignature4 = new string[rc];
                App.datasignature5 = new string[rc]; App.datasignature6 = new string[rc];
                App.datasignature7 = new string[rc]; App.datasignature8 = new string[rc];
                App.datasignature9 = new string[rc]; App.datasignature10 = new string[rc];
                App.datasignature11 = new string[rc]; App.datasignature12 = new string[rc];
                App.datasignature13 = new string[rc]; App.datasignature14 = new string[rc];
                App.datalast1 = new string[rc]; App.datalast2 = new string[rc];
                App.datalast3 = new string[rc]; App.datalast4 = new string[rc];
                App.datalast5 = new string[rc]; App.datalast6 = new string[rc];
                App.datalast7 = new string[rc]; App.datalast8 = new string[rc];
                App.datalast9 = new string[rc]; App.datalast10 = new string[rc];
                App.datalast11 = new string[rc]; App.datalast12 = new string[rc];
                App.datalast13 = new string[rc]; App.datalast14 = new string[rc];
                App.data_back_color = new System.Drawing.Color[rc];
                App.data_Fore_color = new System.Drawing.Color[rc];

                for (int i = 0; i < rows.Length; i++)
                {
                    App.data1[i] = rows[i].Item1;
                    // A blank or whitespace-only box prints as a dash.
                    App.data2[i] = !string.IsNullOrWhiteSpace(rows[i].Item2) ? rows[i].Item2 : "—";
                }

                // Columns 3 through 26 are given height -10 and width 0.
                for (int i = 3; i <= 26; i++) { App.rep_cols_h[i] = -10; App.rep_cols_w[i] = 0; }

                App.ReportName = $"{txtPageTitle.Text} - {empName}";
                // The window is themed to match the page and shown modally, so this handler waits
                // until the preview closes.
                var w = new PrintPreviewWindow("Store_code", $"{txtPageTitle.Text} - {empName}");
                w.ApplyTheme(_isDarkMode);
                w.ShowDialog();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        // ════════════════════════════════════════════════════════
        //  Helpers
        // ════════════════════════════════════════════════════════
        private static string Safe(string text) => (text ?? "").Replace("'", "''").Trim();
        /// <summary>
        /// Parses a "#RRGGBB" string into a new brush on every call; an invalid string throws.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush ToBrush(string hex) =>
            new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));

        /// <summary>
        /// Any category outside the five known ones, including an empty one, shows as Other.
        /// </summary>
        private string GetCategoryText(string category) => category switch
        {
            "Performance" => _language == 0 ? "أداء"    : "Performance",
            "Development" => _language == 0 ? "تطوير"   : "Development",
            "Project"     => _language == 0 ? "مشروع"   : "Project",
            "Financial"   => _language == 0 ? "مالي"    : "Financial",
            "Service"     => _language == 0 ? "خدمة"    : "Service",
            _             => _language == 0 ? "أخرى"    : "Other"
        };

        /// <summary>
        /// Selects the first item whose Tag text equals the given tag, by case-sensitive
        /// comparison. A null tag or no match leaves the current selection unchanged.
        /// </summary>
        private static void SelectComboByTag(ComboBox cmb, string tag)
        {
            if (tag == null) return;
            for (int i = 0; i < cmb.Items.Count; i++)
                if ((cmb.Items[i] as ComboBoxItem)?.Tag?.ToString() == tag) { cmb.SelectedIndex = i; return; }
        }

        /// <summary>
        /// A failing toast is ignored, so the status text and indicator update in every case.
        /// </summary>
        private void UpdateStatus(string msg, bool isSuccess)
        {
            try { Work_Hub.Helpers.Toast.Status(this, msg, isSuccess); } catch { }
            txtStatus.Text = msg;
            statusIndicator.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isSuccess ? "#22C55E" : "#EF4444"));
        }

        /// <summary>
        /// The help window is modal and owned by the window hosting this page.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e) { var helpWindow = new CreateReviewHelpWindow(_language); helpWindow.Owner = Window.GetWindow(this); helpWindow.ShowDialog(); }
        /// <summary>
        /// Minimize only collapses this control; it stays loaded with its state.
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => this.Visibility = Visibility.Collapsed;
        /// <summary>
        /// Inside a desktop window the page asks that window to close it; otherwise it removes
        /// itself from a ContentControl parent.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is desktop mw) mw.CloseCurrentPage();
            else if (Parent is System.Windows.Controls.ContentControl cc) cc.Content = null;
        }

        /// <summary>
        /// Public through IThemeable, so a host can re-theme the page later. It sets the page's
        /// brush resources and also assigns card backgrounds directly, then passes the mode on to
        /// the employee search.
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
            }
            else
            {
                mainGrid.Background = ToBrush("#F1F5F9");
                Resources["PageBackgroundBrush"] = ToBrush("#F1F5F9");
                Resources["CardBackgroundBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                Resources["LabelForegroundBrush"] = ToBrush("#64748B");
                Resources["ValueForegroundBrush"] = ToBrush("#1E293B");
            }
            var cardBg = isDarkMode ? ToBrush("#1E293B") : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            // Every card gets the same brush as CardBackgroundBrush, set directly as well.
            cardHeader.Background = cardBasic.Background = cardGoals.Background = cardScore.Background = cardComments.Background = cardActions.Background = cardBg;
            searchEmployee?.ApplyTheme(isDarkMode);
        }

        /// <summary>
        /// Runs once from the constructor; _language is read-only, so changing language needs a new
        /// page.
        /// </summary>
        private void ApplyLanguage()
        {
            bool isAr = _language == 0;
            this.FlowDirection = isAr ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            txtPageTitle.Text   = isAr ? "إنشاء مراجعة أداء" : "Create Performance Review";
            txtSubTitle.Text    = isAr ? "تقييم أداء موظف بناءً على أهدافه المسجلة" : "Evaluate employee based on their registered goals";

            lblSec1.Text  = isAr ? "البيانات الأساسية" : "Basic Information";
            lblSecGoals.Text = isAr ? "ملخص أهداف الموظف" : "Employee Goals Summary";
            lblSec2.Text  = isAr ? "التقييم (محسوب تلقائياً من الأهداف)" : "Scoring (Auto-calculated from goals)";
            lblSec3.Text  = isAr ? "التعليقات والملاحظات (مقترحة تلقائياً — يمكن التعديل)" : "Comments & Notes (Auto-suggested — editable)";

            lblEmp.Text     = isAr ? "الموظف *"           : "Employee *";
            // The placeholder is written only while no employee is chosen, so a selected name is
            // never replaced.
            if (string.IsNullOrEmpty(_selectedEmpCode))
                txtEmployee.Text = isAr ? "— اختر الموظف —" : "— Select employee —";
            lblReviewer.Text = isAr ? "المراجع (المدير المباشر) *" : "Reviewer (Direct Manager) *";
            lblType.Text    = isAr ? "نوع المراجعة *"     : "Review Type *";
            lblDate.Text    = isAr ? "تاريخ المراجعة *"   : "Review Date *";
            lblCode.Text    = isAr ? "رمز المراجعة (تلقائي)" : "Review Code (Auto)";

            lblScore.Text   = isAr ? "التقييم الرقمي (0-100) — يمكن التعديل يدوياً" : "Score (0-100) — manually editable";
            lblRating.Text  = isAr ? "الدرجة (1-5 نجوم) — يمكن التعديل يدوياً"       : "Rating (1-5 Stars) — manually editable";

            lblStrengths.Text    = isAr ? "✅ نقاط القوة (الأهداف المكتملة)" : "✅ Strengths (Completed Goals)";
            lblImprovements.Text = isAr ? "⚠️ مجالات التحسين (الأهداف المتأخرة)" : "⚠️ Improvement Areas (Overdue Goals)";
            lblMgrComments.Text  = isAr ? "تعليقات المدير" : "Manager Comments";
            lblEmpComments.Text  = isAr ? "تعليقات الموظف" : "Employee Comments";
            lblDevPlan.Text      = isAr ? "خطة التطوير" : "Development Plan";

            lblGoalProgress.Text = isAr ? "الإنجاز الكلي" : "Overall Progress";
            lblGTotal.Text   = isAr ? " هدف"    : " Goals";
            lblGDone.Text    = isAr ? " مكتمل"  : " Done";
            lblGProgress.Text= isAr ? " قيد التنفيذ" : " In Progress";
            lblGOverdue.Text = isAr ? " متأخر"  : " Overdue";
            lblGAvg.Text     = isAr ? " متوسط"  : " Average";

            tyAnnual.Content  = isAr ? "📅 سنوي"     : "📅 Annual";
            tyMid.Content     = isAr ? "📆 نصف سنوي" : "📆 Mid-Year";
            tyQuarter.Content = isAr ? "📊 ربع سنوي" : "📊 Quarterly";
            tyProb.Content    = isAr ? "🔍 فترة تجربة" : "🔍 Probation";

            txtBtnDraft.Text  = isAr ? "📝 حفظ كمسودة"   : "📝 Save Draft";
            txtBtnSubmit.Text = isAr ? "📤 إرسال المراجعة" : "📤 Submit Review";
            txtBtnClear.Text  = isAr ? "🗑️ مسح"           : "🗑️ Clear";
            // The opening hint stays until the first status message replaces it.
            txtStatus.Text    = isAr
                ? "اختر الموظف لعرض أهدافه وحساب التقييم تلقائياً"
                : "Select employee to load goals and auto-calculate score";
        }
    }
}
