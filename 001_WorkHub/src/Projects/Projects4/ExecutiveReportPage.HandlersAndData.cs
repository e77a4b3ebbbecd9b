/*
 * Event handlers, CSV export, theming, the attendance/cost SQL builder and the small report model
 * types for the executive report page. Drill-down handlers change `_level`, `_proj` and `_pos`,
 * clear the search box and call `LoadTabAsync`. View, chart, favourite and search handlers change
 * only display flags and call `Render`, with no reload. `BuildMainSql` turns the current level,
 * grouping and filters into one PostgreSQL statement. Export writes the KPIs and non-empty
 * sections of the current `Model` to a CSV file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Work_Hub.Interfaces;
using Work_Hub.Tools;

namespace Work_Hub.Projects.Projects4
{
    public partial class ExecutiveReportPage : UserControl, IThemeable
    {
        private static readonly string[] PiePalette =
            ["#4F46E5", "#16A34A", "#F97316", "#0EA5E9", "#DC2626", "#EAB308", "#7C3AED", "#14B8A6", "#EC4899", "#64748B"];

        /// <summary>
        /// Invariant culture makes `StdHours` print as "8" with a dot decimal whatever the UI
        /// locale, so the number stays a valid SQL literal.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Divisor for a day's work units in the SQL. A 4-hour day gives 4/8 = 0.5 unit, and a
        /// 10-hour day is capped at 1.0. Zero or missing hours count as a full 1.0 unit.
        /// </summary>
        private const decimal StdHours = 8m;

        // ====================================================================
        // Navigation
        // ====================================================================

        private async void BtnRun_Click(object sender, RoutedEventArgs e) => await LoadTabAsync();
        /// <summary>
        /// Run and Refresh do the same thing: they reload the current tab with the current
        /// drill-down state.
        /// </summary>
        private async void BtnRefresh_Click(object sender, RoutedEventArgs e) => await LoadTabAsync();

        private async void ChkDetail_Click(object sender, RoutedEventArgs e)
        {
            // `IsChecked` is a `bool?`, so comparing it to true treats an indeterminate (null)
            // state as off.
            _detail = chkDetail.IsChecked == true;
            await LoadTabAsync();
        }

        private async void BtnUp_Click(object sender, RoutedEventArgs e)
        {
            // Goes up one level. From level 2 it drops to 1 and forgets the position. From any
            // other level it drops to 0 and forgets the project.
            if (_level == 2) { _level = 1; _pos = _posName = ""; }
            else { _level = 0; _proj = _projName = ""; }
            // `_clearing` is set inside `ClearSearch`, so the text-change handler skips its own
            // `Render`. The reload then runs once, with an empty filter.
            ClearSearch();
            await LoadTabAsync();
        }

        private async void BtnPinClear_Click(object sender, RoutedEventArgs e)
        {
            // Full reset to the top level, with project and position both cleared.
            _level = 0; _proj = _projName = _pos = _posName = "";
            ClearSearch();
            await LoadTabAsync();
        }

        private async Task PinProjectAsync(string key, string name)
        {
            // Pinning a project jumps straight to level 1. The position is emptied so an old
            // position key cannot reach the level-2 filter in `BuildMainSql`.
            _level = 1; _proj = key; _projName = name; _pos = _posName = "";
            ClearSearch();
            await LoadTabAsync();
        }

        /// <summary>
        /// View switches save the choice with `RegSet` and only re-render. The loaded model is
        /// reused, with no query.
        /// </summary>
        private void BtnViewNumbers_Click(object sender, RoutedEventArgs e) { _chart = false; RegSet("view", "numbers"); UpdateViewButtons(); Render(); }
        private void BtnViewChart_Click(object sender, RoutedEventArgs e) { _chart = true; RegSet("view", "chart"); UpdateViewButtons(); Render(); }
        private void BtnChartPie_Click(object sender, RoutedEventArgs e) => SetChartType(true);
        private void BtnChartBars_Click(object sender, RoutedEventArgs e) => SetChartType(false);

        /// <summary>
        /// Saves "pie" or "bars" under "chart_type", then refreshes the buttons and re-renders from
        /// the loaded data.
        /// </summary>
        private void SetChartType(bool pie)
        {
            _pie = pie;
            RegSet("chart_type", pie ? "pie" : "bars");
            UpdateViewButtons();
            Render();
        }

        private void BtnFav_Click(object sender, RoutedEventArgs e)
        {
            // Turning the favourites filter on or off also resets `_showAll`, so the list starts
            // again in its collapsed form.
            _favOnly = !_favOnly; _showAll = false;
            UpdateFavButton();
            Render();
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The hint is updated before the `_clearing` check, so it reappears after a
            // programmatic clear too.
            txtSearchHint.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Visible : Visibility.Collapsed;
            // Programmatic clears from `ClearSearch` stop here; the caller does its own reload.
            if (_clearing) return;
            _showAll = false;
            Render();
        }

        /// <summary>
        /// Setting `Text` raises `TextChanged` at once, inside this call, so the flag must be true
        /// around the assignment.
        /// </summary>
        private void ClearSearch() { _clearing = true; txtSearch.Text = ""; _clearing = false; }

        // ====================================================================
        // Export / window chrome
        // ====================================================================

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Export needs at least one section with rows; KPIs alone are not enough. `All`
                // over an empty `Secs` list returns true, so a model with no sections also counts
                // as empty.
                if (_model == null || _model.Secs.All(s => s.Rows.Count == 0)) { msgs.Show(Ar ? "لا توجد بيانات للتصدير" : "No data to export"); return; }
                // `First` throws if `_tab` is not in `Tabs`. The catch below then shows that
                // message in the status bar.
                var tab = Tabs.First(x => x.Item1 == _tab);
                var sfd = new Microsoft.Win32.SaveFileDialog { Filter = "Excel Files (*.csv)|*.csv", FileName = $"Executive_Report_{_tab}_{DateTime.Now:yyyyMMdd_HHmm}" };
                if (sfd.ShowDialog() != true) return;
                // Title row: an Arabic or English prefix plus the tab's Arabic (`Item2`) or
                // English (`Item3`) name. The breadcrumb is added only when it is visible and
                // non-empty. The pinned project name is added only when `Pinned` is true and the
                // pin badge is visible.
                var lines = new List<string> { Q((Ar ? "تقرير الإدارة العليا — " : "Executive Report — ") + (Ar ? tab.Item2 : tab.Item3) + (txtCrumb.Text.Length > 0 && txtCrumb.Visibility == Visibility.Visible ? " — " + txtCrumb.Text : "") + (Pinned && bdPin.Visibility == Visibility.Visible ? " — " + _projName : "")) };
                if (_model.Kpis.Count > 0)
                {
                    lines.Add("");
                    // Each KPI becomes one row of label, value and sub-text, after a blank
                    // separator line.
                    foreach (var k in _model.Kpis) lines.Add(string.Join(',', Q(k.Label), Q(k.Value), Q(k.Sub)));
                }
                // Sections without rows are skipped. Each remaining one is written as a blank
                // line, a title line, a header line and then its data rows.
                foreach (var sec in _model.Secs.Where(s => s.Rows.Count > 0))
                {
                    lines.Add("");
                    lines.Add(Q(sec.Title));
                    lines.Add(string.Join(',', sec.Cols.Select(c => Q(c.Header))));
                    // Cells are looked up by column key. A missing key gives an empty string, so
                    // every row has as many fields as the header.
                    foreach (var r in sec.Rows) lines.Add(string.Join(',', sec.Cols.Select(c => Q(r.C.GetValueOrDefault(c.Key, "")))));
                }
                // `UTF8Encoding(true)` writes a byte-order mark, which lets spreadsheet programs
                // detect UTF-8 and show Arabic text correctly.
                System.IO.File.WriteAllLines(sfd.FileName, lines, new UTF8Encoding(true));
                UpdateStatus(Ar ? "تم التصدير ✓" : "Exported ✓", true);
            }
            catch (Exception ex) { UpdateStatus(ex.Message, false); }
        }
        /// <summary>
        /// Quotes one CSV field and doubles any inner quotes; null becomes an empty quoted field.
        /// For example, `say "hi"` becomes `"say ""hi"""`.
        /// </summary>
        internal static string Q(string v) => "\"" + (v ?? "").Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// Returns 2 when "f5" is non-empty, whatever "f8" holds. Otherwise it returns 1 when "f8"
        /// is exactly "1", and 0 for anything else.
        /// </summary>
        internal static int RowKind(Dictionary<string, string> r)
        {
            if (S(r, "f5").Length != 0) return 2;
            return S(r, "f8") == "1" ? 1 : 0;
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;
        private void BtnHelp_Click(object sender, RoutedEventArgs e) => Windows.ScreenHelp.Show(this, null);
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Inside the desktop window the page asks the window to close it. Otherwise it
            // detaches itself from a `ContentControl` parent. With neither host, nothing happens.
            if (Window.GetWindow(this) is desktop d) { d.CloseCurrentPage(); return; }
            if (Parent is ContentControl cc) cc.Content = null;
        }

        private void UpdateStatus(string msg, bool ok)
        {
            // Toast errors are swallowed so the inline status text and indicator are still
            // updated.
            try { Helpers.Toast.Status(this, msg, ok); } catch { }
            txtStatus.Text = msg; statusIndicator.Fill = B(ok ? "#22C55E" : "#EF4444");
        }

        // ====================================================================
        // Data layer
        // ====================================================================

        private sealed class Agg
        {
            /// <summary>
            /// `Actual` adds salary, allowances and overtime cost: 1000 + 200 + 50 gives 1250.
            /// Pending overtime hours (`OtPendH`) are not part of it.
            /// </summary>
            public int Emps, Rows, Late;
            public decimal Units, Hours, Sal, Alw, OtH, OtC, OtPendH;
            public bool Est;
            public decimal Actual => Sal + Alw + OtC;
        }

        /// <summary>
        /// Builds the attendance / cost query, grouped by grouping sets over a row key and a time bucket.
        /// level 0 = key is the project · 1 = key is the position inside one project · 2 = key is the employee inside one position.
        /// NoPos = "unassigned" sentinel for rows without a plan_code.
        /// </summary>
        private static string BuildMainSql(string cc, string f, string t, int level, string group, string proj, string pos)
        {
            // The company code and dates go through `Esc` before being quoted in the SQL. `proj`
            // and `pos` are escaped where they are used.
            cc = Esc(cc); f = Esc(f); t = Esc(t);
            // The time bucket text sets the grouping. Day gives YYYY-MM-DD, quarter gives YYYY-Q1
            // style, year gives YYYY. Any other value, including "month", falls back to YYYY-MM.
            var bucket = group switch
            {
                "day" => "to_char(x.d, 'YYYY-MM-DD')",
                "quarter" => "to_char(x.d, 'YYYY') || '-Q' || to_char(x.d, 'Q')",
                "year" => "to_char(x.d, 'YYYY')",
                _ => "to_char(x.d, 'YYYY-MM')"
            };
            // Level 0 groups by project with no filter. Level 1 groups by position (or `NoPos`)
            // within `proj`. Level 2 groups by employee within both `proj` and `pos`.
            string key, filter = "";
            if (level == 0) key = "x.proj";
            else if (level == 1) { key = $"COALESCE(pa.plan_code, '{NoPos}')"; filter = $" AND x.proj = '{Esc(proj)}'"; }
            else { key = "x.emp_id"; filter = $" AND x.proj = '{Esc(proj)}' AND COALESCE(pa.plan_code, '{NoPos}') = '{Esc(pos)}'"; }
            // The daily salary is the monthly figure / 30 × unit. A 3000 basic on a 4-hour day
            // gives 3000 / 30 × 0.5 = 50. When no payslip exists for that month, the assignment
            // salary is used and `est` becomes 1.
            var hours = StdHours.ToString(Inv);
            // `er` keeps one assignment per employee, preferring Active and then the latest start.
            // It gives the fallback project and salary. `pa` does the same per employee and
            // project to get `plan_code`. The project comes from the check-in location, then from
            // `er`. Overtime cost is that day's approved hours' share of the payslip overtime
            // amount when the payslip has overtime hours, and the entry amount otherwise. The
            // third column codes the grouping set: 0 = key and bucket, 1 = key total, 2 = bucket
            // total, 3 = grand total.
            return $"""

WITH er AS (
    SELECT DISTINCT ON (emp_code) emp_code, project_code, COALESCE(actual_salary,0) AS s, COALESCE(actual_allowances,0) AS a
      FROM project_manpower_assign WHERE company_code::text = '{cc}' AND COALESCE(is_deleted,false) = false
     ORDER BY emp_code, (status = 'Active') DESC, start_date DESC NULLS LAST),
pa AS (
    SELECT DISTINCT ON (emp_code, project_code) emp_code, project_code, plan_code
      FROM project_manpower_assign WHERE company_code::text = '{cc}' AND COALESCE(is_deleted,false) = false
     ORDER BY emp_code, project_code, (status = 'Active') DESC, start_date DESC NULLS LAST),
loc AS (SELECT code::text AS lc, project_code FROM work_locations WHERE company_code::text = '{cc}' AND COALESCE(project_code,'') <> ''),
att AS (
    SELECT da.emp_id, da.attendance_date AS d, COALESCE(l.project_code, er.project_code) AS proj,
           CASE WHEN COALESCE(da.work_hours,0) > 0 THEN LEAST(1.0, da.work_hours / {hours}) ELSE 1.0 END AS unit,
           COALESCE(da.work_hours,0) AS hrs,
           CASE WHEN COALESCE(da.late_minutes,0) > 0 THEN 1 ELSE 0 END AS late
      FROM daily_attendance da
      LEFT JOIN loc l ON l.lc = da.check_in_location_id::text
      LEFT JOIN er ON er.emp_code = da.emp_id
     WHERE da.company_code::text = '{cc}' AND da.attendance_date BETWEEN '{f}' AND '{t}'
       AND COALESCE(da.is_deleted,false) = false AND da.check_in IS NOT NULL),
pay AS (
    SELECT ps.emp_id, make_date(pp.pay_year::int, pp.pay_month::int, 1) AS m,
           MAX(COALESCE(ps.basic_salary,0)) AS b, MAX(COALESCE(ps.total_allowances,0)) AS a,
           MAX(COALESCE(ps.overtime_amount,0)) AS ota, MAX(COALESCE(ps.overtime_hours,0)) AS oth
      FROM payslips ps
      JOIN pay_periods pp ON pp.company_code::text = ps.company_code::text AND pp.code::text = ps.pay_period_id::text
     WHERE ps.company_code::text = '{cc}' AND COALESCE(ps.is_deleted,false) = false
       AND pp.pay_year IS NOT NULL AND pp.pay_month IS NOT NULL
     GROUP BY ps.emp_id, make_date(pp.pay_year::int, pp.pay_month::int, 1)),
ot AS (
    SELECT emp_id, ot_date AS d,
           SUM(CASE WHEN status = 'Approved' THEN COALESCE(total_hours,0) ELSE 0 END) AS h,
           SUM(CASE WHEN status = 'Approved' THEN COALESCE(ot_amount,0) ELSE 0 END) AS amt,
           SUM(CASE WHEN status = 'Pending'  THEN COALESCE(total_hours,0) ELSE 0 END) AS ph
      FROM overtime_entries
     WHERE company_code::text = '{cc}' AND COALESCE(is_deleted,false) = false AND ot_date BETWEEN '{f}' AND '{t}'
     GROUP BY emp_id, ot_date),
x AS (
    SELECT a.emp_id, a.proj, a.d, a.unit, a.hrs, a.late,
           COALESCE(p.b, er.s, 0) / 30.0 * a.unit AS sal,
           COALESCE(p.a, er.a, 0) / 30.0 * a.unit AS alw,
           CASE WHEN p.emp_id IS NULL THEN 1 ELSE 0 END AS est,
           COALESCE(o.h, 0) AS oth,
           CASE WHEN COALESCE(o.h,0) = 0 THEN 0 WHEN COALESCE(p.oth,0) > 0 THEN o.h * p.ota / p.oth ELSE COALESCE(o.amt,0) END AS otc,
           COALESCE(o.ph, 0) AS otph
      FROM att a
      LEFT JOIN er ON er.emp_code = a.emp_id
      LEFT JOIN pay p ON p.emp_id = a.emp_id AND p.m = date_trunc('month', a.d)::date
      LEFT JOIN ot o ON o.emp_id = a.emp_id AND o.d = a.d
     WHERE a.proj IS NOT NULL),
z AS (
    SELECT {key} AS k, {bucket} AS b, x.*
      FROM x LEFT JOIN pa ON pa.emp_code = x.emp_id AND pa.project_code = x.proj
     WHERE 1 = 1{filter})
SELECT COALESCE(k,''), COALESCE(b,''), (GROUPING(k) * 2 + GROUPING(b))::text,
       COUNT(DISTINCT emp_id)::text, COUNT(*)::text, ROUND(SUM(unit),2)::text, ROUND(SUM(hrs),2)::text, SUM(late)::text,
       ROUND(SUM(sal),2)::text, ROUND(SUM(alw),2)::text, ROUND(SUM(oth),2)::text, ROUND(SUM(otc),2)::text, ROUND(SUM(otph),2)::text, MAX(est)::text
  FROM z
 GROUP BY GROUPING SETS ((k, b), (k), (b), ())
""";
        }

        // ====================================================================
        // Theme / widgets
        // ====================================================================

        public void ApplyTheme(bool isDarkMode)
        {
            // The dark/light mode is stored so later rendering can read it. The brushes here are
            // page resources that the markup refers to.
            _isDarkMode = isDarkMode;
            if (isDarkMode)
            {
                mainGrid.Background = B("#0F172A");
                Resources["PageBackgroundBrush"] = B("#0F172A"); Resources["CardBackgroundBrush"] = B("#1E293B");
                Resources["LabelForegroundBrush"] = B("#94A3B8"); Resources["ValueForegroundBrush"] = B("#E2E8F0"); Resources["BorderBrush"] = B("#334155");
            }
            else
            {
                mainGrid.Background = B("#F1F5F9");
                Resources["PageBackgroundBrush"] = B("#F1F5F9"); Resources["CardBackgroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["LabelForegroundBrush"] = B("#64748B"); Resources["ValueForegroundBrush"] = B("#1E293B"); Resources["BorderBrush"] = B("#E2E8F0");
            }
            // Chrome refresh and rendering are skipped while `_tabButtons` is empty, before the
            // tab buttons exist.
            if (_tabButtons.Count > 0) { UpdateChrome(); Render(); }
        }

        /// <summary>
        /// One pie slice: a label, its value, its colour and, optionally, the row it came from.
        /// </summary>
        private sealed record PiePart(string Name, double V, string Color, ExecRow Row = null);

        private sealed class Kpi { public string Label = "", Value = "", Sub = "", Color = "#4F46E5"; }
        private sealed class Col { public string Header = "", Key = ""; public bool Num; public double W; }
        private sealed class Ser { public string Name = "", Key = "", Color = ""; }
        /// <summary>
        /// `AddCol` and `AddSer` return the same section, so columns and series can be chained
        /// while a section is built. `Fmt` defaults to "N0".
        /// </summary>
        private sealed class Sec { public string Title = "", Hint = "", Fmt = "N0"; public bool Main, Stacked, Vertical, NoChart; public List<Col> Cols = []; public List<ExecRow> Rows = []; public List<Ser> Series = [];
            public Sec AddCol(string header, string key, bool num = true, double w = 0) { Cols.Add(new Col { Header = header, Key = key, Num = num, W = w }); return this; }
            public Sec AddSer(string name, string key, string color) { Series.Add(new Ser { Name = name, Key = key, Color = color }); return this; } }
        /// <summary>
        /// `Kpis` and `Secs` are what export reads.
        /// </summary>
        private sealed class Model { public List<Kpi> Kpis = []; public List<Sec> Secs = []; public string Note = "", Empty = ""; }
    }
}
