/*
 * Shows a notice listing employees whose pay was pro-rated to actual days, and defines a row type
 * that holds one employee's payslip figures. The notice method takes a map from employee key to
 * the day count and period text, builds one line per entry and awaits a custom dialog. Any
 * exception is reported through a message box so it does not escape the async void method.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Work_Hub.Data;
using Work_Hub.Interfaces;
using Work_Hub.Payroll;
using Row = System.Windows.Controls.Grid;

namespace Work_Hub.Payroll.Payroll3;

/// <summary>
/// Interaction logic for PayrollProcessingPage.xaml
/// </summary>
public partial class PayrollProcessingPage : UserControl, IThemeable
{
    /// <summary>
    /// An empty dictionary shows nothing. The parameter s is used only to add up to its first 100
    /// characters to the error text.
    /// </summary>
    async void ShowProRateNotice(Dictionary<string, (int monthDays, string proPeriod)> calcFails, string lrEnd, object s)
    {
        try
        {
            if (calcFails.Count > 0)
            {
                var lines = new List<string>();
                // For an entry ("E12", (17, "Jan")), the line reads "E12  (17 days in Jan)" after
                // the leading prefix.
                foreach (var x in calcFails)
                    lines.Add($"  آ·  {x.Key}  ({x.Value.monthDays} days in {x.Value.proPeriod})");
                // lrEnd[2..] drops its first two characters, so "15-Jan" yields "16-Jan" in the
                // closing sentence. A value shorter than two characters throws, and the catch
                // reports it.
                await Refresh.CustomDialog(
                    $"âڑ   {calcFails.Count} Employee(s) Pro-Rated ({lrEnd} Rule 7)",
                    $"The following employees joined between\n{lrEnd} and month-end.\nNo 30/31 rule applied â€” paid actual days:\n\n"
                    + string.Join("\n", lines)
                    + "\n\nThey will be included in the next cycle (16"
                    + lrEnd[2..] + " â€“ next period).",
                    icon: "calculator");
            }
        }
        catch (Exception ex)
        {
            MsgBox.Show("LoadPayroll Pro-Rate Error", ex.Message + (s != null ? " (" + s.ToString()?.Substring(0, Math.Min(100, s?.ToString()?.Length ?? 0)) + "...)" : ""), true, ex);
        }
        await Task.CompletedTask;
    }
}

/// <summary>
/// Data holder for one payslip line. Its string members default to empty so readers never get null
/// from a new instance.
/// </summary>
public class PayslipRow
{
    public int Id { get; set; }
    public string emp_id { get; set; } = "";
    public string emp_code { get; set; } = "";
    public string emp_name { get; set; } = "";
    public int dept_id { get; set; }
    public string dept_name { get; set; } = "";
    public decimal basic_salary { get; set; }
    public decimal total_allowances { get; set; }
    public decimal overtime_hours { get; set; }
    public decimal overtime_amount { get; set; }
    public decimal bonus_amount { get; set; }
    public decimal gross_salary { get; set; }
    public decimal total_deductions { get; set; }
    public decimal loan_deduction { get; set; }
    public decimal advance_deduction { get; set; }
    public decimal penalty_deduction { get; set; }
    public decimal absence_deduction { get; set; }
    public decimal net_salary { get; set; }
    public int working_days { get; set; }
    public int actual_working_days { get; set; }
    public int absent_days { get; set; }
    public decimal leave_days { get; set; }
    public int leave_settle_days { get; set; }
    public decimal leave_settle_amount { get; set; }
    public string bank_name { get; set; } = "";
    public string period_name { get; set; } = "";
    public string company_name { get; set; } = "";
    public string project_code { get; set; } = "";
    public string project_name { get; set; } = "";
}
