namespace Work_Hub.Payroll.Payroll3;

/// <summary>سطر مسير الرواتب (كشف موظف في الفترة) كما تعرضه شاشة المسير وتصدّره: سطر الكشف نفسه مع الفترة والفرع.</summary>
public class PayrollRow : PayslipRow
{
    public int pay_period_id { get; set; }
    public string subsidiary_id { get; set; } = "";
    public string subsidiary_name { get; set; } = "";
}
