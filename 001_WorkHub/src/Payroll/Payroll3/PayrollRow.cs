namespace Work_Hub.Payroll.Payroll3;

/// <summary>سطر مسير الرواتب (كشف موظف في الفترة) كما تعرضه شاشة المسير وتصدّره.</summary>
public class PayrollRow
{
    public int Id { get; set; }
    public string emp_id { get; set; } = "";
    public int pay_period_id { get; set; }
    public int dept_id { get; set; }
    public string emp_code { get; set; } = "";
    public string emp_name { get; set; } = "";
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
    public string subsidiary_id { get; set; } = "";
    public string subsidiary_name { get; set; } = "";
    public string project_code { get; set; } = "";
}
