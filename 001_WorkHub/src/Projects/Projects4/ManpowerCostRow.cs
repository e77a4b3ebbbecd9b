/*
 * Carries one manpower cost line per plan code and position: counts, budget, assigned and actual
 * costs, plus two variance amounts stored as given rather than computed here.
 */
namespace Work_Hub.Projects.Projects4
{
    public class ManpowerCostRow
    {
        public string plan_code { get; set; } = "";
        public string position_desc { get; set; } = "";
        public int headcount { get; set; }
        public int assigned_count { get; set; }
        public decimal budget_cost { get; set; }
        public decimal assigned_cost { get; set; }
        public decimal actual_cost { get; set; }
        public decimal var_budget_assigned { get; set; }
        public decimal var_assigned_actual { get; set; }
    }
}
