/*
 * Hosts the executive report page. It keeps the selected tab, pinned project and position,
 * grouping and chart settings, restores view and chart type from per-company, per-user registry
 * values, and starts loading a tab. It also builds two tabs as Model objects. The first covers
 * pending requests of seven kinds, grouped by type, by responsible manager and by age. The second
 * covers documents expiring within 60 days, grouped by assignment project, with a per-employee
 * list once a project is pinned. Each builder composes SQL text, awaits the rows, and maps their
 * f-numbered columns to KPIs and sections.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Work_Hub.Interfaces;

namespace Work_Hub.Projects.Projects4
{
    public partial class ExecutiveReportPage : UserControl, IThemeable
    {
        /// <summary>
        /// Language 0 selects Arabic text throughout; any other value gives English.
        /// </summary>
        bool Ar => _language == 0;
        bool Dark => _isDarkMode;

        private string _tab = "cost";
        private readonly Dictionary<string, Button> _tabButtons = new Dictionary<string, Button>();
        /// <summary>
        /// Code and display-name pairs for the selected project and position, starting empty.
        /// </summary>
        private string _proj = "", _projName = "", _pos = "", _posName = "";
        private string _group = "day";
        /// <summary>
        /// Starts true and is overwritten in the constructor from the registry.
        /// </summary>
        private bool _pie = true;
        private Dictionary<string, string> _projNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private int _perWd = 6;

        /// <summary>
        /// Language and theme are read before the permission check. If access is refused, the
        /// constructor stops there, so no Loaded handler, dates, tabs or data load are set up.
        /// </summary>
        public ExecutiveReportPage()
        {
            InitializeComponent();
            _language = App.Language;
            _isDarkMode = App.IsDarkMode;
            if (!Work_Hub.Services.PermissionGate.RequireReportAccess(this, "projects", true)) return;
            Loaded += (s, e) => Work_Hub.Services.PermissionGate.ApplyToButtons(this, "projects");
            // A missing or unreadable registry value reads as an empty string. The view then
            // defaults to the grid, and the chart type to pie unless "bars" is stored.
            _chart = RegGet("view") == "chart";
            _pie = RegGet("chart_type") != "bars";

            var today = DateTime.Today;
            // The date range starts at the first of the current month and runs to today.
            dpFrom.SelectedDate = new DateTime(today.Year, today.Month, 1);
            dpTo.SelectedDate = today;

            ApplyLanguage();
            ApplyTheme(_isDarkMode);
            cmbGroup.SelectedIndex = 0;
            BuildTabs();
            // The load is started without awaiting, so the constructor returns before any data
            // arrives.
            LoadTabAsync();
        }

        /// <summary>
        /// Reads a value under RegPath in the current user hive. The value name is suffixed with
        /// the company id and user code, each after an underscore. A missing key, a missing value
        /// or any exception yields an empty string.
        /// </summary>
        static string RegGet(string name)
        {
            try
            {
                using var k = Registry.CurrentUser.OpenSubKey(RegPath);
                return k?.GetValue(name + "_" + App.CompanyId + "_" + App.UserCode)?.ToString() ?? "";
            }
            catch { return ""; }
        }

        /// <summary>
        /// Starts all seven pending-request queries through PendingRowsAsync, awaits them together,
        /// and folds every row into one list. That list feeds the by-responsible and
        /// longest-waiting sections. The method returns with only Empty set when no request of any
        /// kind is pending.
        /// </summary>
        private async Task<Model> BuildPendingAsync()
        {
            var m = new Model
            {
                Note = Ar ? "المسؤول = المدير المباشر للموظف، وإنجاز المهام = مدير المشاريع. العمر بالأيام من تاريخ الطلب."
                          : "Responsible = the employee's direct manager; task progress = projects manager. Age in days from the request date."
            };
            string cc = Cc;
            // When pinned, requests are limited to employees with an active assignment to _proj.
            // Task progress is also filtered by project id.
            string pinEmp = Pinned
                ? $" WHERE x.emp_id IN (SELECT emp_code FROM project_manpower_assign WHERE company_code::text = '{cc}' AND project_code = '{Esc(_proj)}'\n                                          AND status = 'Active' AND COALESCE(is_deleted,false) = false)"
                : "";
            string taskPin = Pinned ? " AND tp.project_id = '" + Esc(_proj) + "'" : "";

            // Each SQL must return emp_id and a date d, because PendingRowsAsync wraps it as a
            // subquery. Leaves use the creation date, falling back to start_date. Task progress
            // takes the task assignee, or '' when no task matches.
            var types = new (string key, string ar, string en, string sql)[]
            {
                ("leave", "إجازات", "Leaves", "SELECT emp_id, COALESCE(created_date::date, start_date) AS d FROM leave_requests WHERE company_code::text = '" + cc + "' AND status = 'Pending' AND COALESCE(is_deleted,false) = false"),
                ("perm", "أذونات", "Permissions", "SELECT emp_id, permission_date AS d FROM attendance_permissions WHERE company_code::text = '" + cc + "' AND status = 'Pending' AND COALESCE(is_deleted,false) = false"),
                ("ot", "إضافى", "Overtime", "SELECT emp_id, ot_date AS d FROM overtime_entries WHERE company_code::text = '" + cc + "' AND status = 'Pending' AND COALESCE(is_deleted,false) = false"),
                ("adv", "سلف", "Advances", "SELECT emp_id, request_date AS d FROM salary_advances WHERE company_code::text = '" + cc + "' AND status = 'Pending' AND COALESCE(is_deleted,false) = false"),
                ("loan", "قروض", "Loans", "SELECT emp_id, start_date AS d FROM loans WHERE company_code::text = '" + cc + "' AND status = 'Pending' AND COALESCE(is_deleted,false) = false"),
                ("doc", "طلبات مستندات", "Document requests", "SELECT emp_id, request_date AS d FROM employee_requests WHERE company_code::text = '" + cc + "' AND status = 'Pending' AND COALESCE(is_deleted,false) = false"),
                ("task", "إنجاز مهام", "Task progress", "SELECT COALESCE(pt.assigned_to,'') AS emp_id, tp.progress_date AS d FROM task_progress tp\n                    LEFT JOIN project_tasks pt ON pt.company_code::text = tp.company_code::text AND pt.code = tp.task_id AND pt.project_id = tp.project_id\n                    WHERE tp.company_code::text = '" + cc + "' AND tp.approval_status = 'Pending' AND COALESCE(tp.is_deleted,false) = false" + taskPin)
            };

            // tasks stays index-aligned with types, and the loop below relies on that to pair each
            // result with its type.
            var tasks = types.Select(t => PendingRowsAsync(t.sql, cc, pinEmp)).ToList();
            await Task.WhenAll(tasks);

            var items = new List<(string type, string emp, int age, string respKey, string resp)>();
            var byType = new Sec { Title = Ar ? "حسب النوع" : "By type" }
                .AddCol(Ar ? "النوع" : "Type", "n", false, 0)
                .AddCol(Ar ? "العدد" : "Count", "c", true, 90)
                .AddCol(Ar ? "الأقدم (يوم)" : "Oldest (days)", "o", true, 110)
                .AddCol(Ar ? "المتوسط (يوم)" : "Average (days)", "a", true, 110)
                .AddCol(Ar ? "أكثر من أسبوع" : "Over a week", "w", true, 110)
                .AddSer(Ar ? "العدد" : "Count", "c", "#4F46E5")
                .AddSer(Ar ? "أكثر من أسبوع" : "Over a week", "w", "#DC2626");

            int total = 0, overWeek = 0;
            for (int k = 0; k < types.Length; k++)
            {
                var rows = tasks[k].Result;
                // Types with nothing pending get no row in the By type section.
                if (rows.Count == 0) continue;
                var t = types[k];
                foreach (var r in rows)
                {
                    // Task progress is always attributed to the projects manager under the fixed
                    // key __pm__. Other types use the employee's direct manager, or a placeholder
                    // name when no manager name resolves.
                    string resp = t.key == "task" ? (Ar ? "مدير المشاريع" : "Projects manager") : EName(r, "f4", "f5");
                    if (resp.Length == 0) resp = Ar ? "بدون مدير مباشر" : "No direct manager";
                    items.Add((Ar ? t.ar : t.en, EName(r, "f6", "f7"), I(r, "f2"), t.key == "task" ? "__pm__" : S(r, "f3"), resp));
                }
                int count = rows.Count;
                // Ages come from f2, already clamped at zero in SQL. Ages 2, 9 and 10 give count
                // 3, oldest 10, average 7 and late 2, because only ages above 7 count as over a
                // week.
                int oldest = rows.Max(r => I(r, "f2"));
                int late = rows.Count(r => I(r, "f2") > 7);
                total += count;
                overWeek += late;

                var row = new ExecRow { Key = t.key, Label = Ar ? t.ar : t.en, Bad = late > 0 };
                row.C["n"] = row.Label;
                row.C["c"] = Int(count);
                row.C["o"] = Int(oldest);
                row.C["a"] = rows.Average(r => I(r, "f2")).ToString("N0", Inv);
                row.C["w"] = Int(late);
                row.V["c"] = count;
                row.V["w"] = late;
                byType.Rows.Add(row);
            }

            // When total is zero, the By type section built so far is dropped. Past this point
            // items is non-empty, so the Max over ages cannot throw.
            if (total == 0)
            {
                m.Empty = Ar ? "لا توجد طلبات معلّقة 👍" : "No pending requests 👍";
                return m;
            }

            m.Kpis.Add(new Kpi { Label = Ar ? "إجمالى المعلّق" : "Total pending", Value = Int(total), Color = "#4F46E5" });
            m.Kpis.Add(new Kpi { Label = Ar ? "أكثر من أسبوع" : "Over a week", Value = Int(overWeek), Color = "#DC2626" });
            m.Kpis.Add(new Kpi { Label = Ar ? "الأقدم (يوم)" : "Oldest (days)", Value = Int(items.Max(x => x.age)), Color = "#F97316" });
            m.Secs.Add(byType);

            var byResp = new Sec { Main = true, Title = Ar ? "حسب المسؤول" : "By responsible person" }
                .AddCol(Ar ? "المسؤول" : "Responsible", "n", false, 0)
                .AddCol(Ar ? "العدد" : "Count", "c", true, 90)
                .AddCol(Ar ? "الأقدم (يوم)" : "Oldest (days)", "o", true, 110)
                .AddCol(Ar ? "أكثر من أسبوع" : "Over a week", "w", true, 110)
                .AddSer(Ar ? "العدد" : "Count", "c", "#4F46E5")
                .AddSer(Ar ? "أكثر من أسبوع" : "Over a week", "w", "#DC2626");

            // Groups use manager code and name together. Groups with the most overdue requests
            // come first, with ties broken by total count.
            var groups = items
                .GroupBy(x => (x.respKey, x.resp))
                .Select(g => (name: g.Key.resp, count: g.Count(), oldest: g.Max(x => x.age), late: g.Count(x => x.age > 7)))
                .OrderByDescending(x => x.late)
                .ThenByDescending(x => x.count);
            foreach (var g in groups)
            {
                var row = new ExecRow { Key = g.name, Label = g.name, Search = g.name, Bad = g.late > 0 };
                row.C["n"] = g.name;
                row.C["c"] = Int(g.count);
                row.C["o"] = Int(g.oldest);
                row.C["w"] = Int(g.late);
                row.V["c"] = g.count;
                row.V["w"] = g.late;
                byResp.Rows.Add(row);
            }
            m.Secs.Add(byResp);

            var longest = new Sec { Title = Ar ? "الأقدم انتظاراً" : "Waiting the longest" }
                .AddCol(Ar ? "النوع" : "Type", "t", false, 140)
                .AddCol(Ar ? "الموظف" : "Employee", "e", false, 0)
                .AddCol(Ar ? "عند" : "With", "w", false, 220)
                .AddCol(Ar ? "العمر (يوم)" : "Age (days)", "a", true, 100)
                .AddSer(Ar ? "العمر (يوم)" : "Age (days)", "a", "#F97316");

            // Shows the 12 oldest requests across all types, each shown with the person
            // responsible for it.
            foreach (var x in items.OrderByDescending(x => x.age).Take(12))
            {
                var row = new ExecRow { Key = x.type + x.emp, Label = x.type + " — " + x.emp, Bad = x.age > 7 };
                row.C["t"] = x.type;
                row.C["e"] = x.emp;
                row.C["w"] = x.resp;
                row.C["a"] = Int(x.age);
                row.V["a"] = x.age;
                longest.Rows.Add(row);
            }
            m.Secs.Add(longest);
            return m;
        }

        /// <summary>الطلبات المعلّقة من نوع واحد: الموظف، العمر بالأيام، مديره المباشر (الكود والاسم)، اسم الموظف.</summary>
        private static Task<List<Dictionary<string, string>>> PendingRowsAsync(string sql, string cc, string pinEmp) =>
            Q("SELECT x.emp_id, GREATEST(0, CURRENT_DATE - x.d::date)::text, COALESCE(e.manager_id,''),\n"
            + "       COALESCE(m.full_name_ar,''), COALESCE(m.full_name_en,''), COALESCE(e.full_name_ar,''), COALESCE(e.full_name_en,'')\n"
            + $"  FROM ({sql}) x\n"
            + $"  LEFT JOIN employees e ON e.company_code::text = '{cc}' AND e.emp_code = x.emp_id\n"
            + $"  LEFT JOIN employees m ON m.company_code::text = '{cc}' AND m.emp_code = e.manager_id{pinEmp}", 7, false);

        /// <summary>
        /// Lists active employees with any document dated on or before today plus 60 days. Each due
        /// document is counted separately, grouped by assignment project.
        /// </summary>
        private async Task<Model> BuildComplianceAsync()
        {
            var m = new Model
            {
                Note = Ar ? "الموظفون النشطون الذين ينتهى أحد مستنداتهم خلال 60 يوماً أو انتهى. المشروع = مشروع التسكين."
                          : "Active employees with a document expiring within 60 days or already expired. Project = assignment project."
            };
            string cc = Cc;
            // The limit is today plus 60 days as ISO text. The same window is checked again in C#
            // for each document.
            string limit = DateTime.Today.AddDays(60).ToString("yyyy-MM-dd", Inv);
            string pin = Pinned ? "AND asg.project_code = '" + Esc(_proj) + "'" : "";

            // asg picks one assignment per employee, preferring an active one and then the latest
            // start date. An employee with no active assignment therefore still shows under their
            // most recent project. A null expiry never passes the <= test, so an employee
            // qualifies through any single date inside the window.
            string sql =
                "\nWITH asg AS (\n" +
                "    SELECT DISTINCT ON (emp_code) emp_code, project_code FROM project_manpower_assign\n" +
                $"     WHERE company_code::text = '{cc}' AND COALESCE(is_deleted,false) = false\n" +
                "     ORDER BY emp_code, (status = 'Active') DESC, start_date DESC NULLS LAST)\n" +
                "SELECT e.emp_code, COALESCE(e.full_name_ar,''), COALESCE(e.full_name_en,''), COALESCE(e.ee_no,''), COALESCE(asg.project_code,''),\n" +
                "       COALESCE(e.national_id_expiry::text,''), COALESCE(e.passport_expiry::text,''), COALESCE(e.health_card_expiry::text,''),\n" +
                "       COALESCE(e.prof_license_expiry::text,''), COALESCE(e.contract_end::text,'')\n" +
                "  FROM employees e LEFT JOIN asg ON asg.emp_code = e.emp_code\n" +
                $" WHERE e.company_code::text = '{cc}' AND e.is_active = true AND COALESCE(e.is_deleted,false) = false\n" +
                $"   {pin}\n" +
                $"   AND (e.national_id_expiry <= '{limit}' OR e.passport_expiry <= '{limit}' OR e.health_card_expiry <= '{limit}'\n" +
                $"        OR e.prof_license_expiry <= '{limit}' OR e.contract_end <= '{limit}')";

            var rows = await Q(sql, 10, true);
            if (rows.Count == 0)
            {
                m.Empty = Ar ? "لا توجد مستندات تنتهى خلال 60 يوماً 👍" : "No documents expiring within 60 days 👍";
                return m;
            }

            var projNames = await ProjectNamesAsync(cc);
            var docTypes = new (string key, string ar, string en)[]
            {
                ("f6", "الإقامة", "QID"),
                ("f7", "الجواز", "Passport"),
                ("f8", "البطاقة الصحية", "Health card"),
                ("f9", "الترخيص المهنى", "Prof. license"),
                ("f10", "العقد", "Contract")
            };
            var today = DateTime.Today;
            var docs = new List<(string proj, string ee, string emp, string doc, DateTime date, int days)>();
            foreach (var r in rows)
            {
                foreach (var d in docTypes)
                {
                    // Each of the five dates is parsed on its own, with any time part after a
                    // space dropped. Empty or unparseable text and dates beyond the window are
                    // skipped, so an employee adds only the documents actually due.
                    if (DateTime.TryParse(S(r, d.key).Split(' ')[0], Inv, DateTimeStyles.None, out var date) && date <= today.AddDays(60))
                    {
                        string ee = S(r, "f4").Length > 0 ? S(r, "f4") : S(r, "f1");
                        // days is whole days from today. An expiry 10 days ago gives -10 and
                        // counts as expired; an expiry today gives 0 and falls in the 30-day
                        // bucket.
                        docs.Add((S(r, "f5"), ee, EName(r, "f2", "f3"), Ar ? d.ar : d.en, date, (int)(date - today).TotalDays));
                    }
                }
            }

            // Reached when every selected date failed to parse or fell outside the window.
            if (docs.Count == 0)
            {
                m.Empty = Ar ? "لا توجد بيانات" : "No data";
                return m;
            }

            m.Kpis.Add(new Kpi { Label = Ar ? "منتهى" : "Expired", Value = Int(docs.Count(x => x.days < 0)), Color = "#DC2626" });
            m.Kpis.Add(new Kpi { Label = Ar ? "خلال 30 يوماً" : "≤ 30 days", Value = Int(docs.Count(x => x.days >= 0 && x.days <= 30)), Color = "#F97316" });
            m.Kpis.Add(new Kpi { Label = Ar ? "31–60 يوماً" : "31–60 days", Value = Int(docs.Count(x => x.days > 30)), Color = "#EAB308" });
            // Employees are counted by EE number (or employee code), so one person with several
            // due documents counts once.
            m.Kpis.Add(new Kpi { Label = Ar ? "موظفون" : "Employees", Value = Int(docs.Select(x => x.ee).Distinct().Count()), Color = "#475569" });

            var byProject = new Sec
            {
                Main = true,
                Stacked = true,
                Title = Ar ? "حسب المشروع" : "By project",
                Hint = Pinned ? "" : Ar ? "انقر مرتين لعرض أسماء المشروع وتثبيته" : "Double-click to list the names and pin the project"
            }
                .AddCol(Ar ? "المشروع" : "Project", "name", false, 0)
                .AddCol(Ar ? "الإجمالى" : "Total", "t", true, 90)
                .AddCol(Ar ? "منتهى" : "Expired", "x", true, 90)
                .AddCol(Ar ? "خلال 30 يوماً" : "≤ 30 days", "d30", true, 110)
                .AddCol(Ar ? "31–60 يوماً" : "31–60 days", "d60", true, 110)
                .AddSer(Ar ? "منتهى" : "Expired", "x", "#DC2626")
                .AddSer(Ar ? "خلال 30 يوماً" : "≤ 30 days", "d30", "#F97316")
                .AddSer(Ar ? "31–60 يوماً" : "31–60 days", "d60", "#EAB308");

            // Projects with the most expired documents come first, with ties broken by total
            // documents. Employees with no assignment group under an empty key, which is shown but
            // cannot be pinned.
            foreach (var g in docs.GroupBy(x => x.proj)
                                  .OrderByDescending(g => g.Count(x => x.days < 0))
                                  .ThenByDescending(g => g.Count()))
            {
                int expired = g.Count(x => x.days < 0);
                int within30 = g.Count(x => x.days >= 0 && x.days <= 30);
                int within60 = g.Count(x => x.days > 30);
                string pn = PName(projNames, g.Key);
                // Search also holds each employee name, EE number and document type, so filtering
                // by a person finds their project.
                var row = new ExecRow
                {
                    Key = g.Key,
                    Label = pn,
                    Search = pn + " " + string.Join(" ", g.Select(x => $"{x.emp} {x.ee} {x.doc}")),
                    IsProj = g.Key.Length > 0,
                    Bad = expired > 0
                };
                row.C["name"] = pn;
                row.C["t"] = Int(g.Count());
                row.C["x"] = Int(expired);
                row.C["d30"] = Int(within30);
                row.C["d60"] = Int(within60);
                row.V["x"] = expired;
                row.V["d30"] = within30;
                row.V["d60"] = within60;
                string code = g.Key;
                if (!Pinned && code.Length > 0)
                    row.Open = () => PinProjectAsync(code, pn);
                byProject.Rows.Add(row);
            }
            m.Secs.Add(byProject);

            // Per-document detail appears only when a project is pinned, with the most overdue
            // first. Remaining turns negative days into an "expired N d ago" text.
            if (Pinned)
            {
                var detail = new Sec { Title = Ar ? "الموظفون والمستندات" : "Employees and documents", NoChart = true }
                    .AddCol(Ar ? "رقم الموظف" : "EE No", "ee", false, 100)
                    .AddCol(Ar ? "الاسم" : "Name", "emp", false, 0)
                    .AddCol(Ar ? "المستند" : "Document", "doc", false, 140)
                    .AddCol(Ar ? "تاريخ الانتهاء" : "Expiry date", "date", true, 120)
                    .AddCol(Ar ? "المتبقى" : "Remaining", "rem", false, 170);

                foreach (var x in docs.OrderBy(x => x.days))
                {
                    var row = new ExecRow { Key = x.ee + x.doc, Label = x.emp, Bad = x.days < 0 };
                    row.C["ee"] = x.ee;
                    row.C["emp"] = x.emp;
                    row.C["doc"] = x.doc;
                    row.C["date"] = x.date.ToString("yyyy-MM-dd", Inv);
                    row.C["rem"] = x.days < 0
                        ? (Ar ? $"منتهى منذ {-x.days} يوماً" : $"expired {-x.days} d ago")
                        : (Ar ? $"{x.days} يوماً" : $"{x.days} d");
                    detail.Rows.Add(row);
                }
                m.Secs.Add(detail);
            }
            return m;
        }
    }
}
