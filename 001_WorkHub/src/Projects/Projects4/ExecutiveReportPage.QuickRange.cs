/*
 * Sets the From and To date pickers from a button's Tag, picks a Group combo index, then awaits
 * LoadTabAsync so the reload sees the new range; a nested Item type carries per-key counts and
 * money totals.
 */
using System;
using System.Windows;
using Work_Hub.Interfaces;
using SCol = System.Windows.Controls;

namespace Work_Hub.Projects.Projects4
{
    public partial class ExecutiveReportPage : System.Windows.Controls.UserControl, IThemeable
    {
        private sealed class Item
        {
            public string Key = "", Name = "", Sub = "";
            public int WorkDays = 6;
            public Agg A = new Agg();
            public int Planned, Assigned;
            public decimal MonthlySal, MonthlyTot, Budget, BudgetSal;
            public Item(string key) { Key = Name = key; }
        }

        /// <summary>Quick range; snaps the Group combo and reloads.</summary>
        private async void btnQuickRange_Click(object sender, RoutedEventArgs e)
        {
            var today = DateTime.Today;
            // A missing sender, a missing Tag or an unknown tag falls to default, which selects
            // month-to-date; where default sits among the cases does not affect matching.
            switch ((sender as SCol.Button)?.Tag?.ToString())
            {
                case "today":
                    dpFrom.SelectedDate = today; dpTo.SelectedDate = today;
                    cmbGroup.SelectedIndex = 0;
                    break;
                default:
                    dpFrom.SelectedDate = new DateTime(today.Year, today.Month, 1); dpTo.SelectedDate = today;
                    cmbGroup.SelectedIndex = 0;
                    break;
                case "quarter":
                    // Quarter start month: for August, (8-1)/3 = 2, 2*3+1 = 7, so From becomes
                    // July 1.
                    dpFrom.SelectedDate = new DateTime(today.Year, ((today.Month - 1) / 3) * 3 + 1, 1); dpTo.SelectedDate = today;
                    cmbGroup.SelectedIndex = 1;
                    break;
                case "year":
                    dpFrom.SelectedDate = new DateTime(today.Year, 1, 1); dpTo.SelectedDate = today;
                    cmbGroup.SelectedIndex = 1;
                    break;
            }
            await LoadTabAsync();
        }
    }
}
