/*
 * Builds, entirely in code, a modal window that shows where one request stands in its approval
 * workflow. ShowFor looks up the workflow instance row and opens the window only when that row
 * exists. The constructor reads the row, works out the employee's route and project, and then
 * walks the workflow's steps in order. Each step is paired with the last recorded history action
 * for its step order and becomes a card whose icon, label and colors say whether it was acted on,
 * is waiting, is skipped or was not reached. History rows left unpaired are appended afterwards,
 * and employee names are queried once and cached per window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Work_Hub.Tools;
using System.Data;
using System.Windows.Input;
using Work_Hub.Data;
using Work_Hub.Helpers;
using Work_Hub.Services;

namespace Work_Hub.Windows;

/// <summary>
/// نافذة "حالة الموافقة" التعليمية: تعرض سير العمل كاملاً لطلب واحد — كل
/// خطوة، مَن المعتمد فيها، والحالة (تمّت من / بانتظار / تُتخطّى / لم تصل بعد)
/// مع توقيت كل إجراء. الهدف أن يفهم الموظف أين وصل طلبه وصلاحيته في
/// مسار الموافقات، بدل أن يرى "قيد الموافقة" فقط.
/// </summary>
public sealed class WorkflowStatusWindow : Window
{
    /// <summary>
    /// Language (0 for Arabic, anything else for English) and theme are read from App once at
    /// construction, and the window does not follow later changes.
    /// </summary>
    private readonly int _lang;
    private readonly bool _dark;
    /// <summary>
    /// Maps employee codes to display names, compared without case, so each code is queried at most
    /// once per window, including lookups that failed.
    /// </summary>
    private readonly Dictionary<string, string> _names =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Opens the window modally over owner when one is given. A non-empty title is placed before
    /// the employee name in the header.
    /// </summary>
    public static void ShowFor(Window? owner, string category, string refCode,
        string title = "")
    {
        var inst = ApprovalFlow.Instance(category, refCode);
        // A request with no workflow instance gets an explanatory message instead of a window.
        if (inst == null)
        {
            msgs.Show(App.Language == 0
                ? "هذا الطلب لا يمر بسير موافقات — يُعتمد بخطوة واحدة من شاشة «طلبات بانتظار الموافقة»."
                : "This request is not in an approval workflow — it is approved in one step from Pending Approval.");
            return;
        }
        var w = new WorkflowStatusWindow(inst, title);
        if (owner != null) w.Owner = owner;
        // ShowDialog blocks the caller until the window closes.
        w.ShowDialog();
    }

    private WorkflowStatusWindow(DataRow inst, string title)
    {
        _lang = App.Language;
        _dark = App.IsDarkMode;

        Title = _lang == 0 ? "حالة الموافقة" : "Approval status";
        Width = 640; Height = 600; MinHeight = 360;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.CanResizeWithGrip;
        FlowDirection = _lang == 0 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        Background = B(_dark ? "#0F172A" : "#F8FAFC");
        FontFamily = new FontFamily("Segoe UI");

        // Str returns "" for a missing column or DBNull, so each value below is a trimmed string
        // that may be empty. Int yields 0 when current_step is absent or not numeric.
        string requestCode = Str(inst, "request_code");
        string workflowCode = Str(inst, "workflow_code");
        string emp = Str(inst, "emp_id");
        string status = Str(inst, "status");
        int current = Int(inst, "current_step");
        string project = Str(inst, "project_code");
        // الطلبات القديمة قد لا تحمل مشروعاً في عقد الطلب — نشتقه من الموظف
        // ليظهر في سطر "الطريق الوظيفي ← المشروع" ويُوجَّه المسار بالمشروع.
        if (project.Length == 0 && emp.Length > 0)
            project = ApprovalFlow.ProjectOf(emp);
        // An empty route turns off the per-step route filter below, so every step of the workflow
        // is shown.
        string route = emp.Length > 0 ? ApprovalFlow.RouteOf(emp) : "";

        // شريط الحالة العليا
        var root = new DockPanel { Margin = new Thickness(16) };
        var header = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
        DockPanel.SetDock(header, Dock.Top);
        header.Children.Add(T(_lang == 0 ? "🧭 حالة الموافقة" : "🧭 Approval status",
            20, true, _dark ? "#F1F5F9" : "#0F172A"));
        string who = emp.Length > 0 ? EmpName(emp) : "";
        header.Children.Add(T((title.Length > 0 ? title + "   ·   " : "") + who, 13, false,
            _dark ? "#94A3B8" : "#475569"));

        // The current_approvers column wins when it has text; otherwise the single
        // current_approver value is passed to the badge.
        var (statusLabel, statusBg, statusFg) = StatusBadge(status, Str(inst, "step_name"),
            Str(inst, "current_approvers").Length > 0 ? Str(inst, "current_approvers")
                : Str(inst, "current_approver"));
        header.Children.Add(new Border
        {
            Background = B(statusBg), CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 6, 12, 6), Margin = new Thickness(0, 10, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            Child = T(statusLabel, 14, true, statusFg)
        });
        root.Children.Add(header);

        // زر الإغلاق في الأسفل
        var close = new Button
        {
            Content = _lang == 0 ? "إغلاق" : "Close",
            Width = 110, Height = 36, Margin = new Thickness(0, 12, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Right,
            Background = B("#64748B"), Foreground = Brushes.White,
            BorderThickness = new Thickness(0), Cursor = Cursors.Hand,
            IsCancel = true
        };
        // IsCancel above also closes the dialog on Escape, and this handler covers the mouse.
        close.Click += (_, _) => Close();
        DockPanel.SetDock(close, Dock.Bottom);
        root.Children.Add(close);

        var stack = new StackPanel();
        var history = ApprovalFlow.History(requestCode);
        // Collects the history rows attached to a displayed step, so the trailing loop lists only
        // the rest. DataRow is compared by reference here.
        var used = new HashSet<DataRow>();
        // هل انتقل الطلب إلى الاعتماد النهائي أو الرفض أو الإعادة؟
        bool terminal = status == "Approved" || status == "Rejected" ||
            status == "Returned" || status == "Cancelled";

        // Counts cards actually added rather than step orders, so numbering stays consecutive. For
        // example, steps 1, 2 and 3 with the second filtered out are shown as 1 and 2.
        int no = 0;
        // A step is hidden only when both the route and the step's Routes list have text and no
        // comma-separated entry equals the route after trimming and ignoring case. With Routes
        // "Site, Office", a route of "office" keeps the step and a route of "HQ" hides it.
        foreach (var step in ApprovalFlow.Steps(workflowCode))
        {
            // تجاهل الخطوات غير المطبّقة على هذا المسار تماماً
            if (route.Length > 0 && step.Routes.Length > 0 &&
                !step.Routes.Split(',').Any(x => x.Trim().Equals(route, StringComparison.OrdinalIgnoreCase)))
                continue;

            // A step counts as skipped when it resolves to no approver, or to the requesting
            // employee's own code compared without case.
            string approver = ApprovalFlow.Resolve(step, emp, project);
            bool skipped = approver.Length == 0 || (emp.Length > 0 &&
                approver.Equals(emp, StringComparison.OrdinalIgnoreCase));

            // الأوامر المنفّذة لهذه الخطوة (آخر إجراء فقط — تجاوز الصلاحية
            // أو تعدّد الإجراءات للخطوة الواحدة خارج نطاق عرض "المسار")
            var cmd = history.Rows.Cast<DataRow>()
                .Where(r => Int(r, "step_order") == step.Order).LastOrDefault();
            // Only the chosen last matching row is marked used. Earlier rows with the same step
            // order are therefore listed again by the trailing loop as unpaired cards.
            if (cmd != null) used.Add(cmd);

            string icon, label, bg, fg;
            string detail = "";
            // A recorded action outranks every computed state, and the order of the branches below
            // decides the card. For example, with status Pending and current step 2: step 1 with
            // an Approve row shows approved, step 2 with no row shows waiting, and step 3 shows
            // not reached, or the automatic skip if it has no approver.
            if (cmd != null)
            {
                switch (Str(cmd, "action"))
                {
                    case "Approve": icon = "✅"; label = _lang == 0 ? "اعتُمدت" : "Approved";
                        (bg, fg) = ("#DCFCE7", "#166534"); break;
                    case "Skip": icon = "⏭"; label = _lang == 0 ? "تُخطِّيت" : "Skipped";
                        (bg, fg) = ("#E0E7FF", "#3730A3"); break;
                    case "Reject": icon = "⛔"; label = _lang == 0 ? "رُفض الطلب" : "Rejected";
                        (bg, fg) = ("#FEE2E2", "#991B1B"); break;
                    case "Return": icon = "↩"; label = _lang == 0 ? "أُعيد الطلب" : "Returned";
                        (bg, fg) = ("#FEF3C7", "#92400E"); break;
                    // An unknown action shows its raw text in neutral colors.
                    default: icon = "•"; label = Str(cmd, "action");
                        (bg, fg) = ("#F1F5F9", "#334155"); break;
                }
                detail = ActLine(cmd);
            }
            else if (status == "Pending" && step.Order == current)
            {
                // Only the current step of a Pending request shows as waiting, and an empty
                // approver is printed as a dash.
                icon = "⏳"; label = _lang == 0 ? "بانتظار الموافقة" : "Waiting for approval";
                (bg, fg) = ("#DBEAFE", "#1E40AF");
                detail = (_lang == 0 ? "الموافِق: " : "Approver: ") +
                         (approver.Length > 0 ? EmpName(approver) : "—");
            }
            else if (skipped)
            {
                // This is checked after the waiting branch, so a current pending step with no
                // approver still shows as waiting.
                icon = "⤼"; label = _lang == 0 ? "تُتخطّى تلقائياً — لا يوجد موافِق لهذا الموظف" : "Skipped automatically — no approver for this employee";
                (bg, fg) = ("#F1F5F9", "#64748B");
            }
            else if (!terminal && step.Order > current)
            {
                // This branch runs only for a non-terminal request, a step past the current one,
                // and a non-empty approver, so EmpName below always receives a code.
                icon = "◻"; label = _lang == 0 ? "لم تصل بعد" : "Not reached yet";
                (bg, fg) = ("#F8FAFC", "#475569");
                detail = (_lang == 0 ? "الموافِق: " : "Approver: ") + EmpName(approver);
            }
            else
            {
                // مغلق بالرفض/الإعادة/الإلغاء دون أمر لهذه الخطوة — تعليم فقط،
                // بلا تسمية كاذبة (الحالة الأعلى توضّح ما حدث فعلاً).
                icon = "—"; label = _lang == 0 ? "لم تُنفَّذ" : "Not reached";
                (bg, fg) = ("#F8FAFC", "#94A3B8");
            }
            // The optional marker is appended to whichever state label was chosen.
            if (step.Optional)
                label += _lang == 0 ? "   (اختيارية)" : "   (optional)";
            stack.Children.Add(Card(++no, step.Name, icon, label, detail, bg, fg));
        }

        // أوامر لم تُربط بخطوة حالية (سير محذوف/محدّث) — تُعرض كخطوة غير محددة
        foreach (DataRow r in history.Rows)
        {
            // Rows whose step order matches no shown step appear here with their stored step name
            // and raw action. That covers steps no longer defined, steps hidden by the route
            // filter, and earlier actions on the same step.
            if (used.Contains(r)) continue;
            stack.Children.Add(Card(++no, Str(r, "step_name"), "•", Str(r, "action"),
                ActLine(r), "#F1F5F9", "#334155"));
        }

        // The empty-workflow message appears only when no step card and no history card were
        // added.
        if (no == 0)
            stack.Children.Add(T(_lang == 0
                    ? "لا خطوات معرّفة لهذا المسار."
                    : "No steps are defined for this workflow.", 13, false, "#64748B"));

        root.Children.Add(new ScrollViewer
        {
            Content = stack,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        });
        Content = root;
    }

    /// <summary>
    /// Maps the instance status to header text plus background and foreground hex colors. Pending
    /// adds the current step name and, when approvers are known, their names from
    /// ApprovalFlow.ApproverNames. Any status not listed is shown as its raw text in neutral
    /// colors.
    /// </summary>
    private (string Label, string Bg, string Fg) StatusBadge(string status, string stepName, string approver)
    {
        switch (status)
        {
            case "Pending":
                return ((_lang == 0 ? "⏳ قيد الموافقة — " : "⏳ In approval — ") + stepName +
                        (approver.Length > 0 ? " · " + ApprovalFlow.ApproverNames(approver, _lang) : ""),
                        "#DBEAFE", "#1E40AF");
            case "Approved":
                return (_lang == 0 ? "✅ معتمد نهائياً" : "✅ Fully approved", "#DCFCE7", "#166534");
            case "Rejected":
                return (_lang == 0 ? "⛔ مرفوض" : "⛔ Rejected", "#FEE2E2", "#991B1B");
            case "Returned":
                return (_lang == 0 ? "↩ أُعيد إلى مقدّم الطلب" : "↩ Returned to the requester",
                        "#FEF3C7", "#92400E");
            case "Cancelled":
                return (_lang == 0 ? "✖ ملغى" : "✖ Cancelled", "#F1F5F9", "#475569");
            default:
                return (status, "#F1F5F9", "#475569");
        }
    }

    /// <summary>
    /// Builds the detail text: the actor's name and the action time (day-month-year with a 24-hour
    /// clock) joined by a dot separator, then the comment on its own line behind a speech-bubble
    /// emoji. A comment with no name or date starts without a line break, and a row with none of
    /// these returns "".
    /// </summary>
    private string ActLine(DataRow r)
    {
        string by = Str(r, "by_name");
        // action_date is read only when the column exists and is not DBNull. Convert.ToDateTime
        // throws on a value it cannot convert.
        string date = r.Table.Columns.Contains("action_date") && r["action_date"] != DBNull.Value
            ? Convert.ToDateTime(r["action_date"]).ToString("dd-MM-yyyy HH:mm") : "";
        string comment = Str(r, "comment");
        string line = (by.Length > 0 ? (_lang == 0 ? "بواسطة " : "by ") + by : "") +
                      (date.Length > 0 ? "   ·   " + date : "");
        if (comment.Length > 0)
            line += (line.Length > 0 ? "\n" : "") + "💬 " + comment;
        return line;
    }

    /// <summary>
    /// Draws one step card. A 34-pixel round badge holding the icon sits in a fixed 44-pixel
    /// column, and the text fills the remaining width. line1 uses the state's foreground color, and
    /// line2 is left out when empty.
    /// </summary>
    private Border Card(int no, string name, string icon, string line1, string line2,
        string bg, string fg)
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(44) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var badge = new Border
        {
            Width = 34, Height = 34, CornerRadius = new CornerRadius(17),
            Background = B(bg), VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Left,
            Child = new TextBlock
            {
                Text = icon, FontSize = 16, HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center, Foreground = B(fg)
            }
        };
        grid.Children.Add(badge);

        var text = new StackPanel();
        text.Children.Add(T($"{no}. {name}", 14, true, _dark ? "#F1F5F9" : "#0F172A"));
        text.Children.Add(T(line1, 13, true, fg));
        if (line2.Length > 0)
            text.Children.Add(T(line2, 12, false, _dark ? "#94A3B8" : "#475569"));
        Grid.SetColumn(text, 1);
        grid.Children.Add(text);

        return new Border
        {
            Background = B(_dark ? "#1E293B" : "#FFFFFF"),
            BorderBrush = B(_dark ? "#334155" : "#E2E8F0"), BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10), Padding = new Thickness(12, 10, 12, 10),
            Margin = new Thickness(0, 0, 0, 8), Child = grid
        };
    }

    /// <summary>
    /// Returns the employee's name in the window's language, falling back to the English name, then
    /// the Arabic name, then the code itself. The employee number from EmployeeNoCache is appended
    /// in parentheses when there is one, so a code with no name and no number returns just the
    /// code.
    /// </summary>
    private string EmpName(string code)
    {
        // Blank or null codes return a dash and are not cached.
        if (string.IsNullOrWhiteSpace(code)) return "—";
        code = code.Trim();
        if (_names.TryGetValue(code, out var cached)) return cached;
        string col = _lang == 0 ? "full_name_ar" : "full_name_en";
        string name = "";
        try
        {
            // NULLIF turns an empty preferred-language name into NULL so the ISNULL chain moves on
            // to the next name. The code goes through DatabaseHelper.SafeString before being
            // placed in the SQL text.
            name = DatabaseHelper.ExecuteScalar<string>($@"
                SELECT TOP 1 ISNULL(NULLIF({col},''), ISNULL(full_name_en, full_name_ar))
                    FROM employees WHERE emp_code = N'{DatabaseHelper.SafeString(code)}'") ?? "";
        }
        catch { }
        // Any query exception leaves name empty, and the resulting fallback text is cached too, so
        // this code is not looked up again for the life of the window.
        string no = EmployeeNoCache.Get(code);
        cached = (name.Length > 0 ? name : code) + (no.Length > 0 ? $" ({no})" : "");
        _names[code] = cached;
        return cached;
    }

    /// <summary>
    /// A missing column or DBNull gives ""; any other value is converted to text and trimmed.
    /// </summary>
    private static string Str(DataRow r, string c) =>
        r.Table.Columns.Contains(c) && r[c] != DBNull.Value ? (r[c]?.ToString() ?? "").Trim() : "";

    /// <summary>
    /// Parsing goes through Str, so blank values, missing columns and non-integer text all give 0.
    /// </summary>
    private static int Int(DataRow r, string c) =>
        int.TryParse(Str(r, c), out int v) ? v : 0;

    /// <summary>
    /// Throws if the hex text cannot be parsed as a color.
    /// </summary>
    private static SolidColorBrush B(string hex) =>
        new((Color)ColorConverter.ConvertFromString(hex));

    /// <summary>
    /// Every text block wraps and gets a one-pixel vertical margin, and bold means SemiBold rather
    /// than Bold.
    /// </summary>
    private static TextBlock T(string s, double size, bool bold, string fg) => new()
    {
        Text = s, FontSize = size,
        FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal,
        Foreground = B(fg), TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0, 1, 0, 1)
    };
}
