/*
 * Narrows the loaded rows in two stages. Search text, department and project pick a scope, and the
 * KPI cards are computed from that scope. The status filter then picks the grid rows from the same
 * scope.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Work_Hub.Interfaces;

namespace Work_Hub.Employee.Employee4
{
    public partial class AppActivationReportPage : UserControl, IThemeable
    {
        /// <summary>البحث والقسم والمشروع يحددون النطاق (ومنه بطاقات KPI)، ثم فلتر الحالة يحدد صفوف الجدول.</summary>
        private void ApplyFilter()
        {
            // Skipped until the page sets _ready, so selection events raised while the controls
            // are still being filled do nothing.
            if (!_ready) return;
            string q = (txtSearch.Text ?? "").Trim();
            // A missing selection or Tag falls back to "*", which matches every department or
            // project.
            string dept = (cmbDept.SelectedItem as ComboBoxItem)?.Tag as string ?? "*";
            string proj = (cmbProject.SelectedItem as ComboBoxItem)?.Tag as string ?? "*";
            // Search matches case-insensitively on name, employee number and code; mobile is
            // matched exactly as typed.
            var scope = _all.Where(x => (dept == "*" || x.DeptId == dept)
                    && (proj == "*" || string.Equals(x.ProjectCode, proj, StringComparison.OrdinalIgnoreCase))
                    && (q.Length == 0 || x.Name.Contains(q, StringComparison.OrdinalIgnoreCase) || x.EmpNo.Contains(q, StringComparison.OrdinalIgnoreCase)
                        || x.EmpCode.Contains(q, StringComparison.OrdinalIgnoreCase) || x.Mobile.Contains(q)))
                .ToList();
            UpdateKpis(scope);

            // A missing or unknown filter tag ends in the switch's default branch, which keeps
            // every scoped row.
            string f = (cmbFilter.SelectedItem as ComboBoxItem)?.Tag as string ?? "all";
            _shown = scope.Where(x => f switch
            {
                "act" => x.Activated,
                "actp" => x.Activated && x.LastMobile != null,
                "never" => x.Activated && x.LastMobile == null,
                "idle7" => Idle7(x),
                "notact" => !x.Activated,
                "code" => !x.Activated && x.HasCode,
                "none" => !x.Activated && !x.HasCode,
                "old" => Outdated(x),
                _ => true
            }).ToList();
            dgMain.ItemsSource = _shown;
            // Shows shown rows against the scope, e.g. "12 of 40" when 12 of 40 scoped rows pass
            // the status filter.
            txtResultInfo.Text = Ar ? $"{_shown.Count:N0} من {scope.Count:N0}" : $"{_shown.Count:N0} of {scope.Count:N0}";
        }
    }
}
