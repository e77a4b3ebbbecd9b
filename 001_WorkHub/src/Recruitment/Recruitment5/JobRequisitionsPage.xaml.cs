/*
 * Shows job requisitions read from job_requisitions in a filterable grid, with a form that edits
 * the selected one and buttons that hand saving, budget checks and each approval step to
 * RequisitionSchema. LoadData rebuilds the full row list in _allRows, and ApplyFilters derives the
 * visible subset from the search box and status filter. Selecting a grid row copies it into the
 * form and sets _editCode, which every action button uses to name the requisition; an empty code
 * means nothing is selected. After each action, Reselect reloads the list, selects the same
 * requisition again and then shows the action's own message in the status bar.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Services;
using Work_Hub.Windows;

namespace Work_Hub.Recruitment.Recruitment5
{
    /// <summary>
    /// One grid row, filled only in LoadData; display strings such as the proposed total, budget
    /// label and status label are built there once, so a language change only shows up after the
    /// next load.
    /// </summary>
    public class RequisitionRow
    {
        public string code { get; set; } = "";
        public string plan_code { get; set; } = "";
        public string project_code { get; set; } = "";
        public string position { get; set; } = "";
        public int headcount { get; set; }
        public decimal salary { get; set; }
        public decimal allowances { get; set; }
        public string proposed_display { get; set; } = "";
        public string budget_status { get; set; } = "";
        public string budget_display { get; set; } = "";
        public string over_reason { get; set; } = "";
        public string status { get; set; } = "";
        public string status_display { get; set; } = "";
        /// <summary>
        /// Kept as a date for the form's date picker, while needed_by holds the same date as
        /// yyyy-MM-dd text, or empty when there is none.
        /// </summary>
        public DateTime? needed_date { get; set; }
        public string needed_by { get; set; } = "";
        public string justification { get; set; } = "";
        public string notes { get; set; } = "";
    }

    /// <summary>Job requisitions: the ask for a position (from the manpower plan) before hiring,
    /// checked against the plan's vacancies and budget and approved through <see cref="RequisitionSchema"/>.</summary>
    public partial class JobRequisitionsPage : UserControl, IThemeable
    {
        private const string FEATURE = "JobRequisitionsForm";
        private readonly int _language;
        private bool _isDarkMode;
        /// <summary>
        /// Stays null when there is no connection string or construction throws, and is passed as
        /// is to every RequisitionSchema call.
        /// </summary>
        private SyncService? _sync;
        /// <summary>
        /// The complete unfiltered list from the last load; filtering never changes it.
        /// </summary>
        private List<RequisitionRow> _allRows = new();
        /// <summary>
        /// Code of the requisition loaded in the form; empty after ClearForm, which makes
        /// HasSelection reject the action buttons and gives Save an empty Code.
        /// </summary>
        private string _editCode = "";

        private bool Ar => _language == 0;

        public JobRequisitionsPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            // When access is refused, the constructor stops here, so no language, theme, lookups
            // or data are loaded.
            if (!PermissionGate.RequireAccess(this, "recruitment", FEATURE, true)) return;
            Loaded += (s, e) => PermissionGate.ApplyToButtons(this, "recruitment", FEATURE);
            // Any failure building the sync service is ignored, so the page still works with _sync
            // left null.
            try { if (!string.IsNullOrEmpty(App.dbConns)) _sync = new SyncService(App.dbConns); } catch { }
            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            // The status filter is filled before LoadData because ApplyFilters, called at the end
            // of LoadData, reads its selected value.
            LoadStatusFilter();
            LoadPlans();
            LoadData();
        }

        // ================================================================
        // LANGUAGE
        // ================================================================
        private void ApplyLanguage()
        {
            bool ar = Ar;
            FlowDirection = ar ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            txtPageTitle.Text = ar ? "🧑‍💼 طلبات التوظيف" : "🧑‍💼 Job Requisitions";
            txtPageSubtitle.Text = ar ? "طلب وظيفة من خطة العمالة مع التحقق من الشواغر والميزانية قبل الاعتماد"
                                      : "Request a manpower-plan position, checked against vacancies and budget before approval";
            txtAddBtn.Text = ar ? "طلب جديد" : "New requisition";
            txtSearch.ToolTip = ar ? "بحث بالكود أو الوظيفة أو المشروع" : "Search by code, position or project";
            txtEmpty.Text = ar ? "لا توجد طلبات" : "No requisitions";
            colCode.Header = ar ? "الكود" : "Code";
            colPosition.Header = ar ? "الوظيفة" : "Position";
            colProject.Header = ar ? "المشروع" : "Project";
            colHeadcount.Header = ar ? "العدد" : "Headcount";
            colProposed.Header = ar ? "الراتب المقترح" : "Proposed pay";
            colBudget.Header = ar ? "الميزانية" : "Budget";
            colStatus.Header = ar ? "الحالة" : "Status";
            colNeededBy.Header = ar ? "مطلوب قبل" : "Needed by";
            lblPlan.Text = ar ? "الوظيفة (خطة العمالة) *" : "Position (manpower plan) *";
            lblHeadcount.Text = ar ? "العدد المطلوب" : "Headcount";
            lblSalary.Text = ar ? "الراتب المقترح" : "Proposed salary";
            lblAllowances.Text = ar ? "البدلات المقترحة" : "Proposed allowances";
            lblNeededBy.Text = ar ? "مطلوب قبل" : "Needed by";
            lblJustification.Text = ar ? "مبرر الطلب" : "Justification";
            lblNotes.Text = ar ? "ملاحظات" : "Notes";
            lblComment.Text = ar ? "تعليق القرار" : "Decision comment";
            btnCheck.Content = ar ? "🔍 فحص الميزانية" : "🔍 Check budget";
            btnSave.Content = ar ? "💾 حفظ" : "💾 Save";
            btnSubmit.Content = ar ? "📤 تقديم للاعتماد" : "📤 Submit";
            btnApprove.Content = ar ? "✅ اعتماد" : "✅ Approve";
            btnReject.Content = ar ? "❌ رفض" : "❌ Reject";
            btnReturn.Content = ar ? "↩ إعادة" : "↩ Return";
            btnCreatePosting.Content = ar ? "📢 إنشاء إعلان" : "📢 Create posting";
            btnCloseRequisition.Content = ar ? "🔒 إغلاق" : "🔒 Close";
            btnCancelRequisition.Content = ar ? "إلغاء الطلب" : "Cancel requisition";
            // Resetting the form here also rewrites the form title in the chosen language.
            ClearForm();
        }

        // ================================================================
        // DATA
        // ================================================================
        private void LoadStatusFilter()
        {
            // The first entry has an empty code, which ApplyFilters treats as no status filter.
            var items = new List<LookupOption> { new LookupOption { Code = "", Name = Ar ? "— كل الحالات —" : "— All —" } };
            items.AddRange(RequisitionSchema.Statuses.Select(s => new LookupOption { Code = s, Name = RequisitionSchema.Label(s, Ar) }));
            cmbStatusFilter.DisplayMemberPath = "Name";
            cmbStatusFilter.SelectedValuePath = "Code";
            cmbStatusFilter.ItemsSource = items;
            cmbStatusFilter.SelectedIndex = 0;
        }

        private void LoadPlans()
        {
            try
            {
                // Deleted plans and Cancelled plans are left out; a plan with no status is treated
                // as Open, so it stays in the list.
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT position_code, ISNULL(project_code,'') AS project_code, ISNULL(position_desc,'') AS position_desc
                    FROM project_manpower_plan WHERE ISNULL(is_deleted,0) = 0 AND ISNULL(status,'Open') <> 'Cancelled'
                    ORDER BY project_code, position_code");
                var items = new List<LookupOption>();
                foreach (DataRow r in dt.Rows)
                {
                    string code = RequisitionSchema.T(r["position_code"]);
                    // The selected value is the plan's position_code, which later becomes the
                    // requisition's PlanCode; the text reads as code, description and project in
                    // brackets.
                    items.Add(new LookupOption { Code = code, Name = $"{code} — {RequisitionSchema.T(r["position_desc"])} ({RequisitionSchema.T(r["project_code"])})" });
                }
                cmbPlan.DisplayMemberPath = "Name";
                cmbPlan.SelectedValuePath = "Code";
                cmbPlan.ItemsSource = items;
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void LoadData()
        {
            try
            {
                // Reconcile runs before the query, so the rows read below already reflect whatever
                // it changed.
                RequisitionSchema.Reconcile(_sync);
                // ISNULL gives a missing headcount 1, missing amounts 0 and a missing status
                // Draft; needed_by is left as NULL so it can become an empty date. Newest
                // requisitions come first.
                var dt = DatabaseHelper.ExecuteQuery(@"SELECT code, ISNULL(plan_code,'') AS plan_code, ISNULL(project_code,'') AS project_code,
                        ISNULL(position_desc,'') AS position_desc, ISNULL(headcount,1) AS headcount, ISNULL(proposed_salary,0) AS proposed_salary,
                        ISNULL(proposed_allowances,0) AS proposed_allowances, ISNULL(proposed_total,0) AS proposed_total,
                        ISNULL(budget_status,'') AS budget_status, ISNULL(over_reason,'') AS over_reason, ISNULL(status,'Draft') AS status,
                        needed_by, ISNULL(justification,'') AS justification, ISNULL(notes,'') AS notes
                    FROM job_requisitions WHERE ISNULL(is_deleted,0) = 0 ORDER BY created_date DESC");
                _allRows = new List<RequisitionRow>();
                foreach (DataRow r in dt.Rows)
                {
                    string st = RequisitionSchema.T(r["status"]);
                    string bs = RequisitionSchema.T(r["budget_status"]);
                    DateTime? need = r["needed_by"] == DBNull.Value ? null : Convert.ToDateTime(r["needed_by"]);
                    _allRows.Add(new RequisitionRow
                    {
                        code = RequisitionSchema.T(r["code"]),
                        plan_code = RequisitionSchema.T(r["plan_code"]),
                        project_code = RequisitionSchema.T(r["project_code"]),
                        position = RequisitionSchema.T(r["position_desc"]),
                        headcount = RequisitionSchema.I(r["headcount"]),
                        salary = RequisitionSchema.D(r["proposed_salary"]),
                        allowances = RequisitionSchema.D(r["proposed_allowances"]),
                        proposed_display = RequisitionSchema.D(r["proposed_total"]).ToString("N2"),
                        budget_status = bs,
                        budget_display = bs == "OverBudget" ? (Ar ? "⚠ خارج الميزانية" : "⚠ Over budget")
                                       : bs == "InBudget" ? (Ar ? "✔ ضمن الميزانية" : "✔ In budget") : "—",
                        over_reason = RequisitionSchema.T(r["over_reason"]),
                        status = st,
                        status_display = RequisitionSchema.Label(st, Ar),
                        needed_date = need,
                        needed_by = need?.ToString("yyyy-MM-dd") ?? "",
                        justification = RequisitionSchema.T(r["justification"]),
                        notes = RequisitionSchema.T(r["notes"])
                    });
                }
                // The total counts all loaded rows, while the status bar set by ApplyFilters shows
                // how many pass the filters.
                txtTotalCount.Text = _allRows.Count.ToString();
                ApplyFilters();
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        /// <summary>
        /// The status must match the stored code exactly; the search is a case-insensitive
        /// substring match on code, position, project code or plan code, so searching eng finds a
        /// position named Site Engineer.
        /// </summary>
        private void ApplyFilters()
        {
            string search = txtSearch.Text?.Trim().ToLower() ?? "";
            string stF = cmbStatusFilter.SelectedValue as string ?? "";
            var rows = _allRows.Where(r =>
                (stF.Length == 0 || r.status == stF) &&
                (search.Length == 0 || r.code.ToLower().Contains(search) || r.position.ToLower().Contains(search)
                                    || r.project_code.ToLower().Contains(search) || r.plan_code.ToLower().Contains(search))).ToList();
            // A new List is assigned each time, which Reselect relies on when it checks whether a
            // row is currently shown.
            dgRequisitions.ItemsSource = rows;
            txtEmpty.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            UpdateStatus(Ar ? $"{rows.Count} طلب" : $"{rows.Count} requisitions", true);
        }

        // ================================================================
        // FORM
        // ================================================================
        private void ClearForm()
        {
            // Clearing the grid selection also fires SelectionChanged, but that handler returns
            // without touching the form when nothing is selected.
            _editCode = "";
            dgRequisitions.SelectedItem = null;
            txtFormTitle.Text = Ar ? "طلب جديد" : "New requisition";
            cmbPlan.SelectedIndex = -1;
            txtHeadcount.Text = "1";
            txtSalary.Text = "0";
            txtAllowances.Text = "0";
            dpNeededBy.SelectedDate = null;
            txtJustification.Text = "";
            txtNotes.Text = "";
            txtComment.Text = "";
            txtBudgetCheck.Text = "";
        }

        private void DgRequisitions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgRequisitions.SelectedItem is not RequisitionRow r) return;
            _editCode = r.code;
            txtFormTitle.Text = r.code + " — " + r.status_display;
            cmbPlan.SelectedValue = r.plan_code;
            txtHeadcount.Text = r.headcount.ToString();
            // Written with the invariant culture so Num reads it back unchanged, for example
            // 1500.5 stays 1500.5 whatever the system culture.
            txtSalary.Text = r.salary.ToString(CultureInfo.InvariantCulture);
            txtAllowances.Text = r.allowances.ToString(CultureInfo.InvariantCulture);
            dpNeededBy.SelectedDate = r.needed_date;
            txtJustification.Text = r.justification;
            txtNotes.Text = r.notes;
            // The decision comment is cleared so text typed for one requisition is not sent with a
            // decision on another.
            txtComment.Text = "";
            // Shows the stored budget result, with the over-budget reason on a second line when
            // one was saved.
            txtBudgetCheck.Text = r.budget_display + (r.over_reason.Length > 0 ? "\n" + r.over_reason : "");
        }

        /// <summary>
        /// Empty or unreadable text gives 0; NumberStyles.Number accepts a sign and thousands
        /// separators, so 1,200.50 reads as 1200.50 and abc reads as 0.
        /// </summary>
        private static decimal Num(string s) =>
            decimal.TryParse((s ?? "").Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0m;

        /// <summary>
        /// Runs only a check and shows the result; nothing is saved, and the stored budget status
        /// changes only through Save.
        /// </summary>
        private void BtnCheck_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string plan = cmbPlan.SelectedValue as string ?? "";
                if (plan.Length == 0) { UpdateStatus(Ar ? "اختر الوظيفة من خطة العمالة." : "Choose the position from the manpower plan.", false); return; }
                // If the headcount text is not a whole number, hc stays 0 and is checked as 0.
                int.TryParse(txtHeadcount.Text.Trim(), out int hc);
                // The proposed pay is salary plus allowances, so 3000 and 500 are checked as 3500;
                // the current code is passed along with the plan.
                var c = RequisitionSchema.Evaluate(plan, hc, Num(txtSalary.Text) + Num(txtAllowances.Text), _editCode);
                // A null result means the plan code was not found, and nothing is shown in the
                // budget box.
                if (c == null) { UpdateStatus(Ar ? "الوظيفة غير موجودة فى خطة العمالة." : "The position was not found in the manpower plan.", false); return; }
                txtBudgetCheck.Text = (Ar
                    ? $"المخطط {c.PlanHeadcount} · المعيَّنون {c.Filled} · محجوز {c.Reserved} · الشاغر {c.Open}\nميزانية الفرد {c.BudgetPerHead:N2} · المقترح {c.Proposed:N2}"
                    : $"Planned {c.PlanHeadcount} · filled {c.Filled} · reserved {c.Reserved} · vacant {c.Open}\nBudget per head {c.BudgetPerHead:N2} · proposed {c.Proposed:N2}")
                    + "\n" + (c.Over ? "⚠ " + c.Reason(Ar) : (Ar ? "✔ ضمن الميزانية" : "✔ In budget"));
                // The status bar turns red for an over-budget result and green otherwise.
                UpdateStatus(c.Over ? c.Reason(Ar) : (Ar ? "✔ ضمن الميزانية" : "✔ In budget"), !c.Over);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int.TryParse(txtHeadcount.Text.Trim(), out int hc);
                var x = new RequisitionSchema.Input
                {
                    Code = _editCode,
                    PlanCode = cmbPlan.SelectedValue as string ?? "",
                    Headcount = hc,
                    Salary = Num(txtSalary.Text),
                    Allowances = Num(txtAllowances.Text),
                    NeededBy = dpNeededBy.SelectedDate,
                    Justification = txtJustification.Text.Trim(),
                    Notes = txtNotes.Text.Trim()
                };
                // Save reports failure through a non-empty error string rather than an exception,
                // and the form is then left as entered.
                var (code, error) = RequisitionSchema.Save(_sync, x, Ar);
                if (error.Length > 0) { UpdateStatus(error, false); return; }
                // Reselecting by the returned code selects the saved requisition, which sets
                // _editCode through SelectionChanged, so a new requisition can be submitted
                // straight away.
                Reselect(code, Ar ? "✅ تم الحفظ: " + code : "✅ Saved: " + code, true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private bool HasSelection()
        {
            if (_editCode.Length > 0) return true;
            UpdateStatus(Ar ? "اختر طلباً أولاً." : "Select a requisition first.", false);
            return false;
        }

        /// <summary>
        /// Shared wrapper for the step buttons: it needs a selection, runs the step, and then
        /// reloads and reselects whether the step succeeded or not, so the grid always shows the
        /// stored status.
        /// </summary>
        private void Run(Func<(string message, bool ok)> action)
        {
            if (!HasSelection()) return;
            try
            {
                var (msg, ok) = action();
                Reselect(_editCode, msg, ok);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }

        private void BtnSubmit_Click(object sender, RoutedEventArgs e) => Run(() => RequisitionSchema.Submit(_sync, _editCode, Ar));

        private void BtnDecide_Click(object sender, RoutedEventArgs e)
        {
            // The decision comes from the clicked button's Tag, so this one handler can serve
            // several decision buttons; an untagged button passes an empty action.
            string action = (sender as Button)?.Tag as string ?? "";
            Run(() => RequisitionSchema.Decide(_sync, _editCode, action, txtComment.Text.Trim(),
                PermissionGate.CanEditScreen("recruitment", FEATURE), Ar));
        }

        private void BtnCreatePosting_Click(object sender, RoutedEventArgs e)
            => Run(() => { var (m, ok, _) = RequisitionSchema.CreatePosting(_sync, _editCode, Ar); return (m, ok); });

        private void BtnCloseRequisition_Click(object sender, RoutedEventArgs e) => Run(() => RequisitionSchema.Close(_sync, _editCode, Ar));

        private void BtnCancelRequisition_Click(object sender, RoutedEventArgs e)
        {
            // Checked before the dialog so no confirmation is asked with nothing selected; only a
            // Yes answer goes on to Run.
            if (!HasSelection()) return;
            if (MessageBox.Show(Ar ? "إلغاء الطلب " + _editCode + "؟" : "Cancel requisition " + _editCode + "?", "",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            Run(() => RequisitionSchema.Cancel(_sync, _editCode, Ar));
        }

        private void Reselect(string code, string msg, bool ok)
        {
            // Reloading replaces the grid's items, which drops the selection; the handler then
            // leaves _editCode as it was.
            LoadData();
            var row = _allRows.FirstOrDefault(r => r.code == code);
            // The row is selected only if the current filters still show it, because selecting an
            // item absent from the grid's list would not select anything.
            if (row != null && (dgRequisitions.ItemsSource as List<RequisitionRow>)?.Contains(row) == true)
                dgRequisitions.SelectedItem = row;
            // The message is set after LoadData, whose ApplyFilters would otherwise overwrite it
            // with the row count.
            UpdateStatus(msg, ok);
        }

        // ================================================================
        // EVENT HANDLERS
        // ================================================================
        private void BtnAdd_Click(object sender, RoutedEventArgs e) => ClearForm();
        /// <summary>
        /// The IsLoaded check skips filtering for text and selection changes raised while the
        /// constructor is still setting up controls.
        /// </summary>
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e) { if (IsLoaded) ApplyFilters(); }
        private void Filter_Changed(object sender, SelectionChangedEventArgs e) { if (IsLoaded) ApplyFilters(); }
        /// <summary>
        /// Plans are reloaded too, so plan changes made elsewhere appear in the position list.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) { LoadPlans(); LoadData(); }

        private void BtnClearFilters_Click(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = "";
            cmbStatusFilter.SelectedIndex = 0;
            // Called directly because setting an index that is already 0 raises no change event.
            ApplyFilters();
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            bool ar = Ar;
            var sections = new List<GenericHelpWindow.HelpSection>
            {
                new() { Icon = "🧑‍💼", Title = ar ? "ما هذه الشاشة؟" : "What is this screen?",
                        Content = ar ? "طلب وظيفة قبل التوظيف: تختار الوظيفة من خطة العمالة وتحدد العدد والراتب والبدلات المقترحة ومبرر الطلب."
                                     : "The request for a position before hiring: choose the position from the manpower plan and enter the headcount, proposed pay and justification." },
                new() { Icon = "💰", Title = ar ? "فحص الميزانية" : "Budget check",
                        Content = ar ? "الشاغر = المخطط − المعيَّنون − طلبات مفتوحة أخرى. يُعلَّم الطلب «خارج الميزانية» إذا زاد العدد عن الشاغر أو زاد الراتب عن ميزانية الفرد."
                                     : "Vacant = planned − filled − other open requisitions. A request is marked «over budget» when the headcount exceeds the vacancies or the pay exceeds the per-person budget." },
                new() { Icon = "✅", Title = ar ? "الاعتماد" : "Approval",
                        Content = ar ? "مسودة ← تقديم ← اعتماد ← إنشاء إعلان ← إغلاق. يُعتمد عبر سير «طلب التوظيف» إن وُجد، وإلا يعتمده من له صلاحية التعديل على هذه الشاشة."
                                     : "Draft → Submit → Approve → Create posting → Close. Approval runs through the «Job requisition» workflow if defined; otherwise anyone with edit permission on this screen decides." }
            };
            var w = new GenericHelpWindow(_language, ar ? "طلبات التوظيف" : "Job Requisitions", "", "🧑‍💼", "#3B82F6", sections);
            // Failing to set the owner is ignored; the help window still opens as a modal dialog.
            try { w.Owner = Window.GetWindow(this); } catch { }
            w.ShowDialog();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var parentWindow = Window.GetWindow(this);
            // A desktop host closes only the current page; any other window is closed, and with no
            // window at all the page is removed from its ContentControl.
            if (parentWindow is desktop d) d.CloseCurrentPage();
            else if (parentWindow != null) parentWindow.Close();
            else if (Parent is ContentControl cc) cc.Content = null;
        }

        // ================================================================
        // UTILITY + THEME
        // ================================================================
        private void UpdateStatus(string msg, bool ok)
        {
            // A failing toast is ignored so the status text and indicator are still updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg;
            // Green marks success and red marks failure.
            statusIndicator.Fill = ToBrush(ok ? "#22C55E" : "#EF4444");
        }

        /// <summary>
        /// Sets the page background directly and replaces the named brush resources that the page's
        /// elements read for cards, labels, values and borders.
        /// </summary>
        public void ApplyTheme(bool isDarkMode)
        {
            _isDarkMode = isDarkMode;
            mainGrid.Background = ToBrush(isDarkMode ? "#0F172A" : "#F1F5F9");
            Resources["PageBackgroundBrush"] = ToBrush(isDarkMode ? "#0F172A" : "#F1F5F9");
            Resources["CardBackgroundBrush"] = ToBrush(isDarkMode ? "#1E293B" : "#FFFFFF");
            Resources["LabelForegroundBrush"] = ToBrush(isDarkMode ? "#94A3B8" : "#64748B");
            Resources["ValueForegroundBrush"] = ToBrush(isDarkMode ? "#E2E8F0" : "#1E293B");
            Resources["BorderBrush"] = ToBrush(isDarkMode ? "#334155" : "#E2E8F0");
        }

        /// <summary>
        /// Parses a hex colour string into a new brush; the page passes it only fixed hex strings.
        /// </summary>
        private static SolidColorBrush ToBrush(string hex) => new((Color)ColorConverter.ConvertFromString(hex));
    }
}
